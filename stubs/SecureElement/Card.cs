// Stand-in for the taxpayer's smart card: the TaxCore secure element applet as ESDC's APDUCommands talks to it
// (../shared/TAXCORE.md section 1; where the code differs from the facts, this card answers what the code sends:
// INS 0x09 for the version, the PIN in ASCII, a CRC32C appended little-endian to End Audit and SE directives).
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Json;
using Force.Crc32;

namespace SecureElement;

public class CardState
{
    public string Uid { get; set; } = "";
    public string Tin { get; set; } = "";
    public string Pin { get; set; } = "1234";
    public int PinTries { get; set; } = 5;
    public int TotalCounter { get; set; }
    public int SaleCounter { get; set; }
    public int RefundCounter { get; set; }
    public long Sale { get; set; }                       // sale + refund amount signed since the last audit, x10000
    public long Limit { get; set; } = 2_000_000_0000;    // 2,000,000.00 RSD, x10000
    public string? AuditRequest { get; set; }
    public string? LastInvoice { get; set; }
}

public class Card
{
    private const ushort Ok = 0x9000;
    private static readonly byte[] Aid = Convert.FromHexString("A000000748464A492D546178436F7265");
    private static readonly byte[] Atr = { 0x3B, 0x80, 0x80, 0x01, 0x01 };   // T=0 and T=1
    private static readonly byte[] Version = Convert.FromHexString("000000030000000200000005");   // 3.2.5

    private readonly string folder;
    private readonly CardState state;
    private readonly X509Certificate2 certificate;
    private readonly RSA cardKey;
    private readonly RSA taxCorePublicKey;
    private bool pinVerified;

    private Card(string folder)
    {
        this.folder = folder;
        state = JsonSerializer.Deserialize<CardState>(File.ReadAllText(Path.Combine(folder, "card.json")))!;
        certificate = X509CertificateLoader.LoadPkcs12FromFile(Path.Combine(folder, "card.pfx"), null, X509KeyStorageFlags.Exportable);
        cardKey = certificate.GetRSAPrivateKey()!;
        using var taxCore = RSA.Create();
        taxCore.ImportFromPem(File.ReadAllText(Path.Combine(folder, "taxcore.pem")));
        taxCorePublicKey = RSA.Create(taxCore.ExportParameters(false));
    }

    public string Uid => state.Uid;
    public string Tin => state.Tin;

    // the card of a state folder; a new card (keys, certificate, TaxCore's key pair) when the folder has none
    public static Card Open(string folder, string taxCoreUrl)
    {
        Directory.CreateDirectory(folder);
        if (!File.Exists(Path.Combine(folder, "card.json")))
            Issue(folder, taxCoreUrl);
        InstallRoot(X509CertificateLoader.LoadCertificateFromFile(Path.Combine(folder, "root.cer")));
        return new Card(folder);
    }

