// Stand-in for the game's player (Character, Player, Inventory): placing and removing pieces with the
// equipped build tool, stamina, durability and resources, known materials and biomes, messages. The host
// equips the cultivator, aims the camera (Physics.Raycast) and presses Mouse0 to place, Mouse1 to remove.
// Written from what the plug-in calls and patches; not the game's code.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Runs building each frame: the ghost is rebuilt when the selected piece changes, set at the
/// camera ray's hit, and checked for biome, floor, no-build zone and ward. Mouse0 then places only
/// with a valid ghost, enough stamina and the resources, and Mouse1 removes the aimed piece.
/// </summary>
public class Inventory
{
    readonly Dictionary<string, int> items = new Dictionary<string, int>();
    public void AddItem(string name, int amount) => items[name] = CountItems(name) + amount;
    public int CountItems(string name) => items.TryGetValue(name, out var count) ? count : 0;
    public void RemoveItem(string name, int amount) => items[name] = Mathf.Max(0, CountItems(name) - amount);
}

public class Character : MonoBehaviour
{
    public float m_stamina = 100;
    public bool HaveStamina(float amount) => m_stamina >= amount;
    public void UseStamina(float amount) => m_stamina -= amount;
}

public class Player : Character
{
    public enum RequirementMode { CanBuild, IsKnown, CanAlmostBuild }
    public enum PlacementStatus { Valid, Invalid, BlockedbyPlayer, NoBuildZone, PrivateZone, MoreSpace, NoTeleportArea, ExtensionMissingStation, WrongBiome, NeedCultivated, NeedDirt, NotInDungeon }

    public static Player m_localPlayer;
    public float m_maxPlaceDistance = 8;
    public float m_placeStamina = 5;
    public Dictionary<string, string> m_customData = new Dictionary<string, string>();
    public Heightmap.Biome m_currentBiome = Heightmap.Biome.Meadows;
    public long m_playerID = 1001;
    readonly Inventory m_inventory = new Inventory();
    readonly HashSet<string> m_knownMaterial = new HashSet<string>();
    readonly HashSet<string> m_knownBiome = new HashSet<string>();
    PieceTable m_buildPieces;
    ItemDrop.ItemData m_rightItem;
    GameObject m_placementGhost;
    PlacementStatus m_placementStatus;
    bool m_placementGhostValid;
    Piece m_ghostPiece;
    bool m_noPlacementCost;
    int m_removeRayMask;

    void Awake()
    {
        m_localPlayer = this;
        m_removeRayMask = LayerMask.GetMask("Default", "static_solid", "Default_small", "piece", "piece_nonsolid", "terrain", "vehicle");
    }

    void Update() => UpdatePlacement(true, Time.deltaTime);

    public long GetPlayerID() => m_playerID;
    public Inventory GetInventory() => m_inventory;
    public Heightmap.Biome GetCurrentBiome() => m_currentBiome;
    public Vector3 GetEyePoint() => transform.position + Vector3.up * 1.6f;
    /// <summary>
    /// The amount and icon are dropped here; the game passes them on to the message HUD.
    /// </summary>
    public void Message(MessageHud.MessageType type, string text, int amount = 0, Sprite icon = null) => MessageHud.instance?.ShowMessage(type, text);

    public void EquipItem(ItemDrop.ItemData item)
    {
        m_rightItem = item;
        m_buildPieces = item?.m_shared.m_buildPieces;
        UpdateKnownRecipesList();
        UpdateAvailablePiecesList();
    }

    public ItemDrop.ItemData GetRightItem() => m_rightItem;
    public PieceTable GetBuildTool() => m_buildPieces;
    public Piece GetSelectedPiece() => m_buildPieces ? m_buildPieces.GetSelectedPiece() : null;
    public void SetSelectedPiece(Piece piece) { if (m_buildPieces) m_buildPieces.SetSelected(piece); }
    public bool NoCostCheat() => m_noPlacementCost;
    public void ToggleNoPlacementCost() { m_noPlacementCost = !m_noPlacementCost; UpdateAvailablePiecesList(); }
    public bool IsKnownMaterial(string name) => m_knownMaterial.Contains(name);
    public void AddKnownItem(ItemDrop.ItemData item) { m_knownMaterial.Add(item.m_shared.m_name); UpdateKnownRecipesList(); }
    public void AddKnownBiome(BiomeSector biome) => m_knownBiome.Add(BiomeSector.GetBiomeName(biome.Biome));

    /// <summary>
    /// Empty in this stub; in the game it adds the recipes the player has newly come to know.
    /// </summary>
    void UpdateKnownRecipesList() { }
    void UpdateAvailablePiecesList() { if (m_buildPieces) m_buildPieces.UpdateAvailable(this); }

    public bool HaveRequirements(Piece piece, RequirementMode mode)
    {
        if (mode == RequirementMode.IsKnown) return piece.m_resources.All(r => !r.m_resItem || IsKnownMaterial(r.m_resItem.m_itemData.m_shared.m_name));
        return m_noPlacementCost || piece.m_resources.All(r => !r.m_resItem || m_inventory.CountItems(r.m_resItem.m_itemData.m_shared.m_name) >= r.m_amount);
    }

