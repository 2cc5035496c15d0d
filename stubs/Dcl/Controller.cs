// Stand-in for the controller client library: the robot controller, simulated by a folder of
// this machine (state, user rights, storage, folders, mastership, restarts).
using System;
using System.Collections.Generic;
using System.Linq;

namespace DRAVEVIO.Robotics.Dcl
{
    /// <summary>
    /// Reads state and rights from DclBase.LoadSettings on each call and builds paths from
    /// DclBase.ControllerUrl. Mastership and restart calls only write a NetTrace line.
    /// </summary>
    public class Controller : IDisposable
    {
        public enum StateType { Motoroff, Motoron }

        public enum RestartModeType { Warm, Cold, Program }

        /// <summary>A user right granted by the controller.</summary>
        public class Grant
        {
            internal Grant()
            {
            }
        }

        public StateType State
        {
            get
            {
                string state = (string)DclBase.LoadSettings().Root.Element("State").Attribute("value");
                return (StateType)Enum.Parse(typeof(StateType), state);
            }
        }

        public Grant CheckUASRights(string name)
        {
            bool granted = DclBase.LoadSettings().Root.Elements("Grant")
                .Any(g => (string)g.Attribute("name") == name);
            return granted ? new Grant() : null;
        }

        public List<StorageDeviceInfo> GetStorageDevices()
        {
            return new List<StorageDeviceInfo>
            {
                new StorageDeviceInfo { Name = DclBase.ControllerUrl, Type = StorageDeviceType.Controller },
                new StorageDeviceInfo { Name = DclBase.ControllerUrl + "/HOME", Type = StorageDeviceType.FIXED_DRIVE }
            };
        }

        public void GetEnvVariable(string name, ref string value)
        {
            if (name != "HOME" && name != "RELEASE")
            {
                throw new GeneralException(ReturnCodeRobAPI.rrNotExist, "No environment variable " + name);
            }
            value = DclBase.ControllerUrl + "/" + name;
        }

        public void RequestMaster(MastershipResource resource)
        {
            NetTrace.Write("Mastership requested: " + resource + "\n");
        }

        public void ReleaseMaster(MastershipResource resource)
        {
            NetTrace.Write("Mastership released: " + resource + "\n");
        }

        public void Restart(RestartModeType mode)
        {
            NetTrace.Write("Controller restart: " + mode + "\n");
        }

        public void Dispose()
        {
        }
    }
}
