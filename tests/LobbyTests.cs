/*
 * Checks the host's lobby panel of add-on rows: when it appears, which save a row click writes to,
 * where the selection frame and selection box end up after a frame, and how pointer hover is
 * decided inside the panel's scroll box. A lobby click writes at once, with no confirm step as in
 * the solo popup.
 */
using System.Linq;
using BepInEx.Bootstrap;
using ExtractionChoices;
using HarmonyLib;
using TMPro;
using UnityEngine;
using Xunit;

namespace ModControlBy9ty.Tests;

public class LobbyTests
{
    [Fact]
    public void TheHostSeesAPanelWhoseClicksSaveAtOnceAndReopeningAddsNoSecond()
    {
        Game.Start();
        SemiFunc.MenuActionHostGame("alpha");
        var panel = Game.Lobby.transform.Find("telvoza Mod Control");
        var texts = panel.GetComponentsInChildren<TextMeshProUGUI>(false).Select(text => text.text).ToArray();
        Assert.Equal(["MOD CONTROL", "by telvoza"], texts[..2]);
        Assert.Equal(["RANDOM EXTRACTIONS", "CONFIRM EXTRACTION"], Game.Labels);

        // Press(false) picks the second option, which for this row turns the random add-on off for
        // alpha right away.
        Game.Rows[0].Press(false);
        Assert.False(Game.Random.GetChoiceForSave("alpha"));

        MenuManager.instance.PageOpen(MenuPageIndex.Lobby);
        Assert.Single(Game.Lobby.transform.Cast<Transform>(), child => child.name == "telvoza Mod Control");
    }

    [Fact]
    public void AClientSeesNoPanel()
    {
        Game.Start();
        SemiFunc.masterClient = false;

        SemiFunc.MenuActionRandomMatchmaking("alpha");

        Assert.Empty(Game.Rows);
    }

    [Fact]
    public void TheRememberedSaveBeatsTheLoadedOne()
    {
        Game.Start();
        // Matchmaking with alpha makes alpha the remembered save; reloading the menu keeps the
        // loaded plug-ins, so the later solo start with beta does not replace it.
        SemiFunc.MenuActionRandomMatchmaking("alpha");
        Game.ReloadMenu();
        SemiFunc.MenuActionSingleplayerGame("beta", []);
        MenuPageTwoOptions.instance.Press(true);

        MenuManager.instance.PageOpen(MenuPageIndex.Lobby);
        Game.Rows[0].Press(false);

        // The row wrote to alpha, the remembered save, and left beta at its default of on.
        Assert.False(Game.Random.GetChoiceForSave("alpha"));
        Assert.True(Game.Random.GetChoiceForSave("beta"));
    }

    [Fact]
    public void TheLoadedSaveIsUsedWhenNoneWasRemembered()
    {
        Game.Start();
        SemiFunc.MenuActionSingleplayerGame("beta", []);
        MenuPageTwoOptions.instance.Press(true);

        MenuManager.instance.PageOpen(MenuPageIndex.Lobby);
        Game.Rows[0].Press(false);

        Assert.False(Game.Random.GetChoiceForSave("beta"));
    }

    [Fact]
    public void RowsShowTheirLabelsAndTheFrameSitsOnTheChosenOption()
    {
        Game.Start();
        SemiFunc.MenuActionHostGame("alpha");
        var row = Game.Rows[0];

        row.Press(false);
        MonoBehaviour.RunFrame();

        Assert.Equal("RANDOM EXTRACTIONS", row.transform.Find("Label").GetComponent<TextMeshProUGUI>().text);
        // With the second option chosen, the frame's target must sit on option2's text, compared
        // in x and y within 0.01.
        var off = row.option2TextMesh.transform.localPosition;
        Assert.Equal(off.x, row.targetPosition.x, 0.01f);
        Assert.Equal(off.y, row.targetPosition.y, 0.01f);
    }

    [Fact]
    public void TheLobbyGetsItsOwnSelectionBoxBackAfterTheFirstFrame()
    {
        Game.Start();
        SemiFunc.MenuActionHostGame("alpha");
        var own = Game.Lobby.transform.Find("Selection Box").GetComponent<MenuSelectionBox>();

        // After the first frame MenuPage's private selectionBox field must again hold the lobby's
        // own box; it is read through Harmony's field accessor.
        MonoBehaviour.RunFrame();

        Assert.Same(own, AccessTools.FieldRefAccess<MenuPage, MenuSelectionBox>("selectionBox")(Game.Lobby));
    }

    [Fact]
    public void AVisibleRowUnderThePointerIsHovered()
    {
        Game.Start();
        SemiFunc.MenuActionHostGame("alpha");
        MonoBehaviour.RunFrame();
        var row = (RectTransform)Game.Rows[0].transform;
        var box = row.GetComponentInParent<MenuScrollBox>();

        // The pointer goes to the row's centre in world space; the default position afterwards
        // must leave the row unhovered.
        Input.mousePosition = row.TransformPoint(row.rect.center);
        Assert.True(SemiFunc.UIMouseHover(row, box));
        Input.mousePosition = default;
        Assert.False(SemiFunc.UIMouseHover(row, box));
    }

    [Fact]
    public void ARowBelowTheVisibleListIsNotHovered()
    {
        Game.Boot();
        Chainloader.Load(typeof(Plugin));
        SemiFunc.MenuActionHostGame("alpha");
        var labels = Enumerable.Range(0, 8).Select(index => $"ROW {index}").ToArray();
        // Eight rows with no add-ons loaded make the list longer than the scroll box shows, so row
        // 5 lies past its visible part.
        ExtractionChoiceOverlay.ShowLobby(Game.Lobby, labels, new bool[8], (_, _) => { });
        MonoBehaviour.RunFrame();
        var row = (RectTransform)Game.Rows[5].transform;
        var box = row.GetComponentInParent<MenuScrollBox>();

        Input.mousePosition = row.TransformPoint(row.rect.center);

        // The pointer does fall inside the scroll box's rect, so the row is refused for lying
        // outside the visible list, not for the pointer being elsewhere.
        Assert.True(SemiFunc.UIMouseHover((RectTransform)box.transform, null));
        Assert.False(SemiFunc.UIMouseHover(row, box));
    }
}
