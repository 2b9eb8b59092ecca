// Stand-in for one tally-lamp device on UDP (the real device is hardware that is not here).
// It answers discovery and the Get* requests from its current state, and the Change* / Set*
// commands change that state, all through the library's own message classes.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Lanvalor.TL1_Api;

namespace TallyDeviceStub
{
    public class TallyDevice : IDisposable
    {
        // Get request -> the State reply that answers it
        static readonly Dictionary<TallyApiID, TallyApiID> Replies = new Dictionary<TallyApiID, TallyApiID>
        {
            { TallyApiID.GetSwitcher, TallyApiID.StateSwitcher },
            { TallyApiID.GetNetwork, TallyApiID.StateNetwork },
            { TallyApiID.GetColors, TallyApiID.StateColors },
            { TallyApiID.GetDips, TallyApiID.StateDips },
            { TallyApiID.GetFirmVersion, TallyApiID.StateFirmVersion },
            { TallyApiID.GetLampUnitUpdateMode, TallyApiID.StateUpdateLampUnitMode },
            { TallyApiID.GetMacAddress, TallyApiID.StateMacAddress },
            { TallyApiID.GetSerialNumber, TallyApiID.StateSerialNumber },
        };

        readonly string _displayName;
        readonly Dictionary<TallyApiID, TallyApiCommand> _state = new Dictionary<TallyApiID, TallyApiCommand>();
        readonly List<UdpClient> _sockets = new List<UdpClient>();
        volatile bool _closed;

        public TallyDevice(IPAddress bindAddress, string displayName, string serial, string mac, uint firmwareRevision)
        {
            _displayName = displayName;
            var serialNumber = new TallyApiSerialNumber();
            Encoding.ASCII.GetBytes(serial, 0, Math.Min(serial.Length, serialNumber.SerialNumber.Length), serialNumber.SerialNumber, 0);
            _state[TallyApiID.StateSwitcher] = new TallyApiSwitcher { Mode = TallyApiSwitcher_mode.Wirecast };
            _state[TallyApiID.StateNetwork] = new TallyApiNetwork { IpAddress = bindAddress.GetAddressBytes(), SubnetMask = new byte[] { 255, 255, 255, 0 } };
            _state[TallyApiID.StateColors] = new TallyApiColors { LiveColor = 0xFF0000, PreviewColor = 0x00FF00 };
            _state[TallyApiID.StateDips] = new TallyApiDips();
            _state[TallyApiID.StateFirmVersion] = new TallyApiFirmVersion { RevisionNo = firmwareRevision };
            _state[TallyApiID.StateUpdateLampUnitMode] = new TallyApiLampUnitUpdateMode();
            _state[TallyApiID.StateMacAddress] = new TallyApiMacAddress { MacAddress = mac.Split(':').Select(b => Convert.ToByte(b, 16)).ToArray() };
            _state[TallyApiID.StateSerialNumber] = serialNumber;

            foreach (var port in new[] { InternalConfiguration_T.DiscoveryPort, InternalConfiguration_T.UDP_Port }.Distinct())
            {
                var socket = new UdpClient(new IPEndPoint(bindAddress, port));
                _sockets.Add(socket);
                new Thread(() => Listen(socket)) { IsBackground = true }.Start();
            }
        }

        void Listen(UdpClient socket)
        {
            var sender = new IPEndPoint(IPAddress.Any, 0);
            while (true)
            {
                byte[] buf;
                try
                {
                    buf = socket.Receive(ref sender);
                }
                catch (Exception) when (!_closed)
                {
                    continue; // an ICMP error from an earlier reply
                }
                catch (Exception)
                {
                    return;
                }
                var id = TallyApiCommand.GetApiId(buf);
                Console.WriteLine("{0} {1}", sender, id);
                var reply = Handle(id, buf);
                if (reply != null)
                    socket.Send(reply, reply.Length, sender);
            }
        }

        /// <summary>Applies one datagram and gives the reply to send, or null.</summary>
        byte[] Handle(TallyApiID id, byte[] buf)
        {
            lock (_state)
            {
                TallyApiID stateId;
                switch (id)
                {
                    case TallyApiID.FindTally:
                        var ack = new TallyApiFindTallyAck();
                        var name = Encoding.UTF8.GetBytes(_displayName);
                        Array.Copy(name, ack.DisplayName, Math.Min(name.Length, ack.DisplayName.Length));
                        return ack.ToBytes();
                    case TallyApiID.ChangeSwitcher: Store<TallyApiSwitcher>(TallyApiID.StateSwitcher, buf); break;
                    case TallyApiID.ChangeNetwork: Store<TallyApiNetwork>(TallyApiID.StateNetwork, buf); break;
                    case TallyApiID.ChangeColors: Store<TallyApiColors>(TallyApiID.StateColors, buf); break;
                    case TallyApiID.SetLampUnitUpdateMode: Store<TallyApiLampUnitUpdateMode>(TallyApiID.StateUpdateLampUnitMode, buf); break;
                    case TallyApiID.SetMacAddress: Store<TallyApiMacAddress>(TallyApiID.StateMacAddress, buf); break;
                    case TallyApiID.SetSerialNumber: Store<TallyApiSerialNumber>(TallyApiID.StateSerialNumber, buf); break;
                    default:
                        if (!Replies.TryGetValue(id, out stateId))
                            break;
                        var state = _state[stateId];
                        state.Cmd = stateId;
                        return state.ToBytes();
                }
                return null;
            }
        }

        void Store<T>(TallyApiID stateId, byte[] buf) where T : TallyApiCommand, new()
        {
            var command = TallyApiCommand.FromBytes<T>(buf);
            if (command != null)
                _state[stateId] = command;
        }

        public void Dispose()
        {
            _closed = true;
            foreach (var socket in _sockets)
                socket.Close();
        }

        static int Main(string[] args)
        {
            if (args.Length != 5)
            {
                Console.Error.WriteLine("usage: TallyDevice <bind-address> <display-name> <serial> <mac aa:bb:cc:dd:ee:ff> <firmware-revision>");
                return 2;
            }
            using (new TallyDevice(IPAddress.Parse(args[0]), args[1], args[2], args[3], uint.Parse(args[4])))
            {
                Console.WriteLine("{0} listening on {1} UDP {2} and {3}", args[1], args[0], InternalConfiguration_T.DiscoveryPort, InternalConfiguration_T.UDP_Port);
                Thread.Sleep(Timeout.Infinite);
            }
            return 0;
        }
    }
}
