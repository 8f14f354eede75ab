/*
 * Logger for the service basics code, built on NLogBasedLogger with the fixed name "ServiceBasics"
 * and exposed as IServiceBasicsLogger.
 */
using ALVEDOR.Logging;

using Alvedor.bnNETServiceBasics.Logging.Contracts;

namespace Alvedor.bnNETServiceBasics.Logging
{
  public class ServiceBasicsLogger : NLogBasedLogger, IServiceBasicsLogger
  {
    #region Constructors

    public ServiceBasicsLogger()
      : base("ServiceBasics")
    {
    }

    #endregion
  }
}
