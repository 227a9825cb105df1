// Stand-in for the tax authority's TaxCore API (a server that commands other machines) as ESDC calls it
// (../shared/TAXCORE.md section 3), and for the licence server, which always refuses.
// It serves one device: the card stand-in whose state folder is named on the command line, and reads
// TaxCore's private key from there. usage: TaxCore <card state folder> --urls http://127.0.0.1:5080
using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Json;

string cardFolder = args[0];
var app = WebApplication.CreateBuilder(args[1..]).Build();
var privateKey = RSA.Create();
privateKey.ImportFromPem(File.ReadAllText(Path.Combine(cardFolder, "taxcore.pem")));
// tokens carry their expiry and a MAC under a key derived from TaxCore's private key: they outlive a restart
byte[] tokenKey = SHA256.HashData(privateKey.ExportPkcs8PrivateKey());
string Mac(string expiry) => Convert.ToHexString(HMACSHA256.HashData(tokenKey, Encoding.ASCII.GetBytes(expiry)));
var queue = new ConcurrentDictionary<Guid, Command>();
string seen = Path.Combine(cardFolder, "taxcore-seen");   // TaxCore remembers the devices it has seen

string CardUid() => JsonDocument.Parse(File.ReadAllText(Path.Combine(cardFolder, "card.json"))).RootElement.GetProperty("Uid").GetString()!;

bool Authorized(HttpRequest request)
{
    string[] token = request.Headers["TaxCoreAuthenticationToken"].ToString().Split('.');
    return token.Length == 2 && token[1] == Mac(token[0]) && long.TryParse(token[0], out long expiry) && expiry > DateTimeOffset.UtcNow.ToUnixTimeSeconds();
}

void Queue(int type, string payload)
{
    var command = new Command(Guid.NewGuid(), type, payload, CardUid());
    queue[command.commandId] = command;
}

// what TaxCore sends a device it has not seen: tax rates (0), the verification URL (2), its configuration (7)
void QueueForNewDevice(HttpRequest request)
{
    string baseUrl = $"{request.Scheme}://{request.Host}";
    Queue(0, JsonSerializer.Serialize(new[]
    {
        new
        {
            validFrom = DateTime.Today.AddDays(-1).ToString("yyyy-MM-ddTHH:mm:ss"),
            groupId = 6,
            taxCategories = new[]
            {
                new { name = "VAT", categoryType = 0, orderId = 1, taxRates = new[] { new { rate = 20.0, label = "Ђ" }, new { rate = 10.0, label = "Е" } } },
                new { name = "VAT-EXCL", categoryType = 0, orderId = 2, taxRates = new[] { new { rate = 0.0, label = "Г" } } },
                new { name = "No-VAT", categoryType = 0, orderId = 3, taxRates = new[] { new { rate = 0.0, label = "A" } } },
                new { name = "Taksa", categoryType = 1, orderId = 4, taxRates = new[] { new { rate = 2.0, label = "T" } } },
                new { name = "Akciza", categoryType = 2, orderId = 5, taxRates = new[] { new { rate = 5.0, label = "P" } } }
            }
        }
    }));
    Queue(2, baseUrl + "/v/?vl=");
    Queue(7, JsonSerializer.Serialize(new
    {
        organizationName = "Пореска управа (stand-in)",
        serverTimeZone = "Central Europe Standard Time",
        street = "Саве Машковића 3-5",
        city = "Београд",
        country = "Србија",
        endpoints = new { taxpayerAdminPortal = baseUrl + "/tap/", taxCoreApi = baseUrl + "/", vsdc = baseUrl + "/vsdc/", root = baseUrl + "/" },
        environmentName = "Sandbox (stand-in)",
        logo = baseUrl + "/logo.png",
        ntpServer = "pool.ntp.org",
        supportedLanguages = new[] { "sr-Cyrl-RS", "sr-Latn-RS", "en-US" }
    }));
}

