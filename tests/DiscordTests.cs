/*
 * Checks the lobby's Discord feedback button from the host's side: after hosting and reopening the
 * lobby there is one button, its label and icon match the main menu's Discord entry, and one click
 * logs the invite once. A second test checks that the label's glow material is its own copy,
 * destroyed with the button while the start button's material lives on.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace ModControlBy9ty.Tests;

public class DiscordTests
{
    [Fact]
    public void TheLobbyGetsOneFeedbackButtonThatOpensTheInvite()
    {
        Game.Start();
        SemiFunc.MenuActionHostGame("alpha");
        MenuManager.instance.PageOpen(MenuPageIndex.Lobby);
        var holder = Game.Lobby.transform.Find("telvoza Discord Feedback");
        var label = holder.GetComponentInChildren<TextMeshProUGUI>(false);
        var main = MenuManager.instance.menuPages.Find(page => page.menuPageIndex == MenuPageIndex.Main).menuPage;

        holder.GetComponentInChildren<Button>(false).onClick.Invoke();

        // Inactive buttons count too, so a hidden duplicate left by the second PageOpen would also
        // fail here.
        Assert.Single(Game.Lobby.GetComponentsInChildren<Button>(true));
        Assert.Equal("TELVOZA DISCORD", label.text);
        Assert.Same(main.transform.Find("Discord Button/Animation/Image").GetComponent<Image>().sprite,
            holder.Find("Discord feedback button/Discord icon").GetComponent<Image>().sprite);
        Assert.Equal(1, Game.Count("Opening https://discord.gg/example"));
    }

    [Fact]
    public void TheGlowMaterialIsACopyReleasedWithTheButton()
    {
        Game.Start();
        SemiFunc.MenuActionHostGame("alpha");
        var holder = Game.Lobby.transform.Find("telvoza Discord Feedback");
        var glow = holder.GetComponentInChildren<TextMeshProUGUI>(false).fontSharedMaterial;
        var start = Game.Lobby.startButton.GetComponentInChildren<TextMeshProUGUI>(false).fontSharedMaterial;

        Object.Destroy(holder.gameObject);

        Assert.NotSame(start, glow);
        Assert.False(glow);
        Assert.True(start);
    }
}
