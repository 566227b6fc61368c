// Stand-in for the Android platform layer of .NET MAUI: UI thread and dispatcher, the app's Window, dialogs, and the typed-command loop.
using System.Collections.Concurrent;
using System.Reflection;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Handlers;

namespace Host;

public static class HostPlatform
{
    static readonly Dictionary<string, Func<string, Task>> commands = new(StringComparer.OrdinalIgnoreCase);
    static readonly object printLock = new();
    static string? dataFolder;
    static Timer? refresh;
    internal static UiDispatcher? Ui;
    internal static Assembly AppAssembly = Assembly.GetEntryAssembly()!;
    internal static Window? Window;
    static IMauiContext? context;

    public static string DataFolder
    {
        get
        {
            dataFolder ??= Environment.GetEnvironmentVariable("SELVAREX_DATA") is { Length: > 0 } d ? d : Path.Combine(Environment.CurrentDirectory, ".appdata");
            Directory.CreateDirectory(dataFolder);
            return dataFolder;
        }
    }

    public static MauiApp? App { get; private set; }

    public static void Print(string text)
    {
        lock (printLock) Console.Out.WriteLine(text);
    }

    public static void RegisterCommand(string verb, Func<string, Task> run) => commands[verb] = run;

    internal static Func<string, Task>? FindCommand(string verb) => commands.GetValueOrDefault(verb);

    public static void Start(Func<MauiApp> createMauiApp, Action launchActivity)
    {
        if (Ui == null)
        {
            Ui = new UiDispatcher();
            DispatcherProvider.SetCurrent(Ui);
            AppAssembly = createMauiApp.Method.DeclaringType?.Assembly ?? AppAssembly;
            Essentials.Install();
            DevicePermissions.Install();
            DependencyService.Register<IFontNamedSizeService, FontSizes>();
            refresh = new Timer(_ => Ui.Post(() => { try { TextScreen.Refresh(); } catch { } }, quiet: true), null, 500, 500);
        }
        InvokeAsync(() =>
        {
            App = createMauiApp();
            launchActivity();
            return Task.CompletedTask;
        }).GetAwaiter().GetResult();
        Ui.WaitIdleAsync(TimeSpan.FromSeconds(2)).GetAwaiter().GetResult();
    }

    public static void Run(Func<MauiApp> createMauiApp, Action launchActivity)
    {
        Start(createMauiApp, launchActivity);
        while (Console.ReadLine() is { } line)
        {
            if (line.Trim().Equals("quit", StringComparison.OrdinalIgnoreCase)) break;
            if (line.Trim().Length == 0) continue;
            try
            {
                if (!TextScreen.ExecuteAsync(line).GetAwaiter().GetResult()) Print($"(nothing matches: {line.Trim()})");
            }
            catch (Exception e) { Print("! " + e); }
        }
        refresh?.Dispose();
    }

    public static void ShowWindow()
    {
        var services = App!.Services;
        var app = services.GetRequiredService<IApplication>();
        var window = (Window)app.CreateWindow(null);
        context = new MauiContext(new HostServices(services));
        window.Handler = new StubHandler(context);
        ((Application)app).Handler = new StubHandler(context);
        Attach(window.Page);
        window.PropertyChanged += (_, e) => { if (e.PropertyName == nameof(Window.Page)) Attach(window.Page); };
        Window = window;
        ((IWindow)window).Created();
        ((IWindow)window).Activated();
        TextScreen.Refresh(force: true);
    }

    internal static void Attach(Page? page)
    {
        if (page is { Handler: null } && context != null) page.Handler = new StubHandler(context);
    }

    public static Task InvokeAsync(Func<Task> action)
    {
        if (!Ui!.IsDispatchRequired) return action();
        var done = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
        Ui.Post(async () =>
        {
            try { await action(); done.TrySetResult(); }
            catch (Exception e) { done.TrySetException(e); }
        });
        return done.Task;
    }

