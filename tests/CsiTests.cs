using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using BRAVEREL;
using GarlaTix.BRAVEREL;
using GarlaTix.External;
using Stubs;
using Xunit;

namespace Braverel.Tests
{
    public class CsiTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "csi-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Field initializers run before the constructor body, so these capture the caller's values
        /// before the constructor overwrites both variables; Dispose puts them back.
        /// </summary>
        private readonly string _root = Environment.GetEnvironmentVariable("CC_ROOT"), _system = Environment.GetEnvironmentVariable("CC_SYSTEM");
        private readonly List<IDisposable> _clients = new List<IDisposable>();
        private readonly HostStandIn _host;

        public CsiTests()
        {
            // The CC_SYSTEM value "sys" is relative to CC_ROOT, so this is the folder the system
            // INI is read from (see the first test).
            Directory.CreateDirectory(Path.Combine(_dir, "sys", "config", "system"));
            Environment.SetEnvironmentVariable("CC_ROOT", _dir);
            Environment.SetEnvironmentVariable("CC_SYSTEM", "sys");
            _host = HostStandIn.Start();
            // Clients report this as their WorkstationID after connecting, and the network
            // messages below are built with the same 7.
            _host.Workstation = 7;
        }

        public void Dispose()
        {
            // Clients are disposed in the order they were kept and before the host, so none
            // outlives its connection.
            _clients.ForEach(c_ => c_.Dispose());
            _host.Dispose();
            Environment.SetEnvironmentVariable("CC_ROOT", _root);
            Environment.SetEnvironmentVariable("CC_SYSTEM", _system);
            Directory.Delete(_dir, true);
        }

        /// <summary>
        /// Records the object for disposal in Dispose and returns it unchanged, so creation and
        /// registration fit in one expression.
        /// </summary>
        private T Keep<T>(T client_) where T : IDisposable
        {
            _clients.Add(client_);
            return client_;
        }

        private BRAVERELCsi Connected(string name_ = "CSI_TEST")
        {
            BRAVERELCsi csi = Keep(pBRAVERELFactory.CSIFactory(name_));
            csi.Connect(false);
            return csi;
        }

        /// <summary>A connected, registered client; what it raises is written to the list returned.</summary>
        private BRAVERELCsi Client(out List<string> seen_)
        {
            BRAVERELCsi csi = Connected();
            csi.RegisterAsClient();
            // An out parameter cannot be captured by a lambda, so the handlers close over this
            // local, which refers to the same list handed back to the caller.
            var seen = seen_ = new List<string>();
            // The raw revertive text arrives before the typed event for the same reply, which is
            // why the expected strings pair "IR ..." with "info ...".
            csi.ClientRevertiveReceived += (s_, e_) => seen.Add(e_.RevertiveString);
            csi.InfoDriverClientRevertiveReceived += (s_, e_) => seen.Add("info " + e_.DriverNumber + " " + e_.SlotNumber + " " + e_.Message);
            csi.RouterClientRevertiveReceived += (s_, e_) => seen.Add("route " + e_.DriverNumber + " " + e_.Destination + " " + e_.Source + " " + e_.SourceName);
            csi.GpiClientRevertiveReceived += (s_, e_) => seen.Add("gpi " + e_.DriverNumber + " " + e_.Index + " " + e_.Status);
            csi.ClientDatabaseChanged += (s_, e_) => seen.Add("db " + e_.DriverNumber + " " + e_.DatabaseNumber + " " + e_.DatabaseIndex);
            csi.ClientTxRxMessageReceived += (s_, e_) => seen.Add("txrx " + e_.DeviceNumber + " " + e_.Workstation + " " + e_.DeviceStatus);
            csi.ClientPacketSerialErrorDetected += (s_, e_) => seen.Add("packet " + e_.Workstation + " " + e_.DeviceNumber);
            return csi;
        }

        /// <summary>
        /// Joins with "|" and clears the list; an empty list gives an empty string, and the next
        /// Take sees only newer events.
        /// </summary>
        private static string Take(List<string> seen_)
        {
            string all = string.Join("|", seen_);
            seen_.Clear();
            return all;
        }

