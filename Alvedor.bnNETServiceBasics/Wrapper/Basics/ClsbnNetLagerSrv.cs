/*
 * Adds the warehouse server class from the same DLL on top of BasicsWrapper. Calls go through
 * reflection; the quantity lookup passes an argument array whose slots 1 and 2 are marked as
 * by-reference and reads the results back from that array. GetLagermengefuerArtikelGesamt turns a
 * false result into an exception carrying the returned error text.
 */
using Alvedor.bnNETServiceBasics.Logging.Contracts;
using Alvedor.bnNETServiceBasics.Settings.Contracts;
using Alvedor.bnNETServiceBasics.Wrapper.BaseClasses;

namespace Alvedor.bnNETServiceBasics.Wrapper.Basics
{
  public class ClsbnNetLagerSrv : BasicsWrapper
  {
    #region Properties

    protected AlvedorClassWrapper ClsbnNetLagersrv { get; }
    #endregion

    public bool Init(string sAppPath, string sLoginInfo, bool bEigeneGrundDaten)
    {
      Logger.LogTrace($"{nameof(ClsbnNetLagerSrv)}.{nameof(Init)}({sAppPath},{sLoginInfo},{bEigeneGrundDaten})");
      return ClsbnNetLagersrv.CallMethod<bool>(nameof(Init), sAppPath, sLoginInfo, bEigeneGrundDaten);
    }

    public void Init()
    {
      Logger.LogTrace("ClsbnNetLagerSrv.Init()");
      ClsbnNetLagersrv.Init();
    }

    public decimal GetLagermengefuerArtikelGesamt(string schluessel)
    {
      Logger.LogTrace($"ClsbnNetLagerSrv.GetLagermengefuerArtikelGesamt({schluessel})");
      var dLagermenge = 0M;
      var fehler = "";

      // A false result throws, so callers never receive the zero start value as if it were a real
      // quantity.
      if (!LagermengefuerArtikelGesamt(schluessel, ref dLagermenge, ref fehler))
        throw new System.Exception($"Lagermenge von {schluessel} konnte nicht gelesen werden! {fehler}");

      return dLagermenge;
    }

    public bool LagermengefuerArtikelGesamt(string schluessel, ref decimal dLagermenge, ref string sError)
    {
      Logger.LogTrace($"{nameof(ClsbnNetLagerSrv)}.{nameof(LagermengefuerArtikelGesamt)}({schluessel},{dLagermenge},{sError})");
      // The incoming dLagermenge and sError are only logged; the call always starts from zero and
      // an empty string.
      var parameters = new object[] { schluessel, decimal.Zero, "" };

      var res = ClsbnNetLagersrv.CallMethodWithByRefParameters<bool>(nameof(LagermengefuerArtikelGesamt), new int[] { 1, 2 },
        parameters);

      // Results are taken from the array after the call, because the callee writes back into slots
      // 1 and 2.
      dLagermenge = (decimal) parameters[1];
      sError = parameters[2]?.ToString();
      return res;
    }

    public override void Dispose()
    {
      Logger.LogTrace("ClsbnNetLagerSrv.Dispose()");
      // The warehouse wrapper is released before the basics wrappers and the assembly reference.
      ClsbnNetLagersrv.Dispose();

      base.Dispose();
    }

    #region Constructors

    public ClsbnNetLagerSrv(IServiceBasicsLogger logger, IBasicServiceSettings basicServiceSettings)
      : base(logger, basicServiceSettings)
    {
      // Runs after the BasicsWrapper constructor, so the basics wrappers exist first; the type
      // name resolves to ALVEDOR.Connector.Lager.bnNetLagerSrv.ClsbnNetLagerSrv.
      ClsbnNetLagersrv = new AlvedorClassWrapper(logger, basicServiceSettings, this, $@"ALVEDOR.Connector.Lager.bnNetLagerSrv.{nameof(ClsbnNetLagerSrv)}");
    }

    #endregion
  }
}
