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
        Server = SchoolServerApp.Build(["--Urls=http://127.0.0.1:0", $"--SchoolServer:DataFile={Folder}/school.json", "--SchoolServer:PublishDelayMs=100"]);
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

    public static async Task Do(params string[] commands)
    {
        foreach (var command in commands)
            Assert.True(await TextScreen.ExecuteAsync(command), $"'{command}' matched nothing; screen:\n{Screen}");
    }

    public void Dispose() => Server.StopAsync().GetAwaiter().GetResult();
}
