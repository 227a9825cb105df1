/*
 * Drives the card-facing endpoints of the hosted service through the shared fixture. It checks
 * their answers against the card's own state file, which the fixture reads fresh on each access.
 * The PIN test moves the state from PinRequest to Unlocked and back again. The other tests read
 * status, usage, certificate data and a reader reset, and the last one pulls the card out and puts
 * it back. State carries over from test to test, so the status test unlocks first and the PIN test
 * unlocks again at its end.
 */
using System.Net.Http.Json;
using System.Text.Json;

namespace ESDC.Tests;

[Collection("ESDC")]
public class CardTests(EsdcFixture esdc)
{
    /// <summary>
    /// Fetches the v3 status as raw JSON, so each test can pick the fields it checks.
    /// </summary>
    private async Task<JsonElement> StatusAsync() => await esdc.Client.GetFromJsonAsync<JsonElement>("api/v3/status");

    /// <summary>
    /// Flattens the gsc array into strings; reading a missing gsc property throws, which is why the
    /// no-card test reads status as an int instead.
    /// </summary>
    private static List<string> Gsc(JsonElement status) => status.GetProperty("gsc").EnumerateArray().Select(c => c.GetString()!).ToList();

    [Fact]
    public async Task Pin_wrong_asks_again_and_right_unlocks_the_card()
    {
        // Read before the wrong try, so the right PIN can be entered afterwards.
        string pin = esdc.Card.GetProperty("Pin").GetString()!;

        // A wrong PIN answers 2100 and costs one try: PinTries drops to 4, and status then lists
        // 1500 and asks for the PIN. The right PIN brings PinTries back to 5.
        Assert.Equal("2100", await esdc.EnterPinAsync("9999"));
        Assert.Equal(4, esdc.Card.GetProperty("PinTries").GetInt32());
        var locked = await StatusAsync();
        Assert.Contains("1500", Gsc(locked));
        Assert.True(locked.GetProperty("isPinRequired").GetBoolean());
        Assert.Equal(State.ProcessState.PinRequest, StateManager.GetCurrentState());

        Assert.Equal("0100", await esdc.EnterPinAsync(pin));
        Assert.Equal(5, esdc.Card.GetProperty("PinTries").GetInt32());
        Assert.Equal(State.ProcessState.Unlocked, StateManager.GetCurrentState());

        // a kept PIN that the card refuses (another card, a changed PIN) asks for the PIN, and spends one try only
        ESDC.models.PinManager.Instance.StoredPin = "0000";
        // The first status call tries the kept wrong PIN on the card. The second call has no
        // assertion of its own: PinTries staying at 4 rather than 3 shows the wrong PIN was not
        // tried again.
        var refused = await StatusAsync();
        await StatusAsync();
        Assert.True(refused.GetProperty("isPinRequired").GetBoolean());
        Assert.Contains("1500", Gsc(refused));
        Assert.Equal(4, esdc.Card.GetProperty("PinTries").GetInt32());
        Assert.Equal(State.ProcessState.PinRequest, StateManager.GetCurrentState());
        // Restores Unlocked for the tests that follow.
        await esdc.UnlockAsync();
    }

    [Fact]
    public async Task Status_reports_the_card_and_the_pin_state()
    {
        await esdc.UnlockAsync();

        var status = await StatusAsync();

        // The uid comes from card.json and taxCoreApi from the URL the fixture gives both the card
        // and TaxCore; 0100 without 1500 is the unlocked answer.
        Assert.Equal(esdc.Card.GetProperty("Uid").GetString(), status.GetProperty("uid").GetString());
        Assert.Equal("3.2.5", status.GetProperty("secureElementVersion").GetString());
        Assert.Equal(EsdcFixture.TaxCoreUrl, status.GetProperty("taxCoreApi").GetString());
        Assert.Contains("0100", Gsc(status));
        Assert.DoesNotContain("1500", Gsc(status));
        Assert.False(status.GetProperty("auditRequired").GetBoolean());
        Assert.Contains("0210", Gsc(status));
    }

