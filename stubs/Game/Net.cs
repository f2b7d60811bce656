// Stand-in for the game's networking and world data (ZNetScene, ZNetView, ZDO, ZNet, ZPackage, ZoneSystem,
// Game, Utils): one process is both server and client, every ZDO is owned locally, prefabs are looked up by
// the stable hash of their name. Written from what the plug-in calls; not the game's code.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

/// <summary>
/// Imitates the game's hashing, ZDO store, net views, prefab registry, network time, global keys
/// and drop scaling inside one process, where a ZNetView makes its ZDO only once its object is
/// active and it is not a placement ghost.
/// </summary>
public static class StringExtensionMethods
{
    // FNV-1a over the UTF-16 code units: the same on every run and machine.
    public static int GetStableHashCode(this string text)
    {
        unchecked
        {
            // The result differs from the game's own GetStableHashCode, so hashes made here do not
            // equal the game's prefab or ZDO keys.
            uint hash = 2166136261;
            foreach (char c in text) hash = (hash ^ c) * 16777619;
            return (int)hash;
        }
    }
}

public static class ZDOVars
{
    public static readonly int s_picked = "picked".GetStableHashCode();
    public static readonly int s_pickedTime = "picked_time".GetStableHashCode();
    public static readonly int s_plantTime = "plantTime".GetStableHashCode();
    public static readonly int s_creator = "creator".GetStableHashCode();
    public static readonly int s_scale = "scale".GetStableHashCode();
}

public class ZDO
{
    static long next;
    public readonly long m_uid = ++next;
    readonly Dictionary<int, object> values = new Dictionary<int, object>();
    T Get<T>(int key, T fallback) => values.TryGetValue(key, out var value) && value is T typed ? typed : fallback;
    public void Set(int key, bool value) => values[key] = value;
    public void Set(int key, long value) => values[key] = value;
    public void Set(int key, float value) => values[key] = value;
    public void Set(int key, string value) => values[key] = value;
    public void Set(int key, Vector3 value) => values[key] = value;
    public bool GetBool(int key, bool fallback = false) => Get(key, fallback);
    public long GetLong(int key, long fallback = 0) => Get(key, fallback);
    public float GetFloat(int key, float fallback = 0) => Get(key, fallback);
    public string GetString(int key, string fallback = "") => Get(key, fallback);
}

public class ZNetView : MonoBehaviour
{
    /// <summary>Set while a placement ghost is made, so the ghost gets no ZDO, as in the game.</summary>
    public static bool m_forceDisableInit;
    public bool m_persistent;
    public bool m_syncInitialScale;
    ZDO m_zdo;
    bool disabled;

    void Awake()
    {
        if (m_forceDisableInit) { disabled = true; return; }
        Ensure();
    }

    void Ensure()
    {
        if (m_zdo != null || disabled || !this || !gameObject.activeInHierarchy) return;
        m_zdo = new ZDO();
    }

    public bool IsValid() { Ensure(); return m_zdo != null; }
    public ZDO GetZDO() { Ensure(); return m_zdo; }
    /// <summary>
    /// Ownership here is just having a ZDO, and ClaimOwnership does nothing; in the game a ZDO has
    /// one owning peer, and ClaimOwnership makes the local peer that owner.
    /// </summary>
    public bool IsOwner() => IsValid();
    public void ClaimOwnership() { }

    public void SetLocalScale(Vector3 scale)
    {
        transform.localScale = scale;
        if (IsValid()) m_zdo.Set(ZDOVars.s_scale, scale);
    }

    public void Destroy()
    {
        m_zdo = null;
        UnityEngine.Object.Destroy(gameObject);
    }
}

public class ZNetScene : MonoBehaviour
{
    public static ZNetScene instance;
    public List<GameObject> m_prefabs = new List<GameObject>();
    public List<GameObject> m_nonNetViewPrefabs = new List<GameObject>();
    readonly Dictionary<int, GameObject> m_namedPrefabs = new Dictionary<int, GameObject>();

