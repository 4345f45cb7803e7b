/*
 * Unit tests for DataBuffer searching, editing, escape parsing, hashing and case handling, plus
 * one check of CString. Each test builds a buffer from ASCII text and compares the bytes a method
 * returns, or the buffer's own contents, as ASCII.
 */
using System.Text;
using Braverel.SysUtils;
using Xunit;

namespace Braverel.Tests
{
    public class DataBufferTests
    {
        private static string Text(byte[] bytes_)
        {
            return Encoding.ASCII.GetString(bytes_);
        }

        [Fact]
        public void BuildsSearchesEditsAndPrintsBuffers()
        {
            DataBuffer buffer = new DataBuffer("a-b-c");
            Assert.Equal(1, buffer.IndexOf("-"));
            Assert.Equal(3, buffer.LastIndexOf("-"));
            Assert.Equal(2u, buffer.InstancesOf("-"));
            Assert.True(buffer.StartsWith("a-") && buffer.EndsWith("-c") && buffer.Contains("b"));
            // Replace, SubBuffer and Insert return new bytes and leave the buffer as "a-b-c",
            // which is why each later call still sees the original text.
            Assert.Equal("a::b::c", Text(buffer.Replace(Encoding.ASCII.GetBytes("-"), Encoding.ASCII.GetBytes("::"))));
            Assert.Equal(3, buffer.Split('-').Length);
            Assert.Equal("b-c", Text(buffer.SubBuffer(2)));
            Assert.Equal("aXY-b-c", Text(buffer.Insert(1, Encoding.ASCII.GetBytes("XY"))));

            buffer.CaseSensitive = false;
            Assert.True(buffer.Contains("B"));

            // AppendToBuffer and DeleteFromBuffer do change the buffer: "a-b-c" plus "!" is
            // "a-b-c!", and deleting two bytes from 0 leaves "b-c!".
            buffer.AppendToBuffer("!");
            buffer.DeleteFromBuffer(0, 2);
            Assert.Equal("b-c!", buffer.ToString());
            Assert.Equal("62-2D-63-21", buffer.Hex);

            // Cs mode reads backslash escapes such as \r and \0; Ascii mode reads
            // control-character names such as \SOH and \ESC, with plain letters kept as they are.
            Assert.Equal(new byte[] { 13, 10, 9, 0 }, new DataBuffer(@"\r\n\t\0", EscapeSequenceInterpretationType.Cs).Buffer);
            Assert.Equal(new byte[] { 1, 0x41, 27, 13 }, new DataBuffer(@"\SOHA\ESC\CR", EscapeSequenceInterpretationType.Ascii).Buffer);
            // "ab" is padded with 0x20 up to length 4.
            Assert.Equal(new byte[] { 0x61, 0x62, 0x20, 0x20 }, new DataBuffer("ab", 4, 0x20).Buffer);

            // The C# literal is x, a backslash, t, y; ToBuffer turns the \t escape into byte 9.
            CString cString = new CString("x\\ty");
            Assert.Equal(new byte[] { 0x78, 9, 0x79 }, cString.ToBuffer());
        }

        [Fact]
        public void ReplaceDoesNotOverlapMatches()
        {
            DataBuffer buffer = new DataBuffer("aaa");
            // Matching runs left to right and resumes after each match: "aa" at 0 becomes "b", and
            // the last "a" is too short to match.
            Assert.Equal("ba", Text(buffer.Replace(Encoding.ASCII.GetBytes("aa"), Encoding.ASCII.GetBytes("b"))));
        }

        [Fact]
        public void EqualBuffersHashAlike()
        {
            // Two buffers with equal contents must be equal and have equal hashes, so the set
            // holds one element.
            Assert.Single(new System.Collections.Generic.HashSet<DataBuffer> { new DataBuffer("ab"), new DataBuffer("ab") });
        }

        [Fact]
        public void RemovalFollowsCaseSensitive()
        {
            DataBuffer buffer = new DataBuffer("Ab") { CaseSensitive = false };
            // RemoveAll returns a copy, which is why the buffer is still "Ab" below; with
            // case-insensitive matching the 'a' also removes 'A'.
            Assert.Equal("b", Text(buffer.RemoveAll((byte)'a')));
            // 'B' matches 'b' here, returns true and leaves "A".
            Assert.True(buffer.DeleteFromBuffer(new byte[] { (byte)'B' }));
            Assert.Equal("A", buffer.ToString());
        }
    }
}
