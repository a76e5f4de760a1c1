// Stand-in for the game's menu (not the game, no art): the menu manager and its page prefabs built in code, the
// Main, Lobby, Graphics and two-option popup pages, the menu controls the plug-in clones or fills, the save holder,
// and SemiFunc's session role, menu actions and UI pointer helpers.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// A menu built entirely in code: on Awake, MenuManager sets its static instance, creates a
/// 1280×720 canvas anchored bottom-left, builds the inactive page prefabs and opens Main. PageOpen
/// reuses a page that is still open or clones its prefab onto the canvas, then hides the previous
/// page. PagePopUpTwoOptions clones a new popup on each call over the current page and fills only
/// its texts; the popup's Press runs the chosen event, then destroys the popup. The solo, host and
/// matchmaking actions store the save name in StatsManager, and host and matchmaking then open
/// Lobby. UIMouseHover tests the canvas-space pointer against the element's rect and, when a scroll
/// box is given, against the scroll box's rect as well.
/// </summary>
public enum MenuPageIndex { Main, Lobby, Graphics, PopUpTwoOptions }

public class MenuPages
{
    public MenuPageIndex menuPageIndex;
    public GameObject menuPage;
}

public class MenuManager : MonoBehaviour
{
    public static MenuManager instance;
    public List<MenuPages> menuPages;
    private MenuPage currentMenuPage;
    private Vector2 mouseHoldPosition;
    private readonly Dictionary<MenuPageIndex, MenuPage> openPages = [];
    internal RectTransform canvas;

    private void Awake()
    {
        instance = this;
        canvas = MenuPrefabs.BottomLeft(MenuPrefabs.Ui("Menu Canvas", transform, 0, 0, 1280, 720));
        menuPages = MenuPrefabs.Build();
        PageOpen(MenuPageIndex.Main);
    }

    /// <summary>Shows the page of that index if it is open, else clones its prefab onto the canvas, and hides the
    /// previous page.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public MenuPage PageOpen(MenuPageIndex menuPageIndex)
    {
        if (!openPages.TryGetValue(menuPageIndex, out var page) || !page)
            page = openPages[menuPageIndex] = Clone(menuPageIndex);
        if (currentMenuPage && currentMenuPage != page) currentMenuPage.gameObject.SetActive(false);
        page.gameObject.SetActive(true);
        return currentMenuPage = page;
    }

    /// <summary>Opens the popup page over the current one.</summary>
    public void PagePopUpTwoOptions(MenuButtonPopUp popUp, string headerText, TMP_FontAsset headerFont,
        Color headerColor, string bodyText, TMP_FontAsset bodyFont, string option1Text, TMP_FontAsset option1Font,
        string option2Text, TMP_FontAsset option2Font, bool richText)
    {
        var page = (MenuPageTwoOptions)Clone(MenuPageIndex.PopUpTwoOptions);
        page.popUp = popUp;
        page.menuHeader.text = headerText;
        page.menuHeader.color = headerColor;
        page.bodyTextMesh.text = bodyText;
        page.option1TextMesh.text = option1Text;
        page.option2TextMesh.text = option2Text;
        page.gameObject.SetActive(true);
    }

    private MenuPage Clone(MenuPageIndex index) =>
        Instantiate(menuPages.Find(page => page.menuPageIndex == index).menuPage, canvas, false).GetComponent<MenuPage>();
}

public class MenuPage : MonoBehaviour
{
    public TextMeshProUGUI menuHeader;
    internal MenuSelectionBox selectionBox;
}

public class MenuPageMain : MenuPage
{
    public GameObject discordButton;
}

public class MenuPageLobby : MenuPage
{
    public TextMeshProUGUI chatPromptText;
    public GameObject startButton;
}

public class MenuPageTwoOptions : MenuPage
{
    public static MenuPageTwoOptions instance;
    public TextMeshProUGUI bodyTextMesh, option1TextMesh, option2TextMesh;
    internal MenuButtonPopUp popUp;

    private void Awake() => instance = this;

    private void OnDestroy()
    {
        if (instance == this) instance = null;
    }

    /// <summary>Invokes the popup's event for option 1 or 2, then closes the popup.</summary>
    public void Press(bool option1)
    {
        (option1 ? popUp.option1Event : popUp.option2Event).Invoke();
        Destroy(gameObject);
    }
}

public class MenuButtonPopUp : MonoBehaviour
{
    public UnityEvent option1Event, option2Event;
}

public class MenuTwoOptions : MonoBehaviour
{
    public string settingName;
    public bool customEvents, customFetch, settingSet, startSettingFetch;
    public UnityEvent fetchSetting, onOption1, onOption2;
    public TextMeshProUGUI option1TextMesh, option2TextMesh;
    public RectTransform optionsBox;
    public Vector3 targetPosition;

    private void Start()
    {
        if (customFetch) fetchSetting.Invoke();
    }

