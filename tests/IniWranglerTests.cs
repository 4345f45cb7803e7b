/*
 * Checks GarlaTix.INIFile.INIFileWrangler on temporary files: case-insensitive reads, typed reads
 * with defaults, read-only detection, saving and deleting while other lines stay put, and
 * read-or-init calls that write the default when a key is absent. Each test instance gets its own
 * folder from the constructor and removes it in Dispose, and Open writes the given lines before
 * opening the file with false.
 */
using System;
using System.Collections;
using System.IO;
using GarlaTix.INIFile;
using Xunit;

namespace Braverel.Tests
{
    public class IniWranglerTests : IDisposable
    {
        /// <summary>
        /// A GUID in the folder name keeps test instances from sharing files.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "iniw-" + Guid.NewGuid().ToString("N"));
        private readonly string _file;

        public IniWranglerTests()
        {
            Directory.CreateDirectory(_dir);
            _file = Path.Combine(_dir, "test.ini");
        }

        public void Dispose()
        {
            Directory.Delete(_dir, true);
        }

        private INIFileWrangler Open(params string[] lines_)
        {
            File.WriteAllLines(_file, lines_);
            return new INIFileWrangler(_file, false);
        }

        // INIFileSetting is internal to the library, so the test builds and reads it by reflection.
        private static object Setting(string section_, string name_, string default_)
        {
            // The arguments go, in order, to the setting's section, name and default constructor.
            return Activator.CreateInstance(typeof(INIFileWrangler).Assembly.GetType("GarlaTix.INIFile.INIFileSetting"), section_, name_, default_);
        }

        private static object ReadValue(object setting_)
        {
            // ReadValue holds what a read-or-init call stored into the setting.
            return setting_.GetType().GetProperty("ReadValue").GetValue(setting_);
        }

        [Fact]
        public void ReadsSettingsNumbersFlagsAndSections()
        {
            using (INIFileWrangler ini = Open("[Main]", "Name=abc", "Count=42", "On=1", "Off=0", "", "[Other]", "X=1"))
            {
                // Section and key names both match without regard to case.
                Assert.Equal("abc", ini.ReadSetting("main", "name", false));
                Assert.Null(ini.ReadSetting("main", "Name", true));
                // A key that exists only in another section reads as null rather than matching
                // there.
                Assert.Null(ini.ReadSetting("Main", "X", false));
                Assert.Equal("dflt", ini.ReadSetting("Main", "Missing", "dflt"));
                Assert.Equal(42, ini.ReadInt("Main", "Count", 0));
                // A value that is not a number gives the default, 7 here.
                Assert.Equal(7, ini.ReadInt("Main", "Name", 7));
                Assert.True(ini.ReadBool("Main", "On", false));
                Assert.False(ini.ReadBool("Main", "Off", true));
                Assert.Equal(new object[] { "Main", "Other" }, ini.ReadAllSectionNames().ToArray());
                // Settings come back as whole key=value lines, and the section name again ignores
                // case.
                Assert.Equal(new object[] { "X=1" }, ini.ReadAllSettingsInSection("other", false).ToArray());
                Assert.False(ini.IsReadOnly);
            }

            // A read-only sysfs entry: even root may not open it for writing.
            using (INIFileWrangler ini = new INIFileWrangler("/sys/kernel/uevent_seqnum", true))
            {
                Assert.True(ini.IsReadOnly);
                ini.SaveSetting("Main", "A", "1", false);
                Assert.Null(ini.ReadSetting("Main", "A", false));
            }
        }

        [Fact]
        public void AFileLockedByAnotherIsReadOnly()
        {
            File.WriteAllLines(_file, new[] { "[Main]", "A=1" });
            // Another stream holds the file with FileShare.None, so the wrangler can neither read
            // nor write it: the listings are empty, it reports read-only, and the file is
            // untouched afterwards.
            using (new FileStream(_file, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
            using (INIFileWrangler ini = new INIFileWrangler(_file, true))
            {
                ini.SaveSetting("Main", "A", "2", false);
                Assert.Empty(ini.ReadAllSectionNames());
                Assert.Empty(ini.ReadAllSettingsInSection("Main", false));
                Assert.True(ini.IsReadOnly);
            }
            Assert.Equal(new[] { "[Main]", "A=1" }, File.ReadAllLines(_file));
        }

        [Fact]
        public void SavesDeletesAndInitsSettingsKeepingOtherLines()
        {
            using (INIFileWrangler ini = Open("; top", "[Main]", "A=1", "B=2", "", "[Other]", "C=3"))
            {
                // An existing key is changed in place, while a new section is appended at the end
                // after a blank line, as the final file shows.
                ini.SaveSetting("Main", "A", "9", false);
                ini.SaveSetting("New", "D", "4", false);
                // Deleting ignores case and reports false once the key is gone.
                Assert.True(ini.DeleteSetting("main", "b", false));
                Assert.False(ini.DeleteSetting("Main", "B", false));
                // Each missing key is written with its default after C=3, with a bool true stored
                // as 1, while the existing C returns 3 instead of the default 8.
                Assert.Equal("init", ini.ReadOrInitSetting("Other", "S", "init"));
                Assert.Equal(5, ini.ReadOrInitInt("Other", "I", 5));
                Assert.True(ini.ReadOrInitBool("Other", "F", true));
                Assert.Equal(3, ini.ReadOrInitInt("Other", "C", 8));
                ArrayList settings = new ArrayList { Setting("Main", "A", "0"), Setting("Main", "E", "5") };
                // A, saved earlier, reads 9, while E is missing, so it takes its default 5 and is
                // written into [Main] after A.
                ini.ReadOrInitAllSettingsInSect("Main", settings, false);
                Assert.Equal("9", ReadValue(settings[0]));
                Assert.Equal("5", ReadValue(settings[1]));
                Assert.Equal("5", ini.ReadSetting("Main", "E", false));
            }
            // The leading comment and the blank line between sections survive all of the edits.
            Assert.Equal(new[] { "; top", "[Main]", "A=9", "E=5", "", "[Other]", "C=3", "S=init", "I=5", "F=1", "", "[New]", "D=4" },
                File.ReadAllLines(_file));
        }

        [Fact]
        public void ValueIsEverythingAfterTheFirstEquals()
        {
            using (INIFileWrangler ini = Open("[Db]", "Conn=a=b"))
            {
                // Both the single read and the read-or-init list take everything after the first
                // =, so Conn=a=b reads as a=b.
                Assert.Equal("a=b", ini.ReadSetting("Db", "Conn", false));
                ArrayList settings = new ArrayList { Setting("Db", "Conn", "x") };
                ini.ReadOrInitAllSettingsInSect("Db", settings, false);
                Assert.Equal("a=b", ReadValue(settings[0]));
            }
        }

        [Fact]
        public void OnlyHeaderLinesAreSectionNames()
        {
            using (INIFileWrangler ini = Open("; old [Foo]", "[Main]", "x=[abc]"))
            {
                // A bracketed word inside a comment or a value does not count as a section.
                Assert.Equal(new object[] { "Main" }, ini.ReadAllSectionNames().ToArray());
            }
        }
    }
}
