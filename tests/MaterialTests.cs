// Jobs J32-J35: the material selector, the material editor, get/put material and a bump map
// made from an image, each through the started program and an input script.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

/// <summary>
/// Each test runs Opening first through Run and then checks what the program printed, using
/// CanvasMaterials or Number, or checks the saved project.stage in the data folder. Control numbers
/// come from a probe run on a throwaway folder, because a script is written in full before its run
/// starts. The probe must reach the same editor screen as the real run, or the number it reads will
/// not match.
/// </summary>
public class MaterialTests
{
    // A new project with the library crate and a canvas box (whose mesh collider lets the
    // material tools find the submesh under the pointer), then the selector with a new material.
    static readonly string[] Opening = {
        "click Start Application", "frames 1", "click Create New", "frames 1", "field 43 MyShow", "click Create", "frames 5",
        "click Show Main Menu", "frames 5", "mouse 100 10", "click file", "frames 10", "mouse 100 60",
        "click Insert Library Model", "frames 5", "click LibImageButton", "frames 10",
        "mouse 500 600", "frames 2", "click Set Tools", "frames 3", "click Draw Canvas Box", "frames 3",
        "mouse 640 420", "frames 2", "press", "drag 740 470 5", "release", "frames 2", "drag 740 380 5", "press", "release", "frames 5",
        "click Material Selector", "frames 5", "click New", "frames 5",
    };
    /// <summary>
    /// The click at (690,440) falls inside the rectangle the canvas box was drawn over in Opening,
    /// which was pressed at (640,420) and dragged to (740,470), so the material lands on that box.
    /// Put Material is clicked once before that click and once after it.
    /// </summary>
    static readonly string[] PutOnCanvas = { "click Put Material", "frames 3", "mouse 690 440", "frames 2", "press", "release", "frames 3", "click Put Material", "frames 3" };
    /// <summary>
    /// The closing screen prints the editor's controls with their numbers, and Number reads them
    /// from it. Without it, the "Material Editor:" anchor is never printed.
    /// </summary>
    static readonly string[] OpenEditor = { "click Material Editor", "frames 5", "mouse 800 200", "frames 2", "screen" };
    /// <summary>
    /// LeftControl is held around the S key so the program sees Ctrl+S, and ten frames follow it.
    /// Tests that read project.stage put this chord after their edits and before any reopening.
    /// </summary>
    static readonly string[] Save = { "hold LeftControl", "key S", "let LeftControl", "frames 10" };

    /// <summary>
    /// Opening comes first, then every part in the order given, flattened into one script. Each
    /// call starts a new process on the given data folder.
    /// </summary>
    static string Run(string data, params string[][] parts) => Planner.Run(data, Opening.Concat(parts.SelectMany(p => p)).ToArray());

    /// <summary>
    /// Lets a script part be written inline among the string[] parts passed to Run.
    /// </summary>
    static string[] S(params string[] lines) => lines;

    // The material line of the drawn canvas box in each `scene` printed, in order.
    static List<string> CanvasMaterials(string output)
    {
        string[] lines = output.Split('\n');
        List<string> found = new List<string>();
        // The loop stops three lines short of the end so that lines[i + 3] stays in range.
        for (int i = 0; i < lines.Length - 3; i++)
        {
            // Only lines that begin with exactly two spaces before the name count, since deeper
            // entries start with more spaces. An entry at pos (0,0,0) is skipped. The material
            // line is taken as the third line below the name, trimmed.
            if (lines[i].StartsWith("  \"Canvas_Box_Prefab\"") && !lines[i].Contains("pos (0,0,0)")) found.Add(lines[i + 3].Trim());
        }
        return found;
    }