    internal static T OnUi<T>(Func<T> f)
    {
        if (!Ui!.IsDispatchRequired) return f();
        T result = default!;
        InvokeAsync(() => { result = f(); return Task.CompletedTask; }).GetAwaiter().GetResult();
        return result;
    }
}

/// <summary>
/// Runs posted actions in order on one background thread named ui, where Android's dispatcher posts
/// them to the main looper.
/// </summary>
sealed class UiDispatcher : IDispatcher, IDispatcherProvider
{
    readonly BlockingCollection<(Action Run, bool Quiet)> queue = new();
    readonly Thread thread;
    int busy;
    long lastBusy = Environment.TickCount64;

    public UiDispatcher()
    {
        thread = new Thread(Loop) { IsBackground = true, Name = "ui" };
        thread.Start();
    }

    public bool IsDispatchRequired => Thread.CurrentThread != thread;
    public IDispatcher? GetForCurrentThread() => IsDispatchRequired ? null : this;
    public bool Dispatch(Action action) { Post(action); return true; }
    public bool DispatchDelayed(TimeSpan delay, Action action) { Task.Delay(delay).ContinueWith(_ => Post(action)); return true; }
    public IDispatcherTimer CreateTimer() => new UiTimer(this);

    public void Post(Action action, bool quiet = false)
    {
        if (!quiet) { Interlocked.Increment(ref busy); lastBusy = Environment.TickCount64; }
        queue.Add((action, quiet));
    }

    void Loop()
    {
        SynchronizationContext.SetSynchronizationContext(new UiContext(this));
        foreach (var (run, quiet) in queue.GetConsumingEnumerable())
        {
            try { run(); }
            catch (Exception e) { HostPlatform.Print("! " + e); }
            if (!quiet) { lastBusy = Environment.TickCount64; Interlocked.Decrement(ref busy); }
        }
    }

    public async Task WaitIdleAsync(TimeSpan max)
    {
        var end = Environment.TickCount64 + (long)max.TotalMilliseconds;
        while (Environment.TickCount64 < end && (busy > 0 || Environment.TickCount64 - lastBusy < 300))
            await Task.Delay(50);
    }

    sealed class UiContext(UiDispatcher ui) : SynchronizationContext
    {
        public override void Post(SendOrPostCallback d, object? state) => ui.Post(() => d(state));
        public override void Send(SendOrPostCallback d, object? state) => HostPlatform.OnUi(() => { d(state); return 0; });
        public override SynchronizationContext CreateCopy() => this;
    }

    sealed class UiTimer(UiDispatcher ui) : IDispatcherTimer
    {
        Timer? timer;
        public TimeSpan Interval { get; set; }
        public bool IsRepeating { get; set; } = true;
        public bool IsRunning => timer != null;
        public event EventHandler? Tick;

        public void Start()
        {
            Stop();
            var period = Interval < TimeSpan.FromMilliseconds(1) ? TimeSpan.FromMilliseconds(1) : Interval;
            Timer? me = null;
            me = timer = new Timer(_ => ui.Post(() =>
            {
                if (timer != me) return;
                if (!IsRepeating) Stop();
                Tick?.Invoke(this, EventArgs.Empty);
            }), null, period, IsRepeating ? period : Timeout.InfiniteTimeSpan);
        }

        public void Stop() { timer?.Dispose(); timer = null; }
    }
}

