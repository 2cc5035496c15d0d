// Stand-in for the robot controller's configuration database: the schema (schema.xml) and one
// <TOPIC>.cfg per topic read from the controller folder into memory, and the .cfg file format.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;

namespace DRAVEVIO.Robotics.Dcl.Cfg
{
    /// <summary>
    /// Load builds topics, types and parameters from schema.xml, then merges each existing
    /// TOPIC.cfg in New mode. Parse requires a first line of TOPIC:CFG_1.0, joins lines ending in a
    /// backslash, switches type on lines ending in a colon, and reads each line starting with a
    /// dash as pairs of -Name and value. Each value is checked with Accepts, and missing ones take
    /// their defaults. Every error is a GeneralException carrying the path. Write emits four pairs
    /// per line, quoting strings and empty values, so six parameters give one line ending in a
    /// backslash and then one line of two pairs.
    /// </summary>
    internal class ParamDef
    {
        public CfgParameterInfo Info;
        public string Default = string.Empty;
        public bool Required;
        public double? Min;
        public double? Max;
        public CfgValueInfo[] Values;

        /// <summary>Type, range and predefined-only checks of a value.</summary>
        public bool Accepts(string value)
        {
            switch (Info.ValueType)
            {
                case CfgParameterInfo.ValuesType.INTEGER:
                    long l;
                    if (!long.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out l) || !InRange(l))
                        return false;
                    break;
                case CfgParameterInfo.ValuesType.REAL:
                    double d;
                    if (!double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out d) || !InRange(d))
                        return false;
                    break;
                case CfgParameterInfo.ValuesType.BOOL:
                    if (value != "TRUE" && value != "FALSE")
                        return false;
                    break;
            }
            return Info.ValueSupport != CfgParameterInfo.ValuesSupportType.PredefinedOnly
                || Values.Any(v => v.Value == value);
        }

        bool InRange(double value)
        {
            return (Min == null || value >= Min) && (Max == null || value <= Max);
        }
    }

    internal class TypeDef
    {
        public string Name;
        public TopicDef Topic;
        public bool AddRemove;
        public RobObjectInfoType Kind;
        public HashSet<string> Protected;
        public List<ParamDef> Params = new List<ParamDef>();
        public List<InstanceData> Instances = new List<InstanceData>();

        public string Url
        {
            get { return Topic.Name + "/" + Name; }
        }

        public ParamDef Param(string name)
        {
            return Params.FirstOrDefault(p => p.Info.Name == name);
        }

        public InstanceData Find(string name)
        {
            return Instances.FirstOrDefault(i => i.Name == name);
        }

        public InstanceData Add(Dictionary<string, string> values)
        {
            InstanceData data = new InstanceData { Type = this, Values = values };
            data.WriteProtected = Protected.Contains(data.Name);
            Instances.Add(data);
            return data;
        }
    }

    internal class TopicDef
    {
        public string Name;
        public CfgDomainInfo Info;
        public List<TypeDef> Types = new List<TypeDef>();
        public CfgTypeInfo[] TypeInfos;
    }

    internal class InstanceData
    {
        public TypeDef Type;
        public Dictionary<string, string> Values;
        public bool WriteProtected;

        public string Name
        {
            get
            {
                string name;
                return Values.TryGetValue("Name", out name) ? name : string.Empty;
            }
        }
    }

    /// <summary>The instances a .cfg file holds, checked against the schema.</summary>
    internal class CfgFile
    {
        public TopicDef Topic;
        public List<KeyValuePair<TypeDef, Dictionary<string, string>>> Instances =
            new List<KeyValuePair<TypeDef, Dictionary<string, string>>>();
    }

    internal class CfgDatabase
    {
        public const string Version = "CFG_1.0";

        public static CfgDatabase Current;

        public List<TopicDef> Topics = new List<TopicDef>();

        public static CfgDatabase Load(string folder)
        {
            CfgDatabase db = new CfgDatabase();
            string texts = folder + "/RELEASE/language/<lang>/syspar_texts.xml";
            foreach (XElement topicElement in XDocument.Load(folder + "/schema.xml").Root.Elements("Topic"))
            {
                TopicDef topic = new TopicDef { Name = (string)topicElement.Attribute("name") };
                topic.Info = new CfgDomainInfo
                {
                    Type = (CfgDomainType)Enum.Parse(typeof(CfgDomainType), topic.Name),
                    ResourceID = new ResourceID(texts, topic.Name, topic.Name)
                };
                foreach (XElement typeElement in topicElement.Elements("Type"))
                {
                    topic.Types.Add(ReadType(typeElement, topic, texts));
                }
                topic.TypeInfos = topic.Types.Select(t => new CfgTypeInfo
                {
                    Name = t.Name,
                    Url = t.Url,
                    ResourceID = new ResourceID(texts, t.Name, t.Name),
                    AddRemoveInstance = t.AddRemove,
                    DomainInfo = topic.Info
                }).ToArray();
                db.Topics.Add(topic);
            }
            foreach (TopicDef topic in db.Topics)
            {
                string file = folder + "/" + topic.Name + ".cfg";
                if (File.Exists(file))
                {
                    db.Merge(db.Parse(file), CfgLoadMode.New);
                }
            }
            return db;
        }

        static TypeDef ReadType(XElement element, TopicDef topic, string texts)
        {
            TypeDef type = new TypeDef
            {
                Name = (string)element.Attribute("name"),
                Topic = topic,
                AddRemove = (bool?)element.Attribute("addRemove") ?? true,
                Kind = (RobObjectInfoType)Enum.Parse(typeof(RobObjectInfoType), (string)element.Attribute("kind") ?? "Instance"),
                Protected = new HashSet<string>(((string)element.Attribute("protected") ?? string.Empty)
                    .Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            };
            foreach (XElement p in element.Elements("Param"))
            {
                ParamDef param = new ParamDef
                {
                    Info = new CfgParameterInfo
                    {
                        Name = (string)p.Attribute("name"),
                        ResourceID = new ResourceID(texts, (string)p.Attribute("name"), (string)p.Attribute("name")),
                        ValueType = Parse<CfgParameterInfo.ValuesType>(p, "type", "STRING"),
                        ValueSupport = Parse<CfgParameterInfo.ValuesSupportType>(p, "support", "AlphaNum"),
                        ModifyOptions = Parse<CfgParameterInfo.ModifyOptionsType>(p, "modify", "Immediately")
                    },
                    Default = (string)p.Attribute("default") ?? string.Empty,
                    Required = (bool?)p.Attribute("required") ?? false,
                    Min = (double?)p.Attribute("min"),
                    Max = (double?)p.Attribute("max")
                };
                IEnumerable<XElement> values = p.Elements("Value");
                if (param.Info.ValueType == CfgParameterInfo.ValuesType.BOOL)
                {
                    values = new[] { new XElement("Value", "TRUE"), new XElement("Value", "FALSE") };
                }
                param.Values = values.Select(v => new CfgValueInfo(v.Value)
                {
                    ResourceID = new ResourceID(texts, v.Value, v.Value),
                    Selectable = (bool?)v.Attribute("selectable") ?? true
                }).ToArray();
                type.Params.Add(param);
            }
            return type;
        }

        static T Parse<T>(XElement element, string attribute, string fallback)
        {
            return (T)Enum.Parse(typeof(T), (string)element.Attribute(attribute) ?? fallback);
        }

        public TopicDef FindTopic(CfgDomainType type)
        {
            return Topics.First(t => t.Info.Type == type);
        }

        public TypeDef FindType(string url)
        {
            TypeDef type = Topics.SelectMany(t => t.Types).FirstOrDefault(t => t.Url == url);
            if (type == null)
            {
                throw new GeneralException(ReturnCodeRobAPI.rrNotExist, "No type " + url);
            }
            return type;
        }

        /// <summary>Reads a .cfg file and checks it against the schema, loading nothing.</summary>
        public CfgFile Parse(string path)
        {
            if (!File.Exists(path))
            {
                throw Fault(ReturnCodeRobAPI.CFG_INCORRECT_FILENAME_OR_PATH, path, "no such file");
            }
            string[] lines = File.ReadAllLines(path);
            string[] header = lines.Length > 0 ? lines[0].Split(':') : new string[0];
            CfgFile file = new CfgFile();
            file.Topic = header.Length > 1 && header[1] == Version ? Topics.FirstOrDefault(t => t.Name == header[0]) : null;
            if (file.Topic == null)
            {
                throw Fault(ReturnCodeRobAPI.ERR_CFG_CFG_VERSION_ERROR, path, "bad first line");
            }
            TypeDef type = null;
            StringBuilder logical = new StringBuilder();
            for (int i = 1; i < lines.Length; i++)
            {
                string line = lines[i].Trim();
                if (line.EndsWith("\\"))
                {
                    logical.Append(line.TrimEnd('\\')).Append(' ');
                    continue;
                }
                line = logical.Append(line).ToString().Trim();
                logical.Clear();
                if (line.Length == 0 || line.StartsWith("#"))
                {
                    continue;
                }
                if (!line.StartsWith("-") && line.EndsWith(":"))
                {
                    string name = line.TrimEnd(':');
                    type = file.Topic.Types.FirstOrDefault(t => t.Name == name);
                    if (type == null)
                    {
                        throw Fault(ReturnCodeRobAPI.rrNotExist, path, "unknown type " + name);
                    }
                    continue;
                }
                if (type == null || !line.StartsWith("-"))
                {
                    throw Fault(ReturnCodeRobAPI.ERR_CFG_SYNTAX_MISS_END_OF_LINE, path, "line " + (i + 1));
                }
                file.Instances.Add(new KeyValuePair<TypeDef, Dictionary<string, string>>(type, ReadInstance(type, line, path)));
            }
            return file;
        }

        static Dictionary<string, string> ReadInstance(TypeDef type, string line, string path)
        {
            List<string> tokens = Tokenize(line, path);
            Dictionary<string, string> values = new Dictionary<string, string>();
            for (int i = 0; i < tokens.Count; i += 2)
            {
                if (!IsParamName(tokens[i]))
                {
                    throw Fault(ReturnCodeRobAPI.ERR_CFG_SYNTAX_MISSING_COMMA, path, "value without parameter: " + tokens[i]);
                }
                ParamDef param = type.Param(tokens[i].Substring(1));
                if (param == null)
                {
                    throw Fault(ReturnCodeRobAPI.rrNotExist, path, "unknown parameter " + tokens[i]);
                }
                if (i + 1 >= tokens.Count || IsParamName(tokens[i + 1]))
                {
                    throw Fault(ReturnCodeRobAPI.ERR_CFG_SYNTAX_EMPTY_ATTR, path, "no value for " + tokens[i]);
                }
                string value = tokens[i + 1].Trim('"');
                if (!param.Accepts(value))
                {
                    throw Fault(ReturnCodeRobAPI.ERR_CFG_SYNTAX_ILLEGAL_ATTR_NO, path, "value " + value + " of " + tokens[i]);
                }
                values[param.Info.Name] = value;
            }
            Dictionary<string, string> instance = new Dictionary<string, string>();
            foreach (ParamDef param in type.Params)
            {
                if (param.Required && !values.ContainsKey(param.Info.Name))
                {
                    throw Fault(ReturnCodeRobAPI.ERR_CFG_SYNTAX_MISS_ATTR, path, "missing -" + param.Info.Name);
                }
                instance[param.Info.Name] = values.ContainsKey(param.Info.Name) ? values[param.Info.Name] : param.Default;
            }
            return instance;
        }

        /// <summary>Splits a line into parameter names and values; quoted values keep their quotes.</summary>
        static List<string> Tokenize(string line, string path)
        {
            List<string> tokens = new List<string>();
            int i = 0;
            while (i < line.Length)
            {
                if (char.IsWhiteSpace(line[i]))
                {
                    i++;
                    continue;
                }
                int end;
                if (line[i] == '"')
                {
                    end = line.IndexOf('"', i + 1);
                    if (end == -1)
                    {
                        throw Fault(ReturnCodeRobAPI.ERR_CFG_SYNTAX_MISS_END_OF_LINE, path, "unclosed quote");
                    }
                    end++;
                }
                else
                {
                    end = i;
                    while (end < line.Length && !char.IsWhiteSpace(line[end]))
                    {
                        end++;
                    }
                }
                tokens.Add(line.Substring(i, end - i));
                i = end;
            }
            return tokens;
        }

        static bool IsParamName(string token)
        {
            return token.Length > 1 && token[0] == '-' && char.IsLetter(token[1]);
        }

        static GeneralException Fault(ReturnCodeRobAPI code, string path, string what)
        {
            return new GeneralException(code, path + ": " + what);
        }

        /// <summary>New adds only instances whose Name is new; Replace also overwrites same-named ones.</summary>
        public void Merge(CfgFile file, CfgLoadMode mode)
        {
            foreach (KeyValuePair<TypeDef, Dictionary<string, string>> instance in file.Instances)
            {
                InstanceData existing = instance.Key.Find(instance.Value["Name"]);
                if (existing == null)
                {
                    instance.Key.Add(instance.Value);
                }
                else if (mode == CfgLoadMode.Replace)
                {
                    existing.Values = instance.Value;
                }
            }
        }

        public void Write(TopicDef topic, string path)
        {
            string folder = Path.GetDirectoryName(path);
            if (string.IsNullOrEmpty(Path.GetFileName(path)) || string.IsNullOrEmpty(folder) || !Directory.Exists(folder))
            {
                throw Fault(ReturnCodeRobAPI.CFG_INCORRECT_FILENAME_OR_PATH, path, "no such folder");
            }
            StringBuilder text = new StringBuilder();
            text.Append(topic.Name).Append(':').Append(Version).Append(":1:0::\n");
            foreach (TypeDef type in topic.Types.Where(t => t.Instances.Count > 0))
            {
                text.Append("#\n").Append(type.Name).Append(":\n");
                foreach (InstanceData instance in type.Instances)
                {
                    List<string> pairs = type.Params.Select(p => "-" + p.Info.Name + " " + Quote(p, instance.Values[p.Info.Name])).ToList();
                    for (int i = 0; i < pairs.Count; i += 4)
                    {
                        text.Append("    ").Append(string.Join(" ", pairs.Skip(i).Take(4)));
                        text.Append(i + 4 < pairs.Count ? " \\\n" : "\n");
                    }
                }
            }
            try
            {
                File.WriteAllText(path, text.ToString());
            }
            catch (Exception ex)
            {
                throw new GeneralException(ReturnCodeRobAPI.CFG_INCORRECT_FILENAME_OR_PATH, path + ": " + ex.Message, ex);
            }
        }

        static string Quote(ParamDef param, string value)
        {
            return param.Info.ValueType == CfgParameterInfo.ValuesType.STRING || value.Length == 0 ? "\"" + value + "\"" : value;
        }
    }
}
