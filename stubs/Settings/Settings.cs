// Stand-in for the pendant's settings service: properties read from, and the last folder stored
// in, the settings file of the controller folder.
using System;
using System.Linq;
using System.Xml.Linq;
using DRAVEVIO.Robotics.Dcl;

namespace DRAVEVIO.Robotics.Tps.Settings
{
    /// <summary>
    /// Reads attributes of the first matching element of DclBase's settings XML, empty when either
    /// is absent, and saves LastPath back to DclBase.SettingsFile.
    /// </summary>
    public enum UASViewLevelTypes { Information, Advanced, FULL }

    public class TpsFPSystemSettings
    {
        public TpsFPSystemSettings(string path)
        {
        }

        public string GetProperty(string element, string attribute)
        {
            XElement found = DclBase.LoadSettings().Root.Elements(element).FirstOrDefault();
            return found == null ? string.Empty : (string)found.Attribute(attribute) ?? string.Empty;
        }
    }

    public class FPConfigurationSysSettings : IDisposable
    {
        public string DefaultPath
        {
            get { return new TpsFPSystemSettings(string.Empty).GetProperty("FPConfiguration", "DefaultPath"); }
        }

        public string LastPath
        {
            get { return new TpsFPSystemSettings(string.Empty).GetProperty("FPConfiguration", "LastPath"); }
        }

        public void SetAndStoreLastPath(string path)
        {
            XDocument settings = DclBase.LoadSettings();
            settings.Root.Element("FPConfiguration").SetAttributeValue("LastPath", path);
            settings.Save(DclBase.SettingsFile);
        }

        public void Dispose()
        {
        }
    }
}
