/*
 * Harmony patches that tie this tool into the player's building, the HUD and the build menu.
 * Removal and placement prefixes check which tool is held, so the cultivator refuses hammer pieces
 * and the other tools refuse this mod's pieces. The ghost postfix loosens or tightens the ghost's
 * placement flags from policy and config, and the UpdatePlacement prefix reads the size keys,
 * saves the size and shows it. last and lastGhost are shared between calls so the size message is
 * only redrawn when something changes. While the cultivator is active the build menu's first piece
 * list is wrapped to sort plants into categories, and it is restored when another tool is active.
 */
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;
using UnityEngine.UI;
using BepInEx.Configuration;

namespace Ellavex.ValhAllFlora
{
    [HarmonyPatch(typeof(Player))]
    internal static class Controls
    {
        /// <summary>
        /// Together with lastGhost, records what the size message was last shown for; both reset
        /// whenever input is not handled, so the message is shown again on return.
        /// </summary>
        static Piece last;
        static GameObject lastGhost;

        /// <summary>
        /// Pickables that the cultivator may remove when the Debris option is on.
        /// </summary>
        static readonly HashSet<string> Debris = new HashSet<string>
        {
            "Pickable_Branch", "Pickable_Branch_Snow", "Pickable_Flint", "Pickable_Stone"
        };

        [HarmonyPrefix]
        [HarmonyPatch("UpdateKnownRecipesList")]
        static void Costs()
        {
            // Runs before the game rebuilds its known recipes, so they are built with the current
            // costs.
            Catalogue.ApplyCosts();
        }

        [HarmonyPrefix]
        [HarmonyPatch("CheckCanRemovePiece")]
        static bool KeepToolsSeparate(Player __instance, Piece piece, ref bool __result)
        {
            // Returning false skips the game's check and uses __result instead; returning true
            // leaves the decision to it.
            if (!piece || !Catalogue.Tool)
                return true;

            bool cultivator = __instance.GetBuildTool() == Catalogue.Tool;
            // With the cultivator, hammer pieces are refused; with any other tool, this mod's own
            // pieces are refused.
            bool owned = cultivator
                ? HammerCatalogue.IsHammer(piece.name)
                : Catalogue.Ours(piece.gameObject);
            if (!owned)
                return true;

            __result = false;
            return false;
        }

        [HarmonyPrefix]
        [HarmonyPatch("TryPlacePiece")]
        static bool CheckTool(Player __instance, Piece piece, ref bool __result)
        {
            if (!piece || !Catalogue.Tool)
                return true;

            bool cultivator = __instance.GetBuildTool() == Catalogue.Tool;
            // With the cultivator, nothing is placed while the panel is open or the piece is
            // locked.
            if (cultivator && (Panel.IsOpen || DiscoveryRules.Locked(__instance, piece)))
            {
                __result = false;
                return false;
            }

            if (Catalogue.Ours(piece.gameObject))
            {
                // Own pieces pass only with the cultivator, when enabled and listed in Added;
                // otherwise they fall through to refusal.
                if (cultivator && piece.m_enabled && Catalogue.Added.ContainsKey(piece))
                    return true;
            }
            else if (!Vineyard.Replaced(piece)
                && !(cultivator && HammerCatalogue.IsHammer(piece.name)))
                return true;

            __result = false;
            return false;
        }

