/*
 * Patches the game's piece, plant, tree and pickable classes so that growth placed with the
 * add-on's tool keeps its identity across saves and growth stages. It also builds keyword strings
 * for plant search. Remember tags a newly placed piece's ZDO with the Planted flag, species,
 * variant, refund receipt, size and placement freedom. Every other patch reads those values back
 * through Managed and Id, so objects without the Planted flag are left to the game. Grow's prefix
 * and postfix carry the tags from a sapling to the object it becomes, Recover pays the receipt
 * back on removal, and the hover patches turn stored times into colored timers.
 */
using System;
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using UnityEngine;

namespace Ellavex.ValhAllFlora;

[HarmonyPatch]
internal static class Growth
{
    /// <summary>
    /// ZDO keys are stable hashes of these strings, so they are the same across sessions and
    /// machines. Changing a string orphans the data already stored under the old key.
    /// </summary>
    private static readonly int Variant = "Ellavex.ValhAllFlora.variant".GetStableHashCode();
    private static readonly int FreeSite = "Ellavex.ValhAllFlora.freeSite".GetStableHashCode();

    private static readonly int Species = "Ellavex.WildGrove.species".GetStableHashCode();
    private static readonly int Receipt = "Ellavex.WildGrove.paid".GetStableHashCode();
    private static readonly int Scale = "Ellavex.WildGrove.scale".GetStableHashCode();

    /// <summary>
    /// Planted marks an object as managed. Anchored stays set so that KeepAnchor can turn falling
    /// off again each time the object is loaded.
    /// </summary>
    private static readonly int Planted = "Ellavex.WildGrove.planted".GetStableHashCode();
    private static readonly int Anchored = "Ellavex.WildGrove.anchored".GetStableHashCode();

    /// <summary>
    /// Delegates bound once to Plant's non-public GetGrowTime and TimeSincePlanted, so PlantInfo
    /// can read total grow time and age in seconds without reflecting on every hover.
    /// </summary>
    private static readonly Func<Plant, float> GrowSeconds = AccessTools.MethodDelegate<Func<Plant, float>>(
        AccessTools.Method(typeof(Plant), "GetGrowTime"));
    private static readonly Func<Plant, double> Age = AccessTools.MethodDelegate<Func<Plant, double>>(
        AccessTools.Method(typeof(Plant), "TimeSincePlanted"));

    /// <summary>
    /// True only for managed objects whose ZDO was flagged FreeSite when planted. Unlike
    /// Unrestricted, it does not consult the global Anywhere setting.
    /// </summary>
    internal static bool FreePlacement(ZNetView view)
    {
        return Managed(view) && view.GetZDO().GetBool(FreeSite, false);
    }

    internal static bool Unrestricted(Plant plant) =>
        Plugin.Anywhere.Value ||
        (plant.TryGetComponent(out ZNetView view) && Managed(view) && view.GetZDO().GetBool(FreeSite, false));

