// Job 17 (Labels): every "$wg_" token shown reads in the game's language from the embedded label table,
// English for a language the table lacks; and the checks of the recipe table (Recipe.Read, Live.Combine).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using BepInEx.Logging;
using Ellavex.ValhAllFlora;
using Jotunn.Managers;
using StandIn;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Labels are checked by switching the game language, and each test restores the language or
    /// window state it changes.
    /// </summary>
    public class LabelTests
    {
        /// <summary>
        /// Reading World.Ground here makes it evaluate before any test runs; the value is
        /// discarded.
        /// </summary>
        static LabelTests() => World.Ground.ToString();

        /// <summary>
        /// The tool's pieces narrowed to this catalogue's own, as Piece components.
        /// </summary>
        static IEnumerable<Piece> Ours => World.Tool.m_pieces.Where(Catalogue.Ours).Select(p => p.GetComponent<Piece>());
        static string Shown(string text) => Localization.instance.Localize(text);

        /// <summary>Runs the check in each of the table's languages, then in one it lacks (read as English).</summary>
        static void InEachLanguage(Action<string, int> check)
        {
            var before = Localization.instance.GetSelectedLanguage();
            try
            {
                // A language missing from the table is added last: IndexOf gives -1, Math.Max
                // turns it into column 0, and the expected text becomes the English one.
                foreach (var language in Lexicon.Languages.Append("Klingon"))
                {
                    Localization.instance.SetLanguage(language);
                    check(language, Math.Max(0, Array.IndexOf(Lexicon.Languages, language)));
                }
            }
            finally { Localization.instance.SetLanguage(before); }
        }

        [Fact]
        public void StartRegistersTheBuiltInRecipesByName()
        {
            var builtIn = Recipe.Read().ToArray();
            // No built-in row is extra, and the plugin's non-extra recipes keep the built-in
            // tokens in the same order.
            Assert.DoesNotContain(builtIn, r => r.Extra);
            Assert.Equal(builtIn.Select(r => r.Token), Plugin.Recipes.Where(r => !r.Extra).Select(r => r.Token));
            // The shrub_2 model is logged as reserved, so its row is left out of the name check.
            Assert.Contains(ManualLogSource.History, l => l.EndsWith("Reserved for ValhAllCraft: shrub_2"));
            foreach (var row in builtIn.Where(r => r.Model != "shrub_2"))
                Assert.Equal(row.English, Shown(World.Piece("WG_Plant_" + row.Id).m_name));
        }

        [Fact]
        public void LabelsReadInTheGameLanguageAndEnglishOtherwise()
        {
            var menu = Hud.instance.m_buildUi;
            InEachLanguage((language, index) =>
            {
                foreach (var label in Lexicon.Labels)
                {
                    Assert.False(string.IsNullOrWhiteSpace(label.Value[index]), label.Key);
                    // The key's first 3 characters, "wg_", are dropped because Plugin.Text takes
                    // the bare label name.
                    Assert.Equal(label.Value[index], Plugin.Text(label.Key[3..]));
                }
                foreach (var piece in Ours)
                {
                    Assert.DoesNotContain("$wg_", Shown(piece.m_name) + Shown(piece.m_description));
                    // A description is a "$" token, so dropping its first character gives the
                    // table key.
                    Assert.Equal(Lexicon.Labels[piece.m_description[1..]][index], Shown(piece.m_description));
                }
                foreach (var added in Catalogue.Added.Where(a => !a.Value.Extra))
                    Assert.Equal(Lexicon.Labels[added.Value.Token][index], Shown(added.Key.m_name));
                Assert.Equal(language == "French" ? "Bûche de hêtre" : "Beech log", Shown(World.Piece("WG_Plant_Beech1").m_name));
                menu.OpenBuildMenu();
                // The build menu's tags follow the order of the PlantGroups keys, each shown in
                // the current language.
                Assert.Equal(PlantGroups.Keys.Select(k => Lexicon.Labels["wg_" + k][index]), menu.m_tags);
                Hud.CloseBuildUi();
            });
            Assert.Equal("Tout afficher", Lexicon.Labels["wg_all"][1]);
            Assert.Equal("Показать все", Lexicon.Labels["wg_all"][2]);
            Assert.Equal("Mostrar todo", Lexicon.Labels["wg_all"][6]);
        }

        [Fact]
        public void SettingsWindowShowsNoTokenInAnyLanguage()
        {
            // The window's state is put back afterwards, so other tests find it as they left it.
            var state = typeof(Panel).GetFields(BindingFlags.Static | BindingFlags.NonPublic).Where(f => !f.IsInitOnly).ToDictionary(f => f, f => f.GetValue(null));
            bool admin = SynchronizationManager.Instance.PlayerIsAdmin;
            // Admin rights are switched on for the window here and set back to their earlier value
            // in finally.
            SynchronizationManager.Instance.PlayerIsAdmin = true;
            try
            {
                Host.Press(Plugin.MenuKey.Value);
                Host.Frame();
                // Each control reads as "Type: text"; the text after ": " is matched, and the
                // first one ending in the kale sapling's token is clicked.
                Host.Click(Host.Controls.Select(c => c[(c.IndexOf(": ") + 2)..]).First(t => t.EndsWith("$piece_sapling_kale")));
                Host.Frame();
                foreach (var foldout in new[] { "ui_languages", "ui_groups", "ui_models", "ui_configure_shortcuts", "ui_times_spacing_and_yields", "ui_show_option_examples" })
                    if (Host.Controls.Contains("Toggle [ ]: " + Plugin.Text(foldout))) Host.Click(Plugin.Text(foldout));
                Host.Frame();
                InEachLanguage((language, index) =>
                {
                    Host.Frame();
                    Assert.Contains("Window: ValhAllFlora   ·   " + Lexicon.Labels["wg_ui_cultivator"][index], Host.Controls);
                    foreach (var key in new[] { "wg_ui_language_help", "wg_ui_modtrees", "wg_ui_model_help", "wg_ui_settings", "wg_ui_spacing", "wg_syntax", "wg_ui_produce", "wg_birch1" })
                        Assert.True(Host.Shows(Lexicon.Labels[key][index]), language + " " + key);
                    Assert.DoesNotContain(Host.Controls, c => c.Contains("$wg_"));
                });
            }
            finally
            {
                Panel.Close();
                SynchronizationManager.Instance.PlayerIsAdmin = admin;
                foreach (var field in state) field.Key.SetValue(null, field.Value);
            }
        }

        [Fact]
        public void ExtraRowsOnlyWarnWhileTheCombinedDataRefusesThem()
        {
            int builtIn = Recipe.Read().Count();
            var warnings = new List<string>();
            // Of the 13 data lines, only root07 and the padded Heath rock row are accepted; each
            // of the other 11 raises one warning, and the comment and blank lines are skipped.
            var rows = Recipe.Read(string.Join("\n",
                "# a comment", "  ", "root07|Model|ElderBark|3|Root|Racine",
                " Heath rock | Debris | Stone | 2 | Heath rock | Rocher | Flint:1 ",
                "Birch1|Birch_Sapling|BirchSeeds|3|Birch|Bouleau", "bush01 heath|Decor|Wood|2|Heath|Lande", "ROOT07|Model|Wood|3|Root|Racine",
                "bad!|Decor|Wood|2|Bad|Mauvais", "cost0|Decor|Wood|0|Free|Gratuit", "cost101|Decor|Wood|101|Dear|Cher", "signed|Decor|Wood|+2|Signed|Signe",
                "forest|Forest|Wood|2|Forest|Forêt", "short|Decor|Wood|2|Short", "blank|Decor| |2|Blank|Vide", "price|Decor|Wood|2|Price|Prix|Stone"),
                warnings.Add).ToArray();

            Assert.Equal(builtIn + 2, rows.Length);
            // The padded name is trimmed and its inner space becomes an underscore, and its token
            // is lowercased.
            Assert.Equal(new[] { "root07", "Heath_rock" }, rows.Where(r => r.Extra).Select(r => r.Id));
            // The last row is Heath rock, whose price is its 2 Stone followed by the extra Flint:1
            // entry.
            Assert.Equal("Stone:2,Flint:1", rows[^1].Price(2));
            Assert.Equal("wg_heath_rock", rows[^1].Token);
            Assert.Equal(11, warnings.Count);
            Assert.All(warnings, w => Assert.StartsWith("Invalid or duplicate extra recipe: ", w));
            Assert.Contains("Invalid or duplicate extra recipe: Birch1|Birch_Sapling|BirchSeeds|3|Birch|Bouleau", warnings);

            // Reading is lazy: nothing is checked until the rows are enumerated.
            var lazy = Recipe.Read("bad!|Decor|Wood|2|Bad|Mauvais", s => throw new InvalidDataException(s));
            Assert.Throws<InvalidDataException>(() => lazy.ToArray());

            static string Encode(string text) => Convert.ToBase64String(Encoding.UTF8.GetBytes(text));
            // A leading byte-order mark is tolerated, and an empty second table adds nothing: the
            // built-ins plus root07.
            Assert.Equal(builtIn + 1, Live.Combine(Encode("\uFEFFroot07|Model|ElderBark|3|Root|Racine"), "").Length);
            // Where Read only warns, Combine throws: a built-in Bush01 repeated in the second
            // table fails with the warning text as the message.
            var error = Assert.Throws<InvalidDataException>(() => Live.Combine(Encode("root07|Model|ElderBark|3|Root|Racine"), Encode("Bush01|Decor|Wood|2|Bush|Buisson")));
            Assert.Equal("Invalid or duplicate extra recipe: Bush01|Decor|Wood|2|Bush|Buisson", error.Message);
        }
    }
}
