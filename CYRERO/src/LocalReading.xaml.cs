/*
 * Two buttons post empty requests to the local service at Configuration.CYRERO_IP, one to
 * LocalAudit and one to importCommands. Each turns the reply into text in lblResult or a warning
 * Message. Each click builds its own handler and HttpClient, which are disposed when the click
 * handler ends. Reply bodies "1500" and "1300" act as status codes for a PIN being needed and for
 * the security element being absent. An exception whose message is "1500" is handled as the PIN
 * case too.
 */
using CYRERO.Models;
using System;
using System.Net.Http;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Windows;

namespace CYRERO
{
    public partial class LocalReading : Window
    {
        public LocalReading()
        {
            InitializeComponent();
        }

        private async void Button_Click(object sender, RoutedEventArgs e)
        {
            var handler = new HttpClientHandler
            {
                ServerCertificateCustomValidationCallback = (message, cert, chain, errors) => errors == SslPolicyErrors.None || (message.RequestUri != null && message.RequestUri.IsLoopback)
            };

            using var client = new HttpClient(handler);

            try
            {
                // The POST carries no content, so the endpoint path alone picks the operation.
                HttpResponseMessage response = await client.PostAsync(Configuration.CYRERO_IP + "/api/ImportCommandsFile/LocalAudit", null);

                if (response.IsSuccessStatusCode)
                {
                    // A body of "1500" gives a PIN warning and leaves lblResult unchanged.
                    if (await response.Content.ReadAsStringAsync() == "1500")
                    {
                            new Message("BEZBEDONOSNI ELEMENT", $"Neophodan unos pina.", "Warning", 7000);
                    }

                    if (await response.Content.ReadAsStringAsync() == "1300")
                    {
                          new Message("BEZBEDONOSNI ELEMENT", $"Bezbedonosni element nije prisutan.", "Warning", 7000);
                    }

                    // Any other body is shown as it is. For example, a body of "Done" puts "Done"
                    // in lblResult, while the two codes never reach the label.
                    if (await response.Content.ReadAsStringAsync() != "1300" && await response.Content.ReadAsStringAsync() != "1500")
                              lblResult.Content = await response.Content.ReadAsStringAsync();
                }
                else
                {
                    // A non-success status replaces the result text with a failure notice.
                    lblResult.Content = $"Pokreni iščitavanje. Operacija nije izvršena!"; 
                }
            }
            catch(Exception ex)
            {
                // Only an exception message that is exactly "1500" maps to the PIN warning. Any
                // other failure, such as a refused connection, shows its message in lblResult.
                if (ex.Message == "1500")
                {
                        new Message("BEZBEDONOSNI ELEMENT", $"Neophodan unos pina.", "Warning", 7000);
                    }
                else lblResult.Content = ex.Message;
            }
        }

        private async void Button_Click_1(object sender, RoutedEventArgs e)
        {
            var handler = new HttpClientHandler
            {
                ServerCertificateCustomValidationCallback = (message, cert, chain, errors) => errors == SslPolicyErrors.None || (message.RequestUri != null && message.RequestUri.IsLoopback)
            };

            using var client = new HttpClient(handler);

            try
            {
                HttpResponseMessage response = await client.PostAsync(Configuration.CYRERO_IP + "/api/ImportCommandsFile/importCommands", null);

                if (response.IsSuccessStatusCode)
                {
                    // The same body is compared with "false" and "true" here and with the two
                    // codes below, so at most one branch sets the label. Any other body leaves
                    // lblResult as it was.
                    var boolResult = response.Content.ReadAsStringAsync();
                    if (boolResult.Result == "false")
                    {
                        lblResult.Content = $"Uvezi komande. Operacija nije izvršena!";
                    }
                    if (boolResult.Result == "true")
                    {
                        lblResult.Content = $"Uvezi komande. Operacija izvršena.";
                    }

                    // Unlike the audit handler, the codes here also write a status line to
                    // lblResult next to the warning.
                    if (await response.Content.ReadAsStringAsync() == "1500")
                    {
                        lblResult.Content = $"Uvezi komande. Neophodan unos pina.";
                        new Message("BEZBEDONOSNI ELEMENT", $"Neophodan unos pina.", "Warning", 7000);
                    }

                    if (await response.Content.ReadAsStringAsync() == "1300")
                    {
                        lblResult.Content = $"Uvezi komande. Bezbedonosni element nije prisutan.";
                        new Message("BEZBEDONOSNI ELEMENT", $"Bezbedonosni element nije prisutan.", "Warning", 7000);
                    }
                }
                else
                {
                    lblResult.Content = $"Uvezi komande. Operacija nije izvršena!";
                }
            }
            catch(Exception ex)
            {
                if (ex.Message == "1500")
                {
                    new Message("BEZBEDONOSNI ELEMENT", $"Neophodan unos pina.", "Warning", 7000);
                }
                else lblResult.Content = ex.Message;
            }
        }
    }
}
