/*
 * Draws the application's whole immediate-mode interface and turns clicks and shortcuts into
 * static flags on Toolset, MaterialEditor, FileIO and UndoClass, which other code acts on. Start
 * fills the menu and tool content, measures the top menu and picks either the start guide or the
 * projects menu. Update slides the top bar, scrolls the credits and hands tooltips on, and
 * LateUpdate takes a requested snapshot. OnGUI shows the start guide by itself, or else the
 * drawing toolbox, the transform toolbox (or the walk toolbox while walking), the top menu, the
 * preferences and about windows and the help sidebar. Each window copies GUI.tooltip into
 * Toolset.CurrentToolTip, and ToolTipBox splits it into title, command help and key help.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic; //get access to the List class, needed for gridmenu




public class SPACE_GUI : MonoBehaviour {
	
	/*********	GUI	*********/
	
	private bool allinactive;
	/// <summary>
	/// True while the help sidebar shows its tall layout; ToolTipBox flips it together with
	/// sidebarheight.
	/// </summary>
	private bool expandsidebar;
	
	/// <summary>
	/// One drawing-tool section. Content and Style are parallel arrays indexed by sub-tool number,
	/// and DrawSectionTools adds "-Off", "-On" or "-D" to each Style name to get the style it draws
	/// with. buttonswide sets how many icons go in one row.
	/// </summary>
	private class ToolStyle
	{
		public GUIContent[] Content;
		public string[] Style;
		public int buttonswide;
	}
	
	/******* Project Menu  ********/
	
	private GUIContent[] PmContent;
	/// <summary>
	/// Titles of the top menus. They are indexed the same way as menulist, and Start's measuring
	/// loop reads one title per menulist entry.
	/// </summary>
	private GUIContent[] TopContent;
	
	/// <summary>
	/// Skin for the top bar, its dropdowns and the main menu button. Start also uses its Button
	/// style to measure the menu sizes.
	/// </summary>
	public GUISkin	ProjectSkin;
		
	/// <summary>
	/// True while the top bar should be on screen. Update moves TopBarY toward 0 while it is true
	/// and back above the screen while it is false.
	/// </summary>
	private bool	ProjectMenuUp;
	
	/// <summary>
	/// Vertical position of the top bar. It starts at -1-TopBarHeight, just above the screen, and
	/// is clamped at 0 when the bar slides in.
	/// </summary>
	private	float	TopBarY;
	
	/// <summary>
	/// Drawn width of each menu title. It grows from TopStartWidths toward TopBarWidths while that
	/// dropdown is open and shrinks back when it closes.
	/// </summary>
	private float[] TopCurrentWidths;
	/// <summary>
	/// Width of each title button as measured in Start; this is the smallest value TopCurrentWidths
	/// can shrink to.
	/// </summary>
	private float[] TopStartWidths;
	/// <summary>
	/// Width of the widest item in each dropdown, which is what an open title widens to.
	/// </summary>
	private float[] TopBarWidths;
	/// <summary>
	/// Sum of the item heights in each dropdown, used as the height of its item list.
	/// </summary>
	private float[] TopBarHeights;
	/// <summary>
	/// Height of the tallest title button.
	/// </summary>
	private float	TopBarHeight;
	/// <summary>
	/// Sum of the dropdown widths of all menus; TopBar is this plus Offleft wide.
	/// </summary>
	private float	TopBarWidth;
	/// <summary>
	/// Rect of the top bar, rebuilt in Update whenever TopBarY moves.
	/// </summary>
	private Rect	TopBar;
	/// <summary>
	/// Height of the bottom toolboxes; they sit this far plus FGUI.ScreenBorder above the bottom of
	/// the screen.
	/// </summary>
	private int		iconsize = 32;
	/// <summary>
	/// Set by the Save ScreenShot menu item or Ctrl/Apple+1. LateUpdate takes the picture and
	/// clears the flag.
	/// </summary>
	private bool	TakeSnapShot;
	
	/// <summary>
	/// Width of the help sidebar, which is anchored to the right edge of the screen.
	/// </summary>
	private float	sidebarwidth = 260;
	/// <summary>
	/// Current sidebar height: 50 when collapsed, expandedheight when expanded.
	/// </summary>
	private float	sidebarheight = 50;
	/// <summary>
	/// Sidebar height used while it is expanded.
	/// </summary>
	private float	expandedheight = 150;
	
	/// <summary>
	/// Holds the delegate that MenuAction hands to the FileIO loaders; it points at
	/// mycallbackfunction.
	/// </summary>
	private FileIO.LoadCallback mycallback;
	
	/// <summary>
	/// Speed in pixels per second of the top bar slide and the title widening. At 60 frames per
	/// second it moves about 1.67 px per frame.
	/// </summary>
	private float 	menuspeed = 100;
	/// <summary>
	/// One GUIContent array per top menu, in the order file, edit, help. The list index matches
	/// TopContent and the menu argument of MenuAction.
	/// </summary>
	private	List<GUIContent[]> menulist = new List<GUIContent[]>(); //used in drawing grid outputs
	/// <summary>
	/// Index of the open dropdown, or -1 when none is open.
	/// </summary>
	private int 	ShowingMenu = -1;
	
	/// <summary>
	/// Space at the left of the top bar for the 80x80 main menu button, so the titles start to the
	/// right of it.
	/// </summary>
	private float	Offleft = 80;
	
	/********* Walk Toolbox *********/
	private	bool	firstrun = true;
	/// <summary>
	/// Width of the walk toolbox, which holds a single button.
	/// </summary>
	private	float	WalkingToolBoxWidth = 32;	

	/// <summary>
	/// Rect of the walk toolbox, centred at the bottom of the screen and rebuilt every OnGUI pass
	/// while walking.
	/// </summary>
	private Rect	WalkingToolBox;
	
	/********* Transform Toolbox *********/
	private float	TransformToolBoxWidth = 520;
	/// <summary>
	/// Rect of the transform toolbox, centred at the bottom of the screen and rebuilt every pass.
	/// </summary>
	private Rect	TransformToolBox;
	/// <summary>
	/// Skin for both bottom toolboxes. The button sizes are read from the fixed sizes of its
	/// styles.
	/// </summary>
	public GUISkin	TransformToolBoxSkin;
	/// <summary>
	/// Texture shown on the material swatch. It is not refreshed while the material editor's
	/// SyncDisplay is set, so the swatch keeps the previous picture during that time.
	/// </summary>
	private Texture2D LastMaterial;
	
	/********* Drawing Toolbox *********/
	private float	DrawingToolWidth = 98;
	/// <summary>
	/// Height of the drawing toolbox; it is centred vertically on the left edge.
	/// </summary>
	private float	DrawingToolHeight = 300;
	/// <summary>
	/// Rect of the drawing toolbox, rebuilt every OnGUI pass.
	/// </summary>
	private	Rect	DrawingToolBox;
	/// <summary>
	/// Skin for the drawing toolbox and its section and sub-tool buttons.
	/// </summary>
	public GUISkin	DrawingToolBoxSkin;
	/// <summary>
	/// Open section: 0 venue, 1 set, 2 lighting, 3 figure. It is also the index into SubTools.
	/// </summary>
	private	int		DrawSection;
	
	/*********	Section Tools - Any Section *********/
	private	int 	SectionTool = -1;
	/// <summary>
	/// Side length of each square sub-tool icon and the step between rows and columns.
	/// </summary>
	private float 	SectionToolIcnWidth = 32;

	//	Tool contents and Style names
	private List<ToolStyle> SubTools = new List<ToolStyle>();
	
	/// <summary>
	/// Area to the right of the section buttons and divider where sub-tool icons go; DrawToolBox
	/// recomputes it on every call.
	/// </summary>
	private Rect SectionDrawTools;
	
	/********* Preferences *********/
	
	
	private Rect	PrefRect = new Rect(0,0,300,350);
	/// <summary>
	/// Skin for the preferences window.
	/// </summary>
	public	GUISkin	PrefSkin;
	/// <summary>
	/// Picker for the background colour. MenuAction replaces it with a new instance each time
	/// Preferences opens.
	/// </summary>
	public	ColorPick.Colorpicker BGColorPick;
	/// <summary>
	/// Picker for the ambient light colour, replaced the same way as BGColorPick.
	/// </summary>
	public	ColorPick.Colorpicker ACColorPick;
	/// <summary>
	/// Background colour when the window opened, restored by Cancel.
	/// </summary>
	private	Color	OriginalBG; 
	/// <summary>
	/// Ambient colour when the window opened, restored by Cancel.
	/// </summary>
	private	Color	OriginalAC;
	/// <summary>
	/// Position of the quality slider, from 0 to 5; it is rounded to pick a quality level.
	/// </summary>
	private	float	curlevel;
	/// <summary>
	/// Quality level when the window opened, restored by Cancel.
	/// </summary>
	private	float	oldlevel;
	/// <summary>
	/// Double-click speed when the window opened, restored by Cancel.
	/// </summary>
	private	float	oldclickspeed;
	/// <summary>
	/// Hide-gizmos-on-snapshot setting when the window opened, restored by Cancel.
	/// </summary>
	private	bool	oldhidegizmoonss = true;
	/// <summary>
	/// Show-quick-links-at-start setting when the window opened, restored by Cancel.
	/// </summary>
	private	bool	oldshowss = true;
	/// <summary>
	/// Transparent-snapshot setting when the window opened, restored by Cancel.
	/// </summary>
	private	bool	oldhideBGonss;
	/// <summary>
	/// 1x1 texture created in Start that fills the separator style.
	/// </summary>
	private Texture2D separatortexture;
	/// <summary>
	/// Style for the one-pixel rule drawn between groups in the preferences window.
	/// </summary>
	private	GUIStyle separator;
	
	/********* About *********/
	

	
	private Rect AboutRect = new Rect(0,0,758,541);
	/// <summary>
	/// Scroll offset of the credits. Update advances y, and MenuAction resets it to zero each time
	/// About opens. It is declared as Vector3 but handled as a 2D offset.
	/// </summary>
	public Vector3 AboutPos = Vector2.zero;
	/// <summary>
	/// Credits scroll speed in pixels per second. Wrapping at 889 makes one loop last about 59
	/// seconds.
	/// </summary>
	private	float aboutspeed = 15;
	/// <summary>
	/// Skin shared by the About window and the start guide.
	/// </summary>
	public	GUISkin AboutSkin;

	/// <summary>
	/// Rect of the start guide, centred on the screen in Start when the guide is shown.
	/// </summary>
	private Rect StartGuideRect = new Rect(0,0,758,541);

	/// <summary>
	/// Eleven body strings for the credits, set in Start. Elements 0 and 10 are blank padding.
	/// </summary>
	private string[] AboutNText = new string[11];
	/// <summary>
	/// Eight headings for the credits. AboutDisplay places each one after the body string with the
	/// same index.
	/// </summary>
	private string[] AboutTText = new string[8];
	
	/// <summary>
	/// Objects assigned in the inspector that Start adds to Toolset.HideGizmoNSTs. Their renderers
	/// are switched off while a snapshot is taken with HGOSS on.
	/// </summary>
	public GameObject[] HideGizmoNSTs;
	/// <summary>
	/// Lights that are on only while Toolset.WorkingLightMode is 0; TransToolBox sets them on every
	/// pass.
	/// </summary>
	public Light[] DefaultLights;
	
	/********* Tooltips ***********/

	public GUISkin ToolTipSkin;
	
	/// <summary>
	/// Save prompt shown while quitting. The code treats -1 from Choice as no answer yet and 1 as
	/// Yes.
	/// </summary>
	DialogueBox.Dialogue SaveOnExit = new DialogueBox.Dialogue();
	
	/********* Program State Functions ***********/
		
	private	bool allowQuitting = false;
	/// <summary>
	/// Step of DelayedQuit: 0 while asking about saving, 1 while waiting for the save to finish.
	/// </summary>
	private	int quitstage = 0;
	
	
	/********* Main Script Functions ***********/
	
	void ClosePrefs ()
	{
		// The colour pickers are closed before the window is hidden. OverPanel is cleared so scene
		// clicks work again once the panel is gone.
		if (ACColorPick.isActive) {
			ACColorPick.CloseGui(true);
		}
		if (BGColorPick.isActive) {
			BGColorPick.CloseGui(true);
		}
		Toolset.ShowPrefs = false;
		Toolset.OverPanel = false;	
	}
	
	
	/// <summary>
	/// Window function for Preferences. Colour, quality and double-click changes take effect live
	/// on every pass. OK only saves them with SetPrefs. Cancel puts back the values MenuAction
	/// stored when the window opened. Default Values resets, applies and saves them.
	/// </summary>
	void Preferences (int windowID) 
	{
		// This changes the Box style of the active skin so that CalcSize of empty content returns
		// the window size. That size becomes a rect at the window origin used to detect the mouse
		// over the panel.
		GUI.skin.box.fixedHeight = PrefRect.height;
		GUI.skin.box.fixedWidth = PrefRect.width;
		
		Vector2 CalcVector = GUI.skin.GetStyle("Box").CalcSize(new GUIContent(string.Empty)); //generate a vector of the width / height of contents formated in style  
		Rect tRect = new Rect(0, 0, CalcVector.x, CalcVector.y); //generate rect.
		
			// Inside a window function the mouse position is relative to the window, so a rect
			// starting at 0,0 covers the whole window.
			if (tRect.Contains(Event.current.mousePosition)) 
			{
				Toolset.OverPanel = true; //used to prevent interaction with objects when we mouse over the panel.
			}
			else 
			{
				Toolset.OverPanel = false;
			}
		
		GUILayout.BeginVertical();
		
		GUILayout.BeginHorizontal();
		GUILayout.Label("Preferences:", "Title");
		GUILayout.EndHorizontal();
		
		GUILayout.BeginHorizontal();
		GUILayout.Label("Background Color : "); //Padding
		GUILayout.FlexibleSpace();
		// ColorPickerDisplay takes the colour by ref and returns a style that shows it, so a
		// colour picked in the selector lands in Toolset.BGColor. Clicking the swatch opens the
		// selector.
		if (GUILayout.Button(string.Empty,BGColorPick.ColorPickerDisplay(ref Toolset.BGColor, 32,16,new Vector4(0,0,2,2)))) //GetColor from Colorpicker + border colors; (Color, height, width, padding)
		{
			BGColorPick.ShowSelector();
		}

		// The picked colour reaches the main camera only when it differs from what the camera
		// already has.
		if (Camera.main.backgroundColor != Toolset.BGColor)
		{
			Camera.main.backgroundColor = Toolset.BGColor;
		}			
		
		GUILayout.EndHorizontal();
		
		GUILayout.BeginHorizontal();
		GUILayout.Label("Ambient Light Color : "); //Padding
		GUILayout.FlexibleSpace();
		// Same pattern as the background colour: the ambient swatch writes to Toolset.AmbientColor
		// and a click opens its selector.
		if (GUILayout.Button(string.Empty,ACColorPick.ColorPickerDisplay(ref Toolset.AmbientColor, 32,16,new Vector4(0,0,2,2)))) //GetColor from Colorpicker + border colors; (Color, height, width, padding)
		{
			ACColorPick.ShowSelector();
		}
		
		// Copies the picked ambient colour into RenderSettings only when it has changed.
		if (RenderSettings.ambientLight != Toolset.AmbientColor)
		{
			RenderSettings.ambientLight = Toolset.AmbientColor;
		}
				
		GUILayout.EndHorizontal();
		
		GUILayout.BeginHorizontal();
		GUILayout.Label(string.Empty,separator);
		GUILayout.EndHorizontal();
		
		GUILayout.BeginHorizontal();
		// The label shows the quality level currently in effect, not the raw slider value.
		GUILayout.Label("Quality : " + QualitySettings.currentLevel);
		GUILayout.FlexibleSpace();
		// The slider returns a float from 0 to 5. A value of 2.6 rounds to 3 and sets level 3, and
		// moving the slider within the same rounded value changes nothing.
		curlevel = GUILayout.HorizontalSlider(curlevel, 0,5);
		if (Mathf.RoundToInt(curlevel) != (int)QualitySettings.currentLevel){
			QualitySettings.currentLevel = (QualityLevel)Mathf.RoundToInt(curlevel);
		}
		GUILayout.EndHorizontal();
		
		GUILayout.BeginHorizontal();
		GUILayout.Label(string.Empty,separator);
		GUILayout.EndHorizontal();
		
		GUILayout.BeginHorizontal();
		// Rounds the displayed value to two decimals: 0.456 gives 45.6, then 46, then 0.46.
		GUILayout.Label("Double Click Speed : " + (Mathf.Round(Toolset.DoubleClickSpd *100)/100)); //Padding
		GUILayout.FlexibleSpace();
		// The double-click speed can only be set between 0.1 and 0.9.
		Toolset.DoubleClickSpd = GUILayout.HorizontalSlider(Toolset.DoubleClickSpd, 0.1f, 0.9f);
		GUILayout.EndHorizontal();
		
		GUILayout.BeginHorizontal();
		GUILayout.Label(string.Empty,separator);
		GUILayout.EndHorizontal();
		
		GUILayout.BeginHorizontal();
		GUILayout.Label("Hide Gizmos On SnapShot:"); //Padding
		GUILayout.FlexibleSpace();
		// Hide Gizmos On SnapShot: LateUpdate reads HGOSS to decide whether to hide gizmos while
		// capturing.
		Toolset.HGOSS = GUILayout.Toggle(Toolset.HGOSS,string.Empty);
		GUILayout.EndHorizontal();
		
		GUILayout.BeginHorizontal();
		GUILayout.Label("Transparent Background SnapShot:"); //Padding
		GUILayout.FlexibleSpace();
		Toolset.TBOSS = GUILayout.Toggle(Toolset.TBOSS,string.Empty);
		GUILayout.EndHorizontal();
		
		GUILayout.BeginHorizontal();
		GUILayout.Label(string.Empty,separator);
		GUILayout.EndHorizontal();
		
		GUILayout.BeginHorizontal();
		GUILayout.Label("Show QuickLinks At Start:"); //Padding
		GUILayout.FlexibleSpace();
		// Read at the next Start, where it decides whether the start guide is shown.
		Toolset.ShowStartMenu = GUILayout.Toggle(Toolset.ShowStartMenu,string.Empty);
		GUILayout.EndHorizontal();
		
		GUILayout.FlexibleSpace();
		
		GUILayout.BeginHorizontal();
		// The order is defaults, then apply them to the scene, then save them, and then close the
		// window.
		if (GUILayout.Button("Default Values")) {
			
			Toolset.DefaultPrefs();
			Toolset.ApplyPrefs();
			Toolset.SetPrefs();
			ClosePrefs();
						
		}
		
		GUILayout.FlexibleSpace();
		
		// Changes were already applied while editing, so OK only saves them and closes.
		if (GUILayout.Button("OK")) {
			
			Toolset.SetPrefs();	
			ClosePrefs();
		
		}
		
		// Puts back every value captured when the window opened and applies it, including the
		// quality level, before closing without saving.
		if (GUILayout.Button("Cancel")) {
			curlevel = oldlevel;
			QualitySettings.currentLevel = (QualityLevel)Mathf.RoundToInt(curlevel);
			
			Toolset.BGColor = OriginalBG;
			Toolset.AmbientColor = OriginalAC;
			Toolset.DoubleClickSpd = oldclickspeed;
			Toolset.HGOSS = oldhidegizmoonss;
			Toolset.TBOSS = oldhideBGonss;
			Toolset.ShowStartMenu = oldshowss;
			Toolset.ApplyPrefs();
			ClosePrefs();	
		}
		GUILayout.EndHorizontal();
		
		
		
		
		GUILayout.EndVertical();
				
		// Called last so the controls above get their mouse events first; dragging any other part
		// of the window moves it.
		GUI.DragWindow();
	}
	
	/// <summary>
	/// Window function for the start guide. OnGUI draws this instead of any other interface while
	/// Toolset.ShowStartGuide is set.
	/// </summary>
	void StartGuide (int windowID)
	{
		
		GUI.skin.box.fixedHeight = AboutRect.height;
		GUI.skin.box.fixedWidth = AboutRect.width;
		
		Vector2 CalcVector = GUI.skin.GetStyle("Box").CalcSize(new GUIContent(string.Empty)); //generate a vector of the width / height of contents formated in style  
		Rect tRect = new Rect(0, 0, CalcVector.x, CalcVector.y); //generate rect.
		
			if (tRect.Contains(Event.current.mousePosition)) 
			{
				Toolset.OverPanel = true; //used to prevent interaction with objects when we mouse over the panel.
			}
			else 
			{
				Toolset.OverPanel = false;
			}
		
		// Positions in this window are fixed pixel offsets that match the artwork of AboutSkin's
		// StartGuideWindow style.
		GUI.Label(new Rect(35, 92, 300, 25),"Version " + FileIO.AppVersion);
		
		// Area holding the three buttons; FlexibleSpace keeps Start Application on the left and
		// pushes the two link buttons to the right.
		GUILayout.BeginArea(new Rect(130, 395,580,40));
		
		GUILayout.BeginHorizontal();
		// Closes the guide and opens the projects menu, which Start skipped when it chose to show
		// the guide.
		if (GUILayout.Button("Start Application","StartButtonMain")){
			Toolset.ShowStartGuide = false;
			FileIO.ProjectsMenu();
			Toolset.OverPanel = false;
		}
		
		GUILayout.FlexibleSpace();
		
		// Each link button opens the address in the system browser through Application.OpenURL.
		if (GUILayout.Button("Visit Website","StartButtonOther")){
			Application.OpenURL("http://www.sceneplanner.example");
		}
		
		if (GUILayout.Button("Video Tutorials","StartButtonOther")){
			Application.OpenURL("http://www.youtube.com/examplechannel");
		}
		
		GUILayout.EndHorizontal();
		
		GUILayout.EndArea();		
		
		GUI.DragWindow();
	}
	
	/// <summary>
	/// Window function for the scrolling credits and the Close button.
	/// </summary>
	void AboutDisplay(int windowID)
	{
		GUI.skin.box.fixedHeight = AboutRect.height;
		GUI.skin.box.fixedWidth = AboutRect.width;
		
		Vector2 CalcVector = GUI.skin.GetStyle("Box").CalcSize(new GUIContent(string.Empty)); //generate a vector of the width / height of contents formated in style  
		Rect tRect = new Rect(0, 0, CalcVector.x, CalcVector.y); //generate rect.
		
			if (tRect.Contains(Event.current.mousePosition)) 
			{
				Toolset.OverPanel = true; //used to prevent interaction with objects when we mouse over the panel.
			}
			else 
			{
				Toolset.OverPanel = false;
			}
		
		// The credits are laid out in an area of fixed size, and AboutPos scrolls them.
		GUILayout.BeginArea(new Rect(40, 110, 780, 180));
		
		// The return value is discarded, so the view follows AboutPos from Update and not the
		// user.
		GUILayout.BeginScrollView(AboutPos);
		GUILayout.BeginVertical();
			// Body strings and headings alternate by index. The blank padding in elements 0 and 10
			// lets the text scroll in from empty and out to empty before AboutPos wraps.
			GUILayout.Label(AboutNText[0]);			
			GUILayout.Label(AboutTText[0], "title");		
			GUILayout.Label(AboutNText[1]);
			GUILayout.Label(AboutTText[1], "title");
			GUILayout.Label(AboutNText[2]);
			GUILayout.Label(AboutTText[2], "title");
			GUILayout.Label(AboutNText[3]);
			GUILayout.Label(AboutTText[3], "title");
			GUILayout.Label(AboutNText[4]);
			GUILayout.Label(AboutTText[4], "title");
			GUILayout.Label(AboutNText[5]);
			GUILayout.Label(AboutTText[5], "title");
			GUILayout.Label(AboutNText[6]);
			GUILayout.Label(AboutTText[6], "title");
			GUILayout.Label(AboutNText[7]);
			GUILayout.Label(AboutTText[7], "title");
			GUILayout.Label(AboutNText[8]);
			GUILayout.Label(AboutNText[9]);
			GUILayout.Label(AboutNText[10]);
		GUILayout.EndVertical();
		GUILayout.EndScrollView();
		
		GUILayout.EndArea();
		
		// Version label outside the scroll area, so it stays put.
		GUI.Label(new Rect(40, 300, 300, 25),"SPACE Version " + FileIO.AppVersion);
				
		// Close clears OverPanel as well; otherwise scene clicks would stay blocked after the
		// window is gone.
		if (GUI.Button(new Rect(655, 80, 140, 25), "Close Window")) {
			Toolset.ShowAbout = false;
			Toolset.OverPanel = false;
		}
		GUI.DragWindow();
	}
	
	/// <summary>
	/// When a quit is requested in a built player with a project open, the quit is cancelled and
	/// DelayedQuit asks about saving. Once DelayedQuit sets allowQuitting and calls
	/// Application.Quit, this method runs again and takes the else branch, which lets the quit go
	/// through.
	/// </summary>
	void OnApplicationQuit()
	{
		// Marks the project as closing before anything else runs.
		FileIO.ClosingProject = true;
		// The coroutine is started by name, as StartCoroutine(string) requires.
		StartCoroutine("DelayedQuit");
		// In the editor, with no project open, or after allowQuitting is set, the quit goes ahead
		// without the save prompt.
		if (!allowQuitting && !Application.isEditor && FileIO.isProject) {
			Application.CancelQuit();
		} else {
			// In the editor, AssetManager.CleanUp runs before quitting.
			allowQuitting = true;
			if (Application.isEditor){
				AssetManager.CleanUp();
			}
			Application.Quit();
		}
	}
	
	/// <summary>
	/// Runs once per frame until allowQuitting is set, then quits.
	/// </summary>
	IEnumerator DelayedQuit()
	{
	  // Each pass through the loop yields for one frame, so the dialogue is redrawn every frame
	  // while it waits.
	  while(!allowQuitting) 
	    {
	      // Show the dialogue and stop quitting if the user hits cancel
		   switch(this.quitstage)
		    {
		    case 0:
			    // Choice is called every frame while quitstage is 0 and returns -1 until the user
			    // answers. The dialogue is 200 by 80.
			    int choice = SaveOnExit.Choice("Quitting the application, Would you like to save your project? ", "Yes", "No", 200f, 80f, true); 
			    // Nothing changes until the user answers.
			    if (choice != -1)
				{
					// Yes moves to stage 1 and starts a save that clears FileIO.projectsaving when
					// done. Any other answer quits without saving.
					if (choice==1) {
						this.quitstage = 1;
			    		FileIO.ClosingProject = true;
			    		FileIO.projectsaving = true;
			    		FileIO.ProjectSave();
					} else {
						allowQuitting = true;
					}
				}
		        break;
		    case 1:
		        // Waits here until the save reports that it has finished.
		        if (!FileIO.projectsaving) allowQuitting = true;
		        break;
		    }
	      yield return null;
	    }
	  // Calls OnApplicationQuit again, now with allowQuitting true, so the quit is not cancelled.
	  Application.Quit();
	}
	
	/// <summary>
	/// Sets everything up once. Order matters: the credits text, then the preferences (loaded and
	/// applied), then the separator style, then editor and lighting init, then the menu content and
	/// the sizes measured from it, then the tool sets, and last the choice of start guide or
	/// projects menu.
	/// </summary>
	void Start () {
		
		
		// Blank lines that pad the top of the scrolling credits.
		AboutNText[0] = "\n\n\n\n\n\n\n\n\n\n\n\n";
		AboutTText[0] = "SPACE";
		AboutNText[1] = "The SPACE project was funded by HEA/JISC as part of the OER phase 2 programme (Ai release strand).\n\n";
		AboutTText[1] = "JallaNix (Galtero College):";
		AboutNText[2] = "Project Manager - Alex Morgan.\nLead Programmer/Designer - Sam Carter.\n3D Content & Character Design - Chris Doyle.\nOther Programming, Testing, Resources - Pat Nowak.\n\n";		
		AboutTText[2] = "ZALVOVEX:";
		AboutNText[3] = "Kim Lane, Robin Hale, Jamie Ford, Casey Wren, Drew Lowe, Taylor Penn, Quinn Reid\n\n";		
		AboutTText[3] = "Galtero College Staff and Students:";
		AboutNText[4] = "Lee Archer, Jo Baxter, Max Cole, Nico Dale, Rory Ellis & Year 2 BA Hons Graphic Design Students, Tess Fenn, Mia Grant, Rae Hollis, Eve Irwin, Ada Jensen, Ray Knox, Leo Marsh, Ian Noble, Gus Oakes. -\n\n";		
		AboutTText[4] = "Project partners included:";
		AboutNText[5] = "Galtero College/University Centre Galtero (lead institution).\nCreative and Cultural Skills Sector Skills Council.\nThe National Skills Academy for Creative and Cultural Skills (NSA).\nThe Performing Arts Learning and Teaching Innovation Network (PALATINE).\nZALVOVEX Productions Ltd (a strategy and insight service provider).\n\n";		
		AboutTText[5] = "We would like to thank the following institutions for their input during the design, testing and/or evaluation phases:";
		AboutNText[6] = "Edge Hill University, Guildhall School of Music and Drama, Kingston University, Lancaster University, Queens University, Belfast, Rose Bruford College, University Campus Suffolk, University of Leeds, University of Hull, Further Education, North Hertfordshire College & Stratford Upon Avon College.\n\nCity College Norwich, Wiltshire College, Gateshead College, Sussex Downs College, City College Plymouth, City of Wolverhampton College, Leicester College, Wiltshire College & Salford City College.\n\nCandoco Dance Company & Shape Arts.\n\n";		
		AboutTText[6] = "Programmatic thanks to:";
		AboutNText[7] = "The Unity3d Team, Erin Price, Owen Quill, Hana Rowe, Ivo Stark & Lyle Thorne.\n\n";		
		AboutTText[7] = "Other notable thanks for inspiration, influence and input must go to:";
		AboutNText[8] = "Nell Upton, Vic Wade & Zoe Yates.\n\n\n";		
		// Toolset.ComingSoon is shown as the last paragraph before the bottom padding.
		AboutNText[9] = Toolset.ComingSoon + "\n\n";
		AboutNText[10] = "\n\n\n\n\n\n\n\n\n\n\n\n";	
		
		// Preferences are loaded and applied before anything below reads Toolset colours or flags.
		Toolset.GetPrefs();
		Toolset.ApplyPrefs();
		// Adds the objects set in the inspector to the shared list that the snapshot and walk code
		// go through.
		Toolset.HideGizmoNSTs.AddRange(HideGizmoNSTs);
		
		// A single-pixel texture gives the separator its fill; the style below stretches it across
		// the row.
		separatortexture = new Texture2D(1,1,TextureFormat.ARGB32,false);
		separatortexture.SetPixel(1,1,new Color(0.2f,0.2f,0.2f,0.8f));
		separatortexture.Apply();
		
		separator = new GUIStyle();
		separator.normal.background = separatortexture;
		// A fixedWidth of 0 means no fixed width, so stretchWidth fills the row. The result is a 1
		// px rule with 8 px above, 4 px below and 10 px of right margin.
		separator.fixedWidth = 0;
		separator.fixedHeight = 1;
		separator.stretchWidth = true;
		separator.margin.left = 0;
		separator.margin.right = 10;
		separator.margin.top = 8;
		separator.margin.bottom = 4;
		
		
		

		

		
		MaterialEditor.Init();
		
		
		
		Toolset.InitLighting();
		
		// Three menu titles. The measuring loop below reads TopContent[MenuCount] for every
		// menulist entry, so the two must have the same count.
		TopContent = new GUIContent[3];
		// Tooltip format read by ToolTipBox: text before "!" is dropped, the next part up to "^"
		// becomes the title, then comes the command help, then the key help.
		TopContent[0] = new GUIContent("file","Project Menu !File Menu");
		TopContent[1] = new GUIContent("edit","Project Menu !Edit Menu");
		TopContent[2] = new GUIContent("help","Project Menu !Help Menu");
		
		/**************************/
		
		PmContent = new GUIContent[7];
		
		// The order of these items is the order of the cases under menu 0 in MenuAction.
		PmContent[0] = new GUIContent("Open/New Project","Project Menu !Open/New Project ^ Create a new project or open an existing project ^ [LCtrl/LApple + O]");
		PmContent[1] = new GUIContent("Insert Library Model","Project !Insert Library Model ^ Inserts a library model into the scene along with its materials and textures ");
		PmContent[2] = new GUIContent("Import 3d Model","Project !Import 3d Model ^ Imports a 3D model, material and textures into the scene, currently supports .OBJ and .DAE (collada) 3d file formats ");
		PmContent[3] = new GUIContent("Save Project","Project Menu !Save Project ^ Saves any alterations your current project ^ [LCtrl/LApple + S]");
		PmContent[4] = new GUIContent("Save Project As...","Project Menu !Save Project As ^ Saves current project and assets to a new folder, and sets the new project as active ^ [LCtrl/LApple + LShift + S]");
		PmContent[5] = new GUIContent("Save ScreenShot","Project Menu !Save ScreenShot ^ Saves a copy of the current view to a .PNG file, settings can be altered in preferences window ^ [LCtrl/LApple + 1]");
		PmContent[6] = new GUIContent("Quit","Project Menu1 !Quit Application");
		
		// The list stores this array. PmContent is then set to a new array, so the stored menu is
		// not overwritten.
		menulist.Add(PmContent);
		
		
		// A fresh array for the edit menu; without it the items below would overwrite the file
		// menu already in menulist.
		PmContent = new GUIContent[7];
		
		// The order of these items is the order of the cases under menu 1 in MenuAction.
		PmContent[0] = new GUIContent("Undo","Project Menu !Undo ^ Undo Last Action ^ [LCtrl/LApple + Z]");
		PmContent[1] = new GUIContent("Redo","Project Menu !Redo ^ Redo Last Action ^ [LCtrl + Y] / [LShift + LApple + Z]");
		PmContent[2] = new GUIContent("Cut","Project Menu !Cut ^ Cut Selected Objects ^ [LCtrl/LApple + X]");
		PmContent[3] = new GUIContent("Copy","Project Menu !Copy ^ Copy Selected Objects ^ [LCtrl/LApple + C]");
		PmContent[4] = new GUIContent("Paste","Project Menu !Paste ^ Paste Selected Objects ^ [LCtrl/LApple + V]");
		PmContent[5] = new GUIContent("Delete","Project Menu !Delete ^ Delete Selected Objects ^ [Delete]");
		PmContent[6] = new GUIContent("Preferences","Project Menu !Preferences ^ Preferences & Project Settings");
				
		menulist.Add(PmContent);	
		
		/**************************/
		
		PmContent = new GUIContent[5];
		
		// Help menu: five items, matching the five cases under menu 2 in MenuAction.
		PmContent[0] = new GUIContent("About Space","Project Menu !About ^ SPACE Details");	
		PmContent[1] = new GUIContent("User Guide","Project Menu !Help ^ View the latest online PDF user guide");
		PmContent[2] = new GUIContent("Website","Project Menu !Website ^ Visit the SPACE Website");
		PmContent[3] = new GUIContent("Video Tutorials","Project Menu ! Video Tutorials ^ View the online video tutorials");
		PmContent[4] = new GUIContent("Update","Project Menu !Update ^ Check to see if any updates are available");
		
		menulist.Add(PmContent);	
		
		/**************************/
		
		TopBarWidths = new float[menulist.Count];
		TopStartWidths = new float[menulist.Count];
		TopCurrentWidths = new float[menulist.Count];
		TopBarHeights = new float[menulist.Count];
		
		float maxheight = 0;
		// For each menu, the title size sets its start and current width and may raise the bar
		// height. The items set the dropdown width (the widest item) and height (the sum of all
		// items). For example, items 120, 150 and 90 wide and 22 high give a width of 150 and a
		// height of 66.
		for (int MenuCount=0; MenuCount < (menulist.Count); MenuCount++)
		{
			float widthsize = 0;
			float heightsize = 0;
			
			// All sizes come from the Button style of ProjectSkin, so changing that style's
			// padding or font changes the menu layout.
			Vector2 buttonsize = ProjectSkin.GetStyle("Button").CalcSize(TopContent[MenuCount]);
			maxheight = buttonsize.y  > maxheight ? buttonsize.y : maxheight;	
			
			TopStartWidths[MenuCount] = buttonsize.x;
			TopCurrentWidths[MenuCount] = buttonsize.x;
			for (int ItemCount = 0; ItemCount < (menulist[MenuCount].Length); ItemCount++)
			{
				buttonsize = ProjectSkin.GetStyle("Button").CalcSize(menulist[MenuCount][ItemCount]);		
				
				widthsize = buttonsize.x > widthsize ? buttonsize.x : widthsize;
				heightsize += buttonsize.y;
			}
			// Store the width of the widest item for this dropdown.
			TopBarWidths[MenuCount] = widthsize;
			// The running total adds the widest item of every menu, not the title widths.
			TopBarWidth += widthsize;
			TopBarHeights[MenuCount] = heightsize;
			
		}
		// The bar is as tall as its tallest title.
		TopBarHeight = maxheight;
		// Starts one pixel beyond fully hidden above the screen; Update slides it in from here.
		TopBarY = -1-TopBarHeight;
		
		// Initial rect of the top bar; Update rebuilds it as TopBarY moves.
		TopBar = new Rect(0,TopBarY,Offleft+TopBarWidth,TopBarHeight);
		
		
	
	
		// Four tool sets are added to SubTools in the order venue, set, lighting, figure, which
		// matches DrawSection. Within each set, the icon order matches the switch cases in
		// DrawToolBox.
		ToolStyle CurTools;
		
		CurTools = new ToolStyle();
		CurTools.Content = new GUIContent[5];
		CurTools.Style = new string[5];
		// Sub-tool tooltips have no "!", so ToolTipBox splits them only at "^" into title, command
		// help and key help.
		CurTools.Content[0] = new GUIContent(string.Empty, "Draw Venue Outline ^ Click to create corner points \n Double click to close line \n Drag to set wall height ^ [LShift] Move Camera, [RMB] Cancel \n [LCtrl + LMB] Drag Point Insert \n [LAlt + LMB] Remove Point \n [Backspace] Remove Last Point");
		CurTools.Style[0] = "Venue-PolyRoom";
		CurTools.Content[1] = new GUIContent(string.Empty, "Draw Stage ^ Click to create corner points \n Double click to close line \n Drag to set wall height ^ [LShift] Move Camera, [RMB] Cancel \n [LCtrl + LMB] Drag Point Insert \n [LAlt + LMB] Remove Point \n [Backspace] Remove Last Point");
		CurTools.Style[1] = "Venue-PolyStage";
		CurTools.Content[2] = new GUIContent(string.Empty, "Draw Raked Seating ^ Click to create first corner \n Drag and release to set area \n Drag to set total height ");
		CurTools.Style[2] = "Venue-RakeSeat";
		CurTools.Content[3] = new GUIContent(string.Empty, "Draw Steps ^ Click to create first corner \n Drag and release to set area \n Drag to set total height ");
		CurTools.Style[3] = "Venue-Steps";
		CurTools.Content[4] = new GUIContent(string.Empty, "Draw Box Stage ^ Click to create first corner \n Drag and release to set area \n Drag to set total height ");
		CurTools.Style[4] = "Venue-Stagebox";
		// With buttonswide 1, DrawSectionTools stacks the icons in one column.
		CurTools.buttonswide = 1;
		
		SubTools.Add(CurTools);
		
		CurTools = new ToolStyle();
		CurTools.Content = new GUIContent[2];
		CurTools.Style = new string[2];
		CurTools.Content[0] = new GUIContent(string.Empty, "Draw Canvas Box ^ Click to create first corner \n Drag and release to set area \n Drag to set total height ");
		CurTools.Style[0] = "Venue-Stagebox";
		CurTools.Content[1] = new GUIContent(string.Empty, "Draw Canvas Sphere ^ Click to create first corner \n Drag and release to set area \n Drag to set total height ");
		CurTools.Style[1] = "Sphere";
		CurTools.buttonswide = 1;
		
		SubTools.Add(CurTools);
		
		CurTools = new ToolStyle();
		CurTools.Content = new GUIContent[5];
		CurTools.Style = new string[5];
		CurTools.Content[0] = new GUIContent(string.Empty, "Add Profile Spot ^ Double click to place the light \n Use move and rotate to position the light \n Edit values in the Profile Settings window");
		CurTools.Style[0] = "profile";
		CurTools.Content[1] = new GUIContent(string.Empty, "Add Fresnel ^ Double click to place the light \n Use move and rotate to position the light \n Edit values in the Fresnel Settings window");
		CurTools.Style[1] = "fresnel";
		CurTools.Content[2] = new GUIContent(string.Empty, "Add Flood ^ Double click to place the light \n Use move and rotate to position the light \n Edit values in the Flood Settings window");
		CurTools.Style[2] = "flood";		
		CurTools.Content[3] = new GUIContent(string.Empty, "Add Parcan ^ Double click to place the light \n Use move and rotate to position the light \n Edit values in the Parcan Settings window");
		CurTools.Style[3] = "parcan";	
		CurTools.Content[4] = new GUIContent(string.Empty, "Draw Lighting Bar ^ Click and Drag To Create Lines \n Double Click To Finish \n (Hint) Use snap tool to help with creation ^ [LShift] Move Camera, [RMB] Cancel \n [LCtrl + LMB] Drag Move Line Point \n [LAlt + LMB] Remove Line \n [Backspace] Remove Last Line");
		CurTools.Style[4] = "lxbar";	
		CurTools.buttonswide = 1;
		
		SubTools.Add(CurTools);
		
		CurTools = new ToolStyle();
		CurTools.Content = new GUIContent[1];
		CurTools.Style = new string[1];
		CurTools.Content[0] = new GUIContent(string.Empty, "Draw Figure ^ Double click to place a figure \n Use move and rotate to position the character \n Edit values in the Figure Settings window \n Selecting Red Control Selects All Controls");
		CurTools.Style[0] = "Figure";
		
		CurTools.buttonswide = 1;
		
		SubTools.Add(CurTools);
		
		// On first start with quick links enabled, FileIO.PreInit runs and the guide is centred
		// and shown; otherwise the projects menu opens directly.
		if (Toolset.ShowStartMenu==true && firstrun==true) {
			FileIO.PreInit();
			// Centres the guide. On a 1280x800 screen the 758x541 rect goes to x 261 and y 129.5.
			StartGuideRect = new Rect((FGUI.ScreenWidth/2)-(StartGuideRect.width/2),(FGUI.ScreenHeight/2)-(StartGuideRect.height/2),StartGuideRect.width,StartGuideRect.height);
			Toolset.ShowStartGuide = true;
			firstrun = false;
		} else {
			// Skips the guide and goes straight to choosing or creating a project.
			FileIO.ProjectsMenu();
			firstrun = false;
		}
	
	}
	
	/// <summary>
	/// Runs once per frame, before the OnGUI passes of that frame.
	/// </summary>
	void Update () { //called when we are running, but before rendering
		
		// A tooltip that some window set during the previous frame becomes LastToolTip, so the
		// sidebar keeps showing the last tooltip after the mouse leaves the control.
		if (Toolset.CurrentToolTip != string.Empty) {
			
			Toolset.LastToolTip = Toolset.CurrentToolTip;
		}
		// Cleared each frame, so the windows must report a tooltip again for it to count as
		// current.
		Toolset.CurrentToolTip = string.Empty;
		
		// Slides the bar in at menuspeed and clamps at 0. A 30 px bar starting at -31 is fully
		// shown after about 0.31 s.
		if (ProjectMenuUp)
		{
			if (TopBarY < 0)
			{
				// The step scales with the frame time, so the speed does not depend on the frame
				// rate.
				TopBarY += menuspeed * Time.deltaTime;
				if (TopBarY > 0)
				{
					TopBarY = 0;
				}
				
				TopBar = new Rect(0,TopBarY,Offleft+TopBarWidth,TopBarHeight);
			}
		}
		else 
		{
			// Slides the bar out until it passes -1-TopBarHeight; it can overshoot by one step,
			// after which the test fails and the bar stops moving.
			if (TopBarY > -1-TopBarHeight)
			{
				// No clamp on the way out; ProjectMenu stops drawing the bar once it is at or
				// beyond -1-TopBarHeight.
				TopBarY -= menuspeed * Time.deltaTime;
				
				TopBar = new Rect(0,TopBarY,Offleft+TopBarWidth,TopBarHeight);
			}
		}
		
		//calculate about scrolly text
		if (Toolset.ShowAbout==true){
			// Credits scroll only while the About window is shown.
			AboutPos.y += aboutspeed * Time.deltaTime;
			// Past 889 px the scroll returns to the top, where the blank padding makes the restart
			// look seamless.
			if (AboutPos.y > (889)) {
				AboutPos.y = 0;
			}
		}
		
		
	}
	
	/// <summary>
	/// Runs after all Update calls. A requested snapshot is rendered here from this object's camera
	/// into an off-screen texture, and any gizmos hidden for it are restored afterwards.
	/// </summary>
	void LateUpdate() // called just before render
	{
		//code to handle snapshot
		if (TakeSnapShot)
		{
			//clear gizmos for snapshot if requested
			
			if (Toolset.HGOSS) {
				// ToggleGizmos is broadcast again after the capture. Receivers must flip state on
				// each message, so the two broadcasts have to stay paired.
				FileIO.ProjectGO.BroadcastMessage("ToggleGizmos",SendMessageOptions.DontRequireReceiver);
				// The shared extra objects are hidden by switching off their renderers for the
				// capture.
				foreach (GameObject gobj in Toolset.HideGizmoNSTs) {
					gobj.renderer.enabled = false;
				}
			}
			
			// Figure gizmos are toggled whatever HGOSS says, once before the capture and once
			// after.
			FileIO.ProjectGO.BroadcastMessage("ToggleFigureGizmos",SendMessageOptions.DontRequireReceiver);
			
			RenderTexture tempRT;
			// With a transparent background the texture is ARGB32, so alpha is kept; otherwise it
			// is RGB24 with no alpha. The third RenderTexture argument is the depth buffer size in
			// bits.
			if (Toolset.TBOSS) {
				// Render target and image for the transparent-background case.
				tempRT = new RenderTexture(Screen.width, Screen.height, 32);
				AssetManager.CurrentImageToSave = new Texture2D(Screen.width, Screen.height, TextureFormat.ARGB32, false);
			} else {
				tempRT = new RenderTexture(Screen.width, Screen.height, 24);
				AssetManager.CurrentImageToSave = new Texture2D(Screen.width, Screen.height, TextureFormat.RGB24, false);
			}
			
			// The camera renders into the temporary target, which is then made active, because
			// ReadPixels copies from the active render texture into the image starting at 0,0.
			camera.targetTexture = tempRT;
			camera.Render();
			RenderTexture.active = tempRT;
			// Copies the whole screen-sized target into AssetManager.CurrentImageToSave, where it
			// sits when FileIO.SaveTexture is called below.
			AssetManager.CurrentImageToSave.ReadPixels(new Rect(0, 0, (float)Screen.width, (float)Screen.height), 0, 0);
			
			// cleanup
			camera.targetTexture = null;
			// The camera and the active target are reset before the temporary texture is
			// destroyed, so neither refers to it after that.
			RenderTexture.active = null;
			// The temporary render texture is destroyed once the pixels have been read.
			Object.Destroy (tempRT);
			
			// Cleared before saving, so the next frame does not take another picture.
			TakeSnapShot = false;
			
			
			
			// Saves the captured image.
			FileIO.SaveTexture();
									
			//re-enable gizmos if cleared
			if (Toolset.HGOSS) {
				// Second ToggleGizmos, reversing the one before the capture.
				FileIO.ProjectGO.BroadcastMessage("ToggleGizmos",SendMessageOptions.DontRequireReceiver);
				foreach (GameObject gobj in Toolset.HideGizmoNSTs) {
					gobj.renderer.enabled = true;
				}
			}
			
			// Second figure toggle, reversing the one before the capture.
			FileIO.ProjectGO.BroadcastMessage("ToggleFigureGizmos",SendMessageOptions.DontRequireReceiver);
		}
		
	}
	
	/// <summary>
	/// Callback handed to the FileIO loaders. Loaded objects that have a renderer replace the
	/// force-select list, and ForceSelect asks other code to select them.
	/// </summary>
	public static void mycallbackfunction(GameObject[] loaded)
	{
		
		// With null or empty input the list is left as it was, but ForceSelect is still set below.
		if (loaded != null && loaded.Length>0) {
			Toolset.ForceSelectObjects.Clear();
			foreach (GameObject go in loaded) {
				if (go.renderer != null) {
					Toolset.ForceSelectObjects.Add(go);
				}
			}						
		}
		// Set even when nothing was loaded.
		Toolset.ForceSelect = true;
	}
	
	/// <summary>
	/// Unity calls this several times per frame, once per event. Window ids: 12 for the start guide
	/// or About (never both in one pass), 2 for the walk or transform toolbox, 3 drawing, 11
	/// preferences, 10 sidebar.
	/// </summary>
	void OnGUI () //called when we need to render GUI elements
	{
		// FGUI.SetUp runs first on every pass, before any FGUI.Window call in this method.
		FGUI.SetUp();
		
		// While the start guide is up, it is the only thing drawn.
		if (Toolset.ShowStartGuide) 
		{
			GUI.skin = AboutSkin;
			StartGuideRect = FGUI.Window(12, StartGuideRect , StartGuide, string.Empty, "StartGuideWindow");
		
		} 
		else //start main GUI state
		{
		
		//lock the mouse from drawing if required
		if (FGUI.LOCKMOUSE || Toolset.Drawing)
		{
			// While the mouse is locked or a draw is in progress, the toolboxes show their
			// disabled styles, and clicking those cancels the current operation.
			allinactive = true;
		} 
		else 
		{
			// Once nothing is active, the highlighted sub-tool is reset so no icon stays in its
			// "-On" style.
			allinactive = false;
			SectionTool = -1;
		}
		
		// While walking, only the walk toolbox is drawn in place of the drawing toolbox, transform
		// toolbox and top menu.
		if (Toolset.walking) //toolset should be disabled
		{
			
			// Centred at the bottom. On a 1280 px wide screen the 32 px box goes to x 624.
			WalkingToolBox = new Rect((FGUI.ScreenWidth/2)-(WalkingToolBoxWidth/2), ((float)FGUI.ScreenHeight-iconsize-FGUI.ScreenBorder), WalkingToolBoxWidth, iconsize);
			GUI.skin = TransformToolBoxSkin;
			
			FGUI.Window(2, WalkingToolBox , WalkToolBox, string.Empty);
					
		} 
		else  
		{
			
			//draw toolbox

			DrawingToolBox = new Rect(0, (FGUI.ScreenHeight/2)-(DrawingToolHeight/2), DrawingToolWidth, DrawingToolHeight);
			// The drawing toolbox rect is vertically centred on the left edge: with the height of
			// 300 on an 800 px screen its y is 250.
			GUI.skin = DrawingToolBoxSkin;
			
			// The return value is ignored, so the drawing toolbox cannot be moved; it is
			// repositioned every pass.
			FGUI.Window(3, DrawingToolBox, DrawToolBox, string.Empty);
			
			TransformToolBox = new Rect((FGUI.ScreenWidth/2)-(TransformToolBoxWidth/2), ((float)FGUI.ScreenHeight-iconsize-FGUI.ScreenBorder), TransformToolBoxWidth, iconsize);
			GUI.skin = TransformToolBoxSkin;
			
			// Same window id as the walk toolbox; only one of the two is drawn in a pass.
			FGUI.Window(2, TransformToolBox, TransToolBox, string.Empty);
			
			// The top menu is drawn outside any window, directly on the screen.
			ProjectMenu();
		}
		
		// Preferences and About are hidden while walking.
		if (!Toolset.walking && Toolset.ShowPrefs){
			GUI.skin = PrefSkin;
			// The returned rect is kept, so dragging the window moves it for good.
			PrefRect = FGUI.Window(11,PrefRect,Preferences,string.Empty); 
		}
		
		// About is drawn over the other windows while it is open.
		if (!Toolset.walking && Toolset.ShowAbout){
			GUI.skin = AboutSkin;
			AboutRect = FGUI.Window(12,AboutRect,AboutDisplay,string.Empty);
		}
		
		// Tooltip sidebar, drawn in every pass except while walking.
		if (!Toolset.walking) {			
			GUI.skin = ToolTipSkin;			
			// The help sidebar is pinned to the top right corner. Its height switches between 50
			// and expandedheight when it is expanded.
			Toolset.ToolTipRect = new Rect((FGUI.ScreenWidth-sidebarwidth),0,sidebarwidth,sidebarheight);
			// The sidebar's rect is stored in Toolset.ToolTipRect and rebuilt from sidebarheight
			// on every pass.
			FGUI.Window(10, Toolset.ToolTipRect , ToolTipBox, string.Empty); 
		}	
			

		} //end main GUI state

	}
	
	/// <summary>
	/// Handles a choice from the dropdowns: menu is the index into menulist and selected is the
	/// clicked item, or -1 when nothing was clicked.
	/// </summary>
	void MenuAction(int menu, int selected)
	{
		// -1 passes this test but matches no case, so an unclicked grid does nothing.
		if (selected > -2) {
			switch (menu)
			{
			case 0:
				switch(selected)
				{
				case 0: //new project 
					// Before the projects menu opens, the selection is cleared and the material
					// windows are closed, the same steps as the Ctrl/Apple+O shortcut.
					Toolset.SelectionRefreshClear = true;
					MaterialEditor.EditorScript.CloseME();
					MaterialEditor.EditorScript.CloseMat();
					FileIO.ProjectsMenu();
					break;
				case 1:
					Toolset.SelectionRefreshClear = true;	
					// After loading, the callback makes the loaded objects the selection.
					mycallback = new FileIO.LoadCallback(mycallbackfunction);
					FileIO.LoadFromLibrary(mycallback);
					break;
				case 2:
					Toolset.SelectionRefreshClear = true;
					//Load 3D Model from dialog
					mycallback = new FileIO.LoadCallback(mycallbackfunction);
					// Imports a model from a file dialog; it uses the same callback as the library
					// insert.
					FileIO.Load3d(true,true,mycallback);
					break;
				case 3: //save
					FileIO.ProjectSave();
					break;
				case 4: //save as
					FileIO.ProjectSaveAs();
					break;
				case 5: //screenshot
					// Clears the selection first; LateUpdate takes the picture later in the frame.
					Toolset.SelectionRefreshClear = true;
					Toolset.SelectionExists = false;
					TakeSnapShot = true;
					break;
				case 6: //Quit
					// This quit goes through OnApplicationQuit, so an open project still gets the
					// save prompt.
					Application.Quit();
					break;
				}
				break;
			case 1:
				switch(selected)
				{
				case 0: //undo
					// The edit items only raise flags. MenuUndo and MenuRedo are handled in
					// TransToolBox.
					Toolset.MenuUndo = true;
					break;
				case 1: //redo
					Toolset.MenuRedo = true;
					break;
				case 2: //cut
					Toolset.MenuCut = true;
					break;
				case 3: //copy
					Toolset.MenuCopy = true;
					break;
				
				case 4: //paste
					Toolset.MenuPaste = true;
					break;
				
				case 5: //delete
					Toolset.MenuDelete = true;
					break;
				case 6: //Preferences
					//start the colour pickers
					
					PrefRect = new Rect((FGUI.ScreenWidth/2)-(PrefRect.width/2), (FGUI.ScreenHeight/2)-(PrefRect.height/2),PrefRect.width,PrefRect.height);
					// New pickers each time the window opens; ClosePrefs closes whichever one is
					// open.
					BGColorPick = new ColorPick.Colorpicker();
					ACColorPick = new ColorPick.Colorpicker();
					
					// Snapshot of the current settings, so Cancel can put them back.
					OriginalBG = Toolset.BGColor;
					OriginalAC = Toolset.AmbientColor;
					// Starts the slider at the current quality level, so opening the window
					// changes nothing.
					curlevel = (int)QualitySettings.currentLevel;
					oldlevel = curlevel;
					oldclickspeed = Toolset.DoubleClickSpd;
					oldhidegizmoonss = Toolset.HGOSS;
					oldhideBGonss = Toolset.TBOSS;
					oldshowss = Toolset.ShowStartMenu;
					// OnGUI draws the window from the next pass on.
					Toolset.ShowPrefs = true;
					break;
				}
				break;
			case 2:
				switch(selected)
				{
				case 0:
					// About restarts its scroll from the top and is centred on the screen.
					AboutPos = Vector2.zero;
					// Centred the same way as the other windows: half the screen size minus half
					// the window size.
					AboutRect = new Rect((FGUI.ScreenWidth/2)-(AboutRect.width/2), (FGUI.ScreenHeight/2)-(AboutRect.height/2),AboutRect.width,AboutRect.height);
					Toolset.ShowAbout = true;
					break;
				case 1:
					Application.OpenURL("http://www.sceneplanner.example/download/userguide.pdf");
					break;
				case 2:
					Application.OpenURL("http://www.sceneplanner.example");
					break;
				case 3:
					Application.OpenURL("http://www.youtube.com/examplechannel");
					break;
					
				case 4:
					Application.OpenURL("http://www.sceneplanner.example/download/index.php?ver=" + WWW.EscapeURL(FileIO.AppVersion.ToString()) + "&platform=" + WWW.EscapeURL(FileIO.OS.ToString()));
					break;
					
					
					
				}
				break;
			}
		}
	}
	
	
	/// <summary>
	/// Handles the keyboard shortcuts, then draws the top bar, the dropdown animation and the main
	/// menu button, and closes the menu once the mouse leaves it. It is called from OnGUI and runs
	/// in every event pass.
	/// </summary>
	void ProjectMenu () 
	{
		// && binds tighter than ||, so this is (Ctrl and O) or (Apple and O).
		if ( (Input.GetKey(KeyCode.LeftControl) == true) && (Input.GetKeyDown(KeyCode.O) == true) || (Input.GetKey(KeyCode.LeftApple) == true) && (Input.GetKeyDown(KeyCode.O)==true) )
		{
			Toolset.SelectionRefreshClear = true;
			MaterialEditor.EditorScript.CloseME();
			MaterialEditor.EditorScript.CloseMat();
			FileIO.ProjectsMenu();
		}
		
		// Left Shift must be up, so Ctrl/Apple+Shift+S reaches only the Save As check below.
		if ( (Input.GetKey(KeyCode.LeftShift) == false) && ((Input.GetKey(KeyCode.LeftControl) == true) && (Input.GetKeyDown(KeyCode.S) == true) || (Input.GetKey(KeyCode.LeftApple) == true) && (Input.GetKeyDown(KeyCode.S)==true)) )
		{
			FileIO.ProjectSave();
		}
		
		// Save As: Ctrl or Apple, with Left Shift, plus S.
		if ( (Input.GetKey(KeyCode.LeftControl) == true) && (Input.GetKey(KeyCode.LeftShift) == true) && (Input.GetKeyDown(KeyCode.S) == true) || (Input.GetKey(KeyCode.LeftApple) == true)  && (Input.GetKey(KeyCode.LeftShift) == true) && (Input.GetKeyDown(KeyCode.S)==true) )
		{
			FileIO.ProjectSaveAs();
		}
		
		// Ctrl/Apple+1 takes a snapshot in the same way as the menu item.
		if ( (Input.GetKey(KeyCode.LeftControl) == true) && (Input.GetKeyDown(KeyCode.Alpha1) == true) || (Input.GetKey(KeyCode.LeftApple) == true) && (Input.GetKeyDown(KeyCode.Alpha1)==true) )
		{
				Toolset.SelectionRefreshClear = true;
				Toolset.SelectionExists = false;
				TakeSnapShot = true;
		}

		// Sets the skin for the bar, the dropdowns and the main button.
		GUI.skin = ProjectSkin;

		int i;
		bool overmenu = false;
		Rect itemsrect;
		float xpos = Offleft;
		
		// Nothing is drawn while the bar is fully hidden above the screen.
		if (TopBarY > -1-TopBarHeight)
		{
		
		// The background spans Offleft plus the current widths of the three titles, so it grows as
		// an open title widens.
		FGUI.Box(new Rect(0,TopBar.y, xpos+TopCurrentWidths[0]+TopCurrentWidths[1]+TopCurrentWidths[2], TopBar.height),string.Empty,"TopBoxBar");

			for (i = 0; i < menulist.Count; i++)
			{
				// Titles go left to right; xpos moves past each title's current width.
				Rect AMenu = new Rect(xpos,TopBar.y,TopCurrentWidths[i],TopBar.height);
				if (FGUI.Button(AMenu,TopContent[i],"ButtonTop")) 
				{
					// Clicking a title opens its dropdown.
					ShowingMenu = i;
				}
				
				// overmenu records that the mouse is over some part of the menu, so the menu stays
				// open for this pass.
				if (AMenu.Contains(Event.current.mousePosition)) 
				{
					overmenu = true;
				}
				
				// Each title is in one of three states: its own dropdown is open, another dropdown
				// is open, or none is.
				if (ShowingMenu > -1)
				{
					if (i == ShowingMenu)
					{
					
						// The open title widens at menuspeed until it is as wide as its widest
						// item. Going from 40 to 150 px takes 1.1 s.
						if (TopCurrentWidths[i] < TopBarWidths[i])
						{
							TopCurrentWidths[i] += menuspeed * Time.deltaTime;
							if (TopCurrentWidths[i] > TopBarWidths[i])
							{
								TopCurrentWidths[i] = TopBarWidths[i];
							}
						}
						// menuarea covers the title and the dropped list together, with a 2 px gap.
						// The whole area counts as hovered, so moving down from the title does not
						// close the menu.
						Rect menuarea = new Rect(xpos , TopBar.y, TopCurrentWidths[i], TopBarHeights[i] + TopBar.height + 2);
						
						// The items sit just below the bar, 2 px down from its height and not from
						// TopBar.y.
						itemsrect = new Rect(xpos, TopBar.height + 2, TopCurrentWidths[i], TopBarHeights[i]);
						if (menuarea.Contains(Event.current.mousePosition)) 
						{
							overmenu = true;
						}
						
						// Both boxes carry the title's tooltip, so the sidebar keeps naming the
						// menu while the mouse is over the list.
						FGUI.Box(menuarea,new GUIContent(string.Empty,TopContent[i].tooltip)); 
						FGUI.Box(itemsrect,new GUIContent(string.Empty,TopContent[i].tooltip),"PanelWindow"); 
						
						int selected = -1;
						// Starting from -1, the grid returns -1 unless an item is clicked in this
						// pass; the item list is one column wide.
						selected = GUI.SelectionGrid(itemsrect, selected, menulist[i], 1);
						
						// A click is handled in the same pass it is detected.
						MenuAction(i,selected);
						
					} 
					else 
					{
						// Titles whose dropdowns are not open shrink back to their own width.
						if (TopCurrentWidths[i] > TopStartWidths[i])
						{
							TopCurrentWidths[i] -= menuspeed * Time.deltaTime;
							if (TopCurrentWidths[i] < TopStartWidths[i])
							{
								TopCurrentWidths[i] = TopStartWidths[i];
							}
						}
						
						// The item area of a shrinking title still counts as hovered.
						itemsrect = new Rect(xpos, TopBar.height + 2, TopCurrentWidths[i], TopBarHeights[i]);
						if (itemsrect.Contains(Event.current.mousePosition)) 
						{
							overmenu = true;
						}
					}				
					
				} else {
					// With no dropdown open, every title shrinks back; the clamp below stops it at
					// its own width.
					if (TopCurrentWidths[i] > TopStartWidths[i])
					{
						TopCurrentWidths[i] -= menuspeed * Time.deltaTime;
					}
					
					// Keeps the title from getting narrower than its measured width.
					if (TopCurrentWidths[i] < TopStartWidths[i])
					{
						TopCurrentWidths[i] = TopStartWidths[i];
					}
					
					itemsrect = new Rect(xpos, TopBar.height + 2, TopCurrentWidths[i], TopBarHeights[i]);
					if (itemsrect.Contains(Event.current.mousePosition)) 
					{
						overmenu = true;
					}
					
				}	
				// Move the x position past this title for the next one.
				xpos += TopCurrentWidths[i];
			}
		}
		
		// While tools are idle and the bar is hidden, the main button raises the bar.
		if (!allinactive && !ProjectMenuUp) {
			if (FGUI.Button(new Rect(0, 0, 80, 80), new GUIContent(string.Empty, "Show Main Menu"), "MainButton")) {
				ProjectMenuUp = true;
		 	}
		} else {
			// Otherwise the button is drawn lit. A click cancels any draw, material pick or group
			// selection and lowers the bar.
			if (FGUI.Button(new Rect(0, 0, 80, 80), new GUIContent(string.Empty, "Main Menu"), "MainButtonOn")) {
				Toolset.CancelDraw = true;
				MaterialEditor.GettingMaterial = false;
				MaterialEditor.SettingMaterial = false;
				Toolset.GroupSelection = false;
				ProjectMenuUp = false;
		 	}
		}
		
		if (ProjectMenuUp)
		{
			// Only while the bar is up does this strip count toward keeping the menu open.
			Rect keepopenstrip = new Rect(0,0,Offleft+TopCurrentWidths[0]+TopCurrentWidths[1]+TopCurrentWidths[2],90); //90 height makes window hide when mouse leaves the menu
			if (keepopenstrip.Contains(Event.current.mousePosition))
			{
				overmenu = true;
			}
		}

		// The close check runs only in the Repaint pass, where GUI.tooltip reflects the hover. If
		// the mouse is over no part of the menu and the tooltip does not contain "Main Menu" (the
		// main button's text), the bar and dropdown close.
		if (Event.current.type == EventType.Repaint && GUI.tooltip.Contains("Main Menu") == false && !overmenu) {
			ProjectMenuUp = false;
			ShowingMenu = -1;
		}
		
		// Reports the hovered tooltip to the sidebar through Toolset.CurrentToolTip.
		if (GUI.tooltip != string.Empty) {
			
			Toolset.CurrentToolTip = GUI.tooltip;
		}
	} 
	
	/// <summary>
	/// Window function for the help sidebar, which shows a one-line command title and, when
	/// expanded, the command and key help.
	/// </summary>
	void ToolTipBox (int windowID)
	{
		// Parses only when LastToolTip differs from what was parsed last time. After parsing,
		// OldLastToolTip holds the parsed title, so the check passes again only when Update brings
		// in a new raw tooltip.
		if ((Toolset.LastToolTip != null) && (Toolset.LastToolTip != Toolset.OldLastToolTip)){
			
			//separate the info
			if (Toolset.LastToolTip.Contains("!")) {
				// Trims and keeps only the text between the first and second "!". "Project Menu
				// !Save Project ^ Saves ... ^ [LCtrl/LApple + S]" becomes "Save Project ^ Saves
				// ... ^ [LCtrl/LApple + S]".
				string[] tipparts = Toolset.LastToolTip.Trim().Split("!".ToCharArray());
				Toolset.LastToolTip = tipparts[1];
			}
			
			// Part 0 is the title, part 1 the command help and part 2, if present, the key help.
			// The save example gives "Save Project ", " Saves ..." and " [LCtrl/LApple + S]".
			if (Toolset.LastToolTip.Contains("^")) {
				string[] tipparts = Toolset.LastToolTip.Trim().Split("^".ToCharArray());
				Toolset.LastToolTip = tipparts[0];
				Toolset.cmdHelp = tipparts[1];
				// A tooltip with a single "^" has no key help.
				if (tipparts.Length > 2) {
					Toolset.keyHelp = tipparts[2];
				} else {
					Toolset.keyHelp = string.Empty;
				}
			} else {
				// A tooltip with no "^" clears both help strings.
				Toolset.cmdHelp = string.Empty;
				Toolset.keyHelp = string.Empty;
			}
			
			// Stores the title just parsed for the change check above.
			Toolset.OldLastToolTip = Toolset.LastToolTip; 
			
		}	
		
		
		// Collapsed layout: a single row with the expand button and the command title.
		if (expandsidebar == false ) 
		{
			// The single | evaluates both operands; the row shows a title if there is a tooltip or
			// the camera is moving.
			if (Toolset.LastToolTip != null | Toolset.CameraMove) {
				GUILayout.BeginHorizontal();
				if (GUILayout.Button(string.Empty,"Expand-None")) {
					// The new height takes effect on the next pass, when OnGUI rebuilds
					// ToolTipRect from sidebarheight.
					sidebarheight = expandedheight;
					expandsidebar = true;
				}
				
				GUILayout.Label("Command:- ");
				GUILayout.FlexibleSpace();
				// While the camera is moving, its label replaces the tooltip title.
				if (Toolset.CameraMove) {
					GUILayout.Label("Camera-Select Controls","LabelRight");
				} else {
					GUILayout.Label(Toolset.LastToolTip,"LabelRight");
				}
				GUILayout.EndHorizontal();	
			} else {
				GUILayout.BeginHorizontal();
				if (GUILayout.Button(string.Empty,"Expand-None")) {
					sidebarheight = expandedheight;
					expandsidebar = true;
				}
				
				GUILayout.Label("Command:- ");
				GUILayout.FlexibleSpace();
				// With no tooltip and no camera move, the row shows the application name.
				GUILayout.Label("SPACE","LabelRight");
				GUILayout.EndHorizontal();	
			}
		} 
		else { //expanded sidebar
		
			
			// Expanded layout: the same title row, followed by help text.
			if ( Toolset.LastToolTip != null | Toolset.CameraMove ) {
				GUILayout.BeginHorizontal();
			
				if (GUILayout.Button(string.Empty,"Expand-Down")) {
					// Collapsing restores the 50 px height.
					sidebarheight = 50;
					expandsidebar = false;
				}
				
				GUILayout.Label("Command:- ");
				GUILayout.FlexibleSpace();
				if (Toolset.CameraMove) {
					GUILayout.Label("Camera-Select Controls","LabelRight");
				} else {
					GUILayout.Label(Toolset.LastToolTip,"LabelRight");
				}
				GUILayout.EndHorizontal();
				
				// While the camera moves, fixed camera and selection key help is shown.
				if (Toolset.CameraMove) {
					
					GUILayout.BeginHorizontal();
					GUILayout.FlexibleSpace();
					GUILayout.Label("[LMB] Rotate, [F] Focus \n [LCtrl + LMB] / [MMB] Pan \n [LAlt + LMB] / [Scrollwheel] Zoom","Command Info");
					GUILayout.EndHorizontal();
					GUILayout.BeginHorizontal();
					GUILayout.FlexibleSpace();
					GUILayout.Label("[Dbl LMB] Select \n [LCtrl + Dbl LMB] Add Select \n [LAlt + Dbl LMB] Deselect \n [Dbl RMB] Deselect All","Key Info");
					GUILayout.EndHorizontal();
				
				} else {							
					
					// Empty help strings hide their rows.
					if (Toolset.cmdHelp.Length > 0) {
						GUILayout.BeginHorizontal();
						GUILayout.FlexibleSpace();
						GUILayout.Label(Toolset.cmdHelp,"Command Info");
						GUILayout.EndHorizontal();
						
					}
					
					// Key help row, shown only when the tooltip had a third part.
					if (Toolset.keyHelp.Length > 0) {
						GUILayout.BeginHorizontal();
						GUILayout.FlexibleSpace();
						GUILayout.Label(Toolset.keyHelp,"Key Info");
						GUILayout.EndHorizontal();
					}
				}
			
				// Pushes the rows to the top of the taller window.
				GUILayout.FlexibleSpace();
			} else {
				GUILayout.BeginHorizontal();
				
				if (GUILayout.Button(string.Empty,"Expand-Down")) {
					sidebarheight = 50;
					expandsidebar = false;
				}
				
				GUILayout.Label("Command:- ");
				GUILayout.FlexibleSpace();
				// Expanded with no tooltip, the title row shows the project name.
				GUILayout.Label("Space Project","LabelRight");
				GUILayout.EndHorizontal();	
			}
		}
		 
	} 
	
	/// <summary>
	/// Draws the sub-tool icons of SubTools[toolindx] in SectionDrawTools. It returns true only in
	/// a pass where an enabled icon was clicked, and in that case SectionTool already holds the
	/// icon's index.
	/// </summary>
	bool DrawSectionTools (int toolindx)
	{
		// Becomes true in this call only when an enabled icon is clicked.
		bool toolpicked = false;
		int i;
		int xcount = 0;
		
		float xpos = SectionDrawTools.x; 
		float ypos = SectionDrawTools.y;
		// Right edge of a row. With buttonswide 1 and 32 px icons it is SectionDrawTools.x + 32.
		float szpos = SectionDrawTools.x + (SubTools[toolindx].buttonswide * SectionToolIcnWidth);
		
		// One icon per entry in the section's Content array.
		for (i = 0; i < SubTools[toolindx].Content.Length ; i++)
		{
			
			// While idle, each icon uses its "-Off" style and a click picks it.
			if (!allinactive) 
			{
				if (GUI.Button(new Rect(xpos, ypos, SectionToolIcnWidth , SectionToolIcnWidth), SubTools[toolindx].Content[i], SubTools[toolindx].Style[i] + "-Off"))
				{
					SectionTool = i;
					toolpicked = true;
				}
			}
			else 
			{
				// While busy, the chosen icon is shown "-On" and cannot be clicked.
				if (i == SectionTool)
				{
					GUI.Button(new Rect(xpos, ypos, SectionToolIcnWidth , SectionToolIcnWidth), SubTools[toolindx].Content[i], SubTools[toolindx].Style[i] + "-On");
				}
				else
				{
					// The other icons are shown "-D", and clicking one cancels the current
					// operation instead of starting another.
					if (GUI.Button(new Rect(xpos, ypos, SectionToolIcnWidth , SectionToolIcnWidth), SubTools[toolindx].Content[i], SubTools[toolindx].Style[i] + "-D"))
					{
						Toolset.CancelDraw = true;
						MaterialEditor.GettingMaterial = false;
						MaterialEditor.SettingMaterial = false;
						Toolset.GroupSelection = false;
					}
				}
			}
			
			// Wraps to a new row when the next icon would reach szpos. With one icon per row,
			// every icon goes to the next row, so they stack downward 32 px apart.
			if (xpos + SectionToolIcnWidth >= szpos)
			{
				ypos += SectionToolIcnWidth;
				xpos = SectionDrawTools.x;
				xcount = 0;
			}
			else 
			{
				xpos += SectionToolIcnWidth;
				xcount += 1;
			}
		}
		
		// The caller switches on SectionTool only when this is true.
		return toolpicked;
		
	}
	
	/// <summary>
	/// Window function for the drawing toolbox: four section buttons in a column, with the
	/// sub-tools of the open section beside them. A sub-tool click sets Drawing, DrawMethod,
	/// DrawPrefabNo and CursorType, and the drawing code reads those to start the draw.
	/// </summary>
	void DrawToolBox (int windowID) 
	{
		float xpos, ypos;
		
		float butwidth = 32;
		float butheight = 32;
		
		float gapwidth = 15; //width of the section divider
		float initial_y = 40; //height of first button
		

		// iter is the index of the section block being drawn; it matches DrawSection and the
		// SubTools index.
		int iter = 0; // how many tool sections we have
		xpos = 5;
		ypos = initial_y;
		
		// With these values the area starts at x 52 (5+32+15) and y 40, is 46 px wide and is 80 px
		// shorter than the window: 220 for the default 300.
		SectionDrawTools = new Rect(xpos+butwidth+gapwidth,initial_y,DrawingToolWidth-xpos-butwidth-gapwidth,DrawingToolBox.height-initial_y-initial_y);
		
		// Heading for the open section.
		switch (DrawSection) {
			case (0):
				FGUI.Label(new Rect(5,23,DrawingToolWidth-(xpos),30),"Venue Tools", "Section");
				break;
			case (1):
				FGUI.Label(new Rect(5,23,DrawingToolWidth-(xpos),30),"Set Tools", "Section");
				break;
			case (2):
				FGUI.Label(new Rect(5,23,DrawingToolWidth-(xpos),30),"Lighting Tools", "Section");
				break;
			case (3):
				FGUI.Label(new Rect(5,23,DrawingToolWidth-(xpos),30),"Figure Tools", "Section");
				break;
		}
		
		// Each section block does the same three things. While idle, the open section shows its ON
		// style and the others can be clicked to open. While busy, every section shows Disabled
		// and a click cancels.
		if (!allinactive) 
		{
			// The open section's ON button has no action.
			if (DrawSection == iter)
			{
				GUI.Button(new Rect(xpos,ypos,butwidth,butheight), new GUIContent(string.Empty,"Venue Tools ^ Click to display venue specific creation tools"), "Venue ON");
			} 
			else 
			{
				if (GUI.Button(new Rect(xpos,ypos,butwidth,butheight), new GUIContent(string.Empty,"Venue Tools ^ Click to display venue specific creation tools"), "Venue Off")) 
				{
					// Switching section clears the chosen sub-tool.
					DrawSection = iter;
					DrawingToolWidth = 98;
					SectionTool = -1;
				}
			}
		} else {
			// Cancelling from a disabled button also resets the cursor to type 0.
			if(GUI.Button(new Rect(xpos,ypos,butwidth,butheight), new GUIContent(string.Empty,"Venue Tools ^ Click to display venue specific creation tools"), "Venue Disabled")) 
			{
				Toolset.CancelDraw = true;
				MaterialEditor.GettingMaterial = false;
				MaterialEditor.SettingMaterial = false;
				Toolset.GroupSelection = false;
				Toolset.CursorType = 0;
			}
		}
		// Only the open section draws and handles its sub-tools.
		if (DrawSection == iter) //process this tools buttons
		{
			// Runs only in the pass where a sub-tool is clicked. Setting Drawing makes allinactive
			// true on the next pass, which disables the rest of the toolboxes.
			if (DrawSectionTools(iter))
			{
				switch (SectionTool)
				{
					case 0:
						Toolset.SelectionRefreshClear = true;
						// Venue outline and stage use DrawMethod 1 (the point-by-point outline).
						// Seating, steps and box stage use DrawMethod 0 with prefabs 1, 2 and 0.
						Toolset.Drawing = true; Toolset.DrawMethod = 1; Toolset.DrawPrefabNo = 4; //corner wall
						Toolset.CursorType = 1;
						break;
					case 1:
						Toolset.SelectionRefreshClear = true;
						Toolset.Drawing = true; Toolset.DrawMethod = 1; Toolset.DrawPrefabNo = 3; //corner prism
						Toolset.CursorType = 1;
						break;
					case 2:
						Toolset.SelectionRefreshClear = true;
						Toolset.Drawing = true; Toolset.DrawMethod = 0; Toolset.DrawPrefabNo = 1;
						Toolset.CursorType = 1;
						break;
					case 3:
						Toolset.SelectionRefreshClear = true;
						Toolset.Drawing = true; Toolset.DrawMethod = 0; Toolset.DrawPrefabNo = 2;
						Toolset.CursorType = 1;
						break;
					case 4:
						Toolset.SelectionRefreshClear = true;
						Toolset.Drawing = true; Toolset.DrawMethod = 0; Toolset.DrawPrefabNo = 0; //cube
						Toolset.CursorType = 1;
						break;
				}
			}
		}
		
		
		// Next section button goes one button height lower.
		ypos += butheight;
		// Move on to the next section index.
		iter += 1;
		
		
		if (!allinactive) 
		{
			if (DrawSection == iter)
			{
				GUI.Button(new Rect(xpos,ypos,butwidth,butheight), new GUIContent(string.Empty,"Set Tools ^ Click to display set specific creation tools"), "Set ON");
			} 
			else 
			{
				if (GUI.Button(new Rect(xpos,ypos,butwidth,butheight), new GUIContent(string.Empty,"Set Tools ^ Click to display set specific creation tools"), "Set Off")) 
				{
					DrawSection = iter;
					DrawingToolWidth = 98;
					SectionTool = -1;
				}
			}
		} else {
			if(GUI.Button(new Rect(xpos,ypos,butwidth,butheight), new GUIContent(string.Empty,"Set Tools ^ Click to display set specific creation tools"), "Set Disabled")) 
			{
				Toolset.CancelDraw = true;
				MaterialEditor.GettingMaterial = false;
				MaterialEditor.SettingMaterial = false;
				Toolset.GroupSelection = false;
				Toolset.CursorType = 0;
			}
		}
		if (DrawSection == iter) //process this tools buttons
		{
			if (DrawSectionTools(iter))
			{
				switch (SectionTool)
				{
					case 0:
						Toolset.SelectionRefreshClear = true;
						// Set tools: canvas box and sphere, both drawn with DrawMethod 0.
						Toolset.Drawing = true; Toolset.DrawMethod = 0; Toolset.DrawPrefabNo = 10; //box
						Toolset.CursorType = 1;
						break;
					case 1:
						Toolset.SelectionRefreshClear = true;
						Toolset.Drawing = true; Toolset.DrawMethod = 0; Toolset.DrawPrefabNo = 11; //sphere
						Toolset.CursorType = 1;
						break;
				}
			}
		}
		
		
		ypos += butheight;
		iter += 1;
		
		
		
		
		if (!allinactive) 
		{
			if (DrawSection == iter)
			{
				GUI.Button(new Rect(xpos,ypos,butwidth,butheight), new GUIContent(string.Empty,"Lighting Tools ^ Click to display lighting specific creation tools"), "Lighting ON");
			} 
			else 
			{
				if (GUI.Button(new Rect(xpos,ypos,butwidth,butheight), new GUIContent(string.Empty,"Lighting Tools ^ Click to display lighting specific creation tools"), "Lighting Off")) 
				{
					DrawSection = iter;
					DrawingToolWidth = 98;
					SectionTool = -1;
				}
			}
		} else {
			if(GUI.Button(new Rect(xpos,ypos,butwidth,butheight), new GUIContent(string.Empty,"Lighting Tools ^ Click to display lighting specific creation tools"), "Lighting Disabled")) 
			{
				Toolset.CancelDraw = true;
				MaterialEditor.GettingMaterial = false;
				MaterialEditor.SettingMaterial = false;
				Toolset.GroupSelection = false;
				Toolset.CursorType = 0;
			}
		}
		if (DrawSection == iter) //process this tools buttons
		{
			if (DrawSectionTools(iter))
			{
				switch (SectionTool)
				{
					case 0:
						Toolset.SelectionRefreshClear = true;
						// The four light types use DrawMethod 2 with prefabs 5 to 8; the lighting
						// bar below uses DrawMethod 6.
						Toolset.Drawing = true; Toolset.DrawMethod = 2; Toolset.DrawPrefabNo = 5; //profile
						Toolset.CursorType = 1;
						break;
					case 1:
						Toolset.SelectionRefreshClear = true;
						Toolset.Drawing = true; Toolset.DrawMethod = 2; Toolset.DrawPrefabNo = 6; //fresnel
						Toolset.CursorType = 1;
						break;
					case 2:
						Toolset.SelectionRefreshClear = true;
						Toolset.Drawing = true; Toolset.DrawMethod = 2; Toolset.DrawPrefabNo = 7; //flood
						Toolset.CursorType = 1;
						break;
					case 3:
						Toolset.SelectionRefreshClear = true;
						Toolset.Drawing = true; Toolset.DrawMethod = 2; Toolset.DrawPrefabNo = 8; //parcan
						Toolset.CursorType = 1;
						break;
					case 4:
						Toolset.SelectionRefreshClear = true;
						Toolset.Drawing = true; Toolset.DrawMethod = 6; Toolset.DrawPrefabNo = 13; //lighting bar						
						Toolset.CursorType = 1;
						break;
				}
			}
		}
		
		ypos += butheight;
		iter += 1;
		
		
		
		if (!allinactive) 
		{
			if (DrawSection == iter)
			{
				GUI.Button(new Rect(xpos,ypos,butwidth,butheight), new GUIContent(string.Empty,"Figure Tools ^ Click to display figure specific creation tools"), "FigureT ON");
			} 
			else 
			{
				if (GUI.Button(new Rect(xpos,ypos,butwidth,butheight), new GUIContent(string.Empty,"Figure Tools ^ Click to display figure specific creation tools"), "FigureT Off")) 
				{
					DrawSection = iter;
					DrawingToolWidth = 98;
					SectionTool = -1;
				}
			}
		} else {
			if(GUI.Button(new Rect(xpos,ypos,butwidth,butheight), new GUIContent(string.Empty,"Figure Tools ^ Click to display lighting specific creation tools"), "FigureT Disabled")) 
			{
				Toolset.CancelDraw = true;
				MaterialEditor.GettingMaterial = false;
				MaterialEditor.SettingMaterial = false;
				Toolset.GroupSelection = false;
				Toolset.CursorType = 0;
			}
		}
		if (DrawSection == iter) //process this tools buttons
		{
			if (DrawSectionTools(iter))
			{
				switch (SectionTool)
				{
					case 0:
						Toolset.SelectionRefreshClear = true;
						// A figure is placed with DrawMethod 2, prefab 12.
						Toolset.Drawing = true; Toolset.DrawMethod = 2; Toolset.DrawPrefabNo = 12; //figure
						Toolset.CursorType = 1;
						break;

				}
			}
		}
		
		ypos += butheight;
		
		
		// Divider between the section buttons and the sub-tool area: x 37, width 15, the same gap
		// used to compute SectionDrawTools.
		GUI.Label(new Rect(xpos+butwidth,initial_y,gapwidth,DrawingToolBox.height-initial_y-16),new GUIContent(string.Empty,string.Empty),"Divider");

		
		// Reports this window's tooltip to the sidebar.
		if (GUI.tooltip != string.Empty) {
			
			Toolset.CurrentToolTip = GUI.tooltip;
		}
		
	} 
	
	
	/// <summary>
	/// Window function shown while walking; its one button ends the walk.
	/// </summary>
	void WalkToolBox (int windowID) 
	{	
		
		GUI.skin = TransformToolBoxSkin;
		
		//data collection
		float xpos = 0;
		// The button size comes from the fixed size of the PlaceOn style.
		float butwidth = GUI.skin.GetStyle("PlaceOn").fixedWidth;
		float buthi = GUI.skin.GetStyle("PlaceOn").fixedHeight;
		
		//WALK PLACE
		if (GUI.Button(new Rect(xpos, 0, butwidth, buthi),new GUIContent(string.Empty,"Return To Scene View"),"PlaceOn")) 
		{
			// Stops walking, removes the walker object and turns this camera back on.
			Toolset.walking = false;
			// The walker object is destroyed on the way out of the walk.
			Destroy(Toolset.walker);
			camera.enabled=true;
			
			//restore hidden gizmos
			FileIO.ProjectGO.BroadcastMessage("ToggleGizmos",SendMessageOptions.DontRequireReceiver);
			foreach (GameObject gobj in Toolset.HideGizmoNSTs) {
				gobj.renderer.enabled = true;
			}
			
			// The same gizmo broadcasts and renderer changes as in LateUpdate bring the scene view
			// back to normal.
			FileIO.ProjectGO.BroadcastMessage("ToggleFigureGizmos",SendMessageOptions.DontRequireReceiver);
		}	
		
		// Reports this window's tooltip to the sidebar.
		if (GUI.tooltip != string.Empty) {
			
			Toolset.CurrentToolTip = GUI.tooltip;
		}
		
	} 
	
	/// <summary>
	/// Window function for the bottom toolbox. Buttons go left to right, and xpos moves by each
	/// style's fixedWidth. Most tools have an active style, an On style and a disabled X style, and
	/// clicking a disabled one cancels the current operation.
	/// </summary>
	void TransToolBox (int windowID) 
	{	
		
		GUI.skin = TransformToolBoxSkin;
		
		//data collection
		float xpos = 0;
		// Sizes come from the fixed sizes of the skin's styles, so the layout follows the skin.
		float butwidth = GUI.skin.GetStyle("Undo").fixedWidth;
		float buthi = GUI.skin.GetStyle("Undo").fixedHeight;
		
		//UNDO
		if (UndoClass.isUndo && !allinactive)
		{
			// The undo shortcut fires on key release, and a menu request arrives through
			// Toolset.MenuUndo. Both are handled here, so they only work while this toolbox is
			// drawn. The shortcuts are read in the Repaint pass alone: OnGUI runs several times a frame.
			if (GUI.Button(new Rect(xpos, 0, butwidth , buthi),new GUIContent(string.Empty,"Undo ^ Undo your last action ^ [LCtrl/LApple + Z]"),"Undo") || (Event.current.type == EventType.Repaint && ((Input.GetKey(KeyCode.LeftControl) == true) && (Input.GetKeyUp(KeyCode.Z) == true) || ((Input.GetKey(KeyCode.LeftApple) == true) && (Input.GetKeyUp(KeyCode.Z)==true)))) || Toolset.MenuUndo)
			{
				// Clears the menu request once the undo has run.
				UndoClass.Undo();
				Toolset.MenuUndo = false;
			}
		} 
		else 
		{
			// With no undo available or while busy, the greyed button cancels the current
			// operation.
			if (GUI.Button(new Rect(xpos, 0, butwidth, buthi),new GUIContent(string.Empty,"Undo ^ Undo your last action ^ [LCtrl/LApple + Z]"),"XUndo"))
			{
				Toolset.CancelDraw = true;
				MaterialEditor.GettingMaterial = false;
				MaterialEditor.SettingMaterial = false;
				Toolset.GroupSelection = false;
			}
		}
		
		// Advance past the undo button.
		xpos += butwidth;
		
		//REDO
		butwidth = GUI.skin.GetStyle("Redo").fixedWidth;
		buthi = GUI.skin.GetStyle("Redo").fixedHeight;
						
		if (UndoClass.isRedo && !allinactive)
		{
			// Redo fires on a click, on release of Ctrl+Y or Apple+Shift+Z during Repaint, or on a
			// menu request.
			if (GUI.Button(new Rect(xpos, 0, butwidth , buthi),new GUIContent(string.Empty,"Redo ^ Redo your last action ^ [LCtrl + Y] / [LApple + LShift + Z]"),"Redo") || (Event.current.type == EventType.Repaint && (((Input.GetKey(KeyCode.LeftControl) == true) && (Input.GetKeyUp(KeyCode.Y) == true)) || ((Input.GetKey(KeyCode.LeftApple) == true) && (Input.GetKey(KeyCode.LeftShift) == true) && (Input.GetKeyUp(KeyCode.Z)==true)))) || Toolset.MenuRedo) 
			{
				UndoClass.Redo();
				Toolset.MenuRedo = false;
			}
		} 
		else 
		{
			if (GUI.Button(new Rect(xpos, 0, butwidth, buthi),new GUIContent(string.Empty,"Redo ^ Redo your last action ^ [LCtrl + Y] / [LApple + LShift + Z]"),"XRedo")) 
			{
				Toolset.CancelDraw = true;
				MaterialEditor.GettingMaterial = false;
				MaterialEditor.SettingMaterial = false;
				Toolset.GroupSelection = false;
			}
		} 
		
		xpos += butwidth;
		
		//divider
		butwidth = GUI.skin.GetStyle("Divider").fixedWidth;
		// Dividers take Undo's height, so every divider is as tall as the undo button.
		buthi = GUI.skin.GetStyle("Undo").fixedHeight;
		
		GUI.Label(new Rect(xpos,0,butwidth,buthi),new GUIContent(string.Empty,string.Empty),"Divider");
		
		xpos += butwidth;
		
		//PLACE 
		butwidth = GUI.skin.GetStyle("Place").fixedWidth;
		buthi = GUI.skin.GetStyle("Place").fixedHeight;
		
		if (!allinactive) 
		{
			// Walkthrough closes the material windows first and then starts a draw with DrawMethod
			// 3 and prefab 9.
			if (GUI.Button(new Rect(xpos, 0, butwidth, buthi),new GUIContent(string.Empty,"Walkthrough ^ Double click on a surface to position yourself in the scene and begin your walkthrough. \n Navigate using :- ^ [mouse] Controls view direction \n [W,A,S,D] or [Arrow keys] Controls movement "),"Place")) 
			{
				MaterialEditor.EditorScript.CloseME();
				MaterialEditor.EditorScript.CloseMat();
				Toolset.SelectionRefreshClear = true;
				// These settings start the draw in which the user picks where the walkthrough
				// begins.
				Toolset.Drawing = true; Toolset.DrawMethod = 3; Toolset.DrawPrefabNo = 9; //figure
				Toolset.CursorType = 1;
			}
		} 
		else 
		{
			if (GUI.Button(new Rect(xpos, 0, butwidth, buthi),new GUIContent(string.Empty,"Walkthrough ^ Double click on a surface to position yourself in the scene and  begin your walkthrough. \n Navigate using :- ^ [mouse] Controls view direction \n [W,A,S,D] or [Arrow keys] Controls movement "),"XPlace")) 
			{
				Toolset.CancelDraw = true;
				MaterialEditor.GettingMaterial = false;
				MaterialEditor.SettingMaterial = false;
				Toolset.GroupSelection = false;				
			}
		} 
		
		xpos += butwidth;
		
		//divider
		butwidth = GUI.skin.GetStyle("Divider").fixedWidth;
		buthi = GUI.skin.GetStyle("Undo").fixedHeight;
		
		GUI.Label(new Rect(xpos,0,butwidth,buthi),new GUIContent(string.Empty,string.Empty),"Divider");
		
		xpos += butwidth;
		
		
		//GROUPSEL
		butwidth = GUI.skin.GetStyle("GSelect").fixedWidth;
		buthi = GUI.skin.GetStyle("GSelect").fixedHeight;
		
		if (!allinactive) 
		{
			if (GUI.Button(new Rect(xpos, 0, butwidth, buthi),new GUIContent(string.Empty,"Group Select (Off)  ^ Click and drag to select objects \n Encompassed items will be selected"),"GSelect"))
			{
				// Group select starts a rectangle draw with DrawMethod 4 and sets GroupSelection.
				Toolset.Drawing = true; Toolset.DrawMethod = 4; Toolset.GroupSelection = true; Toolset.DrawPrefabNo = 0;	
				Toolset.CursorType = 1;
			}
		} 
		else 
		{
			// While busy, the button shows GSelectOn if group selection is the operation in
			// progress; either busy variant cancels when clicked.
			if (Toolset.GroupSelection)
			{
				if (GUI.Button(new Rect(xpos, 0, butwidth, buthi),new GUIContent(string.Empty,"Group Select (On) ^ Click and drag to select objects \n Encompassed items will be selected"),"GSelectOn"))
				{
					Toolset.CancelDraw = true;
					Toolset.GroupSelection = false;
					MaterialEditor.GettingMaterial = false;
					MaterialEditor.SettingMaterial = false;
				}
			}	
			else 
			{
				if (GUI.Button(new Rect(xpos, 0, butwidth, buthi),new GUIContent(string.Empty,"Group Select ^ Click and drag to select objects \n Encompassed items will be selected"),"XGSelect"))
				{
					Toolset.CancelDraw = true;
					Toolset.GroupSelection = false;
					MaterialEditor.GettingMaterial = false;
					MaterialEditor.SettingMaterial = false;
				}
			}
			
			
		} 
		xpos += butwidth;
		
		//divider
		butwidth = GUI.skin.GetStyle("Divider").fixedWidth;
		buthi = GUI.skin.GetStyle("Undo").fixedHeight;
		
		GUI.Label(new Rect(xpos,0,butwidth,buthi),new GUIContent(string.Empty,string.Empty),"Divider");
		xpos += butwidth;
		
		//MOVE
		butwidth = GUI.skin.GetStyle("Move").fixedWidth;
		buthi = GUI.skin.GetStyle("Move").fixedHeight;
		
		// Move can be chosen only when another transform mode is set. A TransformMethod of 0 greys
		// out all three. F2 is read with GetKey, so holding it also selects Move.
		if ((Toolset.TransformMethod != 1) && !allinactive && Toolset.TransformMethod != 0) 
		{
			if (GUI.Button(new Rect(xpos, 0, butwidth, buthi),new GUIContent(string.Empty,"Move ^ Drag gizmo to move object \n  Drag arcs to constrain movement to plane \n Drag axis arrows - constrains movement to axis ^ [F2]"),"Move") || Input.GetKey(KeyCode.F2))
			{
				Toolset.TransformMethod = 1;
			}

		} 
		else if ((Toolset.TransformMethod == 1) && !allinactive)
		{
			// The On style of the current mode has no action.
			GUI.Button(new Rect(xpos, 0, butwidth, buthi),new GUIContent(string.Empty,"Move ^ Drag gizmo to move object \n  Drag arcs to constrain movement to plane \n Drag axis arrows - constrains movement to axis ^ [F2]"),"MoveOn");
		} 
		else 
		{
			if (GUI.Button(new Rect(xpos, 0, butwidth, buthi),new GUIContent(string.Empty,"Move ^ Drag gizmo to move object \n  Drag arcs to constrain movement to plane \n Drag axis arrows - constrains movement to axis ^ [F2]"),"XMove")) 
			{
				Toolset.CancelDraw = true;
				Toolset.GroupSelection = false;
				MaterialEditor.GettingMaterial = false;
				MaterialEditor.SettingMaterial = false;
			}
		} 
		
		xpos += butwidth;
		
		//ROTATE
		butwidth = GUI.skin.GetStyle("Rotate").fixedWidth;
		buthi = GUI.skin.GetStyle("Rotate").fixedHeight;
		
		// Rotate follows the same rules as Move, with mode 2 and F3.
		if ((Toolset.TransformMethod != 2) && !allinactive && Toolset.TransformMethod != 0) 
		{
			if (GUI.Button(new Rect(xpos, 0, butwidth, buthi),new GUIContent(string.Empty,"Rotate ^ Drag gizmo to rotate objects \n Drag centre - constrains rotation to view \n Drag axis arrows - constrains rotation to axis ^ [F3]"),"Rotate") || Input.GetKey(KeyCode.F3))
			{
				Toolset.TransformMethod = 2;
			}
		} 
		else if ((Toolset.TransformMethod == 2) && !allinactive)
		{
			GUI.Button(new Rect(xpos, 0, butwidth, buthi),new GUIContent(string.Empty,"Rotate ^ Drag gizmo to rotate objects \n Drag centre - constrains rotation to view \n Drag axis arrows - constrains rotation to axis ^ [F3]"),"RotateOn");
		} 
		else 
		{
			if (GUI.Button(new Rect(xpos, 0, butwidth, buthi),new GUIContent(string.Empty,"Rotate ^ Drag gizmo to rotate objects \n Drag centre - constrains rotation to view \n Drag axis arrows - constrains rotation to axis ^ [F3]"),"XRotate")) 
			{
				Toolset.CancelDraw = true;
				Toolset.GroupSelection = false;
				MaterialEditor.GettingMaterial = false;
				MaterialEditor.SettingMaterial = false;
			}
		} 
		
		xpos += butwidth;
		
		//SCALE
		butwidth = GUI.skin.GetStyle("Scale").fixedWidth;
		buthi = GUI.skin.GetStyle("Scale").fixedHeight;
		
		// Scale follows the same rules, with mode 3 and F4.
		if ((Toolset.TransformMethod != 3) && !allinactive && Toolset.TransformMethod != 0) 
		{
			if (GUI.Button(new Rect(xpos, 0, butwidth, buthi),new GUIContent(string.Empty,"Scale ^ Drag gizmo to scale objects \n Drag  centre cube to scale uniformly \n Drag arcs to constrain scale to plane \n Drag axis arrows - constrains scale to axis ^ [F4]"),"Scale") || Input.GetKey(KeyCode.F4))
			{
				Toolset.TransformMethod = 3;
			}
		} 
		else if ((Toolset.TransformMethod == 3) && !allinactive)
		{
			GUI.Button(new Rect(xpos, 0, butwidth, buthi),new GUIContent(string.Empty,"Scale ^ Drag gizmo to scale objects \n Drag  centre cube to scale uniformly \n Drag arcs to constrain scale to plane \n Drag axis arrows - constrains scale to axis ^ [F4]"),"ScaleOn");
		} 
		else 
		{
			if (GUI.Button(new Rect(xpos, 0, butwidth, buthi),new GUIContent(string.Empty,"Scale ^ Drag gizmo to scale objects \n Drag  centre cube to scale uniformly \n Drag arcs to constrain scale to plane \n Drag axis arrows - constrains scale to axis ^ [F4]"),"XScale")) 
			{
				Toolset.CancelDraw = true;
				Toolset.GroupSelection = false;
				MaterialEditor.GettingMaterial = false;
				MaterialEditor.SettingMaterial = false;
			}
		} 
		
		xpos += butwidth;

		//GLOBAL MOVE
		butwidth = GUI.skin.GetStyle("GlobalMove").fixedWidth;
		buthi = GUI.skin.GetStyle("GlobalMove").fixedHeight;
		
		// While busy, the Local button is drawn whatever the setting, and clicking it sets
		// TransformWorld to true.
		if (Toolset.TransformWorld && !allinactive) 
		{
			if (GUI.Button(new Rect(xpos, 0, butwidth, buthi),new GUIContent(string.Empty,"World Transform ^ Set coordinate system to world \n All transforms are now relative to the global coordinate system. The global axes are displayed in the lower-left corner of the screen "),"GlobalMove"))
			{
				Toolset.TransformWorld = false;
			}
		} 
		else 
		{
			// Shown when transforms are local or tools are busy; a click switches to world
			// coordinates.
			if (GUI.Button(new Rect(xpos, 0, butwidth, buthi),new GUIContent(string.Empty,"Local Transform ^ Set coordinate system to local \n All transforms are now relative to the object’s pivot point "),"LocalMove"))
			{
				Toolset.TransformWorld = true;
			}
		} 
		
		xpos += butwidth;
		
		//divider
		butwidth = GUI.skin.GetStyle("Divider").fixedWidth;
		buthi = GUI.skin.GetStyle("Undo").fixedHeight;
		
		GUI.Label(new Rect(xpos,0,butwidth,buthi),new GUIContent(string.Empty,string.Empty),"Divider");
		
		xpos += butwidth;
		
		//SNAP
		butwidth = GUI.skin.GetStyle("Snap").fixedWidth;
		buthi = GUI.skin.GetStyle("Snap").fixedHeight;
		
		// ignoreshortcuts is true only while tools are busy with something other than drawing. Then the
		// snap button is greyed and its shortcut is ignored. The shortcut toggles once per key press,
		// in the Repaint pass alone: OnGUI runs several times a frame.
		bool ignoreshortcuts = true; //do we ignore the shortcuts?
		if (!allinactive) 
		{
			ignoreshortcuts = false;
		} 
		else 
		{
			if (Toolset.Drawing){
				ignoreshortcuts = false;
			} else {
				ignoreshortcuts = true;
			}		
		}
		
		
		// Toggling snap also updates SnapStatus, the text form of the setting.
		if (!Toolset.SnapOn && ignoreshortcuts==false) 
		{
			if (GUI.Button(new Rect(xpos, 0, butwidth, buthi),new GUIContent(string.Empty,"Snap (Off) ^ Forces cursor to snap to a grid (world or local) , corners of another object or collision with object ^ [Lctrl + ;] \n See Transform Window for settings"),"Snap") || (Event.current.type == EventType.Repaint && Input.GetKey(KeyCode.LeftControl) && Input.GetKeyDown(KeyCode.Semicolon)))
			{
				Toolset.SnapOn = true;
				Toolset.SnapStatus = "Enabled";
			}
		} 
		else if (Toolset.SnapOn && ignoreshortcuts==false) 
		{
			if (GUI.Button(new Rect(xpos, 0, butwidth, buthi),new GUIContent(string.Empty,"Snap (On) ^ Forces cursor to snap to a grid (world or local) , corners of another object or collision with object ^ [Lctrl + ;] \n See Transform Window for settings"),"SnapOn")  || (Event.current.type == EventType.Repaint && Input.GetKey(KeyCode.LeftControl) && Input.GetKeyDown(KeyCode.Semicolon)))
			{
				Toolset.SnapOn = false;
				Toolset.SnapStatus = "Disabled";
			}
		} 
		else 
		{
			// Greyed snap button with no action.
			GUI.Button(new Rect(xpos, 0, butwidth, buthi),new GUIContent(string.Empty,"Snap ^ Forces cursor to snap to a grid (world or local) , corners of another object or collision with object ^ [Lctrl + ;] \n See Transform Window for settings"),"XSnap") ;
		} 
		
		xpos += butwidth;
		
		//divider
		butwidth = GUI.skin.GetStyle("Divider").fixedWidth;
		buthi = GUI.skin.GetStyle("Undo").fixedHeight;
		
		GUI.Label(new Rect(xpos,0,butwidth,buthi),new GUIContent(string.Empty,string.Empty),"Divider");
		
		xpos += butwidth;
		
		//Global (house) light
		butwidth = GUI.skin.GetStyle("GlobalLight").fixedWidth;
		buthi = GUI.skin.GetStyle("GlobalLight").fixedHeight;
		
		// House lights toggle between mode 0 (on) and 1 (off). With any other mode no button is
		// drawn.
		switch (Toolset.WorkingLightMode) 
		{
			case (0):
				if (GUI.Button(new Rect(xpos, 0, butwidth, buthi),new GUIContent(string.Empty,"House Lights (On) ^ Turns off default lights "),"GlobalLight"))
				{
					Toolset.WorkingLightMode = 1;
				}
				break;
			case (1):
				if (GUI.Button(new Rect(xpos, 0, butwidth, buthi),new GUIContent(string.Empty,"House Lights (Off) ^ Turns on default lights "),"GlobalLightOff"))
				{
					Toolset.WorkingLightMode = 0;
				}
				break;
		}
		// Applied on every pass, so the lights follow WorkingLightMode even when it is changed
		// elsewhere.
		foreach (Light dlight in DefaultLights)
		{
			dlight.enabled = (Toolset.WorkingLightMode == 0);
		}

		xpos += butwidth;
		
		//divider
		butwidth = GUI.skin.GetStyle("Divider").fixedWidth;
		buthi = GUI.skin.GetStyle("Undo").fixedHeight;
		
		GUI.Label(new Rect(xpos,0,butwidth,buthi),new GUIContent(string.Empty,string.Empty),"Divider");
		
		xpos += butwidth;
		
		
		
		//Material Editor Window open/close
		butwidth = GUI.skin.GetStyle("MaterialEdit").fixedWidth;
		buthi = GUI.skin.GetStyle("MaterialEdit").fixedHeight;
		
		// The Material Selector stays usable during the material tools (DrawMethod 5), not only
		// while idle.
		if (!allinactive || (Toolset.DrawMethod==5)) 
		{
			if (MaterialEditor.Showing)
			{
				if (GUI.Button(new Rect(xpos, 0, butwidth, buthi),new GUIContent(string.Empty,"Material Selector (On) ^ Closes the Material Selector window \n Contains all the materials present in the scene \n Double-clicking a material summons the Material Editor window "),"MaterialEditOn")) 
				{
					MaterialEditor.EditorScript.CloseME();
				}
			} 
			else 
			{
				if (GUI.Button(new Rect(xpos, 0, butwidth, buthi),new GUIContent(string.Empty,"Material Selector (Off) ^ Opens the Material Selector window \n Contains all the materials present in the scene \n Double-clicking a material summons the Material Editor window "),"MaterialEdit")) 
				{
					MaterialEditor.ShowME();
				}
			}
		} 
		else 
		{
			GUI.Button(new Rect(xpos, 0, butwidth, buthi),new GUIContent(string.Empty,"Material Selector ^ Operates the Material Selector window \n Contains all the materials present in the scene \n Double-clicking a material summons the Material Editor window "),"MaterialEditOff");
		} 
		
		xpos += butwidth;
		
		//Material Eye dropper
		butwidth = GUI.skin.GetStyle("PickMaterial").fixedWidth;
		buthi = GUI.skin.GetStyle("PickMaterial").fixedHeight;
		
		// The eye dropper can be picked while idle, or while the paint brush is active. It
		// refreshes the images, then starts DrawMethod 5 with GettingMaterial and cursor type 3.
		if (!allinactive || ((Toolset.DrawMethod == 5) && MaterialEditor.SettingMaterial))
		{
			
			if (!MaterialEditor.GettingMaterial && GUI.Button(new Rect(xpos, 0, butwidth, buthi),new GUIContent(string.Empty,"Get Material (Off) ^ Selects an in scene object material \n Click on an object to select its material ^ * for figure materials see figure window"),"PickMaterial")) 
			{
				MaterialEditor.SyncImages();
				Toolset.SelectionRefreshClear = true;
				Toolset.Drawing = true; Toolset.DrawMethod = 5; MaterialEditor.GettingMaterial = true; MaterialEditor.SettingMaterial = false; Toolset.DrawPrefabNo = 0;
				Toolset.CursorType = 3;
			} 
		} 
		else if ((Toolset.DrawMethod==5) && MaterialEditor.GettingMaterial) 
		{
			if (GUI.Button(new Rect(xpos, 0, butwidth, buthi),new GUIContent(string.Empty,"Get Material (On) ^ Selects an in scene object material \n Click on an object to select its material ^ * for figure materials see figure settings window"),"PickMaterialOn")) 
			{
				// Clicking the lit eye dropper cancels it.
				Toolset.CancelDraw = true; MaterialEditor.GettingMaterial = false;
			}
		}
		else 
		{
			GUI.Button(new Rect(xpos, 0, butwidth, buthi),new GUIContent(string.Empty,"Get Material ^ Selects an in scene object material \n Click on an object material to select ^ * for figure materials see figure settings window"),"PickMaterialOff");
		} 
		
		xpos += butwidth;
		
		//Material PaintBrush
		butwidth = GUI.skin.GetStyle("PaintBrush").fixedWidth;
		buthi = GUI.skin.GetStyle("PaintBrush").fixedHeight;
		
		// The paint brush mirrors the eye dropper: it can be picked while idle or while the eye
		// dropper is active, and sets SettingMaterial and cursor type 2.
		if (!allinactive || ((Toolset.DrawMethod==5) && MaterialEditor.GettingMaterial))
		{
			
			if (!MaterialEditor.SettingMaterial && GUI.Button(new Rect(xpos, 0, butwidth, buthi),new GUIContent(string.Empty,"Put Material (Off) ^ Applies selected material to an object \n Click on an object element to apply ^ * for figure materials see figure settings window"),"PaintBrush")) 
			{
				Toolset.SelectionRefreshClear = true;
				Toolset.Drawing = true; Toolset.DrawMethod = 5; MaterialEditor.SettingMaterial = true; MaterialEditor.GettingMaterial = false; Toolset.DrawPrefabNo = 0;
				Toolset.CursorType = 2;
			} 
		} 
		else if ((Toolset.DrawMethod==5) && MaterialEditor.SettingMaterial) 
		{
			if (GUI.Button(new Rect(xpos, 0, butwidth, buthi),new GUIContent(string.Empty,"Put Material (On) ^ Applies selected material to an object \n Click on an object element to apply ^ * for figure materials see figure settings window"),"PaintBrushOn")) 
			{
				// Clicking the lit brush cancels it.
				Toolset.CancelDraw = true; MaterialEditor.SettingMaterial = false;
			}
		}
		else 
		{
			GUI.Button(new Rect(xpos, 0, butwidth, buthi),new GUIContent(string.Empty,"Put Material ^ Applies selected material to an object \n Click on an object element to apply ^ * for figure materials see figure settings window"),"PaintBrushOff");
		} 
		
		xpos += butwidth;
		
		//Material Selected Image
		butwidth = GUI.skin.GetStyle("MaterialEdit").fixedWidth;
		buthi = GUI.skin.GetStyle("MaterialEdit").fixedHeight;
		
		// The swatch style's background is swapped every pass: the selected material's texture, or
		// the NoMat picture when SelectedMaterial is -1.
		if (MaterialEditor.SelectedMaterial!=-1) {
			
			// LastMaterial is refreshed only while SyncDisplay is false.
			if (!MaterialEditor.EditorScript.SyncDisplay) {
				LastMaterial = MaterialEditor.MaterialTextures[MaterialEditor.SelectedMaterial];
			}
			
			GUI.skin.GetStyle("MatFill").normal.background = LastMaterial;
		} else {
			// With nothing selected the swatch shows the NoMat picture.
			GUI.skin.GetStyle("MatFill").normal.background = GUI.skin.GetStyle("NoMat").normal.background;
		}
		
		// With a material selected and tools idle or in DrawMethod 5, the swatch opens or closes
		// the Material Editor window.
		if (MaterialEditor.SelectedMaterial!=-1) 
		{
			if (!allinactive || (Toolset.DrawMethod==5)) {
				if (MaterialEditor.ShowingMat)
				{
					if (GUI.Button(new Rect(xpos, 0, butwidth, buthi),new GUIContent(string.Empty,"Material Editor (On) ^ Closes the Material Editor Window \n Allows you to alter a materials properties when a material is selected"),"MatFill")) 
					{
						MaterialEditor.EditorScript.CloseMat();
					}
				} 
				else 
				{
					if (GUI.Button(new Rect(xpos, 0, butwidth, buthi),new GUIContent(string.Empty,"Material Editor (Off) ^ Opens the Material Editor Window \n Allows you to alter a materials properties when a material is selected"),"MatFill")) 
					{
						MaterialEditor.ShowMat();
					}
				}
				
			}  else  {
				GUI.Button(new Rect(xpos, 0, butwidth, buthi),new GUIContent(string.Empty,"Material Editor ^ Operates the Material Editor Window \n Allows you to alter a materials properties when a material is selected"),"MatFill");
			}
		} 
		else 
		{
			// With no material selected the swatch has no action.
			GUI.Button(new Rect(xpos, 0, butwidth, buthi),new GUIContent(string.Empty,"Material Editor ^ Operates the Material Editor Window \n Allows you to alter a materials properties when a material is selected"),"MatFill");
		}
		
		
		
		

		
		// Reports this window's tooltip to the sidebar.
		if (GUI.tooltip != string.Empty) {
			
			Toolset.CurrentToolTip = GUI.tooltip;
		}
		
	} 
	
}
