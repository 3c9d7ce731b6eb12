// STAND-IN for the Task Scheduler wrapper (Microsoft.Win32.TaskScheduler), which needs Windows.
// Only the members that Schedule calls. Each task is one text file in $WINDOWS_STANDIN/tasks,
// named after the task and holding the definition's values as "Name=Value" lines.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace Microsoft.Win32.TaskScheduler
{
    public enum TaskCreation { Create = 2, Update = 4, CreateOrUpdate = 6 }
    public enum TaskLogonType { None, Password, S4U, InteractiveToken, Group, ServiceAccount }
    public enum TaskRunLevel { LUA, Highest }

    public class TaskService : IDisposable
    {
        public TaskFolder RootFolder { get; } = new TaskFolder();
        public TaskDefinition NewTask() => new TaskDefinition();
        /// <summary>
        /// Does nothing in this stub, whereas the wrapper's Dispose releases its connection to the
        /// Task Scheduler service.
        /// </summary>
        public void Dispose() { }
    }

    public class TaskFolder
    {
        static string Folder()
        {
            string dir = Path.Combine(Environment.GetEnvironmentVariable("WINDOWS_STANDIN") ?? ".", "tasks");
            Directory.CreateDirectory(dir);
            return dir;
        }

        static string TaskFile(string name) => Path.Combine(Folder(), name + ".task");

        /// <summary>
        /// Yields only task names, whereas the wrapper's TaskCollection holds Task objects.
        /// </summary>
        public TaskCollection GetTasks(Regex filter)
        {
            var names = Directory.GetFiles(Folder(), "*.task").Select(Path.GetFileNameWithoutExtension);
            return new TaskCollection(names.Where(n => filter == null || filter.IsMatch(n)).ToList());
        }

        /// <summary>
        /// Returns nothing and ignores password and sddl, unlike the wrapper, which passes both to
        /// the Task Scheduler and returns the registered Task.
        /// </summary>
        public void RegisterTaskDefinition(string path, TaskDefinition definition, TaskCreation createType, string userId, string password, TaskLogonType logonType, string sddl)
        {
            if (createType == TaskCreation.Create && File.Exists(TaskFile(path)))
                throw new IOException("Cannot create a file when that file already exists. (" + path + ")");
            if (createType == TaskCreation.Update && !File.Exists(TaskFile(path)))
                throw new FileNotFoundException("The system cannot find the file specified. (" + path + ")");
            var lines = new List<string> { "Name=" + path, "UserId=" + userId, "LogonType=" + logonType };
            lines.AddRange(definition.Describe());
            File.WriteAllLines(TaskFile(path), lines);
        }

        public void DeleteTask(string name, bool exceptionOnNotExists = true)
        {
            if (File.Exists(TaskFile(name)))
                File.Delete(TaskFile(name));
            else if (exceptionOnNotExists)
                throw new FileNotFoundException("The system cannot find the file specified. (" + name + ")");
        }
    }

    public class TaskCollection : IEnumerable<string>
    {
        readonly List<string> names;
        internal TaskCollection(List<string> names) { this.names = names; }
        public int Count => names.Count;
        public IEnumerator<string> GetEnumerator() => names.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => names.GetEnumerator();
    }

    public class TaskDefinition
    {
        /// <summary>
        /// Plain lists in this stub, whereas the wrapper uses its own collection classes for
        /// actions and triggers.
        /// </summary>
        public List<Action> Actions { get; } = new List<Action>();
        public TaskPrincipal Principal { get; } = new TaskPrincipal();
        public TaskRegistrationInfo RegistrationInfo { get; } = new TaskRegistrationInfo();
        public TaskSettings Settings { get; } = new TaskSettings();
        public List<Trigger> Triggers { get; } = new List<Trigger>();

        internal IEnumerable<string> Describe()
        {
            yield return "Description=" + RegistrationInfo.Description;
            yield return "RunLevel=" + Principal.RunLevel;
            yield return "Enabled=" + Settings.Enabled;
            yield return "StartWhenAvailable=" + Settings.StartWhenAvailable;
            yield return "ExecutionTimeLimit=" + Settings.ExecutionTimeLimit;
            yield return "StopIfGoingOnBatteries=" + Settings.StopIfGoingOnBatteries;
            yield return "DisallowStartIfOnBatteries=" + Settings.DisallowStartIfOnBatteries;
            yield return "AllowHardTerminate=" + Settings.AllowHardTerminate;
            foreach (var a in Actions.OfType<ExecAction>())
                yield return "Exec=" + a.Path + " " + a.Arguments;
            foreach (var t in Triggers.OfType<DailyTrigger>())
                yield return "Daily=" + t.StartBoundary.ToString("s") + " every " + t.DaysInterval + " days, random delay " + t.RandomDelay;
        }
    }

    public class TaskPrincipal { public TaskRunLevel RunLevel { get; set; } }
    public class TaskRegistrationInfo { public string Description { get; set; } }

    public class TaskSettings
    {
        public bool StopIfGoingOnBatteries { get; set; } = true;
        public bool DisallowStartIfOnBatteries { get; set; } = true;
        public bool AllowHardTerminate { get; set; } = true;
        public TimeSpan ExecutionTimeLimit { get; set; } = TimeSpan.FromDays(3);
        public bool StartWhenAvailable { get; set; }
        public bool Enabled { get; set; } = true;
    }

    public abstract class Action { }

    public class ExecAction : Action
    {
        public ExecAction(string path, string arguments = null, string workingDirectory = null)
        {
            Path = path; Arguments = arguments; WorkingDirectory = workingDirectory;
        }
        public string Path { get; set; }
        public string Arguments { get; set; }
        public string WorkingDirectory { get; set; }
    }

    public abstract class Trigger
    {
        public DateTime StartBoundary { get; set; }
        public TimeSpan RandomDelay { get; set; }
    }

    public class DailyTrigger : Trigger
    {
        public DailyTrigger(short daysInterval = 1) { DaysInterval = daysInterval; }
        public short DaysInterval { get; set; }
    }
}
