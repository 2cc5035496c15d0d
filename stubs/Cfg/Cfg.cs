// Stand-in for the controller's configuration client library: topics, types and instances of
// the simulated controller's configuration database (CfgDatabase), and .cfg file load and save.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace DRAVEVIO.Robotics.Dcl.Cfg
{
    /// <summary>
    /// Every class here works on the shared CfgDatabase.Current, so that database must be set
    /// before any of them is built. Cfg lists topics and parses or merges .cfg files. CfgDomain
    /// clears or writes one topic, and CfgType lists, creates (as NewInstance1, NewInstance2 and so
    /// on, taking the first free name) and deletes the instances of one type. CfgInstance reads and
    /// writes the values of one instance directly in the database, so every wrapper of that
    /// instance sees a change at once. WriteCashedData restores the copy taken by CashData and
    /// throws if CashData was never called.
    /// </summary>
    public class Cfg : IDisposable
    {
        public CfgDomainInfo[] Domains
        {
            get { return CfgDatabase.Current.Topics.Select(t => t.Info).ToArray(); }
        }

        public void ValidateFile(string path, CfgLoadMode mode, out CfgDomainType type)
        {
            type = CfgDatabase.Current.Parse(path).Topic.Info.Type;
        }

        public void LoadFile(string path, CfgLoadMode mode)
        {
            CfgDatabase.Current.Merge(CfgDatabase.Current.Parse(path), mode);
        }

        public void Dispose()
        {
        }
    }

    public class CfgDomain : IDisposable
    {
        /// <summary>Device type and its template type, both ways: "OTHERTYPE,LabelParameter".</summary>
        public static Dictionary<string, string> _dictTemplateType = new Dictionary<string, string>
        {
            { "DEVICENET_DEVICE", "DEVICENET_DEVICE_TEMPLATE,Label" },
            { "DEVICENET_DEVICE_TEMPLATE", "DEVICENET_DEVICE,Label" },
            { "ETHERNETIP_DEVICE", "ETHERNETIP_DEVICE_TEMPLATE,Label" },
            { "ETHERNETIP_DEVICE_TEMPLATE", "ETHERNETIP_DEVICE,Label" }
        };

        readonly TopicDef _topic;

        public CfgDomain(CfgDomainInfo info)
        {
            _topic = CfgDatabase.Current.FindTopic(info.Type);
        }

        public CfgTypeInfo[] Types
        {
            get { return _topic.TypeInfos; }
        }

        public void Reset()
        {
            foreach (TypeDef type in _topic.Types)
            {
                type.Instances.Clear();
            }
        }

        public void SaveAs(string path)
        {
            CfgDatabase.Current.Write(_topic, path);
        }

        public void Dispose()
        {
        }
    }

    public class CfgType : IDisposable
    {
        readonly TypeDef _type;

        public CfgType(CfgTypeInfo info)
        {
            Info = info;
            _type = CfgDatabase.Current.FindType(info.Url);
        }

        public CfgTypeInfo Info { get; private set; }

        public CfgInstanceInfo[] Instances
        {
            get { return _type.Instances.Select(i => new CfgInstanceInfo(i, Info)).ToArray(); }
        }

        public void CreateInstance(out CfgInstanceInfo info)
        {
            Dictionary<string, string> values = _type.Params.ToDictionary(p => p.Info.Name, p => p.Default);
            int n = 1;
            while (_type.Find("NewInstance" + n) != null)
            {
                n++;
            }
            values["Name"] = "NewInstance" + n;
            info = new CfgInstanceInfo(_type.Add(values), Info);
        }

        public void DeleteInstance(string name)
        {
            if (_type.Instances.RemoveAll(i => i.Name == name) == 0)
            {
                throw new GeneralException(ReturnCodeRobAPI.rrNotExist, "No instance " + name + " of " + _type.Name);
            }
        }

        public void ValidateInstanceDelete(string name)
        {
            InstanceData instance = _type.Find(name);
            if (instance != null && instance.WriteProtected)
            {
                throw new GeneralException(ReturnCodeRobAPI.rrNoAccRights, name + " is write-protected");
            }
        }

        public void Dispose()
        {
        }
    }

    public class CfgInstance : IDisposable
    {
        InstanceData _data;
        Dictionary<string, string> _cache;

        public CfgInstance(CfgInstanceInfo info)
        {
            Info = info;
            _data = info.Data;
        }

        public CfgInstanceInfo Info { get; private set; }

        public CfgParameterInfo[] Parameters
        {
            get { return _data.Type.Params.Select(p => p.Info).ToArray(); }
        }

        ParamDef Param(CfgParameterInfo info)
        {
            if (_data == null)
            {
                throw new ObjectDisposedException(Info.Name, "The instance was released");
            }
            ParamDef param = _data.Type.Param(info.Name);
            if (param == null)
            {
                throw new GeneralException(ReturnCodeRobAPI.rrNotExist, _data.Type.Name + " has no parameter " + info.Name);
            }
            return param;
        }

        public void GetParameter(CfgParameterInfo info, out string value)
        {
            string name = Param(info).Info.Name;
            value = _data.Values[name];
        }

        public void SetParameter(ref CfgParameterInfo info, string value)
        {
            ParamDef param = Param(info);
            using (Controller controller = new Controller())
            {
                if (controller.CheckUASRights("UAS_CFG_WRITE") == null || _data.WriteProtected)
                {
                    throw new GeneralException(ReturnCodeRobAPI.rrNoAccRights, "No write access to " + Info.Name);
                }
            }
            if (!param.Accepts(value))
            {
                throw new GeneralException(ReturnCodeRobAPI.ERR_CFG_SYNTAX_ILLEGAL_ATTR_NO, value + " is refused by " + info.Name);
            }
            if (info.Name == "Name" && NameTaken(value))
            {
                throw new GeneralException(ReturnCodeRobAPI.rrDuplicateString, value + " is used by another instance");
            }
            _data.Values[info.Name] = value;
        }

        public void SetParameter(ref CfgParameterInfo info, string value, string offsetType, string offsetValue)
        {
            SetParameter(ref info, value);
        }

        public void CashData()
        {
            _cache = new Dictionary<string, string>(_data.Values);
        }

        public void WriteCashedData()
        {
            _data.Values = new Dictionary<string, string>(_cache);
        }

        public CfgValueInfo[] GetPredefinedValues(ref CfgParameterInfo info)
        {
            return Param(info).Values;
        }

        public CfgValueInfo[] GetPredefinedValue(ref CfgParameterInfo info, string value)
        {
            CfgParameterInfo.ValuesType type = info.ValueType;
            return Param(info).Values.Where(v => v.Value == value || (type == CfgParameterInfo.ValuesType.INTEGER
                || type == CfgParameterInfo.ValuesType.REAL) && Number(v.Value) != null && Number(v.Value) == Number(value)).ToArray();
        }

        static double? Number(string text)
        {
            double d;
            return double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out d) ? d : (double?)null;
        }

        public bool IsInputRequired(ref CfgParameterInfo info)
        {
            return Param(info).Required;
        }

        public bool IsValidValue(ref CfgParameterInfo info, string value)
        {
            return Param(info).Accepts(value);
        }

        public bool IsValidInstanceAdd(bool add, string name)
        {
            return !string.IsNullOrEmpty(name) && !NameTaken(name);
        }

        /// <summary>Whether another instance of the type has this name.</summary>
        bool NameTaken(string name)
        {
            return _data.Type.Instances.Any(i => i != _data && i.Name == name);
        }

        public bool IsValidInstanceDelete(bool delete, string name)
        {
            InstanceData instance = _data.Type.Find(name);
            return instance != null && !instance.WriteProtected;
        }

        /// <summary>Canonical text of a value for its value type; throws for text it cannot read.</summary>
        public static string AdjustValueString(CfgParameterInfo info, string value)
        {
            string text = value.Trim();
            switch (info.ValueType)
            {
                case CfgParameterInfo.ValuesType.INTEGER:
                    return long.Parse(text, NumberStyles.Integer, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture);
                case CfgParameterInfo.ValuesType.REAL:
                    return double.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture).ToString("R", CultureInfo.InvariantCulture);
                case CfgParameterInfo.ValuesType.BOOL:
                    switch (text.ToUpperInvariant())
                    {
                        case "TRUE": case "1": case "-1": return "TRUE";
                        case "FALSE": case "0": return "FALSE";
                    }
                    throw new FormatException(value + " is not a BOOL");
                default:
                    return value;
            }
        }

        /// <summary>Releases the instance: its parameters can no longer be read or written.</summary>
        public void Dispose()
        {
            _data = null;
        }
    }
}