    /// <summary>Pressing On (option 1) or Off (option 2).</summary>
    public void Press(bool option1) => (option1 ? onOption1 : onOption2).Invoke();
}

public class MenuButton : MonoBehaviour
{
    public string buttonTextString;
    public RectTransform rectTransformSelection;
    public bool resizeButton, customHoverArea, customColors;
    public Color colorNormal, colorHover, colorClick;

    private void Awake()
    {
        if (!string.IsNullOrEmpty(buttonTextString))
            GetComponentInChildren<TextMeshProUGUI>(true).text = buttonTextString;
    }
}

public class MenuScrollBox : MonoBehaviour
{
    public RectTransform scroller, scrollBarBackground, scrollHandle;
    public MenuSelectionBox menuSelectionBox;
    public GameObject menuElementHover, scrollBar;
    public bool fullPageScroll;
    public float heightPadding;

    private void Start() => GetComponentInParent<MenuPage>().selectionBox = menuSelectionBox;
}

public class MenuSelectionBox : MonoBehaviour;

public class MenuSelectableElement : MonoBehaviour;

public class MenuSelectionBoxColor : MonoBehaviour
{
    public Color colorIdle, colorMoving;
}

public class StatsManager : MonoBehaviour
{
    public static StatsManager instance;
    internal string saveFileCurrent;

    private void Awake() => instance = this;
}

public static class SemiFunc
{
    /// <summary>The network session's role for this player.</summary>
    public static bool masterClient = true;

    public static bool IsMasterClient() => masterClient;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static void MenuActionSingleplayerGame(string saveFileName, List<string> saveFileBackups)
    {
        StatsManager.instance.saveFileCurrent = saveFileName;
        Debug.Log($"Solo game started with save {saveFileName}");
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static void MenuActionHostGame(string saveFileName) => OpenLobby(saveFileName);

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static void MenuActionRandomMatchmaking(string saveFileName) => OpenLobby(saveFileName);

    private static void OpenLobby(string saveFileName)
    {
        StatsManager.instance.saveFileCurrent = saveFileName;
        MenuManager.instance.PageOpen(MenuPageIndex.Lobby);
    }

    /// <summary>Whether the pointer is inside the element, and inside the scroll box's own rect when one is given.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static bool UIMouseHover(RectTransform rectTransform, MenuScrollBox scrollBox)
    {
        var pointer = UIMousePosToUIPos();
        return Contains(rectTransform, pointer) && (!scrollBox || Contains((RectTransform)scrollBox.transform, pointer));
    }

    private static bool Contains(RectTransform rectTransform, Vector2 point) =>
        new Rect(UIGetRectTransformPositionOnScreen(rectTransform, false),
            Vector2.Scale(rectTransform.rect.size, rectTransform.lossyScale)).Contains(point);

    public static Vector2 UIMousePosToUIPos() => MenuManager.instance.canvas.InverseTransformPoint(Input.mousePosition);

    /// <summary>The rect's bottom-left corner on screen, or its centre.</summary>
    public static Vector2 UIGetRectTransformPositionOnScreen(RectTransform rectTransform, bool center) =>
        rectTransform.TransformPoint(center ? rectTransform.rect.center : rectTransform.rect.min);
}

/// <summary>The page prefabs, built as inactive objects that are never in the scene themselves.</summary>
internal static class MenuPrefabs
{
    internal static List<MenuPages> Build() =>
    [
        new() { menuPageIndex = MenuPageIndex.Main, menuPage = Main() },
        new() { menuPageIndex = MenuPageIndex.Lobby, menuPage = Lobby() },
        new() { menuPageIndex = MenuPageIndex.Graphics, menuPage = Graphics() },
        new() { menuPageIndex = MenuPageIndex.PopUpTwoOptions, menuPage = PopUp() },
    ];

    internal static RectTransform Ui(string name, Transform parent, float x, float y, float width, float height)
    {
        var rect = (RectTransform)new GameObject(name, typeof(RectTransform)).transform;
        rect.SetParent(parent, false);
        rect.anchoredPosition = new Vector2(x, y);
        rect.sizeDelta = new Vector2(width, height);
        return rect;
    }

    private static TextMeshProUGUI Text(string name, Transform parent, string text, float x, float y,
        float width = 200, float height = 30)
    {
        var label = Ui(name, parent, x, y, width, height).gameObject.AddComponent<TextMeshProUGUI>();
        label.text = text;
        return label;
    }

    /// <summary>An inactive page filling the canvas, with its header and its own selection box.</summary>
    private static T Page<T>(string name, string header) where T : MenuPage
    {
        var root = new GameObject(name, typeof(RectTransform));
        root.SetActive(false);
        var rect = (RectTransform)root.transform;
        rect.anchorMin = Vector2.zero;
        rect.anchorMax = Vector2.one;
        rect.sizeDelta = Vector2.zero;
        var page = root.AddComponent<T>();
        page.menuHeader = Text("Header", rect, header, 0, 300, 600, 60);
        page.selectionBox = Ui("Selection Box", rect, 0, 0, 300, 30).gameObject.AddComponent<MenuSelectionBox>();
        return page;
    }

