/*
 * Declares two int enums whose members are numbered upward from zero in declared order.
 */
namespace Lanvalor.TL1_Api
{
    public enum JiguVoltageState : int
    {
        Usb5V = 0,
        D5V,
        D3V3,
        RF3V3,
        ISO5V,
        VSYS,
    }
    public enum JiguLVattelyState : int
    {
        DmA,
        DmV,
        VBAT,
        VSYS,
    }
}