    // The number `screen` gave the first control matching pattern after the anchor text, in the
    // last screen printed; used for controls that have no text of their own.
    static int Number(string output, string anchor, string pattern)
    {
        // LastIndexOf picks the last printed anchor, that is, the last screen. If the anchor was
        // never printed it returns -1, Substring throws, and the test fails.
        string rest = output.Substring(output.LastIndexOf(anchor));
        // The number must follow a newline and indentation and be followed by one space, so "\n
        // 17 TextField" yields 17. With no match the group is empty and int.Parse throws a
        // FormatException.
        return int.Parse(Regex.Match(rest, @"\n\s+(\d+) " + pattern).Groups[1].Value);
    }

    // The colour swatch at (x,y) opens the colour picker; red is dragged to full and applied.
    static string[] RedThroughPicker(int x, int y) => S("mouse " + x + " " + y, "frames 2", "press", "release", "frames 3",
        "mouse 537 392", "frames 2", "press", "drag 560 392 2", "release", "frames 2", "click Apply", "frames 5");

    /// <summary>
    /// The project created as MyShow in Opening is read from the myshow_stage folder under
    /// Projects.
    /// </summary>
    static string ProjectFile(string data) => File.ReadAllText(Path.Combine(data, "Projects", "myshow_stage", "project.stage"));

    static List<string> SavedMaterials(string data)
    {
        string xml = ProjectFile(data);
        // Cutting at the first <Material_Data> keeps name entries written earlier in the file out
        // of the list. If the tag is missing, IndexOf gives -1 and Substring throws.
        xml = xml.Substring(xml.IndexOf("<Material_Data>"));
        // The lazy (.*?) stops at the first closing tag, and \s* lets <System.String> start on the
        // next line, so each <name> entry gives one string.
        return Regex.Matches(xml, @"<name>\s*<System.String>(.*?)</System.String>").Select(m => m.Groups[1].Value).ToList();
    }

    // An 8 x 8 grey ramp running left to right, placed where the image browser opens.
    static void PutImage(string data)
    {
        // Brightness is x/8 in every row, so the columns step by 1/8 from 0 to 0.875 and all rows
        // are identical, leaving no change along y.
        UnityEngine.Texture2D t = new UnityEngine.Texture2D(8, 8);
        for (int y = 0; y < 8; y++) for (int x = 0; x < 8; x++) t.SetPixel(x, y, new UnityEngine.Color(x / 8f, x / 8f, x / 8f, 1));
        // The data folder is new, so Projects has to be created before the PNG is written into it.
        Directory.CreateDirectory(Path.Combine(data, "Projects"));
        File.WriteAllBytes(Path.Combine(data, "Projects", "brick.png"), t.EncodeToPNG());
    }

    /// <summary>
    /// The material made by New in Opening is user_DefaultTexture, and Copy makes
    /// user_DefaultTexture_1, which is then put on the box. Delete takes it off the box and Undo
    /// brings it back. A later New followed by Undo must leave no user_DefaultTexture_2 in the
    /// saved file.
    /// </summary>
    [Fact]
    public void SelectorNewCopyAndDeleteAreUndoable()
    {
        string data = Planner.NewDataFolder();
        // The three scene commands give the three canvas entries checked below: after the put,
        // after Delete, and after its Undo.
        string output = Run(data, S("click Copy", "frames 5"), PutOnCanvas, S("scene", "click Delete", "frames 5", "scene", "click Undo", "frames 5", "scene",
            "click New", "frames 5", "click Undo", "frames 5"), Save);
        List<string> canvas = CanvasMaterials(output);
        Assert.Equal(3, canvas.Count);
        Assert.StartsWith("material \"user_DefaultTexture_1\" shader \"Diffuse\"", canvas[0]);
        Assert.Equal("material none", canvas[1]);
        Assert.StartsWith("material \"user_DefaultTexture_1\"", canvas[2]);
        List<string> saved = SavedMaterials(data);
        Assert.Contains("user_DefaultTexture", saved);
        Assert.Contains("user_DefaultTexture_1", saved);
        Assert.DoesNotContain("user_DefaultTexture_2", saved);
    }

