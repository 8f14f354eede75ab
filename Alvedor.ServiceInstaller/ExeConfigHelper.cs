/*
 * Reads and writes the appSettings entries of an XML .exe.config file through
 * IConfigurationHelper. The constructor loads the document only when the file exists and keeps a
 * reference to its configuration/appSettings element. Lookups match the key attribute of child
 * elements, ignoring case. Changes stay in memory until Save writes the whole document back to the
 * same path.
 */
using Alvedor.ServiceInstaller.ServiceConfiguration;
using System;
using System.IO;
using System.Xml;
using System.Xml.Linq;

namespace Alvedor.ServiceInstaller
{
    internal class ExeConfigHelper : IConfigurationHelper
    {
        private bool ExeconfigExists => File.Exists(_filename);

        private readonly string _filename;
        private XDocument _exeConfigData;
        private XElement _appSettings;

        public ExeConfigHelper(string exeConfigPath)
        {
            _filename = exeConfigPath;

            if (ExeconfigExists)
                LoadXml();
        }

        /// <summary>
        /// Throws if the root is not &lt;configuration&gt; or if it has no &lt;appSettings&gt;
        /// child, so after a successful load _appSettings is set.
        /// </summary>
        private void LoadXml()
        {
            _exeConfigData = XDocument.Load(_filename);
            var configurationElement = _exeConfigData.Element("configuration");
            if (configurationElement == null)
            {
                throw new Exception("configuration nicht in "  +_filename + " gefunden!");
            }
            _appSettings = configurationElement.Element("appSettings");
            if (_appSettings == null)
            {
                throw new Exception("Keine appSettings in "  +_filename + " gefunden!");
            }
        }


        public object ReadAppSettingsEntry(ConfigurationEntry configurationEntry)
        {

            // Comments are skipped, as are elements without a key or value attribute. The first
            // element whose key matches wins.
            foreach (var node in _appSettings.Nodes())
            {
                if (node.NodeType == XmlNodeType.Comment)
                    continue;

                var xElement = (XElement)node;

                if (!xElement.HasAttributes)
                    continue;

                var keyAttribute = xElement.Attribute("key");

                if (keyAttribute == null)
                    continue;

                if (!keyAttribute.Value.Equals(configurationEntry.ConfigPropertyName, StringComparison.CurrentCultureIgnoreCase))
                    continue;

                var valueAttribute = xElement.Attribute("value");

                if (valueAttribute == null)
                    continue;

                return valueAttribute.Value;
            }
            // A missing key returns null here, rather than throwing as the JSON helper does.
            return null;
        }

        /// <summary>
        /// There are three outcomes. An existing entry gets the new value as a string, and a null
        /// value removes the matching element. A key not yet present is appended as an add element,
        /// unless the value is null, in which case nothing changes.
        /// </summary>
        public void SetAppSettingsEntry(ConfigurationEntry configurationEntry, object value)
        {
            XNode xNode = null;
            foreach (var node in _appSettings.Nodes())
            {
                if (node.NodeType == XmlNodeType.Comment)
                    continue;

                var xElement = (XElement)node;

                if (!xElement.HasAttributes)
                    continue;

                var keyAttribute = xElement.Attribute("key");

                if (keyAttribute == null)
                    continue;

                if (!keyAttribute.Value.Equals(configurationEntry.ConfigPropertyName, StringComparison.CurrentCultureIgnoreCase))
                    continue;

                var valueAttribute = xElement.Attribute("value");

                if (valueAttribute == null)
                    continue;

                if (value == null)
                {
                    xNode = node;
                    break;
                }

                valueAttribute.Value = value.ToString();
                return;
            }

            if (xNode == null && value != null)
            {
                var keyAttribute = new XAttribute("key", configurationEntry.ConfigPropertyName);
                var valueAttribute = new XAttribute("value", value.ToString());
                // The new element goes after the existing entries, with the key spelled exactly as
                // in ConfigPropertyName.
                _appSettings.Add(new XElement("add", keyAttribute, valueAttribute));
            }
            else
            {
                xNode?.Remove();
            }
        }

        public void Save()
        {
            _exeConfigData.Save(_filename);
        }
    }
}
