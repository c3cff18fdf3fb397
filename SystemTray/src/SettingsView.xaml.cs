/*
 * Shows a settings window that hides its data-sharing and activity-log tabs depending on Utils
 * checks. It lets the user pick a folder for the selected row of the data-locations grid, writing
 * the choice straight into that row's ShareApplication.DataPath when the folder dialog returns.
 * The window is closed through labels that act as OK and Cancel buttons, or through the Enter and
 * Escape keys. Hover handlers swap border brushes and animate the help icon, and a help click
 * opens a page whose address is built from the Language app setting. Once the native window
 * exists, its maximize and minimize boxes are removed through Win32 style bits.
 */
namespace SystemTray
{
	using System;
	using System.Diagnostics;
	using System.Runtime.InteropServices;
	using System.Windows.Controls;
	using System.Windows.Input;
	using Interfaces;
	using SOLRIFENEndpoints;
	using SOLRIFENEndpoints.Share;
	using SystemTray.HelperClasses;
	using SystemTray.Properties;

	public partial class SettingsView : System.Windows.Window, IView
	{
		#region Constructors
		public SettingsView()
		{
			this.InitializeComponent();
			this.LoadStrings();
			// Starts the grid with no rows, so the only rows it shows come from whatever data
			// context is set afterwards.
			this._dataGridDataLocations.Items.Clear();
			// A tab whose Utils check fails is collapsed, so it takes no space in the tab strip
			// and cannot be selected.
			this._datasharingTabItem.Visibility = (Utils.HasDatasharingFrp()) ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
			this._activityLogTabItem.Visibility =
				(Utils.HasPassiveTimerFrp()) ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;

			// If data sharing is not visible and our activity log is visible, navigate to the activity log tab
			if (this._datasharingTabItem.Visibility != System.Windows.Visibility.Visible)
			{
				this._activityLogTabItem.IsSelected = true;
			}
		}
		#endregion

		#region Methods
		/// <summary>
		/// Sets headers on columns 0 and 1, so the grid's markup must define at least two columns
		/// or this throws during construction.
		/// </summary>
		private void LoadStrings()
		{
			this.Title = $"{Properties.Resources.ApplicationName} {Properties.Resources.Settings}";
			this._lblDataLocations.Content = Properties.Resources.DataLocations;
			this._dataGridDataLocations.Columns[0].Header = Properties.Resources.Application;
			this._dataGridDataLocations.Columns[1].Header = Properties.Resources.DataLocation;
			this._lblModifyLocation.Content = Properties.Resources.ModifyLocation;
			this._lblOK.Content = Properties.Resources.OK;
			this._lblCancel.Content = Properties.Resources.Cancel;
			this._enableDatasharing.Content = Properties.Resources.EnableDatasharing;

			// Passive Timer Strings
			this._lblActivityLogDescription.Text = Properties.Resources.PassiveTimerDescription;
			this._enableActivityLog.Content = Properties.Resources.EnablePassiveTimer;
			this._activityLogTabItem.Header = Properties.Resources.PassiveTimerTabHeader;
			this._datasharingTabItem.Header = Properties.Resources.DataSharingTabHeader;
		}

		private void BrowseForDataLocation()
		{
			// With no row selected, this empty object is what the dialog uses, so it opens with no
			// preset path and an empty name in its description.
			var currentApp = new ShareApplication();
			System.Windows.Forms.FolderBrowserDialog dlg;

			try
			{
				if (this._dataGridDataLocations.SelectedIndex >= 0)
				{
					// If the selected item is not a ShareApplication, the cast throws, the error
					// is logged, and no dialog is shown.
					currentApp = (ShareApplication)this._dataGridDataLocations.SelectedItem;
				}
			}
			catch (Exception ex)
			{
				Log.Instance.WriteWithMethodName(
					$"Failed to cast settings current application path to a share application object - exception: {ex.Message}");
				return;
			}

			dlg = new System.Windows.Forms.FolderBrowserDialog();

			// Only a folder that still exists is preselected; otherwise the dialog opens at its
			// own default location.
			if (System.IO.Directory.Exists(currentApp.DataPath))
			{
				dlg.SelectedPath = currentApp.DataPath;
			}

			dlg.Description = string.Format(Properties.Resources.ChooseAppDataLocation, currentApp.Name);

			dlg.ShowNewFolderButton = false;

			// Any result other than Cancel writes the chosen path into the selected row object at
			// once, before the settings window itself is confirmed.
			if (dlg.ShowDialog() != System.Windows.Forms.DialogResult.Cancel)
			{
				((ShareApplication)this._dataGridDataLocations.SelectedItem).DataPath = dlg.SelectedPath;
			}
		}

