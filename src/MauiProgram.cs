/*
 * Builds the MAUI app with App as its application, the Blazor WebView services and one MainPage
 * shared by every resolve.
 */
namespace LiveAnchoView;

public static class MauiProgram
{
    public static MauiApp CreateMauiApp()
    {
        var builder = MauiApp.CreateBuilder();
        builder.UseMauiApp<App>();
        builder.Services.AddMauiBlazorWebView();
        builder.Services.AddSingleton<MainPage>();
        return builder.Build();
    }
}
