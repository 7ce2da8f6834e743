using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using Xunit;

// J7-J9: import a COLLADA model, import an OBJ model, insert a library model. The models are the
// hand-written files in tests/data, put where the import dialog opens (<data>/Projects/models).
public class ImportTests
{
    internal static string DataDir([CallerFilePath] string here = "") => Path.Combine(Path.GetDirectoryName(here), "data");

    // A data folder holding the test models, and the script that creates and opens "MyShow" there
    // (the create dialog lists the models folder, so the name field is control 44).
    static string NewData()
    {
        string data = Planner.NewDataFolder();
        string models = Path.Combine(data, "Projects", "models");
        Directory.CreateDirectory(models);
        foreach (string f in Directory.GetFiles(DataDir()))
            File.Copy(f, Path.Combine(models, Path.GetFileName(f)));
        return data;
    }

    static readonly string[] Open = { "click Start Application", "frames 1", "click Create New", "frames 1", "field 44 MyShow", "click Create", "frames 5" };

    static string[] Menu(string item) => new[] { "click Show Main Menu", "frames 10", "click file", "frames 2", "click " + item, "frames 2" };

    static string[] Import(string file)
    {
        var s = new List<string>(Open);
        s.AddRange(Menu("Import 3d Model"));
        s.AddRange(new[] { "click models", "frames 1", "click " + file, "frames 10", "scene", "screen" });
        return s.ToArray();
    }

    static string[] SaveAndReopen()
    {
        var s = new List<string>(Menu("Save Project"));
        s.Add("frames 5");
        s.AddRange(Menu("Open/New Project"));
        s.AddRange(new[] { "click MyShow", "frames 10", "scene" });
        return s.ToArray();
    }

    static string[] Join(params string[][] parts)
    {
        var s = new List<string>();
        foreach (string[] p in parts) s.AddRange(p);
        return s.ToArray();
    }

    // The project's objects in the last `scene` print.
    static string LastProject(string output)
    {
        string p = output.Substring(output.LastIndexOf("\"Project:MyShow\""));
        int end = p.IndexOf("\n\"", 1);
        return end < 0 ? p : p.Substring(0, end);
    }

    static string ProjectFile(string data, params string[] parts) => Path.Combine(data, "Projects", "myshow_stage", Path.Combine(parts));

    // A platform and a crate in centimetres: 400 x 150 x 300 scaled to fit ModelMaxSize (20) is
    // 40 x 15 x 30. DAE places the crate by its node, OBJ has it in the vertices.
    static void AssertPlatformAndCrate(string output, string data, string cratePos, string crateMaterial, string texture)
    {
        Assert.DoesNotContain("Exception", output);
        string first = output.Substring(output.IndexOf("\"Project:MyShow\""));
        Assert.Matches("\"Platform\"[^\n]*\n[^\n]*\n\\s*mesh \"Platform[^\"]*\" vertices 8 triangles \\[12\\]\n\\s*material \"[^\"]*\" shader \"Diffuse\" color \\(0.8,0.1,0.1,1\\)", first);
        Assert.Matches("\"Crate\"[^\n]*pos \\(" + cratePos + "\\)[^\n]*\n[^\n]*\n\\s*mesh \"Crate[^\"]*\" vertices 20 triangles \\[12\\]\n\\s*material \"" + crateMaterial + "\" shader \"Diffuse\" color \\(1,1,1,1\\)", first);
        // both selected, at the fitted size
        Assert.Contains("Transform Group", first);
        Assert.Contains("W : 40m , H : 15m , D : 30m", first);
        Assert.True(File.Exists(ProjectFile(data, "Textures", texture)), "texture written");
        Assert.Equal(2, Directory.GetFiles(ProjectFile(data, "Meshes")).Length);
        string xml = File.ReadAllText(ProjectFile(data, "project.stage"));
        Assert.Contains("<UnityEngine.Texture2D>" + Path.GetFileNameWithoutExtension(texture) + "</UnityEngine.Texture2D>", xml);
        string reopened = LastProject(output);
        Assert.Contains("\"Platform\"", reopened);
        Assert.Matches("mesh \"Crate[^\"]*\" vertices 20 triangles \\[12\\]", reopened);
        Assert.Contains("\"Crate\"", reopened);
    }