        private BRAVERELGenericRouterDriver Router(uint device_, List<string> requests_, List<string> changes_)
        {
            BRAVERELGenericRouterDriver router = Keep(pBRAVERELFactory.GRDFactory("GENERIC_ROUTER_" + device_, device_, 16));
            // Each crosspoint request is recorded as "source>destination" and answered at once
            // with a revertive, so the client gets an RR reply as a real router would send.
            router.CrosspointRequest += (s_, e_) =>
            {
                requests_.Add(e_.Source + ">" + e_.Destination);
                router.SendRevertive(e_.Source, e_.Destination);
            };
            router.DatabaseChanged += (s_, e_) => changes_.Add(e_.DriverNumber + " " + e_.DatabaseNumber + " " + e_.DatabaseIndex + " " + e_.DatabaseValue);
            router.Connect(false);
            return router;
        }

        [Fact]
        public void ConnectsAndReadsTheIndexLimitFromTheSystemIni()
        {
            string ini = Path.Combine(_dir, "sys", "config", "system", "braverel_system.INI");
            // With this setting the client accepts database index 5000; once the file is removed,
            // a client that connects later rejects it, so the limit is read when connecting.
            File.WriteAllText(ini, "[Database]\nUseMemoryDatabaseOnly(no_V1_support)=1\n");
            BRAVERELCsi csi = Keep(pBRAVERELFactory.CSIFactory("CSI_TEST"));
            int connectedTo = 0;
            csi.HostConnected += (s_, e_) => connectedTo = e_.Handle;
            csi.Connect(false);
            Assert.Equal(HostDriverConnectState.Connected, csi.HostConnectState);
            Assert.NotEqual(0, connectedTo);
            // The handle reported by HostConnected must be the client's own window handle, and the
            // host must list that handle as connected.
            Assert.Equal(csi.WindowHandle, connectedTo);
            Assert.True(_host.IsConnected(csi.WindowHandle));
            Assert.Equal(7u, csi.WorkstationID);
            csi.RegisterAsClient();
            csi.RouterModify(5, 0, 5000, "far", false);
            Assert.Equal("far", _host.GetDatabase(5, 0, 5000));

            File.Delete(ini);
            BRAVERELCsi plain = Connected("CSI_PLAIN");
            plain.RegisterAsClient();
            Assert.Throws<ArgumentOutOfRangeException>(() => plain.RouterModify(5, 0, 5000, "far", false));
        }

        [Fact]
        public void RegistersForDevicesDriverIdsAndPacketErrors()
        {
            BRAVERELCsi csi = Connected();
            // Device and info calls throw until RegisterAsClient has been called.
            Assert.Throws<InvalidOperationException>(() => csi.InfoPoll(5, 1, 1));
            Assert.Throws<InvalidOperationException>(() => csi.RegisterForDevice(5, 1, 1, false));
            csi.Dispose();
            csi = Client(out List<string> seen);
            // Ranges 1-2 and 4-4, minus 2-2, leave slots 1 and 4; polling 1 to 4 therefore yields
            // replies only for those two, with empty text.
            csi.RegisterForDevice(5, 1, 2, false);
            csi.RegisterForDevice(5, 4, 4, true);
            csi.UnregisterForDevice(5, 2, 2);
            csi.InfoPoll(5, 1, 4);
            Assert.Equal("IR 5 1 0 ''|info 5 1 |IR 5 4 0 ''|info 5 4 ", Take(seen));
            csi.UnregisterForDeviceEntirely(5);
            // After unregistering the whole device, the same poll yields nothing at all.
            csi.InfoPoll(5, 1, 4);
            Assert.Empty(seen);

            csi.RegisterForDriverID(12);
            BRAVERELCsi other = Connected("CSI_OTHER");
            // A second client cannot take an ID that is already held; the exception text is part
            // of what is checked.
            Assert.Equal("ID already registered", Assert.Throws<BraverelCommunicationException>(() => other.RegisterForDriverID(12)).Message);
            Assert.Equal("Invalid ID supplied", Assert.Throws<BraverelCommunicationException>(() => other.RegisterForDriverID(1000)).Message);
            _host.DriverMode = false;
            Assert.Equal("CSI not in driver mode", Assert.Throws<BraverelCommunicationException>(() => other.RegisterForDriverID(13)).Message);
            _host.DriverMode = true;
            other.RegisterForDriverID(13);
            // Releasing ID 12 lets the same client take it again.
            csi.UnregisterForDriverID(12);
            csi.RegisterForDriverID(12);

            csi.RegisterForPacketErrors();
            _host.SendPacketSerialError(3, 5);
            // Only the error sent while registered arrives: device 5 is reported, device 6 is not.
            csi.UnRegisterForPacketErrors();
            _host.SendPacketSerialError(3, 6);
            Assert.Equal("packet 3 5", Take(seen));
            csi.UnregisterAsClient();
            // After UnregisterAsClient, TxRx status is no longer delivered and info calls throw
            // again.
            _host.SendTxRxStatus(5, 3, 2);
            Assert.Empty(seen);
            Assert.Throws<InvalidOperationException>(() => csi.InfoPoll(5, 1, 1));
        }

