/// <summary>
/// Rebuilds a saved project from its XML file, read locally or over HTTP, reversing the format
/// written on close. Start resolves the project folder and hands the path to the Load coroutine.
/// Load checks the version headers, registers the project, and loads mesh files, textures and
/// library asset bundles. Only then does it rebuild materials, the GameObject tree and each
/// object's components. GetSceneGraph and GetObjectData share _goList, which maps the IDs saved in
/// the file to the newly created objects. When Load ends, the dialog is hidden and the component
/// removes itself.
/// </summary>
public class ProjectLoad : UnityEngine.MonoBehaviour {
    public string PrjPath;
    public string wwwPath;

    System.Xml.XmlDocument xdoc;
    System.Xml.XmlElement xdocElement;
    DialogueBox.Dialogue dialogue = new DialogueBox.Dialogue();

    /// <summary>
    /// Folder that holds the project file; the mesh and texture subfolders are looked up beneath
    /// it.
    /// </summary>
    string basepath;
    string ProjectName;
    UnityEngine.GameObject existingPrefab;

    System.Collections.Generic.List<string> MeshPaths;
    System.Collections.Generic.List<string> TexturePaths;
    System.Collections.Generic.List<string> AssetPaths;

    class GoList {
        public UnityEngine.GameObject Go;
        public string Name;
        public int Id;
    }

    /// <summary>
    /// Stack of parents during the hierarchy rebuild; its top is the object that new children are
    /// attached to.
    /// </summary>
    System.Collections.Generic.Stack<UnityEngine.GameObject> LastParent;
    System.Collections.Generic.List<GoList> _goList;

    void Start() {
        dialogue.Message("Loading Project...", 200f, 40f, true);
        if (PrjPath != string.Empty) {
            if (!PrjPath.Contains("http://") && !PrjPath.Contains("https://")) {
                basepath = System.IO.Path.GetDirectoryName(PrjPath);
                wwwPath = "file://" + PrjPath;
            } else {
                basepath = PrjPath.IndexOf("/") == -1 ? string.Empty : PrjPath.Substring(0, PrjPath.LastIndexOf("/"));
                wwwPath = PrjPath;
            }
            StartCoroutine(Load(wwwPath));
        } else {
            // Without a path, the load is reported as failed straight away.
            FileIO.Loaded(false);
            dialogue.Disappear();
            UnityEngine.Object.Destroy(this);
        }
    }