    [Fact]
    public void ImportDaeBuildsNodesWithMaterialsAndTextureAndTheyComeBackAfterReopen()
    {
        string data = NewData();
        string output = Planner.Run(data, Join(Import("stage.dae"), SaveAndReopen()));
        AssertPlatformAndCrate(output, data, "10,5,0", "[^\"]*", "Wood-material_MainTex.png");
    }

    [Fact]
    public void ImportObjBuildsGroupsWithMtlMaterialsAndTextureAndTheyComeBackAfterReopen()
    {
        string data = NewData();
        string output = Planner.Run(data, Join(Import("set.obj"), SaveAndReopen()));
        AssertPlatformAndCrate(output, data, "0,0,0", "Wood", "Wood_MainTex.png");
    }

    [Fact]
    public void InsertLibraryModelAddsItSelectedAndSaveListsItUnderLibAssetData()
    {
        string data = NewData();
        var s = new List<string>(Open);
        s.AddRange(Menu("Insert Library Model"));
        s.AddRange(new[] { "click LibImageButton", "frames 5", "scene", "screen" });
        string output = Planner.Run(data, Join(s.ToArray(), SaveAndReopen()));
        Assert.DoesNotContain("Exception", output);
        string first = output.Substring(output.IndexOf("\"Project:MyShow\""));
        Assert.Matches("\"Crate_Lib_Prefab\"[^\n]*\n[^\n]*\n\\s*mesh \"Crate_Mesh[^\"]*\" vertices 24 triangles \\[12\\]", first);
        Assert.Contains("Transform Single", first);
        string xml = File.ReadAllText(ProjectFile(data, "project.stage"));
        Assert.Matches("<LibAsset_Data>\\s*<AssetName>Crate</AssetName>\\s*</LibAsset_Data>", xml);
        Assert.Contains("<GOName>Crate_Lib_Prefab</GOName>", xml);
        Assert.Matches("\"Crate_Lib_Prefab\"[^\n]*\n[^\n]*\n\\s*mesh \"Crate_Mesh\" vertices 24 triangles \\[12\\]", LastProject(output));
    }

    [Fact]
    public void DaeRefusesAGeometryWithALinesElement()
    {
        string output = LastProject(Planner.Run(NewData(), Import("rail.dae")));
        Assert.Contains("mesh \"Base\" vertices 4 triangles [2]", output);
        Assert.DoesNotContain("Rail", output);
    }

    // A floor with normals and a box without them (only VERTEX and TEXCOORD): saved, every box
    // normal points out of the box (the mesh file holds a header, the positions, then the normals),
    // and the floor keeps its own (0,1,0).
    [Fact]
    public void DaePartWithoutNormalsGetsNormalsOutOfItsFaces()
    {
        string data = NewData();
        Assert.DoesNotContain("Exception", Planner.Run(data, Join(Import("mixed.dae"), Menu("Save Project"), new[] { "frames 5" })));
        float[][] box = PositionsAndNormals(data, "Box.mesh"), floor = PositionsAndNormals(data, "Floor.mesh");
        int n = box[0].Length / 3;
        float[] c = new float[3];
        for (int i = 0; i < 3 * n; i++) c[i % 3] += box[0][i] / n;
        for (int i = 0; i < n; i++)
            Assert.True((box[0][3 * i] - c[0]) * box[1][3 * i] + (box[0][3 * i + 1] - c[1]) * box[1][3 * i + 1] + (box[0][3 * i + 2] - c[2]) * box[1][3 * i + 2] > 0, "box normal " + i + " points out");
        for (int i = 0; i < floor[1].Length; i++)
            Assert.Equal(i % 3 == 1 ? 1f : 0f, floor[1][i]);
    }

    static float[][] PositionsAndNormals(string data, string mesh)
    {
        using (var r = new BinaryReader(File.OpenRead(ProjectFile(data, "Meshes", mesh))))
        {
            int subs = r.ReadInt32(), n = r.ReadInt32();
            for (int i = 0; i <= subs; i++) r.ReadInt32(); // triangle counts, flags
            float[][] f = { new float[3 * n], new float[3 * n] };
            foreach (float[] a in f)
                for (int i = 0; i < a.Length; i++) a[i] = r.ReadSingle();
            return f;
        }
    }

