/*
 * A string configuration entry for the BnWin user, with a configuration name that can be set.
 */
namespace Alvedor.bnNETServiceBasics.Settings.Contracts
{
    public interface IBnWinBenutzerConfigName : IBnWinConfigString
    {
        string BnWinBenutzerConfigName { get; set; }
    }
}
