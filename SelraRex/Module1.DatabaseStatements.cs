/*
 * Writes inventory records to the SQL database in two ways. DB_Do_Systems_Software_Updates runs
 * its own statements on the shared SQL_Connection, SQL_Transaction and SQL_Datareader, links an
 * update to its parent product and commits before it returns. The DB_SQL_* methods only build
 * statement text from a record and System_Rec.Systems_ID and hand it back for a caller to run.
 * Most of them return a pair: the first statement inserts the manufacturer name, and the second
 * inserts the device row with the Manufacturers_ID looked up by that name, so the pair must run in
 * that order. Values enter the text through Sql_Value.
 */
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

        /// <summary>
        /// Stores one software update for a system and returns its Systems_Software_Updates_ID, or
        /// -1 when a step fails. The parent product named by SW.ParentName is looked up, or created
        /// as a system component with its own Systems_Software link. The update row is then updated
        /// in place or inserted, keyed on the system, SW.Software_ID and that link.
        /// </summary>
        public static int DB_Do_Systems_Software_Updates(SW_Rec_Type SW, int Systems_ID)
        {
            // 0 means not found; both IDs stay 0 when a lookup returns no rows.
            int Software_ID = default;
            int Systems_Software_ID = default;
            // One command is reused for every statement, so each step clears the parameters and
            // sets the transaction again.
            SqlCommand SOLMEREN_SQL_Cmd = SQL_Connection.CreateCommand();
            int Systems_Software_Updates_ID = -1;

            // The profile is trimmed only when one was given; an empty Profile stays empty.
            if ((Operators.CompareString(SW.Profile, "", false) != 0))
            {
                SW.Profile = SW.Profile.Replace("\\NTUser.Dat", "");

                // A value without a backslash is kept whole, so "u1" stays "u1".
                if ((SW.Profile.LastIndexOf("\\") != -1))
                {
                    SW.Profile = SW.Profile.Substring(SW.Profile.LastIndexOf("\\") + 1);
                }
            }


            // Only an exact eight-digit yyyyMMdd value that is a real day is kept. Null, empty, or
            // a value with slashes or a time part is stored as "".
            if ((!DateTime.TryParseExact(SW.InstallDate, "yyyyMMdd", new CultureInfo("en-US"), DateTimeStyles.None, out _)))
            {
                SW.InstallDate = "";
            }

            // Databases whose version starts with "8.2.5" have a Profile column on
            // Systems_Software_Updates. The else branch runs the same steps without that column.
            if (DB_Version.StartsWith("8.2.5"))
            {
                try
                {
                    SOLMEREN_SQL_Cmd.Transaction = SQL_Transaction;
                    SOLMEREN_SQL_Cmd.Parameters.Clear();
                    // A parent name may match either the display name or the product code. When
                    // several rows match, the loop keeps the last one read.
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
                    // Looks for the parent's link to this system. While Software_ID is still 0,
                    // this matches only a row whose Software_ID is 0.
                    SOLMEREN_SQL_Cmd.CommandText = "Select Systems_Software_ID FROM Systems_Software WHERE Software_ID=@Software_ID AND Systems_ID=@Systems_ID";
                    SOLMEREN_SQL_Cmd.Parameters.AddWithValue("@Software_ID", Software_ID);
                    SOLMEREN_SQL_Cmd.Parameters.AddWithValue("@Systems_ID", Systems_ID);
                    SQL_Datareader = SOLMEREN_SQL_Cmd.ExecuteReader();
                    while (SQL_Datareader.Read())
                    {
                        Systems_Software_ID = Conversions.ToInteger(SQL_Datareader[0]);
                    }

                    SQL_Datareader.Close();

                    // With no link yet, the parent is created if needed and then linked to this
                    // system, so the update gets a Systems_Software_ID to hang on.
                    if (Systems_Software_ID == 0)
                    {
                        // Starts from Empty_Software_Rec, so every field not set here keeps that
                        // method's empty value.
                        SW_Rec_Type SW2 = Empty_Software_Rec();
                        SW2.Manufacturers_ID = SW.Manufacturers_ID;
                        // The new parent is marked as a system component and carries only the
                        // manufacturer and the parent name.
                        SW2.IsSystemComponent = '1';
                        SW2.DisplayName = SW.ParentName;

                        if (Software_ID == 0)
                        {
                            // The product is created only when the name matched none; an existing
                            // product is linked as it is.
                            Software_ID = DB_Do_Software(SW2);
                        }

                        SW2.Software_ID = Software_ID;
                        // DB_Do_Systems_Software receives the parent's ID in SW2 and returns the
                        // ID of the new link.
                        Systems_Software_ID = DB_Do_Systems_Software(SW2, Systems_ID);
                    }

                    string str;

                    // Updates the row for this system, update and parent link, or inserts it when
                    // the update touched no row. First_ScanTime and ParentSoftware_ID are written
                    // only on insert. Last_ScanTime is written on both paths, and Active is set to
                    // '1' either way.
                    str = "UPDATE Systems_Software_Updates SET Last_ScanTime=@Now,InstallDate=@InstallDate,InstallLocation=@InstallLocation,InstallSource=@InstallSource,LocalInstallSource=@LocalInstallSource,UninstallString=@UninstallString,Profile=@Profile,Active='1'  WHERE (Systems_ID=@Systems_ID AND Software_ID=@Software_ID AND Systems_Software_ID=@Systems_Software_ID) IF @@ROWCOUNT=0  INSERT INTO Systems_Software_Updates (Systems_ID,Software_ID,ParentSoftware_ID,Systems_Software_ID,First_ScanTime,Last_ScanTime,InstallDate,InstallLocation,InstallSource,LocalInstallSource,UninstallString,Profile,Active)  VALUES (@Systems_ID,@Software_ID,@ParentSoftware_ID,@Systems_Software_ID,@Now,@Now,@InstallDate,@InstallLocation,@InstallSource,@LocalInstallSource,@UninstallString,@Profile,'1')";
                    SOLMEREN_SQL_Cmd.Transaction = SQL_Transaction;
                    SOLMEREN_SQL_Cmd.Parameters.Clear();
                    SOLMEREN_SQL_Cmd.CommandText = str;
                    // The time is stored as local-time text in yyyy-MM-dd HH:mm:ss form. The
                    // quoted colons keep the current culture's time separator out.
                    SOLMEREN_SQL_Cmd.Parameters.AddWithValue("@Now", DateTime.Now.ToString("yyyy-MM-dd HH':'mm':'ss"));
                    SOLMEREN_SQL_Cmd.Parameters.AddWithValue("@InstallDate", SW.InstallDate ?? "");
                    SOLMEREN_SQL_Cmd.Parameters.AddWithValue("@InstallLocation", SW.InstallLocation ?? "");
                    SOLMEREN_SQL_Cmd.Parameters.AddWithValue("@InstallSource", SW.InstallSource ?? "");
                    SOLMEREN_SQL_Cmd.Parameters.AddWithValue("@LocalInstallSource", SW.LocalInstallSource ?? "");
                    SOLMEREN_SQL_Cmd.Parameters.AddWithValue("@UninstallString", SW.UninstallString ?? "");
                    SOLMEREN_SQL_Cmd.Parameters.AddWithValue("@Profile", SW.Profile ?? "");
                    SOLMEREN_SQL_Cmd.Parameters.AddWithValue("@Systems_ID", Systems_ID);
                    // This is the update's own Software_ID. ParentSoftware_ID is instead the
                    // parent found or created above.
                    SOLMEREN_SQL_Cmd.Parameters.AddWithValue("@Software_ID", SW.Software_ID);
                    // Used only by the INSERT branch, so an existing row keeps its earlier parent.
                    SOLMEREN_SQL_Cmd.Parameters.AddWithValue("@ParentSoftware_ID", Software_ID);
                    SOLMEREN_SQL_Cmd.Parameters.AddWithValue("@Systems_Software_ID", Systems_Software_ID);
                    // An UPDATE/INSERT batch returns no result rows; any row that does come back
                    // is written to the log.
                    SQL_Datareader = SOLMEREN_SQL_Cmd.ExecuteReader();
                    while (SQL_Datareader.Read())
                    {
                        Log(Conversions.ToString(SQL_Datareader[0]));
                    }
                    SQL_Datareader.Close();

                    SOLMEREN_SQL_Cmd.Transaction = SQL_Transaction;
                    SOLMEREN_SQL_Cmd.Parameters.Clear();
                    // Reads the ID back, whether the row was just inserted or already there.
                    SOLMEREN_SQL_Cmd.CommandText = "Select Systems_Software_Updates_ID FROM Systems_Software_Updates WHERE Systems_ID=@Systems_ID AND Software_ID=@Software_ID AND Systems_Software_ID=@Systems_Software_ID";
                    SOLMEREN_SQL_Cmd.Parameters.AddWithValue("@Systems_ID", Systems_ID);
                    SOLMEREN_SQL_Cmd.Parameters.AddWithValue("@Software_ID", SW.Software_ID);
                    SOLMEREN_SQL_Cmd.Parameters.AddWithValue("@Systems_Software_ID", Systems_Software_ID);
                    SQL_Datareader = SOLMEREN_SQL_Cmd.ExecuteReader();

                    while (SQL_Datareader.Read())
                    {
                        // The loop keeps the last ID read; when no row comes back, the value stays
                        // -1.
                        Systems_Software_Updates_ID = Conversions.ToInteger(SQL_Datareader[0]);
                    }

                    SQL_Datareader.Close();
                }
                catch (Exception ex)
                {
                    ProjectData.SetProjectError(ex);
                    // Any failure along the way gives -1, even when earlier statements succeeded.
                    Systems_Software_Updates_ID = -1;
                    Log("DB_Do_Systems_Software_Updates: " + ex.Message);
                    ProjectData.ClearProjectError();
                }
            }
            else
            {
                // Same lookups and parent creation as the Profile branch.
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

                    // Same upsert as the Profile branch, with Profile left out of both the update
                    // and the insert.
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
                    SOLMEREN_SQL_Cmd.Parameters.AddWithValue("@Systems_Software_ID", Systems_Software_ID);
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
                    Systems_Software_Updates_ID = -1;
                    Log("DB_Do_Systems_Software_Updates: " + ex.Message);
                    ProjectData.ClearProjectError();
                }
            }

            // Commits the shared transaction even after a caught failure, so statements that
            // succeeded before the failure are kept.
            SQL_Transaction.Commit();
            // A new snapshot-isolation transaction replaces the committed one in the shared field,
            // and later statements from any caller run in it.
            SQL_Transaction = SQL_Connection.BeginTransaction(IsolationLevel.Snapshot);

            // Returns -1 both after a failure and when the read-back found no row.
            return Systems_Software_Updates_ID;
        }

        /// <summary>
        /// Builds one statement without running it. The statement updates today's row for this
        /// system and drive, or inserts that row. This gives one row per drive per day, and a
        /// second scan on the same day overwrites the values.
        /// </summary>
        public static string DB_SQL_LogicalDisks(string DeviceID, bool IsSystemDrive, string FileSystem, string Size, string FreeSpace)
        {
            string strSQL;

            // IsSystemDrive goes in as "True" or "False", and ScanDate is today's local date as
            // yyyy-MM-dd in both halves.
            strSQL = "UPDATE [LogicalDisks] SET IssystemDrive=" + Sql_Value(IsSystemDrive.ToString()) + ", FileSystem=" + Sql_Value(FileSystem) + " ,Size =" + Sql_Value(Size) + " ,FreeSpace =" + Sql_Value(FreeSpace) + "  WHERE  Systems_ID = '" + System_Rec.Systems_ID.ToString() + "'  AND DeviceID=" + Sql_Value(DeviceID) + "  AND ScanDate='" + DateAndTime.Today.ToString("yyyy-MM-dd") + "'  IF @@ROWCOUNT=0  INSERT INTO LogicalDisks (Systems_ID, DeviceID, IsSystemDrive, FileSystem, Size, FreeSpace, ScanDate) VALUES ('" + System_Rec.Systems_ID.ToString() + "'," + Sql_Value(DeviceID) + "," + Sql_Value(IsSystemDrive.ToString()) + ", " + Sql_Value(FileSystem) + "," + Sql_Value(Size) + "," + Sql_Value(FreeSpace) + ",'" + DateAndTime.Today.ToString("yyyy-MM-dd") + "')";

            return strSQL;
        }

        /// <summary>
        /// Physical disk pair. The INSERT ... SELECT adds one disk row for each Manufacturers row
        /// with the disk's manufacturer name. That means no row if the name is missing there, and
        /// several rows if the name appears more than once.
        /// </summary>
        public static StringCollection DB_SQL_HW_PhysicalDisks(PhysicalDiskDrives_Type PhysicalDisk)
        {
            StringCollection Results = new StringCollection();
            Results.Clear();
            // Must run before the second statement, which looks the manufacturer up by the same
            // name.
            Results.Add("INSERT INTO Manufacturers(Manufacturer_NAME) VALUES (" + Sql_Value(PhysicalDisk.Manufacturer) + ")");
            // [Index] is bracketed because INDEX is a reserved word in T-SQL.
            Results.Add("INSERT INTO HW_PhysicalDisks ( Systems_ID,Manufacturers_ID,Name,Description,Manufacturer,Model,SerialNumber,FirmwareRevision,DeviceID,ConfigManagerErrorCode,[Index],InterfaceType,MediaType,Partitions,PNPDeviceID,SCSIBus,SCSILogicalUnit,SCSIPort,SCSITargetId,Signature,Size,Status,TotalCylinders,TotalHeads,TotalSectors,TotalTracks,TracksPerCylinder,SectorsPerTrack)   SELECT '" + System_Rec.Systems_ID.ToString() + "',Manufacturers.Manufacturers_ID," + Sql_Value(PhysicalDisk.Name) + "," + Sql_Value(PhysicalDisk.Description) + "," + Sql_Value(PhysicalDisk.Manufacturer) + "," + Sql_Value(PhysicalDisk.Model) + "," + Sql_Value(PhysicalDisk.SerialNumber) + "," + Sql_Value(PhysicalDisk.FirmwareRevision) + "," + Sql_Value(PhysicalDisk.DeviceID) + "," + Sql_Value(PhysicalDisk.ConfigManagerErrorCode) + "," + Sql_Value(PhysicalDisk.Index) + "," + Sql_Value(PhysicalDisk.InterfaceType) + "," + Sql_Value(PhysicalDisk.MediaType) + "," + Sql_Value(PhysicalDisk.Partitions) + "," + Sql_Value(PhysicalDisk.PNPDeviceID) + "," + Sql_Value(PhysicalDisk.SCSIBus) + "," + Sql_Value(PhysicalDisk.SCSILogicalUnit) + "," + Sql_Value(PhysicalDisk.SCSIPort) + "," + Sql_Value(PhysicalDisk.SCSITargetId) + "," + Sql_Value(PhysicalDisk.Signature) + "," + Sql_Value(PhysicalDisk.Size) + "," + Sql_Value(PhysicalDisk.Status) + "," + Sql_Value(PhysicalDisk.TotalCylinders) + "," + Sql_Value(PhysicalDisk.TotalHeads) + "," + Sql_Value(PhysicalDisk.TotalSectors) + "," + Sql_Value(PhysicalDisk.TotalTracks) + "," + Sql_Value(PhysicalDisk.TracksPerCylinder) + "," + Sql_Value(PhysicalDisk.SectorsPerTrack) + " FROM Manufacturers where (Manufacturer_Name =" + Sql_Value(PhysicalDisk.Manufacturer) + ")");
            return Results;
        }

        /// <summary>
        /// Memory module pair for HW_MemDevices, built the same way as the disk pair.
        /// </summary>
        public static StringCollection DB_SQL_MemoryDevice(MemDevice_Type Mem)
        {
            StringCollection Results = new StringCollection();
            Results.Clear();
            Results.Add("INSERT INTO Manufacturers(Manufacturer_NAME) VALUES (" + Sql_Value(Mem.Manufacturer) + ")");
            Results.Add("INSERT INTO HW_MemDevices ( Systems_ID, Manufacturers_ID, Description,PartNumber,BankLabel,Size,Speed,FormFactor, MemoryType,  DataWidth,  DeviceLocator)   SELECT '" + System_Rec.Systems_ID.ToString() + "',Manufacturers.Manufacturers_ID," + Sql_Value(Mem.Description) + "," + Sql_Value(Mem.PartNumber) + "," + Sql_Value(Mem.BankLabel) + "," + Sql_Value(Mem.Size) + "," + Sql_Value(Mem.Speed) + "," + Sql_Value(Mem.FormFactor) + "," + Sql_Value(Mem.MemoryType) + "," + Sql_Value(Mem.DataWidth) + "," + Sql_Value(Mem.DeviceLocator) + " FROM Manufacturers where (Manufacturer_Name =" + Sql_Value(Mem.Manufacturer) + ")");
            return Results;
        }

        /// <summary>
        /// Processor pair for HW_Processors. The second statement's values follow its column list
        /// one for one, so a new column needs a value at the same position.
        /// </summary>
        public static StringCollection DB_SQL_Processors(Processor_Type Processor)
        {
            StringCollection Results = new StringCollection();
            Results.Clear();
            Results.Add("INSERT INTO Manufacturers(Manufacturer_NAME) VALUES (" + Sql_Value(Processor.Manufacturer) + ")");
            Results.Add("INSERT INTO HW_Processors ( Systems_ID, Manufacturers_ID, Name,Description,DeviceID,ProcessorID,Version,Revision,AddressWidth,Architecture,NumberOfCores,NumberOfLogicalProcessors,Availability,ErrorCode,Status,CurrentClockSpeed,MaximumClockSpeed,ExternalClockSpeed,DataWidth,Family,L2CacheSize,L2CacheSpeed,L3CacheSize,L3CacheSpeed,Level,ProcessorType,Role,SocketDesignation)  SELECT '" + System_Rec.Systems_ID.ToString() + "',Manufacturers.Manufacturers_ID," + Sql_Value(Processor.Name) + "," + Sql_Value(Processor.Description) + "," + Sql_Value(Processor.DeviceID) + "," + Sql_Value(Processor.ProcessorID) + "," + Sql_Value(Processor.Version) + "," + Sql_Value(Processor.Revision) + "," + Sql_Value(Processor.AddressWidth) + "," + Sql_Value(Processor.Architecture) + "," + Sql_Value(Processor.NumberOfCores) + "," + Sql_Value(Processor.NumberOfLogicalProcessors) + "," + Sql_Value(Processor.Availability) + "," + Sql_Value(Processor.ErrorCode) + "," + Sql_Value(Processor.Status) + "," + Sql_Value(Processor.CurrentClockSpeed) + "," + Sql_Value(Processor.MaximumClockSpeed) + "," + Sql_Value(Processor.ExternalClockSpeed) + "," + Sql_Value(Processor.DataWidth) + "," + Sql_Value(Processor.Family) + "," + Sql_Value(Processor.L2CacheSize) + "," + Sql_Value(Processor.L2CacheSpeed) + "," + Sql_Value(Processor.L3CacheSize) + "," + Sql_Value(Processor.L3CacheSpeed) + "," + Sql_Value(Processor.Level) + "," + Sql_Value(Processor.ProcessorType) + "," + Sql_Value(Processor.Role) + "," + Sql_Value(Processor.SocketDesignation) + " FROM Manufacturers where (Manufacturer_Name =" + Sql_Value(Processor.Manufacturer) + ")");

            return Results;
        }

        /// <summary>
        /// Features carry no manufacturer. The first statement makes sure the name pair exists in
        /// Features. The second links the feature to this system with its install state and status.
        /// </summary>
        public static StringCollection DB_SQL_Features(string FeatureName, string DisplayName, string InstallState, string Status)
        {
            StringCollection Results = new StringCollection();
            Results.Clear();
            // The UPDATE writes back the values it matched on, so it changes nothing. It only lets
            // IF @@ROWCOUNT=0 tell whether the feature is already there, so only a new name pair
            // is inserted.
            Results.Add("UPDATE [Features] SET FeatureName=" + Sql_Value(FeatureName) + ",DisplayName=" + Sql_Value(DisplayName) + " WHERE FeatureName=" + Sql_Value(FeatureName) + " AND DisplayName=" + Sql_Value(DisplayName) + "  IF @@ROWCOUNT=0 INSERT INTO Features (FeatureName, DisplayName) VALUES (" + Sql_Value(FeatureName) + "," + Sql_Value(DisplayName) + ")");
            // Selects Features_ID by both names, so the link depends on the first statement having
            // run.
            Results.Add("INSERT INTO Systems_Features ( Systems_ID, Features_ID, InstallState, Status)  SELECT '" + System_Rec.Systems_ID.ToString() + "',Features.Features_ID," + Sql_Value(InstallState) + "," + Sql_Value(Status) + " FROM Features where (FeatureName =" + Sql_Value(FeatureName) + " AND DisplayName =" + Sql_Value(DisplayName) + ")");
            return Results;
        }

        /// <summary>
        /// Enclosure pair for HW_Enclosures: the manufacturer insert, then the chassis row.
        /// </summary>
        public static StringCollection DB_SQL_Enclosures(Enclosure_Type Enclosure)
        {
            StringCollection Results = new StringCollection();
            Results.Clear();
            Results.Add("INSERT INTO Manufacturers(Manufacturer_NAME) VALUES (" + Sql_Value(Enclosure.Manufacturer) + ")");
            Results.Add("INSERT INTO HW_Enclosures ( Systems_ID, Manufacturers_ID, Description, ChassisType, LockPresent, SerialNumber, ServicePhilosophy)  SELECT '" + System_Rec.Systems_ID.ToString() + "',Manufacturers.Manufacturers_ID," + Sql_Value(Enclosure.Description) + "," + Sql_Value(Enclosure.ChassisType) + "," + Sql_Value(Enclosure.LockPresent) + "," + Sql_Value(Enclosure.SerialNumber) + "," + Sql_Value(Enclosure.ServicePhilosophy) + " FROM Manufacturers where (Manufacturer_Name =" + Sql_Value(Enclosure.Manufacturer) + ")");
            return Results;
        }

        /// <summary>
        /// Battery pair for HW_Batteries: the manufacturer insert, then the battery row.
        /// </summary>
        public static StringCollection DB_SQL_Battery(Batteries_Type Battery)
        {
            StringCollection Results = new StringCollection();
            Results.Clear();
            Results.Add("INSERT INTO Manufacturers(Manufacturer_NAME) VALUES (" + Sql_Value(Battery.Manufacturer) + ")");
            Results.Add("INSERT INTO HW_Batteries ( Systems_ID, Manufacturers_ID, Description, DeviceID, Chemistry, Voltage)  SELECT '" + System_Rec.Systems_ID.ToString() + "',Manufacturers.Manufacturers_ID," + Sql_Value(Battery.Description) + "," + Sql_Value(Battery.DeviceID) + "," + Sql_Value(Battery.Chemistry) + "," + Sql_Value(Battery.Voltage) + " FROM Manufacturers where (Manufacturer_Name =" + Sql_Value(Battery.Manufacturer) + ")");
            return Results;
        }


        /// <summary>
        /// BIOS pair for HW_BIOS: the manufacturer insert, then the description, serial and version
        /// row.
        /// </summary>
        public static StringCollection DB_SQL_BIOS(BIOS_Type BIOS)
        {
            StringCollection Results = new StringCollection();
            Results.Clear();
            Results.Add("INSERT INTO Manufacturers(Manufacturer_NAME) VALUES (" + Sql_Value(BIOS.Manufacturer) + ")");
            Results.Add("INSERT INTO HW_BIOS ( Systems_ID, Manufacturers_ID, Description, Serial, Version)  SELECT '" + System_Rec.Systems_ID.ToString() + "',Manufacturers.Manufacturers_ID," + Sql_Value(BIOS.Description) + "," + Sql_Value(BIOS.Serial) + "," + Sql_Value(BIOS.Version) + " FROM Manufacturers where (Manufacturer_Name =" + Sql_Value(BIOS.Manufacturer) + ")");
            return Results;
        }

        /// <summary>
        /// Keyboard pair for HW_KeyBoards: the manufacturer insert, then the layout row.
        /// </summary>
        public static StringCollection DB_SQL_KeyBoards(KeyBoards_Type KeyBoards)
        {
            StringCollection Results = new StringCollection();
            Results.Clear();
            Results.Add("INSERT INTO Manufacturers(Manufacturer_NAME) VALUES (" + Sql_Value(KeyBoards.Manufacturer) + ")");
            Results.Add("INSERT INTO HW_KeyBoards ( Systems_ID, Manufacturers_ID, Description, Layout, NumberOfFunctionKeys)  SELECT '" + System_Rec.Systems_ID.ToString() + "',Manufacturers.Manufacturers_ID," + Sql_Value(KeyBoards.Description) + "," + Sql_Value(KeyBoards.Layout) + "," + Sql_Value(KeyBoards.NumberOfFunctionKeys) + " FROM Manufacturers where (Manufacturer_Name =" + Sql_Value(KeyBoards.Manufacturer) + ")");
            return Results;
        }

        /// <summary>
        /// Network adapter pair for HW_NetworkAdapters. The yes/no flags are normalized before the
        /// row is built.
        /// </summary>
        public static StringCollection DB_SQL_NetworkAdapters(NetworkAdapters_Type NetworkAdapters)
        {
            StringCollection Results = new StringCollection();
            Results.Clear();
            Results.Add("INSERT INTO Manufacturers(Manufacturer_NAME) VALUES (" + Sql_Value(NetworkAdapters.Manufacturer) + ")");

            // A flag other than the character '1' is stored as '0', so both '\0' from an unset
            // char and 'Y' become '0'. IP_Enabled is written as it is.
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

            // The flags are chars, so they go through Conversions.ToString before Sql_Value. The
            // spaces padding the column list do not change the statement.
            Results.Add("INSERT INTO HW_NetworkAdapters ( Systems_ID, Manufacturers_ID, Description, IP_Enabled                      , MAC                             , IPv4_Address                    , IPv6_Address                    , IPv4_Subnet                     , IPv6_Subnet                     , IP_Default_Gateway              , IP_Gateway_Cost_Metric          , DHCP_Enabled                    , DHCP_Server                     , DHCP_LeaseObtained              , DHCP_LeaseExpired               , Netbios_Options                 , DNS_Domain                      , DNS_Hostname                    , DNS_Primary                     , DNS_Secondary                   , DNS_Tertiary                    , DNS_DomainSuffixSearchOrder     , DNS_Enabled_For_WINS            , DNS_Enabled_Domain_Registration , DNS_Enabled_Full_Registration   , WINS_Enable_LMHosts             , WINS_Primary                    , WINS_Secondary                  , Database_Path                   , IP_Filter_Security_Enabled      , Tcp_Window_Size)  SELECT '" + System_Rec.Systems_ID.ToString() + "',Manufacturers.Manufacturers_ID," + Sql_Value(NetworkAdapters.Description) + "," + Sql_Value(Conversions.ToString(NetworkAdapters.IP_Enabled)) + "," + Sql_Value(NetworkAdapters.MAC) + "," + Sql_Value(NetworkAdapters.IPv4_Address) + "," + Sql_Value(NetworkAdapters.IPv6_Address) + "," + Sql_Value(NetworkAdapters.IPv4_Subnet) + "," + Sql_Value(NetworkAdapters.IPv6_Subnet) + "," + Sql_Value(NetworkAdapters.IP_Default_Gateway) + "," + Sql_Value(NetworkAdapters.IP_Gateway_Cost_Metric) + "," + Sql_Value(Conversions.ToString(NetworkAdapters.DHCP_Enabled)) + "," + Sql_Value(NetworkAdapters.DHCP_Server) + "," + Sql_Value(NetworkAdapters.DHCP_LeaseObtained) + "," + Sql_Value(NetworkAdapters.DHCP_LeaseExpired) + "," + Sql_Value(NetworkAdapters.Netbios_Options) + "," + Sql_Value(NetworkAdapters.DNS_Domain) + "," + Sql_Value(NetworkAdapters.DNS_Hostname) + "," + Sql_Value(NetworkAdapters.DNS_Primary) + "," + Sql_Value(NetworkAdapters.DNS_Secondary) + "," + Sql_Value(NetworkAdapters.DNS_Tertiary) + "," + Sql_Value(NetworkAdapters.DNS_DomainSuffixSearchOrder) + "," + Sql_Value(Conversions.ToString(NetworkAdapters.DNS_Enabled_For_WINS)) + "," + Sql_Value(Conversions.ToString(NetworkAdapters.DNS_Enabled_Domain_Registration)) + "," + Sql_Value(Conversions.ToString(NetworkAdapters.DNS_Enabled_Full_Registration)) + "," + Sql_Value(Conversions.ToString(NetworkAdapters.WINS_Enable_LMHosts)) + "," + Sql_Value(NetworkAdapters.WINS_Primary) + "," + Sql_Value(NetworkAdapters.WINS_Secondary) + "," + Sql_Value(NetworkAdapters.Database_Path) + "," + Sql_Value(Conversions.ToString(NetworkAdapters.IP_Filter_Security_Enabled)) + "," + Sql_Value(NetworkAdapters.Tcp_Window_Size) + " FROM Manufacturers where (Manufacturer_Name =" + Sql_Value(NetworkAdapters.Manufacturer) + ")");

            return Results;
        }

        /// <summary>
        /// Onboard device pair for HW_OnBoardDevices: the manufacturer insert, then the device row.
        /// </summary>
        public static StringCollection DB_SQL_OnboardDevices(OnboardDevices_Type OnboardDevices)
        {
            StringCollection Results = new StringCollection();
            Results.Clear();
            Results.Add("INSERT INTO Manufacturers(Manufacturer_NAME) VALUES (" + Sql_Value(OnboardDevices.Manufacturer) + ")");
            Results.Add("INSERT INTO HW_OnBoardDevices ( Systems_ID, Manufacturers_ID, Description, PartNumber, DeviceType, SKUNumber)  SELECT '" + System_Rec.Systems_ID.ToString() + "',Manufacturers.Manufacturers_ID," + Sql_Value(OnboardDevices.Description) + "," + Sql_Value(OnboardDevices.PartNumber) + "," + Sql_Value(OnboardDevices.DeviceType) + "," + Sql_Value(OnboardDevices.SKUNumber) + " FROM Manufacturers where (Manufacturer_Name =" + Sql_Value(OnboardDevices.Manufacturer) + ")");
            return Results;
        }
    }
}
