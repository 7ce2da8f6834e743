// The start's scene: what the Unity scene and its prefabs held, built in code with the project's classes.
using System.Collections.Generic;
using UnityEngine;

public static class Scene
{
    /// <summary>
    /// Holder is the inactive parent of every template, so templates are not drawn and their
    /// scripts do not run. MainCamera is kept so Build can reach its SPACE_GUI after the camera is
    /// built.
    /// </summary>
    static GameObject Holder, MainCamera;
    static GameObject[] DrawingPrefabs;
    static GameObject ControlCubePrefab, GizmoPrefab, ClipboardFigurePrefab;

    /// <summary>
    /// Collects every material made through Shared. It is copied into
    /// DrawObject.PrefabOrigMaterials once the drawing prefabs exist.
    /// </summary>
    static readonly List<Material> prefabMats = new List<Material>();
    static Material lanternBody, lanternYoke, lanternLens, symbolMat;

    /// Builds the templates under the inactive holder, then the main camera, the tools object and
    /// the default light. Needs Application.persistentDataPath set and FileIO.PreInit() done.
    public static void Build()
    {
        // Emptied first so a repeated Build does not carry materials over from an earlier one.
        prefabMats.Clear();
        Holder = new GameObject("Prefabs");
        Holder.active = false;

        // The lantern materials must exist before the lantern templates below use them. They are
        // made with Mat, not Shared, so they stay out of prefabMats.
        lanternBody = Mat("Lantern_Body", new Color(0.15f, 0.15f, 0.15f));
        lanternYoke = Mat("Lantern_Yoke", new Color(0.25f, 0.25f, 0.25f));
        lanternLens = Mat("Lantern_Lens", new Color(1, 1, 1));
        symbolMat = Mat("Light_Symbol", new Color(1, 0.8f, 0));

        // The slot numbers are the indices the drawing prefabs are known by; slot 12, the figure,
        // is reused as the restore template in BuildTools.
        DrawingPrefabs = new GameObject[14];
        DrawingPrefabs[0] = BoxStage();
        DrawingPrefabs[1] = RakedSeating();
        DrawingPrefabs[2] = StepsPrefab();
        DrawingPrefabs[3] = StagePrefab();
        DrawingPrefabs[4] = VenueOutline();
        DrawingPrefabs[5] = ProfileSpot();
        DrawingPrefabs[6] = FresnelPrefab();
        DrawingPrefabs[7] = FloodPrefab();
        DrawingPrefabs[8] = ParcanPrefab();
        DrawingPrefabs[9] = Walker();
        DrawingPrefabs[10] = CanvasBox();
        DrawingPrefabs[11] = CanvasSphere();
        DrawingPrefabs[12] = FigurePrefab();
        DrawingPrefabs[13] = LightingBar();
        // These three templates must exist before BuildMainCamera and BuildTools hand them to
        // their components.
        ControlCubePrefab = ControlCubeTemplate();
        GizmoPrefab = GizmoTemplate();
        ClipboardFigurePrefab = Template("Clipboard_Figure_Prefab");
        ClipboardFigurePrefab.AddComponent<Clipboard_Figure>();

        // Must come before the default light, which needs MainCamera's SPACE_GUI, and after every
        // Shared call so PrefabOrigMaterials holds them all.
        BuildMainCamera();
        BuildTools();

        GameObject house = new GameObject("Default Light");
        // Tilts the light 50 degrees downward and turns it -30 degrees about the vertical axis.
        house.transform.rotation = Quaternion.Euler(50, -30, 0);
        Light l = house.AddComponent<Light>();
        l.type = LightType.Directional;
        l.intensity = 0.5f;
        l.color = new Color(1, 1, 1);
        // The camera object is already active here, so SPACE_GUI's Awake and OnEnable ran before
        // this field was set.
        MainCamera.GetComponent<SPACE_GUI>().DefaultLights = new Light[] { l };   // the house lights
    }

