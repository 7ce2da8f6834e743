/*
 * Sets up a profile spot stage-light object and keeps its Unity Light, lens material, mesh and
 * collider in step with its editable settings. Awake, or InitData for a newly drawn light, loads
 * the values and then calls SetLightSettings, which pushes them onto the components. When the
 * light is the only selected object, OnGUI draws a settings window in which sliders, toggles,
 * drop-down lists and the colour and gobo pickers change fields and then reapply them through
 * SetLightSettings. Each settled change stores a snapshot of every setting in undohistory, and
 * Undo and Redo move snapshots between that list and redohistory and restore them.
 */
using UnityEngine;
using System;
using System.Collections.Generic;


public class Profile_Spot : MonoBehaviour {
	public Vector3 p1;
	public float Intensity;
	public float beamangle;
	public int beamtype;
	public int wattage;
	public int obeamtype;
	/// <summary>
	/// owattage and obeamtype hold the last applied wattage and beam type, so Settings can detect
	/// when a drop-down has picked a new value.
	/// </summary>
	public int owattage;
	/// <summary>
	/// Slider range for beamangle, taken from the spec for the current wattage and beam type.
	/// </summary>
	public float currentminang;
	public float currentmaxang;
	/// <summary>
	/// Light intensity at full Intensity for the current beam angle, worked out in
	/// SetLightSettings.
	/// </summary>
	public float topintensity;
	public float focus=1;
	public int selectedgobo;
	public Mesh[] lanterns;
	public Color lightcolor = new Color(1,1,1);
	public Boolean LightEnabled;
	public GameObject lxsymbol;
	public LABColor laborig = new LABColor(100, 0, 0);
	public String FilterRef="Open";
	public String FilterName  ="White";
	public Boolean shadowson=true;
	ImagePicker.ImageSelect ImagePick;
	Boolean waitingrecord=false;
	float currentdist;
	
	ComboBox wattagecombo = new ComboBox();
	ComboBox beamcombo = new ComboBox();
	ColorPick.Colorpicker ColorPick = new ColorPick.Colorpicker();
	Boolean colorpicking;
	Boolean ImagePicking;
	/// <summary>
	/// The old* fields hold each slider's previous value, so a slider move shows up as a
	/// difference.
	/// </summary>
	float oldbeamangle;
	float oldIntensity;
	Texture2D FocusTexture;
	GUIStyle GoboBox;
	Texture2D GoboEdit;
	float oldfocus;
	Texture2D ColorEdit;
	GUIStyle  ColorBox;

	Boolean showingWattage;
	Boolean showingBeams;
	
	public GUISkin SettingsSkin;
	Boolean ShowSettings=false;
	float SettingsWidth;		
	float SettingsHeight;
	/// <summary>
	/// Window height while the sidebar is expanded; collapsed it is 50.
	/// </summary>
	private float expandedheight=350;	
	String PrefabName="Profile_Spot";
	String PName;
	
	/// <summary>
	/// The last undohistory entry always matches the current settings, and Undo restores the entry
	/// before it; redohistory is a stack of entries that were undone.
	/// </summary>
	List<UndoHistory> undohistory = new List<UndoHistory>();
	List<UndoHistory> redohistory = new List<UndoHistory>();
	
	/// <summary>
	/// Snapshot of every setting needed to rebuild the light's state.
	/// </summary>
	class UndoHistory {
		public float Intensity;
		public float beamangle;
		public int beamtype;
		public int wattage;
		public int obeamtype;
		public int owattage;
		public float currentminang;
		public float currentmaxang;
		public float topintensity;
		public float focus;
		public int selectedgobo;
		public Color lightcolor;
		public LABColor laborig;
		public String FilterRef;
		public String FilterName;
		public Boolean shadowson;		
	}
	
