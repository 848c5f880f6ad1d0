/*
 * Measurement units: millimeters is 0, the default value, and inches is 1.
 */
namespace CalroVik.Models {
  public enum UnitType {
    Millimeter = 0,
    Inch,
  }
}
