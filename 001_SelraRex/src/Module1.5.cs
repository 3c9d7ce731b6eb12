using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;
using System;
using System.Collections.Specialized;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;

namespace SelraRex
{
    public static partial class Module1
    {

        public static int DB_Do_Systems_Software_Updates(SW_Rec_Type SW, int Systems_ID)
        {
            int Software_ID = default;
            int Systems_Software_ID = default;
            SqlCommand SOLMEREN_SQL_Cmd = SQL_Connection.CreateCommand();
            int Systems_Software_Updates_ID = -1;

            if ((Operators.CompareString(SW.Profile, "", false) != 0))
            {
                SW.Profile = SW.Profile.Replace("\\NTUser.Dat", "");

                if ((SW.Profile.LastIndexOf("\\") != -1))
                {
                    SW.Profile = SW.Profile.Substring(SW.Profile.LastIndexOf("\\") + 1);
                }
            }


            string format = "yyyymmdd";

            if ((!DateTime.TryParseExact(SW.InstallDate, format, new CultureInfo("en-US"), DateTimeStyles.None, out DateTime result)))
            {
                SW.InstallDate = "";
            }

            if (DB_Version.StartsWith("8.2.5"))
            {
                try
                {
                    SOLMEREN_SQL_Cmd.Transaction = SQL_Transaction;
                    SOLMEREN_SQL_Cmd.Parameters.Clear();
                    SOLMEREN_SQL_Cmd.CommandText = "Select Software_ID FROM Software WHERE DisplayName=@ParentName OR ProductCode=@ParentName";
                    SOLMEREN_SQL_Cmd.Parameters.AddWithValue("@ParentName", SW.ParentName ?? "");
                    SQL_Datareader = SOLMEREN_SQL_Cmd.ExecuteReader();
                    while (SQL_Datareader.Read())
                    {
                        Software_ID = Conversions.ToInteger(SQL_Datareader[0]);
                    }

                    SQL_Datareader.Close();
                    SOLMEREN_SQL_Cmd.Transaction = SQL_Transaction;
                    SOLMEREN_SQL_Cmd.Parameters.Clear();
                    SOLMEREN_SQL_Cmd.CommandText = "Select Systems_Software_ID FROM Systems_Software WHERE Software_ID=@Software_ID AND Systems_ID=@Systems_ID";
                    SOLMEREN_SQL_Cmd.Parameters.AddWithValue("@Software_ID", Software_ID);
                    SOLMEREN_SQL_Cmd.Parameters.AddWithValue("@Systems_ID", Systems_ID);
                    SQL_Datareader = SOLMEREN_SQL_Cmd.ExecuteReader();
                    while (SQL_Datareader.Read())
                    {
                        Systems_Software_ID = Conversions.ToInteger(SQL_Datareader[0]);
                    }

                    SQL_Datareader.Close();

                    if (Systems_Software_ID == 0)
                    {
                        SW_Rec_Type SW2 = Empty_Software_Rec();
                        SW2.Manufacturers_ID = SW.Manufacturers_ID;
                        SW2.IsSystemComponent = '1';
                        SW2.DisplayName = SW.ParentName;

                        if (Software_ID == 0)
                        {
                            Software_ID = DB_Do_Software(SW2);
                        }

                        SW2.Software_ID = Software_ID;
                        Systems_Software_ID = DB_Do_Systems_Software(SW2, Systems_ID);
                    }

                    string str;

                    str = "UPDATE Systems_Software_Updates SET Last_ScanTime=@Now,InstallDate=@InstallDate,InstallLocation=@InstallLocation,InstallSource=@InstallSource,LocalInstallSource=@LocalInstallSource,UninstallString=@UninstallString,Profile=@Profile,Active='1'  WHERE (Systems_ID=@Systems_ID AND Software_ID=@Software_ID AND Systems_Software_ID=@Systems_Software_ID) IF @@ROWCOUNT=0  INSERT INTO Systems_Software_Updates (Systems_ID,Software_ID,ParentSoftware_ID,Systems_Software_ID,First_ScanTime,Last_ScanTime,InstallDate,InstallLocation,InstallSource,LocalInstallSource,UninstallString,Profile,Active)  VALUES (@Systems_ID,@Software_ID,@ParentSoftware_ID,@Systems_Software_ID,@Now,@Now,@InstallDate,@InstallLocation,@InstallSource,@LocalInstallSource,@UninstallString,@Profile,'1')";
                    SOLMEREN_SQL_Cmd.Transaction = SQL_Transaction;
                    SOLMEREN_SQL_Cmd.Parameters.Clear();
                    SOLMEREN_SQL_Cmd.CommandText = str;
                    SOLMEREN_SQL_Cmd.Parameters.AddWithValue("@Now", DateTime.Now.ToString("yyyy-MM-dd HH':'mm':'ss"));
                    SOLMEREN_SQL_Cmd.Parameters.AddWithValue("@InstallDate", SW.InstallDate ?? "");
                    SOLMEREN_SQL_Cmd.Parameters.AddWithValue("@InstallLocation", SW.InstallLocation ?? "");
                    SOLMEREN_SQL_Cmd.Parameters.AddWithValue("@InstallSource", SW.InstallSource ?? "");
                    SOLMEREN_SQL_Cmd.Parameters.AddWithValue("@LocalInstallSource", SW.LocalInstallSource ?? "");
                    SOLMEREN_SQL_Cmd.Parameters.AddWithValue("@UninstallString", SW.UninstallString ?? "");
                    SOLMEREN_SQL_Cmd.Parameters.AddWithValue("@Profile", SW.Profile ?? "");
                    SOLMEREN_SQL_Cmd.Parameters.AddWithValue("@Systems_ID", Systems_ID);
                    SOLMEREN_SQL_Cmd.Parameters.AddWithValue("@Software_ID", SW.Software_ID);
                    SOLMEREN_SQL_Cmd.Parameters.AddWithValue("@ParentSoftware_ID", Software_ID);
                    SOLMEREN_SQL_Cmd.Parameters.AddWithValue("@Systems_Software_ID", Systems_Software_ID);
                    SQL_Datareader = SOLMEREN_SQL_Cmd.ExecuteReader();
                    while (SQL_Datareader.Read())
                    {
                        Log(Conversions.ToString(SQL_Datareader[0]));
                    }
                    SQL_Datareader.Close();

                    SOLMEREN_SQL_Cmd.Transaction = SQL_Transaction;
                    SOLMEREN_SQL_Cmd.Parameters.Clear();
                    SOLMEREN_SQL_Cmd.CommandText = "Select Systems_Software_Updates_ID FROM Systems_Software_Updates WHERE Systems_ID=@Systems_ID AND Software_ID=@Software_ID AND Systems_Software_ID=@Systems_Software_ID";
                    SOLMEREN_SQL_Cmd.Parameters.AddWithValue("@Systems_ID", Systems_ID);
                    SOLMEREN_SQL_Cmd.Parameters.AddWithValue("@Software_ID", SW.Software_ID);
                    SOLMEREN_SQL_Cmd.Parameters.AddWithValue("@Systems_Software_ID", SW.Systems_Software_ID);
                    SQL_Datareader = SOLMEREN_SQL_Cmd.ExecuteReader();

                    while (SQL_Datareader.Read())
                    {
                        Systems_Software_Updates_ID = Conversions.ToInteger(SQL_Datareader[0]);
                    }

                    SQL_Datareader.Close();
                }
                catch (Exception ex)
                {
                    ProjectData.SetProjectError(ex);
                    Exception err = ex;
                    Systems_Software_Updates_ID = -1;
                    Log("DB_Do_Systems_Software_Updates: " + err.Message);
                    ProjectData.ClearProjectError();
                }
            }
            else
            {
                try
                {
                    SOLMEREN_SQL_Cmd.Transaction = SQL_Transaction;
                    SOLMEREN_SQL_Cmd.Parameters.Clear();
                    SOLMEREN_SQL_Cmd.CommandText = "Select Software_ID FROM Software WHERE DisplayName=@ParentName OR ProductCode=@ParentName";
                    SOLMEREN_SQL_Cmd.Parameters.AddWithValue("@ParentName", SW.ParentName ?? "");
                    SQL_Datareader = SOLMEREN_SQL_Cmd.ExecuteReader();

                    while (SQL_Datareader.Read())
                    {
                        Software_ID = Conversions.ToInteger(SQL_Datareader[0]);
                    }

                    SQL_Datareader.Close();

                    SOLMEREN_SQL_Cmd.Transaction = SQL_Transaction;
                    SOLMEREN_SQL_Cmd.Parameters.Clear();
                    SOLMEREN_SQL_Cmd.CommandText = "Select Systems_Software_ID FROM Systems_Software WHERE Software_ID=@Software_ID AND Systems_ID=@Systems_ID";
                    SOLMEREN_SQL_Cmd.Parameters.AddWithValue("@Software_ID", Software_ID);
                    SOLMEREN_SQL_Cmd.Parameters.AddWithValue("@Systems_ID", Systems_ID);
                    SQL_Datareader = SOLMEREN_SQL_Cmd.ExecuteReader();

                    while (SQL_Datareader.Read())
                    {
                        Systems_Software_ID = Conversions.ToInteger(SQL_Datareader[0]);
                    }

                    SQL_Datareader.Close();

                    if (Systems_Software_ID == 0)
                    {
                        SW_Rec_Type SW2 = Empty_Software_Rec();
                        SW2.Manufacturers_ID = SW.Manufacturers_ID;
                        SW2.IsSystemComponent = '1';
                        SW2.DisplayName = SW.ParentName;

                        if (Software_ID == 0)
                        {
                            Software_ID = DB_Do_Software(SW2);
                        }

                        SW2.Software_ID = Software_ID;
                        Systems_Software_ID = DB_Do_Systems_Software(SW2, Systems_ID);
                    }

                    string str;

                    str = "UPDATE Systems_Software_Updates SET Last_ScanTime=@Now,InstallDate=@InstallDate,InstallLocation=@InstallLocation,InstallSource=@InstallSource,LocalInstallSource=@LocalInstallSource,UninstallString=@UninstallString,Active='1'  WHERE (Systems_ID=@Systems_ID AND Software_ID=@Software_ID AND Systems_Software_ID=@Systems_Software_ID) IF @@ROWCOUNT=0  INSERT INTO Systems_Software_Updates (Systems_ID,Software_ID,ParentSoftware_ID,Systems_Software_ID,First_ScanTime,Last_ScanTime,InstallDate,InstallLocation,InstallSource,LocalInstallSource,UninstallString,Active)  VALUES (@Systems_ID,@Software_ID,@ParentSoftware_ID,@Systems_Software_ID,@Now,@Now,@InstallDate,@InstallLocation,@InstallSource,@LocalInstallSource,@UninstallString,'1')";
                    SOLMEREN_SQL_Cmd.Transaction = SQL_Transaction;
                    SOLMEREN_SQL_Cmd.Parameters.Clear();
                    SOLMEREN_SQL_Cmd.CommandText = str;
                    SOLMEREN_SQL_Cmd.Parameters.AddWithValue("@Now", DateTime.Now.ToString("yyyy-MM-dd HH':'mm':'ss"));
                    SOLMEREN_SQL_Cmd.Parameters.AddWithValue("@InstallDate", SW.InstallDate ?? "");
                    SOLMEREN_SQL_Cmd.Parameters.AddWithValue("@InstallLocation", SW.InstallLocation ?? "");
                    SOLMEREN_SQL_Cmd.Parameters.AddWithValue("@InstallSource", SW.InstallSource ?? "");
                    SOLMEREN_SQL_Cmd.Parameters.AddWithValue("@LocalInstallSource", SW.LocalInstallSource ?? "");
                    SOLMEREN_SQL_Cmd.Parameters.AddWithValue("@UninstallString", SW.UninstallString ?? "");
                    SOLMEREN_SQL_Cmd.Parameters.AddWithValue("@Systems_ID", Systems_ID);
                    SOLMEREN_SQL_Cmd.Parameters.AddWithValue("@Software_ID", SW.Software_ID);
                    SOLMEREN_SQL_Cmd.Parameters.AddWithValue("@ParentSoftware_ID", Software_ID);
                    SOLMEREN_SQL_Cmd.Parameters.AddWithValue("@Systems_Software_ID", Systems_Software_ID);
                    SQL_Datareader = SOLMEREN_SQL_Cmd.ExecuteReader();

                    while (SQL_Datareader.Read())
                    {
                        Log(Conversions.ToString(SQL_Datareader[0]));
                    }

                    SQL_Datareader.Close();

                    SOLMEREN_SQL_Cmd.Transaction = SQL_Transaction;
                    SOLMEREN_SQL_Cmd.Parameters.Clear();
                    SOLMEREN_SQL_Cmd.CommandText = "Select Systems_Software_Updates_ID FROM Systems_Software_Updates WHERE Systems_ID=@Systems_ID AND Software_ID=@Software_ID AND Systems_Software_ID=@Systems_Software_ID";
                    SOLMEREN_SQL_Cmd.Parameters.AddWithValue("@Systems_ID", Systems_ID);
                    SOLMEREN_SQL_Cmd.Parameters.AddWithValue("@Software_ID", SW.Software_ID);
                    SOLMEREN_SQL_Cmd.Parameters.AddWithValue("@Systems_Software_ID", SW.Systems_Software_ID);
                    SQL_Datareader = SOLMEREN_SQL_Cmd.ExecuteReader();

                    while (SQL_Datareader.Read())
                    {
                        Systems_Software_Updates_ID = Conversions.ToInteger(SQL_Datareader[0]);
                    }

                    SQL_Datareader.Close();
                }
                catch (Exception ex)
                {
                    ProjectData.SetProjectError(ex);
                    Exception err = ex;
                    Systems_Software_Updates_ID = -1;
                    Log("DB_Do_Systems_Software_Updates: " + err.Message);
                    ProjectData.ClearProjectError();
                }
            }

            SQL_Transaction.Commit();
            SQL_Transaction = SQL_Connection.BeginTransaction(IsolationLevel.Snapshot);

            return Systems_Software_Updates_ID;
        }

