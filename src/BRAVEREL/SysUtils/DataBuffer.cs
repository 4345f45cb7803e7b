/*
 * Holds a private byte array and offers string-like operations on it, treating each char as one
 * byte. Text enters through StringToBuffer, which can also turn escape sequences into control
 * bytes. Searching rests on Match, which honours CaseSensitive. IndexOf counts matches by instance
 * number, and LastIndexOf, InstancesOf, IndexOfBeyond, EndsWith and byte-array Replace call it
 * with rising instance numbers, directly or through LastIndexOf. Insert, Remove, RemoveAll,
 * Replace, Reverse, ToUpper and ToLower return new arrays and leave the held bytes alone, whereas
 * AppendToBuffer and the DeleteFromBuffer overloads replace them.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Braverel.SysUtils
{
    public class DataBuffer
    {
        //This class represents a buffer of bytes where data manipulation functions are available

        protected byte[] _buffer;
        /// <summary>
        /// Starts true; when false, Match lets a pair of letters that differ only in case count as
        /// equal.
        /// </summary>
        private bool _caseSensitive = true;

        /// <summary>
        /// Copies element by element, so later changes to the caller's array don't reach this
        /// buffer.
        /// </summary>
        public DataBuffer(byte[] buffer_)
        {
            _buffer = new byte[buffer_.Length];
            for (int count = 0; count < buffer_.Length; count++)
            {
                _buffer[count] = buffer_[count];
            }
        }

        /// <summary>
        /// Copies the input, then truncates or pads it to exactly fixedLength_ bytes. For example,
        /// "abc" with fixedLength_ 5 and pad 0x20 gives "abc" plus two spaces, and with
        /// fixedLength_ 2 gives "ab".
        /// </summary>
        public DataBuffer(byte[] buffer_, uint fixedLength_, byte pad_)
        {
            byte[] local_copyOf_buffer_;

            local_copyOf_buffer_ = new byte[buffer_.Length];

            for (int count = 0; count < buffer_.Length; count++)
            {
                local_copyOf_buffer_[count] = buffer_[count];
            }

            this._buffer = local_copyOf_buffer_;
            this.InitialiseFixedLengthBuffer(local_copyOf_buffer_, fixedLength_, pad_);
        }

        /// <summary>
        /// Fills a new buffer of length_ bytes with pad_; a zero length throws ArgumentException
        /// before anything is allocated.
        /// </summary>
        public DataBuffer(uint length_, byte pad_)
        {
            if (0 == length_)
            {
                throw new ArgumentException("The length_ argument must be greater than zero");
            }

            this._buffer = new byte[length_];

            for (int count = 0; count < length_; count++)
            {
                this._buffer[count] = pad_;
            }
        }

        public DataBuffer(string buffer_)
        {
            this._buffer = this.StringToBuffer(buffer_);
        }

        public DataBuffer(string buffer_, uint fixedLength_, byte pad_)
        {
            this._buffer = this.StringToBuffer(buffer_);
            this.InitialiseFixedLengthBuffer(this._buffer, fixedLength_, pad_);
        }

        /// <summary>
        /// Decodes escape sequences as chosen by the second argument; see the two-argument
        /// StringToBuffer.
        /// </summary>
        public DataBuffer(string buffer_, EscapeSequenceInterpretationType escapeSequenceInterpretationType_)
        {
            this._buffer = this.StringToBuffer(buffer_, escapeSequenceInterpretationType_);
        }

        public DataBuffer(byte byte_)
        {
            this._buffer = new byte[1];
            this._buffer[0] = byte_;
        }

        /// <summary>
        /// Narrows the char to a single byte, as StringToBuffer does for each char.
        /// </summary>
        public DataBuffer(char character_)
        {
            this._buffer = new byte[1];
            this._buffer[0] = (byte)character_;
        }

        /// <summary>
        /// Both callers pass the array already held in _buffer, so testing buffer_.Length here and
        /// then acting on _buffer through SubBuffer or AppendToBuffer works on the same bytes.
        /// Equal length leaves the buffer untouched; zero throws.
        /// </summary>
        private void InitialiseFixedLengthBuffer(byte[] buffer_, uint fixedLength_, byte pad_)
        {
            if (0 == fixedLength_)
            {
                throw new ArgumentException("The fixedLength_ argument must be greater than zero");
            }
            else if (buffer_.Length > fixedLength_)
            {
                this._buffer = this.SubBuffer(0, (int)fixedLength_);
            }
            else if (buffer_.Length < fixedLength_)
            {
                int padAmount;

                // Example: 3 bytes and fixedLength_ 5 give padAmount 2.
                padAmount = (int)fixedLength_ - buffer_.Length;
                byte[] localCopyOf_padBuffer_ = new byte[padAmount];

                for (int count = 0; count < padAmount; count++)
                {
                    localCopyOf_padBuffer_[count] = pad_;
                }

                this.AppendToBuffer(localCopyOf_padBuffer_);
            }
        }

        /// <summary>
        /// Tests whether needle_ sits at position start. A needle that would run past the end fails
        /// at once rather than reading out of range. With CaseSensitive true only identical bytes
        /// match.
        /// </summary>
        private bool Match(byte[] needle_, int start)
        {
            if (needle_.Length + start > _buffer.Length)
            {
                return false;
            }

            for (int n = 0; n < needle_.Length; n++)
            {
                //give it a second chance by treating upper/lowercase as "Match"
                if (needle_[n] != _buffer[n + start])
                {
                    if (!_caseSensitive)
                    {
                        if (char.IsLetter((char)needle_[n]) && char.IsLetter((char)_buffer[n + start]))
                        {
                            // we have mismatched characters. they're letters.
                            // therefore we can try changing the case of the first one and see if that works
                            // first convert needle_[n] to a char:
                            char reversed = (char)needle_[n];
                            // Flips the needle byte's case and compares again, so needle 'a' (97)
                            // matches buffer 'A' (65). Non-letters, or letters still unequal after
                            // the flip, end the match.
                            if (char.IsUpper(reversed))
                            {
                                reversed = char.ToLower(reversed);
                            }
                            else
                            {
                                reversed = char.ToUpper(reversed);
                            }
                            if (reversed != _buffer[n + start])
                            {
                                return false;
                            }
                        }
                        else
                        {
                            return false;
                        }
                    }
                    else
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Each char becomes one byte through a narrowing cast, with no terminating zero added, so
        /// the result has exactly buffer_.Length bytes.
        /// </summary>
        private byte[] StringToBuffer(string buffer_)
        {
            //Regardless of the encoding of the string, BRAVEREL applications originated from the C language.
            //In the C language, all strings are ASCII with terminating zero byte ([NUL]).

            byte[] localBuffer_ = new byte[buffer_.Length];
            int index = -1;
            foreach (char character_ in buffer_)
            {
                localBuffer_[++index] = (byte)character_;
            }
            return localBuffer_;
        }

        /// <summary>
        /// Scans buffer_ from the front. At each step it either decodes a listed escape sequence
        /// into one byte or copies one char, then cuts what it consumed off the string. A sequence
        /// of two or more chars becomes one byte, so the output can only shrink; that is why
        /// localBuffer_ is sized to the input and trimmed to count at the end.
        /// </summary>
        private byte[] StringToBuffer(string buffer_, EscapeSequenceInterpretationType escapeSequenceInterpretationType_)
        {
            //if you pass into here a preterpreted string there may or may not be issues converting it to a buffer

            if (0 == buffer_.Length)
            {
                return new byte[0];
            }

            string[] escapeSequenceArray = null;

            // None reuses the plain conversion; Cs and Ascii each pick the list of sequences to
            // recognise.
            switch (escapeSequenceInterpretationType_)
            {
                case EscapeSequenceInterpretationType.None:
                    return StringToBuffer(buffer_);

                case EscapeSequenceInterpretationType.Cs:
                    // Entry 0 is a backslash followed by the digit zero; the rest are
                    // single-letter escapes.
                    escapeSequenceArray = new string[] { "\\0", @"\a", @"\b", @"\t", @"\n", @"\v", @"\f", @"\r" };
                    break;

                case EscapeSequenceInterpretationType.Ascii:
                    // Listed in order of their byte values 0 to 31, so the index found is the byte
                    // to write.
                    escapeSequenceArray = new string[] { @"\NUL", @"\SOH", @"\STX", @"\ETX", @"\EOT", @"\ENQ", @"\ACK", @"\BEL", @"\BS", @"\HT", @"\LF", @"\VT", @"\FF", @"\CR", @"\SO", @"\SI", @"\DLE", @"\DC1", @"\DC2", @"\DC3", @"\DC4", @"\NAK", @"\SYN", @"\ETB", @"\CAN", @"\EM", @"\SUB", @"\ESC", @"\FS", @"\GS", @"\RS", @"\US" };
                    break;
            }

            int bufferLength_ = buffer_.Length;
            byte[] localBuffer_ = new byte[bufferLength_];
            int charIndex = -1;
            int count = 0;

            while (0 < buffer_.Length)
            {
                int escapeSequenceIndex = -1;
                bool isEscapeSequence_ = false;
                // The first entry whose text begins the remaining string wins. '\SOH' is listed
                // before '\SO', so '\SOH' is never cut short to SO.
                foreach (string escapeSequence_ in escapeSequenceArray)
                {
                    escapeSequenceIndex++;
                    if (buffer_.StartsWith(escapeSequence_))
                    {
                        isEscapeSequence_ = true;
                        break;
                    }
                }

                if (isEscapeSequence_)
                {
                    //N.B. What do you want this thing to do?
                    //Do you want \CR\LF and/or Hex line endings or just ASCII?
                    //Do you want Lua representations or Regular Expressions?
                    //Do you want Plain C or just C#?

                    //You get what you get!
                    int escapeSequenceByte_ = escapeSequenceInterpretationType_ == EscapeSequenceInterpretationType.Ascii ? escapeSequenceIndex : -1;

                    // In Cs mode the index is mapped to its control byte: entry 0 gives 0 and the
                    // others add 6. So '\a' (index 1) gives 7, '\t' (index 3) gives 9 and '\r'
                    // (index 7) gives 13.
                    if (-1 == escapeSequenceByte_)
                    {
                        switch (escapeSequenceIndex)
                        {
                            case 0:
                                escapeSequenceByte_ = 0;
                                break;

                            default:
                                escapeSequenceByte_ = escapeSequenceIndex + 6;
                                break;
                        }
                    }

                    localBuffer_[++charIndex] = (byte)escapeSequenceByte_;

                    //now trim the string ready for next char
                    buffer_ = buffer_.Substring(escapeSequenceArray[escapeSequenceIndex].Length);
                }
                else
                {
                    localBuffer_[++charIndex] = (byte)buffer_[0];

                    //now trim the string ready for next char
                    buffer_ = buffer_.Substring(1);
                }
                // count tracks bytes written, one per step whatever length was consumed.
                count++;
            }

            // Example: A, backslash, t, B in Cs mode is 4 chars but yields 3 bytes (65, 9, 66), so
            // the copy below trims the array to 3.
            if (count == bufferLength_)
            {
                return localBuffer_;
            }

            byte[] returnValue_ = new byte[count];

            for (int i = 0; i < count; i++)
            {
                returnValue_[i] = localBuffer_[i];
            }

            return returnValue_;
        }

        /// <summary>
        /// Maps each byte to the char of the same code, showing zero bytes as a middle dot so they
        /// stay visible.
        /// </summary>
        public override string ToString()
        {
            string localBuffer_ = string.Empty;

            foreach (byte localByte_ in this._buffer)
            {
                if (0 < localByte_)
                {
                    localBuffer_ += (char)localByte_;
                }
                else
                {
                    localBuffer_ += '·';
                }
            }
            return localBuffer_;
        }

        /// <summary>
        /// Equal when the other object is a DataBuffer with the same bytes in the same order;
        /// CaseSensitive plays no part.
        /// </summary>
        public override bool Equals(Object obj)
        {
            return obj is DataBuffer && this.IsEqual(((DataBuffer)obj).Buffer);
        }

        /// <summary>
        /// Example: bytes {1, 2} give (17 * 31 + 1) * 31 + 2 = 16370.
        /// </summary>
        public override int GetHashCode()
        {
            // Follows the bytes, as Equals does.
            int hash_ = 17;
            foreach (byte localByte_ in this._buffer)
            {
                hash_ = hash_ * 31 + localByte_;
            }
            return hash_;
        }

        /// <summary>
        /// Returns the first match that starts strictly after startIndex_, or -1, by asking IndexOf
        /// for instance 1, 2, 3 and so on. For 'abab' and 'ab' with startIndex_ 0, instance 1 is at
        /// 0 (not beyond) and instance 2 is at 2, which is returned.
        /// </summary>
        public int IndexOfBeyond(byte[] subBuffer_, int startIndex_)
        {
            bool found = false;
            int index = -1;

            uint instance_ = 0;

            while (!found)
            {
                index = this.IndexOf(subBuffer_, ++instance_);
                found = -1 == index || index > startIndex_;
            }

            return index;
        }

        /// <summary>
        /// Same search, but the count starts at instance_ instead of 1. An instance_ of 0 makes
        /// IndexOf return -1 at once, ending the loop.
        /// </summary>
        public int IndexOfBeyond(byte[] subBuffer_, uint instance_, int startIndex_)
        {
            bool found = false;
            int index = -1;

            while (!found)
            {
                index = this.IndexOf(subBuffer_, instance_);

                found = -1 == index || index > startIndex_;

                if (!found)
                {
                    instance_++;
                }
            }

            return index;
        }

        /// <summary>
        /// Slides the needle one position at a time and counts every position where Match succeeds,
        /// so matches may overlap: in 'aaa', 'aa' is instance 1 at 0 and instance 2 at 1. Instance
        /// numbers start at 1. An instance of 0, a null needle or a needle longer than the buffer
        /// returns -1.
        /// </summary>
        public int IndexOf(byte[] subBuffer_, uint instance_)
        {
            if (instance_ < 1 || null == subBuffer_)
            {
                return -1;
            }

            int localInstanceCounter = 0; ;
            if (subBuffer_.Length <= this._buffer.Length)
            {
                for (int index = 0; index <= this._buffer.Length - subBuffer_.Length; index++)
                {
                    if (this.Match(subBuffer_, index))
                    {
                        if (++localInstanceCounter == instance_)
                        {
                            return index;
                        }
                    }
                }
            }

            return -1;
        }

        public int IndexOf(byte[] subBuffer_)
        {
            return this.IndexOf(subBuffer_, 1);
        }

        /// <summary>
        /// String needles go through the plain one-byte-per-char conversion, with no escape
        /// decoding.
        /// </summary>
        public int IndexOf(string subBuffer_, uint instance_)
        {
            return IndexOf(this.StringToBuffer(subBuffer_), instance_);
        }

        public int IndexOf(string subBuffer_)
        {
            return this.IndexOf(subBuffer_, 1);
        }

        /// <summary>
        /// Finds the last match by asking for ever higher instances until IndexOf returns -1,
        /// keeping the last position seen; the buffer is rescanned from the start for each
        /// instance.
        /// </summary>
        public int LastIndexOf(byte[] buffer_)
        {
            int lastIndex = -1;
            int currentIndex = 0;

            uint instance_ = 0;

            while (-1 < currentIndex)
            {
                currentIndex = this.IndexOf(buffer_, ++instance_);
                if (-1 < currentIndex)
                {
                    lastIndex = currentIndex;
                }
            }

            return lastIndex;
        }

        public int LastIndexOf(string buffer_)
        {
            return this.LastIndexOf(this.StringToBuffer(buffer_));
        }

        /// <summary>
        /// Replaces each byte that maps to a control character, such as 0 to 31, with '-'; other
        /// bytes become the char of the same code.
        /// </summary>
        public string ToPrintableString()
        {
            string localBuffer_ = string.Empty;
            foreach (byte character_ in this._buffer)
            {
                localBuffer_ += !Char.IsControl((char)character_) ? (char)character_ : '-';
            }

            return localBuffer_;
        }

        /// <summary>
        /// Exact byte-by-byte comparison, ignoring CaseSensitive. Arrays of different length are
        /// unequal without looking at their contents.
        /// </summary>
        public bool IsEqual(byte[] buffer_)
        {
            if (buffer_.Length == this._buffer.Length)
            {
                int index = -1;
                foreach (byte byte_ in this._buffer)
                {
                    if (byte_ != buffer_[++index])
                    {
                        return false;
                    }
                }
                return true;
            }
            return false;
        }

        public bool IsEqual(string buffer_)
        {
            return this.IsEqual(this.StringToBuffer(buffer_));
        }

        /// <summary>
        /// True only when the first match, under the current case setting, is at position 0.
        /// </summary>
        public bool StartsWith(byte[] buffer_)
        {
            return 0 == this.IndexOf(buffer_);
        }

        public bool StartsWith(string buffer_)
        {
            return 0 == this.IndexOf(buffer_);
        }

        /// <summary>
        /// Compares the last match's position with where a needle ending at the last byte must
        /// start: for 'abcbc' and 'bc' the last match is 3, which equals 5 - 2.
        /// </summary>
        public bool EndsWith(byte[] buffer_)
        {
            if (this._buffer.Length >= buffer_.Length)
            {
                int lastIndex = this.LastIndexOf(buffer_);
                if (-1 < lastIndex)
                {
                    return lastIndex == this._buffer.Length - buffer_.Length;
                }
            }
            return false;
        }

        public bool EndsWith(string buffer_)
        {
            return this.EndsWith(this.StringToBuffer(buffer_));
        }

        public bool Contains(byte[] buffer_)
        {
            return -1 < this.IndexOf(buffer_);
        }

        public bool Contains(string buffer_)
        {
            return this.Contains(this.StringToBuffer(buffer_));
        }

        /// <summary>
        /// Counts overlapping matches, so 'aa' occurs 3 times in 'aaaa'.
        /// </summary>
        public uint InstancesOf(byte[] buffer_)
        {
            uint count = 0;

            int currentIndex = 0;
            uint instance_ = 0;

            while (-1 < currentIndex)
            {
                currentIndex = this.IndexOf(buffer_, ++instance_);
                if (-1 < currentIndex)
                {
                    count++;
                }
            }

            return count;

        }
        public uint InstancesOf(string buffer_)
        {
            return this.InstancesOf(this.StringToBuffer(buffer_));
        }

        public byte[] SubBuffer(int index_)
        {
            return this.SubBuffer(index_, this._buffer.Length - index_);
        }

        /// <summary>
        /// Returns a new copy of length_ bytes starting at index_, or null when index_ + length_
        /// runs past the end.
        /// </summary>
        public byte[] SubBuffer(int index_, int length_)
        {
            if (index_ + length_ <= this._buffer.Length)
            {
                byte[] localBuffer_ = new byte[length_];

                int i = 0;
                int j = -1;
                for (; i < length_; i++)
                {
                    localBuffer_[++j] = _buffer[index_++];
                }

                return localBuffer_;
            }

            return null;
        }

        /// <summary>
        /// Works on a private copy, repeatedly cutting off the part before the first delimiter
        /// together with the delimiter itself. Adjacent or leading delimiters give empty pieces,
        /// but an empty remainder at the end is dropped: ',a' gives an empty piece then 'a', while
        /// 'a,b,' gives 'a' and 'b'.
        /// </summary>
        public byte[][] Split(byte[] delimiter_)
        {
            DataBuffer localBuffer = new DataBuffer(this._buffer);
            List<byte[]> localBufferArray_ = new List<byte[]>();

            int instance_ = 0;

            while (-1 < instance_)
            {
                instance_ = localBuffer.IndexOf(delimiter_);

                if (-1 < instance_)
                {
                    localBufferArray_.Add(localBuffer.SubBuffer(0, instance_));
                    localBuffer.DeleteFromBuffer(0, instance_ + delimiter_.Length);
                }
            }

            if (0 < localBuffer.Buffer.Length)
            {
                localBufferArray_.Add(localBuffer.Buffer);
            }

            byte[][] localByteArray_ = new byte[localBufferArray_.Count][];

            instance_ = -1;
            foreach (byte[] localBuffer_ in localBufferArray_)
            {
                localByteArray_[++instance_] = localBuffer_;
            }

            return localByteArray_;
        }

        public byte[][] Split(byte delimiter_)
        {
            byte[] localDelimiterBuffer = new byte[1];
            localDelimiterBuffer[0] = delimiter_;
            return this.Split(localDelimiterBuffer);
        }


        public byte[][] Split(char delimiter_)
        {
            return this.Split((byte)delimiter_);
        }

        /// <summary>
        /// Converts the delimiter one byte per char, as StringToBuffer does.
        /// </summary>
        public byte[][] Split(string delimiter_)
        {
            byte[] localDelimiterBuffer = new byte[delimiter_.Length];
            int index = -1;
            foreach (char delimiterChar_ in delimiter_)
            {
                localDelimiterBuffer[++index] = (byte)delimiterChar_;
            }

            return this.Split(localDelimiterBuffer);
        }

        /// <summary>
        /// Builds a new array in three runs: bytes before index_, the inserted bytes, then the rest
        /// shifted right by buffer_.Length. For 'abc', index 1 and 'XY' this gives 'aXYbc'. index_
        /// may equal Length to append at the end; outside 0 to Length the result is null.
        /// </summary>
        public byte[] Insert(int index_, byte[] buffer_)
        {
            if (-1 < index_ && index_ <= this._buffer.Length)
            {
                byte[] localBuffer_ = new byte[this._buffer.Length + buffer_.Length];

                for (int a = 0; a < index_; a++)
                {
                    localBuffer_[a] = this._buffer[a];
                }

                for (int b = index_; b < index_ + buffer_.Length; b++)
                {
                    localBuffer_[b] = buffer_[b - index_];
                }

                for (int c = index_ + buffer_.Length; c < localBuffer_.Length; c++)
                {
                    localBuffer_[c] = this._buffer[c - buffer_.Length];
                }

                return localBuffer_;
            }

            return null;

        }

        public byte[] Remove(int startIndex_)
        {
            return this.Remove(startIndex_, this._buffer.Length - startIndex_);
        }

        /// <summary>
        /// Copies every byte outside the range startIndex_ to startIndex_ + count_ - 1 into a new
        /// array, so 'abcdef' with 2 and 3 gives 'abf'. A start outside the buffer returns null.
        /// </summary>
        public byte[] Remove(int startIndex_, int count_)
        {
            if (-1 < startIndex_ && startIndex_ < this._buffer.Length)
            {

                byte[] localBuffer_ = new byte[this._buffer.Length - count_];

                int sourceIndex = -1;
                int targetIndex = -1;
                foreach (byte byte_ in this._buffer)
                {
                    if (++sourceIndex < startIndex_ || sourceIndex >= startIndex_ + count_)
                    {
                        localBuffer_[++targetIndex] = byte_;
                    }
                }

                return localBuffer_;
            }
            return null;
        }

        /// <summary>
        /// Returns null when the byte is absent, which lets callers tell "no change" from an empty
        /// result. Both the presence test and the removal follow CaseSensitive.
        /// </summary>
        public byte[] RemoveAll(byte byte_)
        {

            if (this.Contains(new byte[] { byte_ }))
            {
                List<byte> localByteList_ = new List<byte>();
                foreach (byte localByte_ in this._buffer)
                {
                    // Each byte is wrapped in a one-byte DataBuffer with the same case setting and
                    // tested against byte_, so with CaseSensitive false, removing 'a' also drops
                    // 'A'.
                    if (!new DataBuffer(localByte_) { CaseSensitive = this._caseSensitive }.Contains(new byte[] { byte_ }))
                    {
                        localByteList_.Add(localByte_);
                    }
                }

                byte[] localByteBuffer_ = new byte[localByteList_.Count];

                int index = -1;
                foreach (byte localByte_ in localByteList_)
                {
                    localByteBuffer_[++index] = localByte_;
                }

                return localByteBuffer_;
            }

            return null;
        }

        //N.B These return new buffers they don't change the internal buffer(s)
        public byte[] Replace(byte oldByte_, byte newByte_)
        {
            // Exact byte comparison, independent of CaseSensitive; the result always has the
            // buffer's length.
            byte[] localBuffer_ = new byte[this._buffer.Length];

            int index = -1;
            foreach (byte byte_ in this._buffer)
            {
                if (byte_ == oldByte_)
                {
                    localBuffer_[++index] = newByte_;
                }
                else
                {
                    localBuffer_[++index] = byte_;
                }
            }

            return localBuffer_;
        }

        /// <summary>
        /// Returns null when oldBytes_ does not occur, and matching follows CaseSensitive. Each
        /// match is looked for after the end of the previous one, so matches never overlap. For n
        /// matches the new length is Length - old.Length * n + new.Length * n. For example, "a-b-c"
        /// with "-" replaced by "::" gives 5 - 2 + 4 = 7 bytes.
        /// </summary>
        public byte[] Replace(byte[] oldBytes_, byte[] newBytes_)
        {
            uint instance_ = 0;
            int index = 0;

            List<int> indexOfBytesToBeReplaced = new List<int>();
            while (-1 < index)
            {
                index = this.IndexOf(oldBytes_, ++instance_);
                // A match starting inside the previously kept match is skipped: in 'aaa' with
                // 'aa', IndexOf reports 0 and 1, and only 0 is kept.
                if (-1 < index && (0 == indexOfBytesToBeReplaced.Count || index >= indexOfBytesToBeReplaced[indexOfBytesToBeReplaced.Count - 1] + oldBytes_.Length))
                {
                    indexOfBytesToBeReplaced.Add(index);
                }
            }

            if (0 < indexOfBytesToBeReplaced.Count)
            {
                int localBufferLength_ = 0;

                if (oldBytes_.Length == newBytes_.Length)
                {
                    localBufferLength_ = this._buffer.Length;
                }
                else
                {
                    localBufferLength_ = this._buffer.Length - (oldBytes_.Length * indexOfBytesToBeReplaced.Count) + (newBytes_.Length * indexOfBytesToBeReplaced.Count);
                }

                byte[] localBuffer_ = new byte[localBufferLength_];

                int localBufferIndex = -1;
                int lastIndex_ = 0;

                // For each match, copy the untouched bytes since the end of the previous match,
                // then the replacement; lastIndex_ then points past the old bytes.
                foreach (int i in indexOfBytesToBeReplaced)
                {
                    for (int j = lastIndex_; j < i; j++)
                    {
                        localBuffer_[++localBufferIndex] = this._buffer[j];
                    }
                    lastIndex_ = i + oldBytes_.Length;

                    for (int k = 0; k < newBytes_.Length; k++)
                    {
                        localBuffer_[++localBufferIndex] = newBytes_[k];
                    }
                }

                // Copies whatever follows the last match.
                if (lastIndex_ < this._buffer.Length)
                {
                    for (int j = lastIndex_; j < this._buffer.Length; j++)
                    {
                        localBuffer_[++localBufferIndex] = this._buffer[j];
                    }
                }

                return localBuffer_;
            }

            return null;
        }

        public byte[] Reverse()
        {
            byte[] localBuffer_ = new byte[this._buffer.Length];

            int index = -1;
            for (int i = this._buffer.Length - 1; i > -1; i--)
            {
                localBuffer_[++index] = this._buffer[i];
            }

            return localBuffer_;
        }

        /// <summary>
        /// Only ASCII 'a' to 'z' (97 to 122) shift down by 32; every other byte, including those
        /// above 127, is copied unchanged.
        /// </summary>
        public byte[] ToUpper()
        {
            byte[] localBuffer_ = new byte[this._buffer.Length];

            int index = -1;
            foreach (byte b in this._buffer)
            {
                if (97 <= b && 122 >= b)
                {
                    localBuffer_[++index] = (byte)(b - 32);
                }
                else
                {
                    localBuffer_[++index] = b;
                }
            }

            return localBuffer_;

        }

        /// <summary>
        /// Mirror of ToUpper: only 'A' to 'Z' (65 to 90) move up by 32.
        /// </summary>
        public byte[] ToLower()
        {

            byte[] localBuffer_ = new byte[this._buffer.Length];

            int index = -1;
            foreach (byte b in this._buffer)
            {
                if (65 <= b && 90 >= b)
                {
                    localBuffer_[++index] = (byte)(b + 32);
                }
                else
                {
                    localBuffer_[++index] = b;
                }
            }

            return localBuffer_;
        }

        /// <summary>
        /// Treats zero bytes as separators and drops empty runs, so {'a', 0, 0, 'b', 0} gives 'a'
        /// and 'b'.
        /// </summary>
        public List<string> ToStrings()
        {
            List<string> localStrings_ = new List<string>();

            string localCurrentString_ = string.Empty;
            foreach (byte localByte_ in this._buffer)
            {
                if (0 < localByte_)
                {
                    localCurrentString_ += (char)localByte_;
                }
                else if (0 < localCurrentString_.Length)
                {
                    localStrings_.Add(localCurrentString_);
                    localCurrentString_ = string.Empty;
                }
            }

            if (0 < localCurrentString_.Length)
            {
                localStrings_.Add(localCurrentString_);
            }

            return localStrings_;
        }

        /// <summary>
        /// Removes every occurrence of each listed byte from the held bytes, one listed byte at a
        /// time, through RemoveAll and so under its case setting. Returns true if anything was
        /// removed.
        /// </summary>
        public bool DeleteFromBuffer(byte[] bytes_)
        {
            bool deleted = false;

            byte[] localByteBuffer;
            foreach (byte localByte_ in bytes_)
            {
                localByteBuffer = this.RemoveAll(localByte_);
                if (null != localByteBuffer)
                {
                    deleted = true;
                    this._buffer = localByteBuffer;
                }
            }

            return deleted;
        }

        public void AppendToBuffer(byte byte_)
        {
            byte[] localBuffer_ = new byte[1];
            localBuffer_[0] = byte_;

            this.AppendToBuffer(localBuffer_);
        }

        /// <summary>
        /// Rebuilds _buffer as a new array holding the old bytes followed by buffer_; the caller's
        /// array is copied, not kept.
        /// </summary>
        public void AppendToBuffer(byte[] buffer_)
        {
            byte[] localCopy = new byte[this._buffer.Length];

            int index = -1;
            foreach (byte localByte in this._buffer)
            {
                localCopy[++index] = localByte;
            }

            this._buffer = new byte[localCopy.Length + buffer_.Length];
            index = -1;
            foreach (byte localByte in localCopy)
            {
                this._buffer[++index] = localByte;
            }

            foreach (byte localByte in buffer_)
            {
                this._buffer[++index] = localByte;
            }
        }

        public void AppendToBuffer(DataBuffer buffer_)
        {
            this.AppendToBuffer(buffer_.Buffer);
        }

        public void AppendToBuffer(string value_)
        {
            this.AppendToBuffer(this.StringToBuffer(value_));
        }

        /// <summary>
        /// Deletes from startIndex_ to the end.
        /// </summary>
        public void DeleteFromBuffer(int startIndex_)
        {
            this.DeleteFromBuffer(startIndex_, this._buffer.Length - startIndex_);
        }

        /// <summary>
        /// Unlike Remove, this changes the held bytes. A start outside the buffer throws
        /// NullReferenceException instead of returning null.
        /// </summary>
        public void DeleteFromBuffer(int startIndex_, int count_)
        {
            byte[] localBuffer_ = this.Remove(startIndex_, count_);

            if (null == localBuffer_)
            {
                throw new NullReferenceException("Null return in DataBuffer.DeleteFromBuffer(" + startIndex_.ToString() + ", " + count_.ToString() + ")");
            }

            this._buffer = new byte[localBuffer_.Length];
            int index = -1;
            foreach (byte byte_ in localBuffer_)
            {
                this._buffer[++index] = byte_;
            }
        }

        /// <summary>
        /// Returns a fresh copy on every read, so callers can't alter the held bytes through it.
        /// </summary>
        public byte[] Buffer
        {
            get
            {
                byte[] localCopyOfBuffer = new byte[this._buffer.Length];

                int localIndex = -1;
                foreach (byte localByte in this._buffer)
                {
                    localCopyOfBuffer[++localIndex] = localByte;
                }

                return localCopyOfBuffer;
            }
        }

        /// <summary>
        /// BitConverter gives two uppercase hex digits per byte joined by hyphens, such as '41-42'
        /// for 'AB'.
        /// </summary>
        public string Hex
        {
            get
            {
                return BitConverter.ToString(this._buffer);
            }
        }

        /// <summary>
        /// Widens each byte to the char with the same code.
        /// </summary>
        public char[] CharArray
        {
            get
            {
                byte[] localBuffer_ = this.Buffer;

                char[] localCharacterBuffer_ = new char[localBuffer_.Length];
                int index = -1;
                foreach (byte character_ in localBuffer_)
                {
                    localCharacterBuffer_[++index] = (char)character_;
                }

                return localCharacterBuffer_;
            }
        }

        /// <summary>
        /// Defaults to true. It affects the Match-based searches: IndexOf, LastIndexOf, Contains,
        /// StartsWith, EndsWith, InstancesOf, Replace of byte arrays and RemoveAll (its presence
        /// test and its removal). IsEqual, Equals and Split always compare exactly.
        /// </summary>
        public bool CaseSensitive
        {
            get { return this._caseSensitive; }
            set { this._caseSensitive = value; }
        }
    }
}
