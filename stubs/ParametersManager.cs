// Stand-in for the host frame's parameters manager: the parameter models loaded from the
// plug-in's model files and resolved by paths such as MDL#x|CFG#y|PRM#z|ATB#a, typed attributes
// that raise a change event, displayed values that follow their values, and the factory reset
// of the offline model.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using ParametersManager.Valorizations;
using ParametersManager.Valorizations.Attributes;
using ParametersManager.Valorizations.Groups;
using ParametersManager.Valorizations.Model;
using ParametersManager.Valorizations.Parameters;
using Ps2ParametersManager;
using ModelAttribute = ParametersManager.Valorizations.Attributes.Attribute;

namespace ParametersManager.Valorizations
{
    public interface IElement
    {
        string Id { get; }
        string Path { get; }
        IElement Parent { get; }
        IElement GetChild(string key);
        IAttribute AsIAttribute();
    }

    /// <summary>
    /// Element of a model tree, reached from its parent by its key KIND#id.
    /// </summary>
    public class Element : IElement
    {
        private readonly string kind;
        private readonly Dictionary<string, Element> children = new Dictionary<string, Element>();

        public Element(string kind, string id)
        {
            this.kind = kind;
            Id = id;
        }

        public string Id { get; }

        public IElement Parent { get; private set; }

        public string Key
        {
            get { return kind + "#" + Id; }
        }

        public string Path
        {
            get { return Parent == null ? Key : Parent.Path + "|" + Key; }
        }

        public IElement GetChild(string key)
        {
            Element child;
            return children.TryGetValue(key, out child) ? child : null;
        }

        public IAttribute AsIAttribute()
        {
            return this as IAttribute;
        }

        public IAttribute GetAttribute(string id)
        {
            return GetChild("ATB#" + id) as IAttribute;
        }

        /// <summary>
        /// Resolves a path relative to this element; null when a key is missing.
        /// </summary>
        public IElement GetElement(string path)
        {
            IElement element = this;
            foreach (string key in path.Split('|'))
                element = element?.GetChild(key);
            return element;
        }

        public virtual void Add(Element child)
        {
            child.Parent = this;
            children[child.Key] = child;
        }

        public IEnumerable<T> Children<T>()
        {
            return children.Values.OfType<T>();
        }
    }
}

namespace ParametersManager.Valorizations.Attributes
{
    public interface IAttribute : IElement
    {
        event EventHandler ValueChanged;
        object AsObject();
        string AsString();
        bool AsBoolean();
        void ChangeFrom(object changeOwner, object newValue);
        void ChangeFromString(object changeOwner, string newValue);
    }

    public interface IExtendedAttribute : IAttribute
    {
    }

    /// <summary>
    /// Attribute keeping a value of one type; a new value is converted to that type, and a change
    /// raises ValueChanged with the change owner as sender.
    /// </summary>
    public class Attribute : Element, IAttribute
    {
        private readonly Type valueType;
        private readonly object factoryValue;
        private object value;

        public Attribute(string id, Type valueType, object initialValue)
            : base("ATB", id)
        {
            this.valueType = valueType;
            value = factoryValue = ConvertValue(initialValue);
        }

        public event EventHandler ValueChanged;

        public object AsObject()
        {
            return value;
        }

        public string AsString()
        {
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        public bool AsBoolean()
        {
            return Convert.ToBoolean(value, CultureInfo.InvariantCulture);
        }

        public void ChangeFromString(object changeOwner, string newValue)
        {
            ChangeFrom(changeOwner, newValue);
        }

        public void ChangeFrom(object changeOwner, object newValue)
        {
            object converted = ConvertValue(newValue);
            if (Equals(converted, value))
                return;
            value = converted;
            ValueChanged?.Invoke(changeOwner, EventArgs.Empty);
        }

        internal void ResetToFactory()
        {
            ChangeFrom(this, factoryValue);
        }

        private object ConvertValue(object newValue)
        {
            return Convert.ChangeType(newValue, valueType, CultureInfo.InvariantCulture);
        }
    }

    public class UInt16Attribute : Attribute
    {
        public UInt16Attribute(string id, object value) : base(id, typeof(ushort), value) { }

        public ushort Value
        {
            get { return (ushort)AsObject(); }
        }
    }

    public class Int16Attribute : Attribute
    {
        public Int16Attribute(string id, object value) : base(id, typeof(short), value) { }

        public short Value
        {
            get { return (short)AsObject(); }
        }
    }

    public class DoubleAttribute : Attribute
    {
        public DoubleAttribute(string id, object value) : base(id, typeof(double), value) { }

        public double Value
        {
            get { return (double)AsObject(); }
        }
    }

    public class BooleanAttribute : Attribute
    {
        public BooleanAttribute(string id, object value) : base(id, typeof(bool), value) { }

        public bool Value
        {
            get { return AsBoolean(); }
        }
    }

    public class StringAttribute : Attribute
    {
        public StringAttribute(string id, object value) : base(id, typeof(string), value) { }

        public string Value
        {
            get { return AsString(); }
        }
    }

    /// <summary>
    /// Attribute holding a structured value as text, "{}" when empty.
    /// </summary>
    public class ExtendedAttribute : StringAttribute, IExtendedAttribute
    {
        public ExtendedAttribute(string id, object value) : base(id, value) { }
    }
}

namespace ParametersManager.Valorizations.Parameters
{
    public interface IParameter : IElement
    {
        IAttribute GetAttribute(string id);
    }

    public class Parameter : Element, IParameter
    {
        public Parameter(string id) : base("PRM", id) { }

