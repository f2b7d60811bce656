/*
 * Retunes plant, pickable and tree components using per-id policies and global plugin settings.
 * Each entry point records the component's original fields once, in a weak table, and runs that
 * restore action before applying new values. Calling it again after settings change therefore
 * starts from untouched values instead of stacking on earlier changes. PlantRules sets growth,
 * spacing, scale and biome; Harvest and Respawn set yield and regrowth; Wild handles wild forage;
 * Tree rebuilds the seed entries of a felled tree's drop table. Harvest undoes and drops any Wild
 * adjustment, since both write the same pickable fields.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using HarmonyLib;
using UnityEngine;

namespace Ellavex.ValhAllFlora
{
    /// <summary>Plant, pickable and tree mechanics. Original values are remembered in
    /// <see cref="ConditionalWeakTable{TKey,TValue}"/>, so the same prefab can be retuned.</summary>
    internal static class Botany
    {
        /// <summary>
        /// Weakly keyed, so entries go away with their components; each value restores the fields
        /// captured the first time that component was seen, and PlantRules, Harvest and Tree all
        /// share it.
        /// </summary>
        private static readonly ConditionalWeakTable<Component, Action> reset = new ConditionalWeakTable<Component, Action>();
        /// <summary>
        /// Respawn's own capture of respawn time and hide object, kept apart from reset so both
        /// restores can exist for the same pickable.
        /// </summary>
        private static readonly ConditionalWeakTable<Pickable, Action> originalSchedule = new ConditionalWeakTable<Pickable, Action>();
        /// <summary>
        /// Restore actions for Wild's changes; Harvest runs and removes an entry before applying
        /// its own rules.
        /// </summary>
        private static readonly ConditionalWeakTable<Pickable, Action> natural = new ConditionalWeakTable<Pickable, Action>();

        /// <summary>
        /// Order matters: restore first, then fixed tree species defaults, then vine and biome
        /// values, then policy values scaled by global multipliers, and last the unrestricted case,
        /// which clears every growing limit set above.
        /// </summary>
        internal static void PlantRules(Plant t, string id)
        {
            // GetValue builds and stores the restore action only on the first call, but it is
            // invoked on every call, so each pass begins from the captured values.
            reset.GetValue(t, _ =>
            {
                var original = (t.m_growTime, t.m_growTimeMax, t.m_growRadius, t.m_growRadiusVines, t.m_attachDistance);
                var biome = (t.m_maxScale, t.m_minScale, t.m_biome, t.m_needCultivatedGround, t.m_tolerateCold, t.m_tolerateHeat, t.m_hoverOffset, t.m_destroyIfCantGrow);
                return () =>
                {
                    (t.m_growTime, t.m_growTimeMax, t.m_growRadius, t.m_growRadiusVines, t.m_attachDistance) = original;
                    (t.m_maxScale, t.m_minScale, t.m_biome,
                     t.m_needCultivatedGround, t.m_tolerateCold, t.m_tolerateHeat,
                     t.m_hoverOffset, t.m_destroyIfCantGrow) = biome;
                };
            })();

            // Restoring happens before this check, so a plant no longer covered by the rules goes
            // back to its original values.
            if (!Live.Applies(id)) return;
            var policy = Live.For(id);
            var ours = Catalogue.Ours(t.gameObject);
            var vine = t.m_attachDistance > 0;
            var tree = Array.Exists(t.m_grownPrefabs, x => x && x.GetComponent<TreeBase>());
            var vanilla = id is "Beech_Sapling" or "Oak_Sapling" or "PineTree_Sapling" or "FirTree_Sapling" or "Birch_Sapling" or "FirTree_big_Sapling";
            // Only tree-growing plants are tuned: the six listed saplings, or this plugin's own
            // recipes not flagged Extra.
            var tuneSpecies = tree && (vanilla || ours && Array.Exists(Plugin.Recipes, q => q.Id == id && !q.Extra));
            if (tree && tuneSpecies)
            {
                // Set before the policy step, so a "grow" entry and the GrowTime multiplier still
                // apply on top of 3000.
                t.m_growTime = t.m_growTimeMax = 3000;
                t.m_growRadius = id == "Oak_Sapling" ? 3 : 2;
                if (vanilla)
                {
                    // Only the fir saplings also get the Mountain biome.
                    t.m_biome = id.StartsWith("FirTree")
                        ? Heightmap.Biome.Meadows | Heightmap.Biome.Mountain | Heightmap.Biome.BlackForest | Heightmap.Biome.Plains
                        : Heightmap.Biome.Meadows | Heightmap.Biome.BlackForest | Heightmap.Biome.Plains;
                    // Pairs are (min, max); the two fir saplings fall through to (1, 2.5).
                    var sapling = id == "Oak_Sapling" ? (0.7f, 0.9f) : id == "Birch_Sapling" ? (0.5f, 1f) : id == "Beech_Sapling" ? (0.8f, 1.5f) : id == "PineTree_Sapling" ? (1.5f, 2.5f) : (1f, 2.5f);
                    (t.m_minScale, t.m_maxScale) = sapling;
                }
                // Reached only for this plugin's recipes with these ids, since they are not in the
                // vanilla list.
                if (id.StartsWith("AshlandsTree") || id.StartsWith("YggaShoot") || id == "SwampTree1")
                {
                    t.m_minScale = 0.5f; t.m_maxScale = 2f;
                    t.m_biome = id == "SwampTree1" ? Heightmap.Biome.Meadows | Heightmap.Biome.Swamp | Heightmap.Biome.BlackForest | Heightmap.Biome.Plains
                        : id.StartsWith("Ygga") ? Heightmap.Biome.Meadows | Heightmap.Biome.BlackForest | Heightmap.Biome.Plains | Heightmap.Biome.Mistlands
                        : Heightmap.Biome.Meadows | Heightmap.Biome.BlackForest | Heightmap.Biome.Plains | Heightmap.Biome.AshLands;
                }
                if (id is "Birch1_aut" or "Birch2_aut")
                {
                    t.m_minScale = 0.5f; t.m_maxScale = 1f; t.m_biome = Heightmap.Biome.Meadows | Heightmap.Biome.BlackForest | Heightmap.Biome.Plains;
                }
            }
            if (Plugin.Indoors.Value) t.m_destroyIfCantGrow = false;
            if (vine)
            {
                var listedVine = id is "VineAsh" or "VineGreen" or "VineAsh_sapling" or "VineGreen_sapling";
                // The four listed vines default to 1.8 for both distances; other vines keep their
                // own value unless the policy gives one.
                t.m_attachDistance = policy.Get("attach", listedVine ? 1.8f : t.m_attachDistance);
                t.m_growRadiusVines = policy.Get("vineRadius", listedVine ? 1.8f : t.m_growRadiusVines);
            }
            // A mask with every bit set stands for all biomes, here and below.
            if (ours && !Plugin.EnforceWild.Value) t.m_biome = (Heightmap.Biome)(-1);
            t.m_biome = (Heightmap.Biome)policy.Get("biomes", (int)t.m_biome);
            // A None mask would allow growth nowhere, so it is widened to all biomes as well.
            if (Live.AnyBiome(ours) || t.m_biome == Heightmap.Biome.None) t.m_biome = (Heightmap.Biome)(-1);
            if (Live.AnyBiome(ours) || !policy.Flag("shield", Plugin.Shield.Value)) t.m_tolerateHeat = t.m_tolerateCold = true;
            // Tilling is required only when neither NoTilling nor Indoors is on and the policy, or
            // the original flag, asks for it.
            t.m_needCultivatedGround = !Plugin.NoTilling.Value && !Plugin.Indoors.Value && policy.Flag("tilled", t.m_needCultivatedGround);
            t.m_growRadius = policy.Get("radius", t.m_growRadius) * Plugin.Radius.Value;
            var grow = policy.Get("grow", t.m_growTime);
            // If "grow" is set without "maxGrow", the maximum equals grow, which gives a fixed
            // time; for example grow 4000 with a multiplier of 0.5 gives 2000 for both.
            var max = policy.Get("maxGrow", policy.Has("grow") ? grow : t.m_growTimeMax);
            // Min keeps the growth time at or below the maximum; for example grow 5000, maxGrow
            // 3000 and a multiplier of 2 give 6000 and 6000.
            t.m_growTime = Math.Min(grow, max) * Plugin.GrowTime.Value;
            t.m_growTimeMax = max * Plugin.GrowTime.Value;
            // maxScale defaults to the larger of the current max and the configured minScale, and
            // minScale is then capped by it; for example a 0.5 to 1 range with minScale 1.5 ends
            // as 1.5 to 1.5.
            t.m_maxScale = policy.Get("maxScale", Math.Max(t.m_maxScale, policy.Get("minScale", 0)));
            t.m_minScale = Math.Min(policy.Get("minScale", t.m_minScale), t.m_maxScale);
            // Runs last so it overrides the biome, tilling and temperature choices made above.
            if (Growth.Unrestricted(t))
            {
                t.m_needCultivatedGround = t.m_destroyIfCantGrow = false; // no longer farming mechanics
                t.m_biome = (Heightmap.Biome)(-1);
                t.m_tolerateHeat = t.m_tolerateCold = true;
            }
            t.m_hoverOffset = policy.Get("offset", t.m_hoverOffset);
            if (t.TryGetComponent(out Piece piece)) Targets(piece, policy, true);
        }
        /// <summary>
        /// Sets both target flags from the "target" entry; the default is TargetCrops for growing
        /// plants and TargetPieces otherwise.
        /// </summary>
        internal static void Targets(Piece piece, Policy p, bool growing) =>
            piece.m_primaryTarget = piece.m_randomTarget = p.Flag("target", growing ? Plugin.TargetCrops.Value : Plugin.TargetPieces.Value);

        /// <summary>
        /// Sets regrowth for this plugin's pickables; live also starts or stops the repeating
        /// respawn check on a running instance.
        /// </summary>
        internal static void Respawn(Pickable pick, Policy p, bool live)
        {
            // Read before the restore, so it reflects the time the current timer state was set up
            // under.
            var old = pick.m_respawnTimeMinutes;
            originalSchedule.GetValue(pick, _ => { var defaults = (pick.m_respawnTimeMinutes, pick.m_hideWhenPicked); return () => (pick.m_respawnTimeMinutes, pick.m_hideWhenPicked) = defaults; })();
            var original = pick.m_respawnTimeMinutes;
            var hide = pick.m_hideWhenPicked;
            // Regrow replaces the original only when both are positive, so a one-shot pickable
            // stays one-shot unless the policy sets minutes; for example original 0 with Regrow
            // 120 gives 0.
            var fallback = Plugin.Regrow.Value > 0 && original > 0 ? Plugin.Regrow.Value : original;
            var minutes = p.Get("minutes", fallback);
            // Pickables that Vineyard.Legacy reports keep their original time instead of becoming
            // one-shot.
            if (minutes <= 0 && Vineyard.Legacy(pick)) minutes = original;
            pick.m_respawnTimeMinutes = minutes;
            if (minutes <= 0) pick.m_hideWhenPicked = null;
            // The timer changes only on a live instance whose respawn state flips between on and
            // off; same-sign changes keep it as it is.
            if (!live || (old > 0) == (minutes > 0)) return;
            if (minutes > 0)
            {
                // Runs every 60 seconds after a one-second delay; the IsInvoking check avoids a
                // second schedule.
                if (!pick.IsInvoking("UpdateRespawn")) pick.InvokeRepeating("UpdateRespawn", 1f, 60);
            }
            else
            {
                pick.CancelInvoke("UpdateRespawn");
                if (pick.GetPicked()) pick.SetPicked(false); // reveal depleted, non-respawning props
                // SetPicked no longer reaches the hide object dropped above, so it is shown here.
                if (hide) hide.SetActive(true);
            }
        }

        /// <summary>Yield and respawn rules for wild forage; the original values are kept in the natural table.</summary>
        internal static void Wild(Pickable pick)
        {
            // Restore runs before every check, so disabling WildRules, or a pickable failing a
            // check, leaves it with its original values.
            if (natural.TryGetValue(pick, out var restore)) restore();
            // Only respawning wild plants that drop an item are changed.
            if (!Plugin.WildRules.Value || !pick.m_itemPrefab || pick.m_respawnTimeMinutes <= 0 || !Sprout.WildPlant(pick)) return;
            var id = Utils.GetPrefabName(pick.gameObject);
            if (HammerCatalogue.IsHammer(id)) return;
            // restore is null only on the first visit; later calls reuse the first captured
            // defaults.
            if (restore == null)
            {
                var defaults = (pick.m_amount, pick.m_respawnTimeMinutes, pick.m_extraDrops);
                natural.Add(pick, () => (pick.m_amount, pick.m_respawnTimeMinutes, pick.m_extraDrops) = defaults);
            }
            var wild = Live.Specific(id);
            var amount = (int)wild.Get("wildYield", Plugin.WildYield.Value);
            var minutes = wild.Get("wildMinutes", Plugin.WildMinutes.Value);
            // Zero or negative settings leave the original amount or time.
            if (amount > 0)
            {
                pick.m_amount = amount;
                // Fiddlehead's extra drops are emptied so the set amount is the whole yield.
                if (id == "Pickable_Fiddlehead") pick.m_extraDrops = new DropTable();
            }
            if (minutes > 0) pick.m_respawnTimeMinutes = minutes;
        }

        /// <summary>
        /// Undoing and removing the Wild entry first means the two rule sets never stack, and reset
        /// captures unmodified values.
        /// </summary>
        internal static void Harvest(Pickable pick, string id)
        {
            if (!pick.m_itemPrefab) return;
            if (natural.TryGetValue(pick, out var wild))
            {
                wild();
                natural.Remove(pick);
            }
            reset.GetValue(pick, p =>
            {
                var original = (pick.m_amount, pick.m_extraDrops, pick.m_hoverOffset, pick.m_harvestable);
                var respawn = pick.m_respawnTimeMinutes;
                return () =>
                {
                    // Pickables from this plugin are left out here because Respawn restores their
                    // time from its own table.
                    if (!Catalogue.Ours(p.gameObject)) pick.m_respawnTimeMinutes = respawn;
                    (pick.m_amount, pick.m_extraDrops, pick.m_hoverOffset, pick.m_harvestable) = original;
                };
            })();
            if (!Live.Applies(id)) return;
            var policy = Live.For(id);
            var ours = Catalogue.Ours(pick.gameObject);
            // Runs first so the check below sees the new respawn time.
            if (ours) Respawn(pick, policy, true);
            int resource;
            // Respawning pickables use Yield, with Fiddlehead set to 3 when Yield is 0; one-shot
            // ones use Seeds when the item name ends in "Seeds" and Crops otherwise; this plugin's
            // own one-shot pickables start at 0.
            if (pick.m_respawnTimeMinutes > 0)
            {
                if (!ours)
                {
                    var minutes = policy.Get("minutes", Plugin.Regrow.Value > 0 ? Plugin.Regrow.Value : pick.m_respawnTimeMinutes);
                    if (minutes > 0) pick.m_respawnTimeMinutes = minutes;
                }
                pick.m_harvestable = true;
                resource = Plugin.Yield.Value;
                if (id == "Pickable_Fiddlehead" && resource == 0) resource = 3;
            }
            else resource = Catalogue.Ours(pick.gameObject) ? 0 : pick.m_itemPrefab.name.EndsWith("Seeds", StringComparison.Ordinal) ? Plugin.Seeds.Value : Plugin.Crops.Value;
            // A result of zero or less leaves the restored amount.
            resource = (int)policy.Get("yield", resource);
            if (resource > 0)
            {
                pick.m_amount = resource;
                // These also have extra drops; an amount setting supersedes them whether set above or in a resource rule
                if (id is "Pickable_Fiddlehead" or "sapling_magecap" or "sapling_jotunpuffs") pick.m_extraDrops = new DropTable();
            }
            pick.m_hoverOffset = policy.Get("offset", pick.m_hoverOffset);
            Sprout.Refresh(pick);
        }

        /// <summary>
        /// Maps a tree prefab name to the sapling id used for its policy and the seed item expected
        /// in its drops; a null seed means any item ending in "Seeds" or "Cone" matches.
        /// </summary>
        private static (string, string) Species(string model) => model switch
        {
            "Beech1" => ("Beech_Sapling", "BeechSeeds"),
            "Oak1" => ("Oak_Sapling", "Acorn"),
            "Pinetree_01" => ("PineTree_Sapling", "PineCone"),
            "FirTree" => ("FirTree_Sapling", "FirCone"),
            "FirTree_big" => ("FirTree_big_Sapling", "FirConeFrost"),
            "Birch1" or "Birch2" => ("Birch_Sapling", "BirchSeeds"),
            "Birch1_aut" or "Birch2_aut" => (model, "BirchSeeds"),
            "SwampTree1" => (model, "AncientSeed"),
            _ => (model, null)
        };
        /// <summary>
        /// A non-null plantedId marks a tree grown from a sapling; its policy applies, and
        /// TreeSeeds sets the minimum seed stack.
        /// </summary>
        internal static void Tree(TreeBase tree, string plantedId)
        {
            var (model, seed) = Species(Utils.GetPrefabName(tree.gameObject));
            // Wild trees get a policy only when SeedOverrides is on, looked up by the mapped
            // sapling id.
            var p = plantedId != null || Plugin.SeedOverrides.Value ? Live.For(plantedId ?? model) : Policy.Empty;
            bool drops = p.ChangesSeeds || (Plugin.SeedOverrides.Value && seed != null), standing = plantedId != null;
            int floor = standing ? Plugin.TreeSeeds.Value : 0;
            // Restoring before the early return means disabled rules put the original table back.
            if (reset.TryGetValue(tree, out var restore)) restore();
            if (!Live.Applies(plantedId) || (!drops && floor == 0)) return;
            var original = tree.m_dropWhenDestroyed;
            if (restore == null) reset.Add(tree, () => tree.m_dropWhenDestroyed = original);
            // The drop list is replaced by a new list with the same entries, so adding or
            // replacing entries leaves original.m_drops unchanged.
            var table = original.Clone();
            table.m_drops = new List<DropTable.DropData>(original.m_drops);
            var match = table.m_drops.FindIndex(d => d.m_item && (d.m_item.name == seed || (seed == null && (d.m_item.name.EndsWith("Seeds") || d.m_item.name.EndsWith("Cone")))));
            // With only a floor to apply, a table with no seed entry is left as it is.
            if (!drops && match < 0) return;
            var data = match >= 0 ? table.m_drops[match] : new DropTable.DropData();
            if (drops)
            {
                var name = p.Seed ?? seed;
                // If the item lookup throws, the method returns before assigning the table, so the
                // tree keeps its restored drops.
                if (name != null) try { data.m_item = Catalogue.Item(name).gameObject; }
                    catch (Exception e) { Plugin.Log.LogWarning(e.Message); return; }
                // Defaults are a 0.5 chance, 1 to 3 rolls and weight 1; rollMax is raised to at
                // least rollMin.
                table.m_dropChance = p.Get("chance", 0.5f);
                table.m_dropMin = (int)p.Get("rollMin", 1);
                table.m_dropMax = Math.Max(table.m_dropMin, (int)p.Get("rollMax", 3));
                table.m_oneOfEach = p.Flag("unique", false);
                data.m_weight = p.Get("weight", 1);
            }
            if (data.m_item)
            {
                // The stack defaults to floor to floor when a floor is set, otherwise 1 to 2; max
                // is raised to min, so seedMin 3 with seedMax 1 gives 3 to 3.
                data.m_stackMin = (int)p.Get("seedMin", floor > 0 ? floor : 1);
                data.m_stackMax = Math.Max(data.m_stackMin, (int)p.Get("seedMax", floor > 0 ? floor : 2));
                // Replaces the matched entry in place, or appends a new one.
                if (match < 0) table.m_drops.Add(data); else table.m_drops[match] = data;
            }
            tree.m_dropWhenDestroyed = table;
        }
    }
}
