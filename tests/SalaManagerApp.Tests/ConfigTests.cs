/*
 * Drives the app through RunningApp, which starts the host on a preferences file written from the
 * given dictionary. The first test checks that the opening page is MainPage, with start and stop
 * buttons for rooms 1 to 10 plus the status and config buttons. The second types IPs on the config
 * page, saves, reads the file back and reopens the page to see the values reloaded.
 */
using Xunit;

namespace SalaManagerApp.Tests;

public class ConfigTests
{
    [Fact]
    public void AppStartsOnMainPageWithEveryRoomButton()
    {
        var app = new RunningApp([]);

        Assert.IsType<MainPage>(app.Host.CurrentPage);
        var buttons = app.Host.Controls().OfType<Button>().Select(b => b.Text).ToList();
        for (var sala = 1; sala <= 10; sala++)
        {
            Assert.Contains($"Iniciar Sala {sala}", buttons);
            Assert.Contains($"Parar Sala {sala}", buttons);
        }
        Assert.Contains("Atualizar Status", buttons);
        Assert.Contains("Configurar IPs", buttons);
    }

    [Fact]
    public void ConfigPageShowsSavesAndReloadsRoomIps()
    {
        // Only Sala1IP is preset, so IP Sala 1 starts filled and IP Sala 2 starts empty.
        var app = new RunningApp(new() { ["Sala1IP"] = "127.0.0.1" });

        app.Tap("Configurar IPs");
        Assert.IsType<ConfigPage>(app.Host.CurrentPage);
        Assert.Equal("127.0.0.1", app.EntryText("IP Sala 1"));
        Assert.Equal("", app.EntryText("IP Sala 2"));

        app.Type("IP Sala 2", "127.0.0.2");
        app.Type("IP Sala 10", "127.0.0.10");
        app.Tap("Salvar Configuração");
        var saved = app.SavedPreferences();
        Assert.Equal("127.0.0.2", saved["Sala2IP"]);
        Assert.Equal("127.0.0.10", saved["Sala10IP"]);
        // A room left blank keeps no saved value, so the main page falls back to its default.
        Assert.False(saved.ContainsKey("Sala3IP"));

        app.Tap("Voltar");
        Assert.IsType<MainPage>(app.Host.CurrentPage);

        app.Tap("Configurar IPs");
        Assert.Equal("127.0.0.1", app.EntryText("IP Sala 1"));
        Assert.Equal("127.0.0.2", app.EntryText("IP Sala 2"));
        Assert.Equal("127.0.0.10", app.EntryText("IP Sala 10"));
    }
}
