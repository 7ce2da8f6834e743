/*
 * Drives the lamp's settings panel: OnGUI draws a window below the transform panel when
 * ShowSettings is set and there is no group selection, and the Settings callback lays out the beam
 * type, gel color, beam angle, intensity and shadow controls. A control change pushes values to
 * the light through SetLightSettings and sets waitingrecord. The undo entry is recorded later, on
 * a left mouse release in a non-repaint event with no GUI change, so a whole slider drag gives one
 * entry. While the color picker is open, Update mirrors its color into the light each frame, and
 * SetGelColor commits the final pick and records undo.
 */
using UnityEngine;

public partial class Fresnel : MonoBehaviour {
		//Handles color picker callbacks
	private void Update () {
		if (colorpicking) {
			lightcolor = this.ColorPick.MainColor;
			if (lightcolor != light.color) {
				light.color = this.ColorPick.MainColor;
				// The third material shows the lamp color scaled by Intensity as a percentage, so
				// Intensity 50 gives lightcolor*0.5.
				renderer.materials[2].color = lightcolor*(Intensity*0.01F);
				FilterRef = this.ColorPick.filterrefno;
				FilterName = this.ColorPick.filtername;
				// ColorEdit is the swatch texture behind the ColorBox button, and Apply uploads
				// the pixel change so the swatch redraws.
				ColorEdit.SetPixel(1, 1, lightcolor);
				ColorEdit.Apply();
			}
		}
	}

	//OnGUI
	private void OnGUI() {
		if (ShowSettings) {
			FGUI.SetUp();
			GUI.skin = SettingsSkin;

			//Settings sizes
			if (Toolset.expandsidebar) {
				SettingsHeight = expandedheight;
			} else {
				// Collapsed height fits only the title row with the expand button.
				SettingsHeight = 50F;
			}
			SettingsWidth = Toolset.ToolTipRect.width;

			//Main Window
			if (!Toolset.GroupSelection) {
				// The window sits directly under TransformRect, and the rect it returns is kept in
				// Toolset.SettingsRect.
				Toolset.SettingsRect = FGUI.Window(99,new Rect(Toolset.TransformRect.x,Toolset.TransformRect.y + Toolset.TransformRect.height,SettingsWidth,SettingsHeight),Settings,string.Empty);
			}
		}
	}

