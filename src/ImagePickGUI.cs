/*
 * Draws a draggable window that lets the user pick one texture from an ImageSelect's list and, for
 * bump-map pickers, turns the pick into a generated normal map before storing it. Start sizes and
 * centres the dialog from the icon size and builds the tile styles. OnGUI then draws either the
 * picker grid (Display) or the bump-strength editor (BumpDisplay) under the picker's one window
 * ID, switched by SolveBump. The OK button moves from the grid to the bump editor, which previews
 * with NormalMap and on Apply saves the texture into AssetManager and the selected material. Every
 * exit path ends in IS.CloseGui.
 */
using UnityEngine;

public class ImagePickGUI : MonoBehaviour {
	
	/// <summary>
	/// Picker state shared with the caller; it must be assigned before Start runs, because Start
	/// reads IcnSize and imageType from it.
	/// </summary>
	public ImagePicker.ImageSelect IS;
	
	/// <summary>
	/// True switches OnGUI from the grid window to the bump editor window.
	/// </summary>
	private bool SolveBump = false;
	/// <summary>
	/// True shows the Change/Keep prompt, used when the picked image is already a bump map with a
	/// source image found for it.
	/// </summary>
	private bool Question = false;
	private float BumpStrength;
	/// <summary>
	/// Strength the current preview was built with; BumpDisplay rebuilds TempBump only when the
	/// slider value differs from it.
	/// </summary>
	private float oldBumpStrength;
	/// <summary>
	/// Lets OnGUI bring the window to the front once, on its first pass.
	/// </summary>
	private bool firstup = true;
	private bool bumpinvert;
	private bool oldbumpinvert;


	private int iSize;
	private float DialogueWidth;
	private float DialogueHeight;
	private Rect DialogueBox;
	
	//Bump Window
	private Rect BumpBox;
	private float BumpHeight = 200;
	private Texture2D TempBump;
	/// <summary>
	/// Index in IS.Images of the image the normal map is generated from; -1 until the OK button
	/// finds one.
	/// </summary>
	private int originalimage = -1;
	
	//GUI Vars
	private GUISkin Skin;
	private Vector2 thumbscrollPosition;
	private GUIStyle SelectedBox;
	private Texture2D NormalBG;
	private Texture2D HoverSelection;
	private Texture2D SelectedOverlay;
	private Texture2D SelectNone;
	
	//Filter
	private int filter = 0;
	
	void Start() {
		Skin = (GUISkin)Resources.Load("ImagePick_Skin");
		SelectedOverlay = Skin.GetStyle("SelectedOverlay").normal.background;
		SelectNone = Skin.GetStyle("SelectNone").normal.background;
		BumpStrength = Toolset.LastBumpStrength;
		bumpinvert = Toolset.LastBumpInvert;
		oldbumpinvert = bumpinvert;
		
		iSize = IS.IcnSize;
		// With IcnSize 64 the dialog is 256+63 = 319 wide and 374 high, or 344 for Gobo pickers,
		// which draw no filter button.
		DialogueWidth = (iSize*4) + 40  +8 +15;
		if (IS.imageType != "Gobo") {
			DialogueHeight = (iSize*4) + 110 +8;
		}
		else {
			DialogueHeight = (iSize*4) + 80 +8;
		}
		// One-pixel tile backgrounds: half-transparent white normally, opaque white under the
		// cursor.
		NormalBG = new Texture2D(1,1,TextureFormat.ARGB32,false);
		NormalBG.SetPixel(1,1, new Color(1,1,1,0.5f)); NormalBG.Apply();	
		HoverSelection = new Texture2D(1,1,TextureFormat.ARGB32,false);
		HoverSelection.SetPixel(1,1, new Color(1,1,1,1)); HoverSelection.Apply();
		SelectedBox = new GUIStyle();
		SelectedBox.normal.background = NormalBG;
		SelectedBox.hover.background = HoverSelection;
		SelectedBox.fixedWidth = iSize;
		SelectedBox.fixedHeight = iSize;
		SelectedBox.stretchWidth = true;
		SelectedBox.stretchHeight = true;
		SelectedBox.margin.left = 1;
		SelectedBox.margin.right = 1;
		SelectedBox.margin.top = 1;
		SelectedBox.margin.bottom = 1;
		// Centres the dialog on the FGUI screen size.
		DialogueBox = new Rect((FGUI.ScreenWidth/2) - (DialogueWidth/2), (FGUI.ScreenHeight/2) - (DialogueHeight/2), DialogueWidth, DialogueHeight);	
		// The bump window reuses the dialog's position and width but takes its height from
		// BumpHeight.
		BumpBox = new Rect(DialogueBox.x,DialogueBox.y, DialogueBox.width, BumpHeight);
		
		
	}
	
	
	void OnGUI() {
		GUI.skin = Skin;
		FGUI.SetUp();
		if (SolveBump) {
			BumpBox = FGUI.Window(IS.windowID, BumpBox, BumpDisplay, string.Empty);
		}
		else {
			DialogueBox = FGUI.Window(IS.windowID, DialogueBox, Display, string.Empty);
		}
		
		// Runs after the window call so the window with this ID exists when it is brought forward.
		if (firstup) {
			GUI.BringWindowToFront(IS.windowID);
			firstup = false;
		}
	}
	
