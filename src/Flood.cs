/*
 * Runs one floodlight fixture in a Unity scene. It turns a colour, a gel filter, a 0–100
 * intensity, a shadow switch and a beam type into the light, the lantern mesh, the collider and a
 * tinted material. An IMGUI settings window edits these values while this object is the only
 * selection, and each change goes through SetLightSettings. The colour picker is previewed in
 * Update and committed through SetGelColor. Every committed state is saved as a snapshot in a
 * per-fixture undo/redo list, which is registered with UndoClass.
 */
using System.Collections.Generic;

using UnityEngine;
using static ColorPick;
using System;


public class Flood : MonoBehaviour {
  	/// <summary>
  	/// Plain RGB colour used for the light and the material tint; laborig keeps the picker's LAB
  	/// value so the picker can reopen on it.
  	/// </summary>
  	public Color lightcolor = new Color (1, 1, 1);
    public LABColor laborig = new LABColor(100, 0, 0);
	public string FilterRef="Open",FilterName="White";
	
    public Vector3 p1;
	/// <summary>
	/// Percent from 0 to 100, turned into a 0–1 factor with *.01f. For example, topintensity 2 at
	/// Intensity 50 gives light.intensity 1.
	/// </summary>
	public float Intensity;
	public int beamtype;
	public float topintensity;
	/// <summary>
	/// Indexed by beamtype, the same index used in the floodlightspec lists, so every beam type
	/// needs both a mesh and a spec entry.
	/// </summary>
	public Mesh[] lanterns;
	public bool LightEnabled;
	public bool shadowson=true;
    public GameObject lxsymbol;

    ComboBox beamcombo = new ComboBox();
	/// <summary>
	/// Set when a GUI edit has been applied but not yet saved as an undo snapshot.
	/// </summary>
	bool waitingrecord;

	Colorpicker ColorPick = new Colorpicker();
    bool colorpicking;
	/// <summary>
	/// Last seen slider value, compared each GUI pass to detect that the slider moved.
	/// </summary>
	float oldIntensity;
	Texture2D ColorEdit;
	GUIStyle  ColorBox;
  
    private bool showingBeams;
	float  expandedheight=200;
	public GUISkin SettingsSkin;  
  	bool ShowSettings;
	float SettingsWidth, SettingsHeight;
    private string PrefabName="Flood";
 	string PName;
	
    // --------------------------------------------------------------
	// Initialise
	// --------------------------------------------------------------
	void Awake() {								
        PName=PrefabName.Replace("_"," ");
    	gameObject.name = PrefabName+FileIO.GOPrefabName;
		oldIntensity=Intensity;
		// ColorEdit and ColorBox must exist before SetLightSettings runs on the next lines,
		// because that method writes the swatch pixel.
		ColorEdit=new Texture2D(1,1,TextureFormat.RGB24, false);
		ColorBox=new GUIStyle();
		ColorBox.normal.background=ColorEdit;
		ColorBox.fixedWidth=32;
		ColorBox.fixedHeight=16;
		ColorBox.margin.left=0;
		ColorBox.margin.right=0;
		ColorBox.margin.top=0;
		ColorBox.margin.bottom=0;
	  	colorpicking=false;
	  	SetLightSettings();
	}
	
	/// <summary>
	/// Resets a newly drawn fixture to full intensity and the last used beam type, then forces it
	/// to be selected. The final RecordUndo saves the base snapshot that Undo never removes.
	/// </summary>
	void InitData() {
    	gameObject.light.enabled=true;
		LightEnabled=true;
		
    	p1=Toolset.DrawP1;
    	// Raises the fixture so the bottom of the remembered beam type's mesh rests on the draw
    	// point. If bounds.min.y is -0.3, p1.y goes up by 0.3.
    	p1.y+=(0-lanterns[Toolset.LastFloodBeamType].bounds.min.y);
    	transform.position=p1;
        Intensity=100;
		oldIntensity=Intensity;
        beamtype=Toolset.LastFloodBeamType;
		SetLightSettings();
        Toolset.DrawObjectCurrent=gameObject;
        Toolset.ForceSelectObjects.Clear();
		Toolset.ForceSelectObjects.Add(gameObject);
		Toolset.ForceSelect=true;
		RecordUndo();									
    }

