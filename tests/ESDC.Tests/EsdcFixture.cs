using System.Diagnostics;
using System.Net.Http.Json;
using System.Text.Json;
using Microsoft.AspNetCore.Mvc.Testing;

namespace ESDC.Tests;

// The real Program, hosted once for the whole run (its State lives as long as the process, as in the service),
// with the card stand-in plugged into pcscd's virtual reader (scripts/test.sh starts pcscd).
public sealed class EsdcFixture : IAsyncLifetime
{
    public const string TaxCoreUrl = "http://127.0.0.1:5080";
    private WebApplicationFactory<Program> factory = null!;
    private Process? card;

    public string CardFolder { get; } = Directory.CreateTempSubdirectory("card-").FullName;
    public HttpClient Client { get; private set; } = null!;

    public async Task InitializeAsync()
    {
        foreach (var file in Directory.GetFiles(AppContext.BaseDirectory).Where(f => Path.GetFileName(f).StartsWith("database")))
            File.Delete(file);
        await InsertCardAsync();
        factory = new WebApplicationFactory<Program>();
        Client = factory.CreateClient();
        for (int i = 0; i < 60 && !(await Client.PostAsync("api/ImportCommandsFile/getCertificateData", JsonContent.Create(new { }))).IsSuccessStatusCode; i++)
            await Task.Delay(1000);
    }

    public async Task InsertCardAsync()
    {
        card = Process.Start(new ProcessStartInfo("dotnet", $"SecureElement.dll {CardFolder} {TaxCoreUrl}")
        {
            WorkingDirectory = AppContext.BaseDirectory,
            RedirectStandardOutput = true
        })!;
        while (await card.StandardOutput.ReadLineAsync() is string line && !line.Contains("inserted"))
        {
        }
        await Task.Delay(1500);   // pcscd's polling sees the card
    }

    public void RemoveCard()
    {
        card?.Kill();
        card?.WaitForExit();
        Thread.Sleep(1500);
    }

    // the card's own state file: PIN, tries, counters and amounts
    public JsonElement Card => JsonDocument.Parse(File.ReadAllText(Path.Combine(CardFolder, "card.json"))).RootElement;

    public async Task<string?> EnterPinAsync(string pin)
    {
        var response = await Client.PostAsJsonAsync("api/v3/pin", pin);
        return (await response.Content.ReadFromJsonAsync<JsonElement>()).ToString();
    }

    public async Task DisposeAsync()
    {
        RemoveCard();
        await factory.DisposeAsync();
    }
}

[CollectionDefinition("ESDC")]
public class EsdcCollection : ICollectionFixture<EsdcFixture>
{
}
