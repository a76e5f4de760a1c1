// The start: does the host's part over the stand-ins. It boots the game's menu, lets the loader load the add-ons
// named in the arguments (GUID or GUID=VERSION; none given: both; "none": neither) and then the plug-in, and reads
// commands from standard input, running one frame after each.
using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx.Bootstrap;
using ExtractionAddOns;
using ModControlBy9ty;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

// Keys are the add-on GUIDs that an argument must match before any '='; the values are the types
// handed to Chainloader.Load.
var addOns = new Dictionary<string, Type>
{
    ["galsalin.randomextractionorder"] = typeof(RandomExtractionOrder),
    ["galsalin.extractionconfirmationbutton"] = typeof(ExtractionConfirmationButton),
};
// Creating this object runs the Awake of MenuManager, which builds the canvas and opens the Main
// page, and the Awake of StatsManager, so both instances exist before any add-on or the plug-in is
// loaded.
_ = new GameObject("Game", typeof(MenuManager), typeof(StatsManager));
// With no arguments every add-on is loaded; otherwise each argument except "none" is tried, so a
// lone "none" loads no add-on.
foreach (var argument in args.Length == 0 ? addOns.Keys.ToArray() : args.Where(argument => argument != "none"))
{
    // "galsalin.randomextractionorder=0.4.0" splits into the GUID and "0.4.0", which is registered
    // as that add-on's version; text that Version cannot parse throws here, outside the command
    // loop's catch.
    var parts = argument.Split('=');
    if (addOns.TryGetValue(parts[0], out var addOn))
        Chainloader.Load(addOn, parts.Length > 1 ? new Version(parts[1]) : null);
    else Console.WriteLine($"Unknown add-on: {parts[0]}");
}
Chainloader.Load(typeof(Plugin));
MonoBehaviour.RunFrame();

while (Console.ReadLine() is { } line)
{
    var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
    if (words.Length == 0) continue;
    try
    {
        // A failing command, such as one with a missing word or a number that does not parse, only
        // prints its message, and the frame below still runs.
        Run(words);
    }
    catch (Exception error)
    {
        Console.WriteLine($"{line}: {error.Message}");
    }
    MonoBehaviour.RunFrame();
}

static void Run(string[] words)
{
    var menu = MenuManager.instance.transform;
    // Rows are the MenuTwoOptions on active objects in tree order, so "click" counts from 0 down
    // the open page.
    var rows = menu.GetComponentsInChildren<MenuTwoOptions>(false);
    switch (words[0])
    {
        case "solo": SemiFunc.MenuActionSingleplayerGame(words[1], []); break;
        case "host": SemiFunc.MenuActionHostGame(words[1]); break;
        case "match": SemiFunc.MenuActionRandomMatchmaking(words[1]); break;
        case "lobby": MenuManager.instance.PageOpen(MenuPageIndex.Lobby); break;
        case "client": SemiFunc.masterClient = false; break;
        // "click 1 on" presses On in the second row; any word other than "on" presses Off.
        case "click": rows[int.Parse(words[1])].Press(words[2] == "on"); break;
        case "start" or "back":
            if (MenuPageTwoOptions.instance) MenuPageTwoOptions.instance.Press(words[0] == "start");
            else Console.WriteLine("No popup is open.");
            break;
        case "discord":
            var button = menu.GetComponentInChildren<Button>(false);
            if (button) button.onClick.Invoke();
            else Console.WriteLine("No Discord button is on screen.");
            break;
        case "hover":
            Input.mousePosition = new Vector3(float.Parse(words[1]), float.Parse(words[2]), 0);
            foreach (var row in rows)
                Console.WriteLine($"{row.name}: " + (SemiFunc.UIMouseHover((RectTransform)row.transform,
                    row.GetComponentInParent<MenuScrollBox>()) ? "hovered" : "not hovered"));
            break;
        case "show": Show(menu, ""); break;
        // Destroying the manager object releases the add-ons and the plug-in and calls their
        // OnDestroy.
        case "unload": UnityEngine.Object.Destroy(Chainloader.ManagerObject); break;
        default: Console.WriteLine($"Unknown command: {words[0]}"); break;
    }
}

// The open menu as an indented tree: names, texts, screen centres and each row's frame target.
static void Show(Transform transform, string indent)
{
    // An object switched off by its own flag is skipped along with its whole subtree.
    if (!transform.gameObject.activeSelf) return;
    var line = indent + transform.name;
    if (transform.TryGetComponent(out TextMeshProUGUI text)) line += $" \"{text.text}\"";
    if (transform is RectTransform rect)
    {
        var center = rect.TransformPoint(rect.rect.center);
        line += $" at ({center.x:0.##}, {center.y:0.##})";
    }
    if (transform.TryGetComponent(out MenuTwoOptions row))
        line += $" frame on ({row.targetPosition.x:0.##}, {row.targetPosition.y:0.##})";
    Console.WriteLine(line);
    foreach (Transform child in transform) Show(child, indent + "  ");
}
