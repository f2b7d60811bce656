// Starts the plug-in in the stand-in host and prints what it did: the log and the cultivator's pieces.
using System;
using System.IO;
using System.Linq;
using BepInEx.Logging;
using StandIn;
using UnityEngine;

namespace Example
{
    /// <summary>
    /// Builds a whole game scene around the plug-in with both companions, runs five host frames,
    /// then prints the log's line count and one row per cultivator piece.
    /// </summary>
    static class Program
    {
        static void Main(string[] args)
        {
            // The first argument, if given, names the config folder; otherwise a fixed folder
            // under the system temp path is used, so a config file written there is reloaded on
            // the next run.
            var folder = args.Length > 0 ? args[0] : Path.Combine(Path.GetTempPath(), "ValhAllFlora-example", "config");
            Directory.CreateDirectory(folder);
            Scene.Load(folder, seasons: true, hammer: true);
            Scene.Start();
            for (int i = 0; i < 5; i++) Host.Frame();
            Console.WriteLine();
            Console.WriteLine($"Log: {ManualLogSource.History.Count} lines. Cultivator pieces:");
            var table = Scene.Cultivator.m_itemData.m_shared.m_buildPieces;
            // m_pieces lists every piece the tool holds; a piece missing from m_availablePieces
            // gets the "(not available)" suffix after its cost.
            foreach (var prefab in table.m_pieces)
            {
                var piece = prefab.GetComponent<Piece>();
                Console.WriteLine($"  {prefab.name,-32} {Localization.instance.Localize(piece.m_name),-28} {(piece.m_enabled ? "enabled" : "disabled"),-9}"
                    + $" {string.Join(", ", piece.m_resources.Select(r => r.m_amount + " " + Localization.instance.Localize(r.m_resItem.m_itemData.m_shared.m_name)))}"
                    + (table.m_availablePieces.Contains(piece) ? "" : "  (not available)"));
            }
        }
    }
}