    // Scene objects are built inactive and switched on once their fields are set, so Awake and
    // OnEnable see the inspector values as in the engine.
    static void BuildMainCamera()
    {
        GameObject go = MainCamera = new GameObject("Main Camera");
        go.active = false;
        // The tag lets Unity's Camera.main find this camera.
        go.tag = "MainCamera";
        // With the default rotation it sits 8 up and 16 back, looking along +z.
        go.transform.position = new Vector3(0, 8, -16);
        Camera cam = go.AddComponent<Camera>();
        cam.fieldOfView = 60;
        cam.nearClipPlane = 0.1f;
        cam.farClipPlane = 1000;
        cam.clearFlags = CameraClearFlags.SolidColor;

        CameraOrbit orbit = go.AddComponent<CameraOrbit>();
        orbit.ShowControlCube = true;
        orbit.ControlCubePrefab = ControlCubePrefab;

        SPACE_GUI gui = go.AddComponent<SPACE_GUI>();
        gui.ProjectSkin = Skin("Project_Skin");
        gui.TransformToolBoxSkin = Skin("TransformToolBox_Skin");
        gui.DrawingToolBoxSkin = Skin("DrawingToolBox_Skin");
        gui.PrefSkin = Skin("Pref_Skin");
        gui.AboutSkin = Skin("About_Skin");
        gui.ToolTipSkin = Skin("ToolTip_Skin");
        gui.BGColorPick = new ColorPick.Colorpicker();
        gui.ACColorPick = new ColorPick.Colorpicker();
        // An empty array, not null, so code looping over it finds nothing to hide.
        gui.HideGizmoNSTs = new GameObject[0];

        DrawObject draw = go.AddComponent<DrawObject>();
        draw.LineMaterial = Mat("Draw_Line", new Color(1, 1, 1));
        draw.FaceMaterial = Mat("Draw_Face", new Color(0.2f, 0.5f, 1, 0.3f));
        draw.CurrentMaterial = Mat("Draw_Current", new Color(1, 0.48f, 0));
        draw.EndMaterial = Mat("Draw_End", new Color(1, 0, 0));
        draw.SelectFaceMaterial = Mat("Draw_SelectFace", new Color(1, 1, 0, 0.3f));
        draw.SelectLineMaterial = Mat("Draw_SelectLine", new Color(1, 1, 0));
        draw.PlaceMeMaterial = Mat("Draw_PlaceMe", new Color(0, 1, 0, 0.5f));
        // A 0.5 by 1.8 by 0.5 box centred at y 0.9 spans y 0 to 1.8, so it stands on its own
        // origin.
        draw.PlaceMeMesh = Box("PlaceMe_Mesh", new Vector3(0.5f, 1.8f, 0.5f), new Vector3(0, 0.9f, 0));
        draw.SnapGridMat = Mat("Draw_SnapGrid", new Color(0.5f, 0.5f, 0.5f, 0.5f));
        // A snapshot taken after every drawing prefab is built; a Shared material made after this
        // line would be missing from it.
        draw.PrefabOrigMaterials = prefabMats.ToArray();
        // The same array instance Scene holds, not a copy.
        draw.DrawingPrefabs = DrawingPrefabs;
        draw.Skin = Skin("Draw_Skin");

        ObjectSelector sel = go.AddComponent<ObjectSelector>();
        sel.HighlightMaterial = Mat("Select_Highlight", new Color(1, 1, 0));
        sel.SelectedMaterial = Mat("Select_Selected", new Color(1, 0.48f, 0));
        sel.GroupMaterial = Mat("Select_Group", new Color(0, 0.8f, 1));

        TransformGizmo gizmo = go.AddComponent<TransformGizmo>();
        gizmo.gizmo = GizmoPrefab;
        gizmo.Skin = Skin("Gizmo_Skin");
        gizmo.OverMat = Mat("Gizmo_Over", new Color(1, 1, 0));
        gizmo.SnapGridMat = Mat("Gizmo_SnapGrid", new Color(0.5f, 0.5f, 0.5f, 0.5f));

        // Switching the object on runs Awake and OnEnable on every component added above, with all
        // fields already set.
        go.active = true;
    }

    static void BuildTools()
    {
        GameObject go = new GameObject("Tools");
        go.active = false;
        DeleteCopyPaste dcp = go.AddComponent<DeleteCopyPaste>();
        // Clipboard figures are made from the Clipboard_Figure template, and restored figures from
        // drawing prefab 12, the figure.
        dcp.TempHolderPrefabs = new GameObject[] { ClipboardFigurePrefab };
        dcp.RestoreHolderPrefabs = new GameObject[] { DrawingPrefabs[12] };
        MouseCursor mc = go.AddComponent<MouseCursor>();
        mc.Skin = Skin("Cursor_Skin");
        mc.CursorMat = Mat("Cursor_Material", new Color(1, 1, 1));
        go.active = true;
    }

    // ---- drawing prefabs (index map: shared/jobs.md) ----

