/*
 * Checks the argument rules of both overlay entry points: the label and value arrays must match in
 * length and not be empty, and the solo popup refuses three rows.
 */
using System;
using ExtractionChoices;
using Xunit;

namespace ModControlBy9ty.Tests;

public class OverlayRuleTests
{
    [Fact]
    public void MismatchedOrEmptyArraysAndAThreeRowPopupAreRefused()
    {
        Assert.Throws<ArgumentException>(() => ExtractionChoiceOverlay.ShowLobby(null, ["A"], [], (_, _) => { }));
        Assert.Throws<ArgumentException>(() => ExtractionChoiceOverlay.ShowLobby(null, [], [], (_, _) => { }));
        Assert.Throws<ArgumentException>(() => ExtractionChoiceOverlay.Show("T", ["A", "B"], [true], _ => { }));
        Assert.Throws<ArgumentException>(() => ExtractionChoiceOverlay.Show("T", [], [], _ => { }));
        Assert.Throws<ArgumentException>(() => ExtractionChoiceOverlay.Show("T", ["A", "B", "C"], [true, true, true], _ => { }));
    }
}