	void Awake () {
		// PName becomes "Profile Spot" and is used in the window title.
		PName=PrefabName.Replace("_"," ");
		ImagePick=new ImagePicker.ImageSelect();
		gameObject.name=PrefabName+FileIO.GOPrefabName;
		oldbeamangle=beamangle;
		oldIntensity=Intensity;
		oldfocus=focus;
		ColorEdit = new Texture2D(1,1,TextureFormat.RGB24 ,false);
		ColorBox= new GUIStyle();
		ColorBox.normal.background=ColorEdit;
		ColorBox.fixedWidth=32;
		ColorBox.fixedHeight=16;
		ColorBox.margin.left=0;ColorBox.margin.right=0;ColorBox.margin.top=2;ColorBox.margin.bottom=2;
		GoboEdit = new Texture2D(1,1,TextureFormat.ARGB32 ,false);
		// A 1x1 mostly opaque white texture used as the background behind the gobo button image.
		GoboEdit.SetPixel(1,1, new Color(1,1,1,0.8f));
		GoboEdit.Apply();
		GoboBox= new GUIStyle();
		GoboBox.normal.background=GoboEdit;
		GoboBox.fixedWidth=32;
		GoboBox.fixedHeight=32;
		GoboBox.margin.left=0;GoboBox.margin.right=0;GoboBox.margin.top=2;GoboBox.margin.bottom=2;
		colorpicking=false;		
		SetLightSettings();
	}

	/// <summary>
	/// Starts a newly drawn light at the drawn point with the last used wattage and beam type, then
	/// makes it the forced selection.
	/// </summary>
	void InitData() {
		light.enabled=true;
		LightEnabled=true;
		p1=Toolset.DrawP1;
		// Raises the fixture by the lowest bounds point of the remembered wattage's mesh so its
		// base rests on the drawn point, not its pivot.
		p1.y += 0- (lanterns[Toolset.LastWattage].bounds.min.y);
		transform.position=p1;
		Intensity=100;
		focus=1;
		oldIntensity=Intensity;
		oldfocus=focus;
		beamtype=Toolset.LastProfileBeamType;
		wattage=Toolset.LastWattage;
		obeamtype=beamtype;
		owattage=wattage;
		selectedgobo=-1;
		// Starts at the middle of the allowed range, e.g. a range of 20 to 40 gives 30.
		beamangle=(Toolset.profilelightspec[wattage].MinAngle[beamtype]+Toolset.profilelightspec[wattage].MaxAngle[beamtype])/2;
		oldbeamangle=beamangle;
		currentminang=Toolset.profilelightspec[wattage].MinAngle[beamtype];
		currentmaxang=Toolset.profilelightspec[wattage].MaxAngle[beamtype];
		SetLightSettings();
		Toolset.DrawObjectCurrent=gameObject;
		Toolset.ForceSelectObjects.Clear () ;
		Toolset.ForceSelectObjects.Add (gameObject);
		Toolset.ForceSelect=true;
		
		// Stores the baseline snapshot that Undo returns to, since Undo needs at least two
		// entries.
		RecordUndo();
	}
	
/// <summary>
/// Flips the symbol object, with all its children, between active and inactive.
/// </summary>
public void ToggleGizmos()
	{	if (lxsymbol.active)
		{	lxsymbol.SetActiveRecursively(false);	}
		else
		{	lxsymbol.SetActiveRecursively(true);	}
	}

/// <summary>
/// Pushes every stored setting onto the light, the lens material, the mesh and the collider, and
/// must run after any field change for it to show.
/// </summary>
void SetLightSettings() {
  foreach (Transform child in transform)
    {
        // If several children share this name, the last one found is kept.
        if (child.gameObject.name=="LightSymbol")
	{	lxsymbol=child.gameObject;	}
    }

		if (!light.enabled && LightEnabled) {
			light.enabled=true;
		}
		if (shadowson) {
			light.shadows=LightShadows.Soft;
		} else {
			light.shadows=LightShadows.None;
		}
		
		// Blurs the chosen gobo, or the default one when selectedgobo is -1, by the focus amount
		// and uses it as the light cookie.
		FocusTexture=(Toolset.CrossBlur(selectedgobo !=-1 ? AssetManager.Gobos[selectedgobo] : Toolset.DefaultGoboOW,focus));
		ColorEdit.SetPixel(1,1, lightcolor);
		ColorEdit.Apply();
		// Material slot 2 takes the gel colour dimmed by Intensity as a percentage.
		GetComponent<Renderer>().materials[2].color=lightcolor*(Intensity*0.01f);
		light.cookie=FocusTexture;
		light.color=lightcolor;
		light.range=Toolset.profilelightspec[wattage].Range[beamtype];
		light.spotAngle=beamangle;
		// posang is 1 at the narrowest angle and 0 at the widest, so topintensity slides from the
		// min-angle value to the max-angle value. For example, a range of 20 to 40 with beamangle
		// 25 gives posang 0.75, and minint 8 with maxint 4 gives 7; at Intensity 50 the light gets
		// 3.5.
		float  posang=1-((beamangle-currentminang)/(currentmaxang-currentminang));
		float minint=Toolset.profilelightspec[wattage].MinAngIntensity[beamtype];
		float maxint=Toolset.profilelightspec[wattage].MaxAngIntensity[beamtype];
		topintensity=((minint-maxint)*posang+maxint);
		light.intensity=topintensity*(Intensity*0.01f);
		gameObject.GetComponent<MeshFilter>().mesh=lanterns[wattage];
		// Fits the box collider to the new mesh bounds, since the mesh changes with wattage, and
		// asks the selection to refresh.
		if (gameObject.GetComponent<BoxCollider>()!=null ) {
			GetComponent<BoxCollider>().center=gameObject.GetComponent<MeshFilter>().mesh.bounds.center;
			GetComponent<BoxCollider>().size=gameObject.GetComponent<MeshFilter>().mesh.bounds.size;
			Toolset.SelectionRefresh=true;
		}
		
	}
	
