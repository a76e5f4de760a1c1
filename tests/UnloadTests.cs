/*
 * Destroying the loader's manager object unloads the plug-in: a solo start then goes straight
 * through with no popup, and the lobby keeps only the game's own five children.
 */
using System.Linq;
using BepInEx.Bootstrap;
using UnityEngine;
using Xunit;

namespace ModControlBy9ty.Tests;

public class UnloadTests
{
    [Fact]
    public void AfterUnloadTheGameBehavesAsWithoutThePlugin()
    {
        Game.Start();

        Object.Destroy(Chainloader.ManagerObject);
        SemiFunc.MenuActionSingleplayerGame("beta", []);
        SemiFunc.MenuActionHostGame("alpha");

        Assert.Equal(1, Game.Count("Solo game started with save beta"));
        Assert.False(MenuPageTwoOptions.instance);
        Assert.Equal(["Header", "Selection Box", "Panel", "Chat Prompt", "Start Button"],
            Game.Lobby.transform.Cast<Transform>().Select(child => child.name));
    }
}
