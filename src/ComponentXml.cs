/*
 * Turns a GameObject's components into an XML string and back, and turns a material into XML and
 * back into AssetManager's user materials. On writing, each component goes through GetSetXML. That
 * method writes either the engine properties ComponentProperties lists or a script's public
 * fields, by reflection. On reading, each child of Components finds or adds its component on
 * BuildGO and has its values set. Engine objects such as meshes and textures are looked up by name
 * among loaded objects. isPrefab, GetMaterials, BuildGO and Content are static and shared, so the
 * entry methods must set them first and one conversion must end before another starts.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using System;
using System.Reflection;
using System.Collections;
using System.Xml;
using System.Xml.Serialization;
using System.Text;
using System.IO;
using System.Globalization;

public partial class ComponentXml : MonoBehaviour
{
    /// <summary>
    /// True while the object being handled has FileIO.GOPrefabName in its name. ComponentProperties
    /// then keeps no mesh or collider values, and ReadableFields drops links to objects and
    /// components.
    /// </summary>
    private static bool isPrefab;
    /// <summary>
    /// False while the object's tag contains "EditableLight". Renderers then leave sharedMaterials
    /// out both when written and when read.
    /// </summary>
    private static bool GetMaterials;
    /// <summary>
    /// Buffer shared by PropertiesToXml and FieldsToXml. Each replaces it at its start and returns
    /// its text at the end, so one call's result is complete before the next begins.
    /// </summary>
    private static StringBuilder Content;
    /// <summary>
    /// Object that XMLToComponents reads onto. GetSetXML's reading path returns an empty string
    /// while it is null.
    /// </summary>
    private static GameObject BuildGO;
    private static XmlNodeList xComponents;
    /// <summary>
    /// Namespaces given to every XmlSerializer.Serialize call in this class.
    /// </summary>
    static XmlSerializerNamespaces NS = new XmlSerializerNamespaces();

    /// <summary>
    /// Null or empty input comes back unchanged. Otherwise SecurityElement.Escape turns the five
    /// XML special characters into entities, for example "a&lt;b" into "a&amp;lt;b", so names can
    /// sit inside element text.
    /// </summary>
    public static string EscapeXML(string s)
    {
        if (String.IsNullOrEmpty(s)) return s;

        return System.Security.SecurityElement.Escape(s);
    }

    /// <summary>
    /// Undoes exactly the five entities EscapeXML produces; any other entity, such as a numeric
    /// one, is left as it is.
    /// </summary>
    public static string UnescapeXML(string s)
    {
        if (String.IsNullOrEmpty(s)) return s;

        // "&amp;" must be replaced last. If it went first, "&amp;lt;" would become "&lt;" and then
        // "<", decoding twice.
        string str = s;
        str = str.Replace("&apos;", "'");
        str = str.Replace("&quot;", "\"");
        str = str.Replace("&gt;", ">");
        str = str.Replace("&lt;", "<");
        str = str.Replace("&amp;", "&");
        return str;
    }

    /// <summary>
    /// Writes each non-null component of go, in the order GetComponents returns them, inside one
    /// Components element. A component whose rule keeps nothing adds nothing.
    /// </summary>
    public static string ComponentsToXML(GameObject go)
    {
        // Both flags must be set before GetSetXML runs, since ComponentProperties reads them for
        // each component.
        isPrefab = go.name.Contains(FileIO.GOPrefabName);

        if (go.tag.Contains("EditableLight")){
            GetMaterials = false;
        } else {
            GetMaterials = true;
        }

        StringBuilder sb = new StringBuilder();
        sb.Append("<Components>");
        Component[] components = go.GetComponents<Component>();
        for (int i = 0; i < components.Length; i++)
        {
            // A slot can be null when a script on the object can't be loaded; such slots are
            // skipped.
            if (components[i] != null)
            {
                sb.Append(GetSetXML(components[i], null, null));
            }
        }
        sb.Append("</Components>");
        return sb.ToString();
    }

    /// <summary>
    /// Reads XML made by ComponentsToXML onto go. Each child of the first Components element is
    /// passed to GetSetXML with its tag name, and GetSetXML finds or adds the component and sets
    /// its values.
    /// </summary>
    public static void XMLToComponents(string GOxml, GameObject go)
    {
        isPrefab = go.name.Contains(FileIO.GOPrefabName);
        if (go.tag.Contains("EditableLight")){
            GetMaterials = false;
        } else {
            GetMaterials = true;
        }
        // BuildGO must be set before the loop, because GetSetXML reads onto it and does nothing
        // while it is null.
        BuildGO = go;
        XmlDocument xmlDoc = new XmlDocument();
        xmlDoc.LoadXml(GOxml);
        XmlElement components = (XmlElement)xmlDoc.GetElementsByTagName("Components")[0];
        xComponents = components.ChildNodes;

        // Children are applied in document order, which is the order ComponentsToXML wrote them.
        foreach (XmlNode component in xComponents)
        {
            GetSetXML(null, component.OuterXml, component.Name);
        }
    }

    #region Component values
    /// <summary>
    /// Caches ComponentType lookups by full type name, misses included as null, so each name is
    /// searched across the assemblies once.
    /// </summary>
    private static Dictionary<string, Type> ComponentTypes = new Dictionary<string, Type>();

    /// <summary>
    /// With a component, writes its values as one element named after its full type name. With
    /// none, reads such an element (xml, whose tag is the type name) back onto the component of
    /// that type on BuildGO, adding the component when the object lacks it. Engine components keep
    /// the properties ComponentProperties lists; the project's scripts keep their public fields.
    /// </summary>
    public static string GetSetXML(Component c, string xml, string tag)
    {
        // Writing path. A non-null list names the engine properties to write, an empty list writes
        // nothing, and null falls through to the script's fields.
        if (c != null)
        {
            Type T = c.GetType();
            string[] targets = ComponentProperties(T);
            if (targets != null)
            {
                if (targets.Length == 0) return string.Empty;
                string pxml = PropertiesToXml(c, targets, null);
                // PropertiesToXml left the literal "*Clips" where the clip list belongs;
                // XGetAnimationClips puts the list in its place.
                if (c is Animation) pxml = XGetAnimationClips(pxml, c);
                // A marker element is appended after the emitter's element, naming which emitter
                // kind the object carries.
                if (T.Name.EndsWith("ParticleEmitter")) pxml = XGetMeshOrEllipsoid(pxml, c);
                return pxml;
            }
            // Only scripts reach FieldsToXml; other components without a property rule are left
            // out.
            if (!(c is MonoBehaviour)) return string.Empty;
            return FieldsToXml(c);
        }

        // Reading path. xml, tag and BuildGO are all needed; if any is null the call does nothing
        // and returns an empty string.
        if (xml == null || tag == null || BuildGO == null) return string.Empty;
        // the marker XGetMeshOrEllipsoid writes beside an emitter
        if (tag == "MeshParticleEmitter" || tag == "EllipsoidParticleEmitter")
        {
            // The emitter is added by its short type name, and only when the object has none of
            // that kind, so reading the same XML twice adds no second one.
            if (BuildGO.transform.GetComponent(tag) == null) BuildGO.AddComponent(tag);
            return tag;
        }
        // tag is the element name the writing path used: the component's full type name, such as
        // "UnityEngine.BoxCollider".
        Type CT = ComponentType(tag);
        string[] props = ComponentProperties(CT);
        // An empty list means nothing was written for this type, so no component is added for it
        // either.
        if (props != null && props.Length == 0) return string.Empty;
        // A component the object already has, such as its Transform, is reused and gets the
        // values. Otherwise one is added.
        Component comp = BuildGO.GetComponent(CT);
        if (comp == null) comp = BuildGO.AddComponent(CT);
        // If no component could be added, nothing is read and an empty string is returned.
        if (comp == null) return string.Empty;
        if (props != null)
        {
            XmlToProperties(xml, comp, props, null);
            if (comp is Animation) XSetAnimationClips(xml, comp);
        }
        else
        {
            // Script XML is first filtered by ReadableFields, which removes field elements
            // XmlToFields could not turn back into values.
            XmlToFields(ReadableFields(xml, CT), comp);
        }
        return tag;
    }

    /// <summary>
    /// The properties kept for an engine component; an empty list keeps nothing (those the
    /// prefab or the program makes itself), null means a script whose fields are kept.
    /// </summary>
    private static string[] ComponentProperties(Type T)
    {
        // This is tested before the namespace, so any type deriving from Transform keeps these
        // three local values whatever its namespace.
        if (typeof(Transform).IsAssignableFrom(T))
            return new string[] { "localPosition", "localRotation", "localScale" };
        // Any other type outside exactly the UnityEngine namespace is treated as a script, so a
        // type in a sub-namespace such as UnityEngine.UI also takes the field route.
        if (T.Namespace != "UnityEngine")
            return null;
        // Prefab copies keep no mesh. Otherwise sharedMesh is kept, or mesh when the type has no
        // sharedMesh property.
        if (typeof(MeshFilter).IsAssignableFrom(T))
            return isPrefab ? new string[0] : new string[] { T.GetProperty("sharedMesh") != null ? "sharedMesh" : "mesh" };
        if (typeof(Renderer).IsAssignableFrom(T))
        {
            // sharedMaterials is kept only when GetMaterials is set, so objects tagged
            // EditableLight keep just the enabled and shadow flags.
            if (GetMaterials)
                return new string[] { "enabled", "castShadows", "receiveShadows", "sharedMaterials" };
            return new string[] { "enabled", "castShadows", "receiveShadows" };
        }
        if (typeof(Collider).IsAssignableFrom(T))
        {
            // On prefab copies no collider values are kept.
            if (isPrefab) return new string[0];
            // Collider kinds are tested in turn; a collider of any other kind keeps only enabled
            // and isTrigger.
            if (typeof(BoxCollider).IsAssignableFrom(T)) return new string[] { "enabled", "isTrigger", "center", "size" };
            if (typeof(SphereCollider).IsAssignableFrom(T)) return new string[] { "enabled", "isTrigger", "center", "radius" };
            if (typeof(CapsuleCollider).IsAssignableFrom(T)) return new string[] { "enabled", "isTrigger", "center", "radius", "height", "direction" };
            if (typeof(MeshCollider).IsAssignableFrom(T)) return new string[] { "enabled", "convex", "sharedMesh" };
            return new string[] { "enabled", "isTrigger" };
        }
        if (typeof(Light).IsAssignableFrom(T))
            return new string[] { "enabled", "type", "color", "intensity", "range", "spotAngle", "shadows", "cullingMask" };
        // "*Clips" is not a property. PropertiesToXml writes it as a literal placeholder, which
        // GetSetXML then replaces with the clip list.
        if (typeof(Animation).IsAssignableFrom(T))
            return new string[] { "enabled", "*Clips" };
        // Matched by the end of the type name, so MeshParticleEmitter, EllipsoidParticleEmitter
        // and any other type so named keep these values.
        if (T.Name.EndsWith("ParticleEmitter"))
            return new string[] { "emit", "minSize", "maxSize", "minEnergy", "maxEnergy", "minEmission", "maxEmission" };
        // cameras, rigid bodies and the rest are the program's, not the project's
        return new string[0];
    }

    /// <summary>
    /// Searches the loaded assemblies in the order AppDomain lists them and takes the first one
    /// that has the full name. The result is cached in ComponentTypes whether it was found or not.
    /// </summary>
    private static Type ComponentType(string name)
    {
        Type T;
        if (ComponentTypes.TryGetValue(name, out T)) return T;
        foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
        {
            // Passing false makes GetType return null instead of throwing when an assembly lacks
            // the name.
            T = a.GetType(name, false);
            if (T != null) break;
        }
        ComponentTypes[name] = T;
        return T;
    }

    /// <summary>
    /// Leaves out of a script's element the fields XmlToFields can't read back: empty arrays and
    /// lists, lists other than of the serializable kinds, and, on prefab copies, links to objects
    /// and components (the copy keeps its own; by name they would find another copy's).
    /// </summary>
    private static string ReadableFields(string xml, Type T)
    {
        XmlDocument xmlDoc = new XmlDocument();
        xmlDoc.LoadXml(xml);
        XmlElement xComponent = (XmlElement)xmlDoc.GetElementsByTagName(T.FullName)[0];
        // Without an element named after T.FullName there is nothing to filter, and the xml is
        // returned as given.
        if (xComponent == null) return xml;
        List<XmlNode> drop = new List<XmlNode>();
        foreach (XmlNode n in xComponent.ChildNodes)
        {
            // Fields are looked up public or not, as XmlToFields sets them. A child element with
            // no matching field stays, and XmlToFields never reads it.
            FieldInfo FI = T.GetField(n.Name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (FI == null) continue;
            Type FT = FI.FieldType;
            Type ET = FT.IsArray ? FT.GetElementType() : FT;
            bool isList = IsSubclassOfRawGeneric(typeof(List<>), FT);
            // Three cases are dropped. First, an array or list element with no children, which
            // FieldsToXml writes when there are no non-null entries. Second, a List whose type
            // name unitySerializable rejects, such as List<string>; List<Vector3> passes because
            // its name contains "Vector3". Third, on prefab copies, any link to a GameObject or
            // component, single or in an array. A dropped field keeps the value the component
            // already has.
            if ((FT.IsArray || isList) && !n.HasChildNodes)
                drop.Add(n);
            else if (isList && !unitySerializable(FT))
                drop.Add(n);
            else if (isPrefab && (ET == typeof(GameObject) || typeof(Component).IsAssignableFrom(ET)))
                drop.Add(n);
        }
        // Nodes are removed only after the loop, so ChildNodes is not changed while it is being
        // enumerated.
        foreach (XmlNode n in drop) xComponent.RemoveChild(n);
        return xmlDoc.OuterXml;
    }
    #endregion

    #region AssetManager use
    /// <summary>
    /// Writes the name, shader, colour, main texture, offset and scale through PropertiesToXml. It
    /// then puts an ExtraProperties element in place of the "*otherdata" placeholder, holding
    /// values that only some shaders have.
    /// </summary>
    public static string MaterialToXml(Material M)
    {
        string[] props = new string[]{"name","shader","color",
                "mainTexture","mainTextureOffset","mainTextureScale","*otherdata"};
        string xml = PropertiesToXml(M, props, null);
        
        // Colours are written as "r:g:b:a" and vectors as "x:y", for example "1:0.5:0:1", with
        // a point for the decimal mark whatever the current culture.
        string extraxml = "<ExtraProperties>";
        // Each extra value is written only when the material's shader has that property, so
        // reading tests for the element alone.
        if (M.HasProperty("_MainTex"))
        {
            Texture2D maintexture = M.GetTexture("_MainTex") as Texture2D;
            if (maintexture != null)
            {
                // Wrap modes are stored as the enum's integer value.
                int wrapmode = (int)maintexture.wrapMode;
                extraxml += "<MTWrapMode>"+wrapmode.ToString()+"</MTWrapMode>";
            }
        }
        string[] colorprops = new string[] { "_SpecColor" , "_Emission", "_ReflectColor" };
        foreach (string p in colorprops)
        {
            if (M.HasProperty(p))
            {
                Color color = M.GetColor(p);
                extraxml += "<" + p + ">" + string.Format(CultureInfo.InvariantCulture, "{0}:{1}:{2}:{3}", color.r, color.g, color.b, color.a) + "</"+p+">";
            }
        }

        string[] floatprops = new string[] { "_Shininess", "_Cutoff" };
        foreach (string p in floatprops)
        {
            if (M.HasProperty(p))
            {
                extraxml += "<" + p + ">" + M.GetFloat(p).ToString(CultureInfo.InvariantCulture) + "</" + p + ">";
            }
        }
        string[] textureprops = new string[] { "_BumpMap", "_Cube", "_Illum"};
        foreach (string p in textureprops)
        {
            if (M.HasProperty(p))
            {
                // An empty texture slot writes no element.
                if (M.GetTexture(p) != null)
                {
                    extraxml += "<"+p+">";
                    // The name is tagged UnityEngine.Texture2D whatever the texture's real type,
                    // for example a cube map in _Cube. XmlToMaterial reads the name by that tag
                    // and searches all Texture objects.
                    extraxml += "<UnityEngine.Texture2D>" +EscapeXML(M.GetTexture(p).name)+ "</UnityEngine.Texture2D>";
                    Texture2D texture = M.GetTexture(p) as Texture2D;
                    // A wrap mode is written only for a Texture2D; other texture kinds get only
                    // offset and scale.
                    if (texture != null)
                    {
                        int wrapmode = (int)texture.wrapMode;
                        extraxml += "<WrapMode>" + wrapmode.ToString() + "</WrapMode>";
                    }
                    extraxml += "<Offset>" + string.Format(CultureInfo.InvariantCulture, "{0}:{1}", M.GetTextureOffset(p).x, M.GetTextureOffset(p).y) + "</Offset>";
                    extraxml += "<Scale>" + string.Format(CultureInfo.InvariantCulture, "{0}:{1}", M.GetTextureScale(p).x, M.GetTextureScale(p).y) + "</Scale>";
                    extraxml += "</"+p+">";
                }
            }
        }
        extraxml+="</ExtraProperties>";
        // PropertiesToXml wrote "*otherdata" as literal text because Material has no such
        // property; the extra block takes its place inside the Material element.
        xml = xml.Replace("*otherdata", extraxml);
        return xml;
    }
    
    
    /// <summary>
    /// Rebuilds a material from MaterialToXml output and stores it in AssetManager.UserMaterial. A
    /// name not in internalmaterialnames is appended; a listed name replaces the entry that has
    /// that name.
    /// </summary>
    public static void XmlToMaterial(string xml, List<string> internalmaterialnames)
    {
        XmlDocument xmlDoc = new XmlDocument();
        xmlDoc.LoadXml(xml);
        XmlElement xMaterial = (XmlElement)xmlDoc.GetElementsByTagName(typeof(Material).ToString())[0];
        
        // The shader is found by the name stored in its child element. When no shader of that name
        // is found, nothing is built or stored.
        Shader S = Shader.Find(xMaterial["shader"].InnerText);
        if (S != null)
        {
            
            Material mat = new Material(S);
            string[] props = new string[]{"name","shader","color",
                                  "mainTexture","mainTextureOffset","mainTextureScale","*otherdata"};
            // "*otherdata" matches no property and XmlToProperties skips it; the extra values are
            // read from ExtraProperties below.
            XmlToProperties(xMaterial.OuterXml, mat, props, null);
            // ExtraProperties must be present, since this line reads its InnerText.
            if (xMaterial["ExtraProperties"].InnerText != null)
            {
                XmlNode ex = xMaterial["ExtraProperties"];
                
                if (ex["MTWrapMode"] != null)
                {
                    Texture2D maintexture = mat.GetTexture("_MainTex") as Texture2D;
                    // The wrap mode is set on the texture object itself, so it changes for every
                    // material that uses that texture.
                    int wrapmode = int.Parse(ex["MTWrapMode"].InnerText);
                    if (maintexture != null)
                    {
                        maintexture.wrapMode = (TextureWrapMode)wrapmode;
                    }
                }

                string[] colorprops = new string[] { "_SpecColor", "_Emission", "_ReflectColor" };
                foreach (string p in colorprops)
                {
                    if (ex[p] != null)
                    {
                        // A comma is the decimal mark of files saved under a comma-decimal culture.
                        string[] rgba = ex[p].InnerText.Replace(',', '.').Split(":".ToCharArray());
                        mat.SetColor(p, new Color(float.Parse(rgba[0], CultureInfo.InvariantCulture),
                                    float.Parse(rgba[1], CultureInfo.InvariantCulture),float.Parse(rgba[2], CultureInfo.InvariantCulture),float.Parse(rgba[3], CultureInfo.InvariantCulture)));
                    }
                }

                string[] floatprops = new string[] { "_Shininess", "_Cutoff" };
                foreach (string p in floatprops)
                {
                    if (ex[p] != null)
                    {
                        mat.SetFloat(p, float.Parse(ex[p].InnerText.Replace(',', '.'), CultureInfo.InvariantCulture));
                    }
                }

                string[] textureprops = new string[] { "_BumpMap", "_Cube", "_Illum" };
                foreach (string p in textureprops)
                {
                    if (ex[p] != null)
                    {
                        // The texture is found by name among all loaded Texture objects. Each
                        // object with that name is set in turn, so the last one found stays.
                        string NameOfTexture = ex[p]["UnityEngine.Texture2D"].InnerText;
                        UnityEngine.Object[] availableTextures = Resources.FindObjectsOfTypeAll(typeof(Texture));
                        for (int i = 0; i < availableTextures.Length; i++)
                        {
                            if (availableTextures[i].name == NameOfTexture)
                            {
                                mat.SetTexture(p, (Texture)availableTextures[i]);

                                // WrapMode is optional, but once a texture is matched, Offset and
                                // Scale must both be present.
                                if (ex[p]["WrapMode"] != null)
                                {
                                    Texture2D texture = mat.GetTexture(p) as Texture2D;
                                    int wrapmode = int.Parse(ex[p]["WrapMode"].InnerText);
                                    if (texture != null)
                                    {
                                        texture.wrapMode = (TextureWrapMode)wrapmode;
                                    }
                                }
                                
                                // Same colon form as the colours: for example "0.5:2" gives offset
                                // (0.5, 2).
                                string[] rgba = ex[p]["Offset"].InnerText.Replace(',', '.').Split(":".ToCharArray());
                                mat.SetTextureOffset(p, new Vector2(float.Parse(rgba[0], CultureInfo.InvariantCulture),
                                    float.Parse(rgba[1], CultureInfo.InvariantCulture)));

                                rgba = ex[p]["Scale"].InnerText.Replace(',', '.').Split(":".ToCharArray());
                                mat.SetTextureScale(p, new Vector2(float.Parse(rgba[0], CultureInfo.InvariantCulture),
                                        float.Parse(rgba[1], CultureInfo.InvariantCulture)));
                            }
                        }
                    }
                }
            }
            // For a listed name, the first UserMaterial entry with that name is replaced, so such
            // a name must already be present there.
            if (!internalmaterialnames.Contains(mat.name))
            {
                AssetManager.UserMaterial.Add(mat);
            }
            else
            {
                int indexOf = AssetManager.UserMaterial.FindIndex(item => item.name == mat.name);
                AssetManager.UserMaterial[indexOf] = mat;
            }
        }
    }
    #endregion

    #region XML Utilities
    /// <summary>
    /// Determines whether or not a type is serializable by unity
    /// </summary>
    private static bool unitySerializable(Type T)
    {
        // Value types count. So does any type whose full name merely contains one of the words
        // below. typeof(Color[]) prints "UnityEngine.Color[]" and List<Vector3> has "Vector3" in
        // its brackets, so both count, while "System.Int32[]" does not.
        bool b = false;
        if (T.IsValueType) { b = true; }
        if (T.ToString().Contains("Vector2")) { b = true; }
        if (T.ToString().Contains("Vector3")) { b = true; }
        if (T.ToString().Contains("Vector4")) { b = true; }
        if (T.ToString().Contains("Quaternion")) { b = true; }
        if (T.ToString().Contains("Color")) { b = true; }
        
        return b;
    }

    #region Methods for Fields
    /// <summary>
    /// Sets fields of TargObj from XML shaped like FieldsToXml output: the element named after the
    /// object's full type name holds one child per field, named after the field. Fields, public or
    /// not, that have no child keep their values.
    /// </summary>
    private static void XmlToFields(string mxml, object TargObj)
    {
        XmlDocument xmlDoc = new XmlDocument();
        xmlDoc.LoadXml( mxml );
        XmlElement xComponent = (XmlElement)xmlDoc.GetElementsByTagName( TargObj.GetType().FullName )[0];
        
        FieldInfo[] FIArray = TargObj.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
        
        foreach (FieldInfo FI in FIArray)
        {
            XmlElement myElement = xComponent[FI.Name];
            if (FI != null && myElement != null)
            {
                string FieldType = FI.FieldType.ToString();
                // Value types, the maths types above, and types nested in the script's own class
                // (whose full names hold "+") are read by XmlSerializer from the one element it
                // wrote, for example a Vector3 element with x, y and z children. This is the same
                // test FieldsToXml uses.
                if (unitySerializable(FI.FieldType)||FI.FieldType.ToString().Contains(TargObj.GetType().FullName+"+"))
                {
                    XmlSerializer xmlS = new XmlSerializer(FI.FieldType,string.Empty);
                    StringReader sr = new StringReader(myElement.InnerXml);
                    XmlTextReader xmlR = new XmlTextReader(sr);
                    FI.SetValue(TargObj, xmlS.Deserialize(xmlR));
                    xmlR.Close();
                    sr.Close();
                }
                else if (FieldType.Contains("UnityEngine."))
                {
                    // "[" marks arrays here, but a generic name such as List`1[...] also contains
                    // it. Lists reach XmlToFields only when unitySerializable accepts them, and
                    // those take the first branch.
                    if (FieldType.Contains("["))
                    {
                        // Every loaded object of the array's element type is a candidate, and each
                        // child is matched to one by name.
                        UnityEngine.Object[] availableItems =
                            Resources.FindObjectsOfTypeAll(FI.FieldType.GetElementType());
                        if (availableItems != null)
                        {
                            // The array is sized by the number of XML children; a name that is not
                            // found leaves its own slot null.
                            Array assignationArray = Array.CreateInstance(FI.FieldType.GetElementType(),myElement.ChildNodes.Count );
                            
                            XmlNodeList xmlNL = myElement.ChildNodes;

                            int i = 0;
                            int indexer = 0;
                            int count = 0;
                            // count rises only on a match, so the loop stops early only once every
                            // child has found an object. A child with no match leaves its own
                            // index null.
                            for (indexer = 0; indexer < xmlNL.Count; indexer++)
                            {
                                for (i = 0; i < availableItems.Length; i++)
                                {
                                    if (xmlNL[indexer].InnerText != string.Empty && xmlNL[indexer].InnerText == availableItems[i].name)
                                    {
                                        assignationArray.SetValue(availableItems[i], indexer);
                                        count++;
                                        break;
                                    }
                                }
                                if (count == myElement.ChildNodes.Count)
                                {
                                    break;
                                }
                            }

                            // An element with no children gives a zero-length array, which is not
                            // set, so the field keeps its value.
                            if (assignationArray.Length > 0)
                            {
                                FI.SetValue(TargObj, assignationArray);
                            }
                        }
                    }
                    else
                    {
                        // A single link stores the object's name in its one child. Every loaded
                        // object with that name is assigned in turn, and the last match stays.
                        string assetname = myElement.FirstChild.InnerText;
                        UnityEngine.Object[] items = Resources.FindObjectsOfTypeAll(FI.FieldType);
                        foreach (UnityEngine.Object item in items)
                        {//unity3d edge default shader contains an empty one
                            if (assetname != string.Empty && item.name == assetname)
                            {
                                FI.SetValue(TargObj, item);
                            }
                        }
                    }
                }
                else if (FieldType.Contains("["))
                {
                    XmlNodeList xmlNL = myElement.ChildNodes;

                    if (xmlNL.Count > 0)
                    {
                        // The element type comes from the first child's tag, a full name such as
                        // "System.Int32". Type.GetType resolves such a name without an assembly
                        // name only for types in the core library or the calling assembly.
                        Array assignationArray = Array.CreateInstance(System.Type.GetType(xmlNL[0].Name),myElement.ChildNodes.Count);
                        int indexer = 0;

                        foreach (XmlNode XMLN in xmlNL)
                        {
                            // Convert.ChangeType parses with the current culture, and FieldsToXml
                            // wrote the text with ToString under the current culture. Text written
                            // under one decimal mark reads back the same only under a culture with
                            // that mark.
                            object convTo = Convert.ChangeType(
                                                        XMLN.InnerText,
                                                        Type.GetType(XMLN.Name));
                            assignationArray.SetValue( convTo , indexer);
                            indexer++;
                            if (indexer == myElement.ChildNodes.Count)
                            {
                                break;
                            }
                        }

                        if (assignationArray.Length > 0)
                        {
                            FI.SetValue(TargObj, assignationArray);
                        }
                    }
                }
                else
                {
                    // A scalar's type comes from its one child's tag, for example System.String.
                    // InnerText already turns entities back into characters, so EscapeXML's output
                    // needs no UnescapeXML here.
                    object convTo = Convert.ChangeType(myElement.InnerText, 
                                              Type.GetType(myElement.FirstChild.Name));
                    FI.SetValue(TargObj, convTo );
                }
            }
        }
    }
    /// <summary>
    /// Writes only public instance fields, each as an element named after the field, inside an
    /// element named after the object's type; XmlToFields reads them back.
    /// </summary>
    private static string FieldsToXml(object TargObj)
    {
        Content = new StringBuilder();
        Content.Append("<" + TargObj.GetType() + ">");
        
        
        FieldInfo[] FIArray = TargObj.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance);
        
        
        foreach (FieldInfo FI in FIArray)
        {
            string toApnd = string.Empty;
            if (FI != null)
            {
                // This is the same test XmlToFields uses to choose XmlSerializer, so a field is
                // written and read the same way.
                if (unitySerializable(FI.FieldType) || FI.FieldType.ToString().Contains(TargObj.GetType().FullName+"+"))
                {
                    StringWriter sw = new StringWriter();
                    XmlSerializer xmlS = new XmlSerializer(FI.FieldType,string.Empty);
                    xmlS.Serialize(sw, FI.GetValue(TargObj),NS);
                    toApnd = sw.ToString();
                    sw.Close();
                    //clean up header
                    int index = toApnd.IndexOf("?>");
                    // The serializer's output starts with an XML declaration, which is cut off so
                    // that only the value's own element sits inside the field element. For example
                    // "<?xml ...?><Vector3>...</Vector3>" becomes "<Vector3>...</Vector3>".
                    if (index != -1)
                    {
                        toApnd = toApnd.Replace(toApnd.Trim().Substring(0, index + 2), string.Empty);
                    }
                    toApnd = "<" + FI.Name + ">" + toApnd + "</" + FI.Name + ">";
                }
                else
                {
                    // Arrays and lists give one child per non-null entry, named after the entry's
                    // type. Null entries write nothing, so an array read back holds only the
                    // non-null ones.
                    IList l = FI.GetValue(TargObj) as IList;
                    if (l != null)
                    {
                        toApnd = "<"+FI.Name+">";
                        for (int i = 0; i < l.Count; i++)
                        {
                            if (l[i] != null)
                            {
                                // The ToString test picks out engine objects, whose string form
                                // names their UnityEngine type. They are stored by name, to be
                                // looked up again among loaded objects when read.
                                if (l[i].ToString().Contains("UnityEngine."))
                                {
                                    UnityEngine.Object UO = l[i] as UnityEngine.Object;
                                    if (UO != null)
                                        toApnd = toApnd+"<"+UO.GetType().FullName+">"+EscapeXML(UO.name)+"</"+UO.GetType().FullName+">";
                                }
                                else
                                {
                                    toApnd = toApnd+"<"+l[i].GetType().FullName+">"+EscapeXML(l[i].ToString())+"</"+l[i].GetType().FullName+">";
                                }
                            }
                        }
                        toApnd = toApnd+"</"+FI.Name+">";
                    }
                    else
                    {
                        object value = FI.GetValue(TargObj);
                        // A null value writes nothing, so on reading the field keeps whatever
                        // value the component already has.
                        if (value != null)
                        {
                            if (value.ToString().Contains("UnityEngine."))
                            {
                                UnityEngine.Object UO = value as UnityEngine.Object;
                                if (UO != null)
                                    toApnd = "<"+FI.Name+">"+"<"+UO.GetType().FullName+">"+EscapeXML(UO.name)+"</"+UO.GetType().FullName+">"+"</"+FI.Name+">";
                            }
                            else
                            {
                                toApnd = "<"+FI.Name+">"+"<"+value.GetType().FullName+">"+EscapeXML(value.ToString())+"</"+value.GetType().FullName+">"+"</"+FI.Name+">";
                            }
                        }
                    }
                }
                Content.Append(toApnd);
            }
            
        }
        Content.Append("</" + TargObj.GetType().FullName + ">");
        return Content.ToString();
    }
    #endregion
    #region Methods for Properties
    /// <summary>
    /// Property counterpart of XmlToFields: it sets the named properties of TargObj from children
    /// of its type's element, using the same kinds of branch. When no list is given, every property
    /// except those in excludeproperties is a target.
    /// </summary>
    private static void XmlToProperties(string mxml, object TargObj, string[] targetproperties, string[] excludeproperties)
    {
        
        XmlDocument xmlDoc = new XmlDocument();
        xmlDoc.LoadXml(mxml);
        XmlElement xComponent = (XmlElement)xmlDoc.GetElementsByTagName(TargObj.GetType().FullName)[0];
        
        if (targetproperties == null)
        {
            PropertyInfo[] PIArray = TargObj.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (excludeproperties != null)
            {
                // The array is sized by subtracting the number of exclusions, which assumes each
                // excluded name is a property of the type.
                targetproperties = new string[PIArray.Length - excludeproperties.Length];
            }
            else
            {
                targetproperties = new string[PIArray.Length];
            }
            
            int tarcount = 0;
            foreach (PropertyInfo PI in PIArray)
            {
                if (excludeproperties != null)
                {
                    bool excluded = false;
                    for (int i = 0; i < excludeproperties.Length; i++)
                    {
                        if (PI.Name == excludeproperties[i])
                        {
                            excluded = true;
                        }
                    }
                    if (!excluded)
                    {
                        targetproperties[tarcount] = PI.Name;
                        tarcount++;
                    }
                }
                else
                {
                    targetproperties[tarcount] = PI.Name;
                    tarcount++;
                }
            }
        }
        
        foreach (string propname in targetproperties)
        {
            PropertyInfo PI = TargObj.GetType().GetProperty(propname, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            XmlElement myElement = xComponent[propname];
            if (PI != null && myElement != null)
            {
                string PropType = PI.PropertyType.ToString();
                // Value types go through XmlSerializer, as PropertiesToXml wrote them; for example
                // enabled and castShadows on a renderer, or color on a light.
                if (PI.PropertyType.IsValueType && !PropType.Contains("["))
                {
                    XmlSerializer xmlS = new XmlSerializer(PI.PropertyType,string.Empty);
                    StringReader sr = new StringReader(myElement.InnerXml);
                    XmlTextReader xmlR = new XmlTextReader(sr);
                    PI.SetValue(TargObj, xmlS.Deserialize(xmlR), null);
                    xmlR.Close();
                    sr.Close();
                }
                else if (PropType.Contains("UnityEngine."))
                {
                    if (PropType.Contains("["))
                    {
                        UnityEngine.Object[] availableItems =
                            Resources.FindObjectsOfTypeAll(PI.PropertyType.GetElementType());
                        if (availableItems != null)
                        {
                            // Unlike XmlToFields, each child keeps its own index whether it
                            // matched or not. Material names A, an unknown name and C give [A,
                            // null, C].
                            Array assignationArray = Array.CreateInstance(PI.PropertyType.GetElementType(),myElement.ChildNodes.Count );
                            
                            XmlNodeList xmlNL = myElement.ChildNodes;

                            int i = 0;
                            int count = 0;
                            foreach (XmlNode XMLNode in xmlNL)
                            {
                                for (i = 0; i < availableItems.Length; i++)
                                {
                                    if (XMLNode.InnerText != string.Empty && XMLNode.InnerText == availableItems[i].name)
                                    {
                                        assignationArray.SetValue(availableItems[i], count);
                                        break;
                                    }
                                }
                                count++;
                                if (count == myElement.ChildNodes.Count)
                                {
                                    break;
                                }
                            }


                            if (assignationArray.Length > 0)
                            {
                                PI.SetValue(TargObj, assignationArray, null);
                            }
                        }
                    }
                    else
                    {
                        // A single link such as sharedMesh, shader or mainTexture is found by the
                        // name in its one child, among loaded objects of the property's type. When
                        // several share the name, the last one stays.
                        string assetname = myElement.FirstChild.InnerText;
                        UnityEngine.Object[] items = Resources.FindObjectsOfTypeAll(PI.PropertyType);
                        foreach (UnityEngine.Object item in items)
                        {
                            if (assetname != string.Empty && item.name == assetname)
                            {
                                PI.SetValue(TargObj, item, null);
                            }
                        }

                    }
                }
                else if (PropType.Contains("["))
                {
                    XmlNodeList xmlNL = myElement.ChildNodes;
                    if (xmlNL.Count > 0)
                    {
                        // Element type and values are taken from the children's tag names, as in
                        // XmlToFields.
                        Array assignationArray = Array.CreateInstance(System.Type.GetType(xmlNL[0].Name), myElement.ChildNodes.Count);
                        int indexer = 0;

                        foreach (XmlNode XMLN in xmlNL)
                        {
                            object convTo = Convert.ChangeType(
                                                        XMLN.InnerText,
                                                        Type.GetType(XMLN.Name));
                            assignationArray.SetValue(convTo, indexer);
                            indexer++;
                            if (indexer == myElement.ChildNodes.Count)
                            {
                                break;
                            }
                        }
                        if (assignationArray.Length > 0)
                        {
                            PI.SetValue(TargObj, assignationArray, null);
                        }
                    }
                }
                else
                {
                    // Scalars such as a material's name are converted to the type named by their
                    // one child, for example System.String.
                    object convTo = Convert.ChangeType(myElement.InnerText, 
                                              Type.GetType(myElement.FirstChild.Name));
                    PI.SetValue(TargObj, convTo, null);
                }

            }
        }
    }
    /// <summary>
    /// Writes the listed properties of TargObj inside an element named after its full type name.
    /// Value types go through XmlSerializer and engine objects are written by name, as
    /// XmlToProperties expects.
    /// </summary>
    private static string PropertiesToXml(object TargObj, string[] targetproperties, string[] excludeproperties)
    {
        Content = new StringBuilder();
        
        
        if (targetproperties == null)
        {
            PropertyInfo[] PIArray = TargObj.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (excludeproperties != null)
            {
                targetproperties = new string[PIArray.Length - excludeproperties.Length];
            }
            else
            {
                targetproperties = new string[PIArray.Length];
            }
            
            int tarcount = 0;
            foreach (PropertyInfo PI in PIArray)
            {
                if (excludeproperties != null)
                {
                    bool excluded = false;
                    for (int i = 0; i < excludeproperties.Length; i++)
                    {
                        if (PI.Name == excludeproperties[i])
                        {
                            excluded = true;
                        }
                    }
                    if (!excluded)
                    {
                        targetproperties[tarcount] = PI.Name;
                        tarcount++;
                    }
                }
                else
                {
                    targetproperties[tarcount] = PI.Name;
                    tarcount++;
                }
            }
        }
        Content.Append("<" + TargObj.GetType().FullName + ">");
        // Mapping the empty prefix to the empty namespace keeps XmlSerializer from declaring its
        // xsi and xsd namespaces in every value.
        NS.Add(string.Empty, string.Empty);
        foreach (string propname in targetproperties)
        {
            PropertyInfo PI = TargObj.GetType().GetProperty(propname, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            string toApnd = string.Empty;
            // Read-only properties are not written, since they could not be set back.
            if (PI != null && PI.CanWrite)
            {
                if (PI.PropertyType.IsValueType)
                {
                    StringWriter sw = new StringWriter();
                    XmlSerializer xmlS = new XmlSerializer(PI.PropertyType,string.Empty);
                    xmlS.Serialize(sw, PI.GetValue(TargObj, null),NS);
                    toApnd = sw.ToString();
                    sw.Close();
                    //clean up header
                    int index = toApnd.IndexOf("?>");
                    if (index != -1)
                    {
                        toApnd = toApnd.Replace(toApnd.Trim().Substring(0, index + 2), string.Empty);
                    }
                    toApnd = "<" + propname + ">" + toApnd + "</" + propname + ">";
                }
                else
                {
                    IList l = PI.GetValue(TargObj, null) as IList;
                    if (l != null)
                    {
                        toApnd = "<" + propname + ">";
                        foreach (var x in l)
                        {
                            if (x != null)
                            {
                                if (x.ToString().Contains("UnityEngine."))
                                {
                                    UnityEngine.Object UO = x as UnityEngine.Object;
                                    if (UO != null)
                                    {
                                        // A " Instance" suffix is cut from mesh names, for example
                                        // "Cube Instance" becomes "Cube", because reading finds
                                        // the mesh by its name among loaded meshes.
                                        if (propname.Contains("sharedMesh"))
                                        {
                                            string sharedMesh = UO.name;
                                            sharedMesh = sharedMesh.Replace(" Instance", string.Empty);
                                            sharedMesh = sharedMesh.Trim();
                                            toApnd = toApnd + "<" + UO.GetType().FullName + ">" + EscapeXML(sharedMesh) + "</" + UO.GetType().FullName + ">";
                                        }
                                        else
                                        {
                                            toApnd = toApnd + "<" + UO.GetType().FullName + ">" + EscapeXML(UO.name) + "</" + UO.GetType().FullName + ">";
                                        }
                                    }
                                }
                                else
                                {
                                    toApnd = toApnd + "<" + x.GetType().FullName + ">" + EscapeXML(x.ToString()) + "</" + x.GetType().FullName + ">";
                                }
                            }
                        }
                        toApnd = toApnd + "</" + propname + ">";
                    }
                    else
                    {
                        object value = PI.GetValue(TargObj, null);
                        if (value != null)
                        {
                            if (value.ToString().Contains("UnityEngine."))
                            {
                                UnityEngine.Object UO = value as UnityEngine.Object;
                                if (UO != null)
                                {
                                    if (propname.Contains("sharedMesh"))
                                    {
                                        string sharedMesh = UO.name;
                                        sharedMesh = sharedMesh.Replace(" Instance", string.Empty);
                                        sharedMesh = sharedMesh.Trim();
                                        toApnd = "<" + propname + ">" + "<" + UO.GetType().FullName + ">" + EscapeXML(sharedMesh) + "</" + UO.GetType().FullName + ">" + "</" + propname + ">";
                                    }
                                    else
                                    {
                                        toApnd = "<" + propname + ">" + "<" + UO.GetType().FullName + ">" + EscapeXML(UO.name) + "</" + UO.GetType().FullName + ">" + "</" + propname + ">";
                                    }
                                }
                            }
                            else
                            {
                                toApnd = "<" + propname + ">" + "<" + value.GetType().FullName + ">" + EscapeXML(value.ToString()) + "</" + value.GetType().FullName + ">" + "</" + propname + ">";
                            }
                        }
                        
                    }
                }
                Content.Append(toApnd);
            }
            else
            {
                // A name with "*" is not a property and is written as literal text, such as
                // "*Clips" or "*otherdata", for the caller to replace with its own XML.
                if (propname.Contains("*"))
                {
                    toApnd = propname;
                }
                Content.Append(toApnd);
            }
        }
        Content.Append("</" + TargObj.GetType().FullName + ">");
        return Content.ToString();
    }
    /// <summary>
    /// True when toCheck or any of its base classes is built from the open generic type. A class
    /// deriving from List&lt;int&gt; matches typeof(List&lt;&gt;); the walk stops at object.
    /// </summary>
    static bool IsSubclassOfRawGeneric(Type generic, Type toCheck)
    {
        while (toCheck != typeof(object))
        {
            var cur = toCheck.IsGenericType ? toCheck.GetGenericTypeDefinition() : toCheck;
            if (generic == cur)
            {
                return true;
            }
            toCheck = toCheck.BaseType;
        }
        return false;
    }
    #endregion
    #region Methods for Animation Clips
    private static string XGetAnimationClips(string xmls, Component TargObj)
    {
        string ClipsString="<Clips>";
        // One child per AnimationState on the component's animation, holding the state's name;
        // XSetAnimationClips adds clips back by these names.
        foreach (AnimationState state in TargObj.animation)
        {
            ClipsString += "<UnityEngine.AnimationClip>" + EscapeXML(state.name) + "</UnityEngine.AnimationClip>";
        }
        ClipsString += "</Clips>";
        xmls = xmls.Replace("*Clips", ClipsString);
        return xmls;
    }
    /// <summary>
    /// Adds each loaded AnimationClip whose name is listed under Clips to the animation, under that
    /// name. Names with no loaded clip are skipped, and the Clips element must be present.
    /// </summary>
    private static void XSetAnimationClips(string xmls, Component TargObj)
    {
        XmlDocument xmlDoc = new XmlDocument();
        xmlDoc.LoadXml(xmls);
        XmlElement anim = (XmlElement)xmlDoc.GetElementsByTagName(TargObj.GetType().FullName)[0];

        UnityEngine.Object[] items = Resources.FindObjectsOfTypeAll(typeof(AnimationClip));
        if (items != null)
        {
            XmlNodeList xmlNL = anim["Clips"].ChildNodes;
            for (int i = 0; i < items.Length; i++)
            {
                foreach (XmlNode XMLN in xmlNL)
                {
                    if (XMLN.InnerText == items[i].name)
                    {
                        TargObj.animation.AddClip((AnimationClip)items[i], XMLN.InnerText);
                    }
                }
            }
        }
    }
    #endregion
    #region Methods for particles and mesh/ellipsoid emitters
    private static string XGetMeshOrEllipsoid(string xmls, Component TargObj)
    {
        string componentname = string.Empty;
        try
        {
            // The marker names MeshParticleEmitter when the object has one and
            // EllipsoidParticleEmitter otherwise. If the lookup throws, no marker is written.
            // Being appended after the emitter's element, the marker becomes its own child of
            // Components.
            Component com = TargObj.GetComponent("MeshParticleEmitter");
            if (com != null)
            {
                componentname = "MeshParticleEmitter";
            }
            else
            {
                componentname = "EllipsoidParticleEmitter";
            }
        }
        catch
        {
            componentname = string.Empty;
        }
        if (componentname != string.Empty)
        {
            xmls = xmls + "<" + componentname + ">true</" + componentname + ">";
        }
        return xmls;
    }
    #endregion
    #endregion
    }