    /// <summary>
    /// The new name is saved with a user_ prefix as user_Velvet, and full red over the default 0.5
    /// grey gives colour (1,0.5,0.5,1). The loaded brick.png is copied into the project's Textures
    /// folder as user_brick.png. Tiling 2 shows up as the x of mainTextureScale.
    /// </summary>
    [Fact]
    public void EditorChangesSurviveSaveAndReopen()
    {
        string data = Planner.NewDataFolder();
        PutImage(data);
        // The probe runs on a throwaway folder but reaches the same editor screen, so the field
        // numbers it prints match the real run below.
        string probe = Run(Planner.NewDataFolder(), PutOnCanvas, OpenEditor);
        int name = Number(probe, "Material Editor:", "TextField style textfield");
        int tiling = Number(probe, "Tiling", "TextField");
        // After the colour is set, the pointer returns over the editor and a new screen is printed
        // before the tiling field is filled. The click at (948,458) comes before Load Image. The
        // run ends by reopening MyShow from the file menu, so the last scene shows what was loaded
        // from disk.
        string output = Run(data, PutOnCanvas, OpenEditor, S(
            "field " + name + " Velvet", "key Return", "frames 3"), RedThroughPicker(950, 381), S(
            "mouse 800 200", "frames 2", "screen", "field " + tiling + " 2", "key Return", "frames 3",
            "mouse 948 458", "frames 2", "press", "release", "frames 3", "click Load Image", "frames 3", "click brick.png", "frames 5",
            "click user_brick", "frames 3", "click OK", "frames 5",
            "click Diffuse", "frames 3", "click Bumped Specular", "frames 5"), Save, S(
            "click Show Main Menu", "frames 5", "mouse 100 10", "click file", "frames 10", "mouse 100 40",
            "click Open/New Project", "frames 5", "click MyShow", "frames 10", "scene"));
        List<string> canvas = CanvasMaterials(output);
        // Last() is the scene printed after reopening, so this checks the material as saved and
        // reloaded, not the copy in memory.
        Assert.Equal("material \"user_Velvet\" shader \"Bumped Specular\" color (1,0.5,0.5,1)", canvas.Last());
        // Passing output as the message shows what the program printed when the texture file is
        // missing.
        Assert.True(File.Exists(Path.Combine(data, "Projects", "myshow_stage", "Textures", "user_brick.png")), output);
        string xml = ProjectFile(data);
        Assert.Matches(@"<mainTexture>\s*<UnityEngine.Texture2D>user_brick</UnityEngine.Texture2D>", xml);
        Assert.Matches(@"<mainTextureScale>\s*<Vector2>\s*<x>2</x>", xml);
    }

    [Fact]
    public void UndoTakesBackTheLastEditTheFirstOneIncluded()
    {
        // The probe only supplies the number of the name field, and the real run below uses it.
        int name = Number(Run(Planner.NewDataFolder(), PutOnCanvas, OpenEditor), "Material Editor:", "TextField style textfield");
        // A rename (ended by Return and a click outside), a shader and a colour, each taken back in turn.
        string output = Run(Planner.NewDataFolder(), PutOnCanvas, OpenEditor, S("field " + name + " Velvet", "key Return", "frames 3",
            "mouse 300 600", "frames 2", "press", "release", "frames 3", "mouse 800 200", "frames 2",
            "click Diffuse", "frames 3", "click Specular", "frames 5"), RedThroughPicker(802, 381), S("scene",
            "click Undo", "frames 5", "scene", "click Undo", "frames 5", "scene", "click Undo", "frames 5", "scene"));
        List<string> canvas = CanvasMaterials(output);
        // Each Undo removes one edit, newest first. The colour goes back to 0.5 grey, then
        // Specular goes back to Diffuse, then user_Velvet goes back to user_DefaultTexture, which
        // shows that the session's first edit can be undone too.
        Assert.Equal(new[] {
            "material \"user_Velvet\" shader \"Specular\" color (1,0.5,0.5,1)",
            "material \"user_Velvet\" shader \"Specular\" color (0.5,0.5,0.5,1)",
            "material \"user_Velvet\" shader \"Diffuse\" color (0.5,0.5,0.5,1)",
            "material \"user_DefaultTexture\" shader \"Diffuse\" color (0.5,0.5,0.5,1)" }, canvas);
    }

