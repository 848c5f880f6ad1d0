/*
 * Reasons a print job may be held pending; zero means no mismatch.
 */
namespace CalroVik.Models {
  public enum MismatchPendingStatus {
    NoMismatch = 0,
    W01_NotSupportedBorderless,
    /// <summary>
    /// Members count up implicitly, so W02 is 2 and inserting a member renumbers all later ones.
    /// </summary>
    W02_PageSizeOutOfBounds,
    W03_PageSizeMismatch,
    W04_PrintSettingsMismatch,
    Image_Pixel_Over,
    W05_PSUnitMismatch,
    W06_PrinterWinderMismatch
  }
}
