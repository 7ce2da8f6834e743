/*
 * Builds and edits a closed prism mesh from a polygon outline. SetStructure triangulates the
 * outline into a top cap, a reversed bottom cap and one quad per edge, filling shared vertex,
 * normal, UV and submesh lists that Calculate then writes to the MeshFilter and MeshCollider.
 * Those lists are appended to, so rebuild paths such as SettingsApply and EditReturn clear them
 * first. A settings window edits height, width and depth as text, rescales the outline and
 * rebuilds. Point editing hands the outline to Toolset and takes it back in EditReturn. Each
 * change is snapshotted into an undo list whose last entry is the current state.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Globalization;

public class Stage : MonoBehaviour {
	/// <summary>
	/// height is the extrusion distance added to each point's y for the top cap. width and depth
	/// are the outline's x and z extents, used both for UVs and as the base for rescaling in
	/// SettingsApply.
	/// </summary>
	public float height, width, depth;
	/// <summary>
	/// Outline in local space. The bottom cap lies on these points and the top cap on them raised
	/// by height; with fewer than three points nothing is built.
	/// </summary>
	public Vector3[] PolyPoints;
	
	/// <summary>
	/// When true, SortUV divides UV positions by width, height and depth, so texture coordinates
	/// follow the shape's size instead of world units.
	/// </summary>
	public bool StretchTexture;
	
	public GUISkin SettingsSkin;
	/// <summary>
	/// In Awake, each entry is replaced by the AssetManager.UserMaterial entry of the same name and
	/// then assigned to the renderer. UpdateMaterials reads the renderer's materials back into this
	/// array.
	/// </summary>
	public Material[] PrefabMaterials;
	
	//current layout
	private MeshFilter meshfilter; 
	private ScaleOffset so;
	
	//settings
	private bool  ShowSettings;
	/// <summary>
	/// Pending width, height and depth parsed from the settings fields, clamped and applied by
	/// SettingsApply; they are also stored in undo snapshots.
	/// </summary>
	float sw,sh,sd;
	float SettingsWidth, SettingsHeight, expandedheight = 175;
	/// <summary>
	/// Text shown in the settings fields. The o-prefixed copies hold the last committed text, and a
	/// difference between the two is what marks a field as edited.
	/// </summary>
	string setwidth, setheight,setdepth,osetwidth,osetheight,osetdepth;
	/// <summary>
	/// True while a settings text field holds keyboard focus. editcontrol keeps that control's id,
	/// so losing focus or moving it elsewhere ends editing.
	/// </summary>
	bool editing;
	int editcontrol;
	string PName;
	private string PrefabName = "Stage";
	
	Mesh       mesh;           //generated mesh
	MeshCollider meshCol;
	Mesh colmesh;
	
	/// <summary>
	/// Parallel lists: entry k of vertices, normals and uv describes the same vertex. SetStructure
	/// only appends, so without clearing them an old build would remain in the mesh.
	/// </summary>
	List<Vector3> vertices = new List<Vector3>();
	List<Vector3> normals = new List<Vector3>();
	List<Vector2> uv = new List<Vector2>();
	/// <summary>
	/// Index 0 holds the top cap. Index 1 is added by TestWinding with the bottom cap, and
	/// SetStructure appends the side quads to it too, giving the mesh two submeshes.
	/// </summary>
	List<Submesh> alltriangles = new List<Submesh>();
	//local class
	class Submesh
	{
		public List<int> Tri = new List<int>();
	}
	/// <summary>
	/// Running x/z bounds; initval records whether the first point has seeded them yet.
	/// </summary>
	class ScaleOffset
	{
		public bool initval;
		public float minvxpos,maxvxpos,minvzpos,maxvzpos;
	}
	
	/// <summary>
	/// The last undo entry mirrors the current state, so Undo restores the one before it.
	/// </summary>
	List<UndoHistory> undohistory = new List<UndoHistory>();
	List<UndoHistory> redohistory = new List<UndoHistory>();
	/// <summary>
	/// Local offset of the new centre, set by EditReturn. The next snapshot takes it and zeroes it,
	/// so only that entry moves the object on undo or redo.
	/// </summary>
	Vector3 editshift;
	
	#region World Functions
	// Use this for initialization
	void Awake ()
	{
		PName = PrefabName.Replace("_"," ");
		if(gameObject.GetComponent<MeshFilter>()==null)
		{
			gameObject.AddComponent<MeshFilter>();	
		}
		
		if(gameObject.GetComponent<MeshRenderer>() == null)
		{
			gameObject.AddComponent<MeshRenderer>();	
		}
		if(gameObject.GetComponent<MeshCollider>() == null)
		{
			gameObject.AddComponent<MeshCollider>();	
		}
		

		name = PrefabName + FileIO.GOPrefabName;
		// Unmatched prefab materials are kept as they are.
		for(int i=0;i < PrefabMaterials.Length; i++)
		{
			int x = AssetManager.UserMaterial.FindIndex(item => item.name == PrefabMaterials[i].name);
			if(x != -1)
			  PrefabMaterials[i] = AssetManager.UserMaterial[x];
		}
		renderer.materials = PrefabMaterials;
		
		// Builds from the serialized PolyPoints; with fewer than three points both calls do
		// nothing.
		SetStructure();
		Calculate();
	}
	
	public void UpdateMaterials()
	{
		PrefabMaterials = renderer.sharedMaterials;
	}
	
	#endregion
	
	#region GUI Methods
	
	/// <summary>
	/// Sets up a newly drawn stage from the outline held in Toolset. Points are made relative to
	/// Toolset.PolyCentre, and width and depth come from their bounding box (x from -1 to 3 gives
	/// width 4). The mesh is then built, the object force-selected and the first undo snapshot
	/// taken.
	/// </summary>
	void InitData()
	{
		height = Toolset.PolyHeight;
		StretchTexture = false;
		PolyPoints = Toolset.PolyPoints.ToArray();
		OffsetPoints(Toolset.PolyCentre);
		
		//center points to object;
		so = new ScaleOffset();
		for(int i=0;i < PolyPoints.Length; i++)
		{
			pushscaleoffset(so,PolyPoints[i]);					
		}
		width = so.maxvxpos - so.minvxpos;
		depth = so.maxvzpos - so.minvzpos;
		
		SetStructure();
		Calculate();
		
		Toolset.DrawObjectCurrent = gameObject;
		Toolset.ForceSelectObjects.Clear();
		Toolset.ForceSelectObjects.Add(gameObject);
		Toolset.ForceSelect = true;
		
		GetSettings();
		RecordUndo();
	}
	
	void OffsetPoints(Vector3 CP)
	{
		for(int i=0; i < PolyPoints.Length; i++)
		{
			PolyPoints[i] = PolyPoints[i] - CP;
		}
	}
	
	/// <summary>
	/// Grows the bounds to include v. The first call seeds all four bounds from v, because initval
	/// is false on a new ScaleOffset.
	/// </summary>
	void pushscaleoffset(ScaleOffset so, Vector3 v)
	{
		if(!so.initval)
		{
			so.minvxpos = v.x;
			so.maxvxpos = v.x;
			so.minvzpos = v.z;
			so.maxvzpos = v.z;
			so.initval = true;
		}
		else
		{
		so.minvxpos = v.x < so.minvxpos ? v.x:so.minvxpos;
		so.maxvxpos = v.x > so.maxvxpos ? v.x:so.maxvxpos;
		so.minvzpos = v.z < so.minvzpos ? v.z:so.minvzpos;
		so.maxvzpos = v.z > so.maxvzpos ? v.z:so.maxvzpos;
		}
	}
	/// <summary>
	/// Requires alltriangles[0] to hold the top triangulation with at least one triangle, whose
	/// first triangle's normal decides orientation. If that normal points straight down (y == -1),
	/// the whole index list is reversed, which flips every triangle, and the method returns true.
	/// The bottom cap is a reversed copy with each index raised by PolyPoints.Length, because
	/// bottom vertices follow the top ones.
	/// </summary>
	bool TestWinding()
	{
		int j;
		bool flipped = false;
		Vector3[] TestV = new Vector3[3];
		for(j=0; j < 3; j++)
		{
			TestV[j] = PolyPoints[alltriangles[0].Tri[j]];
		}
		
		Vector3 dir = Vector3.Cross(TestV[1] - TestV[0], TestV[2] - TestV[0]).normalized;
		if(dir.y == -1)
		{
			alltriangles[0].Tri.Reverse();
			flipped = true;
		}
		
		Submesh tempsubtri = new Submesh();
		tempsubtri.Tri.AddRange(alltriangles[0].Tri);
		tempsubtri.Tri.Reverse();
		
		for(j=0; j < alltriangles[0].Tri.Count; j++)
		{
			tempsubtri.Tri[j] += PolyPoints.Length;
		}
		
		alltriangles.Add(tempsubtri);
		
		return flipped;
	}
	
	/// <summary>
	/// Box-maps a vertex: the largest component of the absolute normal picks the projection plane,
	/// with ties going to the lower axis. Example: top normal (0,1,0) gives i = 1 and UV (x +
	/// width/2, z + depth/2); side normal (0.6,0,0.8) gives i = 2 and UV (x + width/2, height - y).
	/// </summary>
	Vector2 SortUV(Vector3 Normal, Vector3 Position)
	{
		int i;
		Vector3 tPos = new Vector3();
		Vector2 ouv = new Vector2();
		Normal = new Vector3(Mathf.Abs(Normal.x),Mathf.Abs(Normal.y),Mathf.Abs(Normal.z));
		
		tPos = new Vector3(Position.x + width/2 , height - Position.y ,Position.z +  depth/2 );
		if(StretchTexture)
		{
			tPos = Vector3.Scale(tPos,new Vector3(1/width,1/height,1/depth));
		}
		
		i = (Normal[0] >= Normal[1]) ? 0 : 1;
		i = (Normal[i] >= Normal[2]) ?  i : 2;
		
		if(i == 0)
		{
			ouv =  new Vector2(tPos.z,tPos.y);
		}
		if(i == 1)
		{
			ouv =  new Vector2(tPos.x,tPos.z);
		}
		if(i == 2)
		{
			ouv =  new Vector2(tPos.x,tPos.y);
		}
		return ouv;
	}
	/// <summary>
	/// Vertex layout for n points: top cap 0..n-1, bottom cap n..2n-1, then four vertices per edge
	/// from 2n on, for 6n in all. With n = 4, edge 0 uses vertices 8..11 taken from point 3 and
	/// point 0. Side faces get their own vertices, so they have flat normals.
	/// </summary>
	void SetStructure()
	{	
		
		if(PolyPoints.Length>2)
		{	

			int i,s;

			
			//Top
			int[] tritop = MeshOp.TripolyTriangulate(PolyPoints);
			Submesh subtri = new Submesh();
			subtri.Tri.AddRange(tritop);
			alltriangles.Add(subtri);
			
			bool flipped = false;
			flipped = TestWinding();

			for(i =0; i < PolyPoints.Length; i++)
			{
				vertices.Add(new Vector3(PolyPoints[i].x,PolyPoints[i].y+height,PolyPoints[i].z));
				normals.Add(new Vector3(0,Vector3.up.y,0));
				uv.Add(SortUV(new Vector3(0,Vector3.up.y,0),new Vector3(PolyPoints[i].x,PolyPoints[i].y+height,PolyPoints[i].z)));
			}
			
			//Bottom
			for(i =0; i < PolyPoints.Length; i++)
			{
				vertices.Add(PolyPoints[i]);
				normals.Add(new Vector3(0,-Vector3.up.y,0));
				uv.Add(SortUV(new Vector3(0,-Vector3.up.y,0),PolyPoints[i]));
			}
			
			//Sides
			for(i =0; i < PolyPoints.Length; i++)
			{
				int[] vin = new int[4];
				// Edge i runs from the previous point to point i. For i = 0 the previous point
				// wraps to the last one, closing the outline.
				if(i == 0)
				{
					vertices.Add(new Vector3(PolyPoints[PolyPoints.Length -1].x,PolyPoints[PolyPoints.Length -1].y+height,PolyPoints[PolyPoints.Length -1].z));
					vin[0] = vertices.Count -1;
					vertices.Add(new Vector3(PolyPoints[PolyPoints.Length -1].x,PolyPoints[PolyPoints.Length -1].y,PolyPoints[PolyPoints.Length -1].z));
					vin[1] = vertices.Count -1;
				}
				else
				{
					vertices.Add(new Vector3(PolyPoints[i-1].x,PolyPoints[i-1].y+height,PolyPoints[i-1].z));
					vin[0] = vertices.Count -1;
					vertices.Add(new Vector3(PolyPoints[i-1].x,PolyPoints[i-1].y,PolyPoints[i-1].z));
					vin[1] = vertices.Count -1;
				}
				vertices.Add(new Vector3(PolyPoints[i].x,PolyPoints[i].y+height,PolyPoints[i].z));
				vin[2] = vertices.Count -1;
				vertices.Add(new Vector3(PolyPoints[i].x,PolyPoints[i].y,PolyPoints[i].z));
				vin[3] = vertices.Count -1;
				// vin[0] and vin[1] are the top and bottom of the previous point; vin[2] and
				// vin[3] are the top and bottom of the current one. The cross-product order
				// switches with flipped, so the side normal follows the orientation chosen for the
				// caps.
				Vector3 snorm;
				if(flipped)
				{
					snorm = Vector3.Cross(vertices[vin[1]] -vertices[vin[0]],vertices[vin[2]] -vertices[vin[0]]).normalized;
				}
				else
				{
					snorm = Vector3.Cross(vertices[vin[1]] -vertices[vin[2]],vertices[vin[0]] -vertices[vin[2]]).normalized;
				}
				// One normal and one UV per quad vertex keeps normals and uv the same length as
				// vertices.
				for(s =0; s < 4; s++)
				{
					normals.Add(snorm);
					uv.Add(SortUV(snorm, vertices[vin[s]]));
				}
				// Two triangles per quad, written in the order that matches the flipped flag.
				if(!flipped)
				{
					alltriangles[1].Tri.Add(vin[2]);
					alltriangles[1].Tri.Add(vin[1]);
					alltriangles[1].Tri.Add(vin[0]);
					alltriangles[1].Tri.Add(vin[2]);
					alltriangles[1].Tri.Add(vin[3]);
					alltriangles[1].Tri.Add(vin[1]);
				}
				else
				{
					alltriangles[1].Tri.Add(vin[0]);
					alltriangles[1].Tri.Add(vin[1]);
					alltriangles[1].Tri.Add(vin[2]);
					alltriangles[1].Tri.Add(vin[1]);
					alltriangles[1].Tri.Add(vin[3]);
					alltriangles[1].Tri.Add(vin[2]);
				}			

			}
		}
	}
		
		/// <summary>
		/// Copies the built lists into the object's own mesh instance. It does not clear the lists,
		/// so a second call without SetStructure reassigns the same data.
		/// </summary>
		void Calculate() 
		{
			if(PolyPoints.Length>2)
			{
			mesh = GetComponent<MeshFilter>().mesh;
			mesh.Clear();
			mesh.name = PrefabName+"_Mesh";
			
			mesh.vertices                                        = vertices.ToArray();
			mesh.uv                                              = uv.ToArray();
			mesh.normals											= normals.ToArray();
			
			MeshOp.TangentSolver(mesh);
			
			// Submesh i is drawn with the renderer's material at index i.
			mesh.subMeshCount = alltriangles.Count;
			for(int i=0; i < alltriangles.Count; i++)
			{
				mesh.SetTriangles(alltriangles[i].Tri.ToArray(), i);
			}
			
			meshCol        = gameObject.GetComponent< MeshCollider >();
			// Setting sharedMesh to null first makes the collider take the rebuilt mesh even
			// though the reference is the same object.
			meshCol.sharedMesh = null;
			meshCol.sharedMesh = mesh;
			}
		}
		
	
	void ShowEdit()
	{
		// Settings show only when exactly one object is selected and it is this one; GetSettings
		// refreshes the fields each time.
		if(Toolset.Selections.Count > 0 && Toolset.Selections.Count < 2)
		{
			if(Toolset.Selections[0] == gameObject)
			{
				GetSettings();
				ShowSettings = true;
			}
			else
			{
				ShowSettings = false;
			}
		}
		else
		{
			ShowSettings = false;	
		}
	}
	
	
	/// <summary>
	/// Places the window under Toolset.TransformRect: 175 pixels tall when the sidebar is expanded
	/// and 50 when collapsed. Nothing is drawn during a group selection.
	/// </summary>
	void OnGUI()
	{
		if(ShowSettings)
		{
			FGUI.SetUp();
			GUI.skin = SettingsSkin;
			if(Toolset.expandsidebar)
			{
				SettingsHeight = expandedheight;
			}
			else
			{
				SettingsHeight = 50;
			}
			
			SettingsWidth = Toolset.ToolTipRect.width; 
			if(!Toolset.GroupSelection)
				Toolset.SettingsRect = FGUI.Window(99,new Rect(Toolset.TransformRect.x,Toolset.TransformRect.y + Toolset.TransformRect.height,SettingsWidth,SettingsHeight), Settings,"");
			
		}
	}
	
		void GetSettings()
		{
			// Rounded to three decimals, e.g. 2.34567 becomes 2.346. Invariant culture keeps the
			// dot separator that Settings parses.
			setwidth = ((Mathf.Round(width*1000))/1000).ToString(CultureInfo.InvariantCulture);
			setheight = ((Mathf.Round(height*1000))/1000).ToString(CultureInfo.InvariantCulture);
			setdepth = ((Mathf.Round(depth*1000))/1000).ToString(CultureInfo.InvariantCulture);
			
			sw = Mathf.Round(width*1000)/1000;
			sh = Mathf.Round(height*1000)/1000;
			sd = Mathf.Round(depth*1000)/1000;
			
			// Baseline copies: Settings reparses only a field whose text differs from these.
			osetwidth = setwidth;
			osetheight = setheight;
			osetdepth = setdepth;

		}
	
		/// <summary>
		/// Rescales the outline from the current width and depth to sw and sd, so x becomes x * sw
		/// / width. With width 4, sw 6 and x = 2, x becomes 3. y is kept and height is replaced by
		/// sh. Values outside (0, 100) leave everything unchanged.
		/// </summary>
		void SettingsApply()
		{
			if((sw > 0 && sw < 100) && (sd > 0 && sd < 100) && (sh > 0 && sh < 100))
			{
				
				vertices.Clear();
				normals.Clear();
				uv.Clear();
				alltriangles.Clear();
				height = sh;
				for(int i=0; i < PolyPoints.Length; i++)
				{
					PolyPoints[i] = new Vector3((PolyPoints[i].x/(width/2))*(sw/2),PolyPoints[i].y,(PolyPoints[i].z/(depth/2))*(sd/2));
				}
				width = sw;
				depth = sd;
				
				SetStructure();
				Calculate();
				
				Toolset.SelectionChanged = true;
				Toolset.SelectionRefresh = true;
				
			}
		}
	
		/// <summary>
		/// Takes the edited world-space outline from Toolset.PolyPoints. The object moves to
		/// Toolset.PolyCentre, the points are converted into its local space, and width and depth
		/// are remeasured. editshift keeps the move in the old local space so undo can move the
		/// object back.
		/// </summary>
		public void EditReturn()
		{
			vertices.Clear();
			normals.Clear();
			uv.Clear();
			alltriangles.Clear();
			editshift = transform.InverseTransformPoint(Toolset.PolyCentre);
			transform.position = Toolset.PolyCentre;

			PolyPoints =  Toolset.PolyPoints.ToArray();
			for(int i=0; i < PolyPoints.Length; i++)
				{
					PolyPoints[i] = transform.InverseTransformPoint(PolyPoints[i]);
				}
			
			//center points to object;
			so = new ScaleOffset();
			for(int i=0; i < PolyPoints.Length; i++)
			{
				pushscaleoffset(so,PolyPoints[i]);					
			}
			
			width = so.maxvxpos - so.minvxpos;
			depth = so.maxvzpos - so.minvzpos;
			
			SetStructure();
			Calculate();
			
				Toolset.DrawObjectCurrent = gameObject;
				Toolset.ForceSelectObjects.Clear();
				Toolset.ForceSelectObjects.Add(gameObject);
				Toolset.ForceSelect = true;

			ShowEdit();
			GetSettings();
			// RecordUndo runs through Invoke with zero delay, so the snapshot (which also consumes
			// editshift) is taken after this call returns rather than inside it.
			Invoke("RecordUndo", 0f);
		}
		
		/// <summary>
		/// Leaves the outline and mesh untouched and only reselects this object.
		/// </summary>
		public void EditCancel()
		{
			Toolset.DrawObjectCurrent = gameObject;
			Toolset.ForceSelectObjects.Clear();
			Toolset.ForceSelectObjects.Add(gameObject);
			Toolset.ForceSelect = true;
			ShowEdit();
		}
		
		/// <summary>
		/// Hands the outline to Toolset in world space: PolyPoints gets the bottom points and
		/// TPolyPoints the same points raised by height. The centre, top centre, up direction and
		/// height go with them. It then sets drawing mode with this object as the DrawEditReturn
		/// target.
		/// </summary>
		void EditMe()
		{
			Toolset.LastToolTip = "Edit Stage ^ Click on corner points to move \n Double LMB to Accept Edit \n Right Click Cancel ^ [LMB] Drag Point \n [LShift] Move Camera  \n [LCtrl + LMB] Drag Point Insert \n [LAlt + LMB] Remove Point";
			
						Toolset.PolyPoints.Clear();
						Toolset.TPolyPoints.Clear();
						for(int i=0; i < PolyPoints.Length; i++)
						{
							Toolset.PolyPoints.Add(transform.TransformPoint(PolyPoints[i]));
							Toolset.TPolyPoints.Add(transform.TransformPoint(new Vector3(PolyPoints[i].x,PolyPoints[i].y+height,PolyPoints[i].z)));
						}
						
						Toolset.PolyUpDir = transform.TransformDirection(Vector3.up);
						
						Toolset.PolyCentre = transform.position;
						Toolset.PolyCentreTop = transform.TransformPoint(new Vector3(0,height,0));
						Toolset.PolyHeight = height;
						
						Toolset.DrawObjectCurrent = gameObject;
						Toolset.DrawEditing = true;
						
						Toolset.DrawEditReturn = this;
						
						Toolset.WasForcedSelection = false;
						
						ShowEdit();
						Toolset.SelectionRefreshClear = true;
						Toolset.Drawing = true;
						Toolset.DrawMethod = 100;
						Toolset.DrawPrefabNo = 3;
		}
		#endregion
		#region UI

		/// <summary>
		/// Window body. Text fields are editable only while the mouse is over the box or a field is
		/// being edited; otherwise the text is drawn as a label in TextField style.
		/// </summary>
		void Settings(int windowID)
		{
			bool inrect = false;
			
			GUI.skin.box.fixedWidth = SettingsWidth;
			GUI.skin.box.fixedHeight = SettingsHeight;
			// The box's size from the skin bounds the hover test.
			Vector2 sbox = GUI.skin.GetStyle("Box").CalcSize(new GUIContent(""));
			Rect bRect = new Rect(0,0,sbox.x,sbox.y);
			if(bRect.Contains(Event.current.mousePosition))
			{
				inrect = true;
			}
			else
			{
				inrect = false;
			}
									
						if(!Toolset.expandsidebar)
						{
							GUILayout.BeginHorizontal();
							if(GUILayout.Button("","Expand-None"))
							{
								Toolset.expandsidebar = true;
							}
							
							GUILayout.Label(""+PName+" Settings");
 							GUILayout.FlexibleSpace();
							GUILayout.EndHorizontal();
						}
						else
						{
							GUILayout.BeginHorizontal();
							if(GUILayout.Button("","Expand-Down"))
							{
								Toolset.expandsidebar = false;
							}
							GUILayout.Label(""+PName+" Settings");
 							GUILayout.FlexibleSpace();
							GUILayout.EndHorizontal();
							GUILayout.BeginVertical();
							
							GUILayout.BeginHorizontal();
							GUILayout.Label("Height : "+((Mathf.Round((height*1000)))/1000), "LabelText");
							GUILayout.FlexibleSpace();
							if(inrect || editing)
							{
								setheight = GUILayout.TextField(setheight, 18);	
							}
							else
							{
								GUILayout.Label(setheight, GUI.skin.GetStyle("TextField"));	
							}
							GUILayout.EndHorizontal();
							
							GUILayout.BeginHorizontal();
							GUILayout.Label("Width : "+((Mathf.Round((width*1000)))/1000), "LabelText");
							GUILayout.FlexibleSpace();
							if(inrect || editing)
							{
								setwidth = GUILayout.TextField(setwidth, 18);	
							}
							else
							{
								GUILayout.Label(setwidth, GUI.skin.GetStyle("TextField"));	
							}
							GUILayout.EndHorizontal();
							
							GUILayout.BeginHorizontal();
							GUILayout.Label("Depth : "+((Mathf.Round((depth*1000)))/1000), "LabelText");
							GUILayout.FlexibleSpace();
							if(inrect || editing)
							{
								setdepth = GUILayout.TextField(setdepth, 18);	
							}
							else
							{
								GUILayout.Label(setdepth, GUI.skin.GetStyle("TextField"));	
							}
							GUILayout.EndHorizontal();
							
							GUILayout.BeginHorizontal();
							GUILayout.Label("Material To Stretch ", "LabelText");
							GUILayout.FlexibleSpace();
							
							// Toggling stretch rebuilds straight away and records an undo step,
							// without waiting for the text commit.
							bool toggle = GUILayout.Toggle(StretchTexture, "");
							if(toggle != StretchTexture)
							{
								StretchTexture = !StretchTexture;
								SettingsApply();
								RecordUndo();
							}

							GUILayout.EndHorizontal();
							
							bool xscaled;
							bool yscaled;
							bool zscaled;
							// A scale of exactly 1 or -1 counts as unscaled, so a mirrored axis
							// alone does not offer Accept Scale.
							if(transform.localScale.x != 1 && transform.localScale.x != -1)
							{
								xscaled = true;
							}
							else
							{
								xscaled = false;
							}
							
							if(transform.localScale.y != 1 && transform.localScale.y != -1)
							{
								yscaled = true;
							}
							else
							{
								yscaled = false;
							}
							
							if(transform.localScale.z != 1 && transform.localScale.z != -1)
							{
								zscaled = true;
							}
							else
							{
								zscaled = false;
							}
							
							if(xscaled || yscaled || zscaled)
							{
								GUILayout.BeginHorizontal();
								if(GUILayout.Button("Edit Points"))
								{
									EditMe();
								}
							
								if(GUILayout.Button("Accept Scale"))
								{
									// Folds the transform scale into the size text (sw 2 at scale
									// 1.5 gives "3") and resets scale to ±1, keeping mirroring.
									// Only the text changes here. When not editing, the commit
									// block below sees it differ from the baseline, then clamps
									// and applies it with an undo step.
									setwidth = ((sw) * Mathf.Abs(transform.localScale.x)).ToString(CultureInfo.InvariantCulture);
									setheight = ((sh) * Mathf.Abs(transform.localScale.y)).ToString(CultureInfo.InvariantCulture);
									setdepth = ((sd) * Mathf.Abs(transform.localScale.z)).ToString(CultureInfo.InvariantCulture);
									transform.localScale = new Vector3(Mathf.Sign(transform.localScale.x),Mathf.Sign(transform.localScale.y),Mathf.Sign(transform.localScale.z));
									Toolset.SelectionRefresh = true;
								}
								if(GUILayout.Button("Reset Scale"))
								{
									// Drops the scale without changing dimensions, so the object
									// returns to its stored size.
									transform.localScale = new Vector3(Mathf.Sign(transform.localScale.x),Mathf.Sign(transform.localScale.y),Mathf.Sign(transform.localScale.z));
									Toolset.SelectionChanged = true;
									Toolset.SelectionRefresh = true;
								}
								GUILayout.EndHorizontal();
							}
							else
							{
								GUILayout.BeginHorizontal();
								GUILayout.FlexibleSpace();
								if(GUILayout.Button("Edit Points"))
								{
									EditMe();
								}
								GUILayout.EndHorizontal();
							}
							
							GUILayout.FlexibleSpace();
							GUILayout.EndVertical();
							
						
						// Editing starts when a control takes keyboard focus while the mouse is
						// over the box. It ends on Enter, on a click outside the box, or when
						// focus leaves that control.
						if(!editing && GUIUtility.keyboardControl != 0 && inrect)
						{
							editing = true;
							editcontrol = GUIUtility.keyboardControl;
						}
						else if(editing)
						{
							if(Input.GetKeyUp(KeyCode.Return) || Input.GetKeyUp(KeyCode.KeypadEnter))
							{
								editing = false;
								editcontrol = 0;
							}
							if(Input.GetMouseButtonDown(0) || Input.GetMouseButtonDown(1))
							{
								if(!inrect)
								{
									editing = false;
									editcontrol = 0;
								}
							}
							if(GUIUtility.keyboardControl == 0 || GUIUtility.keyboardControl != editcontrol)
							{
								editing = false;
								editcontrol = 0;
							}
						}
						
						// Edits commit only when not editing and outside Repaint events. Each
						// changed field is stripped to digits and dots, parsed, clamped to 0.1..50
						// and rounded to three decimals: "12a.5" becomes 12.5 and "75" becomes 50.
						// An empty or unparsable field keeps its old value.
						if(!editing && Event.current.type != EventType.Repaint)
						{
							bool setalterations = false;
							float parsedValue;
							if(osetwidth != setwidth)
							{
								// Only digits and dots are kept; input with several dots does not
								// parse and leaves the old value.
								setwidth = System.Text.RegularExpressions.Regex.Replace(setwidth,"[^0-9.]","");
								if(setwidth != "" && float.TryParse(setwidth, NumberStyles.Float, CultureInfo.InvariantCulture, out parsedValue))
								{
									sw = parsedValue;
									sw = Mathf.Clamp(sw,.1f,50);
									osetwidth = ((Mathf.Round(sw*1000))/1000).ToString(CultureInfo.InvariantCulture);
									setwidth = osetwidth;
									setalterations = true;
								}
							}
							if(osetheight != setheight)
							{
								setheight = System.Text.RegularExpressions.Regex.Replace(setheight,"[^0-9.]","");
								if(setheight != "" && float.TryParse(setheight, NumberStyles.Float, CultureInfo.InvariantCulture, out parsedValue))
								{
									sh = parsedValue;
									sh = Mathf.Clamp(sh,.1f,50);
									osetheight = ((Mathf.Round(sh*1000))/1000).ToString(CultureInfo.InvariantCulture);
									setheight = osetheight;
									setalterations = true;
								}
							}
							if(osetdepth != setdepth)
							{
								setdepth = System.Text.RegularExpressions.Regex.Replace(setdepth,"[^0-9.]","");
								if(setdepth != "" && float.TryParse(setdepth, NumberStyles.Float, CultureInfo.InvariantCulture, out parsedValue))
								{
									sd = parsedValue;
									sd = Mathf.Clamp(sd,.1f,50);
									osetdepth = ((Mathf.Round(sd*1000))/1000).ToString(CultureInfo.InvariantCulture);
									setdepth = osetdepth;
									setalterations = true;
								}
							}
							
							// One rebuild and one undo step cover all fields changed in this pass.
							if(setalterations)
							{
								SettingsApply();
								RecordUndo();
							}
							
						}	
					}
		}
		#endregion
		
		#region UndoSystem
		/// <summary>
		/// Snapshot of the editable state. PolyPoints is cloned so that later in-place rescaling in
		/// SettingsApply cannot alter stored entries. editshift is consumed here.
		/// </summary>
		UndoHistory GetUndoValues(UndoHistory newundo)
		{
			newundo.sw = sw;
			newundo.sh = sh;
			newundo.sd = sd;
			newundo.StretchTexture = StretchTexture;
			newundo.localscale = transform.localScale;
			newundo.PolyPoints = (Vector3[])PolyPoints.Clone();
			newundo.shift = editshift;
			editshift = Vector3.zero;
			return newundo;
		}
		
		/// <summary>
		/// Setting width and depth to the stored sw and sd makes the rescale factor in
		/// SettingsApply 1. The restored points are therefore used unchanged, while height takes
		/// sh. GetSettings then refreshes the field text and baselines.
		/// </summary>
		UndoHistory SetUndoValues(UndoHistory restoreundo)
		{
			sw = restoreundo.sw;
			sd = restoreundo.sd;
			sh = restoreundo.sh;
			StretchTexture = restoreundo.StretchTexture;
			transform.localScale = restoreundo.localscale;
			PolyPoints = (Vector3[])restoreundo.PolyPoints.Clone();
			width = sw;
			depth = sd;
			
			SettingsApply();
			GetSettings();
			return restoreundo;
		}
	
		class UndoHistory
		{
			public float sw,sh,sd;
			public bool StretchTexture;
			public Vector3 localscale;
			public Vector3[] PolyPoints;
			public Vector3 shift;
		}

		
		/// <summary>
		/// A new step clears the redo list and trims old entries. It then appends the current state
		/// and registers this object with UndoClass.
		/// </summary>
		public void RecordUndo()
		{
			redohistory.Clear();
			RemoveUndo();
			UndoHistory newundo = new UndoHistory();
			newundo = GetUndoValues(newundo);
		
			undohistory.Add(newundo);
			UndoClass.UndoRegister(this);
		}
		
		/// <summary>
		/// Drops the oldest entries down to UndoClass.UndoLength before an append, so the list
		/// peaks at UndoLength + 1. With a length of 3 and 5 entries, 2 are removed and the next
		/// add makes 4.
		/// </summary>
		public void RemoveUndo()
		{
			if(undohistory.Count >= UndoClass.UndoLength)
			{
				int removecount = undohistory.Count - UndoClass.UndoLength;

				for(int i=0; i < removecount; i++)
				{
					undohistory.RemoveAt(0);
				}
				
			}
		}
		
		/// <summary>
		/// Needs two entries because the last one is the current state. The entry before it is
		/// restored, and the last moves to redo. The undone entry's shift is applied negated,
		/// through local space, to move the object back from an edit.
		/// </summary>
		public void Undo()
		{	
			if(undohistory.Count > 1)
			{
				UndoHistory restoreundo = undohistory[undohistory.Count-2];
				transform.position = transform.TransformPoint(-undohistory[undohistory.Count-1].shift);
				restoreundo = SetUndoValues(restoreundo);
				
				redohistory.Add(undohistory[undohistory.Count-1]);
				undohistory.RemoveAt(undohistory.Count-1);
			}
			
		}
		
		/// <summary>
		/// Reapplies the newest redo entry and applies its shift forward. The entry then moves back
		/// onto the undo list as the current state.
		/// </summary>
		public void Redo()
		{
			if(redohistory.Count > 0)
			{
				UndoHistory restoreundo = redohistory[redohistory.Count-1];
				transform.position = transform.TransformPoint(restoreundo.shift);
				restoreundo = SetUndoValues(restoreundo);
			
				undohistory.Add(redohistory[redohistory.Count-1]);
				redohistory.RemoveAt(redohistory.Count-1);
			}
		}
		#endregion		

}
