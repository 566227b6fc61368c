/*
 * Backs the settings page: OnInitializedAsync loads the version, the update flag, the language,
 * account protection and calendar and storage permission state, and OnPropertyChanged then turns
 * user edits into actions. Turning the protection toggle on or off first fetches the server
 * password. It then opens a popup whose SetPassword or UnsetPassword command checks the typed
 * password's hash against that value before updating the session. Permission toggles request read
 * access, then write access, and store whether both were granted. Popups are looked up by name
 * during initialization and kept in fields that the commands and handlers show.
 */
using CommunityToolkit.Maui.Alerts;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using selvaRex.Mobile.Lib.Helpers;
using selvaRex.Mobile.Lib.Models;
using selvaRex.Mobile.Lib.Services;
using selvaRex.Mobile.Lib.Views;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Networking;
using Microsoft.Maui.Storage;
using Syncfusion.Maui.Popup;


namespace selvaRex.Mobile.Lib.ViewModels;

public partial class SettingsPageViewModel : AppViewModelBase
{
    /// <summary>
    /// The three selectable themes, each labelled in four languages; CurrentTheme is always set to
    /// one of these instances.
    /// </summary>
    public IEnumerable<ThemeModel> Themes { get; set; }
    [ObservableProperty]
    string? appVersion;
    [ObservableProperty]
    bool updateAvailable;
    [ObservableProperty]
    Lang? currentLanguage;

    /// <summary>
    /// Bound to a toggle. A value that differs from the session's flag starts the protect or
    /// unprotect flow, and the value is set back to the session's flag on failure, cancel or
    /// completion.
    /// </summary>
    [ObservableProperty]
    bool currentAccountProtected;
    [ObservableProperty]
    bool agendaAutorized;
    /// <summary>
    /// Kept as the negation of AgendaAutorized, so the toggle is enabled only while calendar access
    /// is not granted.
    /// </summary>
    [ObservableProperty]
    bool agendaAutorizedEnabled;
    [ObservableProperty]
    bool filesAutorized;
    [ObservableProperty]
    bool filesAutorizedEnabled;
    [ObservableProperty]
    ThemeModel currentTheme;

    readonly IConnectivity connectivity;
    readonly ServicesFactory servicesFactory;

    public SettingsPageViewModel(IConnectivity connectivity, ServicesFactory servicesFactory)
    {

        Themes = new List<ThemeModel>
        {
            new ThemeModel(AppTheme.Light, new Language("Clair", "فاتح", "Light", "Claro")),
            new ThemeModel(AppTheme.Dark, new Language("Sombre", "داكن", "Dark", "Oscura")),
            new ThemeModel(AppTheme.Unspecified, new Language("Système", "نظام", "System", "Sistema")),
        };

        // The theme is stored as an int and defaults to Light. Single throws if the stored number
        // matches none of the three entries in Themes.
        var appTheme = (AppTheme)Preferences.Get("AppTheme", (int)AppTheme.Light);
        CurrentTheme = Themes.Where(x => x.AppTheme == appTheme).Single();

        this.connectivity = connectivity;
        this.servicesFactory = servicesFactory;

    }
    /// <summary>
    /// On success, stores the server value in selvarexPassword and returns true. It returns false
    /// when the reply is not Ok, has a null value or throws, and in that case the field keeps its
    /// previous content.
    /// </summary>
    private async Task<bool> GetselvaRexPassword()
    {
        try
        {
            var ret = await Services.Subscription.GetPWD();

            if (ret.Ok && ret.Value is not null)
            {
                selvarexPassword = ret.Value;
                return true;
            }

            return false;
        }
        catch (Exception)
        {
            return false;
        }
    }

    /// <summary>
    /// Sends the old and new passwords, both hashed, and returns the server's Ok flag, or false on
    /// any exception. Password and NewPassword must be non-null here.
    /// </summary>
    private async Task<bool> ChangselvaRexPassword()
    {
        try
        {
            var ret = await Services.Subscription.ChangePWD(new ChangePWDRequest(
                Password!.HashPassword(),
                NewPassword!.HashPassword()
            ));

            return ret.Ok;

        }
        catch (Exception)
        {
            return false;
        }
    }

