// Projects and files (J1-J6, J10): each test starts the program on a fresh data folder, drives it
// with an input script and checks the files written and what `screen` / `scene` printed.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

/// <summary>
/// Each test builds its input script from the helpers below, appending steps to the list Create
/// returns, and runs it on a folder from Planner.NewDataFolder. Tests that reopen a project call
/// Planner.Run a second time on the same folder, so anything checked then must have reached the
/// disk in the first run.
/// </summary>
public class ProjectTests
{
    // Start guide, project list, "Create New", a name (text field 43 while Projects holds no
    // folder), "Create".
    static List<string> Create(string name, int field = 43)
    {
        // A new list on each call, so the caller can append steps. The field number defaults to
        // 43; J2_RefusedNames passes 44 because the project folder it creates beforehand is listed
        // in the dialog.
        return new List<string> { "click Start Application", "frames 1", "click Create New", "frames 1", "field " + field + " " + name, "click Create", "frames 5" };
    }

    static string[] Menu(string menu, string item)
    {
        // Returned as an array so it can be appended with AddRange to the list Create gives back.
        return new[] { "click Show Main Menu", "frames 30", "click " + menu, "frames 30", "click " + item, "frames 3" };
    }

    static string Run(string data, IEnumerable<string> script)
    {
        // Converts the list to the array that Planner.Run's params argument takes.
        return Planner.Run(data, script.ToArray());
    }

    // The project root and everything under it, as `scene` printed it last.
    static string ProjectTree(string output)
    {
        // Searching for the newline in front of the quote only matches a dump line that begins
        // with the project root, and LastIndexOf takes the latest `scene` dump when a script
        // prints several. On failure the whole output is shown as the assertion message.
        int at = output.LastIndexOf("\n\"Project:");
        Assert.True(at >= 0, output);
        // Adding one skips the newline, so the first line is the root itself.
        string[] lines = output.Substring(at + 1).Split('\n');
        // Keeps the root line plus the indented lines that directly follow it; the first line
        // without a leading space ends the tree. Example: `"Project:A" active`, `  "Cube" active`,
        // `Project saved` keeps the first two lines.
        return string.Join("\n", lines.Take(1).Concat(lines.Skip(1).TakeWhile(l => l.StartsWith(" "))));
    }

    static string Projects(string data) { return Path.Combine(data, "Projects"); }

    // A project "Dae Show" holding an imported model (its mesh written into the project).
    static List<string> CreateWithImport(string data)
    {
        // A fresh data folder may have no Projects folder yet, and File.Copy would fail without
        // it.
        Directory.CreateDirectory(Projects(data));
        // The import step clicks rail.dae by name, so the file has to be in Projects before the
        // program starts.
        File.Copy(Path.Combine(ImportTests.DataDir(), "rail.dae"), Path.Combine(Projects(data), "rail.dae"));
        List<string> s = Create("Dae Show");
        s.AddRange(Menu("file", "Import 3d Model"));
        s.AddRange(new[] { "click rail.dae", "frames 10" });
        return s;
    }

    [Fact]
    public void J2_CreateProject_WritesFolderAndDataFile_OpensIt_ListsItAtNextStart()
    {
        string data = Planner.NewDataFolder();
        List<string> s = Create("My Show");
        s.Add("scene");
        string output = Run(data, s);
        // The folder name comes from the project name: "My Show" becomes my_show_stage, as "Dae
        // Show" becomes dae_show_stage in the tests below.
        string file = Path.Combine(Projects(data), "my_show_stage", FileIO.projectdatafile);
        Assert.True(File.Exists(file), output);
        Assert.Contains("<Project_Name>My Show</Project_Name>", File.ReadAllText(file));
        Assert.StartsWith("\"Project:My Show\" active", ProjectTree(output));

        // A second process on the same data folder shows the project list comes from disk, not
        // from memory.
        string next = Planner.Run(data, "click Start Application", "frames 1", "screen");
        Assert.Contains("Button \"My Show\" image \"FILEIO_file_project_img\"", next);
    }

