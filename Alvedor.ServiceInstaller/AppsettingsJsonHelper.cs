/*
 * Reads and writes entries of a JSON settings file through IConfigurationHelper, addressing nested
 * values with colon-separated names such as "Section:Key". The constructor parses the file once
 * into an in-memory JObject, but only if the file exists. Reads and writes then work only on that
 * object, and nothing reaches disk until Save rewrites the whole file.
 */
using Alvedor.ServiceInstaller.ServiceConfiguration;
using Newtonsoft.Json.Linq;
using System;
using System.IO;

namespace Alvedor.ServiceInstaller
{
    internal class AppsettingsJsonHelper : IConfigurationHelper
    {
        private bool AppsettingsConfigExists => File.Exists(_filename);

        private readonly string _filename;
        /// <summary>
        /// Stays null when the file was missing at construction, so ReadAppSettingsEntry,
        /// SetAppSettingsEntry and Save all depend on the file having existed then.
        /// </summary>
        private JObject _jObject;

        public AppsettingsJsonHelper(string configFilePath)
        {
            _filename = configFilePath;

            if (AppsettingsConfigExists)
                LoadJson();
        }

        private void LoadJson()
        {
            var json = File.ReadAllText(_filename);
            _jObject = JObject.Parse(json);
            if (_jObject == null)
                throw new Exception("Json Configuration nicht in "  +_filename + " gefunden!");
        }

        public object ReadAppSettingsEntry(ConfigurationEntry conf)
        {
            // A name like "Logging:Level" reads _jObject["Logging"]["Level"]. If "Logging" is
            // missing, the null-conditional gives a null token, which then throws as a missing key
            // below.
            var properties = conf.ConfigPropertyName.Split(':');
            JToken jToken;
            
            if (properties.Length == 2)
                jToken = _jObject[properties[0]]?[properties[1]];
            else if (properties.Length > 2)
                throw new NotImplementedException(conf.ConfigPropertyName + " Es werden nur nur Configproperties mit einer maximalen tiefe von 2 unterstüztzt.");
            else
                jToken = _jObject[conf.ConfigPropertyName];

            if (jToken == null)
                throw new Exception("Key "  +conf.ConfigPropertyName + " nicht in "  +_filename + " gefunden!");

            return jToken;
        }

        public void SetAppSettingsEntry(ConfigurationEntry conf, object text)
        {
            // Non-null values are stored in their string form, so a number written here is read
            // back as a JSON string.
            var properties = conf.ConfigPropertyName.Split(':');
            if (properties.Length == 2)
            {
                if (text == null)
                    _jObject[properties[0]][properties[1]] = null;
                else
                    _jObject[properties[0]][properties[1]] = text.ToString();
            }
            else 
            {
                if (text == null)
                    _jObject[conf.ConfigPropertyName] = null;
                else
                    _jObject[conf.ConfigPropertyName] = text.ToString();
            }
        }

        public void Save()
        {
            File.WriteAllText(_filename, _jObject.ToString());
        }
    }
}
