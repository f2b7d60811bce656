// Jobs 13 (Settings window) and 16 (Languages): the host opens Panel by F7 or the header's button, clicks
// and types into what a pass drew, and every section runs through Panel's own code.
using System;
using System.IO;
using System.Linq;
using System.Text;
using Ellavex.ValhAllFlora;
using Jotunn.Managers;
using StandIn;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Drives the settings Panel the way a user would: each frame the host records the controls
    /// drawn as "Kind: text" strings, and Click and Type queue requests that the next frame matches
    /// against those controls. Requests no control took are kept in Host.Unmatched, which Pass
    /// expects to be empty before it runs a second frame to show the results. Editing a stored
    /// value needs the Admin flag, and edits to Overrides, costs and sizes are scoped by World.Set.
    /// Foldouts keep their state between openings, so each test folds again what it unfolded.
    /// </summary>
    public class PanelTests
    {
        /// <summary>
        /// Touching World.Ground makes the shared world exist before any test here runs.
        /// </summary>
        static PanelTests() => World.Ground.ToString();

        /// <summary>
        /// Text for a label key in the panel's current language.
        /// </summary>
        static string T(string key) => Plugin.Text(key);
        /// <summary>
        /// Write-only switch for the synchronization admin flag, which gates stored edits.
        /// </summary>
        static bool Admin { set => SynchronizationManager.Instance.PlayerIsAdmin = value; }
        /// <summary>
        /// The custom model rows decoded from their config entry; "" means no rows.
        /// </summary>
        static string Rows => Live.Decode(Plugin.CustomRows.Value);

        /// <summary>Runs the pass that takes the requests, then one that shows their result.</summary>
        static void Pass() { Host.Frame(); Assert.Empty(Host.Unmatched); Host.Frame(); }
        /// <summary>
        /// F7 is the menu key unless a test binds another.
        /// </summary>
        static void Open() { Host.Press(KeyCode.F7); Host.Frame(); Assert.True(Panel.IsOpen); }
        /// <summary>
        /// Drops the "Kind: " prefix, so "Button: › Ashvine" becomes "› Ashvine".
        /// </summary>
        static string Shown(string control) => control.Substring(control.IndexOf(": ") + 2);

        /// <summary>Clicks a list entry by its plant name, whatever mark (selected, disabled) it carries.</summary>
        static void Pick(string name) { Host.Click(Host.Controls.Select(Shown).First(t => t.Replace("› ", "").Replace("× ", "") == name)); Pass(); }

        /// <summary>Clicks the first enabled button with this text drawn after the label.</summary>
        static void ClickAfter(string label, string text) => Host.Click(text, Host.Controls.TakeWhile(c => Shown(c) != label).Count(c => c == "Button: " + text));

        /// <summary>Opens a foldout that is closed (foldouts stay as left between openings).</summary>
        static void Unfold(string key) { if (Host.Shows("Toggle [ ]: " + T(key))) { Host.Click(T(key)); Pass(); } }
        /// <summary>
        /// Clicks each open foldout's label and runs one frame, closing them for the next test.
        /// </summary>
        static void Fold(params string[] keys) { foreach (var k in keys) if (Host.Shows("Toggle [x]: " + T(k))) Host.Click(T(k)); Host.Frame(); }

        [Fact]
        public void HeaderButtonOpensThePanelWhereAPlantsOptionsApplyAndEscapeCloses()
        {
            var menu = Hud.instance.m_buildUi;
            // Passing Overrides' present value scopes this test's edit to the block.
            using (World.Set(Plugin.Overrides, Plugin.Overrides.Value))
                try
                {
                    Admin = true;
                    menu.OpenBuildMenu(); Host.Frame();
                    // The search includes inactive objects while finding the header's Settings
                    // button.
                    menu.GetComponentsInChildren<UnityEngine.UI.Button>(true).First(b => b.name == "Settings").onClick.Invoke();
                    Assert.True(Panel.IsOpen); Assert.False(Hud.IsPieceSelectionVisible());
                    Host.Frame();
                    Pick("Beech log");
                    // The editor heading shows the display name, then the prefab name.
                    Assert.True(Host.Shows("Label: Beech log   ·   Beech1"));
                    // The field is found by its present text. Apply replaces Beech1's options, and
                    // the catalogue's cost key follows.
                    Host.Type("cost=Wood:5", "cost=Wood:4 grow=3000"); Host.Click(T("ui_apply")); Pass();
                    Assert.Equal("Beech1 cost=Wood:4 grow=3000", Plugin.Overrides.Value);
                    Assert.Equal("Wood:4", Catalogue.CostKey(World.Piece("WG_Plant_Beech1")));
                    Assert.True(Host.Shows("Label: " + T("ui_saved")));
                    // Escape closes the panel and returns the piece selection.
                    Host.Press(KeyCode.Escape); Host.Frame();
                    Assert.False(Panel.IsOpen); Assert.True(Hud.IsPieceSelectionVisible());
                }
                finally { Admin = false; Panel.Close(); Hud.CloseBuildUi(); }
        }

        [Fact]
        public void ListSearchesTabsAndRegionsAndPicksAPlant()
        {
            Open();
            try
            {
                Host.Type(T("ui_search"), "birch"); Pass();
                // The search keeps the birch and drops unrelated plants.
                Assert.True(Host.Shows("Button: Tall autumn birch")); Assert.False(Host.Shows("Button: Bush"));
                // The search is cleared first, so only the tab filters the list.
                Host.Type(T("ui_search"), ""); Host.Click(T("grapes")); Pass();
                Assert.True(Host.Shows("Button: Green vine")); Assert.False(Host.Shows("Button: Birch"));
                // The region filter narrows the list further to Ashvine.
                Host.Click(T("ash")); Pass();
                Assert.True(Host.Shows("Button: Ashvine")); Assert.False(Host.Shows("Button: Green vine"));
                Pick("Ashvine");
                // The picked entry is marked with "› " and opened in the editor.
                Assert.True(Host.Shows("Button: › Ashvine")); Assert.True(Host.Shows("Label: Ashvine   ·   VineAsh"));
            }
            finally { Host.Click(T("tab_all")); Host.Click(T("ui_all_biomes")); Host.Type(T("ui_search"), ""); Host.Frame(); Panel.Close(); }
        }

        [Fact]
        public void EditorRefusesBadOptionsUndoesAndSetsBaseCostProduceNativeSeedsAndSize()
        {
            var size = Catalogue.Scales[World.Piece("WG_Plant_Birch1")];
            using (World.Set(Plugin.Overrides, Plugin.Overrides.Value))
            using (World.Set(Plugin.Costs["Birch1"], 7))
            using (World.Set(size, 0f))
                try
                {
                    Admin = true; Open();
                    Pick("Beech log");
                    // A bad value is refused: the check label quotes the token, and the stored
                    // options stay "Beech1 cost=Wood:5".
                    Host.Type("cost=Wood:5", "grow=abc"); Host.Click(T("ui_apply")); Pass();
                    Assert.True(Host.Shows("Label: " + T("ui_check") + "grow=abc"));
                    Assert.Equal("Beech1 cost=Wood:5", Plugin.Overrides.Value);
                    // Undo restores the field's last stored text.
                    Host.Click(T("ui_undo")); Pass();
                    Assert.True(Host.Shows("TextField: cost=Wood:5"));
                    Pick("Birch");
                    // The int base cost refuses 2.5 (OK disabled, range shown), then takes 4; the personal size refuses 0.05.
                    Host.Type(T("ui_base_cost_0_hides"), "2.5"); Host.Type(T("ui_size_0_auto"), "0.05"); Pass();
                    // Each numeric field has its own OK; 2.5 is not an int and 0.05 is below the
                    // personal size range, so both are disabled.
                    Assert.Equal(2, Host.Controls.Count(c => c == "Button (disabled): OK"));
                    Assert.True(Host.Shows("Label: " + T("ui_range") + "  0 – 100"));
                    Host.Type(T("ui_base_cost_0_hides"), "4"); Host.Type(T("ui_size_0_auto"), "1.5"); Pass();
                    Host.Click("OK"); Host.Click("OK"); Pass();
                    // The base cost sets the amount of the birch's own seeds, replacing the 7 set
                    // above.
                    Assert.Equal(4, Plugin.Costs["Birch1"].Value); Assert.Equal(1.5f, size.Value);
                    Assert.Equal("BirchSeeds:4", Catalogue.CostKey(World.Piece("WG_Plant_Birch1")));
                    // The kale sapling has no localized name here, so it is listed by its token.
                    Pick("$piece_sapling_kale");
                    Host.Type(T("ui_species_options_clear_to"), "cost=Wood:2 grow=3000"); Host.Click(T("ui_apply")); Pass();
                    // Produce swaps the typed cost for one of the plant's own produce, leaving
                    // grow as it was.
                    Host.Click(T("ui_produce") + " × 1"); Pass();
                    Assert.Equal("Beech1 cost=Wood:5 / sapling_Kale cost=Kale:1 grow=3000", Plugin.Overrides.Value);
                    Host.Click(T("ui_native_seeds")); Pass();
                    // Native seeds removes the cost entry altogether. Entries stay joined by " / "
                    // after Beech1.
                    Assert.Equal("Beech1 cost=Wood:5 / sapling_Kale grow=3000", Plugin.Overrides.Value);
                    Assert.True(Host.Shows("TextField: grow=3000"));
                }
                finally { Admin = false; Panel.Close(); }
        }

        [Fact]
        public void PersonalOptionsSwitchAndAShortcutIsCapturedWhileEscapeCancels()
        {
            using (World.Set(Plugin.ShowAll, false))
            using (World.Set(Plugin.MenuKey, KeyCode.F7))
                try
                {
                    Open(); Unfold("ui_configure_shortcuts");
                    // Both clicks go in one pass: Show all is switched on, and the F7 button
                    // starts capturing a new key.
                    Host.Click(T("all")); Host.Click("F7"); Pass();
                    Assert.True(Plugin.ShowAll.Value);
                    Assert.True(Host.Shows("Button: " + T("ui_press_key")));
                    // The captured F8 becomes the menu key without closing the panel.
                    Host.Press(KeyCode.F8); Host.Frame();
                    Assert.Equal(KeyCode.F8, Plugin.MenuKey.Value); Assert.True(Panel.IsOpen);
                    Host.Click("F8"); Pass();
                    // Escape during a capture cancels it, keeps F8 and leaves the panel open.
                    Host.Press(KeyCode.Escape); Host.Frame();
                    Assert.Equal(KeyCode.F8, Plugin.MenuKey.Value); Assert.True(Panel.IsOpen);
                    Fold("ui_configure_shortcuts");
                    // Once folded, F8 acts as the menu key and closes the panel.
                    Host.Press(KeyCode.F8); Host.Frame();
                    Assert.False(Panel.IsOpen);
                }
                finally { Panel.Close(); }
        }

        [Fact]
        public void WorldSettingsGoThroughSharedAndAreReadOnlyForANonAdminWhileLocked()
        {
            using (World.Set(Plugin.Reap, true))
            using (World.Set(Plugin.GrowTime, Plugin.GrowTime.Value))
                try
                {
                    Open();
                    // Host.Frame is used instead of Pass because the click is expected to go
                    // unmatched: a non-admin sees the world settings disabled while they are
                    // locked.
                    Host.Click(T("ui_reap")); Host.Frame();
                    Assert.Contains("Click: " + T("ui_reap"), Host.Unmatched);
                    Assert.True(Plugin.Reap.Value); Assert.True(Host.Shows("Toggle [ ] (disabled): " + T("ui_times_spacing_and_yields")));
                    // A frame after becoming admin redraws the controls enabled.
                    Admin = true; Host.Frame(); Unfold("ui_times_spacing_and_yields");
                    int broadcasts = SynchronizationManager.Instance.Broadcasts;
                    Host.Click(T("ui_reap")); Host.Type(T("ui_growth_time"), "2.5"); Pass();
                    // ClickAfter picks the OK drawn after the growth time label, since other
                    // fields carry OK buttons too.
                    ClickAfter(T("ui_growth_time"), "OK"); Pass();
                    Assert.False(Plugin.Reap.Value); Assert.Equal(2.5f, Plugin.GrowTime.Value);
                    // The toggle and the growth time each go through Shared, with one broadcast
                    // each.
                    Assert.Equal(broadcasts + 2, SynchronizationManager.Instance.Broadcasts);
                    Fold("ui_times_spacing_and_yields");
                }
                finally { Admin = false; Panel.Close(); }
        }

        [Fact]
        public void GroupDefaultsAreBothParsedBeforeEitherIsStoredAndExclusionsApply()
        {
            using (World.Set(Plugin.TreeGroup, ""))
            using (World.Set(Plugin.CropGroup, ""))
            using (World.Set(Plugin.Disabled, ""))
                try
                {
                    Admin = true; Open(); Unfold("ui_groups"); Unfold("ui_models");
                    Host.Type(T("ui_tree_group"), "grow=3000"); Host.Type(T("ui_crop_group"), "grow=x"); Pass();
                    // The crop default is invalid, so neither default is stored, not even the
                    // valid tree default.
                    ClickAfter(T("ui_crop_group"), T("ui_apply")); Pass();
                    Assert.Equal("", Plugin.TreeGroup.Value);
                    Assert.True(Host.Shows("Label: " + T("ui_check") + "grow=x"));
                    Host.Type(T("ui_crop_group"), "radius=2"); Pass();
                    ClickAfter(T("ui_crop_group"), T("ui_apply")); Pass();
                    // Once both parse, one Apply stores both.
                    Assert.Equal("grow=3000", Plugin.TreeGroup.Value); Assert.Equal("radius=2", Plugin.CropGroup.Value);
                    Host.Type(T("ui_exclusions"), "Birch1"); Pass();
                    ClickAfter(T("ui_exclusions"), T("ui_apply")); Pass();
                    Assert.Equal("Birch1", Plugin.Disabled.Value);
                    // The exclusion disables the piece, and the list marks it with "× ".
                    Assert.False(World.Piece("WG_Plant_Birch1").m_enabled); Assert.True(Host.Shows("× Birch"));
                    Fold("ui_groups", "ui_models");
                }
                finally { Admin = false; Panel.Close(); }
        }

        [Fact]
        public void ModelRowsAreRefusedAddedAndDeletedAndTheExampleFileIsWritten()
        {
            const string row = "Oak1|Model|Wood|3|Oak log|Chêne";
            string example = Live.FloraPath + ".example";
            using (World.Set(Plugin.CustomRows, Plugin.CustomRows.Value))
                try
                {
                    Admin = true; Open(); Unfold("ui_models");
                    // help is the placeholder drawn in the empty row field; refused is the check
                    // label for a rejected row.
                    string help = "root07|Model|ElderBark|3|Root|Racine", refused = "Label: " + T("ui_check") + T("ui_extra");
                    // With extras off, even a well-formed row is refused.
                    using (World.Set(Plugin.Extras, false)) { Host.Type(help, row); Host.Click(T("ui_add_model")); Pass(); }
                    Assert.True(Host.Shows(refused)); Assert.Equal("", Rows);
                    // A display name with markup is refused.
                    Host.Type(help, "Oak1|Model|Wood|3|Oak <b>|Chêne"); Host.Click(T("ui_add_model")); Pass();
                    Assert.True(Host.Shows(refused)); Assert.Equal("", Rows);
                    Host.Type(help, row); Host.Click(T("ui_add_model")); Pass();
                    Assert.Equal(row, Rows); Assert.True(Host.Shows("Button: Oak log"));
                    // The delete button names the row's prefab after "×".
                    Host.Click("×   Oak1"); Pass();
                    Assert.Equal("", Rows); Assert.False(Host.Shows("Button: Oak log"));
                    Host.Click(T("ui_example")); Pass();
                    Assert.True(File.Exists(example)); Assert.True(Host.Shows("Label: " + example));
                    // A second export finds the example file already there and is refused.
                    Host.Click(T("ui_example")); Pass();
                    Assert.True(Host.Shows("Label: " + T("ui_check")));
                    Fold("ui_models");
                }
                finally { File.Delete(example); Admin = false; Panel.Close(); }
        }

        [Fact]
        public void LanguagesExportRefreshSelectAndGoBackToTheGameLanguage()
        {
            // folder is where files are written; path is the text drawn in the folder field, used
            // to find the name field beside it.
            string folder = Languages.Folder, path = "BepInEx/config/ValhAllFlora/Languages";
            try
            {
                Open(); Unfold("ui_languages");
                Host.Type(path, "Mine"); Host.Click(T("ui_export")); Pass();
                // Export writes the English labels under their wg_ keys.
                Assert.Contains("\"wg_ui_search\": \"Search\"", File.ReadAllText(Path.Combine(folder, "Mine.json")));
                Assert.True(Host.Shows("Label: " + T("ui_saved") + " · Mine.json")); Assert.True(Host.Shows("Button: Mine"));
                // Exporting the same name again is refused.
                Host.Click(T("ui_export")); Pass();
                Assert.True(Host.Shows("Label: " + T("ui_check")));
                File.WriteAllText(Path.Combine(folder, "Other.json"), "{\"wg_ui_search\": \"Find\"}");
                Host.Click(T("ui_refresh")); Pass();
                Host.Click("Other"); Pass();
                Assert.Equal("Other", Plugin.Language.Value);
                // Selecting the refreshed file switches labels at once and marks the choice with
                // ✓.
                Assert.True(Host.Shows("Label: Find")); Assert.True(Host.Shows("Button: ✓  Other"));
                File.WriteAllText(Path.Combine(folder, "Bad.json"), "{\"wg_ui_search\": \"<b>\"}");
                Host.Click(T("ui_refresh")); Pass(); Host.Click("Bad"); Pass();
                // A file whose label contains markup is refused, and the previous language stays.
                Assert.Equal("Other", Plugin.Language.Value); Assert.True(Host.Shows("Label: Find"));
                Host.Click(T("ui_game_language")); Pass();
                // An empty Language value follows the game language.
                Assert.Equal("", Plugin.Language.Value); Assert.True(Host.Shows("Label: Search"));
                Fold("ui_languages");
                // The window's contents are drawn after Draw returns, and still take the font chosen for the game language.
                Localization.instance.SetLanguage("Chinese"); Host.Frame();
                Assert.Equal("Microsoft YaHei wrapped", Host.LookOf("Label: " + T("ui_search")));
            }
            finally { Localization.instance.SetLanguage("English"); Languages.Select(""); Directory.Delete(Path.GetDirectoryName(folder), true); Panel.Close(); }
        }

        [Fact]
        public void LexiconImportRefusesAnythingButAFlatObjectOfPlainWgLabels()
        {
            // A flat object of one wg_ key with a plain string loads.
            Assert.Equal("Find", Lexicon.Import("{\"wg_a\": \"Find\"}")["wg_a"]);
            // Refused with InvalidDataException: a non-object, an empty object, a key without wg_,
            // non-string values, a blank label, a label starting with $, a 2049-character label
            // and a half-megabyte label.
            foreach (var json in new[] { "[]", "{}", "{\"a\": \"x\"}", "{\"wg_a\": 1}", "{\"wg_a\": {}}", "{\"wg_a\": \" \"}", "{\"wg_a\": \"$x\"}",
                "{\"wg_a\": \"" + new string('x', 2049) + "\"}", "{\"wg_a\": \"" + new string('x', 512 * 1024) + "\"}" })
                Assert.Throws<InvalidDataException>(() => Lexicon.Import(json));
            // A repeated key raises ArgumentException, and trailing content after the object
            // raises a Json exception.
            Assert.Throws<ArgumentException>(() => Lexicon.Import("{\"wg_a\": \"x\", \"wg_a\": \"y\"}"));
            Assert.ThrowsAny<Newtonsoft.Json.JsonException>(() => Lexicon.Import("{\"wg_a\": \"x\"} {}"));
        }
    }
}
