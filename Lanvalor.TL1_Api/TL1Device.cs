/*
 * Drives one device over a single UDP socket that is bound to a local port when the object is
 * built and aimed at the device's IP and UDP port by Connect. Commands are serialized with their
 * own ToBytes and sent either fire-and-forget or as request/reply with retries. Every send goes
 * through one shared one-slot semaphore, so only one send or request/reply exchange runs at a
 * time. Reply buffers go through ParseUdpCommand, which picks a typed command by its ID and, for
 * the six board-state IDs, also pushes the decoded value into the State_ reactive properties.
 * Connect must come before any send, and Dispose tears the whole object down.
 */
using System;
using System.Net;
using System.Linq;
using System.Net.Sockets;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive.Threading.Tasks;
using System.Threading;
using System.Threading.Tasks;
using System.IO;

namespace Lanvalor.TL1_Api
{
    public class TL1Device : IDisposable
    {
        /// <summary>
        /// Reads the latest value pushed into the BehaviorSubject, which is false until Connect and
        /// false again after Disconnect.
        /// </summary>
        public bool IsConnected { get { return this._isConnected.Value; } }
        /// <summary>
        /// Because the source is a BehaviorSubject, each new subscriber first receives the current
        /// connection state and then every later change.
        /// </summary>
        public IObservable<bool> IsConnectedChanged { get { return this._isConnected; } }

        bool _disposed;

        readonly BehaviorSubject<bool> _isConnected;
        readonly Random _random;
        readonly int _sessionId;
        /// <summary>
        /// One slot shared by SendUdpCommand and SendUdpCommandAndReplay, so a plain send waits
        /// until any running request/reply exchange has released it.
        /// </summary>
        readonly SemaphoreSlim _sendUdpLock;
        readonly UdpClient _udpClient;

        public string Name { get; }
        public IPAddress DeviceIp { get; }
        public IObservable<TallyApiCommand> UdpCommandStream { get { return this._udpSubject; } }
        readonly Subject<TallyApiCommand> _udpSubject;

        public int UdpPort { get; }
        public int LocalPort { get; }

        /// <summary>
        /// These properties start as null, "" or 0 and change only when ParseUdpCommand decodes the
        /// matching board-state reply.
        /// </summary>
        public Reactive.Bindings.ReactiveProperty<TallyApiSwitcher> State_Switcher { get; }
        public Reactive.Bindings.ReactiveProperty<TallyApiNetwork> State_Network { get; }
        public Reactive.Bindings.ReactiveProperty<TallyApiDips> State_Dips { get; }
        public Reactive.Bindings.ReactiveProperty<string> State_SerialNumber { get; }
        public Reactive.Bindings.ReactiveProperty<string> State_MacAddress { get; }
        public Reactive.Bindings.ReactiveProperty<UInt32> State_FirmwareVersion { get; }

        public TL1Device()
        {
            Dispose(false);
        }

        /// <summary>
        /// Parsing the address comes first, so a malformed deviceIp throws FormatException before
        /// any socket is opened.
        /// </summary>
        public TL1Device(string name, string deviceIp, int udpPort, int tcpPort, int localPort)
        {
            Name = name;
            DeviceIp = System.Net.IPAddress.Parse(deviceIp);

            this._random = new Random();
            // Random.Next(65536) gives a session value in 0..65535, drawn once per instance.
            this._sessionId = this._random.Next(InternalConfiguration_T.SessionIdMax);
            this._sendUdpLock = new SemaphoreSlim(1, 1);
            this._isConnected = new BehaviorSubject<bool>(false);
            LocalPort = localPort;
            UdpPort = udpPort;
            // The socket binds localPort here rather than in Connect, so building a second
            // instance on a port that is already in use fails in the constructor with a
            // SocketException.
            _udpClient = new UdpClient(LocalPort);
            this._udpSubject = new Subject<TallyApiCommand>();

            State_Dips = new Reactive.Bindings.ReactiveProperty<TallyApiDips>();
            State_Network = new Reactive.Bindings.ReactiveProperty<TallyApiNetwork>();
            State_Switcher = new Reactive.Bindings.ReactiveProperty<TallyApiSwitcher>();
            State_MacAddress = new Reactive.Bindings.ReactiveProperty<string>("");
            State_SerialNumber = new Reactive.Bindings.ReactiveProperty<string>("");
            State_FirmwareVersion = new Reactive.Bindings.ReactiveProperty<uint>(0);
        }

