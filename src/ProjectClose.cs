/// <summary>
/// Freezes the game clock, serializes the scene beneath FileIO.ProjectGO into an in-memory XML
/// document under a Checklist root, and prunes user meshes, materials and textures that the XML
/// does not reference. CloseProject drives every step from Start within one frame. The hierarchy
/// walk fills _goList, which the component pass then reads, so GetSceneGraph must run before
/// GetObjectData. Material pruning runs before materials are written, so dropped materials never
/// reach Material_Data; texture pruning runs last, so its tag search covers everything written
/// before it. Time settings are then restored, and the component and its GameObject are destroyed.
/// </summary>
public class ProjectClose : UnityEngine.MonoBehaviour {
    public string PrjPath;
    public string wwwPath;
    /// <summary>
    /// Holds Time.timeScale from before the freeze, e.g. 1, so CloseProject can put it back after
    /// setting it to 0.
    /// </summary>
    public float runtime;
    public float tfdtime;

    /// <summary>
    /// Document assembled by the helpers; each helper appends one section (Scene_Heirarchy,
    /// GameObject_Data, Material_Data) under xdocElement.
    /// </summary>
    System.Xml.XmlDocument xdoc;
    System.Xml.XmlElement xdocElement;

    UnityEngine.GameObject projectgo;
    System.Text.StringBuilder ProjectHeader;
    System.Text.StringBuilder SceneHeirarchy;
    System.Text.StringBuilder ProjectEnd;
    /// <summary>
    /// Pairs each visited GameObject with the name and instance ID recorded during the hierarchy
    /// walk; the ID ties Object_Data entries back to GOID values in Scene_Heirarchy.
    /// </summary>
    class GoList {
        public UnityEngine.GameObject Go;
        public string Name;
        public int Id;
    }

    System.Collections.Generic.List<GoList> _goList;

    void Start() {
        StartCoroutine(CloseProject());
    }

    public System.Collections.IEnumerator CloseProject() {
        //stop world
        runtime = UnityEngine.Time.timeScale;
        tfdtime = UnityEngine.Time.fixedDeltaTime;
        // With timeScale and fixedDeltaTime at 0, scaled time does not advance while the scene is
        // read.
        UnityEngine.Time.timeScale = 0f;
        UnityEngine.Time.fixedDeltaTime = 0f;

        //Get Xml Tree
        projectgo = FileIO.ProjectGO;
        xdoc = new System.Xml.XmlDocument();
        xdocElement = xdoc.CreateElement("Checklist");
        xdoc.AppendChild(xdocElement);
        GetSceneGraph();
        GetObjectData();
        RemoveUnusedMeshMat();
        GetMaterialData();
        RemoveUnusedTextures();

        //resume world
        UnityEngine.Time.timeScale = runtime;
        UnityEngine.Time.fixedDeltaTime = tfdtime;

        // Destroy takes effect at the end of the frame, so the coroutine still reaches its yield.
        UnityEngine.Object.Destroy(this);
        UnityEngine.Object.Destroy(gameObject);

        yield return null;
    }

    void GetSceneGraph() {
        _goList = new System.Collections.Generic.List<GoList>();
        SceneHeirarchy = new System.Text.StringBuilder();

        // Only the children of the project object are walked; the project object itself is not
        // written.
        foreach (UnityEngine.Transform t in projectgo.transform) {
            TraverseScene(t.gameObject);
        }

        System.Xml.XmlDocumentFragment scenefragment = xdoc.CreateDocumentFragment();
        // The fragment is built from concatenated strings; names and tags are escaped in
        // TraverseScene.
        scenefragment.InnerXml = SceneHeirarchy.ToString();

        System.Xml.XmlElement childobjects = xdoc.CreateElement("Scene_Heirarchy");
        childobjects.AppendChild(scenefragment);
        xdocElement.AppendChild(childobjects);
    }

    /// <summary>
    /// Appends one GameObject element and recurses before closing it, so the nesting in the XML
    /// mirrors the transform tree: child B of A is written as
    /// &lt;GameObject&gt;A...&lt;GameObject&gt;B...&lt;/GameObject&gt;&lt;/GameObject&gt;.
    /// </summary>
    void TraverseScene(UnityEngine.GameObject Cgo) {
        SceneHeirarchy.Append("<GameObject>");
        GoList newGo = new GoList();
        newGo.Go = Cgo;
        newGo.Name = Cgo.name;
        newGo.Id = Cgo.GetInstanceID();

        SceneHeirarchy.Append("<GOName>" + ComponentXml.EscapeXML(newGo.Name) + "</GOName>");
        SceneHeirarchy.Append("<GOID>" + newGo.Id + "</GOID>");
        // A bool concatenates as True or False.
        SceneHeirarchy.Append("<Active>" + Cgo.active + "</Active>");
        SceneHeirarchy.Append("<Layer>" + Cgo.layer + "</Layer>");
        SceneHeirarchy.Append("<GOTag>" + ComponentXml.EscapeXML(Cgo.tag) + "</GOTag>");

        _goList.Add(newGo);
        // An object whose name contains FileIO.GOPrefabName is recorded, but its children are not,
        // so only the prefab's root appears in the XML.
        if (!Cgo.name.Contains(FileIO.GOPrefabName)) {
            foreach (UnityEngine.Transform t in Cgo.transform) {
                TraverseScene(t.gameObject);
            }
        }
        SceneHeirarchy.Append("</GameObject>");
    }

