/*
 * Drives the one running app through its account flows with AppFixture's text commands: the public
 * page, adding an account by login, creating a student account from a Massar code and a
 * confidential code, the profile and children, protected accounts, and the settings' password
 * change, deletion, language and theme. Each test first brings the shared app to a known screen
 * through LogOut or SignIn, because whatever one test leaves (the open page, accounts added, a
 * changed password) is still there for the next. Every step taps or types into a numbered field,
 * then waits for text that shows the app got there.
 */
using selvaRex.Mobile.Lib.Models;
using selvaRex.Mobile.Lib.ViewModels;

namespace selvaRex.Mobile.Tests;

/// <summary>
/// The "app" collection shares one AppFixture, and so one app and one server, among the test
/// classes, so xUnit runs these tests one after another rather than in parallel.
/// </summary>
[Collection("app")]
public class AccountsTests(AppFixture app)
{
    /// <summary>
    /// Signing in first makes the flyout with its f02d item reachable from whatever screen the
    /// previous test left, and f02d must land on the public page.
    /// </summary>
    static async Task LogOut()
    {
        await AppFixture.SignIn();
        await AppFixture.Do("flyout", "tap f02d");
        await AppFixture.WaitFor("==== PublicPage");
    }

    [Fact]
    public async Task The_public_page_lists_the_accounts_and_the_public_news()
    {
        await LogOut();
        // Waiting for the public news first means the account list is rendered by the time it is
        // checked; Idrissi Rachid is the account SignIn added.
        var screen = await AppFixture.WaitFor("Rentrée scolaire");
        Assert.Contains("Idrissi Rachid", screen);
    }

    [Fact]
    public async Task Adding_by_login_shows_the_servers_message_for_a_wrong_password_and_refuses_an_account_already_there()
    {
        await LogOut();
        await AppFixture.Do("tap account_add");
        await AppFixture.WaitFor("Se connecter");
        await AppFixture.Do("type 1 parent1", "type 2 Wrong#1", "tap switch", "tap Se connecter");
        await AppFixture.WaitFor("Login ou mot de passe incorrect.");
        // The right password for parent1, whose account LogOut's SignIn already added, so the app
        // refuses it as a duplicate instead of opening home.
        await AppFixture.Do("type 2 Parent#2026", "tap switch", "tap Se connecter");
        await AppFixture.WaitFor("Ce compte existe déjà");
        // Cancelling closes the form so that the next test's SignIn starts from the public page.
        await AppFixture.Do("tap Annuler");
    }

    [Fact]
    public async Task A_student_creates_an_account_with_the_massar_code_and_the_confidential_code_and_sees_the_teachers()
    {
        await LogOut();
        await AppFixture.Do("tap account_add");
        await AppFixture.WaitFor("Créer un nouveau compte");
        // The first Suivant after these entries must be refused with the required-code message
        // below.
        await AppFixture.Do("tap Créer un nouveau compte", "tap Élève", "tap Suivant", "type 1 x", "type 1 ", "tap Suivant");
        await AppFixture.WaitFor("Code Massar requis!");
        await AppFixture.Do("type 1 J130045871", "tap Suivant");
        await AppFixture.WaitFor("Code Confidentiel");
        await AppFixture.Do("type 1 1", "type 2 1", "type 3 1", "type 4 1");
        await AppFixture.WaitFor("Code confidentiel incorrecte!");
        // No Suivant follows: entering the fourth digit of the right code is enough to reach the
        // home screen, marked by (e820).
        await AppFixture.Do("type 1 7", "type 2 3", "type 3 0", "type 4 5");
        await AppFixture.WaitFor("(e820)");
        await AppFixture.Do("flyout", "tap Enseignants");
        await AppFixture.WaitFor("Mathématiques");
    }

