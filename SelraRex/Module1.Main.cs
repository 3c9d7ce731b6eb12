/*
 * Runs one inventory pass for the local machine, driven by command-line switches. It first clears
 * the log and stamps the INI file of each category whose switch was passed. It then resets the
 * shared System_Rec, checks whether the deploy share is reachable, resolves the cloud tenant,
 * makes sure the cloud and distribution point certificates are in place, and rebuilds the
 * schedule. A final pass over the arguments runs each requested collector in argument order. Each
 * collector sends to the cloud endpoint when a tenant is known, and then either to the SQL
 * database or, when no database connection is made, to the distribution point URL. Most collectors
 * catch and log their own exceptions, so one failing switch does not stop the next; anything else
 * reaches the outer handler, which ends the pass before "Finish" is logged.
 */
using System;
using System.Linq;
using System.Text;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;

namespace SelraRex
{
    public static partial class Module1
    {
        /// <summary>
        /// Entry point. The single-threaded apartment attribute matters because the method reaches
        /// COM-based components, such as the web browser version and the WUApiLib update scans,
        /// which expect an STA thread.
        /// </summary>
        [STAThread()]
        public static void Main()
        {
            // Removes the previous run's log so this run's log holds only its own entries. Any
            // failure here, for example a locked file, is swallowed so the inventory still runs.
            try { System.IO.File.Delete(LogFile); }
            catch (Exception) { }
            // All four paths sit under the native Program Files folder. Each is passed to
            // Ensure_Ini_File_Exist with "INVENTORY" before the loop below, which only touches
            // files that exist.
            string INIFile_SW = Get_Native_ProgramFiles() + @"\abc-deploy\Inventory\SW.Ini";
            string INIFile_HW = Get_Native_ProgramFiles() + @"\abc-deploy\Inventory\HW.Ini";
            string INIFile_WSUS = Get_Native_ProgramFiles() + @"\abc-deploy\Inventory\WSUS.Ini";
            string INIFile_SA = Get_Native_ProgramFiles() + @"\abc-deploy\Inventory\SYSTEMAFFINITY.Ini";
            Ensure_Ini_File_Exist(INIFile_SW, "INVENTORY");
            Ensure_Ini_File_Exist(INIFile_HW, "INVENTORY");
            Ensure_Ini_File_Exist(INIFile_WSUS, "INVENTORY");
            Ensure_Ini_File_Exist(INIFile_SA, "INVENTORY");
            // First pass over the arguments: /WSUS, /SW, /HW and /SYSTEMAFFINITY each set the
            // matching INI's write time to now (UTC) before any collection runs. The stamp is
            // therefore written even when the collector later fails. /TASKS and /USERAFFINITY have
            // no INI and do nothing here. Matching goes through ToUpper, so "/sw" counts as "/SW";
            // unknown switches match no case.
            try
            {
                int Idx;
                // Idx2 is the last valid index. With no arguments it is -1, so the loop body never
                // runs.
                int Idx2 = SelraRex.My.MyProject.Application.CommandLineArgs.Count - 1;
                for (Idx = 0; Idx <= Idx2; Idx++)
                {
                    switch (SelraRex.My.MyProject.Application.CommandLineArgs[Idx].ToUpper())
                    {
                        case "/WSUS":
                            {
                                if (System.IO.File.Exists(INIFile_WSUS))
                                    System.IO.File.SetLastWriteTimeUtc(INIFile_WSUS, DateTime.UtcNow);
                                break;
                            }
                        case "/TASKS":
                            {
                                break;
                            }
                        case "/SW":
                            {
                                if (System.IO.File.Exists(INIFile_SW))
                                    System.IO.File.SetLastWriteTimeUtc(INIFile_SW, DateTime.UtcNow);
                                break;
                            }
                        case "/HW":
                            {
                                if (System.IO.File.Exists(INIFile_HW))
                                    System.IO.File.SetLastWriteTimeUtc(INIFile_HW, DateTime.UtcNow);
                                break;
                            }
                        case "/USERAFFINITY":
                            {
                                break;
                            }
                        case "/SYSTEMAFFINITY":
                            {
                                if (System.IO.File.Exists(INIFile_SA))
                                    System.IO.File.SetLastWriteTimeUtc(INIFile_SA, DateTime.UtcNow);
                                break;
                            }
                    }
                }
            }
            catch (Exception) { }
            try
            {
                Log("Starting SOLMEREN-Inventory 9.3");
                // Sets a process-wide certificate validation callback on ServicePointManager, so
                // every later HTTPS request made through that stack (ping, uploads, certificate
                // requests) is checked by AcceptValidCertificates.
                System.Net.ServicePointManager.ServerCertificateValidationCallback = AcceptValidCertificates;
                // Gives every text field of the shared record an empty value and the memory counts
                // the string "0". Fields read before a collector fills them then hold "" or "0"
                // rather than null. Each collector below still replaces System_Rec with a new
                // instance.
                System_Rec.ChassisType = "";
                System_Rec.OS_Description = "";
                System_Rec.AD_Description = "";
                System_Rec.Manufacturer_Name = "";
                System_Rec.Model = "";
                System_Rec.Serial = "";
                System_Rec.Memory = "0";
                System_Rec.MemoryMax = "0";
                System_Rec.MemoryBanks = "0";
                System_Rec.MemoryBanks_Used = "0";
                System_Rec.MemoryBanks_Free = "0";
                System_Rec.Version = "";
                System_Rec.OperatingSystem = "";
                System_Rec.ProductKey = "";
                System_Rec.ProductKeyOEM = "";
                System_Rec.OSArchitecture = "";
                System_Rec.ServicePack = "";
                System_Rec.OSReleaseID = "";
                System_Rec.OSVersion = "";
                System_Rec.SystemDrive = System.Environment.GetEnvironmentVariable("SystemDrive");
                System_Rec.IEVersion = Temp_WebBrowser.Version.ToString();
                // Online records whether the system INI on the deploy share was found. In this
                // method it only decides whether the SQL settings are logged further down.
                if (FileExistsHelper.FileExists(Get_System_Ini(), 2000))
                {
                    Online = true;
                    Log("Deploy share is Online");
                }
                else
                {
                    Online = false;
                    Log("Deploy share is Offline");
                }
                // Makes sure the hardware and software output folders exist. Each path gets a
                // trailing backslash before the call, and Folder goes by ref, so it is rebuilt
                // from Outfile_SWDir for the second call rather than reused.
                string Folder = Outfile_HWDir() + @"\";
                MakeSureDirectoryPathExists(ref Folder);
                Folder = Outfile_SWDir() + @"\";
                MakeSureDirectoryPathExists(ref Folder);
                // These identity values are resolved once and kept in shared fields for the
                // certificate steps and collectors that follow.
                X500Name = Get_X500Name();
                DNSComputerName = Get_DNSComputerName();
                DP_URL = Get_DP_URL();
                // Second pass, looking for /CLOUD=tenant[,expected]. Substring(7) drops the
                // seven-character "/CLOUD=" prefix and the rest is upper-cased. So
                // "/cloud=aaa,bbb" gives Tenant_ID "AAA" and Expected_GUID "BBB"; without a comma
                // only Tenant_ID is set. Any text after a second comma is ignored, and each later
                // /CLOUD= switch overwrites Tenant_ID.
                int Idx;
                int Idx2 = SelraRex.My.MyProject.Application.CommandLineArgs.Count - 1;
                for (Idx = 0; Idx <= Idx2; Idx++)
                {
                    if (SelraRex.My.MyProject.Application.CommandLineArgs[Idx].ToUpper().StartsWith("/CLOUD="))
                    {
                        string Cloud_Tenant = SelraRex.My.MyProject.Application.CommandLineArgs[Idx].Substring(7).ToUpper();
                        Tenant_ID = Cloud_Tenant.Split(',')[0];
                        if (Cloud_Tenant.Contains(","))
                        {
                            Expected_GUID = Cloud_Tenant.Split(',')[1];
                        }
                        // A value that fails IsGUID is logged and cleared. Expected_GUID is only
                        // checked when it is non-empty. A cleared Tenant_ID sends control to the
                        // certificate-derived branch below.
                        if (!IsGUID(Tenant_ID))
                        {
                            Log("Tenant ID: " + Tenant_ID + " not valid");
                            Tenant_ID = "";
                        }
                        if (Expected_GUID != "" && !IsGUID(Expected_GUID))
                        {
                            Log("Expected_GUID: " + Expected_GUID + " not valid");
                            Expected_GUID = "";
                        }
                    }
                }
                // With a tenant from the command line, invalid client certificates cause every
                // cloud certificate to be deleted and a new one requested. The second validity
                // check tests that request's outcome. If it is still invalid, the schedule is
                // rebuilt with false and both IDs are logged.
                if (Tenant_ID != "")
                {
                    if (!Cloud_Client_Cert_IsValid())
                    {
                        Log("Client certificates not found or invalid");
                        Cloud_Delete_All_Certs();
                        Cloud_CertReq();
                    }

                    if (!Cloud_Client_Cert_IsValid())
                    {
                        Schedule.Make_Schedule(false);
                        Log("Cloud certificate not found or not valid: " + Tenant_ID + Expected_GUID);
                        Log("    Tenant_ID   : " + Tenant_ID);
                        Log("    Expected_ID : " + Expected_GUID);
                    }
                }
                else
                {
                    // Without a usable /CLOUD= tenant, the tenant is read back from the installed
                    // certificates. The ping below runs whenever Tenant_ID ends up non-empty,
                    // whether or not the validity check here passed.
                    Tenant_ID = Cloud_Get_Tenant_From_Certs();
                    if (!Cloud_Client_Cert_IsValid())
                    {
                        Schedule.Make_Schedule(false);
                        Log("Cloud certificate not found or not valid: ");
                    }
                }
                if (Tenant_ID != "")
                {
                    // The ?? "" maps a null reply to an empty string. That matches no case, so a
                    // null reply, like any unlisted reply, falls through with nothing done. The
                    // two subscription replies are only logged, and delivery continues.
                    string CLOUD_DP_Ping = DP_PING(Cloud_DP_Url + "/CloudPing.aspx", The_Client_Certificate_Cloud);
                    switch (CLOUD_DP_Ping ?? "")
                    {
                        case "Cloud Subscription Oversubscribed":
                            {
                                Log("Cloud ping failed - Subscription count exceeded");
                                Log("Cloud ping failed - Continuing data delivery");
                                break;
                            }
                        case "Cloud Subscription Expired":
                            {
                                Log("Cloud ping failed - Subscription Expired");
                                Log("Cloud ping failed - Continuing data delivery");
                                break;
                            }
                        // When the reply says the certificate is untrusted, the schedule is
                        // rebuilt with false and all cloud certificates are deleted. A new request
                        // is made only when Expected_GUID was given on the command line. Tenant_ID
                        // is not cleared, so the cloud uploads below are still attempted in this
                        // run.
                        case "403.16 - Client certificate Is untrusted Or invalid":
                            {
                                Log("Cloud ping failed - Invalid certificate");
                                Schedule.Make_Schedule(false);
                                Cloud_Delete_All_Certs();
                                if (Expected_GUID != "")
                                {
                                    Cloud_CertReq();
                                    if (!Cloud_Client_Cert_IsValid())
                                    {
                                        Log("Cloud certificate not found or not valid: " + Tenant_ID + Expected_GUID);
                                        Log("    Tenant_ID   : " + Tenant_ID);
                                        Log("    Expected_ID : " + Expected_GUID);
                                    }
                                }

                                break;
                            }
                    }
                }
                // The distribution point client certificate and the CA certificate are each
                // requested only when their own check fails. This happens regardless of whether a
                // cloud tenant exists.
                if (!DP_Client_Cert_IsValid())
                {
                    DP_CertReq();
                }

                if (!DP_CA_Cert_IsValid())
                {
                    DP_CAReq();
                }

                // Every path that reaches this line rebuilds the schedule with true, after any
                // earlier false call made on a certificate failure.
                Schedule.Make_Schedule(true);
                if (Online)
                {
                    // Reads from the system INI, falling back to "Unknown", or "SQL" for the
                    // authentication mode, when a key is absent.
                    Log(@"Sql Instance = " + Get_Ini(Product_Information, Product_Information_SQL_Instance, "Unknown", Get_System_Ini()));
                    Log(@"Sql DB       = " + Get_Ini(Product_Information, Product_Information_SQL_DB, "Unknown", Get_System_Ini()));
                    Log(@"Sql Auth     = " + Get_Ini(Product_Information, Product_Information_SQL_Authentication, "SQL", Get_System_Ini()));
                    Log(@"Sql UserName = " + Get_Ini(Product_Information, Product_Information_SQL_UserName, "Unknown", Get_System_Ini()));
                    Log(@"DP URL       = " + DP_URL);
                    Log("");
                }

                // Final pass runs one collector per recognised switch, in command-line order; a
                // repeated switch runs its collector again. Idx and Idx2 reuse the earlier locals.
                // /USERAFFINITY matches but does nothing.
                Idx2 = SelraRex.My.MyProject.Application.CommandLineArgs.Count - 1;
                for (Idx = 0; Idx <= Idx2; Idx++)
                {
                    switch (SelraRex.My.MyProject.Application.CommandLineArgs[Idx].ToUpper() ?? "")
                    {
                        // /SCHEDULE starts from a fresh record and runs the Get_Schedule_*
                        // collectors in turn. If an inventory.ini for this system exists under the
                        // temp status folder, it is uploaded to \status\<SystemName> and deleted,
                        // so the next run only sends a newly written one.
                        case "/SCHEDULE":
                            {
                                try
                                {
                                    System_Rec = new System_Rec_Type();
                                    Get_Schedule_Network();
                                    Get_Schedule_ComputerSystem();
                                    Get_Schedule_ComputerSystemProduct();
                                    Get_Schedule_OS();
                                    Get_Schedule_OU();
                                    Get_Schedule_Site();
                                    string InventoryIni = System.IO.Path.GetTempPath() + @"SOLMEREN-Deploy\Status\" + SystemName + @"\inventory.ini";
                                    if (FileOrDirExists(InventoryIni))
                                    {
                                        DP_File_Put(InventoryIni, @"\status\" + SystemName);
                                        System.IO.File.Delete(InventoryIni);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Log(ex.Message);
                                }

                                break;
                            }
                        case "/WSUS":
                            {
                                // Log upload runs only with a cloud tenant. It looks in
                                // %WINDIR%\temp for files whose names start with the machine name
                                // and end in .log; a missing folder yields an empty list.
                                if (Tenant_ID != "")
                                {
                                    Log("Get LogFiles");
                                    string WinDir = System.Environment.GetEnvironmentVariable("WINDIR") + @"\temp\SOLMEREN-Deploy";
                                    string[] Files = FileOrDirExists(WinDir) ? System.IO.Directory.GetFiles(WinDir, System.Environment.MachineName + "*.log") : new string[0];
                                    int Idx3 = 0;
                                    while (Idx3 < Files.Length)
                                    {
                                        string FileName = Files[Idx3];
                                        // The key is the file name relative to the folder, cut
                                        // before ".log" (case-insensitive). For a folder
                                        // "C:\W\temp\D" and a file "C:\W\temp\D\PC1-42.log",
                                        // Substring(WinDir.Length + 1) gives "PC1-42.log" and the
                                        // cut gives "PC1-42".
                                        string Guid = FileName.Substring(WinDir.Length + 1);
                                        Guid = Guid.Substring(0, Guid.IndexOf(".log", StringComparison.OrdinalIgnoreCase));
                                        // Marker files beside each log drive the upload: a .fin
                                        // marker must exist and a .cloud marker must not. After a
                                        // successful upload, a .cloud file holding the current
                                        // local time as UTF-8 text is created. A failed upload
                                        // leaves no marker, so the log is tried again next run.
                                        if (!FileOrDirExists(WinDir + @"\" + Guid + ".cloud"))
                                        {
                                            if (FileOrDirExists(WinDir + @"\" + Guid + ".fin"))
                                            {
                                                Log("Uploading LogFile: " + Guid);
                                                if (DP_WU_Log_Put(Cloud_DP_Url + "/inv_wu_log.aspx", The_Client_Certificate_Cloud, FileName))
                                                {
                                                    var Loc_File_Handle = System.IO.File.Create(WinDir + @"\" + Guid + ".cloud");
                                                    var encodedText = new UTF8Encoding(true).GetBytes(DateTime.Now.ToString());
                                                    Loc_File_Handle.Write(encodedText, 0, encodedText.Length);
                                                    Loc_File_Handle.Close();
                                                }
                                            }
                                        }

                                        // The age test runs after the upload attempt, so an old
                                        // finished log is still sent once before it is removed. A
                                        // log last written 97 hours ago is deleted together with
                                        // its markers, and one written 95 hours ago is kept.
                                        // Delete errors are ignored, so a locked file is retried
                                        // next run.
                                        DateTime Loc_Time_96_Hours_Ago = Microsoft.VisualBasic.DateAndTime.DateAdd(Microsoft.VisualBasic.DateInterval.Hour, -96.0d, Microsoft.VisualBasic.DateAndTime.Now);
                                        if (DateTime.Compare(System.IO.File.GetLastWriteTime(FileName), Loc_Time_96_Hours_Ago) < 0)
                                        {
                                            try
                                            {
                                                System.IO.File.Delete(WinDir + @"\" + Guid + ".Cloud");
                                                System.IO.File.Delete(WinDir + @"\" + Guid + ".Fin");
                                                System.IO.File.Delete(WinDir + @"\" + Guid + ".Log");
                                            }
                                            catch (Exception) { }
                                        }

                                        Idx3 += 1;
                                    }
                                }

                                // Starts from a fresh record and a one-element array. Both scans,
                                // Windows Update first and then the managed server, receive the
                                // same array by ref.
                                System_Rec = new System_Rec_Type();
                                WU_Structure_Array = new WU_Structure_Type[1];
                                WUScan(WUApiLib.ServerSelection.ssWindowsUpdate, ref WU_Structure_Array);
                                WUScan(WUApiLib.ServerSelection.ssManagedServer, ref WU_Structure_Array);
                                try
                                {
                                    if (Tenant_ID != "")
                                    {
                                        DP_WU(Cloud_DP_Url + @"\INV_WU.aspx", The_Client_Certificate_Cloud, WU_Structure_Array);
                                    }

                                    // The existing update rows and update history for this system
                                    // are deleted before the new ones are inserted. The database
                                    // then reflects only this scan.
                                    if (DB_Connect())
                                    {
                                        DB_Version = DB_Get_Version();
                                        Log("Get Update information");
                                        Log("DB Version: " + DB_Version);
                                        System_Rec.Systems_ID = DB_Do_Systems(true);
                                        DB_DO_Delete_WU_History(System_Rec.Systems_ID);
                                        DB_DO_Delete_Systems_WU(System_Rec.Systems_ID);
                                        if (!Information.IsNothing(WU_Structure_Array))
                                        {
                                            // The loop stops at Length - 2, so the last element is
                                            // never written. A one-element array gives max -1 and
                                            // no rows; a five-element array writes indexes 0 to 3.
                                            // Each update's history entries are written after its
                                            // own row.
                                            int max = WU_Structure_Array.Length - 2;
                                            for (int idx = 0, loopTo = max; idx <= loopTo; idx++)
                                            {
                                                Log(idx.ToString() + WU_Structure_Array[idx].Title);
                                                SaveWindowsUpdate(ref WU_Structure_Array[idx]);
                                                DB_DO_Systems_WU(System_Rec.Systems_ID, Conversions.ToInteger(WU_Structure_Array[idx].WU_ID), ref WU_Structure_Array[idx]);
                                                if (!Information.IsNothing(WU_Structure_Array[idx].History))
                                                {
                                                    for (int idx3 = 0, loopTo1 = WU_Structure_Array[idx].History.Length - 1; idx3 <= loopTo1; idx3++)
                                                    {
                                                        DB_DO_WU_History(System_Rec.Systems_ID, Conversions.ToInteger(WU_Structure_Array[idx].WU_ID), ref WU_Structure_Array[idx].History[idx3]);
                                                    }
                                                }
                                            }

                                            // The shared transaction is committed before the
                                            // connection is closed. Both apply only to the branch
                                            // where DB_Connect succeeded.
                                            SQL_Transaction.Commit();
                                            SQL_Connection.Close();
                                        }
                                    }
                                    else if (DP_URL != "")
                                    {
                                        DP_WU(DP_URL + "/INV_WU.aspx", The_Client_Certificate_DP, WU_Structure_Array);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Log(ex.Message);
                                }

                                break;
                            }
                        case "/TASKS":
                            {
                                // GetTasks reports whether any task was found, and nothing is sent
                                // when it returns false. In the database branch, entries whose
                                // name is blank after Trim are skipped. DB_DO_Tasks returns the
                                // task id, which is converted to int and used to link the actions
                                // to this system.
                                System_Rec = new System_Rec_Type();
                                try
                                {
                                    bool foundtasks = false;
                                    Log("Get Tasks information");
                                    foundtasks = GetTasks();
                                    if (foundtasks)
                                    {
                                        Log("Task information present");
                                        if (Tenant_ID != "")
                                        {
                                            DP_TASKS(Cloud_DP_Url + "/INV_TASKS.aspx", The_Client_Certificate_Cloud, TaskAction_Rec_Array);
                                        }

                                        if (DB_Connect())
                                        {
                                            DB_Version = DB_Get_Version();
                                            Log("DB Version: " + DB_Version);
                                            System_Rec.Systems_ID = DB_Do_Systems(true);
                                            foreach (var taskRec in TaskAction_Rec_Array)
                                            {
                                                if (taskRec.TaskName.Trim() != "")
                                                {
                                                    int id = Conversions.ToInteger(DB_DO_Tasks(taskRec.TaskName, taskRec.TaskDescription));
                                                    DB_DO_Systems_TaskActions(System_Rec.Systems_ID, id, taskRec);
                                                }
                                            }

                                            SQL_Transaction.Commit();
                                            SQL_Connection.Close();
                                        }
                                        else if (DP_URL != "")
                                        {
                                            DP_TASKS(DP_URL + "/INV_TASKS.aspx", The_Client_Certificate_DP, TaskAction_Rec_Array);
                                        }
                                    }
                                    else
                                    {
                                        Log("Task information not present");
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Log(ex.Message);
                                }

                                break;
                            }
                        case "/SW":
                            {
                                // Clears the shared SQL text and parameter buffers and resets
                                // SW_Rec_Array to one element, so this switch starts empty even
                                // when another switch ran earlier in the same run. SW_Ini_Write
                                // runs before any send, so the local INI is written even if
                                // delivery fails.
                                System_Rec = new System_Rec_Type();
                                Sql_Str.Clear();
                                Sql_Parameters.Clear();
                                SW_Rec_Array = new SW_Rec_Type[1];
                                Get_Software();
                                SW_Ini_Write();
                                try
                                {
                                    if (Tenant_ID != "")
                                    {
                                        ShowFeatureInfo();
                                        SendSoftwareInventory(Cloud_DP_Url + "/INV_SW.aspx", The_Client_Certificate_Cloud, SW_Rec_Array, Feature_Rec_Array);
                                    }

                                    // ShowFeatureInfo is called in each delivery branch, so it
                                    // runs twice when both a tenant and a database connection
                                    // exist. In the database branch, all software is deactivated
                                    // before DB_SW_do and DB_do run.
                                    if (DB_Connect())
                                    {
                                        DB_Version = DB_Get_Version();
                                        Log("DB Version: " + DB_Version);
                                        System_Rec.Systems_ID = DB_Do_Systems(true);

                                        ShowFeatureInfo();
                                        DB_Deactivate_all_Software();
                                        DB_SW_do();
                                        DB_do();
                                        SQL_Transaction.Commit();
                                        SQL_Connection.Close();
                                    }
                                    else if (DP_URL != "")
                                    {
                                        // After the web send, each file in the temp Software
                                        // status folder is uploaded to the matching share path and
                                        // then deleted. If the folder is missing, GetFiles throws
                                        // and the catch below logs it.
                                        ShowFeatureInfo();
                                        SendSoftwareInventory(DP_URL + "/INV_SW.aspx", The_Client_Certificate_DP, SW_Rec_Array, Feature_Rec_Array);
                                        var Dir = new System.IO.DirectoryInfo(System.IO.Path.GetTempPath() + @"SOLMEREN-Deploy\Status\" + SystemName + @"\Inventory\SoftWare");
                                        System.IO.FileInfo[] FS = Dir.GetFiles();
                                        foreach (System.IO.FileInfo File in FS)
                                        {
                                            DP_File_Put(File.FullName, @"\status\" + SystemName + @"\Inventory\SoftWare");
                                            System.IO.File.Delete(File.FullName);
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Log(ex.Message);
                                }

                                break;
                            }
                        case "/HW":
                            {
                                // /HW clears the shared buffers and reads the AD description
                                // first. A first database session, when one is possible, runs
                                // DB_Do_Systems(true) and commits it before the Show* collectors
                                // run. A second session then calls DB_Do_Systems(false) and DB_do.
                                // Without a database, the collectors still run and the results go
                                // to the cloud and/or the distribution point.
                                Sql_Str.Clear();
                                Sql_Parameters.Clear();
                                System_Rec = new System_Rec_Type();
                                System_Rec.AD_Description = Get_System_AD_Description();
                                try
                                {
                                    Log("Get hardware information");
                                    if (DB_Connect())
                                    {
                                        DB_Version = DB_Get_Version();
                                        Log("DB Version: " + DB_Version);
                                        System_Rec.Systems_ID = DB_Do_Systems(true);
                                        SQL_Transaction.Commit();
                                        SQL_Connection.Close();
                                    }
                                    ShowBaseboardInfo();
                                    ShowDiskDriveInfo();
                                    ShowPhysicalMemoryInfo();
                                    ShowPhysicalMemoryConfigurations();
                                    ShowDesktopMonitorInfo();
                                    ShowKeyboardInfo();
                                    ShowMemoryDevicesInfo();
                                    ShowOnboardDevicesInfo();
                                    ShowParallelPortInfo();
                                    ShowPointingDevicesInfo();
                                    ShowPortConnectorInfo();
                                    ShowSystemEnclosure();
                                    ShowVideoResolutionsInfo();
                                    ShowProcessorInfo();
                                    ShowSerialPortConfigurations();
                                    ShowSerialPortInfo();
                                    ShowSoundCardInfo();
                                    ShowVideoAdaptersInfo();
                                    ShowBatteryInfo();
                                    ShowBIOSInfo();
                                    ShowCacheMemoryInfo();
                                    ShowNetworkAdapterConfiguration();
                                    ShowModemInfo();

                                    ShowSystemInformation();
                                    if (Tenant_ID != "")
                                    {
                                        SendHardwareInventory(Cloud_DP_Url + "/INV_HW.aspx", The_Client_Certificate_Cloud, System_Rec);
                                    }

                                    if (DB_Connect())
                                    {
                                        DB_Version = DB_Get_Version();
                                        Log("DB Version: " + DB_Version);
                                        System_Rec.Systems_ID = DB_Do_Systems(false);
                                        DB_do();
                                        SQL_Transaction.Commit();
                                        SQL_Connection.Close();
                                    }
                                    else if (DP_URL != "")
                                    {
                                        SendHardwareInventory(DP_URL + "/INV_HW.aspx", The_Client_Certificate_DP, System_Rec);
                                        // Same upload-then-delete loop as the software branch,
                                        // here for the Hardware status folder.
                                        var Dir = new System.IO.DirectoryInfo(System.IO.Path.GetTempPath() + @"SOLMEREN-Deploy\Status\" + SystemName + @"\Inventory\HardWare");
                                        System.IO.FileInfo[] FS = Dir.GetFiles();
                                        foreach (System.IO.FileInfo File in FS)
                                        {
                                            DP_File_Put(File.FullName, @"\status\" + SystemName + @"\Inventory\HardWare");
                                            System.IO.File.Delete(File.FullName);
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Log(ex.Message);
                                }

                                break;
                            }
                        case "/USERAFFINITY":
                            {
                                break;
                            }
                        case "/SYSTEMAFFINITY":
                            {
                                // Affinity data is sent only when Get_Users_Logon returns true.
                                // Each user is copied out of the loop variable because a foreach
                                // iteration variable cannot be assigned. A user whose id comes
                                // back as -1 is not linked to this system.
                                System_Rec = new System_Rec_Type();
                                if (Get_Users_Logon())
                                {
                                    try
                                    {
                                        if (Tenant_ID != "")
                                        {
                                            DP_SystemAffinity(Cloud_DP_Url + "/INV_SystemAffinity.aspx", The_Client_Certificate_Cloud, User_Rec_Array);
                                        }

                                        if (DB_Connect())
                                        {
                                            DB_Version = DB_Get_Version();
                                            System_Rec.Systems_ID = DB_Do_Systems(true);
                                            Log("DB Version: " + DB_Version);
                                            foreach (var loop_User_Rec in User_Rec_Array)
                                            {
                                                var User_Rec = loop_User_Rec;
                                                Log(User_Rec.SID + " - " + User_Rec.UserName);
                                                User_Rec.Users_ID = DB_Do_User(User_Rec);
                                                if (User_Rec.Users_ID != -1)
                                                {
                                                    DB_DO_Systems_Users(System_Rec.Systems_ID, User_Rec);
                                                }
                                            }

                                            SQL_Transaction.Commit();
                                            SQL_Connection.Close();
                                        }
                                        else if (DP_URL != "")
                                        {
                                            DP_SystemAffinity(DP_URL + "/INV_SystemAffinity.aspx", The_Client_Certificate_DP, User_Rec_Array);
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        Log(ex.Message);
                                    }
                                }

                                break;
                            }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception that escapes the inner handlers ends the remaining switches here.
                // "Finish" is logged after this handler, so it is written on both the normal path
                // and the error path.
                Log(ex.Message);
            }
            Log("Finish");
        }
    }
}
