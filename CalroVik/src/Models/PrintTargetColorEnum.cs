/*
 * Print color targets with explicit codes 1, 2 and 5; zero names no member.
 */
namespace CalroVik.Models {
  public enum PrintTargetColorEnum {
    Color = 1,
    Black = 2,
    Monochrome = 5,
  }
}
