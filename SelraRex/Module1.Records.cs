/*
 * Declares the plain record structs for one inventory snapshot of a machine: hardware lists
 * grouped under System_Rec_Type, users, optional features, software, scheduled-task actions and
 * Windows Update entries. It also declares LUID, LUID_AND_ATTRIBUTES and TOKEN_PRIVILEGES, laid
 * out for native privilege calls. Nearly every value is a string, so numbers and dates keep
 * whatever text the filling code wrote. The exceptions are the int ids, the LogicalDisks sizes,
 * the char flags, and the WU bools and dates. The structs have no behaviour: other members of
 * Module1 fill them, and Send_Records turns the WU and task arrays into XML. As value types they
 * copy field by field on assignment, but any array inside is a shared reference.
 */
using System;
using System.Runtime.InteropServices;

namespace SelraRex
{
    public static partial class Module1
    {
        /// <summary>
        /// One baseboard entry, kept in System_Rec_Type.BaseBoards_Rec_Array.
        /// </summary>
        public struct BaseBoards_Type
        {
            public string Manufacturer;
            public string Description;
            public string Product;
            public string Version;
            public string SerialNumber;
        }

        /// <summary>
        /// One BIOS entry. Its serial field is named Serial, while the other records use
        /// SerialNumber, so code reading these must use each record's own name.
        /// </summary>
        public struct BIOS_Type
        {
            public string Manufacturer;
            public string Description;
            public string Serial;
            public string Version;
        }

        /// <summary>
        /// One battery entry. Voltage is text, so no unit or number format is enforced here.
        /// </summary>
        public struct Batteries_Type
        {
            public string Manufacturer;
            public string Description;
            public string DeviceID;
            public string Chemistry;
            public string Voltage;
        }

        /// <summary>
        /// One enclosure entry. System_Rec_Type has its own ChassisType field, separate from the
        /// ones in these entries, and nothing keeps the two alike.
        /// </summary>
        public struct Enclosure_Type
        {
            public string Manufacturer;
            public string Description;
            public string ChassisType;
            public string LockPresent;
            public string SerialNumber;
            public string ServicePhilosophy;
        }

        /// <summary>
        /// Filled by ShowFeatureInfo. InstallState keeps the raw WMI code as text ("1", "2", "3" or
        /// anything else), and Status holds its word ("Enabled", "Disabled", "Absent" or
        /// "Unknown"). The mapping must stay in step if either side changes.
        /// </summary>
        public struct Feature_Rec_Type
        {
            public string DisplayName;
            public string Name;
            public string InstallState;
            public string Status;
        }

        /// <summary>
        /// Four strings naming a system, user, domain and destination; nothing here checks or links
        /// them.
        /// </summary>
        public struct FileMetaData_Structure_Type
        {
            public string SystemName;
            public string UserName;
            public string DomainName;
            public string Destination;
        }

        /// <summary>
        /// One keyboard entry; NumberOfFunctionKeys is text, not a count.
        /// </summary>
        public struct KeyBoards_Type
        {
            public string Manufacturer;
            public string Description;
            public string Layout;
            public string NumberOfFunctionKeys;
        }

        /// <summary>
        /// Sequential layout keeps the field order for native calls. LUID is two 32-bit halves, low
        /// part first, making 8 bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        public struct LUID
        {
            public uint LowPart;
            public uint HighPart;
        }

        /// <summary>
        /// Sequential layout gives an 8-byte LUID followed by 4 bytes of attribute flags, 12 bytes
        /// in all.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        public struct LUID_AND_ATTRIBUTES
        {
            public LUID Luid;
            public uint Attributes;
        }

        /// <summary>
        /// IsSystemDrive is a real bool, unlike the char flags elsewhere. Size and FreeSpace are
        /// 32-bit ints, so they hold at most 2,147,483,647 in whatever unit the filling code
        /// stores.
        /// </summary>
        public struct LogicalDisks_Type
        {
            public string DeviceID;
            public bool IsSystemDrive;
            public string FileSystem;
            public int Size;
            public int FreeSpace;
        }

        /// <summary>
        /// One memory module. Size, Speed and DataWidth are text, so their units are whatever the
        /// filler wrote.
        /// </summary>
        public struct MemDevice_Type
        {
            public string Manufacturer;
            public string Description;
            public string PartNumber;
            public string BankLabel;
            public string Size;
            public string Speed;
            public string FormFactor;
            public string MemoryType;
            public string DataWidth;
            public string DeviceLocator;
        }

