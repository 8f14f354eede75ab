// Part of the stand-ins for the ERP suite's libraries: reads a value of the stand-in
// installation's INI files (missing file, section or key give null).
using System;
using System.IO;

namespace StandIn
{
    internal static class IniFile
    {
        public static string Read(string file, string section, string key)
        {
            if (!File.Exists(file)) return null;

            var inSection = false;
            foreach (var rawLine in File.ReadAllLines(file))
            {
                var line = rawLine.Trim();
                if (line.StartsWith("["))
                {
                    inSection = string.Equals(line.Trim('[', ']'), section, StringComparison.OrdinalIgnoreCase);
                    continue;
                }

                var separator = line.IndexOf('=');
                if (inSection && separator > 0 && string.Equals(line.Substring(0, separator).Trim(), key, StringComparison.OrdinalIgnoreCase))
                    return line.Substring(separator + 1).Trim();
            }

            return null;
        }
    }
}
