/*
 * Tests port lookup by caption keyword and firmware update through LPCSerial. Each test gets its
 * own temp directory holding a four-port list named by the WMI_SERIALPORTS environment variable,
 * and the update tests add a hex file and a command template there. The variable is process-wide,
 * which is one reason the assembly attribute turns off parallel tests; Dispose clears it and
 * deletes the directory.
 */
using System;
using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Lanvalor.Tests
{
    public class LPCSerialTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so the Guid gives every test its own
        /// directory and their files never clash.
        /// </summary>
        readonly string dir = Path.Combine(Path.GetTempPath(), "lpcserial-" + Guid.NewGuid().ToString("N"));

        public LPCSerialTests()
        {
            Directory.CreateDirectory(dir);
            // Each line is an ID, a tab and a caption; every port assertion below is worked out
            // from these four entries.
            File.WriteAllText(Path.Combine(dir, "ports.txt"),
                "COM1\tCommunications Port (COM1)\nCOM3\tNXP LPC VCOM (COM3)\nCOM4\tNXP LPC VCOM Debug (COM4)\nCOM7\tUSB Serial NXP LPC VCOM (COM7)\n");
            Environment.SetEnvironmentVariable("WMI_SERIALPORTS", Path.Combine(dir, "ports.txt"));
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("WMI_SERIALPORTS", null);
            Directory.Delete(dir, true);
        }

        [Fact]
        public void GetLPCSerialPortName_TakesTheFirstCaptionHoldingTheKeyword()
        {
            string name;
            Assert.Equal("COM3", LPCSerial.LPCSerial.GetLPCSerialPortName("NXP LPC", out name));
            Assert.Equal("NXP LPC VCOM (COM3)", name);

            // Matching is case-sensitive: the lower-case keyword fits no caption, so both the
            // result and the out name come back empty.
            Assert.Equal("", LPCSerial.LPCSerial.GetLPCSerialPortName("nxp lpc", out name));
            Assert.Equal("", name);

            // Every caption holds the empty keyword, so the first entry, COM1, wins.
            Assert.Equal("COM1", LPCSerial.LPCSerial.GetLPCSerialPortName("", out name));
        }

        [Fact]
        public void GetLPCSerialPortNames_DropsOnlyCaptionsStartingWithTheIgnoreKeyword()
        {
            Assert.Equal(new[] { "COM3", "COM4", "COM7" }, LPCSerial.LPCSerial.GetLPCSerialPortNames("NXP LPC"));
            // Only COM4's caption starts with the ignore keyword, so it alone is dropped.
            Assert.Equal(new[] { "COM3", "COM7" }, LPCSerial.LPCSerial.GetLPCSerialPortNames("NXP LPC", "NXP LPC VCOM Debug"));
            // "NXP" stands inside COM7's caption, not at its start.
            Assert.Equal(new[] { "COM1", "COM7" }, LPCSerial.LPCSerial.GetLPCSerialPortNames("", "NXP"));
            Assert.Empty(LPCSerial.LPCSerial.GetLPCSerialPortNames("FTDI"));
        }

        /// <summary>
        /// Writes the records one per line, and beside them a two-line template with the $D$ and
        /// $F$ markers, which Update is given as its template path.
        /// </summary>
        string Hex(params string[] records)
        {
            var path = Path.Combine(dir, "firmware.hex");
            File.WriteAllLines(path, records);
            File.WriteAllText(Path.Combine(dir, "template.txt"), "PORT $D$\r\nHEX $F$\r\n");
            return path;
        }

        bool Update(string port, string hex, out string emsg)
        {
            var tool = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "FlashTool.exe");
            return LPCSerial.LPCSerial.Update(tool, port, hex, Path.Combine(dir, "template.txt"), out emsg);
        }

        [Fact]
        public void Update_WritesAValidHexFile()
        {
            var hex = Hex(":10000000000102030405060708090A0B0C0D0E0F78", ":00000001FF");
            string emsg;
            Assert.True(Update("COM12", hex, out emsg));
            Assert.Equal("", emsg);
        }

        [Fact]
        public void Update_FailsWithTheToolsTextOnABadChecksum()
        {
            var hex = Hex(":10000000000102030405060708090A0B0C0D0E0F78", ":0800100010111213141516174D", ":00000001FF");
            string emsg;
            Assert.False(Update("COM12", hex, out emsg));
            Assert.Contains("Port: COM12", emsg);
            // The message must name the port and carry the tool's report on the second record.
            Assert.Contains("Bad record at line 2: checksum error", emsg);
        }

        [Fact]
        public void Update_RefusesAPortThatIsNotCOM()
        {
            string emsg;
            Assert.False(Update("/dev/ttyS0", Hex(":00000001FF"), out emsg));
            Assert.Equal("Invalidate Port Number: /dev/ttyS0", emsg);

            // A string too short to hold COM is refused as well; only a non-empty message is
            // required.
            Assert.False(Update("CO", Hex(":00000001FF"), out emsg));
            Assert.NotEmpty(emsg);
        }
    }
}
