/*
 * Signs a POS invoice request on the secure element and builds the full answer. Taxes and
 * validation run first and fill the shared ErrorLog; any error ends the call with null before the
 * card is used. The card must be unlocked, and the applet is selected and the stored PIN checked
 * again before the signing command goes out. The card's answer gives the counters, time, internal
 * data and signature. These feed the verification URL, the QR code and the journal. Results are
 * saved to the audit and last-signed stores only after everything else succeeds.
 */
using System.Buffers.Binary;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using ESDC.models;
using ESDC.TaxCoreApi;
using ESDC.TaxCoreApi.models;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.PixelFormats;
using TELVANOR.models;
using ZXing;
using ZXing.QrCode;

namespace ESDC
{
    // TaxCore's E-SDC sign call: validates the POS request, computes its taxes, signs it on the card and answers the
    // InvoiceResult (numbers, verification URL, QR code, journal); keeps its audit package and the last signed invoice.
    public static class InvoiceSigner
    {
        /// <summary>
        /// The card's answer ends with the 256-byte signature; internal data is whatever lies
        /// between byte 65 and it.
        /// </summary>
        private const int SignatureLength = 256;
        /// <summary>
        /// The receipt's width in characters: rules, Center and AddRow all line up to it.
        /// </summary>
        private const int Width = 40;
        /// <summary>
        /// With N2, 1234.5 prints as "1.234,50".
        /// </summary>
        private static readonly NumberFormatInfo Serbian = new NumberFormatInfo { NumberDecimalSeparator = ",", NumberGroupSeparator = "." };
        /// <summary>
        /// Indexed by the payment type's int value, so type 1 prints "Готовина"; values above 6 are
        /// out of range.
        /// </summary>
        private static readonly string[] PaymentNames = { "Друго безготовинско плаћање", "Готовина", "Платна картица", "Чек", "Пренос на рачун", "Ваучер", "Инстант плаћање" };

        // null when the request has errors: ErrorLog holds them
        public static async Task<InvoiceResult> SignAsync(Request request, string requestId)
        {
            // ErrorLog is shared, so errors from an earlier request must not fail this one.
            ErrorLog.Instance.ClearErrors();
            // The same moment picks the tax rates and goes into the signing command as its date.
            DateTime sdcTime = DateTime.Now;
            TotalTaxGroupId taxes = null;
            try
            {
                // first the item checks, whose errors name the item (items[1].name)
                taxes = CalculateTax.CalculateTaxes(request.items, sdcTime.ToString("s", CultureInfo.InvariantCulture));
            }
            catch (Exception) when (ErrorLog.Instance.Errors.Count > 0)
            {
                // no tax rates: CalculateTax logged 2310
            }
            // Validation runs even after a tax failure, so the log gathers all errors of the
            // request at once.
            new Validator().ValidateObject(request);
            if (taxes == null || ErrorLog.Instance.Errors.Count > 0)
            {
                return null;
            }

            // The checks short-circuit: the applet is selected and the PIN verified only when the
            // state is Unlocked, and GetCurrentState also probes the reader.
            if (StateManager.GetCurrentState() != State.ProcessState.Unlocked || !APDUCommands.SelectApplet()
                || !APDUCommands.VerifyPin(PinManager.Instance.StoredPin))
            {
                throw new InvalidOperationException("-The secure element is not unlocked.");
            }
            CertificateInfoModel certificate = await CertificateOperations.GetCertificateInfoModelAsync();
            // The total comes from the items' totals, not from the payments.
            decimal total = request.items.Sum(i => i.totalAmount);
            byte[] signed = APDUCommands.SignInvoice(SignCommand(sdcTime, certificate.vat, request.buyerId, request.invoiceType, request.transactionType, total, taxes.labelTotalTax))
                ?? throw new InvalidOperationException("-The secure element did not sign the invoice.");

            // date 8 | TIN 20 | buyer 20 | types 2 | amount 7 | transaction type counter 4 | total counter 4 | internal data | signature 256
            int transactionTypeCounter = BinaryPrimitives.ReadInt32BigEndian(signed.AsSpan(57, 4));
            // The layout above gives the offsets: 8+20+20+2+7 = 57 for the transaction type
            // counter, then 61 for the total counter and 65 for internal data.
            int totalCounter = BinaryPrimitives.ReadInt32BigEndian(signed.AsSpan(61, 4));
            // An answer shorter than 65+256 = 321 bytes makes these ranges throw.
            byte[] internalData = signed[65..^SignatureLength];
            byte[] signature = signed[^SignatureLength..];
            string uid = certificate.SERIALNUMBER;
            // An invoice with transactionTypeCounter 12, totalCounter 40 and extension "ПП" gets
            // the counter "12/40ПП".
            string extension = CounterExtension(request.invoiceType, request.transactionType);
            // sdcDateTime is read back from the answer's first eight bytes rather than taken from
            // sdcTime; the same uid fills requestedBy, signedBy and both halves of the invoice
            // number.
            var result = new InvoiceResult
            {
                requestedBy = uid,
                signedBy = uid,
                sdcDateTime = DateTimeOffset.FromUnixTimeMilliseconds(BinaryPrimitives.ReadInt64BigEndian(signed)).LocalDateTime,
                invoiceCounter = $"{transactionTypeCounter}/{totalCounter}{extension}",
                invoiceCounterExtension = extension,
                invoiceNumber = $"{uid}-{uid}-{totalCounter}",
                taxItems = taxes.labelTotalTax,
                messages = "Success",
                encryptedInternalData = Convert.ToBase64String(internalData),
                signature = Convert.ToBase64String(signature),
                totalCounter = totalCounter,
                transactionTypeCounter = transactionTypeCounter,
                totalAmount = total,
                taxGroupRevision = taxes.groupId,
                businessName = certificate.O,
                tin = certificate.vat,
                locationName = certificate.OU,
                address = certificate.STREET,
                district = certificate.S,
                mrc = "7G-0001-" + Licencing.getDeviceSerial()
            };
            // The URL needs the result's counters, total and time, so it is built after the
            // result.
            result.verificationUrl = VerificationUrl(request, result, internalData, signature);
            // A request without options gets both the QR code and the journal; only an explicit
            // True omits them.
            if (request.options?.omitQRCodeGen != OmitEnum.True)
            {
                result.verificationQRCode = QrCode(result.verificationUrl);
            }
            if (request.options?.omitTextualRepresentation != OmitEnum.True)
            {
                result.journal = Journal(request, result);
            }

            // The audit package and last-signed record are written only for an invoice that fully
            // succeeded.
            await Audit.SaveAudit(new Invoice { Request = request, Result = result });
            StoreInvoices.SaveLastSignedToDb(result, requestId);
            return result;
        }

