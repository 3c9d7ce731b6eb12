// STAND-IN for the Windows Update Agent API (WUApiLib, COM). Only the members WUScan calls,
// answered from $WINDOWS_STANDIN/updates.txt: "[Update]" blocks (Source=ssWindowsUpdate or
// ssManagedServer, UpdateID, RevisionNumber, Title, IsInstalled=0|1, Categories[], KBArticleIDs[],
// MoreInfoUrls[], Description, Deadline, SupportUrl, LastDeploymentChangeTime) and "[History]"
// blocks (UpdateID, Date, HResult, Operation, ServerSelection).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using WindowsStandIn;

namespace WUApiLib
{
    /// <summary>
    /// Answers the Windows Update searches and history queries that WUScan makes from updates.txt,
    /// wrapping each block in a class whose properties re-parse the block's fields on every read.
    /// </summary>
    public enum ServerSelection { ssDefault = 0, ssManagedServer = 1, ssWindowsUpdate = 2, ssOthers = 3 }
    public enum UpdateOperation { uoInstallation = 1, uoUninstallation = 2 }

    public interface ICategory { string Name { get; } }
    public interface IUpdateIdentity { string UpdateID { get; } int RevisionNumber { get; } }

    public interface IUpdate
    {
        bool IsInstalled { get; }
        IList<ICategory> Categories { get; }
        IUpdateIdentity Identity { get; }
        string Title { get; }
        string Description { get; }
        object Deadline { get; }
        string SupportUrl { get; }
        DateTime LastDeploymentChangeTime { get; }
        IEnumerable MoreInfoUrls { get; }
        IEnumerable KBArticleIDs { get; }
    }

    public interface IUpdateHistoryEntry
    {
        DateTime Date { get; }
        int HResult { get; }
        UpdateOperation Operation { get; }
        ServerSelection ServerSelection { get; }
    }

    public interface ISearchResult { UpdateCollection Updates { get; } }

    public interface IUpdateSearcher
    {
        ServerSelection ServerSelection { get; set; }
        ISearchResult Search(string criteria);
    }

    public class UpdateCollection : IEnumerable
    {
        internal List<IUpdate> Items = new List<IUpdate>();
        public int Count => Items.Count;
        public IUpdate this[int index] => Items[index];
        public IEnumerator GetEnumerator() => Items.GetEnumerator();
    }

    public class UpdateSession
    {
        public object CreateUpdateSearcher() => new Searcher();

        public IEnumerable QueryHistory(string criteria, int startIndex, int count)
        {
            var m = Regex.Match(criteria, @"UpdateID\s*=\s*'([^']*)'", RegexOptions.IgnoreCase);
            return StandInData.Read("updates.txt")
                .Where(b => b.Name.Equals("History", StringComparison.OrdinalIgnoreCase))
                .Where(b => !m.Success || string.Equals(b.Text("UpdateID"), m.Groups[1].Value, StringComparison.OrdinalIgnoreCase))
                .Skip(startIndex).Take(count)
                .Select(b => (IUpdateHistoryEntry)new HistoryEntry(b)).ToList();
        }

        internal static DateTime Date(string text) =>
            string.IsNullOrEmpty(text) ? default(DateTime) : DateTime.Parse(text, CultureInfo.InvariantCulture);

        class Searcher : IUpdateSearcher, ISearchResult
        {
            public ServerSelection ServerSelection { get; set; }
            public UpdateCollection Updates { get; } = new UpdateCollection();

            /// <summary>
            /// Only IsInstalled=0/1 terms are read and every other part of the criteria is ignored,
            /// unlike the Windows Update Agent, which evaluates the whole criteria string; the
            /// searcher also returns itself, so each call replaces the Updates of earlier results.
            /// </summary>
            public ISearchResult Search(string criteria)
            {
                // Criteria of the form "IsInstalled=0 Or IsInstalled=1": the installed states asked for.
                var states = Regex.Matches(criteria, @"IsInstalled\s*=\s*([01])", RegexOptions.IgnoreCase)
                    .Cast<Match>().Select(x => x.Groups[1].Value == "1").ToList();
                Updates.Items = StandInData.Read("updates.txt")
                    .Where(b => b.Name.Equals("Update", StringComparison.OrdinalIgnoreCase))
                    .Where(b => string.Equals(b.Text("Source"), ServerSelection.ToString(), StringComparison.OrdinalIgnoreCase))
                    .Select(b => (IUpdate)new Update(b))
                    .Where(u => states.Count == 0 || states.Contains(u.IsInstalled)).ToList();
                return this;
            }
        }

        class Category : ICategory { public string Name { get; set; } }

        class Update : IUpdate, IUpdateIdentity
        {
            readonly Block b;
            public Update(Block block) { b = block; }
            public bool IsInstalled => b.Text("IsInstalled") == "1";
            public IList<ICategory> Categories => b.List("Categories").Select(n => (ICategory)new Category { Name = n }).ToList();
            public IUpdateIdentity Identity => this;
            public string UpdateID => b.Text("UpdateID");
            public int RevisionNumber => int.Parse(b.Text("RevisionNumber") ?? "0");
            public string Title => b.Text("Title");
            public string Description => b.Text("Description");
            public object Deadline => string.IsNullOrEmpty(b.Text("Deadline")) ? null : (object)Date(b.Text("Deadline"));
            public string SupportUrl => b.Text("SupportUrl");
            public DateTime LastDeploymentChangeTime => Date(b.Text("LastDeploymentChangeTime"));
            public IEnumerable MoreInfoUrls => b.List("MoreInfoUrls");
            public IEnumerable KBArticleIDs => b.List("KBArticleIDs");
        }

        class HistoryEntry : IUpdateHistoryEntry
        {
            readonly Block b;
            public HistoryEntry(Block block) { b = block; }
            public DateTime Date => UpdateSession.Date(b.Text("Date"));
            public int HResult => int.Parse(b.Text("HResult") ?? "0");
            public UpdateOperation Operation => (UpdateOperation)int.Parse(b.Text("Operation") ?? "1");
            public ServerSelection ServerSelection => (ServerSelection)int.Parse(b.Text("ServerSelection") ?? "0");
        }
    }
}
