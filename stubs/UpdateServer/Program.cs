// Stand-in for TelleRen's update service (https://updates.example), which can't be had here.
// It answers About's form from the release in its release/ folder and serves the update file,
// over HTTPS on 127.0.0.1:443 with a certificate for updates.example that it makes on first start.
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text.Json;

const string HostName = "updates.example";
var builder = WebApplication.CreateBuilder(args);
// Its folder is the content root: stubs/UpdateServer under dotnet run.
string folder = builder.Environment.ContentRootPath;
string releaseFolder = Path.Combine(folder, "release");
X509Certificate2 certificate = LoadOrCreateCertificate(folder);
builder.WebHost.ConfigureKestrel(kestrel =>
    kestrel.Listen(IPAddress.Loopback, 443, listen => listen.UseHttps(certificate)));
var app = builder.Build();

app.MapPost("/api/telleren/Update_Service.php", async (HttpRequest request) =>
{
    IFormCollection form = request.HasFormContentType ? await request.ReadFormAsync() : FormCollection.Empty;
    if (!form.ContainsKey("request"))
    {
        return Results.Text("false");
    }

    Release release = ReadRelease(releaseFolder);
    Version version = Version.Parse(release.Version);
    string message = release.SystemMessage ?? "";
    // About reads every value as a string.
    return Results.Json(new Dictionary<string, string>
    {
        ["status"] = "true",
        ["version"] = $"{version.Major}.{version.Minor}",
        ["changelog"] = release.Changelog,
        ["updatemessage"] = release.UpdateMessage,
        ["updateduration"] = release.UpdateDuration.ToString(System.Globalization.CultureInfo.InvariantCulture),
        ["website"] = release.Website,
        ["telegram"] = release.Telegram,
        ["feedbacklink"] = release.FeedbackLink,
        ["updatefilename"] = release.UpdateFileName,
        ["updatelink"] = $"{request.Scheme}://{request.Host}/api/telleren/download/{Uri.EscapeDataString(release.UpdateFileName)}",
        ["systemmessage1"] = message.Length > 0 ? "true" : "false",
        ["Systemmessage1_content"] = message,
    });
});

app.MapGet("/api/telleren/download/{fileName}", (string fileName) =>
{
    Release release = ReadRelease(releaseFolder);
    return fileName == release.UpdateFileName
        ? Results.File(Path.Combine(releaseFolder, release.UpdateFileName), "application/octet-stream", fileName)
        : Results.NotFound();
});

Console.WriteLine($"Trust this certificate on the Windows machine: {Path.Combine(folder, HostName + ".cer")}");
app.Run();

static Release ReadRelease(string releaseFolder) =>
    JsonSerializer.Deserialize<Release>(File.ReadAllText(Path.Combine(releaseFolder, "release.json")),
        new JsonSerializerOptions { PropertyNameCaseInsensitive = true })
    ?? throw new InvalidDataException("release.json is empty.");

static X509Certificate2 LoadOrCreateCertificate(string folder)
{
    string pfx = Path.Combine(folder, HostName + ".pfx");
    if (!File.Exists(pfx))
    {
        using RSA key = RSA.Create(2048);
        var request = new CertificateRequest($"CN={HostName}", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        var names = new SubjectAlternativeNameBuilder();
        names.AddDnsName(HostName);
        request.CertificateExtensions.Add(names.Build());
        request.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension([new Oid("1.3.6.1.5.5.7.3.1")], false));
        using X509Certificate2 created = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(5));
        File.WriteAllBytes(pfx, created.Export(X509ContentType.Pfx));
        File.WriteAllBytes(Path.Combine(folder, HostName + ".cer"), created.Export(X509ContentType.Cert));
    }
    return X509CertificateLoader.LoadPkcs12FromFile(pfx, null);
}

record Release(string Version, string Changelog, string UpdateMessage, double UpdateDuration, string Website,
    string Telegram, string FeedbackLink, string UpdateFileName, string? SystemMessage);
