using System;
using System.Collections.Generic;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// Remote commands gathered to run together, in the order they were added.
    /// </summary>
    public class RemoteCommandBatchContext
    {
        private readonly List<Action> commands = new List<Action>();

        public int Count => this.commands.Count;

        public void Add(Action command)
        {
            this.commands.Add(command);
        }

        /// <summary>
        /// Runs every command, then empties the batch.
        /// </summary>
        public void ExecuteAll()
        {
            var toRun = this.commands.ToArray();
            this.commands.Clear();
            foreach (var command in toRun)
            {
                command();
            }
        }
    }
}