    public override async Task OnInitializedAsync()
    {
        AppVersion = $"Version {typeof(LibImpl).Assembly.GetName().Version.ToString(3)}";

        bool updateAvailable = await servicesFactory.CheckForUpdateService.UpdateAvailable();
        UpdateAvailable = updateAvailable;

        // These lookups must run before any command or property handler calls ShowAsync on the
        // fields.
        confirmDeletionPopup = GetControleValue<SfPopup>("confirmDeletionPopup");
        protectAccountPopup = GetControleValue<SfPopup>("protectAccountPopup");
        unprotectAccountPopup = GetControleValue<SfPopup>("unprotectAccountPopup");
        messagePopup = GetControleValue<SfPopup>("messagePopup");
        changePasswordPopup = GetControleValue<SfPopup>("changePasswordPopup");

        CurrentLanguage = LocalizationResourceManager.Languages.Where(x => x.Code == Session.CurrentSubscription!.Language).SingleOrDefault();

        CurrentAccountProtected = Session.CurrentSubscription!.Protected;

        // Calendar access counts only when read and write are both granted. If read is not
        // granted, its status is kept and write is not checked.
        var status = PermissionStatus.Unknown;

        status = await Permissions.CheckStatusAsync<Permissions.CalendarRead>();

        if (status == PermissionStatus.Granted)
        {
            status = await Permissions.CheckStatusAsync<Permissions.CalendarWrite>();
        }

        AgendaAutorized = status == PermissionStatus.Granted;
        AgendaAutorizedEnabled = AgendaAutorized == false;

        status = await Permissions.CheckStatusAsync<Permissions.StorageRead>();

        if (status == PermissionStatus.Granted)
        {
            status = await Permissions.CheckStatusAsync<Permissions.StorageWrite>();
        }

        FilesAutorized = status == PermissionStatus.Granted;
        FilesAutorizedEnabled = FilesAutorized == false;
    }

