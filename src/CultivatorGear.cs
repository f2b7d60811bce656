/*
 * Adds a header strip above the piece panel while the cultivation tool is held, with a settings
 * button, a show-all toggle and a scale slider; dragging the header moves the panel.
 * CultivatorGear keeps one static active instance that static callers reach through
 * RequestRefresh, and its LateUpdate then relabels the header and makes every piece button recheck
 * its requirements. DiscoveryRules patches player and UI methods so that plantable pieces are
 * filtered out, reported as unaffordable, or refused with a reason while their materials are
 * unknown or their region is unvisited. Place reapplies the saved scale and offset and keeps the
 * panel on screen, and hiding the header restores the panel's original transform.
 */
using System;
using System.Collections.Generic;
using HarmonyLib;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using static HarmonyLib.AccessTools;

namespace Ellavex.ValhAllFlora
{
    public sealed class CultivatorGear : MonoBehaviour
    {
        /// <summary>
        /// Only one instance is live at a time; the static entry points act through it and do
        /// nothing while it is null.
        /// </summary>
        static CultivatorGear active;
        static readonly FieldRef<BuildUi, List<BuildUiPieceButton>> Buttons = AccessTools.FieldRefAccess<BuildUi, List<BuildUiPieceButton>>("m_pieceButtons");
        static readonly FieldRef<BuildUiPieceButton, Image> Icon = AccessTools.FieldRefAccess<BuildUiPieceButton, Image>("m_icon");
        static readonly Color Gold = new(.88f, .69f, .4f, 1);
        static readonly Color Track = new(.3f, .26f, .21f, .96f);
        /// <summary>
        /// Reused buffer for GetWorldCorners, so Place allocates nothing on each call.
        /// </summary>
        readonly Vector3[] corners = new Vector3[4];
        RectTransform header, viewport, panel;
        /// <summary>
        /// The panel's position and scale, captured when the header is first built; Place works
        /// relative to them and OnDisable restores them.
        /// </summary>
        Vector2 origin;
        Vector3 scale;
        BuildUi menu;
        Button showButton;
        TMP_Text toggle, size;
        FloraSlider slider;
        /// <summary>
        /// Set by RequestRefresh and consumed by LateUpdate, so many triggers in one frame cost one
        /// relabel and one requirement pass.
        /// </summary>
        bool redraw;
        /// <summary>
        /// Resolution at the last Place; LateUpdate compares it with the screen to place again
        /// after a window resize.
        /// </summary>
        Vector2Int screen;
        Canvas canvas;

        internal static void RequestRefresh()
        {
            // Only sets a flag; the work is deferred to the next LateUpdate.
            if (active) active.redraw = true;
        }

        internal static void RefreshIcon(Piece p)
        {
            if (!active || !active.menu || !active.isActiveAndEnabled) return;
            foreach (var b in Buttons(active.menu))
                if (b && b.Piece == p) Icon(b).sprite = p.m_icon;
        }

