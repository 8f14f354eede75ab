namespace Alvedor.bnNETServiceBasics.Logging.Contracts
{
    /// <summary>
    /// The logger every class of this library takes, kept apart from the service's own logger.
    /// </summary>
    public interface IServiceBasicsLogger : ALVEDOR.Logging.Contracts.ILogger
    {
    }
}
