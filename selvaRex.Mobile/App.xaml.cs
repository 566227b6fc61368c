/*
 * Starts the app behind a loading page, then runs a startup sequence. The sequence checks for an
 * older install under a different application id, asks LibLoader whether an update is needed,
 * loads the library into the service container, initializes its database and runs its Process
 * step. Each failure path stops the sequence and shows a message through the shared
 * LoadingPageViewModel, and only an Authorized status swaps MainPage for the library's AppShell.
 * The view model's refresh handler reruns the whole sequence, so a retry starts again from the
 * version check. Unhandled and unobserved exceptions are logged, copied to the clipboard and shown
 * on the loading page.
 */
using System.Diagnostics;
using System.Reflection;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Networking;
using selvaRex.Mobile.Loader;

namespace selvaRex.Mobile
{
    public partial class App : Application
    {
        /// <summary>
        /// Handed to LibLoader.Load and built through BuildContainer during startup.
        /// </summary>
        private readonly ServiceContainer serviceContainer;
        private readonly IAppSettings appSettings;
        private readonly IFileLogger logger;
        /// <summary>
        /// Shared by the loading page, the refresh handler and exception logging, so every status
        /// or error message appears on the same page.
        /// </summary>
        private readonly LoadingPageViewModel loadingPageVM;

        public App(ServiceContainer sc, IAppSettings appSettings, IFileLogger logger)
        {
            InitializeComponent();
            // The handlers are attached first, so failures in the rest of construction and in
            // startup are also logged.
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
            TaskScheduler.UnobservedTaskException += TaskScheduler_UnobservedTaskException;

            UserAppTheme = AppTheme.Light;
            serviceContainer = sc;
            this.appSettings = appSettings;            
            this.logger = logger;
            // The log is cleared on each construction, so it holds only output from the current
            // run; clearing before SetLogger and LoadLibAsync keeps their entries.
            logger.Clear();

            LibLoader.SetLogger(logger);
            
            loadingPageVM = new LoadingPageViewModel();
            // A refresh from the loading page shows a busy message and reruns the full startup
            // sequence; LoadLibAsync is not awaited, so the handler returns as soon as the
            // sequence starts.
            loadingPageVM.Refreshandler += async (object e, EventArgs args) =>
            {
                await loadingPageVM.SetLoadingIndicator("Chargement en cours");
                LoadLibAsync();
            };

            // The loading page becomes MainPage before startup begins, so every indicator set by
            // LoadLibAsync has a visible page.
            MainPage = new LoadingPage(loadingPageVM);
            LoadLibAsync();            
        }

        /// <summary>
        /// Set in OnStart's finally block, so it becomes true even if base.OnStart throws.
        /// </summary>
        public static bool IsAppInitialized { get; private set; } = false;

        protected override void OnStart()
        {
            try
            {                
                base.OnStart();
            }
            finally
            {
                IsAppInitialized = true;
            }
        }
        protected override void OnSleep()
        {
            base.OnSleep();            
        }

        protected override void OnResume()
        {
            base.OnResume();            
        }

        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            var ex = (Exception)e.ExceptionObject;
            LogUnhandledException(ex);
        }

	    private void TaskScheduler_UnobservedTaskException(object? sender, UnobservedTaskExceptionEventArgs e)
	    {
            LogUnhandledException(e.Exception);
            // Prevent the application from crashing ...
            e.SetObserved();
	    }

        /// <summary>
        /// Writes the exception to the log, copies the whole log to the clipboard, then shows the
        /// message on the loading page; as async void, the event handlers return without waiting
        /// for these steps.
        /// </summary>
        private async void LogUnhandledException(Exception ex)
        {
            await logger.LogExceptionAsync("Unhandled exception", ex);
            await logger.ToClipboard();
            await loadingPageVM.SetErrorIndicator(ex.Message);

            Console.WriteLine("Unhandled exception: " + ex.Message);
        }

