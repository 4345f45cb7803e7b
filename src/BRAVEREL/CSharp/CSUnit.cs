/*
 * Reads one C# source file and splits it into CSClass objects, collecting using directives and
 * namespace names along the way. Each class is built as soon as its closing brace is found, and
 * its constructor reads Using and Namespaces from this unit. As a result, a class sees only the
 * directives that appear before its end. The classes are sorted by name after the scan. If the
 * file does not exist, the unit stays empty and ToString returns the default type name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Braverel.CSharp
{
    public class CSUnit
    {
        #region Variables

        private string _toString;
        private List<CSClass> _classes = new List<CSClass>();
        private string _filename = string.Empty;
        private List<string> _sourceCode = new List<string>();
        private List<string> _using = new List<string>();
        private List<string> _namespaces = new List<string>();
        #endregion

        public CSUnit(string fileName_)
        {
            // The default text remains when the file is missing. Otherwise Initialise replaces it
            // with the file name without its folder.
            _toString = base.ToString();

            if (File.Exists(fileName_))
            {
                Initialise(fileName_);
            }
        }

        private void Initialise(string fileName_)
        {
            _filename = fileName_;
            _toString = new FileInfo(_filename).Name;

            #region Read in the file.

            string sourceCode;
            TextReader reader = new StreamReader(fileName_);

            while ((sourceCode = reader.ReadLine()) != null)
            {
                // Lines are kept exactly as read, comments included. Class detection strips
                // comments line by line later.
                _sourceCode.Add(sourceCode);
            }
            reader.Close();

            #endregion

            #region Scan for classes.

            bool inCodeSection = false;
            uint openCount = 0, closeCount = 0;
            uint lineNo = 0;
            uint classLine = 0;
            string className = string.Empty;
            List<string> classLines = new List<string>();
            bool finishedClass = false;


            foreach (string line in _sourceCode)
            {
                // A using line inside a class is a statement, not a directive.
                if (!inCodeSection && line.Trim().StartsWith("using "))
                {
                    // "using " is six characters long, so "using System.Text;" gives
                    // "System.Text". An alias directive such as "using X = Y;" is kept whole as "X
                    // = Y".
                    string usingName = line.Trim().Substring(6);

                    if (usingName.EndsWith(";"))
                    {
                        usingName = usingName.Substring(0, usingName.Length - 1);
                    }
                    _using.Add(usingName);
                }

                if (line.Trim().StartsWith("namespace "))
                {
                    // Strips "namespace " (10 characters) and any brace after the name.
                    _namespaces.Add(line.Trim().Substring(10).Split('{')[0].Trim());
                }

                lineNo++;
                // Counting starts on the line after the declaration, so a "{" on the declaration
                // line itself is not counted. Lone "{" lines and lines ending in "{" open a level,
                // and only lone "}" lines close one.
                if (inCodeSection)
                {
                    classLines.Add(line);
                    string activeLine = new SourceCodeLine(line).ActiveLine;

                    if (1 == activeLine.Length)
                    {
                        switch (activeLine)
                        {
                            case "{": 
                                openCount++;
                                break;
                            case "}":
                                closeCount++;
                                finishedClass = true;
                                break;
                            default:
                                break;     // Do nothing - continue to next line.
                        }
                    }
                    else if (activeLine.EndsWith("{"))
                    {
                        openCount++;
                    }

                    if (finishedClass)
                    {
                        // The counts are never reset between classes. They are equal whenever a
                        // class ends, so only their equality matters.
                        inCodeSection = !(openCount == closeCount);
                        if (!inCodeSection)
                        {
                            // classLine holds the one-based line number of the class
                            // declaration. It is passed to CSClass as unitLine.
                            _classes.Add(new CSClass(className, classLines, classLine, new FileInfo(_filename).Name, this));
                            className = string.Empty;
                            classLines.Clear();
                            finishedClass = false;
                        }
                    }
                }
                else
                {
                    className = IsClassDeclaration(line);
                    inCodeSection = className.Length > 0;

                    if (inCodeSection)
                    {
                        classLines.Add(line);
                        // lineNo is one-based at this point, because it is incremented before the
                        // checks.
                        classLine = lineNo;
                    }
                }
            }

            #endregion

            _classes.Sort();
        }

        /// <summary>
        /// Accepts "class X" or "struct X", and longer forms that open with public or internal,
        /// optionally followed by one of partial, static, abstract or sealed, and then class or
        /// struct. It also accepts three-word forms in which one of those modifiers, or abstract,
        /// comes first. The name is the next word as written, so "public sealed class Parser :
        /// Base" gives "Parser" and "class Foo&lt;T&gt;" gives "Foo&lt;T&gt;". Any other line
        /// returns an empty string.
        /// </summary>
        private string IsClassDeclaration(string sourceCode_)
        {
            string[] args = new SourceCodeLine(sourceCode_).ActiveLineSplit;

            if (args.Length > 1)
            {
                switch (args.Length)
                {
                    case 2:
                        if (args[0].ToLower().Equals("class") || args[0].ToLower().Equals("struct"))
                        {
                            return args[1];
                        }
                        break;
                    case 3:
                        if (args[0].Equals("public") || args[0].Equals("internal"))
                        {
                            if (args[1].ToLower().Equals("class") || args[1].ToLower().Equals("struct"))
                            {
                                return args[2];
                            }
                        }
                        if (args[1].Equals("class") || args[1].Equals("struct"))
                        {
                            if (args[0].ToLower().Equals("partial") || args[0].ToLower().Equals("static") || args[0].ToLower().Equals("abstract") || args[0].ToLower().Equals("sealed"))
                            {
                                return args[2];
                            }
                        }
                        if (args[0].Equals("abstract"))
                        {
                            if (args[1].Equals("class") || args[1].Equals("struct"))
                            {
                                return args[2];
                            }
                        }
                        break;
                    default:

                        if (args[0].Equals("public") || args[0].Equals("internal"))
                        {
                            if (args[1].ToLower().Equals("partial") || args[1].ToLower().Equals("static") || args[1].ToLower().Equals("abstract") || args[1].ToLower().Equals("sealed"))
                            {
                                if (args[2].Equals("class") || args[2].Equals("struct"))
                                {
                                    return args[3];
                                }
                            }
                        }
                        if (args[0].Equals("public") || args[0].Equals("internal"))
                        {
                            if (args[1].ToLower().Equals("class") || args[1].ToLower().Equals("struct"))
                            {
                                return args[2];
                            }
                        }
                        break;
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Collects the results of every class. It returns null, not an empty list, when no class
        /// reports anything.
        /// </summary>
        public List<SourceReference> ScanForRecursiveCalls(bool considerMethodSignature_)
        {
            List<SourceReference> recursions = new List<SourceReference>();

            foreach (CSClass class_ in _classes)
            {
                List<SourceReference> refs = class_.ScanForRecursiveCalls(considerMethodSignature_);
                foreach (SourceReference ref_ in refs)
                {
                    recursions.Add(ref_);
                }
            }

            if (recursions.Count > 0)
            {
                return recursions;
            }

            return null;
        }

        public override string ToString()
        {
            return _toString;
        }

        public string Filename
        {
            get { return _filename; }
        }
        public List<string> Namespaces
        {
            get { return _namespaces; }
        }
        public List<string> Using
        {
            get { return _using; }
        }
        /// <summary>
        /// Returns the source code with comments.
        /// </summary>
        public List<string> SourceCode
        {
            get { return _sourceCode; }
        }
        public List<CSClass> Classes
        {
            get { return _classes; }
        }
        public bool HasMethods
        {
            // Only Methods is counted, so a class that holds only constructors does not make this
            // true.
            get { return 0 < _classes.Count(c => c.Methods.Count > 0); }
        }
    }
}
