// Starts the plug-in once per test run as the example does, over a config folder holding an older
// WildGrove config and flora file, so the start imports and migrates them; and places, aims and undoes
// settings as a player or admin would.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BepInEx.Configuration;
using Example;
using StandIn;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    static class World
    {
        public static readonly string Folder = Path.Combine(Path.GetTempPath(), "ValhAllFlora-tests-" + Guid.NewGuid().ToString("N"), "config");
        public static readonly GameObject Ground;

        static World()
        {
            Directory.CreateDirectory(Folder);
            AppDomain.CurrentDomain.ProcessExit += (_, _) => Directory.Delete(Path.GetDirectoryName(Folder), true);
            File.WriteAllText(Path.Combine(Folder, "Ellavex.WildGrove.cfg"),
                "[Garden]\nCanRemoveFlora = false\n\n[Recipe costs]\nBush01 = 3\nBirch1 = 7\nBeech1 = 5\n");
            File.WriteAllText(Path.Combine(Folder, "Ellavex.WildGrove.flora.txt"), "Beech1|Model|Wood|3|Beech log|Bûche de hêtre\n");
            Host.ThrowExceptions = true;
            Scene.Load(Folder, seasons: true, hammer: true);
            Scene.Start();
            Ground = new GameObject("Ground") { layer = LayerMask.NameToLayer("terrain") };
            Ground.AddComponent<BoxCollider>();
            Host.Frame();
        }

        public static Player Player => Scene.Player;
        public static PieceTable Tool => Scene.Cultivator.m_itemData.m_shared.m_buildPieces;
        public static Piece Piece(string name) => Tool.m_pieces.Concat(Scene.Hammer.m_itemData.m_shared.m_buildPieces.m_pieces).First(p => p.name == name).GetComponent<Piece>();

        /// <summary>Sets an entry for one test; disposing puts the old value back and lets the plug-in refresh.</summary>
        public static IDisposable Set<T>(ConfigEntry<T> entry, T value)
        {
            var old = entry.Value;
            entry.Value = value;
            Host.Frame();
            return new Undo(() => { entry.Value = old; Host.Frame(); });
        }

        static HashSet<ItemDrop> lying = new HashSet<ItemDrop>();

        /// <summary>Stands the player and the camera 3 m before the point, within reach of it.</summary>
        static void Stand(Vector3 at)
        {
            Player.transform.position = at + new Vector3(0, 0, -3);
            GameCamera.instance.transform.position = at + new Vector3(0, 1.6f, -3);
        }

        /// <summary>Selects the piece, aims at the ground at the point (or at a surface facing that way) and clicks, as a player places it.</summary>
        public static GameObject Place(string piece, Vector3 at, Collider surface = null, Vector3? facing = null)
        {
            Stand(at);
            Ground.transform.position = at;
            Host.Aim(surface ?? Ground.GetComponent<Collider>(), facing ?? Vector3.up);
            Player.SetSelectedPiece(Piece(piece));
            Host.Frame();
            var before = Host.Roots.ToHashSet();
            Host.Press(KeyCode.Mouse0);
            Host.Frame();
            return Host.Roots.FirstOrDefault(o => !before.Contains(o) && o.name == piece + "(Clone)");
        }

        /// <summary>Aims at the object and presses the remove key; true when it is gone.</summary>
        public static bool Remove(GameObject target)
        {
            Stand(target.transform.position);
            lying = Drops().ToHashSet();
            Host.Aim(target.GetComponent<Collider>() ?? target.GetComponentInChildren<Collider>());
            Host.Press(KeyCode.Mouse1);
            Host.Frame();
            return !target;
        }

        static ItemDrop[] Drops() => UnityEngine.Object.FindObjectsByType<ItemDrop>(FindObjectsSortMode.None);

        /// <summary>The item stacks the last removal dropped, by item name.</summary>
        public static int Dropped(string item) => Drops().Where(d => !lying.Contains(d) && Utils.GetPrefabName(d.gameObject) == item).Sum(d => d.m_itemData.m_stack);

        sealed class Undo : IDisposable
        {
            readonly Action undo;
            public Undo(Action undo) => this.undo = undo;
            public void Dispose() => undo();
        }
    }
}
