// The start: does what the loader and the game do for the plug-in, and no more. The loader creates the
// companion plug-ins the host wants and then the plug-in (a GameObject with the Plugin component, so Awake
// binds the config and applies the patches); the game builds its prefabs under an inactive holder, wakes
// ZNetScene (so the catalogue registers), spawns the local player and equips the cultivator.
using System.Collections.Generic;
using System.Linq;
using BepInEx;
using UnityEngine;

namespace Example
{
    /// <summary>
    /// All state is static, so Load, Start and the scene calls share one set of prefabs, one player
    /// and the current ZNetScene.
    /// </summary>
    public static class Scene
    {
        public static Ellavex.ValhAllFlora.Plugin Plugin;
        public static Transform Prefabs;
        public static ZNetScene Net;
        public static Player Player;
        public static ItemDrop Cultivator, Hammer;
        /// <summary>
        /// Every prefab Make creates, keyed by name; LoadScene hands all of them to ZNetScene and
        /// Prefab looks them up, and a second Make with the same name replaces the earlier entry.
        /// </summary>
        static readonly Dictionary<string, GameObject> made = new Dictionary<string, GameObject>();
        /// <summary>
        /// One mesh and one material are shared by every model, so all visible prefabs are the same
        /// plain cube.
        /// </summary>
        static readonly Mesh Cube = new Mesh { name = "cube" };
        static readonly Material Paint = new Material(Shader.Find("Standard")) { name = "paint" };

        /// <summary>
        /// Item names made first by BuildPrefabs; Start also makes each of them known to the
        /// player.
        /// </summary>
        static readonly string[] Items = { "Wood", "Stone", "Flint", "Resin", "BeechSeeds", "BirchSeeds", "Acorn", "PineCone", "FirCone", "AncientSeed",
            "YggdrasilWood", "Blackwood", "Raspberry", "Blueberries", "Cloudberry", "Lingonberry", "Mushroom", "MushroomYellow", "MushroomBlue",
            "MushroomSmokePuff", "Thistle", "Dandelion", "Fiddleheadfern", "Vineberry", "Carrot", "CarrotSeeds", "Kale" };
        static readonly string[] Trees = { "Beech1", "Oak1", "Pinetree_01", "FirTree", "Birch1", "Birch2", "Birch1_aut", "Birch2_aut", "SwampTree1",
            "YggaShoot1", "YggaShoot2", "YggaShoot3", "AshlandsTree1", "AshlandsTree3", "AshlandsTree4", "AshlandsTree5", "AshlandsTree6",
            "AshlandsTree6_big", "SnowFirTree", "SnowFirTree_2", "PineTree", "Pinetree_Snow", "Pinetree_Snow_dead" };
        static readonly string[] Decor = { "Beech_small1", "Beech_small2", "FirTree_small", "FirTree_small_dead", "SnowFirTree_small", "Bush01",
            "Bush01_heath", "Bush01_deepnorth", "Bush02_en", "shrub_2", "shrub_2_heath", "YggaShoot_small1", "FernAshlands",
            "FernFiddleHeadAshlands", "HugeRoot1", "SwampTree2", "SwampTree2_darkland", "acacitree", "GlowingMushroom", "vines" };
        /// <summary>
        /// Each pickable prefab with the item it gives, how many, and its respawn time in minutes;
        /// 0 is passed as is to m_respawnTimeMinutes.
        /// </summary>
        static readonly (string name, string item, int amount, float minutes)[] Pickables = {
            ("RaspberryBush", "Raspberry", 1, 300), ("BlueberryBush", "Blueberries", 1, 300), ("CloudberryBush", "Cloudberry", 1, 300),
            ("LingonberryBush", "Lingonberry", 1, 300), ("Pickable_Mushroom", "Mushroom", 1, 240), ("Pickable_Mushroom_yellow", "MushroomYellow", 1, 240),
            ("Pickable_Mushroom_blue", "MushroomBlue", 1, 240), ("Pickable_SmokePuff", "MushroomSmokePuff", 1, 240), ("Pickable_Thistle", "Thistle", 1, 240),
            ("Pickable_Dandelion", "Dandelion", 1, 240), ("Pickable_Fiddlehead", "Fiddleheadfern", 1, 240), ("Pickable_Branch", "Wood", 1, 0),
            ("Pickable_Branch_Snow", "Wood", 1, 0), ("Pickable_Stone", "Stone", 1, 0), ("Pickable_Flint", "Flint", 1, 0),
            ("Pickable_Carrot", "Carrot", 1, 0), ("Pickable_SeedCarrot", "CarrotSeeds", 3, 0), ("Pickable_Kale", "Kale", 1, 0),
            ("VineGreen", "Vineberry", 2, 120), ("VineAsh", "Vineberry", 2, 120), ("ZFWC_vinegreen", "Vineberry", 2, 120), ("ZFWC_vineash", "Vineberry", 2, 120) };

