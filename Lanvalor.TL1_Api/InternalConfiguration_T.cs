namespace Lanvalor.TL1_Api
{
    // internal定数
    public static class InternalConfiguration_T
    {
        /// <summary>
        /// デバイス発見ポート
        /// </summary>
		public const int DiscoveryPort = 8889;

        /// <summary>
        /// デバイス接続ポート
        /// </summary>
		public const int ConnectPort = 8889;

        /// <summary>
        /// ローカル要求ポート
        /// </summary>
        public const int LocalPort = 8889;

        // UDP ポート番号
        // TCP ポート番号
        public const int TCP_Port = 8890;    // TCPポート番号
        /// <summary>
        /// Both are 8890, while discovery and local requests use 8889.
        /// </summary>
        public const int UDP_Port = 8890;    // UDPポート番号

        /// <summary>
        /// 内部タイムアウト時間
        /// </summary>
        public const int NetworkTimeoutMsec = 1000;

        /// <summary>
        /// LogManager でのファイルパス最大長
        /// </summary>
        public const int PathMax = 1024;

        /// <summary>
        /// LANVALOR COMMON DOWNLOAD で使用するコマンド系定数
        /// </summary>
        public const int DeviceIdLength = 23;
        /// <summary>
        /// Bounds the session ID in 0..65535 that fills the upper 16 bits of a command ID.
        /// </summary>
        public const int SessionIdMax = 65536;   // 0x10000
        /// <summary>
        /// Bounds the random lower 16 bits of a command ID.
        /// </summary>
        public const int CmdIdMax = 65536;       // 0x10000

        /// <summary>
        /// CMD_DIRECT_DISCOVERY_ACK で使用する定数
        /// </summary>
        public const int DisplayNameLength = 32;

        /// <summary>
        /// ディスカバリメッセージ
        /// </summary>
        public const string DiscoceryMessage = "LanvalorFlexTally";

        /// <summary>
        /// ディスカバリメッセージ
        /// </summary>
        public const int DiscoceryMessageBufferLength = 16;

        /// <summary>
        /// ファームウェアアップデート時のパケットサイズ
        /// </summary>
        public const int UpdatePackeSize = 1024;


        // ========================================================================
        //
        //          CMD_START_ACK / CMD_END_ACK/ CMD_END_NACK で使用する定数
        //
        // ========================================================================
        /// <summary>
        /// 接続確認メッセージ
        /// </summary>
        public const string ConfirmationMessage = "LanvalorFlexTally";

        /// <summary>
        /// 接続確認メッセージ
        /// </summary>
        public const int ConfirmationMessageBufferLength = 16;

        /// <summary>
        /// 受信タイムアウト
        /// </summary>
        public const int ReceiveTimeoutMsec = 2000;

        /// <summary>
        /// 受信試行回数
        /// </summary>
        public const int ReceiveTryCount = 3;

    }
        
}
