// The drawing tools (J23-J26, J28, J30) through the started program: each test opens a new
// project, draws with the mouse in the 3D view and reads the object made from `scene` and its
// settings window from `screen`. The camera looks at the origin from (0,8,-16); the pixels below
// are ground points: (437,384)=(-2,0,-2), (587,384)=(2,0,-2), (580,350)=(2,0,0), (512,350)=origin,
// (512,322)=(0,0,2), (450,322)=(-2,0,2), (574,322)=(2,0,2).
using System.Collections.Generic;
using System.Linq;
using Xunit;

public class DrawingTests
{
    static readonly string[] Open = { "click Start Application", "frames 1", "click Create New", "frames 1", "field 43 Show", "click Create", "frames 5" };

    static string Run(params string[] lines) => Planner.Run(Planner.NewDataFolder(), Open.Concat(lines).ToArray());

    static IEnumerable<string> Click(int x, int y) => new[] { $"mouse {x} {y}", "press", "release", "frames 30" };

    // The L: a 4 x 4 square without its back right quarter, closed by a double click, raised ~1.
    static readonly string[] DrawL = new[] { "click Venue Tools", "frames 2", "click Draw Stage", "frames 2" }
        .Concat(Click(437, 384)).Concat(Click(587, 384)).Concat(Click(580, 350)).Concat(Click(512, 350)).Concat(Click(512, 322)).Concat(Click(450, 322))
        .Concat(new[] { "dblclick 450 322", "frames 5", "drag 450 294 10", "press", "release", "frames 5" }).ToArray();

    // The n-th `scene` (from 1; 0 = the last): the lines printed for the objects under the project.
    static string Scene(string output, int n)
    {
        int p = n == 0 ? output.LastIndexOf("\"Project:Show\"") : -1;
        for (int i = 0; i < n; i++)
        {
            p = output.IndexOf("\"Project:Show\"", p + 1);
            Assert.True(p >= 0, output);
        }
        Assert.True(p >= 0, output);
        int end = output.Length;
        foreach (string next in new[] { "\n\"", "\nwindow ", "\ngui " })
        {
            int e = output.IndexOf(next, p);
            if (e >= 0 && e < end) end = e;
        }
        return output.Substring(p, end - p);
    }

    // The n-th `screen` (from 1; 0 = the last), from the main menu button on.
    static string Screen(string output, int n)
    {
        string[] screens = output.Split("gui SPACE_GUI");
        Assert.True(screens.Length > 1 && n < screens.Length, output);
        string s = screens[n == 0 ? screens.Length - 1 : n];
        int end = s.IndexOf("\n\"");
        return end < 0 ? s : s.Substring(0, end);
    }

    [Fact]
    public void VenueOutlineHasFloorWallsAndCeilingAndRebuildsWithHeight()
    {
        string output = Run(new[] { "click Venue Tools", "frames 2", "click Draw Venue Outline", "frames 2" }
            .Concat(Click(437, 384)).Concat(Click(587, 384)).Concat(Click(574, 322)).Concat(Click(450, 322)).Concat(Click(300, 300))
            .Concat(new[] { "key Backspace", "frames 2", "dblclick 450 322", "frames 5", "drag 450 250 10", "press", "release", "frames 5",
                "scene", "mouse 990 350", "frames 2", "screen", "field 68 3", "frames 2", "key Return", "frames 3", "screen" }).ToArray());
        string made = Scene(output, 1);
        // Backspace took the fifth corner back: four floor and four ceiling corners and four walls of four.
        Assert.Contains("\"Venue_Outline_Prefab\" active", made);
        Assert.Contains("components: MeshFilter, MeshRenderer, MeshCollider, Venue_Outline", made);
        Assert.Contains("mesh \"Venue_Outline_Mesh\" vertices 24 triangles [2,8]", made);
        Assert.Contains("\"Ceiling\" active", made);
        Assert.Contains("vertices 24 triangles [2]", made.Substring(made.IndexOf("\"Ceiling\"")));
        string first = Screen(output, 1), second = Screen(output, 2);
        Assert.Contains("Venue Outline Settings", first);
        Assert.Contains("Height : 2.418", first);
        Assert.Contains("W : 4.031m , H : 2.418m , D : 4.053m", first);
        Assert.Contains("Height : 3", second);
        Assert.Contains("W : 4.031m , H : 3m , D : 4.053m", second);
    }

