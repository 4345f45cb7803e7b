/*
 * Tests the C# scanner end to end. Each test writes source text, usually the shared Sample, to
 * Sample.cs in a fresh temporary folder. It reads that file back through CSUnit and checks the
 * classes, methods, line numbers and recursive calls reported. CSType's name resolution is tested
 * on its own. xUnit makes a new instance for every test, so each test gets its own folder name,
 * and Dispose deletes that folder afterwards.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Braverel.CSharp;
using Xunit;

namespace Braverel.Tests
{
    public class CSharpTests : IDisposable
    {
        private const string Sample = @"using System;
using System.Collections.Generic;

namespace Sample.Code {
    static class Util
    {
        public static void Main()
        {
        }
        public static int Fact(int n_)
        // counts down
        {
            return n_ < 2 ? 1 : n_ * Fact(n_ - 1);
        }
        public static string Str(int a_, int b_) { return Str(a_) + b_; }
        public static string Str(int a_)
        {
            return a_.ToString();
        }
    }
    partial class Ab
        : Base
    {
        public Ab()
        {
        }
        public Ab(int x_)
            : base(x_)
        {
        }
        ~Ab()
        {
        }
    }
    public class Empty
    {
    }
}
";
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "CSharpTests" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            if (Directory.Exists(_folder))
            {
                Directory.Delete(_folder, true);
            }
        }

        private CSUnit Scan(string source_)
        {
            Directory.CreateDirectory(_folder);
            string path = Path.Combine(_folder, "Sample.cs");
            File.WriteAllText(path, source_);
            return new CSUnit(path);
        }

        private static CSClass Class(CSUnit unit_, string name_)
        {
            return unit_.Classes.Single(c => c.Name == name_);
        }

        // "Name@line(arguments)" of each, in source order.
        private static string[] Described(List<CSMethodConstruct> methods_)
        {
            // Sorting by line keeps this description independent of the scanner's own order, which
            // lists methods by name, as Fact, Main, Str, Str shows.
            return methods_.OrderBy(m => m.Line).Select(m => m.Name + "@" + m.Line + "(" + m.Arguments + ")").ToArray();
        }

        [Fact]
        public void ScansUnitClassesConstructorsDestructorsAndMethods()
        {
            CSUnit unit = Scan(Sample);
            Assert.Equal(new[] { "System", "System.Collections.Generic" }, unit.Using);
            Assert.Equal(new[] { "Sample.Code" }, unit.Namespaces);
            // Classes come back in name order, not source order, since Util is first in the
            // source.
            Assert.Equal(new[] { "Ab", "Empty", "Util" }, unit.Classes.Select(c => c.Name));
            Assert.True(unit.HasMethods);

            CSClass util = Class(unit, "Util");
            Assert.Equal(new[] { "Util.Fact", "Util.Main", "Util.Str", "Util.Str" }, util.Methods.Select(m => m.Name));
            Assert.Equal(new[] { "Util.Main@7()", "Util.Fact@10(int n_)", "Util.Str@15(int a_, int b_)", "Util.Str@16(int a_)" }, Described(util.Methods));
            CSClass ab = Class(unit, "Ab");
            Assert.Equal(new[] { "Ab.Ab@24()", "Ab.Ab@27(int x_)" }, Described(ab.Constructors));
            Assert.Equal(new[] { "Ab.~Ab@31()" }, Described(ab.Destructors));
            Assert.Empty(ab.Methods);
            Assert.Empty(Class(unit, "Empty").Methods);

            // A path that does not exist gives an empty unit instead of an exception.
            CSUnit missing = new CSUnit(Path.Combine(_folder, "Missing.cs"));
            Assert.Empty(missing.Classes);
            Assert.False(missing.HasMethods);
        }

        [Fact]
        public void FindsRecursiveCalls()
        {
            CSUnit unit = Scan(Sample);
            SourceReference[] any = unit.ScanForRecursiveCalls(false).OrderBy(r => r.Line).ToArray();
            Assert.Equal(new[] { "Util.Fact@13", "Util.Str@15" }, any.Select(r => r.MethodName + "@" + r.Line));
            Assert.Equal("Sample.cs", any[0].UnitName);
            Assert.Equal("return n_ < 2 ? 1 : n_ * Fact(n_ - 1);", any[0].Text.Trim());

            // With the signature, Str(a_, b_) calling Str(a_) is another overload.
            Assert.Equal(new uint[] { 13 }, unit.ScanForRecursiveCalls(true).Select(r => r.Line));
            Assert.Empty(Class(unit, "Ab").ScanForRecursiveCalls(false));
        }

        [Fact]
        public void ResolvesTypeNames()
        {
            // Validated is true only when the name resolves to a loaded type through one of the
            // prefixes, as the NoSuchType case shows.
            CSType uri = new CSType("Uri", new List<string> { "System." });
            Assert.True(uri.Validated);
            Assert.Equal("System.Uri", uri.FullName);

            List<string> prefixes = new List<string> { "System.Collections.Generic." };
            CSType list = new CSType("List<int>", prefixes, new List<CSType> { new CSType("int", prefixes) });
            Assert.True(list.Validated);
            Assert.Equal(typeof(List<int>).FullName, list.FullName);
            Assert.False(new CSType("NoSuchType", prefixes).Validated);
        }

        [Fact]
        public void EndsEachBodyAtItsOwnBraces()
        {
            // Fact's declaration and Ab's are followed by a comment or a base line, after an
            // earlier body.
            CSUnit unit = Scan(Sample);
            Assert.Contains(unit.ScanForRecursiveCalls(true), r => r.MethodName == "Util.Fact");
            Assert.Single(Class(unit, "Ab").Destructors);
        }

        [Fact]
        public void GivesOneLineMethodItsOwnLine()
        {
            // The two-argument Str opens and closes its body on its declaration line, 15.
            Assert.Contains(Class(Scan(Sample), "Util").Methods, m => m.Line == 15);
        }

        [Fact]
        public void TakesMethodNameBeforeParenthesis()
        {
            Assert.Equal(new[] { "Util.Fact", "Util.Main", "Util.Str", "Util.Str" }, Class(Scan(Sample), "Util").Methods.Select(m => m.Name));
        }

        [Fact]
        public void FindsModifiedClassDeclarations()
        {
            // In "class partial P" the modifier comes after the word class, so P is not reported,
            // while modifiers placed before class still are.
            CSUnit unit = Scan("sealed class S\n{\n}\nclass partial P\n{\n}\nstatic class T\n{\n}\n");
            Assert.Equal(new[] { "S", "T" }, unit.Classes.Select(c => c.Name));
        }

        [Fact]
        public void FindsConstructorsOfShortClassNames()
        {
            // Ab has a parameterless constructor and one whose base call is on the next line, and
            // both must be counted.
            Assert.Equal(2, Class(Scan(Sample), "Ab").Constructors.Count);
        }

        [Fact]
        public void ResolvesGenericNamesWithoutSubTypes()
        {
            List<string> prefixes = new List<string> { "System.Collections.Generic." };
            Assert.Equal(typeof(List<int>).FullName, new CSType("List<int>", prefixes).FullName);
            Assert.Equal(typeof(Dictionary<string, int>).FullName, new CSType("Dictionary<string, int>", prefixes).FullName);
        }

        [Fact]
        public void CountsNoBraceOfAFieldInitialiser()
        {
            // The initialiser's braces open and close on the field line, so the methods after it
            // keep their lines, 4 and 7.
            CSUnit unit = Scan("class F\n{\n    private Random _r = new Random(1) { };\n    public void A()\n    {\n    }\n    public void B()\n    {\n    }\n}\n");
            Assert.Equal(new[] { "F.A@4()", "F.B@7()" }, Described(Class(unit, "F").Methods));
        }

        [Fact]
        public void StoresNamespaceWithoutBrace()
        {
            Assert.Equal(new[] { "Sample.Code" }, Scan(Sample).Namespaces);
        }
    }
}
