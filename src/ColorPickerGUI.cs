/*
 * Runs a draggable color-picker window: Start builds the hue ramp, the saturation/brightness grid,
 * the slider backgrounds and the preview swatches from CP.MainColor, and OnGUI then draws the
 * window through Display on each GUI pass. The chosen color is held twice, as CurrentColor (RGB)
 * and CurrentHSB, and GetHSB, FillGrid and SetColorBox bring the other form, the grid and the text
 * fields back in step whenever either one is edited. When CP.matchtofilter is set, the alpha
 * controls are hidden and each color change starts FindNearestFilter, which writes the closest
 * entry of CP.LeeFilters back into CP. Otherwise edits go straight to CP.MainColor. The Apply,
 * override and Cancel buttons each end in CP.CloseGui.
 */
using UnityEngine;
using System.Collections;
using System.Text.RegularExpressions;
public class ColorPickerGUI : MonoBehaviour {
	public ColorPick.Colorpicker CP;
	public int ColorPickNo;
	/// <summary>
	/// Turns a 0–255 channel value into Unity's 0–1 range, so 128 maps to about 0.502.
	/// </summary>
	float colscalar = 1/255.0f;
	Texture2D colorRamp,colorGrid,colorCurrent,colorOriginal,colorFilter,colorCurrentA,colorOriginalA,RedSlide,GreenSlide,BlueSlide,AlphaSlide;
	/// <summary>
	/// Text-field contents for R, G, B and A. The o-prefixed copies hold the last text the code
	/// itself wrote, so Display can tell when the user has typed something.
	/// </summary>
	string er,eg,eb,ea,oer,oeg,oeb,oea;
	float hue;
	HSBColor CurrentHSB;
	/// <summary>
	/// Values from the previous GUI pass, compared against the sliders to detect a change.
	/// </summary>
	float oldhue,oldA;
	bool DraggingColor;
	Rect DialogueBox;
	GUISkin Skin;
	GUIStyle ColorBox,ColorBoxFilter,ColorBoxOrig,ColorBoxA,ColorBoxOrigA;
	float DialogueWidth = 200;
	float DialogueHeight = 340;
	bool firstup = true;
	bool filter = false;
	LABColor currentlab;
	/// <summary>
	/// Set only while Start runs. While it is set, GetHSB and SetColorBox keep currentlab as read
	/// from CP.LabColor instead of recomputing it from RGB, so the first filter search uses the
	/// stored lab value.
	/// </summary>
	bool init = false;
	Color CurrentColor;
	Color FilterColor;
	string FilterName,RefNo;
	void Start () {
		init=true;
		currentlab = CP.LabColor;
		Skin = Resources.Load("ColorPick_Skin") as GUISkin;
		float i;
		int index=0;
		CurrentColor = CP.MainColor;
		if (CP.matchtofilter)
		{
			filter = true;
			// Extra height for the two filter label rows.
			DialogueHeight = 380;
		}
		oldA = CurrentColor.a;
		ea = Mathf.RoundToInt(255*CurrentColor.a).ToString();
		oea = ea;
		colorRamp = new Texture2D(1,256,TextureFormat.RGB24,false);
		colorGrid = new Texture2D(128,128,TextureFormat.RGB24,false);
		colorCurrent = new Texture2D(1,1,TextureFormat.RGB24,false);
		colorOriginal = new Texture2D(1,1,TextureFormat.RGB24,false);
		colorOriginal.SetPixel(0,0,CurrentColor);
		colorOriginal.Apply();
		if (!filter)
		{
			colorCurrentA = new Texture2D(256,1,TextureFormat.RGB24,false);
			colorOriginalA = new Texture2D(256,1,TextureFormat.RGB24,false);
			for (int j=0;j<256;j++)
			{
				// The alpha bar is white for the first 255*a pixels and black after. For a = 0.5
				// the threshold is 127.5, so pixels 0–127 are white.
				if (j<255*CurrentColor.a)
				{
					colorCurrentA.SetPixel(j,0,Color.white);
					colorOriginalA.SetPixel(j,0,Color.white);
				}
				else
				{
					colorCurrentA.SetPixel(j,0,Color.black);
					colorOriginalA.SetPixel(j,0,Color.black);
				}
			}
			colorCurrentA.Apply();
			// The bar's pixels are also copied into CP.alpha. SetPixels needs that texture to hold
			// the same number of pixels at mip 0.
			if (CP.method==0)
			{
				CP.alpha.SetPixels(colorCurrentA.GetPixels(0),0);
				CP.alpha.Apply();
			}
			
			colorOriginalA.Apply();
		}
		if (filter)
			colorFilter = new Texture2D(1,1,TextureFormat.RGB24,false);
		ColorBox = new GUIStyle();
		ColorBoxOrig = new GUIStyle();
		ColorBox.normal.background = colorCurrent;
		ColorBox.fixedWidth = 32;
		ColorBox.fixedHeight = 16;
		ColorBox.margin.left = 0;
		ColorBox.margin.right = 15;
		ColorBox.margin.top = 5;
		ColorBox.margin.bottom = 5;
		ColorBoxOrig.normal.background = colorOriginal;
		ColorBoxOrig.fixedWidth = 32;
		ColorBoxOrig.fixedHeight = 16;
		ColorBoxOrig.margin.left = 0;
		ColorBoxOrig.margin.right = 15;
		ColorBoxOrig.margin.top = 5;
		ColorBoxOrig.margin.bottom = 5;
		if (!filter)
		{
			ColorBoxA = new GUIStyle();
			ColorBoxA.normal.background = colorCurrentA;
			ColorBoxA.fixedWidth = 32;
			ColorBoxA.fixedHeight = 2;
			ColorBoxOrigA = new GUIStyle();
			ColorBoxOrigA.normal.background = colorOriginalA;
			ColorBoxOrigA.fixedWidth = 32;
			ColorBoxOrigA.fixedHeight = 2;
		}
		else
		{
			ColorBoxFilter = new GUIStyle();
			ColorBoxFilter.normal.background = colorFilter;
			ColorBoxFilter.fixedWidth = 32;
			ColorBoxFilter.fixedHeight = 16;
			ColorBoxFilter.margin.left = 0;
			ColorBoxFilter.margin.right = 15;
			ColorBoxFilter.margin.top = 5;
			ColorBoxFilter.margin.bottom = 5;
		}
		// Six loops, each stepping i by 6 from 0 to 252. Starting at row 0 they run
		// red→magenta→blue→cyan→green→yellow→red, which gives the vertical hue slider its
		// background.
		for (i=0;i<255;i+=6)
		{
			colorRamp.SetPixel(0,index,new Color(1,0,colscalar*i));
			index++;
		}
		for (i=0;i<255;i+=6)
		{
			colorRamp.SetPixel(0,index,new Color(1-colscalar*i,0,1));
			index++;
		}
		for (i=0;i<255;i+=6)
		{
			colorRamp.SetPixel(0,index,new Color(0,colscalar*i,1));
			index++;
		}
		for (i=0;i<255;i+=6)
		{
			colorRamp.SetPixel(0,index,new Color(0,1,1-colscalar*i));
			index++;
		}
		for (i=0;i<255;i+=6)
		{
			colorRamp.SetPixel(0,index,new Color(colscalar*i,1,0));
			index++;
		}
		for (i=0;i<255;i+=6)
		{
			colorRamp.SetPixel(0,index,new Color(1,1-colscalar*i,0));
			index++;
		}
		colorRamp.Apply();
		RedSlide = new Texture2D(256,1,TextureFormat.RGB24,false);
		GreenSlide = new Texture2D(256,1,TextureFormat.RGB24,false);
		BlueSlide = new Texture2D(256,1,TextureFormat.RGB24,false);
		AlphaSlide = new Texture2D(256,1,TextureFormat.RGB24,false);
		// Each channel slider gets a 0–255 ramp of its own channel. Alpha is shown as a gray ramp.
		for (int k=0;k<256;k++)
		{
			RedSlide.SetPixel(k,0,new Color(colscalar*k,0,0));
			GreenSlide.SetPixel(k,0,new Color(0,colscalar*k,0));
			BlueSlide.SetPixel(k,0,new Color(0,0,colscalar*k));
			AlphaSlide.SetPixel(k,0,new Color(colscalar*k,colscalar*k,colscalar*k));
		}
		RedSlide.Apply();
		BlueSlide.Apply();
		GreenSlide.Apply();
		AlphaSlide.Apply();
		Skin.GetStyle("RSlider").normal.background = RedSlide;
		Skin.GetStyle("GSlider").normal.background = GreenSlide;
		Skin.GetStyle("BSlider").normal.background = BlueSlide;
		Skin.GetStyle("ASlider").normal.background = AlphaSlide;
		// GetHSB must run first because FillGrid paints with the hue it sets. init is cleared only
		// after SetColorBox, so these startup calls keep CP.LabColor.
		GetHSB();
		FillGrid();
		SetColorBox();
		init=false;
		DialogueBox = new Rect(FGUI.ScreenWidth/2 - DialogueWidth/2, FGUI.ScreenHeight/2 - DialogueHeight/2, DialogueWidth, DialogueHeight);
	}
	/// <summary>
	/// Converts CurrentColor into CurrentHSB. It also copies the hue into oldhue so Display sees no
	/// slider change, and it refreshes the RGB text fields together with their o-copies. Each call
	/// in filter mode starts a new FindNearestFilter coroutine.
	/// </summary>
	public void GetHSB()
	{
		CurrentHSB = new HSBColor(CurrentColor);
		hue = CurrentHSB.h;
		oldhue = hue;
		er = Mathf.RoundToInt(255*CurrentColor.r).ToString();
		eg = Mathf.RoundToInt(255*CurrentColor.g).ToString();
		eb = Mathf.RoundToInt(255*CurrentColor.b).ToString();
		oer = er;
		oeg = eg;
		oeb = eb;
		if (filter)
		{
			if (!init)
			{
				currentlab = LABColor.FromColor(CurrentColor);
			}
			StartCoroutine(FindNearestFilter(currentlab));
		}
		else
		{
			CP.MainColor = CurrentColor;
		}
	}
	/// <summary>
	/// Paints the grid at the current hue: the x position gives saturation and the y position gives
	/// brightness, each as index/128. Pixel (64,32) gets s = 0.5 and b = 0.25. Texture row 0 is at
	/// the bottom, which matches Display's 1 - y brightness mapping.
	/// </summary>
	public void FillGrid()
	{
		for (int i=0;i<colorGrid.height;i++)
		{
			for (int j=0;j<colorGrid.width;j++)
			{
				colorGrid.SetPixel(j,i,HSBColor.ToColor(new HSBColor(hue,(1.0f/colorGrid.width)*j,(1.0f/colorGrid.height)*i)));
			}
		}
		colorGrid.Apply();
		
	}
	/// <summary>
	/// Redraws the current alpha bar with the same 255*a threshold that Start uses, and rewrites
	/// the A text so it no longer counts as user input.
	/// </summary>
	public void AlphaChange()
	{
		for (int i=0;i<256;i++)
		{
			if (i<255*CurrentColor.a)
			{
				colorCurrentA.SetPixel(i,0,Color.white);
			}
			else
			{
				colorCurrentA.SetPixel(i,0,Color.black);
			}
		}
		colorCurrentA.Apply();
		ea = Mathf.RoundToInt(255*CurrentColor.a).ToString();
		oea = ea;
		if (CP.method==0)
		{
			CP.alpha.SetPixels(colorCurrentA.GetPixels(0),0);
			CP.alpha.Apply();
		}
	}
	/// <summary>
	/// Works in the opposite direction to GetHSB: it rebuilds CurrentColor from CurrentHSB, then
	/// updates the swatch, oldhue and the text fields, and pushes the result to CP or starts the
	/// filter search.
	/// </summary>
	public void SetColorBox()
	{
		CurrentColor = HSBColor.ToColor(CurrentHSB);
		colorCurrent.SetPixel(0,0,CurrentColor);
		colorCurrent.Apply();
		oldhue =CurrentHSB.h;
		er = Mathf.RoundToInt(255*CurrentColor.r).ToString();
		eg = Mathf.RoundToInt(255*CurrentColor.g).ToString();
		eb = Mathf.RoundToInt(255*CurrentColor.b).ToString();
		oer = er;
		oeg = eg;
		oeb = eb;
		if (filter)
		{
			if (!init)
			{
				currentlab = LABColor.FromColor(CurrentColor);
				
			}
			StartCoroutine(FindNearestFilter(currentlab));
		}
		else
		{
			CP.MainColor = CurrentColor;
		}
	}
	public void Finish()
	{
		// Removes only this component, not its GameObject.
		Destroy(this);
	}
	void OnGUI()
	{
		GUI.skin = Skin;
		// The shared skin's vertical slider takes the hue ramp as its background, so the hue
		// slider in Display shows the spectrum.
		GUI.skin.verticalSlider.normal.background = colorRamp;
		FGUI.SetUp();
		// FGUI.Window returns the rect after any move, so keeping it preserves the window's
		// position between passes.
		DialogueBox = FGUI.Window(CP.windowID, DialogueBox, Display, "");
		if (firstup)
		{
			GUI.BringWindowToFront(CP.windowID);
			firstup = false;
		}
	}
	void Display(int windowID)
	{
		GUI.skin.GetStyle("blankbox").fixedWidth = DialogueWidth;
		GUI.skin.GetStyle("blankbox").fixedHeight = DialogueHeight;
		int i;
		Vector2 panelsize = GUI.skin.GetStyle("blankbox").CalcSize(new GUIContent(""));
		
		// Mouse coordinates here are relative to the window, so this tests whether the pointer is
		// over the panel area.
		if (new Rect(0,0,panelsize.x,panelsize.y).Contains(Event.current.mousePosition))
		{
			Toolset.OverPanel = true;
			
		}
		else
		{
			Toolset.OverPanel= false;	
		}
		GUILayout.BeginArea(new Rect(10,10,DialogueWidth-20,DialogueHeight-20));
		GUILayout.BeginHorizontal();
		GUILayout.FlexibleSpace();
		GUILayout.BeginVertical();
		GUILayout.FlexibleSpace();
		if (filter)
		{
			GUILayout.BeginHorizontal();
			GUILayout.Label("Lee Filter/Gel:","FilterLabel");
			GUILayout.Box(new GUIContent(colorFilter,""),ColorBoxFilter);
			GUILayout.EndHorizontal();
			GUILayout.BeginHorizontal();
			GUILayout.Label(RefNo+" - "+FilterName,"FilterRef");
			GUILayout.EndHorizontal();
		}
		GUILayout.BeginHorizontal();
		GUILayout.Box(colorGrid);
		Rect GridRect = GUILayoutUtility.GetLastRect();
		// A drag starts only with a press inside the grid. While dragging, x sets saturation and y
		// sets brightness, inverted because GUI y grows downward. A point 32 px right and 96 px
		// down in the 128 px grid gives s = 0.25 and b = 0.25.
		if (GridRect.Contains(Event.current.mousePosition))
		{
			if (Input.GetMouseButtonDown(0))
			{
				DraggingColor=true;
			}
			if (DraggingColor)
			{
				GUI.Label(new Rect(Event.current.mousePosition.x-8,Event.current.mousePosition.y-8,16,16),"","PointPick");
				CurrentHSB.s = (Event.current.mousePosition.x-GridRect.x)/colorGrid.width;
				CurrentHSB.b = 1-(Event.current.mousePosition.y-GridRect.y)/colorGrid.height;
				SetColorBox();
			}
			else
			{
				GUI.Label(new Rect(GridRect.x+CurrentHSB.s*colorGrid.width-8,GridRect.y+(1-CurrentHSB.b)*colorGrid.height-8,16,16),"","PointPick");
			}
		}
		else
		{
			GUI.Label(new Rect(GridRect.x+CurrentHSB.s*colorGrid.width-8,GridRect.y+(1-CurrentHSB.b)*colorGrid.height-8,16,16),"","PointPick");
		}
		// Releasing the button ends the drag even when the pointer has left the grid.
		if (Input.GetMouseButtonUp(0)&&DraggingColor)
		{
			DraggingColor=false;
		}
		if (!DraggingColor)
		{
			GUI.Label(new Rect(GridRect.x+CurrentHSB.s*colorGrid.width-8,GridRect.y+(1-CurrentHSB.b)*colorGrid.height-8,16,16),"","PointPick");
		}
		hue = GUILayout.VerticalSlider(hue,0.0f,1.0f);
		// Moving the hue slider repaints the whole grid for the new hue before the swatch is
		// updated.
		if (oldhue!=hue)
		{
			CurrentHSB.h=hue;
			FillGrid();
			SetColorBox();
		}
		GUILayout.EndHorizontal();
		GUILayout.BeginHorizontal();
		GUILayout.Label("Current Selection");
		GUILayout.Box(new GUIContent(colorCurrent,""),ColorBox);
		if (!filter)
		{
			GUI.Box(new Rect(GUILayoutUtility.GetLastRect().x,GUILayoutUtility.GetLastRect().y+14,GUILayoutUtility.GetLastRect().width,2),new GUIContent(colorCurrentA,""),ColorBoxA);
		}
		GUILayout.EndHorizontal();
		GUILayout.BeginHorizontal();
		GUILayout.Label("Previous Selection");
		GUILayout.Box(new GUIContent(colorOriginal,""),ColorBoxOrig);
		if (!filter)
		{
			GUI.Box(new Rect(GUILayoutUtility.GetLastRect().x,GUILayoutUtility.GetLastRect().y+14,GUILayoutUtility.GetLastRect().width,2),new GUIContent(colorOriginalA,""),ColorBoxOrigA);
		}
		GUILayout.EndHorizontal();
		GUILayout.BeginHorizontal();
		GUILayout.Label("R","Label2");
		CurrentColor.r=GUILayout.HorizontalSlider(CurrentColor.r,0.0f,1.0f,"RSlider","horizontalsliderthumb");
		// The field is limited to three characters, so typed values can't exceed 999 before they
		// are clamped to 255.
		er = GUILayout.TextField(er,3);
		if (er!=oer)
		{
			// Non-digits are stripped, and an empty field leaves the channel unchanged. Values
			// scale by 1/255, so "255" gives 1.
			er = Regex.Replace(er, @"[^0-9]", "");
			if (er!="")
			{
				i = int.Parse(er);
				i = Mathf.Clamp(i,0,255);
				// This only changes the channel. The mismatch with CurrentHSB is picked up by the
				// resync after the sliders.
				if (CurrentColor.r!=colscalar*i)
				{
					CurrentColor.r=colscalar*i;
				}
			}
		}
		GUILayout.EndHorizontal();
		GUILayout.BeginHorizontal();
		GUILayout.Label("G","Label2");
		CurrentColor.g=GUILayout.HorizontalSlider(CurrentColor.g,0.0f,1.0f,"GSlider","horizontalsliderthumb");
		eg = GUILayout.TextField(eg,3);
		if (eg!=oeg)
		{
			eg = Regex.Replace(eg, @"[^0-9]", "");
			if (eg!="")
			{
				i = int.Parse(eg);
				i = Mathf.Clamp(i,0,255);
				if (CurrentColor.g!=colscalar*i)
				{
					CurrentColor.g=colscalar*i;
				}
			}
		}		
		GUILayout.EndHorizontal();
		GUILayout.BeginHorizontal();
		GUILayout.Label("B","Label2");
		CurrentColor.b=GUILayout.HorizontalSlider(CurrentColor.b,0.0f,1.0f,"BSlider","horizontalsliderthumb");
		eb = GUILayout.TextField(eb,3);
		if (eb!=oeb)
		{
			eb = Regex.Replace(eb, @"[^0-9]", "");
			if (eb!="")
			{
				i = int.Parse(eb);
				i = Mathf.Clamp(i,0,255);
				if (CurrentColor.b!=colscalar*i)
				{
					CurrentColor.b=colscalar*i;
				}
			}
		}
		GUILayout.EndHorizontal();
		if (!filter)
		{
			GUILayout.BeginHorizontal();
			GUILayout.Label("A","Label2");
			CurrentColor.a=GUILayout.HorizontalSlider(CurrentColor.a,0.0f,1.0f,"ASlider","horizontalsliderthumb");
			ea = GUILayout.TextField(ea,3);
			if (ea!=oea)
			{
				ea = Regex.Replace(ea, @"[^0-9]", "");
				if (ea!="")
				{
					i = int.Parse(ea);
					i = Mathf.Clamp(i,0,255);
					if (CurrentColor.a!=colscalar*i)
					{
						CurrentColor.a=colscalar*i;
					}
				}
			}		
			// A new alpha value, from either the slider or the text field, redraws the bar and
			// rewrites ea.
			if (CurrentColor.a!=oldA)
			{
				oldA = CurrentColor.a;
				AlphaChange();
			}
			GUILayout.EndHorizontal();
		}
		// Any slider or text edit leaves CurrentColor out of step with CurrentHSB. GetHSB then
		// rebuilds the HSB from RGB, FillGrid repaints for the new hue, and SetColorBox rebuilds
		// RGB from that HSB.
		if (CurrentColor!=HSBColor.ToColor(CurrentHSB))
		{
			GetHSB();
			FillGrid();
			SetColorBox();
		}
		GUILayout.BeginHorizontal();
		if (GUILayout.Button("Apply"))
		{
			// In filter mode FindNearestFilter has already written the matched filter color into
			// CP, so Apply leaves it unchanged.
			if (!filter)
			{
				CP.MainColor = CurrentColor;
			}
		
			Toolset.OverPanel = false;
			CP.CloseGui(true);
		}
		// Keeps the user's exact RGB instead of the matched filter and marks the name and
		// reference as custom.
		if (filter&&GUILayout.Button("Overide Filter"))
		{
			CP.MainColor = CurrentColor;
			CP.filtername = "Custom Filter";
			CP.filterrefno = "Overidden";
			Toolset.OverPanel = false;
			CP.CloseGui(true);
		}
		if (GUILayout.Button("Cancel"))
		{
			Toolset.OverPanel = false;
			CP.CloseGui(false);
		}
		GUILayout.EndHorizontal();
		GUILayout.FlexibleSpace();
		GUILayout.EndVertical();
		GUILayout.FlexibleSpace();
		GUILayout.EndHorizontal();
		GUILayout.EndArea();
		// The window drags only while no grid drag is in progress, so dragging in the grid doesn't
		// move the window.
		if (!DraggingColor)
		{
			GUI.DragWindow();
		}
	}
	/// <summary>
	/// After waiting one frame, it scans every entry for the smallest LABColor.Distance to the
	/// given color. Because the comparison is strict, a tie keeps the earlier entry, and an exactly
	/// equal lab value always wins. Entry 0 is read before the loop, so the list must not be empty.
	/// The winner's color, name and reference go into the filter swatch and into CP.
	/// </summary>
	IEnumerator FindNearestFilter(LABColor current)
	{
		yield return null;
		float smallest = LABColor.Distance(current,CP.LeeFilters[0].lab);
		int indx = 0;
		for (int i=1;i<CP.LeeFilters.Count;i++)
		{
			float currentdist = LABColor.Distance(current,CP.LeeFilters[i].lab);
			if (smallest>currentdist)
			{
				smallest = currentdist;
				indx=i;
			}
			if (current==CP.LeeFilters[i].lab)
			{
				smallest = 0;
				indx = i;
			}
		}
		FilterColor = LABColor.ToColor(CP.LeeFilters[indx].lab);
		FilterName = CP.LeeFilters[indx].name;
		RefNo = CP.LeeFilters[indx].index;
		colorFilter.SetPixel(0,0,FilterColor);
		colorFilter.Apply();
		CP.MainColor = FilterColor;
		CP.LabColor = CP.LeeFilters[indx].lab;
		CP.filtername = FilterName;
		CP.filterrefno = RefNo;
	}
}
