/*
 * Gathers hardware and system inventory from WMI, storing typed records in System_Rec and queueing
 * SQL statements in Sql_Str for each record. Every query goes through Wmi_Query, which logs
 * failures and returns an empty array. Wmi_Show also writes a text dump per class. Wmi_Record
 * fills a struct's public fields by reflection from properties read through Wmi_Text and Wmi_List.
 * Some Show methods only dump a class to file, some only fill System_Rec, and others also queue
 * database statements through Sql_Add.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data.SqlClient;
using System.DirectoryServices;
using System.Linq;
using System.Management;
using System.Reflection;
using Microsoft.VisualBasic.CompilerServices;

namespace SelraRex
{
    public static partial class Module1
    {
        public static void ShowBaseboardInfo()
        {
            // The record array is replaced on every call, and no SQL is queued for base boards
            // here.
            System_Rec.BaseBoards_Rec_Array = Wmi_Records<BaseBoards_Type>("Win32_BaseBoard");
        }

        public static void ShowDiskDriveInfo()
        {
            // Each disk record gets its statements from DB_SQL_HW_PhysicalDisks, appended to
            // Sql_Str in the order WMI returned the drives.
            System_Rec.PhysicalDiskDrives_Rec_Array = Wmi_Records<PhysicalDiskDrives_Type>("Win32_DiskDrive");
            foreach (PhysicalDiskDrives_Type Disk in System_Rec.PhysicalDiskDrives_Rec_Array)
                Sql_Add(DB_SQL_HW_PhysicalDisks(Disk));
        }

        public static void ShowPhysicalMemoryInfo()
        {
            Wmi_Show("Win32_PhysicalMemory");
        }

        public static void ShowPhysicalMemoryConfigurations()
        {
            Wmi_Show("Win32_PhysicalMemoryArray");
        }

        public static void ShowMemoryDevicesInfo()
        {
            // The alias fills the record's Size field from the WMI Capacity property, since the
            // names differ; every other field is read by its own name.
            System_Rec.MemDevice_Rec_Array = Wmi_Records<MemDevice_Type>("Win32_PhysicalMemory", "Size=Capacity");
            foreach (MemDevice_Type Mem in System_Rec.MemDevice_Rec_Array)
                Sql_Add(DB_SQL_MemoryDevice(Mem));
        }

        public static void ShowDesktopMonitorInfo()
        {
            Wmi_Show("Win32_DesktopMonitor");
        }

        public static void ShowKeyboardInfo()
        {
            System_Rec.KeyBoards_Rec_Array = Wmi_Records<KeyBoards_Type>("Win32_Keyboard");
            foreach (KeyBoards_Type KeyBoard in System_Rec.KeyBoards_Rec_Array)
                Sql_Add(DB_SQL_KeyBoards(KeyBoard));
        }

        public static void ShowOnboardDevicesInfo()
        {
            // SKUNumber is read from WMI's SKU property; with no instances the array is empty and
            // the loop queues nothing.
            System_Rec.OnboardDevices_Rec_Array = Wmi_Records<OnboardDevices_Type>("Win32_OnBoardDevice", "SKUNumber=SKU");
            foreach (OnboardDevices_Type Device in System_Rec.OnboardDevices_Rec_Array)
                Sql_Add(DB_SQL_OnboardDevices(Device));
        }

        public static void ShowParallelPortInfo()
        {
            // Only the record array is filled; no statements are queued for parallel ports.
            System_Rec.ParallelPorts__Rec_Array = Wmi_Records<ParallelPorts_Type>("Win32_ParallelPort");
        }

        public static void ShowPointingDevicesInfo()
        {
            Wmi_Show("Win32_PointingDevice");
        }

        public static void ShowPortConnectorInfo()
        {
            Wmi_Show("Win32_PortConnector");
        }

        public static void ShowSystemEnclosure()
        {
            // ChassisTypes is a WMI array, so the field receives its items joined with ";", for
            // example "3" for a single value.
            System_Rec.Enclosure_Rec_Array = Wmi_Records<Enclosure_Type>("Win32_SystemEnclosure", "ChassisType=ChassisTypes");
            foreach (Enclosure_Type Enclosure in System_Rec.Enclosure_Rec_Array)
                Sql_Add(DB_SQL_Enclosures(Enclosure));
        }

        public static void ShowVideoResolutionsInfo()
        {
            Wmi_Show("CIM_VideoControllerResolution");
        }

        public static void ShowProcessorInfo()
        {
            // Three aliases map record fields to differently named WMI properties: MaxClockSpeed,
            // ExtClock and LastErrorCode.
            System_Rec.Processor_Rec_Array = Wmi_Records<Processor_Type>("Win32_Processor", "MaximumClockSpeed=MaxClockSpeed", "ExternalClockSpeed=ExtClock", "ErrorCode=LastErrorCode");
            foreach (Processor_Type Processor in System_Rec.Processor_Rec_Array)
                Sql_Add(DB_SQL_Processors(Processor));
        }

        public static void ShowSerialPortConfigurations()
        {
            Wmi_Show("Win32_SerialPortConfiguration");
        }

        public static void ShowSerialPortInfo()
        {
            System_Rec.SerialPorts_Rec_Array = Wmi_Records<SerialPorts_Type>("Win32_SerialPort");
        }

        public static void ShowSoundCardInfo()
        {
            System_Rec.SoundCards_Rec_Array = Wmi_Records<SoundCards_Type>("Win32_SoundDevice");
        }

        public static void ShowVideoAdaptersInfo()
        {
            // Only the record array is filled; the aliases rename four fields, and
            // InstalledDisplayDrivers, an array, arrives as one ";"-joined string.
            System_Rec.VideoAdapters_Rec_Array = Wmi_Records<VideoAdapters_Type>("Win32_VideoController", "Manufacturer=AdapterCompatibility", "AdapterDAC_Type=AdapterDACType", "DriverFiles=InstalledDisplayDrivers", "VideoMode=VideoModeDescription");
        }

        public static void ShowBatteryInfo()
        {
            // DesignVoltage supplies the Voltage field before each battery's statements are
            // queued.
            System_Rec.Batteries_Rec_Array = Wmi_Records<Batteries_Type>("Win32_Battery", "Voltage=DesignVoltage");
            foreach (Batteries_Type Battery in System_Rec.Batteries_Rec_Array)
                Sql_Add(DB_SQL_Battery(Battery));
        }

        public static void ShowBIOSInfo()
        {
            // SerialNumber fills the Serial field; the BIOS class is also read again by
            // ShowSystemInformation for System_Rec.Serial.
            System_Rec.BIOS_Rec_Array = Wmi_Records<BIOS_Type>("Win32_BIOS", "Serial=SerialNumber");
            foreach (BIOS_Type BIOS in System_Rec.BIOS_Rec_Array)
                Sql_Add(DB_SQL_BIOS(BIOS));
        }

        public static void ShowCacheMemoryInfo()
        {
            Wmi_Show("Win32_CacheMemory");
        }

        /// <summary>
        /// IPv4 and IPv6 addresses and subnets are split from WMI's mixed lists; the DNS servers
        /// come from the search order.
        /// </summary>
        public static void ShowNetworkAdapterConfiguration()
        {
            // Records are collected in a list because each one is finished by hand after
            // Wmi_Record, before its statements are queued.
            List<NetworkAdapters_Type> Adapters = new List<NetworkAdapters_Type>();
            foreach (ManagementBaseObject Obj in Wmi_Show("Win32_NetworkAdapterConfiguration"))
            {
                // The instances come from Wmi_Show, so the text dump and the records share one
                // query.
                NetworkAdapters_Type Adapter = Wmi_Record<NetworkAdapters_Type>(Obj, "MAC=MACAddress", "IP_Enabled=IPEnabled", "IP_Default_Gateway=DefaultIPGateway",
                    "IP_Gateway_Cost_Metric=GatewayCostMetric", "DHCP_Enabled=DHCPEnabled", "DHCP_Server=DHCPServer", "DHCP_LeaseObtained=DHCPLeaseObtained",
                    "DHCP_LeaseExpired=DHCPLeaseExpires", "Netbios_Options=TcpipNetbiosOptions", "DNS_Domain=DNSDomain", "DNS_Hostname=DNSHostName",
                    "DNS_DomainSuffixSearchOrder=DNSDomainSuffixSearchOrder", "DNS_Enabled_For_WINS=DNSEnabledForWINSResolution",
                    "DNS_Enabled_Domain_Registration=DomainDNSRegistrationEnabled", "DNS_Enabled_Full_Registration=FullDNSRegistrationEnabled",
                    "WINS_Enable_LMHosts=WINSEnableLMHostsLookup", "WINS_Primary=WINSPrimaryServer", "WINS_Secondary=WINSSecondaryServer",
                    "Database_Path=DatabasePath", "IP_Filter_Security_Enabled=IPFilterSecurityEnabled", "Tcp_Window_Size=TcpWindowSize");
                // These three are read as lists rather than joined text because their items must
                // be sorted or picked by position.
                string[] Addresses = Wmi_List(Obj, "IPAddress");
                string[] Subnets = Wmi_List(Obj, "IPSubnet");
                string[] DNS = Wmi_List(Obj, "DNSServerSearchOrder");
                Adapter.IPv4_Address = string.Join(";", Addresses.Where(a => !a.Contains(":")));
                Adapter.IPv6_Address = string.Join(";", Addresses.Where(a => a.Contains(":")));
                Adapter.IPv4_Subnet = string.Join(";", Subnets.Where(a => a.Contains(".")));
                Adapter.IPv6_Subnet = string.Join(";", Subnets.Where(a => !a.Contains(".")));
                // Only the first three DNS servers are kept; missing positions become "" so the
                // fields are never null.
                Adapter.DNS_Primary = DNS.Length > 0 ? DNS[0] : "";
                Adapter.DNS_Secondary = DNS.Length > 1 ? DNS[1] : "";
                Adapter.DNS_Tertiary = DNS.Length > 2 ? DNS[2] : "";
                Adapters.Add(Adapter);
                Sql_Add(DB_SQL_NetworkAdapters(Adapter));
            }
            // The array is assigned only after the loop, when every adapter is complete.
            System_Rec.NetworkAdapters_Rec_Array = Adapters.ToArray();
        }

        public static void ShowModemInfo()
        {
            Wmi_Show("Win32_POTSModem");
        }

        /// <summary>
        /// The system's own values that DB_Do_Systems(false) writes, and its logical disks.
        /// </summary>
        public static void ShowSystemInformation()
        {
            // Computer and OS go through Wmi_Show and are dumped to file; the other classes use
            // Wmi_Query and are not. FirstOrDefault gives null when a class has no instances, and
            // Wmi_Text turns a null object into "".
            ManagementBaseObject Computer = Wmi_Show("Win32_ComputerSystem").FirstOrDefault();
            ManagementBaseObject OS = Wmi_Show("Win32_OperatingSystem").FirstOrDefault();
            ManagementBaseObject Product = Wmi_Query("Win32_ComputerSystemProduct").FirstOrDefault();
            ManagementBaseObject MemoryArray = Wmi_Query("Win32_PhysicalMemoryArray").FirstOrDefault();
            ManagementBaseObject Licensing = Wmi_Query("SoftwareLicensingService").FirstOrDefault();
            System_Rec.Manufacturer_Name = Wmi_Text(Computer, "Manufacturer");
            System_Rec.Model = Wmi_Text(Computer, "Model");
            System_Rec.DomainRole = Wmi_Text(Computer, "DomainRole");
            System_Rec.Memory = Wmi_Text(Computer, "TotalPhysicalMemory");
            System_Rec.Serial = Wmi_Text(Wmi_Query("Win32_BIOS").FirstOrDefault(), "SerialNumber");
            // Only the first chassis type is kept; with no enclosure, Wmi_List returns an empty
            // array and the value becomes "".
            System_Rec.ChassisType = Wmi_List(Wmi_Query("Win32_SystemEnclosure").FirstOrDefault(), "ChassisTypes").FirstOrDefault() ?? "";
            System_Rec.Version = Wmi_Text(Product, "Version");
            System_Rec.MemoryMax = Wmi_Text(MemoryArray, "MaxCapacity");
            // Prefixing "0" keeps the conversion valid when the property is missing: "" becomes
            // "0", and "4" becomes "04", which is 4.
            int Banks = Conversions.ToInteger("0" + Wmi_Text(MemoryArray, "MemoryDevices"));
            int Used = Wmi_Query("Win32_PhysicalMemory").Length;
            System_Rec.MemoryBanks = Banks.ToString();
            System_Rec.MemoryBanks_Used = Used.ToString();
            // Free banks are clamped at zero: with 4 banks and 2 modules it is 2, and with Banks 0
            // because the property was absent, it stays 0.
            System_Rec.MemoryBanks_Free = Math.Max(Banks - Used, 0).ToString();
            System_Rec.OperatingSystem = Wmi_Text(OS, "Caption");
            System_Rec.OS_Description = Wmi_Text(OS, "Description");
            System_Rec.OSArchitecture = Wmi_Text(OS, "OSArchitecture");
            System_Rec.OSVersion = Wmi_Text(OS, "Version");
            System_Rec.ServicePack = Wmi_Text(OS, "CSDVersion");
            System_Rec.ProductKey = Wmi_Text(OS, "SerialNumber");
            System_Rec.ProductKeyOEM = Wmi_Text(Licensing, "OA3xOriginalProductKey");
            // The key is opened with execute access only to read ReleaseId, and it is closed right
            // after the read.
            long Handle = Get_Reg_Handle(HKEY_LOCAL_MACHINE, @"SOFTWARE\Microsoft\Windows NT\CurrentVersion", KEY_EXECUTE, true);
            System_Rec.OSReleaseID = Get_Reg_Val(Handle, "ReleaseId");
            RegCloseKey((IntPtr)Handle);
            System_Rec.IEVersion = Temp_WebBrowser.Version.ToString();
            System_Rec.SystemDrive = SystemDrive;

            List<LogicalDisks_Type> Disks = new List<LogicalDisks_Type>();
            // Logical disks go through Wmi_Show as well, so they are dumped to file beside being
            // recorded.
            foreach (ManagementBaseObject Obj in Wmi_Show("Win32_LogicalDisk"))
            {
                LogicalDisks_Type Disk = new LogicalDisks_Type();
                Disk.DeviceID = Wmi_Text(Obj, "DeviceID");
                Disk.FileSystem = Wmi_Text(Obj, "FileSystem");
                // Drive letters are compared ignoring case, so "c:" matches a SystemDrive of "C:".
                Disk.IsSystemDrive = string.Equals(Disk.DeviceID, SystemDrive, StringComparison.OrdinalIgnoreCase);
                // Megabytes: bytes do not fit the record's integers.
                Disk.Size = (int)(Conversions.ToLong("0" + Wmi_Text(Obj, "Size")) / 1048576);
                // For example, 500107862016 bytes divided by 1048576 gives 476940 MB after the
                // integer division drops the remainder.
                Disk.FreeSpace = (int)(Conversions.ToLong("0" + Wmi_Text(Obj, "FreeSpace")) / 1048576);
                Disks.Add(Disk);
                // Unlike the other methods, this adds a single statement straight to Sql_Str
                // rather than going through Sql_Add.
                Sql_Str.Add(DB_SQL_LogicalDisks(Disk.DeviceID, Disk.IsSystemDrive, Disk.FileSystem, Disk.Size.ToString(), Disk.FreeSpace.ToString()));
            }
            System_Rec.LogicalDisk_Rec_Array = Disks.ToArray();
        }

        /// <summary>
        /// The computer's description in the directory, or MISSING when there is none.
        /// </summary>
        public static string Get_System_AD_Description()
        {
            try
            {
                // No search is made when the domain name is "WorkGroup", and the method returns
                // MISSING.
                if (Get_ADDomainName() != "WorkGroup")
                {
                    // With no search root the searcher uses the current domain; the filter matches
                    // a computer object whose name equals SystemName.
                    using (DirectorySearcher Searcher = new DirectorySearcher("(&(objectCategory=computer)(name=" + SystemName + "))"))
                    {
                        SearchResult Result = Searcher.FindOne();
                        // A result without a description value falls through to MISSING, as does
                        // no result at all.
                        if (Result != null && Result.Properties["description"].Count > 0)
                            return Conversions.ToString(Result.Properties["description"][0]);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any directory or lookup failure is logged and cleared, so callers get MISSING
                // instead of an exception.
                ProjectData.SetProjectError(ex);
                Log("Get_System_AD_Description: " + ex.Message);
                ProjectData.ClearProjectError();
            }
            return "MISSING";
        }

        private static void Sql_Add(StringCollection Statements)
        {
            // Statements keep their order, appended after whatever Sql_Str already holds.
            foreach (string Statement in Statements)
                Sql_Str.Add(Statement);
        }

        /// <summary>
        /// The values of the statements in Sql_Str, passed by DB_do with the batch.
        /// </summary>
        internal static List<SqlParameter> Sql_Parameters = new List<SqlParameter>();

        /// <summary>
        /// The parameter name that stands for Value in a statement of Sql_Str; equal values share one.
        /// </summary>
        private static string Sql_Value(object Value)
        {
            // The value is compared as text, so equal numbers and strings share one parameter.
            string Text = Convert.ToString(Value) ?? "";
            // A linear search over all parameters so far; the first with the same text is reused.
            SqlParameter Parameter = Sql_Parameters.Find(Known => Equals(Known.Value, Text));
            if (Parameter == null)
            {
                // The name uses the current count, so the first is "@Sql_Value0" and the next
                // "@Sql_Value1", and no name repeats while the list only grows.
                Parameter = new SqlParameter("@Sql_Value" + Sql_Parameters.Count, Text);
                Sql_Parameters.Add(Parameter);
            }
            return Parameter.ParameterName;
        }

        private static ManagementBaseObject[] Wmi_Query(string Class)
        {
            try
            {
                // The query selects every property of every instance of the class.
                using (ManagementObjectSearcher Searcher = new ManagementObjectSearcher("SELECT * FROM " + Class))
                    return Searcher.Get().Cast<ManagementBaseObject>().ToArray();
            }
            catch (Exception ex)
            {
                // Any failure, such as an unknown class or access denied, is logged and becomes an
                // empty array, so callers simply loop over nothing.
                ProjectData.SetProjectError(ex);
                Log("WMI " + Class + ": " + ex.Message);
                ProjectData.ClearProjectError();
                return new ManagementBaseObject[0];
            }
        }

        /// <summary>
        /// The instances of a WMI class, written to "&lt;class&gt;.txt" in Outfile_HWDir() when
        /// there are any.
        /// </summary>
        private static ManagementBaseObject[] Wmi_Show(string Class)
        {
            ManagementBaseObject[] Instances = Wmi_Query(Class);
            string Contents = "";
            foreach (ManagementBaseObject Obj in Instances)
            {
                // Each instance starts with a "[Class]" header followed by one Name=Value line per
                // property, arrays joined with ";".
                Contents = Contents + "[" + Class + "]\r\n";
                foreach (PropertyData Property in Obj.Properties)
                    Contents = Contents + Property.Name + "=" + Wmi_Text(Obj, Property.Name) + "\r\n";
            }
            // No file is written for a class with no instances, though the empty array is still
            // returned.
            if (Instances.Length > 0)
                DisplayOutput(Outfile_HWDir() + @"\" + Class + ".txt", Contents, false);
            return Instances;
        }

        private static T[] Wmi_Records<T>(string Class, params string[] Aliases) where T : struct
        {
            // Each instance becomes one record with the same aliases, in WMI order.
            return Wmi_Show(Class).Select(Obj => Wmi_Record<T>(Obj, Aliases)).ToArray();
        }

        /// <summary>
        /// A record whose fields take the WMI properties of the same name, or of the name an
        /// alias "Field=Property" gives. Flags are '1' for true and '0' otherwise.
        /// </summary>
        private static T Wmi_Record<T>(ManagementBaseObject Obj, params string[] Aliases) where T : struct
        {
            // The struct is boxed so that FieldInfo.SetValue changes the boxed copy; setting
            // fields on an unboxed T would change only a temporary copy.
            object Record = new T();
            foreach (FieldInfo Field in typeof(T).GetFields())
            {
                // The alias must begin with the full field name and "=", so for field Size the
                // alias "Size=Capacity" matches and the property read is "Capacity".
                string Alias = Aliases.FirstOrDefault(a => a.StartsWith(Field.Name + "="));
                string Value = Wmi_Text(Obj, Alias == null ? Field.Name : Alias.Substring(Field.Name.Length + 1));
                // Fields of other types are left at their default value.
                if (Field.FieldType == typeof(string))
                    Field.SetValue(Record, Value);
                else if (Field.FieldType == typeof(char))
                    Field.SetValue(Record, string.Equals(Value, "True", StringComparison.OrdinalIgnoreCase) ? '1' : '0');
            }
            return (T)Record;
        }

        /// <summary>
        /// A property as text ("" when absent); an array's items are joined with ";".
        /// </summary>
        private static string Wmi_Text(ManagementBaseObject Obj, string Property)
        {
            return string.Join(";", Wmi_List(Obj, Property));
        }

        private static string[] Wmi_List(ManagementBaseObject Obj, string Property)
        {
            object Value = null;
            // Reading a property the class lacks throws ManagementException, which is swallowed,
            // so such a field ends up as "".
            try
            {
                if (Obj != null)
                    Value = Obj[Property];
            }
            catch (ManagementException)
            {
            }
            // Both a null object and a null property value yield an empty array, which Wmi_Text
            // joins to "".
            if (Value == null)
                return new string[0];
            if (Value is Array Items)
                return Items.Cast<object>().Select(i => Conversions.ToString(i)).ToArray();
            return new[] { Conversions.ToString(Value) };
        }
    }
}
