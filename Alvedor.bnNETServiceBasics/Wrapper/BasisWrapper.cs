using System;
using Alvedor.bnNETServiceBasics.Wrapper.BaseClasses;
using Alvedor.bnNETServiceBasics.Logging.Contracts;
using Alvedor.bnNETServiceBasics.Settings.Contracts;


namespace Alvedor.bnNETServiceBasics.Wrapper
{
    /// <summary>
    /// Wrapper for clsBnNETInit.cs and bnNETBasis
    /// Spezialisierter Wrapper, der die Initialisierung und Anmeldung von bnNET-basierten Arbeitsvorgängen kapselt
    /// Initialisierung von bnNET (DLL, Pfad, Mandant, Benutzer, eigene Grunddaten).
    /// (Eigene) Anmeldung für die Abarbeitung von Arbeitsvorgängen (EDI, FiBu etc.)
    /// </summary>
    public class BasisWrapper : AlvedorAssemblyWrapper
    {
        /// <summary>
        /// The wrapped clsBnNETInit instance. Properties below read and write its members by name.
        /// </summary>
        protected AlvedorClassWrapper BnNetInit { get; }

        public BasisWrapper(IServiceBasicsLogger logger, IBasicServiceSettings basicServiceSettings) : base(logger, basicServiceSettings, "bnNETBasis.dll")
        {
            Logger.LogTrace($"{nameof(BasisWrapper)}.CTOR({logger},{basicServiceSettings})");
            BnNetInit = new AlvedorClassWrapper(logger, basicServiceSettings, this, "ALVEDOR.Common.bnNETBasis.clsBnNETInit");
        }

        #region Properties

        public string FirmenID
        {
            get => BnNetInit.GetStringProperty("FirmenID");
            set => BnNetInit.SetProperty("FirmenID", value);
        }

        public string AppPath
        {
            get => BnNetInit.GetStringProperty("AppPath");
            set => BnNetInit.SetProperty("AppPath", value);
        }

        public bool EigeneGrundDaten
        {
            get => BnNetInit.GetBoolProperty("EigeneGrundDaten");
            set => BnNetInit.SetProperty("EigeneGrundDaten", value);
        }

        public string BenutzerID
        {
            get => BnNetInit.GetStringProperty("BenutzerID");
            set => BnNetInit.SetProperty("BenutzerID", value);
        }

        public string LoginInfo
        {
            get => BnNetInit.GetStringProperty("LoginInfo");
        }

        #endregion

        #region bnNET_Methoden

        /// <summary>
        /// ACHTUNG: Dies ist keine echte Anmeldung, sondern nur ein Reset der Login-Informationen im bnNET-Kontext. Es wird empfohlen, diese Methode nur für Testzwecke zu verwenden.
        /// Für echte Anmeldungen sollten entsprechend andere Methoden (siehe Login) verwendet werden.
        /// </summary>
        public void ResetLoginInfo()
        {
            Logger.LogTrace($"{nameof(BasisWrapper)}.{nameof(ResetLoginInfo)}()");
            BnNetInit.CallVoidMethod("ResetLoginInfo");
        }

        public void Login(string appPath, string mandant, string bnWinBenutzer, bool eigeneGrundDaten)
        {
            Logger.LogTrace($"{nameof(BasisWrapper)}.{nameof(Login)}({appPath},{mandant},{bnWinBenutzer},{eigeneGrundDaten})");
            // Tenant and user are joined with a tab, the form the other overload splits on: "01"
            // and "admin" give "01\tadmin".
            var loginInfo = mandant + "\t" + bnWinBenutzer;
            Login(appPath, loginInfo, eigeneGrundDaten);
        }

        public void Login(string appPath, string loginInfo, bool eigeneGrundDaten)
        {
            Logger.LogTrace($"{nameof(BasisWrapper)}.{nameof(Login)}({appPath},{loginInfo},{eigeneGrundDaten})");
            // A null or empty path falls back to the configured path.
            if(string.IsNullOrEmpty(appPath))
                appPath = BasicServiceSettings.BnWinPath.Value;
            
            var constructorArgs = new object[] { appPath, loginInfo, eigeneGrundDaten };
            // Logging in means constructing the wrapped class with path, login info and the
            // own-base-data flag.
            BnNetInit.CallConstructor(constructorArgs);

            // Checken, ob sich der Mandant/Benutzer auch tatsächlich eingeloggt hat
            if (loginInfo.Contains("\t"))
            {
                // Afterwards the instance's properties are compared with the inputs, and any
                // mismatch throws. With a tab, the first part must equal FirmenID and the second
                // BenutzerID.
                var strInfo = loginInfo.Split('\t');
                if (appPath == AppPath && eigeneGrundDaten == EigeneGrundDaten && strInfo[0] == FirmenID &&
                    strInfo[1] == BenutzerID)
                {
                    Logger.LogDebug("Login - done.");
                }
                else
                {
                    throw new InvalidOperationException("Login failed!");
                }
            }
            else
            {
                // Without a tab the whole string is taken as the user ID, and no tenant is
                // compared.
                if (appPath == AppPath && eigeneGrundDaten == EigeneGrundDaten && loginInfo == BenutzerID)
                {
                    Logger.LogDebug("Login - done.");
                }
                else
                {
                    throw new InvalidOperationException("Login failed!");
                }
            }
        }

        public override void Dispose()
        {
            Logger.LogTrace($"{nameof(BasisWrapper)}.Dispose()");
            BnNetInit.Dispose();
            BnNetInit.Dispose();
            base.Dispose();
        }
        #endregion
    }
}
