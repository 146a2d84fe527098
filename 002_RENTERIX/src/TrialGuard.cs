/*
 * Throws on the first call when today is 14 or more days from a fixed date, either before or after
 * it.
 */
using System;

internal class TrialGuard
{
  private static bool isChecked;

  internal static void EnsureTrialPeriod()
  {
    if (!TrialGuard.isChecked)
    {
      // The flag is set before the test, so later calls return without checking.
      TrialGuard.isChecked = true;
      if (Math.Abs((DateTime.Now - new DateTime(2026, 1, 19)).Days) >= 14)
        throw new Exception("Time for free use has ended");
    }
  }
}
