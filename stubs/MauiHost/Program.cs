// Stand-in for the MAUI platform (Android, iOS, Windows), which cannot run on these machines.
// It starts the app through MauiProgram.CreateMauiApp(), shows the current page as text and
// takes one command a line: "n" taps button n or empties entry n, "n text" types into entry n.
using System.Reflection;
using System.Text.Json;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Handlers;
using Microsoft.Maui.Storage;
using SalaManagerApp;

var host = MauiHost.Start(args.Length > 0 ? args[0] : "preferences.json");
Console.WriteLine(host.Screen());
while (Console.ReadLine() is { } line)
{
    Console.WriteLine(host.Run(line));
}

public class MauiHost
{
    readonly Window window;

    MauiHost(Window window) => this.window = window;

    public static MauiHost Start(string preferencesPath)
    {
        DispatcherProvider.SetCurrent(new InlineDispatcher());
        typeof(Preferences).GetMethod("SetDefault", BindingFlags.Static | BindingFlags.NonPublic)!
            .Invoke(null, [new JsonPreferences(preferencesPath)]);

        var services = MauiProgram.CreateMauiApp().Services;
        var context = new MauiContext(services);
        var window = (Window)services.GetRequiredService<IApplication>().CreateWindow(new ActivationState(context));
        var handler = new WindowHandler();
        handler.SetMauiContext(context);
        window.Handler = handler;
        // A platform's shell view creates the page of the current ShellContent when it shows it.
        ((IShellContentController)((Shell)window.Page!).CurrentItem.CurrentItem.CurrentItem).GetOrCreateContent();
        ((IWindow)window).Created();
        ((IWindow)window).Activated();
        return new MauiHost(window);
    }

    public Page CurrentPage => ((Shell)window.Page!).CurrentPage;

    /// <summary>The page's entries and buttons in visual-tree order; command n is item n - 1.</summary>
    public List<View> Controls() => Views(CurrentPage).Where(v => v is Entry or Button).ToList();

    public string Run(string line)
    {
        var parts = line.Trim().Split(' ', 2);
        var controls = Controls();
        if (int.TryParse(parts[0], out var n) && n >= 1 && n <= controls.Count)
        {
            if (controls[n - 1] is Entry entry)
                entry.Text = parts.Length > 1 ? parts[1] : "";
            else if (controls[n - 1] is Button button)
                Tap(button);
        }
        else if (parts[0] != "")
        {
            return $"No entry or button {parts[0]}.";
        }
        return Screen();
    }

    public string Screen()
    {
        var lines = new List<string> { $"== {CurrentPage.Title}" };
        var n = 0;
        foreach (var view in Views(CurrentPage))
        {
            switch (view)
            {
                case Label label: lines.Add(label.Text); break;
                case Entry entry: lines.Add($"[{++n}] {entry.Placeholder}: {entry.Text}"); break;
                case Button button: lines.Add($"[{++n}] {button.Text}"); break;
            }
        }
        return string.Join(Environment.NewLine, lines);
    }

    static IEnumerable<View> Views(IVisualTreeElement element)
    {
        foreach (var child in element.GetVisualChildren())
        {
            if (child is View view)
                yield return view;
            foreach (var descendant in Views(child))
                yield return descendant;
        }
    }

    // The Clicked handlers are async void: wait until they end, for a few seconds at most, since
    // an awaited alert never closes here.
    static void Tap(Button button)
    {
        var context = new CountingContext();
        var previous = SynchronizationContext.Current;
        SynchronizationContext.SetSynchronizationContext(context);
        try
        {
            button.SendClicked();
        }
        finally
        {
            SynchronizationContext.SetSynchronizationContext(previous);
        }
        SpinWait.SpinUntil(() => context.Pending == 0, TimeSpan.FromSeconds(5));
    }

    class CountingContext : SynchronizationContext
    {
        int pending;

        public int Pending => Volatile.Read(ref pending);

        public override void OperationStarted() => Interlocked.Increment(ref pending);

        public override void OperationCompleted() => Interlocked.Decrement(ref pending);

        public override void Post(SendOrPostCallback callback, object? state) =>
            ThreadPool.QueueUserWorkItem(_ =>
            {
                SetSynchronizationContext(this);
                callback(state);
                SetSynchronizationContext(null);
            });
    }

    /// <summary>
    /// Runs each action at once on the calling thread and says no dispatch is needed, unlike MAUI's
    /// dispatchers, which queue work onto the UI thread; CreateTimer throws here, where MAUI
    /// returns a timer.
    /// </summary>
    class InlineDispatcher : IDispatcher, IDispatcherProvider
    {
        public bool IsDispatchRequired => false;

        public bool Dispatch(Action action)
        {
            action();
            return true;
        }

        /// <summary>
        /// The delayed action runs on a thread-pool thread, unlike MAUI, which runs it on the
        /// dispatcher's thread.
        /// </summary>
        public bool DispatchDelayed(TimeSpan delay, Action action)
        {
            Task.Delay(delay).ContinueWith(_ => action());
            return true;
        }

        public IDispatcherTimer CreateTimer() => throw new NotSupportedException();

        public IDispatcher? GetForCurrentThread() => this;
    }

    /// <summary>
    /// Its platform element is a bare object and its mapper is empty, so unlike MAUI's
    /// WindowHandler no window property reaches a native window.
    /// </summary>
    class WindowHandler() : ElementHandler<IWindow, object>(new PropertyMapper<IWindow, WindowHandler>())
    {
        protected override object CreatePlatformElement() => new();
    }

    /// <summary>Keeps the preferences in a JSON file, so saved values outlast a restart.</summary>
    class JsonPreferences(string path) : IPreferences
    {
        /// <summary>
        /// The sharedName argument is ignored throughout, so every named store shares this one
        /// dictionary, unlike MAUI, which keeps each shared name apart.
        /// </summary>
        readonly Dictionary<string, string> values =
            File.Exists(path) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(path))! : [];

        public bool ContainsKey(string key, string? sharedName = null) => values.ContainsKey(key);

        public void Remove(string key, string? sharedName = null)
        {
            values.Remove(key);
            Save();
        }

        public void Clear(string? sharedName = null)
        {
            values.Clear();
            Save();
        }

        public void Set<T>(string key, T value, string? sharedName = null)
        {
            if (value is null)
                values.Remove(key);
            else
                values[key] = Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture)!;
            Save();
        }

        public T Get<T>(string key, T defaultValue, string? sharedName = null) =>
            values.TryGetValue(key, out var value)
                ? (T)Convert.ChangeType(value, typeof(T), System.Globalization.CultureInfo.InvariantCulture)
                : defaultValue;

        void Save() => File.WriteAllText(path, JsonSerializer.Serialize(values));
    }
}
