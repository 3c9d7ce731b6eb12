/*
 * Handles three jobs. DP_WU and DP_TASKS hand their arrays to Send_Records. That method turns them
 * into XML, builds a URL-encoded form and posts it with a client certificate, returning true only
 * once a response body was read. Get_Users_Logon builds User_Rec_Array from the WMI user profiles,
 * joined to the user accounts by SID. The Get_Schedule_* methods read one WMI instance, or the
 * directory OU, and pass each value to Write_Schedule. Write_Schedule stores it in the INVENTORY
 * section of the inventory.ini under the temp Status folder. Each of them returns whether its
 * source was found.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Management;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Web;
using Microsoft.VisualBasic.CompilerServices;

namespace SelraRex
{
    public static partial class Module1
    {
        public static bool DP_WU(string The_Url, X509Certificate2 The_Cert, WU_Structure_Type[] WU)
        {
            return Send_Records(The_Url, The_Cert, WU, "XML_WU", "WU");
        }

        public static bool DP_TASKS(string The_Url, X509Certificate2 The_Cert, TasksAction_Structure_Type[] Tasks)
        {
            return Send_Records(The_Url, The_Cert, Tasks, "XML_TASKS", "TASKS");
        }

        /// <summary>
        /// Posts records as SendHardwareInventory posts its record: through structToXML, in the
        /// given form field beside the tenant, domain, system, user and time.
        /// </summary>
        private static bool Send_Records(string The_Url, X509Certificate2 The_Cert, object Records, string Field, string Name)
        {
            bool success = false;
            Log("Sending " + Name + " data to " + The_Url);
            try
            {
                // ServicePointManager is process-wide, so this limits every later HTTPS connection
                // in the process to TLS 1.2, not just this one.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                string XML = SelraRex.XML.structToXML(ref Records);
                // Example: Field "XML_WU" ends the body with "&XML_WU=" followed by the
                // URL-encoded XML.
                string postData = string.Format("Tenant_ID={0}&DomainName={1}&SystemName={2}&UserName={3}&Now={4}&{5}={6}",
                    Tenant_ID, HttpUtility.UrlEncode(Get_ADDomainName()), HttpUtility.UrlEncode(Environment.MachineName), HttpUtility.UrlEncode(Environment.UserName), DateTime.Now.ToString("yyyy-MM-dd HH':'mm':'ss"), Field, HttpUtility.UrlEncode(XML));
                HttpWebResponse response = Post_Form(The_Url, postData, The_Cert);
                string html = new StreamReader(response.GetResponseStream()).ReadToEnd();
                // Reached only after the post and the full read succeed; any exception in
                // serializing, posting or reading leaves success false and is logged.
                success = true;
                Log("DP_" + Name + " OK : " + html);
            }
            catch (Exception ex)
            {
                ProjectData.SetProjectError(ex);
                Log("DP_" + Name + " Fail: " + ex.Message);
                ProjectData.ClearProjectError();
            }
            return success;
        }

        /// <summary>
        /// The users of this machine from its user profiles (Win32_UserProfile), named from their
        /// accounts (Win32_UserAccount) or else from the profile folder.
        /// </summary>
        public static bool Get_Users_Logon()
        {
            List<User_Rec_Type> Users = new List<User_Rec_Type>();
            ManagementBaseObject[] Accounts = Wmi_Query("Win32_UserAccount");
            foreach (ManagementBaseObject Profile in Wmi_Query("Win32_UserProfile"))
            {
                // Profiles whose Special property reads "True" as text are skipped.
                if (Wmi_Text(Profile, "Special") == "True")
                    continue;
                User_Rec_Type User = new User_Rec_Type();
                User.SID = Wmi_Text(Profile, "SID");
                // Null when no account shares the profile's SID; the lines below then fall back to
                // profile data.
                ManagementBaseObject Account = Accounts.FirstOrDefault(a => Wmi_Text(a, "SID") == User.SID);
                // Splits at the first space only: "Jane Q Doe" gives FirstName "Jane" and LastName
                // "Q Doe", and a single word gives LastName "".
                string[] Names = Wmi_Text(Account, "FullName").Split(new[] { ' ' }, 2);
                // The fallback takes the last folder of LocalPath, so C:\Users\jdoe gives "jdoe".
                // The backslashes become '/' so Path.GetFileName splits on them on any platform.
                User.UserName = Account != null ? Wmi_Text(Account, "Name") : Path.GetFileName(Wmi_Text(Profile, "LocalPath").Replace('\\', '/'));
                User.DomainName = Account != null ? Wmi_Text(Account, "Domain") : SystemName;
                User.DisplayName = Wmi_Text(Account, "FullName");
                User.FirstName = Names[0];
                User.LastName = Names.Length > 1 ? Names[1] : "";
                User.UserUPN = "";
                User.Affinity_Code = "SYSTEM";
                User.LastUseTime = Wmi_Date(Wmi_Text(Profile, "LastUseTime"));
                Users.Add(User);
            }
            // The array is replaced even when no profile qualified, and false is then returned.
            User_Rec_Array = Users.ToArray();
            return Users.Count > 0;
        }

        /// <summary>
        /// A WMI date ("yyyyMMddHHmmss.ffffff+zzz") as "yyyy-MM-dd HH:mm:ss"; "" when absent.
        /// </summary>
        private static string Wmi_Date(string Value)
        {
            DateTime Date;
            // Keeps the first 14 digits and drops the fraction and UTC offset, so the time stays
            // in the stamp's own zone, unconverted. Shorter or unparsable input gives "".
            if (Value.Length < 14 || !DateTime.TryParseExact(Value.Substring(0, 14), "yyyyMMddHHmmss", CultureInfo.InvariantCulture, DateTimeStyles.None, out Date))
                return "";
            return Date.ToString("yyyy-MM-dd HH':'mm':'ss");
        }

        public static bool Get_Schedule_Network()
        {
            // Takes only the first adapter whose IPEnabled reads "True"; keys come out like
            // "Network_MACAddress".
            ManagementBaseObject Adapter = Wmi_Query("Win32_NetworkAdapterConfiguration").FirstOrDefault(a => Wmi_Text(a, "IPEnabled") == "True");
            return Write_Schedule_Wmi(Adapter, "Network_", "Description", "MACAddress", "IPAddress", "IPSubnet", "DefaultIPGateway", "DNSDomain", "DHCPEnabled");
        }

        public static bool Get_Schedule_ComputerSystem()
        {
            return Write_Schedule_Wmi(Wmi_Query("Win32_ComputerSystem").FirstOrDefault(), "ComputerSystem_", "Manufacturer", "Model", "Domain", "TotalPhysicalMemory", "UserName");
        }

        public static bool Get_Schedule_ComputerSystemProduct()
        {
            return Write_Schedule_Wmi(Wmi_Query("Win32_ComputerSystemProduct").FirstOrDefault(), "ComputerSystemProduct_", "Vendor", "Name", "Version", "IdentifyingNumber", "UUID");
        }

        public static bool Get_Schedule_OS()
        {
            return Write_Schedule_Wmi(Wmi_Query("Win32_OperatingSystem").FirstOrDefault(), "OS_", "Caption", "Version", "BuildNumber", "OSArchitecture", "CSDVersion", "InstallDate", "LastBootUpTime");
        }

        /// <summary>
        /// The computer's organisational unit from the directory; in a workgroup, the workgroup.
        /// </summary>
        public static bool Get_Schedule_OU()
        {
            string OU = Get_ADDomainName();
            try
            {
                // When Get_ADDomainName gives "WorkGroup", the directory is not searched and that
                // value is written as the OU.
                if (OU != "WorkGroup")
                {
                    using (DirectorySearcher Searcher = new DirectorySearcher("(&(objectCategory=computer)(name=" + SystemName + "))"))
                    {
                        SearchResult Result = Searcher.FindOne();
                        if (Result != null)
                            OU = Conversions.ToString(Result.Properties["distinguishedName"][0]).Substring(("CN=" + SystemName + ",").Length);
                    }
                }
            }
            catch (Exception ex)
            {
                ProjectData.SetProjectError(ex);
                Log("Get_Schedule_OU: " + ex.Message);
                ProjectData.ClearProjectError();
            }
            // Written even after a failed search, with the domain name as the fallback value.
            Write_Schedule("Domain_OU", OU);
            return OU != "";
        }

        private static bool Write_Schedule_Wmi(ManagementBaseObject Obj, string Prefix, params string[] Properties)
        {
            // Every listed property is written even when Obj is null, so earlier values for these
            // keys are overwritten. The return value tells whether an instance existed.
            foreach (string Property in Properties)
                Write_Schedule(Prefix + Property, Wmi_Text(Obj, Property));
            return Obj != null;
        }

        /// <summary>
        /// A status value in inventory.ini of the Status folder, which /SCHEDULE puts on the deploy point.
        /// </summary>
        public static void Write_Schedule(string Name, string Value)
        {
            // Example: for SystemName PC01 the file is
            // <temp>SOLMEREN-Deploy\Status\PC01\inventory.ini; GetTempPath supplies the trailing
            // separator.
            string InventoryIni = Path.GetTempPath() + @"SOLMEREN-Deploy\Status\" + SystemName + @"\inventory.ini";
            string Section = "INVENTORY";
            Ensure_Ini_File_Exist(InventoryIni, Section);
            WritePrivateProfileString(ref Section, ref Name, ref Value, ref InventoryIni);
        }
    }
}
