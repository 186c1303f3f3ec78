using System;
using System.Diagnostics.CodeAnalysis;
using Microsoft.Win32.TaskScheduler;

namespace IXVEVO.Fms.Connector.Monitor.Upgrade
{
    /// <summary>
    /// Owns one TaskService for its lifetime. Dispose releases it, and a second Dispose does
    /// nothing.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class MonitorTaskService : IMonitorTaskService
    {
        private TaskService taskService;

        public MonitorTaskService()
        {
            //https:////github.com/dahall/TaskScheduler
            taskService = new TaskService();
        }

        /// <summary>
        /// Registers console application to be execute according to the specified settings
        /// </summary>
        /// <param name="taskName">name of the task, not necessarily the executable</param>
        /// <param name="filePath">location of the executable</param>
        /// <param name="commandLineArgument">arguments to pass to the executable on startup</param>
        /// <param name="delay">delay before calling the executable</param>
        public bool Register(string taskName, string filePath, string commandLineArgument, TimeSpan delay)
        {
            bool registered = false;
            // Any existing task with the same name is deleted first, so the new definition
            // replaces it rather than colliding on TaskCreation.Create.
            Task t = taskService.GetTask(taskName);
            if (t != null)
                taskService.RootFolder.DeleteTask(taskName, true);

            TaskDefinition def = NewTask(filePath, commandLineArgument, delay);
            // NewTask returns null when the definition fails validation or the scheduler only
            // supports version 1.0.
            if (def == null)
            {
                return false;
            }

            // The task runs as SYSTEM with the service-account logon type, so no password is
            // passed.
            t = taskService.RootFolder.RegisterTaskDefinition(taskName, def, TaskCreation.Create, "NT AUTHORITY\\SYSTEM", null,
                                                          TaskLogonType.ServiceAccount);
            if (t != null)
            {
                registered = true;
            }

            return registered;
        }

        public bool Delete(string taskName)
        {
            // Returns false both when the task is absent and when deletion throws.
            if (taskService.GetTask(taskName) != null)
            {
                try
                {
                    taskService.RootFolder.DeleteTask(taskName, true);
                    return true;
                }
                catch
                {
                    return false;
                }
            }
            return false;
        }

        /// <summary>
        /// Creates a task to run the executable once after the specified delay
        /// </summary>
        /// <param name="filePath">location of the executable</param>
        /// <param name="commandLineArgument">arguments to pass to the executable on startup</param>
        /// <param name="delay">delay before calling the executable</param>
        /// <returns>TaskDefinition to create the task with</returns>
        private TaskDefinition NewTask(string filePath, string commandLineArgument, TimeSpan delay)
        {
            //http://www.codeproject.com/Articles/26187/TaskScheduler-A-C-Wrapper-for-the-Windows-Task-Sch
            TaskDefinition def = taskService.NewTask();
            def.RegistrationInfo.Description = "IXVEVO JetAdvantage Management Connector Upgrade Task";
            // Don't stop the task if the computer switches to batter
            def.Settings.DisallowStartIfOnBatteries = false;
            def.Settings.StopIfGoingOnBatteries = false;

            using (TimeTrigger tt = new TimeTrigger())
            {
                // This is a one-shot trigger in local time: a delay of 30 seconds fires 30 seconds
                // after this line runs.
                tt.StartBoundary = DateTime.Now + delay;
                tt.Enabled = true;
                def.Triggers.Add(tt);
            }

            using (var action = new ExecAction())
            {
                action.Path = filePath;
                action.Arguments = commandLineArgument;
                def.Actions.Add(action);

            }

            try
            {
                // Setting Highest throws NotV1SupportedException on Task Scheduler 1.0, which
                // makes this method return null.
                def.Principal.RunLevel = TaskRunLevel.Highest; // run as administrator
                if (def.Validate())
                {
                    return def;
                }
            }
            catch (NotV1SupportedException)
            {
                def.Dispose();
                return null;
            }

            return null;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (taskService != null)
                {
                    taskService.Dispose();
                    // Nulling the field makes a second Dispose a no-op.
                    taskService = null;
                }
            }
        }
    }
}
