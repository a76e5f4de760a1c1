/*
 * Checks the solo popup that the plug-in puts in front of starting a singleplayer game. Row clicks
 * only change what the popup shows; Start writes every row to the loaded save, logs each write and
 * then starts the game once, while Back writes and starts nothing. Without the graphics page the
 * popup cannot open, so the game starts at once and the lobby panel waits for a later lobby open.
 */
using UnityEngine;
using Xunit;

namespace ModControlBy9ty.Tests;

public class SoloTests
{
    [Fact]
    public void StartSavesEveryRowForTheSaveThenStartsTheGameOnce()
    {
        Game.Start();
        Game.Confirm.SetCombinedChoice(false, "beta");
        SemiFunc.MenuActionSingleplayerGame("beta", []);
        MonoBehaviour.RunFrame();
        // Rows open on the saved choices: random is still on, and confirm was set off for beta
        // above.
        Assert.Equal([true, false], System.Array.ConvertAll(Game.Rows, row => row.startSettingFetch));

        Game.Rows[0].Press(false);
        Assert.True(Game.Random.GetChoiceForSave("beta"));
        MenuPageTwoOptions.instance.Press(true);

        Assert.False(Game.Random.GetChoiceForSave("beta"));
        Assert.False(Game.Confirm.GetChoiceForSave("beta"));
        Assert.Equal(1, Game.Count("Solo game started with save beta"));
        // Each save is logged before the start line, so the choices are written before the game
        // begins.
        Assert.True(Game.Log.ToString().IndexOf("Off for save beta") < Game.Log.ToString().IndexOf("Solo game started"));
        Assert.False(MenuPageTwoOptions.instance);
    }

    [Fact]
    public void BackSavesNothingAndStartsNothing()
    {
        Game.Start();
        SemiFunc.MenuActionSingleplayerGame("beta", []);
        Game.Rows[0].Press(false);

        MenuPageTwoOptions.instance.Press(false);

        Assert.True(Game.Random.GetChoiceForSave("beta"));
        Assert.Equal(0, Game.Count("for save beta"));
        Assert.Equal(0, Game.Count("Solo game started"));
    }

    [Fact]
    public void WithoutTheGraphicsPageTheGameStartsAtOnceAndALaterLobbyOpenBuildsThePanel()
    {
        Game.Start();
        var pages = MenuManager.instance.menuPages;
        var graphics = pages.Find(page => page.menuPageIndex == MenuPageIndex.Graphics);
        pages.Remove(graphics);

        SemiFunc.MenuActionSingleplayerGame("beta", []);
        SemiFunc.MenuActionHostGame("alpha");

        Assert.Equal(1, Game.Count("Solo game started with save beta"));
        Assert.False(Game.Lobby.transform.Find("telvoza Mod Control"));
        Assert.Equal(1, Game.Count("could not open its lobby panel"));
        pages.Add(graphics);
        MenuManager.instance.PageOpen(MenuPageIndex.Lobby);
        Assert.Equal(["RANDOM EXTRACTIONS", "CONFIRM EXTRACTION"], Game.Labels);
    }
}
