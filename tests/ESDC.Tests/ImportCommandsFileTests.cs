/*
 * Fetches the status-code listing and checks it splits into 18 CRLF lines, each holding a code, a
 * level and a text separated by tabs, including two known entries.
 */
namespace ESDC.Tests;

[Collection("ESDC")]
public class ImportCommandsFileTests(EsdcFixture esdc)
{
    [Fact]
    public async Task StatusCodes_lists_the_TaxCore_codes()
    {
        var codes = await esdc.Client.GetStringAsync("api/ImportCommandsFile/status-codes");

        var lines = codes.Split("\r\n");
        Assert.Equal(18, lines.Length);
        Assert.Contains("1300\tWARNING\t\tSmart Card is not inserted in the E-SDC smart card reader", lines);
        Assert.Contains("2805\tERROR\t\tField contains an invalid value", lines);
    }
}
