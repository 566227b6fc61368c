/*
 * Defines the application object. The constructor loads the XAML, registers styles from the app
 * assembly, and sets an AppShell built from the service provider as the main page. LoadTheme
 * switches the user theme and reposts itself to the main thread when it is called from another
 * thread. AddLocalStyles and LoadStyleFromAssembly read style dictionaries from embedded resources
 * and merge them into the app resources.
 */
namespace selvaRex.Mobile;
using selvaRex.Mobile.Lib;
using selvaRex.Mobile.Lib.Views;



public partial class App : Application
{
    public App(IServiceProvider sp)
    {
        InitializeComponent();

        this.RegisterStyles(typeof(MauiProgram).Assembly);
        MainPage = new AppShell(sp);
    }
    public void LoadTheme(AppTheme theme)
    {
        // Nothing happens when the requested theme already matches. Otherwise, UserAppTheme is set
        // only on the main thread, so a call from another thread retries there and returns.
        if (Application.Current.RequestedTheme != theme)
        {
            if (!MainThread.IsMainThread)
            {
                MainThread.BeginInvokeOnMainThread(new Action(() => LoadTheme(theme)));
                return;
            }
            Application.Current.UserAppTheme = theme;
        }
    }

    private void AddLocalStyles()
    {
        LoadStyleFromAssembly("Colors.xaml");
        LoadStyleFromAssembly("PageStyles.xaml");
        LoadStyleFromAssembly("ButtonStyles.xaml");
        LoadStyleFromAssembly("LabelStyles.xaml");
        LoadStyleFromAssembly("FrameStyles.xaml");
        LoadStyleFromAssembly("ControlsStyles.xaml");
        LoadStyleFromAssembly("EntryStyles.xaml");
    }
    private void LoadStyleFromAssembly(string name)
    {
        var assembly = typeof(MauiProgram).Assembly;
        // Colors.xaml, for example, is looked up as selvaRex.Mobile.Resources.Styles.Colors.xaml.
        // A missing resource gives null and is skipped without error.
        var stream = assembly.GetManifestResourceStream($"selvaRex.Mobile.Resources.Styles.{name}");

        if (stream != null)
        {
            using var reader = new System.IO.StreamReader(stream);
            var resources = reader.ReadToEnd();
            this.Resources.MergedDictionaries.Add(new ResourceDictionary().LoadFromXaml(resources));
        }
    }
}
