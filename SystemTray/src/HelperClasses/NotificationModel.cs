/*
 * Carries one notification's title, text, balloon icon and display time, plus a callback that is
 * given a NotificationResult naming how the notification ended.
 */
using System;
using System.Windows.Forms;

namespace SystemTray.HelperClasses
{
    public class NotificationModel
    {
        public string Title { get; set; }
        public string BodyMessage { get; set; }
        public Action<NotificationResult> ResultCallback { get; set; }
        public ToolTipIcon Icon { get; set; }
        public TimeSpan ShowTimeSpan { get; set; }
        public bool NotifyIconUpdateAvailable { get; set; }
        public enum NotificationResult
        {
            CloseClicked,
            OkClicked,
            Yes,
            No,
            TimeoutClosed,
            UserClicked
        }
    }
}