    [Fact]
    public void J2_RefusedNames_ForbiddenCharacterAndExistingFolder_CreateNothing()
    {
        string data = Planner.NewDataFolder();
        // An empty folder of the same name makes the second attempt collide.
        Directory.CreateDirectory(Path.Combine(Projects(data), "my_show_stage"));
        // the folder is listed in the dialog, so the name field is number 44
        List<string> s = Create("bad/name", 44);
        // The name field is retyped after the first refusal, so both refusals come from one
        // dialog.
        s.AddRange(new[] { "screen", "field 44 My Show", "click Create", "frames 5", "screen", "scene" });
        string output = Run(data, s);
        // The expected text is escaped the way the screen dump prints it, so the backslash and the
        // quote in the message appear with backslashes in front of them.
        Assert.Contains("Please remove these \\\\ / : * ? \\\" < > | ' & # symbols from project name!", output);
        Assert.Contains("Folder with this project name already exists!", output);
        // Still exactly one folder, and it is still empty: neither refused name wrote anything.
        Assert.Single(Directory.GetDirectories(Projects(data)));
        Assert.Empty(Directory.GetFileSystemEntries(Path.Combine(Projects(data), "my_show_stage")));
        Assert.DoesNotContain("Project loaded", output);
        Assert.DoesNotContain("\"Project:", output);
    }

    [Fact]
    public void J3_OpenFromListAndFindExisting_TheNewProjectReplacesTheOld()
    {
        string data = Planner.NewDataFolder();
        List<string> s = Create("Alpha");
        s.AddRange(Menu("file", "Insert Library Model"));
        s.AddRange(new[] { "click LibImageButton", "frames 5", "key LeftControl+S", "frames 5" });
        // Alpha's folder exists by now, so Beta is typed into field 44.
        s.AddRange(new[] { "key LeftControl+O", "frames 2", "click Create New", "frames 1", "field 44 Beta", "click Create", "frames 5" });
        Run(data, s);
        // Beta is found through the folders only
        File.WriteAllText(Path.Combine(data, "projects.txt"), Path.Combine(Projects(data), "alpha_stage") + "\n");

        string output = Planner.Run(data, "click Start Application", "frames 1", "click Alpha", "frames 5", "scene",
            "key LeftControl+O", "frames 2", "click Find Existing", "frames 1", "click beta_stage", "frames 5", "scene");
        // Splitting at the load message separates Alpha's scene dump from Beta's. ProjectTree
        // picks the last tree within each part.
        string alpha = ProjectTree(output.Substring(0, output.IndexOf("Project loaded: Beta")));
        Assert.StartsWith("\"Project:Alpha\"", alpha);
        Assert.Contains("\"Crate_Lib_Prefab\"", alpha);
        string after = output.Substring(output.IndexOf("Project loaded: Beta"));
        // An exact match on the root line alone means Beta has no children, so none of Alpha's
        // objects carried over into it.
        Assert.Equal("\"Project:Beta\" active tag Untagged layer 0 pos (0,0,0) rot (0,0,0) scale (1,1,1)", ProjectTree(after).Trim());
        Assert.DoesNotContain("Project:Alpha", after);
    }