        [Fact]
        public void InfoCommandsReachTheInfoDriverAndItsRevertivesComeBack()
        {
            BRAVERELCsi csi = Client(out List<string> seen);
            BRAVERELInfoDriver driver = Keep(pBRAVERELFactory.IDFactory("INFO_DRIVER_005", 5));
            var requests = new List<string>();
            driver.SlotMessageReceived += (s_, e_) =>
            {
                requests.Add(e_.Slot + "=" + e_.Message);
                driver.SendRevertive(e_.Slot, e_.Message.ToUpperInvariant());
            };
            driver.Connect(false);
            csi.InfoWrite(5, 3, "hello");
            Assert.Equal(new[] { "3=hello" }, requests);
            Assert.Equal("IR 5 3 0 'HELLO'|info 5 3 HELLO", Take(seen));
            csi.InfoPoll(5, 3, 4);
            csi.InfoQuery(5, 3, 3);
            // Poll over 3 to 4 gives the stored slot 3 and an empty slot 4; query 3 to 3 gives
            // slot 3 again.
            Assert.Equal("IR 5 3 0 'HELLO'|info 5 3 HELLO|IR 5 4 0 ''|info 5 4 |IR 5 3 0 'HELLO'|info 5 3 HELLO", Take(seen));
            csi.InfoLock(5, 3, 3, true);
            Assert.True(_host.IsLocked('I', 5, 3));
            // While slot 3 is locked the write does not reach the driver, which is why the request
            // list still has one entry.
            csi.InfoWrite(5, 3, "ignored");
            csi.InfoLock(5, 3, 3, false);
            Assert.False(_host.IsLocked('I', 5, 3));
            Assert.Single(requests);
        }

        [Fact]
        public void RouterCommandsReachTheRouterDriverAndItsRevertivesComeBack()
        {
            BRAVERELCsi csi = Client(out List<string> seen);
            var requests = new List<string>();
            var changes = new List<string>();
            Router(7, requests, changes);
            // Source 2 is given a name in database 0, so the route revertive below carries "CAM2"
            // as the source name.
            _host.SetDatabase(7, 0, 2, "CAM2");
            csi.RouterCrosspoint(7, 2, 4);
            Assert.Equal(new[] { "2>4" }, requests);
            Assert.Equal("RR 7 4 2 'CAM2'|route 7 4 2 CAM2", Take(seen));
            csi.RouterPoll(7, 4, 4);
            csi.RouterQuery(7, 5, 5);
            // Destination 5 was never routed, so its reply has source 0 and an empty name.
            Assert.Equal("RR 7 4 2 'CAM2'|route 7 4 2 CAM2|RR 7 5 0 ''|route 7 5 0 ", Take(seen));
            csi.RouterLock(7, 4, 4, true);
            Assert.True(_host.IsLocked('R', 7, 4));
            // Destination 4 is locked, so this crosspoint never reaches the router and the request
            // list keeps one entry.
            csi.RouterCrosspoint(7, 3, 4, "mask");
            Assert.Single(requests);
            // Passing true raises a database change at both ends: "db" on the client and
            // DatabaseChanged on the router.
            csi.RouterModify(7, 0, 3, "CAM3", true);
            Assert.Equal("CAM3", _host.GetDatabase(7, 0, 3));
            Assert.Equal("db 7 0 3", Take(seen));
            Assert.Equal(new[] { "7 0 3 CAM3" }, changes);
        }

