/*
 * Draws a Unity IMGUI file dialogue window whose mode comes from FileIO.GUIno: opening a file,
 * listing projects, creating a project, finding an existing project, browsing library thumbnails,
 * saving a file, or saving a project under a new name. Start loads the skin and icon textures,
 * sizes the window and turns FileIO.FileExt into search patterns. OnGUI then draws the window on
 * every event, and Display sends each draw to one mode method. The browsing methods move the
 * shared FileIO.dI directory and put a chosen path into FileIO.path; after that Display or the
 * save code calls FileIO.LoadHandle or SaveHandle and then FileIO.CloseGUI. Buttons such as Create
 * New only rewrite FileIO.GUIno, so the next event draws the other mode in the same window.
 */
using UnityEngine;
using System;
using System.IO;
using System.Collections.Generic;

public class FileGUI : MonoBehaviour 
{	
		
	
	//---------------
	//variables
	//---------------

	private bool bringtofront;
	/// <summary>
	/// Size of the dialogue in every mode except the library. The layouts mix offsets from these
	/// values with fixed positions, such as the name field at y 305, so changing them moves only
	/// part of the content.
	/// </summary>
	public 	int DialogueWidth = 600;
	public	int DialogueHeight = 384;
	private GUISkin FileIO_Skin;
	private Texture2D Icn_ProjectLoad;
	private Texture2D Icn_Folder;
	private Texture2D Icn_SmallFolder;
	private Texture2D Icn_ParentFolder;
	private Texture2D Icn_File;
	private Texture2D Icn_File_Project;
	private Texture2D Icn_File_3d;
	private Texture2D Icn_File_Image;
	private Texture2D Icn_File_Movie;
	private Texture2D Icn_File_Audio;
	private Texture2D Icon;
	/// <summary>
	/// Window rectangle passed to FGUI.Window on each event and then replaced by its result, so any
	/// change that call returns carries over to the next event.
	/// </summary>
	private Rect	DialogueBox;
	/// <summary>
	/// A single scroll offset shared by all list modes, so switching modes keeps the previous
	/// list's offset.
	/// </summary>
	private Vector2	scrollPosition = Vector2.zero;
	/// <summary>
	/// Search patterns for DirectoryInfo.GetFiles, built once in Start from FileIO.FileExt.
	/// </summary>
	private List<string> extnList = new List<string>();
	private string showext;
	private string[] drives;
	/// <summary>
	/// Only the drives whose folders could be listed during the probe; these are the ones shown as
	/// buttons at drive level.
	/// </summary>
	private List<string> validdrives = new List<string>();
	/// <summary>
	/// True while the browser lists drives instead of folder contents. The parent button sets it at
	/// the root, and choosing a drive clears it.
	/// </summary>
	private bool drivelevel;
	/// <summary>
	/// Holds FileIO.dI while drives are probed so the probe can put it back, and while a drive is
	/// being entered.
	/// </summary>
	private DirectoryInfo oldDI;
	/// <summary>
	/// Text of the name field. Create, save and save-as modes all use it, and clicking a file in
	/// the save list fills it.
	/// </summary>
	private string newprojectname = string.Empty;
	/// <summary>
	/// Last validation message; each press of Create or Save resets it, and it is drawn under the
	/// name field while it is not empty.
	/// </summary>
	private string err = string.Empty;
	private string sep;
	private string Location;
	/// <summary>
	/// Starts true so the first library draw builds Location and MatchDir. It is set again whenever
	/// FileIO.LibDI changes, so both are rebuilt once per move and not on every event.
	/// </summary>
	private bool movedlibdir = true;
	/// <summary>
	/// Path of FileIO.LibDI relative to the library root. It is compared against each element's
	/// Dirs to decide which thumbnails show, and it is empty at the root itself.
	/// </summary>
	private string MatchDir;
	private Vector2 thumbscrollPosition = Vector2.zero;
	/// <summary>
	/// When true in save mode, OnGUI shows the overwrite question instead of the window. FileSaver
	/// sets it when the target file already exists.
	/// </summary>
	private bool replacefileQ = false;
	
	
	/// <summary>
	/// FileSaver makes a fresh instance each time it raises the overwrite question.
	/// </summary>
	private DialogueBox.Dialogue ReplaceFileDialogue = new DialogueBox.Dialogue();
	
	
	//-----------------------------------------------------------------
	// Object setup
	//-----------------------------------------------------------------
	
	
	void Start () 
	{
	    // Resets per-instance state so the window opens in front with no pending overwrite
	    // question, no typed name and no error.
	    bringtofront = true;
		replacefileQ = false;
		movedlibdir = true;
		newprojectname = string.Empty;
		err = string.Empty;
	    // Paths are built by string concatenation with this separator, for example folder + sep +
	    // FileIO.projectdatafile.
	    sep = Path.DirectorySeparatorChar.ToString();
		
		// Skin and textures are looked up by name in Resources folders.
		FileIO_Skin =  (GUISkin)Resources.Load("FileIO_Skin");
		Icn_ProjectLoad = (Texture2D) Resources.Load("FILEIO_ProjectLoadLogo_img");
		Icn_Folder = (Texture2D) Resources.Load("FILEIO_folder_img");
		Icn_SmallFolder = (Texture2D) Resources.Load("FILEIO_folder_s_img");
		Icn_ParentFolder = (Texture2D) Resources.Load("FILEIO_folder_ps_img");
		Icn_File = (Texture2D) Resources.Load("FILEIO_file_img");
		Icn_File_Project  = (Texture2D) Resources.Load("FILEIO_file_project_img");		
		Icn_File_3d  = (Texture2D) Resources.Load("FILEIO_file_3d_img");		
		Icn_File_Image  = (Texture2D) Resources.Load("FILEIO_file_art_img");		
		Icn_File_Movie  = (Texture2D) Resources.Load("FILEIO_file_movie_img");		
		Icn_File_Audio  = (Texture2D) Resources.Load("FILEIO_file_sound_img");		
	
		// Generic file icon until GetIcon picks one for a pattern.
		Icon=Icn_File;
		
		//window position
		DialogueBox = new Rect(FGUI.ScreenWidth/2-(DialogueWidth/2),FGUI.ScreenHeight/2-(DialogueHeight/2),DialogueWidth,DialogueHeight);
	
	    //adjust filetype selection size
	    if (FileIO.GUIno==4)
	    {
		// The library mode gets a fixed 800 by 440 window, centred like the default one; with
		// FGUI.ScreenWidth 1280 and ScreenHeight 720 it starts at 240, 140. The size is chosen
		// only here, so a later change of FileIO.GUIno keeps this first size.
		DialogueBox = new Rect(FGUI.ScreenWidth/2-(400),FGUI.ScreenHeight/2-(220),800,440);
	    }
	
	
		//deal with extensions
		string sExt=FileIO.FileExt;
		// With no extension list a single empty entry is stored, so the pattern loops still run
		// once.
		if (sExt==string.Empty)
		{
			extnList.Add(string.Empty);
		}
		else
		{
		// Display text for the file type label: "*.obj,*.dae" becomes " .obj / .dae".
		showext=sExt.Replace("*"," ");
		showext=showext.Replace(","," /");
		
			// Each comma-separated pattern is stored in lower case. When FileIO.OS is 1 an
			// upper-case copy is added after it, so "*.obj,*.dae" gives "*.obj", "*.OBJ", "*.dae",
			// "*.DAE" and files with either case of extension get listed.
			string[] extns = sExt.Split(new char[]{','});
			
			foreach (string extn in extns)
			{
				extnList.Add(extn.ToLower());
				if (FileIO.OS==1)
				{
					extnList.Add(extn.ToUpper());
				}
				
			}
		}
		

	
	}
	
	

	
	//-----------------------------------------------------------------
	// GUI
	//-----------------------------------------------------------------
	



