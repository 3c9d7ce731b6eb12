/*
 * Runs SelraRex with /TASKS, /SYSTEMAFFINITY and /SCHEDULE on an enrolled simulated machine and
 * checks what reaches the deploy point and the cloud tenant. It then calls Module1 directly to
 * check how task blocks are read and that a blank SID stores no user. Each run first enrols
 * through Enrolled, so the cloud tenant exists before any inventory is posted.
 */
using System;
using System.IO;
using Xunit;

namespace SelraRex.Tests
{
    public class TasksAffinityScheduleTests
    {
        /// <summary>
        /// Fields of a task block build up until its "Status Txt" line commits the block. The
        /// "short" line is not a key and value, and the Printer block has no descriptions. The last
        /// block never reaches "Status Txt", so only two blocks are committed.
        /// </summary>
        internal const string Actions = @"Task Name   : Office
Task Descr  : Office suite
Item Name   : Word
Item Descr  : Word processor
Action      : Install
Start Time  : 08.15.30
End Time    : 08.20.00
Status      : 0
Status Txt  : Success
short
Task Name   : Printer
Item Name   : Driver
Start Time  : 09.00.00
End Time    : 09.01.00
Status      : 1603
Status Txt  : Failed
Task Name   : Unfinished
Item Name   : Never committed
Status      : 0
";

        /// <summary>
        /// Builds a machine from the deploy point registry and ini and gives it the WMI text. It
        /// then enrols the machine in a new cloud tenant with a random GUID and hands the tenant
        /// back, so later steps can find what was posted there.
        /// </summary>
        static Machine Enrolled(string wmi, out string tenant)
        {
            var m = new Machine(Machine.DP_Registry, Machine.DP_Ini);
            File.WriteAllText(m.File_In("wmi.txt"), wmi);
            tenant = Machine.New_Tenant();
            m.Run("SelraRex", m.Share, "/CLOUD=" + tenant + "," + Guid.NewGuid(), "/USERAFFINITY");
            return m;
        }

        [Fact]
        public void TASKS_delivers_the_committed_task_blocks_or_says_none_are_present()
        {
            var m = Enrolled("", out string tenant);
            Assert.Equal(0, m.Run("SelraRex", m.Share, "/TASKS"));
            Assert.Contains("Task information not present", m.Log);

            string file = m.File_In("C:/Program Files (x86)/SOLMEREN-Deploy/Temp/System_Actions.Txt");
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, Actions);
            Assert.Equal(0, m.Run("SelraRex", m.Share, "/TASKS"));
            // Both receivers must get the same task content, and the uncommitted block must reach
            // neither.
            foreach (string posted in new[] { m.DP_Posted("INV_TASKS"), m.Cloud_Posted(tenant, "INV_TASKS") })
            {
                Assert.Contains("<TaskName>Office</TaskName>", posted);
                Assert.Contains("<ExitString>Failed</ExitString>", posted);
                Assert.DoesNotContain("Unfinished", posted);
            }
        }

        [Fact]
        public void SYSTEMAFFINITY_delivers_the_users_of_the_profiles()
        {
            // The profile flagged Special is left out. The second profile has no matching account
            // and no LastUseTime but is still delivered. The WMI time stamp arrives as a
            // "yyyy-MM-dd HH:mm:ss" string, and a '+' inside the full name stays in LastName.
            var m = Enrolled(@"[Win32_UserProfile]
SID=S-1-5-21-1-1001
LocalPath=C:\Users\alice
LastUseTime=20261201083000.000000+000
[Win32_UserProfile]
SID=S-1-5-21-1-1002
LocalPath=C:\Users\bob
[Win32_UserProfile]
SID=S-1-5-18
LocalPath=C:\Windows\system32\config\systemprofile
Special=True
[Win32_UserAccount]
SID=S-1-5-21-1-1001
Name=alice
Domain=CORP
FullName=Alice Smith+Jones
", out string tenant);
            Assert.Equal(0, m.Run("SelraRex", m.Share, "/SYSTEMAFFINITY"));
            foreach (string posted in new[] { m.DP_Posted("INV_SystemAffinity"), m.Cloud_Posted(tenant, "INV_SystemAffinity") })
            {
                Assert.Contains("<UserName>alice</UserName>", posted);
                Assert.Contains("<LastName>Smith+Jones</LastName>", posted);
                Assert.Contains("<LastUseTime>2026-12-01 08:30:00</LastUseTime>", posted);
                Assert.Contains("<UserName>bob</UserName>", posted);
                Assert.DoesNotContain("S-1-5-18", posted);
            }
        }

        [Fact]
        public void SCHEDULE_puts_the_status_values_on_the_deploy_point()
        {
            var m = Enrolled(HardwareTests.Wmi, out string tenant);
            File.AppendAllText(m.File_In("registry.reg"), "[HKEY_LOCAL_MACHINE\\SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Group Policy\\State\\Machine]\r\n\"Site-Name\"=\"Head-Office\"\r\n");
            Assert.Equal(0, m.Run("SelraRex", m.Share, "/SCHEDULE"));
            // The status ini lands on the deploy point in a folder named after the computer, and
            // no copy is left in the local status folder.
            string ini = File.ReadAllText(Path.Combine(Machine.Servers, "dp/files/status", m.ComputerName, "inventory.ini"));
            Assert.Contains("Network_IPAddress=192.168.1.10;fe80::1", ini);
            Assert.Contains("ComputerSystem_Model=CX-100", ini);
            Assert.Contains("ComputerSystemProduct_UUID=4C4C4544-0000", ini);
            Assert.Contains("OS_Caption=Microsoft Windows 10 Pro", ini);
            Assert.Contains("Domain_OU=WorkGroup", ini);
            Assert.Contains("Domain_SiteName=Head-Office", ini);
            Assert.False(File.Exists(Path.Combine(m.Status_Dir, "inventory.ini")));
        }

        [Fact]
        public void Task_blocks_are_committed_at_Status_Txt_and_a_blank_SID_writes_no_user()
        {
            var m = new Machine();
            string file = m.File_In("x86/SOLMEREN-Deploy/Temp/System_Actions.Txt");
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, Actions);
            // Points ProgramFiles(x86) at the test folder, so GetTasks reads the file written
            // above.
            Environment.SetEnvironmentVariable("ProgramFiles(x86)", m.File_In("x86"));
            Assert.True(Module1.GetTasks());
            Assert.Equal(2, Module1.TaskAction_Rec_Array.Length);
            Assert.Equal("Word processor", Module1.TaskAction_Rec_Array[0].ItemDescription);
            Assert.Equal("", Module1.TaskAction_Rec_Array[1].TaskDescription);
            Assert.Equal("1603", Module1.TaskAction_Rec_Array[1].ExitCode);

            // A SID of only spaces counts as blank, so DB_Do_User returns -1.
            Assert.Equal(-1, Module1.DB_Do_User(new Module1.User_Rec_Type { SID = "  ", UserName = "x" }));
        }
    }
}
