/*
 * Builds on/off choice controls by cloning the game's own Bloom row from the Graphics page.
 * ShowLobby adds a right-aligned panel to a lobby page, once per page. The panel holds a title, a
 * byline and a cloned Graphics scroll box whose template rows are replaced by one row per label,
 * and each click updates a local copy and calls the caller's save callback. Show opens the game's
 * two-option popup with one or two cloned rows over its body text and hands the final values to
 * the start callback on START. The remaining types return the lobby's selection box, clip hover to
 * the visible list, and each frame relabel rows and keep the frame on the chosen option.
 */
using System;
using HarmonyLib;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ExtractionChoices;

/// <summary>
/// Keeps lobby rows in a native menu while their values are stored locally.
/// The controls clone native On/Off rows.
/// </summary>
internal static class ExtractionChoiceOverlay
{
    /// <summary>Required native-panel overlay dimensions.</summary>
    private const float PanelWidth = 328.48f, PanelHeight = 275.26f;

    /// <summary>
    /// Visible height of the choice list.
    /// </summary>
    private const float ListHeight = 188f;

    /// <summary>
    /// Native Graphics rows use this same 32 px transform pitch.
    /// </summary>
    private const float NativeRowPitch = 32f;

    /// <summary>
    /// Mounts only mod choices in a native lobby frame.
    /// </summary>
    /// <param name="lobby">Gameplay add-ons lobby.</param>
    /// <param name="labels">Exact row labels.</param>
    /// <param name="initial">Default values.</param>
    /// <param name="saveChoice">Store without sending to other players.</param>
    internal static void ShowLobby(MenuPage lobby, string[] labels,
        bool[] initial, Action<int, bool> saveChoice)
    {
        // Mismatched or empty arrays are rejected before any object exists; this throw sits
        // outside the try below, so it reaches the caller.
        if (labels.Length != initial.Length || labels.Length == 0)
            throw new ArgumentException(
                "The lobby choice rows do not match their values.");
        // The page can initialize more than once for a lobby.
        if (lobby.transform.Find("telvoza Mod Control")) return;

        // The name must match the lookup above for the duplicate check to work, and the object
        // stays inactive until every row has been built.
        var target = new GameObject("telvoza Mod Control",
            typeof(RectTransform));
        target.SetActive(false);
        target.layer = lobby.gameObject.layer;
        target.transform.SetParent(lobby.transform, false);
        try
        {
            var panel = target.GetComponent<RectTransform>();
            // Right-aligned with the native panel.
            panel.anchorMin = panel.anchorMax = new Vector2(1, 0.5f);
            panel.pivot = new Vector2(1, 0.5f);
            // With a right-middle pivot the panel's right edge sits 24 px inside the lobby's right
            // edge and its centre 39 px below the middle.
            panel.anchoredPosition = new Vector2(-24, -39f);
            panel.sizeDelta = new Vector2(PanelWidth, PanelHeight);
            var image = target.AddComponent<Image>();
            // Falls back to a translucent black when the native panel is missing.
            image.color = lobby.transform.Find("Panel")
                ?.GetComponent<Image>()?.color ??
                new Color32(0, 0, 0, 147);
            image.raycastTarget = false;
            // A missing Graphics page, Bloom row or selection box throws in here; the catch
            // destroys the whole panel, so a later open can retry.
            BuildLobbyPanel(panel, lobby, labels, initial, saveChoice);
            target.SetActive(true);
        }
        catch (Exception error)
        {
            UnityEngine.Object.Destroy(target);
            Debug.LogError(
                $"telvoza Mod Control could not open its lobby panel: {error}");
        }
    }

