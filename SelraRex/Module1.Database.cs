/*
 * Records inventory scan results in SQL Server: manufacturers, tasks, operating systems, the
 * scanned machine and its users. Every method runs on the connection, transaction and data reader
 * held in Module1's SQL_Connection, SQL_Transaction and SQL_Datareader fields, so a connection
 * must be open and a transaction begun before any call. Each writer binds its values, runs an
 * update-else-insert batch or a select-then-insert, then reads back the row's ID. It commits the
 * shared transaction and starts a new snapshot transaction in its place. DB_Do_Systems first calls
 * the manufacturer and operating-system writers so their IDs can be stored on the Systems row.
 * Failures are logged and returned as "0" or -1 rather than thrown.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;

namespace SelraRex
{
    public static partial class Module1
    {
        /// <summary>
        /// Binds every value as a string parameter and turns null into "", so a null input is
        /// stored or matched as an empty string, never as SQL NULL. Parameters stay on the command
        /// when its CommandText is replaced, so one binding serves every statement the caller runs
        /// on it.
        /// </summary>
        private static void AddSqlParameter(SqlCommand SQL_Command, string Name, string Value)
        {
            SQL_Command.Parameters.AddWithValue(Name, Value ?? "");
        }
        /// <summary>
        /// Returns the Manufacturers_ID for a name as a string, inserting the name first if no row
        /// has it, and "0" if the ID could not be found or created. Unlike the other writers, it
        /// commits and restarts the shared transaction even after an error.
        /// </summary>
        public static string DB_DO_Manufacturers(string Manufacturer_Name)
        {
            SqlCommand SQL_Command = Module1.SQL_Connection.CreateCommand();
            string SQL_Text = "";
            // "0" marks "not found"; it drives the insert branch below and is what callers get on
            // failure.
            string Manufacturer_ID = "0";
            AddSqlParameter(SQL_Command, "@Manufacturer_Name", Manufacturer_Name);
            try // Get Manufacturer
            {
                SQL_Command.Transaction = Module1.SQL_Transaction;
                SQL_Command.CommandText = "SELECT Manufacturers_ID FROM [Manufacturers] WHERE Manufacturer_Name=@Manufacturer_Name";
                Module1.SQL_Datareader = SQL_Command.ExecuteReader();
                // If several rows share the name, the loop keeps the ID of the last row read.
                while (Module1.SQL_Datareader.Read())
                    Manufacturer_ID = Conversions.ToString(Module1.SQL_Datareader[0]);
                // The reader has to be closed before the next ExecuteReader, because a connection
                // without multiple active result sets allows only one open reader.
                Module1.SQL_Datareader.Close();
            }
            catch (Exception ex)
            {
                // A failed lookup is not logged; it resets the ID to "0", which sends control into
                // the insert attempt below.
                ProjectData.SetProjectError(ex);
                Manufacturer_ID = "0";
                ProjectData.ClearProjectError();
            }
            if (Operators.CompareString(Manufacturer_ID, "0", false) == 0)
            {
                try // Insert Manufacturer
                {
                    // The UPDATE writes the same name back and only serves to set @@ROWCOUNT. A
                    // matching row gives a count of 1 and skips the INSERT; no match inserts the
                    // name. The whole batch runs as one command inside the shared transaction.
                    SQL_Text = "UPDATE [Manufacturers] SET Manufacturer_Name=@Manufacturer_Name WHERE Manufacturer_Name=@Manufacturer_Name IF @@ROWCOUNT=0 INSERT INTO Manufacturers (Manufacturer_Name) VALUES (@Manufacturer_Name)";
                    SQL_Command.Transaction = Module1.SQL_Transaction;
                    SQL_Command.CommandText = SQL_Text;
                    Module1.SQL_Datareader = SQL_Command.ExecuteReader();
                    // The batch holds only UPDATE and INSERT, which return no result set, so this
                    // loop logs only if the server returns rows.
                    while (Module1.SQL_Datareader.Read())
                        Module1.Log(Conversions.ToString(Module1.SQL_Datareader[0]));
                    Module1.SQL_Datareader.Close();
                    SQL_Command.Transaction = Module1.SQL_Transaction;
                    // The new row's ID is fetched with a second query by name, on the same command
                    // and parameter.
                    SQL_Command.CommandText = "SELECT Manufacturers_ID FROM [Manufacturers] WHERE Manufacturer_Name=@Manufacturer_Name";
                    Module1.SQL_Datareader = SQL_Command.ExecuteReader();
                    while (Module1.SQL_Datareader.Read())
                        Manufacturer_ID = Conversions.ToString(Module1.SQL_Datareader[0]);
                    Module1.SQL_Datareader.Close();
                }
                catch (Exception ex)
                {
                    ProjectData.SetProjectError(ex);
                    Manufacturer_ID = "0";
                    Module1.Log("DB_DO_Manufacturers: " + ex.Message);
                    ProjectData.ClearProjectError();
                }
            }
            // The commit runs on both the found and the inserted path, and after a logged failure
            // too, so earlier uncommitted work in the shared transaction is committed here as
            // well.
            Module1.SQL_Transaction.Commit();
            // The committed transaction cannot be reused, so a fresh snapshot transaction replaces
            // it in the shared field for the next caller.
            Module1.SQL_Transaction = Module1.SQL_Connection.BeginTransaction(IsolationLevel.Snapshot);
            return Manufacturer_ID;
        }
        /// <summary>
        /// Upserts a task by name, overwriting the description of an existing task, and returns its
        /// Tasks_ID as a string, or "0" on failure.
        /// </summary>
        public static string DB_DO_Tasks(string TaskName, string Description)
        {
            SqlCommand SQL_Command = Module1.SQL_Connection.CreateCommand();
            string Tasks_ID = "0";
            // Straight apostrophes become acute accents before binding, so "it's" is stored as
            // "it´s" and lookups by name use the replaced text. Null inputs skip the replacement
            // and are bound as "".
            if (!Information.IsNothing(TaskName))
                TaskName = TaskName.Replace("'", "´");
            if (!Information.IsNothing(Description))
                Description = Description.Replace("'", "´");
            AddSqlParameter(SQL_Command, "@TaskName", TaskName);
            AddSqlParameter(SQL_Command, "@Description", Description);
            try // Try to Insert
            {
                // Matching is on Name alone: an existing task gets the new Description, and a
                // missing one is inserted with both values.
                string SQL_Text = "UPDATE [Tasks] SET Description=@Description WHERE Name=@TaskName IF @@ROWCOUNT=0 INSERT INTO Tasks (Name, Description) VALUES (@TaskName,@Description)";
                SQL_Command.Transaction = Module1.SQL_Transaction;
                SQL_Command.CommandText = SQL_Text;
                SQL_Datareader = SQL_Command.ExecuteReader();
                while (SQL_Datareader.Read())
                    Module1.Log(Conversions.ToString(SQL_Datareader[0]));
                SQL_Datareader.Close();
                SQL_Command.Transaction = Module1.SQL_Transaction;
                SQL_Command.CommandText = "SELECT Tasks_ID FROM [Tasks] WHERE Name=@TaskName";
                SQL_Datareader = SQL_Command.ExecuteReader();
                while (SQL_Datareader.Read())
                    Tasks_ID = Conversions.ToString(SQL_Datareader[0]);
                SQL_Datareader.Close();
            }
            catch (Exception ex)
            {
                ProjectData.SetProjectError(ex);
                Module1.Log("DB_DO_Tasks: " + ex.Message);
                Tasks_ID = "0";
                ProjectData.ClearProjectError();
                // The early return skips the commit, leaving the shared transaction open with
                // whatever this call and earlier callers wrote.
                return Tasks_ID;
            }
            Module1.SQL_Transaction.Commit();
            Module1.SQL_Transaction = Module1.SQL_Connection.BeginTransaction(IsolationLevel.Snapshot);
            return Tasks_ID;
        }
        /// <summary>
        /// Finds or inserts an operating-system row and returns its OperatingSystems_ID as a
        /// string, or "0" on failure. Which columns identify the row depends on DB_Version.
        /// </summary>
        public static string DB_DO_OperatingSystems(string OSName, string ServicePack, string OSArchitecture, string OSVersion, string OSReleaseID)
        {
            SqlCommand SQL_Command = Module1.SQL_Connection.CreateCommand();
            string OS_ID = "0";
            string SQL_Text = "0";
            AddSqlParameter(SQL_Command, "@OSName", OSName);
            AddSqlParameter(SQL_Command, "@ServicePack", ServicePack);
            AddSqlParameter(SQL_Command, "@OSArchitecture", OSArchitecture);
            AddSqlParameter(SQL_Command, "@OSVersion", OSVersion);
            AddSqlParameter(SQL_Command, "@OSReleaseID", OSReleaseID);
            try // Try to Insert
            {
                // The non-short-circuit | evaluates all three prefix checks. For these versions
                // only name, service pack and architecture are matched and inserted, so OSVersion
                // and OSReleaseID are bound but never used. A null DB_Version throws here and ends
                // up in the catch, returning "0".
                if (Module1.DB_Version.StartsWith("7") | Module1.DB_Version.StartsWith("8.2") | Module1.DB_Version.StartsWith("8.3"))
                {
                    SQL_Command.Transaction = Module1.SQL_Transaction;
                    SQL_Command.CommandText = "SELECT OperatingSystems_ID FROM [OperatingSystems] WHERE OsName=@OSName AND ServicePack=@ServicePack AND OSArchitecture=@OSArchitecture";
                    Module1.SQL_Datareader = SQL_Command.ExecuteReader();
                    while (Module1.SQL_Datareader.Read())
                        OS_ID = Conversions.ToString(Module1.SQL_Datareader[0]);
                    Module1.SQL_Datareader.Close();
                    // OS_ID is still "0" when the select found nothing, giving 0.0 < 1.0 and
                    // taking the insert path; any existing ID of 1 or more skips it.
                    if (Conversions.ToDouble(OS_ID) < 1.0)
                    {
                        SQL_Text = "INSERT INTO OperatingSystems (OSName,ServicePack, OSArchitecture) VALUES (@OSName,@ServicePack,@OSArchitecture)";
                        SQL_Command.Transaction = Module1.SQL_Transaction;
                        SQL_Command.CommandText = SQL_Text;
                        Module1.SQL_Datareader = SQL_Command.ExecuteReader();
                        while (Module1.SQL_Datareader.Read())
                            Module1.Log(Conversions.ToString(Module1.SQL_Datareader[0]));
                        Module1.SQL_Datareader.Close();
                        SQL_Command.Transaction = Module1.SQL_Transaction;
                        SQL_Command.CommandText = "SELECT OperatingSystems_ID FROM [OperatingSystems] WHERE OsName=@OSName AND ServicePack=@ServicePack AND OSArchitecture=@OSArchitecture";
                        Module1.SQL_Datareader = SQL_Command.ExecuteReader();
                        while (Module1.SQL_Datareader.Read())
                            OS_ID = Conversions.ToString(Module1.SQL_Datareader[0]);
                        Module1.SQL_Datareader.Close();
                    }
                }
                else
                {
                    SQL_Command.Transaction = Module1.SQL_Transaction;
                    // Other versions match on all five columns, so two rows that differ only in
                    // OSVersion or OSReleaseID are kept as separate operating systems.
                    SQL_Command.CommandText = "SELECT OperatingSystems_ID FROM [OperatingSystems] WHERE OsName=@OSName AND ServicePack=@ServicePack AND OSArchitecture=@OSArchitecture AND OSVersion=@OSVersion AND OSReleaseID=@OSReleaseID";
                    Module1.SQL_Datareader = SQL_Command.ExecuteReader();
                    while (Module1.SQL_Datareader.Read())
                        OS_ID = Conversions.ToString(Module1.SQL_Datareader[0]);
                    Module1.SQL_Datareader.Close();
                    if (Conversions.ToDouble(OS_ID) < 1.0)
                    {
                        SQL_Text = "INSERT INTO OperatingSystems (OSName,ServicePack, OSArchitecture, OSVersion, OSReleaseID) VALUES (@OSName,@ServicePack,@OSArchitecture,@OSVersion,@OSReleaseID)";
                        SQL_Command.Transaction = Module1.SQL_Transaction;
                        SQL_Command.CommandText = SQL_Text;
                        Module1.SQL_Datareader = SQL_Command.ExecuteReader();
                        while (Module1.SQL_Datareader.Read())
                            Module1.Log(Conversions.ToString(Module1.SQL_Datareader[0]));
                        Module1.SQL_Datareader.Close();
                        SQL_Command.Transaction = Module1.SQL_Transaction;
                        SQL_Command.CommandText = "SELECT OperatingSystems_ID FROM [OperatingSystems] WHERE OsName=@OSName AND ServicePack=@ServicePack AND OSArchitecture=@OSArchitecture AND OSVersion=@OSVersion AND OSReleaseID=@OSReleaseID";
                        Module1.SQL_Datareader = SQL_Command.ExecuteReader();
                        while (Module1.SQL_Datareader.Read())
                            OS_ID = Conversions.ToString(Module1.SQL_Datareader[0]);
                        Module1.SQL_Datareader.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                ProjectData.SetProjectError(ex);
                Module1.Log("DB_DO_OperatingSystems: " + ex.Message);
                OS_ID = "0";
                ProjectData.ClearProjectError();
                // As in DB_DO_Tasks, the error path returns without committing.
                return OS_ID;
            }
            Module1.SQL_Transaction.Commit();
            Module1.SQL_Transaction = Module1.SQL_Connection.BeginTransaction(IsolationLevel.Snapshot);
            return OS_ID;
        }
        /// <summary>
        /// Creates or refreshes the Systems row for Module1.SystemName and returns its Systems_ID,
        /// or -1 on failure or when no row is found afterwards. Basic mode only stamps the scan
        /// time; otherwise the hardware and OS details from Module1.System_Rec are written too.
        /// </summary>
        public static int DB_Do_Systems(bool Basic)
        {
            int Systems_ID = -1;
            string SQL_Text;
            SqlCommand SQL_Command = Module1.SQL_Connection.CreateCommand();
            // @SystemName is bound before the branch because all three batches below and the ID
            // query at the end filter on it.
            AddSqlParameter(SQL_Command, "@SystemName", Module1.SystemName);
            if (Basic)
            {
                // An existing system only gets Last_ScanTime. A new one gets a Purchases row with
                // fixed values first, then a Systems row whose Purchases_ID is @@IDENTITY, the
                // last identity value made on this connection. The ':' in the format is quoted so
                // the time always uses a literal colon instead of the culture's time separator.
                // Each DateTime.Now call is separate, so the embedded times can differ if a second
                // boundary passes while the string is built.
                SQL_Text = "UPDATE [Systems] SET Last_ScanTime='" + DateTime.Now.ToString("yyyy-MM-dd HH':'mm':'ss") + "' WHERE SystemName = @SystemName IF @@ROWCOUNT=0 Begin INSERT INTO Purchases (Date, Purchaser, Units, CostTotal, WarrantyMonths) VALUES ('" + DateTime.Now.ToString("yyyy-MM-dd HH':'mm':'ss") + "' , 'SOLMEREN-Deploy Scan','1','0','36')INSERT INTO Systems (Purchases_ID, SystemName,First_ScanTime,Last_ScanTime) VALUES (@@IDENTITY,@SystemName,'" + DateTime.Now.ToString("yyyy-MM-dd HH':'mm':'ss") + "','" + DateTime.Now.ToString("yyyy-MM-dd HH':'mm':'ss") + "') End";
            }
            else
            {
                // Note this test is for "7." while the operating-system writer tests for "7". The
                // 7.x batch leaves out the description, domain role, product key, OSVersion and
                // OSReleaseID columns.
                if (DB_Version.StartsWith("7."))
                {
                    // Both lookups commit and restart the shared transaction before the Systems
                    // batch runs, so their rows persist even if that batch fails.
                    string Manufacturer_ID = Module1.DB_DO_Manufacturers(Module1.System_Rec.Manufacturer_Name);
                    string OSID = Module1.DB_DO_OperatingSystems(Module1.System_Rec.OperatingSystem, Module1.System_Rec.ServicePack, Module1.System_Rec.OSArchitecture, Module1.System_Rec.OSVersion, Module1.System_Rec.OSReleaseID);
                    SQL_Text = "UPDATE [Systems] SET ChassisType=@ChassisType,Manufacturers_ID=@Manufacturers_ID,OperatingSystems_ID =@OperatingSystems_ID,Serial=@Serial,Model=@Model,IEVersion=@IEVersion,Version=@Version,Memory=@Memory,MemoryMax=@MemoryMax,MemoryBanks=@MemoryBanks,MemoryBanks_Used=@MemoryBanks_Used,MemoryBanks_Free=@MemoryBanks_Free,OperatingSystem=@OperatingSystem,OSArchitecture=@OSArchitecture,ServicePack=@ServicePack,Last_ScanTime='" + DateTime.Now.ToString("yyyy-MM-dd HH':'mm':'ss") + "' WHERE SystemName = @SystemName IF @@ROWCOUNT=0 Begin INSERT INTO Purchases (Date, Purchaser, Units, CostTotal, WarrantyMonths) VALUES ('" + DateTime.Now.ToString("yyyy-MM-dd HH':'mm':'ss") + "' , 'SOLMEREN-Deploy Scan','1','0','36')INSERT INTO Systems (Purchases_ID, SystemName,ChassisType,Manufacturers_ID,OperatingSystems_ID,Serial,Model,IEVersion,Version,Memory,MemoryMax,MemoryBanks,MemoryBanks_Used,MemoryBanks_Free,OperatingSystem,OSArchitecture,ServicePack,First_ScanTime,Last_ScanTime) VALUES (@@IDENTITY,@SystemName,@ChassisType,@Manufacturers_ID,@OperatingSystems_ID,@Serial,@Model,@IEVersion,@Version,@Memory,@MemoryMax,@MemoryBanks,@MemoryBanks_Used,@MemoryBanks_Free,@OperatingSystem,@OSArchitecture,@ServicePack,'" + DateTime.Now.ToString("yyyy-MM-dd HH':'mm':'ss") + "','" + DateTime.Now.ToString("yyyy-MM-dd HH':'mm':'ss") + "') End";
                    AddSqlParameter(SQL_Command, "@ChassisType", Module1.System_Rec.ChassisType);
                    AddSqlParameter(SQL_Command, "@Manufacturers_ID", Manufacturer_ID);
                    AddSqlParameter(SQL_Command, "@OperatingSystems_ID", OSID);
                    AddSqlParameter(SQL_Command, "@Serial", Module1.System_Rec.Serial);
                    AddSqlParameter(SQL_Command, "@Model", Module1.System_Rec.Model);
                    AddSqlParameter(SQL_Command, "@IEVersion", Module1.System_Rec.IEVersion);
                    AddSqlParameter(SQL_Command, "@Version", Module1.System_Rec.Version);
                    AddSqlParameter(SQL_Command, "@Memory", Module1.System_Rec.Memory);
                    AddSqlParameter(SQL_Command, "@MemoryMax", Module1.System_Rec.MemoryMax);
                    AddSqlParameter(SQL_Command, "@MemoryBanks", Module1.System_Rec.MemoryBanks);
                    AddSqlParameter(SQL_Command, "@MemoryBanks_Used", Module1.System_Rec.MemoryBanks_Used);
                    AddSqlParameter(SQL_Command, "@MemoryBanks_Free", Module1.System_Rec.MemoryBanks_Free);
                    AddSqlParameter(SQL_Command, "@OperatingSystem", Module1.System_Rec.OperatingSystem);
                    AddSqlParameter(SQL_Command, "@OSArchitecture", Module1.System_Rec.OSArchitecture);
                    AddSqlParameter(SQL_Command, "@ServicePack", Module1.System_Rec.ServicePack);
                }
                else
                {
                    string Manufacturer_ID = Module1.DB_DO_Manufacturers(Module1.System_Rec.Manufacturer_Name);
                    string OSID = Module1.DB_DO_OperatingSystems(Module1.System_Rec.OperatingSystem, Module1.System_Rec.ServicePack, Module1.System_Rec.OSArchitecture, Module1.System_Rec.OSVersion, Module1.System_Rec.OSReleaseID);
                    // "MISSING" is the value that triggers a lookup; the result of
                    // DB_Get_AD_Description replaces it in System_Rec, so later calls in the same
                    // run see the fetched value.
                    if (Operators.CompareString(Module1.System_Rec.AD_Description, "MISSING", false) == 0)
                        Module1.System_Rec.AD_Description = Module1.DB_Get_AD_Description(Module1.SystemName);
                    // Same update-else-insert shape as the 7.x batch, plus the description, domain
                    // role, product key, OSVersion and OSReleaseID columns. The Manufacturers_ID
                    // and OperatingSystems_ID are bound from the lookups above and may be "0" when
                    // those failed.
                    SQL_Text = "UPDATE [Systems] SET ChassisType=@ChassisType,OS_Description=@OS_Description,AD_Description=@AD_Description,DomainRole=@DomainRole,Manufacturers_ID=@Manufacturers_ID,OperatingSystems_ID =@OperatingSystems_ID,Serial=@Serial,ProductKey=@ProductKey,ProductKeyOEM=@ProductKeyOEM,Model=@Model,IEVersion=@IEVersion,Version=@Version,Memory=@Memory,MemoryMax=@MemoryMax,MemoryBanks=@MemoryBanks,MemoryBanks_Used=@MemoryBanks_Used,MemoryBanks_Free=@MemoryBanks_Free,OperatingSystem=@OperatingSystem,OSArchitecture=@OSArchitecture,OSVersion=@OSVersion,OSReleaseID=@OSReleaseID,ServicePack=@ServicePack,Last_ScanTime='" + DateTime.Now.ToString("yyyy-MM-dd HH':'mm':'ss") + "' WHERE SystemName = @SystemName IF @@ROWCOUNT=0 Begin INSERT INTO Purchases (Date, Purchaser, Units, CostTotal, WarrantyMonths) VALUES ('" + DateTime.Now.ToString("yyyy-MM-dd HH':'mm':'ss") + "' , 'SOLMEREN-Deploy Scan','1','0','36')INSERT INTO Systems (Purchases_ID, SystemName,ChassisType,OS_Description,AD_Description,DomainRole,Manufacturers_ID,OperatingSystems_ID,Serial,ProductKey,ProductKeyOEM,Model,IEVersion,Version,Memory,MemoryMax,MemoryBanks,MemoryBanks_Used,MemoryBanks_Free,OperatingSystem,OSArchitecture,OSVersion,OSReleaseID,ServicePack,First_ScanTime,Last_ScanTime) VALUES (@@IDENTITY,@SystemName,@ChassisType,@OS_Description,@AD_Description,@DomainRole,@Manufacturers_ID,@OperatingSystems_ID,@Serial,@ProductKey,@ProductKeyOEM,@Model,@IEVersion,@Version,@Memory,@MemoryMax,@MemoryBanks,@MemoryBanks_Used,@MemoryBanks_Free,@OperatingSystem,@OSArchitecture,@OSVersion,@OSReleaseID,@ServicePack,'" + DateTime.Now.ToString("yyyy-MM-dd HH':'mm':'ss") + "','" + DateTime.Now.ToString("yyyy-MM-dd HH':'mm':'ss") + "') End";
                    AddSqlParameter(SQL_Command, "@ChassisType", Module1.System_Rec.ChassisType);
                    AddSqlParameter(SQL_Command, "@OS_Description", Module1.System_Rec.OS_Description);
                    AddSqlParameter(SQL_Command, "@AD_Description", Module1.System_Rec.AD_Description);
                    AddSqlParameter(SQL_Command, "@DomainRole", Module1.System_Rec.DomainRole);
                    AddSqlParameter(SQL_Command, "@Manufacturers_ID", Manufacturer_ID);
                    AddSqlParameter(SQL_Command, "@OperatingSystems_ID", OSID);
                    AddSqlParameter(SQL_Command, "@Serial", Module1.System_Rec.Serial);
                    AddSqlParameter(SQL_Command, "@ProductKey", Module1.System_Rec.ProductKey);
                    AddSqlParameter(SQL_Command, "@ProductKeyOEM", Module1.System_Rec.ProductKeyOEM);
                    AddSqlParameter(SQL_Command, "@Model", Module1.System_Rec.Model);
                    AddSqlParameter(SQL_Command, "@IEVersion", Module1.System_Rec.IEVersion);
                    AddSqlParameter(SQL_Command, "@Version", Module1.System_Rec.Version);
                    AddSqlParameter(SQL_Command, "@Memory", Module1.System_Rec.Memory);
                    AddSqlParameter(SQL_Command, "@MemoryMax", Module1.System_Rec.MemoryMax);
                    AddSqlParameter(SQL_Command, "@MemoryBanks", Module1.System_Rec.MemoryBanks);
                    AddSqlParameter(SQL_Command, "@MemoryBanks_Used", Module1.System_Rec.MemoryBanks_Used);
                    AddSqlParameter(SQL_Command, "@MemoryBanks_Free", Module1.System_Rec.MemoryBanks_Free);
                    AddSqlParameter(SQL_Command, "@OperatingSystem", Module1.System_Rec.OperatingSystem);
                    AddSqlParameter(SQL_Command, "@OSArchitecture", Module1.System_Rec.OSArchitecture);
                    AddSqlParameter(SQL_Command, "@OSVersion", Module1.System_Rec.OSVersion);
                    AddSqlParameter(SQL_Command, "@OSReleaseID", Module1.System_Rec.OSReleaseID);
                    AddSqlParameter(SQL_Command, "@ServicePack", Module1.System_Rec.ServicePack);
                }
            }
            try // Try to update/insert
            {
                SQL_Command.Transaction = Module1.SQL_Transaction;
                SQL_Command.CommandText = SQL_Text;
                SQL_Datareader = SQL_Command.ExecuteReader();
                while (Module1.SQL_Datareader.Read())
                    Module1.Log(Conversions.ToString(SQL_Datareader[0]));
                SQL_Datareader.Close();
                SQL_Command.Transaction = Module1.SQL_Transaction;
                // The ID is read back by name, so it works for both an updated and a newly
                // inserted row; if several rows share the name, the last one read wins.
                SQL_Command.CommandText = "Select Systems_ID FROM Systems WHERE SystemName = @SystemName";
                SQL_Datareader = SQL_Command.ExecuteReader();
                while (Module1.SQL_Datareader.Read())
                    Systems_ID = Conversions.ToInteger(SQL_Datareader[0]);
                SQL_Datareader.Close();
            }
            catch (Exception ex)
            {
                ProjectData.SetProjectError(ex);
                // The full SQL text is logged along with the message, showing which of the three
                // batches failed and the timestamps embedded in it.
                Module1.Log("DB_DO_Systems: " + SQL_Text);
                Module1.Log("DB_DO_Systems: " + ex.Message);
                Systems_ID = -1;
                ProjectData.ClearProjectError();
                return Systems_ID;
            }
            // Reached also when no row was found and Systems_ID is still -1; the batch is
            // committed either way.
            Module1.SQL_Transaction.Commit();
            Module1.SQL_Transaction = Module1.SQL_Connection.BeginTransaction(IsolationLevel.Snapshot);
            return Systems_ID;
        }
        /// <summary>
        /// Upserts a user keyed by SID and returns Users_ID, or -1 when the SID is blank, the write
        /// fails or no row is found.
        /// </summary>
        public static int DB_Do_User(Module1.User_Rec_Type User_Rec)
        {
            int Users_ID = -1;
            SqlCommand SQL_Command = Module1.SQL_Connection.CreateCommand();
            // A SID that is empty or only whitespace skips the database entirely and returns -1
            // without committing.
            if (Operators.CompareString(User_Rec.SID.Trim(), "", false) == 0)
                Users_ID = -1;
            else
            {
                try // Try to update/insert
                {
                    string SQL_Text;
                    AddSqlParameter(SQL_Command, "@SID", User_Rec.SID);
                    // With a user name the full name details are written. With an empty user name
                    // the other batch only stamps Last_ScanTime or inserts a row holding just the
                    // SID and scan times.
                    if (Operators.CompareString(User_Rec.UserName, "", false) != 0)
                    {
                        AddSqlParameter(SQL_Command, "@UserName", User_Rec.UserName.Trim());
                        AddSqlParameter(SQL_Command, "@DomainName", User_Rec.DomainName.Trim());
                        AddSqlParameter(SQL_Command, "@FirstName", User_Rec.FirstName.Trim());
                        AddSqlParameter(SQL_Command, "@LastName", User_Rec.LastName.Trim());
                        AddSqlParameter(SQL_Command, "@DisplayName", User_Rec.DisplayName.Trim());
                        // The INSERT uses these untrimmed copies, while the UPDATE uses the
                        // trimmed values. A new row therefore keeps any surrounding spaces and
                        // gets no first, last or display name. Those are only filled in when a
                        // later scan finds the row and runs the UPDATE.
                        AddSqlParameter(SQL_Command, "@New_UserName", User_Rec.UserName);
                        AddSqlParameter(SQL_Command, "@New_DomainName", User_Rec.DomainName);
                        SQL_Text = "UPDATE [Users] SET UserName =@UserName,DomainName=@DomainName,FirstName=@FirstName,LastName=@LastName,DisplayName=@DisplayName,Last_ScanTime='" + DateTime.Now.ToString("yyyy-MM-dd HH':'mm':'ss") + "' WHERE (SID= @SID) IF @@ROWCOUNT=0 Begin INSERT INTO Users (UserName, DomainName,SID,First_ScanTime,Last_ScanTime) VALUES (@New_UserName,@New_DomainName,@SID,'" + DateTime.Now.ToString("yyyy-MM-dd HH':'mm':'ss") + "','" + DateTime.Now.ToString("yyyy-MM-dd HH':'mm':'ss") + "') End";
                    }
                    else
                        SQL_Text = "UPDATE [Users] SET Last_ScanTime='" + DateTime.Now.ToString("yyyy-MM-dd HH':'mm':'ss") + "' WHERE (SID= @SID) IF @@ROWCOUNT=0 Begin INSERT INTO Users (SID,First_ScanTime,Last_ScanTime) VALUES (@SID,'" + DateTime.Now.ToString("yyyy-MM-dd HH':'mm':'ss") + "','" + DateTime.Now.ToString("yyyy-MM-dd HH':'mm':'ss") + "') End";
                    SQL_Command.Transaction = Module1.SQL_Transaction;
                    SQL_Command.CommandText = SQL_Text;
                    SQL_Datareader = SQL_Command.ExecuteReader();
                    while (Module1.SQL_Datareader.Read())
                        Module1.Log(Conversions.ToString(SQL_Datareader[0]));
                    SQL_Datareader.Close();
                    SQL_Command.Transaction = Module1.SQL_Transaction;
                    // Read back by SID so the same query serves both the updated and the inserted
                    // row.
                    SQL_Command.CommandText = "Select Users_ID FROM Users WHERE SID = @SID ";
                    SQL_Datareader = SQL_Command.ExecuteReader();
                    while (Module1.SQL_Datareader.Read())
                        Users_ID = Conversions.ToInteger(SQL_Datareader[0]);
                    SQL_Datareader.Close();
                }
                catch (Exception ex)
                {
                    ProjectData.SetProjectError(ex);
                    Module1.Log("DB_DO_User: " + ex.Message);
                    Users_ID = -1;
                    ProjectData.ClearProjectError();
                    return Users_ID;
                }
                // The commit sits inside the non-blank branch, so the blank-SID path leaves the
                // transaction untouched.
                Module1.SQL_Transaction.Commit();
                Module1.SQL_Transaction = Module1.SQL_Connection.BeginTransaction(IsolationLevel.Snapshot);
            }
            return Users_ID;
        }
        /// <summary>
        /// Has the signature of a remote-certificate validation callback. It accepts a server
        /// certificate only when SslPolicyErrors is None, so a name mismatch, a chain error or a
        /// missing certificate all reject the connection.
        /// </summary>
        public static bool AcceptValidCertificates(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            return sslPolicyErrors == SslPolicyErrors.None;
        }
    }
}
