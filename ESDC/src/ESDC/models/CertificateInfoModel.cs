/*
 * Certificate details: the subject fields (C, CN, L, O, OU, S, SERIALNUMBER, STREET) plus expiry
 * date, API URL and VAT, all kept as strings.
 */
using System.Net.Http;
using System.Net.Http.Headers;

namespace ESDC.models
{
    public class CertificateInfoModel
    {
        public string C { get; set; }

        public string CN { get; set; }

        public string expDate { get; set; }

        public string L { get; set; }

        public string O { get; set; }

        public string OU { get; set; }

        public string S { get; set; }

        public string SERIALNUMBER { get; set; }

        public string STREET { get; set; }

        public string TaxCoreApiUrl { get; set; }

        public string vat { get; set; }
    }

}
