/*
 * Print progress states, implicitly numbered from SelectCount (0) to Completed (4).
 */
namespace CalroVik.Models {
  public enum PrintStatus {
    SelectCount = 0,
    Pending,
    PrintError,
    DataSending,
    Completed
  }
}
