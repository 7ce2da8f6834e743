/*
 * Builds a box mesh from three drawn corner points, shows its width, height and depth in an
 * on-screen settings panel, and keeps an undo/redo history of those settings. Awake and InitData
 * call SetStructure and then Calculate to build the mesh. That order matters because Calculate
 * scales the unit vertices and UVs in place, so each Calculate needs a fresh SetStructure first.
 * In the panel the user edits text fields, which are parsed once editing ends. SettingsApply then
 * rebuilds the corner points around the local origin, and RecordUndo stores a snapshot. The
 * numeric sizes sw, sh and sd are shared by the panel, SettingsApply and the undo snapshots.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Linq;
using System.Globalization;

public class Canvas_Box : MonoBehaviour {
	
	// Settings Vars
	private float expandedheight = 175;
	/// <summary>
	/// Set by ShowEdit; OnGUI draws the panel only while this is true.
	/// </summary>
	private bool ShowSettings = false;
	/// <summary>
	/// Numeric dimensions that SettingsApply builds from and snapshots store; they are filled from
	/// the mesh in GetSettings, from parsed text fields, or from an undo entry.
	/// </summary>
	private float sw = 0;
	private float sh = 0;
	private float sd = 0;
	public GUISkin SettingsSkin;
	
	private float SettingsWidth;
	private float SettingsHeight;
	
	/// <summary>
	/// Current contents of the panel's text fields, which may still hold unparsed typing.
	/// </summary>
	private string setwidth;
	private string setheight;
	private string setdepth;
	
	/// <summary>
	/// Last accepted text for each field; a field whose text differs from its copy here counts as
	/// edited.
	/// </summary>
	private string osetwidth;
	private string osetheight;
	private string osetdepth;
	
	// Selected Drawing Vars
	public Vector3 p1;
	/// <summary>
	/// Calculate takes the x and z extents from p1 and p2 and the y extent from p1 and p3.
	/// </summary>
	public Vector3 p2;
	public Vector3 p3;
	
	// State Control Vars
	private bool editing;
	/// <summary>
	/// Keyboard control id captured when editing starts, so editing ends if focus moves to another
	/// control.
	/// </summary>
	private int editcontrol;
	
	// Prefab Variables
	private float width;
	private float height;
	private float depth;
	public Material[] PrefabMaterials;
	/// <summary>
	/// When false, Calculate multiplies each face's UVs by that face's size so the texture repeats
	/// once per unit; when true every face maps 0..1.
	/// </summary>
	public bool StretchTexture = false;
	
	// Prefab Mesh Data
	private Mesh mesh;
	private MeshCollider meshCol;
	
	private Mesh colmesh;
	
	private Vector3[] vertices;
	private Vector2[] uvs;
	private Vector3[] normals;
	private int[] triangles;
	/// <summary>
	/// One triangle array per submesh; SetStructure adds exactly one, so Calculate takes its
	/// single-array branch.
	/// </summary>
	private List<int[]> alltriangles = new List<int[]>();
	
	// Utility Variables
	public string PrefabName = "Canvas_Box";
	private string PName;
	
	// Undo History Objects
	private List<UndoHistory> undohistory = new List<UndoHistory>();
	
	// Undo History Class
	class UndoHistory {
		
		/// <summary>
		/// One snapshot: the three dimensions, the stretch flag and the transform scale at the time
		/// it was recorded.
		/// </summary>
		public float sw;
		public float sh;
		public float sd;
		public bool StretchTexture;
		public Vector3 localscale;
		
	}
	
	/// <summary>
	/// Snapshots taken off the undo list by Undo; RecordUndo clears it because a new change
	/// invalidates them.
	/// </summary>
	private List<UndoHistory> redohistory = new List<UndoHistory>();
	
	/// <summary>
	/// Makes sure the mesh components exist, then swaps each prefab material for the entry in
	/// AssetManager.UserMaterial with the same name, if there is one. It then builds the mesh from
	/// the serialized p1..p3.
	/// </summary>
	void Awake() {
		PName = PrefabName.Replace("_", " ");
		
		if (gameObject.GetComponent<MeshFilter>() == null) {
			gameObject.AddComponent<MeshFilter>();
		}
		
		if (gameObject.GetComponent<MeshRenderer>() == null) {
			gameObject.AddComponent<MeshRenderer>();
		}
		
		if (gameObject.GetComponent<MeshCollider>() == null) {
			gameObject.AddComponent<MeshCollider>();
		}
		
		gameObject.name = PrefabName + FileIO.GOPrefabName;
		
		for (int i=0;i<PrefabMaterials.Length;i++) {
			int umidx = AssetManager.UserMaterial.FindIndex((item) => item.name == PrefabMaterials[i].name);
			if (umidx != -1) {
				PrefabMaterials[i] = AssetManager.UserMaterial[umidx];
			}
		}
		
		renderer.materials = PrefabMaterials;
		
		SetStructure();
		Calculate();
	}
	
	/// <summary>
	/// Reads the renderer's shared materials back so later code sees the current assignment.
	/// </summary>
	public void UpdateMaterials() {
		PrefabMaterials = renderer.sharedMaterials;
	}
	
	/// <summary>
	/// Takes the points just drawn in Toolset, builds the mesh and forces selection of the new
	/// object. It then records the first snapshot, which is the base state that Undo falls back to,
	/// since Undo needs two entries.
	/// </summary>
	void InitData () {
		p1 = Toolset.DrawP1;
		p2 = Toolset.DrawP2;
		p3 = Toolset.DrawP3;
		
		SetStructure();
		Calculate();
		
		// Set New Prefab as Selected
		Toolset.DrawObjectCurrent = gameObject;
		
		Toolset.ForceSelectObjects.Clear();
		Toolset.ForceSelectObjects.Add(gameObject);
		
		Toolset.ForceSelect = true;
		
		GetSettings();
		RecordUndo();
	}
	
	/// <summary>
	/// Makes 24 vertices, four per face, so each face has its own normal and UVs. The unit box
	/// spans -0.5..0.5 in x and z and 0..1 in y, so its base sits on the local origin plane.
	/// </summary>
	void SetStructure () {
		float size = 0.5f;
		
		vertices = new[] {
			// Top Front Left
			new Vector3(-size, 1, -size),
			// Top Back Left
			new Vector3(-size, 1, size),
			// Top Back Right
			new Vector3(size, 1, size),
			// Top Front Right
			new Vector3(size, 1, -size),
			new Vector3(-size, 0, -size),
			new Vector3(-size, 1, -size),
			new Vector3(size, 1, -size),
			new Vector3(size, 0, -size),
			new Vector3(-size, 0, size),
			new Vector3(-size, 0, -size),
			new Vector3(size, 0, -size),
			new Vector3(size, 0, size),
			new Vector3(size, 0, size),
			new Vector3(size, 1, size),
			new Vector3(-size, 1, size),
			new Vector3(-size, 0, size),
			new Vector3(size, 0, -size),
			new Vector3(size, 1, -size),
			new Vector3(size, 1, size),
			new Vector3(size, 0, size),
			new Vector3(-size, 0, size),
			new Vector3(-size, 1, size),
			new Vector3(-size, 1, -size),
			new Vector3(-size, 0, -size)
		};
		
		normals = new[] {
			// Top Front Left
			new Vector3(0, 1, 0),
			// Top Back Left
			new Vector3(0, 1, 0),
			// Top Back Right
			new Vector3(0, 1, 0),
			// Top Front Right
			new Vector3(0, 1, 0),
			new Vector3(0, 0, -1),
			new Vector3(0, 0, -1),
			new Vector3(0, 0, -1),
			new Vector3(0, 0, -1),
			new Vector3(0, -1, 0),
			new Vector3(0, -1, 0),
			new Vector3(0, -1, 0),
			new Vector3(0, -1, 0),
			new Vector3(0, 0, 1),
			new Vector3(0, 0, 1),
			new Vector3(0, 0, 1),
			new Vector3(0, 0, 1),
			new Vector3(1, 0, 0),
			new Vector3(1, 0, 0),
			new Vector3(1, 0, 0),
			new Vector3(1, 0, 0),
			new Vector3(-1, 0, 0),
			new Vector3(-1, 0, 0),
			new Vector3(-1, 0, 0),
			new Vector3(-1, 0, 0)
		};
		
		uvs = new Vector2[] {
			// Top Front Left
			new Vector2(0, 0),
			// Top Back Left
			new Vector2(0, 1),
			// Top Back Right
			new Vector2(1, 1),
			// Top Front Right
			new Vector2(1, 0),
			new Vector2(0, 0),
			new Vector2(0, 1),
			new Vector2(1, 1),
			new Vector2(1, 0),
			new Vector2(0, 1),
			new Vector2(0, 0),
			new Vector2(1, 0),
			new Vector2(1, 1),
			new Vector2(0, 0),
			new Vector2(0, 1),
			new Vector2(1, 1),
			new Vector2(1, 0),
			new Vector2(0, 0),
			new Vector2(0, 1),
			new Vector2(1, 1),
			new Vector2(1, 0),
			new Vector2(0, 0),
			new Vector2(0, 1),
			new Vector2(1, 1),
			new Vector2(1, 0)
		};

		// Cleared so repeated calls do not pile up extra submeshes.
		alltriangles.Clear();
		
		// Two triangles per face quad, for example 0-1-2 and 0-2-3 for the top.
		triangles = new [] {
			0, 1, 2,
			0, 2, 3,
			4, 5, 6,
			4, 6, 7,
			8, 9, 10,
			8, 10, 11,
			12, 13, 14,
			12, 14, 15,
			16, 17, 18,
			16, 18, 19,
			20, 21, 22,
			20, 22, 23
		};
		
		alltriangles.Add(triangles);
	}
	
	/// <summary>
	/// Each size is the absolute difference of two points. For example, p1=(0,0,0), p2=(2,0,3) and
	/// p3=(2,1.5,3) give (2,1.5,3), which turns vertex (-0.5,1,-0.5) into (-1,1.5,-1.5).
	/// </summary>
	void Calculate() {
		width = Mathf.Max(p1.x,p2.x) - Mathf.Min(p1.x,p2.x);
		height = Mathf.Max(p1.y,p3.y) - Mathf.Min(p1.y,p3.y);
		depth = Mathf.Max(p1.z,p2.z) - Mathf.Min(p1.z,p2.z);
		
		Vector3 dimensions = new Vector3(width, height, depth);
		
		for (int i=0;i<vertices.Length;i++) {
			vertices[i] = Vector3.Scale(vertices[i],dimensions);
		}
		
		// The face axis is read from the normal: x faces take (depth,height), y faces take
		// (width,depth) and z faces take (width,height). A 2 by 1.5 front face therefore gets UVs
		// up to (2,1.5), so the texture repeats twice across it.
		if (!StretchTexture) {
			Vector2 twoscale = Vector2.zero;
			for (int i=0;i<uvs.Length;i++) {
				if (Mathf.Abs(normals[i].x) > 0) {
					twoscale = new Vector2(dimensions.z,dimensions.y);
				}
				if (Mathf.Abs(normals[i].y) > 0) {
					twoscale = new Vector2(dimensions.x,dimensions.z);
				}
				if (Mathf.Abs(normals[i].z) > 0) {
					twoscale = new Vector2(dimensions.x,dimensions.y);
				}
				uvs[i] = Vector2.Scale(uvs[i],twoscale);
			}
		}
		
		mesh = GetComponent<MeshFilter>().mesh;
		// The mesh is cleared before the new arrays are assigned, so stale triangles never index
		// past a changed vertex count.
		mesh.Clear();
		mesh.name = PrefabName + "_Mesh";
		mesh.vertices = vertices;
		mesh.uv = uvs;
		mesh.normals = normals;
		
		MeshOp.TangentSolver(mesh);
		
		if (alltriangles.Count > 1) {
			mesh.subMeshCount = alltriangles.Count;
			for (int i=0;i<alltriangles.Count;i++) {
				mesh.SetTriangles(alltriangles[i],i);
			}
		} else {
			mesh.triangles = triangles;
		}
		
		meshCol = gameObject.GetComponent<MeshCollider>();
		// Assigning null and then the mesh makes the collider rebuild from the changed geometry.
		meshCol.sharedMesh = null;
		meshCol.sharedMesh = mesh;
	}
	
	/// <summary>
	/// Shows the panel only when exactly one object is selected and it is this one, and refreshes
	/// the fields from the current size first.
	/// </summary>
	void ShowEdit () {
		if (Toolset.Selections.Count > 0 && Toolset.Selections.Count < 2) {
			if (Toolset.Selections[0] == gameObject) {
				GetSettings();
				ShowSettings = true;
			} else {
				ShowSettings = false;
			}
		} else {
			ShowSettings = false;
		}
	}
	
	/// <summary>
	/// Fills the fields rounded to three decimals in invariant culture, so 1.23456 shows as
	/// "1.235". sw, sh and sd keep the unrounded values, and the copies are set equal so no edit is
	/// detected.
	/// </summary>
	void GetSettings () {
		setwidth = (Mathf.Round(width * 1000) / 1000).ToString(CultureInfo.InvariantCulture);
		setheight = (Mathf.Round(height * 1000) / 1000).ToString(CultureInfo.InvariantCulture);
		setdepth = (Mathf.Round(depth * 1000) / 1000).ToString(CultureInfo.InvariantCulture);
		
		sw = width;
		sh = height;
		sd = depth;
		
		osetwidth = setwidth;
		osetheight = setheight;
		osetdepth = setdepth;
	}
	
	/// <summary>
	/// The panel is 175 high when the sidebar is expanded and 50 when collapsed. It sits just below
	/// the transform panel and is not drawn during a group selection.
	/// </summary>
	void OnGUI () {
		if (ShowSettings) {
			FGUI.SetUp();
			GUI.skin = SettingsSkin;
			if (Toolset.expandsidebar) {
				SettingsHeight = expandedheight;
			} else {
				SettingsHeight = 50;
			}
			SettingsWidth = Toolset.ToolTipRect.width;
			if (!Toolset.GroupSelection) {
				Toolset.SettingsRect = FGUI.Window(99, new Rect(Toolset.TransformRect.x, Toolset.TransformRect.y + Toolset.TransformRect.height, SettingsWidth, SettingsHeight), Settings, string.Empty);
			}
		}
	}
	
	/// <summary>
	/// Runs only when all three sizes lie strictly between 0 and 100. It rebuilds the points
	/// centred on x and z with the base at y=0, and keeps which side p1 was on. For example, with
	/// sw=2 and p1.x&gt;p2.x, p1.x becomes 1 and p2.x becomes -1.
	/// </summary>
	void SettingsApply () {
		Vector3 np1;
		Vector3 np2;
		if (sw > 0 && sw < 100 && sd > 0 && sd < 100 && sh > 0 && sh < 100) {
			if (p1.x > p2.x) {
				np2.x = -sw/2;
				np1.x = sw/2;
			} else {
				np1.x = -sw/2;
				np2.x = sw/2;
			}
			// p3 shares x and z with p2, and whichever of p1 and p3 was higher gets y=sh, so
			// Calculate reproduces exactly sw, sh and sd.
			Vector3 np3 = new Vector3(np2.x,0,0);
			if (p1.y > p3.y) {
				np3.y = 0;
				np1.y = sh;
			} else {
				np1.y = 0;
				np3.y = sh;
			}
			np2.y = np1.y;
			if (p1.z > p2.z) {
				np2.z = -sd/2;
				np1.z = sd/2;
			} else {
				np1.z = -sd/2;
				np2.z = sd/2;
			}
			np3.z = np2.z;
			
			p1 = np1;
			p2 = np2;
			p3 = np3;
			
			SetStructure();
			Calculate();
			
			Toolset.SelectionChanged = true;
			Toolset.SelectionRefresh = true;
		}
	}
	
	/// <summary>
	/// boxOver tests the mouse against a box the size of the window. Fields are editable only while
	/// hovered or editing; otherwise they are drawn as labels in text field style.
	/// </summary>
	void Settings (int windowID) {
		bool boxOver = false;
		GUI.skin.box.fixedWidth = SettingsWidth;
		GUI.skin.box.fixedHeight = SettingsHeight;
		
		Vector2 boxSize = GUI.skin.GetStyle("Box").CalcSize(new GUIContent(string.Empty));
		Rect boxRect = new Rect(0,0,boxSize.x,boxSize.y);
		
		if (boxRect.Contains(Event.current.mousePosition)) {
			boxOver = true;
		} else {
			boxOver = false;
		}
		
		if (!Toolset.expandsidebar) {
		
			GUILayout.BeginHorizontal();
			
			if (GUILayout.Button(string.Empty,"Expand-None")) {
				Toolset.expandsidebar = true;
			}
			
			GUILayout.Label(PName + " Settings");
			
			GUILayout.FlexibleSpace();
			
			GUILayout.EndHorizontal();
	
		} else {
			
			GUILayout.BeginHorizontal();
			
			if (GUILayout.Button(string.Empty,"Expand-Down")) {
				Toolset.expandsidebar = false;
			}
			
			GUILayout.Label(PName + " Settings");
			
			GUILayout.FlexibleSpace();
			
			GUILayout.EndHorizontal();
			
			GUILayout.BeginVertical();
			
			GUILayout.BeginHorizontal();
			
			GUILayout.Label("Height : " + Mathf.Round(height * 1000)/1000, "LabelText");
			
			GUILayout.FlexibleSpace();
			
			if (boxOver || editing) {
				setheight = GUILayout.TextField(setheight,18);
			} else {
				GUILayout.Label(setheight,GUI.skin.GetStyle("TextField"));
			}
			
			GUILayout.EndHorizontal();
			
			GUILayout.BeginHorizontal();
			
			GUILayout.Label("Width : " + Mathf.Round(width * 1000)/1000, "LabelText");
			
			GUILayout.FlexibleSpace();
			
			if (boxOver || editing) {
				setwidth = GUILayout.TextField(setwidth,18);
			} else {
				GUILayout.Label(setwidth,GUI.skin.GetStyle("TextField"));
			}
			
			GUILayout.EndHorizontal();
			
			GUILayout.BeginHorizontal();
			
			GUILayout.Label("Depth : " + Mathf.Round(depth * 1000)/1000, "LabelText");
			
			GUILayout.FlexibleSpace();
			
			if (boxOver || editing) {
				setdepth = GUILayout.TextField(setdepth,18);
			} else {
				GUILayout.Label(setdepth,GUI.skin.GetStyle("TextField"));
			}
			
			GUILayout.EndHorizontal();
			
			GUILayout.BeginHorizontal();
			
			GUILayout.Label("Material To Stretch ", "LabelText");
			
			GUILayout.FlexibleSpace();
			
			// Flipping the toggle rebuilds with the new UV mode and records a snapshot.
			bool boxToggle = GUILayout.Toggle(StretchTexture,string.Empty);
			if (boxToggle != StretchTexture) {
				StretchTexture = !StretchTexture;
				SettingsApply();
				RecordUndo();
			}
			
			GUILayout.EndHorizontal();
			
			bool rscalex = false;
			bool rscaley = false;
			bool rscalez = false;
			// Any axis scale other than 1 or -1 brings up the Accept and Reset buttons.
			if (transform.localScale.x != 1 && transform.localScale.x != -1) {
				rscalex = true;
			}
			if (transform.localScale.y != 1 && transform.localScale.y != -1) {
				rscaley = true;
			}
			if (transform.localScale.z != 1 && transform.localScale.z != -1) {
				rscalez = true;
			}
			
			if (rscalex || rscaley || rscalez) {
			
				GUILayout.BeginHorizontal();
			
				GUILayout.FlexibleSpace();
				
				// Folds the scale size into the field text and keeps only the sign, so mirroring
				// survives. For example, sw=2 with scale.x=-1.5 gives "3" and scale.x=-1. The
				// changed text is applied and recorded by the commit step below.
				if (GUILayout.Button("Accept Scale")) {
					setwidth = (sw * Mathf.Abs(transform.localScale.x)).ToString(CultureInfo.InvariantCulture);
					setheight = (sh * Mathf.Abs(transform.localScale.y)).ToString(CultureInfo.InvariantCulture);
					setdepth = (sd * Mathf.Abs(transform.localScale.z)).ToString(CultureInfo.InvariantCulture);
					transform.localScale = new Vector3(Mathf.Sign(transform.localScale.x),Mathf.Sign(transform.localScale.y),Mathf.Sign(transform.localScale.z));
					
					Toolset.SelectionRefresh = true;
					
				}
				if (GUILayout.Button("Reset Scale")) {
					// Drops the scale size but keeps its sign; the dimensions are left as they
					// are.
					transform.localScale = new Vector3(Mathf.Sign(transform.localScale.x),Mathf.Sign(transform.localScale.y),Mathf.Sign(transform.localScale.z));
					
					Toolset.SelectionChanged = true;
					Toolset.SelectionRefresh = true;
				}
			
				GUILayout.EndHorizontal();
			
			}
			
			GUILayout.FlexibleSpace();
			
			GUILayout.EndVertical();
		
			// Editing starts when some control has keyboard focus while the mouse is over the
			// panel. It ends on Return or Enter release, on a click outside the panel, or when
			// focus changes.
			if (!editing && GUIUtility.keyboardControl != 0 && boxOver) {
				editing = true;
				editcontrol = GUIUtility.keyboardControl;
			} else if (editing) {
				if (Input.GetKeyUp(KeyCode.Return) || Input.GetKeyUp(KeyCode.KeypadEnter)) {
					editing = false;
					editcontrol = 0;    
				}
				if (Input.GetMouseButtonDown(0) || Input.GetMouseButtonDown(1)) {
					if (!boxOver) {
						editing = false;
						editcontrol = 0;
					}
				}
			    if (GUIUtility.keyboardControl == 0 || GUIUtility.keyboardControl != editcontrol) {
			    	editing = false;
			    	editcontrol = 0;
			    }
			}
			
			
		
			// Text is committed only outside editing and never on Repaint events. Each changed
			// field drops every character other than digits and dots, is parsed in invariant
			// culture, clamped to 0.1..50 and shown rounded. So "12a.5" becomes 12.5 and "80"
			// becomes 50, while "1.2.3" fails to parse and is not applied.
			if (!editing && Event.current.type != EventType.Repaint) {
				
				bool foundSetting = false;
				float parsedValue;
				
				if (osetwidth != setwidth) {
					setwidth = Regex.Replace(setwidth,"[^0-9.]",string.Empty);
					if (setwidth != string.Empty && float.TryParse(setwidth, NumberStyles.Float, CultureInfo.InvariantCulture, out parsedValue)) {
						sw = parsedValue;
						sw = Mathf.Clamp(sw,0.1f,50);
						osetwidth = (Mathf.Round(sw * 1000) / 1000).ToString(CultureInfo.InvariantCulture);
						setwidth = osetwidth;
						foundSetting = true;
					}
				}
				
				if (osetheight != setheight) {
					setheight = Regex.Replace(setheight,"[^0-9.]",string.Empty);
					if (setheight != string.Empty && float.TryParse(setheight, NumberStyles.Float, CultureInfo.InvariantCulture, out parsedValue)) {
						sh = parsedValue;
						sh = Mathf.Clamp(sh,0.1f,50);
						osetheight = (Mathf.Round(sh * 1000) / 1000).ToString(CultureInfo.InvariantCulture);
						setheight = osetheight;
						foundSetting = true;
					}
				}
				
				if (osetdepth != setdepth) {
					setdepth = Regex.Replace(setdepth,"[^0-9.]",string.Empty);
					if (setdepth != string.Empty && float.TryParse(setdepth, NumberStyles.Float, CultureInfo.InvariantCulture, out parsedValue)) {
						sd = parsedValue;
						sd = Mathf.Clamp(sd,0.1f,50);
						osetdepth = (Mathf.Round(sd * 1000) / 1000).ToString(CultureInfo.InvariantCulture);
						setdepth = osetdepth;
						foundSetting = true;
					}
				}
				
				// Any number of changed fields leads to one rebuild and one snapshot.
				if (foundSetting) {
					SettingsApply();
					RecordUndo();
				}		
								
			}
						
		}
	}
	
	UndoHistory GetUndoValues (UndoHistory newundo) {
		
		newundo.sw = sw;
		newundo.sh = sh;
		newundo.sd = sd;
		newundo.StretchTexture = StretchTexture;
		
		// Scale Values
		newundo.localscale = transform.localScale;
		
		return newundo;
		
	}
	
	/// <summary>
	/// Restores the sizes and scale, rebuilds through SettingsApply using the current point
	/// orientation, then refreshes the field text from the new mesh size.
	/// </summary>
	UndoHistory SetUndoValues (UndoHistory restoreundo) {
		
		sw = restoreundo.sw;
		sd = restoreundo.sd;
		sh = restoreundo.sh;
		
		StretchTexture = restoreundo.StretchTexture;
		
		// Scale Values
		transform.localScale = restoreundo.localscale;
		
		SettingsApply();
		GetSettings();
		
		return restoreundo;
		
	}
	
	/// <summary>
	/// Clears redo, trims old entries, appends the current state and registers this object with
	/// UndoClass.
	/// </summary>
	public void RecordUndo () {
		
		redohistory.Clear();
		
		RemoveUndo();
		
		UndoHistory currentundo = new UndoHistory();
		currentundo = GetUndoValues(currentundo);
		undohistory.Add(currentundo);
		
		UndoClass.UndoRegister(this);
		
	}
	
	/// <summary>
	/// Drops the oldest entries until at most UndoLength remain before the next append; with
	/// UndoLength 20 and 23 entries, three are removed.
	/// </summary>
	public void RemoveUndo () {
		if (undohistory.Count >= UndoClass.UndoLength) {
			int removeCount = undohistory.Count - UndoClass.UndoLength;
			for (int i=0;i<removeCount;i++) {
				undohistory.RemoveAt(0);
			}
		}
	}
	
	/// <summary>
	/// The last entry is the current state, so the one before it is restored and the current one
	/// moves to redo.
	/// </summary>
	public void Undo () {
		if (undohistory.Count > 1) {
			UndoHistory restoreundo = undohistory[undohistory.Count-2];
			restoreundo = SetUndoValues(restoreundo);
			redohistory.Add(undohistory[undohistory.Count-1]);
			undohistory.RemoveAt(undohistory.Count-1);
		}
	}
	
	/// <summary>
	/// Restores the newest redo entry and pushes it back on the undo list, where it becomes the
	/// current state.
	/// </summary>
	public void Redo () {
		if (redohistory.Count > 0) {
			UndoHistory restoreundo = redohistory[redohistory.Count-1];
			restoreundo = SetUndoValues(restoreundo);
			undohistory.Add(redohistory[redohistory.Count-1]);
			redohistory.RemoveAt(redohistory.Count-1);
		}
	}
	
}
