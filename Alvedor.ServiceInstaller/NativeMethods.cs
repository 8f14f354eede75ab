namespace Alvedor.ServiceInstaller
{
    /// <summary>
    /// INI access with the semantics of the Windows profile call, through ServiceBasics' reader.
    /// </summary>
    internal static class NativeMethods
    {
        public static string GetIniValue(string section, string key, string defaultValue, string file)
            => new bnNETServiceBasics.IniReader.NativeMethods().GetIniValue(section, key, defaultValue, file);
    }
}
