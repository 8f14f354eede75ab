/*
 * Basic service settings: login info, a flag for own base data, named string entries for user,
 * mandant and path, and a handler for the configured path.
 */
namespace Alvedor.bnNETServiceBasics.Settings.Contracts
{
    public interface IBasicServiceSettings
    {
        string LoginInfo { get; }
        bool BnWinEigeneGrunddaten { get; }
        IBnWinBenutzerConfigName BnWinBenutzer { get; }
        IBnWinMandantConfigName BnWinMandant { get; }
        IBnWinPathConfigName BnWinPath { get; }
        void HandleConfiguredBnWinPath();
    }
}
