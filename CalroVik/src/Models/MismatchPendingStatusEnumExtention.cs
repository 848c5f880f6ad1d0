/*
 * Turns a mismatch status into its message text from the localized resources. NoMismatch yields an
 * empty string. Any value without a case here throws NotImplementedException, so each new enum
 * member needs its own case.
 */
using CalroVik.Properties;
using System;

namespace CalroVik.Models
{
    public static class MismatchPendingStatusEnumExtention
    {
        public static string GetString(this MismatchPendingStatus enumValue)
        {
            switch (enumValue)
            {
                case MismatchPendingStatus.NoMismatch:
                    return string.Empty;
                case MismatchPendingStatus.W01_NotSupportedBorderless:
                    return Resources.IDS_Details_MistmacthError_W01;
                case MismatchPendingStatus.W02_PageSizeOutOfBounds:
                    return Resources.IDS_Details_MistmacthError_W02;
                case MismatchPendingStatus.W03_PageSizeMismatch:
                    return Resources.IDS_Details_MistmacthError_W03;
                case MismatchPendingStatus.W04_PrintSettingsMismatch:
                    return Resources.IDS_Details_MistmacthError_W04;
                case MismatchPendingStatus.Image_Pixel_Over:
                    return Resources.IDS_Details_MistmacthError_Image_Pixel_Over;
                case MismatchPendingStatus.W05_PSUnitMismatch:
                    return Resources.IDS_Details_MistmacthError_W05;
                case MismatchPendingStatus.W06_PrinterWinderMismatch:
                    // W06 is the only message used as a format string. Its placeholder is filled
                    // with the active source name from the current PicSetting, read at the moment
                    // of the call.
                    return string.Format(Resources.IDS_Details_MistmacthError_W06, PicSetting.Current.ActiveSourceName);
                default:
                    throw new NotImplementedException("Invalid MismatchPendingStatus Enum Value!");
            }
        }
    }
}
