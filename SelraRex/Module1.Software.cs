/*
 * Builds an inventory of installed software from the Windows Uninstall registry keys, turns it
 * into INI text, and logs progress with timestamps. Get_Software fills the shared SW_Rec_Array in
 * a fixed order. It reads the machine-wide Uninstall key with the flag true on 64-bit Windows and
 * with the flag false in every case. It then runs a per-profile step and, if HKEY_USERS opens,
 * reads two Uninstall paths under each of its subkeys. Last, it adds one Internet Explorer entry
 * and sorts the array by DisplayName. SW_Ini_Write only reads SW_Rec_Array, so Get_Software must
 * run before it.
 */
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;
using System;
using System.Collections.Specialized;
using System.IO;
using System.Management;
using System.ServiceProcess;
using System.Web;
using System.Windows;
using System.Windows.Forms;

namespace SelraRex
{
    public static partial class Module1
    {
        /// <summary>
        /// Each candidate key goes through the same steps. A key is skipped unless its DisplayName
        /// is longer than one character. Otherwise the loop resets the fields of the reused SW_Rec,
        /// copies the registry values in, derives IsUpdate, ParentName and IsSystemComponent,
        /// closes the key and appends the record. Machine-wide entries get Profile "All Users", and
        /// per-user entries get the user's profile path or hive key name.
        /// </summary>
        public static void Get_Software()
        {
            // One working record serves every entry, and inside the loops its fields are
            // overwritten before each append.
            SW_Rec_Type SW_Rec = default(SW_Rec_Type);
            // Resizes SW_Rec_Array to a single slot, and CopyArray keeps at most the existing
            // element 0. The append code treats slot 0 as free while its DisplayName is null, so
            // on a fresh array the first record found lands at index 0.
            SW_Rec_Array = ((SW_Rec_Type[])Microsoft.VisualBasic.CompilerServices.Utils.CopyArray(SW_Rec_Array, new SW_Rec_Type[1]));
            Log("Enumerate installed Software");
            // Both collections start empty, so a key that cannot be opened leaves its loop below
            // with nothing to visit.
            StringCollection Regx32Keys = new StringCollection();
            StringCollection Regx64Keys = new StringCollection();
            Regx32Keys.Clear();
            Regx64Keys.Clear();
            // Opens the machine-wide Uninstall key with the final flag false. The subkeys listed
            // here are reopened later with the same flag false, so the two calls must stay in
            // step.
            long Handle = Get_Reg_Handle(HKEY_LOCAL_MACHINE, "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Uninstall", KEY_EXECUTE, false);
            if (Handle != 0)
            {
                Regx32Keys = Enum_Reg_Keys(Handle);
            }
            RegCloseKey((IntPtr)Handle);
            // The second listing of the same path uses the flag true and happens only when
            // IsWindows64 holds. On other systems Regx64Keys stays empty and the loop over it
            // below is skipped.
            if (IsWindows64())
            {
                Handle = Get_Reg_Handle(HKEY_LOCAL_MACHINE, "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Uninstall", KEY_EXECUTE, true);
                if (Handle != 0)
                {
                    Regx64Keys = Enum_Reg_Keys(Handle);
                }
                RegCloseKey((IntPtr)Handle);
            }
            // Entries from the flag-true listing are appended before those from the flag-false
            // listing, so on 64-bit Windows they come first in the array until the final sort
            // reorders everything.
            if (IsWindows64())
            {
                StringEnumerator enumerator = Regx64Keys.GetEnumerator();
                while (enumerator.MoveNext())
                {
                    var Key = enumerator.Current;
                    // Each subkey is reopened with the same flag that was used to list it.
                    Handle = Get_Reg_Handle(HKEY_LOCAL_MACHINE, "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\" + Key, KEY_EXECUTE, true);
                    // Keys whose DisplayName is empty or one character long are skipped, and only
                    // the else branch closes their handle. DisplayName is read before the reset,
                    // so a skipped key leaves SW_Rec as it was.
                    if (Get_Reg_Val(Handle, "DisplayName").Length > 1)
                    {
                        SW_Rec.DisplayName = "";
                        SW_Rec.DisplayVersion = "";
                        SW_Rec.InstallDate = "";
                        SW_Rec.InstallLocation = "";
                        SW_Rec.InstallSource = "";
                        SW_Rec.IsSystemComponent = '\0';
                        SW_Rec.IsUpdate = '\0';
                        SW_Rec.LocalInstallSource = "";
                        SW_Rec.Manufacturers_ID = 0;
                        SW_Rec.ParentName = "";
                        SW_Rec.ProductCode = "";
                        SW_Rec.Profile = "All Users";
                        SW_Rec.Publisher = "";
                        SW_Rec.Software_ID = 0;
                        SW_Rec.Systems_Software_ID = 0;
                        SW_Rec.UninstallString = "";
                        // A subkey name that passes IsProductCode is kept as the ProductCode and
                        // later drives the installer lookup. Any other name, such as a plain
                        // application name, leaves ProductCode empty.
                        if (IsProductCode(Key))
                        {
                            SW_Rec.ProductCode = Key;
                        }
                        else
                        {
                            SW_Rec.ProductCode = "";
                        }
                        SW_Rec.Publisher = Get_Reg_Val(Handle, "Publisher");
                        SW_Rec.DisplayName = Get_Reg_Val(Handle, "DisplayName");
                        SW_Rec.DisplayVersion = Get_Reg_Val(Handle, "DisplayVersion");
                        SW_Rec.InstallDate = Get_Reg_Val(Handle, "InstallDate");
                        SW_Rec.InstallLocation = Get_Reg_Val(Handle, "InstallLocation");
                        SW_Rec.InstallSource = Get_Reg_Val(Handle, "InstallSource");
                        SW_Rec.UninstallString = Get_Reg_Val(Handle, "UninstallString");
                        // The non-short-circuit & makes both parent values get read. An entry
                        // counts as an update when ParentDisplayName or ParentKeyName is nonempty.
                        // CompareString treats a null string as equal to "", so a missing value
                        // counts as empty.
                        if (Operators.CompareString(Get_Reg_Val(Handle, "ParentDisplayName"), "", false) == 0 & Operators.CompareString(Get_Reg_Val(Handle, "ParentKeyName"), "", false) == 0)
                        {
                            SW_Rec.IsUpdate = '0';
                        }
                        else
                        {
                            // ParentName prefers ParentDisplayName and falls back to
                            // ParentKeyName. For example, with ParentDisplayName empty and
                            // ParentKeyName "Office", ParentName becomes "Office".
                            SW_Rec.IsUpdate = '1';
                            SW_Rec.ParentName = Get_Reg_Val(Handle, "ParentDisplayName");
                            if (Operators.CompareString(SW_Rec.ParentName, "", false) == 0)
                            {
                                SW_Rec.ParentName = Get_Reg_Val(Handle, "ParentKeyName");
                            }
                        }
                        // Only the exact string "1" marks a system component, and "0", a missing
                        // value or any other text gives '0'. SW_Ini_Write uses this flag to keep
                        // such entries out of its main sections.
                        if (Operators.CompareString(Get_Reg_Val(Handle, "SystemComponent"), "1", false) == 0)
                        {
                            SW_Rec.IsSystemComponent = '1';
                        }
                        else
                        {
                            SW_Rec.IsSystemComponent = '0';
                        }
                        // The Uninstall subkey is closed here because Handle is reused for the
                        // installer lookup next.
                        RegCloseKey((IntPtr)Handle);
                        if (IsProductCode(Key))
                        {
                            // S-1-5-18 is the LocalSystem SID, so this reads installer data
                            // registered under that account. ProductCode_To_MSInstallerID turns
                            // the subkey name into the form used under Products, and the
                            // LocalPackage value becomes LocalInstallSource.
                            Handle = Get_Reg_Handle(HKEY_LOCAL_MACHINE, "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Installer\\UserData\\S-1-5-18\\Products\\" + ProductCode_To_MSInstallerID(Key) + "\\InstallProperties", KEY_EXECUTE, true);
                            SW_Rec.LocalInstallSource = Get_Reg_Val(Handle, "LocalPackage");
                            RegCloseKey((IntPtr)Handle);
                        }
                        // Grows the array by one only when slot 0 is already used. For example,
                        // with 3 filled slots the new length is 4 and the record goes to index 3.
                        // Copying the whole array on each append makes the cost quadratic in the
                        // number of entries.
                        if (!Information.IsNothing(SW_Rec_Array[0].DisplayName))
                        {
                            SW_Rec_Array = ((SW_Rec_Type[])Microsoft.VisualBasic.CompilerServices.Utils.CopyArray(SW_Rec_Array, new SW_Rec_Type[SW_Rec_Array.Length + 1]));
                        }
                        // Writes into the last slot. That is slot 0 for the first record and the
                        // newly added slot for each later one.
                        SW_Rec_Array[SW_Rec_Array.Length - 1] = SW_Rec;
                    }
                    else
                    {
                        RegCloseKey((IntPtr)Handle);
                    }
                }
            }
            // The flag-false listing is walked on 32-bit and 64-bit Windows alike, with the same
            // per-key steps as the loop above.
            StringEnumerator enumerator2 = Regx32Keys.GetEnumerator();
            while (enumerator2.MoveNext())
            {
                var Key2 = enumerator2.Current;
                Handle = Get_Reg_Handle(HKEY_LOCAL_MACHINE, "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\" + Key2, KEY_EXECUTE, false);
                if (Get_Reg_Val(Handle, "DisplayName").Length > 1)
                {
                    SW_Rec.DisplayName = "";
                    SW_Rec.DisplayVersion = "";
                    SW_Rec.InstallDate = "";
                    SW_Rec.InstallLocation = "";
                    SW_Rec.InstallSource = "";
                    SW_Rec.IsSystemComponent = '\0';
                    SW_Rec.IsUpdate = '\0';
                    SW_Rec.LocalInstallSource = "";
                    SW_Rec.Manufacturers_ID = 0;
                    SW_Rec.ParentName = "";
                    SW_Rec.ProductCode = "";
                    SW_Rec.Profile = "All Users";
                    SW_Rec.Publisher = "";
                    SW_Rec.Software_ID = 0;
                    SW_Rec.Systems_Software_ID = 0;
                    SW_Rec.UninstallString = "";
                    if (IsProductCode(Key2))
                    {
                        SW_Rec.ProductCode = Key2;
                    }
                    else
                    {
                        SW_Rec.ProductCode = "";
                    }
                    SW_Rec.Publisher = Get_Reg_Val(Handle, "Publisher");
                    SW_Rec.DisplayName = Get_Reg_Val(Handle, "DisplayName");
                    SW_Rec.DisplayVersion = Get_Reg_Val(Handle, "DisplayVersion");
                    SW_Rec.InstallDate = Get_Reg_Val(Handle, "InstallDate");
                    SW_Rec.InstallLocation = Get_Reg_Val(Handle, "InstallLocation");
                    SW_Rec.InstallSource = Get_Reg_Val(Handle, "InstallSource");
                    SW_Rec.UninstallString = Get_Reg_Val(Handle, "UninstallString");
                    if (Operators.CompareString(Get_Reg_Val(Handle, "ParentDisplayName"), "", false) == 0 & Operators.CompareString(Get_Reg_Val(Handle, "ParentKeyName"), "", false) == 0)
                    {
                        SW_Rec.IsUpdate = '0';
                    }
                    else
                    {
                        SW_Rec.IsUpdate = '1';
                        SW_Rec.ParentName = Get_Reg_Val(Handle, "ParentDisplayName");
                        if (Operators.CompareString(SW_Rec.ParentName, "", false) == 0)
                        {
                            SW_Rec.ParentName = Get_Reg_Val(Handle, "ParentKeyName");
                        }
                    }
                    if (Operators.CompareString(Get_Reg_Val(Handle, "SystemComponent"), "1", false) == 0)
                    {
                        SW_Rec.IsSystemComponent = '1';
                    }
                    else
                    {
                        SW_Rec.IsSystemComponent = '0';
                    }
                    RegCloseKey((IntPtr)Handle);
                    if (IsProductCode(Key2))
                    {
                        Handle = Get_Reg_Handle(HKEY_LOCAL_MACHINE, "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Installer\\UserData\\S-1-5-18\\Products\\" + ProductCode_To_MSInstallerID(Key2) + "\\InstallProperties", KEY_EXECUTE, true);
                        SW_Rec.LocalInstallSource = Get_Reg_Val(Handle, "LocalPackage");
                        RegCloseKey((IntPtr)Handle);
                    }
                    if (!Information.IsNothing(SW_Rec_Array[0].DisplayName))
                    {
                        SW_Rec_Array = ((SW_Rec_Type[])Microsoft.VisualBasic.CompilerServices.Utils.CopyArray(SW_Rec_Array, new SW_Rec_Type[SW_Rec_Array.Length + 1]));
                    }
                    SW_Rec_Array[SW_Rec_Array.Length - 1] = SW_Rec;
                }
                else
                {
                    RegCloseKey((IntPtr)Handle);
                }
            }
            // Each profile path that exists on disk is passed to Get_Users_Software as the path of
            // its NTUser.Dat file. Paths whose directory is missing are skipped without a log
            // line.
            StringEnumerator enumerator3 = Get_Users_ProfilePathes().GetEnumerator();
            while (enumerator3.MoveNext())
            {
                var User_ProfilePath = enumerator3.Current;
                if (Directory.Exists(User_ProfilePath))
                {
                    var User_Hive_Path = User_ProfilePath + "\\NTUser.Dat";
                    Get_Users_Software(User_Hive_Path);
                }
            }
            StringCollection UserKeys = new StringCollection();
            UserKeys.Clear();
            // Lists the top-level keys under HKEY_USERS, and if that open returns zero no per-user
            // entries are added.
            Handle = Get_Reg_Handle(HKEY_USERS, "", KEY_EXECUTE, true);
            if (Handle != 0)
            {
                UserKeys = Enum_Reg_Keys(Handle);
                StringEnumerator enumerator1 = UserKeys.GetEnumerator();
                while (enumerator1.MoveNext())
                {
                    // For each user key the Wow6432Node Uninstall path is read first and the
                    // native Uninstall path second, both with the flag false.
                    var User_Key = enumerator1.Current;
                    StringCollection UserWow32Keys = new StringCollection();
                    UserWow32Keys.Clear();
                    // A user key without this path yields a zero handle and an empty list, so that
                    // user adds nothing from this path.
                    Handle = Get_Reg_Handle(HKEY_USERS, User_Key + "\\SOFTWARE\\Wow6432Node\\Microsoft\\Windows\\CurrentVersion\\Uninstall", KEY_EXECUTE, false);
                    if (Handle != 0)
                    {
                        UserWow32Keys = Enum_Reg_Keys(Handle);
                    }
                    RegCloseKey((IntPtr)Handle);
                    StringEnumerator enumeratorWow = UserWow32Keys.GetEnumerator();
                    while (enumeratorWow.MoveNext())
                    {
                        var UKey = enumeratorWow.Current;
                        Handle = Get_Reg_Handle(HKEY_USERS, User_Key + "\\SOFTWARE\\Wow6432Node\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\" + UKey, KEY_EXECUTE, false);
                        if (Get_Reg_Val(Handle, "DisplayName").Length > 1)
                        {
                            SW_Rec.DisplayName = "";
                            SW_Rec.DisplayVersion = "";
                            SW_Rec.InstallDate = "";
                            SW_Rec.InstallLocation = "";
                            SW_Rec.InstallSource = "";
                            SW_Rec.IsSystemComponent = '\0';
                            SW_Rec.IsUpdate = '\0';
                            SW_Rec.LocalInstallSource = "";
                            SW_Rec.Manufacturers_ID = 0;
                            SW_Rec.ParentName = "";
                            SW_Rec.ProductCode = "";
                            // Volatile Environment exists only for a logged-on user. When it is
                            // absent, Profile becomes the hive key name.
                            SW_Rec.Profile = "";
                            // The Volatile Environment key is opened again for every entry of the
                            // same user, so Profile is looked up once per entry rather than once
                            // per user.
                            var locValKey = Get_Reg_Handle(HKEY_USERS, User_Key + "\\Volatile Environment", KEY_EXECUTE, false);
                            if (locValKey != 0)
                            {
                                SW_Rec.Profile = Get_Reg_Val(locValKey, "USERPROFILE");
                                RegCloseKey((IntPtr)locValKey);
                            }
                            // An empty USERPROFILE value falls back to the hive key name just as a
                            // missing key does.
                            if (Operators.CompareString(SW_Rec.Profile, "", false) == 0)
                            {
                                SW_Rec.Profile = User_Key;
                            }
                            SW_Rec.Publisher = "";
                            SW_Rec.Software_ID = 0;
                            SW_Rec.Systems_Software_ID = 0;
                            SW_Rec.UninstallString = "";
                            if (IsProductCode(UKey))
                            {
                                SW_Rec.ProductCode = UKey;
                            }
                            else
                            {
                                SW_Rec.ProductCode = "";
                            }
                            SW_Rec.Publisher = Get_Reg_Val(Handle, "Publisher");
                            SW_Rec.DisplayName = Get_Reg_Val(Handle, "DisplayName");
                            SW_Rec.DisplayVersion = Get_Reg_Val(Handle, "DisplayVersion");
                            SW_Rec.InstallDate = Get_Reg_Val(Handle, "InstallDate");
                            SW_Rec.InstallLocation = Get_Reg_Val(Handle, "InstallLocation");
                            SW_Rec.InstallSource = Get_Reg_Val(Handle, "InstallSource");
                            SW_Rec.UninstallString = Get_Reg_Val(Handle, "UninstallString");
                            if (Operators.CompareString(Get_Reg_Val(Handle, "ParentDisplayName"), "", false) == 0 & Operators.CompareString(Get_Reg_Val(Handle, "ParentKeyName"), "", false) == 0)
                            {
                                SW_Rec.IsUpdate = '0';
                            }
                            else
                            {
                                SW_Rec.IsUpdate = '1';
                                SW_Rec.ParentName = Get_Reg_Val(Handle, "ParentDisplayName");
                                if (Operators.CompareString(SW_Rec.ParentName, "", false) == 0)
                                {
                                    SW_Rec.ParentName = Get_Reg_Val(Handle, "ParentKeyName");
                                }
                            }
                            if (Operators.CompareString(Get_Reg_Val(Handle, "SystemComponent"), "1", false) == 0)
                            {
                                SW_Rec.IsSystemComponent = '1';
                            }
                            else
                            {
                                SW_Rec.IsSystemComponent = '0';
                            }
                            // Per-user entries skip the installer lookup, so their
                            // LocalInstallSource stays empty.
                            RegCloseKey((IntPtr)Handle);
                            if (!Information.IsNothing(SW_Rec_Array[0].DisplayName))
                            {
                                SW_Rec_Array = ((SW_Rec_Type[])Microsoft.VisualBasic.CompilerServices.Utils.CopyArray(SW_Rec_Array, new SW_Rec_Type[SW_Rec_Array.Length + 1]));
                            }
                            SW_Rec_Array[SW_Rec_Array.Length - 1] = SW_Rec;
                        }
                        else
                        {
                            RegCloseKey((IntPtr)Handle);
                        }
                    }
                    // The native per-user path is read after the Wow6432Node one, so a program
                    // listed under both can appear twice in the array.
                    StringCollection UserNativeKeys = new StringCollection();
                    UserNativeKeys.Clear();
                    Handle = Get_Reg_Handle(HKEY_USERS, User_Key + "\\SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Uninstall", KEY_EXECUTE, false);
                    if (Handle != 0)
                    {
                        UserNativeKeys = Enum_Reg_Keys(Handle);
                    }
                    RegCloseKey((IntPtr)Handle);
                    StringEnumerator enumeratorNative = UserNativeKeys.GetEnumerator();
                    while (enumeratorNative.MoveNext())
                    {
                        var NativeKey = enumeratorNative.Current;
                        Handle = Get_Reg_Handle(HKEY_USERS, User_Key + "\\SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\" + NativeKey, KEY_EXECUTE, false);
                        if (Get_Reg_Val(Handle, "DisplayName").Length > 1)
                        {
                            SW_Rec.DisplayName = "";
                            SW_Rec.DisplayVersion = "";
                            SW_Rec.InstallDate = "";
                            SW_Rec.InstallLocation = "";
                            SW_Rec.InstallSource = "";
                            SW_Rec.IsSystemComponent = '\0';
                            SW_Rec.IsUpdate = '\0';
                            SW_Rec.LocalInstallSource = "";
                            SW_Rec.Manufacturers_ID = 0;
                            SW_Rec.ParentName = "";
                            SW_Rec.ProductCode = "";
                            // Profile is resolved the same way as for this user's Wow6432Node
                            // entries.
                            SW_Rec.Profile = "";
                            var locValKey = Get_Reg_Handle(HKEY_USERS, User_Key + "\\Volatile Environment", KEY_EXECUTE, false);
                            if (locValKey != 0)
                            {
                                SW_Rec.Profile = Get_Reg_Val(locValKey, "USERPROFILE");
                                RegCloseKey((IntPtr)locValKey);
                            }
                            if (Operators.CompareString(SW_Rec.Profile, "", false) == 0)
                            {
                                SW_Rec.Profile = User_Key;
                            }

                            SW_Rec.Publisher = "";
                            SW_Rec.Software_ID = 0;
                            SW_Rec.Systems_Software_ID = 0;
                            SW_Rec.UninstallString = "";
                            if (IsProductCode(NativeKey))
                            {
                                SW_Rec.ProductCode = NativeKey;
                            }
                            else
                            {
                                SW_Rec.ProductCode = "";
                            }
                            SW_Rec.Publisher = Get_Reg_Val(Handle, "Publisher");
                            SW_Rec.DisplayName = Get_Reg_Val(Handle, "DisplayName");
                            SW_Rec.DisplayVersion = Get_Reg_Val(Handle, "DisplayVersion");
                            SW_Rec.InstallDate = Get_Reg_Val(Handle, "InstallDate");
                            SW_Rec.InstallLocation = Get_Reg_Val(Handle, "InstallLocation");
                            SW_Rec.InstallSource = Get_Reg_Val(Handle, "InstallSource");
                            SW_Rec.UninstallString = Get_Reg_Val(Handle, "UninstallString");
                            if (Operators.CompareString(Get_Reg_Val(Handle, "ParentDisplayName"), "", false) == 0 & Operators.CompareString(Get_Reg_Val(Handle, "ParentKeyName"), "", false) == 0)
                            {
                                SW_Rec.IsUpdate = '0';
                            }
                            else
                            {
                                SW_Rec.IsUpdate = '1';
                                SW_Rec.ParentName = Get_Reg_Val(Handle, "ParentDisplayName");
                                if (Operators.CompareString(SW_Rec.ParentName, "", false) == 0)
                                {
                                    SW_Rec.ParentName = Get_Reg_Val(Handle, "ParentKeyName");
                                }
                            }
                            if (Operators.CompareString(Get_Reg_Val(Handle, "SystemComponent"), "1", false) == 0)
                            {
                                SW_Rec.IsSystemComponent = '1';
                            }
                            else
                            {
                                SW_Rec.IsSystemComponent = '0';
                            }
                            RegCloseKey((IntPtr)Handle);
                            if (!Information.IsNothing(SW_Rec_Array[0].DisplayName))
                            {
                                SW_Rec_Array = ((SW_Rec_Type[])Microsoft.VisualBasic.CompilerServices.Utils.CopyArray(SW_Rec_Array, new SW_Rec_Type[SW_Rec_Array.Length + 1]));
                            }
                            SW_Rec_Array[SW_Rec_Array.Length - 1] = SW_Rec;
                        }
                        else
                        {
                            RegCloseKey((IntPtr)Handle);
                        }
                    }
                }
            }
            // Adds one Internet Explorer entry after the registry scans. With Version.Major 11 the
            // name becomes "Internet Explorer V11", and DisplayVersion comes from
            // System_Rec.IEVersion.
            SW_Rec.DisplayName = "Internet Explorer V" + Temp_WebBrowser.Version.Major;
            SW_Rec.DisplayVersion = System_Rec.IEVersion;
            SW_Rec.InstallDate = "";
            SW_Rec.InstallLocation = "";
            SW_Rec.InstallSource = "";
            SW_Rec.IsSystemComponent = '0';
            SW_Rec.IsUpdate = '0';
            SW_Rec.LocalInstallSource = "";
            SW_Rec.Manufacturers_ID = 0;
            SW_Rec.ParentName = "";
            SW_Rec.ProductCode = "";
            SW_Rec.Publisher = "Microsoft Corporation";
            SW_Rec.Software_ID = 0;
            SW_Rec.Systems_Software_ID = 0;
            SW_Rec.UninstallString = "";
            // This append always grows the array. The loops above, by contrast, first check
            // whether slot 0 is still free.
            SW_Rec_Array = ((SW_Rec_Type[])Microsoft.VisualBasic.CompilerServices.Utils.CopyArray(SW_Rec_Array, new SW_Rec_Type[SW_Rec_Array.Length + 1]));
            SW_Rec_Array[SW_Rec_Array.Length - 1] = SW_Rec;
            bool Sorted;
            // Bubble sort, case-insensitive by upper-casing DisplayName: the loop repeats until a
            // full pass leaves the order unchanged. Equal names keep their relative order.
            do
            {
                Sorted = true;
                // cnt is the last index, and each pass compares the neighbours num - 1 and num for
                // num from 1 to cnt. With only one element the inner loop does not run and the
                // first pass ends the sort.
                int cnt = SW_Rec_Array.Length - 1;
                int num = 1;
                while (num <= cnt)
                {
                    // Names are upper-cased and then compared in binary mode. So "adobe" and
                    // "Adobe" tie and are not swapped, while "ZIP" ahead of "ACROBAT" is swapped
                    // because 'Z' follows 'A'.
                    if (Operators.CompareString(SW_Rec_Array[checked(num - 1)].DisplayName.ToUpper(), SW_Rec_Array[num].DisplayName.ToUpper(), false) > 0)
                    {
                        SW_Rec = SW_Rec_Array[checked(num - 1)];
                        SW_Rec_Array[checked(num - 1)] = SW_Rec_Array[num];
                        SW_Rec_Array[num] = SW_Rec;
                        Sorted = false;
                    }
                    num = checked(num + 1);
                }
            }
            while (!Sorted);
            Log("End Enumerate installed Software");
        }
        /// <summary>
        /// Builds the INI text in two passes over SW_Rec_Array. The first pass writes one section,
        /// headed by DisplayName, for each record that is neither an update nor a system component.
        /// The second writes sections [U_1], [U_2] and so on for every update, whether or not it is
        /// a system component. Profile and the three ID fields are never written.
        /// </summary>
        public static void SW_Ini_Write()
        {
            var Contents = "";
            var Outfile = Outfile_SWDir() + "\\SW_Inventory.Ini";
            // Two records with the same DisplayName produce two sections with the same header,
            // because nothing here merges them.
            for (int i = 0; i < SW_Rec_Array.Length; i++)
            {
                var SW_Rec = SW_Rec_Array[i];
                // Conversions.ToString turns the char flag into a one-character string, so '1'
                // compares equal to "1". A record is left out of this pass if it is an update or a
                // system component.
                if (Operators.CompareString(Conversions.ToString(SW_Rec.IsUpdate), "1", false) != 0 & Operators.CompareString(Conversions.ToString(SW_Rec.IsSystemComponent), "1", false) != 0)
                {
                    Contents = Contents + "[" + SW_Rec.DisplayName + "]" + "\r\n";
                    Contents = Contents + "DisplayName=" + SW_Rec.DisplayName + "\r\n";
                    // Empty fields are left out entirely. DisplayName is written even though it
                    // repeats the section header.
                    if (Operators.CompareString(SW_Rec.Publisher, "", false) != 0)
                    {
                        Contents = Contents + "Publisher=" + SW_Rec.Publisher + "\r\n";
                    }
                    if (Operators.CompareString(SW_Rec.DisplayVersion, "", false) != 0)
                    {
                        Contents = Contents + "DisplayVersion=" + SW_Rec.DisplayVersion + "\r\n";
                    }
                    if (Operators.CompareString(SW_Rec.InstallDate, "", false) != 0)
                    {
                        Contents = Contents + "InstallDate=" + SW_Rec.InstallDate + "\r\n";
                    }
                    if (Operators.CompareString(SW_Rec.InstallLocation, "", false) != 0)
                    {
                        Contents = Contents + "InstallLocation=" + SW_Rec.InstallLocation + "\r\n";
                    }
                    if (Operators.CompareString(SW_Rec.ProductCode, "", false) != 0)
                    {
                        Contents = Contents + "ProductCode=" + SW_Rec.ProductCode + "\r\n";
                    }
                    if (Operators.CompareString(SW_Rec.InstallSource, "", false) != 0)
                    {
                        Contents = Contents + "InstallSource=" + SW_Rec.InstallSource + "\r\n";
                    }
                    if (Operators.CompareString(SW_Rec.LocalInstallSource, "", false) != 0)
                    {
                        Contents = Contents + "LocalInstallSource=" + SW_Rec.LocalInstallSource + "\r\n";
                    }
                    if (Operators.CompareString(SW_Rec.UninstallString, "", false) != 0)
                    {
                        Contents = Contents + "UninstallString=" + SW_Rec.UninstallString + "\r\n";
                    }
                }
            }
            // Update sections are numbered from 1 in array order, which after Get_Software is the
            // sorted DisplayName order. A given update's number therefore shifts when entries
            // ahead of it are added or removed.
            var UpdateCounter = 0;
            for (int i = 0; i < SW_Rec_Array.Length; i++)
            {
                var SW_Rec = SW_Rec_Array[i];
                if (Operators.CompareString(Conversions.ToString(SW_Rec.IsUpdate), "1", false) == 0)
                {
                    UpdateCounter = checked(UpdateCounter + 1);
                    Contents = Contents + "[U_" + UpdateCounter + "]" + "\r\n";
                    // ParentName is written even when it is empty. In these sections
                    // DisplayVersion comes before Publisher, the reverse of the first pass.
                    Contents = Contents + "ParentName=" + SW_Rec.ParentName + "\r\n";
                    Contents = Contents + "DisplayName=" + SW_Rec.DisplayName + "\r\n";
                    if (Operators.CompareString(SW_Rec.DisplayVersion, "", false) != 0)
                    {
                        Contents = Contents + "DisplayVersion=" + SW_Rec.DisplayVersion + "\r\n";
                    }
                    if (Operators.CompareString(SW_Rec.Publisher, "", false) != 0)
                    {
                        Contents = Contents + "Publisher=" + SW_Rec.Publisher + "\r\n";
                    }
                    if (Operators.CompareString(SW_Rec.InstallDate, "", false) != 0)
                    {
                        Contents = Contents + "InstallDate=" + SW_Rec.InstallDate + "\r\n";
                    }
                    if (Operators.CompareString(SW_Rec.InstallLocation, "", false) != 0)
                    {
                        Contents = Contents + "InstallLocation=" + SW_Rec.InstallLocation + "\r\n";
                    }
                    if (Operators.CompareString(SW_Rec.ProductCode, "", false) != 0)
                    {
                        Contents = Contents + "ProductCode=" + SW_Rec.ProductCode + "\r\n";
                    }
                    if (Operators.CompareString(SW_Rec.InstallSource, "", false) != 0)
                    {
                        Contents = Contents + "InstallSource=" + SW_Rec.InstallSource + "\r\n";
                    }
                    if (Operators.CompareString(SW_Rec.LocalInstallSource, "", false) != 0)
                    {
                        Contents = Contents + "LocalInstallSource=" + SW_Rec.LocalInstallSource + "\r\n";
                    }
                    if (Operators.CompareString(SW_Rec.UninstallString, "", false) != 0)
                    {
                        Contents = Contents + "UninstallString=" + SW_Rec.UninstallString + "\r\n";
                    }
                }
            }
            // The comment line is prepended after both passes, so it heads the text even when no
            // section was written.
            Contents = "; Software \r\n" + Contents;
            // The path and the full text go to DisplayOutput with false as the last argument.
            DisplayOutput(Outfile, Contents, false);
        }
        /// <summary>
        /// Prefixes the message with DateAndTime.Now.ToString(), which follows the current
        /// culture's date format. The line is written to the console before it is appended to
        /// LogFile.
        /// </summary>
        public static void Log(string LogString)
        {
            LogString = DateAndTime.Now.ToString() + " - " + LogString;
            Console.WriteLine(LogString);
            // A failed append, such as on a locked or unwritable LogFile, is recorded and cleared
            // through ProjectData and then ignored. A failing file write therefore never stops the
            // caller, and the console line has already been written by then.
            try
            {
                File.AppendAllText(LogFile, LogString + "\r\n");
            }
            catch (Exception ProjectError)
            {
                ProjectData.SetProjectError(ProjectError);
                ProjectData.ClearProjectError();
            }
        }
    }
}
