using LiveAnchoView.util;
using MauiHost;
using Xunit;
using Xunit.Abstractions;
using Xunit.Sdk;

namespace LiveAnchoView.Tests;

/// <summary>
/// The app as MauiProgram builds it, started once by the host with its own settings folder.
/// </summary>
public class AppFixture
{
    public AppFixture()
    {
        Setting.currPath = Directory.CreateTempSubdirectory("liveanchoview").FullName;
        Page = Host.Start();
    }

    public MainPage Page { get; }
}

/// <summary>
/// Runs a class's tests in the order they are written: the page's state carries from one to the next.
/// </summary>
public class DeclarationOrderer : ITestCaseOrderer
{
    public IEnumerable<T> OrderTestCases<T>(IEnumerable<T> testCases) where T : ITestCase =>
        testCases.OrderBy(test => test.TestMethod.Method.ToRuntimeMethod().MetadataToken);
}

[TestCaseOrderer("LiveAnchoView.Tests.DeclarationOrderer", "LiveAnchoView.Tests")]
public class MainPageTests(AppFixture app) : IClassFixture<AppFixture>
{
    private readonly MainPage page = app.Page;
    private readonly string log = Path.Combine(Setting.currPath, "logs", "app.txt");

    private View Find(string name) => page.FindByName<View>(name);

    private static async Task Until(Func<bool> condition, int seconds)
    {
        for (var end = DateTime.Now.AddSeconds(seconds); !condition(); await Task.Delay(100))
        {
            Assert.True(DateTime.Now < end, "timed out");
        }
    }

    [Fact]
    public void StartShowsTheLoadingScreenWithTitleNameAndVersion()
    {
        Assert.Equal(("短视频监控宝", "短视频监控宝"), (page.Title, page.Window.Title));
        Assert.Equal("短视频监控宝", page.FindByName<Label>("LableAppName").Text);
        Assert.Equal("v1.2", page.FindByName<Label>("LableAppVersion").Text);
        Assert.Equal(Application.Current!.Resources["PageBackgroundColor"], page.BackgroundColor);
        Assert.True(Directory.Exists(Path.Combine(Setting.currPath, "logs")));
        Assert.True(Find("PageLoadStack").IsVisible);
        Assert.False(Find("blazorWebView").IsVisible);
    }

    [Fact]
    public async Task PageSuccessLoadSwapsTheLoadingScreenForTheBlazorView()
    {
        page.PageSuccessLoad();

        await Until(() => Find("blazorWebView").IsVisible, 5);
        Assert.False(Find("PageLoadStack").IsVisible);
    }

    [Fact]
    public void AlertAppendsAnInfoLine()
    {
        page.Alert("first");
        page.Alert("second");

        Assert.Matches(@"\[INFO\]:first\n[^\n]+\[INFO\]:second\n$", File.ReadAllText(log));
    }

    [Fact]
    public void AlertRenamesALogPastFiveMegabytesAndStartsANewOne()
    {
        File.WriteAllBytes(log, new byte[5 * 1024 * 1024 + 1]);

        page.Alert("rotated");

        var rotated = Assert.Single(Directory.GetFiles(Path.GetDirectoryName(log)!, "app_*.txt"));
        Assert.Equal(5 * 1024 * 1024 + 1, new FileInfo(rotated).Length);
        Assert.Matches(@"^[^\n]+\[INFO\]:rotated\n$", File.ReadAllText(log));
    }
}
