// Stand-in for the controller client library: the connection to the controller. The simulated
// controller is a folder of this machine; setting ControllerUrl loads a fresh state from it.
using System;
using System.IO;
using System.Xml.Linq;
using DRAVEVIO.Robotics.Dcl.Cfg;

namespace DRAVEVIO.Robotics.Dcl
{
    public class DclBase
    {
        /// <summary>The environment variable that names the controller folder at start.</summary>
        public const string ControllerVariable = "DCL_CONTROLLER_DIR";

        static string _controllerUrl;

        static DclBase()
        {
            string folder = Environment.GetEnvironmentVariable(ControllerVariable);
            if (!string.IsNullOrEmpty(folder))
            {
                ControllerUrl = folder;
            }
        }

        public static string ControllerUrl
        {
            get { return _controllerUrl; }
            set
            {
                _controllerUrl = Path.GetFullPath(value).TrimEnd('/');
                CfgDatabase.Current = CfgDatabase.Load(_controllerUrl);
            }
        }

        internal static string SettingsFile
        {
            get { return ControllerUrl + "/settings.xml"; }
        }

        internal static XDocument LoadSettings()
        {
            return XDocument.Load(SettingsFile);
        }
    }

    public enum MastershipResource { Cfg, Edit }

    public enum StorageDeviceType { Controller, FIXED_DRIVE }

    public class StorageDeviceInfo
    {
        public string Name { get; internal set; }
        public StorageDeviceType Type { get; internal set; }
    }

    public enum RobObjectInfoType { Instance, controllerRuntimeInfo, taskRuntimeInfo, Safety, ROT_SafetyBoard }

    public struct ResourceID
    {
        public ResourceID(string fileName, string id, string parentID) : this()
        {
            FileName = fileName;
            ID = id;
            ParentID = parentID;
        }

        public string FileName { get; private set; }
        public string ID { get; private set; }
        public string ParentID { get; private set; }
    }

    public class DclFileInfo
    {
        public string Name { get; internal set; }
    }

    public class DclXmlTextReader : System.Xml.XmlTextReader
    {
        public DclXmlTextReader(string path) : base(path)
        {
        }
    }
}