    // A generated-mesh prefab: its script fills the mesh and the mesh collider. A drawing prefab is
    // named as its drawn objects are (PrefabName + FileIO.GOPrefabName), so a project load finds it.
    static GameObject MeshPrefab(string name, Material[] mats)
    {
        GameObject t = Template(name + FileIO.GOPrefabName);
        Mesh m = new Mesh();
        m.name = name + "_Mesh";
        t.AddComponent<MeshFilter>().mesh = m;
        t.AddComponent<MeshRenderer>().sharedMaterials = mats;
        t.AddComponent<MeshCollider>();
        return t;
    }

    static GameObject StagePrefab()
    {
        Material[] mats = { Shared("Stage_Top", new Color(0.2f, 0.2f, 0.2f)), Shared("Stage_Sides", new Color(0.1f, 0.1f, 0.1f)) };
        GameObject t = MeshPrefab("Stage", mats);
        Stage s = t.AddComponent<Stage>();
        // Starts empty rather than null.
        s.PolyPoints = new Vector3[0];
        s.SettingsSkin = Skin("Settings_Skin");
        s.PrefabMaterials = mats;
        return t;
    }

    static GameObject VenueOutline()
    {
        // Slots: floor, walls, ceiling (the ceiling child is made in Awake).
        Material[] mats = { Shared("Venue_Floor", new Color(0.4f, 0.4f, 0.4f)), Shared("Venue_Walls", new Color(0.6f, 0.6f, 0.6f)), Shared("Venue_Ceiling", new Color(0.5f, 0.5f, 0.5f)) };
        // The renderer gets only the floor and wall materials. The ceiling material reaches the
        // component only through PrefabMaterials, which holds all three.
        GameObject t = MeshPrefab("Venue_Outline", new Material[] { mats[0], mats[1] });
        Venue_Outline v = t.AddComponent<Venue_Outline>();
        v.PolyPoints = new Vector3[0];
        v.SettingsSkin = Skin("Settings_Skin");
        v.PrefabMaterials = mats;
        return t;
    }

    static GameObject RakedSeating()
    {
        // Slots 0-1: treads and the rest of the block; 2-4: the seat's three submeshes.
        Material[] mats = { Shared("Seating_Treads", new Color(0.3f, 0.3f, 0.3f)), Shared("Seating_Block", new Color(0.2f, 0.2f, 0.2f)),
            Shared("Seat_Cushion", new Color(0.6f, 0.1f, 0.1f)), Shared("Seat_Back", new Color(0.5f, 0.1f, 0.1f)), Shared("Seat_Frame", new Color(0.1f, 0.1f, 0.1f)) };
        // The renderer has all five slots; the seat mesh's three submeshes take slots 2 to 4.
        GameObject t = MeshPrefab("Raked_Seating", mats);
        Raked_Seating r = t.AddComponent<Raked_Seating>();
        r.SettingsSkin = Skin("Settings_Skin");
        r.PrefabMaterials = mats;
        // The seat stands in the unit cube (0,0,0)-(1,1,1): Raked_Seating places it by its left, front corner.
        r.Seat = Box("Seat_Mesh", new Vector3(1, 1, 1), new Vector3(0.5f, 0.5f, 0.5f), 3);
        // The values InitData gives a new block, so Awake builds a sound (empty) block too.
        r.Steps = 5; r.SeatHeight = 0.97f; r.SeatWidth = 0.54f; r.SeatDepth = 0.67f; r.LegRoom = 0.33f;
        r.Leftsize = 0; r.Middlesize = 1; r.Rightsize = 0;
        return t;
    }

    // The box stage is a box of the drawn size: Canvas_Box builds it, under its own name.
    static GameObject BoxStage()
    {
        Material[] mats = { Shared("Box_Stage_Material", new Color(0.3f, 0.2f, 0.1f)) };
        GameObject t = MeshPrefab("Box_Stage", mats);
        Canvas_Box c = t.AddComponent<Canvas_Box>();
        // Matches the name given to MeshPrefab, so the template and its drawn objects share
        // "Box_Stage"; CanvasBox leaves PrefabName unset.
        c.PrefabName = "Box_Stage";
        c.SettingsSkin = Skin("Settings_Skin");
        c.PrefabMaterials = mats;
        return t;
    }

    // A flight of steps is the stepped block Raked_Seating builds, under its own name; with no seat
    // mesh it carries no seats or aisles.
    static GameObject StepsPrefab()
    {
        // Only the two block slots; Seat stays unset, so there are no seat materials.
        Material[] mats = { Shared("Steps_Treads", new Color(0.3f, 0.2f, 0.1f)), Shared("Steps_Block", new Color(0.25f, 0.15f, 0.1f)) };
        GameObject t = MeshPrefab("Steps", mats);
        Raked_Seating r = t.AddComponent<Raked_Seating>();
        // Matches the MeshPrefab name "Steps", as BoxStage does for its own name.
        r.PrefabName = "Steps";
        r.SettingsSkin = Skin("Settings_Skin");
        r.PrefabMaterials = mats;
        // The same starting values as RakedSeating, so the flight starts as the same five-step
        // block.
        r.Steps = 5; r.SeatHeight = 0.97f; r.SeatWidth = 0.54f; r.SeatDepth = 0.67f; r.LegRoom = 0.33f;
        r.Leftsize = 0; r.Middlesize = 1; r.Rightsize = 0;
        return t;
    }