	void OnGUI()
	{	
		// GUI.skin has to be set inside each OnGUI call for the styles named below, such as
		// "BrowserItem", to resolve.
		GUI.skin = FileIO_Skin;
		
		// While an overwrite question is pending in save mode, only the question is drawn and the
		// main window is skipped.
		if (replacefileQ==true && FileIO.GUIno==5)
		{
			// Choice is asked again on every event. Any result other than -1 counts as an answer:
			// 1 leads to saving, any other answer goes back to the save form.
			int mychoice = ReplaceFileDialogue.Choice("The file already exists do you wish to overwrite? ", "Yes","No",200,80,true);
			
			if (mychoice!=-1)
			{
				// The answer is acted on only in the Repaint pass, so the save runs in one event
				// pass and not once for each OnGUI call of that frame.
				if (Event.current.type==EventType.Repaint)
				{	
					if (mychoice==1)
					{
						// FileSaver had already set FileIO.path to the target file before it
						// raised the question.
						FileIO.SaveHandle(); //Save
						FileIO.CloseGUI();
					}	
					else
					{
						// Clearing the flag brings the save window back with the typed name kept.
						replacefileQ=false;
					}
				}
			}
		}
		else
		{
	
			FGUI.SetUp(); //setup GUI relative to screen size
			// Window id 100 must match the id passed to BringWindowToFront below.
			DialogueBox = FGUI.Window( 100, DialogueBox, Display, string.Empty );

			// This runs only on the first drawn event after Start, so later clicks on other
			// windows can still cover this one.
			if(bringtofront == true) 
			{
			   GUI.BringWindowToFront(100);
			   bringtofront = false;
			}	
		}
		
	
		
		
	}
	
	
	
	
	private void Display( int windowID ) 
	{
		if (FileIO.GUIno!=4)
		{
			GUILayout.BeginArea(new Rect(10,10,DialogueWidth-20,DialogueHeight-20));
		}
		else
		{
			// The library layout fills the fixed 800 by 440 window set in Start, with a 10 pixel
			// margin on each side.
			GUILayout.BeginArea(new Rect(10,10,780,420));
		}

		
		switch (FileIO.GUIno)
		{
			// The load modes (0, 1, 3 and 4) work in two steps. While FileIO.path is empty the
			// browser is drawn and its return value stored there. Once a click has set a path, a
			// later event finds it and, if that file exists, loads it and closes the window.
			case 0:
			//file selector
				if (FileIO.path==string.Empty)
				{
					FileIO.path=FileSelector(FileIO.FileExt);
				}
				else
				{
					if (File.Exists(FileIO.path))
					{
						FileIO.LoadHandle(); //Load
						FileIO.CloseGUI();
					}					
				}
			break;
		
			case 1:
			//project
				if (FileIO.path==string.Empty)
				{
					FileIO.path=ProjectBrowser();
				}
				else
				{
					if (File.Exists(FileIO.path))
					{
						FileIO.LoadHandle(); //Load
						FileIO.CloseGUI();
					}					
					
				}
			break;
			
			case 2:
				// Creation loads and closes by itself, so this mode ignores the method's return
				// value.
				ProjectCreateSelector();
			break;			
			
			case 3:
				if (FileIO.path==string.Empty)
				{
					FileIO.path=ProjectBrowseSelector();
				}
				else
				{
					if (File.Exists(FileIO.path))
					{
						FileIO.LoadHandle(); //Load
						FileIO.CloseGUI();
					}					
				}
			break;
			
			
			case 4:
			//library
				if (FileIO.path==string.Empty)
				{
					FileIO.path=LibraryBrowser();
				}
				else
				{
					if (File.Exists(FileIO.path))
					{
						FileIO.LoadHandle(); //Load
						FileIO.CloseGUI();
					}					
					
				}
			break;					
			
			// Save modes don't take part in the path check above; they set FileIO.path and call
			// SaveHandle themselves.
			case 5:
			//save file
				FileSaver();
			break;			
			
			case 6:
			//save as
				ProjectSaveAsSelector();
			break;
			
			
		}	
		
		GUILayout.EndArea();
		// DragWindow comes after the contents so the controls inside take their clicks before the
		// window treats them as a drag.
		GUI.DragWindow();
	}
	
	
	

	
	//select project to load
	string FileSelector(string FileExt)
	{

		
		//icon and heading
		GUI.Box(new Rect(0,0,64,64),Icn_Folder);
		GUI.Label(new Rect(64,0,DialogueWidth-114,64),FileIO.FBTitle);

		//filepath
		if (drivelevel==false)
		GUI.TextField (new Rect(50,64,430,32),"Path: "+FileIO.dI.FullName);
		else
		GUI.TextField (new Rect(50,64,430,32),"Connected Storage: ");
		
		//parent button
		if (GUI.Button(new Rect(485,64,32,32),Icn_ParentFolder)) 
		{
			// Going up stops at FileIO.RootDir. Pressing the button there, or again while drives
			// are listed, rebuilds the drive list instead.
			if (FileIO.dI.FullName!=FileIO.RootDir && drivelevel==false)
			{
				FileIO.dI=FileIO.dI.Parent;
			}
			else
			{
				drivelevel=true;
				// Each logical drive is probed by listing its folders, and drives where that
				// throws are left out of validdrives.
				drives = System.IO.Directory.GetLogicalDrives();
				
				//get valid drives
				validdrives = new List<string>();
				foreach(string drive in drives)
				{
					bool isvalid;
					try
					{
						//trial drive	
						oldDI=FileIO.dI;					
						FileIO.dI = new DirectoryInfo(drive);
						FileIO.dI.GetDirectories();
						//drive exists and accessible
						isvalid=true;
					}
					catch (Exception)
					{
					//couldnt access drive
					isvalid=false;
					}
					//revert
					FileIO.dI=oldDI;
					// FileIO.dI has already been restored at this point, so probing never changes
					// the directory being browsed.
					if (isvalid==true)
					{
						validdrives.Add(drive);
					}
				}
				
				
			}
		}
		
		
		//file/folder browser outline
		GUI.Box(new Rect(50,105,DialogueWidth-112,DialogueHeight-176), string.Empty,"BrowserFileBox");
		//cropped scroll area		
		GUILayout.BeginArea(new Rect(60,107,DialogueWidth-100,DialogueHeight-181));
		//begin scrollable area
		scrollPosition = GUILayout.BeginScrollView(scrollPosition);


		if (drivelevel==false)
		{

			//folder list
			foreach (DirectoryInfo d in FileIO.dI.GetDirectories())
			{				
				// A folder holding the project data file is treated as a project. In this mode it
				// only gets a different icon and can still be entered like any folder.
				if (File.Exists(d.FullName+sep+FileIO.projectdatafile))//check folder isnt project
				{
					if( GUILayout.Button( new GUIContent(d.Name,Icn_File_Project), "BrowserItem" ) ) 
					{	
						// A folder that can't be listed is not entered, as with the drives.
						try { d.GetDirectories(); FileIO.dI = d; } catch (Exception) { }
					}
				}
				else
				{
					if( GUILayout.Button( new GUIContent(d.Name,Icn_SmallFolder), "BrowserItem" ) ) 
					{	
						try { d.GetDirectories(); FileIO.dI = d; } catch (Exception) { }
					}
				}			
						

			}
			
			
			//File list		
			foreach (string filt in extnList)			
			{
				// Sets Icon for this pattern, so every file listed in the following loop shows
				// that pattern's icon.
				GetIcon(filt);

				foreach (FileInfo f in FileIO.dI.GetFiles(filt))
				{
					if( GUILayout.Button( new GUIContent(f.Name,Icon), "BrowserItem" ) ) 
					{	
						
						// Display stores this full path in FileIO.path, and a later event loads
						// it.
						return f.FullName;
					}
				}
				
			}
		}
		else
		{
			foreach(string d in validdrives)
			{
				if( GUILayout.Button( new GUIContent(d,Icn_SmallFolder), "BrowserItem" ) ) 
					{	
						//get out of root level
						oldDI=FileIO.dI;
						// Entering a drive makes its root the new FileIO.RootDir, so the parent
						// button stops there later.
						FileIO.dI = new DirectoryInfo(d);
						FileIO.dI.GetDirectories();
						//new root
						FileIO.RootDir=FileIO.dI.Root.ToString();
												
						drivelevel=false;
					}
			}
		}


		//end scrollable area
		GUILayout.EndScrollView();
		GUILayout.EndArea();
		
		//files of type selection
		GUI.Label(new Rect(50,DialogueHeight-60,DialogueWidth-100,40),"Files of type: "+showext,"BrowserExtList");
		
		//cancel
		if (GUI.Button(new Rect(DialogueWidth-120,DialogueHeight-60,80,40),"Cancel","BrowserRoundButton")) {
				FileIO.CloseGUI();
		}
		// An empty result keeps FileIO.path empty, so the browser stays up on the next event.
		return string.Empty;
	}
	
	
	