    /// <summary>
    /// Runs after the game assigns a creator. It acts only when the local player placed this piece
    /// with the add-on's tool, owns its ZDO and still has the matching piece selected, so pieces
    /// spawned by others or by growth are skipped.
    /// </summary>
    [HarmonyPostfix, HarmonyPatch(typeof(Piece), nameof(Piece.SetCreator))]
    private static void Remember(Piece __instance, long uid, ZNetView ___m_nview)
    {
        Player player = Player.m_localPlayer;
        if (!player || !Catalogue.Tool || player.GetBuildTool() != Catalogue.Tool ||
            player.GetPlayerID() != uid || !___m_nview || !___m_nview.IsOwner()) return;
        Piece selected = player.GetSelectedPiece();
        if (!selected || selected.name != Utils.GetPrefabName(__instance.gameObject)) return;

        ZDO data = ___m_nview.GetZDO();
        // The Planted check makes this run once per object, so a repeated SetCreator call cannot
        // redraw the variant or rewrite the receipt.
        if (data.GetBool(Planted)) return;

        // Plant components are always tagged; other pieces are tagged only when Catalogue.Ours
        // recognises them.
        bool plant = __instance.TryGetComponent(out Plant growing);
        if (!plant && !Catalogue.Ours(__instance.gameObject)) return;

        data.Set(Planted, true);
        string id = Catalogue.Id(selected);
        data.Set(Species, id);
        Mixed.Remember(data, selected);

        string drawn = Catalogue.Roll(selected);
        if (drawn != null) data.Set(Variant, drawn);
        Plugin.Trace($"Planted {id} / {drawn ?? id}");

        if (Catalogue.Ours(__instance.gameObject))
        {
            Policy policy = Live.For(id);
            // No receipt is stored when placement cost nothing (the no-cost cheat or the piece's
            // free-build global key), so removal cannot refund resources that were never paid.
            if (!player.NoCostCheat() && !ZoneSystem.instance.GetGlobalKey(selected.FreeBuildKey()))
            {
                // The receipt is stored as comma-separated name:amount pairs, e.g. two Wood and
                // one Resin give "Wood:2,Resin:1", which Recover parses back with
                // Catalogue.Requirements. The second argument is the fallback given to the policy,
                // and it is true for vines even when Refund is off.
                if (policy.Flag("refund", Plugin.Refund.Value || id == "vines"))
                    data.Set(Receipt, string.Join(",",
                        Array.ConvertAll(selected.m_resources, r => $"{r.m_resItem.name}:{r.m_amount}")));
            }
            Botany.Targets(__instance, policy, plant);
            if (__instance.TryGetComponent(out Pickable fruit))
            {
                Botany.Harvest(fruit, id);
                // Only pickables with a positive respawn time, i.e. ones that regrow, are started
                // in the picked state.
                if (fruit.m_respawnTimeMinutes > 0 && policy.Flag("empty", Plugin.Empty.Value || id == "vines"))
                    fruit.SetPicked(true);
            }
        }

        // FreeSite is written only while Anywhere is on, so the plant keeps its placement freedom
        // if the setting is turned off later.
        if (Plugin.Anywhere.Value) data.Set(FreeSite, true);
        if (Plugin.Anywhere.Value || Plugin.Indoors.Value) Anchor(___m_nview);

        // For plants the size is only stored, and GrowAtSize applies it when they grow. Other
        // pieces are scaled at once because no growth step would apply it.
        if (!Catalogue.Scales.TryGetValue(selected, out var range) || !Size.Valid(range.Value)) return;

        data.Set(Scale, range.Value);
        if (!plant) ___m_nview.SetLocalScale(Vector3.one * range.Value);
    }

    /// <summary>
    /// The anchor is persisted in the ZDO because a newly loaded instance starts with its prefab's
    /// m_fall value. KeepAnchor reads the flag back on every load.
    /// </summary>
    private static void Anchor(ZNetView view)
    {
        view.GetZDO().Set(Anchored, true);
        if (view.TryGetComponent(out StaticPhysics body)) body.m_fall = false;
    }

    [HarmonyPostfix, HarmonyPatch(typeof(StaticPhysics), "Awake")]
    private static void KeepAnchor(StaticPhysics __instance, ZNetView ___m_nview)
    {
        if (!___m_nview || !___m_nview.IsValid() || !___m_nview.GetZDO().GetBool(Anchored)) return;
        __instance.m_fall = false;
    }

    /// <summary>
    /// An object counts as managed only while its view is valid and its ZDO carries the Planted
    /// flag set by Remember or AfterGrowth.
    /// </summary>
    internal static bool Managed(ZNetView view) =>
        view && view.IsValid() && view.GetZDO().GetBool(Planted, false);

    [HarmonyPostfix, HarmonyPatch(typeof(Plant), nameof(Plant.Start))]
    private static void SetRules(Plant __instance, ZNetView ___m_nview)
    {
        if (!Managed(___m_nview)) return;
        Catalogue.ApplyModel(__instance, ___m_nview.GetZDO().GetString(Variant));
        Configure(__instance, Id(__instance, ___m_nview));
    }

    /// <summary>
    /// Prefers the species stored in the ZDO and otherwise falls back to the prefab name without
    /// its "WG_Plant_" prefix. For example, "WG_Plant_vines" gives "vines", and an unmanaged
    /// "Birch1" stays "Birch1".
    /// </summary>
    private static string Id(UnityEngine.Component obj, ZNetView view)
    {
        string prefab = Utils.GetPrefabName(obj.gameObject);
        if (prefab.StartsWith(Catalogue.Prefix, StringComparison.Ordinal)) prefab = prefab[Catalogue.Prefix.Length..];
        return Managed(view) ? view.GetZDO().GetString(Species, prefab) : prefab;
    }

