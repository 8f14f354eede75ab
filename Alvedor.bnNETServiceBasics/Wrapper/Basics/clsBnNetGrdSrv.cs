/*
 * Reads and writes ground-data fields through the clsBnNETGrdSrv instance that BasicsWrapper
 * already created. Both methods look up the overload taking a string key and the assembly's
 * enumFeldtyp type, and they pass the field type as its integer value. They log the outer and
 * inner exception before rethrowing, and the constructor picks external or regular initialization.
 */
using System;

using Alvedor.bnNETServiceBasics.Logging.Contracts;
using Alvedor.bnNETServiceBasics.Settings.Contracts;
using Alvedor.bnNETServiceBasics.Wrapper.Basics.Enums;

namespace Alvedor.bnNETServiceBasics.Wrapper.Basics
{
  public class clsBnNetGrdSrv : BasicsWrapper
  {
    #region Fields

    protected readonly AlvedorClassWrapper ClsBnNetGrdSrv;
    #endregion

    #region Methods

    public string Lesen(string key, FeldType feldType = FeldType.Allgemein)
    {
      Logger.LogTrace($"clsBnNetGrdSrv.Lesen({key}");
      var enumFeldtyp = WrappedAssembly.GetType("enumFeldtyp");
      var lesenMethodParameter = new[] { typeof(string), enumFeldtyp };
      var methodLesenFeld = ClsBnNetGrdSrv.WrappedType.GetMethod("Lesen", lesenMethodParameter);
      var parameters = new object[] { key, (int)feldType };

      try
      {
        // If no matching overload is found, the null-conditional yields null instead of throwing.
        return methodLesenFeld?.Invoke(ClsBnNetGrdSrv.WrappedInstance, parameters).ToString();
      }
      catch (Exception ex)
      {
        // Reflection wraps errors from the invoked method, so the real cause sits in
        // InnerException and is logged separately.
        Logger.LogError(ex, ex.ToString());
        if (ex.InnerException != null)
          Logger.LogError(ex.InnerException, "Innerexception: " + ex.InnerException.Message);
        throw;
      }
    }

    public void SchreibenDirekt(string key, string value, FeldType feldType = FeldType.Allgemein)
    {
      Logger.LogTrace($"clsBnNetGrdSrv.SchreibenDirekt({key}, {value})");
      var methodSchreibenDirektParameter = new[] { typeof(string), WrappedAssembly.GetType("enumFeldtyp"), typeof(string) };

      var methodSchreibenDirekt = ClsBnNetGrdSrv.WrappedType.GetMethod("SchreibenDirekt", methodSchreibenDirektParameter);
      var parameters = new object[] { key, (int)feldType, value };

      try
      {
        // A missing overload makes this call do nothing, with no error.
        methodSchreibenDirekt?.Invoke(ClsBnNetGrdSrv.WrappedInstance, parameters);
      }
      catch (Exception ex)
      {
        Logger.LogError(ex, ex.ToString());
        if (ex.InnerException != null)
          Logger.LogError(ex.InnerException, "Innerexception: " + ex.InnerException.Message);
        throw;
      }
    }

    public override void Dispose()
    {
      Logger.LogTrace("clsBnNetGrdSrv.Dispose()");
      ClsBnNetGrdSrv.Dispose();

      base.Dispose();
    }
    #endregion

    #region Constructors

    public clsBnNetGrdSrv(IServiceBasicsLogger logger, IBasicServiceSettings basicServiceSettings, bool initializeExtern = true)
      : base(logger, basicServiceSettings)
    {
      // Shares the BasicsWrapper instance rather than creating a new one, so the NoInterneTabelle
      // value set there also applies here.
      ClsBnNetGrdSrv = ClsBnNetGrdSrvBase;
      if (initializeExtern)
      {
        ClsBnNetGrdSrv.initExtern();
      }
      else
      {
        ClsBnNetGrdSrv.init();
      }
    }

    #endregion
  }
}
