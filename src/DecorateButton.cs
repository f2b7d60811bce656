/*
 * A postfix on BuildUiPieceButton.UpdateRequirements adjusts build-menu buttons while the
 * cultivator is in use. It hides the game's "Worldcraft lock" child and shows a PlantBadge child
 * for pieces that DiscoveryRules.Locked reports. In every other case it hides any existing badge.
 * The badge is created on first need, then toggled on later updates. PlantBadge draws its icon
 * from fixed-size rectangles.
 */
using HarmonyLib;
using UnityEngine;
using UnityEngine.UI;

namespace Ellavex.ValhAllFlora
{
    [HarmonyPatch(typeof(BuildUiPieceButton), nameof(BuildUiPieceButton.UpdateRequirements))]
    internal static class DecorateButton
    {
        [HarmonyPostfix]
        private static void Draw(BuildUiPieceButton __instance)
        {
            var piece = __instance.Piece;
            Player player = Player.m_localPlayer;
            bool cultivating = DiscoveryRules.Cultivating(player);
            // The game's lock layer is hidden only while cultivating. With other tools it stays as
            // the game set it.
            if (cultivating)
            {
                var layer = __instance.transform.Find("Worldcraft lock");
                if (layer && layer.gameObject.activeSelf)
                {
                    layer.gameObject.SetActive(false);
                }
            }

            bool locked = cultivating && DiscoveryRules.Locked(player, piece);
            // Passing true finds a badge even when it is inactive, so a hidden badge is reused
            // instead of a second one being created.
            PlantBadge badge = __instance.GetComponentInChildren<PlantBadge>(true);
            if (!locked)
            {
                if (badge)
                {
                    badge.gameObject.SetActive(false);
                }

                return;
            }

            // Created once per button. The offsets pull each edge in by 2, ignoreLayout keeps the
            // button's layout from moving it, and raycastTarget false lets clicks pass through to
            // the button.
            if (!badge)
            {
                var child = CultivatorGear.Child("ValhAllFlora marker", __instance.transform);
                child.offsetMin = Vector2.one * 2f;
                child.offsetMax = -Vector2.one * 2f;
                child.gameObject.AddComponent<LayoutElement>().ignoreLayout = true;
                badge = child.gameObject.AddComponent<PlantBadge>();
                badge.raycastTarget = false;
            }

            badge.gameObject.SetActive(true);
        }
    }

    public sealed class PlantBadge : MaskableGraphic
    {
        protected override void OnPopulateMesh(VertexHelper mesh)
        {
            // Clearing first means each rebuild starts empty. Each Box adds four corners relative
            // to the rect's lower-left point and two triangles, indexed from currentVertCount so
            // they use only its own vertices.
            mesh.Clear();
            var pixel = GetPixelAdjustedRect();

            void Box(float x, float y, float width, float height, Color32 color)
            {
                int vertex = mesh.currentVertCount;

                mesh.AddVert(new Vector2(pixel.x + x, pixel.y + y), color, Vector2.zero);
                mesh.AddVert(new Vector2(pixel.x + x, pixel.y + y + height), color, Vector2.zero);
                mesh.AddVert(new Vector2(pixel.x + x + width, pixel.y + y + height), color, Vector2.zero);
                mesh.AddVert(new Vector2(pixel.x + x + width, pixel.y + y), color, Vector2.zero);

                mesh.AddTriangle(vertex, vertex + 1, vertex + 2);
                mesh.AddTriangle(vertex, vertex + 2, vertex + 3);
            }

            Color32 dark = new(35, 24, 13, 245);
            Color32 gold = new(255, 199, 92, 255);

            // Boxes are drawn in order, so later ones paint over earlier ones: a dark 18x19
            // backing, a gold body spanning y 5 to 13, two gold posts rising to 17, a gold bar
            // joining them at 17 to 19, and a dark 2x4 slot in the body. Sizes are fixed and do
            // not scale with the rect.
            Box(2f, 2f, 18f, 19f, dark);
            Box(5f, 5f, 12f, 8f, gold);
            Box(7f, 13f, 2f, 4f, gold);
            Box(13f, 13f, 2f, 4f, gold);
            Box(7f, 17f, 8f, 2f, gold);
            Box(10f, 7f, 2f, 4f, dark);
        }
    }
}
