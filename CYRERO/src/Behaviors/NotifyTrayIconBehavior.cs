/*
 * Keeps a WPF window alive in the system tray: closing the window hides it, minimizing it removes
 * its taskbar button, and a Windows Forms tray icon offers a context menu that reopens it and the
 * other app windows. Attaching subscribes to the window's Loaded, Closing and StateChanged events,
 * and Loaded builds the real tray icon and menu. Each menu item first checks the open windows by a
 * numeric page id and creates a new window only when no visible window of that type exists. The
 * Exit item calls a local service, waits, then disposes the icon and shuts the application down.
 */
using Microsoft.Win32;
using Microsoft.Xaml.Behaviors;
using System;
using System.Drawing;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Forms;

namespace CYRERO.Behaviors
{
	public class NotifyTrayIconBehavior: Microsoft.Xaml.Behaviors.Behavior<Window>
	{
		/// <summary>
		/// The constructor sets a hidden placeholder so the field is not null before the window
		/// loads; InitializeNotifyIcon replaces it.
		/// </summary>
		private System.Windows.Forms.NotifyIcon notifyTrayIcon;

		public NotifyTrayIconBehavior() { 
			notifyTrayIcon = new System.Windows.Forms.NotifyIcon();
			notifyTrayIcon.Icon = System.Drawing.SystemIcons.Information;
			notifyTrayIcon.Visible = false;
		}

		/// <summary>
		/// Returns only whether a visible window matches pageId; each menu handler opens a new
		/// window when this returns false.
		/// </summary>
		public bool ShowTrayNotificationIfOpen(int pageId)
		{
			if (IsWindowOpen(pageId))
			{
				return true;
			}

			return false;
		}
		/// <param name="pageId"> 1 - Reporting; 2 - Status; 3 - Local Reading 4 - Main Window </param>
		private bool IsWindowOpen(int pageId)
        {
            // Maps ids to window types: 1 Reporting, 2 Status, 3 LocalReading, 4 MainWindow and 5
            // AllInvoices; any other id falls through to false. For example, id 2 with only a
            // hidden Status window returns false, so the caller creates a second Status.
            foreach (Window w in System.Windows.Application.Current.Windows)
            {
                if (w is Reporting && w.IsVisible && pageId == 1)
                {
                    return true;
                }
                else if (w is Status && w.IsVisible && pageId == 2)
                {
                    return true;
                }
                else if (w is LocalReading && w.IsVisible && pageId == 3)
                {
                    return true;
                }
                else if (w is MainWindow && w.IsVisible && pageId == 4)
                {
                    return true;
                }
                else if (w is AllInvoices && w.IsVisible && pageId == 5)
                {
                    return true;
                }
            }

            return false;
        }

        protected override void OnAttached()
		{
			base.OnAttached();
			this.AssociatedObject.Loaded += AssociatedObject_Loaded;
			this.AssociatedObject.Closing += AssociatedObject_Closing;
			this.AssociatedObject.StateChanged += AssociatedObject_StateChanged;
		}

		/// <summary>
		/// Removes the same three handlers, so a detached window no longer hides on close.
		/// </summary>
		protected override void OnDetaching()
		{
			base.OnDetaching();
			this.AssociatedObject.Loaded -= AssociatedObject_Loaded;
			this.AssociatedObject.Closing -= AssociatedObject_Closing;
			this.AssociatedObject.StateChanged -= AssociatedObject_StateChanged;
		}

		private void AssociatedObject_Loaded(object sender, RoutedEventArgs e)
		{
			InitializeNotifyIcon();
		}
		
		private void AssociatedObject_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// instead of application close just move it to the tray
			e.Cancel = true;
			// The window is hidden rather than closed, so closing it does not end the application;
			// the tray menu's Exit does.
			this.AssociatedObject.Hide();
		}

		private void AssociatedObject_StateChanged(object sender, EventArgs e)
		{
			// A minimized window drops its taskbar button, which leaves the tray icon as the way
			// back; any other state brings the button back.
			if(this.AssociatedObject.WindowState == WindowState.Minimized)
			{
				this.AssociatedObject.ShowInTaskbar = false;
			}
			else
			{
				this.AssociatedObject.ShowInTaskbar = true;
			}
		}

