/*
 * Print error codes in blocks of a hundred per stage; zero is success.
 */
namespace CalroVik.Models {
  public enum PrintErrorStatus {
    NoError = 0,
    GeneralError = -1,

    PdfOpen = 100,
    /// <summary>
    /// Implicit values continue each block: PdfPrint is 101, PdfGetImage 102.
    /// </summary>
    PdfPrint,
    PdfGetImage,

    Pic = 200,
    PicGetUserDefaultDevMode,

    GetImage = 300,

    WinPrint = 400
  }
}
