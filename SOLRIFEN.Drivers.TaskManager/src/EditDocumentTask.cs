/*
 * A task, named per Windows user, whose input parsing only republishes the raw input as an
 * EditDocumentEvent and always reports success.
 */
using SOLRIFEN.Drivers.TaskManager;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Interop;

namespace SOLRIFEN.Drivers.TaskManager
{
    class EditDocumentTask : SOLRIFEN.Drivers.TaskManager.Task
    {
        /// <summary>
        /// The second identifier joins a fixed prefix with the current Windows user name.
        /// </summary>
        public EditDocumentTask(System.Threading.CancellationToken token) : base(token, "Edit Document", "EditDocument_" + Environment.UserName , "", "")
        {
        }

        override protected bool ParseInput(String input)
        {
            TaskEventManager.PublishEvent(TaskEventManager.TaskEvents.EditDocumentEvent, this, new TaskEventArgs { Data = input });
            return true;
        }
    }
}