	/// <summary>
	/// Shows the window only when exactly one object is selected and it is this one.
	/// </summary>
	void ShowEdit() {
			if (Toolset.Selections.Count >0 && Toolset.Selections.Count <2 && Toolset.Selections[0]==gameObject) {
				ShowSettings=true;
			} else {
				ShowSettings=false;
			}
			
	} 
	
	void Update () {
		// While the colour picker is open, the chosen colour is previewed live on the light and
		// lens without an undo record; SetGelColor commits it.
		if (colorpicking) {
 		lightcolor = ColorPick.MainColor;
			if (lightcolor != light.color) {
				light.color = ColorPick.MainColor;
				GetComponent<Renderer>().materials[2].color=lightcolor*(Intensity*0.01f);
				FilterRef=ColorPick.filterrefno;
				FilterName=ColorPick.filtername;
				ColorEdit.SetPixel(1,1, lightcolor);
				ColorEdit.Apply();
			}
		}
		// Reapplies settings as soon as the image picker's choice differs, so gobos preview live.
		if (ImagePicking && selectedgobo !=ImagePick.Selected) {
		selectedgobo=ImagePick.Selected;
		SetLightSettings();
		}		
	}

	void OnGUI() {
		if (ShowSettings) {
      		FGUI.SetUp();
			GUI.skin=this.SettingsSkin;	
			if (Toolset.expandsidebar) { 
				SettingsHeight=expandedheight;  
			} else { SettingsHeight=50;		 }
			SettingsWidth=Toolset.ToolTipRect.width;
			// Draws the window as id 99, placed just under the transform panel, and only when no
			// group is selected.
			if (!Toolset.GroupSelection) {
				Toolset.SettingsRect = FGUI.Window(99,new Rect(Toolset.TransformRect.x,Toolset.TransformRect.y+Toolset.TransformRect.height,SettingsWidth,SettingsHeight),Settings,String.Empty);
			}
		}
	}

