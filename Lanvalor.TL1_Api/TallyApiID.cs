/*
 * Defines the 32-bit command identifiers for the tally API, grouped into decimal blocks that are
 * written in hex: tally operations from 1, firmware at 0x64 (100), factory settings at 0xC8 (200),
 * two response sets at 0x3E8 (1000) and 0x7D0 (2000), jig inspection mode at 0xBB8 (3000), and a
 * lone CMD_ACK at 0x270F (9999). Every value is written out explicitly, so reordering members
 * leaves the numbers unchanged, but renumbering a member changes what that identifier means.
 * Within each block the values run consecutively with no gaps. Because the base type is UInt32,
 * any uint casts to TallyApiID without error, even one that no member has; Enum.IsDefined tells
 * such values apart.
 */
using System;

namespace Lanvalor.TL1_Api
{
    public enum TallyApiID : UInt32
    {

        // ------------------------------------------------------------
        // Tally API 処理 (0 - 999)
        // ------------------------------------------------------------
        Null                    = 0x00000000,
        /// <summary>
        /// Numbering starts at 1 so that 0 stays Null, which is also the value of
        /// default(TallyApiID) and of any unset field of this type.
        /// </summary>
        FindTally               = 0x00000001,
        FindTallyAck            = 0x00000002,
        SayHello                = 0x00000003,
        
        LitingTest              = 0x00000004,
        StateCondition          = 0x00000005,
        /// <summary>
        /// Each setting here runs Change, Get, State in three consecutive values, for example
        /// ChangeSwitcher 0x06, GetSwitcher 0x07 and StateSwitcher 0x08; the dip switches have only
        /// GetDips 0x0F and StateDips 0x10.
        /// </summary>
        ChangeSwitcher          = 0x00000006,
        GetSwitcher             = 0x00000007,
        StateSwitcher           = 0x00000008,
        ChangeNetwork           = 0x00000009,
        GetNetwork              = 0x0000000A,
        StateNetwork            = 0x0000000B,
        ChangeColors            = 0x0000000C,
        GetColors               = 0x0000000D,
        StateColors             = 0x0000000E,
        GetDips                 = 0x0000000F,
        StateDips               = 0x00000010,

        // ------------------------------------------------------------
        // ファーム書込み (100 - 199)
        // ------------------------------------------------------------
        GetFirmVersion          = 0x00000064,
        StateFirmVersion        = 0x00000065,
        FirmUpdate              = 0x00000066,           // 未使用:Ver2.8のStateFirmUpdate
        /// <summary>
        /// Each firmware request has its Ack one higher: FirmUpdate 0x66 and FirmUpdateAck 0x67,
        /// Start 0x68/0x69, End 0x6A/0x6B.
        /// </summary>
        FirmUpdateAck           = 0x00000067,
        FirmUpdateStart         = 0x00000068,
        FirmUpdateStartAck      = 0x00000069,
        FirmUpdateEnd           = 0x0000006A,
        FirmUpdateEndAck        = 0x0000006B,
        SetLampUnitUpdateMode   = 0x0000006C,
        GetLampUnitUpdateMode   = 0x0000006D,
        /// <summary>
        /// The firmware block ends here at 0x6E = 110, which leaves 0x6F through 0xC7 unused before
        /// the factory block.
        /// </summary>
        StateUpdateLampUnitMode = 0x0000006E,
        
        // ------------------------------------------------------------
        // 工場出流設定 (200 - 299)
        // ------------------------------------------------------------
        GetMacAddress           = 0x000000C8,
        /// <summary>
        /// The MAC address uses Get, State, Set at 0xC8 to 0xCA, and the serial number repeats the
        /// same order at 0xCB to 0xCD.
        /// </summary>
        StateMacAddress         = 0x000000C9,
        SetMacAddress           = 0x000000CA,
        GetSerialNumber         = 0x000000CB,
        StateSerialNumber       = 0x000000CC,
        SetSerialNumber         = 0x000000CD,

        ConnectStart            = 0x000000CE, // 検査用
        
        
        // ------------------------------------------------------------
        // 親機からのレスポンス (1000 - 1999)
        // ------------------------------------------------------------
        CMD_S_ALL_CLEAR         = 0x000003E8,
        /// <summary>
        /// The first eight S and L members share names and sit exactly 1000 apart (CMD_S_ALL_CLEAR
        /// 0x3E8 = 1000, CMD_L_ALL_CLEAR 0x7D0 = 2000); after VOLTAGE_STATE the blocks diverge, so
        /// CMD_S_FREQUENCY_GET is 0x3F2 = 1010 while CMD_L_FREQUENCY_GET is 0x7DE = 2014, and an L
        /// value can't be worked out from its S partner.
        /// </summary>
        CMD_S_GND_GET           = 0x000003E9,
        CMD_S_GND_STATE         = 0x000003EA,
        CMD_S_READYLED_ON       = 0x000003EB,
        CMD_S_READYLED_OFF      = 0x000003EC,
        CMD_S_USBPW_ON          = 0x000003ED,
        CMD_S_VOLTAGE_GET       = 0x000003EE,
        CMD_S_VOLTAGE_STATE     = 0x000003EF,

