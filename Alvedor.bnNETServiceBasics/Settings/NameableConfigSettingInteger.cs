using System.Configuration;
using System.Globalization;
using Alvedor.bnNETServiceBasics.Logging.Contracts;
using Alvedor.bnNETServiceBasics.Settings.Contracts;

namespace Alvedor.bnNETServiceBasics.Settings
{
    /// <summary>
    /// Integer setting read under the name given by SetName; a subclass sets DefaultValue and its
    /// bounds.
    /// </summary>
    public abstract class NameableConfigSettingInteger : ConfigSettingBase, IBnWinConfigInt
    {
        private string _name;

        public int DefaultValue { get; protected set; }
        public int Value { get; private set; }
        public bool IsNameSet => !string.IsNullOrEmpty(_name);

        protected NameableConfigSettingInteger(IServiceBasicsLogger logger) : base(logger)
        {
        }

        public void SetName(string name) => _name = name;

        public abstract void HandleMyConfiguration();

        /// <summary>
        /// A missing key gives DefaultValue; a value outside min..max is refused.
        /// </summary>
        protected void HandleMyConfiguration(int min, int max)
        {
            var value = ReadSetting(_name, DefaultValue, v => int.Parse(v, CultureInfo.InvariantCulture));
            if (value < min || value > max)
                throw new ConfigurationErrorsException($"Setting '{_name}': {value} lies outside {min}..{max}.");

            Value = value;
            Logger.LogDebug("{0} = {1}", _name, Value);
        }
    }
}
