// Jobs 1 (Start) and 2 (Catalogue): Awake binds, imports and migrates the older config and applies every
// patch; ZNetScene.Awake registers the catalogue and OnDestroy undoes it.
using System.IO;
using System.Linq;
using BepInEx.Logging;
using Ellavex.ValhAllFlora;
using Example;
using HarmonyLib;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Checks that start-up over World's older config leaves a sectioned config, a flora file, one
    /// backup, the expected costs and settings and 36 patched methods, and that the catalogue
    /// enters the cultivator and leaves and returns with the scene.
    /// </summary>
    public class StartTests
    {
        /// <summary>
        /// Touching World.Ground runs World's one-time start, so the older files exist and the
        /// plug-in is running before any test reads its state.
        /// </summary>
        static StartTests() => World.Ground.ToString();

        [Fact]
        public void StartBindsImportsAndMigratesTheOlderConfig()
        {
            var config = File.ReadAllText(Path.Combine(World.Folder, "Ellavex.ValhAllFlora.cfg"));
            foreach (var section in new[] { "Garden", "Display", "Catalogue", "Keys", "Recipe costs", "Sizes" }) Assert.Contains("[" + section + "]", config);
            Assert.True(File.Exists(Live.FloraPath));
            Assert.Single(Directory.GetFiles(World.Folder, "Ellavex.ValhAllFlora.cfg.pre-0.2.0-*.bak"));
            // The older file set Bush01 to 3 and Birch1 to 7; only Birch1 is expected to keep its
            // value.
            Assert.Equal(2, Plugin.Costs["Bush01"].Value);
            Assert.Equal(7, Plugin.Costs["Birch1"].Value);
            // Beech1's older cost of 5 becomes an override line, so its catalogue piece later
            // costs Wood:5 rather than the 3 in the older flora file.
            Assert.Equal("Beech1 cost=Wood:5", Plugin.Overrides.Value);
            Assert.True(Plugin.CanRemoveFlora.Value);
            var patched = Harmony.GetAllPatchedMethods().Count(m => Harmony.GetPatchInfo(m).Owners.Contains(Plugin.Guid));
            Assert.Equal(36, patched);
        }

        [Fact]
        public void SceneRegistersTheCatalogueAndClearUndoesIt()
        {
            Assert.Contains(ManualLogSource.History, l => l.Contains("ValhAllFlora registered 5"));
            var names = World.Tool.m_pieces.Select(p => p.name).ToList();
            Assert.Contains("WG_Plant_Birch1", names);
            Assert.Contains("WG_Plant_Beech1", names);
            Assert.Equal("BeechSeeds:1", Catalogue.CostKey(World.Piece("Beech_Sapling")));
            Assert.Equal("Wood:2", Catalogue.CostKey(World.Piece("WG_Plant_Bush01")));
            Assert.Equal("Wood:5", Catalogue.CostKey(World.Piece("WG_Plant_Beech1")));
            // Unloading must strip every WG_ piece and turn removal off, and loading again must
            // bring the pieces back.
            Scene.UnloadScene();
            Assert.DoesNotContain(World.Tool.m_pieces, p => p.name.StartsWith("WG_"));
            Assert.False(World.Tool.m_canRemovePieces);
            Scene.LoadScene();
            Assert.Contains(World.Tool.m_pieces, p => p.name == "WG_Plant_Birch1");
        }
    }
}
