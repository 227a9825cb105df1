/*
 * Asks the service for a report and shows its journal text in the window. Each button posts to a
 * route with no body, reads the Report JSON and puts its Journal into txtJournal. Any failure
 * shows the exception's message in the same text box instead.
 */
using Newtonsoft.Json;
using System;
using System.Net.Http;
using System.Windows;

namespace CYRERO
{
    /// <summary>
    /// Interaction logic for Reporting.xaml: presek stanja, dnevni and periodični izveštaj, shown as their journal.
    /// </summary>
    public partial class Reporting : Window
    {
        public Reporting()
        {
            InitializeComponent();
            // Both pickers start on today, so a periodic report works without picking dates first.
            datePickerFrom.SelectedDate = datePickerTo.SelectedDate = DateTime.Now;
        }

        private async void ShowReport(string route)
        {
            using var client = new HttpClient();
            try
            {
                HttpResponseMessage response = await client.PostAsync(Configuration.CYRERO_IP + "/api/ImportCommandsFile/" + route, null);
                var report = JsonConvert.DeserializeObject<Report>(await response.Content.ReadAsStringAsync());
                // A body of "null" deserializes to no report, which leaves the text box empty.
                txtJournal.Text = report?.Journal;
            }
            catch (Exception ex)
            {
                txtJournal.Text = "Izveštaj nije dostupan: " + ex.Message;
            }
        }

        /// <summary>
        /// Presek and the daily report call the same route and differ only in CloseDay.
        /// </summary>
        private void Presek_Click(object sender, RoutedEventArgs e) => ShowReport("daily?CloseDay=false");

        private void Dnevni_Click(object sender, RoutedEventArgs e) => ShowReport("daily?CloseDay=true");

        /// <summary>
        /// The dates go into the query as yyyy-MM-dd.
        /// </summary>
        private void Periodicni_Click(object sender, RoutedEventArgs e) =>
            ShowReport($"periodic?from={datePickerFrom.SelectedDate.Value:yyyy-MM-dd}&to={datePickerTo.SelectedDate.Value:yyyy-MM-dd}");
    }
}
