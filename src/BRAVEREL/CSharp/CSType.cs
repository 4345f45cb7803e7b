/*
 * Checks whether a written type name resolves to a runtime type and records its full name.
 * Initialise tries several lookups in order: Type.GetType on the name and on two generic forms,
 * then the CSFuncs name lists, then every assembly loaded in the current application domain using
 * its simple name as a namespace prefix, and last the caller's prefixes in assemblies_. The first
 * success sets Validated and FullName. If none succeeds, Validated is false and FullName and
 * ToString stay empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Braverel.CSharp
{
    public class CSType
    {
        private bool _validated = false;
        private string _name = string.Empty;
        private string _fullName = string.Empty;

        public CSType(string name_, List<string> assemblies_)
        {
            _name = name_;
            Initialise(assemblies_, null);
        }
        public CSType(string name_, List<string> assemblies_, List<CSType> subTypes_)
        {
            _name = name_;
            Initialise(assemblies_, subTypes_);
        }

        /// <summary>
        /// Builds two candidate reflection names for a generic type in the runtime's form. genericNS
        /// takes the argument text of the name, for example "List`1[[System.Int32]]" for
        /// "List&lt;int&gt;". genericQ uses the resolved full names of the subtypes.
        /// </summary>
        private void Initialise(List<string> assemblies_, List<CSType> subTypes_)
        {
            // genericQ stays empty unless subTypes_ has entries. With subtypes whose full names
            // are "A.B" and "C.D" and which appear in neither CSFuncs list, it becomes
            // "[A.B],[C.D]" once the trailing comma is removed.
            string genericQ = (null == subTypes_ || subTypes_.Count <= 0) ? null : string.Empty;

            if (genericQ != null) 
            {
              genericQ = string.Empty;
              foreach (CSType type in subTypes_) 
              {
                genericQ += TypeArgument(type.FullName) + ",";
              }

              genericQ = genericQ.Substring(0, genericQ.Length - 1);
            }
            else
              genericQ = string.Empty;
            
            string genericNS = string.Empty;
            int index = _name.IndexOf('<');

            if (index > -1)
            {
                genericNS = _name.Substring(index);
                string type = _name;

                index = type.IndexOf("<");
                if (index > -1)
                {
                    type = _name.Substring(0, index);
                    // The argument text is split on every comma, so "Dictionary<string, int>"
                    // gives two arguments and a form that starts "Dictionary`2[". TypeArgument
                    // trims the leading space from the second argument.
                    string[] arguments = genericNS.Substring(1, genericNS.Length - 2).Split(',');
                    genericNS = type + "`" + arguments.Length + "[" + string.Join(",", arguments.Select(TypeArgument)) + "]";
                    // The arity in genericQ comes from subTypes_.Count, not from the number of
                    // parsed arguments.
                    genericQ = (genericQ.Length > 0) ? type + "`" + subTypes_.Count + "[" + genericQ + "]" : string.Empty;
                }
                else
                {
                    genericNS = string.Empty;
                    genericQ = string.Empty;
                }
            }

            // Type.GetType with a name that is not assembly-qualified looks only in the calling
            // assembly and the core library. A hit here stores _name unchanged as FullName, while
            // the later searches store the runtime FullName of the type they find.
            Type toValidate = Type.GetType(_name);

            _validated = (null != toValidate);

            if (!_validated && genericNS.Length > 0)
            {
                toValidate = Type.GetType(genericNS);
                _validated = (null != toValidate);
            }

            if (!_validated && genericQ.Length > 0)
            {
                toValidate = Type.GetType(genericQ);
                _validated = (null != toValidate);
            }

            if (_validated)
            {
                _fullName = _name;
            }
            else
            {
                // A name found in CSFuncs.Types or CSFuncs.DNetTypes counts as valid without
                // loading any type.
                _validated = CSFuncs.Types.Contains(_name) || CSFuncs.DNetTypes.Contains(_name);

                if (_validated)
                {
                    _fullName = _name;
                }

                if (!_validated)
                {
                    // The prefix is the assembly's simple name plus a dot, taken from its display
                    // name before the first comma, so an assembly named "System.Xml" gives
                    // "System.Xml.". This search finds only types whose namespace starts with the
                    // assembly name.
                    foreach (Assembly loadedAssembly in AppDomain.CurrentDomain.GetAssemblies())
                    {
                        string assembly = string.Empty;
                        index = loadedAssembly.FullName.IndexOf(',');
                        if (index > -1)
                        {
                            assembly = loadedAssembly.FullName.Substring(0, index) + ".";
                        }
                        toValidate = loadedAssembly.GetType(assembly + _name);

                        if (null != toValidate)
                        {
                            _fullName = toValidate.FullName;
                            _validated = true;
                            break;
                        }
                        toValidate = loadedAssembly.GetType(assembly + genericNS);

                        if (null != toValidate)
                        {
                            _fullName = toValidate.FullName;
                            _validated = true;
                            break;
                        }
                        toValidate = loadedAssembly.GetType(assembly + genericQ);

                        if (null != toValidate)
                        {
                            _fullName = toValidate.FullName;
                            _validated = true;
                            break;
                        }
                    }

                    if (!_validated)
                    {
                        // Each entry goes directly in front of the name, so it must already end
                        // with a dot, as CSClass adds to its using names.
                        foreach (string assembly in assemblies_)
                        {
                            
                            toValidate = Type.GetType(assembly + _name);

                            if (null != toValidate)
                            {
                                _fullName = toValidate.FullName;
                                _validated = true;
                                break;
                            }
                            toValidate = Type.GetType(assembly + genericNS);

                            if (null != toValidate)
                            {
                                _fullName = toValidate.FullName;
                                _validated = true;
                                break;
                            }
                            toValidate = Type.GetType(assembly + genericQ);

                            if (null != toValidate)
                            {
                                _fullName = toValidate.FullName;
                                _validated = true;
                                break;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A type argument in the runtime's form: "int" and "Int32" give "[System.Int32]", other
        /// names stay as written.
        /// </summary>
        private static string TypeArgument(string name_)
        {
            string name = name_.Trim();
            int index = CSFuncs.Types.IndexOf(name);

            if (index > -1)
            {
                name = CSFuncs.DNetTypes[index];
            }
            if (CSFuncs.DNetTypes.Contains(name))
            {
                name = "System." + name;
            }
            return "[" + name + "]";
        }

        public override string ToString()
        {
            return _fullName;
        }

        public bool Validated
        {
            get { return _validated; }
        }
        public string FullName
        {
            get { return _fullName; }
        }
        public string Name
        {
            get { return _name; }
        }
    }
}
