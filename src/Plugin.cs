/*
 * Binds every shared garden rule, personal display and key setting, and per-recipe cost into the
 * BepInEx configuration, then starts the mod's subsystems and applies its Harmony patches. Awake
 * runs in a fixed order: recipes are read first because the cost entries are built from them, and
 * an older configuration is imported or backed up before binding so that migrated values end up in
 * the new entries. File saving is suspended while binding and restored in a finally block. Unity's
 * per-frame Update and OnGUI calls are forwarded to Live, Catalogue and Panel, and the rest of the
 * mod reads the static entries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using UnityEngine;
using Jotunn.Utils;

namespace Ellavex.ValhAllFlora;

[BepInPlugin(Guid, "ValhAllFlora", "0.5.1")]
[BepInIncompatibility("Ellavex.WildGrove")]
[BepInDependency(Jotunn.Main.ModGuid, "2.30.3")]
[BepInDependency(HammerCatalogue.Guid, BepInDependency.DependencyFlags.SoftDependency)]
[NetworkCompatibility(CompatibilityLevel.EveryoneMustHaveMod, VersionStrictness.Patch)]
public sealed class Plugin : BaseUnityPlugin
{
  /// <summary>
  /// Serves as both the BepInEx plugin id and the Harmony instance id in Awake.
  /// </summary>
  internal const string Guid = "Ellavex.ValhAllFlora";
  /// <summary>
  /// Assigned at the start of Awake, so logging is only valid after that point.
  /// </summary>
  internal static ManualLogSource Log = null!;
  /// <summary>
  /// Filled once per recipe in Awake and keyed by recipe Id. Dictionary.Add throws on a repeated
  /// Id, so recipe Ids must be unique.
  /// </summary>
  internal static readonly Dictionary<string, ConfigEntry<int>> Costs = [];
  /// <summary>
  /// Every entry marked null! is assigned in Awake before Harmony patches are applied, so patched
  /// code can read these fields without null checks.
  /// </summary>
  internal static ConfigEntry<bool> AllBiomes = null!, NoRoof = null!, NoSpace = null!, NoTilling = null!, Indoors = null!, Timers = null!;
  internal static ConfigEntry<bool> Debris = null!;
  internal static ConfigEntry<float> GrowTime = null!, Radius = null!, Regrow = null!;
  internal static ConfigEntry<int> Yield = null!, Crops = null!, Seeds = null!, TreeSeeds = null!;
  internal static ConfigEntry<KeyCode> Increase = null!, Decrease = null!, Natural = null!, Normal = null!, Sample = null!, Preview = null!;
  /// <summary>
  /// Read once in Awake. Both the cost entries and the legacy cost conversion iterate this array.
  /// </summary>
  internal static Recipe[] Recipes = null!;
  internal static ConfigFile Settings = null!;
  internal static ConfigEntry<bool> EnforceWild = null!, Shield = null!, Misc = null!, ShowDebris = null!, Empty = null!, Refund = null!, Snap = null!, Shoots = null!, TargetPieces = null!, TargetCrops = null!, SeedOverrides = null!, Percent = null!, UseSeasons = null!, CanRemoveFlora = null!, TilledWild = null!, PlantTimer = null!, HarvestTimer = null!;
  internal static ConfigEntry<string> Overrides = null!, Extension = null!;
  internal static ConfigEntry<KeyCode> MenuKey = null!;
  internal static ConfigEntry<float> Zoom = null!, Left = null!, Top = null!;
  internal static ConfigEntry<float> HudScale = null!;
  internal static ConfigEntry<Vector2> HudOffset = null!;
  internal static ConfigEntry<bool> Anywhere = null!, Discovery = null!, Explore = null!, ShowAll = null!, WildTimers = null!, Reap = null!, Bonus = null!, WildRules = null!;
  internal static ConfigEntry<bool> Palette = null!, OtherTimers = null!, RandomTree = null!, AdvancedShoots = null!, DebugMode = null!, Locked = null!;
  internal static ConfigEntry<bool> Separate = null!, NativeAnywhere = null!, ModTrees = null!, ModCrops = null!, Extended = null!, Extras = null!, PersonalShoots = null!, PersonalSnap = null!;
  internal static ConfigEntry<int> WildYield = null!, WildMinutes = null!;
  internal static ConfigEntry<string> Language = null!, CustomRows = null!, Disabled = null!, TreeGroup = null!, CropGroup = null!;

  /// <summary>
  /// Builds a localization token with the wg_ prefix, so Text("menu") localizes "$wg_menu". It
  /// needs Localization.instance to exist.
  /// </summary>
  internal static string Text(string token) => Localization.instance.Localize($"$wg_{token}");

  /// <summary>
  /// Puts the label table's texts in the game's selected language, English when it is not one of
  /// the table's, and the extra recipes' names (French for French, else English) into the game's
  /// localization.
  /// </summary>
  internal static void Translate()
  {
    int index = Math.Max(0, Array.IndexOf(Lexicon.Languages, Localization.instance.GetSelectedLanguage()));
    foreach (var label in Lexicon.Labels) Localization.instance.AddWord(label.Key, label.Value[index]);
    foreach (var crop in Recipes.Where(r => r.Extra)) Localization.instance.AddWord(crop.Token, index == 1 ? crop.French : crop.English);
  }

  /// <summary>
  /// Runs every frame in this order: live updates, then at most what Catalogue.RenderNext does for
  /// one frame, then the panel.
  /// </summary>
  void Update() { Live.Tick(); Catalogue.RenderNext(); Panel.Tick(); }
  void OnGUI() => Panel.Draw();
  /// <summary>
  /// Closes the panel whenever the plugin component is disabled.
  /// </summary>
  void OnDisable() => Panel.Close();

  void Awake()
  {
    Log = Logger;
    Recipes = Recipe.Read().ToArray();
    // A true result means the file was changed, and reloading makes the imported values visible to
    // the binds below.
    if (Policy.ImportWildGrove(Config.ConfigFilePath)) Config.Reload();
    // The result decides the later migration steps: forcing CanRemoveFlora on and converting old
    // recipe costs.
    var legacy = Policy.BackupLegacy(Config.ConfigFilePath);
    if (!Jotunn.Managers.AssetManager.Instance.IsReady()) SoftReferenceableAssets.Runtime.MakeAllAssetsLoadable();
    Settings = Config;
    // Stops every Bind and value assignment below from writing the file. The finally block turns
    // it back on and saves once, even if a step throws.
    Config.SaveOnConfigSet = false;
    try
    {
      // Entries created through Garden go into the Garden section and are marked admin-only.
      Locked = Garden("LockConfiguration", true, "Only admins can edit the shared garden rules. Only admins can manage access, models and networking.");
      Reap = Garden("HarvestOnRemoval", true, "Gather ripe renewable plants when dismantling them.");
      Bonus = Garden("SkillOnRemoval", true, "Use the normal gathering skill bonus on removal.");
      WildRules = Garden("WildOverrides", false, "Change natural renewable plant harvests independently.");
      // Zero is the sentinel for the original amount. The range check keeps the value between 0
      // and 100.
      WildYield = Garden("WildYield", 0, "Wild yield. Zero restores original amounts.", new AcceptableValueRange<int>(0, 100));
      WildMinutes = Garden("WildMinutes", 0, "Wild regrowth in minutes. Zero restores the original time.", new AcceptableValueRange<int>(0, 10080));
      Separate = Garden("SeparateBiomes", false, "Use separate native and added biome rules.");
      NativeAnywhere = Garden("NativeAllBiomes", false, "Ignore biome limits for native crops and saplings when separated.");
      ModTrees = Garden("ThirdPartyTrees", true, "Apply garden settings to third-party saplings.");
      ModCrops = Garden("ThirdPartyCrops", true, "Apply garden settings to third-party crops.");
      TreeGroup = Garden("ThirdPartyTreeDefaults", "", "Common species options for third-party saplings.");
      CropGroup = Garden("ThirdPartyCropDefaults", "", "Common species options for third-party crops.");
      Extended = Garden("ExtendedMixed", true, "Allow additional native models in MIXED, including direct adult trees.");
      Extras = Garden("EnableCustomModels", true, "Enable user-defined recipes.");
      CustomRows = Garden("MenuModels", "", "Additional recipes from the cultivator, encoded as UTF-8 Base64.");
      Disabled = Garden("ExcludedModels", "", "Comma-separated recipe identifiers excluded from the added catalogue.");
      // Bound directly rather than through Garden, so display settings stay personal and are not
      // admin-only.
      Palette = Config.Bind("Display", "TimerColors", true, "Color timers by progress.");
      OtherTimers = Config.Bind("Display", "OtherTimers", false, "Show timers on other renewable pickups.");
      RandomTree = Config.Bind("Display", "RandomModel", false, "Choose a random available silhouette of the same species and price.");
      AdvancedShoots = Config.Bind("Display", "DetailedShoots", true, "Show stems and new growth after picking.");
      PersonalShoots = Config.Bind("Display", "LocalShoots", true, "Show dormant plants locally when allowed by the world.");
      PersonalSnap = Config.Bind("Display", "LocalVineSnap", true, "Use vine snap points when allowed by the world.");
      DebugMode = Config.Bind("Display", "Diagnostics", false, "Log placement, harvest and catalogue details.");
      Language = Config.Bind("Display", "LanguageFile", "", "Optional private language file name without extension.");

      Anywhere = Garden("PlantAnywhere", false, "Allow planting at monuments, in dungeons and on floors. Ignore growth restrictions, respecting player wards.");
      Discovery = Garden("RequireDiscovery", true, "Require each character to discover planting ingredients.");
      Explore = Garden("DiscoverRegions", true, "Require a visit to the native biome for regional ValhAllFlora recipes.");
      ShowAll = Config.Bind("Catalogue", "ShowAll", false, "Show undiscovered plants as locked previews.");
      WildTimers = Config.Bind("Display", "WildTimers", true, "Show the time until a wild plant regrows.");
      HudScale = Config.Bind("Catalogue", "Scale", 1f, new ConfigDescription("Cultivator scale", new AcceptableValueRange<float>(.6f, 1.5f)));
      HudOffset = Config.Bind("Catalogue", "Offset", Vector2.zero, "Cultivator window position.");
      AllBiomes = Garden("AllBiomes", false, "Allow planted crops and saplings in any biome, including hot and cold climates.");
      NoRoof = Garden("AllowRoof", false, "Allow growth under a roof.");
      NoSpace = Garden("IgnoreSpacing", false, "Skip plant clearance checks.");
      NoTilling = Garden("NoTilling", false, "Allow crops on uncultivated soil.");
      Indoors = Garden("PlantOnFloors", false, "Allow plants on floors, even under a roof. Anchors new plantings.");
      Debris = Garden("RemoveWildDebris", false, "Allow the cultivator to clear wild branches, flint and stones without a refund.");
      GrowTime = Garden("GrowthTimeFactor", 1f, "Multiplier for crop and tree growth time.", new AcceptableValueRange<float>(.01f, 20f));
      Radius = Garden("SpacingFactor", 1f, "Multiplier for plant clearance.", new AcceptableValueRange<float>(.1f, 4f));
      Regrow = Garden("RegrowthMinutes", 0f, "Minutes between harvests of planted patches and bushes. Zero keeps native times.", new AcceptableValueRange<float>(0, 10080));
      Yield = Garden("HarvestAmount", 0, "Base yield per planted patch or bush. Zero keeps native yield.", new AcceptableValueRange<int>(0, 50));
      Crops = Garden("CropYield", 0, "Base yield of newly planted crops. Zero keeps native yield.", new AcceptableValueRange<int>(0, 50));
      Seeds = Garden("CropSeeds", 0, "Base yield of planted seed crops. Zero keeps native yield.", new AcceptableValueRange<int>(0, 50));
      TreeSeeds = Garden("TreeSeedStack", 0, "Seed or cone quantity when a planted tree rolls its native seed drop. Zero keeps native amounts.", new AcceptableValueRange<int>(0, 50));
      EnforceWild = Garden("EnforceWildBiomes", false, "Restrict new wild plantings to the appropriate biomes.");
      Shield = Garden("RequireShielding", true, "Respect hot and cold exposure.");
      Misc = Garden("EnableMiscFlora", true, "Include ornamental flora and wall vines.");
      ShowDebris = Garden("EnableDebris", true, "Include stone, flint and branch recipes.");
      Empty = Garden("SpawnEmpty", false, "Start renewable patches empty. Wall vines always start empty unless overridden.");
      Refund = Garden("RecoverResources", false, "Return paid ingredients on removal. Wall vines recover wood by default.");
      Snap = Garden("SnappableVines", true, "Add four snap points to wall vines.");
      Shoots = Garden("ShowDormantPlants", true, "Show smaller plants between harvests.");
      TargetPieces = Garden("EnemiesTargetPieces", true, "Allow enemies to target ValhAllFlora pieces.");
      TargetCrops = Garden("EnemiesTargetCrops", true, "Allow enemies to target planted crops.");
      SeedOverrides = Garden("OverrideSeeds", false, "Override seed tables on supported trees including wild trees. Customize by species.");
      CanRemoveFlora = Garden("CanRemoveFlora", false, "Dismantle planted ornamental flora with the cultivator.");
      // Assigned after binding, so on a legacy migration it overrides whatever value was saved.
      if (legacy) CanRemoveFlora.Value = true;
      TilledWild = Garden("RequireCultivation", false, "Require cultivated ground for harvestable wild resources.");
      PlantTimer = Config.Bind("Display", "PlantTimers", true, "Show plant growth timers.");
      HarvestTimer = Config.Bind("Display", "HarvestTimers", true, "Show pickable regrowth timers.");
      Overrides = Garden("Species", "", "Separate species with / and options with spaces. Example RaspberryBush cost=Raspberry:5 minutes=300 yield=1");
      Extension = Garden("FloraData", "", "Managed by ValhAllFlora from the host flora file.");
      // When the host flora file is read, its encoded contents replace the saved value. This has
      // to happen before the legacy block, which decodes Extension.Value.
      if (Live.ReadFile(out var encoded)) Extension.Value = encoded;

      // Each recipe gets an admin-only entry under "Recipe costs" named by its Id. The default is
      // recipe.Cost, the range is 0 to 100, and 0 hides the recipe.
      foreach (var recipe in Recipes)
        Costs.Add(recipe.Id, Config.Bind("Recipe costs", recipe.Id, recipe.Cost,
          new ConfigDescription($"{recipe.English} — {recipe.Material}. Zero hides the recipe.",
          new AcceptableValueRange<int>(0, 100), new ConfigurationManagerAttributes { IsAdminOnly = true })));
      if (legacy)
      {
        // Rewrites each cost from the recipe model, the currently saved value and the built-in
        // default.
        foreach (var recipe in Recipes)
          Costs[recipe.Id].Value = Policy.LegacyCost(recipe.Model, Costs[recipe.Id].Value, recipe.Cost);
        // Decodes Extension as UTF-8 Base64 and strips a leading byte order mark before parsing.
        // Only user-defined (Extra) recipes are migrated. A malformed Base64 value throws
        // FormatException here. The finally block still saves, but Awake then exits before the
        // subsystems start.
        foreach (var recipe in Recipe.Read(Encoding.UTF8
                   .GetString(Convert.FromBase64String(Extension.Value)).TrimStart('\uFEFF')).Where(r => r.Extra))
        {
          // Binding the old key under "Recipe costs" returns the value saved by the older
          // configuration, or recipe.Cost if none was saved.
          var old = Config.Bind("Recipe costs", recipe.Id, recipe.Cost, "Legacy custom amount, migrated to Species").Value;
          // Only in-range values that differ from the default are carried over. For example, an
          // old value of 0 writes "enabled=0" into Species for that Id, while an old 5 against a
          // default of 3 writes a cost taken from recipe.Price(5).
          if (old is >= 0 and <= 100 && old != recipe.Cost)
            Overrides.Value = Policy.Replace(Overrides.Value, recipe.Id, old == 0 ? "enabled=0" : $"cost={recipe.Price(old)}");
        }
      }

      // Keys and window placement are personal entries, bound outside the admin-only Garden
      // section.
      MenuKey = Config.Bind("Keys", "Settings", KeyCode.F7, "Open the plant catalogue and settings.");
      Zoom = Config.Bind("Display", "Scale", 1f, new ConfigDescription("Window scale", new AcceptableValueRange<float>(.65f, 2f)));
      Left = Config.Bind("Display", "Left", .5f, "Relative window position.");
      Top = Config.Bind("Display", "Top", .5f, "Relative window position.");
      Percent = Config.Bind("Display", "Percentage", false, "Display progress as a percentage.");
      UseSeasons = Config.Bind("Display", "Seasons", true, "Use Seasons time estimates if available.");
      Timers = Config.Bind("Display", "ShowTimes", true, "Show growth and regrowth timers.");
      Increase = Config.Bind("Keys", "Larger", KeyCode.PageUp, "Increase by 10 percentage points. Hold Shift for 1.");
      Decrease = Config.Bind("Keys", "Smaller", KeyCode.PageDown, "Decrease by 10 percentage points. Hold Shift for 1.");
      Natural = Config.Bind("Keys", "Natural", KeyCode.Home, "Use natural size.");
      Normal = Config.Bind("Keys", "Original", KeyCode.End, "Set scale to 100 percent.");
      Sample = Config.Bind("Keys", "Sample", KeyCode.Insert, "Copy the scale of a tree or plant in sight.");
      Preview = Config.Bind("Keys", "Preview", KeyCode.P, "Hold to preview the mature model.");
    }
    finally { Config.SaveOnConfigSet = true; Config.Save(); }

    // Changing ShowAll at runtime refreshes the discovery rules right away, without a restart.
    ShowAll.SettingChanged += (_, _) => DiscoveryRules.Refresh();
    // The subsystems start only after every entry is bound and saved. Translate runs after
    // Languages.Load, and Harmony patches go in last.
    Shared.Start();
    Languages.Load();
    Live.Start();
    Translate();
    Localization.OnLanguageChange += Translate;
    new Harmony(Guid).PatchAll(typeof(Plugin).Assembly);
  }

  /// <summary>
  /// Writes to the log only when Diagnostics is on. Because it reads DebugMode, it must not be
  /// called before Awake has bound it.
  /// </summary>
  internal static void Trace(string message)
  {
    if (DebugMode.Value) Log.LogInfo(message);
  }

  /// <summary>
  /// Shared helper for garden rules. It places the entry in the Garden section, applies the
  /// optional range, and marks it admin-only for the configuration manager.
  /// </summary>
  ConfigEntry<T> Garden<T>(string name, T value, string description, AcceptableValueBase? limits = null) =>
    Config.Bind("Garden", name, value, new ConfigDescription(description, limits, new ConfigurationManagerAttributes { IsAdminOnly = true }));
}
