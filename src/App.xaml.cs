/*
 * Loads the app's XAML markup, then gives the window it creates a new AppShell as its root page.
 */
namespace SalaManagerApp
{
    public partial class App : Application
    {
        public App() => InitializeComponent();

        protected override Window CreateWindow(IActivationState? activationState)
        {
            return new Window(new AppShell());
        }
    }
}