        // the counter's extension: invoice type (П Normal, Р ProForma, К Copy, О Training, А Advance), then transaction (П Sale, Р Refund)
        public static string CounterExtension(InvoiceType invoiceType, TransactionType transactionType)
        {
            // Each string is indexed by the enum's int value: types 2 and 1 give "КР".
            return $"{"ПРКОА"[(int)invoiceType]}{"ПР"[(int)transactionType]}";
        }

        // date u64 ms | TIN 20 | buyer ID 20 | invoice type | transaction type | amount 7 | n | n x (category order id, its tax 7), big-endian, amounts x10000
        private static byte[] SignCommand(DateTime sdcTime, string tin, string buyerId, InvoiceType invoiceType, TransactionType transactionType, decimal total, List<LabelTotalTax> taxItems)
        {
            var data = new List<byte>();
            // A total of 123.45 becomes 1234500, which is 00 00 00 00 12 D6 44 in seven bytes.
            data.AddRange(BigEndian(new DateTimeOffset(sdcTime).ToUnixTimeMilliseconds(), 8));
            data.AddRange(RightAligned(tin));
            data.AddRange(RightAligned(buyerId));
            data.Add((byte)invoiceType);
            data.Add((byte)transactionType);
            data.AddRange(BigEndian(Amount(total), 7));
            // Tax items with the same orderId form one category, and their amounts are summed; the
            // count must fit in one byte.
            var categories = taxItems.GroupBy(t => t.orderId).ToList();
            data.Add((byte)categories.Count);
            foreach (var category in categories)
            {
                data.Add((byte)category.Key);
                data.AddRange(BigEndian(Amount((decimal)category.Sum(t => t.amount)), 7));
            }
            return data.ToArray();
        }

        /// <summary>
        /// Amounts are sent times 10000, rounding halves away from zero: 1.23455 becomes 12346.
        /// </summary>
        private static long Amount(decimal amount) => (long)Math.Round(amount * 10000, MidpointRounding.AwayFromZero);

