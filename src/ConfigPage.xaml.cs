/*
 * Lets the user view and edit stored addresses for ten rooms. When the page is built, each entry
 * is filled from device preferences. Save writes the entries back under the same keys and removes
 * the key for any blank entry. Back pops the page off the navigation stack.
 */
using Microsoft.Maui.Storage;

namespace SalaManagerApp;

public partial class ConfigPage : ContentPage
{
    public ConfigPage()
    {
        InitializeComponent();
        // Must run after InitializeComponent, because the entry fields it fills are created when
        // the XAML loads.
        CarregarConfiguracao();
    }

    private void CarregarConfiguracao()
    {
        Sala1Entry.Text = Preferences.Get("Sala1IP", "");
        Sala2Entry.Text = Preferences.Get("Sala2IP", "");
        Sala3Entry.Text = Preferences.Get("Sala3IP", "");
        Sala4Entry.Text = Preferences.Get("Sala4IP", "");
        Sala5Entry.Text = Preferences.Get("Sala5IP", "");
        Sala6Entry.Text = Preferences.Get("Sala6IP", "");
        Sala7Entry.Text = Preferences.Get("Sala7IP", "");
        Sala8Entry.Text = Preferences.Get("Sala8IP", "");
        Sala9Entry.Text = Preferences.Get("Sala9IP", "");
        Sala10Entry.Text = Preferences.Get("Sala10IP", "");
    }

    private void OnSalvarClicked(object sender, EventArgs e)
    {
        // Each key must match the one read in CarregarConfiguracao, or saved addresses will not
        // reappear. A blank entry removes its key, so the main page falls back to that room's
        // default address.
        SalvarIP("Sala1IP", Sala1Entry.Text);
        SalvarIP("Sala2IP", Sala2Entry.Text);
        SalvarIP("Sala3IP", Sala3Entry.Text);
        SalvarIP("Sala4IP", Sala4Entry.Text);
        SalvarIP("Sala5IP", Sala5Entry.Text);
        SalvarIP("Sala6IP", Sala6Entry.Text);
        SalvarIP("Sala7IP", Sala7Entry.Text);
        SalvarIP("Sala8IP", Sala8Entry.Text);
        SalvarIP("Sala9IP", Sala9Entry.Text);
        SalvarIP("Sala10IP", Sala10Entry.Text);

        // The alert's task is not awaited, but all ten keys have already been written when it
        // shows.
        DisplayAlert("Sucesso", "Configuração salva com sucesso!", "OK");
    }

    private static void SalvarIP(string chave, string? ip)
    {
        // Whitespace-only text counts as blank, so "  " removes the key; other text is stored
        // exactly as typed, spaces included.
        if (string.IsNullOrWhiteSpace(ip))
            Preferences.Remove(chave);
        else
            Preferences.Set(chave, ip);
    }

    private async void OnVoltarClicked(object sender, EventArgs e)
    {
        // Edits that have not been saved are not written to preferences.
        await Navigation.PopAsync();
    }
}
