/*
 * Downloads one file over HTTP into a local file with the injected HttpClient. AuthorizeBasic, if
 * called first, sets a Basic authorization header on that client, which then applies to every
 * later GetFileAsync request made with it.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Alvedor.bnNETServiceBasics.HttpConnect.Contract;
using Alvedor.bnNETServiceBasics.Logging.Contracts;

namespace Alvedor.bnNETServiceBasics.HttpConnect
{
    internal class HttpConnect : IHttpConnect
    {
        private readonly IServiceBasicsLogger _logger;
        private readonly HttpClient _httpClient;

        private const int Buffersize = 4096;

        public HttpConnect(IServiceBasicsLogger logger, HttpClient httpClient)
        {
            _logger = logger;
            _httpClient = httpClient;
        }


        public void AuthorizeBasic()
        {
            // The credential text is ASCII-encoded and then Base64-encoded, as the Basic scheme
            // requires.
            var byteArray = Encoding.ASCII.GetBytes(@"<USERNAME>:<PASSWORD>");
            _httpClient.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Basic", Convert.ToBase64String(byteArray));
        }

        public async Task GetFileAsync(string url, string sourceDirectory, string sourceFilename, string targetFilename)
        {
            _logger.LogTrace("{Method} ({url}, {sourceDirectory}, {sourceFilename}, {targetFilename})", nameof(GetFileAsync), url, sourceDirectory, sourceFilename, targetFilename);
            // Plain concatenation, so url must end with a separator: base "x/", directory "upd"
            // and file "a.zip" give "x/upd/a.zip".
            var sourceFile = url + sourceDirectory + "/" + sourceFilename;

            _httpClient.Timeout = TimeSpan.FromMinutes(3);

            using (var request = new HttpRequestMessage(HttpMethod.Get, sourceFile))
            {
                using var response = await _httpClient.SendAsync(request).ConfigureAwait(false);


                // Only status 200 is accepted; any other code, including other 2xx codes, throws
                // with the reason phrase.
                if (!(response.StatusCode == HttpStatusCode.OK))
                    throw new Exception("Updater konnte nicht von '" + sourceFile + "' heruntergeladen werden! " + response.ReasonPhrase);

                using (var responseStream = await response.Content.ReadAsStreamAsync().ConfigureAwait(false))
                {
                    // FileMode.Create overwrites an existing target, FileShare.None blocks other
                    // access during the copy, and the final true enables asynchronous I/O with the
                    // 4096-byte buffer.
                    using (var fileStream = new FileStream(targetFilename, FileMode.Create, FileAccess.Write, FileShare.None, Buffersize, true))
                    {
                        await responseStream.CopyToAsync(fileStream).ConfigureAwait(false);
                    }
                }
            }
        }
    }
}
