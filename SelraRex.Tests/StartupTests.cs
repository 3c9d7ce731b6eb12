using System.IO;
using Xunit;

namespace SelraRex.Tests
{
    public class StartupTests
    {
        [Fact]
        public void Scheduled_task_upkeep_deletes_the_task_then_logs_the_missing_one()
        {
            var m = new Machine();
            File.WriteAllText(m.File_In("tasks/SOLMEREN-Inventory #1.task"), "Name=SOLMEREN-Inventory #1\r\n");

            Assert.Equal(0, m.Run("SelraRex", m.Share, "/USERAFFINITY"));
            Assert.Contains("Scheduled Task Deleted: SOLMEREN-Inventory #1", m.Log);
            Assert.False(File.Exists(m.File_In("tasks/SOLMEREN-Inventory #1.task")));
            Assert.EndsWith("Finish\r\n", m.Log);

            Assert.Equal(0, m.Run("SelraRex", m.Share, "/USERAFFINITY"));
            Assert.Contains("Scheduled Task ERROR Deleting: SOLMEREN-Inventory #1", m.Log);
        }
    }
}
