/*
 * Checks the /WSUS run on an enrolled machine. The scan from updates.txt must reach both the
 * deploy point and the cloud tenant, and finished deploy logs must be uploaded once and marked.
 * Module1's history texts and deadline check are then called directly.
 */
using System;
using System.IO;
using Xunit;

namespace SelraRex.Tests
{
    public class WsusTests
    {
        /// <summary>
        /// Three updates come from Windows Update and one from a managed server. B carries two KB
        /// numbers and two links, separated by "|". Both history entries belong to update A, and
        /// the later one has a failing HResult.
        /// </summary>
        internal const string Updates = @"
[Update]
Source=ssWindowsUpdate
UpdateID=aaaa-1
RevisionNumber=201
Title=Security Update A
IsInstalled=1
Categories[]=Security Updates
KBArticleIDs[]=5001
[Update]
Source=ssWindowsUpdate
UpdateID=bbbb-2
RevisionNumber=5
Title=Update for Visual C++ B
IsInstalled=0
Categories[]=Updates
KBArticleIDs[]=123|456
MoreInfoUrls[]=https://support.example/123|https://support.example/456
[Update]
Source=ssWindowsUpdate
UpdateID=cccc-3
RevisionNumber=1
Title=Definition Update C
IsInstalled=0
Categories[]=Definition Updates
[Update]
Source=ssManagedServer
UpdateID=dddd-4
RevisionNumber=2
Title=Managed Update D
IsInstalled=1
Categories[]=Critical Updates
[History]
UpdateID=aaaa-1
Date=2026-11-11 10:00:00
HResult=0
Operation=1
ServerSelection=2
[History]
UpdateID=aaaa-1
Date=2026-11-12 10:00:00
HResult=-2145124329
Operation=2
ServerSelection=2
";

        [Fact]
        public void WSUS_uploads_finished_logs_once_and_delivers_both_scans()
        {
            var m = new Machine(Machine.DP_Registry, Machine.DP_Ini);
            File.WriteAllText(m.File_In("updates.txt"), Updates);
            string tenant = Machine.New_Tenant();
            m.Run("SelraRex", m.Share, "/CLOUD=" + tenant + "," + Guid.NewGuid(), "/USERAFFINITY");
            // Before the deploy log folder exists the scans still run.
            Assert.Equal(0, m.Run("SelraRex", m.Share, "/WSUS"));
            Assert.Contains("There are 3 assigned updates for this PC", m.Log);

            string logs = m.File_In("C:/Windows/temp/SOLMEREN-Deploy");
            Directory.CreateDirectory(logs);
            // Log 1 has a matching .fin file, so it counts as finished. Log 2 has none and is
            // still running.
            File.WriteAllText(Path.Combine(logs, m.ComputerName + "-1.log"), "Finished - 0x0\r\n");
            File.WriteAllText(Path.Combine(logs, m.ComputerName + "-1.fin"), "");
            File.WriteAllText(Path.Combine(logs, m.ComputerName + "-2.log"), "running\r\n");

            Assert.Equal(0, m.Run("SelraRex", m.Share, "/WSUS"));
            Assert.Contains("There are 3 assigned updates for this PC", m.Log);
            Assert.Contains("There are 1 assigned updates for this PC", m.Log);
            // An uploaded log is marked with a .cloud file, which keeps later runs from uploading
            // it again.
            Assert.True(File.Exists(Path.Combine(logs, m.ComputerName + "-1.cloud")));
            Assert.False(File.Exists(Path.Combine(logs, m.ComputerName + "-2.cloud")));
            foreach (string posted in new[] { m.DP_Posted("INV_WU"), m.Cloud_Posted(tenant, "INV_WU") })
            {
                Assert.Contains("Managed Update D", posted);
                Assert.Contains("Update for Visual C++ B", posted);
                // Multi-valued fields are joined with ";", and each KB number gets a "KB" prefix.
                Assert.Contains("<KBArticleIDs>KB123;KB456</KBArticleIDs>", posted);
                Assert.Contains("<MoreInfoUrls>https://support.example/123;https://support.example/456</MoreInfoUrls>", posted);
                Assert.Contains("<HResult>-2145124329</HResult>", posted);
            }

            // The third run finds the .cloud marker and uploads nothing, which leaves a single
            // file in the tenant's wu_logs folder.
            Assert.Equal(0, m.Run("SelraRex", m.Share, "/WSUS"));
            Assert.DoesNotContain("Uploading LogFile", m.Log);
            Assert.Single(Directory.GetFiles(Path.Combine(Machine.Servers, "cloud", tenant, m.ComputerName, "wu_logs")));
        }

        [Fact]
        public void History_codes_get_their_texts_and_a_malformed_deadline_is_blanked()
        {
            // DB_DO_WU_History fills the text fields from the codes. Operation 2 gives
            // "UnInstall", and an operation not known here gives "Other". Server type 1 gives
            // "Managed Server", and type 3 gives "Others".
            var history = new Module1.WU_History_Structure_Type { Operation = 2, InstallServerType = 3, HResult = "0" };
            Module1.DB_DO_WU_History(1, 1, ref history);
            Assert.Equal("UnInstall", history.Operation_Text);
            Assert.Equal("Others", history.InstallServerType_Text);
            history.Operation = 7;
            history.InstallServerType = 1;
            Module1.DB_DO_WU_History(1, 1, ref history);
            Assert.Equal("Other", history.Operation_Text);
            Assert.Equal("Managed Server", history.InstallServerType_Text);

            // A deadline in yyyyMMdd form is kept; a deadline in any other form is set to "".
            var kept = new Module1.WU_Structure_Type { Deadline = "20261231", IsWindowsUpdate = true };
            var blanked = new Module1.WU_Structure_Type { Deadline = "12/31/2026 00:00:00", IsWindowsUpdate = true };
            Module1.DB_DO_Systems_WU(1, 1, ref kept);
            Module1.DB_DO_Systems_WU(1, 1, ref blanked);
            Assert.Equal("20261231", kept.Deadline);
            Assert.Equal("", blanked.Deadline);
        }
    }
}
