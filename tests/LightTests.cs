using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// J29: Profile Spot, Fresnel, Flood and Parcan placed by a double click and edited in their settings window.
public class LightTests
{
    // Opens a new project, picks "Add <light>" in Lighting Tools and double clicks the ground in front of the camera.
    static string[] Place(string light, params string[] more)
    {
        string[] open = { "click Start Application", "frames 1", "click Create New", "frames 1", "field 43 MyShow",
            "click Create", "frames 5", "click Lighting Tools", "frames 2", "click Add " + light, "frames 2",
            "mouse 512 450", "frames 2", "dblclick 512 450", "frames 5" };
        return open.Concat(more).ToArray();
    }

    // The "light ..." lines of every placed light, in scene order (the templates under "Prefabs" left out).
    static string[] Lights(string output)
    {
        string project = output.Substring(output.LastIndexOf("\"Project:MyShow\""));
        return project.Split('\n').Where(l => l.TrimStart().StartsWith("light ")).Select(l => l.Trim()).ToArray();
    }

    // The first light line under the project: the light as placed, in the first scene printed.
    static string FirstLight(string output)
    {
        string project = output.Substring(output.IndexOf("\"Project:MyShow\""));
        return project.Split('\n').First(l => l.TrimStart().StartsWith("light ")).Trim();
    }

    // The light line of the placed light whose object line shows this position, in the last scene.
    static string LightAt(string output, string pos)
    {
        string project = output.Substring(output.LastIndexOf("\"Project:MyShow\""));
        string rest = project.Substring(project.IndexOf(pos));
        return rest.Split('\n').First(l => l.TrimStart().StartsWith("light ")).Trim();
    }

    // The last screen's settings-window text from its title on.
    static string LastSettings(string output, string title)
    {
        return output.Substring(output.LastIndexOf(title));
    }

    [Fact]
    public void ProfileSpotIsPlacedSelectedAndItsSettingsChangeTheLight()
    {
        string output = Planner.Run(Planner.NewDataFolder(), Place("Profile Spot", "scene",
            "click 650 W", "click 1200 W", "frames 2", "slide 72 20", "slide 74 50", "slide 76 10", "click #78", "frames 2", "screen", "scene"));
        string placed = output.Substring(output.IndexOf("\"Project:MyShow\""));
        Assert.Contains("\"Profile_Spot_Prefab\" active tag EditableLight", placed);
        Assert.Contains("components: MeshFilter, MeshRenderer, BoxCollider, Light, Profile_Spot", placed);
        Assert.Contains("\"LightSymbol\"", placed);
        // 650 W, 16-32 deg: range 16, angle 24 (the middle), intensity (1.4-0.7)*0.5+0.7.
        Assert.StartsWith("light Spot intensity 1.05 range 16 spotAngle 24 color (1,1,1,1) shadows Soft cookie", FirstLight(output));
        string settings = LastSettings(output, "Profile Spot Settings");
        Assert.Contains("Button \"1200 W\"", settings);
        Assert.Contains("Beam Angle : 20", settings);
        Assert.Contains("Intensity : 50", settings);
        Assert.Contains("Focus : 10", settings);
        // 1200 W, 11-26 deg at 20: (2.3-1.45)*0.4+1.45 = 1.79, half of it; shadows off; the mesh of that wattage.
        string[] lights = Lights(output);
        Assert.StartsWith("light Spot intensity 0.895 range 25 spotAngle 20 color (1,1,1,1) cookie", lights[lights.Length - 1]);
        Assert.Contains("mesh \"Profile_Spot_Lantern1\"", output.Substring(output.LastIndexOf("\"Project:MyShow\"")));
    }

    [Fact]
    public void FresnelWattageListChangesTheLight()
    {
        string output = Planner.Run(Planner.NewDataFolder(), Place("Fresnel", "scene", "click 650 W", "click 2000 W", "frames 2", "screen", "scene"));
        Assert.Contains("Fresnel Settings", output);
        Assert.Equal("light Spot intensity 0.825 range 16 spotAngle 24.5 color (1,1,1,1) shadows Soft", FirstLight(output));
        Assert.Contains("Button \"2000 W\"", LastSettings(output, "Fresnel Settings"));
        Assert.Contains("[13..70]", LastSettings(output, "Fresnel Settings"));
        Assert.Equal("light Spot intensity 3.175 range 16 spotAngle 24.5 color (1,1,1,1) shadows Soft", Lights(output).Last());
    }

