/*
 * Name, description and display name strings for a Windows service.
 */
namespace Alvedor.bnNETServiceBasics.Settings.Contracts
{
    public interface IWindowsServiceSettings
    {
        string ServiceName { get; set; }
        string ServiceDescription { get; set; }
        string ServiceDisplayName { get; set; }
    }
}
