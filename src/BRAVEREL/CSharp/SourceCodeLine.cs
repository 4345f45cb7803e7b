/*
 * Removes comments from a single line of C# while keeping everything else. Scan walks the trimmed
 * line once, tracking whether it is inside a string literal or a block comment, and copies only
 * characters outside comments to _activeLine. Scanning stops at "//" outside a string. No state
 * carries over between lines, so each line is read as if it starts outside any comment.
 */
using System;

namespace Braverel.CSharp
{
    internal class SourceCodeLine
    {
        private string _fullLine = string.Empty;
        private string _activeLine = string.Empty;

        internal SourceCodeLine(string fullLine_)
        {
            _fullLine = fullLine_;
            Scan();
        }

        private void Scan()
        {
            bool quote = false;     // open.
            bool commentOpen = false;
            bool star = false;
            bool cutOut = false;
            string working = _fullLine.Trim();

            if (working.Length > 0)     // So not empty.
            {
                for (int i = 0; i < working.Length; i++)
                {
                    switch (working[i])
                    {
                        case '"':
                            // A quote inside a comment is dropped and leaves the string state
                            // unchanged.
                            if (!commentOpen)
                            {
                                // A character literal '"' opens no string.
                                if (!(i > 0 && working[i - 1] == '\'' && MatchNext(working, i, '\'')))
                                {
                                    quote = !quote;
                                }
                                _activeLine += working[i];
                            }
                            break;
                        case '/':
                            if (star)
                            {
                                // star is set when a block comment closes on "*", so that the "/"
                                // that follows is dropped instead of being read as the start of a
                                // new comment.
                                star = false;
                            }
                            else if (quote)     // A wee extra.
                            {
                                _activeLine += working[i];
                            }
                            else if (!commentOpen)
                            {
                                commentOpen = MatchNext(working, i, '/');

                                if (commentOpen)
                                {
                                    cutOut = true;
                                }
                                else
                                {
                                    commentOpen = MatchNext(working, i, '*');
                                    if (!commentOpen)
                                    {
                                        _activeLine += working[i];
                                    }
                                }
                            }
                            break;
                        case '*':
                            if (quote)     // A wee extra.
                            {
                                _activeLine += working[i];
                            }
                            else if (commentOpen)
                            {
                                commentOpen = !MatchNext(working, i, '/');
                                if (!commentOpen)
                                {
                                    star = true;
                                }
                            }
                            else
                            {
                                _activeLine += working[i];
                            }
                            break;
                        default:
                            if (!commentOpen)
                            {
                                _activeLine += working[i];
                            }
                            break;
                    }

                    if (cutOut)
                    {
                        break;
                    }
                }
            }
        }

        private bool MatchNext(string line_, int index_, char expectedCharacter_)
        {
            // Returns false at the last character, because there is nothing after it to compare.
            return (index_ < (line_.Length - 1)) && (line_[index_ + 1] == expectedCharacter_);
        }

        public override string ToString()
        {
            return _fullLine;
        }

        /// <summary>
        /// Returns the active part of the line after excluding comments.
        /// </summary>
        public string ActiveLine
        {
            // Trimming here removes the space that sat before a stripped trailing comment.
            get { return _activeLine.Trim(); }
        }
        /// <summary>
        /// Returns the active part of the line after excluding comments
        /// split by spaces into a string array.
        /// </summary>
        public string[] ActiveLineSplit
        {
            // Splits only on spaces, so tabs between words stay inside the words.
            get { return ActiveLine.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries); }
        }
        /// <summary>
        /// Returns the line exactly as given including comments
        /// </summary>
        public string FullLine
        {
            get { return _fullLine; }
        }
    }
}