    [Fact]
    public void StageTopCoversTheLAndNothingOutsideIt()
    {
        // After the draw, a double click in the notch (at top height) meets nothing and clears the
        // selection; one on each arm of the L meets the top and selects the stage again.
        string output = Run(DrawL.Concat(new[] { "scene", "frames 30", "dblclick 545 306", "frames 5", "screen",
            "frames 30", "dblclick 479 306", "frames 5", "screen", "frames 30", "dblclick 549 335", "frames 5", "screen" }).ToArray());
        string made = Scene(output, 1);
        Assert.Contains("\"Stage_Prefab\" active", made);
        Assert.Contains("components: MeshFilter, MeshRenderer, MeshCollider, Stage", made);
        // Six corners: the top in four triangles, the bottom in four and six sides of two.
        Assert.Contains("mesh \"Stage_Mesh\" vertices 36 triangles [4,16]", made);
        Assert.DoesNotContain("Stage Settings", Screen(output, 1));
        Assert.Contains("Stage Settings", Screen(output, 2));
        Assert.Contains("W : 4.022m , H : 0.973m , D : 4.053m", Screen(output, 2));
        Assert.Contains("Stage Settings", Screen(output, 3));
    }

    static readonly string[] EditCorner = { "click Edit Points", "frames 3", "mouse 587 384", "press", "drag 624 384 10", "release", "frames 30" };

    [Fact]
    public void EditPointsMovesACornerAndUndoGivesTheOldShapeBack()
    {
        string output = Run(DrawL.Concat(EditCorner).Concat(new[] { "dblclick 300 550", "frames 5", "scene", "screen",
            "click Undo", "frames 5", "scene", "screen", "click Redo", "frames 5", "scene", "screen",
            "click Undo", "frames 5", "click Undo", "frames 5", "scene" }).ToArray());
        // The front right corner moved one unit right: the stage is wider and its centre moved.
        Assert.Contains("\"Stage_Prefab\" active tag Untagged layer 0 pos (0.162,0,0.006)", Scene(output, 1));
        Assert.Contains("W : 4.987m , H : 0.973m , D : 4.053m", Screen(output, 1));
        // Undo: the old shape in its old place, still in the project (not in the bin).
        string undone = Scene(output, 2);
        Assert.Contains("\"Stage_Prefab\" active tag Untagged layer 0 pos (-0.002,0,0.006)", undone);
        Assert.Contains("mesh \"Stage_Mesh\" vertices 36 triangles [4,16]", undone);
        Assert.Contains("W : 4.022m , H : 0.973m , D : 4.053m", Screen(output, 2));
        Assert.Contains("\"Stage_Prefab\" active tag Untagged layer 0 pos (0.162,0,0.006)", Scene(output, 3));
        Assert.Contains("W : 4.987m , H : 0.973m , D : 4.053m", Screen(output, 3));
        // The edit's re-selection is no new object: a second Undo (of that re-selection) leaves the
        // stage in the project.
        Assert.Contains("\"Stage_Prefab\" active tag Untagged layer 0 pos (-0.002,0,0.006)", Scene(output, 4));
    }

    [Fact]
    public void EditPointsRightClickCancelsTheEdit()
    {
        string output = Run(DrawL.Concat(EditCorner).Concat(new[] { "press 1", "release 1", "frames 5", "scene", "screen" }).ToArray());
        Assert.Contains("\"Stage_Prefab\" active tag Untagged layer 0 pos (-0.002,0,0.006)", Scene(output, 1));
        Assert.Contains("W : 4.022m , H : 0.973m , D : 4.053m", Screen(output, 1));
    }

