// Drives the program as the host does: boots the game stand-in's menu, has the stand-in loader load the add-ons and
// the plug-in, and keeps what they log.
using System;
using System.IO;
using System.Linq;
using BepInEx.Bootstrap;
using ExtractionAddOns;
using ModControlBy9ty;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ModControlBy9ty.Tests;

internal static class Game
{
    internal static StringWriter Log = new();

    internal static ExtractionAddOn Random => AddOn("galsalin.randomextractionorder");
    internal static ExtractionAddOn Confirm => AddOn("galsalin.extractionconfirmationbutton");

    /// <summary>The two-option rows on screen, in menu order.</summary>
    internal static MenuTwoOptions[] Rows => MenuManager.instance.GetComponentsInChildren<MenuTwoOptions>(false);

    internal static string[] Labels => Rows.Select(row => row.settingName).ToArray();

    internal static MenuPageLobby Lobby => MenuManager.instance.GetComponentInChildren<MenuPageLobby>(false);

    /// <summary>Unloads what an earlier test loaded, boots a new menu as the only master client, and starts a new log.</summary>
    internal static void Boot()
    {
        if (Chainloader.ManagerObject) UnityEngine.Object.Destroy(Chainloader.ManagerObject);
        Chainloader.PluginInfos.Clear();
        SemiFunc.masterClient = true;
        Console.SetOut(Log = new StringWriter());
        ReloadMenu();
    }

    /// <summary>The game's menu scene is built anew; loaded plug-ins stay.</summary>
    internal static void ReloadMenu()
    {
        if (MenuManager.instance) UnityEngine.Object.Destroy(MenuManager.instance.gameObject);
        _ = new GameObject("Game", typeof(MenuManager), typeof(StatsManager));
    }

    /// <summary>Boots, loads both add-ons at their own versions, then the plug-in.</summary>
    internal static void Start()
    {
        Boot();
        Chainloader.Load(typeof(RandomExtractionOrder));
        Chainloader.Load(typeof(ExtractionConfirmationButton));
        Chainloader.Load(typeof(Plugin));
    }

    internal static int Count(string text) => Log.ToString().Split(text).Length - 1;

    private static ExtractionAddOn AddOn(string guid) => (ExtractionAddOn)Chainloader.PluginInfos[guid].Instance;
}
