/*
 * Runs the scene drawing tools of an editor: box drawing (DrawMethod 0), polygon extrusion (1),
 * prefab placing (2), walker possess (3), marquee selection (4), material picking and setting (5),
 * line shapes (6) and point editing of an existing polygon (100). Update drives each tool as a
 * small stage machine held in DrawingStage. Each frame it turns the mouse ray into a Cursor on a
 * hit, the ground or a helper plane, snaps it, and when the tool completes it writes the result
 * into static Toolset fields before instantiating a prefab that reads them through InitData.
 * Display draws a panel whose typed position goes into customcursor; while customedit is true the
 * tools read that position instead of the mouse, and customadd stands in for a click. OnPostRender
 * draws GL previews from the Cursor, D1-D3, PolyPoints, TPolyPoints and PolyLines state that
 * Update leaves behind in the same frame.
 */
using System;
using System.Text.RegularExpressions;
using System.Globalization;
using System.Collections.Generic;
using UnityEngine;

public class DrawObject : MonoBehaviour 
{
    // Unity Values
    private bool AwaitReleaseClick = false;
    /// <summary>
    /// Set before the outline passes in OnPostRender. Polygon edges, line segments, point-edit
    /// edges and the box edges all draw with it, and the point-edit face pass comes after it.
    /// </summary>
    public Material LineMaterial;
    /// <summary>
    /// Used for the translucent face passes (polygon caps, point-edit faces, box sides). It is also
    /// used for the cursor cross of the box, prefab and possess tools, so a change here changes
    /// those crosses too.
    /// </summary>
    public Material FaceMaterial;
    /// <summary>
    /// Used for the cursor cross of the polygon, line and point-edit tools. Point editing draws a
    /// second cross with it on the top plane.
    /// </summary>
    public Material CurrentMaterial;
    /// <summary>
    /// Marks the first polygon point in stage 1 and the open start of a line segment, so the user
    /// can see where the shape began.
    /// </summary>
    public Material EndMaterial;
    /// <summary>
    /// Fill of the marquee quad, drawn in screen pixels under a pixel matrix.
    /// </summary>
    public Material SelectFaceMaterial;
    /// <summary>
    /// Used for the marquee outline and for the marquee cursor cross.
    /// </summary>
    public Material SelectLineMaterial;
    /// <summary>
    /// Material of the walker preview. The preview is drawn at the cursor on each frame in which
    /// the possess tool is waiting for its click.
    /// </summary>
    public Material PlaceMeMaterial;
    /// <summary>
    /// Drawn with an identity rotation and unit scale, so the mesh's own pivot sits exactly on the
    /// cursor point.
    /// </summary>
    public Mesh PlaceMeMesh;
    /// <summary>
    /// Cleared near the top of every Update and set again only by possess stage 0. The preview mesh
    /// at the end of Update therefore draws only on frames where that stage ran.
    /// </summary>
    private bool DrawWalker = false;
    /// <summary>
    /// True when the latest possess raycast hit something under the project root. The placement
    /// click is ignored while it is false, and a frame with no hit turns it false again.
    /// </summary>
    private bool CanWalk = false;
    /// <summary>
    /// Material set before the GL.LINES pass that draws the snap grid in OnPostRender.
    /// </summary>
    public Material SnapGridMat;
    /// <summary>
    /// Chooses the grid plane for OnPostRender. Most stages set it back to 0 each frame. Only the
    /// height stages of the box and polygon tools raise it to 1 or 2, and point editing forces it
    /// to 0 inside OnPostRender itself.
    /// </summary>
    public int griddir = 0;
    /// <summary>
    /// Edge size of the box collider used while Ctrl inserts points. An edge is found only when its
    /// linecast passes through this 0.1-unit box at the mouse, so a larger value picks edges from
    /// further away and a smaller one needs a more exact click.
    /// </summary>
    private Vector3 InsertSize = new Vector3(0.1f,0.1f,0.1f);
    /// <summary>
    /// Index into PolyPoints (and TPolyPoints in point editing) of the point being dragged, or -1
    /// for none. The line tool stores 1 or 2 here instead of an index.
    /// </summary>
    private int SelectedPolyPoint = -1;
    /// <summary>
    /// Index into PolyLines of the segment whose end is being moved or which is about to be
    /// deleted, or -1 for none.
    /// </summary>
    private int SelectedPolyLine = -1;
    /// <summary>
    /// Half-width of the pick square in world units. The polygon and line tools test the x and z
    /// distances against it, and point editing tests y as well, so 0.15 gives a 0.3-unit square or
    /// cube.
    /// </summary>
    private float PointCol = 0.15f;
    /// <summary>
    /// Holds the prefab preview. Its length is 0 or 1, and element 0 is the instance to destroy.
    /// Every destroy path swaps in a new empty array first, so no later frame reaches the destroyed
    /// object.
    /// </summary>
    private GameObject[] tempgo = new GameObject[0];

    // Variables
    private Vector3 Cursor = Vector3.zero;
    /// <summary>
    /// Mouse point on the top plane in point editing. It is paired with Cursor on the base plane
    /// and drawn as a second cross.
    /// </summary>
    private Vector3 TopCursor = Vector3.zero;
    /// <summary>
    /// Cursor value from the end of the previous Update. Comparing against it sets poshaschanged,
    /// which decides whether Display rewrites or parses its fields.
    /// </summary>
    private Vector3 OldCursor = Vector3.zero;
    /// <summary>
    /// Time.time of the last single click. A click counts as double when Time.time minus this value
    /// is within Toolset.DoubleClickSpd. The tools store 0 or -1 here to make the next click count
    /// as single.
    /// </summary>
    private float doubleClickStart = 0.0f;
    /// <summary>
    /// Stage of the active tool: 0 waits for the first input, and 1 and 2 are the later steps.
    /// Every finish and reset path puts it back to 0, and the OnPostRender previews branch on the
    /// same value.
    /// </summary>
    private int DrawingStage = 0;
    /// <summary>
    /// True while Shift is held during drawing. All tool input in Update is skipped then, and the
    /// point-edit cursor crosses are hidden.
    /// </summary>
    private bool AllowCameraToMove = false;
    /// <summary>
    /// Value of Toolset.TransformDragging saved when Shift goes down and restored when it is
    /// released.
    /// </summary>
    private bool CameraMoveOldDraggingVal = false;

    /// <summary>
    /// True while Ctrl or Alt is held in the polygon, line or point-edit tools. A click then edits
    /// existing points instead of adding new ones, and the normal add-point release is ignored.
    /// </summary>
    private bool movingpoint = false;
    /// <summary>
    /// True when Alt started moving mode. A click then deletes a point or segment instead of moving
    /// or inserting one.
    /// </summary>
    private bool movingpointSubtract = false;
    /// <summary>
    /// Temporary insert collider that follows the mouse on the base plane. It exists while Ctrl
    /// (or, in the line tool, Ctrl or Alt) is held, and for one frame when a line point splits a
    /// segment.
    /// </summary>
    private GameObject tempinsertgo;
    /// <summary>
    /// Second insert collider, which follows the mouse on the top plane during point editing so top
    /// edges can be found.
    /// </summary>
    private GameObject tempinsertgotop;
    /// <summary>
    /// Last BoxCollider added to an insert object. It is only used to set the collider size right
    /// after creation.
    /// </summary>
    private BoxCollider insertcol;
    /// <summary>
    /// True when the point being dragged in point editing was picked or inserted on the top ring.
    /// Its base partner is then derived from the top, not the other way round.
    /// </summary>
    private bool isTopHit = false;
    /// <summary>
    /// True from the stage 0 polygon click until the first release is seen in stage 1.
    /// </summary>
    private bool polymouseupwait = false;

    // Variables
    private Vector3 D1 = Vector3.zero;
    /// <summary>
    /// D1 is the first box corner, D2 the opposite footprint corner on the same level and D3 the
    /// height point. In the marquee they hold screen pixel positions instead of world points.
    /// </summary>
    private Vector3 D2 = Vector3.zero;
    /// <summary>
    /// Only D3.y is read by the box preview and by the height of the created box, since D3.x and
    /// D3.z come from D2.
    /// </summary>
    private Vector3 D3 = Vector3.zero;

    // Variables
    private Plane DrawingPlane;
    /// <summary>
    /// Vertical plane with its normal along x, through the far corner or the last polygon point,
    /// used to read height from the mouse. In point editing it is reused as the top plane through
    /// PolyCentreTop.
    /// </summary>
    private Plane DrawingPlaneRight;
    /// <summary>
    /// Vertical plane with its normal along z, through the same point as DrawingPlaneRight.
    /// Together the two planes give a height reading for most view directions.
    /// </summary>
    private Plane DrawingPlaneForward;
    /// <summary>
    /// Last mouse ray. Point moving reads dRay.GetPoint(Dist) from it, so dRay and Dist have to
    /// come from the same plane raycast.
    /// </summary>
    private Ray dRay;
    /// <summary>
    /// Mouse ray cast against the top plane in point editing. It is built from the same mouse
    /// position as dRay.
    /// </summary>
    private Ray topRay;
    /// <summary>
    /// Distance along dRay of the last plane raycast, so that GetPoint(Dist) gives the mouse point
    /// on that plane.
    /// </summary>
    private float Dist;
    /// <summary>
    /// Distance along topRay of the top plane hit in point editing.
    /// </summary>
    private float DistTr;
    /// <summary>
    /// Materials of the drawing prefabs. They are backed up in Awake and restored on Reset and
    /// OnDisable.
    /// </summary>
    public Material[] PrefabOrigMaterials;
    /// <summary>
    /// Prefabs created by the tools, indexed by Toolset.DrawPrefabNo. Every tool instantiates the
    /// entry at that index, so the index must be valid whenever a tool finishes.
    /// </summary>
    public GameObject[] DrawingPrefabs;

    /// <summary>
    /// Working point list of the polygon tool. Finishing hands this very list object to
    /// Toolset.PolyPoints, and point editing replaces it with Toolset's list, so a change on one
    /// side is visible on the other.
    /// </summary>
    private List<Vector3> PolyPoints = new List<Vector3>();
    /// <summary>
    /// Top ring of points in point editing. It is kept the same length as PolyPoints, and a base
    /// point and its top share the same index.
    /// </summary>
    private List<Vector3> TPolyPoints = new List<Vector3>();

    /// <summary>
    /// Segments of the line tool. On finish they are copied into new Toolset.Lines objects.
    /// </summary>
    private List<Lines> PolyLines = new List<Lines>();

    /// <summary>
    /// Base mouse point raised by PolyHeight in object space, which is the top partner of a base
    /// point.
    /// </summary>
    private Vector3 eqtop = Vector3.zero;
    /// <summary>
    /// Top mouse point lowered by PolyHeight in object space, which is the base partner of a top
    /// point.
    /// </summary>
    private Vector3 eqbase = Vector3.zero;

    /// <summary>
    /// Helper transform that carries the edited object's rotation for snapping and for the grid in
    /// point editing. It only exists between point-edit stage 0 and the end of the edit.
    /// </summary>
    private GameObject GridBaseTransform;

    /// <summary>
    /// True while a line segment is open, that is, while TempPoint is set and its end is still to
    /// be placed.
    /// </summary>
    private bool Endpoint = false;
    /// <summary>
    /// Start point of the open line segment.
    /// </summary>
    private Vector3 TempPoint;
    /// <summary>
    /// Triangle indices into PolyPoints, three per triangle, used for the face previews.
    /// </summary>
    private List<int> Tri = new List<int>();
	
	/// <summary>
	/// GUI skin set before the panel is drawn. Its named styles such as "Label2" and "Expand-Down"
	/// must exist in it.
	/// </summary>
	public GUISkin Skin;
    /// <summary>
    /// Panel width. It is copied from the tooltip rectangle width on every OnGUI.
    /// </summary>
    private float DialogueWidth;
    /// <summary>
    /// Current panel height: expandedheight when the panel is open, 50 when it is collapsed.
    /// </summary>
    private float DialogueHeight = 170f;
    /// <summary>
    /// Panel height to restore when the sidebar is expanded again.
    /// </summary>
    private float expandedheight = 170f;

    /// <summary>
    /// Keyboard control ID of the field being edited, or 0 for none.
    /// </summary>
    private int editcontrol = 0;
    /// <summary>
    /// True while a panel text field has focus. Parsing waits until it turns false.
    /// </summary>
    private bool editing = false;
    /// <summary>
    /// True while the mouse is over the panel on a Repaint, or while ControlCube is on. The tools
    /// then take their position from customcursor instead of the mouse.
    /// </summary>
    private bool customedit = false;
    /// <summary>
    /// Set by the OK button and cleared by whichever tool uses it. It acts as a click coming from
    /// the panel.
    /// </summary>
    private bool customadd = false;

    /// <summary>
    /// Whether the panel shows its fields (true) or only its title bar (false).
    /// </summary>
    private bool expandsidebar = true;

    /// <summary>
    /// Starts true so the fields are filled on the first Display. Later it is set at the end of
    /// Update from whether the Cursor moved.
    /// </summary>
    private bool poshaschanged = true;

    /// <summary>
    /// True while a panel edit of a point is live in point editing. In that case otop and obottom
    /// hold the values to restore.
    /// </summary>
    private bool fedit = false;
    /// <summary>
    /// True once OK is pressed during a live panel edit, so leaving the panel keeps the typed
    /// position instead of undoing it.
    /// </summary>
    private bool committed = false;
    /// <summary>
    /// Position typed in the panel, clamped to ±50 on each axis. While customedit is true the tools
    /// copy it into Cursor.
    /// </summary>
    private Vector3 customcursor = Vector3.zero;
    /// <summary>
    /// Point that the panel edits in point editing. It is set on each mouse release.
    /// </summary>
    private int LastSelectedPolyPoint = 0;
    /// <summary>
    /// Top point as it was before the current panel edit.
    /// </summary>
    private Vector3 otop = Vector3.zero;
    /// <summary>
    /// Base point as it was before the current panel edit.
    /// </summary>
    private Vector3 obottom = Vector3.zero;
    /// <summary>
    /// Draw method of the previous frame. It starts at 0, so a first frame with another method
    /// clears the point lists once.
    /// </summary>
    private int oldMethod;
    
    /// <summary>
    /// Text of the X position field; the Y and Z fields follow the same pattern.
    /// </summary>
    private string sgpx = string.Empty;
    private string sgpy = string.Empty;
    private string sgpz = string.Empty;
    /// <summary>
    /// Copies of the position texts as last written by the code. A field that differs from its copy
    /// was changed by the user and is parsed.
    /// </summary>
    private string osgpx = string.Empty;
    private string osgpy = string.Empty;
    private string osgpz = string.Empty;

    // Reset
    private void Awake()
    {
        // The component registers with AssetManager so its Reset runs on project reset.
        AssetManager.Resetter.Add(this);

        // Prefab materials are backed up here and restored in Reset and OnDisable, so runtime
        // material edits do not stay on the assets.
        FileIO.BackUpInternalMats(PrefabOrigMaterials);
    }

    // Use this for initialization
    void Start() 
    {
        // Text copies of the snap values are filled from their numbers the first time. Later edits
        // compare against the O-prefixed copies.
        if(Toolset.SnapGSizeS == string.Empty) 
        {
            // InvariantCulture keeps a dot as the decimal separator, which matches the invariant
            // parse in Display. Otherwise a comma locale could write text that Display then
            // rejects.
            Toolset.SnapGSizeS = Toolset.SnapGSize.ToString(CultureInfo.InvariantCulture);
            // The O copy marks this text as already applied, so Display does not parse it again.
            Toolset.OSnapGSizeS = Toolset.SnapGSizeS;
        }

        if(Toolset.SnapASizeS == string.Empty) 
        {
            // The angle snap text is only filled here; the panel has no field for it.
            Toolset.SnapASizeS = Toolset.SnapASize.ToString();
            Toolset.OSnapASizeS = Toolset.SnapASizeS;
        }

        if(Toolset.SnapGridSizeS == string.Empty) 
        {
            // The grid size is an integer count, so its text holds digits only and needs no
            // culture.
            Toolset.SnapGridSizeS = Toolset.SnapGridSize.ToString();
            Toolset.OSnapGridSizeS = Toolset.SnapGridSizeS;
        }

        // The panel starts open, which matches expandsidebar starting as true.
        DialogueHeight = expandedheight;
    }

    /// <summary>
    /// Called through AssetManager.Resetter, to which Awake adds this component. The prefab
    /// materials are restored as in OnDisable, and the same array is then passed on to the asset
    /// manager.
    /// </summary>
    public void Reset()
    {
        // The restore comes before the hand-over, so the manager is given the array after its
        // materials have been put back.
        FileIO.RestoreInternalMats(PrefabOrigMaterials);
        FileIO.AllUniqueAssetsToManager(PrefabOrigMaterials, null, false);
    }

    void OnDisable()
    {
        // Puts the backed-up materials back when the component is disabled, as Reset does.
        FileIO.RestoreInternalMats(PrefabOrigMaterials);
    }

    /// <summary>
    /// Runs for every GUI event. The panel is built only while a drawing tool that has a position
    /// to edit is active.
    /// </summary>
    void OnGUI()
    {
        // The panel is hidden only while the mouse is locked and walking is on.
        if(!FGUI.LOCKMOUSE || !Toolset.walking) 
        {
            // The panel is shown for the drawing tools but not for possess, marquee or material
            // tools.
            if(Toolset.Drawing && !Toolset.GroupSelection && (Toolset.DrawMethod != 5 && Toolset.DrawMethod != 4 && Toolset.DrawMethod != 3)) 
            {
                // The skin is set first, because every styled control below looks up its style by
                // name in it.
                GUI.skin = Skin;

                FGUI.SetUp();

                // The width follows the tooltip rectangle on every call, so the panel always
                // matches the tooltip width.
                DialogueWidth = Toolset.ToolTipRect.width;
                // The panel sits at the tooltip's x and at a y equal to the tooltip height. Its
                // returned rectangle is stored in Toolset.TransformRect for other code to read.
                Toolset.TransformRect = FGUI.Window(90,new Rect(Toolset.ToolTipRect.x,Toolset.ToolTipRect.height,DialogueWidth,DialogueHeight),Display,"");
            }
        }
    }

