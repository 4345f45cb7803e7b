/*
 * Tests the BRAVEREL core file handling: reading and exporting device type XML, matching instances
 * to types, reading and saving instances files, writing and rolling over log files, and the info
 * driver's slot queue. Each test has its own temp folder, made by the constructor and removed by
 * Dispose, and Write creates any subfolders a name needs. LingeringWriter uses reflection to put
 * itself in place of a log's private writer. It then holds a rollover open for a while, so tests
 * can write to or close the log mid-swap.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using BRAVEREL;
using Xunit;

namespace Braverel.Tests
{
    public class CoreFilesTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "corefiles-" + Guid.NewGuid().ToString("N"));

        public CoreFilesTests()
        {
            Directory.CreateDirectory(_dir);
        }

        public void Dispose()
        {
            Directory.Delete(_dir, true);
        }

        private string Write(string name_, string text_)
        {
            string path = Path.Combine(_dir, name_);
            // Intermediate folders are created so names like Types/mixer.xml work.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text_);
            return path;
        }

        /// <summary>
        /// Gain has pN=12, so parameter number 12. Mute has pn=pseudo, which makes it a pseudo
        /// parameter with number -1. Label has pN=user, and its content is text plus CDATA. NoSlot
        /// has slot='x' and is expected to be left out. The XML comment must not become a state.
        /// </summary>
        private const string MixerType = "<device_description name='Mixer'>"
            + "<param name='Gain' class='range' style='bigupdown' access='readwrite' slot='3' msg='pN=12'>"
            + "<!-- note --><values min='0' max='10'/><display units='dB'/></param>"
            + "<param name='Mute' class='enum' style='button' access='readonly' slot='4' msg='pn=pseudo'>"
            + "<off value='0' caption='Off' msg='m0'/><on value='1' caption='On' style='red'/></param>"
            + "<param name='Label' slot='5' msg='pN=user'>Name<![CDATA[ & text]]></param>"
            + "<param name='NoSlot' slot='x'/></device_description>";

        [Fact]
        public void ReadsDeviceTypeFile()
        {
            BRAVERELDeviceType type = new BRAVERELDeviceType(Write("mixer.xml", MixerType));
            Assert.True(type.Loaded);
            Assert.Equal("Mixer", type.Name);
            Assert.Equal(new[] { "Gain", "Mute", "Label" }, type.Parameters.Select(p_ => p_.Name));

            BRAVERELDeviceTypeParameter gain = type.Parameters[0];
            // Slot comes from the slot attribute, and ParameterNumber comes from the number after
            // pN=.
            Assert.Equal(new object[] { "range", "bigupdown", "readwrite", 3, 12 }, new object[] { gain.Class, gain.Style, gain.Access, gain.Slot, gain.ParameterNumber });
            Assert.Equal(new[] { "values", "display" }, gain.States.Select(s_ => s_.Name));
            // ReadParameterNode takes a child element name and an attribute name, and returns that
            // attribute's text.
            Assert.Equal("10", gain.ReadParameterNode("values", "max"));
            Assert.Equal("dB", gain.ReadParameterNode("display", "units"));

            BRAVERELDeviceTypeParameter mute = type.Parameters[1];
            Assert.True(mute.IsPseudoParameter && !mute.IsUserParameter && mute.ParameterNumber == -1);
            // Each state is shown as Value|Caption|Msg|Style, and a missing attribute shows as
            // empty.
            Assert.Equal(new[] { "0|Off|m0|", "1|On||red" }, mute.States.Select(s_ => s_.Value + "|" + s_.Caption + "|" + s_.Msg + "|" + s_.Style));
            Assert.True(type.Parameters[2].IsUserParameter);
            // Text and CDATA content give no states.
            Assert.Empty(type.Parameters[2].States);
        }

        [Fact]
        public void ExportedDeviceTypeReadsBack()
        {
            // From the expected read-back, a non-empty EnumList gives an enum, a parameter with
            // units and limits gives a range, and one with neither gives a string. "RO" becomes
            // readonly, the default is readwrite, and Number fills both slot and parameter number.
            List<DeviceParameter> parameters = new List<DeviceParameter>
            {
                new DeviceParameter { Number = 1, Name = "Mode", EnumList = "Off,On", Units = "", Privilege = "RO" },
                new DeviceParameter { Number = 2, Name = "Gain", EnumList = "", Units = "dB", Minimum = -10, Maximum = 10, Step = 0.5 },
                new DeviceParameter { Number = 3, Name = "Label", EnumList = "", Units = "" },
            };
            string path = Path.Combine(_dir, "out.xml");
            Assert.True(BRAVERELDeviceType.ExportDeviceType(path, "Desk", parameters));

            BRAVERELDeviceType type = new BRAVERELDeviceType(path);
            Assert.Equal("Desk", type.Name);
            Assert.Equal(new[] { "Mode enum readonly 1 1", "Gain range readwrite 2 2", "Label string readwrite 3 3" },
                type.Parameters.Select(p_ => string.Join(" ", p_.Name, p_.Class, p_.Access, p_.Slot, p_.ParameterNumber)));
            // Enum states are numbered from 0 in list order.
            Assert.Equal(new[] { "0 Off", "1 On" }, type.Parameters[0].States.Select(s_ => s_.Value + " " + s_.Caption));
            Assert.Equal("-10 10 0.5 dB", string.Join(" ", new[] { "min", "max", "step" }.Select(k_ => type.Parameters[1].ReadParameterNode("values", k_)))
                + " " + type.Parameters[1].ReadParameterNode("display", "units"));

            // With no path the file goes to CC_ROOT/CC_SYSTEM/config/devicetypes.
            Directory.CreateDirectory(Path.Combine(_dir, "sys", "config", "devicetypes"));
            // The variables are cleared in finally so they cannot leak into other tests. The space
            // in "A B" becomes an underscore in the file name.
            Environment.SetEnvironmentVariable("CC_ROOT", _dir);
            Environment.SetEnvironmentVariable("CC_SYSTEM", "sys");
            try
            {
                Assert.True(BRAVERELDeviceType.ExportDeviceType("", "A B", parameters));
                Assert.True(File.Exists(Path.Combine(_dir, "sys", "config", "devicetypes", "A_B.xml")));
            }
            finally
            {
                Environment.SetEnvironmentVariable("CC_ROOT", null);
                Environment.SetEnvironmentVariable("CC_SYSTEM", null);
            }
        }

        [Fact]
        public void LoadsDeviceTypesOfInstancesFromMixedCaseFolder()
        {
            Write(Path.Combine("Types", "mixer.xml"), MixerType);
            // Two instances whose type names differ only in case both get the single Mixer type.
            List<BRAVERELDeviceInstance> instances = new List<BRAVERELDeviceInstance> { new BRAVERELDeviceInstance("Mixer", 1), new BRAVERELDeviceInstance("MIXER", 2) };

            BRAVERELDeviceTypes types = new BRAVERELDeviceTypes(Path.Combine(_dir, "Types"), instances);
            Assert.Equal(new[] { "Mixer" }, types.DeviceTypes.Select(t_ => t_.Name));
            Assert.Empty(types.Errors);
            Assert.All(instances, i_ => Assert.Equal("Mixer", i_.DeviceType.Name));
        }

        [Fact]
        public void DeviceTypesThatDoNotLoadGoToErrors()
        {
            // The file is cut off mid-tag. The instance "gone" has no file at all. Each case adds
            // one error and leaves DeviceType null.
            Write(Path.Combine("Types", "broken.xml"), "<device_description");
            List<BRAVERELDeviceInstance> instances = new List<BRAVERELDeviceInstance> { new BRAVERELDeviceInstance("broken", 1), new BRAVERELDeviceInstance("gone", 2) };

            BRAVERELDeviceTypes types = new BRAVERELDeviceTypes(Path.Combine(_dir, "Types"), instances);
            Assert.Empty(types.DeviceTypes);
            Assert.Equal(2, types.Errors.Count);
            // Each error message starts with the file name followed by ": ".
            Assert.Contains("broken.xml: ", types.Errors[0]);
            Assert.All(instances, i_ => Assert.Null(i_.DeviceType));
        }

        private BRAVERELInstances ReadInstances()
        {
            Write(Path.Combine("types", "mixer.xml"), MixerType);
            // composite 'no' and 'yes' are read, while 'maybe' lands in InvalidInstances. Group b
            // points at an instance that does not exist, and ref is read as a device number and
            // offset.
            Write("instances.xml", "<instances>"
                + "<instance composite='no' id='mix1' type='mixer' location='Studio' ref='device=1,offset=0' alt_id='m1' colour='red'/>"
                + "<instance composite='yes' id='grp'><group id='a' instance='mix1'/><group id='b' instance='nobody'/></instance>"
                + "<instance composite='maybe' id='bad'/></instances>");
            // The instances folder and the types folder are given separately here.
            return new BRAVERELInstances(_dir, Path.Combine(_dir, "types"));
        }

        [Fact]
        public void ReadsQueriesAndSavesInstances()
        {
            // A folder with no instances file leaves State at NotRead.
            Assert.Equal(InstancesState.NotRead, new BRAVERELInstances(Path.Combine(_dir, "none")).State);

            BRAVERELInstances instances = ReadInstances();
            Assert.Equal(InstancesState.InstancesRead, instances.State);
            Assert.Equal(new[] { "mix1", "grp" }, instances.Instances.Select(i_ => i_.Id));
            Assert.Equal("bad", instances.InvalidInstances.Single().Id);
            Assert.True(instances.GetInstance("mix1").DeviceType.Loaded);
            Assert.Equal(1, instances.GetInstance("mix1").Reference.DeviceNumber);
            // Only group members that match a known instance are returned, so "nobody" is dropped.
            Assert.Equal(new[] { "mix1" }, instances.GetCompositeGroupInstances("grp").Select(i_ => i_.Id));

            // The test expects an instance built from only a type and a number to be refused, and
            // a full one with a new id to be accepted.
            Assert.False(instances.AddInstance(new BRAVERELDeviceInstance("mixer", 9)));
            Assert.True(instances.AddInstance(new BRAVERELDeviceInstance(false, "mix2", "mixer", "Hall", new BRAVERELInstanceReference(2, 100), "")));
            Assert.True(instances.Save());
            // Saving leaves only the instances file and the type file, with no temp or backup
            // files beside them.
            Assert.Equal(new[] { "instances.xml", "mixer.xml" }, Directory.GetFiles(_dir, "*", SearchOption.AllDirectories).Select(Path.GetFileName).OrderBy(n_ => n_));

            BRAVERELInstances reread = new BRAVERELInstances(_dir);
            Assert.Equal(new[] { "mix1", "grp", "mix2" }, reread.Instances.Select(i_ => i_.Id));
            // The reference round-trips as "device=N,offset=M" text.
            Assert.Equal("device=2,offset=100 Hall", reread.GetInstance("mix2").Reference + " " + reread.GetInstance("mix2").Location);

            string other = Path.Combine(_dir, "other.xml");
            Assert.True(BRAVERELSaveInstances.Save(other, reread.Instances.Take(1).ToList()));
            Assert.Contains("id=\"mix1\"", File.ReadAllText(other));
        }

        [Fact]
        public void SaveKeepsCompositeGroupsAndExtraAttributes()
        {
            BRAVERELInstances instances = ReadInstances();
            // When saved with true as the third argument, the reread file keeps the group entries,
            // the extra attributes, the alt id and the location.
            Assert.True(BRAVERELSaveInstances.Save(instances.Filename, instances.Instances, true));

            BRAVERELInstances reread = new BRAVERELInstances(_dir);
            Assert.Equal(new[] { "a - mix1", "b - nobody" }, reread.GetInstance("grp").GroupItems.Select(g_ => g_.ToString()));
            Assert.Null(reread.GetInstance("grp").Reference);
            Assert.Equal("red", reread.GetInstance("mix1").SeekExtraAttribute("colour"));
            Assert.Equal("m1 Studio", reread.GetInstance("mix1").AltID + " " + reread.GetInstance("mix1").Location);

            // A write that fails (a location cut inside a surrogate pair) gives false and puts the old file back.
            string saved = File.ReadAllText(instances.Filename);
            reread.GetInstance("mix1").Location = "Studio \ud83c";
            Assert.False(BRAVERELSaveInstances.Save(instances.Filename, reread.Instances, true));
            Assert.Equal(saved, File.ReadAllText(instances.Filename));
            // The failed save also leaves no temp file behind.
            Assert.Equal(new[] { "instances.xml" }, Directory.GetFiles(_dir).Select(Path.GetFileName));
        }

        /// <summary>
        /// FileShare.ReadWrite lets the test read a file that the log still holds open for writing.
        /// </summary>
        private static string ReadShared(string path_)
        {
            using (StreamReader reader = new StreamReader(new FileStream(path_, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
            {
                return reader.ReadToEnd();
            }
        }

        // Signals when the log starts closing it, then holds the rollover there for a while.
        private sealed class LingeringWriter : StreamWriter
        {
            /// <summary>
            /// Set the first time the log disposes this writer, which tells the test a swap has
            /// begun.
            /// </summary>
            public readonly ManualResetEvent Closing = new ManualResetEvent(false);

            private LingeringWriter(string path_) : base(path_, true) { }

            // Closes the log's own writer and puts one of these on its file in its place.
            public static LingeringWriter Replace(BRAVERELLogFile log_)
            {
                // The log keeps its writer in the private field _writer, which is reached through
                // reflection.
                FieldInfo writer = typeof(BRAVERELLogFile).GetField("_writer", BindingFlags.NonPublic | BindingFlags.Instance);
                ((TextWriter)writer.GetValue(log_)).Close();
                LingeringWriter lingering = new LingeringWriter(log_.Filename);
                writer.SetValue(log_, lingering);
                return lingering;
            }

            protected override void Dispose(bool disposing_)
            {
                // WaitOne(0) checks without blocking, so only the first dispose signals and then
                // sleeps 300 ms, which holds the swap open while the test acts. A later dispose
                // skips the delay.
                if (disposing_ && !Closing.WaitOne(0)) { Closing.Set(); Thread.Sleep(300); }
                base.Dispose(disposing_);
            }
        }

        [Fact]
        public void WritesAndRollsOverLogFiles()
        {
            // A log given only a name is created in the current directory. The directory is
            // switched and then restored in finally.
            string cwd = Environment.CurrentDirectory;
            Environment.CurrentDirectory = Directory.CreateDirectory(Path.Combine(_dir, "cwd")).FullName;
            try
            {
                BRAVERELLogFile local = new BRAVERELLogFile("local");
                Assert.Equal(Environment.CurrentDirectory, Path.GetDirectoryName(local.Filename));
                local.Close();
            }
            finally
            {
                Environment.CurrentDirectory = cwd;
            }

            BRAVERELLogFile log = new BRAVERELLogFile("drv", 7, 1u, _dir);
            string first = log.Filename, archived = null;
            ManualResetEvent done = new ManualResetEvent(false);
            log.OnArchive += (sender_, e_) => { archived = e_.NewFilename; done.Set(); };
            // The file name ends with the given name and number, and the file goes in the given
            // folder.
            Assert.EndsWith("_drv_7.log", first);
            Assert.Equal(_dir, Path.GetDirectoryName(first));
            Assert.True(log.Write("hello"));
            log.Flush();
            // Each written line ends with three spaces and then the text.
            Assert.EndsWith("   hello", ReadShared(first).TrimEnd());

            // A line written while the rollover swaps the writer waits for the new file.
            LingeringWriter lingering = LingeringWriter.Replace(log);
            // This returns once the log has started closing the lingering writer, meaning a
            // rollover is under way.
            Assert.True(lingering.Closing.WaitOne(5000));
            Assert.True(log.Write("during"));

            Assert.True(done.WaitOne(5000));
            // A short pause after OnArchive lets the rollover finish before more writes.
            Thread.Sleep(100);
            // An array is written as one line, with its parts joined by two spaces.
            Assert.True(log.Write(new[] { "after", "roll" }));
            log.Close();
            Assert.False(log.Write("closed"));
            // After the rollover, Filename is the NewFilename from OnArchive, and the old file
            // ends with a notice naming it.
            Assert.Equal(archived, log.Filename);
            Assert.EndsWith("Automatic closing of log, log will continue in \"" + archived + "\"", File.ReadAllText(first).TrimEnd());
            Assert.Contains("   during", File.ReadAllText(archived));
            Assert.EndsWith("   after  roll", File.ReadAllText(archived).TrimEnd());
        }

        [Fact]
        public void ACloseDuringARolloverLeavesTheLogClosed()
        {
            BRAVERELLogFile log = new BRAVERELLogFile("drv", 1u, _dir);
            ManualResetEvent done = new ManualResetEvent(false);
            log.OnArchive += (sender_, e_) => done.Set();
            LingeringWriter lingering = LingeringWriter.Replace(log);
            Assert.True(lingering.Closing.WaitOne(5000));
            // Close is called while the swap is held open, and the log must still refuse writes
            // once the rollover has finished.
            log.Close();
            Assert.True(done.WaitOne(5000));
            Assert.False(log.Write("closed"));
        }

        [Fact]
        public void QueuesInfoSlotWrites()
        {
            BRAVERELInternalInfoDriver driver = new BRAVERELInternalInfoDriver();
            Assert.False(driver.HasData);
            driver.WriteToSlot(5, "a");
            driver.WriteToSlot(6, "c");
            driver.WriteToSlot(5, "b");
            Assert.True(driver.HasData);
            // A second write to slot 5 replaces the first, so each slot keeps only its latest
            // value.
            Assert.Equal(new Dictionary<uint, string> { { 5, "b" }, { 6, "c" } }, driver.GetSlots());
            // GetSlots empties the queue, so HasData is false and a second call returns nothing.
            Assert.False(driver.HasData);
            Assert.Empty(driver.GetSlots());
        }
    }
}