        public static string DB_SQL_LogicalDisks(string DeviceID, bool IsSystemDrive, string FileSystem, string Size, string FreeSpace)
        {
            string strSQL;

            strSQL = "UPDATE [LogicalDisks] SET IssystemDrive='" + IsSystemDrive.ToString() + "', FileSystem='" + FileSystem + "' ,Size ='" + Size + "' ,FreeSpace ='" + FreeSpace + "'  WHERE  Systems_ID = '" + System_Rec.Systems_ID.ToString() + "'  AND DeviceID='" + DeviceID + "'  AND ScanDate='" + DateAndTime.Today.ToString("yyyy-MM-dd") + "'  IF @@ROWCOUNT=0  INSERT INTO LogicalDisks (Systems_ID, DeviceID, IsSystemDrive, FileSystem, Size, FreeSpace, ScanDate) VALUES ('" + System_Rec.Systems_ID.ToString() + "','" + DeviceID + "','" + IsSystemDrive.ToString() + "', '" + FileSystem + "','" + Size + "','" + FreeSpace + "','" + DateAndTime.Today.ToString("yyyy-MM-dd") + "')";

            return strSQL;
        }

        public static StringCollection DB_SQL_HW_PhysicalDisks(PhysicalDiskDrives_Type PhysicalDisk)
        {
            StringCollection Results = new StringCollection();
            Results.Clear();
            Results.Add("INSERT INTO Manufacturers(Manufacturer_NAME) VALUES ('" + PhysicalDisk.Manufacturer + "')");
            Results.Add("INSERT INTO HW_PhysicalDisks ( Systems_ID,Manufacturers_ID,Name,Description,Manufacturer,Model,SerialNumber,FirmwareRevision,DeviceID,ConfigManagerErrorCode,[Index],InterfaceType,MediaType,Partitions,PNPDeviceID,SCSIBus,SCSILogicalUnit,SCSIPort,SCSITargetId,Signature,Size,Status,TotalCylinders,TotalHeads,TotalSectors,TotalTracks,TracksPerCylinder,SectorsPerTrack)   SELECT '" + System_Rec.Systems_ID.ToString() + "',Manufacturers.Manufacturers_ID,'" + PhysicalDisk.Name + "','" + PhysicalDisk.Description + "','" + PhysicalDisk.Manufacturer + "','" + PhysicalDisk.Model + "','" + PhysicalDisk.SerialNumber + "','" + PhysicalDisk.FirmwareRevision + "','" + PhysicalDisk.DeviceID + "','" + PhysicalDisk.ConfigManagerErrorCode + "','" + PhysicalDisk.Index + "','" + PhysicalDisk.InterfaceType + "','" + PhysicalDisk.MediaType + "','" + PhysicalDisk.Partitions + "','" + PhysicalDisk.PNPDeviceID + "','" + PhysicalDisk.SCSIBus + "','" + PhysicalDisk.SCSILogicalUnit + "','" + PhysicalDisk.SCSIPort + "','" + PhysicalDisk.SCSITargetId + "','" + PhysicalDisk.Signature + "','" + PhysicalDisk.Size + "','" + PhysicalDisk.Status + "','" + PhysicalDisk.TotalCylinders + "','" + PhysicalDisk.TotalHeads + "','" + PhysicalDisk.TotalSectors + "','" + PhysicalDisk.TotalTracks + "','" + PhysicalDisk.TracksPerCylinder + "','" + PhysicalDisk.SectorsPerTrack + "' FROM Manufacturers where (Manufacturer_Name ='" + PhysicalDisk.Manufacturer + "')");
            return Results;
        }

