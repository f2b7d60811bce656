// Stand-in for the game's pieces, plants, pickables, trees and world rules (Piece, PieceTable, ItemDrop,
// Plant, Pickable, TreeBase, DropTable, StaticPhysics, Heightmap, Location, PrivateArea). Plain rules
// written from what the plug-in reads and patches; not the game's code.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Gives pieces, plants, pickables and wards simple rules in place of the game's. Plants read their
/// planting time and grow on a ten-second timer, pickables store their picked state and time in the
/// ZDO and respawn on a one-minute timer, and placement and removal ask Location and PrivateArea by
/// scanning every such object in the scene.
/// </summary>
public class Heightmap : MonoBehaviour
{
    [Flags]
    public enum Biome { None = 0, Meadows = 1, Swamp = 2, Mountain = 4, BlackForest = 8, Plains = 16, AshLands = 32, DeepNorth = 64, Ocean = 256, Mistlands = 512 }
}

public class BiomeSector
{
    public Heightmap.Biome Biome;
    public BiomeSector(Heightmap.Biome biome) => Biome = biome;
    public static string GetBiomeName(Heightmap.Biome biome) => "$biome_" + biome.ToString().ToLowerInvariant();
}

/// <summary>
/// Holds nothing in this stub; the game's EffectList keeps effect prefabs and creates them when
/// played.
/// </summary>
public class EffectList { }
public class Vine : MonoBehaviour { }
public class Container : MonoBehaviour { }

public class StaticPhysics : MonoBehaviour
{
    /// <summary>
    /// No code here acts on it, so nothing falls; in the game it makes the object drop to the
    /// ground.
    /// </summary>
    public bool m_fall = true;
    ZNetView m_nview;
    void Awake() => m_nview = GetComponent<ZNetView>();
}

public class ItemDrop : MonoBehaviour
{
    [Serializable]
    public class SharedData
    {
        public string m_name = "";
        public PieceTable m_buildPieces;
        public Sprite[] m_icons = new Sprite[0];
    }

    [Serializable]
    public class ItemData
    {
        public SharedData m_shared = new SharedData();
        public int m_stack = 1;
        public float m_durability = 100;
        public Sprite GetIcon() => m_shared.m_icons.Length > 0 ? m_shared.m_icons[0] : null;
        public ItemData Clone() => (ItemData)MemberwiseClone();
    }

    public ItemData m_itemData = new ItemData();
}

public class DropTable
{
    public struct DropData
    {
        public GameObject m_item;
        public int m_stackMin;
        public int m_stackMax;
        public float m_weight;
    }

    public List<DropData> m_drops = new List<DropData>();
    public int m_dropMin = 1;
    public int m_dropMax = 1;
    public float m_dropChance = 1;
    public bool m_oneOfEach;
    public DropTable Clone() => (DropTable)MemberwiseClone();
}

public class Piece : MonoBehaviour
{
    public enum PieceCategory { Misc, Crafting, Building, Furniture, Max, All = 100 }

    [Serializable]
    public class Requirement
    {
        public ItemDrop m_resItem;
        public int m_amount = 1;
        public int m_amountPerLevel;
        public bool m_recover = true;
    }

    public string m_name = "";
    public string m_description = "";
    public PieceCategory m_category;
    public Sprite m_icon;
    public bool m_enabled = true;
    public bool m_canBeRemoved = true;
    public bool m_removePiece;
    public bool m_repairPiece;
    public bool m_allowedInDeepSnow;
    public bool m_allowedInDungeons;
    public bool m_groundOnly;
    public bool m_groundPiece;
    public bool m_clipGround;
    public bool m_notOnFloor;
    public bool m_noInWater;
    public bool m_noClipping;
    public bool m_cultivatedGroundOnly;
    public bool m_vegetationGroundOnly;
    public bool m_onlyInTeleportArea;
    public bool m_primaryTarget;
    public bool m_randomTarget;
    public Heightmap.Biome m_onlyInBiome;
    public EffectList m_placeEffect = new EffectList();
    public Requirement[] m_resources = new Requirement[0];
    ZNetView m_nview;
    long m_creator;

