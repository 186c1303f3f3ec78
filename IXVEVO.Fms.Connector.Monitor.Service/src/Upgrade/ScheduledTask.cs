/*
 * Creates the upgrade's Windows scheduled task through a task service obtained from the injected
 * factory on each call. It also removes a task's leftover entries directly from the Task
 * Scheduler's registry cache. Create logs the Register result and turns any exception into false,
 * including the PlatformNotSupportedException that MonitorTaskServiceFactory raises off Windows.
 * CleanTaskScheduler reads the task's GUID from its Tree key, deletes the GUID-named subkeys under
 * four cache folders, and then deletes the Tree key itself, all through TaskSchedulerCleaner. Its
 * response carries a message only when it stops early.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using IXVEVO.Fms.Common.Diagnostic;
using Microsoft.Win32;

namespace IXVEVO.Fms.Connector.Monitor.Upgrade
{
    public class ScheduledTask : IScheduledTask
    {
        private static readonly ITracer Tracer = InstrumentationFactory.CreateTracer(typeof(ScheduledTask));
        private readonly IMonitorTaskServiceFactory itsMonitorTaskServiceFactory;
        private readonly ITaskSchedulerCleaner taskSchedulerCleaner;

        public ScheduledTask(IMonitorTaskServiceFactory monitorTaskServiceFactory, ITaskSchedulerCleaner cleaner)
        {
            this.itsMonitorTaskServiceFactory = monitorTaskServiceFactory;
            this.taskSchedulerCleaner = cleaner;
        }

        public bool Create(string taskName, string filePath, string commandLineArgument, TimeSpan delay)
        {
            bool registered = false;
            try
            {
                // A new task service is built for each call and disposed by the using block, also
                // when Register throws.
                using (IMonitorTaskService taskService = itsMonitorTaskServiceFactory.Create())
                {
                    Tracer.InfoMsg("Creating a scheduled task with name/path [{0}] for checking the IXVEVO JetAdvantage Management Connector upgrade.", null, taskName);
                    Tracer.InfoMsg("The executable responsible for updating is [{0}], with command line [{1}]", null, filePath, commandLineArgument);
                    registered = taskService.Register(taskName, filePath, commandLineArgument, delay);

                    if (registered)
                    {
                        Tracer.InfoMsg("Scheduled task created successfully");
                    }
                    else
                    {
                        Tracer.ErrorMsg("Could not create Scheduled task.");
                    }
                }
            }
            catch (COMException ce)
            {
                // This particular COMException message gets its own log line. The method still
                // returns the current value of registered, which is false unless Register already
                // succeeded.
                if (ce.Message.Contains("Cannot create a file when that file already exists."))
                {
                    Tracer.ErrorMsg("Task scheduler correupted.");
                }
            }
            catch (Exception exception)
            {
                Tracer.ErrorMsg("Exception thrown while creating the scheduled task: {0}", exception);
            }
            return registered;
        }

        public CleanTaskSchedulerResponse CleanTaskScheduler(string taskName)
        {
            // Registry paths are relative to HKEY_LOCAL_MACHINE, which TaskSchedulerCleaner opens.
            // Path.Combine joins them, so taskKeyPath is "SOFTWARE\Microsoft\Windows
            // NT\CurrentVersion\Schedule\TaskCache\Tree\IXVEVO\JAMC\".
            var taskScheduleRootKeyPath = "SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion\\Schedule\\TaskCache\\";
            var taskKeyPath = Path.Combine(taskScheduleRootKeyPath, "Tree\\IXVEVO\\JAMC\\");
            var taskSchedulerRegistryKeys = new System.Collections.Generic.List<string>()
            {
                "Plain",
                "Logon",
                "Boot",
                "Tasks"
            };

            // Result is only set on the early-exit paths, so after a complete clean it stays null.
            var response = new CleanTaskSchedulerResponse();
            if (string.IsNullOrEmpty(taskName))
            {
                response.Result = "Task name is null or empty.";
                Tracer.InfoMsg(response.Result);
                return response;
            }

            // retrieve the GUID of the scheduled task to be deleted
            string guid = "";
            // For taskName "ConnectorUpgrade" this gives
            // "...\TaskCache\Tree\IXVEVO\JAMC\ConnectorUpgrade", the key whose Id value holds the
            // task GUID.
            string registryPath = Path.Combine(taskKeyPath, taskName);
            Tracer.InfoMsg("Attempting to retrieve task id.");
            try
            {
                guid = taskSchedulerCleaner.RetrieveLocalMachineRegistryTaskGuid(registryPath);
                // The cleaner returns null when the key exists but has no Id value, and an empty
                // string when the key does not exist. The two cases get different messages, and
                // both stop before anything is deleted.
                if (!string.IsNullOrEmpty(guid))
                {
                    Tracer.InfoMsg("Task GUID: {0}", null, guid);
                }
                else if (guid == null)
                {
                    response.Result = "Failed to retrieve task GUID.";
                    Tracer.InfoMsg(response.Result);
                    return response;
                }
                else
                {
                    response.Result = "Task at " + registryPath + " does not exist.";
                    Tracer.InfoMsg("Task at {0} does not exist.", null, registryPath);
                    return response;
                }
            }
            catch (Exception exception)
            {
                Tracer.InfoMsg("Failed to retrieve task GUID.", exception);
                response.Result = "Failed to retrieve task GUID." + exception.Message;
                return response;
            }

            // delete the complete task with the GUID as part of the name in the registry
            Tracer.InfoMsg("Deleting Registry entries for task.");
            try
            {
                string itemPath;
                // Each cache folder, such as "...\TaskCache\Plain", may hold a subkey named by the
                // GUID. The cleaner skips folders or subkeys that are missing, so a partial
                // earlier clean does not fail here.
                foreach (string item in taskSchedulerRegistryKeys)
                {
                    itemPath = taskScheduleRootKeyPath + item;
                    Tracer.InfoMsg("Attempting to delete key at: {0}\\{1}", null, itemPath, guid);
                    this.taskSchedulerCleaner.DeleteLocalMachineRegistryTask(itemPath, guid);
                }

                Tracer.InfoMsg("Attempting to delete key at: {0}\\{1}", null, taskKeyPath, taskName);
                // The Tree key is deleted last, so if a cache deletion throws, the Tree key and
                // its Id remain and a later call can still find the GUID.
                this.taskSchedulerCleaner.DeleteLocalMachineRegistryTask(taskKeyPath, taskName);
            }
            catch (Exception exception)
            {
                Tracer.InfoMsg("Failed to delete ConnectorUpgrade keys from registry.", exception);
                response.Result = "Failed to delete ConnectorUpgrade keys from registry." + exception.Message;
                return response;
            }

            return response;
        }
    }

    public class CleanTaskSchedulerResponse
    {
        public string Result { get; set; }
    }

    public class TaskSchedulerCleaner : ITaskSchedulerCleaner
    {
        public string RetrieveLocalMachineRegistryTaskGuid(string path)
        {
            // Picks the 64-bit registry view on a 64-bit OS, so a 32-bit process reads the same
            // keys as a 64-bit one instead of redirected ones.
            using (RegistryKey machineKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, Environment.Is64BitOperatingSystem ? RegistryView.Registry64 : RegistryView.Registry32))
            {
                using (RegistryKey key = machineKey.OpenSubKey(path, false))
                {
                    if (key != null)
                    {
                        // A missing Id value gives null. An Id value that is not a string makes
                        // the cast throw, and CleanTaskScheduler catches that and reports it.
                        return (string)key.GetValue("Id");
                    }
                    return string.Empty;
                }
            }
        }

        public void DeleteLocalMachineRegistryTask(string path, string taskName)
        {
            using (RegistryKey machineKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, Environment.Is64BitOperatingSystem ? RegistryView.Registry64 : RegistryView.Registry32))
            {
                using (RegistryKey key = machineKey.OpenSubKey(path, true))
                {
                    if (key != null)
                    {
                        // The subkey name must match exactly, case included; otherwise nothing is
                        // deleted and no error is raised.
                        if (new System.Collections.Generic.List<string>(key.GetSubKeyNames()).Contains(taskName))
                        {
                            key.DeleteSubKeyTree(taskName);
                        }
                    }
                }
            }
        }
    }
}
