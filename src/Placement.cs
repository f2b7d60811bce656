/*
 * Harmony patches on Player that change planting with the cultivator. A prefix on
 * SetPlacementGhostValid turns a set of rejected ghost statuses into Valid when Plugin.Anywhere is
 * on, provided private-area access passes and no player overlaps the ghost. A transpiler on
 * UpdatePlacement sends the stamina, durability and resource calls that follow GetSelectedPiece
 * through static wrappers, which skip the cost when Free holds. During RemovePiece, the prefix
 * stores the managed plant under the crosshair in removable, the IsInsideNoBuildLocation postfix
 * clears the no-build verdict at that plant's position, and the finalizer restores the earlier
 * value.
 */
using System.Collections.Generic;
using System.Reflection;
using System.Reflection.Emit;
using HarmonyLib;
using UnityEngine;

namespace Ellavex.ValhAllFlora
{
    [HarmonyPatch]
    internal static class Placement
    {
        /// <summary>
        /// Holds a value only while a RemovePiece call is in progress. ThreadStatic gives each
        /// thread its own copy.
        /// </summary>
        [System.ThreadStatic]
        private static Piece removable;

        [HarmonyPrefix]
        [HarmonyPatch(typeof(Player), nameof(Player.SetPlacementGhostValid))]
        private static void AllowSite(Player __instance, GameObject ___m_placementGhost,
            ref bool valid, ref Player.PlacementStatus ___m_placementStatus)
        {
            // Only a ghost the game has already rejected is reconsidered, and only for the local
            // player holding the cultivator with a planting piece selected. In every other case
            // the game's verdict stands.
            if (valid || !Plugin.Anywhere.Value || __instance != Player.m_localPlayer ||
                !DiscoveryRules.Cultivating(__instance) || !___m_placementGhost || !___m_placementGhost.activeSelf ||
                !DiscoveryRules.Planting(__instance.GetSelectedPiece()))
            {
                return;
            }

            // Only the statuses listed here are overridden. Any other rejection falls to default
            // and is kept.
            switch (___m_placementStatus)
            {
                case Player.PlacementStatus.Invalid:
                case Player.PlacementStatus.NoBuildZone:
                case Player.PlacementStatus.MoreSpace:
                case Player.PlacementStatus.NoTeleportArea:
                case Player.PlacementStatus.WrongBiome:
                case Player.PlacementStatus.NeedCultivated:
                case Player.PlacementStatus.NeedDirt:
                case Player.PlacementStatus.NotInDungeon:
                case (Player.PlacementStatus)13:
                case (Player.PlacementStatus)14:
                    break;
                default:
                    return;
            }

            // Even a listed status stays rejected if private-area access fails or a player
            // overlaps the ghost.
            if (!PrivateArea.CheckAccess(___m_placementGhost.transform.position, 0f, false) || Overlaps(__instance))
            {
                return;
            }

            // The status field and the ref argument are both set, so the original method runs with
            // valid true and a matching status.
            ___m_placementStatus = Player.PlacementStatus.Valid;
            valid = true;
        }

        /// <summary>
        /// When this is false, every wrapper below calls the original game method unchanged.
        /// </summary>
        private static bool Free(Character actor)
            => actor is Player player && player == Player.m_localPlayer && DiscoveryRules.Cultivating(player) &&
               player.NoCostCheat() && DiscoveryRules.Planting(player.GetSelectedPiece());

        /// <summary>
        /// Each wrapper takes the instance as its first parameter, followed by the original
        /// arguments. This lets a call to an instance method be replaced by a static call without
        /// changing what is on the stack.
        /// </summary>
        private static bool Enough(Character actor, float amount) => Free(actor) || actor.HaveStamina(amount);

        private static void Spend(Character actor, float amount)
        {
            if (!Free(actor))
            {
                actor.UseStamina(amount);
            }
        }

        private static float Drain(Player player, ItemDrop.ItemData tool) => Free(player) ? 0f : Wear(player, tool);

        private static void Consume(Player player, Piece.Requirement[] requirements, int level, int quality, int count)
        {
            if (!Free(player))
            {
                player.ConsumeResources(requirements, level, quality, count);
            }
        }

