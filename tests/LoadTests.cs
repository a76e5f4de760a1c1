using BepInEx;
using BepInEx.Bootstrap;
using ExtractionAddOns;
using Xunit;

namespace ModControlBy9ty.Tests;

public class LoadTests
{
    [Fact]
    public void InstalledAddOnsBecomeChoicesThatTheSoloPopupShows()
    {
        Game.Start();

        SemiFunc.MenuActionSingleplayerGame("alpha", []);

        Assert.Equal(["RANDOM EXTRACTIONS", "CONFIRM EXTRACTION"], Game.Labels);
        Assert.True(MenuPageTwoOptions.instance);
        Assert.Equal(0, Game.Count("Solo game started"));
    }
}