        /// <summary>
        /// One adapter's configuration. Addresses, subnets, gateways and the DNS search order are
        /// each one string, so several values share a field in whatever joined form the filler
        /// chooses.
        /// </summary>
        public struct NetworkAdapters_Type
        {
            public string Manufacturer;
            /// <summary>
            /// Flag fields in these records are single characters rather than bools, so their
            /// allowed values are set by whatever fills them.
            /// </summary>
            public char IP_Enabled;
            public string Description;
            public string MAC;
            public string IPv4_Address;
            public string IPv6_Address;
            public string IPv4_Subnet;
            public string IPv6_Subnet;
            public string IP_Default_Gateway;
            public string IP_Gateway_Cost_Metric;
            public char DHCP_Enabled;
            public string DHCP_Server;
            public string DHCP_LeaseObtained;
            public string DHCP_LeaseExpired;
            public string Netbios_Options;
            public string DNS_Domain;
            public string DNS_Hostname;
            public string DNS_Primary;
            public string DNS_Secondary;
            public string DNS_Tertiary;
            public string DNS_DomainSuffixSearchOrder;
            public char DNS_Enabled_For_WINS;
            public char DNS_Enabled_Domain_Registration;
            public char DNS_Enabled_Full_Registration;
            public char WINS_Enable_LMHosts;
            public string WINS_Primary;
            public string WINS_Secondary;
            public string Database_Path;
            public char IP_Filter_Security_Enabled;
            public string Tcp_Window_Size;
        }
        /// <summary>
        /// Unlike most records, this one carries its own row id and Systems_ID as ints; both are 0
        /// on a new struct until set.
        /// </summary>
        public struct OnboardDevices_Type
        {
            public int HW_OnboardDevices_ID;
            public int Systems_ID;
            public string Manufacturer;
            public string Description;
            public string PartNumber;
            public string DeviceType;
            public string SKUNumber;
        }

        /// <summary>
        /// Kept in System_Rec_Type under the name ParallelPorts__Rec_Array, with two underscores,
        /// which any code using it must match.
        /// </summary>
        public struct ParallelPorts_Type
        {
            public string Manufacturer;
            public string Description;
            public string DeviceID;
        }

        /// <summary>
        /// The geometry counts, SCSI addresses, Index and Size are all text. Sorting them as
        /// strings puts "10" before "9", so parse them before comparing.
        /// </summary>
        public struct PhysicalDiskDrives_Type
        {
            public string Name;
            public string Manufacturer;
            public string Description;
            public string Model;
            public string SerialNumber;
            public string FirmwareRevision;
            public string DeviceID;
            public string ConfigManagerErrorCode;
            public string Index;
            public string InterfaceType;
            public string MediaType;
            public string Partitions;
            public string PNPDeviceID;
            public string SCSIBus;
            public string SCSILogicalUnit;
            public string SCSIPort;
            public string SCSITargetId;
            public string Signature;
            public string Size;
            public string Status;
            public string TotalCylinders;
            public string TotalHeads;
            public string TotalSectors;
            public string TotalTracks;
            public string TracksPerCylinder;
            public string SectorsPerTrack;
        }

        /// <summary>
        /// Systems_ID is a string here, while the other records that carry it use int, so joining
        /// them needs a conversion.
        /// </summary>
        public struct Processor_Type
        {
            public string Systems_ID;
            public string Manufacturer;
            public string Name;
            public string Description;
            public string DeviceID;
            public string ProcessorID;
            public string Version;
            public string Revision;
            public string AddressWidth;
            public string Architecture;
            public string NumberOfCores;
            public string NumberOfLogicalProcessors;
            public string Availability;
            public string ErrorCode;
            public string Status;
            public string CurrentClockSpeed;
            public string MaximumClockSpeed;
            public string ExternalClockSpeed;
            public string DataWidth;
            public string Family;
            public string L2CacheSize;
            public string L2CacheSpeed;
            public string L3CacheSize;
            public string L3CacheSpeed;
            public string Level;
            public string ProcessorType;
            public string Role;
            public string SocketDesignation;
        }

        /// <summary>
        /// Three int ids link the entry to manufacturer, software and per-system rows, and all
        /// start at 0 on a new struct. IsUpdate and IsSystemComponent are char flags, not bools.
        /// </summary>
        public struct SW_Rec_Type
        {
            public string Profile;
            public int Manufacturers_ID;
            public int Software_ID;
            public int Systems_Software_ID;
            public string ParentName;
            public string ProductCode;
            public string Publisher;
            public string DisplayName;
            public string DisplayVersion;
            public string InstallDate;
            public string InstallLocation;
            public string InstallSource;
            public string LocalInstallSource;
            public string UninstallString;
            public char IsUpdate;
            public char IsSystemComponent;
        }

        /// <summary>
        /// One serial port; ProviderType is text.
        /// </summary>
        public struct SerialPorts_Type
        {
            public string Manufacturer;
            public string Description;
            public string DeviceID;
            public string ProviderType;
        }

        /// <summary>
        /// One sound device; all three fields are text.
        /// </summary>
        public struct SoundCards_Type
        {
            public string Manufacturer;
            public string Description;
            public string ProductName;
        }

