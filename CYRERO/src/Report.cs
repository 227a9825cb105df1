/*
 * Holds a report's journal text as read from the service's JSON.
 */
namespace CYRERO
{
    public class Report
    {
        public string Journal { get; set; }
    }
}
