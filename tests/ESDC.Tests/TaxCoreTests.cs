using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using ESDC.TaxCoreApi;
using ESDC.TaxCoreApi.models;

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
        Assert.Equal(EsdcFixture.TaxCoreUrl + "/", configuration.GetProperty("endpoints").GetProperty("taxCoreApi").GetString());
        Assert.Contains("sr-Cyrl-RS", configuration.GetProperty("supportedLanguages").EnumerateArray().Select(l => l.GetString()));

        await esdc.UnlockAsync();
        var status = await esdc.Client.GetFromJsonAsync<JsonElement>("api/v3/status");
        var current = status.GetProperty("currentTaxRates");
        Assert.Equal("6", current.GetProperty("groupId").GetString());
        Assert.Equal(new[] { "Ђ", "Е", "Г", "A", "T", "P" },
            current.GetProperty("taxCategories").EnumerateArray().SelectMany(c => c.GetProperty("taxRates").EnumerateArray()).Select(r => r.GetProperty("label").GetString()));
        Assert.Single(status.GetProperty("allTaxRates").EnumerateArray());

        using var verification = new SetVerificationURLDbContext();
        Assert.Equal(EsdcFixture.TaxCoreUrl + "/v/?vl=", verification.VerificationURLs.Single().VerificationUrl);
        Assert.Equal(HttpStatusCode.OK, await TaxCoreAnswersAsync(await Token.GetToken()));
    }

    [Fact]
    public async Task Token_is_reused_until_it_expires()
    {
        string token = await Token.GetToken();
        Assert.Equal(token, await Token.GetToken());

        using (var db = new AccessTokenDbContext())
        {
            db.AccessToken.Single().AccessTokenExpiresAt = DateTimeOffset.Now.AddMinutes(-1);
            db.SaveChanges();
        }
        string renewed = await Token.GetToken();

        Assert.NotEqual(token, renewed);
        Assert.Equal(HttpStatusCode.OK, await TaxCoreAnswersAsync(renewed));
        Assert.Equal(HttpStatusCode.Unauthorized, await TaxCoreAnswersAsync("not-a-token"));
    }

    [Fact]
    public async Task LicenseInfo_is_an_expired_date_when_the_licence_server_refuses()
    {
        await esdc.UnlockAsync();

        var licensedUntil = await esdc.Client.GetFromJsonAsync<DateTime>("api/ImportCommandsFile/getLicenseInfo");

        Assert.True(licensedUntil < DateTime.Now.AddYears(-9));
    }

    [Fact]
    public async Task Without_TaxCore_status_reports_no_internet()
    {
        await esdc.UnlockAsync();
        esdc.StopTaxCore();
        try
        {
            Assert.False(Helper.IsInternetAvailable());
            var status = await esdc.Client.GetFromJsonAsync<JsonElement>("api/v3/status");
            Assert.Contains("0220", status.GetProperty("gsc").EnumerateArray().Select(c => c.GetString()));
        }
        finally
        {
            await esdc.StartTaxCoreAsync();
        }
        Assert.True(Helper.IsInternetAvailable());
    }
}
