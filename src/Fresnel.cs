/*
 * Holds the Fresnel lamp's shared state: settings that undo snapshots, editor trackers for the
 * panel, and the undo and redo lists. Awake names the object, builds the swatch texture and its
 * style, and applies the settings. InitData places a newly drawn lamp at the clicked point with
 * full intensity, the last used beam type and the middle of its angle range, then force-selects it
 * and records the first undo entry. ToggleGizmos flips the LightSymbol child's visibility.
 */
using System.Collections.Generic;
using UnityEngine;

public partial class Fresnel : MonoBehaviour {

	//Defaults
	public Vector3 p1 = new Vector3(0F, 0F, 0F); //last clicked world position of first point in drag
	public Color lightcolor = new Color(1F, 1F, 1F);
	public LABColor laborig = new LABColor(100F, 0F, 0F);
	public string FilterRef = "Open";
	public string FilterName = "White";
	public bool shadowson = true;
	/// <summary>
	/// Percent from 0 to 100, scaling both the light intensity and the lamp material color.
	/// </summary>
	public float Intensity;
	public float beamangle;
	public int beamtype;
	public float currentminang;
	public float currentmaxang;
	/// <summary>
	/// Intensity at 100 percent for the current beam angle, computed in SetLightSettings.
	/// </summary>
	public float topintensity;
	public Mesh[] lanterns;
	public bool LightEnabled;
	public GameObject lxsymbol;

	//Editor Variables
	private bool waitingrecord;
	private ComboBox beamcombo = new ComboBox();
	private ColorPick.Colorpicker ColorPick = new ColorPick.Colorpicker();
	private bool colorpicking;
	/// <summary>
	/// Previous slider values, compared each GUI pass to detect movement.
	/// </summary>
	private float oldbeamangle;
	private float oldIntensity;
	private Texture2D ColorEdit;
	private GUIStyle ColorBox;
	private bool showingBeams;

	//Settings Manager Variables
	public GUISkin SettingsSkin;
	private bool ShowSettings;
	private float SettingsWidth;
	private float SettingsHeight;
	private float expandedheight = 240F;

	//General Variables
	private string PrefabName = "Fresnel";
	private string PName;
	private List<UndoHistory> undohistory = new List<UndoHistory>();
	private List<UndoHistory> redohistory = new List<UndoHistory>();
	private class UndoHistory {
		public float Intensity;
		public float beamangle;
		public int beamtype;
		public float currentminang;
		public float currentmaxang;
		public float topintensity;
		public Color lightcolor;
		public LABColor laborig;
		public string FilterRef;
		public string FilterName;
		public bool shadowson;
	}

	void Awake () {
		// Underscores become spaces for the panel title.
		PName = PrefabName.Replace("_"," ");
		gameObject.name = PrefabName + FileIO.GOPrefabName;
		oldbeamangle = beamangle;
		oldIntensity = Intensity;
		ColorEdit = new Texture2D(1, 1, TextureFormat.RGB24, false);
		ColorBox = new GUIStyle();
		ColorBox.normal.background = ColorEdit;
		ColorBox.fixedWidth = 32F;
		ColorBox.fixedHeight = 16F;
		ColorBox.margin.left = 0;
		ColorBox.margin.right = 0;
		ColorBox.margin.top = 0;
		ColorBox.margin.bottom = 0;
		colorpicking = false;
		SetLightSettings();
	}

	//Sets up light with default values
	private void InitData() {
		light.enabled = true;
		LightEnabled = true;
		p1 = Toolset.DrawP1;
    	// Lifts the lamp so the lowest point of the remembered beam type's mesh sits on the clicked
    	// spot instead of its pivot.
    	p1.y -= lanterns[Toolset.LastFresnelBeamType].bounds.min.y;
    	transform.position = p1;
		Intensity = 100F;
		oldIntensity = Intensity;
		beamtype = Toolset.LastFresnelBeamType;
		// The angle starts mid-range, so a range of 10 to 40 gives 25.
		beamangle = (Toolset.fresnellightspec[0].MinAngle[beamtype] + Toolset.fresnellightspec[0].MaxAngle[beamtype])/2F;
		oldbeamangle = beamangle;
		currentminang = Toolset.fresnellightspec[0].MinAngle[beamtype];
		currentmaxang = Toolset.fresnellightspec[0].MaxAngle[beamtype];
		SetLightSettings();
		Toolset.DrawObjectCurrent = gameObject;
		Toolset.ForceSelectObjects.Clear();
		Toolset.ForceSelectObjects.Add(gameObject);
		Toolset.ForceSelect = true;
		// This entry is the baseline that Undo never removes.
		RecordUndo();
	}

	//Toggle Gizmos on and off
	public void ToggleGizmos() {
		if (lxsymbol.active) {
			lxsymbol.SetActiveRecursively(false);
		} else {
			lxsymbol.SetActiveRecursively(true);
		}
	}
}