	void BumpDisplay(int windowID) {
		GUI.skin.box.fixedWidth = DialogueWidth;
		GUI.skin.box.fixedHeight = BumpHeight;
		
		
		// The box style's fixed size was just set to the window size, so CalcSize returns it, and
		// OverPanel is true only while the cursor is inside the window.
		Vector2 backgroundSize = GUI.skin.GetStyle("Box").CalcSize(new GUIContent(""));
		Rect BGRect = new Rect(0,0,backgroundSize.x,backgroundSize.y);
		if (BGRect.Contains(Event.current.mousePosition)) {
			Toolset.OverPanel = true;
		} else { Toolset.OverPanel = false; }		
		
		
		GUILayout.BeginVertical();
		
		if (Question) {
			GUILayout.FlexibleSpace();
			GUILayout.BeginHorizontal();
			GUILayout.FlexibleSpace();
			GUILayout.Label("Do you wish to change or keep the strength of the current bump/normal map?");
			GUILayout.FlexibleSpace();
			GUILayout.EndHorizontal();
			GUILayout.FlexibleSpace();
			GUILayout.BeginHorizontal();
			GUILayout.FlexibleSpace();
			if (GUILayout.Button("Change")) {
				// Regenerates from the source image with the current strength and drops to the
				// slider screen; oldBumpStrength already equals BumpStrength, so the slider does
				// not rebuild it again.
				TempBump = NormalMap(IS.Images[originalimage],BumpStrength,bumpinvert);
				TempBump.name = IS.Images[originalimage].name.Replace("_MainTex","").Replace("_BumpMap","").Replace("_Illum","").Replace("_Cube","") + "_BumpMap";
				Question = false;
			}
			GUILayout.Space(10f);
			// Keeps the already selected bump map unchanged and closes as confirmed.
			if (GUILayout.Button("Keep")) {
				IS.CloseGui(true);
			}
			GUILayout.FlexibleSpace();
			GUILayout.EndHorizontal();
			
		}
		else {
			
		
			GUILayout.FlexibleSpace();
			GUILayout.BeginHorizontal();
			GUILayout.FlexibleSpace();
			GUILayout.Label("Set Bump/Normal Strength : ");
			GUILayout.FlexibleSpace();
			GUILayout.EndHorizontal();
			
			GUILayout.BeginHorizontal();
			GUILayout.FlexibleSpace();
			// The shared tile style is borrowed to show the preview at icon size, with no hover
			// highlight.
			SelectedBox.normal.background = TempBump;
			SelectedBox.hover.background = null;
			GUILayout.Label("",SelectedBox);
			GUILayout.FlexibleSpace();
			GUILayout.EndHorizontal();
			
			GUILayout.BeginHorizontal();
			GUILayout.FlexibleSpace();
			// Shows three decimals, e.g. 2.34567 becomes Round(2345.67)/1000 = 2.346.
			GUILayout.Label("Amount : " + ((Mathf.Round(BumpStrength*1000)/1000)).ToString(),"SmallLabel");
			GUILayout.FlexibleSpace();
			GUILayout.EndHorizontal();
			
			GUILayout.BeginHorizontal();
			GUILayout.FlexibleSpace();
			BumpStrength = GUILayout.HorizontalSlider(BumpStrength,0,10);
			// Each slider change destroys the previous preview and regenerates the whole image, so
			// the old texture does not linger in memory.
			if (BumpStrength != oldBumpStrength) {
				Destroy(TempBump);
				TempBump = NormalMap(IS.Images[originalimage],BumpStrength,bumpinvert);
				oldBumpStrength = BumpStrength;
			}
			GUILayout.FlexibleSpace();
			GUILayout.EndHorizontal();
			
			GUILayout.BeginHorizontal();
			GUILayout.FlexibleSpace();
			GUILayout.Label("Invert","SmallLabel");
			bumpinvert = GUILayout.Toggle(bumpinvert,"");
			if (bumpinvert != oldbumpinvert) {
				oldbumpinvert = bumpinvert;
				Destroy(TempBump);
				TempBump = NormalMap(IS.Images[originalimage],BumpStrength,bumpinvert);
			}
			GUILayout.FlexibleSpace();
			GUILayout.EndHorizontal();
			
			
			GUILayout.FlexibleSpace();
			GUILayout.BeginHorizontal();
			GUILayout.FlexibleSpace();
			if (GUILayout.Button("Apply Bump/Normal Image")) {
				// Stored so the next picker's Start begins with these values.
				Toolset.LastBumpStrength = BumpStrength;
				Toolset.LastBumpInvert = bumpinvert;
				// Unequal means the user picked an existing bump map, so that slot is overwritten;
				// equal means a plain image was picked and a new texture is added.
				if (originalimage != IS.Selected) {
					IS.Images[IS.Selected] = TempBump;
					TempBump.name = IS.Images[originalimage].name.Replace("_MainTex","").Replace("_BumpMap","").Replace("_Illum","").Replace("_Cube","") + "_BumpMap";
					FileIO.SaveTextureToProject(IS.Images[IS.Selected],true,false);
					IS.Images[IS.Selected].Compress(true);
					IS.Images[IS.Selected].filterMode = FilterMode.Trilinear;
					// The overwritten texture replaces the same index in AssetManager and is bound
					// as _BumpMap on the material being edited.
					AssetManager.UserTexture[IS.Selected] = IS.Images[IS.Selected];
					AssetManager.UserMaterial[MaterialEditor.SelectedMaterial].
						SetTexture("_BumpMap", AssetManager.UserTexture[IS.Selected]);
					MaterialEditor.EditorScript.RefreshMat();
					IS.CloseGui(true);
				}
				else {
					TempBump.name = IS.Images[originalimage].name.Replace("_MainTex","").Replace("_BumpMap","").Replace("_Illum","").Replace("_Cube","").Replace("_Cube","") + "_BumpMap";
					FileIO.SaveTextureToProject(TempBump,false,false);
					TempBump.Compress(true);
					TempBump.filterMode = FilterMode.Trilinear;
					AssetManager.UserTexture.Add(TempBump);
					IS.CurrentImages = AssetManager.UserTexture.ToArray();
					IS.Images = IS.CurrentImages;
					// The new texture was appended, so its index is the last one of the rebuilt
					// list.
					IS.Selected = AssetManager.UserTexture.Count-1;
					IS.CloseGui(true);
				}
			}
			GUILayout.FlexibleSpace();
			GUILayout.EndHorizontal();
		}
		GUILayout.EndVertical();
		GUI.DragWindow ();
	}
	