        private static byte[] BigEndian(long value, int size)
        {
            var bytes = new byte[8];
            BinaryPrimitives.WriteInt64BigEndian(bytes, value);
            // Keeps the low size bytes of the eight, so bits above size bytes are dropped.
            return bytes[(8 - size)..];
        }

        private static byte[] RightAligned(string text)
        {
            byte[] ascii = Encoding.ASCII.GetBytes(text ?? "");
            var field = new byte[20];
            // Text goes to the right of a zero-filled 20-byte field: "12345" gives 15 zero bytes
            // and then five ASCII bytes. Longer text keeps its first 20 bytes, and null gives 20
            // zeros.
            Array.Copy(ascii, 0, field, 20 - Math.Min(20, ascii.Length), Math.Min(20, ascii.Length));
            return field;
        }

        // TaxCore's URL (command 2) + vl: 3 | requestedBy 8 | signedBy 8 | totalCounter u32 LE | transactionTypeCounter u32 LE
        // | amount u64 LE x10000 | SDC time u64 BE ms | invoice type | transaction type | buyer ID with its length | internal data | signature | MD5
        private static string VerificationUrl(Request request, InvoiceResult result, byte[] internalData, byte[] signature)
        {
            // The leading byte is the layout's version, 3.
            var vl = new List<byte> { 3 };
            vl.AddRange(Encoding.ASCII.GetBytes(result.requestedBy));
            vl.AddRange(Encoding.ASCII.GetBytes(result.signedBy));
            vl.AddRange(BitConverter.GetBytes((uint)result.totalCounter));
            vl.AddRange(BitConverter.GetBytes((uint)result.transactionTypeCounter));
            vl.AddRange(BitConverter.GetBytes(Amount(result.totalAmount.Value)));
            // The time is big-endian here, while the counters and amount above are written by
            // BitConverter in machine order.
            vl.AddRange(BigEndian(new DateTimeOffset(result.sdcDateTime).ToUnixTimeMilliseconds(), 8));
            vl.Add((byte)request.invoiceType);
            vl.Add((byte)request.transactionType);
            byte[] buyer = Encoding.ASCII.GetBytes(request.buyerId ?? "");
            // The buyer ID's length fits in one byte, before its bytes.
            vl.Add((byte)buyer.Length);
            vl.AddRange(buyer);
            vl.AddRange(internalData);
            vl.AddRange(signature);
            // The MD5 covers every byte before it and is appended to them.
            vl.AddRange(MD5.HashData(vl.ToArray()));

            using var db = new SetVerificationURLDbContext();
            // The first stored verification URL is used; an empty table makes First throw.
            string url = db.VerificationURLs.Select(v => v.VerificationUrl).First();
            // Base64 can hold +, / and =, which are escaped so the URL stays valid.
            return url + Uri.EscapeDataString(Convert.ToBase64String(vl.ToArray()));
        }

        // the verification URL as a 388 px QR code, base64 of a GIF
        private static string QrCode(string url)
        {
            var matrix = new QRCodeWriter().encode(url, BarcodeFormat.QR_CODE, 388, 388);
            using var image = new Image<L8>(matrix.Width, matrix.Height);
            for (int y = 0; y < matrix.Height; y++)
            {
                for (int x = 0; x < matrix.Width; x++)
                {
                    // A set module becomes a black pixel (0), the rest white (255).
                    image[x, y] = new L8(matrix[x, y] ? (byte)0 : (byte)255);
                }
            }
            using var gif = new MemoryStream();
            image.SaveAsGif(gif);
            return Convert.ToBase64String(gif.ToArray());
        }