	//present list of projects
	string ProjectBrowser()
	{

		//icon and heading
		GUI.Box(new Rect(60,20,64,64),Icn_ProjectLoad);
		GUI.Label(new Rect(124,20,DialogueWidth-114,64),FileIO.FBTitle);

		//project list outline
		GUI.Box(new Rect(60,105,DialogueWidth-174,DialogueHeight-236), string.Empty,"BrowserFileBox");
		//cropped scroll area		
		GUILayout.BeginArea(new Rect(80,107,DialogueWidth-174,DialogueHeight-239));
		//begin scrollable area
		scrollPosition = GUILayout.BeginScrollView(scrollPosition);




		foreach (string filt in extnList)
		{
			GetIcon(filt);
		
		
			foreach (FileIO.Projects d in FileIO.currentprojects)
			{		
				if( GUILayout.Button( new GUIContent(d.name,Icn_File_Project), "BrowserItem" ) ) 
				{	
						// Returns the data file inside the project folder, which Display loads
						// only if that file exists.
						return d.projectfolder+sep+FileIO.projectdatafile;				
				}
			}
		}



		//end scrollable area
		GUILayout.EndScrollView();
		GUILayout.EndArea();
		

		//buttons
		if (GUI.Button(new Rect(65,DialogueHeight-120,120,40),"Create New","BrowserRoundButton")) 
		{
				FileIO.GUIno=2;//choose new project option
		}		

		if (GUI.Button(new Rect(185,DialogueHeight-120,120,40),"Find Existing","BrowserRoundButton")) 
		{
				FileIO.GUIno=3;//choose existing project option
		}	

		
		//cancel
		if (FileIO.isProject==true)
		{
			if (GUI.Button(new Rect(DialogueWidth-120,DialogueHeight-120,80,40),"Cancel","BrowserRoundButton")) 
			{
				FileIO.CloseGUI();
			}
		}
		
		return string.Empty;
	}
	
	
	
