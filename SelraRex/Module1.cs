/*
 * Shared state and helpers for an inventory agent: Win32 registry, INI and token interop,
 * configuration lookups, and the SQL Server connection that stores collected records. Settings
 * come from System.Ini in a Schedule folder under the path given as the first command-line
 * argument. The DP URL and X500 name are copied into the product's HKLM key in both registry views
 * and then read back from there. DB_Connect must run first: it opens SQL_Connection and starts a
 * snapshot transaction that the other DB_ methods share. DB_Get_Version and DB_do commit that
 * transaction and open a new one, so later calls find a transaction open.
 */
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.DirectoryServices;
using System.IO;
using System.Linq;
using System.Management;
using System.Net.NetworkInformation;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using System.Security.Cryptography.X509Certificates;
using System.ServiceProcess;
using System.Web;
using System.Windows.Forms;

namespace SelraRex
{
    [StandardModule]
    public static partial class Module1
    {
        /// <summary>
        /// Access masks passed as samDesired through Get_Reg_Handle; KEY_WOW64_32KEY and
        /// KEY_WOW64_64KEY pick the registry view, and KEY_WOW64_RES is both bits together.
        /// </summary>
        private const int KEY_QUERY_VALUE = 1;
        private const int KEY_SET_VALUE = 2;
        private const int KEY_CREATE_SUB_KEY = 4;
        private const int KEY_ENUMERATE_SUB_KEYS = 8;
        private const int KEY_NOTIFY = 0x10;
        private const int KEY_CREATE_LINK = 0x20;
        private const int KEY_WOW64_32KEY = 0x200;
        private const int KEY_WOW64_64KEY = 0x100;
        private const int KEY_WOW64_RES = 0x300;
        private const int KEY_EXECUTE = 0x20019;
        /// <summary>
        /// Win32 status codes and registry value type codes, compared against the results of the
        /// advapi32 calls below.
        /// </summary>
        private const int ERROR_MORE_DATA = 234;
        private const int REG_SZ = 1;
        private const int REG_DWORD = 4;
        private const int REG_EXPAND_SZ = 2;
        private const int REG_BINARY = 3;
        private const int REG_MULTI_SZ = 7;
        /// <summary>
        /// Predefined root keys written as signed 32-bit integers (0x80000000 upward), so they fit
        /// an int and are cast to IntPtr at the call site.
        /// </summary>
        private const int HKEY_LOCAL_MACHINE = -2147483646;
        private const int HKEY_CLASSES_ROOT = -2147483648;
        private const int HKEY_CURRENT_USER = -2147483647;
        private const int HKEY_USERS = -2147483645;
        private const int ERROR_SUCCESS = 0;
        private const int ERROR_NO_MORE_ITEMS = 259;
        private const int ANYSIZE_ARRAY = 1;
        /// <summary>
        /// Token access rights and the enabled attribute used by AdjustToken to open the process
        /// token and switch one privilege on.
        /// </summary>
        private const int TOKEN_QUERY = 0x8;
        private const int TOKEN_ADJUST_PRIVILEGES = 0x20;
        private const int SE_PRIVILEGE_ENABLED = 2;
        /// <summary>
        /// Section and key names looked up in System.Ini; the DP key name doubles as the registry
        /// value name written and read by Get_DP_URL.
        /// </summary>
        public const string Product_Information = "Deploy-Product-Information";
        public const string Product_Information_SQL_DB = "SQL_DB";
        public const string Product_Information_SQL_Instance = "SQL_Instance";
        public const string Product_Information_SQL_Authentication = "SQL_Authentication";
        public const string Product_Information_SQL_UserName = "SQL_UserName";
        public const string Product_Information_SQL_Password = "SQL_Password";
        public const string Product_Information_DP_URL = "SOLMEREN-DP";
        /// <summary>
        /// VBByRefStr passes each string as a writable buffer, so output strings such as lpData or
        /// lpName must be pre-filled to the needed length before the call.
        /// </summary>
        [DllImport("advapi32.dll", CharSet = CharSet.Auto, SetLastError = true, EntryPoint = "RegLoadKey")]
        public static extern int RegLoadKey(IntPtr hKey, [MarshalAs(UnmanagedType.VBByRefStr)] ref string lpSubKey, [MarshalAs(UnmanagedType.VBByRefStr)] ref string lpFile);
        [DllImport("advapi32.dll", CharSet = CharSet.Auto, SetLastError = true, EntryPoint = "RegUnLoadKey")]
        public static extern int RegUnLoadKey(IntPtr hKey, [MarshalAs(UnmanagedType.VBByRefStr)] ref string lpSubKey);
        [DllImport("advapi32.dll", CharSet = CharSet.Auto, SetLastError = true, EntryPoint = "RegOpenKeyEx")]
        public static extern int RegOpenKeyEx(IntPtr hKey, [MarshalAs(UnmanagedType.VBByRefStr)] ref string lpSubKey, int ulOptions, int samDesired, ref int phkResult);
        [DllImport("advapi32.dll", CharSet = CharSet.Auto, SetLastError = true, EntryPoint = "RegCloseKey")]
        public static extern int RegCloseKey(IntPtr handle);
        [DllImport("advapi32.dll", CharSet = CharSet.Auto, SetLastError = true, EntryPoint = "RegQueryValueEx")]
        public static extern int RegQueryValueEx(IntPtr hKey, [MarshalAs(UnmanagedType.VBByRefStr)] ref string lpValueName, int lpReserved, ref int lpType, [MarshalAs(UnmanagedType.VBByRefStr)] ref string lpData, ref int lpcbData);
        [DllImport("advapi32.dll", CharSet = CharSet.Auto, SetLastError = true, EntryPoint = "RegQueryValueEx")]
        public static extern int RegQueryValueExi(IntPtr hKey, [MarshalAs(UnmanagedType.VBByRefStr)] ref string lpValueName, int lpReserved, ref int lpType, ref int lpData, ref int lpcbData);
        [DllImport("advapi32.dll", CharSet = CharSet.Auto, SetLastError = true, EntryPoint = "RegSetValueEx")]
        public static extern int RegSetValueEx(IntPtr hKey, [MarshalAs(UnmanagedType.VBByRefStr)] ref string lpValueName, int Reserved, IntPtr dwType, IntPtr lpData, IntPtr cbData);
        [DllImport("Advapi32", CharSet = CharSet.Auto, SetLastError = true, EntryPoint = "RegEnumKeyEx")]
        public static extern int RegEnumKeyEx(IntPtr hKey, int dwIndex, [MarshalAs(UnmanagedType.VBByRefStr)] ref string lpName, ref int lpcName, IntPtr lpReserved, IntPtr lpClass, IntPtr lpcClass, IntPtr lpftLastWriteTime);
        [DllImport("Advapi32", CharSet = CharSet.Auto, SetLastError = true, EntryPoint = "RegEnumValue")]
        public static extern int RegEnumValue(IntPtr hKey, int dwIndex, [MarshalAs(UnmanagedType.VBByRefStr)] ref string lpValueName, ref int lpcValueName, IntPtr lpReserved, IntPtr lpType, IntPtr lpData, IntPtr lpcbData);
        /// <summary>
        /// The ANSI entry point is bound exactly by name, so strings are converted to the system
        /// code page on the way in and out.
        /// </summary>
        [DllImport("Kernel32", CharSet = CharSet.Ansi, SetLastError = true, ExactSpelling = true, EntryPoint = "GetPrivateProfileStringA")]
        public static extern int GetPrivateProfileString([MarshalAs(UnmanagedType.VBByRefStr)] ref string lpApplicationName, [MarshalAs(UnmanagedType.VBByRefStr)] ref string lpKeyName, [MarshalAs(UnmanagedType.VBByRefStr)] ref string lpDefault, [MarshalAs(UnmanagedType.VBByRefStr)] ref string lpReturnedString, int nSize, [MarshalAs(UnmanagedType.VBByRefStr)] ref string lpFileName);
        [DllImport("Kernel32", CharSet = CharSet.Ansi, SetLastError = true, ExactSpelling = true, EntryPoint = "WritePrivateProfileStringA")]
        private static extern bool WritePrivateProfileString([MarshalAs(UnmanagedType.VBByRefStr)] ref string lpAppName, [MarshalAs(UnmanagedType.VBByRefStr)] ref string lpKeyName, [MarshalAs(UnmanagedType.VBByRefStr)] ref string lpString, [MarshalAs(UnmanagedType.VBByRefStr)] ref string lpFileName);
        /// <summary>
        /// Get_DP_URL declares a local of the same name, so calling it leaves this field unchanged.
        /// </summary>
        public static string DP_URL = "";
        public static string Cloud_DP_Url = "https://deploy-cloud.example/DP";
        public static string Cloud_Enroll_Url = "https://deploy-cloud.example/enroll/CERTREQ.aspx";
        public static bool Online = false;
        /// <summary>
        /// Record arrays collected during a run; Get_Users_Software grows SW_Rec_Array one element
        /// at a time, and DB_SW_do writes it to the database.
        /// </summary>
        private static User_Rec_Type[] User_Rec_Array;
        public static Feature_Rec_Type[] Feature_Rec_Array;
        public static SW_Rec_Type[] SW_Rec_Array;
        private static WU_Structure_Type[] WU_Structure_Array;
        private static string Tenant_ID = "";
        public static System_Rec_Type System_Rec = default(System_Rec_Type);
        /// <summary>
        /// Log file path in the temp folder of the account the process runs under.
        /// </summary>
        private static string LogFile = System.IO.Path.GetTempPath() + "SOLMEREN-Inventory.Log";
        /// <summary>
        /// SQL statements queued for DB_do, which joins them into one batch.
        /// </summary>
        private static StringCollection Sql_Str = new StringCollection();
        private static string Expected_GUID = "";
        public static WebBrowser Temp_WebBrowser = new WebBrowser();
        public static bool Schedule_Inventory_GotAnswer = false;
        public static bool Schedule_Inventory = false;
        public static int Schedule_Inventory_RecurDays = 1;
        public static int Schedule_Inventory_Delay = 10;
        public static string Schedule_Inventory_StartTime = "12:00:00";
        public static TasksAction_Structure_Type[] TaskAction_Rec_Array;
        private static string Str;
        private static string DB_Version;
        private static ManagementObject objWMIService;
        /// <summary>
        /// One connection is shared by every DB_ method; it is opened only by DB_Connect.
        /// </summary>
        private static SqlConnection SQL_Connection = new SqlConnection();
        private static SqlTransaction SQL_Transaction;
        private static SqlDataReader SQL_Datareader;
        private static bool DB_OK = false;
        /// <summary>
        /// Computer name from the environment; it is null when the variable is missing.
        /// </summary>
        private static string SystemName = Environment.GetEnvironmentVariable("Computername");
        private static string SystemDrive = Environment.GetEnvironmentVariable("SystemDrive");
        private static string DNSComputerName = "";
        private static string X500Name = "";
        private static bool SQL_OK;
        private static X509Certificate2 The_Client_Certificate_DP;
        private static X509Certificate2 The_Client_Certificate_Cloud;
        [DllImport("imagehlp.dll", CharSet = CharSet.Ansi, SetLastError = true, ExactSpelling = true)]
        public static extern long MakeSureDirectoryPathExists([MarshalAs(UnmanagedType.VBByRefStr)] ref string lpPath);

