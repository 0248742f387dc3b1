// Stand-in for the company server, used to pair and sync the app on this machine.
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace CompanyServerStandIn;

public static class CompanyServer
{
    public static void Main(string[] args)
    {
        string url = "http://127.0.0.1:5080", data = null;
        for (int i = 0; i + 1 < args.Length; i++)
        {
            if (args[i] == "--urls") url = args[++i];
            else if (args[i] == "--data") data = args[++i];
        }
        var app = Start(url, data);
        Console.WriteLine($"Serveur de remplacement à l'écoute sur {url}");
        app.WaitForShutdown();
    }

    /// <summary>Starts a server with its own fresh state, loaded from the data file.</summary>
    public static WebApplication Start(string url, string dataFile = null)
    {
        var state = new State(dataFile ?? Path.Combine(AppContext.BaseDirectory, "data.json"));
        var builder = WebApplication.CreateSlimBuilder(new WebApplicationOptions
        {
            // No config file watchers, so many in-process servers can run one after another.
            Args = new[] { "--hostBuilder:reloadConfigOnChange=false" },
            ContentRootPath = AppContext.BaseDirectory,
        });
        builder.Logging.ClearProviders();
        builder.Logging.AddConsole();
        builder.Logging.SetMinimumLevel(LogLevel.Warning);
        builder.WebHost.UseUrls(url);
        var app = builder.Build();
        app.MapPost("/entry.php", async (HttpContext ctx) =>
        {
            // Raw bytes first: the signature covers exactly what was posted.
            using var ms = new MemoryStream();
            await ctx.Request.Body.CopyToAsync(ms);
            var q = ctx.Request.Query;
            return q["action"].ToString() switch
            {
                "register" => state.Register(ms.ToArray()),
                "sync" => state.Sync(q["id"], q["s"], ms.ToArray()),
                _ => State.Reply(400, Error("Action inconnue")),
            };
        });
        app.Start();
        return app;
    }

    internal static JsonObject Error(string msg) => new() { ["error"] = msg };
}