    static GameObject CanvasBox()
    {
        Material[] mats = { Shared("Canvas_Box_Cloth", new Color(0.9f, 0.9f, 0.9f)) };
        GameObject t = MeshPrefab("Canvas_Box", mats);
        Canvas_Box c = t.AddComponent<Canvas_Box>();
        c.SettingsSkin = Skin("Settings_Skin");
        c.PrefabMaterials = mats;
        return t;
    }

    static GameObject CanvasSphere()
    {
        Material[] mats = { Shared("Canvas_Sphere_Cloth", new Color(0.9f, 0.9f, 0.9f)) };
        GameObject t = MeshPrefab("Canvas_Sphere", mats);
        Canvas_Sphere c = t.AddComponent<Canvas_Sphere>();
        c.SettingsSkin = Skin("Settings_Skin");
        c.PrefabMaterials = mats;
        return t;
    }

    static GameObject LightingBar()
    {
        // Slots: the bar or truss tubes, and the wrap (joint) triangles.
        Material[] mats = { Shared("Lighting_Bar_Metal", new Color(0.7f, 0.7f, 0.7f)), Shared("Lighting_Bar_Wrap", new Color(0.5f, 0.5f, 0.5f)) };
        GameObject t = MeshPrefab("Lighting_Bar", mats);
        Lighting_Bar b = t.AddComponent<Lighting_Bar>();
        b.SettingsSkin = Skin("Settings_Skin");
        b.PrefabMaterials = mats;
        // All three arrays start empty rather than null.
        b.PLStartP = new Vector3[0];
        b.PLEndP = new Vector3[0];
        b.PLType = new int[0];
        return t;
    }

    // A lantern: spot Light, lantern mesh (3 material slots, slot 2 the lens), box collider, the
    // "LightSymbol" gizmo child. count = lantern meshes the script indexes (Toolset spec tables).
    static GameObject Lantern(string name, int count, out Mesh[] lanterns)
    {
        // Named like the lanterns drawn from it; the EditableLight tag marks the template and
        // every copy of it.
        GameObject t = Template(name + FileIO.GOPrefabName);
        t.tag = "EditableLight";
        lanterns = new Mesh[count];
        // Each mesh grows with its index: i 0 gives 0.3 by 0.35 by 0.5, and i 2 gives 0.38 by 0.43
        // by 0.7, all centred 0.2 up. With three submeshes the ±z faces fall in submesh 2, the
        // lens slot.
        for (int i = 0; i < count; i++)
            lanterns[i] = Box(name + "_Lantern" + i, new Vector3(0.3f + 0.04f * i, 0.35f + 0.04f * i, 0.5f + 0.1f * i), new Vector3(0, 0.2f, 0), 3);
        // Only the first lantern mesh is shown, and the box collider takes that mesh's bounds.
        Solid(t, lanterns[0], new Material[] { lanternBody, lanternYoke, lanternLens }, true);
        Light l = t.AddComponent<Light>();
        l.type = LightType.Spot;
        l.range = 16;
        l.spotAngle = 30;
        l.intensity = 1;
        l.color = new Color(1, 1, 1);
        l.shadows = LightShadows.Soft;
        GameObject sym = Child("LightSymbol", t.transform, new Vector3(0, 0.6f, 0));
        // The symbol has no collider.
        Solid(sym, Box("LightSymbol_Mesh", new Vector3(0.15f, 0.15f, 0.15f), Vector3.zero), new Material[] { symbolMat }, false);
        return t;
    }

    static GameObject ProfileSpot()
    {
        Mesh[] lanterns;
        GameObject t = Lantern("Profile_Spot", 3, out lanterns);
        Profile_Spot p = t.AddComponent<Profile_Spot>();
        p.lanterns = lanterns;
        p.SettingsSkin = Skin("Settings_Skin");
        p.LightEnabled = true;
        p.Intensity = 100;
        p.selectedgobo = -1;    // -1: the open gobo (AssetManager.Gobos may be empty)
        // The starting beam angle lies between the minimum and maximum angles: 24 between 16 and
        // 32.
        p.currentminang = 16; p.currentmaxang = 32; p.beamangle = 24;
        return t;
    }

