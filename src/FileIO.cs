using UnityEngine;
using System;
using System.IO;
using System.Xml;
using System.Reflection;
using System.Globalization;
using System.Collections.Generic;

/// <summary>
/// The program's file and project manager. It keeps the settings and names the readers and
/// writers share, the folders under the data folder (projects, the project list, the library),
/// opens FileGUI in the mode each menu entry needs and hands the chosen path to the reader or
/// writer for it (ProjectLoad, ProjectSave, DAE, AssetBundleLoad), then finishes them in Loaded
/// and Saved. A project is a folder holding projectdatafile, a mesh folder and a texture folder.
/// </summary>
public static class FileIO
{
	//---------------
	// settings and names
	//---------------
	public static float AppVersion = 1.0f;
	// 0 Windows, 1 a platform whose file names are case sensitive (FileGUI lists both spellings).
	public static int OS = (Path.DirectorySeparatorChar == '\\') ? 0 : 1;
	public static string projectXMLmainbodytag = "Stage_Project";
	public static string projectdatafile = "project.stage";
	public static string projectfolderamend = "_stage";
	public static string projectmeshfolder = "Meshes";
	public static string projectmeshext = ".mesh";
	public static string projecttexturefolder = "Textures";
	// Objects whose names hold GOPrefabName are saved without their children and rebuilt from
	// AssetManager.ProjectPrefabs. Library models carry ABPrefabName, which holds GOPrefabName too.
	public static string GOPrefabName = "_Prefab";
	public static string ABPrefabName = "_Lib_Prefab";
	public static string userMTprefix = "user_";
	public static bool Versioning = true;
	public static int VersioningMethod = 0;
	public static float currentlibraryversion = 0f;
	public static bool useLibAssetBundles = true;
	public static bool Mipmapping = true;
	public static bool MipmapBump = true;
	public static float ModelMaxSize = 20f;
	public static float ModelMinSize = 0.1f;
	public static float ImportBumpStrength = 2f;
	public static bool EnforceSingleObj = false;
	public static bool DeleteUnusedResourcesOnSave = false;

	//---------------
	// state
	//---------------
	public static GameObject ProjectGO;
	public static bool isProject = false;
	public static string CurProjectFolder = string.Empty;
	public static string CurProjectName = string.Empty;
	public static bool ClosingProject = false;
	public static bool projectsaving = false;
	public static GameObject[] LastLoaded;
	public static string path = string.Empty;
	public static DirectoryInfo dI;
	public static DirectoryInfo LibDI;
	public static string RootDir = string.Empty;
	public static string currentlibpath = string.Empty;
	public static int GUIno = 1;
	public static string FileExt = string.Empty;
	public static string FBTitle = string.Empty;
	public static List<Projects> currentprojects = new List<Projects>();
	public static List<LibraryElements> LibElements = new List<LibraryElements>();

	public delegate void LoadCallback(GameObject[] loaded);

	public class Projects
	{
		public string name;
		public string projectfolder;
	}

	public class LibraryElements
	{
		public string name;				// bundle file name without extension
		public string Localassetpath;	// the bundle file
		public List<string> Dirs = new List<string>();	// library folders it shows in, e.g. "/[01] Staging"
		public Texture2D Thumbnail;
	}

	// what a menu asked for, and what is loading or saving now
	private const int REQ_PROJECT = 1, REQ_MODEL = 2, REQ_LIBRARY = 3, REQ_TEXTURE = 4;
	private const int SAVE_PROJECT = 1, SAVE_PROJECTAS = 2, SAVE_IMAGE = 3;
	private static int RequestType;
	private static int LoadType;
	private static int SaveType;
	private static LoadCallback Callback;
	private static bool ImportColliders = true;
	private static bool ImportToProject = true;

	private static string DataFolder;
	private static string ProjectListFile;
	private static GameObject FileGUIGO;
	private static GameObject OpGUI;
	private static GameObject SaverGO;
	private static GameObject PrefabHolder;
	private static string LastSavePath = string.Empty;

	private const string LibBundleExt = ".unity3d";
	private const string LibVersionFile = "library.txt";
	private static readonly string[] TextureProps = new string[] { "_MainTex", "_BumpMap", "_Illum", "_Cube" };

	// prefab materials as they were at start, and the assets that belong to the program or the
	// library rather than to one project
	private static Dictionary<Material, Material> InternalMats = new Dictionary<Material, Material>();
	private static Dictionary<Material, string> InternalNames = new Dictionary<Material, string>();
	private static HashSet<UnityEngine.Object> SharedAssets = new HashSet<UnityEngine.Object>();


	//-----------------------------------------------------------------
	// Folders, project list and library
	//-----------------------------------------------------------------

