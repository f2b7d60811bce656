/*
 * Loads plant recipes and shows regrowth visuals on picked plants. Recipe.Read yields the embedded
 * recipe table first, then optional extra lines. Each pipe-separated line is parsed and checked,
 * and duplicates are caught by Token across both sources. PlantGroups sorts a plant into forestry,
 * agriculture or decoration from its recipe and id. The Sprout patch runs after Pickable.Awake and
 * SetPicked: it toggles renderers on catalogue plants and, on clients, gives picked wild pickables
 * a trigger holder and a dormant shoot copied from their hidden mesh, then hands both to
 * Regrowth.Display.
 */
using HarmonyLib;
using Jotunn.Configs;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;

namespace Ellavex.ValhAllFlora
{
  internal sealed class Recipe
  {
    internal string Model, Source, Material, English, French, Additional;
    internal int Cost;
    internal bool Extra;

    internal string Price(int amount) => Material + ":" + amount + (
      string.IsNullOrEmpty(Additional) ? "" : "," + Additional
    );
    /// <summary>
    /// Token lower-cases the Id, so "Bush01 heath" and "bush01_heath" share the token
    /// "wg_bush01_heath" and count as duplicates in Read.
    /// </summary>
    internal string Id => Model.Replace(' ', '_');
    internal string Token => "wg_" + Id.ToLowerInvariant();
    internal bool Sapling => Source.EndsWith("_Sapling", StringComparison.OrdinalIgnoreCase) ||
                             Source.StartsWith("sapling_", StringComparison.OrdinalIgnoreCase);
    internal bool Vine => Source.StartsWith("Vine", StringComparison.Ordinal);
    /// <summary>
    /// Extra recipes never count as locked decor, even when they reuse one of these model names.
    /// </summary>
    internal bool LockedDecor => !Extra && (Model == "Beech_small1" || Model == "Bush01_heath" ||
                                     Model == "FernAshlands" || Model == "FirTree_small" ||
                                     Model == "shrub_2_heath" || Model == "FirTree_small_dead" ||
                                     Model == "Bush01" || Model == "Bush02_en" ||
                                     Model == "shrub_2" || Model == "YggaShoot_small1");

    /// <summary>
    /// Ids are sorted into region 0, 1 or 2: listed names first, then an "Ashlands" prefix gives 2
    /// and any "Snow" in the id gives 1. For example, "SnowFirTree_small" gives 1 and "Bush01"
    /// gives 0.
    /// </summary>
    internal static int Region(string id) => id switch
    {
      "LingonberryBush" or "sapling_poteitr" or "Bush01_deepnorth" or
        "sapling_seedkale" or "Pickable_Branch_Snow" or "FirTree_big_Sapling" or
        "sapling_Kale" or "sapling_oat" => 1,
      "VineAsh_sapling" or "Pickable_Fiddlehead" or "FernAshlands" or
        "Pickable_SmokePuff" or "VineAsh" or "FernFiddleHeadAshlands" => 2,
      _ => id.StartsWith("Ashlands", StringComparison.Ordinal) ? 2 :
           id.Contains("Snow") ? 1 : 0
    };

    internal static string Produce(string id) => id == "sapling_Kale" ? "Kale" :
      id == "sapling_poteitr" ? "Poteitr" : id == "sapling_oat" ? "Oat" : null;

    /// <summary>
    /// A zero or negative amount or a disabled recipe is never available. Wall and Decor sources
    /// also need misc, Debris needs debris, and every other source passes.
    /// </summary>
    internal bool Available(int amount, bool misc, bool debris, bool enabled) =>
      amount > 0 && enabled && (Source switch { "Wall" or "Decor" => misc, "Debris" => debris, _ => true });

    private static Recipe Parse(string line)
    {
      // Fields are trimmed, so a valid line is "Model | Source | Material | Cost | English |
      // French" with an optional seventh field, Additional, appended to the price after a comma.
      var row = Array.ConvertAll(line.Split('|'), s => s.Trim());

      // Cost must be plain digits with no sign, spaces or separators, from 1 to 100; a blank field
      // anywhere rejects the line.
      if ((row.Length != 6 && row.Length != 7) || Array.Exists(row, string.IsNullOrWhiteSpace) ||
          !int.TryParse(row[3], NumberStyles.None, CultureInfo.InvariantCulture, out var cost) || cost is < 1 or > 100) return null;

      // Model may hold only letters, digits, '_', '-' and spaces, since Id and Token are built
      // from it.
      foreach (var ch in row[0])
        if (!char.IsLetterOrDigit(ch) && ch != '_' && ch != '-' && ch != ' ') return null;

      var recipe = new Recipe
      {
        Model = row[0],
        Source = row[1],
        Material = row[2],
        Cost = cost,
        English = row[4],
        French = row[5],
        Additional = row.Length == 7 ? row[6] : ""
      };

      // The composed price, such as "Material:5,Additional", must be accepted by
      // Policy.ParsePrice. The source must be a sapling form or one of the five named kinds.
      if (!Policy.ParsePrice(recipe.Price(cost), out _)) return null;
      if (!recipe.Sapling && recipe.Source is not ("Gather" or "Decor" or "Wall" or "Debris" or "Model")) return null;

      return recipe;
    }

