using System.Reflection;
using FenraTor;
using Microsoft.Web.WebView2.WinForms;
using Xunit;

namespace Tests;

// One class, so the tests run one at a time: they share the environment variables.
public sealed class MainWindowTests : IDisposable
{
    private const string Portal = "https://realestate-portal.example/app";
    private static readonly string Sites = Path.GetFullPath("../../../../stubs/sites");
    private readonly MainWindow window = new();

    public MainWindowTests() => Environment.SetEnvironmentVariable("WEBVIEW2_STANDIN_SITES", Sites);

    public void Dispose()
    {
        window.Dispose();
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
        Assert.False(web.Settings.IsStatusBarEnabled || web.Settings.AreDevToolsEnabled || web.Settings.IsZoomControlEnabled);
    }

    [Fact]
    public void FailedLoadShowsRetryAndClickReloads()
    {
        Environment.SetEnvironmentVariable("WEBVIEW2_STANDIN_SITES", Path.GetTempPath());
        Show();
        Assert.True(Status.Visible);
        Assert.StartsWith("اتصال برقرار نشد", Status.Text);
        Environment.SetEnvironmentVariable("WEBVIEW2_STANDIN_SITES", Sites);
        typeof(Control).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance)!.Invoke(Status, [EventArgs.Empty]);
        Assert.False(Status.Visible);
    }
}
