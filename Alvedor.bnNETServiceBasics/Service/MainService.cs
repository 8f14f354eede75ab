/*
 * Runs the loaded service class through BnNetServerClassWrapper and reports the outcome as a
 * boolean instead of letting exceptions escape.
 */
using System.Threading.Tasks;
using Alvedor.bnNETServiceBasics.Logging.Contracts;
using Alvedor.bnNETServiceBasics.Wrapper;

namespace Alvedor.bnNETServiceBasics.Service
{
    public class MainService
    {
        private readonly IServiceBasicsLogger _basicsLogger;
        private readonly BnNetServerClassWrapper _bnNetServerClassWrapper;

        public MainService(
            IServiceBasicsLogger basicsLogger,
            BnNetServerClassWrapper bnNetServerClassWrapper)
        {
            _basicsLogger = basicsLogger;
            _bnNetServerClassWrapper = bnNetServerClassWrapper;
        }

        /// <summary>
        /// Returns true when the wrapper finishes, false when it throws.
        /// </summary>
        public async Task<bool> Execute()
        {
            _basicsLogger.LogTrace("Service.Execute()");
            _basicsLogger.LogInfo("MainService started");

            try
            {
                await _bnNetServerClassWrapper.Execute().ConfigureAwait(false);
                return true;
            }
            catch (System.Exception e)
            {
                _basicsLogger.LogError(e, "Fehler bei der Ausführung");
                // Only the direct inner exception gets its own log entry; deeper nesting levels
                // get none.
                if (e.InnerException != null)
                    _basicsLogger.LogError(e.InnerException, "Inner Exception:");
                return false;
            }
        }
    }
}
