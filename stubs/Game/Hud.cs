// Stand-in for the game's HUD and build menu (Hud, BuildUi, BuildUiPieceButton, IPieceList, MessageHud),
// its localization, camera and chat. The HUD builds its own plain UI objects when it wakes. Written from
// what the plug-in calls and patches; not the game's code.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class Localization
{
    static Localization s_instance;
    public static Localization instance => s_instance ??= new Localization();
    public static event Action OnLanguageChange;
    readonly Dictionary<string, string> m_translations = new Dictionary<string, string>();
    string m_language = "English";

    public string GetSelectedLanguage() => m_language;

    /// <summary>
    /// Only the name is stored and OnLanguageChange raised; the game also loads that language's
    /// texts.
    /// </summary>
    public void SetLanguage(string language)
    {
        m_language = language;
        OnLanguageChange?.Invoke();
    }

    public void AddWord(string key, string text) => m_translations[key] = text;

    /// <summary>Each "$word" with a translation is replaced by it; others stay as written.</summary>
    public string Localize(string text) => text == null ? null : Regex.Replace(text, @"\$([A-Za-z0-9_]+)",
        m => m_translations.TryGetValue(m.Groups[1].Value, out var word) ? word : m.Value);
}

public class MessageHud : MonoBehaviour
{
    public enum MessageType { TopLeft = 1, Center = 2 }
    public static MessageHud instance;
    public readonly List<string> m_messages = new List<string>();

    void Awake() => instance = this;
    /// <summary>
    /// Messages are only recorded in m_messages, where the game shows them on screen.
    /// </summary>
    public void ShowMessage(MessageType type, string text) => m_messages.Add(type + ": " + Localization.instance.Localize(text));
}

public class GameCamera : MonoBehaviour
{
    public static GameCamera instance;
    void Awake() => instance = this;
}

public class Chat : MonoBehaviour
{
    public static Chat instance;
    public bool m_focused;
    void Awake() => instance = this;
    /// <summary>
    /// Here a plain field that the host sets decides focus, where the game asks its chat input
    /// field.
    /// </summary>
    public bool HasFocus() => m_focused;
}

namespace GUIFramework
{
    public class GuiInputField : MonoBehaviour
    {
        public string text = "";
    }
}

public interface IPieceList
{
    string DisplayName { get; }
    bool ShowTags { get; }
    bool CanCustomizeTags { get; }
    int TagCount { get; }
    int TagSeparatorIndex { get; }
    int GetTagIdByIndex(int index);
    string GetTagDisplayName(int index);
    void UpdateAvailableTags(PieceTable pieceTable);
    void GetAvailablePiecesWithTag(int tagId, PieceTable pieceTable, IList<Piece> resultOut);
}

/// <summary>The build menu's own list: one tag per piece category.</summary>
public class CategoryPieceList : IPieceList
{
    public string DisplayName => "$hud_pieces";
    public bool ShowTags => true;
    public bool CanCustomizeTags => false;
    public int TagCount => (int)Piece.PieceCategory.Max;
    public int TagSeparatorIndex => -1;
    public int GetTagIdByIndex(int index) => index;
    public string GetTagDisplayName(int index) => "$piececategory_" + ((Piece.PieceCategory)index).ToString().ToLowerInvariant();
    public void UpdateAvailableTags(PieceTable pieceTable) { }

    public void GetAvailablePiecesWithTag(int tagId, PieceTable pieceTable, IList<Piece> resultOut)
    {
        foreach (var piece in pieceTable.m_availablePieces)
            if (tagId == -1 || (int)piece.m_category == tagId || piece.m_category == Piece.PieceCategory.All) resultOut.Add(piece);
    }
}

public class BuildUiPieceButton : MonoBehaviour
{
    Image m_icon;
    public Piece Piece { get; private set; }
    public string[] LocalizedSearchTerms { get; private set; } = new string[0];
    /// <summary>False when the player cannot pay for the piece; the button shows it greyed.</summary>
    public bool m_canBuild;

    public void Setup(Piece piece)
    {
        Piece = piece;
        m_icon = new GameObject("Icon", typeof(RectTransform)).AddComponent<Image>();
        m_icon.transform.SetParent(transform, false);
        m_icon.sprite = piece.m_icon;
        LocalizedSearchTerms = new[] { Localization.instance.Localize(piece.m_name).Replace(" ", "").ToLowerInvariant() };
    }

    public Sprite Icon => m_icon.sprite;

    public void UpdateRequirements()
    {
        m_canBuild = Player.m_localPlayer && Player.m_localPlayer.HaveRequirements(Piece, Player.RequirementMode.CanBuild);
        m_icon.color = m_canBuild ? Color.white : new Color(1, 0, 1, 1);
    }
}

