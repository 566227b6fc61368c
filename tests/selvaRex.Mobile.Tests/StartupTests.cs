/*
 * Runs start-up scenarios, each against a fresh SchoolServer and a separate run of the app's built
 * dll whose data folder, output and input the test owns. Server builds the server on a free port
 * with the shared RabbitMQ virtual host; AppProcess starts the app pointed at it, collects its
 * output, sends it commands and can start it again on the same folder, so a test can edit
 * preferences.json between runs. The last two tests use the shared in-process app instead, to
 * reach its queue consumer.
 */
using System.Diagnostics;
using System.IO.Compression;
using System.Net.Http.Json;
using System.Net.Sockets;
using System.Reflection.Metadata;
using System.Reflection.Metadata.Ecma335;
using System.Reflection.PortableExecutable;
using System.Text;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using RabbitMQ.Client;
using SchoolServer;

namespace selvaRex.Mobile.Tests;

// The start-up jobs. The branches one app a process can't repeat run the app as a process of its own, from its start.
[Collection("app")]
public class StartupTests(AppFixture app)
{
    /// <summary>
    /// The server, its QueueInfo and the direct connection of the malformed-message test all use
    /// this host, "/" when the variable is unset.
    /// </summary>
    static readonly string Vhost = Environment.GetEnvironmentVariable("SELVAREX_TEST_VHOST") ?? "/";

    static async Task<WebApplication> Server(string folder, params string[] args)
    {
        // Port 0 lets the system pick a free port, read back later from Urls; extra args come last
        // and the last value of a repeated key wins, which is how the server-down test sets its
        // own Urls.
        var s = SchoolServerApp.Build([$"--Urls=http://127.0.0.1:0", $"--SchoolServer:DataFile={folder}/school.json", $"--SchoolServer:RabbitMQ:VirtualHost={Vhost}",
            $"--SchoolServer:QueueInfo:VirtualHost={Vhost}", "--SchoolServer:PublishDelayMs=100", .. args]);
        await s.StartAsync();
        return s;
    }

    sealed class AppProcess : IDisposable
    {
        Process p = null!;
        readonly StringBuilder output = new();
        public readonly string Folder = Directory.CreateTempSubdirectory("selvarex-app").FullName;

        public AppProcess(string url, params string[] files)
        {
            // Each named file is created empty in the data folder before the start; the offline
            // test makes airplane-mode this way.
            foreach (var f in files) File.WriteAllText(Path.Combine(Folder, f), "");
            Start(url);
        }

