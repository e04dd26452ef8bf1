// Stand-in for the MAUI platform host, which does not run on Linux: it gives MAUI a UI thread
// dispatcher, builds the app with MauiProgram.CreateMauiApp and creates its window, with no screen,
// and gives the page's WebView the chromium handler.
using System.Collections.Concurrent;
using LiveAnchoView;
using Microsoft.Maui.Dispatching;

namespace MauiHost;

public static class Host
{
    public static MainPage Start()
    {
        DispatcherProvider.SetCurrent(new HostDispatcher());
        var mauiApp = MauiProgram.CreateMauiApp();
        var context = new MauiContext(mauiApp.Services);
        var window = (Window)mauiApp.Services.GetRequiredService<IApplication>().CreateWindow(new ActivationState(context));
        var page = (MainPage)window.Page!;
        var handler = new ChromiumWebViewHandler();
        handler.SetMauiContext(context);
        page.FindByName<WebView>("webView").Handler = handler;
        return page;
    }
}

/// <summary>
/// One thread that runs what is dispatched to it, in order, as a platform's UI thread does.
/// </summary>
public class HostDispatcher : IDispatcher, IDispatcherProvider
{
    private readonly BlockingCollection<Action> queue = new();
    private readonly Thread thread;

    public HostDispatcher()
    {
        thread = new Thread(() =>
        {
            foreach (var action in queue.GetConsumingEnumerable())
            {
                action();
            }
        }) { IsBackground = true };
        thread.Start();
    }

    public bool IsDispatchRequired => Thread.CurrentThread != thread;

    public bool Dispatch(Action action)
    {
        queue.Add(action);
        return true;
    }

    public bool DispatchDelayed(TimeSpan delay, Action action)
    {
        Task.Delay(delay).ContinueWith(_ => Dispatch(action));
        return true;
    }

    public IDispatcherTimer CreateTimer() => throw new NotSupportedException();

    public IDispatcher? GetForCurrentThread() => this;
}