        /// <summary>Loads the plug-ins as the loader does; seasons and hammer add those companions first.</summary>
        public static void Load(string configFolder, bool seasons = false, bool hammer = false)
        {
            // Set before any plug-in is created, because the BaseUnityPlugin constructor builds
            // its config file path from Paths.ConfigPath.
            Paths.ConfigPath = configFolder;
            // Companions are created before the plug-in, so their BaseUnityPlugin constructors
            // have already put them in Chainloader.PluginInfos when the plug-in is added.
            if (seasons) new GameObject("Seasons").AddComponent<Seasons.Seasons>();
            if (hammer) new GameObject("Worldcraft").AddComponent<Worldcraft.Hammer>();
            Plugin = new GameObject("BepInEx_Manager").AddComponent<Ellavex.ValhAllFlora.Plugin>();
        }

        /// <summary>The game's own objects, its prefabs and the scene, then the local player with the cultivator.</summary>
        public static void Start()
        {
            var game = new GameObject("_GameMain");
            game.AddComponent<ZNet>().m_peers.Add(new ZNetPeer { m_uid = 1001, m_playerName = "Host" });
            game.AddComponent<ZoneSystem>();
            game.AddComponent<Game>();
            game.AddComponent<MessageHud>();
            game.AddComponent<Chat>();
            new GameObject("Hud").AddComponent<Hud>();
            var camera = new GameObject("GameCamera");
            camera.transform.position = new Vector3(0, 1.6f, 0);
            camera.AddComponent<GameCamera>();
            // BuildPrefabs must run before LoadScene, which reads the made dictionary, and before
            // the player, whose known items and cultivator come from it.
            BuildPrefabs();
            LoadScene();
            Player = new GameObject("Player").AddComponent<Player>();
            foreach (var item in Items) Player.AddKnownItem(Item(item).m_itemData);
            Player.EquipItem(Cultivator.m_itemData);
        }

        /// <summary>Wakes the scene over every prefab, as the game does on entering a world; a player there takes up the cultivator again.</summary>
        public static void LoadScene()
        {
            var holder = new GameObject("_NetScene");
            // The holder is inactive while both prefab lists are filled: Unity defers ZNetScene's
            // Awake until SetActive(true), so it wakes with the lists complete.
            holder.SetActive(false);
            Net = holder.AddComponent<ZNetScene>();
            // Prefabs are split by ZNetView: networked ones go to m_prefabs, the rest (most decor)
            // to m_nonNetViewPrefabs.
            Net.m_prefabs.AddRange(made.Values.Where(p => p.GetComponent<ZNetView>()));
            Net.m_nonNetViewPrefabs.AddRange(made.Values.Where(p => !p.GetComponent<ZNetView>()));
            holder.SetActive(true);
            // On the first call from Start, Player is still unset and Start equips the cultivator
            // itself; later calls re-equip the existing player.
            if (Player) Player.EquipItem(Cultivator.m_itemData);
        }

        /// <summary>Leaves the world: the scene is destroyed, so the catalogue clears.</summary>
        public static void UnloadScene() => Object.Destroy(Net.gameObject);

        /// <summary>
        /// An unknown name throws KeyNotFoundException, so callers may only name prefabs already
        /// made.
        /// </summary>
        public static GameObject Prefab(string name) => made[name];

