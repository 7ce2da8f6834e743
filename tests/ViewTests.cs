// J17-J22: orbit/pan/zoom/focus, view cube, double-click and group select, move/rotate/scale, walkthrough.
// The main camera starts at (0,8,-16) looking at the origin; pixel positions below are where the
// scene points named beside them fall on the 1024 x 700 screen seen from there.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

/// <summary>
/// Each test starts a new process on a fresh data folder, prints scene or screen dumps, and reads
/// them back with Get and Screens. Values are compared as printed decimals, either exactly or
/// within the tolerances given to Near.
/// </summary>
public class ViewTests
{
    /// <summary>
    /// Creates the project MyShow whose "Project:MyShow" root Get searches below.
    /// </summary>
    static readonly string[] Open = { "click Start Application", "frames 1", "click Create New", "frames 1", "field 43 MyShow", "click Create", "frames 5" };

    // The shipped library crate, inserted and selected at (0,0.5,0).
    static readonly string[] Crate = { "click Show Main Menu", "frames 10", "click file", "frames 10", "click Insert Library Model", "frames 5", "click LibImageButton", "frames 10" };

    // Two canvas boxes, A around (-3,0,0) and B around (3,0,0), each about 2 x 1.2 x 2.
    static readonly string[] Boxes = {
        "click Set Tools", "frames 2",
        "click Draw Canvas Box", "frames 2", "mouse 369 366", "frames 1", "press", "drag 447 336 4", "release", "frames 1", "drag 447 300 4", "press", "frames 1", "release", "frames 3",
        "click Draw Canvas Box", "frames 2", "mouse 583 366", "frames 1", "press", "drag 641 336 4", "release", "frames 1", "drag 641 300 4", "press", "frames 1", "release", "frames 3" };

    /// <summary>
    /// Button 1 is pressed and released twice at (512,600), below where the boxes are drawn, as a
    /// right double click. It prints no screen, so callers add their own.
    /// </summary>
    static readonly string[] ClearByRightDoubleClick = { "mouse 512 600", "press 1", "release 1", "press 1", "release 1", "frames 3" };

    /// <summary>
    /// A fresh data folder per call keeps each test's project separate, and the parts are joined in
    /// order into one script.
    /// </summary>
    static string Run(params IEnumerable<string>[] parts) => Planner.Run(Planner.NewDataFolder(), parts.SelectMany(p => p).ToArray());

    static string[] S(params string[] lines) => lines;

    // The screens printed, in order (each starts with the tool box window of an open project).
    static string[] Screens(string output) => Regex.Split(output, "^window 3 ", RegexOptions.Multiline).Skip(1).ToArray();

    // "pos", "rot" or "scale" of the last printed object of that name (below the project root for project objects).
    static float[] Get(string output, string name, string what)
    {
        // A line matches when, after its indentation, it starts with the quoted name followed by a
        // space.
        MatchCollection ms = Regex.Matches(output, "^ *\"" + Regex.Escape(name) + "\" .*$", RegexOptions.Multiline);
        // The whole output is the failure message, so a missing object shows everything that was
        // printed.
        Assert.True(ms.Count > 0, name + " not in:\n" + output);
        string line = ms[ms.Count - 1].Value;
        // When a project root has been printed, its last occurrence becomes the start of a second
        // search.
        int p = output.LastIndexOf("\"Project:MyShow\"");
        // Main Camera and Cam Target skip that search and keep the last match in the whole output.
        if (p >= 0 && name != "Main Camera" && name != "Cam Target")
        {
            // Regex.Match takes the first match after the last project root, which is the first
            // object of that name below it rather than the last.
            Match m = Regex.Match(output.Substring(p), "^ *\"" + Regex.Escape(name) + "\" .*$", RegexOptions.Multiline);
            if (m.Success) line = m.Value;
        }
        // Reads the three numbers in brackets after the key, so "pos (1.5,0.5,0)" gives 1.5, 0.5
        // and 0. Only digits, minus signs and points are accepted, so a value printed with a
        // decimal comma would not match.
        Match v = Regex.Match(line, what + @" \(([-0-9.]+),([-0-9.]+),([-0-9.]+)\)");
        Assert.True(v.Success, line);
        return new[] { F(v.Groups[1].Value), F(v.Groups[2].Value), F(v.Groups[3].Value) };
    }