    private static void Issue(string folder, string taxCoreUrl)
    {
        var state = new CardState
        {
            Uid = new string(Enumerable.Range(0, 8).Select(_ => "ABCDEFGHJKLMNPQRSTUVWXYZ23456789"[RandomNumberGenerator.GetInt32(32)]).ToArray()),
            Tin = RandomNumberGenerator.GetInt32(100_000_000, 999_999_999).ToString()
        };

        using var rootKey = RSA.Create(2048);
        var rootRequest = new CertificateRequest("CN=TaxCore Stand-in Root, O=Poreska uprava (stand-in), C=RS", rootKey, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        rootRequest.CertificateExtensions.Add(new X509BasicConstraintsExtension(true, false, 0, true));
        rootRequest.CertificateExtensions.Add(new X509KeyUsageExtension(X509KeyUsageFlags.KeyCertSign | X509KeyUsageFlags.CrlSign, true));
        rootRequest.CertificateExtensions.Add(new X509SubjectKeyIdentifierExtension(rootRequest.PublicKey, false));
        using var root = rootRequest.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(10));

        var subject = new X500DistinguishedNameBuilder();          // ESDC reads the CN first in the subject
        subject.AddCommonName(state.Uid);
        subject.Add("2.5.4.5", state.Uid);                         // SERIALNUMBER
        subject.AddOrganizationalUnitName("Prodavnica 1");
        subject.AddOrganizationName("DALREVO Test Prodavnica");
        subject.Add("2.5.4.9", "Bulevar kralja Aleksandra 1");      // STREET
        subject.AddLocalityName("Beograd");
        subject.AddStateOrProvinceName("Beograd");
        subject.AddCountryOrRegion("RS");
        using var cardKey = RSA.Create(2048);
        var cardRequest = new CertificateRequest(subject.Build(), cardKey, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        cardRequest.CertificateExtensions.Add(new X509KeyUsageExtension(X509KeyUsageFlags.DigitalSignature | X509KeyUsageFlags.KeyEncipherment, true));
        cardRequest.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension(new OidCollection { new Oid("1.3.6.1.5.5.7.3.2") }, false));
        // Serbian sandbox: 1.3.6.1.4.1.49952.<environment 5>.<country 8>.<5 = TaxCore API URL, 6 = TIN>, raw UTF-8
        cardRequest.CertificateExtensions.Add(new X509Extension("1.3.6.1.4.1.49952.5.8.5", Encoding.UTF8.GetBytes(taxCoreUrl), false));
        cardRequest.CertificateExtensions.Add(new X509Extension("1.3.6.1.4.1.49952.5.8.6", Encoding.UTF8.GetBytes(state.Tin), false));
        // the key identifier picks this card's root among the roots of other cards with the same name
        cardRequest.CertificateExtensions.Add(X509AuthorityKeyIdentifierExtension.CreateFromCertificate(root, true, false));
        // where the root's revocation list is served (by the TaxCore stand-in), so that the chain validates
        cardRequest.CertificateExtensions.Add(CertificateRevocationListBuilder.BuildCrlDistributionPointExtension(new[] { taxCoreUrl.TrimEnd('/') + "/crl/root.crl" }));
        using var issued = cardRequest.Create(root, DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(5), RandomNumberGenerator.GetBytes(8));
        using var withKey = issued.CopyWithPrivateKey(cardKey);

        using var taxCoreKey = RSA.Create(2048);
        File.WriteAllBytes(Path.Combine(folder, "root.cer"), root.Export(X509ContentType.Cert));
        File.WriteAllText(Path.Combine(folder, "root.pem"), rootKey.ExportPkcs8PrivateKeyPem());
        // A real secure element keeps its private key inside the chip, but this card writes the
        // key, marked exportable, to card.pfx and reloads it from there on every start.
        File.WriteAllBytes(Path.Combine(folder, "card.pfx"), withKey.Export(X509ContentType.Pkcs12));
        File.WriteAllText(Path.Combine(folder, "taxcore.pem"), taxCoreKey.ExportPkcs8PrivateKeyPem());
        File.WriteAllText(Path.Combine(folder, "card.json"), JsonSerializer.Serialize(state));
    }

    // the tax authority's root, as taxpayers install it, so that ESDC can build the card certificate's chain
    private static void InstallRoot(X509Certificate2 root)
    {
        using var store = new X509Store(StoreName.Root, StoreLocation.CurrentUser);
        store.Open(OpenFlags.ReadWrite);
        if (store.Certificates.Find(X509FindType.FindByThumbprint, root.Thumbprint, false).Count == 0)
            store.Add(root);
    }

    public byte[]? Control(byte code)
    {
        switch (code)
        {
            case 0:   // power off
            case 2:   // reset
                pinVerified = false;
                return null;
            case 4:
                return Atr;
            default:
                return null;
        }
    }

    public byte[] Process(byte[] apdu)
    {
        byte[] data = CommandData(apdu);
        bool withCrc = apdu[2] == 0x01 && apdu[3] == 0x02;
        (byte[] body, ushort sw) = (apdu[0], apdu[1]) switch
        {
            (0x00, 0xA4) => (Array.Empty<byte>(), data.AsSpan().SequenceEqual(Aid) ? Ok : (ushort)0x6A82),
            (0x88, 0x09) => (Version, Ok),
            (0x88, 0x11) => VerifyPin(data),
            (0x88, 0x16) => (new[] { (byte)state.PinTries }, Ok),
            (0x88, 0x04) => (certificate.RawData, Ok),
            (0x88, 0x07) => (ExportTaxCorePublicKey(), Ok),
            (0x88, 0x14) => (Concat(Number(state.Sale, 7), Number(state.Limit, 7)), Ok),
            (0x88, 0x13) => SignInvoice(data),
            (0x88, 0x15) => state.LastInvoice == null ? (Array.Empty<byte>(), (ushort)0x6A88) : (Convert.FromBase64String(state.LastInvoice), Ok),
            (0x88, 0x21) => StartAudit(),
            (0x88, 0x12) => (InternalData(), Ok),
            (0x88, 0x20) => WithoutCrc(data, withCrc, EndAudit),
            (0x88, 0x40) => WithoutCrc(data, withCrc, payload => (Array.Empty<byte>(), SignedByTaxCore(payload, out _) ? Ok : (ushort)0x6F00)),
            _ => (Array.Empty<byte>(), (ushort)0x6D00)
        };
        File.WriteAllText(Path.Combine(folder, "card.json"), JsonSerializer.Serialize(state));
        return Concat(body, new[] { (byte)(sw >> 8), (byte)sw });
    }

    // the data of a short (Lc 1 byte) or extended (00, Lc 2 bytes) command; none for a header with only Le
    private static byte[] CommandData(byte[] apdu)
    {
        if (apdu.Length <= 5)
            return Array.Empty<byte>();
        if (apdu[4] != 0)
            return apdu.AsSpan(5, apdu[4]).ToArray();
        if (apdu.Length <= 7)
            return Array.Empty<byte>();
        return apdu.AsSpan(7, (apdu[5] << 8) | apdu[6]).ToArray();
    }

