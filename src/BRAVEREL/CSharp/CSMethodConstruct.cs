using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Braverel.CSharp
{
    /// <summary>
    /// A constructor, destructor or method of a class: its name "Class.Method", its lines, the
    /// 1-based line of its declaration in the file and its argument text.
    /// </summary>
    public abstract class CSMethodConstruct : IComparable
    {
        private string _name;
        private List<string> _lines;
        private uint _line;
        private CSClass _parent;
        private string _arguments;

        protected CSMethodConstruct(string fullName_, List<string> lines_, uint fileLine_, CSClass parent_, string arguments_)
        {
            _name = fullName_;
            _lines = new List<string>(lines_);
            _line = fileLine_;
            _parent = parent_;
            _arguments = arguments_;
        }

        /// <summary>
        /// Returns where the body first calls the method itself, or null. With
        /// considerMethodSignature_ a call counts only when it passes as many arguments as the
        /// method's argument text declares.
        /// </summary>
        public SourceReference ScanForRecursiveCall(bool considerMethodSignature_)
        {
            string name = _name.Substring(_name.LastIndexOf('.') + 1);
            Regex call = new Regex(@"(?<![\w.])(this\.)?" + Regex.Escape(name) + @"\s*\(");

            for (int i = 0; i < _lines.Count; i++)
            {
                string code = new SourceCodeLine(_lines[i]).ActiveLine;
                if (0 == i)
                {
                    // The body of the declaration line starts after its "{".
                    int index = code.IndexOf('{');
                    code = index > -1 ? code.Substring(index + 1) : string.Empty;
                }

                foreach (Match match in call.Matches(code))
                {
                    if (!considerMethodSignature_ || CountArguments(code.Substring(match.Index + match.Length), "([", ")]") == CountArguments(_arguments + ")", "([<", ")]>"))
                    {
                        return new SourceReference(_parent.UnitName, _name, _line + (uint)i, _lines[i]);
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Counts the arguments of a list up to its closing ")", splitting at commas outside the
        /// brackets opens_/closes_ (the declaration's text also counts "<" of generic types).
        /// </summary>
        private static int CountArguments(string arguments_, string opens_, string closes_)
        {
            int depth = 0, commas = 0;
            bool any = false;
            foreach (char c in arguments_)
            {
                if (closes_.IndexOf(c) > -1 && --depth < 0)
                {
                    break;
                }
                if (opens_.IndexOf(c) > -1)
                {
                    depth++;
                }
                else if (',' == c && 0 == depth)
                {
                    commas++;
                }
                any |= !char.IsWhiteSpace(c);
            }
            return any ? commas + 1 : 0;
        }

        #region IComparable Members

        /// <summary>
        /// Orders by name, as CSClass does; null sorts first.
        /// </summary>
        public int CompareTo(object object_)
        {
            return (null == object_) ? 1 : string.Compare(_name, ((CSMethodConstruct)object_)._name);
        }

        #endregion

        public override string ToString()
        {
            return _name;
        }

        public string Name
        {
            get { return _name; }
        }
        public uint Line
        {
            get { return _line; }
        }
        public string Arguments
        {
            get { return _arguments; }
        }
    }
}
