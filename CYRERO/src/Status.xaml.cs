/*
 * Shows the service's status when the window loads. It reads one getFullInformation JSON object
 * and fills five labels from its fields. The first failure stops the filling, and its message
 * replaces the status label.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Linq;
using System.Net.Http;
using System.Windows;

namespace CYRERO
{
    /// <summary>
    /// Interaction logic for Status.xaml: the service's getFullInformation.
    /// </summary>
    public partial class Status : Window
    {
        public Status()
        {
            InitializeComponent();
        }

        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            using var client = new HttpClient();
            try
            {
                var information = JObject.Parse(await client.GetStringAsync(Configuration.CYRERO_IP + "/api/ImportCommandsFile/getFullInformation"));
                var status = information["statusModel"];
                // The gsc codes are joined with commas, so ["0000","1300"] shows as "0000, 1300";
                // without gsc the list part is empty.
                lblStatus.Content = "Status: " + string.Join(", ", status["gsc"]?.Select(c => (string)c) ?? Enumerable.Empty<string>()) + "  JID: " + (string)status["uid"];
                lblLicense.Content = "Licenca važi do: " + ((DateTime)information["licenseInfoTime"]).ToString("dd.MM.yyyy.");
                // The service sends amounts times 10000, so a sale of 1234500 shows as 123.45 in
                // N2, with separators from the current culture.
                lblAmount.Content = $"Promet: {(double)information["statusAmount"]["sale"] / 10000:N2} / limit: {(double)information["statusAmount"]["limit"] / 10000:N2}";
                lblLastInvoice.Content = "Poslednji račun: " + (string)information["auditResult"]["invoiceNumber"];
                lblPending.Content = "Neposlati paketi: " + (int)information["pendingPackages"];
            }
            catch (Exception ex)
            {
                // Labels filled before the failing field keep their new text.
                lblStatus.Content = "Status nije dostupan: " + ex.Message;
            }
        }
    }
}
