// The shell jobs J11-J16 (preferences, about and help, help sidebar, undo and redo, delete/cut/copy/paste,
// house lights), each through the started program and an input script.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

/// <summary>
/// Each test joins script pieces into one input list, runs the program once or twice on a data
/// folder from Planner.NewDataFolder, and checks the returned text: scene prints are cut apart with
/// Scenes and read with MainCameraBackground, Ambient and Root, and screen prints are cut apart at
/// "window 3 ".
/// </summary>
public class ShellTests
{
    /// <summary>
    /// The tests tell whether a colour took effect by comparing the camera background with this
    /// value, and they expect Default Values to bring it back.
    /// </summary>
    const string DefaultBackground = "(0.031,0.047,0.082,0.019)";

    // Start Application, create the project "MyShow" and let it open.
    static readonly string[] NewProject = { "click Start Application", "frames 1", "click Create New", "frames 1", "field 43 MyShow", "click Create", "frames 5" };

    /// <summary>
    /// The pieces are flattened in the order given, so Run(d, {"a","b"}, {"c"}) sends "a", "b", "c"
    /// as one script.
    /// </summary>
    static string Run(string data, params string[][] parts) => Planner.Run(data, parts.SelectMany(p => p).ToArray());

    /// <summary>
    /// Thirty frames after each of the first two clicks let the opened menu appear before the next
    /// click looks for its item.
    /// </summary>
    static string[] Menu(string menu, string item) => new[] { "click Show Main Menu", "frames 30", "click " + menu, "frames 30", "click " + item, "frames 2" };

    /// <summary>
    /// Clicks at a bare screen point, for controls the script cannot reach by name, such as
    /// swatches and the picker's grid.
    /// </summary>
    static string[] Press(int x, int y) => new[] { "mouse " + x + " " + y, "press", "release", "frames 3" };

    // Preferences swatches and the colour picker's saturation/brightness grid, by where they are on screen.
    static readonly string[] BackgroundSwatch = Press(640, 211), AmbientSwatch = Press(640, 235);

    // Each `scene` print starts with the ambient light line.
    static List<string> Scenes(string output) =>
        output.Split("ambient light ").Skip(1).Select(s => "ambient light " + s).ToList();

    /// <summary>
    /// Takes the token after "camera background" on the second line below the "Main Camera" line; a
    /// failed match gives "", so a missing camera fails the comparisons instead of throwing.
    /// </summary>
    static string MainCameraBackground(string scene) =>
        Regex.Match(scene, "\"Main Camera\"[^\n]*\n[^\n]*\n  camera background (\\S+)").Groups[1].Value;

    /// <summary>
    /// The "^" anchor works because Scenes puts the "ambient light " prefix back at the start of
    /// every piece.
    /// </summary>
    static string Ambient(string scene) => Regex.Match(scene, "^ambient light (\\S+)").Groups[1].Value;

    // The lines of one root object ("Project:MyShow", "DeletedObjects", ...) in a scene print.
    static string Root(string scene, string name)
    {
        // The name must start a line in quotes, so objects nested under a root, which are
        // indented, are never taken for the root itself.
        int at = scene.IndexOf("\n\"" + name + "\"");
        // A missing root gives "", which makes the Contains checks false and the counts 0.
        if (at < 0) return "";
        // The root's lines end where the next unindented quoted line, the next root, begins, or at
        // the end of the print.
        int end = scene.IndexOf("\n\"", at + 1);
        return end < 0 ? scene.Substring(at) : scene.Substring(at, end - at);
    }

    /// <summary>
    /// Regex.Escape makes the brackets and parentheses in Crate match literally; matches are
    /// counted without overlap.
    /// </summary>
    static int Count(string text, string line) => Regex.Matches(text, Regex.Escape(line)).Count;

