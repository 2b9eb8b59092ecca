/*
 * Defines the Tally API wire messages as sequential, 1-byte-packed classes and turns them into and
 * back from bytes through unmanaged memory. ToBytes marshals the object's runtime type, GetApiId
 * reads the leading command ID so a receiver can choose a class, and FromBytes<T> fills a new T
 * from the first Marshal.SizeOf(T) bytes. Only FindTally and FindTallyAck set Cmd in their
 * constructors; the rest leave it at its default, so a sender must set it, and one class such as
 * TallyApiSwitcher serves both a Change and a State message.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Lanvalor.TL1_Api
{
    /// <summary>
    /// Every Tally API message: a little-endian UInt32 command ID followed by the payload fields
    /// of the derived class, packed with no padding.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public class TallyApiCommand
    {
        /// <summary>
        /// Being the first field, Cmd sits at offset 0 of every message, which is where GetApiId
        /// reads it.
        /// </summary>
        public TallyApiID Cmd;

        public byte[] ToBytes()
        {
            // The runtime type is measured, so a derived class's fields are included: with the
            // 4-byte ID the summary gives, TallyApiColors is 4 + 4 + 4 = 12 bytes and
            // TallyApiMacAddress 4 + 6 = 10, with no padding because of Pack = 1.
            var size = Marshal.SizeOf(GetType());
            var buf = new byte[size];
            var ptr = Marshal.AllocHGlobal(size);
            try
            {
                // The block was just allocated and holds no earlier structure, so there is nothing
                // for fDeleteOld to free.
                Marshal.StructureToPtr(this, ptr, false);
                Marshal.Copy(ptr, buf, 0, size);
            }
            finally
            {
                // Runs even when marshalling throws, so the unmanaged block is always released.
                Marshal.FreeHGlobal(ptr);
            }
            return buf;
        }

        public static TallyApiID GetApiId(byte[] buf)
        {
            // A null or too-short buffer gives TallyApiID.Null instead of throwing; BitConverter
            // reads in the host's byte order.
            if (buf == null || buf.Length < sizeof(UInt32))
                return TallyApiID.Null;
            return (TallyApiID)BitConverter.ToUInt32(buf, 0);
        }

        /// <summary>
        /// A buffer shorter than T's marshalled size gives null, and bytes past that size are
        /// ignored; for example, a 3-byte buffer asked for as TallyApiDips (4 + 4 bytes) gives
        /// null. Cmd is overwritten with the ID in the buffer, not the one the constructor set.
        /// </summary>
        public static T FromBytes<T>(byte[] buf) where T : TallyApiCommand, new()
        {
            var size = Marshal.SizeOf(typeof(T));
            if (buf == null || buf.Length < size)
                return null;
            var result = new T();
            var ptr = Marshal.AllocHGlobal(size);
            try
            {
                Marshal.Copy(buf, 0, ptr, size);
                Marshal.PtrToStructure(ptr, result);
            }
            finally
            {
                Marshal.FreeHGlobal(ptr);
            }
            return result;
        }
    }

    /// <summary>
    /// Carries no payload: the message is the command ID alone.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public class TallyApiFindTally : TallyApiCommand
    {
        public TallyApiFindTally()
        {
            Cmd = TallyApiID.FindTally;
        }
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public class TallyApiFindTallyAck : TallyApiCommand
    {
        /// <summary>UTF-8, NUL-padded.</summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = InternalConfiguration_T.DisplayNameLength)]
        public byte[] DisplayName = new byte[InternalConfiguration_T.DisplayNameLength];

        public TallyApiFindTallyAck()
        {
            Cmd = TallyApiID.FindTallyAck;
        }
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public class TallyApiSwitcher : TallyApiCommand
    {
        public TallyApiSwitcher_mode Mode;
        public TallyApiPreviewLampMode PreviewLampMode;
    }

    /// <summary>
    /// Three 4-byte IPv4 addresses follow the ID, 16 bytes in all.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public class TallyApiNetwork : TallyApiCommand
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public byte[] IpAddress = new byte[4];
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public byte[] SubnetMask = new byte[4];
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public byte[] Gateway = new byte[4];
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public class TallyApiColors : TallyApiCommand
    {
        /// <summary>0xRRGGBB</summary>
        public UInt32 LiveColor;
        /// <summary>0xRRGGBB</summary>
        public UInt32 PreviewColor;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public class TallyApiDips : TallyApiCommand
    {
        /// <summary>Bit n is set when switch n + 1 is on.</summary>
        public UInt32 Dips;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public class TallyApiLampUnitUpdateMode : TallyApiCommand
    {
        public UInt32 Mode;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public class TallyApiFirmVersion : TallyApiCommand
    {
        public UInt32 RevisionNo;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public class TallyApiMacAddress : TallyApiCommand
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
        public byte[] MacAddress = new byte[6];
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public class TallyApiSerialNumber : TallyApiCommand
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        public byte[] SerialNumber = new byte[16];

        /// <summary>ASCII; trimNul drops the trailing NULs.</summary>
        public string GetSerialNumber(bool trimNul)
        {
            var text = Encoding.ASCII.GetString(SerialNumber);
            return trimNul ? text.TrimEnd('\0') : text;
        }
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public class TallyApiSingleStatus : TallyApiCommand
    {
        public GeneralStatus Status;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public class TallyApiGpioPins : TallyApiCommand
    {
        /// <summary>Bit n is set when pin n is high.</summary>
        public UInt32 Pins;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public class TallyApiFirmUpdateAck : TallyApiCommand
    {
        public TallyApiAck_state State;
    }
}