        public void Start(string url)
        {
            // The dll is found by swapping the test project's path segment in the output folder
            // for the app project's; the two variables point the app at the server and at the data
            // folder.
            p = Process.Start(new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory.Replace("tests/selvaRex.Mobile.Tests", "selvaRex.Mobile"), "selvaRex.Mobile.dll"))
                { RedirectStandardInput = true, RedirectStandardOutput = true, Environment = { ["SELVAREX_API_URL"] = url, ["SELVAREX_DATA"] = Folder } })!;
            // Cleared on each start so WaitFor sees only the current run; the locks matter because
            // OutputDataReceived fires on another thread.
            lock (output) output.Clear();
            p.OutputDataReceived += (_, e) => { lock (output) output.AppendLine(e.Data); };
            p.BeginOutputReadLine();
        }

        public string Prefs => File.ReadAllText(Path.Combine(Folder, "preferences.json"));

        public async Task WaitFor(string text)
        {
            // Polls for up to 40 seconds, then asserts, so a timeout fails showing the collected
            // output.
            for (var i = 0; i < 200 && !ToString().Contains(text); i++) await Task.Delay(200);
            Assert.Contains(text, ToString());
        }

        public void Do(string command) => p.StandardInput.WriteLine(command);

        public bool Exited => p.WaitForExit(20000);

        public override string ToString() { lock (output) return output.ToString(); }

        public void Dispose() { p.Kill(true); p.WaitForExit(); }
    }

    [Fact]
    public async Task Store_required_shows_the_message_and_opens_the_store()
    {
        await using var server = await Server(app.Folder + "/store", "--SchoolServer:Update:UpdateFromStoreRequired=true");
        using var a = new AppProcess(server.Urls.First());
        await a.WaitFor("Mise à jour requise");
        await a.WaitFor("(open https://play.google.com/store/apps/details?id=");
    }

    [Fact]
    public async Task A_newer_lib_is_downloaded_extracted_loaded_and_reported_with_appupdated()
    {
        var updates = Directory.CreateDirectory(app.Folder + "/updates/android").FullName;
        var dll = File.ReadAllBytes(Path.Combine(AppContext.BaseDirectory, "selvaRex.Mobile.Lib.dll"));
        // Offset 8 skips the 4-byte HashAlgId and the 2-byte major and minor numbers, landing on
        // the low byte of the little-endian BuildNumber.
        using (var pe = new PEReader(new MemoryStream(dll))) // the Lib as version 1.0.1: the Assembly row's BuildNumber
            dll[pe.PEHeaders.MetadataStartOffset + pe.GetMetadataReader().GetTableMetadataOffset(TableIndex.Assembly) + 8] = 1;
        using (var zip = ZipFile.Open(updates + "/Lib_1.0.1.zip", ZipArchiveMode.Create))
        using (var entry = zip.CreateEntry("selvaRex.Mobile.Lib.dll").Open()) entry.Write(dll);
        // The server gets the folder holding android/Lib_1.0.1.zip as its download folder and
        // 1.0.1 as the plugins version.
        await using var server = await Server(app.Folder + "/lib", "--SchoolServer:Update:PluginsVersion=1.0.1", $"--SchoolServer:Update:DownloadFolder={app.Folder}/updates");
        using var a = new AppProcess(server.Urls.First());
        await a.WaitFor("v 1.0.1");
        await a.WaitFor("==== PublicPage");
        // The pause leaves the app time to report before the admin data is read; the version comes
        // back in four parts.
        await Task.Delay(500);
        Assert.Contains("\"PluginsVersion\": \"1.0.1.0\"", await new HttpClient().GetStringAsync(server.Urls.First() + "/admin/data"));
    }

    [Fact]
    public async Task Server_down_shows_the_error_screen_and_the_retry_reaches_the_shell()
    {
        // Binding port 0 and stopping again yields a port nobody listens on, so the app's first
        // calls fail; the server later starts on that URL.
        var listener = new TcpListener(System.Net.IPAddress.Loopback, 0);
        listener.Start();
        var url = $"http://127.0.0.1:{((System.Net.IPEndPoint)listener.LocalEndpoint).Port}";
        listener.Stop();
        using var a = new AppProcess(url);
        await a.WaitFor("Une erreur est survenue");
        await using var server = await Server(app.Folder + "/down", $"--Urls={url}");
        a.Do("tap Actualiser");
        await a.WaitFor("==== PublicPage");
    }

    [Fact]
    public async Task Without_network_the_no_internet_screen_shows_and_the_retry_reaches_the_shell()
    {
        await using var server = await Server(app.Folder + "/offline");
        using var a = new AppProcess(server.Urls.First(), "airplane-mode");
        await a.WaitFor("Internet non disponible");
        File.Delete(a.Folder + "/airplane-mode");
        a.Do("tap Actualiser");
        await a.WaitFor("==== PublicPage");
    }

    [Fact]
    public async Task A_start_without_stored_queue_info_calls_Check_and_stores_it_again()
    {
        await using var server = await Server(app.Folder + "/check");
        using var a = new AppProcess(server.Urls.First());
        await a.WaitFor("==== PublicPage");
        a.Dispose();
        // Renaming the key leaves the restarted app no stored queue info; it is expected to store
        // it again within 20 seconds, and the server to still hold one device.
        File.WriteAllText(a.Folder + "/preferences.json", a.Prefs.Replace("\"queue-info\"", "\"old-queue-info\""));
        Assert.DoesNotContain("\"queue-info\"", a.Prefs);
        a.Start(server.Urls.First());
        for (var i = 0; i < 100 && !a.Prefs.Contains("\"queue-info\""); i++) await Task.Delay(200);
        Assert.Contains("\"queue-info\"", a.Prefs);
        Assert.Single(server.Services.GetRequiredService<Store>().Data.Devices);
    }

    [Fact]
    public async Task A_stored_unauthorized_status_calls_checkauthorization_and_reaches_the_shell()
    {
        await using var server = await Server(app.Folder + "/auth");
        using var a = new AppProcess(server.Urls.First());
        await a.WaitFor("==== PublicPage");
        a.Dispose();
        // The Status sits in escaped JSON inside a string, so it is matched as escaped text;
        // switched from 1 to 2, it is expected back at 1 after the restart.
        File.WriteAllText(a.Folder + "/preferences.json", a.Prefs.Replace(@"\\u0022Status\\u0022:1", @"\\u0022Status\\u0022:2"));
        Assert.Contains(@"\\u0022Status\\u0022:2", a.Prefs);
        a.Start(server.Urls.First());
        await a.WaitFor("==== PublicPage");
        Assert.Contains(@"\\u0022Status\\u0022:1", a.Prefs);
    }

    [Fact]
    public async Task An_expired_token_gets_a_401_then_the_refresh_and_the_retried_login_succeeds()
    {
        // With one-second tokens, the 1.5-second pause lets the token expire before the login.
        await using var server = await Server(app.Folder + "/token", "--SchoolServer:AccessTokenSeconds=1");
        using var a = new AppProcess(server.Urls.First());
        await a.WaitFor("==== PublicPage");
        await Task.Delay(1500);
        a.Do("tap account_add");
        await a.WaitFor("Se connecter");
        foreach (var c in new[] { "type 1 parent1", "type 2 Parent#2026", "tap switch", "tap Se connecter" }) a.Do(c);
        await a.WaitFor("(e820)");
    }

    [Fact]
    public async Task The_settings_say_a_newer_version_is_there_and_quit_closes_the_app()
    {
        // 9.0.0 is above the app's version, so the settings are expected to announce a newer one.
        await using var server = await Server(app.Folder + "/quit", "--SchoolServer:Update:PluginsVersion=9.0.0");
        using var a = new AppProcess(server.Urls.First());
        await a.WaitFor("==== PublicPage");
        a.Do("tap account_add");
        await a.WaitFor("Se connecter");
        foreach (var c in new[] { "type 1 parent1", "type 2 Parent#2026", "tap switch", "tap Se connecter" }) a.Do(c);
        await a.WaitFor("(e820)");
        a.Do("tap e803");
        await a.WaitFor("Une nouvelle version de l'application est disponible");
        a.Do("tap [ Fermer l'application");
        Assert.True(a.Exited);
    }

    [Fact]
    public async Task The_queue_consumer_runs_through_the_background_service_and_an_item_added_on_the_server_shows()
    {
        await AppFixture.SignIn();
        Assert.NotNull(MainActivity.ActivityCurrent.Service);
        var title = "Sortie " + Guid.NewGuid().ToString("N")[..6];
        // A random code and six hex digits of a new Guid keep this circular apart from earlier
        // ones.
        var body = new { Body = new { Code = Random.Shared.Next(1000, 99999), Date = DateTime.Now, Title = title, Description = "d", Type = 1, Unread = true } };
        (await app.Admin.PostAsJsonAsync("/admin/items/circulars", body, System.Text.Json.JsonSerializerOptions.Default)).EnsureSuccessStatusCode();
        await AppFixture.Do("tap Circulaires");
        await AppFixture.WaitFor(title);
    }

    [Fact]
    public async Task A_malformed_queue_message_is_acked_and_dropped()
    {
        await AppFixture.SignIn();
        var queue = $"q-{MainActivity.ActivityCurrent.RegistrationId:N}";
        using (var c = new ConnectionFactory { HostName = "127.0.0.1", VirtualHost = Vhost }.CreateConnection())
        using (var ch = c.CreateModel()) ch.BasicPublish("", queue, null, Encoding.UTF8.GetBytes("not a message"));
        await Task.Delay(1500);
        // -q drops the header, leaving the name and the count split by a tab; 0 after the pause
        // means the message left the queue.
        var ctl = Process.Start(new ProcessStartInfo("rabbitmqctl", $"list_queues -q -p {Vhost} name messages") { RedirectStandardOutput = true })!;
        Assert.Contains(queue + "\t0", await ctl.StandardOutput.ReadToEndAsync());
    }
}
