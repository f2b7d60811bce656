/*
 * Everything starts when ZNetScene.Awake runs. Register builds a name resolver over the scene's
 * prefabs and reads the hammer catalogue. It then takes over the cultivator's piece table and runs
 * an update pass that turns each recipe into a dormant template, registers it with the scene and
 * adds it to the table. After that, ApplyCosts sets prices, enablement and biome limits. Reload
 * reruns the same pass through a stored delegate, and RenderNext renders queued icons one per call
 * once a local player exists. The static collections link templates, recipes and original costs so
 * that Clear, on ZNetScene.OnDestroy, can undo the table changes and cost overrides.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BepInEx;
using BepInEx.Bootstrap;
using HarmonyLib;
using Jotunn.Managers;
using SoftReferenceableAssets;
using UnityEngine;
using UnityEngine.Rendering;

namespace Ellavex.ValhAllFlora
{
    /// <summary>
    /// Static registry shared by both ZNetScene patches. Nearly every collection is filled during
    /// Awake and emptied during OnDestroy. Loaded and Icons are the exceptions and outlive the
    /// scene.
    /// </summary>
    [HarmonyPatch(typeof(ZNetScene))]
    internal static class Catalogue
    {
        /// <summary>
        /// Every generated template is named with this prefix, and Ours relies on it to tell them
        /// from native pieces. Grown copies use "WG_Adult_" instead, so Ours does not match them.
        /// </summary>
        internal const string Prefix = "WG_Plant_";
        /// <summary>
        /// The cultivator's piece table, changed in place. It is null outside a loaded scene, so
        /// Item, Requirements and ValidateExtra only work between Register and Clear.
        /// </summary>
        internal static PieceTable Tool;
        /// <summary>
        /// Per-piece size entries bound in the Sizes section. Keys are both native tree saplings
        /// and added pieces.
        /// </summary>
        internal static readonly Dictionary<Piece, BepInEx.Configuration.ConfigEntry<float>> Scales = new Dictionary<Piece, BepInEx.Configuration.ConfigEntry<float>>();

        /// <summary>
        /// Maps each generated Piece to the recipe row it was built from; Roll, Id and ApplyCosts
        /// all read it. It is filled together with Templates, so every Templates value is also a
        /// key here.
        /// </summary>
        internal static readonly Dictionary<Piece, Recipe> Added = new Dictionary<Piece, Recipe>();
        /// <summary>
        /// Inactive parent for all templates and grown copies. Its children stay inactive in the
        /// hierarchy even after SetActive(true), so they never run as live objects.
        /// </summary>
        static Transform root;
        /// <summary>
        /// Exactly the objects this code added to Tool.m_pieces, so Clear removes these and nothing
        /// else.
        /// </summary>
        private static readonly HashSet<GameObject> Owned = new HashSet<GameObject>();
        /// <summary>
        /// Assets loaded through soft references, kept across scenes. An entry is reused only while
        /// its object is still alive.
        /// </summary>
        private static readonly Dictionary<string, GameObject> Loaded = new Dictionary<string, GameObject>();
        /// <summary>
        /// Rendered sprites keyed by recipe Id. They survive Clear, so a reloaded scene reuses them
        /// instead of rendering again.
        /// </summary>
        private static readonly Dictionary<string, Sprite> Icons = new Dictionary<string, Sprite>();
        private static readonly Queue<(Piece target, GameObject visual, Recipe recipe)> Pending = new Queue<(Piece, GameObject, Recipe)>();
        /// <summary>
        /// Native pieces whose m_resources currently hold a configured price rather than their
        /// original one.
        /// </summary>
        private static readonly HashSet<Piece> Overridden = new HashSet<Piece>();
        /// <summary>
        /// Case-insensitive, so "Foo" and "foo" count as the same recipe when the pass reruns.
        /// </summary>
        private static readonly Dictionary<string, Piece> Templates = new Dictionary<string, Piece>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Original resources of native plant pieces, captured once per scene before any override.
        /// </summary>
        internal static readonly Dictionary<Piece, Piece.Requirement[]> Native = new Dictionary<Piece, Piece.Requirement[]>();
        /// <summary>
        /// Native plants without keyword tags. The value is true when the plant grows into a tree.
        /// </summary>
        internal static readonly Dictionary<string, bool> Foreign = new Dictionary<string, bool>(StringComparer.OrdinalIgnoreCase);
        internal static bool OriginalRemoval;
        static bool simpleMenu;
        /// <summary>
        /// Name resolver closure set by Register, and the update pass that Reload invokes.
        /// </summary>
        static Func<string, GameObject> lookup;
        static Action extend;
        static HammerCatalogue currentHammer;

        /// <summary>
        /// Throws InvalidDataException naming the model when an extra recipe cannot be used. That
        /// happens with no scene loaded, a hammer conflict, a "WG_" model, a model already in the
        /// cultivator (compared case-insensitively), a missing prefab, a Model-source prefab
        /// without any renderer (inactive ones included), or a Gather source without a Pickable.
        /// The price is parsed last, so a bad price or unknown item also throws. Returns normally
        /// when the recipe is accepted.
        /// </summary>
        internal static void ValidateExtra(Recipe r)
        {
            if (currentHammer is null || currentHammer.Conflicts(r) || r.Model.StartsWith("WG_", StringComparison.OrdinalIgnoreCase) || Tool.m_pieces.Any(g => g && g.name.Equals(r.Model, StringComparison.OrdinalIgnoreCase))) throw new InvalidDataException(r.Model);
            var prefab = lookup(r.Model);
            if (!prefab || r.Source == "Model" && !prefab.GetComponentsInChildren<Renderer>(true).Any()) throw new InvalidDataException(r.Model);
            if (r.Source == "Gather" && !prefab.GetComponent<Pickable>()) throw new InvalidDataException(r.Model);
            Requirements(r.Price(r.Cost));
        }

        private static void RememberNative(Piece piece)
        {
            // The first capture wins. A later call after ApplyCosts has overwritten m_resources
            // therefore cannot record the override as the original.
            if (Native.ContainsKey(piece)) return;
            Native.Add(piece, piece.m_resources);
            if (Keywords.Tags(piece.name) == "" && piece.TryGetComponent(out Plant plant))
                Foreign[piece.name] = plant.m_grownPrefabs.Any(g => g && g.GetComponent<TreeBase>());
        }

        /// <summary>
        /// Example: two wood and one stone give "Wood:2,Stone:1". The key follows the resource
        /// order, so the same items listed in another order produce a different key.
        /// </summary>
        internal static string CostKey(Piece p) => string.Join(",", p.m_resources.Select(x => x.m_resItem.name + ":" + x.m_amount));

        /// <summary>
        /// Returns the Id of a random enabled, unlocked, non-extra recipe of the same family and
        /// identical cost. It returns null when random trees are off, the piece is not an added
        /// one, it is an extra or placed directly, it has no family, or only one choice exists.
        /// </summary>
        internal static string Roll(Piece selected)
        {
            if (!Plugin.RandomTree.Value || !Added.TryGetValue(selected, out var recipe) || recipe.Extra || Mixed.Direct(recipe)) return null;
            var family = Keywords.Family(recipe.Id);
            if (family is null) return null;
            var cost = CostKey(selected);
            // The p.Key check skips pieces whose objects were destroyed. The selected piece itself
            // is among the choices, so the roll may return its own Id.
            var choices = Added.Where(p => p.Key && p.Key.m_enabled && !p.Value.Extra && Keywords.Family(p.Value.Id) == family && !DiscoveryRules.Locked(Player.m_localPlayer, p.Key) && CostKey(p.Key) == cost).Select(p => p.Value.Id).ToArray();
            // Random.Range with integers excludes the upper bound. With three choices it yields
            // index 0, 1 or 2.
            return choices.Length > 1 ? choices[UnityEngine.Random.Range(0, choices.Length)] : null;
        }

        internal static void ApplyModel(Plant plant, string id)
        {
            // An empty, unknown or destroyed id, or a template without a Plant, leaves the plant
            // unchanged. Otherwise the template's grown-prefab array is shared, not copied.
            if (id != "" && Templates.TryGetValue(id, out var template) && template && template.TryGetComponent(out Plant grown))
                plant.m_grownPrefabs = grown.m_grownPrefabs;
        }

        internal static bool Enabled(string id) => Templates.TryGetValue(id, out var p) && p && p.m_enabled;

        /// <summary>
        /// Native pieces have no row, so their prefab name serves as the Id.
        /// </summary>
        internal static string Id(Piece piece) => Added.TryGetValue(piece, out var row) ? row.Id : piece.name;

        /// <summary>
        /// Does nothing while no scene has run Register, since extend is null then.
        /// </summary>
        internal static void Reload() => extend?.Invoke();

        internal static ItemDrop Item(string name)
        {
            // The resolver throws InvalidOperationException for names it cannot find. The check
            // below covers prefabs that exist but are not items.
            var item = lookup(name).GetComponent<ItemDrop>();
            if (!item) throw new InvalidDataException("Unknown item " + name);
            return item;
        }

        internal static Piece.Requirement[] Requirements(string price)
        {
            if (!Policy.ParsePrice(price, out var amounts)) throw new InvalidDataException(price);
            // One requirement per parsed entry, with no per-level amount and nothing refunded when
            // the piece is removed.
            return amounts.Select(i => new Piece.Requirement
            {
                m_amount = i.Value,
                m_resItem = Item(i.Key),
                m_amountPerLevel = 0,
                m_recover = false
            }).ToArray();
        }

        /// <summary>
        /// Ordinal, so the match is case-sensitive.
        /// </summary>
        internal static bool Ours(GameObject go) => go && go.name.StartsWith(Prefix, StringComparison.Ordinal);

        /// <summary>
        /// Runs before the scene's own teardown while the piece table is still reachable. Order
        /// matters: owned pieces leave the table before Owned is cleared, and costs are restored
        /// before Native is cleared.
        /// </summary>
        [HarmonyPrefix]
        [HarmonyPatch(nameof(ZNetScene.OnDestroy))]
        static void Clear()
        {
            if (Tool)
            {
                Tool.m_pieces.RemoveAll(Owned.Contains);
                Tool.m_canRemovePieces = OriginalRemoval;
                Tool.m_hideAdvancedMenu = simpleMenu;
            }
            // Only overridden pieces need restoring, because the others still hold their original
            // arrays.
            foreach (var item in Native) if (item.Key && Overridden.Contains(item.Key)) item.Key.m_resources = item.Value;
            Overridden.Clear();
            Native.Clear();
            Foreign.Clear();
            Search.Clear();
            Templates.Clear();
            Mixed.Clear();
            extend = null;
            lookup = null;
            currentHammer = null;
            Added.Clear();
            Vineyard.Clear();
            Owned.Clear();
            Pending.Clear();
            Scales.Clear();
            Tool = null;
            // Destroying the root also destroys every template and grown copy under it.
            if (root) UnityEngine.Object.Destroy(root.gameObject);
            Panel.Close();
        }

        /// <summary>
        /// A prefix on Awake, so templates appended to m_prefabs are picked up when Awake builds
        /// the scene's index. HarmonyAfter places it after the companion plugin's patch.
        /// </summary>
        [HarmonyPrefix]
        [HarmonyPatch(nameof(ZNetScene.Awake))]
        [HarmonyAfter(HammerCatalogue.Guid)]
        static void Register(ZNetScene __instance)
        {
            Live.Refresh();
            var scene = __instance;
            // Grouping by name keeps the first prefab of each name, so duplicate names cannot make
            // ToDictionary throw.
            var objects = scene.m_prefabs.Concat(scene.m_nonNetViewPrefabs).Where(x => x).GroupBy(x => x.name).ToDictionary(g => g.Key, g => g.First());
            var hammer = ReadHammer(objects.Keys);
            currentHammer = hammer;
            var reserved = new List<string>();
            // Resolves a name from, in order: the scene's prefab lists, the scene's GetPrefab, the
            // soft-reference cache, and finally a fresh soft-reference load. It throws
            // InvalidOperationException when every source fails.
            GameObject local(string name)
            {
                if (objects.TryGetValue(name, out var packaged)) return packaged;
                var managed = scene.GetPrefab(name);
                // Unity's boolean test fails both for a missing and for a destroyed object.
                if (managed) return managed;
                if (Loaded.TryGetValue(name, out var cached) && cached) return cached;
                var reference = AssetManager.Instance.GetSoftReference<GameObject>(name);
                if (!reference.IsValid) throw new InvalidOperationException("Missing asset " + name);
                reference.Load();
                if (!reference.Asset) throw new InvalidOperationException("Cannot load " + name);
                return Loaded[name] = reference.Asset;
            }
            lookup = local;
            // Throws through the resolver if no Cultivator prefab exists. The two flags are saved
            // first so Clear can restore them.
            Tool = lookup("Cultivator").GetComponent<ItemDrop>().m_itemData.m_shared.m_buildPieces;
            OriginalRemoval = Tool.m_canRemovePieces;
            simpleMenu = Tool.m_hideAdvancedMenu;
            Tool.m_hideAdvancedMenu = false;
            Tool.m_canRemovePieces = true;
            root = new GameObject("ValhAllFlora templates").transform;
            root.gameObject.SetActive(false);
            root.SetParent(scene.transform, false);
            // Seeded with the hash of every existing prefab name. A template whose hash matches
            // any of them, or another template's hash, is rejected.
            var hashes = new HashSet<int>(objects.Keys.Select(n => n.GetStableHashCode()));
            bool lateRegistration = false;
            // m_namedPrefabs is private, so a field accessor reaches the scene's hash-to-prefab
            // index.
            var index = AccessTools.FieldRefAccess<ZNetScene, Dictionary<int, GameObject>>("m_namedPrefabs")(scene);
            void register(GameObject obj)
            {
                // A collision throws, and the per-recipe catch then skips only that recipe.
                if (index.ContainsKey(obj.name.GetStableHashCode()) || !hashes.Add(obj.name.GetStableHashCode())) throw new InvalidOperationException("Prefab collision " + obj.name);
                scene.m_prefabs.Add(obj);
                // Before Awake, appending to m_prefabs is enough because Awake indexes it. On
                // later reloads the index is already built, so the entry must also be added there
                // directly.
                if (lateRegistration) index.Add(obj.name.GetStableHashCode(), obj);
            }
            void update()
            {
                reserved.Clear();
                // Saving is suspended while many size entries are bound. The finally block turns
                // it back on and saves once, even if the pass throws.
                Plugin.Settings.SaveOnConfigSet = false;
                try
                {
                    // Native tree saplings get size controls too. Their original costs are
                    // captured before any override.
                    foreach (var vanilla in Tool.m_pieces)
                    {
                        if (vanilla && vanilla.TryGetComponent(out Plant _)
                            && !HammerCatalogue.IsHammer(vanilla.name) && !Ours(vanilla)
                            && vanilla.TryGetComponent(out Piece vanillaPiece))
                        {
                            RememberNative(vanillaPiece);
                            // Size controls are for tree saplings only.
                            if (vanilla.GetComponent<Plant>().m_grownPrefabs
                                    .Any(g => g && g.GetComponent<TreeBase>()))
                                AddSizeControl(vanilla.GetComponent<Piece>());
                        }
                    }
                    // Extras start disabled on every pass, so one removed from the recipe list
                    // stays off. ApplyCosts recomputes the rest.
                    foreach (var current in Added) if (current.Value.Extra) current.Key.m_enabled = false;
                    foreach (var r in Plugin.Recipes)
                    {
                        // Each recipe has its own try block, so a failure only skips that recipe.
                        try
                        {
                            // Recipes whose model or source belongs to the hammer, or extras the
                            // hammer claims (on a rerun, any row it claims, whose template the
                            // first pass registered), are left to it and only counted.
                            if (HammerCatalogue.IsHammer(r.Model) || HammerCatalogue.IsHammer(r.Source)
                                || ((r.Extra || lateRegistration) && hammer.YieldToHammer(r)))
                            {
                                reserved.Add(r.Model);
                                continue;
                            }
                            // On a rerun, an existing Id with the same source and model just swaps
                            // in the new row, so cost and flags update in place. Any other change
                            // would need a new template, so it is only reported.
                            if (Templates.TryGetValue(r.Id, out var existing))
                            {
                                if (Added[existing].Source == r.Source && Added[existing].Model == r.Model) Added[existing] = r;
                                else Plugin.Log.LogWarning("Template change requires restart — " + r.Id);
                                continue;
                            }
                            if (r.Extra)
                            {
                                if (r.Model.StartsWith("WG_", StringComparison.OrdinalIgnoreCase)
                                    || r.Source.StartsWith("WG_", StringComparison.OrdinalIgnoreCase)
                                    || Tool.m_pieces.Any(g => g && g.name.Equals(r.Model, StringComparison.OrdinalIgnoreCase)))
                                    throw new InvalidDataException("Already present in cultivator");
                            }
                            var model = local(r.Model);
                            // Saplings grown by a Plant use a separate sapling prefab as their
                            // template. Everything else uses the model itself.
                            var source = r.Sapling && !Mixed.Direct(r)
                                ? local(r.Source)
                                : model;
                            // Extras must resolve to one plant-like object: no creature, item or
                            // container, and at most one network view in the hierarchy.
                            if (r.Extra && r.Source != "Model")
                            {
                                if (model.GetComponent<Character>() || model.GetComponent<ItemDrop>()
                                    || model.GetComponent<Container>() || model.GetComponentsInChildren<ZNetView>(true).Length > 1)
                                    throw new InvalidOperationException("Expected a single plant model");
                                if (r.Sapling)
                                {
                                    if (!source.GetComponent<Plant>() || !source.GetComponent<Piece>() || !model.GetComponent<ZNetView>() || (!model.GetComponent<TreeBase>() && !model.GetComponent<Pickable>()))
                                        throw new InvalidOperationException("Expected a sapling template and a networked tree or crop");
                                }
                                if (r.Source == "Gather" && !model.GetComponent<Pickable>())
                                    throw new InvalidOperationException("Expected a harvestable plant");
                            }
                            // The price is parsed before anything is instantiated, so a bad price
                            // skips the recipe without leaving a template behind. The first
                            // resource's item icon stands in until a rendered one arrives.
                            var resources = Requirements(r.Price(r.Cost));
                            var resource = resources[0].m_resItem;
                            // Model sources get a decoration built under root. Other sources are
                            // copied under the inactive root, so the copy never runs as a live
                            // object.
                            var visual = r.Source == "Model"
                                ? Models.Decoration(model, root)
                                : UnityEngine.Object.Instantiate(source, root, false);
                            // The prefix keeps the name recognisable to Ours. SetActive(true) only
                            // sets the object's own flag, because root stays inactive.
                            visual.name = Prefix + r.Id;
                            visual.SetActive(true);
                            var view = visual.GetComponent<ZNetView>() ?? visual.AddComponent<ZNetView>();
                            // Placed copies are saved with the world, and their spawn scale is
                            // sent over the network.
                            view.m_persistent = true;
                            view.m_syncInitialScale = true;
                            var piece = visual.GetComponent<Piece>() ?? visual.AddComponent<Piece>();
                            piece.m_name = "$" + r.Token;
                            // Example: a Wall-source recipe that is neither vine nor grown sapling
                            // gets "$wg_wall". A grown sapling gets "$wg_tree" whatever its
                            // source.
                            piece.m_description = "$wg_" + (r.Vine ? "vine"
                                : (r.Sapling && !Mixed.Direct(r)) ? "tree"
                                : r.Source == "Gather" ? "gather" : r.Source == "Wall" ? "wall" : "decor");
                            piece.m_category = Piece.PieceCategory.Misc;
                            piece.m_icon = resource.m_itemData.GetIcon();
                            piece.m_canBeRemoved = true;
                            piece.m_allowedInDeepSnow = true;
                            piece.m_resources = resources;
                            if (r.Sapling && !Mixed.Direct(r))
                            {
                                var plant = visual.GetComponent<Plant>();
                                plant.m_name = piece.m_name;
                                // If the model is not a plainly named scene prefab, for example
                                // one loaded through a soft reference, a private copy is
                                // registered. The grown object then exists in the scene's prefab
                                // index.
                                if (Utils.GetPrefabName(model) != model.name || !objects.ContainsKey(model.name))
                                {
                                    var growth = UnityEngine.Object.Instantiate(model, root, false);
                                    growth.name = "WG_Adult_" + r.Id;
                                    growth.SetActive(true);
                                    register(growth);
                                    plant.m_grownPrefabs = new[] { growth };
                                }
                                else
                                {
                                    plant.m_grownPrefabs = new[] { model };
                                }
                                // The bitwise or keeps the template's own biomes. Example: an
                                // "Ashlands…" model adds AshLands and heat tolerance, and a model
                                // containing "Snow" adds Mountain|DeepNorth and cold tolerance.
                                plant.m_biome |= NativeBiome(r.Model);
                                plant.m_tolerateHeat |= r.Model.StartsWith("Ashlands");
                                plant.m_tolerateCold |= r.Model.Contains("Snow");
                            }
                            else
                            {
                                // Wall pieces attach anywhere except floors. All other direct
                                // pieces go on the ground only, clip into it, and are never placed
                                // in water.
                                piece.m_groundOnly = r.Source != "Wall";
                                piece.m_clipGround = piece.m_groundOnly;
                                piece.m_notOnFloor = !piece.m_groundOnly;
                                piece.m_noInWater = true;
                                // Direct pieces borrow the beech sapling's placement effect.
                                piece.m_placeEffect = local("Beech_Sapling").GetComponent<Piece>().m_placeEffect;
                                if (r.Model == "vines") Vineyard.AddFruit(visual, local("VineGreen"));
                                PrepareDirect(visual);
                                if (r.Source == "Gather" && r.Model.StartsWith("Pickable_")) Sprout.Create(visual);
                            }
                            // Registration happens before the yield check. A yielded template
                            // still has its prefab in the scene but stays disabled and out of the
                            // table.
                            register(visual);
                            if (hammer.YieldToHammer(r))
                            {
                                piece.m_enabled = false;
                                reserved.Add(r.Model);
                                continue;
                            }
                            // These collections must stay in step. Clear, Roll, Id and ApplyCosts
                            // assume a piece in Added is also in Templates and, when shown, in
                            // Owned.
                            Tool.m_pieces.Add(visual);
                            Owned.Add(visual);
                            Added.Add(piece, r);
                            Templates.Add(r.Id, piece);
                            Mixed.Track(r, source, objects);
                            if (r.Model == "vines") Vineyard.SnapPoints(visual);
                            if (HammerCatalogue.FruitVine(r))
                                Vineyard.Enable(r, objects, local);
                            // Vines are the only added pieces without a size control.
                            if (!r.Vine) AddSizeControl(piece);
                            // Model sources render the built decoration, while other sources
                            // render the grown model rather than the sapling.
                            Icon(piece, r.Source == "Model" ? visual : model, r);
                        }
                        catch (Exception e)
                        {
                            Plugin.Log.LogWarning("Skipped " + r.Model + " — " + e.Message);
                        }
                    }
                }
                finally
                {
                    Plugin.Settings.SaveOnConfigSet = true;
                    Plugin.Settings.Save();
                }
                if (reserved.Count != 0) Plugin.Log.LogInfo("Reserved for ValhAllCraft: " + string.Join(", ", reserved));
                // Example: 40 recipes with 30 added and 4 reserved report 6 skipped.
                Plugin.Log.LogInfo($"ValhAllFlora registered {Added.Count} recipes, {reserved.Count} reserved, {Plugin.Recipes.Length - Added.Count - reserved.Count} skipped and {Scales.Count} size controls.");
            }
            // Every scene prefab name is included first. Without the companion plugin, those names
            // alone form the catalogue.
            HammerCatalogue ReadHammer(IEnumerable<string> names)
            {
                HammerCatalogue result = new HammerCatalogue();
                foreach (var name in names) result.IncludePrefab(name);
                if (!Chainloader.PluginInfos.TryGetValue(HammerCatalogue.Guid, out var plugin))
                    return result;
                try
                {
                    using var stream = plugin.Instance.GetType().Assembly.GetManifestResourceStream(HammerCatalogue.Resource);
                    // A missing, unreadable or empty catalogue falls back to Fallback and logs a
                    // warning instead of stopping registration.
                    if (stream is null)
                        throw new InvalidDataException("Missing " + HammerCatalogue.Resource);
                    using var reader = new StreamReader(stream);
                    result.Read(reader);
                    if (result.Count == 0) throw new InvalidDataException("Empty hammer catalogue");
                }
                catch(Exception e)
                {
                    result.Fallback();
                    Plugin.Log.LogWarning("ValhAllCraft compatibility fallback — " + e.Message);
                }
                return result;
            }
            // The first pass runs with lateRegistration false, so templates only enter m_prefabs
            // for Awake to index. Setting it true afterwards makes later Reload passes write into
            // the live index. Costs are applied last, once every piece exists.
            void firstPass()
            {
                lateRegistration = false;
                extend = update;
                update();
                lateRegistration = true;
                ApplyCosts();
            }
            firstPass();
        }

        /// <summary>
        /// Prefix checks run in order, so an Ashlands name never reaches the later tests. Matching
        /// is case-sensitive, and None adds nothing when or-ed into a biome mask.
        /// </summary>
        private static Heightmap.Biome NativeBiome(string name)
        {
            if (name.StartsWith("Ashlands")) return Heightmap.Biome.AshLands;
            if (name.StartsWith("Swamp")) return Heightmap.Biome.Swamp;
            if (name.StartsWith("Ygga")) return Heightmap.Biome.Mistlands;
            if (name.Contains("Snow")) return Heightmap.Biome.Mountain | Heightmap.Biome.DeepNorth;
            return Heightmap.Biome.None;
        }

        private static void PrepareDirect(GameObject go)
        {
            // Colliders on the item layer move to piece_nonsolid.
            var colliders = go.GetComponentsInChildren<Collider>(true);
            foreach (var c in colliders)
                if (c.gameObject.layer == LayerMask.NameToLayer("item"))
                    c.gameObject.layer = LayerMask.NameToLayer("piece_nonsolid");
            // Pieces without colliders, and pickables, get a small sphere 0.16 in radius, centred
            // 0.12 above the base. This gives them something to be hit by without blocking
            // movement.
            if (colliders.Length == 0 || go.GetComponent<Pickable>())
            {
                var c = go.AddComponent<SphereCollider>();
                c.radius = .16f;
                c.center = Vector3.up * .12f;
                go.layer = LayerMask.NameToLayer("piece_nonsolid");
            }
        }

        private static void Icon(Piece piece, GameObject target, Recipe row)
        {
            // A null graphics device cannot render, so headless runs keep the resource icon.
            if (SystemInfo.graphicsDeviceType == GraphicsDeviceType.Null) return;
            if (Icons.TryGetValue(row.Id, out var icon) && icon)
            {
                piece.m_icon = icon;
                return;
            }
            Pending.Enqueue((piece, target, row));
        }

        internal static void RenderNext()
        {
            // One job per call, and only once a local player exists. Jobs whose piece or object
            // was destroyed are dropped.
            if (Pending.Count == 0 || !Player.m_localPlayer) return;
            var (piece, target, row) = Pending.Dequeue();
            if (!piece || !target) return;
            try
            {
                // Renders a 96 by 96 isometric image of the target.
                var request = new RenderManager.RenderRequest(target)
                {
                    Width = 96,
                    Height = 96,
                    Rotation = RenderManager.IsometricRotation
                };
                var image = RenderManager.Instance.Render(request);
                // A null image or an exception drops the job without requeueing it, so the piece
                // keeps its previous icon.
                if (!image) return;
                Icons[row.Id] = image;
                piece.m_icon = image;
                CultivatorGear.RefreshIcon(piece);
            }
            catch (Exception e)
            {
                Plugin.Log.LogDebug(e.Message);
            }
        }

        /// <summary>
        /// Runs three passes. The first captures native plants added to the table since the last
        /// pass. The second applies configured prices to natives. The third sets each added piece's
        /// enablement, price and biome limit.
        /// </summary>
        internal static void ApplyCosts()
        {
            if (!Tool) return;
            foreach (var piece in Tool.m_pieces)
                if (piece && !Ours(piece) && !HammerCatalogue.IsHammer(piece.name) && piece.GetComponent<Plant>()
                    && piece.TryGetComponent(out Piece vanillaPiece) && !Native.ContainsKey(vanillaPiece))
                    RememberNative(vanillaPiece);
            foreach (var original in Native)
            {
                if (!original.Key) continue;
                try
                {
                    // A configured price overrides the native cost. Without one, the original is
                    // restored only if it had been overridden. Any failure restores the original.
                    var price = Live.For(original.Key.name).Price;
                    if (price is not null)
                    {
                        Overridden.Add(original.Key);
                        original.Key.m_resources = Requirements(price);
                    }
                    else if (Overridden.Remove(original.Key)) original.Key.m_resources = original.Value;
                }
                catch (Exception e)
                {
                    original.Key.m_resources = original.Value;
                    Plugin.Log.LogWarning(e.Message);
                }
            }
            foreach (var item in Added)
            {
                var row = item.Value;
                var piece = item.Key;
                // A saved cost entry wins over the recipe's default.
                var cost = Plugin.Costs.TryGetValue(row.Id, out var saved) ? saved.Value : row.Cost;
                var policy = Live.For(row.Id);
                // Example: an extra stays enabled only if it passes Available and Mixed.Allowed,
                // is not excluded, extras are switched on, and the same row is still in
                // Plugin.Recipes.
                piece.m_enabled = row.Available(cost, Plugin.Misc.Value, Plugin.ShowDebris.Value, policy.Flag("enabled", true)) && Mixed.Allowed(row) && !Policy.Excluded(Plugin.Disabled.Value, row.Id) && (!row.Extra || (Plugin.Extras.Value && Array.IndexOf(Plugin.Recipes, row) >= 0));
                if (!piece.m_enabled) continue;
                try
                {
                    // A live price overrides the one derived from cost.
                    piece.m_resources = Requirements(policy.Price ?? row.Price(cost));
                    if (row.Model == "vines") Vineyard.SnapPoints(piece.gameObject);
                    // Only pieces placed directly get a biome limit. Grown saplings are limited
                    // through their Plant biome instead.
                    if (!row.Sapling || Mixed.Direct(row))
                    {
                        // With wild limits on, known bushes and pickables are tied to one biome,
                        // for example RaspberryBush to Meadows. Direct saplings use their name's
                        // biome instead. A "biomes" setting overrides both as an integer mask.
                        var biome = Plugin.EnforceWild.Value ? row.Model switch
                        {
                            "RaspberryBush" or "Pickable_Dandelion" => Heightmap.Biome.Meadows,
                            "BlueberryBush" or "Pickable_Thistle" => Heightmap.Biome.BlackForest,
                            "CloudberryBush" => Heightmap.Biome.Plains,
                            "LingonberryBush" => Heightmap.Biome.DeepNorth,
                            "Pickable_SmokePuff" or "Pickable_Fiddlehead" => Heightmap.Biome.AshLands,
                            _ => Heightmap.Biome.None
                        } : Heightmap.Biome.None;
                        if (Mixed.Direct(row) && Plugin.EnforceWild.Value) biome = NativeBiome(row.Model);
                        piece.m_onlyInBiome = (Heightmap.Biome)policy.Get("biomes", (int)biome);
                    }
                }
                catch (Exception e)
                {
                    // Any failure disables the piece rather than leaving it with a partly applied
                    // price.
                    piece.m_enabled = false;
                    Plugin.Log.LogWarning(row.Id + " — " + e.Message);
                }
            }
        }

        internal static void AddSizeControl(Piece piece)
        {
            // Keyed by prefab name with 0 as the default. Binding the same name again replaces the
            // dictionary entry for this piece.
            Scales[piece] = Plugin.Settings.Bind("Sizes", piece.name, 0f, "Personal scale. Zero keeps the natural size.");
        }
    }
}