	//location selector - create new project
	string ProjectCreateSelector()
	{

		
		//icon and heading
		GUI.Box(new Rect(0,0,64,64),Icn_Folder);
		GUI.Label(new Rect(64,0,DialogueWidth-114,64),"Create New Project");

		//instructions
		GUI.Label(new Rect(50,54,DialogueWidth-50,40),"Browse to the directory where the project should be created:","BrowserExtList");

		
		//filepath
		if (drivelevel==false)
		GUI.TextField (new Rect(50,84,430,32),"Path: "+FileIO.dI.FullName);
		else
		GUI.TextField (new Rect(50,84,430,32),"Connected Storage: ");
		
		//parent button
		if (GUI.Button(new Rect(485,84,32,32),Icn_ParentFolder)) 
		{
			if (FileIO.dI.FullName!=FileIO.RootDir && drivelevel==false)
			{
				FileIO.dI=FileIO.dI.Parent;
			}
			else
			{
				drivelevel=true;
				drives = System.IO.Directory.GetLogicalDrives();
				
				//get valid drives
				validdrives = new List<string>();
				foreach(string drive in drives)
				{
					bool isvalid;
					try
					{
						//trial drive	
						oldDI=FileIO.dI;					
						FileIO.dI = new DirectoryInfo(drive);
						FileIO.dI.GetDirectories();
						//drive exists and accessible
						isvalid=true;
					}
					catch (Exception)
					{
					//couldnt access drive
					isvalid=false;
					}
					//revert
					FileIO.dI=oldDI;
					if (isvalid==true)
					{
						validdrives.Add(drive);
					}
				}
				
				
			}
		}
		
		
		//file/folder browser outline
		GUI.Box(new Rect(50,125,DialogueWidth-112,DialogueHeight-236), string.Empty,"BrowserFileBox");
		//cropped scroll area		
		GUILayout.BeginArea(new Rect(60,127,DialogueWidth-100,DialogueHeight-239));
		//begin scrollable area
		scrollPosition = GUILayout.BeginScrollView(scrollPosition);


		if (drivelevel==false)
		{

			//folder list
			foreach (DirectoryInfo d in FileIO.dI.GetDirectories())
			{
				if (File.Exists(d.FullName+sep+FileIO.projectdatafile))//check folder isnt project
				{
					// An existing project folder is drawn, but its click result is ignored, so no
					// new project can be created inside it.
					GUILayout.Button( new GUIContent(d.Name,Icn_File_Project), "BrowserItem" ); 
				}
				else
				{
					if( GUILayout.Button( new GUIContent(d.Name,Icn_SmallFolder), "BrowserItem" ) ) 
					{	
						try { d.GetDirectories(); FileIO.dI = d; } catch (Exception) { }
					}
				}			

			}
			

		}
		else
		{
			foreach(string d in validdrives)
			{
				if( GUILayout.Button( new GUIContent(d,Icn_SmallFolder), "BrowserItem" ) ) 
					{	
						//get out of root level
						oldDI=FileIO.dI;
						FileIO.dI = new DirectoryInfo(d);
						FileIO.dI.GetDirectories();
						//new root
						FileIO.RootDir=FileIO.dI.Root.ToString();
												
						drivelevel=false;
					}
			}
		}


		//end scrollable area
		GUILayout.EndScrollView();
		GUILayout.EndArea();
		
		
		

		GUI.Label(new Rect(50,275,DialogueWidth-50,40),"Enter a unique name for the project:","BrowserExtList");

		// The field accepts at most 100 characters.
		newprojectname=GUI.TextField (new Rect(50,305,340,32),newprojectname,100);
		
		//create
		if (GUI.Button(new Rect(DialogueWidth-200,305,80,40),"Create","BrowserRoundButton")) {
			
			//convert typed in name
			string newname=newprojectname.ToLower();
			// The folder name is lower-cased with spaces turned into underscores: "My Room"
			// becomes "my_room", and FileIO.projectfolderamend is appended below.
			newname=newname.Replace(" ","_");
			err=string.Empty;

			// An empty name only sets the error. Otherwise the amended name is checked for the
			// listed symbols and then for an existing folder before anything is created.
			if (newname!=string.Empty)
			{
				//add extension
				newname=newname+FileIO.projectfolderamend;//the files
				
				//check it has valid characters				
			if (newname.IndexOfAny(" \\ / : * ? \" < > | ' & # ".ToCharArray())>=0)
			{
				
				err="Please remove these \\ / : * ? \" < > | ' & # symbols from project name!";
			}
			else
			{
			
			//build path
			string mypath=FileIO.dI.FullName+sep+newname;

			//file exists already
			if (Directory.Exists(mypath))
			{
				err="Folder with this project name already exists!";
			}
			else
			{
					//attempt to create new project
					FileIO.ProjectCreate(newprojectname,mypath);
					// ProjectCreate above received the raw typed name, while the folder path uses
					// the converted one. The load path then points to the data file inside the new
					// folder.
					FileIO.path=mypath+sep+FileIO.projectdatafile;
					FileIO.LoadHandle(); //Load
					FileIO.CloseGUI();
			}
			}
			
			}
			else
			{
				err="Please enter a name for this project!";
			}
		}

		
		//display error message
		if (err!=string.Empty)
		{
			GUI.Label(new Rect(50,335,DialogueWidth-50,40),err,"BrowserErrorText");
		}		
		
		//cancel
		if (GUI.Button(new Rect(DialogueWidth-120,305,80,40),"Cancel","BrowserRoundButton")) {
				// Cancel goes back to the project list (mode 1) instead of closing the window.
				FileIO.GUIno=1;
		}			
		return string.Empty;
	}	
	
	
	
