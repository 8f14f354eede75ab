/*
 * Base for the wrappers: holds the shared logger and resolves the local install folder used to
 * find DLLs. The folder is computed lazily on the first read of BnwinlocalPath and then cached,
 * and that same read decides IsSolteria.
 */
using System;
using System.Diagnostics.Eventing.Reader;
using System.IO;
using System.Net.Sockets;

using Alvedor.bnNETServiceBasics.Logging.Contracts;

using Newtonsoft.Json.Linq;

namespace Alvedor.bnNETServiceBasics.Wrapper.BaseClasses
{
  public abstract class BnWinWrapper : IDisposable
  {
    #region Fields

    protected readonly IServiceBasicsLogger Logger;

    private string _bnwinlocalPath;

    #endregion

    #region Properties

    public bool IsSolteria { get; private set; }
    protected string BnwinlocalPath
    {
      get
      {
        Logger.LogTrace("BnWinWrapper.BnwinlocalPath getter");
        // Cached after the first non-empty result, so the folder check below and the IsSolteria
        // assignment happen only once per instance.
        if (!string.IsNullOrEmpty(_bnwinlocalPath)) return _bnwinlocalPath;
        // determine Program Files folder
        var programFilesPath = Environment.GetEnvironmentVariable("ProgramFiles(x86)");
        if (string.IsNullOrEmpty(programFilesPath))
          programFilesPath = Environment.GetEnvironmentVariable("ProgramFiles");

        // When neither variable is set, programFilesPath stays null, interpolation treats it as
        // empty, and the result becomes a relative folder name.
        if (programFilesPath != null && !programFilesPath.EndsWith("\\")) programFilesPath += "\\";

        // Example: ProgramFiles(x86) = C:\Program Files (x86) with no winsoft2local folder gives
        // C:\Program Files (x86)\bnwinlocal\, always with a trailing backslash.
        _bnwinlocalPath = $@"{programFilesPath}{BnwinlocalExtension(programFilesPath)}\";

        return _bnwinlocalPath;
      }
    }
    #endregion

    #region Methods

    /// <summary>
    /// Sets IsSolteria as a side effect, so IsSolteria is only meaningful after BnwinlocalPath has
    /// been read once.
    /// </summary>
    private string BnwinlocalExtension(string pathProgramFiles)
    {
      Logger.LogTrace($"BnWinWrapper.BnwinlocalExtension({pathProgramFiles})");

      if (new DirectoryInfo(pathProgramFiles + "winsoft2local").Exists)
      {
        IsSolteria = true;
        Logger.LogDebug($"SOLTERIA-system detected");

        return "winsoft2local";
      }

      IsSolteria = false;
      return "bnwinlocal";
    }

    #endregion

    #region Constructors

    protected BnWinWrapper(IServiceBasicsLogger logger)
    {
      Logger = logger;
    }

    public abstract void Dispose();

    #endregion
  }
}