    internal static void Configure(Plant plant, string id)
    {
        Botany.PlantRules(plant, id);
    }

    [HarmonyPostfix, HarmonyPatch(typeof(Piece), nameof(Piece.Awake))]
    private static void ReloadPiece(Piece __instance, ZNetView ___m_nview)
    {
        if (!Catalogue.Ours(__instance.gameObject) || !Managed(___m_nview)) return;
        Botany.Targets(__instance, Live.For(Id(__instance, ___m_nview)), __instance.GetComponent<Plant>());
    }

    /// <summary>
    /// Replaces the drops of the add-on's own pieces: the receipt from Remember becomes the
    /// resource list, and the game's DropResources then runs on it. Returning false drops nothing
    /// at all. That happens for unmanaged pieces, non-owners, an empty receipt and a receipt that
    /// fails to parse.
    /// </summary>
    [HarmonyPrefix, HarmonyPatch(typeof(Piece), nameof(Piece.DropResources))]
    private static bool Recover(Piece __instance, ZNetView ___m_nview)
    {
        if (!Catalogue.Ours(__instance.gameObject)) return true;
        if (!Managed(___m_nview) || !___m_nview.IsOwner()) return false;

        ZDO data = ___m_nview.GetZDO();
        string receipt = data.GetString(Receipt);
        int reaped = 0;
        string crop = null;
        // Harvest on removal applies only when dismantling an enabled pickable that regrows.
        // reaped is its yield: the raw amount when drops are not scaled, otherwise the scaled
        // amount but at least m_minAmountScaled. It is passed to the refund even if the pickable
        // was already picked.
        if (Plugin.Reap.Value && Placement.Dismantling(__instance) &&
            __instance.TryGetComponent(out Pickable fruit) && fruit.m_itemPrefab &&
            fruit.GetEnabled != 0 && fruit.m_respawnTimeMinutes > 0)
        {
            crop = fruit.m_itemPrefab.name;
            reaped = fruit.m_dontScale ? fruit.m_amount
                : Mathf.Max(fruit.m_minAmountScaled, Game.instance.ScaleDrops(fruit.m_itemPrefab, fruit.m_amount));
            // Both the component's and the ZDO's picked state are checked so a ripe plant is
            // harvested only once. When Bonus is off, the bonus chance is zeroed for this one
            // Interact and restored in finally, even if Interact throws.
            if (!fruit.GetPicked() && !data.GetBool(ZDOVars.s_picked, false))
            {
                float bonus = fruit.m_maxLevelBonusChance;
                try
                {
                    if (!Plugin.Bonus.Value) fruit.m_maxLevelBonusChance = 0;
                    fruit.Interact(Player.m_localPlayer, false, false);
                    Plugin.Trace($"Harvest on removal: {crop}");
                }
                finally { fruit.m_maxLevelBonusChance = bonus; }
            }
        }

        if (receipt.Length == 0) return false;
        try
        {
            Piece.Requirement[] drop = Catalogue.Requirements(receipt);
            foreach (var part in drop)
            {
                // RefundAmount gets the paid amount, the reaped yield and whether this resource is
                // the crop just harvested. A part left at zero is marked not recoverable, so it
                // drops nothing.
                part.m_amount = Policy.RefundAmount(part.m_amount, reaped, part.m_resItem.name == crop);
                part.m_recover = part.m_amount > 0;
            }
            __instance.m_resources = drop;
            // Clearing the receipt before the drops happen means a repeated call finds it empty
            // and drops nothing.
            data.Set(Receipt, "");
            return true;
        }
        catch (Exception error)
        {
            Plugin.Log.LogWarning(error.Message);
            return false;
        }
    }

