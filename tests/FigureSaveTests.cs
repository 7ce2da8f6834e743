// A drawn figure saved and reopened (J31), and typed group positions keep the objects' scale (J21):
// through the started program and an input script.
using System.Linq;
using Xunit;

public class FigureSaveTests
{
    static readonly string[] Open = { "click Start Application", "frames 1", "click Create New", "frames 1", "field 43 MyShow", "click Create", "frames 5" };

    // A figure placed (its five body controls are then selected), then Position Y typed in the transform window.
    static readonly string[] PlaceAndRaise = { "click Figure Tools", "frames 1", "click Draw Figure", "frames 1", "mouse 500 380", "frames 3",
        "dblclick 500 380", "frames 3", "mouse 900 110", "frames 2", "screen", "scene", "field 40 1.82", "frames 1", "key Return", "frames 3",
        "mouse 500 600", "frames 2", "screen", "scene" };

    static string Line(string output, string name) { return output.Split('\n').Last(l => l.TrimStart().StartsWith("\"" + name + "\" ")); }

    static string Project(string output) { return output.Substring(output.LastIndexOf("\"Project:MyShow\"")); }

    [Fact]
    public void ASavedFigureComesBackOnReopenWithItsControlsAndPose()
    {
        string data = Planner.NewDataFolder();
        string[] scenes = Planner.Run(data, Open.Concat(PlaceAndRaise).Concat(new[] { "key LeftControl+S", "frames 3" }).ToArray()).Split("\nambient light").Skip(1).ToArray();
        // the typed group position keeps the controls' scale
        string before = Line(Project(scenes[0]), "Head"), after = Line(Project(scenes[1]), "Head");
        Assert.Equal(before.Substring(before.IndexOf(" scale ")), after.Substring(after.IndexOf(" scale ")));
        string reopened = Planner.Run(data, "click Start Application", "frames 1", "click MyShow", "frames 5", "dblclick 500 347", "frames 3", "screen", "scene");
        Assert.DoesNotContain("not finding", reopened);
        string project = Project(reopened);
        Assert.Contains("  \"Figure_Prefab\" active tag Figure layer 0 pos (-0.322,0,-1.801)", project);
        Assert.Contains("\"Head\" active tag FController layer 0 pos (-0.322,2.7,-1.801)", project);
        Assert.Contains("\"RightFoot\" active tag FController layer 0 pos (-0.522,1.1,-1.801)", project);
        // the red control still selects the five body controls
        Assert.Contains("Transform Group", reopened);
        Assert.Contains("W : 1.35m , H : 1.75m , D : 0.15m", reopened);
    }
}
