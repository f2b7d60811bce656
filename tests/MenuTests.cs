// Jobs 3 (Icons), 9 (Size while placing), 11 (Discovery) and 12 (Build menu): icons rendered one per
// frame, the size keys, readout and preview while placing, locked plants in the build menu, and the
// menu's tags, keyword search and header strip with the cultivator.
using System.Collections.Generic;
using System.Linq;
using Ellavex.ValhAllFlora;
using Example;
using HarmonyLib;
using Jotunn.Managers;
using StandIn;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    public class MenuTests
    {
        /// <summary>
        /// Touching World.Ground makes the shared world exist before any test in this class runs.
        /// The returned string is thrown away.
        /// </summary>
        static MenuTests() => World.Ground.ToString();
        /// <summary>
        /// The build UI of the one HUD, read again on each use.
        /// </summary>
        static BuildUi Menu => Hud.instance.m_buildUi;
        /// <summary>
        /// Newest centre message, or null while none has been shown.
        /// </summary>
        static string LastMessage => MessageHud.instance.m_messages.LastOrDefault();
        /// <summary>
        /// Pieces whose buttons still exist and are active, which is what the tag and search
        /// filters leave visible. The `b &amp;&amp;` test uses Unity's bool conversion, which is
        /// false for destroyed or null buttons.
        /// </summary>
        static IEnumerable<Piece> Shown => Menu.Buttons.Where(b => b && b.gameObject.activeSelf).Select(b => b.Piece);

        [Fact]
        public void RenderNextGivesOneQueuedPieceItsIconPerFrame()
        {
            // A cached icon that is gone is queued again when the scene loads.
            for (int i = 0; i < 200 && !World.Piece("WG_Plant_Birch1").m_icon.name.Contains("Birch1"); i++) Host.Frame();
            // Waits up to 200 frames for the birch icon to be the rendered one, then destroys that
            // sprite so the reload must queue the piece again.
            Object.Destroy(World.Piece("WG_Plant_Birch1").m_icon);
            Scene.UnloadScene();
            Scene.LoadScene();
            var piece = World.Piece("WG_Plant_Birch1");
            Menu.OpenBuildMenu();
            try
            {
                // Straight after the reload the piece does not yet carry a rendered icon.
                Assert.DoesNotContain("Birch1", piece.m_icon.name);
                int before = RenderManager.Instance.Rendered, frames = 0;
                while (!piece.m_icon.name.Contains("Birch1") && frames < 200) { Host.Frame(); frames++; }
                // The render counter grows by exactly the number of frames waited, so each of
                // those frames rendered one icon. The 200-frame cap ends the wait if the icon
                // never comes.
                Assert.Equal(before + frames, RenderManager.Instance.Rendered);
                // The button holds the same sprite as the piece, so it picked up the new icon.
                Assert.Same(piece.m_icon, Menu.Buttons.First(b => b.Piece == piece).Icon);
            }
            finally { Hud.CloseBuildUi(); }
        }

        [Fact]
        public void SizeKeysSetTheSizeShowItAndPIsHeldForThePreview()
        {
            var piece = World.Piece("WG_Plant_Birch1");
            // A Birch1 tree 10 m in front of the camera, scaled to 1.3, is what Insert samples
            // later.
            var tree = Object.Instantiate(Scene.Prefab("Birch1"), new Vector3(2010, 0, 0), Quaternion.identity);
            tree.transform.localScale = Vector3.one * 1.3f;
            var eye = GameCamera.instance.transform;
            var was = eye.position;
            eye.position = new Vector3(2000, 1.6f, 0);
            // Size 0 is the automatic size, which the readout calls natural size (50–100 %).
            using (World.Set(Catalogue.Scales[piece], 0f))
            try
            {
                // Moving the ground under the camera makes the aim hit ground rather than a plant.
                World.Ground.transform.position = new Vector3(2000, 0, 0);
                Host.Aim(World.Ground.GetComponent<Collider>());
                World.Player.SetSelectedPiece(piece);
                Host.Frames(2);
                Assert.Contains("natural size (50–100 %)", LastMessage);
                // Presses one key, runs the frame that reads it and returns the stored size.
                float Key(KeyCode key) { Host.Press(key); Host.Frame(); return Catalogue.Scales[piece].Value; }
                // Traced from 0: PageUp gives 1.1, PageDown 1.0, Shift+PageDown a fine step to
                // 0.99, Home resets to 0, End sets 1, and Insert with no plant in sight leaves 1
                // and says so.
                Assert.Equal(1.1f, Key(KeyCode.PageUp));
                Assert.Equal(1f, Key(KeyCode.PageDown));
                Host.Hold(KeyCode.LeftShift);
                Assert.Equal(.99f, Key(KeyCode.PageDown));
                Host.Release(KeyCode.LeftShift);
                Assert.Equal(0f, Key(KeyCode.Home));
                Assert.Equal(1f, Key(KeyCode.End));
                Assert.Equal(1f, Key(KeyCode.Insert));
                Assert.Equal("Center: No plant in sight", LastMessage);
                Host.Aim(tree.GetComponentInChildren<Collider>());
                // Aimed at the 1.3 tree, Insert copies that tree's scale.
                Assert.Equal(1.3f, Key(KeyCode.Insert));
                Assert.StartsWith("Center: Size · 130 %\nPageDown / PageUp   P · Preview", LastMessage);
                Hud.instance.SetupPieceInfo(piece);
                // The piece info in the build selection ends with the same size.
                Assert.EndsWith("130 %</color>", Hud.instance.m_buildSelection.text);
                // Clearing the draw list first means only the preview drawn while P is held is
                // counted.
                Host.ClearDrawCalls();
                Host.Hold(KeyCode.P);
                Host.Frame();
                Host.Release(KeyCode.P);
                var draw = Assert.Single(Host.DrawCalls);
                // The preview is drawn at the chosen 1.3 scale, compared to three decimals.
                Assert.Equal(1.3f, draw.matrix.lossyScale.x, 3);
                Host.Frame();
                // The frame after P is released adds no draw, so the preview lasts only while P is
                // held.
                Assert.Single(Host.DrawCalls);
            }
            finally { Object.Destroy(tree); Host.Aim(null); eye.position = was; }
        }

        [Fact]
        public void LockedPlantsAreRefusedShownWithShowAllAndUnlockedByAVisitANewItemOrTheCheat()
        {
            var player = World.Player;
            var region = World.Piece("WG_Plant_CloudberryBush");
            // A new item prefab registered in ZNetScene's private name map, keyed by the stable
            // hash of its name, lets a cost that names VAF_MenuSeed resolve.
            var seed = new GameObject("VAF_MenuSeed").AddComponent<ItemDrop>();
            seed.transform.SetParent(Scene.Prefabs, false);
            seed.m_itemData.m_shared.m_name = "Menu seed";
            var named = AccessTools.FieldRefAccess<ZNetScene, Dictionary<int, GameObject>>("m_namedPrefabs")(ZNetScene.instance);
            named["VAF_MenuSeed".GetStableHashCode()] = seed.gameObject;
            try
            {
                // Bush01 is made to cost an item the player does not know, so it is locked by
                // material. The cloudberry bush is locked by region.
                using (World.Set(Plugin.Overrides, Policy.Replace(Plugin.Overrides.Value, "Bush01", "cost=VAF_MenuSeed:1")))
                {
                    var material = World.Piece("WG_Plant_Bush01");
                    Assert.DoesNotContain(material, World.Tool.m_availablePieces);
                    Assert.DoesNotContain(region, World.Tool.m_availablePieces);
                    // Show all lists locked pieces, but their buttons refuse building and carry
                    // the badge.
                    using (World.Set(Plugin.ShowAll, true))
                    {
                        Menu.OpenBuildMenu();
                        var button = Menu.Buttons.First(b => b.Piece == material);
                        var badge = button.GetComponentInChildren<PlantBadge>(true).gameObject;
                        Assert.False(button.m_canBuild);
                        Assert.True(badge.activeSelf);
                        // Selecting a region-locked piece is refused with the biome's name, and
                        // the selection stays as it was.
                        Menu.OnSelectPiece(region);
                        Assert.Equal("Center: Locked · " + Localization.instance.Localize("$biome_plains"), LastMessage);
                        Assert.NotSame(region, player.GetSelectedPiece());
                        Hud.instance.SetupPieceInfo(material);
                        Assert.EndsWith("Locked · Discover Menu seed</color>", Hud.instance.m_pieceDescription.text);
                        // The no-cost cheat unlocks on the next frame: the button builds, the
                        // badge hides and the cost reads Free. The finally turns the cheat off and
                        // runs a frame, so the badge returns.
                        player.ToggleNoPlacementCost();
                        try
                        {
                            Host.Frame();
                            Assert.True(button.m_canBuild);
                            Assert.False(badge.activeSelf);
                            Hud.instance.SetupPieceInfo(material);
                            Assert.EndsWith("Free</color>", Hud.instance.m_pieceDescription.text);
                        }
                        finally { player.ToggleNoPlacementCost(); Host.Frame(); }
                        Assert.True(badge.activeSelf);
                    }
                    // With Show all off again, the region-locked piece is still absent.
                    Assert.DoesNotContain(region, World.Tool.m_availablePieces);
                    // Learning the seed unlocks the material lock, and visiting Plains unlocks the
                    // region lock.
                    player.AddKnownItem(seed.m_itemData);
                    Assert.Contains(material, World.Tool.m_availablePieces);
                    player.AddKnownBiome(new BiomeSector(Heightmap.Biome.Plains));
                    Assert.Contains(region, World.Tool.m_availablePieces);
                }
            }
            finally
            {
                // Removes the visit marker (keyed by the biome's int value) and the known biome,
                // then refreshes the rules so that later tests see the region lock again.
                player.m_customData.Remove("ValhAllFlora.visited." + (int)Heightmap.Biome.Plains);
                AccessTools.FieldRefAccess<Player, HashSet<string>>("m_knownBiome")(player).Remove("$biome_plains");
                DiscoveryRules.Refresh();
                named.Remove("VAF_MenuSeed".GetStableHashCode());
                Object.Destroy(seed.gameObject);
                Hud.CloseBuildUi();
            }
        }

        [Fact]
        public void CultivatorTagsSortThePlantsAndTheSearchFindsThemInEveryLanguage()
        {
            var birch = World.Piece("WG_Plant_Birch1");
            var thistle = World.Piece("WG_Plant_Pickable_Thistle");
            // The menu runs in German while the search is given French words, so names from other
            // languages must match too.
            Localization.instance.SetLanguage("German");
            try
            {
                Menu.OpenBuildMenu();
                Assert.Equal(new[] { "Landwirtschaft", "Forstwirtschaft", "Dekoration" }, Menu.m_tags);
                // SelectTag takes the PlantGroup value as the tab index; -1 clears the tag filter.
                Menu.SelectTag((int)PlantGroup.Forestry);
                Assert.Contains(birch, Shown);
                Assert.DoesNotContain(thistle, Shown);
                Menu.SelectTag(-1);
                Menu.SetSearchText("Bouleau");
                Assert.Contains(birch, Shown);
                Assert.DoesNotContain(thistle, Shown);
                Menu.SetSearchText("chardon");
                // Only the thistle matches the second word.
                Assert.Equal(new[] { thistle }, Shown);
            }
            finally
            {
                Localization.instance.SetLanguage("English");
                // Search text and tag persist on the shared menu, so both are reset before
                // closing.
                Menu.SetSearchText("");
                Menu.SelectTag(-1);
                Hud.CloseBuildUi();
            }
        }

        [Fact]
        public void HeaderOpensTheSettingsTogglesShowAllScalesAndDragsThePanel()
        {
            // Starts from scale 1, no offset and Show all off, so the values asserted below follow
            // only from the clicks and drags.
            using (World.Set(Plugin.HudScale, 1f))
            using (World.Set(Plugin.HudOffset, Vector2.zero))
            using (World.Set(Plugin.ShowAll, false))
            try
            {
                Menu.OpenBuildMenu();
                var header = Menu.transform.Find("Panel/ValhAllFlora");
                var panel = (RectTransform)header.parent;
                header.Find("Show all").GetComponent<Button>().onClick.Invoke();
                Host.Frame();
                Assert.True(Plugin.ShowAll.Value);
                // The button's label reflects the new state on the next frame.
                Assert.Equal("[×]  Show all", header.Find("Show all/Label").GetComponent<TMPro.TMP_Text>().text);
                var slider = header.GetComponentInChildren<FloraSlider>();
                var press = new PointerEventData(null);
                slider.OnPointerDown(press);
                // While the slider is held, the label already reads 120 % but the config keeps 1.
                // Only pointer up stores 1.2 and scales the panel.
                slider.value = 1.2f;
                Assert.Equal(1f, Plugin.HudScale.Value);
                Assert.Contains(header.GetComponentsInChildren<TMPro.TMP_Text>(), t => t.text == "120 %");
                slider.OnPointerUp(press);
                Assert.Equal(1.2f, Plugin.HudScale.Value);
                Assert.Equal(1.2f, panel.localScale.x, 3);
                var drag = header.GetComponent<FloraDrag>();
                // The drag moves the panel by its delta from the zero offset. The offset is stored
                // only when the drag ends.
                drag.OnDrag(new PointerEventData(null) { position = new Vector2(500, 400), delta = new Vector2(30, -20) });
                Assert.Equal(new Vector2(30, -20), panel.anchoredPosition);
                drag.OnEndDrag(press);
                Assert.Equal(new Vector2(30, -20), Plugin.HudOffset.Value);
                header.Find("Settings").GetComponent<Button>().onClick.Invoke();
                // The Settings button opens the panel and hides the piece selection.
                Assert.True(Panel.IsOpen);
                Assert.False(Hud.IsPieceSelectionVisible());
            }
            finally
            {
                Panel.Close();
                Hud.CloseBuildUi();
            }
        }

        [Fact]
        public void SizeKeysScaleTheGhostOfDecorStopAt500AndWaitWhileTheMenuIsOpen()
        {
            var bush = World.Piece("WG_Plant_Bush01");
            // Starts a little below the 500 % ceiling.
            using (World.Set(Catalogue.Scales[bush], 4.95f))
            try
            {
                World.Player.SetSelectedPiece(bush);
                Host.Frames(2);
                // Reads the player's private placement ghost, whose scale follows the stored size.
                var ghost = AccessTools.FieldRefAccess<Player, GameObject>("m_placementGhost")(World.Player).transform;
                Assert.Equal(4.95f, ghost.localScale.x, 3);
                // The decor readout carries only the PageDown / PageUp hint, without the P preview
                // shown for the birch.
                Assert.Equal("Center: Size · 495 %\nPageDown / PageUp", LastMessage);
                int shown = MessageHud.instance.m_messages.Count;
                Host.Frame();
                // A frame with no change adds no repeated message.
                Assert.Equal(shown, MessageHud.instance.m_messages.Count);
                // Two PageUps: 4.95 + 0.1 = 5.05 is held at 5, and the second press leaves 5.
                for (int i = 0; i < 2; i++) { Host.Press(KeyCode.PageUp); Host.Frame(); }
                Assert.Equal(5f, Catalogue.Scales[bush].Value);
                Assert.Equal(5f, ghost.localScale.x, 3);
                Menu.OpenBuildMenu();
                // While the build menu is open the size keys are ignored.
                Host.Press(KeyCode.PageDown);
                Host.Frame();
                Assert.Equal(5f, Catalogue.Scales[bush].Value);
            }
            finally { Hud.CloseBuildUi(); }
        }

        [Fact]
        public void HeaderKeepsThePanelOnScreenAndIgnoresShowAllUnderTheCheat()
        {
            int width = Host.ScreenWidth;
            using (World.Set(Plugin.HudScale, 1.5f))
            using (World.Set(Plugin.HudOffset, new Vector2(5000, 0)))
            using (World.Set(Plugin.ShowAll, false))
            try
            {
                Menu.OpenBuildMenu();
                var header = (RectTransform)Menu.transform.Find("Panel/ValhAllFlora");
                var panel = (RectTransform)header.parent;
                Host.ScreenWidth = 1000;
                Host.Frame();
                // Narrowing the screen to 1000 shrinks the scale to 1.25 on the next frame.
                Assert.Equal(1.25f, panel.localScale.x, 3);
                var corners = new Vector3[4];
                header.GetWorldCorners(corners);
                // GetWorldCorners fills bottom-left, top-left, top-right, bottom-right, so
                // corners[2] is the header's top-right corner. It lands at x 500, the right edge
                // of a 1000-wide screen.
                Assert.Equal(500f, ((RectTransform)Menu.transform).InverseTransformPoint(corners[2]).x, 1);
                var at = panel.anchoredPosition;
                // A right-button drag leaves the panel where it was.
                header.GetComponent<FloraDrag>().OnDrag(new PointerEventData(null) { button = PointerEventData.InputButton.Right, delta = new Vector2(0, -30) });
                Assert.Equal(at, panel.anchoredPosition);
                World.Player.ToggleNoPlacementCost();
                try
                {
                    Host.Frame();
                    var show = header.Find("Show all").GetComponent<Button>();
                    Assert.False(show.interactable);
                    // Under the cheat the Show all button is disabled, relabelled, and its click
                    // changes nothing.
                    Assert.Equal("NoCost · Show all", show.GetComponentInChildren<TMPro.TMP_Text>().text);
                    show.onClick.Invoke();
                    Assert.False(Plugin.ShowAll.Value);
                }
                finally { World.Player.ToggleNoPlacementCost(); }
            }
            finally
            {
                Host.ScreenWidth = width;
                Hud.CloseBuildUi();
            }
        }

        [Fact]
        public void RegionLocksLiftWithExploreOffOrTheNoMapKeyAndDisabledPlantsStayHiddenWhenFree()
        {
            var player = World.Player;
            var region = World.Piece("WG_Plant_CloudberryBush");
            // The player has not visited Plains, because the discovery test removes its visit.
            Assert.Equal(Policy.Access.Hidden, DiscoveryRules.Access(player, region));
            // With exploration off the region lock lifts, and it returns once the setting is back
            // on.
            using (World.Set(Plugin.Explore, false)) Assert.Contains(region, World.Tool.m_availablePieces);
            Assert.DoesNotContain(region, World.Tool.m_availablePieces);
            ZoneSystem.instance.SetGlobalKey("NoMap");
            // The NoMap global key also makes the region-locked plant ready.
            try { Assert.Equal(Policy.Access.Ready, DiscoveryRules.Access(player, region)); }
            finally { ZoneSystem.instance.m_globalKeys.Remove("NoMap"); }
            // Decide returns Hidden when its first argument is false, even with the other four
            // true.
            Assert.Equal(Policy.Access.Hidden, Policy.Decide(false, true, true, true, true));
        }
    }
}
