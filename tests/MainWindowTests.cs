using System.Reflection;
using FenraTor;
using Microsoft.Web.WebView2.WinForms;
using Xunit;

namespace Tests;

// One class, so the tests run one at a time: they share the environment variables.
public sealed class MainWindowTests : IDisposable
{
    private const string Portal = "https://realestate-portal.example/app";
    /// <summary>
    /// Resolved from the current directory, so it finds stubs/sites only when run from a folder
    /// four levels below it.
    /// </summary>
    private static readonly string Sites = Path.GetFullPath("../../../../stubs/sites");
    private readonly MainWindow window = new();

    public MainWindowTests() => Environment.SetEnvironmentVariable("WEBVIEW2_STANDIN_SITES", Sites);

    public void Dispose()
    {
        window.Dispose();
        Environment.SetEnvironmentVariable("WEBVIEW2_BROWSER_EXECUTABLE_FOLDER", null);
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", null);
    }

    private Label Status => window.Controls.OfType<Label>().Single();

    private Microsoft.Web.WebView2.Core.CoreWebView2 Show()
    {
        window.Show();
        Application.DoEvents();
        return window.Controls.OfType<WebView2>().Single().CoreWebView2;
    }

    [Fact]
    public void StartLoadsStartPageAndHidesStatus()
    {
        var web = Show();
        Assert.Equal(Portal + "?source=desktop", web.Source);
        Assert.False(Status.Visible);
    }

    [Fact]
    public void FailedLoadShowsRetryAndClickReloads()
    {
        Environment.SetEnvironmentVariable("WEBVIEW2_STANDIN_SITES", Path.GetTempPath());
        Show();
        Assert.True(Status.Visible);
        Assert.StartsWith("اتصال برقرار نشد", Status.Text);
        Environment.SetEnvironmentVariable("WEBVIEW2_STANDIN_SITES", Sites);
        // OnClick is protected, so reflection raises the label's Click; the sites folder is
        // restored first so the reload can succeed.
        typeof(Control).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance)!.Invoke(Status, [EventArgs.Empty]);
        Assert.False(Status.Visible);
    }

    [Fact]
    public void OnlyPortalNavigationsLoadInTheWindow()
    {
        var web = Show();
        var cancelled = new List<string>();
        // Added after the window was shown, so e.Cancel already reflects any handler attached
        // before this one.
        web.NavigationStarting += (_, e) => { if (e.Cancel) cancelled.Add(e.Uri); };
        string[] outside = ["https://other.example/", "http://realestate-portal.example/",
            "https://realestate-portal.example:8443/", "mailto:a@other.example", "not an address"];
        web.Navigate(Portal);
        foreach (var url in outside) web.Navigate(url);
        Assert.Equal(outside, cancelled);
        Assert.Equal(Portal, web.Source);
        Assert.False(Status.Visible);
    }

    [Fact]
    public void NewWindowsLoadPortalPagesInTheSameView()
    {
        var web = Show();
        var handled = new List<bool>();
        web.NewWindowRequested += (_, e) => handled.Add(e.Handled);
        web.OpenWindow(Portal + "/item");
        web.OpenWindow("https://other.example/ad");
        Assert.Equal(Portal + "/item", web.Source);
        Assert.Equal([true, true], handled);
    }

    [Fact]
    public void MissingRuntimeAsksToInstallIt()
    {
        Environment.SetEnvironmentVariable("WEBVIEW2_BROWSER_EXECUTABLE_FOLDER", "/nonexistent");
        string box = null;
        // Closes the first other open form on each tick and keeps its title, so a modal dialog
        // during Show cannot hang the test.
        using var timer = new System.Windows.Forms.Timer { Enabled = true };
        timer.Tick += (_, _) =>
        {
            var form = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f != window);
            box ??= form?.Text;
            form?.Close();
        };
        Show();
        Assert.Contains("WebView2 Runtime", Status.Text);
        Assert.Equal("نیازمندی اجرای برنامه", box);
    }

    [Fact]
    public void BlockedDataFolderSaysStartFailed()
    {
        // GetTempFileName creates a file, so no folder can be created at any path beneath it.
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.GetTempFileName() + "/data");
        Show();
        Assert.StartsWith("اجرای برنامه ممکن نشد", Status.Text);
    }
}
