/*
 * Keeps at most one TCP connection per station number and shows each station's state in a
 * ReactiveProperty a view can bind. The constructor starts listening at once and runs AcceptLoop
 * in the background; each accepted client gets its own ServeStation task, which claims a slot in
 * Clients under a lock, waits for the connection to end, then frees the slot. SendComm reads the
 * same slot under that lock, so writes can come from any thread while a serving task runs.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Lanvalor.TL1_Api;
using Lanvalor.TL1_WirecastApi;
using Reactive.Bindings;

namespace Lanvalor.TL1_WirecastCtrlWin.Models
{
    /// <summary>
    /// Listens for the stations on TCP_Port of every address. A station connects and sends its
    /// number as one ASCII line ("0" to "6"); it is then connected until its connection closes.
    /// A line that is not a free station number closes that connection.
    /// </summary>
    public class WirecastListenerTcpModel
    {
        /// <summary>
        /// Station numbers are 0 to 6, one for each StationIDn_Connect property.
        /// </summary>
        static int StationCounts = 7;

        readonly TcpListener Listener;
        /// <summary>
        /// Indexed by station number; a null slot is free. The array itself is the lock object.
        /// </summary>
        readonly WirecastClientInfo[] Clients = new WirecastClientInfo[StationCounts];
        /// <summary>
        /// Index n must hold StationIDn_Connect, since ServeStation updates a station's state by
        /// its number here.
        /// </summary>
        readonly ReactiveProperty<string>[] StationConnectArray;

        public ReactiveProperty<string> StationID0_Connect { get; }
        public ReactiveProperty<string> StationID1_Connect { get; }
        public ReactiveProperty<string> StationID2_Connect { get; }
        public ReactiveProperty<string> StationID3_Connect { get; }
        public ReactiveProperty<string> StationID4_Connect { get; }
        public ReactiveProperty<string> StationID5_Connect { get; }
        public ReactiveProperty<string> StationID6_Connect { get; }

        public WirecastListenerTcpModel()
        {
            StationID0_Connect = new ReactiveProperty<string>(WirecastConst.TCPIP_DISCONNECTED);
            StationID1_Connect = new ReactiveProperty<string>(WirecastConst.TCPIP_DISCONNECTED);
            StationID2_Connect = new ReactiveProperty<string>(WirecastConst.TCPIP_DISCONNECTED);
            StationID3_Connect = new ReactiveProperty<string>(WirecastConst.TCPIP_DISCONNECTED);
            StationID4_Connect = new ReactiveProperty<string>(WirecastConst.TCPIP_DISCONNECTED);
            StationID5_Connect = new ReactiveProperty<string>(WirecastConst.TCPIP_DISCONNECTED);
            StationID6_Connect = new ReactiveProperty<string>(WirecastConst.TCPIP_DISCONNECTED);
            StationConnectArray = new[] {
                StationID0_Connect, StationID1_Connect, StationID2_Connect, StationID3_Connect,
                StationID4_Connect, StationID5_Connect, StationID6_Connect
            };

            Listener = new TcpListener(IPAddress.Any, InternalConfiguration_T.TCP_Port);
            // Start throws SocketException when the port is already in use, so construction fails.
            Listener.Start();
            Task.Run(AcceptLoop);
        }

        async Task AcceptLoop()
        {
            while (true)
            {
                var client = await Listener.AcceptTcpClientAsync();
                // Each client is served on its own task, so a station that is slow to send its
                // number does not hold up other connections.
                _ = Task.Run(() => ServeStation(client));
            }
        }

        async Task ServeStation(TcpClient client)
        {
            using (client)
            {
                var reader = new StreamReader(client.GetStream(), Encoding.ASCII);
                int station;
                try
                {
                    // A closed connection gives a null line, which fails TryParse; int.TryParse
                    // accepts surrounding white space, so " 3" is station 3, while "7" or "-1" is
                    // rejected. Returning leaves the using block, which closes the connection.
                    if (!int.TryParse(await reader.ReadLineAsync(), out station) || station < 0 || station >= StationCounts)
                        return;
                }
                catch (IOException)
                {
                    return;
                }
                lock (Clients)
                {
                    // A second connection for a taken number is closed and the first keeps the
                    // slot.
                    if (Clients[station] != null)
                        return;
                    Clients[station] = new WirecastClientInfo { StationID = station, Client = client };
                }
                StationConnectArray[station].Value = WirecastConst.TCPIP_CONNECTED;
                try
                {
                    // The station sends nothing more; the read ends when its connection closes.
                    while (await reader.ReadLineAsync() != null)
                    {
                    }
                }
                catch (IOException)
                {
                }
                lock (Clients)
                {
                    // The slot is freed before the state turns Disconnected, so the same number
                    // can connect again.
                    Clients[station] = null;
                }
                StationConnectArray[station].Value = WirecastConst.TCPIP_DISCONNECTED;
            }
        }

        /// <summary>
        /// Writes the phrase and CR LF in ASCII to the station; does nothing when it is not
        /// connected.
        /// </summary>
        public void SendComm(int station, string phrase)
        {
            WirecastClientInfo info;
            lock (Clients)
            {
                // A station outside 0 to 6 throws IndexOutOfRangeException here.
                info = Clients[station];
            }
            if (info == null)
                return;
            // For example, the phrase "1" is sent as the bytes 0x31 0x0D 0x0A.
            var data = Encoding.ASCII.GetBytes(phrase + "\r\n");
            try
            {
                // Locking the record keeps two SendComm calls to one station from interleaving
                // their bytes.
                lock (info)
                {
                    info.Client.GetStream().Write(data, 0, data.Length);
                }
            }
            catch (Exception e) when (e is IOException || e is ObjectDisposedException || e is InvalidOperationException)
            {
                // The connection has just closed: its reader marks the station disconnected.
            }
        }
    }
}