    public void Awake()
    {
        m_nview = GetComponent<ZNetView>();
        if (m_nview && m_nview.IsValid()) m_creator = m_nview.GetZDO().GetLong(ZDOVars.s_creator);
    }

    public void SetCreator(long uid)
    {
        m_creator = uid;
        if (m_nview && m_nview.IsOwner()) m_nview.GetZDO().Set(ZDOVars.s_creator, uid);
    }

    public bool IsPlacedByPlayer() => m_creator != 0;
    public string FreeBuildKey() => GlobalKeys.NoBuildCost.ToString();

    /// <summary>Drops every recoverable requirement as an item stack beside the piece.</summary>
    public void DropResources()
    {
        foreach (var requirement in m_resources)
        {
            if (!requirement.m_recover || !requirement.m_resItem || requirement.m_amount <= 0) continue;
            var drop = Instantiate(requirement.m_resItem.gameObject, transform.position + Vector3.up, Quaternion.identity).GetComponent<ItemDrop>();
            drop.m_itemData = drop.m_itemData.Clone();
            drop.m_itemData.m_stack = requirement.m_amount;
        }
    }
}

public class PieceTable : MonoBehaviour
{
    public List<GameObject> m_pieces = new List<GameObject>();
    public bool m_canRemovePieces = true;
    public bool m_hideAdvancedMenu;
    public readonly HashSet<Piece> m_availablePieces = new HashSet<Piece>();
    /// <summary>The available pieces of each category, indexed by the category's value.</summary>
    public readonly List<List<Piece>> m_availableCategories = Enumerable.Range(0, (int)Piece.PieceCategory.Max).Select(_ => new List<Piece>()).ToList();
    Piece m_selected;

    public void UpdateAvailable(Player player)
    {
        m_availablePieces.Clear();
        foreach (var list in m_availableCategories) list.Clear();
        foreach (var prefab in m_pieces)
        {
            if (!prefab || !prefab.TryGetComponent(out Piece piece) || !piece.m_enabled || !player.HaveRequirements(piece, Player.RequirementMode.IsKnown)) continue;
            m_availablePieces.Add(piece);
            if (piece.m_category == Piece.PieceCategory.All) foreach (var list in m_availableCategories) list.Add(piece);
            else if ((int)piece.m_category < m_availableCategories.Count) m_availableCategories[(int)piece.m_category].Add(piece);
        }
    }

    public void SetSelected(Piece piece) => m_selected = piece;
    public Piece GetSelectedPiece() => m_selected && m_availablePieces.Contains(m_selected) ? m_selected : null;
}

public class Plant : MonoBehaviour
{
    public enum Status { Healthy, NoSun, NotEnoughSpace, WrongBiome, NoAttachPiece, TooHot, TooCold }

    public string m_name = "";
    public float m_growTime = 10;
    public float m_growTimeMax = 2000;
    public GameObject[] m_grownPrefabs = new GameObject[0];
    public float m_minScale = 1;
    public float m_maxScale = 1;
    public float m_growRadius = 1;
    public float m_growRadiusVines;
    public float m_attachDistance;
    public bool m_needCultivatedGround;
    public bool m_destroyIfCantGrow;
    public bool m_tolerateCold;
    public bool m_tolerateHeat;
    public float m_hoverOffset;
    public Heightmap.Biome m_biome = Heightmap.Biome.Meadows;
    ZNetView m_nview;
    Status m_status;

    void Awake()
    {
        m_nview = GetComponent<ZNetView>();
        if (m_nview && m_nview.IsValid() && m_nview.GetZDO().GetLong(ZDOVars.s_plantTime) == 0)
            m_nview.GetZDO().Set(ZDOVars.s_plantTime, ZNet.instance.GetTime().Ticks);
    }

    public void Start()
    {
        if (!m_nview || !m_nview.IsValid()) return;
        UpdateHealth(TimeSincePlanted());
        InvokeRepeating(nameof(GrowthUpdate), 1f, 10);
    }