        [Fact]
        public void GpiCommandsAreAnsweredWithGpiRevertives()
        {
            BRAVERELCsi csi = Client(out List<string> seen);
            csi.GpiSet(9, 2, true);
            Assert.True(_host.GetGpi(9, 2));
            Assert.Equal("GR 9 2 0 '1'|gpi 9 2 True", Take(seen));
            csi.GpiPoll(9, 2, 3);
            csi.GpiQuery(9, 3, 3);
            Assert.Equal("GR 9 2 0 '1'|gpi 9 2 True|GR 9 3 0 '0'|gpi 9 3 False|GR 9 3 0 '0'|gpi 9 3 False", Take(seen));
            csi.GpiLock(9, 2, 2, true);
            // GPI 2 is locked, so clearing it is ignored: the host still reports it set and no
            // revertive arrives.
            csi.GpiSet(9, 2, false);
            Assert.True(_host.GetGpi(9, 2));
            Assert.Empty(seen);
        }

        [Fact]
        public void SendsVerbatimAndNetworkMessagesAndReportsTxRxStatus()
        {
            BRAVERELCsi csi = Client(out List<string> seen);
            csi.VerbatimMessage("XX anything");
            var messages = new BraverelNetworkMessage[]
            {
                new InfoWriteMessage(5, "hello", 12, 7), new InfoPollMessage(5, 1, 2, 7), new InfoQueryMessage(5, 1, 2, 7),
                new InfoLockMessage(5, 1, 2, false, 7), new RouterCrosspointMessage(1, 3, 8, "mask", 7),
                new RouterPollMessage(1, 3, 8, 7), new RouterQueryMessage(1, 3, 8, 7), new RouterLockMessage(1, 3, 8, false, 7),
                new GpiSetMessage(2, 7, true, 7), new GPIPollMessage(2, 1, 4, 7), new GPIQueryMessage(2, 1, 4, 7),
                new GPILockMessage(2, 1, 4, false, 7),
            };
            Assert.All(messages, m_ => Assert.True(csi.SendClientNetworkMessage(m_)));
            // A null message returns false and sends nothing, as the command list below holds only
            // the verbatim text and the twelve messages.
            Assert.False(csi.SendClientNetworkMessage(null));
            // The verbatim message is expected as the first command. Each network message then
            // gets a code chosen by its driver type, and its device number ORed into 0x8000; for
            // example InfoWriteMessage on device 5 gives 0x8005.
            var expected = new[] { (2159, 0x8000, "XX anything") }.Concat(messages.Select(m_ =>
                (m_.HostDriverType == HostDriverType.Id ? 2144 : m_.HostDriverType == HostDriverType.Grd ? 2124 : 2134, 0x8000 | (int)m_.DeviceNumber, m_.NetworkMessage)));
            Assert.Equal(expected, _host.Commands);
            Assert.Equal("IW 5 'hello' 12 7", messages[0].NetworkMessage);
            Assert.Equal("hello", _host.GetSlot(5, 12));
            Assert.True(_host.GetGpi(2, 7));
            seen.Clear();
            _host.SendTxRxStatus(5, 3, 2);
            _host.SendTxRxStatus(6, 4, 1);
            // Host status 2 maps to TxRx and 1 to RxOnly.
            Assert.Equal("txrx 5 3 TxRx|txrx 6 4 RxOnly", Take(seen));
        }