        CMD_S_WRITE_START       = 0x000003F0,
        CMD_S_WRITE_END         = 0x000003F1,

        CMD_S_FREQUENCY_GET     = 0x000003F2,
        CMD_S_FREQUENCY_STATE   = 0x000003F3,

        CMD_S_POWERBTN_READY    = 0x000003F4,
        CMD_S_POWERBTN_GET      = 0x000003F5,
        CMD_S_POWERBTN_STATE    = 0x000003F6,

        CMD_S_FUNCBTN_READY     = 0x000003F7,
        CMD_S_FUNCBTN_GET       = 0x000003F8,
        CMD_S_FUNCBTN_STATE     = 0x000003F9,

        CMD_S_DIPS_GET          = 0x000003FA,
        CMD_S_DIPS_STATE        = 0x000003FB,

        CMD_S_RS485_GET         = 0x000003FC,
        CMD_S_RS485_STATE       = 0x000003FD,

        CMD_S_RF_GET            = 0x000003FE,
        CMD_S_RF_STATE          = 0x000003FF,

        /// <summary>
        /// Each GPIO group runs READY, GET, STATE in three consecutive values, for example the OD
        /// group at 0x400 to 0x402.
        /// </summary>
        CMD_S_GPIO_OD_READY     = 0x00000400,
        CMD_S_GPIO_OD_GET       = 0x00000401,
        CMD_S_GPIO_OD_STATE     = 0x00000402,

        CMD_S_GPIO_CMOS_READY   = 0x00000403,
        CMD_S_GPIO_CMOS_GET     = 0x00000404,
        CMD_S_GPIO_CMOS_STATE   = 0x00000405,

        CMD_S_GPIO_HISIDE_READY = 0x00000406,
        CMD_S_GPIO_HISIDE_GET   = 0x00000407,
        CMD_S_GPIO_HISIDE_STATE = 0x00000408,

        CMD_S_GPIO_LOWSIDE_READY= 0x00000409,
        CMD_S_GPIO_LOWSIDE_GET  = 0x0000040A,
        CMD_S_GPIO_LOWSIDE_STATE= 0x0000040B,

        CMD_S_STATUS_LEDS_ON    = 0x0000040C,
        CMD_S_STATUS_LEDS_OFF   = 0x0000040D,

        /// <summary>
        /// CMD_S_USBPW_OFF sits at 0x40E, far from CMD_S_USBPW_ON at 0x3ED, so on and off members
        /// in this block are not always adjacent.
        /// </summary>
        CMD_S_USBPW_OFF         = 0x0000040E,

        /// <summary>
        /// This GPO group runs GET, STATE, READY (0x40F, 0x410, 0x411), unlike the READY-first
        /// order of the other S groups and of CMD_L_GPO_*; the next free S value is 0x412 = 1042.
        /// </summary>
        CMD_S_GPO_GET           = 0x0000040F,
        CMD_S_GPO_STATE         = 0x00000410,
        CMD_S_GPO_READY         = 0x00000411,

        // ------------------------------------------------------------
        // 子機からのレスポンス (2000 - 2999)
        // ------------------------------------------------------------

        CMD_L_ALL_CLEAR         = 0x000007D0,
        CMD_L_GND_GET           = 0x000007D1,
        CMD_L_GND_STATE         = 0x000007D2,
        CMD_L_READYLED_ON       = 0x000007D3,
        CMD_L_READYLED_OFF      = 0x000007D4,
        CMD_L_USBPW_ON          = 0x000007D5,
        CMD_L_VOLTAGE_GET       = 0x000007D6,
        CMD_L_VOLTAGE_STATE     = 0x000007D7,

        CMD_L_BATTELY_GET       = 0x000007D8,//通常パッケージにて、1秒間隔で100で回答
        CMD_L_BATTELY_STATE     = 0x000007D9,
        CMD_L_BATTELY_VSYS_GET  = 0x000007DA,
        CMD_L_BATTELY_VSYS_STATE= 0x000007DB,

        CMD_L_FIRM_WRITE_READY  = 0x000007DC,
        CMD_L_USB_HELLO         = 0x000007DD,

        CMD_L_FREQUENCY_GET     = 0x000007DE,
        CMD_L_FREQUENCY_STATE   = 0x000007DF,

        CMD_L_POWERBTN_READY    = 0x000007E0,
        CMD_L_POWERBTN_GET      = 0x000007E1,
        CMD_L_POWERBTN_STATE    = 0x000007E2,

        CMD_L_FUNCBTN_READY     = 0x000007E3,
        CMD_L_FUNCBTN_GET       = 0x000007E4,
        CMD_L_FUNCBTN_STATE     = 0x000007E5,

