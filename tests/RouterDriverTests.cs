/*
 * Drives BRAVERELGenericRouterDriver against a HostStandIn: connecting and sizing its crosspoint
 * table, answering route requests into it, polling and range checks, interface mode changes, user
 * strings, host closing and disconnects, and polling from inside a connect handler. Drivers come
 * from pBRAVERELFactory.GRDFactory with a name, a router number and a destination count, plus an
 * optional fourth argument that lets sources be negative. The router numbers passed to the host
 * calls match the one given to the factory, so host and driver work on the same table.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using GarlaTix.BRAVEREL;
using GarlaTix.External;
using Stubs;
using Xunit;

namespace Braverel.Tests
{
    public class RouterDriverTests
    {
        public RouterDriverTests()
        {
            // Mono's message loop is opened on the test thread first, as in a program whose forms run here.
            using (Control control = new Control())
            {
                // The control is disposed at once; only the creation of its window handle on this
                // thread is needed.
                Assert.NotEqual(IntPtr.Zero, control.Handle);
            }
        }

        [Fact]
        public void ConnectSizesTheTableToTheHostsDestinations()
        {
            // A destination count of zero is rejected by the factory before any host is running.
            Assert.Throws<ArgumentOutOfRangeException>(() => pBRAVERELFactory.GRDFactory("GENERIC_ROUTER_007", 7, 0));
            using (HostStandIn host = HostStandIn.Start())
            using (BRAVERELGenericRouterDriver driver = pBRAVERELFactory.GRDFactory("GENERIC_ROUTER_007", 7, 32))
            {
                // The host offers 16 destinations though the driver asked for 32, and it is set
                // before Connect; after connecting DestCount is 16, so the table follows the
                // host's smaller figure.
                host.MaxDests = 16;
                var states = new List<HostDriverConnectState>();
                driver.HostConnectStatusChanged += (s_, e_) => states.Add(e_.ConnectStatus);
                driver.Connect(false);
                // The status handler sees Connecting and then Connected, in that order.
                Assert.Equal(new[] { HostDriverConnectState.Connecting, HostDriverConnectState.Connected }, states.ToArray());
                Assert.True(host.IsConnected(driver.WindowHandle));
                Assert.Equal(HostDriverIFMode.TxRx, driver.IfMode);
                Assert.Equal(16u, driver.DestCount);
            }
        }

        [Fact]
        public void CrosspointRequestsAreAnsweredIntoTheTable()
        {
            using (HostStandIn host = HostStandIn.Start())
            using (BRAVERELGenericRouterDriver driver = pBRAVERELFactory.GRDFactory("GENERIC_ROUTER_007", 7, 16))
            {
                driver.Connect(false);
                // The handler answers each crosspoint request by sending its source and
                // destination back as a revertive, so after the request for destination 3 from
                // source 5 both the host's route and the driver's table read 5.
                driver.CrosspointRequest += (s_, e_) => driver.SendRevertive(e_.Source, e_.Destination);
                Assert.Equal(1, host.RequestRoute(7, 3, 5));
                Assert.Equal(5, host.GetRoute(7, 3));
                Assert.Equal(5, driver.GetSource(3));

                // MessagesTx is sampled so the next call can be shown to send nothing when the
                // source already matches, while a different source, 6, is sent and lands on both
                // sides.
                uint sent = driver.Statistics.MessagesTx;
                driver.SendRevertiveIfChanged(5, 3);
                Assert.Equal(sent, driver.Statistics.MessagesTx);
                driver.SendRevertiveIfChanged(6, 3);
                Assert.Equal(6, host.GetRoute(7, 3));
                Assert.Equal(6, driver.GetSource(3));
            }
        }

        [Fact]
        public void TheTableIsPolledAndRangeChecked()
        {
            using (HostStandIn host = HostStandIn.Start())
            using (BRAVERELGenericRouterDriver driver = pBRAVERELFactory.GRDFactory("GENERIC_ROUTER_007", 7, 16))
            using (BRAVERELGenericRouterDriver negative = pBRAVERELFactory.GRDFactory("GENERIC_ROUTER_008", 8, 16, true))
            {
                driver.Connect(false);
                negative.Connect(false);
                host.SetRoute(7, 1, 4);
                host.SetRoute(7, 2, 4);
                host.SetRoute(7, 3, 2);
                host.SetRoute(7, 16, 9);
                // Poll takes one destination, two, or none: Poll(2, 3) picks up source 2 for
                // destination 3, and the call with no arguments reaches destination 16, the last
                // of 16.
                Assert.True(driver.Poll(1));
                Assert.Equal(4, driver.GetSource(1));
                Assert.True(driver.Poll(2, 3));
                Assert.Equal(2, driver.GetSource(3));
                Assert.True(driver.Poll());
                Assert.Equal(9, driver.GetSource(16));
                // UpdateDestInfo(5, 4) records source 4 on destination 5, so GetDestList(4) lists
                // the destinations on source 4: 1 and 2 from the polls, plus 5.
                Assert.True(driver.UpdateDestInfo(5, 4));
                Assert.Equal(new uint[] { 1, 2, 5 }, driver.GetDestList(4));

                // Destinations run from 1 to 16 here, so 0 and 17 throw, and so does source -1 on
                // a driver without negative sources; the five throws bring Statistics.Errors to 5.
                Assert.Throws<ArgumentOutOfRangeException>(() => driver.GetSource(0));
                Assert.Throws<ArgumentOutOfRangeException>(() => driver.Poll(17));
                Assert.Throws<ArgumentOutOfRangeException>(() => driver.UpdateDestInfo(17, 1));
                Assert.Throws<ArgumentOutOfRangeException>(() => driver.SendRevertive(1, 17));
                Assert.Throws<ArgumentOutOfRangeException>(() => driver.SendRevertive(-1, 1));
                Assert.Equal(5u, driver.Statistics.Errors);

                // The driver made with the fourth argument true takes -1 as a source, passes it to
                // the host and stores it without counting an error.
                negative.SendRevertive(-1, 1);
                Assert.Equal(-1, host.GetRoute(8, 1));
                Assert.Equal(-1, negative.GetSource(1));
                Assert.Equal(0u, negative.Statistics.Errors);
            }
        }

        [Fact]
        public void ModeUserStringsClosingAndDisconnect()
        {
            using (HostStandIn host = HostStandIn.Start())
            using (BRAVERELGenericRouterDriver driver = pBRAVERELFactory.GRDFactory("GENERIC_ROUTER_007", 7, 16))
            {
                var seen = new List<string>();
                driver.HostIfModeChanged += (s_, e_) => seen.Add("mode " + e_.IfMode);
                driver.UserStringReceived += (s_, e_) => seen.Add(e_.UserString);
                driver.DatabaseChanged += (s_, e_) => seen.Add("database " + e_.DatabaseNumber + " " + e_.DatabaseIndex + " " + e_.DatabaseValue);
                driver.HostClosing += (s_, e_) => seen.Add("closing");
                driver.Connect(false);
                Assert.Equal(HostDriverIFMode.TxRx, driver.GetIfMode());
                // After moving to RxOnly the host's mode is 1 and the driver answers 0 to the next
                // ask; setting OkToGoTXRX makes the same ask answer 1.
                driver.ChangeIfMode(HostDriverIFMode.RxOnly);
                Assert.Equal(1, host.GetMode(driver.WindowHandle));
                Assert.Equal(0, host.Ask(driver.WindowHandle, 2181));
                driver.OkToGoTXRX = true;
                Assert.Equal(1, host.Ask(driver.WindowHandle, 2181));
                // This ask switches the driver back to TxRx (host mode 2), and the later asks
                // leave it in RxOnly, which gives the three mode events in the expected list.
                host.Ask(driver.WindowHandle, 2180);
                Assert.Equal(2, host.GetMode(driver.WindowHandle));
                Assert.Equal(1, host.Ask(driver.WindowHandle, 2179));
                host.Ask(driver.WindowHandle, 2190);
                Assert.Equal(HostDriverIFMode.RxOnly, driver.IfMode);

                Assert.Equal(1, host.SendUserString(7, "RM 7 0 3 'CAM 3' 1 1"));
                int first = driver.WindowHandle;
                // Sending the closing message disconnects the window the driver connected with,
                // leaves it Disconnected and raises "closing"; Connect can then be called again.
                driver.SendCsiClosingMessage();
                Assert.False(host.IsConnected(first));
                Assert.Equal(HostDriverConnectState.Disconnected, driver.HostConnectState);
                driver.Connect(false);
                // A closing sent from the host side also leaves the driver Disconnected and raises
                // the second "closing".
                host.SendClosing();
                Assert.Equal(HostDriverConnectState.Disconnected, driver.HostConnectState);
                driver.Connect(false);
                int last = driver.WindowHandle;
                // After the third connection, Disconnect must release the newest window handle
                // rather than the first.
                driver.Disconnect();
                Assert.False(host.IsConnected(last));
                // The user string is followed by its parsed database change: "RM 7 0 3 'CAM 3' 1
                // 1" gives database 0, index 3, value "CAM 3".
                Assert.Equal(new[] { "mode RxOnly", "mode TxRx", "mode RxOnly", "RM 7 0 3 'CAM 3' 1 1", "database 0 3 CAM 3", "closing", "closing" }, seen);
            }
        }

        [Fact]
        public void AConnectedHandlerCanPollTheTable()
        {
            using (HostStandIn host = HostStandIn.Start())
            using (BRAVERELGenericRouterDriver driver = pBRAVERELFactory.GRDFactory("GENERIC_ROUTER_009", 9, 16))
            {
                host.SetRoute(9, 1, 3);
                Exception error = null;
                // The handler polls while Connected is being raised, so the table must already be
                // usable then; any exception inside is kept in error and reported by the assert
                // after Connect rather than escaping from the event.
                driver.HostConnectStatusChanged += (s_, e_) =>
                {
                    try
                    {
                        if (e_.ConnectStatus == HostDriverConnectState.Connected && driver.Poll(1))
                        {
                            Assert.Equal(3, driver.GetSource(1));
                        }
                    }
                    catch (Exception e)
                    {
                        error = e;
                    }
                };
                driver.Connect(false);
                Assert.Null(error);
                Assert.Equal(3, driver.GetSource(1));
            }
        }
    }
}