    [Fact]
    public void FloodAndItsSettingsSurviveSaveAndReopen()
    {
        string data = Planner.NewDataFolder();
        string first = Planner.Run(data, Place("Flood", "scene", "click 500 W", "click 1000 W", "frames 2", "slide 68 40", "frames 2", "key LeftControl+S", "frames 5"));
        Assert.Equal("light Spot intensity 0.4 range 10 spotAngle 90 color (1,1,1,1) shadows Soft", FirstLight(first));
        string output = Planner.Run(data, "click Start Application", "frames 1", "click MyShow", "frames 5", "scene",
            "dblclick 512 450", "frames 5", "screen");
        Assert.Equal("light Spot intensity 0.32 range 10 spotAngle 90 color (1,1,1,1) shadows Soft", Lights(output).Single());
        string settings = LastSettings(output, "Flood Settings");
        Assert.Contains("Button \"1000 W\"", settings);
        Assert.Contains("Intensity : 40", settings);
    }

    [Fact]
    public void ParcanGelSnapsToTheNearestLeeFilterOrKeepsTheRawColourWhenOverridden()
    {
        // 250,5,5 typed: nearest by LAB is 182 Light Red (245,0,0), ahead of 164 Flame Red (255,50,0); the light takes the filter's colour.
        string output = Planner.Run(Planner.NewDataFolder(), Place("Parcan", "scene", "click #66", "frames 3",
            "field 87 250", "field 90 5", "field 93 5", "frames 3", "click Apply", "frames 3", "screen", "scene"));
        Assert.Equal("light Spot intensity 2.2 range 20 spotAngle 13 color (1,1,1,1) shadows Soft", FirstLight(output));
        Assert.Contains("\"182 - Light Red\"", LastSettings(output, "Parcan Settings"));
        Assert.Equal("light Spot intensity 2.2 range 20 spotAngle 13 color (0.961,0,0,1) shadows Soft", Lights(output).Last());

        output = Planner.Run(Planner.NewDataFolder(), Place("Parcan", "click #66", "frames 3",
            "field 87 250", "field 90 5", "field 93 5", "frames 3", "click Overide Filter", "frames 3", "screen", "scene"));
        Assert.Contains("\"Overidden - Custom Filter\"", LastSettings(output, "Parcan Settings"));
        Assert.Equal("light Spot intensity 2.2 range 20 spotAngle 13 color (0.98,0.02,0.02,1) shadows Soft", Lights(output).Last());
    }

