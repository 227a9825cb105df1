/*
 * Signs invoices through the hosted service's v3 endpoint. It checks the answer, the card's
 * counters and amounts, the audit packages in both SQLite databases, and the daily and periodic
 * report journals. Sale builds a fixed two-item 350.00 request, and Refund turns it into a
 * card-paid refund with a referent document. Several tests stop TaxCore so packages stay unsent,
 * then restart it in finally. The last two tests call CalculateTax and InvoiceSigner directly,
 * without HTTP.
 */
using System.Net;
using System.Net.Http.Json;
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Nodes;
using ESDC.models;
using ESDC.TaxCoreApi;
using ESDC.TaxCoreApi.models;
using Microsoft.EntityFrameworkCore;

namespace ESDC.Tests;

[Collection("ESDC")]
public class InvoiceTests(EsdcFixture esdc)
{
    /// <summary>
    /// Hleb is 2 × 60.00 = 120.00 under Ђ and Mleko is 230.00 under Е, with 350.00 cash. It is
    /// parsed fresh on each call, so a test can change its own copy.
    /// </summary>
    private static JsonObject Sale() => JsonNode.Parse("""
        {
          "dateAndTimeOfIssue": "2026-12-11T10:15:00", "cashier": "Marko", "invoiceType": "Normal", "transactionType": "Sale",
          "invoiceNumber": "POS-1001", "payment": [ { "amount": 350.00, "paymentType": "Cash" } ],
          "items": [
            { "name": "Hleb", "gtin": "12345678", "quantity": 2, "unitPrice": 60.00, "labels": ["Ђ"], "totalAmount": 120.00 },
            { "name": "Mleko", "quantity": 1, "unitPrice": 230.00, "labels": ["Е"], "totalAmount": 230.00 }
          ]
        }
        """)!.AsObject();

    private static JsonObject Refund()
    {
        var refund = Sale();
        refund["transactionType"] = "Refund";
        refund["referentDocumentNumber"] = "X-X-1";
        refund["referentDocumentDT"] = "2026-12-11T10:15:00";
        refund["payment"] = JsonNode.Parse("""[ { "amount": 350.00, "paymentType": "Card" } ]""");
        return refund;
    }

    /// <summary>
    /// Adds the RequestId header only when an id is given, and returns the response whatever its
    /// status, so the error tests call this directly.
    /// </summary>
    private async Task<HttpResponseMessage> PostAsync(JsonObject request, string? requestId = null)
    {
        var message = new HttpRequestMessage(HttpMethod.Post, "api/v3/invoices") { Content = JsonContent.Create(request) };
        if (requestId != null)
            message.Headers.Add("RequestId", requestId);
        return await esdc.Client.SendAsync(message);
    }

    private async Task<JsonElement> SignAsync(JsonObject request, string? requestId = null)
    {
        var response = await PostAsync(request, requestId);
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        return await response.Content.ReadFromJsonAsync<JsonElement>();
    }

    /// <summary>
    /// Posts to the named report endpoint, query included, with no body, and returns the journal
    /// text from the answer.
    /// </summary>
    private async Task<string> JournalAsync(string report) =>
        (await (await esdc.Client.PostAsync("api/ImportCommandsFile/" + report, null)).Content.ReadFromJsonAsync<JsonElement>()).GetProperty("journal").GetString()!;

    private static string Today => DateTime.Now.ToString("yyyy-MM-dd");

    /// <summary>
    /// Opens one of the service's SQLite files by name; the name is appended directly to the folder
    /// string from StoreInvoices.returnDBFolder.
    /// </summary>
    private static AuditPackageContext Packages(string database) =>
        new(new DbContextOptionsBuilder<AuditPackageContext>().UseSqlite("Data Source=" + StoreInvoices.returnDBFolder() + database).Options);

    private async Task<JsonElement[]> AllInvoicesAsync() =>
        (await esdc.Client.GetFromJsonAsync<JsonElement[]>($"api/ImportCommandsFile/getAllInvoices?from={Today}&to={Today}"))!;