	/// <summary>
	/// Builds the settings window, and applies and records any change the user makes.
	/// </summary>
	void Settings (int windowID) {
		GUI.skin.box.fixedWidth=SettingsWidth;
		GUI.skin.box.fixedHeight=SettingsHeight;
		// Marks whether the mouse is over the panel, judging from a box the size of the window.
		Vector2 ContentRectSize = GUI.skin.GetStyle("Box").CalcSize(new GUIContent(String.Empty));
		Rect ContainRect = new Rect(0, 0, ContentRectSize.x, ContentRectSize.y);
		if (ContainRect.Contains(Event.current.mousePosition)) {
			Toolset.OverPanel=true;
		} else {
			Toolset.OverPanel=false;
		}

		
		Boolean changed=false;
		if (!Toolset.expandsidebar) {
		  GUILayout.BeginHorizontal();
		  	if (GUILayout.Button(string.Empty, "Expand-None")) {
				Toolset.expandsidebar=true;
			}
			GUILayout.Label(PName+" Settings");
			GUILayout.FlexibleSpace();
		  GUILayout.EndHorizontal();	
		}	else {
		  GUILayout.BeginHorizontal();
		  	if (GUILayout.Button(string.Empty, "Expand-Down")) {
				Toolset.expandsidebar=false;
			}
			GUILayout.Label(PName+" Settings");
			GUILayout.FlexibleSpace();
		  GUILayout.EndHorizontal();	
		  	
		  GUILayout.BeginVertical();

			GUILayout.BeginHorizontal();
			GUILayout.Label("Watts :",("LabelText"));
			GUILayout.FlexibleSpace();
			// Only reserves space for the drop-down buttons here; the lists are drawn after the
			// layout ends, so an opened list is painted over the controls beneath it.
			Rect wattagerect = GUILayoutUtility.GetRect(new GUIContent(String.Empty),GUI.skin. GetStyle("ListDropButton"));
			GUILayout.EndHorizontal();		
			GUILayout.BeginHorizontal();
			GUILayout.Label("Beam Type :",("LabelText"));
			GUILayout.FlexibleSpace();
			Rect beamrect = GUILayoutUtility.GetRect(new GUIContent(String.Empty),GUI.skin. GetStyle("ListDropButton"));
			GUILayout.EndHorizontal();		
		  	GUILayout.BeginHorizontal();
		  	GUILayout.Label("LEE Filter/Gel Color:",("LabelText"));
		  	GUILayout.FlexibleSpace();
			if (GUILayout.Button(new GUIContent(ColorEdit,String.Empty),ColorBox )) {
				ColorPick.NewFilterPicker(lightcolor,this, "SetGelColor",FilterRef,FilterName,laborig);
				colorpicking=true;				
			}
		  	GUILayout.EndHorizontal();
		  	GUILayout.BeginHorizontal();
		  	GUILayout.Label(FilterRef+" - "+FilterName,("LabelTextLong"));
		  	GUILayout.EndHorizontal();
		  	GUILayout.BeginHorizontal();
		  	GUILayout.Label("Gobo: ",("LabelText"));
		  	GUILayout.FlexibleSpace();
			if (GUILayout.Button(new GUIContent(selectedgobo!=-1?AssetManager.Gobos[selectedgobo]:Toolset.DefaultGoboOW , String.Empty),GoboBox)) {
				ImagePick.NewImagePicker(AssetManager.Gobos.ToArray(),selectedgobo, 64,this,"SetGobo","Gobo");
				ImagePicking = true;
			}
		  	GUILayout.EndHorizontal();
		  	GUILayout.BeginHorizontal();
		  	GUILayout.Label( selectedgobo!=-1?AssetManager.Gobos[selectedgobo].name:"None",("LabelTextLong"));
		  	GUILayout.EndHorizontal();
	  		GUILayout.BeginHorizontal();
			GUILayout.Label("Beam Angle : "+(Mathf.Round(beamangle*100)/100).ToString(),("LabelText"));
		  	GUILayout.EndHorizontal();
		  	GUILayout.BeginHorizontal();
			beamangle=GUILayout.HorizontalSlider(beamangle, currentminang, currentmaxang);
			// Each control compares its new value with the last one and sets changed only on a
			// real difference.
			if (oldbeamangle!=beamangle) {
				oldbeamangle=beamangle;
				changed=true;
			}
			GUILayout.EndHorizontal();
	  		GUILayout.BeginHorizontal();
			GUILayout.Label("Intensity : "+(Mathf.Round(Intensity*100)/100).ToString(),("LabelText"));
		  	GUILayout.EndHorizontal();
		  	GUILayout.BeginHorizontal();
			Intensity=GUILayout.HorizontalSlider(Intensity,0,100);
			if (oldIntensity!=Intensity) {
				oldIntensity=Intensity;
				changed=true;
			}
			GUILayout.EndHorizontal();
			GUILayout.BeginHorizontal();
			GUILayout.Label("Focus : "+(Mathf.Round(focus*100)/100).ToString(),("LabelText"));
			GUILayout.EndHorizontal();		
			GUILayout.BeginHorizontal();
			focus=GUILayout.HorizontalSlider(focus,1,22);
			if (oldfocus!=focus) {
				oldfocus=focus;
				// Remakes the blurred cookie at once; SetLightSettings, run later in the same call
				// because changed is set, makes it again.
				FocusTexture=(Toolset.CrossBlur(selectedgobo !=-1 ? AssetManager.Gobos[selectedgobo] : Toolset.DefaultGoboOW,focus));
				changed=true;
			}
			GUILayout.EndHorizontal();	
		  	GUILayout.BeginHorizontal();
		  	GUILayout.Label("Shadows On ",("LabelText"));
		  	GUILayout.FlexibleSpace();
			Boolean tempshadows=GUILayout.Toggle(shadowson,String.Empty);
			if (tempshadows!=shadowson) {
				shadowson=tempshadows;
				changed=true;
			}
		  	GUILayout.EndHorizontal();	
		  		GUILayout.FlexibleSpace();
		  	GUILayout.EndVertical();
			
			wattagecombo.List(wattagerect,ref showingWattage,ref wattage,Toolset.wattselection[wattage], Toolset.wattselection,  ("ListDropButton"), ("ListDropBack"), ("ListDrop"));
			
			// A new wattage resets the beam type to 0 and clamps the angle into that type's range,
			// e.g. 45 with a range of 20 to 40 becomes 40.
			if (owattage!=wattage) {
				Toolset.LastWattage=wattage;
				Toolset.LastProfileBeamType=0;
				beamtype=0;
				beamangle= Mathf.Clamp(beamangle,Toolset.profilelightspec[wattage].MinAngle[beamtype],Toolset.profilelightspec[wattage].MaxAngle[beamtype]);
				currentminang=Toolset.profilelightspec[wattage].MinAngle[beamtype];
				currentmaxang=Toolset.profilelightspec[wattage].MaxAngle[beamtype];
				owattage=wattage;
				changed=true;
			}			
			
		// The beam list is neither drawn nor checked while the wattage list is open.
		if (!showingWattage) {
			beamcombo.List(beamrect,ref showingBeams,ref beamtype,Toolset.profilelightspec[wattage].BeamTypes[beamtype],Toolset.profilelightspec[wattage].BeamTypes.ToArray(),  ("ListDropButton"), ("ListDropBack"), ("ListDrop"));
			
			if (obeamtype!=beamtype) {
					Toolset.LastProfileBeamType=beamtype;
					Toolset.LastWattage=wattage;
					beamangle= Mathf.Clamp(beamangle,Toolset.profilelightspec[wattage].MinAngle[beamtype],Toolset.profilelightspec[wattage].MaxAngle[beamtype]);
					currentminang=Toolset.profilelightspec[wattage].MinAngle[beamtype];
					currentmaxang=Toolset.profilelightspec[wattage].MaxAngle[beamtype];
					obeamtype=beamtype;
					changed=true;
				}			
			}

		}	
			
			
			
			// Changes are applied at once, but the undo record waits for a non-repaint event with
			// the left mouse released and no GUI change, so a whole slider drag becomes one undo
			// step.
			if (changed) {
			SetLightSettings();
			waitingrecord=true;
			} else if (!GUI.changed && waitingrecord && Event.current.type!=EventType.Repaint  && Input.GetMouseButtonUp(0)) {
				waitingrecord=false;
				RecordUndo();
			}
	}		

