/*
 * Draws a skin-styled cursor image centred on the mouse for cursor types 1 to 3, and shows the
 * system cursor for type 0 or over a panel. The image and size come from the GUISkin style for the
 * type and are read only when the type changes.
 */
using UnityEngine;

public class MouseCursor : MonoBehaviour {
	
	/// Public
	public GUISkin Skin;
	public Material CursorMat;
	
	/// Private
	private	Texture2D	CursorIMG;
	
	private int oldType;
	private float cw;
	private float ch;
	
	private Vector2 mp;
	private Vector2 mpos;
	
	private void Start () {
		oldType = Toolset.CursorType;
	}
	
	private void OnGUI () {
		
		int myType;
		if(Toolset.OverPanel){
			myType = 0;
		}else{
			myType = Toolset.CursorType;
		}
		GUI.skin = Skin;
		GUI.depth = -10;
		if(oldType != myType){
			
			if(myType == 0){
				Screen.showCursor = true;
			}else{
				Screen.showCursor = false;
			}
			
			string style = string.Empty;
			switch(myType){
				case 0:
					break;
				case 1:
					style = "crosshair";
					break;
				case 2:
					style = "fill";
					break;
				case 3:
					style = "pick";
					break;
			}
			
			if(style != string.Empty){
				CursorIMG = Skin.GetStyle (style).normal.background;
				cw = Skin.GetStyle (style).fixedWidth;
				ch = Skin.GetStyle (style).fixedHeight;
				CursorMat.SetTexture("_MainTex", CursorIMG);
			}
		}
		
		if(myType != 0){
			
			// GUI y runs down while mouse y runs up, so y is flipped and the box centred; e.g.
			// height 600, mouse y 100 and ch 32 give a top edge of 484.
			GUI.Box(new Rect(Input.mousePosition.x - (cw/2), Screen.height - (Input.mousePosition.y + (ch/2)),cw, ch), CursorIMG);
			
		}
		
		oldType = myType;
	}
}