        ~TL1Device()
        {
            Dispose(disposing: false);
        }

        public void Dispose()
        {
            this.Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only the disposing path releases anything, and only that path sets _disposed, so
        /// repeated Dispose() calls return early while the finalizer path does nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (this._disposed)
                return;
            if (disposing)
            {
                this._udpSubject.Dispose();
                // Disconnect pushes false into _isConnected and closes the socket, so it has to
                // run before _isConnected is disposed, because OnNext on a disposed subject
                // throws.
                this.Disconnect();
                this._isConnected.Dispose();
                this._sendUdpLock.Dispose();
                State_Dips.Dispose();
                State_Network.Dispose();
                State_Switcher.Dispose();
                State_MacAddress.Dispose();
                State_SerialNumber.Dispose();
                State_FirmwareVersion.Dispose();
                this._disposed = true;
            }
        }

        private IObservable<TallyApiCommand> ObserveUdp()
        {
            return Observable.Create<TallyApiCommand>(async (observer, cancelToken) =>
            {
                try
                {
                    while (this.IsConnected)
                    {
                        if (cancelToken.IsCancellationRequested)
                            return;
                        try
                        {
                            var recv = await this._udpClient.ReceiveAsync().WithCancellation(cancelToken);
                            observer.OnNext(ParseUdpCommand(recv.Buffer));
                        }
                        catch (OperationCanceledException)
                        {
                            break;
                        }
                    }
                    observer.OnCompleted();
                }
                catch (Exception e)
                {
                    observer.OnError(e);
                }
            });
        }

