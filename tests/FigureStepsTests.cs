// J27 Draw Steps and Draw Box Stage, J31 Draw Figure: through the started program and an input script.
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

public class FigureStepsTests
{
    static readonly string[] Open = { "click Start Application", "frames 1", "click Create New", "frames 1", "field 43 MyShow", "click Create", "frames 5" };

    static string Run(string data, params string[] script) { return Planner.Run(data, Open.Concat(script).ToArray()); }

    // The lines of an object in `scene` output (its header line and the more indented ones below it).
    static string Object(string output, string header)
    {
        string[] lines = output.Split('\n');
        int i = System.Array.FindLastIndex(lines, l => l.TrimStart().StartsWith(header));
        Assert.True(i >= 0, header + " not in:\n" + output);
        int indent = lines[i].Length - lines[i].TrimStart().Length;
        var block = lines.Skip(i).TakeWhile((l, k) => k == 0 || l.Length - l.TrimStart().Length > indent);
        return string.Join("\n", block);
    }

    // Each `screen` starts with the drawing tools window (id 3).
    static string[] Screens(string output) { return output.Split("\nwindow 3 ").Skip(1).ToArray(); }

    // Corner, drag the area, release, drag the height, click: as the tooltips say.
    static string[] Draw(string tool, int x1, int y1, int x2, int y2, int yh)
    {
        return new[] { "click " + tool, "frames 1", $"mouse {x1} {y1}", "press", $"drag {x2} {y2} 5", "release", "frames 2",
            $"drag {x2} {yh} 5", "press", "frames 1", "release", "frames 3" };
    }

    [Fact]
    public void StepsAndBoxStageAreDrawnToSizeAndComeBackAsTheyWere()
    {
        string data = Planner.NewDataFolder();
        string drawn = Run(data, new[] { "click Venue Tools", "frames 1" }
            .Concat(Draw("Draw Steps", 300, 300, 400, 350, 250)).Concat(Draw("Draw Box Stage", 450, 400, 600, 450, 300))
            .Concat(new[] { "screen", "key LeftControl+S", "frames 3" }).ToArray());
        string box = Screens(drawn).Last();
        Assert.Contains("Box Stage Settings", box);
        Assert.Contains("Height : 3.574", box);
        Assert.Contains("Width : 3.523", box);
        Assert.Contains("Depth : 2.129", box);

        string reopened = Planner.Run(data, "click Start Application", "frames 1", "click MyShow", "frames 5", "dblclick 350 310", "frames 3", "screen", "scene",
            "mouse 1000 350", "frames 2", "field 68 2", "frames 2", "key Return", "frames 3", "scene", "screen");
        Assert.DoesNotContain("not finding", reopened);
        // Two steps: treads deeper than a row of seats, and still no seats and no seat or aisle values.
        int deep = reopened.LastIndexOf("\n\"Prefabs\"");   // the last scene
        Assert.Contains("mesh \"Steps_Mesh\" vertices 44 triangles [4,18]\n", Object(reopened.Substring(deep), "\"Steps_Prefab\""));
        Assert.Contains("No of Steps: 2", Screens(reopened).Last());
        Assert.DoesNotContain("Seat Width", Screens(reopened).Last());
        reopened = reopened.Substring(0, deep);
        string steps = Object(reopened, "\"Steps_Prefab\"");
        Assert.Contains("Raked_Seating", steps);
        Assert.Contains("mesh \"Steps_Mesh\" vertices 104 triangles [10,42]", steps);   // five treads and the rest of the flight
        Assert.Contains("material \"Steps_Treads\"", steps);
        string stage = Object(reopened, "\"Box_Stage_Prefab\"");
        Assert.Contains("Canvas_Box", stage);
        Assert.Contains("mesh \"Box_Stage_Mesh\" vertices 24 triangles [12]", stage);
        Assert.Contains("material \"Box_Stage_Material\"", stage);
        string selected = Screens(reopened).Last();
        Assert.Contains("Steps Settings", selected);
        Assert.Contains("No of Steps: 5", selected);
        Assert.Contains("W : 4.187m , H : 3.048m , D : 3.951m", selected);
    }

    static readonly string[] PlaceFigure = { "click Figure Tools", "frames 1", "click Draw Figure", "frames 1", "mouse 500 380", "frames 3" };

    [Fact]
    public void FigurePreviewFollowsPointerIsPlacedSelectedAndRedControlSelectsAllControls()
    {
        string output = Run(Planner.NewDataFolder(), new[] { "click Figure Tools", "frames 1", "click Draw Figure", "frames 1",
            "mouse 400 380", "frames 3", "scene", "mouse 500 380", "frames 3", "scene",
            "dblclick 500 380", "frames 3", "screen", "dblclick 900 550", "frames 3", "screen", "dblclick 500 347", "frames 3", "screen", "scene" });
        // the preview: a root object, its name hidden, at the pointer
        var previews = Regex.Matches(output, "^\"Figure_Prefab\\(Clone\\)\" active tag Figure layer 0 pos (\\S+)", RegexOptions.Multiline);
        Assert.Equal(2, previews.Count);
        Assert.NotEqual(previews[0].Groups[1].Value, previews[1].Groups[1].Value);
        Assert.Contains("\"nameholder\" inactive", Object(output.Substring(0, previews[1].Index), "\"Figure_Prefab(Clone)\""));

        string[] screens = Screens(output);
        Assert.Equal(3, screens.Length);
        const string controls = "W : 1.35m , H : 1.75m , D : 0.15m";   // the five body controls, hand to hand and foot to head
        Assert.Contains("Transform Group", screens[0]);
        Assert.Contains(controls, screens[0]);
        Assert.DoesNotContain("window 90 ", screens[1]);
        Assert.Contains("Transform Group", screens[2]);
        Assert.Contains(controls, screens[2]);
        string project = Object(output, "\"Project:MyShow\"");
        Assert.Contains("  \"Figure_Prefab\" active tag Figure layer 0 pos (-0.322,0,-1.801)", project);
        Assert.DoesNotContain("not finding", output);
    }

    [Fact]
    public void CopyAndPasteOfAFigureCarriesItsPose()
    {
        // the placed figure's controls are selected: the transform window raises them by 1, then copy and paste
        string output = Run(Planner.NewDataFolder(), PlaceFigure.Concat(new[] { "dblclick 500 380", "frames 3",
            "mouse 900 110", "frames 2", "field 40 1.82", "frames 1", "key Return", "frames 3", "mouse 500 600", "frames 2",
            "key LeftControl+C", "frames 2", "key LeftControl+V", "frames 3", "scene" }).ToArray());
        Assert.Contains("\"Clipboard_Figure_Prefab\"", Object(output, "\"Clipboard\""));
        string pasted = Object(Object(output, "\"Project:MyShow\""), "\"Figure_Prefab\" active");
        Assert.Contains("\"Head\" active tag FController layer 0 pos (-0.322,2.7,-1.801)", pasted);
        Assert.Contains("\"LeftFoot\" active tag FController layer 0 pos (-0.122,1.1,-1.801)", pasted);
        Assert.Contains("\"FControllerMain\" active tag FControllerMain layer 0 pos (-0.322,1,-1.801)", pasted);
    }
}
