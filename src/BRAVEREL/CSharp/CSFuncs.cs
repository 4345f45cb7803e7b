using System.Collections.ObjectModel;

namespace Braverel.CSharp
{
    public static class CSFuncs
    {
        /// <summary>
        /// The C# keyword type names; DNetTypes holds their .NET short names at the same index.
        /// </summary>
        public static readonly ReadOnlyCollection<string> Types = new ReadOnlyCollection<string>(new string[]
        {
            "bool", "byte", "sbyte", "char", "decimal", "double", "float", "int", "uint", "long", "ulong", "short", "ushort", "object", "string"
        });
        public static readonly ReadOnlyCollection<string> DNetTypes = new ReadOnlyCollection<string>(new string[]
        {
            "Boolean", "Byte", "SByte", "Char", "Decimal", "Double", "Single", "Int32", "UInt32", "Int64", "UInt64", "Int16", "UInt16", "Object", "String"
        });
    }
}
