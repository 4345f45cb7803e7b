/*
 * Reads a device type description from an XML file into a list of parameters, and writes such a
 * file from a collection of device parameters. The BRAVERELDeviceType constructor loads the file
 * only if it exists. Initialise takes the root's name attribute and builds a
 * BRAVERELDeviceTypeParameter from each root child, keeping only those whose slot is above zero.
 * Each parameter parses its own attributes and decodes a "pN=" message into a parameter number or
 * a pseudo or user flag. It also turns its element children into states and attributed nodes.
 * ExportDeviceType writes the same layout back out, with name, class, style, access, slot and msg
 * attributes and either state children or values and display children.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Braverel.SysUtils;
using System.IO;
using System.Xml.Linq;
using System.Collections.ObjectModel;

namespace BRAVEREL
{
    /// <summary>
    /// One state of a parameter, read from a child element: the element's name plus its value,
    /// style, caption and msg attributes. Attributes with other names are ignored, and a missing
    /// one leaves its field empty.
    /// </summary>
    public class BRAVERELDeviceTypeParameterState
    {
        private string _value = string.Empty;
        private string _style = string.Empty;
        private string _caption = string.Empty;
        private string _msg = string.Empty;
        private string _name = string.Empty;

        public BRAVERELDeviceTypeParameterState(XmlNode node_)
        {
            _name = node_.Name;

            // A node with no attributes would make this loop throw, so the caller passes only
            // element nodes.
            foreach (XmlAttribute attribute in node_.Attributes)
            {
                // Names are lowercased before matching, so Caption and CAPTION fill the same
                // field. If two attributes differ only in case, the later one wins.
                switch (attribute.Name.ToLower())
                {
                    case "value":
                        _value = attribute.Value;
                        break;

                    case "style":
                        _style = attribute.Value;
                        break;

                    case "caption":
                        _caption = attribute.Value;
                        break;

                    case "msg":
                        _msg = attribute.Value;
                        break;
                }
            }
        }

        public override string ToString()
        {
            // An unnamed state falls back to the type name from object.ToString.
            return (_name.Length > 0 ? _name : base.ToString());
        }

        public string Value { get { return _value; } }
        public string Caption { get { return _caption; } }
        public string Msg { get { return _msg; } }
        public string Style { get { return _style; } }
        public string Name { get { return _name; } }
    }

    /// <summary>
    /// A child of a parameter element, kept as its name and a dictionary of all its attributes
    /// keyed by their exact names. A null node or one with an empty name leaves both the name and
    /// the dictionary empty.
    /// </summary>
    public class BRAVERELDeviceTypeParameterNode
    {
        private System.Collections.Generic.Dictionary<string, string> _attributes = new System.Collections.Generic.Dictionary<string, string>();
        private string _name = string.Empty;

        public BRAVERELDeviceTypeParameterNode(XmlNode node_)
        {
            if (node_ != null && node_.Name.Length > 0)
            {
                _name = node_.Name;

                if (node_.Attributes != null && node_.Attributes.Count > 0)
                {
                    foreach (XmlAttribute attribute in node_.Attributes)
                    {
                        if (attribute.Name.Length > 0)
                        {
                            _attributes.Add(attribute.Name, attribute.Value);
                        }
                    }
                }
            }
        }

        public string Name { get { return _name; } }
        public System.Collections.Generic.Dictionary<string, string> Attributes { get { return _attributes; } }
    }

    /// <summary>
    /// One parameter of a device type, built from a param element. It is usable only when IsValid
    /// is true, which requires an attribute collection and a slot above zero.
    /// </summary>
    public class BRAVERELDeviceTypeParameter
    {
        private int _slot;
        private bool _isPseudoParameter;
        private bool _isUserParameter;
        private bool _isValid;
        private string _name = string.Empty;
        private string _class = string.Empty;
        private string _style = string.Empty;
        private string _access = string.Empty;
        private string _message = string.Empty;
        private int _parameterNumber = -1;
        private System.Collections.Generic.List<BRAVERELDeviceTypeParameterState> _states = new List<BRAVERELDeviceTypeParameterState>();
        private System.Collections.Generic.List<BRAVERELDeviceTypeParameterNode> _nodes = new List<BRAVERELDeviceTypeParameterNode>();

        public BRAVERELDeviceTypeParameter(XmlNode node_)
        {
            // Text and comment nodes have no attribute collection, so they come out invalid here
            // and are never parsed further.
            _isValid = node_ != null && !(null == node_.Attributes);

            if (_isValid)
            {
                foreach (XmlAttribute nodeAttribute in node_.Attributes)
                {
                    switch (nodeAttribute.Name.ToLower())
                    {
                        case "name":
                            _name = nodeAttribute.Value;
                            break;

                        case "class":
                            _class = nodeAttribute.Value;
                            break;

                        case "style":
                            _style = nodeAttribute.Value;
                            break;

                        case "access":
                            _access = nodeAttribute.Value;
                            break;

                        case "slot":
                            // A slot that is not an integer becomes -1, which fails the slot test
                            // below and drops the parameter.
                            if (!(int.TryParse(nodeAttribute.Value, out _slot)))
                            {
                                _slot = -1;
                            }
                            break;

                        case "msg":
                            _message = nodeAttribute.Value;

                            // The prefix test is done on a lowercased copy, so "pN=" and "PN="
                            // both count. Example: "pN=12" sets ParameterNumber to 12. "pN=pseudo"
                            // leaves it at -1 and sets IsPseudoParameter, and "pN=USER" sets
                            // IsUserParameter. Any other msg keeps the initial -1 with both flags
                            // false.
                            if (_message.ToLower().StartsWith("pn="))
                            {
                                if (!(int.TryParse(_message.Substring(3), out _parameterNumber)))
                                {
                                    _parameterNumber = -1;
                                    _isPseudoParameter = _message.Substring(3).ToLower().Equals("pseudo");
                                    if (!_isPseudoParameter)
                                    {
                                        _isUserParameter = _message.Substring(3).ToLower().Equals("user");
                                    }
                                }
                            }
                            break;
                    }
                }

                // Validity now rests only on the slot. A missing slot attribute leaves _slot at 0,
                // and a non-numeric one sets it to -1, so both drop the parameter. A parameter
                // without a name is still kept.
                _isValid = _slot > 0;

                if (_isValid)
                {
                    foreach (XmlNode node in node_.ChildNodes)
                    {
                        // Only element children become states: text, CDATA and comment nodes have
                        // no Attributes for the state constructor's attribute loop.
                        if (node.NodeType == XmlNodeType.Element)
                        {
                            _states.Add(new BRAVERELDeviceTypeParameterState(node));
                        }
                    }

                    // Children without attributes, including comments, are left out. Every element
                    // child is also added to States above, so a child can appear in both lists.
                    foreach (XmlNode node in node_.ChildNodes)
                    {
                        BRAVERELDeviceTypeParameterNode parameterNode = new BRAVERELDeviceTypeParameterNode(node);
                        if (parameterNode.Attributes.Count > 0)
                        {
                            _nodes.Add(parameterNode);
                        }
                    }
                }
            }
        }

        public override string ToString()
        {
            return _name;
        }

        /// <summary>
        /// Finds the first node whose name equals nodeName_ exactly, case included, and returns its
        /// nodeKey_ attribute. Only that first match is checked. If it lacks the key, the result is
        /// null even when a later node of the same name has it. Null is also returned when no node
        /// matches.
        /// </summary>
        public string ReadParameterNode(string nodeName_, string nodeKey_)
        {
            foreach (BRAVERELDeviceTypeParameterNode node in _nodes)
            {
                if (nodeName_.Equals(node.Name))
                {
                    return (node.Attributes.ContainsKey(nodeKey_) ? node.Attributes[nodeKey_] : null);
                }
            }

            return null;
        }

        public string Name { get { return _name; } }
        public string Class { get { return _class; } }
        public string Style { get { return _style; } }
        public string Access { get { return _access; } }
        public int Slot { get { return _slot; } }
        public string Message { get { return _message; } }
        public bool IsPseudoParameter { get { return _isPseudoParameter; } }
        public bool IsUserParameter { get { return _isUserParameter; } }
        /// <summary>
        /// This is the one writable property of the class; it lets callers replace the number
        /// decoded from msg.
        /// </summary>
        public int ParameterNumber { get { return _parameterNumber; } set { _parameterNumber = value; } }
        public System.Collections.Generic.List<BRAVERELDeviceTypeParameterState> States { get { return _states; } }
        public System.Collections.Generic.List<BRAVERELDeviceTypeParameterNode> Nodes { get { return _nodes; } }
        public bool IsValid { get { return _isValid; } }
    }

    /// <summary>
    /// A device type loaded from one XML file. Loaded becomes true only when the file existed,
    /// parsed, and yielded its parameters without an exception. Otherwise ErrorMessage holds the
    /// failure text, or stays empty when the file was absent.
    /// </summary>
    public class BRAVERELDeviceType
    {
        private bool _loaded = false;
        private string _name = string.Empty;
        private string _filename = string.Empty;
        private string _errorMessage = string.Empty;
        private System.Collections.Generic.List<BRAVERELDeviceTypeParameter> _parameters = new System.Collections.Generic.List<BRAVERELDeviceTypeParameter>();

        public BRAVERELDeviceType(string filename_)
        {
            _filename = filename_;

            if (File.Exists(_filename))
            {
                Initialise();
            }
        }

        private void Initialise()
        {
            XmlDocument document = new XmlDocument();
            // With no resolver, the document does not fetch external DTDs or entities that the
            // file refers to.
            document.XmlResolver = null;

            try
            {
                document.Load(_filename);
            }
            catch (Exception x)
            {
                _errorMessage = Xception.Traverse(x);
                // A file that fails to parse leaves Loaded false with an empty name and no
                // parameters.
                return;
            }

            try
            {
                // The root's name attribute is matched in any case, and the break keeps the first
                // one found if both "Name" and "name" are present.
                foreach (XmlAttribute attribute in document.DocumentElement.Attributes)
                {
                    if (attribute.Name.ToLower().Equals("name"))
                    {
                        _name = attribute.Value;
                        break;
                    }
                }

                // This fixed name ensures Name is never empty once this point is reached.
                if (_name.Length == 0)
                {
                    _name = "Anonymous Device Type";
                }

                // Every root child is tried. Comments, text and params without a positive slot
                // come back invalid and are dropped, so Parameters keeps the valid ones in file
                // order.
                foreach (XmlNode node in document.DocumentElement.ChildNodes)
                {
                    BRAVERELDeviceTypeParameter braverelParameter = new BRAVERELDeviceTypeParameter(node);
                    if (braverelParameter.IsValid)
                    {
                        _parameters.Add(braverelParameter);
                    }
                }
            }
            catch (Exception x)
            {
                // Loaded stays false here, but _name and any parameters added before the exception
                // remain in place.
                _errorMessage = Xception.Traverse(x);
                return;
            }

            _loaded = true;
        }

        public override string ToString()
        {
            return (_name.Length > 0 ? _name : base.ToString());
        }

        [Obsolete("Please use ExportDeviceType(string, string, ObservableCollection<DeviceParameter>) instead.")]
        public static bool xExportDeviceType(string typeName_, ObservableCollection<BRAVEREL.DeviceParameter> parameters_)
        {
            // The empty path makes the main overload build the file location from CC_ROOT and
            // CC_SYSTEM.
            return ExportDeviceType(string.Empty, typeName_, parameters_);
        }

        public static bool ExportDeviceType(string filepath_, string typeName_, System.Collections.Generic.List<DeviceParameter> parameters_)
        {
            // A null list returns false without writing a file. Otherwise the list is copied into
            // an ObservableCollection for the main overload.
            if (parameters_ == null)
            {
                return false;
            }

            ObservableCollection<DeviceParameter> collection = new ObservableCollection<DeviceParameter>();

            foreach (DeviceParameter dp in parameters_)
            {
                collection.Add(dp);
            }

            return ExportDeviceType(filepath_, typeName_, collection);
        }

        public static bool ExportDeviceType(string filepath_, string typeName_, ObservableCollection<BRAVEREL.DeviceParameter> parameters_)
        {
            // An empty type name is written as UnknownDevice, which is then used for both the root
            // name and the default file name.
            typeName_ = (0 == typeName_.Length ? "UnknownDevice" : typeName_);

            // The root device_description carries the type name that Initialise reads back as
            // Name, and the processing instruction points viewers at device_description.xslt.
            XDocument doc = new XDocument(
                new XDeclaration("1.0", "UTF-8", "yes"),
                new XProcessingInstruction("xml-stylesheet", "type=\"text/xsl\" href=\"device_description.xslt\""),
                new XElement("device_description",
                    new XAttribute("name", typeName_)
                    ));

            XElement root = doc.Root;

            foreach (DeviceParameter param in parameters_)
            {
                XElement element = new XElement(
                    "param",
                    new XAttribute("name", param.Name)
                    );
                string paramClass = "string";
                string paramStyle = "label";

                // The enum test comes first, so a parameter with both an enum list and units
                // exports as an enum shown as buttons. One with only units becomes a range shown
                // as bigupdown, and anything else becomes a string label.
                if (param.EnumList.Count() > 0)
                {
                    paramClass = "enum";
                    paramStyle = "button";
                }
                else if (param.Units.Length > 0)
                {
                    paramClass = "range";
                    paramStyle = "bigupdown";
                }

                string paramAccess = "readwrite";
                // Only the exact string "RO" gives readonly; any other privilege, including
                // lower-case "ro", exports as readwrite.
                if (param.Privilege == "RO")
                {
                    paramAccess = "readonly";
                }

                XAttribute cl = new XAttribute("class", paramClass);
                XAttribute style = new XAttribute("style", paramStyle);
                // Number is written both as slot and inside msg, and the reader decodes them back
                // into Slot and ParameterNumber. A Number of 0 or less would make the reader drop
                // this parameter.
                XAttribute slot = new XAttribute("slot", param.Number);
                XAttribute access = new XAttribute("access", paramAccess);
                // The capital N does not matter, because the reader lowercases msg before testing
                // for the prefix.
                XAttribute msg = new XAttribute("msg", string.Format("pN={0}", param.Number));

                element.Add(cl);
                element.Add(style);
                element.Add(access);
                element.Add(slot);
                element.Add(msg);

                if (cl.Value.Equals("enum"))
                {
                    // Example: EnumList "Off,On,Auto" gives three state children with values 0, 1
                    // and 2 and those captions. Entries are not trimmed, so spaces after commas
                    // stay in the captions.
                    string[] enumList = param.EnumList.Split(',');
                    int stateValue = 0;
                    foreach (string enumValue in enumList)
                    {
                        XElement enumeration = new XElement(
                            "state",
                            new XAttribute("value", stateValue),
                            new XAttribute("style", string.Empty),
                            new XAttribute("caption", enumValue)
                            );
                        element.Add(enumeration);
                        ++stateValue;
                    }
                }
                else if (cl.Value.Equals("range"))
                {
                    // The default value is the minimum, and bigstep is ten steps: Step 0.5 gives
                    // bigstep 5. The display always uses offsets of 0, two decimal places and a
                    // multiplier of 1.
                    XElement values = new XElement(
                        "values",
                        new XAttribute("defaultvalue", param.Minimum),
                        new XAttribute("min", param.Minimum),
                        new XAttribute("max", param.Maximum),
                        new XAttribute("step", param.Step),
                        new XAttribute("bigstep", param.Step * 10.0)
                        );
                    element.Add(values);
                    XElement display = new XElement(
                        "display",
                        new XAttribute("inoffset", 0),
                        new XAttribute("units", param.Units),
                        new XAttribute("outoffset", 0),
                        new XAttribute("dp", 2),
                        new XAttribute("multiplier", 1)
                        );
                    element.Add(display);
                }

                root.Add(element);
            }
            {
                // With no path given, the file goes under CC_ROOT, then CC_SYSTEM, then config and
                // devicetypes. It is named after the type with spaces and slashes turned into
                // underscores, so "Pump A/B" becomes Pump_A_B.xml with its case kept.
                if (filepath_.Length == 0)
                {
                    typeName_ = typeName_.Replace(' ', '_');
                    typeName_ = typeName_.Replace('/', '_');

                    string directory = Environment.GetEnvironmentVariable("CC_ROOT");
                    string system = Environment.GetEnvironmentVariable("CC_SYSTEM");

                    filepath_ = string.Format("{0}{3}{1}{3}config{3}devicetypes{3}{2}.xml", directory, system, typeName_, Path.DirectorySeparatorChar);
                }

                doc.Save(filepath_);

                // The result is true when a file exists at the path after saving.
                return File.Exists(filepath_);
            }
        }

        public string Name { get { return _name; } }
        public System.Collections.Generic.List<BRAVERELDeviceTypeParameter> Parameters { get { return _parameters; } }
        public string ErrorMessage { get { return _errorMessage; } set { _errorMessage = value; } }
        public bool Loaded { get { return _loaded; } }
    }
}
