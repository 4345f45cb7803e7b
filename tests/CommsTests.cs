/*
 * Tests the comms layer with xUnit: CCDLogServer loading of capture and connection logs, hourly
 * batches, timed replay, merging connection records, XML persistence, link settings and protocol
 * descriptions. Each test writes its input text into a temp folder that the constructor creates
 * and Dispose deletes. The Load and Replay helpers turn the server's asynchronous events into
 * blocking calls. Load opens the server, waits for OnInitialised and then polls until Status is
 * Stopped. Replay schedules the next message from inside each OnReplay. Tests call Load before
 * they read Items or start a replay.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Text;
using System.Threading;
using Braverel.Comms;
using Braverel.Protocol;
using Braverel.XML;
using Xunit;

namespace Braverel.Tests
{
    public class CommsTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new class instance for each test, and the GUID in "N" form gives each
        /// instance its own folder, so tests running in parallel never share files.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "CommsTests" + Guid.NewGuid().ToString("N"));

        /// <summary>
        /// Three records: TX at 01.250, RX at 01.500 with a two-line body, and TX at 05.000. A
        /// header line starts each record, and the body runs to the next header, so the expected
        /// duration is 05.000 - 01.250 = 3.75 s.
        /// </summary>
        private const string Capture = "TX - 11 April 2013 10:00:01.250\nhello\nRX - 11 April 2013 10:00:01.500\nworld\nagain\n"
            + "TX - 11 April 2013 10:00:05.000\nbye\n";
        /// <summary>
        /// Two event lines in different date styles, with a line between them that the tests expect
        /// to be skipped, which leaves two connection items.
        /// </summary>
        private const string Connections = "11/04/2013 10:00:03 event disconnect: lost\nnoise line here\n"
            + "11 April 2013 10:00:04.500 event connect: established with 127.0.0.1:10011\n";

        public CommsTests()
        {
            Directory.CreateDirectory(_dir);
        }

        public void Dispose()
        {
            // The recursive delete also removes anything a server saved next to its inputs.
            Directory.Delete(_dir, true);
        }

        private string Write(string name_, string text_)
        {
            string path_ = Path.Combine(_dir, name_);
            File.WriteAllText(path_, text_);
            return path_;
        }

        private static string Text(byte[] bytes_)
        {
            return Encoding.ASCII.GetString(bytes_);
        }

        /// <summary>Opens the server and waits until loading has finished; returns the first OnInitialised.</summary>
        private static InitialisedEventArgs Load(CCDLogServer server_)
        {
            InitialisedEventArgs args_ = null;
            ManualResetEvent done_ = new ManualResetEvent(false);
            // done_ is set on every raise, but args_ keeps only the first event's arguments, so a
            // later raise cannot replace what the test checks.
            server_.OnInitialised += (s, e) => { if (null == args_) { args_ = e; } done_.Set(); };
            server_.OpenLogServer();
            // The 5 s limit makes a server that never signals fail the test instead of hanging it.
            Assert.True(done_.WaitOne(5000));
            // Status may still be changing after the signal, so this polls up to 500 × 10 ms = 5 s
            // for Stopped before the caller touches the data.
            for (int i = 0; i < 500 && ReplayStatus.Stopped != server_.Status; i++)
            { Thread.Sleep(10); }
            Assert.Equal(ReplayStatus.Stopped, server_.Status);
            return args_;
        }

        /// <summary>Replays as a caller would: the next item is scheduled from each OnReplay.</summary>
        private static List<Tuple<ReplayEventArgs, long>> Replay(CCDLogServer server_, int count_)
        {
            List<Tuple<ReplayEventArgs, long>> got_ = new List<Tuple<ReplayEventArgs, long>>();
            ManualResetEvent done_ = new ManualResetEvent(false);
            Stopwatch watch_ = Stopwatch.StartNew();
            Action next_ = () =>
            {
                ReplayResult result_;
                // A SuccessIgnore result produces no OnReplay, so the loop schedules again at
                // once. SuccessEof releases the wait, which covers logs with fewer than count_
                // deliverable items.
                while (ReplayResult.SuccessIgnore == (result_ = server_.ScheduleNextMessage())) { }
                if (ReplayResult.SuccessEof == result_) { done_.Set(); }
            };
            ReplayEventHandler handler_ = (s, e) =>
            {
                // The elapsed milliseconds are stored next to each item so tests can check the
                // spacing between deliveries.
                got_.Add(Tuple.Create(e, watch_.ElapsedMilliseconds));
                // Each delivery schedules the next one, so the replay runs as a chain driven by
                // its own events until count_ is reached.
                if (got_.Count == count_) { done_.Set(); } else { next_(); }
            };
            server_.OnReplay += handler_;
            next_();
            Assert.True(done_.WaitOne(5000));
            // The handler is detached so a later Replay on the same server does not also add to
            // this list.
            server_.OnReplay -= handler_;
            return got_;
        }

        [Fact]
        public void LoadsCaptureAndConnectionLogs()
        {
            string capture_ = Write("capture.log", Capture);
            CCDLogServer server_ = new CCDLogServer(capture_, Write("braverel.log", Connections));
            int percentage_ = -1;
            server_.OnInitialising += (s, e) => percentage_ = e.Percentage;
            InitialisedEventArgs args_ = Load(server_);

            Assert.Equal(100, percentage_);
            // Three capture records and two connection items: the noise line adds neither.
            Assert.Equal(3, args_.Count);
            Assert.Equal(2, args_.ConnectionDataItems.Count);
            Assert.Equal(string.Empty, args_.ErrorMessage);
            Assert.Equal(3, server_.Count);
            Assert.Equal(2, server_.TXCount);
            Assert.Equal(1, server_.RXCount);
            // Size is the capture file's length in bytes, compared as an int.
            Assert.Equal((int)new FileInfo(capture_).Length, server_.Size);
            Assert.Equal(TimeSpan.FromMilliseconds(3750), server_.Duration);
            // The body keeps its line endings and both of its lines.
            Assert.Equal("world\nagain\n", Text(server_.Items[1].Message));
            Assert.Equal("bye\n", Text(server_.Items[2].Message));
            Assert.Equal(new DateTime(2013, 4, 11, 10, 0, 1, 500), server_.Items[1].TimeStamp);
            ConnectionDataItem disconnect_ = server_.ConnectionItems[0];
            Assert.Equal(ConnectionStatus.Disconnected, disconnect_.Status);
            // "11/04/2013" is read day first, as 11 April, and the line's own text after the date
            // becomes the Message.
            Assert.Equal(new DateTime(2013, 4, 11, 10, 0, 3), disconnect_.TimeStamp);
            Assert.Equal("event disconnect: lost", disconnect_.Message);
            Assert.Equal(ConnectionStatus.Connected, server_.ConnectionItems[1].Status);
            Assert.Equal(new DateTime(2013, 4, 11, 10, 0, 4, 500), server_.ConnectionItems[1].TimeStamp);
        }

        [Fact]
        public void LastItemGetsItsUnterminatedTailOnce()
        {
            // The body "ab\ncd" has no final newline, and it must still become the last item's
            // message, taken once.
            CCDLogServer server_ = new CCDLogServer(Write("capture.log", "RX - 11 April 2013 10:00:01.250\nab\ncd"));
            Load(server_);
            Assert.Equal("ab\ncd", Text(server_.Items[0].Message));
        }

        [Fact]
        public void ReadsHeadersOfCrLfLines()
        {
            // The second header has no milliseconds, and both headers end in CRLF.
            CCDLogServer server_ = new CCDLogServer(Write("capture.log", "TX - 11 April 2013 10:00:01.250\r\nhello\r\n"
                + "RX - 11 April 2013 10:00:02\r\nworld\r\n"));
            Load(server_);
            Assert.Equal(2, server_.Count);
            Assert.Equal(new DateTime(2013, 4, 11, 10, 0, 1, 250), server_.Items[0].TimeStamp);
            Assert.Equal(new DateTime(2013, 4, 11, 10, 0, 2), server_.Items[1].TimeStamp);
            // The body keeps its CRLF.
            Assert.Equal("world\r\n", Text(server_.Items[1].Message));
        }

        [Fact]
        public void ReadsConnectionLinesWithShortMonthsAndYearsAndYearFirstDates()
        {
            // Short month with a two-digit year, year-first with slashes, and short month with a
            // four-digit year all give the same date.
            CCDLogServer server_ = new CCDLogServer(Write("capture.log", Capture), Write("braverel.log",
                "11 Apr 13 10:00:03 event disconnect: lost\n2013/04/11 10:00:04.500 event connect: back\n"
                + "11 Apr 2013 10:00:06 event disconnect: lost\n"));
            Load(server_);
            Assert.Equal(new[] { new DateTime(2013, 4, 11, 10, 0, 3), new DateTime(2013, 4, 11, 10, 0, 4, 500),
                new DateTime(2013, 4, 11, 10, 0, 6) }, server_.ConnectionItems.Select(c => c.TimeStamp));
        }

        [Fact]
        public void CaptureOverADaySendsEveryHourlyBatchAndAFinalOne()
        {
            // Four records: two on 11 April, then 10:30 and 10:40 on 12 April.
            CCDLogServer server_ = new CCDLogServer(Write("capture.log", "TX - 11 April 2013 10:00:00.000\na\n"
                + "TX - 11 April 2013 11:00:01.000\nb\nTX - 12 April 2013 10:30:00.000\nc\nTX - 12 April 2013 10:40:00.000\nd\n"));
            List<string> batches_ = new List<string>();
            // Each batch is written as its item times followed by its MoreToFollow flag, so
            // "10:30True" is one item with more to come.
            server_.OnHourlyUpdate += (s, e) => batches_.Add(string.Join(",", e.Items.Items.Select(i => i.TimeStamp.ToString("HH:mm"))) + e.MoreToFollow);
            // The test expects Load to report the two items of the first day, and the next day's
            // items to arrive one per batch, with MoreToFollow false on the last.
            Assert.Equal(2, Load(server_).Count);
            Assert.Equal(new[] { "10:30True", "10:40False" }, batches_);
        }

        [Fact]
        public void LongCaptureLogStillReadsConnectionLogs()
        {
            string first_ = Write("first.log", "TX - 11 April 2013 10:00:00.000\na\n");
            // first.log is made an hour older and is passed second in the list. The test expects
            // its item first, so items follow file write time rather than list order.
            File.SetLastWriteTime(first_, DateTime.Now.AddHours(-1));
            CCDLogServer server_ = new CCDLogServer(new List<string> { Write("second.log", "RX - 11 April 2013 11:00:01.000\nb\n"
                + "TX - 11 April 2013 12:00:02.000\nc\n"), first_ }, Write("braverel.log", Connections));
            int hourly_ = 0;
            server_.OnHourlyUpdate += (s, e) => hourly_ += e.Items.Items.Count;
            InitialisedEventArgs args_ = Load(server_);
            // The initial report has two items with MoreToFollow set, and the third arrives
            // through OnHourlyUpdate. The connection log is still read.
            Assert.Equal(2, args_.Count);
            Assert.True(args_.MoreToFollow);
            Assert.Equal(1, hourly_);
            Assert.Equal("a\n", Text(server_.Items[0].Message));
            Assert.Equal(3, server_.Count);
            Assert.Equal(2, server_.ConnectionItems.Count);
        }

        [Fact]
        public void MissingLogIsReportedNotThrown()
        {
            // The capture is valid, but the connection log path does not exist.
            CCDLogServer server_ = new CCDLogServer(Write("capture.log", Capture), Path.Combine(_dir, "missing.log"));
            InitialisedEventArgs args_ = Load(server_);
            Assert.Contains("missing.log", args_.ErrorMessage);
            // A missing connection log is reported in ErrorMessage, and Count is then 0 even
            // though the capture could be read.
            Assert.Equal(0, args_.Count);
            Assert.Empty(server_.ConnectionItems);
        }

        [Fact]
        public void ClosedLogServerLoadsAndSignalsAgain()
        {
            CCDLogServer server_ = new CCDLogServer(Write("capture.log", Capture), Write("braverel.log", Connections));
            Load(server_);
            // After CloseLogServer, the same object can be opened again and reloads both logs.
            server_.CloseLogServer();
            InitialisedEventArgs args_ = Load(server_);
            Assert.Equal(3, args_.Count);
            Assert.Equal(2, server_.ConnectionItems.Count);
        }

        [Fact]
        public void LoadingSetsItsStatusBeforeTheWorkerRuns()
        {
            string capture_ = Write("capture.log", "TX - 11 April 2013 10:00:01.250\na\n");
            // Loading is repeated 200 times so an ordering that depends on timing gets many
            // chances to show up.
            for (int i = 0; i < 200; i++)
            {
                CCDLogServer server_ = new CCDLogServer(capture_);
                Assert.Equal(1, Load(server_).Count);
            }
        }

        [Fact]
        public void ReplaysTheRoleItemsAtTheirSpacingAndAgainAfterTheEnd()
        {
            // TX at 0, then RX at .050 and .250. In the Server role only the RX items are
            // delivered, 200 ms apart.
            CCDLogServer server_ = new CCDLogServer(Write("capture.log", "TX - 11 April 2013 10:00:00.000\nx\n"
                + "RX - 11 April 2013 10:00:00.050\na\nRX - 11 April 2013 10:00:00.250\nb\n"));
            Load(server_);
            // The test expects CallbackNotDefined before a role is set and before any OnReplay
            // handler is attached.
            Assert.Equal(ReplayResult.CallbackNotDefined, server_.ScheduleNextMessage());
            server_.ProcessRole = ProcessRole.Server;
            // Two runs check that a replay which reached its end can be started again from the
            // beginning.
            for (int run_ = 0; run_ < 2; run_++)
            {
                // Three items are asked for but only two RX items exist, so the wait ends through
                // SuccessEof.
                List<Tuple<ReplayEventArgs, long>> got_ = Replay(server_, 3);
                Assert.Equal(new[] { "a\n", "b\n" }, got_.Select(g => Text(g.Item1.Message)));
                Assert.True(got_.All(g => LogServerItemType.Rx == g.Item1.DispatchType));
                // The check uses 180 instead of 200 to leave room for timer slack.
                Assert.True(got_[1].Item2 - got_[0].Item2 >= 180);
                Assert.True(got_[1].Item1.IsFinalMessage);
                Assert.Equal(ReplayStatus.Stopped, server_.Status);
                Assert.Equal("Unknown", server_.Eta);
            }
        }

        [Fact]
        public void StoppedReplayRestartsFromItsFirstItemAndEtaIsStartPlusDuration()
        {
            // In the Client role the TX items are delivered: x at 0, a at .050 and b at 30.000.
            CCDLogServer server_ = new CCDLogServer(Write("capture.log", "TX - 11 April 2013 10:00:00.000\nx\n"
                + "TX - 11 April 2013 10:00:00.050\na\nTX - 11 April 2013 10:00:30.000\nb\n"));
            Load(server_);
            server_.ProcessRole = ProcessRole.Client;
            DateTime start_ = DateTime.Now;
            Assert.Equal("a\n", Text(Replay(server_, 2)[1].Item1.Message));
            // b is about 29.95 s after a, so after two deliveries the replay is still Playing.
            Assert.Equal(ReplayStatus.Playing, server_.Status);
            Thread.Sleep(1200);
            // Eta is text that parses as a DateTime. It is expected near the replay start plus the
            // 30 s span, with a little allowance each side.
            DateTime eta_ = DateTime.Parse(server_.Eta);
            Assert.InRange(eta_, start_.AddSeconds(29), start_.AddSeconds(30.1));
            // Stop returns true while playing. The next replay then starts again at x, not at b.
            Assert.True(server_.Stop());
            Assert.Equal(ReplayStatus.Stopped, server_.Status);
            Assert.Equal("x\n", Text(Replay(server_, 1)[0].Item1.Message));
            // The second replay leaves b scheduled, and this Stop ends it.
            server_.Stop();
        }

        [Fact]
        public void InsertsConnectionRecordsAmongTheItemsByTime()
        {
            CCDLogServer server_ = new CCDLogServer(Write("capture.log", Capture), Write("braverel.log", Connections));
            Load(server_);
            Assert.True(server_.InsertConnectionData(server_.ConnectionItems));
            // The disconnect at 10:00:03 and the connect at 10:00:04.500 both fall between the RX
            // at 01.500 and the TX at 05.000.
            Assert.Equal("Tx Rx Dc Cn Tx", string.Join(" ", server_.Items.Select(i => i.ItemType)));
            Assert.Equal(new DateTime(2013, 4, 11, 10, 0, 3), server_.Items[2].TimeStamp);
            Assert.Equal(server_.Items[4].TimeStamp, server_.Items[3].TimeStamp);
        }

        [Fact]
        public void SavesAndOpensLogServersAsXml()
        {
            CCDLogServer server_ = new CCDLogServer(Write("capture.log", Capture), Write("braverel.log", Connections));
            Load(server_);
            string file_ = Path.Combine(_dir, "server.xml");
            Assert.True(server_.Save(file_));
            // PersistedXML.Open needs the target type, and the result is cast back from it.
            CCDLogServer back_ = (CCDLogServer)PersistedXML.Open(file_, typeof(CCDLogServer));
            Assert.Equal(3, back_.Count);
            Assert.Equal("world\nagain\n", Text(back_.Items[1].Message));
            Assert.Equal(server_.Items[2].TimeStamp, back_.Items[2].TimeStamp);
            Assert.Equal(ConnectionStatus.Connected, back_.ConnectionItems[1].Status);

            CCDLogServerItemCollection collection_ = new CCDLogServerItemCollection();
            // Repeating the three items 100 times gives a 300-item collection, which makes a
            // larger buffer.
            collection_.Items = Enumerable.Repeat(server_.Items, 100).SelectMany(i => i).ToList();
            bool newInstance_;
            byte[] buffer_ = collection_.SaveToBuffer();
            // The buffer ends at the root element's closing '>', with no bytes after it.
            Assert.Equal((byte)'>', buffer_.Last());
            CCDLogServerItemCollection fromBuffer_ = (CCDLogServerItemCollection)PersistedXML.Open(
                buffer_, typeof(CCDLogServerItemCollection), out newInstance_);
            // newInstance_ is false when the buffer was parsed.
            Assert.False(newInstance_);
            Assert.Equal(LogServerItemType.Rx, fromBuffer_.Items[1].ItemType);
            Assert.Equal("bye\n", Text(fromBuffer_.Items[2].Message));

            string information_;
            // A null buffer gives an empty new collection and the text "Null memory stream" as
            // information.
            Assert.Empty(((CCDLogServerItemCollection)PersistedXML.Open((byte[])null, typeof(CCDLogServerItemCollection), out information_, out newInstance_)).Items);
            Assert.True(newInstance_);
            Assert.Equal("Null memory stream", information_);
        }

        [Fact]
        public void LinkSettingsParseCompareAndPersist()
        {
            // The "host:port" text is split into Host and Port.
            CommsTCPSettings tcp_ = new CommsTCPSettings("127.0.0.1:5000");
            Assert.Equal(5000, tcp_.Port);
            Assert.Equal("127.0.0.1", tcp_.Host);
            Assert.True(tcp_.IsValid && tcp_.HostIsLocalMachine);
            Assert.Equal("127.0.0.1:5000", tcp_.ToString());
            // A host with no port is not valid.
            Assert.False(new CommsTCPSettings("localhost").IsValid);
            // Assert.Throws matches the exact type, so a name that does not resolve must throw a
            // plain Exception.
            Assert.Throws<Exception>(() => new CommsTCPSettings("no such host!"));

            CommsUDPSettings udp_ = new CommsUDPSettings("localhost", 6000);
            Assert.True(udp_.IsValid && udp_.HostIsLocalMachine);
            Assert.Equal("localhost:6000", udp_.ToString());
            // Settings that differ only by port are not equal.
            Assert.NotEqual<object>(udp_, new CommsUDPSettings("localhost", 6001));

            string file_ = Path.Combine(_dir, "tcp.xml");
            tcp_.Name = "link";
            Assert.True(tcp_.Save(file_));
            CommsTCPSettings back_ = (CommsTCPSettings)PersistedXML.Open(file_, typeof(CommsTCPSettings));
            // By default, equality ignores Name. Once IncludeName is set on one side, the names
            // must match as well.
            Assert.Equal<object>(tcp_, back_);
            back_.Name = "other";
            Assert.Equal<object>(tcp_, back_);
            tcp_.CompareCriteria = CommsSettingsCompareCriteria.IncludeName;
            Assert.NotEqual<object>(tcp_, back_);

            CommsSerialSettings serial_ = new CommsSerialSettings();
            serial_.Baudrate = 19200;
            serial_.DataBits = DataBit.Seven;
            Assert.True(serial_.Save(file_));
            Assert.Equal<object>(serial_, PersistedXML.Open(file_, typeof(CommsSerialSettings)));
            // SystemSerialPorts must match SerialPort.GetPortNames. Take(1) checks at most one
            // real port, and no port at all on a machine without any.
            Assert.Equal(SerialPort.GetPortNames(), CommsSerialSettings.SystemSerialPorts.ToArray());
            foreach (string port_ in CommsSerialSettings.SystemSerialPorts.Take(1))
            { Assert.True(new CommsSerialSettings(port_).IsValid); }
            Assert.Throws<Exception>(() => new CommsSerialSettings("nosuchport"));
        }

        [Fact]
        public void UnresolvedHostLeavesTheSettingsInvalid()
        {
            // The TCP constructor throws on a name that does not resolve, while setting Host on
            // UDP settings only leaves them invalid.
            Assert.Throws<Exception>(() => new CommsTCPSettings("nosuchhost.invalid"));
            CommsUDPSettings udp_ = new CommsUDPSettings("localhost", 6000);
            udp_.Host = "nosuchhost.invalid";
            Assert.False(udp_.IsValid);
        }

        /// <summary>
        /// The subclass sets the base class's protected name and version fields, plus Mode, so
        /// ToString can be checked.
        /// </summary>
        private class Protocol : GenericRXProtocol
        {
            public Protocol(TransmissionMode mode_)
            {
                _displayName = "Capture";
                _version = "1.2";
                Mode = mode_;
            }
        }

        private class TxProtocol : GenericProtocol
        {
            public TxProtocol()
            {
                _displayName = "Sender";
            }
        }

        [Fact]
        public void ProtocolDescribesNameVersionAndMode()
        {
            Assert.Equal("Sender - [One way TX only]", new TxProtocol().ToString());
            // GenericProtocol with no mode reads as TX only, and the RX protocol given Tx still
            // describes itself as RX only.
            Assert.Equal("Capture (1.2) - [One way RX only]", new Protocol(TransmissionMode.Tx).ToString());
        }

        [Fact]
        public void RxProtocolKeepsItsRxAndTxRxModes()
        {
            Assert.Equal("Capture (1.2) - [One way RX only]", new Protocol(TransmissionMode.Rx).ToString());
            Assert.Equal("Capture (1.2) - [Two way TX/RX]", new Protocol(TransmissionMode.TxRx).ToString());
        }
    }
}
