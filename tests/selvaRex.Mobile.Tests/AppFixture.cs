using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using Host;
using SchoolServer;

namespace selvaRex.Mobile.Tests;

[CollectionDefinition("app")]
public class AppCollection : ICollectionFixture<AppFixture> { }

// One app a process (MAUI's statics), started as the platform starts it, against the school server stand-in on loopback and the real RabbitMQ.
public sealed class AppFixture : IDisposable
{
    public static readonly StringWriter Output = new();
    public readonly Microsoft.AspNetCore.Builder.WebApplication Server;
    public readonly string Url, Folder;
    public readonly HttpClient Admin;

    public AppFixture()
    {
        Folder = Directory.CreateTempSubdirectory("selvarex").FullName;
        var vhost = Environment.GetEnvironmentVariable("SELVAREX_TEST_VHOST") is { Length: > 0 } v ? v : "/";
        Server = SchoolServerApp.Build(["--Urls=http://127.0.0.1:0", $"--SchoolServer:DataFile={Folder}/school.json", "--SchoolServer:PublishDelayMs=100",
            $"--SchoolServer:RabbitMQ:VirtualHost={vhost}", $"--SchoolServer:QueueInfo:VirtualHost={vhost}"]);
        Server.StartAsync().GetAwaiter().GetResult();
        Url = Server.Urls.First();
        Admin = new HttpClient { BaseAddress = new Uri(Url) };
        Environment.SetEnvironmentVariable("SELVAREX_API_URL", Url);
        Environment.SetEnvironmentVariable("SELVAREX_DATA", Path.Combine(Folder, "app"));
        Console.SetOut(TextWriter.Synchronized(Output));
        HostPlatform.Start(MauiProgram.CreateMauiApp, () => new MainActivity().PerformCreate(null));
    }

    public static string Screen => TextScreen.Render();

    public static async Task<string> WaitFor(string text, int seconds = 30)
    {
        var end = DateTime.UtcNow.AddSeconds(seconds);
        string screen;
        while (!(screen = Screen).Contains(text, StringComparison.OrdinalIgnoreCase))
        {
            if (DateTime.UtcNow > end) throw new Xunit.Sdk.XunitException($"'{text}' not shown; screen:\n{screen}");
            await Task.Delay(200);
        }
        return screen;
    }

    // Steps a calendar's arrows from today's month or week until its header shows the seed's, which starts on the given day (the seed is dated around December 2026).
    public static async Task ShowPeriod(string header, DateTime start)
    {
        await WaitFor("[ > ]");
        for (var i = 0; i < 600 && !Screen.Contains(header); i++) await Do(DateTime.Today < start ? "tap >" : "tap <");
        await WaitFor(header);
    }

    // Waits until the server has taken from mobile-queue a message of the app's (a read receipt, a sent message) that matches.
    public async Task AssertReceived(Func<JsonNode, bool> match)
    {
        async Task<bool> Received() => JsonNode.Parse(await Admin.GetStringAsync("/admin/data"))!["Received"]!.AsArray().Any(r => match(r!));
        for (var i = 0; i < 50 && !await Received(); i++) await Task.Delay(200);
        Assert.True(await Received());
    }

    public static async Task Do(params string[] commands)
    {
        foreach (var command in commands)
            Assert.True(await TextScreen.ExecuteAsync(command), $"'{command}' matched nothing; screen:\n{Screen}");
    }

    // Opens an account's home from wherever the app is: home of the same account, else log out, then choose the account (added by login the first time).
    public static async Task SignIn(string name = "Idrissi Rachid", string login = "parent1", string password = "Parent#2026")
    {
        for (var i = 0; i < 150 && !Output.ToString().Contains("==== PublicPage"); i++) await Task.Delay(200);
        for (var i = 0; i < 5 && Regex.IsMatch(Screen, "^---- (?!menu)", RegexOptions.Multiline); i++) await Do("back");
        if (!Screen.Contains("==== PublicPage"))
        {
            await HostPlatform.InvokeAsync(async () => { Shell.Current.FlyoutIsPresented = false; await Shell.Current.Navigation.PopToRootAsync(); });
            await Do("flyout");
            if (Screen.Contains(name)) { await Do("tap Accueil"); await WaitFor("(e820)"); return; }
            await Do("tap f02d");
            await WaitFor("==== PublicPage");
        }
        if (Screen.Contains(name)) await Do("tap " + name);
        else
        {
            await Do("tap account_add");
            await WaitFor("Se connecter");
            await Do($"type 1 {login}", $"type 2 {password}", "tap switch", "tap Se connecter");
        }
        for (var i = 0; i < 150 && !Regex.IsMatch(Screen, @"\(e820\)|---- popup"); i++) await Task.Delay(200);
        if (Screen.Contains("---- popup")) await Do($"type 1 {password}", "tap [ Se connecter");
        await WaitFor("(e820)");
    }

    public void Dispose() => Server.StopAsync().GetAwaiter().GetResult();
}
