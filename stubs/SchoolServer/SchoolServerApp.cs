// Stand-in for the school back-end's HTTP API: every route the app calls, answered from the Store.
using System.Text.Json.Nodes;
using Microsoft.Extensions.FileProviders;

namespace SchoolServer;

public class RabbitOptions
{
    public string HostName { get; set; } = "127.0.0.1";
    public int Port { get; set; } = 5672;
    public string UserName { get; set; } = "guest";
    public string Password { get; set; } = "guest";
    public string VirtualHost { get; set; } = "/";
}

public class QueueInfo
{
    public string IPAddress { get; set; } = "localhost";
    public string UserName { get; set; } = "guest";
    public string UserPassword { get; set; } = "guest";
    public string VirtualHost { get; set; } = "/";
    public int Port { get; set; } = 5672;
}

public class UpdateOptions
{
    public string? AppVersion { get; set; }
    public bool UpdateFromStoreRequired { get; set; }
    public string? PluginsVersion { get; set; }
    public string DownloadFolder { get; set; } = "updates";
}

public class ServerOptions
{
    public string DataFile { get; set; } = "school-data.json";
    public string SeedFile { get; set; } = "data.json";
    public string? PublicUrl { get; set; }
    public string? ApiKey { get; set; }
    public bool AuthorizeDevices { get; set; } = true;
    public int AccessTokenSeconds { get; set; } = 3600;
    public int RefreshTokenDays { get; set; } = 30;
    public int PublishDelayMs { get; set; } = 1000;
    public RabbitOptions RabbitMQ { get; set; } = new();
    public QueueInfo QueueInfo { get; set; } = new();
    public UpdateOptions Update { get; set; } = new();
}

public record DeviceReq(string? Id, string? Model, string? Manufacturer, string? Name, string? OsVersion, string? Platform, string? DeviceToken,
    string? AppVersion, string? PluginsVersion, string? Fingerprint, Guid? RegistrationId, Guid[]? Subscriptions);
public record RegResponse(Guid Id, string Token, string RefreshToken, QueueInfo QueueInfo, JsonObject? ClientInfo, List<Setting> Settings, Guid[]? Subs, Guid[]? SubsToDelete);
public record RefreshReq(string? AccessToken, string? Token, string? RefreshToken);
public record FcmReq(string? Token);
public record LoginReq(string? Login, string? Pwd, string? Lang);
public record EmailReq(string? Email, string? Lang);
public record MassarReq(string? MassarCode, string? Lang);
public record CheckResp(Guid? UserId, Guid? SubId, int Profile, int Result, string? ConfidentialCode, string? Message, string? Email = null, string? Massar = null);
public record SubscribeReq(Guid UserId, Guid SubId, int Profile, string? ConfidentialCode, string? Lang);
public record SubResp(bool Ok, string? Message, JsonObject? Subscription);
public record PwdReq(string? OldPwd, string? NewPwd);
public record UpdateReq(Guid? RegistrationId, string? AppVersion, string? PluginsVersion);
public record AdminItem(Guid? SubscriptionId, Guid? StudentId, string? Key, string? Extra, string? Tag, int? Operation, JsonNode? Body);

public static class SchoolServerApp
{
    static readonly Dictionary<int, string> Messages = new()
    {
        [1] = "Login ou mot de passe incorrect.", [2] = "Accès non autorisé.", [3] = "Utilisateur introuvable.",
        [4] = "Aucun enfant n'est rattaché à ce compte.", [6] = "Ce compte est bloqué.", [7] = "Ce compte est inactif.", [9] = "Erreur."
    };

