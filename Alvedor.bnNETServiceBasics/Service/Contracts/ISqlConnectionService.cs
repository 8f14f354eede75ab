/*
 * Contract for turning a connection value in bnwin style into a usable connection string.
 */
namespace Alvedor.bnNETServiceBasics.Service.Contracts
{
    public interface ISqlConnectionService
    {
        string GetConnnectionstring(string connectionBnwinStyle);
    }
}
