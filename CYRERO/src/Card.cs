/*
 * Holds one card record as a plain property bag with no logic: an Id, three issuer fields,
 * nullable NotBefor and NotAfter dates that may stay unset, a serial number, several short-named
 * string fields, a Thumbprint, a Version and an IsActivated flag.
 */
using System;

namespace CYRERO
{
    public class Card
    {
        public int Id { get; set; }
        public string IssuerCN { get; set; }
        public string IssuerO { get; set; }
        public string IssuerC { get; set; }
        public DateTime? NotBefor { get; set; }
        public DateTime? NotAfter { get; set; }
        public string SerialNumber { get; set; }
        public string JID { get; set; }
        public string CN { get; set; }
        public string OU { get; set; }
        public string O { get; set; }
        public string STREET { get; set; }
        public string L { get; set; }
        public string S { get; set; }
        public string C { get; set; }
        public string Thumbprint { get; set; }
        public string Version { get; set; }
        public bool IsActivated { get; set; }
    }
}