        /// <summary>
        /// Builds the header once, while it is null; later calls only reactivate, reposition and
        /// relabel it. Hiding goes through OnDisable, which restores the panel and clears the
        /// active instance.
        /// </summary>
        internal void SetVisible(bool show, BuildUi ui, ScrollRect grid, RectTransform tabs)
        {
            if (!show) { OnDisable(); return; }
            if (!grid || !tabs) return;
            if (!header)
            {
                menu = ui;
                viewport = (RectTransform)ui.transform;
                canvas = ui.GetComponentInParent<Canvas>().rootCanvas;
                panel = tabs;
                while (panel && !grid.transform.IsChildOf(panel)) panel = panel.parent as RectTransform;
                if (!panel) panel = viewport;
                origin = panel.anchoredPosition;
                scale = panel.localScale;
                header = Child("ValhAllFlora", panel);
                // Stretched across the top edge with its pivot at the bottom, so the 36-unit strip
                // sits just above the panel. Place adds the same 36 to the panel height when
                // fitting.
                header.anchorMin = Vector2.up; header.anchorMax = Vector2.one; header.pivot = new(.5f, 0); header.sizeDelta = new(0, 36);
                header.anchoredPosition = Vector2.zero;
                // ignoreLayout stops a layout group on the panel from moving the header.
                header.gameObject.AddComponent<LayoutElement>().ignoreLayout = true;
                Paint(header, new(.115f, .1f, .085f, .98f));
                header.gameObject.AddComponent<FloraDrag>().Owner = this;
                Label(header, 0, .24f, "ValhAllFlora").color = Gold;
                var settings = ActionButton("Settings", .24f, .31f);
                settings.onClick.AddListener(() => Panel.FromCultivator(ui));
                var gear = Child("Gear", settings.transform);
                gear.anchorMax = gear.anchorMin = new(.5f, .5f); gear.sizeDelta = new(22, 22);
                var cog = gear.gameObject.AddComponent<FloraCog>(); cog.color = Gold; cog.raycastTarget = false;
                showButton = ActionButton("Show all", .31f, .65f);
                toggle = Label(showButton.transform, 0, 1, "");
                // Under the no-cost cheat the click is ignored; Labels also makes the button
                // non-interactable then.
                showButton.onClick.AddListener(() => { if (!Player.m_localPlayer.NoCostCheat()) Plugin.ShowAll.Value = !Plugin.ShowAll.Value; });
                size = Label(header, .65f, .76f, "");
                var scaleRow = Span("Scale", header, .76f, .992f);
                var track = Child("Track", scaleRow);
                track.anchorMin = new(0, .39f); track.anchorMax = new(1, .61f); Paint(track, Track);
                var fill = Child("Fill", track); Paint(fill, Gold);
                var grip = Child("Grip", scaleRow);
                grip.sizeDelta = new(14, -6); var geometry = Paint(grip, new(1, .94f, .77f));
                slider = scaleRow.gameObject.AddComponent<FloraSlider>();
                // The scale runs from 60% to 150% of the panel's original scale.
                slider.minValue = .6f; slider.maxValue = 1.5f; slider.fillRect = fill; slider.handleRect = grip;
                slider.targetGraphic = geometry; slider.Owner = this; slider.SetValueWithoutNotify(Plugin.HudScale.Value);
                // While the pointer is held, only the percentage label updates, for example .87
                // shows "87 %". Changes made without dragging commit at once, and a drag commits
                // on pointer-up, so the setting and layout are written once per drag.
                slider.onValueChanged.AddListener(_ => { if (slider.Dragging) Labels(); else Commit(); });
            }
            header.gameObject.SetActive(true);
            header.SetAsLastSibling();
            active = this;
            // A direct OnDisable dropped the handler while OnEnable does not run again, so it is
            // subscribed anew here, once.
            Localization.OnLanguageChange -= RequestRefresh; Localization.OnLanguageChange += RequestRefresh;
            Place();
            Labels();
            // Forces the requirement pass on the next LateUpdate.
            redraw = true;
        }

        Button ActionButton(string name, float a, float b)
        {
            var r = Span(name, header, a, b);
            var button = r.gameObject.AddComponent<Button>();
            button.targetGraphic = Paint(r, Track);
            return button;
        }

        void Labels()
        {
            bool unlimited = Player.m_localPlayer && Player.m_localPlayer.NoCostCheat();
            showButton.interactable = !unlimited;
            // With the cheat on, the button reads the NoCost prefix before the text; otherwise a
            // checked or empty box shows ShowAll.
            toggle.text = unlimited ? "NoCost · " + Plugin.Text("all") : (Plugin.ShowAll.Value ? "[×]  " : "[ ]  ") + Plugin.Text("all");
            size.text = Mathf.RoundToInt(slider.value * 100) + " %";
        }

        /// <summary>
        /// Stretches the new rect to fill its parent with zero offsets.
        /// </summary>
        internal static RectTransform Child(string name, Transform parent)
        {
            var r = new GameObject(name, typeof(RectTransform)).transform as RectTransform;
            r.SetParent(parent, false);
            r.anchorMin = Vector2.zero; r.anchorMax = Vector2.one;
            r.offsetMin = r.offsetMax = Vector2.zero;
            return r;
        }

        /// <summary>
        /// A horizontal slice from fraction a to b of the parent's width, inset by 2 units on every
        /// side; for example, .24 to .31 covers 24% to 31%.
        /// </summary>
        static RectTransform Span(string name, Transform parent, float a, float b)
        {
            var r = Child(name, parent);
            r.anchorMin = new(a, 0); r.anchorMax = new(b, 1);
            r.offsetMin = Vector2.one * 2; r.offsetMax = -Vector2.one * 2;
            return r;
        }

        internal static Image Paint(RectTransform rect, Color color)
        {
            var image = rect.gameObject.AddComponent<Image>();
            image.color = color;
            return image;
        }

