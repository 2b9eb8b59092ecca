/*
 * Calls the LPCSerial functions in turn from the command line: lists the ports matching a keyword
 * but not the ignore-keyword, picks one, prints port names, then starts a firmware update on the
 * picked port with the given tool, HEX file and template. The exit code is 2 for wrong arguments,
 * 1 when Update reports failure and 0 when it succeeds.
 */
using System;

namespace LPCSerialExample
{
    static class Program
    {
        static int Main(string[] args)
        {
            if (args.Length != 5)
            {
                Console.Error.WriteLine("usage: LPCSerialExample <keyword> <ignore-keyword> <tool.exe> <firmware.hex> <template>");
                return 2;
            }
            var ports = Lanvalor.LPCSerial.LPCSerial.GetLPCSerialPortNames(args[0], args[1]);
            Console.WriteLine("GetLPCSerialPortNames: " + string.Join(", ", ports));

            string name;
            var port = Lanvalor.LPCSerial.LPCSerial.GetLPCSerialPortName(args[0], out name);
            Console.WriteLine("GetLPCSerialPortName: " + port + " (" + name + ")");

            Console.WriteLine("GetPortName:");
            Lanvalor.LPCSerial.LPCSerial.GetPortName();

            string emsg;
            var written = Lanvalor.LPCSerial.LPCSerial.Update(args[2], port, args[3], args[4], out emsg);
            Console.WriteLine("Update: " + written);
            Console.WriteLine("emsg: " + emsg);
            return written ? 0 : 1;
        }
    }
}