    /// <summary>
    /// Builds the persistent-choice panel: the native header and chat-prompt
    /// styles, then native choice rows inside a native scroll box.
    /// </summary>
    private static void BuildLobbyPanel(RectTransform panel, MenuPage lobby,
        string[] labels, bool[] initial, Action<int, bool> saveChoice)
    {
        // 164.24 is half of PanelWidth 328.48, so both texts are centred horizontally. The title's
        // centre at 326.68 with height 38 puts its bottom at 307.68, above the panel's 275.26 top.
        // The byline spans about 280 to 299, also above the panel.
        const float rowCenter = 164.24f;
        // The template is looked up first, so its absence throws before anything is added to the
        // panel.
        var nativeToggle = FindNativeToggle();
        var lobbyPage = lobby.GetComponent<MenuPageLobby>();
        MakeLobbyText(panel, lobby.menuHeader, "Mod control title", "MOD CONTROL",
            new Vector2(rowCenter, 326.68f), new Vector2(300.48f, 38f), 36f);
        MakeLobbyText(panel, lobbyPage.chatPromptText, "Mod control byline", "by telvoza",
            new Vector2(rowCenter, 289.68f), new Vector2(300.48f, 19f), 17f);

        var scrollBox = CreateLobbyScrollBox(panel, lobby);
        // Rows write to this copy and never to the caller's array, and each row's fetch reads it
        // back, so a re-fetch shows the latest click.
        var choices = (bool[])initial.Clone();
        for (var index = 0; index < labels.Length; index++)
        {
            // Each lambda needs its own copy; capturing the loop variable would give every
            // callback labels.Length and an out-of-range index.
            var rowIndex = index;
            var option = UnityEngine.Object.Instantiate(
                nativeToggle.gameObject, scrollBox.scroller, false);
            option.name = "Mod setting - " + labels[index];
            ConfigureToggle(option.GetComponent<MenuTwoOptions>(), option,
                labels[index], choices[rowIndex],
                () => { choices[rowIndex] = true;
                    saveChoice(rowIndex, true); },
                () => { choices[rowIndex] = false;
                    saveChoice(rowIndex, false); },
                () => choices[rowIndex]);
            var transform = option.GetComponent<RectTransform>();
            transform.anchoredPosition = new Vector2(3.8f,
                -32f - index * NativeRowPitch);
            transform.localScale = Vector3.one;
            option.SetActive(true);
        }
    }

    /// <summary>
    /// Clones the native Graphics scroll box, trims its template rows, and
    /// fits it to the list without enabling full-page scroll.
    /// </summary>
    private static MenuScrollBox CreateLobbyScrollBox(
        RectTransform panel, MenuPage lobby)
    {
        var scrollBox = UnityEngine.Object.Instantiate(
            FindGraphicsPage().GetComponentInChildren<MenuScrollBox>(true), panel, false);
        scrollBox.name = "telvoza Mod Control scroll box";
        var scrollRect = (RectTransform)scrollBox.transform;
        scrollRect.anchoredPosition = Vector2.zero;
        // The cloned box starts at the panel's centre with the panel's full size, before its inner
        // parts are resized below.
        scrollRect.sizeDelta = panel.sizeDelta;

        // Reverse order: reparenting a child shifts the indices after it.
        for (var i = scrollBox.scroller.childCount - 1; i >= 0; i--)
        {
            var child = scrollBox.scroller.GetChild(i);
            // The two marker children are kept and everything else goes. Destroy only takes effect
            // at the end of the frame, so each child is first deactivated and moved out of the
            // scroller, which keeps it out of the selection-box search below.
            switch (child.name)
            {
                case "[ALWAYS TOP CHILD]":
                case "[ALWAYS SECOND CHILD]":
                    continue;
                default:
                    child.gameObject.SetActive(false);
                    child.SetParent(panel, false);
                    UnityEngine.Object.Destroy(child.gameObject);
                    break;
            }
        }

        // Only the kept marker children remain under the scroller, so the selection box must be
        // among them.
        var selection = scrollBox.scroller.GetComponentInChildren<MenuSelectionBox>(true);
        if (!selection)
            throw new InvalidOperationException(
                "The native Graphics scroller has no selection box.");
        scrollBox.menuSelectionBox = selection;
        var selectionViewport = (RectTransform)scrollBox.scroller.parent;
        // Initialize records the lobby's current selection box now, so Start can put it back if
        // the clone has taken it.
        scrollBox.gameObject.AddComponent<ModLobbyScrollArea>()
            .Initialize(lobby, selection, selectionViewport);

        scrollBox.fullPageScroll = false;
        scrollBox.heightPadding = 0f;
        // The viewport is positioned at (11, 74) with a height of ListHeight 188, and the scroller
        // is set to a y of 188.
        selectionViewport.anchoredPosition = new Vector2(11f, 74f);
        selectionViewport.sizeDelta = new Vector2(
            selectionViewport.sizeDelta.x, ListHeight);
        scrollBox.scroller.anchoredPosition = new Vector2(
            scrollBox.scroller.anchoredPosition.x, ListHeight);

        var hover = (RectTransform)scrollBox.menuElementHover.transform;
        hover.anchoredPosition = new Vector2(8f, 74f);
        // The hover area is given the same 188 height as the viewport, with a width of 302.
        hover.sizeDelta = new Vector2(302f, ListHeight);

        // Shrink the native scroll bar track to the visible list height.
        var bar = (RectTransform)scrollBox.scrollBar.transform;
        bar.anchoredPosition = new Vector2(287f, 74f);
        bar.localScale = new Vector3(0.65f, 1f, 1f);
        var barHeight = scrollBox.scrollBarBackground.rect.height;
        // For a 376 px track the ratio is 188 / 376 = 0.5, so every bar child except the handle
        // becomes half as tall.
        var visibleRatio = ListHeight / barHeight;
        foreach (RectTransform child in bar)
            if (child != scrollBox.scrollHandle)
                child.sizeDelta = new Vector2(child.sizeDelta.x,
                    child.sizeDelta.y * visibleRatio);
        scrollBox.scrollBar.SetActive(false);
        return scrollBox;
    }