    /// <summary>
    /// Window callback that Unity calls once for each GUI event. Layout, hover checks, field
    /// updates and parsing can therefore run several times per frame, and each step below is
    /// written so that repeated passes are harmless.
    /// </summary>
    void Display(int windowID)
    {
        // An OK click holds until Update takes it; only a new press in the window clears it.
        if(Event.current.type == EventType.MouseDown) customadd = false;

        // Fixing the box size makes CalcSize return the panel size. That size then serves as the
        // hover area in window coordinates.
        GUI.skin.box.fixedWidth = DialogueWidth;
        GUI.skin.box.fixedHeight = DialogueHeight;
        Vector2 bsize = GUI.skin.GetStyle("Box").CalcSize(new GUIContent(string.Empty));
        // The rectangle starts at the window origin, because mouse positions inside a window
        // callback are relative to the window.
        Rect boxsize = new Rect(0f,0f,bsize.x,bsize.y);

        // Hover is sampled only on Repaint, where the mouse position matches the laid-out box.
        // customedit then switches the cursor source to the typed position.
        if(Event.current.type == EventType.Repaint)
        {
            // Hover is tested against the whole panel rectangle, so the title bar also counts as
            // being over the panel.
            if(boxsize.Contains(Event.current.mousePosition))
            {
                customedit = true;
                // OverPanel is shared with other code. The material tool ignores clicks while it
                // is true.
                Toolset.OverPanel = true;
            }
            else
            {
                customedit = false;
                Toolset.OverPanel = false;
            }
        }

        // When the cursor moves, the fields are reset from it (or from the typed cursor while
        // hovering), rounded to 3 decimals. The old copies mark them as not changed by the user.
        if(poshaschanged)
        {
            if(!customedit) 
            {
                // Fields show three decimals. For example, x 1.23456 gives round(1234.56)/1000 =
                // 1.235.
                sgpx = (Mathf.Round(Cursor.x*1000)/1000).ToString(CultureInfo.InvariantCulture);
                sgpy = (Mathf.Round(Cursor.y*1000)/1000).ToString(CultureInfo.InvariantCulture);
                sgpz = (Mathf.Round(Cursor.z*1000)/1000).ToString(CultureInfo.InvariantCulture);
            }
            else
            {
                // While the mouse hovers, the fields show the typed cursor instead of the mouse
                // cursor, so the user's numbers are not replaced by the scene position.
                sgpx = (Mathf.Round(customcursor.x*1000)/1000).ToString(CultureInfo.InvariantCulture);
                sgpy = (Mathf.Round(customcursor.y*1000)/1000).ToString(CultureInfo.InvariantCulture);
                sgpz = (Mathf.Round(customcursor.z*1000)/1000).ToString(CultureInfo.InvariantCulture);
            }

            // The copies now equal the fields, so the parser below sees no change from the user.
            osgpx = sgpx;
            osgpy = sgpy;
            osgpz = sgpz;
        }

        // DRAW SETTINGS

        string transformTitle = "Draw Transform";

        // Collapsed state: only an expand button and the title are drawn.
        if(!expandsidebar)
        {
            GUILayout.BeginHorizontal();

            if(GUILayout.Button(string.Empty, "Expand-None"))
            {
                // Expanding restores the stored open height.
                DialogueHeight = expandedheight;
                expandsidebar = true;
            }

            GUILayout.Label(transformTitle);
            GUILayout.FlexibleSpace();
            GUILayout.EndHorizontal();
        }
        else
        {
            GUILayout.BeginHorizontal();

            // The expanded state draws a collapse button, the coordinate grid, the snap mode and
            // the two grid settings.
            if(GUILayout.Button(string.Empty, "Expand-Down"))
            {
                // Collapsing shrinks the window to 50 pixels, enough for the title row.
                DialogueHeight = 50f;
                expandsidebar = false;
            }

            GUILayout.Label(transformTitle);
            GUILayout.FlexibleSpace();

            GUILayout.EndHorizontal();

            GUILayout.BeginVertical();

            GUILayout.BeginHorizontal();

            // An empty label fills the first column of the row, so the X, Y and Z headings line up
            // over the fields.
            GUILayout.Label(string.Empty, "Label2"); 
            GUILayout.Label("X", "Label3"); 
            GUILayout.Label("Y", "Label3"); 
            GUILayout.Label("Z", "Label3");

            GUILayout.EndHorizontal();

            GUILayout.BeginHorizontal();

            GUILayout.Label("Position", "Label2"); 

            // Each field takes at most 10 characters. The parser below also relies on this limit
            // for the grid count.
            sgpx = GUILayout.TextField(sgpx, 10); 
            sgpy = GUILayout.TextField(sgpy, 10); 
            sgpz = GUILayout.TextField(sgpz, 10);

            // OK applies nothing itself. It sets customadd, and the tool that reads it in Update
            // clears it after use.
            if(GUILayout.Button("OK"))
            {
                customadd = true;
            }
            else if(Event.current.type == EventType.MouseDown)
            {
                // A press anywhere else in the window cancels a pending OK.
                customadd = false;
            }

            GUILayout.EndHorizontal();

            GUILayout.FlexibleSpace();

            string snaptypetext = string.Empty;

            // SnapType 0 is treated as 1. The button only toggles between 1 and 2.
            if(Toolset.SnapType == 0)
            {
                // The snap type is normalized on every draw of the expanded panel, so other code
                // never sees 0 after the panel has shown.
                Toolset.SnapType = 1;
            }

            if(Toolset.SnapType == 1) 
            { 
                snaptypetext = "To World"; 
            }

            if(Toolset.SnapType == 2) 
            { 
                snaptypetext = "Object Points"; 
            }

            GUILayout.BeginHorizontal();

            // SnapStatus comes from Toolset and is shown unchanged.
            GUILayout.Label("Snap Settings : " + Toolset.SnapStatus, "Labelnorm");

            // The button shows the current mode, and a click switches to the other mode.
            if(GUILayout.Button(snaptypetext))
            {
                if(Toolset.SnapType == 1) 
                { 
                    Toolset.SnapType = 2; 
                }
                else if(Toolset.SnapType == 2) 
                { 
                    Toolset.SnapType = 1; 
                }
            }

            GUILayout.EndHorizontal();

            GUILayout.BeginHorizontal();

            GUILayout.Label("Grid Space ", "SmallLabelAcross");
            // The grid spacing text is written straight into Toolset and parsed later, once
            // editing ends.
            Toolset.SnapGSizeS = GUILayout.TextField(Toolset.SnapGSizeS, 10); 
            GUILayout.FlexibleSpace();
            
            GUILayout.EndHorizontal();
            GUILayout.BeginHorizontal();

            GUILayout.Label("Grid Size", "SmallLabelAcross");
            // Grid line count text, parsed below in the same way as the spacing.
            Toolset.SnapGridSizeS = GUILayout.TextField(Toolset.SnapGridSizeS, 10); 
            GUILayout.FlexibleSpace();
            // The toggle state goes straight to Toolset and decides whether OnPostRender draws the
            // grid.
            Toolset.ShowSnapGrid = GUILayout.Toggle(Toolset.ShowSnapGrid, "Show Grid");

            GUILayout.EndHorizontal();

            GUILayout.FlexibleSpace();

            GUILayout.EndVertical();

            // A field counts as being edited from the moment it takes keyboard focus until Enter
            // or a focus change. Input is not parsed while it is being edited.
            if(!editing && GUIUtility.keyboardControl != 0)
            {
                // keyboardControl is nonzero once any field has focus. Its ID is remembered so
                // that a focus change can be noticed.
                editing = true;
                editcontrol = GUIUtility.keyboardControl;
            }

            if(editing)
            {
                // Enter ends editing even while the field keeps focus, so that parsing can run.
                // Setting false more than once in a frame is harmless.
                if(Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter))
                {
                    editing = false;
                    editcontrol = 0;
                }

                // Losing focus, or moving to another field, also ends editing.
                if(GUIUtility.keyboardControl == 0 || GUIUtility.keyboardControl != editcontrol)
                {
                    editing = false;
                    editcontrol = 0;
                }
            }

            // Input is parsed only after editing ends and while the cursor is still. A moving
            // cursor would overwrite the fields first.
            if(!editing && !poshaschanged)
            {
                // Any exception thrown while parsing is swallowed, and the fields keep whatever
                // text they had at that point.
                try
                {
                    // Only a text that differs from its applied copy is parsed, so fields the user
                    // did not touch are left alone.
                    if(Toolset.SnapGSizeS != Toolset.OSnapGSizeS) 
                    {
                        // Characters other than digits and dots are removed. A result that is no
                        // number (empty, a lone dot) goes back to the last good value.
                        Toolset.SnapGSizeS = Regex.Replace(Toolset.SnapGSizeS, "[^0-9.]", string.Empty);

                        // The invariant culture reads "0.5" the same way on every system locale.
                        if(float.TryParse(Toolset.SnapGSizeS, NumberStyles.Float, CultureInfo.InvariantCulture, out float v)) 
                        {
                            Toolset.SnapGSize = v;
                            // Grid spacing is clamped to 0.001-20 and rounded to 3 decimals.
                            // 0.12345 becomes 0.123.
                            Toolset.SnapGSize = Mathf.Clamp(Toolset.SnapGSize,0.001f,20f);
                            // The clamp runs before the rounding, which keeps the result in range.
                            // For example, 25 becomes 20, and 0.0004 becomes 0.001.
                            Toolset.SnapGSize = Mathf.Round(Toolset.SnapGSize * 1000)/1000;
                            // The text is rewritten from the number, so "0.50" shows as "0.5" and
                            // matches its copy again.
                            Toolset.SnapGSizeS = Toolset.SnapGSize.ToString(CultureInfo.InvariantCulture);
                            Toolset.OSnapGSizeS = Toolset.SnapGSizeS;
                        }
                        else
                        {
                            // A text such as "." fails to parse, and the previous good text comes
                            // back.
                            Toolset.SnapGSizeS = Toolset.OSnapGSizeS;
                        }
                    }

                    if(Toolset.SnapGridSizeS != Toolset.OSnapGridSizeS) 
                    {
                        // Only digits remain, so "-3.7" becomes "37" before it is parsed.
                        Toolset.SnapGridSizeS = Regex.Replace(Toolset.SnapGridSizeS, "[^0-9]", string.Empty);

                        if(Toolset.SnapGridSizeS != string.Empty) 
                        {
                            // The 10-character field limit keeps the digits within the range of a
                            // long. Min caps the value at 50 before the int cast.
                            Toolset.SnapGridSize = (int)Mathf.Min(long.Parse(Toolset.SnapGridSizeS),50);
                            // The grid line count is clamped to 1-50.
                            Toolset.SnapGridSize = Mathf.Clamp(Toolset.SnapGridSize,1,50);
                            // A text such as "0" becomes 1 after the clamp and is shown as "1".
                            Toolset.SnapGridSizeS = Toolset.SnapGridSize.ToString();
                            Toolset.OSnapGridSizeS = Toolset.SnapGridSizeS;
                        }
                        else
                        {
                            // A field left empty takes back the last applied count.
                            Toolset.SnapGridSizeS = Toolset.OSnapGridSizeS;
                        }
                    }

                    // The position fields are parsed only here, and only while the cursor is
                    // still. On the next cursor move the fields are overwritten from the cursor.
                    if(sgpx != osgpx) 
                    {
                        // Minus signs are kept for coordinates. Values are clamped to ±50 and
                        // rounded to 3 decimals.
                        sgpx = Regex.Replace(sgpx, "[^0-9.-]", string.Empty);

                        // A text that still fails to parse, such as "1-2", stays in the field. Its
                        // copy differs, so it is tried again on later passes until the cursor
                        // moves and the fields are rewritten.
                        if(float.TryParse(sgpx, NumberStyles.Float, CultureInfo.InvariantCulture, out float v)) 
                        {
                            customcursor.x = v;
                            customcursor.x = Mathf.Clamp(customcursor.x, -50f, 50f);
                            // For example, 63.12345 clamps to 50, and -1.23456 rounds to -1.235.
                            customcursor.x = Mathf.Round(customcursor.x * 1000f)/1000f;

                            sgpx = customcursor.x.ToString(CultureInfo.InvariantCulture);
                            // Once the copy is updated, later passes skip this field.
                            osgpx = sgpx;
                        }
                    }

                    if(sgpy != osgpy) 
                    {
                         sgpy = Regex.Replace(sgpy, "[^0-9.-]", string.Empty);

                        if(float.TryParse(sgpy, NumberStyles.Float, CultureInfo.InvariantCulture, out float v)) 
                        {
                            // Y uses the same clamp to ±50 and the same rounding as x.
                            customcursor.y = v;
                            customcursor.y = Mathf.Clamp(customcursor.y, -50f, 50f);
                            customcursor.y = Mathf.Round(customcursor.y * 1000f)/1000f;

                            sgpy = customcursor.y.ToString(CultureInfo.InvariantCulture);
                            osgpy = sgpy;
                        }
                    }

                    if(sgpz != osgpz) 
                    {
                        sgpz = Regex.Replace(sgpz, "[^0-9.-]", string.Empty);

                        if(float.TryParse(sgpz, NumberStyles.Float, CultureInfo.InvariantCulture, out float v)) 
                        {
                            // Z uses the same clamp to ±50 and the same rounding as x.
                            customcursor.z = v;
                            customcursor.z = Mathf.Clamp(customcursor.z, -50f, 50f);
                            customcursor.z = Mathf.Round(customcursor.z * 1000f)/1000f;

                            sgpz = customcursor.z.ToString(CultureInfo.InvariantCulture);
                            osgpz = sgpz;
                        }
                    }
                }
                catch
                {
                }
            }
        }
    }

    /// <summary>
    /// Runs the active tool once per frame. Input is handled only while the mouse is not locked,
    /// and the tool logic runs only while Toolset.Drawing is on.
    /// </summary>
    void Update() 
    {
        if(!FGUI.LOCKMOUSE) 
        {
            // ControlCube makes the position fields drive the cursor.
            if(Toolset.ControlCube)
            {
                // This is set before the tools run in this frame, so the typed cursor is used even
                // when the mouse is away from the panel. A later Repaint in Display may clear it
                // again until the next Update.
                customedit = true;
            }

            // SCROLL LOCK CAMERA

            if(Toolset.Drawing) 
            {
                // Only the release of Shift is handled here. The press is handled further down,
                // where AllowCameraToMove is false.
                if(AllowCameraToMove) 
                {
                    // Releasing Shift brings back the dragging state saved when Shift went down.
                    if(Input.GetKeyUp(KeyCode.LeftShift) || Input.GetKeyUp(KeyCode.RightShift)) 
                    {
                        AllowCameraToMove = false;
                        Toolset.TransformDragging = CameraMoveOldDraggingVal;
                    }
                }
            }

            // The possess stage sets it again on each frame in which it runs.
            DrawWalker = false;

            // A cancel asked for while nothing is drawn (a greyed button) is dropped, not kept for the next tool.
            if(!Toolset.Drawing)
            {
                Toolset.CancelDraw = false;
            }

            // The prefab preview is removed as soon as drawing stops by any route.
            if(!Toolset.Drawing && tempgo.Length > 0)
            {
                // The array is emptied before Destroy, so the preview is never referenced again.
                GameObject go = tempgo[0];
                tempgo = new GameObject[0];
                Destroy(go);
            }

            if(Toolset.Drawing) 
            {
                // While Shift is held, drawing input is paused and transform dragging is turned
                // off so the camera can move. The old dragging state comes back on release.
                if(!AllowCameraToMove) 
                {
                    // LOCKING CAMERA
                    if(Input.GetKeyDown(KeyCode.LeftShift) || Input.GetKeyDown(KeyCode.RightShift))
                    {
                        AllowCameraToMove = true;
                        CameraMoveOldDraggingVal = Toolset.TransformDragging;
                        Toolset.TransformDragging = false;
                    }

                    // RESET DRAWING TOOLS
                    if((Input.GetMouseButtonDown(1) && Toolset.Drawing && MaterialEditor.GettingMaterial) ||
                        (Input.GetMouseButtonDown(1) && Toolset.Drawing && MaterialEditor.SettingMaterial))
                    {
                        // This reset runs on a right click while the material tool is picking or
                        // setting. Unlike the general reset below, it leaves DrawMethod as it is
                        // and does not test Toolset.Drawing again, so the right-click reset below
                        // can also run in the same frame.
                        if(GridBaseTransform != null) 
                        {
                            Destroy(GridBaseTransform);
                        }

                        if(tempgo.Length > 0)
                        {
                            GameObject go = tempgo[0];
                            tempgo = new GameObject[0];
                            Destroy(go);
                        }

                        // The grid goes back to horizontal.
                        griddir = 0;

                        Toolset.CancelDraw = false;
                        AllowCameraToMove = false;
                        // Walking and the walker preview are switched off together with drawing.
                        Toolset.walking = false;
                        DrawWalker = false;
                        movingpoint = false;
                        
                        // Drawing off and stage 0 are what keep every tool branch from running on
                        // the next frame.
                        Toolset.Drawing = false;
                        DrawingStage = 0;
                        AwaitReleaseClick = false;
                        Toolset.DrawEditing = false;
                        Toolset.TransformDragging = false;
                        
                        // Both material modes end here.
                        MaterialEditor.SettingMaterial = false;
                        MaterialEditor.GettingMaterial = false;
                        Toolset.GroupSelection = false;

                        // The typed cursor returns to the origin.
                        customcursor = Vector3.zero;
                        
                        // The point, segment and triangle lists are emptied so the next tool
                        // starts clean.
                        PolyPoints.Clear();
                        PolyLines.Clear();
                        Tri.Clear(); 
                        // CursorType 0 is set on every path that ends a tool.
                        Toolset.CursorType = 0;
                    }

                    // RESET DRAWING TOOLS
                    if((Toolset.CurrentToolTip != string.Empty &&
                        Input.GetMouseButtonDown(0) && !AwaitReleaseClick && !Toolset.DrawEditing && !DrawWalker && !MaterialEditor.SettingMaterial && !MaterialEditor.GettingMaterial) || 
                        (Input.GetMouseButtonDown(1) && !Toolset.DrawEditing && !editing && !customedit) || 
                        Toolset.CancelDraw
                        )
                    {
                        // Left clicks on the snap tips are allowed through, so snap can be toggled
                        // while drawing.
                        if(Toolset.CurrentToolTip.Contains("Snap") && Input.GetMouseButtonDown(0)) { }
                        else
                        {
                            // The tool's helper objects go first: the point-edit grid helper, the
                            // prefab preview and the insert collider. Each is checked first,
                            // because any of them may be absent.
                            if(GridBaseTransform != null) 
                            {
                                Destroy(GridBaseTransform);
                            }

                            if(tempgo.Length > 0)
                            {
                                GameObject go = tempgo[0];
                                tempgo = new GameObject[0];
                                Destroy(go);
                            }

                            if(tempinsertgo != null)
                            {
                                Destroy(tempinsertgo);
                            }

                            griddir = 0;

                            Toolset.CancelDraw = false;
                            AllowCameraToMove = false;
                            Toolset.walking = false;
                            DrawWalker = false;
                            movingpoint = false;
                            
                            Toolset.Drawing = false;
                            DrawingStage = 0;
                            // No tool branch below handles 500, so nothing runs until a tool sets
                            // DrawMethod again.
                            Toolset.DrawMethod = 500;
                            AwaitReleaseClick = false;
                            Toolset.DrawEditing = false;
                            Toolset.TransformDragging = false;
                            
                            MaterialEditor.SettingMaterial = false;
                            MaterialEditor.GettingMaterial = false;
                            Toolset.GroupSelection = false;

                            // The typed cursor is reset so the next tool does not start from an
                            // old panel position.
                            customcursor = Vector3.zero;
                            
                            PolyPoints.Clear();
                            PolyLines.Clear();
                            Tri.Clear(); 
                            Toolset.CursorType = 0;
                        }
                    }
                    
                    // Resetting values when the draw method changes
                    if(Toolset.DrawMethod != oldMethod && !Toolset.DrawEditing) 
                    {
                        // A method change clears the polygon point list and the triangles. It
                        // leaves DrawingStage and PolyLines as they are.
                        AwaitReleaseClick = false;
                        Toolset.TransformDragging = false;
                        customcursor = Vector3.zero;
                        PolyPoints.Clear();
                        Tri.Clear();
                        // Storing the method here keeps this reset from repeating on every frame.
                        oldMethod = Toolset.DrawMethod;
                    }

                    // BUILD OPERATIONS
                    if(Input.mousePosition.y > FGUI.ScreenBorder + 32 || Toolset.GroupSelection) 
                    {
                        // DRAW CUBE
                        if(Toolset.DrawMethod == 0) 
                        {
                            // DRAWING BASE
                            if(DrawingStage == 0) 
                            {
                                // The grid lies flat while the base corner is picked.
                                griddir = 0;
                                
                                if(customedit)
                                {
                                    // The typed position is used as it is, and DrawingPlane keeps
                                    // its previous value.
                                    Cursor = customcursor;
                                }
                                else
                                {
                                    // All hits along the ray are gathered and then sorted by
                                    // distance. RaycastAll does not return them in order.
                                    RaycastHit[] hits = Physics.RaycastAll(camera.ScreenPointToRay(Input.mousePosition), Mathf.Infinity);
                                    List<Hitsort> hs = new List<Hitsort>();
                                    // Turns true only for a hit under the project root that lies
                                    // above y 0.
                                    bool AcceptedHit = false;

                                    ///// Hit Stuff 
                                    if (hits.Length > 0) 
                                    {
                                        // Each hit is wrapped with its distance so that the list
                                        // can be sorted.
                                        foreach(RaycastHit hit in hits) 
                                        {
                                            // Only objects under the project root count. The
                                            // editor's own helpers and gizmos are ignored.
                                            if(hit.transform.IsChildOf(FileIO.ProjectGO.transform))
                                            {
                                                Hitsort tempsort = new Hitsort();
                                                tempsort.GO = hit.collider.gameObject;
                                                tempsort.Dist = hit.distance;
                                                tempsort.hit = hit;
                                                hs.Add(tempsort);
                                            }

                                            
                                        }

                                        if(hs.Count > 0) 
                                        {
                                            // The sort is ascending, so hs[0] is the nearest hit
                                            // under the project root.
                                            hs.Sort(delegate(Hitsort item1, Hitsort item2) { return item1.Dist.CompareTo(item2.Dist); });

                                            // Hits at or below y 0 are ignored. The cursor then
                                            // falls back to the ground plane at y 0, so drawing
                                            // never starts under the ground.
                                            if(hs[0].hit.point.y > 0f) 
                                            {
                                                AcceptedHit = true;
                                                Cursor = hs[0].hit.point;
                                                // The first click's level becomes the drawing plane
                                                // for the rest of the shape.
                                                DrawingPlane = new Plane(Vector3.up, Cursor);
                                            }
                                        }
                                    }

                                    if(!AcceptedHit) 
                                    {
                                        // Fallback: the ground plane at y 0, which also becomes
                                        // the drawing plane for stage 1.
                                        DrawingPlane = new Plane(Vector3.up, Vector3.zero);
                                        dRay = camera.ScreenPointToRay(Input.mousePosition);

                                        // Raycast fails when the ray never meets the plane, for
                                        // example when the view looks above the horizon. Cursor
                                        // then keeps its last value.
                                        if(DrawingPlane.Raycast(dRay, out Dist))
                                        {
                                            Cursor = dRay.GetPoint(Dist);
                                        }
                                    }
                                }
                                

                                if(customedit) 
                                {
                                    // Typed input starts the box only on OK, and only when no drag
                                    // is under way and no release is pending.
                                    if(customedit && customadd && !Toolset.TransformDragging && !AwaitReleaseClick)
                                    {
                                        D1 = Cursor;
                                        Toolset.TransformDragging = true;
                                        DrawingStage = 1;
                                        // DrawingRelease is set for other code; nothing here reads
                                        // it.
                                        Toolset.DrawingRelease = true;
                                        // customadd is used up here, so the same OK does not also
                                        // finish stage 1.
                                        customadd = false;
                                    }
                                }
                                else
                                {
                                    // Snapping applies only to the mouse cursor, not to typed
                                    // positions.
                                    if(Toolset.SnapOn)
                                    {
                                        // ---- SNAPPING ----

                                        if(Toolset.SnapType == 1)
                                        {
                                            Vector3 norot = Cursor;
                                            // Grid snap rounds only x and z to multiples of
                                            // SnapGSize, and y keeps the hit height. With
                                            // SnapGSize 0.25, x 1.13 becomes round(4.52)*0.25 =
                                            // 1.25.
                                            Cursor = new Vector3(
                                                Mathf.Round(norot.x / Toolset.SnapGSize) * Toolset.SnapGSize, 
                                                norot.y, 
                                                Mathf.Round(norot.z / Toolset.SnapGSize) * Toolset.SnapGSize
                                            );
                                        }
                                        else if(Toolset.SnapType == 2)
                                        {
                                            // Object snap casts a sphere of snapobjectradius for
                                            // 0.5 units along all six axes. It takes the closest
                                            // hit under the project root.
                                            List<RaycastHit> nhits = new List<RaycastHit>();
                                            // Each cast sweeps a sphere of snapobjectradius 0.5
                                            // units along one axis, limited to Toolset.bitmask.
                                            // The six results are joined into one list.
                                            nhits.AddRange(Physics.SphereCastAll(Cursor, Toolset.snapobjectradius, new Vector3(1,0,0), 0.5f,Toolset.bitmask));
                                            nhits.AddRange(Physics.SphereCastAll(Cursor, Toolset.snapobjectradius, new Vector3(-1,0,0), 0.5f,Toolset.bitmask));
                                            nhits.AddRange(Physics.SphereCastAll(Cursor, Toolset.snapobjectradius, new Vector3(0,1,0), 0.5f,Toolset.bitmask));
                                            nhits.AddRange(Physics.SphereCastAll(Cursor, Toolset.snapobjectradius, new Vector3(0,-1,0), 0.5f,Toolset.bitmask));
                                            nhits.AddRange(Physics.SphereCastAll(Cursor, Toolset.snapobjectradius, new Vector3(0,0,1), 0.5f,Toolset.bitmask));
                                            nhits.AddRange(Physics.SphereCastAll(Cursor, Toolset.snapobjectradius, new Vector3(0,0,-1), 0.5f,Toolset.bitmask));

                                            // h stays -1 when nothing qualifies, and the cursor is
                                            // then left unchanged.
                                            int h = -1;
                                            // hdist is seeded from index 0 when that entry is
                                            // under the project root. Later qualifying entries
                                            // replace h only when they are strictly closer than
                                            // hdist.
                                            float hdist = 0f;

                                            for(int i = 0; i < nhits.Count; i++) 
                                            {
                                                if(nhits[i].transform.IsChildOf(FileIO.ProjectGO.transform))
                                                {
                                                    if(i == 0) 
                                                    {
                                                        hdist = nhits[i].distance;
                                                        h = i;
                                                    }
                                                    else if(nhits[i].distance < hdist) 
                                                    {
                                                        hdist = nhits[i].distance;
                                                        h = i;
                                                    }
                                                }
                                            }

                                            if(h >= 0) 
                                            {
                                                Cursor = nhits[h].point;
                                            }
                                        }
                                    }

                                    // The box base corner is fixed on press. AwaitReleaseClick
                                    // keeps the same press from also counting in later stages.
                                    if(Input.GetMouseButtonDown(0) && !Toolset.TransformDragging && !AwaitReleaseClick) 
                                    {
                                        // The snapped cursor becomes the first corner.
                                        D1 = Cursor;
                                        Toolset.TransformDragging = true;
                                        DrawingStage = 1;
                                        Toolset.DrawingRelease = true;
                                    }
                                }
                            }

                            // DRAWING LENGTH AND DEPTH
                            if(DrawingStage == 1) 
                            {
                                griddir = 0;

                                // Stage 1 runs only while dragging and before AwaitReleaseClick is
                                // set, which happens when stage 1 ends.
                                if(Toolset.TransformDragging && !AwaitReleaseClick) 
                                {
                                    if(customedit)
                                    {
                                        // Typed corners are kept on the base level, so the
                                        // footprint stays flat.
                                        customcursor.y = D1.y;
                                        // The far corner follows the typed position.
                                        Cursor = customcursor;
                                        D2 = customcursor;

                                        float dx = D1.x - D2.x;
                                        float dz = D1.z - D2.z;

                                        // Footprint sides are capped at 50 units from the first
                                        // corner. A corner at dx 70 is pulled back to 50 on the
                                        // same side.
                                        if(Mathf.Abs(dx) > 50)
                                        {
                                            // Example: D1.x 10 and D2.x -60 give dx 70, so D2.x
                                            // becomes 10 - 50 = -40.
                                            D2.x = D1.x - (Mathf.Sign(dx) * 50);
                                        }

                                        if(Mathf.Abs(dz) > 50)
                                        {
                                            D2.z = D1.z - (Mathf.Sign(dz) * 50);
                                        }

                                        if(customadd) 
                                        {
                                            // Vertical planes through the far corner carry the
                                            // height drag in stage 2.
                                            DrawingPlaneRight = new Plane(Vector3.right, D2);
                                            DrawingPlaneForward = new Plane(Vector3.forward, D2);

                                            // AwaitReleaseClick set to true is what the mouse path
                                            // of stage 2 waits for.
                                            AwaitReleaseClick = true;
                                            DrawingStage = 2; 

                                            customadd = false;
                                        }
                                    }
                                    else
                                    {
                                        // The ray is cast onto the base plane from stage 0, so D2
                                        // lies at the base height.
                                        dRay = camera.ScreenPointToRay(Input.mousePosition);

                                        if(DrawingPlane.Raycast(dRay, out Dist)) 
                                        {
                                            D2 = dRay.GetPoint(Dist);

                                            float dx = D1.x - D2.x;
                                            float dz = D1.z - D2.z;

                                            if(Mathf.Abs(dx) > 50)
                                            {
                                                D2.x = D1.x - (Mathf.Sign(dx) * 50);
                                            }

                                            if(Mathf.Abs(dz) > 50)
                                            {
                                                D2.z = D1.z - (Mathf.Sign(dz) * 50);
                                            }

                                            // Snapping runs after the 50-unit clamp, so a snapped
                                            // corner can end up to half a step beyond it. With
                                            // spacing 0.3, 50 becomes round(166.67) * 0.3 = 50.1.
                                            if(Toolset.SnapOn)
                                            {
                                                // ---- SNAPPING ----
                                                if(Toolset.SnapType == 1)
                                                {
                                                    // Footprint snapping rounds only x and z, which
                                                    // keeps the corner on the base level.
                                                    Vector3 norot = D2;
                                                    D2 = new Vector3(
                                                        Mathf.Round(norot.x / Toolset.SnapGSize) * Toolset.SnapGSize, 
                                                        norot.y, 
                                                        Mathf.Round(norot.z / Toolset.SnapGSize) * Toolset.SnapGSize
                                                    );
                                                }
                                                else if(Toolset.SnapType == 2)
                                                {
                                                    List<RaycastHit> nhits = new List<RaycastHit>();
                                                    nhits.AddRange(Physics.SphereCastAll(D2, Toolset.snapobjectradius, new Vector3(1,0,0), 0.5f,Toolset.bitmask));
                                                    nhits.AddRange(Physics.SphereCastAll(D2, Toolset.snapobjectradius, new Vector3(-1,0,0), 0.5f,Toolset.bitmask));
                                                    nhits.AddRange(Physics.SphereCastAll(D2, Toolset.snapobjectradius, new Vector3(0,1,0), 0.5f,Toolset.bitmask));
                                                    nhits.AddRange(Physics.SphereCastAll(D2, Toolset.snapobjectradius, new Vector3(0,-1,0), 0.5f,Toolset.bitmask));
                                                    nhits.AddRange(Physics.SphereCastAll(D2, Toolset.snapobjectradius, new Vector3(0,0,1), 0.5f,Toolset.bitmask));
                                                    nhits.AddRange(Physics.SphereCastAll(D2, Toolset.snapobjectradius, new Vector3(0,0,-1), 0.5f,Toolset.bitmask));

                                                    int h = -1;
                                                    float hdist = 0f;

                                                    for(int i = 0; i < nhits.Count; i++) 
                                                    {
                                                        if(nhits[i].transform.IsChildOf(FileIO.ProjectGO.transform))
                                                        {
                                                            if(i == 0) 
                                                            {
                                                                hdist = nhits[i].distance;
                                                                h = i;
                                                            }
                                                            else if(nhits[i].distance < hdist) 
                                                            {
                                                                hdist = nhits[i].distance;
                                                                h = i;
                                                            }
                                                        }
                                                    }

                                                    if(h >= 0) 
                                                    {
                                                        D2 = nhits[h].point;
                                                    }
                                                }
                                            }

                                            // The cursor cross follows the far corner.
                                            Cursor = D2;
                                        }
                                    
                                        // DRAWING HEIGHT
                                        if(Input.GetMouseButtonUp(0)) 
                                        {
                                            // The mouse release ends the footprint, so the press
                                            // in stage 0 and this release form one drag.
                                            DrawingPlaneRight = new Plane(Vector3.right, D2);
                                            DrawingPlaneForward = new Plane(Vector3.forward, D2);

                                            AwaitReleaseClick = true;
                                            DrawingStage = 2; 
                                        }
                                    }
                                }
                            }

                            // DRAWING OBJECT
                            if(DrawingStage == 2) 
                            {
                                // yscale is the signed height measured from the base. It stays 0
                                // when neither input path sets it in this frame.
                                float yscale = 0f;

                                if(customedit)
                                {
                                    // The typed y gives the height directly, measured from the
                                    // base corner.
                                    yscale = customcursor.y - D1.y;

                                    if(Mathf.Abs(yscale) > 50)
                                    {
                                        // Example: D1.y 2 and a typed y of 60 give yscale 58, so y
                                        // becomes 52 and yscale becomes 50.
                                        customcursor.y = D1.y + (Mathf.Sign(yscale) * 50);
                                        yscale = customcursor.y - D1.y;
                                    }

                                    // The typed height is read above the far corner, and x and z
                                    // come from D2.
                                    customcursor.x = D2.x;
                                    customcursor.z = D2.z;

                                    Cursor = customcursor;

                                    D3 = customcursor;
                                }
                                else
                                {
                                    // Height is read from the mouse only after stage 1 has set
                                    // AwaitReleaseClick.
                                    if(Toolset.TransformDragging && AwaitReleaseClick) 
                                    {
                                        bool gr = false;
                                        bool gf = false;
                                        Vector3 gpr = Vector3.zero;
                                        Vector3 gpf = Vector3.zero;
                                        
                                        dRay = camera.ScreenPointToRay(Input.mousePosition);

                                        float sright = 0f;
                                        float sforward = 0f;

                                        // Plane.Raycast returns false when the ray does not meet
                                        // the plane in front of its origin.
                                        if (DrawingPlaneRight.Raycast(dRay, out sright))
                                        {
                                            gr = true;
                                            // griddir tells OnPostRender which plane the snap grid
                                            // lies in: 0 is horizontal (XZ), 1 is the forward
                                            // plane (XY), 2 is the right plane (YZ).
                                            griddir = 2;
                                            gpr = dRay.GetPoint(sright);
                                        }

                                        if (DrawingPlaneForward.Raycast(dRay, out sforward))
                                        {
                                            gf = true;
                                            // When both planes are hit, griddir ends at 1, because
                                            // this test runs second, whichever plane supplies D3.
                                            griddir = 1;
                                            gpf = dRay.GetPoint(sforward);
                                        }

                                        if(gr && !gf) { D3 = gpr; }
                                        if(gf && !gr) { D3 = gpf; }

                                        if(gr && gf) 
                                        {
                                            // The nearer plane hit wins, which keeps the height
                                            // reading steady as the view angle changes.
                                            if(sright < sforward) 
                                            {
                                                D3 = gpr;
                                            }
                                            else
                                            {
                                                D3 = gpf;
                                            }
                                        }

                                        // Height is relative to the base and capped at 50 units
                                        // either way.
                                        yscale = D3.y - D1.y;

                                        if(Mathf.Abs(yscale) > 50)
                                        {
                                            // Example: D1.y 0 and D3.y -70 give yscale -70, so
                                            // D3.y becomes -50.
                                            D3.y = D1.y + (Mathf.Sign(yscale) * 50);
                                            yscale = D3.y - D1.y;
                                        }

                                        if(Toolset.SnapOn)
                                        {
                                            // Both snap modes may change all of D3, but only D3.y
                                            // is used later.
                                            Vector3 norot = D3;

                                            // ---- SNAPPING ----
                                            if(Toolset.SnapType == 1)
                                            {
                                                // During the height stage, grid snap rounds only y.
                                                D3 = new Vector3(
                                                    norot.x, 
                                                    Mathf.Round(norot.y / Toolset.SnapGSize) * Toolset.SnapGSize, 
                                                    norot.z
                                                );
                                            }
                                            else if(Toolset.SnapType == 2)
                                            {
                                                List<RaycastHit> nhits = new List<RaycastHit>();
                                                nhits.AddRange(Physics.SphereCastAll(D3, Toolset.snapobjectradius, new Vector3(1,0,0), 0.5f,Toolset.bitmask));
                                                nhits.AddRange(Physics.SphereCastAll(D3, Toolset.snapobjectradius, new Vector3(-1,0,0), 0.5f,Toolset.bitmask));
                                                nhits.AddRange(Physics.SphereCastAll(D3, Toolset.snapobjectradius, new Vector3(0,1,0), 0.5f,Toolset.bitmask));
                                                nhits.AddRange(Physics.SphereCastAll(D3, Toolset.snapobjectradius, new Vector3(0,-1,0), 0.5f,Toolset.bitmask));
                                                nhits.AddRange(Physics.SphereCastAll(D3, Toolset.snapobjectradius, new Vector3(0,0,1), 0.5f,Toolset.bitmask));
                                                nhits.AddRange(Physics.SphereCastAll(D3, Toolset.snapobjectradius, new Vector3(0,0,-1), 0.5f,Toolset.bitmask));

                                                int h = -1;
                                                float hdist = 0f;

                                                for(int i = 0; i < nhits.Count; i++) 
                                                {
                                                    if(nhits[i].transform.IsChildOf(FileIO.ProjectGO.transform))
                                                    {
                                                        if(i == 0) 
                                                        {
                                                            hdist = nhits[i].distance;
                                                            h = i;
                                                        }
                                                        else if(nhits[i].distance < hdist) 
                                                        {
                                                            hdist = nhits[i].distance;
                                                            h = i;
                                                        }
                                                    }
                                                }

                                                if(h >= 0) 
                                                {
                                                    D3 = nhits[h].point;
                                                }
                                            }
                                        }

                                        Cursor = D3;
                                    }
                                }

                                // The box is committed on the next press after stage 1, or on OK
                                // from the panel.
                                if((!customedit && Input.GetMouseButtonDown(0)) || (customedit && customadd)) 
                                {
                                    customadd = false;

                                    // A downward height moves all three points down by it, so D1
                                    // becomes the bottom. With D1.y 2 and yscale -1, the points
                                    // end at y 1.
                                    if(yscale < 0) 
                                    {
                                        // Subtracting (0 - yscale) adds the negative height, so
                                        // each point drops by the size of yscale.
                                        D1.y = D1.y-(0-yscale);
                                        D2.y = D2.y-(0-yscale);
                                        D3.y = D3.y-(0-yscale);
                                    }

                                    // These are stored before the size step below, which changes
                                    // only the local D2 and D3 used for the pivot.
                                    Toolset.DrawP1 = D1;
                                    Toolset.DrawP2 = D2;
                                    Toolset.DrawP3 = D3;
                                    
                                    // Nothing is created when the click did not spread the box in
                                    // both steps.
                                    if(D1 != D2 && D2 != D3) 
                                    {
                                        // Normalize Plane
                                        float dx = D1.x - D2.x;
                                        // dx and dz are measured after the corners may have been
                                        // lowered. Only x and z matter here, so the lowering does
                                        // not change them.
                                        float dz = D1.z - D2.z;
                                        
                                        // Each side is held to at least 0.1 units, keeping the box
                                        // from collapsing flat. A 0.03 width becomes 0.1 on the
                                        // same side.
                                        if(Mathf.Abs(dx) < 0.1f) 
                                        {
                                            // Mathf.Sign returns 1 for 0, so a zero width grows
                                            // toward the negative side.
                                            D2.x = D1.x-(Mathf.Sign(dx) * 0.1f);
                                        }

                                        if(Mathf.Abs(dz) < 0.1f) 
                                        {
                                            // The same minimum applies to the depth along z.
                                            D2.z = D1.z-(Mathf.Sign(dz) * 0.1f);
                                        }

                                        if(Mathf.Abs(yscale) < 0.1f) 
                                        {
                                            D3.y = D1.y-(Mathf.Sign(yscale) * 0.1f);
                                        }

                                        // The object pivot is the footprint centre at base height.
                                        // With corners x 0 and 4, the pivot x is 2.
                                        Vector3 temppos = new Vector3(
                                            (D1.x+D2.x)/2, 
                                            D1.y, 
                                            (D1.z+D2.z)/2
                                        );

                                        // Instantiate returns an Object, and the as cast turns it
                                        // into the GameObject that the following lines use.
                                        Toolset.DrawObjectCurrent = Instantiate(
                                            DrawingPrefabs[Toolset.DrawPrefabNo],  
                                            temppos, 
                                            Quaternion.identity
                                        ) as GameObject;

                                        // InitData is sent right after Instantiate, before
                                        // parenting. The prefab reads DrawP1 to DrawP3 from
                                        // Toolset.
                                        Toolset.DrawObjectCurrent.SendMessage("InitData");
                                        // Parenting after InitData keeps the instance at the world
                                        // position it was created at.
                                        Toolset.DrawObjectCurrent.transform.parent = FileIO.ProjectGO.transform;
                                    }

                                    // Resetting these flags ends the tool. Toolset.Drawing false
                                    // turns off drawing until a tool is picked again.
                                    AwaitReleaseClick = false;
                                    // The same four resets end every tool path, which returns the
                                    // component to its idle state.
                                    Toolset.TransformDragging = false;
                                    DrawingStage = 0;
                                    Toolset.Drawing = false;
                                    Toolset.CursorType = 0;
                                }
                            }
                        }


                        // DRAW POLYGON
                        if(Toolset.DrawMethod == 1) 
                        {
                            if(DrawingStage == 0)
                            {
                                // polymouseupwait swallows the mouse-up of the click that placed
                                // the first point. Without it, that release would add the same
                                // point again in stage 1.
                                polymouseupwait = true;
                                // The grid stays flat while the first point is chosen.
                                griddir = 0;
                                
                                if(PolyPoints.Count > 0) 
                                {
                                    // The list is cleared on every frame of stage 0, so points
                                    // left from an earlier draw do not carry over.
                                    PolyPoints.Clear();
                                }

                                if(customedit)
                                {
                                    // Typed first point. DrawingPlane keeps its previous value.
                                    Cursor = customcursor;
                                }
                                else
                                {
                                    RaycastHit[] hits = Physics.RaycastAll(camera.ScreenPointToRay(Input.mousePosition), Mathf.Infinity);
                                    List<Hitsort> hs = new List<Hitsort>();
                                    bool AcceptedHit = false;

                                    ///// Hit Stuff 
                                    if (hits.Length > 0) 
                                    {
                                        foreach(RaycastHit hit in hits) 
                                        {
                                            if(hit.transform.IsChildOf(FileIO.ProjectGO.transform))
                                            {
                                                Hitsort tempsort = new Hitsort();
                                                tempsort.GO = hit.collider.gameObject;
                                                tempsort.Dist = hit.distance;
                                                tempsort.hit = hit;
                                                hs.Add(tempsort);
                                            }
                                        }

                                        if(hs.Count > 0) 
                                        {
                                            hs.Sort(delegate(Hitsort item1, Hitsort item2) { return item1.Dist.CompareTo(item2.Dist); });

                                            // Hits at or below y 0 fall through to the ground
                                            // plane, as in the box tool.
                                            if(hs[0].hit.point.y > 0f) 
                                            {
                                                AcceptedHit = true;
                                                Cursor = hs[0].hit.point;
                                                // The plane at the first point's height is used for
                                                // every later point.
                                                DrawingPlane = new Plane(Vector3.up, Cursor);
                                            }
                                        }
                                    }

                                    if(!AcceptedHit) 
                                    {
                                        DrawingPlane = new Plane(Vector3.up, Vector3.zero);
                                        dRay = camera.ScreenPointToRay(Input.mousePosition);

                                        if(DrawingPlane.Raycast(dRay, out Dist))
                                        {
                                            Cursor = dRay.GetPoint(Dist);
                                        }
                                    }

                                    // Snapping is applied only to the mouse cursor, not to a typed
                                    // point.
                                    if(Toolset.SnapOn)
                                    {
                                        // ---- SNAPPING ----
                                        if(Toolset.SnapType == 1)
                                        {
                                            Vector3 norot = Cursor;

                                            Cursor = new Vector3(
                                                Mathf.Round(norot.x / Toolset.SnapGSize) * Toolset.SnapGSize, 
                                                norot.y, 
                                                Mathf.Round(norot.z / Toolset.SnapGSize) * Toolset.SnapGSize
                                            );
                                        }
                                        else if(Toolset.SnapType == 2)
                                        {
                                            List<RaycastHit> nhits = new List<RaycastHit>();
                                            nhits.AddRange(Physics.SphereCastAll(Cursor, Toolset.snapobjectradius, new Vector3(1,0,0), 0.5f,Toolset.bitmask));
                                            nhits.AddRange(Physics.SphereCastAll(Cursor, Toolset.snapobjectradius, new Vector3(-1,0,0), 0.5f,Toolset.bitmask));
                                            nhits.AddRange(Physics.SphereCastAll(Cursor, Toolset.snapobjectradius, new Vector3(0,1,0), 0.5f,Toolset.bitmask));
                                            nhits.AddRange(Physics.SphereCastAll(Cursor, Toolset.snapobjectradius, new Vector3(0,-1,0), 0.5f,Toolset.bitmask));
                                            nhits.AddRange(Physics.SphereCastAll(Cursor, Toolset.snapobjectradius, new Vector3(0,0,1), 0.5f,Toolset.bitmask));
                                            nhits.AddRange(Physics.SphereCastAll(Cursor, Toolset.snapobjectradius, new Vector3(0,0,-1), 0.5f,Toolset.bitmask));

                                            int h = -1;
                                            float hdist = 0f;

                                            for(int i = 0; i < nhits.Count; i++) 
                                            {
                                                if(nhits[i].transform.IsChildOf(FileIO.ProjectGO.transform))
                                                {
                                                    if(i == 0) 
                                                    {
                                                        hdist = nhits[i].distance;
                                                        h = i;
                                                    }
                                                    else if(nhits[i].distance < hdist) 
                                                    {
                                                        hdist = nhits[i].distance;
                                                        h = i;
                                                    }
                                                }
                                            }    

                                            if(h >= 0) 
                                            {
                                                Cursor = nhits[h].point;
                                            }
                                        }
                                    }
                                }

                                // The first click of a polygon starts the point list.
                                // TransformDragging marks the draw as under way for other code.
                                if((!customedit && Input.GetMouseButtonDown(0) && !Toolset.TransformDragging && !AwaitReleaseClick) || (customedit && customadd)) 
                                {
                                    // The shared polygon point list is cleared only when a new
                                    // polygon starts. The local list is handed over to it on
                                    // finish (the double click).
                                    if(Toolset.PolyPoints.Count > 0) 
                                    {
                                        Toolset.PolyPoints.Clear();
                                    }

                                    // Duplicate points are not added. A click at the same snapped
                                    // position does nothing.
                                    if(!PolyPoints.Contains(Cursor)) 
                                    {
                                        // PolyPoints is empty at this point, because stage 0
                                        // clears it on each frame.
                                        PolyPoints.Add(Cursor);
                                    }

                                    // AwaitReleaseClick stays false. The first frame of stage 1
                                    // sets it to true in the else branch below.
                                    AwaitReleaseClick = false;
                                    customadd = false;

                                    Toolset.TransformDragging = true;
                                    DrawingStage = 1; 
                                    // Setting the timer to 0 means the next click counts as a
                                    // single click, as long as game time is past the double-click
                                    // window.
                                    doubleClickStart = 0.0f;
                                }
                            }
                            else if(DrawingStage == 1) 
                            {
                                griddir = 0;

                                if(customedit)
                                {
                                    if(PolyPoints.Count > 0)
                                    {
                                        // Typed points are forced to the first point's level, so
                                        // the outline stays flat.
                                        customcursor.y = PolyPoints[0].y;
                                    }

                                    Cursor = customcursor;
                                }
                                else
                                {
                                    // Points in stage 1 lie on the plane chosen in stage 0.
                                    dRay = camera.ScreenPointToRay(Input.mousePosition);
                                
                                    if(DrawingPlane.Raycast(dRay, out Dist)) 
                                    {
                                        Cursor = dRay.GetPoint(Dist);

                                        if(Toolset.SnapOn)
                                        {
                                            // ---- SNAPPING ----
                                            if(Toolset.SnapType == 1)
                                            {
                                                Vector3 norot = Cursor;

                                                Cursor = new Vector3(
                                                    Mathf.Round(norot.x / Toolset.SnapGSize) * Toolset.SnapGSize, 
                                                    norot.y, 
                                                    Mathf.Round(norot.z / Toolset.SnapGSize) * Toolset.SnapGSize
                                                );
                                            }
                                            else if(Toolset.SnapType == 2)
                                            {
                                                List<RaycastHit> nhits = new List<RaycastHit>();
                                                nhits.AddRange(Physics.SphereCastAll(Cursor, Toolset.snapobjectradius, new Vector3(1,0,0), 0.5f,Toolset.bitmask));
                                                nhits.AddRange(Physics.SphereCastAll(Cursor, Toolset.snapobjectradius, new Vector3(-1,0,0), 0.5f,Toolset.bitmask));
                                                nhits.AddRange(Physics.SphereCastAll(Cursor, Toolset.snapobjectradius, new Vector3(0,1,0), 0.5f,Toolset.bitmask));
                                                nhits.AddRange(Physics.SphereCastAll(Cursor, Toolset.snapobjectradius, new Vector3(0,-1,0), 0.5f,Toolset.bitmask));
                                                nhits.AddRange(Physics.SphereCastAll(Cursor, Toolset.snapobjectradius, new Vector3(0,0,1), 0.5f,Toolset.bitmask));
                                                nhits.AddRange(Physics.SphereCastAll(Cursor, Toolset.snapobjectradius, new Vector3(0,0,-1), 0.5f,Toolset.bitmask));

                                                int h = -1;
                                                float hdist = 0f;

                                                for(int i = 0; i < nhits.Count; i++) 
                                                {
                                                    if(nhits[i].transform.IsChildOf(FileIO.ProjectGO.transform))
                                                    {
                                                        if(i == 0) 
                                                        {
                                                            hdist = nhits[i].distance;
                                                            h = i;
                                                        }
                                                        else if(nhits[i].distance < hdist) 
                                                        {
                                                            hdist = nhits[i].distance;
                                                            h = i;
                                                        }
                                                    }
                                                }

                                                if(h >= 0) 
                                                {
                                                    Cursor = nhits[h].point;
                                                }
                                            }
                                        }
                                    }
                                }

                                // Key editing is available only while the mouse is outside the
                                // panel.
                                if(!customedit)
                                {
                                    //UNDO MOST RECENT POINT
                                    if(Input.GetKeyUp(KeyCode.Backspace) && PolyPoints.Count > 0) 
                                    {
                                        // Backspace drops the most recently added point.
                                        PolyPoints.Remove(PolyPoints[PolyPoints.Count-1]);
                                    }

                                    // Alt puts point moving into delete mode and Ctrl into
                                    // move/insert mode. Both are cleared when the key is released.
                                    if(Input.GetKeyDown(KeyCode.LeftAlt) || Input.GetKeyDown(KeyCode.RightAlt) || Input.GetKeyDown(KeyCode.LeftControl) || Input.GetKeyDown(KeyCode.RightControl)) 
                                    {
                                        // Moving mode starts on a Ctrl or Alt press; the next test
                                        // decides whether it deletes.
                                        movingpointSubtract = false;
                                        movingpoint = true;
                                        
                                        if(Input.GetKeyDown(KeyCode.LeftAlt) || Input.GetKeyDown(KeyCode.RightAlt)) 
                                        {
                                            movingpointSubtract = true;
                                        }
                                        else
                                        {
                                            // The insert collider exists only while Ctrl is held.
                                            // It is the object the edge linecasts look for.
                                            tempinsertgo = new GameObject("DrawingInsertCollider");
                                            // AddComponent returns the new collider, which is kept
                                            // only to set its size.
                                            insertcol = tempinsertgo.AddComponent<BoxCollider>();
                                            insertcol.size = InsertSize;
                                            // Layer 8 must stay in step with the 256 mask used in
                                            // the linecasts.
                                            tempinsertgo.layer = 8;
                                        }
                                    }
                                    else if(Input.GetKeyUp(KeyCode.LeftAlt) || Input.GetKeyUp(KeyCode.RightAlt) || Input.GetKeyUp(KeyCode.LeftControl) || Input.GetKeyUp(KeyCode.RightControl))
                                    {
                                        // Releasing either key ends both modes and removes the
                                        // insert collider.
                                        movingpoint = false;
                                        movingpointSubtract = false;

                                        if(tempinsertgo != null)
                                        {
                                            Destroy(tempinsertgo);
                                        }
                                    }

                                    if(movingpoint) 
                                    {
                                        if(tempinsertgo != null)
                                        {
                                            // The insert box follows the mouse point on the
                                            // drawing plane, taken from this frame's raycast.
                                            tempinsertgo.transform.position = dRay.GetPoint(Dist);
                                        }

                                        if(Input.GetMouseButtonDown(0)) 
                                        {
                                            // A new press clears the previous selection before
                                            // picking again.
                                            SelectedPolyPoint = -1;

                                            // A point is picked when the mouse hit lies inside a
                                            // 2*PointCol square around it in x and z. With
                                            // PointCol 0.15, a point at x=1 accepts 0.85 < x <
                                            // 1.15. When several points are in range, the last one
                                            // wins.
                                            for(int i = 0; i < PolyPoints.Count; i++) 
                                            {
                                                if     (dRay.GetPoint(Dist).x < PolyPoints[i].x + PointCol) 
                                                {
                                                    if (dRay.GetPoint(Dist).x > PolyPoints[i].x - PointCol) 
                                                    {
                                                        if (dRay.GetPoint(Dist).z < PolyPoints[i].z + PointCol) 
                                                        {
                                                            if (dRay.GetPoint(Dist).z > PolyPoints[i].z - PointCol) 
                                                            {
                                                                SelectedPolyPoint = i;
                                                            }
                                                        }
                                                    }
                                                } 	
                                            }

                                            // Alt clicks never insert a point.
                                            if(!movingpointSubtract && SelectedPolyPoint == -1) 
                                            {
                                                // Insertion runs only when Ctrl is held (not Alt)
                                                // and no existing point lies under the mouse.
                                                for(int i = 0; i < PolyPoints.Count; i++) 
                                                {
                                                    // Index 0 checks the closing edge from the last
                                                    // point. Each later index checks the edge from its
                                                    // predecessor.
                                                    if(i == 0) 
                                                    {
                                                        // Linecasts use mask 256, which is layer 8. That is
                                                        // the layer of the temporary insert collider. A
                                                        // segment that crosses the insert box at the mouse
                                                        // is the edge the new point goes into.
                                                        if(Physics.Linecast(PolyPoints[PolyPoints.Count-1],PolyPoints[i],256)) 
                                                        {
                                                            // The new point is inserted before index i, so it
                                                            // lands between i-1 and i. For i == 0 this is the
                                                            // closing edge from the last point to the first.
                                                            PolyPoints.Insert(i,dRay.GetPoint(Dist)); 
                                                            SelectedPolyPoint = i;
                                                        }
                                                    }
                                                    else
                                                    {
                                                        if(Physics.Linecast(PolyPoints[i-1],PolyPoints[i],256)) 
                                                        {
                                                            PolyPoints.Insert(i,dRay.GetPoint(Dist)); 
                                                            SelectedPolyPoint = i;
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                        
                                        // This runs on every frame while a point is selected, not
                                        // only on the press, so the point keeps following the
                                        // mouse.
                                        if(SelectedPolyPoint >= 0) 
                                        {
                                            if(movingpointSubtract) 
                                            {
                                                // In Alt mode, a click on a point removes it at
                                                // once.
                                                PolyPoints.Remove(PolyPoints[SelectedPolyPoint]);
                                                // The selection is cleared so that the next frame
                                                // does not remove another point.
                                                SelectedPolyPoint = -1;
                                            }
                                            else
                                            {
                                                if(Toolset.SnapOn)
                                                {
                                                    // ---- SNAPPING ----
                                                    if(Toolset.SnapType == 1)
                                                    {
                                                        // The dragged point follows the cursor, which is
                                                        // snapped again from this frame's plane hit.
                                                        Vector3 norot = Cursor;

                                                        Cursor = new Vector3(
                                                            Mathf.Round(norot.x / Toolset.SnapGSize) * Toolset.SnapGSize, 
                                                            norot.y, 
                                                            Mathf.Round(norot.z / Toolset.SnapGSize) * Toolset.SnapGSize
                                                        );
                                                    }
                                                    else if(Toolset.SnapType == 2)
                                                    {
                                                        List<RaycastHit> nhits = new List<RaycastHit>();
                                                        nhits.AddRange(Physics.SphereCastAll(Cursor, Toolset.snapobjectradius, new Vector3(1,0,0), 0.5f,Toolset.bitmask));
                                                        nhits.AddRange(Physics.SphereCastAll(Cursor, Toolset.snapobjectradius, new Vector3(-1,0,0), 0.5f,Toolset.bitmask));
                                                        nhits.AddRange(Physics.SphereCastAll(Cursor, Toolset.snapobjectradius, new Vector3(0,1,0), 0.5f,Toolset.bitmask));
                                                        nhits.AddRange(Physics.SphereCastAll(Cursor, Toolset.snapobjectradius, new Vector3(0,-1,0), 0.5f,Toolset.bitmask));
                                                        nhits.AddRange(Physics.SphereCastAll(Cursor, Toolset.snapobjectradius, new Vector3(0,0,1), 0.5f,Toolset.bitmask));
                                                        nhits.AddRange(Physics.SphereCastAll(Cursor, Toolset.snapobjectradius, new Vector3(0,0,-1), 0.5f,Toolset.bitmask));

                                                        int h = -1;
                                                        float hdist = 0f;

                                                        for(int i = 0; i < nhits.Count; i++) 
                                                        {
                                                            if(nhits[i].transform.IsChildOf(FileIO.ProjectGO.transform))
                                                            {
                                                                if(i == 0) 
                                                                {
                                                                    hdist = nhits[i].distance;
                                                                    h = i;
                                                                }
                                                                else if(nhits[i].distance < hdist) 
                                                                {
                                                                    hdist = nhits[i].distance;
                                                                    h = i;
                                                                }
                                                            }
                                                        }

                                                        if(h >= 0) 
                                                        {
                                                            Cursor = nhits[h].point;
                                                        }
                                                    }
                                                }

                                                // While the button is held, the selected point
                                                // follows the snapped cursor. The mouse-up below
                                                // releases it.
                                                PolyPoints[SelectedPolyPoint] = Cursor;
                                            }
                                        }
                                    
                                        if(Input.GetMouseButtonUp(0))
                                        {
                                            // The release ends the drag, but moving mode stays on
                                            // while the key is held.
                                            SelectedPolyPoint = -1;
                                        }
                                    }
                                }

                                // DRAWING POLYGON
                                if( (!customedit && Input.GetMouseButtonUp(0) && AwaitReleaseClick && !movingpoint && !polymouseupwait) || 
                                    (customedit && customadd && AwaitReleaseClick && !movingpoint)) 
                                {
                                    // A release later than DoubleClickSpd after the previous one
                                    // adds a point. A quicker one finishes the polygon.
                                    if(Time.time-doubleClickStart > Toolset.DoubleClickSpd) // SINGLE
                                    {
                                        // The time of this release starts the double-click window.
                                        doubleClickStart = Time.time;
                                        customadd = false;

                                        // A release at the same position as an existing point adds
                                        // nothing.
                                        if(!PolyPoints.Contains(Cursor)) 
                                        {
                                            PolyPoints.Add(Cursor);
                                        }
                                    }
                                    else // DOUBLE
                                    {
                                        customadd = false;
                                        // -1 makes the next release count as a single click, so a
                                        // third quick click does not double-finish.
                                        doubleClickStart = -1.0f;

                                        // The last point is added before finishing, so the
                                        // position of the double click itself counts.
                                        if(!PolyPoints.Contains(Cursor)) 
                                        {
                                            PolyPoints.Add(Cursor);
                                        }

                                        // Toolset now shares this list, so a later change to
                                        // PolyPoints is also seen through Toolset.
                                        Toolset.PolyPoints = PolyPoints;

                                        // Fewer than 3 points cannot form an area, so the draw is
                                        // dropped instead.
                                        if(PolyPoints.Count > 2) 
                                        {
                                            // Vertical planes through the last point are used in
                                            // stage 2 to read the extrusion height from the mouse.
                                            DrawingPlaneRight = new Plane(Vector3.right, Cursor);
                                            DrawingPlaneForward = new Plane(Vector3.forward, Cursor);

                                            // The centre is the plain average of the points. For
                                            // (0,0,0), (2,0,0) and (0,0,2) it is (0.67,0,0.67).
                                            Vector3 cptemp = PolyPoints[0];

                                            // The sum starts from PolyPoints[0] and adds the
                                            // remaining points.
                                            for(int i = 1; i < PolyPoints.Count; i++)
                                            {
                                                cptemp.x += PolyPoints[i].x;
                                                cptemp.y += PolyPoints[i].y;
                                                cptemp.z += PolyPoints[i].z;
                                            }

                                            // This multiplies by 1/count, because Vector3 has no
                                            // division by a scalar on the left.
                                            cptemp = (1f/PolyPoints.Count)*cptemp;

                                            // PolyCentre becomes the point where the extruded
                                            // object is created.
                                            Toolset.PolyCentre = cptemp;

                                            // Cleared so that stage 2 waits for a new release
                                            // before it commits.
                                            AwaitReleaseClick = false;

                                            DrawingStage = 2;
                                            polymouseupwait = false;

                                            if(tempinsertgo != null) 
                                            {
                                                // Any insert box left over from moving mode is
                                                // removed before the height stage.
                                                Destroy(tempinsertgo);
                                            }

                                            Tri.Clear(); 
                                            // Tri is filled only when the triangulator returns a
                                            // non-null result, a first entry other than -1, and a
                                            // length that is a multiple of 3. Otherwise no face
                                            // preview is drawn.
                                            int[] triindices = MeshOp.TripolyTriangulate(PolyPoints.ToArray()); 
                                            
                                            if(triindices != null) 
                                            {
                                                if(triindices[0] != -1) 
                                                {
                                                    // This is true only when the length divides evenly
                                                    // by 3, so every triple is one triangle.
                                                    if(triindices.Length/3f-Mathf.Floor(triindices.Length/3) == 0)
                                                    {
                                                        Tri.AddRange(triindices); 
                                                    }
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // With 2 points or fewer the tool ends without an
                                            // object. Toolset.PolyPoints was already set above.
                                            AwaitReleaseClick = false;
                                            Toolset.TransformDragging = false;
                                            DrawingStage = 0;
                                            Toolset.Drawing = false;
                                        }
                                    }
                                }
                                else
                                {
                                    if(!AwaitReleaseClick) 
                                    {
                                        // This is set on the first frame of stage 1 that has no
                                        // qualifying release, so the stage 0 click itself cannot
                                        // add a point.
                                        AwaitReleaseClick = true;
                                    }

                                    // The first release after stage 0 clears the wait. Later
                                    // releases then place points.
                                    if(Input.GetMouseButtonUp(0) && polymouseupwait) 
                                    {
                                        polymouseupwait = false;
                                    }
                                }
                            }
                            else if(DrawingStage == 2) 
                            {
                                bool gr = false;
                                bool gf = false;
                                Vector3 gpr = Vector3.zero;
                                Vector3 gpf = Vector3.zero;
                                // yscale stays 0 when neither input path sets it in this frame.
                                float yscale = 0f;

                                if(customedit)
                                {
                                    // The height is measured from the first point's y. All points
                                    // share that level, since stage 1 holds the cursor y to it.
                                    yscale = customcursor.y - PolyPoints[0].y;

                                    if(Mathf.Abs(yscale) > 50)
                                    {
                                        // Beyond 50 units, the typed height is replaced by this
                                        // value.
                                        customcursor.y = PolyPoints[0].y + (Mathf.Sign(yscale) * 50);
                                        yscale = customcursor.y - PolyPoints[0].y;
                                    }

                                    // The height cursor is fixed above the last placed point, so
                                    // only y is taken from input.
                                    customcursor.x = PolyPoints[PolyPoints.Count-1].x;
                                    customcursor.z = PolyPoints[PolyPoints.Count-1].z;
                                    // The cursor stands above the last point at the typed height.
                                    Cursor = customcursor;
                                }
                                else
                                {
                                    // The ray is cast onto both vertical planes through the last
                                    // point.
                                    dRay = camera.ScreenPointToRay(Input.mousePosition);

                                    float sright = 0f;
                                    float sforward = 0f;

                                    if (DrawingPlaneRight.Raycast(dRay, out sright))
                                    {
                                        gr = true;
                                        gpr = dRay.GetPoint(sright);
                                        // Height is being read on the right plane, so the grid
                                        // stands in the YZ plane.
                                        griddir = 2;
                                    }

                                    if (DrawingPlaneForward.Raycast(dRay, out sforward))
                                    {
                                        gf = true;
                                        gpf = dRay.GetPoint(sforward);
                                        // A hit on the forward plane switches the grid to the XY
                                        // plane.
                                        griddir = 1;
                                    }

                                    if(gr && !gf) { Cursor = gpr; }
                                    if(gf && !gr) { Cursor = gpf; }

                                    if(gr && gf) 
                                    {
                                        // When the ray meets both vertical planes, the nearer hit
                                        // is used. That is the plane more squarely facing the
                                        // camera.
                                        if(sright < sforward) 
                                        {
                                            Cursor = gpr;
                                        }
                                        else
                                        {
                                            Cursor = gpf;
                                        }
                                    }

                                    // Height is clamped to 50 units measured from the base level.
                                    yscale = Cursor.y - PolyPoints[0].y;

                                    if(Mathf.Abs(yscale) > 50)
                                    {
                                        // Example: base y 1 and cursor y 60 give yscale 59, so
                                        // Cursor.y becomes 51.
                                        Cursor.y = PolyPoints[0].y + (Mathf.Sign(yscale) * 50);
                                        yscale = Cursor.y - PolyPoints[0].y;
                                    }

                                    // x and z are fixed to the last point, so only the height is
                                    // taken from the plane hit.
                                    Cursor.x = PolyPoints[PolyPoints.Count-1].x;
                                    Cursor.z = PolyPoints[PolyPoints.Count-1].z;

                                    if(Toolset.SnapOn)
                                    {
                                        // ---- SNAPPING ----
                                        if(Toolset.SnapType == 1)
                                        {
                                            Vector3 norot = Cursor;

                                            Cursor = new Vector3(
                                                norot.x,
                                                Mathf.Round(norot.y / Toolset.SnapGSize) * Toolset.SnapGSize,
                                                norot.z
                                            );
                                        }
                                        else if(Toolset.SnapType == 2)
                                        {
                                            List<RaycastHit> nhits = new List<RaycastHit>();
                                            nhits.AddRange(Physics.SphereCastAll(Cursor, Toolset.snapobjectradius, new Vector3(1,0,0), 0.5f,Toolset.bitmask));
                                            nhits.AddRange(Physics.SphereCastAll(Cursor, Toolset.snapobjectradius, new Vector3(-1,0,0), 0.5f,Toolset.bitmask));
                                            nhits.AddRange(Physics.SphereCastAll(Cursor, Toolset.snapobjectradius, new Vector3(0,1,0), 0.5f,Toolset.bitmask));
                                            nhits.AddRange(Physics.SphereCastAll(Cursor, Toolset.snapobjectradius, new Vector3(0,-1,0), 0.5f,Toolset.bitmask));
                                            nhits.AddRange(Physics.SphereCastAll(Cursor, Toolset.snapobjectradius, new Vector3(0,0,1), 0.5f,Toolset.bitmask));
                                            nhits.AddRange(Physics.SphereCastAll(Cursor, Toolset.snapobjectradius, new Vector3(0,0,-1), 0.5f,Toolset.bitmask));

                                            int h = -1;
                                            float hdist = 0f;

                                            for(int i = 0; i < nhits.Count; i++) 
                                            {
                                                if(nhits[i].transform.IsChildOf(FileIO.ProjectGO.transform))
                                                {
                                                    if(i == 0) 
                                                    {
                                                        hdist = nhits[i].distance;
                                                        h = i;
                                                    }
                                                    else if(nhits[i].distance < hdist) 
                                                    {
                                                        hdist = nhits[i].distance;
                                                        h = i;
                                                    }
                                                }
                                            }

                                            if(h >= 0) 
                                            {
                                                Cursor = nhits[h].point;
                                            }
                                        }

                                        // Height is measured again after snapping. Grid snap
                                        // rounds the world y, so with base y 0.1, spacing 0.5 and
                                        // cursor y 1.3, y becomes 1.5 and yscale becomes 1.4.
                                        yscale = Cursor.y - PolyPoints[0].y;
                                    }
                                }

                                // DRAWING OBJECT
                                if((!customedit && Input.GetMouseButtonUp(0) && AwaitReleaseClick) || (customedit && customadd && AwaitReleaseClick)) 
                                {
                                    customadd = false;
                                    // PolyHeight is stored signed here and made positive below
                                    // when needed.
                                    Toolset.PolyHeight = yscale;

                                    // A negative height is turned into a positive one by moving
                                    // the base down by the same amount. With base y 2 and yscale
                                    // -1.5, the points move to y 0.5 and the height becomes 1.5.
                                    if(yscale < 0)
                                    {
                                        Toolset.PolyHeight = 0-yscale;
                                        // The centre is lowered in the same way as the points.
                                        Toolset.PolyCentre.y = Toolset.PolyCentre.y-(0-yscale);

                                        // Toolset.PolyPoints is the same list object as the local
                                        // PolyPoints after the hand-over. The shift therefore also changes
                                        // the list drawn by the preview.
                                        for(int i = 0; i < Toolset.PolyPoints.Count; i++)
                                        {
                                            Vector3 tempv = Toolset.PolyPoints[i];
                                            // Each point is replaced with a new vector, because
                                            // list elements of type Vector3 are copies.
                                            Toolset.PolyPoints[i] = new Vector3(tempv.x,tempv.y-(0-yscale),tempv.z);
                                        }
                                    }

                                    // The prefab is placed at the polygon centre. It reads its
                                    // shape from Toolset through InitData.
                                    Toolset.DrawObjectCurrent = Instantiate(
                                        DrawingPrefabs[Toolset.DrawPrefabNo],  
                                        Toolset.PolyCentre, 
                                        Quaternion.identity
                                    ) as GameObject;

                                    Toolset.DrawObjectCurrent.SendMessage("InitData");
                                    // Drawn objects are parented under the project root. The hit
                                    // filters throughout check for that root, so an object placed
                                    // elsewhere would not be pickable.
                                    Toolset.DrawObjectCurrent.transform.parent = FileIO.ProjectGO.transform;

                                    AwaitReleaseClick = false;
                                    Toolset.TransformDragging = false;
                                    DrawingStage = 0;
                                    Toolset.Drawing = false;
                                    Tri.Clear();
                                    Toolset.CursorType = 0;
                                }
                                else
                                {
                                    // Stage 2 sets this on its first frame, so only a release
                                    // after entering stage 2 commits.
                                    if(!AwaitReleaseClick) 
                                    {
                                        AwaitReleaseClick = true;
                                    }
                                }
                            }
                        }

                        // PREFAB
                        if(Toolset.DrawMethod == 2) 
                        {
                            // Stage 0 lasts a single frame: it builds the preview and moves on to
                            // stage 1.
                            if(DrawingStage == 0) 
                            {
                                // The preview prefab is made once on entering the tool and then
                                // follows the cursor. It is destroyed at placement or when the
                                // tool is reset.
                                GameObject go = Instantiate(
                                    DrawingPrefabs[Toolset.DrawPrefabNo],  
                                    Vector3.zero, 
                                    Quaternion.identity
                                ) as GameObject;

                                // The figure prefab faces 180 degrees about y and gets a Previs
                                // message. The final placement below applies the same rotation.
                                if(DrawingPrefabs[Toolset.DrawPrefabNo].name == "Figure_Prefab") 
                                {
                                    go.transform.eulerAngles = new Vector3(0, 180, 0);
                                    go.SendMessage("Previs");
                                }

                                // The preview is kept as the only entry of tempgo.
                                tempgo = new GameObject[1];
                                tempgo[0] = go;
                                DrawingStage = 1;
                            }

                            if(DrawingStage == 1)
                            {
                                // The grid stays flat while placing.
                                griddir = 0;
                                // AwaitReleaseClick is set for prefab placement but is not
                                // otherwise used in this tool.
                                AwaitReleaseClick = true;
                                
                                if(customedit)
                                {
                                    // The typed position places the preview.
                                    Cursor = customcursor;
                                }
                                else
                                {
                                    RaycastHit[] hits = Physics.RaycastAll(camera.ScreenPointToRay(Input.mousePosition), Mathf.Infinity);
                                    List<Hitsort> hs = new List<Hitsort>();
                                    bool AcceptedHit = false;

                                    ///// Hit Stuff 
                                    if (hits.Length > 0) 
                                    {
                                        foreach(RaycastHit hit in hits) 
                                        {
                                            if(hit.transform.IsChildOf(FileIO.ProjectGO.transform))
                                            {
                                                Hitsort tempsort = new Hitsort();
                                                tempsort.GO = hit.collider.gameObject;
                                                tempsort.Dist = hit.distance;
                                                tempsort.hit = hit;
                                                hs.Add(tempsort);
                                            }

                                            
                                        }

                                        if(hs.Count > 0) 
                                        {
                                            hs.Sort(delegate(Hitsort item1, Hitsort item2) { return item1.Dist.CompareTo(item2.Dist); });

                                            // Hits at or below y 0 are ignored here too.
                                            if(hs[0].hit.point.y > 0f) 
                                            {
                                                AcceptedHit = true;
                                                Cursor = hs[0].hit.point;
                                                DrawingPlane = new Plane(Vector3.up, Cursor);
                                            }
                                        }
                                    }

                                    if(!AcceptedHit) 
                                    {
                                        DrawingPlane = new Plane(Vector3.up, Vector3.zero);
                                        dRay = camera.ScreenPointToRay(Input.mousePosition);

                                        if(DrawingPlane.Raycast(dRay, out Dist))
                                        {
                                            Cursor = dRay.GetPoint(Dist);
                                        }
                                    }

                                    if(Toolset.SnapOn)
                                    {
                                        // ---- SNAPPING ----
                                        if(Toolset.SnapType == 1)
                                        {
                                            Vector3 norot = Cursor;

                                            Cursor = new Vector3(
                                                Mathf.Round(norot.x / Toolset.SnapGSize) * Toolset.SnapGSize, 
                                                norot.y, 
                                                Mathf.Round(norot.z / Toolset.SnapGSize) * Toolset.SnapGSize
                                            );
                                        }
                                        else if(Toolset.SnapType == 2)
                                        {
                                            List<RaycastHit> nhits = new List<RaycastHit>();
                                            nhits.AddRange(Physics.SphereCastAll(Cursor, Toolset.snapobjectradius, new Vector3(1,0,0), 0.5f,Toolset.bitmask));
                                            nhits.AddRange(Physics.SphereCastAll(Cursor, Toolset.snapobjectradius, new Vector3(-1,0,0), 0.5f,Toolset.bitmask));
                                            nhits.AddRange(Physics.SphereCastAll(Cursor, Toolset.snapobjectradius, new Vector3(0,1,0), 0.5f,Toolset.bitmask));
                                            nhits.AddRange(Physics.SphereCastAll(Cursor, Toolset.snapobjectradius, new Vector3(0,-1,0), 0.5f,Toolset.bitmask));
                                            nhits.AddRange(Physics.SphereCastAll(Cursor, Toolset.snapobjectradius, new Vector3(0,0,1), 0.5f,Toolset.bitmask));
                                            nhits.AddRange(Physics.SphereCastAll(Cursor, Toolset.snapobjectradius, new Vector3(0,0,-1), 0.5f,Toolset.bitmask));

                                            int h = -1;
                                            float hdist = 0f;

                                            for(int i = 0; i < nhits.Count; i++) 
                                            {
                                                if(nhits[i].transform.IsChildOf(FileIO.ProjectGO.transform))
                                                {
                                                    if(i == 0) 
                                                    {
                                                        hdist = nhits[i].distance;
                                                        h = i;
                                                    }
                                                    else if(nhits[i].distance < hdist) 
                                                    {
                                                        hdist = nhits[i].distance;
                                                        h = i;
                                                    }
                                                }
                                            }

                                            if(h >= 0) 
                                            {
                                                Cursor = nhits[h].point;
                                            }
                                        }
                                    }
                                }

                                if(tempgo.Length > 0) 
                                {
                                    // The preview follows the cursor on every frame.
                                    tempgo[0].transform.position = Cursor;
                                }
                            }

                            // Placement is checked on every frame of the tool, by a press or by
                            // OK.
                            if((!customedit && Input.GetMouseButtonDown(0)) || (customedit && customadd)) 
                            {
                                // A prefab is placed by a double click. The first click only
                                // starts the timer, while an OK press from the panel places it at
                                // once.
                                if(Time.time-doubleClickStart > Toolset.DoubleClickSpd && !customadd) // SINGLE
                                {
                                    // First click: only the time is stored.
                                    doubleClickStart = Time.time;
                                }
                                else // DOUBLE
                                {
                                    customadd = false;
                                    // -1 makes a third quick click count as single.
                                    doubleClickStart = -1.0f;

                                    if(tempgo.Length > 0) 
                                    {
                                        GameObject go = tempgo[0];
                                        tempgo = new GameObject[0];
                                        // The preview is removed before the real instance is made.
                                        Destroy(go);
                                    }

                                    D1 = Cursor;
                                    // DrawP1 passes the position to the instance through Toolset.
                                    Toolset.DrawP1 = Cursor;

                                    Quaternion rotation = Quaternion.identity;

                                    if(DrawingPrefabs[Toolset.DrawPrefabNo].name == "Figure_Prefab") 
                                    {
                                        // The placed figure gets the same 180-degree turn as its
                                        // preview.
                                        rotation.eulerAngles = new Vector3(0, 180, 0);
                                    }

                                    Toolset.DrawObjectCurrent = Instantiate(
                                        DrawingPrefabs[Toolset.DrawPrefabNo],  
                                        D1, 
                                        rotation
                                    ) as GameObject;

                                    Toolset.DrawObjectCurrent.SendMessage("InitData");
                                    Toolset.DrawObjectCurrent.transform.parent = FileIO.ProjectGO.transform;

                                    AwaitReleaseClick = false;
                                    Toolset.TransformDragging = false;
                                    Toolset.Drawing = false;
                                    Toolset.CursorType = 0;
                                    DrawingStage = 0;
                                }
                            }
                        }

                        // POSSESS 
                        if(Toolset.DrawMethod == 3) 
                        {
                            // Stage 1 runs the frame after the walker is placed. It finishes the
                            // possess action and clears the cursor state.
                            if(DrawingStage == 1) 
                            {
                                // The stage 1 block comes before the stage 0 block, so a walker
                                // placed in stage 0 reaches this block only on the next frame.
                                griddir = 0;
                                // Setting walking to true hides the panel while the mouse is
                                // locked.
                                Toolset.walking = true;
                                DrawWalker = false;
                                Toolset.TransformDragging = false;
                                DrawingStage = 0;
                                Cursor = Vector3.zero;
                                CanWalk = false;
                                Toolset.DrawP1 = Vector3.zero;
                                D1 = Vector3.zero;
                                // Drawing ends here, and other code reads the walking state from
                                // Toolset.
                                Toolset.Drawing = false;
                            }

                            if(DrawingStage == 0) 
                            {
                                // Keeps the walker preview drawn for this frame.
                                DrawWalker = true;

                                if(customedit)
                                {
                                    Cursor = customcursor;
                                }
                                else
                                {
                                    RaycastHit[] hits = Physics.RaycastAll(camera.ScreenPointToRay(Input.mousePosition), Mathf.Infinity);
                                    List<Hitsort> hs = new List<Hitsort>();
                                    bool AcceptedHit = false;

                                    ///// Hit Stuff 
                                    if (hits.Length > 0) 
                                    {
                                        foreach(RaycastHit hit in hits) 
                                        {
                                            if(hit.transform.IsChildOf(FileIO.ProjectGO.transform))
                                            {
                                                Hitsort tempsort = new Hitsort();
                                                tempsort.GO = hit.collider.gameObject;
                                                tempsort.Dist = hit.distance;
                                                tempsort.hit = hit;
                                                hs.Add(tempsort);
                                            }
                                        }

                                        if(hs.Count > 0) 
                                        {
                                            hs.Sort(delegate(Hitsort item1, Hitsort item2) { return item1.Dist.CompareTo(item2.Dist); });

                                            // Unlike the other tools, any hit under the project
                                            // root is accepted here, with no y 0 test.
                                            AcceptedHit = true;
                                            Cursor = hs[0].hit.point;
                                            DrawingPlane = new Plane(Vector3.up, Cursor);

                                            CanWalk = true;
                                        }
                                    }

                                    if(!AcceptedHit) 
                                    {
                                        // When nothing is hit, Cursor keeps its last value and the
                                        // click is ignored.
                                        CanWalk = false;
                                    }

                                    // Snapping runs even when nothing was hit, and then changes
                                    // the kept cursor.
                                    if(Toolset.SnapOn)
                                    {
                                        // ---- SNAPPING ----
                                        if(Toolset.SnapType == 1)
                                        {
                                            Vector3 norot = Cursor;

                                            Cursor = new Vector3(
                                                Mathf.Round(norot.x / Toolset.SnapGSize) * Toolset.SnapGSize, 
                                                norot.y, 
                                                Mathf.Round(norot.z / Toolset.SnapGSize) * Toolset.SnapGSize
                                            );
                                        }
                                        else if(Toolset.SnapType == 2)
                                        {
                                            List<RaycastHit> nhits = new List<RaycastHit>();
                                            nhits.AddRange(Physics.SphereCastAll(Cursor, Toolset.snapobjectradius, new Vector3(1,0,0), 0.5f,Toolset.bitmask));
                                            nhits.AddRange(Physics.SphereCastAll(Cursor, Toolset.snapobjectradius, new Vector3(-1,0,0), 0.5f,Toolset.bitmask));
                                            nhits.AddRange(Physics.SphereCastAll(Cursor, Toolset.snapobjectradius, new Vector3(0,1,0), 0.5f,Toolset.bitmask));
                                            nhits.AddRange(Physics.SphereCastAll(Cursor, Toolset.snapobjectradius, new Vector3(0,-1,0), 0.5f,Toolset.bitmask));
                                            nhits.AddRange(Physics.SphereCastAll(Cursor, Toolset.snapobjectradius, new Vector3(0,0,1), 0.5f,Toolset.bitmask));
                                            nhits.AddRange(Physics.SphereCastAll(Cursor, Toolset.snapobjectradius, new Vector3(0,0,-1), 0.5f,Toolset.bitmask));

                                            int h = -1;
                                            float hdist = 0f;

                                            for(int i = 0; i < nhits.Count; i++) 
                                            {
                                                if(nhits[i].transform.IsChildOf(FileIO.ProjectGO.transform))
                                                {
                                                    if(i == 0) 
                                                    {
                                                        hdist = nhits[i].distance;
                                                        h = i;
                                                    }
                                                    else if(nhits[i].distance < hdist) 
                                                    {
                                                        hdist = nhits[i].distance;
                                                        h = i;
                                                    }
                                                }
                                            }

                                            if(h >= 0) 
                                            {
                                                Cursor = nhits[h].point;
                                            }
                                        }
                                    }
                                }

                                // A walker can only be placed on a hit under the project root
                                // (CanWalk). There is no ground-plane fallback here.
                                if((!customedit && Input.GetMouseButtonDown(0) && CanWalk) || (customedit && customadd)) 
                                {
                                    customadd = false;
                                    // The walker is created 1.8 units above the picked point.
                                    D1 = Cursor + new Vector3(0,1.8f,0);
                                    // DrawP1 records the picked point, while the instance stands
                                    // 1.8 units above it.
                                    Toolset.DrawP1 = Cursor;
                                    // The editor camera is stored and disabled, so the walker's
                                    // camera takes over. Its child cameras get the editor's
                                    // background colour so the view keeps the same clear colour.
                                    Toolset.editorcam = camera;
                                    // Camera.main is read before the editor camera is turned off.
                                    Color tempcol = Camera.main.backgroundColor;
                                    camera.enabled = false;

                                    Toolset.DrawObjectCurrent = Instantiate(
                                        DrawingPrefabs[Toolset.DrawPrefabNo],  
                                        D1, 
                                        Quaternion.identity
                                    ) as GameObject;

                                    Toolset.walker = Toolset.DrawObjectCurrent;

                                    // Iterating over a Transform visits only its direct children.
                                    foreach(Transform obj in Toolset.walker.transform) 
                                    {
                                        if(obj.gameObject.camera) 
                                        {
                                            obj.gameObject.camera.backgroundColor = tempcol;
                                        }
                                    }

                                    // Gizmos are toggled through the whole project and the listed
                                    // renderers are hidden while walking.
                                    FileIO.ProjectGO.BroadcastMessage("ToggleGizmos",SendMessageOptions.DontRequireReceiver);

                                    foreach(GameObject go in Toolset.HideGizmoNSTs) 
                                    {
                                        // Each listed object's renderer is hidden. The list comes
                                        // from Toolset.
                                        go.renderer.enabled = false;
                                    }

                                    FileIO.ProjectGO.BroadcastMessage("ToggleFigureGizmos",SendMessageOptions.DontRequireReceiver);

                                    // The next frame's stage 1 turns on walking and ends the
                                    // drawing tool.
                                    DrawingStage = 1;
                                    // A selection clear is requested through Toolset.
                                    Toolset.SelectionRefreshClear = true;
                                    Toolset.CursorType = 0;
                                }
                            }
                        }

                        // BOX SELECTION TOOL
                        if(Toolset.DrawMethod == 4) 
                        {
                            if(DrawingStage == 0) 
                            {
                                // The marquee works in screen pixels, not world units. Cursor and
                                // D1/D2 hold mouse positions here.
                                Cursor = Input.mousePosition;

                                if(Input.GetMouseButtonDown(0) && !Toolset.TransformDragging && !AwaitReleaseClick) 
                                {
                                    // D1 is the pixel position of the press.
                                    D1 = Cursor;
                                    Toolset.TransformDragging = true;
                                    DrawingStage = 1;
                                    Toolset.DrawingRelease = true;
                                }
                            }

                            if(DrawingStage == 1) 
                            {
                                if(Toolset.TransformDragging && !AwaitReleaseClick) 
                                {
                                    Cursor = Input.mousePosition;
                                    // D2 follows the mouse in pixels until the button is released.
                                    D2 = Cursor;

                                    if(Input.GetMouseButtonUp(0)) 
                                    {
                                        AwaitReleaseClick = true;
                                        // The stage 2 block below runs in this same frame.
                                        DrawingStage = 2;
                                    }
                                }
                            }

                            if(DrawingStage == 2) 
                            {
                                // GetComponentsInChildren includes the root itself and, by
                                // default, only active objects.
                                Transform[] trans = FileIO.ProjectGO.GetComponentsInChildren<Transform>();
                                List<GameObject> gl = new List<GameObject>();

                                foreach(Transform tr in trans) 
                                {
                                    // Figures and the project root itself are left out of the
                                    // marquee. Only objects with one of the four collider types
                                    // are offered.
                                    if(tr.gameObject != FileIO.ProjectGO && !tr.gameObject.tag.Contains("Figure"))
                                    {
                                        // Only the object's own colliders count, not those on its
                                        // children.
                                        if(tr.GetComponent<BoxCollider>() != null || tr.GetComponent<SphereCollider>() != null || tr.GetComponent<CapsuleCollider>() != null || tr.GetComponent<MeshCollider>() != null) 
                                        {
                                            gl.Add(tr.gameObject);
                                        }
                                    }
                                }

                                // Ctrl and Alt at release set the selection mode to 1 or 2 (0
                                // otherwise). The selection code reads it through
                                // SilentSelectType.
                                if(Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl)) 
                                {
                                    Toolset.SilentSelectType = 1;
                                }
                                else if(Input.GetKey(KeyCode.LeftAlt) || Input.GetKey(KeyCode.RightAlt))
                                {
                                    Toolset.SilentSelectType = 2;
                                }
                                else
                                {
                                    Toolset.SilentSelectType = 0;
                                }

                                // Hits are added to the pending list and SilentSelect flags them
                                // for pickup elsewhere. This tool does not clear the list first.
                                Toolset.SilentSelectObjects.AddRange(MeshOp.BoundsInMarquee(D1,D2,gl.ToArray()));
                                // Selection ends the tool and leaves group selection.
                                AwaitReleaseClick = false;
                                Toolset.TransformDragging = false;
                                Toolset.Drawing = false;
                                DrawingStage = 0;
                                Toolset.GroupSelection = false;
                                // SilentSelect asks other code to pick up the added objects.
                                Toolset.SilentSelect = true;
                                Toolset.CursorType = 0;
                            }
                        }

                        // MATERIAL TOOLS
                        if(Toolset.DrawMethod == 5 && DrawingStage == 0) 
                        {
                            // Runs on every frame of the tool, and the click handling below needs
                            // a hit under the project root.
                            RaycastHit[] hits = Physics.RaycastAll(camera.ScreenPointToRay(Input.mousePosition), Mathf.Infinity);
                            List<Hitsort> hs = new List<Hitsort>();

                            ///// Hit Stuff 
                            if (hits.Length > 0) 
                            {
                                foreach(RaycastHit hit in hits) 
                                {
                                    if(hit.transform.IsChildOf(FileIO.ProjectGO.transform))
                                    {
                                        Hitsort tempsort = new Hitsort();
                                        tempsort.GO = hit.collider.gameObject;
                                        tempsort.Dist = hit.distance;
                                        tempsort.hit = hit;
                                        hs.Add(tempsort);
                                    }
                                }

                                if(hs.Count > 0) 
                                {
                                    hs.Sort(delegate(Hitsort item1, Hitsort item2) { return item1.Dist.CompareTo(item2.Dist); });

                                    // The cursor follows the nearest hit.
                                    Cursor = hs[0].hit.point;

                                    RaycastHit thehit = hs[0].hit;

                                    // Material tools ignore clicks over the panel, as well as
                                    // lights, figures and objects tagged as figure controllers.
                                    if(Input.GetMouseButtonDown(0) && !Toolset.OverPanel && thehit.transform.gameObject.tag != "EditableLight" && thehit.transform.gameObject.tag != "Figure" && !thehit.transform.gameObject.tag.Contains("FController")) 
                                    {
                                        // This assumes the hit object has a MeshFilter. Objects
                                        // without one are not handled here.
                                        MeshFilter mf = (MeshFilter)thehit.transform.GetComponent(typeof(MeshFilter));
                                        // Reading MeshFilter.mesh gives the object its own mesh
                                        // instance the first time. The collider's sharedMesh can
                                        // then differ from it, even when both came from the same
                                        // asset.
                                        Mesh tmesh = mf.mesh;

                                        bool usecapture = false;
                                        // GetComponent returns null when the object has no
                                        // MeshCollider.
                                        if(thehit.transform.GetComponent(typeof(MeshCollider)) != null) 
                                        {
                                            MeshCollider mc = (MeshCollider)thehit.transform.GetComponent(typeof(MeshCollider));

                                            if(mc.sharedMesh != tmesh)
                                            {
                                                usecapture = true;
                                            }
                                        }
                                        else
                                        {
                                            // Without a MeshCollider the hit has no triangle index
                                            // for this mesh, so the capture is used.
                                            usecapture = true;
                                        }

                                        // Submesh 0 is the default. In the collider path it stays
                                        // 0 when the triangle index lies beyond every submesh.
                                        int hitSubMeshNumber = 0;

                                        // This branch is used when the collider mesh cannot supply
                                        // the rendered submesh: either there is no MeshCollider,
                                        // or its shared mesh is not the rendered mesh. The hit's
                                        // triangle index would then refer to a different mesh, so
                                        // the submesh under the mouse is found by rendering
                                        // submesh colours instead.
                                        if(usecapture) 
                                        {
                                            // The capture renders at a quarter of the screen
                                            // resolution to keep the readback small. The mouse
                                            // position is divided by the same factor below, so
                                            // both must change together.
                                            float rsf = 4f;
                                            // Pixel position of the mouse, with its origin at the
                                            // bottom left, like the texture that is read back.
                                            Vector2 mp = Input.mousePosition;

                                                GameObject capturego = new GameObject("CaptureMatObj");
                                                // The copy is parented with an identity local
                                                // transform, so it sits exactly over the hit object.
                                                // It therefore uses the same world placement as the
                                                // original.
                                                capturego.transform.parent = thehit.transform;
                                                capturego.transform.localPosition = Vector3.zero;
                                                capturego.transform.localRotation = Quaternion.identity;
                                                capturego.transform.localScale = Vector3.one;

                                                // The copy renders the same mesh instance as the hit
                                                // object.
                                                MeshFilter tempmf = (MeshFilter)capturego.AddComponent(typeof(MeshFilter));
                                                capturego.AddComponent(typeof(MeshRenderer));
                                                tempmf.mesh = tmesh;

                                                // One capture colour is used per submesh.
                                                int matnum = tmesh.subMeshCount;
                                                // The step is 1/(count+1), so the brightest submesh
                                                // stays below full red and zero stays free for the
                                                // black background. With 3 submeshes the step is
                                                // 0.25.
                                                float matstep = 1f/(matnum+1);

                                                // New materials, destroyed again after the capture.
                                                Material[] capturemats = new Material[matnum];

                                                for(int i = 0; i < matnum; i++)
                                                {
                                                    // Each submesh gets a flat colour whose red channel
                                                    // encodes its index. A shader that lit or shaded the
                                                    // colour would change the red value and break the
                                                    // decode.
                                                    capturemats[i] = new Material(Shader.Find("Flatshade"));
                                                    // Blue is fixed at 0.5, and only red is read back.
                                                    capturemats[i].color = new Color((i+1)*matstep,0f,0.5f,1f);
                                                }

                                                capturego.renderer.materials = capturemats;
                                                // Layer 11 is the only layer in the capture camera's
                                                // culling mask (2048 = 1<<11). This makes the
                                                // capture see only this colour-coded copy and not
                                                // the scene.
                                                capturego.layer = 11;

                                                GameObject capturecamgo = new GameObject("CaptureMatCam");
                                                // The capture camera is parented to this component's
                                                // object during the capture.
                                                capturecamgo.transform.parent = transform;
                                                Camera bcam = capturecamgo.AddComponent<Camera>();
                                                // The capture camera copies the editor camera, so
                                                // the pixel under the mouse lines up with the same
                                                // point on the mesh.
                                                bcam.CopyFrom(camera);
                                                // A solid clear makes empty pixels read as black.
                                                bcam.clearFlags = CameraClearFlags.Color;
                                                // A black clear colour decodes to submesh -1,
                                                // meaning nothing was hit.
                                                bcam.backgroundColor = Color.black;
                                                // 2048 is the bit for layer 11, which matches the
                                                // layer given to the capture object above.
                                                bcam.cullingMask = 2048;
                                                // With depth -2 and the camera disabled, it renders
                                                // only on the explicit Render call below.
                                                bcam.depth = -2f;
                                                bcam.enabled = false;

                                                // At 1920x1080 with rsf 4, this is a 480x270 target.
                                                // A mouse at (800,600) samples pixel (200,150).
                                                RenderTexture prt = new RenderTexture(Mathf.RoundToInt(Screen.width/rsf), Mathf.RoundToInt(Screen.height/rsf),24);
                                                bcam.targetTexture = prt;
                                                // ARGB32 without mipmaps, the same size as the
                                                // render target.
                                                Texture2D t2d = new Texture2D(prt.width, prt.height, TextureFormat.ARGB32, false);

                                                // Render draws once into prt, with only the layer 11
                                                // copy visible.
                                                bcam.Render();

                                                // ReadPixels reads from the active render texture,
                                                // so prt must be active while the pixels are read.
                                                // It is reset to null straight after.
                                                RenderTexture.active = prt;
                                                t2d.ReadPixels(new Rect(0, 0, prt.width, prt.height), 0, 0);
                                                // Apply uploads the pixels that were read; GetPixel
                                                // reads the CPU copy.
                                                t2d.Apply();

                                                bcam.targetTexture = null;
                                                RenderTexture.active = null;

                                                Color col = t2d.GetPixel(Mathf.RoundToInt(mp.x/rsf),Mathf.RoundToInt(mp.y/rsf));
                                                // The capture colours each submesh i with red =
                                                // (i+1)*matstep, so dividing by matstep and taking 1
                                                // recovers the index. With 3 submeshes, matstep is
                                                // 0.25 and the reds are 0.25, 0.5 and 0.75; a red of
                                                // 0.5 gives round(2)-1 = 1. The black background
                                                // gives 0-1 = -1, which the hitSubMeshNumber > -1
                                                // check below skips.
                                                hitSubMeshNumber = Mathf.RoundToInt(col.r/matstep)-1;
                                                // DrawingStage stays 0, so the tool keeps running.
                                                DrawingStage = 0;

                                                // Every object created for the capture is destroyed
                                                // in the same frame. Nothing from the capture
                                                // survives it.
                                                Destroy(t2d);
                                                Destroy(prt);
                                                Destroy(capturecamgo);
                                                Destroy(capturego);

                                                for(int i = 0; i < matnum; i++)
                                                {
                                                    // The capture materials were created with new and
                                                    // are destroyed one by one.
                                                    Destroy(capturemats[i]);
                                                }
                                        }
                                        else
                                        {
                                            // When the collider mesh is the rendered mesh, the hit
                                            // triangle index maps to a submesh through each
                                            // submesh's triangle count.
                                            int matnum = tmesh.subMeshCount;
                                            int[] matlen = new int[matnum];

                                            for(int i = 0; i < matnum; i++)
                                            {
                                                // Each submesh's index array has three entries per
                                                // triangle.
                                                matlen[i] = tmesh.GetTriangles(i).Length/3;
                                            }

                                            int trisum = 0;

                                            // The loop runs a cumulative sum of triangle counts.
                                            // With counts 4 and 6, indices 0-3 fall in submesh 0
                                            // and indices 4-9 fall in submesh 1.
                                            for(int i = 0; i < matnum; i++) 
                                            {
                                                trisum = trisum+matlen[i];

                                                // trisum-1 is the last triangle index belonging to
                                                // submesh i.
                                                if(thehit.triangleIndex <= trisum-1)
                                                {
                                                    hitSubMeshNumber = i;
                                                    // break keeps the first submesh whose range contains
                                                    // the index.
                                                    break;
                                                }
                                            }
                                        }

                                        // -1 comes only from the capture path, when the pixel was
                                        // background.
                                        if(hitSubMeshNumber > -1)
                                        {
                                            if(MaterialEditor.SettingMaterial) 
                                            {
                                                // -1 means no user material is selected, so nothing
                                                // is assigned.
                                                if(MaterialEditor.SelectedMaterial != -1) 
                                                {
                                                    // A full new material array is built, because
                                                    // assigning renderer.materials replaces every slot.
                                                    // Slots other than the hit one keep their current
                                                    // shared materials.
                                                    Material[] smats = new Material[tmesh.subMeshCount];
                                                    // Name of the material being replaced, used for the
                                                    // undo lookup.
                                                    string origmatname = string.Empty;

                                                    for(int i = 0; i < tmesh.subMeshCount; i++) 
                                                    {
                                                        if(i == hitSubMeshNumber)
                                                        {
                                                            if(thehit.transform.renderer.sharedMaterials[i] != null) 
                                                            {
                                                                origmatname = thehit.transform.renderer.sharedMaterials[i].name;
                                                            }
                                                            else
                                                            {
                                                                origmatname = string.Empty;
                                                            }

                                                            // The selected user material goes into the hit slot.
                                                            smats[i] = AssetManager.UserMaterial[MaterialEditor.SelectedMaterial];
                                                        }
                                                        else
                                                        {
                                                            // The other slots keep their shared materials.
                                                            smats[i] = thehit.transform.renderer.sharedMaterials[i];
                                                        }
                                                    }

                                                    // The previous material's index in the user list
                                                    // goes to the undo store. FindIndex returns -1 when
                                                    // the old material has no match.
                                                    int prevmat = 0;

                                                    try
                                                    {
                                                        // The old material is looked up by name in the user
                                                        // list.
                                                        prevmat = AssetManager.UserMaterial.FindIndex(item => item.name == origmatname);
                                                    }
                                                    catch
                                                    {
                                                    // Any exception during the lookup leaves -1.
                                                    prevmat = -1;
                                                    }

                                                    // The whole array is assigned at once.
                                                    thehit.transform.renderer.materials = smats;

                                                    // Objects built from the project's prefab name are
                                                    // asked to refresh their materials. Receivers are
                                                    // optional here.
                                                    if(thehit.transform.gameObject.name.Contains(FileIO.GOPrefabName)) 
                                                    {
                                                        thehit.transform.gameObject.SendMessage("UpdateMaterials",SendMessageOptions.DontRequireReceiver);
                                                    }

                                                    // The undo store receives the object, the submesh,
                                                    // the previous index and the new index.
                                                    MaterialEditor.EditorScript.PutMaterialUndoStore(thehit.transform.gameObject,hitSubMeshNumber,prevmat,MaterialEditor.SelectedMaterial);
                                                }
                                            }
                                            else if(MaterialEditor.GettingMaterial) 
                                            {
                                                if(thehit.transform.renderer.sharedMaterials != null) 
                                                {
                                                    int newmatpos;

                                                    try
                                                    {
                                                        // Renderer materials may carry an " (Instance)"
                                                        // suffix. It is removed so the name can match the
                                                        // user material list.
                                                        newmatpos = AssetManager.UserMaterial.FindIndex(item => item.name == thehit.transform.renderer.sharedMaterials[hitSubMeshNumber].name.Replace(" (Instance)", string.Empty));
                                                    }
                                                    catch
                                                    {
                                                        newmatpos = -1;
                                                    }

                                                    if(newmatpos > -1)
                                                    {
                                                        // The picked material becomes the selection.
                                                        MaterialEditor.SelectedMaterial = newmatpos;

                                                        // The shader selector is kept in step with the
                                                        // picked material's shader.
                                                        MaterialEditor.ShaderType = MaterialEditor.UseableShaders.FindIndex(item => item.name == AssetManager.UserMaterial[MaterialEditor.SelectedMaterial].shader.name);
                                                        MaterialEditor.ActiveMaterial = MaterialEditor.SelectedMaterial;

                                                        if(MaterialEditor.ShowingMat)
                                                        {
                                                            // The material view is refreshed when it is open.
                                                            MaterialEditor.EditorScript.ShowMat();
                                                        }
                                                    }
                                                    else
                                                    {
                                                        // No match clears both the selection and the active
                                                        // material.
                                                        MaterialEditor.SelectedMaterial = -1;
                                                        MaterialEditor.ActiveMaterial = -1;
                                                    }
                                                }
                                                else
                                                {
                                                    MaterialEditor.SelectedMaterial = -1;
                                                    MaterialEditor.ActiveMaterial = -1;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }

                        // LINE TOOL
                        if(Toolset.DrawMethod == 6) 
                        {
                            if(DrawingStage == 0)
                            {
                                griddir = 0;
                                
                                if(PolyPoints.Count > 0) 
                                {
                                    // Stage 0 clears both lists on every frame, as the polygon
                                    // tool does.
                                    PolyPoints.Clear();
                                }

                                if(PolyLines.Count > 0) 
                                {
                                    PolyLines.Clear();
                                }


                                if(customedit)
                                {
                                    Cursor = customcursor;
                                }
                                else
                                {
                                    RaycastHit[] hits = Physics.RaycastAll(camera.ScreenPointToRay(Input.mousePosition), Mathf.Infinity);
                                    List<Hitsort> hs = new List<Hitsort>();
                                    bool AcceptedHit = false;

                                    ///// Hit Stuff 
                                    if (hits.Length > 0) 
                                    {
                                        foreach(RaycastHit hit in hits) 
                                        {
                                            if(hit.transform.IsChildOf(FileIO.ProjectGO.transform))
                                            {
                                                Hitsort tempsort = new Hitsort();
                                                tempsort.GO = hit.collider.gameObject;
                                                tempsort.Dist = hit.distance;
                                                tempsort.hit = hit;
                                                hs.Add(tempsort);
                                            }
                                        }

                                        if(hs.Count > 0) 
                                        {
                                            hs.Sort(delegate(Hitsort item1, Hitsort item2) { return item1.Dist.CompareTo(item2.Dist); });

                                            // Hits at or below y 0 fall back to the ground plane.
                                            if(hs[0].hit.point.y > 0f) 
                                            {
                                                AcceptedHit = true;
                                                Cursor = hs[0].hit.point;
                                                DrawingPlane = new Plane(Vector3.up, Cursor);
                                            }
                                        }
                                    }

                                    if(!AcceptedHit) 
                                    {
                                        DrawingPlane = new Plane(Vector3.up, Vector3.zero);
                                        dRay = camera.ScreenPointToRay(Input.mousePosition);

                                        if(DrawingPlane.Raycast(dRay, out Dist))
                                        {
                                            Cursor = dRay.GetPoint(Dist);
                                        }
                                    }

                                    if(Toolset.SnapOn)
                                    {
                                        // ---- SNAPPING ----
                                        if(Toolset.SnapType == 1)
                                        {
                                            Vector3 norot = Cursor;

                                            Cursor = new Vector3(
                                                Mathf.Round(norot.x / Toolset.SnapGSize) * Toolset.SnapGSize, 
                                                norot.y, 
                                                Mathf.Round(norot.z / Toolset.SnapGSize) * Toolset.SnapGSize
                                            );
                                        }
                                        else if(Toolset.SnapType == 2)
                                        {
                                            List<RaycastHit> nhits = new List<RaycastHit>();
                                            nhits.AddRange(Physics.SphereCastAll(Cursor, Toolset.snapobjectradius, new Vector3(1,0,0), 0.5f,Toolset.bitmask));
                                            nhits.AddRange(Physics.SphereCastAll(Cursor, Toolset.snapobjectradius, new Vector3(-1,0,0), 0.5f,Toolset.bitmask));
                                            nhits.AddRange(Physics.SphereCastAll(Cursor, Toolset.snapobjectradius, new Vector3(0,1,0), 0.5f,Toolset.bitmask));
                                            nhits.AddRange(Physics.SphereCastAll(Cursor, Toolset.snapobjectradius, new Vector3(0,-1,0), 0.5f,Toolset.bitmask));
                                            nhits.AddRange(Physics.SphereCastAll(Cursor, Toolset.snapobjectradius, new Vector3(0,0,1), 0.5f,Toolset.bitmask));
                                            nhits.AddRange(Physics.SphereCastAll(Cursor, Toolset.snapobjectradius, new Vector3(0,0,-1), 0.5f,Toolset.bitmask));

                                            int h = -1;
                                            float hdist = 0f;

                                            for(int i = 0; i < nhits.Count; i++) 
                                            {
                                                if(nhits[i].transform.IsChildOf(FileIO.ProjectGO.transform))
                                                {
                                                    if(i == 0) 
                                                    {
                                                        hdist = nhits[i].distance;
                                                        h = i;
                                                    }
                                                    else if(nhits[i].distance < hdist) 
                                                    {
                                                        hdist = nhits[i].distance;
                                                        h = i;
                                                    }
                                                }
                                            }

                                            if(h >= 0) 
                                            {
                                                Cursor = nhits[h].point;
                                            }
                                        }
                                    }
                                }

                                if((!customedit && Input.GetMouseButtonDown(0) && !Toolset.TransformDragging && !AwaitReleaseClick) || (customedit && customadd)) 
                                {
                                    // The shared point list is cleared when a new line shape
                                    // starts.
                                    if(Toolset.PolyPoints.Count > 0) 
                                    {
                                        Toolset.PolyPoints.Clear();
                                    }

                                    // The first click of a line shape stores TempPoint as the open
                                    // end of the first segment.
                                    if(!PolyPoints.Contains(Cursor)) 
                                    {
                                        // PolyPoints holds only this first point. In stage 1 its y
                                        // fixes the level of typed points.
                                        PolyPoints.Add(Cursor);
                                    }

                                    TempPoint = Cursor;
                                    // The first press opens a segment at once.
                                    Endpoint = true;
                                    AwaitReleaseClick = false;
                                    customadd = false;

                                    Toolset.TransformDragging = true;
                                    DrawingStage = 1; 
                                    // A timer of 0 makes the next release count as a single click.
                                    doubleClickStart = 0.0f;
                                }
                            }

                            else if(DrawingStage == 1) 
                            {
                                griddir = 0;
                                if(customedit)
                                {
                                    if(PolyPoints.Count > 0)
                                    {
                                        // Typed points stay on the first point's level.
                                        customcursor.y = PolyPoints[0].y;
                                    }

                                    Cursor = customcursor;
                                }
                                else
                                {
                                    dRay = camera.ScreenPointToRay(Input.mousePosition);
                                
                                    // Points lie on the plane picked in stage 0.
                                    if(DrawingPlane.Raycast(dRay, out Dist)) 
                                    {
                                        Cursor = dRay.GetPoint(Dist);

                                        if(Toolset.SnapOn)
                                        {
                                            // ---- SNAPPING ----
                                            if(Toolset.SnapType == 1)
                                            {
                                                Vector3 norot = Cursor;

                                                Cursor = new Vector3(
                                                    Mathf.Round(norot.x / Toolset.SnapGSize) * Toolset.SnapGSize, 
                                                    norot.y, 
                                                    Mathf.Round(norot.z / Toolset.SnapGSize) * Toolset.SnapGSize
                                                );
                                            }
                                            else if(Toolset.SnapType == 2)
                                            {
                                                List<RaycastHit> nhits = new List<RaycastHit>();
                                                nhits.AddRange(Physics.SphereCastAll(Cursor, Toolset.snapobjectradius, new Vector3(1,0,0), 0.5f,Toolset.bitmask));
                                                nhits.AddRange(Physics.SphereCastAll(Cursor, Toolset.snapobjectradius, new Vector3(-1,0,0), 0.5f,Toolset.bitmask));
                                                nhits.AddRange(Physics.SphereCastAll(Cursor, Toolset.snapobjectradius, new Vector3(0,1,0), 0.5f,Toolset.bitmask));
                                                nhits.AddRange(Physics.SphereCastAll(Cursor, Toolset.snapobjectradius, new Vector3(0,-1,0), 0.5f,Toolset.bitmask));
                                                nhits.AddRange(Physics.SphereCastAll(Cursor, Toolset.snapobjectradius, new Vector3(0,0,1), 0.5f,Toolset.bitmask));
                                                nhits.AddRange(Physics.SphereCastAll(Cursor, Toolset.snapobjectradius, new Vector3(0,0,-1), 0.5f,Toolset.bitmask));

                                                int h = -1;
                                                float hdist = 0f;

                                                for(int i = 0; i < nhits.Count; i++) 
                                                {
                                                    if(nhits[i].transform.IsChildOf(FileIO.ProjectGO.transform))
                                                    {
                                                        if(i == 0) 
                                                        {
                                                            hdist = nhits[i].distance;
                                                            h = i;
                                                        }
                                                        else if(nhits[i].distance < hdist) 
                                                        {
                                                            hdist = nhits[i].distance;
                                                            h = i;
                                                        }
                                                    }
                                                }

                                                if(h >= 0) 
                                                {
                                                    Cursor = nhits[h].point;
                                                }
                                            }
                                        }
                                    }
                                }

                                if(!customedit)
                                {
                                    // Point editing and undo work only between segments, while no
                                    // segment is open.
                                    if(!Endpoint) 
                                    {
                                        //UNDO MOST RECENT POINT
                                        if(Input.GetKeyUp(KeyCode.Backspace)) 
                                        {
                                            if(PolyLines.Count > 0) 
                                            {
                                                // Backspace removes the newest segment.
                                                PolyLines.RemoveAt(PolyLines.Count-1);
                                            }
                                        }

                                        if(Input.GetKeyDown(KeyCode.LeftAlt) || Input.GetKeyDown(KeyCode.RightAlt) || Input.GetKeyDown(KeyCode.LeftControl) || Input.GetKeyDown(KeyCode.RightControl)) 
                                        {
                                            movingpointSubtract = false;
                                            movingpoint = true;
                                            
                                            if(Input.GetKeyDown(KeyCode.LeftAlt) || Input.GetKeyDown(KeyCode.RightAlt)) 
                                            {
                                                movingpointSubtract = true;
                                            }
                                            
                                            // The insert collider is made for both Ctrl and Alt
                                            // here. Edge tests need it to find segments in either
                                            // mode.
                                            tempinsertgo = new GameObject("DrawingInsertCollider");
                                            insertcol = tempinsertgo.AddComponent<BoxCollider>();
                                            insertcol.size = InsertSize;
                                            tempinsertgo.layer = 8;
                                        }
                                        else if(Input.GetKeyUp(KeyCode.LeftAlt) || Input.GetKeyUp(KeyCode.RightAlt) || Input.GetKeyUp(KeyCode.LeftControl) || Input.GetKeyUp(KeyCode.RightControl))
                                        {
                                            movingpoint = false;
                                            movingpointSubtract = false;

                                            if(tempinsertgo != null)
                                            {
                                                Destroy(tempinsertgo);
                                            }
                                        }

                                        if(movingpoint) 
                                        {
                                            if(tempinsertgo != null)
                                            {
                                                // The insert box follows the mouse on the drawing
                                                // plane.
                                                tempinsertgo.transform.position = dRay.GetPoint(Dist);
                                            }

                                            if(Input.GetMouseButtonDown(0)) 
                                            {
                                                // A press clears both selections before picking.
                                                SelectedPolyPoint = -1;
                                                SelectedPolyLine = -1;

                                                if(!movingpointSubtract)
                                                {
                                                    // The start and end of each segment are tested. The
                                                    // last match wins, and an end beats the start of the
                                                    // same segment.
                                                    for(int i = 0; i < PolyLines.Count; i++) 
                                                    {
                                                        
                                                        // SelectedPolyPoint 1 means a segment's start is
                                                        // picked and 2 means its end. The value is not an
                                                        // index.
                                                        if(dRay.GetPoint(Dist).x < PolyLines[i].StartP.x + PointCol) 
                                                        {
                                                            if (dRay.GetPoint(Dist).x > PolyLines[i].StartP.x - PointCol) 
                                                            {
                                                                if (dRay.GetPoint(Dist).z < PolyLines[i].StartP.z + PointCol) 
                                                                {
                                                                    if (dRay.GetPoint(Dist).z > PolyLines[i].StartP.z - PointCol) 
                                                                    {
                                                                        SelectedPolyPoint = 1;
                                                                        SelectedPolyLine = i;
                                                                    }
                                                                }
                                                            }
                                                        }

                                                        if(dRay.GetPoint(Dist).x < PolyLines[i].EndP.x + PointCol) 
                                                        {
                                                            if (dRay.GetPoint(Dist).x > PolyLines[i].EndP.x - PointCol) 
                                                            {
                                                                if (dRay.GetPoint(Dist).z < PolyLines[i].EndP.z + PointCol) 
                                                                {
                                                                    if (dRay.GetPoint(Dist).z > PolyLines[i].EndP.z - PointCol) 
                                                                    {
                                                                        SelectedPolyPoint = 2;
                                                                        SelectedPolyLine = i;
                                                                    }
                                                                }
                                                            }
                                                        } 
                                                    }
                                                }

                                                // With Alt, or with no end picked, segments crossing
                                                // the insert box are found. Alt then deletes the
                                                // last one found.
                                                if(movingpointSubtract || SelectedPolyPoint == -1) 
                                                {
                                                    RaycastHit hit;

                                                    for(int i = 0; i < PolyLines.Count; i++) 
                                                    {
                                                        if(Physics.Linecast(
                                                            PolyLines[i].StartP, 
                                                            PolyLines[i].EndP, 
                                                            out hit, 
                                                            256
                                                            )
                                                        ) 
                                                        {
                                                            // The last segment that crosses the box wins.
                                                            SelectedPolyLine = i;
                                                        }
                                                    }

                                                    // A Ctrl click on a segment body (not an end) ends
                                                    // moving mode, and the following release handles the
                                                    // click as drawing.
                                                    if(!movingpointSubtract && SelectedPolyLine != -1)
                                                    {
                                                        // The selection is dropped and moving mode ends, and
                                                        // the insert box goes with it.
                                                        SelectedPolyLine = -1;
                                                        movingpoint = false;
                                                        movingpointSubtract = false;

                                                        if(tempinsertgo != null)
                                                        {
                                                            Destroy(tempinsertgo);
                                                        }
                                                    }
                                                }
                                            }

                                            // Runs on every frame while an end is held, or once
                                            // for an Alt delete.
                                            if(SelectedPolyPoint != -1 || (SelectedPolyLine != -1 && movingpointSubtract)) 
                                            {
                                                if(movingpointSubtract) 
                                                {
                                                    // Alt removes the whole segment.
                                                    PolyLines.RemoveAt(SelectedPolyLine);
                                                    SelectedPolyLine = -1;
                                                }
                                                else
                                                {
                                                    // ---- SNAPPING ----
                                                    bool snaptoends = true;

                                                    if(Toolset.SnapOn)
                                                    {
                                                        // The SelectedPolyPoint > 0 test is met by both 1
                                                        // and 2.
                                                        if(Toolset.SnapType == 1 && SelectedPolyPoint > 0)
                                                        {
                                                            Vector3 norot = Cursor;

                                                            Cursor = new Vector3(
                                                                Mathf.Round(norot.x / Toolset.SnapGSize) * Toolset.SnapGSize, 
                                                                norot.y, 
                                                                Mathf.Round(norot.z / Toolset.SnapGSize) * Toolset.SnapGSize
                                                            );

                                                            snaptoends = true;
                                                        }
                                                        else if(Toolset.SnapType == 2 && SelectedPolyPoint > 0)
                                                        {
                                                            List<RaycastHit> nhits = new List<RaycastHit>();
                                                            nhits.AddRange(Physics.SphereCastAll(Cursor, Toolset.snapobjectradius, new Vector3(1,0,0), 0.5f,Toolset.bitmask));
                                                            nhits.AddRange(Physics.SphereCastAll(Cursor, Toolset.snapobjectradius, new Vector3(-1,0,0), 0.5f,Toolset.bitmask));
                                                            nhits.AddRange(Physics.SphereCastAll(Cursor, Toolset.snapobjectradius, new Vector3(0,1,0), 0.5f,Toolset.bitmask));
                                                            nhits.AddRange(Physics.SphereCastAll(Cursor, Toolset.snapobjectradius, new Vector3(0,-1,0), 0.5f,Toolset.bitmask));
                                                            nhits.AddRange(Physics.SphereCastAll(Cursor, Toolset.snapobjectradius, new Vector3(0,0,1), 0.5f,Toolset.bitmask));
                                                            nhits.AddRange(Physics.SphereCastAll(Cursor, Toolset.snapobjectradius, new Vector3(0,0,-1), 0.5f,Toolset.bitmask));

                                                            int h = -1;
                                                            float hdist = 0f;

                                                            for(int i = 0; i < nhits.Count; i++) 
                                                            {
                                                                if(nhits[i].transform.IsChildOf(FileIO.ProjectGO.transform))
                                                                {
                                                                    if(i == 0) 
                                                                    {
                                                                        hdist = nhits[i].distance;
                                                                        h = i;
                                                                    }
                                                                    else if(nhits[i].distance < hdist) 
                                                                    {
                                                                        hdist = nhits[i].distance;
                                                                        h = i;
                                                                    }
                                                                }
                                                            }

                                                            if(h >= 0) 
                                                            {
                                                                Cursor = nhits[h].point;
                                                                // An object hit is used as it is, and the pull onto
                                                                // other ends is skipped.
                                                                snaptoends = false;
                                                            }
                                                            else
                                                            {
                                                                // With no object hit, the pull onto other ends below
                                                                // applies.
                                                                snaptoends = true;
                                                            }
                                                        }
                                                    }

                                                    // Unless object snap found a hit, a moved end is
                                                    // pulled onto any other end within PointCol. This
                                                    // keeps joined segments joined.
                                                    if(snaptoends) 
                                                    {
                                                        Vector3 FinalPoint;

                                                        if(Toolset.SnapOn)
                                                        {
                                                            // With snap on, the snapped cursor is the starting
                                                            // point; otherwise the raw plane point is used.
                                                            FinalPoint = Cursor;
                                                        }
                                                        else
                                                        {
                                                            FinalPoint = dRay.GetPoint(Dist);
                                                        }

                                                        for(int i = 0; i < PolyLines.Count; i++) 
                                                        {
                                                            if(		FinalPoint.x < PolyLines[i].StartP.x + PointCol && FinalPoint.x > PolyLines[i].StartP.x - PointCol && FinalPoint.z < PolyLines[i].StartP.z + PointCol && FinalPoint.z > PolyLines[i].StartP.z - PointCol) 
                                                            { 
                                                                // A later segment in the list can override an
                                                                // earlier pull, because FinalPoint is updated as the
                                                                // loop goes.
                                                                FinalPoint = PolyLines[i].StartP; 
                                                            }

                                                            if(		FinalPoint.x < PolyLines[i].EndP.x + PointCol && FinalPoint.x > PolyLines[i].EndP.x - PointCol && FinalPoint.z < PolyLines[i].EndP.z + PointCol && FinalPoint.z > PolyLines[i].EndP.z - PointCol) 
                                                            { 
                                                                FinalPoint = PolyLines[i].EndP; 
                                                            }
                                                        }

                                                        if(SelectedPolyPoint == 1) 
                                                        {
                                                            // 1 moves the start of the segment.
                                                            PolyLines[SelectedPolyLine].StartP = FinalPoint;
                                                        }

                                                        if(SelectedPolyPoint == 2) 
                                                        {
                                                            // 2 moves the end of the segment.
                                                            PolyLines[SelectedPolyLine].EndP = FinalPoint;
                                                        }
                                                    }
                                                    else
                                                    {
                                                        if(SelectedPolyPoint == 1) 
                                                        {
                                                            PolyLines[SelectedPolyLine].StartP = Cursor;
                                                        }

                                                        if(SelectedPolyPoint == 2) 
                                                        {
                                                            PolyLines[SelectedPolyLine].EndP = Cursor;
                                                        }
                                                    }
                                                }
                                            }
                                        
                                            if(Input.GetMouseButtonUp(0))
                                            {
                                                // The release drops the end, while moving mode stays
                                                // on.
                                                SelectedPolyPoint = -1;
                                            }
                                        }
                                    }
                                }

                                // DRAWING LINE SHAPE
                                bool upgood = Input.GetMouseButtonUp(0);
                                // Both press and release are read, because a press opens a segment
                                // and a release closes it.
                                bool downgood = Input.GetMouseButtonDown(0);

                                if((!customedit && upgood && AwaitReleaseClick && !movingpoint) || 
                                    (!customedit && downgood && AwaitReleaseClick && !movingpoint) || 
                                    (customedit && customadd && AwaitReleaseClick && !movingpoint)) 
                                {
                                    // Cleared after use. The else branch sets it again on the next
                                    // frame that has no qualifying click.
                                    AwaitReleaseClick = false;

                                    if(Time.time-doubleClickStart > Toolset.DoubleClickSpd) // SINGLE
                                    {
                                        bool didsnap = false;

                                        // The cursor is pulled onto any existing end within
                                        // PointCol in x and z. New segments then share exact end
                                        // points.
                                        for(int i = 0; i < PolyLines.Count; i++) 
                                        {
                                            
                                            if (Cursor.x < PolyLines[i].StartP.x + PointCol) 
                                            {
                                                if (Cursor.x > PolyLines[i].StartP.x - PointCol) 
                                                {
                                                    if (Cursor.z < PolyLines[i].StartP.z + PointCol) 
                                                    {
                                                        if (Cursor.z > PolyLines[i].StartP.z - PointCol) 
                                                        {
                                                            Cursor = PolyLines[i].StartP;
                                                            // didsnap being true skips the segment split below.
                                                            didsnap = true;
                                                        }
                                                    }
                                                }
                                            }

                                            if (Cursor.x < PolyLines[i].EndP.x + PointCol) 
                                            {
                                                if (Cursor.x > PolyLines[i].EndP.x - PointCol) 
                                                {
                                                    if (Cursor.z < PolyLines[i].EndP.z + PointCol) 
                                                    {
                                                        if (Cursor.z > PolyLines[i].EndP.z - PointCol) 
                                                        {
                                                            Cursor = PolyLines[i].EndP;
                                                            didsnap = true;
                                                        }
                                                    }
                                                }
                                            }
                                        }

                                        if(upgood || downgood || customadd)
                                        {
                                            // A point that lands on a segment body, not an end,
                                            // splits that segment in two at the hit point. The new
                                            // segment can start from there.
                                            if(!didsnap) 
                                            {
                                                tempinsertgo = new GameObject("DrawingInsertCollider");
                                                insertcol = tempinsertgo.AddComponent<BoxCollider>();
                                                // A very small box is used here, so only segments
                                                // passing almost through the cursor are split.
                                                insertcol.size = new Vector3(0.005f,0.005f,0.005f);
                                                tempinsertgo.layer = 8;
                                                // The tiny box sits at the cursor.
                                                tempinsertgo.transform.position = Cursor;

                                                bool didhit = false;
                                                int hitline = -1;
                                                Vector3 newp = Vector3.zero;
                                                RaycastHit hit;

                                                for(int i = 0; i < PolyLines.Count; i++) 
                                                {
                                                    if(Physics.Linecast(
                                                        PolyLines[i].StartP, 
                                                        PolyLines[i].EndP, 
                                                        out hit, 
                                                        256
                                                        )
                                                    ) 
                                                    {
                                                        didhit = true;
                                                        hitline = i;
                                                        // The last crossing segment and its hit point are
                                                        // kept.
                                                        newp = hit.point;
                                                    }
                                                }

                                                if(didhit) 
                                                {
                                                    Vector3 tempp0 = PolyLines[hitline].StartP;
                                                    Vector3 tempp1 = PolyLines[hitline].EndP;
                                                    int tempt0 = PolyLines[hitline].Type;
                                                    // The split keeps the old Type. Both halves end at
                                                    // the split point, so each original end keeps one
                                                    // segment.
                                                    PolyLines.RemoveAt(hitline);

                                                    // First half: from the old start to the split point.
                                                    Lines templine = new Lines();
                                                    templine.StartP = tempp0;
                                                    templine.EndP = newp;
                                                    templine.Type = tempt0;
                                                    PolyLines.Add(templine);

                                                    // Second half: from the old end to the split point,
                                                    // so its direction is reversed. Example:
                                                    // (0,0,0)-(4,0,0) split at (1,0,0) gives
                                                    // (0,0,0)-(1,0,0) and (4,0,0)-(1,0,0).
                                                    templine = new Lines();
                                                    templine.StartP = tempp1;
                                                    templine.EndP = newp;
                                                    templine.Type = tempt0;
                                                    PolyLines.Add(templine);

                                                    // The new point takes the exact split position.
                                                    Cursor = newp;
                                                }

                                                // The box is destroyed in the same frame once the
                                                // linecasts are done.
                                                Destroy(tempinsertgo);

                                            }
                                        }

                                        // A release with an open segment closes it. A zero-length
                                        // segment (TempPoint equal to the cursor) is dropped.
                                        if((upgood || customadd) && Endpoint) 
                                        {
                                            // A closing release starts the double-click window.
                                            doubleClickStart = Time.time;

                                            // Make Line
                                            if(TempPoint != Cursor) 
                                            {
                                                Lines line = new Lines();
                                                line.StartP = TempPoint;
                                                line.EndP = Cursor;
                                                // New segments get Type 0.
                                                line.Type = 0;
                                                PolyLines.Add(line);
                                            }

                                            Endpoint = false;
                                        }
                                        else if(downgood || customadd) 
                                        {
                                            // A press with no open segment opens one at the
                                            // cursor. -1 keeps that press from counting toward a
                                            // double click.
                                            if(!Endpoint) 
                                            {
                                                doubleClickStart = -1.0f;
                                                // The segment starts at the cursor, which may have
                                                // been pulled onto an existing end.
                                                TempPoint = Cursor;
                                                Endpoint = true;
                                            }
                                        }		
                                        
                                        customadd = false;
                                    }
                                    else // DOUBLE
                                    {
                                        customadd = false;
                                        doubleClickStart = -1.0f;

                                        // Make Line
                                        Toolset.PolyLines = new List<Toolset.Lines>();

                                        // Each segment is copied into a Toolset.Lines, so later
                                        // changes to PolyLines do not reach Toolset.
                                        foreach(Lines line in PolyLines) 
                                        {
                                            Toolset.Lines tline = new Toolset.Lines();
                                            tline.StartP = line.StartP;
                                            tline.EndP = line.EndP;
                                            tline.Type = line.Type;
                                            Toolset.PolyLines.Add(tline);
                                        }

                                        // With no segments the tool ends without an object.
                                        if(PolyLines.Count > 0) 
                                        {
                                            DrawingPlaneRight = new Plane(Vector3.right, Cursor);
                                            DrawingPlaneForward = new Plane(Vector3.forward, Cursor);

                                            // The centre averages every segment's two ends, so
                                            // shared ends count once for each segment. For the
                                            // single segment (0,0,0)-(2,0,0) it is (1,0,0).
                                            Vector3 cptemp = PolyLines[0].StartP;
                                            
                                            // The end of segment 0 is added to its start before
                                            // the loop adds the rest.
                                            cptemp.x += PolyLines[0].EndP.x;
                                            cptemp.y += PolyLines[0].EndP.y;	
                                            cptemp.z += PolyLines[0].EndP.z;
                                            
                                            for(int i = 1; i < PolyLines.Count; i++)
                                            {
                                                cptemp.x += PolyLines[i].StartP.x;
                                                cptemp.y += PolyLines[i].StartP.y;
                                                cptemp.z += PolyLines[i].StartP.z;

                                                cptemp.x += PolyLines[i].EndP.x;
                                                cptemp.y += PolyLines[i].EndP.y;
                                                cptemp.z += PolyLines[i].EndP.z;
                                            }

                                            // The count is doubled because each segment adds two
                                            // points.
                                            cptemp = (1f/(PolyLines.Count*2))*cptemp;

                                            // The centre is where the line shape object is
                                            // created.
                                            Toolset.PolyCentre = cptemp;

                                            AwaitReleaseClick = false;
                                            // Set here and reset to 0 below in the same branch.
                                            DrawingStage = 2;

                                            if(tempinsertgo != null) 
                                            {
                                                Destroy(tempinsertgo);
                                            }

                                            customadd = false;

                                            // Line shapes are created on the double click with no
                                            // height stage.
                                            Toolset.DrawObjectCurrent = Instantiate(
                                                DrawingPrefabs[Toolset.DrawPrefabNo],  
                                                Toolset.PolyCentre, 
                                                Quaternion.identity
                                            ) as GameObject;

                                            Toolset.DrawObjectCurrent.SendMessage("InitData");
                                            Toolset.DrawObjectCurrent.transform.parent = FileIO.ProjectGO.transform;

                                            AwaitReleaseClick = false;
                                            Toolset.TransformDragging = false;
                                            DrawingStage = 0;
                                            Toolset.Drawing = false;
                                            Toolset.CursorType = 0;
                                        }
                                        else
                                        {
                                            AwaitReleaseClick = false;
                                            Toolset.TransformDragging = false;
                                            DrawingStage = 0;
                                            Toolset.Drawing = false;
                                        }
                                    }
                                }
                                else
                                {
                                    if(!AwaitReleaseClick) 
                                    {
                                        AwaitReleaseClick = true;
                                    }
                                }
                            }
                        }

                        // POINT AND DRAG
                        if(Toolset.DrawMethod == 100) 
                        {
                            if(DrawingStage == 0)
                            {
                                griddir = 0;

                                // Stage 0 sets up the edit in a single frame.
                                AllowCameraToMove = false;
                                AwaitReleaseClick = false;
                                // TransformDragging stays on for the whole edit.
                                Toolset.TransformDragging = true;
                                
                                // These lines take the shared lists from Toolset rather than
                                // copies, so editing points changes the object's data in place.
                                // The edit result or cancel is sent through DrawEditReturn.
                                PolyPoints = Toolset.PolyPoints;
                                // TPolyPoints is replaced by Toolset's list too, and it must have
                                // as many entries as PolyPoints.
                                TPolyPoints = Toolset.TPolyPoints;
                                // The panel starts on point 0.
                                LastSelectedPolyPoint = 0;

                                // Point editing needs at least one point in Toolset.PolyPoints,
                                // because index 0 is read here.
                                customcursor = PolyPoints[0];

                                // Base points move on a plane through the polygon centre and top
                                // points on a plane through the top centre. Both planes are normal
                                // to the object's up direction.
                                DrawingPlane = new Plane(Toolset.PolyUpDir, Toolset.PolyCentre);
                                DrawingPlaneRight = new Plane(Toolset.PolyUpDir, Toolset.PolyCentreTop);

                                // GridBaseTransform gives snapping and the grid the object's
                                // rotation. It is destroyed on finish, on cancel, or when the tool
                                // is reset.
                                GridBaseTransform = new GameObject("GridBaseTransform");
                                GridBaseTransform.transform.position = Vector3.zero;
                                GridBaseTransform.transform.rotation = Toolset.DrawObjectCurrent.transform.rotation;

                                DrawingStage = 1; 
                                movingpoint = false;
                                SelectedPolyPoint = -1;
                            }

                            if(DrawingStage == 1) 
                            {
                                griddir = 0;

                                if(customedit)
                                {
                                    // Typing in the panel moves the last selected point live. If
                                    // the mouse leaves the panel without OK, the point goes back
                                    // to its state before typing.
                                    if(!fedit) 
                                    {
                                        // The point's values are saved only on the first frame of
                                        // a panel edit.
                                        fedit = true;
                                        committed = false;

                                        otop = TPolyPoints[LastSelectedPolyPoint];
                                        obottom = PolyPoints[LastSelectedPolyPoint];
                                    }

                                    // A typed position keeps the point's own base height, and its
                                    // top keeps the top height.
                                    customcursor.y = PolyPoints[LastSelectedPolyPoint].y;

                                    // Both cursors stand at the typed x and z.
                                    Cursor = customcursor;
                                    TopCursor = customcursor;
                                    TopCursor.y = TPolyPoints[LastSelectedPolyPoint].y;    

                                    // The point moves live while the user types.
                                    PolyPoints[LastSelectedPolyPoint] = customcursor;
                                    TPolyPoints[LastSelectedPolyPoint] = TopCursor;                                

                                    if(customadd) 
                                    {
                                        // committed keeps the typed position when the mouse leaves
                                        // the panel.
                                        committed = true;    
                                        PolyPoints[LastSelectedPolyPoint] = customcursor;
                                        TPolyPoints[LastSelectedPolyPoint] = TopCursor;                                
                                    }
                                }
                                else
                                {
                                    // An uncommitted panel edit is undone the first frame the
                                    // mouse is back in the scene.
                                    if(fedit && !committed) 
                                    {
                                        // Restores both points of the pair.
                                        PolyPoints[LastSelectedPolyPoint] = obottom;
                                        TPolyPoints[LastSelectedPolyPoint] = otop;
                                        fedit = false;
                                    }
                                    else
                                    {
                                        fedit = false;
                                    }

                                    dRay = camera.ScreenPointToRay(Input.mousePosition);
                                    // The same mouse ray is cast onto both the base plane and the
                                    // top plane.
                                    topRay = camera.ScreenPointToRay(Input.mousePosition);
                                
                                    if(DrawingPlane.Raycast(dRay, out Dist)) 
                                    {
                                        // The cursor keeps its old value when the base plane is
                                        // missed.
                                        Cursor = dRay.GetPoint(Dist);
                                    }

                                    if(DrawingPlaneRight.Raycast(topRay, out DistTr)) 
                                    {
                                        TopCursor = topRay.GetPoint(DistTr);
                                    }

                                    //POINT MOVING
                                    if(Input.GetKeyDown(KeyCode.LeftAlt) || Input.GetKeyDown(KeyCode.RightAlt) || Input.GetKeyDown(KeyCode.LeftControl) || Input.GetKeyDown(KeyCode.RightControl)) 
                                    {
                                        movingpointSubtract = false;
                                        movingpoint = true;
                                        // A new key press clears the top flag.
                                        isTopHit = false;

                                        if(Input.GetKeyDown(KeyCode.LeftAlt) || Input.GetKeyDown(KeyCode.RightAlt)) 
                                        {
                                            movingpointSubtract = true;
                                        }
                                        else
                                        {
                                            tempinsertgo = new GameObject("DrawingInsertCollider");
                                            insertcol = tempinsertgo.AddComponent<BoxCollider>();
                                            insertcol.size = InsertSize;
                                            tempinsertgo.layer = 8;
                                            // The top insert box sits on the top plane. Both boxes
                                            // are on layer 8, so the linecasts find them.
                                            tempinsertgotop = new GameObject("DrawingInsertCollider");
                                            insertcol = tempinsertgotop.AddComponent<BoxCollider>();
                                            insertcol.size = InsertSize;
                                            tempinsertgotop.layer = 8;
                                        }
                                    }
                                    else if(Input.GetKeyUp(KeyCode.LeftAlt) || Input.GetKeyUp(KeyCode.RightAlt) || Input.GetKeyUp(KeyCode.LeftControl) || Input.GetKeyUp(KeyCode.RightControl))
                                    {
                                        movingpoint = false;
                                        movingpointSubtract = false;

                                        if(tempinsertgo != null)
                                        {
                                            Destroy(tempinsertgo);
                                        }

                                        if(tempinsertgotop != null)
                                        {
                                            Destroy(tempinsertgotop);
                                        }
                                    }

                                    if(Input.GetMouseButtonDown(0)) 
                                    {
                                        SelectedPolyPoint = -1;

                                        for(int i = 0; i < PolyPoints.Count; i++) 
                                        {
                                            // Base points are checked in x, y and z within
                                            // PointCol. A base match skips the top check for that
                                            // index.
                                            if(     dRay.GetPoint(Dist).x < PolyPoints[i].x + PointCol) 
                                            {
                                                if (dRay.GetPoint(Dist).x > PolyPoints[i].x - PointCol) 
                                                {
                                                    if (dRay.GetPoint(Dist).y > PolyPoints[i].y - PointCol) 
                                                    {    
                                                        if (dRay.GetPoint(Dist).y < PolyPoints[i].y + PointCol)
                                                        {
                                                            if (dRay.GetPoint(Dist).z < PolyPoints[i].z + PointCol)
                                                            {
                                                                if (dRay.GetPoint(Dist).z > PolyPoints[i].z - PointCol)
                                                                {
                                                                    SelectedPolyPoint = i;
                                                                    isTopHit = false;
                                                                    // continue skips the top test for this index after a
                                                                    // base match.
                                                                    continue;
                                                                }
                                                            }
                                                        }
                                                    }      
                                                }
                                            }

                                            // When a top point matches, isTopHit is set so the
                                            // drag moves the pair from the top.
                                            if(     topRay.GetPoint(DistTr).x < TPolyPoints[i].x + PointCol)
                                            {
                                                if (topRay.GetPoint(DistTr).x > TPolyPoints[i].x - PointCol) 
                                                {
                                                    if (topRay.GetPoint(DistTr).y > TPolyPoints[i].y - PointCol) 
                                                    {
                                                        if (topRay.GetPoint(DistTr).y < TPolyPoints[i].y + PointCol) 
                                                        {
                                                            if (topRay.GetPoint(DistTr).z < TPolyPoints[i].z + PointCol) 
                                                            {
                                                                if (topRay.GetPoint(DistTr).z > TPolyPoints[i].z - PointCol) 
                                                                {
                                                                    // A later index that matches replaces an earlier
                                                                    // one.
                                                                    SelectedPolyPoint = i;
                                                                    isTopHit = true;
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }

                                    // eqtop is the mouse point on the base plane raised by
                                    // PolyHeight in object space, and eqbase is the top-plane
                                    // point lowered by the same amount. Moving one of a base/top
                                    // pair thus moves the other to match. With PolyHeight 2 and
                                    // base local y 0, eqtop local y is 2.
                                    eqtop = Toolset.DrawObjectCurrent.transform.InverseTransformPoint(dRay.GetPoint(Dist));
                                    // Both partners are computed on every frame and used by
                                    // insertion and dragging.
                                    eqbase = Toolset.DrawObjectCurrent.transform.InverseTransformPoint(topRay.GetPoint(DistTr));

                                    eqtop.y = eqtop.y + Toolset.PolyHeight;
                                    eqbase.y = eqbase.y - Toolset.PolyHeight;

                                    eqtop = Toolset.DrawObjectCurrent.transform.TransformPoint(eqtop);
                                    eqbase = Toolset.DrawObjectCurrent.transform.TransformPoint(eqbase);

                                    if(movingpoint) 
                                    {
                                        if(tempinsertgo != null)
                                        {
                                            tempinsertgo.transform.position = dRay.GetPoint(Dist);
                                        }

                                        if(tempinsertgotop != null)
                                        {
                                            tempinsertgotop.transform.position = topRay.GetPoint(DistTr);
                                        }

                                        // A new pair is inserted into the base edge under the
                                        // mouse, or into the top edge when no base edge is found.
                                        // Both lists get an entry at the same index, so they stay
                                        // the same length.
                                        if(Input.GetMouseButtonDown(0) && !movingpointSubtract && SelectedPolyPoint == -1) 
                                        {
                                            for(int i = 0; i < PolyPoints.Count; i++) 
                                            {
                                                if(i == 0) 
                                                {
                                                    if(Physics.Linecast(PolyPoints[PolyPoints.Count-1],PolyPoints[i],256)) 
                                                    {
                                                        PolyPoints.Insert(i,dRay.GetPoint(Dist)); 
                                                        // The new top point is the base point raised by
                                                        // PolyHeight.
                                                        TPolyPoints.Insert(i,eqtop);
                                                        SelectedPolyPoint = i;
                                                        isTopHit = false;
                                                    }
                                                }
                                                else
                                                {
                                                    if(Physics.Linecast(PolyPoints[i-1],PolyPoints[i],256)) 
                                                    {
                                                        PolyPoints.Insert(i,dRay.GetPoint(Dist));
                                                        TPolyPoints.Insert(i,eqtop);
                                                        SelectedPolyPoint = i;
                                                        isTopHit = false;
                                                    }
                                                }
                                            }

                                            // Top edges are tried only when no base edge matched.
                                            if(SelectedPolyPoint == -1) 
                                            {
                                                for(int i = 0; i < PolyPoints.Count; i++) 
                                                {
                                                    if(i == 0) 
                                                    {
                                                        if(Physics.Linecast(TPolyPoints[TPolyPoints.Count-1],TPolyPoints[i],256)) 
                                                        {
                                                            TPolyPoints.Insert(i,topRay.GetPoint(DistTr)); 
                                                            // The base partner is the top point lowered by
                                                            // PolyHeight.
                                                            PolyPoints.Insert(i,eqbase);
                                                            SelectedPolyPoint = i;
                                                            isTopHit = true;
                                                        }
                                                    }
                                                    else
                                                    {
                                                        if(Physics.Linecast(TPolyPoints[i-1],TPolyPoints[i],256)) 
                                                        {
                                                            TPolyPoints.Insert(i,topRay.GetPoint(DistTr));
                                                            PolyPoints.Insert(i,eqbase);
                                                            SelectedPolyPoint = i;
                                                            isTopHit = true;
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                
                                    if(SelectedPolyPoint >= 0) 
                                    {
                                        if(movingpointSubtract) 
                                        {
                                            // Alt removes a point from both lists, keeping top and
                                            // base paired by index.
                                            TPolyPoints.Remove(TPolyPoints[SelectedPolyPoint]);
                                            PolyPoints.Remove(PolyPoints[SelectedPolyPoint]);
                                            SelectedPolyPoint = -1;
                                        }
                                        else
                                        {
                                            if(isTopHit) 
                                            {
                                                if(Toolset.SnapOn)
                                                {
                                                    // ---- SNAPPING ----
                                                    if(Toolset.SnapType == 1)
                                                    {
                                                        // Grid snap works in object space. It is centred on
                                                        // the point being moved and turned with the object,
                                                        // so snapping follows the object's rotation.
                                                        GridBaseTransform.transform.position = TPolyPoints[SelectedPolyPoint];
                                                        GridBaseTransform.transform.rotation = Toolset.DrawObjectCurrent.transform.rotation;

                                                        Vector3 norot = TopCursor;
                                                        // Only local x and z are rounded. Local y keeps the
                                                        // plane height.
                                                        norot = GridBaseTransform.transform.InverseTransformPoint(norot);

                                                        norot = new Vector3(
                                                            Mathf.Round(norot.x / Toolset.SnapGSize) * Toolset.SnapGSize, 
                                                            norot.y, 
                                                            Mathf.Round(norot.z / Toolset.SnapGSize) * Toolset.SnapGSize
                                                        );

                                                        // The snapped local point is returned to world
                                                        // space.
                                                        TopCursor = GridBaseTransform.transform.TransformPoint(norot);

                                                        GridBaseTransform.transform.position = PolyPoints[SelectedPolyPoint];
                                                        GridBaseTransform.transform.rotation = Toolset.DrawObjectCurrent.transform.rotation;

                                                        // The base partner is snapped in a grid centred on
                                                        // the base point, so each ring rounds on its own.
                                                        norot = eqbase;
                                                        norot = GridBaseTransform.transform.InverseTransformPoint(norot);

                                                        norot = new Vector3(
                                                            Mathf.Round(norot.x / Toolset.SnapGSize) * Toolset.SnapGSize, 
                                                            norot.y, 
                                                            Mathf.Round(norot.z / Toolset.SnapGSize) * Toolset.SnapGSize
                                                        );

                                                        eqbase = GridBaseTransform.transform.TransformPoint(norot);
                                                    }
                                                    else if(Toolset.SnapType == 2)
                                                    {
                                                        List<RaycastHit> nhits = new List<RaycastHit>();
                                                        nhits.AddRange(Physics.SphereCastAll(TopCursor, Toolset.snapobjectradius, new Vector3(1,0,0), 0.5f,Toolset.bitmask));
                                                        nhits.AddRange(Physics.SphereCastAll(TopCursor, Toolset.snapobjectradius, new Vector3(-1,0,0), 0.5f,Toolset.bitmask));
                                                        nhits.AddRange(Physics.SphereCastAll(TopCursor, Toolset.snapobjectradius, new Vector3(0,1,0), 0.5f,Toolset.bitmask));
                                                        nhits.AddRange(Physics.SphereCastAll(TopCursor, Toolset.snapobjectradius, new Vector3(0,-1,0), 0.5f,Toolset.bitmask));
                                                        nhits.AddRange(Physics.SphereCastAll(TopCursor, Toolset.snapobjectradius, new Vector3(0,0,1), 0.5f,Toolset.bitmask));
                                                        nhits.AddRange(Physics.SphereCastAll(TopCursor, Toolset.snapobjectradius, new Vector3(0,0,-1), 0.5f,Toolset.bitmask));

                                                        int h = -1;
                                                        float hdist = 0f;

                                                        for(int i = 0; i < nhits.Count; i++) 
                                                        {
                                                            if(nhits[i].transform.IsChildOf(FileIO.ProjectGO.transform)) 
                                                            {
                                                                if(i == 0) 
                                                                {
                                                                    hdist = nhits[i].distance;
                                                                    h = i;
                                                                }
                                                                else if(nhits[i].distance < hdist) 
                                                                {
                                                                    hdist = nhits[i].distance;
                                                                    h = i;
                                                                }
                                                            }
                                                        }

                                                        if(h >= 0) 
                                                        {
                                                            TopCursor = nhits[h].point;

                                                            // An object-snapped top point gives its base partner
                                                            // by dropping PolyHeight in object space.
                                                            eqbase = Toolset.DrawObjectCurrent.transform.InverseTransformPoint(TopCursor);
                                                            eqbase.y = eqbase.y - Toolset.PolyHeight;
                                                            eqbase = Toolset.DrawObjectCurrent.transform.TransformPoint(eqbase);
                                                        }
                                                    }
                                                }

                                                // The base point follows the partner computed from
                                                // the top.
                                                Cursor = eqbase;

                                                TPolyPoints[SelectedPolyPoint] = TopCursor;
                                                PolyPoints[SelectedPolyPoint] = Cursor;
                                            }
                                            else
                                            {
                                                if(Toolset.SnapOn)
                                                {
                                                    // ---- SNAPPING ----
                                                    if(Toolset.SnapType == 1)
                                                    {
                                                        GridBaseTransform.transform.position = PolyPoints[SelectedPolyPoint];
                                                        GridBaseTransform.transform.rotation = Toolset.DrawObjectCurrent.transform.rotation;

                                                        Vector3 norot = Cursor;
                                                        norot = GridBaseTransform.transform.InverseTransformPoint(norot);
                                                        norot = new Vector3(
                                                            Mathf.Round(norot.x / Toolset.SnapGSize) * Toolset.SnapGSize, 
                                                            norot.y, 
                                                            Mathf.Round(norot.z / Toolset.SnapGSize) * Toolset.SnapGSize
                                                        );

                                                        Cursor = GridBaseTransform.transform.TransformPoint(norot);

                                                        GridBaseTransform.transform.position = TPolyPoints[SelectedPolyPoint];
                                                        GridBaseTransform.transform.rotation = Toolset.DrawObjectCurrent.transform.rotation;

                                                        // The top partner is snapped in a grid centred on
                                                        // the top point.
                                                        norot = eqtop;
                                                        norot = GridBaseTransform.transform.InverseTransformPoint(norot);

                                                        norot = new Vector3(
                                                            Mathf.Round(norot.x / Toolset.SnapGSize) * Toolset.SnapGSize, 
                                                            norot.y, 
                                                            Mathf.Round(norot.z / Toolset.SnapGSize) * Toolset.SnapGSize
                                                        );

                                                        eqtop = GridBaseTransform.transform.TransformPoint(norot);
                                                    }
                                                    else if(Toolset.SnapType == 2)
                                                    {
                                                        List<RaycastHit> nhits = new List<RaycastHit>();
                                                        nhits.AddRange(Physics.SphereCastAll(Cursor, Toolset.snapobjectradius, new Vector3(1,0,0), 0.5f,Toolset.bitmask));
                                                        nhits.AddRange(Physics.SphereCastAll(Cursor, Toolset.snapobjectradius, new Vector3(-1,0,0), 0.5f,Toolset.bitmask));
                                                        nhits.AddRange(Physics.SphereCastAll(Cursor, Toolset.snapobjectradius, new Vector3(0,1,0), 0.5f,Toolset.bitmask));
                                                        nhits.AddRange(Physics.SphereCastAll(Cursor, Toolset.snapobjectradius, new Vector3(0,-1,0), 0.5f,Toolset.bitmask));
                                                        nhits.AddRange(Physics.SphereCastAll(Cursor, Toolset.snapobjectradius, new Vector3(0,0,1), 0.5f,Toolset.bitmask));
                                                        nhits.AddRange(Physics.SphereCastAll(Cursor, Toolset.snapobjectradius, new Vector3(0,0,-1), 0.5f,Toolset.bitmask));

                                                        int h = -1;
                                                        float hdist = 0f;

                                                        for(int i = 0; i < nhits.Count; i++) 
                                                        {
                                                            if(nhits[i].transform.IsChildOf(FileIO.ProjectGO.transform)) 
                                                            {
                                                                if(i == 0) 
                                                                {
                                                                    hdist = nhits[i].distance;
                                                                    h = i;
                                                                }
                                                                else if(nhits[i].distance < hdist) 
                                                                {
                                                                    hdist = nhits[i].distance;
                                                                    h = i;
                                                                }
                                                            }
                                                        }

                                                        if(h >= 0) 
                                                        {
                                                            Cursor = nhits[h].point;

                                                            eqtop = Toolset.DrawObjectCurrent.transform.InverseTransformPoint(Cursor);
                                                            eqtop.y = eqtop.y + Toolset.PolyHeight;
                                                            eqtop = Toolset.DrawObjectCurrent.transform.TransformPoint(eqtop);
                                                        }
                                                    }
                                                }

                                                // The top point follows the partner computed from
                                                // the base.
                                                TopCursor = eqtop;

                                                TPolyPoints[SelectedPolyPoint] = TopCursor;
                                                PolyPoints[SelectedPolyPoint] = Cursor;
                                            }
                                        }
                                    }
                                
                                    if(Input.GetMouseButtonUp(0))
                                    {
                                        // The released point becomes the target of the panel, and
                                        // with no selection it falls back to point 0.
                                        if(SelectedPolyPoint >= 0) 
                                        {
                                            // The panel now edits the released point.
                                            LastSelectedPolyPoint = SelectedPolyPoint;
                                        }
                                        else
                                        {
                                            LastSelectedPolyPoint = 0;
                                        }
                                
                                        // The panel shows the base point of that index.
                                        customcursor = PolyPoints[LastSelectedPolyPoint];
                                        SelectedPolyPoint = -1;
                                        isTopHit = false;
                                    }

                                    bool finishedit = false;
                                    bool canceledit = false;

                                    // A quick double release finishes the edit.
                                    if(Input.GetMouseButtonUp(0) && AwaitReleaseClick && !movingpoint)
                                    {
                                        // The first release starts the double-click window.
                                        if(Time.time-doubleClickStart > Toolset.DoubleClickSpd) 
                                        {
                                            doubleClickStart = Time.time;
                                        }
                                        else
                                        {
                                            doubleClickStart = -1.0f;
                                            finishedit = true;
                                        }
                                    }
                                    else if(!AwaitReleaseClick) 
                                    {
                                        // Set on frames with no qualifying release.
                                        AwaitReleaseClick = true;
                                    }

                                    // A right-button release always cancels, and fewer than 3
                                    // points also cancels.
                                    if(Input.GetMouseButtonUp(1))
                                    {
                                        finishedit = true;
                                        canceledit = true;
                                    }

                                    if(finishedit) 
                                    {
                                        // Three or more points and no cancel: the edit is applied.
                                        if(PolyPoints.Count > 2 && !canceledit)
                                        {
                                            Vector3 cptemp = PolyPoints[0];

                                            for(int i = 1; i < PolyPoints.Count; i++)
                                            {
                                                cptemp.x += PolyPoints[i].x;
                                                cptemp.y += PolyPoints[i].y;
                                                cptemp.z += PolyPoints[i].z;
                                            }

                                            // Multiplying by 1/count averages the points.
                                            cptemp = (1f/PolyPoints.Count)*cptemp;

                                            Toolset.PolyCentre = cptemp;
                                            // Toolset gets the edited list back, which is the same
                                            // list object.
                                            Toolset.PolyPoints = PolyPoints;

                                            // The edit result goes back through DrawEditReturn by
                                            // an Invoke call with a 0 delay.
                                            Toolset.DrawEditReturn.Invoke("EditReturn", 0f);
                                            // Turning DrawEditing off re-enables the general reset
                                            // and the method-change reset.
                                            Toolset.DrawEditing = false;

                                            movingpoint = false;
                                            movingpointSubtract = false;

                                            if(tempinsertgo != null)
                                            {
                                                Destroy(tempinsertgo);
                                            }

                                            if(tempinsertgotop != null)
                                            {
                                                Destroy(tempinsertgotop);
                                            }

                                            if(GridBaseTransform != null) 
                                            {
                                                Destroy(GridBaseTransform);
                                            }

                                            AwaitReleaseClick = false;
                                            Toolset.TransformDragging = false;
                                            DrawingStage = 0;
                                            Toolset.Drawing = false;
                                            Tri.Clear();
                                            Toolset.CursorType = 0;
                                        }
                                        else
                                        {
                                            // Cancel: EditCancel is invoked instead, and the same
                                            // cleanup follows.
                                            Toolset.DrawEditReturn.Invoke("EditCancel", 0f);
                                            Toolset.DrawEditing = false;

                                            movingpoint = false;
                                            movingpointSubtract = false;

                                            if(tempinsertgo != null)
                                            {
                                                Destroy(tempinsertgo);
                                            }

                                            if(tempinsertgotop != null)
                                            {
                                                Destroy(tempinsertgotop);
                                            }

                                            if(GridBaseTransform != null) 
                                            {
                                                Destroy(GridBaseTransform);
                                            }

                                            AwaitReleaseClick = false;
                                            Toolset.TransformDragging = false;
                                            DrawingStage = 0;
                                            Toolset.Drawing = false;
                                            Tri.Clear();
                                            Toolset.CursorType = 0;
                                        }
                                    }
                                }
                            }
                        }

                        // DRAWN WALKING GUY
                        if(DrawWalker)
                        {
                            griddir = 0;
                            // The walker preview mesh is drawn every frame at the cursor while
                            // placement is pending.
                            Matrix4x4 m = Matrix4x4.TRS(Cursor, Quaternion.identity, Vector3.one);
                            // DrawMesh queues the mesh for this frame only, on layer 0, for every
                            // camera.
                            Graphics.DrawMesh(PlaceMeMesh, m, PlaceMeMaterial, 0, null, 0, null);
                        }

                        // oldMethod is stored each frame, and the reset above then fires only on
                        // a real tool change.
                        oldMethod = Toolset.DrawMethod;

                        // poshaschanged lets the panel rewrite its position fields only when the
                        // cursor has moved, so typing is not overwritten every frame.
                        if(Cursor != OldCursor)
                        {
                            // The panel rewrites its position fields on the next Display.
                            poshaschanged = true;
                            OldCursor = Cursor;
                        }
                        else
                        {
                            // A still cursor lets Display parse the typed text.
                            poshaschanged = false;
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Called after this object's camera renders, so the GL lines are drawn over the finished
    /// frame.
    /// </summary>
    void OnPostRender() 
    {
        if(Toolset.Drawing) 
        {
            // A small lift keeps cursor and outline lines above coplanar surfaces.
            float offset = 0.005f;

            // The snap grid is shown only for grid snapping, not object snapping or marquee.
            if(Toolset.SnapOn && Toolset.SnapType != 2 && !Toolset.GroupSelection && Toolset.ShowSnapGrid) 
            {
                // SNAP GRID
                int r_snapGridSize = Toolset.SnapGridSize;

                Matrix4x4 gridmat;
                // The raw cursor, used as it is in point editing.
                Vector3 v = Cursor;

                if(Toolset.DrawMethod != 100)
                {
                    // Outside point editing, the grid centre is the cursor snapped on all axes, so
                    // grid lines match snapped positions.
                    v = new Vector3(
                        Mathf.Round(v.x / Toolset.SnapGSize) * Toolset.SnapGSize, 
                        Mathf.Round(v.y / Toolset.SnapGSize) * Toolset.SnapGSize, 
                        Mathf.Round(v.z / Toolset.SnapGSize) * Toolset.SnapGSize
                    );
    
                    // The matrix translates to the snapped cursor and scales by the spacing, so
                    // grid units become world units.
                    gridmat = Matrix4x4.TRS(v, Quaternion.identity, new Vector3(Toolset.SnapGSize,Toolset.SnapGSize,Toolset.SnapGSize));
                }
                else
                {
                    // In point editing, the grid is centred on the cursor and turned with the
                    // object.
                    griddir = 0;
                    // GridBaseTransform exists only after point-edit stage 0 has created it.
                    GridBaseTransform.transform.position = Cursor;
                    GridBaseTransform.transform.rotation = Toolset.DrawObjectCurrent.transform.rotation;
                    gridmat = Matrix4x4.TRS(Cursor, GridBaseTransform.transform.rotation, new Vector3(Toolset.SnapGSize,Toolset.SnapGSize,Toolset.SnapGSize));
                }

                // SetPass must come before GL.Begin for the lines to use this material.
                SnapGridMat.SetPass(0);
                GL.Begin(GL.LINES);
                // This draws 2N+1 lines each way, scaled by SnapGSize. With N 5 and spacing 0.5,
                // the grid runs from -2.5 to 2.5.
                for(int i = -r_snapGridSize; i < r_snapGridSize + 1; i++) 
                {
                    Vector3 s1;
                    Vector3 s2;
                    Vector3 s3;
                    Vector3 s4;

                    if(griddir == 0) 
                    {
                        // Flat grid: lines along z at each x, and along x at each z. Example: with
                        // griddir 0 and N 2, i = -2 gives a line at x -2 from z -2 to 2, scaled by
                        // SnapGSize.
                        s1 = new Vector3(i,0,-r_snapGridSize);
                        s2 = new Vector3(i,0,r_snapGridSize);
                        s3 = new Vector3(-r_snapGridSize,0,i);
                        s4 = new Vector3(r_snapGridSize,0,i);
                    }
                    else if(griddir == 1) 
                    {
                        // XY grid, used while height is read on the forward plane.
                        s1 = new Vector3(i,-r_snapGridSize,0);
                        s2 = new Vector3(i,r_snapGridSize,0);
                        s3 = new Vector3(-r_snapGridSize,i,0);
                        s4 = new Vector3(r_snapGridSize,i,0);
                    }
                    else
                    {
                        // YZ grid, used while height is read on the right plane.
                        s1 = new Vector3(0,i,-r_snapGridSize);
                        s2 = new Vector3(0,i,r_snapGridSize);
                        s3 = new Vector3(0,-r_snapGridSize,i);
                        s4 = new Vector3(0,r_snapGridSize,i);
                    }

                    // The grid corners are built in grid units and moved into place by the matrix.
                    s1 = gridmat.MultiplyPoint3x4(s1);
                    s2 = gridmat.MultiplyPoint3x4(s2);
                    s3 = gridmat.MultiplyPoint3x4(s3);
                    s4 = gridmat.MultiplyPoint3x4(s4);

                    GL.Vertex3(s1.x, s1.y, s1.z);
                    GL.Vertex3(s2.x, s2.y, s2.z);

                    GL.Vertex3(s3.x, s3.y, s3.z);
                    GL.Vertex3(s4.x, s4.y, s4.z);
                }
                GL.End();
            }

            // LINE VERSION
            if(Toolset.DrawMethod == 100) 
            {
                if(DrawingStage == 1) 
                {
                    // LINE
                    LineMaterial.SetPass(0);
                    GL.Begin(GL.LINES);
                    
                    // drawline is false only for point 0, which has no predecessor.
                    bool drawline = false;
                    Vector3 oldp = Vector3.zero;
                    Vector3 ottemp = Vector3.zero;

                    for(int i = 0; i < PolyPoints.Count; i++) 
                    {
                        // Orange is used for the edges.
                        GL.Color(new Color(1f,0.7f,0f,0.5f));

                        // Each point after the first links to the one before. The closing edge is
                        // drawn after the loop.
                        if(drawline)
                        {
                            GL.Vertex3(PolyPoints[i].x, PolyPoints[i].y, PolyPoints[i].z);
                            GL.Vertex3(oldp.x, oldp.y, oldp.z);

                            // The top ring uses the same links as the base ring.
                            GL.Vertex3(TPolyPoints[i].x, TPolyPoints[i].y, TPolyPoints[i].z);
                            GL.Vertex3(ottemp.x, ottemp.y, ottemp.z);
                        }
                        else
                        {
                            drawline = true;
                        }

                        // White is used for the point crosses.
                        GL.Color(new Color(1,1,1,1));

                        // The cross arms reach 0.15 to either side in x and z.
                        GL.Vertex3(PolyPoints[i].x - 0.15f,PolyPoints[i].y,PolyPoints[i].z);
		                GL.Vertex3(PolyPoints[i].x + 0.15f,PolyPoints[i].y,PolyPoints[i].z);
		                GL.Vertex3(PolyPoints[i].x,PolyPoints[i].y,PolyPoints[i].z - 0.15f);
                		GL.Vertex3(PolyPoints[i].x,PolyPoints[i].y,PolyPoints[i].z + 0.15f);

                        GL.Vertex3(TPolyPoints[i].x - 0.15f,TPolyPoints[i].y,TPolyPoints[i].z);
		                GL.Vertex3(TPolyPoints[i].x + 0.15f,TPolyPoints[i].y,TPolyPoints[i].z);
		                GL.Vertex3(TPolyPoints[i].x,TPolyPoints[i].y,TPolyPoints[i].z - 0.15f);
                		GL.Vertex3(TPolyPoints[i].x,TPolyPoints[i].y,TPolyPoints[i].z + 0.15f);

                        // A half-white vertical line joins each base point to its top.
                        GL.Color(new Color(1,1,1,0.5f));
                        GL.Vertex3(PolyPoints[i].x,PolyPoints[i].y,PolyPoints[i].z);                
                        GL.Vertex3(TPolyPoints[i].x,TPolyPoints[i].y,TPolyPoints[i].z);
                        oldp = PolyPoints[i];
                        ottemp = TPolyPoints[i];
                    }

                    // This closes the loop from the last point back to the first, for both base
                    // and top.
                    GL.Vertex3(PolyPoints[PolyPoints.Count-1].x, PolyPoints[PolyPoints.Count-1].y, PolyPoints[PolyPoints.Count-1].z);
                    GL.Vertex3(PolyPoints[0].x, PolyPoints[0].y, PolyPoints[0].z);

                    GL.Vertex3(TPolyPoints[TPolyPoints.Count-1].x, TPolyPoints[TPolyPoints.Count-1].y, TPolyPoints[TPolyPoints.Count-1].z);
                    GL.Vertex3(TPolyPoints[0].x, TPolyPoints[0].y, TPolyPoints[0].z);
                    
                    GL.End();

                    // Point editing triangulates again each frame, so the face preview follows
                    // moved points.
                    Tri.Clear(); 
                    // Triangulates the base ring. The same indices are used for the top ring,
                    // since the two rings are paired by index.
                    int[] triindices = MeshOp.TripolyTriangulate(PolyPoints.ToArray());
                    
                    if(triindices != null) 
                    {
                        if(triindices[0] != -1) 
                        {
                            if(triindices.Length/3f-Mathf.Floor(triindices.Length/3) == 0)
                            {
                                Tri.AddRange(triindices); 
                                
                                // FACES
                                if(Tri.Count > 0) 
                                {
                                    FaceMaterial.SetPass(0);
                                    GL.Begin(GL.TRIANGLES);

                                    // Steps of 3 walk through one triangle at a time.
                                    for(int i = 0; i < Tri.Count; i = i+3) 
                                    {
                                        // Each triangle is sent in both windings, so the face
                                        // shows from either side regardless of culling.
                                        GL.Color(new Color(1f,1f,1f,0.5f)); 
                                        GL.Vertex3(PolyPoints[Tri[i]].x, PolyPoints[Tri[i]].y, PolyPoints[Tri[i]].z);
                                        GL.Vertex3(PolyPoints[Tri[i+1]].x, PolyPoints[Tri[i+1]].y, PolyPoints[Tri[i+1]].z);
                                        GL.Vertex3(PolyPoints[Tri[i+2]].x, PolyPoints[Tri[i+2]].y, PolyPoints[Tri[i+2]].z);

                                        GL.Vertex3(PolyPoints[Tri[i+2]].x, PolyPoints[Tri[i+2]].y, PolyPoints[Tri[i+2]].z);
                                        GL.Vertex3(PolyPoints[Tri[i+1]].x, PolyPoints[Tri[i+1]].y, PolyPoints[Tri[i+1]].z);
                                        GL.Vertex3(PolyPoints[Tri[i]].x, PolyPoints[Tri[i]].y, PolyPoints[Tri[i]].z);

                                        GL.Vertex3(TPolyPoints[Tri[i]].x, TPolyPoints[Tri[i]].y, TPolyPoints[Tri[i]].z);
                                        GL.Vertex3(TPolyPoints[Tri[i+1]].x, TPolyPoints[Tri[i+1]].y, TPolyPoints[Tri[i+1]].z);
                                        GL.Vertex3(TPolyPoints[Tri[i+2]].x, TPolyPoints[Tri[i+2]].y, TPolyPoints[Tri[i+2]].z);

                                        GL.Vertex3(TPolyPoints[Tri[i+2]].x, TPolyPoints[Tri[i+2]].y, TPolyPoints[Tri[i+2]].z);
                                        GL.Vertex3(TPolyPoints[Tri[i+1]].x, TPolyPoints[Tri[i+1]].y, TPolyPoints[Tri[i+1]].z);
                                        GL.Vertex3(TPolyPoints[Tri[i]].x, TPolyPoints[Tri[i]].y, TPolyPoints[Tri[i]].z);
                                    }

                                    GL.End();
                                }                                
                            }
                        }
                    }

                    // The crosses are hidden while Shift is held.
                    if(!AllowCameraToMove) 
                    {   
                        CurrentMaterial.SetPass(0);
                        GL.Begin(GL.LINES);
                        GL.Color(new Color(1,1,1,0.5f));

                        GL.Vertex3(Cursor.x - 0.15f,Cursor.y+offset,Cursor.z);
                        GL.Vertex3(Cursor.x + 0.15f,Cursor.y+offset,Cursor.z);
                        GL.Vertex3(Cursor.x,Cursor.y+offset,Cursor.z - 0.15f);
                        GL.Vertex3(Cursor.x,Cursor.y+offset,Cursor.z + 0.15f);

                        // Second cross, on the top plane.
                        GL.Vertex3(TopCursor.x - 0.15f,TopCursor.y+offset,TopCursor.z);
                        GL.Vertex3(TopCursor.x + 0.15f,TopCursor.y+offset,TopCursor.z);
                        GL.Vertex3(TopCursor.x,TopCursor.y+offset,TopCursor.z - 0.15f);
                        GL.Vertex3(TopCursor.x,TopCursor.y+offset,TopCursor.z + 0.15f);

                        GL.End();
                    }
                }
            }

            if(Toolset.DrawMethod == 1) 
            {
                // DRAWING Center
                if(DrawingStage == 0) 
                {
                    // CURSOR
                    CurrentMaterial.SetPass(0);
                    GL.Begin(GL.LINES);
                    GL.Color(new Color(1,1,1,0.5f));

                    GL.Vertex3(Cursor.x - 0.15f,Cursor.y+offset,Cursor.z);
                    GL.Vertex3(Cursor.x + 0.15f,Cursor.y+offset,Cursor.z);
                    GL.Vertex3(Cursor.x,Cursor.y+offset,Cursor.z - 0.15f);
                    GL.Vertex3(Cursor.x,Cursor.y+offset,Cursor.z + 0.15f);

                    GL.End();
                }

                // DRAWING AREA
                if(DrawingStage == 1) 
                {
                    // CURSOR
                    CurrentMaterial.SetPass(0);
                    GL.Begin(GL.LINES);
                    GL.Color(new Color(1,1,1,0.5f));

                    GL.Vertex3(Cursor.x - 0.15f,Cursor.y+offset,Cursor.z);
                    GL.Vertex3(Cursor.x + 0.15f,Cursor.y+offset,Cursor.z);
                    GL.Vertex3(Cursor.x,Cursor.y+offset,Cursor.z - 0.15f);
                    GL.Vertex3(Cursor.x,Cursor.y+offset,Cursor.z + 0.15f);

                    GL.End();

                    // CENTRE AREA
                    EndMaterial.SetPass(0);
                    
                    // The outline parts need at least one point.
                    if(PolyPoints.Count != 0) 
                    {
                        GL.Begin(GL.LINES);

                        GL.Color(new Color(1,1,1,0.5f));

                        // The cross at the first point is drawn with EndMaterial.
                        GL.Vertex3(PolyPoints[0].x-0.15f,PolyPoints[0].y+offset,PolyPoints[0].z);
                        GL.Vertex3(PolyPoints[0].x+0.15f,PolyPoints[0].y+offset,PolyPoints[0].z);
                        GL.Vertex3(PolyPoints[0].x,PolyPoints[0].y+offset,PolyPoints[0].z-0.15f);
                        GL.Vertex3(PolyPoints[0].x,PolyPoints[0].y+offset,PolyPoints[0].z+0.15f);

                        GL.End();

                        // LINE
                        LineMaterial.SetPass(0);
                        GL.Begin(GL.LINES);

                        bool drawline = false;
                        Vector3 oldp = Vector3.zero;
 
                        // Edges link each point to the previous one. The outline stays open until
                        // the closing edge is drawn in stage 2.
                        foreach(Vector3 p in PolyPoints)
                        {
                            GL.Color(new Color(1f,0.7f,0f,0.5f));

                            if(drawline)
                            {
                                GL.Vertex3(p.x,p.y+offset,p.z);
                                GL.Vertex3(oldp.x,oldp.y+offset,oldp.z);

                                GL.Color(new Color(1,1,1,0.5f));
                                // Crosses start from the second point, because the first point has
                                // its own marker above.
                                GL.Vertex3(p.x - 0.15f,p.y + offset,p.z);
                                GL.Vertex3(p.x + 0.15f,p.y + offset,p.z);
                                GL.Vertex3(p.x,p.y+offset,p.z - 0.15f);
                                GL.Vertex3(p.x,p.y+offset,p.z + 0.15f);
                            }
                            else
                            {
                                drawline = true;
                            }
                            
                            oldp = p;
                        }

                        // Line from the last point to the cursor, hidden in moving mode.
                        if(!movingpoint) 
                        {
                            //REDONE LINES
                            try
                            {
                                GL.Vertex3(
                                    PolyPoints[PolyPoints.Count-1].x,
                                    PolyPoints[PolyPoints.Count-1].y+offset,
                                    PolyPoints[PolyPoints.Count-1].z
                                );

                                GL.Vertex3(Cursor.x,Cursor.y+offset,Cursor.z);
                            }
                            catch { }
                        }

                        GL.End();
                    }
                }

                if(DrawingStage == 2) 
                {
                    // ORIGIN AREA
                    CurrentMaterial.SetPass(0);
                    GL.Begin(GL.LINES);

                    GL.Vertex3(Cursor.x - 0.15f,Cursor.y+offset,Cursor.z);
                    GL.Vertex3(Cursor.x + 0.15f,Cursor.y+offset,Cursor.z);
                    GL.Vertex3(Cursor.x,Cursor.y+offset,Cursor.z - 0.15f);
                    GL.Vertex3(Cursor.x,Cursor.y+offset,Cursor.z + 0.15f);

                    GL.End();

                    // LINE
                    LineMaterial.SetPass(0);
                    GL.Begin(GL.LINES);

                    bool drawline = false;
                    Vector3 oldp = Vector3.zero;

                    foreach(Vector3 p in PolyPoints)
                    {               
                        GL.Color(new Color(1f,0.7f,0f,0.5f));     

                        if(drawline)
                        {
                            GL.Vertex3(p.x,p.y+offset,p.z);
                            GL.Vertex3(oldp.x,oldp.y+offset,oldp.z);

                            // Each edge is repeated at the cursor height, with vertical lines
                            // joining them, to preview the extrusion.
                            GL.Vertex3(p.x,Cursor.y+offset,p.z);
                            GL.Vertex3(oldp.x,Cursor.y+offset,oldp.z);

                            GL.Vertex3(p.x,p.y+offset,p.z);
                            GL.Vertex3(p.x,Cursor.y+offset,p.z);
                        }
                        else
                        {
                            // The first point draws the closing edge to the last point, so the
                            // outline wraps around.
                            GL.Vertex3(p.x,p.y+offset,p.z);
                            // Closing edge from the first point back to the last.
                            GL.Vertex3(
                                PolyPoints[PolyPoints.Count-1].x,
                                PolyPoints[PolyPoints.Count-1].y+offset,
                                PolyPoints[PolyPoints.Count-1].z
                            );

                            // The same closing edge at cursor height.
                            GL.Vertex3(p.x,Cursor.y+offset,p.z); 
                            GL.Vertex3(
                                PolyPoints[PolyPoints.Count-1].x,
                                Cursor.y+offset,
                                PolyPoints[PolyPoints.Count-1].z
                            );

                            // Vertical line at the first point.
                            GL.Vertex3(p.x,p.y+offset,p.z);
                            GL.Vertex3(p.x,Cursor.y+offset,p.z);
                            
                            drawline = true;
                        }

                        GL.Color(new Color(1,1,1,0.5f));

                        GL.Vertex3(p.x - 0.15f,p.y + offset,p.z);
                        GL.Vertex3(p.x + 0.15f,p.y + offset,p.z);
                        GL.Vertex3(p.x,p.y+offset,p.z - 0.15f);
                        GL.Vertex3(p.x,p.y+offset,p.z + 0.15f);
                        oldp = p;
                    }

                    GL.End();

                    // FACES
                    if(Tri.Count > 0) 
                    {
                        FaceMaterial.SetPass(0);
                        GL.Begin(GL.TRIANGLES);

                        for(int i = 0; i < Tri.Count; i = i+3) 
                        {
                            GL.Color(new Color(1f,1f,1f,0.5f)); 
                            // The base cap sits on the point heights with the small lift.
                            GL.Vertex3(PolyPoints[Tri[i]].x, PolyPoints[Tri[i]].y+offset, PolyPoints[Tri[i]].z);
                            GL.Vertex3(PolyPoints[Tri[i+1]].x, PolyPoints[Tri[i+1]].y+offset, PolyPoints[Tri[i+1]].z);
                            GL.Vertex3(PolyPoints[Tri[i+2]].x, PolyPoints[Tri[i+2]].y+offset, PolyPoints[Tri[i+2]].z);

                            GL.Vertex3(PolyPoints[Tri[i+2]].x, PolyPoints[Tri[i+2]].y+offset, PolyPoints[Tri[i+2]].z);
                            GL.Vertex3(PolyPoints[Tri[i+1]].x, PolyPoints[Tri[i+1]].y+offset, PolyPoints[Tri[i+1]].z);
                            GL.Vertex3(PolyPoints[Tri[i]].x, PolyPoints[Tri[i]].y+offset, PolyPoints[Tri[i]].z);

                            // The top cap sits at the cursor height.
                            GL.Vertex3(PolyPoints[Tri[i]].x, Cursor.y+offset, PolyPoints[Tri[i]].z);
                            GL.Vertex3(PolyPoints[Tri[i+1]].x, Cursor.y+offset, PolyPoints[Tri[i+1]].z);
                            GL.Vertex3(PolyPoints[Tri[i+2]].x, Cursor.y+offset, PolyPoints[Tri[i+2]].z);

                            GL.Vertex3(PolyPoints[Tri[i+2]].x, Cursor.y+offset, PolyPoints[Tri[i+2]].z);
                            GL.Vertex3(PolyPoints[Tri[i+1]].x, Cursor.y+offset, PolyPoints[Tri[i+1]].z);
                            GL.Vertex3(PolyPoints[Tri[i]].x, Cursor.y+offset, PolyPoints[Tri[i]].z);
                        }

                        GL.End();
                    }
                }
            }

            if(Toolset.DrawMethod == 2) 
            {
                if(DrawingStage == 0) 
                {
                    // FACES
                    FaceMaterial.SetPass(0);

                    GL.Begin(GL.LINES);

                    GL.Color(new Color(1,1,1,0.5f));

                    GL.Vertex3(Cursor.x - 0.15f,Cursor.y+offset,Cursor.z);
                    GL.Vertex3(Cursor.x + 0.15f,Cursor.y+offset,Cursor.z);
                    GL.Vertex3(Cursor.x,Cursor.y+offset,Cursor.z - 0.15f);
                    GL.Vertex3(Cursor.x,Cursor.y+offset,Cursor.z + 0.15f);

                    GL.End();
                }
            }

            if(Toolset.DrawMethod == 3)
            {
                if(DrawingStage == 0) 
                {
                    // FACES
                    FaceMaterial.SetPass(0);

                    GL.Begin(GL.LINES);

                    GL.Color(new Color(1,1,1,0.5f));

                    GL.Vertex3(Cursor.x - 0.15f,Cursor.y+offset,Cursor.z);
                    GL.Vertex3(Cursor.x + 0.15f,Cursor.y+offset,Cursor.z);
                    GL.Vertex3(Cursor.x,Cursor.y+offset,Cursor.z - 0.15f);
                    GL.Vertex3(Cursor.x,Cursor.y+offset,Cursor.z + 0.15f);

                    GL.End();
                }
            }

            // BOX SELECTION
            if(Toolset.DrawMethod == 4) 
            {
                // PushMatrix saves the matrices, and PopMatrix at the end restores them for later
                // drawing.
                GL.PushMatrix();
                // The pixel matrix lets the marquee draw straight in the screen coordinates stored
                // in D1 and D2.
                GL.LoadPixelMatrix();

                // CURSOR
                if(DrawingStage == 0) 
                {
                    SelectLineMaterial.SetPass(0);
                    
                    GL.Begin(GL.LINES);
                    GL.Color(new Color(1,1,1,0.5f));

                    // In pixel space these arms are only 0.15 pixels long.
                    GL.Vertex3(Cursor.x - 0.15f,Cursor.y+offset,Cursor.z);
                    GL.Vertex3(Cursor.x + 0.15f,Cursor.y+offset,Cursor.z);
                    GL.Vertex3(Cursor.x,Cursor.y+offset,Cursor.z - 0.15f);
                    GL.Vertex3(Cursor.x,Cursor.y+offset,Cursor.z + 0.15f);

                    GL.End();
                }

                // AREA SELECTION
                if(DrawingStage == 1) 
                {
                    // CURSOR
                    SelectLineMaterial.SetPass(0);
                    GL.Begin(GL.LINES);
                    GL.Color(new Color(1,1,1,0.5f));

                    GL.Vertex3(Cursor.x - 0.15f,Cursor.y+offset,Cursor.z);
                    GL.Vertex3(Cursor.x + 0.15f,Cursor.y+offset,Cursor.z);
                    GL.Vertex3(Cursor.x,Cursor.y+offset,Cursor.z - 0.15f);
                    GL.Vertex3(Cursor.x,Cursor.y+offset,Cursor.z + 0.15f);

                    GL.End();

                    // SELECTION AREA
                    SelectFaceMaterial.SetPass(0);
                    GL.Begin(GL.QUADS);
                    GL.Color(new Color(1,1,1,0.5f));

                    // The marquee quad is sent in both windings, so it shows whichever way it was
                    // dragged.
                    GL.Vertex3(D1.x ,D1.y, 0f);
                    GL.Vertex3(D2.x ,D1.y, 0f);   
                    GL.Vertex3(D2.x ,D2.y, 0f);
                    GL.Vertex3(D1.x ,D2.y , 0f);    

                    GL.Vertex3(D1.x ,D1.y, 0f);
                    GL.Vertex3(D1.x ,D2.y, 0f);   
                    GL.Vertex3(D2.x ,D2.y, 0f);
                    GL.Vertex3(D2.x ,D1.y, 0f);                      
                    GL.End();
                    
                    // Outline of the marquee, drawn as four edges.
                    SelectLineMaterial.SetPass(0);
                    GL.Begin(GL.LINES);
                    GL.Color(new Color(1,1,1,0.5f));

                    GL.Vertex3(D1.x ,D1.y, 0f);
                    GL.Vertex3(D2.x ,D1.y, 0f);   

                    GL.Vertex3(D2.x ,D1.y, 0f);
                    GL.Vertex3(D2.x ,D2.y, 0f);   

                    GL.Vertex3(D2.x ,D2.y, 0f);
                    GL.Vertex3(D1.x ,D2.y , 0f);

                    GL.Vertex3(D1.x ,D2.y , 0f);
                    GL.Vertex3(D1.x ,D1.y , 0f);

                    GL.End();                       
                }

                GL.PopMatrix();
            }

            // LINE VERSION
            if(Toolset.DrawMethod == 6) 
            {
                if(DrawingStage == 0) 
                {
                    // CURSOR
                    CurrentMaterial.SetPass(0);
                    GL.Begin(GL.LINES);
                    GL.Color(new Color(1,1,1,0.5f));
                    GL.Vertex3(Cursor.x - 0.15f,Cursor.y+offset,Cursor.z);
                    GL.Vertex3(Cursor.x + 0.15f,Cursor.y+offset,Cursor.z);
                    GL.Vertex3(Cursor.x,Cursor.y+offset,Cursor.z - 0.15f);
                    GL.Vertex3(Cursor.x,Cursor.y+offset,Cursor.z + 0.15f);
                    GL.End();
                }

                // DRAWING AREA
                if(DrawingStage == 1) 
                {
                    // CURSOR
                    CurrentMaterial.SetPass(0);
                    GL.Begin(GL.LINES);
                    GL.Color(new Color(1,1,1,0.5f));

                    GL.Vertex3(Cursor.x - 0.15f,Cursor.y+offset,Cursor.z);
                    GL.Vertex3(Cursor.x + 0.15f,Cursor.y+offset,Cursor.z);
                    GL.Vertex3(Cursor.x,Cursor.y+offset,Cursor.z - 0.15f);
                    GL.Vertex3(Cursor.x,Cursor.y+offset,Cursor.z + 0.15f);

                    GL.End();

                    // CENTRE AREA
                    EndMaterial.SetPass(0);
                    

                    // The open segment end is marked only while a segment is being drawn.
                    if(!movingpoint && Endpoint) 
                    {
                        GL.Begin(GL.LINES);

                        GL.Color(new Color(1,1,1,0.5f));

                        // Cross at the start of the open segment.
                        GL.Vertex3(TempPoint.x - 0.15f,TempPoint.y+offset,TempPoint.z);
                        GL.Vertex3(TempPoint.x + 0.15f,TempPoint.y+offset,TempPoint.z);
                        GL.Vertex3(TempPoint.x,TempPoint.y+offset,TempPoint.z - 0.15f);
                        GL.Vertex3(TempPoint.x,TempPoint.y+offset,TempPoint.z + 0.15f);

                        GL.End();
                    }

                    // LINE
                    LineMaterial.SetPass(0);
                    GL.Begin(GL.LINES);
                    
                    // Crosses at both ends of each segment.
                    foreach(Lines p in PolyLines)
                    {                  
                        GL.Color(new Color(1,1,1,0.5f));
                        GL.Vertex3(p.StartP.x - 0.15f,p.StartP.y + offset,p.StartP.z);
                        GL.Vertex3(p.StartP.x + 0.15f,p.StartP.y + offset,p.StartP.z);
                        GL.Vertex3(p.StartP.x,p.StartP.y+offset,p.StartP.z - 0.15f);
                        GL.Vertex3(p.StartP.x,p.StartP.y+offset,p.StartP.z + 0.15f);

                        GL.Vertex3(p.EndP.x - 0.15f,p.EndP.y + offset,p.EndP.z);
                        GL.Vertex3(p.EndP.x + 0.15f,p.EndP.y + offset,p.EndP.z);
                        GL.Vertex3(p.EndP.x,p.EndP.y+offset,p.EndP.z - 0.15f);
                        GL.Vertex3(p.EndP.x,p.EndP.y+offset,p.EndP.z + 0.15f);
                    }

                    // Orange is used for the segments.
                    GL.Color(new Color(1f,0.7f,0f,0.5f));

                    foreach(Lines p in PolyLines)
                    {
                        GL.Vertex3(p.StartP.x,p.StartP.y+offset,p.StartP.z);
                        GL.Vertex3(p.EndP.x,p.EndP.y+offset,p.EndP.z);
                    }

                    // Rubber line from the open start to the cursor.
                    if(!movingpoint && Endpoint) 
                    {
                        //REDONE LINES
                        try
                        {
                            GL.Vertex3(TempPoint.x,TempPoint.y+offset,TempPoint.z);
                            GL.Vertex3(Cursor.x,Cursor.y+offset,Cursor.z);
                        }
                        catch { }
                    }

                    GL.End();
                }
            }

            // BOX VERSION
            if(Toolset.DrawMethod == 0) 
            {
                // ORIGIN AREA
                if(DrawingStage == 0) 
                {
                    // CURSOR
                    FaceMaterial.SetPass(0);
                    // Stage 0 draws only the cross at the cursor.
                    GL.Begin(GL.LINES);
                    GL.Color(new Color(1,1,1,0.5f));

                    // CURSOR
                    GL.Vertex3(Cursor.x - 0.15f,Cursor.y+offset,Cursor.z);
                    GL.Vertex3(Cursor.x + 0.15f,Cursor.y+offset,Cursor.z);
                    GL.Vertex3(Cursor.x,Cursor.y+offset,Cursor.z - 0.15f);
                    GL.Vertex3(Cursor.x,Cursor.y+offset,Cursor.z + 0.15f);

                    GL.End();
                }

                // FIRST Y PARALLEL AREA
                if(DrawingStage == 1) 
                {
                    // CURSOR
                    FaceMaterial.SetPass(0);
                    GL.Begin(GL.LINES);
                    GL.Color(new Color(1,1,1,0.5f));

                    GL.Vertex3(Cursor.x - 0.15f,Cursor.y+offset,Cursor.z);
                    GL.Vertex3(Cursor.x + 0.15f,Cursor.y+offset,Cursor.z);
                    GL.Vertex3(Cursor.x,Cursor.y+offset,Cursor.z - 0.15f);
                    GL.Vertex3(Cursor.x,Cursor.y+offset,Cursor.z + 0.15f);

                    GL.End();

                    // BACKFACE
                    FaceMaterial.SetPass(0);
                    // Base quad at D1 height, with the small lift.
                    GL.Begin(GL.QUADS);
                    GL.Color(new Color(1,1,1,0.5f));

                    // Each base quad is sent twice, once in each winding, so it shows from above
                    // and below.
                    GL.Vertex3(D1.x ,D1.y+offset, D1.z);
                    GL.Vertex3(D2.x ,D1.y+offset, D1.z);    //1
                    GL.Vertex3(D2.x ,D1.y+offset, D2.z);
                    GL.Vertex3(D1.x ,D1.y+offset, D2.z);    

                    GL.Vertex3(D1.x ,D1.y+offset, D1.z);
                    GL.Vertex3(D1.x ,D1.y+offset, D2.z);    //2
                    GL.Vertex3(D2.x ,D1.y+offset, D2.z);
                    GL.Vertex3(D2.x ,D1.y+offset, D1.z);    
                    
                    GL.End();
                    // Base outline, drawn as four edges.
                    LineMaterial.SetPass(0);
                    GL.Begin(GL.LINES);
                    GL.Color(new Color(1,1,1,0.5f));

                    GL.Vertex3(D1.x ,D1.y+offset, D1.z);
                    GL.Vertex3(D2.x ,D1.y+offset, D1.z);

                    GL.Vertex3(D2.x ,D1.y+offset, D1.z);
                    GL.Vertex3(D2.x ,D1.y+offset, D2.z);

                    GL.Vertex3(D2.x ,D1.y+offset, D2.z);
                    GL.Vertex3(D1.x ,D1.y+offset, D2.z);

                    GL.Vertex3(D1.x ,D1.y+offset, D2.z);
                    GL.Vertex3(D1.x ,D1.y+offset, D1.z);

                    GL.End();
                }

                // SECOND Y PARALLEL AREA
                if(DrawingStage == 2) 
                {
                    // CURSOR
                    FaceMaterial.SetPass(0);
                    GL.Begin(GL.LINES);
                    GL.Color(new Color(1,1,1,0.5f));

                    GL.Vertex3(Cursor.x - 0.15f,Cursor.y+offset,Cursor.z);
                    GL.Vertex3(Cursor.x + 0.15f,Cursor.y+offset,Cursor.z);
                    GL.Vertex3(Cursor.x,Cursor.y+offset,Cursor.z - 0.15f);
                    GL.Vertex3(Cursor.x,Cursor.y+offset,Cursor.z + 0.15f);

                    GL.End();

                    // FACES
                    FaceMaterial.SetPass(0);
                    GL.Begin(GL.QUADS);
                    GL.Color(new Color(1,1,1,0.5f));

                    // Shape
                    GL.Vertex3(D1.x ,D1.y+offset, D1.z);
                    GL.Vertex3(D2.x ,D1.y+offset, D1.z);    //1
                    GL.Vertex3(D2.x ,D1.y+offset, D2.z);
                    GL.Vertex3(D1.x ,D1.y+offset, D2.z);    

                    GL.Vertex3(D1.x ,D1.y+offset, D1.z);
                    GL.Vertex3(D1.x ,D1.y+offset, D2.z);    //2
                    GL.Vertex3(D2.x ,D1.y+offset, D2.z);
                    GL.Vertex3(D2.x ,D1.y+offset, D1.z);                    

                    // The top face sits at D3.y with no lift.
                    GL.Vertex3(D1.x ,D3.y, D1.z);
                    GL.Vertex3(D2.x ,D3.y, D1.z);   //3
                    GL.Vertex3(D2.x ,D3.y, D2.z);
                    GL.Vertex3(D1.x ,D3.y, D2.z);    

                    GL.Vertex3(D1.x ,D3.y, D1.z);
                    GL.Vertex3(D1.x ,D3.y, D2.z);   //4
                    GL.Vertex3(D2.x ,D3.y, D2.z);
                    GL.Vertex3(D2.x ,D3.y, D1.z);  

                    // The side walls run from the base (with the lift) up to D3.y, and each wall
                    // is sent in both windings.
                    GL.Vertex3(D1.x ,D1.y+offset, D1.z);
                    GL.Vertex3(D1.x ,D3.y, D1.z);   //5
                    GL.Vertex3(D2.x ,D3.y, D1.z);
                    GL.Vertex3(D2.x ,D1.y+offset, D1.z);    

                    GL.Vertex3(D1.x ,D1.y+offset, D1.z);
                    GL.Vertex3(D2.x ,D1.y+offset, D1.z);    //6
                    GL.Vertex3(D2.x ,D3.y, D1.z);
                    GL.Vertex3(D1.x ,D3.y, D1.z);  

                    GL.Vertex3(D1.x ,D1.y+offset, D2.z);
                    GL.Vertex3(D1.x ,D3.y, D2.z);   //7
                    GL.Vertex3(D2.x ,D3.y, D2.z);
                    GL.Vertex3(D2.x ,D1.y+offset, D2.z);    

                    GL.Vertex3(D1.x ,D1.y+offset, D2.z);
                    GL.Vertex3(D2.x ,D1.y+offset, D2.z);    //8
                    GL.Vertex3(D2.x ,D3.y, D2.z);
                    GL.Vertex3(D1.x ,D3.y, D2.z);    

                    GL.Vertex3(D1.x ,D1.y+offset, D1.z);
                    // Walls at x = D1.x and at x = D2.x.
                    GL.Vertex3(D1.x ,D3.y, D1.z);   //9
                    GL.Vertex3(D1.x ,D3.y, D2.z);
                    GL.Vertex3(D1.x ,D1.y+offset, D2.z);    

                    GL.Vertex3(D1.x ,D1.y+offset, D1.z);
                    GL.Vertex3(D1.x ,D1.y+offset, D2.z);    //10
                    GL.Vertex3(D1.x ,D3.y, D2.z);
                    GL.Vertex3(D1.x ,D3.y, D1.z);   

                    GL.Vertex3(D2.x ,D1.y+offset, D1.z);
                    GL.Vertex3(D2.x ,D3.y, D1.z);   //11
                    GL.Vertex3(D2.x ,D3.y, D2.z);
                    GL.Vertex3(D2.x ,D1.y+offset, D2.z);    

                    GL.Vertex3(D2.x ,D1.y+offset, D1.z);
                    GL.Vertex3(D2.x ,D1.y+offset, D2.z);    //12
                    GL.Vertex3(D2.x ,D3.y, D2.z);
                    GL.Vertex3(D2.x ,D3.y, D1.z);   

                    GL.End();

                    // LINES
                    LineMaterial.SetPass(0);
                    GL.Begin(GL.LINES);
                    GL.Color(new Color(1,1,1,0.5f)); 
                    
                    // Base rectangle.
                    GL.Vertex3(D1.x ,D1.y+offset, D1.z);
                    GL.Vertex3(D2.x ,D1.y+offset, D1.z);

                    GL.Vertex3(D2.x ,D1.y+offset, D1.z);
                    GL.Vertex3(D2.x ,D1.y+offset, D2.z);

                    GL.Vertex3(D2.x ,D1.y+offset, D2.z);
                    GL.Vertex3(D1.x ,D1.y+offset, D2.z);

                    GL.Vertex3(D1.x ,D1.y+offset, D2.z);
                    GL.Vertex3(D1.x ,D1.y+offset, D1.z);


                    // Top rectangle at D3.y.
                    GL.Vertex3(D1.x ,D3.y, D1.z);
                    GL.Vertex3(D2.x ,D3.y, D1.z);

                    GL.Vertex3(D2.x ,D3.y, D1.z);
                    GL.Vertex3(D2.x ,D3.y, D2.z);

                    GL.Vertex3(D2.x ,D3.y, D2.z);
                    GL.Vertex3(D1.x ,D3.y, D2.z);

                    GL.Vertex3(D1.x ,D3.y, D2.z);
                    GL.Vertex3(D1.x ,D3.y, D1.z);


                    // The four vertical edges.
                    GL.Vertex3(D1.x ,D1.y+offset, D1.z);
                    GL.Vertex3(D1.x ,D3.y, D1.z);

                    GL.Vertex3(D2.x ,D3.y, D1.z);
                    GL.Vertex3(D2.x ,D1.y+offset, D1.z);

                    GL.Vertex3(D2.x ,D1.y+offset, D2.z);
                    GL.Vertex3(D2.x ,D3.y, D2.z);

                    GL.Vertex3(D1.x ,D3.y, D2.z);
                    GL.Vertex3(D1.x ,D1.y+offset, D2.z);

                    GL.End();
                }
            }
        }
    }

    /// <summary>
    /// This holds one raycast hit with its distance, for sorting hits by distance.
    /// </summary>
    private class Hitsort
    {
        public GameObject GO;
        /// <summary>
        /// Sort key, copied from hit.distance.
        /// </summary>
        public float Dist;
        /// <summary>
        /// Read after sorting to get the hit point.
        /// </summary>
        public RaycastHit hit;
    }

    /// <summary>
    /// A line-shape segment. Type is copied to Toolset and kept when a segment is split; new
    /// segments get 0.
    /// </summary>
    private class Lines
    {
        /// <summary>
        /// Ends that the pull-to-end step has joined share exactly equal vectors.
        /// </summary>
        public Vector3 StartP;
        public Vector3 EndP;
        public int Type;
    }
}