    [Fact]
    public void J4_CtrlS_SavesImportedModelAndBackground_BothComeBackWhenOpenedAgain()
    {
        string data = Planner.NewDataFolder();
        List<string> s = CreateWithImport(data);
        s.AddRange(Menu("edit", "Preferences"));
        // background swatch, red to 0.5, Apply; saved while the preferences are open, then Cancel,
        // so the stored preferences keep the old colour
        s.AddRange(new[] { "screen", "click #42", "frames 2", "screen", "slide 102 0.5", "frames 2", "click Apply", "frames 2",
            "key LeftControl+S", "frames 5", "click Cancel", "frames 2", "scene" });
        string saved = Run(data, s);
        string file = Path.Combine(Projects(data), "dae_show_stage", FileIO.projectdatafile);
        // The background colour is written with red first, so the saved value begins with the 0.5
        // set by the slider.
        Assert.Contains("<BGColor>0.5:", File.ReadAllText(file));
        Assert.NotEmpty(Directory.GetFiles(Path.Combine(Projects(data), "dae_show_stage", FileIO.projectmeshfolder), "*" + FileIO.projectmeshext));
        string before = ProjectTree(saved);
        // Recorded before reopening, so the reopened tree is compared against a tree known to hold
        // the imported mesh.
        Assert.Contains("vertices 4 triangles [2]", before);

        List<string> open = new List<string> { "click Start Application", "frames 1", "click Dae Show", "frames 5", "scene" };
        open.AddRange(Menu("edit", "Preferences"));
        open.AddRange(new[] { "screen", "click #42", "frames 2", "screen" });
        string opened = Planner.Run(data, open.ToArray());
        Assert.Equal(before, ProjectTree(opened));
        // The preferences were cancelled after the save, so a slider at 0.5 shows the colour was
        // read back from the project file.
        Assert.Contains("RSlider value 0.5 ", opened);
    }

    [Fact]
    public void Issue5_DrawnObjectSavedFromMenu_ComesBackInAFreshStart()
    {
        string data = Planner.NewDataFolder();
        List<string> s = Create("Box Show");
        // a venue outline first: four corners, a double click, the height
        s.AddRange(new[] { "click Venue Tools", "frames 2", "click Draw Venue Outline", "frames 2", "mouse 437 384", "press", "release", "frames 30",
            "mouse 587 384", "press", "release", "frames 30", "mouse 574 322", "press", "release", "frames 30", "mouse 450 322", "press", "release",
            "frames 30", "dblclick 450 322", "frames 5", "drag 450 250 10", "press", "release", "frames 5" });
        s.AddRange(new[] { "click Set Tools", "frames 2", "click Draw Canvas Box", "frames 2", "mouse 450 420", "frames 2", "press", "frames 2",
            "drag 580 380 10", "release", "frames 2", "drag 580 300 10", "press", "frames 2", "release", "frames 5" });
        s.AddRange(Menu("file", "Save Project"));
        s.AddRange(new[] { "frames 5", "scene" });
        // A first run that only builds the venue and the box and saves from the File menu. A
        // separate process checks the reload.
        string saved = Run(data, s);
        Assert.Contains("Project saved", saved);
        string before = ProjectTree(saved);
        Assert.Contains("\"Canvas_Box_Prefab\" active tag Untagged layer 0 pos (0.17,0,-2.777)", before);
        Assert.Contains("mesh \"Canvas_Box_Mesh\" vertices 24 triangles [12]", before);
        Assert.Contains("material \"Canvas_Box_Cloth\" shader \"Diffuse\"", before);
        Assert.Contains("mesh \"\" vertices 24 triangles [2]", before);   // the venue's one Ceiling

        string opened = Planner.Run(data, "click Start Application", "frames 1", "click Box Show", "frames 5", "scene");
        // An exact match of the whole tree covers position, mesh and material of the drawn box
        // after a fresh start.
        Assert.Equal(before, ProjectTree(opened));
    }