    /// <summary>
    /// Copies a native text style onto a new child positioned from the
    /// parent's bottom-left corner.
    /// </summary>
    private static void MakeLobbyText(Transform parent, TextMeshProUGUI style,
        string name, string value, Vector2 position, Vector2 size,
        float fontSize)
    {
        var target = new GameObject(name, typeof(RectTransform))
        {
            layer = style.gameObject.layer };
        target.transform.SetParent(parent, false);
        var text = target.AddComponent<TextMeshProUGUI>();
        // Font, material, gradient, padding and colour all come from the given native text, so the
        // new text matches that style at its own size.
        text.font = style.font;
        text.fontSharedMaterial = style.fontSharedMaterial;
        text.fontStyle = style.fontStyle;
        text.fontWeight = style.fontWeight;
        text.enableVertexGradient = style.enableVertexGradient;
        text.colorGradient = style.colorGradient;
        text.colorGradientPreset = style.colorGradientPreset;
        text.extraPadding = style.extraPadding;
        text.overrideColorTags = style.overrideColorTags;
        text.text = value;
        text.fontSize = fontSize;
        text.color = style.color;
        text.alignment = TextAlignmentOptions.Center;
        text.raycastTarget = false;
        PlaceFromBottomLeft(text.rectTransform, position, size);
    }

    /// <summary>
    /// Anchors a rect at the parent's bottom-left corner with a centered pivot.
    /// </summary>
    private static void PlaceFromBottomLeft(
        RectTransform rect, Vector2 position, Vector2 size)
    {
        // With zero anchors and a centred pivot, the position names the rect's centre measured
        // from the parent's bottom-left corner.
        rect.anchorMin = rect.anchorMax = Vector2.zero;
        rect.pivot = new Vector2(0.5f, 0.5f);
        rect.anchoredPosition = position;
        rect.sizeDelta = size;
    }

    /// <summary>Finds the native Graphics page whose scroll box was cloned.</summary>
    private static GameObject FindGraphicsPage()
    {
        // The first Graphics entry with a page wins; when there is none, the throw passes out of
        // both builders.
        foreach (var page in MenuManager.instance.menuPages)
            if (page.menuPageIndex == MenuPageIndex.Graphics && page.menuPage)
                return page.menuPage;
        throw new InvalidOperationException(
            "Could not find the game's Graphics page.");
    }

