/*
 * Splits one class's source lines into methods, constructors and destructors, and records each
 * with its starting line in the enclosing unit. The constructor copies the lines and takes the
 * using and namespace names from the parent CSUnit. It then runs Initialise, which walks the lines
 * once and uses IsMethodDeclaration, IsFullMethodCode and StartsWithMethodDeclaration to decide
 * whether a method starts on each line. Every test reads the comment-stripped text from
 * SourceCodeLine, so commented-out code is never taken for a declaration. CompareTo orders classes
 * by name, which CSUnit relies on when it sorts its class list.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Braverel.CSharp
{
    public class CSClass : IComparable
    {
        /// <summary>
        /// One-based line in the unit where the class declaration sits. Each method's unit line is
        /// this value plus the method's zero-based offset within the class.
        /// </summary>
        private uint _unitLine;
        private string _name = string.Empty;
        private List<CSMethodConstruct> _methods = new List<CSMethodConstruct>();
        private List<CSMethodConstruct> _constructors = new List<CSMethodConstruct>();
        private List<CSMethodConstruct> _destructors = new List<CSMethodConstruct>();
        private List<string> _code = new List<string>();
        private List<SourceCodeLine> _activeCode = new List<SourceCodeLine>();
        private string _unitName = string.Empty;
        private List<string> _namespaces = new List<string>();
        private List<string> _assemblies = new List<string>();

        /// <summary>
        /// code_ must begin at the class declaration line, because Initialise counts offsets from
        /// its first entry. Initialise must run before the sorts, since the lists stay empty until
        /// then.
        /// </summary>
        internal CSClass(string name_, List<string> code_, uint unitLine_, string unitName_, CSUnit parent_)
        {
            _name = name_;
            _unitName = unitName_;
            foreach (string line in code_)
            {
                _code.Add(line);
                _activeCode.Add(new SourceCodeLine(line));
            }

            _unitLine = unitLine_;
            GetAssembliesAndNamespaces(parent_);

            Initialise();
            // Only methods and constructors are sorted. Destructors keep the order in which they
            // were found.
            _methods.Sort();
            _constructors.Sort();
        }

        /// <summary>
        /// Each name gets a trailing dot so it can go straight in front of a type name as a prefix,
        /// for example "System.Text" becomes "System.Text.".
        /// </summary>
        private void GetAssembliesAndNamespaces(CSUnit parent_)
        {
            foreach (string assembly in parent_.Using)
            {
                _assemblies.Add(assembly + ".");
            }

            foreach (string ns in parent_.Namespaces)
            {
                _namespaces.Add(ns + ".");
            }
        }

        /// <summary>
        /// Line-by-line state machine. Inside a body, only lines that trim to a single "{" or "}"
        /// change the brace counts; braces that share a line with other code are ignored. The
        /// counts are never reset between methods, but each finished method leaves them equal, so
        /// only their equality matters. Example: a body of "{", "{", "}", "}" gives counts of 2 and
        /// 1 after the first "}", so scanning goes on, and 2 and 2 after the second, which ends the
        /// method.
        /// </summary>
        private void Initialise()
        {
            bool inCodeSection = false;
            uint openCount = 0, closeCount = 0;
            uint lineStart = 0, lineNo = 0;
            string methodSignature = string.Empty;
            List<string> methodLines = new List<string>();
            bool finishedCode = false;
            string methodArguments = string.Empty;

            foreach (string codeLine in _code)
            {
                lineNo++;

                if (inCodeSection)
                {
                    methodLines.Add(codeLine);
                    switch (codeLine.Trim())
                    {
                        case "{":
                            openCount++;
                            break;
                        case "}":
                            closeCount++;
                            finishedCode = true;
                            break;
                        default:
                            break;     // Do nothing - continue to next line.
                    }

                    if (finishedCode)
                    {
                        inCodeSection = !(openCount == closeCount);
                        if (!inCodeSection)
                        {
                            // IsMethodDeclaration returns only the bare name, so a name equal to
                            // the class name marks a constructor. A destructor arrives as
                            // "~Name()" and loses its "()" here, so it is stored as
                            // "Class.~Class".
                            if (methodSignature.Equals(_name))
                            {
                                _constructors.Add(new CSConstructor(_name + "." + methodSignature, methodLines, _unitLine + lineStart, this, methodArguments));
                            }
                            else if (methodSignature.Equals("~" + _name + "()"))
                            {
                                methodSignature = methodSignature.Substring(0, methodSignature.Length - 2);
                                _destructors.Add(new CSDestructor(_name + "." + methodSignature, methodLines, _unitLine + lineStart, this, methodArguments));
                            }
                            else
                            {
                                _methods.Add(new CSMethod(_name + "." + methodSignature, methodLines, _unitLine + lineStart, this, methodArguments));
                            }

                            methodArguments = string.Empty;
                            methodSignature = string.Empty;
                            methodLines.Clear();
                            finishedCode = false;
                        }
                    }
                }
                else                    // Not processing code for a method.
                {
                    // Three tests run in order: a declaration ending in ")" whose body starts on a
                    // later line, a whole method on one line, and a declaration followed on the
                    // same line by more text such as "{".
                    methodSignature = IsMethodDeclaration(codeLine);
                    inCodeSection = methodSignature.Length > 0;

                    if (inCodeSection)
                    {
                        methodArguments = GetMethodArguments(codeLine);
                        methodLines.Add(codeLine);
                        lineStart = lineNo - 1;
                    }
                    else
                    {
                        // A one-line method is stored at once without entering a body, so the
                        // brace counts stay as they were.
                        methodSignature = IsFullMethodCode(codeLine);

                        if (methodSignature.Length > 0)
                        {
                            methodArguments = GetMethodArguments(codeLine);
                            methodLines.Add(codeLine);
                            lineStart = lineNo - 1;
                            if (methodSignature.Equals(_name))  // Constructor.
                            {
                                _constructors.Add(new CSConstructor(_name + "." + methodSignature, methodLines, _unitLine + lineStart, this, methodArguments));
                            }
                            else if (methodSignature.Equals("~" + _name + "()"))    // Destructor.
                            {
                                methodSignature = methodSignature.Substring(0, methodSignature.Length - 2);
                                _destructors.Add(new CSDestructor(_name + "." + methodSignature, methodLines, _unitLine + lineStart, this, methodArguments));
                            }
                            else
                            {
                                _methods.Add(new CSMethod(_name + "." + methodSignature, methodLines, _unitLine + lineStart, this, methodArguments));
                            }

                            methodSignature = string.Empty;
                            methodLines.Clear();
                            methodArguments = string.Empty;
                        }
                        else
                        {
                            // This call raises openCount by one when "{" follows the ")" on this
                            // line, so that the body's closing "}" line brings the counts level.
                            methodSignature = StartsWithMethodDeclaration(codeLine, ref openCount);
                            if (methodSignature.Length > 0)
                            {
                                inCodeSection = true;
                                methodArguments = GetMethodArguments(codeLine);
                                methodLines.Add(codeLine);
                                lineStart = lineNo - 1;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Takes the text between the first "(" and the first ")" after it, for example "int a, int
        /// b" from "public int Add(int a, int b)". It returns an empty string when either bracket
        /// is missing or nothing lies between them.
        /// </summary>
        private string GetMethodArguments(string sourceCode_)
        {
            int index = sourceCode_.IndexOf('(');

            if (index > -1)
            {
                string arguments = sourceCode_.Substring(index + 1);
                index = arguments.IndexOf(')');

                if (index > -1)
                {
                    arguments = arguments.Substring(0, index);

                    if (arguments.Length > 0)
                    {
                        return arguments;
                    }
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Handles lines such as "public void Run() {". The text up to the first ")" is checked as
        /// a declaration, which gives "Run". The ")" must come after the first "(", otherwise
        /// nothing is returned and openCount is left alone.
        /// </summary>
        private string StartsWithMethodDeclaration(string sourceCode_, ref uint openCount_)
        {
            string code = new SourceCodeLine(sourceCode_).ActiveLine;

            if (code.Length > 0)
            {
                int index = code.IndexOf('(');
                if (index > -1)
                {
                    int closeIndex = code.IndexOf(')');
                    if (closeIndex > index)
                    {
                        index = code.IndexOf('{');

                        code = code.Substring(0, closeIndex + 1);
                        code = IsMethodDeclaration(code);

                        if (code.Length > 0)
                        {
                            // The brace is counted only when a method starts here, not for a
                            // field initialiser such as "new Foo() {".
                            if (index > closeIndex)
                            {
                                openCount_++;
                            }
                            return code;
                        }
                    }
                }
            }

            return string.Empty;
        }
        /// <summary>
        /// Recognises a whole method on one line, such as "public void A() { }". The first "{" must
        /// sit past index 10, the comment-stripped line must end with "}", and the text before that
        /// brace must pass IsMethodDeclaration.
        /// </summary>
        private string IsFullMethodCode(string sourceCode_)
        {
            string code = new SourceCodeLine(sourceCode_).ActiveLine;

            int index = code.IndexOf('{');

            if (index > 10 && code.EndsWith("}"))
            {
                string methodDec = code.Substring(0, index);
                methodDec = IsMethodDeclaration(methodDec);

                if (methodDec.Length > 0)
                {
                    return methodDec;
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Returns the method name in its original casing, "~Name()" for an exact destructor line,
        /// or an empty string. Word tests run on a lowercased copy, so "Public" passes as an access
        /// word. A line with three or more words before "(" must start with public, protected,
        /// private or internal, and a second word of class or struct rejects it. A line with two
        /// words is kept only when its second word is the class name in any casing, which catches
        /// constructors. Any word "new" or "=" rejects the line.
        /// </summary>
        private string IsMethodDeclaration(string sourceCode_)
        {
            string code = new SourceCodeLine(sourceCode_).ActiveLine;

            // This check runs before lowercasing and against the whole active line, so "~Widget()"
            // matches only with exact casing and with no modifiers or extra spaces.
            if (code.Equals("~" + _name + "()"))
            {
                return code;
            }

            code = code.ToLower();

            int index = code.IndexOf('(');

            // The line must end with ")" after comments are stripped. A call line like "Foo(x)"
            // has no access word, so it is rejected below.
            if (index > 0 && code.EndsWith(")"))
            {
                code = code.Substring(0, index);

                if (code.Length > 0)
                {
                    string methodSignature = string.Empty;
                    string[] split = code.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

                    if (split.Contains("new") || split.Contains("="))
                    {
                        return string.Empty;
                    }
                    else if (split.Length > 2)
                    {
                        bool ok = false;
                        switch (split[0])
                        {
                            case "public":
                            case "protected":
                            case "private":
                            case "internal":
                                ok = true;
                                break;
                        }

                        if (ok)
                        {
                            switch (split[1])
                            {
                                case "class":
                                case "struct":
                                    break;
                                case "override":
                                case "abstract":
                                case "virtual":
                                    // With a modifier word in position two, a return type must follow
                                    // before the name, as in "public override string ToString()".
                                    ok = split.Length > 3;
                                    if (ok)
                                    {
                                        methodSignature = split[split.Length - 1];
                                    }
                                    break;
                                default:
                                    methodSignature = split[split.Length - 1];
                                    break;
                            }

                            if (methodSignature.Length > 0)
                            {
                                // The name is the word before "(", taken again from the line in
                                // its original casing.
                                split = new SourceCodeLine(sourceCode_).ActiveLine.Substring(0, index).Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                                return split[split.Length - 1];
                            }
                        }
                    }
                    else if (2 == split.Length)
                    {
                        // For "public Widget(int size)" in class Widget, the raw line is searched
                        // for "widget" and cut at "(" to give "Widget". The part after the first
                        // space is kept only if the cut text still holds a space.
                        if (split[1].Equals(_name.ToLower()))
                        {
                            index = sourceCode_.ToLower().IndexOf(split[1]);
                            if (index > -1)
                            {
                                methodSignature = sourceCode_.Substring(index);
                                methodSignature = methodSignature.Substring(0, methodSignature.IndexOf('('));
                                index = methodSignature.Trim().IndexOf(' ');
                                if (index > -1)
                                {
                                    methodSignature = methodSignature.Substring(index + 1);
                                }
                            }
                            return methodSignature.Trim();
                        }
                    }
                }
            }

            return string.Empty;
        }

        #region IComparable Members

        /// <summary>
        /// Null sorts first, because this instance compares greater than null. Another CSClass
        /// compares by name through string.Compare, which uses culture-aware ordering. Any other
        /// type throws InvalidCastException.
        /// </summary>
        public int CompareTo(object object_)
        {
            if (null == object_)
            {
                return 1;
            }
            else if (object_ is CSClass)
            {
                return string.Compare(_name, (object_ as CSClass)._name);
            }
            else
            {
                throw new InvalidCastException("Expected type CSClass, received type " + object_.GetType().ToString() + ".");
            }
        }

        #endregion

        public override string ToString()
        {
            return _name;
        }

        /// <summary>
        /// Asks only the plain methods, not constructors or destructors, and keeps each non-null
        /// SourceReference they return. The list is empty, never null, when nothing is found.
        /// </summary>
        public List<SourceReference> ScanForRecursiveCalls(bool considerMethodSignature_)
        {
            List<SourceReference> recursions = new List<SourceReference>();
            foreach (CSMethodConstruct method in _methods)
            {
                SourceReference @ref = method.ScanForRecursiveCall(considerMethodSignature_);
                if (null != @ref)
                {
                    recursions.Add(@ref);
                }
            }

            return recursions;
        }

        public string Name
        {
            get { return _name; }
        }
        public string UnitName
        {
            get { return _unitName; }
        }
        /// <summary>
        /// These properties return the live lists, so a caller that changes one changes this
        /// object's state, including its sort order.
        /// </summary>
        public List<CSMethodConstruct> Methods
        {
            get { return _methods; }
        }
        /// <summary>
        /// Returns the source code of the class including comments.
        /// </summary>
        public List<string> SourceCode
        {
            get { return _code; }
        }
        public List<CSMethodConstruct> Constructors
        {
            get { return _constructors; }
        }
        public List<CSMethodConstruct> Destructors
        {
            get { return _destructors; }
        }
    }
}
