/*
 * Preview lamp setting held as UInt32, with Enable 0 and Disable 1.
 */
using System;

namespace Lanvalor.TL1_Api
{
    public enum TallyApiPreviewLampMode : UInt32
    {
        Enable,
        Disable
    }

}
