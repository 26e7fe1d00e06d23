// Stand-in for the WebView2 control off Windows: the members src/Program.cs calls.
using Microsoft.Web.WebView2.Core;

namespace Microsoft.Web.WebView2.WinForms
{
    public class WebView2 : Control
    {
        public CoreWebView2 CoreWebView2 { get; private set; } = null!;

        /// <summary>
        /// Ignores the environment and is ready on return, unlike the real control, which starts a
        /// browser process and completes later.
        /// </summary>
        public Task EnsureCoreWebView2Async(CoreWebView2Environment environment)
        {
            CoreWebView2 = new();
            return Task.CompletedTask;
        }
    }
}

namespace Microsoft.Web.WebView2.Core
{
    public class WebView2RuntimeNotFoundException : Exception;

    public class CoreWebView2Environment
    {
        // With no runtime folder given, this stand-in is the runtime.
        public static Task<CoreWebView2Environment> CreateAsync(string? browserExecutableFolder, string userDataFolder)
        {
            var runtime = browserExecutableFolder ?? Environment.GetEnvironmentVariable("WEBVIEW2_BROWSER_EXECUTABLE_FOLDER");
            if (runtime != null && !Directory.Exists(runtime))
                throw new WebView2RuntimeNotFoundException();
            Directory.CreateDirectory(userDataFolder);
            return Task.FromResult(new CoreWebView2Environment());
        }
    }

    public class CoreWebView2Settings
    {
        public bool IsStatusBarEnabled { get; set; }
        public bool AreDevToolsEnabled { get; set; }
        public bool IsZoomControlEnabled { get; set; }
    }

    public class CoreWebView2NavigationStartingEventArgs(string uri)
    {
        public string Uri { get; } = uri;
        public bool Cancel { get; set; }
    }

    public class CoreWebView2NewWindowRequestedEventArgs(string uri)
    {
        public string Uri { get; } = uri;
        public bool Handled { get; set; }
    }

    public enum CoreWebView2WebErrorStatus { Unknown, OperationCanceled }

    public class CoreWebView2NavigationCompletedEventArgs(bool isSuccess, CoreWebView2WebErrorStatus webErrorStatus = 0)
    {
        public bool IsSuccess { get; } = isSuccess;
        public CoreWebView2WebErrorStatus WebErrorStatus { get; } = webErrorStatus;
    }

    public class CoreWebView2
    {
        public CoreWebView2Settings Settings { get; } = new();
        public string Source { get; private set; } = "about:blank";
        public event EventHandler<CoreWebView2NavigationStartingEventArgs>? NavigationStarting;
        public event EventHandler<CoreWebView2NewWindowRequestedEventArgs>? NewWindowRequested;
        public event EventHandler<CoreWebView2NavigationCompletedEventArgs>? NavigationCompleted;

        public void Navigate(string uri)
        {
            var starting = new CoreWebView2NavigationStartingEventArgs(uri);
            NavigationStarting?.Invoke(this, starting);
            if (starting.Cancel)
            {
                NavigationCompleted?.Invoke(this, new(false, CoreWebView2WebErrorStatus.OperationCanceled));
                return;
            }
            Source = uri;
            var address = new Uri(uri);
            var sites = Environment.GetEnvironmentVariable("WEBVIEW2_STANDIN_SITES");
            // Succeeds only if host plus path names a file under WEBVIEW2_STANDIN_SITES; nothing
            // is fetched, and both events fire inside Navigate, while the real control raises them
            // later.
            NavigationCompleted?.Invoke(this, new(sites != null && File.Exists(Path.Combine(sites, address.Host + address.AbsolutePath))));
        }

        // Not in the real API: what a page's window.open does.
        public void OpenWindow(string uri)
        {
            NewWindowRequested?.Invoke(this, new(uri));
        }
    }
}