    /// <summary>
    /// Reapplies the rules to every loaded object by calling the patch methods directly, as their
    /// Start or Awake hooks would. Plants are limited to managed ones, while pickables and trees go
    /// through their own checks. Managed vines among the add-on's pieces also get
    /// Vineyard.SnapPoints applied.
    /// </summary>
    internal static void RefreshLoaded()
    {
        foreach (Plant plant in UnityEngine.Object.FindObjectsByType<Plant>(FindObjectsSortMode.None))
            if (plant.TryGetComponent(out ZNetView view) && Managed(view)) SetRules(plant, view);

        foreach (Pickable pickable in UnityEngine.Object.FindObjectsByType<Pickable>(FindObjectsSortMode.None))
            if (pickable.TryGetComponent(out ZNetView view)) SetYield(pickable, view);

        foreach (TreeBase tree in UnityEngine.Object.FindObjectsByType<TreeBase>(FindObjectsSortMode.None))
            if (tree.TryGetComponent(out ZNetView view)) SetSeedStack(tree, view);

        foreach (Piece piece in UnityEngine.Object.FindObjectsByType<Piece>(FindObjectsSortMode.None))
            if (Catalogue.Ours(piece.gameObject) && piece.TryGetComponent(out ZNetView view) && Managed(view))
            {
                ReloadPiece(piece, view);
                if (Id(piece, view) == "vines") Vineyard.SnapPoints(piece.gameObject);
            }
    }

    /// <summary>
    /// The game's own roof check runs unless the plant is managed and its policy applies. In that
    /// case, a plant with placement freedom (Anywhere, FreeSite or Indoors), or one whose "sun"
    /// flag is off, reports no roof. The flag's fallback is the inverse of NoRoof, so NoRoof alone
    /// turns the check off.
    /// </summary>
    [HarmonyPrefix, HarmonyPatch(typeof(Plant), "HaveRoof")]
    private static bool Roof(ZNetView ___m_nview, ref bool __result)
    {
        if (!Managed(___m_nview) || !Live.Applies(Id(___m_nview, ___m_nview)) ||
            (!Plugin.Anywhere.Value && !___m_nview.GetZDO().GetBool(FreeSite, false) && !Plugin.Indoors.Value &&
                Live.For(Id(___m_nview, ___m_nview)).Flag("sun", !Plugin.NoRoof.Value)))
            return true;
        __result = false;
        return false;
    }

    /// <summary>
    /// Makes the same decision as Roof, using the "space" flag and NoSpace, but reports that grow
    /// space is free.
    /// </summary>
    [HarmonyPrefix, HarmonyPatch(typeof(Plant), nameof(Plant.HaveGrowSpace))]
    private static bool Space(ZNetView ___m_nview, ref bool __result)
    {
        if (!Managed(___m_nview) || !Live.Applies(Id(___m_nview, ___m_nview)) ||
            (!Plugin.Anywhere.Value && !___m_nview.GetZDO().GetBool(FreeSite, false) && !Plugin.Indoors.Value &&
                Live.For(Id(___m_nview, ___m_nview)).Flag("space", !Plugin.NoSpace.Value)))
            return true;
        __result = true;
        return false;
    }

    [HarmonyPostfix, HarmonyPatch(typeof(Plant), nameof(Plant.UpdateHealth))]
    private static void CheckSupport(Plant __instance, ZNetView ___m_nview, ref Plant.Status ___m_status)
    {
        // Only the missing-attachment status is overridden, and only for unrestricted managed
        // plants. The attach distance is set to zero as well as marking the plant healthy.
        if (___m_status != Plant.Status.NoAttachPiece || !Managed(___m_nview) || !Unrestricted(__instance)) return;
        __instance.m_attachDistance = 0;
        ___m_status = Plant.Status.Healthy;
    }

    /// <summary>
    /// Prefix and postfix share a tuple through __state because Grow replaces the sapling with a
    /// new object. Ownership, anchoring and species are read from the old ZDO here and written to
    /// the new one afterwards. Size.Apply adjusts the min and max scale before the original Grow
    /// runs.
    /// </summary>
    [HarmonyPrefix, HarmonyPatch(typeof(Plant), nameof(Plant.Grow))]
    private static void GrowAtSize(Plant __instance, ZNetView ___m_nview, out (bool owned, bool pinned, string id) __state)
    {
        __state = default;
        if (!Managed(___m_nview)) return;
        ZDO data = ___m_nview.GetZDO();
        __state = (true, data.GetBool(Anchored), Id(__instance, ___m_nview));
        Size.Apply(data.GetFloat(Scale), ref __instance.m_minScale, ref __instance.m_maxScale);
    }