	/// <summary>
	/// Sets up the folders under Application.persistentDataPath: Projects (where the browsers
	/// start), the project list file and the Library (copied from the one beside the program when
	/// missing or older). Safe to call again: a second call with the same data folder only makes
	/// sure a project root exists.
	/// </summary>
	public static void PreInit()
	{
		string data = Application.persistentDataPath;
		if (string.IsNullOrEmpty(data))
		{
			data = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".stageplanner");
		}
		data = Path.GetFullPath(data).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);

		if (data != DataFolder)
		{
			DataFolder = data;
			string projects = Path.Combine(data, "Projects");
			Directory.CreateDirectory(projects);
			RootDir = new DirectoryInfo(projects).FullName;
			dI = new DirectoryInfo(RootDir);
			ProjectListFile = Path.Combine(data, "projects.txt");
			ReadProjectList();

			string lib = Path.Combine(data, "Library");
			InstallLibrary(lib);
			ReadLibrary(lib);
		}

		// An empty root until a project is opened, so the code that limits itself to the
		// project's objects always has one to test against.
		if (ProjectGO == null)
		{
			ProjectGO = new GameObject("Project");
		}
	}

	static void ReadProjectList()
	{
		currentprojects = new List<Projects>();
		if (ProjectListFile == null || !File.Exists(ProjectListFile)) return;
		foreach (string line in File.ReadAllLines(ProjectListFile))
		{
			string folder = line.Trim();
			if (folder == string.Empty) continue;
			if (!File.Exists(Path.Combine(folder, projectdatafile))) continue;
			if (currentprojects.Exists(p => p.projectfolder == folder)) continue;
			Projects np = new Projects();
			np.name = ReadProjectName(folder);
			np.projectfolder = folder;
			currentprojects.Add(np);
		}
	}

	static void WriteProjectList()
	{
		if (ProjectListFile == null) return;
		List<string> lines = new List<string>();
		foreach (Projects p in currentprojects)
		{
			lines.Add(p.projectfolder);
		}
		File.WriteAllLines(ProjectListFile, lines.ToArray());
	}

	static string ReadProjectName(string folder)
	{
		try
		{
			XmlDocument doc = new XmlDocument();
			doc.Load(Path.Combine(folder, projectdatafile));
			XmlElement info = doc.DocumentElement["Project_Info"];
			if (info != null && info["Project_Name"] != null && info["Project_Name"].InnerText != string.Empty)
			{
				return info["Project_Name"].InnerText;
			}
		}
		catch (Exception)
		{
		}
		return Path.GetFileName(folder);
	}

	/// <summary>
	/// Keeps the current project at the top of the project list, which is written to the data
	/// folder so the list shows it at the next start.
	/// </summary>
	public static void ProjectRegister()
	{
		if (string.IsNullOrEmpty(CurProjectFolder)) return;
		string folder = Path.GetFullPath(CurProjectFolder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);

		currentprojects.RemoveAll(p => p.projectfolder == folder || !File.Exists(Path.Combine(p.projectfolder, projectdatafile)));
		Projects np = new Projects();
		np.name = (CurProjectName != string.Empty) ? CurProjectName : Path.GetFileName(folder);
		np.projectfolder = folder;
		currentprojects.Insert(0, np);
		WriteProjectList();
	}

	static float ReadLibraryVersion(string lib)
	{
		string vf = Path.Combine(lib, LibVersionFile);
		if (File.Exists(vf))
		{
			float v;
			if (float.TryParse(File.ReadAllText(vf).Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out v))
			{
				return v;
			}
		}
		return Directory.Exists(lib) ? 1f : 0f;
	}

	// The library that ships beside the program is copied into the data folder when that has none
	// or an older one.
	static void InstallLibrary(string lib)
	{
		string shipped = Path.Combine(AppContext.BaseDirectory, "Library");
		if (!Directory.Exists(shipped)) return;
		if (Directory.Exists(lib) && ReadLibraryVersion(lib) >= ReadLibraryVersion(shipped)) return;
		CopyFolder(shipped, lib);
	}

	static void CopyFolder(string from, string to)
	{
		Directory.CreateDirectory(to);
		foreach (string f in Directory.GetFiles(from))
		{
			File.Copy(f, Path.Combine(to, Path.GetFileName(f)), true);
		}
		foreach (string d in Directory.GetDirectories(from))
		{
			CopyFolder(d, Path.Combine(to, Path.GetFileName(d)));
		}
	}

	/// <summary>
	/// Every bundle file under the library is one element, named after the file. The same name in
	/// several folders is one element shown in each of them; Dirs holds those folders relative to
	/// the library root, starting with a separator, as FileGUI matches them.
	/// </summary>
	static void ReadLibrary(string lib)
	{
		LibElements = new List<LibraryElements>();
		currentlibraryversion = 0f;
		currentlibpath = string.Empty;
		LibDI = null;
		if (!Directory.Exists(lib))
		{
			Debug.Log("No library folder found at " + lib);
			return;
		}
		LibDI = new DirectoryInfo(lib);
		currentlibpath = LibDI.FullName;
		currentlibraryversion = ReadLibraryVersion(lib);

		FileInfo[] bundles = LibDI.GetFiles("*" + LibBundleExt, SearchOption.AllDirectories);
		Array.Sort(bundles, delegate(FileInfo a, FileInfo b) { return string.CompareOrdinal(a.FullName, b.FullName); });
		foreach (FileInfo f in bundles)
		{
			string n = Path.GetFileNameWithoutExtension(f.Name);
			string dir = f.DirectoryName.Substring(currentlibpath.Length);
			LibraryElements e = LibElements.Find(x => x.name == n);
			if (e == null)
			{
				e = new LibraryElements();
				e.name = n;
				e.Localassetpath = f.FullName;
				e.Thumbnail = LoadThumbnail(f);
				LibElements.Add(e);
			}
			if (dir != string.Empty && !e.Dirs.Contains(dir))
			{
				e.Dirs.Add(dir);
			}
		}
	}

	// The thumbnail is the image beside the bundle with the same name, else the first image there.
	static Texture2D LoadThumbnail(FileInfo bundle)
	{
		string n = Path.GetFileNameWithoutExtension(bundle.Name);
		string img = null;
		foreach (string ext in new string[] { ".png", ".jpg" })
		{
			string p = Path.Combine(bundle.DirectoryName, n + ext);
			if (File.Exists(p)) { img = p; break; }
		}
		if (img == null)
		{
			string[] pngs = Directory.GetFiles(bundle.DirectoryName, "*.png");
			if (pngs.Length > 0) img = pngs[0];
		}
		Texture2D thumb = null;
		if (img != null)
		{
			WWW loader = new WWW("file://" + img);
			if (loader.error == null) thumb = loader.texture;
		}
		if (thumb == null)
		{
			thumb = new Texture2D(64, 64, TextureFormat.ARGB32, false);
		}
		thumb.name = "LibraryThumbnail " + n;
		return thumb;
	}


	//-----------------------------------------------------------------
	// Dialog
	//-----------------------------------------------------------------

	static void OpenGUI(int mode, string title, string ext)
	{
		CloseGUI();
		GUIno = mode;
		FBTitle = title;
		FileExt = ext;
		path = string.Empty;
		if (dI == null || !dI.Exists)
		{
			dI = new DirectoryInfo(RootDir);
		}
		FileGUIGO = new GameObject("FileIO");
		FileGUIGO.AddComponent<FileGUI>();
	}

	/// <summary>
	/// Closes the file dialog. The chosen path is cleared too: by then its reader or writer has
	/// taken it, and later GUI passes of the same frame must not hand it over again.
	/// </summary>
	public static void CloseGUI()
	{
		if (FileGUIGO != null)
		{
			FileGUI fg = FileGUIGO.GetComponent<FileGUI>();
			if (fg != null)
			{
				fg.enabled = false;
			}
			UnityEngine.Object.Destroy(FileGUIGO);
		}
		FileGUIGO = null;
		path = string.Empty;
	}

	public static void ProjectsMenu()
	{
		ReadProjectList();
		RequestType = REQ_PROJECT;
		OpenGUI(1, "Open Project", string.Empty);
	}

	public static void Load3d(bool makecollider, bool savetoproject, LoadCallback callback)
	{
		ImportColliders = makecollider;
		ImportToProject = savetoproject;
		Callback = callback;
		RequestType = REQ_MODEL;
		OpenGUI(0, "Import 3D Model (.DAE / .OBJ)", "*.dae,*.obj");
	}

	public static void LoadFromLibrary(LoadCallback callback)
	{
		Callback = callback;
		RequestType = REQ_LIBRARY;
		if (currentlibpath != string.Empty && (LibDI == null || !LibDI.Exists || !LibDI.FullName.StartsWith(currentlibpath)))
		{
			LibDI = new DirectoryInfo(currentlibpath);
		}
		OpenGUI(4, "Insert Library Model", "*" + LibBundleExt);
	}

	public static void LoadTexture()
	{
		RequestType = REQ_TEXTURE;
		OpenGUI(0, "Load Image", "*.png,*.jpg");
	}

	public static void SaveTexture()
	{
		if (AssetManager.CurrentImageToSave == null)
		{
			Debug.Log("There is no screenshot to save");
			return;
		}
		OpenGUI(5, "Save ScreenShot", "*.png");
	}

	public static void ProjectSaveAs()
	{
		if (!isProject)
		{
			Debug.Log("No project is open to save");
			return;
		}
		OpenGUI(6, "Save Project As", string.Empty);
	}


	//-----------------------------------------------------------------
	// Loading
	//-----------------------------------------------------------------

	/// <summary>
	/// Hands path to the reader for it: the project data file to ProjectLoad, a library bundle to
	/// AssetBundleLoad, .dae to DAE, .obj to OBJ and an image, when the image picker asked for one,
	/// to the texture reader. The readers report back through Loaded.
	/// </summary>
	public static void LoadHandle()
	{
		string p = path;
		path = string.Empty;
		if (string.IsNullOrEmpty(p) || !File.Exists(p))
		{
			Debug.Log("Nothing to load: " + p);
			return;
		}
		p = Path.GetFullPath(p);
		string ext = Path.GetExtension(p).ToLower();
		LastLoaded = null;
		OpGUI = FileGUIGO;

		if (Path.GetFileName(p) == projectdatafile || GUIno == 1 || GUIno == 2 || GUIno == 3)
		{
			StartProjectLoad(p);
		}
		else if (GUIno == 4 || ext == LibBundleExt)
		{
			LoadType = REQ_LIBRARY;
			GameObject loader = new GameObject("AssetBundleLoad");
			// The model is put beside the loader, so it lands under the project root.
			loader.transform.parent = ProjectGO.transform;
			AssetBundleLoad abl = loader.AddComponent<AssetBundleLoad>();
			abl.BundlePath = p;
			abl.InstantiateGO = true;
		}
		else if (RequestType == REQ_TEXTURE)
		{
			LoadType = REQ_TEXTURE;
			LoadTextureFile(p);
		}
		else if (ext == ".dae")
		{
			LoadType = REQ_MODEL;
			// DAE builds the model on its own object, which is the model's root.
			GameObject model = new GameObject(Path.GetFileNameWithoutExtension(p));
			model.transform.parent = ProjectGO.transform;
			DAE dae = model.AddComponent<DAE>();
			dae.objPath = p;
			dae.MakeCollider = ImportColliders;
			dae.SaveToProject = ImportToProject;
		}
		else if (ext == ".obj")
		{
			LoadType = REQ_MODEL;
			// OBJ, like DAE, builds the model on its own object, which is the model's root.
			GameObject model = new GameObject(Path.GetFileNameWithoutExtension(p));
			model.transform.parent = ProjectGO.transform;
			OBJ obj = model.AddComponent<OBJ>();
			obj.objPath = p;
			obj.MakeCollider = ImportColliders;
			obj.SaveToProject = ImportToProject;
		}
		else
		{
			LoadType = REQ_MODEL;
			Debug.Log("No reader for this file type: " + p);
			Loaded(false);
		}
	}

	static void StartProjectLoad(string p)
	{
		ProjectReset();
		LoadType = REQ_PROJECT;
		// ProjectLoad builds the hierarchy under its own object and names it "Project:<name>".
		ProjectGO = new GameObject("Project");
		ProjectLoad pl = ProjectGO.AddComponent<ProjectLoad>();
		pl.PrjPath = p;
	}

	/// <summary>
	/// Clears what the open project put into the scene and the asset lists, then lets every
	/// registered script reset itself (which puts the program's own materials back).
	/// </summary>
	static void ProjectReset()
	{
		if (ProjectGO != null)
		{
			UnityEngine.Object.Destroy(ProjectGO);
		}
		ProjectGO = null;
		isProject = false;
		CurProjectFolder = string.Empty;
		CurProjectName = string.Empty;
		ClosingProject = false;

		DestroyProjectAssets(AssetManager.UserMesh.ToArray());
		DestroyProjectAssets(AssetManager.UserTexture.ToArray());
		DestroyProjectAssets(AssetManager.UserMaterial.ToArray());
		AssetManager.UserMesh.Clear();
		AssetManager.UserTexture.Clear();
		AssetManager.UserMaterial.Clear();
		AssetManager.UsedAssetBundles.Clear();
		AssetManager.Gobos.RemoveAll(g => g == null || g.name.Contains("_Gobo"));

		foreach (MonoBehaviour r in AssetManager.Resetter.ToArray())
		{
			if (r == null) continue;
			MethodInfo reset = r.GetType().GetMethod("Reset", BindingFlags.Instance | BindingFlags.Public, null, Type.EmptyTypes, null);
			if (reset != null)
			{
				reset.Invoke(r, null);
			}
		}
		RegisterDrawingPrefabs();
	}

	static void DestroyProjectAssets(UnityEngine.Object[] assets)
	{
		foreach (UnityEngine.Object a in assets)
		{
			if (a != null && !SharedAssets.Contains(a))
			{
				UnityEngine.Object.Destroy(a);
			}
		}
	}

	// The drawing tools' prefabs are what drawn objects are rebuilt from when a project loads; each is
	// named as its drawn objects are.
	static void RegisterDrawingPrefabs()
	{
		foreach (DrawObject d in Resources.FindObjectsOfTypeAll(typeof(DrawObject)))
		{
			foreach (GameObject g in d.DrawingPrefabs)
			{
				if (!AssetManager.ProjectPrefabs.Contains(g))
				{
					AssetManager.ProjectPrefabs.Add(g);
				}
			}
		}
	}

	static void LoadTextureFile(string p)
	{
		WWW loader = new WWW("file://" + p);
		if (loader.error != null)
		{
			Debug.Log("The image could not be read: " + p);
			Loaded(false);
			return;
		}
		Texture2D src = loader.texture;
		bool gobo = ImagePicker.Gobo;
		// Gobos are made into light cookies, which are 128 x 128.
		int w = gobo ? 128 : src.width;
		int h = gobo ? 128 : src.height;
		Texture2D tex = new Texture2D(w, h, TextureFormat.ARGB32, Mipmapping);
		if (w == src.width && h == src.height)
		{
			tex.SetPixels(src.GetPixels(0), 0);
		}
		else
		{
			Color[] px = new Color[w * h];
			for (int y = 0; y < h; y++)
			{
				for (int x = 0; x < w; x++)
				{
					px[y * w + x] = src.GetPixelBilinear((x + 0.5f) / w, (y + 0.5f) / h);
				}
			}
			tex.SetPixels(px, 0);
		}
		tex.Apply(true);
		UnityEngine.Object.Destroy(src);

		tex.name = userMTprefix + SafeName(Path.GetFileNameWithoutExtension(p)) + (gobo ? "_Gobo" : string.Empty);
		if (gobo)
		{
			SaveTextureToProject(tex, false, false);
			AssetManager.Gobos.Add(tex);
		}
		else
		{
			SaveTextureToProject(tex, false, true);
		}
		Loaded(true);
	}

	/// <summary>
	/// Finishes a load: a model or library load hands LastLoaded to the callback it was started
	/// with (null when it failed); a project that could not be opened brings the project list back.
	/// </summary>
	public static void Loaded(bool ok)
	{
		int type = LoadType;
		LoadType = 0;
		bool reopen = false;

		if (type == REQ_PROJECT)
		{
			if (ok && ProjectGO != null)
			{
				TidyPrefabNames(ProjectGO.transform);
				Debug.Log("Project loaded: " + CurProjectName);
			}
			else
			{
				Debug.Log("The project could not be opened");
				reopen = !isProject;
			}
		}
		else if (type == REQ_MODEL || type == REQ_LIBRARY)
		{
			LoadCallback cb = Callback;
			Callback = null;
			if (cb != null)
			{
				cb(ok ? LastLoaded : null);
			}
		}
		LastLoaded = null;

		if (FileGUIGO != null && FileGUIGO == OpGUI)
		{
			CloseGUI();
		}
		if (reopen)
		{
			ProjectsMenu();
		}
	}

	// Prefab copies made by ProjectLoad carry "(Clone)"; the saved name is what finds the prefab again.
	static void TidyPrefabNames(Transform t)
	{
		foreach (Transform child in t)
		{
			if (child.name.Contains(GOPrefabName))
			{
				child.name = child.name.Replace("(Clone)", string.Empty).Trim();
			}
			else
			{
				TidyPrefabNames(child);
			}
		}
	}


	//-----------------------------------------------------------------
	// Saving
	//-----------------------------------------------------------------

	/// <summary>
	/// Hands path to the writer for the dialog's mode: the screenshot for save-file mode, the
	/// project for the others. The writers report back through Saved.
	/// </summary>
	public static void SaveHandle()
	{
		string p = path;
		path = string.Empty;
		if (string.IsNullOrEmpty(p))
		{
			Debug.Log("No file to save to");
			return;
		}
		OpGUI = FileGUIGO;
		if (GUIno == 5)
		{
			SaveType = SAVE_IMAGE;
			LastSavePath = p;
			Texture2D image = AssetManager.CurrentImageToSave;
			if (image == null)
			{
				Saved(false);
				return;
			}
			ProjectModelSave.WriteTexture(image, p);
			Saved(File.Exists(p));
		}
		else
		{
			SaveType = (GUIno == 6) ? SAVE_PROJECTAS : SAVE_PROJECT;
			StartProjectSave(p);
		}
	}

	/// <summary>
	/// Saves the open project into its own data file.
	/// </summary>
	public static void ProjectSave()
	{
		if (!isProject || string.IsNullOrEmpty(CurProjectFolder))
		{
			Debug.Log("No project is open to save");
			projectsaving = false;
			return;
		}
		if (SaverGO != null)
		{
			// already saving (a key press reaches here once per GUI pass)
			return;
		}
		SaveType = SAVE_PROJECT;
		StartProjectSave(Path.Combine(CurProjectFolder, projectdatafile));
	}

	static void StartProjectSave(string p)
	{
		// ProjectSave updates the existing file, so a missing one gets its skeleton back first.
		if (!File.Exists(p))
		{
			WriteProjectSkeleton(p, CurProjectName);
		}
		projectsaving = true;
		LastSavePath = p;
		SaverGO = new GameObject("ProjectSave");
		global::ProjectSave ps = SaverGO.AddComponent<global::ProjectSave>();
		ps.PrjPath = p;
	}

	public static void Saved(bool ok)
	{
		int type = SaveType;
		SaveType = 0;
		projectsaving = false;
		SaverGO = null;
		if (ok)
		{
			if (type == SAVE_PROJECTAS)
			{
				// The copy is now the open project.
				ProjectRegister();
				if (ProjectGO != null)
				{
					ProjectGO.name = "Project:" + CurProjectName;
				}
			}
			Debug.Log((type == SAVE_IMAGE ? "Image saved: " : "Project saved: ") + LastSavePath);
		}
		else
		{
			Debug.Log("The save did not complete: " + LastSavePath);
		}
		if (FileGUIGO != null && FileGUIGO == OpGUI)
		{
			CloseGUI();
		}
	}


	//-----------------------------------------------------------------
	// Project folders
	//-----------------------------------------------------------------

	/// <summary>
	/// Makes a new project folder with its mesh and texture folders and a data file holding what
	/// ProjectLoad and ProjectSave read first: the root tag, Project_Info with the name and version,
	/// and the empty sections.
	/// </summary>
	public static void ProjectCreate(string name, string folder)
	{
		Directory.CreateDirectory(folder);
		Directory.CreateDirectory(Path.Combine(folder, projectmeshfolder));
		Directory.CreateDirectory(Path.Combine(folder, projecttexturefolder));
		WriteProjectSkeleton(Path.Combine(folder, projectdatafile), name);
	}

	static void WriteProjectSkeleton(string file, string name)
	{
		XmlDocument doc = new XmlDocument();
		doc.AppendChild(doc.CreateXmlDeclaration("1.0", "utf-8", null));
		XmlElement root = doc.CreateElement(projectXMLmainbodytag);
		doc.AppendChild(root);

		XmlElement info = doc.CreateElement("Project_Info");
		root.AppendChild(info);
		XmlElement pname = doc.CreateElement("Project_Name");
		pname.InnerText = name;
		info.AppendChild(pname);
		XmlElement version = doc.CreateElement("AppVersion");
		version.InnerText = AppVersion.ToString(CultureInfo.InvariantCulture);
		info.AppendChild(version);
		if (useLibAssetBundles && currentlibraryversion != 0f)
		{
			XmlElement libversion = doc.CreateElement("AssetLibVersion");
			libversion.InnerText = currentlibraryversion.ToString(CultureInfo.InvariantCulture);
			info.AppendChild(libversion);
		}
		foreach (string section in new string[] { "Scene_Heirarchy", "GameObject_Data", "Material_Data", "LibAsset_Data" })
		{
			root.AppendChild(doc.CreateElement(section));
		}
		doc.Save(file);
	}

	/// <summary>
	/// Save As: copies the open project's meshes and textures into the new project folder.
	/// </summary>
	public static void ProjectCopyData(string folder)
	{
		if (string.IsNullOrEmpty(CurProjectFolder)) return;
		foreach (string sub in new string[] { projectmeshfolder, projecttexturefolder })
		{
			string from = Path.Combine(CurProjectFolder, sub);
			if (Directory.Exists(from))
			{
				CopyFolder(from, Path.Combine(folder, sub));
			}
		}
	}

	// A folder of the open project, made when missing; null when no project is open.
	static string ProjectSubFolder(string sub)
	{
		if (!isProject || string.IsNullOrEmpty(CurProjectFolder)) return null;
		string folder = Path.Combine(CurProjectFolder, sub);
		Directory.CreateDirectory(folder);
		return folder;
	}

	public static void DeleteMeshFromProject(string n)
	{
		DeleteProjectFile(projectmeshfolder, n + projectmeshext);
	}

	public static void DeleteTextureFromProject(string n)
	{
		DeleteProjectFile(projecttexturefolder, n + ".png");
	}

	// Only the file goes; the callers are still walking the asset lists.
	static void DeleteProjectFile(string sub, string file)
	{
		if (string.IsNullOrEmpty(CurProjectFolder)) return;
		string p = Path.Combine(Path.Combine(CurProjectFolder, sub), file);
		if (File.Exists(p))
		{
			File.Delete(p);
		}
	}


	//-----------------------------------------------------------------
	// Assets into the project and the asset manager
	//-----------------------------------------------------------------

	/// <summary>
	/// Writes a texture into the project's texture folder as <name>.png. Unless overwrite is set, a
	/// name already taken gets a number and the texture is renamed to it, since the file name is
	/// how the project finds it again. register also lists it in AssetManager.UserTexture.
	/// </summary>
	public static void SaveTextureToProject(Texture2D tex, bool overwrite, bool register)
	{
		if (tex == null) return;
		string folder = ProjectSubFolder(projecttexturefolder);
		string n = SafeName(tex.name);
		if (n == string.Empty) n = "texture";
		if (!overwrite)
		{
			n = UniqueName(n, folder, ".png", delegate(string c)
			{
				return AssetManager.UserTexture.Exists(t => t != null && t != tex && t.name == c)
					|| AssetManager.Gobos.Exists(t => t != null && t != tex && t.name == c);
			});
		}
		tex.name = n;
		if (folder != null)
		{
			ProjectModelSave.WriteTexture(tex, Path.Combine(folder, n + ".png"));
		}
		else
		{
			Debug.Log("No project is open, the texture " + n + " is not saved");
		}
		if (register && !AssetManager.UserTexture.Contains(tex))
		{
			AssetManager.UserTexture.Add(tex);
		}
	}

	/// <summary>
	/// Writes the meshes of the given objects into the project's mesh folder and lists them in
	/// AssetManager.UserMesh. The mesh is named after its file, which is what the saved components
	/// refer to.
	/// </summary>
	public static void SaveMeshesToProject(GameObject[] gos, bool overwrite)
	{
		if (gos == null) return;
		string folder = ProjectSubFolder(projectmeshfolder);
		foreach (GameObject go in gos)
		{
			if (go == null) continue;
			MeshFilter mf = go.GetComponent<MeshFilter>();
			if (mf == null) continue;
			Mesh m = mf.sharedMesh;
			if (m == null) continue;
			if (!overwrite && AssetManager.UserMesh.Contains(m)) continue;

			string n = SafeName(m.name.Replace(" Instance", string.Empty).Trim());
			if (n == string.Empty) n = SafeName(go.name);
			if (n == string.Empty) n = "mesh";
			if (!overwrite)
			{
				UnityEngine.Object[] meshes = Resources.FindObjectsOfTypeAll(typeof(Mesh));
				n = UniqueName(n, folder, projectmeshext, delegate(string c)
				{
					return Array.Exists(meshes, o => o != m && o.name == c);
				});
			}
			m.name = n;
			if (folder != null)
			{
				ProjectModelSave.WriteMesh(m, Path.Combine(folder, n + projectmeshext));
			}
			if (!AssetManager.UserMesh.Contains(m))
			{
				AssetManager.UserMesh.Add(m);
			}
		}
	}

	/// <summary>
	/// Lists the materials of the given objects in AssetManager.UserMaterial (a taken name gets a
	/// number unless overwrite is set, which replaces the material of that name), and their
	/// textures in UserTexture, writing any texture the project lacks.
	/// </summary>
	public static void SaveMaterialsToProject(GameObject[] gos, bool overwrite)
	{
		if (gos == null) return;
		foreach (GameObject go in gos)
		{
			if (go == null || go.renderer == null) continue;
			foreach (Material m in go.renderer.sharedMaterials)
			{
				if (m == null || AssetManager.UserMaterial.Contains(m)) continue;
				int same = AssetManager.UserMaterial.FindIndex(x => x != null && x.name == m.name);
				if (overwrite && same != -1)
				{
					AssetManager.UserMaterial[same] = m;
				}
				else
				{
					UnityEngine.Object[] mats = Resources.FindObjectsOfTypeAll(typeof(Material));
					// the saved objects find their materials by name, so none may be nameless
					string mn = (m.name.Trim() != string.Empty) ? m.name : go.name + "_Material";
					m.name = UniqueName(mn, null, null, delegate(string c)
					{
						return Array.Exists(mats, o => o != m && o.name == c);
					});
					AssetManager.UserMaterial.Add(m);
				}

				foreach (string p in TextureProps)
				{
					if (!m.HasProperty(p)) continue;
					Texture2D t = m.GetTexture(p) as Texture2D;
					if (t == null || AssetManager.UserTexture.Contains(t)) continue;
					string folder = ProjectSubFolder(projecttexturefolder);
					if (folder != null && !File.Exists(Path.Combine(folder, t.name + ".png")))
					{
						SaveTextureToProject(t, false, true);
					}
					else
					{
						AssetManager.UserTexture.Add(t);
					}
				}
			}
		}
	}

	/// <summary>
	/// Registers what a loaded library model brings: its materials and textures (by name, once
	/// each) and, with registerprefab, a copy of the model in AssetManager.ProjectPrefabs named
	/// "<bundle><ABPrefabName>", which is how a loading project finds it again.
	/// </summary>
	public static void AllUniqueAssetsToManager(GameObject[] gos, bool registerprefab)
	{
		if (gos == null) return;
		foreach (GameObject go in gos)
		{
			if (go == null) continue;
			if (go.renderer != null)
			{
				AllUniqueAssetsToManager(go.renderer.sharedMaterials, null, false);
			}
		}
		if (registerprefab && gos.Length > 0 && gos[0] != null)
		{
			RegisterPrefab(gos[0].transform);
		}
	}

	/// <summary>
	/// Lists materials and their textures in the asset manager unless one of the same name is
	/// there; these belong to the program or the library and outlive a project.
	/// </summary>
	public static void AllUniqueAssetsToManager(Material[] mats, GameObject[] gos, bool registerprefab)
	{
		if (mats != null)
		{
			foreach (Material m in mats)
			{
				if (m == null) continue;
				if (!AssetManager.UserMaterial.Exists(x => x != null && x.name == m.name))
				{
					AssetManager.UserMaterial.Add(m);
					SharedAssets.Add(m);
				}
				foreach (string p in TextureProps)
				{
					if (!m.HasProperty(p)) continue;
					Texture2D t = m.GetTexture(p) as Texture2D;
					if (t != null && !AssetManager.UserTexture.Exists(x => x != null && x.name == t.name))
					{
						AssetManager.UserTexture.Add(t);
						SharedAssets.Add(t);
					}
				}
			}
		}
		if (gos != null)
		{
			AllUniqueAssetsToManager(gos, registerprefab);
		}
	}

	static void RegisterPrefab(Transform t)
	{
		// The model's root: the object marked with ABPrefabName, else the top of the model below
		// the project root or below the bundle's holder.
		Transform root = t;
		while (root != null && !root.name.Contains(ABPrefabName)) root = root.parent;
		if (root == null)
		{
			root = t;
			while (root.parent != null && root.parent.parent != null && (ProjectGO == null || root.parent != ProjectGO.transform))
			{
				root = root.parent;
			}
		}
		string pname = root.name.Replace("(Clone)", string.Empty).Replace(ABPrefabName, string.Empty).Trim() + ABPrefabName;
		if (AssetManager.ProjectPrefabs.Exists(x => x != null && x.name == pname)) return;

		GameObject prefab;
		if (ProjectGO != null && root.IsChildOf(ProjectGO.transform))
		{
			// A live model: the prefab is a copy kept under an inactive holder, as prefabs are.
			if (PrefabHolder == null)
			{
				PrefabHolder = new GameObject("FileIO Prefabs");
				PrefabHolder.active = false;
			}
			prefab = UnityEngine.Object.Instantiate(root.gameObject) as GameObject;
			prefab.transform.parent = PrefabHolder.transform;
			prefab.transform.localPosition = Vector3.zero;
		}
		else
		{
			// The bundle's own root, which sits in its hidden holder already.
			prefab = root.gameObject;
		}
		prefab.name = pname;
		AssetManager.ProjectPrefabs.Add(prefab);
	}

	/// <summary>
	/// A library bundle now used by the project; LibAsset_Data lists one entry per use.
	/// </summary>
	public static void RegisterLoadedAsset(string n)
	{
		AssetManager.UsedAssetBundles.Add(n);
	}

	/// <summary>
	/// Keeps a copy of the program's own prefab materials so edits made during a project can be
	/// undone when the next project opens (RestoreInternalMats).
	/// </summary>
	public static void BackUpInternalMats(Material[] mats)
	{
		if (mats == null) return;
		foreach (Material m in mats)
		{
			if (m == null || InternalMats.ContainsKey(m)) continue;
			Material copy = new Material(m);
			// Not the material's own name, so lookups by name never find the copy.
			copy.name = "FileIO backup of " + m.name;
			InternalMats[m] = copy;
			InternalNames[m] = m.name;
			SharedAssets.Add(m);
		}
	}

	public static void RestoreInternalMats(Material[] mats)
	{
		if (mats == null) return;
		foreach (Material m in mats)
		{
			Material copy;
			if (m == null || !InternalMats.TryGetValue(m, out copy)) continue;
			m.shader = copy.shader;
			m.CopyPropertiesFromMaterial(copy);
			m.name = InternalNames[m];
		}
	}

	/// <summary>
	/// Finds a file a model refers to: the path as given, then relative to basepath, then by its
	/// file name (in any case) in basepath. Returns a file:// address when asurl is set.
	/// </summary>
	public static string ResolvePath(string file, string basepath, bool asurl)
	{
		string f = StripFileUrl(file ?? string.Empty);
		string b = StripFileUrl(basepath ?? string.Empty);
		if (Path.DirectorySeparatorChar != '\\')
		{
			f = f.Replace('\\', '/');
		}
		string found = null;
		if (Path.IsPathRooted(f) && File.Exists(f))
		{
			found = f;
		}
		else if (b != string.Empty)
		{
			string rel = Path.Combine(b, f.TrimStart('/', '\\'));
			string flat = Path.Combine(b, Path.GetFileName(f));
			if (!Path.IsPathRooted(f) && File.Exists(rel)) found = rel;
			else if (File.Exists(flat)) found = flat;
			else if (Directory.Exists(b))
			{
				foreach (string c in Directory.GetFiles(b))
				{
					if (string.Equals(Path.GetFileName(c), Path.GetFileName(f), StringComparison.OrdinalIgnoreCase))
					{
						found = c;
						break;
					}
				}
			}
			if (found == null) found = Path.IsPathRooted(f) ? f : rel;
		}
		else
		{
			found = f;
		}
		return asurl ? "file://" + found : found;
	}

	static string StripFileUrl(string s)
	{
		if (s.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
		{
			s = s.Substring(7);
			// file:///C:/x gives /C:/x
			if (s.Length > 2 && s[0] == '/' && s[2] == ':') s = s.Substring(1);
		}
		return Uri.UnescapeDataString(s);
	}

	// Asset names are file names in the project, so characters no file name may hold become "_".
	static string SafeName(string n)
	{
		if (n == null) return string.Empty;
		char[] bad = Path.GetInvalidFileNameChars();
		char[] c = n.Trim().ToCharArray();
		for (int i = 0; i < c.Length; i++)
		{
			if (Array.IndexOf(bad, c[i]) >= 0 || c[i] == '\\' || c[i] == '/' || c[i] == ':') c[i] = '_';
		}
		return new string(c);
	}

	static string UniqueName(string n, string folder, string ext, Predicate<string> taken)
	{
		string c = n;
		int i = 1;
		while ((folder != null && File.Exists(Path.Combine(folder, c + ext))) || taken(c))
		{
			c = n + "_" + i;
			i++;
		}
		return c;
	}
}
