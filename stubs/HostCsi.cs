// Stand-in for the host system's CSI: client registrations, text commands joined to the driver hosts, look-ups (../shared/protocol.md).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;

namespace Stubs
{
    public sealed partial class HostStandIn
    {
        private static readonly Regex _infoWrite = new Regex(@"^IW (\d+) '(.*)' (\d+) \d+$");
        private static readonly Regex _crosspoint = new Regex(@"^RC (\d+) (\d+) (\d+) '.*' \d+$");
        private static readonly Regex _gpiSet = new Regex(@"^GS (\d+) (\d+) ([01]) \d+$");
        private static readonly Regex _modify = new Regex(@"^RM (\d+) (\d+) (\d+) '(.*)' [01] \d+$");
        private static readonly Regex _range = new Regex(@"^([IRG])([PQL]) (\d+) (\d+) (\d+) (?:([01]) )?\d+$");
        // Driver IDs registered with 2193, and the connection that holds each.
        private readonly Dictionary<int, int> _driverIds = new Dictionary<int, int>();

        private int CsiMessage(Connection c_, int msg_, int wParam_, int lParam_)
        {
            switch (msg_)
            {
                case 2:
                    Drop(x_ => x_ == c_);
                    return 1;
                case 2054:
                    c_.Registered = lParam_ == 4;
                    return 1;
                case 2275:
                    lock (_lock)
                    {
                        c_.Devices?.Remove(lParam_);
                    }
                    return 1;
                case 2193:
                    int id = lParam_ & 0x7FFF;
                    lock (_lock)
                    {
                        if (id < 1 || id > 999)
                        {
                            return 1;
                        }
                        if (_driverIds.ContainsKey(id))
                        {
                            return 2;
                        }
                        if (!DriverMode)
                        {
                            return 3;
                        }
                        _driverIds[id] = c_.Handle;
                        return 0;
                    }
                case 2185:
                    lock (_lock)
                    {
                        if (_driverIds.TryGetValue(lParam_, out int holder) && holder == c_.Handle)
                        {
                            _driverIds.Remove(lParam_);
                        }
                    }
                    return 1;
                case 49222:
                case 49223:
                    c_.PacketErrors = msg_ == 49222;
                    return 1;
                case 2036:
                    CacheMode = wParam_;
                    return 1;
                case 2038:
                    CacheFlushes++;
                    return 1;
                case 2040:
                    return CacheMode;
            }
            return 0;
        }

        private int CsiTx(Connection c_, int msg_, int wParam_, IntPtr buffer_, int length_)
        {
            switch (msg_)
            {
                case 2274:
                case 2276:
                    int device = Marshal.ReadInt16(buffer_, 0) & 0xFFFF;
                    int first = Marshal.ReadInt16(buffer_, 2) & 0xFFFF, last = Marshal.ReadInt16(buffer_, 4) & 0xFFFF;
                    lock (_lock)
                    {
                        HashSet<int> indexes;
                        if (msg_ == 2274)
                        {
                            c_.Devices = c_.Devices ?? new Dictionary<int, HashSet<int>>();
                            // Without bit 0x8000 the range replaces the device's registration.
                            if ((device & 0x8000) == 0 || !c_.Devices.ContainsKey(device & 0x7FFF))
                            {
                                c_.Devices[device & 0x7FFF] = new HashSet<int>();
                            }
                            c_.Devices[device & 0x7FFF].UnionWith(Enumerable.Range(first, Math.Max(0, last - first + 1)));
                        }
                        else if (c_.Devices != null && c_.Devices.TryGetValue(device & 0x7FFF, out indexes))
                        {
                            indexes.ExceptWith(Enumerable.Range(first, Math.Max(0, last - first + 1)));
                        }
                    }
                    return 1;
                case 2124:
                case 2134:
                case 2144:
                case 2159:
                case 2160:
                    string text = Marshal.PtrToStringAnsi(buffer_);
                    lock (_lock)
                    {
                        _commands.Add((msg_, wParam_, text));
                    }
                    Command(msg_, text);
                    return 1;
                case 2164:
                    string name = GetDatabase(Marshal.ReadInt16(buffer_, 0) & 0xFFFF, Marshal.ReadInt16(buffer_, 2) & 0xFFFF, Marshal.ReadInt32(buffer_, 4));
                    WriteText(buffer_, length_, name ?? string.Empty);
                    return 1;
                case 2165:
                    string entry = Marshal.PtrToStringAnsi(buffer_);
                    int database = (wParam_ & 0x8000) != 0 ? 1 : 0;
                    lock (_lock)
                    {
                        return _database.Where(x_ => x_.Key.Item1 == (wParam_ & 0x7FFF) && x_.Key.Item2 == database && x_.Value == entry)
                            .Select(x_ => x_.Key.Item3).DefaultIfEmpty(0).Min();
                    }
                case 2041:
                    WriteText(buffer_, length_, DeviceProperties(wParam_));
                    return 1;
            }
            return 0;
        }

        /// <summary>
        /// "id version type size0 size1 databases": version 2; type 1 router, 3 info, 2 GPI, 0 other (from the
        /// drivers connected and what is stored); sizes MaxSourceNames and MaxDestNames; the databases with entries.
        /// </summary>
        private string DeviceProperties(int device_)
        {
            lock (_lock)
            {
                int type = _connections.Any(x_ => x_.Kind == Kind.Grd && x_.Device == device_) || _routes.Keys.Any(x_ => x_.Item1 == device_) ? 1
                    : _connections.Any(x_ => x_.Kind == Kind.Id && x_.Device == device_) || _slots.Keys.Any(x_ => x_.Item1 == device_) ? 3
                    : _gpis.Keys.Any(x_ => x_.Item1 == device_) ? 2 : 0;
                string databases = string.Join(",", _database.Keys.Where(x_ => x_.Item1 == device_).Select(x_ => x_.Item2).Distinct().OrderBy(x_ => x_));
                return device_ + " 2 " + type + " " + MaxSourceNames + " " + MaxDestNames + " " + databases;
            }
        }