    public static WebApplication Build(string[] args)
    {
        var builder = WebApplication.CreateBuilder(new WebApplicationOptions
        {
            Args = args, ContentRootPath = Path.GetDirectoryName(typeof(SchoolServerApp).Assembly.Location)
        });
        var opt = builder.Configuration.GetSection("SchoolServer").Get<ServerOptions>() ?? new();
        var root = builder.Environment.ContentRootPath;
        var store = new Store(Path.Combine(root, opt.DataFile), Path.Combine(root, opt.SeedFile));
        builder.Services.AddSingleton(opt).AddSingleton(store).AddSingleton<Broker>().AddHostedService(sp => sp.GetRequiredService<Broker>());
        builder.Services.ConfigureHttpJsonOptions(o => o.SerializerOptions.PropertyNamingPolicy = null);
        var app = builder.Build();
        var broker = app.Services.GetRequiredService<Broker>();

        var updates = Path.Combine(root, opt.Update.DownloadFolder);
        Directory.CreateDirectory(updates);
        app.UseStaticFiles(new StaticFileOptions { FileProvider = new PhysicalFileProvider(updates), RequestPath = "/updates", ServeUnknownFileTypes = true });

        string BaseUrl(HttpContext c) => string.IsNullOrEmpty(opt.PublicUrl) ? $"{c.Request.Scheme}://{c.Request.Host}" : opt.PublicUrl.TrimEnd('/');
        Device? DeviceOf(Guid? id) => store.Data.Devices.Find(d => d.Id == id);
        Device Dev(HttpContext c) => (Device)c.Items["dev"]!;
        Account? Held(HttpContext c, Guid? sub)
        {
            var d = Dev(c);
            var x = c.Request.Headers["x-sub"].ToString().Split(',')[0].Trim();
            var id = sub ?? (Guid.TryParse(x, out var g) ? g : d.Subs.Count == 1 ? d.Subs[0] : null);
            return id is Guid s && d.Subs.Contains(s) ? store.Account(s) : null;
        }
        IResult With(HttpContext c, Guid? sub, Func<Account, object?> f) =>
            Held(c, sub) is { } a ? f(a) is { } r ? Results.Ok(r) : Results.NotFound() : Results.StatusCode(403);
        int Check(Account a) => a.Status != 0 ? a.Status : !a.Active ? 7 : a.Profile == 2 && a.Children.Count == 0 ? 4 : 0;
        CheckResp CheckOf(Account? a, int notFound) => a is null
            ? new(null, null, 0, notFound, null, Messages[notFound])
            : Check(a) is var r && r != 0 ? new(null, null, a.Profile, r, null, Messages[r]) : new(a.UserId, a.SubId, a.Profile, 0, a.ConfidentialCode, null);
        JsonNode?[] Bodies(Account a, Guid student, Kind k) =>
            store.ItemsFor(a).Where(i => i.Type == k && i.StudentId == student).Select(i => i.Body?.DeepClone()).ToArray();
        Dictionary<Guid, object?> PerStudent(Account a, Func<Guid, object?> f) => store.StudentsOf(a).ToDictionary(s => s, f);
        JsonArray Concat(IEnumerable<JsonNode?> bodies, string name) =>
            new(bodies.SelectMany(b => (IEnumerable<JsonNode?>?)(b?[name] as JsonArray) ?? []).Select(n => n?.DeepClone()).ToArray());

        IResult Registered(Device d, Guid[]? subsToDelete)
        {
            var t = store.IssueToken(d.Id, opt);
            store.Save();
            broker.DeclareDevice(d.Id);
            foreach (var it in store.Data.Items.Where(Store.IsPublic)) broker.Publish(d.Id, null, it, 1, "");
            return Results.Ok(new RegResponse(d.Id, t.Access, t.Refresh, opt.QueueInfo, store.Data.Client, store.Data.Settings,
                subsToDelete is null ? d.Subs.ToArray() : null, subsToDelete));
        }
        Device Describe(Device d, DeviceReq r)
        {
            (d.DeviceId, d.Model, d.Manufacturer, d.Name, d.Platform, d.OsVersion) = (r.Id, r.Model, r.Manufacturer, r.Name, r.Platform, r.OsVersion);
            (d.AppVersion, d.PluginsVersion, d.DeviceToken, d.Fingerprint, d.Date) = (r.AppVersion, r.PluginsVersion, r.DeviceToken, r.Fingerprint, DateTime.UtcNow);
            return d;
        }
        Device NewDevice(DeviceReq r)
        {
            var d = Describe(new Device { Id = Guid.NewGuid(), Authorized = opt.AuthorizeDevices }, r);
            store.Data.Devices.Add(d);
            return d;
        }

        var api = app.MapGroup("/api").AddEndpointFilter(async (ctx, next) =>
        {
            if (!string.IsNullOrEmpty(opt.ApiKey) && ctx.HttpContext.Request.Headers["x-api-key"] != opt.ApiKey)
                return Results.Text("Invalid API key", statusCode: 403);
            await store.Gate.WaitAsync();
            try { return await next(ctx); } finally { store.Gate.Release(); }
        });

        var reg = api.MapGroup("/registration");
        reg.MapPost("/register", (DeviceReq r) => Registered(NewDevice(r), null));
        reg.MapPost("/check", (DeviceReq r) =>
        {
            var subs = r.Subscriptions ?? [];
            return DeviceOf(r.RegistrationId) is { } d ? Registered(Describe(d, r), subs.Except(d.Subs).ToArray()) : Registered(NewDevice(r), subs);
        });
        reg.MapGet("/checkauthorization/{id:guid}", (Guid id) => Results.Ok(DeviceOf(id)?.Authorized == true));
        reg.MapPost("/updatefcmtoken/{id:guid}", (Guid id, FcmReq r) =>
        {
            if (DeviceOf(id) is not { } d) return Results.NotFound();
            d.DeviceToken = r.Token;
            store.Save();
            return Results.Ok();
        });
        reg.MapGet("/registrationinfo/{id:guid}", (Guid id) => DeviceOf(id) is { } d
            ? Results.Ok(new { QueueInfo = opt.QueueInfo, ClientInfo = store.Data.Client, store.Data.Settings, Subs = d.Subs })
            : Results.NotFound());
        reg.MapPut("/checkinitialization/{id:guid}", (Guid id) => DeviceOf(id) is null ? Results.NotFound() : Results.Ok());
        reg.MapPost("/refreshtoken", (RefreshReq r) =>
        {
            var access = r.AccessToken ?? r.Token;
            var old = store.Data.Tokens.Find(t => t.Refresh == r.RefreshToken && t.RefreshExpires > DateTime.UtcNow && (access is null || t.Access == access));
            if (old is null) return Results.Ok(new { Success = false, Message = "Unknown or expired refresh token" });
            store.Data.Tokens.Remove(old);
            var t = store.IssueToken(old.RegistrationId, opt);
            store.Save();
            return Results.Ok(new { Success = true, Token = t.Access, RefreshToken = t.Refresh });
        });

        var authed = api.MapGroup("").AddEndpointFilter(async (ctx, next) =>
        {
            var h = ctx.HttpContext.Request.Headers.Authorization.ToString();
            var token = h.StartsWith("Bearer", StringComparison.OrdinalIgnoreCase) ? h[6..].Trim() : "";
            var t = store.Data.Tokens.Find(x => x.Access == token && x.Expires > DateTime.UtcNow);
            if (DeviceOf(t?.RegistrationId) is not { } d) return Results.Unauthorized();
            ctx.HttpContext.Items["dev"] = d;
            return await next(ctx);
        });

        var sub = authed.MapGroup("/subscription");
        sub.MapPost("/checklogin", (LoginReq r) =>
        {
            var a = store.Data.Accounts.Find(x => string.Equals(x.Login, r.Login?.Trim(), StringComparison.OrdinalIgnoreCase));
            return CheckOf(a?.PasswordHash == r.Pwd ? a : null, 1);
        });
        sub.MapPost("/checkparentlogin", (EmailReq r) => CheckOf(store.Data.Accounts.Find(a =>
            a.Profile == 2 && string.Equals(a.Email, r.Email?.Trim(), StringComparison.OrdinalIgnoreCase)), 3) with { Email = r.Email });
        sub.MapPost("/checkstudentlogin", (MassarReq r) => CheckOf(store.Data.Accounts.Find(a =>
            a.Profile == 1 && string.Equals(store.StudentUser(a.UserId)?["MassarCode"]?.ToString(), r.MassarCode?.Trim(), StringComparison.OrdinalIgnoreCase)), 3) with { Massar = r.MassarCode });
        sub.MapPost("/subscribe", (SubscribeReq r, HttpContext c) =>
        {
            var a = store.Account(r.SubId);
            var error = a is null || a.UserId != r.UserId ? Messages[3] : Check(a) is var x && x != 0 ? Messages[x]
                : a.ConfidentialCode != r.ConfidentialCode?.Trim() ? "Code confidentiel incorrect." : null;
            if (error is not null) return new SubResp(false, error, null);
            var d = Dev(c);
            if (!d.Subs.Contains(a!.SubId)) d.Subs.Add(a.SubId);
            a.Language = r.Lang ?? a.Language;
            store.Save();
            var baseUrl = BaseUrl(c);
            _ = Task.Run(async () =>
            {
                await Task.Delay(opt.PublishDelayMs);
                await store.Gate.WaitAsync();
                try { foreach (var it in store.ItemsFor(a)) broker.Publish(d.Id, a, it, 1, baseUrl); }
                finally { store.Gate.Release(); }
            });
            return new SubResp(true, null, store.Subscription(a));
        });
        sub.MapPost("/deletesubscription/{id:guid}", (Guid id, HttpContext c) =>
        {
            Dev(c).Subs.Remove(id);
            store.Save();
            return Results.Ok();
        });
        sub.MapGet("/getpwd", (HttpContext c) => With(c, null, a => a.PasswordHash));
        sub.MapPost("/changepwd", (PwdReq r, HttpContext c) =>
        {
            if (Held(c, null) is not { } a) return Results.StatusCode(403);
            if (a.PasswordHash != r.OldPwd || string.IsNullOrEmpty(r.NewPwd)) return Results.Text("Mot de passe incorrect.", statusCode: 400);
            a.PasswordHash = r.NewPwd;
            store.Save();
            return Results.Ok();
        });
        sub.MapPost("/checksubscriptions", (Guid[] ids, HttpContext c) => ids.Where(i => !Dev(c).Subs.Contains(i)).ToArray());
        sub.MapGet("/getsub", (HttpContext c) => With(c, null, a => new SubResp(true, null, store.Subscription(a))));
        sub.MapGet("/getsubinfo/{id:guid}", (Guid id, HttpContext c) => With(c, id, a => new { Ok = true, Message = (string?)null, Subscription = store.SubInfo(a) }));

        var mobile = authed.MapGroup("/mobile");
        mobile.MapGet("/features/{id:guid}", (Guid id, HttpContext c) => With(c, id, store.FeaturesOf));
        mobile.MapGet("/clientsettings", () => new { ClientSettings = store.Data.Settings });
        mobile.MapGet("/payments", (HttpContext c) => With(c, null, a =>
        {
            var bodies = store.ItemsFor(a).Where(i => i.Type == Kind.Payment).Select(i => i.Body).ToList();
            return new { Summaries = Concat(bodies, "Summaries"), Periodes = Concat(bodies, "Periodes"), Histories = Concat(bodies, "Histories") };
        }));
        mobile.MapGet("/parentuser/{id:guid}", (Guid id, HttpContext c) => With(c, id, a => a.Profile == 2 ? store.Person(a) : null));
        mobile.MapGet("/studentuser/{id:guid}", (Guid id, HttpContext c) => With(c, id, a => a.Profile == 1 ? store.Person(a) : null));
        mobile.MapGet("/children/{id:guid}", (Guid id, HttpContext c) => With(c, id, a => a.Children.Select(s => store.StudentUser(s)).ToArray()));
        mobile.MapGet("/teachers/{id:guid}", (Guid id, HttpContext c) => With(c, id, a => PerStudent(a, s => store.StudentUser(s)?["Teachers"])));
        mobile.MapGet("/absret/{id:guid}", (Guid id, HttpContext c) => With(c, id, a =>
            PerStudent(a, s => new { Absences = Bodies(a, s, Kind.Absences), Retards = Bodies(a, s, Kind.Retards) })));
        mobile.MapGet("/edt/{id:guid}", (Guid id, HttpContext c) => With(c, id, a => PerStudent(a, s => Bodies(a, s, Kind.EDT).FirstOrDefault())));
        mobile.MapGet("/notices/{id:guid}", (Guid id, HttpContext c) => With(c, id, a => PerStudent(a, s => Bodies(a, s, Kind.Notices))));
        mobile.MapGet("/notes/{id:guid}", (Guid id, HttpContext c) => With(c, id, a =>
            PerStudent(a, s => Bodies(a, s, Kind.Notes).SelectMany(b => b is JsonArray n ? n.Select(x => x?.DeepClone()) : [b]).ToArray())));

        var update = api.MapGroup("/update");
        update.MapPost("/checkupdate", (UpdateReq r, HttpContext c) =>
        {
            var newer = string.IsNullOrEmpty(opt.Update.PluginsVersion) ? null : opt.Update.PluginsVersion;
            return new
            {
                AppVersion = string.IsNullOrEmpty(opt.Update.AppVersion) ? r.AppVersion ?? "1.0.0" : opt.Update.AppVersion,
                PluginsVersion = newer ?? r.PluginsVersion ?? "0.0.0",
                opt.Update.UpdateFromStoreRequired,
                PluginsDownloadBaseUrl = newer is null ? "" : $"{BaseUrl(c)}/updates"
            };
        });
        update.MapPost("/appupdated", (UpdateReq r) =>
        {
            if (DeviceOf(r.RegistrationId) is not { } d) return Results.NotFound();
            (d.AppVersion, d.PluginsVersion) = (r.AppVersion ?? d.AppVersion, r.PluginsVersion);
            store.Save();
            return Results.Ok();
        });

        app.MapGet("/files/{id:guid}", async (Guid id) =>
        {
            await store.Gate.WaitAsync();
            try { return store.Data.Items.Find(i => i.Id == id)?.Body?.DeepClone() is { } b ? Results.Ok(b) : Results.NotFound(); }
            finally { store.Gate.Release(); }
        });

        app.MapGet("/admin/data", async () =>
        {
            await store.Gate.WaitAsync();
            try { return Results.Json(store.Data, Store.FileJson); } finally { store.Gate.Release(); }
        });
        app.MapPost("/admin/items/{kind}", async (string kind, AdminItem r, HttpContext c) =>
        {
            if (!Enum.TryParse<Kind>(kind, true, out var k) || k == Kind.None) return Results.Text($"Unknown kind {kind}", statusCode: 400);
            var it = new Item { Type = k, SubscriptionId = r.SubscriptionId, StudentId = r.StudentId, Extra = r.Extra, Tag = r.Tag, Body = r.Body, Key = r.Key ?? Store.DefaultKey(r.Body) };
            var op = r.Operation ?? 1;
            await store.Gate.WaitAsync();
            try
            {
                Predicate<Item> same = i => i.Type == k && i.SubscriptionId == it.SubscriptionId && i.StudentId == it.StudentId && (op == 5 || i.Key == it.Key);
                if (k is not (Kind.Subscription or Kind.UpdateFeatures or Kind.MessageResponse or Kind.UpdateUnread))
                {
                    store.Data.Items.RemoveAll(same);
                    if (op is 1 or 2 && it.Body is not null) store.Data.Items.Add(it);
                    store.Save();
                }
                return Results.Ok(new { Item = it, Published = broker.PublishToTargets(it, op, BaseUrl(c)) });
            }
            finally { store.Gate.Release(); }
        });
        return app;
    }
}