/// <summary>
/// Serves as every native handler: it keeps the virtual view but creates no native control, so
/// UpdateValue maps nothing, PlatformArrange lays out nothing and GetDesiredSize reports zero,
/// where Android's handlers measure and arrange real views.
/// </summary>
sealed class StubHandler(IMauiContext context) : IViewHandler, IWindowHandler
{
    readonly object platformView = new();
    public IMauiContext? MauiContext { get; private set; } = context;
    public IElement? VirtualView { get; private set; }
    IView? IViewHandler.VirtualView => VirtualView as IView;
    IWindow IWindowHandler.VirtualView => (IWindow)VirtualView!;
    public object PlatformView => platformView;
    public bool HasContainer { get; set; }
    public object? ContainerView => null;
    public void SetMauiContext(IMauiContext mauiContext) => MauiContext = mauiContext;
    public void SetVirtualView(IElement view) => VirtualView = view;
    public void UpdateValue(string property) { }
    public void Invoke(string command, object? args = null) { if (command == "Terminate") Environment.Exit(0); }
    public void DisconnectHandler() => VirtualView = null;
    public Size GetDesiredSize(double widthConstraint, double heightConstraint) => Size.Zero;
    public void PlatformArrange(Rect frame) { }
}

sealed class HostServices(IServiceProvider inner) : IKeyedServiceProvider
{
    public object? GetService(Type serviceType) => inner.GetService(serviceType);

    public object? GetKeyedService(Type serviceType, object? serviceKey) => serviceKey switch
    {
        "Microsoft.Maui.Controls.DisplayAlert" => (Func<Page, AlertArguments, Task<bool>>)Dialog.Alert,
        "Microsoft.Maui.Controls.DisplayActionSheet" => (Func<Page, ActionSheetArguments, Task<string>>)Dialog.ActionSheet,
        "Microsoft.Maui.Controls.DisplayPrompt" => (Func<Page, PromptArguments, Task<string>>)Dialog.Prompt,
        _ => (inner as IKeyedServiceProvider)?.GetKeyedService(serviceType, serviceKey),
    };

    public object GetRequiredKeyedService(Type serviceType, object? serviceKey) =>
        GetKeyedService(serviceType, serviceKey) ?? throw new InvalidOperationException($"No service {serviceType} for key {serviceKey}");
}

/// <summary>
/// Alerts, action sheets and prompts become entries in Open that wait until Done is given a result,
/// instead of native Android dialogs.
/// </summary>
sealed class Dialog
{
    internal static readonly List<Dialog> Open = new();
    public string? Title, Message, Placeholder;
    public string? Text;
    public bool HasField;
    public string?[] Buttons = [];
    public string? CancelButton;
    public readonly TaskCompletionSource<string?> Done = new();

    static async Task<string?> Show(Dialog d)
    {
        Open.Add(d);
        TextScreen.Refresh();
        try { return await d.Done.Task; }
        finally { Open.Remove(d); }
    }

    internal static async Task<bool> Alert(Page page, AlertArguments a)
    {
        var r = await Show(new Dialog { Title = a.Title, Message = a.Message, Buttons = [a.Accept, a.Cancel], CancelButton = a.Cancel });
        return r != null && r == a.Accept;
    }

    internal static async Task<string> ActionSheet(Page page, ActionSheetArguments a) =>
        (await Show(new Dialog { Title = a.Title, Buttons = [a.Destruction, .. a.Buttons, a.Cancel], CancelButton = a.Cancel }))!;

    internal static async Task<string> Prompt(Page page, PromptArguments a)
    {
        var d = new Dialog { Title = a.Title, Message = a.Message, Placeholder = a.Placeholder, Text = a.InitialValue, HasField = true, Buttons = [a.Accept, a.Cancel], CancelButton = a.Cancel };
        return await Show(d) == a.Accept ? d.Text ?? "" : null!;
    }
}

// Android's named font sizes (sp), as the platform's IFontNamedSizeService gives them to XAML's FontSize="Caption"...
public sealed class FontSizes : IFontNamedSizeService
{
    public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => size switch
    {
        NamedSize.Micro => 10, NamedSize.Small => 14, NamedSize.Medium => 17, NamedSize.Large => 22, NamedSize.Body => 16,
        NamedSize.Header => 96, NamedSize.Title => 24, NamedSize.Subtitle => 16, NamedSize.Caption => 12, _ => 14
    };
}
