// Jobs 4 (Planting), 5 (Growth), 6 (Harvest), 7 (Removal), 8 (Hover timers) and 10 (No-cost planting),
// each through the game's own flow (placing with the cultivator, Plant.Start and Grow, Pickable.Interact and
// respawn, removing with the cultivator, hover texts), then the garden rules they rest on. Everything is
// placed at x 1000..1900, with the player and camera moved beside it (raycasts reach 50 m); each test puts
// back what it moved.
using System;
using System.Collections.Generic;
using System.Linq;
using Ellavex.ValhAllFlora;
using Example;
using StandIn;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>
    /// xUnit builds a new instance for each test and calls Dispose after it, so the readonly fields
    /// below snapshot the player, camera, clock, stamina and tool durability just before each test,
    /// and Dispose puts them back.
    /// </summary>
    public class GardenTests : IDisposable
    {
        /// <summary>
        /// ZDO keys, hashed with the game's stable hash, under which a placed piece carries its
        /// planted tag, its species name and the price receipt that the assertions read.
        /// </summary>
        static readonly int Planted = "Ellavex.WildGrove.planted".GetStableHashCode(), Species = "Ellavex.WildGrove.species".GetStableHashCode(),
            Receipt = "Ellavex.WildGrove.paid".GetStableHashCode();
        static Player Me => World.Player;
        static Inventory Bag => Me.GetInventory();

        /// <summary>
        /// These initialisers run per instance, so each test starts from its own snapshot and never
        /// from the values a previous test left.
        /// </summary>
        readonly Vector3 stand = Me.transform.position, eye = GameCamera.instance.transform.position;
        readonly DateTime time = ZNet.instance.m_time;
        readonly float stamina = Me.m_stamina, durability = Me.GetRightItem().m_durability;
        /// <summary>
        /// Item name to the count held before the first Give of that item in this test; Dispose
        /// uses it to undo every gift, spend and harvest together.
        /// </summary>
        readonly Dictionary<string, int> stock = new Dictionary<string, int>();

        /// <summary>
        /// Reading World.Ground once here makes it evaluate before the first instance is built and
        /// its field initialisers read World.Player; the string is discarded.
        /// </summary>
        static GardenTests() => World.Ground.ToString();

        public void Dispose()
        {
            // Sweep runs first, so pieces, trees and drops left in the reserved strip are gone
            // before the bag and player state are restored.
            Sweep();
            // Removing whatever is held, then adding the recorded count, resets the item whatever
            // happened in between: held 3 wood, given 2, spent 2, the bag holds 3, so 3 are
            // removed and 3 added back.
            foreach (var item in stock) { Bag.RemoveItem(item.Key, Bag.CountItems(item.Key)); Bag.AddItem(item.Key, item.Value); }
            (Me.transform.position, GameCamera.instance.transform.position, ZNet.instance.m_time) = (stand, eye, time);
            (Me.m_stamina, Me.GetRightItem().m_durability) = (stamina, durability);
        }

        /// <summary>Adds to the player's inventory; Dispose puts the count back.</summary>
        void Give(string item, int amount)
        {
            // Only the first Give of an item records a count, so two gifts of the same item still
            // restore the count from before both.
            if (!stock.ContainsKey(item)) stock[item] = Bag.CountItems(item);
            Bag.AddItem(item, amount);
        }

        /// <summary>Places the piece at x and runs a frame, so its Start has run.</summary>
        static GameObject Sow(string piece, float x)
        {
            // Pieces go on the x axis at y 0 and z 0; a refused placement comes back as null,
            // which the no-build-zone test relies on.
            var placed = World.Place(piece, new Vector3(x, 0, 0));
            Host.Frame();
            return placed;
        }

        /// <summary>Destroys what lies at the reserved positions (placed pieces, grown trees, drops).</summary>
        static void Sweep()
        {
            // Only root objects strictly between x 999 and 1901 are destroyed, and the ground,
            // player and camera are skipped by name because tests move them into that strip.
            foreach (var o in Host.Roots.Where(o => o != World.Ground && o != Me.gameObject && !o.GetComponent<GameCamera>() && o.transform.position.x > 999 && o.transform.position.x < 1901)) UnityEngine.Object.Destroy(o);
        }

        static ZDO Data(GameObject placed) => placed.GetComponent<ZNetView>().GetZDO();
        /// <summary>
        /// Any component that is not a Plant is cast to Pickable, so passing anything else throws
        /// InvalidCastException.
        /// </summary>
        static string Hover(Component c) => c is Plant plant ? plant.GetHoverText() : ((Pickable)c).GetHoverText();
        /// <summary>
        /// Only the network clock moves and no frame runs, so tests follow Wait with Host.Frame
        /// when an update must notice the new time.
        /// </summary>
        static void Wait(double minutes) => ZNet.instance.m_time = ZNet.instance.m_time.AddMinutes(minutes);

        [Fact]
        public void PlantingTagsThePieceAndPaysItsPrice()
        {
            // The count is read after the gift, so the 2 wood placed in the bag are the ones the
            // bush's price of Wood:2 must take.
            Give("$item_wood", 2);
            int wood = Bag.CountItems("$item_wood");
            using (World.Set(Plugin.Refund, true))
            using (World.Set(Catalogue.Scales[World.Piece("WG_Plant_Bush01")], 1.5f))
            {
                var bush = Sow("WG_Plant_Bush01", 1000);
                Assert.True(Data(bush).GetBool(Planted));
                Assert.Equal("Bush01", Data(bush).GetString(Species));
                Assert.Equal("Wood:2", Data(bush).GetString(Receipt));
                Assert.Equal(1.5f, bush.transform.localScale.x);
            }
            Assert.Equal(wood - 2, Bag.CountItems("$item_wood"));
            // Stamina and durability are compared with the values captured at construction:
            // placing costs 5 stamina and 1 point of cultivator durability.
            Assert.Equal(stamina - 5, Me.m_stamina);
            Assert.Equal(durability - 1, Me.GetRightItem().m_durability);
        }

        [Fact]
        public void NoCostPlantingSpendsNothingAndWritesNoReceipt()
        {
            Give("$item_wood", 2);
            int wood = Bag.CountItems("$item_wood");
            // The toggle is flipped back in finally, so a failing assertion cannot leave free
            // placement on for later tests.
            Me.ToggleNoPlacementCost();
            try
            {
                using (World.Set(Plugin.Refund, true))
                    Assert.Equal("", Data(Sow("WG_Plant_Bush01", 1050)).GetString(Receipt));
            }
            finally { Me.ToggleNoPlacementCost(); }
            Assert.Equal(wood, Bag.CountItems("$item_wood"));
            Assert.Equal(stamina, Me.m_stamina);
            Assert.Equal(durability, Me.GetRightItem().m_durability);
        }

        [Fact]
        public void GrowthTunesTheSaplingAndCarriesItsTagsAndSizeToTheTree()
        {
            // Enough seeds are given for the two saplings placed below.
            Give("$item_birchseeds", 30);
            using (World.Set(Catalogue.Scales[World.Piece("WG_Plant_Birch1")], 1.3f))
            {
                var plant = Sow("WG_Plant_Birch1", 1100).GetComponent<Plant>();
                // The roof piece sits 3 m above x 1110 and covers only the second sapling; the
                // first one, 10 m away, stays in the open.
                var roof = new GameObject("Roof").AddComponent<Piece>();
                roof.transform.position = new Vector3(1110, 3, 0);
                var roofed = Sow("WG_Plant_Birch1", 1110).GetComponent<Plant>();
                // Start tuned the catalogue's tree sapling: 3000 s and 2 m of clearance.
                Assert.Equal((3000f, 2f), (plant.m_growTime, plant.m_growRadius));
                // The roots are recorded before growth, so the grown tree can be found as the
                // single new root that has a TreeBase.
                var before = Host.Roots.ToHashSet();
                // 51 minutes is 3060 s, just past the 3000 s grow time; the frames then let the
                // plants' updates run and the open sapling turn into a tree.
                Wait(51);
                Host.Frame(11);
                // A destroyed Unity object compares as false, so this shows the open sapling was
                // replaced, while the roofed one survives reporting NoSun.
                Assert.False(plant);
                Assert.True(roofed && roofed.GetStatus() == Plant.Status.NoSun);
                var tree = Host.Roots.Single(o => !before.Contains(o) && o.GetComponent<TreeBase>());
                // The tree's scale is compared to 3 decimal places against the 1.3 set for the
                // sapling.
                Assert.Equal(1.3f, tree.transform.localScale.x, 3);
                Assert.True(Data(tree).GetBool(Planted));
                Assert.Equal("Birch1", Data(tree).GetString(Species));
            }
        }

        [Fact]
        public void HarvestGivesThePlantedYieldShowsTheShootAndRegrowsOnTime()
        {
            Give("$item_mushroom", 3);
            using (World.Set(Plugin.Yield, 3))
            using (World.Set(Plugin.Regrow, 10f))
            {
                var crop = Sow("WG_Plant_Pickable_Mushroom", 1150).GetComponent<Pickable>();
                // The regrow setting is applied when the patch starts, so the placed patch already
                // respawns in 10 minutes.
                Assert.Equal(10f, crop.m_respawnTimeMinutes);
                int before = Bag.CountItems("$item_mushroom");
                Assert.True(crop.Interact(Me, false, false));
                Assert.Equal(before + 3, Bag.CountItems("$item_mushroom"));
                // While the patch is picked, its regrowth model child is shown in place of the
                // harvested one.
                var shoot = crop.transform.Find("VAF_RegrowthModel").gameObject;
                Assert.True(shoot.activeSelf);
                // After 9 of the 10 minutes the patch is still picked; 2 more minutes make 11,
                // past the respawn time, so the patch is back and the shoot is hidden again.
                Wait(9);
                Host.Frame(61);
                Assert.True(crop.GetPicked());
                Wait(2);
                Host.Frame(61);
                Assert.False(crop.GetPicked() || shoot.activeSelf);
                // Made one-shot while picked, the patch shows its model again and gives its own yield of 1 once more.
                Assert.True(crop.Interact(Me, false, false));
                // Overrides entries are joined with " / ", so appending one for this species
                // leaves the existing entries in force.
                using (World.Set(Plugin.Overrides, Plugin.Overrides.Value + " / Pickable_Mushroom minutes=0"))
                {
                    Assert.True(crop.transform.Find("model").gameObject.activeSelf);
                    Assert.True(crop.Interact(Me, false, false));
                    Assert.Equal(before + 7, Bag.CountItems("$item_mushroom"));
                }
            }
        }

        [Fact]
        public void RemovalHarvestsAndRefundsThePriceLessTheHarvest()
        {
            Give("$item_raspberry", 5);
            using (World.Set(Plugin.Refund, true))
            {
                // Raspberries are given to pay the bush's price of 5; removing it puts 1 harvested
                // berry in the bag and drops the remaining 4 as the refund.
                var bush = Sow("WG_Plant_RaspberryBush", 1200);
                int before = Bag.CountItems("$item_raspberry");
                Assert.True(World.Remove(bush));
                Assert.Equal(before + 1, Bag.CountItems("$item_raspberry"));
                Assert.Equal(4, World.Dropped("Raspberry"));
            }
        }

        [Fact]
        public void HoverShowsGrowthAndHarvestTimersInTimeAndPercent()
        {
            Give("$item_birchseeds", 30);
            Give("$item_raspberry", 5);
            // Seasons are off here, so the hover texts are compared without any seasonal change.
            using (World.Set(Plugin.UseSeasons, false))
            {
                Plant plant;
                using (World.Set(Catalogue.Scales[World.Piece("WG_Plant_Birch1")], 1.3f)) plant = Sow("WG_Plant_Birch1", 1250).GetComponent<Plant>();
                // The 1.3 scale reads as 130 % on the sapling's hover.
                Assert.Contains(Plugin.Text("size") + " · 130 %", Hover(plant));
                var bush = Sow("WG_Plant_RaspberryBush", 1260).GetComponent<Pickable>();
                // An unpicked bush has no next-harvest timer; the timer only appears after it is
                // picked.
                Assert.DoesNotContain(Plugin.Text("next"), Hover(bush));
                bush.Interact(Me, false, false);
                // 12.5 of the birch's 50 minutes leaves 37 min 30 s, which is 25 %; the bush's 300
                // minutes leave 287.5, shown truncated as 4 h 47 min, and 12.5 / 300 is about 4 %.
                Wait(12.5);
                Assert.Contains(Plugin.Text("growth") + " · <color=#FF9E1E>37 min 30 s</color>", Hover(plant));
                Assert.Contains(Plugin.Text("next") + " · <color=#FF5E34>4 h 47 min</color>", Hover(bush));
                using (World.Set(Plugin.Percent, true))
                using (World.Set(Plugin.Palette, false))
                {
                    Assert.EndsWith(Plugin.Text("growth") + " · 25 %", Hover(plant));
                    Assert.EndsWith(Plugin.Text("next") + " · 4 %", Hover(bush));
                }
            }
        }

        [Fact]
        public void ReceiptFollowsRecoverResourcesExceptForVinesAndFreeBuilding()
        {
            Give("$item_wood", 10);
            using (World.Set(Plugin.Refund, false))
            {
                // With the refund off, an ordinary bush writes no receipt, but vines still record
                // Wood:4 and give those 4 wood back when removed.
                Assert.Equal("", Data(Sow("WG_Plant_Bush01", 1300)).GetString(Receipt));
                var vines = Sow("WG_Plant_vines", 1310);
                Assert.Equal("Wood:4", Data(vines).GetString(Receipt));
                Assert.True(World.Remove(vines));
                Assert.Equal(4, World.Dropped("Wood"));
            }
            // The global key is removed in finally so the free-building world state does not leak
            // into other tests.
            ZoneSystem.instance.SetGlobalKey("NoBuildCost");
            try
            {
                using (World.Set(Plugin.Refund, true))
                    Assert.Equal("", Data(Sow("WG_Plant_Bush01", 1320)).GetString(Receipt));
            }
            finally { ZoneSystem.instance.m_globalKeys.Remove("NoBuildCost"); }
        }

        [Fact]
        public void HarvestOnRemovalFollowsItsSettingsAndTheSkillBonus()
        {
            Give("$item_raspberry", 15);
            // The bonus chance is 1: the skill adds one raspberry, but only the plain yield leaves the refund.
            using (World.Set(Plugin.Refund, true))
                foreach (var (reap, skill, picked, refund) in new[] { (true, true, 2, 4), (true, false, 1, 4), (false, true, 0, 5) })
                    using (World.Set(Plugin.Reap, reap))
                    using (World.Set(Plugin.Bonus, skill))
                    {
                        var bush = Sow("WG_Plant_RaspberryBush", 1350);
                        // A bonus chance of 1 makes the skill bonus certain, so the counts in each
                        // row are exact.
                        bush.GetComponent<Pickable>().m_maxLevelBonusChance = 1;
                        int before = Bag.CountItems("$item_raspberry");
                        Assert.True(World.Remove(bush));
                        Assert.Equal((picked, refund), (Bag.CountItems("$item_raspberry") - before, World.Dropped("Raspberry")));
                        // Each round clears its bush and its drops, so the next bush at the same x
                        // and the next Dropped count start from nothing.
                        Sweep();
                    }
        }

        [Fact]
        public void RoofSpacingAndSupportChecksGiveWayToTheGardenRules()
        {
            Give("$item_birchseeds", 30);
            Give("$item_vineberry", 3);
            var roof = new GameObject("Roof").AddComponent<Piece>();
            roof.transform.position = new Vector3(1400, 3, 0);
            Plant roofed, crowded, vine;
            // The roofed sapling sits under the roof at 1400, the crowded one stands 1 m from
            // another birch inside its 2 m radius, and the vine has nothing to attach to.
            using (World.Set(Plugin.Indoors, true)) roofed = Sow("WG_Plant_Birch1", 1400).GetComponent<Plant>();
            Sow("WG_Plant_Birch1", 1410);
            crowded = Sow("WG_Plant_Birch1", 1411).GetComponent<Plant>();
            vine = Sow("WG_Plant_VineGreen", 1420).GetComponent<Plant>();
            // Each plant's health is updated with no elapsed time, then all three statuses are
            // read together as one tuple.
            void Check(Plant.Status under, Plant.Status near, Plant.Status loose)
            {
                foreach (var plant in new[] { roofed, crowded, vine }) plant.UpdateHealth(0);
                Assert.Equal((under, near, loose), (roofed.GetStatus(), crowded.GetStatus(), vine.GetStatus()));
            }
            Check(Plant.Status.NoSun, Plant.Status.NotEnoughSpace, Plant.Status.NoAttachPiece);
            // Each setting lifts only its own rule: NoRoof clears NoSun, NoSpace clears crowding,
            // Indoors clears both, and Anywhere also clears the missing attach piece.
            using (World.Set(Plugin.NoRoof, true)) Check(Plant.Status.Healthy, Plant.Status.NotEnoughSpace, Plant.Status.NoAttachPiece);
            using (World.Set(Plugin.NoSpace, true)) Check(Plant.Status.NoSun, Plant.Status.Healthy, Plant.Status.NoAttachPiece);
            using (World.Set(Plugin.Indoors, true)) Check(Plant.Status.Healthy, Plant.Status.Healthy, Plant.Status.NoAttachPiece);
            using (World.Set(Plugin.Anywhere, true)) Check(Plant.Status.Healthy, Plant.Status.Healthy, Plant.Status.Healthy);
            Assert.False(roofed.Grow().GetComponent<StaticPhysics>().m_fall);
            Assert.True(crowded.Grow().GetComponent<StaticPhysics>().m_fall);
        }

        [Fact]
        public void PlantedTreesGetTheSeedStackAndWildTreesOnlyWithOverrideSeeds()
        {
            Give("$item_birchseeds", 30);
            using (World.Set(Plugin.TreeSeeds, 4))
            {
                var planted = Sow("WG_Plant_Birch2", 1450).GetComponent<Plant>().Grow().GetComponent<TreeBase>();
                var wild = UnityEngine.Object.Instantiate(Scene.Prefab("Birch2"), new Vector3(1460, 0, 0), Quaternion.identity).GetComponent<TreeBase>();
                (int, int) Seeds(TreeBase tree) => tree.m_dropWhenDestroyed.m_drops.Where(d => d.m_item.name == "BirchSeeds").Select(d => (d.m_stackMin, d.m_stackMax)).Single();
                // The seed stack setting of 4 reaches only the planted tree; the wild tree keeps
                // its 1 to 1 stack.
                Assert.Equal((4, 4), Seeds(planted));
                Assert.Equal((1, 1), Seeds(wild));
                using (World.Set(Plugin.SeedOverrides, true))
                using (World.Set(Plugin.Overrides, Plugin.Overrides.Value + " / Birch_Sapling seedMin=2 seedMax=5 chance=1"))
                {
                    Assert.Equal((2, 5), Seeds(wild));
                    Assert.Equal(1f, wild.m_dropWhenDestroyed.m_dropChance);
                }
                // Once the override and SeedOverrides settings end, the same wild tree reads 1 to
                // 1 again, so the drops are taken from the current settings and not fixed at
                // spawn.
                Assert.Equal((1, 1), Seeds(wild));
            }
        }

        [Fact]
        public void WildOverridesChangeWildHarvestsOnly()
        {
            Give("$item_raspberry", 5);
            var wild = UnityEngine.Object.Instantiate(Scene.Prefab("RaspberryBush"), new Vector3(1500, 0, 0), Quaternion.identity).GetComponent<Pickable>();
            var planted = Sow("WG_Plant_RaspberryBush", 1510).GetComponent<Pickable>();
            using (World.Set(Plugin.WildRules, true))
            using (World.Set(Plugin.WildYield, 4))
            using (World.Set(Plugin.WildMinutes, 30))
            {
                // The wild rules change only the wild bush; the planted one keeps its yield of 1
                // and its 300 minutes.
                Assert.Equal((4, 30f), (wild.m_amount, wild.m_respawnTimeMinutes));
                Assert.Equal((1, 300f), (planted.m_amount, planted.m_respawnTimeMinutes));
                // The species entry's wildYield of 2 wins over the general wild yield of 4 for
                // this bush.
                using (World.Set(Plugin.Overrides, Plugin.Overrides.Value + " / RaspberryBush wildYield=2"))
                {
                    int before = Bag.CountItems("$item_raspberry");
                    wild.Interact(Me, false, false);
                    Assert.Equal(before + 2, Bag.CountItems("$item_raspberry"));
                }
            }
            // With the wild settings ended, the wild bush returns to its usual yield and respawn
            // time.
            Assert.Equal((1, 300f), (wild.m_amount, wild.m_respawnTimeMinutes));
        }

        [Fact]
        public void PlantAnywherePlacesInNoBuildZonesAndFreesThatPlantsRemoval()
        {
            Give("$item_wood", 6);
            // This bush is placed before the no-build zone exists, so it stands inside the zone's
            // area without Plant Anywhere.
            var kept = Sow("WG_Plant_Bush01", 1610);
            var zone = new GameObject("Zone").AddComponent<Location>();
            zone.transform.position = new Vector3(1600, 0, 0);
            // Inside the Location's area, placement is refused unless Plant Anywhere is on.
            Assert.Null(Sow("WG_Plant_Bush01", 1600));
            GameObject free;
            using (World.Set(Plugin.Anywhere, true)) free = Sow("WG_Plant_Bush01", 1600);
            Assert.NotNull(free);
            // Only the plant placed through Plant Anywhere may be removed; the bush placed
            // normally near the zone is refused.
            Assert.False(World.Remove(kept));
            Assert.True(World.Remove(free));
        }

        [Fact]
        public void RemovalKeepsFloraAndToolsApartAndClearsWildDebrisOnRequest()
        {
            Give("$item_wood", 2);
            var bush = Sow("WG_Plant_Bush01", 1700);
            using (World.Set(Plugin.CanRemoveFlora, false)) Assert.False(World.Remove(bush));
            // With the hammer equipped the cultivator's flora removal does not apply; the
            // cultivator is equipped again in finally.
            Me.EquipItem(Scene.Hammer.m_itemData);
            try { Assert.False(World.Remove(bush)); }
            finally { Me.EquipItem(Scene.Cultivator.m_itemData); }
            var branch = UnityEngine.Object.Instantiate(Scene.Prefab("Pickable_Branch"), new Vector3(1700, 0, 2), Quaternion.identity);
            Assert.False(World.Remove(branch));
            // Wild debris such as a branch can be removed only while the debris setting is on.
            using (World.Set(Plugin.Debris, true)) Assert.True(World.Remove(branch));
        }
    }
}