    /// <summary>
    /// Configures native naming/fetch/action slots on a cloned row and keeps
    /// its storage local.
    /// </summary>
    private static void ConfigureToggle(
        MenuTwoOptions toggle, GameObject clone, string label, bool initial,
        Action on, Action off, Func<bool> current)
    {
        // A clone without the control throws here, which ShowLobby's catch turns into removing the
        // panel.
        if (!toggle)
            throw new InvalidOperationException(
                "The native Bloom row has no On/Off control.");
        toggle.settingName = label;
        toggle.customEvents = true;
        toggle.customFetch = true;
        toggle.settingSet = false;
        toggle.fetchSetting = new UnityEngine.Events.UnityEvent();
        // Fresh UnityEvent objects drop every listener the clone brought from the Bloom row, so
        // clicks reach only the callbacks added here.
        toggle.onOption1 = new UnityEngine.Events.UnityEvent();
        toggle.onOption2 = new UnityEngine.Events.UnityEvent();
        var visual = clone.AddComponent<ExtractionChoiceRow>();
        visual.Toggle = toggle;
        visual.Label = label;
        visual.SelectedOn = initial;
        // The fetch writes current() into startSettingFetch, which gives the control its value
        // from the caller's copy.
        toggle.fetchSetting.AddListener(() => toggle.startSettingFetch = current());
        // The caller's action runs before the visual flag changes, so if it throws, the frame
        // stays on the previous option.
        toggle.onOption1.AddListener(() => { on(); visual.SelectedOn = true; });
        toggle.onOption2.AddListener(() => { off(); visual.SelectedOn = false; });
    }

    /// <summary>
    /// Compatibility path used when no native frame can be found. It passes
    /// the final rows to the start callback so the plugin never has to mirror
    /// toggle state manually.
    /// </summary>
    /// <param name="title">Native headline.</param>
    /// <param name="labels">One or two setting names.</param>
    /// <param name="initial">Saved local default for each row.</param>
    /// <param name="start">Receives the chosen values on START.</param>
    /// <exception cref="ArgumentException">
    /// The arrays do not describe one or two rows.
    /// </exception>
    internal static void Show(string title, string[] labels,
        bool[] initial, Action<bool[]> start)
    {
        // Only one or two rows are allowed, because the row layout below handles only those two
        // cases.
        if (labels.Length != initial.Length || labels.Length < 1 ||
            labels.Length > 2)
            throw new ArgumentException(
                "The extraction choice rows do not match their values.");

        var nativeToggle = FindNativeToggle();
        var choices = (bool[])initial.Clone();
        var holder = new GameObject("Extraction choices");
        var popup = holder.AddComponent<MenuButtonPopUp>();
        popup.option1Event = new UnityEngine.Events.UnityEvent();
        popup.option2Event = new UnityEngine.Events.UnityEvent();
        // START passes the shared choices array to the callback and destroys the holder even if
        // the callback throws; BACK only destroys it.
        popup.option1Event.AddListener(() =>
        {
            try { start(choices); } finally { UnityEngine.Object.Destroy(holder); }
        });
        popup.option2Event.AddListener(() =>
            UnityEngine.Object.Destroy(holder));
        MenuManager.instance.PagePopUpTwoOptions(
            popup, title, null, Color.yellow, "", null,
            "START", null, "BACK", null, false);
        // The rows go on whatever MenuPageTwoOptions.instance is right after the call, so that
        // popup page must already be open.
        var choicePage = MenuPageTwoOptions.instance;
        if (!choicePage)
            throw new InvalidOperationException(
                "The extraction choice page did not open.");
        // The rows replace the popup's body text.
        choicePage.bodyTextMesh.gameObject.SetActive(false);

        for (var index = 0; index < labels.Length; index++)
        {
            var rowIndex = index;
            var target = UnityEngine.Object.Instantiate(
                nativeToggle.gameObject, choicePage.transform, false);
            target.name = "Extraction setting - " + labels[index];
            var toggle = target.GetComponent<MenuTwoOptions>();
            if (!toggle)
                throw new InvalidOperationException(
                    "The native Bloom row has no On/Off control.");
            toggle.settingName = labels[index];
            toggle.customEvents = true;
            toggle.customFetch = true;
            toggle.settingSet = false;
            toggle.fetchSetting = new UnityEngine.Events.UnityEvent();
            toggle.onOption1 = new UnityEngine.Events.UnityEvent();
            toggle.onOption2 = new UnityEngine.Events.UnityEvent();
            var visual = target.AddComponent<ExtractionChoiceRow>();
            visual.Toggle = toggle;
            visual.Label = labels[index];
            visual.SelectedOn = choices[rowIndex];
            toggle.fetchSetting.AddListener(
                () => toggle.startSettingFetch = choices[rowIndex]);
            toggle.onOption1.AddListener(() =>
            {
                choices[rowIndex] = true;
                visual.SelectedOn = true;
                Debug.Log($"Extraction choice {labels[rowIndex]}: On");
            });
            toggle.onOption2.AddListener(() =>
            {
                choices[rowIndex] = false;
                visual.SelectedOn = false;
                Debug.Log($"Extraction choice {labels[rowIndex]}: Off");
            });
            var transform = target.GetComponent<RectTransform>();
            transform.anchorMin = transform.anchorMax = new Vector2(0.5f, 0.5f);
            transform.pivot = new Vector2(0.5f, 0.5f);
            // One row sits in the center; two rows straddle it.
            var rowY = labels.Length == 1 ? 0f : -2f + (0.5f - index) * NativeRowPitch;
            transform.anchoredPosition = new Vector2(-57, rowY);
            transform.localScale = Vector3.one;
            target.SetActive(true);
            Debug.Log($"Created native extraction choice row: {labels[index]}");
        }
    }

