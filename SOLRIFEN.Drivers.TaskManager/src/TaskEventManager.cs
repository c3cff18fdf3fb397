/*
 * Maps TaskEvents values to static events so workers can notify subscribers without references to
 * them. PublishEvent picks the matching event, logs its name and calls its handlers synchronously
 * on the caller's thread. It does nothing if no event matches or nobody is subscribed.
 */
using SOLRIFEN.Drivers.TaskManager.Properties;
using SOLRIFENEndpoints;
using System;

namespace SOLRIFEN.Drivers.TaskManager
{
    public static class TaskEventManager
    {
        public enum TaskEvents
        {
            EditDocumentEvent,
            ShowNotificationEvent,
            UpdateNowEvent,
            DisplayLoginEvent,
            AddMigrationEvent
        }

        public static event EventHandler<TaskEventArgs> EditDocument;
        public static event EventHandler<TaskEventArgs> ShowNotification;
        public static event EventHandler<TaskEventArgs> UpdateNow;
        public static event EventHandler<TaskEventArgs> AddMigration;

        public static void PublishEvent(TaskEvents evt, object sender, TaskEventArgs e)
        {
            // Copying the event into a local means the null check and the call below use the same
            // handler list.
            EventHandler<TaskEventArgs> theEvent = null;
            var eventName = string.Empty;
            // DisplayLoginEvent has no case here, so publishing it never reaches a handler.
            switch (evt)
            {
                case TaskEvents.EditDocumentEvent:
                    eventName = "EditDocumentEvent";
                    theEvent = EditDocument;
                    break;
                case TaskEvents.ShowNotificationEvent:
                    eventName = "ShowNotificationEvent";
                    theEvent = ShowNotification;
                    break;
                case TaskEvents.UpdateNowEvent:
                    eventName = "UpdateNowEvent";
                    theEvent = UpdateNow;
                    break;
                case TaskEvents.AddMigrationEvent:
                    eventName = "AddMigrationEvent";
                    theEvent = AddMigration;
                    break;
            }

            // Returns without logging when the event has no subscribers.
            if (theEvent == null)
            {
                return;
            }

            Log.Instance.WriteWithMethodName($"Publishing event: {eventName}");
            // Exceptions from handlers propagate to the publisher.
            theEvent(sender, e);
        }
    }

    public class TaskEventArgs : System.EventArgs
    {
        public object Data { get; set; }
    }
}
