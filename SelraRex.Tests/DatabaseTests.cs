/*
 * Tests of writing inventory into the machine's own SQL database. DB_Ini names that database in
 * System.Ini, and Machine.Query reads it back with one row per line, "|" between columns and NULL
 * as empty. Most tests run the program, change the registry or the database, and run again,
 * checking that rows are updated, deactivated or replaced rather than added twice. DBVersion in
 * Metadata picks which statements a run uses. A refused login sends the data to the deploy point
 * instead of the database.
 */
using System;
using System.IO;
using Xunit;

namespace SelraRex.Tests
{
    public class DatabaseTests
    {
        /// <summary>
        /// Builds a machine with the deploy product's registry keys, a System.Ini naming its
        /// database, and the given WMI text. The default empty text leaves every WMI class without
        /// entries.
        /// </summary>
        static Machine Database_Machine(string wmi = "")
        {
            var m = new Machine(Machine.DP_Registry);
            File.WriteAllText(Path.Combine(m.Share, "Schedule", "System.Ini"), m.DB_Ini());
            File.WriteAllText(m.File_In("wmi.txt"), wmi);
            return m;
        }

        [Fact]
        public void SW_writes_software_updates_and_features_and_a_second_run_deactivates_what_is_gone()
        {
            var m = SoftwareTests.Software_Machine(registry: Machine.DP_Registry);
            File.WriteAllText(Path.Combine(m.Share, "Schedule", "System.Ini"), m.DB_Ini());
            Assert.Equal(0, m.Run("SelraRex", m.Share, "/SW"));
            Assert.Contains("DB Version: 8.2.5", m.Log);
            // The run writes exactly one Systems row, named after the computer.
            Assert.Equal(m.ComputerName + "\n", m.Query("SELECT SystemName FROM Systems"));
            // Machine-wide uninstall entries get Profile "All Users" and Active 1, and the
            // publisher is stored in Manufacturers and joined by its ID.
            Assert.Equal("Zeta Tool|Zeta & Sons|1|All Users\n",
                m.Query("SELECT s.DisplayName, f.Manufacturer_Name, ss.Active, ss.Profile FROM Software s JOIN Manufacturers f ON f.Manufacturers_ID = s.Manufacturers_ID JOIN Systems_Software ss ON ss.Software_ID = s.Software_ID WHERE s.DisplayName = 'Zeta Tool'"));
            // The update entry names its parent by ParentDisplayName. Both are Software rows,
            // linked through Software_ID for the update and ParentSoftware_ID for the parent.
            Assert.Equal("Update for Zeta|Zeta Tool\n",
                m.Query("SELECT u.DisplayName, p.DisplayName FROM Systems_Software_Updates x JOIN Software u ON u.Software_ID = x.Software_ID JOIN Software p ON p.Software_ID = x.ParentSoftware_ID"));
            // InstallState is kept as WMI gave it (1 or 2), and the apostrophe in one caption must
            // pass through the insert unchanged.
            Assert.Equal("Printing-Foundation-Features|Services d'impression|1\nSMB1Protocol|SMB 1.0|2\nTelnetClient|Telnet Client|1\n",
                m.Query("SELECT f.FeatureName, f.DisplayName, sf.InstallState FROM Systems_Features sf JOIN Features f ON f.Features_ID = sf.Features_ID ORDER BY 1"));
            // An entry from a user hive that has no profile path is stored with the hive's SID as
            // its Profile.
            Assert.Equal("S-1-5-21-1003\n", m.Query("SELECT ss.Profile FROM Systems_Software ss JOIN Software s ON s.Software_ID = ss.Software_ID WHERE s.DisplayName = 'Carol App'"));

            // Removing the DisplayName line of the Alpha entry drops that program from the next
            // scan.
            File.WriteAllText(m.File_In("registry.reg"), File.ReadAllText(m.File_In("registry.reg")).Replace("\"DisplayName\"=\"Alpha 32\"", ""));
            Assert.Equal(0, m.Run("SelraRex", m.Share, "/SW"));
            // A program missing from the scan keeps its row with Active 0, and one still present
            // keeps exactly one row, so the second run updates rather than inserts.
            Assert.Equal("0\n", m.Query("SELECT ss.Active FROM Systems_Software ss JOIN Software s ON s.Software_ID = ss.Software_ID WHERE s.DisplayName = 'Alpha 32'"));
            Assert.Equal("1\n", m.Query("SELECT COUNT(*) FROM Systems_Software ss JOIN Software s ON s.Software_ID = ss.Software_ID WHERE s.DisplayName = 'Zeta Tool'"));
        }

