/*
 * Internal message identifiers, numbered implicitly from E01 as 0.
 */
namespace CalroVik.Notifications {
  internal enum MessageIds {
    E01 = 0,
    E02,
    /// <summary>
    /// Skipped codes leave no gaps in the values: E04 is 2.
    /// </summary>
    E04,
    E05,
    E06,
    E07,
    E08,
    A01,
    A02,
    A03,
    A04,
    A05,
    A06,
    A07,
    A08,
    A09,
    C01,
    C02,
    C03,
    C04,
    C05,
    C06,
    C07,
    C08,
    C09,
    C10,
    C11,
    C12,
    C13,
    C14,
    /// <summary>
    /// C17 directly follows C14, so it is 30.
    /// </summary>
    C17,

    DBG01
  }
}
