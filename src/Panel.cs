/*
 * Draws an in-game IMGUI window for picking a plant, editing its option string and costs, and
 * changing personal, world and model settings. Tick polls each frame to open or close the window
 * on the menu key or Escape. Draw renders it through GUI.Window, whose callback Content lays out
 * the plant list on the left and the editor and settings on the right. All state lives in static
 * fields: the open flag, selected id, edit buffer, numeric drafts, scroll positions, zoom, window
 * position and the shortcut being captured. Show must run first to reload buffers and block game
 * input, and Close unblocks input and stores zoom and position in config.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using BepInEx.Configuration;
using Jotunn.Managers;
using UnityEngine;
namespace Ellavex.ValhAllFlora {
internal static class Panel {
 /// <summary>
 /// Foldout flags for the language, group and model sections; ResetEditors leaves them alone, so
 /// they stay as left between openings.
 /// </summary>
 static bool languages; static bool models; static bool groups;
 /// <summary>
 /// Text buffers bound to text fields; ResetEditors reloads all of them from config each time the
 /// window opens, except newRow, so unapplied typing elsewhere is discarded.
 /// </summary>
 static string languageName = ""; static string languageStatus = ""; static string[] files = Array.Empty<string>(); static string modelStatus = ""; static string newRow = "";
 static string excluded = ""; static string treeDefaults = ""; static string cropDefaults = "";
 /// <summary>
 /// Unsubmitted text of numeric fields keyed by config entry; an entry with no draft shows its
 /// current stored value.
 /// </summary>
 static readonly Dictionary<ConfigEntryBase,string> fields = new Dictionary<ConfigEntryBase,string>();
 static void ResetEditors() {
  languageName = Plugin.Language.Value; languageStatus = modelStatus = "";
  treeDefaults = Plugin.TreeGroup.Value; cropDefaults = Plugin.CropGroup.Value;
  excluded = Plugin.Disabled.Value;
  // If listing fails, files keeps its previous contents and the error becomes the status line.
  try { files = Languages.Names(); } catch (Exception e) { languageStatus = e.Message; }
 }
 static bool Click(string key) { return GUILayout.Button(Plugin.Text(key), GUILayout.MinHeight(26f)); }
 /// <summary>
 /// Writes straight to the entry rather than through Shared, so these are personal settings, and
 /// only when the toggle changed so an idle frame writes nothing.
 /// </summary>
 static void Local(ConfigEntry<bool> option, string token) {
  bool value = GUILayout.Toggle(option.Value, Plugin.Text(token));
  if (value != option.Value) option.Value = value;
 }
 static void PersonalOptions() {
  GUILayout.Label(Plugin.Text("ui_find"));
  Local(Plugin.ShowAll, "all"); Local(Plugin.RandomTree, "ui_random_model"); Local(Plugin.Palette, "ui_gradient"); Local(Plugin.OtherTimers, "ui_other_timers"); Local(Plugin.PersonalShoots, "ui_local_shoots"); Local(Plugin.AdvancedShoots, "ui_models_shoots"); Local(Plugin.PersonalSnap, "ui_local_snap"); Local(Plugin.DebugMode, "ui_diagnostics");
  languages = GUILayout.Toggle(languages, Plugin.Text("ui_languages"));
  if (!languages) return;
  GUILayout.Label(Plugin.Text("ui_language_help")); GUILayout.Label("BepInEx/config/ValhAllFlora/Languages");
  languageName = GUILayout.TextField(languageName, 48);
  // Exceptions from exporting or selecting a language are caught and shown with the ui_check
  // prefix.
  try {
   if (Click("ui_export")) { Languages.Export(languageName); files = Languages.Names(); languageStatus=Plugin.Text("ui_saved") + " · " + languageName + ".json"; }
   if (Click("ui_refresh")) files = Languages.Names();
   if (Click("ui_game_language")) { Languages.Select(""); languageStatus=""; }
   // The active language gets a check mark; clicking a file selects it and copies its name into
   // the export box.
   foreach (string name in files) if (GUILayout.Button((Plugin.Language.Value == name ? "✓  " : "") + name)) { Languages.Select(name); languageName = name; languageStatus = Plugin.Text("ui_saved"); }
  } catch (Exception e) { languageStatus = Plugin.Text("ui_check") + e.Message; }
  if (languageStatus.Length > 0) GUILayout.Label(languageStatus);
 }
 /// <summary>
 /// previous is GUI.enabled on entry; every section ANDs it with Shared.Admin or Shared.Editable so
 /// a disabled caller stays disabled, and the end restores it.
 /// </summary>
 static void GardenOptions(bool previous) {
  GUI.enabled = previous && Shared.Admin;
  Toggle(Plugin.Locked,"ui_lock");
  if (Mixed.IsMixed) Toggle(Plugin.Extended,"ui_mixed"); else GUILayout.Label(Plugin.Text("ui_full"));
  GUI.enabled = previous && Shared.Editable;
  Toggle(Plugin.Reap,"ui_reap"); Toggle(Plugin.Bonus,"ui_skill"); Toggle(Plugin.WildRules,"ui_wild");
  if (Plugin.WildRules.Value) {
   GUILayout.Label(Plugin.Text("ui_0_uses_the_base")); Numeric(Plugin.WildYield,"ui_wild_yield",0f,100f); Numeric(Plugin.WildMinutes,"ui_wild_minutes",0f,10080f);
  }
  groups = GUILayout.Toggle(groups, Plugin.Text("ui_groups"));
  if (groups) {
   Toggle(Plugin.ModTrees,"ui_modtrees"); Toggle(Plugin.ModCrops,"ui_modcrops");
   // The two mod toggles above stay under Editable, but the group default strings need Admin.
   GUI.enabled = previous && Shared.Admin;
   GUILayout.Label(Plugin.Text("ui_tree_group")); treeDefaults = GUILayout.TextField(treeDefaults, 512);
   GUILayout.Label(Plugin.Text("ui_crop_group")); cropDefaults = GUILayout.TextField(cropDefaults, 512);
   GUILayout.Label("grow=3000 radius=2 minScale=0.5 maxScale=2");
   // Both strings are parsed before either is stored, so if one throws neither config value
   // changes and Live.Broadcast is not called.
   if (Click("ui_apply")) { try { Policy.Parse(treeDefaults); Policy.Parse(cropDefaults); Plugin.TreeGroup.Value=treeDefaults; Plugin.CropGroup.Value=cropDefaults; Live.Broadcast(); modelStatus=Plugin.Text("ui_saved"); } catch(Exception e){ modelStatus=Plugin.Text("ui_check") + e.Message; } }
  }
  // The models foldout itself is admin-only.
  GUI.enabled = previous && Shared.Admin; models = GUILayout.Toggle(models, Plugin.Text("ui_models"));
  if (models) {
   Toggle(Plugin.Extras,"ui_extra"); GUILayout.Label(Plugin.Text("ui_exclusions")); excluded = GUILayout.TextField(excluded, 2048);
   if (Click("ui_apply")) Shared.Set(Plugin.Disabled, excluded);
   GUILayout.Label(Plugin.Text("ui_model_help")); GUILayout.Label("root07|Model|ElderBark|3|Root|Racine"); newRow = GUILayout.TextField(newRow, 512);
   try {
    if (Click("ui_add_model")) {
     // Refused with InvalidDataException when Mixed.IsMixed, extras are off, the row is blank, or
     // it holds a line break or any of # < > $; for example "a#b" is rejected and the message
     // shown below.
     if (Mixed.IsMixed || !Plugin.Extras.Value || string.IsNullOrWhiteSpace(newRow) || newRow.IndexOfAny(new[]{'\n','\r','#','<','>','$'}) >= 0) throw new InvalidDataException(Plugin.Text("ui_extra"));
     // The input is cleared only after Save returns, so a failed save keeps the typed row.
     Models.Save(Models.Lines.Concat(new[]{newRow})); newRow = ""; modelStatus = Plugin.Text("ui_saved");
    }
    // Takes one snapshot so the delete filter works on the same array being listed; deleting
    // removes every line equal to the row, so duplicates go together. Buttons show the text before
    // the first '|', e.g. "× root07".
    string[] old = Models.Lines;
    foreach (string row in old) if (GUILayout.Button("×   " + row.Split('|')[0])) Models.Save(old.Where(x => x != row));
    if (Click("ui_example")) { Models.Example(); modelStatus = Live.FloraPath + ".example"; }
   } catch (Exception e) { modelStatus = Plugin.Text("ui_check") + e.Message; }
  }
  GUI.enabled = previous;
  if (modelStatus.Length > 0) GUILayout.Label(modelStatus);
 }
 internal static bool IsOpen { get { return open; } }
 /// <summary>
 /// Closes whenever the local player or Catalogue.Tool is missing. While a shortcut is being
 /// captured it does nothing, so that key press reaches Draw instead of toggling the window.
 /// </summary>
 internal static void Tick() {
  if (!Player.m_localPlayer || !Catalogue.Tool) { Close(); return; }
  if (listening != null) return;
  if (!Input.GetKeyDown(Plugin.MenuKey.Value) && !(open && Input.GetKeyDown(KeyCode.Escape))) return;
  // When closed, the key is ignored while chat has focus; if the cultivator's piece menu is
  // showing it goes through FromCultivator so that menu can be reopened on dismiss.
  if (open) Dismiss(); else if (Chat.instance && Chat.instance.HasFocus()) return; else if (Hud.IsPieceSelectionVisible() && Player.m_localPlayer.GetBuildTool() == Catalogue.Tool) FromCultivator(Hud.instance.m_buildUi); else Show();
 }
 internal static void FromCultivator(BuildUi menu) {
  // Rechecks every condition itself, so a call at any moment opens only when the cultivator's
  // piece menu is actually visible.
  if (open || !menu || !Player.m_localPlayer || !Catalogue.Tool || Player.m_localPlayer.GetBuildTool() != Catalogue.Tool || !Hud.IsPieceSelectionVisible()) return;
  returnMenu = menu; Hud.CloseBuildUi(); Show();
 }
 /// <summary>
 /// returnMenu is read before Close clears it; the build menu is reopened only if the same tool is
 /// still equipped and the selection is not already visible.
 /// </summary>
 static void Dismiss() { BuildUi menu = returnMenu; Close(); if (menu && Player.m_localPlayer && Catalogue.Tool && Player.m_localPlayer.GetBuildTool() == Catalogue.Tool && !Hud.IsPieceSelectionVisible()) menu.OpenBuildMenu(); }
 static void Show() {
  // Discards numeric drafts and reloads the edit buffer from the stored options of the selected
  // plant; the saved position is clamped to fractions between 0 and 1.
  fields.Clear(); ResetEditors(); open = true; message = ""; if (selected != null) edit = Live.Specific(selected).Raw; zoom = Plugin.Zoom.Value; x = Mathf.Clamp01(Plugin.Left.Value); y = Mathf.Clamp01(Plugin.Top.Value); GUIManager.BlockInput(true);
 }
 /// <summary>
 /// Returns early when already closed, so repeated calls from Tick are harmless.
 /// </summary>
 internal static void Close() { if (!open) return; open = false; returnMenu = null; listening = null; GUIManager.BlockInput(false); Plugin.Zoom.Value = zoom; Plugin.Left.Value = x; Plugin.Top.Value = y; }
 internal static void Draw() {
  if (!open) return;
  // Captures a key for the shortcut being set: any key but Escape is assigned, Escape cancels
  // leaving the binding as it was, and the event is used so no widget receives it.
  if (listening != null && Event.current.type == EventType.KeyDown && Event.current.keyCode != KeyCode.None) { if (Event.current.keyCode != KeyCode.Escape) listening.Value = Event.current.keyCode; listening = null; Event.current.Use(); }
  Matrix4x4 previous = GUI.matrix;
  // Smallest of the user zoom and the factors that fit a 520×310 layout; e.g. 1024×600 at zoom 2
  // gives min(2, 1.97, 1.94) = 1.94.
  float scale = Mathf.Min(zoom, Screen.width / 520f, Screen.height / 310f); if (scale <= 0f) return;
  // Sizes are in unscaled units: at 1920×1080 and scale 2 the virtual screen is 960×540 and the
  // window 790×540.
  float screenW = Screen.width / scale, screenH = Screen.height / scale, width = Mathf.Min(screenW, 790f), height = Mathf.Min(screenH, 565f);
  // x and y are fractions of the free space, 0 at the left or top edge and 1 at the right or
  // bottom; x = 0.5 with 960 and 790 puts the left edge at 85.
  window = new Rect((screenW - width) * x, (screenH - height) * y, width, height);
  // Skin state is saved so the finally block restores it even if drawing throws.
  Font previousFont = GUI.skin.font; bool previousWrap = GUI.skin.toggle.wordWrap;
  try {
   string language = Localization.instance.GetSelectedLanguage();
   if (language == "Chinese" || language == "Chinese_Trad" || language == "Russian") {
    // The OS font is created only once, on first need, and kept in international.
    if (!international) international = Font.CreateDynamicFontFromOSFont(new[]{"Microsoft YaHei","Microsoft JhengHei","Noto Sans CJK SC","Arial","DejaVu Sans"}, 14);
    if (international) GUI.skin.font = international;
   }
   GUI.skin.toggle.wordWrap = true; windowFont = GUI.skin.font;
   GUI.matrix = Matrix4x4.Scale(new Vector3(scale, scale, 1f));
   // The id must stay constant across frames so IMGUI keeps tracking the drag; the returned rect
   // carries the dragged position.
   window = GUI.Window(5722695, window, Content, "ValhAllFlora   ·   " + Plugin.Text("ui_cultivator"));
   // Turns the dragged position back into a fraction; skipped when the window fills that axis,
   // which would divide by zero.
   if (screenW > width) x = Mathf.Clamp01(window.x / (screenW - width));
   if (screenH > height) y = Mathf.Clamp01(window.y / (screenH - height));
  } finally { GUI.matrix = previous; GUI.skin.toggle.wordWrap = previousWrap; GUI.skin.font = previousFont; }
 }
 static void Content(int number) {
  // GUI.Window calls this after Draw has returned and restored the skin, so the chosen font and
  // the word wrap are set again here and restored when the contents are done.
  Font previousFont = GUI.skin.font; bool previousWrap = GUI.skin.toggle.wordWrap; GUI.skin.font = windowFont; GUI.skin.toggle.wordWrap = true;
  try {
  float width = window.width, height = window.height;
  // The drag strip stops 42 units short of the right edge so the close button still receives
  // clicks.
  GUI.DragWindow(new Rect(0f, 0f, width - 42f, 24f));
  if (GUI.Button(new Rect(width - 38f, 1f, 32f, 22f), "×")) Dismiss();
  GUI.Label(new Rect(12f,30f,112f,25f), Plugin.Text("ui_scale") + " " + Mathf.RoundToInt(zoom * 100f) + " %");
  // The slider range 0.65 to 2 only feeds zoom; the layout uses it from the next Draw.
  zoom = GUI.HorizontalSlider(new Rect(130f,36f,width-310f,25f),zoom,0.65f,2f);
  if (GUI.Button(new Rect(width-163f, 27f,150f,25f), Plugin.Percent.Value ? Plugin.Text("ui_time_in") : Plugin.Text("ui_time_left"))) Plugin.Percent.Value = !Plugin.Percent.Value;
  GUI.Label(new Rect(12f,63f,100f,24f), Plugin.Text("ui_search"));
  search = GUI.TextField(new Rect(110f,60f,width-125f,25f), search, 100);
  string[] tabs = {Plugin.Text("tab_all"), Plugin.Text("trees"), Plugin.Text("forage"), Plugin.Text("ornaments"), Plugin.Text("grapes"), Plugin.Text("plants")};
  int nextCategory = GUI.Toolbar(new Rect(12f,92f,width-26f,26f), category, tabs);
  // Changing tab resets the list scroll so the shorter list is not scrolled past its end.
  if (category != nextCategory) { category = nextCategory; listScroll = Vector2.zero; }
  int nextRegion = GUI.Toolbar(new Rect(12f,123f,width-26f,25f), region, new[]{Plugin.Text("ui_all_biomes"), Plugin.Text("north"), Plugin.Text("ash")});
  if (nextRegion != region) { region = nextRegion; listScroll = Vector2.zero; }
  float left = width * .39f;
  GUILayout.BeginArea(new Rect(10f,155f,left-12f,height-165f));
  listScroll = GUILayout.BeginScrollView(listScroll);
  string[] terms = Keywords.Terms(search);
  // Added recipes are listed before native pieces; destroyed pieces compare false and are skipped.
  foreach (Piece piece in Catalogue.Added.Keys.Concat(Catalogue.Native.Keys)) {
   if (!piece) continue;
   // For native pieces row stays null; added extra recipes not in Plugin.Recipes are hidden.
   Recipe row; if (Catalogue.Added.TryGetValue(piece, out row) && row.Extra && Array.IndexOf(Plugin.Recipes,row)<0) continue;
   string id = Catalogue.Id(piece); if (region != 0 && Recipe.Region(id) != region) continue;
   // Tab 0 shows everything; otherwise Group must return the tab index.
   string text = Localization.instance.Localize(piece.m_name); if (category != 0 && Group(piece,row) != category) continue;
   if (!Search.Matches(piece,terms)) continue;
   // Selecting loads the stored options into edit and drops keyboard focus, so a focused text
   // field does not keep showing the previous plant's text.
   if (GUILayout.Button((selected == id ? "› " : "") + (piece.m_enabled ? "" : "× ") + text, GUILayout.MinHeight(26f))) { selected = id; edit = Live.Specific(id).Raw; editScroll = Vector2.zero; message = ""; GUI.FocusControl(null); }
  }
  GUILayout.EndScrollView(); GUILayout.EndArea();
  GUILayout.BeginArea(new Rect(left+5f,155f,width-left-15f,height-165f), GUI.skin.box); editScroll = GUILayout.BeginScrollView(editScroll);
  // The selection is resolved by id each pass; if nothing matches, a prompt replaces the editor.
  Piece current = (Catalogue.Added.Keys.Concat(Catalogue.Native.Keys)).FirstOrDefault(p => p && Catalogue.Id(p)==selected);
  if (!current) { GUILayout.Label(Plugin.Text("ui_choose_a_planting_to")); }
  else Editor(current);
  GUILayout.Space(10f); GUILayout.Label(Plugin.Text("ui_personal_display")); PersonalOptions();
  // These timer toggles are assigned directly every pass, as personal settings.
  Plugin.WildTimers.Value=GUILayout.Toggle(Plugin.WildTimers.Value, Plugin.Text("ui_wild_plant_timers"));
  Plugin.Timers.Value=GUILayout.Toggle(Plugin.Timers.Value, Plugin.Text("ui_show_timers"));
  Plugin.PlantTimer.Value=GUILayout.Toggle(Plugin.PlantTimer.Value, Plugin.Text("ui_growth_timer"));
  Plugin.HarvestTimer.Value=GUILayout.Toggle(Plugin.HarvestTimer.Value, Plugin.Text("ui_regrowth_timer"));
  Plugin.UseSeasons.Value=GUILayout.Toggle(Plugin.UseSeasons.Value, Plugin.Text("ui_use_seasons_estimates"));
  shortcuts = GUILayout.Toggle(shortcuts, Plugin.Text("ui_configure_shortcuts"));
  if (shortcuts) {
   Shortcut(Plugin.MenuKey,"ui_settings"); Shortcut(Plugin.Increase,"ui_enlarge"); Shortcut(Plugin.Decrease,"ui_shrink"); Shortcut(Plugin.Normal,"ui_100_size"); Shortcut(Plugin.Natural,"ui_natural_size"); Shortcut(Plugin.Preview,"ui_preview"); Shortcut(Plugin.Sample,"ui_copy_size");
  }
  GUILayout.Space(8f); GUILayout.Label(Plugin.Text("ui_world_settings"));
  // Snapshot used to nest the world settings' enabled state and restore it at the end.
  bool previous = GUI.enabled;
  GardenOptions(previous);
  GUI.enabled = previous && Shared.Editable;
  quantities = GUILayout.Toggle(quantities, Plugin.Text("ui_times_spacing_and_yields"));
  if (quantities) {
   Numeric(Plugin.GrowTime,"ui_growth_time",.01f,20f); Numeric(Plugin.Radius,"ui_spacing",.1f,4f); GUILayout.Label(Plugin.Text("ui_0_uses_the_base")); Numeric(Plugin.Regrow,"ui_regrowth_min",0f,10080f); Numeric(Plugin.Yield,"ui_foraging_yield",0f,50f); Numeric(Plugin.Crops,"ui_crop_yield",0f,50f); Numeric(Plugin.Seeds,"ui_crop_seeds",0f,50f); Numeric(Plugin.TreeSeeds,"ui_tree_seeds",0f,50f);
  }
  // Separate decides which follow-up toggle appears: NativeAnywhere when on, AllBiomes when off.
  Toggle(Plugin.Anywhere,"ui_plant_anywhere_including_spawn"); Toggle(Plugin.Discovery,"ui_require_personal_ingredient_discovery"); Toggle(Plugin.Explore,"ui_visit_regional_plants_home"); Toggle(Plugin.Debris,"ui_remove_wild_debris"); Toggle(Plugin.Separate,"ui_separate"); if (Plugin.Separate.Value) Toggle(Plugin.NativeAnywhere,"ui_native"); else Toggle(Plugin.AllBiomes,"ui_all_biomes"); Toggle(Plugin.EnforceWild,"ui_restrict_wild_flora_by"); Toggle(Plugin.Shield,"ui_require_shielding"); Toggle(Plugin.NoTilling,"ui_skip_tilling"); Toggle(Plugin.TilledWild,"ui_till_for_wild_harvests"); Toggle(Plugin.NoSpace,"ui_ignore_spacing"); Toggle(Plugin.NoRoof,"ui_allow_roofs"); Toggle(Plugin.Indoors,"ui_plant_on_floors"); Toggle(Plugin.Misc,"ui_ornaments_and_wall_grapes"); Toggle(Plugin.ShowDebris,"ui_branches_flint_and_stones"); Toggle(Plugin.CanRemoveFlora,"ui_dismantle_shrubs"); Toggle(Plugin.Refund,"ui_refund_on_removal"); Toggle(Plugin.Empty,"ui_wait_for_first_harvest"); Toggle(Plugin.Snap,"ui_vine_snapping"); Toggle(Plugin.Shoots,"ui_show_dormant_plants"); Toggle(Plugin.SeedOverrides,"ui_override_wild_tree_seeds"); Toggle(Plugin.TargetCrops,"ui_enemies_target_crops"); Toggle(Plugin.TargetPieces,"ui_enemies_target_flora");
  GUI.enabled = previous; GUILayout.EndScrollView(); GUILayout.EndArea();
  } finally { GUI.skin.toggle.wordWrap = previousWrap; GUI.skin.font = previousFont; }
 }
 static void Shortcut(ConfigEntry<KeyCode> key, string token) {
  GUILayout.BeginHorizontal(); GUILayout.Label(Plugin.Text(token));
  // The button reads as a prompt while this entry is capturing; clicking it again cancels, and
  // clicking another shortcut moves the capture there.
  if (GUILayout.Button(listening==key ? Plugin.Text("ui_press_key") : key.Value==KeyCode.None ? Plugin.Text("none") : key.Value.ToString(), GUILayout.Width(110f))) listening = listening==key ? null : key;
  GUILayout.EndHorizontal();
 }
 /// <summary>
 /// A comma is read as a decimal point and only AllowDecimalPoint is parsed, so a minus sign is
 /// rejected. Valid needs the range, a whole number for int entries, and for personal entries 0 or
 /// Size.Valid; e.g. "2.5" for an int entry fails, disables OK and shows the range.
 /// </summary>
 static void Numeric(ConfigEntryBase entry, string token, float min, float max, bool personal=false) {
  string text; if (!fields.TryGetValue(entry,out text)) text = Convert.ToString(entry.BoxedValue, CultureInfo.InvariantCulture);
  bool integer = entry.SettingType == typeof(int); GUILayout.BeginHorizontal(); GUILayout.Label(Plugin.Text(token));
  string typed = GUILayout.TextField(text, 12, GUILayout.Width(66f)); if (typed != text) text = fields[entry] = typed;
  float value; bool valid = float.TryParse(text.Replace(',','.'), NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out value) && value>=min && value<=max && (!integer || value==Mathf.Floor(value)) && (!personal || value==0f || Size.Valid(value));
  // Boxes the value as int or float to match the entry; personal values are written directly,
  // others through Shared.Set, and the draft is dropped so the stored value shows again.
  bool enabled=GUI.enabled; GUI.enabled=enabled && valid && (personal || Shared.Editable); if (GUILayout.Button("OK",GUILayout.Width(38f))) { object boxed=integer ? (object)(int)value : (object)value; if(personal) entry.BoxedValue=boxed; else Shared.Set(entry,boxed); fields.Remove(entry); }
  GUI.enabled=enabled; GUILayout.EndHorizontal(); if(!valid) GUILayout.Label(Plugin.Text("ui_range") + "  " + min + " – " + max);
 }
 static void Toggle(ConfigEntry<bool> option, string token) {
  // Without Shared.Editable the change is not stored, so the toggle shows the stored value again
  // on the next pass.
  bool value=GUILayout.Toggle(option.Value, Plugin.Text(token)); if (option.Value != value && Shared.Editable) Shared.Set(option, value);
 }
 /// <summary>
 /// Returns the tab index: 4 for vines, 1 for trees (direct mixed recipes, or plants whose grown
 /// prefabs include a TreeBase), 5 for other plants, 2 for Gather recipes, 3 for anything else.
 /// </summary>
 static int Group(Piece piece,Recipe row) {
  if ((row != null && row.Vine) || (row != null && row.Model == "vines") || piece.name.StartsWith("Vine")) return 4;
  if (row != null && Mixed.Direct(row)) return 1;
  Plant plant; if (piece.TryGetComponent<Plant>(out plant)) return Array.Exists(plant.m_grownPrefabs, x => x && x.GetComponent<TreeBase>()) ? 1 : 5;
  if (row != null && row.Source == "Gather") return 2; return 3;
 }
 static void SetCost(string price) {
  // The edit buffer changes only after Live.Save succeeds, so a failure leaves the old text.
  try { string next = Policy.ChangePrice(edit, price); Live.Save(selected, next); edit = next; message=Plugin.Text("ui_saved"); }
  catch(Exception e){ message=Plugin.Text("ui_check") + e.Message; }
 }
 static void Editor(Piece current) {
  GUILayout.Label(Localization.instance.Localize(current.m_name) + "   ·   " + selected);
  // Lists the piece's requirements, skipping resources without an item, e.g. "2 × Wood + 1 ×
  // Stone".
  GUILayout.Label(string.Join(" + ", current.m_resources.Where(r=>r.m_resItem).Select(r=>r.m_amount+" × "+Localization.instance.Localize(r.m_resItem.m_itemData.m_shared.m_name))));
  // The size field is personal; Numeric always accepts 0 for it.
  ConfigEntry<float> scale; if (Catalogue.Scales.TryGetValue(current, out scale)) Numeric(scale, "ui_size_0_auto", 0f, Size.Max, true);
  bool writable = Shared.Editable; GUILayout.Label(writable ? Plugin.Text("ui_species_options_clear_to") : Plugin.Text("ui_read_only"));
  bool enabled=GUI.enabled; GUI.enabled = writable;
  // The base cost field appears only for added pieces that have a cost entry.
  ConfigEntry<int> cost; if (Catalogue.Added.ContainsKey(current) && Plugin.Costs.TryGetValue(selected, out cost)) Numeric(cost, "ui_base_cost_0_hides", 0f, 100f);
  edit = GUILayout.TextField(edit, 512, GUILayout.MinHeight(28f));
  GUILayout.BeginHorizontal();
  if (GUILayout.Button(Plugin.Text("ui_apply"), GUILayout.Height(28f))) { try { Live.Save(selected,edit); message = Plugin.Text("ui_saved"); } catch (Exception e) { message = Plugin.Text("ui_check") + e.Message; } }
  // Undo reloads the stored options, throwing away unsaved text.
  if (GUILayout.Button(Plugin.Text("ui_undo"), GUILayout.Height(28f))) { edit=Live.Specific(selected).Raw; message=""; }
  GUILayout.EndHorizontal(); GUI.enabled=enabled;
  string product = Recipe.Produce(selected); if(product != null) {
   GUI.enabled=writable; GUILayout.Label(Plugin.Text("ui_replant_produce_changes_the"));
   // Produce sets the cost to one unit of the plant's product, e.g. "X:1"; native seeds passes
   // null to Policy.ChangePrice.
   GUILayout.BeginHorizontal(); if(GUILayout.Button(Plugin.Text("ui_produce") + " × 1")) SetCost(product + ":1"); if(GUILayout.Button(Plugin.Text("ui_native_seeds"))) SetCost(null); GUILayout.EndHorizontal(); GUI.enabled=enabled;
  }
  if (message.Length>0) GUILayout.Label(message);
  // Returns early while examples are hidden.
  hints = GUILayout.Toggle(hints, Plugin.Text("ui_show_option_examples")); if (!hints) return;
  GUILayout.Label(Plugin.Text("syntax"));
  GUILayout.Label("cost=Wood:2,Stone:1"); GUILayout.Label(Plugin.Text("ui_growth_in_seconds_spacing")); GUILayout.Label("grow=3000 maxGrow=3000 radius=2 minScale=0.5 maxScale=2"); GUILayout.Label(Plugin.Text("ui_yield_and_regrowth_in")); GUILayout.Label("yield=3 minutes=200 empty=1"); GUILayout.Label(Plugin.Text("ui_wild_species")); GUILayout.Label("wildYield=2 wildMinutes=120"); GUILayout.Label(Plugin.Text("ui_seeds_table_probability_and")); GUILayout.Label("seed=FirCone seedMin=1 seedMax=2 chance=0.5 rollMin=1 rollMax=3 unique=0 weight=1"); GUILayout.Label(Plugin.Text("ui_vines_attachment_and_spacing")); GUILayout.Label("attach=1.8 vineRadius=1.8"); GUILayout.Label(Plugin.Text("ui_added_recipes_availability_and")); GUILayout.Label("enabled=1 refund=0"); GUILayout.Label(Plugin.Text("ui_biomes_shielding_tilled_soil")); GUILayout.Label("biomes=0 shield=1 tilled=0 target=1 offset=0 sun=1 space=1");
 }
 static string search="", edit="", message="";
 static bool open;
 /// <summary>
 /// listening is non-null while a shortcut is being captured; Tick, Draw and Close consult it.
 /// </summary>
 static string selected; static bool hints, shortcuts, quantities; static int category, region; static float zoom, x, y; static Vector2 listScroll,editScroll; static Rect window; static ConfigEntry<KeyCode> listening;
 /// <summary>
 /// returnMenu is the build menu to reopen on dismiss; international caches the font for Chinese
 /// and Russian; windowFont is the font Draw chose, which Content sets again.
 /// </summary>
 static BuildUi returnMenu; static Font international, windowFont;
}
}
