/*
 * Wraps bnNetBasics.dll and creates three reflection-backed class wrappers over it: the
 * ground-data server, the database connector and the error log. It resolves database connection
 * strings through the connector's GetDBPfad and toggles the error log's silent rethrow mode.
 * Derived wrappers reuse the loaded assembly and these instances.
 */
using System;
using System.Reflection;

using Alvedor.bnNETServiceBasics.Logging.Contracts;
using Alvedor.bnNETServiceBasics.Settings.Contracts;
using Alvedor.bnNETServiceBasics.Wrapper.BaseClasses;
using Alvedor.bnNETServiceBasics.Wrapper.Basics.Enums;

namespace Alvedor.bnNETServiceBasics.Wrapper.Basics
{
  public class BasicsWrapper : AlvedorAssemblyWrapper
  {

    #region Properties

    protected readonly AlvedorClassWrapper DbConnect;
    protected readonly AlvedorClassWrapper ClsBnNETErrorLog;

    protected AlvedorClassWrapper ClsBnNetGrdSrvBase { get; private set; }
    #endregion

    #region Methods

    public  string GetDbConnectionstring(DatebaseFamily datebaseFamily)
    {
      Logger.LogTrace($"{nameof(BasicsWrapper)}.{nameof(GetDbConnectionstring)}({datebaseFamily})");
      // The overload is chosen by the DBArten enum type taken from the loaded assembly; the family
      // is passed as its integer value.
      var methodParameters = new[] { WrappedAssembly.GetType("ALVEDOR.Basics.bnNETDBConnect.DBArten") };
      var parameters = new object[] { (int)datebaseFamily };
      // A missing GetDBPfad overload leads to the InvalidOperationException below rather than a
      // null result.
      var methodGetDbPfad = DbConnect.WrappedType.GetMethod("GetDBPfad", methodParameters);

      if (methodGetDbPfad == null)
      {
        throw new InvalidOperationException($"BasicsWrapper - Method 'GetDBPfad' not found.");
      }

      return (string)methodGetDbPfad.Invoke(DbConnect.WrappedInstance, parameters);
    }

    public string GetgrddatDbConnectionBnWinStyle()
    {
      Logger.LogTrace("BasicsWrapper.GetgrddatDbConnectionBnWinStyle()");
      var ret = GetDbConnectionstring(DatebaseFamily.Grunddaten);

      // Any exception while masking, for example on a null value, is swallowed so that the checks
      // below still run and report the problem.
      try
      {
        // Masks the tail for logging: start is just after the second-to-last '|'. For "sql|a|b|c",
        // the last '|' is at 7 and the one before it at 5, so start is 6 and the log line is
        // "sql|a|**|".
        var start = ret.LastIndexOf('|', ret.LastIndexOf('|') - 1) + 1;
        if (start >= 0)
        {
          Logger.LogDebug(ret.Substring(0, start).PadRight(ret.Length - 1, '*') + "|");
        }
      }
      catch
      {
        // ignore
      }

      if (string.IsNullOrWhiteSpace(ret)) throw new System.IO.InvalidDataException("Grddaten-Database path not found!");
      // Only SQL-style strings are accepted; anything not starting with "sql", in any letter case,
      // is rejected.
      if (!ret.StartsWith("sql", StringComparison.CurrentCultureIgnoreCase))
        throw new InvalidOperationException("Grddaten-Database is no Sql-database!");

      return ret;
    }

    public void SetClsBnNETErrorLogGlobalSilentErrorAndExceptionRethrowMode(bool enabled)
    {
      Logger.LogTrace($"{nameof(BasicsWrapper)}.{nameof(SetClsBnNETErrorLogGlobalSilentErrorAndExceptionRethrowMode)}({enabled})");
      ClsBnNETErrorLog.SetProperty("GlobalSilentErrorAndExceptionRethrowMode", enabled);
    }

    /// <summary>
    /// The wrapped classes are released here; the base then drops the assembly reference.
    /// </summary>
    public override void Dispose()
    {
      Logger.LogTrace("BasicsWrapper.Dispose()");
      DbConnect.Dispose();
      ClsBnNETErrorLog.Dispose();
      ClsBnNetGrdSrvBase.Dispose();

      base.Dispose();
    }
    #endregion

    #region Constructors

    /// <summary>
    /// The base constructor loads the DLL first, then each wrapper is created and prepared in turn:
    /// the ground-data wrapper gets NoInterneTabelle set, the connector gets InitExtern and the
    /// error log gets Init.
    /// </summary>
    public BasicsWrapper(IServiceBasicsLogger logger, IBasicServiceSettings basicServiceSettings)
      : base(logger, basicServiceSettings, "bnNetBasics.dll")
    {
      Logger.LogTrace($"{nameof(BasicsWrapper)}.CTOR({logger},{basicServiceSettings})");

      ClsBnNetGrdSrvBase = new AlvedorClassWrapper(logger, basicServiceSettings, this, $@"ALVEDOR.Basics.bnNETGrdSrv.clsBnNETGrdSrv");

      ClsBnNetGrdSrvBase.SetProperty("NoInterneTabelle", true);

      DbConnect = new AlvedorClassWrapper(logger, basicServiceSettings, this, "ALVEDOR.Basics.bnNETDBConnect.DBConnect");

      DbConnect.InitExtern();

      ClsBnNETErrorLog = new AlvedorClassWrapper(logger, basicServiceSettings, this, @"ALVEDOR.Basics.bnNETBasis.clsBnNETErrorLog");

      ClsBnNETErrorLog.Init();
    }

    #endregion
  }
}
