/*
 * Base for string settings whose lookup name can change. HandleMyConfiguration reads the value
 * under the current Name and logs an error for an obligatory setting left empty, but keeps the
 * empty value rather than stopping. SetName does not reread, so a renamed setting keeps its old
 * value until HandleMyConfiguration runs again.
 */
using Alvedor.bnNETServiceBasics.Logging.Contracts;
using Alvedor.bnNETServiceBasics.Settings.Contracts;

namespace Alvedor.bnNETServiceBasics.Settings
{
    /// <summary>
    /// String setting read under a name that SetName may replace; OverrideConfiguredValue replaces
    /// the value read.
    /// </summary>
    public abstract class NameableConfigSettingString : ConfigSettingBase, IBnWinConfigString
    {
        protected string Name { get; private set; }

        public string Value { get; private set; }
        public bool IsNameSet => !string.IsNullOrEmpty(Name);
        public bool IsObligatory { get; }

        protected NameableConfigSettingString(IServiceBasicsLogger logger, string name, bool isObligatory) : base(logger)
        {
            Name = name;
            IsObligatory = isObligatory;
        }

        public void SetName(string name) => Name = name;

        public void HandleMyConfiguration()
        {
            Value = ReadSetting(Name);
            if (IsObligatory && string.IsNullOrEmpty(Value))
                Logger.LogError("Setting '{0}' must be configured!", Name);
        }

        public void OverrideConfiguredValue(string value)
        {
            // The warning is raised before the assignment so that it can show the old value beside
            // the new one. It is tagged SuppressConfigWarnings.OverrideValue.
            Warn(SuppressConfigWarnings.OverrideValue, "Value '{0}' of '{1}' overridden with '{2}'.", Value, Name, value);
            Value = value;
        }
    }
}
