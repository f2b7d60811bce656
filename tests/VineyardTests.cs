// Job 19 (Wall vines: snap points, fruit, empty start, wood refund) and the vine part of job 18 (the
// companion hammer's vine piece refused while the wall vine is on; its vine pickables take this tool's yield).
using System.Linq;
using Ellavex.ValhAllFlora;
using Example;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Places the wall vine and the companion hammer's vine as a player would, each test at its own
    /// x so leftovers stay out of another's aim. It checks snap points, fruit, removal drops and
    /// species overrides, and that the hammer piece is refused while Misc is on.
    /// </summary>
    public class VineyardTests
    {
        /// <summary>
        /// Runs World's one-time start before any test here.
        /// </summary>
        static VineyardTests() => World.Ground.ToString();

        /// <summary>
        /// Counts only usable snap points, children named _snappoint that are active and tagged
        /// snappoint, so a point switched off by a setting drops out while still present.
        /// </summary>
        static int Points(GameObject vine) => vine.transform.Cast<Transform>().Count(t => t.name == "_snappoint" && t.gameObject.activeSelf && t.CompareTag("snappoint"));

        static GameObject PlaceVine(float x, Collider wall = null, Vector3? facing = null)
        {
            // Four wood covers the placement cost, which is also what a removal is expected to
            // drop back.
            World.Player.GetInventory().AddItem("$item_wood", 4);
            return World.Place("WG_Plant_vines", new Vector3(x, 0, 0), wall, facing);
        }

        [Fact]
        public void WallVineSnapsFruitsStartsEmptyAndRefundsWood()
        {
            var template = World.Piece("WG_Plant_vines").gameObject;
            Assert.Equal(4, Points(template));
            // It hangs on a wall's side, not on a floor's top.
            var wall = new GameObject("Wall").AddComponent<Piece>().gameObject.AddComponent<BoxCollider>();
            wall.transform.position = new Vector3(5000, 0, 0);
            // With the default upward facing the aim hits the wall's top, so nothing is placed.
            Assert.Null(PlaceVine(5000, wall));
            var vine = PlaceVine(5000, wall, Vector3.right);
            UnityEngine.Object.Destroy(wall.gameObject);
            Assert.NotNull(vine);
            Assert.Equal(4, Points(vine));
            // Turning off either Snap or PersonalSnap alone hides all four points on the template
            // and the placed vine without deleting them, and disposing restores them.
            foreach (var setting in new[] { Plugin.Snap, Plugin.PersonalSnap })
                using (World.Set(setting, false))
                {
                    Assert.Equal(0, Points(template));
                    Assert.Equal(0, Points(vine));
                    Assert.Equal(4, vine.transform.Cast<Transform>().Count(t => t.name == "_snappoint"));
                }
            Assert.Equal(4, Points(vine));

            var fruit = vine.GetComponent<Pickable>();
            Assert.Equal("Vineberry", fruit.m_itemPrefab.name);
            Assert.Equal(2, fruit.m_amount);
            Assert.Equal(120, fruit.m_respawnTimeMinutes);
            // Picked means the vine starts with no fruit.
            Assert.True(fruit.GetPicked());

            // Refund is off, yet the wall vine still returns its four wood and, being empty, no
            // berries.
            Assert.False(Plugin.Refund.Value);
            Assert.True(World.Remove(vine));
            Assert.Equal(4, World.Dropped("Wood"));
            Assert.Equal(0, World.Dropped("Vineberry"));
        }

        [Fact]
        public void SpeciesOptionsOverrideTheWallVineDefaults()
        {
            // The vines species line overrides both defaults, so the vine starts with fruit and
            // drops no wood.
            using (World.Set(Plugin.Overrides, Policy.Replace(Plugin.Overrides.Value, "vines", "empty=0 refund=0")))
            {
                var vine = PlaceVine(5100);
                Assert.False(vine.GetComponent<Pickable>().GetPicked());
                Assert.True(World.Remove(vine));
                Assert.Equal(0, World.Dropped("Wood"));
            }
        }

        [Fact]
        public void HammerVinePieceIsRefusedWhileTheWallVineIsOn()
        {
            var hammerVine = World.Piece("ZFWC_vines");
            Assert.True(Vineyard.Replaced(hammerVine));
            // The finally re-equips the cultivator that the other tests place with.
            World.Player.EquipItem(Scene.Hammer.m_itemData);
            try
            {
                var inventory = World.Player.GetInventory();
                inventory.AddItem("$item_wood", 2);
                int wood = inventory.CountItems("$item_wood");
                Assert.Null(World.Place("ZFWC_vines", new Vector3(5200, 0, 0)));
                // A refused placement leaves the wood count unchanged.
                Assert.Equal(wood, inventory.CountItems("$item_wood"));
                using (World.Set(Plugin.Misc, false))
                {
                    Assert.False(Vineyard.Replaced(hammerVine));
                    var placed = World.Place("ZFWC_vines", new Vector3(5300, 0, 0));
                    Assert.NotNull(placed);
                    Object.Destroy(placed);
                }
            }
            finally { World.Player.EquipItem(Scene.Cultivator.m_itemData); }
        }

        [Fact]
        public void HammerVinePickablesTakeTheVineYield()
        {
            using (World.Set(Plugin.Overrides, Policy.Replace(Plugin.Overrides.Value, "VineGreen", "yield=5 minutes=30")))
            {
                var spawned = new[] { "ZFWC_vinegreen", "ZFWC_vineash", "VineGreen" }
                    .Select((name, i) => Object.Instantiate(Scene.Prefab(name), new Vector3(5400 + 10 * i, 0, 0), Quaternion.identity).GetComponent<Pickable>()).ToArray();
                try
                {
                    // Both companion pickables count as legacy and VineGreen does not; only
                    // ZFWC_vinegreen takes the override's 5 per pick and 30 minutes.
                    Assert.Equal(new[] { true, true, false }, spawned.Select(Vineyard.Legacy));
                    Assert.Equal(new[] { 5, 2, 2 }, spawned.Select(p => p.m_amount));
                    Assert.Equal(new[] { 30f, 120f, 120f }, spawned.Select(p => p.m_respawnTimeMinutes));
                }
                finally { foreach (var pick in spawned) Object.Destroy(pick.gameObject); }
            }
        }
    }
}