        private static async Task<bool> ReadStream(Stream stream, byte[] buf, int len, CancellationToken cancelToken)
        {
            int remain = len;
            try
            {
                while (remain > 0)
                {
                    if (cancelToken.IsCancellationRequested)
                        break;
                    int offset = len - remain;
                    int read = await stream.ReadAsync(buf, offset, remain, cancelToken);
                    if (read < 1)
                    {
                        //読み込みが終了したらboolでreturn
                        return false;
                    }
                    remain -= read;
                }
                if (remain > 0)
                {
                    return false;
                }
                return true;
            }
            catch (TimeoutException)
            {
                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Maps a received datagram to a typed command by the ID read from the buffer. It returns
        /// null for IDs not listed here, and it returns null when FromBytes returns null. Only the
        /// six State* board cases write into the State_ properties, and each writes only when
        /// decoding gave a non-null value.
        /// </summary>
        private TallyApiCommand ParseUdpCommand(byte[] buf)
        {
            var id = TallyApiCommand.GetApiId(buf);
            switch (id)
            {
                // ファームウェアアップデート時のACK

                case TallyApiID.FirmUpdateAck:
                case TallyApiID.FirmUpdateStartAck:
                case TallyApiID.FirmUpdateEndAck:
                    return TallyApiCommand.FromBytes<TallyApiFirmUpdateAck>(buf);

                // ボード状態
                case TallyApiID.StateSwitcher:
                    var sw = TallyApiCommand.FromBytes<TallyApiSwitcher>(buf);
                    if (sw != null)
                        State_Switcher.Value = sw;
                    return sw;

                case TallyApiID.StateNetwork:
                    var nw = TallyApiCommand.FromBytes<TallyApiNetwork>(buf);
                    if (nw != null)
                        State_Network.Value = nw;
                    return nw;

                case TallyApiID.StateDips:
                    var dips = TallyApiCommand.FromBytes<TallyApiDips>(buf);
                    if (dips != null)
                        State_Dips.Value = dips;
                    return dips;

                case TallyApiID.StateSerialNumber:
                    var serialNumber = TallyApiCommand.FromBytes<TallyApiSerialNumber>(buf);
                    if (serialNumber != null)
                        State_SerialNumber.Value = serialNumber.GetSerialNumber(true);

                    return serialNumber;

                case TallyApiID.StateMacAddress:
                    var mac = TallyApiCommand.FromBytes<TallyApiMacAddress>(buf);
                    if (mac != null)
                        State_MacAddress.Value = CodeTools.ByteToMacAddressString(mac.MacAddress, ":");
                    return mac;

                case TallyApiID.StateFirmVersion:
                    var ver = TallyApiCommand.FromBytes<TallyApiFirmVersion>(buf);
                    if (ver != null)
                        State_FirmwareVersion.Value = ver.RevisionNo;
                    return ver;

				case TallyApiID.StateColors:
					return TallyApiCommand.FromBytes<TallyApiColors>(buf);

                case TallyApiID.StateUpdateLampUnitMode:
                    return TallyApiCommand.FromBytes<TallyApiLampUnitUpdateMode>(buf);

				// These three IDs decode as the base command type with no extra fields.
				case TallyApiID.CMD_HELLO_OYAJIGU:
				case TallyApiID.CMD_HELLO_KENSA:
				case TallyApiID.CMD_HELLO_SEIHIN:
					return TallyApiCommand.FromBytes<TallyApiCommand>(buf);


				case TallyApiID.CMD_S_FREQUENCY_STATE:
                case TallyApiID.CMD_S_POWERBTN_STATE:
                case TallyApiID.CMD_S_FUNCBTN_STATE:
                case TallyApiID.CMD_S_RS485_STATE:
                case TallyApiID.CMD_S_RF_STATE:
				case TallyApiID.CMD_L_FREQUENCY_STATE:
				case TallyApiID.CMD_L_POWERBTN_STATE:
				case TallyApiID.CMD_L_FUNCBTN_STATE:
				case TallyApiID.CMD_L_RF_STATE:
				case TallyApiID.CMD_L_STM32_V_STATE:
				case TallyApiID.CMD_HELLO_CHILD_STATE:
				case TallyApiID.CMD_JIGU_GROUPID_STATE:
				case TallyApiID.CMD_ACK:
                    // All of these IDs share the single-status layout and do not touch any State_
                    // property.
                    return TallyApiCommand.FromBytes<TallyApiSingleStatus>(buf);

                // These IDs decode to the same TallyApiDips type as StateDips but do not update
                // State_Dips.
                case TallyApiID.CMD_S_DIPS_STATE:
				case TallyApiID.CMD_L_DIPS_STATE:
                    return TallyApiCommand.FromBytes<TallyApiDips>(buf);

                case TallyApiID.CMD_S_GPIO_CMOS_STATE:
                case TallyApiID.CMD_S_GPIO_HISIDE_STATE:
                case TallyApiID.CMD_S_GPIO_LOWSIDE_STATE:
                case TallyApiID.CMD_S_GPO_STATE:
				case TallyApiID.CMD_L_GPO_STATE:
                    return TallyApiCommand.FromBytes<TallyApiGpioPins>(buf);

                case TallyApiID.CMD_L_SERIAL_STATE:
                    return TallyApiCommand.FromBytes<TallyApiSerialNumber>(buf);
				
				case TallyApiID.CMD_L_VERSION_STATE:
					return TallyApiCommand.FromBytes<TallyApiFirmVersion>(buf);

                default:
                    return null;
            }
        }

        private int MakeCmdId()
        {
            return (this._sessionId << 16) + this._random.Next(InternalConfiguration_T.CmdIdMax);
        }
        
        /* operation */
        [Flags]
        public enum StationStatusFlags
        {
            Switcher = 0x0001,
            Network = 0x0002,
            Dips = 0x0004,
            Version = 0x0008,
            MacAddress = 0x0010,
            SerialNumber = 0x0020,

            /// <summary>
            /// All sets sixteen bits, but GetStationStatus tests only the six defined flags, so the
            /// extra bits request nothing.
            /// </summary>
            All = 0xffff
        }

        /// <summary>
        /// Connecting a UDP client only sets the default remote endpoint, so this succeeds even
        /// when no device answers. The 100 ms delay runs after the state is already reported as
        /// connected.
        /// </summary>
        public async Task Connect()
        {
            // Calling Connect twice throws InvalidOperationException because the flag or the
            // socket is already marked connected.
            if (this.IsConnected || this._udpClient.Client.Connected)
                throw new InvalidOperationException();
            this._udpClient.Connect(DeviceIp, UdpPort);
            this._isConnected.OnNext(true);
            await Task.Delay(100);
        }

        /// <summary>
        /// Pushes false to subscribers and then closes the one UdpClient that the constructor
        /// created.
        /// </summary>
        public void Disconnect()
        {
            this._isConnected.OnNext(false);
            this._udpClient.Close();
        }

        /// <summary>
        /// Fire-and-forget: it waits for the shared lock but never reads a reply. It throws
        /// InvalidOperationException unless Connect has set a remote endpoint.
        /// </summary>
        public async Task SendUdpCommand(TallyApiCommand cmd)
        {
            if (!this._udpClient.Client.Connected)
                throw new InvalidOperationException();
            // The command is serialized before the lock is taken, so waiting callers do not hold
            // it during ToBytes.
            var buf = cmd.ToBytes();
            await this._sendUdpLock.WaitAsync();
            try
            {
                await this._udpClient.SendAsync(buf, buf.Length);
            }
            finally
            {
                this._sendUdpLock.Release();
            }
        }

        /// <summary>
        /// Sends cmd and blocks on a worker thread until a datagram with ID wantID comes from
        /// DeviceIp, then returns it decoded through ParseUdpCommand, which also updates State_.
        /// Timeouts, cancellation and any exception all end with null rather than a throw.
        /// </summary>
        public async Task<TallyApiCommand> SendUdpCommandAndReplay(TallyApiCommand cmd, TallyApiID wantID, CancellationToken cancelToken)
        {
            if (!this._udpClient.Client.Connected)
                throw new InvalidOperationException();
            var buf = cmd.ToBytes();
            TallyApiCommand result = null;
            await this._sendUdpLock.WaitAsync();

            try
            {
                // The socket timeout applies to each blocking Receive call separately. Every
                // unwanted datagram therefore starts a new 2000 ms wait, and with silence the
                // exchange lasts about 3 × 2000 ms before returning null.
                _udpClient.Client.ReceiveTimeout = InternalConfiguration_T.ReceiveTimeoutMsec;
                result = await Task.Run(() =>
                    {
                        // Send and Receive
                        int retryCount = 0;
                        // Port 0 is only a placeholder; Receive overwrites remoteEp with the
                        // sender of each datagram.
                        IPEndPoint remoteEp = new IPEndPoint(DeviceIp, 0);
                        // Up to ReceiveTryCount (3) sends are made, and each timeout or foreign
                        // sender leads to a resend of the same buffer.
                        while (retryCount++ < InternalConfiguration_T.ReceiveTryCount)
                        {
                            // Cancellation is checked only between sends and receives, so a
                            // Receive already blocking runs until data or timeout before the token
                            // is seen.
                            if (cancelToken.IsCancellationRequested)
                                return null;
                            _udpClient.Send(buf, buf.Length);
                            while (true)
                            {
                                if (cancelToken.IsCancellationRequested)
                                    return null;
                                try
                                {
                                    var receivedBuff = _udpClient.Receive(ref remoteEp);

                                    // A datagram from any other address abandons this wait and
                                    // counts as a failed attempt, which leads to a resend.
                                    if (!remoteEp.Address.Equals(DeviceIp))
                                        break;
                                    // Datagrams from the device that carry another ID are dropped
                                    // unparsed, so they update no State_ property.
                                    if (TallyApiCommand.GetApiId(receivedBuff) != wantID)
                                        continue;
                                    return ParseUdpCommand(receivedBuff);
                                }
                                catch (SocketException)
                                {
                                    // タイムアウト発生
                                    break;
                                }
                                catch (Exception)
                                {
                                    //未知のエラー
                                    return null;
                                }
                            }
                        }
                        // Reached after all three attempts end without the wanted reply.
                        return null;

                    });
            }
            catch (OperationCanceledException)
            {
                result = null;
            }
            catch (SocketException)
            {
                result = null;
            }
            catch (Exception)
            {
                result = null;
            }
            finally
            {
                this._sendUdpLock.Release();
            }
            return result;
        }

        /// <summary>
        /// The token source made here is never cancelled, so only the retries and timeouts bound
        /// this call.
        /// </summary>
        public async Task<TallyApiCommand> SendUdpCommandAndReplay(TallyApiCommand cmd, TallyApiID wantID)
        {
            var source = new CancellationTokenSource();

            return await this.SendUdpCommandAndReplay(cmd, wantID, source.Token);

        }

        /// <summary>
        /// Requests each flagged item in a fixed order, Dips, Network, Switcher, Version,
        /// MacAddress and then SerialNumber, which is not the bit order, and stops at the first
        /// item that gets no reply. The fetched values land in the State_ properties through
        /// ParseUdpCommand; the bool reports only progress.
        /// </summary>
        public async Task<bool> GetStationStatus(StationStatusFlags flag, CancellationTokenSource cts)
        {
            var successed = false;
            // When not connected, nothing is sent and the method returns false.
            if (this.IsConnected)
            {
                try
                {
                    // One command object is reused, and only its Cmd field changes before each
                    // request.
                    var cmd = new TallyApiCommand();

                    // Example: with Dips|Network, if Dips answers and Network times out, the
                    // method returns true; if Dips gets no reply, it returns false and Network is
                    // never asked.
                    if (flag.HasFlag(StationStatusFlags.Dips))
                    {
                        cmd.Cmd = TallyApiID.GetDips;
                        var ret = await this.SendUdpCommandAndReplay(cmd, TallyApiID.StateDips, cts.Token);
                        if (ret == null)
                            return successed;
                        successed = true;
                    }
                    if (flag.HasFlag(StationStatusFlags.Network))
                    {
                        cmd.Cmd = TallyApiID.GetNetwork;
                        var ret = await this.SendUdpCommandAndReplay(cmd, TallyApiID.StateNetwork, cts.Token);
                        if (ret == null)
                            return successed;
                        successed = true;
                    }
                    if (flag.HasFlag(StationStatusFlags.Switcher))
                    {
                        cmd.Cmd = TallyApiID.GetSwitcher;
                        var ret = await this.SendUdpCommandAndReplay(cmd, TallyApiID.StateSwitcher, cts.Token);
                        if (ret == null)
                            return successed;
                        successed = true;
                    }
                    if (flag.HasFlag(StationStatusFlags.Version))
                    {
                        cmd.Cmd = TallyApiID.GetFirmVersion;
                        var ret = await this.SendUdpCommandAndReplay(cmd, TallyApiID.StateFirmVersion, cts.Token);
                        if (ret == null)
                            return successed;
                        successed = true;
                    }
                    if (flag.HasFlag(StationStatusFlags.MacAddress))
                    {
                        cmd.Cmd = TallyApiID.GetMacAddress;
                        var ret = await this.SendUdpCommandAndReplay(cmd, TallyApiID.StateMacAddress, cts.Token);
                        if (ret == null)
                            return successed;
                        successed = true;
                    }
                    if (flag.HasFlag(StationStatusFlags.SerialNumber))
                    {
                        cmd.Cmd = TallyApiID.GetSerialNumber;
                        var ret = await this.SendUdpCommandAndReplay(cmd, TallyApiID.StateSerialNumber, cts.Token);
                        // SerialNumber comes last, so its failure cannot cut short any other
                        // request.
                        if (ret != null)
                            successed = true;
                    }
                }
                catch (OperationCanceledException)
                {
                }
                catch (Exception)
                {
                }
            }
	            // The result is true exactly when the first requested item in the order above
	            // answered. A flag of 0, a null cts or a thrown exception leaves it false unless
	            // an earlier step already set it.
	            return successed;
			}
	}
}