	/// <summary>
	/// Builds a tangent-space style normal map from the source's grayscale slope: each pixel
	/// compares its left/right and up/down neighbours, scaled by strength, and maps the difference
	/// from -1..1 to 0..1 with 0.5 meaning flat. The source must be CPU-readable for GetPixel.
	/// </summary>
	Texture2D NormalMap(Texture2D source, float strength, bool invert) {
		
		strength = Mathf.Clamp(strength, 0.0f ,10.0f);
		Texture2D result = new Texture2D(source.width, source.height,TextureFormat.ARGB32,FileIO.MipmapBump);
		for (int y = 0; y < result.height; y++) {
			for (int x = 0; x < result.width; x++) {
				float xLeft = source.GetPixel(x-1,y).grayscale * strength;
				float xRight = source.GetPixel(x+1,y).grayscale * strength;
				float yUp = source.GetPixel(x,y-1).grayscale * strength;
				float yDown = source.GetPixel(x, y+1).grayscale * strength;
				// Example: strength 2, left gray 0.6, right 0.4 gives (1.2-0.8+1)*0.5 = 0.7; equal
				// neighbours give 0.5.
				float xDelta = ((xLeft - xRight) + 1)*0.5f;
				float yDelta = ((yUp - yDown) + 1)*0.5f;
				// Invert flips red, green and alpha around 1; alpha carries the same value as
				// green in both branches.
				if (invert) {
					result.SetPixel(x,y, new Color((1.0f - xDelta), 1.0f - yDelta,1.0f,(1.0f-yDelta)));
				}
				else {
					result.SetPixel(x,y, new Color(xDelta,yDelta,1.0f,yDelta));
				}
			}
		}
		result.Apply();
		return result;
	}
	
