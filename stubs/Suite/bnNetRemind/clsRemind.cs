// Stand-in for the ERP suite's bnNetRemind.dll (the host program's library, not rebuilt): the
// reminder server class the reminder service runs; each run is logged through the service's logger.
using System.Threading.Tasks;
using Alvedor.bnNETServiceBasics.Contracts;

namespace ALVEDOR.Common.bnNETCommon.Serverdienste.bnNETRemind
{
    public class clsRemind : IBnNetServerClass
    {
        private int _runs;

        public Task Execute(ALVEDOR.Logging.ILogger logger)
        {
            logger.LogInfo("clsRemind: reminder run {0}", ++_runs);
            return Task.CompletedTask;
        }
    }
}