public class BuildUi : MonoBehaviour
{
    PieceTable m_currentBuildTool;
    readonly List<IPieceList> m_pieceLists = new List<IPieceList> { new CategoryPieceList() };
    ScrollRect m_pieceScrollRect;
    RectTransform m_tabContainer;
    int m_currentPieceList;
    int m_currentTagId = -1;
    GUIFramework.GuiInputField m_searchField;
    readonly List<BuildUiPieceButton> m_pieceButtons = new List<BuildUiPieceButton>();
    /// <summary>The localized tag names shown by the last UpdateTagButtons.</summary>
    public readonly List<string> m_tags = new List<string>();

    void Awake()
    {
        var panel = Part("Panel", transform);
        m_tabContainer = Part("Tabs", panel);
        m_pieceScrollRect = Part("Grid", panel).gameObject.AddComponent<ScrollRect>();
        m_searchField = Part("Search", panel).gameObject.AddComponent<GUIFramework.GuiInputField>();
    }

    static RectTransform Part(string name, Transform parent)
    {
        var part = (RectTransform)new GameObject(name, typeof(RectTransform)).transform;
        part.SetParent(parent, false);
        part.sizeDelta = new Vector2(800, 600);
        return part;
    }

    public List<BuildUiPieceButton> Buttons => m_pieceButtons;

    public void OpenBuildMenu()
    {
        m_currentBuildTool = Player.m_localPlayer.GetBuildTool();
        gameObject.SetActive(true);
        UpdateTagButtons();
        UpdatePieceButtons();
    }

    void UpdateTagButtons()
    {
        var list = m_pieceLists[m_currentPieceList];
        list.UpdateAvailableTags(m_currentBuildTool);
        m_tags.Clear();
        if (list.ShowTags)
            for (int i = 0; i < list.TagCount; i++) m_tags.Add(Localization.instance.Localize(list.GetTagDisplayName(i)));
    }

    public void SelectTag(int tagId)
    {
        m_currentTagId = tagId;
        UpdatePieceButtons();
    }

    public void SetSearchText(string text)
    {
        m_searchField.text = text;
        UpdateSearch();
    }

    void UpdatePieceButtons()
    {
        foreach (var button in m_pieceButtons) if (button) Destroy(button.gameObject);
        m_pieceButtons.Clear();
        var pieces = new List<Piece>();
        m_pieceLists[m_currentPieceList].GetAvailablePiecesWithTag(m_currentTagId, m_currentBuildTool, pieces);
        foreach (var piece in pieces)
        {
            var button = Part(piece.name, m_pieceScrollRect.transform).gameObject.AddComponent<BuildUiPieceButton>();
            button.Setup(piece);
            button.UpdateRequirements();
            m_pieceButtons.Add(button);
        }
        UpdateSearch();
    }

    void UpdateSearch()
    {
        var text = m_searchField.text.Replace(" ", "").ToLowerInvariant();
        foreach (var button in m_pieceButtons)
            button.gameObject.SetActive(text.Length == 0 || button.LocalizedSearchTerms.Any(t => t.Contains(text)));
        ConfigureButtonNavigation();
    }

    /// <summary>
    /// Empty here; in the game it sets up the buttons' UI navigation.
    /// </summary>
    void ConfigureButtonNavigation() { }

    public void OnSelectPiece(Piece piece)
    {
        Player.m_localPlayer.SetSelectedPiece(piece);
        Hud.instance.SetupPieceInfo(piece);
    }
}

public class Hud : MonoBehaviour
{
    public static Hud instance;
    public BuildUi m_buildUi;
    public TMP_Text m_buildSelection;
    public TMP_Text m_pieceDescription;
    public GameObject[] m_requirementItems;

    void Awake()
    {
        instance = this;
        gameObject.AddComponent<Canvas>();
        m_buildSelection = Text("Selection");
        m_pieceDescription = Text("Description");
        m_requirementItems = Enumerable.Range(0, 4).Select(i => new GameObject("Requirement" + i, typeof(RectTransform))).ToArray();
        foreach (var item in m_requirementItems) item.transform.SetParent(transform, false);
        var menu = new GameObject("BuildHud", typeof(RectTransform));
        menu.transform.SetParent(transform, false);
        m_buildUi = menu.AddComponent<BuildUi>();
        menu.SetActive(false);
    }

    TMP_Text Text(string name)
    {
        var text = new GameObject(name, typeof(RectTransform)).AddComponent<TextMeshProUGUI>();
        text.transform.SetParent(transform, false);
        text.font = new TMP_FontAsset();
        return text;
    }

    /// <summary>The build menu shows while its object is active.</summary>
    public static bool IsPieceSelectionVisible() => instance && instance.m_buildUi && instance.m_buildUi.gameObject.activeSelf;
    public static void CloseBuildUi() { if (instance && instance.m_buildUi) instance.m_buildUi.gameObject.SetActive(false); }

    public void SetupPieceInfo(Piece piece)
    {
        m_buildSelection.text = piece ? Localization.instance.Localize(piece.m_name) : "";
        m_pieceDescription.text = piece ? Localization.instance.Localize(piece.m_description) : "";
        for (int i = 0; i < m_requirementItems.Length; i++) m_requirementItems[i].SetActive(piece && i < piece.m_resources.Length);
    }
}
