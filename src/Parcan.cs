/*
 * A Unity component for one placed par-can lamp. It drives the light, lantern mesh and collider
 * from a shared spec table indexed by wattage and beam type, and shows a settings window when the
 * lamp is the only selection. It also keeps its own undo and redo stacks of light settings.
 * InitData places a new lamp with the last-used wattage and beam, and records the first snapshot.
 * Window edits reapply every derived value through SetLightSettings, but each burst of edits
 * becomes one undo entry only once the mouse button is released.
 */
using UnityEngine;
using System.Collections.Generic;
using static ColorPick;

public class Parcan : MonoBehaviour {
	public Vector3 p1;
	/// <summary>
	/// Percentage from 0 to 100 set by the slider; it scales both the light intensity and the lens
	/// material colour by Intensity * 0.01.
	/// </summary>
	public float Intensity;	
	public int beamtype;
	public int wattage;
	/// <summary>
	/// Last wattage seen by the settings window, so a change made by the wattage dropdown can be
	/// detected after the dropdown writes into wattage.
	/// </summary>
	public int owattage;
	/// <summary>
	/// Light intensity at full Intensity, read from the spec table for the current wattage and beam
	/// type.
	/// </summary>
	public float topintensity;
	public Color lightcolor = new Color(1.0f, 1.0f, 1.0f);
	public LABColor laborig = new LABColor(100, 0, 0);
	public string FilterRef = "Open";
	public string FilterName = "White";
	public Mesh[] lanterns;
	public bool shadowson = true;
	public bool LightEnabled;
	public GameObject lxsymbol;
	/// <summary>
	/// True once a change has been applied but not yet recorded, so the whole drag or click becomes
	/// a single undo entry.
	/// </summary>
	private bool waitingrecord = false;
	
	private bool colorpicking = false;
	/// <summary>
	/// Previous slider value, compared each frame so that only a real slider move counts as a
	/// change.
	/// </summary>
	private float oldIntensity;
	
	private ComboBox wattagecombo = new ComboBox();
	private ComboBox beamcombo = new ComboBox();
	
	private Texture2D ColorEdit;
	private GUIStyle ColorBox;
	
	private bool showingWattage = false;
	private bool showingBeams = false;

	public GUISkin SettingsSkin;
	private bool ShowSettings = false;
	private float SettingsWidth;
	private float SettingsHeight;
	private float expandedheight = 230f;
	
	private ColorPick.Colorpicker ColorPick = new ColorPick.Colorpicker();
	
	private string PName;
	private string PrefabName = "Parcan";
	
	private class UndoHistory {
		public float Intensity;
		public int beamtype;
		public int wattage;
		public int owattage;
		public float topintensity;
		public Color lightcolor;
		public LABColor laborig;
		public string FilterRef;
		public string FilterName;
		public bool shadowson;
	}
	/// <summary>
	/// The last entry always mirrors the current state, so Undo restores the second-to-last entry
	/// rather than the last.
	/// </summary>
	private List<UndoHistory> undohistory = new List<UndoHistory>();
	private List<UndoHistory> redohistory = new List<UndoHistory>();
	
	void Awake () {
		PName = PrefabName.Replace("_", " ");
		//assign unique name, in case multiple instances already exist
		gameObject.name = PrefabName + FileIO.GOPrefabName;
		// Syncing here keeps the first settings frame from treating the stored intensity as a
		// fresh slider change.
		oldIntensity = Intensity;
		
		// A single-pixel texture tinted with the gel colour serves as the clickable colour swatch
		// in the settings window.
		ColorEdit = new Texture2D(1, 1, TextureFormat.RGB24, false);
		ColorBox = new GUIStyle();
		ColorBox.normal.background = ColorEdit;
		ColorBox.fixedWidth = 32;
		ColorBox.fixedHeight = 16;
		ColorBox.margin.left = 0;
		ColorBox.margin.right = 0;
		ColorBox.margin.top = 0;
		ColorBox.margin.bottom = 0;
		colorpicking = false;
		SetLightSettings();
	}
	
	void InitData() {
		light.enabled = true;
		LightEnabled = true;
		p1 = Toolset.DrawP1;
		// Lifting by the lowest bound of the remembered wattage's mesh puts the lamp's base on the
		// drawn point rather than its pivot.
		p1.y = p1.y - lanterns[Toolset.LastParcanWattage].bounds.min.y;
		transform.position = p1;
		// New lamps start at full intensity regardless of the last lamp's setting.
		Intensity = 100f;
		oldIntensity = Intensity;
		beamtype = Toolset.LastParcanBeamType;
		wattage = Toolset.LastParcanWattage;
		owattage = wattage;
		SetLightSettings();
		Toolset.DrawObjectCurrent = gameObject;
		Toolset.ForceSelectObjects.Clear();
		Toolset.ForceSelectObjects.Add(gameObject);
		Toolset.ForceSelect = true;
		// This base snapshot is needed because Undo acts only when at least two entries exist.
		RecordUndo();
	}
	
