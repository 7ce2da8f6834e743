using UnityEngine;
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Globalization;

/// <summary>
/// Imports a Wavefront OBJ model with its MTL materials, as DAE does a COLLADA one: the faces go
/// through GeometryBuffer (one object per g/o group, one submesh per usemtl material), the model
/// is centred and scaled between FileIO.ModelMinSize and ModelMaxSize, meshes, materials and
/// textures go into the project, and FileIO.Loaded ends the import.
/// </summary>
public class OBJ : MonoBehaviour
{
    public string objPath;
    public bool MakeCollider;
    public bool SaveToProject;
    public float objmaxsize;
    public float objminsize;

    private string basepath;
    private GeometryBuffer buffer = new GeometryBuffer();
    private List<string> mtllibs = new List<string>();
    private Dictionary<string, MaterialData> materialData = new Dictionary<string, MaterialData>();
    private DialogueBox.Dialogue dialogue = new DialogueBox.Dialogue();

    private class MaterialData
    {
        public Color diffuse = new Color(0.5f, 0.5f, 0.5f, 1.0f);
        public float alpha = 1.0f;
        public string diffuseTexPath;
        public Texture2D DiffTexture;
    }

    void Start()
    {
        dialogue.Message("Importing OBJ Model...", 200, 40, true);
        objmaxsize = (FileIO.ModelMaxSize);
        objminsize = (FileIO.ModelMinSize);

        buffer = new GeometryBuffer();

        if (objPath != String.Empty)
        {
            basepath = "file://" + Path.GetDirectoryName(objPath) + Path.DirectorySeparatorChar;
            StartCoroutine(Load("file://" + objPath));
        }
    }

    /// <summary>
    /// Reads the model, then each material library and each texture in turn, then builds. At the
    /// end it destroys only this component, leaving the built objects in place.
    /// </summary>
    public IEnumerator Load(string path)
    {
        WWW loader = new WWW(path);
        yield return loader;
        if (loader.error != null)
        {
            Debug.Log("File Not Found");
        }
        else
        {
            ReadOBJ(loader.text);
        }

        foreach (string lib in mtllibs)
        {
            WWW mtlloader = new WWW(FileIO.ResolvePath(lib, basepath, true));
            yield return mtlloader;
            if (mtlloader.error != null)
            {
                Debug.Log("failed to resolve material library path" + basepath + lib);
            }
            else
            {
                ReadMTL(mtlloader.text);
            }
        }

        if (buffer.PreProcessAndCheck(false))
        {
            foreach (KeyValuePair<string, MaterialData> md in materialData)
            {
                if (md.Value.diffuseTexPath == null)
                    continue;
                string imgext = Path.GetExtension(md.Value.diffuseTexPath).ToLower();
                if (imgext == ".jpg" || imgext == ".jpeg" || imgext == ".png")
                {
                    WWW texloader = new WWW(FileIO.ResolvePath(md.Value.diffuseTexPath, basepath, true));
                    yield return texloader;
                    if (texloader.error != null)
                    {
                        Debug.Log("failed to resolve texture path" + basepath + md.Value.diffuseTexPath);
                    }
                    else
                    {
                        md.Value.DiffTexture = texloader.texture;
                        md.Value.DiffTexture.name = md.Key + "_MainTex";
                        if (SaveToProject)
                        {
                            FileIO.SaveTextureToProject(md.Value.DiffTexture, false, true);
                        }
                    }
                }
                else
                {
                    Debug.Log(md.Value.diffuseTexPath + ": image not correct file type please use jpeg or png");
                }
            }
            CheckScale();
            Build();

            FileIO.Loaded(true);
        }
        else
        {
            dialogue.Message("Too Many Triangles!", 200, 40, true);
            FileIO.Loaded(false);
        }
        dialogue.Disappear();
        Destroy(this);
    }

    /// <summary>
    /// OBJ is right-handed with y up, as COLLADA's Y_UP: z is negated, and the triangles TriPoly
    /// makes are wound against the file's corner order to match. Indices count from 1, negative
    /// ones back from the last element read.
    /// </summary>
    private void ReadOBJ(string data)
    {
        string currentmat = null;
        foreach (string line in data.Split('\n'))
        {
            string l = line.Trim();
            if (l.Length == 0 || l[0] == '#')
                continue;
            string[] p = Regex.Split(l, @"\s+");
            string rest = l.Substring(p[0].Length).Trim();
            switch (p[0])
            {
                case "v":
                    buffer.PushVertex(new Vector3(cf(p[1]), cf(p[2]), -cf(p[3])));
                    break;
                case "vt":
                    buffer.PushUV(new Vector2(cf(p[1]), cf(p[2])));
                    break;
                case "vn":
                    buffer.PushNormal(new Vector3(cf(p[1]), cf(p[2]), -cf(p[3])));
                    break;
                case "g":
                case "o":
                    buffer.PushObject(rest != String.Empty ? rest : "default");
                    // the material stays in force across groups
                    if (currentmat != null)
                        buffer.PushMaterialGroup(currentmat);
                    break;
                case "usemtl":
                    currentmat = rest;
                    buffer.PushMaterialGroup(currentmat);
                    break;
                case "mtllib":
                    mtllibs.Add(rest);
                    break;
                case "f":
                    FaceIndices[] corners = new FaceIndices[p.Length - 1];
                    Vector3[] tdata = new Vector3[corners.Length];
                    for (int i = 0; i < corners.Length; i++)
                    {
                        string[] fi = p[i + 1].Split('/');
                        corners[i].vi = Index(fi[0], buffer.vertices.Count);
                        corners[i].vu = (fi.Length > 1 && fi[1] != String.Empty) ? Index(fi[1], buffer.uvs.Count) : -1;
                        corners[i].vn = (fi.Length > 2 && fi[2] != String.Empty) ? Index(fi[2], buffer.normals.Count) : -1;
                        tdata[i] = buffer.vertices[corners[i].vi];
                    }
                    int[] arrt = new TriPoly().Patch(tdata);
                    // Fewer than three returned indices means no triangle, and the face is dropped.
                    if (arrt.Length > 2)
                    {
                        foreach (int c in arrt)
                        {
                            buffer.PushFace(corners[c]);
                        }
                    }
                    break;
            }
        }
    }