        /// <summary>
        /// Removes " (x86)" so a 32-bit process on 64-bit Windows gets the native folder, e.g.
        /// "C:\Program Files (x86)" becomes "C:\Program Files". A missing ProgramFiles variable
        /// makes Replace throw.
        /// </summary>
        public static string Get_Native_ProgramFiles()
        {
            return Environment.GetEnvironmentVariable("ProgramFiles").Replace(" (x86)", "");
        }

        /// <summary>
        /// Returns true at once when the file or folder already exists. Otherwise it creates the
        /// parent folders and writes a section header line followed by an empty line, because
        /// strarray[1] is null. A failure is logged and gives false.
        /// </summary>
        public static bool Ensure_Ini_File_Exist(string The_File, string Section)
        {
            string[] strarray = new string[2];
            strarray[0] = "[" + Section + "]";
            bool fileExists = FileOrDirExists(The_File);
            bool Ensure_Ini_File_Exist;
            if (fileExists)
            {
                Ensure_Ini_File_Exist = true;
            }
            else
            {
                try
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(The_File));
                    File.Create(The_File).Close();
                    File.WriteAllLines(The_File, strarray);
                    Ensure_Ini_File_Exist = true;
                }
                catch (Exception ex)
                {
                    Log("Error creating file: \"" + The_File + "\" " + ex.Message);
                    Ensure_Ini_File_Exist = false;
                    // Resets the Visual Basic Err state set by the caught exception, so later Err
                    // checks do not see this error.
                    ProjectData.ClearProjectError();
                }
            }

