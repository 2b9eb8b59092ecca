using System;
using System.Net.Sockets;


/// これ以下は TallyLampUnit 固有のプロパティ
///

namespace Lanvalor.TL1_Api
{
    /// <summary>
    /// 汎用ステータス
    /// </summary>
    public enum GeneralStatus : byte
    {
        /// <summary>
        /// OK
        /// </summary>
        OK = 0x01,

        /// <summary>
        /// NG
        /// </summary>
        NG = 0x00
    }
    /**
     * TallyApi-ACKのステータス
     * 通信に成功した場合Successedが返却される
     * ファームウェアアップロード処理で失敗したらFailed受け取ることになる。
     */
    public enum TallyApiAck_state : UInt32
    {
        /// <summary>
        /// Zero means success, matching the comment above.
        /// </summary>
        successed = 0x00,
        /// <summary>
        /// Implicitly 1, any reordering or insertion above changes it.
        /// </summary>
        failed
    }
}
