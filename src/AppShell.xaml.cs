/*
 * Shell with no code-behind logic; InitializeComponent loads its whole layout from XAML.
 */
namespace SalaManagerApp
{
    public partial class AppShell : Shell
    {
        public AppShell() => InitializeComponent();
    }
}
