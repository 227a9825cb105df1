/*
 * Lazily created process-wide singleton holding one flag that marks whether invoices count as
 * sent; the flag can be changed through the property setter or through the two Mark methods.
 */
using System.Security.Cryptography.X509Certificates;

namespace ESDC
{
    public class InvoiceManager
    {
        private static InvoiceManager? instance;
        public static InvoiceManager Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new InvoiceManager();
                }
                return instance;
            }
        }

        /// <summary>
        /// Starts as true, so until MarkNoInvoicesSent or the setter runs, invoices read as sent.
        /// </summary>
        private bool invoicesSent = true;

        public bool InvoicesSent
        {
            get { return invoicesSent; }
            set {invoicesSent = value;}
        }

        private InvoiceManager()
        {
        }

        public void MarkInvoicesSent()
        {
            invoicesSent = true;
        }

        public void MarkNoInvoicesSent()
        {
            invoicesSent = false;
        }
    }
}
