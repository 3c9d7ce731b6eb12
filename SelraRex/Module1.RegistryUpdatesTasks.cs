/*
 * Reads and writes registry values through native key handles and the VB registry helper, scans
 * Windows Update through the Windows Update Agent API, and parses a task actions text file into
 * TaskAction_Rec_Array. Get_Reg_Handle opens a key and returns 0 on failure. Get_Reg_Val,
 * Set_Reg_Val and Enum_Reg_Keys take that handle, and callers close it with RegCloseKey. WUScan
 * uses Get_WSUS_Reg and Set_MSUpdate_Reg to compare and briefly change the UseWuServer policy, and
 * it restarts the wuauserv service. It then searches for updates and appends each one, with its
 * history, to the caller's array. Get_Schedule_Site reads the Group Policy site name and hands it
 * to Write_Schedule.
 */
using System;
using System.Collections.Specialized;
using System.Management;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.ServiceProcess;
using WUApiLib;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;
using SelraRex.My;

namespace SelraRex
{
	public static partial class Module1
	{
		
		/// <summary>
		/// Writes Value under ValueName in the open key, choosing the registry type from the
		/// runtime type of Value. Boolean, Integer and Long become a DWORD, a String becomes REG_SZ
		/// or REG_MULTI_SZ as DataType asks, and a Byte array becomes REG_BINARY. DataType is read
		/// only for strings. A zero handle returns false and writes nothing. True means the handle
		/// was non-zero and the type was handled; the return code of RegSetValueEx is not read.
		/// </summary>
		public static bool Set_Reg_Val (long Reg_Handle, long DataType, string ValueName, object Value)
		{
			bool result = true;
			
			if (Reg_Handle != 0) {
				switch (Information.VarType(RuntimeHelpers.GetObjectValue(Value))) {
					case VariantType.Boolean:
						{
							// A Boolean is stored as a 4-byte DWORD: 1 when Value converts to
							// true, otherwise 0.
							long Local_Value = 0;
							if (Conversions.ToBoolean(Value)) {
								Local_Value = 1;
							}
							// RegSetValueEx reads the data through a raw pointer, so it is copied
							// to unmanaged memory, which is freed as soon as the call returns.
							IntPtr myIntPtr = Marshal.AllocHGlobal(4);
							Marshal.WriteInt32(myIntPtr, checked((int) Local_Value));
							// Type 4 is REG_DWORD and the data size is always 4 bytes.
							RegSetValueEx((IntPtr) Reg_Handle, ref ValueName, 0, (IntPtr) REG_DWORD, myIntPtr, (IntPtr) 4);
							Marshal.FreeHGlobal(myIntPtr);
							break;
						}

					case VariantType.Integer:
					case VariantType.Long:
						{
							// Integer and Long both pass through a long and are stored as the
							// 4-byte int from the cast, so only values that fit in 32 bits are
							// stored as given.
							long Local_Value = Conversions.ToLong(Value);
							IntPtr myIntPtr = Marshal.AllocHGlobal(4);
							Marshal.WriteInt32(myIntPtr, (int) Local_Value);
							RegSetValueEx((IntPtr) Reg_Handle, ref ValueName, 0, (IntPtr) REG_DWORD, myIntPtr, (IntPtr) 4);
							Marshal.FreeHGlobal(myIntPtr);
							break;
						}

					case VariantType.String:
						{
							Value = RuntimeHelpers.GetObjectValue(Value);
							// The terminators are appended to the string itself so the byte count
							// below includes them: for REG_SZ, "abc" becomes "abc" plus one null,
							// which is 4 characters and 8 bytes.
							if (DataType == REG_SZ) {
								Value = Operators.AddObject(Value, ControlChars.NullChar);
							} else if (DataType == REG_MULTI_SZ) {
								// REG_MULTI_SZ ends with two nulls; any separators between entries
								// must already be in Value.
								Value = Operators.AddObject(Operators.AddObject(Value, ControlChars.NullChar), ControlChars.NullChar);
							}
							IntPtr myIntPtr = Marshal.StringToHGlobalAuto(Conversions.ToString(Value));
							if (DataType == REG_SZ) {
								// The size argument is in bytes, two per character, with the added
								// null counted.
								RegSetValueEx((IntPtr) Reg_Handle, ref ValueName, 0, (IntPtr) REG_SZ, myIntPtr, (IntPtr) checked(Strings.Len(RuntimeHelpers.GetObjectValue(Value)) * 2));

							} else if (DataType == REG_MULTI_SZ) {
								// The REG_MULTI_SZ size is in bytes as well, both nulls included.
								RegSetValueEx((IntPtr) Reg_Handle, ref ValueName, 0, (IntPtr) REG_MULTI_SZ, myIntPtr, (IntPtr) checked(Strings.Len(RuntimeHelpers.GetObjectValue(Value)) * 2));
							}
							Marshal.FreeHGlobal(myIntPtr);

							break;
						}

					// A Byte() array is written as REG_BINARY (type 3) with its exact length.
					case VariantType.Array | VariantType.Byte:
						{
							//binary
							
							byte[] myByte = (byte[]) Value;
							IntPtr myIntPtr = Marshal.AllocHGlobal(myByte.Length);
							Marshal.Copy(myByte, 0, myIntPtr, myByte.Length);
							{
								RegSetValueEx((IntPtr) Reg_Handle, ref ValueName, 0, (IntPtr) REG_BINARY, myIntPtr, (IntPtr) myByte.Length);
								Marshal.FreeHGlobal(myIntPtr);

								break;
							}
						}
					// Any other variant type, such as Double or Date, closes the caller's handle
					// and returns false, so the caller must not use that handle afterwards.
					default:
						{
							RegCloseKey((IntPtr) Reg_Handle);
							result = false;
							break;
						}
				}
			} else {
				result = false;
			}

			return result;
		}
		
