// Stand-in for the school back-end's storage: the server state, loaded from and saved to a JSON data file.
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;

namespace SchoolServer;

public enum Kind
{
    None = 0, Subscription = 1, Absences, Retards, EDT, Inbox, Outbox, Circulars, Notices, Agenda, Schoolbag, Notes, Bulletins, Payment,
    Textbook = 15, Links = 20, News = 21, UpdateSettings = 100, UpdateFeatures, UpdateMessageCategories, MessageResponse, UpdateUnread
}

public record Setting(string Key, string Value);

public class Account
{
    public Guid SubId { get; set; }
    public Guid UserId { get; set; }
    public int Profile { get; set; }
    public string Login { get; set; } = "";
    public string PasswordHash { get; set; } = "";
    public string ConfidentialCode { get; set; } = "";
    public string? Email { get; set; }
    public int Status { get; set; }
    public bool Active { get; set; } = true;
    public bool Protected { get; set; }
    public string? Language { get; set; }
    public JsonObject? Parent { get; set; }
    public List<Guid> Children { get; set; } = [];
    public List<int> Features { get; set; } = [];
    public JsonArray? MessageReceivers { get; set; }
    public JsonArray? MessageDocumentRequestTypes { get; set; }
}

public class Item
{
    public Guid Id { get; set; } = Guid.NewGuid();
    public Kind Type { get; set; }
    public string? Key { get; set; }
    public Guid? SubscriptionId { get; set; }
    public Guid? StudentId { get; set; }
    public string? Extra { get; set; }
    public string? Tag { get; set; }
    public JsonNode? Body { get; set; }
}

public class Device
{
    public Guid Id { get; set; }
    public string? DeviceId { get; set; }
    public string? Model { get; set; }
    public string? Manufacturer { get; set; }
    public string? Name { get; set; }
    public string? Platform { get; set; }
    public string? OsVersion { get; set; }
    public string? AppVersion { get; set; }
    public string? PluginsVersion { get; set; }
    public string? DeviceToken { get; set; }
    public string? Fingerprint { get; set; }
    public bool Authorized { get; set; } = true;
    public DateTime Date { get; set; }
    public List<Guid> Subs { get; set; } = [];
}

public class TokenEntry
{
    public string Access { get; set; } = "";
    public string Refresh { get; set; } = "";
    public Guid RegistrationId { get; set; }
    public DateTime Expires { get; set; }
    public DateTime RefreshExpires { get; set; }
}

public class Received
{
    public DateTime Date { get; set; }
    public int Type { get; set; }
    public string? Key { get; set; }
    public Guid? SubscriptionId { get; set; }
    public JsonNode? Body { get; set; }
}

public class SchoolData
{
    public string? Comment { get; set; }
    public JsonObject? Client { get; set; }
    public List<Setting> Settings { get; set; } = [];
    public List<JsonObject> Features { get; set; } = [];
    public List<Account> Accounts { get; set; } = [];
    public List<JsonObject> Students { get; set; } = [];
    public List<JsonObject> Teachers { get; set; } = [];
    public List<Item> Items { get; set; } = [];
    public List<Device> Devices { get; set; } = [];
    public List<TokenEntry> Tokens { get; set; } = [];
    public List<Received> Received { get; set; } = [];
}

public class Store
{
    public static readonly JsonSerializerOptions FileJson = new() { WriteIndented = true, Converters = { new JsonStringEnumConverter() } };
    public readonly SemaphoreSlim Gate = new(1, 1);
    public SchoolData Data { get; }
    readonly string path;

