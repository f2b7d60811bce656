/*
 * Clamps, steps and formats plant scale factors kept between 0.1 and 5, and turns second counts
 * into short hour, minute and second text.
 */
using HarmonyLib;
using System;
using System.Globalization;
using UnityEngine;

namespace Ellavex.ValhAllFlora
{
  internal static class Size
  {
    internal const float Min = 0.1f, Max = 5f;

    internal static bool Valid(float scale) => scale >= Min && scale <= Max;

    /// <summary>
    /// A saved scale overwrites both bounds only when it is in range, so an out-of-range saved
    /// value leaves the current range as it was.
    /// </summary>
    internal static void Apply(float saved, ref float minimum, ref float maximum)
    {
      if (Valid(saved)) minimum = maximum = saved;
    }

    internal static float Step(float scale, int direction, bool fine)
    {
      // The step works in whole percent so repeated steps do not drift; an out-of-range scale
      // restarts from 100. Example: 1.23 up, coarse, gives 123 + 10 = 133, so 1.33.
      var value = Valid(scale) ? (int)Math.Round(scale * 100f) : 100;
      var change = Math.Sign(direction) * (fine ? 1 : 10);

      return Math.Min(500, Math.Max(10, value + change)) / 100f;
    }

    internal static string Label(float scale) => (scale * 100f).ToString("0.##", CultureInfo.InvariantCulture) + " %";

    internal static string Duration(double seconds, string hours = "h", string minutes = "min", string unit = "s")
    {
      // Seconds are rounded up and negatives count as zero: 125.2 becomes 126, shown as "2 min 06
      // s", and 3725 shows as "1 h 02 min".
      var total = (int)Math.Ceiling(Math.Max(0, seconds));

      if (total < 3600) return total < 60 ?
        $"{total} {unit}" :
        $"{total / 60} {minutes} {total % 60:00} {unit}";

      return $"{total / 3600} {hours} {(total / 60) % 60:00} {minutes}";
    }
  }
}