        [Fact]
        public void HW_writes_the_system_row_and_the_hardware_tables()
        {
            var m = Database_Machine(HardwareTests.Wmi);
            // With this WMI text, MemoryBanks is 4 from MemoryDevices, the two PhysicalMemory
            // entries make 2 used and 4 − 2 = 2 free, and AD_Description stays empty after a first
            // scan.
            Assert.Equal(0, m.Run("SelraRex", m.Share, "/HW"));
            // Schema 8.2.x keys operating systems on name, service pack and architecture only.
            Assert.Equal("CX-100+|Contoso|Microsoft Windows 10 Pro||4|2|2|\n",
                m.Query("SELECT s.Model, f.Manufacturer_Name, o.OSName, o.OSVersion, s.MemoryBanks, s.MemoryBanks_Used, s.MemoryBanks_Free, s.AD_Description FROM Systems s JOIN Manufacturers f ON f.Manufacturers_ID = s.Manufacturers_ID JOIN OperatingSystems o ON o.OperatingSystems_ID = s.OperatingSystems_ID"));
            // Each Win32_Processor section becomes a row of its own.
            Assert.Equal("Core i5 A|3200\nCore i5 B|3200\n", m.Query("SELECT Name, MaximumClockSpeed FROM HW_Processors ORDER BY Name"));
            // Only the adapter with an address matches. The IPv4 part of its IPAddress[] list goes
            // to IPv4_Address, and DHCPEnabled=True is stored as 1.
            Assert.Equal("Carte d'interface Ethernet|192.168.1.10|1\n", m.Query("SELECT Description, IPv4_Address, DHCP_Enabled FROM HW_NetworkAdapters WHERE IPv4_Address <> ''"));
            Assert.Equal("C:|NTFS\n", m.Query("SELECT DeviceID, FileSystem FROM LogicalDisks"));

            // A description kept in the database stays when the scan marks it MISSING.
            m.Query("UPDATE Systems SET AD_Description = 'Desk 12'");
            Assert.Equal(0, m.Run("SelraRex", m.Share, "/HW"));
            Assert.Equal("Desk 12\n", m.Query("SELECT AD_Description FROM Systems"));
        }

        [Fact]
        public void A_refused_login_is_logged_and_the_deploy_point_gets_the_data()
        {
            var m = SoftwareTests.Software_Machine(registry: Machine.DP_Registry);
            File.WriteAllText(Path.Combine(m.Share, "Schedule", "System.Ini"), m.DB_Ini("wrong-password"));
            // This first run enrols the deploy point certificates, which the delivery after the
            // refused login needs.
            m.Run("SelraRex", m.Share, "/USERAFFINITY");
            // The wrong password makes the SQL login fail, yet the run still exits 0 and logs the
            // server's message.
            Assert.Equal(0, m.Run("SelraRex", m.Share, "/SW"));
            Assert.Contains("Login failed for user 'SOLMEREN-Deploy'.", m.Log);
            Assert.Contains("Zeta Tool", m.DP_Posted("INV_SW"));
        }