    /// <summary>
    /// Finds the game's own Bloom On/Off row. A matching name check avoids
    /// accepting a future unrelated two-option renderer by position alone.
    /// </summary>
    private static MenuTwoOptions FindNativeToggle()
    {
        // Inactive rows are searched too, and the first one whose object name or settingName
        // contains Bloom in any case is used.
        foreach (var toggle in FindGraphicsPage().GetComponentsInChildren<MenuTwoOptions>(true))
            if (toggle.gameObject.name.IndexOf(
                    "Bloom", StringComparison.OrdinalIgnoreCase) >= 0 ||
                (toggle.settingName != null &&
                 toggle.settingName.IndexOf(
                     "Bloom", StringComparison.OrdinalIgnoreCase) >= 0))
                return toggle;
        throw new InvalidOperationException(
            "Could not find the game's Bloom On/Off setting to use as a template.");
    }
}

/// <summary>
/// Restores the lobby page's own selection box after the cloned scroll box
/// claimed it, so the stock page prefab is untouched.
/// </summary>
[DefaultExecutionOrder(100)]
internal sealed class ModLobbyScrollArea : MonoBehaviour
{
    /// <summary>
    /// The FieldRef reads and writes MenuPage's selectionBox field by reference.
    /// </summary>
    private static readonly AccessTools.FieldRef<MenuPage, MenuSelectionBox>
        PageSelectionBox = AccessTools.FieldRefAccess<MenuPage,
        MenuSelectionBox>("selectionBox");

    private MenuPage lobby;
    private MenuSelectionBox original;
    private MenuSelectionBox scrollSelection;

    /// <summary>Rectangular hit area. Its height must match their display.</summary>
    internal RectTransform Viewport { get; private set; }

    internal void Initialize(MenuPage page, MenuSelectionBox selection,
        RectTransform viewport)
    {
        lobby = page;
        original = PageSelectionBox(page);
        scrollSelection = selection;
        Viewport = viewport;
    }