        /// <summary>
        /// XmlSerializer leaves out a null array field, and reading such a record back gives null
        /// rather than an empty array.
        /// </summary>
        public struct System_Rec_Type
        {
            /// <summary>
            /// Stays 0 until the system row is known; ShowFeatureInfo produces SQL only when this
            /// is above 0.
            /// </summary>
            public int Systems_ID;
            public string ChassisType;
            public string OS_Description;
            public string AD_Description;
            public string DomainRole;
            public string Manufacturer_Name;
            public string Model;
            public string Serial;
            public string ProductKey;
            public string ProductKeyOEM;
            public string IEVersion;
            public string Version;
            public string SystemDrive;
            /// <summary>
            /// The bank counts are separate strings, and nothing here keeps Used plus Free equal to
            /// MemoryBanks.
            /// </summary>
            public string Memory;
            public string MemoryMax;
            public string MemoryBanks;
            public string MemoryBanks_Used;
            public string MemoryBanks_Free;
            public string OperatingSystem;
            public string OSArchitecture;
            public string OSVersion;
            public string OSReleaseID;
            public string ServicePack;
            /// <summary>
            /// On a new struct every array below is null, so each must be assigned before use;
            /// reading Length on a null one throws a NullReferenceException.
            /// </summary>
            public BaseBoards_Type[] BaseBoards_Rec_Array;
            public Batteries_Type[] Batteries_Rec_Array;
            public BIOS_Type[] BIOS_Rec_Array;
            public Enclosure_Type[] Enclosure_Rec_Array;
            public KeyBoards_Type[] KeyBoards_Rec_Array;
            public LogicalDisks_Type[] LogicalDisk_Rec_Array;
            public MemDevice_Type[] MemDevice_Rec_Array;
            public NetworkAdapters_Type[] NetworkAdapters_Rec_Array;
            public OnboardDevices_Type[] OnboardDevices_Rec_Array;
            public ParallelPorts_Type[] ParallelPorts__Rec_Array;
            public PhysicalDiskDrives_Type[] PhysicalDiskDrives_Rec_Array;
            public Processor_Type[] Processor_Rec_Array;
            public SerialPorts_Type[] SerialPorts_Rec_Array;
            public SoundCards_Type[] SoundCards_Rec_Array;
            public VideoAdapters_Type[] VideoAdapters_Rec_Array;
        }

        /// <summary>
        /// Sequential layout gives a 4-byte count followed by one 12-byte LUID_AND_ATTRIBUTES, 16
        /// bytes in all.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        public struct TOKEN_PRIVILEGES
        {
            public uint PrivilegeCount;

            /// <summary>
            /// The inline array always holds exactly one entry, so this layout can describe only
            /// one privilege and PrivilegeCount must match that.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
            public LUID_AND_ATTRIBUTES[] Privileges;
        }

        /// <summary>
        /// One action of a scheduled task, sent by DP_TASKS. ExitCode, the times and the duration
        /// are text, so their formats come from the filler.
        /// </summary>
        public struct TasksAction_Structure_Type
        {
            public int Tasks_ID;
            public string TaskName;
            public string TaskDescription;
            public string ItemName;
            public string ItemDescription;
            public string Action;
            public string ExitCode;
            public string ExitString;
            public string StartTime;
            public string EndTime;
            public string DurationTime;
        }

        /// <summary>
        /// Get_Users_Logon fills this with UserUPN always "", Affinity_Code "SYSTEM", and
        /// LastUseTime as "yyyy-MM-dd HH:mm:ss" or "". It leaves Users_ID at 0.
        /// </summary>
        public struct User_Rec_Type
        {
            public int Users_ID;
            public string UserName;
            public string UserUPN;
            public string FirstName;
            public string LastName;
            public string DisplayName;
            public string DomainName;
            public string Affinity_Code;
            public string SID;
            public string LastUseTime;
        }
        /// <summary>
        /// One display adapter. AdapterRAM is text, and DriverFiles holds every driver file in one
        /// string.
        /// </summary>
        public struct VideoAdapters_Type
        {
            public string Manufacturer;
            public string Description;
            public string AdapterCompatibility;
            public string AdapterRAM;
            public string AdapterDAC_Type;
            public string DriverVersion;
            public string DriverDate;
            public string DriverFiles;
            public string VideoMode;
            public string VideoProcessor;
        }

        /// <summary>
        /// Operation and InstallServerType keep the numeric codes, and the _Text fields hold their
        /// readable forms next to them.
        /// </summary>
        public struct WU_History_Structure_Type
        {
            /// <summary>
            /// ActionTime is a typed DateTime, while HResult stays as text.
            /// </summary>
            public DateTime ActionTime;
            public string HResult;
            public int Operation;
            public string Operation_Text;
            public int InstallServerType;
            public string InstallServerType_Text;
        }

        /// <summary>
        /// One update, sent by DP_WU. LastDeploymentChangeTime is a DateTime, but Deadline is text.
        /// </summary>
        public struct WU_Structure_Type
        {
            public string WU_ID;
            public string Update_ID;
            public string Revision;
            public string MoreInfoUrls;
            public string Category;
            public bool IsInstalled;
            public string Title;
            public DateTime LastDeploymentChangeTime;
            public string KBArticleIDs;
            public string Description;
            public string Deadline;
            public string SupportUrl;
            public bool IsWindowsUpdate;
            public bool IsManagedServer;
            /// <summary>
            /// The update's own history entries; null until the filler assigns an array.
            /// </summary>
            public WU_History_Structure_Type[] History;
        }
    }
}