    [Fact]
    public void J5_SaveAs_NewFolderHoldsDataMeshesAndTextures_AndIsTheCurrentProject()
    {
        string data = Planner.NewDataFolder();
        List<string> s = CreateWithImport(data);
        // Saving first creates the project's folders on disk, so the texture below can be copied
        // into one of them.
        s.AddRange(new[] { "key LeftControl+S", "frames 5" });
        Run(data, s);
        string old = Path.Combine(Projects(data), "dae_show_stage");
        // A texture the program did not write itself shows that Save As copies the whole texture
        // folder.
        File.Copy(Path.Combine(data, "Library", "[01] Staging", "Crate.png"), Path.Combine(old, FileIO.projecttexturefolder, "wood.png"));

        List<string> open = new List<string> { "click Start Application", "frames 1", "click Dae Show", "frames 5" };
        open.AddRange(Menu("file", "Save Project As..."));
        open.AddRange(new[] { "screen", "field 51 Copy Show", "click Save", "frames 5", "scene" });
        string output = Planner.Run(data, open.ToArray());
        string copy = Path.Combine(Projects(data), "copy_show_stage");
        Assert.True(File.Exists(Path.Combine(copy, FileIO.projectdatafile)), output);
        Assert.Contains("<Project_Name>Copy Show</Project_Name>", File.ReadAllText(Path.Combine(copy, FileIO.projectdatafile)));
        Assert.True(File.Exists(Path.Combine(copy, FileIO.projecttexturefolder, "wood.png")));
        // Compares the mesh file names in both folders, in the order the directory listing returns
        // them.
        Assert.Equal(Directory.GetFiles(Path.Combine(old, FileIO.projectmeshfolder)).Select(Path.GetFileName),
            Directory.GetFiles(Path.Combine(copy, FileIO.projectmeshfolder)).Select(Path.GetFileName));
        // Without this check, two empty mesh folders would also pass the comparison above.
        Assert.NotEmpty(Directory.GetFiles(Path.Combine(copy, FileIO.projectmeshfolder)));
        Assert.StartsWith("\"Project:Copy Show\"", ProjectTree(output));
        // After Save As, the copy is the first entry in the project list.
        Assert.Equal(copy, File.ReadAllLines(Path.Combine(data, "projects.txt"))[0]);
    }

    [Fact]
    public void CtrlShiftS_OpensSaveAsWithoutSaving()
    {
        string data = Planner.NewDataFolder();
        List<string> s = Create("Keys");
        s.AddRange(new[] { "key LeftControl+LeftShift+S", "frames 3", "screen" });
        string output = Run(data, s);
        Assert.Contains("\"Save Project As\"", output);
        Assert.DoesNotContain("Project saved", output);
        // Project_LastEdit is missing from the file written at creation. Its absence here shows
        // nothing was saved, and J6 relies on the same marker.
        Assert.DoesNotContain("Project_LastEdit", File.ReadAllText(Path.Combine(Projects(data), "keys_stage", FileIO.projectdatafile)));
    }

    [Theory]
    [InlineData("Yes", true)]
    [InlineData("No", false)]
    public void J6_QuitAsksToSave_YesSavesAndEnds_NoEndsWithoutSaving(string answer, bool saves)
    {
        string data = Planner.NewDataFolder();
        List<string> s = Create("Leaving");
        s.AddRange(Menu("file", "Quit"));
        s.AddRange(new[] { "screen", "click " + answer, "frames 5", "screen" });
        string output = Run(data, s);
        int asked = output.IndexOf("Would you like to save your project?");
        Assert.True(asked >= 0, output);
        // No "window " text after the question, so the later screen dumps show no open window.
        Assert.DoesNotContain("window ", output.Substring(asked));
        Assert.Equal(saves, File.ReadAllText(Path.Combine(Projects(data), "leaving_stage", FileIO.projectdatafile)).Contains("Project_LastEdit"));
    }