		/// <summary>
		/// Commits the picked colour, its LAB value and filter names, closes colour picking and
		/// records an undo step.
		/// </summary>
		public void SetGelColor() {
		lightcolor=ColorPick.MainColor;
		laborig=ColorPick.LabColor;
		FilterRef=ColorPick.filterrefno;
		FilterName=ColorPick.filtername;
		colorpicking=false;
		SetLightSettings();
		RecordUndo();
		}
		/// <summary>
		/// Commits the picked gobo, ends image picking and records an undo step.
		/// </summary>
		public void SetGobo() {
		selectedgobo=ImagePick.Selected;
		ImagePicking = false;
		SetLightSettings() ;
		RecordUndo() ;
		}

		
			/// <summary>
			/// Copies every setting into the given snapshot and returns it.
			/// </summary>
			UndoHistory GetUndoValues(UndoHistory newundo) {
			newundo.Intensity=Intensity;
			newundo.beamangle=beamangle;
			newundo.beamtype=beamtype;
			newundo.wattage=wattage;
			newundo.obeamtype=obeamtype;
			newundo.owattage=owattage;
			newundo.currentminang=currentminang;
			newundo.currentmaxang=currentmaxang;
			newundo.topintensity=topintensity;
			newundo.focus=focus;
			newundo.selectedgobo=selectedgobo;
			newundo.lightcolor=lightcolor;
			newundo.laborig=laborig;
			newundo.FilterRef=FilterRef;
			newundo.FilterName=FilterName;
			newundo.shadowson=shadowson;		
			return newundo;
		}
		
		
		/// <summary>
		/// Restores every setting from a snapshot and also resets the old* slider values, so
		/// Settings does not see the restore as a user change that needs another record.
		/// </summary>
		UndoHistory SetUndoValues(UndoHistory restoreundo) {
			Intensity=restoreundo.Intensity;
			oldIntensity=Intensity;
			beamangle=restoreundo.beamangle;
			oldbeamangle=beamangle;
			beamtype=restoreundo.beamtype;
			wattage=restoreundo.wattage;
			obeamtype=restoreundo.obeamtype;
			owattage=restoreundo.owattage;
			currentminang=restoreundo.currentminang;
			currentmaxang=restoreundo.currentmaxang;
			topintensity=restoreundo.topintensity;
			focus=restoreundo.focus;
			oldfocus=focus;
			selectedgobo=restoreundo.selectedgobo;
			lightcolor=restoreundo.lightcolor;
			laborig=restoreundo.laborig;
			FilterRef=restoreundo.FilterRef;
			FilterName=restoreundo.FilterName;
			shadowson=restoreundo.shadowson;		
			SetLightSettings();
			return restoreundo;
		}
		