    [Fact]
    public void PreferencesApplyColoursLiveAndOkKeepsThemForTheNextStart()
    {
        string data = Planner.NewDataFolder();
        string output = Run(data, NewProject, Menu("edit", "Preferences"), new[] { "screen", "slide 47 5", "frames 2" },
            BackgroundSwatch, Press(540, 230), new[] { "scene", "click Apply", "frames 2" },
            AmbientSwatch, Press(480, 250), new[] { "click Apply", "frames 2" },
            Press(628, 295), Press(646, 348), Press(646, 377), new[] { "screen", "scene", "click OK", "frames 2" });
        // First start: every snapshot option but "Hide Gizmos" is off, as "Default Values" sets them.
        Assert.Matches(@"Toggle """" style toggle value off at \(634,338,", output);
        // scenes[0] is printed after a colour is picked but before Apply; scenes[1] comes after
        // the ambient Apply and the three option presses.
        List<string> scenes = Scenes(output);
        string live = MainCameraBackground(scenes[0]), ambient = Ambient(scenes[1]);
        // The background already differs before Apply, so picking a colour alone changes the
        // camera.
        Assert.NotEqual(DefaultBackground, live);
        Assert.Equal(live, MainCameraBackground(scenes[1]));
        Assert.NotEqual("(0.031,0.031,0.063,1)", ambient);
        Assert.Contains("Double Click Speed : 0.5", output);
        string prefs = File.ReadAllText(Path.Combine(data, "PlayerPrefs.txt"));
        // Parsed with the invariant culture and compared to three decimals, because the saved text
        // may carry more digits than 0.5.
        Assert.Equal(0.5, double.Parse(Regex.Match(prefs, "DoubleClickSpd\t(\\S+)").Groups[1].Value, CultureInfo.InvariantCulture), 3);
        Assert.Contains("TBOSS\t1", prefs);
        Assert.Contains("ShowStartMenu\t0", prefs);

        // The second run uses the same data folder, so it starts from the PlayerPrefs.txt that OK
        // wrote.
        string next = Run(data, new[] { "frames 3", "screen", "scene", "click MyShow", "frames 10" }, Menu("edit", "Preferences"), new[] { "screen" });
        Assert.DoesNotContain("Start Application", next);      // no start guide: the project list comes up at once
        Assert.Contains("Create New", next);
        Assert.Equal(live, MainCameraBackground(Scenes(next)[0]));
        Assert.Equal(ambient, Ambient(Scenes(next)[0]));
        Assert.Contains("Label \"Quality : Fantastic\"", next);   // the quality level chosen before
    }

    [Fact]
    public void PreferencesCancelRestoresWhatWasThereAndDefaultValuesResets()
    {
        string data = Planner.NewDataFolder();
        string output = Run(data, NewProject, Menu("edit", "Preferences"), BackgroundSwatch, Press(540, 230),
            new[] { "click Apply", "frames 2", "click OK", "frames 2", "scene" },
            Menu("edit", "Preferences"), BackgroundSwatch, Press(440, 320), new[] { "click Apply", "frames 2", "scene", "click Cancel", "frames 2", "scene" },
            Menu("edit", "Preferences"), new[] { "click Default Values", "frames 2", "scene" });
        // scenes[0] is after Apply and OK; scenes[1] is after a second colour is applied;
        // scenes[2] is after Cancel; scenes[3] is after Default Values.
        List<string> scenes = Scenes(output);
        string kept = MainCameraBackground(scenes[0]);
        Assert.NotEqual(DefaultBackground, kept);
        Assert.NotEqual(kept, MainCameraBackground(scenes[1]));
        // Cancel goes back to the colour the dialog opened with, even though the second colour had
        // been applied.
        Assert.Equal(kept, MainCameraBackground(scenes[2]));
        Assert.Equal(DefaultBackground, MainCameraBackground(scenes[3]));
        // The trailing newline makes the match exact, and 0.031 is the red channel of
        // DefaultBackground, so the reset is already in the file.
        Assert.Contains("BGr\t0.031\n", File.ReadAllText(Path.Combine(data, "PlayerPrefs.txt")));
    }

    [Fact]
    public void ColourPickerCancelPutsTheColourBack()
    {
        string output = Run(Planner.NewDataFolder(), NewProject, Menu("edit", "Preferences"), BackgroundSwatch, Press(540, 230),
            new[] { "scene" }, Press(553, 488), new[] { "scene", "screen" },   // the picker's own Cancel
            BackgroundSwatch, Press(540, 230), new[] { "click Apply", "frames 2" }, BackgroundSwatch, Press(553, 488), new[] { "scene", "screen" });
        // scenes[0] is after picking, scenes[1] after the picker's Cancel, and scenes[2] after the
        // same pick, an Apply, and a Cancel with no new pick.
        List<string> scenes = Scenes(output);
        Assert.NotEqual(DefaultBackground, MainCameraBackground(scenes[0]));
        Assert.Equal(DefaultBackground, MainCameraBackground(scenes[1]));
        Assert.Equal(MainCameraBackground(scenes[0]), MainCameraBackground(scenes[2]));   // Cancel after an Apply keeps the applied colour
        Assert.Contains("Preferences:", output.Substring(output.LastIndexOf("ambient light")));   // the preferences stay open
    }

    [Fact]
    public void AboutScrollsTheCreditsAndHelpOpensTheAddresses()
    {
        string output = Run(Planner.NewDataFolder(), NewProject, Menu("help", "About Space"),
            new[] { "screen", "frames 300", "screen", "click Close Window", "frames 2", "screen" },
            Menu("help", "User Guide"), new[] { "click Website", "click Video Tutorials", "click Update", "frames 2" });
        // The credits label is checked in the first and last pieces that contain it; the last
        // piece comes after Close Window.
        string[] screens = output.Split("window 3 ");
        string credits = "Label \"SPACE\" style title at ";
        // At first the title's line ends in "hidden". After 300 frames, the line ends at the
        // closing parenthesis of its position, so the title has scrolled into view.
        Assert.Matches(Regex.Escape(credits) + "[^\n]* hidden\n", screens.First(s => s.Contains(credits)));
        Assert.Matches(Regex.Escape(credits) + "[^\n]*\\)\n", screens.Last(s => s.Contains(credits)));
        Assert.DoesNotContain("Close Window", screens.Last());
        Assert.Contains("OpenURL: http://www.sceneplanner.example/download/userguide.pdf\n", output);
        Assert.Contains("OpenURL: http://www.sceneplanner.example\n", output);
        Assert.Contains("OpenURL: http://www.youtube.com/examplechannel\n", output);
        // The query is built from FileIO.AppVersion and FileIO.OS, so the expected text follows
        // whatever those give.
        Assert.Contains("OpenURL: http://www.sceneplanner.example/download/index.php?ver=" + FileIO.AppVersion + "&platform=" + FileIO.OS + "\n", output);
    }

    [Fact]
    public void HelpSidebarShowsTitleCommandAndKeyHelpAndKeepsThem()
    {
        string output = Run(Planner.NewDataFolder(), NewProject,
            new[] { "mouse 68 256", "frames 2", "click Expand-None", "frames 2", "mouse 68 256", "frames 2", "mouse 500 400", "frames 3", "screen" });
        // Takes the text from the last "window 10 " on, which is the sidebar as printed after the
        // mouse has left the button.
        string sidebar = output.Substring(output.LastIndexOf("window 10 "));
        Assert.Contains("Label \"Draw Venue Outline \" style LabelRight", sidebar);
        // In these C# strings "\\n" is a backslash followed by n, so the label must hold those two
        // characters, not line breaks.
        Assert.Contains("Click to create corner points \\n Double click to close line \\n Drag to set wall height \" style Command Info", sidebar);
        Assert.Contains("[Backspace] Remove Last Point\" style Key Info", sidebar);
    }

    /// <summary>
    /// Press, drag and release span the box. A further drag and a click finish it, and the final
    /// move takes the mouse off it before the scene is printed.
    /// </summary>
    static readonly string[] DrawCanvasBox = { "click Set Tools", "frames 2", "click Draw Canvas Box", "frames 2",
        "mouse 450 380", "press", "drag 560 420 5", "release", "drag 560 330 5", "press", "release", "frames 5", "mouse 900 600", "frames 5" };

    /// <summary>
    /// Both shortcut pieces end with "scene", so each adds one scene print.
    /// </summary>
    static readonly string[] CtrlZ = { "hold LeftControl", "key Z", "let LeftControl", "frames 3", "scene" };
    static readonly string[] CtrlY = { "hold LeftControl", "key Y", "let LeftControl", "frames 3", "scene" };

    [Fact]
    public void UndoAndRedoFromToolbarKeysAndEditMenu()
    {
        // The greyed Undo first (nothing to undo): the box drawn next is still placed.
        string output = Run(Planner.NewDataFolder(), NewProject, new[] { "click Undo", "frames 3" }, DrawCanvasBox, new[] { "scene",
            "click Undo", "frames 3", "scene", "click Redo", "frames 3", "scene" }, CtrlZ, CtrlY,
            Menu("edit", "Undo"), new[] { "frames 1", "scene", "click Redo", "frames 3", "scene" });
        // The two spaces keep this to direct children of the project root, and the space before
        // "active" keeps an "inactive" copy from matching.
        const string box = "  \"Canvas_Box_Prefab\" active";
        bool[] inProject = Scenes(output).Select(s => Root(s, "Project:MyShow").Contains(box)).ToArray();
        // These are the seven prints in order: after drawing, toolbar Undo, toolbar Redo, Ctrl+Z,
        // Ctrl+Y, menu Undo, and Redo.
        Assert.Equal(new[] { true, false, true, false, true, false, true }, inProject);
        // After Undo, the box stays in the scene, inactive under DeletedObjects.
        Assert.Contains("\"Canvas_Box_Prefab\" inactive", Root(Scenes(output)[1], "DeletedObjects"));
    }

    [Fact]
    public void ANewActionAfterUndoLeavesNothingToRedo()
    {
        string output = Run(Planner.NewDataFolder(), NewProject, DrawCanvasBox, new[] { "click Undo", "frames 3", "screen" },
            DrawCanvasBox, new[] { "screen" });
        string[] screens = output.Split("window 3 ");
        // The three pieces are the text before the first screen print, the screen after Undo, and
        // the screen after the second box.
        Assert.Equal(3, screens.Length);
        Assert.Contains("style Redo at", screens[1]);
        Assert.Contains("style XRedo at", screens[2]);
        Assert.Contains("style Undo at", screens[2]);
    }

    // Insert the library crate (it lands at the origin) and select it with a double click.
    static readonly string[] CrateSelected = { "click Show Main Menu", "frames 30", "click file", "frames 30", "click Insert Library Model", "frames 3",
        "click LibraryThumbnail Crate", "frames 10", "mouse 500 400", "frames 30", "dblclick 512 340", "frames 15" };

    /// <summary>
    /// Only crates whose whole line matches are counted, so a pasted copy is counted only because
    /// it gets this same position.
    /// </summary>
    const string Crate = "  \"Crate_Lib_Prefab\" active tag Untagged layer 0 pos (0,0.5,0)";

    [Fact]
    public void DeleteCutCopyPasteWithTheKeys()
    {
        string output = Run(Planner.NewDataFolder(), NewProject, CrateSelected, new[] { "key Delete", "frames 3", "scene", "click Undo", "frames 3", "scene",
            "hold LeftControl", "key C", "key V", "let LeftControl", "frames 3", "scene",
            "hold LeftControl", "key X", "let LeftControl", "frames 3", "scene",
            "hold LeftControl", "key V", "let LeftControl", "frames 3", "scene" });
        int[] crates = Scenes(output).Select(s => Count(Root(s, "Project:MyShow"), Crate)).ToArray();
        // The counts come after Delete, Undo, Ctrl+C with Ctrl+V, Ctrl+X, and Ctrl+V.
        Assert.Equal(new[] { 0, 1, 2, 1, 2 }, crates);
    }

    [Fact]
    public void DeleteCutCopyPasteFromTheEditMenu()
    {
        // After Copy, the script clicks Paste, Cut and Delete by name without calling Menu again,
        // so the test relies on those items still being on screen.
        string output = Run(Planner.NewDataFolder(), NewProject, CrateSelected, Menu("edit", "Copy"),
            new[] { "click Paste", "frames 3", "scene", "click Cut", "frames 3", "scene", "click Paste", "frames 3", "scene",
                "click Delete", "frames 3", "scene", "click Undo", "frames 3", "scene" });
        int[] crates = Scenes(output).Select(s => Count(Root(s, "Project:MyShow"), Crate)).ToArray();
        Assert.Equal(new[] { 2, 1, 2, 1, 2 }, crates);
    }

    [Fact]
    public void HouseLightsTurnTheDefaultLightOffAndOn()
    {
        string output = Run(Planner.NewDataFolder(), NewProject,
            new[] { "click House Lights", "frames 2", "scene", "screen", "click House Lights", "frames 2", "scene", "screen" });
        List<string> scenes = Scenes(output);
        // Two lines are skipped after the light's name line, and the literal parentheses of the
        // colour are escaped.
        string light = "\"Default Light\"[^\n]*\n[^\n]*\n  light Directional intensity 0.5 range 10 spotAngle 30 color \\(1,1,1,1\\)";
        Assert.Matches(light + " disabled\n", scenes[0]);
        Assert.Contains("House Lights (Off) ^ Turns on default lights", scenes[0]);
        Assert.Matches(light + "\n", scenes[1]);
        Assert.Contains("House Lights (On) ^ Turns off default lights", scenes[1]);
    }

    [Fact]
    public void TheOnlyActionSoFarCanBeUndone()
    {
        // A new material is the first and only action: Undo is offered and takes it away again.
        string output = Run(Planner.NewDataFolder(), NewProject, new[] { "click Material Selector", "frames 5", "screen",
            "click New", "frames 5", "screen", "click Undo", "frames 5", "screen" });
        string[] screens = output.Split("window 3 ").Skip(1).ToArray();
        // Each screen piece is cut at "\nwindow "; in the window whose entry starts with "150 ",
        // buttons with an empty label, with or without an image, are counted as materials.
        int[] materials = screens.Select(s => Regex.Matches(s.Split("\nwindow ").First(w => w.StartsWith("150 ")), @"\n\s+\d+ Button (image )?""""").Count).ToArray();
        Assert.Equal(materials[0] + 1, materials[1]);
        Assert.Contains("style Undo at", screens[1]);
        Assert.Equal(materials[0], materials[2]);
    }

    [Fact]
    public void ColourPickerTakesATyped255AsFullIntensity()
    {
        // Text field 74 is the picker's red channel.
        string output = Run(Planner.NewDataFolder(), NewProject, Menu("edit", "Preferences"), BackgroundSwatch,
            new[] { "field 74 255", "frames 3", "screen", "click Apply", "frames 2", "scene" });
        // Typing 255 into the red field puts the red slider at the top of its 0 to 1 range.
        Assert.Contains("HorizontalSlider style RSlider value 1 [0..1]", output);
        Assert.StartsWith("(1,", MainCameraBackground(Scenes(output).Last()));
    }

    [Fact]
    public void SnapShortcutTogglesOncePerPress()
    {
        // Ctrl+; twice, then Ctrl+; held down while the wheel turns.
        string output = Run(Planner.NewDataFolder(), NewProject,
            new[] { "hold LeftControl", "key Semicolon", "let LeftControl", "frames 2", "screen", "hold LeftControl", "key Semicolon", "let LeftControl", "frames 2", "screen" },
            new[] { "hold LeftControl", "hold Semicolon", "frames 2", "wheel 0.1", "frames 2", "let Semicolon", "let LeftControl", "frames 2", "screen" });
        // Each screen print gives one Snap tooltip, so the three values follow two single presses
        // and one long hold during which the wheel turns.
        string[] snap = Regex.Matches(output, "tooltip \"(Snap \\(O\\w+\\))").Select(m => m.Groups[1].Value).ToArray();
        Assert.Equal(new[] { "Snap (On)", "Snap (Off)", "Snap (On)" }, snap);
    }
}