    [Fact]
    public void GetAndPutMaterialByClickingAnObject()
    {
        // The first scene shows the material Put Material left on the box. After Undo the box's
        // own Canvas_Box_Cloth is back. Get Material on the same point then makes it the material
        // the editor opens with.
        string output = Run(Planner.NewDataFolder(), PutOnCanvas, S("scene", "click Undo", "frames 5", "scene",
            "click Get Material", "frames 3", "mouse 690 440", "frames 2", "press", "release", "frames 3", "click Get Material", "frames 3"), OpenEditor);
        List<string> canvas = CanvasMaterials(output);
        Assert.StartsWith("material \"user_DefaultTexture\"", canvas[0]);
        Assert.StartsWith("material \"Canvas_Box_Cloth\"", canvas[1]);
        // Only the editor printed by the last screen is searched.
        string editor = output.Substring(output.LastIndexOf("Material Editor:"));
        Assert.Contains("Label \"Canvas_Box_Cloth\" style TextField", editor);
    }

    [Fact]
    public void DeleteRefusesAMaterialWithoutTheUserPrefix()
    {
        string data = Planner.NewDataFolder();
        // Get Material makes the box's Canvas_Box_Cloth the current material before Delete. The
        // box must keep it, and the saved file must still list it.
        string output = Run(data, S("click Get Material", "frames 3", "mouse 690 440", "frames 2", "press", "release", "frames 3", "click Get Material", "frames 3",
            "click Delete", "frames 5", "scene"), Save);
        Assert.StartsWith("material \"Canvas_Box_Cloth\"", CanvasMaterials(output).Last());
        Assert.Contains("Canvas_Box_Cloth", SavedMaterials(data));
    }

    [Fact]
    public void BumpWindowMakesANormalMapFromAnImage()
    {
        string data = Planner.NewDataFolder();
        PutImage(data);
        // Switching the shader to Bumped Diffuse brings up the BumpMap slot. The pointer returns
        // over the editor and a screen is printed so the slot's picker can be numbered.
        string[] bumped = S("click Diffuse", "frames 3", "click Bumped Diffuse", "frames 5", "mouse 800 200", "frames 2", "screen");
        // The picker is a Button with empty text, found as the first such button after the
        // "BumpMap : " label.
        int picker = Number(Run(Planner.NewDataFolder(), PutOnCanvas, OpenEditor, bumped), "BumpMap : ", "Button \"\" at");
        // The picker of the bump slot lies below the editor's visible area, so it is clicked by number.
        string output = Run(data, PutOnCanvas, OpenEditor, bumped, S(
            "click #" + picker, "frames 3", "click Load Image", "frames 3", "click brick.png", "frames 5", "click user_brick", "frames 3", "click OK", "frames 5",
            "mouse 494 297", "frames 2", "press", "release", "frames 2", "mouse 539 321", "frames 2", "press", "release", "frames 2", "screen",
            "click Apply Bump/Normal Image", "frames 5"), Save);
        // The two clicks in the bump window must leave its amount at 2, the strength the pixel
        // checks below assume.
        Assert.Contains("Label \"Amount : 2\"", output);
        string file = Path.Combine(data, "Projects", "myshow_stage", "Textures", "user_brick_BumpMap.png");
        Assert.True(File.Exists(file), output);
        // The 2 x 2 size is only a start, because LoadImage resizes the texture to match the PNG.
        UnityEngine.Texture2D map = new UnityEngine.Texture2D(2, 2);
        map.LoadImage(File.ReadAllBytes(file));
        // The ramp rises 1/8 a pixel: strength 2 gives a slope of -0.5 across x, inverted to 0.75;
        // nothing changes along y (0.5); blue is 1.
        UnityEngine.Color c = map.GetPixel(3, 4);
        // Pixel (3,4) lies inside the 8 x 8 map, away from its edges. The bounds allow for the
        // PNG's 8-bit channels: 0.75 is stored as 191/255, about 0.749.
        Assert.InRange(c.r, 0.73f, 0.77f);
        Assert.InRange(c.g, 0.48f, 0.52f);
        // Blue is compared with 1 to two decimal places.
        Assert.Equal(1f, c.b, 2);
        // The saved material names the new map in its _BumpMap slot.
        Assert.Matches(@"<_BumpMap>\s*<UnityEngine.Texture2D>user_brick_BumpMap</UnityEngine.Texture2D>", ProjectFile(data));
    }