    [Fact]
    public void RakedSeatingHasStepsAndSeatsAndRebuildsWithStepsAndAisle()
    {
        // Area (-3,0,-3) to (3,0,4): deep enough for one row of seats on each of the five steps.
        string output = Run("click Venue Tools", "frames 2", "click Draw Raked Seating", "frames 2", "mouse 392 403", "press",
            "drag 597 299 10", "release", "frames 5", "drag 599 259 10", "press", "release", "frames 5", "scene",
            "mouse 1000 350", "frames 2", "screen", "field 68 4", "frames 2", "key Return", "frames 3", "scene",
            "field 86 2", "frames 2", "key Return", "frames 3", "scene", "screen");
        string made = Scene(output, 1);
        Assert.Contains("components: MeshFilter, MeshRenderer, MeshCollider, Raked_Seating", made);
        // Steps (treads, block) then the three seat parts: 5 rows of 9 seats, a 1 m middle aisle.
        Assert.Contains("mesh \"Raked_Seating_Mesh\" vertices 1184 triangles [10,42,180,180,180]", made);
        Assert.Contains("No of Steps: 5", Screen(output, 1));
        // Its seats stay inside the block: the drawn size is the block's Width and Depth.
        Assert.Contains("Width: 6.03", Screen(output, 1));
        Assert.Contains("W : 6.03m , H : 2.446m , D : 7.022m", Screen(output, 1));
        // 4 steps: 4 rows of 9.
        Assert.Contains("mesh \"Raked_Seating_Mesh\" vertices 948 triangles [8,34,144,144,144]", Scene(output, 2));
        // A 2 m middle aisle: 7 seats a row.
        Assert.Contains("mesh \"Raked_Seating_Mesh\" vertices 756 triangles [8,34,112,112,112]", Scene(output, 3));
        string last = Screen(output, 2);
        Assert.Contains("No of Steps: 4", last);
        Assert.Contains("MiddleAisle Width: 2", last);
    }

    static readonly string[] DrawBox = { "mouse 437 384", "press", "drag 574 322 10", "release", "frames 5", "drag 574 281 10", "press", "release", "frames 5" };

    static readonly string[] DrawSphere = new[] { "click Set Tools", "frames 2", "click Draw Canvas Sphere", "frames 2" }.Concat(DrawBox)
        .Concat(new[] { "scene", "mouse 1000 350", "frames 2", "screen" }).ToArray();

    [Fact]
    public void CanvasSphereRebuildsWithSegmentsAndHemisphere()
    {
        string output = Run(DrawSphere.Concat(new[] { "field 71 8", "frames 2", "key Return", "frames 3", "scene",
            "field 73 0.5", "frames 2", "key Return", "frames 3", "scene", "screen" }).ToArray());
        string made = Scene(output, 1);
        Assert.Contains("\"Canvas_Sphere_Prefab\" active tag Untagged layer 0 pos (0.013,0.705,0.009)", made);
        Assert.Contains("components: MeshFilter, MeshRenderer, MeshCollider, Canvas_Sphere", made);
        // 14 segments: 15 rings of 15 vertex pairs, 14 quads a ring.
        Assert.Contains("mesh \"Canvas_Sphere_Mesh\" vertices 450 triangles [420]", made);
        Assert.Contains("mesh \"Canvas_Sphere_Mesh\" vertices 162 triangles [144]", Scene(output, 2));
        // Half a sphere: 5 of the 9 rings, and half the height.
        Assert.Contains("mesh \"Canvas_Sphere_Mesh\" vertices 90 triangles [80]", Scene(output, 3));
        Assert.Contains("W : 4.006m , H : 0.705m , D : 4.053m", Screen(output, 0));
    }