        static TMP_Text Label(Transform parent, float a, float b, string label)
        {
            var rect = Span("Label", parent, a, b);
            // The object stays inactive while the text component is configured and is enabled once
            // font, size and content are set.
            rect.gameObject.SetActive(false);
            var text = rect.gameObject.AddComponent<TextMeshProUGUI>();
            text.font = Hud.instance.m_pieceDescription.font;
            text.alignment = TextAlignmentOptions.Center;
            text.enableAutoSizing = true; text.fontSize = 16; text.fontSizeMin = 9; text.fontSizeMax = 16;
            text.raycastTarget = false; text.text = label;
            rect.gameObject.SetActive(true);
            return text;
        }

        void OnEnable()
        {
            // Subscribed on enable and whenever SetVisible shows the header, and removed in both
            // OnDisable and OnDestroy.
            Localization.OnLanguageChange += RequestRefresh;
        }

        void OnDestroy()
        {
            Localization.OnLanguageChange -= RequestRefresh;
        }

        void LateUpdate()
        {
            // Only the active instance with a visible header does per-frame work.
            if (active != this || !header || !header.gameObject.activeSelf) return;
            // Switching away from the cultivator hides the header and restores the panel.
            if (!DiscoveryRules.Cultivating(Player.m_localPlayer)) { OnDisable(); return; }
            // Placement is skipped during a slider drag so the panel does not move under the
            // pointer.
            if (!slider.Dragging && (screen.x != Screen.width || screen.y != Screen.height)) Place();
            if (!redraw) return;
            redraw = false;
            Labels();
            foreach (var button in Buttons(menu))
                if (button && button.Piece) button.UpdateRequirements();
        }

        /// <summary>
        /// Also called directly by SetVisible and LateUpdate. Unsubscribing happens before the
        /// active check, so every instance drops the handler.
        /// </summary>
        void OnDisable()
        {
            Localization.OnLanguageChange -= RequestRefresh;
            if (active != this) return;
            active = null;
            if (header) header.gameObject.SetActive(false);
            if (panel)
            {
                panel.localScale = scale;
                panel.anchoredPosition = origin;
            }
        }

        internal void Commit()
        {
            // Ignores slider events that arrive before the header exists or while it is hidden.
            if (!slider || !header || !header.gameObject.activeSelf) return;
            Plugin.HudScale.Value = slider.value;
            Place();
            Labels();
        }

        internal void Drag(PointerEventData data)
        {
            // The pointer must be converted into the panel's parent space, where anchoredPosition
            // is measured.
            if (panel.parent is not RectTransform parent) return;
            // Overlay canvases convert with a null camera; other modes need the canvas camera.
            var camera = canvas.renderMode == RenderMode.ScreenSpaceOverlay ? null : canvas.worldCamera;
            if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(parent, data.position, camera, out var now) ||
                !RectTransformUtility.ScreenPointToLocalPointInRectangle(parent, data.position - data.delta, camera, out var was)) return;
            // The pointer's current and previous positions are converted and their difference is
            // added to the current offset; an offset of (10,0) with a 5-unit move right gives
            // (15,0). The offset is saved only when the drag ends.
            Place(panel.anchoredPosition - origin + now - was);
        }

        internal void SaveOffset()
        {
            // Stored relative to origin, so Place can reapply it to the captured position.
            if (panel && active == this) Plugin.HudOffset.Value = panel.anchoredPosition - origin;
        }

