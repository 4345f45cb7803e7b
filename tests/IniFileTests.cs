/*
 * Checks Braverel.SysUtils.INIFile: typed reads with defaults, section and key listings, edits
 * held in memory until Save or SaveAs, formatted saving, conversion to XML, and WriteMode.Disk,
 * where changes reach the file at once. Each file is created by Make from the SysUtilsTempFolder
 * base with the given lines, under _folder.
 */
using System.IO;
using Braverel.SysUtils;
using Xunit;

namespace Braverel.Tests
{
    public class IniFileTests : SysUtilsTempFolder
    {
        [Fact]
        public void ReadsWritesErasesSavesAndConvertsIniFiles()
        {
            string path = Make("a.ini", "[Main]", "Name=alpha", "Count=7", "On=true", "Ratio=1.5", "[Other]", "x=1");
            INIFile ini = new INIFile(path);
            // Section names match without regard to case, so main finds [Main].
            Assert.Equal("alpha", ini.ReadString("main", "Name", ""));
            Assert.Equal("d", ini.ReadString("Main", "Missing", "d"));
            Assert.Equal(7, ini.ReadInt("Main", "Count", 0));
            // A value that is not a number falls back to the default, 3 here.
            Assert.Equal(3, ini.ReadInt("Main", "Name", 3));
            Assert.True(ini.ReadBool("Main", "On", false));
            Assert.Equal(1.5, ini.ReadDouble("Main", "Ratio", 0));
            Assert.Equal(new[] { "Main", "Other" }, ini.GetSectionNames());
            Assert.Equal(new[] { "Name", "Count", "On", "Ratio" }, ini.ReadSectionKeys("Main"));
            // ReadSection returns only the values, so x=1 gives 1.
            Assert.Equal(new[] { "1" }, ini.ReadSection("Other"));

            // These edits stay in memory until Save, and the reread file shows Ratio and [Other]
            // gone and [New] added.
            Assert.True(ini.WriteInt("New", "n", 5));
            Assert.True(ini.EraseSetting("Main", "Ratio"));
            Assert.True(ini.EraseSection("Other"));
            Assert.True(ini.Save());
            INIFile reread = new INIFile(path);
            Assert.Equal(5, reread.ReadInt("New", "n", 0));
            Assert.Equal(new[] { "Main", "New" }, reread.GetSectionNames());

            string formatted = Path.Combine(_folder, "f.ini");
            // A bool written as true is saved as 1, while the original On=true keeps its text, and
            // the formatted output puts a blank line between sections.
            ini.WriteBool("New", "b", true);
            Assert.True(ini.SaveFormattedAs(formatted));
            Assert.Equal(new[] { "[Main]", "Name=alpha", "Count=7", "On=true", "", "[New]", "n=5", "b=1" }, File.ReadAllLines(formatted));

            // Converting to an XmlDocument and back keeps every section, which SaveAs then writes
            // out.
            INIFile fromXml = new INIFile(ini.ConvertToXmlDocument());
            Assert.Equal("alpha", fromXml.ReadString("Main", "Name", ""));
            string copy = Path.Combine(_folder, "x.ini");
            Assert.True(fromXml.SaveAs(copy));
            Assert.Equal(5, new INIFile(copy).ReadInt("New", "n", 0));

            string disk = Path.Combine(_folder, "d.ini");
            // In Disk mode the write reaches the file without any call to Save.
            new INIFile(disk, WriteMode.Disk).WriteString("S", "k", "v");
            Assert.Equal(new[] { "[S]", "k=v" }, File.ReadAllLines(disk));
        }

        [Fact]
        public void SavingUnchangedKeepsCommentsAndBlankLinesInPlace()
        {
            string[] lines = { "[A]", "; about k", "k=1", "", "m=2", "", "[B]", "; only a comment", "", "[C]", "x=3" };
            string path = Make("c.ini", lines);
            INIFile ini = new INIFile(path);
            // Writing a key with its current value counts as no change, so Save leaves every line,
            // comments and blank lines included, exactly where it was.
            ini.WriteString("C", "x", "3");
            Assert.True(ini.Save());
            Assert.Equal(lines, File.ReadAllLines(path));
        }

        [Fact]
        public void DiskModeErasingWritesTheFile()
        {
            string path = Make("e.ini", "[A]", "k=1", "m=2", "[B]", "x=1");
            INIFile ini = new INIFile(path, WriteMode.Disk);
            Assert.True(ini.EraseSetting("A", "k"));
            // Erasing in Disk mode rewrites the file at once, adding a blank line between
            // sections, and a removed last section takes that blank line with it.
            Assert.Equal(new[] { "[A]", "m=2", "", "[B]", "x=1" }, File.ReadAllLines(path));
            Assert.True(ini.EraseSection("B"));
            Assert.Equal(new[] { "[A]", "m=2" }, File.ReadAllLines(path));
        }

        [Fact]
        public void SaveAsWritesAnUnchangedFileUnderTheNewName()
        {
            INIFile ini = new INIFile(Make("u.ini", "[A]", "k=1"));
            string copy = Path.Combine(_folder, "u2.ini");
            // SaveAs writes a copy even when nothing was edited.
            Assert.True(ini.SaveAs(copy));
            Assert.Equal(new[] { "[A]", "k=1" }, File.ReadAllLines(copy));
        }
    }
}