    void GetObjectData() {
        System.Text.StringBuilder objectdatahd = new System.Text.StringBuilder();
        // Entries follow _goList order and carry the instance ID recorded for the same object in
        // Scene_Heirarchy.
        foreach (GoList g in _goList) {
            UnityEngine.GameObject go = g.Go;

            objectdatahd.Append("<Object_Data>");
            objectdatahd.Append("<GOID>" + go.GetInstanceID() + "</GOID>");
            objectdatahd.Append(ComponentXml.ComponentsToXML(go));
            objectdatahd.Append("</Object_Data>");
        }
        System.Xml.XmlDocumentFragment objectfragment = xdoc.CreateDocumentFragment();
        // Setting InnerXml parses the concatenated text, and an XmlException is thrown if any
        // appended fragment is not well-formed.
        objectfragment.InnerXml = objectdatahd.ToString();

        System.Xml.XmlElement objectdata = xdoc.CreateElement("GameObject_Data");
        objectdata.AppendChild(objectfragment);
        xdocElement.AppendChild(objectdata);
    }

    void RemoveUnusedMeshMat() {
        if (FileIO.DeleteUnusedResourcesOnSave) {
            System.Collections.Generic.Dictionary<string, int> meshdict = new System.Collections.Generic.Dictionary<string, int>();
            // Membership in meshdict decides what is kept: a user mesh survives only if its name
            // equals the text of some UnityEngine.Mesh element anywhere in the document. The
            // counts are not read here.
            foreach (System.Xml.XmlNode item in xdoc.GetElementsByTagName("UnityEngine.Mesh")) {
                if (!meshdict.ContainsKey(item.InnerXml)) {
                    meshdict.Add(item.InnerXml, 1);
                } else {
                    meshdict[item.InnerXml] += 1;
                }
            }
            foreach (UnityEngine.Mesh me in AssetManager.UserMesh) {
                if (!meshdict.ContainsKey(me.name)) {
                    UnityEngine.Debug.Log("Deleting Mesh - " + me.name + " , as not referenced");
                    FileIO.DeleteMeshFromProject(me.name);
                }
            }
            //now materials
            System.Collections.Generic.Dictionary<string, int> matdict = new System.Collections.Generic.Dictionary<string, int>();
            foreach (System.Xml.XmlNode item in xdoc.GetElementsByTagName("UnityEngine.Material")) {
                if (!matdict.ContainsKey(item.InnerXml)) {
                    matdict.Add(item.InnerXml, 1);
                } else {
                    matdict[item.InnerXml] += 1;
                }
            }
            // Unreferenced materials are gathered first and removed in a second loop, so
            // UserMaterial is not changed while it is being enumerated.
            System.Collections.Generic.List<UnityEngine.Material> removeme = new System.Collections.Generic.List<UnityEngine.Material>();
            foreach (UnityEngine.Material ma in AssetManager.UserMaterial) {
                if (!matdict.ContainsKey(ma.name)) {
                    removeme.Add(ma);
                }
            }
            foreach (UnityEngine.Material rmat in removeme) {
                UnityEngine.Debug.Log("Deleting Material - " + rmat.name + " , as not referenced");
                AssetManager.UserMaterial.Remove(rmat);
            }
        }
    }
    /// <summary>
    /// Writes one Material element for each entry left in UserMaterial after pruning.
    /// </summary>
    void GetMaterialData() {
        System.Text.StringBuilder objmatdata = new System.Text.StringBuilder();
        foreach (UnityEngine.Material m in AssetManager.UserMaterial) {
            objmatdata.Append("<Material>");
            objmatdata.Append(ComponentXml.MaterialToXml(m));
            objmatdata.Append("</Material>");
        }

        System.Xml.XmlDocumentFragment materialfragment = xdoc.CreateDocumentFragment();
        materialfragment.InnerXml = objmatdata.ToString();

        System.Xml.XmlElement materialdata = xdoc.CreateElement("Material_Data");
        materialdata.AppendChild(materialfragment);
        xdocElement.AppendChild(materialdata);
    }

    void RemoveUnusedTextures() {
        if (FileIO.DeleteUnusedResourcesOnSave) {
            System.Collections.Generic.Dictionary<string, int> texdict = new System.Collections.Generic.Dictionary<string, int>();
            // The search covers the whole document, including the Material_Data written just
            // before. A texture named by any UnityEngine.Texture2D element anywhere in the XML is
            // kept.
            foreach (System.Xml.XmlNode item in xdoc.GetElementsByTagName("UnityEngine.Texture2D")) {
                if (!texdict.ContainsKey(item.InnerXml)) {
                    texdict.Add(item.InnerXml, 1);
                } else {
                    texdict[item.InnerXml] += 1;
                }
            }
            foreach (UnityEngine.Texture2D te in AssetManager.UserTexture) {
                if (!texdict.ContainsKey(te.name)) {
                    UnityEngine.Debug.Log("Deleting Texture - " + te.name + " , as not referenced");
                    FileIO.DeleteTextureFromProject(te.name);
                }
            }
        }
    }
}
