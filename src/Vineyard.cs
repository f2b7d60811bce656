/*
 * Wall vines and the companion hammer's vines. SnapPoints gives a wall vine four snap points while the
 * world (SnappableVines) and the player (LocalVineSnap) both allow them, and hides them otherwise.
 * AddFruit copies VineGreen's harvest onto the wall vine. Enable records the hammer's vine prefabs that
 * a fruit vine of this tool replaces, so their pickables become legacy vineyard pickables, and Replaced
 * refuses placing a hammer vine piece while its replacement is enabled here.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Ellavex.ValhAllFlora;

internal static class Vineyard
{
    const string Point = "_snappoint";

    /// <summary>
    /// Hammer vine prefab names whose pickables take this tool's vine rules; filled per scene.
    /// </summary>
    static readonly HashSet<string> legacy = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// The points sit at the corners of a 2 by 2 square on the wall; they are created once and then
    /// only shown or hidden.
    /// </summary>
    internal static void SnapPoints(GameObject vine)
    {
        bool on = Plugin.Snap.Value && Plugin.PersonalSnap.Value;
        bool found = false;
        foreach (Transform child in vine.transform)
            if (child.name == Point) { child.gameObject.SetActive(on); found = true; }
        if (found || !on) return;
        foreach (var corner in new[] { new Vector3(-1, 0, 0), new Vector3(1, 0, 0), new Vector3(-1, 2, 0), new Vector3(1, 2, 0) })
        {
            var point = new GameObject(Point) { tag = "snappoint" };
            point.transform.SetParent(vine.transform, false);
            point.transform.localPosition = corner;
        }
    }

    internal static void AddFruit(GameObject visual, GameObject vineGreen)
    {
        var source = vineGreen.GetComponentInChildren<Pickable>(true);
        if (!source || visual.GetComponent<Pickable>()) return;
        var fruit = visual.AddComponent<Pickable>();
        fruit.m_itemPrefab = source.m_itemPrefab;
        fruit.m_amount = source.m_amount;
        fruit.m_respawnTimeMinutes = source.m_respawnTimeMinutes;
        fruit.m_overrideName = source.m_overrideName;
    }

    internal static void Enable(Recipe r, Dictionary<string, GameObject> objects, Func<string, GameObject> local)
    {
        foreach (var prefab in objects)
            if (HammerCatalogue.Replacement(prefab.Key) == r.Id && prefab.Value.GetComponent<Pickable>()) legacy.Add(prefab.Key);
    }

    internal static bool Legacy(Pickable pick) => legacy.Contains(Utils.GetPrefabName(pick.gameObject));

    internal static bool Replaced(Piece piece) => HammerCatalogue.Suppress(Utils.GetPrefabName(piece.gameObject), Catalogue.Enabled);

    internal static void Clear() => legacy.Clear();
}