		/// <summary>
		/// Any new record drops all redo steps, trims the oldest entries and then appends the
		/// current state.
		/// </summary>
		public void RecordUndo() {
			redohistory.Clear();
			RemoveUndo();
			UndoHistory newundo = new UndoHistory();
			newundo=GetUndoValues(newundo);
			undohistory.Add(newundo);
			// Registers this object with UndoClass after the snapshot is stored.
			UndoClass.UndoRegister(this);
		}
		
		/// <summary>
		/// Removes Count minus UndoLength entries from the front of undohistory, the oldest first.
		/// </summary>
		public void RemoveUndo() {
			if (undohistory.Count >=UndoClass.UndoLength) {
				int removecount=undohistory.Count-UndoClass.UndoLength;
				for (int i=0; i<removecount; i++) {
					undohistory.RemoveAt(0);
				}
			}
		}
		
		public void Undo() {
			// Needs two entries: the last one is the current state, and the one before it is the
			// state to go back to.
			if (undohistory.Count >1) {
				UndoHistory restoreundo = new UndoHistory();
				restoreundo=undohistory[undohistory.Count-2];
				restoreundo=SetUndoValues(restoreundo);
				// The current state moves onto the redo stack so Redo can bring it back.
				redohistory.Add(undohistory[undohistory.Count-1]);
				undohistory.RemoveAt(undohistory.Count-1);

			}
		}
		
		public void Redo() {
			if (redohistory.Count >0) {
				UndoHistory restoreundo = new UndoHistory();
				restoreundo=redohistory[redohistory.Count-1];
				restoreundo=SetUndoValues(restoreundo);
				// The restored snapshot becomes the current state again at the end of undohistory.
				undohistory.Add(redohistory[redohistory.Count-1]	);
				redohistory.RemoveAt(redohistory.Count-1);
			}
		}
		
	}