	public void ToggleGizmos() {
		if (lxsymbol.active) {
			lxsymbol.SetActiveRecursively(false);
		}else{
			lxsymbol.SetActiveRecursively(true);
		}
	}
	
	private void SetLightSettings() {
		// If no child is named LightSymbol, lxsymbol keeps whatever it held before.
		foreach (Transform trans in transform) {
			if(trans.gameObject.name == "LightSymbol") {
				lxsymbol = trans.gameObject;
			}
		}
		// The light is re-enabled only if LightEnabled says it should be on.
		if(!light.enabled && LightEnabled){
			light.enabled = true;
		}
		if(shadowson) {
			light.shadows = LightShadows.Soft;
		}else{
			light.shadows = LightShadows.None;
		}
		ColorEdit.SetPixel(1, 1, lightcolor);
		ColorEdit.Apply();
		// Material index 2 takes the gel colour dimmed by intensity; for example, Intensity 50
		// gives half of lightcolor.
		renderer.materials[2].color = lightcolor * (Intensity * 0.01f);
		light.color = lightcolor;	
		// Rows come from wattage and columns from beamtype, so beamtype must be valid for that
		// wattage's list; this is why a wattage change resets beamtype to 0.
		light.range = Toolset.parcanlightspec[wattage].Range[beamtype];
		light.spotAngle = Toolset.parcanlightspec[wattage].MinAngle[beamtype];
		topintensity = Toolset.parcanlightspec[wattage].MinAngIntensity[beamtype];
		// For example, topintensity 4 with Intensity 25 gives a light intensity of 1.
		light.intensity = topintensity * (Intensity * 0.01f);
		gameObject.GetComponent<MeshFilter>().mesh = lanterns[wattage];
		// The collider is resized to the new lantern mesh's bounds, and SelectionRefresh is raised
		// so the selection picks up the new size.
		if(gameObject.GetComponent<BoxCollider>() != null){
			GetComponent<BoxCollider>().center = gameObject.GetComponent<MeshFilter>().mesh.bounds.center;
			GetComponent<BoxCollider>().size = gameObject.GetComponent<MeshFilter>().mesh.bounds.size;
			Toolset.SelectionRefresh = true;
		}
	}
	
	private void ShowEdit() {
		// The window shows only when exactly one object is selected and that object is this lamp.
		if(Toolset.Selections.Count > 0 && Toolset.Selections.Count < 2) {
		  if (Toolset.Selections[0] == gameObject) {
			ShowSettings = true;
		  }else{
			ShowSettings = false;
		  }
		}else{
		  ShowSettings = false;
		}
		
	}

	
	void Update () {
		// While the picker is open, the light previews its colour live each frame, but laborig and
		// the undo entry are updated only when SetGelColor is called back.
		if(colorpicking) {
			lightcolor = ColorPick.MainColor;
			if(lightcolor != light.color) {
				light.color = ColorPick.MainColor;
				FilterRef = ColorPick.filterrefno;
				renderer.materials[2].color = lightcolor * (Intensity * 0.01f);
				FilterName = ColorPick.filtername;
				ColorEdit.SetPixel(1, 1, lightcolor);
				ColorEdit.Apply();
			}
		}
	}

	void OnGUI () {
		if(ShowSettings){
			FGUI.SetUp();
			
			GUI.skin = SettingsSkin;
			
			if(Toolset.expandsidebar) {
				SettingsHeight = expandedheight;
			}else{
				SettingsHeight = 50f;
			}
			SettingsWidth = Toolset.ToolTipRect.width;
			if(!Toolset.GroupSelection) {
			// The window sits directly below the transform panel and is not drawn during a group
			// selection.
			Toolset.SettingsRect = FGUI.Window(99, new Rect(Toolset.TransformRect.x, Toolset.TransformRect.y+Toolset.TransformRect.height, SettingsWidth, SettingsHeight ), Settings, string.Empty);
			}
		}
	}
	
