/*
 * Checks one start-up pass of SelraRex on a simulated machine. The share's ini gives the SQL
 * instance and the deploy point URL. Both are logged, and the URL is written under the 64-bit key
 * and the Wow6432Node key. A listed scheduled task is deleted.
 */
using System.IO;
using Xunit;

namespace SelraRex.Tests
{
    public class StartupTests
    {
        [Fact]
        public void Start_up_reads_the_share_keeps_the_DP_URL_and_deletes_the_task_then_logs_the_missing_one()
        {
            var m = new Machine(@"[HKEY_LOCAL_MACHINE\SOFTWARE\SOLMEREN-Deploy]
[HKEY_LOCAL_MACHINE\SOFTWARE\Wow6432Node\SOLMEREN-Deploy]
", "[Deploy-Product-Information]\r\nSOLMEREN-DP=http://127.0.0.1:9\r\nSQL_Instance=127.0.0.1,14330\r\n");
            // The start-up pass deletes this scheduled task, so its file must be gone afterwards.
            File.WriteAllText(m.File_In("tasks/SOLMEREN-Inventory #1.task"), "Name=SOLMEREN-Inventory #1\r\n");

            Assert.Equal(0, m.Run("SelraRex", m.Share, "/USERAFFINITY"));
            Assert.Contains("Scheduled Task Deleted: SOLMEREN-Inventory #1", m.Log);
            Assert.False(File.Exists(m.File_In("tasks/SOLMEREN-Inventory #1.task")));
            Assert.EndsWith("Finish\r\n", m.Log);
            Assert.Contains("Sql Instance = 127.0.0.1,14330", m.Log);
            Assert.Contains("DP URL       = http://127.0.0.1:9", m.Log);
            string registry = File.ReadAllText(m.File_In("registry.reg"));
            Assert.Contains("[HKEY_LOCAL_MACHINE\\SOFTWARE\\SOLMEREN-Deploy]\r\n\"SOLMEREN-DP\"=\"http://127.0.0.1:9\"", registry);
            Assert.Contains("[HKEY_LOCAL_MACHINE\\SOFTWARE\\Wow6432Node\\SOLMEREN-Deploy]\r\n\"SOLMEREN-DP\"=\"http://127.0.0.1:9\"", registry);

            // A second pass finds the task already deleted. It logs a deletion error for it and
            // still exits with 0.
            Assert.Equal(0, m.Run("SelraRex", m.Share, "/USERAFFINITY"));
            Assert.Contains("Scheduled Task ERROR Deleting: SOLMEREN-Inventory #1", m.Log);
        }
    }
}
