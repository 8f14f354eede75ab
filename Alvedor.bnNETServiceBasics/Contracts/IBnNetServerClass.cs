using System.Threading.Tasks;

namespace Alvedor.bnNETServiceBasics.Contracts
{
    /// <summary>
    /// A server class of the suite that a service runs through BnNetServerClassWrapper.
    /// </summary>
    public interface IBnNetServerClass
    {
        Task Execute(ALVEDOR.Logging.ILogger logger);
    }
}