    public void Awake()
    {
        instance = this;
        foreach (var prefab in m_prefabs) if (prefab) m_namedPrefabs[prefab.name.GetStableHashCode()] = prefab;
        foreach (var prefab in m_nonNetViewPrefabs) if (prefab) m_namedPrefabs[prefab.name.GetStableHashCode()] = prefab;
    }

    public void OnDestroy()
    {
        if (instance == this) instance = null;
    }

    public GameObject GetPrefab(string name) => GetPrefab(name.GetStableHashCode());
    public GameObject GetPrefab(int hash) => m_namedPrefabs.TryGetValue(hash, out var prefab) ? prefab : null;
}

public class ZNetPeer
{
    public long m_uid;
    public string m_playerName = "";
}

public class ZNet : MonoBehaviour
{
    public static ZNet instance;
    public readonly List<ZNetPeer> m_peers = new List<ZNetPeer>();
    /// <summary>The network time that GetTime reports; the host moves it.</summary>
    public DateTime m_time = new DateTime(2026, 1, 1);
    public bool m_dedicated;

    void Awake() => instance = this;
    /// <summary>
    /// Always true in this stub; in the game only the host reports true.
    /// </summary>
    public bool IsServer() => true;
    public bool IsDedicated() => m_dedicated;
    public DateTime GetTime() => m_time;
    public ZNetPeer GetServerPeer() => m_peers.Count > 0 ? m_peers[0] : null;
    public ZNetPeer GetPeer(long uid) => m_peers.Find(p => p.m_uid == uid);
}

public class ZPackage
{
    MemoryStream stream = new MemoryStream();
    BinaryWriter writer;
    BinaryReader reader;

    public ZPackage()
    {
        writer = new BinaryWriter(stream);
        reader = new BinaryReader(stream);
    }

    public void Write(string text) => writer.Write(text);
    public string ReadString() => reader.ReadString();
    public int Size() { writer.Flush(); return (int)stream.Length; }
    public void SetPos(int position) { writer.Flush(); stream.Position = position; }
}

public enum GlobalKeys { NoMap, NoBuildCost, NoCraftCost }

public class ZoneSystem : MonoBehaviour
{
    public static ZoneSystem instance;
    public readonly HashSet<string> m_globalKeys = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

    void Awake() => instance = this;
    public bool GetGlobalKey(string name) => m_globalKeys.Contains(name);
    public bool GetGlobalKey(GlobalKeys key) => m_globalKeys.Contains(key.ToString());
    public void SetGlobalKey(string name) => m_globalKeys.Add(name);
}

public class Game : MonoBehaviour
{
    public static Game instance;
    /// <summary>World modifier for resource drops; 1 keeps the amount.</summary>
    public float m_resourceRate = 1;

    void Awake() => instance = this;
    public int ScaleDrops(GameObject item, int amount) => Mathf.RoundToInt(amount * m_resourceRate);
}

public static class Utils
{
    /// <summary>"Birch1(Clone)" and "Birch1 (3)" both give "Birch1".</summary>
    public static string GetPrefabName(GameObject gameObject) => GetPrefabName(gameObject.name);

    public static string GetPrefabName(string name)
    {
        int cut = name.IndexOf('(');
        return (cut < 0 ? name : name.Substring(0, cut)).TrimEnd();
    }
}

namespace SoftReferenceableAssets
{
    // Stand-in for the game's soft-referenced asset loader: assets are what the host registers with
    // Jotunn's AssetManager stand-in.
    public static class Runtime
    {
        public static void MakeAllAssetsLoadable() { }
    }

    public struct SoftReference<T> where T : UnityEngine.Object
    {
        readonly string name;
        public T Asset { get; private set; }
        public SoftReference(string name) { this.name = name; Asset = null; }
        public bool IsValid => name != null && Jotunn.Managers.AssetManager.Instance.Has(name);
        public void Load() => Asset = Jotunn.Managers.AssetManager.Instance.Find(name) as T;
    }
}
