// Small replacement of the optional Seasons plug-in ("shudnal.Seasons"), as far as this plug-in reads it:
// its static season state answers how many seconds a plant still needs to grow, or a pickable needs to
// respawn once picked, stretched by the season's factor. The host creates it (a GameObject with this component) when
// it wants Seasons present. Written from this plug-in's calls; not that plug-in's code.
using System;
using BepInEx;

namespace Seasons
{
    [BepInPlugin("shudnal.Seasons", "Seasons", "1.0.0")]
    public class Seasons : BaseUnityPlugin
    {
        public static SeasonState seasonState;
        void Awake() => seasonState = new SeasonState();
    }

    public class SeasonState
    {
        /// <summary>How much slower than normal things grow in the current season (2 is half speed).</summary>
        public double m_factor = 1;

        public double GetSecondsToGrowPlant(Plant plant) => Math.Max(0, plant.GetGrowTime() - plant.TimeSincePlanted()) * m_factor;

        public double GetSecondsToRespawnPickable(Pickable pickable) => pickable.m_respawnTimeMinutes * 60 * m_factor;
    }
}