    static GameObject FresnelPrefab()
    {
        Mesh[] lanterns;
        GameObject t = Lantern("Fresnel", 3, out lanterns);
        Fresnel f = t.AddComponent<Fresnel>();
        f.lanterns = lanterns;
        f.SettingsSkin = Skin("Settings_Skin");
        f.LightEnabled = true;
        f.Intensity = 100;
        // Again the beam angle lies inside the range: 24.5 between 9 and 40.
        f.currentminang = 9; f.currentmaxang = 40; f.beamangle = 24.5f;
        return t;
    }

    static GameObject FloodPrefab()
    {
        Mesh[] lanterns;
        // Flood indexes two lantern meshes; the other three lantern types index three.
        GameObject t = Lantern("Flood", 2, out lanterns);
        Flood f = t.AddComponent<Flood>();
        f.lanterns = lanterns;
        f.SettingsSkin = Skin("Settings_Skin");
        f.LightEnabled = true;
        f.Intensity = 100;
        return t;
    }

    static GameObject ParcanPrefab()
    {
        Mesh[] lanterns;
        GameObject t = Lantern("Parcan", 3, out lanterns);
        Parcan p = t.AddComponent<Parcan>();
        p.lanterns = lanterns;
        p.SettingsSkin = Skin("Settings_Skin");
        p.LightEnabled = true;
        p.Intensity = 100;
        return t;
    }

    // The walkthrough person: a body, a child camera that takes over while walking, and the
    // stand-in first-person controller that walks and turns it.
    static GameObject Walker()
    {
        // Named without the FileIO.GOPrefabName suffix that MeshPrefab and Lantern add.
        GameObject t = Template("Walker");
        // The 1.8-high body, centred 0.9 below the root, spans -1.8 to 0, so the root and its
        // camera sit at the top of the body.
        GameObject body = Child("Body", t.transform, new Vector3(0, -0.9f, 0));
        Solid(body, Box("Walker_Mesh", new Vector3(0.5f, 1.8f, 0.5f), Vector3.zero), new Material[] { Mat("Walker_Material", new Color(0.3f, 0.6f, 0.3f)) }, false);
        GameObject camgo = Child("Camera", t.transform, new Vector3(0, 0, 0));
        camgo.tag = "MainCamera";
        Camera cam = camgo.AddComponent<Camera>();
        cam.fieldOfView = 60;
        cam.nearClipPlane = 0.1f;
        cam.farClipPlane = 1000;
        cam.clearFlags = CameraClearFlags.SolidColor;
        // The controller moves the root and turns the child camera given as its view.
        t.AddComponent<FirstPersonController>().view = camgo.transform;
        return t;
    }

    // The figure: root tagged Figure with its name label, a red main control (FControllerMain)
    // and the body controls (FController), all direct children of the root.
    static GameObject FigurePrefab()
    {
        // Built without the name suffix; Figure.InitData renames a placed figure to "Figure" plus
        // FileIO.GOPrefabName.
        GameObject t = Template("Figure_Prefab");
        t.tag = "Figure";
        // Only the skin material is Shared, so DrawObject backs it up; the control materials are
        // not.
        Material skin = Shared("Figure_Skin", new Color(0.8f, 0.7f, 0.6f));
        Material ctrl = Mat("Figure_Control", new Color(0, 0.6f, 1));
        GameObject body = Child("Body", t.transform, Vector3.zero);
        body.tag = "Figure";
        // The 0.5 by 1.8 by 0.3 body stands from y 0 to 1.8 on the root and has no collider.
        Solid(body, Box("Figure_Mesh", new Vector3(0.5f, 1.8f, 0.3f), new Vector3(0, 0.9f, 0)), new Material[] { skin }, false);
        // The name label sits 2.0 up; Figure.Previs hides it on the copy that follows the cursor.
        GameObject nameholder = Child("nameholder", t.transform, new Vector3(0, 2.0f, 0));
        // One mesh is shared by all five body controls. Its 1.5 size, times their 0.1 scale, gives
        // 0.15 in figure space.
        Mesh ctrlMesh = Box("FController_Mesh", new Vector3(1.5f, 1.5f, 1.5f), Vector3.zero);
        // Figure.Awake collects every direct child whose tag contains "FController", which gives
        // six here. InitData selects only the five tagged exactly "FController", leaving this main
        // control out.
        GameObject main = Child("FControllerMain", t.transform, new Vector3(0, 1.0f, 0));
        main.tag = "FControllerMain";
        Solid(main, Box("FControllerMain_Mesh", new Vector3(0.2f, 0.2f, 0.2f), Vector3.zero), new Material[] { Mat("Figure_MainControl", new Color(1, 0, 0)) }, true);
        string[] names = { "Head", "LeftHand", "RightHand", "LeftFoot", "RightFoot" };
        // The head is at 1.7, the hands at x ±0.6 and height 1.1, and the feet at x ±0.2 and
        // height 0.1.
        Vector3[] at = { new Vector3(0, 1.7f, 0), new Vector3(-0.6f, 1.1f, 0), new Vector3(0.6f, 1.1f, 0), new Vector3(-0.2f, 0.1f, 0), new Vector3(0.2f, 0.1f, 0) };
        GameObject[] controls = new GameObject[names.Length];
        for (int i = 0; i < names.Length; i++)
        {
            GameObject c = Child(names[i], t.transform, at[i]);
            c.tag = "FController";
            c.transform.localScale = new Vector3(0.1f, 0.1f, 0.1f);   // the body controls' size, which TransformGizmo keeps
            // The box collider takes the unscaled mesh bounds, 1.5, which the 0.1 scale shrinks to
            // 0.15.
            Solid(c, ctrlMesh, new Material[] { ctrl }, true);
            controls[i] = c;
        }
        main.AddComponent<FigureControllerPoints>().OtherControls = controls;
        // Added after all controls exist, since Figure.Awake scans the children; under the
        // inactive holder, that Awake has not run yet.
        Figure f = t.AddComponent<Figure>();
        f.nameholder = nameholder;
        return t;
    }

