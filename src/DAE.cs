/*
 * Imports a COLLADA (.dae) scene at runtime and rebuilds it as Unity GameObjects with meshes and
 * materials. Start turns the path into a URL and starts the Load coroutine, which downloads the
 * XML and hands it to ReadDAE, then fetches textures, resolves materials and calls Build; the
 * component destroys itself at the end. ReadDAE runs in a fixed order: up axis, materials, scene
 * graph (GetSceneGeo and ReadNodes), then for each referenced geometry its source data and its
 * faces go into the shared GeometryBuffer, and CheckScale centers and resizes last. The steps
 * share most of their state through fields, such as index offsets, the current geometry id, the
 * bounding box and treatasoneobject, which decides whether every instance is baked into one
 * world-space mesh or kept as a node hierarchy. Coordinates are converted from the file's up axis
 * into Unity's left-handed, Y-up frame as they are read.
 */
using UnityEngine;
using System;
using System.IO;
using System.Xml;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using System.Globalization;

public class DAE : MonoBehaviour
{
    public string objPath;
    /// <summary>
    /// When set, Build adds reduced mesh colliders to the objects that end up holding a non-empty
    /// mesh.
    /// </summary>
    public bool MakeCollider;
    /// <summary>
    /// When set, generated textures, meshes and materials are also passed to the FileIO save calls.
    /// </summary>
    public bool SaveToProject;
    /// <summary>
    /// Size bounds for CheckScale, overwritten from FileIO settings in Start; they are compared
    /// with the largest absolute bounding-box coordinate, not with a width.
    /// </summary>
    public float objmaxsize;
    public float objminsize;
    /// <summary>
    /// Forces treatasoneobject on, however many named nodes the scene has; copied from FileIO in
    /// Start.
    /// </summary>
    public bool EnforceSingleObj;
    public float BumpStrength;


    /// <summary>
    /// False until pushtooffsetscale sees its first point, which then seeds all six bounds.
    /// </summary>
    private bool initval;
    /// <summary>
    /// Smallest and largest coordinate over all three axes, filled by CheckScale from the per-axis
    /// bounds.
    /// </summary>
    private float minvpos;
    private float maxvpos;

    /// <summary>
    /// Per-axis bounding box of every point passed to pushtooffsetscale; all stay zero if no vertex
    /// was read.
    /// </summary>
    private float minvxpos;
    private float maxvxpos;
    private float minvypos;
    private float maxvypos;
    private float minvzpos;
    private float maxvzpos;
    /// <summary>
    /// Uniform factor applied to vertices and node positions; stays 1 unless CheckScale finds the
    /// model outside the size bounds.
    /// </summary>
    private float MasterScale = 1.0f;
    /// <summary>
    /// Negated bounding-box center on each axis, set by CheckScale.
    /// </summary>
    private float MasterOffsetx;
    private float MasterOffsety;
    private float MasterOffsetz;
    /// <summary>
    /// Moves the box center to the origin in x and z and its lowest point to y = 0; added to
    /// vertices in one-object mode and to root node positions otherwise.
    /// </summary>
    private Vector3 MainOffset = new Vector3();

    /// <summary>
    /// URL prefix ending in a separator, used to resolve texture paths relative to the model.
    /// </summary>
    private string basepath;

    /// <summary>
    /// Receives vertices, normals, uvs, objects, material groups and faces; Start and ReadDAE each
    /// replace it so a parse starts from an empty buffer.
    /// </summary>
    private GeometryBuffer buffer = new GeometryBuffer();
    /// <summary>
    /// Downloaded textures indexed by the values in TextureList; a slot stays null when its
    /// download failed or its extension was not accepted.
    /// </summary>
    private Texture2D[] TMPTextures;
    private XmlDocument xdoc;
    /// <summary>
    /// Counts of vertices, uvs and normals already in the buffer when the current geometry started;
    /// added to every index of that geometry so its faces point at its own data.
    /// </summary>
    private int Voffset;
    private int Noffset;
    private int Uoffset;
    /// <summary>
    /// Accessor element counts of the current geometry's sources; in one-object mode pass n adds n
    /// times these to every index, since each pass pushed another copy of the data.
    /// </summary>
    private int instanceVoffset;
    private int instanceNoffset;
    private int instanceUoffset;
    /// <summary>
    /// 0, 1 or 2 for X_UP, Y_UP or Z_UP; selects the case in the three Up*Conv methods. Y_UP unless
    /// the file says otherwise.
    /// </summary>
    private int up_axis = 1;

    /// <summary>
    /// Lets GetFaceData open a new buffer object for each geometry; in one-object mode it is
    /// cleared after the first, so all geometry shares one object.
    /// </summary>
    private bool firstobject = true;
    /// <summary>
    /// Set when a NORMAL input sits inside &lt;vertices&gt;, meaning normals share the vertex
    /// index; it is never cleared, so it also applies to every later geometry in the same file.
    /// </summary>
    private bool normalvertexgrouped;
    /// <summary>
    /// Id of the geometry being parsed; GetGeometryData and GetFaceData read it to find that
    /// geometry's scene instances.
    /// </summary>
    private string currentgname = String.Empty;
    /// <summary>
    /// Set by GetSceneGeo: true when exactly one node has a real id or name, or when
    /// EnforceSingleObj is on. Then every instance is baked into world space in one mesh; otherwise
    /// meshes stay local and Build places them under rebuilt nodes.
    /// </summary>
    private bool treatasoneobject;
    /// <summary>
    /// False only when the file has no &lt;library_materials&gt;; Load then skips texture downloads
    /// and gives every material name a gray default.
    /// </summary>
    private bool hasmaterials;
    /// <summary>
    /// Number of scene transforms without geometry, counted in GetSceneGeo.
    /// </summary>
    private int stwithoutgeometry;
    private DialogueBox.Dialogue dialogue = new DialogueBox.Dialogue();