    [Fact]
    public void J10_ScreenShot_WritesPngOfScreenSize_OverwriteNoKeepsTheFile()
    {
        string data = Planner.NewDataFolder();
        Directory.CreateDirectory(Projects(data));
        string old = Path.Combine(Projects(data), "old.png");
        // A file of the same name with known contents, so the test can tell whether it gets
        // overwritten.
        File.WriteAllText(old, "keep");
        List<string> s = Create("Shots");
        // The name typed into the shortcut's dialog becomes shot.png in Projects.
        s.AddRange(new[] { "key LeftControl+Alpha1", "frames 3", "screen", "field 45 shot", "click Save", "frames 3" });
        s.AddRange(Menu("file", "Save ScreenShot"));
        // Typing "old" collides with the existing old.png, which brings up the overwrite question
        // that No answers.
        s.AddRange(new[] { "field 53 old", "frames 1", "screen", "click Save", "frames 3", "screen", "click No", "frames 3" });
        string output = Run(data, s);
        Assert.Contains("Label \"Save ScreenShot\"", output);
        byte[] png = File.ReadAllBytes(Path.Combine(Projects(data), "shot.png"));
        // The first four bytes of the PNG file signature.
        Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, png.Take(4));
        // By the PNG standard, IHDR stores the width big-endian in bytes 16 to 19 and the height
        // in bytes 20 to 23. They must match the program's 1024 by 700 screen.
        Assert.Equal(1024, (png[16] << 24) | (png[17] << 16) | (png[18] << 8) | png[19]);
        Assert.Equal(700, (png[20] << 24) | (png[21] << 16) | (png[22] << 8) | png[23]);
        Assert.Contains("TextField style textfield value \"old\"", output);
        Assert.Contains("The file already exists do you wish to overwrite?", output);
        Assert.Equal("keep", File.ReadAllText(old));
    }

    [Fact]
    public void J4_ObjectNamedWithAnAmpersand_IsSavedAndComesBack()
    {
        string data = Planner.NewDataFolder();
        Directory.CreateDirectory(Projects(data));
        // The file name becomes the object's name, so the ampersand reaches the saved project.
        File.Copy(Path.Combine(ImportTests.DataDir(), "rail.dae"), Path.Combine(Projects(data), "R&D.dae"));
        List<string> s = Create("Dae Show");
        s.AddRange(Menu("file", "Import 3d Model"));
        s.AddRange(new[] { "click R&D.dae", "frames 10", "key LeftControl+S", "frames 5", "scene" });
        string saved = Run(data, s);
        Assert.Contains("Project saved", saved);
        Assert.Contains("\"R&D\" active", ProjectTree(saved));
        string opened = Planner.Run(data, "click Start Application", "frames 1", "click Dae Show", "frames 5", "scene");
        // The whole tree must come back unchanged, not only the object's name line.
        Assert.Equal(ProjectTree(saved), ProjectTree(opened));
    }

    [Fact]
    public void J4_ProjectFileThatCannotBeWritten_IsNotReportedSaved()
    {
        string data = Planner.NewDataFolder();
        // The first run only creates the project, so the file exists before its permissions
        // change.
        Run(data, Create("Locked"));
        string file = Path.Combine(Projects(data), "locked_stage", FileIO.projectdatafile);
        // read-only; root writes read-only files, so there the file is made immutable
        bool root = System.Environment.UserName == "root";
        // chattr +i makes the file immutable; that blocks writes even for root.
        if (root) System.Diagnostics.Process.Start("chattr", "+i " + file).WaitForExit();
        else File.SetUnixFileMode(file, UnixFileMode.UserRead);
        string output;
        try { output = Planner.Run(data, "click Start Application", "frames 1", "click Locked", "frames 5", "key LeftControl+S", "frames 5"); }
        finally { if (root) System.Diagnostics.Process.Start("chattr", "-i " + file).WaitForExit(); }
        Assert.Contains("The save did not complete", output);
        // A failed write must never also print the success message.
        Assert.DoesNotContain("Project saved", output);
    }

    [Theory]
    [InlineData("de_DE.UTF-8", "C.UTF-8")]
    [InlineData("C.UTF-8", "de_DE.UTF-8")]
    public void J3_ColoursSavedUnderOneLocale_ReadTheSameUnderAnother(string saving, string opening)
    {
        string data = Planner.NewDataFolder();
        List<string> s = Create("Colours");
        s.AddRange(new[] { "key LeftControl+S", "frames 5" });
        // The file is written under one locale and read back in a separate process under the
        // other. Under de_DE the decimal separator is a comma.
        Planner.RunIn(saving, data, s.ToArray());
        string opened = Planner.RunIn(opening, data, "click Start Application", "frames 1", "click Colours", "frames 5", "scene");
        Assert.Contains("Project loaded: Colours", opened);
        // The background appears two lines below the camera's name line, printed with points as
        // the decimal separator.
        Assert.Matches("\"Main Camera\"[^\n]*\n[^\n]*\n  camera background \\(0.031,0.047,0.082,0.019\\)", opened);
        // The ambient light has to read back the same under either locale.
        Assert.StartsWith("ambient light (0.031,0.031,0.063,1)", opened.Substring(opened.IndexOf("ambient light ")));
    }
}