        /// <summary>
        /// Adds an attribute; the attribute named Displayed + its id, when there is one, follows it.
        /// </summary>
        public override void Add(Element child)
        {
            base.Add(child);
            IAttribute attribute = (IAttribute)child;
            attribute.ValueChanged += (changeOwner, e) => GetAttribute("Displayed" + attribute.Id)?.ChangeFrom(changeOwner, attribute.AsString());
        }
    }
}

namespace ParametersManager.Valorizations.Groups
{
    public interface IGroup : IElement
    {
        IList<IParameter> GetParameters();
        IList<IGroup> GetSubgroups();
    }

    /// <summary>
    /// Group of parameters of the model's configurations, with its subgroups.
    /// </summary>
    public class Group : Element, IGroup
    {
        private readonly List<IParameter> parameters = new List<IParameter>();

        public Group(string id) : base("GRP", id) { }

        public void AddParameter(IParameter parameter)
        {
            parameters.Add(parameter);
        }

        public IList<IParameter> GetParameters()
        {
            return parameters;
        }

        public IList<IGroup> GetSubgroups()
        {
            return Children<IGroup>().ToList();
        }
    }
}

namespace ParametersManager.Valorizations.Model
{
    public interface IModel : IElement
    {
        IGroup GetGroup(string id);
        Configuration GetConfiguration(string id);
    }

    public class Configuration : Element
    {
        public Configuration(string id) : base("CFG", id) { }

        public Configuration GetSubConfiguration(string id)
        {
            return GetChild("CFG#" + id) as Configuration;
        }
    }

    public class ParameterModel : Element, IModel
    {
        public ParameterModel(string id) : base("MDL", id) { }

        public IGroup GetGroup(string id)
        {
            return GetChild("GRP#" + id) as IGroup;
        }

        public Configuration GetConfiguration(string id)
        {
            return GetChild("CFG#" + id) as Configuration;
        }
    }
}

namespace Ps2ParametersManager
{
    public interface IPs2ParametersManagerPort
    {
        void DisableConsistency();
        void EnableConsistency();
        void ResetToFactorySettings();
    }
}

namespace ParametersManager.Architecture
{
    public interface IParametersManagerPort
    {
        IElement GetElement(string path);
        IAttribute GetAttribute(string path);
        IList<IModel> GetModels();
        IModel GetModel(string id);
    }

    /// <summary>
    /// Brick of the kernel giving access to one parameters manager.
    /// </summary>
    public class ParametersManagerBrick
    {
        public ParametersManagerBrick(IParametersManagerPort parameterManagerPort)
        {
            this.parameterManagerPort = parameterManagerPort;
        }

        public IParametersManagerPort parameterManagerPort { get; }

        public IModel GetModel(string id)
        {
            return parameterManagerPort.GetModel(id);
        }

        public IElement GetElement(string path)
        {
            return parameterManagerPort.GetElement(path);
        }
    }

    /// <summary>
    /// Parameters manager of one brick. Its model file holds MDL, CFG, PRM and GRP elements with
    /// an id; a GRP lists its parameters as REF elements with a path in the model; any other
    /// element is an attribute whose name gives the type (UInt16, Int16, Double, Boolean, String,
    /// Extended) and whose text gives the loaded value.
    /// </summary>
    public class ParametersManagerPort : IParametersManagerPort, IPs2ParametersManagerPort
    {
        private readonly List<ParameterModel> models = new List<ParameterModel>();
        private readonly List<ModelAttribute> attributes = new List<ModelAttribute>();

        public ParametersManagerPort(Stream modelFile)
        {
            foreach (XElement xmlModel in XDocument.Load(modelFile).Root.Elements())
            {
                ParameterModel model = new ParameterModel((string)xmlModel.Attribute("id"));
                Load(model, model, xmlModel);
                models.Add(model);
            }
        }

        public bool IsConsistencyEnabled { get; private set; } = true;

        private void Load(ParameterModel model, Element element, XElement xmlElement)
        {
            foreach (XElement xmlChild in xmlElement.Elements())
            {
                string id = (string)xmlChild.Attribute("id");
                Element child;
                switch (xmlChild.Name.LocalName)
                {
                    case "CFG": child = new Configuration(id); break;
                    case "PRM": child = new Parameter(id); break;
                    case "GRP": child = new Group(id); break;
                    case "REF":
                        ((Group)element).AddParameter((IParameter)model.GetElement((string)xmlChild.Attribute("path")));
                        continue;
                    default:
                        Type type = typeof(UInt16Attribute).Assembly.GetType(typeof(UInt16Attribute).Namespace + "." + xmlChild.Name.LocalName + "Attribute");
                        ModelAttribute attribute = (ModelAttribute)Activator.CreateInstance(type, id, xmlChild.Value);
                        attributes.Add(attribute);
                        child = attribute;
                        break;
                }
                element.Add(child);
                Load(model, child, xmlChild);
            }
        }

        /// <summary>
        /// Resolves MDL#model|... ; null when the model or a key is missing.
        /// </summary>
        public IElement GetElement(string path)
        {
            string[] parts = path.Split(new[] { '|' }, 2);
            ParameterModel model = models.FirstOrDefault(m => m.Key == parts[0]);
            return parts.Length == 1 ? model : model?.GetElement(parts[1]);
        }

        public IAttribute GetAttribute(string path)
        {
            return GetElement(path) as IAttribute;
        }

        public IList<IModel> GetModels()
        {
            return models.ToList<IModel>();
        }

        public IModel GetModel(string id)
        {
            return models.FirstOrDefault(m => m.Id == id);
        }

        public void DisableConsistency()
        {
            IsConsistencyEnabled = false;
        }

        public void EnableConsistency()
        {
            IsConsistencyEnabled = true;
        }

        /// <summary>
        /// Puts every attribute back to the value loaded from the model file.
        /// </summary>
        public void ResetToFactorySettings()
        {
            attributes.ForEach(attribute => attribute.ResetToFactory());
        }
    }
}
