using Serilog;

namespace ESDC
{
    // The service has no screen: a notice for the operator goes to the log.
    public class Message
    {
        /// <summary>
        /// Logs at Information whatever type says. ms is not used.
        /// </summary>
        public Message(string title, string text, string type, int ms)
        {
            Log.Information("+{Type} {Title}: {Text}", type, title, text);
        }
    }
}