// Any caller gets a token here. TaxCore issues one only to a client authenticated with the secure
// element's certificate.
app.MapGet("/api/v3/sdc/token", () =>
{
    var expiresAt = DateTimeOffset.UtcNow.AddHours(1);
    string expiry = expiresAt.ToUnixTimeSeconds().ToString();
    Console.WriteLine($"token issued, expires at {expiresAt:O}");
    return Results.Json(new { token = expiry + "." + Mac(expiry), expiresAt = expiresAt.ToString("O") });
});

IResult Commands(HttpRequest request)
{
    if (!Authorized(request))
        return Results.Unauthorized();
    if (!File.Exists(seen))
    {
        File.WriteAllText(seen, CardUid());
        QueueForNewDevice(request);
    }
    return Results.Json(queue.Values.ToArray());
}

app.MapPut("/api/v3/sdc/status", Commands);
app.MapGet("/api/v3/sdc/commands", Commands);

app.MapPut("/api/v3/sdc/commands/{commandId:guid}", async (Guid commandId, HttpRequest request) =>
{
    if (!Authorized(request))
        return Results.Unauthorized();
    bool success = (await new StreamReader(request.Body).ReadToEndAsync()).Trim() == "true";
    Console.WriteLine($"command {commandId} result: {success}");
    return queue.TryRemove(commandId, out _) ? Results.Ok() : Results.NotFound();
});

// the audit package: key and IV encrypted with TaxCore's public key, the invoice AES-256-CBC encrypted
app.MapPost("/api/v3/sdc/audit", (AuditPackage package, HttpRequest request) =>
{
    if (!Authorized(request))
        return Results.Unauthorized();
    int status = 3;
    try
    {
        using var aes = Aes.Create();
        aes.Key = privateKey.Decrypt(Convert.FromBase64String(package.Key), RSAEncryptionPadding.Pkcs1);
        aes.IV = privateKey.Decrypt(Convert.FromBase64String(package.IV), RSAEncryptionPadding.Pkcs1);
        var invoice = JsonDocument.Parse(aes.DecryptCbc(Convert.FromBase64String(package.Payload), aes.IV)).RootElement;
        if (invoice.TryGetProperty("Request", out _) && invoice.TryGetProperty("Result", out _))
            status = 4;
    }
    catch (Exception ex) when (ex is CryptographicException or FormatException or JsonException)
    {
    }
    Console.WriteLine($"audit package {package.InvoiceNumber}: status {status}");
    return Results.Json(new { status, commands = Array.Empty<Command>() });
});

// a local audit's .arp file: TaxCore signs the card's audit request, and sends it back as proof of audit (5)
app.MapPost("/api/v3/sdc/audit-proof", (ProofOfAuditRequest proof) =>
{
    byte[] request = Convert.FromBase64String(proof.auditRequestPayload);
    byte[] signature = privateKey.SignData(request, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
    Queue(5, Convert.ToBase64String(request.Concat(signature).ToArray()));
    return Results.Ok();
});

// the (empty) revocation list of the tax authority's root that issued the card's certificate
app.MapGet("/crl/root.crl", () =>
{
    using var rootKey = RSA.Create();
    rootKey.ImportFromPem(File.ReadAllText(Path.Combine(cardFolder, "root.pem")));
    using var root = X509CertificateLoader.LoadCertificateFromFile(Path.Combine(cardFolder, "root.cer")).CopyWithPrivateKey(rootKey);
    var crl = new CertificateRevocationListBuilder().Build(root, DateTimeOffset.UtcNow.ToUnixTimeSeconds(), DateTimeOffset.UtcNow.AddDays(1), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
    return Results.Bytes(crl, "application/pkix-crl");
});

// the licence server: it knows no licence
app.MapPost("/api/ESDC", () => Results.Problem("Licenca nije aktivna.", statusCode: 403));
app.MapGet("/api/ESDC/{jid}", (string jid) => Results.Problem($"Licenca za {jid} nije aktivna.", statusCode: 403));
app.MapPost("/api/PCInfo", () => Results.Problem("Licenca nije aktivna.", statusCode: 403));

app.Run();

record Command(Guid commandId, int type, string payload, string uid);

record AuditPackage(string Key, string IV, string Payload, string? InvoiceNumber);

record ProofOfAuditRequest(string auditRequestPayload, double sum, double limit);
