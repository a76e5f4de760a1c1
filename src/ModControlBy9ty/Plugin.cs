/*
 * Lets the player pick, per save file, which installed gameplay add-ons are active, by reading and
 * storing each choice through methods those add-ons expose. At load, each supported add-on is
 * found in the BepInEx chainloader and its read and save methods are bound as delegates. Harmony
 * prefixes catch the solo start and remember the save name used for hosting or matchmaking. When
 * the lobby page opens, a postfix shows toggles to the master client. The solo prefix holds back
 * the start until the overlay is confirmed, then replays it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using BepInEx;
using BepInEx.Bootstrap;
using ExtractionChoices;
using HarmonyLib;
using UnityEngine;

namespace ModControlBy9ty;

[BepInPlugin("telvoza.modcontrol", "Mod Control for telvoza Mods", "0.1.4")]
[BepInDependency("galsalin.randomextractionorder", BepInDependency.DependencyFlags.SoftDependency)]
[BepInDependency("galsalin.extractionconfirmationbutton", BepInDependency.DependencyFlags.SoftDependency)]
public sealed class Plugin : BaseUnityPlugin
{
    /// <summary>
    /// Field refs read the private save-name and current-page fields through typed accessors built
    /// once.
    /// </summary>
    private static readonly AccessTools.FieldRef<StatsManager, string> SaveName =
        AccessTools.FieldRefAccess<StatsManager, string>("saveFileCurrent");

    private static readonly AccessTools.FieldRef<MenuManager, MenuPage> CurrentPage =
        AccessTools.FieldRefAccess<MenuManager, MenuPage>("currentMenuPage");

    /// <summary>
    /// Order matters: label and value arrays line up with these indices, and the overlay callbacks
    /// index back into this list.
    /// </summary>
    private readonly List<Choice> choices = [];
    private Harmony? harmony;
    /// <summary>
    /// Set only while the confirmed solo start is replayed, so the prefix lets that call through.
    /// </summary>
    private bool startingSolo;
    /// <summary>
    /// Written by the host and matchmaking prefixes and never cleared.
    /// </summary>
    private string? lobbySave;
    internal static Plugin? Instance;

    private void Awake()
    {
        AddChoice("galsalin.randomextractionorder", "RANDOM EXTRACTIONS", new Version(0, 5, 0));
        AddChoice("galsalin.extractionconfirmationbutton", "CONFIRM EXTRACTION", new Version(0, 4, 0));
        if (choices.Count == 0) Logger.LogInfo("No compatible telvoza gameplay mods are installed.");

        harmony = new Harmony("telvoza.modcontrol");
        // If any patch fails, all patches are undone and Instance stays null, so every patch class
        // falls back to the game's own behaviour.
        try
        {
            harmony.PatchAll(typeof(Plugin).Assembly);
            Instance = this;
        }
        catch (Exception exception)
        {
            harmony.UnpatchSelf();
            Logger.LogError(exception);
        }
    }

    private void OnDestroy()
    {
        harmony?.UnpatchSelf();
        if (Instance == this) Instance = null;
    }

    private void AddChoice(string id, string label, Version minimum)
    {
        // Skips add-ons that are absent, not instantiated or too old; for example, 0.4.9 is
        // rejected against a minimum of 0.5.0.
        if (!Chainloader.PluginInfos.TryGetValue(id, out PluginInfo? info) ||
            info.Instance == null || info.Metadata.Version < minimum)
            return;

        Type type = info.Instance.GetType();
        MethodInfo? read = AccessTools.Method(type, "GetChoiceForSave", [typeof(string)]);
        MethodInfo? save = AccessTools.Method(type, "SetCombinedChoice", [typeof(bool), typeof(string)]);
        // An add-on counts only if it has both methods.
        if (read is null || save is null) return;

        var readChoice = (Func<string, bool>)read.CreateDelegate(typeof(Func<string, bool>), info.Instance);
        var saveChoice = (Action<bool, string>)save.CreateDelegate(typeof(Action<bool, string>), info.Instance);
        choices.Add(new Choice(label, readChoice, saveChoice));
    }

    internal void RememberLobby(string saveFileName)
    {
        lobbySave = saveFileName;
    }

    internal void ShowLobby(MenuPage lobby)
    {
        // Only the master client sees the toggles.
        if (choices.Count == 0 || !SemiFunc.IsMasterClient()) return;
        string? saveFileName = lobbySave;
        // Falls back to the current save name when no hosting or matchmaking call has stored one.
        if (string.IsNullOrEmpty(saveFileName) && StatsManager.instance)
            saveFileName = SaveName(StatsManager.instance);
        var labels = choices.Select(choice => choice.Label).ToArray();
        var values = choices.Select(choice => choice.Read(saveFileName!)).ToArray();
        // Each toggle is saved as soon as it changes, under the save name captured when the page
        // opened.
        ExtractionChoiceOverlay.ShowLobby(lobby, labels, values,
            (index, enabled) => choices[index].Save(enabled, saveFileName!));
    }

    internal bool BeforeSolo(string saveFileName, Action start)
    {
        // Lets the start go ahead when there is nothing to choose, when the confirmed start is
        // being replayed, or when no menu page is open.
        if (choices.Count == 0 || startingSolo || !MenuManager.instance ||
            !CurrentPage(MenuManager.instance)) return true;

        try
        {
            var labels = choices.Select(choice => choice.Label).ToArray();
            var values = choices.Select(choice => choice.Read(saveFileName)).ToArray();
            ExtractionChoiceOverlay.Show("MOD CONTROL by telvoza", labels, values, selected =>
            {
                // The selected array uses the same indices as choices.
                for (int i = 0; i < choices.Count; i++) choices[i].Save(selected[i], saveFileName);
                startingSolo = true;
                // The flag is reset in finally, even if the start throws.
                try { start(); }
                finally { startingSolo = false; }
            });
            // Returning false skips the original start; the overlay callback replays it later.
            return false;
        }
        catch (Exception exception)
        {
            Logger.LogError(exception);
            // On error the game starts without offering the choices.
            return true;
        }
    }

    private sealed class Choice(string label, Func<string, bool> read, Action<bool, string> save)
    {
        internal readonly string Label = label;
        internal readonly Func<string, bool> Read = read;
        internal readonly Action<bool, string> Save = save;
    }
}

[HarmonyPatch(typeof(SemiFunc), nameof(SemiFunc.MenuActionSingleplayerGame))]
internal static class SoloControls
{
    [HarmonyPriority(Priority.First)]
    private static bool Prefix(string saveFileName, List<string> saveFileBackups)
    {
        // With no Instance, true lets the original run.
        return Plugin.Instance?.BeforeSolo(saveFileName,
            () => SemiFunc.MenuActionSingleplayerGame(saveFileName, saveFileBackups)) ?? true;
    }
}

[HarmonyPatch(typeof(SemiFunc), nameof(SemiFunc.MenuActionHostGame))]
internal static class HostChoice
{
    private static void Prefix(string saveFileName)
    {
        Plugin.Instance?.RememberLobby(saveFileName);
    }
}

[HarmonyPatch(typeof(SemiFunc), nameof(SemiFunc.MenuActionRandomMatchmaking))]
internal static class MatchChoice
{
    private static void Prefix(string saveFileName)
    {
        Plugin.Instance?.RememberLobby(saveFileName);
    }
}

[HarmonyPatch(typeof(MenuManager), nameof(MenuManager.PageOpen))]
internal static class LobbyControls
{
    private static void Postfix(MenuPageIndex menuPageIndex, MenuPage __result)
    {
        // Acts only when the lobby page actually opened.
        if (menuPageIndex == MenuPageIndex.Lobby && __result)
            Plugin.Instance?.ShowLobby(__result);
    }
}