    private static GameObject Main()
    {
        var page = Page<MenuPageMain>("Menu Page Main", "MAIN MENU");
        page.discordButton = Ui("Discord Button", page.transform, 560, -300, 48, 48).gameObject;
        Ui("Image", Ui("Animation", page.discordButton.transform, 0, 0, 48, 48), 0, 0, 48, 48)
            .gameObject.AddComponent<Image>().sprite = new Sprite();
        return page.gameObject;
    }

    private static GameObject Lobby()
    {
        var page = Page<MenuPageLobby>("Menu Page Lobby", "LOBBY");
        Ui("Panel", page.transform, 420, -39, 340, 290).gameObject.AddComponent<Image>().color = new Color32(20, 18, 40, 180);
        page.chatPromptText = Text("Chat Prompt", page.transform, "Press T to chat", -400, -320, 300, 20);
        page.startButton = Ui("Start Button", page.transform, 452, -120, 114, 30).gameObject;
        var start = Text("Label", page.startButton.transform, "START", 0, 0, 114, 30);
        start.font = new TMP_FontAsset();
        start.fontSharedMaterial = new Material();
        start.fontSharedMaterial.SetColor("_GlowColor", new Color(0, 0, 0, 0));
        return page.gameObject;
    }

    /// <summary>A scroll box whose viewport is anchored and pivoted bottom-left, with the scroller pivoted at its top
    /// and rows anchored top-left 32 px apart.</summary>
    private static GameObject Graphics()
    {
        var page = Page<MenuPage>("Menu Page Graphics", "GRAPHICS");
        var box = Ui("Scroll Box", page.transform, 0, -20, 400, 420).gameObject.AddComponent<MenuScrollBox>();
        var viewport = BottomLeft(Ui("Mask", box.transform, 20, 20, 340, 376));
        box.scroller = Ui("Scroller", viewport, 0, 376, 340, 600);
        box.scroller.anchorMin = box.scroller.anchorMax = Vector2.zero;
        box.scroller.pivot = new Vector2(0, 1);
        var top = Ui("[ALWAYS TOP CHILD]", box.scroller, 0, 0, 340, 0);
        box.menuSelectionBox = Ui("Selection Box", top, 0, 0, 300, 30).gameObject.AddComponent<MenuSelectionBox>();
        Ui("[ALWAYS SECOND CHILD]", box.scroller, 0, 0, 340, 0);
        Row(box.scroller, "Bloom", "BLOOM", 0);
        Row(box.scroller, "Motion Blur", "MOTION BLUR", 1);
        box.menuElementHover = BottomLeft(Ui("Hover", box.transform, 17, 20, 346, 376)).gameObject;
        box.scrollBar = BottomLeft(Ui("Scroll Bar", box.transform, 370, 20, 10, 376)).gameObject;
        box.scrollBarBackground = Ui("Background", box.scrollBar.transform, 0, 0, 10, 376);
        box.scrollHandle = Ui("Handle", box.scrollBar.transform, 0, 0, 10, 60);
        return page.gameObject;
    }

    internal static RectTransform BottomLeft(RectTransform rect)
    {
        rect.anchorMin = rect.anchorMax = rect.pivot = Vector2.zero;
        return rect;
    }

    private static void Row(RectTransform scroller, string name, string label, int index)
    {
        var row = Ui(name, scroller, 3.8f, -32 - index * 32, 290, 30);
        row.anchorMin = row.anchorMax = new Vector2(0, 1);
        row.pivot = new Vector2(0, 0.5f);
        var options = row.gameObject.AddComponent<MenuTwoOptions>();
        options.settingName = name;
        Text("Label", row, label, -75, 0, 140, 30);
        options.optionsBox = Ui("Options Box", row, 70, 0, 110, 30);
        options.option1TextMesh = Text("ON", row, "ON", 45, 0, 44, 24);
        options.option2TextMesh = Text("OFF", row, "OFF", 95, 0, 44, 24);
        options.option1TextMesh.gameObject.AddComponent<MenuButton>();
        options.option2TextMesh.gameObject.AddComponent<MenuButton>();
    }

    private static GameObject PopUp()
    {
        var page = Page<MenuPageTwoOptions>("Menu Page Pop Up", "");
        page.bodyTextMesh = Text("Body", page.transform, "", 0, 20, 400, 80);
        page.option1TextMesh = Text("Option 1", page.transform, "", -80, -100);
        page.option2TextMesh = Text("Option 2", page.transform, "", 80, -100);
        return page.gameObject;
    }
}