    // ---- view cube and gizmo ----

    // The view cube: its own camera (bottom-left corner, drawn over the main view) looking at a
    // cube on layer 9 whose faces are named as ControlCube.cs switches on.
    static GameObject ControlCubeTemplate()
    {
        GameObject t = Template("ControlCube Camera");
        // Placed 1000 below the origin, away from the stage.
        t.transform.position = new Vector3(0, -1000, 0);
        Camera cam = t.AddComponent<Camera>();
        // Covers the bottom-left 10 percent of the width and 14 percent of the height. Depth 1
        // draws it after cameras left at the default depth 0.
        cam.rect = new Rect(0, 0, 0.1f, 0.14f);
        cam.depth = 1;
        // The mask 1 << 9 is 512: only objects on layer 9 are drawn, and each cube part sets that
        // layer itself.
        cam.cullingMask = 1 << 9;
        cam.fieldOfView = 30;
        cam.nearClipPlane = 0.1f;
        cam.farClipPlane = 10;
        // The cube sits 4 ahead, inside the 0.1 to 10 clip range.
        GameObject cube = Child("Cube", t.transform, new Vector3(0, 0, 4));
        cube.layer = 9;
        Material face = Mat("ControlCube_Face", new Color(0.8f, 0.8f, 0.8f));
        GameObject core = Child("ControlCube", cube.transform, Vector3.zero);
        core.layer = 9;
        Solid(core, Box("ControlCube_Mesh", new Vector3(0.9f, 0.9f, 0.9f), Vector3.zero), new Material[] { face }, true);
        // A face seen by a camera turned to (yaw, pitch) = TargetRot: "left" is at -x, "back" at -z.
        string[] names = { "up", "down", "left", "right", "back", "forward" };
        // The faces sit at ±0.5 on each axis, just outside the 0.45 half-size of the 0.9 core.
        // Each is a 0.8 square, 0.02 thick.
        Vector3[] at = { new Vector3(0, 0.5f, 0), new Vector3(0, -0.5f, 0), new Vector3(-0.5f, 0, 0), new Vector3(0.5f, 0, 0), new Vector3(0, 0, -0.5f), new Vector3(0, 0, 0.5f) };
        Vector3[] size = { new Vector3(0.8f, 0.02f, 0.8f), new Vector3(0.8f, 0.02f, 0.8f), new Vector3(0.02f, 0.8f, 0.8f), new Vector3(0.02f, 0.8f, 0.8f), new Vector3(0.8f, 0.8f, 0.02f), new Vector3(0.8f, 0.8f, 0.02f) };
        for (int i = 0; i < 6; i++)
        {
            GameObject f = Child(names[i], cube.transform, at[i]);
            f.layer = 9;
            Solid(f, Box("ControlCube_" + names[i], size[i], Vector3.zero), new Material[] { face }, true);
        }
        t.AddComponent<ControlCube>().Cube = cube;
        return t;
    }