    [Fact]
    public void ClampWorksOnATextureNoLongerInTheTextureList()
    {
        string data = Planner.NewDataFolder();
        PutImage(data);
        string[] bumped = S("click Diffuse", "frames 3", "click Bumped Diffuse", "frames 5", "mouse 800 200", "frames 2", "screen");
        string probe = Run(Planner.NewDataFolder(), PutOnCanvas, OpenEditor, bumped);
        // Both picker numbers come from one probe screen, each found after its own "MainTex : " or
        // "BumpMap : " label.
        int main = Number(probe, "MainTex : ", "Button \"\" at"), bump = Number(probe, "BumpMap : ", "Button \"\" at");
        // A normal map made from the image goes into both slots; remaking it from the bump slot
        // replaces it in the texture list, so the main slot keeps one the list no longer holds.
        string output = Run(data, PutOnCanvas, OpenEditor, bumped, S(
            "click #" + bump, "frames 3", "click Load Image", "frames 3", "click brick.png", "frames 5", "click user_brick", "frames 3", "click OK", "frames 5",
            "click Apply Bump/Normal Image", "frames 5", "mouse 800 200", "frames 2",
            "click #" + main, "frames 3", "click user_brick_BumpMap", "frames 3", "click OK", "frames 5", "mouse 800 200", "frames 2",
            "click #" + bump, "frames 3", "click OK", "frames 5", "click Change", "frames 3", "click Apply Bump/Normal Image", "frames 5",
            "click Bumped Diffuse", "frames 3", "click Bumped Specular", "frames 5", "mouse 800 200", "frames 2",
            "click Clamp", "frames 5", "screen"));
        // Planner returns standard output and standard error together, so any exception text the
        // program writes would show up here.
        Assert.DoesNotContain("Exception", output);
        string editor = output.Substring(output.LastIndexOf("Material Editor:"));
        // After Clamp, a Button "Repeat" must appear two lines below the line holding the MainTex
        // label.
        Assert.Matches("MainTex : \"[^\n]*\n[^\n]*\n[^\n]*Button \"Repeat\"", editor);
    }

    [Fact]
    public void DeletingTheNewestMaterialLeavesTheSelectorWorking()
    {
        // In a new project the new material's thumbnail lies under the Delete button.
        string output = Planner.Run(Planner.NewDataFolder(), "click Start Application", "frames 1", "click Create New", "frames 1", "field 43 MyShow",
            "click Create", "frames 5", "click Material Selector", "frames 5", "click New", "frames 5", "click Delete", "frames 5", "screen");
        Assert.DoesNotContain("Exception", output);
        // The last printed selector must still show its prompt and its Delete button after the
        // newest material is deleted.
        string selector = output.Substring(output.LastIndexOf("Material Selector:"));
        Assert.Contains("[Select Material To Edit]", selector);
        Assert.Contains("Button \"Delete\"", selector);
    }
}
