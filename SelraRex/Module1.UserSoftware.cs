/*
 * Collects installed-software entries from a user registry hive file and converts Windows
 * Installer product codes to another form. Get_Users_Software first enables the backup and restore
 * privileges. It then mounts the hive under HKEY_USERS with RegLoadKey and reads every subkey of
 * the 32-bit (Wow6432Node) and native Uninstall keys. For each entry with a usable display name it
 * appends one SW_Rec_Type to the shared SW_Rec_Array, and it unmounts the hive at the end.
 * IsProductCode is the shape test used both there and by ProductCode_To_MSInstallerID, which
 * rearranges a braced product code into a packed 32-character string.
 */
using Microsoft.VisualBasic;
using System;
using System.Collections.Specialized;
using System.Data.SqlClient;
using System.Management;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace SelraRex
{
    public static partial class Module1
    {
        /// <summary>
        /// Indices into a 38-character braced GUID, read in this order to build the packed form.
        /// The first three groups are each reversed whole, and in the last two groups each pair of
        /// hex digits is swapped. Braces and hyphens (indices 0, 9, 14, 19, 24, 37) are never
        /// picked, so the output is 32 characters.
        /// </summary>
        private static readonly int[] InstallerIdCharOrder =
        {
            8, 7, 6, 5, 4, 3, 2, 1,
            13, 12, 11, 10,
            18, 17, 16, 15,
            21, 20, 23, 22,
            26, 25, 28, 27, 30, 29, 32, 31, 34, 33, 36, 35
        };

        public static string ProductCode_To_MSInstallerID(string ProductCode)
        {
            ProductCode = ProductCode.Trim();
            if (!IsProductCode(ProductCode))
            {
                // Input without the product-code shape comes back trimmed but otherwise unchanged,
                // so callers can't tell from the result alone whether a conversion happened.
                return ProductCode;
            }

            string installerId = "";
            // Example: {01234567-89AB-CDEF-0123-456789ABCDEF} becomes 76543210 BA98 FEDC 1032
            // 547698BADCFE, joined with no separators.
            foreach (int index in InstallerIdCharOrder)
            {
                installerId += ProductCode[index].ToString();
            }
            return installerId.Trim();
        }

        public static bool IsGUID(string sGUID)
        {
            try
            {
                // The Guid constructor accepts several layouts, with or without braces and
                // hyphens, so this is looser than IsProductCode; any exception, including from
                // null, yields false.
                new Guid(sGUID);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static bool IsProductCode(string ProductCode)
        {
            // 38 is a 36-character hyphenated GUID plus two braces. Only the length and the braces
            // are checked, not the hex digits or hyphen positions.
            return ProductCode.Length == 38 & ProductCode.StartsWith("{") & ProductCode.EndsWith("}");
        }

        private static bool Get_Users_Software(string The_Hive)
        {
            bool success = true;
            Log("Loading SW from: " + The_Hive);

            // RegLoadKey needs both privileges. The non-short-circuit & makes both AdjustToken
            // calls run even if the first one fails. Without them the method returns false before
            // touching the registry.
            bool hasPrivileges = AdjustToken("SeBackupPrivilege") & AdjustToken("SeRestorePrivilege");
            if (!hasPrivileges)
            {
                Log("No privileges to read registry: " + The_Hive);
                return false;
            }

            // Fixed mount name under HKEY_USERS; every Uninstall path below is built from it.
            string hiveKeyName = "SOLMEREN-Inventory";
            int result;
            try
            {
                // Unloads anything still mounted under this name so that RegLoadKey does not fail
                // on an existing subkey; errors are ignored.
                RegUnLoadKey((IntPtr)HKEY_USERS, ref hiveKeyName);
            }
            catch (Exception)
            {
            }

            result = RegLoadKey((IntPtr)HKEY_USERS, ref hiveKeyName, ref The_Hive);
            if (result == ERROR_SUCCESS)
            {
                StringCollection wowKeys = new StringCollection();
                StringCollection nativeKeys = new StringCollection();
                wowKeys.Clear();
                nativeKeys.Clear();

                // Both branches are read; on 32-bit Windows only the native one exists.
                long handle = Get_Reg_Handle(HKEY_USERS, hiveKeyName + "\\SOFTWARE\\Wow6432Node\\Microsoft\\Windows\\CurrentVersion\\Uninstall", KEY_EXECUTE, false);
                // A zero handle means the key could not be opened, so that list stays empty.
                if (handle != 0L)
                {
                    wowKeys = Enum_Reg_Keys(handle);
                }
                RegCloseKey((IntPtr)handle);

                {
                    handle = Get_Reg_Handle(HKEY_USERS, hiveKeyName + "\\SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Uninstall", KEY_EXECUTE, false);
                    if (handle != 0L)
                    {
                        nativeKeys = Enum_Reg_Keys(handle);
                    }
                    RegCloseKey((IntPtr)handle);
                }

                foreach (string keyName in wowKeys)
                {
                    handle = Get_Reg_Handle(HKEY_USERS, hiveKeyName + "\\SOFTWARE\\Wow6432Node\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\" + keyName, KEY_EXECUTE, false);
                    // Only entries whose DisplayName is longer than one character become records;
                    // the handle is still closed below either way.
                    if (Get_Reg_Val(handle, "DisplayName").Length > 1)
                    {
                        // All fields are set to empty or zero first, so the ones never read from
                        // the registry (LocalInstallSource and the IDs) have defined values.
                        // Profile records which hive file the entry came from.
                        SW_Rec_Type record = new SW_Rec_Type();
                        record.DisplayName = "";
                        record.DisplayVersion = "";
                        record.InstallDate = "";
                        record.InstallLocation = "";
                        record.InstallSource = "";
                        record.IsSystemComponent = '\0';
                        record.IsUpdate = '\0';
                        record.LocalInstallSource = "";
                        record.Manufacturers_ID = 0;
                        record.ParentName = "";
                        record.ProductCode = "";
                        record.Profile = The_Hive;
                        record.Publisher = "";
                        record.Software_ID = 0;
                        record.Systems_Software_ID = 0;
                        record.UninstallString = "";

                        // The subkey name counts as a product code only when it has the braced
                        // GUID shape; keys with other names get an empty ProductCode.
                        record.ProductCode = IsProductCode(keyName) ? keyName : "";
                        record.Publisher = Get_Reg_Val(handle, "Publisher");
                        record.DisplayName = Get_Reg_Val(handle, "DisplayName");
                        record.DisplayVersion = Get_Reg_Val(handle, "DisplayVersion");
                        record.InstallDate = Get_Reg_Val(handle, "InstallDate");
                        record.InstallLocation = Get_Reg_Val(handle, "InstallLocation");
                        record.InstallSource = Get_Reg_Val(handle, "InstallSource");
                        record.UninstallString = Get_Reg_Val(handle, "UninstallString");

                        // IsUpdate becomes '1' if either parent value is non-empty. ParentName
                        // prefers ParentDisplayName and falls back to ParentKeyName.
                        if (Get_Reg_Val(handle, "ParentDisplayName") == "" & Get_Reg_Val(handle, "ParentKeyName") == "")
                        {
                            record.IsUpdate = '0';
                        }
                        else
                        {
                            record.IsUpdate = '1';
                            record.ParentName = Get_Reg_Val(handle, "ParentDisplayName");
                            if (record.ParentName == "")
                            {
                                record.ParentName = Get_Reg_Val(handle, "ParentKeyName");
                            }
                        }

                        // Only an exact "1" marks a system component; a missing value or any other
                        // value gives '0'.
                        record.IsSystemComponent = Get_Reg_Val(handle, "SystemComponent") == "1" ? '1' : '0';

                        // The array grows by one slot per record, after any entries already
                        // present, so Wow6432Node entries precede native ones from the same hive.
                        Array.Resize(ref SW_Rec_Array, SW_Rec_Array.Length + 1);
                        SW_Rec_Array[SW_Rec_Array.Length - 1] = record;
                    }
                    RegCloseKey((IntPtr)handle);
                }

                // Same mapping as the Wow6432Node loop, but for the native branch; each subkey in
                // each list yields its own record.
                foreach (string keyName in nativeKeys)
                {
                    handle = Get_Reg_Handle(HKEY_USERS, hiveKeyName + "\\SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\" + keyName, KEY_EXECUTE, false);
                    if (Get_Reg_Val(handle, "DisplayName").Length > 1)
                    {
                        SW_Rec_Type record = new SW_Rec_Type();
                        record.DisplayName = "";
                        record.DisplayVersion = "";
                        record.InstallDate = "";
                        record.InstallLocation = "";
                        record.InstallSource = "";
                        record.IsSystemComponent = '\0';
                        record.IsUpdate = '\0';
                        record.LocalInstallSource = "";
                        record.Manufacturers_ID = 0;
                        record.ParentName = "";
                        record.ProductCode = "";
                        record.Profile = The_Hive;
                        record.Publisher = "";
                        record.Software_ID = 0;
                        record.Systems_Software_ID = 0;
                        record.UninstallString = "";

                        record.ProductCode = IsProductCode(keyName) ? keyName : "";
                        record.Publisher = Get_Reg_Val(handle, "Publisher");
                        record.DisplayName = Get_Reg_Val(handle, "DisplayName");
                        record.DisplayVersion = Get_Reg_Val(handle, "DisplayVersion");
                        record.InstallDate = Get_Reg_Val(handle, "InstallDate");
                        record.InstallLocation = Get_Reg_Val(handle, "InstallLocation");
                        record.InstallSource = Get_Reg_Val(handle, "InstallSource");
                        record.UninstallString = Get_Reg_Val(handle, "UninstallString");

                        if (Get_Reg_Val(handle, "ParentDisplayName") == "" & Get_Reg_Val(handle, "ParentKeyName") == "")
                        {
                            record.IsUpdate = '0';
                        }
                        else
                        {
                            record.IsUpdate = '1';
                            record.ParentName = Get_Reg_Val(handle, "ParentDisplayName");
                            if (record.ParentName == "")
                            {
                                record.ParentName = Get_Reg_Val(handle, "ParentKeyName");
                            }
                        }

                        record.IsSystemComponent = Get_Reg_Val(handle, "SystemComponent") == "1" ? '1' : '0';

                        Array.Resize(ref SW_Rec_Array, SW_Rec_Array.Length + 1);
                        SW_Rec_Array[SW_Rec_Array.Length - 1] = record;
                    }
                    RegCloseKey((IntPtr)handle);
                }
            }
            else
            {
                // On a load failure no records are added, and the logged number is the Win32 error
                // code returned by RegLoadKey.
                success = false;
                Log("Error " + result.ToString() + " loading registry hive: " + The_Hive);
            }

            // Unload runs after both success and failure of the load; its result is stored but not
            // checked.
            result = RegUnLoadKey((IntPtr)HKEY_USERS, ref hiveKeyName);
            return success;
        }
    }
}
