/*
 * Temporarily switches the shared BasisWrapper login to a configured mandant so service console
 * data is written under it, then restores the previous login. The constructor reads the mandant
 * code from the service console settings and, unless transmission is disabled, decides whether an
 * explicit mandant is required and checks the code against the loaded mandants, clearing it when
 * unknown. LogInExplicit saves the current mandant and user before logging in as ADMIN;
 * RelogInExplicit uses those saved values, so it only has an effect after a LogInExplicit.
 */
using System;
using System.Linq;
using Alvedor.bnNETServiceBasics.Adapter;
using Alvedor.bnNETServiceBasics.Dtos;
using Alvedor.bnNETServiceBasics.Logging.Contracts;
using Alvedor.bnNETServiceBasics.Settings.Contracts;
using Alvedor.bnNETServiceBasics.Wrapper;

namespace Alvedor.bnNETServiceBasics.Service
{
    public class ServiceConsoleDatabaseAdapterMandant
    {
        private readonly IServiceBasicsLogger _logger;
        private readonly BasisWrapper _basisWrapper;
        private readonly MandantsDatabaseAdapter _mandantsDatabaseAdapter;

        /// <summary>
        /// Starts as the configured code and becomes null if validation does not find it among the
        /// loaded mandants.
        /// </summary>
        private string _serviceConsoleWriteMandant;

        /// <summary>
        /// Stays false when transmission is disabled, because the constructor returns before
        /// computing it.
        /// </summary>
        private readonly bool _explicitMandantUsageIsMandatory;

        private bool MandantIsSet => !string.IsNullOrEmpty(_serviceConsoleWriteMandant);

        /// <summary>
        /// Both stay empty until the first LogInExplicit with a set mandant and are not cleared
        /// after a relogin.
        /// </summary>
        private string _lastMandant = "";
        private string _lastUser = "";

        public ServiceConsoleDatabaseAdapterMandant(
            IServiceBasicsLogger logger,
            IServiceConsoleSettings serviceConsoleSettings,
            BasisWrapper basisWrapper,
            MandantsDatabaseAdapter mandantsDatabaseAdapter)
        {
            _logger = logger;
            _serviceConsoleWriteMandant = serviceConsoleSettings.BnWinMandantForServiceConsole;
            _basisWrapper = basisWrapper;
            _mandantsDatabaseAdapter = mandantsDatabaseAdapter;

            // With transmission disabled, neither the mandatory check nor validation runs, so a
            // configured code is used unvalidated.
            if (serviceConsoleSettings.DoNotTransmitDataForServiceConsole) return;

            _explicitMandantUsageIsMandatory = IsExplicitMandantUsageMandatory();

            // A missing mandant is only logged here; the exception comes later from LogInExplicit.
            if (_explicitMandantUsageIsMandatory && !MandantIsSet)
            {
                logger.LogError(
                    @"Es ist notwendig, dass via Konfigsetting 'BnWinMandantForServiceConsole' der Mandant fuer die ServiceConsole angegeben wird!");
            }

            if (MandantIsSet)
            {
                CheckExplicitMandantIsAValidOne(); // setzt im Fehlerfall Member auf NULL
            }
        }

        public void LogInExplicit()
        {
            _logger.LogTrace("ServiceConsoleDatabaseAdapterMandant.LogInExplicit()");
            // A set mandant logs in to it; no mandant while one is mandatory throws; otherwise the
            // login is left unchanged.
            if (MandantIsSet)
                LogInToMandantAndSaveCurrentLogin(_serviceConsoleWriteMandant);
            else if (_explicitMandantUsageIsMandatory)
                throw new InvalidOperationException("Es ist kein Mandant fuer die ServiceConsole konfiguriert!");
        }

        public void RelogInExplicit()
        {
            _logger.LogTrace("ServiceConsoleDatabaseAdapterMandant.RelogInExplicit()");
            if (MandantIsSet) ReloginToFormerMandant();
        }