    /// <summary>
    /// The invariant culture reads "0.5" as one half whatever the locale of the machine running the
    /// tests.
    /// </summary>
    static float F(string s) => float.Parse(s, CultureInfo.InvariantCulture);

    /// <summary>
    /// The default tolerance is 0.05, and the message gives both values.
    /// </summary>
    static void Near(float expected, float actual, float tol = 0.05f) => Assert.True(Math.Abs(expected - actual) <= tol, "expected " + expected + " got " + actual);

    /// <summary>
    /// Straight-line distance between two points.
    /// </summary>
    static float Dist(float[] a, float[] b) => (float)Math.Sqrt((a[0] - b[0]) * (a[0] - b[0]) + (a[1] - b[1]) * (a[1] - b[1]) + (a[2] - b[2]) * (a[2] - b[2]));

    [Fact]
    public void J17_DragOrbitsCtrlDragPansWheelZoomsAndFFocusesTheSelection()
    {
        string o = Run(Open, Crate,
            S("mouse 200 150", "press", "drag 300 150 10", "release", "frames 60", "scene"),
            S("hold LeftControl", "press", "drag 200 150 10", "release", "let LeftControl", "frames 30", "scene"),
            S("wheel 0.1", "frames 100", "scene"),
            S("key F", "frames 150", "scene"));
        // Text before the first "Prefabs" inactive line is dropped, and what remains gives one
        // piece per printed scene, four here.
        string[] scenes = o.Split("\"Prefabs\" inactive").Skip(1).ToArray();
        Assert.Equal(4, scenes.Length);
        // Orbit: 100 px to the right turns the camera 40 degrees about the target, at the same distance.
        Near(40, Get(scenes[0], "Main Camera", "rot")[1], 0.5f);
        Near(0, Dist(Get(scenes[0], "Cam Target", "pos"), new float[3]));
        // 17.889 is the starting distance: the camera at (0,8,-16) is sqrt(8*8 + 16*16) =
        // sqrt(320), about 17.889, from the origin.
        Near(17.889f, Dist(Get(scenes[0], "Main Camera", "pos"), new float[3]), 0.1f);
        // Pan: the target moves, the view direction stays.
        float[] target = Get(scenes[1], "Cam Target", "pos");
        // Requiring more than 1 m from the origin rules out a pan that moved nothing.
        Assert.True(Dist(target, new float[3]) > 1, scenes[1]);
        // The yaw is still 40 degrees after the pan.
        Near(40, Get(scenes[1], "Main Camera", "rot")[1], 0.5f);
        // Zoom: one notch brings the camera a fifth nearer.
        Near(17.889f * 0.8f, Dist(Get(scenes[2], "Main Camera", "pos"), target), 0.1f);
        // F: the target flies to the selected crate.
        Near(0, Dist(Get(scenes[3], "Cam Target", "pos"), new float[] { 0, 0.5f, 0 }), 0.01f);
    }

    [Fact]
    public void J18_ClickingTheViewCubeTopTurnsTheCameraToLookDown()
    {
        // The cube's viewport is the bottom-left corner; its top face shows above the centre.
        string o = Run(Open, S("mouse 51 629", "frames 1", "press", "release", "frames 60", "scene"));
        // The camera ends straight above the origin at the same distance of 17.889, pitched 90
        // degrees to look down. The exact equality relies on the printed decimals.
        Assert.Equal(new float[] { 0, 17.889f, 0 }, Get(o, "Main Camera", "pos"));
        Near(90, Get(o, "Main Camera", "rot")[0], 0.01f);
    }

    [Fact]
    public void J19_DoubleClickSelectsCtrlAddsAltRemovesRightDoubleClickClears()
    {
        // Double-clicks select A, then Ctrl adds B, Alt removes A, and the right double click
        // clears the selection. The labels -3.01 and 2.99 are the x of the single selected box,
        // and W : 7.999m spans both boxes, from about -4 to 4.
        string o = Run(Open, Boxes,
            S("dblclick 409 340", "frames 3", "screen"),
            S("hold LeftControl", "dblclick 615 340", "let LeftControl", "frames 3", "screen"),
            S("hold LeftAlt", "dblclick 409 340", "let LeftAlt", "frames 3", "screen"),
            ClearByRightDoubleClick, S("screen"));
        string[] s = Screens(o);
        Assert.Equal(4, s.Length);
        Assert.Contains("Transform Single", s[0]);
        Assert.Contains("Label \"-3.01\" style TextField", s[0]);
        Assert.Contains("Canvas Box Settings", s[0]);
        Assert.Contains("Transform Group", s[1]);
        Assert.Contains("W : 7.999m", s[1]);
        Assert.DoesNotContain("Canvas Box Settings", s[1]);
        Assert.Contains("Transform Single", s[2]);
        Assert.Contains("Label \"2.99\" style TextField", s[2]);
        Assert.Contains("Canvas Box Settings", s[2]);
        // With nothing selected, neither window 90 nor the box settings are printed.
        Assert.DoesNotContain("window 90 ", s[3]);
        Assert.DoesNotContain("Canvas Box Settings", s[3]);
    }