		/// <summary>
		/// Fills the four ref values from the Windows Update policy keys and the client ID key. A
		/// missing UseWuServer converts to 0. Any exception returns false, and values assigned
		/// before it remain set.
		/// </summary>
		public static bool Get_WSUS_Reg (ref string WUServer, ref string WUStatusServer, ref long UseWuServer, ref string SusClientID)
		{
			bool result = true;
			
			try {
				
				WUServer = Conversions.ToString(MyProject.Computer.Registry.GetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\Policies\\Microsoft\\Windows\\WindowsUpdate", "WUServer", null));
				
				WUStatusServer = Conversions.ToString(MyProject.Computer.Registry.GetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\Policies\\Microsoft\\Windows\\WindowsUpdate", "WUStatusServer", null));
				
				UseWuServer = Conversions.ToLong(MyProject.Computer.Registry.GetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\Policies\\Microsoft\\Windows\\WindowsUpdate\\AU", "UseWuServer", null));
				// Force64 opens the 64-bit registry view, so a 32-bit process still reads the
				// native key.
				long MyReg = Get_Reg_Handle(HKEY_LOCAL_MACHINE, "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\WindowsUpdate", KEY_EXECUTE, true);
				
				// When the open failed, MyReg is 0 and Get_Reg_Val returns an empty string.
				SusClientID = Get_Reg_Val(MyReg, "SusClientID");
				RegCloseKey((IntPtr) MyReg);
				
			} catch (Exception ex) {
				
				
				result = false;
				
				
			}
			return result;
		}
		/// <summary>
		/// Writes UseWuServer twice. The first write goes through the VB helper in the process's
		/// own registry view and sits outside the try, so its exceptions reach the caller. The
		/// second goes through a native handle opened in the 64-bit view. A failed open gives a
		/// zero handle, not an exception.
		/// </summary>
		public static bool Set_MSUpdate_Reg (ref long UseWuServer)
		{
			bool result = true;
			
			MyProject.Computer.Registry.SetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\Policies\\Microsoft\\Windows\\WindowsUpdate\\AU", "UseWuServer", UseWuServer, Microsoft.Win32.RegistryValueKind.DWord);
			
			try {
				long MyReg = Get_Reg_Handle(HKEY_LOCAL_MACHINE, "SOFTWARE\\Policies\\Microsoft\\Windows\\WindowsUpdate\\AU", KEY_SET_VALUE, true);
				// The boxed long has VariantType.Long, so Set_Reg_Val stores it as a DWORD.
				Set_Reg_Val(MyReg, REG_DWORD, "UseWuServer", UseWuServer);
				RegCloseKey((IntPtr) MyReg);
			} catch (Exception ex) {
				
				
				result = false;
				Log("ERROR setting MSUpdate reg " + ex.Message);
				
				
			}
			return result;
		}
		/// <summary>
		/// Searches the chosen source for installed and not-installed updates and appends one entry
		/// per update to WU_Array, each with up to 100 history entries. WU_Array must be non-null
		/// with at least one element. Any exception outside the inner try blocks is logged and
		/// returns false, and entries already added remain.
		/// </summary>
		public static bool WUScan (WUApiLib.ServerSelection MyServerSelection, ref WU_Structure_Type[] WU_Array)
		{
			bool result = true;
			// ssManagedServer requires UseWuServer 1; every other selection requires 0.
			long ReqUseWuServer = -1;
			switch (MyServerSelection) {
				case ServerSelection.ssManagedServer:
					ReqUseWuServer = 1;
					break;
				case ServerSelection.ssWindowsUpdate:
					ReqUseWuServer = 0;
					break;
				default:
					ReqUseWuServer = 0;
					break;
			}

			string WUServer = "";
			string WUStatusServer = "";
			long UseWuServer = -1;
			string SusClientID = "";
			
			Log("Information about MS updates");
			
			try {
				Get_WSUS_Reg(ref WUServer, ref WUStatusServer, ref UseWuServer, ref SusClientID);
				// When the policy differs, the required value is written and wuauserv is stopped
				// and started so the service reloads it. The old value is written back right after
				// the restart, before the search. Service errors, such as Stop on a stopped
				// service, are ignored, and the two-second sleeps give the service time to change
				// state because Stop and Start return without waiting.
				if (UseWuServer != ReqUseWuServer) {
					Set_MSUpdate_Reg(ref ReqUseWuServer);

					try {
						ServiceController myService = new ServiceController("wuauserv");
						myService.Stop();
						System.Threading.Thread.Sleep(2000);
					} catch (Exception ex) {
					}

					try {
						ServiceController myService = new ServiceController("wuauserv");
						myService.Start();
						System.Threading.Thread.Sleep(2000);
					} catch (Exception ex) {
					}

					if (UseWuServer != ReqUseWuServer) {
						if (!Set_MSUpdate_Reg(ref UseWuServer)) {
							Log("ERROR setting old UseWuServer ");
						}
					}

				} else {
					// The service is restarted even when the policy already matches.
					try {
						ServiceController myService = new ServiceController("wuauserv");
						myService.Stop();
						System.Threading.Thread.Sleep(2000);
					} catch (Exception ex) {
					}

					try {
						ServiceController myService = new ServiceController("wuauserv");
						myService.Start();
						System.Threading.Thread.Sleep(2000);
					} catch (Exception ex) {
					}
					
				}

				int NbInstalledPatch = 0;
				IUpdateSearcher updtSearcher = null;
				ISearchResult updtResult = null;
				if (MyServerSelection == ServerSelection.ssWindowsUpdate) {
					Log("Using MS Update as reference");
					Log("Connecting to MS Update server");
				}
				if (MyServerSelection == ServerSelection.ssManagedServer) {
					Log("Using managed server as reference");
					Log("Connecting to Managed server: " + WUServer);
				}

				UpdateSession MyUpdateSession = new UpdateSession();
				updtSearcher = (IUpdateSearcher) MyUpdateSession.CreateUpdateSearcher();
				updtSearcher.ServerSelection = MyServerSelection;
				// The criteria match updates in both installed states, so installed and missing
				// updates are both listed.
				updtResult = updtSearcher.Search("IsInstalled=0 Or IsInstalled=1");

				Log("There are " + Conversion.Int(updtResult.Updates.Count) + " assigned updates for this PC");
				NbInstalledPatch = 0;
				// Starting one below the last index makes the first update fill the last existing
				// slot. With a one-element array, idxUpdt starts at -1; the first update goes to 0
				// and the array grows to 2, and the second goes to 1 and it grows to 3. After each
				// update the array ends with one empty slot, and a later call appends after
				// earlier results. An empty array gives index -1, which fails into the outer
				// catch.
				int idxUpdt = unchecked(WU_Array.Length) - 2;

				foreach (IUpdate currUpdt in updtResult.Updates) {
					idxUpdt += 1;
					// Fields are reset first so any field the update does not supply holds a
					// defined default.
					WU_Array[idxUpdt].WU_ID = "0";
					WU_Array[idxUpdt].Update_ID = "0";
					WU_Array[idxUpdt].Revision = "";
					WU_Array[idxUpdt].MoreInfoUrls = "";
					WU_Array[idxUpdt].Category = "";
					WU_Array[idxUpdt].IsInstalled = false;
					WU_Array[idxUpdt].Title = "";
					WU_Array[idxUpdt].LastDeploymentChangeTime = DateAndTime.Now;
					WU_Array[idxUpdt].KBArticleIDs = "";
					WU_Array[idxUpdt].Description = "";
					WU_Array[idxUpdt].Deadline = "";
					WU_Array[idxUpdt].SupportUrl = "";
					WU_Array[idxUpdt].IsWindowsUpdate = false;
					WU_Array[idxUpdt].IsManagedServer = false;
					if (currUpdt.IsInstalled) {
						NbInstalledPatch += 1;
					}
					// Only the first category is recorded.
					if (!Information.IsNothing(currUpdt.Categories[0])) {
						WU_Array[idxUpdt].Category = currUpdt.Categories[0].Name;
					} else {
						WU_Array[idxUpdt].Category = "";
					}
					WU_Array[idxUpdt].Update_ID = currUpdt.Identity.UpdateID;
					WU_Array[idxUpdt].Revision = Conversions.ToString(currUpdt.Identity.RevisionNumber);
					WU_Array[idxUpdt].Title = currUpdt.Title;
					WU_Array[idxUpdt].IsInstalled = currUpdt.IsInstalled;
					WU_Array[idxUpdt].Description = currUpdt.Description;

					WU_Array[idxUpdt].Deadline = Conversions.ToString(currUpdt.Deadline);
					WU_Array[idxUpdt].SupportUrl = currUpdt.SupportUrl;
					WU_Array[idxUpdt].LastDeploymentChangeTime = currUpdt.LastDeploymentChangeTime;
					// A selection other than these two leaves both flags false.
					switch (MyServerSelection) {
						case ServerSelection.ssManagedServer:
							WU_Array[idxUpdt].IsWindowsUpdate = false;
							WU_Array[idxUpdt].IsManagedServer = true;
							break;
						
						case ServerSelection.ssWindowsUpdate:
							WU_Array[idxUpdt].IsWindowsUpdate = true;
							WU_Array[idxUpdt].IsManagedServer = false;
							break;
					}

					// URLs are joined with semicolons in the order the update lists them.
					foreach (object url in currUpdt.MoreInfoUrls) {
						if (Operators.CompareString(WU_Array[idxUpdt].MoreInfoUrls, "", false) == 0) {
							WU_Array[idxUpdt].MoreInfoUrls = Conversions.ToString(url);
						} else {
							WU_Array[idxUpdt].MoreInfoUrls = Conversions.ToString(Operators.AddObject(WU_Array[idxUpdt].MoreInfoUrls + ";", url));
						}
					}

					// Each ID gets a KB prefix: IDs 123 and 456 give KB123;KB456.
					foreach (object kb in currUpdt.KBArticleIDs) {
						if (Operators.CompareString(WU_Array[idxUpdt].KBArticleIDs, "", false) == 0) {
							WU_Array[idxUpdt].KBArticleIDs = Conversions.ToString(Operators.AddObject("KB", kb));
						} else {
							WU_Array[idxUpdt].KBArticleIDs = Conversions.ToString(Operators.AddObject(WU_Array[idxUpdt].KBArticleIDs + ";KB", kb));
						}
					}
					// History errors are swallowed so one update's history does not abort the
					// scan; entries read before the error are kept.
					try {
						int Historyindex = -1;
						// QueryHistory returns at most 100 entries starting at index 0, filtered
						// to this update's ID.
						foreach (IUpdateHistoryEntry MyUpdateHistory in MyUpdateSession.QueryHistory("UpdateID='" + currUpdt.Identity.UpdateID + "'", 0, 100)) {
							Historyindex = checked( Historyindex + 1);
							// CopyArray keeps the existing entries while History grows by one for
							// each entry read.
							WU_Array[idxUpdt].History = (WU_History_Structure_Type[]) Utils.CopyArray(WU_Array[idxUpdt].History, new WU_History_Structure_Type[Historyindex + 1]);
							WU_Array[idxUpdt].History[Historyindex].ActionTime = MyUpdateHistory.Date;
							WU_Array[idxUpdt].History[Historyindex].HResult = Conversions.ToString(MyUpdateHistory.HResult);
							WU_Array[idxUpdt].History[Historyindex].Operation = (int) MyUpdateHistory.Operation;
							WU_Array[idxUpdt].History[Historyindex].InstallServerType = (int) MyUpdateHistory.ServerSelection;
						}
					} catch (Exception ex) {
					}
					// Appending the empty slot last restores the one-spare-slot layout for the
					// next update.
					WU_Array = (WU_Structure_Type[]) Utils.CopyArray(WU_Array, new WU_Structure_Type[checked( WU_Array.Length + 1)]);
				}

				// The not-installed count is the total minus those counted as installed.
				Log("Updates installed: " + NbInstalledPatch.ToString() + " Updates not installed: " + Convert.ToString(updtResult.Updates.Count - NbInstalledPatch));
			} catch (Exception ex) {
				result = false;
				if (MyServerSelection == ServerSelection.ssManagedServer) {
					Log("Could not query Managed Update Server");
				} else {
					Log("Could not query MS Update Server");
				}
				Log(ex.Message);


			}
			return result;
		}
		/// <summary>
		/// Reads the Group Policy Site-Name from the 64-bit view, passes it to Write_Schedule under
		/// Domain_SiteName even when it is empty, and returns whether it was non-empty. A missing
		/// key or value gives an empty string and so a false result.
		/// </summary>
		public static bool Get_Schedule_Site ()
		{
			bool result = true;
			long MyReg = Get_Reg_Handle(HKEY_LOCAL_MACHINE, "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Group Policy\\State\\Machine", KEY_EXECUTE, true);
			string Val = Get_Reg_Val(MyReg, "Site-Name");
			RegCloseKey((IntPtr) MyReg);
			result = Val.Length > 0;
			Write_Schedule("Domain_SiteName", Val);
			return result;
		}


		/// <summary>
		/// Rebuilds TaskAction_Rec_Array from System_Actions.Txt, whose lines begin with a
		/// 13-character label. A Task Name line starts a new record and clears the other fields,
		/// the following labels fill them, and a Status Txt line stores the record. The result is
		/// true once a record was stored and no exception occurred. A missing file leaves one empty
		/// element and returns false.
		/// </summary>
		public static bool GetTasks ()
		{
			bool result = false;
			TaskAction_Rec_Array = new TasksAction_Structure_Type[1];
			try {
				TasksAction_Structure_Type Temp_Tasks = new TasksAction_Structure_Type();
				Temp_Tasks.TaskName = "";
				Temp_Tasks.TaskDescription = "";
				Temp_Tasks.ItemName = ""; 
				Temp_Tasks.ItemDescription = "";
				Temp_Tasks.Action = "";
				Temp_Tasks.StartTime = "";
				Temp_Tasks.EndTime = "";
				Temp_Tasks.ExitCode = "";
				Temp_Tasks.ExitString = "";
					// Where ProgramFiles(x86) is not defined, the variable stays unexpanded, the
					// file is not found, and the native Program Files folder is tried instead.
					string MyFile = Environment.ExpandEnvironmentVariables("%ProgramFiles(x86)%\\SOLMEREN-Deploy\\Temp\\System_Actions.Txt");
					if (!System.IO.File.Exists(MyFile)) {
						MyFile = Get_Native_ProgramFiles() + "\\SOLMEREN-Deploy\\Temp\\System_Actions.Txt";
					}

					if (System.IO.File.Exists(MyFile)) {
						System.IO.StreamReader MyStreamreader = MyProject.Computer.FileSystem.OpenTextFileReader(MyFile);
						while (!MyStreamreader.EndOfStream) {
							
							string line = MyStreamreader.ReadLine();
							// Lines of 13 characters or fewer cannot hold a label and a value and
							// are skipped. Both sides of the comparison are upper-cased, so labels
							// match in any case.
							if (line.Length > 13) {
								string lineString = line.Substring(0, 13).ToUpper();
								if (Operators.CompareString(lineString, "Task Name   :".ToUpper(), false) == 0) {
									// The value starts at index 14, after the label and one
									// separator character, and runs to the end of the line. For
									// "Action      : Install" (21 characters), Substring(14, 7)
									// yields Install; a 14-character line yields an empty value.
									Temp_Tasks.TaskName = line.Substring(14, checked(line.Length - 13 - 1)).Trim();
									Temp_Tasks.TaskDescription = "";
									Temp_Tasks.ItemName = "";
									Temp_Tasks.ItemDescription = "";
									Temp_Tasks.Action = "";
									Temp_Tasks.StartTime = "";
									Temp_Tasks.EndTime = "";
									Temp_Tasks.ExitCode = "";
									Temp_Tasks.ExitString = "";
								} else if (Operators.CompareString(lineString, "Task Descr  :".ToUpper(), false) == 0) {
									Temp_Tasks.TaskDescription = line.Substring(14, checked(line.Length - 13 - 1)).Trim();
								} else if (Operators.CompareString(lineString, "Item Name   :".ToUpper(), false) == 0) {
									Temp_Tasks.ItemName = line.Substring(14, checked(line.Length - 13 - 1)).Trim();
								} else if (Operators.CompareString(lineString, "Item Descr  :".ToUpper(), false) == 0) {
									Temp_Tasks.ItemDescription = line.Substring(14, checked(line.Length - 13 - 1)).Trim();
								} else if (Operators.CompareString(lineString, "Action      :".ToUpper(), false) == 0) {
									Temp_Tasks.Action = line.Substring(14, checked(line.Length - 13 - 1)).Trim();
								} else if (Operators.CompareString(lineString, "Start Time  :".ToUpper(), false) == 0) {
									Temp_Tasks.StartTime = line.Substring(14, checked(line.Length - 13 - 1)).Trim();
								} else if (Operators.CompareString(lineString, "End Time    :".ToUpper(), false) == 0) {
									Temp_Tasks.EndTime = line.Substring(14, checked(line.Length - 13 - 1)).Trim();
								} else if (Operators.CompareString(lineString, "Status      :".ToUpper(), false) == 0) {
									Temp_Tasks.ExitCode = line.Substring(14, checked(line.Length - 13 - 1)).Trim();
								} else if (Operators.CompareString(lineString, "Status Txt  :".ToUpper(), false) == 0) {
									Temp_Tasks.ExitString = line.Substring(14, checked(line.Length - 13 - 1)).Trim();
									// A record is stored each time this line appears. Fields not
									// cleared by a Task Name line carry over from the previous
									// record.
									result = true;
									// The initial element has a null TaskName, so the first record
									// overwrites it. Temp_Tasks.TaskName is never null, so each
									// later record grows the array by one.
									if (!Information.IsNothing(TaskAction_Rec_Array[0].TaskName)) {
										TaskAction_Rec_Array = (TasksAction_Structure_Type[]) Utils.CopyArray(TaskAction_Rec_Array, new TasksAction_Structure_Type[checked(TaskAction_Rec_Array.Length + 1)]);
									}
									TaskAction_Rec_Array[checked(TaskAction_Rec_Array.Length - 1)] = Temp_Tasks;
								}
							}

						}
						MyStreamreader.Close();
					}

				
			} catch (Exception ex) {

				// A read error is logged and returns false, even if records were already stored.
				Log(ex.Message);
				

				result = false;


			}
			return result;
		}

		
		
		/// <summary>
		/// Opens Key under Root with the given access mask and returns the handle, or 0 for any
		/// error code. The caller closes a non-zero handle.
		/// </summary>
		public static long Get_Reg_Handle (int Root, string Key, int Access, bool Force64)
		{
			int Handle = 0;
			long Ret = default;
			if (Force64) {
				Ret = RegOpenKeyEx((IntPtr) Root, ref Key, 0, checked(Access + KEY_WOW64_64KEY), ref Handle);
			} else {
				Ret = RegOpenKeyEx((IntPtr) Root, ref Key, 0,  Access, ref Handle);
			}
			return  Ret == ERROR_SUCCESS ? Handle : 0;
		}
		
		/// <summary>
		/// Reads ValueName as text in two steps. A first query with a 65535-character buffer learns
		/// the value's type and size, and a second query suited to that type reads the data. A zero
		/// handle returns an empty string.
		/// </summary>
		public static string Get_Reg_Val (long Reg_Handle, string ValueName)
		{
			string result = "";
			
			int MaxValueLen = 0;
			string Value = "";
			int TvarType = 0;
			
			if (Reg_Handle != 0) {
			    MaxValueLen = 65535;
				Value = Strings.Space(MaxValueLen);
				long Ret =  RegQueryValueEx((IntPtr) Reg_Handle, ref ValueName, 0, ref TvarType, ref Value, ref MaxValueLen);

				
				if (Ret == ERROR_MORE_DATA | Ret == ERROR_SUCCESS) {
					// MaxValueLen now holds the size in bytes that the first query reported, and
					// the buffer is rebuilt with that many characters.
					Value = Strings.Space(MaxValueLen);
					// An ERROR_MORE_DATA answer stops here, so a value larger than the first
					// buffer returns an empty string.
					if (Ret == ERROR_SUCCESS) {
						// Types 1 and 2 (REG_SZ and REG_EXPAND_SZ) are returned with nulls removed
						// and trimmed, and types 3 and 4 of up to four bytes as a decimal number. All
						// other types, longer binary data and all failures give an empty string.
						if (TvarType == REG_SZ | TvarType == REG_EXPAND_SZ) {
							int tempref_Type = 0;
							Ret = RegQueryValueEx((IntPtr) Reg_Handle, ref ValueName, 0, ref tempref_Type, ref Value, ref MaxValueLen);
							if (Ret == ERROR_SUCCESS) {
								Value = Value.Replace(Constants.vbNullChar, "");
								result = Value.Trim();
							}
						} else if (TvarType == REG_BINARY | TvarType == REG_DWORD) {
							uint MyData = 0;
							int tempref_Type = 0;
							int tempref_MyData = checked((int) MyData);
							// The int holds four bytes; longer data answers ERROR_MORE_DATA.
							MaxValueLen = 4;
							Ret = RegQueryValueExi((IntPtr) Reg_Handle, ref ValueName, 0, ref tempref_Type, ref tempref_MyData, ref MaxValueLen);
							// The int is reinterpreted as unsigned, so a DWORD of 0xFFFFFFFF reads
							// as -1 and is returned as 4294967295.
							MyData = unchecked((uint) tempref_MyData);
							
							if (Ret == ERROR_SUCCESS) {
								result = MyData.ToString();
								
							}
						}
					}
				}

			}

			return result;
		}
		

		/// <summary>
		/// Lists subkey names by index until ERROR_NO_MORE_ITEMS. The first call gets the name
		/// length, and the second call reads the name with room for its null. Any other error, such as
		/// a zero handle, ends the list too, and the handle is not closed.
		/// </summary>
		public static System.Collections.Specialized.StringCollection Enum_Reg_Keys (long Reg_Handle)
		{
			int sRet = default;
			int i = 0;
			System.Collections.Specialized.StringCollection KeysCollection = new System.Collections.Specialized.StringCollection();
			KeysCollection.Clear();
			do {
				int MaxNameLen = 65535;
				string Value = Strings.Space(MaxNameLen);
				sRet = RegEnumKeyEx((IntPtr) Reg_Handle, i, ref Value, ref MaxNameLen, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero);
				if (sRet != ERROR_SUCCESS) {
					break;
				}
				{
					Value = Strings.Space(MaxNameLen);
					int tempref_MaxNameLen = checked(MaxNameLen + 1);
					sRet = RegEnumKeyEx((IntPtr) Reg_Handle, i, ref Value, ref tempref_MaxNameLen, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero);
					Value = Value.Replace(Constants.vbNullChar, "");
					KeysCollection.Add(Value);
					// i advances only after a name is stored, so it is always the index of the
					// next subkey to request.
					i = checked(i + 1);

				}
			} while (sRet != ERROR_NO_MORE_ITEMS);
			return KeysCollection;
		}
	}
	

}