    public System.Collections.IEnumerator Load(string path) {
        UnityEngine.WWW loader = new UnityEngine.WWW(path);
        // Yielding the WWW suspends the coroutine until the download finishes.
        yield return loader;

        if (loader.error != null) {
            UnityEngine.Debug.Log("File Not Found");
            FileIO.Loaded(false);
        } else {
            xdoc = new System.Xml.XmlDocument();
            xdoc.LoadXml(loader.text);
            // The first element with the tag FileIO.projectXMLmainbodytag is the root from which
            // every later section lookup starts.
            xdocElement = (System.Xml.XmlElement)xdoc.GetElementsByTagName(FileIO.projectXMLmainbodytag)[0];

            // A version mismatch stops the rebuild, but the header colors have already been
            // applied by then.
            bool canload = ReadProjectHeader();
            if (canload) {
                FileIO.isProject = true;
                FileIO.CurProjectFolder = basepath;
                FileIO.CurProjectName = ProjectName;
                name = "Project:" + ProjectName;
                FileIO.ProjectRegister();
                GetMeshPaths();
                // Mesh files not referenced in the XML are deleted before any mesh is read, so
                // only referenced ones are loaded.
                RemoveUnusedMesh();
                foreach (string mpath in MeshPaths) {
                    UnityEngine.Mesh mesh = ProjectModelLoad.ReadMesh(mpath);
                    // The file name without its extension becomes the mesh name, the same string
                    // the XML uses to refer to the mesh.
                    mesh.name = System.IO.Path.GetFileNameWithoutExtension(mpath);
                    AssetManager.UserMesh.Add(mesh);
                }
                GetTexturePaths();
                foreach (string tpath in TexturePaths) {
                    UnityEngine.WWW texloader = new UnityEngine.WWW(tpath);
                    // Textures are fetched one at a time in the order GetTexturePaths sorted them,
                    // which keeps the gobo order stable.
                    yield return texloader;
                    if (texloader.error != null)
                    {
                        UnityEngine.Debug.Log("failed to load texture path : " + tpath);
                    }
                    else
                    {
                        UnityEngine.Texture2D srctex;
                        UnityEngine.Texture2D copytex;
                        // Names containing _BumpMap get the bump mipmap setting and trilinear
                        // filtering; every other texture uses FileIO.Mipmapping.
                        if (System.IO.Path.GetFileNameWithoutExtension(tpath).Contains("_BumpMap"))
                        {
                            srctex = new UnityEngine.Texture2D(texloader.texture.width, texloader.texture.height, texloader.texture.format, FileIO.MipmapBump);
                            copytex = new UnityEngine.Texture2D(texloader.texture.width, texloader.texture.height, texloader.texture.format, FileIO.MipmapBump);
                            copytex.filterMode = UnityEngine.FilterMode.Trilinear;
                        }
                        else
                        {
                            srctex = new UnityEngine.Texture2D(texloader.texture.width, texloader.texture.height, texloader.texture.format, FileIO.Mipmapping);
                            copytex = new UnityEngine.Texture2D(texloader.texture.width, texloader.texture.height, texloader.texture.format, FileIO.Mipmapping);
                        }
                        // The texture created above is never used, so it is freed before its
                        // reference is replaced. The Destroy call below frees the WWW texture.
                        UnityEngine.Object.Destroy(srctex);
                        srctex = texloader.texture;
                        // Only mip level 0 is copied; Apply(true) then regenerates the lower mip
                        // levels from it, and Compress(true) compresses the copy with high
                        // quality.
                        copytex.SetPixels(srctex.GetPixels(0), 0);
                        copytex.Apply(true);
                        copytex.Compress(true);
                        copytex.name = System.IO.Path.GetFileNameWithoutExtension(tpath);
                        // Names containing _Gobo go to AssetManager.Gobos instead of the user
                        // textures.
                        if (copytex.name.Contains("_Gobo")) {
                            AssetManager.Gobos.Add(copytex);
                        } else {
                            AssetManager.UserTexture.Add(copytex);
                        }
                        UnityEngine.Object.Destroy(srctex);
                    }
                }
                GetLibAssetData();
                foreach (string BundlePath in AssetPaths) {
                    // load asset bundles
                    string apath = BundlePath;
                    if (!apath.Contains("http://")) {
                        apath = "file://" + apath;
                    }
                    UnityEngine.WWW aloader = new UnityEngine.WWW(apath);
                    yield return aloader;

                    if (aloader.error != null) {
                        UnityEngine.Debug.Log("Issue Loading Library Item " + System.IO.Path.GetFileNameWithoutExtension(apath) + " For This Project");
                    } else {
                        aloader.assetBundle.LoadAll();
                        System.Collections.Generic.List<UnityEngine.GameObject> ms = new System.Collections.Generic.List<UnityEngine.GameObject>();
                        // Only the main asset and those of its direct children that carry a
                        // MeshFilter are passed on; grandchildren are not examined.
                        UnityEngine.GameObject PrefabGO = aloader.assetBundle.mainAsset as UnityEngine.GameObject;
                        if (PrefabGO.GetComponent<UnityEngine.MeshFilter>() != null) {
                            ms.Add(PrefabGO);
                        }
                        foreach (UnityEngine.Transform child in PrefabGO.transform) {
                            if (child.GetComponent<UnityEngine.MeshFilter>() != null) {
                                ms.Add(child.gameObject);
                            }
                        }
                        if (ms.Count > 0)
                        {
                            FileIO.AllUniqueAssetsToManager(ms.ToArray(), true);
                        }
                        // Unload(false) frees the bundle data but keeps the objects already loaded
                        // from it.
                        aloader.assetBundle.Unload(false);
                    }
                }
                // Materials must exist before components are rebuilt, and the hierarchy must exist
                // before GetObjectData looks up objects by their saved IDs. The project and the
                // prefab copies (TraverseScene) stay inactive meanwhile, so each script's one Awake
                // comes after its saved values are in and sets it up from them.
                GetMaterialData();
                gameObject.active = false;
                GetSceneGraph();
                GetObjectData();
                gameObject.active = true;
                FileIO.Loaded(true);
            } else {
                FileIO.Loaded(false);
            }
        }
        // Reached after success and after either failure branch.
        dialogue.Disappear();
        UnityEngine.Object.Destroy(this);
    }

