/*
 * Drives the TL1 API from the command line, either by broadcast discovery alone or against one
 * device: it finds the device by IP, reads its station status, switches its switcher mode and
 * reads it back, then sends a connect-start. The exit code is 2 for wrong arguments, 1 when no
 * device answers and 0 otherwise.
 */
using System;
using System.Net;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using Lanvalor.TL1_Api;

namespace TL1ApiExample
{
    static class Program
    {
        static async Task<int> Main(string[] args)
        {
            // Awaiting an observable gives its last element; DefaultIfEmpty makes an empty one
            // give null instead of throwing InvalidOperationException.
            if (args.Length == 1 && args[0] == "discover")
            {
                // Broadcasts on every local interface: run it only inside stubs/tally-network.sh.
                await SwMainApi.DiscoverBroadcast()
                    .Do(found => Console.WriteLine("found {0} at {1}", found.DisplayNameString, found.Address))
                    .DefaultIfEmpty();
                return 0;
            }
            if (args.Length != 2)
            {
                Console.Error.WriteLine("usage: TL1ApiExample <device-ip> <local-port> | TL1ApiExample discover");
                return 2;
            }
            var ip = args[0];
            // A port that is not a number throws FormatException here.
            var localPort = int.Parse(args[1]);

            var device = await SwMainApi.DiscoverWithIp(IPAddress.Parse(ip)).DefaultIfEmpty();
            if (device == null)
            {
                Console.WriteLine("no device at {0}", ip);
                return 1;
            }
            Console.WriteLine("found {0} at {1}", device.DisplayNameString, device.Address);

            using (var tl1 = new TL1Device(device.DisplayNameString, ip, InternalConfiguration_T.UDP_Port, InternalConfiguration_T.TCP_Port, localPort))
            {
                await tl1.Connect();
                // The token source is never cancelled, so the call can end only on its own.
                var ok = await tl1.GetStationStatus(TL1Device.StationStatusFlags.All, new CancellationTokenSource());
                // With ?. a field prints empty when no reply filled that state.
                Console.WriteLine("switcher mode: {0}", tl1.State_Switcher.Value?.Mode);
                Console.WriteLine("network address: {0}", tl1.State_Network.Value == null ? null : new IPAddress(tl1.State_Network.Value.IpAddress));
                Console.WriteLine("dips: 0x{0:X}", tl1.State_Dips.Value?.Dips);
                Console.WriteLine("firmware revision: {0}", tl1.State_FirmwareVersion.Value);
                Console.WriteLine("MAC: {0}", tl1.State_MacAddress.Value);
                Console.WriteLine("serial number: {0}", tl1.State_SerialNumber.Value);
                Console.WriteLine("GetStationStatus: {0}", ok);

                // Toggles the mode: ATEM becomes vMix, and any other mode, or no reply at all,
                // becomes ATEM.
                var mode = tl1.State_Switcher.Value?.Mode == TallyApiSwitcher_mode.ATEM ? TallyApiSwitcher_mode.vMix : TallyApiSwitcher_mode.ATEM;
                // Cmd is set here because TallyApiSwitcher's constructor does not set it.
                await tl1.SendUdpCommand(new TallyApiSwitcher { Cmd = TallyApiID.ChangeSwitcher, Mode = mode });
                await tl1.GetStationStatus(TL1Device.StationStatusFlags.Switcher, new CancellationTokenSource());
                Console.WriteLine("switcher mode after ChangeSwitcher: {0}", tl1.State_Switcher.Value?.Mode);
            }

            // Runs after the using block has disposed tl1.
            Console.WriteLine("SendConnectStartAsync: {0}", await SwMainApi.SendConnectStartAsync(ip, InternalConfiguration_T.UDP_Port, localPort));
            return 0;
        }
    }
}
