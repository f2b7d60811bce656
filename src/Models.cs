/*
 * Decoration builds a static copy of a source object's visible meshes under a parent, keeping only
 * the most detailed level of detail. Custom recipe rows are stored as base64 UTF-8 text in
 * CustomRows. Save checks the text's size and validates the affected extra recipes before storing
 * and broadcasting it. Example writes a sample row file next to the flora file.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

namespace Ellavex.ValhAllFlora;

// Copies of decoration models and storage of custom recipe rows.
static class Models
{
    internal static GameObject Decoration(GameObject source, Transform parent)
    {
        GameObject result = new("Decoration");
        result.transform.SetParent(parent, false);
        HashSet<Renderer> skip = [];
        // LOD0 is kept, and renderers from the lower-detail levels are collected for skipping; a
        // renderer shared by LOD0 and LOD1 is skipped as well.
        foreach (LODGroup group in source.GetComponentsInChildren<LODGroup>(true))
            foreach (LOD lod in group.GetLODs().Skip(1))
                skip.UnionWith(lod.renderers);
        int copied = 0;
        foreach (Renderer renderer in source.GetComponentsInChildren<Renderer>(true))
        {
            if (!renderer.enabled || skip.Contains(renderer))
                continue;
            Transform part = renderer.transform;
            // Skinned meshes are copied as static meshes, and renderers with no mesh source, such
            // as particle renderers, are skipped.
            Mesh? mesh = renderer is SkinnedMeshRenderer skinned ? skinned.sharedMesh : renderer.TryGetComponent<MeshFilter>(out MeshFilter? filter) ? filter.sharedMesh : null;
            if (!mesh)
                continue;
            GameObject copy = new("Part");
            copy.transform.SetParent(result.transform, false);
            // Maps the part into the source's local space, so the copy keeps its pose relative to
            // the source wherever the source stands; lossyScale cannot carry shear from skewed
            // parents.
            Matrix4x4 relative = source.transform.worldToLocalMatrix * part.localToWorldMatrix;
            copy.transform.localPosition = relative.MultiplyPoint3x4(Vector3.zero);
            copy.transform.localRotation = Quaternion.Inverse(source.transform.rotation) * part.rotation;
            copy.transform.localScale = relative.lossyScale;
            copy.AddComponent<MeshFilter>().sharedMesh = mesh;
            copy.AddComponent<MeshRenderer>().sharedMaterials = renderer.sharedMaterials;
            copied++;
        }
        // Destroy is deferred to the end of the frame, and the exception carries the source's
        // name.
        if (copied == 0)
        {
            Object.Destroy(result);
            throw new InvalidDataException(source.name);
        }
        return result;
    }

    /// <summary>
    /// Blank lines are dropped, while a trailing '\r' on a line stays.
    /// </summary>
    internal static string[] Lines => Live.Decode(Plugin.CustomRows.Value).Split(['\n'], System.StringSplitOptions.RemoveEmptyEntries);

    internal static void Save(IEnumerable<string> lines)
    {
        if (!Shared.Admin)
            return;
        string text = string.Join("\n", lines);
        // The limit counts UTF-8 bytes: 32768.
        if (System.Text.Encoding.UTF8.GetByteCount(text) > 32 * 1024)
            throw new InvalidDataException("32 KiB");
        string data = System.Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(text));
        // Combine throws if any row is invalid. Beyond that, only extra recipes whose model starts
        // a row of the new text get ValidateExtra, so extension rows alone are not rechecked.
        foreach (Recipe changed in Live.Combine(Plugin.Extension.Value, data).Where(r => r.Extra && text.Split('\n').Any(s => s.StartsWith(r.Model + "|", System.StringComparison.Ordinal))))
            Catalogue.ValidateExtra(changed);
        Plugin.CustomRows.Value = data;
        Live.Broadcast();
    }

    internal static void Example()
    {
        if (!Shared.Admin)
            return;
        using FileStream file = new(Live.FloraPath + ".example", FileMode.CreateNew, FileAccess.Write);
        using StreamWriter writer = new(file, new System.Text.UTF8Encoding(false));
        writer.WriteLine("# Model|Placement|Material|Cost|English|French");
        writer.WriteLine("root07|Model|ElderBark|3|Twisted root|Racine torsadée");
        writer.WriteLine("Pickable_RoyalJelly|Gather|RoyalJelly|5|Jelly|Gelée");
    }
}
