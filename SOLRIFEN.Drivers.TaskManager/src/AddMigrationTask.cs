/*
 * Passes text input for an "Add Migration" task, whose identifier includes the current user name,
 * to AddMigration subscribers through TaskEventManager, and accepts every input.
 */
using SOLRIFENEndpoints;
using System;
using System.Threading;
using System.Threading.Tasks;
using static SOLRIFEN.Drivers.TaskManager.TaskEventManager;

namespace SOLRIFEN.Drivers.TaskManager
{
    internal class AddMigrationTask : Task
    {
        public AddMigrationTask(CancellationToken token)
            : base(token, "Add Migration", $"AddMigration_{Environment.UserName}", "", "")
        {
        }

        protected override bool ParseInput(string input)
        {
            PublishEvent(TaskEvents.AddMigrationEvent, this, new TaskEventArgs { Data = input });
            return true;
        }
    }
}
