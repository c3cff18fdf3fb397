/*
 * Code-behind for a WPF window that shows one of three panels (login, the main document grid, or a
 * permission-denied message) and exposes user actions as Action properties that an outside
 * controller fills in. Header actions and account details are mirrored into two header controls,
 * headerGrid and headerGrid1, so both stay in step whichever panel is showing. The enabled state
 * of the three action labels depends on two things: whether any document row is checked, and
 * whether any progress item is still Processing. The header checkbox, Refresh, RefreshButtons and
 * the button click handler all recompute it through CheckButtonEnableState. Panel switches and
 * refreshes go through Dispatcher.Invoke, so callers on other threads wait until the UI thread has
 * applied them.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using SOLRIFENEndpoints;
using SOLRIFENEndpoints.SOLRIFEN.Login;
using SOLRIFENEndpoints.SOLRIFEN.Login.interfaces;
using SystemTray.HelperClasses;
using SystemTray.Interfaces;
using DialogResult = System.Windows.Forms.DialogResult;
using SystemTray.Enums;
using SystemTray.Properties;
using System.Windows.Threading;
using MessageBox = System.Windows.MessageBox;

namespace SystemTray
{
    /// <summary>
    /// Interaction logic for MainView.xaml
    /// </summary>
    public partial class MainView : IMainView
    {
        public enum CustomErrors
        {
            LockSyncFail = 0
        }

        public event EventHandler ShowUI;
        public string ClearString { get; private set; }
        public System.Action SyncClicked { get; set; }
        public System.Action CheckinClicked { get; set; }
        public System.Action UndoCheckoutClicked { get; set; }
        public System.Action<string> OnSuccessfulLogin { get; set; }
        /// <summary>
        /// The getter reads only headerGrid, while the setter stores the same delegate in both
        /// header controls, so both logout buttons run one handler.
        /// </summary>
        public System.Action LogoutClicked
        {
            get => headerGrid.LogoutClicked;
            set
            {
                headerGrid.LogoutClicked = value;
                headerGrid1.LogoutClicked = value;
            }
        }

        public System.Action<MenuItem> MenuItemClicked { get; set; }
        public System.Action HelpClicked { get => headerGrid.HelpClicked; set { headerGrid.HelpClicked = value; headerGrid1.HelpClicked = value; } }
        /// <summary>
        /// Unlike its neighbours, this is wired to headerGrid only; the constructor disables
        /// settings on headerGrid1.
        /// </summary>
        public System.Action SettingsClicked { get => headerGrid.SettingsClicked; set => headerGrid.SettingsClicked = value; }
        public System.Action VOClicked { get => headerGrid.VOClicked; set { headerGrid.VOClicked = value; headerGrid1.VOClicked = value; } }

        public System.Action<string> CheckinNewClicked { get; set; }
        public System.Action<SaveLocallyInfo> SaveLocallyClicked { get; set; }

        public Action<string> LinkedAcctClicked { get => headerGrid.LinkedAcctClicked; set { headerGrid.LinkedAcctClicked = value; headerGrid1.LinkedAcctClicked = value; } }

        /// <summary>
        /// The disabled and enabled text brushes are chosen by CheckButtonEnableState, and the
        /// hover and normal background brushes by SetBackgroundColor.
        /// </summary>
        private readonly System.Windows.Media.SolidColorBrush _disabledTextBrushColor = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(163, 163, 163));
        private readonly System.Windows.Media.SolidColorBrush _enabledTextBrushColor = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(255, 255, 255));
        private readonly System.Windows.Media.SolidColorBrush _backgroundHoverBrushColor = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(85, 85, 85));
        private readonly System.Windows.Media.SolidColorBrush _backgroundBrushColor = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(96, 96, 96));
        private readonly System.Windows.Media.SolidColorBrush _borderBrushColor = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(70, 70, 70));
        private readonly System.Windows.Media.SolidColorBrush _gridLinesBrushColor = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(218, 218, 218));

        /// <summary>
        /// Backing field for ProgressItemClearClickedCommand, created on first read and then
        /// reused.
        /// </summary>
        ICommand _progressItemClearClickedCommand;

        public Action<string> CheckinHandler { get; set; }
        public Action<string> OpenFileHandler { get; set; }
        public Action<string> OpenPathHandler { get; set; }
        public Action<string> RemoveProgressItemHandler { get; set; }

        /// <summary>
        /// InitializeComponent must run first, because the styling, string loading and header calls
        /// below use named elements that exist only after it.
        /// </summary>
        public MainView()
        {
            InitializeComponent();

            PerformBentoStyling();

            LoadStrings();
            headerGrid1.disableSettings();

            // The view subscribes only when the login control's DataContext implements
            // ILoginViewModel; with any other context, successful logins never reach
            // OnSuccessfulLogin.
            if (LoginControl.DataContext is ILoginViewModel loginViewModel && loginViewModel != null)
            {
                loginViewModel.LoginSuccessful += loginViewModel_LoginSuccessful;
            }
        }

        public void disableMultiUser()
        {
            headerGrid.disableMultiUser();
            headerGrid1.disableMultiUser();
        }

        public void enableMultiUser()
        {
            headerGrid.enableMultiUser();
            headerGrid1.enableMultiUser();
        }

        public void disableSettings()
        {
            headerGrid.disableSettings();
        }

        public void disableVO()
        {
            headerGrid.disableVO();
            headerGrid1.disableVO();
        }

        public void UpdateInitials(string firstName, string lastName)
        {
            headerGrid.UpdateInitials(firstName, lastName);
            headerGrid1.UpdateInitials(firstName, lastName);
        }
        public void clearLinkedAccts()
        {
            headerGrid.clearLinkedAccts();
            headerGrid1.clearLinkedAccts();
        }
        public void clearAvatar()
        {
            headerGrid.clearAvatar();
            headerGrid1.clearAvatar();
        }
        public void UpdateImage(string base64Avatar)
        {
            headerGrid.UpdateImage(base64Avatar);
            headerGrid1.UpdateImage(base64Avatar);
        }

        /// <summary>
        /// Shrinks the string one character at a time from the end until its rendered width in 12pt
        /// Segoe UI fits within width. For example, if all 11 characters of a name are too wide, it
        /// measures the first 10, then 9, and so on. An empty prefix measures zero, so the loop
        /// always stops once width is positive. A null text throws.
        /// </summary>
        public string GetSubStringForWidth(string text, double width)
        {
            // A zero or negative width could never be met, not even by the empty prefix, so it is
            // answered at once.
            if (width <= 0)
                return "";
            var length = text.Length;
            string subString;
            while (true)
            {
                subString = text.Substring(0, length);
                var formattedText = new FormattedText(subString, System.Globalization.CultureInfo.GetCultureInfo("en-us"), System.Windows.FlowDirection.LeftToRight, new Typeface("Segoe UI"), 12, Brushes.Black);
                if (formattedText.Width <= width)
                {
                    break;
                }
                length--;
            }
            return subString;
        }

        /// <summary>
        /// Adds leading spaces one at a time, re-measuring after each, until the text is at least
        /// width wide; text that already meets width comes back unchanged.
        /// </summary>
        private string getStringPadded(string text, double width)
        {
            var formattedText = new FormattedText(text, System.Globalization.CultureInfo.GetCultureInfo("en-us"), System.Windows.FlowDirection.LeftToRight, new Typeface("Segoe UI"), this.FontSize = 12, Brushes.Black);
            while (formattedText.Width < width)
            {
                text = text.Insert(0, " ");
                formattedText = new FormattedText(text, System.Globalization.CultureInfo.GetCultureInfo("en-us"), System.Windows.FlowDirection.LeftToRight, new Typeface("Segoe UI"), this.FontSize = 12, Brushes.Black);
            }
            return text;
        }

        public void UpdateCompany(string displayName, string companyDisplay)
        {
            headerGrid.UpdateCompany(displayName, companyDisplay);
            headerGrid1.UpdateCompany(displayName, companyDisplay);

        }

        /// <summary>
        /// This state, like SuccessfulLoginResponse and NoPermissionResponse, leaves exactly one of
        /// the three panels visible. Dispatcher.Invoke blocks the caller until the UI thread has
        /// applied the change.
        /// </summary>
        public void ForceLoginDisplay()
        {
            Dispatcher.Invoke(() =>
            {
                // The password box is cleared so a forced return to login never shows the previous
                // entry.
                LoginControl.ClearPasswordField();
                pnlLogin.Visibility = Visibility.Visible;
                pnlMain.Visibility = Visibility.Hidden;
                pnlNotEnabled.Visibility = Visibility.Hidden;
            });
        }

        public void SetDataContext(object dataContext)
        {
            DataContext = dataContext;
        }

        private void loginViewModel_LoginSuccessful(object sender, System.EventArgs e)
        {
            // The delegate is copied to a local, so a concurrent reset of the property cannot null
            // it between the check and the call. Only LoginEventArgs carry a UserId, so other
            // argument types are ignored.
            var callback = OnSuccessfulLogin;
            if (callback != null && e is LoginEventArgs args)
            {
                callback(args.UserId);
            }
        }

        public void SuccessfulLoginResponse()
        {
            Dispatcher.Invoke(() =>
            {
                pnlMain.Visibility = Visibility.Visible;
                pnlLogin.Visibility = Visibility.Hidden;
                pnlNotEnabled.Visibility = Visibility.Hidden;
            });
        }

        public void NoPermissionResponse()
        {
            Dispatcher.Invoke(() =>
            {
                pnlMain.Visibility = Visibility.Hidden;
                pnlLogin.Visibility = Visibility.Hidden;
                pnlNotEnabled.Visibility = Visibility.Visible;
            });
        }

        /// <summary>
        /// Sorts ascending on the third column's SortMemberPath, so the grid must have at least
        /// three columns. Every column's sort arrow is cleared first, so only that column shows
        /// one.
        /// </summary>
        public void SetInitialSort()
        {
            var col = dataGrid.Columns[2];
            dataGrid.Items.SortDescriptions.Clear();
            dataGrid.Items.SortDescriptions.Add(
                new SortDescription(col.SortMemberPath, ListSortDirection.Ascending));
            foreach (var column in dataGrid.Columns)
                column.SortDirection = null;
            col.SortDirection = ListSortDirection.Ascending;
            Refresh(); // Redraws the UI
        }

        /// <summary>
        /// Items.Refresh re-applies the sort descriptions to the current items, and the button
        /// state is then recomputed to match the check marks.
        /// </summary>
        public void Refresh()
        {
            Dispatcher.Invoke(new Action(() =>
            {
                dataGrid.Items.Refresh();
                CheckButtonEnableState();
            }));
        }

        public Dispatcher ThreadDispatcher
        {
            get { return Dispatcher; }
        }

        public void addUserLogin(string firmName, string acctName, string userID)
        {
            headerGrid.addUserLogin(firmName, acctName, userID);
            headerGrid1.addUserLogin(firmName, acctName, userID);
        }

        /// <summary>
        /// Recomputes only the label state, without re-sorting or redrawing the grid.
        /// </summary>
        public void RefreshButtons()
        {
            Dispatcher.Invoke(new Action(CheckButtonEnableState));
        }

        private bool AnyGridItemsChecked()
        {
            // Every item must be a SOLRIFENGridModel; the cast throws on any other item type.
            return dataGrid.Items.Cast<SOLRIFENGridModel>().Any(item => item.IsChecked);
        }

        /// <summary>
        /// Like AnyGridItemsChecked, this assumes every progress row is a ProgressGridModel; any
        /// other item type makes the cast throw.
        /// </summary>
        private bool AnyProgressItemsInProcess()
        {
            return progressGrid.Items.Cast<ProgressGridModel>().Any(item => item.Status == ProgressGridModel.ProgressStatus.Processing);
        }

        /// <summary>
        /// The three action labels share one state. They are enabled only when at least one row is
        /// checked and no progress item is Processing. Enabling also turns their text white and the
        /// cursor into a hand.
        /// </summary>
        private void CheckButtonEnableState()
        {
            bool gridItemsChecked = AnyGridItemsChecked();
            bool anyIsProcessing = AnyProgressItemsInProcess();

            // Example: two checked rows with one upload still Processing gives disableButtons
            // true; once that item leaves Processing, the next refresh enables the labels.
            bool disableButtons = !gridItemsChecked || anyIsProcessing;

            lblSync.IsEnabled = !(disableButtons);
            lblSyncAndClose.IsEnabled = !(disableButtons);
            lblClose.IsEnabled = !(disableButtons);

            lblSync.Foreground = (disableButtons) ? _disabledTextBrushColor : _enabledTextBrushColor;
            lblSyncAndClose.Foreground = (disableButtons) ? _disabledTextBrushColor : _enabledTextBrushColor;
            lblClose.Foreground = (disableButtons) ? _disabledTextBrushColor : _enabledTextBrushColor;

            lblSync.Cursor = (disableButtons) ? Cursors.Arrow : Cursors.Hand;
            lblSyncAndClose.Cursor = (disableButtons) ? Cursors.Arrow : Cursors.Hand;
            lblClose.Cursor = (disableButtons) ? Cursors.Arrow : Cursors.Hand;
        }

        /// <summary>
        /// Each action label gets a right-hand border only, and the grid gets two alternating row
        /// colours (AlternationCount 2) with light grid lines.
        /// </summary>
        private void PerformBentoStyling()
        {
            lblSync.BorderThickness = new Thickness(0, 0, 1, 0);
            lblSync.BorderBrush = _borderBrushColor;

            lblSyncAndClose.BorderThickness = new Thickness(0, 0, 1, 0);
            lblSyncAndClose.BorderBrush = _borderBrushColor;

            lblClose.BorderThickness = new Thickness(0, 0, 1, 0);
            lblClose.BorderBrush = _borderBrushColor;

            dataGrid.RowBackground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(248, 248, 248));
            dataGrid.AlternatingRowBackground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(255, 255, 255));
            dataGrid.AlternationCount = 2;
            dataGrid.HorizontalGridLinesBrush = _gridLinesBrushColor;
            dataGrid.VerticalGridLinesBrush = _gridLinesBrushColor;
            dataGrid.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(96, 96, 96));

            headerCheckBox.IsChecked = false;
        }

        /// <summary>
        /// Labels and column headers come from the resource file, and the window width is fixed
        /// here as well.
        /// </summary>
        private void LoadStrings()
        {
            lblDisabledTxt.Text = Properties.Resources.OpenLocallyPermissionDenied;
            lblSync.Content = Properties.Resources.SyncToSolbenor;
            lblSyncAndClose.Content = Properties.Resources.SyncAndClose;
            lblClose.Content = Properties.Resources.Close;

            typeCol.Header = Properties.Resources.TypeHeader;
            nameCol.Header = Properties.Resources.NameHeader;
            dateCol.Header = Properties.Resources.DateHeader;
            sizeCol.Header = Properties.Resources.SizeHeader;

            Width = 703;
        }

        /// <summary>
        /// Shared by the mouse enter and leave handlers of all three labels, so the hover look
        /// stays the same across them.
        /// </summary>
        private void SetBackgroundColor(Control lbl, bool hover)
        {
            lbl.Background = (hover) ? _backgroundHoverBrushColor : _backgroundBrushColor;
        }

        private void LblSync_OnMouseUp(object sender, MouseButtonEventArgs e)
        {
            SyncClicked?.Invoke();
        }

        private void LblSync_OnMouseEnter(object sender, MouseEventArgs e)
        {
            SetBackgroundColor(lblSync, true);
        }

        private void LblSync_OnMouseLeave(object sender, MouseEventArgs e)
        {
            SetBackgroundColor(lblSync, false);
        }

        /// <summary>
        /// After the callback, the header checkbox is set to unchecked, which, if it was checked,
        /// runs its Unchecked handler and clears every row's check mark.
        /// </summary>
        private void LblCheckin_OnMouseUp(object sender, MouseButtonEventArgs e)
        {
            CheckinClicked?.Invoke();
            headerCheckBox.IsChecked = false;
        }

        private void LblCheckin_OnMouseEnter(object sender, MouseEventArgs e)
        {
            SetBackgroundColor(lblSyncAndClose, true);
        }

        private void LblCheckin_OnMouseLeave(object sender, MouseEventArgs e)
        {
            SetBackgroundColor(lblSyncAndClose, false);
        }

        private void LblUndoCheckin_OnMouseUp(object sender, MouseButtonEventArgs e)
        {
            UndoCheckoutClicked?.Invoke();
            headerCheckBox.IsChecked = false;
        }

        private void LblUndoCheckin_OnMouseEnter(object sender, MouseEventArgs e)
        {
            SetBackgroundColor(lblClose, true);
        }

        private void LblUndoCheckin_OnMouseLeave(object sender, MouseEventArgs e)
        {
            SetBackgroundColor(lblClose, false);
        }

        private void documentName_OnMouseUp(object sender, MouseButtonEventArgs e)
        {
            // The row's data context must be a SOLRIFENGridModel. Only its Id is handed on, and nothing
            // happens when no handler is set.
            string id = ((SOLRIFENGridModel)((FrameworkElement)sender).DataContext).Id;
            OpenFileHandler?.Invoke(id);
        }

        private void documentPath_OnMouseUp(object sender, MouseButtonEventArgs e)
        {
            string id = ((SOLRIFENGridModel)((FrameworkElement)sender).DataContext).Id;
            OpenPathHandler?.Invoke(id);
        }

        /// <summary>
        /// Every item must be a SOLRIFENGridModel, or the foreach cast throws. Refresh then redraws
        /// the rows and re-enables the labels if any rows exist.
        /// </summary>
        private void HeaderCheckBox_OnChecked(object sender, RoutedEventArgs e)
        {
            foreach (SOLRIFENGridModel item in dataGrid.Items)
            {
                item.IsChecked = true;
            }
            Refresh();
        }

        private void HeaderCheckBox_OnUnchecked(object sender, RoutedEventArgs e)
        {
            foreach (SOLRIFENGridModel item in dataGrid.Items)
            {
                item.IsChecked = false;
            }
            Refresh();
        }

        /// <summary>
        /// Recomputes the label state after the click, so a row checkbox change is reflected
        /// without a full grid refresh.
        /// </summary>
        private void ButtonBase_OnClick(object sender, RoutedEventArgs e)
        {
            CheckButtonEnableState();
        }

        /// <summary>
        /// The command parameter is passed on with an as-cast, so a non-string parameter reaches
        /// RemoveProgressItemHandler as null. Nothing happens when no handler is set.
        /// </summary>
        public ICommand ProgressItemClearClickedCommand
        {
            get
            {
                return _progressItemClearClickedCommand ??
                       (_progressItemClearClickedCommand = new CommandHandler((id) => {RemoveProgressItemHandler?.Invoke(id as string);}, null));
            }
        }

        /// <summary>
        /// innerGrid takes whatever height is left below the menu and header. For example, a new
        /// height of 500 with a 40-high menu and a 60-high header gives 400. Math.Max keeps the
        /// result at zero when the window is shorter than both together.
        /// </summary>
        private void Grid_SizeChanged(object sender, System.Windows.SizeChangedEventArgs e)
        {
            if (e.HeightChanged)
            {
                innerGrid.Height = Math.Max(0, e.NewSize.Height - (menuGrid.ActualHeight + headerGrid.ActualHeight));
            }
        }

        /// <summary>
        /// The result depends on what ShowUI's handler leaves on screen. In WPF, IsVisible is false
        /// whenever the element or any ancestor is not shown, so if the window is not displayed by
        /// the time the handler returns, FullAccess is not reported.
        /// </summary>
        public OpenLocalAccess OpenAccess()
        {
            ShowUI?.Invoke(this, null); //Launches the UI

            // With the main panel hidden, a visible login panel means the user must sign in. Any
            // other state, including the not-enabled panel, counts as denied.
            if (!pnlMain.IsVisible)
            {
                return pnlLogin.IsVisible ? OpenLocalAccess.LoginRequired : OpenLocalAccess.AccessDenied;
            }
            return OpenLocalAccess.FullAccess;
        }

        /// <summary>
        /// Acts only on items whose Status is Error; other rows ignore the click. The row's data
        /// context must be a ProgressGridModel, or the cast throws.
        /// </summary>
        private void EventSetter_OnViewProgressItemErrorHandler(object sender, MouseButtonEventArgs e)
        {
            ProgressGridModel selectedItem = (ProgressGridModel)((FrameworkElement)sender).DataContext;

            if (ProgressGridModel.ProgressStatus.Error != selectedItem.Status)
            {
                return;
            }

            // The error text comes from ErrorMessage when present. Otherwise it uses the first
            // faulted task's exception, preferring its inner exception's message because that
            // holds the underlying cause. It stays empty when no task faulted.
            string err = "";
            if (!String.IsNullOrEmpty(selectedItem.ErrorMessage))
            {
                err = selectedItem.ErrorMessage;
            }
            else
            {
                var firstFaultedTask = selectedItem.Tasks
                                                   .FirstOrDefault(t => t.IsFaulted &&
                                                                        t.Exception != null);
                if (firstFaultedTask != null)
                {
                    err = firstFaultedTask.Exception.InnerException != null
                              ? firstFaultedTask.Exception.InnerException.Message
                              : firstFaultedTask.Exception.Message;
                }
            }


            // A lock failure is recognised by an exact match with the formatted resource text for
            // this item's Description. In that case the dialog replaces the plain error message,
            // which is then never shown.
            if (selectedItem.ErrorMessage == string.Format(Properties.Resources.LockFailureSync, selectedItem.Description))
            {
                var lockFailureId = selectedItem.Id;
                var lockFailureDialog = new LockFailureDialog(lockFailureId);
                var result = lockFailureDialog.ShowDialog();
                // Cancel does nothing. OK saves the file to the folder picked in the dialog, and
                // Yes checks it in as new under its description. Any other result falls through
                // with no action.
                switch (result)
                {
                    case DialogResult.Cancel:
                        return;

                    case DialogResult.OK:
                        SaveLocallyClicked(new SaveLocallyInfo { FileToSave = selectedItem.Description, LocationToSaveFile = lockFailureDialog.SelectedPath });
                        break;

                    case DialogResult.Yes:
                        CheckinNewClicked(selectedItem.Description);
                        break;
                }
            }
            else if (!String.IsNullOrEmpty(err))
            {
                Utils.ShowMessage(err, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Measuring with unlimited space gives the text's natural width. The tooltip is allowed
        /// only when the rendered width is smaller, meaning the text is cut off. For example, an
        /// ActualWidth of 120 against a desired width of 180 shows it. Setting Handled to true
        /// suppresses the tooltip.
        /// </summary>
        private void OnToolTipOpening(object sender, ToolTipEventArgs e)
        {
            var textElement = (TextBlock)sender;
            textElement.Measure(new System.Windows.Size(Double.PositiveInfinity, Double.PositiveInfinity));

            if (textElement.ActualWidth < textElement.DesiredSize.Width)
            {
                e.Handled = false;
            }
            else
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// The clicked element's data context must be a MenuItem; that object is passed to
        /// MenuItemClicked, if it is set.
        /// </summary>
        private void MenuItem_OnMouseUp(object sender, MouseButtonEventArgs e)
        {
            var menuItem = (MenuItem)((FrameworkElement)sender).DataContext;
            MenuItemClicked?.Invoke(menuItem);
        }
    }
}