    [Fact]
    public void CanvasSphereInvertTurnsItsFacesInward()
    {
        // A box started by pressing on the sphere starts on the first face the ray meets: the
        // near outside (high, in front) for a plain sphere, the far inside when it is inverted.
        string[] box = { "mouse 500 600", "frames 2", "click Draw Canvas Box", "frames 2", "mouse 512 340", "press", "drag 530 330 5",
            "release", "frames 5", "drag 530 300 5", "press", "release", "frames 5", "scene" };
        string plain = Scene(Run(DrawSphere.Concat(box).ToArray()), 0);
        string inverted = Run(DrawSphere.Concat(new[] { "click #75", "frames 3", "screen" }).Concat(box).ToArray());
        Assert.Contains("\"Canvas_Box_Prefab\" active tag Untagged layer 0 pos (0.245,1.101,-1.298)", plain);
        Assert.Contains("Toggle \"\" style toggle value on at (996,463", inverted);
        Assert.Contains("\"Canvas_Box_Prefab\" active tag Untagged layer 0 pos (0.283,0.037,0.968)", Scene(inverted, 0));
    }

    [Fact]
    public void LightingBarIsATubeAlongTheLinesAndSwitchesToTruss()
    {
        // Two lines dragged, (-2,0,0)-(2,0,0)-(2,0,2), then a double click (one idle frame between
        // its presses and releases, as at a real frame rate).
        string output = Run("click Lighting Tools", "frames 2", "click Draw Lighting Bar", "frames 2", "mouse 444 350", "press",
            "drag 580 350 10", "release", "frames 30", "press", "drag 574 322 10", "release", "frames 30",
            "mouse 300 500", "frames 1", "press", "frames 1", "release", "frames 1", "press", "frames 1", "release", "frames 5",
            "scene", "mouse 1000 350", "frames 2", "screen", "click Standard Bar", "frames 2", "screen", "click #74:1",
            "frames 30", "mouse 300 200", "press", "release", "frames 3", "scene", "screen");
        string made = Scene(output, 1);
        Assert.Contains("\"Lighting_Bar_Prefab\" active tag Untagged layer 0 pos (1.006,0.02,0.509)", made);
        Assert.Contains("components: MeshFilter, MeshRenderer, MeshCollider, Lighting_Bar", made);
        Assert.Contains("mesh \"Lighting_Bar_Mesh\" vertices 66 triangles [56,0]", made);
        Assert.Contains("W : 4.041m , H : 0.04m , D : 2.055m", Screen(output, 1));
        Assert.Contains("item 1 \"Triangular Truss\"", output);
        Assert.Contains("mesh \"Lighting_Bar_Mesh\" vertices 218 triangles [168,16]", Scene(output, 2));
        string last = Screen(output, 0);
        Assert.Contains("Button \"Triangular Truss\" style ListDropButton", last);
        Assert.Contains("W : 4.171m , H : 0.265m , D : 2.185m", last);
    }

    // The venue of VenueOutlineHasFloorWallsAndCeilingAndRebuildsWithHeight, 4.031 wide and 2.418 high.
    static readonly string[] DrawVenue = new[] { "click Venue Tools", "frames 2", "click Draw Venue Outline", "frames 2" }
        .Concat(Click(437, 384)).Concat(Click(587, 384)).Concat(Click(574, 322)).Concat(Click(450, 322))
        .Concat(new[] { "dblclick 450 322", "frames 5", "drag 450 250 10", "press", "release", "frames 5" }).ToArray();

    [Fact]
    public void SizeFieldsKeepTheOldValueForTextThatIsNoNumber()
    {
        // Stage, venue and sphere: a width of "1..2" changes nothing, a width of 3 after it applies.
        foreach ((string[] draw, int field) in new[] { (DrawL, 70), (DrawVenue, 70), (DrawSphere, 67) })
        {
            string output = Run(draw.Concat(new[] { "mouse 1000 350", "frames 2", $"field {field} 1..2", "frames 2", "key Return", "frames 3", "screen",
                $"field {field} 3", "frames 2", "key Return", "frames 3", "screen" }).ToArray());
            Assert.DoesNotContain("Exception", output);
            Assert.Contains("W : 4.0", Screen(output, output.Split("gui SPACE_GUI").Length - 2));
            Assert.Contains("W : 3m", Screen(output, 0));
        }
    }

