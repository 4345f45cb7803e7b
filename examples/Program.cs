// The library's example: an info driver, made by the factory, answers the host stand-in's network and a CSI client.
using System;
using GarlaTix.BRAVEREL;
using GarlaTix.External;
using Stubs;

namespace Example
{
    internal static class Program
    {
        private static void Main()
        {
            // The host is started before the driver is made and, because the using blocks nest, it
            // is disposed after the driver.
            using (HostStandIn host = HostStandIn.Start())
            using (BRAVERELInfoDriver driver = pBRAVERELFactory.IDFactory("INFO_DRIVER_001", 1))
            {
                // Both handlers are attached before Connect is called, so they are in place for
                // any event that Connect or a later call raises.
                driver.HostConnectStatusChanged += (s_, e_) => Console.WriteLine("Info driver 1: " + e_.ConnectStatus);
                driver.SlotMessageReceived += (s_, e_) =>
                {
                    Console.WriteLine("The network asks to set slot " + e_.Slot + " to '" + e_.Message + "'");
                    // The slot request is answered from inside its own handler, and the following
                    // line then reads that slot of device 1 back from the host to show the effect.
                    driver.SendRevertive(e_.Slot, e_.Message);
                    Console.WriteLine("Answered with SendRevertive; the host now holds '" + host.GetSlot(1, (int)e_.Slot) + "'");
                };
                driver.Connect(false);
                Console.WriteLine("Connected to host handle " + driver.WindowHandle + " in mode " + driver.IfMode);
                // Device 1 is the same number given to IDFactory above, so this request for slot
                // 42 goes to this driver.
                host.RequestSlot(1, 42, "Hello from the network");
                driver.Poll(42);
                // GetSlot reads the value that Poll(42) fetched just before.
                Console.WriteLine("Slot 42 polled back: '" + driver.GetSlot(42) + "'");
                // The CSI client is nested inside the driver block, so it is disposed before the
                // driver and the host.
                using (BRAVERELCsi csi = pBRAVERELFactory.CSIFactory("EXAMPLE_CSI"))
                {
                    csi.InfoDriverClientRevertiveReceived += (s_, e_) => Console.WriteLine("CSI client got the revertive \"" + e_.RevertiveString + "\": device " + e_.DriverNumber + " slot " + e_.SlotNumber + " is '" + e_.Message + "'");
                    csi.Connect(false);
                    // Registering as a client comes after Connect, and only then is InfoWrite
                    // issued.
                    csi.RegisterAsClient();
                    Console.WriteLine("CSI client connected as workstation " + csi.WorkstationID + "; it writes slot 7 of info driver 1");
                    // The InfoWrite targets device 1, slot 7, and the revertive handler above
                    // prints the device, slot and message it gets back.
                    csi.InfoWrite(1, 7, "Hello from a CSI client");
                }
            }
        }
    }
}