    // The transform gizmo: GizmoHideSelect shows one of Move/Rotate/Scale; the handles are layer-8
    // colliders whose names hold Xaxis/Yaxis/Zaxis (two of them for a plane) or Center.
    static GameObject GizmoTemplate()
    {
        GameObject t = Template("Gizmo");
        t.layer = 8;
        Material x = Mat("Gizmo_X", new Color(1, 0, 0)), y = Mat("Gizmo_Y", new Color(0, 1, 0)), z = Mat("Gizmo_Z", new Color(0, 0, 1));
        Material c = Mat("Gizmo_Center", new Color(1, 1, 1)), p = Mat("Gizmo_Plane", new Color(1, 1, 0, 0.5f));
        // The axis bars are 1 long and 0.08 thick; each is placed centred 0.6 out, so the X bar
        // spans x 0.1 to 1.1.
        Vector3 ax = new Vector3(1, 0.08f, 0.08f), ay = new Vector3(0.08f, 1, 0.08f), az = new Vector3(0.08f, 0.08f, 1);
        GameObject move = Child("Move", t.transform, Vector3.zero);
        Handle(move, "Xaxis", new Vector3(0.6f, 0, 0), ax, x);
        Handle(move, "Yaxis", new Vector3(0, 0.6f, 0), ay, y);
        Handle(move, "Zaxis", new Vector3(0, 0, 0.6f), az, z);
        // A plane handle's name joins its two axis names.
        Handle(move, "XaxisYaxis", new Vector3(0.3f, 0.3f, 0), new Vector3(0.25f, 0.25f, 0.02f), p);
        Handle(move, "YaxisZaxis", new Vector3(0, 0.3f, 0.3f), new Vector3(0.02f, 0.25f, 0.25f), p);
        Handle(move, "XaxisZaxis", new Vector3(0.3f, 0, 0.3f), new Vector3(0.25f, 0.02f, 0.25f), p);
        Handle(move, "Center", Vector3.zero, new Vector3(0.15f, 0.15f, 0.15f), c);
        // Rotation rings stand as one grip each on the ring around that axis.
        GameObject rotate = Child("Rotate", t.transform, Vector3.zero);
        // The X grip at (0, 0.7, 0.7) lies about 0.99 from the x axis (the square root of 0.98),
        // on that axis's ring.
        Handle(rotate, "Xaxis", new Vector3(0, 0.7f, 0.7f), new Vector3(0.05f, 0.2f, 0.2f), x);
        Handle(rotate, "Yaxis", new Vector3(0.7f, 0, 0.7f), new Vector3(0.2f, 0.05f, 0.2f), y);
        Handle(rotate, "Zaxis", new Vector3(0.7f, 0.7f, 0), new Vector3(0.2f, 0.2f, 0.05f), z);
        Handle(rotate, "Center", Vector3.zero, new Vector3(0.2f, 0.2f, 0.2f), c);
        GameObject scale = Child("Scale", t.transform, Vector3.zero);
        // The scale grips are 0.15 cubes at the end of each axis, 1.0 out.
        Handle(scale, "Xaxis", new Vector3(1.0f, 0, 0), new Vector3(0.15f, 0.15f, 0.15f), x);
        Handle(scale, "Yaxis", new Vector3(0, 1.0f, 0), new Vector3(0.15f, 0.15f, 0.15f), y);
        Handle(scale, "Zaxis", new Vector3(0, 0, 1.0f), new Vector3(0.15f, 0.15f, 0.15f), z);
        Handle(scale, "XaxisYaxis", new Vector3(0.5f, 0.5f, 0), new Vector3(0.25f, 0.25f, 0.02f), p);
        Handle(scale, "YaxisZaxis", new Vector3(0, 0.5f, 0.5f), new Vector3(0.02f, 0.25f, 0.25f), p);
        Handle(scale, "XaxisZaxis", new Vector3(0.5f, 0, 0.5f), new Vector3(0.25f, 0.02f, 0.25f), p);
        Handle(scale, "Center", Vector3.zero, new Vector3(0.2f, 0.2f, 0.2f), c);
        t.AddComponent<GizmoHideSelect>();
        return t;
    }

    static void Handle(GameObject parent, string name, Vector3 pos, Vector3 size, Material mat)
    {
        // Layers are not inherited, so the group object and each handle set layer 8 themselves;
        // setting the parent again on each call changes nothing.
        parent.layer = 8;
        GameObject h = Child(name, parent.transform, pos);
        h.layer = 8;
        // The mesh name joins the group and handle names, as in "Gizmo_Move_Xaxis".
        Solid(h, Box("Gizmo_" + parent.name + "_" + name, size, Vector3.zero), new Material[] { mat }, true);
    }