        [HarmonyPostfix]
        [HarmonyPatch("SetupPlacementGhost")]
        static void Placement(Player __instance, GameObject ___m_placementGhost)
        {
            // Runs after the ghost is built, and only for the cultivator with a plant or an
            // own-piece ghost.
            if (!Catalogue.Tool || __instance.GetBuildTool() != Catalogue.Tool
                || !___m_placementGhost)
                return;

            Piece candidate = ___m_placementGhost.GetComponent<Piece>();
            if (!candidate
                || (!candidate.GetComponent<Plant>() && !Catalogue.Ours(candidate.gameObject)))
                return;

            Piece selected = __instance.GetSelectedPiece();
            if (!selected || !Live.Applies(Catalogue.Id(selected)))
                return;

            Plant plant;
            if (selected && candidate.TryGetComponent(out plant))
            {
                Policy policy = Live.For(Catalogue.Id(selected));
                Growth.Configure(plant, Catalogue.Id(selected));
                // An all-bits biome mask becomes None.
                if (Catalogue.Ours(candidate.gameObject) || policy.Has("biomes")
                    || Live.AnyBiome(false))
                    candidate.m_onlyInBiome = plant.m_biome == (Heightmap.Biome)(-1)
                        ? Heightmap.Biome.None : plant.m_biome;
                if (policy.Has("tilled"))
                    candidate.m_cultivatedGroundOnly = policy.Flag("tilled", false);
            }

            Recipe wild;
            // Gathered and debris rows take the tilled rule from their policy, defaulting to the
            // TilledWild setting.
            if (selected && Catalogue.Added.TryGetValue(selected, out wild)
                && (wild.Source == "Gather" || wild.Source == "Debris"))
                candidate.m_cultivatedGroundOnly = Live.For(wild.Id).Flag("tilled", Plugin.TilledWild.Value);

            // Clears the biome and deep-snow limits set above.
            if (Live.AnyBiome(Catalogue.Added.ContainsKey(selected)))
            {
                candidate.m_onlyInBiome = Heightmap.Biome.None;
                candidate.m_allowedInDeepSnow = true;
            }

            // Swaps the need for tilled ground for any ground; it must follow the steps that may
            // set the tilled flag.
            if (Plugin.NoTilling.Value && candidate.m_cultivatedGroundOnly)
            {
                candidate.m_cultivatedGroundOnly = false;
                candidate.m_groundOnly = true;
            }

            // These settings come last so they override everything above; Indoors drops the ground
            // rules and Anywhere also clears the remaining limits.
            if (Plugin.Indoors.Value || Plugin.Anywhere.Value)
            {
                candidate.m_cultivatedGroundOnly = candidate.m_groundOnly = false;
                candidate.m_vegetationGroundOnly = false;
                if (Plugin.Anywhere.Value)
                {
                    candidate.m_groundPiece = false;
                    candidate.m_allowedInDeepSnow = candidate.m_allowedInDungeons = true;
                    candidate.m_onlyInBiome = Heightmap.Biome.None;
                    candidate.m_onlyInTeleportArea = candidate.m_noClipping = candidate.m_noInWater = false;
                }
            }
        }

        [HarmonyPrefix]
        [HarmonyPatch("UpdatePlacement")]
        static void InputSize(Player __instance, bool takeInput, GameObject ___m_placementGhost)
        {
            // Bails out when the menu or piece selection is open, input is not taken, the player
            // is not local, another tool is held or there is no ghost.
            if (Panel.IsOpen || !takeInput || !Catalogue.Tool || __instance != Player.m_localPlayer
                || __instance.GetBuildTool() != Catalogue.Tool || Hud.IsPieceSelectionVisible()
                || !___m_placementGhost)
            {
                last = null;
                return;
            }

            Piece piece = __instance.GetSelectedPiece();
            ConfigEntry<float> config;
            if (!piece || !Catalogue.Scales.TryGetValue(piece, out config))
            {
                last = null;
                return;
            }

            float scale = config.Value;
            bool changed = false;
            // Only one action per frame, in the order increase, decrease, natural, normal, sample.
            int direction = Input.GetKeyDown(Plugin.Increase.Value) ? 1
                : Input.GetKeyDown(Plugin.Decrease.Value) ? -1 : 0;
            bool shift = Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift);
            if (direction != 0)
            {
                scale = Size.Step(scale, direction, shift);
                changed = true;
            }
            else if (Input.GetKeyDown(Plugin.Natural.Value))
            {
                // Natural stores 0 and Normal stores 1.
                scale = 0f;
                changed = true;
            }
            else if (Input.GetKeyDown(Plugin.Normal.Value))
            {
                scale = 1f;
                changed = true;
            }
            else if (Input.GetKeyDown(Plugin.Sample.Value))
            {
                float sampled;
                if (Sample(out sampled))
                {
                    scale = sampled;
                    changed = true;
                }
                else
                    __instance.Message(MessageHud.MessageType.Center, Plugin.Text("sample"), 0, null);
            }

            if (changed)
                config.Value = scale;

            bool same = last == piece && lastGhost == ___m_placementGhost;
            // Without this, the message would be reissued on every frame.
            if (same && !changed)
                return;

            last = piece;
            lastGhost = ___m_placementGhost;
            // Plants keep the ghost's scale; other pieces are scaled uniformly, or keep the
            // prefab's scale when the size is not valid.
            bool growing = piece.TryGetComponent(out Plant plant);

            // Otherwise the size only becomes visible once the piece is placed.
            if (!growing)
                ___m_placementGhost.transform.localScale = Size.Valid(scale)
                    ? Vector3.one * scale : piece.transform.localScale;