    /// <summary>
    /// This handler is async void, so the awaited work finishes after the property setter has
    /// returned. Changes made before IsInitialized is true, including those in the constructor and
    /// OnInitializedAsync, cause no side effects.
    /// </summary>
    protected override async void OnPropertyChanged(System.ComponentModel.PropertyChangedEventArgs e)
    {

        base.OnPropertyChanged(e);

        if (IsInitialized == false)
        {
            return;
        }

        switch (e.PropertyName)
        {
            case nameof(CurrentAccountProtected):
                {
                    // Comparing with the session's flag means the resets below, which re-enter
                    // this handler, do nothing more.
                    if (CurrentAccountProtected != Session.CurrentSubscription!.Protected)
                    {

                        if (connectivity.NetworkAccess != NetworkAccess.Internet)
                        {
                            Message = Resources.AppResources.InternetRequired;
                            await messagePopup.ShowAsync();

                            CurrentAccountProtected = Session.CurrentSubscription!.Protected;
                        }
                        else
                        {
                            // The server password must be loaded before either popup opens,
                            // because CheckSetPassword compares against it.
                            if (!await GetselvaRexPassword())
                            {
                                Message = Resources.AppResources.ServerInaccessible;
                                await messagePopup.ShowAsync();

                                CurrentAccountProtected = Session.CurrentSubscription!.Protected;

                            }
                            else if (CurrentAccountProtected)
                            {
                                Message = null;

                                Password = null;

                                await protectAccountPopup.ShowAsync();

                                protectAccountPopup.Focus();
                            }
                            else
                            {
                                Message = null;

                                Password = null;

                                await unprotectAccountPopup.ShowAsync();

                                unprotectAccountPopup.Focus();
                            }

                        }

                    }

                    break;
                }

            case nameof(CurrentLanguage):
                {
                    // Skips a null selection and a code equal to the current one, so the culture
                    // is set and saved only for a real change.
                    if (CurrentLanguage is not null && CurrentLanguage.Code != Session.CurrentSubscription!.Language)
                    {
                        LocalizationResourceManager.Instance.SetCulture(CurrentLanguage.Code!);
                        await Session.SetLanguageForCurrentSubscription(CurrentLanguage.Code!);
                    }
                    break;
                }

            case nameof(CurrentTheme):
                {
                    // Only acts when the theme differs from the running one. The int stored here
                    // is what the constructor reads back on the next start.
                    if (Application.Current!.UserAppTheme != CurrentTheme.AppTheme)
                    {
                        Session.LoadTheme(CurrentTheme.AppTheme);
                        Preferences.Set("AppTheme", (int)CurrentTheme.AppTheme);
                    }

                    break;
                }

            case nameof(AgendaAutorized):
                {

                    // Only switching on does anything. Read is requested first and write only if
                    // read is granted. For example, read granted and write denied leaves Denied,
                    // so the toggle is set back to false.
                    if (AgendaAutorized)
                    {
                        var status = PermissionStatus.Unknown;

                        status = await Permissions.CheckStatusAsync<Permissions.CalendarRead>();

                        if (status != PermissionStatus.Granted)
                        {
                            status = await Permissions.RequestAsync<Permissions.CalendarRead>();
                        }

                        if (status == PermissionStatus.Granted)
                        {
                            status = await Permissions.CheckStatusAsync<Permissions.CalendarWrite>();
                            if (status != PermissionStatus.Granted)
                            {
                                status = await Permissions.RequestAsync<Permissions.CalendarWrite>();
                            }
                        }

                        // Writing false here re-enters this handler, which ignores false values.
                        AgendaAutorized = status == PermissionStatus.Granted;
                        AgendaAutorizedEnabled = AgendaAutorized == false;
                    }

                    break;
                }

            case nameof(FilesAutorized):
                {

                    // Follows the same read-then-write sequence as the calendar case, using
                    // storage permissions.
                    if (FilesAutorized)
                    {
                        var status = PermissionStatus.Unknown;

                        status = await Permissions.CheckStatusAsync<Permissions.StorageRead>();

                        if (status != PermissionStatus.Granted)
                        {
                            status = await Permissions.RequestAsync<Permissions.StorageRead>();
                        }

                        if (status == PermissionStatus.Granted)
                        {
                            status = await Permissions.CheckStatusAsync<Permissions.StorageWrite>();
                            if (status != PermissionStatus.Granted)
                            {
                                status = await Permissions.RequestAsync<Permissions.StorageWrite>();
                            }
                        }


                        FilesAutorized = status == PermissionStatus.Granted;
                        FilesAutorizedEnabled = FilesAutorized == false;
                    }

                    break;
                }
        }
    }


    [ObservableProperty]
    string? password;
    [ObservableProperty]
    string? newPassword;
    /// <summary>
    /// The value fetched by GetselvaRexPassword. CheckSetPassword compares typed input against it,
    /// and SetPassword passes it to the session.
    /// </summary>
    string? selvarexPassword;

    /// <summary>
    /// Assigned in OnInitializedAsync; default! only silences nullable warnings until then.
    /// </summary>
    SfPopup confirmDeletionPopup = default!;
    SfPopup protectAccountPopup = default!;
    SfPopup unprotectAccountPopup = default!;
    SfPopup messagePopup = default!;
    SfPopup changePasswordPopup = default!;

    /// <summary>
    /// Only opens the confirmation popup; the deletion itself is done by RemoveCurrentSubscription.
    /// </summary>
    [RelayCommand]
    async Task AskRemoveCurrentSubscription()
    {
        if (Session.CurrentSubscription is not null)
        {
            await confirmDeletionPopup.ShowAsync();
        }
    }

    [RelayCommand]
    async Task FormChangeCurrentPassword()
    {
        if (Session.CurrentSubscription is not null)
        {
            // Clears earlier input and messages so the popup opens empty.
            Password = null;
            NewPassword = null;

            Message = null;

            await changePasswordPopup.ShowAsync();
        }
    }

