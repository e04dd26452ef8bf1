using LiveAnchoView;
using MauiHost;

MainPage page = Host.Start();
var blazorWebView = page.FindByName<View>("blazorWebView");
Console.WriteLine("window: " + page.Window.Title);
Console.WriteLine("name: " + page.FindByName<Label>("LableAppName").Text);
Console.WriteLine("version: " + page.FindByName<Label>("LableAppVersion").Text);
Console.WriteLine(blazorWebView.IsVisible ? "shows: Blazor view" : "shows: loading screen");
while (!blazorWebView.IsVisible)
{
    await Task.Delay(500);
}
Console.WriteLine("shows: Blazor view");
