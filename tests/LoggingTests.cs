/*
 * Checks GarlaTix.Logging: LogWriter writing Logger events to a named file on its own thread and
 * reopening the file when its hourly timer fires, that timer's handling of a clock change, and
 * LoggingListBox filtering and colouring items. Logger.LogEventHappened is static, so each test
 * that subscribes to it unsubscribes in a finally block. Several checks reach private members by
 * reflection, such as writerThread, tmrMidnight, its _timer and its handlers, to observe or
 * trigger what would otherwise wait on the clock. WaitFor polls while pumping Windows Forms
 * messages, because the writer's and the list box's results show up only later.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using GarlaTix.Logging;
using Xunit;

namespace Braverel.Tests
{
    public class LoggingTests : IDisposable
    {
        /// <summary>
        /// Private instance members are what the reflection lookups below need.
        /// </summary>
        private const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "logw-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            if (Directory.Exists(_dir))
                Directory.Delete(_dir, true);
        }

        /// <summary>
        /// Tries up to 250 times, 20 ms apart plus the message pumping, and then asserts the
        /// condition one last time so that a timeout fails the test.
        /// </summary>
        private static void WaitFor(Func<bool> done_)
        {
            for (int i = 0; i < 250 && !done_(); i++)
            {
                Application.DoEvents();
                Thread.Sleep(20);
            }
            Assert.True(done_());
        }

        private static string Read(string file_)
        {
            // FileShare.ReadWrite lets the test read the file while the writer still has it open.
            using (StreamReader reader = new StreamReader(new FileStream(file_, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                return reader.ReadToEnd();
        }

        [Fact]
        public void WriterLogsItemsToNamedFileAndReopensWhenTheHourTurns()
        {
            List<string> opened = new List<string>();
            LogWriter writer = new LogWriter();
            writer.LogFileOpened += (s_, e_) => { lock (opened) opened.Add(e_.Success ? e_.FileOpened : e_.Error); };
            writer.SetFilePath(Path.Combine(_dir, "logs"));
            // The number 7 gives the file the prefix DEV_007, and the hourly format adds an
            // underscore, eight digits, a dot and two digits.
            writer.SetFileName(7u);
            writer.SetAppName("Tests");
            Logger.LogEventHappened += writer.WriteLine;
            try
            {
                writer.Open(LogFileNameFormat.Hourly_NoRotation);
                // The writer's thread is a background thread, so it cannot keep the process alive.
                Assert.True(((Thread)typeof(LogWriter).GetField("writerThread", Private).GetValue(writer)).IsBackground);
                string file = writer.FileNameAndPath;
                Assert.Equal(Path.Combine(_dir, "logs"), Path.GetDirectoryName(file));
                Assert.Matches(@"^DEV_007_\d{8}\.\d\d$", Path.GetFileName(file));
                // Its last two numbers appear as 2/1 at the start of the line, before the time and
                // [Main], under the opening header that names Tests.
                Logger.LogMessage(3, "Main", "first", 2, 1);
                WaitFor(() => File.Exists(file) && Read(file).Contains("] first"));
                Assert.Matches(@"^Log file opened at .* by Tests\n(.*\n)*2/1 \d\d:\d\d:\d\d-\d{3} \[Main\] first\n", Read(file).Replace("\r", ""));

                // The hourly timer is due within the hour; fire it as its own Elapsed handler does.
                object timer = typeof(LogWriter).GetField("tmrMidnight", Private).GetValue(writer);
                System.Timers.Timer due = (System.Timers.Timer)timer.GetType().GetField("_timer", Private).GetValue(timer);
                // The next hourly tick is due between 500 ms and one hour plus 500 ms from now.
                Assert.InRange(due.Interval, 500, 3600500);
                // Calling the timer's Elapsed handler directly closes and reopens the log within
                // the same hour, so the same path is opened twice and the closing line falls
                // between first and the second opening line.
                timer.GetType().GetMethod("TimerElapsed", Private).Invoke(timer, new object[] { null, null });
                Logger.LogMessage("Main", "second", 0);
                WaitFor(() => Read(file).Contains("] second"));
                string text = Read(file);
                Assert.True(text.IndexOf("] first") < text.IndexOf("Log file closed at") && text.IndexOf("Log file closed at") < text.LastIndexOf("Log file opened at"));
                Assert.Equal(new[] { file, file }, opened.ToArray());
            }
            finally
            {
                Logger.LogEventHappened -= writer.WriteLine;
                writer.Dispose();
            }
        }

        [Fact]
        public void ARotationThatOutrunsTheWriterKeepsItsLinesAndTheFile()
        {
            List<string> opened = new List<string>();
            LogWriter writer = new LogWriter();
            writer.LogFileOpened += (s_, e_) => { lock (opened) opened.Add(e_.Success ? e_.FileOpened : e_.Error); };
            writer.SetFilePath(_dir);
            writer.SetFileName("big");
            try
            {
                // A second Open arrives while up to 300000 queued lines may still be unwritten. No
                // line may be lost and the file must not change, so the closing marker comes
                // before the last line and both opens report the same path.
                writer.Open(LogFileNameFormat.Hourly_NoRotation);
                string file = writer.FileNameAndPath;
                for (int i = 0; i < 300000; i++)
                    writer.WriteLine(new LogItem(1, "Main", "line " + i, 0, 0));
                writer.Open(LogFileNameFormat.Hourly_NoRotation);
                WaitFor(() => Read(file).Contains("] line 299999\n"));
                string text = Read(file);
                Assert.InRange(text.IndexOf("Log file closed at"), 0, text.IndexOf("] line 299999\n"));
                Assert.Equal(new[] { file, file }, opened.ToArray());
            }
            finally
            {
                writer.Dispose();
            }
        }

        [Fact]
        public void AClockChangeBeforeStartLeavesTheTimerUnstarted()
        {
            // Builds the internal MidnightTimer by reflection, passing the enum value 2 that the
            // test keeps in hourly.
            Type type = typeof(LogWriter).Assembly.GetType("GarlaTix.Timer.MidnightTimer");
            object hourly = Enum.ToObject(typeof(LogWriter).Assembly.GetType("GarlaTix.Timer.MidnightTimerInterval"), 2);
            using (IDisposable timer = (IDisposable)Activator.CreateInstance(type, hourly))
            {
                // A clock-change notice before the timer has started must not create the inner
                // timer, so _timer stays null.
                type.GetMethod("SystemEvents_TimeChanged", Private).Invoke(timer, new object[] { null, EventArgs.Empty });
                Assert.Null(type.GetField("_timer", Private).GetValue(timer));
            }
        }

        private static int Pixels(Bitmap bitmap_, Color colour_)
        {
            // Counts the pixels whose ARGB value equals the colour exactly.
            int count = 0;
            for (int x = 0; x < bitmap_.Width; x++)
                for (int y = 0; y < bitmap_.Height; y++)
                    if (bitmap_.GetPixel(x, y).ToArgb() == colour_.ToArgb())
                        count++;
            return count;
        }

        [Fact]
        public void ListBoxShowsItemsUpToLevelByModuleInColourAndDropsTheOldest()
        {
            using (Form form = new Form { Width = 400, Height = 200 })
            {
                // The level 2 drops the message logged with 3 as its fourth argument, and at most
                // 3 items are kept, the oldest going first.
                LoggingListBox box = new LoggingListBox { Dock = DockStyle.Fill, LoggingLevel = 2, MaximumItems = 3 };
                form.Controls.Add(box);
                form.Show();
                Logger.LogEventHappened += box.AddMessage;
                box.Start();
                try
                {
                    Logger.LogMessage(1, "A", "one", 1, 1);
                    Logger.LogMessage(1, "A", "too detailed", 3, 0);
                    Logger.LogMessage(2, "B", "two", 2, 4);
                    WaitFor(() => box.Items.Count == 2);
                    Assert.Equal(new[] { "one", "two" }, box.Items.Cast<LogItem>().Select(i_ => i_.Message));

                    using (Bitmap bitmap = new Bitmap(box.Width, box.Height))
                    {
                        box.DrawToBitmap(bitmap, new Rectangle(0, 0, box.Width, box.Height));
                        // The drawn box must contain both red and blue pixels, so items are
                        // coloured.
                        Assert.True(Pixels(bitmap, Color.Red) > 0 && Pixels(bitmap, Color.Blue) > 0);
                    }

                    // After the filter 2, the message with 1 as its first argument is dropped, and
                    // only the newest three of the rest stay, with the background turning
                    // LightPink.
                    box.SetFilter(2);
                    Logger.LogMessage(1, "A", "other module", 0, 0);
                    Logger.LogMessage(2, "B", "three", 0, 0);
                    Logger.LogMessage(2, "B", "four", 0, 0);
                    Logger.LogMessage(2, "B", "five", 0, 0);
                    WaitFor(() => box.Items.Cast<LogItem>().Any(i_ => i_.Message == "five"));
                    Assert.Equal(new[] { "three", "four", "five" }, box.Items.Cast<LogItem>().Select(i_ => i_.Message));
                    Assert.Equal(Color.LightPink, box.BackColor);
                }
                finally
                {
                    Logger.LogEventHappened -= box.AddMessage;
                    box.Stop();
                }
            }
        }

        [Fact]
        public void ListBoxStartedBeforeItHasAHandleShowsItemsOnceItHasOne()
        {
            using (Form form = new Form())
            {
                LoggingListBox box = new LoggingListBox { LoggingLevel = 2 };
                Logger.LogEventHappened += box.AddMessage;
                box.Start();
                try
                {
                    Logger.LogMessage(1, "A", "early", 1, 1);
                    // The 600 ms sleep lets the early message be handled while the box still has
                    // no handle, and it must appear once the form is shown.
                    Thread.Sleep(600);
                    form.Controls.Add(box);
                    form.Show();
                    WaitFor(() => box.Items.Count == 1);
                }
                finally
                {
                    Logger.LogEventHappened -= box.AddMessage;
                    box.Stop();
                }
            }
        }

        [Fact]
        public void DisposedListBoxLeavesItsForm()
        {
            using (Form form = new Form())
            {
                LoggingListBox box = new LoggingListBox();
                form.Controls.Add(box);
                form.Show();
                // Disposing the box also removes it from its form's Controls.
                box.Dispose();
                Assert.True(box.IsDisposed);
                Assert.DoesNotContain(box, form.Controls.Cast<Control>());
            }
        }
    }
}