    private void ReadMTL(string data)
    {
        MaterialData current = null;
        foreach (string line in data.Split('\n'))
        {
            string l = line.Trim();
            if (l.Length == 0 || l[0] == '#')
                continue;
            string[] p = Regex.Split(l, @"\s+");
            string rest = l.Substring(p[0].Length).Trim();
            if (p[0] == "newmtl")
            {
                current = new MaterialData();
                materialData[rest] = current;
            }
            else if (current != null)
            {
                switch (p[0])
                {
                    case "Kd":
                        current.diffuse = new Color(cf(p[1]), cf(p[2]), cf(p[3]), 1.0f);
                        break;
                    case "d":
                        current.alpha = cf(p[1]);
                        break;
                    case "map_Kd":
                        current.diffuseTexPath = rest;
                        break;
                }
            }
        }
    }

    /// <summary>
    /// Centres the model in x and z with its lowest y at 0 and scales it as DAE does: by the
    /// largest distance from the origin along any axis before centring, when that lies outside
    /// objminsize..objmaxsize.
    /// </summary>
    private void CheckScale()
    {
        if (buffer.vertices.Count == 0)
            return;
        Vector3 min = buffer.vertices[0];
        Vector3 max = buffer.vertices[0];
        foreach (Vector3 v in buffer.vertices)
        {
            min = new Vector3(Mathf.Min(min.x, v.x), Mathf.Min(min.y, v.y), Mathf.Min(min.z, v.z));
            max = new Vector3(Mathf.Max(max.x, v.x), Mathf.Max(max.y, v.y), Mathf.Max(max.z, v.z));
        }
        Vector3 MainOffset = new Vector3(-(max.x + min.x) / 2.0f, -min.y, -(max.z + min.z) / 2.0f);
        float maxvertdim = Mathf.Max(-Mathf.Min(min.x, Mathf.Min(min.y, min.z)), Mathf.Max(max.x, Mathf.Max(max.y, max.z)));
        float MasterScale = 1.0f;
        if (maxvertdim > objmaxsize)
            MasterScale = objmaxsize / maxvertdim;
        if (maxvertdim != 0 && maxvertdim < objminsize)
            MasterScale = objminsize / maxvertdim;
        for (int i = 0; i < buffer.vertices.Count; i++)
        {
            buffer.vertices[i] = (buffer.vertices[i] + MainOffset) * MasterScale;
        }
    }

    private Material GetMaterial(string name)
    {
        MaterialData md;
        if (!materialData.TryGetValue(name, out md))
        {
            // a material the MTL does not define gets grey Diffuse, as in DAE
            Debug.Log("not found " + name + " creating material");
            md = new MaterialData();
        }
        Material ret = new Material(Shader.Find(md.alpha < 1.0f ? "Transparent/Diffuse" : "Diffuse"));
        ret.name = name;
        // textured materials get a white colour so the texture is not tinted
        Color c = (md.DiffTexture != null) ? Color.white : md.diffuse;
        ret.SetColor("_Color", new Color(c.r, c.g, c.b, md.alpha));
        if (md.DiffTexture != null)
        {
            ret.SetTexture("_MainTex", md.DiffTexture);
        }
        return ret;
    }

    // One child object a group, named after it; the mesh of each is one submesh a material.
    private void Build()
    {
        Dictionary<string, Material> smats = new Dictionary<string, Material>();
        foreach (string mname in buffer.ReturnMaterialNames())
        {
            smats.Add(mname, GetMaterial(mname));
        }

        GameObject[] mobjs = new GameObject[buffer.numObjects];
        for (int i = 0; i < buffer.numObjects; i++)
        {
            GameObject gb = new GameObject(gameObject.name);
            gb.transform.parent = gameObject.transform;
            gb.AddComponent(typeof(MeshFilter));
            gb.AddComponent(typeof(MeshRenderer));
            mobjs[i] = gb;
        }
        buffer.PopulateMeshes(mobjs, smats);

        if (MakeCollider)
            MeshOp.AddReducedMeshColliders(mobjs, "progmesh");

        if (SaveToProject)
        {
            FileIO.SaveMeshesToProject(mobjs, false);
            FileIO.SaveMaterialsToProject(mobjs, false);
        }
        FileIO.LastLoaded = mobjs;
    }

    private int Index(string v, int count)
    {
        int i = ci(v);
        return (i < 0) ? count + i : i - 1;
    }

    /// <summary>
    /// The en-US culture makes '.' the decimal separator whatever the device locale is.
    /// </summary>
    private float cf(string v)
    {
        return System.Convert.ToSingle(v.Trim(), new CultureInfo("en-US"));
    }
    private int ci(string v)
    {
        return System.Convert.ToInt32(v.Trim(), new CultureInfo("en-US"));
    }
}
