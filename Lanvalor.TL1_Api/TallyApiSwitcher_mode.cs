/*
 * Switcher kinds held as UInt32 and numbered implicitly from 0, so nothing is 0 and is the default
 * value, and Wirecast is 5.
 */
using System;

namespace Lanvalor.TL1_Api
{
    //-------------------------------------------
    //親機切替値
    //-------------------------------------------
    public enum TallyApiSwitcher_mode : UInt32
    {
        nothing,            // 不明（ATEM/LiveWedge）
        LiveWedge,          //通信なし
        ATEM,               //16ch列
        Tricaster,          //16ch列
        vMix,               //16ch列
        Wirecast            //16ch列
    }
}