    [Fact]
    public void SizeFieldsUnderACommaLocaleReadTheDotsTheyShow()
    {
        string Local(string[] draw, params string[] lines) => Planner.RunIn("de_DE.UTF-8", Planner.NewDataFolder(), Open.Concat(draw).Concat(lines).ToArray());
        // Venue: a typed height, then the x scale of 2 accepted into the width.
        string venue = Local(DrawVenue, "mouse 1000 350", "frames 2", "field 68 2.5", "frames 2", "key Return", "frames 3", "screen",
            "mouse 900 150", "frames 2", "field 51 2", "frames 2", "key Return", "frames 5", "mouse 1000 350", "frames 2", "click Accept Scale", "frames 5", "screen");
        Assert.Contains("W : 4,031m , H : 2,5m", Screen(venue, 1));
        Assert.Contains("TextField style TextField value \"4.031\"", Screen(venue, 1));
        Assert.Contains("W : 8,062m , H : 2,5m", Screen(venue, 2));
        string stage = Local(DrawL, "mouse 1000 350", "frames 2", "field 68 0.5", "frames 2", "key Return", "frames 3", "screen");
        Assert.Contains("H : 0,5m", Screen(stage, 1));
        string sphere = Local(DrawSphere, "field 73 0.5", "frames 2", "key Return", "frames 3", "screen");
        Assert.Contains("Hemisphere: 0,5", Screen(sphere, 0));
        string box = Local(new[] { "click Set Tools", "frames 2", "click Draw Canvas Box", "frames 2" }.Concat(DrawBox).ToArray(),
            "mouse 1000 350", "frames 2", "field 65 0.5", "frames 2", "key Return", "frames 3", "screen");
        Assert.Contains("Height : 0,5", Screen(box, 0));
    }

    // A bar dragged from (-2,0,0) through the given pixels and finished by a double click, its settings window under the pointer.
    static string[] DrawBar(params string[] ends)
    {
        var lines = new List<string> { "click Lighting Tools", "frames 2", "click Draw Lighting Bar", "frames 2", "mouse 444 350" };
        foreach (string end in ends)
            lines.AddRange(new[] { "press", "drag " + end + " 10", "release", "frames 30" });
        lines.AddRange(new[] { "mouse 300 500", "frames 1", "press", "frames 1", "release", "frames 1", "press", "frames 1", "release", "frames 5",
            "mouse 1000 350", "frames 2" });
        return lines.ToArray();
    }

    [Fact]
    public void LightingBarAlongOneAxisTakesADepthAndATypeChange()
    {
        // One line along x: its depth is 0 and stays so (a typed depth has nothing to stretch); the truss is built.
        string output = Run(DrawBar("580 350").Concat(new[] { "field 71 3", "frames 2", "key Return", "frames 3", "click Standard Bar", "frames 2",
            "click #74:1", "frames 30", "mouse 300 200", "press", "release", "frames 3", "scene", "mouse 1000 350", "frames 2", "screen" }).ToArray());
        Assert.Contains("mesh \"Lighting_Bar_Mesh\" vertices 142 triangles [108,8]", Scene(output, 0));
        Assert.Contains("W : 4.013m , H : 0.265m , D : 0.298m", Screen(output, 0));
        Assert.Contains("Label \"Depth : 0\"", Screen(output, 0));
    }

