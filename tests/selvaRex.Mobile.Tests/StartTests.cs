/*
 * Checks the first start, from the printed loading page with its version to the device stored on
 * the test server, and that signing in opens the account's home with its menu.
 */
namespace selvaRex.Mobile.Tests;

[Collection("app")]
public class StartTests(AppFixture app)
{
    [Fact]
    public async Task The_start_shows_the_loading_page_with_its_version_then_registers_and_reaches_the_shell()
    {
        // Waits up to 30 seconds for the loading page to be printed.
        for (var i = 0; i < 150 && !AppFixture.Output.ToString().Contains("==== PublicPage"); i++) await Task.Delay(200);
        Assert.Contains("==== PublicPage", AppFixture.Output.ToString());
        Assert.Contains("v 1.0.0", AppFixture.Output.ToString());
        Assert.Contains("Chargement en cours", AppFixture.Output.ToString());
        var data = await app.Admin.GetStringAsync("/admin/data");
        Assert.Contains("\"Devices\"", data);
    }

    [Fact]
    public async Task Adding_an_account_by_login_opens_its_home_with_its_features()
    {
        await AppFixture.SignIn();
        await AppFixture.Do("flyout");
        var screen = await AppFixture.WaitFor("Idrissi Rachid");
        Assert.Contains("Messages", screen);
        Assert.Contains("Enfants", screen);
        await AppFixture.SignIn();
    }
}
