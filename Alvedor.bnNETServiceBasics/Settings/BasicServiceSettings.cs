/*
 * Gathers the settings a service needs to log in to the installation. The constructor reads the
 * path, company and user settings, then the BnWinEigeneGrunddaten flag, which defaults to false,
 * and last fills a missing path from Bnwinlocal.ini. The order matters: HandleConfiguredBnWinPath
 * checks the value that BnWinPath.HandleMyConfiguration has just read. Called before that read, it
 * would see a null value, fill it, and then have the fill overwritten by the read.
 */
using Alvedor.bnNETServiceBasics.IniReader;
using Alvedor.bnNETServiceBasics.Logging.Contracts;
using Alvedor.bnNETServiceBasics.Settings.Contracts;

namespace Alvedor.bnNETServiceBasics.Settings
{
    public class BasicServiceSettings : ConfigSettingBase, IBasicServiceSettings
    {
        private readonly BnwinLocalIniReader _bnwinLocalIniReader;

        /// <summary>
        /// Company and user joined by a tab, the form BasisWrapper.Login builds and splits.
        /// </summary>
        public string LoginInfo => BnWinMandant.Value + "\t" + BnWinBenutzer.Value;
        public bool BnWinEigeneGrunddaten { get; }
        public IBnWinBenutzerConfigName BnWinBenutzer { get; }
        public IBnWinMandantConfigName BnWinMandant { get; }
        public IBnWinPathConfigName BnWinPath { get; }

        public BasicServiceSettings(IServiceBasicsLogger logger, IBnWinPathConfigName bnWinPath, IBnWinMandantConfigName bnWinMandant,
            IBnWinBenutzerConfigName bnWinBenutzer, BnwinLocalIniReader bnwinLocalIniReader) : base(logger)
        {
            BnWinPath = bnWinPath;
            BnWinMandant = bnWinMandant;
            BnWinBenutzer = bnWinBenutzer;
            _bnwinLocalIniReader = bnwinLocalIniReader;

            BnWinPath.HandleMyConfiguration();
            BnWinMandant.HandleMyConfiguration();
            BnWinBenutzer.HandleMyConfiguration();
            BnWinEigeneGrunddaten = ReadSetting(nameof(BnWinEigeneGrunddaten), false, bool.Parse);
            HandleConfiguredBnWinPath();
        }

        /// <summary>
        /// Where no path is configured, the one from Bnwinlocal.ini takes its place.
        /// </summary>
        public void HandleConfiguredBnWinPath()
        {
            // A configured path wins; only an absent or empty one is replaced. The replacement
            // logs an override warning through OverrideConfiguredValue, naming the old empty value
            // and the new one.
            if (!string.IsNullOrEmpty(BnWinPath.Value)) return;

            BnWinPath.OverrideConfiguredValue(_bnwinLocalIniReader.ReadBnWinPathFromBnwinLocalini());
        }
    }
}
