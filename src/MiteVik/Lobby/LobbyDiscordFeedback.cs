/*
 * After the game's menu manager opens a page, a Harmony postfix adds one extra button to the lobby
 * page only, at a fixed spot measured from the page's right edge, and clicking it opens a fixed
 * HTTPS invite through Application.OpenURL. The label copies the Start button label's font,
 * material and style. It may also borrow an icon sprite from the main menu page. A companion
 * component gives the label a glow using a material copy that it owns. The holder is named so that
 * a later page open finds it and stops, it stays inactive until fully built, and any exception
 * destroys it and logs an error.
 */
using System;
using HarmonyLib;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace MiteVik.Lobby;

/// <summary>
/// Adds a safe outbound feedback button below the native lobby Start button.
/// </summary>
[HarmonyPatch(typeof(MenuManager), nameof(MenuManager.PageOpen))]
internal static class LobbyDiscordFeedback
{
    /// <summary>
    /// The Discord-hosted invitation for persistent gameplay feedback.
    /// </summary>
    private const string InviteUrl = "https://discord.gg/example";

    /// <summary>
    /// The name suppresses duplicate buttons across native menu transitions.
    /// </summary>
    private const string HolderName = "telvoza Discord Feedback";

    /// <summary>
    /// Keeps the popular compact label when adding the Discord mark.
    /// </summary>
    private const string Label = "TELVOZA DISCORD";

    /// <summary>
    /// Discord's blurple accent for the label, icon, border, and hover state.
    /// </summary>
    private static readonly Color32 Blurple = new(88, 101, 242, 255);

    /// <summary>
    /// A lighter blurple glow keeps the accent visually cohesive in either state.
    /// </summary>
    private static readonly Color32 LightBlurple = new(224, 227, 255, 255);

    /// <summary>
    /// Adds the Discord button after the lobby page is initialized. The
    /// persistent holder prevents duplicates across tabs.
    /// </summary>
    /// <param name="menuPageIndex">The newly opened native menu page type.</param>
    /// <param name="__result">The newly opened lobby page.</param>
    [HarmonyPriority(Priority.Last)]
    private static void Postfix(MenuPageIndex menuPageIndex, MenuPage __result)
    {
        // This runs for every page open, and only the lobby page goes on. A child already named
        // HolderName means an earlier open added the button, so a second copy is never made.
        if (menuPageIndex != MenuPageIndex.Lobby || !__result ||
            __result.transform.Find(HolderName))
            return;
        // Anything other than an absolute https URI leaves the lobby without a button, so no other
        // scheme ever reaches Application.OpenURL.
        if (!Uri.TryCreate(InviteUrl, UriKind.Absolute, out var invite) ||
            invite.Scheme != Uri.UriSchemeHttps) return;

        var lobbyPage = __result.GetComponent<MenuPageLobby>();
        var startLabel = lobbyPage && lobbyPage.startButton
            ? lobbyPage.startButton.GetComponentInChildren<TextMeshProUGUI>(true)
            : null;
        // Without the Start button's TextMeshPro label there is no font to copy, so the method
        // returns before it creates any object.
        if (!startLabel) return;

        // The holder stays disabled until the button and its label are built,
        // avoiding a one-frame ghost tile in the lobby.
        var holder = new GameObject(HolderName, typeof(RectTransform))
        {
            layer = __result.gameObject.layer };
        holder.SetActive(false);
        var tile = (RectTransform)holder.transform;
        tile.SetParent(__result.transform, false);
        // Anchoring at (1, 0.5) makes the position an offset from the middle of the page's right
        // edge: 188.24 left and 152 down, for a tile 114 by 23.
        tile.anchorMin = tile.anchorMax = new Vector2(1, 0.5f);
        tile.anchoredPosition = new Vector2(-188.24f, -152);
        tile.sizeDelta = new Vector2(114, 23);

        try
        {
            // The holder owns the native selection box and its colors.
            holder.AddComponent<MenuSelectableElement>();
            var selectionColors = holder.AddComponent<MenuSelectionBoxColor>();
            // Alpha 191 of 255 makes the idle box about 75% opaque.
            selectionColors.colorIdle = new Color32(45, 37, 115, 191);
            selectionColors.colorMoving = Blurple;

            // A child is interactive, but the parent owns the native selection
            // ring and primary accent so hover/focus read as one lobby control.
            var linkTransform = CreateChild(tile, "Discord feedback button");
            var image = linkTransform.gameObject.AddComponent<Image>();
            // The image has no sprite or colour set here and takes no raycasts; it only serves as
            // the Button's target graphic.
            image.raycastTarget = false;
            var button = linkTransform.gameObject.AddComponent<Button>();
            button.targetGraphic = image;
            button.transition = Selectable.Transition.None;
            // Navigation None keeps Unity's own keyboard and gamepad navigation off this button,
            // and Transition None leaves colour changes to the menu components.
            button.navigation = new Navigation { mode = Navigation.Mode.None };
            // The listener captures the parsed Uri, so the address that opens is always the one
            // validated above.
            button.onClick.AddListener(() =>
                Application.OpenURL(invite.AbsoluteUri));

            var labelTransform = CreateChild(linkTransform, "Label");
            var label = labelTransform.gameObject.AddComponent<TextMeshProUGUI>();
            label.font = startLabel.font;
            label.fontSharedMaterial = startLabel.fontSharedMaterial;
            label.fontSize = 15;
            label.fontStyle = startLabel.fontStyle;
            label.color = Blurple;
            label.alignment = TextAlignmentOptions.Center;
            label.raycastTarget = false;

            // This is null when the main page, its button or the image path is missing; the label
            // then stays centred across the full tile and no icon is made.
            var icon = FindDiscordIcon();
            if (icon)
            {
                // Shift the label right to make room for the mark.
                labelTransform.offsetMin = new Vector2(20, -2);
                // With these offsets the label's left edge moves in 20 px and the whole rect drops
                // 2 px, so the text centre shifts 10 px right.
                labelTransform.offsetMax = new Vector2(0, -2);

                var markTransform = CreateChild(linkTransform, "Discord icon");
                markTransform.anchorMin = markTransform.anchorMax =
                    new Vector2(0.5f, 0.5f);
                // The 14 by 14 icon sits 28 px left of the tile centre, to the left of the shifted
                // label.
                markTransform.anchoredPosition = new Vector2(-28, 0);
                markTransform.sizeDelta = new Vector2(14, 14);
                var mark = markTransform.gameObject.AddComponent<Image>();
                mark.sprite = icon;
                mark.preserveAspect = true;
                mark.raycastTarget = false;
            }
            // Apply runs after the label has taken the Start label's material, because it clones
            // whatever material the label holds at that moment.
            holder.AddComponent<LobbyDiscordGlow>().Apply(label, Blurple);
            var lobbyButton = linkTransform.gameObject.AddComponent<MenuButton>();
            // The visible text is handed over as buttonTextString and is never set on the label
            // here, while rectTransformSelection points at the holder tile.
            lobbyButton.buttonTextString = Label;
            lobbyButton.rectTransformSelection = tile;
            lobbyButton.resizeButton = false;
            lobbyButton.customHoverArea = true;
            lobbyButton.customColors = true;
            lobbyButton.colorNormal = Blurple;
            lobbyButton.colorHover = LightBlurple;
            lobbyButton.colorClick = Color.white;
            // Components added to an inactive object get Awake and OnEnable only on activation, so
            // they all start with their fields already set.
            holder.SetActive(true);
        }
        catch (Exception error)
        {
            // Destroying the holder removes every child built so far, so a later lobby open finds
            // no HolderName child and tries again.
            UnityEngine.Object.Destroy(holder);
            Debug.LogError($"telvoza could not add the Discord feedback button: {error}");
        }
    }

