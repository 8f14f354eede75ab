/*
 * A string configuration entry for the BnWin mandant, with a configuration name that can be set.
 */
namespace Alvedor.bnNETServiceBasics.Settings.Contracts
{
    public interface IBnWinMandantConfigName : IBnWinConfigString
    {
        string BnWinMandantConfigName { get; set; }
    }
}