        /// <summary>
        /// Mandatory means the database returns at least one mandant; if loading fails, this
        /// answers false, so LogInExplicit will not throw for a missing mandant.
        /// </summary>
        private bool IsExplicitMandantUsageMandatory()
        {
            _logger.LogTrace("ServiceConsoleDatabaseAdapterMandant.IsExplicitMandantUsageMandatory()");
            try
            {
                var mandants = _mandantsDatabaseAdapter.LoadMandants();
                return mandants.Any();
            }
            catch (Exception e)
            {
                _logger.LogError(e, "Konnte nicht bestimmen ob die ServiceConsole Mandatenspezifische Konfiguration benoetigt. Nehme an, dass dieses Setting nicht noetig ist.");
                return false;
            }
        }

        private void CheckExplicitMandantIsAValidOne()
        {
            _logger.LogTrace("ServiceConsoleDatabaseAdapterMandant.CheckExplicitMandantIsAValidOne()");
            try
            {
                var mandants = _mandantsDatabaseAdapter.LoadMandants();
                // With no code configured, the first loaded mandant's code is adopted; with an
                // empty list the field stays empty.
                if (string.IsNullOrEmpty(_serviceConsoleWriteMandant))
                {
                    _logger.LogWarning("firmenKuerzel is null or empty, using the first mandant.");
                    var firstMandant = mandants.FirstOrDefault();
                    if (firstMandant != null)
                    {
                        _serviceConsoleWriteMandant = firstMandant.firmenKuerzel;
                        _logger.LogWarning("Using '" + _serviceConsoleWriteMandant + "' as the mandant for the Serviceconsole.");
                    }
                    else
                    {
                        _logger.LogError("No mandants available to use as the default.");
                    }
                }
                else if (mandants.FirstOrDefault(x => string.Equals(x.firmenKuerzel, _serviceConsoleWriteMandant, StringComparison.CurrentCultureIgnoreCase)) == null)
                {
                    _logger.LogError("'" + _serviceConsoleWriteMandant + "' ist kein gueltiger Mandant fuer die Serviceconsole. Konfiguration checken!");
                    _serviceConsoleWriteMandant = null; // EXPLICIT_MANDANT == null ergibt spaeter "KEIN explizieter Mandant" ...
                }
                else
                {
                    _logger.LogDebug("'" + _serviceConsoleWriteMandant + "' ist gueltig als Mandant fuer die Serviceconsole.");
                }
            }
            catch (Exception e)
            {
                // If the mandant list cannot be loaded, the configured code is kept unchanged.
                _logger.LogError(e, "Konnte nicht bestimmen ob die ServiceConsole Mandatenspezifische Konfiguration valide ist.");
            }
        }

        private void LogInToMandantAndSaveCurrentLogin(string mandant)
        {
            _logger.LogTrace("ServiceConsoleDatabaseAdapterMandant.LogInToMandantAndSaveCurrentLogin(" + mandant + ")");
            // fetch current data
            _lastMandant = _basisWrapper.FirmenID;
            _lastUser = _basisWrapper.BenutzerID;
            _logger.LogDebug("Logoff von " + _basisWrapper.FirmenID + " " + _basisWrapper.BenutzerID + " -> saved");

            // AppPath and EigeneGrundDaten are captured before the reset and passed unchanged to
            // the new login.
            var appPath = _basisWrapper.AppPath;
            var eigeneGrundDaten = _basisWrapper.EigeneGrundDaten;

            _basisWrapper.ResetLoginInfo();

            _logger.LogDebug("Erzeugte expliziten Login fuer '" + mandant + "' mit 'ADMIN'");
            _basisWrapper.Login(appPath, mandant, "ADMIN", eigeneGrundDaten);
        }

        private void ReloginToFormerMandant()
        {
            _logger.LogTrace("ServiceConsoleDatabaseAdapterMandant.ReloginToFormerMandant()");
            // Without a saved mandant and user, e.g. when LogInExplicit never ran, the current
            // login is left untouched.
            if (string.IsNullOrEmpty(_lastMandant) || string.IsNullOrEmpty(_lastUser)) return;

            var appPath = _basisWrapper.AppPath;
            var eigeneGrundDaten = _basisWrapper.EigeneGrundDaten;
            _basisWrapper.ResetLoginInfo();

            _logger.LogDebug("Erzeugte ReLoginInfo fuer '" + _lastMandant + "' mit '" + _lastUser + "'");
            _basisWrapper.Login(appPath, _lastMandant, _lastUser, eigeneGrundDaten);
        }
    }
}
