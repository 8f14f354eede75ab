/*
 * A string configuration entry with a name that can be set, a flag marking it obligatory, and a
 * way to override the configured value.
 */
namespace Alvedor.bnNETServiceBasics.Settings.Contracts
{
    public interface IBnWinConfigString
    {
        string Value { get; }
        void HandleMyConfiguration();
        void SetName(string name);
        bool IsNameSet { get; }
        bool IsObligatory { get; }
        void OverrideConfiguredValue(string value);
    }
}
