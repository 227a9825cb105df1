using System;
using System.Windows;
using System.Windows.Threading;

namespace CYRERO
{
    /// <summary>
    /// A notice for the operator: it shows its title and text and closes itself after the given milliseconds.
    /// </summary>
    public partial class Message : Window
    {
        /// <summary>
        /// Show is called here, so constructing a Message is enough to display it. Callers keep no
        /// reference.
        /// </summary>
        public Message(string title, string text, string type, int ms)
        {
            InitializeComponent();
            Title = title;
            lblType.Content = type;
            txtText.Text = text;
            // The timer stops on its first tick, so the window closes exactly once after ms; 7000
            // gives seven seconds.
            var timer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(ms) };
            timer.Tick += (sender, e) =>
            {
                timer.Stop();
                Close();
            };
            Show();
            timer.Start();
        }
    }
}
