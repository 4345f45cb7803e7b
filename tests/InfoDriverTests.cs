/*
 * Exercises BRAVERELInfoDriver against a host started with HostStandIn.Start: connecting and
 * retrying, slot traffic, interface mode, user strings, disconnects and statistics, plus the
 * factory's native constants and VersionChecker's INI lookup. Drivers come from
 * pBRAVERELFactory.IDFactory with a name and a device number, and most tests connect before
 * anything else because several members throw BraverelNotConnectedException on an unconnected
 * driver. Event handlers are attached before Connect so that the recorded lists keep the full
 * order of what was raised. Environment variables and the current directory belong to the whole
 * process, so the test that changes them puts them back in a finally block.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using GarlaTix.BRAVEREL;
using GarlaTix.External;
using GarlaTix.Logging;
using Stubs;
using Xunit;

namespace Braverel.Tests
{
    public class InfoDriverTests
    {
        /// <summary>
        /// The name is INFO_DRIVER_ followed by the plain number, so device 3 gives INFO_DRIVER_3
        /// with no zero padding. The caller owns the returned driver and disposes it.
        /// </summary>
        private static BRAVERELInfoDriver Connect(uint device_)
        {
            BRAVERELInfoDriver driver = pBRAVERELFactory.IDFactory("INFO_DRIVER_" + device_, device_);
            // Connect(false) is the form the first test shows reaching Connected in a single
            // attempt when the host is up.
            driver.Connect(false);
            return driver;
        }

        [Fact]
        public void ConnectsToTheHostAndRetriesWithoutOne()
        {
            // With the host running, one Connect(false) should go through Connecting to Connected,
            // report exactly one attempt and pass the driver's own WindowHandle to HostConnected.
            using (HostStandIn host = HostStandIn.Start())
            using (BRAVERELInfoDriver driver = pBRAVERELFactory.IDFactory("INFO_DRIVER_001", 1))
            {
                var states = new List<HostDriverConnectState>();
                var attempts = new List<int>();
                int connectedTo = 0;
                driver.HostConnectStatusChanged += (s_, e_) => states.Add(e_.ConnectStatus);
                driver.ConnectAttempt += (s_, e_) => attempts.Add(e_.AttemptCount);
                driver.HostConnected += (s_, e_) => connectedTo = e_.Handle;
                driver.Connect(false);
                Assert.Equal("Connecting Connected", string.Join(" ", states));
                Assert.Equal(new[] { 1 }, attempts);
                Assert.Equal(driver.WindowHandle, connectedTo);
                Assert.True(host.IsConnected(driver.WindowHandle));
                // A fresh connection starts in TxRx mode.
                Assert.Equal(HostDriverIFMode.TxRx, driver.IfMode);
            }
            // This block runs after the host has been disposed, so no host answers and
            // Connect(true) keeps making attempts.
            using (BRAVERELInfoDriver driver = pBRAVERELFactory.IDFactory("INFO_DRIVER_002", 2))
            {
                var attempts = new List<int>();
                driver.ConnectAttempt += (s_, e_) => attempts.Add(e_.AttemptCount);
                driver.Connect(true);
                // Waits up to 3000 ms for a second attempt, and the state must still read
                // Connecting between tries.
                Assert.True(SpinWait.SpinUntil(() => attempts.Count == 2, 3000));
                Assert.Equal(HostDriverConnectState.Connecting, driver.HostConnectState);
                // StopTimer ends the retries and drops the state straight to Disconnected.
                driver.StopTimer();
                Assert.Equal(HostDriverConnectState.Disconnected, driver.HostConnectState);
                // The 2100 ms sleep leaves time for another retry to fire, so a list still holding
                // only 1 and 2 shows the timer really stopped.
                Thread.Sleep(2100);
                Assert.Equal(new[] { 1, 2 }, attempts);
            }
        }

        [Fact]
        public void SendsPollsAndReceivesSlots()
        {
            using (HostStandIn host = HostStandIn.Start())
            using (BRAVERELInfoDriver driver = Connect(3))
            {
                var requests = new List<string>();
                driver.SlotMessageReceived += (s_, e_) => requests.Add(e_.Slot + "=" + e_.Message);
                // SlotMessageReceived fires before RequestSlot returns, because the list is
                // checked on the very next line.
                Assert.Equal(1, host.RequestSlot(3, 12, "take"));
                Assert.Equal(new[] { "12=take" }, requests);

                // SendRevertive updates both the host's slot and the driver's own copy.
                Assert.True(driver.SendRevertive(12, "taken"));
                Assert.Equal("taken", host.GetSlot(3, 12));
                Assert.Equal("taken", driver.GetSlot(12));
                // The host slot is changed without the driver knowing. SendRevertiveIfChanged with
                // the value the driver already holds still returns true but leaves the host at
                // elsewhere, so the comparison is made against the driver's copy.
                host.SetSlot(3, 12, "elsewhere");
                Assert.True(driver.SendRevertiveIfChanged(12, "taken"));
                Assert.Equal("elsewhere", host.GetSlot(3, 12));
                // The overload taking false is checked only against the driver's copy.
                Assert.True(driver.SendRevertive(13, "quiet", false));
                Assert.Equal("quiet", driver.GetSlot(13));
                host.SetSlot(3, 20, "a");
                host.SetSlot(3, 21, "b");
                // Poll(20, 21) copies both host slots into the driver's copy.
                Assert.True(driver.Poll(20, 21));
                Assert.Equal("a,b", driver.GetSlot(20) + "," + driver.GetSlot(21));
                // StoreRevertive changes only the driver's copy, and the host reports null for a
                // slot it never received.
                driver.StoreRevertive(30, "local");
                Assert.Equal("local", driver.GetSlot(30));
                Assert.Null(host.GetSlot(3, 30));
                // With UseCopyData set on the host, the same send must still end up in the
                // driver's copy.
                host.UseCopyData = true;
                driver.SendRevertive(14, "via copy data");
                Assert.Equal("via copy data", driver.GetSlot(14));
            }
        }

        [Fact]
        public void ChangesAndAnswersInterfaceMode()
        {
            using (HostStandIn host = HostStandIn.Start())
            using (BRAVERELInfoDriver driver = Connect(4))
            using (BRAVERELInfoDriver idle = pBRAVERELFactory.IDFactory("INFO_DRIVER_004", 4))
            {
                var modes = new List<HostDriverIFMode>();
                driver.HostIfModeChanged += (s_, e_) => modes.Add(e_.IfMode);
                Assert.Equal(HostDriverIFMode.TxRx, driver.GetIfMode());
                // After the change the host records the value 1 as the mode of this driver's
                // window.
                driver.ChangeIfMode(HostDriverIFMode.RxOnly);
                Assert.Equal(1, host.GetMode(driver.WindowHandle));
                // Asking with 2181 gets 0 while OkToGoTXRX is false and 1 once it is true, so that
                // property decides the driver's answer.
                Assert.Equal(0, host.Ask(driver.WindowHandle, 2181));
                driver.OkToGoTXRX = true;
                Assert.Equal(1, host.Ask(driver.WindowHandle, 2181));
                // After the 2180 ask the host's recorded mode becomes 2, and the unlisted code
                // 2190 is answered with 0.
                Assert.Equal(1, host.Ask(driver.WindowHandle, 2180));
                Assert.Equal(2, host.GetMode(driver.WindowHandle));
                Assert.Equal(1, host.Ask(driver.WindowHandle, 2179));
                Assert.Equal(0, host.Ask(driver.WindowHandle, 2190));
                // Three mode events are expected: the driver's own change to RxOnly, then TxRx and
                // RxOnly following the asks, and GetIfMode confirms that RxOnly is the final mode.
                Assert.Equal("RxOnly TxRx RxOnly", string.Join(" ", modes));
                Assert.Equal(HostDriverIFMode.RxOnly, driver.GetIfMode());
                // Reading or changing the mode on a driver that was never connected throws.
                Assert.Throws<BraverelNotConnectedException>(() => idle.GetIfMode());
                Assert.Throws<BraverelNotConnectedException>(() => idle.ChangeIfMode(HostDriverIFMode.TxRx));
            }
        }

        [Fact]
        public void RaisesUserStringsAndDatabaseChanges()
        {
            using (HostStandIn host = HostStandIn.Start())
            using (BRAVERELInfoDriver driver = Connect(8))
            {
                var strings = new List<string>();
                BraverelDatabaseChangeEventArgs change = null;
                driver.UserStringReceived += (s_, e_) => strings.Add(e_.UserString);
                driver.DatabaseChanged += (s_, e_) => change = e_;
                // Every user string reaches UserStringReceived, but only one that parses as an RM
                // message also raises DatabaseChanged.
                host.SendUserString(8, "hello");
                Assert.Null(change);
                host.SendUserString(8, "RM 8 1 45 'a b' 1 7");
                Assert.Equal(new[] { "hello", "RM 8 1 45 'a b' 1 7" }, strings);
                // The quoted 'a b' is parsed as one field with its quotes dropped, giving 8, 1,
                // 45, a b, 1 and 7.
                Assert.Equal("8 1 45 a b 1 7", string.Join(" ", change.DriverNumber, change.DatabaseNumber, change.DatabaseIndex, change.DatabaseValue, change.Flag, change.Workstation));
            }
        }

        [Fact]
        public void DisconnectsClosesCountsAndDisposesCleanly()
        {
            // Mono's message loop opens on this thread first, as in a program whose forms run here.
            using (Control control = new Control())
            {
                Assert.NotEqual(IntPtr.Zero, control.Handle);
            }
            // Collects every logged message so that the end of the test can look for the line the
            // driver's thread logs on Dispose.
            var log = new List<string>();
            Logger.logEventDelegate listen = item_ => log.Add(item_.Message);
            Logger.LogEventHappened += listen;
            try
            {
                using (HostStandIn host = HostStandIn.Start())
                using (BRAVERELInfoDriver other = Connect(9))
                {
                    // This driver is kept outside a using block because the test disposes it
                    // explicitly and times that call.
                    BRAVERELInfoDriver driver = Connect(9);
                    int closings = 0;
                    driver.HostClosing += (s_, e_) => closings++;
                    other.HostClosing += (s_, e_) => closings++;
                    int handle = driver.WindowHandle;
                    driver.Disconnect();
                    Assert.False(host.IsConnected(handle));
                    // Disconnecting an already disconnected driver throws.
                    Assert.Throws<BraverelNotConnectedException>(() => driver.Disconnect());
                    driver.Connect(false);
                    // A closing message sent by one driver reaches both handlers, so the count is
                    // 2 and the other driver ends Disconnected.
                    driver.SendCsiClosingMessage();
                    Assert.Equal(2, closings);
                    Assert.Equal(HostDriverConnectState.Disconnected, other.HostConnectState);
                    driver.Connect(false);
                    // Only this driver was reconnected, so the closing from the host adds exactly
                    // one more.
                    host.SendClosing();
                    Assert.Equal(3, closings);
                    Assert.Equal(HostDriverConnectState.Disconnected, driver.HostConnectState);

                    // The transmit count from all the sends above is checked only to lie between 4
                    // and 100.
                    Assert.InRange(driver.Statistics.MessagesTx, 4u, 100u);
                    driver.Tag = "mine";
                    // Counter 2 goes up by one per call.
                    driver.IncrementUserCounter(2);
                    Assert.Equal(1u, driver.Statistics.UserCounter2);
                    // ClearStatistics zeroes the counters but leaves Tag unchanged.
                    driver.ClearStatistics();
                    Assert.Equal(0u, driver.Statistics.UserCounter2 + driver.Statistics.MessagesTx);
                    Assert.Equal("mine", driver.Tag);

                    Stopwatch time = Stopwatch.StartNew();
                    // Dispose must return within 499 ms, reset LocalHandle to 0 and leave the
                    // driver thread's termination message in the log.
                    driver.Dispose();
                    Assert.InRange(time.ElapsedMilliseconds, 0, 499);
                    Assert.Equal(0, driver.LocalHandle);
                    Assert.Contains("Thread terminated cleanly.", log);
                }
            }
            finally
            {
                // Logger's event is static, so the listener is removed to stop later tests from
                // writing into this list.
                Logger.LogEventHappened -= listen;
            }
        }

        [Fact]
        public void ReadsNativeMethodConstants()
        {
            // Fields are looked up by name, and a name with no field gives -1.
            Assert.Equal(2726, pBRAVERELFactory.GetNativeMethodField("BBC_IDSETSLOT"));
            Assert.Equal(-1, pBRAVERELFactory.GetNativeMethodField("BBC_NO_SUCH_MESSAGE"));
            // The whole set of fields comes back as a name-to-value dictionary.
            Dictionary<string, int> fields = pBRAVERELFactory.GetNativeMethodFields();
            Assert.Equal(49153, fields["BBC_GETHWNDCSI32"]);
            Assert.Equal(4096, fields["MAX_SLOTS"]);
        }

        [Fact]
        public void FindsTheConfiguration()
        {
            // A unique temporary folder holds a csi.ini whose [Network] section sets Workstation
            // to 12.
            string folder = Path.Combine(Path.GetTempPath(), "infodriver-" + Guid.NewGuid().ToString("N"));
            string current = Environment.CurrentDirectory;
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "csi.ini"), "[Network]\nWorkstation=12\n");
            try
            {
                Environment.SetEnvironmentVariable("CC_ROOT", folder);
                Environment.SetEnvironmentVariable("CC_SYSTEM", "sys");
                Environment.SetEnvironmentVariable("CC_WORKSTATION", "7");
                // With CC_ROOT set, the V4 file is root/system/config/system/DEV_ plus a
                // three-digit device number, so 5 gives DEV_005.INI, and the workstation 7 comes
                // from CC_WORKSTATION.
                IniFileLocation v4 = VersionChecker.GetLocation(5, DriverVersion.V4);
                Assert.Equal(Path.Combine(folder, "sys", "config", "system", "DEV_005.INI"), v4.FullName);
                Assert.Equal("DEV_005.INI 5 7 V4", string.Join(" ", v4.Name, v4.DeviceID, v4.Workstation, v4.Version));

                // Without CC_ROOT the version comes back as Local even though V4 was asked for,
                // the file is expected in the current directory, and the workstation 12 is read
                // from csi.ini.
                Environment.SetEnvironmentVariable("CC_ROOT", null);
                Environment.CurrentDirectory = folder;
                IniFileLocation local = VersionChecker.GetLocation(6, DriverVersion.V4);
                Assert.Equal(Path.Combine(folder, "DEV_006.INI"), local.FullName);
                Assert.Equal("12 Local", local.Workstation + " " + local.Version);
            }
            finally
            {
                Environment.CurrentDirectory = current;
                Environment.SetEnvironmentVariable("CC_ROOT", null);
                Environment.SetEnvironmentVariable("CC_SYSTEM", null);
                Environment.SetEnvironmentVariable("CC_WORKSTATION", null);
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void StoppingTheTimerAgainRaisesNoMoreDisconnects()
        {
            using (HostStandIn host = HostStandIn.Start())
            {
                foreach (int wait in new[] { 0, 2100 })
                {
                    using (BRAVERELInfoDriver driver = pBRAVERELFactory.IDFactory("INFO_DRIVER_010", 10))
                    {
                        int disconnects = 0;
                        driver.HostConnectStatusChanged += (s_, e_) => disconnects += e_.ConnectStatus == HostDriverConnectState.Disconnected ? 1 : 0;
                        driver.Connect(true);
                        Thread.Sleep(wait);
                        driver.Disconnect();
                        Assert.Equal(1, disconnects);
                        driver.StopTimer();
                        driver.Dispose();
                        Assert.Equal(1, disconnects);
                    }
                }
            }
        }
    }
}