    /// <summary>
    /// Reads Project_Info: returns whether the app version allows loading, and applies the saved
    /// background and ambient colors either way.
    /// </summary>
    bool ReadProjectHeader() {
        bool canload = false;
        ProjectName = xdocElement["Project_Info"]["Project_Name"].InnerXml;
        if (FileIO.Versioning) {
            string xmlversion = xdocElement["Project_Info"]["AppVersion"].InnerXml;

            // Parsed with en-US rules, so 1.5 means one and a half on any machine.
            float newVersion = System.Convert.ToSingle(xmlversion.Trim(), new System.Globalization.CultureInfo("en-US"));
            // Method 0 accepts projects saved by this version or an older one; any other method
            // requires an exact match. With AppVersion 1.2, a 1.1 project loads under method 0 but
            // is rejected otherwise.
            if (FileIO.VersioningMethod == 0) {
                if (newVersion <= FileIO.AppVersion) {
                    canload = true;
                } else {
                    UnityEngine.Debug.Log("Wrong Version - Project is Newer than Application Version, download version " + newVersion);
                    canload = false;
                }
            } else {
                if (newVersion == FileIO.AppVersion) {
                    canload = true;
                } else {
                    UnityEngine.Debug.Log("Wrong Version - Project is Version: " + newVersion + ", Application is Version: " + FileIO.AppVersion);
                    canload = false;
                }
            }
        } else {
            canload = true;
        }
        //library version
        if (FileIO.useLibAssetBundles && FileIO.currentlibraryversion != 0f) {
            if (xdocElement["Project_Info"]["AssetLibVersion"] != null) {
                string libxmlversion = xdocElement["Project_Info"]["AssetLibVersion"].InnerXml;

                float libnewVersion = System.Convert.ToSingle(libxmlversion.Trim(), new System.Globalization.CultureInfo("en-US"));

                if (libnewVersion <= FileIO.currentlibraryversion) {
                } else {
                    UnityEngine.Debug.Log("The Assets Library used by the Project is newer than your Asset Library, Download Asset Library version: " + libnewVersion);
                    UnityEngine.Debug.Log("Warning some object may be missing");
                }
            } else {
                UnityEngine.Debug.Log("This project references no assets as library folder was missing when initially saved");
            }
        }
        System.Globalization.CultureInfo ic = System.Globalization.CultureInfo.InvariantCulture;
        if (xdocElement["Project_Info"]["BGColor"] != null) {
            string[] colbg = xdocElement["Project_Info"]["BGColor"].InnerText.Replace(',', '.').Split(":".ToCharArray());

            // Colors are stored as four values separated by colons, written with the decimal
            // separator of the saving machine's culture; a comma is read as the decimal point, so
            // the values read the same under every locale.
            Toolset.BGColor = new UnityEngine.Color(float.Parse(colbg[0], ic), float.Parse(colbg[1], ic), float.Parse(colbg[2], ic), float.Parse(colbg[3], ic));
        }
        if (xdocElement["Project_Info"]["ACColor"] != null) {
            string[] colac = xdocElement["Project_Info"]["ACColor"].InnerText.Replace(',', '.').Split(":".ToCharArray());

            Toolset.AmbientColor = new UnityEngine.Color(float.Parse(colac[0], ic), float.Parse(colac[1], ic), float.Parse(colac[2], ic), float.Parse(colac[3], ic));
        }
        // Preferences are applied even when canload is false.
        Toolset.ApplyPrefs();
        return canload;
    }

    void GetMeshPaths() {
        MeshPaths = new System.Collections.Generic.List<string>();
        string slash = System.IO.Path.DirectorySeparatorChar.ToString();
        // If the mesh folder is missing, MeshPaths stays empty.
        if (System.IO.Directory.Exists(basepath + slash + FileIO.projectmeshfolder)) {
            System.IO.DirectoryInfo dirS = new System.IO.DirectoryInfo(basepath + slash + FileIO.projectmeshfolder);
            foreach (System.IO.FileInfo fi in dirS.GetFiles("*" + FileIO.projectmeshext)) {
                MeshPaths.Add(basepath + slash + FileIO.projectmeshfolder + slash + fi.Name);
            }
        }
    }