    /// <summary>
    /// DefaultExecutionOrder(100) runs this Start after default-order Start calls in the same
    /// frame. The original box is put back only while the page still points at the cloned one.
    /// </summary>
    private void Start()
    {
        if (PageSelectionBox(lobby) == scrollSelection)
            PageSelectionBox(lobby) = original;
    }
}

/// <summary>
/// Limits hover on the clone's rows to its visible viewport; other elements
/// are tested without the scroll box.
/// </summary>
[HarmonyPatch(typeof(SemiFunc), nameof(SemiFunc.UIMouseHover))]
internal static class ModLobbyScrollHoverPatch
{
    private static readonly AccessTools.FieldRef<MenuManager, Vector2>
        MouseHoldPosition = AccessTools.FieldRefAccess<MenuManager,
        Vector2>("mouseHoldPosition");

    /// <summary>
    /// Returning true runs the original method; returning false skips it and uses __result.
    /// </summary>
    private static bool Prefix(RectTransform rectTransform,
        ref MenuScrollBox scrollBox, ref bool __result)
    {
        // Only scroll boxes carrying ModLobbyScrollArea are handled; every other call runs
        // unchanged.
        if (!scrollBox || !scrollBox.TryGetComponent(
                out ModLobbyScrollArea clone))
            return true;
        if (!Application.isFocused || !MenuManager.instance)
            return true;

        if (rectTransform.IsChildOf(scrollBox.scroller))
        {
            var uiPosition = MouseHoldPosition(MenuManager.instance);
            // A zero hold position counts as no hold, so the current pointer, converted to UI
            // coordinates, is used instead.
            if (uiPosition == Vector2.zero)
                uiPosition = SemiFunc.UIMousePosToUIPos();

            var viewport = clone.Viewport;
            var viewportOrigin = SemiFunc
                .UIGetRectTransformPositionOnScreen(viewport, false);
            var viewportSize = Vector2.Scale(viewport.rect.size,
                viewport.lossyScale);
            // The viewport's screen rect uses its lossy-scaled size; a row outside it reports no
            // hover, and the original is skipped.
            if (!new Rect(viewportOrigin, viewportSize).Contains(uiPosition))
            {
                __result = false;
                return false;
            }
        }

        // Clearing the ref argument means the original gets null for every element of this clone,
        // so the viewport test above is its only clipping.
        scrollBox = null;
        return true;
    }
}

/// <summary>
/// Replaces the cloned Bloom row's label and keeps the native selection
/// frame on the chosen option while retaining native state and navigation.
/// </summary>
internal sealed class ExtractionChoiceRow : MonoBehaviour
{
    internal MenuTwoOptions Toggle;
    internal string Label = "";
    internal bool SelectedOn;

    private void LateUpdate()
    {
        // This runs every frame after all Update calls. Any text other than the two option texts
        // that reads BLOOM in any case is renamed, so a native reset is undone in the same frame.
        foreach (var text in
            GetComponentsInChildren<TextMeshProUGUI>(true))
            if (text != Toggle.option1TextMesh &&
                text != Toggle.option2TextMesh &&
                string.Equals(text.text, "BLOOM",
                    StringComparison.OrdinalIgnoreCase))
                text.text = Label;

        // SelectedOn true picks option 1 (On) and false picks option 2 (Off).
        var selectedText = SelectedOn ? Toggle.option1TextMesh :
            Toggle.option2TextMesh;
        var selectedButton = selectedText ?
            selectedText.GetComponentInParent<MenuButton>() : null;
        if (!selectedButton || !Toggle.optionsBox ||
            !Toggle.optionsBox.parent)
            return;

        // Track the visible chosen option with the native selection frame.
        var rect = selectedButton.GetComponent<RectTransform>();
        // The chosen button's centre is moved into the options box parent's local space with z set
        // to zero and stored as the frame's target, each frame.
        var world = rect.TransformPoint(rect.rect.center);
        var local = Toggle.optionsBox.parent.InverseTransformPoint(world);
        Toggle.targetPosition = new Vector3(local.x, local.y, 0f);
    }
}
