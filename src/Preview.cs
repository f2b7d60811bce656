/*
 * A Harmony postfix on the player's placement update draws the selected plant's first grown model
 * at the ghost while the preview key is held. It caches that model's visible meshes and materials
 * until a different model is selected. Regrowth switches a marker on harvested plants: either an
 * existing simple object or a small mushroom or leafy model built once per plant. These models use
 * meshes and per-colour materials shared across all plants.
 */
using System;
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;
using static UnityEngine.Mathf;

namespace Ellavex.ValhAllFlora;
[HarmonyPatch(typeof(Player), "UpdatePlacement")]
internal static class Preview {
  /// <summary>
  /// Each entry is a mesh, a submesh index, a material and the mesh's matrix relative to the model
  /// root. Collect rebuilds the list, and Draw reuses it every frame while source is unchanged.
  /// </summary>
  static readonly List<(Mesh, int, Material, Matrix4x4)> Parts = new();
  static GameObject source;

  [HarmonyPostfix]
  static void Draw(Player __instance, bool takeInput, GameObject ___m_placementGhost) {
    // Graphics.DrawMesh lasts only one frame, so this runs every frame while the preview tool is
    // in hand, the ghost is active and the key is held.
    if (Panel.IsOpen || !takeInput || !Catalogue.Tool || __instance.GetBuildTool() != Catalogue.Tool || !___m_placementGhost || !___m_placementGhost.activeInHierarchy
      || !Input.GetKey(Plugin.Preview.Value) || Hud.IsPieceSelectionVisible()) return;
    var piece = __instance.GetSelectedPiece();
    if (!piece || !Catalogue.Scales.TryGetValue(piece, out var itemScale) || !piece.TryGetComponent(out Plant plant) || plant.m_grownPrefabs.Length == 0) return;
    var prefab = plant.m_grownPrefabs[0];
    if (!prefab) return;
    if (source != prefab) Collect(prefab);
    // Scale limits come from the ghost's own Plant when it has one, but the model still comes from
    // the selected piece.
    if (___m_placementGhost.TryGetComponent(out Plant ghost)) plant = ghost;
    // Without a valid configured scale the midpoint is used: min 0.8 and max 1.2 give 1.0.
    float scale = Size.Valid(itemScale.Value) ? itemScale.Value : (plant.m_minScale + plant.m_maxScale) / 2;
    Transform transform = ___m_placementGhost.transform;
    var camera = Camera.main;
    // Ghost position and rotation with a uniform scale, multiplied by each part's model-local
    // matrix below.
    var matrix = Matrix4x4.TRS(transform.position, transform.rotation, Vector3.one * scale);
    foreach (var part in Parts) Graphics.DrawMesh(part.Item1, matrix * part.Item4, part.Item3, 0, camera, part.Item2, null, UnityEngine.Rendering.ShadowCastingMode.Off, true);
  }
  /// <summary>
  /// Only LOD0 renderers are kept: a renderer found in a lower level is dropped unless it also
  /// belongs to LOD0.
  /// </summary>
  static void Collect(GameObject model) {
    Parts.Clear();
    source = model;
    var hidden = new HashSet<Renderer>();
    foreach (var group in model.GetComponentsInChildren<LODGroup>(true)) {
      var lods = group.GetLODs();
      for (int i = 1; i < lods.Length; ++i) foreach (var item in lods[i].renderers) hidden.Add(item);
      if (lods.Length != 0) hidden.ExceptWith(lods[0].renderers);
    }
    foreach (var renderer in model.GetComponentsInChildren<MeshRenderer>(true)) {
      if (hidden.Contains(renderer) || !renderer.enabled || !renderer.TryGetComponent(out MeshFilter filter)) continue;
      var parent = renderer.transform;
      while (parent != model.transform && parent.gameObject.activeSelf) parent = parent.parent;
      if (parent != model.transform) continue;
      var mesh = filter.sharedMesh;
      if (!mesh) continue;
      // Moves the mesh into model-local space so it can be re-posed under the ghost.
      var matrix = model.transform.worldToLocalMatrix * renderer.transform.localToWorldMatrix;
      var materials = renderer.sharedMaterials;
      // Each submesh is paired with its material up to the smaller of the two counts; null
      // materials are skipped.
      for (int i = 0; i < materials.Length && i < mesh.subMeshCount; ++i) if (materials[i]) Parts.Add((mesh, i, materials[i], matrix));
    }
  }
}
internal static class Regrowth {
  internal static bool Visible => Plugin.PersonalShoots.Value && Plugin.Shoots.Value;
  /// <summary>
  /// These caches are shared by every plant; a destroyed mesh or material compares as null and is
  /// rebuilt.
  /// </summary>
  static readonly Dictionary<string, Mesh> meshes = new();
  static readonly Dictionary<Color32, Material> materials = new();