        [Fact]
        public void LooksUpDatabaseEntriesDevicePropertiesAndTheCache()
        {
            BRAVERELCsi csi = Connected();
            _host.SetDatabase(5, 0, 3, "CAM3");
            _host.SetDatabase(5, 1, 8, "MON8");
            _host.SetSlot(5, 1, "x");
            Assert.Equal("CAM3", csi.GetDBName(5, 0, 3));
            Assert.Equal("MON8", csi.GetDBName(5, 1, 8));
            // A missing entry gives an empty string, not null.
            Assert.Equal(string.Empty, csi.GetDBName(5, 0, 4));
            Assert.Equal(8, csi.GetDBIndex(5, 1, "MON8"));
            // MON8 exists only in database 1, so looking it up in database 0 gives index 0.
            Assert.Equal(0, csi.GetDBIndex(5, 0, "MON8"));
            CsiDeviceStatus status = csi.GetDeviceStatus(5);
            Assert.Equal("5 2 3 4096 4096 0,1", status.PropertyString);
            // These are the parsed fields of the property string above.
            Assert.Equal((5u, CsiIniFileVersion.Version2, CsiIniFileType.Info, 4096u), (status.DeviceID, status.Version, status.Type, status.DatabaseSize1));
            Assert.True(status.DatabaseDefined0 && status.DatabaseDefined1 && !status.DatabaseDefined2);
            csi.CacheControl(CsiCache.On);
            Assert.Equal(1, _host.CacheMode);
            Assert.Equal(CsiCache.On, csi.CacheQuery());
            csi.CacheFlush();
            Assert.Equal(1, _host.CacheFlushes);
        }

        [Fact]
        public void ClosesDisconnectsAndDisposes()
        {
            BRAVERELCsi csi = Client(out List<string> seen);
            // A CSI is not a driver, so interface mode calls throw this driver-type exception.
            Assert.Throws<BraverelWrongDriverTypeException>(() => csi.GetIfMode());
            Assert.Throws<BraverelWrongDriverTypeException>(() => csi.ChangeIfMode(HostDriverIFMode.TxRx));
            int closing = 0;
            csi.HostClosing += (s_, e_) => closing++;
            // A closing message from the host raises HostClosing once and leaves the client
            // disconnected, so commands throw until Connect is called again.
            _host.SendClosing();
            Assert.Equal(1, closing);
            Assert.Equal(HostDriverConnectState.Disconnected, csi.HostConnectState);
            Assert.False(_host.IsConnected(csi.WindowHandle));
            Assert.Throws<InvalidOperationException>(() => csi.GpiSet(9, 1, true));
            csi.Connect(false);
            Assert.True(_host.IsConnected(csi.WindowHandle));
            csi.Disconnect();
            Assert.Equal(HostDriverConnectState.Disconnected, csi.HostConnectState);
            Assert.False(_host.IsConnected(csi.WindowHandle));
            Stopwatch time = Stopwatch.StartNew();
            csi.Dispose();
            // Dispose must return in under half a second and clear the local handle.
            Assert.InRange(time.ElapsedMilliseconds, 0, 499);
            Assert.Equal(0, csi.LocalHandle);
        }

        [Fact]
        public void RouterModifyTakesTheHostsDatabaseCount()
        {
            // The host reports 12 databases, so numbers 0 to 11 are accepted and 12 is rejected.
            _host.MaxDatabases = 12;
            BRAVERELCsi csi = Client(out List<string> seen);
            csi.RouterModify(7, 11, 1, "high", false);
            Assert.Equal("high", _host.GetDatabase(7, 11, 1));
            Assert.Throws<ArgumentOutOfRangeException>(() => csi.RouterModify(7, 12, 1, "over", false));
        }

        [Fact]
        public void ARouterModifyMessageGoesToTheRouterDriverThenToTheCsi()
        {
            BRAVERELCsi csi = Client(out List<string> seen);
            var changes = new List<string>();
            Router(1, new List<string>(), changes);
            var message = new RouterModifyMessage(1, 0, 4, "name", true, 7);
            Assert.True(csi.SendClientNetworkMessage(message));
            // A modify message goes to the router driver on device 1 first, then the same text is
            // sent again under the verbatim code.
            Assert.Equal(new[] { (2124, 0x8001, "RM 1 0 4 'name' 1 7"), (2159, 0x8000, "RM 1 0 4 'name' 1 7") }, _host.Commands);
            Assert.Equal("db 1 0 4", Take(seen));
            Assert.Equal(new[] { "1 0 4 name" }, changes);
        }
    }
}