    [Fact]
    public async Task The_parent_sees_the_profile_refreshed_and_the_children_and_logs_out_keeping_the_account()
    {
        // No LogOut here: if the parent's home is already open, SignIn just keeps it.
        await AppFixture.SignIn();
        await AppFixture.Do("flyout", "tap Profil");
        await AppFixture.WaitFor("==== Profil");
        // Tapping e815 on the profile must bring up the phone number fetched for it.
        await AppFixture.Do("tap e815");
        await AppFixture.WaitFor("+212 600 000 001");
        await AppFixture.Do("flyout", "tap Enfants");
        var screen = await AppFixture.WaitFor("Idrissi Inès");
        Assert.Contains("J130045871", screen);
        await AppFixture.Do("flyout", "tap f02d");
        await AppFixture.WaitFor("==== PublicPage");
        // Logging out keeps the account on the public page's list.
        Assert.Contains("Idrissi Rachid", AppFixture.Screen);
    }

    [Fact]
    public async Task A_protected_account_refuses_a_wrong_password_and_opens_home_with_the_right_one()
    {
        // Added by login once; after LogOut the account is chosen from the list and asks for its
        // password in a popup.
        await AppFixture.SignIn("Idrissi Yassine", "eleve1", "Eleve1#2026");
        await LogOut();
        // The leading bracket targets the rendered button, since buttons show as "[ text ]" and
        // other text on the screen contains the same words.
        await AppFixture.Do("tap Idrissi Yassine", "type 1 Wrong#1", "tap [ Se connecter");
        await AppFixture.WaitFor("Mot de passe incorrect!");
        await AppFixture.Do("type 1 Eleve1#2026", "tap [ Se connecter");
        await AppFixture.WaitFor("(e820)");
    }

    [Fact]
    public async Task A_student_changes_the_password_in_the_settings_then_deletes_the_account()
    {
        await LogOut();
        await AppFixture.SignIn("Chraibi Salma", "eleve2", "Eleve2#2026");
        await AppFixture.Do("tap e803");
        await AppFixture.WaitFor("Supprimer mon compte");
        // Both the password change and the deletion are confirmed through the button reading Oui.
        await AppFixture.Do("tap Changer mon mot de passe", "type 1 Eleve2#2026", "type 2 Salma#2027", "tap [ Oui", "tap Supprimer mon compte", "tap [ Oui");
        await AppFixture.WaitFor("==== PublicPage");
        Assert.DoesNotContain("Chraibi Salma", AppFixture.Screen);
        // Logging in again with the new password shows that the change reached the server and not
        // only the local account.
        await AppFixture.Do("tap account_add", "type 1 eleve2", "type 2 Salma#2027", "tap switch", "tap Se connecter");
        await AppFixture.WaitFor("(e820)");
    }

    [Fact]
    public async Task The_language_and_theme_chosen_in_the_settings_change_the_strings_and_the_theme()
    {
        await AppFixture.SignIn();
        await AppFixture.Do("tap e803");
        await AppFixture.WaitFor("Supprimer mon compte");
        // The page builds its language and theme rows hidden, so the choice is set on its view model as their combo boxes would.
        async Task Choose(Lang lang, AppTheme theme) => await Host.HostPlatform.InvokeAsync(async () =>
        {
            // Shell and the page's bindings live on the UI thread, so this runs through
            // HostPlatform.InvokeAsync; the current page's BindingContext is the settings view
            // model.
            var settings = (SettingsPageViewModel)Shell.Current.CurrentPage.BindingContext;
            settings.CurrentLanguage = lang;
            // Single throws unless exactly one entry of Themes has the asked AppTheme.
            settings.CurrentTheme = settings.Themes.Single(t => t.AppTheme == theme);
        });
        await Choose(Lang.English, AppTheme.Dark);
        await AppFixture.WaitFor("Delete my account");
        // Besides the English strings, the chosen Dark entry must reach Application.Current's
        // UserAppTheme.
        Assert.Equal(AppTheme.Dark, Application.Current!.UserAppTheme);
        // Going back to French and Light lets later tests find the French strings they wait for.
        await Choose(Lang.French, AppTheme.Light);
        await AppFixture.WaitFor("Supprimer mon compte");
    }
}
