/*
 * Builds and edits a procedural Unity mesh that extrudes a round bar or a truss profile along a
 * set of straight segments. Segment data lives in PolyLines and is mirrored in the public PL
 * arrays. SetStructure fills the shared vertex, uv, normal and triangle lists, mitring each end
 * against segments that share it or capping an open end. Calculate then loads those lists into the
 * MeshFilter mesh and the MeshCollider, so the two must run in that order. OnGUI and Settings edit
 * width, depth, bar type and truss size, SettingsApply rebuilds, and RecordUndo, Undo and Redo
 * keep snapshots of those settings.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Linq;
using System.Globalization;

public class Lighting_Bar : MonoBehaviour {
	/// <summary>
	/// One straight segment plus what GetJointInfo works out for each end: the e fields describe
	/// the EndP end and the s fields the StartP end. eend or send is true when no other segment
	/// touches that end, and SetStructure then caps it; otherwise the left and right angles shear
	/// that end's ring into a mitre.
	/// </summary>
	class Lines{
		public Vector3 StartP;
		public Vector3 EndP;
		public int Type;
		public bool ecalc;
		public bool scalc;
		public bool eend;
		public bool send;
		public float elAng;
		public float erAng;
		/// <summary>
		/// The join case that set the end angles; GetJointInfo stores 0 or 1 here and 2 or 3 in
		/// srtype, and GetSectionCoords uses it to flip the right angle's sign.
		/// </summary>
		public int ertype;
		public float slAng;
		public float srAng;
		public int srtype;
	}
	/// <summary>
	/// Unity serializes these public arrays but not PolyLines, whose element class is not marked
	/// serializable, so Awake rebuilds PolyLines from them; index i of all three arrays is one
	/// segment.
	/// </summary>
	public Vector3[] PLStartP;
	public Vector3[] PLEndP;
	public int[] PLType;
	List<Lines> PolyLines = new List<Lines> ();

	public GUISkin SettingsSkin;
	public Material[] PrefabMaterials;
	
	public float TrussSize = 0.15f;
	/// <summary>
	/// A cross-section profile in its local XY plane, with Points and Normals as parallel lists.
	/// For a truss the first points form rings of MultiPartCount points, one per tube, and the last
	/// ExtraPoints form the web; MultiPartCount 0 means the whole list is one ring.
	/// </summary>
	class Section{
		public string TypeName;
		public bool ScaleUV;
		public List<Vector3> Points=new List<Vector3>();
		public List<Vector3> Normals=new List<Vector3>();
		public float width;
		public float height;
		public int MultiPartCount;
		public int ExtraPoints;
	}
	/// <summary>
	/// The list index is BarType: 0 circle, 1 triangular truss, 2 quad truss, matching BarContent,
	/// so the creation order in Awake, InitData and SettingsApply must stay the same.
	/// </summary>
	List<Section> sections=new List<Section>();
	/// <summary>
	/// Places _no points on a circle of _radius, the last one back at the start angle to close the
	/// ring. With _no 11, ang is 36 and a takes 0, 36, up to 360, stopping before limit 396. Each
	/// normal is the point's offset from the centre, of length _radius.
	/// </summary>
	void CreateSection_Circle(float _radius,int _no)
	{
		Section S=new Section();
		float ang=360.0f/(float)(_no-1);
		float limit=ang*(float)_no;
		var a=0.0f;
		while(a<limit)
		{
			float angrad=a*Mathf.Deg2Rad;
			S.Points.Add(new Vector3(Mathf.Cos(angrad)*_radius,Mathf.Sin(angrad)*_radius,0.0f));
			S.Normals.Add((S.Points[S.Points.Count-1]-Vector3.zero));
			a+=ang;
		}
		S.TypeName="Bar";
		S.ScaleUV=true;
		S.width=_radius*2.0f;
		S.height=_radius*2.0f;
		S.MultiPartCount=0;
		sections.Add(S);
	}
	
	/// <summary>
	/// Builds three tube rings of _no points, centred _span from the origin at 0, 120 and 240
	/// degrees, then the web points: tube centres at 0, 120, 240 and 360 degrees plus one inserted
	/// midpoint. With _no 11 that gives 33 ring points and 5 web points, matching ExtraPoints.
	/// </summary>
	void CreateSection_TriTruss(float _span,float _radius,int _no)
	{
		Section S=new Section();
		float ang=360.0f/(float)(_no-1);
		float limit=ang*(float)_no;
		float a;
		float offangle=120.0f;
		for(a=0.0f;a<360.0f;a+=offangle)
		{
			float angrad=a*Mathf.Deg2Rad;
			Vector2 offpos=new Vector2(Mathf.Cos(angrad)*_span,Mathf.Sin(angrad)*_span);
			for(float b=0.0f;b<limit;b+=ang)
			{
				float bangrad=b*Mathf.Deg2Rad;
				S.Points.Add(new Vector3(offpos.x+Mathf.Cos(bangrad)*_radius,offpos.y+Mathf.Sin(bangrad)*_radius,0.0f));
				S.Normals.Add((S.Points[S.Points.Count-1]-new Vector3(offpos.x,offpos.y,0.0f)).normalized);
			}
		}
		for(a=0.0f;a<360.0f+offangle;a+=offangle)
		{
			float angrad=a*Mathf.Deg2Rad;
			S.Points.Add((Vector3)new Vector2(Mathf.Cos(angrad)*_span,Mathf.Sin(angrad)*_span));
			S.Normals.Add((S.Points[S.Points.Count-1]-Vector3.zero).normalized);
		}
		// Before this insert the last four points are the 0, 120, 240 and 360 degree centres;
		// Count-2 is the 240 one, so the 120 to 240 midpoint goes just before it. The Normals
		// insert uses the same index, which keeps both lists equal in length.
		S.Points.Insert(S.Points.Count-2,0.5f*(S.Points[S.Points.Count-2]+S.Points[S.Points.Count-3]));
		S.Normals.Insert(S.Normals.Count-2,(S.Points[S.Points.Count-2]-Vector3.zero).normalized);
		S.TypeName="Triangular Truss";
		S.ScaleUV=true;
		S.width=_radius*2.0f;
		S.height=_radius*2.0f;
		S.MultiPartCount=_no;
		S.ExtraPoints=5;
		sections.Add(S);
	}
	
	/// <summary>
	/// Like the triangular truss, but in 90 degree steps turned by 45 degrees. The first loop
	/// includes 360, so it makes five rings, the fifth where the first is; with _no 11 that is 55
	/// ring points. The web has five centres plus two inserted midpoints, 7 points, matching
	/// ExtraPoints.
	/// </summary>
	void CreateSection_QuadTruss(float _span,float _radius,int _no)
	{
		Section S=new Section();
		float ang=360.0f/(float)(_no-1);
		float limit=ang*(float)_no;
		float a;
		float offangle=90.0f;
		for(a=0.0f;a<360.0f+5.0f;a+=offangle)
		{
			float angrad=(a+45.0f)*Mathf.Deg2Rad;
			Vector2 offpos=new Vector2(Mathf.Cos(angrad)*_span,Mathf.Sin(angrad)*_span);
			for(float b=0.0f;b<limit;b+=ang)
			{
				float bangrad=b*Mathf.Deg2Rad;
				S.Points.Add(new Vector3(offpos.x+Mathf.Cos(bangrad)*_radius,offpos.y+Mathf.Sin(bangrad)*_radius,0.0f));
				S.Normals.Add((S.Points[S.Points.Count-1]-new Vector3(offpos.x,offpos.y,0.0f)).normalized);
			}
		}
		for(a=0.0f;a<360.0f+offangle;a+=offangle)
		{
			float angrad=(a+45.0f)*Mathf.Deg2Rad;
			S.Points.Add((Vector3)new Vector2(Mathf.Cos(angrad)*_span,Mathf.Sin(angrad)*_span));
			S.Normals.Add((S.Points[S.Points.Count-1]-Vector3.zero).normalized);
		}
		// Inserts the midpoint of the 270 and 360 degree centres just before the 360 one.
		S.Points.Insert(S.Points.Count-1,0.5f*(S.Points[S.Points.Count-1]+S.Points[S.Points.Count-2]));
		S.Normals.Insert(S.Normals.Count-1,(S.Points[S.Points.Count-1]-Vector3.zero).normalized);
		
		// After the first insert, Count-4 is the 180 degree centre and Count-5 the 90 degree one,
		// so the web order ends as 0, 90, mid, 180, 270, mid, 360.
		S.Points.Insert(S.Points.Count-4,0.5f*(S.Points[S.Points.Count-4]+S.Points[S.Points.Count-5]));
		S.Normals.Insert(S.Normals.Count-4,(S.Points[S.Points.Count-4]-Vector3.zero).normalized);
		
		S.TypeName="Quad Truss";
		S.ScaleUV=true;
		S.width=_radius*2.0f;
		S.height=_radius*2.0f;
		S.MultiPartCount=_no;
		S.ExtraPoints=7;
		sections.Add(S);
	}
	ComboBox BarSelect = new ComboBox();
	GUIContent[] BarContent;
	bool showingBarChoice=false;
	/// <summary>
	/// Index into sections and BarContent; LastBarType keeps the value last built, so Settings can
	/// tell when the dropdown changed it.
	/// </summary>
	public int BarType=0;
	scaleoffset so;
	float expandedheight=190.0f;
	bool ShowSettings=false;
	public float width;
	public float height;
	public float depth;
	/// <summary>
	/// Target sizes from the settings fields; SettingsApply stretches the segments from width and
	/// depth to sw and sd.
	/// </summary>
	float sw;
	float sh;
	float sd;
	float SettingsWidth;
	float SettingsHeight;
	/// <summary>
	/// Text in the fields; the o copies hold the last applied text, and Settings only parses a
	/// field when the two differ.
	/// </summary>
	string setwidth;
	string setdepth;
	int LastBarType;
	string osetwidth;
	string osetdepth;
	string settruss;
	string osettruss;
	/// <summary>
	/// True while a settings field holds keyboard focus; editcontrol is that control's id, used to
	/// notice when focus moves.
	/// </summary>
	bool editing=false;
	int editcontrol=0;
	string PrefabName="Lighting_Bar";
	string PName;
	private Mesh mesh;
	MeshCollider meshCol;
	Mesh colmesh;
	List<Vector3> vertices;
	List<Vector2> uvs;
	List<Vector3> normals;
	List<int> triangles;
	List<int> wrapptriangles;
	/// <summary>
	/// One triangle array per submesh, filled by SetStructure: index 0 for tubes and caps, index 1
	/// for the truss web.
	/// </summary>
	List<int[]> alltriangles=new List<int[]>();
	/// <summary>
	/// Builds the sections with the current TrussSize, adds any missing mesh components, swaps each
	/// prefab material for a same-named user material if one exists, restores segments from the PL
	/// arrays and builds the mesh. PLEndP and PLType must be at least as long as PLStartP.
	/// </summary>
	void Awake () {
		LastBarType=BarType;
		BarContent=new GUIContent[3];
		BarContent[0]=new GUIContent("Standard Bar");
		BarContent[1]=new GUIContent("Triangular Truss");
		BarContent[2]=new GUIContent("Square Truss");
		sections.Clear();
		CreateSection_Circle(0.02f,11);
		CreateSection_TriTruss(TrussSize,0.02f,11);
		CreateSection_QuadTruss(TrussSize,0.02f,11);
		PName=PrefabName.Replace("_"," ");
		if(gameObject.GetComponent<MeshFilter>()==null)
		{
			gameObject.AddComponent<MeshFilter>();
		}
		if(gameObject.GetComponent<MeshRenderer>()==null)
		{
			gameObject.AddComponent<MeshRenderer>();
		}
		if(gameObject.GetComponent<MeshCollider>()==null)
		{
			gameObject.AddComponent<MeshCollider>();
		}
		gameObject.name=PrefabName+FileIO.GOPrefabName;
		for(int i=0;i<PrefabMaterials.Length;i++)
		{
			// FindIndex gives -1 when no user material has that name, and the prefab's own
			// material is then kept.
			int matind=AssetManager.UserMaterial.FindIndex(item => item.name==PrefabMaterials[i].name);
			if(matind!=-1)
			{
				PrefabMaterials[i]=AssetManager.UserMaterial[matind];
			}
		}
		
		// The renderer pairs materials 0 and 1 with the two submeshes that SetStructure builds.
		renderer.materials=PrefabMaterials;
		
		// Only rebuilds while PolyLines is empty, so segments already present are not added twice.
		if(PolyLines.Count==0 && PLStartP.Length>0)
		{
			for(int i=0;i<PLStartP.Length;i++)
			{
				Lines L=new Lines();
				L.StartP=PLStartP[i];
				L.EndP=PLEndP[i];
				L.Type=PLType[i];
				PolyLines.Add(L);
			}
		}
		SetStructure();
		Calculate();
	}
	public void Start () {
		
	}
	public void UpdateMaterials()
	{
		PrefabMaterials=renderer.sharedMaterials;
	}
	/// <summary>
	/// Starts a new bar from Toolset.PolyLines with the last used bar type and truss size. The
	/// segments are shifted so Toolset.PolyCentre becomes the local origin, their X and Z extent
	/// becomes width and depth, and they are copied into the PL arrays for serialization. It then
	/// builds the mesh, selects the object and records the first undo snapshot, which Undo needs as
	/// its base.
	/// </summary>
	void InitData()
	{
		BarType=Toolset.LastBarType;
		LastBarType=BarType;
		TrussSize=Toolset.LastTrussSize;
		sections.Clear();
		CreateSection_Circle(0.02f,11);
		CreateSection_TriTruss(TrussSize,0.02f,11);
		CreateSection_QuadTruss(TrussSize,0.02f,11);
		PolyLines=new List<Lines>();
		int i=0;
		foreach(Toolset.Lines TL in Toolset.PolyLines)
		{
			Lines L=new Lines();
			L.StartP=TL.StartP;
			L.EndP=TL.EndP;
			L.Type=TL.Type;
			PolyLines.Add(L);
		}
		OffsetPoints(Toolset.PolyCentre);
		// sections[BarType].height is the tube diameter, 0.04 for radius 0.02, so the object rises
		// by 0.02.
		transform.position=new Vector3(transform.position.x,transform.position.y+(sections[BarType].height/2.0f),transform.position.z);
		
		// A new scaleoffset has initval false, so the first pushed point sets all four bounds.
		so=new scaleoffset();
		i=0;
		while(i<PolyLines.Count)
		{
			pushscaleoffset(so,PolyLines[i].StartP);
			pushscaleoffset(so,PolyLines[i].EndP);
			i++;
		}
		
		height=Toolset.PolyHeight;
		width=so.maxvxpos-so.minvxpos;
		depth=so.maxvzpos-so.minvzpos;
		
		PLStartP=new Vector3[PolyLines.Count];
		PLEndP=new Vector3[PolyLines.Count];
		PLType=new int[PolyLines.Count];
		for(i=0;i<PolyLines.Count;i++)
		{
			PLStartP[i]=PolyLines[i].StartP;
			PLEndP[i]=PolyLines[i].EndP;
			PLType[i]=PolyLines[i].Type;
		}
		
		SetStructure();
		Calculate();

		Toolset.DrawObjectCurrent=gameObject;
		Toolset.ForceSelectObjects.Clear();
		Toolset.ForceSelectObjects.Add (gameObject);
		Toolset.ForceSelect=true;
		GetSettings();
		RecordUndo();
	}
	/// <summary>
	/// Subtracts CP from both ends of every segment, giving positions relative to CP.
	/// </summary>
	void OffsetPoints(Vector3 CP)
	{
		foreach(Lines line in PolyLines)
		{
			line.StartP=line.StartP-CP;
			line.EndP=line.EndP-CP;
		}
	}
	class scaleoffset{
		public bool initval;
		public float minvxpos;
		public float maxvxpos;
		public float minvzpos;
		public float maxvzpos;
	}
	
	/// <summary>
	/// Grows the X and Z bounds in so to include v; Y is ignored. Pushing (1,0,2) then (-3,0,5)
	/// gives x from -3 to 1 and z from 2 to 5.
	/// </summary>
	private void pushscaleoffset(scaleoffset so,Vector3 v)
	{
		if(!so.initval)
		{
			so.minvxpos=v.x;
			so.maxvxpos=v.x;
			so.minvzpos=v.z;
			so.maxvzpos=v.z;
			so.initval=true;
		}
		else
		{
			so.minvxpos=v.x<so.minvxpos ? v.x : so.minvxpos;
			so.maxvxpos=v.x>so.maxvxpos ? v.x : so.maxvxpos;
			so.minvzpos=v.z<so.minvzpos ? v.z : so.minvzpos;
			so.maxvzpos=v.z>so.maxvzpos ? v.z : so.maxvzpos;
		}
	}
	/// <summary>
	/// One placed section point: uvoff is its mitre shift along the segment, added to u, and endUV
	/// is the planar UV used when the point is part of a cap.
	/// </summary>
	class Pdata{
		public Vector3 point;
		public Vector3 normal;
		public float uvoff;
		public Vector2 endUV;
	}
	/// <summary>
	/// Places section S at Pos with rotation Rot, local Z running along the segment, and returns
	/// one Pdata per point. At a joined end each point first moves along Z in proportion to its Y,
	/// so the ring lies in a tilted mitre plane; an open end keeps the flat ring. GetJointInfo must
	/// already have run for this end.
	/// </summary>
	private Pdata[] GetSectionCoords(int indx,bool isend,Vector3 Pos,Quaternion Rot,Section S)
	{
		Pdata[] RA=new Pdata[S.Points.Count];
		Vector3 s=new Vector3(1.0f,1.0f,1.0f);
		Matrix4x4 matrix=Matrix4x4.TRS (Pos, Rot, s);
		bool applyangles=false;
		if(isend)
		{
			if(!PolyLines[indx].eend)
			{
				applyangles=true;
			}
		}
		else
		{
			if(!PolyLines[indx].send)
			{
				applyangles=true;
			}
		}
		if(!applyangles)
		{
			for(int i=0;i<S.Points.Count;i++)
			{
				RA[i]=new Pdata();
				if(S.ScaleUV)
				{
					// Cap UVs map section Y to u and X to v, offset by half the width and height;
					// with ScaleUV both are multiplied by pi.
					RA[i].endUV=new Vector2((S.Points[i].y+S.width/2.0f)*Mathf.PI,(S.Points[i].x+S.height/2.0f)*Mathf.PI);
				}
				else
				{
					RA[i].endUV=new Vector2(S.Points[i].y+S.width/2.0f,S.Points[i].x+S.height/2.0f);
				}
				RA[i].point=matrix.MultiplyPoint3x4(S.Points[i]);
				RA[i].normal=matrix.MultiplyVector(S.Normals[i]);
			}
		}
		else
		{
			// ToArray returns a new array of Vector3 values, so the Z shifts below leave the
			// shared section untouched.
			Vector3[] Points=new Vector3[S.Points.Count];
			Points=S.Points.ToArray();
			
			float langle;
			float langlesign;
			float rangle;
			float rangsign;
			if(isend)
			{
				// The cut angle becomes 90 minus its size. An angle of 0 gives 90, whose tangent
				// is huge, so Z stays about 0 and the cut is square.
				langle=90.0f-Mathf.Abs(PolyLines[indx].elAng);
				langlesign=Mathf.Sign(PolyLines[indx].elAng);
				rangle=90.0f-Mathf.Abs(PolyLines[indx].erAng);
				rangsign=Mathf.Sign(PolyLines[indx].erAng);
				// An end only ever gets type 0 or 1 and a start type 2 or 3, so this flip applies
				// whenever a mitre is used.
				if(PolyLines[indx].ertype==0 || PolyLines[indx].ertype==1)
				{
					rangsign=-rangsign;
				}
			}
			else
			{
				langle=90.0f-Mathf.Abs(PolyLines[indx].slAng);
				langlesign=Mathf.Sign(PolyLines[indx].slAng);
				
				rangle=90.0f-Mathf.Abs(PolyLines[indx].srAng);
				rangsign=Mathf.Sign(PolyLines[indx].srAng);
				if(PolyLines[indx].srtype==2 || PolyLines[indx].srtype==3)
				{
					rangsign=-rangsign;
				}
			}
			for(int i=0;i<Points.Length;i++)
			{
				RA[i]=new Pdata();
				// Points on or below local X follow the left angle and those above it the right,
				// so each side of a joint can tilt differently.
				if(Points[i].y<=0.0f)
				{
					// Example: a left angle of 45 gives langle 45 and tangent 1, so y = -0.02
					// moves to z = -0.02, negated again when the angle was negative.
					Points[i].z=Points[i].y/Mathf.Tan(langle*Mathf.Deg2Rad); // Opp/Tan[Deg2Rad*Ang]
					Points[i].z=langlesign==-1.0f ? -Points[i].z : Points[i].z;
					// SetStructure adds this shift to u, so the texture coordinate follows the
					// moved point.
					RA[i].uvoff=Points[i].z;
				}
				else
				{
					Points[i].z=Points[i].y/Mathf.Tan(rangle*Mathf.Deg2Rad);
					Points[i].z=rangsign==-1.0f ? -Points[i].z : Points[i].z;
					RA[i].uvoff=Points[i].z;
				}
				if(S.ScaleUV)
				{
					RA[i].endUV=new Vector2((Points[i].y+S.width/2.0f)*Mathf.PI,(Points[i].x+S.height/2.0f)*Mathf.PI);
				}
				else
				{
					RA[i].endUV=new Vector2(Points[i].y+S.width/2.0f,Points[i].x+S.height/2.0f);
				}
				RA[i].point=matrix.MultiplyPoint3x4(Points[i]);
				RA[i].normal=matrix.MultiplyVector(S.Normals[i]);
			}
		}
		return RA;
	}
	/// <summary>
	/// Quaternion.LookRotation needs an up hint not parallel to the look direction. A segment
	/// exactly along Z gets plus or minus X by the sign of z; any other gets minus Z when the
	/// start's x is greater or equal to the end's, else plus Z, since Mathf.Sign(0) is 1.
	/// </summary>
	private Vector3 GetUpDirection(Vector3 SP,Vector3 EP)
	{
		Vector3 linedir=(SP-EP).normalized;
		if(linedir.x==0.0f && Mathf.Abs(linedir.z)==1.0f)
		{
			return (Mathf.Sign (linedir.z)==1) ? (Vector3.right) : (Vector3.zero-Vector3.right);
		}
		return (Mathf.Sign (linedir.x)==1) ? (Vector3.zero-Vector3.forward) : (Vector3.forward);
	}
	/// <summary>
	/// Halves a joint angle for the two sides: the formula reduces to |AngleValue|/2. For -90,
	/// (180-90)/2 + (90-90) = 45, so left is -45 and right 45; a positive value swaps the signs.
	/// </summary>
	private float[] GetLeftRightAngles(float AngleValue)
	{
		float[] rangs=new float[2];
		float halfangle=((180.0f-Mathf.Abs(AngleValue))/2.0f)+(Mathf.Abs(AngleValue)-90.0f);
		if(Mathf.Sign(AngleValue)==-1.0f)
		{
			rangs[0]=-halfangle; // Left
			rangs[1]=halfangle; // Right
		}
		else
		{
			rangs[0]=halfangle; // Left
			rangs[1]=-halfangle; // Right
		}
		return rangs;
	}
	/// <summary>
	/// Finds the other segments whose end coincides with this segment's chosen end and measures the
	/// yaw between the two directions, so joints are handled about the vertical axis only. With no
	/// neighbour the end is flagged open; with one, its angle is halved into left and right mitre
	/// angles; with several, the extremes of the sorted angles are combined.
	/// </summary>
	private void GetJointInfo(int indx,bool EndPoint,Vector3 WorldUp)
	{
		List<float> Angles=new List<float>();
		List<int> AngleType=new List<int>();
		for(int i=0;i<PolyLines.Count;i++)
		{
			if(i!=indx)
			{
				float tangle=0.0f;
				float tangle2=0.0f;
				bool joined=false;
				// Join cases: 0 this EndP meets the other's StartP, 1 both EndP, 2 this StartP
				// meets the other's EndP, 3 both StartP. Unity's Vector3 == allows only a tiny
				// distance.
				if(EndPoint)
				{
					if(PolyLines[indx].EndP==PolyLines[i].StartP)
					{
						tangle=Quaternion.FromToRotation(PolyLines[indx].EndP-PolyLines[indx].StartP,PolyLines[i].StartP-PolyLines[i].EndP).eulerAngles.y;
						// Both branches equal tangle - 180: a yaw of 270 becomes 90 and one of 90
						// becomes -90.
						tangle=tangle<180.0f ? -(180.0f-tangle) : tangle-180.0f;
						tangle2=Quaternion.FromToRotation(PolyLines[i].EndP-PolyLines[i].StartP,PolyLines[indx].StartP-PolyLines[indx].EndP).eulerAngles.y;
						tangle2=tangle2<180.0f ? -(180.0f-tangle2) : tangle2-180.0f;
						joined=true;
						AngleType.Add(0);
					}
					if(PolyLines[indx].EndP==PolyLines[i].EndP)
					{
						tangle=Quaternion.FromToRotation(PolyLines[indx].StartP-PolyLines[indx].EndP,PolyLines[i].StartP-PolyLines[i].EndP).eulerAngles.y;
						tangle=tangle<180.0f ? -(180.0f-tangle) : tangle-180.0f;
						tangle2=Quaternion.FromToRotation(PolyLines[i].StartP-PolyLines[i].EndP,PolyLines[indx].StartP-PolyLines[indx].EndP).eulerAngles.y;
						tangle2=tangle2<180.0f ? -(180.0f-tangle2) : tangle2-180.0f;
						joined=true;
						AngleType.Add(1);
					}
				}
				else
				{
					if(PolyLines[indx].StartP==PolyLines[i].EndP)
					{
						tangle=Quaternion.FromToRotation(PolyLines[indx].StartP-PolyLines[indx].EndP,PolyLines[i].EndP-PolyLines[i].StartP).eulerAngles.y;
						tangle=tangle<180.0f ? -(180.0f-tangle) : tangle-180.0f;
						tangle2=Quaternion.FromToRotation(PolyLines[i].StartP-PolyLines[i].EndP,PolyLines[indx].EndP-PolyLines[indx].StartP).eulerAngles.y;
						tangle2=tangle2<180.0f ? -(180.0f-tangle2) : tangle2-180.0f;
						joined=true;
						AngleType.Add(2);
					}
					if(PolyLines[indx].StartP==PolyLines[i].StartP)
					{
						tangle=Quaternion.FromToRotation(PolyLines[indx].EndP-PolyLines[indx].StartP,PolyLines[i].EndP-PolyLines[i].StartP).eulerAngles.y;
						tangle=tangle<180.0f ? -(180.0f-tangle) : tangle-180.0f;
						tangle2=Quaternion.FromToRotation(PolyLines[i].EndP-PolyLines[i].StartP,PolyLines[indx].EndP-PolyLines[indx].StartP).eulerAngles.y;
						tangle2=tangle2<180.0f ? -(180.0f-tangle2) : tangle2-180.0f;
						joined=true;
						AngleType.Add(3);
					}
				}
				if(joined)
				{
					// When both sides give the same sign the angle becomes 0, which gives a square
					// cut.
					if(Mathf.Sign(tangle)==Mathf.Sign(tangle2))
					{
						tangle=0.0f;
					}
					// Angles and AngleType grow together, one entry per joined segment, so one
					// index reads both.
					Angles.Add (tangle);
				}
			}
		}
		if(Angles.Count>0)
		{
			float[] rangs;
			// Each angle keeps its original index as Key, so after sorting AngleType[Key] still
			// finds its join type.
			List<KeyValuePair<int, float>> Anglist = new List<KeyValuePair<int, float>>();
			for (int i=0;i<Angles.Count;i++)
			{
				Anglist.Add (new KeyValuePair<int, float> (i,Angles[i]));
			}
			Anglist.Sort((KeyValuePair<int,float> a,KeyValuePair<int,float> b) => a.Value.CompareTo(b.Value)); // Sort by Angle
			if(Anglist.Count==1)
			{
				rangs=GetLeftRightAngles(Anglist[0].Value);
				if(EndPoint)
				{
					PolyLines[indx].elAng=rangs[0];
					PolyLines[indx].erAng=rangs[1];
					PolyLines[indx].ertype=AngleType[Anglist[0].Key];
					PolyLines[indx].eend=false;
				}
				else
				{
					PolyLines[indx].slAng=rangs[0];
					PolyLines[indx].srAng=rangs[1];
					PolyLines[indx].srtype=AngleType[Anglist[0].Key];
					PolyLines[indx].send=false;
				}
			}
			else
			{
				// An end takes its left angle from the largest value and its right angle and type
				// from the smallest; a start does the reverse. With -60, 10 and 45 at an end, left
				// is 22.5 from 45 and right is 30 from -60.
				int firstindex=0;
				int lastindex=Anglist.Count-1;
				int index;
				int aindex;
				index=firstindex;
				aindex=lastindex;
				if(EndPoint==true)
				{
					index=lastindex;
					aindex=firstindex;
				}
				float leftangle=0.0f;
				rangs=GetLeftRightAngles(Anglist[index].Value);
				leftangle=rangs[0];
				rangs=GetLeftRightAngles(Anglist[aindex].Value);
				rangs[0]=leftangle;
				if(EndPoint)
				{
					PolyLines[indx].elAng=rangs[0];
					PolyLines[indx].erAng=rangs[1];
					PolyLines[indx].ertype=AngleType[Anglist[aindex].Key];
					PolyLines[indx].eend=false;
				}
				else
				{
					PolyLines[indx].slAng=rangs[0];
					PolyLines[indx].srAng=rangs[1];
					PolyLines[indx].srtype=AngleType[Anglist[aindex].Key];
					PolyLines[indx].send=false;
				}
			}
		}
		else
		{
			if(EndPoint)
			{
				PolyLines[indx].eend=true;
			}
			else
			{
				PolyLines[indx].send=true;
			}
		}
		if(EndPoint)
		{
			PolyLines[indx].ecalc=true;
		}
		else
		{
			PolyLines[indx].scalc=true;
		}
	}
	/// <summary>
	/// Rebuilds all mesh lists from scratch. Each segment gets its start joint and ring, then its
	/// end joint and ring, both with the same rotation, and the rings are joined by quad strips. A
	/// truss is handled one tube ring at a time, with its web in the second submesh; a bar uses the
	/// whole ring. Open ends get cap vertices and triangles.
	/// </summary>
	private void SetStructure () {
		vertices = new List<Vector3>();
		uvs = new List<Vector2> ();
		normals = new List<Vector3> ();
		triangles = new List<int> ();
		wrapptriangles = new List<int> ();
		
		for (int p=0; p<PolyLines.Count; p++) {
			// u runs from 0 at the start ring to the segment length at the end ring, plus each
			// point's mitre shift.
			float dist=Vector3.Distance (PolyLines[p].EndP, PolyLines[p].StartP);
			Vector3 WorldUp=GetUpDirection(PolyLines[p].StartP,PolyLines[p].EndP);
			// GetJointInfo fills the angles and open-end flag that the following GetSectionCoords
			// reads, so each pair must keep this order.
			GetJointInfo(p,false,WorldUp);
			Pdata[] verts=GetSectionCoords(p,false,PolyLines[p].StartP,Quaternion.LookRotation(PolyLines[p].EndP-PolyLines[p].StartP,WorldUp),sections[BarType]);
			GetJointInfo(p,true,WorldUp);
			Pdata[] vertsend=GetSectionCoords(p,true,PolyLines[p].EndP,Quaternion.LookRotation(PolyLines[p].EndP-PolyLines[p].StartP,WorldUp),sections[BarType]);
			if(sections[BarType].MultiPartCount>0)
			{
				// Ring points come before the web: the triangular truss gives 38 - 5 = 33 points
				// and 3 rings of 11, the quad truss 62 - 7 = 55 and 5 rings.
				int loopend=verts.Length-sections[BarType].ExtraPoints;
				int loopcount=Mathf.FloorToInt((float)(loopend/sections[BarType].MultiPartCount));
				int offst=0;
				for (int o=0; o<loopcount; o++) {
					// count restarts per ring, so no quad joins one tube to the next.
					int count = 0;
					for (int i=0;i<sections[BarType].MultiPartCount;i++)
					{
						vertices.Add (verts[i+offst].point);
						vertices.Add (vertsend[i+offst].point);
						normals.Add (verts[i+offst].normal);
						normals.Add (vertsend[i+offst].normal);
						// v steps by 1/MultiPartCount: with 11 points, 0, 0.0909 up to 0.909.
						uvs.Add (new Vector2 (0.0f+verts[i+offst].uvoff,i*(1.0f/(float)sections[BarType].MultiPartCount)));
						uvs.Add (new Vector2 (dist+vertsend[i+offst].uvoff,i*(1.0f/(float)sections[BarType].MultiPartCount)));
						count += 2;
						// From the second point on, Count-4 to Count-1 are previous start,
						// previous end, current start and current end, and the two triangles span
						// that quad.
						if (count >= 4) {
							triangles.Add (vertices.Count - 1);
							triangles.Add (vertices.Count - 4);
							triangles.Add (vertices.Count - 2);
							triangles.Add (vertices.Count - 1);
							triangles.Add (vertices.Count - 3);
							triangles.Add (vertices.Count - 4);
						}
					}
					if(PolyLines[p].eend)
					{
						// A cap gets its own copies of the ring vertices with normals from start
						// ring to end ring and planar endUV. Indices returned by
						// TripolyTriangulate are offset by cnt, the vertex count before the cap.
						int cnt=vertices.Count;
						Vector3[] ePoints=new Vector3[sections[BarType].MultiPartCount];
						for(int i=0;i<sections[BarType].MultiPartCount;i++)
						{
							vertices.Add(vertsend[i+offst].point);
							normals.Add((vertsend [i+offst].point-verts[i+offst].point).normalized);
							uvs.Add (vertsend[i+offst].endUV);
							ePoints[i]=vertsend[i+offst].point;
						}
						int[] a=MeshOp.TripolyTriangulate(ePoints);
						// End cap indices are added in reverse and start cap indices in order, so
						// the two caps wind in opposite directions.
						for(int i=a.Length-1; i>-1;i=i-1)
						{
							triangles.Add (a[i]+cnt);
						}
					}
					if(PolyLines[p].send)
					{
						int cnt=vertices.Count;
						Vector3[] ePoints=new Vector3[sections[BarType].MultiPartCount];
						for(int i=0;i<sections[BarType].MultiPartCount;i++)
						{
							vertices.Add(verts[i+offst].point);
							normals.Add((verts [i+offst].point-vertsend[i+offst].point).normalized);
							uvs.Add (verts[i+offst].endUV);
							ePoints[i]=verts[i+offst].point;
						}
						int[] a=MeshOp.TripolyTriangulate(ePoints);
						for(int i=0; i<a.Length;i=i+1)
						{
							triangles.Add (a[i]+cnt);
						}
					}
					offst=offst+sections[BarType].MultiPartCount;
				}
				int webcount = 0;
				// Web points run from loopend to the end, and their strip goes into
				// wrapptriangles, the second submesh.
				for (int i=loopend;i<verts.Length;i++)
				{
					vertices.Add (verts[i].point);
					vertices.Add (vertsend[i].point);
					normals.Add((verts[i].point-PolyLines[p].StartP).normalized);
					normals.Add((vertsend[i].point-PolyLines[p].EndP).normalized);
					// The fraction of i/2 is 0.5 only for odd i, so v is 1 for odd and 0 for even
					// indices: i = 33 gives 1, i = 34 gives 0.
					if((((float)i/2.0f)-Mathf.Floor((float)i/2.0f))==0.5f)
					{
						uvs.Add (new Vector2 (0.0f+verts[i].uvoff,1.0f));
						uvs.Add (new Vector2 (dist+vertsend[i].uvoff,1.0f));
					}
					else
					{
						uvs.Add (new Vector2 (0.0f+verts[i].uvoff,0.0f));
						uvs.Add (new Vector2 (dist+vertsend[i].uvoff,0.0f));
					}
					webcount += 2;
					if (webcount >= 4) {
						wrapptriangles.Add (vertices.Count - 1);
						wrapptriangles.Add (vertices.Count - 4);
						wrapptriangles.Add (vertices.Count - 2);
						wrapptriangles.Add (vertices.Count - 1);
						wrapptriangles.Add (vertices.Count - 3);
						wrapptriangles.Add (vertices.Count - 4);
					}
				}
			}
			else
			{
				// A bar treats the whole section as one ring, with normals pointing out from the
				// segment's start and end points.
				int count = 0;
				for (int i=0;i<verts.Length;i++)
				{
					vertices.Add (verts[i].point);
					normals.Add ((verts [i].point-PolyLines[p].StartP).normalized);
					vertices.Add (vertsend[i].point);
					normals.Add ((vertsend [i].point-PolyLines[p].EndP).normalized);
					// v is i over the ring length: with 11 points, 0 up to 10/11.
					uvs.Add (new Vector2 (0.0f+verts[i].uvoff,i*(1.0f/verts.Length)));
					uvs.Add (new Vector2 (dist+vertsend[i].uvoff,i*(1.0f/verts.Length)));
					count += 2;
					if (count >= 4) {
						triangles.Add (vertices.Count - 1);
						triangles.Add (vertices.Count - 4);
						triangles.Add (vertices.Count - 2);
						triangles.Add (vertices.Count - 1);
						triangles.Add (vertices.Count - 3);
						triangles.Add (vertices.Count - 4);
					}
				}
				
				if(PolyLines[p].eend)
				{
					int cnt=vertices.Count;
					Vector3[] ePoints=new Vector3[vertsend.Length];
					for(int i=0;i<vertsend.Length;i++)
					{
						vertices.Add(vertsend[i].point);
						normals.Add((vertsend [i].point-verts[i].point).normalized);
						uvs.Add (vertsend[i].endUV);
						ePoints[i]=vertsend[i].point;
					}
					int[] a=MeshOp.TripolyTriangulate(ePoints);
					for(int i=a.Length-1; i>-1;i=i-1)
					{
						triangles.Add (a[i]+cnt);
					}
				}
				if(PolyLines[p].send)
				{
					int cnt=vertices.Count;
					Vector3[] ePoints=new Vector3[verts.Length];
					for(int i=0;i<verts.Length;i++)
					{
						vertices.Add(verts[i].point);
						normals.Add((verts [i].point-vertsend[i].point).normalized);
						uvs.Add (verts[i].endUV);
						ePoints[i]=verts[i].point;
					}
					int[] a=MeshOp.TripolyTriangulate(ePoints);
					for(int i=0; i<a.Length;i=i+1)
					{
						triangles.Add (a[i]+cnt);
					}
				}
			}
		}

		// Index 0 becomes submesh 0 and index 1 submesh 1; for a bar the second array is empty.
		alltriangles.Clear ();
		alltriangles.Add (triangles.ToArray ());
		alltriangles.Add (wrapptriangles.ToArray ());
	}
	/// <summary>
	/// MeshFilter.mesh gives this object its own mesh instance. Clear comes first so a smaller
	/// vertex count does not clash with old triangles, and vertices are set before uv, normals and
	/// triangles, which are checked against them. TangentSolver runs once positions, uv and normals
	/// are in place.
	/// </summary>
	private void Calculate () {
		mesh = GetComponent<MeshFilter> ().mesh;
		mesh.Clear ();
		mesh.name=PrefabName+"_Mesh";
		mesh.vertices = vertices.ToArray ();
		mesh.uv = uvs.ToArray ();
		mesh.normals = normals.ToArray ();
		MeshOp.TangentSolver (mesh);
		// SetStructure always adds two arrays, so after it this branch is the one taken.
		if (alltriangles.Count > 1) {
			mesh.subMeshCount=alltriangles.Count;
			for(int i=0;i<alltriangles.Count;i++)
			{
				mesh.SetTriangles(alltriangles[i],i);
			}
		} else {
			mesh.triangles = triangles.ToArray ();
		}
		meshCol = gameObject.GetComponent<MeshCollider>();
		// Setting null first makes the collider rebuild from the changed mesh even though it is
		// the same object.
		meshCol.sharedMesh=null;
		meshCol.sharedMesh=mesh;
	}
	/// <summary>
	/// Shows settings only when exactly one object is selected and it is this one, refreshing the
	/// fields from current values.
	/// </summary>
	private void ShowEdit()
	{
		if(Toolset.Selections.Count>0 && Toolset.Selections.Count<2)
		{
			if(Toolset.Selections[0]==gameObject)
			{
				GetSettings();
				ShowSettings=true;
			}
			else
			{
				ShowSettings=false;
			}
		}
		else
		{
			ShowSettings=false;
		}
	}
	/// <summary>
	/// Copies current sizes into the fields and their o copies, so Settings sees no pending edit,
	/// and resets sw, sh and sd to the current sizes.
	/// </summary>
	void GetSettings()
	{
		setwidth=width.ToString(CultureInfo.InvariantCulture);
		setdepth=depth.ToString(CultureInfo.InvariantCulture);
		settruss=TrussSize.ToString(CultureInfo.InvariantCulture);
		sw=width;
		sh=height;
		sd=depth;
		osettruss=settruss;
		osetwidth=setwidth;
		osetdepth=setdepth;
	}
	/// <summary>
	/// Draws the settings window under Toolset.TransformRect, 190 tall when the sidebar is expanded
	/// and 50 when collapsed, and not during a group selection.
	/// </summary>
	void OnGUI()
	{
		if(ShowSettings)
		{
			FGUI.SetUp ();
			GUI.skin = SettingsSkin;

			if(Toolset.expandsidebar)
			{
				SettingsHeight=expandedheight;
			}
			else
			{
				SettingsHeight=50.0f;
			}
			SettingsWidth=Toolset.ToolTipRect.width;

			if(!Toolset.GroupSelection)
			{
				Toolset.SettingsRect=FGUI.Window (99, new Rect (Toolset.TransformRect.x, Toolset.TransformRect.y+Toolset.TransformRect.height, SettingsWidth, SettingsHeight), Settings, string.Empty);
			}
		}
	}
	/// <summary>
	/// Rebuilds the sections because the truss profiles depend on TrussSize, and remembers the bar
	/// type in Toolset for the next new bar.
	/// </summary>
	void SettingsApply()
	{
		LastBarType=BarType;
		Toolset.LastBarType=BarType;
		sections.Clear();
		CreateSection_Circle(0.02f,11);
		CreateSection_TriTruss(TrussSize,0.02f,11);
		CreateSection_QuadTruss(TrussSize,0.02f,11);
		// The new width and depth must both lie between 0 and 100, or nothing is rebuilt. A bar
		// drawn along one axis has a width or depth of 0, which cannot be stretched and stays 0.
		if(sw>=0.0f && sw<100.0f && sd>=0.0f && sd<100.0f)
		{
			vertices.Clear();
			normals.Clear();
			uvs.Clear();
			alltriangles.Clear();
			height=sh;
			// Each point is scaled by new size over old size about the centre. For example, width 2
			// changing to 4 moves x = 1 to x = 2. Height is taken from sh, but y is not rescaled.
			// A zero size has nothing to scale: its points stay where they are.
			Vector3 stretch=new Vector3(width>0.0f ? sw/width : 1.0f,1.0f,depth>0.0f ? sd/depth : 1.0f);
			for(int i=0;i<PolyLines.Count;i++)
			{
				PolyLines[i].StartP=Vector3.Scale(PolyLines[i].StartP,stretch);
				PolyLines[i].EndP=Vector3.Scale(PolyLines[i].EndP,stretch);
				// The PL arrays are kept in step so the stretched shape is what gets serialized.
				PLStartP[i]=PolyLines[i].StartP;
				PLEndP[i]=PolyLines[i].EndP;
			}
			width=width>0.0f ? sw : 0.0f;
			depth=depth>0.0f ? sd : 0.0f;
			SetStructure ();
			Calculate ();
			Toolset.SelectionChanged=true;
			Toolset.SelectionRefresh=true;
		}
	}
	/// <summary>
	/// Draws the header with an expand toggle and, when expanded, the bar type dropdown, width,
	/// depth, truss size for trusses, and scale buttons. Text is edited freely while a field has
	/// focus; parsing and rebuilding wait until editing ends.
	/// </summary>
	void Settings(int windowID)
	{
		bool hover=false;
		GUI.skin.box.fixedWidth=SettingsWidth;
		GUI.skin.box.fixedHeight=SettingsHeight;
		// The box style is fixed to the window size, so tester covers the whole window in
		// window-local coordinates.
		Vector2 boxsize=GUI.skin.GetStyle ("Box").CalcSize (new GUIContent(string.Empty));
		Rect tester=new Rect(0.0f,0.0f,boxsize.x,boxsize.y);
		if(tester.Contains(Event.current.mousePosition))
		{
			hover=true;
		}
		else
		{
			hover=false;
		}
		//Settings
		if(!Toolset.expandsidebar)
		{
			GUILayout.BeginHorizontal ();
			if(GUILayout.Button (string.Empty, "Expand-None"))
			{
				Toolset.expandsidebar=true;
			}
			GUILayout.Label(PName+" Settings");
			GUILayout.FlexibleSpace ();
			GUILayout.EndHorizontal ();
		}
		else
		{
			GUILayout.BeginHorizontal ();
			if(GUILayout.Button (string.Empty, "Expand-Down"))
			{
				Toolset.expandsidebar=false;
			}
			GUILayout.Label(PName+" Settings");
			GUILayout.FlexibleSpace ();
			GUILayout.EndHorizontal ();
			GUILayout.BeginVertical ();
			GUILayout.BeginHorizontal ();
			GUILayout.Label("Bar Type :", "LabelText");
			GUILayout.FlexibleSpace ();
			// The dropdown's rect is reserved here, but BarSelect.List is only called with it
			// after the other rows.
			Rect brect=GUILayoutUtility.GetRect(new GUIContent(string.Empty),GUI.skin.GetStyle("ListDropButton"));
			GUILayout.EndHorizontal();

			GUILayout.BeginHorizontal();
			GUILayout.Label("Width : "+width, "LabelText");
			GUILayout.FlexibleSpace();
			// Fields are editable only while hovered or being edited and while the bar type list
			// is closed; otherwise the text shows as a label in TextField style.
			if((hover || editing) && !showingBarChoice)
			{
				setwidth=GUILayout.TextField(setwidth, 18);
			}
			else
			{
				GUILayout.Label(setwidth, GUI.skin.GetStyle("TextField"));
			}
			GUILayout.EndHorizontal();
			GUILayout.BeginHorizontal();
			GUILayout.Label("Depth : "+depth, "LabelText");
			GUILayout.FlexibleSpace();
			if((hover || editing) && !showingBarChoice)
			{
				setdepth=GUILayout.TextField(setdepth, 18);
			}
			else
			{
				GUILayout.Label(setdepth, GUI.skin.GetStyle("TextField"));
			}
			GUILayout.EndHorizontal();
			
			if(BarType>0)
			{
				GUILayout.BeginHorizontal();
				GUILayout.Label("Truss Diameter(Diag) : "+settruss, "LabelText");
				GUILayout.FlexibleSpace();
				if((hover || editing) && !showingBarChoice)
				{
					settruss=GUILayout.TextField(settruss, 18);
				}
				else
				{
					GUILayout.Label(settruss, GUI.skin.GetStyle("TextField"));
				}
				GUILayout.EndHorizontal();
			}

			// Shown when any axis of the local scale is neither 1 nor -1.
			if(transform.localScale.x!=1.0f && transform.localScale.x!=-1.0f || transform.localScale.y!=1.0f && transform.localScale.y!=-1.0f || transform.localScale.z!=1.0f && transform.localScale.z!=-1.0f)
			{
				GUILayout.BeginHorizontal();
				GUILayout.FlexibleSpace();
				// Bakes the scale into the typed size: sw 2 with scale x 1.5 gives "3". Scale then
				// resets to plus or minus 1, keeping mirroring, and the Edit step below picks up
				// the changed text.
				if(GUILayout.Button("Accept Scale"))
				{
					setwidth=(sw*Mathf.Abs(transform.localScale.x)).ToString(CultureInfo.InvariantCulture);
					setdepth=(sd*Mathf.Abs(transform.localScale.z)).ToString(CultureInfo.InvariantCulture);
					transform.localScale=new Vector3(Mathf.Sign(transform.localScale.x),Mathf.Sign(transform.localScale.y),Mathf.Sign(transform.localScale.z));
					Toolset.SelectionRefresh=true;
				}
				if(GUILayout.Button("Reset Scale"))
				{
					transform.localScale=new Vector3(Mathf.Sign(transform.localScale.x),Mathf.Sign(transform.localScale.y),Mathf.Sign(transform.localScale.z));
					Toolset.SelectionChanged=true;
					Toolset.SelectionRefresh=true;
				}
				GUILayout.EndHorizontal();
			}
			GUILayout.FlexibleSpace();
			GUILayout.EndVertical();
			BarSelect.List(brect, ref showingBarChoice, ref BarType, BarContent[BarType], BarContent, "ListDropButton","ListDropBack", "ListDrop");
			//Begin Editing
			if(!editing && GUIUtility.keyboardControl!=0 && hover)
			{
				editing=true;
				editcontrol=GUIUtility.keyboardControl;
			}
			else
			{
				// Editing ends on Enter or keypad Enter, on a left or right click outside the
				// window, or when focus is lost or moves to another control.
				if(editing)
				{
					if(Input.GetKeyUp(KeyCode.Return) || Input.GetKeyUp(KeyCode.KeypadEnter))
					{
						editing=false;
						editcontrol=0;
					}
					if(Input.GetMouseButtonDown(0) || Input.GetMouseButtonDown(1))
					{
						if(!hover)
						{
							editing=false;
							editcontrol=0;
						}
					}
					if(GUIUtility.keyboardControl==0 || GUIUtility.keyboardControl!=editcontrol)
					{
						editing=false;
						editcontrol=0;
					}
				}
			}
			//Edit
			if(!editing && Event.current.type!=EventType.Repaint)
			{
				bool change=false;
				float parsed;
				if(LastBarType!=BarType)
				{
					change=true;
				}
				//Apply
				if(osetwidth!=setwidth)
				{
					// Everything except digits and dots is removed, and a text that is still no
					// number (such as "1..2") is not applied. The clamped value is rounded
					// to 3 decimals and stored in osetwidth as well, so the next pass sees no
					// change and does not apply it again.
					setwidth=System.Text.RegularExpressions.Regex.Replace(setwidth, @"[^0-9.]", string.Empty);
					if(setwidth!=string.Empty && float.TryParse(setwidth, NumberStyles.Float, CultureInfo.InvariantCulture, out parsed))
					{
						sw=parsed;
						// The width is clamped to 0.1 to 50, so 75 becomes 50.
						sw=Mathf.Clamp(sw,0.1f,50.0f);
						osetwidth=(Mathf.Round(sw*1000)/1000).ToString(CultureInfo.InvariantCulture);
						setwidth=osetwidth;
						change=true;
					}
				}
				if(osetdepth!=setdepth)
				{
					setdepth=System.Text.RegularExpressions.Regex.Replace(setdepth, @"[^0-9.]", string.Empty);
					if(setdepth!=string.Empty && float.TryParse(setdepth, NumberStyles.Float, CultureInfo.InvariantCulture, out parsed))
					{
						sd=parsed;
						sd=Mathf.Clamp(sd,0.1f,50.0f);
						osetdepth=(Mathf.Round(sd*1000)/1000).ToString(CultureInfo.InvariantCulture);
						setdepth=osetdepth;
						change=true;
					}
				}
				if(osettruss!=settruss)
				{
					settruss=System.Text.RegularExpressions.Regex.Replace(settruss, @"[^0-9.]", string.Empty);
					if(settruss!=string.Empty && float.TryParse(settruss, NumberStyles.Float, CultureInfo.InvariantCulture, out parsed))
					{
						TrussSize=parsed;
						// Truss size is clamped to 0.05 to 2 and kept in Toolset for the next new
						// bar.
						TrussSize=Mathf.Clamp(TrussSize,0.05f,2.0f);
						osettruss=(Mathf.Round(TrussSize*1000)/1000).ToString(CultureInfo.InvariantCulture);
						settruss=osettruss;
						Toolset.LastTrussSize=TrussSize;
						change=true;
					}
				}
				// One SettingsApply covers every change of this pass, followed by one undo
				// snapshot.
				if(change)
				{
					SettingsApply();
					RecordUndo();
				}
			}
		}
	}
	
	/// <summary>
	/// A snapshot of the values SettingsApply rebuilds from, plus the local scale.
	/// </summary>
	class UndoHistory{
		public int BarType;
		public float sw;
		public float sd;
		public float TrussSize;
		public Vector3 localscale;
	}
	UndoHistory GetUndoValues(UndoHistory newundo)
	{
		newundo.BarType=BarType;
		newundo.sw=sw;
		newundo.sd=sd;
		newundo.TrussSize=TrussSize;
		newundo.localscale=transform.localScale;
		return newundo;
	}
	/// <summary>
	/// SettingsApply stretches from the current width and depth to the restored sw and sd, and
	/// GetSettings then refreshes the fields.
	/// </summary>
	UndoHistory SetUndoValues(UndoHistory restoreundo)
	{
		sw=restoreundo.sw;
		sd=restoreundo.sd;
		TrussSize=restoreundo.TrussSize;
		BarType=restoreundo.BarType;
		transform.localScale=restoreundo.localscale;
		SettingsApply();
		GetSettings();
		return restoreundo;
	}
	List<UndoHistory> undohistory=new List<UndoHistory>();
	List<UndoHistory> redohistory=new List<UndoHistory>();
	/// <summary>
	/// A new snapshot clears the redo list, trims old entries and appends the current settings, so
	/// the last undo entry is the current state.
	/// </summary>
	public void RecordUndo()
	{
		redohistory.Clear();
		RemoveUndo();
		UndoHistory newundo=new UndoHistory();
		newundo=GetUndoValues(newundo);
		undohistory.Add (newundo);
		UndoClass.UndoRegister(this);
	}
	/// <summary>
	/// With UndoLength 10 and 12 entries, two are dropped; RecordUndo then adds one, giving 11.
	/// </summary>
	public void RemoveUndo()
	{
		if(undohistory.Count>=UndoClass.UndoLength)
		{
			int removecount=undohistory.Count-UndoClass.UndoLength;
			for(int i=0;i<removecount;i++)
			{
				undohistory.RemoveAt(0);
			}
		}
	}
	/// <summary>
	/// The last entry is the current state, so Undo restores the one before it and moves the last
	/// onto the redo list; one entry leaves nothing to go back to.
	/// </summary>
	public void Undo()
	{
		if(undohistory.Count>1)
		{
			UndoHistory restoreundo=undohistory[undohistory.Count-2];
			restoreundo=SetUndoValues(restoreundo);
			redohistory.Add(undohistory[undohistory.Count-1]);
			undohistory.RemoveAt(undohistory.Count-1);
		}
	}
	/// <summary>
	/// Restores the latest redo entry and makes it the last undo entry again, so Undo can step back
	/// from it.
	/// </summary>
	public void Redo()
	{
		if(redohistory.Count>0)
		{
			UndoHistory restoreundo=redohistory[redohistory.Count-1];
			restoreundo=SetUndoValues(restoreundo);
			undohistory.Add (redohistory[redohistory.Count-1]);
			redohistory.RemoveAt(redohistory.Count-1);
		}
	}
}
