/*
 * Prints the app's labels, then prints what parsing the args' link with their rule hands on, or
 * waits until the Blazor view shows.
 */
using LiveAnchoView;
using LiveAnchoView.components.live;
using LiveAnchoView.model;
using LiveAnchoView.util;
using MauiHost;
using Newtonsoft.Json;

MainPage page = Host.Start();
var blazorWebView = page.FindByName<View>("blazorWebView");
Console.WriteLine("window: " + page.Window.Title);
Console.WriteLine("name: " + page.FindByName<Label>("LableAppName").Text);
Console.WriteLine("version: " + page.FindByName<Label>("LableAppVersion").Text);
Console.WriteLine(blazorWebView.IsVisible ? "shows: Blazor view" : "shows: loading screen");

// With a home page link and a rule file: parse that page and print what the page hands on.
if (args.Length >= 2)
{
    DouyinSite.Start((string)Setting.getConfig("douyin_url")!);
    var handedOn = new TaskCompletionSource<AppArgs>();
    page.MainPageCommandEvent += (_, e) => handedOn.TrySetResult(e);
    page.OpenBrowserParse(new DataItem { link = args[0], platform = "dy" }, File.ReadAllText(args[1]), args.Length > 2 && args[2] == "update");
    if (await Task.WhenAny(handedOn.Task, Task.Delay(TimeSpan.FromMinutes(2))) == handedOn.Task)
    {
        Console.WriteLine(handedOn.Task.Result.command + ":");
        Console.WriteLine(JsonConvert.SerializeObject(handedOn.Task.Result.data, Formatting.Indented));
    }
    else
    {
        Console.WriteLine("nothing handed on");
    }
    return;
}

while (!blazorWebView.IsVisible)
{
    await Task.Delay(500);
}
Console.WriteLine("shows: Blazor view");
