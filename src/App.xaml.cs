/*
 * Hands the MainPage that dependency injection supplies to each window it creates, and titles that
 * window after the page.
 */
namespace LiveAnchoView;

public partial class App : Application
{
    private readonly MainPage mainPage;

    public App(MainPage mainPage)
    {
        InitializeComponent();
        this.mainPage = mainPage;
    }

    protected override Window CreateWindow(IActivationState? activationState)
    {
        return new Window(mainPage) { Title = mainPage.Title };
    }
}