    [Fact]
    public async Task Sign_answers_the_signed_invoice_and_its_audit_package_is_accepted()
    {
        await esdc.UnlockAsync();
        var before = esdc.Card;
        string uid = before.GetProperty("Uid").GetString()!;
        // The counters are read before signing; the invoice should take the next value of each.
        int total = before.GetProperty("TotalCounter").GetInt32() + 1;
        int sales = before.GetProperty("SaleCounter").GetInt32() + 1;

        var invoice = await SignAsync(Sale());

        // The number joins the requesting and signing uid (both the card's here) with the new
        // total counter. The counter text is sale/total followed by ПП for a normal sale.
        Assert.Equal($"{uid}-{uid}-{total}", invoice.GetProperty("invoiceNumber").GetString());
        Assert.Equal($"{sales}/{total}ПП", invoice.GetProperty("invoiceCounter").GetString());
        Assert.Equal(350m, invoice.GetProperty("totalAmount").GetDecimal());
        Assert.Equal(6, invoice.GetProperty("taxGroupRevision").GetInt32());
        // Tax per label: 120.00 at 20% holds 20.00, and 230.00 at 10% holds 230 × 10 / 110 =
        // 20.90909…, returned as 20.9091.
        var taxes = invoice.GetProperty("taxItems").EnumerateArray().ToDictionary(t => t.GetProperty("label").GetString()!, t => t.GetProperty("amount").GetDouble());
        Assert.Equal(20.0, taxes["Ђ"]);
        Assert.Equal(20.9091, taxes["Е"]);
        Assert.Equal(before.GetProperty("Tin").GetString(), invoice.GetProperty("tin").GetString());
        Assert.Equal(total, esdc.Card.GetProperty("TotalCounter").GetInt32());
        // The card keeps amounts in ten-thousandths, so 350.00 adds 3,500,000 to Sale.
        Assert.Equal(before.GetProperty("Sale").GetInt64() + 350_0000, esdc.Card.GetProperty("Sale").GetInt64());

        // vl: version 3, requestedBy, signedBy, total counter (LE) ..., then the MD5 of all before it
        string url = invoice.GetProperty("verificationUrl").GetString()!;
        Assert.StartsWith(EsdcFixture.TaxCoreUrl + "/v/?vl=", url);
        // Takes everything after vl=, URL-decodes it and base64-decodes the bytes.
        byte[] vl = Convert.FromBase64String(Uri.UnescapeDataString(url[(url.IndexOf("vl=") + 3)..]));
        Assert.Equal(3, vl[0]);
        // Bytes 1 to 16 hold the two 8-character uids and bytes 17 to 20 the total counter; the
        // last 16 bytes must equal the MD5 of all the bytes before them.
        Assert.Equal(uid + uid, System.Text.Encoding.ASCII.GetString(vl, 1, 16));
        Assert.Equal(total, BitConverter.ToInt32(vl, 17));
        Assert.Equal(MD5.HashData(vl[..^16]), vl[^16..]);
        Assert.StartsWith("R0lGOD", invoice.GetProperty("verificationQRCode").GetString());   // GIF
        string journal = invoice.GetProperty("journal").GetString()!;
        Assert.StartsWith("============ ФИСКАЛНИ РАЧУН ============\r\n", journal);
        Assert.Contains("Укупан износ:                     350,00\r\n", journal);
        // The 14-character label plus the counter padded to 26 fills exactly the 40-character
        // width that every journal line is checked against.
        Assert.Contains("Бројач рачуна:" + $"{sales}/{total}ПП".PadLeft(26), journal);
        Assert.All(journal.Split("\r\n"), line => Assert.True(line.Length <= 40, line));

        // the audit package is stored and TaxCore accepts it (status 4)
        string number = invoice.GetProperty("invoiceNumber").GetString()!;
        // Polls up to 30 times, 500 ms apart, for this invoice's package to reach status 4; the
        // Single afterwards fails if the package never appears or appears twice.
        for (int i = 0; i < 30 && !(await AllInvoicesAsync()).Any(p => p.GetProperty("invoiceNumber").GetString() == number && p.GetProperty("status").GetInt32() == 4); i++)
            await Task.Delay(500);
        var package = (await AllInvoicesAsync()).Single(p => p.GetProperty("invoiceNumber").GetString() == number);
        Assert.Equal(4, package.GetProperty("status").GetInt32());
        var stored = Newtonsoft.Json.JsonConvert.DeserializeObject<Invoice>(package.GetProperty("readableInvoice").GetString()!)!;   // as the tray and the report read it
        // The stored readable invoice keeps both the request and the signed result.
        Assert.Equal("Mleko", stored.Request.items[1].name);
        Assert.Equal(number, stored.Result.invoiceNumber);
        Assert.StartsWith("Error while processing", await Audit.SaveAudit(stored));   // its id is taken
    }