    [HarmonyPostfix, HarmonyPatch(typeof(Plant), nameof(Plant.Grow))]
    private static void AfterGrowth((bool owned, bool pinned, string id) __state, GameObject __result)
    {
        // Only the owner of the grown object writes to its ZDO. Unmanaged saplings leave __state
        // at default, so owned is false and nothing is copied.
        if (!__state.owned || !__result || !__result.TryGetComponent(out ZNetView view) || !view.IsOwner()) return;
        view.GetZDO().Set(Planted, true);
        view.GetZDO().Set(Species, __state.id);
        if (__state.pinned) Anchor(view);
        if (__result.TryGetComponent(out TreeBase mature)) SetSeedStack(mature, view);
        if (__result.TryGetComponent(out Pickable result)) SetYield(result, view);
    }

    [HarmonyPostfix, HarmonyPatch(typeof(TreeBase), nameof(TreeBase.Awake))]
    private static void SetSeedStack(TreeBase __instance, ZNetView ___m_nview)
    {
        // Unmanaged trees are passed with a null id, and nothing happens until the add-on's tool
        // exists.
        if (Catalogue.Tool && ___m_nview && ___m_nview.IsValid())
            Botany.Tree(__instance, Managed(___m_nview) ? Id(__instance, ___m_nview) : null);
    }

    [HarmonyPrefix, HarmonyPatch(typeof(Pickable), nameof(Pickable.Awake))]
    private static void Schedule(Pickable __instance)
    {
        if (!Catalogue.Ours(__instance.gameObject)) return;     // stock bushes keep their settings
        // The add-on's own pickables are expected to carry the "WG_Plant_" prefix, since the id is
        // cut from the prefab name and no ZDO is read here. Being a prefix, this sets the respawn
        // settings before the game's Awake runs.
        string id = Utils.GetPrefabName(__instance.gameObject)[Catalogue.Prefix.Length..];
        Botany.Respawn(__instance, Live.For(id), false);
    }

    [HarmonyPostfix, HarmonyPatch(typeof(Pickable), nameof(Pickable.Awake))]
    private static void SetYield(Pickable __instance, ZNetView ___m_nview)
    {
        // Managed pickables use their stored species, and legacy vineyard pickables map to their
        // replacement id or "vines". Other valid pickables not from the add-on get the wild
        // settings, while the add-on's own unmanaged ones get nothing.
        if (Managed(___m_nview)) Botany.Harvest(__instance, Id(__instance, ___m_nview));
        else if (Vineyard.Legacy(__instance))
            Botany.Harvest(__instance,
                HammerCatalogue.Replacement(Utils.GetPrefabName(__instance.gameObject)) ?? "vines");
        else if (___m_nview && ___m_nview.IsValid() && !Catalogue.Ours(__instance.gameObject)) Botany.Wild(__instance);
    }

    [HarmonyPostfix, HarmonyPatch(typeof(Plant), nameof(Plant.GetHoverText))]
    private static void PlantInfo(Plant __instance, ZNetView ___m_nview, ref string __result)
    {
        // Hover info is added to managed plants, or to any valid plant when WildTimers is on.
        if (!___m_nview || !___m_nview.IsValid() || (!Managed(___m_nview) && !Plugin.WildTimers.Value)) return;
        float drawn = ___m_nview.GetZDO().GetFloat(Scale);
        if (Size.Valid(drawn)) __result += "\n" + Plugin.Text("size") + " · " + Size.Label(drawn);
        if (!Plugin.Timers.Value || !Plugin.PlantTimer.Value || __instance.GetStatus() != Plant.Status.Healthy) return;
        // With Percent on, the timer runs against the plain grow time. Otherwise the end point is
        // age plus the season-adjusted remainder: age 600 s with 1,800 s left passes 600 and 2,400
        // to Timer.
        double age = Age(__instance), total = GrowSeconds(__instance);
        double left = SeasonsTime.Estimate(__instance, total - age);
        __result += "\n" + Plugin.Text("growth") + " · " + Timer(age, Plugin.Percent.Value ? total : age + left);
    }

