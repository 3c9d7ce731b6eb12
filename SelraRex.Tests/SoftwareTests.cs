/*
 * Software inventory tests on a machine whose registry is built by Software_Machine. That registry
 * has 64-bit and Wow6432Node uninstall entries, an installer entry for one product code, a hidden
 * component, and three kinds of user hive: a profile-list hive loaded from its NTUser.Dat file, a
 * loaded hive with a Volatile Environment, and a loaded hive with no profile information. WMI
 * supplies three optional features. The tests check the local SW_Inventory.Ini, delivery to the
 * deploy point, the offline case, and reading on 32-bit Windows.
 */
using System;
using System.IO;
using Xunit;

namespace SelraRex.Tests
{
    public class SoftwareTests
    {
        const string Uninstall = @"\Microsoft\Windows\CurrentVersion\Uninstall\";

        /// <summary>
        /// The given registry text goes before the software keys, so the database tests can add the
        /// deploy product keys. The installer key is the packed form of the uninstall entry's
        /// product code, tested in RulesTests, and it supplies the local package path.
        /// </summary>
        internal static Machine Software_Machine(string systemIni = "[Deploy-Product-Information]\r\n", string registry = "")
        {
            var m = new Machine(registry +
                @"[HKEY_LOCAL_MACHINE\SOFTWARE" + Uninstall + @"{12345678-ABCD-EF01-2345-6789ABCDEF01}]
""DisplayName""=""Zeta Tool""
""Publisher""=""Zeta & Sons""
""DisplayVersion""=""2.1""
[HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows\CurrentVersion\Installer\UserData\S-1-5-18\Products\87654321DCBA10FE32547698BADCFE10\InstallProperties]
""LocalPackage""=""C:\\Windows\\Installer\\zeta.msi""
[HKEY_LOCAL_MACHINE\SOFTWARE\Wow6432Node" + Uninstall + @"Alpha]
""DisplayName""=""Alpha 32""
[HKEY_LOCAL_MACHINE\SOFTWARE\Wow6432Node" + Uninstall + @"KB100]
""DisplayName""=""Update for Zeta""
""ParentDisplayName""=""Zeta Tool""
[HKEY_LOCAL_MACHINE\SOFTWARE\Wow6432Node" + Uninstall + @"Hidden]
""DisplayName""=""Hidden Part""
""SystemComponent""=dword:00000001
[HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows NT\CurrentVersion\ProfileList\S-1-5-21-1001]
""ProfileImagePath""=""%SystemDrive%\\Users\\alice""
[HKEY_USERS\S-1-5-21-1002\Volatile Environment]
""USERPROFILE""=""C:\\Users\\bob""
[HKEY_USERS\S-1-5-21-1002\SOFTWARE" + Uninstall + @"BobApp]
""DisplayName""=""Bob App""
[HKEY_USERS\S-1-5-21-1003\SOFTWARE" + Uninstall + @"CarolApp]
""DisplayName""=""Carol App""
", systemIni);
            // The profile folder with NTUser.Dat makes the profile-list entry loadable; the hive
            // file is plain .reg-style text.
            Directory.CreateDirectory(m.File_In("C:/Users/alice"));
            File.WriteAllText(m.File_In("wmi.txt"), "[Win32_OptionalFeature]\r\nName=TelnetClient\r\nCaption=Telnet Client\r\nInstallState=1\r\n"
                + "[Win32_OptionalFeature]\r\nName=SMB1Protocol\r\nCaption=SMB 1.0\r\nInstallState=2\r\n"
                + "[Win32_OptionalFeature]\r\nName=Printing-Foundation-Features\r\nCaption=Services d'impression\r\nInstallState=1\r\n");
            File.WriteAllText(m.File_In("C:/Users/alice/NTUser.Dat"), "[SOFTWARE" + Uninstall + "AliceApp]\r\n\"DisplayName\"=\"Alice App\"\r\n");
            return m;
        }

        static string Inventory(Machine m) =>
            File.ReadAllText(Path.Combine(m.Status_Dir, "Inventory/SoftWare/SW_Inventory.Ini"));

        [Fact]
        public void SW_writes_the_inventory_of_both_views_users_and_updates()
        {
            var m = Software_Machine();
            Assert.Equal(0, m.Run("SelraRex", m.Share, "/SW"));
            Assert.Contains("Deploy share is Online", m.Log);
            // SW.Ini under Program Files must have been written within the last two minutes, that
            // is, by this run.
            Assert.True(File.GetLastWriteTimeUtc(m.File_In("C:/Program Files/abc-deploy/Inventory/SW.Ini")) > DateTime.UtcNow.AddMinutes(-2));

            string ini = Inventory(m);
            // Programs are sorted by name, including an Internet Explorer V4 section that no
            // registry entry supplies, and the update sections follow them.
            string[] order = { "[Alice App]", "[Alpha 32]", "[Bob App]", "[Internet Explorer V4]", "[Zeta Tool]", "[U_1]" };
            int at = 0;
            foreach (string section in order)
            {
                int next = ini.IndexOf(section, StringComparison.Ordinal);
                Assert.True(next > at, section + " out of order in\n" + ini);
                at = next;
            }
            // ProductCode comes from the key name and LocalInstallSource from the installer
            // entry's LocalPackage.
            Assert.Contains("[Zeta Tool]\r\nDisplayName=Zeta Tool\r\nPublisher=Zeta & Sons\r\nDisplayVersion=2.1\r\nProductCode={12345678-ABCD-EF01-2345-6789ABCDEF01}\r\nLocalInstallSource=C:\\Windows\\Installer\\zeta.msi\r\n", ini);
            Assert.Contains("[U_1]\r\nParentName=Zeta Tool\r\nDisplayName=Update for Zeta\r\n", ini);
            // An entry with SystemComponent=1 is left out.
            Assert.DoesNotContain("Hidden Part", ini);
        }

        [Fact]
        public void SW_without_database_delivers_to_the_deploy_point_and_puts_the_file()
        {
            var m = Software_Machine(Machine.DP_Ini, Machine.DP_Registry);
            // The first run enrols the deploy point certificates; with no database configured, the
            // /SW run then posts to the deploy point.
            m.Run("SelraRex", m.Share, "/USERAFFINITY");
            Assert.Equal(0, m.Run("SelraRex", m.Share, "/SW"));
            string posted = m.DP_Posted("INV_SW");
            Assert.Contains("Zeta Tool", posted);
            // The & in the publisher reaches the post as xFABC1.
            Assert.Contains("xFABC1 Sons", posted);
            Assert.Contains("TelnetClient", posted);
            Assert.Contains("SMB1Protocol", posted);
            string stored = Path.Combine(Machine.Servers, "dp/files/status", m.ComputerName, "Inventory/SoftWare/SW_Inventory.Ini");
            Assert.Contains("[Bob App]", File.ReadAllText(stored));
            // The local SoftWare status folder is empty once the ini has been put on the deploy
            // point.
            Assert.Empty(Directory.GetFiles(Path.Combine(m.Status_Dir, "Inventory/SoftWare")));
        }

        [Fact]
        public void SW_offline_still_writes_the_inventory()
        {
            var m = Software_Machine();
            // Without the share the log reports Offline, yet the local inventory is still written.
            Directory.Delete(m.Share, true);
            Assert.Equal(0, m.Run("SelraRex", m.Share, "/SW"));
            Assert.Contains("Deploy share is Offline", m.Log);
            Assert.Contains("[Bob App]", Inventory(m));
        }

        [Fact]
        public void SW_on_32_bit_Windows_reads_the_native_entries_of_the_profile_hives()
        {
            var m = Software_Machine();
            // With 32-bit Windows, the uninstall entry in the loaded profile hive's native
            // SOFTWARE view is still read.
            m.Bits = "32";
            Assert.Equal(0, m.Run("SelraRex", m.Share, "/SW"));
            Assert.Contains("[Alice App]", Inventory(m));
        }
    }
}
