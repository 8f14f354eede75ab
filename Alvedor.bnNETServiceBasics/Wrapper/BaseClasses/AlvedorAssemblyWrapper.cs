/*
 * Loads a named DLL once, in the constructor, for the wrappers built on this class. It looks first
 * next to this library's own assembly and then in the bin folder under BnwinlocalPath from
 * BnWinWrapper, stopping at the first copy that loads. Load failures are logged, not thrown, so
 * callers see the outcome only through DllLoaded and a null WrappedAssembly.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;

using Alvedor.bnNETServiceBasics.Logging.Contracts;
using Alvedor.bnNETServiceBasics.Settings.Contracts;

namespace Alvedor.bnNETServiceBasics.Wrapper.BaseClasses
{
  public abstract class AlvedorAssemblyWrapper : BnWinWrapper
  {
    #region Properties

    protected readonly IBasicServiceSettings BasicServiceSettings;
    protected bool DllLoaded { get; private set; }
    public Assembly WrappedAssembly { get; private set; }
    public string DllName { get; private set; }

    #endregion

    #region Methods

    private void LoadDll()
    {
      Logger?.LogTrace("AlvedorAssemblyWrapper.LoadDll()");

      // Reset first so that a failed attempt on either path leaves the flag false.
      DllLoaded = false;

      // The local copy wins; the install folder is tried only when no local file exists or it
      // could not be loaded.
      if (LoadLocalDllFile()) return;

      LoadDllFromBnWinLocalBin();
    }

    private void LoadDllFromBnWinLocalBin()
    {
      Logger?.LogTrace("AlvedorAssemblyWrapper.LoadDllFromBnWinLocalBin()");

      // Reading BnwinlocalPath here is what first sets IsSolteria.
      var dllPath = Path.Combine(BnwinlocalPath, @"bin", DllName);

      try
      {
        if (File.Exists(dllPath))
        {
          Logger?.LogDebug($"Try to load '{dllPath}'");

          WrappedAssembly = Assembly.LoadFrom(dllPath);

          Logger?.LogDebug($"{dllPath} geladen.");

          DllLoaded = true;
        }
        else
        {
          Logger?.LogError($"'{dllPath}' not found");
        }
      }
      catch (Exception ex)
      {
        Logger?.LogError(ex, $"'{dllPath}' konnte nicht geladen werden!");
      }
    }

    private bool LoadLocalDllFile()
    {
      Logger?.LogTrace("AlvedorAssemblyWrapper.LoadLocalDllFile()");


      try
      {
        // This is the folder of the assembly that holds this wrapper code, which need not be the
        // process working directory.
        var exePath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

        var dllPath = Path.Combine(exePath, DllName);

        Logger.LogDebug($"Try to load '{DllName}' from working directory, path: '{dllPath}'");
        if(File.Exists(dllPath))
        {
          WrappedAssembly = Assembly.LoadFrom(dllPath);
          Logger.LogDebug($"{dllPath} (lokal) geladen.");

          DllLoaded = true;
          return true;
        }

        Logger.LogDebug($"'{DllName}' not found local: {dllPath}");
      }
      catch (Exception ex)
      {
        Logger?.LogError(ex, $"Lokale '{DllName}' konnte nicht geladen werden!");
        return false;
      }

      return false;
    }
    #endregion

    #region Constructors

    /// <summary>
    /// Order matters: the base constructor must assign Logger before the trace call, and DllName
    /// must be set before LoadDll runs. Subclass constructors run after this, so their wrappers can
    /// rely on the load having been attempted.
    /// </summary>
    protected AlvedorAssemblyWrapper(IServiceBasicsLogger logger, IBasicServiceSettings basicServiceSettings, string dllName)
      : base(logger)
    {
      BasicServiceSettings = basicServiceSettings;
      Logger.LogTrace($"{nameof(AlvedorAssemblyWrapper)}.Ctor({logger}, {basicServiceSettings}, {dllName})");
      DllName = dllName;

      LoadDll();
    }

    #endregion

    public override void Dispose()
    {
      Logger?.LogTrace("AlvedorAssemblyWrapper.Dispose()");

      // Only the assembly reference is dropped; nothing else is released here.
      WrappedAssembly = null;
    }
  }
}