    [HarmonyPostfix, HarmonyPatch(typeof(Pickable), nameof(Pickable.GetHoverText))]
    private static void HarvestInfo(Pickable __instance, ZNetView ___m_nview, ref string __result)
    {
        // Timers appear only on picked, enabled pickables that give an item.
        if (!__instance.GetPicked() || !__instance.m_itemPrefab || __instance.GetEnabled == 0) return;
        if (!___m_nview || !___m_nview.IsValid()) return;
        long since = ___m_nview.GetZDO().GetLong(ZDOVars.s_pickedTime);
        bool managedPlant = Managed(___m_nview) || Vineyard.Legacy(__instance);
        // Unmanaged pickables need OtherTimers unless Sprout counts them as wild plants.
        // Policy.VisibleTimer then makes the final call from the settings, the respawn time and
        // the picked time.
        if (!managedPlant && !Plugin.OtherTimers.Value && !Sprout.WildPlant(__instance)) return;
        if (!Policy.VisibleTimer(managedPlant, Plugin.WildTimers.Value,
            Plugin.Timers.Value && Plugin.HarvestTimer.Value,
            __instance.m_respawnTimeMinutes, since)) return;

        // Picked time is stored in ticks of 100 ns, so dividing by 1e7 gives seconds; e.g.
        // 6,000,000,000 ticks is 600 s. The hover text is replaced here, not appended to.
        double age = (ZNet.instance.GetTime().Ticks - since) / 1e7;
        double remaining = SeasonsTime.Estimate(__instance, __instance.m_respawnTimeMinutes * 60);
        __result = Localization.instance.Localize(__instance.GetHoverName()) + "\n" +
                   Plugin.Text("next") + " · " + Timer(age, remaining);
    }

    /// <summary>
    /// Colors the timer by share = age / total, clamped to 0..1: red-orange at 0, yellow at 0.5,
    /// green at 0.9 and cyan at 1. For example, share 0.7 sits halfway between yellow and green
    /// because (0.7 − 0.5) / 0.4 = 0.5. A total of zero or less counts as finished.
    /// </summary>
    private static string Timer(double age, double total)
    {
        string text = Policy.Timer(age, total, Plugin.Percent.Value, Plugin.Text);
        if (!Plugin.Palette.Value) return text;
        float share = total <= 0 ? 1 : Mathf.Clamp01((float)(age / total));
        Color color = share < 0.5f ? Color.Lerp(new Color(1f, 0.32f, 0.22f), Color.yellow, share * 2)
            : share < 0.9f ? Color.Lerp(Color.yellow, new Color(0.42f, 1f, 0.34f), (share - 0.5f) / 0.4f)
            : Color.Lerp(new Color(0.42f, 1f, 0.34f), Color.cyan, (share - 0.9f) * 10);
        return "<color=#" + ColorUtility.ToHtmlStringRGB(color) + ">" + text + "</color>";
    }
}

/// <summary>
/// Search text is compared only after both sides are folded the same way, so queries match
/// regardless of case, accents or punctuation.
/// </summary>
internal static class Keywords
{
    /// <summary>
    /// Decomposes to FormD, lowercases, drops combining marks and turns every other
    /// non-alphanumeric character into a space; e.g. "Épinard-Rouge" becomes "epinard rouge". Null
    /// folds to an empty string.
    /// </summary>
    internal static string Fold(string s)
    {
        var sb = new System.Text.StringBuilder();
        foreach (char ch in (s ?? "").Normalize(System.Text.NormalizationForm.FormD).ToLowerInvariant())
            if (System.Globalization.CharUnicodeInfo.GetUnicodeCategory(ch) != System.Globalization.UnicodeCategory.NonSpacingMark)
                sb.Append(char.IsLetterOrDigit(ch) ? ch : ' ');
        return sb.ToString();
    }

    internal static string[] Terms(string query) =>
        Fold(query).Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

    /// <summary>
    /// Every term must occur as a substring of the folded words, so "oak" also matches inside
    /// longer words. An empty term list matches everything.
    /// </summary>
    internal static bool Match(string words, string[] terms) => Array.TrueForAll(terms, words.Contains);

    /// <summary>
    /// Returns null for ids outside the listed families.
    /// </summary>
    internal static string Family(string id) => id switch
    {
        "Birch1_aut" or "Birch2_aut" => "autumn",
        "YggaShoot1" or "YggaShoot2" or "YggaShoot3" => "ygga",
        "AshlandsTree1" or "AshlandsTree3" or "AshlandsTree4" or "AshlandsTree5"
            or "AshlandsTree6" or "AshlandsTree6_big" => "ashwood",
        "SnowFirTree_2" or "SnowFirTree" => "snowfir",
        "Birch1" or "Birch2" => "birch",
        _ => null,
    };