	//location selector
	string ProjectBrowseSelector()
	{

		
		//icon and heading
		GUI.Box(new Rect(0,0,64,64),Icn_Folder);
		GUI.Label(new Rect(64,0,DialogueWidth-114,64),"Find Existing Project");

		//filepath
		if (drivelevel==false)
		GUI.TextField (new Rect(50,64,430,32),"Path: "+FileIO.dI.FullName);
		else
		GUI.TextField (new Rect(50,64,430,32),"Connected Storage: ");
		
		
		//parent button
		if (GUI.Button(new Rect(485,64,32,32),Icn_ParentFolder)) 
		{
			if (FileIO.dI.FullName!=FileIO.RootDir && drivelevel==false)
			{
				FileIO.dI=FileIO.dI.Parent;
			}
			else
			{
				drivelevel=true;
				drives = System.IO.Directory.GetLogicalDrives();
				
				//get valid drives
				validdrives = new List<string>();
				foreach(string drive in drives)
				{
					bool isvalid;
					try
					{
						//trial drive	
						oldDI=FileIO.dI;					
						FileIO.dI = new DirectoryInfo(drive);
						FileIO.dI.GetDirectories();
						//drive exists and accessible
						isvalid=true;
					}
					catch (Exception)
					{
					//couldnt access drive
					isvalid=false;
					}
					//revert
					FileIO.dI=oldDI;
					if (isvalid==true)
					{
						validdrives.Add(drive);
					}
				}
				
				
			}
		}
		
		//file/folder browser outline
		GUI.Box(new Rect(50,105,DialogueWidth-112,DialogueHeight-176), string.Empty,"BrowserFileBox");
		//cropped scroll area		
		GUILayout.BeginArea(new Rect(60,107,DialogueWidth-100,DialogueHeight-179));
		//begin scrollable area
		scrollPosition = GUILayout.BeginScrollView(scrollPosition);


		if (drivelevel==false)
		{

			//folder list
			foreach (DirectoryInfo d in FileIO.dI.GetDirectories())
			{
				if (File.Exists(d.FullName+sep+FileIO.projectdatafile))//check folder isnt project
				{
					if( GUILayout.Button( new GUIContent(d.Name,Icn_File_Project), "BrowserItem" ) ) 
					{	
		
							// Clicking a project folder returns its data file path, which Display
							// then loads in mode 3.
							return d.FullName+sep+FileIO.projectdatafile;						
						
					}
				}
				else
				{
					if( GUILayout.Button( new GUIContent(d.Name,Icn_SmallFolder), "BrowserItem" ) ) 
					{	
						// Any other folder is entered, using the same guarded listing as in the
						// other modes.
						try { d.GetDirectories(); FileIO.dI = d; } catch (Exception) { }
					}
				}			
				
			}
			
		}
		else
		{
			foreach(string d in validdrives)
			{
				if( GUILayout.Button( new GUIContent(d,Icn_SmallFolder), "BrowserItem" ) ) 
					{	
						//get out of root level
						oldDI=FileIO.dI;
						FileIO.dI = new DirectoryInfo(d);
						FileIO.dI.GetDirectories();
						//new root
						FileIO.RootDir=FileIO.dI.Root.ToString();
												
						drivelevel=false;
					}
			}
		}
		
		//end scrollable area
		GUILayout.EndScrollView();
		GUILayout.EndArea();
		
		//cancel
		if (GUI.Button(new Rect(DialogueWidth-120,DialogueHeight-60,80,40),"Cancel","BrowserRoundButton")) {
				// Cancel goes back to the project list instead of closing the window.
				FileIO.GUIno=1;
		}			
		return string.Empty;
	}

	
	//Library
	string LibraryBrowser()
	{
		
		// A currentlibraryversion of 0 shows the "cannot locate" message; any other value draws
		// the browser.
		if (FileIO.currentlibraryversion!=0f)//no library folder found
		{
		
			//heading
			GUI.Box(new Rect(0,0,64,64),Icn_Folder);
			GUI.Label(new Rect(64,0,686,64),FileIO.FBTitle);
	
			//location heading
			if (movedlibdir==true)
			{
				// The relative path is built by removing the library root from the full path. With
				// root "C:\lib" and LibDI "C:\lib\[01] Furniture\[02] Chairs", this gives "\[01]
				// Furniture\[02] Chairs". Splitting on the separator gives "", "[01] Furniture"
				// and "[02] Chairs", and the heading becomes " > Furniture > Chairs > ".
				Location=FileIO.LibDI.FullName.Replace(FileIO.currentlibpath,string.Empty);
				MatchDir=Location;
				
				//remove folder numbers
				string[] locbits=Location.Split(Path.DirectorySeparatorChar);
				Location=string.Empty;
				for (int x=0;x<locbits.Length;x++)
				{
					if (locbits[x].Contains("[")&&locbits[x].Contains("]"))
					{
						int i1=locbits[x].IndexOf("[");
						int i2=locbits[x].IndexOf("]");
						// Removes from the first "[" through the first "]", then trims: for "[02]
						// Chairs", i1 is 0 and i2 is 3, so 4 characters go and "Chairs" is left.
						locbits[x]=locbits[x].Remove(i1,(1+i2-i1)).Trim();
					}
					Location=Location+locbits[x]+" > ";
				}
	
					
				movedlibdir=false;
			}
			GUI.Label(new Rect(10,64,400,32),"Library "+Location,"LibraryLocationText");
			
	
			//returns to library folder
			if (MatchDir!=string.Empty)
			{
				if( GUI.Button( new Rect(10,84,100,32), "<< Back", "LibBackButtonText" ) ) 
				{	
						// The back button climbs only until LibDI is the library root; it compares
						// full path strings.
						if (FileIO.LibDI.FullName!=FileIO.currentlibpath)
						{
							FileIO.LibDI=FileIO.LibDI.Parent;	
							movedlibdir=true;
						}	
				}
			}
			
			//scrollable folder/parent buttons
			GUILayout.BeginArea(new Rect(15,107,190,400));
			scrollPosition = GUILayout.BeginScrollView(scrollPosition);
	
			//folder list
			foreach (DirectoryInfo d in FileIO.LibDI.GetDirectories())
			{
				string p=d.Name;
				if (d.Name.Contains("[")&&d.Name.Contains("]"))
				{
					int i1=p.IndexOf("[");
					int i2=p.IndexOf("]");
					// Folder buttons show names without the bracket part, the same way as the
					// heading: "[03] Lamps" shows as "Lamps".
					p=p.Remove(i1,(1+i2-i1)).Trim();
				}
				if( GUILayout.Button( new GUIContent(p ), "LibBrowserButton" ) ) 
				{	
					// Moving sets movedlibdir so the heading and MatchDir are rebuilt on the next
					// draw.
					FileIO.LibDI = d;	
					movedlibdir=true;
				}
			}
			
			//returns to library folder
			if (MatchDir!=string.Empty)
			{
				// A second back button sits at the end of the folder list, with the same rule as
				// the one above.
				if( GUILayout.Button( new GUIContent("<< Back" ), "LibBrowserButton" ) ) 
				{	
						if (FileIO.LibDI.FullName!=FileIO.currentlibpath)
						{
							FileIO.LibDI=FileIO.LibDI.Parent;	
							movedlibdir=true;
						}	
				}
			}
	
			//end scrollable area
			GUILayout.EndScrollView();
			GUILayout.EndArea();
			
			//begin thumbnail area
			GUILayout.BeginArea(new Rect(220,107,540,250));
			thumbscrollPosition = GUILayout.BeginScrollView(thumbscrollPosition);
	
			
			//asset list
			GUILayout.BeginVertical();
			GUILayout.BeginHorizontal();
			
			// Counts thumbnails in the current horizontal row.
			int thumbsinrow=0;
	
			for (int i=0;i<FileIO.LibElements.Count;i++)
			{	
				bool isInDir=false;
				// At the library root every element is shown. Below it, an element shows only if
				// one of its Dirs equals MatchDir exactly, so elements listed under deeper folders
				// are not included.
				if (MatchDir==string.Empty)
				{
					isInDir=true;
				}
				else
				{
					foreach (string libdir in FileIO.LibElements[i].Dirs)
					{
						if (libdir==MatchDir)
						{
							isInDir=true;
						}
					}
				}
		
				
				if (isInDir)
				{
					if (GUILayout.Button(new GUIContent(FileIO.LibElements[i].Thumbnail),"LibImageButton" ))
					{
						// Returns the element's Localassetpath for Display to store in FileIO.path
						// and load.
						return FileIO.LibElements[i].Localassetpath;
					}
					
						thumbsinrow++;
						// After every fourth shown thumbnail the row is closed and a new one
						// opened; 6 matches give rows of 4 and 2.
						if (thumbsinrow==4)
						{
							GUILayout.EndHorizontal();
							GUILayout.BeginHorizontal();
							thumbsinrow=0;
						}					
				}
	
			}
			// Closes the last row, which may be empty or partly filled.
			GUILayout.EndHorizontal();
			GUILayout.EndVertical();
	
			
			//end scrollable area
			GUILayout.EndScrollView();
	
	
			GUILayout.EndArea();
		}
		else//no library folder found
		{
			// The flexible spaces on both axes centre the message in the area.
			GUILayout.BeginVertical();
			GUILayout.FlexibleSpace();
			GUILayout.BeginHorizontal();
			GUILayout.FlexibleSpace();
			GUILayout.Label("Cannot locate a library folder, please replace library or re-install.");
			GUILayout.FlexibleSpace();
			GUILayout.EndHorizontal();
			GUILayout.FlexibleSpace();
			GUILayout.EndVertical();
		}
		//cancel
		if (GUI.Button(new Rect(680,380,80,40),"Cancel","BrowserRoundButton")) {
				FileIO.CloseGUI();
		}			
		return string.Empty;
	}
	

	
	
