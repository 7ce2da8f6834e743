/*
 * Hands out window IDs to image-picker dialogs and keeps each picker's selection state in
 * ImageSelect. A picker runs in one of two modes: inline (method 0), where SelectorDisplay is
 * called every GUI pass to get a style showing the current pick and ShowSelector opens the dialog,
 * or callback (method 1), where NewImagePicker opens it at once and CloseGui invokes a named
 * method on the caller. Opening creates a GameObject carrying ImagePickGUI linked back to the
 * ImageSelect; CloseGui destroys it and frees the ID.
 */
using UnityEngine;
using System.Collections.Generic;

public class ImagePicker : MonoBehaviour {

	public static GUISkin Skin;
	
	//Window ID Stuff
	public static int windowIDStart = 122;
	public static int maxwindows = 20;
	public static List<int> WindowIDS = new List<int>();
	public static bool Gobo = false;
	/// <summary>
	/// Returns the first free ID in 122..141 and marks it used; when all 20 are taken it logs and
	/// returns -1.
	/// </summary>
	private static int AssignWindow() {
		int ret = -1;
    	for (int i = windowIDStart; i < windowIDStart + maxwindows; i++) {
    		if (!WindowIDS.Contains(i)) { 
				ret = i;
				break;
			}
    	}
		if (ret != -1) { WindowIDS.Add(ret); }
		else { Debug.Log("You are calling to many ColorPick windows, increase maxwindows variable"); }
		return ret;
    }
	
	private static void RemoveWindow(int id) {
		WindowIDS.Remove(id);
	}
	
	public class ImageSelect {
		
		public int windowID;
		public int method; //0 standard, 1 callback
		public Texture2D[] Images;
		public Texture2D[] CurrentImages;
		public int Selected;
		public int OrigSelected;
		public int IcnSize;
		public GameObject ImagePickGUI;
		public ImagePickGUI guiscript;
		public bool isActive;
		public MonoBehaviour script;
		public string functionref;
		public bool GUIInit;
		public Texture2D SelectNone;
		
		//Gui
		public Texture2D imageBG;
		public GUIStyle imagebox;
		public float width;
		public float height;
		public Vector4 padding;
		public string imageType;
		
		
		/// <summary>
		/// Loads the shared static skin, which SelectorDisplay needs on its first call.
		/// </summary>
		public ImageSelect() {
			Skin = (GUISkin)Resources.Load("ImagePick_Skin");
		}
		
		/// <summary>
		/// Padding maps x to left, y to right, z to top and w to bottom margins, rounded down.
		/// </summary>
		public void ImageGUI() {
			imagebox = new GUIStyle();
			imagebox.normal.background = imageBG;
			imagebox.fixedWidth = width;
			imagebox.fixedHeight = height;
			imagebox.margin.left = Mathf.FloorToInt(padding.x);
			imagebox.margin.right = Mathf.FloorToInt(padding.y);
			imagebox.margin.top = Mathf.FloorToInt(padding.z);
			imagebox.margin.bottom = Mathf.FloorToInt(padding.w);
		}
		
		/// <summary>
		/// The first call copies the arguments and builds the style; every call then writes
		/// Selected back through currentsel so the caller sees picks made in the dialog.
		/// </summary>
		public GUIStyle SelectorDisplay(ref int currentsel, Texture2D[] _images, int _IcnSize, float _width, float _height, Vector4 _padding,string _imageType) {
		    if (!GUIInit) {
				method = 0;
				SelectNone = Skin.GetStyle("SelectNone").normal.background;
		    	Selected = currentsel;
				OrigSelected = currentsel;
				Images = _images;
				CurrentImages = _images;
				IcnSize = _IcnSize;
		    	width = _width;
		    	height = _height;
		    	padding = _padding;
				if (currentsel != -1) { imageBG = Images[Selected]; }
				else { imageBG = SelectNone; }
				ImageGUI();
		    	GUIInit = true;
				if (_imageType != null) { imageType = _imageType; }
		    }
			CurrentImages = _images;
			currentsel = Selected;
		    if (Selected != -1) { imageBG = Images[Selected]; }
			else { imageBG = SelectNone; }
			imagebox.normal.background = imageBG;
		    return imagebox;
		}
		
		/// <summary>
		/// Does nothing until SelectorDisplay has initialised this picker, or while a dialog is
		/// already open.
		/// </summary>
		public void ShowSelector() {
			if (GUIInit && !isActive) {
				windowID = AssignWindow();
				ImagePickGUI = new GameObject("ImagePickerGUI");
				OrigSelected = Selected;
				// IS is assigned in the same call as AddComponent, before the component's Start
				// can read it.
				guiscript = ImagePickGUI.AddComponent("ImagePickGUI") as ImagePickGUI;
				guiscript.IS = this;
				isActive = true;
			}
		}
		
		public void NewImagePicker(Texture2D[] _images, int currentsel, int _IcnSize, MonoBehaviour _refscript, string returnfunction, string _imageType) {
		    if (!isActive) {
				windowID = AssignWindow();
				method = 1;
		    	Selected = currentsel;
				OrigSelected = currentsel;
				Images = _images;
				CurrentImages = _images;
				IcnSize = _IcnSize;
				script = _refscript;
				functionref = returnfunction;
				ImagePickGUI = new GameObject("ImagePickerGUI");
				guiscript = ImagePickGUI.AddComponent("ImagePickGUI") as ImagePickGUI;
				guiscript.IS = this;
				isActive = true;
				if (_imageType != null) { imageType = _imageType; }
			}
		}
		
		/// <summary>
		/// An unconfirmed close restores OrigSelected; in inline mode the preview style is reset to
		/// match.
		/// </summary>
		public void CloseGui (bool confirmed) {
			if (isActive) {
				RemoveWindow(windowID);
				if (method == 0) {
					if (!confirmed) {
						Selected = OrigSelected;
						if (Selected != -1) { imageBG = Images[Selected]; }
						else { imageBG = SelectNone; }
						imagebox.normal.background = imageBG;
					}
					Object.Destroy(ImagePickGUI);
					isActive = false;
				}
			
				else {
					if (!confirmed) {
						Selected = OrigSelected;
					}
					Object.Destroy(ImagePickGUI);
					isActive = false;
					// The callback runs whether or not the pick was confirmed, so the caller tells
					// the cases apart by reading Selected.
					script.Invoke(functionref,0);
				}
			}
			// Runs on every call, even when no dialog was open.
			Resources.UnloadUnusedAssets();
		}
		
	}
}
