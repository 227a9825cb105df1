/*
 * Shows invoices for a date range picked with two date pickers. The window builds an AllInvoicesVM
 * from the From and To dates and makes it the DataContext: once for today when the window opens,
 * and again on each search click. A button in an invoice row opens that invoice's verification URL
 * with the system's default handler.
 */
using Newtonsoft.Json;
using ESDC;
using CYRERO.Models;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Diagnostics; // Dodato za Process.Start

namespace CYRERO
{
    /// <summary>
    /// Interaction logic for AllInvoices.xaml
    /// </summary>
    public partial class AllInvoices : Window
    {
        public AllInvoices()
        {
            InitializeComponent();
            datePickerFrom.SelectedDate = datePickerTo.SelectedDate = DateTime.Now;
            // Both dates are today here, so the first view covers a single-day range.
            DataContext = new AllInvoicesVM(datePickerFrom.SelectedDate.Value, datePickerTo.SelectedDate.Value);
        }
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Iz sender dohvatamo Invoice(DataContext koji pripada dugmetu)
            var button = sender as FrameworkElement;
            if (button == null) return;

            // The button takes its DataContext from the row it sits in, so a row bound to an
            // Invoice hands over that invoice.
            var invoice = button.DataContext as Invoice;
            if (invoice == null) return;

            string url = invoice.Result.verificationUrl;

            // Otvaranje URL-a u podrazumevanom browseru
            try
            {
                Process.Start(new ProcessStartInfo
                {
                    FileName = url,
                    UseShellExecute = true
                });
            }
            catch (Exception ex)
            {
                MessageBox.Show("Greška pri otvaranju URL-a: " + ex.Message, "Greška", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void Pretraga_Click(object sender, RoutedEventArgs e)
        {
            if (datePickerFrom.SelectedDate == null || datePickerTo.SelectedDate == null) return;   // a date was cleared: no search
            // Replacing the DataContext with a new view model is what refreshes the bindings for
            // the new range.
            DataContext = new AllInvoicesVM(datePickerFrom.SelectedDate.Value, datePickerTo.SelectedDate.Value);
        }
    }
}
