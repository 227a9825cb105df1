/*
 * Plain data shapes for a snapshot of one machine: CPU, RAM and uptime figures, lists of disks,
 * printers and print jobs, and a creation time. The classes hold no logic; PCInfoVM nests the
 * other three through its lists.
 */
namespace TELVANOR
{
    public class PCInfoVM
    {
        /// <summary>
        /// Every figure is a nullable string, so units and formatting come from whatever fills it
        /// in.
        /// </summary>
        public string? JID { get; set; }
        public string? CPUUsage { get; set; }
        public string? CPUCores { get; set; }
        public string? CPUTemperature { get; set; }
        public string? RamInstaled { get; set; }
        public string? RamFree { get; set; }
        public string? RamUsed { get; set; }
        public string? PCRun { get; set; }
        public List<ListHDDInfoVM>? ListHDDInfoVM { get; set; }
        public List<PrinterInfoVM>? PrinterInfoVM { get; set; }
        public List<DocumentPrinterStatusVM>? DocumentPrinterStatusVM { get; set; }
        /// <summary>
        /// Unlike the other members, Created is a non-nullable DateTime and defaults to
        /// DateTime.MinValue when not set.
        /// </summary>
        public DateTime Created { get; set; }
    }
    public class ListHDDInfoVM
    {
        public string? Disk { get; set; }
        public string? Format { get; set; }
        public string? TotalSpace { get; set; }
        public string? FreeSpace { get; set; }
    }
    public class PrinterInfoVM
    {
        public string? Name { get; set; }
        public string? Status { get; set; }
        public bool IsDefault { get; set; }
        public bool IsConnected { get; set; }
    }
    public class DocumentPrinterStatusVM
    {
        public string? Document { get; set; }
        public string? Printer { get; set; }
        public string? Status { get; set; }
    }
}