        CMD_L_DIPS_GET          = 0x000007E6,
        CMD_L_DIPS_STATE        = 0x000007E7,

        CMD_L_RS485_GET         = 0x000007E8,
        CMD_L_RS485_STATE       = 0x000007E9,

        CMD_L_RF_GET            = 0x000007EA,
        CMD_L_RF_STATE          = 0x000007EB,

        CMD_L_GPO_READY         = 0x000007EC,
        CMD_L_GPO_GET           = 0x000007ED,
        CMD_L_GPO_STATE         = 0x000007EE,

        CMD_L_USBPW_OFF         = 0x000007EF,
        CMD_L_BUTTERY_ON        = 0x000007F0,

        CMD_L_STM32_V_GET       = 0x000007F1,
        CMD_L_STM32_V_STATE     = 0x000007F2,
        CMD_L_POWER_ON          = 0x000007F3, //100
        CMD_L_POWER_OFF         = 0x000007F4, //100
        CMD_L_BUTTERY_OFF       = 0x000007F5,
        CMD_L_STATUS_LEDS_ON    = 0x000007F6,
        CMD_L_STATUS_LEDS_OFF   = 0x000007F7,
        CMD_L_TALLY_LEDS_ON     = 0x000007F8,
        CMD_L_TALLY_LEDS_OFF    = 0x000007F9,
        CMD_L_HELLO_GET         = 0x000007FA,
        CMD_L_HELLO_STATE       = 0x000007FB,
        CMD_L_SERIAL_SET        = 0x000007FC,
        CMD_L_SERIAL_GET        = 0x000007FD,
        CMD_L_SERIAL_STATE      = 0x000007FE,
        CMD_L_DEVICE_OFF        = 0x000007FF,

        /// <summary>
        /// CMD_L_WRITE_START is 0x800 = 2048 while CMD_S_WRITE_START is 0x3F0 = 1008, so these
        /// matching names are not 1000 apart either; the L block ends at 0x804 = 2052.
        /// </summary>
        CMD_L_WRITE_START       = 0x00000800,
        CMD_L_WRITE_END         = 0x00000801,
        CMD_L_SELF_POWER_OFF    = 0x00000802, 
        CMD_L_VERSION_GET       = 0x00000803,
        CMD_L_VERSION_STATE     = 0x00000804,

        // ------------------------------------------------------------
        // 治具検査モード (3000 - 3999)
        // ------------------------------------------------------------

        CMD_HELLO               = 0x00000BB8,
        
        /// <summary>
        /// The four HELLO variants follow CMD_HELLO (0xBB8 = 3000) at 3001 to 3004.
        /// </summary>
        CMD_HELLO_SHIRO_JIGU    = 0x00000BB9,
        CMD_HELLO_OYAJIGU       = 0x00000BBA,
        CMD_HELLO_KENSA         = 0x00000BBB,
        CMD_HELLO_SEIHIN        = 0x00000BBC,

        CMD_HELLO_CHILD         = 0x00000BBD,
        CMD_HELLO_CHILD_STATE   = 0x00000BBE,
        /// <summary>
        /// Group ID setters for S and L sit here at 0xBBF and 0xBC0, inside the jig block rather
        /// than in the CMD_S_ and CMD_L_ blocks above.
        /// </summary>
        CMD_S_GROUPID_SET       = 0x00000BBF,
        CMD_L_GROUPID_SET       = 0x00000BC0,
        // ID操作
        CMD_JIGU_GROUPID_SET    = 0x00000BC1,
        CMD_JIGU_GROUPID_GET    = 0x00000BC2,
        CMD_JIGU_GROUPID_STATE  = 0x00000BC3,

        // ボタン情報取得
        CMD_JIGU_BTN_CLEAR_GET  = 0x00000BC4,
        CMD_JIGU_BTN_CLEAR_STATE= 0x00000BC5,
        CMD_JIGU_BTN_START_GET  = 0x00000BC6,
        CMD_JIGU_BTN_START_STATE= 0x00000BC7,
        CMD_JIGU_BTN_STOP_GET   = 0x00000BC8,
        CMD_JIGU_BTN_STOP_STATE = 0x00000BC9,
        CMD_JIGU_BTN_UP         = 0x00000BCA,

        // 状態LED点灯
        CMD_JIGU_LED_READY      = 0x00000BCB,
        CMD_JIGU_LED_BUSY       = 0x00000BCC,
        CMD_JIGU_LED_OK         = 0x00000BCD, 
        CMD_JIGU_LED_NG         = 0x00000BCE,

        // ボタン情報取得
        CMD_JIGU_BTN_GET        = 0x00000BCF,
        /// <summary>
        /// The jig block ends at 0xBD0 = 3024, and CMD_ACK below stands alone at 0x270F = 9999,
        /// outside every block.
        /// </summary>
        CMD_JIGU_BTN_STATE      = 0x00000BD0,

        // 標準
        CMD_ACK                 = 0x0000270F

    }
}
