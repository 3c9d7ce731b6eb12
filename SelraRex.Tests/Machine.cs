/*
 * Test harness for one machine. Each Machine gets a temporary root holding a machine folder and a
 * deploy share: the machine folder has the registry file, the WMI and task data and the program's
 * log. Run starts a program on the machine through stubs/start.sh, passing the folder, the
 * computer name and the bitness as environment variables. Results are read from the shared server
 * folder: posted JSON for each computer and tenant, and a SQLite file for each computer that Query
 * reads with Python. ComputerName is random and names every per-machine file, so tests don't read
 * each other's data.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SelraRex.Tests
{
    /// <summary>
    /// A stand-in machine of its own (registry, WMI, tasks) and a deploy share, and the programs
    /// started on it by the README's start command.
    /// </summary>
    public class Machine
    {
        /// <summary>
        /// Top is the first folder, going up from the test assembly's folder, that holds
        /// stubs/start.sh.
        /// </summary>
        public static readonly string Top = FindTop();
        /// <summary>
        /// A new root for each instance keeps every test's machine and share apart.
        /// </summary>
        public readonly string Root = Path.Combine(Path.GetTempPath(), "standin-test-" + Guid.NewGuid().ToString("N"));
        public string Dir => Path.Combine(Root, "m");
        public string Share => Path.Combine(Root, "share");
        /// <summary>
        /// The whole log file of the latest run. The asserts made after a second run expect none of
        /// the first run's lines in it.
        /// </summary>
        public string Log => File.ReadAllText(Path.Combine(Dir, "Temp", "SOLMEREN-Inventory.Log"));
        /// <summary>
        /// "PC" followed by eight upper-case hex digits. The name keys the database, the posted
        /// JSON folders and the status folder.
        /// </summary>
        public string ComputerName = "PC" + Guid.NewGuid().ToString("N").Substring(0, 8).ToUpper();
        public static readonly string Servers = Environment.GetEnvironmentVariable("STANDIN_SERVERS") ?? "/tmp/standin-servers";
        /// <summary>
        /// Creates the deploy product's key in both the native view and the Wow6432Node view.
        /// </summary>
        public const string DP_Registry = "[HKEY_LOCAL_MACHINE\\SOFTWARE\\SOLMEREN-Deploy]\r\n[HKEY_LOCAL_MACHINE\\SOFTWARE\\Wow6432Node\\SOLMEREN-Deploy]\r\n";
        public const string DP_Ini = "[Deploy-Product-Information]\r\nSOLMEREN-DP=http://127.0.0.1\r\n";

        /// <summary>
        /// Creates the Schedule folder with its System.Ini and the tasks folder, and writes the
        /// .reg header before the given keys. Without arguments the registry is empty and
        /// System.Ini names no deploy point.
        /// </summary>
        public Machine(string registry = "", string systemIni = "[Deploy-Product-Information]\r\n")
        {
            Directory.CreateDirectory(Path.Combine(Share, "Schedule"));
            Directory.CreateDirectory(Path.Combine(Dir, "tasks"));
            File.WriteAllText(Path.Combine(Share, "Schedule", "System.Ini"), systemIni);
            File.WriteAllText(Path.Combine(Dir, "registry.reg"), "Windows Registry Editor Version 5.00\r\n\r\n" + registry);
        }

        public string File_In(string relative) => Path.Combine(Dir, relative);

        /// <summary>System.Ini naming the deploy point and a database of this machine's own on the SQL Server stand-in.</summary>
        public string DB_Ini(string password = "Standin-Pa55")
        {
            // The password is encrypted with triple DES in ECB mode, keyed by the MD5 of the ASCII
            // key text, and stored as Base64. RulesTests checks this same scheme against
            // Crypto.Cipher.DecryptTripleDES.
            using (var des = new System.Security.Cryptography.TripleDESCryptoServiceProvider { Mode = System.Security.Cryptography.CipherMode.ECB })
            {
                des.Key = System.Security.Cryptography.MD5.Create().ComputeHash(System.Text.Encoding.ASCII.GetBytes("<TRIPLE_DES_KEY>"));
                byte[] plain = System.Text.Encoding.ASCII.GetBytes(password);
                string stored = Convert.ToBase64String(des.CreateEncryptor().TransformFinalBlock(plain, 0, plain.Length));
                // SQL_DB is "Inv" plus the computer name, the same name that Query opens as a
                // .sqlite file.
                return DP_Ini + "SQL_Instance=127.0.0.1,14330\r\nSQL_DB=Inv" + ComputerName + "\r\nSQL_Authentication=SQL\r\nSQL_UserName=SOLMEREN-Deploy\r\nSQL_Password=" + stored + "\r\n";
            }
        }

        /// <summary>Rows of this machine's database, "|"-joined, one a line (read with Python's sqlite3).</summary>
        public string Query(string sql)
        {
            string db = Path.Combine(Servers, "sql", "Inv" + ComputerName + ".sqlite");
            // Python prints each row joined by "|", with None as empty, and commits so that
            // updates and deletes persist. No rows gives an empty string, and one row holding a
            // single NULL gives a bare newline.
            var start = new ProcessStartInfo("/usr/bin/python3", "-c \"import sqlite3,sys; c=sqlite3.connect(sys.argv[1]); rows=c.execute(sys.argv[2]).fetchall(); c.commit(); [print('|'.join('' if v is None else str(v) for v in r)) for r in rows]\" \"" + db + "\" \"" + sql + "\"")
            { UseShellExecute = false, RedirectStandardOutput = true };
            using (var p = Process.Start(start))
                return p.StandardOutput.ReadToEnd();
        }
        public string Status_Dir => File_In("Temp/SOLMEREN-Deploy/Status/" + ComputerName);
        /// <summary>
        /// Page names are lowered, so INV_SW is read from inv_sw.json.
        /// </summary>
        public string DP_Posted(string page) => File.ReadAllText(Path.Combine(Servers, "dp", ComputerName, page.ToLower() + ".json"));
        public string Cloud_Posted(string tenant, string page) => File.ReadAllText(Path.Combine(Servers, "cloud", tenant, ComputerName, page.ToLower() + ".json"));

        /// <summary>A tenant the cloud stand-in knows, new for each test.</summary>
        public static string New_Tenant()
        {
            // The GUID is upper-cased, and creating its folder is what makes the tenant known to
            // the cloud side.
            string tenant = Guid.NewGuid().ToString().ToUpper();
            Directory.CreateDirectory(Path.Combine(Servers, "cloud", tenant));
            return tenant;
        }

        public int Run(string program, params string[] args)
        {
            var start = new ProcessStartInfo("bash") { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
            // Each argument is wrapped in double quotes so values with spaces stay single
            // arguments.
            start.Arguments = "\"" + Path.Combine(Top, "stubs", "start.sh") + "\" " + program;
            foreach (string a in args)
                start.Arguments += " \"" + a + "\"";
            start.EnvironmentVariables["WINDOWS_STANDIN"] = Dir;
            start.EnvironmentVariables["Computername"] = ComputerName;
            start.EnvironmentVariables["STANDIN_WINDOWS_BITS"] = Bits;
            using (var p = Process.Start(start))
            {
                // Standard output and error are joined in Output and printed when the exit code is
                // non-zero.
                Output = p.StandardOutput.ReadToEnd() + p.StandardError.ReadToEnd();
                p.WaitForExit();
                if (p.ExitCode != 0)
                    Console.WriteLine(Output);
                return p.ExitCode;
            }
        }

        public string Output;
        /// <summary>
        /// Passed to the program as STANDIN_WINDOWS_BITS. SoftwareTests sets it to "32" for one
        /// case.
        /// </summary>
        public string Bits = "64";

        static string FindTop()
        {
            string dir = Path.GetDirectoryName(typeof(Machine).Assembly.Location);
            while (!File.Exists(Path.Combine(dir, "stubs", "start.sh")))
                dir = Path.GetDirectoryName(dir);
            return dir;
        }
    }
}