        private async void LoadLibAsync()
        {
            // If an exception is thrown before CheckForUpdateAsync returns, result stays Ok; it is
            // read again after Process to decide whether NotifyUpdatedAsync runs.
            AppUpdateResult result = AppUpdateResult.Ok;
            RegistrationStatus status = default;

            result = AppUpdateResult.Ok;
            try
            {
                // Easly possible to removed here //
                if(appSettings.ApplicationId != appSettings.OldApplicationId)
                {
                    // Startup stops with a version-conflict message when the configured id differs
                    // from the old one and an app with the old id is still installed.
                    if (Android.App.Application.Context.IsAppInstalled(appSettings.OldApplicationId))
                    {
                        await loadingPageVM.SetErrorIndicator("Conflit de Versions !", "Une autre version de cette application est installée sur votre appareil. Veuillez la désinstaller pour continuer avec cette version.");
                        return;
                    }
                }
                // Easly possible to removed here //

                result = await LibLoader.CheckForUpdateAsync(appSettings);

                // UpdateFromStoreRequired opens the store and stops; Ok or LibUpdated loads the
                // library; any other result stops with a generic error when the device has
                // internet access, and with the no-connection indicator otherwise.
                if (result == AppUpdateResult.UpdateFromStoreRequired)
                {
                    await loadingPageVM.SetInformationIndicator("Mise à jour requise !", "Une nouvelle version est déjà disponible sur le store. Veuillez mettre à jour l'application pour continuer.");
                    await RedirectToStoreAsync();
                    return;
                }
                else if (result == AppUpdateResult.Ok || result == AppUpdateResult.LibUpdated)
                {
                    await LibLoader.Load(serviceContainer, appSettings);
                }
                else if(Connectivity.Current.NetworkAccess == NetworkAccess.Internet)
                {
                    await loadingPageVM.SetErrorIndicator("Erreur !", "Une erreur est survenue. Veuillez Réessayer plus tard.");
                    return;
                }
                else
                {
                    await loadingPageVM.SetInternetNotAvailableIndicators();
                    return;
                }
            }
            catch (Exception ex)
            {
                // Exceptions from the checks or the load are only logged, and execution continues;
                // the LibLoader.lib null check below turns a failed load into an error message.
                await logger.LogExceptionAsync(ex);
                await logger.ToClipboard();
            }

            // Copies the log whenever any exception was recorded in this run, including ones
            // logged through the same logger handed to LibLoader.
            if (logger.HasException)
            {
                await logger.ToClipboard();
            }

            if (LibLoader.lib == null)
            {
                await loadingPageVM.SetErrorIndicator("Erreur !", "Une erreur est survenue merci de réessayer");
                return;
            }            
            serviceContainer.BuildContainer();

            this.loadingPageVM.AppVersion = LibLoader.GetAppVersion().ToString(3);
            // A false result from database creation stops startup before Process runs.
            if (await LibLoader.lib.DatabaseInitialize() == false)
            {
                await loadingPageVM.SetErrorIndicator("Problème de démarrage !", "Problème lors de la création de la base de données, merci de réessayer");
                return;
            }

            serviceContainer.BuildContainer();
            try
            {
                status = await LibLoader.lib.Process();
            }
            catch (Exception ex)
            {
                await loadingPageVM.SetErrorIndicator("Erreur !", "Une erreur est survenue merci de réessayer plus tard!");
                await logger.LogExceptionAsync(ex);
                return;
            }

            // The update notification is sent only after Process returned without throwing.
            if (result == AppUpdateResult.LibUpdated)
            {
                await LibLoader.NotifyUpdatedAsync(appSettings);
            }

            // Only Authorized replaces the loading page: styles from the library assembly are
            // registered first, then MainPage becomes the library's AppShell.
            switch (status)
            {
                case RegistrationStatus.Authorized:
                    this.RegisterStyles(LibLoader.Assembly!);
                    MainPage = LibLoader.lib.AppShell;
                    break;

                case RegistrationStatus.InternetNotAvailable:
                    await loadingPageVM.SetInternetNotAvailableIndicators();
                    break;

                case RegistrationStatus.Unauthorized:
                    await loadingPageVM.SetErrorIndicator("Problème d'authorisation !", "Cet appareil n'est pas autorisé à utiliser cette application");
                    break;
                default:
                    await loadingPageVM.SetErrorIndicator("Erreur !", "Une erreur est survenue merci de réessayer plus tard");
                    break;            
            }            
        }

        /// <summary>
        /// Builds the store address from the application id on Android or from the iOS store id on
        /// iOS; on any other platform appUrl stays empty and nothing is opened.
        /// </summary>
        public async Task RedirectToStoreAsync()
        {
            string? appUrl = string.Empty;

            // Egalement possible d'ouvrir directement le store play sur l'application.
            if (DeviceInfo.Platform == DevicePlatform.Android)
            {
                appUrl = "https://play.google.com/store/apps/details?id=" + appSettings.ApplicationId;
            }
            else if (DeviceInfo.Platform == DevicePlatform.iOS)
            {
                appUrl = "https://apps.apple.com/app/id" + appSettings.AppleStoreId;
            }

            if (!string.IsNullOrEmpty(appUrl))
            {
                await Microsoft.Maui.ApplicationModel.Launcher.OpenAsync(new Uri(appUrl));
            }
        }

        /// <summary>
        /// Does nothing when the requested theme already matches; otherwise a call made off the
        /// main thread re-posts itself there before UserAppTheme is set.
        /// </summary>
        public void LoadTheme(AppTheme theme)
        {
            if (Application.Current!.RequestedTheme != theme)
            {
                if(!MainThread.IsMainThread)
                {
                    MainThread.BeginInvokeOnMainThread(() => LoadTheme(theme));
                    return;
                }

                Application.Current!.UserAppTheme = theme;
                
            }
        }
        
    }
}
