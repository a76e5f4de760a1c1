/*
 * Checks which installed add-ons become rows, using the solo start as the place they show up.
 * Installed ones become popup rows and hold back the start; one below its minimum version or
 * lacking a setter is dropped; with none installed the plug-in logs that and the solo game starts
 * at once.
 */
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
        // Nothing has started yet because the game waits for the popup's answer.
        Assert.Equal(0, Game.Count("Solo game started"));
    }

    [Theory]
    [InlineData(typeof(RandomExtractionOrder), "0.4.9")]
    [InlineData(typeof(ReadOnlyAddOn), null)]
    public void AnAddOnBelowItsMinimumVersionOrWithoutBothMethodsIsSkipped(Type addOn, string version)
    {
        Game.Boot();
        Chainloader.Load(addOn, version == null ? null : new Version(version));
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

    /// <summary>
    /// Takes the random add-on's GUID but offers only GetChoiceForSave, so the plug-in skips it.
    /// </summary>
    [BepInPlugin("galsalin.randomextractionorder", "Read Only", "1.0.0")]
    public sealed class ReadOnlyAddOn : BaseUnityPlugin
    {
        public bool GetChoiceForSave(string saveFileName) => true;
    }
}
