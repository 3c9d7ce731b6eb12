using System;
using System.IO;
using System.Threading.Tasks;
using Microsoft.VisualBasic.CompilerServices;

namespace SelraRex
{
    public static partial class Module1
    {
        public static bool FileOrDirExists(string The_Path)
        {
            return File.Exists(The_Path) | Directory.Exists(The_Path);
        }

        public static string Outfile_SWDir()
        {
            return Path.GetTempPath() + @"SOLMEREN-Deploy\Status\" + SystemName + @"\Inventory\SoftWare";
        }

        public static string Outfile_HWDir()
        {
            return Path.GetTempPath() + @"SOLMEREN-Deploy\Status\" + SystemName + @"\Inventory\HardWare";
        }

        /// <summary>
        /// Writes (or appends) the text to the file, making its folder first; errors are logged.
        /// </summary>
        public static void DisplayOutput(string The_File, string Contents, bool Append)
        {
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(The_File));
                if (Append)
                    File.AppendAllText(The_File, Contents);
                else
                    File.WriteAllText(The_File, Contents);
            }
            catch (Exception ex)
            {
                ProjectData.SetProjectError(ex);
                Log("Error writing file: \"" + The_File + "\" " + ex.Message);
                ProjectData.ClearProjectError();
            }
        }
    }

    /// <summary>
    /// An existence check that gives up after the time, so an unreachable share reads as absent.
    /// </summary>
    public static class FileExistsHelper
    {
        public static bool FileExists(string The_File, int Milliseconds)
        {
            Task<bool> check = Task.Run(() => File.Exists(The_File));
            return check.Wait(Milliseconds) && check.Result;
        }
    }
}