        void Place(Vector2? offset = null)
        {
            if (!panel || !viewport || panel == viewport) return;
            // Caps the scale so the panel plus the header fits the viewport. A 1920-wide viewport
            // and an 800-wide panel give 2.4; 1080 over 700+36 gives about 1.47; with HudScale 1.5
            // the panel ends at 1.47 times its original scale.
            float fitWidth = viewport.rect.width / Mathf.Max(1, panel.rect.width * Mathf.Abs(scale.x));
            float fitHeight = viewport.rect.height / Mathf.Max(1, (panel.rect.height + 36) * Mathf.Abs(scale.y));
            panel.localScale = scale * Mathf.Min(Plugin.HudScale.Value, fitWidth, fitHeight);
            panel.anchoredPosition = origin + (offset ?? Plugin.HudOffset.Value);
            // Measures the panel's bottom-left corner and the header's top-right corner in
            // viewport space, then shifts right or up when the first falls outside, and left or
            // down when the second does.
            panel.GetWorldCorners(corners);
            Vector3 bottom = viewport.InverseTransformPoint(corners[0]);
            header.GetWorldCorners(corners);
            Vector3 top = viewport.InverseTransformPoint(corners[2]);
            var area = viewport.rect;
            panel.position += viewport.TransformVector(new(Mathf.Max(0, area.xMin - bottom.x) + Mathf.Min(0, area.xMax - top.x),
                Mathf.Max(0, area.yMin - bottom.y) + Mathf.Min(0, area.yMax - top.y), 0));
            screen = new(Screen.width, Screen.height);
        }
    }

    public sealed class FloraDrag : MonoBehaviour, IDragHandler, IEndDragHandler
    {
        internal CultivatorGear Owner;
        /// <summary>
        /// Only left-button drags move the panel; ending any drag saves the offset.
        /// </summary>
        public void OnDrag(PointerEventData data) { if (data.button == PointerEventData.InputButton.Left) Owner.Drag(data); }
        public void OnEndDrag(PointerEventData data) { Owner.SaveOffset(); }
    }

    /// <summary>
    /// Dragging is true between pointer-down and pointer-up. Disabling clears it, so a lost
    /// pointer-up cannot leave it stuck, and pointer-up commits the value.
    /// </summary>
    public sealed class FloraSlider : Slider
    {
        internal CultivatorGear Owner;
        internal bool Dragging;
        public override void OnPointerDown(PointerEventData data) { Dragging = true; base.OnPointerDown(data); }
        public override void OnPointerUp(PointerEventData data) { base.OnPointerUp(data); Dragging = false; Owner.Commit(); }
        protected override void OnDisable() { Dragging = false; base.OnDisable(); }
    }

    /// <summary>
    /// Draws a gear as a ring of 32 quads: each step has an inner vertex at 35% of the radius and
    /// an outer one at full radius when i % 4 is 1 or 2, and at 77% otherwise, giving 8 teeth of
    /// two steps each. The centre stays hollow.
    /// </summary>
    sealed class FloraCog : MaskableGraphic
    {
        protected override void OnPopulateMesh(VertexHelper mesh)
        {
            mesh.Clear();
            var r = GetPixelAdjustedRect();
            float outer = Mathf.Min(r.width, r.height) * .5f;
            for (int i = 0; i < 32; i++)
            {
                float angle = Mathf.PI * 2 * i / 32;
                var tangent = new Vector2(Mathf.Cos(angle), Mathf.Sin(angle));
                float radius = i % 4 is 1 or 2 ? outer : outer * .77f;
                mesh.AddVert(r.center + tangent * outer * .35f, color, Vector2.zero);
                mesh.AddVert(r.center + tangent * radius, color, Vector2.zero);
            }

            for (int i = 0; i < 32; i++)
            {
                // The modulo joins step 31 back to step 0, closing the ring.
                int hubA = i * 2, tipA = hubA + 1, hubB = ((i + 1) % 32) * 2, tipB = hubB + 1;
                mesh.AddTriangle(hubA, hubB, tipA);
                mesh.AddTriangle(tipA, hubB, tipB);
            }
        }
    }

    [HarmonyPatch]
    static class DiscoveryRules
    {
        /// <summary>
        /// The player's set of known biome names.
        /// </summary>
        static readonly FieldRef<Player, HashSet<string>> Visited = AccessTools.FieldRefAccess<Player, HashSet<string>>("m_knownBiome");

        internal static bool Planting(Piece piece) => piece && (Catalogue.Added.ContainsKey(piece) || Catalogue.Native.ContainsKey(piece));

        internal static bool Cultivating(Player player) => player && Catalogue.Tool && player.GetBuildTool() == Catalogue.Tool;
        /// <summary>
        /// A per-biome custom-data key, written on the player at the first visit so the visit
        /// persists.
        /// </summary>
        static string Key(Heightmap.Biome biome) => "ValhAllFlora.visited." + (int)biome;

        /// <summary>
        /// None means there is no region requirement: exploration is off, the piece is not in
        /// Added, or it is marked Extra. Otherwise, the Recipe.Region checks come first, then
        /// specific model names, then the "Ygga" prefix.
        /// </summary>
        static Heightmap.Biome Region(Piece piece)
        {
            return Plugin.Explore.Value && Catalogue.Added.TryGetValue(piece, out var r) && !r.Extra
                ? r.Model switch
                {
                    _ when Recipe.Region(r.Id) == 1 => Heightmap.Biome.DeepNorth,
                    _ when Recipe.Region(r.Id) == 2 => Heightmap.Biome.AshLands,
                    "CloudberryBush" or "Bush01_heath" or "shrub_2_heath" or "Birch1_aut" or "Birch2_aut" => Heightmap.Biome.Plains,
                    "BlueberryBush" or "FirTree_small" or "FirTree_small_dead" or "PineTree" => Heightmap.Biome.BlackForest,
                    "SwampTree1" or "SwampTree2" or "HugeRoot1" or "SwampTree2_darkland" => Heightmap.Biome.Swamp,
                    _ when r.Model.StartsWith("Ygga", StringComparison.Ordinal) => Heightmap.Biome.Mistlands,
                    _ => Heightmap.Biome.None
                } : Heightmap.Biome.None;
        }

        static bool VisitedRegion(Player p, Heightmap.Biome biome)
        {
            // A missing requirement, the biome the player stands in, or a recorded visit all count
            // as visited.
            if (biome is Heightmap.Biome.None || p.GetCurrentBiome() == biome || p.m_customData.ContainsKey(Key(biome))) return true;
            string name = BiomeSector.GetBiomeName(biome);
            // The known-biome set is checked with both the raw and the localized biome name.
            return Visited(p).Contains(name) || Visited(p).Contains(Localization.instance.Localize(name));
        }

        /// <summary>
        /// With discovery on, every resource with a positive amount must be a known material;
        /// zero-amount entries are ignored.
        /// </summary>
        static bool Ingredients(Player player, Piece piece)
        {
            if (!Plugin.Discovery.Value) return true;
            foreach (var r in piece.m_resources)
                if (r.m_resItem && r.m_amount > 0 && !player.IsKnownMaterial(r.m_resItem.m_itemData.m_shared.m_name)) return false;
            return true;
        }

        internal static Policy.Access Access(Player p, Piece piece)
        {
            // The NoMap global key waives both the material and the region checks.
            bool global = ZoneSystem.instance && ZoneSystem.instance.GetGlobalKey(GlobalKeys.NoMap);
            return Policy.Decide(piece.m_enabled, p.NoCostCheat(), Plugin.ShowAll.Value, global || Ingredients(p, piece), global || VisitedRegion(p, Region(piece)));
        }

        internal static bool Locked(Player p, Piece piece) => Planting(piece) && p && Access(p, piece) is Policy.Access.Hidden or Policy.Access.Preview;

        internal static string Reason(Player p, Piece piece)
        {
            var missed = new List<string>();
            var region = Region(piece);
            // When the region is None or visited, no region part is added.
            string area = VisitedRegion(p, region) ? "" : " · " + Localization.instance.Localize(BiomeSector.GetBiomeName(region));
            if (Plugin.Discovery.Value)
                foreach (var r in piece.m_resources)
                    if (r.m_resItem && r.m_amount > 0 && !p.IsKnownMaterial(r.m_resItem.m_itemData.m_shared.m_name))
                        missed.Add(Localization.instance.Localize(r.m_resItem.m_itemData.m_shared.m_name));
            // The result is the locked text, then " · " and the region name if unvisited, then " ·
            // ", the discover text and the unknown materials separated by commas.
            return Plugin.Text("locked") + area + (missed.Count > 0 ? " · " + Plugin.Text("discover") + " " + string.Join(", ", missed) : "");
        }

        internal static void Refresh()
        {
            var p = Player.m_localPlayer;
            if (!Cultivating(p)) return;
            Live.Available(p);
            CultivatorGear.RequestRefresh();
        }

        [HarmonyPostfix, HarmonyPatch(typeof(Player), nameof(Player.AddKnownBiome))]
        static void Visit(Player __instance, BiomeSector biome)
        {
            // Repeat visits return early, so Refresh runs only once per biome.
            if (__instance != Player.m_localPlayer || biome.Biome is Heightmap.Biome.None) return;
            string key = Key(biome.Biome);
            if (__instance.m_customData.ContainsKey(key)) return;
            __instance.m_customData[key] = "1";
            Refresh();
        }

        [HarmonyPrefix, HarmonyPatch(typeof(Player), nameof(Player.AddKnownItem))]
        static void BeforeItem(Player __instance, ItemDrop.ItemData item, out bool __state)
        {
            // Records whether the item was unknown before the call, so the postfix refreshes only
            // for a new material seen while cultivating.
            __state = __instance == Player.m_localPlayer && Cultivating(__instance) && !__instance.IsKnownMaterial(item.m_shared.m_name);
        }

        [HarmonyPostfix, HarmonyPatch(typeof(Player), nameof(Player.AddKnownItem))]
        static void AfterItem(bool __state)
        {
            if (__state) Refresh();
        }

        [HarmonyPostfix, HarmonyPatch(typeof(Player), nameof(Player.ToggleNoPlacementCost))]
        static void Mode(Player __instance)
        {
            if (__instance == Player.m_localPlayer && Cultivating(__instance)) CultivatorGear.RequestRefresh();
        }

        /// <summary>
        /// Syncs each plantable piece's availability. Rejected pieces are removed from the set and
        /// from every category list, and other pieces are added. HashSet.Add returns false for
        /// pieces already present, which prevents duplicates. Category All goes to every list, and
        /// an out-of-range category is skipped.
        /// </summary>
        [HarmonyPostfix, HarmonyPatch(typeof(Player), "UpdateAvailablePiecesList")]
        static void Available(Player __instance) { if (Cultivating(__instance)) Filter(Catalogue.Tool, __instance, Catalogue.Tool.m_availableCategories); }

        internal static void Filter(PieceTable table, Player player, List<List<Piece>> categories)
        {
            foreach (var o in table.m_pieces)
                if (o && o.TryGetComponent(out Piece piece) && Planting(piece))
                {
                    if (Access(player, piece) is Policy.Access.Hidden)
                    {
                        if (table.m_availablePieces.Remove(piece))
                            foreach (var list in categories) list.Remove(piece);
                    }
                    else if (table.m_availablePieces.Add(piece))
                    {
                        if (piece.m_category is Piece.PieceCategory.All)
                        {
                            foreach (var list in categories) list.Add(piece);
                            continue;
                        }
                        if ((int)piece.m_category >= 0 && (int)piece.m_category < categories.Count) categories[(int)piece.m_category].Add(piece);
                    }
                }
        }

        [HarmonyPrefix, HarmonyPatch(typeof(Player), nameof(Player.HaveRequirements), typeof(Piece), typeof(Player.RequirementMode))]
        static bool Requirements(Player __instance, Piece piece, Player.RequirementMode mode, ref bool __result)
        {
            if (!Planting(piece)) return true;
            // In IsKnown mode, a plantable piece is known only when it is enabled and its region
            // is visited, whether or not the cultivator is held.
            if (mode == Player.RequirementMode.IsKnown)
            {
                bool discovered = piece.m_enabled && VisitedRegion(__instance, Region(piece));
                if (discovered) return true;
                __result = false;
                return false;
            }
            if (!Cultivating(__instance)) return true;

            var access = Access(__instance, piece);
            // Ready defers to the game's own check, Free reports true without it, and any other
            // access reports false.
            if (access is Policy.Access.Ready) return true;
            __result = access is Policy.Access.Free;
            return false;
        }

        [HarmonyPrefix, HarmonyPatch(typeof(BuildUi), nameof(BuildUi.OnSelectPiece))]
        static bool Select(Piece piece)
        {
            var p = Player.m_localPlayer;
            // A locked piece cannot be selected; the reason is shown in the centre of the screen
            // instead.
            if (!Cultivating(p) || !Locked(p, piece)) return true;
            p.Message(MessageHud.MessageType.Center, Reason(p, piece));
            return false;
        }

        [HarmonyPostfix, HarmonyPatch(typeof(Hud), nameof(Hud.SetupPieceInfo))]
        static void Info(Hud __instance, Piece piece)
        {
            var p = Player.m_localPlayer;
            if (!Cultivating(p) || !Planting(piece)) return;
            // A locked piece gets its reason appended. Under the cheat, the requirement icons are
            // hidden and a free note is added.
            if (Locked(p, piece)) { __instance.m_pieceDescription.text += "\n<color=#ffcd78>" + Reason(p, piece) + "</color>"; return; }
            if (p.NoCostCheat())
            {
                foreach (var item in __instance.m_requirementItems) item.SetActive(false);
                __instance.m_pieceDescription.text += "\n<color=#aedf85>" + Plugin.Text("free") + "</color>";
            }
        }
    }
}
