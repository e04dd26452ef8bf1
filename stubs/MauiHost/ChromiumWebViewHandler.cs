// Stand-in for the platform WebView, which MAUI has no handler for on Linux: the page's WebView is
// backed by a headless Debian chromium through PuppeteerSharp. Source navigates, each main-frame load
// raises Navigated, EvaluateJavaScriptAsync answers with the page's value, Reload reloads.
using Microsoft.Maui.Handlers;
using PuppeteerSharp;
using IBrowser = PuppeteerSharp.IBrowser;

namespace MauiHost;

public class ChromiumWebViewHandler : WebViewHandler
{
    public static readonly PropertyMapper<IWebView, ChromiumWebViewHandler> ChromiumMapper = new()
    {
        [nameof(IWebView.Source)] = MapSource,
    };

    public static readonly CommandMapper<IWebView, ChromiumWebViewHandler> ChromiumCommandMapper = new()
    {
        [nameof(IWebView.EvaluateJavaScriptAsync)] = MapEvaluateJavaScriptAsync,
        [nameof(IWebView.Reload)] = MapReload,
    };

    private static readonly Lazy<Task<IBrowser>> browser = new(LaunchAsync);
    private readonly Lazy<Task<IPage>> page;

    public ChromiumWebViewHandler() : base(ChromiumMapper, ChromiumCommandMapper)
    {
        page = new(OpenPageAsync);
    }

    protected override object CreatePlatformView() => new();

    private static async Task<IBrowser> LaunchAsync()
    {
        var launched = await Puppeteer.LaunchAsync(new LaunchOptions
        {
            ExecutablePath = "/usr/bin/chromium",
            Args = ["--no-sandbox", "--disable-gpu", "--disable-background-networking", "--disable-component-update", "--disable-sync", "--no-first-run"],
        });
        AppDomain.CurrentDomain.ProcessExit += (_, _) => launched.CloseAsync().Wait();
        return launched;
    }

    private async Task<IPage> OpenPageAsync()
    {
        var opened = await (await browser.Value).NewPageAsync();
        opened.Load += (_, _) =>
        {
            var url = opened.Url;
            if (url != "about:blank")
            {
                Application.Current!.Dispatcher.Dispatch(() => VirtualView.Navigated(WebNavigationEvent.NewPage, url, WebNavigationResult.Success));
            }
        };
        return opened;
    }

    public static async void MapSource(ChromiumWebViewHandler handler, IWebView webView)
    {
        // A null source unloads the page; before any page is opened there is nothing to unload.
        var url = (webView.Source as UrlWebViewSource)?.Url ?? "about:blank";
        if (url == "about:blank" && !handler.page.IsValueCreated)
        {
            return;
        }
        try
        {
            await (await handler.page.Value).GoToAsync(url);
        }
        catch (NavigationException)
        {
            // A later Source or Reload cut this navigation short.
        }
    }

    public static async void MapEvaluateJavaScriptAsync(ChromiumWebViewHandler handler, IWebView webView, object? arg)
    {
        var request = (EvaluateJavaScriptAsyncRequest)arg!;
        try
        {
            request.SetResult(await (await handler.page.Value).EvaluateExpressionAsync<string?>(request.Script) ?? "null");
        }
        catch (EvaluationFailedException)
        {
            // The page navigated away while the script ran.
            request.SetResult("null");
        }
    }

    public static async void MapReload(ChromiumWebViewHandler handler, IWebView webView, object? arg)
    {
        await (await handler.page.Value).ReloadAsync();
    }
}