    public void ConsumeResources(Piece.Requirement[] requirements, int qualityLevel, int itemQuality, int multiplier)
    {
        foreach (var requirement in requirements)
            if (requirement.m_resItem) m_inventory.RemoveItem(requirement.m_resItem.m_itemData.m_shared.m_name, requirement.m_amount * multiplier);
    }

    public float GetPlaceDurability(ItemDrop.ItemData tool) => 1;

    /// <summary>Places with Mouse0 and removes with Mouse1, after setting the ghost at the aimed point.</summary>
    public void UpdatePlacement(bool takeInput, float dt)
    {
        if (!m_buildPieces) return;
        UpdatePlacementGhost();
        if (!takeInput) return;
        if (Input.GetKeyDown(KeyCode.Mouse1) && m_buildPieces.m_canRemovePieces) { RemovePiece(); return; }
        if (!Input.GetKeyDown(KeyCode.Mouse0)) return;
        Piece piece = m_buildPieces.GetSelectedPiece();
        if (!piece) return;
        if (!m_placementGhostValid) { Message(MessageHud.MessageType.Center, "$msg_invalidplacement"); return; }
        if (!HaveStamina(m_placeStamina)) { Message(MessageHud.MessageType.Center, "$msg_nostamina"); return; }
        if (!HaveRequirements(piece, RequirementMode.CanBuild)) { Message(MessageHud.MessageType.Center, "$msg_missingrequirement"); return; }
        if (!TryPlacePiece(piece)) return;
        UseStamina(m_placeStamina);
        if (m_rightItem != null) m_rightItem.m_durability -= GetPlaceDurability(m_rightItem);
        ConsumeResources(piece.m_resources, 0, -1, 1);
    }

    void UpdatePlacementGhost()
    {
        var piece = GetSelectedPiece();
        if (piece != m_ghostPiece || (piece && !m_placementGhost)) SetupPlacementGhost();
        if (!m_placementGhost) return;
        m_placementGhost.transform.position = Physics.Raycast(GameCamera.instance.transform.position, GameCamera.instance.transform.forward, out var hit, 50f, LayerMask.GetMask("terrain", "Default", "piece"))
            ? hit.point : transform.position + transform.forward * 2;
        var ghost = m_placementGhost.GetComponent<Piece>();
        var point = m_placementGhost.transform.position;
        m_placementStatus = ghost.m_onlyInBiome != Heightmap.Biome.None && (ghost.m_onlyInBiome & m_currentBiome) == 0 ? PlacementStatus.WrongBiome
            : ghost.m_notOnFloor && hit.collider && hit.collider.GetComponentInParent<Piece>() && hit.normal.y > .5f ? PlacementStatus.Invalid
            : Location.IsInsideNoBuildLocation(point) ? PlacementStatus.NoBuildZone
            : !PrivateArea.CheckAccess(point, 0, false) ? PlacementStatus.PrivateZone
            : PlacementStatus.Valid;
        SetPlacementGhostValid(m_placementStatus == PlacementStatus.Valid);
    }

    void SetupPlacementGhost()
    {
        if (m_placementGhost) Destroy(m_placementGhost);
        m_placementGhost = null;
        m_ghostPiece = GetSelectedPiece();
        if (!m_ghostPiece) return;
        ZNetView.m_forceDisableInit = true;
        try { m_placementGhost = Instantiate(m_ghostPiece.gameObject); }
        finally { ZNetView.m_forceDisableInit = false; }
        m_placementGhost.name = m_ghostPiece.name;
    }

    public void SetPlacementGhostValid(bool valid) => m_placementGhostValid = valid;

    bool CheckPlacementGhostVSPlayers() => m_placementGhost && Vector3.Distance(m_placementGhost.transform.position, transform.position) < .5f;

    bool TryPlacePiece(Piece piece)
    {
        var placed = Instantiate(piece.gameObject, m_placementGhost.transform.position, m_placementGhost.transform.rotation);
        placed.GetComponent<Piece>().SetCreator(GetPlayerID());
        return true;
    }

    bool CheckCanRemovePiece(Piece piece) => piece.m_canBeRemoved;

    public bool RemovePiece()
    {
        var view = GameCamera.instance.transform;
        if (!Physics.Raycast(view.position, view.forward, out var hit, 50f, m_removeRayMask)) return false;
        Piece piece = hit.collider.GetComponentInParent<Piece>();
        if (!piece || !piece.m_canBeRemoved) return false;
        if (Location.IsInsideNoBuildLocation(piece.transform.position)) { Message(MessageHud.MessageType.Center, "$msg_nobuildzone"); return false; }
        if (!PrivateArea.CheckAccess(piece.transform.position, 0, true)) return false;
        if (!CheckCanRemovePiece(piece) || !piece.TryGetComponent(out ZNetView net)) return false;
        net.ClaimOwnership();
        piece.DropResources();
        net.Destroy();
        return true;
    }
}
