/*
 * Drives BRAVERELResilentInfoDriver against a HostStandIn started in each test, covering
 * connection, how HostDriverConnected sets the resiliency role, the resiliency messages the host
 * asks, slot and user string traffic, and disposal. Every driver comes from Connect, which names
 * it through pBRAVERELFactory and connects it at once, so the host must be running before Connect
 * is called. Each test uses its own device number, from 41 to 46.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using GarlaTix.BRAVEREL;
using GarlaTix.External;
using GarlaTix.Logging;
using Stubs;
using Xunit;

namespace Braverel.Tests
{
    public class ResilientDriverTests
    {
        private static BRAVERELResilentInfoDriver Connect(uint device_, bool hostDriverConnected_ = false)
        {
            // For device 42 the name is "INFO_DRIVER_42_MON", which reappears at the start of
            // ToString below.
            BRAVERELResilentInfoDriver driver = pBRAVERELFactory.ResilientIDFactory("INFO_DRIVER_" + device_ + "_MON", device_, hostDriverConnected_);
            driver.Connect(false);
            return driver;
        }

        [Fact]
        public void ConnectsAndSwitchesAnRxOnlyDriverToTxRx()
        {
            using (HostStandIn host = HostStandIn.Start())
            {
                // The host starts the driver's window in mode 1; the asserts below show the driver
                // moves it to mode 2 during Connect, which its IfMode reports as TxRx.
                host.InitialMode = 1;
                using (BRAVERELResilentInfoDriver driver = Connect(41))
                {
                    Assert.Equal(HostDriverConnectState.Connected, driver.HostConnectState);
                    Assert.True(host.IsConnected(driver.WindowHandle));
                    Assert.Equal(2, host.GetMode(driver.WindowHandle));
                    Assert.Equal(HostDriverIFMode.TxRx, driver.IfMode);
                }
            }
        }

        [Fact]
        public void RoleFollowsHostDriverConnected()
        {
            using (HostStandIn host = HostStandIn.Start())
            using (BRAVERELResilentInfoDriver driver = Connect(42, true))
            {
                Assert.Equal(BRAVERELInfoDriverResiliencyRole.Active, driver.ResiliencyRole);
                Assert.True(driver.OkToGoTXRX);
                Assert.False(driver.OkToGoRxOnly);
                Assert.Equal("INFO_DRIVER_42_MON COMMS Fail: NO OkToGoTXRX: YES OkToGoRxOnly: NO IFMode: TxRx Initial IFMode: TxRx", driver.ToString());
                // Clearing HostDriverConnected turns the driver passive at once: the two OK flags
                // swap, the host's mode for the window drops to 1, and ToString reports comms
                // failure and RxOnly while the initial mode stays TxRx.
                driver.HostDriverConnected = false;
                Assert.Equal(BRAVERELInfoDriverResiliencyRole.Passive, driver.ResiliencyRole);
                Assert.False(driver.OkToGoTXRX);
                Assert.True(driver.OkToGoRxOnly);
                Assert.Equal(1, host.GetMode(driver.WindowHandle));
                Assert.Equal("INFO_DRIVER_42_MON COMMS Fail: YES OkToGoTXRX: NO OkToGoRxOnly: YES IFMode: RxOnly Initial IFMode: TxRx", driver.ToString());
            }
        }

        [Fact]
        public void RaisesResiliencyMessagesBeforeAnsweringTheHost()
        {
            using (HostStandIn host = HostStandIn.Start())
            using (BRAVERELResilentInfoDriver driver = Connect(43, true))
            {
                var handled = new List<string>();
                // Each message the driver handles appends MessageType=Response, so the joined list
                // below holds the asks in the order sent, each with the answer the driver gave.
                driver.ResiliencyMessageHandled += (s_, e_) => handled.Add(e_.MessageType + "=" + e_.Response);
                Assert.Equal(1, host.Ask(driver.WindowHandle, 2181));
                Assert.Equal(0, host.Ask(driver.WindowHandle, 2179));
                Assert.Equal(0, host.Ask(driver.WindowHandle, 2190));
                Assert.Equal(1, host.GetMode(driver.WindowHandle));
                Assert.Equal(1, host.Ask(driver.WindowHandle, 2180));
                Assert.Equal(2, host.GetMode(driver.WindowHandle));
                Assert.Equal("InqDeviceGoTxRx=True RequestDeviceGoRxOnly=False DeviceIDInUse=False RequestDeviceGoTxRx=True", string.Join(" ", handled));
                // A handler that makes the driver passive changes the answer that follows it.
                driver.ResiliencyMessageHandled += (s_, e_) => driver.HostDriverConnected = false;
                Assert.Equal(0, host.Ask(driver.WindowHandle, 2181));
            }
        }

        [Fact]
        public void SendsPollsAndReceivesSlotsAndUserStrings()
        {
            using (HostStandIn host = HostStandIn.Start())
            using (BRAVERELResilentInfoDriver driver = Connect(44))
            {
                var received = new List<string>();
                // Slot, user string and database events all append to one list, so the joined
                // string checks order as well as content: the slot request, then the user string,
                // then the database change parsed from it, where "RM 44 1 7 'v' 0 1" gives
                // database 1, index 7, value v.
                driver.SlotMessageReceived += (s_, e_) => received.Add(e_.Slot + "=" + e_.Message);
                driver.UserStringReceived += (s_, e_) => received.Add(e_.UserString);
                driver.DatabaseChanged += (s_, e_) => received.Add("db " + e_.DatabaseNumber + " " + e_.DatabaseIndex + " " + e_.DatabaseValue);
                Assert.Equal(1, host.RequestSlot(44, 12, "take"));
                Assert.Equal(1, host.SendUserString(44, "RM 44 1 7 'v' 0 1"));
                Assert.Equal("12=take RM 44 1 7 'v' 0 1 db 1 7 v", string.Join(" ", received));

                Assert.True(driver.SendRevertive(12, "taken"));
                Assert.Equal("taken", host.GetSlot(44, 12));
                Assert.Equal("taken", driver.GetSlot(12));
                host.SetSlot(44, 12, "elsewhere");
                // The host's slot was changed behind the driver, but the driver's own copy still
                // reads "taken", so nothing is sent and the host keeps "elsewhere".
                Assert.True(driver.SendRevertiveIfChanged(12, "taken"));
                Assert.Equal("elsewhere", host.GetSlot(44, 12));
                // With false as the third argument the value is still stored in the driver's own
                // table, as GetSlot shows.
                Assert.True(driver.SendRevertive(13, "quiet", false));
                Assert.Equal("quiet", driver.GetSlot(13));
                host.SetSlot(44, 21, "b");
                // Polling slots 12 and 21 refreshes the driver's copies from the host, pulling in
                // "elsewhere" and "b".
                Assert.True(driver.Poll(12, 21));
                Assert.Equal("elsewhere,b", driver.GetSlot(12) + "," + driver.GetSlot(21));
                // StoreRevertive only updates the driver's table; the host never receives slot 30.
                driver.StoreRevertive(30, "local");
                Assert.Equal("local", driver.GetSlot(30));
                Assert.Null(host.GetSlot(44, 30));
                // With UseCopyData set on the host, a revertive still ends up in the driver's
                // table.
                host.UseCopyData = true;
                driver.SendRevertive(14, "via copy data");
                Assert.Equal("via copy data", driver.GetSlot(14));
            }
        }

        [Fact]
        public void DisposeGoesRxOnlyDisconnectsAndEndsTheListenerThread()
        {
            var log = new List<string>();
            Logger.logEventDelegate listen = item_ => log.Add(item_.Message);
            Logger.LogEventHappened += listen;
            try
            {
                using (HostStandIn host = HostStandIn.Start())
                {
                    BRAVERELResilentInfoDriver driver = Connect(45, true);
                    var modes = new List<HostDriverIFMode>();
                    driver.HostIfModeChanged += (s_, e_) => modes.Add(e_.IfMode);
                    int handle = driver.WindowHandle;
                    // Disposal is timed: it must finish within 499 ms, raise exactly one mode
                    // change to RxOnly, disconnect the window from the host, zero LocalHandle and
                    // log that the listener thread ended.
                    Stopwatch time = Stopwatch.StartNew();
                    driver.Dispose();
                    Assert.InRange(time.ElapsedMilliseconds, 0, 499);
                    Assert.Equal("RxOnly", string.Join(" ", modes));
                    Assert.False(host.IsConnected(handle));
                    Assert.Equal(0, driver.LocalHandle);
                    Assert.Contains("Thread terminated cleanly.", log);
                }
            }
            finally
            {
                // LogEventHappened is static, so the handler is removed in finally to keep other
                // tests from appending to this list.
                Logger.LogEventHappened -= listen;
            }
        }

        [Fact]
        public void DisposeThroughIDisposableDisconnects()
        {
            using (HostStandIn host = HostStandIn.Start())
            {
                int handle;
                // Holding the driver in a BRAVERELDevice variable checks that disposal through
                // that type still disconnects its window from the host.
                using (BRAVERELDevice device = Connect(46, true))
                {
                    handle = device.WindowHandle;
                    Assert.True(host.IsConnected(handle));
                }
                Assert.False(host.IsConnected(handle));
            }
        }
    }
}
