using System;

namespace Alvedor.bnNETServiceBasics.HttpConnect.Contract.ValueObjects
{
    /// <summary>
    /// What the updater needs to know of the service it updates; written as UpdaterConfiguration.json.
    /// </summary>
    public class UpdaterConfiguration
    {
        public int ProcessId { get; set; }
        public string ServiceFileName { get; set; }
        public string ServiceName { get; set; }
        public Version ServiceVersion { get; set; }
        public string OnlineUpdateUrl { get; set; }
        public string ServiceUpdateSourceDirectory { get; set; }
        public bool UseBetaVersion { get; set; }
    }
}
