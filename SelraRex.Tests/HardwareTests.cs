/*
 * Hardware inventory test driven by WMI text that the machine answers from. Each [class] header
 * opens one instance and is followed by property=value lines; names ending in [] hold arrays with
 * "|" between items. A setup run enrols certificates, and then one /HW run must deliver the same
 * record to the deploy point and to the cloud tenant. The same run must upload a text file for
 * each WMI class to the deploy point's status folder.
 */
using System;
using System.IO;
using Xunit;

namespace SelraRex.Tests
{
    public class HardwareTests
    {
        /// <summary>
        /// Repeated headers give repeated instances, so there are two processors and two memory
        /// modules. MemoryDevices=4 against two modules yields 2 used and 2 free banks. The WAN
        /// adapter has IPEnabled=False and no address, and the empty CSDVersion gives an empty
        /// service pack.
        /// </summary>
        internal const string Wmi = @"
[Win32_ComputerSystem]
Manufacturer=Contoso
Model=CX-100+
DomainRole=0
TotalPhysicalMemory=17179869184
[Win32_OperatingSystem]
Caption=Microsoft Windows 10 Pro
Description=Office PC
OSArchitecture=64-bit
Version=10.0.19045
CSDVersion=
SerialNumber=00330-80000-00000-AA123
[Win32_ComputerSystemProduct]
Version=1.2
UUID=4C4C4544-0000
[Win32_Processor]
Name=Core i5 A
Manufacturer=GenuineIntel
DeviceID=CPU0
NumberOfCores=4
MaxClockSpeed=3200
[Win32_Processor]
Name=Core i5 B
Manufacturer=GenuineIntel
DeviceID=CPU1
NumberOfCores=4
MaxClockSpeed=3200
[Win32_PhysicalMemoryArray]
MaxCapacity=67108864
MemoryDevices=4
[Win32_PhysicalMemory]
Manufacturer=Kingston
BankLabel=BANK 0
Capacity=8589934592
[Win32_PhysicalMemory]
Manufacturer=Kingston
BankLabel=BANK 1
Capacity=8589934592
[Win32_DiskDrive]
Model=SSD 512
Manufacturer=(Standard disk drives)
Size=512105932800
[Win32_NetworkAdapterConfiguration]
Description=Carte d'interface Ethernet
MACAddress=00:11:22:33:44:55
IPEnabled=True
DHCPEnabled=True
IPAddress[]=192.168.1.10|fe80::1
IPSubnet[]=255.255.255.0|64
DNSServerSearchOrder[]=192.168.1.1|8.8.8.8
[Win32_NetworkAdapterConfiguration]
Description=WAN Miniport
IPEnabled=False
[Win32_BIOS]
Manufacturer=Contoso BIOS
SerialNumber=SN-4711
Version=1.07
[Win32_SystemEnclosure]
Manufacturer=Contoso
ChassisTypes[]=3
SerialNumber=SN-4711
[Win32_Battery]
Description=Internal Battery
DeviceID=BAT0
Chemistry=6
DesignVoltage=11100
[Win32_BaseBoard]
Manufacturer=Contoso
Product=MB-1
[Win32_DesktopMonitor]
Name=Generic Monitor
[Win32_Keyboard]
Description=Standard Keyboard
Layout=00000409
[Win32_OnBoardDevice]
Description=Onboard LAN
[Win32_ParallelPort]
DeviceID=LPT1
[Win32_PointingDevice]
Name=Mouse
[Win32_PortConnector]
Tag=Port 1
[CIM_VideoControllerResolution]
Caption=1920 x 1080
[Win32_SerialPortConfiguration]
Name=COM1
[Win32_SerialPort]
DeviceID=COM1
[Win32_SoundDevice]
ProductName=HD Audio
[Win32_VideoController]
Description=Basic Display
AdapterCompatibility=Contoso Graphics
[Win32_CacheMemory]
Purpose=L1 Cache
[Win32_LogicalDisk]
DeviceID=C:
FileSystem=NTFS
Size=511101108224
FreeSpace=211101108224
";

        [Fact]
        public void HW_delivers_to_the_cloud_and_the_deploy_point_and_puts_the_files()
        {
            var m = new Machine(Machine.DP_Registry, Machine.DP_Ini);
            File.WriteAllText(m.File_In("wmi.txt"), Wmi);
            string tenant = Machine.New_Tenant();
            // The setup run enrols both the deploy point certificates and the tenant's cloud
            // certificate, so the /HW run can deliver to both.
            m.Run("SelraRex", m.Share, "/CLOUD=" + tenant + "," + Guid.NewGuid(), "/USERAFFINITY");
            Assert.Equal(0, m.Run("SelraRex", m.Share, "/HW"));

            // Both posts must hold the same values. The IPAddress[] list is split into an IPv4
            // element and an IPv6 element.
            foreach (string posted in new[] { m.DP_Posted("INV_HW"), m.Cloud_Posted(tenant, "INV_HW") })
            {
                Assert.Contains("<Model>CX-100+</Model>", posted);
                Assert.Contains("<Name>Core i5 A</Name>", posted);
                Assert.Contains("<Name>Core i5 B</Name>", posted);
                Assert.Contains("<IPv4_Address>192.168.1.10</IPv4_Address>", posted);
                Assert.Contains("<IPv6_Address>fe80::1</IPv6_Address>", posted);
                Assert.Contains("<MemoryBanks_Used>2</MemoryBanks_Used>", posted);
                Assert.Contains("<MemoryBanks_Free>2</MemoryBanks_Free>", posted);
            }
            // Each WMI class that has entries is uploaded as its own text file. A class missing
            // from the WMI text, such as the modem, gets no file, and the local status folder is
            // empty once the files are put.
            string stored = Path.Combine(Machine.Servers, "dp/files/status", m.ComputerName, "Inventory/HardWare");
            Assert.Contains("Name=Core i5 B", File.ReadAllText(Path.Combine(stored, "Win32_Processor.txt")));
            Assert.False(File.Exists(Path.Combine(stored, "Win32_POTSModem.txt")));
            Assert.Empty(Directory.GetFiles(Path.Combine(m.Status_Dir, "Inventory/HardWare")));
        }
    }
}
