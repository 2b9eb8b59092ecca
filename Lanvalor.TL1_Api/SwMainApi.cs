/*
 * Finds devices over UDP and sends a one-shot connect request. DiscoverBroadcast builds one
 * broadcast search per active local IPv4 address and merges them. Each search binds that address
 * at LocalPort, sends a find request, and emits a DiscoverResult for each reply that
 * ParseFindSwAck accepts until the replies stop. DiscoverWithIp instead sends a FindTally command
 * from an unbound socket to one address and reads one reply. Both observables create their socket
 * only when subscribed, and release it through a CompositeDisposable when the stream completes,
 * errors or is unsubscribed.
 */
using System;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Linq;

namespace Lanvalor.TL1_Api
{
    /// <summary>
    /// Address is the reply's sender address, not a field read from the reply payload.
    /// </summary>
    public class DiscoverResult
    {
        /// <summary>
        /// The deserialized ack as received, kept whole so callers can read fields beyond the name
        /// and address.
        /// </summary>
        public TallyApiFindTallyAck TallyApiFindSwAck { get; set; }
        public string DisplayNameString { get; set; }
        public IPAddress Address { get; set; }
    }

    public static class SwMainApi
    {
        /// <summary>
        /// 稼働中のIPv4対応ネットワークインターフェースに紐づいた、全てのIPv4 IPアドレスを取得します
        /// </summary>
        /// <returns></returns>
        public static IEnumerable<IPAddress> GetAllLocalIPv4Addresses()
        {
            // Interfaces that are not Up or lack IPv4 are skipped, as are IPv6 unicast addresses
            // on the kept interfaces; with no such interface the sequence is empty.
            return NetworkInterface.GetAllNetworkInterfaces()
                .Where(i => i.Supports(NetworkInterfaceComponent.IPv4) && i.OperationalStatus == OperationalStatus.Up)
                .SelectMany(i => i.GetIPProperties().UnicastAddresses)
                .Where(uni => uni.Address.AddressFamily == AddressFamily.InterNetwork)
                .Select(uni => uni.Address);
        }

        /// <summary>
        /// ブロードキャストアドレスを向けて送信
        /// </summary>
        /// <returns></returns>
        public static IObservable<DiscoverResult> DiscoverBroadcast()
        {
            var remoteEp = new IPEndPoint(IPAddress.Broadcast, InternalConfiguration_T.DiscoveryPort);

            // Merge ends the whole stream with OnError as soon as any one address fails, e.g. when
            // its bind to LocalPort throws because another socket holds that port. An empty
            // address list gives a stream that completes at once.
            return Observable.Merge(GetAllLocalIPv4Addresses()
                .Select(uni => DiscoverOnBroadcast(remoteEp, uni, InternalConfiguration_T.LocalPort)));
        }

        /// <summary>
        /// Uses an ephemeral local port and yields at most one result.
        /// </summary>
        public static IObservable<DiscoverResult> DiscoverWithIp(System.Net.IPAddress address)
        {
            var remoteEp = new IPEndPoint(address, InternalConfiguration_T.DiscoveryPort);
            return DiscoverOnSinglecast(remoteEp);
        }

