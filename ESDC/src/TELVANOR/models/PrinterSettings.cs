/*
 * Holds one printer configuration row keyed by Id: printer, page and font names default to null,
 * margins to 0, and SizeFont, having no initializer, to 0f.
 */
using System.ComponentModel.DataAnnotations;

namespace TELVANOR.models
{

    public class PrinterSettings
    {
        [Key]
        public int Id { get; set; }

        public string? PrinterName { get; set; } = null;

        public string? PageSettings { get; set; } = null;

        public string? Font { get; set; } = null;

        public float SizeFont { get; set; }

        public int LeftMargin { get; set; } = 0;

        public int LeftMarginQRCode { get; set; } = 0;

        public int TopMargin { get; set; } = 0;

    }
}