        public static StringCollection DB_SQL_MemoryDevice(MemDevice_Type Mem)
        {
            StringCollection Results = new StringCollection();
            Results.Clear();
            Results.Add("INSERT INTO Manufacturers(Manufacturer_NAME) VALUES ('" + Mem.Manufacturer + "')");
            Results.Add("INSERT INTO HW_MemDevices ( Systems_ID, Manufacturers_ID, Description,PartNumber,BankLabel,Size,Speed,FormFactor, MemoryType,  DataWidth,  DeviceLocator)   SELECT '" + System_Rec.Systems_ID.ToString() + "',Manufacturers.Manufacturers_ID,'" + Mem.Description + "','" + Mem.PartNumber + "','" + Mem.BankLabel + "','" + Mem.Size + "','" + Mem.Speed + "','" + Mem.FormFactor + "','" + Mem.MemoryType + "','" + Mem.DataWidth + "','" + Mem.DeviceLocator + "' FROM Manufacturers where (Manufacturer_Name ='" + Mem.Manufacturer + "')");
            return Results;
        }

        public static StringCollection DB_SQL_Processors(Processor_Type Processor)
        {
            StringCollection Results = new StringCollection();
            Results.Clear();
            Results.Add("INSERT INTO Manufacturers(Manufacturer_NAME) VALUES ('" + Processor.Manufacturer + "')");
            Results.Add("INSERT INTO HW_Processors ( Systems_ID, Manufacturers_ID, Name,Description,DeviceID,ProcessorID,Version,Revision,AddressWidth,Architecture,NumberOfCores,NumberOfLogicalProcessors,Availability,ErrorCode,Status,CurrentClockSpeed,MaximumClockSpeed,ExternalClockSpeed,DataWidth,Family,L2CacheSize,L2CacheSpeed,L3CacheSize,L3CacheSpeed,Level,ProcessorType,Role,SocketDesignation)  SELECT '" + System_Rec.Systems_ID.ToString() + "',Manufacturers.Manufacturers_ID,'" + Processor.Name + "','" + Processor.Description + "','" + Processor.DeviceID + "','" + Processor.ProcessorID + "','" + Processor.Version + "','" + Processor.Revision + "','" + Processor.AddressWidth + "','" + Processor.Architecture + "','" + Processor.NumberOfCores + "','" + Processor.NumberOfLogicalProcessors + "','" + Processor.Availability + "','" + Processor.ErrorCode + "','" + Processor.Status + "','" + Processor.CurrentClockSpeed + "','" + Processor.MaximumClockSpeed + "','" + Processor.ExternalClockSpeed + "','" + Processor.DataWidth + "','" + Processor.Family + "','" + Processor.L2CacheSize + "','" + Processor.L2CacheSpeed + "','" + Processor.L3CacheSize + "','" + Processor.L3CacheSpeed + "','" + Processor.Level + "','" + Processor.ProcessorType + "','" + Processor.Role + "','" + Processor.SocketDesignation + "' FROM Manufacturers where (Manufacturer_Name ='" + Processor.Manufacturer + "')");

            return Results;
        }

