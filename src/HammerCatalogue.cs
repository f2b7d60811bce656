/*
 * Builds a case-insensitive set of prefab names that belong to the companion hammer, and answers
 * whether a recipe row collides with that set. The set is filled from a tab-separated table
 * through Read, from hammer prefab names through IncludePrefab, or from the fixed list in
 * Fallback. Conflicts then tests a row's model, id and prefix, and its source when the row is a
 * sapling. YieldToHammer applies that test but keeps the non-extra fruit vines with this tool.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Ellavex.ValhAllFlora
{
    // The hammer ships its own game data, keyed by prefab.
    internal sealed class HammerCatalogue
    {
        internal const string Guid = "Ellavex.Worldcraft";
        internal const string Resource = "Worldcraft.Catalogue";
        internal int Count { get; private set; }

        /// <summary>
        /// Hammer vine prefabs, with or without the sapling suffix, map to one model name each; any
        /// other name returns null.
        /// </summary>
        internal static string Replacement(string prefab)
        {
            switch (prefab)
            {
                case "ZFWC_vineash":
                case "ZFWC_vineash_sapling":
                    return "VineAsh";
                case "ZFWC_vinegreen":
                case "ZFWC_vinegreen_sapling":
                    return "VineGreen";
                case "ZFWC_vines":
                    return "vines";
            }

            return null;
        }

        /// <summary>
        /// True only when the name has a mapping and the caller reports the mapped name active,
        /// e.g. "ZFWC_vines" gives "vines", then active("vines").
        /// </summary>
        internal static bool Suppress(string name, Func<string, bool> active)
        {
            string replaced = Replacement(name);
            return replaced != null && active(replaced);
        }

        internal static bool FruitVine(Recipe row)
        {
            // Exact, case-sensitive comparison, unlike the reserved set.
            return !row.Extra && (row.Model == "VineAsh" || row.Model == "VineGreen" || row.Model == "vines");
        }

        internal bool YieldToHammer(Recipe row)
        {
            // Reserved fruit vines stay with this tool even though they conflict.
            return Conflicts(row) && !FruitVine(row);
        }

        internal static bool IsHammer(string name)
        {
            // Matches the plain prefix or its "$"-key form, ignoring case; null never matches.
            return name != null && (
                name.StartsWith("ZFWC_", StringComparison.OrdinalIgnoreCase) ||
                name.StartsWith("$zfwc_", StringComparison.OrdinalIgnoreCase));
        }

        internal void IncludePrefab(string name)
        {
            // Trims any leading '$' and then the five-character prefix, so "$zfwc_vines" stores
            // "vines"; other names are ignored.
            if (IsHammer(name))
                reserved.Add(Canonical(name.TrimStart('$').Substring(5)));
        }

        internal void Read(TextReader reader)
        {
            // Columns are found by header name, so their order may vary; an empty reader yields a
            // header without them and throws.
            string[] header = (reader.ReadLine() ?? "").Split('\t');
            int id = Array.IndexOf(header, "id");
            int child = Array.IndexOf(header, "child");
            int source = Array.IndexOf(header, "source");
            if (id < 0 || child < 0 || source < 0)
                throw new InvalidDataException("Unknown hammer catalogue columns");

            string line;
            while ((line = reader.ReadLine()) != null)
            {
                string[] cells = line.Split('\t');
                // Rows whose cell count differs from the header are skipped and not counted.
                if (cells.Length != header.Length) continue;
                reserved.Add(Canonical(cells[id]));
                // The source is treated as a path, so its folders and extension are dropped, while
                // the child keeps its extension.
                reserved.Add(Canonical(Path.GetFileNameWithoutExtension(cells[source])));
                if (cells[child].Length != 0)
                    reserved.Add(Canonical(Path.GetFileName(cells[child])));
                Count++;
            }
        }

        internal void Fallback()
        {
            // Stored without Canonical, since none of these names contain spaces.
            foreach (string prefab in new [] {
                "VineAsh", "VineAsh_sapling", "VineGreen", "VineGreen_sapling", "vines"})
                reserved.Add(prefab);
        }

        static string Canonical(string name)
        {
            // Spaces become underscores so table names match prefab names; case is left to the
            // set's comparer.
            return name.Replace(' ', '_');
        }

        internal bool Conflicts(Recipe row)
        {
            return IsHammer(row.Model) || IsHammer(row.Source)
                || reserved.Contains(row.Model) || reserved.Contains(row.Id)
                || (row.Sapling && reserved.Contains(Canonical(row.Source)));
        }

        /// <summary>
        /// OrdinalIgnoreCase makes every lookup ignore case.
        /// </summary>
        readonly HashSet<string> reserved = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
    }
}
