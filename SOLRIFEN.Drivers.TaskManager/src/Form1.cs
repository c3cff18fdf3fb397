/*
 * Hosts the WPF main view in a tray-backed Windows Forms window that starts transparent and, when
 * loaded, sits at the bottom-right of the work area. A close by the user only hides the window,
 * except in virtual office, where it runs the exit prompt. A one-second timer watches the
 * cancellation token and does the real close once the controller allows it or the user forces it.
 * Notifications published through TaskEventManager show as one balloon at a time; later ones are
 * polled until the current balloon is clicked or closed. The tray menu also pauses or resumes the
 * passive time monitor and requests its inactive dialog.
 */
using System;
using System.ComponentModel;
using System.Threading;
using System.Windows;
using System.Windows.Forms;
using SOLRIFEN.Drivers.TaskManager.Properties;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using SystemTray;
using SystemTray.HelperClasses;
using Application = System.Windows.Application;
using Clipboard = System.Windows.Clipboard;
using MessageBox = System.Windows.Forms.MessageBox;

namespace SOLRIFEN.Drivers.TaskManager
{
    public partial class Form1 : Form
    {
        public MainView _view;

        /// <summary>
        /// Guards the check-and-set of CurrentNotification so two notifications raised together
        /// cannot both claim the balloon.
        /// </summary>
        private object _notificationLock = new object();
        /// <summary>
        /// Whether timer1_Tick may ask to force exit; each Exit choice sets it, and it is cleared
        /// once the user declines the force prompt.
        /// </summary>
        bool promptForExit = true;
        /// <summary>
        /// Last non-minimized state, recorded by Form1_SizeChanged and restored when the window is
        /// reopened while minimized; it starts as Normal, the enum's default.
        /// </summary>
        FormWindowState _previousWindowState;
        /// <summary>
        /// Intended visibility; Form1_Shown, the closing handler and the open handler apply it to
        /// Visible.
        /// </summary>
        bool isShown;

        /// <summary>
        /// Set only by timer1_Tick just before Close, so Form1_Closing lets that close through
        /// instead of hiding the window.
        /// </summary>
        bool allowClosing;

        [System.Runtime.InteropServices.DllImport("user32.dll")]
        private static extern IntPtr GetForegroundWindow();

        [System.Runtime.InteropServices.DllImport("user32.dll", SetLastError = true)]
        private static extern uint GetWindowThreadProcessId(IntPtr hWnd, out uint lpdwProcessId);

        [System.Runtime.InteropServices.DllImport("user32.dll", SetLastError = true)]
        private static extern bool AttachThreadInput(uint idAttach, uint idAttachTo, bool fAttach);

        [System.Runtime.InteropServices.DllImport("user32.dll", SetLastError = true)]
        private static extern bool BringWindowToTop(IntPtr hWnd);

        public void BringToTop(IntPtr h)
        {
            uint processId;
            // GetWindowThreadProcessId returns the thread id. The process id goes to processId,
            // which is not used.
            uint foregroundThreadId = GetWindowThreadProcessId(GetForegroundWindow(), out processId);
            uint targetThreadId = GetWindowThreadProcessId(h, out processId);

            // When the foreground window belongs to another thread, that thread's input is
            // attached to the target thread for the raise and then detached, so the two input
            // queues do not stay joined.
            if (foregroundThreadId != targetThreadId)
            {
                AttachThreadInput(foregroundThreadId, targetThreadId, true);
                BringWindowToTop(h);
                AttachThreadInput(foregroundThreadId, targetThreadId, false);
            }
            else
            {
                BringWindowToTop(h);
            }
        }

        MainController Controller { get; set; }

        public NotificationModel CurrentNotification { get; set; }

        CancellationToken CancelToken { get; set; }

        public Form1(CancellationToken cancelToken, MainView view, MainController mainController, bool showHidden)
        {
            _view = view;
            Controller = mainController;
            // Lets the WPF view open the window through the same path as the tray menu item.
            _view.ShowUI += (sender, args) => OpenLocalDocumentsToolStripMenuItem_Click(sender, args);
            // Notifications published anywhere reach the tray balloon through this static event.
            TaskEventManager.ShowNotification += TaskEventManagerOnShowNotification;
            CancelToken = cancelToken;
            // appIcon, elementHost1 and the menu items exist only after InitializeComponent, so
            // the lines below depend on this order.
            InitializeComponent();

            appIcon.Text = Resources.ApplicationName;
            appIcon.BalloonTipClosed += AppIconOnBalloonTipClosed;
            appIcon.BalloonTipClicked += AppIconOnBalloonTipClicked;

            // The designer leaves the host's child null; the WPF view is attached here.
            elementHost1.Child = _view;
            elementHost1.Dock = System.Windows.Forms.DockStyle.Fill;

            LoadStrings();

            // Form1_Shown turns this into the initial visibility, so a hidden start stays in the
            // tray.
            isShown = !showHidden;
        }