        public static StringCollection DB_SQL_Features(string FeatureName, string DisplayName, string InstallState, string Status)
        {
            StringCollection Results = new StringCollection();
            Results.Clear();
            Results.Add("UPDATE [Features] SET FeatureName='" + FeatureName + "',DisplayName='" + DisplayName + "' WHERE FeatureName='" + FeatureName + "' AND DisplayName='" + DisplayName + "'  IF @@ROWCOUNT=0 INSERT INTO Features (FeatureName, DisplayName) VALUES ('" + FeatureName + "','" + DisplayName + "')");
            Results.Add("INSERT INTO Systems_Features ( Systems_ID, Features_ID, InstallState, Status)  SELECT '" + System_Rec.Systems_ID.ToString() + "',Features.Features_ID,'" + InstallState + "','" + Status + "' FROM Features where (FeatureName ='" + FeatureName + "' AND DisplayName ='" + DisplayName + "')");
            return Results;
        }

        public static StringCollection DB_SQL_Enclosures(Enclosure_Type Enclosure)
        {
            StringCollection Results = new StringCollection();
            Results.Clear();
            Results.Add("INSERT INTO Manufacturers(Manufacturer_NAME) VALUES ('" + Enclosure.Manufacturer + "')");
            Results.Add("INSERT INTO HW_Enclosures ( Systems_ID, Manufacturers_ID, Description, ChassisType, LockPresent, SerialNumber, ServicePhilosophy)  SELECT '" + System_Rec.Systems_ID.ToString() + "',Manufacturers.Manufacturers_ID,'" + Enclosure.Description + "','" + Enclosure.ChassisType + "','" + Enclosure.LockPresent + "','" + Enclosure.SerialNumber + "','" + Enclosure.ServicePhilosophy + "' FROM Manufacturers where (Manufacturer_Name ='" + Enclosure.Manufacturer + "')");
            return Results;
        }

