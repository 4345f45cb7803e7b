/*
 * Tests for process launching, opening files by association, single-instance locking and the TxRx
 * log display queue. The constructor puts a stubs folder at the front of PATH and names a log
 * file, so a default-handler launch writes the opened path into that log rather than opening
 * anything. Opened polls the log because the handler runs in another process and finishes after
 * the call returns.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Braverel.Comms;
using Braverel.Debug;
using Braverel.Execute;
using Xunit;

namespace Braverel.Tests
{
    public class ExecuteTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "brv-exec-" + Guid.NewGuid().ToString("N"));
        private readonly string _log;

        public ExecuteTests()
        {
            Directory.CreateDirectory(_dir);
            _log = Path.Combine(_dir, "opened.log");
            // The xdg-open stand-in in stubs/ goes first on PATH and records into _log.
            string dir = Path.GetDirectoryName(typeof(ExecuteTests).Assembly.Location);
            // Walks up from the test assembly's folder until a stubs folder holding xdg-open is
            // found.
            while (!File.Exists(Path.Combine(dir, "stubs", "xdg-open")))
                dir = Path.GetDirectoryName(dir);
            // PATH entries are joined with ":", so the stubs folder is searched before the rest.
            Environment.SetEnvironmentVariable("PATH", Path.Combine(dir, "stubs") + ":" + Environment.GetEnvironmentVariable("PATH"));
            Environment.SetEnvironmentVariable("XDG_OPEN_LOG", _log);
        }

        public void Dispose()
        {
            Directory.Delete(_dir, true);
        }

        private string[] Opened(int lines_)
        {
            // Waits up to 100 times 50 ms, about five seconds, for at least lines_ lines, then
            // returns whatever the log holds.
            for (int i = 0; i < 100 && (!File.Exists(_log) || File.ReadAllLines(_log).Length < lines_); i++)
                Thread.Sleep(50);
            return File.ReadAllLines(_log);
        }

        [Fact]
        public void RunsProgramsWaitingAsAskedAndFindsThemByName()
        {
            string done = Path.Combine(_dir, "done");
            string sleeper = Path.Combine(_dir, "brvsleeper");
            // A copy under a unique name lets the name lookups below find only the process this
            // test starts.
            File.Copy("/bin/sleep", sleeper);
            Assert.False(Execute.Execute.IsProcessRunning("brvsleeper"));

            // A wait of 0 returns only after the shell exits, so the marker file exists
            // afterwards.
            Assert.True(Execute.Execute.Run("sh", "-c \"sleep 0.3; touch '" + done + "'\"", 0));
            Assert.True(File.Exists(done));
            File.Delete(done);
            // A wait of -1 returns at once; the shell waits 0.3 s before touching the file, so it
            // is not there yet.
            Assert.True(Execute.Execute.Run("sh", "-c \"sleep 0.3; touch '" + done + "'\"", -1));
            Assert.False(File.Exists(done));

            Stopwatch watch = Stopwatch.StartNew();
            // A 300 ms wait returns true while the 30 s sleep is still running, which the timing
            // range and the name lookup confirm.
            Assert.True(Execute.Execute.Run(sleeper, "30", 300));
            Assert.InRange(watch.ElapsedMilliseconds, 250, 10000);
            Process process = Execute.Execute.GetFirstProcessByName("brvsleeper");
            Assert.True(process != null && Execute.Execute.IsProcessRunning("brvsleeper"));
            process.Kill();
            process.WaitForExit();
            Assert.Null(Execute.Execute.GetFirstProcessByName("brvsleeper"));
            // A program that does not exist makes Run return false.
            Assert.False(Execute.Execute.Run(Path.Combine(_dir, "missing"), "", 0));
        }

        [Fact]
        public void OpensFilesWithTheirProgramOrTheDefaultHandler()
        {
            string file = Path.Combine(_dir, "a b.txt");
            string program = Path.Combine(_dir, "prog.sh");
            File.WriteAllText(file, "x");
            File.WriteAllText(program, "#!/bin/sh\nprintf '%s\\n' \"$1\" > \"$1.ran\"\n");
            Process.Start("chmod", "+x \"" + program + "\"").WaitForExit();

            // The data is "file|program", split on "|"; Data gives back the same text, and Exists
            // is false once the program path is missing.
            AssociatedFile withProgram = new AssociatedFile(file + "|" + program);
            Assert.Equal(file + "|" + program, withProgram.Data);
            Assert.True(withProgram.Filename == file && withProgram.Program == program && withProgram.Exists && withProgram.CanRun);
            Assert.True(withProgram.Run(true));
            Assert.Equal(file + "\n", File.ReadAllText(file + ".ran"));
            Assert.False(new AssociatedFile(file + "|" + program + ".gone").Exists);

            AssociatedFile alone = new AssociatedFile(file);
            Assert.True(alone.Program == "" && alone.Exists && alone.CanRun);
            Assert.True(alone.Run(2000));
            Assert.Equal(new[] { file }, Opened(1));
            Assert.True(alone.Run());
            Assert.Equal(new[] { file, file }, Opened(2));
        }

        [Fact]
        public void KeepsToOneInstanceWithinTheProcess()
        {
            // Mono's named mutexes do not reach other processes: another thread is the other instance.
            string name = "brv-" + Guid.NewGuid().ToString("N");
            // held tells the test thread that the other thread owns the mutex; release lets that
            // thread give it up.
            ManualResetEvent held = new ManualResetEvent(false), release = new ManualResetEvent(false);
            Thread other = new Thread(() =>
            {
                using (Mutex mutex = new Mutex(true, name))
                {
                    held.Set();
                    release.WaitOne();
                    mutex.ReleaseMutex();
                }
            });
            other.Start();
            held.WaitOne();
            Assert.False(SingleApplicationInstance.IsOnlyInstance(name));
            // A second call with the mutex still held elsewhere must also return false.
            Assert.False(SingleApplicationInstance.IsOnlyInstance(name));
            SingleApplicationInstance.Close();
            release.Set();
            other.Join();

            Assert.True(SingleApplicationInstance.IsOnlyInstance(name));
            bool second = true;
            // The test thread now holds the mutex, so the new thread's zero-timeout wait fails and
            // second is false.
            Thread next = new Thread(() => { using (Mutex mutex = new Mutex(true, name)) second = mutex.WaitOne(0); });
            next.Start();
            next.Join();
            Assert.False(second);
            SingleApplicationInstance.Close();
            // Close releases the mutex and clears the Mutex property.
            Assert.Null(SingleApplicationInstance.Mutex);
        }

        [Fact]
        public void QueuesTxRxMessagesWhileNoDisplayRuns()
        {
            BRAVERELTxRxLogDisplayApplication display = new BRAVERELTxRxLogDisplayApplication();
            Assert.False(display.IsRunning);
            // With no display running, Write returns false for each message.
            Assert.False(display.Write(new OnTxRxDebugEventArgs { IsTx = true, Message = "tx" }, "app"));
            Assert.False(display.Write(new OnTxRxDebugEventArgs { IsTx = false, Message = "rx" }, "app"));
            // ProcessQueue returns false while messages remain with no display; after ClearQueue
            // it returns true.
            Assert.False(display.ProcessQueue());
            display.ClearQueue();
            Assert.True(display.ProcessQueue());
        }
    }
}
