/*
 * Checks how the service works with TaxCore. It covers the configuration, tax rates and
 * verification URL that TaxCore's commands store, the cached access token, the licence date, and
 * the answers given when the certificate, configuration or TaxCore itself is missing.
 * TaxCoreAnswersAsync calls TaxCore's command endpoint with a token and, on success, also requires
 * that no command is left unreported. Tests that delete data or stop TaxCore put it back in
 * finally, so later tests see a configured service.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using ESDC.TaxCoreApi;
using ESDC.TaxCoreApi.models;
using Microsoft.EntityFrameworkCore;

namespace ESDC.Tests;

[Collection("ESDC")]
public class TaxCoreTests(EsdcFixture esdc)
{
    private async Task<HttpStatusCode> TaxCoreAnswersAsync(string token)
    {
        var request = new HttpRequestMessage(HttpMethod.Get, "api/v3/sdc/commands");
        request.Headers.Add("TaxCoreAuthenticationToken", token);
        var response = await esdc.TaxCore.SendAsync(request);
        if (response.IsSuccessStatusCode)
            Assert.Empty(await response.Content.ReadFromJsonAsync<JsonElement[]>() ?? []);   // every result reported
        return response.StatusCode;
    }

    [Fact]
    public async Task Commands_of_TaxCore_are_run_and_reported()
    {
        // the fixture unlocked the card; CommandCheckerService then ran what TaxCore queued for a new device
        var configuration = await esdc.Client.GetFromJsonAsync<JsonElement>("api/v3/environment-parameters");
        Assert.Equal("Пореска управа (stand-in)", configuration.GetProperty("organizationName").GetString());
        // The stored API endpoint is TaxCoreUrl with a trailing slash.
        Assert.Equal(EsdcFixture.TaxCoreUrl + "/", configuration.GetProperty("endpoints").GetProperty("taxCoreApi").GetString());
        Assert.Contains("sr-Cyrl-RS", configuration.GetProperty("supportedLanguages").EnumerateArray().Select(l => l.GetString()));

        await esdc.UnlockAsync();
        var status = await esdc.Client.GetFromJsonAsync<JsonElement>("api/v3/status");
        var current = status.GetProperty("currentTaxRates");
        // Rate group 6 is current, with these six labels in this order across its categories, and
        // it is the only group known.
        Assert.Equal("6", current.GetProperty("groupId").GetString());
        Assert.Equal(new[] { "Ђ", "Е", "Г", "A", "T", "P" },
            current.GetProperty("taxCategories").EnumerateArray().SelectMany(c => c.GetProperty("taxRates").EnumerateArray()).Select(r => r.GetProperty("label").GetString()));
        Assert.Single(status.GetProperty("allTaxRates").EnumerateArray());

        using var verification = new SetVerificationURLDbContext();
        // Exactly one verification prefix is stored, and signed invoices' URLs start with it.
        Assert.Equal(EsdcFixture.TaxCoreUrl + "/v/?vl=", verification.VerificationURLs.Single().VerificationUrl);
        Assert.Equal(HttpStatusCode.OK, await TaxCoreAnswersAsync(await Token.GetToken()));
    }

    [Fact]
    public async Task Before_the_certificate_and_TaxCore_s_commands_are_stored_status_answers_and_environment_parameters_fail()
    {
        await esdc.UnlockAsync();
        // The configuration text and the rate groups, with their categories and rates, are saved
        // first so they can be replayed as commands afterwards.
        string configuration = await esdc.Client.GetStringAsync("api/v3/environment-parameters");
        string rates;
        using (var db = new MyDbContext())
            rates = Newtonsoft.Json.JsonConvert.SerializeObject(db.MyObjects.Include(o => o.taxCategories).ThenInclude(c => c.taxRates).ToList());
        List<CertificateModel> certificates;
        using (var db = new CertificateDbContext())
        {
            // AsNoTracking copies are kept for re-adding after the table is emptied.
            certificates = db.CertificateModels.AsNoTracking().ToList();
            db.CertificateModels.RemoveRange(db.CertificateModels);
            db.SaveChanges();
        }
        // Drops the tax-rate and configuration databases entirely.
        using (var db = new MyDbContext())
            db.Database.EnsureDeleted();
        using (var db = new DbConfiguration())
            db.Database.EnsureDeleted();
        try
        {
            var response = await esdc.Client.GetAsync("api/v3/status");
            var status = await response.Content.ReadFromJsonAsync<JsonElement>();

            // Status still answers 200 with 0100 but without current rates, while
            // environment-parameters fails with 500.
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            Assert.Contains("0100", status.GetProperty("gsc").EnumerateArray().Select(c => c.GetString()));
            Assert.Equal(JsonValueKind.Null, status.GetProperty("currentTaxRates").ValueKind);
            Assert.Equal(HttpStatusCode.InternalServerError, (await esdc.Client.GetAsync("api/v3/environment-parameters")).StatusCode);
        }
        finally
        {
            using (var db = new CertificateDbContext())
            {
                db.CertificateModels.AddRange(certificates);
                db.SaveChanges();
            }
            // Restores rates and configuration through SetTax and SetConfiguration, each given a
            // new command id; the configuration command carries Type 7.
            Assert.True((await SetTaxCommand.SetTax(new Command { CommandId = Guid.NewGuid(), Payload = rates })).success);
            Assert.True((await SetConfigurationCommand.SetConfiguration(new Command { CommandId = Guid.NewGuid(), Type = 7, Payload = configuration })).success);
        }
    }

    [Fact]
    public async Task Token_is_reused_until_it_expires()
    {
        string token = await Token.GetToken();
        // While the stored token is valid, a second call returns the same token.
        Assert.Equal(token, await Token.GetToken());

        using (var db = new AccessTokenDbContext())
        {
            // Backdating the expiry by a minute makes the next call fetch a new token.
            db.AccessToken.Single().AccessTokenExpiresAt = DateTimeOffset.Now.AddMinutes(-1);
            db.SaveChanges();
        }
        string renewed = await Token.GetToken();

        Assert.NotEqual(token, renewed);
        Assert.Equal(HttpStatusCode.OK, await TaxCoreAnswersAsync(renewed));
        // TaxCore accepts the new token and answers 401 to an arbitrary string.
        Assert.Equal(HttpStatusCode.Unauthorized, await TaxCoreAnswersAsync("not-a-token"));
    }

    [Fact]
    public async Task LicenseInfo_is_an_expired_date_when_the_licence_server_refuses()
    {
        await esdc.UnlockAsync();

        var licensedUntil = await esdc.Client.GetFromJsonAsync<DateTime>("api/ImportCommandsFile/getLicenseInfo");

        // When the licence server refuses, the date returned lies more than nine years in the
        // past.
        Assert.True(licensedUntil < DateTime.Now.AddYears(-9));
    }

    [Fact]
    public async Task Without_TaxCore_status_reports_no_internet()
    {
        await esdc.UnlockAsync();
        esdc.StopTaxCore();
        try
        {
            // IsInternetAvailable reads false once the TaxCore process is stopped, and status then
            // lists 0220.
            Assert.False(Helper.IsInternetAvailable());
            var status = await esdc.Client.GetFromJsonAsync<JsonElement>("api/v3/status");
            Assert.Contains("0220", status.GetProperty("gsc").EnumerateArray().Select(c => c.GetString()));
        }
        finally
        {
            await esdc.StartTaxCoreAsync();
        }
        // After TaxCore restarts, the check reads true again.
        Assert.True(Helper.IsInternetAvailable());
    }
}