        [HarmonyTranspiler]
        [HarmonyPatch(typeof(Player), nameof(Player.UpdatePlacement))]
        private static IEnumerable<CodeInstruction> PlantCosts(IEnumerable<CodeInstruction> instructions)
        {
            // The GetSelectedPiece call marks where rewriting begins. Matching calls that come
            // before it are left untouched.
            var selected = AccessTools.Method(typeof(PieceTable), nameof(PieceTable.GetSelectedPiece));

            var redirects = new Dictionary<MethodInfo, MethodInfo>
            {
                [AccessTools.Method(typeof(Character), nameof(Character.HaveStamina))] =
                    AccessTools.Method(typeof(Placement), nameof(Enough)),
                [AccessTools.Method(typeof(Character), nameof(Character.UseStamina))] =
                    AccessTools.Method(typeof(Placement), nameof(Spend)),
                [AccessTools.Method(typeof(Player), nameof(Player.GetPlaceDurability))] =
                    AccessTools.Method(typeof(Placement), nameof(Drain)),
                [AccessTools.Method(typeof(Player), nameof(Player.ConsumeResources))] =
                    AccessTools.Method(typeof(Placement), nameof(Consume))
            };

            var planting = false;

            foreach (var instruction in instructions)
            {
                if (instruction.Calls(selected))
                {
                    planting = true;
                }

                // Removing the entry means only the first matching call after the marker is
                // redirected. Calls(method) confirms that the instruction is a real call to that
                // method.
                if (planting && instruction.operand is MethodInfo method &&
                    redirects.TryGetValue(method, out var guarded) && instruction.Calls(method))
                {
                    // The wrappers are static, so call replaces callvirt.
                    instruction.opcode = OpCodes.Call;
                    instruction.operand = guarded;
                    redirects.Remove(method);
                }

                yield return instruction;
            }

            // Any entry still left was never found after the marker. That cost keeps being
            // charged, and the rest of the patch still applies.
            if (redirects.Count != 0)
            {
                Plugin.Log.LogWarning("Incomplete NoCost integration for this game version.");
            }
        }

        /// <summary>
        /// True only while RemovePiece is running and the piece is the one its prefix picked.
        /// </summary>
        internal static bool Dismantling(Piece piece) => removable && piece == removable;

        [HarmonyPrefix]
        [HarmonyPatch(typeof(Player), nameof(Player.RemovePiece))]
        private static void Removing(Player __instance, int ___m_removeRayMask, out Piece __state)
        {
            // The previous value is saved in __state and restored by the finalizer, so nested
            // calls or exceptions cannot leave a stale piece behind.
            __state = removable;
            removable = null;
            if (__instance != Player.m_localPlayer || !DiscoveryRules.Cultivating(__instance) || !GameCamera.instance)
            {
                return;
            }

            var camera = GameCamera.instance.transform;
            // Casts 50 units along the camera's forward direction using the game's remove mask. A
            // miss leaves removable null.
            if (!Physics.Raycast(camera.position, camera.forward, out var hit, 50f, ___m_removeRayMask))
            {
                return;
            }

            var candidate = hit.collider.GetComponentInParent<Piece>();
            // Accepted only if the piece was placed by a player, is recognised by Catalogue.Ours,
            // and its ZNetView is managed by Growth.
            if (candidate && candidate.IsPlacedByPlayer() && Catalogue.Ours(candidate.gameObject) &&
                candidate.TryGetComponent(out ZNetView view) && Growth.Managed(view))
            {
                removable = candidate;
            }
        }

        [HarmonyFinalizer]
        [HarmonyPatch(typeof(Player), nameof(Player.RemovePiece))]
        private static void Removed(Piece __state) => removable = __state;

        [HarmonyPostfix]
        [HarmonyPatch(typeof(Location), nameof(Location.IsInsideNoBuildLocation))]
        private static void RemovalZone(Vector3 point, ref bool __result)
        {
            // The verdict is cleared only when the point lies within 0.01 units of the pending
            // plant, because 1e-4 is that distance squared. For example, a point 0.005 units away
            // gives 2.5e-5, which passes.
            if (__result && removable && (Plugin.Anywhere.Value ||
                                          Growth.FreePlacement(removable.GetComponent<ZNetView>())) &&
                (removable.transform.position - point).sqrMagnitude < 1e-4f)
            {
                __result = false;
            }
        }

        /// <summary>
        /// Both delegates are bound once when the class initialises. Overlaps reaches a non-public
        /// method by its name string.
        /// </summary>
        private static readonly System.Func<Player, bool> Overlaps =
            AccessTools.MethodDelegate<System.Func<Player, bool>>(
                AccessTools.Method(typeof(Player), "CheckPlacementGhostVSPlayers"));

        /// <summary>
        /// Bound to the game's own GetPlaceDurability. Drain calls it whenever planting is not
        /// free.
        /// </summary>
        private static readonly System.Func<Player, ItemDrop.ItemData, float> Wear =
            AccessTools.MethodDelegate<System.Func<Player, ItemDrop.ItemData, float>>(
                AccessTools.Method(typeof(Player), nameof(Player.GetPlaceDurability)));
    }
}
