// Stand-in for the controller's configuration client library: the descriptions of topics,
// types, instances, parameters and values that its calls hand out.
using DRAVEVIO.Robotics.Dcl;

namespace DRAVEVIO.Robotics.Dcl.Cfg
{
    /// <summary>
    /// Holders the Cfg classes hand out; CfgInstanceInfo reads its name, kind and write state live
    /// from the shared InstanceData, so a rename through SetParameter shows in every info for that
    /// instance.
    /// </summary>
    public enum CfgDomainType { EIO, SIO, MOC, SYS, Internal }

    public enum CfgLoadMode { New, Replace }

    public class CfgDomainInfo
    {
        public CfgDomainType Type { get; internal set; }
        public ResourceID ResourceID { get; internal set; }
    }

    public struct CfgTypeInfo
    {
        public string Name { get; set; }
        public string Url { get; set; }
        public ResourceID ResourceID { get; internal set; }
        public bool AddRemoveInstance { get; internal set; }
        public CfgDomainInfo DomainInfo { get; internal set; }
        public object ParentTypeOfDevice { get; set; }
    }

    public class CfgInstanceInfo
    {
        internal CfgInstanceInfo(InstanceData data, CfgTypeInfo typeInfo)
        {
            Data = data;
            TypeInfo = typeInfo;
        }

        internal InstanceData Data { get; private set; }
        public CfgTypeInfo TypeInfo { get; private set; }
        public string Name { get { return Data.Name; } }
        public RobObjectInfoType InstanceType { get { return Data.Type.Kind; } }
        public bool WriteEnabled { get { return !Data.WriteProtected; } }
    }

    public struct CfgParameterInfo
    {
        public enum ValuesType { STRING, INTEGER, REAL, BOOL }

        public enum ValuesSupportType { AlphaNum, PredefinedOnly }

        public enum ModifyOptionsType { None, Immediately, OnWarmStart, OnNextStartup }

        public string Name { get; internal set; }
        public ResourceID ResourceID { get; internal set; }
        public ValuesType ValueType { get; internal set; }
        public ValuesSupportType ValueSupport { get; internal set; }
        public ModifyOptionsType ModifyOptions { get; internal set; }
    }

    public struct CfgValueInfo
    {
        public CfgValueInfo(string value) : this()
        {
            Value = value;
            ResourceID = new ResourceID(string.Empty, null, value);
            Selectable = true;
        }

        public string Value { get; private set; }
        public ResourceID ResourceID { get; internal set; }
        public bool Selectable { get; internal set; }

        public static bool IsEmpty(CfgValueInfo info)
        {
            return string.IsNullOrEmpty(info.Value);
        }
    }
}