    [Fact]
    public void ProfileSpotGoboFromTheImagePickerBecomesTheCookie()
    {
        string data = Planner.NewDataFolder();
        string images = Path.Combine(data, "img");
        Directory.CreateDirectory(images);
        Texture2D checker = new Texture2D(128, 128, TextureFormat.ARGB32, false);
        for (int y = 0; y < 128; y++)
            for (int x = 0; x < 128; x++)
                checker.SetPixel(x, y, new Color(1, 1, 1, (x / 16 + y / 16) % 2 == 0 ? 1 : 0));
        File.WriteAllBytes(Path.Combine(images, "Checker.png"), checker.EncodeToPNG());
        // A gobo loaded before the checker, named after it: a quarter of it clear.
        Texture2D stripes = new Texture2D(8, 8, TextureFormat.ARGB32, false);
        for (int y = 0; y < 8; y++)
            for (int x = 0; x < 8; x++)
                stripes.SetPixel(x, y, new Color(1, 1, 1, x < 2 ? 1 : 0));
        File.WriteAllBytes(Path.Combine(images, "Stripes.png"), stripes.EncodeToPNG());
        var script = Place("Profile Spot", "scene", "click #69", "frames 3", "click Load Image", "frames 3", "click FILEIO_folder_ps_img", "frames 2", "click /", "frames 2").ToList();
        foreach (string dir in images.Split('/').Where(d => d.Length > 0))
            script.AddRange(new[] { "click " + dir, "frames 2" });
        script.AddRange(new[] { "click Stripes.png", "frames 5", "click Load Image", "frames 3", "click Checker.png", "frames 5",
            "click user_Checker_Gobo", "frames 2", "click OK", "frames 5", "screen", "scene" });
        // a second spot takes the stripes, then the project is saved
        script.AddRange(new[] { "click Add Profile Spot", "frames 2", "mouse 400 450", "frames 2", "dblclick 400 450", "frames 5", "click #69", "frames 3",
            "click user_Stripes_Gobo", "frames 2", "click OK", "frames 5", "key LeftControl+S", "frames 5" });
        string output = Planner.Run(data, script.ToArray());
        Assert.EndsWith("cookie \"Protected_LensBlur\" alpha 0.969", FirstLight(output));
        Assert.Contains("Label \"user_Checker_Gobo\"", LastSettings(output, "Profile Spot Settings"));
        // Half the checker is clear, so about half the light passes.
        Assert.EndsWith("cookie \"Protected_LensBlur\" alpha 0.485", Lights(output).Last());
        // Reopened, each spot keeps its own gobo.
        string[] reopened = Lights(Planner.Run(data, "click Start Application", "frames 1", "click MyShow", "frames 5", "scene"));
        Assert.EndsWith("alpha 0.485", reopened[0]);
        Assert.EndsWith("alpha 0.242", reopened[1]);
    }

    [Fact]
    public void CtrlZTakesBackOnlyTheLastChange()
    {
        string output = Planner.Run(Planner.NewDataFolder(), Place("Parcan", "slide 69 50", "frames 3", "scene",
            "hold LeftControl", "key Z", "let LeftControl", "frames 3", "screen", "scene"));
        string project = output.Substring(output.LastIndexOf("\"Project:MyShow\""));
        Assert.Contains("light Spot intensity 1.1 range 20", output);
        Assert.StartsWith("light Spot intensity 2.2 range 20", Lights(output).Single());
        Assert.Contains("Intensity : 100", LastSettings(output, "Parcan Settings"));
        Assert.Contains("\"Parcan_Prefab\" active", project.Substring(0, project.IndexOf("\"DeletedObjects\"") < 0 ? project.Length : project.IndexOf("\"DeletedObjects\"")));
    }

    [Fact]
    public void NewLightsKeepTheLastUsedWattageAndBeam()
    {
        // Profile Spot: 1200 W and its second beam; the next one placed starts on both.
        string output = Planner.Run(Planner.NewDataFolder(), Place("Profile Spot", "click 650 W", "click 1200 W", "frames 2",
            "click 11-26 deg", "click 18-32 deg", "frames 2", "click Add Profile Spot", "frames 2", "mouse 400 450", "frames 2",
            "dblclick 400 450", "frames 5", "screen", "scene"));
        string settings = LastSettings(output, "Profile Spot Settings");
        Assert.Contains("Button \"1200 W\"", settings);
        Assert.Contains("Button \"18-32 deg\"", settings);
        Assert.StartsWith("light Spot intensity 1.625 range 25 spotAngle 25", LightAt(output, "pos (-2.485"));

        // Parcan: Par64 1000 W and its second beam; the next one placed starts on both.
        output = Planner.Run(Planner.NewDataFolder(), Place("Parcan", "click Par64 500 W", "click Par64 1000 W", "frames 2",
            "click CP61 Narrow Spot", "click CP62 Medium Flood", "frames 2", "click Add Parcan", "frames 2", "mouse 400 450", "frames 2",
            "dblclick 400 450", "frames 5", "screen", "scene"));
        settings = LastSettings(output, "Parcan Settings");
        Assert.Contains("Button \"Par64 1000 W\"", settings);
        Assert.Contains("Button \"CP62 Medium Flood\"", settings);
        Assert.StartsWith("light Spot intensity 3.4 range 25 spotAngle 24", LightAt(output, "pos (-2.485"));
    }