    internal static IEnumerable<Recipe> Read(string extras = null, Action<string> warning = null)
    {
      HashSet<string> tokens;

      // Because this is an iterator, the resource is opened, and any error is raised, only when
      // the caller enumerates, not when Read is called.
      using (var reader = new StreamReader(typeof(Recipe).Assembly.GetManifestResourceStream("ValhAllFlora.Flora")))
      {
        tokens = new HashSet<string>();

        foreach (var text in LinesOfText(reader))
        {
          if (text.Length == 0 || text.StartsWith("#")) continue;

          var row = Parse(text);

          // A bad or duplicate built-in line throws with the line text and stops enumeration;
          // extra lines below only warn.
          if (row is null || !tokens.Add(row.Token)) throw new InvalidDataException(text);

          yield return row;
        }
      }

      if (string.IsNullOrEmpty(extras)) yield break;

      foreach (var text in extras.Split(new[] { '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries))
      {
        if (text.TrimStart().StartsWith("#") || string.IsNullOrWhiteSpace(text)) continue;

        var row = Parse(text);

        // Extras share the token set with built-in rows, so an extra can never replace a built-in
        // recipe; it is reported and skipped instead.
        if (row is null || !tokens.Add(row.Token)) { warning?.Invoke($"Invalid or duplicate extra recipe: {text}"); continue; }

        row.Extra = true;

        yield return row;
      }

      // Reads the stream lazily, line by line, so the reader stays open until the built-in rows
      // are consumed.
      static IEnumerable<string> LinesOfText(StreamReader source)
      {
        string line;

        while ((line = source.ReadLine()) != null)
          yield return line;
      }
    }
  }

  /// <summary>
  /// The build menu's plant tags; each value is its index in PlantGroups.Keys.
  /// </summary>
  internal enum PlantGroup { Agriculture, Forestry, Decoration }

  internal static class PlantGroups
  {
    internal static readonly string[] Keys = { "agriculture", "forestry", "decoration" };

    internal static PlantGroup Classify(string id, Recipe row, bool plant, bool tree)
    {
      // Forestry is checked first, so a tree result or a listed id wins even when the plant is
      // also tagged plant or Gather. Vine saplings and extra saplings skip this branch and fall to
      // agriculture or decoration.
      if (tree || (row is not null && !row.Extra && row.Sapling && !row.Vine) || id switch
      {
        "FirTree_small" or "FirTree_small_dead" or "SnowFirTree_small" or
          "Beech_small1" or "Beech_small2" or "SwampTree2" or
          "SwampTree2_darkland" or "YggaShoot_small1" or "acacitree" => true,
        _ => false
      })
        return PlantGroup.Forestry;

      // Anything that is neither forestry nor agriculture ends up as decoration.
      if (plant || row?.Source == "Gather" || row?.Vine == true ||
          id == "vines" || id == "cultivate_v2")
        return PlantGroup.Agriculture;

      return PlantGroup.Decoration;
    }
  }

  [HarmonyPatch(typeof(Pickable))]
  internal static class Sprout
  {
    private const string Marker = "WG_Dormant";

    /// <summary>
    /// A pickable counts as wild if it has a Vine component, or its prefab name is a Gather
    /// recipe's model, or its item prefab is one of the named berries, mushrooms and herbs.
    /// </summary>
    internal static bool WildPlant(Pickable pick)
    {
      if (pick.GetComponent<Vine>()) return true;

      var model = Utils.GetPrefabName(pick.gameObject);

      return Array.Exists(Plugin.Recipes, r => r.Source == "Gather" && r.Model == model) ||
        pick.m_itemPrefab.name switch
        {
          "Vineberry" or "Raspberry" or "Dandelion" or "Blueberries" or
            "Lingonberry" or "Cloudberry" or "Mushroom" or "MushroomYellow" or
            "Fiddleheadfern" or "MushroomBlue" or "MushroomMagecap" or
            "MushroomJotunPuffs" or "Thistle" or "MushroomSmokePuff" => true,
          _ => false
        };
    }

    /// <summary>
    /// Builds an inactive "WG_Dormant" child on the prefab, squashed to 0.65 × 0.32 × 0.65. It
    /// copies only the first enabled mesh under m_hideWhenPicked into it as a "Shoot", so later
    /// lookups by Marker find it. Prefabs without m_hideWhenPicked get nothing.
    /// </summary>
    internal static void Create(GameObject prefab)
    {
      var pickable = prefab.GetComponent<Pickable>();

      if (!pickable || !pickable.m_hideWhenPicked) return;

      var dormant = new GameObject(Marker);

      dormant.SetActive(false);
      dormant.transform.SetParent(prefab.transform, false);
      dormant.transform.localScale = new Vector3(0.65f, 0.32f, 0.65f);

      foreach (var filter in pickable.m_hideWhenPicked.GetComponentsInChildren<MeshFilter>(true))
      {
        if (!filter.sharedMesh || !filter.TryGetComponent<MeshRenderer>(out var renderer) || !renderer.enabled) continue;

        var shoot = new GameObject("Shoot");

        shoot.transform.SetParent(prefab.transform, false);
        shoot.transform.position = filter.transform.position;
        shoot.transform.rotation = filter.transform.rotation;

        var outer = prefab.transform.lossyScale;
        var inner = filter.transform.lossyScale;

        // The shoot is first placed at the mesh's world position and rotation under the prefab,
        // with scale divided by the prefab's world scale. Example: mesh world scale 1 and prefab
        // world scale 2 give a local 0.5, so the copy matches the mesh's size.
        shoot.transform.localScale = new Vector3(inner.x / outer.x, inner.y / outer.y, inner.z / outer.z);
        // Reparenting with worldPositionStays false keeps that local pose relative to the dormant
        // holder, so the holder's squash then shrinks the copy.
        shoot.transform.SetParent(dormant.transform, false);
        shoot.AddComponent<MeshFilter>().sharedMesh = filter.sharedMesh;
        shoot.AddComponent<MeshRenderer>().sharedMaterials = renderer.sharedMaterials;

        // Only the first usable mesh is copied; other meshes are ignored.
        return;
      }
    }

    [HarmonyPostfix]
    [HarmonyPatch("Awake")]
    private static void Reload(Pickable __instance) => Refresh(__instance);

    [HarmonyPostfix]
    [HarmonyPatch("SetPicked")]
    internal static void Refresh(Pickable __instance)
    {
      if (Catalogue.Ours(__instance.gameObject))
      {
        // Catalogue plants that respawn but hide nothing have all their active renderers hidden
        // while picked. The inactive dormant child is not reached, because GetComponentsInChildren
        // skips inactive objects by default.
        if (!__instance.m_hideWhenPicked && __instance.m_respawnTimeMinutes > 0f)
          foreach (var renderer in __instance.GetComponentsInChildren<MeshRenderer>())
            renderer.enabled = !__instance.GetPicked();

        Regrowth.Display(__instance, __instance.transform.Find(Marker), __instance.GetPicked());

        return;
      }

      // Dedicated servers draw nothing, so they skip this. It also needs something to hide, a
      // positive respawn time and a valid network view before reading the picked state.
      if (ZNet.instance && ZNet.instance.IsDedicated() || !__instance.m_hideWhenPicked ||
          __instance.m_respawnTimeMinutes <= 0f || !__instance.TryGetComponent<ZNetView>(out var view) || !view.IsValid())
        return;

      var wild = Utils.GetPrefabName(__instance.gameObject) switch
      {
        "Pickable_Mushroom" or "Pickable_Mushroom_yellow" or "Pickable_Mushroom_blue" or
          "Pickable_Dandelion" or "Pickable_SmokePuff" or "Pickable_Thistle" or
          "Pickable_Fiddlehead" or "Pickable_Mushroom_Magecap" or "Pickable_Mushroom_JotunPuffs" => true,
        _ => false
      };

      if (!wild) return;

      var regrowth = __instance.transform.Find("VAF_Regrowth");
      var timed = Plugin.WildTimers.Value && Plugin.Timers.Value && Plugin.HarvestTimer.Value;
      var picked = __instance.GetPicked();

      if (!regrowth && picked && timed)
      {
        // The holder is created only once, and only when the plant is picked and all three timer
        // options are on. It sits on the "item" layer with a small trigger sphere 0.12 above the
        // root.
        var holder = new GameObject("VAF_Regrowth") { layer = LayerMask.NameToLayer("item") };

        regrowth = holder.transform;
        regrowth.SetParent(__instance.transform, false);

        var sphere = holder.AddComponent<SphereCollider>();

        sphere.radius = 0.18f;
        sphere.center = Vector3.up * 0.12f;
        sphere.isTrigger = true;
      }

      // An existing holder is hidden again when the plant regrows or any timer option is turned
      // off.
      if (regrowth) regrowth.gameObject.SetActive(picked && timed);

      var dormant = __instance.transform.Find(Marker);

      // The dormant shoot is built lazily on first pick while regrowth is visible; Display still
      // runs when there is none.
      if (!dormant && picked && Regrowth.Visible)
      {
        Create(__instance.gameObject);
        dormant = __instance.transform.Find(Marker);
      }

      Regrowth.Display(__instance, dormant, picked);
    }
  }
}