    /// <summary>
    /// One &lt;instance_geometry&gt; occurrence: which geometry, which node holds it, the world
    /// matrix and rotation composed down to that node, and its material bindings.
    /// </summary>
    private class SceneGeo
    {
        //material list 
        public string ParentNode;
        /// <summary>
        /// Geometry id taken from the url with '#' removed; compared with the geometry element's id
        /// attribute.
        /// </summary>
        public string GID;
        /// <summary>
        /// False for the first occurrence of a geometry id in document order and true for every
        /// later one; Build clones the mesh for the true entries.
        /// </summary>
        public bool isInstance;
        /// <summary>
        /// World matrix composed from every node transform from the scene root down to the holding
        /// node.
        /// </summary>
        public Matrix4x4 Gm;
        /// <summary>
        /// Product of those rotations alone, used to turn normals without scale or translation.
        /// </summary>
        public Quaternion Totalrot;
        /// <summary>
        /// Bindings from instance_material in document order; Build assigns a clone's materials in
        /// this order.
        /// </summary>
        public List<GMaterialID> GMaterial = new List<GMaterialID>();
    }
    /// <summary>
    /// Pairs the material id a binding targets with the symbol that primitives name in their
    /// material attribute.
    /// </summary>
    private class GMaterialID
    {
        public string id;
        public string symbol;
    }
    /// <summary>
    /// Local transform and relations of one scene &lt;node&gt;, already converted to Unity axes;
    /// only nodes with geometry or child nodes are stored.
    /// </summary>
    private class SceneTransform
    {
        public string NodeName;
        public Vector3 pos;
        public Quaternion rot;
        public Vector3 scl;
        public bool hasgeometry;
        public List<SceneGeo> GeometryList = new List<SceneGeo>();
        /// <summary>
        /// Ids of every descendant node that had an id when this node was read, not only direct
        /// children.
        /// </summary>
        public List<string> ChildNode = new List<string>();
        /// <summary>
        /// Id or name of the enclosing &lt;node&gt;; stays null for nodes directly under the visual
        /// scene, which Build treats as roots.
        /// </summary>
        public string ParentNode;
    }
    XmlDocumentFragment SceneGraph;
    /// <summary>
    /// Every instance_geometry in document order; that order decides which occurrence of a geometry
    /// is not an instance.
    /// </summary>
    List<SceneGeo> sceneGeo = new List<SceneGeo>();
    List<SceneTransform> sceneTransforms = new List<SceneTransform>();
    /// <summary>
    /// One geometry &lt;input&gt;: the id of the source it references and its semantic.
    /// </summary>
    private class DataID
    {
        public string ID;
        public string Semantic;
    }
    /// <summary>
    /// Image ids with their init_from text, from every &lt;image&gt; element in the file.
    /// </summary>
    List<DAETextureID> daeTextures;
    private class DAETextureID
    {
        public string id;
        public string path;
    }
    /// <summary>
    /// Distinct texture paths mapped to their slot in TMPTextures, numbered in the order materials
    /// first reference them.
    /// </summary>
    Dictionary<string, int> TextureList = new Dictionary<string, int>();
    List<MaterialData> materialData;
    /// <summary>
    /// Material settings gathered from one effect, then rewritten by SolveMaterials; defaults are
    /// opaque, white transparent color, black specular and shininess 2, and SolveMaterials treats a
    /// shininess of exactly 2 specially.
    /// </summary>
    private class MaterialData
    {
        public string ID;
        public string name;
        public Color ambient;
        public Color diffuse;
        public Color specular = new Color(0.0f, 0.0f, 0.0f, 1.0f);
        public Color alphacolor = new Color(1.0f, 1.0f, 1.0f, 1.0f);
        public Color emmisive;
        public float shininess = 2.0f;
        public float alpha = 1.0f;
        /// <summary>
        /// Texture paths from GetValidTexturePath; each non-null one is a key in TextureList.
        /// </summary>
        public string diffuseTexPath;
        public string emmisiveTexPath;
        public string specularTexPath;
        public string alphaTexPath;
        /// <summary>
        /// Set by SolveMaterials from TMPTextures and possibly replaced by a packed or copied
        /// texture.
        /// </summary>
        public Texture2D DiffTexture;
        public Texture2D EmmisiveTexture;
        /// <summary>
        /// Name passed to Shader.Find in GetMaterial; SolveMaterials builds it from an optional
        /// prefix and Specular or Diffuse.
        /// </summary>
        public string ShaderName;
    }
    void Start()
    {
        dialogue.Message("Importing DAE Model...", 200, 40, true);
        objmaxsize = (FileIO.ModelMaxSize);
        objminsize = (FileIO.ModelMinSize);
        BumpStrength = (FileIO.ImportBumpStrength);

        EnforceSingleObj = FileIO.EnforceSingleObj;

        buffer = new GeometryBuffer();

        // With an empty path nothing is loaded and the component is never destroyed, since that
        // happens only at the end of Load.
        if (objPath != String.Empty)
        {
            if (!objPath.Contains("http://"))
            {
                basepath = Path.GetDirectoryName(objPath);
                objPath = "file://" + objPath;
                basepath = "file://" + basepath + Path.DirectorySeparatorChar;
            }
            else
                basepath = (objPath.IndexOf("/") == -1) ? String.Empty : objPath.Substring(0, objPath.LastIndexOf("/") + 1);
            // Loading runs as a coroutine so downloads can be awaited without blocking the frame.
            StartCoroutine(Load(objPath));
        }
    }
    /// <summary>
    /// Downloads and parses the model, then loads textures, completes and resolves materials,
    /// builds the objects and reports the outcome to FileIO before removing this component.
    /// </summary>
    public IEnumerator Load(string path)
    {
        WWW loader = new WWW(path);
        // Suspends the coroutine until the download finishes.
        yield return loader;
        // On a failed download ReadDAE is skipped, so the buffer and lists stay as Start left
        // them.
        if (loader.error != null)
        {
            Debug.Log("File Not Found");
        }
        else
        {
            ReadDAE(loader.text);
        }

        // The buffer's check decides whether the model is built; the failing branch reports too
        // many triangles and builds nothing.
        if (buffer.PreProcessAndCheck(false))
        {
            if (hasmaterials)
            {
                // Sized by the number of distinct paths; each download lands in the slot
                // TextureList assigned to its path.
                TMPTextures = new Texture2D[TextureList.Count];
                foreach (KeyValuePair<string, int> txt in TextureList)
                {
                    // The comparison is exact and case-sensitive, so only lowercase .jpg, .jpeg
                    // and .png are fetched; any other path leaves a null slot.
                    string imgext = Path.GetExtension(txt.Key);
                    if (imgext == ".jpg" || imgext == ".jpeg" || imgext == ".png")
                    {
                        // The coroutine yields inside the loop, so textures download one after
                        // another.
                        WWW texloader = new WWW(FileIO.ResolvePath(txt.Key, basepath, true));
                        yield return texloader;
                        if (texloader.error != null)
                        {
                            Debug.Log("failed to resolve texture path" + basepath + txt.Key);
                        }
                        else
                        {
                            TMPTextures[txt.Value] = texloader.texture;
                        }
                    }
                    else
                    {
                        Debug.Log(txt.Key + ": image not correct file type please use jpeg or png");
                    }
                }

                // Every material name the buffer returns needs a MaterialData, including geometry
                // ids that GetFaceData used when a primitive had no matching binding.
                string[] emats = buffer.ReturnMaterialNames();
                if (materialData.Count < 1)
                {
                    Debug.Log("no material data!!");
                    materialData = new List<MaterialData>();
                }
                foreach (string mname in emats)
                {
                    // if exist in list, do nothing
                    // else make blank material in the diffuse channel with name mname
                    bool found = false;
                    foreach (MaterialData m in materialData)
                    {
                        if (m.ID == mname)
                        {
                            found = true;
                            break;
                        }
                    }
                    // Unknown names get a mid-gray Diffuse material so Build finds every name in
                    // its material dictionary.
                    if (!found)
                    {
                        Debug.Log("not found " + mname + " creating material");
                        MaterialData nmd = new MaterialData();
                        nmd.ID = mname;
                        nmd.name = mname;
                        nmd.ShaderName = "Diffuse";
                        nmd.diffuse = new Color(.5f, .5f, .5f, 1.0f);
                        materialData.Add(nmd);
                    }
                }
                hasmaterials = true;
                // SolveMaterials reads TMPTextures, so it has to follow the downloads above.
                SolveMaterials();
            }
            else
            {
                // Without a material library every returned name becomes a mid-gray Diffuse
                // material and no texture is loaded.
                string[] emats = buffer.ReturnMaterialNames();
                materialData = new List<MaterialData>();
                MaterialData nmd = new MaterialData();
                foreach (string mname in emats)
                {
                    nmd = new MaterialData();
                    nmd.ID = mname;
                    nmd.name = mname;
                    nmd.ShaderName = "Diffuse";
                    nmd.diffuse = new Color(.5f, .5f, .5f, 1.0f);
                    materialData.Add(nmd);
                }
                hasmaterials = true;
            }
            // Build needs a ShaderName on every material entry and a buffer that ReadDAE has
            // already centered and scaled.
            Build();

            FileIO.Loaded(true);
        }
        else
        {
            dialogue.Message("Too Many Triangles!", 200, 40, true);
            FileIO.Loaded(false);
        }
        dialogue.Disappear();
        // Destroy(this) removes only this component; the GameObject and the objects built under it
        // stay.
        Destroy(this);
    }
    /// <summary>
    /// Only the first &lt;up_axis&gt; counts; text other than the three known values keeps the
    /// current value.
    /// </summary>
    private void GetUpAxis()
    {
        if ((XmlElement)(xdoc.GetElementsByTagName("up_axis")[0]) != null)
        {
            XmlElement xel = (XmlElement)(xdoc.GetElementsByTagName("up_axis")[0]);
            // InnerXml must match exactly; surrounding whitespace falls through every case.
            switch (xel.InnerXml)
            {
                case "X_UP":
                    up_axis = 0;
                    break;
                case "Y_UP":
                    up_axis = 1;
                    break;
                case "Z_UP":
                    up_axis = 2;
                    break;
            }
        }
        else
        {
            up_axis = 1;
        }
    }
    /// <summary>
    /// The order matters: up axis first because every conversion reads it, then materials, then the
    /// scene graph, which sets treatasoneobject and the instance list that both geometry readers
    /// depend on.
    /// </summary>
    private void ReadDAE(string gdata)
    {
        buffer = new GeometryBuffer();

        xdoc = new XmlDocument();
        // With no resolver, external entities and DTDs the file references are not fetched.
        xdoc.XmlResolver = null;
        xdoc.LoadXml(gdata);

        GetUpAxis();

        GetDAEMaterials();

        //get any scene #visual_scenes
        if (GetSceneGeo())
        {
            // Geometries are read in document order; only those referenced by some
            // instance_geometry are pushed.
            foreach (XmlNode geonode in xdoc.GetElementsByTagName("geometry"))
            {
                //reset til current objects only
                currentgname = String.Empty;

                // Offsets equal the counts already in the buffer, so this geometry's indices,
                // which start at 0 in the file, skip past earlier geometries. Example: after a
                // 24-vertex geometry, the next one's index 0 becomes 24.
                Voffset = (buffer.vertices.Count > 0) ? buffer.vertices.Count : 0;
                Uoffset = (buffer.uvs.Count > 0) ? buffer.uvs.Count : 0;
                Noffset = (buffer.normals.Count > 0) ? buffer.normals.Count : 0;
                XmlElement geoel = geonode as XmlElement;
                // Returns the primitive tag to read, or the text false when the geometry cannot be
                // read.
                string facetype = CanParseGeometry(geoel);
                if (facetype != "false")
                {
                    currentgname = geoel.Attributes["id"].Value;
                    bool isInscene = false;
                    foreach (SceneGeo sg in sceneGeo)
                    {
                        if (currentgname == sg.GID)
                            isInscene = true;
                    }

                    if (isInscene)
                    {
                        // Source data has to be pushed before faces, because faces with more than
                        // four corners look up positions already in the buffer.
                        if (GetGeometryData(geoel))
                        {
                            if (GetFaceData(geoel, facetype))
                            {
                            }
                            else
                            {
                                Debug.Log("Geometry " + geoel.Attributes["id"].Value + "has no readable face data");
                            }
                        }
                        else
                        {
                            Debug.Log("Geometry " + geoel.Attributes["id"].Value + " has no readable source data");
                        }
                    }
                }
            }
        }
        else
        {
            Debug.Log("Cannot get scene data matching geometry to materials");
        }
        // Runs once after all geometry, using the bounding box gathered while the positions were
        // read.
        CheckScale();
    }
    /// <summary>
    /// Maps a file position to Unity axes. Each case is a reflection (determinant -1), which
    /// switches to Unity's left-handed frame. Example Z_UP: (1,2,3) becomes (1,3,2); Y_UP: (1,2,3)
    /// becomes (1,2,-3).
    /// </summary>
    private Vector3 UpPosConv(Vector3 v)
    {
        Vector3 nv = new Vector3();
        switch (up_axis)
        {
            case 0:
                nv = new Vector3(-v.y, v.x, -v.z);
                break;
            case 1:
                nv = new Vector3(v.x, v.y, -v.z);
                break;
            case 2:
                nv = new Vector3(v.x, v.z, v.y);
                break;
        }
        return nv;
    }
    /// <summary>
    /// Permutes scale factors like UpPosConv but without sign changes, since a scale factor does
    /// not depend on the direction of its axis.
    /// </summary>
    private Vector3 UpScaleConv(Vector3 v)
    {
        Vector3 nv = new Vector3();
        switch (up_axis)
        {
            case 0:
                nv = new Vector3(v.y, v.x, v.z);
                break;
            case 1:
                nv = new Vector3(v.x, v.y, v.z);
                break;
            case 2:
                nv = new Vector3(v.x, v.z, v.y);
                break;
        }
        return nv;
    }
    /// <summary>
    /// Converts a rotation axis. A reflection reverses the sense of rotation, so each case is the
    /// negated UpPosConv mapping, which keeps the angle usable unchanged. Example Y_UP: axis
    /// (0,0,1) stays (0,0,1), while UpPosConv would give (0,0,-1).
    /// </summary>
    private Vector3 UpRotDirConv(Vector3 v)
    {
        Vector3 nv = new Vector3();
        switch (up_axis)
        {
            case 0:
                nv = new Vector3(v.y, -v.x, v.z);
                break;
            case 1:
                nv = new Vector3(-v.x, -v.y, v.z);
                break;
            case 2:
                nv = new Vector3(-v.x, -v.z, -v.y);
                break;
        }
        return nv;
    }
    /// <summary>
    /// Reads the first visual scene into sceneTransforms and sceneGeo, then chooses between one
    /// merged object and a hierarchy of objects.
    /// </summary>
    private bool GetSceneGeo()
    {
        bool hasvisualscenes = false;
        if ((XmlElement)(xdoc.GetElementsByTagName("library_visual_scenes")[0]) != null)
            hasvisualscenes = true;

        if (hasvisualscenes)
        {
            XmlElement scglib = (XmlElement)(xdoc.GetElementsByTagName("library_visual_scenes")[0]);
            // Only the first visual_scene of the library is read.
            XmlElement scg = (XmlElement)(scglib.GetElementsByTagName("visual_scene")[0]);
            //first check if any instance nodes exist then add .Clone childnode removal if exist clean hierarchy up
            if ((XmlElement)(xdoc.GetElementsByTagName("library_nodes")[0]) != null)
            {
                XmlElement library_nodes = (XmlElement)(xdoc.GetElementsByTagName("library_nodes")[0]);
                // Instance nodes are expanded in place first, so ReadNodes sees only ordinary
                // nested nodes.
                ReplaceInstances(scg, library_nodes);

            }
            ReadNodes(scg);
        }
        treatasoneobject = false;
        int ttnumofnames = 0;
        stwithoutgeometry = 0;
        foreach (SceneTransform st in sceneTransforms)
        {
            // Names generated for nodes without id or name do not count as named nodes.
            if (!st.NodeName.Contains("_spc_offset_"))
                ttnumofnames++;
            //count number of scenetransforms without geometry to correct object count
            if (!st.hasgeometry)
                stwithoutgeometry++;
        }
        // Exactly one named node means a single hierarchy, so the model is merged into one object.
        if (ttnumofnames == 1)
            treatasoneobject = true;
        if (EnforceSingleObj)
            treatasoneobject = true;
        // False means no scene data, and ReadDAE then reads no geometry at all.
        return hasvisualscenes;
    }

