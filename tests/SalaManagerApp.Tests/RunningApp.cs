using System.Text.Json;
using Xunit;

// MAUI's Preferences and Application.Current are process-wide, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SalaManagerApp.Tests;

/// <summary>The app started as stubs/MauiHost starts it, with a preferences file of its own.</summary>
sealed class RunningApp
{
    public readonly string PreferencesPath = Path.Combine(Directory.CreateTempSubdirectory().FullName, "preferences.json");
    public readonly MauiHost Host;

    public RunningApp(Dictionary<string, string> preferences)
    {
        File.WriteAllText(PreferencesPath, JsonSerializer.Serialize(preferences));
        Host = MauiHost.Start(PreferencesPath);
    }

    public Dictionary<string, string> SavedPreferences() =>
        JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(PreferencesPath))!;

    public void Tap(string text) => Run(Host.Controls().FindIndex(v => v is Button b && b.Text == text), "");

    public void Type(string placeholder, string text) =>
        Run(Host.Controls().FindIndex(v => v is Entry e && e.Placeholder == placeholder), " " + text);

    public string EntryText(string placeholder) =>
        Host.Controls().OfType<Entry>().Single(e => e.Placeholder == placeholder).Text;

    void Run(int index, string rest)
    {
        Assert.True(index >= 0, "no such control on " + Host.CurrentPage.Title);
        Host.Run($"{index + 1}{rest}");
    }
}