        /// <summary>
        /// A text command from a CSI client, joined to the network. IW/RC go to the device's drivers as requests
        /// (2728/2738) or, with none connected, are stored and answered (IR/RR); GS is stored and answered (GR);
        /// IP/IQ, RP/RQ, GP/GQ answer each index; IL/RL/GL lock (1 or no flag) or unlock (0) indexes, and a locked
        /// index ignores IW/RC/GS. RM stores the entry; on 2159 it sends 2174 to the CSI clients, else the RM text
        /// as a user string to the device's drivers. Other texts are only recorded in Commands.
        /// </summary>
        private void Command(int msg_, string text_)
        {
            Match m;
            if ((m = _infoWrite.Match(text_)).Success)
            {
                int device = int.Parse(m.Groups[1].Value), slot = int.Parse(m.Groups[3].Value);
                if (!IsLocked('I', device, slot) && RequestSlot(device, slot, m.Groups[2].Value) == 0)
                {
                    PublishSlot(device, slot, m.Groups[2].Value);
                }
            }
            else if ((m = _crosspoint.Match(text_)).Success)
            {
                int device = int.Parse(m.Groups[1].Value), source = int.Parse(m.Groups[2].Value), dest = int.Parse(m.Groups[3].Value);
                if (!IsLocked('R', device, dest) && RequestRoute(device, dest, source) == 0)
                {
                    PublishRoute(device, dest, source);
                }
            }
            else if ((m = _gpiSet.Match(text_)).Success)
            {
                int device = int.Parse(m.Groups[1].Value), gpi = int.Parse(m.Groups[2].Value);
                if (!IsLocked('G', device, gpi))
                {
                    lock (_lock)
                    {
                        _gpis[(device, gpi)] = m.Groups[3].Value == "1";
                    }
                    Revertive(2234, device, gpi, GpiRevertive(device, gpi));
                }
            }
            else if ((m = _modify.Match(text_)).Success)
            {
                int device = int.Parse(m.Groups[1].Value), database = int.Parse(m.Groups[2].Value), index = int.Parse(m.Groups[3].Value);
                SetDatabase(device, database, index, m.Groups[4].Value);
                if (msg_ != 2159)
                {
                    SendUserString(device, text_);
                }
                else
                {
                    foreach (Connection c in Connections(x_ => x_.Kind == Kind.Csi && x_.Registered))
                    {
                        Deliver(c, 2174, device, (database << 16) | (index & 0xFFFF), null);
                    }
                }
            }
            else if ((m = _range.Match(text_)).Success)
            {
                char type = m.Groups[1].Value[0];
                int device = int.Parse(m.Groups[3].Value), first = int.Parse(m.Groups[4].Value), last = int.Parse(m.Groups[5].Value);
                for (int i = first; i <= last; i++)
                {
                    if (m.Groups[2].Value == "L")
                    {
                        lock (_lock)
                        {
                            if (m.Groups[6].Value == "0")
                            {
                                _locks.Remove((type, device, i));
                            }
                            else
                            {
                                _locks.Add((type, device, i));
                            }
                        }
                    }
                    else if (type == 'I')
                    {
                        Revertive(2244, device, i, "IR " + device + " " + i + " 0 '" + GetSlot(device, i) + "'");
                    }
                    else
                    {
                        Revertive(type == 'R' ? 2224 : 2234, device, i, type == 'R' ? RouteRevertive(device, i) : GpiRevertive(device, i));
                    }
                }
            }
        }

        private string GpiRevertive(int device_, int gpi_)
        {
            return "GR " + device_ + " " + gpi_ + " 0 '" + (GetGpi(device_, gpi_) ? "1" : "0") + "'";
        }

        /// <summary>
        /// A revertive goes to the registered CSI clients that have registered for that device and index, or
        /// that have never registered for any device.
        /// </summary>
        private void Revertive(int msg_, int device_, int index_, string text_)
        {
            foreach (Connection c in Connections(x_ => x_.Kind == Kind.Csi && x_.Registered
                && (x_.Devices == null || (x_.Devices.TryGetValue(device_, out HashSet<int> indexes) && indexes.Contains(index_)))))
            {
                Deliver(c, msg_, 0, 0, text_);
            }
        }

        /// <summary>2163 NETTXRXSTATUS to the registered CSI clients (status 1 RxOnly, 2 TxRx).</summary>
        public void SendTxRxStatus(int device_, int workstation_, int status_)
        {
            foreach (Connection c in Connections(x_ => x_.Kind == Kind.Csi && x_.Registered))
            {
                Deliver(c, 2163, device_, (workstation_ << 16) | status_, null);
            }
        }

        /// <summary>49224 PKTSERNUMERR to the CSI clients registered for packet errors (49222).</summary>
        public void SendPacketSerialError(int workstation_, int device_)
        {
            foreach (Connection c in Connections(x_ => x_.Kind == Kind.Csi && x_.PacketErrors))
            {
                Deliver(c, 49224, workstation_, device_, null);
            }
        }
    }
}