        private static IObservable<DiscoverResult> DiscoverOnBroadcast(IPEndPoint broadcastEp, IPAddress localAddress, int localPort)
        {
            return Observable.Create<DiscoverResult>(async (observer, cancelToken) =>
                                                     {
                                                         var disposables = new CompositeDisposable();
                                                         try
                                                         {
                                                             var localEp = new IPEndPoint(localAddress, localPort);
                                                             // Binding the specific local address makes the
                                                             // broadcast leave through that interface. A bind
                                                             // failure is reported through OnError by the outer
                                                             // catch.
                                                             var udpClient = new UdpClient(localEp);
                                                             disposables.Add(udpClient);
                                                             udpClient.EnableBroadcast = true;
                                                             udpClient.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Broadcast, true);

                                                             // The broadcast uses the TallyApiFindTally message,
                                                             // while the single-address path serializes a
                                                             // TallyApiCommand with Cmd set to FindTally.
                                                             var sendDatagram = new TallyApiFindTally().ToBytes();
                                                             await udpClient.SendAsync(sendDatagram, sendDatagram.Length, broadcastEp);

                                                             while (true)
                                                             {
                                                                 if (cancelToken.IsCancellationRequested)
                                                                 {
                                                                     // The method returns here without calling
                                                                     // OnCompleted, because this token is cancelled when
                                                                     // the subscriber unsubscribes.
                                                                     Console.WriteLine("DiscoverOnBroadcast cancelToken.IsCancellationRequested");
                                                                     return;
                                                                 }

                                                                 // A new 1000 ms window starts for each datagram, so
                                                                 // an interface stays open until 1 s passes with no
                                                                 // reply. Every source is kept until the finally
                                                                 // block.
                                                                 var timeoutSource = new CancellationTokenSource(InternalConfiguration_T.NetworkTimeoutMsec);
                                                                 disposables.Add(timeoutSource);
                                                                 // Whichever fires first, the 1000 ms timeout or the
                                                                 // unsubscribe, cancels the wait on this receive.
                                                                 var all = CancellationTokenSource.CreateLinkedTokenSource(timeoutSource.Token, cancelToken);
                                                                 disposables.Add(all);
                                                                 try
                                                                 {
                                                                     var recv = await udpClient.ReceiveAsync().WithCancellation(all.Token);

                                                                     // LocalPort and DiscoveryPort are both 8889, so this
                                                                     // socket receives its own broadcast; those datagrams
                                                                     // are dropped here.
                                                                     if (recv.RemoteEndPoint.Address.Equals(localAddress))
                                                                         continue;

                                                                     // Datagrams that ParseFindSwAck rejects are dropped
                                                                     // silently, yet they still restart the 1000 ms
                                                                     // window, because each loop pass creates a new
                                                                     // timeout.
                                                                     var result = ParseFindSwAck(recv.Buffer, recv.RemoteEndPoint);
                                                                     if (result != null)
                                                                         observer.OnNext(result);
                                                                 }
                                                                 catch (OperationCanceledException)
                                                                 {
                                                                     // An unsubscribe that happens during a wait also
                                                                     // ends up here and so reaches OnCompleted, unlike
                                                                     // the check at the top of the loop.
                                                                     break;
                                                                 }
                                                             }

                                                             observer.OnCompleted();
                                                         }
                                                         catch (Exception e)
                                                         {
                                                             // Socket errors from the bind or the send end the
                                                             // stream as an error instead of being thrown to the
                                                             // subscriber.
                                                             observer.OnError(e);
                                                         }
                                                         finally
                                                         {
                                                             // Disposes the UdpClient and every timeout and
                                                             // linked token source that the loop collected.
                                                             disposables.Dispose();
                                                         }
                                                     });
        }

