using System;
using System.Configuration;
using Alvedor.bnNETServiceBasics.Logging.Contracts;

namespace Alvedor.bnNETServiceBasics.Settings
{
    /// <summary>
    /// Reads settings from the appSettings of the service's App.config; logs the warnings that
    /// SuppressWarnings leaves on.
    /// </summary>
    public abstract class ConfigSettingBase
    {
        protected readonly IServiceBasicsLogger Logger;

        public SuppressConfigWarnings SuppressWarnings { get; set; }

        protected ConfigSettingBase(IServiceBasicsLogger logger)
        {
            Logger = logger;
        }

        protected string ReadSetting(string key)
        {
            var value = ConfigurationManager.AppSettings[key];
            if (value == null)
                Warn(SuppressConfigWarnings.NoConfig, "No configuration found for '{0}'.", key);
            return value;
        }

        /// <summary>
        /// A missing or empty value gives the default; a value that does not parse is refused with
        /// an exception naming the setting.
        /// </summary>
        protected T ReadSetting<T>(string key, T defaultValue, Func<string, T> parse)
        {
            var value = ReadSetting(key);
            if (string.IsNullOrWhiteSpace(value))
            {
                Warn(SuppressConfigWarnings.UsingDefaultValue, "Using default value '{0}' for '{1}'.", defaultValue, key);
                return defaultValue;
            }

            try
            {
                return parse(value.Trim());
            }
            catch (Exception e) when (e is FormatException || e is OverflowException)
            {
                throw new ConfigurationErrorsException($"Setting '{key}': '{value}' is no valid {typeof(T).Name}.", e);
            }
        }

        protected void Warn(SuppressConfigWarnings warning, string message, params object[] parameters)
        {
            if ((SuppressWarnings & warning) == 0)
                Logger.LogWarning(message, parameters);
        }
    }
}
