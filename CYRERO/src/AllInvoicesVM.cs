/*
 * Fetches the invoices signed between two dates from the service and exposes them for binding. The
 * constructor starts Load and returns at once, so Invoices stays empty until the response arrives
 * and is then replaced as a whole. Each audit package's readableInvoice JSON becomes one Invoice.
 */
using ESDC;
using ESDC.TaxCoreApi.models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net.Http;

namespace CYRERO
{
    /// <summary>
    /// The invoices signed in a period: the service's audit packages, each readable invoice read as an Invoice.
    /// </summary>
    public class AllInvoicesVM : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public List<Invoice> Invoices { get; private set; } = new List<Invoice>();

        public AllInvoicesVM(DateTime from, DateTime to)
        {
            // Load runs without being awaited, so code that reads Invoices right after
            // construction sees the empty list.
            Load(from, to);
        }

        private async void Load(DateTime from, DateTime to)
        {
            try
            {
                using var client = new HttpClient();
                string json = await client.GetStringAsync($"{Configuration.CYRERO_IP}/api/ImportCommandsFile/getAllInvoices?from={from:yyyy-MM-dd}&to={to:yyyy-MM-dd}");
                Invoices = JsonConvert.DeserializeObject<List<AuditDbPackages>>(json)
                    .Select(package => JsonConvert.DeserializeObject<Invoice>(package.readableInvoice))
                    .ToList();
                // The list is replaced rather than changed, so this notification is what makes
                // bindings read the new list.
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Invoices)));
            }
            catch (Exception ex)
            {
                // On any failure Invoices keeps its empty list, and a notice shows for 7000 ms.
                new Message("RAČUNI", "Računi nisu dostupni: " + ex.Message, "Error", 7000);
            }
        }
    }
}