    /// <summary>
    /// Arms are tried in order, so the exact ids above the StartsWith guards win. For example,
    /// "AshlandsTree1" has no exact arm and gets "ash wood", and unknown ids get an empty string.
    /// </summary>
    internal static string Tags(string id) => id switch
    {
        "sapling_barley" => "plains barley",
        "sapling_carrot" or "sapling_seedcarrot" => "forest carrot",
        "sapling_flax" => "plains flax",
        "sapling_onion" or "sapling_seedonion" => "mountain onion",
        "sapling_turnip" or "sapling_seedturnip" => "swamp turnip",
        "sapling_magecap" => "mist mushroom mage",
        "sapling_jotunpuffs" => "mist mushroom jotun",
        "sapling_oat" => "north oats", "sapling_poteitr" => "north potato",
        "sapling_Kale" or "sapling_seedkale" => "north kale",
        "Beech_small1" or "Beech_small2" or "Beech_Sapling" => "meadow beech wood",
        "PineTree_Sapling" or "PineTree" => "forest pine wood",
        "FirTree_small_dead" or "FirTree_small" or "FirTree_Sapling" => "forest fir wood",
        "SnowFirTree_2" or "SnowFirTree_small" or "SnowFirTree" or "FirTree_big_Sapling"
            => "north mountain fir wood",
        "Pinetree_Snow_dead" or "Pinetree_Snow" => "north mountain pine wood",
        "Birch_Sapling" or "Birch1" or "Birch2" => "meadow plains birch wood",
        "Birch1_aut" or "Birch2_aut" => "plains birch wood",
        "Oak_Sapling" => "meadow oak wood",
        "VineAsh_sapling" or "VineAsh" => "ash fruit vine",
        "VineGreen_sapling" or "VineGreen" or "vines" => "meadow fruit vine",
        "RaspberryBush" => "meadow fruit raspberry", "BlueberryBush" => "forest fruit blueberry",
        "CloudberryBush" => "plains fruit cloudberry", "LingonberryBush" => "north fruit lingon",
        "Pickable_Mushroom" => "meadow forest mushroom",
        "Pickable_Mushroom_yellow" => "forest swamp mushroom",
        "Pickable_Mushroom_blue" or "GlowingMushroom" => "forest mushroom",
        "Pickable_SmokePuff" => "ash mushroom",
        "Pickable_Thistle" => "forest swamp flower", "Pickable_Dandelion" => "meadow flower",
        "Pickable_Fiddlehead" or "FernAshlands" or "FernFiddleHeadAshlands" => "ash fern",
        "SwampTree2_darkland" or "SwampTree1" or "SwampTree2" or "HugeRoot1" => "swamp wood",
        "Bush01_heath" or "shrub_2_heath" or "acacitree" => "plains",
        "Bush01_deepnorth" or "Pickable_Branch_Snow" => "north",
        "Pickable_Branch" => "meadow forest wood",
        "Pickable_Stone" or "Pickable_Flint" => "meadow",
        _ when id.StartsWith("Ygga", StringComparison.Ordinal) => "mist wood",
        _ when id.StartsWith("AshlandsTree", StringComparison.Ordinal) => "ash wood",
        _ when id.StartsWith("AshlandsBush", StringComparison.Ordinal) => "ash",
        "Bush01" or "Bush02_en" or "shrub_2" => "meadow",
        _ => "",
    };

    /// <summary>
    /// Starts from id and extra, then adds labels for the token, the plant group and each tag or
    /// group word. For each key it appends every label Lexicon.Labels holds plus custom's text, so
    /// an item can be found by any of those names. Keys without labels add nothing, and the result
    /// is folded to match Terms.
    /// </summary>
    internal static string Build(string id, string token, string extra, string groups,
        Func<string, string> custom = null, PlantGroup? group = null)
    {
        var sb = new System.Text.StringBuilder(id + " " + extra);
        void Add(string key)
        {
            if (key != null && Lexicon.Labels.TryGetValue(key, out string[] names))
                sb.Append(' ').Append(string.Join(" ", names)).Append(' ').Append(custom?.Invoke(key));
        }
        Add(token);
        if (group != null) Add("wg_" + PlantGroups.Keys[(int)group.Value]);
        foreach (string family in (Tags(id) + " " + groups).Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
            Add("wg_kw_" + family);
        return Fold(sb.ToString());
    }
}