        public static StringCollection DB_SQL_Battery(Batteries_Type Battery)
        {
            StringCollection Results = new StringCollection();
            Results.Clear();
            Results.Add("INSERT INTO Manufacturers(Manufacturer_NAME) VALUES ('" + Battery.Manufacturer + "')");
            Results.Add("INSERT INTO HW_Batteries ( Systems_ID, Manufacturers_ID, Description, DeviceID, Chemistry, Voltage)  SELECT '" + System_Rec.Systems_ID.ToString() + "',Manufacturers.Manufacturers_ID,'" + Battery.Description + "','" + Battery.DeviceID + "','" + Battery.Chemistry + "','" + Battery.Voltage + "' FROM Manufacturers where (Manufacturer_Name ='" + Battery.Manufacturer + "')");
            return Results;
        }


        public static StringCollection DB_SQL_BIOS(BIOS_Type BIOS)
        {
            StringCollection Results = new StringCollection();
            Results.Clear();
            Results.Add("INSERT INTO Manufacturers(Manufacturer_NAME) VALUES ('" + BIOS.Manufacturer + "')");
            Results.Add("INSERT INTO HW_BIOS ( Systems_ID, Manufacturers_ID, Description, Serial, Version)  SELECT '" + System_Rec.Systems_ID.ToString() + "',Manufacturers.Manufacturers_ID,'" + BIOS.Description + "','" + BIOS.Serial + "','" + BIOS.Version + "' FROM Manufacturers where (Manufacturer_Name ='" + BIOS.Manufacturer + "')");
            return Results;
        }

