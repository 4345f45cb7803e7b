using System;
using System.Collections.Generic;
using System.Diagnostics;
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
        [Fact]
        public void DisposeEndsTheListenerThreadCleanly()
        {
            // Mono's message loop is opened on this thread first, as in a program whose forms run here.
            using (Control control = new Control())
            {
                Assert.NotEqual(IntPtr.Zero, control.Handle);
            }
            var log = new List<string>();
            Logger.logEventDelegate listen = item_ => log.Add(item_.Message);
            Logger.LogEventHappened += listen;
            try
            {
                using (HostStandIn host = HostStandIn.Start())
                {
                    BRAVERELInfoDriver driver = pBRAVERELFactory.IDFactory("INFO_DRIVER_005", 5);
                    driver.Connect(false);
                    Assert.True(host.IsConnected(driver.WindowHandle));
                    Stopwatch time = Stopwatch.StartNew();
                    driver.Dispose();
                    Assert.InRange(time.ElapsedMilliseconds, 0, 499);
                    Assert.Equal(0, driver.LocalHandle);
                    Assert.Contains("Thread terminated cleanly.", log);
                }
            }
            finally
            {
                Logger.LogEventHappened -= listen;
            }
        }
    }
}
