/*
 * Answers recipe queries with fixed results: no recipe counts as direct or mixed, every recipe is
 * allowed, and clearing, tracking and remembering do nothing.
 */
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;

namespace Ellavex.ValhAllFlora;

[HarmonyPatch]
static class Mixed
{
    internal static bool Direct(Recipe r) => false;
    internal static bool IsMixed => false;
    internal static void Clear() { }
    internal static void Track(Recipe r, GameObject template, Dictionary<string, GameObject> objects) { }
    internal static bool Allowed(Recipe r) => true;
    internal static void Remember(ZDO zdo, Piece selected) { }
}
