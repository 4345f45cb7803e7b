/*
 * Covers the SysUtils helpers: EpochTime strings, TextFileCache and CachedTextFile, StringMask,
 * CIString, Range, enum descriptions, SpecialDirectory and AppDataDirectory paths,
 * FileCopyPairing, ThreadTimer and SystemEventLogWriter. SysUtilsTests inherits a GUID-named
 * temporary folder from SysUtilsTempFolder; xUnit creates one instance per fact and calls Dispose
 * after it, which deletes the folder with everything in it. Tests that change the TZ,
 * XDG_CONFIG_HOME or MONO_EVENTLOG_TYPE environment variables put them back or clear them in
 * finally, so later tests do not inherit the change.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Braverel.SysUtils;
using Xunit;

namespace Braverel.Tests
{
    /// <summary>
    /// A fresh temporary folder per test, removed afterwards.
    /// </summary>
    public abstract class SysUtilsTempFolder : IDisposable
    {
        /// <summary>
        /// The "N" format gives 32 hex digits with no hyphens, so each instance gets its own folder
        /// name.
        /// </summary>
        protected readonly string _folder = Path.Combine(Path.GetTempPath(), "SysUtilsTests" + Guid.NewGuid().ToString("N"));

        protected SysUtilsTempFolder()
        {
            Directory.CreateDirectory(_folder);
        }

        public void Dispose()
        {
            Directory.Delete(_folder, true);
        }

        /// <summary>
        /// File.WriteAllLines ends every line with the platform newline, so the sizes asserted
        /// below follow from these bytes.
        /// </summary>
        protected string Make(string name_, params string[] lines_)
        {
            string path = Path.Combine(_folder, name_);
            File.WriteAllLines(path, lines_);
            return path;
        }
    }

    public class SysUtilsTests : SysUtilsTempFolder
    {

        private static DateTime Utc(int day_)
        {
            // Day 1 is the epoch itself, so Utc(2) is 86400 seconds after it and Utc(3) is 172800.
            return new DateTime(1970, 1, day_, 0, 0, 0, DateTimeKind.Utc);
        }

        [Fact]
        public void EpochTimesCountSecondsFromDatesSpansAndEndTypes()
        {
            EpochTime dates = new EpochTime(Utc(2), Utc(3));
            Assert.Equal("86400", dates.Start);
            Assert.Equal("172800", dates.End);
            Assert.Null(new EpochTime(Utc(2)).End);
            EpochTime span = new EpochTime(TimeSpan.FromHours(1), false);
            // A one-hour span built with false gives a start about 3600 seconds after its end; the
            // range allows one second either way.
            Assert.InRange(long.Parse(span.Start) - long.Parse(span.End), 3599, 3601);
            // 2147483647 is the largest signed 32-bit integer, the last second a signed 32-bit
            // Unix time can hold.
            Assert.Equal("2147483647", new EpochTime(EpochTimeEndType.UnixEpochEnd).End);
            Assert.Equal("8999999999999", new EpochTime(EpochTimeEndType.VideoIPathInfinite).End);
        }

        [Fact]
        public void EpochTimesDoNotDependOnTheLocalTimeZone()
        {
            string tz = Environment.GetEnvironmentVariable("TZ");
            // Setting TZ and clearing TimeZoneInfo's cache makes the runtime read the local zone
            // again, so a start that still reads 86400 shows the dates are not shifted by the
            // local offset.
            Environment.SetEnvironmentVariable("TZ", "Europe/London");
            TimeZoneInfo.ClearCachedData();
            try
            {
                Assert.Equal("86400", new EpochTime(Utc(2), Utc(3)).Start);
            }
            finally
            {
                Environment.SetEnvironmentVariable("TZ", tz);
                TimeZoneInfo.ClearCachedData();
            }
        }

        [Fact]
        public void TextFileCacheHoldsListsFindsAndRemovesFiles()
        {
            string a = Make("a.txt", "a1", "a2"), b = Make("b.txt", "b1"), c = Make("c.txt", "c1");
            TextFileCache cache = new TextFileCache(2);
            // With room for 2 files both are held; Content joins their lines in the order added
            // and tags each with its file's index, 0 for a and 1 for b.
            Assert.Equal(2, cache.Add(new[] { a, b }.ToList()));
            Assert.Equal(new[] { "a1", "a2", "b1" }, cache.Content.Select(l => l.Text));
            Assert.Equal(new uint[] { 0, 0, 1 }, cache.Content.Select(l => l.FileReference));
            Assert.Equal(new[] { "b1" }, cache.GetContent(b));
            // With "\n" line ends a.txt is 6 bytes and b.txt is 3, so Size reads 9.
            Assert.Equal(new FileInfo(a).Length + new FileInfo(b).Length, cache.Size);

            // Adding a third file to a cache limited to 2 drops a, the first one added, so Find(a)
            // returns null.
            Assert.True(cache.Add(c));
            Assert.Null(cache.Find(a));
            Assert.Equal(2, cache.Count);
            Assert.True(cache.Remove(b));
            Assert.Null(cache.Find(b));
            Assert.Equal(new[] { c }, cache.FilesList);
        }

        [Fact]
        public void TextFileCacheKeepsCachedFilesAndCountsSizeDown()
        {
            string a = Make("a.txt", "a1", "a2"), b = Make("b.txt", "b1");
            TextFileCache cache = new TextFileCache(2);
            cache.Add(a);
            cache.Add(b);
            // Adding a file already in the cache returns false and leaves a in place.
            Assert.False(cache.Add(b));
            Assert.NotNull(cache.Find(a));

            // A limit of 9 just fits both files (6 + 3 bytes), so both stay; lowering it to 1
            // drops a and keeps b, and Size falls to b's length.
            cache.MaxSize = 10;
            cache.MaxSize = 9;
            Assert.Equal(2, cache.Count);
            cache.MaxSize = 1;
            Assert.Equal(new[] { b }, cache.FilesList);
            Assert.Equal(new FileInfo(b).Length, cache.Size);
            cache.Remove(b);
            Assert.Equal(0, cache.Size);
        }

        private enum Described
        {
            [System.ComponentModel.Description("First one")] First,
            Second
        }

        [Fact]
        public void SmallValueHelpersCompareMaskAndDescribe()
        {
            // Formatted fed back into the constructor rebuilds a mask whose String is the hidden
            // text and whose ToString is the shown text; equality and ordering go by the shown
            // text, since a different hidden text still compares equal and "shown" sorts before
            // "zzz".
            StringMask mask = new StringMask(new StringMask("shown", "hidden").Formatted);
            Assert.Equal("hidden", mask.String);
            Assert.Equal("shown", mask.ToString());
            Assert.Equal(mask, new StringMask("shown", "other"));
            Assert.True(mask.CompareTo(new StringMask("zzz", "")) < 0);
            // An empty shown text prints as "EMPTY STRING".
            Assert.Equal("EMPTY STRING", new StringMask("", "").ToString());

            Assert.True(new CIString("AbC").Equals("aBc"));
            Assert.True(new CIString("AbC").Equals(new CIString("ABC")));
            Assert.False(new CIString("AbC").Equals("abd"));

            Range range = new Range(1, 5);
            Assert.True(range.IsInRange(1) && range.IsInRange(5));
            Assert.False(range.IsInRange(0) || range.IsInRange(6));

            // A member without a Description attribute is described by its name.
            Assert.Equal("First one", Described.First.GetEnumDescription());
            Assert.Equal("Second", Described.Second.GetEnumDescription());
        }

        [Fact]
        public void CaseBlindStringsHashAlikeAndUnnamedEnumValuesAreDescribed()
        {
            // Two spellings of the same word end up as one HashSet entry, so CIString's hash also
            // ignores case.
            Assert.Single(new System.Collections.Generic.HashSet<CIString> { new CIString("AbC"), new CIString("aBc") });
            // 5 has no named member, so the description falls back to the number as text.
            Assert.Equal("5", ((Described)5).GetEnumDescription());
        }

        [Fact]
        public void EmptyCachesAndMissingFilesHaveNoContent()
        {
            TextFileCache cache = new TextFileCache();
            Assert.Empty(cache.Content);
            cache.Add(Make("a.txt", "a1"));
            cache.ClearData();
            Assert.Empty(cache.Content);
            // A file that does not exist gives empty content rather than an exception.
            Assert.Empty(new CachedTextFile(Path.Combine(_folder, "missing.txt")).Content);
        }

        [Fact]
        public void SpecialFoldersResolveFoldersTokensProgramAndAppData()
        {
            Assert.Equal(Path.GetTempPath(), SpecialDirectory.Get(SpecialDir.Temp));
            // Personal resolves to HOME, and the trailing-separator form appends "/" on this
            // platform.
            Assert.Equal(Environment.GetEnvironmentVariable("HOME") + "/", SpecialDirectory.GetWithTrailingBackslash(SpecialDir.Personal));
            // GetSpecial finds a brace token inside surrounding text; an unknown token gives
            // SpecialDirEx.Null.
            Assert.Equal(SpecialDirEx.Temp, SpecialDirectory.GetSpecial("x{Temp}y"));
            Assert.Equal(SpecialDirEx.Null, SpecialDirectory.GetSpecial("{Nothing}"));
            Assert.Equal("{Install}", SpecialDirectory.GetName(SpecialDirEx.Install));
            Assert.Equal(27, SpecialDirectory.GetTokenNames().Count);
            // Get with no argument returns the folder of the running program's first command-line
            // argument.
            Assert.Equal(Path.GetDirectoryName(Path.GetFullPath(Environment.GetCommandLineArgs()[0])), SpecialDirectory.Get());

            string config = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
            // Pointing XDG_CONFIG_HOME at the temporary folder puts the application data path
            // under it as Author/Title/, which does not exist until Create makes it.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", _folder);
            try
            {
                AppDataDirectory appData = new AppDataDirectory("Author", "Title", false);
                Assert.Equal(Path.Combine(_folder, "Author", "Title") + "/", appData.Path);
                Assert.False(appData.Exists);
                Assert.True(appData.Create());
                Assert.True(Directory.Exists(Path.Combine(_folder, "Author", "Title")));
            }
            finally
            {
                Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", config);
            }
        }

        [Fact]
        public void SpecialDirWindowsIsMappedAndNamed()
        {
            Assert.Equal(SpecialDir.Windows, SpecialDirectory.SpecialDirExToSpecialDir(SpecialDirEx.Windows));
            Assert.Equal("Windows", SpecialDirectory.GetNames().Last());
        }

        [Fact]
        public void FileCopyPairingNeedsAnExistingDifferentSource()
        {
            string source = Make("s.txt", "x");
            // With TargetIsDirectory the target becomes the sub folder plus the source's file
            // name, and no file exists there yet.
            FileCopyPairing pairing = new FileCopyPairing(new FileCopyParameters { Source = source, Target = _folder + "/sub", TargetIsDirectory = true, UseReference = true, Reference = 4 });
            Assert.True(pairing.Valid);
            Assert.Equal(Path.Combine(_folder, "sub", "s.txt"), pairing.Target);
            Assert.Equal(4, pairing.Reference);
            Assert.False(pairing.TargetFileExists);
            // A pairing is invalid when source and target are the same file, or when the source is
            // missing.
            Assert.False(new FileCopyPairing(new FileCopyParameters { Source = source, Target = source }).Valid);
            Assert.False(new FileCopyPairing(new FileCopyParameters { Source = source + "x", Target = source }).Valid);
        }

        [Fact]
        public void ThreadTimerTicksBetweenStartAndStop()
        {
            int ticks = 0;
            // Ticks every 20 ms; the loop below waits for three of them, giving up after 5
            // seconds.
            ThreadTimer timer = new ThreadTimer { Interval = 20 };
            timer.Tick += (s, e) => Interlocked.Increment(ref ticks);
            Stopwatch watch = Stopwatch.StartNew();
            timer.Start();
            try
            {
                while (Volatile.Read(ref ticks) < 3 && watch.ElapsedMilliseconds < 5000)
                    Thread.Sleep(5);
                Assert.True(timer.IsRunning);
            }
            finally
            {
                timer.Stop();
            }
            // Three ticks 20 ms apart need about 60 ms, and the lower bound of 55 leaves a little
            // slack.
            Assert.InRange(watch.ElapsedMilliseconds, 55, 5000);
            // The 50 ms wait lets any tick already under way finish; after that the count must not
            // change for another 100 ms.
            Thread.Sleep(50);
            int stopped = ticks;
            Thread.Sleep(100);
            Assert.Equal(stopped, ticks);
        }

        [Fact]
        public void EventLogWriterRegistersItsSourceAndWritesEntries()
        {
            // "local:" with a folder points Mono's event log at files in the temporary folder, so
            // the log starts empty and Single finds only the entry written here.
            Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", "local:" + _folder);
            try
            {
                SystemEventLogWriter writer = new SystemEventLogWriter("BraverelTests", "BraverelLog");
                Assert.True(writer.SourceExists);
                Assert.True(writer.Write("hello log"));
                EventLogEntry entry = new EventLog("BraverelLog").Entries.Cast<EventLogEntry>().Single();
                Assert.Equal("BraverelTests", entry.Source);
                Assert.Equal("hello log", entry.Message);
            }
            finally
            {
                Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", null);
            }
        }
    }
}