    // Library nodes placed by instance_node (DAE.cs:479 walks the live list) and a texture that
    // names no image (DAE.cs:1589): both nodes come in, and the material stays opaque.
    [Fact]
    public void DaeReadsInstancedLibraryNodesAndIgnoresATextureNamingNoImage()
    {
        string output = Planner.Run(NewData(), Import("props.dae"));
        Assert.DoesNotContain("Exception", output);
        string scene = LastProject(output);
        Assert.Contains("material \"Platform_Material\" shader \"Diffuse\"", scene);
        Assert.Matches("\"CrateSpot\"[^\n]*\n\\s*\"Crate\"[^\n]*\n[^\n]*\n\\s*mesh \"Crate\" vertices 20", scene);
        Assert.Matches("\"BoxSpot\"[^\n]*\n\\s*\"Box\"[^\n]*\n[^\n]*\n\\s*mesh \"Box\" vertices 20", scene);
    }

    // Alpha and specular textures that do not load (a missing PNG, a TGA) leave no texture: the
    // import goes on and the materials keep their colours.
    [Fact]
    public void DaeTexturesThatDoNotLoadLeaveTheMaterialsUntextured()
    {
        string data = NewData(), models = Path.Combine(data, "Projects", "models");
        File.WriteAllText(Path.Combine(models, "lost.dae"), File.ReadAllText(Path.Combine(models, "props.dae"))
            .Replace("<library_effects>", "<library_images><image id=\"missing-sampler\"><init_from>gone.png</init_from></image><image id=\"tga\"><init_from>wood.tga</init_from></image></library_images><library_effects>")
            .Replace("<diffuse><color>1 1 1 1</color></diffuse>", "<diffuse><color>1 1 1 1</color></diffuse><specular><texture texture=\"tga\" texcoord=\"UVMap\"/></specular>"));
        string output = Planner.Run(data, Import("lost.dae"));
        Assert.DoesNotContain("Exception", output);
        string scene = LastProject(output);
        Assert.Contains("material \"Platform_Material\" shader \"Transparent/Diffuse\" color (0.8,0.1,0.1,1)", scene);
        Assert.Matches("mesh \"Crate\" vertices 20 triangles \\[12\\]\n\\s*material \"[^\"]*\" shader \"Specular\" color \\(1,1,1,1\\)", scene);
    }

    // A node made of two geometries of 32768 triangles on three corners each is one mesh of 65536
    // triangles; saved, it comes back when the project is opened again.
    [Fact]
    public void DaeMeshOfMoreThan65535TrianglesComesBackAfterReopen()
    {
        string data = NewData();
        File.WriteAllText(Path.Combine(data, "Projects", "models", "dense.dae"),
            "<COLLADA xmlns=\"http://www.collada.org/2005/11/COLLADASchema\" version=\"1.4.1\"><library_geometries>" + Triangles("a", 32768) + Triangles("b", 32768) + Triangles("c", 1)
            + "</library_geometries><library_visual_scenes><visual_scene id=\"s\"><node id=\"Floor\"><instance_geometry url=\"#a\"/><instance_geometry url=\"#b\"/></node>"
            + "<node id=\"Mark\"><instance_geometry url=\"#c\"/></node></visual_scene></library_visual_scenes><scene><instance_visual_scene url=\"#s\"/></scene></COLLADA>");
        string output = Planner.Run(data, Join(Import("dense.dae"), SaveAndReopen()));
        Assert.DoesNotContain("Exception", output);
        Assert.Contains("mesh \"Floor\" vertices 6 triangles [32768,32768]", LastProject(output));
    }

    static string Triangles(string id, int count) =>
        "<geometry id=\"" + id + "\"><mesh><source id=\"" + id + "p\"><float_array id=\"" + id + "f\" count=\"9\">0 0 0 100 0 0 0 0 100</float_array><technique_common><accessor source=\"#" + id
        + "f\" count=\"3\" stride=\"3\"><param name=\"X\" type=\"float\"/><param name=\"Y\" type=\"float\"/><param name=\"Z\" type=\"float\"/></accessor></technique_common></source><vertices id=\"" + id
        + "v\"><input semantic=\"POSITION\" source=\"#" + id + "p\"/></vertices><triangles count=\"" + count + "\"><input semantic=\"VERTEX\" source=\"#" + id + "v\" offset=\"0\"/><p>"
        + new System.Text.StringBuilder().Insert(0, "0 1 2 ", count) + "</p></triangles></mesh></geometry>";
}
