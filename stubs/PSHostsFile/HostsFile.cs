// Stand-in for the PSHostsFile library: sets and removes host entries in the system hosts file.
using System;
using System.IO;
using System.Linq;

namespace PSHostsFile
{
    public static class HostsFile
    {
        static string Path => System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.System), "drivers\\etc\\hosts");

        public static void Set(string hostName, string ipAddress, string comment)
        {
            var entry = ipAddress + " " + hostName + (string.IsNullOrEmpty(comment) ? "" : " # " + comment);
            var lines = File.ReadAllLines(Path).ToList();
            var index = lines.FindIndex(line => Maps(line, hostName));
            lines.RemoveAll(line => Maps(line, hostName));
            lines.Insert(index < 0 ? lines.Count : index, entry);
            File.WriteAllLines(Path, lines);
        }

        public static void Remove(string hostName) => File.WriteAllLines(Path, File.ReadAllLines(Path).Where(line => !Maps(line, hostName)));

        static bool Maps(string line, string hostName)
        {
            var fields = line.Split('#')[0].Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            return fields.Skip(1).Any(name => string.Equals(name, hostName.Trim(), StringComparison.OrdinalIgnoreCase));
        }
    }
}
