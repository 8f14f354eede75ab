// Stand-in for the ERP suite's bnNETZugF20Srv.dll (the host program's library, not rebuilt): the
// delivery-note processing the delivery-note service runs; Init and each run are logged.
using System;
using ALVEDOR.Logging;

namespace ALVEDOR.Bestellwesen.bnNETZugF20Srv.Verarbeitung
{
    public class LieferscheinverarbeitungsService
    {
        private string _appPath;
        private int _runs;

        public void Init(string appPath, string loginInfo, bool eigeneGrundDaten)
        {
            _appPath = appPath;
            new NLogBasedLogger("bnNETZugF20Srv").LogInfo("LieferscheinverarbeitungsService.Init({0})", appPath);
        }

        public void ComputeAllLieferscheine(ILogger logger)
        {
            if (_appPath == null)
                throw new InvalidOperationException("LieferscheinverarbeitungsService is not initialised.");
            logger.LogInfo("LieferscheinverarbeitungsService.ComputeAllLieferscheine: run {0} in {1}", ++_runs, _appPath);
        }
    }
}