            string label = Size.Valid(scale) ? Size.Label(scale) : Plugin.Text("random");
            // The range comes from the ghost's Plant if it has one, else the prefab's, e.g. 0.5
            // and 1.5 show as "(50–150 %)".
            Plant range = growing && ___m_placementGhost.TryGetComponent(out Plant ghost)
                ? ghost : plant;
            if (growing && !Size.Valid(scale))
                label += string.Format(" ({0:0}–{1:0} %)",
                    range.m_minScale * 100f, range.m_maxScale * 100f);
            // Shows the size, the decrease and increase keys and, for plants, the preview key.
            __instance.Message(MessageHud.MessageType.Center,
                Plugin.Text("size") + " · " + label
                + string.Format("\n{0} / {1}", Plugin.Decrease.Value, Plugin.Increase.Value)
                + (growing ? "   " + Plugin.Preview.Value + " · " + Plugin.Text("preview") : ""), 0, null);
        }

        // Aim at a placed plant and copy its scale.
        static bool Sample(out float scale)
        {
            // Casts up to 50 units along the view; the hit object's ZNetView must be a tree, an
            // own piece or a recipe model. Only the x scale is read; callers use it only when true
            // is returned.
            scale = 0f;
            Transform camera = GameCamera.instance.transform;
            int mask = LayerMask.GetMask("Default", "static_solid", "Default_small",
                "piece", "piece_nonsolid", "terrain", "item");
            if (!Physics.Raycast(camera.position, camera.forward, out RaycastHit hit, 50f, mask))
                return false;

            ZNetView view = hit.collider.GetComponentInParent<ZNetView>();
            if (!view || (!view.GetComponent<TreeBase>()
                && !Catalogue.Ours(view.gameObject)
                && !System.Array.Exists(Plugin.Recipes, (Recipe r) => r.Model == Utils.GetPrefabName(view.gameObject))))
                return false;

            scale = view.transform.localScale.x;
            return Size.Valid(scale);
        }