        private static IObservable<DiscoverResult> DiscoverOnSinglecast(IPEndPoint remoteEp)
        {
            return Observable.Create<DiscoverResult>(async (observer, cancelToken) =>
                {
                    var disposables = new CompositeDisposable();
                    var udpClient = new UdpClient();
                    disposables.Add(udpClient);

                    try
                    {
                        // With the remote endpoint fixed, SendAsync can omit it, and ReceiveAsync
                        // only returns datagrams from remoteEp.
                        udpClient.Connect(remoteEp);

                        UdpReceiveResult recv;
                        try
                        {
                            // Send
                            var timeoutSource = new CancellationTokenSource(InternalConfiguration_T.NetworkTimeoutMsec);
                            disposables.Add(timeoutSource);

                            var all = CancellationTokenSource.CreateLinkedTokenSource(timeoutSource.Token, cancelToken);
                            disposables.Add(all);

                            var findApi = new TallyApiCommand();
                            findApi.Cmd = TallyApiID.FindTally;
                            var dataCommand = findApi.ToBytes();

                            // The send gets its own 1000 ms window, so a send that stalls also
                            // ends the stream empty through the catch below.
                            var sendsize = await udpClient.SendAsync(dataCommand, dataCommand.Length).WithCancellation(all.Token);

                            // The serialized FindTally command is expected to be 4 bytes. Any
                            // other sent length ends the stream with no result.
                            if (sendsize != 4)
                            {
                                observer.OnCompleted();
                                return;
                            }

                            // Receive
                            timeoutSource = new CancellationTokenSource(InternalConfiguration_T.NetworkTimeoutMsec);
                            // A fresh window is created so the time spent sending does not shorten
                            // the wait for the reply.
                            disposables.Add(timeoutSource);

                            all = CancellationTokenSource.CreateLinkedTokenSource(timeoutSource.Token, cancelToken);
                            disposables.Add(all);

                            // Only the first datagram from remoteEp is read. If it is not a valid
                            // FindTallyAck, the stream ends empty.
                            recv = await udpClient.ReceiveAsync().WithCancellation(all.Token);
                        }
                        catch (OperationCanceledException)
                        {
                            // A timeout or cancellation completes the stream empty rather than
                            // with an error.
                            observer.OnCompleted();
                            return;
                        }

                        // recv is assigned here, because every path out of the inner catch returns
                        // first.
                        var result = ParseFindSwAck(recv.Buffer, recv.RemoteEndPoint);
                        if (result != null)
                            observer.OnNext(result);

                        observer.OnCompleted();
                    }
                    catch (Exception e)
                    {
                        // Failures other than cancellation, such as a SocketException from
                        // Connect, reach the subscriber as OnError.
                        observer.OnError(e);
                    }
                    finally
                    {
                        disposables.Dispose();
                    }
                });
        }

        private static DiscoverResult ParseFindSwAck(byte[] buf, IPEndPoint remoteEp)
        {
            // Accepts only FindTallyAck whose length equals the serialized default ack. The
            // display name has trailing NULs trimmed after UTF-8 decoding.
            if (TallyApiCommand.GetApiId(buf) != TallyApiID.FindTallyAck)
                return null;

            // The expected length comes from serializing a default ack, not from a constant, so it
            // follows the ack class's own layout.
            var temp = new TallyApiFindTallyAck().ToBytes();
            if (buf.Length != temp.Length)
                return null;

            // FromBytes can still return null after the ID and length checks pass, and such a
            // reply is discarded.
            var findSwAck = TallyApiCommand.FromBytes<TallyApiFindTallyAck>(buf);
            if (findSwAck == null)
                return null;

            var result = new DiscoverResult();
            result.TallyApiFindSwAck = findSwAck;
            // The UTF-8 decode happens before the trim, so a name that fills the whole buffer
            // keeps all its bytes, and any NULs inside the name are kept.
            result.DisplayNameString = Encoding.UTF8.GetString(findSwAck.DisplayName).TrimEnd('\0');
            result.Address = remoteEp.Address;

            return result;
        }

        /// <summary>
        /// Sends one ConnectStart and awaits no reply. Binding localPort throws SocketException if
        /// a TL1Device or discovery socket holds it. Returns true whenever the send itself does not
        /// throw.
        /// </summary>
        public static async Task<bool> SendConnectStartAsync(string deviceIp, int udpPort, int localPort)
        {
            // A malformed deviceIp throws FormatException here, before any socket exists, so
            // nothing is left to close.
            IPAddress ipAddr = IPAddress.Parse(deviceIp);

            // Binds localPort on every local interface. The constructor sits outside the try, so a
            // bind failure throws to the caller and the finally block never runs.
            var udpClient = new UdpClient(localPort);
            try
            {
                var remoteEP = new IPEndPoint(ipAddr, udpPort);

                var connectStartApi = new TallyApiCommand();
                connectStartApi.Cmd = TallyApiID.ConnectStart;
                var dataCommand = connectStartApi.ToBytes();

                // The send has no timeout and no cancellation token, so the call can take as long
                // as SendAsync does.
                await udpClient.SendAsync(dataCommand, dataCommand.Length, remoteEP);
            }
            finally
            {
                //close UDP connection
                udpClient.Close();
            }
            return true;
        }
    }
}
