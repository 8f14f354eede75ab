using System;
using System.IO;

namespace Alvedor.bnNETServiceBasics.IniReader
{
    /// <summary>
    /// Reads INI files the way the Windows profile call does, in managed code: a missing file,
    /// section or key gives the default (an empty string where the default is null); section and
    /// key match without regard to case.
    /// </summary>
    public class NativeMethods
    {
        public string GetIniValue(string section, string key, string defaultValue, string file)
        {
            var result = defaultValue ?? string.Empty;
            if (!File.Exists(file)) return result;

            var inSection = false;
            foreach (var rawLine in File.ReadAllLines(file))
            {
                var line = rawLine.Trim();
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    inSection = string.Equals(line.Substring(1, line.Length - 2).Trim(), section, StringComparison.OrdinalIgnoreCase);
                    continue;
                }

                var separator = line.IndexOf('=');
                if (inSection && separator > 0 && string.Equals(line.Substring(0, separator).Trim(), key, StringComparison.OrdinalIgnoreCase))
                    return line.Substring(separator + 1).Trim();
            }

            return result;
        }
    }
}