        [HarmonyPrefix]
        [HarmonyPatch("RemovePiece")]
        static bool CheckRemoval(Player __instance, int ___m_removeRayMask, ref bool __result)
        {
            // Only the cultivator goes through this; with Debris on, the item layer is added to
            // the game's removal mask.
            if (!Catalogue.Tool || __instance.GetBuildTool() != Catalogue.Tool)
                return true;

            Transform camera = GameCamera.instance.transform;
            int mask = ___m_removeRayMask;
            if (Plugin.Debris.Value)
                mask |= LayerMask.GetMask("item");

            if (!Physics.Raycast(camera.position, camera.forward, out RaycastHit hit, 50f, mask))
                return Catalogue.OriginalRemoval;

            Piece piece = hit.collider.GetComponentInParent<Piece>();
            // Hammer pieces are never removed with the cultivator.
            if (piece && HammerCatalogue.IsHammer(piece.name))
            {
                __result = false;
                return false;
            }

            if (piece && Catalogue.Ours(piece.gameObject))
            {
                // Flora from locked-decor recipes is kept unless CanRemoveFlora is set; other own
                // pieces go to the game's removal.
                if (!Plugin.CanRemoveFlora.Value && System.Array.Exists(Plugin.Recipes,
                    (Recipe r) => r.LockedDecor && Catalogue.Prefix + r.Id
                        == Utils.GetPrefabName(piece.gameObject)))
                {
                    __result = false;
                    return false;
                }

                return true;
            }

            // Debris must be within placing reach, outside no-build locations, in an area the
            // player may use and have a valid net view.
            if (Plugin.Debris.Value && !piece
                && hit.collider.GetComponentInParent<Pickable>() is Pickable pickable
                && Debris.Contains(Utils.GetPrefabName(pickable.gameObject))
                && Vector3.Distance(hit.point, __instance.GetEyePoint()) < __instance.m_maxPlaceDistance
                && !Location.IsInsideNoBuildLocation(pickable.transform.position)
                && PrivateArea.CheckAccess(pickable.transform.position, 0f, true, false)
                && pickable.TryGetComponent(out ZNetView view) && view.IsValid())
            {
                // Ownership is claimed before Destroy, and __result reports the removal while the
                // game's removal is skipped.
                view.ClaimOwnership();
                view.Destroy();
                __result = true;
                return false;
            }

            return Catalogue.OriginalRemoval;
        }
    }

    [HarmonyPatch(typeof(Hud), "SetupPieceInfo")]
    internal static class SizeReadout
    {
        /// <summary>
        /// Appends the selected piece's saved size, or the random text, to the build selection
        /// line.
        /// </summary>
        [HarmonyPostfix]
        static void Show(Hud __instance, Piece piece)
        {
            ConfigEntry<float> config;
            if (!piece || !Catalogue.Scales.TryGetValue(piece, out config))
                return;

            string size = Size.Valid(config.Value) ? Size.Label(config.Value) : Plugin.Text("random");
            __instance.m_buildSelection.text += "  <color=#f6c477>" + size + "</color>";
        }
    }

    /// <summary>
    /// Stands in for the first piece list while the cultivator is active. It gives fixed tags from
    /// PlantGroups.Keys, whose ids are their indexes, and they cannot be edited.
    /// </summary>
    [HarmonyPatch(typeof(BuildUi), "UpdateTagButtons")]
    internal sealed class CultivatorCategories : IPieceList
    {
        readonly IPieceList original;

        CultivatorCategories(IPieceList original)
        {
            this.original = original;
        }

        [HarmonyPrefix]
        static void SelectProvider(PieceTable ___m_currentBuildTool, List<IPieceList> ___m_pieceLists)
        {
            if (___m_pieceLists.Count == 0)
                return;

            IPieceList provider = ___m_pieceLists[0];
            if (Catalogue.Tool && ReferenceEquals(___m_currentBuildTool, Catalogue.Tool))
            {
                if (!(provider is CultivatorCategories))
                    ___m_pieceLists[0] = new CultivatorCategories(provider);
            }
            else if (provider is CultivatorCategories wrapped)
                ___m_pieceLists[0] = wrapped.original;
        }

        public string DisplayName { get { return original.DisplayName; } }
        public bool ShowTags { get { return true; } }
        public bool CanCustomizeTags { get { return false; } }
        public int TagCount { get { return PlantGroups.Keys.Length; } }
        public int TagSeparatorIndex { get { return -1; } }

        public int GetTagIdByIndex(int index) { return index; }
        public string GetTagDisplayName(int index)
        {
            // Tag names are localization keys built from the group key.
            return "$wg_" + PlantGroups.Keys[index];
        }

        public void UpdateAvailableTags(PieceTable pieceTable) { }

        internal static PlantGroup Group(Piece piece)
        {
            // Classifies by recipe Id when the piece was added, else by piece name; it counts as
            // woody when any grown prefab has a TreeBase.
            Catalogue.Added.TryGetValue(piece, out Recipe row);
            bool plant = piece.TryGetComponent(out Plant plantComponent);
            bool woody = plant && System.Array.Exists(plantComponent.m_grownPrefabs,
                (GameObject x) => x && x.GetComponent<TreeBase>());
            return PlantGroups.Classify(row?.Id ?? piece.name, row, plant, woody);
        }

        public void GetAvailablePiecesWithTag(int tagId, PieceTable pieceTable, IList<Piece> resultOut)
        {
            // Other tables go to the original list.
            if (pieceTable != Catalogue.Tool)
            {
                original.GetAvailablePiecesWithTag(tagId, pieceTable, resultOut);
                return;
            }

            // Tag -1 means all; remove and repair pieces show under every tag.
            foreach (Piece piece in pieceTable.m_availablePieces)
                if (piece && (tagId == -1 || piece.m_removePiece || piece.m_repairPiece
                    || (int) Group(piece) == tagId))
                    resultOut.Add(piece);
        }
    }

    [HarmonyPatch(typeof(BuildUi), "OpenBuildMenu")]
    internal static class CultivatorOpen
    {
        /// <summary>
        /// Runs after the hammer's own postfix, if present; the gear component is only added on the
        /// first open with the cultivator, and its visibility is set on every open.
        /// </summary>
        [HarmonyPostfix]
        [HarmonyAfter(HammerCatalogue.Guid)]
        static void Open(BuildUi __instance, PieceTable ___m_currentBuildTool, ScrollRect ___m_pieceScrollRect, RectTransform ___m_tabContainer)
        {
            CultivatorGear gear = __instance.GetComponent<CultivatorGear>();
            bool ours = Catalogue.Tool && ReferenceEquals(___m_currentBuildTool, Catalogue.Tool);
            if (!gear && ours)
                gear = __instance.gameObject.AddComponent<CultivatorGear>();
            if (gear)
                gear.SetVisible(ours, __instance, ___m_pieceScrollRect, ___m_tabContainer);
        }
    }
}