internal class State
{
    static readonly JsonSerializerOptions Out = new() { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

    readonly object _lock = new();
    readonly JsonArray _users, _accounts, _contacts, _products;
    readonly string _productsHash;
    readonly Dictionary<string, JsonObject> _inters = new();
    // When each visit last reached the server: a sync answers what changed here since the device's last one.
    readonly Dictionary<string, long> _changed = new();
    readonly Dictionary<string, (string UserId, byte[] PublicKey)> _devices = new();

    public State(string dataFile)
    {
        var data = JsonNode.Parse(File.ReadAllText(dataFile)).AsObject();
        _users = data["Users"]?.AsArray() ?? new JsonArray();
        _accounts = data["Accounts"]?.AsArray() ?? new JsonArray();
        _contacts = data["Contacts"]?.AsArray() ?? new JsonArray();
        _products = data["Products"]?.AsArray() ?? new JsonArray();
        _productsHash = Convert.ToHexStringLower(SHA1.HashData(Encoding.UTF8.GetBytes(_products.ToJsonString())));
        long now = DateTime.Now.Ticks;
        foreach (var node in data["Inters"]?.AsArray() ?? new JsonArray())
        {
            var inter = node.DeepClone().AsObject();
            int offset = (int?)inter["DayOffset"] ?? 0;
            var time = TimeSpan.Parse((string)inter["Time"] ?? "09:00", CultureInfo.InvariantCulture);
            inter.Remove("DayOffset");
            inter.Remove("Time");
            inter["StartTime"] = DateTime.Today.AddDays(offset).Add(time).ToString("yyyy-MM-dd'T'HH:mm:ss", CultureInfo.InvariantCulture);
            inter["Timestamp"] = now;
            Store(inter);
        }
    }

    public static IResult Reply(int status, JsonObject body) =>
        Results.Text(body.ToJsonString(Out), "application/json", Encoding.UTF8, status);

    static JsonObject ParseObject(byte[] body)
    {
        try { return JsonNode.Parse(body) as JsonObject; }
        catch (JsonException) { return null; }
    }

    public IResult Register(byte[] body)
    {
        var req = ParseObject(body);
        if (req == null) return Reply(400, CompanyServer.Error("Requête invalide"));
        string login = (string)req["user"], password = (string)req["password"], serial = (string)req["device_serial"];
        var user = _users.FirstOrDefault(u => string.Equals((string)u["Login"], login, StringComparison.OrdinalIgnoreCase));
        if (user == null || (string)user["Password"] != password)
            return Reply(403, CompanyServer.Error("Identifiant ou mot de passe incorrect"));
        if (string.IsNullOrEmpty(serial))
            return Reply(400, CompanyServer.Error("Numéro de série de la tablette manquant"));

        using var rsa = RSA.Create(2048);
        lock (_lock) _devices[serial] = ((string)user["Id"], rsa.ExportSubjectPublicKeyInfo());
        return Reply(200, new JsonObject
        {
            ["key"] = rsa.ExportPkcs8PrivateKeyPem(),
            ["user_id"] = (string)user["Id"],
            ["user_fullname"] = (string)user["FullName"],
            ["user_signature"] = (string)user["Signature"],
        });
    }

    public IResult Sync(string deviceId, string signatureHex, byte[] body)
    {
        (string UserId, byte[] PublicKey) device;
        lock (_lock)
            if (deviceId == null || !_devices.TryGetValue(deviceId, out device))
                return Reply(401, CompanyServer.Error("Tablette inconnue"));
        if (!SignatureOk(device.PublicKey, signatureHex, body))
            return Reply(403, CompanyServer.Error("Signature invalide"));
        var req = ParseObject(body);
        if (req == null) return Reply(400, CompanyServer.Error("Requête invalide"));

        long? min = (long?)req["MinTimestamp"];
        string hash = (string)req["ProductsHash"];
        var reply = new JsonObject();
        lock (_lock)
        {
            foreach (var node in req["Updated"] as JsonArray ?? new JsonArray())
            {
                if (node is not JsonObject inter) continue;
                inter = inter.DeepClone().AsObject();
                if (string.IsNullOrEmpty((string)inter["TechId"])) inter["TechId"] = device.UserId;
                Store(inter);
            }
            reply["Inters"] = new JsonArray(_inters
                .Where(i => (string)i.Value["TechId"] == device.UserId && (min == null || _changed[i.Key] >= min))
                .Select(i => (JsonNode)i.Value.DeepClone()).ToArray());
        }
        reply["Accounts"] = _accounts.DeepClone();
        reply["Contacts"] = _contacts.DeepClone();
        bool sendProducts = hash != _productsHash;
        reply["Products"] = sendProducts ? _products.DeepClone() : null;
        reply["ProductsHash"] = sendProducts ? _productsHash : null;
        return Reply(200, reply);
    }

    static bool SignatureOk(byte[] publicKey, string signatureHex, byte[] body)
    {
        if (string.IsNullOrEmpty(signatureHex)) return false;
        try
        {
            using var rsa = RSA.Create();
            rsa.ImportSubjectPublicKeyInfo(publicKey, out _);
            return rsa.VerifyData(body, Convert.FromHexString(signatureHex), HashAlgorithmName.SHA1, RSASignaturePadding.Pkcs1);
        }
        catch (FormatException) { return false; }
    }

    /// <summary>Keeps the visit as sent, keyed by UID; device-side Ids are dropped.</summary>
    void Store(JsonObject inter)
    {
        if (!Guid.TryParse((string)inter["UID"], out var uid)) return;
        inter.Remove("Id");
        _inters[uid.ToString()] = inter;
        _changed[uid.ToString()] = DateTime.Now.Ticks;
    }
}
