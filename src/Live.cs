/*
 * Keeps per-plant rules and recipe data current. Setting changes and configuration sync only raise
 * flags, and Tick acts on them later by calling Refresh. Refresh reparses the overrides, rebuilds
 * recipes only when the extension text or custom rows differ from the last build, then updates the
 * catalogue, loaded plants and the local player. On a server, or with no network, Tick polls the
 * config file and the flora file every two seconds, stores the flora file as base64 and broadcasts
 * it. For layers group defaults under per-plant rules for external plants.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using Jotunn.Managers;
using Jotunn.Utils;
using UnityEngine;

namespace Ellavex.ValhAllFlora;

// Storage, synchronisation and merge of configurable recipe data.
static class Live
{
    /// <summary>
    /// Last compiled "extension|rows" pair; because the key contains "|", the first Refresh always
    /// counts as a change, even when both are empty.
    /// </summary>
    static string active = "";
    /// <summary>
    /// GetLastWriteTimeUtc gives a fixed early time for a missing file, so creating the file later
    /// registers as a change.
    /// </summary>
    static DateTime cfg, flora;
    static bool dirty, refreshMarkers;
    /// <summary>
    /// The unscaled time before which Tick skips file polling.
    /// </summary>
    static float next;
    static Dictionary<string, Policy> rules = new(System.StringComparer.OrdinalIgnoreCase);
    static readonly Action<Player> Known = AccessTools.MethodDelegate<Action<Player>>(AccessTools.Method(typeof(Player), "UpdateKnownRecipesList"));
    internal static readonly Action<Player> Available = AccessTools.MethodDelegate<Action<Player>>(AccessTools.Method(typeof(Player), "UpdateAvailablePiecesList"));
    static readonly Action<SynchronizationManager> Sync = AccessTools.MethodDelegate<Action<SynchronizationManager>>(AccessTools.Method(typeof(SynchronizationManager), "SynchronizeChangedConfig"));

    internal static string FloraPath => Path.Combine(Paths.ConfigPath, "Ellavex.ValhAllFlora.flora.txt");
    internal static Policy Specific(string? id) => id != null && rules.TryGetValue(id, out Policy? rule) ? rule : Policy.Empty;

    /// <summary>
    /// An external plant gets its tree or crop group defaults merged with its own rule, while other
    /// ids get only their own rule. An external tree with ModTrees off gets Policy.Empty, and a
    /// malformed group string falls back to the plant's own rule.
    /// </summary>
    internal static Policy For(string? id)
    {
        if (id == null || !Catalogue.Foreign.TryGetValue(id, out bool tree))
            return Specific(id);
        if (!Applies(id))
            return Policy.Empty;
        try
        {
            return Policy.Merge(Policy.Parse(tree ? Plugin.TreeGroup.Value : Plugin.CropGroup.Value), Specific(id));
        }
        catch (FormatException)
        {
            return Specific(id);
        }
    }

    /// <summary>
    /// Ids not listed in Catalogue.Foreign, and null, always apply.
    /// </summary>
    internal static bool Applies(string? id) => id != null && Catalogue.Foreign.TryGetValue(id, out bool tree) ? tree ? Plugin.ModTrees.Value : Plugin.ModCrops.Value : true;
    /// <summary>
    /// With Separate on, added recipes are never allowed in any biome and native ones follow
    /// NativeAnywhere; otherwise AllBiomes decides for both.
    /// </summary>
    internal static bool AnyBiome(bool added) => Plugin.Separate.Value ? !added && Plugin.NativeAnywhere.Value : Plugin.AllBiomes.Value;

    internal static string Decode(string data) => Encoding.UTF8.GetString(Convert.FromBase64String(data)).TrimStart('\uFEFF');
    /// <summary>
    /// The newline stops the file's last line from merging with the first custom row, and any parse
    /// message throws, so one bad row fails the whole combination.
    /// </summary>
    internal static Recipe[] Combine(string file, string menu) => [.. Recipe.Read(Decode(file) + "\n" + Decode(menu), s => throw new InvalidDataException(s))];

    /// <summary>
    /// Returns true with empty data when the file is absent, and false after logging when reading
    /// or parsing fails.
    /// </summary>
    internal static bool ReadFile(out string data)
    {
        data = "";
        try
        {
            if (!File.Exists(FloraPath))
                return true;
            byte[] bytes = File.ReadAllBytes(FloraPath);
            // 64 KiB is 65536 bytes.
            if (bytes.Length > 64 * 1024)
                throw new InvalidDataException("Flora file exceeds 64 KiB");
            // The result is discarded; ToArray forces a full pass so every row is checked before
            // the bytes are accepted.
            _ = Recipe.Read(Encoding.UTF8.GetString(bytes).TrimStart('\uFEFF'), s => throw new InvalidDataException(s)).ToArray();
            data = Convert.ToBase64String(bytes);
            return true;
        }
        catch (Exception ex)
        {
            Plugin.Log.LogWarning(ex.Message);
            return false;
        }
    }

    internal static void Start()
    {
        cfg = File.GetLastWriteTimeUtc(Plugin.Settings.ConfigFilePath);
        flora = File.GetLastWriteTimeUtc(FloraPath);
        Plugin.Settings.SettingChanged += LiveChanged;
        // Values synced from the server only set the flag; the refresh runs on the next Tick.
        SynchronizationManager.OnConfigurationSynchronized += delegate { dirty = true; };
        Refresh();
    }

    static void LiveChanged(object sender, SettingChangedEventArgs e)
    {
        // Timer and shoot settings only need the picked-plant markers redrawn.
        if (e.ChangedSetting == Plugin.Timers || e.ChangedSetting == Plugin.HarvestTimer || e.ChangedSetting == Plugin.WildTimers || e.ChangedSetting == Plugin.Shoots || e.ChangedSetting == Plugin.PersonalShoots || e.ChangedSetting == Plugin.AdvancedShoots)
            refreshMarkers = true;
        if (e.ChangedSetting.Definition.Section is "Garden" or "Recipe costs" || e.ChangedSetting == Plugin.PersonalSnap)
            dirty = true;
    }

    internal static void Broadcast() => Sync(SynchronizationManager.Instance);

    /// <summary>
    /// The price and seed are resolved through Catalogue before anything is sent or stored. A
    /// non-admin only sends the change to the server, while an admin writes it locally and
    /// broadcasts it.
    /// </summary>
    internal static void Save(string id, string options)
    {
        if (!Shared.Editable)
            return;
        string file = Policy.Replace(Plugin.Overrides.Value, id, options);
        Policy rule = Policy.Parse(options);
        if (rule.Price != null)
            Catalogue.Requirements(rule.Price);
        if (rule.Seed != null)
            Catalogue.Item(rule.Seed);
        if (!Shared.Admin)
        {
            Shared.Send("Plant", id, options);
            return;
        }
        Plugin.Overrides.Value = file;
        Broadcast();
    }

    internal static void Refresh()
    {
        // The flag is cleared before the work, so a failing refresh is not retried every tick
        // until another change arrives.
        dirty = false;
        try
        {
            rules = Policy.Read(Plugin.Overrides.Value);
            string data = Plugin.Extension.Value;
            string source = data + "|" + Plugin.CustomRows.Value;
            bool changed = source != active;
            if (changed)
            {
                // Checked only on change; the limit counts base64 characters.
                if (data.Length > 90000)
                    throw new InvalidDataException("Invalid extension length");
                Plugin.Recipes = Combine(data, Plugin.CustomRows.Value);
                active = source;
            }
            // Without Catalogue.Tool, only the parsed data is updated and game objects are left
            // alone.
            if (!Catalogue.Tool)
                return;
            if (changed)
            {
                Plugin.Translate();
                Catalogue.Reload();
            }
            Search.Clear();
            Catalogue.ApplyCosts();
            Plugin.Trace("Catalogue refresh: " + Catalogue.Added.Count + " recipes, " + Catalogue.Foreign.Count + " external plants");
            Growth.RefreshLoaded();
            Player me = Player.m_localPlayer;
            // Unity's boolean test is false both for null and for a destroyed player.
            if (me)
            {
                Known(me);
                Available(me);
                CultivatorGear.RequestRefresh();
            }
        }
        catch (Exception ex)
        {
            Plugin.Log.LogWarning("Garden settings — " + ex.Message);
        }
    }

    internal static void Tick()
    {
        if (dirty)
            Refresh();
        if (refreshMarkers)
        {
            refreshMarkers = false;
            if (Catalogue.Tool)
                foreach (Pickable target in UnityEngine.Object.FindObjectsByType<Pickable>(FindObjectsSortMode.None))
                    if (target.GetPicked())
                        Sprout.Refresh(target);
        }
        // Uses unscaled time, so polling continues while the game is paused or slowed.
        if (Time.unscaledTime < next)
            return;
        next = Time.unscaledTime + 2;
        // Connected clients skip polling and receive values through synchronization instead; the
        // server, or a session with no ZNet, polls.
        if (ZNet.instance && !ZNet.instance.IsServer())
            return;
        try
        {
            DateTime time = File.GetLastWriteTimeUtc(Plugin.Settings.ConfigFilePath);
            // If the config file is missing, cfg keeps its old value, so the file's reappearance
            // triggers a reload.
            if (time != cfg && File.Exists(Plugin.Settings.ConfigFilePath))
            {
                cfg = time;
                Plugin.Settings.Reload();
            }
            time = File.GetLastWriteTimeUtc(FloraPath);
            // Recording the time for an invalid file stops it from being reread and logged every
            // two seconds until it changes again.
            if (time == flora || !ReadFile(out string data))
            {
                flora = time;
                return;
            }
            // Validates the file together with the current custom rows; a throw leaves flora
            // unchanged, so the check repeats on the next poll.
            _ = Combine(data, Plugin.CustomRows.Value);
            flora = time;
            Plugin.Extension.Value = data;
            if (ZNet.instance)
                Broadcast();
        }
        catch (Exception ex)
        {
            Plugin.Log.LogWarning(ex.Message);
        }
    }
}
