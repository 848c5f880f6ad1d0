/*
 * Load state of the main window, with Closed as zero and the default.
 */
namespace CalroVik.Models
{
    public enum MainWindowLoadStatus
    {
        Closed = 0,
        Loading = 1,
        Loaded = 2,
    }
}
