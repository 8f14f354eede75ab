/*
 * An integer configuration entry with a name that can be set, a check for that name, and a
 * handler.
 */
namespace Alvedor.bnNETServiceBasics.Settings.Contracts
{
    public interface IBnWinConfigInt
    {
        int Value { get; }
        void HandleMyConfiguration();
        void SetName(string name);
        bool IsNameSet { get; }
    }
}
