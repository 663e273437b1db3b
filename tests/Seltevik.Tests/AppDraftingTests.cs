/*
 * Checks that the undo stack returns the profile's edges as they were when pushed, after the live
 * edges have been edited and extended.
 */
using Seltevik.App.Core;
using Seltevik.App.Drafting;
using static Seltevik.Tests.TestSetup;

namespace Seltevik.Tests;

public class AppDraftingTests
{
    static AppDraftingTests()
    {
        LoadConfigOnce();
    }

    [Fact]
    public void UndoGivesBackTheEdgesAsTheyWereBeforeTheDrawingChangedThem()
    {
        var profile = new Profile("Undo");
        profile.AddSequenceLine(50, 0, 0);
        profile.AddSequenceLine(100, 90, 90);
        var undo = new UndoRedoStack();

        // Push has to keep a copy of the edges. If it held the live list, the pop would show a
        // length of 80 and a third edge.
        undo.Push(profile.Sequence);
        profile.Sequence[1].Length = 80;
        profile.AddSequenceLine(30, -90, 0);

        var previous = undo.Pop();
        Assert.Equal(new[] { 50.0, 100.0 }, previous.Select(s => s.Length));
        Assert.Equal(90, previous[1].Angle);
        Assert.False(undo.IsEnabled);
    }
}
