/*
 * Replaces the build menu's search with a cached keyword match while the cultivator is in use. For
 * each piece, Matches builds one search string the first time it is asked. The string holds a
 * growth tag, localized and recipe names, material and harvest item names, and sometimes a biome.
 * It is passed to Keywords.Build and cached in Index. The prefix skips the game's own search in
 * the cultivator's main tagged list, and the postfix shows or hides each piece button and then
 * rebuilds button navigation.
 */
using HarmonyLib;
using Jotunn.Configs;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Ellavex.ValhAllFlora
{
  [HarmonyPatch(typeof(BuildUi), "UpdateSearch")]
  internal static class Search
  {
    /// <summary>
    /// Cached entries are never refreshed on their own, so Clear must run whenever recipes or
    /// translations change, or stale text is matched.
    /// </summary>
    private static readonly Dictionary<Piece, string> Index = new Dictionary<Piece, string>();
    private static readonly Action<BuildUi> Navigate = AccessTools.MethodDelegate<Action<BuildUi>>(
      AccessTools.Method(typeof(BuildUi), "ConfigureButtonNavigation"));

    internal static void Clear() => Index.Clear();

    internal static bool Matches(Piece piece, string[] terms)
    {
      // An empty search matches every piece, and the cache is not built.
      if (terms.Length == 0) return true;

      if (!Index.TryGetValue(piece, out var item))
      {
        var id = Catalogue.Id(piece);
        Catalogue.Added.TryGetValue(piece, out Recipe row);

        var tree = piece.TryGetComponent<Plant>(out var sapling) &&
                   sapling.m_grownPrefabs.Any(grown => grown && grown.GetComponent<TreeBase>());

        var vine = row?.Vine == true || id == "vines" || id.StartsWith("Vine", StringComparison.Ordinal);

        // The first matching case wins: a sapling that grows any TreeBase is "tree harvest" even
        // when its recipe says Debris, and a vine outranks the recipe source.
        var tag = tree ? "tree harvest" :
                  vine ? "harvest" :
                  row?.Source == "Gather" ? "harvest" :
                  sapling ? "harvest crop" :
                  row?.Source == "Debris" ? "debris" :
                  "decor";

        if (id.StartsWith("sapling_seed", StringComparison.Ordinal)) tag += " seed";

        var materials = piece.m_resources
          .Where(r => r.m_resItem)
          .Select(r => $"{r.m_resItem.name} {Localization.instance.Localize(r.m_resItem.m_itemData.m_shared.m_name)}");

        var text =
          $"{Localization.instance.Localize(piece.m_name)} {row?.English} {row?.French} " +
          $"{string.Join(" ", materials)}";

        if (piece.TryGetComponent<Pickable>(out var direct) && direct.m_itemPrefab)
          text += $" {direct.m_itemPrefab.name} {Localization.instance.Localize(direct.GetHoverName())}";

        if (sapling)
          foreach (var grown in sapling.m_grownPrefabs)
            if (grown && grown.TryGetComponent<Pickable>(out var pickable) && pickable.m_itemPrefab)
              text += $" {pickable.m_itemPrefab.name} {Localization.instance.Localize(pickable.GetHoverName())}";

        // The biome name is added only when Keywords reports no tags for the id and the piece is
        // limited to a biome.
        if (Keywords.Tags(id) == "" && piece.m_onlyInBiome != Heightmap.Biome.None)
          text += $" {Localization.instance.Localize(BiomeSector.GetBiomeName(piece.m_onlyInBiome))}";

        var group = CultivatorCategories.Group(piece);

        Index[piece] = item = Keywords.Build(id, row?.Token, text, tag, Languages.Word, group);
      }

      return Keywords.Match(item, terms);
    }

    [HarmonyPrefix]
    private static bool KeepCategory(PieceTable ___m_currentBuildTool, int ___m_currentPieceList, int ___m_currentTagId)
    {
      // Returning false skips the original UpdateSearch. That happens only for the cultivator's
      // first piece list with a tag chosen while cultivating; the postfix still runs in every
      // case.
      return !Catalogue.Tool || ___m_currentBuildTool != Catalogue.Tool ||
             ___m_currentPieceList != 0 || ___m_currentTagId == -1 ||
             !DiscoveryRules.Cultivating(Player.m_localPlayer);
    }

    [HarmonyPostfix]
    private static void Filter(
      BuildUi __instance,
      GUIFramework.GuiInputField ___m_searchField,
      PieceTable ___m_currentBuildTool,
      List<BuildUiPieceButton> ___m_pieceButtons)
    {
      if (!Catalogue.Tool || ___m_currentBuildTool != Catalogue.Tool ||
          !DiscoveryRules.Cultivating(Player.m_localPlayer))
        return;

      var terms = Keywords.Terms(___m_searchField.text);

      foreach (var button in ___m_pieceButtons)
      {
        if (!button || !button.Piece) continue;

        var result = Matches(button.Piece, terms);

        // Pieces that are not planting pieces get a second chance against the game's own search
        // terms, using the raw field text lower-cased and with spaces removed.
        if (!result && !DiscoveryRules.Planting(button.Piece))
          result = button.LocalizedSearchTerms.Any(t => t.Contains(___m_searchField.text.Replace(" ", "").ToLowerInvariant()));

        // Buttons change only when their state differs, which avoids needless activation churn on
        // every search update.
        if (button.gameObject.activeSelf != result)
          button.gameObject.SetActive(result);
      }

      // Navigation is rebuilt after the visibility changes so controller and keyboard movement
      // skip hidden buttons.
      Navigate(__instance);
    }
  }
}
