/*
 * A string configuration entry for the BnWin path, with a configuration name that can be set.
 */
namespace Alvedor.bnNETServiceBasics.Settings.Contracts
{
    public interface IBnWinPathConfigName : IBnWinConfigString
    {
        string BnWinPathConfigName { get; set; }
    }
}
