// Stand-in for UnityEngine (Unity engine core) and UnityEngine.Rendering: colliders, renderers, meshes, materials, textures, cameras, canvases, Graphics.DrawMesh.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Rendering;

namespace UnityEngine.Rendering
{
    public enum GraphicsDeviceType
    {
        OpenGL2 = 0, Direct3D9 = 1, Direct3D11 = 2, PlayStation3 = 3, Null = 4, Xbox360 = 6, OpenGLES2 = 8, OpenGLES3 = 11, PlayStationVita = 12,
        PlayStation4 = 13, XboxOne = 14, PlayStationMobile = 15, Metal = 16, OpenGLCore = 17, Direct3D12 = 18, N3DS = 19, Vulkan = 21, Switch = 22,
        XboxOneD3D12 = 23, GameCoreXboxOne = 24, GameCoreXboxSeries = 25, PlayStation5 = 26, PlayStation5NGGC = 27, WebGPU = 28
    }
    public enum ShadowCastingMode { Off = 0, On = 1, TwoSided = 2, ShadowsOnly = 3 }
    public enum IndexFormat { UInt16 = 0, UInt32 = 1 }
}

namespace UnityEngine
{
    public class Collider : Component
    {
        bool m_enabled = true;
        public bool enabled { get => m_enabled; set => m_enabled = value; }
        public bool isTrigger { get; set; }
        public PhysicMaterial sharedMaterial { get; set; }
        public PhysicMaterial material { get => sharedMaterial; set => sharedMaterial = value; }
        public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>(true);
        public Bounds bounds => new Bounds(transform.position, Vector3.zero);
        public Vector3 ClosestPoint(Vector3 position) => transform.position;
    }
    public class PhysicMaterial : Object { }
    public class SphereCollider : Collider
    {
        public float radius { get; set; } = 0.5f;
        public Vector3 center { get; set; }
    }
    public class BoxCollider : Collider
    {
        public Vector3 size { get; set; } = Vector3.one;
        public Vector3 center { get; set; }
    }
    public class CapsuleCollider : Collider
    {
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;
        public Vector3 center { get; set; }
        public int direction { get; set; } = 1;
    }
    public class MeshCollider : Collider
    {
        public Mesh sharedMesh { get; set; }
        public bool convex { get; set; }
    }
    public enum RigidbodyConstraints { None = 0, FreezeAll = 126 }
    public class Rigidbody : Component
    {
        public bool isKinematic { get; set; }
        public bool useGravity { get; set; } = true;
        public float mass { get; set; } = 1f;
        public Vector3 velocity { get; set; }
        public Vector3 angularVelocity { get; set; }
        public RigidbodyConstraints constraints { get; set; }
        public Vector3 position { get => transform.position; set => transform.position = value; }
        public Quaternion rotation { get => transform.rotation; set => transform.rotation = value; }
        public void Sleep() { }
        public void WakeUp() { }
        public void AddForce(Vector3 force) { }
    }

