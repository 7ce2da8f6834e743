/*
 * Shows a 3D transform handle at the current selection, which is held in Toolset's static state,
 * and a side panel of numeric position, rotation and scale fields. Update keeps the handle on the
 * selection. A left click picks a handle part by raycast, and while the drag lasts the selected
 * objects are parented to a temporary "scaler" object that is moved, rotated or scaled; their own
 * parents come back on release. Display filters and clamps typed text, and TransUpdate applies it
 * through a one-shot scaler in the same way. A finished drag or an applied edit calls RecordUndo,
 * which feeds the Undo and Redo lists, and OnPostRender draws the snap grid with GL lines.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Globalization;

public class TransformGizmo : MonoBehaviour {
	public GameObject gizmo;
	/// <summary>
	/// The handle built from the gizmo prefab in Start; its pose is the reference that drags, text
	/// edits and the grid all read and write.
	/// </summary>
	GameObject gizmoinstance;
	/// <summary>
	/// Created for each drag at the handle's pose, with dragchild under it, so placing dragchild at
	/// a world point and reading its localPosition gives that point in the handle's axes.
	/// </summary>
	GameObject dragdummy;
	GameObject dragchild;
	/// <summary>
	/// Temporary parent of every selected object, so a single transform change moves, turns or
	/// scales them all about the handle centre; it is destroyed when the drag or text edit ends.
	/// </summary>
	GameObject scaler;
	public GUISkin Skin;
	/// <summary>
	/// Panel height while expanded; the collapsed panel uses 50.
	/// </summary>
	float expandedheight = 265;
	bool expandsidebar = true;
	float DialogueWidth;
	float DialogueHeight;
	/// <summary>
	/// Each g-float has a matching string that the fields show and edit; the o-strings hold the
	/// last text written by code, so any difference from them is a user edit.
	/// </summary>
	float gpx; float gpy; float gpz; string gpxs; string gpys; string gpzs;
	string ogpxs; string ogpys; string ogpzs;
	float grx; float gry; float grz; string grxs; string grys; string grzs;
	string ogrxs; string ogrys; string ogrzs;
	/// <summary>
	/// ogsx..ogsz hold the scale a text edit or a local group scale starts from: the single
	/// object's local scale, or 1 for a fresh group.
	/// </summary>
	float gsx; float gsy; float gsz; float ogsx; float ogsy; float ogsz; string gsxs; string gsys; string gszs;
	string ogsxs; string ogsys; string ogszs;
	/// <summary>
	/// Keyboard control id of the field being edited; editing ends once focus is lost or moves to
	/// another control.
	/// </summary>
	int editcontrol = 0;
	bool editing = false;
	/// <summary>
	/// Camera-to-handle distance; the handle is rescaled only when it differs from the last frame's
	/// value, e.g. 11 units with SizeDistRatio 5.5 gives a handle scale of 2.
	/// </summary>
	float DistToTarg;
	float OldDistToTarg;
	/// <summary>
	/// Previous frame's world/local flag and method, compared in Update to spot a mode switch.
	/// </summary>
	bool OldTransformType;
	int OldMethod;
	/// <summary>
	/// Last selection pose copied onto the handle; a mismatch with Toolset triggers a resync.
	/// </summary>
	Vector3 oPos;
	Quaternion oRot;
	Vector3 oScl;
	public Material OverMat;
	/// <summary>
	/// Shared material of the picked part, put back on release after OverMat highlights it.
	/// </summary>
	Material OriginalMaterial;
	public float SizeDistRatio = 5.5f;
	GameObject GizmoPart;
	/// <summary>
	/// Drag plane through the handle centre with normal transdir; each frame the mouse ray is
	/// intersected with it.
	/// </summary>
	Plane CurPlane;
	/// <summary>
	/// True when one axis part is dragged, so motion is masked by dir down to that axis.
	/// </summary>
	bool SingleDir;
	Ray ray;
	float dist;
	Vector3 transdir;
	/// <summary>
	/// Axis mask with 1 for each axis the picked part's name contains, e.g. (1,0,0) for an X part.
	/// </summary>
	Vector3 dir = Vector3.zero;
	/// <summary>
	/// Handle position, rotation and scale value at drag start; SclOrig is the base that the drag
	/// offset is added to.
	/// </summary>
	Vector3 TransOrig = Vector3.zero;
	Quaternion RotOrig = Quaternion.identity;
	Vector3 SclOrig = Vector3.zero;
	/// <summary>
	/// For move and scale these are the plane hit points at start and now; for rotate, the unit
	/// direction from the hit point to the handle centre in handle space.
	/// </summary>
	Vector3 DragOrig = Vector3.zero;
	Vector3 DragPos = Vector3.zero;
	/// <summary>
	/// Last offset within Toolset.MaxMoveDistance; it is reused when a new offset goes past that
	/// limit.
	/// </summary>
	Vector3 OldOffset = Vector3.zero;
	/// <summary>
	/// Parallel lists indexed like Toolset.Selections: parents before reparenting, transforms
	/// before the change (the undo "before" values), and whether an object already had a collider.
	/// </summary>
	List<Transform> SelectionParents = new List<Transform>();
	List<Vector3> SelectionsOriginPos = new List<Vector3>();
	List<Quaternion> SelectionsOriginRot = new List<Quaternion>();
	List<Vector3> SelectionsOriginScl = new List<Vector3>();
	List<bool> SelectionHasBoxColl = new List<bool>();
	/// <summary>
	/// Group scale value as of the last refresh; TransUpdate divides a typed group scale by it to
	/// get the ratio to apply.
	/// </summary>
	Vector3 GroupScale = Vector3.zero;
	/// <summary>
	/// Each object's local scale when a local group scale drag starts; each frame's scale is
	/// computed from these, not added up.
	/// </summary>
	List<Vector3> localcurgroupscl = new List<Vector3>();
	/// <summary>
	/// Set whenever the handle or mode changes, so Update rewrites the fields from the handle;
	/// Display parses text only while it is false.
	/// </summary>
	bool haschanged;
	/// <summary>
	/// True when more than one object is selected; set during Update's refresh.
	/// </summary>
	bool isgroup;
	/// <summary>
	/// Set when a scale field was edited, so TransUpdate scales group members one by one in local
	/// mode.
	/// </summary>
	bool waseditScaled;
	/// <summary>
	/// True during a local group scale drag, which sets each object's own scale and builds no
	/// scaler.
	/// </summary>
	bool LocalGroupScale = false;
	List<UndoHistory> undohistory = new List<UndoHistory>();
	List<UndoHistory> redohistory = new List<UndoHistory>();
	/// <summary>
	/// Snapshot of one action: the Toolset selection pose plus, per object, its transform after
	/// (Go*) and before (Orig*) the change, in parallel lists.
	/// </summary>
	class UndoHistory {
		public bool SelectionExists;
		public Vector3 SelectionPosition;
		public Quaternion SelectionRotation;
		public Vector3 SelectionScale;
		public List<GameObject> Selections = new List<GameObject>();
		public List<Vector3> GoPos = new List<Vector3>();
		public List<Quaternion> GoRot = new List<Quaternion>();
		public List<Vector3> GoScl = new List<Vector3>();
		public List<Vector3> OrigPos = new List<Vector3>();
		public List<Quaternion> OrigRot = new List<Quaternion>();
		public List<Vector3> OrigScl = new List<Vector3>();
	}
	/// <summary>
	/// Undone is set by Undo and Redo; Update turns it into refreshafterundo a frame later.
	/// </summary>
	bool Undone;
	bool refreshafterundo;
	/// <summary>
	/// Pick raycasts hit only layer 8 (mask 256).
	/// </summary>
	int ColLayerMask = 1 << 8;
	ColliderInfo CI;
	Rigidbody RB;
	public Material SnapGridMat;
	/// <summary>
	/// Plane of the snap grid in handle space: 0 is XZ, 1 is XY, 2 is YZ.
	/// </summary>
	public int griddir = 0;
	
	void Awake() {
		// Registers this component in AssetManager.Resetter.
		AssetManager.Resetter.Add(this);
		DialogueHeight = expandedheight;
	}
	/// <summary>
	/// Drops the selection flag and both histories.
	/// </summary>
	public void Reset() {
		Toolset.SelectionExists = false;
		undohistory.Clear();
		redohistory.Clear();
	}
	/// <summary>
	/// Creates the handle hidden at the selection pose, sets its starting rotation and size, and
	/// fills any empty snap text from the stored numbers.
	/// </summary>
	void Start () {
		gizmoinstance = Instantiate(gizmo, Toolset.SelectionPosition, Toolset.SelectionRotation) as GameObject;
		
		oPos = Toolset.SelectionPosition;
		if (Toolset.TransformWorld) {
			// In world mode the handle stays axis-aligned, whatever the selection's rotation.
			oRot = Quaternion.identity;
		} else {
			oRot = Toolset.SelectionRotation;
		}
		oScl = Toolset.SelectionScale;
		DistToTarg = Vector3.Distance(transform.position, oPos);
		gizmoinstance.transform.position = oPos;
		gizmoinstance.transform.localRotation = oRot;
		// OldDistToTarg starts at 0, so the first size is set unless the camera sits on the
		// selection.
		if (DistToTarg != OldDistToTarg) {
			gizmoinstance.transform.localScale = new Vector3(DistToTarg / SizeDistRatio, DistToTarg / SizeDistRatio, DistToTarg / SizeDistRatio);
		}
		OldDistToTarg = DistToTarg;
		gizmoinstance.active = false;
		Toolset.TransformMethod = 0;
		OldTransformType = Toolset.TransformWorld;
		haschanged = true;
		// The snap texts are seeded only when empty, so values typed earlier are kept.
		if (Toolset.SnapGSizeS == string.Empty) {
			Toolset.SnapGSizeS = Toolset.SnapGSize.ToString(CultureInfo.InvariantCulture);
			Toolset.OSnapGSizeS = Toolset.SnapGSizeS;
		}
		if (Toolset.SnapASizeS == string.Empty) {
			Toolset.SnapASizeS = Toolset.SnapASize.ToString(CultureInfo.InvariantCulture);
			Toolset.OSnapASizeS = Toolset.SnapASizeS;
		}
		if (Toolset.SnapGridSizeS == string.Empty) {
			Toolset.SnapGridSizeS = Toolset.SnapGridSize.ToString();
			Toolset.OSnapGridSizeS = Toolset.SnapGridSizeS;
		}
	}

	/// <summary>
	/// Draws the panel as window 90 under Toolset.ToolTipRect, but only while a selection with
	/// objects exists and the handle is shown.
	/// </summary>
	void OnGUI () {		
		if (!FGUI.LOCKMOUSE || !Toolset.walking) {
			if ((Toolset.SelectionExists) && (!Toolset.walking) && (Toolset.Selections.Count > 0)) {
				if (gizmoinstance.active) {
					GUI.skin = Skin;
					FGUI.SetUp();
					DialogueWidth = Toolset.ToolTipRect.width;
					Toolset.TransformRect = FGUI.Window(90, new Rect(Toolset.ToolTipRect.x, Toolset.ToolTipRect.height, DialogueWidth, DialogueHeight), Display, string.Empty);
				}
			}
		}
	}	
	/// <summary>
	/// Builds the panel each GUI pass, tracks whether a field is being edited, and applies changed
	/// text once editing ends.
	/// </summary>
	void Display(int windowID) {
		bool useupdate = false;
		string gltext = string.Empty;
		string gstext = string.Empty;
		string grtext = string.Empty;
		string boxtext = string.Empty;
		if (Toolset.TransformWorld) {
			grtext = "Rotate Offset";
		} else {
			grtext = "Rotation";
		}
		// Group and world mode labels the scale row "Common Scale", since one value covers every
		// member.
		if (isgroup) {
			gltext = "Transform Group : ";
			boxtext = "Bounding Dimensions";
			if (Toolset.TransformWorld) {
				gstext = "Common Scale";
			} else {
				gstext = "Local Scale";
			}
		} else {
			boxtext = "Dimensions";
			gltext = "Transform Single : ";
			gstext = "Local Scale";
		}
		if (Toolset.TransformWorld) {
			gltext += "World";
		} else {
			gltext += "Local";
		}
		string dimtext = string.Empty;
		// Sizes are rounded to 3 decimals, e.g. 1.23456 shows as 1.235; a single object uses its
		// mesh bounds times its scale value, and one with no MeshFilter shows "Inaccessible".
		if (isgroup) {
			dimtext = "W : " + (Mathf.Round(Toolset.SelectionScale.x * 1000f) / 1000f).ToString() + "m , H : " + (Mathf.Round(Toolset.SelectionScale.y * 1000f) / 1000f).ToString() + "m , D : " + (Mathf.Round(Toolset.SelectionScale.z * 1000f) / 1000f).ToString() + "m";
		} else if (Toolset.Selections[0].GetComponent<MeshFilter>() != null) {
			Mesh SelMesh = Toolset.Selections[0].GetComponent<MeshFilter>().mesh;
			dimtext = "W : " + (Mathf.Round((SelMesh.bounds.size.x * gsx) * 1000f) / 1000f).ToString() + "m , H : " + (Mathf.Round((SelMesh.bounds.size.y * gsy) * 1000f) / 1000f).ToString() + "m , D : " + (Mathf.Round((SelMesh.bounds.size.z * gsz) * 1000f) / 1000f).ToString() + "m";
		} else {
			dimtext = "Inaccessible";
		}
		// Fields become real text fields only while the mouse is over the panel or editing is
		// under way; otherwise labels styled as text fields are drawn, which cannot take focus.
		bool keyenabled = false;
		if (!expandsidebar) {
			GUILayout.BeginHorizontal();
			if (GUILayout.Button(string.Empty, "Expand-None")) {
				DialogueHeight = expandedheight;
				expandsidebar = true;
			}
			GUILayout.Label(gltext);
			GUILayout.FlexibleSpace();
			GUILayout.EndHorizontal();
		} else {
			// The box style is fixed to the window size so that CalcSize returns the panel
			// rectangle used for the hover test.
			GUI.skin.box.fixedWidth = DialogueWidth;
			GUI.skin.box.fixedHeight = DialogueHeight;
			Vector2 BoxInfo = GUI.skin.GetStyle("Box").CalcSize(new GUIContent(string.Empty));
			Rect TPBox = new Rect(0, 0, BoxInfo.x, BoxInfo.y);
			if (TPBox.Contains(Event.current.mousePosition)) {
				keyenabled = true;
			} else {
				keyenabled = false;
			}
			GUILayout.BeginHorizontal();
			if (GUILayout.Button(string.Empty, "Expand-Down")) {
				DialogueHeight = 50;
				expandsidebar = false;
			}
			GUILayout.Label(gltext);
			GUILayout.FlexibleSpace();
			GUILayout.EndHorizontal();
			GUILayout.BeginVertical();
			GUILayout.BeginHorizontal();
			GUILayout.Label(string.Empty, "Label2");
			GUILayout.Label("X", "Label3");
			GUILayout.Label("Y", "Label3");
			GUILayout.Label("Z", "Label3");
			GUILayout.EndHorizontal();
			if (keyenabled || editing) {
				GUILayout.BeginHorizontal();
				GUILayout.Label("Position", "Label2");
				gpxs = GUILayout.TextField(gpxs, 10);
				gpys = GUILayout.TextField(gpys, 10);
				gpzs = GUILayout.TextField(gpzs, 10);
				GUILayout.EndHorizontal();
				GUILayout.BeginHorizontal();
				GUILayout.Label(grtext, "Label2");
				grxs = GUILayout.TextField(grxs, 10);
				grys = GUILayout.TextField(grys, 10);
				grzs = GUILayout.TextField(grzs, 10);
				GUILayout.EndHorizontal();
				// Objects tagged EditableLight get no scale row, and their scale is reset to one
				// elsewhere.
				if (!isgroup && Toolset.Selections[0].tag.Contains("EditableLight")) {
				} else {
					GUILayout.BeginHorizontal();
					GUILayout.Label(gstext, "Label2");
					gsxs = GUILayout.TextField(gsxs, 10);
					gsys = GUILayout.TextField(gsys, 10);
					gszs = GUILayout.TextField(gszs, 10);
					GUILayout.EndHorizontal();
				}
			} else {
				GUILayout.BeginHorizontal();
				GUILayout.Label("Position", "Label2");
				GUILayout.Label(gpxs, GUI.skin.GetStyle("TextField"));
				GUILayout.Label(gpys, GUI.skin.GetStyle("TextField"));
				GUILayout.Label(gpzs, GUI.skin.GetStyle("TextField"));
				GUILayout.EndHorizontal();
				GUILayout.BeginHorizontal();
				GUILayout.Label(grtext, "Label2");
				GUILayout.Label(grxs, GUI.skin.GetStyle("TextField"));
				GUILayout.Label(grys, GUI.skin.GetStyle("TextField"));
				GUILayout.Label(grzs, GUI.skin.GetStyle("TextField"));
				GUILayout.EndHorizontal();
				if (isgroup || !Toolset.Selections[0].tag.Contains("EditableLight")) {
					GUILayout.BeginHorizontal();
					GUILayout.Label(gstext, "Label2");
					GUILayout.Label(gsxs, GUI.skin.GetStyle("TextField"));
					GUILayout.Label(gsys, GUI.skin.GetStyle("TextField"));
					GUILayout.Label(gszs, GUI.skin.GetStyle("TextField"));
					GUILayout.EndHorizontal();				
				}
			}
			GUILayout.BeginHorizontal();
			GUILayout.Label(boxtext);
			GUILayout.EndHorizontal();
			GUILayout.BeginHorizontal();
			GUILayout.Label(dimtext, "LabelAcross");
			GUILayout.EndHorizontal();
			string snaptext = string.Empty;
			// Local mode offers no World snap (type 1): it is forced to 0, and the button toggles
			// between 0 and 2.
			if (!Toolset.TransformWorld) {
				if (Toolset.SnapType == 1) {
					Toolset.SnapType = 0;
				}
				if (Toolset.SnapType == 0) {
					snaptext = "Local";
				}
				if (Toolset.SnapType == 2) {
					snaptext = "Collision";
				}
				GUILayout.BeginHorizontal();
				GUILayout.Label("Snap Settings : " + Toolset.SnapStatus);
				if(GUILayout.Button(snaptext)) {
					if (Toolset.SnapType == 0) {
						Toolset.SnapType = 2;
					} else {
						Toolset.SnapType = 0;
					}
				}
				GUILayout.EndHorizontal();
			} else {
				// World mode cycles the snap type 0 → 1 → 2 → 0.
				if (Toolset.SnapType == 0) {
					snaptext = "World+Offset";
				}
				if (Toolset.SnapType == 1) {
					snaptext = "World";
				}
				if (Toolset.SnapType == 2) {
					snaptext = "Collision";
				}
				GUILayout.BeginHorizontal();
				GUILayout.Label("Snap Settings : " + Toolset.SnapStatus);
				if(GUILayout.Button(snaptext)) {
					Toolset.SnapType++;
					if (Toolset.SnapType > 2) {
						Toolset.SnapType = 0;
					}
				}
				GUILayout.EndHorizontal();					
			}
			if (keyenabled || editing) {
				GUILayout.BeginHorizontal();
				GUILayout.Label("Grid Space", "SmallLabelAcross");
				Toolset.SnapGSizeS = GUILayout.TextField(Toolset.SnapGSizeS, 10);
				GUILayout.Label("Snap Angle", "SmallLabelAcross");
				Toolset.SnapASizeS = GUILayout.TextField(Toolset.SnapASizeS, 10);
				GUILayout.EndHorizontal();
				GUILayout.BeginHorizontal();
				GUILayout.Label("Grid Size", "SmallLabelAcross");
				Toolset.SnapGridSizeS = GUILayout.TextField(Toolset.SnapGridSizeS, 10);
				GUILayout.FlexibleSpace();
				Toolset.ShowSnapGrid = GUILayout.Toggle(Toolset.ShowSnapGrid, "Show Grid");
				GUILayout.EndHorizontal();
			} else {
				GUILayout.BeginHorizontal();
				GUILayout.Label("Grid Space", "SmallLabelAcross");
				GUILayout.Label(Toolset.SnapGSizeS, GUI.skin.GetStyle("TextField"));
				GUILayout.Label("Snap Angle", "SmallLabelAcross");
				GUILayout.Label(Toolset.SnapASizeS, GUI.skin.GetStyle("TextField"));
				GUILayout.EndHorizontal();
				GUILayout.BeginHorizontal();
				GUILayout.Label("Grid Size", "SmallLabelAcross");
				GUILayout.Label(Toolset.SnapGridSizeS, GUI.skin.GetStyle("TextField"));
				GUILayout.FlexibleSpace();
				Toolset.ShowSnapGrid = GUILayout.Toggle(Toolset.ShowSnapGrid, "Show Grid");
				GUILayout.EndHorizontal();
			}
			GUILayout.FlexibleSpace();
			GUILayout.EndVertical();
		}
		// Editing starts when a field takes focus with the mouse inside the panel. It ends on
		// Enter, on a click outside the panel, or when focus is lost or moves to another control.
		if (!editing && (GUIUtility.keyboardControl != 0) && (keyenabled)) {
			editing = true;
			editcontrol = GUIUtility.keyboardControl;
		} else if (editing) {
			if ((Input.GetKeyDown(KeyCode.Return)) || (Input.GetKeyDown(KeyCode.KeypadEnter))) {
				editing = false;
				GUIUtility.keyboardControl = 0;
				editcontrol = 0;
			}
			if ((Input.GetMouseButtonDown(0)) || (Input.GetMouseButtonDown(1))) {
				if (!keyenabled) {
					editing = false;
					GUIUtility.keyboardControl = 0;
					editcontrol = 0;
				}
			}
			if ((GUIUtility.keyboardControl == 0) || (GUIUtility.keyboardControl != editcontrol)) {
				editing = false;
				GUIUtility.keyboardControl = 0;
				editcontrol = 0;
			}
		}
		// Typed text is applied only once editing has ended and no refresh is pending, so partly
		// typed values are never parsed.
		if (!editing && !haschanged) {
			try {
				// Text that does not parse is left out, as empty text is, so the other fields
				// still apply. The fields read and write '.' as the decimal point in any locale,
				// as the filters below keep no other.
				float f;
				int n;
				if (Toolset.SnapGSizeS != Toolset.OSnapGSizeS) {
					// Characters other than digits and '.' are stripped; a string left empty, just
					// "." or with several dots reverts to the last accepted text.
					Toolset.SnapGSizeS = Regex.Replace(Toolset.SnapGSizeS, "[^0-9.]", string.Empty);
					if (Toolset.SnapGSizeS != string.Empty && Toolset.SnapGSizeS != "." && float.TryParse(Toolset.SnapGSizeS, NumberStyles.Float, CultureInfo.InvariantCulture, out f)) {
						Toolset.SnapGSize = f;
						// For example, "25" clamps to 20 and "0.00049" rounds to 0; both the
						// number and the text are stored, with matching o-text.
						Toolset.SnapGSize = Mathf.Clamp(Toolset.SnapGSize, 0.001f, 20f);
						Toolset.SnapGSize = Mathf.Round(Toolset.SnapGSize * 1000f) / 1000f;
						Toolset.SnapGSizeS = Toolset.SnapGSize.ToString(CultureInfo.InvariantCulture);
						Toolset.OSnapGSizeS = Toolset.SnapGSizeS;
					} else {
						Toolset.SnapGSizeS = Toolset.OSnapGSizeS;
					}
				}
				if (Toolset.SnapASizeS != Toolset.OSnapASizeS) {
					Toolset.SnapASizeS = Regex.Replace(Toolset.SnapASizeS, "[^0-9.]", string.Empty);
					if (Toolset.SnapASizeS != string.Empty && Toolset.SnapASizeS != "." && float.TryParse(Toolset.SnapASizeS, NumberStyles.Float, CultureInfo.InvariantCulture, out f)) {
						Toolset.SnapASize = f;
						// Snap angle is kept between 0.01 and 90 degrees, rounded to 3 decimals.
						Toolset.SnapASize = Mathf.Clamp(Toolset.SnapASize, 0.01f, 90f);
						Toolset.SnapASize = Mathf.Round(Toolset.SnapASize * 1000f) / 1000f;
						Toolset.SnapASizeS = Toolset.SnapASize.ToString(CultureInfo.InvariantCulture);
						Toolset.OSnapASizeS = Toolset.SnapASizeS;
					} else {
						Toolset.SnapASizeS = Toolset.OSnapASizeS;
					}
				}
				if (Toolset.SnapGridSizeS != Toolset.OSnapGridSizeS) {
					// Only digits are kept, and the count is clamped to 1..50, e.g. "0" becomes 1.
					Toolset.SnapGridSizeS = Regex.Replace(Toolset.SnapGridSizeS, "[^0-9]", string.Empty);
					if (Toolset.SnapGridSizeS != string.Empty && int.TryParse(Toolset.SnapGridSizeS, out n)) {
						Toolset.SnapGridSize = n;
						Toolset.SnapGridSize = Mathf.Clamp(Toolset.SnapGridSize, 1, 50);
						Toolset.SnapGridSizeS = Toolset.SnapGridSize.ToString();
						Toolset.OSnapGridSizeS = Toolset.SnapGridSizeS;
					} else {
						Toolset.SnapGridSizeS = Toolset.OSnapGridSizeS;
					}
				}
				// Position text keeps digits, '.' and '-', and is clamped to ±50 and rounded to 3
				// decimals, e.g. "12.34567" gives 12.346; TransUpdate later rewrites the text
				// itself.
				if (gpxs != ogpxs) {
					gpxs = Regex.Replace(gpxs, "[^0-9.-]", string.Empty);
					if (gpxs != string.Empty && gpxs != "." && float.TryParse(gpxs, NumberStyles.Float, CultureInfo.InvariantCulture, out f)) {
						gpx = f;
						gpx = Mathf.Clamp(gpx, -50f, 50f);
						gpx = Mathf.Round(gpx * 1000f) / 1000f;
						useupdate = true;
					}
				}
				if (gpys != ogpys) {
					gpys = Regex.Replace(gpys, "[^0-9.-]", string.Empty);
					if (gpys != string.Empty && gpys != "." && float.TryParse(gpys, NumberStyles.Float, CultureInfo.InvariantCulture, out f)) {
						gpy = f;
						gpy = Mathf.Clamp(gpy, -50f, 50f);
						gpy = Mathf.Round(gpy * 1000f) / 1000f;
						useupdate = true;
					}
				}
				if (gpzs != ogpzs) {
					gpzs = Regex.Replace(gpzs, "[^0-9.-]", string.Empty);
					if (gpzs != string.Empty && gpzs != "." && float.TryParse(gpzs, NumberStyles.Float, CultureInfo.InvariantCulture, out f)) {
						gpz = f;
						gpz = Mathf.Clamp(gpz, -50f, 50f);
						gpz = Mathf.Round(gpz * 1000f) / 1000f;
						useupdate = true;
					}
				}
				// Rotation fields are clamped to ±360 degrees.
				if (grxs != ogrxs) {
					grxs = Regex.Replace(grxs, "[^0-9.-]", string.Empty);
					if (grxs != string.Empty && grxs != "." && float.TryParse(grxs, NumberStyles.Float, CultureInfo.InvariantCulture, out f)) {
						grx = f;
						grx = Mathf.Clamp(grx, -360f, 360f);
						grx = Mathf.Round(grx * 1000f) / 1000f;
						useupdate = true;
					}
				}
				if (grys != ogrys) {
					grys = Regex.Replace(grys, "[^0-9.-]", string.Empty);
					if (grys != string.Empty && grys != "." && float.TryParse(grys, NumberStyles.Float, CultureInfo.InvariantCulture, out f)) {
						gry = f;
						gry = Mathf.Clamp(gry, -360f, 360f);
						gry = Mathf.Round(gry * 1000f) / 1000f;
						useupdate = true;
					}
				}
				if (grzs != ogrzs) {
					grzs = Regex.Replace(grzs, "[^0-9.-]", string.Empty);
					if (grzs != string.Empty && grzs != "." && float.TryParse(grzs, NumberStyles.Float, CultureInfo.InvariantCulture, out f)) {
						grz = f;
						grz = Mathf.Clamp(grz, -360f, 360f);							
						grz = Mathf.Round(grz * 1000f) / 1000f;
						useupdate = true;
					}
				}
				if (gsxs != ogsxs) {
					gsxs = Regex.Replace(gsxs, "[^0-9.-]", string.Empty);
					if (gsxs != string.Empty && gsxs != "." && float.TryParse(gsxs, NumberStyles.Float, CultureInfo.InvariantCulture, out f)) {
						gsx = f;
						// A typed 0 becomes 0.01 before clamping, and waseditScaled steers group
						// edits to per-object scaling.
						if (gsx == 0f) {
							gsx = 0.01f;
						}
						gsx = Mathf.Clamp(gsx, -50f, 50f);
						gsx = Mathf.Round(gsx * 1000f) / 1000f;
						useupdate = true;
						waseditScaled = true;
					}
				}
				if (gsys != ogsys) {
					gsys = Regex.Replace(gsys, "[^0-9.-]", string.Empty);
					if (gsys != string.Empty && gsys != "." && float.TryParse(gsys, NumberStyles.Float, CultureInfo.InvariantCulture, out f)) {
						gsy = f;
						if (gsy == 0f) {
							gsy = 0.01f;
						}
						gsy = Mathf.Clamp(gsy, -50f, 50f);
						gsy = Mathf.Round(gsy * 1000f) / 1000f;				
						useupdate = true;
						waseditScaled = true;
					}
				}
				if (gszs != ogszs) {
					gszs = Regex.Replace(gszs, "[^0-9.-]", string.Empty);
					if (gszs != string.Empty && gszs != "." && float.TryParse(gszs, NumberStyles.Float, CultureInfo.InvariantCulture, out f)) {
						gsz = f;
						if (gsz == 0f) {
							gsz = 0.01f;
						}
						gsz = Mathf.Clamp(gsz, -50f, 50f);
						gsz = Mathf.Round(gsz * 1000f) / 1000f;						
						useupdate = true;
						waseditScaled = true;
					}
				}
				// Nothing is applied during a drag, since the drag already owns the handle and the
				// scaler.
				if (useupdate && !Toolset.TransformDragging) {
					TransUpdate();
				}
			}
			catch {}
		}
	}
	/// <summary>
	/// Applies the typed values to the selection, records an undo entry, and rewrites every field
	/// from the applied numbers.
	/// </summary>
	void TransUpdate() {
		// Current transforms become the undo "before" values that RecordUndo reads.
		SelectionsOriginPos.Clear();
		SelectionsOriginRot.Clear();
		SelectionsOriginScl.Clear();
		for (int i = 0; i < Toolset.Selections.Count; i++) {
			SelectionsOriginPos.Add(Toolset.Selections[i].transform.position);
			SelectionsOriginRot.Add(Toolset.Selections[i].transform.rotation);
			SelectionsOriginScl.Add(Toolset.Selections[i].transform.localScale);
		}
		SelectionParents.Clear();
		// The scaler is placed at the handle pose before any field is applied.
		scaler = new GameObject("scaler");
		scaler.transform.position = gizmoinstance.transform.position;
		scaler.transform.rotation = gizmoinstance.transform.rotation;
		int ii = 0;
		// Local group scale edit: each object's local scale is multiplied by the new/old ratio,
		// e.g. GroupScale.x 1 and gsx 2 double every object's x scale.
		if (isgroup && !Toolset.TransformWorld && waseditScaled) {
			bool areporphans = false;
			List<GameObject> Orphans = new List<GameObject>();
			for (ii = 0; ii < Toolset.Selections.Count; ii++) {
				GameObject selgo = Toolset.Selections[ii];
				Vector3 curscl = selgo.transform.localScale;
				selgo.transform.localScale = new Vector3(curscl.x * (gsx / GroupScale.x), curscl.y * (gsy / GroupScale.y), curscl.z * (gsz / GroupScale.z));
				if (selgo.tag.Contains("EditableLight")) {
					selgo.transform.localScale = Vector3.one;
				}
				// Objects tagged FController keep a fixed 0.1 scale, and their parents are
				// messaged after the loop.
				if (selgo.tag == "FController") {
					selgo.transform.localScale = new Vector3(0.1f,0.1f,0.1f);
					areporphans = true;
					if (!Orphans.Contains(selgo.transform.parent.gameObject)) {
						Orphans.Add(selgo.transform.parent.gameObject);
					}
				}
			}
			if ((areporphans) && (waseditScaled) && (isgroup)) {
				foreach(GameObject o in Orphans) {
					o.SendMessage("RestoreLastPositions", SendMessageOptions.DontRequireReceiver);
				}
			} else {
				foreach(GameObject o in Orphans) {
					o.gameObject.SendMessage("RecordPrefabPositions", SendMessageOptions.DontRequireReceiver);
				}
			}
			// Cleared once the check above has read it.
			waseditScaled = false;
		} else {
			// Other edits start the scaler at the old scale, so reparenting keeps each object's
			// world size. Setting the typed pose and scale then moves, turns and scales them all
			// about the handle.
			if (isgroup) {
				scaler.transform.localScale = GroupScale;
			} else {
				scaler.transform.localScale = new Vector3(ogsx, ogsy, ogsz);
			}
			foreach (GameObject child in Toolset.Selections) {
				SelectionParents.Add(child.transform.parent);
				child.transform.parent = scaler.transform;
			}
			gizmoinstance.transform.position = new Vector3(gpx, gpy, gpz);
			scaler.transform.position = new Vector3(gpx, gpy, gpz);
			gizmoinstance.transform.eulerAngles = new Vector3(grx, gry, grz);
			scaler.transform.eulerAngles = new Vector3(grx, gry, grz);
			scaler.transform.localScale = new Vector3(gsx, gsy, gsz);
			ii = 0;
			bool areporphans = false;
			List<int> Orphans = new List<int>();
			// Restores each original parent in selection order, matching the indices in
			// SelectionParents.
			foreach (GameObject child in Toolset.Selections) {
				child.transform.parent = SelectionParents[ii];
				if (child.tag.Contains("EditableLight")) {
					child.transform.localScale = Vector3.one;
				}
				if (child.tag == "FController") {
					child.transform.localScale = new Vector3(0.1f,0.1f,0.1f);
					areporphans = true;
					if (!Orphans.Contains(ii)) {
						Orphans.Add(ii);
					}
				}
				ii++;
			}
			// Parents get RestoreLastPositions only after a group scale edit; otherwise they are
			// told to RecordPrefabPositions.
			if ((areporphans) && (waseditScaled) && (isgroup)) {
				foreach(int i in Orphans) {
					SelectionParents[i].gameObject.SendMessage("RestoreLastPositions", SendMessageOptions.DontRequireReceiver);
				}
			} else {
				foreach(int i in Orphans) {
					SelectionParents[i].gameObject.SendMessage("RecordPrefabPositions", SendMessageOptions.DontRequireReceiver);
				}
			}
		}
		// The refresh flag and the undo entry come before the text rewrite; syncing the o-text
		// stops Display from parsing the same values again.
		Toolset.SelectionRefresh = true;
		RecordUndo();
		gpxs = gpx.ToString(CultureInfo.InvariantCulture);
		gpys = gpy.ToString(CultureInfo.InvariantCulture);
		gpzs = gpz.ToString(CultureInfo.InvariantCulture);
		grxs = grx.ToString(CultureInfo.InvariantCulture);
		grys = gry.ToString(CultureInfo.InvariantCulture);
		grzs = grz.ToString(CultureInfo.InvariantCulture);
		gsxs = gsx.ToString(CultureInfo.InvariantCulture);
		gsys = gsy.ToString(CultureInfo.InvariantCulture);
		gszs = gsz.ToString(CultureInfo.InvariantCulture);
		ogpxs = gpxs;
		ogpys = gpys;
		ogpzs = gpzs;
		ogrxs = grxs;
		ogrys = grys;
		ogrzs = grzs;
		ogsxs = gsxs;
		ogsys = gsys;
		ogszs = gszs;
		Destroy(scaler);
		haschanged = true;
	}
	/// <summary>
	/// Each frame it shows or hides the handle, keeps it on the selection, refreshes the fields,
	/// starts a drag on a click on a handle part, and applies the drag until the mouse is released.
	/// </summary>
	void Update () {
		if (!FGUI.LOCKMOUSE && !Toolset.walking) {
			if ((Toolset.SelectionExists) && (!Toolset.walking) && (!Toolset.Drawing)) {
				// When a selection first appears the handle is shown in move mode (method 1).
				if (!gizmoinstance.active) {
					gizmoinstance.active = true;
					haschanged = true;
					Toolset.TransformMethod = 1;
				}
				// Resync the handle when the selection pose, mode or method changed. World mode
				// without a drag uses the selection rotation only for scaling; rotating or scaling
				// otherwise, and local mode, use the selection rotation; any other case uses
				// identity.
				if ((oPos != Toolset.SelectionPosition) || (oRot != Toolset.SelectionRotation) || (oScl != Toolset.SelectionScale) || (OldTransformType != Toolset.TransformWorld) || (OldMethod != Toolset.TransformMethod)) {
					if (OldTransformType != Toolset.TransformWorld) {
						haschanged = true;
					}
					oPos = Toolset.SelectionPosition;
					if ((Toolset.TransformWorld) && (!Toolset.TransformDragging)) {
						if (Toolset.TransformMethod == 3) {
							oRot = Toolset.SelectionRotation;
						} else {
							oRot = Quaternion.identity;
						}
					} else if (Toolset.TransformMethod > 1) {
						oRot = Toolset.SelectionRotation;
					} else if (!Toolset.TransformWorld) {
						oRot = Toolset.SelectionRotation;
					} else {
						oRot = Quaternion.identity;
					}
					OldTransformType = Toolset.TransformWorld;
					oScl = Toolset.SelectionScale;
					gizmoinstance.transform.position = oPos;
					gizmoinstance.transform.rotation = oRot;
				}
				// Refresh the g-values and their text from the handle after any change, a new
				// selection, or an undo a frame earlier.
				if ((haschanged) || (Toolset.SelectionChanged) || (refreshafterundo)) {
					refreshafterundo = false;
					gpx = gizmoinstance.transform.position.x;
					gpy = gizmoinstance.transform.position.y;
					gpz = gizmoinstance.transform.position.z;
					grx = gizmoinstance.transform.eulerAngles.x;
					gry = gizmoinstance.transform.eulerAngles.y;
					grz = gizmoinstance.transform.eulerAngles.z;
					if (Toolset.Selections.Count > 1) {
						// A new group starts at scale 1; otherwise the current group value becomes
						// GroupScale, the divisor for the next typed scale.
						if (Toolset.SelectionChanged) {
							isgroup = true;
							GroupScale = Vector3.one;
							gsx = 1f; gsy = 1f; gsz = 1f; ogsx = 1f; ogsy = 1f; ogsz = 1f;
						} else {
							GroupScale = new Vector3(gsx, gsy, gsz);
						}
					} else {
						isgroup = false;
						if (Toolset.Selections.Count > 0) {
							// During a scale drag a single object sits under the scaler, so it is
							// moved back to its stored parent for a moment to read its real local
							// scale.
							if ((Toolset.Selections[0].transform.parent.name == "scaler") && (Toolset.TransformMethod == 3)) {
								Transform ParentMem = Toolset.Selections[0].transform.parent;
								Toolset.Selections[0].transform.parent = SelectionParents[0];
								gsx = Toolset.Selections[0].transform.localScale.x;
								gsy = Toolset.Selections[0].transform.localScale.y;
								gsz = Toolset.Selections[0].transform.localScale.z;
								Toolset.Selections[0].transform.parent = ParentMem;
							} else {
								gsx = Toolset.Selections[0].transform.localScale.x;
								gsy = Toolset.Selections[0].transform.localScale.y;
								gsz = Toolset.Selections[0].transform.localScale.z;
							}
							ogsx = gsx; ogsy = gsy; ogsz = gsz;
						}
					}
					gpxs = (Mathf.Round(gpx * 1000f) / 1000f).ToString(CultureInfo.InvariantCulture);
					gpys = (Mathf.Round(gpy * 1000f) / 1000f).ToString(CultureInfo.InvariantCulture);
					gpzs = (Mathf.Round(gpz * 1000f) / 1000f).ToString(CultureInfo.InvariantCulture);
					grxs = (Mathf.Round(grx * 1000f) / 1000f).ToString(CultureInfo.InvariantCulture);
					grys = (Mathf.Round(gry * 1000f) / 1000f).ToString(CultureInfo.InvariantCulture);
					grzs = (Mathf.Round(grz * 1000f) / 1000f).ToString(CultureInfo.InvariantCulture);
					gsxs = (Mathf.Round(gsx * 1000f) / 1000f).ToString(CultureInfo.InvariantCulture);
					gsys = (Mathf.Round(gsy * 1000f) / 1000f).ToString(CultureInfo.InvariantCulture);
					gszs = (Mathf.Round(gsz * 1000f) / 1000f).ToString(CultureInfo.InvariantCulture);
					ogpxs = gpxs;
					ogpys = gpys;
					ogpzs = gpzs;
					ogrxs = grxs;
					ogrys = grys;
					ogrzs = grzs;
					ogsxs = gsxs;
					ogsys = gsys;
					ogszs = gszs;
					haschanged = false;
					Toolset.SelectionChanged = false;
				}
				if (Undone) {
					Undone = false;
					refreshafterundo = true;
				}
				// Resizes the handle with camera distance so it keeps a steady size on screen.
				DistToTarg = Vector3.Distance(transform.position, oPos);
				if (DistToTarg != OldDistToTarg) {
					gizmoinstance.transform.localScale = new Vector3(DistToTarg / SizeDistRatio, DistToTarg / SizeDistRatio, DistToTarg / SizeDistRatio);
				}
				OldDistToTarg = DistToTarg;
				RaycastHit MainHit;			
				// A left click not over the panel and not already dragging picks a handle part on
				// layer 8, highlights it, and records the start transforms.
				if (Input.GetMouseButtonDown(0) && !Toolset.TransformDragging && !Toolset.OverPanel) { 
					if (Physics.Raycast(GetComponent<Camera>().ScreenPointToRay(Input.mousePosition), out MainHit, Mathf.Infinity, ColLayerMask)) {			
						GizmoPart = MainHit.transform.gameObject;
						OriginalMaterial = GizmoPart.renderer.sharedMaterial;
						GizmoPart.renderer.sharedMaterial = OverMat;
						Toolset.TransformDragging = true;
						SelectionsOriginPos.Clear();
						SelectionsOriginRot.Clear();
						SelectionsOriginScl.Clear();
						foreach (GameObject child in Toolset.Selections) {
							SelectionsOriginPos.Add(child.transform.position);
							SelectionsOriginRot.Add(child.transform.rotation);
							SelectionsOriginScl.Add(child.transform.localScale);
						}
						// transdir first points toward the camera, so a centre drag moves in a
						// plane facing the view.
						if (Toolset.TransformMethod == 1) {		//Move		
							transdir = (transform.position - gizmoinstance.transform.position).normalized;
							SingleDir = false;
							if (GizmoPart.name.Contains("Center")) {
								griddir = 0;
							} else {
								int x = GizmoPart.name.Contains("Xaxis") ? 1 : 0;
								int y = GizmoPart.name.Contains("Yaxis") ? 1 : 0;
								int z = GizmoPart.name.Contains("Zaxis") ? 1 : 0;
								// A two-axis part uses the missing axis as the plane normal, e.g.
								// an X+Y part has z == 0 and so moves in the XY plane with griddir
								// 1.
								if (x + y + z > 1) {
									if (z == 0) {
										transdir = gizmoinstance.transform.forward;
										griddir = 1;
									}
									if (x == 0) {
										transdir = gizmoinstance.transform.right;
										griddir = 2;
									}
									if (y == 0) {
										transdir = gizmoinstance.transform.up;
										griddir = 0;
									}
								} else {
									// A single axis gets a plane holding that axis, with the
									// normal chosen between the other two by comparing camera
									// distances to points 2 units along each. For example, X with
									// the up point farther than the forward point uses the forward
									// normal.
									SingleDir = true;
									float xx = Vector3.Distance(transform.position, gizmoinstance.transform.TransformPoint(Vector3.right * 2f));
									float yy = Vector3.Distance(transform.position, gizmoinstance.transform.TransformPoint(Vector3.up * 2f));
									float zz = Vector3.Distance(transform.position, gizmoinstance.transform.TransformPoint(Vector3.forward * 2f));
									if (x > 0) {
										if (yy > zz) {
											transdir = gizmoinstance.transform.forward;
											griddir = 1;
										}
										else {
											transdir = gizmoinstance.transform.up;
											griddir = 0;
										}
									}
									if (y > 0) {
										if (xx > zz) {
											transdir = gizmoinstance.transform.forward;
											griddir = 1;
										}
										else {
											transdir = gizmoinstance.transform.right;
											griddir = 2;
										}
									}
									if (z > 0) {
										if (yy > xx) {
											transdir = gizmoinstance.transform.right;
											griddir = 2;
										}
										else {
											transdir = gizmoinstance.transform.up;
											griddir = 0;
										}
									}
									dir = new Vector3(x, y, z);
								}
							}
							dragdummy = new GameObject("DragDummy");
							dragdummy.transform.position = gizmoinstance.transform.position;
							dragdummy.transform.rotation = gizmoinstance.transform.rotation;
							dragchild = new GameObject("DragChild");
							dragchild.transform.parent = dragdummy.transform;
							dragchild.transform.localPosition = Vector3.zero;
							dragchild.transform.localRotation = Quaternion.identity;
							CurPlane = new Plane(transdir, gizmoinstance.transform.position);
							ray = GetComponent<Camera>().ScreenPointToRay(Input.mousePosition);
							// If the ray runs parallel to the plane, DragOrig keeps its previous
							// value.
							if(CurPlane.Raycast(ray, out dist)) {
								DragOrig = ray.GetPoint(dist);
							}
							
							TransOrig = gizmoinstance.transform.position;
							SelectionParents.Clear();
							SelectionHasBoxColl.Clear();						
							// Selected objects are reparented to a unit-scale scaler at the handle
							// pose.
							scaler = new GameObject("scaler");
							scaler.transform.position = gizmoinstance.transform.position;
							scaler.transform.rotation = gizmoinstance.transform.rotation;
							scaler.transform.localScale = Vector3.one;
							foreach (GameObject child in Toolset.Selections) {
								SelectionParents.Add(child.transform.parent);
								child.transform.parent = scaler.transform;
								// Collision snap gives a temporary BoxCollider to each object
								// lacking a box, sphere or capsule collider, and notes which ones
								// so release can remove it.
								if ((Toolset.SnapType == 2) && (Toolset.SnapOn)) {
									if ((child.GetComponent<BoxCollider>() != null) || (child.GetComponent<SphereCollider>() != null) || (child.GetComponent<CapsuleCollider>() != null)) {
										SelectionHasBoxColl.Add(true);
									} else {
										child.AddComponent<BoxCollider>();
										SelectionHasBoxColl.Add(false);
									}
								}
							}
							// The scaler gets CI and a non-kinematic Rigidbody with no gravity,
							// continuous dynamic detection and mass 10; a move also freezes its
							// rotation.
							if ((Toolset.SnapType == 2) && (Toolset.SnapOn)) {
								CI = scaler.AddComponent<ColliderInfo>();
								RB = scaler.AddComponent<Rigidbody>();
								RB.isKinematic = false;
								RB.freezeRotation = true;
								RB.useGravity = false;
								RB.collisionDetectionMode = CollisionDetectionMode.ContinuousDynamic;
								RB.mass = 10;
							}
						}
						// Rotate: the centre part spins about the view direction; an axis part
						// spins about that handle axis.
						if (Toolset.TransformMethod == 2) {		//Rotate
							dragdummy = new GameObject("DragDummy");
							dragdummy.transform.position = gizmoinstance.transform.position;
							dragdummy.transform.rotation = gizmoinstance.transform.rotation;
							dragchild = new GameObject("DragChild");
							dragchild.transform.parent = dragdummy.transform;
							dragchild.transform.position = Vector3.zero;
							dragchild.transform.rotation = Quaternion.identity;
							if (GizmoPart.name.Contains("Center")) {
								SingleDir = false;
								transdir = (transform.position - gizmoinstance.transform.position).normalized;
								griddir = 0;
							} else {
								SingleDir = true;							
								int x = GizmoPart.name.Contains("Xaxis") ? 1 : 0;
								int y = GizmoPart.name.Contains("Yaxis") ? 1 : 0;
								int z = GizmoPart.name.Contains("Zaxis") ? 1 : 0;						
								// When a name holds several axes, the later checks win: Y over X
								// over Z.
								if (z == 1) { transdir = dragdummy.transform.forward; griddir = 1;}
								if (x == 1) { transdir = dragdummy.transform.right; griddir = 2;}
								if (y == 1) { transdir = dragdummy.transform.up; griddir = 0;}
							}
							CurPlane = new Plane(transdir, gizmoinstance.transform.position);
							ray = GetComponent<Camera>().ScreenPointToRay(Input.mousePosition);
							// dragchild is placed at the hit, and its handle-local direction to
							// the centre becomes the start vector.
							if(CurPlane.Raycast(ray, out dist)) {
								dragchild.transform.position = ray.GetPoint(dist);
								DragOrig = (Vector3.zero - dragchild.transform.localPosition).normalized;
							}
							RotOrig = gizmoinstance.transform.rotation;
							SelectionParents.Clear();
							SelectionHasBoxColl.Clear();						
							scaler = new GameObject("scaler");
							scaler.transform.position = gizmoinstance.transform.position;
							scaler.transform.rotation = gizmoinstance.transform.rotation;
							scaler.transform.localScale = Vector3.one;					
							foreach (GameObject child in Toolset.Selections) {
								SelectionParents.Add(child.transform.parent);
								child.transform.parent = scaler.transform;
								if ((Toolset.SnapType == 2) && (Toolset.SnapOn)) {
									if ((child.GetComponent<BoxCollider>() != null) || (child.GetComponent<SphereCollider>() != null) || (child.GetComponent<CapsuleCollider>() != null)) {
										SelectionHasBoxColl.Add(true);
									} else {
										child.AddComponent<BoxCollider>();
										SelectionHasBoxColl.Add(false);
									}
								}
							}
							if ((Toolset.SnapType == 2) && (Toolset.SnapOn)) {
								CI = scaler.AddComponent<ColliderInfo>();
								RB = scaler.AddComponent<Rigidbody>();
								RB.isKinematic = false;
								RB.useGravity = false;
								RB.collisionDetectionMode = CollisionDetectionMode.ContinuousDynamic;
								RB.mass = 10;
							}
						}
						// Scale: the centre part scales all three axes, and since every axis is
						// set, no two-axis branch applies and the plane keeps facing the camera.
						if (Toolset.TransformMethod == 3) {		//Scaling
							SingleDir = false;
							int x,y,z;
							if (GizmoPart.name.Contains("Center")) {
								x = 1; y = 1; z = 1; transdir = (transform.position - gizmoinstance.transform.position).normalized;
							} else {
								x = GizmoPart.name.Contains("Xaxis") ? 1 : 0;
								y = GizmoPart.name.Contains("Yaxis") ? 1 : 0;
								z = GizmoPart.name.Contains("Zaxis") ? 1 : 0;
							}
							if (x + y + z > 1) {
								if (z == 0) {
									transdir = gizmoinstance.transform.forward;
								}
								if (x == 0) {
									transdir = gizmoinstance.transform.right;
								}
								if (y == 0) {
									transdir = gizmoinstance.transform.up;
								}
							} else {
								SingleDir = true;
								float xx = Vector3.Distance(transform.position, gizmoinstance.transform.TransformPoint(Vector3.right * 2f));
								float yy = Vector3.Distance(transform.position, gizmoinstance.transform.TransformPoint(Vector3.up * 2f));
								float zz = Vector3.Distance(transform.position, gizmoinstance.transform.TransformPoint(Vector3.forward * 2f));
								if (x > 0) {
									if (yy > zz) {
										transdir = gizmoinstance.transform.forward;
									}
									else {
										transdir = gizmoinstance.transform.up;
									}
								}
								if (y > 0) {
									if (xx > zz) {
										transdir = gizmoinstance.transform.forward;
									}
									else {
										transdir = gizmoinstance.transform.right;
									}
								}
								if (z > 0) {
									if (yy > xx) {
										transdir = gizmoinstance.transform.right;
									}
									else {
										transdir = gizmoinstance.transform.up;
									}
								}								
							}
							dir = new Vector3(x, y, z);
							dragdummy = new GameObject("DragDummy");
							dragdummy.transform.position = gizmoinstance.transform.position;
							dragdummy.transform.rotation = gizmoinstance.transform.rotation;
							dragchild = new GameObject("DragChild");
							dragchild.transform.parent = dragdummy.transform;
							dragchild.transform.localPosition = Vector3.zero;
							dragchild.transform.localRotation = Quaternion.identity;
							CurPlane = new Plane(transdir, gizmoinstance.transform.position);
							ray = GetComponent<Camera>().ScreenPointToRay(Input.mousePosition);
							if(CurPlane.Raycast(ray, out dist)) {
								DragOrig = ray.GetPoint(dist);
							}							
							TransOrig = gizmoinstance.transform.position;
							SelectionParents.Clear();
							// Local group scaling builds no scaler; it saves each object's scale
							// and multiplies it directly while dragging.
							if (isgroup && !Toolset.TransformWorld) {
								LocalGroupScale = true;
								ogsx = gsx; ogsy = gsy; ogsz = gsz;
								SclOrig = Vector3.one;
								localcurgroupscl.Clear();
								foreach (GameObject child in Toolset.Selections) {
									localcurgroupscl.Add(child.transform.localScale);
								}
							} else {
								LocalGroupScale = false;
								scaler = new GameObject("scaler");
								scaler.transform.position = gizmoinstance.transform.position;
								scaler.transform.rotation = gizmoinstance.transform.rotation;
								// A group adds the drag offset to its current group scale, and a
								// single object to 1, so the scaler scale is the ratio to the
								// start.
								if (isgroup) {
									scaler.transform.localScale = Vector3.one;
									SclOrig = new Vector3(gsx, gsy, gsz);
								} else {
									scaler.transform.localScale = Vector3.one;
									SclOrig = Vector3.one;
								}
								foreach (GameObject child in Toolset.Selections) {
									SelectionParents.Add(child.transform.parent);
									child.transform.parent = scaler.transform;
								}
							}
						}
					}
				} 
				// Drag updates pause while Toolset.DrawEditing is set.
				if (Toolset.TransformDragging && !Toolset.DrawEditing) {
					if (Toolset.TransformMethod == 1) {
						ray = GetComponent<Camera>().ScreenPointToRay(Input.mousePosition);
						if(CurPlane.Raycast(ray, out dist)) {
							DragPos = ray.GetPoint(dist);
						}
						Vector3 curSelOffset = DragPos - DragOrig;
						// The offset is measured in handle axes from the start point, snapped to
						// the local grid in local snap, masked to the axis, and turned back into
						// world space. For example, grid 0.5 and local (1.3, 0.2, 0) on X give
						// (1.5, 0, 0).
						if (SingleDir) {
							dragdummy.transform.position = DragOrig;
							dragchild.transform.position = DragPos;
							Vector3 DragChildPos = dragchild.transform.localPosition;
							if ((Toolset.SnapOn) && (!Toolset.TransformWorld) && (Toolset.SnapType == 0)) {
								DragChildPos = new Vector3(Mathf.Round(DragChildPos.x / Toolset.SnapGSize) * Toolset.SnapGSize, Mathf.Round(DragChildPos.y / Toolset.SnapGSize) * Toolset.SnapGSize, Mathf.Round(DragChildPos.z / Toolset.SnapGSize) * Toolset.SnapGSize);
							}
							dragchild.transform.localPosition = Vector3.Scale(DragChildPos, dir);
							curSelOffset = dragchild.transform.position - DragOrig;							
						} else {
							if ((Toolset.SnapOn) && (!Toolset.TransformWorld) && (Toolset.SnapType == 0)) { 
								dragdummy.transform.position = DragOrig;
								dragchild.transform.position = DragPos;
								Vector3 DragChildPos = dragchild.transform.localPosition;
								DragChildPos = new Vector3(Mathf.Round(DragChildPos.x / Toolset.SnapGSize) * Toolset.SnapGSize, Mathf.Round(DragChildPos.y / Toolset.SnapGSize) * Toolset.SnapGSize, Mathf.Round(DragChildPos.z / Toolset.SnapGSize) * Toolset.SnapGSize);
								dragchild.transform.localPosition = DragChildPos;
								curSelOffset = dragchild.transform.position - DragOrig;
							}
						}
						// The distance equals the offset's length, so an offset past
						// MaxMoveDistance is replaced by the last accepted one.
						if (Vector3.Distance(TransOrig, TransOrig + curSelOffset) > Toolset.MaxMoveDistance) {
							curSelOffset = OldOffset;
						}
						OldOffset = curSelOffset;
						if (Toolset.SnapOn) {
							Vector3 posget;
							// Collision snap uses the raw position and clears the rigidbody's
							// velocities, so physics carries no motion between frames.
							if (Toolset.SnapType == 2) {
								posget = TransOrig + curSelOffset;
								if (!RB.isKinematic) {
									RB.velocity = Vector3.zero;
									RB.angularVelocity = Vector3.zero;
								}
							} else {
								// World+Offset rounds only the offset and keeps the start's
								// distance from the grid; World rounds the absolute position. With
								// start x 0.3, offset 1.2 and grid 0.5, these give 1.3 and 1.5.
								if ((Toolset.SnapType == 0) && (Toolset.TransformWorld)){
									posget = curSelOffset;
								} else {
									posget = TransOrig + curSelOffset;
								}
								if (Toolset.TransformWorld) {
									posget = new Vector3(Mathf.Round(posget.x / Toolset.SnapGSize) * Toolset.SnapGSize, Mathf.Round(posget.y / Toolset.SnapGSize) * Toolset.SnapGSize, Mathf.Round(posget.z / Toolset.SnapGSize) * Toolset.SnapGSize);
								}
								if ((Toolset.SnapType == 0) && (Toolset.TransformWorld)){
									posget = TransOrig + posget;
								}
							}
							gizmoinstance.transform.position = posget;
							scaler.transform.position = posget;	
							// When CI reports Hit, CI.local replaces the position.
							if ((Toolset.SnapOn) && (Toolset.SnapType == 2) && (CI.Hit)) {
								gizmoinstance.transform.position = CI.local;
								scaler.transform.position = CI.local;
							}
						} else {
							gizmoinstance.transform.position = TransOrig + curSelOffset;
							scaler.transform.position = TransOrig + curSelOffset;
						}
						haschanged = true;
						// Release: remove the helpers, restore parents in order, drop temporary
						// colliders, tell FController parents to record, then record undo before
						// the scaler is destroyed.
						if (Input.GetMouseButtonUp(0)) {
							Destroy(dragchild);
							Destroy(dragdummy);
							int i = 0;
							bool areporphans = false;
							List<int> Orphans = new List<int>();
							foreach (GameObject child in Toolset.Selections) {
								child.transform.parent = SelectionParents[i];
								if ((Toolset.SnapType == 2) && (Toolset.SnapOn) && (!SelectionHasBoxColl[i])) {
									Destroy(child.GetComponent<BoxCollider>());
								}
								if (child.tag == "FController") {
									areporphans = true;
									if (!Orphans.Contains(i)) {
										Orphans.Add(i);
									}
								}
								i++;
							}
							if (areporphans) {
								foreach(int o in Orphans) {
									SelectionParents[o].gameObject.SendMessage("RecordPrefabPositions", SendMessageOptions.DontRequireReceiver);
								}
							}
							RecordUndo();
							Destroy(scaler);
							GizmoPart.renderer.sharedMaterial = OriginalMaterial;
							Toolset.TransformDragging = false;
							haschanged = true;
						}
					}
					if (Toolset.TransformMethod == 2) {
						ray = GetComponent<Camera>().ScreenPointToRay(Input.mousePosition);
						if(CurPlane.Raycast(ray, out dist)) {
							dragchild.transform.position = ray.GetPoint(dist);
							DragPos = (Vector3.zero - dragchild.transform.localPosition).normalized;
						}
						// tq turns the start direction into the current one; both are
						// handle-local, so it is composed after RotOrig.
						Quaternion tq = Quaternion.identity;
						tq.SetFromToRotation(DragOrig, DragPos);
						Quaternion dq;
						if (Toolset.SnapOn) {
							if (Toolset.SnapType == 2) {
								dq = RotOrig * tq;
								if (!RB.isKinematic) {
									RB.velocity = Vector3.zero;
									RB.angularVelocity = Vector3.zero;
								}
							} else {
								// World and collision snap round the absolute rotation's Euler
								// angles; type 0 rounds only the delta and then applies it to
								// RotOrig. For example, a 37° delta with a 15° step becomes 30°.
								if (Toolset.SnapType == 1) {
									dq = RotOrig * tq;
								} else if (Toolset.SnapType == 0) {
									dq = tq;
								} else {
									dq = RotOrig * tq;
								}
								Vector3 angget = dq.eulerAngles;
								angget = new Vector3(Mathf.Round(angget.x / Toolset.SnapASize) * Toolset.SnapASize, Mathf.Round(angget.y / Toolset.SnapASize) * Toolset.SnapASize, Mathf.Round(angget.z / Toolset.SnapASize) * Toolset.SnapASize);
								dq.eulerAngles = angget;
								if (Toolset.SnapType == 0) {
									dq = RotOrig * dq;
								}
							}
							gizmoinstance.transform.rotation = dq;
							scaler.transform.rotation = dq;
							// When CI reports Hit, CI.localR replaces the rotation.
							if ((Toolset.SnapOn) && (Toolset.SnapType == 2) && (CI.Hit)) {
								gizmoinstance.transform.rotation = CI.localR;
								scaler.transform.rotation = CI.localR;
							}
						} else {
							dq = RotOrig * tq;
							gizmoinstance.transform.rotation = dq;
							scaler.transform.rotation = dq;
						}
						haschanged = true;
						if (Input.GetMouseButtonUp(0)) {
							Destroy(dragchild);
							Destroy(dragdummy);
							int i = 0;
							bool areporphans = false;
							List<int> Orphans = new List<int>();							
							foreach (GameObject child in Toolset.Selections) {
								child.transform.parent = SelectionParents[i];
								if ((Toolset.SnapType == 2) && (Toolset.SnapOn) && (!SelectionHasBoxColl[i])) {
									Destroy(child.GetComponent<BoxCollider>());
								}
								if (child.tag == "FController") {
									areporphans = true;
									if (!Orphans.Contains(i)) {
										Orphans.Add(i);
									}
								}
								i++;
							}
							if (areporphans) {
								foreach(int o in Orphans) {
									SelectionParents[o].gameObject.SendMessage("RecordPrefabPositions", SendMessageOptions.DontRequireReceiver);
								}
							}							
							RecordUndo();
							GizmoPart.renderer.sharedMaterial = OriginalMaterial;
							Destroy(scaler);
							Toolset.TransformDragging = false;
							// World mode returns the handle to axis-aligned after a rotation.
							if (Toolset.TransformWorld) { 
								oRot = Quaternion.identity;
							}
							haschanged = true;
						}
					}
					if (Toolset.TransformMethod == 3) {
						// Scale offsets are read in handle axes: one axis keeps its own component,
						// and multi-axis parts share one averaged value.
						ray = GetComponent<Camera>().ScreenPointToRay(Input.mousePosition);
						if(CurPlane.Raycast(ray, out dist)) {
							DragPos = ray.GetPoint(dist);
						}
						Vector3 curSclOffset = DragPos - DragOrig;	
						dragdummy.transform.position = DragOrig;
						dragchild.transform.position = DragPos;
						if (SingleDir) {
							dragchild.transform.localPosition = Vector3.Scale(dragchild.transform.localPosition, dir);
							curSclOffset = dragchild.transform.localPosition;
						} else {
							// A centre drag has all three axes and averages the three components;
							// a two-axis drag averages its two (the third is 0 on its plane).
							float dragcount = (dir.x + dir.y + dir.z) > 2 ? 3 : 2;
							// For example, a two-axis drag to local (0.4, 0.2, 0) gives 0.3 on
							// both axes.
							float dragdist = (dragchild.transform.localPosition.x + dragchild.transform.localPosition.y + dragchild.transform.localPosition.z) / dragcount;
							Vector3 DragChildPos = new Vector3(dragdist, dragdist, dragdist);
							dragchild.transform.localPosition = Vector3.Scale(DragChildPos, dir);
							curSclOffset = dragchild.transform.localPosition;
						}
						if (Vector3.Distance(TransOrig, TransOrig + curSclOffset) > Toolset.MaxMoveDistance) {
							curSclOffset = OldOffset;
						}
						OldOffset = curSclOffset;
						// With group scale 2 and offset 1, curScale is 3 and the scaler is set to
						// 1.5; for a group, gsx then shows 3.
						Vector3 curScale = SclOrig + curSclOffset;
						if (!LocalGroupScale) {
							scaler.transform.localScale = new Vector3(curScale.x / SclOrig.x, curScale.y / SclOrig.y, curScale.z / SclOrig.z);
							if (isgroup) {
								gsx = curScale.x; gsy = curScale.y; gsz = curScale.z;
							}
							haschanged = true;
							// On release, EditableLight scale is reset to one and FController
							// scale is held at 0.1, with parents asked to RestoreLastPositions.
							if (Input.GetMouseButtonUp(0)) {
								int i = 0;
								bool areporphans = false;
								List<int> Orphans = new List<int>();
								foreach (GameObject child in Toolset.Selections) {
									child.transform.parent = SelectionParents[i];
									if (child.tag.Contains("EditableLight")) {
										child.transform.localScale = Vector3.one;
									}
									if (child.tag == "FController") {
										child.transform.localScale = new Vector3(0.1f,0.1f,0.1f);
										areporphans = true;
										if (!Orphans.Contains(i)) {
											Orphans.Add(i);
										}
									}
									i++;
								}
								if (areporphans) {
									foreach(int o in Orphans) {
										SelectionParents[o].gameObject.SendMessage("RestoreLastPositions", SendMessageOptions.DontRequireReceiver);
									}
								}
								Destroy(dragchild);
								Destroy(dragdummy);
								Destroy(scaler);								
								RecordUndo();								
								GizmoPart.renderer.sharedMaterial = OriginalMaterial;
								Toolset.TransformDragging = false;
								haschanged = true;
							}
						} else {
							// Each frame recomputes scales from the saved start values, e.g. start
							// scale 2 with curScale.x 1.5 gives 3, so motion does not add up.
							int i = 0;
							gsx = ogsx * curScale.x; gsy = ogsy * curScale.y; gsz = ogsz * curScale.z;
							bool areporphans = false;
							List<GameObject> Orphans = new List<GameObject>();
							foreach (GameObject child in Toolset.Selections) {
								Vector3 workscl = localcurgroupscl[i];
								child.transform.localScale = new Vector3(workscl.x * curScale.x, workscl.y * curScale.y, workscl.z * curScale.z);
								if (child.tag.Contains("EditableLight")) {
									child.transform.localScale = Vector3.one;
								}
								if (child.tag == "FController") {
									child.transform.localScale = new Vector3(0.1f,0.1f,0.1f);
									areporphans = true;
									if (!Orphans.Contains(child.transform.parent.gameObject)) {
										Orphans.Add(child.transform.parent.gameObject);
									}
								}
								i++;
							}
							if (areporphans) {
								foreach(GameObject o in Orphans) {
									o.SendMessage("RestoreLastPositions", SendMessageOptions.DontRequireReceiver);
								}
							}
							haschanged = true;
							// This path has no scaler or reparenting to undo on release.
							if (Input.GetMouseButtonUp(0)) {
								Destroy(dragchild);
								Destroy(dragdummy);							
								RecordUndo();								
								GizmoPart.renderer.sharedMaterial = OriginalMaterial;
								Toolset.TransformDragging = false;
								LocalGroupScale = false;
								haschanged = true;
							}
						}
					}
				}
			} else {
				// Hides the handle and clears the method while nothing is selected, the user is
				// walking, or drawing is active.
				if (gizmoinstance.active) {
					Toolset.TransformMethod = 0;
					gizmoinstance.active = false;
				}
			}
			OldMethod = Toolset.TransformMethod;
		}
	}
	
	/// <summary>
	/// Draws the snap grid after the camera renders, only for move or rotate with non-collision
	/// snapping and the grid shown.
	/// </summary>
	void OnPostRender() {
		if (!FGUI.LOCKMOUSE) {
			if (Toolset.SelectionExists && !Toolset.walking && gizmoinstance.active && Toolset.SnapOn && Toolset.SnapType != 2 && Toolset.TransformMethod != 3 && Toolset.ShowSnapGrid) {
				int gridsize = Toolset.SnapGridSize;
				int i;
				Matrix4x4 matrixv;
				// The matrix places grid units at the handle pose, scaled by SnapGSize; World snap
				// first rounds its origin onto the grid.
				if (Toolset.SnapType != 1) {
					matrixv = Matrix4x4.TRS(gizmoinstance.transform.position, gizmoinstance.transform.rotation, new Vector3(Toolset.SnapGSize, Toolset.SnapGSize, Toolset.SnapGSize));
				} else {
					Vector3 wp = gizmoinstance.transform.position;
					wp = new Vector3(Mathf.Round(wp.x / Toolset.SnapGSize) * Toolset.SnapGSize, Mathf.Round(wp.y / Toolset.SnapGSize) * Toolset.SnapGSize, Mathf.Round(wp.z / Toolset.SnapGSize) * Toolset.SnapGSize);					
					matrixv = Matrix4x4.TRS(wp, gizmoinstance.transform.rotation, new Vector3(Toolset.SnapGSize, Toolset.SnapGSize, Toolset.SnapGSize));
				}
				SnapGridMat.SetPass(0);
				GL.Begin(GL.LINES);
				// Runs from -gridsize to gridsize, so size 10 draws 21 lines each way as GL.LINES
				// vertex pairs.
				for (i = -gridsize; i < gridsize+1; i++) {
					Vector3 va;
					Vector3 vb;
					Vector3 vc;
					Vector3 vd;
					if (griddir == 0) {
						va = new Vector3(i, 0f, -gridsize);
						vb = new Vector3(i, 0f, gridsize);
						vc = new Vector3(-gridsize, 0f, i);
						vd = new Vector3(gridsize, 0f, i);
					} else if (griddir == 1) {
						va = new Vector3(i, -gridsize, 0f);
						vb = new Vector3(i, gridsize, 0f);
						vc = new Vector3(-gridsize, i, 0f);
						vd = new Vector3(gridsize, i, 0f);
					} else {
						va = new Vector3(0f, i, -gridsize);
						vb = new Vector3(0f, i, gridsize);
						vc = new Vector3(0f, -gridsize, i);
						vd = new Vector3(0f, gridsize, i);
					}
					va = matrixv.MultiplyPoint3x4(va);
					vb = matrixv.MultiplyPoint3x4(vb);
					vc = matrixv.MultiplyPoint3x4(vc);
					vd = matrixv.MultiplyPoint3x4(vd);
					GL.Vertex3(va.x, va.y, va.z);
					GL.Vertex3(vb.x, vb.y, vb.z);
					GL.Vertex3(vc.x, vc.y, vc.z);
					GL.Vertex3(vd.x, vd.y, vd.z);
				}				
				GL.End();
			}
		}
	}
	/// <summary>
	/// Fills a snapshot with the Toolset pose and each object's current and start transforms; the
	/// origin lists must hold one entry per selected object in the same order.
	/// </summary>
	UndoHistory GetUndoValues(UndoHistory newundo) {
		newundo.SelectionExists = Toolset.SelectionExists;
		newundo.SelectionPosition = Toolset.SelectionPosition;
		newundo.SelectionRotation = Toolset.SelectionRotation;
		newundo.SelectionScale = Toolset.SelectionScale;
		int i = 0;
		foreach (GameObject child in Toolset.Selections) {			
			newundo.Selections.Add(child);
			newundo.GoPos.Add(child.transform.position);
			newundo.GoRot.Add(child.transform.rotation);
			newundo.GoScl.Add(child.transform.localScale);
			newundo.OrigPos.Add(SelectionsOriginPos[i]);
			newundo.OrigRot.Add(SelectionsOriginRot[i]);
			newundo.OrigScl.Add(SelectionsOriginScl[i]);
			i++;
		}
		return newundo;
	}
	/// <summary>
	/// Undo writes the before values and redo the after values, scale then rotation then position.
	/// It rebuilds Toolset.Selections from the snapshot, flags a refresh and returns the same
	/// entry.
	/// </summary>
	UndoHistory SetUndoValues(UndoHistory restoreundo, bool redo) {
		Toolset.SelectionExists = restoreundo.SelectionExists;
		Toolset.SelectionPosition = restoreundo.SelectionPosition;
		Toolset.SelectionRotation = restoreundo.SelectionRotation;
		Toolset.SelectionScale = restoreundo.SelectionScale;
		Toolset.Selections.Clear();
		for (int i = 0; i < restoreundo.Selections.Count; i++) {			
			if (redo) {
				restoreundo.Selections[i].transform.localScale = restoreundo.GoScl[i];
				restoreundo.Selections[i].transform.rotation = restoreundo.GoRot[i];
				restoreundo.Selections[i].transform.position = restoreundo.GoPos[i];
			} else {
				restoreundo.Selections[i].transform.localScale = restoreundo.OrigScl[i];
				restoreundo.Selections[i].transform.rotation = restoreundo.OrigRot[i];
				restoreundo.Selections[i].transform.position = restoreundo.OrigPos[i];
			}
			Toolset.Selections.Add(restoreundo.Selections[i]);
		}
		Toolset.SelectionRefresh = true;
		return restoreundo;
	}
	/// <summary>
	/// A new action clears redo, trims old entries, stores the snapshot and registers this
	/// component with UndoClass.
	/// </summary>
	public void RecordUndo() {
		redohistory.Clear();
		RemoveUndo();
		UndoHistory newundo = new UndoHistory();
		newundo = GetUndoValues(newundo);
		undohistory.Add(newundo);
		UndoClass.UndoRegister(this);
	}
	/// <summary>
	/// Removes the oldest entries down to UndoLength, and the add that follows brings the count to
	/// UndoLength+1. For example, with a length of 20, 20 entries are kept and the add makes 21.
	/// </summary>
	public void RemoveUndo() {
		if (undohistory.Count >= UndoClass.UndoLength) {
			int removecount = undohistory.Count - UndoClass.UndoLength;
			for (int i = 0; i < removecount; i++) {
				undohistory.RemoveAt(0);
			}
		}
	}
	/// <summary>
	/// Restores the newest entry's before values and moves the entry onto the redo list.
	/// </summary>
	public void Undo() {
		if (undohistory.Count > 0) {
			UndoHistory restoreundo = undohistory[undohistory.Count-1];
			restoreundo = SetUndoValues(restoreundo, false);
			redohistory.Add(undohistory[undohistory.Count-1]);
			undohistory.RemoveAt(undohistory.Count-1);
			// Undone makes Update set refreshafterundo on the next frame, which forces the text fields
			// to be refreshed from the restored gizmo a frame later, after the selection refresh
			// has moved the gizmo.
			Undone = true;
		}
	}
	/// <summary>
	/// Reapplies the newest redo entry's after values and moves it back onto the undo list.
	/// </summary>
	public void Redo() {
		if (redohistory.Count > 0) {
			UndoHistory restoreundo = redohistory[redohistory.Count-1];
			restoreundo = SetUndoValues(restoreundo, true);
			undohistory.Add(redohistory[redohistory.Count-1]);
			redohistory.RemoveAt(redohistory.Count-1);
			Undone = true;
		}
	}
}