        // the fiscal receipt as text: 40 columns, CRLF
        public static string Journal(Request request, InvoiceResult result)
        {
            bool refund = request.transactionType == TransactionType.Refund;
            bool fiscal = request.invoiceType == InvoiceType.Normal || request.invoiceType == InvoiceType.Advance;
            // On refunds every amount prints negated: an item of 100 shows as "-100,00".
            decimal sign = refund ? -1 : 1;
            string[] invoiceNames = { "ПРОМЕТ", "ПРЕДРАЧУН", "КОПИЈА", "ОБУКА", "АВАНС" };
            // Null certificate fields still take a line; string.Join prints them as empty lines.
            var lines = new List<string>
            {
                Center(fiscal ? " ФИСКАЛНИ РАЧУН " : " ОВО НИЈЕ ФИСКАЛНИ РАЧУН ", '='),
                result.tin, result.businessName, result.locationName, result.address, result.district
            };
            AddRow(lines, "Касир:", request.cashier);
            AddRow(lines, "ИД купца:", request.buyerId);
            AddRow(lines, "Опционо поље купца:", request.buyerCostCenterId);
            AddRow(lines, "ЕСИР број:", request.invoiceNumber);
            AddRow(lines, "ЕСИР време:", request.dateAndTimeOfIssue?.ToString("dd.MM.yyyy. HH:mm:ss"));
            AddRow(lines, "Реф. број:", request.referentDocumentNumber);
            AddRow(lines, "Реф. време:", request.referentDocumentDT?.ToString("dd.MM.yyyy. HH:mm:ss"));
            lines.Add(Center($"{invoiceNames[(int)request.invoiceType]} {(refund ? "РЕФУНДАЦИЈА" : "ПРОДАЈА")}", '-'));
            lines.Add("Артикли");
            lines.Add(new string('=', Width));
            lines.Add("Назив   Цена         Кол.         Укупно");
            foreach (var item in request.items)
            {
                lines.Add($"{item.name} ({string.Join(", ", item.labels)})");
                // The columns add up to 12+13+15 = 40; quantity 1.5 prints as "1,5".
                lines.Add(Money(item.unitPrice).PadLeft(12) + item.quantity.ToString("0.###", Serbian).PadLeft(13) + Money(sign * item.totalAmount).PadLeft(15));
            }
            lines.Add(new string('-', Width));
            AddRow(lines, refund ? "Укупна рефундација:" : "Укупан износ:", Money(sign * result.totalAmount.Value));
            // A request without payments prints no payment rows.
            foreach (var payment in request.payment ?? new List<Payment>())
            {
                AddRow(lines, PaymentNames[(int)payment.paymentType] + ":", Money(sign * (decimal)payment.amount));
            }
            lines.Add(new string('=', Width));
            lines.Add("Ознака       Име      Стопа        Порез");
            foreach (var tax in result.taxItems)
            {
                // The tax columns add up to 6+10+11+13 = 40; rate 20 prints as "20,00%".
                lines.Add(tax.label.PadRight(6) + tax.categoryName.PadLeft(10) + (tax.rate.ToString("N2", Serbian) + "%").PadLeft(11) + Money(sign * (decimal)tax.amount).PadLeft(13));
            }
            lines.Add(new string('-', Width));
            AddRow(lines, "Укупан износ пореза:", Money(sign * (decimal)result.taxItems.Sum(t => t.amount)));
            lines.Add(new string('=', Width));
            // H prints the hour without padding, so 9 AM shows as "9:".
            AddRow(lines, "ПФР време:", result.sdcDateTime.ToString("dd.MM.yyyy. H:mm:ss"));
            AddRow(lines, "ПФР број рачуна:", result.invoiceNumber);
            AddRow(lines, "Бројач рачуна:", result.invoiceCounter);
            lines.Add(new string('=', Width));
            lines.Add(Center(fiscal ? " КРАЈ ФИСКАЛНОГ РАЧУНА " : " ОВО НИЈЕ ФИСКАЛНИ РАЧУН ", '='));
            // Lines end in CRLF, the last one too.
            return string.Join("\r\n", lines) + "\r\n";
        }

        private static string Money(decimal amount) => amount.ToString("N2", Serbian);

        // label on the left, value right-aligned to the 40th column; nothing when there is no value
        private static void AddRow(List<string> lines, string label, string value)
        {
            if (!string.IsNullOrEmpty(value))
            {
                // "Касир:" has six characters, so a value is padded to 34 and the row ends at
                // column 40. When label and value do not fit, one space separates them and the row
                // runs past 40.
                lines.Add(label + value.PadLeft(Math.Max(Width - label.Length, value.Length + 1)));
            }
        }

        private static string Center(string text, char fill)
        {
            // " ФИСКАЛНИ РАЧУН " has 16 characters, so 12 fill characters go on each side; with an
            // odd remainder the extra one goes on the right.
            int left = (Width - text.Length) / 2;
            return new string(fill, Math.Max(left, 0)) + text + new string(fill, Math.Max(Width - left - text.Length, 0));
        }
    }
}