    [Fact]
    public void SelectingAFloodLeavesTheBeamNewFloodsStartOn()
    {
        // Flood A on 1000 W; B starts on it and goes back to 500 W; A is selected; C, placed next, starts on 500 W.
        string output = Planner.Run(Planner.NewDataFolder(), Place("Flood", "click 500 W", "click 1000 W", "frames 2",
            "click Add Flood", "frames 2", "mouse 400 450", "frames 2", "dblclick 400 450", "frames 5", "click 1000 W", "click 500 W", "frames 2",
            "mouse 512 440", "frames 2", "dblclick 512 440", "frames 5", "click Add Flood", "frames 2", "mouse 620 450", "frames 2",
            "dblclick 620 450", "frames 5", "screen", "scene"));
        Assert.Contains("Button \"500 W\"", LastSettings(output, "Flood Settings"));
        Assert.StartsWith("light Spot intensity 0.8 range 10", LightAt(output, "pos (0,-"));
        Assert.StartsWith("light Spot intensity 0.4 range 10", LightAt(output, "pos (2.396"));
    }

    [Fact]
    public void NewLightsStartOnABeamOfTheirWattage()
    {
        // Parcan: Birdie 50 W and its fourth beam, then Par64 500 W, then Ctrl+Z: the next one starts on Birdie 50 W, 60 deg.
        string output = Planner.Run(Planner.NewDataFolder(), Place("Parcan", "click Par64 500 W", "click Birdie 50 W", "frames 2",
            "click 12 deg 50w EXT", "click 60 deg 50w FNV", "frames 2", "mouse 900 330", "press", "release", "frames 2",
            "click Birdie 50 W", "click Par64 500 W", "frames 2", "mouse 900 330", "press", "release", "frames 2",
            "hold LeftControl", "key Z", "let LeftControl", "frames 3",
            "click Add Parcan", "frames 2", "mouse 400 450", "frames 2", "dblclick 400 450", "frames 5", "screen", "scene"));
        Assert.DoesNotContain("Exception", output);
        Assert.Contains("Button \"60 deg 50w FNV\"", LastSettings(output, "Parcan Settings"));
        Assert.StartsWith("light Spot intensity 0.5 range 5.5 spotAngle 60", LightAt(output, "pos (-2.485"));

        // Parcan A on Birdie 50 W; B starts on it and goes to Par64 500 W; A takes its fourth beam: C starts on Birdie 50 W, 60 deg.
        output = Planner.Run(Planner.NewDataFolder(), Place("Parcan", "click Par64 500 W", "click Birdie 50 W", "frames 2",
            "click Add Parcan", "frames 2", "mouse 400 450", "frames 2", "dblclick 400 450", "frames 5", "click Birdie 50 W", "click Par64 500 W", "frames 2",
            "mouse 512 440", "frames 2", "dblclick 512 440", "frames 5", "click 12 deg 50w EXT", "click 60 deg 50w FNV", "frames 2",
            "click Add Parcan", "frames 2", "mouse 620 450", "frames 2", "dblclick 620 450", "frames 5", "screen", "scene"));
        Assert.DoesNotContain("Exception", output);
        Assert.StartsWith("light Spot intensity 0.5 range 5.5 spotAngle 60", LightAt(output, "pos (2.396"));

        // Profile Spot: the same with 1200 W and its third beam.
        output = Planner.Run(Planner.NewDataFolder(), Place("Profile Spot", "click 650 W", "click 1200 W", "frames 2",
            "click Add Profile Spot", "frames 2", "mouse 400 450", "frames 2", "dblclick 400 450", "frames 5", "click 1200 W", "click 650 W", "frames 2",
            "mouse 512 440", "frames 2", "dblclick 512 440", "frames 5", "click 11-26 deg", "click 26-44 deg", "frames 2",
            "click Add Profile Spot", "frames 2", "mouse 620 450", "frames 2", "dblclick 620 450", "frames 5", "screen", "scene"));
        Assert.DoesNotContain("Exception", output);
        Assert.Contains("Button \"26-44 deg\"", LastSettings(output, "Profile Spot Settings"));
        Assert.StartsWith("light Spot intensity 1.35 range 25 spotAngle 35", LightAt(output, "pos (2.396"));
    }
}
