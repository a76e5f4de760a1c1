// Stand-ins for the two gameplay add-ons (other mods) that the plug-in controls: each keeps one choice per save,
// On for a save never set, and logs each change.
using System.Collections.Generic;
using BepInEx;

namespace ExtractionAddOns;

public abstract class ExtractionAddOn : BaseUnityPlugin
{
    private readonly Dictionary<string, bool> choices = [];

    public bool GetChoiceForSave(string saveFileName) => choices.GetValueOrDefault(saveFileName, true);

    public void SetCombinedChoice(bool enabled, string saveFileName)
    {
        choices[saveFileName] = enabled;
        Logger.LogInfo($"{(enabled ? "On" : "Off")} for save {saveFileName}");
    }
}

[BepInPlugin("galsalin.randomextractionorder", "Random Extraction Order", "0.5.0")]
public sealed class RandomExtractionOrder : ExtractionAddOn;

[BepInPlugin("galsalin.extractionconfirmationbutton", "Extraction Confirmation Button", "0.4.0")]
public sealed class ExtractionConfirmationButton : ExtractionAddOn;
