/*
 * Determines where the mandant user data lives: a value read through the BnControl ini reader
 * takes priority over a file inside the configured BnWin path.
 */
using System.IO;
using Alvedor.bnNETServiceBasics.IniReader;
using Alvedor.bnNETServiceBasics.Logging.Contracts;
using Alvedor.bnNETServiceBasics.Settings.Contracts;

namespace Alvedor.bnNETServiceBasics.Service
{
    public class MandantSqlConnectionService : SqlConnectionService
    {
        private readonly IBasicServiceSettings _basicServiceSettings;
        private readonly BnControlIniReader _bnControlIniReader;

        public MandantSqlConnectionService(
            IServiceBasicsLogger logger,
            IBasicServiceSettings basicServiceSettings,
            BnControlIniReader bnControlIniReader) : base(logger)
        {
            _basicServiceSettings = basicServiceSettings;
            _bnControlIniReader = bnControlIniReader;
        }


        /// <summary>
        /// A non-empty ALVEDORUser value from the SQLConnect section wins; otherwise the path of
        /// KWPUSer.mdb in the BnWin directory is returned.
        /// </summary>
        public string GetConnectionStringMandants()
        {
            // logger is the field inherited from SqlConnectionService, set by the base constructor
            // call.
            logger.LogTrace("MandantSqlConnectionService.GetConnectionStringMandants()");
            var connectionUserMdb = _bnControlIniReader.GetValue("SQLConnect", "ALVEDORUser", string.Empty);
            if (string.IsNullOrEmpty(connectionUserMdb))
                return Path.Combine(_basicServiceSettings.BnWinPath.Value, "KWPUSer.mdb");
            else
                return connectionUserMdb;
        }
    }
}
