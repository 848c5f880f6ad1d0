/*
 * Print content kinds, numbered implicitly from Standard (0) to PrinterSettings (5).
 */
namespace CalroVik.Models {
  public enum PrintTargetContentEnum {
    Standard = 0,
    CAD,
    GIS,
    Poster,
    Perspective,
    PrinterSettings
  }
}