    public void ToggleGizmos() {
    	// lxsymbol is assigned by SetLightSettings, so that method has to run first.
    	if (lxsymbol.active) {
    		lxsymbol.SetActiveRecursively(false);
    	} else {
    		lxsymbol.SetActiveRecursively(true);
    	}
    }
    // --------------------------------------------------------------
    // Set all light values
    // --------------------------------------------------------------
	void SetLightSettings() {
		// Looks for a child named LightSymbol; if there is none, lxsymbol keeps its earlier value.
		foreach (Transform child in transform) {
			if (child.gameObject.name=="LightSymbol") {
				lxsymbol=child.gameObject;
			}
		}

    	// Only turns the light back on; this method never switches it off.
    	if (!gameObject.light.enabled && LightEnabled) {
    		gameObject.light.enabled=true;
    	}

		if (shadowson) {
			light.shadows=LightShadows.Soft;
		} else {
			light.shadows=LightShadows.None;
		}
	ColorEdit.SetPixel(1,1,lightcolor);
	ColorEdit.Apply();
 
    // Material slot 2 gets the colour scaled by intensity, so white at 50 gives 0.5 in each
    // channel.
    renderer.materials[2].color=lightcolor*(Intensity*.01f);
	light.color=lightcolor;
	// The range, spot angle and peak intensity all come from spec row 0 at the index beamtype.
	light.range=Toolset.floodlightspec[0].Range[beamtype];
	light.spotAngle=Toolset.floodlightspec[0].MinAngle[beamtype];
	topintensity=Toolset.floodlightspec[0].MinAngIntensity[beamtype];
	light.intensity=topintensity*(Intensity*.01f);				
	
	gameObject.GetComponent<MeshFilter>().mesh=lanterns[beamtype];
	// The collider is resized to the new mesh's bounds, and the selection is flagged for refresh.
	if (gameObject.GetComponent<BoxCollider>()!=null) {
		GetComponent<BoxCollider>().center=gameObject.GetComponent<MeshFilter>().mesh.bounds.center;
		GetComponent<BoxCollider>().size=gameObject.GetComponent<MeshFilter>().mesh.bounds.size;
		Toolset.SelectionRefresh=true;
		}
	}
     // --------------------------------------------------------------
    // Show GUI
    // --------------------------------------------------------------
void ShowEdit() {
    	// True only when exactly one object is selected and that object is this fixture.
    	if (Toolset.Selections.Count>0 && Toolset.Selections.Count<2) {
    		if (Toolset.Selections[0]==gameObject) {
    			ShowSettings=true;
    		} else {
    			ShowSettings=false;
    		}
    	} else {
    		ShowSettings=false;
    	}
    }

	void OnGUI() {
		if (ShowSettings) {
     		FGUI.SetUp();
     		GUI.skin = SettingsSkin;
     		// The window is 200 pixels tall when expanded and 50 when collapsed. It sits just
     		// below the transform panel and is hidden during a group selection.
     		if (Toolset.expandsidebar) {	
       			SettingsHeight=expandedheight;
       		} else {
      			SettingsHeight=50;
    		}	
    		SettingsWidth=Toolset.ToolTipRect.width;
            if (!Toolset.GroupSelection) {
                Toolset.SettingsRect = FGUI.Window(99,new Rect(Toolset.TransformRect.x,Toolset.TransformRect.y+Toolset.TransformRect.height, SettingsWidth,SettingsHeight),Settings,string.Empty);
            }
    	}
	}

    	// --------------------------------------------------------------
	// Color Picker as it isnt using unity gui system
	// --------------------------------------------------------------
	void Update() {
		// While the picker is open, its current colour is copied over every frame as a live
		// preview. The LAB value is only stored later, in SetGelColor.
		if (colorpicking) {
			lightcolor=ColorPick.MainColor;
			if (lightcolor!=light.color) {
 
 			light.color=ColorPick.MainColor;
			FilterRef=ColorPick.filterrefno;
		    renderer.materials[2].color=lightcolor*(Intensity*.01f);
            FilterName=ColorPick.filtername;
  			ColorEdit.SetPixel(1,1,lightcolor);
			ColorEdit.Apply();
			}
		}
	}
	
   
   
