/*
 * Runs the app as the host starts it, against a local site served from the douyin folder, and
 * checks the page end to end: the start screen, the swap to the Blazor view, log writing and
 * rotation, full and update parses, a verify page, a failing request and a failing rule. The
 * fixture starts everything once for the class, and the orderer keeps declaration order, so state
 * carries over. For example, the Blazor view is already shown before the first parse, and the log
 * left by the rotation test keeps collecting lines that the last test searches.
 */
using System.Net;
using System.Net.Sockets;
using LiveAnchoView.components.live;
using LiveAnchoView.model;
using LiveAnchoView.util;
using LiveAnchoView.view.douyin;
using MauiHost;
using Xunit;
using Xunit.Abstractions;
using Xunit.Sdk;

namespace LiveAnchoView.Tests;

/// <summary>
/// The app as MauiProgram builds it, started once by the host with its own settings folder, and the
/// stand-in Douyin site on a free port.
/// </summary>
public class AppFixture
{
    public AppFixture()
    {
        // This must run before config.json is written and before Host.Start, because getConfig and
        // the logs folder both resolve from currPath.
        Setting.currPath = Directory.CreateTempSubdirectory("liveanchoview").FullName;
        Site = "http://127.0.0.1:" + FreePort();
        // video_limit is a JSON integer, so getConfig returns it as a boxed int, while douyin_url
        // comes back as text.
        File.WriteAllText(Path.Combine(Setting.currPath, "config.json"), $"{{\"video_limit\": 1, \"douyin_url\": \"{Site}\"}}");
        DouyinSite.Start(Site);
        Page = Host.Start();
    }

    public MainPage Page { get; }

    public string Site { get; }

    public static int FreePort()
    {
        // Binding to port 0 makes the OS pick an unused port, which is read back and then released
        // for the caller.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }
}

/// <summary>
/// Runs a class's tests in the order they are written: the page's state carries from one to the next.
/// </summary>
public class DeclarationOrderer : ITestCaseOrderer
{
    /// <summary>
    /// Sorting by each test method's metadata token puts the methods of one class in the order they
    /// are written.
    /// </summary>
    public IEnumerable<T> OrderTestCases<T>(IEnumerable<T> testCases) where T : ITestCase =>
        testCases.OrderBy(test => test.TestMethod.Method.ToRuntimeMethod().MetadataToken);
}

[TestCaseOrderer("LiveAnchoView.Tests.DeclarationOrderer", "LiveAnchoView.Tests")]
public class MainPageTests(AppFixture app) : IClassFixture<AppFixture>
{
    private readonly MainPage page = app.Page;
    /// <summary>
    /// Built when the test class is created, which is after the fixture has already moved currPath
    /// to the temp folder.
    /// </summary>
    private readonly string log = Path.Combine(Setting.currPath, "logs", "app.txt");

    private View Find(string name) => page.FindByName<View>(name);

    private DataItem HomePage(string path) => new() { link = app.Site + path, platform = "dy" };

