/*
 * Builds an editable ellipsoid or cut sphere mesh whose size comes from three corner points, and
 * shows a settings window for changing it. SetStructure lays out a unit sphere as latitude strips
 * and closes a cut with a flat disc. Calculate then stretches that sphere to the point spans and
 * loads the mesh and collider, and every rebuild here calls the two in that order. The window
 * edits text copies of width, height, depth, segment count and hemisphere fraction. Once editing
 * ends, SettingsApply turns the parsed values back into points and rebuilds. Each applied change
 * is stored as a snapshot for undo and redo.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Globalization;

public class Canvas_Sphere:MonoBehaviour {
	/// <summary>
	/// Snapshot of the editable values. Corner points are not stored, because SettingsApply
	/// rebuilds them from sw, sh and sd on restore.
	/// </summary>
	class UndoHistory {
		public float sw, sh, sd;
		public int Segments;
		public float Hemisphere;
		public bool Invert;
		public Vector3 localscale;
	}
	
	/// <summary>
	/// Number of latitude strips and of columns around the axis; the settings window keeps it
	/// between 3 and 40.
	/// </summary>
	public int Segments = 14; 
	/// <summary>
	/// Corner points whose spans give the size: the x and z spans come from p1 and p2, the y span
	/// from p1 and p3.
	/// </summary>
	public Vector3 p1, p2, p3;
	/// <summary>
	/// Fraction of the sphere kept, counted down from the top pole: 1 is a full sphere, 0.5 the
	/// upper half.
	/// </summary>
	public float Hemisphere = 1;
	public bool Invert = false;
	public GUISkin SettingsSkin;
	bool ShowSettings = false;
	/// <summary>
	/// sw, sh and sd are the pending width, height and depth that SettingsApply turns into points;
	/// they can differ from width, height and depth until applied.
	/// </summary>
	float sw, sh, sd,SettingsWidth,SettingsHeight,
		expandedheight = 190;
	/// <summary>
	/// Text shown in the fields; each o-prefixed copy is the last committed text, and a mismatch
	/// marks that field as edited.
	/// </summary>
	string setwidth, setheight, setdepth, setsegments, osetwidth, osetheight, osetdepth, osetsegments, hemistring, ohemistring;
	public Material[] PrefabMaterials;
	/// <summary>
	/// Triangle lists by submesh; SetStructure leaves exactly one entry.
	/// </summary>
	List<int[]> alltriangles = new List<int[]>();
	/// <summary>
	/// editing stays true while a field of this window holds keyboard focus, and editcontrol is
	/// that field's control id; text is committed only while editing is false.
	/// </summary>
	bool editing = false;
	int editcontrol;
	float width, height, depth;
	string PrefabName = "Canvas_Sphere";
	string PName;
	/// <summary>
	/// The last entry of undohistory is treated as the current state; redohistory holds the states
	/// undone since the last record.
	/// </summary>
	List<UndoHistory> undohistory = new List<UndoHistory>();
	List<UndoHistory> redohistory = new List<UndoHistory>();
	
	void Awake(){
		PName = PrefabName.Replace("_"," ");
		// Components are added only when missing, so ones already on the object are reused.
		if(gameObject.GetComponent<MeshFilter>()==null){
			gameObject.AddComponent<MeshFilter>();
		}
		if(gameObject.GetComponent<MeshRenderer>()==null){
			gameObject.AddComponent<MeshRenderer>();
		}
		if(gameObject.GetComponent<MeshCollider>()==null){
			gameObject.AddComponent<MeshCollider>();
		}
		gameObject.name = PrefabName+FileIO.GOPrefabName;
		// Each prefab material is swapped for the AssetManager user material of the same name when
		// one exists, so the renderer uses that instance.
		for(int x=0;x<PrefabMaterials.Length;x++) {
			int i = AssetManager.UserMaterial.FindIndex(item => item.name == PrefabMaterials[x].name);
			if(i!=-1) {
				PrefabMaterials[x] = AssetManager.UserMaterial[i];
			}
		}
		renderer.materials = PrefabMaterials;
		SetStructure();
		Calculate();
	}
	
	public void UpdateMaterials(){
		PrefabMaterials = renderer.sharedMaterials;
	}
	
	/// <summary>
	/// Sets the shape from the three points drawn with the toolset, force-selects it, and stores
	/// the first undo snapshot, which Undo needs as its base state.
	/// </summary>
	void InitData(){
		p1 = Toolset.DrawP1;
		p2 = Toolset.DrawP2;
		p3 = Toolset.DrawP3;
		Hemisphere = 1;
		height = Mathf.Max(p1.y,p3.y)-Mathf.Min(p1.y,p3.y);
		Vector3 tpos = transform.position;
		// The mesh is centred on the object's origin, so raising it by half the height puts the
		// shape's bottom at the drawn base; a height of 2 raises it by 1.
		tpos.y += height/2;
		transform.position = tpos;
		SetStructure();
		Calculate();
		Toolset.DrawObjectCurrent = gameObject;
		Toolset.ForceSelectObjects.Clear();
		Toolset.ForceSelectObjects.Add(gameObject);
		Toolset.ForceSelect = true;
		GetSettings();
		RecordUndo();
	}
	
	List<Vector3> vertices;
	List<Vector2> uvs;
	List<Vector3> normals;
	List<int> triangles;
	
	/// <summary>
	/// Each strip gets its own 2*(Segments+1) vertices, a lower and an upper edge per column, so
	/// strips share no vertices. For a full sphere with Segments 14, strips 0 to 14 give 450
	/// vertices and 420 triangles.
	/// </summary>
	void SetStructure(){
		vertices = new List<Vector3>();
		uvs = new List<Vector2>();
		normals = new List<Vector3>();
		triangles = new List<int>();
		float radius = 1f;
		float radius2 = 1f;
		int rings = Segments;
		int nodes = Segments;
		float pi=Mathf.PI;
		float doublePi=pi * 2f;
		// With Segments 14 and Hemisphere 0.5, firstring is 14-7 = 7, so only strips 7 to 14 are
		// built; Hemisphere 1 gives 0.
		int firstring = rings - Mathf.RoundToInt(rings*Hemisphere);
		int count=0;
		for( int ring=firstring; ring<=rings; ++ring ) {
			float beta;
			float xc0;
			float yc0;
			// The first strip has no strip below it, so its lower edge uses its own latitude with
			// a near-zero radius and collapses onto the axis. For Segments 14 and Hemisphere 0.5,
			// ring 7 gives beta 0: the lower edge lies at the centre and the upper edge on the
			// equator, a flat disc closing the cut.
			if(ring-1<firstring) {
				beta = pi*(-0.5f + (float)(ring  )/rings) ;
				xc0 = Mathf.Sin( beta )*radius;
				yc0 =Mathf.Cos( beta )* float.Epsilon;
			} else {
				beta = pi*(-0.5f + (ring-1f)/rings) ;
				xc0 = Mathf.Sin( beta )*radius;
				yc0 =Mathf.Cos( beta )* radius;
			}
			// Latitude of the strip's upper edge, running from -pi/2 at the bottom pole to pi/2 at
			// the top.
			float fy = pi * (-0.5f+ (float)(ring)/rings);
			float xc1 = Mathf.Sin( fy )*radius;
			float yc1 = Mathf.Cos( fy )*radius;
			for( int node=0; node<=nodes; ++node ) {
				// count is raised before the pair is added. After the two Adds, count-2 and
				// count-1 are this column's lower and upper vertices, and count-4 and count-3 are
				// the previous column's.
				count += 2;
				// Because of node-1, node 0 and node Segments land at the same angle, so the seam
				// has two vertex columns, with u 0 and u 1.
				float fx = doublePi*(node-1)/nodes;
				float xc2 = Mathf.Cos( fx ) * radius2;
				float zc2 = Mathf.Sin( fx ) * radius2;
				vertices.Add(new Vector3(xc2*yc0, xc0, zc2*yc0));
				vertices.Add(new Vector3(xc2*yc1, xc1, zc2*yc1));
				// The cap disc's normals all point straight down, or up when inverted, as for a
				// flat face.
				if(ring-1<firstring) {
					normals.Add(Invert?Vector3.zero-new Vector3(0,-1,0):new Vector3(0,-1,0));
					normals.Add(Invert?Vector3.zero-new Vector3(0,-1,0):new Vector3(0,-1,0));
				} else {
					// On a unit sphere a position is its own normal; Invert flips it so the
					// surface is lit from inside.
					normals.Add(Invert?Vector3.zero-new Vector3(xc2*yc0,xc0,zc2*yc0):new Vector3(xc2*yc0,xc0,zc2*yc0));
					normals.Add(Invert?Vector3.zero-new Vector3(xc2*yc1,xc1,zc2*yc1):new Vector3(xc2*yc1,xc1,zc2*yc1));
				}
				float u = (float)node/nodes;
				float vA = ((ring-1f)/rings);
				float vB = (float)(ring)/rings;
				// The cap's inner point gets v 0, and other strips use their two edge latitudes as
				// v, so the texture runs from bottom to top.
				if(ring-1<firstring) {
					uvs.Add(new Vector2(u,0));
				} else {
					uvs.Add(new Vector2(u,vA));
				}
				uvs.Add(new Vector2(u,vB));
				// Quads start from the second vertex pair of each ring. The indices link the
				// previous column to the current one.
				if(node > 0) {
					int[] ids;
					// The inverted order reverses the winding of both triangles, so the faces turn
					// inward along with the normals.
					if(Invert) {
						ids= new int[]{count-3,count-2,count-1,count-2,count-3,count-4};
					} else {
						ids= new int[]{count-4,count-3,count-2,count-1,count-2,count-3};
					}
					triangles.AddRange(ids);
				}
			}
		}
		alltriangles.Clear();
		alltriangles.Add(triangles.ToArray());
	}
	
	Mesh mesh;
	MeshCollider meshCol;
	Mesh colmesh;
	
	/// <summary>
	/// Stretches the unit sphere by half the spans into an ellipsoid of the full width, height and
	/// depth. Width 2, height 4 and depth 2 give halfsize (1,2,1), so the top vertex (0,1,0)
	/// becomes (0,2,0). The lists are scaled in place, so this must run right after SetStructure; a
	/// second call without a rebuild would scale them again.
	/// </summary>
	void Calculate(){
		width = Mathf.Max(p1.x,p2.x)-Mathf.Min(p1.x,p2.x);
		height = Mathf.Max(p1.y,p3.y)-Mathf.Min(p1.y,p3.y);
		depth = Mathf.Max(p1.z,p2.z)-Mathf.Min(p1.z,p2.z);
		Vector3 halfsize = new Vector3(width/2,height/2,depth/2);
		Vector3 newpos = transform.position;
		transform.position = newpos;
		
		for(int i=0;i<vertices.Count;i++) {
			vertices[i] = Vector3.Scale(vertices[i],halfsize);
			// Normals take the inverse scale, written as the product of the other two axes so a
			// flat axis needs no division, and are then renormalised.
			normals[i] = Vector3.Scale(normals[i],new Vector3(halfsize.y*halfsize.z,halfsize.x*halfsize.z,halfsize.x*halfsize.y)).normalized;
		}
		
		// The mesh is cleared first, so old triangles never index past a shorter new vertex list.
		mesh = GetComponent<MeshFilter>().mesh;
		mesh.Clear();
		mesh.name = PrefabName+"_Mesh";
		mesh.vertices = vertices.ToArray();
		mesh.uv = uvs.ToArray();
		mesh.normals = normals.ToArray();
		MeshOp.TangentSolver(mesh);
		if(alltriangles.Count>1) {
			mesh.subMeshCount = alltriangles.Count;
			for(int i=0;i<alltriangles.Count;i++) {
				mesh.SetTriangles(alltriangles[i],i);
			}
		} else {
			mesh.triangles = triangles.ToArray();
		}
		
		// Setting null first makes the collider take up the changed mesh; reassigning the same
		// reference alone would not refresh it.
		meshCol = gameObject.GetComponent<MeshCollider>();
		meshCol.sharedMesh = null;
		meshCol.sharedMesh = mesh;
	}
	
	void ShowEdit(){
		// Settings show only when exactly one object is selected and it is this one; the field
		// text is reloaded each time.
		if(Toolset.Selections.Count>0 && Toolset.Selections.Count<2) {
			if(Toolset.Selections[0] == gameObject) {
				GetSettings();
				ShowSettings = true;
			} else {
				ShowSettings = false;
			}
		} else {
			ShowSettings = false ;
		}
	}
	void GetSettings(){
		// Values are rounded to three decimals in invariant culture, so they parse back the same
		// way; 1.23456 becomes "1.235".
		setwidth = (Mathf.Round(width*1000)/1000).ToString(CultureInfo.InvariantCulture);
		setheight = (Mathf.Round(height*1000)/1000).ToString(CultureInfo.InvariantCulture);
		setdepth = (Mathf.Round(depth*1000)/1000).ToString(CultureInfo.InvariantCulture);
		setsegments = Segments.ToString();
		hemistring = (Mathf.Round(Hemisphere*1000)/1000).ToString(CultureInfo.InvariantCulture);
		sw = width;
		sh = height;
		sd = depth;
		osetwidth = setwidth;
		osetheight = setheight;
		osetdepth = setdepth;
		osetsegments = setsegments;
		ohemistring = hemistring;
	}
	
	void OnGUI(){
		if(ShowSettings) {
			FGUI.SetUp();
			GUI.skin = SettingsSkin;
			if(Toolset.expandsidebar) {
				SettingsHeight = expandedheight;
			} else {
				SettingsHeight = 50;
			}
			SettingsWidth = Toolset.ToolTipRect.width;
			// No window is drawn during a group selection; otherwise its rect goes to
			// Toolset.SettingsRect.
			if(!Toolset.GroupSelection) {
				Toolset.SettingsRect = FGUI.Window(99,new Rect(Toolset.TransformRect.x,Toolset.TransformRect.y+Toolset.TransformRect.height,SettingsWidth,SettingsHeight),Settings,"");
			}
		}
	}
	
	void SettingsApply(){
		Vector3 reP1 = new Vector3();
		Vector3 reP2 = new Vector3();
		// Only spans strictly between 0 and 100 are applied. Points are rebuilt around the origin
		// while keeping which point was greater on each axis. For example, sw 3 with p1.x < p2.x
		// gives p1.x -1.5 and p2.x 1.5, so width is 3.
		if(sw > 0 && sw < 100) {
			if(sd > 0 && sd < 100) {
				if(sh > 0 && sh < 100) {
					if(p1.x>p2.x) {
						reP2.x = -sw/2;
						reP1.x = sw/2;
					} else {
						reP1.x = -sw/2;
						reP2.x = sw/2;
					}
					Vector3 reP3 = new Vector3(reP2.x,0,0);
					if(p1.y>p3.y) {
						reP3.y = 0;
						reP1.y = sh;
					} else {
						reP1.y = 0;
						reP3.y = sh;
					}
					// p2 shares p1's height, and p3 shares p2's x and z; only the spans matter to
					// Calculate.
					reP2.y = reP1.y;
					if(p1.z>p2.z) {
						reP2.z = -sd/2;
						reP1.z = sd/2;
					} else {
						reP1.z = -sd/2;
						reP2.z = sd/2;
					}
					reP3.z = reP2.z;
					p1 = reP1;
					p2 = reP2;
					p3 = reP3;
					SetStructure();
					Calculate();
					Toolset.SelectionChanged = true;
					Toolset.SelectionRefresh = true;
				}
			}
		}
	}
	
	void Settings(int windowID){
		bool overbox = false;
		// The box is sized to the window, and its area, in window coordinates, tells whether the
		// mouse is over the window.
		GUI.skin.box.fixedWidth = SettingsWidth;
		GUI.skin.box.fixedHeight = SettingsHeight;
		Vector2 sbsize = GUI.skin.GetStyle("Box").CalcSize(new GUIContent(""));
		Rect boxbounds = new Rect(0,0,sbsize.x,sbsize.y);
		if(boxbounds.Contains(Event.current.mousePosition)) {
			overbox = true;
		} else {
			overbox = false;
		}
		if(!Toolset.expandsidebar) {
			GUILayout.BeginHorizontal();
			if(GUILayout.Button("","Expand-None")) {
				Toolset.expandsidebar = true;
			}
			GUILayout.Label(PName+" Settings");
			GUILayout.FlexibleSpace();
			GUILayout.EndHorizontal();
		} else {
			GUILayout.BeginHorizontal();
			if(GUILayout.Button("","Expand-Down")) {
				Toolset.expandsidebar = false;
			}
			GUILayout.Label(PName+" Settings");
			GUILayout.FlexibleSpace();
			GUILayout.EndHorizontal();
			GUILayout.BeginVertical();
			GUILayout.BeginHorizontal();
			GUILayout.Label("Height : "+(Mathf.Round(height*1000)/1000).ToString(),"LabelText");
			GUILayout.FlexibleSpace();
			// Real text fields are drawn only while the mouse is over the window or a field is
			// being edited; otherwise a label in text-field style is drawn.
			if(overbox || editing) {
				setheight = GUILayout.TextField(setheight,18);
			} else {
				GUILayout.Label(setheight,GUI.skin.GetStyle("TextField"));
			}
			GUILayout.EndHorizontal();
			GUILayout.BeginHorizontal();
			GUILayout.Label("Width : "+(Mathf.Round(width*1000)/1000).ToString(),"LabelText");
			GUILayout.FlexibleSpace();
			if(overbox || editing) {
				setwidth = GUILayout.TextField(setwidth,18);
			} else {
				GUILayout.Label(setwidth,GUI.skin.GetStyle("TextField"));
			}
			GUILayout.EndHorizontal();
			GUILayout.BeginHorizontal();
			GUILayout.Label("Depth : "+(Mathf.Round(depth*1000)/1000).ToString(),"LabelText");
			GUILayout.FlexibleSpace();
			if(overbox || editing) {
				setdepth = GUILayout.TextField(setdepth,18);
			} else {
				GUILayout.Label(setdepth,GUI.skin.GetStyle("TextField"));
			}
			GUILayout.EndHorizontal();
			GUILayout.BeginHorizontal();
			GUILayout.Label("Segments : "+Segments.ToString(),"LabelText");
			GUILayout.FlexibleSpace();
			if(overbox || editing) {
				setsegments = GUILayout.TextField(setsegments,18);
			} else {
				GUILayout.Label(setsegments,GUI.skin.GetStyle("TextField"));
			}
			GUILayout.EndHorizontal();
			GUILayout.BeginHorizontal();
			GUILayout.Label("Hemisphere: "+(Mathf.Round(Hemisphere*1000)/1000).ToString(),"LabelText");
			GUILayout.FlexibleSpace();
			if(overbox || editing) {
				hemistring = GUILayout.TextField(hemistring,18);
			} else {
				GUILayout.Label(hemistring,GUI.skin.GetStyle("TextField"));
			}
			GUILayout.EndHorizontal();
			GUILayout.BeginHorizontal();
			GUILayout.Label("Invert: ","LabelText");
			GUILayout.FlexibleSpace();
			// Toggling Invert rebuilds at once from the pending sizes and records undo, without
			// waiting for editing to end.
			bool invert = GUILayout.Toggle(Invert,"");
			if(invert != Invert) {
				Invert = !Invert;
				SettingsApply();
				RecordUndo();
			
			}
			GUILayout.EndHorizontal();
			// The scale buttons appear when any axis scale is not 1 or -1.
			if(transform.localScale.x != 1 && transform.localScale.x != -1 || transform.localScale.y != 1 && transform.localScale.y != -1 || transform.localScale.z != 1 && transform.localScale.z != -1) {
				GUILayout.BeginHorizontal();
				GUILayout.FlexibleSpace();
				if(GUILayout.Button("Accept Scale")) {
					// Folds the scale into the text sizes: sw 2 with scale x 1.5 gives "3". Scale
					// then resets to its sign, which keeps any mirroring. The new text differs
					// from its committed copy, so the commit step below applies it and records
					// undo.
					setwidth = (sw*Mathf.Abs(transform.localScale.x)).ToString(CultureInfo.InvariantCulture);
					setheight = (sh*Mathf.Abs(transform.localScale.y)).ToString(CultureInfo.InvariantCulture);
					setdepth = (sd*Mathf.Abs(transform.localScale.z)).ToString(CultureInfo.InvariantCulture);
					transform.localScale = new Vector3(Mathf.Sign(transform.localScale.x),Mathf.Sign(transform.localScale.y),Mathf.Sign(transform.localScale.z));
					Toolset.SelectionRefresh = true;
				}
				if(GUILayout.Button("Reset Scale")) {
					// Drops the scaling without changing the sizes.
					transform.localScale = new Vector3(Mathf.Sign(transform.localScale.x),Mathf.Sign(transform.localScale.y),Mathf.Sign(transform.localScale.z));
					Toolset.SelectionChanged = true;
					Toolset.SelectionRefresh = true;
				}
				GUILayout.EndHorizontal();
			}
			GUILayout.FlexibleSpace();
			GUILayout.EndVertical();
			// Editing starts when a control gets keyboard focus while the mouse is over the
			// window. It ends when Return or keypad Enter is released, on a click outside the
			// window, or when focus is lost or moves to another control.
			if(!editing && GUIUtility.keyboardControl!=0 && overbox) {
				editing = true;
				editcontrol = GUIUtility.keyboardControl;
			} else if(editing) {
				if(Input.GetKeyUp(KeyCode.Return) || Input.GetKeyUp(KeyCode.KeypadEnter)) {
					editing = false;
					editcontrol = 0;
				}
				if(Input.GetMouseButtonDown(0) || Input.GetMouseButtonDown(1)) {
					if(!overbox) {
						editing = false;
						editcontrol = 0;
					}
				}					
				if(GUIUtility.keyboardControl == 0 || GUIUtility.keyboardControl!=editcontrol) {
					editing = false;
					editcontrol = 0;
				}
			}
			// Changed text is committed only outside editing and not on Repaint events, so a value
			// is not parsed while it is still being typed.
			if(!editing && Event.current.type != EventType.Repaint) {
				bool apply = false;
				float parsedValue;
				if(osetwidth != setwidth) {
					// Everything but digits and dots is removed. A result with more than one dot
					// does not parse and leaves the old value.
					setwidth = System.Text.RegularExpressions.Regex.Replace(setwidth,"[^0-9.]","");
					if(setwidth != "" && float.TryParse(setwidth, NumberStyles.Float, CultureInfo.InvariantCulture, out parsedValue)) {
						// The stored value keeps full precision while the text shows three
						// decimals: "12.34567" gives sw 12.34567 and text "12.346", "70" gives 50,
						// and a stripped minus sign turns "-3" into 3.
						sw = parsedValue;
						sw = Mathf.Clamp(sw,0.1f,50);
						osetwidth = (Mathf.Round(sw*1000)/1000).ToString(CultureInfo.InvariantCulture);
						setwidth = osetwidth;
						apply = true;
					}
				} if(osetheight != setheight) {
					setheight = System.Text.RegularExpressions.Regex.Replace(setheight,"[^0-9.]","");
					if(setheight != "" && float.TryParse(setheight, NumberStyles.Float, CultureInfo.InvariantCulture, out parsedValue)) {
						sh = parsedValue;
						sh = Mathf.Clamp(sh,0.1f,50);
						osetheight = (Mathf.Round(sh*1000)/1000).ToString(CultureInfo.InvariantCulture);
						setheight = osetheight;
						apply = true;
					}
				} if(osetdepth != setdepth) {
					setdepth = System.Text.RegularExpressions.Regex.Replace(setdepth,"[^0-9.]","");
					if(setdepth != "" && float.TryParse(setdepth, NumberStyles.Float, CultureInfo.InvariantCulture, out parsedValue)) {
						sd = parsedValue;
						sd = Mathf.Clamp(sd,0.1f,50);
						osetdepth = (Mathf.Round(sd*1000)/1000).ToString(CultureInfo.InvariantCulture);
						setdepth = osetdepth;
						apply = true;
					}
				} if(osetsegments != setsegments) {
					// Only digits are kept, then the count is limited to 3 to 40: "100" gives 40
					// and "2" gives 3.
					setsegments = System.Text.RegularExpressions.Regex.Replace(setsegments,"[^0-9]","");
					if(setsegments != "") {
						Segments = (int)Mathf.Min(long.Parse(setsegments),40);
						Segments = Mathf.Clamp(Segments,3,40);
						if(Segments <= 0) {
							Segments = 1;
						}
						osetsegments = Segments.ToString();
						setsegments = osetsegments;
						apply = true;
					}
				} if(ohemistring != hemistring) {
					hemistring = System.Text.RegularExpressions.Regex.Replace(hemistring,"[^0-9.]","");
					if(hemistring != "" && float.TryParse(hemistring, NumberStyles.Float, CultureInfo.InvariantCulture, out parsedValue)) {
						// Rounded to two decimals, then clamped to 0.01 to 1: "0.456" gives 0.46
						// and "5" gives 1.
						Hemisphere = parsedValue;
						Hemisphere = Mathf.Round(Hemisphere*100)/100;
						Hemisphere = Mathf.Clamp(Hemisphere,0.01f,1);
						ohemistring = Hemisphere.ToString(CultureInfo.InvariantCulture);
						hemistring = ohemistring;
						apply = true;
					}
				} if(apply) {
					SettingsApply();
					RecordUndo();
				}
			}
		}
	}
	
	UndoHistory GetUndoValues(UndoHistory newundo){
		newundo.sw = sw;
		newundo.sh = sh;
		newundo.sd = sd;
		newundo.Segments = Segments;
		newundo.Hemisphere = Hemisphere;
		newundo.Invert = Invert;
		newundo.localscale = transform.localScale;
		return newundo;
	}
	/// <summary>
	/// Restores a snapshot, rebuilds through SettingsApply, then reloads the field text; this also
	/// resets the committed copies, so the restore is not taken as an edit.
	/// </summary>
	UndoHistory SetUndoValues(UndoHistory restoreundo){
		sw = restoreundo.sw;
		sd = restoreundo.sd;
		sh = restoreundo.sh;
		Segments = restoreundo.Segments;
		Hemisphere = restoreundo.Hemisphere;
		Invert = restoreundo.Invert;
		transform.localScale = restoreundo.localscale;
		SettingsApply();
		GetSettings();
		return restoreundo;
	}
	
	public void RecordUndo(){
		// A new record discards the redo states.
		redohistory.Clear();
		RemoveUndo();
		UndoHistory newundo = new UndoHistory();
		newundo = GetUndoValues(newundo);
		undohistory.Add(newundo);
		UndoClass.UndoRegister(this);
	}

	public void RemoveUndo(){
		// Oldest entries beyond UndoClass.UndoLength are dropped before the Add, so with
		// UndoLength 10 the list holds 11 after each record.
		if(undohistory.Count>=UndoClass.UndoLength) {
			int delete = undohistory.Count - UndoClass.UndoLength;
			for(int i=0;i<delete;i++) {
				undohistory.RemoveAt(0);
			}
		}
	}

	public void Undo(){
		// Needs two entries: the top one is the current state, so the one below it is restored and
		// the top moves to redo.
		if(undohistory.Count>1) {
			UndoHistory restoreundo = undohistory[undohistory.Count-2];
			restoreundo = SetUndoValues(restoreundo);
			redohistory.Add(undohistory[undohistory.Count-1]);
			undohistory.RemoveAt(undohistory.Count-1);
		}
	}
	
	public void Redo(){
		// Restores the most recently undone state and moves it back onto the undo list as the
		// current state.
		if(redohistory.Count > 0) {
			UndoHistory restoreundo = redohistory[redohistory.Count-1];
			restoreundo = SetUndoValues(restoreundo);
			undohistory.Add(redohistory[redohistory.Count-1]);
			redohistory.RemoveAt(redohistory.Count-1);
		}
	}
}