    [RelayCommand]
    async Task RemoveCurrentSubscription()
    {
        if (Session.CurrentSubscription is not null)
        {
            // After removal, navigation goes to PublicPage; nothing happens when there is no
            // current subscription.
            await Session.RemoveCurrentSubscription();

            await Shell.Current.ShowPage<PublicPage>();
        }
    }


    /// <summary>
    /// CanExecute for SetPassword and UnsetPassword. It also sets Message so the popup can show why
    /// the command is blocked: an empty input gives the "required" text, and a hash mismatch gives
    /// the "incorrect" text.
    /// </summary>
    private bool CheckSetPassword()
    {
        if (string.IsNullOrEmpty(Password))
        {
            Message = "Mot de passe requis!";
            return false;
        }
        else if (Password.HashPassword() != selvarexPassword)
        {
            Message = "Mot de passe incorrect!";
            return false;
        }

        return true;
    }


    /// <summary>
    /// Checks run in order and stop at the first failure: connectivity, old password, new password,
    /// then length. A five-character new password is rejected and a six-character one passes.
    /// </summary>
    private bool CheckChangePassword()
    {
        if (connectivity.NetworkAccess != NetworkAccess.Internet)
        {
            Message = Resources.AppResources.InternetRequired;
            return false;
        }
        else if (string.IsNullOrEmpty(Password))
        {
            Message = "Ancien Mot de passe requis!";
            return false;
        }
        else if (string.IsNullOrEmpty(NewPassword))
        {
            Message = "Le nouveau Mot de passe est requis!";
            return false;
        }
        else if (NewPassword.Length < 6)
        {
            Message = "La longueur du mot de passe doit être supérieure à 6 caractères!";
            return false;
        }

        return true;
    }



    [RelayCommand(CanExecute = nameof(CheckChangePassword))]
    async Task ChangePassword()
    {
        if (await ChangselvaRexPassword())
        {
            // The new hash is saved locally only after the server has accepted the change.
            await Session.SetPasswordForCurrentSubscription(NewPassword!.HashPassword());

            await Toast.Make("La modification du mot de passe a été effectuée avec succès.", CommunityToolkit.Maui.Core.ToastDuration.Long, 14).Show();
        }
        else
        {
            await Toast.Make("L'ancien Mot de passe selvaRex n'est pas valide!", CommunityToolkit.Maui.Core.ToastDuration.Long, 14).Show();
        }

        // Inputs and the message are cleared whatever the outcome.
        Password = null;
        NewPassword = null;

        Message = null;
    }

    [RelayCommand(CanExecute = nameof(CheckSetPassword))]
    async Task SetPassword()
    {
        // Saves the server-fetched value, not the typed password, which is only validated against
        // it.
        await Session.SetProtectedForCurrentSubscription(selvarexPassword!);

        Message = null;
        // Resyncs the toggle from the session. Because the values then match, OnPropertyChanged
        // takes no further action.
        CurrentAccountProtected = Session.CurrentSubscription!.Protected;

        await Toast.Make("Votre compte est désormais sécurisé par un mot de passe.", CommunityToolkit.Maui.Core.ToastDuration.Long, 14).Show();
    }

    [RelayCommand]
    void PopupProtectionCanceled()
    {
        // We cancel the initial change made by a toggle in XAML file

        Message = null;

        // Because the toggle now equals the session's flag, the re-entered handler does nothing.
        CurrentAccountProtected = Session.CurrentSubscription!.Protected;
    }

    [RelayCommand(CanExecute = nameof(CheckSetPassword))]
    async Task UnsetPassword()
    {
        await Session.RemoveProtectedForCurrentSubscription();

        Message = null;
        // Resyncs the toggle with the session after protection is removed, as SetPassword does
        // after adding it.
        CurrentAccountProtected = Session.CurrentSubscription!.Protected;

        await Toast.Make("L'accès à votre compte est désormais  possible sans mot de passe.", CommunityToolkit.Maui.Core.ToastDuration.Long, 14).Show();
    }

    [RelayCommand]
    void Quit()
    {
        Application.Current!.Quit();
    }

}
