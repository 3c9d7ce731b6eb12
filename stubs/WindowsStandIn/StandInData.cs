// STAND-IN helper: reads the instance files of the stand-in machine ($WINDOWS_STANDIN).
// A file is a list of blocks; "[Name]" starts a block, "Key=Value" lines fill it, and
// "Key[]=a|b" gives an array. Lines starting with ';' or '#' are comments.
using System;
using System.Collections.Generic;
using System.IO;

namespace WindowsStandIn
{
    public class Block
    {
        public string Name;
        public Dictionary<string, object> Values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        public string Text(string key) => Values.TryGetValue(key, out var v) ? v as string : null;
        public string[] List(string key) => Values.TryGetValue(key, out var v) ? (v as string[] ?? new[] { (string)v }) : new string[0];
    }

    public static class StandInData
    {
        public static List<Block> Read(string fileName)
        {
            var blocks = new List<Block>();
            string path = Path.Combine(Environment.GetEnvironmentVariable("WINDOWS_STANDIN") ?? ".", fileName);
            if (!File.Exists(path))
                return blocks;
            Block current = null;
            foreach (string raw in File.ReadAllLines(path))
            {
                string line = raw.Trim();
                if (line == "" || line.StartsWith(";") || line.StartsWith("#"))
                    continue;
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    current = new Block { Name = line.Substring(1, line.Length - 2).Trim() };
                    blocks.Add(current);
                    continue;
                }
                int eq = line.IndexOf('=');
                if (current == null || eq < 1)
                    continue;
                string key = line.Substring(0, eq).Trim();
                string value = line.Substring(eq + 1).Trim();
                if (key.EndsWith("[]"))
                    current.Values[key.Substring(0, key.Length - 2)] = value == "" ? new string[0] : value.Split('|');
                else
                    current.Values[key] = value;
            }
            return blocks;
        }
    }
}