    /// <summary>
    /// Replaces each &lt;instance_node&gt; under the scene with a deep copy of the library
    /// &lt;node&gt; whose id equals the url without '#', then expands instance nodes inside that
    /// copy the same way.
    /// </summary>
    private void ReplaceInstances(XmlElement scdata, XmlElement Libnodes)
    {
        // GetElementsByTagName returns a live list, which shrinks when a matched element is
        // replaced.
        XmlNodeList nl = scdata.GetElementsByTagName("instance_node");
        for (int n = 0; n < nl.Count; n++)
        {
            XmlElement nodel = nl[n] as XmlElement;
            // When no library node has the referenced id, the instance_node is left in place and
            // the loop moves on.
            if (nodel.HasAttribute("url"))
            {
                string id = nodel.Attributes["url"].Value.Replace("#", "");
                foreach (XmlNode nn in Libnodes.GetElementsByTagName("node"))
                {
                    XmlElement libnodel = nn as XmlElement;
                    if (libnodel.HasAttribute("id"))
                    {
                        if (libnodel.Attributes["id"].Value == id)
                        {
                            // A clone, so the library node stays available for further references
                            // to it.
                            XmlNode inl = nn.Clone();
                            nl[n].ParentNode.ReplaceChild(inl, nl[n]);
                            // The copy may itself hold instance nodes, which are expanded against
                            // the same library.
                            ReplaceInstances(inl as XmlElement, Libnodes);
                            // the live list has lost the replaced node, so the next one is at n
                            n--;
                            break;
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Walks the scene's element tree depth-first without recursion, creating a SceneTransform per
    /// node and a SceneGeo per instance_geometry. reflist holds the current element at each depth,
    /// and pss, sss and rss hold the local position, scale and rotation of each node on the path
    /// from the root, so a world matrix can be composed wherever geometry is found.
    /// </summary>
    private void ReadNodes(XmlElement scdata)
    {
        //start at very first child node
        XmlNode node = scdata.FirstChild;
        node = scdata.FirstChild;
        //depth
        int depth = 0;
        // Counter for generated names of nodes that have neither id nor name.
        int spcoffset = 0;

        List<Vector3> pss = new List<Vector3>();
        List<Vector3> sss = new List<Vector3>();
        List<Quaternion> rss = new List<Quaternion>();
        List<XmlNode> reflist = new List<XmlNode>();
        reflist.Add(node);

        // Stops once the walk climbs above the top level, or when the current sibling is not an
        // element, such as a comment.
        while (depth != -1 && node is XmlElement)
        {
            XmlElement nodeel = node as XmlElement;
            // Other elements, such as extra, create no transform but still take part in the walk.
            if (node.Name == "node")
            {
                //make a new scenetransform here
                SceneTransform nst = new SceneTransform();
                if (nodeel.HasAttribute("id"))
                {
                    nst.NodeName = nodeel.Attributes["id"].Value;
                }
                else if (nodeel.HasAttribute("name"))
                {
                    nst.NodeName = nodeel.Attributes["name"].Value;
                }
                else
                {
                    // if there is no name or ID make one up 
                    nst.NodeName = "_spc_offset_" + spcoffset;
                    // Written back as an id so parent lookups and the name matching in Build see
                    // the same name.
                    nodeel.SetAttribute("id", nst.NodeName);
                    spcoffset++;
                }

                bool hasspecs = false;

                Vector3 tpos = new Vector3(0.0f, 0.0f, 0.0f);
                Vector3 tscl = new Vector3(1.0f, 1.0f, 1.0f);
                Quaternion trot = Quaternion.identity;

                if (nodeel["translate"] != null || nodeel["scale"] != null || nodeel["rotate"] != null || nodeel["matrix"] != null)
                {
                    if (nodeel["translate"] != null)
                    {
                        string translatetxt = RemoveWS(nodeel["translate"].InnerXml);
                        string[] translatesplit = translatetxt.Split(" ".ToCharArray());

                        // Expects at least three numbers; fewer throws.
                        tpos = new Vector3(cf(translatesplit[0]), cf(translatesplit[1]), cf(translatesplit[2]));
                        tpos = UpPosConv(tpos);
                        hasspecs = true;
                    }

                    if (nodeel["scale"] != null)
                    {
                        string scaletxt = RemoveWS(nodeel["scale"].InnerXml);
                        string[] scalesplit = scaletxt.Split(" ".ToCharArray());
                        tscl = new Vector3(cf(scalesplit[0]), cf(scalesplit[1]), cf(scalesplit[2]));
                        tscl = UpScaleConv(tscl);
                        hasspecs = true;
                    }

                    if (nodeel["rotate"] != null)
                    {
                        // Iterates direct children in order, stopping at the first child that is
                        // not an element.
                        for (XmlNode rot = nodeel.FirstChild; rot != null && rot is XmlElement; rot = rot.NextSibling)
                        {
                            if (rot.Name == "rotate")
                            {
                                //need to chain all rotations for multiple rotations
                                //(axis.xyz + angle)
                                string rotatetxt = RemoveWS(rot.InnerXml);
                                string[] rotatesplit = rotatetxt.Split(" ".ToCharArray());
                                Vector3 traxis = new Vector3(cf(rotatesplit[0]), cf(rotatesplit[1]), cf(rotatesplit[2]));
                                traxis = UpRotDirConv(traxis);
                                // Rotations multiply in document order, so two <rotate> elements A
                                // then B give A * B; the angle is in degrees, as
                                // Quaternion.AngleAxis expects.
                                trot *= Quaternion.AngleAxis(cf(rotatesplit[3]), traxis);
                            }
                        }
                        hasspecs = true;
                    }

                    // most exporters use 4x matrix this is ugly but works
                    if (nodeel["matrix"] != null && !hasspecs)
                    {
                        // The matrix is used only when the node has no translate, scale or rotate.
                        Matrix4x4 tmtx = new Matrix4x4();
                        string matrixtxt = RemoveWS(nodeel["matrix"].InnerXml);

                        string[] matrixsplit = matrixtxt.Split(" ".ToCharArray());

                        // Matrix4x4's single-index setter is column-major, so filling the 16
                        // row-major values in order puts the file's first row into column 0, and
                        // the transpose restores the rows. Example: the fourth value of each row,
                        // the translation, ends up in column 3.
                        for (int i = 0; i < matrixsplit.Length; i++)
                        {
                            tmtx[i] = cf(matrixsplit[i]);
                        }
                        tmtx = tmtx.transpose;

                        // Split into position, scale and rotation so each can be axis-converted on
                        // its own.
                        objtrans psr = PRSFromMatrix(tmtx);
                        tpos = psr.pos;
                        tpos = UpPosConv(tpos);
                        tscl = psr.scale;
                        tscl = UpScaleConv(tscl);
                        trot = psr.rot;
                        // The rotation is converted by passing its Euler angles through the axis
                        // mapping.
                        trot.eulerAngles = UpRotDirConv(trot.eulerAngles);
                        hasspecs = true;
                    }
                }
                nst.pos = tpos;
                nst.scl = tscl;
                nst.rot = trot;
                // Pushed for every node; the walk pops one entry each time it steps off a node.
                pss.Add(tpos);
                sss.Add(tscl);
                rss.Add(trot);

                // Only an enclosing element named node is recorded, so nodes directly under
                // visual_scene keep a null ParentNode.
                if (node.ParentNode != null)
                {
                    XmlElement par = node.ParentNode as XmlElement;
                    if (par.Name == "node")
                    {
                        if (par.HasAttribute("id"))
                        {
                            nst.ParentNode = par.Attributes["id"].Value;
                        }
                        else if (par.HasAttribute("name"))
                        {
                            nst.ParentNode = par.Attributes["name"].Value;
                        }
                    }
                }

                if (nodeel["instance_geometry"] != null)
                {
                    nst.hasgeometry = true;
                    for (XmlNode sngeo = nodeel.FirstChild; sngeo != null && sngeo is XmlElement; sngeo = sngeo.NextSibling)
                    {
                        if (sngeo.Name == "instance_geometry")
                        {
                            SceneGeo sg = new SceneGeo();
                            // Reads a url attribute from every instance_geometry; a missing one
                            // throws.
                            sg.GID = sngeo.Attributes["url"].Value.Replace("#", "");

                            // geometry already used by another node is an instance
                            SceneGeo t = sceneGeo.Find(delegate(SceneGeo item) { return item.GID == sg.GID; });
                            if (t != null)
                                sg.isInstance = true;

                            sg.ParentNode = nst.NodeName;
                            XmlElement sngeoel = (sngeo as XmlElement);
                            // Searches all descendants, so bindings nested inside bind_material
                            // and technique_common are found.
                            foreach (XmlNode sgmat in sngeoel.GetElementsByTagName("instance_material"))
                            {
                                XmlElement sgmatel = sgmat as XmlElement;
                                GMaterialID gm = new GMaterialID();
                                gm.id = sgmatel.Attributes["target"].Value.Replace("#", "");
                                gm.symbol = sgmatel.Attributes["symbol"].Value;

                                sg.GMaterial.Add(gm);
                            }
                            Vector3 wpos = new Vector3(0.0f, 0.0f, 0.0f);
                            Vector3 wscl = new Vector3(1.0f, 1.0f, 1.0f);
                            Quaternion wrot = Quaternion.identity;

                            // Starts from identity and folds in each level from the root down to
                            // this node.
                            Matrix4x4 fx = Matrix4x4.TRS(wpos, wrot, wscl);

                            //work a matrix4 from objects
                            for (int i = 0; i < pss.Count; i++)
                            {
                                // Each level's local position is placed by the matrix built so
                                // far, scales multiply and rotations accumulate. Example: a parent
                                // at (0,0,5) with scale 2 and a child at (1,0,0) give wpos (2,0,5)
                                // and wscl 2.
                                wpos = fx.MultiplyPoint3x4(pss[i]);
                                wscl = Vector3.Scale(wscl, sss[i]);
                                wrot *= rss[i];
                                fx = Matrix4x4.TRS(wpos, wrot, wscl);
                            }

                            //after the loop
                            sg.Totalrot = wrot;
                            sg.Gm = fx;

                            // Stored in the global list, used to match geometry and decide
                            // instancing, and in the node's own list, used when Build merges
                            // meshes.
                            sceneGeo.Add(sg);
                            nst.GeometryList.Add(sg);
                        }
                    }
                }
                else
                {
                    nst.hasgeometry = false;
                }

                

                // Nodes holding neither geometry nor child nodes are not stored.
                if (nodeel["node"] != null || nst.hasgeometry)
                {
                    //add list of children so I can reassemble later onto nodes and properly fire off animations
                    if (nodeel["node"] != null)
                    {
                        // Collects all descendant nodes, not only direct ones; only those with an
                        // id are listed, so a child known only by name, or whose id is generated
                        // later, is left out.
                        XmlNodeList ln = nodeel.GetElementsByTagName("node");

                        foreach (XmlNode n in ln)
                        {
                            XmlElement nchild = n as XmlElement;
                            if (nchild.HasAttribute("id"))
                            {
                                nst.ChildNode.Add(nchild.Attributes["id"].Value.Replace("#", ""));
                            }
                        }
                    }
                    sceneTransforms.Add(nst);
                }
            }
            // Descends into the first child element named node.
            if (nodeel["node"] != null)
            {
                node = nodeel["node"];
                reflist.Add(node);
                depth++;
            }
            else
            {
                // No child node: move to the next sibling, climbing a level each time a level runs
                // out.
                bool gbreak = false;
                while (!gbreak)
                {
                    node = node.NextSibling;
                    if (node == null)
                    {
                        // Level exhausted: drop its entry and resume from the element one level
                        // up.
                        reflist.RemoveAt(reflist.Count - 1);
                        if (pss.Count != 0)
                        {
                            pss.RemoveAt(pss.Count - 1);
                            sss.RemoveAt(sss.Count - 1);
                            rss.RemoveAt(rss.Count - 1);
                        }
                        if (reflist.Count != 0)
                            node = reflist[reflist.Count - 1];
                        depth--;
                        if (depth == -1)
                            gbreak = true;
                    }
                    else
                    {
                        // Next sibling found: the finished element's entry and transform are
                        // replaced by the sibling.
                        reflist.RemoveAt(reflist.Count - 1);
                        if (pss.Count != 0)
                        {
                            pss.RemoveAt(pss.Count - 1);
                            sss.RemoveAt(sss.Count - 1);
                            rss.RemoveAt(rss.Count - 1);
                        }
                        reflist.Add(node);
                        gbreak = true;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Picks one primitive type per geometry, preferring triangles, then polygons, then polylist;
    /// later only elements of that tag are read, so other types in the same mesh are skipped. Any
    /// &lt;lines&gt; element, or a missing &lt;mesh&gt;, rules the whole geometry out.
    /// </summary>
    private string CanParseGeometry(XmlElement georoot)
    {
        string facetype = "false";

        if ((XmlElement)(georoot.GetElementsByTagName("mesh")[0]) != null)
        {
            // no support for lines so stop if exists
            if ((XmlElement)(georoot.GetElementsByTagName("lines")[0]) == null)
            {
                if ((XmlElement)(georoot.GetElementsByTagName("triangles")[0]) != null)
                {
                    facetype = "triangles";                    
                }
                else if ((XmlElement)(georoot.GetElementsByTagName("polygons")[0]) != null)
                {
                    facetype = "polygons";
                }
                else if ((XmlElement)(georoot.GetElementsByTagName("polylist")[0]) != null)
                {
                    facetype = "polylist";
                }
                else
                {
                    facetype = "false";
                }
            }
            else
            {
                facetype = "false";
            }
        }
        else
        {
            facetype = "false";
        }

        return facetype;
    }
    /// <summary>
    /// Widens the running bounding box by one point; the first point seeds all six bounds, so the
    /// origin is not included unless a point lies there.
    /// </summary>
    private void pushtooffsetscale(Vector3 v)
    {
        if (!initval)
        {
            minvxpos = v.x;
            maxvxpos = v.x;
            minvypos = v.y;
            maxvypos = v.y;
            minvzpos = v.z;
            maxvzpos = v.z;
            initval = true;
        }
        else
        {
            minvxpos = (v.x < minvxpos) ? v.x : minvxpos;
            maxvxpos = (v.x > maxvxpos) ? v.x : maxvxpos;
            minvypos = (v.y < minvypos) ? v.y : minvypos;
            maxvypos = (v.y > maxvypos) ? v.y : maxvypos;
            minvzpos = (v.z < minvzpos) ? v.z : minvzpos;
            maxvzpos = (v.z > maxvzpos) ? v.z : maxvzpos;
        }
    }
    // read all source data into containers
   
    private bool GetGeometryData(XmlElement georoot)
    {
        // Pushes the current geometry's positions, normals and uvs into the buffer and widens the
        // bounding box; returns true if any of them was pushed.
        bool retval = false;
        List<DataID> idlist = new List<DataID>();

        // Gathers every <input> of the geometry, from <vertices> and from all primitives; each
        // input that names a source causes that source to be read.
        XmlNodeList geoin = georoot.GetElementsByTagName("input");
        foreach (XmlNode gnin in geoin)
        {
            XmlElement gelin = gnin as XmlElement;
            DataID did = new DataID();
            did.ID = gelin.Attributes["source"].Value.Replace("#", "");
            did.Semantic = gelin.Attributes["semantic"].Value;

            // Only a NORMAL inside <vertices> sets the flag; a NORMAL on a primitive keeps its own
            // index.
            if (did.Semantic == "NORMAL" && gelin.ParentNode.Name == "vertices")
            {
                normalvertexgrouped = true;
            }
            idlist.Add(did);
        }

        List<SceneGeo> thissg = new List<SceneGeo>();
        SceneGeo sgi = new SceneGeo();
        foreach (SceneGeo sg in sceneGeo)
        {
            if (sg.GID == currentgname)
            {
                thissg.Add(sg);
            }
        }

        // One pass normally; in one-object mode one pass per instance, each pushing a world-space
        // copy of all data.
        int passcount = 1;
        if (treatasoneobject)
            passcount = thissg.Count;
        for (int n = 0; n < passcount; n++)
        {
            // thissg is not empty here, because ReadDAE calls this only for geometries that some
            // sceneGeo entry references.
            sgi = thissg[n];

            foreach (XmlNode dar in georoot.GetElementsByTagName("source"))
            {
                XmlElement darel = dar as XmlElement;
                foreach (DataID did in idlist)
                {

                    // The VERTEX input points at <vertices>, not at a source, so it matches
                    // nothing; the POSITION input inside <vertices> supplies the positions.
                    if (dar.Attributes["id"].Value == did.ID)
                    {
                        XmlElement floatarray = (XmlElement)(darel.GetElementsByTagName("float_array")[0]);

                        // if multiple sources compensate for indices

                        XmlElement accesel = (XmlElement)(darel.GetElementsByTagName("accessor")[0]);
                        // step through
                        int ostep = int.Parse(accesel.Attributes["stride"].Value);
                        // count of input data v,u,n = 3, #tri = 1 * (3*4 = 12) 2 * (3*4 = 12)
                        int oindcount = int.Parse(accesel.Attributes["count"].Value);
                        // count of source data floats = 5,#tri = 36 (3verts*3floats*4tris)
                        int ofarraycount = int.Parse(floatarray.Attributes["count"].Value);
                        // removing extraneous whitespaces to simplify

                        string fasi = RemoveWS(floatarray.InnerXml);
                        //split into each number
                        string[] fasplit = fasi.Split(" ".ToCharArray());
                        // check if matching
                        if (fasplit.Length == ofarraycount)
                        {
                            // Reached only when the token count equals float_array's count
                            // attribute; a mismatch is logged and that source skipped.
                            Vector3 v;
                            Vector3 worldvert = new Vector3();
                            // Steps one accessor element at a time using the stride. Example:
                            // stride 3 over 12 floats reads 4 vectors; for uvs with stride 3, only
                            // the first two components are used.
                            for (int n2 = 0; n2 < fasplit.Length; n2 += ostep)
                            {
                                if (did.Semantic == "POSITION")
                                {
                                    // Remembered for GetFaceData's per-pass index shift.
                                    instanceVoffset = oindcount;
                                    v = new Vector3(cf(fasplit[n2]), cf(fasplit[n2 + 1]), cf(fasplit[n2 + 2]));
                                    v = UpPosConv(v);
                                    if (treatasoneobject)
                                    {
                                        // One-object mode bakes the instance's world matrix into
                                        // each vertex.
                                        v = sgi.Gm.MultiplyPoint3x4(v);
                                        buffer.PushVertex(v);
                                        pushtooffsetscale(v);
                                    }
                                    else
                                    {
                                        //save local vertices
                                        buffer.PushVertex(v);
                                        //make world vertices for dimensions
                                        foreach (SceneGeo nsg in thissg)
                                        {
                                            // Local vertices are stored once, but the bounding box
                                            // covers every placed instance, so CheckScale sizes
                                            // the whole scene.
                                            worldvert = nsg.Gm.MultiplyPoint3x4(v);
                                            pushtooffsetscale(worldvert);
                                        }
                                    }
                                    retval = true;
                                }
                                if (did.Semantic == "NORMAL")
                                {
                                    instanceNoffset = oindcount;
                                    v = new Vector3(cf(fasplit[n2]), cf(fasplit[n2 + 1]), cf(fasplit[n2 + 2]));
                                    v = UpPosConv(v);
                                    if (treatasoneobject)
                                    {
                                        // Only the rotation is applied to normals; translation and
                                        // scale would distort them.
                                        v = sgi.Totalrot * v;
                                    }
                                    buffer.PushNormal(v);
                                    retval = true;
                                }
                                if (did.Semantic == "TEXCOORD")
                                {
                                    instanceUoffset = oindcount;
                                    buffer.PushUV(new Vector2(cf(fasplit[n2]), cf(fasplit[n2 + 1])));
                                    retval = true;
                                }

                            }
                        }
                        else
                        {
                            Debug.Log("In Geometry " + georoot.Attributes["id"].Value + " have problem parsing xml @ " + did.Semantic);
                        }

                    }
                }
            }
        }
        return retval;
    }

    /// <summary>
    /// Rewrites a primitive's index list as FaceCount strings, one per face, each a space-separated
    /// list of corners whose indices, one per input, are joined by '/'. Example with two inputs,
    /// vcount 4 3 and p 0 0 1 1 2 2 3 3 4 4 5 5 6 6: faces become 0/0 1/1 2/2 3/3 and 4/4 5/5 6/6,
    /// each with a trailing space.
    /// </summary>
    private string[] FormatFaceData(XmlElement FaceSection, int IndiceCount, int FaceCount)
    {
        string[] fd = new string[FaceCount];
        //creates a nice string of {VERTEX TEXCOORD NORMAL} index axis, 34/23/1 for each point
        //need to switch for if no uvs exist 15/15 3 axis (if has 0 texcoords)
        XmlNodeList p_list = FaceSection.GetElementsByTagName("p");
        // With no <p> every entry of the returned array stays null.
        if (p_list.Count > 0)
        {
            int fdc = 0;
            // A single <p> is either a polylist (with <vcount>) or triangles; several <p> elements
            // are polygons, one face each.
            if (p_list.Count < 2)
            {
                // Xml parse everything between <vcount> and </vcount>
                XmlElement Vcel = (XmlElement)(FaceSection.GetElementsByTagName("vcount")[0]);
                XmlElement pel = (XmlElement)(FaceSection.GetElementsByTagName("p")[0]);
                if (Vcel != null)
                {
                    string[] vcsplit = RemoveWS(Vcel.InnerXml).Split(" ".ToCharArray());
                    //parse text get rid of whitespaces
                    string ntxt = RemoveWS(pel.InnerXml);
                    //split each index into its own
                    string[] Findices = ntxt.Split(" ".ToCharArray());
                    int vcsplitcounter = 0;
                    int i = 0;
                    while (i < Findices.Length)
                    {
                        StringBuilder fdatab = new StringBuilder();
                        // Each face takes vcount corners, each corner IndiceCount consecutive
                        // indices.
                        for (int k = 0; k < int.Parse(vcsplit[vcsplitcounter]); k++)
                        {
                            for (int j = 0; j < IndiceCount; j++)
                            {
                                fdatab.Append(Findices[i + (k * IndiceCount) + j]).Append("/");
                            }
                            // Drops the trailing '/' of the corner.
                            fdatab.Remove(fdatab.Length - 1, 1);
                            fdatab.Append(" ");
                        }
                        fd[fdc] = fdatab.ToString();
                        fdc++;
                        // Moves to the first index of the next face.
                        i += int.Parse(vcsplit[vcsplitcounter]) * IndiceCount;
                        vcsplitcounter++;
                    }
                }
                else
                {
                    //for all triangle
                    string ntxt = RemoveWS(pel.InnerXml);
                    string[] Findices = ntxt.Split(" ".ToCharArray());

                    // Without vcount every face has exactly three corners, so a lone <p> is always
                    // read as triangles.
                    for (int i = 0; i < Findices.Length; i += 3 * IndiceCount)
                    {
                        StringBuilder fdatab = new StringBuilder();
                        for (int k = 0; k < 3; k++)
                        {
                            for (int j = 0; j < IndiceCount; j++)
                            {
                                fdatab.Append(Findices[i + (k * IndiceCount) + j]).Append("/");
                            }
                            fdatab.Remove(fdatab.Length - 1, 1);
                            fdatab.Append(" ");
                        }
                        fd[fdc] = fdatab.ToString();
                        fdc++;
                    }
                }
            }
            else
            {
                // Each <p> becomes one face, whatever its number of corners.
                foreach (XmlNode p in p_list)
                {
                    string ntxt = RemoveWS(p.InnerXml);
                    string[] Findices = ntxt.Split(" ".ToCharArray());
                    StringBuilder fdatab = new StringBuilder();
                    for (int i = 0; i < Findices.Length; i += IndiceCount)
                    {
                        for (int j = 0; j < IndiceCount; j++)
                        {
                            fdatab.Append(Findices[i + j]).Append("/");
                        }
                        fdatab.Remove(fdatab.Length - 1, 1);
                        fdatab.Append(" ");
                    }
                    fd[fdc] = fdatab.ToString();
                    fdc++;
                }
            }
        }
        else
        {
            Debug.Log("Cannot Find Any Face Data For this Geometry");
        }
        return fd;
    }
    /// <summary>
    /// Turns the formatted faces into triangle corners in the buffer, grouped by material, with
    /// indices shifted by the geometry's and the pass's offsets; returns true if any primitive with
    /// a non-zero count was read.
    /// </summary>
    private bool GetFaceData(XmlElement georoot, string gtype)
    {
        bool retval = false;
        // get how many counts
        // build facedata[numOfFace]
        if (firstobject)
        {
            // A new buffer object per geometry; in one-object mode only the first geometry opens
            // one.
            buffer.PushObject(currentgname);
            if (treatasoneobject)
                firstobject = false;
        }

        List<SceneGeo> thissg = new List<SceneGeo>();
        SceneGeo sgi = new SceneGeo();
        foreach (SceneGeo sg in sceneGeo)
        {
            // this adds all objects in the geometry coming from instance via iteration to thissg
            // now determine if thissg is unique or the same geometry just in a different location

            if (sg.GID == currentgname)
            {
                thissg.Add(sg);
            }
        }

        int passcount = 1;
        if (treatasoneobject)
            passcount = thissg.Count;
        for (int n = 0; n < passcount; n++)
        {
            sgi = thissg[n];
            // Example: an 8-vertex geometry instanced three times in one-object mode gets its
            // vertex indices shifted by 0, 8 and 16 in passes 0, 1 and 2.
            int Voffset2 = instanceVoffset * n;
            int Noffset2 = instanceNoffset * n;
            int Uoffset2 = instanceUoffset * n;

            foreach (XmlNode tn in georoot.GetElementsByTagName(gtype))
            {
                XmlElement tel = tn as XmlElement;
                // Primitives with a count of 0 are skipped.
                if (int.Parse(tel.Attributes["count"].Value) != 0)
                {
                    string matmatch = "_spc_default";
                    bool foundit = false;
                    // Looks up the primitive's material symbol among this instance's bindings;
                    // without a match the geometry id becomes the material name. Outside
                    // one-object mode this uses the first instance's bindings, and Build gives
                    // later clones their own.
                    foreach (GMaterialID gm in sgi.GMaterial)
                    {
                        if (gm.symbol == tel.GetAttribute("material"))
                        {
                            matmatch = gm.id;
                            foundit = true;
                            break;
                        }
                    }
                    if (!foundit)
                    {
                        matmatch = currentgname;
                    }
                    buffer.PushMaterialGroup(matmatch);

                    // this selection needs ther geo section only 					
                    XmlNodeList tinput = tel.GetElementsByTagName("input");
                    // Inputs of the primitive in document order; position j of each corner string
                    // holds the index for semantics[j].
                    string[] semantics = new string[tinput.Count];
                    for (int i2 = 0; i2 < tinput.Count; i2++)
                    {
                        semantics[i2] = tinput[i2].Attributes["semantic"].Value;
                    }
                    // FormatFaces int IndiceCount, Face count and for each call for face parsing
                    // Depending on Face Type have a few options:

                    // if type is triangles, no other format affecting load, just run face data parser
                    // if type is polygons get each face group, format and if more than 3 index, run patch
                    // if type is polylist use vcount and face count to determine choice then format and possible patch
                    //
                    // a single #face does not always equal 1 true poly, need detection .ie vcount or first pass line count

                    string[] data = FormatFaceData(tel, semantics.Length, int.Parse(tel.Attributes["count"].Value));

                    foreach (string fip in data)
                    {
                        string ntxt = RemoveWS(fip);
                        string[] fitxt = ntxt.Split(" ".ToCharArray());
                        // Three or four corners are fanned straight from corner 0.
                        if (fitxt.Length <= 4)
                        {
                            // already triangles, no need to patch

                            // run through split again
                            for (int n2 = 0; n2 < fitxt.Length - 2; n2++)
                            {

                                // run split once splitting % 4 for tri face and normal
                                FaceIndices fi = new FaceIndices();
                                // Corner 0 of each triangle in the fan.
                                string[] fixyzi = fitxt[0].Trim().Split("/".ToCharArray());
                                for (int i3 = 0; i3 < semantics.Length; i3++)
                                {
                                    if (semantics[i3] == "VERTEX")
                                    {
                                        // Shifted past earlier geometries' data and past earlier
                                        // pass copies.
                                        fi.vi = ci(fixyzi[i3]) + Voffset + Voffset2;
                                        if (normalvertexgrouped)
                                            fi.vn = ci(fixyzi[i3]) + Noffset + Noffset2;
                                    }
                                    // A separate NORMAL index overrides one taken from the vertex
                                    // index when it comes later in semantics.
                                    if (semantics[i3] == "NORMAL")
                                    {
                                        fi.vn = ci(fixyzi[i3]) + Noffset + Noffset2;
                                    }
                                    if (semantics[i3] == "TEXCOORD")
                                    {
                                        fi.vu = ci(fixyzi[i3]) + Uoffset + Uoffset2;
                                    }
                                }
                                buffer.PushFace(fi);
                                //2 indices
                                for (int j = 0; j < 2; j++)
                                {
                                    fi = new FaceIndices();
                                    // Takes corner 2+n2 and then 1+n2, reversing the file's
                                    // winding; a quad gives triangles (0,2,1) and (0,3,2). The
                                    // reversal offsets the handedness flip of UpPosConv.
                                    int post = 2 - j + n2;
                                    fixyzi = fitxt[post].Trim().Split("/".ToCharArray());
                                    for (int i3 = 0; i3 < semantics.Length; i3++)
                                    {
                                        if (semantics[i3] == "VERTEX")
                                        {
                                            fi.vi = ci(fixyzi[i3]) + Voffset + Voffset2;
                                            if (normalvertexgrouped)
                                                fi.vn = ci(fixyzi[i3]) + Noffset + Noffset2;
                                        }
                                        if (semantics[i3] == "NORMAL")
                                        {
                                            fi.vn = ci(fixyzi[i3]) + Noffset + Noffset2;
                                        }
                                        if (semantics[i3] == "TEXCOORD")
                                        {
                                            fi.vu = ci(fixyzi[i3]) + Uoffset + Uoffset2;
                                        }
                                    }
                                    buffer.PushFace(fi);
                                }
                            }
                        }
                        else
                        {
                            // >3 Vertices, must patch (split faces in triangles)
                            TriPoly tpoly = new TriPoly();

                            // Positions for the triangulator come from the buffer, so
                            // GetGeometryData must already have pushed this geometry.
                            Vector3[] tdata = new Vector3[fitxt.Length];
                            // make TriPoly Vertex Array
                            for (int i4 = 0; i4 < fitxt.Length; i4++)
                            {
                                string[] fixyzi = fitxt[i4].Trim().Split("/".ToCharArray());
                                for (int i3 = 0; i3 < semantics.Length; i3++)
                                {
                                    if (semantics[i3] == "VERTEX")
                                    {
                                        tdata[i4] = buffer.vertices[ci(fixyzi[i3]) + Voffset + Voffset2];
                                    }
                                }
                            }
                            // return arr is idx list of triangles
                            int[] arrt = tpoly.Patch(tdata);
                            // Fewer than three returned indices form no triangle, and the face is
                            // dropped.
                            if (arrt.Length > 2)
                            {
                                for (int i5 = 0; i5 < arrt.Length; i5++)
                                {
                                    FaceIndices fi = new FaceIndices();
                                    // Each returned index picks a corner of this face, pushed in
                                    // the order TriPoly gave.
                                    string[] fixyzi = fitxt[arrt[i5]].Trim().Split("/".ToCharArray());
                                    for (int i3 = 0; i3 < semantics.Length; i3++)
                                    {
                                        if (semantics[i3] == "VERTEX")
                                        {
                                            fi.vi = ci(fixyzi[i3]) + Voffset + Voffset2;
                                            if (normalvertexgrouped)
                                                fi.vn = ci(fixyzi[i3]) + Noffset + Noffset2;
                                        }
                                        if (semantics[i3] == "NORMAL")
                                        {
                                            fi.vn = ci(fixyzi[i3]) + Noffset + Noffset2;
                                        }
                                        if (semantics[i3] == "TEXCOORD")
                                        {
                                            fi.vu = ci(fixyzi[i3]) + Uoffset + Uoffset2;
                                        }
                                    }
                                    buffer.PushFace(fi);
                                }
                            }
                        }
                    }
                    retval = true;
                }
            }
        }
        return retval;
    }
    /// <summary>
    /// Computes the centering offset and a uniform scale from the bounding box and applies them to
    /// the buffer's vertices. Example: a y range of 2..6 gives MasterOffsety -4, and adding half
    /// the height, 2, makes MainOffset.y -2, so the lowest point lands at y = 0.
    /// </summary>
    private void CheckScale()
    {
        //offset x
        MasterOffsetx = -((maxvxpos / 2.0f) + (minvxpos / 2.0f));
        //offset y
        MasterOffsety = -((maxvypos / 2.0f) + (minvypos / 2.0f));
        //offset z
        MasterOffsetz = -((maxvzpos / 2.0f) + (minvzpos / 2.0f));
        //center to bottom by y
        MainOffset = new Vector3(MasterOffsetx, MasterOffsety + ((maxvypos - minvypos) / 2.0f), MasterOffsetz);

        //x to -y
        minvpos = (minvypos < minvxpos) ? minvypos : minvxpos;
        //-y/x to z
        minvpos = (minvzpos < minvpos) ? minvzpos : minvpos;

        //y to x
        maxvpos = (maxvypos > maxvxpos) ? maxvypos : maxvxpos;
        //x/y to z
        maxvpos = (maxvzpos > maxvpos) ? maxvzpos : maxvpos;

        //final dimensions vx = max then -min
        float maxvertdim = 0.0f;
        // The size measure is the largest absolute coordinate of the uncentered box. Example: x
        // -3..1, y 0..2, z -1..5 give minvpos -3, maxvpos 5 and maxvertdim 5; with objmaxsize 2
        // MasterScale becomes 0.4.
        maxvertdim = ((0.0f - (minvpos)) > maxvpos) ? (0.0f - (minvpos)) : maxvpos;

        // A zero measure, which includes the case where no vertex was read, leaves MasterScale at
        // 1 and the vertices untouched.
        if (maxvertdim != 0)
        {
            if (maxvertdim > objmaxsize)
            {
                //scale to max and shift to center
                MasterScale = (objmaxsize / maxvertdim);
            }
            // Checked after the upper bound, so if objminsize were larger than objmaxsize this
            // result would win.
            if (maxvertdim < objminsize)
            {
                //scale to min and shift to center
                MasterScale = (objminsize / maxvertdim);
            }
            //reposition all points of model to center object so x,y,z 0,0,0 is in the middle
            //should start from vert0
            //use MasterOffset to shift pos x y z beforehand
            if (treatasoneobject)
            {
                // One-object mode centers and scales the baked vertices directly.
                for (int i = 0; i < buffer.vertices.Count; i++)
                {
                    buffer.vertices[i] = (buffer.vertices[i] + MainOffset) * MasterScale;
                }
            }
            else
            {
                // Otherwise vertices stay local to their nodes and are only scaled; Build adds
                // MainOffset to root node positions instead.
                for (int i = 0; i < buffer.vertices.Count; i++)
                {
                    buffer.vertices[i] = (buffer.vertices[i]) * MasterScale;
                }
            }
        }
    } 
    /// <summary>
    /// Reads images and materials into daeTextures, materialData and TextureList, following each
    /// material's instance_effect to its effect.
    /// </summary>
    private void GetDAEMaterials()
    {
        hasmaterials = true;
        //get image path #id, store in a Dictionary #id-path
        int texcount = 0;
        daeTextures = new List<DAETextureID>();
        // Only the first init_from of each image is kept, as raw text.
        foreach (XmlNode xin in xdoc.GetElementsByTagName("image"))
        {
            XmlElement elin = xin as XmlElement;
            DAETextureID tid = new DAETextureID();
            tid.id = elin.Attributes["id"].Value;
            XmlElement tpel = (XmlElement)(elin.GetElementsByTagName("init_from")[0]);
            tid.path = tpel.InnerXml;
            daeTextures.Add(tid);
        }

        materialData = new List<MaterialData>();
        // Tags read from each effect; each is looked up anywhere inside the effect, taking the
        // first match.
        List<string> targets = new List<string>();
        targets.Add("emission");
        targets.Add("ambient");
        targets.Add("specular");
        targets.Add("diffuse");
        targets.Add("shininess");
        targets.Add("transparent");
        targets.Add("transparency");

        //get material xml
        XmlElement matEl = (XmlElement)(xdoc.GetElementsByTagName("library_materials")[0]);
        XmlElement efxEl = (XmlElement)(xdoc.GetElementsByTagName("library_effects")[0]);

        // Without a material library hasmaterials is cleared and materialData stays empty.
        if ((XmlElement)(xdoc.GetElementsByTagName("library_materials")[0]) != null)
        {
            // grab all materials create content to be accessible to gm[].id
            foreach (XmlNode matnode in matEl.GetElementsByTagName("material"))
            {
                XmlElement matnel = matnode as XmlElement;
                MaterialData matd = new MaterialData();
                matd.ID = matnel.Attributes["id"].Value;
                if (matnel.HasAttribute("name"))
                {
                    matd.name = matnel.Attributes["name"].Value;
                }

                //access all technique/phong node types
                XmlElement teleml = (XmlElement)(matnel.GetElementsByTagName("instance_effect")[0]);
                string urll = teleml.Attributes["url"].Value.Replace("#", "");

                //find effect of same url id from materials
                foreach (XmlNode effnd in efxEl.GetElementsByTagName("effect"))
                {
                    XmlElement effel = effnd as XmlElement;
                    // Only the effect whose id equals the instance_effect url without '#'
                    // contributes.
                    if (effel.Attributes["id"].Value == urll)
                    {
                        foreach (string t in targets)
                        {
                            //a single effect can contain multiple element types with different sids
                            XmlElement tagel = (XmlElement)(effel.GetElementsByTagName(t)[0]);
                            if (tagel != null)
                            {
                                XmlElement colel = (XmlElement)(tagel.GetElementsByTagName("color")[0]);
                                XmlElement flel = (XmlElement)(tagel.GetElementsByTagName("float")[0]);
                                XmlElement telel = (XmlElement)(tagel.GetElementsByTagName("texture")[0]);
                                switch (t)
                                {
                                    case "diffuse":
                                        if (colel != null)
                                            matd.diffuse = DAEGetColor(colel);
                                        if (telel != null)
                                        {
                                            // The texture attribute names either an image id or a
                                            // newparam sid; GetValidTexturePath resolves both and
                                            // returns null when neither leads to an image.
                                            matd.diffuseTexPath = GetValidTexturePath(telel.Attributes["texture"].Value, effel);
                                            if (matd.diffuseTexPath != null)
                                            {
                                                // Each new path gets the next slot; a path seen
                                                // before keeps its first slot.
                                                if (!TextureList.ContainsKey(matd.diffuseTexPath))
                                                {
                                                    TextureList.Add(matd.diffuseTexPath, texcount);
                                                    texcount++;
                                                }
                                            }
                                        }
                                        break;
                                    case "emission":
                                        if (colel != null)
                                            matd.emmisive = DAEGetColor(colel);
                                        if (telel != null)
                                        {
                                            matd.emmisiveTexPath = GetValidTexturePath(telel.Attributes["texture"].Value, effel);
                                            if (matd.emmisiveTexPath != null)
                                            {
                                                if (!TextureList.ContainsKey(matd.emmisiveTexPath))
                                                {
                                                    TextureList.Add(matd.emmisiveTexPath, texcount);
                                                    texcount++;
                                                }
                                            }
                                        }
                                        break;
                                    case "ambient":
                                        if (colel != null)
                                            matd.ambient = DAEGetColor(colel);
                                        break;
                                    case "specular":
                                        if (colel != null)
                                            matd.specular = DAEGetColor(colel);
                                        if (telel != null)
                                        {
                                            matd.specularTexPath = GetValidTexturePath(telel.Attributes["texture"].Value, effel);
                                            if (matd.specularTexPath != null)
                                            {
                                                if (!TextureList.ContainsKey(matd.specularTexPath))
                                                {
                                                    TextureList.Add(matd.specularTexPath, texcount);
                                                    texcount++;
                                                }
                                            }
                                        }
                                        break;
                                    case "shininess":
                                        // shininess and transparency come from a <float> child;
                                        // the other tags use <color> or <texture>.
                                        if (flel != null)
                                            matd.shininess = cf(flel.InnerXml);
                                        break;
                                    case "transparent":
                                        if (colel != null)
                                            matd.alphacolor = DAEGetColor(colel);
                                        if (telel != null)
                                        {
                                            matd.alphaTexPath = GetValidTexturePath(telel.Attributes["texture"].Value, effel);
                                            if (matd.alphaTexPath != null)
                                            {
                                                if (!TextureList.ContainsKey(matd.alphaTexPath))
                                                {
                                                    TextureList.Add(matd.alphaTexPath, texcount);
                                                    texcount++;
                                                }
                                            }
                                        }
                                        break;
                                    case "transparency":
                                        if (flel != null)
                                            matd.alpha = cf(flel.InnerXml);
                                        break;
                                }
                            }
                        }
                    }
                }
                // Added even when no effect matched, keeping its defaults.
                materialData.Add(matd);
            }   
        }
        else 
        { 
            hasmaterials = false; 
        }
    }

    /// <summary>
    /// Needs four numbers, read as RGBA; fewer throws.
    /// </summary>
    private Color DAEGetColor(XmlElement elem)
    {
        string cls = RemoveWS(elem.InnerXml);
        string[] clsplit = cls.Split(" ".ToCharArray());
        return new Color(cf(clsplit[0]), cf(clsplit[1]), cf(clsplit[2]), cf(clsplit[3]));
    }

    /// <summary>
    /// Maps a texture reference to an image path, either directly or through the effect's newparam
    /// chain.
    /// </summary>
    private string GetValidTexturePath(string ID, XmlElement fx)
    {
        string gvtpath = String.Empty;
        // A direct image id match; with duplicate ids the last one wins.
        foreach (DAETextureID tid in daeTextures)
        {
            if (tid.id == ID)
            {
                gvtpath = tid.path;
            }
        }
        //dae texture path may not be direct, might need to traverace sample2D nodes in XML
        //if not found, get # pos, locate texture texture=xxx with newparam node sid = xxx

        if (gvtpath == String.Empty)
        {
            bool complete = false;
            XmlNodeList newparams = fx.GetElementsByTagName("newparam");
            // Repeats the scan up to once per newparam, so a chain resolves in whatever order the
            // newparams appear. Example: texture s1, newparam s1 holding a sampler with source
            // surf1, newparam surf1 holding a surface with init_from img1, giving image img1's
            // path.
            for (int i = 0; i < newparams.Count; i++)
            {
                foreach (XmlNode np in newparams)
                {
                    XmlElement npel = np as XmlElement;
                    if(npel.HasAttribute("sid"))
                    {
                        if(npel.Attributes["sid"].Value == ID)
                        {
                            //if in the scene file its sampler2d it has a
                            if ((XmlElement)(npel.GetElementsByTagName("source")[0]) != null)
                            {
                                XmlElement nsel = (XmlElement)(npel.GetElementsByTagName("source")[0]);
                                // ID moves one step along the chain; later elements in this same
                                // scan can already match the new ID.
                                ID = nsel.InnerXml;
                            }
                            else if ((XmlElement)(npel.GetElementsByTagName("init_from")[0]) != null)
                            {
                                XmlElement nsel = (XmlElement)(npel.GetElementsByTagName("init_from")[0]);
                                ID = nsel.InnerXml;
                                // init_from names an image, which ends the chain.
                                complete = true;
                            }
                        }
                    }
                    else
                    {
                        Debug.Log("Problems accessing texture path: - no SID");
                    }
                }
                if (complete)
                {
                    foreach (DAETextureID tid in daeTextures)
                    {
                        if (tid.id == ID)
                        {
                            gvtpath = tid.path;
                        }
                    }
                    break;
                }
            }
        }

        // Returns null when neither a direct image id nor the newparam chain resolves.
        return (gvtpath == String.Empty) ? null : gvtpath;
    }

    /// <summary>
    /// For each material, fills in a usable diffuse color, merges opacity and specular settings,
    /// picks a shader name, and builds the textures GetMaterial will use, packing an emissive,
    /// alpha or specular map into alpha where one applies.
    /// </summary>
    private void SolveMaterials()
    {
        
        foreach (MaterialData mat in materialData)
        {
            // Placeholder, replaced when an emissive, alpha or specular texture is chosen for
            // packing.
            Texture2D ntex = new Texture2D(2, 2);

            //diffuse needs to be valid
            if (mat.diffuse.grayscale == 0)
            {
                // A black or unset diffuse falls back to ambient, then emissive, then mid gray;
                // Color defaults to all zero, so an effect without diffuse ends up here.
                if (mat.ambient.grayscale != 0)
                {
                    mat.diffuse = mat.ambient;
                }
                else if (mat.emmisive.grayscale != 0)
                {
                    mat.diffuse = mat.emmisive;
                }
                else
                {
                    mat.diffuse = new Color(0.5f, 0.5f, 0.5f, 1.0f);
                }
            }
                

            // determine total alpha values two sources to one
            if (mat.alpha != 1.0f || mat.alphacolor.a != 1.0f)
            {
                // Merges two opacity sources: a non-opaque transparent color's alpha wins;
                // otherwise a transparency t gives 1 - t. Example: transparency 0.3 gives alpha
                // 0.7.
                if (mat.alphacolor.a != 1.0f)
                    mat.alpha = mat.alphacolor.a;
                else
                    mat.alpha = 1.0f - mat.alpha;
            }
            else if (mat.alphacolor.grayscale < 1.0f)
            {
                // With both still opaque, a darker transparent color sets opacity from its
                // luminance. Example: (0.2,0.2,0.2,1) gives alpha 0.8.
                mat.alpha = 1.0f - mat.alphacolor.grayscale;
            }

            //invert specs
            if (mat.specular.grayscale > 0)
            {
                // A non-black specular is inverted first.
                mat.specular = new Color(1.0f - mat.specular.r, 1.0f - mat.specular.g, 1.0f - mat.specular.b, 1.0f);
                // A shininess still at its default of 2 becomes 0.5.
                if (mat.shininess == 2)
                    mat.shininess = 0.5f;
                else if (mat.shininess >= 2)
                {
                    // Above 2 the second inversion restores the original specular, and shininess
                    // 2..10 maps to 0..8/7. Example: 5.5 gives 0.5.
                    mat.specular = new Color(1.0f - mat.specular.r, 1.0f - mat.specular.g, 1.0f - mat.specular.b, 1.0f);
                    mat.shininess = (Mathf.Clamp(mat.shininess, 2, 10) - 2) / 7;
                }
                else if (mat.shininess >= 1.0f)
                    mat.shininess = Mathf.Clamp(mat.shininess, 0, 1);
            }
            else
            {
                if (mat.shininess >= 2)
                {
                    // Black specular: shininess is remapped the same way and also becomes a gray
                    // specular. Example: the default 2 gives 0 and a black specular, so the shader
                    // ends as Diffuse unless a specular map exists. Values from 1 up to 2 are
                    // clamped to 1; values below 1 stay.
                    mat.shininess = (Mathf.Clamp(mat.shininess, 2, 10) - 2) / 7;
                    mat.specular = new Color(mat.shininess, mat.shininess, mat.shininess, 1.0f);
                }
                else if (mat.shininess >= 1.0f)
                    mat.shininess = Mathf.Clamp(mat.shininess, 0, 1);
            }

            // select Shader based on what is available and depending on composite
            bool buildcombo = false;
            bool texisillum = false;
            // Built as an optional Self-Illumin/ or Transparent/ prefix followed by Specular or
            // Diffuse, forming a Unity built-in shader name.
            mat.ShaderName = String.Empty;

            // Opaque without an alpha map: an emissive texture or a non-black emissive color
            // selects Self-Illumin.
            if (mat.alpha == 1.0f && mat.alphaTexPath == null)
            {
                // either selfish, solid or off
                // select base shader to use first then append shinniness
                if (mat.emmisiveTexPath != null)
                {
                    mat.ShaderName += "Self-Illumin/";
                    // A texture is packed only if its download succeeded; otherwise only the
                    // shader prefix changes.
                    if (TextureList.ContainsKey(mat.emmisiveTexPath) && TMPTextures[TextureList[mat.emmisiveTexPath]] != null)
                    {
                        ntex = TMPTextures[TextureList[mat.emmisiveTexPath]];
                        texisillum = true;
                        buildcombo = true;
                    }
                }
                else if (mat.emmisive.grayscale > 0)
                {
                    mat.ShaderName += "Self-Illumin/";
                }
            }
            else if (mat.alpha == 1.0f)
            {
                // Opacity 1 but an alpha map: still transparent, with the map packed into the main
                // texture's alpha.
                mat.ShaderName += "Transparent/";
                if (mat.alphaTexPath != null)
                {
                    if (TextureList.ContainsKey(mat.alphaTexPath) && TMPTextures[TextureList[mat.alphaTexPath]] != null)
                    {
                        ntex = TMPTextures[TextureList[mat.alphaTexPath]];
                        buildcombo = true;
                    }
                }
            }
            else
            {
                mat.ShaderName += "Transparent/";
                if (mat.alphaTexPath != null)
                {
                    if (TextureList.ContainsKey(mat.alphaTexPath) && TMPTextures[TextureList[mat.alphaTexPath]] != null)
                    {
                        ntex = TMPTextures[TextureList[mat.alphaTexPath]];
                        buildcombo = true;
                    }
                }
            }

            if (mat.shininess > 0.01f || mat.specularTexPath != null)
            {
                mat.ShaderName += "Specular";
                //has a specular map or shiny... more prority than emmisive
                if (mat.specularTexPath != null && !buildcombo)
                {
                    // A specular map is packed only when no emissive or alpha texture was chosen
                    // already.
                    if (TextureList.ContainsKey(mat.specularTexPath) && TMPTextures[TextureList[mat.specularTexPath]] != null)
                    {
                        ntex = TMPTextures[TextureList[mat.specularTexPath]];
                        buildcombo = true;
                    }
                }
            }
            else
            {
                mat.ShaderName += "Diffuse";
            }

            //need valid diffuse
            if (mat.diffuseTexPath != null)
            {
                if (TextureList.ContainsKey(mat.diffuseTexPath))
                {
                    // Stays null when the diffuse download failed.
                    mat.DiffTexture = TMPTextures[TextureList[mat.diffuseTexPath]];
                }
            }

            // Packing writes the chosen texture into the alpha channel of a new texture, sized to
            // the diffuse texture when there is one.
            if (buildcombo)
            {
                Texture2D primary;
                if (mat.DiffTexture != null)
                {
                    // Resizes the source so pixel i of both arrays covers the same texel.
                    ntex = ScaleTexture(ntex, mat.DiffTexture.width, mat.DiffTexture.height);
                    primary = new Texture2D(mat.DiffTexture.width, mat.DiffTexture.height, TextureFormat.ARGB32, FileIO.Mipmapping);
                }
                else
                {
                    // Without a diffuse texture a blank one at the source's size stands in, so the
                    // pixel arrays line up.
                    mat.DiffTexture = new Texture2D(ntex.width, ntex.height, TextureFormat.ARGB32, FileIO.Mipmapping);
                    primary = new Texture2D(ntex.width, ntex.height, TextureFormat.ARGB32, FileIO.Mipmapping);
                }
                Color[] srcColors = ntex.GetPixels(0);
                Color[] diffColors = mat.DiffTexture.GetPixels(0);
                Color[] dstColors = primary.GetPixels(0);
                int i = 0;
                if (!texisillum)
                {
                    // ARGB32 sources give their alpha; other formats give their luminance.
                    if (ntex.format == TextureFormat.ARGB32)
                    {
                        for (; i < dstColors.Length; i++)
                        {
                            if (mat.diffuseTexPath == null)
                            {
                                // No diffuse map: gray RGB, left for _Color to tint.
                                dstColors[i] = new Color(0.5f, 0.5f, 0.5f, srcColors[i].a);
                            }
                            else
                            {
                                dstColors[i] = new Color(diffColors[i].r, diffColors[i].g, diffColors[i].b, srcColors[i].a);
                            }
                        }
                    }
                    else
                    {
                        for (; i < dstColors.Length; i++)
                        {
                            if (mat.diffuseTexPath == null)
                            {
                                dstColors[i] = new Color(0.5f, 0.5f, 0.5f, srcColors[i].grayscale);
                            }
                            else
                            {
                                dstColors[i] = new Color(diffColors[i].r, diffColors[i].g, diffColors[i].b, srcColors[i].grayscale);
                            }
                        }
                    }

                    primary.SetPixels(dstColors, 0);
                    mat.DiffTexture = primary;
                    mat.DiffTexture.SetPixels(mat.DiffTexture.GetPixels());
                    // Apply(true) rebuilds the mip levels before compression.
                    mat.DiffTexture.Apply(true);
                    mat.DiffTexture.name = mat.ID + "_MainTex";
                    if (SaveToProject)
                    {
                        FileIO.SaveTextureToProject(mat.DiffTexture, false, true);
                    }
                    mat.DiffTexture.Compress(true);
                }
                else
                {
                    // Self-illumination map: white RGB with the emission strength in alpha, stored
                    // as EmmisiveTexture.
                    if (ntex.format == TextureFormat.ARGB32)
                    {
                        for (; i < dstColors.Length; i++)
                        {
                            dstColors[i] = new Color(1.0f, 1.0f, 1.0f, srcColors[i].a);
                        }
                    }
                    else
                    {
                        for (; i < dstColors.Length; i++)
                        {
                            dstColors[i] = new Color(1.0f, 1.0f, 1.0f, srcColors[i].grayscale);
                        }
                    }
                    primary.SetPixels(dstColors, 0);
                    mat.EmmisiveTexture = primary;
                    mat.EmmisiveTexture.SetPixels(mat.EmmisiveTexture.GetPixels());
                    mat.EmmisiveTexture.Apply(true);
                    mat.EmmisiveTexture.name = mat.ID + "_Illum";
                    if (SaveToProject)
                    {
                        FileIO.SaveTextureToProject(mat.EmmisiveTexture, false, true);
                    }
                    mat.EmmisiveTexture.Compress(true);

                    // The diffuse texture is copied into a fresh texture with the import's mipmap
                    // setting.
                    if (mat.DiffTexture != null)
                    {
                        primary = new Texture2D(mat.DiffTexture.width, mat.DiffTexture.height, mat.DiffTexture.format, FileIO.Mipmapping);
                        dstColors = mat.DiffTexture.GetPixels(0);
                        primary.SetPixels(dstColors, 0);
                        mat.DiffTexture = primary;
                        mat.DiffTexture.SetPixels(mat.DiffTexture.GetPixels());
                        mat.DiffTexture.Apply(true);
                        mat.DiffTexture.name = mat.ID + "_MainTex";
                        if (SaveToProject)
                        {
                            FileIO.SaveTextureToProject(mat.DiffTexture, false, true);
                        }
                        mat.DiffTexture.Compress(true);
                    }
                }
            }
            else if(mat.DiffTexture != null)
            {
                Texture2D primary = new Texture2D(mat.DiffTexture.width, mat.DiffTexture.height, mat.DiffTexture.format, FileIO.Mipmapping);
                Color[] dstColors = mat.DiffTexture.GetPixels(0);
                primary.SetPixels(dstColors, 0);
                mat.DiffTexture = primary;
                mat.DiffTexture.SetPixels(mat.DiffTexture.GetPixels());
                mat.DiffTexture.Apply(true);
                mat.DiffTexture.name = mat.ID + "_MainTex";
                if (SaveToProject)
                {
                    FileIO.SaveTextureToProject(mat.DiffTexture, false, true);
                }
                mat.DiffTexture.Compress(true);
            }
        }
    }
    /// <summary>
    /// Creates a Unity material from resolved data; later blocks override earlier writes to _Color.
    /// </summary>
    private Material GetMaterial(MaterialData md)
    {
        // ShaderName has to name a shader Shader.Find can locate.
        Material ret = new Material(Shader.Find(md.ShaderName));
        ret.SetColor("_Color", md.diffuse);
        if (md.ShaderName.Contains("Self-Illumin"))
        {
            if (md.EmmisiveTexture != null)
            {
                ret.SetTexture("_Illum", md.EmmisiveTexture);
            }
            if (md.emmisive.grayscale > 0)
            {
                ret.SetColor("_Color", md.emmisive);
            }
            
        }
        if (md.ShaderName.Contains("Transparent"))
        {
            // Transparent shaders take opacity from _Color's alpha.
            ret.SetColor("_Color", new Color(md.diffuse.r, md.diffuse.g, md.diffuse.b, md.alpha));
        }
        if (md.ShaderName.Contains("Cutout"))
        {
            ret.SetFloat("_Cutoff", 0.5f);
        }
        if (md.ShaderName.Contains("Specular"))
        {
            ret.SetColor("_SpecColor", md.specular);
            // 0.01 + 0.99 * s maps shininess 0..1 to 0.01..1; example 0.5 gives 0.505.
            ret.SetFloat("_Shininess", 0.01f + (md.shininess - 0.01f * md.shininess));
        }
        if (md.DiffTexture != null)
        {
            // Plain shaders get white RGB so the texture is not tinted by the diffuse color; alpha
            // is kept.
            if (!md.ShaderName.Contains("Self-Illumin") && !md.ShaderName.Contains("Transparent"))
            {
                Color n = ret.GetColor("_Color");
                n.r = 1.0f;
                n.g = 1.0f;
                n.b = 1.0f;
                ret.SetColor("_Color", n);
            }
            ret.SetTexture("_MainTex", md.DiffTexture);
        }

        return ret;


    }

    //Build Model
    private void Build()
    {
        // Turns the buffer into GameObjects. One-object mode puts the mesh on this GameObject;
        // otherwise it rebuilds the node hierarchy, places instance clones, merges each node's
        // meshes and removes empty objects. The final mesh holders get colliders and save calls,
        // and the kept objects go to FileIO.LastLoaded.
        Dictionary<string, Material> smats = new Dictionary<string, Material>();
        if (hasmaterials)
        {
            foreach (MaterialData md in materialData)
            {
                // The first material per id wins.
                if (!smats.ContainsKey(md.ID))
                {
                    smats.Add(md.ID, GetMaterial(md));
                }
            }
        }
        else
        {
            Debug.Log("reporting no materials?");
        }

        // One slot per buffer object; PopulateMeshes fills them.
        GameObject[] mobjs = new GameObject[buffer.numObjects];
        if (buffer.numObjects == 1)
        {
            // A single object in hierarchy mode goes on a placeholder child, removed later if its
            // mesh is empty or it has nothing under it.
            if (!treatasoneobject)
            {
                GameObject gb = new GameObject();
                gb.transform.parent = gameObject.transform;
                gb.AddComponent(typeof(MeshFilter));
                gb.AddComponent(typeof(MeshRenderer));
                gb.name = "_spc_rename_";
                mobjs[0] = gb;
            }
            else
            {
                gameObject.AddComponent(typeof(MeshFilter));
                gameObject.AddComponent(typeof(MeshRenderer));
                mobjs[0] = gameObject;
            }
        }
        else if (buffer.numObjects > 1)
        {
            //make some renderer meshfilter grouped objects
            for (int i = 0; i < buffer.numObjects; i++)
            {
                GameObject gb = new GameObject();
                gb.transform.parent = gameObject.transform;
                gb.AddComponent(typeof(MeshFilter));
                gb.AddComponent(typeof(MeshRenderer));
                mobjs[i] = gb;
            }
        }

        buffer.PopulateMeshes(mobjs, smats);
        List<GameObject> nobjs = new List<GameObject>();
        List<GameObject> met_nobjs = new List<GameObject>();
        List<GameObject> mt_nobjs = new List<GameObject>();
        List<GameObject> del_nobjs = new List<GameObject>();

        if (!treatasoneobject)
        {
            // An empty object per stored node, named by its node name so later lookups by name
            // find it.
            foreach (SceneTransform st in sceneTransforms)
            {
                if (st.GeometryList.Count > 0 || st.ChildNode.Count > 0)
                {
                    GameObject tgo = new GameObject();
                    tgo.name = st.NodeName;
                    tgo.transform.parent = gameObject.transform;
                    nobjs.Add(tgo);
                }
            }
            foreach (SceneTransform st in sceneTransforms)
            {
                if (st.ChildNode.Count > 0)
                {
                    foreach (GameObject parentgo in nobjs)
                    {
                        if (parentgo.name == st.NodeName)
                        {
                            // ChildNode lists all descendants, but nodes are visited in document
                            // order, so a deeper ancestor later reparents a node under itself,
                            // leaving it under its nearest ancestor.
                            foreach (string child in st.ChildNode)
                            {
                                foreach (GameObject childgo in nobjs)
                                {
                                    if (childgo.name == child)
                                    {
                                        childgo.transform.parent = parentgo.transform;
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // build transforms
            foreach (GameObject go in nobjs)
            {
                bool isroot = false;
                SceneTransform sbt = sceneTransforms.Find(delegate(SceneTransform item) { return item.NodeName == go.name; });
                if (sbt != null)
                {
                    if (sbt.ParentNode != null)
                    {
                        isroot = false;
                    }
                    else
                    {
                        isroot = true;
                    }
                    go.transform.localRotation = sbt.rot;
                    if (isroot)
                    {
                        // Roots also get the centering offset, scaled as the vertices were;
                        // children stay relative to their parent.
                        go.transform.localPosition = (sbt.pos * MasterScale) + (MainOffset * MasterScale);
                    }
                    else
                    {
                        go.transform.localPosition = sbt.pos * MasterScale;
                    }
                    // Scale is not multiplied by MasterScale, since vertices and positions already
                    // carry it.
                    go.transform.localScale = sbt.scl;
                }

            }
            //assemble separate objects that were split per material
            // find all duplicate objects and disable renderer and filter
            foreach (GameObject Geo in mobjs)
            {
                // Uses of this mesh object's geometry, matched by its name against geometry ids.
                List<SceneGeo> geouses = sceneGeo.FindAll(delegate(SceneGeo item) { return item.GID == Geo.name; });
                // if an object has been instanced multiple times, clone and its mesh and parent to scene 
                // nobjs = nobjects (split objects w/o meshes)
                foreach (SceneGeo matchedsg in geouses)
                {
                    if (matchedsg.isInstance)
                    {
                        // Later uses get a copy under their own node, with materials rebuilt from
                        // that use's bindings in order.
                        GameObject newgeo = (GameObject)Instantiate(Geo);

                        foreach (GameObject go in nobjs)
                        {
                            if (go.name == matchedsg.ParentNode)
                            {
                                newgeo.transform.parent = go.transform;
                                break;
                            }
                        }
                        newgeo.name = Geo.name;
                        Material[] instmats = new Material[matchedsg.GMaterial.Count];
                        for (int i = 0; i < matchedsg.GMaterial.Count; i++)
                        {
                            // Each binding's target must be a key in smats.
                            instmats[i] = smats[matchedsg.GMaterial[i].id];
                            instmats[i].name = matchedsg.GMaterial[i].id;
                        }

                        newgeo.renderer.materials = instmats;

                        nobjs.Add(newgeo);
                    }
                    else
                    {
                        // The first use moves the mesh object itself under its node.
                        foreach (GameObject go in nobjs)
                        {
                            if (go.name == matchedsg.ParentNode)
                            {
                                Geo.transform.parent = go.transform;
                                break;
                            }
                        }
                        nobjs.Add(Geo);
                    }
                }
            }

            //build all mesh children to the transform parent
            foreach (GameObject go in nobjs)
            {
                SceneTransform st = sceneTransforms.Find(delegate(SceneTransform item) { return item.NodeName == go.name; });
                if (st != null)
                {
                    if (st.hasgeometry)
                    {                        
                        if (go.GetComponent<MeshFilter>() == null)
                            go.AddComponent<MeshFilter>();

                        if (go.GetComponent<MeshRenderer>() == null)
                            go.AddComponent<MeshRenderer>();

                        //materials instanced to one object, recombine to original mesh style
                        List<GameObject> geoc = new List<GameObject>();
                        List<MeshFilter> geomf = new List<MeshFilter>();
                        List<MeshRenderer> geomr = new List<MeshRenderer>();

                        foreach (SceneGeo gi in st.GeometryList)
                        {
                            // Transform.Find with a plain name searches direct children by name.
                            Transform gp = go.transform.Find(gi.GID);
                            if (gp != null)
                            {
                                if (gp.transform.parent == go.transform)
                                {
                                    geoc.Add(gp.gameObject);
                                    geomf.Add(gp.GetComponent<MeshFilter>());
                                    geomr.Add(gp.GetComponent<MeshRenderer>());
                                    // Deactivated sources are deleted further down, once their
                                    // meshes are merged into the node.
                                    gp.gameObject.active = false;
                                }
                            }

                        }
                        // and now combine anything parented to it into its base mesh type
                        MeshOp.CombineResult cr = MeshOp.CombineMeshesAndMaterials(geomf.ToArray(), geomr.ToArray());
                        // On failure the node keeps an empty MeshFilter and is treated as empty
                        // below.
                        if (cr.success)
                        {
                            go.GetComponent<MeshFilter>().mesh = new Mesh();
                            go.GetComponent<MeshFilter>().mesh = cr.mesh;
                            go.GetComponent<MeshFilter>().mesh.name = st.NodeName;
                            go.renderer.sharedMaterials = cr.materials;
                        }
                        else
                        {
                            // too many verts add a log
                            Debug.Log("Too Many Vertices in Model " + go.name + " Mesh Unloaded");
                        }
                    }

                }
            }

            //check parent object renaming
            foreach (Transform tr in transform)
            {
                if (tr.gameObject.name == "_spc_rename_")
                {
                    if (tr.GetComponent<MeshFilter>() != null)
                    {
                        if (tr.GetComponent<MeshFilter>().mesh.triangles.Length == 0)
                        {
                            del_nobjs.Add(tr.gameObject);
                        }
                    }
                    else if (tr.childCount == 0)
                    {
                        // remove empty _rename_
                        del_nobjs.Add(tr.gameObject);
                    }
                }
            }
            // Removes placeholders left empty.
            for (int i = 0; i < del_nobjs.Count; i++)
            {
                Destroy(del_nobjs[i]);
            }
            del_nobjs.Clear();

            // ok rename this list and delete everything not mesh enabled
            foreach (GameObject go in nobjs)
            {
                // Inactive objects are the merged source meshes.
                if (!go.active)
                {
                    // delete merge parents
                    del_nobjs.Add(go);
                }
                else
                {
                    if (go.GetComponent<MeshRenderer>() == null)
                    {
                        // no meshes here
                        if (go.transform.childCount == 0)
                        {
                            //no chance of ever containing mesh while being 
                            // empty, remove render components, add to del_nobs
                            del_nobjs.Add(go);
                        }
                        else
                        {
                            // has children
                            bool hasmesh = false;
                            // Only direct children are checked for triangles.
                            foreach (Transform tn in go.transform)
                            {
                                if (tn.GetComponent<MeshFilter>() != null)
                                    if (tn.GetComponent<MeshFilter>().mesh.triangles.Length > 0)
                                    {
                                        hasmesh = true;
                                        break;
                                    }
                            }
                            if (hasmesh)
                            {
                                met_nobjs.Add(go);
                            }
                            else
                            {
                                // is not empty but theres no chance of later seeing a mesh component
                                del_nobjs.Add(go);
                            }

                        }
                    }
                    else
                    {
                        if (go.GetComponent<MeshFilter>().mesh.triangles.Length == 0)
                        {
                            // meshes exist, no mesh attention
                            if (go.transform.childCount == 0)
                            {
                                // no chance after this, delete
                                del_nobjs.Add(go);
                            }
                            else
                            {
                                // clear and remove
                                if (go.GetComponent<MeshFilter>())
                                    Destroy(go.GetComponent<MeshFilter>());
                                if (go.GetComponent<MeshRenderer>())
                                    Destroy(go.GetComponent<MeshRenderer>());

                                // has children
                                bool hasmesh = false;
                                foreach (Transform tn in go.transform)
                                {
                                    if (tn.GetComponent<MeshFilter>() != null)
                                        if (tn.GetComponent<MeshFilter>().mesh.triangles.Length > 0)
                                        {
                                            hasmesh = true;
                                            break;
                                        }
                                }
                                //clear and make merge mesh
                                if (hasmesh)
                                    met_nobjs.Add(go);
                                else
                                    del_nobjs.Add(go);
                            }
                        }
                        else
                        {
                            // Objects holding a non-empty mesh; only these get colliders and are
                            // saved.
                            mt_nobjs.Add(go);
                        }
                    }
                    
                }
            }
            for (int i = 0; i < del_nobjs.Count; i++)
            {
                Destroy(del_nobjs[i]);
            }
            // Rebuilt with mesh holders first, then the parents that keep meshes below them.
            nobjs.Clear();

            for (int i = 0; i < mt_nobjs.Count; i++)
            {
                nobjs.Add(mt_nobjs[i]);
            }
            for (int i = 0; i < met_nobjs.Count; i++)
            {
                nobjs.Add(met_nobjs[i]);
            }
        }
        else
        {
            // One-object mode: the single mesh object is the whole result.
            mt_nobjs.Add(mobjs[0]);
            nobjs.Add(mobjs[0]);
        }

        // The collider call gets only the mesh holders.
        if (MakeCollider)
            MeshOp.AddReducedMeshColliders(mt_nobjs.ToArray(), "progmesh");

        if (SaveToProject)
        {
            FileIO.SaveMeshesToProject(mt_nobjs.ToArray(), false);
            FileIO.SaveMaterialsToProject(mt_nobjs.ToArray(), false);
        }
        FileIO.LastLoaded = nobjs.ToArray();
    }
    /// <summary>
    /// Parses with en-US rules so a decimal point is read the same under any system locale;
    /// malformed text throws.
    /// </summary>
    private float cf(string v)
    {
        return System.Convert.ToSingle(v.Trim(), new CultureInfo("en-US"));
    }
    /// <summary>
    /// Same parsing rules for integer indices.
    /// </summary>
    private int ci(string v)
    {
        return System.Convert.ToInt32(v.Trim(), new CultureInfo("en-US"));
    }
    /// <summary>
    /// A Unity transform matrix keeps its translation in the last column.
    /// </summary>
    public Vector3 PositionFromMatrix(Matrix4x4 m)
    {
        return (Vector3)m.GetColumn(3);
    }
    /// <summary>
    /// Splits a transform into position, per-axis scale taken as column lengths, and a rotation
    /// built from the z and y column directions; lengths are never negative, so the scale always
    /// comes out non-negative.
    /// </summary>
    private objtrans PRSFromMatrix(Matrix4x4 m)
    {
        objtrans rtrans = new objtrans();
        rtrans.pos = (Vector3)m.GetColumn(3);
        rtrans.scale = Vector3.zero;
        Vector3 col = (Vector3)m.GetColumn(2);
        rtrans.scale.z = col.magnitude;
        col = (Vector3)m.GetColumn(1);
        rtrans.scale.y = col.magnitude;
        col = (Vector3)m.GetColumn(0);
        rtrans.scale.x = col.magnitude;

        Vector3 fwrd = (Vector3)m.GetColumn(2);
        Vector3 upwd = (Vector3)m.GetColumn(1);
        fwrd.Normalize();
        upwd.Normalize();

        // LookRotation aligns forward with the z column and up with the y column; normalizing
        // removes the scale.
        rtrans.rot.SetLookRotation(fwrd, upwd);

        return rtrans;
    }
    /// <summary>
    /// Same column-length scale as PRSFromMatrix.
    /// </summary>
    public Vector3 ScaleFromMatrix(Matrix4x4 m)
    {
        Vector3 scale = Vector3.zero;

        Vector3 col = (Vector3)m.GetColumn(2);
        scale.z = col.magnitude;
        col = (Vector3)m.GetColumn(1);
        scale.y = col.magnitude;
        col = (Vector3)m.GetColumn(0);
        scale.x = col.magnitude;
        return scale;
    }
    /// <summary>
    /// Reads the rotation from the diagonal and takes each sign from the matching off-diagonal
    /// difference; Max(0, ...) keeps rounding from giving a negative square root. Example: the
    /// identity gives w = sqrt(4)/2 = 1 and x, y, z = 0.
    /// </summary>
    public Quaternion QuaternionFromMatrix(Matrix4x4 m)
    {
        Quaternion rot = new Quaternion();

        rot.w = Mathf.Sqrt(Mathf.Max(0, 1 + m[0, 0] + m[1, 1] + m[2, 2])) / 2;
        rot.x = Mathf.Sqrt(Mathf.Max(0, 1 + m[0, 0] - m[1, 1] - m[2, 2])) / 2;
        rot.y = Mathf.Sqrt(Mathf.Max(0, 1 - m[0, 0] + m[1, 1] - m[2, 2])) / 2;
        rot.z = Mathf.Sqrt(Mathf.Max(0, 1 - m[0, 0] - m[1, 1] + m[2, 2])) / 2;
        rot.x *= Mathf.Sign(rot.x * (m[2, 1] - m[1, 2]));
        rot.y *= Mathf.Sign(rot.y * (m[0, 2] - m[2, 0]));
        rot.z *= Mathf.Sign(rot.z * (m[1, 0] - m[0, 1]));
        return rot;
    }
    /// <summary>
    /// Result holder for PRSFromMatrix.
    /// </summary>
    private class objtrans
    {
        public Vector3 pos;
        public Vector3 scale;
        public Quaternion rot;
    }
    /// <summary>
    /// Collapses every whitespace run, line breaks included, into one space and trims, so splitting
    /// on ' ' gives one token per number. Example: ' 1  2\n3 ' becomes '1 2 3'.
    /// </summary>
    private static string RemoveWS(string p)
    {
        StringBuilder sbi = new StringBuilder(p);
        sbi.Replace("\r", " ");
        sbi.Replace("\n", " ");
        string s = sbi.ToString();
        s = Regex.Replace(s, @"\s+", " ");
        return s.Trim();
    }

    /// <summary>
    /// Builds a normal map from a height texture: horizontal and vertical luminance differences,
    /// scaled by strength clamped to 0..10, are shifted from -1..1 into 0..1. Example: a flat area
    /// gives 0.5 in red and green. Neighbors past the edge are read according to the source's wrap
    /// mode.
    /// </summary>
    private Texture2D NormalMap(Texture2D source, float strength)
    {
        strength = Mathf.Clamp(strength, 0.0F, 10.0F);
        Texture2D nm = new Texture2D(source.width, source.height, TextureFormat.ARGB32, FileIO.MipmapBump);
        float xLeft;
        float xRight;
        float yUp;
        float yDown;
        float yDelta;
        float xDelta;
        for (int y = 0; y < nm.height; y++)
        {
            for (int x = 0; x < nm.width; x++)
            {
                xLeft = source.GetPixel(x - 1, y).grayscale * strength;
                xRight = source.GetPixel(x + 1, y).grayscale * strength;
                yUp = source.GetPixel(x, y - 1).grayscale * strength;
                yDown = source.GetPixel(x, y + 1).grayscale * strength;
                xDelta = ((xLeft - xRight) + 1) * 0.5f;
                yDelta = ((yUp - yDown) + 1) * 0.5f;
                // The vertical slope is also written to alpha.
                nm.SetPixel(x, y, new Color(xDelta, yDelta, 1.0f, yDelta));
            }
        }

        nm.Apply();
        return nm;
    }

    /// <summary>
    /// Resamples with bilinear sampling at u = x / targetWidth and v = y / targetHeight; incX
    /// simplifies to 1 / targetWidth. Example: a target width of 4 samples u at 0, 0.25, 0.5 and
    /// 0.75 on each row.
    /// </summary>
    private Texture2D ScaleTexture(Texture2D source, int targetWidth, int targetHeight)
    {
        Texture2D result = new Texture2D(targetWidth, targetHeight, source.format, FileIO.Mipmapping);
        Color[] rpixels = result.GetPixels(0);
        float incX = (1.0f / (float)source.width) * ((float)source.width / (float)targetWidth);
        float incY = (1.0f / (float)source.height) * ((float)source.height / (float)targetHeight);
        for (int px = 0; px < rpixels.Length; px++)
        {
            // px walks the result row by row; integer division gives the row, the remainder the
            // column.
            rpixels[px] = source.GetPixelBilinear(incX * ((float)px % targetWidth),
              incY * Mathf.Floor(px / targetWidth));
        }
        result.SetPixels(rpixels, 0);
        result.Apply();
        return result;
    }
}