		private void InitializeNotifyIcon()
		{
			// Disposes the constructor's placeholder, or an earlier icon if Loaded runs again, so
			// only one icon stays in the tray.
			notifyTrayIcon?.Dispose();
			notifyTrayIcon = new System.Windows.Forms.NotifyIcon
			{
				Icon = GetIconFromImageSource(new Uri("pack://application:,,,/DALREVO LPFR;component/TrayIcon.ico")),
				Visible = true,
				ContextMenuStrip = new System.Windows.Forms.ContextMenuStrip()
			};

			var contextMenu = new System.Windows.Forms.ContextMenuStrip();
			var exitMenuItem = new System.Windows.Forms.ToolStripMenuItem { Text = "Izlaz" };
			var statusMenuItem = new System.Windows.Forms.ToolStripMenuItem { Text = "Status" };
			var reportingMenuItem = new System.Windows.Forms.ToolStripMenuItem { Text = "Izveštaji" };
			var localReading = new System.Windows.Forms.ToolStripMenuItem { Text = "Lokalno iščitavanje" };
			var mainWindow = new System.Windows.Forms.ToolStripMenuItem { Text = "RETAIL STORES SOFTWARE" };
			var allInvoices = new System.Windows.Forms.ToolStripMenuItem { Text = "Računi" };
			mainWindow.Click += MainWindow_Click;
			statusMenuItem.Click += OpenMenuItem_Click;
			exitMenuItem.Click += ExitMenuItem_Click;
			reportingMenuItem.Click += reportingMenu_Click;
			localReading.Click += localReading_Click;
			allInvoices.Click += allInvoices_Click;

			// Insertion order sets the menu order, with Exit last.
			contextMenu.Items.Add(mainWindow);
			contextMenu.Items.Add(allInvoices);
			contextMenu.Items.Add(statusMenuItem);
			contextMenu.Items.Add(reportingMenuItem);
			contextMenu.Items.Add(localReading);
			contextMenu.Items.Add(exitMenuItem);

			// Frees the empty strip from the initializer before the filled one replaces it.
			notifyTrayIcon.ContextMenuStrip.Dispose();
			notifyTrayIcon.ContextMenuStrip = contextMenu;
		}

		private async void ExitMenuItem_Click(object sender, EventArgs e)
		{
			try
			{
				var handler = new HttpClientHandler
				{
					// disable ssl - it uses self-signed certificate
					ServerCertificateCustomValidationCallback = (message, cert, chain, errors) => true
				};

				using (HttpClient client = new HttpClient(handler))
				{
					// Asks the service to reset the reader driver before quitting; the response is
					// not inspected.
					await client.GetAsync(Configuration.CYRERO_IP+"/api/ImportCommandsFile/ResetCartReaderDriver");
				}

			}
			catch (Exception)
			{
				// the service does not answer: the program quits all the same
			}
			finally
			{
				// Runs whether the request succeeded or threw, so shutdown comes at least three
				// seconds after the click.
				await Task.Delay(3000);
			}
				notifyTrayIcon?.Dispose();
			System.Windows.Application.Current.Shutdown();
		}

		private void reportingMenu_Click(object sender, EventArgs e)
		{
			if (!ShowTrayNotificationIfOpen(1))
			{
                Reporting reporting = new Reporting();
				reporting.Show();
			}
		}

		private void localReading_Click(object sender, EventArgs e)
		{
			if (!ShowTrayNotificationIfOpen(3))
			{
				LocalReading _localReading = new LocalReading();
				_localReading.Show();
			}
		}
		private void allInvoices_Click(object sender, EventArgs e)
		{
			if (!ShowTrayNotificationIfOpen(5))
			{
				AllInvoices _allInvoices = new AllInvoices();
				_allInvoices.Show();
			}
		}
		private void MainWindow_Click(object sender, EventArgs e)
		{
			if (!ShowTrayNotificationIfOpen(4))
			{
				MainWindow _mainWindow = new MainWindow();
				_mainWindow.Show();
			}
            else
            {
				// A visible MainWindow exists, so the application's main window is restored from
				// minimized and brought to the front; if that window is not a MainWindow, nothing
				// happens.
				var mainWindow = System.Windows.Application.Current.MainWindow as MainWindow;
				if (mainWindow != null)
				{
					mainWindow.WindowState = WindowState.Normal;
					mainWindow.Activate();
				}
			}
		}
		private void OpenMenuItem_Click(object sender, EventArgs e)
		{
			if (!ShowTrayNotificationIfOpen(2))
			{
				Status _status = new Status();
				_status.Show();
			}
		}

		private void ShowNotificationInTray(string title, string message)
        {
			
				// Shows the balloon for 2000 ms with the info icon.
				notifyTrayIcon.ShowBalloonTip(2000, title, message, ToolTipIcon.Info);
			
        }

		private System.Drawing.Icon GetIconFromImageSource(Uri uri)
		{
			// GetResourceStream can yield null for a missing resource; the null-conditional access
			// avoids a throw, and the method returns null instead of an icon.
			using (System.IO.Stream stm = System.Windows.Application.GetResourceStream(uri)?.Stream)
			{
				return stm != null ? new System.Drawing.Icon(stm) : null;
			}
		}
	}
}
