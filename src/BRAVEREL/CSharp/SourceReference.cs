namespace Braverel.CSharp
{
    /// <summary>
    /// One place in the source: the unit (file), the method, the 1-based line and its text.
    /// </summary>
    public class SourceReference
    {
        private string _unitName;
        private string _methodName;
        private uint _line;
        private string _text;

        public SourceReference(string unitName_, string methodName_, uint line_, string text_)
        {
            _unitName = unitName_;
            _methodName = methodName_;
            _line = line_;
            _text = text_;
        }

        public string UnitName
        {
            get { return _unitName; }
        }
        public string MethodName
        {
            get { return _methodName; }
        }
        public uint Line
        {
            get { return _line; }
        }
        public string Text
        {
            get { return _text; }
        }
    }
}
