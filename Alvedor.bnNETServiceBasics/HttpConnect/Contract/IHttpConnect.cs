/*
 * Contract for an HTTP helper that fetches a file asynchronously and sets up basic authorization.
 */
using System.Threading.Tasks;

namespace Alvedor.bnNETServiceBasics.HttpConnect.Contract
{
    public interface IHttpConnect
    {
        Task GetFileAsync(string url, string sourceDirectory, string sourceFilename, string targetFilename);
        void AuthorizeBasic();
    }
}
