/*
 * Holds the editor's shared tool state as static fields and provides the preference,
 * lighting-table and blur helpers that other scripts call. Preferences move through four steps:
 * DefaultPrefs resets the fields, GetPrefs loads them from PlayerPrefs with the same fallback
 * values, SetPrefs writes them back under matching keys, and ApplyPrefs pushes the two colours
 * onto the main camera and the render settings. InitLighting fills the lantern spec tables, the
 * wattage labels and BlankCookie; CrossBlur reads BlankCookie, so InitLighting has to run before
 * any blur.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Xml.Serialization;

public class Toolset : MonoBehaviour {

	public static string CurrentToolTip;
	public static string LastToolTip;
	public static string OldLastToolTip;
	public static Rect ToolTipRect;
	public static string ComingSoon = "Coming Soon.....Lighting Desk, Wall Creation, Flat Creation";
	public static bool ShowPrefs = false;
	public static Color BGColor = new Color(0.031F,0.047F,0.082F,0.019F);
	public static Color AmbientColor = new Color(0.031F,0.031F,0.063F,1.0F);
	public static bool SSAO = false;
	public static bool ShowStartMenu = true;
	public static bool HGOSS = true;
	public static bool TBOSS = false;
	public static float DoubleClickSpd = 0.35F;
	public static bool ShowAbout = false;
	public static bool ShowStartGuide = false;
	
	public static string cmdHelp=string.Empty;
	public static string keyHelp=string.Empty;
	
	/// <summary>
	/// 128×128 transparent white pixels built by InitLighting; CrossBlur copies it over a whole
	/// texture to clear it, so it stays null until InitLighting has run.
	/// </summary>
	private static Color[] BlankCookie;
	/// <summary>
	/// Three wattage labels, in the same order as the three beam entries of the single fresnel spec
	/// that InitLighting builds.
	/// </summary>
	public static GUIContent[] wattselection;
	/// <summary>
	/// Labels for the three parcan specs, in the order they are added to parcanlightspec.
	/// </summary>
	public static GUIContent[] parwattselection;
	
	public static bool expandsidebar = true;
	public static Rect TransformRect;
	public static Rect SettingsRect;
	
	public static bool OverPanel = false;
	public static int CursorType = 0;
	public static bool CameraMove = false;
	public static GameObject walker;
	public static Camera editorcam;
	public static bool walking = false;
	
	public static List<GameObject> HideGizmoNSTs = new List<GameObject>(); //Gizmos are hidden by default but this allows manual over ride of the settings for specific nsts


	public static bool MenuDelete=false;
	public static bool MenuCut=false;
	public static bool MenuCopy=false;
	public static bool MenuPaste=false;
	public static bool MenuUndo=false;
	public static bool MenuRedo=false;
	
	public static bool SnapOn=false;
	public static string SnapStatus = "Disabled";
	public static int SnapType=0;
	public static float SnapGSize=0.5F;
	public static float SnapASize=5.0F;
	public static string SnapGSizeS=string.Empty;
	public static string SnapASizeS=string.Empty;
	public static string OSnapGSizeS=string.Empty;
	public static string OSnapASizeS=string.Empty;
	public static float snapobjectradius = 0.25F;
	public static int SnapGridSize=10;
	public static string SnapGridSizeS=string.Empty;
	public static string OSnapGridSizeS=string.Empty;
	public static bool ShowSnapGrid = true;
	
	public static int bitmask = 127;
	
	public static bool ControlCube = false;
	
	public static bool ForceSelect = false;
	public static bool SilentSelect = true;
	public static int SilentSelectType = 0;
	public static List<GameObject> SilentSelectObjects = new List<GameObject>();
	public static bool ForceFocus = false;
	public static List<GameObject> ForceSelectObjects = new List<GameObject>();
	
	public static bool DrawingRelease = false;
	
	public static bool SelectionRefreshClear = false;
	public static bool SelectionRefresh=false;
	public static bool SelectionExists = false;
	public static bool WasForcedSelection = false;
	
	public static bool SelectionChanged = false;
	public static List<GameObject> Selections = new List<GameObject>();
	

	public static bool GroupSelection = false;

	public static bool TransformWorld = false;
	public static int TransformMethod = 0;
	public static float MaxMoveDistance = 30F;
	public static Vector3 SelectionPosition;
	public static Quaternion SelectionRotation;
	public static Vector3 SelectionScale;
	public static bool TransformDragging = false;
		
	public static bool Created = false;
	
	public static bool Drawing = false;
	public static int DrawMethod=0;
	public static int DrawPrefabNo = 0;
	public static GameObject DrawObjectCurrent;
	public static Vector3 DrawP1;
	public static Vector3 DrawP2;
	public static Vector3 DrawP3;
	
	public static Vector3 PolyCentre;
	public static Vector3 PolyCentreTop;
	public static Vector3 PolyUpDir;
	public static float PolyHeight;
	public static bool SettingsShowing = false;
	
	public static List<Vector3> PolyPoints = new List<Vector3>();
	public static List<Vector3> TPolyPoints = new List<Vector3>();
	public static bool DrawEditing = false;
	public static MonoBehaviour DrawEditReturn;
	
	public static bool CancelDraw = false;
	public static List<Lines> PolyLines = new List<Lines>();
	public class Lines{
		public Vector3 StartP;
		public Vector3 EndP;
		public int Type;
	}
	
	//Lighting
	public static Texture2D DefaultGoboOW;
	public static int WorkingLightMode = 0;
	public static int LastBarType=0;
	public static float LastTrussSize = 0.15F;
	
	public static int LastProfileBeamType = 0;
	
	public static int LastFresnelBeamType=0;
	
	public static int LastFloodBeamType=0;
	
	public static int LastParcanBeamType=0;
	public static int LastWattage=0;
	public static int LastParcanWattage = 0;
	
	public static List<LanternSpec> profilelightspec = new List<LanternSpec>();
	public static List<LanternSpec> fresnellightspec = new List<LanternSpec>();
	public static List<LanternSpec> floodlightspec = new List<LanternSpec>();
	public static List<LanternSpec> parcanlightspec = new List<LanternSpec>();
	/// <summary>
	/// Each list is indexed by beam type, so entry k of every list describes the beam labelled
	/// BeamTypes[k]. Flood and parcan specs fill only BeamTypes, Range, MinAngle and
	/// MinAngIntensity, leaving MaxAngle and MaxAngIntensity empty, so those two lists can only be
	/// indexed for profile and fresnel specs.
	/// </summary>
	public class LanternSpec {
		public List<GUIContent> BeamTypes = new List<GUIContent>();
		public List<float> Range = new List<float>();
		public List<float> MinAngle = new List<float>();
		public List<float> MaxAngle = new List<float>();
		public List<float> MinAngIntensity = new List<float>();
		public List<float> MaxAngIntensity = new List<float>();
	}
	
	
	public static float LastBumpStrength = 0.0F;
	public static bool LastBumpInvert = false;
	
	
	/// <summary>
	/// Resets the preference fields to the same values as their initialisers and GetPrefs'
	/// fallbacks; ShowStartMenu is left as it is.
	/// </summary>
	public static void DefaultPrefs() {
		BGColor = new Color(0.031F,0.047F,0.082F,0.019F);
		AmbientColor = new Color(0.031F,0.031F,0.063F,1.0F);
		SSAO = false;
		HGOSS = true;
		TBOSS = false;
		DoubleClickSpd = 0.35F;
	}
	
	/// <summary>
	/// Each colour is stored as four float keys with r, g, b and a suffixes, and booleans as ints
	/// where 1 means true; a missing key falls back to the default given here. Only fields are set,
	/// so ApplyPrefs must follow for the colours to take effect.
	/// </summary>
	public static void GetPrefs() {
		BGColor = new Color(PlayerPrefs.GetFloat("BGr", 0.031F),PlayerPrefs.GetFloat("BGg",0.047F),PlayerPrefs.GetFloat("BGb",0.082F),PlayerPrefs.GetFloat("BGa",0.019F));
		AmbientColor = new Color(PlayerPrefs.GetFloat("ACr",0.031F),PlayerPrefs.GetFloat("ACg",0.031F),PlayerPrefs.GetFloat("ACb",0.063F),PlayerPrefs.GetFloat("ACa",1.0F));
		HGOSS = (PlayerPrefs.GetInt("HGOSS",1)==1) ? true:false;
		TBOSS = (PlayerPrefs.GetInt("TBOSS",0)==1) ? true:false;
		ShowStartMenu = (PlayerPrefs.GetInt("ShowStartMenu",1)==1) ? true:false;
		SSAO = (PlayerPrefs.GetInt("SSAO",0)==1) ? true:false;
		DoubleClickSpd = PlayerPrefs.GetFloat("DoubleClickSpd", 0.35F);
	}
	/// <summary>
	/// Needs a camera tagged as main, because Camera.main is used directly.
	/// </summary>
	public static void ApplyPrefs() {
		Camera.main.backgroundColor=BGColor;
		RenderSettings.ambientLight=AmbientColor;
	}
	/// <summary>
	/// Writes under exactly the keys GetPrefs reads, so renaming a key means changing both methods.
	/// </summary>
	public static void SetPrefs() {
		PlayerPrefs.SetFloat("BGr",BGColor.r);
		PlayerPrefs.SetFloat("BGg",BGColor.g);
		PlayerPrefs.SetFloat("BGb",BGColor.b);
		PlayerPrefs.SetFloat("BGa",BGColor.a);
		PlayerPrefs.SetFloat("ACr",AmbientColor.r);
		PlayerPrefs.SetFloat("ACg",AmbientColor.g);
		PlayerPrefs.SetFloat("ACb",AmbientColor.b);
		PlayerPrefs.SetFloat("ACa",AmbientColor.a);
		PlayerPrefs.SetInt("HGOSS",(HGOSS) ? 1:0);
		PlayerPrefs.SetInt("TBOSS",(TBOSS) ? 1:0);
		PlayerPrefs.SetInt("ShowStartMenu",(ShowStartMenu) ? 1:0);
		PlayerPrefs.SetInt("SSAO",(SSAO) ? 1:0);
		PlayerPrefs.SetFloat("DoubleClickSpd",DoubleClickSpd);
	}
	
	/// <summary>
	/// Every call appends to the spec lists rather than replacing them, so a second call duplicates
	/// each entry. Afterwards profilelightspec holds three specs with 2, 3 and 2 beam types,
	/// fresnellightspec one with three, floodlightspec one with two, and parcanlightspec three
	/// specs with 2, 2 and 4.
	/// </summary>
	public static void InitLighting() {
		wattselection = new GUIContent[3];
		wattselection[0] = new GUIContent("650 W");
		wattselection[1] = new GUIContent("1200 W");
		wattselection[2] = new GUIContent("2000 W");
		
		parwattselection = new GUIContent[3];
		parwattselection[0] = new GUIContent("Par64 500 W");
		parwattselection[1] = new GUIContent("Par64 1000 W");
		parwattselection[2] = new GUIContent("Birdie 50 W");
		
		LanternSpec temp = new LanternSpec();
		
		temp.BeamTypes.Add(new GUIContent("16-32 deg")); //CS26 
		temp.Range.Add(16.0F);
		temp.MinAngle.Add(16.0F);
		temp.MaxAngle.Add(32.0F);
		temp.MinAngIntensity.Add(1.4F);
		temp.MaxAngIntensity.Add(0.7F);
		
		temp.BeamTypes.Add(new GUIContent("28-40 deg"));
		temp.Range.Add(16.0F);
		temp.MinAngle.Add(28.0F);
		temp.MaxAngle.Add(40.0F);
		temp.MinAngIntensity.Add(0.84F);
		temp.MaxAngIntensity.Add(0.45F);
		profilelightspec.Add(temp);
		
		temp = new LanternSpec();
		
		temp.BeamTypes.Add(new GUIContent("11-26 deg")); //cs36
		temp.Range.Add(25.0F);
		temp.MinAngle.Add(11.0F);
		temp.MaxAngle.Add(26.0F);
		temp.MinAngIntensity.Add(2.3F);
		temp.MaxAngIntensity.Add(1.45F);
	
		temp.BeamTypes.Add(new GUIContent("18-32 deg"));
		temp.Range.Add(25.0F);
		temp.MinAngle.Add(18.0F);
		temp.MaxAngle.Add(32.0F);
		temp.MinAngIntensity.Add(2.0F);
		temp.MaxAngIntensity.Add(1.25F);

		temp.BeamTypes.Add(new GUIContent("26-44 deg"));
		temp.Range.Add(25.0F);
		temp.MinAngle.Add(26.0F);
		temp.MaxAngle.Add(44.0F);
		temp.MinAngIntensity.Add(1.6F);
		temp.MaxAngIntensity.Add(1.1F);
		profilelightspec.Add(temp);
		
		temp = new LanternSpec();
		
		temp.BeamTypes.Add(new GUIContent("12-22 deg")); //cs50
		temp.Range.Add(36.0F);
		temp.MinAngle.Add(12.0F);
		temp.MaxAngle.Add(22.0F);
		temp.MinAngIntensity.Add(3.0F);
		temp.MaxAngIntensity.Add(2.0F);
		
		temp.BeamTypes.Add(new GUIContent("19-32 deg"));
		temp.Range.Add(36.0F);
		temp.MinAngle.Add(19.0F);
		temp.MaxAngle.Add(32.0F);
		temp.MinAngIntensity.Add(2.10F);
		temp.MaxAngIntensity.Add(1.3F);
		profilelightspec.Add(temp);
		
		temp = new LanternSpec();
		
		temp.BeamTypes.Add(new GUIContent("650 W"));
		temp.Range.Add(16.0F);
		temp.MinAngle.Add(9.0F);
		temp.MaxAngle.Add(40.0F);
		temp.MinAngIntensity.Add(1.45F);
		temp.MaxAngIntensity.Add(0.2F);
		
		temp.BeamTypes.Add(new GUIContent("1200 W"));
		temp.Range.Add(16.0F);
		temp.MinAngle.Add(8.7F);
		temp.MaxAngle.Add(50.7F);
		temp.MinAngIntensity.Add(2.6F);
		temp.MaxAngIntensity.Add(0.5F);
		
		temp.BeamTypes.Add(new GUIContent("2000 W"));
		temp.Range.Add(16.0F);
		temp.MinAngle.Add(13.0F);
		temp.MaxAngle.Add(70.0F);
		temp.MinAngIntensity.Add(3.8F);
		temp.MaxAngIntensity.Add(0.7F);
		fresnellightspec.Add(temp);
		
		
		temp = new LanternSpec();
		
		temp.BeamTypes.Add(new GUIContent("500 W"));
		temp.Range.Add(10.0F);
		temp.MinAngle.Add(90.0F);
		temp.MinAngIntensity.Add(0.4F);
		
		temp.BeamTypes.Add(new GUIContent("1000 W"));
		temp.Range.Add(10.0F);
		temp.MinAngle.Add(90.0F);
		temp.MinAngIntensity.Add(0.8F);
		floodlightspec.Add(temp);
		
		temp = new LanternSpec();
		
		temp.BeamTypes.Add(new GUIContent("CP87 Narrow Spot"));
		temp.Range.Add(20.0F);
		temp.MinAngle.Add(13.0F);
		temp.MinAngIntensity.Add(2.2F);
		
		temp.BeamTypes.Add(new GUIContent("CP88 Medium Flood"));
		temp.Range.Add(15.0F);
		temp.MinAngle.Add(24.0F);
		temp.MinAngIntensity.Add(1.8F);
		
		parcanlightspec.Add(temp);
		
		temp = new LanternSpec();
		
		temp.BeamTypes.Add(new GUIContent("CP61 Narrow Spot"));
		temp.Range.Add(30.0F);
		temp.MinAngle.Add(13.0F);
		temp.MinAngIntensity.Add(3.8F);
		
		temp.BeamTypes.Add(new GUIContent("CP62 Medium Flood"));
		temp.Range.Add(25.0F);
		temp.MinAngle.Add(24.0F);
		temp.MinAngIntensity.Add(3.4F);
		
		parcanlightspec.Add(temp);
		
		temp = new LanternSpec();
		
		temp.BeamTypes.Add(new GUIContent("12 deg 50w EXT"));
		temp.Range.Add(7.5F);
		temp.MinAngle.Add(12.0F);
		temp.MinAngIntensity.Add(1.2F);
		
		temp.BeamTypes.Add(new GUIContent("24 deg 50w EXZ"));
		temp.Range.Add(6F);
		temp.MinAngle.Add(24.0F);
		temp.MinAngIntensity.Add(0.75F);
		
		temp.BeamTypes.Add(new GUIContent("38 deg 50w EXN"));
		temp.Range.Add(5.8F);
		temp.MinAngle.Add(38.0F);
		temp.MinAngIntensity.Add(0.7F);
		
		temp.BeamTypes.Add(new GUIContent("60 deg 50w FNV"));
		temp.Range.Add(5.5F);
		temp.MinAngle.Add(60.0F);
		temp.MinAngIntensity.Add(0.5F);
		
		parcanlightspec.Add(temp);
		
		// Loaded from a Resources folder path; Resources.Load returns null when no asset exists
		// there.
		DefaultGoboOW = Resources.Load("Gobos/_None",typeof(Texture2D)) as Texture2D;
		
		// Alpha 0 marks a fully transparent pixel, which CrossBlur relies on to leave a clear
		// border.
		BlankCookie = new Color[128*128];
		for (int i = 0; i<128*128;i++) {
			BlankCookie[i] = new Color(1.0F,1.0F,1.0F,0.0F);
		}
	}

	/// <summary>
	/// Returns a new Alpha8 texture holding a box-blurred, inset copy of the source's alpha; the
	/// caller owns it. The source must be 128×128, the size of BlankCookie, and readable for
	/// GetPixelBilinear. The image is first shrunk by filtersize on each side, then blurred by a
	/// horizontal pass into TempTex and a vertical pass back into Result, which together form a
	/// square box filter.
	/// </summary>
	public static Texture2D CrossBlur(Texture2D source, float filtersize) {
		filtersize = Mathf.Round(filtersize);
		int i;
		// With filtersize 4: f = 4, j = 2, and for a 128-pixel source w = h = 120, so the shrunk
		// copy leaves a 4-pixel transparent border the blur can spread into.
		int j = Mathf.RoundToInt(filtersize/2);
		int w = source.width - Mathf.RoundToInt(filtersize*2);
		int h = source.height - Mathf.RoundToInt(filtersize*2);
		int f = Mathf.RoundToInt(filtersize);
		float sum;
		float repeat = 1.0F/filtersize;
		
		Texture2D Result = new Texture2D(source.width,source.height,TextureFormat.Alpha8,false);
		Result.name="Protected_LensBlur";
		Texture2D TempTex = new Texture2D(source.width,source.height,TextureFormat.Alpha8,false);
			
		Color[] CP = new Color[w*h];
		
		// subx reduces to 1/w and suby to 1/h, so pixel i at column i%w and row i/w samples the
		// source at (column/w, row/h), scaling the whole source down into w×h.
		float subx = 1.0F/source.width*((float)source.width/(float)w);
		float suby = 1.0F/source.height*((float)source.height/(float)h);
		
	
		for (i = 0; i<CP.Length;i++) {
			CP[i]=source.GetPixelBilinear(subx*((float)i%(float)w),suby*Mathf.Floor((float)(i/w)));
		}
		
		// Both textures are cleared to transparent first, so pixels outside the pasted copy and
		// outside the blur loops hold alpha 0.
		Result.SetPixels(BlankCookie,0);
		TempTex.SetPixels(BlankCookie,0);
		Result.SetPixels(f,f,w,h,CP);
		Result.Apply();
		// Horizontal pass: each pixel gets the mean alpha of f pixels starting j to its left; with
		// f = 4 and j = 2 that is columns x-2 to x+1. Staying j pixels in from each edge keeps the
		// window inside the texture. Only alpha is summed; colour is written as white.
		for (int y=j;y<Result.height-j;y++) {
			for (int x=j; x<Result.width-j;x++) {
				sum=0;
				CP = Result.GetPixels(x-j,y,f,1);
				for (i=0;i<f;i++){
					sum=sum+CP[i].a;
				}
				TempTex.SetPixel(x,y,new Color(1,1,1,sum*repeat));
			}
		}
		
		// Vertical pass over TempTex with the same window down each column; pixels within j of an
		// edge keep their earlier values.
		for (int y=j;y<Result.height-j;y++) {
			for (int x=j; x<Result.width-j;x++) {
				sum=0;
				CP = TempTex.GetPixels(x,y-j,1,f);
				for (i=0;i<f;i++){
					sum=sum+CP[i].a;
				}
				Result.SetPixel(x,y,new Color(1,1,1,sum*repeat));
			}
		}
		// TempTex is only scratch space and is destroyed here; Result is returned and not
		// destroyed.
		Destroy(TempTex);
		Result.Apply();
		Result.wrapMode = TextureWrapMode.Clamp;
		return Result;
	}
}
