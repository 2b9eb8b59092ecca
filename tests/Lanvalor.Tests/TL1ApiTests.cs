/*
 * Exercises the TL1 API against a TallyDevice on loopback: discovery, station status queries,
 * change commands, the connect-start datagram, the byte layout of commands and the resource
 * strings. Tests that open a TL1Device each bind a different local port, from 18891 to 18896, so a
 * socket left by one test can't block the next. One test runs a UDP peer of its own that answers
 * only some requests, which shows how status queries retry and stop. Another runs a bash script
 * that builds its own network for the broadcast path.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using Lanvalor.TL1_Api;
using TallyDeviceStub;
using Xunit;

namespace Lanvalor.Tests
{
    public class TL1ApiTests
    {
        static readonly IPAddress Loopback = IPAddress.Loopback;

        static TallyDevice StartDevice()
        {
            // The last argument is the firmware version, which the status test reads back as 42;
            // the MAC goes in lower-case and comes back upper-case.
            return new TallyDevice(Loopback, "Studio-A", "SN0001", "00:1a:2b:3c:4d:5e", 42);
        }

        static async Task<TL1Device> Connected(int localPort)
        {
            var device = new TL1Device("test", "127.0.0.1", InternalConfiguration_T.UDP_Port, InternalConfiguration_T.TCP_Port, localPort);
            // Connect has to finish first; SendUdpCommand_NeedsConnect shows that commands throw
            // InvalidOperationException without it.
            await device.Connect();
            return device;
        }

        [Fact]
        public void DiscoverWithIp_FindsTheDevice()
        {
            using (StartDevice())
            {
                // ToList gathers the whole observable and Wait blocks until it completes, so the
                // test sees every reply the discovery got.
                var found = SwMainApi.DiscoverWithIp(Loopback).ToList().Wait();
                Assert.Single(found);
                Assert.Equal("Studio-A", found[0].DisplayNameString);
                Assert.Equal(Loopback, found[0].Address);
            }
        }

        [Fact]
        public void DiscoverWithIp_GivesNoResultWithoutADevice()
        {
            // A host that stays silent: the wait times out and the stream ends empty.
            using (new UdpClient(new IPEndPoint(Loopback, InternalConfiguration_T.DiscoveryPort)))
            {
                Assert.Empty(SwMainApi.DiscoverWithIp(Loopback).ToList().Wait());
            }
        }

        [Fact]
        public async Task GetStationStatus_FillsEveryStateProperty()
        {
            using (StartDevice())
            using (var device = await Connected(18891))
            {
                Assert.True(await device.GetStationStatus(TL1Device.StationStatusFlags.All, new CancellationTokenSource()));
                Assert.Equal(0u, device.State_Dips.Value.Dips);
                Assert.Equal(Loopback.GetAddressBytes(), device.State_Network.Value.IpAddress);
                Assert.Equal(TallyApiSwitcher_mode.Wirecast, device.State_Switcher.Value.Mode);
                Assert.Equal(42u, device.State_FirmwareVersion.Value);
                Assert.Equal("00:1A:2B:3C:4D:5E", device.State_MacAddress.Value);
                Assert.Equal("SN0001", device.State_SerialNumber.Value);
            }
        }

        [Fact]
        public async Task GetStationStatus_StopsAtTheFirstMissingReply()
        {
            // A device that answers GetDips alone.
            using (var peer = new UdpClient(new IPEndPoint(Loopback, InternalConfiguration_T.UDP_Port)))
            using (var device = await Connected(18892))
            {
                // A concurrent queue, because the answering task adds IDs while the test thread
                // reads them.
                var asked = new System.Collections.Concurrent.ConcurrentQueue<TallyApiID>();
                // Loops on the peer socket, records the ID of each request and answers only
                // GetDips, with a StateDips carrying 5. The loop ends when the peer is disposed at
                // the end of the using and Receive throws, which the empty catch swallows.
                var answering = Task.Run(() =>
                {
                    var sender = new IPEndPoint(IPAddress.Any, 0);
                    try
                    {
                        while (true)
                        {
                            var id = TallyApiCommand.GetApiId(peer.Receive(ref sender));
                            asked.Enqueue(id);
                            if (id == TallyApiID.GetDips)
                            {
                                var reply = new TallyApiDips { Cmd = TallyApiID.StateDips, Dips = 0x5 }.ToBytes();
                                peer.Send(reply, reply.Length, sender);
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }
                });

                // With All the call still returns true, because the dips reply came back even
                // though the later states stay null.
                Assert.True(await device.GetStationStatus(TL1Device.StationStatusFlags.All, new CancellationTokenSource()));
                Assert.Equal(5u, device.State_Dips.Value.Dips);
                Assert.Null(device.State_Network.Value);
                Assert.Null(device.State_Switcher.Value);
                // Worked trace: GetDips is answered once, then GetNetwork goes out three times
                // with no reply and nothing after it is asked. A missing reply is tried three
                // times and then ends the whole query, so Switcher is never asked.
                Assert.Equal(new[] { TallyApiID.GetDips, TallyApiID.GetNetwork, TallyApiID.GetNetwork, TallyApiID.GetNetwork }, asked.ToArray());

                // Asked for Network alone, where no reply ever comes, the call returns false.
                Assert.False(await device.GetStationStatus(TL1Device.StationStatusFlags.Network, new CancellationTokenSource()));
            }
        }

        [Fact]
        public async Task ChangeCommands_ChangeWhatTheNextGetReturns()
        {
            using (StartDevice())
            using (var device = await Connected(18893))
            {
                // The change itself is checked only through the Get that follows it.
                await device.SendUdpCommand(new TallyApiSwitcher { Cmd = TallyApiID.ChangeSwitcher, Mode = TallyApiSwitcher_mode.ATEM });
                Assert.True(await device.GetStationStatus(TL1Device.StationStatusFlags.Switcher, new CancellationTokenSource()));
                Assert.Equal(TallyApiSwitcher_mode.ATEM, device.State_Switcher.Value.Mode);

                await device.SendUdpCommand(new TallyApiColors { Cmd = TallyApiID.ChangeColors, LiveColor = 0x123456, PreviewColor = 0xABCDEF });
                // Sends the Get and gives back the reply whose ID is StateColors, typed as the
                // base command, hence the IsType check.
                var colors = await device.SendUdpCommandAndReplay(new TallyApiCommand { Cmd = TallyApiID.GetColors }, TallyApiID.StateColors);
                Assert.Equal(0xABCDEFu, Assert.IsType<TallyApiColors>(colors).PreviewColor);
            }
        }

        [Fact]
        public async Task SendUdpCommand_NeedsConnect()
        {
            using (var device = new TL1Device("test", "127.0.0.1", InternalConfiguration_T.UDP_Port, InternalConfiguration_T.TCP_Port, 18894))
            {
                await Assert.ThrowsAsync<InvalidOperationException>(() => device.SendUdpCommand(new TallyApiFindTally()));
            }
        }

        [Fact]
        public async Task SendConnectStartAsync_SendsConnectStartFromTheLocalPort()
        {
            using (var peer = new UdpClient(new IPEndPoint(Loopback, 18895)))
            {
                // The arguments are the target host, its port 18895 and the local port 18896; the
                // peer checks that the datagram came from the local port.
                Assert.True(await SwMainApi.SendConnectStartAsync("127.0.0.1", 18895, 18896));
                var received = await peer.ReceiveAsync();
                Assert.Equal(TallyApiID.ConnectStart, TallyApiCommand.GetApiId(received.Buffer));
                Assert.Equal(18896, received.RemoteEndPoint.Port);
            }
        }

        [Fact]
        public void WireFormat_RoundTripsAndRefusesShortBuffers()
        {
            var serial = new TallyApiSerialNumber { Cmd = TallyApiID.StateSerialNumber };
            serial.SerialNumber[0] = (byte)'A';
            serial.SerialNumber[1] = (byte)'7';
            var bytes = serial.ToBytes();
            // The command ID fills the first four bytes and the serial bytes follow. Worked size:
            // 4 header bytes plus 16 serial bytes gives the 20 asserted next;
            // GetSerialNumber(false) keeps all 16 characters, while true trims them to A7.
            Assert.Equal(new byte[] { 0xCC, 0, 0, 0, (byte)'A', (byte)'7' }, bytes.Take(6).ToArray());
            Assert.Equal(20, bytes.Length);
            Assert.Equal(TallyApiID.StateSerialNumber, TallyApiCommand.GetApiId(bytes));
            Assert.Equal("A7", TallyApiCommand.FromBytes<TallyApiSerialNumber>(bytes).GetSerialNumber(true));
            Assert.Equal(16, TallyApiCommand.FromBytes<TallyApiSerialNumber>(bytes).GetSerialNumber(false).Length);

            // FindTally is the header alone, four bytes.
            Assert.Equal(4, new TallyApiFindTally().ToBytes().Length);
            Assert.Equal(36, new TallyApiFindTallyAck().ToBytes().Length);

            // One byte short of 20 and FromBytes gives null; with fewer than four bytes GetApiId
            // gives TallyApiID.Null.
            Assert.Null(TallyApiCommand.FromBytes<TallyApiSerialNumber>(bytes.Take(19).ToArray()));
            Assert.Equal(TallyApiID.Null, TallyApiCommand.GetApiId(new byte[] { 0xCC, 0, 0 }));
        }

        [Fact]
        public void DiscoverBroadcast_FindsTheDeviceOnItsOwnNetwork()
        {
            // The script builds a network of two namespaces, so broadcasts never reach a real card.
            var root = AppDomain.CurrentDomain.BaseDirectory;
            // Walks up from the output directory to the first directory that holds the network
            // script.
            while (!File.Exists(Path.Combine(root, "stubs", "tally-network.sh")))
                root = Path.GetDirectoryName(root);
            var example = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TL1ApiExample.exe");
            // Runs the script under bash with the device name, the runner, and the example program
            // with its discover argument; the expected output names Studio-B at the script's
            // address.
            var start = new ProcessStartInfo("bash", "\"" + Path.Combine(root, "stubs", "tally-network.sh") + "\" Studio-B mono \"" + example + "\" discover")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
            };
            using (var script = Process.Start(start))
            {
                // Standard output is read to its end before waiting, so a full pipe can't hold the
                // script back while the test waits for it to exit.
                var output = script.StandardOutput.ReadToEnd();
                Assert.True(script.WaitForExit(60000));
                Assert.Contains("found Studio-B at 10.213.0.2", output);
            }
        }

        [Fact]
        public void Resources_GiveTheirStrings()
        {
            Assert.Equal("OK", TL1_Api.Properties.Resources.Dialog_OK);
            Assert.Equal("Cancel", TL1_Api.Properties.Resources.Dialog_Cancel);
            Assert.Equal("Copyright (C) Lanvalor", TL1_Api.Properties.Resources.About_Copyright);
            Assert.Equal("All rights reserved.", TL1_Api.Properties.Resources.About_LicenseInfo);
            // Both link resources are empty strings.
            Assert.Equal("", TL1_Api.Properties.Resources.About_LicenseLink);
            Assert.Equal("", TL1_Api.Properties.Resources.App_HelpLink);
        }
    }
}