		/// <summary>
		/// SelectedIndex is -1 when nothing is selected. In that case Modify is disabled and
		/// painted flat grey (192,192,192); otherwise it is enabled and painted orange with a
		/// darker orange border.
		/// </summary>
		private void _dataGridDataLocations_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (this._dataGridDataLocations.SelectedIndex >= 0)
			{
				this._lblModifyLocation.IsEnabled = true;
				this._lblModifyLocation.Background =
					new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(243, 149, 24));
				this._lblModifyLocation.BorderBrush =
					new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(220, 130, 11));
			}
			else
			{
				this._lblModifyLocation.IsEnabled = false;
				this._lblModifyLocation.Background =
					new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(192, 192, 192));
				this._lblModifyLocation.BorderBrush =
					new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(192, 192, 192));
			}
		}

		private void _dataGridDataLocations_MouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			System.Windows.DependencyObject element;

			// Double-clicks made while the right button is held do nothing.
			if (e.RightButton == MouseButtonState.Pressed)
			{
				return;
			}

			// Walks up the visual tree from the clicked element until it finds a DataGridCell or
			// runs out of parents.
			for (element = (System.Windows.DependencyObject)e.OriginalSource;
				element != null && !(element is DataGridCell);
				element = System.Windows.Media.VisualTreeHelper.GetParent(element))
			{
			}

			// Reaching null means the click landed outside any cell, such as on a header or in
			// empty space, so no folder dialog opens.
			if (element == null)
			{
				return;
			}

			this.BrowseForDataLocation();
		}

		private void lblModify_MouseUp(object sender, MouseButtonEventArgs e)
		{
			this.BrowseForDataLocation();
		}

		private void OKPressed()
		{
			// Setting DialogResult closes a window shown with ShowDialog. When a result is already
			// set, a repeated OK does nothing.
			if (!this.DialogResult.HasValue)
			{
				this.DialogResult = true;
			}
		}

		private void CancelPressed()
		{
			// Closes without setting DialogResult, so a ShowDialog caller gets false.
			this.Close();
		}

		private void lblOK_MouseUp(object sender, MouseButtonEventArgs e)
		{
			this.OKPressed();
		}

		private void lblCancel_MouseUp(object sender, MouseButtonEventArgs e)
		{
			this.CancelPressed();
		}

		private void lblOK_MouseEnter(object sender, MouseEventArgs e)
		{
			// Hovering darkens the border to (162,96,8), and leaving restores (220,130,11); Cancel
			// and Modify use the same pair of colours.
			this._lblOK.BorderBrush = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(162, 96, 8));
		}

		private void lblOK_MouseLeave(object sender, MouseEventArgs e)
		{
			this._lblOK.BorderBrush = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(220, 130, 11));
		}

		private void lblCancel_MouseEnter(object sender, MouseEventArgs e)
		{
			this._lblCancel.BorderBrush = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(162, 96, 8));
		}

		private void lblCancel_MouseLeave(object sender, MouseEventArgs e)
		{
			this._lblCancel.BorderBrush = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(220, 130, 11));
		}

		private void lblModify_MouseEnter(object sender, MouseEventArgs e)
		{
			// The hover colours apply only while enabled, so the grey border of a disabled Modify
			// label is left unchanged.
			if (this._lblModifyLocation.IsEnabled)
			{
				this._lblModifyLocation.BorderBrush =
					new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(162, 96, 8));
			}
		}

		private void lblModify_MouseLeave(object sender, MouseEventArgs e)
		{
			if (this._lblModifyLocation.IsEnabled)
			{
				this._lblModifyLocation.BorderBrush =
					new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(220, 130, 11));
			}
		}

		private void CheckIfEscKey(object sender, KeyEventArgs e)
		{
			// Acts only when the key event started on the window itself, not on a focused child;
			// the grid and label key-up handlers all route here.
			if ((e.Key == Key.Escape) && e.OriginalSource == this)
			{
				e.Handled = true;
				this.CancelPressed();
			}
		}

		private void _dataGridDataLocations_KeyUp(object sender, KeyEventArgs e)
		{
			this.CheckIfEscKey(sender, e);
		}

		private void _lblModifyLocation_KeyUp(object sender, KeyEventArgs e)
		{
			this.CheckIfEscKey(sender, e);
		}

		private void _lblOK_KeyUp(object sender, KeyEventArgs e)
		{
			this.CheckIfEscKey(sender, e);
		}

		private void _lblCancel_KeyUp(object sender, KeyEventArgs e)
		{
			this.CheckIfEscKey(sender, e);
		}

		private void settingsView_KeyDown(object sender, KeyEventArgs e)
		{
			// Key-down on the window handles Escape and Enter whichever child has focus. Escape
			// cancels and Enter confirms; in WPF, Key.Return and Key.Enter share one value.
			if (e.Key == Key.Escape)
			{
				e.Handled = true;
				this.CancelPressed();
			}
			else if ((e.Key == Key.Return) || (e.Key == Key.Enter))
			{
				e.Handled = true;
				this.OKPressed();
			}
		}

		/// <summary>
		/// These are the Win32 window-style index and the style bits for the maximize and minimize
		/// boxes.
		/// </summary>
		const int GWL_STYLE = -16;
		const int WS_MAXIMIZEBOX = 0x10000;
		const int WS_MINIMIZEBOX = 0x20000;

		[DllImport("user32.dll")]
		private static extern int GetWindowLong(IntPtr hWnd, int nIndex);

		[DllImport("user32.dll")]
		static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);

		/// <summary>
		/// SourceInitialized runs once the native handle exists but before the window is shown, so
		/// the style change is in place at first display.
		/// </summary>
		private void settingsView_SourceInitialized(object sender, EventArgs e)
		{
			IntPtr hWnd = new System.Windows.Interop.WindowInteropHelper((System.Windows.Window)sender).Handle;
			var value = GetWindowLong(hWnd, GWL_STYLE);
			// Clears only the two box bits and keeps every other style bit as it was.
			SetWindowLong(hWnd, GWL_STYLE, (value & ~WS_MAXIMIZEBOX & ~WS_MINIMIZEBOX));
		}

		#region IView Implementations

		public void SetDataContext(object dataContext)
		{
			// Replaces the binding source for the whole window, including the grid's rows.
			this.DataContext = dataContext;
		}

		#endregion

		private void _enableActivityLog_Click(object sender, System.Windows.RoutedEventArgs e)
		{
		}

		private void _passiveTimerHelp_MouseEnter(object sender, MouseEventArgs e)
		{

			// Fades the help ellipse stroke and the help label to DodgerBlue over 0.15 s.
			// MouseLeave fades both back to grey #FFAEAEAE over the same time.
			var mouseEnterColor = new System.Windows.Media.Animation.ColorAnimation(
				System.Windows.Media.Colors.DodgerBlue,
				new System.Windows.Duration(TimeSpan.FromSeconds(.15)));

			btnEllipseHelp.Stroke.BeginAnimation( System.Windows.Media.SolidColorBrush.ColorProperty, mouseEnterColor);
			lblHelp.Foreground.BeginAnimation( System.Windows.Media.SolidColorBrush.ColorProperty, mouseEnterColor);
		}

		private void _passiveTimerHelp_MouseLeave(object sender, MouseEventArgs e)
		{
			var mouseLeaveColor = new System.Windows.Media.Animation.ColorAnimation(
				(System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#FFAEAEAE"),
				new System.Windows.Duration(TimeSpan.FromSeconds(.15)));

			btnEllipseHelp.Stroke.BeginAnimation(System.Windows.Media.SolidColorBrush.ColorProperty, mouseLeaveColor);
			lblHelp.Foreground.BeginAnimation(System.Windows.Media.SolidColorBrush.ColorProperty, mouseLeaveColor);
		}

		private void _passiveTimerHelp_PreviewMouseUp(object sender, MouseButtonEventArgs e)
		{
			// Starts the browser on a worker task so that launching the process does not block the
			// UI thread. The returned Process is disposed at once, and the null check covers
			// Process.Start returning null.
			System.Threading.Tasks.Task.Factory.StartNew(() =>
			{
				Process.Start(BuildUrlForPassiveTimerHelp().AbsoluteUri)?.Dispose();
			});
		}

		private Uri BuildUrlForPassiveTimerHelp()
		{
			// Falls back to "en-us" when the Language setting is missing, which gives "us-en"
			// after the swap below.
			var localeParts = (System.Configuration.ConfigurationManager.AppSettings["Language"] ?? "en-us").ToLower().Split('-');
			// The setting is lower-cased and split on '-', then the two parts are swapped, so
			// "en-US" becomes "us-en". A value with no '-', such as "en", stays as it is.
			var helpLocale = localeParts.Length > 1 ? $"{localeParts[1]}-{localeParts[0]}" : localeParts[0];
			// The swapped locale becomes one path segment under the BASEURL route, for example
			// .../ua/help/us-en/staff/core/time-and-expense/time-monitor.htm.
			return new Uri($"{SessionManager.Route(RoutingTableTypes.BASEURL)}/ua/help/{helpLocale}/staff/core/time-and-expense/time-monitor.htm");
		}
		#endregion
	}
}
