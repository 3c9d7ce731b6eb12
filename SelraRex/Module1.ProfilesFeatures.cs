/*
 * Gathers two pieces of machine inventory. Get_Users_ProfilePathes opens the ProfileList key under
 * HKEY_LOCAL_MACHINE with the native registry helpers. It reads ProfileImagePath from each SID
 * subkey, expands its environment variables and closes every handle it opened. ShowFeatureInfo
 * runs a WMI query over Win32_OptionalFeature and rebuilds Feature_Rec_Array from empty. Only when
 * System_Rec.Systems_ID is already above zero does it add the statements from DB_SQL_Features to
 * the shared Sql_Str, so the system row must be known before the call if statements are wanted. A
 * failure is logged and swallowed, leaving the features read so far.
 */
using System;
using System.Collections.Specialized;
using System.Management;
using Microsoft.VisualBasic.CompilerServices;

namespace SelraRex
{
    public static partial class Module1
    {
        /// <summary>
        /// The profile folders of the machine's users, from the ProfileList in the native view.
        /// </summary>
        public static StringCollection Get_Users_ProfilePathes()
        {
            StringCollection Pathes = new StringCollection();
            string ProfileList = @"SOFTWARE\Microsoft\Windows NT\CurrentVersion\ProfileList";
            long Handle = Get_Reg_Handle(HKEY_LOCAL_MACHINE, ProfileList, KEY_EXECUTE, true);
            // A handle of 0 means the key did not open, and an empty collection comes back.
            if (Handle == 0)
                return Pathes;
            foreach (string SID in Enum_Reg_Keys(Handle))
            {
                long SID_Handle = Get_Reg_Handle(HKEY_LOCAL_MACHINE, ProfileList + @"\" + SID, KEY_EXECUTE, true);
                string ProfilePath = Get_Reg_Val(SID_Handle, "ProfileImagePath");
                // Each subkey handle is closed before the next SID is read, so at most two handles
                // are open at once.
                RegCloseKey((IntPtr)SID_Handle);
                if (ProfilePath != "")
                    Pathes.Add(Environment.ExpandEnvironmentVariables(ProfilePath));
            }
            RegCloseKey((IntPtr)Handle);
            return Pathes;
        }

        /// <summary>
        /// The optional features into Feature_Rec_Array; once the system row is known, their
        /// statements go into Sql_Str.
        /// </summary>
        public static void ShowFeatureInfo()
        {
            // Starting from an empty array means a second call does not append to the first call's
            // features.
            Feature_Rec_Array = new Feature_Rec_Type[0];
            try
            {
                using (ManagementObjectSearcher Searcher = new ManagementObjectSearcher("SELECT * FROM Win32_OptionalFeature"))
                {
                    foreach (ManagementObject Feature in Searcher.Get())
                    {
                        Feature_Rec_Type Rec = new Feature_Rec_Type();
                        // The ?? turns a null result into "", so the switch and the SQL always get
                        // a string.
                        Rec.Name = Conversions.ToString(Feature["Name"]) ?? "";
                        Rec.DisplayName = Conversions.ToString(Feature["Caption"]) ?? "";
                        Rec.InstallState = Conversions.ToString(Feature["InstallState"]) ?? "";
                        // Example: InstallState 2 arrives as "2" and gives "Disabled"; "" or any
                        // code other than 1 to 3 gives "Unknown".
                        switch (Rec.InstallState)
                        {
                            case "1": Rec.Status = "Enabled"; break;
                            case "2": Rec.Status = "Disabled"; break;
                            case "3": Rec.Status = "Absent"; break;
                            default: Rec.Status = "Unknown"; break;
                        }
                        // The array grows by one per feature, so n features cost n resizes and
                        // copies.
                        Array.Resize(ref Feature_Rec_Array, Feature_Rec_Array.Length + 1);
                        Feature_Rec_Array[Feature_Rec_Array.Length - 1] = Rec;
                        if (System_Rec.Systems_ID > 0)
                            foreach (string s in DB_SQL_Features(Rec.Name, Rec.DisplayName, Rec.InstallState, Rec.Status))
                                Sql_Str.Add(s);
                    }
                }
            }
            catch (Exception ex)
            {
                ProjectData.SetProjectError(ex);
                Log("ShowFeatureInfo: " + ex.Message);
                ProjectData.ClearProjectError();
            }
        }
    }
}
