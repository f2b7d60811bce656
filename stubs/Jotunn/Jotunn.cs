// Stand-in for the Jotunn helper library: config sync (admin flag, broadcasts counted), custom RPCs
// delivered in this one process that is both server and client, soft-referenced assets the host
// registers, and icon rendering that returns a sprite made for the target.
// A small working replacement written from what the plug-in calls; not Jotunn's code.
using System;
using System.Collections;
using System.Collections.Generic;
using Jotunn.Entities;
using SoftReferenceableAssets;
using UnityEngine;

namespace Jotunn
{
    public static class Main
    {
        public const string ModGuid = "com.jotunn.jotunn";
    }
}

namespace Jotunn.Utils
{
    public enum CompatibilityLevel { NotEnforced, VersionCheckOnly, EveryoneMustHaveMod }
    public enum VersionStrictness { None, Major, Minor, Patch }

    [AttributeUsage(AttributeTargets.Class)]
    public class NetworkCompatibilityAttribute : Attribute
    {
        public NetworkCompatibilityAttribute(CompatibilityLevel enforceModOnClients, VersionStrictness enforceSameVersion) { }
    }

    /// <summary>Tag for a config entry; IsAdminOnly marks the entries only admins may change.</summary>
    public class ConfigurationManagerAttributes
    {
        public bool? IsAdminOnly;
    }
}

namespace Jotunn.Configs
{
    // The plug-in imports this namespace but uses none of its configs; the type only makes it exist.
    public class PieceConfig { }
}

namespace Jotunn.Entities
{
    public class CustomRPC
    {
        public delegate IEnumerator CoroutineHandler(long sender, ZPackage package);
        readonly CoroutineHandler server, client;

        internal CustomRPC(string name, CoroutineHandler server, CoroutineHandler client)
        {
            this.server = server;
            this.client = client;
        }

        /// <summary>This process is the server: a package for the server peer runs the server handler
        /// (sent by the local peer, with the server's admin rights), one for another peer its client handler.</summary>
        public void SendPackage(long target, ZPackage package)
        {
            var serverPeer = ZNet.instance.GetServerPeer();
            var handler = serverPeer != null && target == serverPeer.m_uid ? server : client;
            if (handler == null) return;
            package.SetPos(0);
            var sync = Jotunn.Managers.SynchronizationManager.Instance;
            var serving = sync.Serving;
            sync.Serving = handler == server;
            try { Run(handler(serverPeer?.m_uid ?? 0, package)); }
            finally { sync.Serving = serving; }
        }

        static void Run(IEnumerator routine)
        {
            while (routine.MoveNext())
                if (routine.Current is IEnumerator inner) Run(inner);
        }
    }
}

namespace Jotunn.Managers
{
    public class SynchronizationManager
    {
        public static SynchronizationManager Instance { get; } = new SynchronizationManager();
        public static event EventHandler OnConfigurationSynchronized;
        bool admin;
        /// <summary>True while this process runs a server handler: the server has admin rights over its own config.</summary>
        internal bool Serving;
        /// <summary>Set by the host: whether the local player is an admin of the server; always true while serving.</summary>
        public bool PlayerIsAdmin { get => admin || Serving; set => admin = value; }
        /// <summary>How many times the changed admin config was sent to the clients.</summary>
        public int Broadcasts { get; private set; }

        void SynchronizeChangedConfig() => Broadcasts++;

        /// <summary>What a client sees after the server's values arrive.</summary>
        public static void Synchronized() => OnConfigurationSynchronized?.Invoke(Instance, EventArgs.Empty);
    }

    public class NetworkManager
    {
        public static NetworkManager Instance { get; } = new NetworkManager();
        readonly Dictionary<string, CustomRPC> rpcs = new Dictionary<string, CustomRPC>();

        public CustomRPC AddRPC(string name, CustomRPC.CoroutineHandler serverReceive, CustomRPC.CoroutineHandler clientReceive) =>
            rpcs[name] = new CustomRPC(name, serverReceive, clientReceive);
    }

    public class GUIManager
    {
        public static void BlockInput(bool state) { }
    }

    public class AssetManager
    {
        public static AssetManager Instance { get; } = new AssetManager();
        readonly Dictionary<string, UnityEngine.Object> assets = new Dictionary<string, UnityEngine.Object>();
        public bool IsReady() => true;
        /// <summary>The host registers the assets that soft references may load.</summary>
        public void AddAsset(UnityEngine.Object asset) => assets[asset.name] = asset;
        internal bool Has(string name) => assets.ContainsKey(name);
        internal UnityEngine.Object Find(string name) => assets.TryGetValue(name, out var asset) ? asset : null;
        public SoftReference<T> GetSoftReference<T>(string name) where T : UnityEngine.Object => new SoftReference<T>(Has(name) ? name : null);
    }

    public class RenderManager
    {
        public static RenderManager Instance { get; } = new RenderManager();
        public static readonly Quaternion IsometricRotation = Quaternion.Euler(23, 51, 25.8f);
        /// <summary>How many images were rendered.</summary>
        public int Rendered { get; private set; }

        public class RenderRequest
        {
            public GameObject Target { get; }
            public int Width { get; set; } = 128;
            public int Height { get; set; } = 128;
            public Quaternion Rotation { get; set; } = Quaternion.identity;
            public RenderRequest(GameObject target) => Target = target;
        }

        /// <summary>A sprite of the requested size named after the target; null for a target without renderers.</summary>
        public Sprite Render(RenderRequest request)
        {
            if (!request.Target || request.Target.GetComponentsInChildren<Renderer>(true).Length == 0) return null;
            Rendered++;
            var sprite = Sprite.Create(new Texture2D(request.Width, request.Height), new Rect(0, 0, request.Width, request.Height), new Vector2(.5f, .5f));
            sprite.name = request.Target.name;
            return sprite;
        }
    }
}
