/*
 * Finds the application folder configured in Bnwinlocal.ini, which lies in the local folder that
 * the base class locates. ReadBnWinPathFromBnwinLocalini first tries the UNC counterpart of the
 * configured AppPath and then falls back to AppPath itself. It returns the first of these that
 * exists as a directory, or null if neither does.
 */
using System;
using System.IO;
using System.Linq;
using ALVEDOR.Logging;

namespace Alvedor.ServiceInstaller
{
    public class BnwinLocalIniReader : BnWinWrapper
    {
        private const string BnwinlocalIni = "Bnwinlocal.ini";

        public BnwinLocalIniReader(ILogger logger) : base(logger)
        {
        }

        public string GetValue(string sektion, string key, string standardwert)
        {
            Logger.LogTrace("BnwinLocalIniReader.GetValue(" + sektion + ", " + key + ", " + standardwert + ")");
            return NativeMethods.GetIniValue(sektion, key, standardwert, Path.Combine(BnwinlocalPath, BnwinlocalIni));
        }

        public string ReadBnWinPathFromBnwinLocalini()
        {
            Logger.LogInfo("Try to get BnWinPath from Bnwinlocal.ini");

            try
            {
                // When no UNC entry matches, this gives null, and Directory.Exists is false for
                // null, so control falls through to the local AppPath.
                var pathUnc = GetAppPathUnc();
                if (Directory.Exists(pathUnc))
                {
                    Logger.LogInfo("AppPathsUNC path: '" + pathUnc + "'");
                    return pathUnc;
                }

                var path = GetAppPath();
                if (Directory.Exists(path))
                {
                    Logger.LogInfo("AppPath: '" + path + "'");
                    return path;
                }

            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "Error determining BnWinPath from Bnwinlocal.ini!");
            }

            Logger.LogError("BnWinPath could not be read from Bnwinlocal.ini!");
            return null;
        }

        private string GetAppPathUnc()
        {
            // AppPathsUNC holds ';'-separated "local|unc" pairs, and the UNC half of the first
            // pair whose local half equals AppPath, ignoring case, is returned. For example,
            // "C:\App\|\\srv\App\" with AppPath "c:\app\" gives "\\srv\App\".
            var appPathsUnc = GetValue("UNC", "AppPathsUNC", null).Split(new[] {';'});
            var appPath = GetAppPath();
            return appPathsUnc.Select(pfad => pfad.Split(new[] {'|'}))
                .Where(pfadKomplett => string.Equals(pfadKomplett[0], appPath, StringComparison.CurrentCultureIgnoreCase))
                .Select(pfadKomplett => pfadKomplett[1]).FirstOrDefault();
        }

        private string GetAppPath()
        {
            try
            {
                var appPathDir = GetValue("StartUp", "AppPath", null);

                // Reading BnwinlocalPath sets IsSolteria, which is why GetValue must run before
                // the flag is checked on this line. Solteria installs use the Angebot subfolder of
                // AppPath.
                if (IsSolteria && !appPathDir.EndsWith(@"Angebot\"))
                    appPathDir = Path.Combine(appPathDir, @"Angebot\");
                

                // On Solteria, an AppPath of "C:\BnWin\" has already become "C:\BnWin\Angebot\" by
                // this check. A folder that does not exist yields null, just as a read error does.
                if (Directory.Exists(appPathDir))
                {
                    Logger.LogInfo("AppPath from Bnwinlocal.ini: '" + appPathDir + "'");
                    return appPathDir;
                }
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "Error reading 'AppPath' from Bnwinlocal.ini!");
            }
            return null;
        }
    }
}
