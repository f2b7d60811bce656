/*
 * Loads a player-chosen JSON translation table from the config folder, substitutes its entries for
 * "$wg_" tokens during localization, and exports the current labels as a starting file. Select
 * swaps in a new table only after reading succeeds, then clears search caches and asks the
 * cultivator gear to refresh.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BepInEx;
using HarmonyLib;
using Newtonsoft.Json;

namespace Ellavex.ValhAllFlora;

[HarmonyPatch(typeof(Localization), nameof(Localization.Localize), [typeof(string)])]
internal static class Languages
{
    private static Dictionary<string, string> words = [];

    internal static string Folder => Path.Combine(Paths.ConfigPath, "ValhAllFlora", "Languages");

    internal static string Word(string key) =>
        words.TryGetValue(key, out var value) ? value : null;

    private static string FileName(string name)
    {
        if (!Lexicon.ValidName(name)) throw new InvalidDataException("Language");
        return Path.Combine(Folder, name + ".json");
    }

    internal static string[] Names()
    {
        if (!Directory.Exists(Folder)) return [];
        return [.. Directory.GetFiles(Folder, "*.json").Select(Path.GetFileNameWithoutExtension)
            .Where(Lexicon.ValidName).OrderBy(n => n)];
    }

    internal static void Export(string name)
    {
        string target = FileName(name);
        // index is -1 when the selected language is not in Lexicon.Languages, and Math.Max then
        // falls back to the first label.
        int index = Array.IndexOf(Lexicon.Languages, Localization.instance.GetSelectedLanguage());
        var table = Lexicon.Labels.ToDictionary(p => p.Key, p => Word(p.Key) ?? p.Value[Math.Max(0, index)]);
        foreach (var crop in Plugin.Recipes.Where(r => r.Extra))
            table[crop.Token] = Word(crop.Token) ?? (index == 1 ? crop.French : crop.English);

        Directory.CreateDirectory(Folder);
        // CreateNew throws if the file already exists, so an export never overwrites a
        // translation.
        using var stream = new FileStream(target, FileMode.CreateNew, FileAccess.Write);
        using var writer = new StreamWriter(stream, new System.Text.UTF8Encoding(false));
        writer.Write(JsonConvert.SerializeObject(table, Newtonsoft.Json.Formatting.Indented));
    }

    internal static void Load()
    {
        try { Select(Plugin.Language.Value); }
        catch (Exception error) { Plugin.Log.LogWarning("Language: " + error.Message); }
        Localization.OnLanguageChange += Search.Clear;
    }

    internal static void Select(string name)
    {
        var next = new Dictionary<string, string>();
        if (name.Length > 0)
        {
            string path = FileName(name);
            // Files over 524288 bytes (512 KiB) are refused before reading. If reading or
            // importing throws, words keeps its previous table.
            if (new FileInfo(path).Length > 524288) throw new InvalidDataException("JSON > 512 KiB");
            next = Lexicon.Import(File.ReadAllText(path, System.Text.Encoding.UTF8));
        }
        words = next;
        Plugin.Language.Value = name;
        Search.Clear();
        CultivatorGear.RequestRefresh();
    }

    [HarmonyPrefix]
    private static bool Translate(ref string text, ref string __result)
    {
        // Only the leading token, up to the first space, newline or tab and without its "$", is
        // looked up. For example, "$wg_next 3" looks up "wg_next", and the rest of the text is
        // passed on to the game's Localize.
        if (words.Count == 0 || text == null || !text.StartsWith("$wg_", StringComparison.Ordinal)) return true;
        int split = text.IndexOfAny(new[] { ' ', '\n', '\t' });
        string replacement = Word(split < 0 ? text[1..] : text[1..split]);
        if (replacement == null) return true;
        if (split >= 0) { text = replacement + text[split..]; return true; }
        __result = replacement;
        return false;
    }
}