  internal static void Display(Pickable plant, Transform simple, bool picked) {
    // With no graphics device, nothing is built or toggled.
    if (SystemInfo.graphicsDeviceType == UnityEngine.Rendering.GraphicsDeviceType.Null) return;
    bool wanted = picked && Visible;
    var root = plant.transform.Find("VAF_RegrowthModel");
    Shader shader = null;
    // The model is built only when it is absent, wanted and advanced shoots are on, and only for
    // Mushroom drops and the three named ones; later calls reuse the same child.
    if (!root && wanted && Plugin.AdvancedShoots.Value && plant.m_itemPrefab) {
      string drop = plant.m_itemPrefab.name;
      bool mushroom = drop.StartsWith("Mushroom");
      if (mushroom || drop is "Thistle" or "Dandelion" or "Fiddleheadfern") {
        // If neither shader exists, no model is built and the simple object is used.
        shader = Shader.Find("Standard") ?? Shader.Find("Unlit/Color");
        if (shader) {
          root = new GameObject("VAF_RegrowthModel").transform;
          root.SetParent(plant.transform, false);
          if (mushroom) {
            Color32 cap = drop switch { "MushroomYellow" => new(255, 201, 49, 255), "MushroomBlue" => new(68, 134, 255, 255), "Mushroom" => new(191, 55, 37, 255), _ => new(165, 127, 99, 255) };
            Shape("stem", new(221, 195, 149, 255), Vector3.zero, new(.033f, .085f, .033f));
            var side = new Vector3(.066f, 0, .026f);
            Shape("stem", new(216, 189, 147, 255), side, new(.012f, .04f, .012f));
            Shape("cap", cap, side + Vector3.up * .034f, new(.034f, .035f, .034f));
          } else {
            Shape("stem", new(131, 164, 59, 255), Vector3.zero, new(.012f, .085f, .012f));
            // Eight leaves each turned by 137.5 degrees, alternating short and tall; Thistle
            // leaves are shorter along the leaf's length.
            for (int i = 0; i < 8; ++i) Shape("leaf", i % 2 == 0 ? new Color32(89, 137, 45, 255) : new Color32(127, 165, 47, 255), Vector3.zero,
              new(.026f, i % 2 == 0 ? .06f : .105f, drop == "Thistle" ? .09f : .135f), i * 137.5f);
          }
        }
      }
    }
    // Turning advanced shoots off later hides the built model and shows the simple object without
    // destroying anything.
    bool custom = root && Plugin.AdvancedShoots.Value;
    if (simple) simple.gameObject.SetActive(wanted && !custom);
    if (root) root.gameObject.SetActive(wanted && custom);
    void Shape(string kind, Color32 tint, Vector3 position, Vector3 scale, float yaw = 0) {
      // The shader is set whenever Shape runs, because Shape is called only after the shader
      // check.
      if (!materials.TryGetValue(tint, out var material) || !material) materials[tint] = material = new(shader) { color = tint };
      var go = new GameObject(kind);
      go.transform.SetParent(root, false);
      go.transform.localPosition = position;
      go.transform.localScale = scale;
      go.transform.localRotation = Quaternion.Euler(0, yaw, 0);
      go.AddComponent<MeshFilter>().sharedMesh = GetShape(kind);
      go.AddComponent<MeshRenderer>().sharedMaterial = material;
    }
  }
  /// <summary>
  /// Builds five rings of ten vertices around the vertical axis. A stem narrows slightly and closes
  /// to a point at the top, a cap follows a dome, and a leaf is pointed at both ends, lying along z
  /// with a slight curl. Each ring is joined to the one below, and segment 9 wraps to 0 (ring 1
  /// uses a=9, b=0).
  /// </summary>
  static Mesh GetShape(string kind) {
    if (meshes.TryGetValue(kind, out var mesh) && mesh) return mesh;
    var vertices = new List<Vector3>(); var triangles = new List<int>();
    const int segments = 10, rings = 4;
    for (int ring = 0; ring <= rings; ++ring) {
      float t = ring / (float)rings;
      float width = kind == "stem" ? ring == rings ? 0 : 1 - t * .26f : kind == "cap" ? Sqrt(1 - t * t) : Sin(t * PI);
      for (int segment = 0; segment < segments; ++segment) {
        // PI/5 is 36 degrees, so ten segments close the circle.
        float angle = segment * PI / 5f;
        float x = Cos(angle) * width, z = Sin(angle) * width;
        vertices.Add(kind == "leaf" ? new Vector3(x, t + .09f * z, t) : new Vector3(x, t, z));
        if (ring > 0) {
          int a = (ring - 1) * segments + segment, b = (ring - 1) * segments + (segment + 1) % segments;
          triangles.AddRange(new[] { a, a + segments, b, b, a + segments, b + segments });
        }
      }
    }
    mesh = new() { name = "ValhAllFlora " + kind };
    mesh.SetVertices(vertices); mesh.SetTriangles(triangles, 0); mesh.RecalculateNormals();
    return meshes[kind] = mesh;
  }
}