    [Fact]
    public void J20_GroupSelectTakesWhatTheRectangleEnclosesCtrlAddsAltRemoves()
    {
        // The rectangle from (330,250) to (680,420) holds both boxes. aroundA stops at x 480 and
        // so holds A only.
        string[] around = { "click Group Select", "frames 2", "mouse 330 250", "frames 1", "press", "drag 680 420 5", "release", "frames 5", "screen" };
        string[] aroundA = { "click Group Select", "frames 2", "mouse 330 250", "frames 1", "press", "drag 480 420 5", "release", "frames 5", "screen" };
        // LeftControl is pressed after the mouse button goes down but before the drag, so it is
        // held when the release ends the rectangle.
        string[] addB = { "click Group Select", "frames 2", "mouse 540 250", "frames 1", "press", "hold LeftControl", "drag 680 420 5", "release", "let LeftControl", "frames 5", "screen" };
        string[] removeA = { "click Group Select", "frames 2", "mouse 330 250", "frames 1", "press", "hold LeftAlt", "drag 480 420 5", "release", "let LeftAlt", "frames 5", "screen" };
        // The right double click clears the two-box selection before aroundA. The four screens
        // therefore read both boxes, A, both again after Ctrl adds B, and B after Alt takes A
        // away.
        string o = Run(Open, Boxes, around, ClearByRightDoubleClick, aroundA, addB, removeA);
        string[] s = Screens(o);
        Assert.Equal(4, s.Length);
        Assert.Contains("Transform Group", s[0]);
        Assert.Contains("W : 7.999m", s[0]);
        Assert.Contains("Transform Single", s[1]);
        Assert.Contains("Label \"-3.01\" style TextField", s[1]);
        Assert.Contains("Transform Group", s[2]);
        Assert.Contains("W : 7.999m", s[2]);
        Assert.Contains("Transform Single", s[3]);
        Assert.Contains("Label \"2.99\" style TextField", s[3]);
    }

    [Fact]
    public void J20_ARectangleOverPartOfAnObjectLeavesItOut()
    {
        // Starting at x 400, the rectangle misses the left part of A, which was drawn from x 369,
        // so A is not selected.
        string o = Run(Open, Boxes, ClearByRightDoubleClick,
            S("click Group Select", "frames 2", "mouse 400 250", "frames 1", "press", "drag 480 420 5", "release", "frames 5", "screen"));
        Assert.DoesNotContain("window 90 ", Screens(o).Last());
    }

    [Fact]
    public void J21_ScaleDragsOnAPlaneAndOnTheCentreAverageTheirAxes()
    {
        // The XZ plane handle dragged 1 m along x and 1 m along z scales x and z as a 1 m axis drag does.
        string plane = Run(Open, Crate, S("key F4", "frames 3", "mouse 563 313", "frames 1", "press", "drag 591 301 5", "release", "frames 3", "scene"));
        float[] p = Get(plane, "Crate_Lib_Prefab", "scale");
        Near(2, p[0]);
        // The plane drag leaves scale y at exactly 1.
        Assert.Equal(1, p[1]);
        Near(2, p[2]);
        // The centre dragged 1 m to the right: the mean of (1,0,0) on all three axes.
        string centre = Run(Open, Crate, S("key F4", "frames 3", "mouse 512 335", "frames 1", "press", "drag 546 335 5", "release", "frames 3", "scene"));
        float[] c = Get(centre, "Crate_Lib_Prefab", "scale");
        // A drag of (1,0,0) averaged over three axes is 1/3, so each axis goes from 1 to about
        // 1.333.
        Near(1.333f, c[0]);
        Near(1.333f, c[1]);
        Near(1.333f, c[2]);
    }

