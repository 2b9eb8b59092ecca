// Stand-in for the external firmware-writing tool that LPCSerial.Update starts (the real tool
// writes to a device over a serial port; no device is here). Run as FlashTool.exe @"command-file";
// the command file has a line "PORT <n>" and a line "HEX <path>". It checks every record of the
// Intel HEX file up to the end record and ends with "Verify passed", or says what failed.
using System;
using System.IO;
using System.Linq;

namespace FlashTool
{
    static class Program
    {
        static int Main(string[] args)
        {
            Console.WriteLine("FlashTool (stand-in)");
            if (args.Length != 1 || !args[0].StartsWith("@"))
            {
                Console.WriteLine("usage: FlashTool @\"command-file\"");
                return 2;
            }
            var commandFile = args[0].Substring(1).Trim('"');
            if (!File.Exists(commandFile))
            {
                Console.WriteLine("Command file not found: " + commandFile);
                return 1;
            }
            var commands = File.ReadAllLines(commandFile)
                .Select(line => line.Trim().Split(new[] { ' ' }, 2))
                .Where(words => words.Length == 2)
                .ToDictionary(words => words[0].ToUpperInvariant(), words => words[1].Trim());
            string port, hex;
            if (!commands.TryGetValue("PORT", out port) || !commands.TryGetValue("HEX", out hex))
            {
                Console.WriteLine("Command file needs PORT and HEX lines");
                return 1;
            }
            Console.WriteLine("Port: COM" + port);
            if (!File.Exists(hex))
            {
                Console.WriteLine("HEX file not found: " + hex);
                return 1;
            }

            var lines = File.ReadAllLines(hex);
            var bytes = 0;
            for (var i = 0; i < lines.Length; i++)
            {
                var record = lines[i].Trim();
                var error = CheckRecord(record);
                if (error != null)
                {
                    Console.WriteLine("Bad record at line {0}: {1}", i + 1, error);
                    return 1;
                }
                var type = Convert.ToByte(record.Substring(7, 2), 16);
                if (type == 0x01)
                {
                    Console.WriteLine("Wrote {0} bytes", bytes);
                    Console.WriteLine("Verify passed");
                    return 0;
                }
                if (type == 0x00)
                    bytes += Convert.ToByte(record.Substring(1, 2), 16);
            }
            Console.WriteLine("No end record in " + hex);
            return 1;
        }

        /// <summary>Null when the record's form, length and checksum are right; else what is wrong.</summary>
        static string CheckRecord(string record)
        {
            if (record.Length < 11 || record[0] != ':' || record.Length % 2 == 0)
                return "not a record";
            byte[] data;
            try
            {
                data = Enumerable.Range(0, (record.Length - 1) / 2)
                    .Select(i => Convert.ToByte(record.Substring(1 + 2 * i, 2), 16))
                    .ToArray();
            }
            catch (FormatException)
            {
                return "not hexadecimal";
            }
            if (data.Length != data[0] + 5)
                return "length does not match its byte count";
            if (data.Sum(b => b) % 256 != 0)
                return "checksum error";
            return null;
        }
    }
}
