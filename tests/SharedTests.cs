// Jobs 14 (Shared edits), 15 (Live reload), the Seasons part of 8 (Hover timers) and 18 (Companion hammer):
// the parts that talk to the server, to the files on disk and to the two companion plug-ins.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using BepInEx.Logging;
using Ellavex.ValhAllFlora;
using Example;
using Jotunn.Managers;
using StandIn;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Covers setting edits that travel through Shared to the server, live reload of the config and
    /// flora files on disk, growth estimates from the Seasons plug-in and the companion hammer's
    /// recipe catalogue. Tests snapshot every config value with Values and write it all back with
    /// Restore, so edits made through the server path do not leak. Write pushes each file's write
    /// time a further minute ahead so the watcher sees it as changed, and Host.Frame(2.5f) gives
    /// the reload time to run. Reload unloads and loads the scene to rebuild the catalogue.
    /// </summary>
    public class SharedTests
    {
        /// <summary>
        /// Touching World.Ground makes the shared world exist before any test here runs.
        /// </summary>
        static SharedTests() => World.Ground.ToString();

        static readonly SynchronizationManager Sync = SynchronizationManager.Instance;
        /// <summary>
        /// Minutes added to each written file's time. It grows across all tests, so no two writes
        /// share a time.
        /// </summary>
        static int stamp;

        [Fact]
        public void AdminEditsAreStoredAndOtherEditsTravelByRpc()
        {
            var (broadcasts, saved, roof) = (Sync.Broadcasts, Values(), Plugin.NoRoof.Value);
            try
            {
                Sync.PlayerIsAdmin = true;
                // An admin's edit is applied directly.
                Shared.Set(Plugin.NoRoof, !roof);
                Assert.Equal(!roof, Plugin.NoRoof.Value);
                Sync.PlayerIsAdmin = false;
                // Unlocking lets a non-admin's edits reach the server.
                Plugin.Locked.Value = false;
                Shared.Set(Plugin.NoRoof, roof);
                Live.Save("Birch1", "grow=1234");
                Assert.Equal(roof, Plugin.NoRoof.Value);
                // The saved options for Birch1 are appended after the existing Beech1 entry.
                Assert.Equal("Beech1 cost=Wood:5 / Birch1 grow=1234", Plugin.Overrides.Value);
                // The admin edit and the two non-admin edits end in one broadcast each, three in
                // all.
                Assert.Equal(broadcasts + 3, Sync.Broadcasts);
            }
            finally
            {
                Sync.PlayerIsAdmin = false;
                Restore(saved);
            }
        }

        [Fact]
        public void TheServerDropsLockedNonPublicOversizedUnknownAndUnparsedEdits()
        {
            var (broadcasts, saved) = (Sync.Broadcasts, Values());
            try
            {
                // Sent while still locked, so it is dropped.
                Shared.Send("Recipe costs", "Birch1", "9");
                Plugin.Locked.Value = false;
                var unlocked = Values();
                // Each of the following is dropped: settings not open to shared edits, text over
                // the size limit, an unknown plant, a message from sender 999, and values that do
                // not parse or are not finite.
                Shared.Send("Garden", "EnableCustomModels", "false");
                Shared.Send("Garden", "ThirdPartyTreeDefaults", "grow=5");
                Shared.Send("Display", "Seasons", "false");
                Shared.Send("Recipe costs", "Birch1", "9" + new string(' ', 5000));
                Shared.Send("Plant", "Birch1", "grow=1234" + new string(' ', 600));
                Shared.Send("Plant", "NoSuchPlant", "grow=1234");
                Receive(999, "Recipe costs", "Birch1", "9");
                Shared.Send("Garden", "GrowthTimeFactor", "Infinity");
                Shared.Send("Garden", "GrowthTimeFactor", "NaN");
                Shared.Send("Garden", "AllowRoof", "yes");
                Assert.Equal(unlocked, Values());
                Assert.Equal(broadcasts, Sync.Broadcasts);
                // Valid edits apply and broadcast once each.
                Shared.Send("Recipe costs", "Birch1", "9");
                Shared.Send("Garden", "GrowthTimeFactor", "2.5");
                Assert.Equal((9, 2.5f), (Plugin.Costs["Birch1"].Value, Plugin.GrowTime.Value));
                Assert.Equal(broadcasts + 2, Sync.Broadcasts);
            }
            finally
            {
                Restore(saved);
            }
        }

        [Fact]
        public void EditedFilesOnDiskReachTheCatalogueAndPlacedPlants()
        {
            var (config, flora, species, broadcasts) = (File.ReadAllText(Plugin.Settings.ConfigFilePath), File.ReadAllText(Live.FloraPath), Plugin.Overrides.Value, Sync.Broadcasts);
            var plant = Put("WG_Plant_Birch1", 4000).GetComponent<Plant>();
            try
            {
                // Appends a Birch1 entry to the Species line of the config file on disk.
                Write(Plugin.Settings.ConfigFilePath, config.Replace("Species = " + species, "Species = " + species + " / Birch1 grow=1234"));
                var mark = ManualLogSource.History.Count;
                Write(Live.FloraPath, flora + "Oak1|Model|Wood|2|Oak log|Bûche de chêne\n");
                Host.Frame(2.5f);
                Host.Frame();
                // The rerun keeps the row the hammer claims reserved, as the start did, and builds it again nowhere.
                Assert.DoesNotContain(ManualLogSource.History.Skip(mark), l => l.Contains("Skipped"));
                Assert.Contains(ManualLogSource.History.Skip(mark), l => l.Contains(" 1 reserved, 0 skipped"));
                // The placed plant takes the reloaded grow time, and the new row's piece is
                // enabled.
                Assert.Equal(1234, plant.m_growTime);
                Assert.True(World.Piece("WG_Plant_Oak1").m_enabled);
                // The reload broadcasts once.
                Assert.Equal(broadcasts + 1, Sync.Broadcasts);
                Write(Live.FloraPath, flora);
                Host.Frame(2.5f);
                Host.Frame();
                // Removing the row from the file disables its piece again.
                Assert.False(World.Piece("WG_Plant_Oak1").m_enabled);
            }
            finally
            {
                Plugin.Overrides.Value = species;
                Write(Live.FloraPath, flora);
                Host.Frame(2.5f);
                UnityEngine.Object.Destroy(plant.gameObject);
                Reload();
            }
        }

        [Fact]
        public void TickRefreshesAfterASyncAndSkipsABadFloraFileAndAMissingConfig()
        {
            var (flora, data, debug) = (File.ReadAllText(Live.FloraPath), Plugin.Extension.Value, Plugin.DebugMode.Value);
            var config = Plugin.Settings.ConfigFilePath;
            try
            {
                Plugin.DebugMode.Value = true;
                Host.Frame();
                var mark = ManualLogSource.History.Count;
                // A synchronization makes the next frame refresh the catalogue exactly once,
                // logged in debug mode.
                SynchronizationManager.Synchronized();
                Host.Frame();
                Assert.Single(ManualLogSource.History.Skip(mark), l => l.Contains("Catalogue refresh"));
                Write(Live.FloraPath, flora + "Oak1|Model\n");
                File.Move(config, config + ".away");
                mark = ManualLogSource.History.Count;
                Host.Frame(2.5f);
                Host.Frame(2.5f);
                // Split("] ")[1] drops the log prefix. The bad row gives the only warning, and the
                // missing config file gives none.
                Assert.Equal(new[] { "Invalid or duplicate extra recipe: Oak1|Model" }, ManualLogSource.History.Skip(mark).Where(l => l.Contains("Warning")).Select(l => l.Split("] ")[1]));
                // The extension data is unchanged by the bad file.
                Assert.Equal(data, Plugin.Extension.Value);
            }
            finally
            {
                if (File.Exists(config + ".away")) File.Move(config + ".away", config);
                Plugin.DebugMode.Value = debug;
                Write(Live.FloraPath, flora);
                Host.Frame(2.5f);
            }
        }

        [Fact]
        public void GrowthTimerTakesTheSeasonsEstimate()
        {
            var plant = Put("Beech_Sapling", 4200).GetComponent<Plant>();
            Host.Frame();
            try
            {
                Seasons.Seasons.seasonState.m_factor = 2;
                // A season factor of 2 doubles the 50-minute remainder to 1 h 40 min. With Seasons
                // off the plain time shows.
                Assert.EndsWith("1 h 40 min</color>", plant.GetHoverText());
                using (World.Set(Plugin.UseSeasons, false)) Assert.EndsWith("50 min 00 s</color>", plant.GetHoverText());
            }
            finally
            {
                Seasons.Seasons.seasonState.m_factor = 1;
                UnityEngine.Object.Destroy(plant.gameObject);
            }
        }

        [Fact]
        public void SeasonsAnswersPickablesAndFallsBackWhenOffOrOutOfRange()
        {
            var bush = Put("WG_Plant_RaspberryBush", 4400).GetComponent<Pickable>();
            // Marks the bush as picked now, so a respawn time is running.
            bush.GetComponent<ZNetView>().GetZDO().Set(ZDOVars.s_pickedTime, ZNet.instance.GetTime().Ticks);
            var state = Seasons.Seasons.seasonState;
            try
            {
                state.m_factor = 2;
                // Factor 2 gives respawn minutes × 60 s × 2 = × 120.
                Assert.Equal(bush.m_respawnTimeMinutes * 120, SeasonsTime.Estimate(bush, 7));
                // Negative, NaN and very large factors fall back to the caller's 7.
                foreach (var factor in new[] { -1, double.NaN, 1e12 })
                {
                    state.m_factor = factor;
                    Assert.Equal(7, SeasonsTime.Estimate(bush, 7));
                }
                state.m_factor = 2;
                using (World.Set(Plugin.UseSeasons, false)) Assert.Equal(7, SeasonsTime.Estimate(bush, 7));
            }
            finally
            {
                state.m_factor = 1;
                UnityEngine.Object.Destroy(bush.gameObject);
            }
        }

        [Fact]
        public void TheHammerCatalogueReservesItsRecipes()
        {
            var mark = ManualLogSource.History.Count;
            Reload();
            // The hammer's catalogue reserves shrub_2, which is logged and not built, while other
            // plants are built.
            Assert.Contains(ManualLogSource.History.Skip(mark), l => l.EndsWith("Reserved for ValhAllCraft: shrub_2"));
            Assert.DoesNotContain(World.Tool.m_pieces, p => p.name == "WG_Plant_shrub_2");
            Assert.Contains(World.Tool.m_pieces, p => p.name == "WG_Plant_VineGreen");
        }

        [Fact]
        public void AHammerWithoutItsCatalogueFallsBackToTheFixedList()
        {
            // Keeps the real hammer's plug-in entry, which the finally puts back.
            var hammer = Chainloader.PluginInfos["Ellavex.Worldcraft"];
            var bare = new GameObject("Bare hammer").AddComponent<BareHammer>();
            var mark = ManualLogSource.History.Count;
            try
            {
                Reload();
                // A hammer plug-in without its Catalogue makes the reload fall back to the fixed
                // list, which does not reserve shrub_2.
                Assert.Contains(ManualLogSource.History.Skip(mark), l => l.EndsWith("ValhAllCraft compatibility fallback — Missing Worldcraft.Catalogue"));
                Assert.Contains(World.Tool.m_pieces, p => p.name == "WG_Plant_shrub_2");
                // ValidateExtra refuses this row under the fallback list.
                Assert.Throws<InvalidDataException>(() => Catalogue.ValidateExtra(Recipe.Read("Oak1|VineAsh_sapling|Acorn|2|Oak|Chêne").Last()));
            }
            finally
            {
                Chainloader.PluginInfos["Ellavex.Worldcraft"] = hammer;
                UnityEngine.Object.Destroy(bare.gameObject);
                Reload();
            }
            // With the real hammer back, shrub_2 is reserved again.
            Assert.DoesNotContain(World.Tool.m_pieces, p => p.name == "WG_Plant_shrub_2");
        }

        /// <summary>
        /// A plug-in with the hammer's GUID and no members.
        /// </summary>
        [BepInPlugin("Ellavex.Worldcraft", "Worldcraft", "1.0.0")]
        public class BareHammer : BaseUnityPlugin { }

        /// <summary>
        /// Snapshot of every config entry's boxed value, keyed by its definition.
        /// </summary>
        static Dictionary<ConfigDefinition, object> Values() =>
            Plugin.Settings.Keys.ToDictionary(k => k, k => Plugin.Settings[k.Section, k.Key].BoxedValue);

        static void Restore(Dictionary<ConfigDefinition, object> saved)
        {
            // Writes each saved value back, then runs a frame so dependent state updates.
            foreach (var (key, value) in saved) Plugin.Settings[key.Section, key.Key].BoxedValue = value;
            Host.Frame();
        }

        static void Reload()
        {
            // A frame after each step lets the unload and the load finish.
            Scene.UnloadScene();
            Host.Frame();
            Scene.LoadScene();
            Host.Frame();
        }

        /// <summary>
        /// Calls Shared's private Receive as if from a peer. The package holds section, key and
        /// text in that order, rewound so reading starts at the front.
        /// </summary>
        static void Receive(long sender, string section, string key, string text)
        {
            var package = new ZPackage();
            foreach (var part in new[] { section, key, text }) package.Write(part);
            package.SetPos(0);
            var routine = (IEnumerator)typeof(Shared).GetMethod("Receive", BindingFlags.NonPublic | BindingFlags.Static)!.Invoke(null, new object[] { sender, package })!;
            // The coroutine is run to its end at once, without frames in between.
            while (routine.MoveNext()) { }
        }

        static void Write(string path, string text)
        {
            File.WriteAllText(path, text);
            // Moves the write time one minute further ahead on each call.
            File.SetLastWriteTimeUtc(path, DateTime.UtcNow.AddMinutes(++stamp));
        }

        static GameObject Put(string piece, float x)
        {
            // Gives the player every resource the piece costs before placing it, at x on the
            // x-axis. Each test uses its own x, so the plants stay apart.
            foreach (var cost in World.Piece(piece).m_resources) World.Player.GetInventory().AddItem(cost.m_resItem.m_itemData.m_shared.m_name, cost.m_amount);
            return World.Place(piece, new Vector3(x, 0, 0));
        }
    }
}