	void Display(int windowID) {
		GUI.skin.box.fixedWidth = DialogueWidth;
		GUI.skin.box.fixedHeight = DialogueHeight;
		
		
		Vector2 backgroundSize = GUI.skin.GetStyle("Box").CalcSize(new GUIContent(""));
		Rect BGRect = new Rect(0,0,backgroundSize.x,backgroundSize.y);
		if (BGRect.Contains(Event.current.mousePosition)) {
			Toolset.OverPanel = true;
		} else { Toolset.OverPanel = false; }
		
		
		// The image list is only swapped outside Repaint, so it cannot change between a Layout
		// pass and the Repaint that must draw the same controls.
		if (Event.current.type != EventType.Repaint) {
			if (IS.imageType != "Gobo") {
				if (IS.CurrentImages.Length != IS.Images.Length) {
					IS.Images = IS.CurrentImages;
				}
			}
			else {
				// Gobo pickers rebuild their list from AssetManager.Gobos on every non-repaint
				// event.
				IS.Images = AssetManager.Gobos.ToArray();
			}
		}
		
		
		
		
		GUILayout.BeginArea(new Rect(20,20, DialogueWidth-40,DialogueHeight-40));
		GUILayout.BeginVertical();
		
		GUILayout.BeginHorizontal();
		GUILayout.Label("Select Image : ");
		string texname;
		// Selected is -1 for "none"; otherwise the shown name has the user prefix and type
		// suffixes removed.
		if (IS.Selected == -1) {
			texname = "none";
		}
		else {
			texname = IS.Images[IS.Selected].name; 
			texname = texname.Replace(FileIO.userMTprefix,"");
			texname = texname.Replace("_MainTex","").Replace("_BumpMap","").Replace("_Illum","").Replace("_Cube","").Replace("_Cube","");
		}
		GUILayout.Label(" " + texname,"ImageName");
		GUILayout.FlexibleSpace();
		GUILayout.EndHorizontal();
		
		
		
		// The button label names the current filter, and each click moves to the next one in the
		// cycle 0, 1, 2, 0.
		if (IS.imageType != null && IS.imageType != "Gobo") {
			if (filter == 0) {
				GUILayout.BeginHorizontal();
				if (GUILayout.Button("Showing All")) { filter = 1; }
				GUILayout.EndHorizontal();
			}
			else if (filter == 1) {
				GUILayout.BeginHorizontal();
				if (GUILayout.Button("Non-Bumpmap")) { filter = 2; }
				GUILayout.EndHorizontal();
			}
			else {
				GUILayout.BeginHorizontal();
				if (GUILayout.Button("Bumpmap")) { filter = 0; }
				GUILayout.EndHorizontal();
			}
		}
		
		
		
		
		
		GUILayout.FlexibleSpace();
		
		
		
		thumbscrollPosition = GUILayout.BeginScrollView(thumbscrollPosition);
		
		GUILayout.BeginVertical();
		GUILayout.BeginHorizontal();
	
		
		// The first tile stands for "no image"; when it is the selection it shows SelectNone under
		// the selected overlay.
		if (IS.Selected == -1) { 
			SelectedBox.normal.background = SelectNone;		
			SelectedBox.hover.background = null;	
			if (GUILayout.Button(SelectedOverlay,SelectedBox)) { IS.Selected = -1; }
		}
		else {
			SelectedBox.normal.background = NormalBG;
			SelectedBox.hover.background = HoverSelection;	
			if (GUILayout.Button(SelectNone,SelectedBox)) { IS.Selected = -1; }
		}
		// Starts at 1 because the "none" tile fills the first slot, so the first row holds it plus
		// three images and later rows four images each.
		int ObjCount = 1;
		for (int i = 0; i < IS.Images.Length; i++) {
			// && binds tighter than ||, so this reads as all, or filter 1 with a non-bump name, or
			// filter 2 with a bump name.
			if (filter == 0 || (filter == 1 && !IS.Images[i].name.Contains("_BumpMap") || filter == 2 && IS.Images[i].name.Contains("_BumpMap"))) {
				if (IS.Selected == i) {
					SelectedBox.normal.background = IS.Images[i];	
					SelectedBox.hover.background = null;	
					if (GUILayout.Button(SelectedOverlay,SelectedBox)) { IS.Selected = i; }
				}
				else {				
					SelectedBox.normal.background = NormalBG;
					SelectedBox.hover.background = HoverSelection;			
					if (GUILayout.Button(IS.Images[i],SelectedBox)) { IS.Selected = i; }
				}
				ObjCount++;
				if (ObjCount == 4) {
					GUILayout.EndHorizontal();
					GUILayout.BeginHorizontal();
					ObjCount = 0;
				}
			}
		}
		GUILayout.EndHorizontal();
		GUILayout.EndVertical();
		GUILayout.EndScrollView();
		
		
		GUILayout.FlexibleSpace();
		GUILayout.BeginHorizontal();
		// The static Gobo flag is set before LoadTexture runs, so it is in place during the load.
		if (GUILayout.Button("Load Image")) {
			if (IS.imageType != "Gobo") {
				ImagePicker.Gobo = false;
				FileIO.LoadTexture();
				
			}
			else {
				ImagePicker.Gobo = true;
				FileIO.LoadTexture();
			}
		}
		if (GUILayout.Button("OK")) {
			Toolset.OverPanel = false;
			// Only "_BumpMap" pickers with a real selection go on to the bump editor; every other
			// OK closes as confirmed.
			if (IS.imageType == "_BumpMap") {
				if (IS.Selected != -1) {
					BumpBox = new Rect(DialogueBox.x,DialogueBox.y, DialogueBox.width, BumpHeight);
					// For a picked bump map, finds a non-bump image whose name contains the bump
					// name minus its suffix; with several matches the last one wins, and with none
					// the dialog simply closes.
					if (IS.Images[IS.Selected].name.Contains("_BumpMap")) {
						string searchname = IS.Images[IS.Selected].name.Replace("_BumpMap","");
						originalimage = -1;
						for (int i = 0; i < IS.Images.Length; i++) {
							if (IS.Images[i].name.Contains(searchname) && !IS.Images[i].name.Contains("_BumpMap")) {
								originalimage = i;
							}
						}
						if (originalimage != -1) {
							firstup = false;
							SolveBump = true;
							Question = true;
							oldBumpStrength = BumpStrength;
						}
						else { IS.CloseGui(true); }
					}
					else {
						// A plain image picked for a bump slot becomes the source, and its first
						// preview is built at the remembered strength.
						firstup = false;
						SolveBump = true;
						Question = false;
						originalimage = IS.Selected;
						TempBump = NormalMap(IS.Images[IS.Selected],BumpStrength,bumpinvert);
						oldBumpStrength = BumpStrength;
					}
				}
				else { IS.CloseGui(true); }
			}
			else {
				IS.CloseGui(true);
			}
		}
		// Closing unconfirmed makes CloseGui restore the selection held when the dialog opened.
		if (GUILayout.Button("Cancel")) {
			Toolset.OverPanel = false;
			IS.CloseGui(false); 
		}
		GUILayout.EndHorizontal();
		GUILayout.EndVertical();
		GUILayout.EndArea();
		GUI.DragWindow ();
	}
}