    public class Renderer : Component
    {
        bool m_enabled = true;
        Material[] m_materials = new Material[0];
        bool m_instanced;
        public bool enabled { get => m_enabled; set => m_enabled = value; }
        public bool isVisible => m_enabled && gameObject.activeInHierarchy;
        public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;
        public bool receiveShadows { get; set; } = true;
        public int sortingOrder { get; set; }
        public Bounds bounds => new Bounds(transform.position, Vector3.zero);
        public Material sharedMaterial
        {
            get => m_materials.Length > 0 ? m_materials[0] : null;
            set { if (m_materials.Length == 0) m_materials = new[] { value }; else { m_materials = (Material[])m_materials.Clone(); m_materials[0] = value; } }
        }
        public Material[] sharedMaterials { get => (Material[])m_materials.Clone(); set => m_materials = value == null ? new Material[0] : (Material[])value.Clone(); }
        public Material material
        {
            get { Instance(); return sharedMaterial; }
            set { sharedMaterial = value; m_instanced = true; }
        }
        public Material[] materials
        {
            get { Instance(); return sharedMaterials; }
            set { sharedMaterials = value; m_instanced = true; }
        }
        void Instance()
        {
            if (m_instanced) return;
            m_instanced = true;
            m_materials = m_materials.Select(m => m ? new Material(m) { name = m.name + " (Instance)" } : m).ToArray();
        }
        public void GetPropertyBlock(MaterialPropertyBlock block) { }
        public void SetPropertyBlock(MaterialPropertyBlock block) { }
    }
    public class MeshRenderer : Renderer { }
    public class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh { get; set; }
        public Transform[] bones { get; set; } = new Transform[0];
        public Transform rootBone { get; set; }
    }
    public class ParticleSystemRenderer : Renderer { }
    public class LineRenderer : Renderer { }
    public sealed class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
        public Mesh mesh { get => sharedMesh; set => sharedMesh = value; }
    }

    public sealed class Mesh : Object
    {
        Vector3[] m_vertices = new Vector3[0];
        Vector3[] m_normals = new Vector3[0];
        Vector2[] m_uv = new Vector2[0];
        Color[] m_colors = new Color[0];
        List<int[]> m_submeshes = new List<int[]> { new int[0] };
        public Mesh() { m_objectName = ""; }
        public bool isReadable => true;
        public Rendering.IndexFormat indexFormat { get; set; }
        public Vector3[] vertices { get => (Vector3[])m_vertices.Clone(); set => m_vertices = (Vector3[])(value ?? new Vector3[0]).Clone(); }
        public Vector3[] normals { get => (Vector3[])m_normals.Clone(); set => m_normals = (Vector3[])(value ?? new Vector3[0]).Clone(); }
        public Vector2[] uv { get => (Vector2[])m_uv.Clone(); set => m_uv = (Vector2[])(value ?? new Vector2[0]).Clone(); }
        public Color[] colors { get => (Color[])m_colors.Clone(); set => m_colors = (Color[])(value ?? new Color[0]).Clone(); }
        public int vertexCount => m_vertices.Length;
        public int subMeshCount
        {
            get => m_submeshes.Count;
            set { while (m_submeshes.Count < value) m_submeshes.Add(new int[0]); if (value >= 0 && m_submeshes.Count > value) m_submeshes.RemoveRange(value, m_submeshes.Count - value); }
        }
        public int[] triangles
        {
            get => m_submeshes.SelectMany(s => s).ToArray();
            set { m_submeshes = new List<int[]> { (int[])(value ?? new int[0]).Clone() }; }
        }
        public Bounds bounds { get; set; }
        public void SetVertices(List<Vector3> inVertices) => vertices = inVertices.ToArray();
        public void SetVertices(Vector3[] inVertices) => vertices = inVertices;
        public void SetNormals(List<Vector3> inNormals) => normals = inNormals.ToArray();
        public void SetUVs(int channel, List<Vector2> uvs) { if (channel == 0) uv = uvs.ToArray(); }
        public void SetColors(List<Color> inColors) => colors = inColors.ToArray();
        public void SetTriangles(List<int> tris, int submesh) => SetTriangles(tris.ToArray(), submesh);
        public void SetTriangles(List<int> tris, int submesh, bool calculateBounds) => SetTriangles(tris.ToArray(), submesh);
        public void SetTriangles(int[] tris, int submesh)
        {
            if (submesh < 0) throw new IndexOutOfRangeException("submesh");
            if (submesh >= subMeshCount) subMeshCount = submesh + 1;
            foreach (var i in tris) if (i < 0 || i >= m_vertices.Length) throw new ArgumentException("Mesh.SetTriangles: index out of bounds: " + i);
            m_submeshes[submesh] = (int[])tris.Clone();
            RecalculateBounds();
        }
        public void SetTriangles(int[] tris, int submesh, bool calculateBounds) => SetTriangles(tris, submesh);
        public int[] GetTriangles(int submesh) => (int[])m_submeshes[submesh].Clone();
        public int[] GetIndices(int submesh) => GetTriangles(submesh);
        public void Clear() { m_vertices = new Vector3[0]; m_normals = new Vector3[0]; m_uv = new Vector2[0]; m_colors = new Color[0]; m_submeshes = new List<int[]> { new int[0] }; bounds = default; }
        public void RecalculateBounds()
        {
            if (m_vertices.Length == 0) { bounds = default; return; }
            var b = new Bounds(m_vertices[0], Vector3.zero);
            foreach (var v in m_vertices) b.Encapsulate(v);
            bounds = b;
        }
        public void RecalculateNormals()
        {
            var n = new Vector3[m_vertices.Length];
            foreach (var sm in m_submeshes)
                for (int i = 0; i + 2 < sm.Length; i += 3)
                {
                    var a = m_vertices[sm[i]]; var b = m_vertices[sm[i + 1]]; var c = m_vertices[sm[i + 2]];
                    var f = Vector3.Cross(b - a, c - a);
                    n[sm[i]] += f; n[sm[i + 1]] += f; n[sm[i + 2]] += f;
                }
            for (int i = 0; i < n.Length; i++) n[i] = n[i].normalized;
            m_normals = n;
        }
        public void RecalculateTangents() { }
        internal override Object CloneAsset()
        {
            var m = (Mesh)MemberwiseClone();
            m.m_submeshes = m_submeshes.Select(x => (int[])x.Clone()).ToList();
            return m;
        }
        public void UploadMeshData(bool markNoLongerReadable) { }
        public void MarkDynamic() { }
    }

    public sealed class Shader : Object
    {
        static readonly Dictionary<string, Shader> s_known = new Dictionary<string, Shader>();
        public static readonly List<string> Available = new List<string> { "Standard", "Unlit/Color", "Unlit/Texture", "Sprites/Default", "UI/Default", "Hidden/Internal-Colored", "Legacy Shaders/Diffuse" };
        Shader(string n) { m_objectName = n; }
        public static Shader Find(string name)
        {
            if (name == null || !Available.Contains(name)) return null;
            if (!s_known.TryGetValue(name, out var s) || !s) s_known[name] = s = new Shader(name);
            return s;
        }
        public static int PropertyToID(string name) => name == null ? 0 : name.GetHashCode();
        public int renderQueue => 2000;
        public bool isSupported => true;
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
        public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }
        public string[] shaderKeywords { get; set; } = new string[0];
        public bool enableInstancing { get; set; }
        public bool HasProperty(string name) => m_props.ContainsKey(name) || name == "_Color" || name == "_MainTex";
        public void SetColor(string name, Color value) => m_props[name] = value;
        public Color GetColor(string name) => m_props.TryGetValue(name, out var v) && v is Color c ? c : Color.white;
        public void SetFloat(string name, float value) => m_props[name] = value;
        public float GetFloat(string name) => m_props.TryGetValue(name, out var v) && v is float f ? f : 0f;
        public void SetInt(string name, int value) => m_props[name] = value;
        public int GetInt(string name) => m_props.TryGetValue(name, out var v) && v is int i ? i : 0;
        public void SetVector(string name, Vector4 value) => m_props[name] = value;
        public Vector4 GetVector(string name) => m_props.TryGetValue(name, out var v) && v is Vector4 x ? x : Vector4.zero;
        public void SetTexture(string name, Texture value) => m_props[name] = value;
        public Texture GetTexture(string name) => m_props.TryGetValue(name, out var v) ? v as Texture : null;
        public void EnableKeyword(string k) { if (!shaderKeywords.Contains(k)) shaderKeywords = shaderKeywords.Append(k).ToArray(); }
        public void DisableKeyword(string k) => shaderKeywords = shaderKeywords.Where(x => x != k).ToArray();
        public bool IsKeywordEnabled(string k) => shaderKeywords.Contains(k);
        public void CopyPropertiesFromMaterial(Material m) { foreach (var kv in m.m_props) m_props[kv.Key] = kv.Value; }
        internal override Object CloneAsset() => new Material(this);
    }

    public sealed class MaterialPropertyBlock
    {
        readonly Dictionary<string, object> m_props = new Dictionary<string, object>();
        public bool isEmpty => m_props.Count == 0;
        public void Clear() => m_props.Clear();
        public void SetColor(string name, Color value) => m_props[name] = value;
        public Color GetColor(string name) => m_props.TryGetValue(name, out var v) && v is Color c ? c : default;
        public void SetFloat(string name, float value) => m_props[name] = value;
        public float GetFloat(string name) => m_props.TryGetValue(name, out var v) && v is float f ? f : 0f;
        public void SetVector(string name, Vector4 value) => m_props[name] = value;
        public void SetTexture(string name, Texture value) => m_props[name] = value;
    }

    public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGB565 = 7, DXT1 = 10, DXT5 = 12, BGRA32 = 14 }
    public enum FilterMode { Point = 0, Bilinear = 1, Trilinear = 2 }
    public enum TextureWrapMode { Repeat = 0, Clamp = 1, Mirror = 2, MirrorOnce = 3 }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapMode { get; set; }
        public int anisoLevel { get; set; } = 1;
    }
    public sealed class Texture2D : Texture
    {
        Color[] m_pixels;
        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            base.width = width; base.height = height; format = textureFormat; m_objectName = "";
            m_pixels = Enumerable.Repeat(new Color(1, 1, 1, 1), Math.Max(0, width * height)).ToArray();
        }
        public TextureFormat format { get; }
        public bool isReadable => true;
        public static Texture2D whiteTexture => new Texture2D(4, 4);
        public static Texture2D blackTexture { get { var t = new Texture2D(4, 4); t.SetPixels(Enumerable.Repeat(Color.black, 16).ToArray()); return t; } }
        int Index(int x, int y) => Mathf.Clamp(y, 0, height - 1) * width + Mathf.Clamp(x, 0, width - 1);
        public void SetPixel(int x, int y, Color c) { if (m_pixels.Length > 0) m_pixels[Index(x, y)] = c; }
        public Color GetPixel(int x, int y) => m_pixels.Length > 0 ? m_pixels[Index(x, y)] : default;
        public void SetPixels(Color[] colors) => m_pixels = (Color[])colors.Clone();
        public Color[] GetPixels() => (Color[])m_pixels.Clone();
        public void SetPixels32(Color32[] colors) => m_pixels = colors.Select(c => (Color)c).ToArray();
        public Color32[] GetPixels32() => m_pixels.Select(c => (Color32)c).ToArray();
        public bool Reinitialize(int w, int h) { width = w; height = h; m_pixels = new Color[w * h]; return true; }
        public void Apply() { }
        internal override Object CloneAsset() { var t = (Texture2D)MemberwiseClone(); t.m_pixels = (Color[])m_pixels.Clone(); return t; }
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable = false) { }
    }
    public class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth) { base.width = width; base.height = height; }
        public static RenderTexture active { get; set; }
        public bool Create() => true;
        public void Release() { }
    }

    public sealed class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; } = 100f;
        public Rect textureRect => rect;
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => Create(texture, rect, pivot, 100f);
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit) =>
            new Sprite { texture = texture, rect = rect, pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height), pixelsPerUnit = pixelsPerUnit, m_objectName = "" };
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
        public int lodCount => m_lods.Length;
        public Vector3 localReferencePoint { get; set; }
        public float size { get; set; } = 1f;
        public LOD[] GetLODs() => m_lods.Select(l => new LOD(l.screenRelativeTransitionHeight, l.renderers == null ? new Renderer[0] : (Renderer[])l.renderers.Clone()) { fadeTransitionWidth = l.fadeTransitionWidth }).ToArray();
        public void SetLODs(LOD[] lods) => m_lods = (lods ?? new LOD[0]).Select(l => new LOD(l.screenRelativeTransitionHeight, l.renderers == null ? new Renderer[0] : (Renderer[])l.renderers.Clone()) { fadeTransitionWidth = l.fadeTransitionWidth }).ToArray();
        public void RecalculateBounds() { }
        public void ForceLOD(int index) { }
    }

    public enum CameraClearFlags { Skybox = 1, Color = 2, SolidColor = 2, Depth = 3, Nothing = 4 }
    public sealed class Camera : Behaviour
    {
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
        public static Camera current => main;
        public static Camera[] allCameras => Object.FindObjectsByType<Camera>(FindObjectsSortMode.None).Where(c => c.enabled).ToArray();
        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        public float aspect { get; set; } = 16f / 9f;
        public int cullingMask { get; set; } = -1;
        public float depth { get; set; }
        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
        public Color backgroundColor { get; set; } = Color.black;
        public RenderTexture targetTexture { get; set; }
        public int pixelWidth => Screen.width;
        public int pixelHeight => Screen.height;
        public void Render() { }
    }

    public static class Graphics
    {
        public struct DrawCall
        {
            public Mesh mesh; public Matrix4x4 matrix; public Material material; public int layer; public Camera camera; public int submeshIndex;
            public MaterialPropertyBlock properties; public ShadowCastingMode castShadows; public bool receiveShadows;
            public override string ToString() => $"DrawMesh {(mesh ? mesh.name : "null")}[{submeshIndex}] {(material ? material.name : "null")} at {matrix.MultiplyPoint3x4(Vector3.zero)}";
        }
        internal static readonly List<DrawCall> s_calls = new List<DrawCall>();
        public static void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int layer, Camera camera, int submeshIndex, MaterialPropertyBlock properties, ShadowCastingMode castShadows, bool receiveShadows)
        {
            if (mesh == null) throw new ArgumentNullException(nameof(mesh));
            s_calls.Add(new DrawCall { mesh = mesh, matrix = matrix, material = material, layer = layer, camera = camera, submeshIndex = submeshIndex, properties = properties, castShadows = castShadows, receiveShadows = receiveShadows });
        }
        public static void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int layer) => DrawMesh(mesh, matrix, material, layer, null, 0, null, ShadowCastingMode.On, true);
        public static void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int layer, Camera camera) => DrawMesh(mesh, matrix, material, layer, camera, 0, null, ShadowCastingMode.On, true);
        public static void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int layer, Camera camera, int submeshIndex) => DrawMesh(mesh, matrix, material, layer, camera, submeshIndex, null, ShadowCastingMode.On, true);
        public static void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int layer, Camera camera, int submeshIndex, MaterialPropertyBlock properties) => DrawMesh(mesh, matrix, material, layer, camera, submeshIndex, properties, ShadowCastingMode.On, true);
        public static void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int layer, Camera camera, int submeshIndex, MaterialPropertyBlock properties, bool castShadows, bool receiveShadows) =>
            DrawMesh(mesh, matrix, material, layer, camera, submeshIndex, properties, castShadows ? ShadowCastingMode.On : ShadowCastingMode.Off, receiveShadows);
        public static void DrawMesh(Mesh mesh, Vector3 position, Quaternion rotation, Material material, int layer) => DrawMesh(mesh, Matrix4x4.TRS(position, rotation, Vector3.one), material, layer);
    }

    public enum FontStyle { Normal = 0, Bold = 1, Italic = 2, BoldAndItalic = 3 }
    public sealed class Font : Object
    {
        public Font() { m_objectName = ""; }
        public Font(string name) { m_objectName = name ?? ""; }
        public string[] fontNames { get; set; } = new string[0];
        public int fontSize { get; private set; }
        public bool dynamic => true;
        public static string[] GetOSInstalledFontNames() => new[] { "Arial", "DejaVu Sans", "Noto Sans CJK SC" };
        public static Font CreateDynamicFontFromOSFont(string fontname, int size) => CreateDynamicFontFromOSFont(new[] { fontname }, size);
        public static Font CreateDynamicFontFromOSFont(string[] fontnames, int size) =>
            new Font(fontnames != null && fontnames.Length > 0 ? fontnames[0] : "") { fontNames = fontnames ?? new string[0], fontSize = size };
    }

    public enum RenderMode { ScreenSpaceOverlay = 0, ScreenSpaceCamera = 1, WorldSpace = 2 }
    public sealed class Canvas : Behaviour
    {
        public RenderMode renderMode { get; set; } = RenderMode.ScreenSpaceOverlay;
        public Camera worldCamera { get; set; }
        public int sortingOrder { get; set; }
        public float scaleFactor { get; set; } = 1f;
        public float planeDistance { get; set; } = 100f;
        public bool overrideSorting { get; set; }
        public bool pixelPerfect { get; set; }
        public bool isRootCanvas => rootCanvas == this;
        public Canvas rootCanvas
        {
            get
            {
                Canvas top = this;
                for (var t = transform.parent; t != null; t = t.parent) { var c = t.GetComponent<Canvas>(); if (c) top = c; }
                return top;
            }
        }
        public static void ForceUpdateCanvases() { }
    }
    public sealed class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
        public bool ignoreParentGroups { get; set; }
    }
    public sealed class CanvasRenderer : Component
    {
        public Color GetColor() => Color.white;
        public void SetColor(Color c) { }
        public bool cull { get; set; }
    }
}