	void Settings (int windowID) {
		GUI.skin.box.fixedWidth = SettingsWidth;
		GUI.skin.box.fixedHeight = SettingsHeight;
		
		// With the fixed width and height just set, the box size equals the window size, so the
		// rect marks where the pointer is over the panel.
		Vector2 boxsize = GUI.skin.GetStyle("Box").CalcSize(new GUIContent(string.Empty));
		Rect boxrect = new Rect(0, 0, boxsize.x, boxsize.y);
		
		if(boxrect.Contains (Event.current.mousePosition)) {
			Toolset.OverPanel = true;
		}else{
			Toolset.OverPanel = false;
		}
		
		bool changesmade = false;
		if(!Toolset.expandsidebar) {
			GUILayout.BeginHorizontal();
				if (GUILayout.Button(string.Empty, "Expand-None")) {
					Toolset.expandsidebar = true;
				}			
				GUILayout.Label("" + PName + " Settings");
				GUILayout.FlexibleSpace();
			GUILayout.EndHorizontal();
		}else{
			GUILayout.BeginHorizontal();
				if (GUILayout.Button(string.Empty, "Expand-Down")) {
					Toolset.expandsidebar = false;
				}
				GUILayout.Label("" + PName + " Settings");
				GUILayout.FlexibleSpace();
			GUILayout.EndHorizontal();
			
			GUILayout.BeginVertical();
		
				GUILayout.BeginHorizontal();
				GUILayout.Label("Watts :", "LabelText");
				GUILayout.FlexibleSpace();
				// Only rects are reserved here; the dropdowns are drawn after the layout closes,
				// so their open lists draw over the later controls.
				Rect wattagerect = GUILayoutUtility.GetRect(new GUIContent(string.Empty), GUI.skin.GetStyle ("ListDropButton"));
				GUILayout.EndHorizontal();
				
				GUILayout.BeginHorizontal();
				GUILayout.Label("Beam Type :", "LabelText");
				GUILayout.FlexibleSpace();
				Rect beamrect = GUILayoutUtility.GetRect(new GUIContent(string.Empty), GUI.skin.GetStyle ("ListDropButton"));
				GUILayout.EndHorizontal();
				
			
				GUILayout.BeginHorizontal();
				GUILayout.Label("LEE Filter/Gel Color:", "LabelText");
				GUILayout.FlexibleSpace();
				if (GUILayout.Button(new GUIContent(ColorEdit, string.Empty), ColorBox))
				{
					ColorPick.NewFilterPicker(lightcolor, this, "SetGelColor", FilterRef, FilterName, laborig);
					colorpicking = true;
				}
				GUILayout.EndHorizontal();
			
				GUILayout.BeginHorizontal();
				GUILayout.Label("" + FilterRef + " - " + FilterName, "LabelTextLong");			
				GUILayout.EndHorizontal();
	
	
			
				GUILayout.BeginHorizontal();
				// Rounds to two decimals for display; for example, 37.456 shows as 37.46.
				GUILayout.Label("Intensity : " + (Mathf.Round(Intensity*100) / 100).ToString(), "LabelText");
				GUILayout.EndHorizontal();
			
				GUILayout.BeginHorizontal();
				Intensity = GUILayout.HorizontalSlider(Intensity, 0.0f, 100.0f);
				if(oldIntensity != Intensity) {
					oldIntensity = Intensity;
					changesmade = true;
				}
				GUILayout.EndHorizontal();
				
				GUILayout.BeginHorizontal();
				GUILayout.Label("Shadows On ", "LabelText");
				GUILayout.FlexibleSpace();
				bool shadowsonc = GUILayout.Toggle(shadowson, string.Empty);
				if(shadowsonc != shadowson) {
					shadowson = shadowsonc;
					changesmade = true;
				}
				GUILayout.EndHorizontal();
			
				GUILayout.FlexibleSpace();
		
			GUILayout.EndVertical();
			

			// The combo writes the chosen index straight into wattage, so the owattage comparison
			// below detects the change.
			wattagecombo.List(wattagerect, ref showingWattage, ref wattage, Toolset.parwattselection[wattage], Toolset.parwattselection, "ListDropButton", "ListDropBack", "ListDrop");
			if(owattage != wattage) {
				Toolset.LastParcanWattage = wattage;
				// Beam lists differ per wattage, so the beam resets to the first entry, both here
				// and as the default for new lamps.
				Toolset.LastParcanBeamType = 0;
				beamtype = 0;
				owattage = wattage;
				changesmade = true;
			}
	
			// The beam dropdown is skipped while the wattage list is open, which keeps the two
			// lists from overlapping.
			if(!showingWattage) {
				int lastbeam = beamtype;
				beamcombo.List(beamrect, ref showingBeams, ref beamtype, Toolset.parcanlightspec[wattage].BeamTypes[beamtype],
			              			  Toolset.parcanlightspec[wattage].BeamTypes.ToArray(), "ListDropButton", "ListDropBack", "ListDrop");
				if(lastbeam != beamtype) {
					Toolset.LastParcanBeamType = beamtype;
					Toolset.LastParcanWattage = wattage;

					changesmade = true;
				}
			}
	}
		
		// Changes apply at once, but recording waits for a non-repaint event with the left button
		// released and no GUI change, so a slider drag yields one undo entry.
		if (changesmade) {
			SetLightSettings();
			waitingrecord = true;
		}else if(!GUI.changed && waitingrecord && Event.current.type != EventType.repaint && Input.GetMouseButtonUp (0)) {
			waitingrecord = false;
			RecordUndo();
		}
	}
	