    [Fact]
    public void LightingBarTypedSizesAreReadWithADecimalPoint()
    {
        // A width that is no number is left unapplied; the depth typed beside it is applied.
        string[] typed = DrawBar("580 350", "574 322").Concat(new[] { "field 69 2..5", "field 71 3", "frames 2", "key Return", "frames 3",
            "mouse 1000 350", "frames 2", "screen" }).ToArray();
        string output = Run(typed);
        Assert.DoesNotContain("FormatException", output);
        Assert.Contains("Label \"Depth : 3\"", Screen(output, 0));
        // Under a comma-decimal locale 2.5 is still two and a half.
        output = Planner.RunIn("de_DE.UTF-8", Planner.NewDataFolder(), Open.Concat(DrawBar("580 350", "574 322"))
            .Concat(new[] { "field 69 2.5", "frames 2", "key Return", "frames 3", "mouse 1000 350", "frames 2", "screen" }).ToArray());
        Assert.Contains("Label \"Width : 2,5\"", Screen(output, 0));
        Assert.Contains("W : 2,519m , H : 0,04m , D : 2,055m", Screen(output, 0));
    }

    [Fact]
    public void TypedSizesReadTheirDecimalPointUnderACommaLocale()
    {
        // Under a comma-decimal locale the panels show and read their numbers with a point: 5.5 is
        // five and a half, not 55 (clamped to 50), and 0.25 is not 25 (clamped to 20).
        string raked = Planner.RunIn("de_DE.UTF-8", Planner.NewDataFolder(), Open.Concat(new[] { "click Venue Tools", "frames 2",
            "click Draw Raked Seating", "frames 2", "mouse 392 403", "press", "drag 597 299 10", "release", "frames 5", "drag 599 259 10",
            "press", "release", "frames 5", "mouse 1000 350", "frames 2", "screen", "field 72 5.5", "frames 2", "key Return", "frames 3",
            "scene", "screen" }).ToArray());
        Assert.Contains("TextField style TextField value \"6.03\"", Screen(raked, 1));
        Assert.Contains("mesh \"Raked_Seating_Mesh\" vertices 1064 triangles [10,42,160,160,160]", Scene(raked, 0));
        Assert.Contains("W : 5,5m , H : 2,446m , D : 7,022m", Screen(raked, 2));
        string grid = Planner.RunIn("de_DE.UTF-8", Planner.NewDataFolder(), Open.Concat(new[] { "click Venue Tools", "frames 2",
            "click Draw Stage", "frames 2", "mouse 900 200", "frames 2", "field 50 0.25", "frames 2", "key Return", "frames 3",
            "mouse 300 500", "frames 2", "press 1", "release 1", "frames 5", "click Draw Stage", "frames 2", "mouse 900 200", "frames 2",
            "screen" }).ToArray());
        Assert.Contains("50 TextField style textfield value \"0.25\"", grid);
    }

    [Fact]
    public void StageDrawnWithSnapTakesTheSnappedHeight()
    {
        // Snap to the 0.5 grid: the corners and the dragged height (~0.99) land on it.
        string output = Run(DrawL.Take(4).Concat(new[] { "click #24", "frames 2" }).Concat(DrawL.Skip(4))
            .Concat(new[] { "mouse 990 350", "frames 2", "screen" }).ToArray());
        Assert.Contains("Snap Settings : Enabled", output);
        Assert.Contains("W : 4m , H : 1m , D : 4m", Screen(output, 0));
    }

    [Fact]
    public void StageCornersTypedInTheDrawPanelAreAddedWithOK()
    {
        // Three corners typed as X/Z positions, each added with OK, then a double click closes the stage.
        string output = Run(new[] { "click Venue Tools", "frames 2", "click Draw Stage", "frames 2", "mouse 900 200", "frames 2",
            "field 43 -2", "field 45 -2", "frames 2", "click OK", "frames 5", "field 43 2", "frames 2", "click OK", "frames 5",
            "field 45 2", "frames 2", "click OK", "frames 5", "dblclick 450 322", "frames 5", "drag 450 294 10", "press", "release", "frames 5", "scene" });
        Assert.Contains("\"Stage_Prefab\" active tag Untagged layer 0 pos (0.667,0,0)", Scene(output, 0));
        Assert.Contains("mesh \"Stage_Mesh\" vertices 18 triangles [1,7]", Scene(output, 0));
    }
}
