/*
 * Parses space-separated key=value plant settings into a Policy, range-checking each number
 * against Bounds and comparing min/max pairs, and reads whole documents of slash-separated "id
 * options" rows into a case-insensitive map. Group and plant settings are merged by re-parsing
 * their joined raw text, with later keys winning. Edits go back through Read and Parse, so every
 * rewritten document is validated again. The class also decides a plant's access level and timer
 * visibility, computes refunds, copies and backs up older settings files, and formats growth
 * timers.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using HarmonyLib;
using static System.Math;

namespace Ellavex.ValhAllFlora;

internal sealed class Policy {
  internal enum Access { Hidden, Preview, Ready, Free }

  /// <summary>
  /// Disabled always gives Hidden and free wins over everything else. Otherwise both ingredients
  /// and region give Ready, and missing either falls back to Preview only when all is set; for
  /// example enabled, not free, ingredients, wrong region and all=true gives Preview.
  /// </summary>
  internal static Access Decide(bool enabled, bool free, bool all, bool ingredients, bool region)
    => enabled ? free ? Access.Free : ingredients && region ? Access.Ready : all ? Access.Preview : Access.Hidden : Access.Hidden;
  /// <summary>
  /// A zero stamp or a zero duration hides the timer even for a managed or wild plant.
  /// </summary>
  internal static bool VisibleTimer(bool managed, bool wild, bool enabled, double minutes, long stamp) => enabled && (managed || wild) && minutes > 0 && stamp > 0;
  /// <summary>
  /// Raw is the trimmed input text; Price and Seed stay null unless cost or seed was given, which
  /// ChangesSeeds relies on.
  /// </summary>
  internal string Raw = "", Price, Seed;
  /// <summary>
  /// Inclusive limits per numeric key; whole rejects fractions, so yield=2.5 fails while grow=2.5
  /// passes. A key missing from this table makes Parse throw unless it is cost or seed.
  /// </summary>
  internal static readonly Dictionary<string, (float min, float max, bool whole)> Bounds = new() {
    ["grow"] = (1, 604800, false), ["maxGrow"] = (1, 604800, false), ["radius"] = (0, 30, false), ["minScale"] = (.1f, 5, false),
    ["maxScale"] = (.1f, 5, false), ["yield"] = (1, 100, true), ["wildYield"] = (0, 100, true), ["wildMinutes"] = (0, 10080, true),
    ["minutes"] = (0, 10080, false), ["empty"] = (0, 1, true), ["refund"] = (0, 1, true), ["enabled"] = (0, 1, true),
    ["attach"] = (.1f, 10, false), ["vineRadius"] = (0, 30, false), ["biomes"] = (0, 65535, true), ["target"] = (0, 1, true),
    ["tilled"] = (0, 1, true), ["seedMin"] = (1, 100, true), ["seedMax"] = (1, 100, true), ["chance"] = (0, 1, false),
    ["rollMin"] = (1, 100, true), ["rollMax"] = (1, 100, true), ["unique"] = (0, 1, true), ["sun"] = (0, 1, true),
    ["space"] = (0, 1, true), ["weight"] = (.01f, 100, false), ["shield"] = (0, 1, true), ["offset"] = (-5, 5, false)
  };
  /// <summary>
  /// Shared instance with no values and an empty Raw; Merge recognises it by reference.
  /// </summary>
  internal static readonly Policy Empty = new();
  readonly Dictionary<string, float> values = new();
  internal bool Has(string key) => values.ContainsKey(key);
  internal float Get(string key, float fallback) => values.TryGetValue(key, out var value) ? value : fallback;
  internal bool Flag(string key, bool fallback) => Get(key, fallback ? 1 : 0) > 0;
  internal bool ChangesSeeds => Seed != null || values.Keys.Any(k => k is "seedMin" or "seedMax" or "rollMin" or "rollMax" or "chance" or "unique" or "weight");
  /// <summary>
  /// char.IsLetterOrDigit also accepts non-ASCII letters and digits.
  /// </summary>
  static bool ValidId(string s) => s.Length is > 0 and <= 128 && s.All(c => char.IsLetterOrDigit(c) || c is '-' or '.' or '_');
  /// <summary>
  /// Expects comma-separated item:amount pairs with at most four distinct items (case-insensitive)
  /// and amounts 1 to 100 with no sign or spaces. "Wood:5,Stone:2" gives two entries, while
  /// "Wood:5,wood:1" fails as a duplicate; on failure items may already be partly filled.
  /// </summary>
  internal static bool ParsePrice(string text, out Dictionary<string, int> items) {
    items = new(StringComparer.OrdinalIgnoreCase);
    if (string.IsNullOrEmpty(text)) return false;
    foreach (var pair in text.Split(','))
      if (pair.Split(':') is not [var i, var q] || !ValidId(i) || items.ContainsKey(i) || items.Count >= 4
        || !int.TryParse(q, NumberStyles.None, CultureInfo.InvariantCulture, out var amount) || amount is < 1 or > 100) return false;
      else items.Add(i, amount);
    return true;
  }
  internal static Policy Parse(string raw) {
    var result = new Policy { Raw = raw.Trim() };
    var keys = new HashSet<string>();
    // Splitting on spaces means no value can contain a space; an item with no '=' or several '='
    // throws, as does a repeated key.
    foreach (var item in raw.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)) {
      if (item.Split('=') is not [var key, var text] || !keys.Add(key)) throw new FormatException(item);
      // A cost or seed that fails its own check falls through to the Bounds lookup, which has no
      // such key, so it throws too.
      if (key == "cost" && ParsePrice(text, out _)) result.Price = text;
      else if (key == "seed" && ValidId(text)) result.Seed = text;
      else if (!Bounds.TryGetValue(key, out var rule) || !float.TryParse(text, NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out var number)
        || float.IsNaN(number) || number < rule.min || number > rule.max || rule.whole && number != Floor(number)) throw new FormatException(item);
      else result.values[key] = number;
    }
    // Only checked when both keys of a pair are present; a lone key is compared with nothing.
    foreach (var pair in new[] { ("grow", "maxGrow"), ("minScale", "maxScale"), ("seedMin", "seedMax"), ("rollMin", "rollMax") }) {
      if (result.Has(pair.Item1) && result.Has(pair.Item2) && result.Get(pair.Item1, 0) > result.Get(pair.Item2, 0)) throw new FormatException(pair.Item1 + " > " + pair.Item2);
    }
    return result;
  }
  /// <summary>
  /// Each row is split at its first space into id and options, so a row holding only an id throws;
  /// an empty document gives an empty map.
  /// </summary>
  internal static Dictionary<string, Policy> Read(string document) {
    var entries = new Dictionary<string, Policy>(StringComparer.OrdinalIgnoreCase);
    foreach (var row in document.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries)) {
      if (row.Trim().Split(new[] { ' ' }, 2) is not [var id, var options] || !ValidId(id) || entries.ContainsKey(id)) throw new FormatException(row);
      entries.Add(id, Parse(options));
    }
    return entries;
  }
  /// <summary>
  /// Plant entries come after group entries, so taking the last of each key keeps the plant's
  /// value: group "grow=100 yield=2" with plant "grow=50" gives "grow=50 yield=2". Re-parsing
  /// applies the pair checks to the combination, which can throw.
  /// </summary>
  internal static Policy Merge(Policy group, Policy plant) {
    if (ReferenceEquals(group, Empty) || group.Raw.Length == 0) return plant;
    var rows = (group.Raw + " " + plant.Raw).Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
    return Parse(string.Join(" ", rows.GroupBy(e => e.Split('=')[0]).Select(g => g.Last())));
  }
  /// <summary>
  /// Only when the harvested item is the paid item is the harvest subtracted: paid 5, harvested 2
  /// gives 3; paid 3, harvested 5 gives 0.
  /// </summary>
  internal static int RefundAmount(int paid, int harvested, bool sameItem) => sameItem ? Max(0, paid - harvested) : paid;
  internal static bool Excluded(string names, string id) => names.Split(',').Any(s => s.Trim().Equals(id, StringComparison.OrdinalIgnoreCase));
  /// <summary>
  /// Parsing first rejects invalid options before editing; every existing cost= entry is dropped
  /// and the new one goes in front, while a null price just removes the cost.
  /// </summary>
  internal static string ChangePrice(string options, string price) {
    var keep = Parse(options).Raw.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Where(s => !s.StartsWith("cost=", StringComparison.Ordinal));
    var old = string.Join(" ", keep);
    return Parse(price == null ? old : "cost=" + price + " " + old).Raw;
  }
  /// <summary>
  /// Whitespace-only options remove the entry; rows are rejoined with " / " so Read can split them
  /// again. A malformed document throws before the id is checked.
  /// </summary>
  internal static string Replace(string document, string id, string options) {
    var entries = Read(document);
    if (!ValidId(id)) throw new FormatException(id);
    if (string.IsNullOrWhiteSpace(options)) entries.Remove(id); else entries[id] = Parse(options);
    return string.Join(" / ", entries.Select(x => x.Key + " " + x.Value.Raw));
  }
  /// <summary>
  /// Runs only when the target config is missing, copying the older add-on's flora file and config
  /// beside it without overwriting anything. Returns whether the config now exists.
  /// </summary>
  internal static bool ImportWildGrove(string path) {
    if (File.Exists(path)) return false;
    var old = Path.Combine(Path.GetDirectoryName(path), "Ellavex.WildGrove");
    Import(old + ".flora.txt", Path.ChangeExtension(path, "flora.txt"));
    Import(old + ".cfg", path);
    return File.Exists(path);
    void Import(string from, string destination) {
      if (!File.Exists(from) || File.Exists(destination)) return;
      // Copying to a unique temporary name and then moving it means the destination only appears
      // once fully written.
      var temporary = destination + ".import-" + Guid.NewGuid().ToString("N");
      File.Copy(from, temporary);
      File.Move(temporary, destination);
    }
  }
  /// <summary>
  /// An old-format file has a "[Recipe costs]" section but no "FloraData =" line; it is copied to a
  /// .bak named with UTC ticks, and true means a backup was made.
  /// </summary>
  internal static bool BackupLegacy(string path) {
    if (!File.Exists(path)) return false;
    string text = File.ReadAllText(path);
    if (!text.Contains("[Recipe costs]") || text.Contains("FloraData =")) return false;
    File.Copy(path, path + ".pre-0.2.0-" + DateTime.UtcNow.Ticks + ".bak");
    return true;
  }
  /// <summary>
  /// A value equal to the model's old default is replaced with the current one, while any other
  /// value is kept. Unknown models map to current, so their value always passes through; Bush01
  /// with 3 gives current, with 4 gives 4.
  /// </summary>
  internal static int LegacyCost(string model, int value, int current) {
    int old = model switch {
      "Pickable_Fiddlehead" or "SwampTree1" or "YggaShoot1" or "YggaShoot2" or "YggaShoot3" or "vines" => 5,
      "FirTree_small_dead" or "Bush01" or "Bush01_heath" or "YggaShoot_small1" or "Pickable_Branch" or "Pickable_Flint" => 3,
      "AshlandsTree6_big" => 10,
      "AshlandsTree1" or "AshlandsTree3" or "AshlandsTree4" or "AshlandsTree5" or "AshlandsTree6" => 5,
      _ => current
    };
    return value == old ? current : value;
  }
  /// <summary>
  /// Finished or overdue timers show "100 %". Percent mode floors and clamps at zero, so age 30 of
  /// 120 gives "25 %"; otherwise the remaining time goes to Size.Duration with labels from the
  /// function, or h, min and s without one.
  /// </summary>
  internal static string Timer(double age, double total, bool percent, Func<string, string> label = null) => total <= age ? "100 %" : percent
    ? Max(0, Floor(100 * age / total)).ToString(CultureInfo.InvariantCulture) + " %" : Size.Duration(total - age, label == null ? "h" : label("hours"), label == null ? "min" : label("minutes"), label == null ? "s" : label("seconds"));
}
