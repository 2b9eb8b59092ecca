using System.Net.Sockets;

namespace Lanvalor.TL1_WirecastApi
{
    /// <summary>
    /// The TCP model's record of one connected station.
    /// </summary>
    public class WirecastClientInfo
    {
        public int StationID { get; set; }
        public TcpClient Client { get; set; }
    }
}