        [Fact]
        public void DB_Version_selects_the_statements_and_updates_do_not_duplicate()
        {
            var m = SoftwareTests.Software_Machine(registry: Machine.DP_Registry);
            File.WriteAllText(Path.Combine(m.Share, "Schedule", "System.Ini"), m.DB_Ini());
            File.WriteAllText(m.File_In("wmi.txt"), HardwareTests.Wmi);
            // The first run creates the database. Lowering DBVersion afterwards makes the next run
            // use the older statements, and emptying Systems_Software makes those statements write
            // the software links again.
            Assert.Equal(0, m.Run("SelraRex", m.Share, "/SW"));
            m.Query("UPDATE Metadata SET DBVersion = '7.0'");
            m.Query("DELETE FROM Systems_Software");
            Assert.Equal(0, m.Run("SelraRex", m.Share, "/SW", "/HW"));
            Assert.Contains("DB Version: 7.0", m.Log);
            // The older statements leave Profile, OSVersion, OSReleaseID, OS_Description and
            // ProductKey empty, even though the WMI text supplies a version, a description and a
            // serial number.
            Assert.Equal("\n", m.Query("SELECT Profile FROM Systems_Software ss JOIN Software s ON s.Software_ID = ss.Software_ID WHERE s.DisplayName = 'Zeta Tool'"));
            Assert.Equal("Microsoft Windows 10 Pro||\n", m.Query("SELECT OSName, OSVersion, OSReleaseID FROM OperatingSystems"));
            Assert.Equal("|\n", m.Query("SELECT OS_Description, ProductKey FROM Systems"));
            // Existing Software and Manufacturers rows are reused: the manufacturer that several
            // WMI classes name still has one row after two runs.
            Assert.Equal("1\n", m.Query("SELECT COUNT(*) FROM Software WHERE DisplayName = 'Zeta Tool'"));
            Assert.Equal("1\n", m.Query("SELECT COUNT(*) FROM Manufacturers WHERE Manufacturer_Name = 'Contoso'"));
        }
    
        [Fact]
        public void WSUS_TASKS_and_SYSTEMAFFINITY_rows_are_replaced_or_refreshed_on_a_second_run()
        {
            // Two user profiles come from WMI and become Users rows.
            var m = Database_Machine(@"[Win32_UserProfile]
SID=S-1-5-21-1-1001
LocalPath=C:\Users\alice
[Win32_UserProfile]
SID=S-1-5-21-1-1002
LocalPath=C:\Users\bob
");
            File.WriteAllText(m.File_In("updates.txt"), WsusTests.Updates);
            Directory.CreateDirectory(m.File_In("C:/Program Files (x86)/SOLMEREN-Deploy/Temp"));
            // The task actions file goes in the Temp folder under the machine's Program Files
            // (x86), where the run picks it up.
            File.WriteAllText(m.File_In("C:/Program Files (x86)/SOLMEREN-Deploy/Temp/System_Actions.Txt"), TasksAffinityScheduleTests.Actions);
            // The same assertions must hold after each of two runs, so the WSUS, task and user
            // rows of this system are replaced or refreshed, not appended.
            for (int run = 0; run < 2; run++)
            {
                Assert.Equal(0, m.Run("SelraRex", m.Share, "/WSUS", "/TASKS", "/SYSTEMAFFINITY"));
                Assert.Equal("Managed Update D|True|1|0\nSecurity Update A|True|0|1\n",
                    m.Query("SELECT w.Title, s.IsInstalled, s.IsManagedServer, s.IsWindowsUpdate FROM Systems_WU s JOIN WU w ON w.WU_ID = s.WU_ID WHERE s.IsInstalled = 'True' ORDER BY 1"));
                // Four update rows in all, two of them installed: one from the managed server and
                // one from Windows Update.
                Assert.Equal("4\n", m.Query("SELECT COUNT(*) FROM Systems_WU"));
                Assert.Equal("Install|MS Update Server\nUnInstall|MS Update Server\n", m.Query("SELECT OperationText, ServerTypeText FROM WU_History ORDER BY ActionTime"));
                Assert.Equal("Office|Word|08:15:30|08:20:00\nPrinter|Driver|09:00:00|09:01:00\n",
                    m.Query("SELECT t.Name, a.ItemName, a.StartTime, a.EndTime FROM Systems_TaskActions a JOIN Tasks t ON t.Tasks_ID = a.Tasks_ID ORDER BY 1"));
                Assert.Equal("alice|1\nbob|1\n", m.Query("SELECT u.UserName, COUNT(*) FROM Users u JOIN Systems_Users s ON s.Users_ID = u.Users_ID GROUP BY u.UserName ORDER BY 1"));
            }
        }
    }
}