    [Fact]
    public void J21_TypedValuesApplyOnReturnAndAnObjectFarOutStillScales()
    {
        // The asserts below tie the values typed into fields 43, 48 and 52 to position x 40,
        // rotation y 45 and scale y 2.
        string o = Run(Open, Crate,
            S("mouse 900 150", "frames 2", "field 43 40", "field 48 45", "field 52 2", "frames 2", "key Return", "frames 5", "scene"),
            // Fly to it, then drag its X scale box 1 m out.
            S("field 48 0", "field 52 1", "frames 2", "key Return", "frames 5", "mouse 512 600", "frames 1", "key F", "frames 200", "key F4", "frames 3"),
            S("mouse 622 350", "frames 1", "press", "drag 636 350 5", "release", "frames 3", "scene"));
        string[] scenes = o.Split("\"Prefabs\" inactive").Skip(1).ToArray();
        Assert.Equal(new float[] { 40, 0.5f, 0 }, Get(scenes[0], "Crate_Lib_Prefab", "pos"));
        Assert.Equal(new float[] { 0, 45, 0 }, Get(scenes[0], "Crate_Lib_Prefab", "rot"));
        Assert.Equal(new float[] { 1, 2, 1 }, Get(scenes[0], "Crate_Lib_Prefab", "scale"));
        // After F flies the camera to the crate 40 m out, the drag still doubles its X scale.
        Near(2, Get(scenes[1], "Crate_Lib_Prefab", "scale")[0]);
    }

    [Fact]
    public void J21_WorldFrameKeepsTheGizmoSquareAndMovesAlongWorldX()
    {
        string o = Run(Open, Crate,
            S("mouse 900 150", "frames 2", "field 48 45", "frames 1", "key Return", "frames 3", "scene"),
            S("click Local Transform", "frames 3", "screen"),
            S("mouse 598 335", "frames 1", "press", "drag 666 335 5", "release", "frames 3", "scene"));
        string[] scenes = o.Split("\"Prefabs\" inactive").Skip(1).ToArray();
        // In the local frame the gizmo turns with the crate's 45-degree yaw.
        Near(45, Get(scenes[0], "Gizmo(Clone)", "rot")[1], 0.01f);
        Assert.Contains("Transform Single : World", Screens(o).Last());
        Assert.Equal(new float[] { 0, 0, 0 }, Get(scenes[1], "Gizmo(Clone)", "rot"));
        // In the world frame the drag moves the crate only along world x, to about 1.98, with z
        // exactly 0 and the yaw kept at 45.
        float[] pos = Get(scenes[1], "Crate_Lib_Prefab", "pos");
        Near(1.98f, pos[0]);
        Assert.Equal(0, pos[2]);
        Near(45, Get(scenes[1], "Crate_Lib_Prefab", "rot")[1], 0.01f);
    }

    [Fact]
    public void J21_SnapLandsMovesOnTheGridAndTurnsOnTheAngle()
    {
        string o = Run(Open, Crate,
            S("click Snap (Off)", "frames 2", "mouse 598 335", "frames 1", "press", "drag 658 335 5", "release", "frames 3", "scene"),
            // The gizmo now stands at (1.5,0.5,0): its Y grip at (3.76,0.5,2.26), dragged round about 87 degrees.
            S("key F3", "frames 2", "mouse 621 305", "frames 1", "press", "drag 490 304 8", "release", "frames 3", "scene"));
        string[] scenes = o.Split("\"Prefabs\" inactive").Skip(1).ToArray();
        Assert.Equal(new float[] { 1.5f, 0.5f, 0 }, Get(scenes[0], "Crate_Lib_Prefab", "pos"));
        // The rotation drag lands exactly on 275 degrees.
        Assert.Equal(new float[] { 0, 275, 0 }, Get(scenes[1], "Crate_Lib_Prefab", "rot"));
    }