	/// <summary>
	/// Window callback passed to FGUI.Window from OnGUI.
	/// </summary>
	public void Settings(int windowID) {
   	  GUI.skin.box.fixedWidth=SettingsWidth;
      GUI.skin.box.fixedHeight=SettingsHeight; 
	  // The box style is set to fixed sizes, so its computed size matches the window. OverPanel
	  // marks whether the mouse is over the panel.
	  Vector2 size=GUI.skin.GetStyle("Box").CalcSize(new GUIContent(string.Empty));
   	  Rect boxrect=new Rect(0,0,size.x,size.y); 
   	  if (boxrect.Contains(Event.current.mousePosition)) {
   	  	Toolset.OverPanel=true;
   	  } else {
   	  	Toolset.OverPanel=false;
   	  }	
	
		bool recordchange=false;
		
		if (!Toolset.expandsidebar) {
			GUILayout.BeginHorizontal();
			if (GUILayout.Button(string.Empty,"Expand-None")) {
				Toolset.expandsidebar=true;
			}
			GUILayout.Label(PName+" Settings");
			GUILayout.FlexibleSpace();
			GUILayout.EndHorizontal();
		} else {
			GUILayout.BeginHorizontal();
			if (GUILayout.Button(string.Empty,"Expand-Down")) {
				Toolset.expandsidebar=false;
			}
			GUILayout.Label(PName+" Settings");
			GUILayout.FlexibleSpace();
			GUILayout.EndHorizontal();

			GUILayout.BeginVertical();
			GUILayout.BeginHorizontal();
			GUILayout.Label("Watts :","LabelText");
 			GUILayout.FlexibleSpace();

    		// The rectangle is reserved here inside the layout, but the list itself is drawn at
    		// the end of the expanded block.
    		Rect dropdown=GUILayoutUtility.GetRect(new GUIContent(string.Empty), GUI.skin.GetStyle("ListDropButton"));
			GUILayout.EndHorizontal();

			GUILayout.BeginHorizontal(); 
			GUILayout.Label("LEE Filter/Gel Color:","LabelText");
			GUILayout.FlexibleSpace();
			if (GUILayout.Button(new GUIContent(ColorEdit,string.Empty), ColorBox)) {
				// Opens the picker with the current colour, filter and LAB value, passing this
				// component and the method name SetGelColor.
				ColorPick.NewFilterPicker(lightcolor,this,"SetGelColor",FilterRef,FilterName,laborig);
				colorpicking=true;
				}
			GUILayout.EndHorizontal();
			GUILayout.BeginHorizontal();
			GUILayout.Label(FilterRef+" - "+FilterName,"LabelTextLong");
			GUILayout.EndHorizontal();

 			GUILayout.BeginHorizontal();
			// Rounds to two decimals: 37.456 becomes 3745.6, then 3746, then 37.46.
			GUILayout.Label("Intensity : "+(Mathf.Round(Intensity*100)/100).ToString(),"LabelText");
			GUILayout.EndHorizontal();
			GUILayout.BeginHorizontal();
			Intensity = GUILayout.HorizontalSlider(Intensity,0,100);
			 if (oldIntensity!=Intensity) {
				oldIntensity=Intensity;
				recordchange=true;
			}
			GUILayout.EndHorizontal();
			
		GUILayout.BeginHorizontal();
		GUILayout.Label("Shadows On","LabelText");
		GUILayout.FlexibleSpace();
		bool newshadows=GUILayout.Toggle(shadowson,string.Empty);
		if (newshadows!=shadowson) {
			shadowson=newshadows;
			recordchange=true;
		}			
		GUILayout.EndHorizontal();
			GUILayout.FlexibleSpace();
			GUILayout.EndVertical();
            int lastbeam=beamtype;
            beamcombo.List(dropdown, ref showingBeams,ref beamtype, Toolset.floodlightspec[0].BeamTypes[beamtype], Toolset.floodlightspec[0].BeamTypes.ToArray(), "ListDropButton", "ListDropBack", "ListDrop");
            // A beam change is detected by comparing with this flood's type before the list. The
            // shared last-used type then also becomes the default for new floods.
            if (lastbeam != beamtype) {
                Toolset.LastFloodBeamType=beamtype;
                recordchange=true;
            }
				
	
		}
		// Edits take effect at once, but the undo snapshot waits until the mouse button is
		// released on a non-repaint event with no GUI change. A slider drag from 20 to 80
		// therefore makes one undo entry.
		if (recordchange) {
				SetLightSettings();	
				waitingrecord=true;
		} else {
			if (!GUI.changed && waitingrecord && Event.current.type!=EventType.Repaint && Input.GetMouseButtonUp(0)) {
				waitingrecord=false;
				RecordUndo();
				}
		}

	
	}
	