        public static StringCollection DB_SQL_KeyBoards(KeyBoards_Type KeyBoards)
        {
            StringCollection Results = new StringCollection();
            Results.Clear();
            Results.Add("INSERT INTO Manufacturers(Manufacturer_NAME) VALUES ('" + KeyBoards.Manufacturer + "')");
            Results.Add("INSERT INTO HW_KeyBoards ( Systems_ID, Manufacturers_ID, Description, Layout, NumberOfFunctionKeys)  SELECT '" + System_Rec.Systems_ID.ToString() + "',Manufacturers.Manufacturers_ID,'" + KeyBoards.Description + "','" + KeyBoards.Layout + "','" + KeyBoards.NumberOfFunctionKeys + "' FROM Manufacturers where (Manufacturer_Name ='" + KeyBoards.Manufacturer + "')");
            return Results;
        }

        public static StringCollection DB_SQL_NetworkAdapters(NetworkAdapters_Type NetworkAdapters)
        {
            StringCollection Results = new StringCollection();
            Results.Clear();
            Results.Add("INSERT INTO Manufacturers(Manufacturer_NAME) VALUES ('" + NetworkAdapters.Manufacturer + "')");

            if (Operators.CompareString(Conversions.ToString(NetworkAdapters.DHCP_Enabled), "1", false) != 0)
            {
                NetworkAdapters.DHCP_Enabled = '0';
            }

            if (Operators.CompareString(Conversions.ToString(NetworkAdapters.DNS_Enabled_For_WINS), "1", false) != 0)
            {
                NetworkAdapters.DNS_Enabled_For_WINS = '0';
            }

            if (Operators.CompareString(Conversions.ToString(NetworkAdapters.DNS_Enabled_Domain_Registration), "1", false) != 0)
            {
                NetworkAdapters.DNS_Enabled_Domain_Registration = '0';
            }

            if (Operators.CompareString(Conversions.ToString(NetworkAdapters.DNS_Enabled_Full_Registration), "1", false) != 0)
            {
                NetworkAdapters.DNS_Enabled_Full_Registration = '0';
            }

            if (Operators.CompareString(Conversions.ToString(NetworkAdapters.WINS_Enable_LMHosts), "1", false) != 0)
            {
                NetworkAdapters.WINS_Enable_LMHosts = '0';
            }

            if (Operators.CompareString(Conversions.ToString(NetworkAdapters.IP_Filter_Security_Enabled), "1", false) != 0)
            {
                NetworkAdapters.IP_Filter_Security_Enabled = '0';
            }

            Results.Add("INSERT INTO HW_NetworkAdapters ( Systems_ID, Manufacturers_ID, Description, IP_Enabled                      , MAC                             , IPv4_Address                    , IPv6_Address                    , IPv4_Subnet                     , IPv6_Subnet                     , IP_Default_Gateway              , IP_Gateway_Cost_Metric          , DHCP_Enabled                    , DHCP_Server                     , DHCP_LeaseObtained              , DHCP_LeaseExpired               , Netbios_Options                 , DNS_Domain                      , DNS_Hostname                    , DNS_Primary                     , DNS_Secondary                   , DNS_Tertiary                    , DNS_DomainSuffixSearchOrder     , DNS_Enabled_For_WINS            , DNS_Enabled_Domain_Registration , DNS_Enabled_Full_Registration   , WINS_Enable_LMHosts             , WINS_Primary                    , WINS_Secondary                  , Database_Path                   , IP_Filter_Security_Enabled      , Tcp_Window_Size)  SELECT '" + System_Rec.Systems_ID.ToString() + "',Manufacturers.Manufacturers_ID,'" + NetworkAdapters.Description + "','" + Conversions.ToString(NetworkAdapters.IP_Enabled) + "','" + NetworkAdapters.MAC + "','" + NetworkAdapters.IPv4_Address + "','" + NetworkAdapters.IPv6_Address + "','" + NetworkAdapters.IPv4_Subnet + "','" + NetworkAdapters.IPv6_Subnet + "','" + NetworkAdapters.IP_Default_Gateway + "','" + NetworkAdapters.IP_Gateway_Cost_Metric + "','" + Conversions.ToString(NetworkAdapters.DHCP_Enabled) + "','" + NetworkAdapters.DHCP_Server + "','" + NetworkAdapters.DHCP_LeaseObtained + "','" + NetworkAdapters.DHCP_LeaseExpired + "','" + NetworkAdapters.Netbios_Options + "','" + NetworkAdapters.DNS_Domain + "','" + NetworkAdapters.DNS_Hostname + "','" + NetworkAdapters.DNS_Primary + "','" + NetworkAdapters.DNS_Secondary + "','" + NetworkAdapters.DNS_Tertiary + "','" + NetworkAdapters.DNS_DomainSuffixSearchOrder + "','" + Conversions.ToString(NetworkAdapters.DNS_Enabled_For_WINS) + "','" + Conversions.ToString(NetworkAdapters.DNS_Enabled_Domain_Registration) + "','" + Conversions.ToString(NetworkAdapters.DNS_Enabled_Full_Registration) + "','" + Conversions.ToString(NetworkAdapters.WINS_Enable_LMHosts) + "','" + NetworkAdapters.WINS_Primary + "','" + NetworkAdapters.WINS_Secondary + "','" + NetworkAdapters.Database_Path + "','" + Conversions.ToString(NetworkAdapters.IP_Filter_Security_Enabled) + "','" + NetworkAdapters.Tcp_Window_Size + "' FROM Manufacturers where (Manufacturer_Name ='" + NetworkAdapters.Manufacturer + "')");

            return Results;
        }

        public static StringCollection DB_SQL_OnboardDevices(OnboardDevices_Type OnboardDevices)
        {
            StringCollection Results = new StringCollection();
            Results.Clear();
            Results.Add("INSERT INTO Manufacturers(Manufacturer_NAME) VALUES ('" + OnboardDevices.Manufacturer + "')");
            Results.Add("INSERT INTO HW_OnBoardDevices ( Systems_ID, Manufacturers_ID, Description, PartNumber, DeviceType, SKUNumber)  SELECT '" + System_Rec.Systems_ID.ToString() + "',Manufacturers.Manufacturers_ID,'" + OnboardDevices.Description + "','" + OnboardDevices.PartNumber + "','" + OnboardDevices.DeviceType + "','" + OnboardDevices.SKUNumber + "' FROM Manufacturers where (Manufacturer_Name ='" + OnboardDevices.Manufacturer + "')");
            return Results;
        }
    }
}
