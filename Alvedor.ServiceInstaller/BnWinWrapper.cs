using System;
using System.IO;
using ALVEDOR.Logging;

namespace Alvedor.ServiceInstaller
{
    /// <summary>
    /// Base class that locates the local INI folder and detects the Solteria variant.
    /// </summary>
    public abstract class BnWinWrapper
    {
        protected readonly ILogger Logger;
        private string _bnwinlocalPath;


        /// <summary>
        /// Valid only after BnwinlocalPath has been read once; until then it is false.
        /// </summary>
        public bool IsSolteria { get; private set; }
        protected BnWinWrapper(ILogger logger)
        {
            Logger = logger;
        }

        protected string BnwinlocalPath
        {
            get
            {
                Logger.LogTrace("BnWinWrapper.BnwinlocalPath getter");

                // The result is cached, and later calls skip detection, so IsSolteria keeps the
                // value from the first call.
                if (!string.IsNullOrEmpty(_bnwinlocalPath))
                    return _bnwinlocalPath;

                // The 32-bit Program Files folder is preferred. On 32-bit Windows the variable is
                // absent, so ProgramFiles is used instead.
                var programFilesPath = Environment.GetEnvironmentVariable("ProgramFiles(x86)");
                if (string.IsNullOrEmpty(programFilesPath))
                    programFilesPath = Environment.GetEnvironmentVariable("ProgramFiles");
                if (programFilesPath != null && !programFilesPath.EndsWith("\\"))
                    programFilesPath = programFilesPath + "\\";

                _bnwinlocalPath = programFilesPath + BnwinlocalExtension(programFilesPath) + "\\";

                return _bnwinlocalPath;
            }
        }

        private string BnwinlocalExtension(string pathProgramFiles)
        {
            Logger.LogTrace("BnWinWrapper.BnwinlocalExtension(" + pathProgramFiles + ")");
            // The presence of a winsoft2local folder marks a Solteria system. Otherwise the
            // default folder name is bnwinlocal.
            if (new DirectoryInfo(pathProgramFiles + "winsoft2local").Exists)
            {
                IsSolteria = true;
                Logger.LogInfo("SOLTERIA-system detected");
                return "winsoft2local";
            }

            IsSolteria = false;
            return "bnwinlocal";
        }
    }
}
