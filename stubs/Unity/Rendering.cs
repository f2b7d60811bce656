// Stand-in for UnityEngine (Unity engine core) and UnityEngine.Rendering: colliders, renderers, meshes, materials, textures, cameras, canvases, Graphics.DrawMesh.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Rendering;

namespace UnityEngine.Rendering
{
    public enum GraphicsDeviceType { Null = 4, Vulkan = 21 }
    public enum ShadowCastingMode { Off = 0 }
}

namespace UnityEngine
{
    public class Collider : Component
    {
        bool m_enabled = true;
        public bool enabled { get => m_enabled; set => m_enabled = value; }
        public bool isTrigger { get; set; }
    }
    public class SphereCollider : Collider
    {
        public float radius { get; set; } = 0.5f;
        public Vector3 center { get; set; }
    }
    public class BoxCollider : Collider
    {
        public Vector3 size { get; set; } = Vector3.one;
    }

    public class Renderer : Component
    {
        bool m_enabled = true;
        Material[] m_materials = new Material[0];
        public bool enabled { get => m_enabled; set => m_enabled = value; }
        public Material sharedMaterial
        {
            get => m_materials.Length > 0 ? m_materials[0] : null;
            set { if (m_materials.Length == 0) m_materials = new[] { value }; else { m_materials = (Material[])m_materials.Clone(); m_materials[0] = value; } }
        }
        public Material[] sharedMaterials { get => (Material[])m_materials.Clone(); set => m_materials = value == null ? new Material[0] : (Material[])value.Clone(); }
    }
    public class MeshRenderer : Renderer { }
    public class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh { get; set; }
    }
    public sealed class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
    }

    public sealed class Mesh : Object
    {
        Vector3[] m_vertices = new Vector3[0];
        List<int[]> m_submeshes = new List<int[]> { new int[0] };
        public Mesh() { m_objectName = ""; }
        public int subMeshCount
        {
            get => m_submeshes.Count;
            set { while (m_submeshes.Count < value) m_submeshes.Add(new int[0]); if (value >= 0 && m_submeshes.Count > value) m_submeshes.RemoveRange(value, m_submeshes.Count - value); }
        }
        public void SetVertices(List<Vector3> inVertices) => m_vertices = inVertices.ToArray();
        public void SetTriangles(List<int> tris, int submesh) => SetTriangles(tris.ToArray(), submesh);
        public void SetTriangles(int[] tris, int submesh)
        {
            if (submesh < 0) throw new IndexOutOfRangeException("submesh");
            // A submesh index at or past subMeshCount grows the submesh count here, whereas Unity
            // rejects it with an error.
            if (submesh >= subMeshCount) subMeshCount = submesh + 1;
            foreach (var i in tris) if (i < 0 || i >= m_vertices.Length) throw new ArgumentException("Mesh.SetTriangles: index out of bounds: " + i);
            m_submeshes[submesh] = (int[])tris.Clone();
        }
        /// <summary>
        /// Does nothing in this stub, so the mesh keeps no normals; Unity computes vertex normals
        /// from the triangles.
        /// </summary>
        public void RecalculateNormals() { }
        internal override Object CloneAsset()
        {
            var m = (Mesh)MemberwiseClone();
            m.m_submeshes = m_submeshes.Select(x => (int[])x.Clone()).ToList();
            return m;
        }
    }

    public sealed class Shader : Object
    {
        static readonly Dictionary<string, Shader> s_known = new Dictionary<string, Shader>();
        /// <summary>
        /// Find only knows the names in this list and gives null for any other; Unity looks the
        /// name up among the shaders in the build.
        /// </summary>
        public static readonly List<string> Available = new List<string> { "Standard", "Unlit/Color", "Unlit/Texture", "Sprites/Default", "UI/Default", "Hidden/Internal-Colored", "Legacy Shaders/Diffuse" };
        Shader(string n) { m_objectName = n; }
        public static Shader Find(string name)
        {
            if (name == null || !Available.Contains(name)) return null;
            if (!s_known.TryGetValue(name, out var s) || !s) s_known[name] = s = new Shader(name);
            return s;
        }
    }

    public class Material : Object
    {
        readonly Dictionary<string, object> m_props = new Dictionary<string, object>();
        public Material(Shader shader) { this.shader = shader; m_objectName = ""; }
        public Material(Material source)
        {
            shader = source.shader; m_objectName = source.name; renderQueue = source.renderQueue;
            foreach (var kv in source.m_props) m_props[kv.Key] = kv.Value;
        }
        public Shader shader { get; set; }
        public int renderQueue { get; set; } = 2000;
        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
        public void SetColor(string name, Color value) => m_props[name] = value;
        public Color GetColor(string name) => m_props.TryGetValue(name, out var v) && v is Color c ? c : Color.white;
        internal override Object CloneAsset() => new Material(this);
    }

    public sealed class MaterialPropertyBlock { }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
    }
    public sealed class Texture2D : Texture
    {
        public Texture2D(int width, int height) { base.width = width; base.height = height; m_objectName = ""; }
    }

    public sealed class Sprite : Object
    {
        /// <summary>
        /// The texture, rect and pivot are ignored here, giving an empty sprite; Unity builds the
        /// sprite from that region of the texture.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { m_objectName = "" };
    }

    public struct LOD
    {
        public float screenRelativeTransitionHeight;
        public float fadeTransitionWidth;
        public Renderer[] renderers;
        public LOD(float screenRelativeTransitionHeight, Renderer[] renderers) { this.screenRelativeTransitionHeight = screenRelativeTransitionHeight; fadeTransitionWidth = 0; this.renderers = renderers; }
    }
    public sealed class LODGroup : Component
    {
        LOD[] m_lods = new LOD[0];
        bool m_enabled = true;
        public bool enabled { get => m_enabled; set => m_enabled = value; }
        public float size { get; set; } = 1f;
        public LOD[] GetLODs() => m_lods.Select(l => new LOD(l.screenRelativeTransitionHeight, l.renderers == null ? new Renderer[0] : (Renderer[])l.renderers.Clone()) { fadeTransitionWidth = l.fadeTransitionWidth }).ToArray();
    }

    public sealed class Camera : Behaviour
    {
        /// <summary>
        /// When no enabled camera is tagged MainCamera, this stub creates and returns a new one;
        /// Unity returns null.
        /// </summary>
        public static Camera main
        {
            get
            {
                var cams = Object.FindObjectsByType<Camera>(FindObjectsSortMode.None);
                var cam = cams.FirstOrDefault(c => c.enabled && c.gameObject.CompareTag("MainCamera"));
                if (cam) return cam;
                var go = new GameObject("Main Camera") { tag = "MainCamera" };
                return go.AddComponent<Camera>();
            }
        }
    }

    public static class Graphics
    {
        public struct DrawCall
        {
            public Mesh mesh; public Matrix4x4 matrix; public Material material; public int submeshIndex;
            public override string ToString() => $"DrawMesh {(mesh ? mesh.name : "null")}[{submeshIndex}] {(material ? material.name : "null")} at {matrix.MultiplyPoint3x4(Vector3.zero)}";
        }
        internal static readonly List<DrawCall> s_calls = new List<DrawCall>();
        /// <summary>
        /// Only records the call in s_calls and ignores layer, camera, properties and both shadow
        /// arguments; Unity queues the mesh to be drawn that frame.
        /// </summary>
        public static void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int layer, Camera camera, int submeshIndex, MaterialPropertyBlock properties, ShadowCastingMode castShadows, bool receiveShadows)
        {
            if (mesh == null) throw new ArgumentNullException(nameof(mesh));
            s_calls.Add(new DrawCall { mesh = mesh, matrix = matrix, material = material, submeshIndex = submeshIndex });
        }
    }

    public sealed class Font : Object
    {
        public Font() { m_objectName = ""; }
        public Font(string name) { m_objectName = name ?? ""; }
        public static Font CreateDynamicFontFromOSFont(string[] fontnames, int size) => new Font(fontnames != null && fontnames.Length > 0 ? fontnames[0] : "");
    }

    public enum RenderMode { ScreenSpaceOverlay = 0 }
    public sealed class Canvas : Behaviour
    {
        public RenderMode renderMode { get; set; } = RenderMode.ScreenSpaceOverlay;
        public Camera worldCamera { get; set; }
        public Canvas rootCanvas
        {
            get
            {
                Canvas top = this;
                for (var t = transform.parent; t != null; t = t.parent) { var c = t.GetComponent<Canvas>(); if (c) top = c; }
                return top;
            }
        }
    }
}