    /// <summary>
    /// Opens the page with the stand-in site's rule, or the one given; the task ends with what the page hands on.
    /// </summary>
    private Task<AppArgs> Parse(DataItem item, bool isPageUpdate, string? rule = null)
    {
        var handedOn = new TaskCompletionSource<AppArgs>();
        // Subscriptions from earlier calls stay attached. Their sources are already complete, so
        // TrySetResult on them just returns false instead of throwing.
        page.MainPageCommandEvent += (_, e) => handedOn.TrySetResult(e);
        page.OpenBrowserParse(item, rule ?? File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "douyin", "rule.txt")), isPageUpdate);
        return handedOn.Task;
    }

    private static async Task Until(Func<bool> condition, int seconds)
    {
        // Checks the condition first, then the deadline, then waits 100 ms. A condition that is
        // already true returns without any wait, and a 5-second limit allows about 50 checks.
        for (var end = DateTime.Now.AddSeconds(seconds); !condition(); await Task.Delay(100))
        {
            Assert.True(DateTime.Now < end, "timed out");
        }
    }

    [Fact]
    public void StartShowsTheLoadingScreenWithTitleNameAndVersion()
    {
        // The window's title equals the page's because App.CreateWindow copies mainPage.Title.
        Assert.Equal(("短视频监控宝", "短视频监控宝"), (page.Title, page.Window.Title));
        Assert.Equal("短视频监控宝", page.FindByName<Label>("LableAppName").Text);
        Assert.Equal("v1.2", page.FindByName<Label>("LableAppVersion").Text);
        Assert.Equal(Application.Current!.Resources["PageBackgroundColor"], page.BackgroundColor);
        // Checked before any Alert has run, so the logs folder must already be made at start-up.
        Assert.True(Directory.Exists(Path.Combine(Setting.currPath, "logs")));
        Assert.True(Find("PageLoadStack").IsVisible);
        Assert.False(Find("blazorWebView").IsVisible);
    }

    [Fact]
    public async Task PageSuccessLoadSwapsTheLoadingScreenForTheBlazorView()
    {
        page.PageSuccessLoad();

        // Polled for up to 5 seconds, so a swap that lands later through the dispatcher still
        // passes.
        await Until(() => Find("blazorWebView").IsVisible, 5);
        Assert.False(Find("PageLoadStack").IsVisible);
    }

    [Fact]
    public void AlertAppendsAnInfoLine()
    {
        page.Alert("first");
        page.Alert("second");

        // Each line has a prefix before [INFO]: and ends in \n. The pattern also requires that
        // second comes right after first and is the last line.
        Assert.Matches(@"\[INFO\]:first\n[^\n]+\[INFO\]:second\n$", File.ReadAllText(log));
    }

    [Fact]
    public void AlertRenamesALogPastFiveMegabytesAndStartsANewOne()
    {
        // 5 * 1024 * 1024 + 1 = 5,242,881 bytes puts the log one byte past five megabytes.
        File.WriteAllBytes(log, new byte[5 * 1024 * 1024 + 1]);

        page.Alert("rotated");

        // Exactly one app_*.txt may exist, so no earlier test may have rotated the log. That file
        // keeps the old bytes unchanged.
        var rotated = Assert.Single(Directory.GetFiles(Path.GetDirectoryName(log)!, "app_*.txt"));
        Assert.Equal(5 * 1024 * 1024 + 1, new FileInfo(rotated).Length);
        // The ^ and $ anchors leave room for only this one line in the new log.
        Assert.Matches(@"^[^\n]+\[INFO\]:rotated\n$", File.ReadAllText(log));
    }

    [Fact]
    public async Task AFullParseHandsOnRenderedAndFetchedVideosMergedNewestFirst()
    {
        // DataItem overrides no Equals, so the assert below compares references and the page must
        // hand on this very object.
        var item = HomePage("/user/demo?from=share");

        var handedOn = await Parse(item, false).WaitAsync(TimeSpan.FromSeconds(60));

        Assert.Equal(("DouyinHomePageData", item), (handedOn.command, handedOn.item));
        var videos = ((DouyinWebDataModel)handedOn.data).data;
        // The update run below hands on only 7001 and 7002, so 7003 and 7004 here come from the
        // fetched list, merged in.
        Assert.Equal(["7003", "7001", "7004", "7002"], videos.Select(video => video.awemeId));
        Assert.Equal("rendered newer", videos[1].desc);
        Assert.Equal([(300, 1), (500, 3)], videos[0].video.bitRateList.Select(bitRate => (bitRate.dataSize, bitRate.qualityType)));
        var fallback = Assert.Single(videos[2].video.bitRateList);
        Assert.Equal((900, "https://v.example/7004/play.mp4"), (fallback.dataSize, fallback.playAddr.Single().src));
        Assert.Equal("c3RhbmRpbg==", HttpRequestHelper.cookie.GetCookies(new Uri("https://www.douyin.com"))["ttwid"]?.Value);
        // After handing on, the page must hide the browsing WebView and show the Blazor view
        // again.
        await Until(() => !Find("webView").IsVisible && Find("blazorWebView").IsVisible, 5);
    }

    [Fact]
    public async Task AnUpdateRunOfAPageWithVideosHandsOnTheRenderedOnesOnly()
    {
        // Compared with the full parse above, the fetched 7003 and 7004 must be missing from this
        // result.
        var handedOn = await Parse(HomePage("/user/demo"), true).WaitAsync(TimeSpan.FromSeconds(60));

        Assert.Equal(["7001", "7002"], ((DouyinWebDataModel)handedOn.data).data.Select(video => video.awemeId));
    }

    [Fact]
    public async Task AVerifyPageHandsOnNothingAndShowsTheWebView()
    {
        // Not awaited, because a verify page must never raise the event; the task is only checked
        // to be still pending.
        var handedOn = Parse(HomePage("/verify"), true);

        await Until(() => Find("webView").IsVisible, 60);
        Assert.False(Find("blazorWebView").IsVisible);
        Assert.False(handedOn.IsCompleted);
    }

    [Fact]
    public void HttpGetGivesEmptyTextWhenTheRequestFails()
    {
        // The port was just released, so nothing listens there and the request fails.
        var nowhere = "http://127.0.0.1:" + AppFixture.FreePort() + "/";

        // Both overloads, the string-and-bool one and the CookieContainer one, must give an empty
        // string on failure rather than throw.
        Assert.Equal("", HttpRequestHelper.HttpGet(nowhere, "", true));
        Assert.Equal("", HttpRequestHelper.HttpGet(nowhere, (CookieContainer?)null));
    }

    [Fact]
    public async Task AParseErrorIsLoggedAndThePageReloadedToParseAgain()
    {
        // The rule text 'not json' makes parsing fail. The returned task is discarded because
        // nothing is awaited from it.
        _ = Parse(HomePage("/user/demo"), true, "'not json'");

        // Splitting on 解析出错 gives more than two pieces only once that text appears at least twice,
        // which means a second failed parse after the reload.
        await Until(() => File.ReadAllText(log).Split("解析出错").Length > 2, 60);
    }
}