	//select project to save
	string FileSaver()
	{

		
		//icon and heading
		GUI.Box(new Rect(0,0,64,64),Icn_Folder);
		GUI.Label(new Rect(64,0,DialogueWidth-114,64),FileIO.FBTitle);
		 
		//instructions
		GUI.Label(new Rect(50,54,DialogueWidth-50,40),"Browse to the directory where the "+showext+" file should be saved:","BrowserExtList");

		//filepath
		if (drivelevel==false)
		GUI.TextField (new Rect(50,84,430,32),"Path: "+FileIO.dI.FullName);
		else
		GUI.TextField (new Rect(50,84,430,32),"Connected Storage: ");
		
		//parent button
		if (GUI.Button(new Rect(485,84,32,32),Icn_ParentFolder)) 
		{
			if (FileIO.dI.FullName!=FileIO.RootDir && drivelevel==false)
			{
				FileIO.dI=FileIO.dI.Parent;
			}
			else
			{
				drivelevel=true;
				drives = System.IO.Directory.GetLogicalDrives();
				
				//get valid drives
				validdrives = new List<string>();
				foreach(string drive in drives)
				{
					bool isvalid;
					try
					{
						//trial drive	
						oldDI=FileIO.dI;					
						FileIO.dI = new DirectoryInfo(drive);
						FileIO.dI.GetDirectories();
						//drive exists and accessible
						isvalid=true;
					}
					catch (Exception)
					{
					//couldnt access drive
					isvalid=false;
					}
					//revert
					FileIO.dI=oldDI;
					if (isvalid==true)
					{
						validdrives.Add(drive);
					}
				}
				
				
			}
		}
		
		
		//file/folder browser outline
		GUI.Box(new Rect(50,125,DialogueWidth-112,DialogueHeight-236), string.Empty,"BrowserFileBox");
		//cropped scroll area		
		GUILayout.BeginArea(new Rect(60,127,DialogueWidth-100,DialogueHeight-239));
		//begin scrollable area
		scrollPosition = GUILayout.BeginScrollView(scrollPosition);


		if (drivelevel==false)
		{

			//folder list
			foreach (DirectoryInfo d in FileIO.dI.GetDirectories())
			{
				if (File.Exists(d.FullName+sep+FileIO.projectdatafile))//check folder isnt project
				{
						// Project folders are drawn but can't be entered, so no file is saved
						// inside a project through this list.
						GUILayout.Button( new GUIContent(d.Name,Icn_File_Project), "BrowserItem" ) ; 
				}
				else
				{
					if( GUILayout.Button( new GUIContent(d.Name,Icn_SmallFolder), "BrowserItem" ) ) 
					{	
						try { d.GetDirectories(); FileIO.dI = d; } catch (Exception) { }
					}
				}			
						

			}
			
			
			//File list		
			foreach (string filt in extnList)			
			{
				GetIcon(filt);
				
				foreach (FileInfo f in FileIO.dI.GetFiles(filt))
				{
					if( GUILayout.Button( new GUIContent(f.Name,Icon), "BrowserItem" ) ) 
					{	
					
						// Puts the clicked file's name, without its extension, into the name field
						// so Save targets that same file.
						newprojectname=Path.GetFileNameWithoutExtension(f.Name);
						
					}
				}
				
			}
		}
		else
		{
			foreach(string d in validdrives)
			{
				if( GUILayout.Button( new GUIContent(d,Icn_SmallFolder), "BrowserItem" ) ) 
					{	
						//get out of root level
						oldDI=FileIO.dI;
						FileIO.dI = new DirectoryInfo(d);
						FileIO.dI.GetDirectories();
						//new root
						FileIO.RootDir=FileIO.dI.Root.ToString();
												
						drivelevel=false;
					}
			}
		}

		//end scrollable area
		GUILayout.EndScrollView();
		GUILayout.EndArea();
		
		
		GUI.Label(new Rect(50,275,DialogueWidth-50,40),"Enter a unique name for the file:","BrowserExtList");
 
		newprojectname=GUI.TextField (new Rect(50,305,340,32),newprojectname,100);
		
		//save
		if (GUI.Button(new Rect(DialogueWidth-200,305,80,40),"Save","BrowserRoundButton")) 
		{
			
			//convert typed in name, but keep the name of an existing file picked from the list
			bool picked=Path.GetFileName(newprojectname)==newprojectname && File.Exists(FileIO.dI.FullName+sep+newprojectname+FileIO.FileExt.Replace("*",string.Empty));
			// A name counts as picked when it has no directory part and a file with that name plus
			// the extension already exists here; FileExt "*.obj" gives ".obj". Clicking "Room
			// Plan.obj" keeps "Room Plan" as it is and skips the symbol check. A typed "Room Plan"
			// with no such file becomes "room_plan".
			string newname=picked ? newprojectname : newprojectname.ToLower();
			newname=picked ? newname : newname.Replace(" ","_");
			err=string.Empty;

			if (newname!=string.Empty)
			{
				//add extension
				newname=newname+FileIO.FileExt.Replace("*",string.Empty);
				
				//check it has valid characters				
			if (!picked && newname.IndexOfAny(" \\ / : * ? \" < > | ' & #".ToCharArray())>=0)
			{
				
				err="Please remove these \\ / : * ? \" < > | ' & # symbols from file name!";
			}
			else
			{
			
			//build path
			FileIO.path=FileIO.dI.FullName+sep+newname;

			//file exists already
			if (!File.Exists(FileIO.path))
			{
				// The target file does not exist yet, so it is saved straight away.
				FileIO.SaveHandle(); //Save
				FileIO.CloseGUI();								
			}
			else
			{
				// The file exists, so the overwrite question is raised; OnGUI asks it and saves to
				// the FileIO.path set above.
				ReplaceFileDialogue=new DialogueBox.Dialogue();
				replacefileQ=true;
			}
			}
			
			}
			else
			{
				err="Please enter a name for this project!";
			}
		}

		
		//display error message
		if (err!=string.Empty)
		{
			GUI.Label(new Rect(50,335,DialogueWidth-50,40),err,"BrowserErrorText");
		}		
		
		//cancel
		if (GUI.Button(new Rect(DialogueWidth-120,305,80,40),"Cancel","BrowserRoundButton")) {
				FileIO.CloseGUI();
		}			
		return string.Empty;
	}
	
	
	
	
	//location selector
	string ProjectSaveAsSelector()
	{

		
		//icon and heading
		GUI.Box(new Rect(0,0,64,64),Icn_Folder);
		GUI.Label(new Rect(64,0,DialogueWidth-114,64),"Save Project As");

		//instructions
		GUI.Label(new Rect(50,54,DialogueWidth-50,40),"Browse to the directory where the project should be created:","BrowserExtList");

		
		//filepath
		if (drivelevel==false)
		GUI.TextField (new Rect(50,84,430,32),"Path: "+FileIO.dI.FullName);
		else
		GUI.TextField (new Rect(50,84,430,32),"Connected Storage: ");
		
		//parent button
		if (GUI.Button(new Rect(485,84,32,32),Icn_ParentFolder)) 
		{
			if (FileIO.dI.FullName!=FileIO.RootDir && drivelevel==false)
			{
				FileIO.dI=FileIO.dI.Parent;
			}
			else
			{
				drivelevel=true;
				drives = System.IO.Directory.GetLogicalDrives();
				
				//get valid drives
				validdrives = new List<string>();
				foreach(string drive in drives)
				{
					bool isvalid;
					try
					{
						//trial drive	
						oldDI=FileIO.dI;					
						FileIO.dI = new DirectoryInfo(drive);
						FileIO.dI.GetDirectories();
						//drive exists and accessible
						isvalid=true;
					}
					catch (Exception)
					{
					//couldnt access drive
					isvalid=false;
					}
					//revert
					FileIO.dI=oldDI;
					if (isvalid==true)
					{
						validdrives.Add(drive);
					}
				}
				
				
			}
		}
		
		
		//file/folder browser outline
		GUI.Box(new Rect(50,125,DialogueWidth-112,DialogueHeight-236), string.Empty,"BrowserFileBox");
		//cropped scroll area		
		GUILayout.BeginArea(new Rect(60,127,DialogueWidth-100,DialogueHeight-239));
		//begin scrollable area
		scrollPosition = GUILayout.BeginScrollView(scrollPosition);


		if (drivelevel==false)
		{

			//folder list
			foreach (DirectoryInfo d in FileIO.dI.GetDirectories())
			{
				if (File.Exists(d.FullName+sep+FileIO.projectdatafile))//check folder isnt project
				{
					// Existing project folders are inert here, as in the create mode.
					GUILayout.Button( new GUIContent(d.Name,Icn_File_Project), "BrowserItem" ); 
				}
				else
				{
					if( GUILayout.Button( new GUIContent(d.Name,Icn_SmallFolder), "BrowserItem" ) ) 
					{	
						try { d.GetDirectories(); FileIO.dI = d; } catch (Exception) { }
					}
				}			

			}
			

		}
		else
		{
			foreach(string d in validdrives)
			{
				if( GUILayout.Button( new GUIContent(d,Icn_SmallFolder), "BrowserItem" ) ) 
					{	
						//get out of root level
						oldDI=FileIO.dI;
						FileIO.dI = new DirectoryInfo(d);
						FileIO.dI.GetDirectories();
						//new root
						FileIO.RootDir=FileIO.dI.Root.ToString();
												
						drivelevel=false;
					}
			}
		}


		//end scrollable area
		GUILayout.EndScrollView();
		GUILayout.EndArea();
		
		
		

		GUI.Label(new Rect(50,275,DialogueWidth-50,40),"Enter a unique name for the project:","BrowserExtList");

		newprojectname=GUI.TextField (new Rect(50,305,340,32),newprojectname,100);
		
		//save
		if (GUI.Button(new Rect(DialogueWidth-200,305,80,40),"Save","BrowserRoundButton")) {
			
			//convert typed in name
			string newname=newprojectname.ToLower();
			// The name is converted as in project creation: "My Room" becomes "my_room" plus
			// FileIO.projectfolderamend.
			newname=newname.Replace(" ","_");
			err=string.Empty;

			if (newname!=string.Empty)
			{
				//add extension
				newname=newname+FileIO.projectfolderamend;//the files
				
				//check it has valid characters				
			if (newname.IndexOfAny(" \\ / : * ? \" < > | ' & # ".ToCharArray())>=0)
			{
				
				err="Please remove these \\ / : * ? \" < > | ' & # symbols from project name!";
			}
			else
			{
			
			//build path
			string mypath=FileIO.dI.FullName+sep+newname;

			//file exists already
			if (Directory.Exists(mypath))
			{
				err="Folder with this project name already exists!";
			}
			else
			{
					//attempt to create new project
					FileIO.ProjectCreate(newprojectname,mypath);
					// ProjectCreate runs first with the new folder path, then ProjectCopyData
					// copies into that same path. The current folder, name and data file path are
					// all updated before SaveHandle is called.
					FileIO.ProjectCopyData(mypath);//copy over data and textures
					FileIO.CurProjectFolder=mypath;
					FileIO.CurProjectName=newprojectname;
					FileIO.path=mypath+sep+FileIO.projectdatafile;
					FileIO.SaveHandle(); //Save
					FileIO.CloseGUI();
			}
			}
			
			}
			else
			{
				err="Please enter a name for this project!";
			}
		}

		
		//display error message
		if (err!=string.Empty)
		{
			GUI.Label(new Rect(50,335,DialogueWidth-50,40),err,"BrowserErrorText");
		}		
		
		//cancel
		if (GUI.Button(new Rect(DialogueWidth-120,305,80,40),"Cancel","BrowserRoundButton")) {
				FileIO.CloseGUI();
		}			
		return string.Empty;
	}	
	
	
	
	//icon file
	void GetIcon(string ext)
	{
		bool found=false;
		// The pattern is lower-cased, so the upper-case copies made in Start match the same cases.
		// Only whole patterns in the "*.ext" form are matched.
		switch (ext.ToLower())
		{
			case "*.obj": Icon = Icn_File_3d; found=true; 	break;
			case "*.dae": Icon = Icn_File_3d; found=true;	break;

			case "*.jpg": Icon = Icn_File_Image; found=true; 	break;
			case "*.png": Icon = Icn_File_Image; found=true; 	break;

			case "*.ogg": Icon = Icn_File_Audio; found=true; 	break;
			case "*.mp3": Icon = Icn_File_Audio; found=true; 	break;
			case "*.wav": Icon = Icn_File_Audio; found=true; 	break;

			case "*.ogv": Icon = Icn_File_Movie; found=true; 	break;
			case "*.mp4": Icon = Icn_File_Movie; found=true; 	break;
			case "*.wmv": Icon = Icn_File_Movie; found=true; 	break;
		}		
		
		// Any pattern not listed above, including the empty one, gets the generic file icon.
		if (!found)
		{
			Icon = Icn_File;
		}
	}
	




}