    /// <summary>
    /// Keeps a mesh file only if its name without extension matches the text of some
    /// UnityEngine.Mesh element anywhere in the file. With files named a and b on disk and only a
    /// referenced, b is deleted from the project and MeshPaths ends with just a's path.
    /// </summary>
    void RemoveUnusedMesh() {
        System.Collections.Generic.Dictionary<string, int> meshdict = new System.Collections.Generic.Dictionary<string, int>();
        foreach (System.Xml.XmlNode item in xdoc.GetElementsByTagName("UnityEngine.Mesh")) {
            if (!meshdict.ContainsKey(item.InnerXml)) {
                meshdict.Add(item.InnerXml, 1);
            } else {
                meshdict[item.InnerXml] += 1;
            }
        }
        System.Collections.Generic.List<string> compmesh = new System.Collections.Generic.List<string>();
        foreach (string m in MeshPaths) {
            string meshname = System.IO.Path.GetFileNameWithoutExtension(m);
            if (!meshdict.ContainsKey(meshname)) {
                FileIO.DeleteMeshFromProject(meshname);
            } else {
                compmesh.Add(m);
            }
        }
        // The kept paths are rebuilt from compmesh rather than removed while MeshPaths is being
        // enumerated.
        MeshPaths.Clear();
        MeshPaths.AddRange(compmesh.ToArray());
    }

    void GetTexturePaths() {
        TexturePaths = new System.Collections.Generic.List<string>();
        string slash = System.IO.Path.DirectorySeparatorChar.ToString();
        if (System.IO.Directory.Exists(basepath + slash + FileIO.projecttexturefolder)) {
            System.IO.DirectoryInfo dirS = new System.IO.DirectoryInfo(basepath + slash + FileIO.projecttexturefolder);
            // Oldest first: FileIO adds each loaded gobo at the end of AssetManager.Gobos, and a
            // Profile Spot keeps its gobo as an index into that list.
            foreach (System.IO.FileInfo fi in System.Linq.Enumerable.OrderBy(dirS.GetFiles("*.png"), f => f.LastWriteTimeUtc)) {
                TexturePaths.Add("file://" + basepath + slash + FileIO.projecttexturefolder + slash + fi.Name);
            }
        }
    }

    void GetMaterialData() {
        // Distinct names of the materials already in UserMaterial, given to XmlToMaterial along
        // with each saved Material element.
        System.Collections.Generic.List<string> matnames = new System.Collections.Generic.List<string>();
        foreach (UnityEngine.Material item in AssetManager.UserMaterial) {
            if (!matnames.Contains(item.name)) {
                matnames.Add(item.name);
            }
        }
        System.Xml.XmlNodeList matlist = xdocElement["Material_Data"].ChildNodes;
        foreach (System.Xml.XmlNode mat in matlist) {
            ComponentXml.XmlToMaterial(mat.OuterXml, matnames);
        }
    }

    /// <summary>
    /// Collects bundle paths for each saved library name that matches a known library element.
    /// Names already in UsedAssetBundles are skipped, so a bundle named twice, here or in an
    /// earlier load, is queued once.
    /// </summary>
    void GetLibAssetData() {
        AssetPaths = new System.Collections.Generic.List<string>();
        System.Xml.XmlNodeList libnodes = xdocElement["LibAsset_Data"].ChildNodes;
        foreach (System.Xml.XmlNode libnode in libnodes) {
            foreach (FileIO.LibraryElements libelem in FileIO.LibElements) {
                if (libelem.name == libnode.InnerText) {
                    if (AssetManager.UsedAssetBundles.Count == 0) {
                        AssetPaths.Add(libelem.Localassetpath);
                    } else {
                        bool isdupli = false;
                        foreach (string assets in AssetManager.UsedAssetBundles) {
                            if (assets == libelem.name) {
                                isdupli = true;
                                break;
                            }
                        }
                        if (!isdupli) {
                            AssetPaths.Add(libelem.Localassetpath);
                        }
                    }
                    // The name is appended on every match, including names already listed.
                    AssetManager.UsedAssetBundles.Add(libelem.name);
                }
            }
        }
    }

