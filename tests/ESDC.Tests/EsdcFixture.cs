/*
 * Runs the card and TaxCore as child dotnet processes and hosts Program in memory through
 * WebApplicationFactory, with an HttpClient for the host and one for TaxCore. It also gives
 * helpers to enter the PIN, pull or reinsert the card, and stop or restart TaxCore.
 * InitializeAsync fixes the start order: old database files, card, TaxCore, the UsbDrive variable,
 * then the host. Both children receive CardFolder, where card.json holds the card's state.
 */
using System.Diagnostics;
using System.Net.Http.Json;
using System.Text.Json;
using Microsoft.AspNetCore.Mvc.Testing;

namespace ESDC.Tests;

// The real Program, hosted once for the whole run (its State lives as long as the process, as in the service),
// with its stand-ins: the card in pcscd's virtual reader (scripts/test.sh starts pcscd) and TaxCore.
// Before the tests the card is unlocked and TaxCore's first commands have configured the service.
public sealed class EsdcFixture : IAsyncLifetime
{
    public const string TaxCoreUrl = "http://127.0.0.1:5080";
    private WebApplicationFactory<Program> factory = null!;
    private Process? card;
    private Process? taxCore;

    /// <summary>
    /// UsbDrive ends in a slash because tests append file names to it directly.
    /// </summary>
    public string CardFolder { get; } = Directory.CreateTempSubdirectory("card-").FullName;
    public string UsbDrive { get; } = Directory.CreateTempSubdirectory("usb-").FullName + "/";
    public HttpClient Client { get; private set; } = null!;
    public HttpClient TaxCore { get; } = new() { BaseAddress = new Uri(TaxCoreUrl) };

    public async Task InitializeAsync()
    {
        // Deletes files named database* from the output folder, so they are not carried over from
        // an earlier run.
        foreach (var file in Directory.GetFiles(AppContext.BaseDirectory).Where(f => Path.GetFileName(f).StartsWith("database")))
            File.Delete(file);
        await InsertCardAsync();
        await StartTaxCoreAsync();
        // Set before the factory builds the host, so the host's configuration can see it.
        Environment.SetEnvironmentVariable("UsbDrive", UsbDrive);
        factory = new WebApplicationFactory<Program>();
        Client = factory.CreateClient();
        await WaitForAsync(async () => (await Client.PostAsync("api/ImportCommandsFile/getCertificateData", JsonContent.Create(new { }))).IsSuccessStatusCode);
        await UnlockAsync();
        // The organizationName check matches only a JSON string value, not null.
        await WaitForAsync(async () => (await (await Client.GetAsync("api/v3/environment-parameters")).Content.ReadAsStringAsync()).Contains("organizationName\":\""));
    }

    private static async Task WaitForAsync(Func<Task<bool>> done)
    {
        // Polls once a second for up to 120 tries; on timeout it returns without error, so a
        // failure surfaces in later assertions.
        for (int i = 0; i < 120 && !await done(); i++)
            await Task.Delay(1000);
    }

    private Process Start(string program, string arguments) =>
        Process.Start(new ProcessStartInfo("dotnet", $"{program} {arguments}") { WorkingDirectory = AppContext.BaseDirectory, RedirectStandardOutput = true })!;

    private static void Stop(Process? process)
    {
        process?.Kill();
        process?.WaitForExit();
    }

    public async Task InsertCardAsync()
    {
        card = Start("SecureElement.dll", $"{CardFolder} {TaxCoreUrl}");
        // Reads the card's output until a line contains inserted; if the process ends first, the
        // loop stops at end of stream.
        while (await card.StandardOutput.ReadLineAsync() is string line && !line.Contains("inserted"))
        {
        }
        await Task.Delay(1500);   // pcscd's polling sees the card
    }

    public void RemoveCard()
    {
        Stop(card);
        Thread.Sleep(1500);
    }

    public async Task StartTaxCoreAsync()
    {
        taxCore = Start("TaxCore.dll", $"{CardFolder} --urls {TaxCoreUrl}");
        // Drains TaxCore's output in the background, because a redirected pipe that nobody reads
        // can fill up and block the child.
        _ = taxCore.StandardOutput.ReadToEndAsync();
        await WaitForAsync(async () =>
        {
            // An unauthenticated call answering 401 shows TaxCore is listening; a refused
            // connection counts as not ready.
            try { return (await TaxCore.GetAsync("api/v3/sdc/commands")).StatusCode == System.Net.HttpStatusCode.Unauthorized; }
            catch (HttpRequestException) { return false; }
        });
    }

    public void StopTaxCore() => Stop(taxCore);

    // the card's own state file: PIN, tries, counters and amounts
    public JsonElement Card => JsonDocument.Parse(File.ReadAllText(Path.Combine(CardFolder, "card.json"))).RootElement;

    public async Task<string?> EnterPinAsync(string pin)
    {
        var response = await Client.PostAsJsonAsync("api/v3/pin", pin);
        // ToString gives the raw text of both a JSON number and a JSON string, so callers can
        // compare codes as strings either way.
        return (await response.Content.ReadFromJsonAsync<JsonElement>()).ToString();
    }

    public async Task UnlockAsync() => Assert.Equal("0100", await EnterPinAsync(Card.GetProperty("Pin").GetString()!));

    public async Task DisposeAsync()
    {
        StopTaxCore();
        RemoveCard();
        await factory.DisposeAsync();
    }
}

/// <summary>
/// Puts every ESDC-marked test class on one shared fixture instance; xUnit runs the tests of one
/// collection one after another.
/// </summary>
[CollectionDefinition("ESDC")]
public class EsdcCollection : ICollectionFixture<EsdcFixture>
{
}