	/// <summary>
	/// Commits the picker's result, including the LAB value, stops the Update preview and saves an
	/// undo snapshot.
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
// ------------------------------------------------------
    // Undo Operations
    class UndoHistory {
        public float Intensity;
		public int beamtype;
		public float topintensity;
		public Color lightcolor;
  		public LABColor laborig;
		public string FilterRef;
		public string FilterName;
		public bool shadowson;


   }

    List<UndoHistory> undohistory = new List<UndoHistory>();
	List<UndoHistory> redohistory = new List<UndoHistory>();

    private UndoHistory GetUndoValues(UndoHistory newundo) {
			newundo.Intensity=Intensity;
			newundo.beamtype=beamtype;
			newundo.topintensity=topintensity;
			newundo.lightcolor=lightcolor;
  			newundo.laborig=laborig;
			newundo.FilterRef=FilterRef;
			newundo.FilterName=FilterName;
			newundo.shadowson=shadowson;

        return newundo;
    }

    /// <summary>
    /// oldIntensity is synced here so Settings does not see the restored intensity as a new slider
    /// change and record it again.
    /// </summary>
    private UndoHistory SetUndoValues(UndoHistory restoreundo) {

			Intensity=restoreundo.Intensity;
			oldIntensity=Intensity;
			beamtype=restoreundo.beamtype;
   			// Syncs the shared beam type, so new floods start on the restored one.
   			Toolset.LastFloodBeamType=beamtype;
			topintensity=restoreundo.topintensity;
			lightcolor=restoreundo.lightcolor;
			laborig=restoreundo.laborig;
			FilterRef=restoreundo.FilterRef;
			FilterName=restoreundo.FilterName;
			shadowson=restoreundo.shadowson;

			SetLightSettings();
        

        return restoreundo;
	}

	//Undo record
	public void RecordUndo() {
		// A new change drops any redo entries, then the list is trimmed before the new snapshot is
		// added.
		redohistory.Clear();
		RemoveUndo();
		UndoHistory newundo =  new UndoHistory();
		newundo=GetUndoValues(newundo);
		undohistory.Add(newundo);
		UndoClass.UndoRegister(this);
	}
	
	public void RemoveUndo() {
		// Drops the oldest entries. With UndoLength 10 and Count 12, two are removed, and the
		// following Add brings Count to 11. With Count equal to 10, nothing is removed.
		if (undohistory.Count>=UndoClass.UndoLength) {
			int removecount=undohistory.Count-UndoClass.UndoLength;
			for (int i = 0; i < removecount;i++) {
				undohistory.RemoveAt(0);	
			}
		}
	}
	
	public void Undo() {
		// The last entry is the current state, so the one before it is restored and the current
		// one moves to redo. Requiring more than one entry keeps the base snapshot.
		if (undohistory.Count>1) {
			UndoHistory restoreundo=undohistory[undohistory.Count-2];
			restoreundo=SetUndoValues(restoreundo);
			redohistory.Add(undohistory[undohistory.Count-1]);
			undohistory.RemoveAt(undohistory.Count-1);
		}
	}
	
	public void Redo() {
		// Reapplies the newest redo entry and moves it back to the end of the undo list, where it
		// becomes the current state again.
		if (redohistory.Count>0) {
			UndoHistory restoreundo=redohistory[redohistory.Count-1];	
			restoreundo=SetUndoValues(restoreundo);
			undohistory.Add(redohistory[redohistory.Count-1]);
			redohistory.RemoveAt(redohistory.Count-1);
		}
	}	


}