    public Store(string path, string seed)
    {
        this.path = path;
        if (!File.Exists(path))
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path))!);
            File.Copy(seed, path);
        }
        Data = JsonSerializer.Deserialize<SchoolData>(File.ReadAllText(path), FileJson)!;
    }

    public void Save()
    {
        File.WriteAllText(path + ".tmp", JsonSerializer.Serialize(Data, FileJson));
        File.Move(path + ".tmp", path, true);
    }

    public Account? Account(Guid sub) => Data.Accounts.Find(a => a.SubId == sub);

    public List<Guid> StudentsOf(Account a) => a.Profile == 2 ? a.Children : [a.UserId];

    public bool Targets(Account a, Item i) => i.SubscriptionId is Guid s
        ? s == a.SubId
        : i.StudentId is not Guid st || StudentsOf(a).Contains(st);

    /// <summary>News for no account nor student: the public news every device shows before any login.</summary>
    public static bool IsPublic(Item i) => i.Type == Kind.News && i.SubscriptionId is null && i.StudentId is null;

    public List<Item> ItemsFor(Account a) => Data.Items.Where(i => Targets(a, i)).ToList();

    public static string? DefaultKey(JsonNode? body) => body is JsonObject o
        ? (o["UId"] ?? o["Id"] ?? o["Code"] ?? o["Key"])?.ToString()
        : null;

    JsonArray FeatureList(IEnumerable<int> codes) =>
        new(Data.Features.Where(f => codes.Contains((int)f["Code"]!)).Select(f => f.DeepClone()).ToArray());

    public JsonObject? StudentUser(Guid id, IEnumerable<int>? features = null)
    {
        if (Data.Students.Find(s => (Guid)s["Id"]! == id)?.DeepClone() is not JsonObject s) return null;
        var teachers = s["Teachers"]?.AsArray().Select(t => (Guid)t!).ToList() ?? [];
        s["Teachers"] = new JsonArray(Data.Teachers.Where(t => teachers.Contains((Guid)t["Id"]!)).Select(t => t.DeepClone()).ToArray());
        s["Features"] = FeatureList(features ?? s["Features"]?.AsArray().Select(f => (int)f!) ?? []);
        return s;
    }

    public JsonObject? Person(Account a)
    {
        if (a.Profile == 1) return StudentUser(a.UserId, a.Features);
        var p = (JsonObject)a.Parent!.DeepClone();
        p["Children"] = new JsonArray(a.Children.Select(c => StudentUser(c)).ToArray());
        p["Features"] = FeatureList(a.Features);
        return p;
    }

    public JsonObject Subscription(Account a) => new()
    {
        ["Id"] = a.SubId, ["Profile"] = a.Profile, ["Active"] = a.Active, ["Status"] = a.Status, ["Protected"] = a.Protected,
        ["Password"] = a.PasswordHash, ["Language"] = a.Language ?? "fr",
        [a.Profile == 2 ? "Parent" : "Student"] = Person(a),
        ["MessageReceivers"] = a.MessageReceivers?.DeepClone(), ["MessageDocumentRequestTypes"] = a.MessageDocumentRequestTypes?.DeepClone()
    };

    public JsonObject SubInfo(Account a)
    {
        var p = Person(a)!;
        p["Profile"] = a.Profile; p["Active"] = a.Active; p["Status"] = a.Status;
        p["MessageReceivers"] = a.MessageReceivers?.DeepClone(); p["MessageDocumentRequestTypes"] = a.MessageDocumentRequestTypes?.DeepClone();
        return p;
    }

    public JsonObject FeaturesOf(Account a) => new()
    {
        ["Features"] = FeatureList(a.Features),
        ["ChildrenFeatures"] = new JsonObject(a.Profile == 2
            ? a.Children.Select(c => KeyValuePair.Create(c.ToString(), StudentUser(c)?["Features"]?.DeepClone()))
            : [])
    };

    public TokenEntry IssueToken(Guid registration, ServerOptions opt)
    {
        var now = DateTime.UtcNow;
        Data.Tokens.RemoveAll(t => t.RefreshExpires < now);
        var t = new TokenEntry
        {
            Access = Convert.ToHexString(System.Security.Cryptography.RandomNumberGenerator.GetBytes(32)),
            Refresh = Convert.ToHexString(System.Security.Cryptography.RandomNumberGenerator.GetBytes(32)),
            RegistrationId = registration, Expires = now.AddSeconds(opt.AccessTokenSeconds), RefreshExpires = now.AddDays(opt.RefreshTokenDays)
        };
        Data.Tokens.Add(t);
        return t;
    }
}