    private (byte[], ushort) VerifyPin(byte[] pin)
    {
        if (state.PinTries == 0)
            return (Array.Empty<byte>(), 0x6310);
        if (pin.AsSpan().SequenceEqual(Encoding.ASCII.GetBytes(state.Pin)))
        {
            state.PinTries = 5;
            pinVerified = true;
            return (Array.Empty<byte>(), Ok);
        }
        pinVerified = false;
        state.PinTries--;
        return (Array.Empty<byte>(), state.PinTries == 0 ? (ushort)0x6310 : (ushort)(0x63C0 | state.PinTries));
    }

    private byte[] ExportTaxCorePublicKey()
    {
        var parameters = taxCorePublicKey.ExportParameters(false);
        return Concat(parameters.Modulus!, Number(FromBigEndian(parameters.Exponent!), 3));
    }

    // date 8 | TIN 20 | buyer 20 | invoice type 1 | transaction type 1 | amount 7 | n 1 | n x (category 1, amount 7)
    private (byte[], ushort) SignInvoice(byte[] data)
    {
        if (!pinVerified)
            return (Array.Empty<byte>(), 0x6301);
        if (data.Length < 58 || data.Length != 58 + 8 * data[57])
            return (Array.Empty<byte>(), 0x6700);
        long amount = FromBigEndian(data[50..57]);
        if (state.Sale + amount > state.Limit)
            return (Array.Empty<byte>(), 0x6305);
        state.Sale += amount;
        state.TotalCounter++;
        int transactionTypeCounter = data[49] == 0 ? ++state.SaleCounter : ++state.RefundCounter;
        byte[] signed = Concat(data[..57], Number(transactionTypeCounter, 4), Number(state.TotalCounter, 4), InternalData());
        byte[] invoice = Concat(signed, cardKey.SignData(signed, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1));
        state.LastInvoice = Convert.ToBase64String(invoice);
        return (invoice, Ok);
    }

    // counters and amounts, readable by TaxCore only
    private byte[] InternalData()
    {
        byte[] plain = Concat(Encoding.ASCII.GetBytes(state.Uid), Number(state.TotalCounter, 4), Number(state.SaleCounter, 4),
            Number(state.RefundCounter, 4), Number(state.Sale, 7), Number(state.Limit, 7));
        return taxCorePublicKey.Encrypt(plain, RSAEncryptionPadding.Pkcs1);
    }

    // nonce 16 | UID 8 | sale 7 | limit 7: TaxCore answers with it signed (command 5, proof of audit)
    private (byte[], ushort) StartAudit()
    {
        byte[] request = Concat(RandomNumberGenerator.GetBytes(16), Encoding.ASCII.GetBytes(state.Uid), Number(state.Sale, 7), Number(state.Limit, 7));
        state.AuditRequest = Convert.ToBase64String(request);
        return (request, Ok);
    }

    private (byte[], ushort) EndAudit(byte[] proof)
    {
        if (state.AuditRequest == null)
            return (Array.Empty<byte>(), 0x6306);
        if (!SignedByTaxCore(proof, out byte[] request) || Convert.ToBase64String(request) != state.AuditRequest)
            return (Array.Empty<byte>(), 0x6F00);
        state.Sale = 0;
        state.AuditRequest = null;
        return (Array.Empty<byte>(), Ok);
    }

    // content | RSA SHA-256 signature (256 bytes) by TaxCore's private key
    private bool SignedByTaxCore(byte[] signedContent, out byte[] content)
    {
        content = signedContent.Length > 256 ? signedContent[..^256] : Array.Empty<byte>();
        return signedContent.Length > 256 &&
            taxCorePublicKey.VerifyData(content, signedContent[^256..], HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
    }

    // with P1 01 / P2 02 the code appends the CRC32C of the data, little-endian
    private static (byte[], ushort) WithoutCrc(byte[] data, bool withCrc, Func<byte[], (byte[], ushort)> next)
    {
        if (!withCrc)
            return next(data);
        if (data.Length < 4 || BitConverter.ToUInt32(data, data.Length - 4) != Crc32CAlgorithm.Compute(data, 0, data.Length - 4))
            return (Array.Empty<byte>(), 0x6700);
        return next(data[..^4]);
    }

    private static byte[] Number(long value, int size)
    {
        var bytes = new byte[size];
        for (int i = size - 1; i >= 0; i--, value >>= 8)
            bytes[i] = (byte)value;
        return bytes;
    }

    private static byte[] Concat(params byte[][] parts) => parts.SelectMany(p => p).ToArray();

    private static long FromBigEndian(byte[] bytes) => bytes.Aggregate(0L, (value, b) => (value << 8) | b);
}
