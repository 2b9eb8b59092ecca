/*
 * Radio frequency choice held in one byte: F315 is 0, F433 is 1.
 */
using System;

namespace Lanvalor.TL1_Api
{
    public enum WirelessFrequency_type : Byte
    {
        F315,
        F433
    }

}
