/*
 * Builds a walled floor-plan prism from a polygon of points and lets the user resize, restretch,
 * re-edit and undo it through an on-screen settings window. The prism has a floor, one quad wall
 * per edge, and a ceiling drawn on a child object. Points are kept in local space around the
 * object's origin. SetStructure appends floor, ceiling and wall geometry to shared lists, and
 * Calculate copies those lists into the render, collider and ceiling meshes; SettingsApply and
 * EditReturn clear the lists before calling the two in that order. Committed settings changes push
 * a snapshot onto the undo list, and point editing hands world-space copies to Toolset and takes
 * them back in EditReturn.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Globalization;

public class Venue_Outline : MonoBehaviour {
	
	/// <summary>
	/// Holds one index list; after SetStructure, alltriangles keeps them in a fixed order (0 floor,
	/// 1 ceiling, 2 walls), and Calculate reads them by those positions.
	/// </summary>
	private class Submesh{
		public List<int> Tri=new List<int>();
	}
	
	
	private string PrefabName = "Venue_Outline";
	public Vector3[] PolyPoints;
	public float height;
	public float width;
	public float depth;
	public bool StretchTexture;
	public GUISkin SettingsSkin;
	/// <summary>
	/// Needs at least three entries, as Awake and UpdateMaterials index them: 0 is the floor, 1 the
	/// walls and 2 the ceiling.
	/// </summary>
	public Material[] PrefabMaterials;
	
	/// <summary>
	/// Running x/z bounding box of the points; initval stays false until the first point seeds all
	/// four bounds.
	/// </summary>
	private class scaleoffset{
		public bool initval;
		public float minvxpos;
		public float maxvxpos;
		public float minvzpos;
		public float maxvzpos;

	}
	scaleoffset so;
	
	private bool ShowSettings=false;
	/// <summary>
	/// Sizes as last parsed or restored, rounded to three decimals; SettingsApply takes them as the
	/// target width, height and depth.
	/// </summary>
	private float sw;
	private float sh;
	private float sd;
	private float SettingsWidth;
	private float SettingsHeight;
	private float expandedheight = 175;
	private string setwidth;
	private string setheight;
	private string setdepth;
	/// <summary>
	/// Last committed text of each field; a field whose text differs from its copy is parsed and
	/// applied once editing ends.
	/// </summary>
	private string osetwidth;
	private string osetheight;
	private string osetdepth;
	/// <summary>
	/// True while a size field holds keyboard focus inside the panel; editcontrol records which
	/// control it is, so focus moving elsewhere ends editing.
	/// </summary>
	private bool editing;
	private int editcontrol;
	
	private string PName;
	
	private Mesh mesh;
	private MeshCollider meshCol;
	private Mesh colmesh;
	private GameObject Ceiling;
	private Mesh Ceilingmesh;
	private Material[] CeilingMats = new Material[1];
	
	/// <summary>
	/// Parallel per-vertex lists filled by SetStructure; each vertex add is matched by one normal
	/// and one uv add, so they stay the same length. They are only appended to, so a rebuild must
	/// clear them first.
	/// </summary>
	List<Vector3> vertices = new List<Vector3>();
	List<Vector3> normals = new List<Vector3>();
	List<Vector2> uv = new List<Vector2>();
	List<Submesh> alltriangles = new List<Submesh>();
	
	// Undo ////////////////////////////////////////////////////////////////////////////////////
	private class UndoHistory{
		public float sw;
		public float sh;
		public float sd;
		public bool StretchTexture;
		public Vector3 localscale;
		public Vector3[] PolyPoints;
		public Vector3 shift;
	}
	/// <summary>
	/// The last undo entry is treated as the current state, so Undo restores the one before it;
	/// redohistory holds states undone since the last new record.
	/// </summary>
	List<UndoHistory> undohistory = new List<UndoHistory>();
	List<UndoHistory> redohistory = new List<UndoHistory>();
	/// <summary>
	/// Set by EditReturn and consumed by the next snapshot, which resets it to zero.
	/// </summary>
	Vector3 editshift;
	////////////////////////////////////////////////////////////////////////////////////////////
	
	// Use this for initialization
	void Awake () {
		
		PName = PrefabName.Replace("_"," ");
		
		// The ceiling lives on a child object with its own renderer, which uses material 2 and
		// casts no shadows. Its local transform is kept at identity so its mesh, built from the
		// parent's vertices, lines up.
		Ceiling = new GameObject("Ceiling");
		Ceiling.AddComponent<MeshFilter>();
		Ceiling.AddComponent<MeshRenderer>();
		Ceiling.transform.parent = transform;
		Ceiling.transform.localPosition = Vector3.zero;
		Ceiling.transform.localRotation = Quaternion.identity;
		Ceiling.transform.localScale = Vector3.one;
		Ceiling.renderer.castShadows = false;
		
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
		
		// Swaps each prefab material for a user material of the same name when one exists.
		for(int i=0;i<PrefabMaterials.Length;i++){
			int ci = AssetManager.UserMaterial.FindIndex(item => item.name == PrefabMaterials[i].name);
			if(ci!=-1){
				PrefabMaterials[i] = AssetManager.UserMaterial[ci];
			}
		}
		
		CeilingMats[0] = PrefabMaterials[2];
		Ceiling.renderer.materials = CeilingMats;
		
		// Two materials match the floor and wall submeshes that Calculate sets on the main mesh.
		Material[] Mats = new Material[2];
		Mats[0] = PrefabMaterials[0];
		Mats[1] = PrefabMaterials[1];
		
		renderer.materials = Mats;
		
		// Builds from the serialized PolyPoints; the lists are still fresh here, so nothing needs
		// clearing.
		SetStructure();
		Calculate();
	}
	
	/// <summary>
	/// Reads the materials currently on both renderers back into PrefabMaterials, in the same
	/// floor, wall, ceiling order that Awake uses.
	/// </summary>
	public void UpdateMaterials(){
		PrefabMaterials[0] = renderer.sharedMaterials[0];
		PrefabMaterials[1] = renderer.sharedMaterials[1];
		PrefabMaterials[2] = Ceiling.renderer.sharedMaterials[0];
	}
	
	private void InitData(){
		height = Toolset.PolyHeight;
		StretchTexture=false;
		
		// Toolset points are in world space; subtracting the centre makes them local around this
		// object's origin, which the half-size offsets in SortUV rely on.
		PolyPoints = Toolset.PolyPoints.ToArray();
		OffsetPoints(Toolset.PolyCentre);
		
		so = new scaleoffset();
		for(int i=0;i<PolyPoints.Length;i++){
			pushscaleoffset(so,PolyPoints[i]);
		}
		
		// Width and depth are bounding-box extents, e.g. x values -1, 3 and 2 give a width of 4.
		width = so.maxvxpos - so.minvxpos;
		depth = so.maxvzpos - so.minvzpos;
		
		SetStructure();
		Calculate();
		Toolset.DrawObjectCurrent = gameObject;
		Toolset.ForceSelectObjects.Clear();
		Toolset.ForceSelectObjects.Add(gameObject);
		Toolset.ForceSelect = true;
		
		// Fills the settings values before the first snapshot, so that snapshot stores the rounded
		// sizes.
		GetSettings();
		
		RecordUndo();
	}
	
	private void OffsetPoints(Vector3 CP){
		for(int i=0;i<PolyPoints.Length;i++){
			PolyPoints[i] = PolyPoints[i]-CP;
		}
	}
	
	private void pushscaleoffset(scaleoffset so,Vector3 v){
		if(!so.initval){
			so.minvxpos = v.x;
			so.maxvxpos = v.x;
			so.minvzpos = v.z;
			so.maxvzpos = v.z;
			so.initval=true;
		}else{
			so.minvxpos = (v.x < so.minvxpos)? v.x : so.minvxpos;
			so.maxvxpos = (v.x > so.maxvxpos)? v.x : so.maxvxpos;
			so.minvzpos = (v.z < so.minvzpos)? v.z : so.minvzpos;
			so.maxvzpos = (v.z > so.maxvzpos)? v.z : so.maxvzpos;
		}
	}
	
	/// <summary>
	/// Judges winding from the first floor triangle. If its normal points straight down (y exactly
	/// -1), the whole floor index list is reversed, which flips every triangle. It then builds the
	/// ceiling as a reversed copy shifted by PolyPoints.Length, so it indexes the raised second
	/// block of vertices and faces the other way. The result tells the walls which order to use.
	/// </summary>
	private bool TestWinding(){
		bool Rev=false;
		
		Vector3[] VT = new Vector3[3];
		for(int i=0;i<3;i++){
			VT[i] = PolyPoints[alltriangles[0].Tri[i]];
		}
		
		Vector3 planenorm = Vector3.Cross(VT[1]-VT[0],VT[2]-VT[0]).normalized;
		if(planenorm.y==-1f){
			alltriangles[0].Tri.Reverse();
			Rev=true;
		}
		
		Submesh FlipSubmesh = new Submesh();
		FlipSubmesh.Tri.AddRange(alltriangles[0].Tri);
		FlipSubmesh.Tri.Reverse();
		for(int i=0;i<alltriangles[0].Tri.Count;i++){
			FlipSubmesh.Tri[i] = FlipSubmesh.Tri[i] + PolyPoints.Length;
		}
		alltriangles.Add(FlipSubmesh);
		
		return Rev;
	}
	
	
	/// <summary>
	/// Box-style projection: the largest absolute normal component picks the plane, with ties going
	/// to x over y and to the earlier axis over z. Position is shifted by half the width and depth,
	/// and y is measured down from height; with StretchTexture each axis is divided by its size.
	/// Example: with width 4, x = -2 gives 0 and x = 2 gives 4, or 1 when stretched. Normal (0,1,0)
	/// returns (x, z) and (0.6,0,0.8) returns (x, y).
	/// </summary>
	private Vector2 SortUV(Vector3 Normal,Vector3 Position){
		int AxisIndex;
		Vector3 UVpos=new Vector3();
		Vector2 RetUV = new Vector2();
		
		Normal = new Vector3(Mathf.Abs(Normal.x),Mathf.Abs(Normal.y),Mathf.Abs(Normal.z));
		
		UVpos = new Vector3(Position.x+(width/2),height-Position.y,Position.z+(depth/2));
		
		if(StretchTexture){
			UVpos = Vector3.Scale(UVpos,new Vector3(1f/width,1f/height,1f/depth));
		}
		
		AxisIndex = (Normal[0]>=Normal[1])? 0 : 1;
		AxisIndex = (Normal[AxisIndex]>=Normal[2])? AxisIndex : 2;
		
		if(AxisIndex==0){
			RetUV = new Vector2(UVpos.z,UVpos.y);
		}
		if(AxisIndex==1){
			RetUV = new Vector2(UVpos.x,UVpos.z);
		}
		if(AxisIndex==2){
			RetUV = new Vector2(UVpos.x,UVpos.y);
		}
		
		return RetUV;
	}
	
	
	/// <summary>
	/// Fewer than three points adds nothing. Vertex layout is N floor points, then N ceiling points
	/// raised by height, then four per wall, 6N in total; a square gives 4+4+16 = 24.
	/// </summary>
	private void SetStructure(){
		
		if(PolyPoints.Length>2){
			//Set the main face
			int[] topPolyIndices = MeshOp.TripolyTriangulate(PolyPoints);
			Submesh PolySubmesh = new Submesh();
			PolySubmesh.Tri.AddRange(topPolyIndices);
			alltriangles.Add(PolySubmesh);
			
			
			bool RevWind=false;
			// TestWinding adds the ceiling submesh at index 1, so the wall submesh added below
			// lands at index 2.
			RevWind = TestWinding();
			
			//PlaneFace
			for(int i=0;i<PolyPoints.Length;i++){
				vertices.Add(PolyPoints[i]);
				normals.Add(new Vector3(0f,1f,0f));
				uv.Add(SortUV(new Vector3(0f,1f,0f),PolyPoints[i]));
			}
			
			
			// Ceiling face
			for(int i=0;i<PolyPoints.Length;i++){
				vertices.Add(new Vector3(PolyPoints[i].x,PolyPoints[i].y+height,PolyPoints[i].z));
				normals.Add(new Vector3(0f,-1f,0f));
				uv.Add(SortUV(new Vector3(0f,-1f,0f),new Vector3(PolyPoints[i].x,PolyPoints[i].y+height,PolyPoints[i].z)));
			}
			
			
			// Create quad walls
			Submesh SideSubmesh = new Submesh();
			alltriangles.Add(SideSubmesh);
			// Each wall joins point i-1 to point i, with i = 0 wrapping to the last point, so N
			// walls close the loop. Each wall gets its own four vertices (top and bottom of the
			// previous point, then of the current one), so it carries its own flat normal instead
			// of sharing one with its neighbours.
			for(int i=0;i<PolyPoints.Length;i++){
				int[] vi = new int[4];
				if(i==0){
					vertices.Add(new Vector3(PolyPoints[PolyPoints.Length-1].x,PolyPoints[PolyPoints.Length-1].y+height,PolyPoints[PolyPoints.Length-1].z));
					vi[0] = vertices.Count-1;
					vertices.Add(PolyPoints[PolyPoints.Length-1]);
					vi[1] = vertices.Count-1;
				}else{
					vertices.Add(new Vector3(PolyPoints[i-1].x,PolyPoints[i-1].y+height,PolyPoints[i-1].z));
					vi[0] = vertices.Count-1;
					vertices.Add(PolyPoints[i-1]);
					vi[1] = vertices.Count-1;
				}
				vertices.Add(new Vector3(PolyPoints[i].x,PolyPoints[i].y+height,PolyPoints[i].z));
				vi[2] = vertices.Count-1;
				vertices.Add(PolyPoints[i]);
				vi[3] = vertices.Count-1;
				
				// With reversed winding the cross product is taken from another corner and in
				// another order, so the normal agrees with the triangle order written below.
				Vector3 QuadN;
				if(!RevWind){
					QuadN = Vector3.Cross(vertices[vi[1]]-vertices[vi[0]],vertices[vi[2]]-vertices[vi[0]]).normalized;
				}else{
					QuadN = Vector3.Cross(vertices[vi[1]]-vertices[vi[2]],vertices[vi[0]]-vertices[vi[2]]).normalized;
				}
				
				for(int x=0;x<4;x++){
					normals.Add(QuadN);
					uv.Add(SortUV(QuadN,vertices[vi[x]]));
				}
				
				// Two triangles per quad, written in mirrored order when the floor was reversed.
				if(RevWind){
					alltriangles[2].Tri.Add(vi[2]);
					alltriangles[2].Tri.Add(vi[1]);
					alltriangles[2].Tri.Add(vi[0]);
					alltriangles[2].Tri.Add(vi[2]);
					alltriangles[2].Tri.Add(vi[3]);
					alltriangles[2].Tri.Add(vi[1]);
				}else{
					alltriangles[2].Tri.Add(vi[0]);
					alltriangles[2].Tri.Add(vi[1]);
					alltriangles[2].Tri.Add(vi[2]);
					alltriangles[2].Tri.Add(vi[1]);
					alltriangles[2].Tri.Add(vi[3]);
					alltriangles[2].Tri.Add(vi[2]);
				}
				
			}
		
		}
	}
	
	
	/// <summary>
	/// The render mesh gets submesh 0 (floor) and 1 (walls); a new collider mesh gets the same two
	/// submeshes but positions only; the ceiling mesh reuses all vertex data but draws only
	/// alltriangles[1]. With fewer than three points nothing changes, and the old meshes stay.
	/// </summary>
	private void Calculate(){
		
		if(PolyPoints.Length>2){
			mesh = GetComponent<MeshFilter>().mesh;
			mesh.Clear();
			mesh.name=PrefabName+"_Mesh";
			mesh.vertices = vertices.ToArray();
			mesh.uv = uv.ToArray();
			mesh.normals = normals.ToArray();
			
			// Tangents are solved after vertices, uv and normals are set; the ceiling mesh copies
			// them from here.
			MeshOp.TangentSolver(mesh);
			
			mesh.subMeshCount=2;
			mesh.SetTriangles(alltriangles[0].Tri.ToArray(), 0);
			mesh.SetTriangles(alltriangles[2].Tri.ToArray(), 1);
			
			//Collider Sharedmesh
			meshCol = 	gameObject.GetComponent<MeshCollider>();
			colmesh = new Mesh();
			colmesh.name = "_CM_"+PrefabName+"_Mesh";
			colmesh.vertices = vertices.ToArray();
			colmesh.subMeshCount=2;
			colmesh.SetTriangles(alltriangles[0].Tri.ToArray(), 0);
			colmesh.SetTriangles(alltriangles[2].Tri.ToArray(), 1);
			meshCol.sharedMesh = colmesh;
		
			Ceilingmesh = new Mesh();
			Ceilingmesh.vertices = mesh.vertices;
			Ceilingmesh.uv = mesh.uv;
			Ceilingmesh.normals = mesh.normals;
			Ceilingmesh.tangents = mesh.tangents;
			Ceilingmesh.subMeshCount=1;
			Ceilingmesh.SetTriangles(alltriangles[1].Tri.ToArray(), 0);
			
			Ceiling.GetComponent<MeshFilter>().mesh = Ceilingmesh;
			Ceiling.transform.localPosition = Vector3.zero;
			Ceiling.transform.localRotation = Quaternion.identity;
			Ceiling.transform.localScale = Vector3.one;
			
		}
	}
	
	
	
	
	
	
	
	
	
	//GUI Settings////////////////////////////////////////////////////////////////////////////////
	private void ShowEdit(){
		// The panel shows only when exactly one object is selected and it is this one.
		if(Toolset.Selections.Count>0 && Toolset.Selections.Count<2){
			if(Toolset.Selections[0]==gameObject){
				GetSettings();
				ShowSettings = true;
			}else{
				ShowSettings = false;
			}
		}else{
			ShowSettings = false;
		}
	}
	
	private void OnGUI() {
		if(ShowSettings){
			
			FGUI.SetUp();
			GUI.skin = SettingsSkin;
			if(Toolset.expandsidebar){
				SettingsHeight = expandedheight;
			}else{
				SettingsHeight = 50;
			}
			
			// Window 99 sits directly under the transform panel and is skipped for group
			// selections.
			SettingsWidth = Toolset.ToolTipRect.width;
			if(!Toolset.GroupSelection){
				Toolset.SettingsRect = FGUI.Window(99, new Rect(Toolset.TransformRect.x , Toolset.TransformRect.y+Toolset.TransformRect.height, SettingsWidth, SettingsHeight), Settings, string.Empty);	
			}
			
		}
	}

	/// <summary>
	/// Rounds each size to three decimals, so 2.34567 becomes 2.346, and stores it both as field
	/// text and in sw/sh/sd. The copies match the text, so nothing counts as edited until the user
	/// types.
	/// </summary>
	private void GetSettings(){
		
		setwidth = (Mathf.Round(width*1000)/1000).ToString(CultureInfo.InvariantCulture);
		setheight = (Mathf.Round(height*1000)/1000).ToString(CultureInfo.InvariantCulture);
		setdepth = (Mathf.Round(depth*1000)/1000).ToString(CultureInfo.InvariantCulture);
		
		sw = Mathf.Round(width*1000)/1000;
		sh = Mathf.Round(height*1000)/1000;
		sd = Mathf.Round(depth*1000)/1000;
		
		osetwidth = setwidth;
		osetheight = setheight;
		osetdepth = setdepth;
		
	}
	
	/// <summary>
	/// Applies sw/sh/sd only when each is strictly between 0 and 100; otherwise nothing changes.
	/// </summary>
	private void SettingsApply(){
		
		if(sw>0 && sw<100 && sd>0 && sd<100 && sh>0 && sh<100){
			vertices.Clear();
			normals.Clear();
			uv.Clear();
			alltriangles.Clear();
			
			height = sh;
			
			for(int i=0;i<PolyPoints.Length;i++){
				// Scales x and z by new size over old, i.e. x * sw / width; with width 4, sw 6 and
				// x 2 the result is 3. Y is untouched, and only height changes vertically.
				PolyPoints[i] = new Vector3( PolyPoints[i].x/(width/2)*(sw/2) , PolyPoints[i].y , PolyPoints[i].z/(depth/2)*(sd/2));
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
	/// Takes back edited world points: editshift stores where the new centre lies in the old local
	/// space, the object moves there, and the points are converted into local space around it.
	/// Width and depth are then recomputed from the bounds.
	/// </summary>
	public void EditReturn(){
		
		vertices.Clear();
		normals.Clear();
		uv.Clear();
		alltriangles.Clear();
		
		editshift = transform.InverseTransformPoint(Toolset.PolyCentre);
		transform.position = Toolset.PolyCentre;
		
		PolyPoints = Toolset.PolyPoints.ToArray();
		for(int i=0;i<PolyPoints.Length;i++){
			PolyPoints[i] = transform.InverseTransformPoint(PolyPoints[i]);
		}

		so = new scaleoffset();
		for(int i=0;i<PolyPoints.Length;i++){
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
		// Invoke with zero delay runs the snapshot after this call returns, not inside it; the
		// snapshot then consumes editshift.
		Invoke("RecordUndo", 0f);
		
	}
	
	/// <summary>
	/// Leaves the mesh unchanged; it only reselects this object and refreshes the panel.
	/// </summary>
	public void EditCancel(){
		Toolset.DrawObjectCurrent = gameObject;
		Toolset.ForceSelectObjects.Clear();
		Toolset.ForceSelectObjects.Add(gameObject);
		Toolset.ForceSelect = true;
		
		ShowEdit();
	}
	
	/// <summary>
	/// Copies the floor points and their raised copies into Toolset in world space, along with
	/// centre, top centre, up direction and height. It also registers this object for EditReturn or
	/// EditCancel and switches Toolset into drawing mode.
	/// </summary>
	private void EditMe(){
		
		Toolset.LastToolTip = "Edit Venue Outline ^ Click on corner points to move \n Double LMB to Accept Edit \n Right Click Cancel ^ [LMB] Drag Point \n [LShift] Move Camera  \n [LCtrl + LMB] Drag Point Insert \n [LAlt + LMB] Remove Point";
		
		//Set Up Draw variables //////////////////////////////////////////////////////////////////////////
		Toolset.PolyPoints.Clear();
		Toolset.TPolyPoints.Clear();
		
		for(int i=0;i<PolyPoints.Length;i++){
			Toolset.PolyPoints.Add(transform.TransformPoint(PolyPoints[i]));
			Toolset.TPolyPoints.Add(transform.TransformPoint(new Vector3(PolyPoints[i].x,PolyPoints[i].y+height,PolyPoints[i].z)));
		}
		
		
		Toolset.PolyUpDir = transform.TransformDirection(Vector3.up);
		Toolset.PolyCentre = transform.position;
		Toolset.PolyCentreTop = transform.TransformPoint(new Vector3(0f,height,0f));
		
		Toolset.PolyHeight = height;
		Toolset.DrawObjectCurrent = transform.gameObject;
		Toolset.DrawEditing = true;
		Toolset.DrawEditReturn = this;
		Toolset.WasForcedSelection = false;
		/////////////////////////////////
		
		ShowEdit();
		
		Toolset.SelectionRefreshClear=true;
		Toolset.Drawing = true;
		Toolset.DrawMethod = 100; // Structure
		Toolset.DrawPrefabNo = 3;
	}
	
	
	
	/// <summary>
	/// Size fields are editable only while the mouse is over the panel or a field is being edited;
	/// otherwise they show as labels styled like fields. Typed values are committed only after
	/// editing ends.
	/// </summary>
	private void Settings(int windowID) {
		
		bool PanelMouseOver = false;
		
		GUI.skin.box.fixedWidth = SettingsWidth;
		GUI.skin.box.fixedHeight = SettingsHeight;
		// The hover test uses the box style's fixed size, so it covers SettingsWidth by
		// SettingsHeight in window coordinates.
		Vector2 bsize = GUI.skin.GetStyle("Box").CalcSize(new GUIContent(string.Empty));
		Rect SettingsBoundRect = new Rect(0, 0, bsize.x, bsize.y);
		if (SettingsBoundRect.Contains(Event.current.mousePosition)) {
			PanelMouseOver = true;
		}else{
			PanelMouseOver = false;
		}
		
		if(!Toolset.expandsidebar){
			GUILayout.BeginHorizontal();
			if(GUILayout.Button(string.Empty,"Expand-None")){
				Toolset.expandsidebar = true;
			}
			GUILayout.Label(PName+" Settings");
			GUILayout.FlexibleSpace();
			GUILayout.EndHorizontal();
			
		}else{
			GUILayout.BeginHorizontal();
			if(GUILayout.Button(string.Empty,"Expand-Down")){
				Toolset.expandsidebar = false;
			}
			GUILayout.Label(PName+" Settings");
			GUILayout.FlexibleSpace();
			GUILayout.EndHorizontal();
			GUILayout.BeginVertical();
			
			GUILayout.BeginHorizontal();
			GUILayout.Label("Height : "+Mathf.Round(height*1000)/1000,"LabelText");
			GUILayout.FlexibleSpace();
			if(PanelMouseOver || editing){
				setheight = GUILayout.TextField(setheight,18);
			}else{
				GUILayout.Label(setheight,GUI.skin.GetStyle("TextField"));
			}
			GUILayout.EndHorizontal();
			
			GUILayout.BeginHorizontal();
			GUILayout.Label("Width : "+Mathf.Round(width*1000)/1000,"LabelText");
			GUILayout.FlexibleSpace();
			if(PanelMouseOver || editing){
				setwidth = GUILayout.TextField(setwidth,18);
			}else{
				GUILayout.Label(setwidth,GUI.skin.GetStyle("TextField"));
			}
			GUILayout.EndHorizontal();
			
			GUILayout.BeginHorizontal();
			GUILayout.Label("Depth : "+Mathf.Round(depth*1000)/1000,"LabelText");
			GUILayout.FlexibleSpace();
			if(PanelMouseOver || editing){
				setdepth = GUILayout.TextField(setdepth,18);
			}else{
				GUILayout.Label(setdepth,GUI.skin.GetStyle("TextField"));
			}
			GUILayout.EndHorizontal();
			
			GUILayout.BeginHorizontal();
			GUILayout.Label("Material To Stretch ","LabelText");
			GUILayout.FlexibleSpace();
			// Toggling reapplies the current sizes so the UVs are rebuilt with or without
			// stretching.
			bool StretchToggle = GUILayout.Toggle(StretchTexture,string.Empty);
			if(StretchToggle!=StretchTexture){
				StretchTexture = !StretchTexture;
				SettingsApply();
				RecordUndo();
			}
			GUILayout.EndHorizontal();
			
			
			// Any axis scale other than 1 or -1 stretches the mesh, so extra buttons let the user
			// bake that scale into the sizes or discard it.
			bool ScaleWarnx = (transform.localScale.x!=1 && transform.localScale.x!=-1)?true:false;
			bool ScaleWarny = (transform.localScale.y!=1 && transform.localScale.y!=-1)?true:false;
			bool ScaleWarnz = (transform.localScale.z!=1 && transform.localScale.z!=-1)?true:false;
			
			if(ScaleWarnx || ScaleWarny || ScaleWarnz){
				GUILayout.BeginHorizontal();
				if(GUILayout.Button("Edit Points")){
					EditMe();
				}
				// Writes the scaled sizes into the field text (sw 2 at scale 1.5 gives "3") and
				// keeps only the sign of the scale. The text then differs from its copy, so the
				// commit block below applies it when not editing.
				if(GUILayout.Button("Accept Scale")){
					
					setwidth = (sw*Mathf.Abs(transform.localScale.x)).ToString(CultureInfo.InvariantCulture);
					setheight = (sh*Mathf.Abs(transform.localScale.y)).ToString(CultureInfo.InvariantCulture);
					setdepth = (sd*Mathf.Abs(transform.localScale.z)).ToString(CultureInfo.InvariantCulture);
					
					transform.localScale = new Vector3(Mathf.Sign(transform.localScale.x),Mathf.Sign(transform.localScale.y),Mathf.Sign(transform.localScale.z));
					Toolset.SelectionRefresh=true;
				}
				if(GUILayout.Button("Reset Scale")){
					transform.localScale = new Vector3(Mathf.Sign(transform.localScale.x),Mathf.Sign(transform.localScale.y),Mathf.Sign(transform.localScale.z));
					Toolset.SelectionChanged = true;
					Toolset.SelectionRefresh=true;
				}
				GUILayout.EndHorizontal();
			}else{
				GUILayout.BeginHorizontal();
				GUILayout.FlexibleSpace();
				if(GUILayout.Button("Edit Points")){
					EditMe();
				}
				GUILayout.EndHorizontal();
			}
			
			GUILayout.FlexibleSpace();
			GUILayout.EndVertical();
			
			
			
			// Editing starts when a control has focus while the mouse is over the panel. It ends
			// on Enter, on a click outside the panel, or when focus is lost or moves to another
			// control.
			if(!editing){
				if( GUIUtility.keyboardControl!=0 && PanelMouseOver){
					editing=true;
					editcontrol = GUIUtility.keyboardControl;
				}
			}else{
				if(Input.GetKeyUp(KeyCode.Return) || Input.GetKeyUp(KeyCode.KeypadEnter)){
					editing=false;
					editcontrol=0;
				}
				if(Input.GetMouseButtonDown(0) || Input.GetMouseButtonDown(1)){
					if(!PanelMouseOver){
						editing=false;
						editcontrol=0;
					}
				}
				if(GUIUtility.keyboardControl==0 || GUIUtility.keyboardControl!=editcontrol){
					editing=false;
					editcontrol=0;
				}
			}
			
			if(!editing){
				// Each changed field is cleaned, parsed, clamped to 0.1..50 and rounded, so "75"
				// becomes 50 and "0.01" becomes 0.1. All changed fields go through one
				// SettingsApply and one undo record.
				bool DoUpdate = false;
				float parsedValue;
				
				if(osetwidth!=setwidth){
					// Everything except digits and dots is removed, so a minus sign is dropped. An
					// empty result, or one that does not parse such as "1..2", leaves the old value
					// in place.
					setwidth=Regex.Replace(setwidth, "[^0-9.]", string.Empty);
					if(setwidth!=string.Empty && float.TryParse(setwidth, NumberStyles.Float, CultureInfo.InvariantCulture, out parsedValue)){
						sw = parsedValue;
						sw = Mathf.Clamp(sw, 0.1f,50f);
						osetwidth = (Mathf.Round(sw*1000)/1000).ToString(CultureInfo.InvariantCulture);
						setwidth = osetwidth;
						DoUpdate=true;
					}
				}
				
				if(osetheight!=setheight){
					setheight=Regex.Replace(setheight, "[^0-9.]", string.Empty);
					if(setheight!=string.Empty && float.TryParse(setheight, NumberStyles.Float, CultureInfo.InvariantCulture, out parsedValue)){
						sh = parsedValue;
						sh = Mathf.Clamp(sh, 0.1f,50f);
						osetheight = (Mathf.Round(sh*1000)/1000).ToString(CultureInfo.InvariantCulture);
						setheight = osetheight;
						DoUpdate=true;
					}
				}
				
				if(osetdepth!=setdepth){
					setdepth=Regex.Replace(setdepth, "[^0-9.]", string.Empty);
					if(setdepth!=string.Empty && float.TryParse(setdepth, NumberStyles.Float, CultureInfo.InvariantCulture, out parsedValue)){
						sd = parsedValue;
						sd = Mathf.Clamp(sd, 0.1f,50f);
						osetdepth = (Mathf.Round(sd*1000)/1000).ToString(CultureInfo.InvariantCulture);
						setdepth = osetdepth;
						DoUpdate=true;
					}
				}
				
				if(DoUpdate){
					SettingsApply();
					RecordUndo();
				}
			}
			
		}
		
	}
	
	
	
	
	
	
	//Undo
	private UndoHistory GetUndoValues(UndoHistory newundo){
		newundo.sw = sw;
		newundo.sh = sh;
		newundo.sd = sd;
		newundo.StretchTexture = StretchTexture;
		newundo.localscale = transform.localScale;
		// Cloned so that later changes to PolyPoints leave the snapshot as it was.
		newundo.PolyPoints = (Vector3[])PolyPoints.Clone();
		newundo.shift = editshift;
		editshift = Vector3.zero;
		return newundo;
	}
	/// <summary>
	/// Setting width and depth equal to sw and sd makes the SettingsApply scale factor 1, so the
	/// restored points are kept as stored while height, stretching and the mesh are rebuilt.
	/// </summary>
	private UndoHistory SetUndoValues(UndoHistory restoreundo){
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
	/// <summary>
	/// Any new record clears the redo history.
	/// </summary>
	public void RecordUndo(){
		redohistory.Clear();
		RemoveUndo();
		UndoHistory newundo = new UndoHistory();
		newundo = GetUndoValues(newundo);
		undohistory.Add(newundo);
		UndoClass.UndoRegister(this);
	}
	/// <summary>
	/// Drops the oldest entries until UndoClass.UndoLength remain; with a length of 3, four entries
	/// drop to three before RecordUndo adds the new one.
	/// </summary>
	public void RemoveUndo(){
		if(undohistory.Count>=UndoClass.UndoLength){
			int removecount = undohistory.Count-UndoClass.UndoLength;
			for(int i=0;i<removecount;i++){
				undohistory.RemoveAt(0);
			}
		}
	}
	/// <summary>
	/// Needs two entries, since the last one is the current state. The object first moves back by
	/// the last entry's shift, reversing the move made in EditReturn; then the previous state is
	/// restored and the current one passes to redo.
	/// </summary>
	public void Undo(){
		if(undohistory.Count>1){
			UndoHistory restoreundo = undohistory[undohistory.Count-2];
			transform.position = transform.TransformPoint(-undohistory[undohistory.Count-1].shift);
			restoreundo = SetUndoValues(restoreundo);
			redohistory.Add(undohistory[undohistory.Count-1]);
			undohistory.RemoveAt(undohistory.Count-1);
		}
	}
	/// <summary>
	/// Moves the object forward by the state's shift, restores that state, and puts it back on the
	/// undo list as current.
	/// </summary>
	public void Redo(){
		if(redohistory.Count>0){
			UndoHistory restoreundo = redohistory[redohistory.Count-1];
			transform.position = transform.TransformPoint(restoreundo.shift);
			restoreundo = SetUndoValues(restoreundo);
			undohistory.Add(redohistory[redohistory.Count-1]);
			redohistory.RemoveAt(redohistory.Count-1);
		}
	}
}