    // ---- helpers ----

    static GameObject Template(string name) { return Child(name, Holder.transform, Vector3.zero); }

    static GameObject Child(string name, Transform parent, Vector3 localPos)
    {
        GameObject g = new GameObject(name);
        g.transform.parent = parent;
        // Set after parenting, so the offset is taken in the parent's space.
        g.transform.localPosition = localPos;
        return g;
    }

    static void Solid(GameObject g, Mesh mesh, Material[] mats, bool collider)
    {
        g.AddComponent<MeshFilter>().mesh = mesh;
        g.AddComponent<MeshRenderer>().sharedMaterials = mats;
        if (collider)
        {
            BoxCollider b = g.AddComponent<BoxCollider>();
            // Fits the collider to the mesh bounds in local space, so it follows the object's
            // scale.
            b.center = mesh.bounds.center;
            b.size = mesh.bounds.size;
        }
    }

    /// <summary>
    /// The "as" cast yields null when the resource is missing or is not a GUISkin.
    /// </summary>
    static GUISkin Skin(string name) { return Resources.Load(name) as GUISkin; }

    static Material Mat(string name, Color color)
    {
        Material m = new Material(Shader.Find("Diffuse"));
        m.name = name;
        m.color = color;
        return m;
    }

    // A drawing-prefab material: DrawObject backs these up and restores them (PrefabOrigMaterials).
    static Material Shared(string name, Color color)
    {
        Material m = Mat(name, color);
        prefabMats.Add(m);
        return m;
    }

    /// A box placeholder mesh of the given size around center, its six faces spread over subs submeshes.
    static Mesh Box(string name, Vector3 size, Vector3 center, int subs = 1)
    {
        // The face order is +x, -x, +y, -y, +z, -z. Each face gets its own four vertices, so
        // normals stay flat.
        Vector3[] normal = { new Vector3(1, 0, 0), new Vector3(-1, 0, 0), new Vector3(0, 1, 0), new Vector3(0, -1, 0), new Vector3(0, 0, 1), new Vector3(0, 0, -1) };
        Vector3[] verts = new Vector3[24], norms = new Vector3[24];
        Vector2[] uv = new Vector2[24];
        Vector4[] tan = new Vector4[24];
        List<int>[] tris = new List<int>[subs];
        for (int s = 0; s < subs; s++) tris[s] = new List<int>();
        for (int f = 0; f < 6; f++)
        {
            Vector3 n = normal[f];
            // For the ±y faces the usual up would be parallel to the normal, and the cross
            // products would be zero, so z is used instead.
            Vector3 up = Mathf.Abs(n.y) > 0.5f ? new Vector3(0, 0, 1) : new Vector3(0, 1, 0);
            // For +x, up (0,1,0) gives u = (0,0,-1) and w = (0,1,0), two edge directions lying in
            // the face.
            Vector3 u = Vector3.Cross(up, n), w = Vector3.Cross(n, u);
            for (int k = 0; k < 4; k++)
            {
                // k runs 0 to 3 through (su, sw) = (-,-), (-,+), (+,+), (+,-), going around the
                // face's corners.
                float su = (k == 0 || k == 1) ? -0.5f : 0.5f, sw = (k == 0 || k == 3) ? -0.5f : 0.5f;
                int i = f * 4 + k;
                // Scaled per axis by size. With size 1 and centre 0.5, the +x face lands at x = 1.
                verts[i] = center + Vector3.Scale(n * 0.5f + u * su + w * sw, size);
                norms[i] = n;
                uv[i] = new Vector2(su + 0.5f, sw + 0.5f);
                tan[i] = new Vector4(u.x, u.y, u.z, -1);
            }
            // sub = f * subs / 6 in whole numbers. With subs 3, faces 0 to 1 (±x) go to submesh 0,
            // faces 2 to 3 (±y) to 1, and faces 4 to 5 (±z) to 2; with subs 1 all six go to 0.
            int b = f * 4, sub = f * subs / 6;
            tris[sub].AddRange(new int[] { b, b + 2, b + 1, b, b + 3, b + 2 });  // clockwise seen from outside
        }
        Mesh m = new Mesh();
        m.name = name;
        m.vertices = verts;
        m.normals = norms;
        m.uv = uv;
        m.tangents = tan;
        // The submesh count must be set before SetTriangles fills each index below it.
        m.subMeshCount = subs;
        for (int s = 0; s < subs; s++) m.SetTriangles(tris[s].ToArray(), s);
        return m;
    }
}
