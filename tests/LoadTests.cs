using System;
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

    [Fact]
    public void AnAddOnBelowItsMinimumVersionIsSkipped()
    {
        Game.Boot();
        Chainloader.Load(typeof(RandomExtractionOrder), new Version(0, 4, 9));
        Chainloader.Load(typeof(ExtractionConfirmationButton));
        Chainloader.Load(typeof(Plugin));

        SemiFunc.MenuActionSingleplayerGame("alpha", []);

        Assert.Equal(["CONFIRM EXTRACTION"], Game.Labels);
    }

    [Fact]
    public void AnAddOnWithoutBothMethodsIsSkipped()
    {
        Game.Boot();
        Chainloader.Load(typeof(ReadOnlyAddOn));
        Chainloader.Load(typeof(ExtractionConfirmationButton));
        Chainloader.Load(typeof(Plugin));

        SemiFunc.MenuActionSingleplayerGame("alpha", []);

        Assert.Equal(["CONFIRM EXTRACTION"], Game.Labels);
    }

    [Fact]
    public void WithoutAddOnsItSaysSoAndTheSoloGameStartsAtOnce()
    {
        Game.Boot();
        Chainloader.Load(typeof(Plugin));

        SemiFunc.MenuActionSingleplayerGame("gamma", []);

        Assert.Equal(1, Game.Count("No compatible telvoza gameplay mods are installed."));
        Assert.Equal(1, Game.Count("Solo game started with save gamma"));
        Assert.False(MenuPageTwoOptions.instance);
    }

    [BepInPlugin("galsalin.randomextractionorder", "Read Only", "1.0.0")]
    public sealed class ReadOnlyAddOn : BaseUnityPlugin
    {
        public bool GetChoiceForSave(string saveFileName) => true;
    }
}
