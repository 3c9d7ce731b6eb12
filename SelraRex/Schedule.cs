/*
 * Registers or removes a Windows Task Scheduler task that reruns the running program with the
 * inventory switches. Make_Schedule reads the Module1 settings. It registers the task only when an
 * answer was recorded, Create is true and Schedule_Inventory is set. Every other combination
 * deletes the task. Schedule_Inventory_Task builds the definition and registers it with
 * CreateOrUpdate, so calling it again replaces the existing task. Both paths use the TaskName
 * field, and that name is what ties a registration to its later deletion.
 */
using System;
using System.Text.RegularExpressions;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;
using Microsoft.Win32.TaskScheduler;

namespace SelraRex
{
    [StandardModule]
    sealed class Schedule
    {
        /// <summary>
        /// The one name used for both registering and deleting, so the two operations act on the
        /// same task.
        /// </summary>
        static string TaskName = "SOLMEREN-Inventory #1";

        public static void Make_Schedule(bool Create)
        {
            // With Create false, or with no recorded answer, control goes to the outer else and
            // the task is deleted.
            if (Module1.Schedule_Inventory_GotAnswer && Create)
            {
                Module1.Log("Updating Scheduled Task: " + TaskName);
                if (Module1.Schedule_Inventory)
                {
                    TaskCollection colTasks;
                    try
                    {
                        using (TaskService ts = new TaskService())
                        {
                            // The regex matches any task in the root folder whose name contains
                            // the text, including names with a suffix such as " #1".
                            colTasks = ts.RootFolder.GetTasks(new Regex("SOLMEREN-Inventory"));

                            if (colTasks.Count == 0)
                            {
                                // Element 0 of the command-line arguments is the path of the
                                // program now running, so the task starts this same program with
                                // these switches.
                                Schedule_Inventory_Task(Environment.GetCommandLineArgs()[0], "/SW /HW /SYSTEMAFFINITY /WSUS", 5);
                            }
                            else
                            {
                                Schedule_Inventory_Task(Environment.GetCommandLineArgs()[0], "/SW /HW /SYSTEMAFFINITY /WSUS", 5);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Any failure while listing or registering is logged here.
                        ProjectData.SetProjectError(ex);
                        // Exceptions from Schedule_Inventory_Task reach this handler too, because
                        // that method has no catch around registration.
                        Module1.Log("Scheduled Task ERROR Updating: " + TaskName + " " + ex.Message);
                        colTasks = null;
                        ProjectData.ClearProjectError();
                    }
                }
                else
                {
                    Module1.Log("Deleting Scheduled Task: " + TaskName);
                    Delete_Schedule_Task(TaskName);
                }
            }
            else
            {
                Module1.Log("Deleting Scheduled Task: " + TaskName);
                Delete_Schedule_Task(TaskName);
            }
        }

        static bool Schedule_Inventory_Task(string Action, string Params, int Wait)
        {
            bool ret = true;
            using (TaskService ts = new TaskService())
            {
                TaskDefinition td = ts.NewTask();

                // Quoting the path keeps a folder name with spaces in one program argument.
                td.Actions.Add(new ExecAction("\"" + Action + "\"", Params, null));

                // Any exception from raising the run level is discarded, so the task still
                // registers at its default run level.
                try { td.Principal.RunLevel = TaskRunLevel.Highest; }
                catch (Exception ex)
                {
                    ProjectData.SetProjectError(ex);
                    ProjectData.ClearProjectError();
                }

                td.RegistrationInfo.Description = "SOLMEREN-Inventory";
                // The task may start and keep running on battery power, can be stopped after 3
                // hours, and runs late if its start time was missed.
                td.Settings.StopIfGoingOnBatteries = false;
                td.Settings.DisallowStartIfOnBatteries = false;
                td.Settings.AllowHardTerminate = true;
                td.Settings.ExecutionTimeLimit = TimeSpan.FromHours(3);
                td.Settings.StartWhenAvailable = true;
                td.Settings.Enabled = true;

                DateTime d = System.DateTime.Today;
                // Only the hour and minute of the configured start time are used, added to today's
                // date. For example, "14:30:45" gives today at 14:30:00 local time.
                TimeSpan ts_h = TimeSpan.FromHours(Conversions.ToDate(Module1.Schedule_Inventory_StartTime).Hour);
                DateTime n = d + ts_h + TimeSpan.FromMinutes(Conversions.ToDate(Module1.Schedule_Inventory_StartTime).Minute);
                n = DateTime.SpecifyKind(n, DateTimeKind.Local);

                DailyTrigger trigger = new DailyTrigger(1);
                trigger.StartBoundary = DateAndTime.Now.AddSeconds(Wait);
                // The checked cast throws OverflowException above 32767 days. A value of 7 repeats
                // the run every seventh day.
                trigger.DaysInterval = checked((short)Module1.Schedule_Inventory_RecurDays);
                // Each run starts at a random point up to this many minutes after the start time.
                trigger.RandomDelay = TimeSpan.FromMinutes(Module1.Schedule_Inventory_Delay);
                trigger.StartBoundary = n;
                td.Triggers.Add(trigger);

                d = td.Triggers[0].StartBoundary;
                d.ToUniversalTime();

                // Runs under the SYSTEM account as a service account, so no password is passed.
                ts.RootFolder.RegisterTaskDefinition(TaskName, td
                    , TaskCreation.CreateOrUpdate, "SYSTEM", null
                    , TaskLogonType.ServiceAccount, null);
            }
            return ret;
        }

        /// <summary>
        /// Returns true when the deletion raised no exception. Any exception is logged and gives
        /// false.
        /// </summary>
        public static bool Delete_Schedule_Task(string TaskName)
        {
            bool ret = true;
            try
            {
                using (TaskService ts = new TaskService())
                {
                    ts.RootFolder.DeleteTask(TaskName, true);
                }
                Module1.Log("Scheduled Task Deleted: " + TaskName);
            }
            catch (Exception ex)
            {
                ProjectData.SetProjectError(ex);
                ret = false;
                Module1.Log("Scheduled Task ERROR Deleting: " + TaskName + " " + ex.Message);
                ProjectData.ClearProjectError();
            }
            return ret;
        }
    }
}
