/*
 * Paper sizes in ISO A, B, ISO B, US, ARCH, inch and centimeter series. Members take implicit
 * values counting up from A4 as zero in this order, so inserting or reordering one renumbers every
 * member after it.
 */
namespace CalroVik.Models
{
    public enum MediaId
    {
        A4,
        A3,
        A3_Super,
        A2,
        A2_Super,
        A1,
        A1_Super,
        A0,
        A0_Super,
        B5,
        B4,
        B3,
        B2,
        B1,
        B1_Landscape,
        B0,
        B0_Super,
        ISO_B4,
        ISO_B3,
        ISO_B2,
        ISO_B1,
        ISO_B0,
        Letter,
        Legal,
        US_B,
        US_C,
        US_D,
        US_E,
        ARCH_A,
        ARCH_B,
        ARCH_C,
        ARCH_D,
        ARCH_E1,
        ARCH_E,
        Inch_24_30,
        Inch_30_40,
        Inch_36_44,
        CM_30_40,
        CM_40_60,
        CM_50_70,
        CM_60_90,
        CM_70_100,
        Unknown,
    }
}
