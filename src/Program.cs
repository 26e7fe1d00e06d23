/*
 * Hosts one web portal in a desktop window through WebView2. Main starts the form, and once the
 * form is first shown, Start sets up WebView2 with a per-user data folder, turns off browser
 * settings and loads the portal start page. Navigation and new-window requests pass through
 * IsPortal, so only the portal's HTTPS host on port 443 loads in the window. Other https, mailto
 * and tel links go to External. The status label reports setup and load failures, and clicking it
 * retries the start page.
 */
using System.Diagnostics;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.WinForms;

namespace FenraTor;

internal static class Program
{
    [STAThread]
    private static void Main()
    {
        ApplicationConfiguration.Initialize();
        Application.Run(new MainWindow());
    }
}

internal sealed class MainWindow : Form
{
    private readonly WebView2 web = new() { Dock = DockStyle.Fill };
    private readonly Label status = new()
    {
        Dock = DockStyle.Top,
        Height = 42,
        TextAlign = ContentAlignment.MiddleCenter,
        Text = "در حال آماده‌سازی املاک سنتر…"
    };

    public MainWindow()
    {
        Text = "املاک سنتر";
        Width = 1280;
        Height = 850;
        MinimumSize = new Size(800, 600);
        Icon = Icon.ExtractAssociatedIcon(Application.ExecutablePath);
        StartPosition = FormStartPosition.CenterScreen;
        BackColor = Color.FromArgb(237, 244, 252);
        Controls.Add(web);
        Controls.Add(status);
        // Start's failures are caught inside Start, because this async lambda has no caller to
        // observe them.
        Shown += async (_, _) => await Start();
    }

    private static bool IsPortal(string url)
    {
        // Scheme, host and port must all match exactly. For example, http on the same host, or
        // port 8443, fails and is treated as external.
        return Uri.TryCreate(url, UriKind.Absolute, out var u) &&
               u.Scheme == Uri.UriSchemeHttps &&
               u.Host == "realestate-portal.example" &&
               u.Port == 443;
    }

    private static void External(string? url)
    {
        // A URL that can't be parsed, or any other scheme such as file, is dropped without notice.
        if (!Uri.TryCreate(url, UriKind.Absolute, out var u) ||
            (u.Scheme != Uri.UriSchemeHttps && u.Scheme != Uri.UriSchemeMailto && u.Scheme != "tel"))
            return;

        try
        {
            // The empty catch stops a failed shell launch from reaching the caller.
            Process.Start(new ProcessStartInfo(url!) { UseShellExecute = true });
        }
        catch
        {
        }
    }

    private async Task Start()
    {
        try
        {
            var data = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                "FenraTor",
                "WebView2");
            // A null browser folder selects the installed runtime.
            var environment = await CoreWebView2Environment.CreateAsync(null, data);
            await web.EnsureCoreWebView2Async(environment);
            web.CoreWebView2.Settings.IsStatusBarEnabled = false;
            web.CoreWebView2.Settings.AreDevToolsEnabled = false;
            web.CoreWebView2.Settings.IsZoomControlEnabled = false;

            web.CoreWebView2.NavigationStarting += (_, e) =>
            {
                if (IsPortal(e.Uri)) return;
                // Cancelling comes first, so a foreign link never loads here, even when External
                // rejects it.
                e.Cancel = true;
                External(e.Uri);
            };
            web.CoreWebView2.NewWindowRequested += (_, e) =>
            {
                // Marking the request handled stops WebView2 from opening its own popup window,
                // and portal links reuse this view instead.
                e.Handled = true;
                if (IsPortal(e.Uri))
                    web.CoreWebView2.Navigate(e.Uri);
                else
                    External(e.Uri);
            };
            web.CoreWebView2.NavigationCompleted += (_, e) =>
            {
                // The status line stays hidden after a successful load and reappears on any failed
                // load, not on a cancelled navigation. Clicking it retries the start page.
                if (e.WebErrorStatus == CoreWebView2WebErrorStatus.OperationCanceled) return;
                status.Visible = !e.IsSuccess;
                status.Text = "اتصال برقرار نشد؛ برای تلاش دوباره اینجا کلیک کنید.";
            };
            status.Click += (_, _) => web.CoreWebView2.Navigate("https://realestate-portal.example/app?source=desktop");

            web.CoreWebView2.Navigate("https://realestate-portal.example/app?source=desktop");
        }
        catch (WebView2RuntimeNotFoundException)
        {
            // This case is reached when no WebView2 runtime is installed.
            status.Text = "برای اجرای برنامه، Microsoft Edge WebView2 Runtime را نصب کنید.";
            if (MessageBox.Show(this, "برای دریافت WebView2 از سایت مایکروسافت اقدام شود؟", "نیازمندی اجرای برنامه", MessageBoxButtons.YesNo) == DialogResult.Yes)
                External("https://developer.microsoft.com/microsoft-edge/webview2/");
        }
        catch (Exception)
        {
            status.Text = "اجرای برنامه ممکن نشد. برنامه را ببندید و دوباره اجرا کنید.";
        }
    }
}