    /// <summary>On the host's timer: checks health and grows once healthy past the grow time.</summary>
    void GrowthUpdate()
    {
        if (!m_nview.IsValid()) return;
        double time = TimeSincePlanted();
        UpdateHealth(time);
        if (m_status == Status.Healthy && time > GetGrowTime()) Grow();
    }

    internal double TimeSincePlanted() => (ZNet.instance.GetTime() - new DateTime(m_nview.GetZDO().GetLong(ZDOVars.s_plantTime))).TotalSeconds;

    /// <summary>Between the least and the most grow time, at a point fixed by the ZDO.</summary>
    internal float GetGrowTime() => Mathf.Lerp(m_growTime, m_growTimeMax, (float)new System.Random((int)m_nview.GetZDO().m_uid).NextDouble());

    /// <summary>A roof is a solid piece (not a plant) up to 10 m straight above.</summary>
    bool HaveRoof() => FindObjectsByType<Piece>(FindObjectsSortMode.None).Any(p => p.gameObject != gameObject && !p.GetComponent<Plant>() && !p.GetComponent<Pickable>()
        && p.transform.position.y > transform.position.y + .5f && p.transform.position.y < transform.position.y + 10
        && new Vector2(p.transform.position.x - transform.position.x, p.transform.position.z - transform.position.z).magnitude < 1);

    /// <summary>No other placed plant, tree or pickable may stand within the grow radius.</summary>
    public bool HaveGrowSpace() => !Near<Plant>(m_growRadius) && !Near<TreeBase>(m_growRadius) && !Near<Pickable>(m_growRadius);

    bool Near<T>(float radius) where T : Component => FindObjectsByType<T>(FindObjectsSortMode.None).Any(c => c.gameObject != gameObject
        && c.TryGetComponent(out ZNetView view) && view.IsValid() && Vector3.Distance(c.transform.position, transform.position) < radius);

    bool HaveAttachPiece() => FindObjectsByType<Piece>(FindObjectsSortMode.None).Any(p => p.gameObject != gameObject && !p.GetComponent<Plant>()
        && Vector3.Distance(p.transform.position, transform.position) <= m_attachDistance);

    public void UpdateHealth(double timeSincePlanted)
    {
        // The biome is the local player's, or Meadows when there is no local player; the game
        // judges a plant by the biome at the plant's own position.
        var biome = Player.m_localPlayer ? Player.m_localPlayer.GetCurrentBiome() : Heightmap.Biome.Meadows;
        m_status = (m_biome & biome) == 0 ? Status.WrongBiome
            : biome == Heightmap.Biome.AshLands && !m_tolerateHeat ? Status.TooHot
            : (biome == Heightmap.Biome.Mountain || biome == Heightmap.Biome.DeepNorth) && !m_tolerateCold ? Status.TooCold
            : HaveRoof() ? Status.NoSun
            : !HaveGrowSpace() ? Status.NotEnoughSpace
            : m_attachDistance > 0 && !HaveAttachPiece() ? Status.NoAttachPiece
            : Status.Healthy;
    }

    public Status GetStatus() => m_status;

    /// <summary>Replaces the sapling with one of its grown prefabs at a scale between the bounds.</summary>
    public GameObject Grow()
    {
        if (!m_nview.IsOwner() || m_grownPrefabs.Length == 0) return null;
        var prefab = m_grownPrefabs[UnityEngine.Random.Range(0, m_grownPrefabs.Length)];
        var grown = Instantiate(prefab, transform.position, transform.rotation);
        float scale = UnityEngine.Random.Range(m_minScale, m_maxScale);
        if (grown.TryGetComponent(out ZNetView view)) view.SetLocalScale(grown.transform.localScale * scale);
        m_nview.Destroy();
        return grown;
    }

    public string GetHoverText() => Localization.instance.Localize(m_name + " ( $piece_plant_" + m_status.ToString().ToLowerInvariant() + " )");
}

public class Pickable : MonoBehaviour
{
    public GameObject m_itemPrefab;
    public int m_amount = 1;
    public int m_minAmountScaled = 1;
    public bool m_dontScale;
    public float m_maxLevelBonusChance;
    public DropTable m_extraDrops = new DropTable();
    public string m_overrideName = "";
    public float m_respawnTimeMinutes;
    public GameObject m_hideWhenPicked;
    public bool m_harvestable = true;
    public float m_hoverOffset;
    public int GetEnabled = 1;
    ZNetView m_nview;
    bool m_picked;

