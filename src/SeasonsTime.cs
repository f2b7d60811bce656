/*
 * Asks the Seasons plugin, when it is installed and enabled, how long a plant needs to grow or a
 * pickable to respawn; otherwise it returns the caller's fallback. The state field is located
 * once, when the type loads, and any exception turns off further lookups.
 */
using System;
using System.Reflection;
using BepInEx;
using BepInEx.Bootstrap;
using HarmonyLib;

namespace Ellavex.ValhAllFlora
{
    /// <summary>Optional Seasons cycle estimate, retrieved reflectively and separately of the raw state.</summary>
    internal static class SeasonsTime
    {
        /// <summary>
        /// Null when the plugin or its type is absent, in which case Estimate always returns the
        /// fallback.
        /// </summary>
        private static readonly FieldInfo State = Chainloader.PluginInfos.TryGetValue("shudnal.Seasons", out var info) && info.Instance.GetType().Assembly.GetType("Seasons.Seasons") is { } type
            ? AccessTools.Field(type, "seasonState") : null;
        /// <summary>
        /// Set by the first exception and never cleared.
        /// </summary>
        private static bool failed;

        internal static double Estimate(UnityEngine.Component component, double fallback)
        {
            if (!Plugin.UseSeasons.Value || failed || State == null) return fallback;
            try
            {
                // the clock state resides in the assembly of the other plugin; reflection stays optional rather than compiling
                // a reference to internal Seasons data/classes into this plugin.
                if (State.GetValue(null) is not { } state) return fallback;
                // The method is picked by whether the component is a Plant and matched on its
                // exact runtime type.
                var method = AccessTools.Method(state.GetType(), component is Plant ? "GetSecondsToGrowPlant" : "GetSecondsToRespawnPickable", new[] { component.GetType() });
                var seconds = Convert.ToDouble(method.Invoke(state, new object[] { component }));
                // NaN, infinite, negative or out-of-range results fall through to the fallback
                // without setting failed.
                if (!double.IsNaN(seconds) && !double.IsInfinity(seconds) && seconds >= 0 && seconds <= int.MaxValue) return seconds;
            }
            catch (Exception e)
            {
                failed = true;
                Plugin.Log.LogWarning("Seasons timer — " + e.Message);
            }
            return fallback;
        }
    }
}
