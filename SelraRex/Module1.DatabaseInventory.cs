/*
 * Writes scanned inventory for one system into SQL Server tables: Windows updates and their
 * install history, the links between systems and updates, scheduled task actions, user affinity,
 * and installed software with its manufacturer. Every method builds its command on the shared
 * SQL_Connection, enlists it in the shared SQL_Transaction and reads through the shared
 * SQL_Datareader field, so calls must run one at a time. Most writes are T-SQL upserts: an UPDATE
 * followed by IF @@ROWCOUNT=0 INSERT. Only DB_Deactivate_all_Software, DB_Do_Software and
 * DB_Do_Systems_Software commit and then open a new Snapshot transaction, so rows written by the
 * other methods stay pending until one of those three commits. For Active to mark only software
 * seen in the current scan, DB_Deactivate_all_Software has to run before that scan's
 * DB_Do_Systems_Software calls.
 */
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;
using static Microsoft.VisualBasic.Conversion;
using static Microsoft.VisualBasic.Strings;
using System;
using System.Data;
using System.Globalization;

namespace SelraRex
{
    public static partial class Module1
    {
        /// <summary>
        /// Upserts one update row into WU and then reads its WU_ID back into WU. WU is passed by
        /// ref, so the caller sees that ID and the cleaned Description and KBArticleIDs. Returns
        /// true unless a step throws; in that case the exception is logged with the SQL text and
        /// false is returned. Nothing is committed here.
        /// </summary>
        public static bool SaveWindowsUpdate(ref WU_Structure_Type WU)
        {
            string InfoString = null;
            bool result = true;
            var SQL_Command = SQL_Connection.CreateCommand();

            // Straight apostrophes in the description become acute accents (´) before the value is
            // bound, so the stored text holds no ' character.
            if (!Information.IsNothing(WU.Description))
            {
                WU.Description = WU.Description.Replace("'", "´");
            }

            // A null KBArticleIDs is replaced by an empty string before binding.
            if (Information.IsNothing(WU.KBArticleIDs))
            {
                WU.KBArticleIDs = "";
            }

            try
            {
                // The UPDATE matches on Title and Revision, and the INSERT runs only when that
                // UPDATE touched no row. Update_ID is not part of the match, so an existing row
                // with the same title and revision has its Update_ID overwritten.
                InfoString = "UPDATE WU SET Update_ID=@Update_ID, Category=@Category, LastDeploymentChangeTime=@LastDeploymentChangeTime,Description=@Description, KBArticles=@KBArticles, SupportUrl=@SupportUrl, MoreInfoUrl=@MoreInfoUrl  WHERE (Title=@Title AND Revision=@Revision) IF @@ROWCOUNT=0  INSERT INTO WU (Update_ID,Revision,Title,Category,LastDeploymentChangeTime,Description,KBArticles,SupportUrl,MoreInfoUrl)  VALUES (@Update_ID,@Revision,@Title,@Category,@LastDeploymentChangeTime,@Description,@KBArticles,@SupportUrl,@MoreInfoUrl )";
                AddSqlParameter(SQL_Command, "@Update_ID", WU.Update_ID);
                AddSqlParameter(SQL_Command, "@Category", WU.Category);
                // Only the date part is kept, as yyyy-MM-dd, and the time of day is dropped.
                AddSqlParameter(SQL_Command, "@LastDeploymentChangeTime", WU.LastDeploymentChangeTime.ToString("yyyy-MM-dd"));
                AddSqlParameter(SQL_Command, "@Description", WU.Description);
                AddSqlParameter(SQL_Command, "@KBArticles", WU.KBArticleIDs);
                AddSqlParameter(SQL_Command, "@SupportUrl", WU.SupportUrl);
                AddSqlParameter(SQL_Command, "@MoreInfoUrl", WU.MoreInfoUrls);
                AddSqlParameter(SQL_Command, "@Title", WU.Title);
                AddSqlParameter(SQL_Command, "@Revision", WU.Revision);
                // SQL Server rejects a command on a connection with a pending local transaction
                // unless the command is enlisted in it, which is why every command here is given
                // SQL_Transaction.
                SQL_Command.Transaction = SQL_Transaction;
                SQL_Command.CommandText = InfoString;
                // The upsert normally returns no result set, so this loop usually logs nothing.
                // The reader must be closed before the same command runs again.
                SQL_Datareader = SQL_Command.ExecuteReader();

                while (SQL_Datareader.Read())
                {
                    Log(Conversions.ToString(SQL_Datareader[0]));
                }
                SQL_Datareader.Close();

                // Returns WU_ID from WU for the Update_ID and Revision.
                SQL_Command.Transaction = SQL_Transaction;
                // Reuses @Update_ID and @Revision, which are still bound to this command. This
                // lookup keys on Update_ID, while the upsert above matched on Title.
                SQL_Command.CommandText = "Select WU_ID FROM WU  WHERE Update_ID=@Update_ID AND Revision=@Revision";
                SQL_Datareader = SQL_Command.ExecuteReader();
                while (SQL_Datareader.Read())
                {
                    // If several rows match, the last one read wins. If none match, WU.WU_ID keeps
                    // the value it had on entry.
                    WU.WU_ID = Conversions.ToString(SQL_Datareader[0]);
                }
                SQL_Datareader.Close();
            }
            catch (Exception e)
            {
                // The logged SQL text holds parameter names, not their values.
                Log("DB_DO_WU: " + e.Message);
                Log("DB_DO_WU: " + InfoString);
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Removes every Systems_WU row for the given system. Returns true whenever the statement
        /// runs, including when it deletes nothing, and false after logging if it throws.
        /// </summary>
        public static bool DB_DO_Delete_Systems_WU(int Systems_ID)
        {
            string InfoString = null;
            bool result = true;
            var SQL_Command = SQL_Connection.CreateCommand();

            try
            {
                // The integer is written into the SQL text inside quotes rather than bound as a
                // parameter.
                InfoString = "DELETE FROM Systems_WU WHERE Systems_ID ='" + Systems_ID.ToString() + "'";
                SQL_Command.Transaction = SQL_Transaction;
                SQL_Command.CommandText = InfoString;
                SQL_Datareader = SQL_Command.ExecuteReader();
                while (SQL_Datareader.Read())
                {
                    Log(Conversions.ToString(SQL_Datareader[0]));
                }
                SQL_Datareader.Close();
            }
            catch (Exception e)
            {
                Log("DB_DO_Delets_Systems_WU: " + e.Message);
                Log("DB_DO_WU: " + InfoString);
                result = false;
            }

            return result;
        }

        /// <summary>
        /// Same shape as DB_DO_Delete_Systems_WU, but clears the system's WU_History rows.
        /// </summary>
        public static bool DB_DO_Delete_WU_History(int Systems_ID)
        {
            string InfoString = null;
            bool result = true;
            var SQL_Command = SQL_Connection.CreateCommand();

            try
            {
                InfoString = "DELETE FROM WU_History WHERE Systems_ID ='" + Systems_ID.ToString() + "'";
                SQL_Command.Transaction = SQL_Transaction;
                SQL_Command.CommandText = InfoString;
                SQL_Datareader = SQL_Command.ExecuteReader();
                while (SQL_Datareader.Read())
                {
                    Log(Conversions.ToString(SQL_Datareader[0]));
                }
                SQL_Datareader.Close();
            }
            catch (Exception e)
            {
                Log("DB_DO_Delete_WU_History: " + e.Message);
                Log("DB_DO_WU: " + InfoString);
                result = false;
            }

            return result;
        }

        /// <summary>
        /// Inserts one history entry for a system and update after deriving two display texts from
        /// the numeric codes. History is passed by ref, so the caller also gets Operation_Text and
        /// InstallServerType_Text filled in. There is no update path, so a repeated call issues a
        /// second INSERT.
        /// </summary>
        public static bool DB_DO_WU_History(int Systems_ID, int WU_ID, ref WU_History_Structure_Type History)
        {
            string InfoString = null;
            bool result = true;
            var SQL_Command = SQL_Connection.CreateCommand();

            // Operation 1 maps to Install and 2 to UnInstall. Any other value, including 0 or a
            // negative one, maps to Other.
            switch (History.Operation)
            {
                case 1:
                    History.Operation_Text = "Install";
                    break;
                case 2:
                    History.Operation_Text = "UnInstall";
                    break;
                default:
                    History.Operation_Text = "Other";
                    break;
            }

            // Codes 0 to 2 each get their own name. Code 3 and every value outside 0..3 share the
            // text Others.
            switch (History.InstallServerType)
            {
                case 0:
                    History.InstallServerType_Text = "Default";
                    break;
                case 1:
                    History.InstallServerType_Text = "Managed Server";
                    break;
                case 2:
                    History.InstallServerType_Text = "MS Update Server";
                    break;
                case 3:
                    History.InstallServerType_Text = "Others";
                    break;
                default:
                    History.InstallServerType_Text = "Others";
                    break;
            }

            try
            {
                // The format quotes its colons, so the separator is ':' whatever the current
                // culture uses, and HH gives a 24-hour value. For example, a quarter past two in
                // the afternoon is written as 14:15:00. The two text columns come from the fixed
                // strings above.
                InfoString = "INSERT INTO WU_History (Systems_ID,WU_ID,ActionTime,Operation,OperationText,HResult,SourceServerType,ServerTypeText)  VALUES ('" + Systems_ID.ToString() + "','" + WU_ID.ToString() + "','" + History.ActionTime.ToString("yyyy-MM-dd HH':'mm':'ss") + "','" + History.Operation.ToString() + "','" + History.Operation_Text + "','" + History.HResult.ToString() + "','" + History.InstallServerType.ToString() + "','" + History.InstallServerType_Text + "')";
                SQL_Command.Transaction = SQL_Transaction;
                SQL_Command.CommandText = InfoString;
                SQL_Datareader = SQL_Command.ExecuteReader();
                // The INSERT returns no rows; the empty loop only drains the reader before Close.
                while (SQL_Datareader.Read())
                {
                }
                SQL_Datareader.Close();
            }
            catch (Exception e)
            {
                Log("DB_DO_WU_History: " + e.Message);
                Log("DB_DO_WU_History: " + History.ActionTime.ToString());
                Log("DB_DO_WU: " + InfoString);
                result = false;
            }
            return result;
        }


        /// <summary>
        /// Links one update to one system in Systems_WU, recording whether it is installed and
        /// which source reported it. WU is taken by ref, so a rejected Deadline comes back to the
        /// caller as an empty string.
        /// </summary>
        public static bool DB_DO_Systems_WU(int Systems_ID, int WU_ID, ref WU_Structure_Type WU)
        {
            string InfoString = null;
            bool result = true;
            var SQL_Command = SQL_Connection.CreateCommand();

            try
            {
                // Deadline must be exactly yyyyMMdd and form a real calendar date. A null or empty
                // value, or any other shape such as one with separators, is replaced by '' before
                // it is written.
                if (!DateTime.TryParseExact(WU.Deadline, "yyyyMMdd", new CultureInfo("en-US"), DateTimeStyles.None, out _))
                {
                    WU.Deadline = "";
                }

                // The two branches use separate ifs. When both flags are set, the Windows Update
                // statement follows this one and sets its own flag on the same row.
                if (WU.IsManagedServer)
                {
                    // A row matched on Systems_Id and WU_ID gets IsInstalled refreshed and
                    // IsManagedServer set to '1'. Deadline is written only when the row is
                    // inserted, and a new row here starts with IsWindowsUpdate '0'.
                    InfoString = "UPDATE Systems_WU SET Isinstalled='" + WU.IsInstalled.ToString() + "' , IsManagedServer='1' WHERE Systems_Id = '" + Systems_ID.ToString() + "' AND WU_ID = '" + WU_ID.ToString() + "' IF @@ROWCOUNT=0 INSERT INTO Systems_WU (Systems_ID,WU_ID,Deadline,IsInstalled,IsManagedServer,IsWindowsUpdate) VALUES ('" + Systems_ID.ToString() + "','" + WU_ID.ToString() + "','" + WU.Deadline + "','" + WU.IsInstalled.ToString() + "', '1', '0')";
                }

                if (WU.IsWindowsUpdate)
                {
                    // The leading space keeps the two batches apart when both flags are set. If
                    // only IsWindowsUpdate is set, InfoString is still null, and C# concatenation
                    // treats null as empty.
                    InfoString += " UPDATE Systems_WU SET Isinstalled='" + WU.IsInstalled.ToString() + "' , IsWindowsUpdate='1'WHERE Systems_Id = '" + Systems_ID.ToString() + "' AND WU_ID = '" + WU_ID.ToString() + "' IF @@ROWCOUNT=0 INSERT INTO Systems_WU (Systems_ID,WU_ID,Deadline,IsInstalled,IsManagedServer,IsWindowsUpdate) VALUES ('" + Systems_ID.ToString() + "','" + WU_ID.ToString() + "','" + WU.Deadline + "','" + WU.IsInstalled.ToString() + "', '0', '1')";
                }

                // When neither flag is set, InfoString stays null and the command has no text.
                // ExecuteReader then throws, and the catch logs the error and returns false.
                SQL_Command.Transaction = SQL_Transaction;
                SQL_Command.CommandText = InfoString;
                SQL_Datareader = SQL_Command.ExecuteReader();
                while (SQL_Datareader.Read())
                {
                }
                SQL_Datareader.Close();
            }
            catch (Exception e)
            {
                Log("DB_DO_Systems_WU: " + e.Message);
                Log("DB_DO_Systems_WU Title: " + WU.Title);
                Log("DB_DO_WU SQL: " + InfoString);
                result = false;
            }

            return result;
        }

        /// <summary>
        /// Upserts one task action row keyed by system, task and ItemName. StartTime and EndTime
        /// must not be null, because their Replace calls run before the try block and an exception
        /// there reaches the caller unlogged.
        /// </summary>
        public static bool DB_DO_Systems_TaskActions(int Systems_ID, int Task_ID, TasksAction_Structure_Type TaskAction)
        {
            string InfoString = null;
            bool result = true;
            var SQL_Command = SQL_Connection.CreateCommand();

            if (!Information.IsNothing(TaskAction.TaskName))
            {
                TaskAction.TaskName = TaskAction.TaskName.Replace("'", "´");
            }

            if (!Information.IsNothing(TaskAction.TaskDescription))
            {
                TaskAction.TaskDescription = TaskAction.TaskDescription.Replace("'", "´");
            }

            // A dotted time such as 12.30.45 becomes 12:30:45. Every dot is replaced, so any other
            // dots in the value change too.
            TaskAction.StartTime = TaskAction.StartTime.Replace(".", ":");
            TaskAction.EndTime = TaskAction.EndTime.Replace(".", ":");

            try
            {
                // The system and task IDs are put into the text as quoted integers, while the item
                // fields are bound. Because ItemName is part of the UPDATE key, the same item
                // under another task or system gets its own row.
                InfoString = "UPDATE Systems_TaskActions SET ItemDescription = @ItemDescription,Action =@Action,ExitCode =@ExitCode,ExitString =@ExitString,StartTime =@StartTime,EndTime =@EndTime WHERE Systems_Id = '" + Systems_ID.ToString() + "' AND Tasks_ID = '" + Task_ID.ToString() + "' AND ItemName = @ItemName IF @@ROWCOUNT=0 INSERT INTO Systems_TaskActions (Systems_ID,Tasks_ID,ItemName,ItemDescription,Action,ExitCode,ExitString,StartTime,EndTime) VALUES ('" + Systems_ID.ToString() + "','" + Task_ID.ToString() + "',@ItemName,@ItemDescription,@Action,@ExitCode,@ExitString,@StartTime,@EndTime)";
                AddSqlParameter(SQL_Command, "@ItemName", TaskAction.ItemName);
                AddSqlParameter(SQL_Command, "@ItemDescription", TaskAction.ItemDescription);
                AddSqlParameter(SQL_Command, "@Action", TaskAction.Action);
                AddSqlParameter(SQL_Command, "@ExitCode", TaskAction.ExitCode);
                AddSqlParameter(SQL_Command, "@ExitString", TaskAction.ExitString);
                AddSqlParameter(SQL_Command, "@StartTime", TaskAction.StartTime);
                AddSqlParameter(SQL_Command, "@EndTime", TaskAction.EndTime);
                SQL_Command.Transaction = SQL_Transaction;
                SQL_Command.CommandText = InfoString;
                SQL_Datareader = SQL_Command.ExecuteReader();
                while (SQL_Datareader.Read())
                {
                }
                SQL_Datareader.Close();
            }
            catch (Exception e)
            {
                Log("DB_DO_Systems_TaskActions: " + e.Message);
                Log("DB_DO_Systems_TaskActions SQL: " + InfoString);
                result = false;
            }

            return result;
        }

        public static bool DB_DO_Systems_Users(int Systems_ID, User_Rec_Type User)
        {
            string InfoString = null;
            bool result = true;
            var SQL_Command = SQL_Connection.CreateCommand();

            try
            {
                InfoString = "UPDATE Systems_Users SET Affinity_Time=@Affinity_Time,Last_ScanTime=@ScanTime WHERE Systems_Id = '" + Systems_ID.ToString() + "' AND Users_ID = '" + User.Users_ID.ToString() + "' IF @@ROWCOUNT=0 INSERT INTO Systems_Users (Systems_ID,Users_ID,Affinity_Code,Affinity_Time,First_ScanTime,Last_ScanTime) VALUES ('" + Systems_ID.ToString() + "','" + User.Users_ID.ToString() + "',@Affinity_Code,@Affinity_Time,@ScanTime,@ScanTime)";
                AddSqlParameter(SQL_Command, "@Affinity_Time", User.LastUseTime);
                AddSqlParameter(SQL_Command, "@Affinity_Code", User.Affinity_Code);
                // The scan time is the local clock at the moment of the call, formatted with
                // literal colons.
                AddSqlParameter(SQL_Command, "@ScanTime", DateTime.Now.ToString("yyyy-MM-dd HH':'mm':'ss"));
                SQL_Command.Transaction = SQL_Transaction;
                SQL_Command.CommandText = InfoString;
                SQL_Datareader = SQL_Command.ExecuteReader();
                while (SQL_Datareader.Read())
                {
                }
                SQL_Datareader.Close();
            }
            catch (Exception e)
            {
                Log("DB_DO_Systems_Users    : " + e.Message);
                Log("DB_DO_Systems_Users SQL: " + InfoString);
                result = false;
            }

            return result;
        }

        /// <summary>
        /// Sets Active to '0' on all Systems_Software and Systems_Software_Updates rows of the
        /// system held in the shared System_Rec, then commits. It takes no parameter, so
        /// System_Rec.Systems_ID must already be set.
        /// </summary>
        public static bool DB_Deactivate_all_Software()
        {
            var SQL_Command = SQL_Connection.CreateCommand();
            bool DB_Deactivate_all_Software = true;
            try
            {
                string InfoString = "UPDATE Systems_Software SET Active='0' WHERE Systems_Id = '" + System_Rec.Systems_ID.ToString() + "'";
                SQL_Command.Transaction = SQL_Transaction;
                SQL_Command.CommandText = InfoString;
                SQL_Datareader = SQL_Command.ExecuteReader();
                while (SQL_Datareader.Read())
                {
                    Log(Conversions.ToString(SQL_Datareader[0]));
                }
                SQL_Datareader.Close();

                // The same system ID clears the update table too, so both changes land in one
                // commit.
                InfoString = "UPDATE Systems_Software_Updates SET Active='0' WHERE Systems_Id = '" + System_Rec.Systems_ID.ToString() + "'";
                SQL_Command.Transaction = SQL_Transaction;
                SQL_Command.CommandText = InfoString;
                SQL_Datareader = SQL_Command.ExecuteReader();
                while (SQL_Datareader.Read())
                {
                    Log(Conversions.ToString(SQL_Datareader[0]));
                }
                SQL_Datareader.Close();
            }
            catch (Exception e)
            {
                // This path returns before the commit, so the shared transaction stays open with
                // whatever the first UPDATE already changed.
                Log("DB_Deactivate_all_Software: " + e.Message);
                DB_Deactivate_all_Software = false;
                return DB_Deactivate_all_Software;
            }

            // The commit also makes durable any pending writes from the methods that do not commit
            // themselves. A new Snapshot transaction is opened at once because the other methods
            // assign SQL_Transaction to their commands and need a live one.
            SQL_Transaction.Commit();
            SQL_Transaction = SQL_Connection.BeginTransaction(IsolationLevel.Snapshot);

            return DB_Deactivate_all_Software;
        }

        /// <summary>
        /// Returns the Software_ID matching the ProductCode, DisplayName and DisplayVersion of SW,
        /// creating the manufacturer and software rows when no match exists. Returns -1 when the
        /// first lookup or the upsert throws, and also when the read-back after the upsert finds no
        /// row.
        /// </summary>
        public static int DB_Do_Software(SW_Rec_Type SW)
        {
            var SQL_Command = SQL_Connection.CreateCommand();
            int Software_ID = -1;

            try
            {
                // All four parameters are bound once and stay on this command for every statement
                // below. @Publisher is used only by the manufacturer statements, and later
                // AddSqlParameter calls add to the same command.
                AddSqlParameter(SQL_Command, "@ProductCode", SW.ProductCode);
                AddSqlParameter(SQL_Command, "@DisplayName", SW.DisplayName);
                AddSqlParameter(SQL_Command, "@DisplayVersion", SW.DisplayVersion);
                AddSqlParameter(SQL_Command, "@Publisher", SW.Publisher);
                SQL_Command.Transaction = SQL_Transaction;
                SQL_Command.CommandText = "Select Software_ID FROM Software WHERE ProductCode=@ProductCode AND DisplayName=@DisplayName AND DisplayVersion=@DisplayVersion";
                SQL_Datareader = SQL_Command.ExecuteReader();
                while (SQL_Datareader.Read())
                {
                    // A match replaces the -1 sentinel; with several matches, the last one read
                    // wins.
                    Software_ID = Conversions.ToInteger(SQL_Datareader[0]);
                }
                SQL_Datareader.Close();
            }
            catch (Exception e)
            {
                Log("DB_DO_Software: " + e.Message);
                return -1;
            }

            // Only an unknown product reaches this block. A found ID goes straight to the commit.
            if (Software_ID == -1)
            {
                try
                {
                    // Errors from adding the manufacturer do not stop the method. The select below
                    // looks up the Manufacturers_ID by name whether or not this insert succeeded.
                    SQL_Command.CommandText = "INSERT INTO Manufacturers(Manufacturer_NAME) VALUES (@Publisher)";
                    SQL_Command.Transaction = SQL_Transaction;
                    SQL_Datareader = SQL_Command.ExecuteReader();
                    while (SQL_Datareader.Read())
                    {
                    }
                    SQL_Datareader.Close();
                }
                catch (Exception e)
                {
                }


                try
                {
                    SQL_Command.Transaction = SQL_Transaction;
                    SQL_Command.CommandText = "Select Manufacturers_ID FROM Manufacturers WHERE Manufacturer_NAME=@Publisher";
                    SQL_Datareader = SQL_Command.ExecuteReader();
                    while (SQL_Datareader.Read())
                    {
                        // If no manufacturer row matches, SW.Manufacturers_ID keeps the value it
                        // came in with.
                        SW.Manufacturers_ID = Conversions.ToInteger(SQL_Datareader[0]);
                    }
                    SQL_Datareader.Close();
                }
                catch (Exception e)
                {
                    Log("DB_DO_Software, Manufacturer not found: " + e.Message);
                }


                try
                {
                    // The match uses the same three columns as the first lookup, so a row already
                    // keyed by them is updated rather than inserted again. The remaining fields
                    // are bound as text via ToString and Conversions.ToString.
                    string InfoString = "UPDATE Software SET Manufacturers_ID=@Manufacturers_ID,UninstallString=@UninstallString,IsUpdate=@IsUpdate,IsSystemComponent=@IsSystemComponent  WHERE (ProductCode=@ProductCode AND DisplayName=@DisplayName AND DisplayVersion=@DisplayVersion) IF @@ROWCOUNT=0  INSERT INTO Software (Manufacturers_ID,ProductCode,DisplayName,DisplayVersion,UninstallString,IsUpdate,IsSystemComponent)  VALUES (@Manufacturers_ID,@ProductCode,@DisplayName,@DisplayVersion,@UninstallString,@IsUpdate,@IsSystemComponent)";
                    AddSqlParameter(SQL_Command, "@Manufacturers_ID", SW.Manufacturers_ID.ToString());
                    AddSqlParameter(SQL_Command, "@UninstallString", SW.UninstallString);
                    AddSqlParameter(SQL_Command, "@IsUpdate", Conversions.ToString(SW.IsUpdate));
                    AddSqlParameter(SQL_Command, "@IsSystemComponent", Conversions.ToString(SW.IsSystemComponent));
                    SQL_Command.Transaction = SQL_Transaction;
                    SQL_Command.CommandText = InfoString;
                    SQL_Datareader = SQL_Command.ExecuteReader();
                    while (SQL_Datareader.Read())
                    {
                        Log(Conversions.ToString(SQL_Datareader[0]));
                    }
                    SQL_Datareader.Close();
                    SQL_Command.Transaction = SQL_Transaction;
                    // Reads back the ID of the row the upsert just updated or inserted, using the
                    // parameters still bound to the command.
                    SQL_Command.CommandText = "Select Software_ID FROM Software WHERE ProductCode=@ProductCode AND DisplayName=@DisplayName AND DisplayVersion=@DisplayVersion";
                    SQL_Datareader = SQL_Command.ExecuteReader();
                    while (SQL_Datareader.Read())
                    {
                        Software_ID = Conversions.ToInteger(SQL_Datareader[0]);
                    }
                    SQL_Datareader.Close();
                }
                catch (Exception e)
                {
                    Log("DB_DO_Software: " + e.Message);
                    // This return skips the commit, leaving the manufacturer insert in the
                    // still-open transaction.
                    return -1;
                }
            }

            // The commit below runs even when Software_ID is still -1, that is, when the read-back
            // found no row.
            SQL_Transaction.Commit();
            // A found ID and a newly inserted one both pass through here, and the next Snapshot
            // transaction is ready for the calls that follow.
            SQL_Transaction = SQL_Connection.BeginTransaction(IsolationLevel.Snapshot);
            return Software_ID;
        }

        /// <summary>
        /// Upserts the link between Systems_ID and SW.Software_ID in Systems_Software and returns
        /// its Systems_Software_ID. SW.Software_ID must already hold the product's ID, for example
        /// the value DB_Do_Software returns. Returns 0 when a statement throws and -1 when the
        /// read-back finds no row.
        /// </summary>
        public static int DB_Do_Systems_Software(SW_Rec_Type SW, int Systems_ID)
        {
            var SQL_Command = SQL_Connection.CreateCommand();
            int Systems_Software_ID = -1;

            // Reduces a hive path to the profile folder name. C:\Users\name\NTUser.Dat loses
            // \NTUser.Dat and then everything up to the last backslash, leaving name. The removal
            // is case-sensitive, so C:\Users\name\NTUSER.DAT keeps its file name and ends up as
            // NTUSER.DAT.
            if (!string.IsNullOrEmpty(SW.Profile))
            {
                SW.Profile = SW.Profile.Replace(@"\NTUser.Dat", "");
                // A value with no backslash is left as it is.
                if (!(SW.Profile.LastIndexOf(@"\") == -1))
                {
                    SW.Profile = SW.Profile.Substring(SW.Profile.LastIndexOf(@"\") + 1);
                }
            }

            // Same check as Deadline in DB_DO_Systems_WU: anything that is not a valid yyyyMMdd
            // date is stored as ''.
            if (!DateTime.TryParseExact(SW.InstallDate, "yyyyMMdd", new CultureInfo("en-US"), DateTimeStyles.None, out _))
            {
                SW.InstallDate = "";
            }

            // The branch depends on the text of DB_Version. A value beginning with 8.2.5 selects
            // the statement that also writes Profile; any other value uses the one without it, and
            // Profile is then not saved.
            if (DB_Version.StartsWith("8.2.5"))
            {
                try
                {
                    // Setting Active='1' re-marks software that DB_Deactivate_all_Software
                    // cleared. Rows not seen in this scan stay at '0'. First_ScanTime is set only
                    // on insert.
                    string InfoString = "UPDATE Systems_Software SET Last_ScanTime=@ScanTime,InstallDate=@InstallDate,InstallLocation=@InstallLocation,InstallSource=@InstallSource,LocalInstallSource=@LocalInstallSource,UninstallString=@UninstallString,Profile=@Profile,Active='1'  WHERE (Systems_ID='" + Systems_ID.ToString() + "' AND Software_ID='" + SW.Software_ID.ToString() + "') IF @@ROWCOUNT=0  INSERT INTO Systems_Software (Systems_ID,Software_ID,First_ScanTime,Last_ScanTime,InstallDate,InstallLocation,InstallSource,LocalInstallSource,UninstallString,Profile,Active)  VALUES ('" + Systems_ID.ToString() + "','" + SW.Software_ID.ToString() + "',@ScanTime,@ScanTime,@InstallDate,@InstallLocation,@InstallSource,@LocalInstallSource,@UninstallString,@Profile,'1' )";
                    AddSqlParameter(SQL_Command, "@ScanTime", DateTime.Now.ToString("yyyy-MM-dd HH':'mm':'ss"));
                    AddSqlParameter(SQL_Command, "@InstallDate", SW.InstallDate);
                    AddSqlParameter(SQL_Command, "@InstallLocation", SW.InstallLocation);
                    AddSqlParameter(SQL_Command, "@InstallSource", SW.InstallSource);
                    AddSqlParameter(SQL_Command, "@LocalInstallSource", SW.LocalInstallSource);
                    AddSqlParameter(SQL_Command, "@UninstallString", SW.UninstallString);
                    AddSqlParameter(SQL_Command, "@Profile", SW.Profile);
                    SQL_Command.Transaction = SQL_Transaction;
                    SQL_Command.CommandText = InfoString;
                    SQL_Datareader = SQL_Command.ExecuteReader();
                    while (SQL_Datareader.Read())
                    {
                        Log(Conversions.ToString(SQL_Datareader[0]));
                    }
                    SQL_Datareader.Close();
                    SQL_Command.Transaction = SQL_Transaction;
                    // Reads back the row ID for this system and software pair. If no row is found,
                    // the -1 default remains.
                    SQL_Command.CommandText = "Select Systems_Software_ID FROM Systems_Software WHERE Systems_ID='" + Systems_ID.ToString() + "' AND Software_ID='" + SW.Software_ID.ToString() + "'";
                    SQL_Datareader = SQL_Command.ExecuteReader();
                    while (SQL_Datareader.Read())
                    {
                        Systems_Software_ID = Conversions.ToInteger(SQL_Datareader[0]);
                    }
                    SQL_Datareader.Close();
                }
                catch (Exception e)
                {
                    Log("DB_DO_Systems_Software: " + e.Message);
                    // This error path returns 0, distinct from the -1 of an empty read-back, and
                    // skips the commit.
                    return 0;
                }
            }
            else
            {
                try
                {
                    // Identical to the branch above, except that the Profile column and its
                    // parameter are left out.
                    string InfoString = "UPDATE Systems_Software SET Last_ScanTime=@ScanTime,InstallDate=@InstallDate,InstallLocation=@InstallLocation,InstallSource=@InstallSource,LocalInstallSource=@LocalInstallSource,UninstallString=@UninstallString,Active='1'  WHERE (Systems_ID='" + Systems_ID.ToString() + "' AND Software_ID='" + SW.Software_ID.ToString() + "') IF @@ROWCOUNT=0  INSERT INTO Systems_Software (Systems_ID,Software_ID,First_ScanTime,Last_ScanTime,InstallDate,InstallLocation,InstallSource,LocalInstallSource,UninstallString,Active)  VALUES ('" + Systems_ID.ToString() + "','" + SW.Software_ID.ToString() + "',@ScanTime,@ScanTime,@InstallDate,@InstallLocation,@InstallSource,@LocalInstallSource,@UninstallString,'1' )";
                    AddSqlParameter(SQL_Command, "@ScanTime", DateTime.Now.ToString("yyyy-MM-dd HH':'mm':'ss"));
                    AddSqlParameter(SQL_Command, "@InstallDate", SW.InstallDate);
                    AddSqlParameter(SQL_Command, "@InstallLocation", SW.InstallLocation);
                    AddSqlParameter(SQL_Command, "@InstallSource", SW.InstallSource);
                    AddSqlParameter(SQL_Command, "@LocalInstallSource", SW.LocalInstallSource);
                    AddSqlParameter(SQL_Command, "@UninstallString", SW.UninstallString);
                    SQL_Command.Transaction = SQL_Transaction;
                    SQL_Command.CommandText = InfoString;
                    SQL_Datareader = SQL_Command.ExecuteReader();
                    while (SQL_Datareader.Read())
                    {
                        Log(Conversions.ToString(SQL_Datareader[0]));
                    }
                    SQL_Datareader.Close();
                    SQL_Command.Transaction = SQL_Transaction;
                    SQL_Command.CommandText = "Select Systems_Software_ID FROM Systems_Software WHERE Systems_ID='" + Systems_ID.ToString() + "' AND Software_ID='" + SW.Software_ID.ToString() + "'";
                    SQL_Datareader = SQL_Command.ExecuteReader();
                    while (SQL_Datareader.Read())
                    {
                        Systems_Software_ID = Conversions.ToInteger(SQL_Datareader[0]);
                    }
                    SQL_Datareader.Close();
                }
                catch (Exception e)
                {
                    Log("DB_DO_Systems_Software: " + e.Message);
                    return 0;
                }
            }

            // Commits the link and opens a new Snapshot transaction, as DB_Do_Software does,
            // before returning the ID.
            SQL_Transaction.Commit();
            SQL_Transaction = SQL_Connection.BeginTransaction(IsolationLevel.Snapshot);

            return Systems_Software_ID;
        }
    }
}