    public void Awake()
    {
        m_nview = GetComponent<ZNetView>();
        if (!m_nview || !m_nview.IsValid()) return;
        m_picked = m_nview.GetZDO().GetBool(ZDOVars.s_picked);
        if (m_hideWhenPicked) m_hideWhenPicked.SetActive(!m_picked);
        if (m_respawnTimeMinutes > 0) InvokeRepeating("UpdateRespawn", 1f, 60);
    }

    public string GetHoverName() => m_overrideName.Length > 0 ? m_overrideName : m_itemPrefab ? m_itemPrefab.GetComponent<ItemDrop>().m_itemData.m_shared.m_name : name;

    public string GetHoverText() => m_picked ? Localization.instance.Localize(GetHoverName()) : Localization.instance.Localize(GetHoverName() + "\n[$KEY_Use] $inventory_pickup");

    public bool GetPicked() => m_picked;

    /// <summary>Gives the item to the player's inventory; the level bonus adds one at its chance.</summary>
    public bool Interact(Player character, bool repeat, bool alt)
    {
        if (!m_nview || !m_nview.IsValid() || m_picked || !m_itemPrefab || GetEnabled == 0) return false;
        int amount = m_dontScale ? m_amount : Mathf.Max(m_minAmountScaled, Game.instance.ScaleDrops(m_itemPrefab, m_amount));
        if (UnityEngine.Random.value < m_maxLevelBonusChance) amount++;
        if (character) character.GetInventory().AddItem(m_itemPrefab.GetComponent<ItemDrop>().m_itemData.m_shared.m_name, amount);
        SetPicked(true);
        return true;
    }

    public void SetPicked(bool picked)
    {
        m_picked = picked;
        if (m_hideWhenPicked) m_hideWhenPicked.SetActive(!picked);
        if (!m_nview || !m_nview.IsOwner()) return;
        m_nview.GetZDO().Set(ZDOVars.s_picked, picked);
        if (picked) m_nview.GetZDO().Set(ZDOVars.s_pickedTime, ZNet.instance.GetTime().Ticks);
    }

    void UpdateRespawn()
    {
        if (!m_nview.IsValid() || !m_picked || m_respawnTimeMinutes <= 0) return;
        var since = ZNet.instance.GetTime() - new DateTime(m_nview.GetZDO().GetLong(ZDOVars.s_pickedTime));
        if (since.TotalMinutes >= m_respawnTimeMinutes) SetPicked(false);
    }
}

public class TreeBase : MonoBehaviour
{
    public DropTable m_dropWhenDestroyed = new DropTable();
    ZNetView m_nview;
    /// <summary>
    /// Keeps only its drop table; the game's trees also take damage, fall and drop it.
    /// </summary>
    public void Awake() => m_nview = GetComponent<ZNetView>();
}

public class Location : MonoBehaviour
{
    public bool m_noBuild = true;
    public float m_exteriorRadius = 20;

    public static bool IsInsideNoBuildLocation(Vector3 point) => FindObjectsByType<Location>(FindObjectsSortMode.None)
        .Any(l => l.m_noBuild && Vector3.Distance(l.transform.position, point) < l.m_exteriorRadius);
}

public class PrivateArea : MonoBehaviour
{
    public float m_radius = 32;
    /// <summary>
    /// Access here depends only on this owner ID, and flash and wardCheck are ignored; in the game
    /// a ward also admits its permitted players and refuses only while it is enabled.
    /// </summary>
    public long m_owner;

    /// <summary>Refused inside another player's ward.</summary>
    public static bool CheckAccess(Vector3 point, float radius = 0, bool flash = true, bool wardCheck = false) => !FindObjectsByType<PrivateArea>(FindObjectsSortMode.None)
        .Any(a => a.m_owner != (Player.m_localPlayer ? Player.m_localPlayer.GetPlayerID() : 0) && Vector3.Distance(a.transform.position, point) < a.m_radius + radius);
}