	//Pass events for settings menu
	private void Settings(int windowID) {
		GUI.skin.box.fixedWidth = SettingsWidth;
		GUI.skin.box.fixedHeight = SettingsHeight;

		//If Mouse over panel then deny mouse clicks in world space
		Vector2 boxsize = GUI.skin.GetStyle("Box").CalcSize(new GUIContent(string.Empty));
		// The box takes the fixed width and height set above, so this rect covers the whole window
		// in its local coordinates.
		Rect boxrect = new Rect(0,0,boxsize.x,boxsize.y);
		if (boxrect.Contains(Event.current.mousePosition)) {
			Toolset.OverPanel = true;
		} else {
			Toolset.OverPanel = false;
		}

		bool changed = false;

		if (!Toolset.expandsidebar) {
			GUILayout.BeginHorizontal();
			if (GUILayout.Button(string.Empty,"Expand-None")) {
				Toolset.expandsidebar = true;
			}
			GUILayout.Label(PName + " Settings");
			GUILayout.FlexibleSpace();
			GUILayout.EndHorizontal();
		} else {
			//Expand
			GUILayout.BeginHorizontal();
			if (GUILayout.Button(string.Empty,"Expand-Down")) {
				Toolset.expandsidebar = false;
			}

			//Title
			GUILayout.Label(PName + " Settings");
			GUILayout.FlexibleSpace();
			GUILayout.EndHorizontal();

			GUILayout.BeginVertical();
			GUILayout.BeginHorizontal();
			GUILayout.Label("Watts :","LabelText");
			//Spacing
			GUILayout.FlexibleSpace();
			// This only reserves space in the Watts row; the beam combo is drawn into it after the
			// layout closes so its drop list can overlap the controls below.
			Rect beamrect = GUILayoutUtility.GetRect(new GUIContent(string.Empty),GUI.skin.GetStyle("ListDropButton"));
			GUILayout.EndHorizontal();

			//Colors
			GUILayout.BeginHorizontal();
			GUILayout.Label("LEE Filter/Gel Color:","LabelText");
			GUILayout.FlexibleSpace();
			if (GUILayout.Button(new GUIContent(ColorEdit,string.Empty),ColorBox)) {
				// The picker starts from the current color, filter and LAB origin and calls
				// SetGelColor when done, while colorpicking lets Update preview meanwhile.
				ColorPick.NewFilterPicker(lightcolor,this,"SetGelColor",FilterRef,FilterName,laborig);
				colorpicking = true;
			}
			GUILayout.EndHorizontal();

			GUILayout.BeginHorizontal();
			GUILayout.Label(FilterRef + " - " + FilterName,"LabelTextLong");
			GUILayout.EndHorizontal();

			GUILayout.BeginHorizontal();
			GUILayout.Label("Beam Angle : " + (Mathf.Round(beamangle*100F)/100F).ToString(),"LabelText");
			GUILayout.EndHorizontal();

			GUILayout.BeginHorizontal();
			// The slider range is the current beam type's angle range, and comparing against
			// oldbeamangle detects movement.
			beamangle = GUILayout.HorizontalSlider(beamangle,currentminang,currentmaxang);
			if (oldbeamangle != beamangle) {
				oldbeamangle = beamangle;
				changed = true;
			}
			GUILayout.EndHorizontal();

			GUILayout.BeginHorizontal();
			GUILayout.Label("Intensity : " + (Mathf.Round(Intensity*100F)/100F).ToString(),"LabelText");
			GUILayout.EndHorizontal();

			GUILayout.BeginHorizontal();
			Intensity = GUILayout.HorizontalSlider(Intensity,0F,100F);
			if (oldIntensity != Intensity) {
				oldIntensity = Intensity;
				changed = true;
			}
			GUILayout.EndHorizontal();

			GUILayout.BeginHorizontal();
			GUILayout.Label("Shadows On ","LabelText");
			GUILayout.FlexibleSpace();
			bool newshad = GUILayout.Toggle(shadowson,string.Empty);
			if (newshad != shadowson) {
				shadowson = newshad;
				changed = true;
			}
			GUILayout.EndHorizontal();

			GUILayout.FlexibleSpace();
			GUILayout.EndVertical();

			//Lists
			int lastbeam = beamtype;
			beamcombo.List(beamrect,ref showingBeams,ref beamtype,Toolset.fresnellightspec[0].BeamTypes[beamtype],Toolset.fresnellightspec[0].BeamTypes.ToArray(),"ListDropButton","ListDropBack","ListDrop");
			// On a new beam type the angle is clamped into the new range, for example 30 with a
			// range of 10 to 25 becomes 25, and the type is remembered for new lamps.
			if (lastbeam != beamtype) {
				Toolset.LastFresnelBeamType = beamtype;
				beamangle = Mathf.Clamp(beamangle,Toolset.fresnellightspec[0].MinAngle[beamtype],Toolset.fresnellightspec[0].MaxAngle[beamtype]);
				currentminang = Toolset.fresnellightspec[0].MinAngle[beamtype];
				currentmaxang = Toolset.fresnellightspec[0].MaxAngle[beamtype];
				changed = true;
			}
		}

		if (changed) {
			SetLightSettings();
			waitingrecord = true;
		} else {
			// The record waits for the mouse release so that intermediate drag values are not
			// stored.
			if (!GUI.changed && waitingrecord && Event.current.type != EventType.Repaint) {
				if (Input.GetMouseButtonUp(0)) {
					waitingrecord = false;
					RecordUndo();
				}
			}
		}
	}

	//Color picker callback
	public void SetGelColor() {
		lightcolor = this.ColorPick.MainColor;
		laborig = this.ColorPick.LabColor;
		FilterRef = this.ColorPick.filterrefno;
		FilterName = this.ColorPick.filtername;
		// Clearing colorpicking stops Update from mirroring the picker.
		colorpicking = false;
		SetLightSettings();
		RecordUndo();
	}
}