    [Fact]
    public void J22_WalkerStandsAboveTheClickedSurfaceAndReturnBringsTheEditorCameraBack()
    {
        // The double click at (512,325) hits the crate's top, and the walker is asserted to stand
        // at y 2.8, which is 1.8 above that surface.
        string o = Run(Open, Crate,
            S("click Walkthrough", "frames 2", "dblclick 512 325", "frames 5", "screen", "scene"),
            S("click Return To Scene View", "frames 5", "scene"));
        string[] scenes = o.Split("\"Prefabs\" inactive").Skip(1).ToArray();
        // The crate's top is at y 1.
        Near(2.8f, Get(scenes[0], "Walker(Clone)", "pos")[1], 0.001f);
        Assert.Contains("Return To Scene View", o);
        // While walking, Main Camera's Camera is disabled, and an object named "Camera", tagged
        // MainCamera, carries an enabled Camera.
        Assert.Matches("\"Main Camera\" active.*\\n  components: Camera \\(disabled\\), CameraOrbit", scenes[0]);
        Assert.Matches("\\n  \"Camera\" active tag MainCamera[^\\n]*\\n    components: Camera\\n", scenes[0]);
        // After Return the walker is gone and Main Camera's Camera is enabled again.
        Assert.DoesNotContain("Walker(Clone)", scenes[1]);
        Assert.Matches("\"Main Camera\" active.*\\n  components: Camera, CameraOrbit", scenes[1]);
    }

    [Fact]
    public void J22_WWalksTheWalkerAlongItsFacingAndTheMouseTurnsIt()
    {
        // The walker is placed by a double click at (408,320), over box A.
        string o = Run(Open, Boxes,
            S("click Walkthrough", "frames 2", "dblclick 408 320", "frames 5", "scene"),
            S("hold W", "frames 50", "let W", "frames 1", "scene", "mouse 458 320", "frames 2", "scene"));
        string[] scenes = o.Split("\"Prefabs\" inactive").Skip(1).ToArray();
        float[] at = Get(scenes[0], "Walker(Clone)", "pos"), walked = Get(scenes[1], "Walker(Clone)", "pos");
        // Facing +z, about a second at a walking pace, at the same height.
        Assert.Equal(new float[] { 0, 0, 0 }, Get(scenes[1], "Walker(Clone)", "rot"));
        // Holding W for 50 frames keeps x and height exactly and moves the walker 1 to 2 m along
        // z.
        Assert.Equal(at[0], walked[0]);
        Assert.Equal(at[1], walked[1]);
        Assert.InRange(walked[2] - at[2], 1, 2);
        // Moving the mouse 50 px to the right of the double click, from 408 to 458, turns the
        // walker to 75 degrees, which is 1.5 degrees a pixel.
        Near(75, Get(scenes[2], "Walker(Clone)", "rot")[1], 0.01f);
    }

    [Fact]
    public void J20_GroupSelectSwapsEachFigureRedControlForItsControls()
    {
        // Two figures side by side; the rectangle holds both red controls and none of the others.
        string[] figure(int x) => S("click Figure Tools", "frames 1", "click Draw Figure", "frames 1", "mouse " + x + " 380", "frames 3", "dblclick " + x + " 380", "frames 3");
        // The figures are drawn at x 450 and x 560. The right double click clears the selection
        // before the rectangle from (440,341) to (570,356) is dragged.
        string o = Run(Open, figure(450), figure(560), ClearByRightDoubleClick,
            S("click Group Select", "frames 2", "mouse 440 341", "frames 1", "press", "drag 570 356 5", "release", "frames 5", "screen"));
        // The ten body controls, the first figure's right hand to the second's left hand.
        Assert.Contains("W : 4.304m , H : 1.75m , D : 0.15m", Screens(o).Last());
    }

    [Fact]
    public void J21_TypedTextThatDoesNotParseLeavesTheOtherFieldsToApply()
    {
        // "1..5" and 99999999999 are typed together with a valid 2, and the valid field still
        // applies, giving scale y 2.
        string o = Run(Open, Crate, S("mouse 900 150", "frames 2", "field 43 1..5", "field 63 99999999999", "field 52 2", "frames 2", "key Return", "frames 5", "scene", "screen"));
        Assert.Equal(new float[] { 1, 2, 1 }, Get(o, "Crate_Lib_Prefab", "scale"));
        // The fields that fail to parse print back as "0" and "10".
        Assert.Contains("43 TextField style TextField value \"0\"", o);
        Assert.Contains("63 TextField style TextField value \"10\"", o);
        // A comma-decimal locale reads the typed point as a decimal point too.
        string de = Planner.RunIn("de_DE.UTF-8", Planner.NewDataFolder(), Open.Concat(Crate).Concat(S("mouse 900 150", "frames 2", "field 52 1.5", "frames 2", "key Return", "frames 5", "scene")).ToArray());
        // Under de_DE, the typed "1.5" still sets scale y to 1.5.
        Assert.Equal(new float[] { 1, 1.5f, 1 }, Get(de, "Crate_Lib_Prefab", "scale"));
    }
}