        private void SendNotificationResultsAndClearBallonTip(NotificationModel.NotificationResult result)
        {
            // The callback gets the result first; clearing CurrentNotification afterwards is what
            // lets a queued notification's polling timer show it.
            if (CurrentNotification != null && CurrentNotification.ResultCallback != null)
            {
                CurrentNotification.ResultCallback(result);
            }

            CurrentNotification = null;

            appIcon.BalloonTipText = String.Empty;
            appIcon.BalloonTipTitle = String.Empty;
            appIcon.BalloonTipIcon = System.Windows.Forms.ToolTipIcon.None;
        }

        /// <summary>
        /// This event handler occurs before the next notification can be shown. It does the clean up needed before showing
        /// the next queued notification.
        /// </summary>
        private void AppIconOnBalloonTipClosed(object sender, EventArgs eventArgs)
        {
            SendNotificationResultsAndClearBallonTip(NotificationModel.NotificationResult.TimeoutClosed);
        }

        private void AppIconOnBalloonTipClicked(object sender, EventArgs eventArgs)
        {
            SendNotificationResultsAndClearBallonTip(NotificationModel.NotificationResult.UserClicked);
        }

        private void TaskEventManagerOnShowNotification(object sender, TaskEventArgs taskEventArgs)
        {
            lock (_notificationLock)
            {
                // A balloon is already up, so the new one is deferred rather than replacing it.
                if (CurrentNotification != null)
                {
                    ShowNotificationLater(sender, taskEventArgs);
                }
                else
                {
                    // Event data that is not a NotificationModel is dropped without showing
                    // anything.
                    var notificationModel = taskEventArgs.Data as NotificationModel;

                    if (notificationModel != null)
                    {
                        CurrentNotification = notificationModel;
                        // Display time is the TimeSpan in whole milliseconds, e.g. 5 seconds gives
                        // 5000; Convert.ToInt32 rounds fractions and throws OverflowException past
                        // Int32.MaxValue.
                        appIcon.ShowBalloonTip(
                            Convert.ToInt32(notificationModel.ShowTimeSpan.TotalMilliseconds),
                            notificationModel.Title,
                            notificationModel.BodyMessage,
                            notificationModel.Icon);

                        // Swaps the tray icon and tooltip to the update-available variant; this
                        // file never restores them.
                        if (notificationModel.NotifyIconUpdateAvailable)
                        {
                            appIcon.Icon = Resources.updateLogo;
                            appIcon.Text = String.Format(Resources.NotifyIconUpdateAvailable,
                                Resources.ApplicationName);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Schedules the queued notification to appear periodically until the current notification finishes and the second notification
        /// has the chance to display itself.
        /// </summary>
        private void ShowNotificationLater(object sender, TaskEventArgs taskEventArgs)
        {
            // Declared before assignment so the callback can dispose its own timer.
            System.Threading.Timer timer = null;
            // Polls every 1000 ms on a thread-pool timer, first after 1000 ms, when timer is
            // already assigned. Once the balloon is free it retries through the locked handler,
            // which may defer again if another notification took the slot first; this timer is
            // disposed after that one retry either way.
            timer = new System.Threading.Timer( (state) =>
            {
                if (CurrentNotification == null)
                {
                    TaskEventManagerOnShowNotification(sender, taskEventArgs);
                    timer.Dispose();
                }

            }, null, 1000, 1000);
        }

        private void LoadStrings()
        {
            this.Text = Resources.ApplicationName;
            openLocalDocumentsMenuItem.Text = Resources.OpenLocalDocuments;
            exitToolStripMenuItem.Text = Resources.Exit;
            updateNowToolStripMenuItem.Text = Resources.UpdateNow;

            pauseTimeMonitorMenuItem.Text = Resources.PauseTimeMonitor;
            resumeTimeMonitorMenuItem.Text = Resources.ResumeTimeMonitor;
            menuItem15Min.Text = Resources.PauseTimeMonitor15Min;
            menuItem30Min.Text = Resources.PauseTimeMonitor30Min;
            menuItemEndOfHour.Text = Resources.PauseTimeMonitorEndOfHour;
            menuItem1Hour.Text = Resources.PauseTimeMonitor1Hour;
            menuItemTomorrow.Text = Resources.PauseTimeMonitorTomorrow;
            showTimeMonitorDialogMenuItem.Text = Resources.ShowInactiveDialog;
        }

        private void Form1_Load(object sender, EventArgs e)
        {
            // Places the window at the bottom-right of the work area, e.g. a right edge of 1920
            // and a width of 612 give Left 1308.
            var workArea = SystemParameters.WorkArea;
            Left = (int)workArea.Right - Width;
            Top = (int)workArea.Bottom - Height;
        }

        private void Form1_Shown(object sender, EventArgs e)
        {
            // The designer starts the form at Opacity 0; it is raised only when the window is
            // meant to be seen.
            if (isShown && Opacity < 100)
            {
                Opacity = 100;
            }

            Visible = isShown;
        }

        private void Form1_Closing(object sender, FormClosingEventArgs e)
        {
            // In virtual office a user close runs the exit prompt; the close goes ahead only if
            // the cancellation token is already cancelled once that returns, and is cancelled
            // otherwise.
            if (!allowClosing && e.CloseReason == CloseReason.UserClosing && Utils.IsVirtualOffice)
            {
                exitToolStripMenuItem.PerformClick();
                if (CancelToken.IsCancellationRequested)
                {
                    return;
                }
                e.Cancel = true;
            }
            else if (e.CloseReason == CloseReason.UserClosing && !allowClosing)
            {
                // Elsewhere a user close only hides the window to the tray; closes for other
                // reasons, or after allowClosing is set, pass through.
                isShown = false;
                Visible = false;
                e.Cancel = true;
            }
        }

        private void AppIconOnDoubleClick(object sender, EventArgs eventArgs)
        {
            OpenLocalDocumentsToolStripMenuItem_Click(sender, eventArgs);
        }

        private void OpenLocalDocumentsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Restores the last non-minimized state only when the window was visible and
            // minimized; a hidden window just becomes visible in its current state.
            if (isShown && WindowState == FormWindowState.Minimized)
            {
                WindowState = _previousWindowState;
            }

            isShown = true;
            Visible = isShown;

            if (Opacity < 100)
            {
                Opacity = 100;
            }

            // Raises the window even when another application's thread holds the foreground.
            BringToTop(Handle);
        }

        private void updateNowToolStripMenuItem_Click(object sender, EventArgs e)
        {
            TaskEventManager.PublishEvent(TaskEventManager.TaskEvents.UpdateNowEvent, this, new TaskEventArgs());
        }

        private void exitToolStripMenuItem_Click(object sender, EventArgs eventArgs)
        {
            // Answering No leaves everything running.
            if (DialogResult.No == MessageBox.Show(this,
                string.Format(Resources.ExitPrompt, Resources.ApplicationName), Resources.ApplicationName,
                MessageBoxButtons.YesNo, MessageBoxIcon.Warning))
            {
                return;
            }
            // Re-arms the force-exit prompt in timer1_Tick even if the user declined it earlier,
            // then starts cancellation.
            promptForExit = true;
            TaskManager.Instance.Cancel();
        }

        private void timer1_Tick(object sender, EventArgs e)
        {
            //to make sure the handler is not called again we stop it
            timer1.Stop();

            // After cancellation the tick closes at once when the controller allows exit;
            // otherwise, if promptForExit, it asks to force exit. && binds before ||, so the
            // prompt appears only when CanExitApplication is false.
            if (CancelToken.IsCancellationRequested)
            {
                if (Controller.CanExitApplication ||
                    promptForExit && DialogResult.Yes == MessageBox.Show(this,
                        string.Format(Resources.ForceExitPrompt, Resources.ApplicationName), Resources.ApplicationName,
                        MessageBoxButtons.YesNo, MessageBoxIcon.Warning)
                    )
                {
                    timer1.Enabled = false;
                    allowClosing = true;
                    Close();
                    return;
                }

                // Declining the force prompt silences it until Exit is chosen again; the timer
                // keeps polling each second for CanExitApplication.
                promptForExit = false;
            }
            // Restarted on every path that does not close, including ticks with no cancellation
            // requested.
            timer1.Start();
        }

        private void Form1_SizeChanged(object sender, EventArgs e)
        {
            // Minimized is never stored, so a restore returns to Normal or Maximized.
            if (WindowState != FormWindowState.Minimized)
            {
                _previousWindowState = WindowState;
            }
        }

        private void contextMenuStrip1_Opening(object sender, CancelEventArgs e)
        {
            // Update Now is enabled only for the Available value; any other result disables it.
            if (Utils.UpdateAvailable() == (int)Utils.UpdateAvailability.Available)
            {
                updateNowToolStripMenuItem.Enabled = true;
            }
            else
            {
                updateNowToolStripMenuItem.Enabled = false;
            }

            var taskManager = TaskManager.Instance;
            // Without a recorder, or with time monitoring disabled, the separator and all three
            // time-monitor items are hidden.
            if (taskManager.PassiveTimerIsRecording == null || !taskManager.PassiveTimerIsRecording.IsTimeMonitorEnabled)
            {
                toolStripSeparator2.Visible = false;
                pauseTimeMonitorMenuItem.Visible = false;
                resumeTimeMonitorMenuItem.Visible = false;
                showTimeMonitorDialogMenuItem.Visible = false;
                return;
            }

            toolStripSeparator2.Visible = true;
            // A paused monitor offers only Resume; a running one offers Pause and the dialog item.
            bool paused = taskManager.PassiveTimerIsRecording.IsPaused;
            pauseTimeMonitorMenuItem.Visible = !paused;
            resumeTimeMonitorMenuItem.Visible = paused;
            showTimeMonitorDialogMenuItem.Visible = !paused;
        }

        private void DontRecordUntil(DateTime dontRecordUntilUtc)
        {
            var taskManager = TaskManager.Instance;
            // With no recorder, nothing is set or logged.
            if (taskManager.PassiveTimerIsRecording != null)
            {
                taskManager.PassiveTimerIsRecording.DontRecordUntilUtc = dontRecordUntilUtc;
                // A future time counts as a pause; Resume passes the current time, which is not
                // later than the UtcNow read here, so it logs as resuming.
                if (dontRecordUntilUtc > DateTime.UtcNow)
                {
                    SOLRIFENEndpoints.Log.Instance.Write("Paused Passive Timer recording until " + dontRecordUntilUtc.ToLocalTime());
                }
                else
                {
                    SOLRIFENEndpoints.Log.Instance.Write("Resuming Passive Timer recording");
                }
            }
        }

        private void menuItem15Min_Click(object sender, EventArgs e)
        {
            DontRecordUntil(DateTime.UtcNow.Add(TimeSpan.FromMinutes(15)));
        }

        private void menuItem30Min_Click(object sender, EventArgs e)
        {
            DontRecordUntil(DateTime.UtcNow.Add(TimeSpan.FromMinutes(30)));
        }

        private void menuItemEndOfHour_Click(object sender, EventArgs e)
        {
            // The end of the hour comes from GetNextHour in local time and is converted to UTC.
            DontRecordUntil(PassiveTimerUI.StaticDateUtils.GetNextHour(DateTime.Now).ToUniversalTime());
        }

        private void menuItem1Hour_Click(object sender, EventArgs e)
        {
            DontRecordUntil(DateTime.UtcNow.Add(TimeSpan.FromMinutes(60)));
        }

        private void menuItemTomorrow_Click(object sender, EventArgs e)
        {
            // Local midnight at the start of the next day, e.g. at 22:30 the pause lasts 90
            // minutes; DateTimeKind.Local makes ToUniversalTime apply the local offset.
            DateTime now = DateTime.Now.AddDays(1);
            DontRecordUntil(new DateTime(now.Year, now.Month, now.Day, 0, 0, 0, DateTimeKind.Local).ToUniversalTime());
        }

        private void resumeTimeMonitorMenuItem_Click(object sender, EventArgs e)
        {
            // Setting the limit to the current time ends any pause.
            DontRecordUntil(DateTime.UtcNow);
        }

        private void showTimeMonitorDialogMenuItem_Click(object sender, EventArgs e)
        {
            var taskManager = TaskManager.Instance;
            if (taskManager.PassiveTimerIsRecording != null)
            {
                // Only sets the recorder's flag; nothing here displays the dialog.
                taskManager.PassiveTimerIsRecording.ShowIdleAlertDialog = true;
                SOLRIFENEndpoints.Log.Instance.Write("Showing Time Monitor Inactive Dialog");
            }
        }
    }
}
