namespace Lanvalor.TL1_WirecastApi
{
    public static class WirecastConst
    {
        /// <summary>
        /// A station's TCP connection state, as the TCP model's StationIDn_Connect holds it.
        /// </summary>
        public const string TCPIP_CONNECTED = "Connected";
        public const string TCPIP_DISCONNECTED = "Disconnected";
    }
}
