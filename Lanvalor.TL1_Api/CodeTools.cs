using System.Linq;

namespace Lanvalor.TL1_Api
{
    public static class CodeTools
    {
        /// <summary>
        /// Two upper-case hex digits a byte, joined by separator: 00:1A:2B:3C:4D:5E.
        /// </summary>
        public static string ByteToMacAddressString(byte[] bytes, string separator)
        {
            return string.Join(separator, bytes.Select(b => b.ToString("X2")));
        }
    }
}