    void GetSceneGraph() {
        _goList = new System.Collections.Generic.List<GoList>();
        LastParent = new System.Collections.Generic.Stack<UnityEngine.GameObject>();

        System.Xml.XmlNodeList childnodes = xdocElement["Scene_Heirarchy"].ChildNodes;
        // Seeding the stack with this object makes every top-level saved object a child of the
        // project object.
        LastParent.Push(this.gameObject);
        foreach (System.Xml.XmlNode childnode in childnodes) {
            if (childnode.Name == "GameObject") {
                TraverseScene((System.Xml.XmlElement)childnode);
            }
        }
    }

    void TraverseScene(System.Xml.XmlElement Xelem) {
        UnityEngine.GameObject GO;
        // An object whose name contains FileIO.GOPrefabName is copied from the matching entry in
        // AssetManager.ProjectPrefabs; if there is no match, an empty GameObject with that name is
        // created instead.
        if (Xelem["GOName"].InnerText.Contains(FileIO.GOPrefabName)) {
            bool canuse = false;
            foreach (UnityEngine.GameObject e in AssetManager.ProjectPrefabs) {
                if (e.name == Xelem["GOName"].InnerText) {
                    existingPrefab = e;
                    canuse = true;
                    break;
                }
            }
            if (canuse) {
                // Instantiate copies the active state, so the copy starts inactive; the source is
                // reactivated at once.
                existingPrefab.active = false;
                GO = UnityEngine.Object.Instantiate((UnityEngine.Object)existingPrefab, UnityEngine.Vector3.zero, UnityEngine.Quaternion.identity) as UnityEngine.GameObject;
                existingPrefab.active = true;
            } else {
                UnityEngine.Debug.Log("ProjectLoad not finding inbuilt prefab : " + Xelem["GOName"].InnerText);
                GO = new UnityEngine.GameObject(Xelem["GOName"].InnerText);
            }
        } else {
            GO = new UnityEngine.GameObject(Xelem["GOName"].InnerText);
        }

        GO.transform.parent = LastParent.Peek().transform;
        // Active holds True or False as written on close.
        GO.active = System.Convert.ToBoolean(Xelem["Active"].InnerText);
        GO.layer = System.Convert.ToInt32(Xelem["Layer"].InnerText);
        GO.tag = Xelem["GOTag"].InnerText;

        GoList newGo = new GoList();
        // The saved ID is kept rather than the new instance ID, because GetObjectData needs it to
        // match GameObject_Data entries.
        newGo.Id = System.Convert.ToInt32(Xelem["GOID"].InnerText);
        newGo.Go = GO;
        newGo.Name = GO.name;

        _goList.Add(newGo);
        // Children of prefab objects are not rebuilt, matching the save side, which records no
        // children for them.
        if (!GO.name.Contains(FileIO.GOPrefabName)) {
            System.Xml.XmlNodeList childnodes = Xelem.ChildNodes;
            bool related = false;
            foreach (System.Xml.XmlNode childnode in childnodes) {
                if (childnode.Name == "GameObject") {
                    // The object is pushed only once, and only if it has a GameObject child, and
                    // it is popped after the last child, so later siblings in the XML attach to
                    // the right parent.
                    if (!related) {
                        related = true;
                        LastParent.Push(GO);
                    }
                    TraverseScene((System.Xml.XmlElement)childnode);
                }
            }
            if (related) {
                LastParent.Pop();
            }
        }
    }

    void GetObjectData() {
        System.Xml.XmlNodeList childnodes = xdocElement["GameObject_Data"].ChildNodes;
        foreach (System.Xml.XmlNode child in childnodes) {
            // GOID values are instance IDs from the saving session, so each one is resolved
            // through _goList to the object built in this load.
            int xGOID = System.Convert.ToInt32(child["GOID"].InnerText);
            GoList GoEnt = _goList.Find(delegate(GoList item) {
                return item.Id == xGOID;
            }
            );
            ComponentXml.XMLToComponents(child.OuterXml.ToString(), GoEnt.Go);
        }
    }
}
