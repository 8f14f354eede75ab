// Stand-in for the ERP suite's bnNETBasis.dll (the host program's library, not rebuilt): the login
// that BasisWrapper reaches by name. A login takes only the companies and users listed in the
// installation's bnContrl.ini (sections Mandanten and Benutzer).
using System.IO;
using StandIn;

namespace ALVEDOR.Common.bnNETBasis
{
    public class clsBnNETInit
    {
        public string FirmenID { get; set; } = string.Empty;
        public string AppPath { get; set; } = string.Empty;
        public bool EigeneGrundDaten { get; set; }
        public string BenutzerID { get; set; } = string.Empty;
        public string LoginInfo { get; private set; } = string.Empty;

        public clsBnNETInit()
        {
        }

        /// <summary>
        /// Logs in with "company\tuser" (or a user alone); an unknown company or user stays empty.
        /// </summary>
        public clsBnNETInit(string appPath, string loginInfo, bool eigeneGrundDaten)
        {
            AppPath = appPath;
            EigeneGrundDaten = eigeneGrundDaten;
            LoginInfo = loginInfo;

            var parts = loginInfo.Split('\t');
            var controlIni = Path.Combine(appPath, "bnContrl.ini");
            var user = parts[parts.Length - 1];
            FirmenID = parts.Length > 1 && IniFile.Read(controlIni, "Mandanten", parts[0]) != null ? parts[0] : string.Empty;
            BenutzerID = IniFile.Read(controlIni, "Benutzer", user) != null ? user : string.Empty;
        }

        public void ResetLoginInfo()
        {
            FirmenID = string.Empty;
            BenutzerID = string.Empty;
            LoginInfo = string.Empty;
        }
    }
}