    /// <summary>
    /// Reuses the Discord mark loaded by the main menu, or null if it is missing.
    /// </summary>
    private static Sprite FindDiscordIcon()
    {
        // The first menuPages entry for the main page is used; each null-conditional step yields
        // null at the first missing link.
        var main = MenuManager.instance.menuPages
            .Find(page => page.menuPageIndex == MenuPageIndex.Main)
            ?.menuPage?.GetComponent<MenuPageMain>();
        return main?.discordButton
            ?.transform.Find("Animation/Image")
            ?.GetComponent<Image>()?.sprite;
    }

    /// <summary>
    /// Creates and fully stretches an invisible native-hierarchy wrapper.
    /// </summary>
    private static RectTransform CreateChild(RectTransform parent, string name)
    {
        // The new wrapper takes the parent's layer and stretches to fill the parent with zero
        // offsets.
        var rect = (RectTransform)new GameObject(name, typeof(RectTransform))
        {
            layer = parent.gameObject.layer }.transform;
        rect.SetParent(parent, false);
        rect.anchorMin = Vector2.zero;
        rect.anchorMax = Vector2.one;
        rect.offsetMin = rect.offsetMax = Vector2.zero;
        return rect;
    }
}

/// <summary>
/// Adds only the compact outer glow to the copied label.
/// </summary>
internal sealed class LobbyDiscordGlow : MonoBehaviour
{
    /// <summary>The copied material released with the copied label.</summary>
    private Material material;

    /// <summary>
    /// Turns TMP's existing shader glow into a compact glow.
    /// </summary>
    /// <param name="label">Label receiving the glow.</param>
    /// <param name="glow">Glow color.</param>
    internal void Apply(TextMeshProUGUI label, Color glow)
    {
        var source = label.fontSharedMaterial;
        // If the material has no _GlowColor property, nothing is created, the field stays null,
        // and OnDestroy does nothing.
        if (!source || !source.HasProperty("_GlowColor")) return;

        // A copy keeps the font's shared material unchanged for every other text that uses it.
        material = new Material(source);
        material.EnableKeyword("GLOW_ON");
        material.SetColor("_GlowColor", glow);
        // A small inner value of 0.05 and an outer value of 0.2 keep the glow tight around the
        // glyphs.
        material.SetFloat("_GlowInner", 0.05f);
        material.SetFloat("_GlowOuter", 0.2f);
        label.fontSharedMaterial = material;
        // Reserve padding so the glow is not clipped.
        label.extraPadding = true;
    }

    /// <summary>The copied material is not a shared font asset.</summary>
    private void OnDestroy()
    {
        // The component lives on the holder, so destroying the holder also releases the copy.
        if (material) Destroy(material);
    }
}