            return Ensure_Ini_File_Exist;
        }

        /// <summary>
        /// Index 1 is the first real argument, because index 0 is the program path. Without an
        /// argument this throws IndexOutOfRangeException.
        /// </summary>
        public static string Get_System_Ini()
        {
            return Environment.GetCommandLineArgs()[1] + @"\Schedule" + @"\System.Ini";
        }

        [DllImport("advapi32.dll", CharSet = CharSet.Auto, SetLastError = true, EntryPoint = "LookupPrivilegeValue")]
        public static extern bool LookupPrivilegeValue([MarshalAs(UnmanagedType.VBByRefStr)] ref string lpSystemName, [MarshalAs(UnmanagedType.VBByRefStr)] ref string lpName, ref LUID lpLuid);

        [DllImport("advapi32.dll", CharSet = CharSet.Auto, SetLastError = true, EntryPoint = "OpenProcessToken")]
        public static extern bool OpenProcessToken(IntPtr ProcessHandle, int DesiredAccess, ref IntPtr TokenHandle);

        [DllImport("advapi32.dll", CharSet = CharSet.Auto, SetLastError = true, EntryPoint = "AdjustTokenPrivileges")]
        public static extern bool AdjustTokenPrivileges(IntPtr TokenHandle, bool DisableAllPrivileges, ref TOKEN_PRIVILEGES NewState, int BufferLength, ref TOKEN_PRIVILEGES PreviousState, ref IntPtr ReturnLength);

        [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true, EntryPoint = "CloseHandle")]
        public static extern bool CloseHandle(IntPtr hObject);

        /// <summary>
        /// Reads one INI value and returns "" when the file is not found. GetPrivateProfileString
        /// returns nSize-1 when it truncates, so the buffer grows by 4096 until the result is
        /// shorter. For a 5000-character value: len 4096 gives res 4095, so it retries; len 8192
        /// gives res 5000 and returns 5000 characters. A missing key returns sDefValue, because the
        /// API copies the default.
        /// </summary>
        public static string Get_Ini(string sSection, string sKeyName, string sDefValue, string sInifile)
        {
            string Get_Ini;
            if (!FileExistsHelper.FileExists(sInifile, 2000))
                Get_Ini = "";
            else
            {
                int len = 0;
                string result_Str;
                int res;
                do
                {
                    // checked makes an absurdly long value throw OverflowException instead of
                    // wrapping to a negative size.
                    len = checked(len + 4096);
                    result_Str = Strings.Space(len);
                    len = Strings.Len(result_Str);
                    res = GetPrivateProfileString(ref sSection, ref sKeyName, ref sDefValue, ref result_Str, len, ref sInifile);
                }
                while (!(checked(len - 1) > res | res == 0));
                if (res > 0)
                    Get_Ini = Strings.Left(result_Str, res);
                else
                    Get_Ini = "";
            }

            return Get_Ini;
        }

        /// <summary>
        /// Returns the host's DNS domain suffix, or the literal "WorkGroup" when the machine has
        /// none.
        /// </summary>
        public static string Get_ADDomainName()
        {
            string Result = "";
            Result = IPGlobalProperties.GetIPGlobalProperties().DomainName;
            if (string.IsNullOrEmpty(Result))
            {
                Result = "WorkGroup";
            }

            return Result;
        }

        /// <summary>
        /// The name is read from the Tcpip Domain value, not from Active Directory; an empty value
        /// leaves a trailing dot, e.g. "PC01.".
        /// </summary>
        public static string Get_DNSComputerName()
        {
            long hReg = Get_Reg_Handle(HKEY_LOCAL_MACHINE, @"SYSTEM\CurrentControlSet\Services\Tcpip\Parameters", KEY_EXECUTE, false);
            return SystemName + "." + Get_Reg_Val(hReg, "Domain");
        }

        /// <summary>
        /// A non-empty INI value is written to both the 32-bit and 64-bit views of the product key.
        /// The value is then always read back from the default view. So an empty or missing INI
        /// entry returns whatever an earlier run stored.
        /// </summary>
        public static string Get_DP_URL()
        {
            string DP_URL = "";
            DP_URL = Get_Ini(Product_Information, Product_Information_DP_URL, "", Get_System_Ini());
            if (DP_URL != "")
            {
                long hReg;
                hReg = Get_Reg_Handle(HKEY_LOCAL_MACHINE, @"SOFTWARE\" + "SOLMEREN-Deploy", KEY_SET_VALUE, Force64: false);
                Set_Reg_Val(hReg, REG_SZ, Product_Information_DP_URL, DP_URL);
                hReg = Get_Reg_Handle(HKEY_LOCAL_MACHINE, @"SOFTWARE\" + "SOLMEREN-Deploy", KEY_SET_VALUE, Force64: true);
                Set_Reg_Val(hReg, REG_SZ, Product_Information_DP_URL, DP_URL);
            }

            long hReg_rtnval = Get_Reg_Handle(HKEY_LOCAL_MACHINE, @"SOFTWARE\" + "SOLMEREN-Deploy", KEY_EXECUTE, false);
            DP_URL = Get_Reg_Val(hReg_rtnval, Module1.Product_Information_DP_URL);
            return DP_URL;
        }

        /// <summary>
        /// Tries three sources in order. First, LDAP rootDSE, whose result is cached in the
        /// registry. Second, that cached value. Third, a name built from the DNS domain. For
        /// machine PC01 in corp.example.com the fallback is "CN=PC01,DC=corp,DC=example,DC=com";
        /// with no domain it is "CN=PC01,DC=WorkGroup".
        /// </summary>
        public static string Get_X500Name()
        {
            string X500Name = "";
            try
            {
                object rootDSE;
                rootDSE = RuntimeHelpers.GetObjectValue(Interaction.GetObject("LDAP://rootDSE"));
                // Late-bound concatenation: defaultNamingContext is fetched through the COM
                // object, and Operators.AddObject joins it to the CN prefix.
                X500Name = Conversions.ToString(Operators.AddObject("CN=" + Environment.MachineName + ",", NewLateBinding.LateGet(rootDSE, null, "Get", new object[] { "defaultNamingContext" }, null, null, null)));
                if (X500Name != "")
                {
                    long hReg_rtnval = Get_Reg_Handle(HKEY_LOCAL_MACHINE, @"SOFTWARE\" + "SOLMEREN-Deploy", KEY_SET_VALUE, false);
                    Set_Reg_Val(hReg_rtnval, REG_SZ, "X500Name", X500Name);
                    hReg_rtnval = Get_Reg_Handle(HKEY_LOCAL_MACHINE, @"SOFTWARE\" + "SOLMEREN-Deploy", KEY_SET_VALUE, true);
                    Set_Reg_Val(hReg_rtnval, REG_SZ, "X500Name", X500Name);
                }
            }
            catch (Exception ex)
            {
                ProjectData.ClearProjectError();
            }

            // Reached when the LDAP lookup threw (for example off-domain) or returned nothing.
            if (string.IsNullOrEmpty(X500Name))
            {
                long hReg_rtnval = Get_Reg_Handle(HKEY_LOCAL_MACHINE, @"SOFTWARE\" + "SOLMEREN-Deploy", KEY_EXECUTE, false);
                X500Name = Get_Reg_Val(hReg_rtnval, "X500Name");
            }

            if (string.IsNullOrEmpty(X500Name))
            {
                var domains = Get_ADDomainName().Split('.');
                X500Name = "CN=" + Environment.MachineName;
                foreach (string domain in domains)
                    X500Name = X500Name + ",DC=" + domain;
            }

            return X500Name;
        }

        /// <summary>
        /// The ProgramFiles(x86) variable exists only on 64-bit Windows, and it is seen by both
        /// 32-bit and 64-bit processes there.
        /// </summary>
        public static bool IsWindows64()
        {
            return !string.IsNullOrEmpty(System.Environment.GetEnvironmentVariable("ProgramFiles(x86)"));
        }

        /// <summary>
        /// Enables one named privilege on the current process token. A failed name lookup throws
        /// Win32Exception to the caller. Failures to open or adjust the token are swallowed and
        /// give false.
        /// </summary>
        public static bool AdjustToken(string PrivName)
        {
            bool AdjustToken = true;
            int Last_DLL_Error = 0;
            // An empty name means the local system, as null does; Mono cannot pass a null VBByRefStr.
            string lpSystemName = "";
            LUID PrivilegeLuid = new LUID();
            string xprivName = PrivName;
            if (!LookupPrivilegeValue(ref lpSystemName, ref xprivName, ref PrivilegeLuid))
            {
                Last_DLL_Error = Marshal.GetLastWin32Error();
                throw new Win32Exception(Last_DLL_Error, "LookupPrivilegeValue failed with error " + Last_DLL_Error + ".");
            }

            // If OpenProcessToken fails, hToken stays IntPtr.Zero; the adjust call below then
            // fails too, and the result stays false.
            IntPtr hToken = IntPtr.Zero;
            IntPtr hProc;
            TOKEN_PRIVILEGES NewPrivileges, OldPrivileges;
            try
            {
                hProc = Process.GetCurrentProcess().Handle;
                if (!OpenProcessToken(hProc, TOKEN_QUERY | TOKEN_ADJUST_PRIVILEGES, ref hToken))
                {
                    Last_DLL_Error = Marshal.GetLastWin32Error();
                    throw new Win32Exception(Last_DLL_Error, "OpenProcessToken failed with error " + Last_DLL_Error + ".");
                }
            }
            catch (Exception ex)
            {
                AdjustToken = false;
                ProjectData.ClearProjectError();
            }

            try
            {
                LUID_AND_ATTRIBUTES la1 = new LUID_AND_ATTRIBUTES();
                la1.Luid = PrivilegeLuid;
                la1.Attributes = SE_PRIVILEGE_ENABLED;
                NewPrivileges = new TOKEN_PRIVILEGES();
                NewPrivileges.PrivilegeCount = 1;
                NewPrivileges.Privileges = new LUID_AND_ATTRIBUTES[] { la1 };
                OldPrivileges = new TOKEN_PRIVILEGES();
                // OldPrivileges receives the previous state; its marshaled size is passed as
                // BufferLength, so the array must be allocated before the call.
                OldPrivileges.Privileges = new LUID_AND_ATTRIBUTES[NewPrivileges.PrivilegeCount + 1];
                IntPtr Dummy = IntPtr.Zero;
                if (!AdjustTokenPrivileges(hToken, false, ref NewPrivileges, Marshal.SizeOf(OldPrivileges), ref OldPrivileges, ref Dummy))
                {
                    Last_DLL_Error = Marshal.GetLastWin32Error();
                    throw new Win32Exception(Last_DLL_Error, "AdjustTokenPrivileges failed with error " + Last_DLL_Error + ".");
                }
            }
            catch (Exception ex)
            {
                AdjustToken = false;
                ProjectData.ClearProjectError();
            }

            try
            {
                // Runs on every path, including when hToken is still IntPtr.Zero.
                CloseHandle(hToken);
            }
            catch (Exception ex)
            {
                ProjectData.ClearProjectError();
            }

            return AdjustToken;
        }

        /// <summary>
        /// Builds the SqlClient connection string from System.Ini. A decrypted password of "0"
        /// yields "", which DB_Connect treats as no database. Any authentication value other than
        /// "SQL" selects integrated security, under which SqlClient ignores the User ID and
        /// Password given.
        /// </summary>
        public static string Get_SQL_ConnectionString()
        {
            // These starting values are overwritten by the INI reads below; when a key is absent,
            // the default passed to Get_Ini applies instead, e.g. "localhost" for the instance.
            string SQL_DB_Instance_Name = "SOLMEREN-SQL\\PRODUCTION";
            string SQL_DB_Server_Name = "SOLMEREN-Deploy";
            string SQL_Authentication = "SQL";
            string SQL_User_Name = "SOLMEREN-Deploy";
            string SQL_Password;
            string SQL_ADOString;
            SQL_DB_Instance_Name = Get_Ini(Product_Information, Product_Information_SQL_Instance, "localhost", Get_System_Ini());
            SQL_DB_Server_Name = Get_Ini(Product_Information, Product_Information_SQL_DB, "SOLMEREN-Deploy", Get_System_Ini());
            SQL_Authentication = Get_Ini(Product_Information, Product_Information_SQL_Authentication, "SQL", Get_System_Ini());
            SQL_User_Name = Get_Ini(Product_Information, Product_Information_SQL_UserName, "SOLMEREN-Deploy", Get_System_Ini());
            // The stored password is decrypted with Crypto.Cipher.DecryptTripleDES before it goes
            // into the string.
            SQL_Password = Crypto.Cipher.DecryptTripleDES(Get_Ini(Product_Information, Product_Information_SQL_Password, "SOLMEREN-Deploy", Get_System_Ini()), "<TRIPLE_DES_KEY>");
            if (SQL_Password == "0")
                SQL_ADOString = "";
            else if (SQL_Authentication == "SQL")
                SQL_ADOString = "server=" + SQL_DB_Instance_Name + ";integrated security=no;User ID=" + SQL_User_Name + ";Password=" + SQL_Password + ";database=" + SQL_DB_Server_Name;
            else
                SQL_ADOString = "server=" + SQL_DB_Instance_Name + ";integrated security=yes;User ID=" + SQL_User_Name + ";Password=" + SQL_Password + ";database=" + SQL_DB_Server_Name;
            return SQL_ADOString;
        }

        /// <summary>
        /// Returns a record with every string empty, every ID zero and both flags '0';
        /// Get_Users_Software presets the flags to '\0' instead.
        /// </summary>
        public static SW_Rec_Type Empty_Software_Rec()
        {
            SW_Rec_Type SW_Rec = new SW_Rec_Type();
            SW_Rec.Profile = "";
            SW_Rec.Manufacturers_ID = 0;
            SW_Rec.Software_ID = 0;
            SW_Rec.Systems_Software_ID = 0;
            SW_Rec.ParentName = "";
            SW_Rec.ProductCode = "";
            SW_Rec.Publisher = "";
            SW_Rec.DisplayName = "";
            SW_Rec.DisplayVersion = "";
            SW_Rec.InstallDate = "";
            SW_Rec.InstallLocation = "";
            SW_Rec.InstallSource = "";
            SW_Rec.LocalInstallSource = "";
            SW_Rec.UninstallString = "";
            SW_Rec.IsUpdate = '0';
            SW_Rec.IsSystemComponent = '0';
            return SW_Rec;
        }

        /// <summary>
        /// Returns false without touching the connection when Online is false or the connection
        /// string is empty. On success the connection is open, a snapshot transaction is active and
        /// DB_OK is set. Snapshot isolation needs the database to allow it; otherwise statements in
        /// the transaction fail.
        /// </summary>
        public static bool DB_Connect()
        {
            bool DB_Connect;
            if (!Online)
                DB_Connect = false;
            else
            {
                DB_Connect = true;
                try
                {
                    Log("Get connection string");
                    SQL_Connection.ConnectionString = Get_SQL_ConnectionString();
                    if (SQL_Connection.ConnectionString == "")
                    {
                        DB_Connect = false;
                        return DB_Connect;
                    }

                    Log("Open DB");
                    SQL_Connection.Open();
                    Log("Begin Transaction");
                    SQL_Transaction = SQL_Connection.BeginTransaction(IsolationLevel.Snapshot);
                    DB_OK = true;
                }
                catch (Exception ex)
                {
                    Log(ex.Message);
                    DB_Connect = false;
                    ProjectData.ClearProjectError();
                }
            }

            return DB_Connect;
        }

        /// <summary>
        /// Needs DB_Connect first, because the command joins SQL_Transaction. When rows repeat the
        /// last one wins, and any error gives "".
        /// </summary>
        public static string DB_Get_AD_Description(string SystemName)
        {
            SqlCommand SQLcmd = SQL_Connection.CreateCommand();
            string AD_Description = "";
            try
            {
                SQLcmd.Transaction = SQL_Transaction;
                SQLcmd.CommandText = "SELECT AD_Description FROM [Systems] WHERE SystemName=@SystemName";
                // A null name is sent as "", because AddWithValue with null leaves the parameter
                // without a value and the query fails.
                SQLcmd.Parameters.AddWithValue("@SystemName", SystemName ?? "");
                SqlDataReader Datareader = SQLcmd.ExecuteReader();
                while (Datareader.Read())
                    AD_Description = Conversions.ToString(Datareader[0]);
                Datareader.Close();
            }
            catch (Exception ex)
            {
                AD_Description = "";
                ProjectData.ClearProjectError();
            }

            return AD_Description;
        }

        /// <summary>
        /// Returns the last DBVersion row, or "-1" when the table is empty or the query fails. Only
        /// on success is the transaction committed and a new snapshot transaction started; the
        /// error path returns before that.
        /// </summary>
        public static string DB_Get_Version()
        {
            string DB_Get_Version;
            try
            {
                DB_Get_Version = "-1";
                SqlCommand SQLcmd = SQL_Connection.CreateCommand();
                SQLcmd.Transaction = SQL_Transaction;
                SQLcmd.CommandText = "Select DBVersion FROM Metadata";
                SQL_Datareader = SQLcmd.ExecuteReader();
                while (SQL_Datareader.Read())
                {
                    DB_Get_Version = Conversions.ToString(SQL_Datareader[0]);
                }

                SQL_Datareader.Close();
            }
            catch (Exception ex)
            {
                Log("DB_Get_Version: " + ex.Message);
                DB_Get_Version = "-1";
                ProjectData.ClearProjectError();
                return DB_Get_Version;
            }

            SQL_Transaction.Commit();
            SQL_Transaction = SQL_Connection.BeginTransaction(IsolationLevel.Snapshot);
            return DB_Get_Version;
        }

        /// <summary>
        /// The first pass assigns Software_ID to each array element before the second pass routes
        /// each record by IsUpdate. The flag is never set false here, so failures show up only as
        /// exceptions.
        /// </summary>
        public static bool DB_SW_do()
        {
            bool DB_SW_do = true;
            int hi1 = checked(SW_Rec_Array.Length - 1);
            for (int idx = 0; idx <= hi1; idx = checked(idx + 1))
            {
                // Writes through the array index, so the ID stays on the stored element and the
                // second loop sees it.
                SW_Rec_Array[idx].Software_ID = DB_Do_Software(SW_Rec_Array[idx]);
            }

            foreach (var swRec in SW_Rec_Array)
            {
                // The char flag converts to a one-character string; '0' and '\0' both go to
                // DB_Do_Systems_Software.
                if (Conversions.ToString(swRec.IsUpdate) != "1")
                {
                    DB_Do_Systems_Software(swRec, System_Rec.Systems_ID);
                }
                else
                {
                    DB_Do_Systems_Software_Updates(swRec, System_Rec.Systems_ID);
                }
            }

            return DB_SW_do;
        }

        /// <summary>
        /// Joins every queued statement with a leading separator: "a" and "b" become ";a;b". That
        /// batch runs with the Sql_Parameters collection in one command, and each first column
        /// returned is logged. Sql_Str is not cleared here. An empty queue leaves CommandText null,
        /// and that error is caught and logged.
        /// </summary>
        public static bool DB_do()
        {
            string Str = null;
            bool DB_do = true;
            StringEnumerator sqlEnum = Sql_Str.GetEnumerator();
            while (sqlEnum.MoveNext())
            {
                Str = Str + ";" + sqlEnum.Current;
            }

            try
            {
                SqlCommand SQLcmd = SQL_Connection.CreateCommand();
                SQLcmd.Transaction = SQL_Transaction;
                SQLcmd.CommandText = Str;
                SQLcmd.Parameters.AddRange(Sql_Parameters.ToArray());
                SQL_Datareader = SQLcmd.ExecuteReader();
                while (SQL_Datareader.Read())
                    Log(Conversions.ToString(SQL_Datareader[0]));
                SQL_Datareader.Close();
            }
            catch (Exception ex)
            {
                // Duplicate-key errors on the Manufacturers table are matched by message text and
                // left out of the log; all other errors are logged with the full batch.
                if (!ex.Message.Contains("Cannot insert duplicate key row in object 'dbo.Manufacturers'"))
                {
                    Log("- - - - -");
                    Log("SQL : " + Str);
                    Log("SQL Error: " + ex.Message);
                }

                ProjectData.ClearProjectError();
            }

            // Commit and a fresh snapshot transaction follow whether the batch succeeded or
            // failed.
            SQL_Transaction.Commit();
            SQL_Transaction = SQL_Connection.BeginTransaction(IsolationLevel.Snapshot);
            return DB_do;
        }
    }
}