	/// <summary>
	/// Called back by name from the colour picker once a gel is chosen; it ends the live preview
	/// and commits the colour as an undo step.
	/// </summary>
	public void SetGelColor() {
		lightcolor = ColorPick.MainColor;
		laborig = ColorPick.LabColor;
		FilterRef = ColorPick.filterrefno;
		FilterName = ColorPick.filtername;
		
		colorpicking = false;
		SetLightSettings();
		RecordUndo();
	}
	
	/// <summary>
	/// Fills the given object with the current settings and returns that same object.
	/// </summary>
	private UndoHistory GetUndoValues(UndoHistory newundo) {
		newundo.Intensity = Intensity;
		newundo.beamtype = beamtype;
		newundo.wattage = wattage;
		newundo.owattage = owattage;
		newundo.topintensity = topintensity;
		newundo.lightcolor = lightcolor;
		newundo.laborig = laborig;
		newundo.FilterRef = FilterRef;
		newundo.FilterName = FilterName;
		newundo.shadowson = shadowson;
		
		return newundo;
	}
	
	/// <summary>
	/// Last-used wattage and beam type are also restored, as a pair, so a new lamp starts on the
	/// restored ones and never on a beam type its wattage lacks.
	/// </summary>
	private UndoHistory SetUndoValues(UndoHistory restoreundo) {
		// Keeping oldIntensity and owattage equal to the restored values stops the settings window
		// from reading the restore as a new edit and resetting the beam.
		Intensity = restoreundo.Intensity;
		oldIntensity = Intensity;
		beamtype = restoreundo.beamtype;
		Toolset.LastParcanBeamType = beamtype;
		wattage = restoreundo.wattage;
		Toolset.LastParcanWattage = wattage;
		owattage = restoreundo.owattage;
		topintensity = restoreundo.topintensity;
		lightcolor = restoreundo.lightcolor;
		laborig = restoreundo.laborig;
		FilterRef = restoreundo.FilterRef;
		FilterName = restoreundo.FilterName;
		shadowson = restoreundo.shadowson;
		SetLightSettings();
		
		return restoreundo;
	}
	
	public void RecordUndo() {
		// Any new action discards the redo stack.
		redohistory.Clear();
		RemoveUndo();
		UndoHistory newundo = new UndoHistory();
		newundo = GetUndoValues(newundo);
		undohistory.Add(newundo);
		UndoClass.UndoRegister(this);
	}
	
	/// <summary>
	/// Trims the oldest entries down to UndoLength before the new one is added, so the list holds
	/// at most UndoLength + 1. With a length of 10, a list of 11 is cut to 10, then grows back to
	/// 11.
	/// </summary>
	public void RemoveUndo() {
		if(undohistory.Count >= UndoClass.UndoLength) {
			int CutNum = undohistory.Count - UndoClass.UndoLength;
			for(int i=0; i<CutNum; i++) {
				undohistory.RemoveAt(0);
			}
		}
	}
	
	public void Undo() {
		// The last entry is the current state, so restoring the one before it needs at least two
		// entries; the current entry then moves onto the redo stack.
		if(undohistory.Count > 1){
			UndoHistory restoreundo = undohistory[undohistory.Count-2];
			restoreundo = SetUndoValues(restoreundo);
			redohistory.Add(undohistory[undohistory.Count-1]);
			undohistory.RemoveAt(undohistory.Count-1);
		}
	}
	
	public void Redo() {
		// The newest redo entry is applied and moved back onto the undo stack, where it again
		// becomes the current state.
		if(redohistory.Count > 0){
			UndoHistory restoreundo = redohistory[redohistory.Count-1];
			restoreundo = SetUndoValues(restoreundo);
			undohistory.Add(redohistory[redohistory.Count-1]);
			redohistory.RemoveAt(redohistory.Count-1);
		}
	}
	
}