    [Fact]
    public async Task CardUsage_reads_sale_and_limit_from_the_card()
    {
        var usage = await esdc.Client.GetFromJsonAsync<JsonElement>("api/ImportCommandsFile/CardUsage");

        // The card keeps amounts as integers, and the endpoint returns the same values as numbers
        // with no scaling: InvoiceTests sees 350.00 stored as 3,500,000.
        Assert.Equal(esdc.Card.GetProperty("Sale").GetInt64(), usage.GetProperty("sale").GetDouble());
        Assert.Equal(esdc.Card.GetProperty("Limit").GetInt64(), usage.GetProperty("limit").GetDouble());

        // each card call releases its reader connection and context (the service runs in this process)
        int handles = Directory.GetFiles("/proc/self/fd").Length;
        // Thirty more calls may add at most 10 open descriptors; a leak of one per call would add
        // about 30 and fall outside the range.
        for (int i = 0; i < 30; i++)
            await esdc.Client.GetStringAsync("api/ImportCommandsFile/CardUsage");
        Assert.InRange(Directory.GetFiles("/proc/self/fd").Length - handles, -30, 10);
    }

    [Fact]
    public async Task CertificateData_comes_from_the_extracted_certificate()
    {
        // Posted with an empty JSON object as body; the fixture polls this same call until it
        // succeeds before any test runs.
        var response = await esdc.Client.PostAsync("api/ImportCommandsFile/getCertificateData", JsonContent.Create(new { }));
        var certificate = await response.Content.ReadFromJsonAsync<JsonElement>();

        string uid = esdc.Card.GetProperty("Uid").GetString()!;
        // Both the common name and the serial number carry the card uid, while vat carries the
        // card's Tin.
        Assert.Equal(uid, certificate.GetProperty("cn").GetString());
        Assert.Equal(uid, certificate.GetProperty("serialnumber").GetString());
        Assert.Equal(esdc.Card.GetProperty("Tin").GetString(), certificate.GetProperty("vat").GetString());
        Assert.Equal(EsdcFixture.TaxCoreUrl, certificate.GetProperty("taxCoreApiUrl").GetString());
        Assert.Equal("DALREVO Test Prodavnica", certificate.GetProperty("o").GetString());
        // The certificate must stay valid for more than four years from now.
        Assert.True(DateTime.Parse(certificate.GetProperty("expDate").GetString()!) > DateTime.Now.AddYears(4));
    }

    [Fact]
    public async Task ResetCartReaderDriver_rescans_and_the_card_still_answers()
    {
        // The reset answers true; the CardUsage call after it checks that the reader is found
        // again and the card still answers.
        Assert.True(await esdc.Client.GetFromJsonAsync<bool>("api/ImportCommandsFile/ResetCartReaderDriver"));

        var usage = await esdc.Client.GetFromJsonAsync<JsonElement>("api/ImportCommandsFile/CardUsage");
        Assert.Equal(esdc.Card.GetProperty("Limit").GetInt64(), usage.GetProperty("limit").GetDouble());
    }

    [Fact]
    public async Task Without_a_card_the_api_answers_1300()
    {
        // Kills the card process and waits 1.5 s for pcscd to notice.
        esdc.RemoveCard();
        try
        {
            // With no card, status answers the bare number 1300 instead of an object, and a PIN
            // entry gets the same code.
            Assert.Equal(1300, await esdc.Client.GetFromJsonAsync<int>("api/v3/status"));
            Assert.Equal("1300", await esdc.EnterPinAsync("1234"));
            Assert.Equal(State.ProcessState.CardRequest, StateManager.GetCurrentState());
        }
        finally
        {
            // Reinsertion runs even if an assertion fails, so later tests still have a card.
            await esdc.InsertCardAsync();
        }
        // A reinserted card starts locked, so later tests must unlock it.
        Assert.Equal(State.ProcessState.PinRequest, StateManager.GetCurrentState());
    }
}
