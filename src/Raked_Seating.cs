/*
 * Builds and edits a block of raked seating. The block is a stepped mesh sized by the corner
 * points p1, p2 and p3, with copies of a seat mesh laid out in rows on each step. SetStructure
 * makes a unit-sized step shell and its two triangle lists. Calculate then scales that shell to
 * the block, sets the collider, places the seats and merges them into the renderer's mesh up to a
 * vertex cap, leaving any extra seats for Update to draw every frame. The two must run in that
 * order, because Calculate scales the shared vertex and UV arrays in place and appends seat
 * submeshes to alltriangles. The OnGUI settings window edits text copies of the values; once
 * editing stops, parsed and clamped values go through SettingsApply to rebuild, and RecordUndo
 * snapshots them for Undo and Redo to replay.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Globalization;

public class Raked_Seating : MonoBehaviour 
{
    /// <summary>
    /// Snapshot of every editable setting plus the transform's local scale. RecordUndo stores one
    /// after each applied change, and SetUndoValues writes one back and rebuilds from it.
    /// </summary>
    private class UndoHistory
	{
        public float sw;
        public float sh;
        public float sd;
        public int Steps;
        public float SeatWidth;
        public float SeatHeight;
        public float SeatDepth;
        public float LegRoom;
        public float Leftsize;
        public float Middlesize;
        public float Rightsize;
		public bool StretchTexture;
		public Vector3 localscale;
	}

    /// <summary>
    /// Corner points of the block's bounding box. Calculate takes width and depth from p1 and p2
    /// and height from p1 and p3, so only their differences matter. SettingsApply rewrites them
    /// centred on x and z, with the base at y 0.
    /// </summary>
    public Vector3 p1;
    public Vector3 p2;
    public Vector3 p3;
	/// <summary>
	/// Number of steps. SetStructure divides the unit block by it, so it must be at least 1; the
	/// settings parser keeps it within 1 to 50.
	/// </summary>
	public int Steps;
    public float SeatHeight;
    public float SeatWidth;
    public float SeatDepth;
    public float LegRoom;
    public float Leftsize;
    public float Middlesize;
    public float Rightsize;
    public bool StretchTexture;
    public GUISkin SettingsSkin;
    public Material[] PrefabMaterials;
    public Mesh Seat;

    /// <summary>
    /// Pending block width, height and depth that SettingsApply builds from. GetSettings copies the
    /// current size in, and the size fields or Accept Scale change them. Undo snapshots store them.
    /// </summary>
    private float sw;
    private float sh;
    private float sd;
    /// <summary>
    /// Settings window height while the sidebar is expanded; collapsed, OnGUI uses 50.
    /// </summary>
    private float expandedheight = 350.0f;
    public string PrefabName = "Raked_Seating";

    private bool ShowSettings;
    private float SettingsWidth;
    private float SettingsHeight;
    /// <summary>
    /// Text shown in each settings field. Each one is compared with its oset twin, which holds the
    /// last applied text, to detect an edit.
    /// </summary>
    private string setwidth;
    private string setheight;
    private string setdepth;
    private string setsteps;
    private string setseatwidth;
    private string setseatheight;
    private string setseatdepth;
    private string setlegroom;
    private string setleft;
    private string setright;
    private string setmiddle;
    /// <summary>
    /// Last applied or last loaded text for each field. A field whose text differs from its twin is
    /// parsed once editing ends.
    /// </summary>
    private string osetwidth;
    private string osetheight;
    private string osetdepth;
    private string osetsteps;
    private string osetseatwidth;
    private string osetseatheight;
    private string osetseatdepth;
    private string osetlegroom;
    private string osetleft;
    private string osetright;
    private string osetmiddle;
	/// <summary>
	/// True while a settings field holds keyboard focus that began with the pointer over the
	/// window. While it is set, typed text is not parsed. editcontrol keeps the focused control's
	/// id, so a focus change ends editing.
	/// </summary>
	private bool editing;
	private int editcontrol;

	/// <summary>
	/// Current block size, measured from the corner points by Calculate.
	/// </summary>
	private float width;
	private float height;
	private float depth;
	/// <summary>
	/// Window title text: PrefabName with underscores turned into spaces.
	/// </summary>
	private string PName;

    private Mesh mesh;
    private MeshCollider meshCol;
    /// <summary>
    /// Collider mesh. It holds the step shell only, never the seats.
    /// </summary>
    private Mesh colmesh;

    /// <summary>
    /// Number of seats that fit in the merged render mesh. moreseats is true when SeatPos holds
    /// more than that, so Update draws the rest.
    /// </summary>
    private int drawableamount;
    private bool moreseats;
    
    /// <summary>
    /// Seat mesh scaled to SeatWidth, SeatHeight and SeatDepth, used by Update for seats beyond the
    /// merge cap.
    /// </summary>
    private Mesh smallchair;
    /// <summary>
    /// Step shell from SetStructure, at unit size until Calculate scales it in place.
    /// </summary>
    private Vector3[] vertices;
    private Vector2[] uvs;
    private Vector3[] normals;
    private int[] triangles;
    private Vector3[] seatvertices;

    /// <summary>
    /// Merged step-and-seat buffers, cleared and refilled by each Calculate that places seats.
    /// </summary>
    private List<Vector3> totseatvertices = new List<Vector3>();
    private List<Vector2> totseatuv = new List<Vector2>();
    private List<Vector3> totseatnormals = new List<Vector3>();
    private List<Vector4> totseattangents = new List<Vector4>();
    /// <summary>
    /// Local position of every seat, in step, then row, then seat order. Update indexes into it
    /// past drawableamount.
    /// </summary>
    private List<Vector3> SeatPos = new List<Vector3>();
    /// <summary>
    /// Index list per submesh: 0 is the treads, 1 is all other step faces, then one list per seat
    /// submesh.
    /// </summary>
    private List<int[]> alltriangles = new List<int[]>();
    
    /// <summary>
    /// The last undo entry is always the current state. Undo moves entries from here to the redo
    /// list and Redo moves them back.
    /// </summary>
    private List<UndoHistory> undohistory = new List<UndoHistory>();
    private List<UndoHistory> redohistory = new List<UndoHistory>();

    /// <summary>
    /// Runs when the component loads. It adds any missing mesh components, swaps in matching user
    /// materials and builds the mesh from the serialized points and settings.
    /// </summary>
    void Awake ()
    {
		PName = PrefabName.Replace("_"," ");
		
        if(gameObject.GetComponent<MeshFilter>() == null)
        {
            gameObject.AddComponent(typeof(MeshFilter));
        }
        if(gameObject.GetComponent<MeshRenderer>() == null)
        {
            gameObject.AddComponent(typeof(MeshRenderer));
        }
        if(gameObject.GetComponent<MeshCollider>() == null)
        {
            gameObject.AddComponent(typeof(MeshCollider));
        }
        
        gameObject.name = (PrefabName + FileIO.GOPrefabName);
        colmesh = new Mesh();
        smallchair = new Mesh();
        
        for(int i = 0; i < PrefabMaterials.Length; i ++)
        {
            // Each prefab material is replaced by the user material of the same name when one
            // exists. No match (-1) keeps the prefab's own material.
            int found = AssetManager.UserMaterial.FindIndex(item => item.name == PrefabMaterials[i].name);
            
            if(found != -1)
            {
                PrefabMaterials[i] = AssetManager.UserMaterial[found];
            }
        }
        // Material slot i draws submesh i. Slots 0 and 1 draw the treads and the other step faces,
        // and slots 2 onward draw the seat submeshes, which is why Update uses slots 2 to 4.
        renderer.materials = PrefabMaterials;
        
        // SetStructure must come first: it rebuilds the unit vertices and resets alltriangles,
        // which Calculate then scales and extends.
        SetStructure();
        Calculate();
    }

    public void UpdateMaterials ()
    {
        // Copies the renderer's current materials back, so the seats Update draws itself use the
        // same ones.
        PrefabMaterials = renderer.sharedMaterials;
    }

    /// <summary>
    /// Sets default sizes, takes the corner points from the Toolset drawing points, builds the mesh
    /// and force-selects this object. It then records the first undo snapshot, which Undo never
    /// removes because it needs two entries to act.
    /// </summary>
    void InitData ()
    {
        p1 = Toolset.DrawP1;
        p2 = Toolset.DrawP2;
        p3 = Toolset.DrawP3;
        Steps = 5;
        SeatHeight = 0.97f;
        SeatWidth = 0.54f;
        SeatDepth = 0.67f;
        LegRoom = 0.33f;
        Leftsize = 0.0f;
        Middlesize = 1.0f;
        Rightsize = 0.0f;
        
        SetStructure();
        Calculate();

        Toolset.DrawObjectCurrent = gameObject;
        Toolset.ForceSelectObjects.Clear();
        Toolset.ForceSelectObjects.Add(gameObject);
        Toolset.ForceSelect = true;
        
        GetSettings();
        RecordUndo();
    }

    /// <summary>
    /// Builds a unit stepped block, x from -0.5 to 0.5, y from 0 to 1 and z from -0.5 to 0.5. Each
    /// face gets its own four vertices so its normal stays flat. It also builds the two index
    /// lists: treads, and everything else.
    /// </summary>
    void SetStructure ()
    {
        int i;
        // incr is one step's share of both depth and height; for example, Steps 5 gives 0.2.
        float hwidth = 0.5f;
        float incr = 1.0f/Steps;
        float max;
        float min;
        float min1;
        float max1;
        
        List<Vector3> vert = new List<Vector3>();
        List<Vector3> norm = new List<Vector3>();
        List<Vector2> UVs = new List<Vector2>();
        
        // Step i covers z from max down to min, with its tread at height max1. Step 0, at +z, is
        // the lowest (0.2 with 5 steps), and the last step, at -z, reaches 1.
        for(i = 0; i < Steps; i ++)
        {
            max = hwidth-(i*incr);
            min = hwidth-((i+1)*incr);
            max1 = ((i+1)*incr);
            min1 = ((i)*incr);

            // Tread quad, facing up.
            vert.Add(new Vector3(-hwidth, max1, min));//0
            vert.Add(new Vector3(-hwidth, max1, max));//1
            vert.Add(new Vector3(hwidth, max1, max));//2
            vert.Add(new Vector3(hwidth, max1, min));//3

            norm.Add(new Vector3(0,1,0));
            norm.Add(new Vector3(0,1,0));
            norm.Add(new Vector3(0,1,0));
            norm.Add(new Vector3(0,1,0));

            UVs.Add(new Vector2( 0 , max1));
            UVs.Add(new Vector2( 0 , min1));
            UVs.Add(new Vector2( 1 , min1));
            UVs.Add(new Vector2( 1 , max1));

            // Only the last step gets a back wall, facing -z, from the floor to its tread. It is
            // inserted right after the tread, which moves that step's later faces up by four
            // indices; this is why the second triangle loop handles the last step on its own.
            if(Steps == 1 || i == Steps-1)
            {
                vert.Add(new Vector3(-hwidth, 0, min));//4
                vert.Add(new Vector3(-hwidth, max1, min));//5
                vert.Add(new Vector3(hwidth, max1, min));//6
                vert.Add(new Vector3(hwidth, 0, min));//7
                
                norm.Add(new Vector3(0,0,-1));
                norm.Add(new Vector3(0,0,-1));
                norm.Add(new Vector3(0,0,-1));
                norm.Add(new Vector3(0,0,-1));

                UVs.Add(new Vector2( 0 , 1 ));
                UVs.Add(new Vector2( 0 , 0 ));
                UVs.Add(new Vector2( 1 , 0 ));
                UVs.Add(new Vector2( 1 , 1 ));
            }

            // Underside at y 0, facing down.
            vert.Add(new Vector3(-hwidth, 0, max));//8
            vert.Add(new Vector3(-hwidth, 0, min));//9
            vert.Add(new Vector3(hwidth, 0, min));//10
            vert.Add(new Vector3(hwidth, 0, max));//11
            
            norm.Add(new Vector3(0,-1,0));
            norm.Add(new Vector3(0,-1,0));
            norm.Add(new Vector3(0,-1,0));
            norm.Add(new Vector3(0,-1,0));

            UVs.Add(new Vector2( 0 , min1));
            UVs.Add(new Vector2( 0 , max1));
            UVs.Add(new Vector2( 1 , max1));
            UVs.Add(new Vector2( 1 , min1));

            // Front riser. Step 0's riser starts at the floor; each later riser runs only from the
            // previous tread height min1 up to max1.
            if(i == 0)
            {       
                vert.Add(new Vector3(hwidth, 0, max));//12
                vert.Add(new Vector3(hwidth, max1, max));//13
                vert.Add(new Vector3(-hwidth, max1, max));//14
                vert.Add(new Vector3(-hwidth, 0, max));//15
                
                norm.Add(new Vector3(0,0,1));
                norm.Add(new Vector3(0,0,1));
                norm.Add(new Vector3(0,0,1));
                norm.Add(new Vector3(0,0,1));

                UVs.Add(new Vector2( 0 , min1 ));
                UVs.Add(new Vector2( 0 , max1 ));
                UVs.Add(new Vector2( 1 , max1 ));
                UVs.Add(new Vector2( 1 , min1 ));
            }
            else
            {
                vert.Add(new Vector3(hwidth, min1, max));//12
                vert.Add(new Vector3(hwidth, max1, max));//13
                vert.Add(new Vector3(-hwidth, max1, max));//14
                vert.Add(new Vector3(-hwidth, min1, max));//15
                
                norm.Add(new Vector3(0,0,1));
                norm.Add(new Vector3(0,0,1));
                norm.Add(new Vector3(0,0,1));
                norm.Add(new Vector3(0,0,1));

                UVs.Add(new Vector2( 0 , min1 ));
                UVs.Add(new Vector2( 0 , max1 ));
                UVs.Add(new Vector2( 1 , max1 ));
                UVs.Add(new Vector2( 1 , min1 ));
            }
            
            // Right side wall, from the floor to the tread. The left wall follows.
            vert.Add(new Vector3(hwidth, 0, min));//16
            vert.Add(new Vector3(hwidth, max1, min));//17
            vert.Add(new Vector3(hwidth, max1, max));//18
            vert.Add(new Vector3(hwidth, 0, max));//19
                
            norm.Add(new Vector3(1,0,0));
            norm.Add(new Vector3(1,0,0));
            norm.Add(new Vector3(1,0,0));
            norm.Add(new Vector3(1,0,0));

            UVs.Add(new Vector2( max1 , 1 ));
            UVs.Add(new Vector2( max1 , 1-max1 ));
            UVs.Add(new Vector2( min1 , 1-max1 ));
            UVs.Add(new Vector2( min1 , 1 ));

            vert.Add(new Vector3(-hwidth, 0, max));//20
            vert.Add(new Vector3(-hwidth, max1, max));//21
            vert.Add(new Vector3(-hwidth, max1, min));//22
            vert.Add(new Vector3(-hwidth, 0, min));//23
                
            norm.Add(new Vector3(-1,0,0));
            norm.Add(new Vector3(-1,0,0));
            norm.Add(new Vector3(-1,0,0));
            norm.Add(new Vector3(-1,0,0));

            UVs.Add(new Vector2( min1 , 1 ));
            UVs.Add(new Vector2( min1 , 1-max1 ));
            UVs.Add(new Vector2( max1 , 1-max1 ));
            UVs.Add(new Vector2( max1 , 1 ));
        }

        vertices = new Vector3[vert.Count];
        vertices = vert.ToArray();
        
        normals = new Vector3[norm.Count];
        normals = norm.ToArray();
        
        uvs = new Vector2[UVs.Count];
        uvs = UVs.ToArray();
        
        // Cleared so a rebuild starts with just the two step lists; Calculate appends the seat
        // lists after them.
        alltriangles.Clear();
        List<int> tris = new List<int>();
        // Every step except the last has 20 vertices, and the last step comes at the end, so i*20
        // is each step's first index. With 5 steps, the last step starts at 80 and the total is
        // 104 vertices.
        int cntVerts = 20;
        
        // Submesh 0: each step's tread quad, as two triangles.
        for(i = 0; i < Steps; i ++)
        {
            int stepoffset = i*cntVerts;

            tris.Add(0+stepoffset);
            tris.Add(1+stepoffset);
            tris.Add(2+stepoffset);
            tris.Add(0+stepoffset);
            tris.Add(2+stepoffset);
            tris.Add(3+stepoffset);
        }
        
        triangles = new int [tris.Count];
        triangles = tris.ToArray();
        alltriangles.Add(triangles);

        tris.Clear();
        
        // Submesh 1: all other faces. For the last step, indices 4 to 23 cover the back, bottom,
        // front and both sides; for the others, 4 to 19 cover the bottom, front and both sides.
        for(i = 0; i < Steps; i ++)
        {
            int stepoffset = i*cntVerts;

            if(Steps == 1 || i == Steps-1)
            {
                tris.Add(4+stepoffset);
                tris.Add(5+stepoffset);
                tris.Add(6+stepoffset);
                tris.Add(4+stepoffset);
                tris.Add(6+stepoffset);
                tris.Add(7+stepoffset);

                tris.Add(8+stepoffset);
                tris.Add(9+stepoffset);
                tris.Add(10+stepoffset);
                tris.Add(8+stepoffset);
                tris.Add(10+stepoffset);
                tris.Add(11+stepoffset);

                tris.Add(12+stepoffset);
                tris.Add(13+stepoffset);
                tris.Add(14+stepoffset);
                tris.Add(12+stepoffset);
                tris.Add(14+stepoffset);
                tris.Add(15+stepoffset);

                tris.Add(16+stepoffset);
                tris.Add(17+stepoffset);
                tris.Add(18+stepoffset);
                tris.Add(16+stepoffset);
                tris.Add(18+stepoffset);
                tris.Add(19+stepoffset);

                tris.Add(20+stepoffset);
                tris.Add(21+stepoffset);
                tris.Add(22+stepoffset);
                tris.Add(20+stepoffset);
                tris.Add(22+stepoffset);
                tris.Add(23+stepoffset);
            }
            else
            {
                tris.Add(4+stepoffset);
                tris.Add(5+stepoffset);
                tris.Add(6+stepoffset);
                tris.Add(4+stepoffset);
                tris.Add(6+stepoffset);
                tris.Add(7+stepoffset);

                tris.Add(8+stepoffset);
                tris.Add(9+stepoffset);
                tris.Add(10+stepoffset);
                tris.Add(8+stepoffset);
                tris.Add(10+stepoffset);
                tris.Add(11+stepoffset);

                tris.Add(12+stepoffset);
                tris.Add(13+stepoffset);
                tris.Add(14+stepoffset);
                tris.Add(12+stepoffset);
                tris.Add(14+stepoffset);
                tris.Add(15+stepoffset);

                tris.Add(16+stepoffset);
                tris.Add(17+stepoffset);
                tris.Add(18+stepoffset);
                tris.Add(16+stepoffset);
                tris.Add(18+stepoffset);
                tris.Add(19+stepoffset);
            }
        }

        triangles = new int [tris.Count];
        triangles = tris.ToArray();
        alltriangles.Add(triangles);
    }

    /// <summary>
    /// Scales the unit shell to the block, optionally rescales UVs, updates the collider, then
    /// either merges seats into the render mesh or builds the steps alone.
    /// </summary>
    void Calculate ()
    {
			// calc number of seats
			// and create array of seats
			// and draw them
				
			width = Mathf.Max(p1.x, p2.x)  - Mathf.Min(p1.x, p2.x);
			// Sizes are absolute differences, so the points may be given in any order.
			height = Mathf.Max(p1.y, p3.y)  - Mathf.Min(p1.y, p3.y);
			depth = Mathf.Max(p1.z, p2.z)  - Mathf.Min(p1.z, p2.z);
			
			Vector3 scale = new Vector3(width, height, depth);
			int i;
		   
        // Scales in place. Run on arrays that are already scaled, this would scale them again, so
        // SetStructure has to run first.
        for (i = 0; i < vertices.Length; i ++) 
        {
            vertices[i] = Vector3.Scale(vertices[i],scale);
        }
        
        // Without stretching, each UV is multiplied by the world size of the two axes in its
        // face's plane, so the texture repeats once per unit. For example, a tread on a 10-wide,
        // 6-deep block spans u from 0 to 10.
        if(!StretchTexture)
        {
        	Vector2 uvscale = Vector2.zero;
	        for(i = 0; i < uvs.Length; i ++)
	        {
	        	// The normal picks the plane: x-facing faces use depth and height, y-facing faces
	        	// use width and depth, and z-facing faces use width and height.
	        	if(Mathf.Abs(normals[i].x) > 0)
	        	{
	         		uvscale = new Vector2(scale.z, scale.y);
	        	}
	        	if(Mathf.Abs(normals[i].y) > 0)
	        	{
	         		uvscale = new Vector2(scale.x, scale.z);
	        	}
	        	if(Mathf.Abs(normals[i].z) > 0)
	        	{
	         		uvscale = new Vector2(scale.x, scale.y);
	        	}
	            uvs[i] = Vector2.Scale(uvs[i],uvscale);
	        }
        }
        Vector3 topchair;
        
        colmesh.Clear();
        colmesh.name = "CM_" + PrefabName + "_Mesh";
        colmesh.vertices = vertices;
        colmesh.uv = uvs;
        colmesh.normals = normals;

        // After SetStructure this holds both step lists, so the collider gets two submeshes.
        if(alltriangles.Count > 1)
        {
            colmesh.subMeshCount = alltriangles.Count;
            for (i = 0; i < alltriangles.Count; i ++) 
            {
                colmesh.SetTriangles(alltriangles[i],i);
            }
        }
        else
        {
            colmesh.triangles = triangles;
        }

        meshCol = gameObject.GetComponent<MeshCollider>();
		// Clearing sharedMesh before reassigning it makes the collider take the rebuilt geometry,
		// even though colmesh is the same Mesh object.
		meshCol.sharedMesh = null;
		meshCol.sharedMesh = colmesh;

		// max is the front (+z) edge and min the left (-x) edge; incrdepth and incrheight are one
		// step's depth and rise.
		float max = depth/2f;
		float min = -width/2f;
		float incrdepth = depth/Steps;
		float incrheight = height/Steps;

		// Seats are placed only if there is a seat mesh (Steps have none), one step is deeper than a
		// seat plus its leg room and the block is wider than one seat. Otherwise only the steps are built.
		if(Seat != null && incrdepth > SeatDepth+LegRoom && width > SeatWidth)
		{
			// Mesh.vertices returns a copy, so scaling it leaves the Seat asset unchanged.
			seatvertices = Seat.vertices;
        	scale = new Vector3( SeatWidth, SeatHeight, SeatDepth );
	        for(i = 0; i < seatvertices.Length; i ++)
	        {
	            seatvertices[i] = Vector3.Scale(seatvertices[i],scale);
	        }

	        // smallchair is a scaled copy of Seat with the same submeshes, used only for the seats
	        // that Update draws.
	        smallchair.Clear();
	        smallchair.vertices = seatvertices;
	        smallchair.normals = Seat.normals;
	        smallchair.uv = Seat.uv;
			smallchair.tangents = Seat.tangents;

	        smallchair.subMeshCount = Seat.subMeshCount;
	        for (i = 0; i < Seat.subMeshCount; i ++) 
	        {
	            smallchair.SetTriangles(Seat.GetTriangles(i),i);
	        }

			// Rows per step. For example, a step depth of 1.2 with seat depth 0.67 plus leg room
			// 0.33 gives floor(1.2/1.0) = 1 row.
			int rows = Mathf.FloorToInt(incrdepth/(SeatDepth+LegRoom));
			float aislewidth = Middlesize + Leftsize + Rightsize;
			// Seats per row fill the width left after the three aisles. Example: width 10 and
			// aisles 0+1+0 give floor(9/0.54)=16 seats. The 0.36 left over is split as
			// sidegap=0.18 on each side.
			int seatsperrow = Mathf.FloorToInt((width - aislewidth)/SeatWidth);	
			float sidegap = ((width-aislewidth) - SeatWidth*seatsperrow)/2f;
			SeatPos.Clear();
			float pos;
			float steptop;
			float rowz;
			int cnt = 0;

			for(i = 0; i < Steps; i ++)
			{
				// pos is the front edge of step i, and steptop is its tread height, which is where
				// its seats stand.
				pos = max - i*incrdepth;
				steptop = (i+1)*incrheight;

				for(int r = 0; r < rows; r ++)
				{
					// Row r sits (r+1) seat-plus-leg-room lengths behind the step front. A front
					// at z 3 with 1.0 per row puts row 0 at z 2.
					rowz = pos - (LegRoom + SeatDepth) * r - (SeatDepth + LegRoom); 				
					for(int rs = 0; rs < seatsperrow; rs ++)
					{	
						// Seats run left to right, starting from the left edge plus the side gap
						// and the left aisle.
						topchair = new Vector3(min + sidegap + Leftsize + rs*SeatWidth, steptop, rowz);
						
						// Middle aisle: any seat whose x + SeatWidth/2 lies right of -Middlesize/2
						// moves right by the aisle width. In the 16-seat example above, seat 7 at
						// x -1.04 tests -0.77 and stays, while seat 8 at -0.5 tests -0.23 and
						// moves to 0.5, leaving eight seats on each side.
						if(Middlesize > 0)
						{
							if(topchair.x + SeatWidth/2f > -Middlesize/2f)
							{
								topchair += new Vector3(Middlesize, 0, 0);
							}
						}
						
						SeatPos.Add(topchair);
						cnt ++;
					}
				}
			}
			
			totseatvertices.Clear();
            totseatnormals.Clear();
            totseattangents.Clear();
            totseatuv.Clear();

       	    // The render mesh first gets the step shell alone so its tangents can be read back. It
       	    // is then cleared and refilled with the steps plus the seats.
       	    mesh = GetComponent<MeshFilter>().mesh;
	        mesh.Clear();
	        mesh.name = PrefabName + "_Mesh";
	        mesh.vertices = vertices;
	        mesh.uv = uvs;
	        mesh.normals = normals;
	        MeshOp.TangentSolver(mesh);
	        
            int stepvertcount = vertices.Length;
	        totseatvertices.AddRange(vertices);
	        totseatuv.AddRange(uvs);
	        totseatnormals.AddRange(mesh.normals);
            totseattangents.AddRange(mesh.tangents);
	        
            cnt = 0;

            // Merged seats are capped so the mesh stays under 64000 vertices. With 5 steps (104
            // shell vertices) and a 1000-vertex seat, floor(63896/1000) = 63 seats are merged.
            drawableamount = Mathf.FloorToInt((64000 - stepvertcount)/(seatvertices.Length));

            int seatcnt;
            
            // Seats past the cap are left for Update to draw.
            if(drawableamount < SeatPos.Count)
            {
                moreseats = true;
                seatcnt = drawableamount;
            }
            else
            {
                moreseats = false;
                seatcnt = SeatPos.Count;
            }
            
            // Each seat copy is the scaled seat vertices moved to its position. Its normals, UVs
            // and tangents are Seat's own, unscaled.
            for(i = 0; i < seatcnt; i ++)
			{
                for(int r = 0; r < seatvertices.Length; r ++)
			    {
                    totseatvertices.Add(seatvertices[r]+SeatPos[i]);
                    cnt ++;
                }

                totseatnormals.AddRange(Seat.normals);
                totseatuv.AddRange(Seat.uv);
                totseattangents.AddRange(Seat.tangents);
			}

            mesh.Clear();
            mesh.vertices = totseatvertices.ToArray();
            mesh.uv = totseatuv.ToArray();
            mesh.normals = totseatnormals.ToArray();
            mesh.tangents = totseattangents.ToArray();

            // One submesh per seat submesh, each holding that submesh's triangles for every merged
            // seat.
            List<int> tempTris = new List<int>() ;
		   	for(int z = 0; z < Seat.subMeshCount; z ++)
			{
                tempTris.Clear();
                for(i = 0; i < seatcnt; i ++)
                {
                    // Indices are shifted past the shell and the earlier seats. With 104 shell
                    // vertices and 1000-vertex seats, seat 2 starts at 2104.
                    int offset = i * Seat.vertices.Length + stepvertcount;
                    
                    // GetTriangles returns a new array, so adding offsets to it leaves Seat
                    // unchanged.
                    int[] seattris = Seat.GetTriangles(z);
                    for(int q = 0; q < seattris.Length; q ++)
                    {
                        seattris[q] += offset;
                    }
                    tempTris.AddRange(seattris);
                }
                
                // Seat submesh z becomes mesh submesh 2+z, after the two step lists.
                alltriangles.Add(tempTris.ToArray());
			}

            mesh.subMeshCount = alltriangles.Count;
            for (i = 0; i < alltriangles.Count; i ++) 
            {
                mesh.SetTriangles(alltriangles[i],i);
            }
		}
		else
		{
		    // Without seats, turning moreseats off stops Update drawing seats left over from an
		    // earlier build.
		    moreseats = false;

		    mesh = GetComponent<MeshFilter>().mesh;
	        mesh.Clear();
	        mesh.name = PrefabName + "_Mesh";
	        mesh.vertices = vertices;
	        mesh.uv = uvs;
	        mesh.normals = normals;
            MeshOp.TangentSolver(mesh);

            if(alltriangles.Count > 1)
            {
                mesh.subMeshCount = alltriangles.Count;
                for (i = 0; i < alltriangles.Count; i ++) 
                {
                    mesh.SetTriangles(alltriangles[i],i);
                }
            }
            else
            {
                mesh.triangles = triangles;
            }
		}
    }

    /// <summary>
    /// Shows the settings window only when this object is the single selection, refreshing the
    /// field texts from the current values first.
    /// </summary>
    void ShowEdit ()
    {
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
    /// Fills the field texts with current values rounded to three decimals in invariant culture
    /// (10.00049 becomes "10"). It marks them as applied by copying them into the oset fields, and
    /// resets the pending size sw, sh, sd to the current block.
    /// </summary>
    void GetSettings ()
    {
      	setwidth = ((Mathf.Round(width * 1000.0f) / 1000.0f)).ToString(CultureInfo.InvariantCulture);
		setheight = ((Mathf.Round(height * 1000.0f) / 1000.0f)).ToString(CultureInfo.InvariantCulture);
		setdepth = (((Mathf.Round(depth * 1000.0f) / 1000.0f))).ToString(CultureInfo.InvariantCulture);
		setsteps = Steps.ToString();
	    setseatwidth = (Mathf.Round(SeatWidth * 1000.0f) / 1000.0f).ToString(CultureInfo.InvariantCulture);
		setseatheight = ((Mathf.Round(SeatHeight * 1000.0f) / 1000.0f)).ToString(CultureInfo.InvariantCulture);
		setseatdepth = (((Mathf.Round(SeatDepth * 1000.0f) / 1000.0f))).ToString(CultureInfo.InvariantCulture);
		setlegroom = (Mathf.Round(LegRoom * 1000.0f) / 1000.0f).ToString(CultureInfo.InvariantCulture);
		setleft = (Mathf.Round(Leftsize * 1000.0f) / 1000.0f).ToString(CultureInfo.InvariantCulture);
		setmiddle = (Mathf.Round(Middlesize * 1000.0f) / 1000.0f).ToString(CultureInfo.InvariantCulture);
		setright = (Mathf.Round(Rightsize * 1000.0f) / 1000.0f).ToString(CultureInfo.InvariantCulture);
		
		sw = width;
	    sh = height;
	    sd = depth;
		
		osetwidth = setwidth;
	    osetheight = setheight;
	    osetdepth = setdepth;
        osetsteps = setsteps;
        osetseatwidth = setseatwidth;
        osetseatheight = setseatheight;
        osetseatdepth = setseatdepth;
        osetlegroom = setlegroom;
        osetleft = setleft;
        osetmiddle = setmiddle;
        osetright = setright;
    }

    /// <summary>
    /// Draws the settings window under the transform panel: full height when the sidebar is
    /// expanded, 50 high otherwise, and not at all during a group selection.
    /// </summary>
    void OnGUI ()
    {
        if(ShowSettings) 
        {
            FGUI.SetUp ();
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
			{
            	Toolset.SettingsRect = FGUI.Window (99, new Rect(Toolset.TransformRect.x, Toolset.TransformRect.y+Toolset.TransformRect.height, SettingsWidth, SettingsHeight), Settings,string.Empty);
            }
        }
    }

    /// <summary>
    /// Draws every seat past the merge cap each frame, placing its local position through this
    /// object's transform. Graphics.DrawMesh draws for one frame only, so the calls must repeat.
    /// </summary>
    void Update()
    {
        if(moreseats)
        {
            for(int i = drawableamount; i < SeatPos.Count; i ++)
			{
				Vector3 POS = transform.TransformPoint(SeatPos[i]);
			    Matrix4x4 mPos = Matrix4x4.TRS(POS, transform.rotation, transform.lossyScale);

			    // Seat submeshes 0 to 2 use material slots 2 to 4, matching the submesh numbers
			    // they get in the merged mesh.
			    Graphics.DrawMesh(smallchair, mPos, PrefabMaterials[2], 0, null, 0, null);
			    Graphics.DrawMesh(smallchair, mPos, PrefabMaterials[3], 0, null, 1, null);
			    Graphics.DrawMesh(smallchair, mPos, PrefabMaterials[4], 0, null, 2, null);
			}
        }
    }

    /// <summary>
    /// Turns the pending size sw, sh, sd into new corner points and rebuilds. The points are
    /// centred on x and z with the floor at y 0, and each point keeps the side it was on. If any
    /// axis is outside the 0 to 100 range, nothing changes.
    /// </summary>
    void SettingsApply ()
    {
        Vector3 newp1 = Vector3.zero;
        Vector3 newp2 = Vector3.zero;

		if(sw > 0 && sw < 100 && sd > 0 && sd < 100 && sh > 0 && sh < 100)
		{
		    // For example, sw 10 with p1 left of p2 gives p1.x -5 and p2.x 5. p3 shares p2's x and
		    // z and takes the other height.
		    if(p1.x > p2.x)
			{
				newp2.x = -sw/2f;
				newp1.x = sw/2f;
			}
			else
			{
				newp1.x = -sw/2f;
				newp2.x = sw/2f;
			}
			
			Vector3 newp3;
			
			newp3.x = newp2.x;
			
			if(p1.y > p3.y)
			{
				newp3.y = 0;
				newp1.y = sh;
			}
			else
			{
				newp1.y = 0;
				newp3.y = sh;
			}
			
			newp2.y = newp1.y;
			
			if(p1.z > p2.z)
			{
				newp2.z = -sd/2f;
				newp1.z = sd/2f;
			}
			else
			{
				newp1.z = -sd/2f;
				newp2.z = sd/2f;
			}
			
			newp3.z = newp2.z;
			
	        p1 = newp1;
	        p2 = newp2;
			p3 = newp3;
	        SetStructure();
	        Calculate();
	        
	        Toolset.SelectionChanged = true;
	        Toolset.SelectionRefresh = true;
	    }
	    
    }

    /// <summary>
    /// Window body. It lays out the fields, the stretch toggle and the scale buttons, and tracks
    /// whether a field is being edited. Once editing ends, it parses each changed field, clamps it,
    /// applies the result and records a single undo step.
    /// </summary>
    void Settings(int windowID)
    {
		bool overObjectRect = false;

        GUI.skin.box.fixedWidth = SettingsWidth;
        GUI.skin.box.fixedHeight = SettingsHeight; 

		// The box style, fixed to the window size above, gives the window area used for the
		// pointer test.
		Vector2 size = GUI.skin.GetStyle("Box").CalcSize (new GUIContent(string.Empty));
		Rect boxsize = new Rect (0, 0, size.x, size.y); 
		if(boxsize.Contains(Event.current.mousePosition))
		{
			overObjectRect = true;
		}
		else
		{
			overObjectRect = false;
		}

        if(!Toolset.expandsidebar)
        {
            GUILayout.BeginHorizontal();
            if(GUILayout.Button(string.Empty, "Expand-None"))
            {
                Toolset.expandsidebar = true;
            }
			
			GUILayout.Label(PName + " Settings");
            GUILayout.FlexibleSpace();
            GUILayout.EndHorizontal();
        }
        else
        {
            GUILayout.BeginHorizontal();
            if(GUILayout.Button(string.Empty, "Expand-Down"))
            {
                Toolset.expandsidebar = false;
            }
			
			GUILayout.Label(PName + " Settings");
            GUILayout.FlexibleSpace();
            GUILayout.EndHorizontal();
            
        	GUILayout.BeginVertical();
            GUILayout.BeginHorizontal();
            GUILayout.Label("No of Steps: " + setsteps, "LabelText");
            GUILayout.FlexibleSpace();
            // Fields are editable only while the pointer is over the window or a field is being
            // edited; otherwise the text is drawn as a label in field style.
            if(overObjectRect || editing)
            {
            	setsteps = GUILayout.TextField(setsteps,18);
        	}
        	else
        	{
        		GUILayout.Label(setsteps,GUI.skin.GetStyle("TextField"));
        	}
            GUILayout.EndHorizontal();
            

            GUILayout.BeginHorizontal();
            GUILayout.Label("Block Height: " + Mathf.Round(height * 1000.0f) / 1000.0f, "LabelText");
            GUILayout.FlexibleSpace();
            if(overObjectRect || editing)
            {
            	setheight = GUILayout.TextField(setheight,18);
        	}
        	else
        	{
        		GUILayout.Label(setheight,GUI.skin.GetStyle("TextField"));
        	}
            GUILayout.EndHorizontal();

            GUILayout.BeginHorizontal();
            GUILayout.Label("Width: " + Mathf.Round(width * 1000.0f) / 1000.0f, "LabelText");
            GUILayout.FlexibleSpace();
            if(overObjectRect || editing)
            {
            	setwidth = GUILayout.TextField(setwidth,18);
        	}
        	else
        	{
        		GUILayout.Label(setwidth,GUI.skin.GetStyle("TextField"));
        	}
            GUILayout.EndHorizontal();

            GUILayout.BeginHorizontal();
            GUILayout.Label("Depth: " + Mathf.Round(depth * 1000.0f) / 1000.0f, "LabelText");
            GUILayout.FlexibleSpace();
            if(overObjectRect || editing)
            {
            	setdepth = GUILayout.TextField(setdepth,18);
        	}
        	else
        	{
        		GUILayout.Label(setdepth,GUI.skin.GetStyle("TextField"));
        	}
            GUILayout.EndHorizontal();

            // Steps carry no seat mesh, so they have no seat or aisle values.
            if(Seat != null)
            {
            GUILayout.BeginHorizontal();
            GUILayout.Label("Seat Width: " + Mathf.Round(SeatWidth * 1000.0f) / 1000.0f, "LabelText");
            GUILayout.FlexibleSpace();
            if(overObjectRect || editing)
            {
            	setseatwidth = GUILayout.TextField(setseatwidth,18);
        	}
        	else
        	{
        		GUILayout.Label(setseatwidth,GUI.skin.GetStyle("TextField"));
        	}
            GUILayout.EndHorizontal();

            GUILayout.BeginHorizontal();
            GUILayout.Label("Seat Height: " + Mathf.Round(SeatHeight * 1000.0f) / 1000.0f, "LabelText");
            GUILayout.FlexibleSpace();
            if(overObjectRect || editing)
            {
            	setseatheight = GUILayout.TextField(setseatheight,18);
        	}
        	else
        	{
        		GUILayout.Label(setseatheight,GUI.skin.GetStyle("TextField"));
        	}
            GUILayout.EndHorizontal();

            GUILayout.BeginHorizontal();
            GUILayout.Label("Seat Depth: " + Mathf.Round(SeatDepth * 1000.0f) / 1000.0f, "LabelText");
            GUILayout.FlexibleSpace();
            if(overObjectRect || editing)
            {
            	setseatdepth = GUILayout.TextField(setseatdepth,18);
        	}
        	else
        	{
        		GUILayout.Label(setseatdepth,GUI.skin.GetStyle("TextField"));
        	}
            GUILayout.EndHorizontal();
            
            GUILayout.BeginHorizontal();
            GUILayout.Label("Leg Room: " + Mathf.Round(LegRoom * 1000.0f) / 1000.0f, "LabelText");
            GUILayout.FlexibleSpace();
            if(overObjectRect || editing)
            {
            	setlegroom = GUILayout.TextField(setlegroom,18);
        	}
        	else
        	{
        		GUILayout.Label(setlegroom,GUI.skin.GetStyle("TextField"));
        	}
            GUILayout.EndHorizontal();

            GUILayout.BeginHorizontal();
            GUILayout.Label("LeftAisle Width: " + Mathf.Round(Leftsize * 1000.0f) / 1000.0f, "LabelText");
            GUILayout.FlexibleSpace();
            if(overObjectRect || editing)
			{
            	setleft = GUILayout.TextField(setleft,18);
        	}
        	else
        	{
        		GUILayout.Label(setleft,GUI.skin.GetStyle("TextField"));
        	}
            GUILayout.EndHorizontal();

            GUILayout.BeginHorizontal();
            GUILayout.Label("MiddleAisle Width: " + Mathf.Round(Middlesize * 1000.0f) / 1000.0f, "LabelText");
            GUILayout.FlexibleSpace();
            if(overObjectRect || editing)
            {
            	setmiddle = GUILayout.TextField(setmiddle,18);
        	}
        	else
        	{
        		GUILayout.Label(setmiddle,GUI.skin.GetStyle("TextField"));
        	}
            GUILayout.EndHorizontal();

            GUILayout.BeginHorizontal();
            GUILayout.Label("RightAisle Width: " + Mathf.Round(Rightsize * 1000.0f) / 1000.0f, "LabelText");
            GUILayout.FlexibleSpace();
            if(overObjectRect || editing)
            {
            	setright = GUILayout.TextField(setright,18);
            }
        	else
        	{
        		GUILayout.Label(setright,GUI.skin.GetStyle("TextField"));
        	}
            GUILayout.EndHorizontal();
            }

            GUILayout.BeginHorizontal();
            GUILayout.Label("Material To Stretch ", "LabelText");
            GUILayout.FlexibleSpace();
			// A toggle change applies and records undo at once, without waiting for editing to
			// end.
			bool stretch = GUILayout.Toggle(StretchTexture, string.Empty);
			if(stretch != StretchTexture)
			{
				StretchTexture = !StretchTexture;
		        SettingsApply();
				RecordUndo();
			}
            GUILayout.EndHorizontal();
			
			bool scaledx;
			bool scaledy;
			bool scaledz;
			
			// Any axis whose scale is not 1 or -1 shows the scale buttons, so a plain mirror on
			// its own does not.
			if(transform.localScale.x != 1 && transform.localScale.x != -1)
			{
				scaledx = true;
			}
			else
			{
				scaledx = false;
			}
			if(transform.localScale.y != 1 && transform.localScale.y != -1)
			{
				scaledy = true;
			}
			else
			{
				scaledy = false;
			}
			if(transform.localScale.z != 1 && transform.localScale.z != -1)
			{
				scaledz = true;
			}
			else
			{
				scaledz = false;
			}
			
			if(scaledx || scaledy || scaledz)
			{
				GUILayout.BeginHorizontal();
	            GUILayout.FlexibleSpace();
	            
	            if(GUILayout.Button("Accept Scale"))
	            {
	                // Accept bakes the scale into the size: width 10 at scale 1.5 writes "15" to
	                // the field and resets the scale to its sign. The next non-editing pass sees
	                // the changed text, then parses it, applies it and records undo.
	                setwidth = (sw * Mathf.Abs(transform.localScale.x)).ToString(CultureInfo.InvariantCulture);
	                setheight = (sh * Mathf.Abs(transform.localScale.y)).ToString(CultureInfo.InvariantCulture);
	                setdepth = (sd * Mathf.Abs(transform.localScale.z)).ToString(CultureInfo.InvariantCulture);
	                	transform.localScale = new Vector3(Mathf.Sign(transform.localScale.x), Mathf.Sign(transform.localScale.y),Mathf.Sign(transform.localScale.z));
	                Toolset.SelectionRefresh = true;
	            }
	            
	            if(GUILayout.Button("Reset Scale"))
	            {
	                // Reset drops the scale without changing the size, keeping only the mirroring
	                // signs.
	                transform.localScale = new Vector3(Mathf.Sign(transform.localScale.x), Mathf.Sign(transform.localScale.y),Mathf.Sign(transform.localScale.z));
	                Toolset.SelectionChanged = true;
	                Toolset.SelectionRefresh = true;
	            }
	            GUILayout.EndHorizontal();
			}
            GUILayout.FlexibleSpace();
            GUILayout.EndVertical();

			// Editing starts when a control has keyboard focus while the pointer is over the
			// window. It ends when Enter is released, when a click lands outside the window, or
			// when focus is lost or moves to another control.
			if(!editing && GUIUtility.keyboardControl != 0 && overObjectRect)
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
					if(!overObjectRect)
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

            // Parsing waits until editing ends, so half-typed text is not applied. It also skips
            // the Layout event, so state does not change between the layout pass and the event it
            // was laid out for.
            if(!editing && Event.current.type != EventType.Layout)
            {
				bool settingsapply = false;
				
				if(osetsteps != setsteps)
	            {
	                // Only digits are kept, so "07a" becomes 7. An empty result applies nothing
	                // and the old value stays. The 18-character field limit keeps the number
	                // within long's range, and the result is held to 1 to 50, so "0" becomes 1.
	                setsteps = Regex.Replace(setsteps,@"[^0-9]",string.Empty);
	                if(setsteps != string.Empty)
					{
						Steps = (int)Mathf.Min(long.Parse(setsteps),50);
		                Steps = Mathf.Clamp(Steps,1,50);
		                if(Steps <= 0)
		                {
		                    Steps = 1;
		                }
		                
		                // Writing back the normalized text makes both strings equal, so the field
		                // is not parsed again on the next pass.
		                osetsteps = Steps.ToString();
		                setsteps = osetsteps;
						settingsapply = true;
		             }
	            }

				if(osetwidth != setwidth)
	            {
	                // Only digits and dots are kept, so signs and commas disappear: "12,5" becomes
	                // 125 and clamps to 50. Text that still fails to parse, such as "1.2.3", stays
	                // in the field unapplied.
	                setwidth = Regex.Replace(setwidth,@"[^0-9.]",string.Empty);
	                if(float.TryParse(setwidth, NumberStyles.Float, CultureInfo.InvariantCulture, out float v))
					{
						sw = v;
		                sw = Mathf.Clamp(sw,0.1f,50f);

		                osetwidth = ((Mathf.Round(sw * 1000.0f) / 1000.0f)).ToString(CultureInfo.InvariantCulture);
		                setwidth = osetwidth;
						settingsapply = true;
		            }
	            }
	            
	            if(osetheight != setheight)
	            {
	                setheight = Regex.Replace(setheight,@"[^0-9.]",string.Empty);
	                if(float.TryParse(setheight, NumberStyles.Float, CultureInfo.InvariantCulture, out float v))
					{
						sh = v;
		                sh = Mathf.Clamp(sh,0.1f,50f);

		                osetheight = ((Mathf.Round(sh * 1000.0f) / 1000.0f)).ToString(CultureInfo.InvariantCulture);
		                setheight = osetheight;
						settingsapply = true;
		            }
	            }
	            
	            if(osetdepth != setdepth)
	            {
	                setdepth = Regex.Replace(setdepth,@"[^0-9.]",string.Empty);
	                if(float.TryParse(setdepth, NumberStyles.Float, CultureInfo.InvariantCulture, out float v))
					{
						sd = v;
		                sd = Mathf.Clamp(sd ,0.1f,50f);

		                osetdepth = ((Mathf.Round(sd * 1000.0f) / 1000.0f)).ToString(CultureInfo.InvariantCulture);
		                setdepth = osetdepth;
						settingsapply = true;
		           	}
	            }
	            
	            if(osetseatwidth != setseatwidth)
	            {
	                setseatwidth = Regex.Replace(setseatwidth,@"[^0-9.]",string.Empty);
	                if(float.TryParse(setseatwidth, NumberStyles.Float, CultureInfo.InvariantCulture, out float v))
					{
						SeatWidth = v;
		                // Seat sizes and leg room are each held to their own fixed range.
		                SeatWidth = Mathf.Clamp(SeatWidth,.2f,1.2f);

		                osetseatwidth = ((Mathf.Round(SeatWidth * 1000.0f) / 1000.0f)).ToString(CultureInfo.InvariantCulture);
		                setseatwidth = osetseatwidth;
						settingsapply = true;
		            }
	            }

	            if(osetseatheight != setseatheight)
	            {
	                setseatheight = Regex.Replace(setseatheight,@"[^0-9.]",string.Empty);
	                if(float.TryParse(setseatheight, NumberStyles.Float, CultureInfo.InvariantCulture, out float v))
					{
						SeatHeight = v;
		               	SeatHeight = Mathf.Clamp(SeatHeight ,0.4f,1.6f);

		                osetseatheight = ((Mathf.Round(SeatHeight * 1000.0f) / 1000.0f)).ToString(CultureInfo.InvariantCulture);
		                setseatheight = osetseatheight;
						settingsapply = true;
		           	}
	            }
	            
	            if(osetseatdepth != setseatdepth)
	            {
	                setseatdepth = Regex.Replace(setseatdepth,@"[^0-9.]",string.Empty);
	                if(float.TryParse(setseatdepth, NumberStyles.Float, CultureInfo.InvariantCulture, out float v))
					{
						SeatDepth = v;
		                SeatDepth = Mathf.Clamp(SeatDepth,.3f,1.3f);

		                osetseatdepth = ((Mathf.Round(SeatDepth * 1000.0f) / 1000.0f)).ToString(CultureInfo.InvariantCulture);
		                setseatdepth = osetseatdepth;
						settingsapply = true;
		           	}
	            }
	            
	            if(osetlegroom != setlegroom)
	            {
	                setlegroom = Regex.Replace(setlegroom,@"[^0-9.]",string.Empty);
	                if(float.TryParse(setlegroom, NumberStyles.Float, CultureInfo.InvariantCulture, out float v))
					{
						LegRoom = v;
		                LegRoom = Mathf.Clamp(LegRoom,.2f,2f);

		                osetlegroom = ((Mathf.Round(LegRoom * 1000.0f) / 1000.0f)).ToString(CultureInfo.InvariantCulture);
		                setlegroom = osetlegroom;
						settingsapply = true;
		            }
	            }

	            if(osetleft != setleft)
	            {
	                setleft = Regex.Replace(setleft,@"[^0-9.]",string.Empty);
	                if(float.TryParse(setleft, NumberStyles.Float, CultureInfo.InvariantCulture, out float v))
					{
						Leftsize = v;
		                // Aisle widths are capped at a third of the pending width sw, which may
		                // already hold a width entered in this same pass.
		                Leftsize = Mathf.Clamp(Leftsize, 0, sw/3f);

		                osetleft = ((Mathf.Round(Leftsize * 1000.0f) / 1000.0f)).ToString(CultureInfo.InvariantCulture);
		                setleft = osetleft;
						settingsapply = true;
		           	}
	            }
	            
	            if(osetmiddle != setmiddle)
	            {
	                setmiddle = Regex.Replace(setmiddle,@"[^0-9.]",string.Empty);
	                if(float.TryParse(setmiddle, NumberStyles.Float, CultureInfo.InvariantCulture, out float v))
					{
						Middlesize = v;
		                Middlesize = Mathf.Clamp(Middlesize, 0, sw/3f);

		                osetmiddle = ((Mathf.Round(Middlesize * 1000.0f) / 1000.0f)).ToString(CultureInfo.InvariantCulture);
		                setmiddle = osetmiddle;
						settingsapply = true;
		            }
	            }	            

	            if(osetright != setright)
	            {
	                setright = Regex.Replace(setright,@"[^0-9.]",string.Empty);
	                if(float.TryParse(setright, NumberStyles.Float, CultureInfo.InvariantCulture, out float v))
					{
						Rightsize = v;
		                Rightsize = Mathf.Clamp(Rightsize, 0, sw/3);

		                osetright = ((Mathf.Round(Rightsize * 1000.0f) / 1000.0f)).ToString(CultureInfo.InvariantCulture);
		                setright = osetright;
						settingsapply = true;
		            }
	            }
	            
	            // All the fields changed in one pass share one rebuild and one undo step.
	            if(settingsapply)
				{
	            	SettingsApply();
	            	RecordUndo();
	            }
			}
        }
    }
    
	/// <summary>
	/// Copies every setting and the local scale into the given snapshot and returns it.
	/// </summary>
	private UndoHistory GetUndoValues (UndoHistory newundo)
	{	
		newundo.sw = sw;
		newundo.sh = sh;
		newundo.sd = sd;
        newundo.Steps = Steps;
        newundo.SeatWidth = SeatWidth;
        newundo.SeatHeight = SeatHeight;
        newundo.SeatDepth = SeatDepth;
        newundo.LegRoom = LegRoom;
        newundo.Leftsize = Leftsize;
        newundo.Middlesize = Middlesize;
        newundo.Rightsize = Rightsize;
		newundo.StretchTexture = StretchTexture;
		newundo.localscale = transform.localScale;
		return newundo;
	}
	
	/// <summary>
	/// Restores a snapshot and rebuilds through SettingsApply. GetSettings then refreshes the field
	/// texts, so the restored values are not taken for new edits.
	/// </summary>
	private UndoHistory SetUndoValues (UndoHistory restoreundo)
	{
		sw = restoreundo.sw;
		sd = restoreundo.sd;
		sh = restoreundo.sh;
        Steps = restoreundo.Steps;
        SeatWidth = restoreundo.SeatWidth;
        SeatHeight = restoreundo.SeatHeight;
        SeatDepth = restoreundo.SeatDepth;
        LegRoom = restoreundo.LegRoom;
        Leftsize = restoreundo.Leftsize;
        Middlesize = restoreundo.Middlesize;
        Rightsize = restoreundo.Rightsize;
		StretchTexture = restoreundo.StretchTexture;
		transform.localScale = restoreundo.localscale;
		SettingsApply();
		GetSettings();
		return restoreundo;
	}

	/// <summary>
	/// A new change drops every redo step, trims old entries and appends the current state, then
	/// registers this object with UndoClass.
	/// </summary>
	public void RecordUndo ()
	{
		redohistory.Clear();

		RemoveUndo();
		
		UndoHistory newundo = new UndoHistory();
		newundo = GetUndoValues(newundo);
		undohistory.Add(newundo);
		UndoClass.UndoRegister(this);
	}

	/// <summary>
	/// Removes the oldest entries until at most UndoLength remain. For example, UndoLength 20 with
	/// 23 entries removes the first 3.
	/// </summary>
	public void RemoveUndo ()
	{
		if(undohistory.Count >= UndoClass.UndoLength)
		{	
			int remove = undohistory.Count - UndoClass.UndoLength;
			for(int i = 0; i < remove; i ++)
			{
				undohistory.RemoveAt(0);
			}
		}
	}
	
	/// <summary>
	/// The last entry is the current state, so Undo restores the one before it and moves the
	/// current entry to the redo list. With a single entry there is nothing earlier, so Undo does
	/// nothing.
	/// </summary>
	public void Undo ()
	{
		if(undohistory.Count > 1)
		{
			UndoHistory restore = new UndoHistory();
			restore = undohistory[undohistory.Count-2];

			restore = SetUndoValues(restore);
		
			redohistory.Add(undohistory[undohistory.Count-1]);
			undohistory.RemoveAt(undohistory.Count-1);
		}
	}
	
	/// <summary>
	/// Restores the newest redo entry and moves it back onto the undo list as the current state.
	/// </summary>
	public void Redo ()
	{
		if(redohistory.Count > 0)
		{
			UndoHistory restore = new UndoHistory();
			restore = redohistory[redohistory.Count-1];

			restore = SetUndoValues(restore);

			undohistory.Add(redohistory[redohistory.Count-1]);
			redohistory.RemoveAt(redohistory.Count-1);
		}
	}
}