        /// <summary>
        /// Prefabs hang under the inactive Prefabs holder, so none of them is active in the
        /// hierarchy; networked adds a persistent ZNetView, and model adds a child "model" with the
        /// cube, a renderer and a box collider on the piece layer.
        /// </summary>
        static GameObject Make(string name, bool networked = true, bool model = true)
        {
            var prefab = new GameObject(name);
            prefab.transform.SetParent(Prefabs, false);
            if (networked) prefab.AddComponent<ZNetView>().m_persistent = true;
            if (model)
            {
                var part = new GameObject("model");
                part.transform.SetParent(prefab.transform, false);
                part.AddComponent<MeshFilter>().sharedMesh = Cube;
                part.AddComponent<MeshRenderer>().sharedMaterial = Paint;
                part.AddComponent<BoxCollider>();
                part.layer = LayerMask.NameToLayer("piece");
            }
            return made[name] = prefab;
        }

        /// <summary>
        /// Reuses an existing prefab of that name, or makes a networked item with no model; if the
        /// name exists without an ItemDrop, GetComponent gives null.
        /// </summary>
        static ItemDrop Item(string name) => made.TryGetValue(name, out var item) ? item.GetComponent<ItemDrop>() : Make(name, true, false).AddComponent<ItemDrop>().Named(name);

        static ItemDrop Named(this ItemDrop item, string name)
        {
            item.m_itemData.m_shared.m_name = "$item_" + name.ToLowerInvariant();
            item.m_itemData.m_shared.m_icons = new[] { Sprite.Create(new Texture2D(64, 64), new Rect(0, 0, 64, 64), Vector2.one / 2) };
            return item;
        }

        /// <summary>
        /// A single recoverable requirement; Item makes the resource if it does not exist yet.
        /// </summary>
        static Piece.Requirement[] Cost(string item, int amount) => new[] { new Piece.Requirement { m_resItem = Item(item), m_amount = amount, m_recover = true } };

        static void Sapling(string name, string cost, float minScale, float maxScale, params string[] grows)
        {
            var sapling = Make(name);
            var piece = sapling.AddComponent<Piece>();
            piece.m_name = "$piece_" + name.ToLowerInvariant();
            piece.m_resources = Cost(cost, 1);
            // Only names beginning "sapling_" (the carrot, seed carrot and kale saplings) need
            // cultivated ground; "Beech_Sapling" and the others do not, since the match is
            // case-sensitive.
            piece.m_cultivatedGroundOnly = name.StartsWith("sapling_");
            var plant = sapling.AddComponent<Plant>();
            plant.m_name = piece.m_name;
            // Grown prefabs are looked up by name, so every tree or pickable a sapling grows into
            // must be made before the sapling.
            plant.m_grownPrefabs = grows.Select(Prefab).ToArray();
            (plant.m_minScale, plant.m_maxScale) = (minScale, maxScale);
            // Every sapling gets the same grow times, 4000 to 5000, and a grow radius of 1.
            plant.m_growTime = 4000;
            plant.m_growTimeMax = 5000;
            plant.m_growRadius = 1;
            plant.m_needCultivatedGround = piece.m_cultivatedGroundOnly;
            // Matches "VineGreen_sapling" and "VineAsh_sapling", which get an attach distance of
            // 1.5.
            if (name.StartsWith("Vine")) plant.m_attachDistance = 1.5f;
        }

