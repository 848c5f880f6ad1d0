/*
 * Print operation modes: start printing is 0, and cancel is 1.
 */
namespace CalroVik.Models {
  public enum PrintOperationMode {
    StartPrint = 0,
    Cancel
  }
}