    [Fact]
    public async Task Invalid_request_answers_400_with_the_field_and_its_code()
    {
        await esdc.UnlockAsync();
        // Read first, because neither refused request may use up a counter value.
        int total = esdc.Card.GetProperty("TotalCounter").GetInt32();
        var request = Sale();
        // An empty name and then a whitespace-only name are both refused with 400, code 2805, at
        // the field path items[1].name.
        request["items"]![1]!["name"] = "";

        var response = await PostAsync(request);

        Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
        var error = (await response.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("modelState")[0];
        Assert.Equal("items[1].name", error.GetProperty("property").GetString());
        Assert.Equal("2805", error.GetProperty("errors")[0].GetString());

        request["items"]![1]!["name"] = "   ";
        response = await PostAsync(request);
        Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
        Assert.Equal("2805", (await response.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("modelState")[0].GetProperty("errors")[0].GetString());

        // over the card's limit: the card refuses to sign
        var overLimit = Sale();
        // This request gets past validation (500, not 400) and fails at signing, and TotalCounter
        // stays unchanged.
        overLimit["items"]![1]!["unitPrice"] = 3_000_000.00m;
        overLimit["items"]![1]!["totalAmount"] = 3_000_000.00m;
        Assert.Equal(HttpStatusCode.InternalServerError, (await PostAsync(overLimit)).StatusCode);
        Assert.Equal(total, esdc.Card.GetProperty("TotalCounter").GetInt32());
    }

    [Fact]
    public async Task Signed_invoice_is_read_back_by_its_request_id_and_as_the_last_one()
    {
        await esdc.UnlockAsync();
        // A fresh id each run keeps the lookup on this run's invoice.
        string requestId = "pos-" + Guid.NewGuid().ToString("N")[..8];
        string number = (await SignAsync(Sale(), requestId)).GetProperty("invoiceNumber").GetString()!;

        var byId = await esdc.Client.GetFromJsonAsync<JsonElement>("api/v3/invoices/" + requestId);
        // Without an id, GET returns the last signed invoice and gives its request id,
        // upper-cased, in a header.
        var last = await esdc.Client.GetAsync("api/v3/invoices");

        Assert.Equal(number, byId.GetProperty("invoiceNumber").GetString());
        Assert.Equal(number, (await last.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("invoiceNumber").GetString());
        Assert.Equal(requestId.ToUpper(), last.Headers.GetValues("RequestId").Single());
    }

    [Fact]
    public async Task Daily_and_periodic_reports_split_sale_and_refund()
    {
        await esdc.UnlockAsync();
        // Closing the day first starts this test's counts from zero.
        await JournalAsync("daily?CloseDay=true");
        var sale = Sale();
        // The 350.00 sale is split into 100.50 by card and 249.50 in cash, while the refund pays
        // 350.00 back by card.
        sale["payment"] = JsonNode.Parse("""[ { "amount": 100.50, "paymentType": "Card" }, { "amount": 249.50, "paymentType": "Cash" } ]""");
        await SignAsync(sale);
        await SignAsync(Refund());

        string daily = await JournalAsync("daily?CloseDay=false");

        Assert.Contains("П Р Е С Е К   С Т А Њ А", daily);
        // Text before ПРОМЕТ - ПРОДАЈА holds the totals of both invoices: 2 issued, and Е nets to
        // 0.00 because the 230.00 sale and the -230.00 refund cancel. The rest is split again into
        // its sale part and refund part.
        string[] sections = daily.Split("ПРОМЕТ - ПРОДАЈА");
        Assert.Contains("Број издатих рачуна                    2", sections[0]);
        Assert.Contains("Е 10.00%             0.00           0.00", sections[0]);
        string[] saleAndRefund = sections[1].Split("ПРОМЕТ РЕФУНДAИЈА");
        Assert.Contains("Број издатих рачуна                    1", saleAndRefund[0]);
        Assert.Contains("Готовина                          249.50", saleAndRefund[0]);
        Assert.Contains("Платна картица                    100.50", saleAndRefund[0]);
        Assert.Contains("Број издатих рачуна                    1", saleAndRefund[1]);
        Assert.Contains("Платна картица                   -350.00", saleAndRefund[1]);
        // Refund amounts are negative while their tax column stays positive: -120.00 with 20.00,
        // and -230.00 with 20.91.
        Assert.Contains("Ђ 20.00%          -120.00          20.00", saleAndRefund[1]);
        Assert.Contains("Е 10.00%          -230.00          20.91", saleAndRefund[1]);

        // The closing report covers the same 2 invoices. Its report number equals the count of
        // storage packages with CloseDay set, padded to fill the 40-character line.
        string closing = await JournalAsync("daily?CloseDay=true");
        Assert.Contains("Д Н Е В Н И  И З В Е Ш Т А Ј", closing);
        Assert.Contains("Број издатих рачуна                    2", closing);
        using (var storage = Packages("SignedInvoicesStorage.db"))
            Assert.Contains("Број извештаја" + storage.AuditDbPackages.Count(p => p.CloseDay != null).ToString().PadLeft(26), closing);
        // After the close, the next running report starts at 0 invoices.
        Assert.Contains("Број издатих рачуна                    0", await JournalAsync("daily?CloseDay=false"));

        // Today's periodic report includes the invoices just signed, so its first section does not
        // show 0 issued.
        string periodic = await JournalAsync($"periodic?from={Today}&to={Today}");
        Assert.Contains($"ПЕРИОД: {DateTime.Now:dd.MM.yyyy} - {DateTime.Now:dd.MM.yyyy}", periodic);
        Assert.DoesNotContain("Број издатих рачуна                    0", periodic.Split("ПРОМЕТ - ПРОДАЈА")[0]);
    }

    [Fact]
    public async Task Audit_upload_sets_the_status_of_each_package_in_both_databases()
    {
        // With TaxCore stopped, both invoices are signed but their packages stay unsent.
        esdc.StopTaxCore();
        string first, second;
        try
        {
            await esdc.UnlockAsync();
            first = (await SignAsync(Sale())).GetProperty("invoiceNumber").GetString()!;   // not sent: TaxCore is away
            second = (await SignAsync(Sale())).GetProperty("invoiceNumber").GetString()!;
        }
        finally
        {
            await esdc.StartTaxCoreAsync();
        }
        using (var storage = Packages("SignedInvoicesStorage.db"))
        {
            storage.AuditDbPackages.Single(p => p.InvoiceNumber == first).status = 4;   // the storage holds the first one as sent
            storage.SaveChanges();
        }

        // After the upload, the first package must be 4 in SignedInvoices.db, where only its
        // storage copy was set by hand, and the second must be 4 in both databases.
        Assert.True(await Audit.SendAuditPackagesToApiAsync());

        using var signed = Packages("SignedInvoices.db");
        using var kept = Packages("SignedInvoicesStorage.db");
        Assert.Equal(4, signed.AuditDbPackages.Single(p => p.InvoiceNumber == first).status);
        Assert.Equal(4, signed.AuditDbPackages.Single(p => p.InvoiceNumber == second).status);
        Assert.Equal(4, kept.AuditDbPackages.Single(p => p.InvoiceNumber == second).status);
    }

    [Fact]
    public async Task PrinterConfiguration_is_kept_and_updated()
    {
        var settings = new { printerName = "POS-80", pageSettings = "80mm", font = "Consolas", sizeFont = 9.5, leftMargin = 2, leftMarginQRCode = 10, topMargin = 1 };
        Assert.True((await esdc.Client.PostAsJsonAsync("api/ImportCommandsFile/SetPrinterConfiguration", settings)).IsSuccessStatusCode);
        // The second post copies the settings with a with expression that changes only font and
        // topMargin.
        await esdc.Client.PostAsJsonAsync("api/ImportCommandsFile/SetPrinterConfiguration", settings with { font = "Courier", topMargin = 5 });

        var kept = await esdc.Client.GetFromJsonAsync<JsonElement>("api/ImportCommandsFile/GetPrinterConfiguration");

        // The later values replace the earlier ones, while untouched fields such as printerName
        // and sizeFont keep theirs.
        Assert.Equal("POS-80", kept.GetProperty("printerName").GetString());
        Assert.Equal("Courier", kept.GetProperty("font").GetString());
        Assert.Equal(5, kept.GetProperty("topMargin").GetInt32());
        Assert.Equal(9.5, kept.GetProperty("sizeFont").GetDouble());
    }

    [Fact]
    public async Task FullInformation_gathers_status_licence_amount_and_last_invoice()
    {
        await esdc.UnlockAsync();
        string number = (await SignAsync(Sale())).GetProperty("invoiceNumber").GetString()!;

        var information = await esdc.Client.GetFromJsonAsync<JsonElement>("api/ImportCommandsFile/getFullInformation");

        Assert.Equal(esdc.Card.GetProperty("Uid").GetString(), information.GetProperty("statusModel").GetProperty("uid").GetString());
        // A licence date more than nine years back, as in the TaxCore licence test.
        Assert.True(information.GetProperty("licenseInfoTime").GetDateTime() < DateTime.Now.AddYears(-9));
        Assert.Equal(esdc.Card.GetProperty("Sale").GetInt64(), information.GetProperty("statusAmount").GetProperty("sale").GetDouble());
        // auditResult and statusModel both point at the invoice just signed.
        Assert.Equal(number, information.GetProperty("auditResult").GetProperty("invoiceNumber").GetString());
        Assert.Equal(number, information.GetProperty("statusModel").GetProperty("lastInvoiceNumber").GetString());
    }

    [Fact]
    public async Task LocalAudit_writes_the_usb_files_and_the_imported_proof_of_audit_clears_the_card()
    {
        string uid = esdc.Card.GetProperty("Uid").GetString()!;
        esdc.StopTaxCore();
        string number;
        try
        {
            await esdc.UnlockAsync();
            number = (await SignAsync(Sale())).GetProperty("invoiceNumber").GetString()!;   // not sent: TaxCore is away
            // At least one package waits to be sent, since TaxCore cannot be reached.
            Assert.True(await esdc.Client.GetFromJsonAsync<int>("api/ImportCommandsFile/PendingPackages") >= 1);

            var audit = await esdc.Client.PostAsync("api/ImportCommandsFile/LocalAudit", null);
            // LocalAudit answers with the path it wrote to: the USB folder followed by the uid.
            Assert.Equal($"Lokacija snimanja: {esdc.UsbDrive}{uid}.", await audit.Content.ReadAsStringAsync());
            // a wrong PIN stops the command polling, which would otherwise run the proof of audit before the import
            Assert.Equal("2100", await esdc.EnterPinAsync("0000"));
        }
        finally
        {
            await esdc.StartTaxCoreAsync();
        }
        // The audit left the invoice as <number>.json and a <uid>.arp file in the USB folder.
        string[] files = Directory.GetFiles(esdc.UsbDrive);
        Assert.Contains(files, f => f.EndsWith(number + ".json"));
        string arp = File.ReadAllText(files.Single(f => f.EndsWith(uid + ".arp")));

        // TaxCore answers the .arp with the proof of audit; its commands file goes onto the USB drive
        Assert.True((await esdc.TaxCore.PostAsync("api/v3/sdc/audit-proof", new StringContent(arp, System.Text.Encoding.UTF8, "application/json"))).IsSuccessStatusCode);
        var commands = new HttpRequestMessage(HttpMethod.Get, "api/v3/sdc/commands");
        commands.Headers.Add("TaxCoreAuthenticationToken", await Token.GetToken());
        // The commands file, named after the uid, goes into the USB folder for importCommands to
        // read.
        File.WriteAllText(esdc.UsbDrive + uid + ".commands", await (await esdc.TaxCore.SendAsync(commands)).Content.ReadAsStringAsync());

        Assert.True(await (await esdc.Client.PostAsync("api/ImportCommandsFile/importCommands", null)).Content.ReadFromJsonAsync<bool>());

        // After the import, the card's Sale is 0, no packages are pending, and the single command
        // result in <uid>.results reports success.
        Assert.Equal(0, esdc.Card.GetProperty("Sale").GetInt64());
        Assert.Equal(0, await esdc.Client.GetFromJsonAsync<int>("api/ImportCommandsFile/PendingPackages"));
        var result = JsonDocument.Parse(File.ReadAllText(esdc.UsbDrive + uid + ".results")).RootElement.EnumerateArray().Single();
        Assert.True(result.GetProperty("success").GetBoolean());

        // the operator hands the results back to TaxCore
        var report = new HttpRequestMessage(HttpMethod.Put, "api/v3/sdc/commands/" + result.GetProperty("commandId").GetString()) { Content = new StringContent("true") };
        report.Headers.Add("TaxCoreAuthenticationToken", await Token.GetToken());
        Assert.True((await esdc.TaxCore.SendAsync(report)).IsSuccessStatusCode);
        // The wrong PIN above left the card locked; unlocking restores it for later tests.
        await esdc.UnlockAsync();
    }

    [Fact]
    public void CalculateTax_follows_the_category_type()
    {
        // Builds one item whose unit price is the total split over the quantity.
        static Item Item(decimal quantity, decimal total, params string[] labels) =>
            new() { name = "Artikal", quantity = quantity, unitPrice = total / quantity, totalAmount = total, labels = labels.ToList() };
        // Rounds each label's tax to 4 places. For 122.40 with Ђ and T, T takes 2.40 from the
        // whole amount, leaving 120.00, of which Ђ is 20.00.
        static Dictionary<string, double> Taxes(Item item) =>
            CalculateTax.CalculateTaxes(new List<Item> { item }).labelTotalTax.ToDictionary(t => t.label, t => Math.Round(t.amount, 4));

        // 0, tax on net: the amount holds net plus tax
        Assert.Equal(new Dictionary<string, double> { ["Ђ"] = 20 }, Taxes(Item(1, 120, "Ђ")));
        // 1, tax on total: taken from the whole amount, the tax on net from what is left
        Assert.Equal(new Dictionary<string, double> { ["T"] = 2.4, ["Ђ"] = 20 }, Taxes(Item(1, 122.40m, "Ђ", "T")));
        // 2, amount per quantity: rate times quantity first, the tax on net from the rest
        Assert.Equal(new Dictionary<string, double> { ["P"] = 10, ["Ђ"] = 20 }, Taxes(Item(2, 130, "Ђ", "P")));
        // For 130 over 2 units, P takes 5 per unit, so 10, and the remaining 120 holds Ђ's 20.
        // Lowercase labels give the same taxes under upper-case keys.
        Assert.Equal(new Dictionary<string, double> { ["P"] = 10, ["Ђ"] = 20 }, Taxes(Item(2, 130, "ђ", "p")));
    }

    [Fact]
    public void Counter_extension_names_invoice_and_transaction_type()
    {
        // The first letter follows the invoice type (Normal П, ProForma Р, Copy К, Training О,
        // Advance А) and the second the transaction type (Sale П, Refund Р).
        Assert.Equal("ПП", InvoiceSigner.CounterExtension(InvoiceType.Normal, TransactionType.Sale));
        Assert.Equal("ПР", InvoiceSigner.CounterExtension(InvoiceType.Normal, TransactionType.Refund));
        Assert.Equal("РП", InvoiceSigner.CounterExtension(InvoiceType.ProForma, TransactionType.Sale));
        Assert.Equal("КР", InvoiceSigner.CounterExtension(InvoiceType.Copy, TransactionType.Refund));
        Assert.Equal("ОП", InvoiceSigner.CounterExtension(InvoiceType.Training, TransactionType.Sale));
        Assert.Equal("АР", InvoiceSigner.CounterExtension(InvoiceType.Advance, TransactionType.Refund));
    }
}