        static void BuildPrefabs()
        {
            // BuildPrefabs runs once; later calls return at once and the existing prefabs and
            // tools are reused.
            if (Prefabs) return;
            Prefabs = new GameObject("_Prefabs").transform;
            Prefabs.gameObject.SetActive(false);
            foreach (var name in Items) Item(name);
            foreach (var name in Trees)
            {
                var tree = Make(name);
                tree.AddComponent<StaticPhysics>();
                // Seed by name prefix: for example "SnowFirTree" gives FirCone, "Pinetree_Snow"
                // gives PineCone and "SwampTree1" gives AncientSeed, while "YggaShoot" and
                // "AshlandsTree" names get null and drop wood only.
                var seed = name.StartsWith("Beech") ? "BeechSeeds" : name.StartsWith("Oak") ? "Acorn" : name.StartsWith("Birch") ? "BirchSeeds"
                    : name.StartsWith("FirTree") || name.StartsWith("SnowFir") ? "FirCone" : name.StartsWith("Pine") ? "PineCone" : name.StartsWith("Swamp") ? "AncientSeed" : null;
                var drops = tree.AddComponent<TreeBase>().m_dropWhenDestroyed;
                // Every tree drops 2 to 4 Wood at weight 1, plus one seed when a prefix matched.
                drops.m_drops.Add(new DropTable.DropData { m_item = Item("Wood").gameObject, m_stackMin = 2, m_stackMax = 4, m_weight = 1 });
                if (seed != null) drops.m_drops.Add(new DropTable.DropData { m_item = Item(seed).gameObject, m_stackMin = 1, m_stackMax = 1, m_weight = 1 });
            }
            // Only "vines" and the two "Swamp" decor prefabs get a ZNetView; the others end up in
            // ZNetScene's non-networked list.
            foreach (var name in Decor) Make(name, name == "vines" || name.StartsWith("Swamp"));
            foreach (var (name, item, amount, minutes) in Pickables)
            {
                var prefab = Make(name);
                var pickable = prefab.AddComponent<Pickable>();
                pickable.m_itemPrefab = Item(item).gameObject;
                pickable.m_amount = amount;
                pickable.m_respawnTimeMinutes = minutes;
                // Picking hides the model child, which is also moved from the piece layer to the
                // item layer.
                pickable.m_hideWhenPicked = prefab.transform.Find("model").gameObject;
                prefab.transform.Find("model").gameObject.layer = LayerMask.NameToLayer("item");
                // Both checks are needed because the match is case-sensitive: "VineGreen" and
                // "VineAsh" contain Vine, the "ZFWC_vine..." names contain vine.
                if (name.Contains("Vine") || name.Contains("vine")) prefab.AddComponent<Vine>();
            }
            // The hammer's only piece; it costs 2 Wood and has no piece name set.
            Make("ZFWC_vines").AddComponent<Piece>().m_resources = Cost("Wood", 2);
            Sapling("Beech_Sapling", "BeechSeeds", .8f, 1.5f, "Beech1");
            Sapling("Oak_Sapling", "Acorn", .7f, .9f, "Oak1");
            Sapling("Birch_Sapling", "BirchSeeds", .5f, 1f, "Birch1", "Birch2");
            Sapling("PineTree_Sapling", "PineCone", 1.5f, 2.5f, "Pinetree_01");
            Sapling("FirTree_Sapling", "FirCone", 1f, 2.5f, "FirTree");
            Sapling("VineGreen_sapling", "Vineberry", 1, 1, "VineGreen");
            Sapling("VineAsh_sapling", "Vineberry", 1, 1, "VineAsh");
            Sapling("sapling_carrot", "Carrot", 1, 1, "Pickable_Carrot");
            Sapling("sapling_seedcarrot", "CarrotSeeds", 1, 1, "Pickable_SeedCarrot");
            Sapling("sapling_Kale", "Kale", 1, 1, "Pickable_Kale");
            // The cultivator cannot remove pieces; the hammer, built last, can.
            Cultivator = Tool("Cultivator", false, "Beech_Sapling", "Oak_Sapling", "Birch_Sapling", "PineTree_Sapling", "FirTree_Sapling",
                "VineGreen_sapling", "VineAsh_sapling", "sapling_carrot", "sapling_seedcarrot", "sapling_Kale");
            Hammer = Tool("Hammer", true, "ZFWC_vines");
        }

        static ItemDrop Tool(string name, bool removes, params string[] pieces)
        {
            // Tools are networked items without a model; their PieceTable lives on the same object
            // and is what m_buildPieces points to.
            var tool = Make(name, true, false).AddComponent<ItemDrop>().Named(name);
            var table = tool.gameObject.AddComponent<PieceTable>();
            // Prefab throws if a piece name was not made above, so the tools are built after all
            // saplings and ZFWC_vines.
            table.m_pieces = pieces.Select(Prefab).ToList();
            table.m_canRemovePieces = removes;
            tool.m_itemData.m_shared.m_buildPieces = table;
            return tool;
        }
    }
}
