using System;
using System.IO;
using System.Linq;
using System.Management;
using System.Net.NetworkInformation;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.ServiceProcess;
using System.Text.RegularExpressions;
using System.Web;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Serialization;
using System.DirectoryServices;
using System.DirectoryServices.ActiveDirectory;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;
using Microsoft.Win32;
using Microsoft.Win32.TaskScheduler;

namespace SelraRex
{
    public static partial class Module1
    {
        public struct FileMetaData_Structure_Type
        {
            public string SystemName;
            public string UserName;
            public string DomainName;
            public string Destination;
        }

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

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        public struct LUID_AND_ATTRIBUTES
        {
            public LUID Luid;
            public uint Attributes;
        }

        public struct LogicalDisks_Type
        {
            public string DeviceID;
            public bool IsSystemDrive;
            public string FileSystem;
            public int Size;
            public int FreeSpace;
        }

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

        public struct ParallelPorts_Type
        {
            public string Manufacturer;
            public string Description;
            public string DeviceID;
        }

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

        public struct SerialPorts_Type
        {
            public string Manufacturer;
            public string Description;
            public string DeviceID;
            public string ProviderType;
        }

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
            public DateTime ActionTime;
            public string HResult;
            public int Operation;
            public string Operation_Text;
            public int InstallServerType;
            public string InstallServerType_Text;
        }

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
            public WU_History_Structure_Type[] History;
        }
    }

    [StandardModule]
    sealed class Schedule
    {
        /// <summary>
        /// Registration and deletion both use this exact name. Changing it leaves any task
        /// registered under the old name in place.
        /// </summary>
        static string TaskName = "SOLMEREN-Inventory #1";

        public static void Make_Schedule(bool Create)
        {
            // Scheduling only happens when an answer was recorded and the caller asked to create;
            // in every other case, including Create being false, the task is deleted.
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
                            // Matches every root-folder task whose name contains this text. Both
                            // outcomes lead to the same registration, because CreateOrUpdate
                            // handles a new task and an existing one alike.
                            colTasks = ts.RootFolder.GetTasks(new Regex("SOLMEREN-Inventory"));

                            if (colTasks.Count == 0)
                            {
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
                        Exception error = ex;
                        Module1.Log("Scheduled Task ERROR Updating: " + TaskName + " " + error.Message);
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

                // The executable path is wrapped in quotes so that a path containing spaces is
                // passed as a single program name.
                td.Actions.Add(new ExecAction("\"" + Action + "\"", Params, null));

                // If setting the run level throws, the exception is discarded and the task is
                // still registered without the highest run level.
                try { td.Principal.RunLevel = TaskRunLevel.Highest; }
                catch (Exception ex)
                {
                    ProjectData.SetProjectError(ex);
                    ProjectData.ClearProjectError();
                }

                td.RegistrationInfo.Description = "SOLMEREN-Inventory";
                // Battery power neither blocks a start nor stops a run in progress.
                td.Settings.StopIfGoingOnBatteries = false;
                td.Settings.DisallowStartIfOnBatteries = false;
                td.Settings.AllowHardTerminate = true;
                // AllowHardTerminate lets the scheduler end a run that is still going after three
                // hours.
                td.Settings.ExecutionTimeLimit = TimeSpan.FromHours(3);
                // A start that was missed, for example while the machine was off, runs as soon as
                // it can instead of waiting for the next day.
                td.Settings.StartWhenAvailable = true;
                td.Settings.Enabled = true;

                DateTime d = System.DateTime.Today;
                // Only the hour and minute of the configured start time are used; seconds and any
                // date part are dropped. For example, "14:30:45" gives today at 14:30:00.
                TimeSpan ts_h = TimeSpan.FromHours(Conversions.ToDate(Module1.Schedule_Inventory_StartTime).Hour);
                DateTime n = d + ts_h + TimeSpan.FromMinutes(Conversions.ToDate(Module1.Schedule_Inventory_StartTime).Minute);
                n = DateTime.SpecifyKind(n, DateTimeKind.Local);

                DailyTrigger trigger = new DailyTrigger(1);
                trigger.StartBoundary = DateAndTime.Now.AddSeconds(Wait);
                // This is a checked narrowing, so a recurrence of more than 32767 days throws an
                // OverflowException. It is not caught here, so registration does not happen.
                trigger.DaysInterval = checked((short)Module1.Schedule_Inventory_RecurDays);
                // The scheduler adds a random delay of up to this many minutes to each start. This
                // spreads out runs on machines that share the same configured time.
                trigger.RandomDelay = TimeSpan.FromMinutes(Module1.Schedule_Inventory_Delay);
                // The start that takes effect is today's date at the configured hour and minute.
                // This assignment replaces the value set from the current time plus Wait a few
                // lines above.
                trigger.StartBoundary = n;
                td.Triggers.Add(trigger);

                d = td.Triggers[0].StartBoundary;
                d.ToUniversalTime();

                // The task runs as SYSTEM under the service-account logon, so no password is
                // passed. CreateOrUpdate replaces any existing task of the same name, so rerunning
                // this never creates a duplicate.
                ts.RootFolder.RegisterTaskDefinition(TaskName, td
                    , TaskCreation.CreateOrUpdate, "SYSTEM", null
                    , TaskLogonType.ServiceAccount, null);
            }
            return ret;
        }

        public static bool Delete_Schedule_Task(string TaskName)
        {
            bool ret = true;
            try
            {
                using (TaskService ts = new TaskService())
                {
                    // The second argument makes a missing task throw. Deleting a task that does
                    // not exist therefore returns false and logs an error.
                    ts.RootFolder.DeleteTask(TaskName, true);
                }
                Module1.Log("Scheduled Task Deleted: " + TaskName);
            }
            catch (Exception ex)
            {
                ProjectData.SetProjectError(ex);
                Exception error_Renamed = ex;
                ret = false;
                Module1.Log("Scheduled Task ERROR Deleting: " + TaskName + " " + error_Renamed.Message);
                ProjectData.ClearProjectError();
            }
            return ret;
        }
    }

    [StandardModule]
    sealed partial class XML
    {
        /// <summary>
        /// Each markup-significant character is replaced by a fixed token. The tokens contain none
        /// of the five characters, so the order of the replacements does not change the result.
        /// Reading the data back means replacing each token with its character again. A null string
        /// throws.
        /// </summary>
        static void XML_Encode_String(ref string S)
        {
            S = S.Replace("&", "xFABC1");
            S = S.Replace("<", "xFABC2");
            S = S.Replace(">", "xFABC3");
            S = S.Replace("'", "xFABC4");
            S = S.Replace("\"", "xFABC5");
        }

        public static string structToXML(ref object obj)
        {
            StringWriter xString = new StringWriter();
            // The object is dispatched by a substring of its runtime type name, so the checks are
            // tested in order. A type whose name contains more than one of these substrings is
            // handled by the first branch that matches.
            if (obj.GetType().ToString().Contains("SW_Rec"))
            {
                // The array is passed by reference, so any changes the encoder makes to elements
                // are already in obj when it is serialized next.
                XML_Encode_SW((Module1.SW_Rec_Type[])obj);
                XmlSerializer xser = new XmlSerializer(obj.GetType());
                xser.Serialize(xString, RuntimeHelpers.GetObjectValue(obj));
            }
            else
            {
                if (obj.GetType().ToString().Contains("System_Rec"))
                {
                    // The cast unboxes a copy of the struct. Only changes that reach objects
                    // shared with obj, such as its arrays, can show up in the serialized output.
                    XML_Encode_HW((Module1.System_Rec_Type)RuntimeHelpers.GetObjectValue(obj));
                    XmlSerializer xser = new XmlSerializer(obj.GetType());
                    xser.Serialize(xString, RuntimeHelpers.GetObjectValue(obj));
                }
                else
                {
                    if (obj.GetType().ToString().Contains("Feature_Rec"))
                    {
                        XML_Encode_Feature((Module1.Feature_Rec_Type[])obj);
                        XmlSerializer xser = new XmlSerializer(obj.GetType());
                        xser.Serialize(xString, RuntimeHelpers.GetObjectValue(obj));
                    }
                    else
                    {
                        if (obj.GetType().ToString().Contains("User_Rec"))
                        {
                            XML_Encode_User((Module1.User_Rec_Type[])obj);
                            XmlSerializer xser = new XmlSerializer(obj.GetType());
                            xser.Serialize(xString, RuntimeHelpers.GetObjectValue(obj));
                        }
                        else
                        {
                            if (obj.GetType().ToString().Contains("TasksAction_Structure_Type"))
                            {
                                XML_Encode_TaskAction((Module1.TasksAction_Structure_Type[])obj);
                                XmlSerializer xser = new XmlSerializer(obj.GetType());
                                xser.Serialize(xString, RuntimeHelpers.GetObjectValue(obj));
                            }
                            else
                            {
                                if (obj.GetType().ToString().Contains("WU_Structure_Type"))
                                {
                                    XML_Encode_WU((Module1.WU_Structure_Type[])obj);
                                    XmlSerializer xser = new XmlSerializer(obj.GetType());
                                    xser.Serialize(xString, RuntimeHelpers.GetObjectValue(obj));
                                }
                                else
                                {
                                    // Both branches serialize the object unchanged. Types not
                                    // listed above get no character encoding before serialization.
                                    if (obj.GetType().ToString().Contains("Array"))
                                    {
                                        XmlSerializer xser = new XmlSerializer(obj.GetType());
                                        xser.Serialize(xString, RuntimeHelpers.GetObjectValue(obj));
                                    }
                                    else
                                    {
                                        XmlSerializer xser = new XmlSerializer(obj.GetType());
                                        xser.Serialize(xString, RuntimeHelpers.GetObjectValue(obj));
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // StringWriter serializes with a UTF-16 encoding, so the XML declaration names utf-16.
            return xString.ToString();
        }

        public static object XMLToStruct(string xString, Type type)
        {
            XmlSerializer xser = new XmlSerializer(type);
            // A document that contains a DOCTYPE raises an XmlException, and with no resolver no
            // external resources are fetched.
            XmlReaderSettings settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };
            XmlReader xreader = XmlReader.Create(new StringReader(xString), settings);
            // Input that does not match the shape of the given type raises an
            // InvalidOperationException that reaches the caller. The result must be cast back to
            // that type.
            object obj = xser.Deserialize(xreader);
            return obj;
        }

    }
}
