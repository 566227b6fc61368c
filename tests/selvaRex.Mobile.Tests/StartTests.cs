namespace selvaRex.Mobile.Tests;

[Collection("app")]
public class StartTests(AppFixture app)
{
    [Fact]
    public async Task The_start_shows_the_loading_page_with_its_version_then_registers_and_reaches_the_shell()
    {
        await AppFixture.WaitFor("==== PublicPage");
        Assert.Contains("v 1.0.0", AppFixture.Output.ToString());
        Assert.Contains("Chargement en cours", AppFixture.Output.ToString());
        var data = await app.Admin.GetStringAsync("/admin/data");
        Assert.Contains("\"Devices\"", data);
    }
}
