/*
 * Implements an in-game material editor on Unity's immediate-mode GUI, with two windows: a
 * selector that shows a grid of thumbnails for AssetManager.UserMaterial, and an inspector that
 * edits the selected material's colours, floats, texture tiling, offset and wrap, name and shader.
 * ShowMain and ShowMat set request flags, and LateUpdate turns those flags into coroutines. The
 * coroutines render a primitive with each material through this object's camera into
 * MaterialEditor.MaterialTextures, so thumbnail i matches material i. Selection, geometry and
 * shader indices are shared through static fields here and on MaterialEditor. Each change first
 * stages data in DeletedMat, PlaceinAM and the other statics, then calls RecordUndo, and Undo and
 * Redo replay the stored records through SetUndoValues.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using static ImagePicker;
using static ColorPick;

/// <summary>
/// Both render coroutines use the legacy camera shortcut, so this component must sit on a
/// GameObject that has a Camera. Awake adds the component to AssetManager.Resetter, and RecordUndo
/// registers it with UndoClass.
/// </summary>
public class MaterialEditGUI : MonoBehaviour {
	
	/// <summary>
	/// Undo stack with the newest record last. RecordUndo appends to it, and Undo moves its last
	/// record onto redohistory.
	/// </summary>
	private List<UndoHistory> undohistory = new List<UndoHistory>();
	/// <summary>
	/// Redo stack, filled only by Undo and emptied by every new RecordUndo.
	/// </summary>
	private List<UndoHistory> redohistory = new List<UndoHistory>();
	
	/// <summary>
	/// Request flag for a full thumbnail rebuild. ShowMain sets it, LateUpdate checks it, and
	/// GetMaterialsCR clears it before its first yield, so each request starts one coroutine.
	/// </summary>
	public bool GetAllMaterials = false;
	/// <summary>
	/// Request flag for re-rendering only the selected material's thumbnail, handled in the same
	/// way by UpdateMaterialCR.
	/// </summary>
	public bool UpdateMaterial = false;
	/// <summary>
	/// True while a render is pending. The inspector reads it and keeps showing LastMaterial
	/// instead of a thumbnail that may still be rebuilding.
	/// </summary>
	public bool SyncDisplay = false;
	
	/// <summary>
	/// Window visibility flags, read by OnGUI. DisplayMain is the selector (window id 150) and
	/// DisplayMat is the inspector (window id 151).
	/// </summary>
	public static bool DisplayMain = false;
	/// <summary>
	/// One-shot requests to bring window 150 (btf) or 151 (btfMat) to the front. OnGUI clears each
	/// one after using it.
	/// </summary>
	public static bool btf = false;
	public static bool btfMat = false;
	public static bool DisplayMat = false;
	
	private static float DialogueWidth, DialogueHeight;
	/// <summary>
	/// DWnorm is the selector width without a scrollbar, and DWScrollbar adds 15 pixels for the
	/// vertical scrollbar.
	/// </summary>
	private static float DWnorm, DWScrollbar;
	private static Rect DialogueBox;
	
	private static float MDialogueWidth, MDialogueHeight;
	private static Rect MDialogueBox;
	
	/// <summary>
	/// Time.time of the last single click on a thumbnail, used to detect a double click within
	/// Toolset.DoubleClickSpd.
	/// </summary>
	private static float doubleClickStart = 0.0f;
	
	/// <summary>
	/// The inspector's editable name, without FileIO.userMTprefix. The prefix is added back when
	/// the name is written to the material.
	/// </summary>
	private static string materialworkingname = "";
	
	/// <summary>
	/// True while an inspector text field holds keyboard focus. While it is set, renames and tiling
	/// or offset text are not applied to the material.
	/// </summary>
	private static bool editing = false;
	private static Texture2D LastMaterial;
	/// <summary>
	/// Id of the control that started the current edit. A change of focus away from it ends
	/// editing.
	/// </summary>
	private static int editcontrol = 0;
	/// <summary>
	/// Last seen GeometryType and ShaderType. The window code compares them after the drop lists
	/// run, to react once per change.
	/// </summary>
	private static int oldGT, oldST;
	
	private static Vector2 thumbscrollPosition;
	
	private static GUISkin Skin;
	private static GUIStyle ImageBox;
	private static Texture2D MaterialGlow;
	private static Texture2D SelectedOverlay;
	private static GUIStyle InspectImageBox;
	
	private static GUIStyle separator;
	private static  Texture2D separatortexture;
	
	/// <summary>
	/// Two separate combo boxes, one per window, both drive MaterialEditor.GeometryType. ShaderType
	/// drives MaterialEditor.ShaderType.
	/// </summary>
	private static ComboBox GeometryType = new ComboBox();
	private static ComboBox InspectGeometryType = new ComboBox();
	private static ComboBox ShaderType = new ComboBox();
	
	/// <summary>
	/// The rects are reserved in layout each frame, and the drop lists are drawn at them after
	/// EndArea.
	/// </summary>
	private static Rect GT = new Rect();
	private static bool GTshow = false;
	
	private static Rect IGT = new Rect();
	private static bool IGTshow = false;
	
	private static Rect ST = new Rect();
	/// <summary>
	/// True while the shader list is open. Most inspector controls ignore clicks or show read-only
	/// labels while it is set.
	/// </summary>
	private static bool STshow = false;
	
	/// <summary>
	/// Indexed by MaterialEditor.GeometryType. PrimitiveGC holds the matching list labels in the
	/// same order, because both are filled together in Awake.
	/// </summary>
	private static List<Primitive> PrimitiveGeo = new List<Primitive>();
	public static List<GUIContent> PrimitiveGC = new List<GUIContent>();
	
	/// <summary>
	/// Preview geometry. no is cast to UnityEngine.PrimitiveType, and scale and rot build the
	/// matrix used to draw the thumbnail.
	/// </summary>
	private class Primitive
	{
		public string name;
		public int no;
		public Vector3 scale;
		public Quaternion rot;
	}
	
	/// <summary>
	/// Working copy of the edited material's supported properties. The inspector builds its rows
	/// from these lists, and GetShaderProps fills them.
	/// </summary>
	private class ShaderProps
	{
		public Shader shader;
		public int shadertype;
		public string name;
		public Material material;
		public int Selected;
		public List<ColorProps> colors = new List<ColorProps>();
		public List<Floats> floats = new List<Floats>();
		public List<Textures> textures = new List<Textures>();
	}
	
	/// <summary>
	/// color holds the value read at the last GetShaderProps. The inspector compares it with the
	/// live material to decide when a colour edit has finished. alpha is a style filled in by the
	/// picker display.
	/// </summary>
	private class ColorProps
	{
		public Color color;
		public string name;
		public GUIStyle alpha;
		public ColorPick.Colorpicker ColorPick = new ColorPick.Colorpicker();
	}
	
	/// <summary>
	/// Slider state. The inspector writes value straight into the material whenever the two differ.
	/// </summary>
	private class Floats
	{
		public float value;
		public string name;
	}
	
	/// <summary>
	/// ox, oy, tx and ty are the text-field strings for offset and tiling. selected is an index
	/// into AssetManager.UserTexture, or -1 for none. oselected is the last applied index, so a new
	/// choice from the picker can be detected. wrap is the wrap mode as last read.
	/// </summary>
	private class Textures
	{
		public Texture2D texture;
		public string name;
		public string Tname;
		public string ox;
		public string oy;
		public string tx;
		public string ty;
		public int selected;
		public int oselected;
		public Vector2 offset;
		public Vector2 scale;
		public TextureWrapMode wrap;
		public ImagePicker.ImageSelect ImagePick = new ImagePicker.ImageSelect();
	}
	
	/// <summary>
	/// Null until the first ShowMat, which is why CloseAnyWindows checks it.
	/// </summary>
	private static ShaderProps CurrentShader;
	
	/// <summary>
	/// Scroll position of the texture list in the inspector.
	/// </summary>
	private static Vector2 MatPos = Vector2.zero;
	
	/// <summary>
	/// With refresh false, builds a fresh ShaderProps, and so new picker objects, from the
	/// supported properties present on mat. With refresh true, it updates the existing entries in
	/// place and keeps their pickers open. Refresh needs every property found on mat to have an
	/// entry from an earlier full build, or FindIndex returns -1 and the indexer throws. The name,
	/// material and Selected fields come from MaterialEditor.SelectedMaterial, so callers pass that
	/// same material.
	/// </summary>
	private void GetShaderProps(Material mat, bool refresh)
	{
		int found = 0;
		if (!refresh)
		{
			CurrentShader = new ShaderProps();
		}
		CurrentShader.shader = mat.shader;
		// Copying ShaderType into oldST keeps the shader drop list from treating this load as a
		// user change.
		CurrentShader.shadertype = MaterialEditor.ShaderType;
		oldST = MaterialEditor.ShaderType;
		CurrentShader.name = AssetManager.UserMaterial[MaterialEditor.SelectedMaterial].name;
		CurrentShader.material = AssetManager.UserMaterial[MaterialEditor.SelectedMaterial];
		CurrentShader.Selected = MaterialEditor.SelectedMaterial;
		// Only these colour names are probed. Any other colour property on the shader gets no row.
		string[] props = new string[] {"_Color", "_SpecColor", "_Emission", "_ReflectColor"};
		foreach (string s in props)
		{
			if (mat.HasProperty(s))
			{
				if (!refresh)
				{
					ColorProps prop = new ColorProps();
					prop.color = mat.GetColor(s);
					prop.name = s;
					CurrentShader.colors.Add(prop);
				}
				else
				{
					found = CurrentShader.colors.FindIndex(item => item.name == s);
					CurrentShader.colors[found].color = mat.GetColor(s);
				}
			}
		}
		props = new string[] {"_Shininess", "_Cutoff"};
		foreach (string s in props)
		{
			if (mat.HasProperty(s))
			{
				if (!refresh)
				{
					Floats prop = new Floats();
					prop.value = mat.GetFloat(s);
					prop.name = s;
					CurrentShader.floats.Add(prop);
				}
				else
				{
					found = CurrentShader.floats.FindIndex(item => item.name == s);
					CurrentShader.floats[found].value = mat.GetFloat(s);
				}
			}
		}
		props = new string[] {"_MainTex", "_BumpMap", "_Cube", "_Illum"};
		foreach (string s in props)
		{
			if (mat.HasProperty(s))
			{
				if (!refresh)
				{
					Textures prop = new Textures();
					prop.texture = mat.GetTexture(s) as Texture2D;
					prop.name = s;
					prop.offset = mat.GetTextureOffset(s);
					prop.ox = prop.offset.x.ToString();
					prop.oy = prop.offset.y.ToString();
					prop.scale = mat.GetTextureScale(s);
					prop.tx = prop.scale.x.ToString();
					prop.ty = prop.scale.y.ToString();
					if (prop.texture != null)
					{
						// IndexOf gives -1 when the texture is not in UserTexture, so the picker
						// shows no selection.
						prop.selected = AssetManager.UserTexture.IndexOf(prop.texture);
						prop.wrap = prop.texture.wrapMode;
						prop.Tname = prop.texture.name;
					}
					else
					{
						prop.wrap = TextureWrapMode.Repeat;
						prop.selected = -1;
						prop.Tname = "None";
					}
					prop.oselected = prop.selected;
					CurrentShader.textures.Add(prop);
				}
				else
				{
					found = CurrentShader.textures.FindIndex(item => item.name == s);
					CurrentShader.textures[found].texture = mat.GetTexture(s) as Texture2D;
					CurrentShader.textures[found].offset = mat.GetTextureOffset(s);
					CurrentShader.textures[found].ox = CurrentShader.textures[found].offset.x.ToString();
					CurrentShader.textures[found].oy = CurrentShader.textures[found].offset.y.ToString();
					CurrentShader.textures[found].scale = mat.GetTextureScale(s);
					CurrentShader.textures[found].tx = CurrentShader.textures[found].scale.x.ToString();
					CurrentShader.textures[found].ty = CurrentShader.textures[found].scale.y.ToString();
					if (CurrentShader.textures[found].texture != null)
					{
						CurrentShader.textures[found].Tname = CurrentShader.textures[found].texture.name;
						CurrentShader.textures[found].wrap = CurrentShader.textures[found].texture.wrapMode;
					}
					else
					{
						CurrentShader.textures[found].Tname = "None";
						CurrentShader.textures[found].wrap = TextureWrapMode.Repeat;
					}
					// A refresh keeps the picker's own selected index and only syncs oselected, so
					// the inspector does not see a new texture choice.
					CurrentShader.textures[found].oselected = CurrentShader.textures[found].selected;
				}
			}
		}
	}
	
	/// <summary>
	/// Builds the preview primitives and styles and centres both windows. The static lists are
	/// added to on each Awake.
	/// </summary>
	void Awake()
	{
		AssetManager.Resetter.Add(this);
		oldST = MaterialEditor.ShaderType;
		oldGT = MaterialEditor.GeometryType;

		// List order fixes the GeometryType indices: 0 Sphere, 1 Cube, 2 Cylinder, 3 Plane.
		Primitive prim = new Primitive();
		prim.name = "Sphere";
		prim.no = 0;
		prim.scale = Vector3.one;
		// rot belongs to a class instance, so setting eulerAngles through it changes the stored
		// quaternion. The struct default is all zeros rather than identity.
		prim.rot.eulerAngles = Vector3.zero;
		PrimitiveGeo.Add(prim);
		PrimitiveGC.Add(new GUIContent("Sphere"));

		prim = new Primitive();
		prim.name = "Cube";
		// Cast to PrimitiveType, 3 is Cube. The cube is scaled down and tilted so three faces show
		// in the thumbnail.
		prim.no = 3;
		prim.scale = new Vector3(0.65f,0.65f,0.65f);
		prim.rot.eulerAngles = new Vector3(45.0f,45.0f,0.0f);
		PrimitiveGeo.Add(prim);
		PrimitiveGC.Add(new GUIContent("Cube"));
		

		prim = new Primitive();
		prim.name = "Cylinder";
		prim.no = 2;
		prim.scale = new Vector3(0.49f,0.49f,0.49f);
		prim.rot.eulerAngles = new Vector3(60.0f,-45.0f,0.0f);
		PrimitiveGeo.Add(prim);
		PrimitiveGC.Add(new GUIContent("Cylinder"));
		
		prim = new Primitive();
		prim.name = "Plane";
		prim.no = 3;
		prim.scale = Vector3.one;
		prim.rot.eulerAngles = new Vector3(0.0f,0.0f,0.0f);
		PrimitiveGeo.Add(prim);
		PrimitiveGC.Add(new GUIContent("Plane"));
		
		// The skin must be loadable from a Resources folder, because the next lines read styles
		// from it.
		Skin = (GUISkin)Resources.Load("MaterialEdit_Skin");
		MaterialGlow = Skin.GetStyle("MaterialGlow").normal.background;
		SelectedOverlay = Skin.GetStyle("SelectedOverlay").normal.background;

		// Each thumbnail is SelectDisplaySize wide plus 1-pixel left and right margins, and Border
		// pads both sides. For example, 64-pixel images, 4 across and a border of 10 give 64*4 +
		// 4*2 + 10*2 = 284, or 299 with the scrollbar.
		DWnorm = ((MaterialEditor.SelectDisplaySize * MaterialEditor.ImagesAcross)+(MaterialEditor.ImagesAcross*2)+(MaterialEditor.Border*2));
		DWScrollbar = DWnorm+15.0f;
		DialogueWidth = DWnorm;
		DialogueHeight = MaterialEditor.MaterialSelectHeight;
		
		MDialogueWidth = MaterialEditor.MaterialInspectorWidth;
		MDialogueHeight = MaterialEditor.MaterialInspectorHeight;
		
		DialogueBox = new Rect((FGUI.ScreenWidth/2)-(DialogueWidth/2),(FGUI.ScreenHeight/2)-(DialogueHeight/2),DialogueWidth,DialogueHeight); 
		MDialogueBox = new Rect((FGUI.ScreenWidth/2)-(DialogueWidth/2),(FGUI.ScreenHeight/2)-(MDialogueHeight/2),MDialogueWidth,MDialogueHeight); 
		
		ImageBox = new GUIStyle();
		InspectImageBox = new GUIStyle();
		ImageBox.hover.background = MaterialGlow;
		ImageBox.fixedWidth = MaterialEditor.SelectDisplaySize;
		ImageBox.fixedHeight = MaterialEditor.SelectDisplaySize;
		InspectImageBox.fixedWidth = MaterialEditor.InspectDisplaySize;
		InspectImageBox.fixedHeight = MaterialEditor.InspectDisplaySize;
		ImageBox.margin.left = 1;
		ImageBox.margin.right = 1;
		ImageBox.margin.top = 1;
		ImageBox.margin.bottom = 1;
		InspectImageBox.margin.left = 1;
		InspectImageBox.margin.right = 1;
		InspectImageBox.margin.top = 1;
		InspectImageBox.margin.bottom = 1;
		
		// A one-pixel texture that backs the separator style. The style stretches it into a
		// 1-pixel-high rule across the texture list.
		separatortexture = new Texture2D(1, 1, TextureFormat.ARGB32, false);
		separatortexture.SetPixel (1,1, new Color(0.2f, 0.2f, 0.2f, 0.8f));
		separatortexture.Apply ();
		
		separator = new GUIStyle();
		separator.normal.background = separatortexture;
		separator.fixedWidth = 0;
		separator.fixedHeight = 1;
		separator.stretchWidth = true;
		separator.margin.left = 0;
		separator.margin.right = 10;
		separator.margin.top = 8;
		separator.margin.bottom = 4;
	}
	
	/// <summary>
	/// Clears the thumbnails and every selection index, then closes both windows.
	/// </summary>
	public void Reset()
	{
		MaterialEditor.MaterialTextures.Clear();
		MaterialEditor.GettingMaterial = false;
		MaterialEditor.SettingMaterial = false;
		MaterialEditor.ActiveMaterial = -1;
		MaterialEditor.ActiveName = string.Empty;
		MaterialEditor.SelectedMaterial = -1;
		MaterialEditor.SelectedName = string.Empty;
		CloseMat();
		CloseME();
	}
	
	/// <summary>
	/// Opens the inspector for MaterialEditor.SelectedMaterial, which must be a valid index. If the
	/// selector is open and the inspector was closed, the inspector docks at the selector's right
	/// edge. It queues a re-render of the thumbnail, rebuilds ShaderProps from scratch and takes a
	/// new undo snapshot.
	/// </summary>
	public void ShowMat()
	{
		btfMat = true;
		if (DisplayMain && DisplayMat == false)
		{
			MDialogueBox.x = DialogueBox.x + DialogueBox.width;
			MDialogueBox.y = DialogueBox.y;
		}
		MaterialEditor.SelectedName = AssetManager.UserMaterial[MaterialEditor.SelectedMaterial].name;
		materialworkingname = MaterialEditor.SelectedName.Replace(FileIO.userMTprefix,"");
		DisplayMat = true;
		SyncDisplay = true;
		UpdateMaterial = true;
		MaterialEditor.ShowingMat = true;
		GetShaderProps(AssetManager.UserMaterial[MaterialEditor.SelectedMaterial], false);
		GetInitUndo();
	}
	
	/// <summary>
	/// Same as ShowMat, but it updates the existing ShaderProps in place and does not raise the
	/// window. Use it only when the shader is unchanged.
	/// </summary>
	public void RefreshMat()
	{
		if (DisplayMain && DisplayMat == false)
		{
			MDialogueBox.x = DialogueBox.x + DialogueBox.width;
			MDialogueBox.y = DialogueBox.y;
		}
		MaterialEditor.SelectedName = AssetManager.UserMaterial[MaterialEditor.SelectedMaterial].name;
		materialworkingname = MaterialEditor.SelectedName.Replace(FileIO.userMTprefix,"");
		DisplayMat = true;
		SyncDisplay = true;
		UpdateMaterial = true;
		MaterialEditor.ShowingMat = true;
		GetShaderProps(AssetManager.UserMaterial[MaterialEditor.SelectedMaterial], true);
		GetInitUndo();
	}
	
	/// <summary>
	/// Opens the selector and queues a full thumbnail rebuild. If the inspector is open and the
	/// selector was closed, the selector docks at the inspector's left edge.
	/// </summary>
	public void ShowMain()
	{
		btf = true;
		if (DisplayMain == false && DisplayMat)
		{
			DialogueBox.x = MDialogueBox.x - DialogueBox.width;
			DialogueBox.y = MDialogueBox.y;
		}
		DisplayMain = true;
		SyncDisplay = true;
		GetAllMaterials = true;
		MaterialEditor.Showing = true;
		// Widens the window for a scrollbar once the materials outnumber the visible grid. For
		// example, 4 across and 3 down gives 12 cells, so 13 materials use DWScrollbar.
		if (AssetManager.UserMaterial.Count > (MaterialEditor.ImagesAcross * MaterialEditor.ImagesDown))
		{
			DialogueWidth = DWScrollbar;
		}
		else
		{
			DialogueWidth = DWnorm;
		}
		DialogueBox = new Rect(DialogueBox.x, DialogueBox.y, DialogueWidth, DialogueHeight);
	}
	
	/// <summary>
	/// Coroutines started here wait one frame at their first yield before rendering.
	/// </summary>
	void LateUpdate()
	{
		if (GetAllMaterials == true)
		{
			StartCoroutine(GetMaterialsCR());
		}
		if (UpdateMaterial == true)
		{
			StartCoroutine(UpdateMaterialCR());
		}
	}
	
	/// <summary>
	/// Rebuilds every thumbnail in UserMaterial order. One temporary primitive supplies the mesh.
	/// Each material is queued with Graphics.DrawMesh for this camera at the out-of-scene position
	/// and drawn with camera.Render into a fresh RenderTexture. ReadPixels then copies the result
	/// from the active RenderTexture. With a null or empty list, nothing is rendered, SyncDisplay
	/// stays set and the old thumbnails stay in place.
	/// </summary>
	IEnumerator GetMaterialsCR()
	{
		GetAllMaterials = false;
		yield return null;
		if (AssetManager.UserMaterial != null)
		{
			if (AssetManager.UserMaterial.Count > 0)
			{
				int bitlayer = MaterialEditor.RenderLayer;
				MaterialEditor.MaterialTextures.Clear();
				GameObject go = GameObject.CreatePrimitive((PrimitiveType)PrimitiveGeo[MaterialEditor.GeometryType].no);
				go.layer = bitlayer;
				Mesh m = go.GetComponent<MeshFilter>().mesh;
				Matrix4x4 mtx = Matrix4x4.TRS(new Vector3(0.0f,MaterialEditor.outofscene,MaterialEditor.GeometryDistance), PrimitiveGeo[MaterialEditor.GeometryType].rot, PrimitiveGeo[MaterialEditor.GeometryType].scale);
				for (int i = 0; i < AssetManager.UserMaterial.Count; i++)
				{
					Shader origshader = AssetManager.UserMaterial[i].shader;
					bool shaderswitch = false;
					// For the capture, a Transparent/ shader is swapped for the shader of the same
					// name without that prefix, and the original is put back once the pixels are
					// read.
					if (AssetManager.UserMaterial[i].shader.name.Contains("Transparent/"))
					{
						AssetManager.UserMaterial[i].shader = Shader.Find(AssetManager.UserMaterial[i].shader.name.Replace("Transparent/",""));
						shaderswitch = true;
					}
					// DrawMesh only queues the mesh for this camera, so the explicit Render below
					// is what draws it into rt.
					Graphics.DrawMesh(m, mtx, AssetManager.UserMaterial[i], MaterialEditor.RenderLayer, camera, 0, null);
					RenderTexture rt = new RenderTexture(MaterialEditor.ImageSize ,MaterialEditor.ImageSize,24);
					rt.isPowerOfTwo = true;
					camera.targetTexture = rt;
					Texture2D Image = new Texture2D(MaterialEditor.ImageSize,MaterialEditor.ImageSize,TextureFormat.ARGB32,false);
					camera.Render();
					RenderTexture.active = rt;
					// ReadPixels reads from RenderTexture.active, so rt must be made active before
					// this call. The pixels reach the GPU copy only after Apply.
					Image.ReadPixels(new Rect(0,0,MaterialEditor.ImageSize,MaterialEditor.ImageSize), 0, 0);
					MaterialEditor.MaterialTextures.Add(Image);
					Image.Apply();
					if (shaderswitch == true)
					{
						AssetManager.UserMaterial[i].shader = origshader;
					}
					// Detaching the target and the active texture before destroying rt leaves the
					// camera and later reads without a reference to a destroyed texture.
					camera.targetTexture = null;
					RenderTexture.active = null;
					Destroy(rt);	
				}
				Destroy(go);
				SyncDisplay = false;
				Resources.UnloadUnusedAssets();
			}
		}
	}
	
	/// <summary>
	/// Re-renders only the selected material, into its existing Texture2D. MaterialTextures must
	/// already hold an entry at SelectedMaterial from an earlier full rebuild.
	/// </summary>
	IEnumerator UpdateMaterialCR()
	{
		UpdateMaterial = false;
		yield return null;
		if (AssetManager.UserMaterial[MaterialEditor.SelectedMaterial] != null)
		{
			int bitlayer = MaterialEditor.RenderLayer;
			GameObject go = GameObject.CreatePrimitive((PrimitiveType)PrimitiveGeo[MaterialEditor.GeometryType].no);
			go.layer = bitlayer;
			Mesh m = go.GetComponent<MeshFilter>().mesh;
			Shader origshader = AssetManager.UserMaterial[MaterialEditor.SelectedMaterial].shader;
			bool shaderswitch = false;
			if (AssetManager.UserMaterial[MaterialEditor.SelectedMaterial].shader.name.Contains("Transparent/"))
			{
				AssetManager.UserMaterial[MaterialEditor.SelectedMaterial].shader = Shader.Find(AssetManager.UserMaterial[MaterialEditor.SelectedMaterial].shader.name.Replace("Transparent/",""));
				shaderswitch = true;
			}
			Matrix4x4 mtx = Matrix4x4.TRS(new Vector3(0.0f,MaterialEditor.outofscene,MaterialEditor.GeometryDistance), PrimitiveGeo[MaterialEditor.GeometryType].rot, PrimitiveGeo[MaterialEditor.GeometryType].scale);
			Graphics.DrawMesh(m, mtx, AssetManager.UserMaterial[MaterialEditor.SelectedMaterial], MaterialEditor.RenderLayer, camera, 0, null);
			RenderTexture rt = new RenderTexture(MaterialEditor.ImageSize ,MaterialEditor.ImageSize,24);
			rt.isPowerOfTwo = true;
			camera.targetTexture = rt;
			camera.Render();
			RenderTexture.active = rt;
			MaterialEditor.MaterialTextures[MaterialEditor.SelectedMaterial].ReadPixels(new Rect(0,0,MaterialEditor.ImageSize,MaterialEditor.ImageSize), 0, 0);
			MaterialEditor.MaterialTextures[MaterialEditor.SelectedMaterial].Apply();
			if (shaderswitch == true)
			{
				AssetManager.UserMaterial[MaterialEditor.SelectedMaterial].shader = origshader;
			}
			camera.targetTexture = null;
			RenderTexture.active = null;
			Destroy(rt);	
			Destroy(go);
			SyncDisplay = false;
			Resources.UnloadUnusedAssets();
		}
	}
	
	/// <summary>
	/// Snapshots the selected material into a separate copy in DeletedMat and records its index. A
	/// later RecordUndo(3) stores this copy as the state to return to.
	/// </summary>
	public void GetInitUndo()
	{
		DeletedMat = new Material(AssetManager.UserMaterial[MaterialEditor.SelectedMaterial].shader);
		DeletedMat.CopyPropertiesFromMaterial(AssetManager.UserMaterial[MaterialEditor.SelectedMaterial]);
		DeletedMat.name = AssetManager.UserMaterial[MaterialEditor.SelectedMaterial].name;
		PlaceinAM = MaterialEditor.SelectedMaterial;
	}
	
	/// <summary>
	/// Raising a window is requested after both windows are drawn. Each flag is then cleared, so
	/// the window is raised once per request.
	/// </summary>
	void OnGUI()
	{
		GUI.skin = Skin;
		
		if (DisplayMain)
		{
			FGUI.SetUp();
			DialogueBox = FGUI.Window(150, DialogueBox, MaterialSelector, "");
		}
		
		if (DisplayMat)
		{
			FGUI.SetUp();
			MDialogueBox = FGUI.Window(151, MDialogueBox, MaterialInspector, "");
		}
		
		if (btf)
		{
			GUI.BringWindowToFront(150);
			btf = false;
		}
		
		if (btfMat)
		{
			GUI.BringWindowToFront(151);
			btfMat = false;
		}
	}
	
	/// <summary>
	/// Draws the inspector and applies edits directly to the live material. undoit collects any
	/// finished change this frame, so only one undo record and one refresh follow, at the end.
	/// </summary>
	private void MaterialInspector(int windowID)
	{
		bool undoit = false;
		bool OverPanel = false;
		// Forcing the box style to the window size lets CalcSize return the window area, which is
		// used for hit-testing the mouse.
		GUI.skin.box.fixedWidth = MDialogueWidth;
		GUI.skin.box.fixedHeight = MDialogueHeight;
		Vector2 MDialogueArea = GUI.skin.GetStyle("Box").CalcSize(new GUIContent(""));
			Rect MDialog = new Rect(0,0, MDialogueArea.x, MDialogueArea.y);
	    if (MDialog.Contains(Event.current.mousePosition))
		{
			OverPanel = true;
			Toolset.OverPanel = true;
		}
		else
		{
			OverPanel = false;
			Toolset.OverPanel = false;
		}
		GUILayout.BeginArea(new Rect(MaterialEditor.Border, MaterialEditor.Border, MDialogueWidth-(MaterialEditor.Border*2),MDialogueHeight-(MaterialEditor.Border*2)));
		GUILayout.BeginVertical();
		GUILayout.BeginHorizontal();
		GUILayout.Label("Material Editor:", "Title");
		GUILayout.FlexibleSpace();
		// Only reserves space for the geometry drop button. The list is drawn after EndArea, so
		// its open drop-down renders over the other controls.
		IGT = GUILayoutUtility.GetRect(new GUIContent(""), GUI.skin.GetStyle("ListDropButton"));
		GUILayout.EndHorizontal();
		GUILayout.BeginHorizontal();
		// While a re-render is pending, the previous thumbnail stays on screen.
		if (MaterialEditor.EditorScript.SyncDisplay == false)
		{
			LastMaterial = MaterialEditor.MaterialTextures[MaterialEditor.SelectedMaterial];
		}
		GUILayout.Box(LastMaterial, InspectImageBox);
		GUILayout.EndHorizontal();
		GUILayout.Space(10);
		GUILayout.BeginHorizontal();
		GUILayout.Label("Material Name :");
		GUILayout.FlexibleSpace();
		// Only names carrying the user prefix can be renamed, and not while the shader list is
		// open. Other materials show their name read-only.
		if (CurrentShader.name.Contains(FileIO.userMTprefix) && STshow == false)
		{
			string checkname = GUILayout.TextField(materialworkingname, 120);
			// Rejects the whole edit if it is empty or contains any listed character, so the field
			// shows the previous text again on the next frame. Length is capped at 120.
			if (checkname != materialworkingname && checkname != string.Empty && checkname.IndexOfAny(@" \ / : * ? "" < > | ' ( ) { } + % $ £ ^ @ ~ | ! #".ToCharArray()) == -1)
			{
				materialworkingname = checkname;
			}
			// Commits the rename only when no field is being edited and outside Repaint. A rename
			// then happens once, after Enter or loss of focus, not on each keystroke.
			if (!editing && Event.current.type != EventType.Repaint)
			{
				if (AssetManager.UserMaterial[MaterialEditor.SelectedMaterial].name != FileIO.userMTprefix+materialworkingname)
				{
					AssetManager.UserMaterial[MaterialEditor.SelectedMaterial].name = FileIO.userMTprefix+materialworkingname;
					undoit = true;
				}
			}
		}
		else
		{
			GUILayout.Label(materialworkingname, "TextField");
		}
		GUILayout.EndHorizontal();
		GUILayout.BeginHorizontal();
		GUILayout.Label("Material Type :", "ShaderLabel");
		// The reserved rect is nudged right by 35 pixels to sit after the label.
		ST = GUILayoutUtility.GetRect(new GUIContent(""), GUI.skin.GetStyle("ShaderDropButton"));
		ST.x += 35;
		GUILayout.FlexibleSpace();
		GUILayout.EndHorizontal();
		GUILayout.BeginHorizontal();
		GUILayout.BeginVertical();
		foreach (ColorProps color in CurrentShader.colors)
		{
			GUILayout.BeginHorizontal();
			GUILayout.Label(color.name.Replace("_","")+" :");
			GUILayout.FlexibleSpace();
			// The swatch edits usecol by reference, and any change goes straight to the live
			// material so the preview tracks the picker.
			Color usecol = AssetManager.UserMaterial[MaterialEditor.SelectedMaterial].GetColor(color.name);
			if (GUILayout.Button("",color.ColorPick.ColorPickerDisplay(ref usecol , 32, 16, new Vector4(0,0,2,2), ref color.alpha)) && STshow == false)
			{
				
				color.ColorPick.ShowSelector();
			}
			// A 2-pixel strip across the bottom of the swatch, drawn with the alpha style the
			// picker display filled in.
			GUI.Box(new Rect(GUILayoutUtility.GetLastRect().x,GUILayoutUtility.GetLastRect().y+14,GUILayoutUtility.GetLastRect().width,2), new GUIContent("",""), color.alpha);
			if (AssetManager.UserMaterial[MaterialEditor.SelectedMaterial].GetColor(color.name) != usecol)
			{
				AssetManager.UserMaterial[MaterialEditor.SelectedMaterial].SetColor(color.name, usecol);
			}
			// Records undo only when the snapshot colour differs from the material, the left
			// button is not pressed this frame and the picker is closed. Live dragging therefore
			// becomes one undo step.
			if (color.color != AssetManager.UserMaterial[MaterialEditor.SelectedMaterial].GetColor(color.name) && Input.GetMouseButtonDown(0) == false && color.ColorPick.isActive == false)
			{
				undoit = true;
			}
			GUILayout.EndHorizontal();
		}
		GUILayout.EndVertical();
		GUILayout.Space(20);
		GUILayout.BeginVertical();
		foreach (Floats fl in CurrentShader.floats)
		{
			GUILayout.BeginHorizontal();
			GUILayout.Label(fl.name.Replace("_","")+" : ");
			// Slider range 0.01 to 1. Each frame where the value differs from the material writes
			// it and records an undo step.
			fl.value = GUILayout.HorizontalSlider(fl.value, 0.01f, 1.0f);
			if (AssetManager.UserMaterial[MaterialEditor.SelectedMaterial].GetFloat(fl.name) != fl.value)
			{
				AssetManager.UserMaterial[MaterialEditor.SelectedMaterial].SetFloat(fl.name, fl.value);
				undoit = true;
			}
			GUILayout.EndHorizontal();
		}
		GUILayout.EndVertical();
		GUILayout.EndHorizontal();
		MatPos = GUILayout.BeginScrollView(MatPos);
		foreach (Textures tex in CurrentShader.textures)
		{
			GUILayout.BeginHorizontal();
			GUILayout.Box("", separator);
			GUILayout.EndHorizontal();
			GUILayout.BeginHorizontal();
			GUILayout.Label(tex.name.Replace("_","")+" : ");
			// Shortens the texture name for display by removing the user prefix and any
			// property-name suffix.
			string texname = tex.Tname.Replace(FileIO.userMTprefix,"");
			texname = texname.Replace("_MainTex","").Replace("_BumpMap","").Replace("_Illum","").Replace("_Cube","");
			GUILayout.Label(texname, "TextureName");
			GUILayout.FlexibleSpace();
			// The button offers the opposite of the current mode. The change goes on the shared
			// Texture2D itself, so every material using it is affected.
			if (tex.wrap == TextureWrapMode.Repeat)
			{
				if (GUILayout.Button("Clamp","SmallButton")  && tex.texture != null && STshow == false)
				{
					tex.texture.wrapMode = TextureWrapMode.Clamp;
				}
			}
			else
			{
				if (GUILayout.Button("Repeat","SmallButton") && tex.texture != null && STshow == false)
				{
					tex.texture.wrapMode = TextureWrapMode.Repeat;
				}
			}
			if (tex.texture != null)
			{
				// The texture's wrap mode now differs from the value read at load, which marks a
				// change. The refresh after recording re-reads wrap.
				if (tex.wrap != tex.texture.wrapMode)
				{
					undoit = true;
				}
			}
			GUILayout.Space(10);
			GUILayout.EndHorizontal();
			GUILayout.BeginHorizontal();
			GUILayout.BeginVertical();
			GUILayout.BeginHorizontal();
			GUILayout.BeginVertical();
			GUILayout.Label("");
			GUILayout.Label("x");
			GUILayout.Label("y");
			GUILayout.EndVertical();
			GUILayout.Space(10);
			GUILayout.BeginVertical();
			GUILayout.Label("Tiling");
			// Fields are editable while the mouse is over the panel or an edit is in progress, and
			// only while the shader list is closed. Otherwise the values show as labels.
			if (OverPanel || editing)
			{
				if (STshow == false)
				{
					tex.tx = GUILayout.TextField(tex.tx, 18, "TextFieldEntry");
					tex.ty = GUILayout.TextField(tex.ty, 16, "TextFieldEntry");
				}
				else
				{
					GUILayout.Label(tex.tx, "TextFieldEntry");
					GUILayout.Label(tex.ty, "TextFieldEntry");
				}
			}
			else
			{
				GUILayout.Label(tex.tx, "TextFieldEntry");
				GUILayout.Label(tex.ty, "TextFieldEntry");
			}
			GUILayout.EndVertical();
			GUILayout.Space(10);
			GUILayout.BeginVertical();
			GUILayout.Label("Offset");
			if (OverPanel || editing)
			{
				if (STshow == false)
				{
					tex.ox = GUILayout.TextField(tex.ox, 18, "TextFieldEntry");
					tex.oy = GUILayout.TextField(tex.oy, 16, "TextFieldEntry");
				}
				else
				{
					GUILayout.Label(tex.ox, "TextFieldEntry");
					GUILayout.Label(tex.oy, "TextFieldEntry");
				}
			}
			else
			{
				GUILayout.Label(tex.ox, "TextFieldEntry");
				GUILayout.Label(tex.oy, "TextFieldEntry");
			}
			GUILayout.EndVertical();
			GUILayout.Space(10);
			// Commits tiling and offset text only when not editing and outside Repaint. Characters
			// other than digits, '.' and '-' are stripped before parsing. For example, "2.5x"
			// becomes "2.5" and sets the value to 2.5. "abc" becomes empty, fails to parse, and
			// the field is reset to the material's current value.
			if (!editing && Event.current.type != EventType.Repaint)
			{
				if (tex.tx != AssetManager.UserMaterial[MaterialEditor.SelectedMaterial].GetTextureScale(tex.name).x.ToString())
				{
					tex.tx = Regex.Replace(tex.tx, @"[^0-9.-]","");
					float fl;
					if (float.TryParse(tex.tx, out fl))
					{
						AssetManager.UserMaterial[MaterialEditor.SelectedMaterial].SetTextureScale(tex.name, new Vector2(fl,AssetManager.UserMaterial[MaterialEditor.SelectedMaterial].GetTextureScale(tex.name).y));
						undoit = true;
					}
					else
					{
						tex.tx = AssetManager.UserMaterial[MaterialEditor.SelectedMaterial].GetTextureScale(tex.name).x.ToString();
					}
				}
				if (tex.ty != AssetManager.UserMaterial[MaterialEditor.SelectedMaterial].GetTextureScale(tex.name).y.ToString())
				{
					tex.ty = Regex.Replace(tex.ty, @"[^0-9.-]","");
					float fl;
					if (float.TryParse(tex.ty, out fl))
					{
						AssetManager.UserMaterial[MaterialEditor.SelectedMaterial].SetTextureScale(tex.name, new Vector2(AssetManager.UserMaterial[MaterialEditor.SelectedMaterial].GetTextureScale(tex.name).x, fl));
						undoit = true;
					}
					else
					{
						tex.ty = AssetManager.UserMaterial[MaterialEditor.SelectedMaterial].GetTextureScale(tex.name).y.ToString();
					}
				}
				if (tex.ox != AssetManager.UserMaterial[MaterialEditor.SelectedMaterial].GetTextureOffset(tex.name).x.ToString())
				{
					tex.ox = Regex.Replace(tex.ox, @"[^0-9.-]","");
					float fl;
					if (float.TryParse(tex.ox, out fl))
					{
						AssetManager.UserMaterial[MaterialEditor.SelectedMaterial].SetTextureOffset(tex.name, new Vector2(fl,AssetManager.UserMaterial[MaterialEditor.SelectedMaterial].GetTextureOffset(tex.name).y));
						undoit = true;
					}
					else
					{
						tex.ox = AssetManager.UserMaterial[MaterialEditor.SelectedMaterial].GetTextureOffset(tex.name).x.ToString();
					}
				}
				if (tex.oy != AssetManager.UserMaterial[MaterialEditor.SelectedMaterial].GetTextureOffset(tex.name).y.ToString())
				{
					tex.oy = Regex.Replace(tex.oy, @"[^0-9.-]","");
					float fl;
					if (float.TryParse(tex.oy, out fl))
					{
						AssetManager.UserMaterial[MaterialEditor.SelectedMaterial].SetTextureOffset(tex.name, new Vector2(AssetManager.UserMaterial[MaterialEditor.SelectedMaterial].GetTextureOffset(tex.name).x, fl));
						undoit = true;
					}
					else
					{
						tex.oy = AssetManager.UserMaterial[MaterialEditor.SelectedMaterial].GetTextureOffset(tex.name).y.ToString();
					}
				}
			}
			GUILayout.EndHorizontal();
			GUILayout.FlexibleSpace();
			GUILayout.EndVertical();
			GUILayout.Space(20);
			GUILayout.BeginVertical();
			GUILayout.BeginHorizontal();
			GUILayout.FlexibleSpace();
			// The picker display returns the button style and writes a new choice into
			// tex.selected by reference.
			if (GUILayout.Button("", tex.ImagePick.SelectorDisplay(ref tex.selected , AssetManager.UserTexture.ToArray(), 64, 64, 64, new Vector4(2,2,2,2), tex.name)) && STshow == false)
				{
				tex.ImagePick.ShowSelector();
			}
			// Applies a new texture choice once. -1 clears the texture slot.
			if (tex.selected != tex.oselected)
			{
				tex.oselected = tex.selected;
				if (tex.selected == -1)
				{
					AssetManager.UserMaterial[MaterialEditor.SelectedMaterial].SetTexture(tex.name, null);
				}
				else
				{
					AssetManager.UserMaterial[MaterialEditor.SelectedMaterial].SetTexture(tex.name, AssetManager.UserTexture[tex.selected]);
				}
				undoit = true;
			}
			GUILayout.Space(10);
			GUILayout.EndHorizontal();
			GUILayout.FlexibleSpace();
			GUILayout.EndVertical();
			GUILayout.EndHorizontal();
		}
		GUILayout.EndScrollView();
		GUILayout.FlexibleSpace();
		GUILayout.BeginHorizontal();
		// Shown only while the selector is closed. The selector reopens docked to the inspector's
		// left.
		if (DisplayMain == false && GUILayout.Button("<< Selector"))
		{
			MaterialEditor.Showing = true;
			ShowMain();
		}
		GUILayout.FlexibleSpace();
		// Closes the inspector and any open pickers, and leaves the selector as it is.
		if (GUILayout.Button("Close"))
		{
			Toolset.OverPanel = false;
			MaterialEditor.ShowingMat = false;
			DisplayMat = false;
			CloseAnyWindows();
		}
		GUILayout.EndHorizontal();
		GUILayout.EndVertical();
		GUILayout.EndArea();
		// The geometry list in the inspector. A change rebuilds all thumbnails if the selector is
		// open, and re-renders the selected one through RefreshMat.
		InspectGeometryType.List(IGT, ref IGTshow, ref MaterialEditor.GeometryType, PrimitiveGeo[MaterialEditor.GeometryType].name, PrimitiveGC.ToArray(), "ListDropButton", "ListDropBack", "ListDrop");
		if (oldGT != MaterialEditor.GeometryType)
		{
			oldGT = MaterialEditor.GeometryType;
			if (DisplayMain)
			{
				ShowMain();
			}
			RefreshMat();
		}
		ShaderType.ScrollList(ST, ref STshow, 150, ref MaterialEditor.ShaderType, MaterialEditor.UseableShaders[MaterialEditor.ShaderType].name, MaterialEditor.ShaderNames.ToArray(), "ShaderDropButton", "ShaderDropBack", "ShaderDrop");
		// A shader change records undo with the snapshot taken before the change, then assigns the
		// new shader. A full ShowMat follows instead of a refresh, because the new shader may
		// expose a different set of properties.
		if (oldST != MaterialEditor.ShaderType)
		{
			oldST = MaterialEditor.ShaderType;
			RecordUndo(3);
			AssetManager.UserMaterial[MaterialEditor.SelectedMaterial].shader = MaterialEditor.UseableShaders[MaterialEditor.ShaderType];
			CloseAnyWindows();
			ShowMat();
		}
		// Called after all controls, so they receive the mouse first and the rest of the window
		// acts as a drag handle.
		GUI.DragWindow();
	
		// Editing starts when any control gets keyboard focus while the mouse is over the panel.
		// It ends when Enter or keypad Enter is released, when a mouse button is pressed outside
		// the panel, or when focus is lost or moves to another control.
		if (!editing && GUIUtility.keyboardControl != 0 && OverPanel)
		{
			editing = true;
			editcontrol = GUIUtility.keyboardControl;
		}
		else if (editing == true)
		{
			if (Input.GetKeyUp(KeyCode.Return) ||  Input.GetKeyUp(KeyCode.KeypadEnter))
			{
				editing = false;
				editcontrol = 0;
			}
			if (Input.GetMouseButtonDown(0) || Input.GetMouseButtonDown(1))
			{
				if (!OverPanel)
				{
					editing = false;
					editcontrol = 0;
				}
			}
			if (GUIUtility.keyboardControl == 0 || GUIUtility.keyboardControl != editcontrol)
			{
				editing = false;
				editcontrol = 0;
			}
		}
		// Records the snapshot taken when the material was last shown, the state before the change.
		// The refresh re-reads the properties into CurrentShader and snapshots the new state.
		if (undoit)
		{
			RecordUndo(3);
			RefreshMat();
		}
	}
	
	/// <summary>
	/// Closes any colour or image picker left open for the current material's properties.
	/// </summary>
	private void CloseAnyWindows()
	{
		if (CurrentShader != null)
		{
			foreach (ColorProps color in CurrentShader.colors)
			{
				if (color.ColorPick.isActive)
				{
					color.ColorPick.CloseGui(true);
				}
			}
			foreach (Textures tex in CurrentShader.textures)
			{
				if (tex.ImagePick.isActive)
				{
					tex.ImagePick.CloseGui(true);
				}
			}
		}
	}
	
	/// <summary>
	/// Draws the selector grid. ActiveMaterial is the hovered or clicked thumbnail, and
	/// SelectedMaterial is the chosen one. A single click selects and updates an open inspector. A
	/// double click opens or closes the inspector.
	/// </summary>
	private void MaterialSelector(int windowID)
	{
		GUI.skin.box.fixedWidth = DialogueWidth;
		GUI.skin.box.fixedHeight = DialogueHeight;
		Vector2 DialogueArea = GUI.skin.GetStyle("Box").CalcSize(new GUIContent(""));
			Rect Dialog = new Rect(0,0, DialogueArea.x, DialogueArea.y);
	    if (Dialog.Contains(Event.current.mousePosition))
		{
			Toolset.OverPanel = true;
		}
		else
		{
			Toolset.OverPanel = false;
		}
		int i, col = 0;
		GUILayout.BeginArea(new Rect(MaterialEditor.Border, MaterialEditor.Border, DialogueWidth-(MaterialEditor.Border*2),DialogueHeight-(MaterialEditor.Border*2)));
		GUILayout.BeginVertical();
		// The header name follows the hovered material, and it updates only on Repaint, when the
		// hover index has settled.
		if (Event.current.type == EventType.Repaint)
		{
			if (MaterialEditor.ActiveMaterial != -1)
			{
				MaterialEditor.ActiveName = AssetManager.UserMaterial[MaterialEditor.ActiveMaterial].name;
			}
			else
			{
				MaterialEditor.ActiveName = string.Empty;
			}
		}
		string mname = "Material Selector:";
		string Warning = string.Empty;
		if (MaterialEditor.ActiveMaterial == -1)
		{
			MaterialEditor.ActiveName = "[Select Material To Edit]";
		}
		// Names without the user prefix cannot be deleted, the same test the Delete button
		// applies.
		if (!MaterialEditor.ActiveName.Contains(FileIO.userMTprefix))
		{
			Warning = "[non deleteable]";
		}
		GUILayout.BeginHorizontal();
		GUILayout.Label(mname,"Title");
		GUILayout.FlexibleSpace();
		GT = GUILayoutUtility.GetRect(new GUIContent(""), GUI.skin.GetStyle("ListDropButton"));
		GUILayout.EndHorizontal();
		GUILayout.BeginHorizontal();
		GUILayout.Label(MaterialEditor.ActiveName.Replace(FileIO.userMTprefix,""),"MaterialName");
		GUILayout.Label(Warning,"Warning");
		GUILayout.EndHorizontal();
		thumbscrollPosition = GUILayout.BeginScrollView(thumbscrollPosition);
		GUILayout.BeginVertical();
		GUILayout.BeginHorizontal();
		bool Override = false;
		bool click = false;
		// Thumbnails wrap into rows of ImagesAcross. col counts the cells in the current row.
		for(i=0; i<MaterialEditor.MaterialTextures.Count; i++)
		{
			// While the geometry list is open, thumbnails are plain boxes and not buttons, so
			// clicks reach the drop-down.
			if (GTshow)
			{
				GUILayout.Box(MaterialEditor.MaterialTextures[i], ImageBox);
			}
			else
			{
				// ImageBox is one shared style changed per cell. The selected cell draws its image
				// as the background with SelectedOverlay on top and no hover glow. Other cells
				// glow on hover.
				if (MaterialEditor.SelectedMaterial == i)
				{
					ImageBox.normal.background = MaterialEditor.MaterialTextures[i];
					ImageBox.hover.background = null;
					if (GUILayout.Button(SelectedOverlay, ImageBox))
					{
						MaterialEditor.ActiveMaterial = i;
						click = true;
					}
				}
				else
				{
					ImageBox.normal.background = null;
					ImageBox.hover.background = MaterialGlow;
					if (GUILayout.Button(MaterialEditor.MaterialTextures[i], ImageBox))
					{
						MaterialEditor.ActiveMaterial = i;
						click = true;
					}
				}
				// During Repaint, ActiveMaterial follows the thumbnail under the mouse. It is
				// reset to -1 after the loop if none is hovered. The thumbnail of a material just
				// removed stays until the rebuild, and is not counted.
				if (Event.current.type == EventType.Repaint)
				{
					if (GUILayoutUtility.GetLastRect().Contains(Event.current.mousePosition) && i < AssetManager.UserMaterial.Count)
					{
						MaterialEditor.ActiveMaterial = i;
						Override = true;
					}
				}
			}
			col++;
			if (col == MaterialEditor.ImagesAcross)
			{
				GUILayout.EndHorizontal();
				GUILayout.BeginHorizontal();
				col = 0;
			}
		}
		if  (Event.current.type == EventType.Repaint)
		{
			if (Override == false)
			{
				MaterialEditor.ActiveMaterial = -1;
			}
		}
		GUILayout.EndHorizontal();
		GUILayout.EndVertical();
		GUILayout.EndScrollView();
		GUILayout.FlexibleSpace();
		GUILayout.BeginHorizontal();
		GUILayout.FlexibleSpace();
		// Adds a grey Diffuse material with a unique name, records it as a creation (action 2) and
		// selects it. DeletedMat may point at the live material here, because GetUndoValues stores
		// a copy.
		if (GUILayout.Button("New"))
		{
			Material mat = new Material(Shader.Find("Diffuse"));
			mat.name = FileIO.userMTprefix+GenerateUniqueMaterialName("DefaultTexture",ref AssetManager.UserMaterial);
			mat.color = Color.gray;
			AssetManager.UserMaterial.Add(mat);
			PlaceinAM = AssetManager.UserMaterial.Count-1;
			DeletedMat = mat;
			RecordUndo(2);
			MaterialEditor.ActiveMaterial = AssetManager.UserMaterial.Count-1;
			MaterialEditor.SelectedMaterial = MaterialEditor.ActiveMaterial;
			// ShaderType must match the material's shader before ShowMat, because the shader list
			// shows and compares that index.
			MaterialEditor.ShaderType = MaterialEditor.UseableShaders.FindIndex(item => item.name == AssetManager.UserMaterial[MaterialEditor.SelectedMaterial].shader.name);
			ShowMain();
			if (DisplayMat)
			{
				ShowMat();
			}
		}
		// Duplicates the selected material under a unique name derived from its own, appends it
		// and records a creation step for the copy.
		if (GUILayout.Button("Copy"))
		{
			if (MaterialEditor.SelectedMaterial > -1)
			{
				Material mat = new Material(AssetManager.UserMaterial[MaterialEditor.SelectedMaterial].shader);
				mat.CopyPropertiesFromMaterial(AssetManager.UserMaterial[MaterialEditor.SelectedMaterial]);
				mat.name = FileIO.userMTprefix+GenerateUniqueMaterialName(AssetManager.UserMaterial[MaterialEditor.SelectedMaterial].name,ref AssetManager.UserMaterial);
				AssetManager.UserMaterial.Add(mat);
				PlaceinAM = AssetManager.UserMaterial.Count-1;
				DeletedMat = new Material(mat.shader);
				DeletedMat.CopyPropertiesFromMaterial(mat);
				DeletedMat.name = mat.name;
				RecordUndo(2);
				MaterialEditor.SelectedMaterial = AssetManager.UserMaterial.Count-1;
				MaterialEditor.ActiveMaterial = MaterialEditor.SelectedMaterial;
				MaterialEditor.ShaderType = MaterialEditor.UseableShaders.FindIndex(item => item.name == AssetManager.UserMaterial[MaterialEditor.SelectedMaterial].shader.name);
				ShowMain();
				if (DisplayMat)
				{
					ShowMat();
				}
			}
		}
		// Deletes a user material. It first snapshots the material and its index, then collects
		// every renderer slot under FileIO.ProjectGO that uses it by name, so undo can restore the
		// slots. Objects tagged EditableLight are skipped.
		if (GUILayout.Button("Delete"))
		{
			if (MaterialEditor.SelectedMaterial > -1 && AssetManager.UserMaterial[MaterialEditor.SelectedMaterial].name.Contains(FileIO.userMTprefix))
			{
				DeletedMat = new Material(AssetManager.UserMaterial[MaterialEditor.SelectedMaterial].shader);
				DeletedMat.CopyPropertiesFromMaterial(AssetManager.UserMaterial[MaterialEditor.SelectedMaterial]);
				DeletedMat.name = AssetManager.UserMaterial[MaterialEditor.SelectedMaterial].name;
				PlaceinAM = MaterialEditor.SelectedMaterial;
				DelMOsorig.Clear();
				
				Transform[] allGOsused = FileIO.ProjectGO.GetComponentsInChildren<Transform>();
				for (int b = 0; b < allGOsused.Length; b++)
				{
					if (allGOsused[b].renderer != null)
					{
						bool use = false;
						for (i = 0; i < allGOsused[b].renderer.sharedMaterials.Length; i++)
						{
							if (allGOsused[b].renderer.sharedMaterials[i] != null && allGOsused[b].renderer.sharedMaterials[i].name == AssetManager.UserMaterial[MaterialEditor.SelectedMaterial].name)
							{
								if (allGOsused[b].gameObject.tag != "EditableLight")
								{
									use = true;
									break;
								}
							}
						}
						if (use)
						{
							for (i = 0; i < allGOsused[b].renderer.sharedMaterials.Length; i++)
							{
								if (allGOsused[b].renderer.sharedMaterials[i] != null && allGOsused[b].renderer.sharedMaterials[i].name == AssetManager.UserMaterial[MaterialEditor.SelectedMaterial].name)
								{
									materialowners MOs = new materialowners();
									MOs.go = allGOsused[b].gameObject;
									MOs.submeshno = i;
									DelMOsorig.Add(MOs);
									Debug.Log("gotone");
								}
							}
						}
					}
				}
				
				
				
				// Removes the material from the list before destroying it. The undo record keeps
				// its own copy, taken from DeletedMat.
				Material removed = AssetManager.UserMaterial[MaterialEditor.SelectedMaterial];
				AssetManager.UserMaterial.Remove(AssetManager.UserMaterial[MaterialEditor.SelectedMaterial]);
				Destroy(removed);
				RecordUndo(1);
				// PlaceinAM equals SelectedMaterial here, so this runs on every delete. Deleting
				// index 3 selects 2, and deleting index 0 leaves -1.
				if (MaterialEditor.SelectedMaterial > -1 && MaterialEditor.SelectedMaterial >= PlaceinAM)
				{
					MaterialEditor.SelectedMaterial--;
					MaterialEditor.ActiveMaterial = MaterialEditor.SelectedMaterial;
				}
				ShowMain();
				if (DisplayMat)
				{
					MaterialEditor.ShaderType = MaterialEditor.UseableShaders.FindIndex(item => item.name == AssetManager.UserMaterial[MaterialEditor.SelectedMaterial].shader.name);
					ShowMat();
				}
			}
		}
		if (GUILayout.Button("Close"))
		{
			Toolset.OverPanel = false;
			MaterialEditor.Showing = false;
			DisplayMain = false;
		}
		GUILayout.FlexibleSpace();
		GUILayout.EndHorizontal();
		GUILayout.EndVertical();
		GUILayout.EndArea();
		// The geometry list in the selector. A change rebuilds all thumbnails and reloads the
		// inspector if it is open.
		GeometryType.List(GT, ref GTshow, ref MaterialEditor.GeometryType, PrimitiveGeo[MaterialEditor.GeometryType].name, PrimitiveGC.ToArray(), "ListDropButton", "ListDropBack", "ListDrop");
		if (oldGT != MaterialEditor.GeometryType)
		{
			oldGT = MaterialEditor.GeometryType;
			ShowMain();
			if (DisplayMat)
			{
				ShowMat();
			}
		}
		// A click within DoubleClickSpd of the previous one counts as a double click. Otherwise
		// the click is single and starts the timing again.
		if (click)
		{
			if (Time.time - doubleClickStart < Toolset.DoubleClickSpd)
			{
				if (MaterialEditor.ActiveMaterial != -1)
				{
					MaterialEditor.SelectedMaterial = MaterialEditor.ActiveMaterial;
					// Snapshots the material's state before inspection begins, so the first edit can
					// be undone back to it.
					GetInitUndo();
					if (!DisplayMat)
					{
						MaterialEditor.ShaderType = MaterialEditor.UseableShaders.FindIndex(item => item.name == AssetManager.UserMaterial[MaterialEditor.SelectedMaterial].shader.name);
						ShowMat();
					}
					else
					{
						MaterialEditor.ShaderType = MaterialEditor.UseableShaders.FindIndex(item => item.name == AssetManager.UserMaterial[MaterialEditor.SelectedMaterial].shader.name);
						CloseMat();
					}
				}
				// Moves the reference time to -1, so the next click measures its gap from there
				// and not from this double click.
				doubleClickStart = -1;
			}
			else
			{
				if (MaterialEditor.ActiveMaterial != -1)
				{
					MaterialEditor.SelectedMaterial = MaterialEditor.ActiveMaterial;
					if (DisplayMat)
					{
						MaterialEditor.ShaderType = MaterialEditor.UseableShaders.FindIndex(item => item.name == AssetManager.UserMaterial[MaterialEditor.SelectedMaterial].shader.name);
						ShowMat();
					}
				}
			doubleClickStart = Time.time;
			}
		}
		GUI.DragWindow();
	}
	
	/// <summary>
	/// Hides the inspector, closes its pickers and lets Unity free assets that are no longer
	/// referenced.
	/// </summary>
	public void CloseMat()
	{
		Toolset.OverPanel = false;
		MaterialEditor.ShowingMat = false;
		DisplayMat = false;
		CloseAnyWindows();
		Resources.UnloadUnusedAssets();
	}
	
	public void CloseME()
	{
		Toolset.OverPanel = false;
		MaterialEditor.Showing = false;
		DisplayMain = false;
		Resources.UnloadUnusedAssets();
	}
	
	
	/// <summary>
	/// Returns a name without the user prefix, unique among checkagainst whether or not the stored
	/// names carry it. A trailing "_number" is removed first. For example, "Foo_3" becomes "Foo".
	/// If "Foo" and "Foo_1" exist, the result is "Foo_2".
	/// </summary>
	private static string GenerateUniqueMaterialName(string sname, ref List<Material> checkagainst)
	{
		sname = sname.Replace(FileIO.userMTprefix,"");
		List<string> matnames = new List<string>();
		foreach (Material m in checkagainst)
		{
			matnames.Add(m.name);
		}
		//remove incremental number
		if (sname.LastIndexOf("_") != -1)
		{
			int lastus = sname.LastIndexOf("_");
			string fname = sname.Substring(lastus+1,sname.Length-(lastus+1));
			int num = 0;
			bool digit = Int32.TryParse(fname, out num);
			if (digit == true)
			{
				sname = sname.Replace("_"+fname,"");
			}
		}
		//increment if repeated
		string testname = sname;
		int testno = 1;
		bool Found = true;
		while (Found == true)
		{
			if (matnames.Contains(testname) || matnames.Contains(FileIO.userMTprefix+testname))
			{
				testname = sname+"_"+testno;
				testno++;
			}
			else
			{
				Found = false;
			}
		}
		return testname;
	}
	
	/// <summary>
	/// Staging for action 0, a material assigned to a submesh: the object, the submesh index, and
	/// the UserMaterial indices of the old and new material. Original -1 means the slot was empty.
	/// </summary>
	public static GameObject TargetGO = null;
	public static int TargetSM = 0;
	public static int Orig = 0;
	public static int Repl = 0;
	
	/// <summary>
	/// Staging for actions 1 to 3: the material snapshot and its list index. It is public, so other
	/// code can fill it before RecordUndo.
	/// </summary>
	public static Material DeletedMat = null;
	public static int PlaceinAM = new int();
	
	/// <summary>
	/// Filled by Delete. Each entry is one renderer slot that used the deleted material.
	/// </summary>
	private static List<materialowners> DelMOsorig = new List<materialowners>();
	
	private class materialowners
	{
		public GameObject go;
		public int submeshno;
	}
	
	/// <summary>
	/// Entry point for code that assigns a material to a submesh. It stages the change and records
	/// it as action 0.
	/// </summary>
	public void PutMaterialUndoStore(GameObject _go, int _sm, int _Orig, int _Repl)
	{
		TargetGO = _go;
		TargetSM = _sm;
		Orig = _Orig;
		Repl = _Repl;
		RecordUndo(0);
	}
	
	/// <summary>
	/// One undo step. actionType 0 is a submesh assignment, 1 a delete, 2 a create from New or
	/// Copy, and 3 a property, shader or name change. DeleteMat is a private copy of the material
	/// (for 3, the state before the change). OrigMat is filled during undo with the state to
	/// restore on redo.
	/// </summary>
	private class UndoHistory
	{
		public int actionType;
		public GameObject targetGO;
		public int targetSM;
		public int OriginalNo;
		public int ReplacementNo;
		public Material DeleteMat;
		public int PlaceinAM;
		public List<materialowners> DelMOs;
		public Material OrigMat;
	}
	
	/// <summary>
	/// Copies the staged statics into the record. Materials are duplicated so later changes to
	/// DeletedMat do not alter the record. DelMOs is a new list holding the same materialowners
	/// objects as DelMOsorig.
	/// </summary>
	private UndoHistory GetUndoValues(UndoHistory undohist, int _actionType)
	{
		undohist.actionType = _actionType;
		switch (undohist.actionType)
		{
		case 0:
			undohist.targetGO = TargetGO;
			undohist.targetSM = TargetSM;
			undohist.OriginalNo = Orig;
			undohist.ReplacementNo = Repl;
			break;
		case 1:
			undohist.DeleteMat = new Material(DeletedMat.shader);
			undohist.DeleteMat.CopyPropertiesFromMaterial(DeletedMat);
			undohist.DeleteMat.name = DeletedMat.name;
			undohist.PlaceinAM = PlaceinAM;
			undohist.DelMOs = new List<materialowners>();
			undohist.DelMOs.AddRange(DelMOsorig);
			break;
		case 2:
			undohist.DeleteMat = new Material(DeletedMat.shader);
			undohist.DeleteMat.CopyPropertiesFromMaterial(DeletedMat);
			undohist.DeleteMat.name = DeletedMat.name;
			undohist.PlaceinAM = PlaceinAM;
			break;
		case 3:
			undohist.DeleteMat = new Material(DeletedMat.shader);
			undohist.DeleteMat.CopyPropertiesFromMaterial(DeletedMat);
			undohist.DeleteMat.name = DeletedMat.name;
			undohist.PlaceinAM = PlaceinAM;
			break;
		}
		return undohist;
	}
	
	/// <summary>
	/// Applies a record forward when isredo is true, and backward otherwise. Several branches end
	/// in ShowMat, which calls GetInitUndo, so the next edit snapshots the restored state.
	/// </summary>
	private UndoHistory SetUndoValues(UndoHistory undohist, bool isredo)
	{
		int i;
		if (isredo)
		{
			switch (undohist.actionType)
			{
			case 0:
				// Rebuilds the renderer's material array with only targetSM replaced, keeping
				// every other slot from sharedMaterials.
				MeshFilter targetGObase = (MeshFilter)undohist.targetGO.GetComponent(typeof(MeshFilter));
				Material[] newmats = new Material[targetGObase.mesh.subMeshCount];
				for(i = 0; i < targetGObase.mesh.subMeshCount; i++)
				{
					if (i == undohist.targetSM)
					{
						newmats[i] = AssetManager.UserMaterial[undohist.ReplacementNo];
					}
					else
					{
						newmats[i] = undohist.targetGO.renderer.sharedMaterials[i];
					}
				}
				undohist.targetGO.renderer.materials = newmats;
				// Objects whose name contains the prefab marker are told to update their
				// materials. The message needs no receiver.
				if (undohist.targetGO.name.Contains(FileIO.GOPrefabName))
				{
					undohist.targetGO.SendMessage("UpdateMaterials", SendMessageOptions.DontRequireReceiver);
				}
				break;
			case 1:
				// Redoing a delete removes the material at its recorded index again and shifts the
				// selection back by one.
				Material removed = AssetManager.UserMaterial[undohist.PlaceinAM];
				AssetManager.UserMaterial.Remove(AssetManager.UserMaterial[undohist.PlaceinAM]);
				Destroy(removed);
				if (MaterialEditor.SelectedMaterial > -1 && MaterialEditor.SelectedMaterial >= undohist.PlaceinAM)
				{
					MaterialEditor.SelectedMaterial--;
					MaterialEditor.ActiveMaterial = MaterialEditor.SelectedMaterial;
				}
				if (DisplayMain)
				{
					ShowMain();
				}
				if (DisplayMat)
				{
					MaterialEditor.ShaderType = MaterialEditor.UseableShaders.FindIndex(item => item.name == AssetManager.UserMaterial[MaterialEditor.SelectedMaterial].shader.name);
					ShowMat();
				}
				break;
			case 2:
				// Redoing a create appends a fresh copy. New and Copy always appended, so the end
				// of the list is where the material was.
				Material mat = new Material(undohist.DeleteMat.shader);
				mat.CopyPropertiesFromMaterial(undohist.DeleteMat);
				mat.name = undohist.DeleteMat.name;
				AssetManager.UserMaterial.Add(mat);
				MaterialEditor.SelectedMaterial = AssetManager.UserMaterial.Count-1;
				MaterialEditor.ActiveMaterial = MaterialEditor.SelectedMaterial;
				MaterialEditor.ShaderType = MaterialEditor.UseableShaders.FindIndex(item => item.name == AssetManager.UserMaterial[MaterialEditor.SelectedMaterial].shader.name);
				if (DisplayMain)
				{
					ShowMain();
				}
				if (DisplayMat)
				{
					MaterialEditor.ShaderType = MaterialEditor.UseableShaders.FindIndex(item => item.name == AssetManager.UserMaterial[MaterialEditor.SelectedMaterial].shader.name);
					ShowMat();
				}
				break;
			case 3:
				// Redoing an edit restores the after-state that the matching undo saved in
				// OrigMat.
				AssetManager.UserMaterial[undohist.PlaceinAM].shader = undohist.OrigMat.shader;
				AssetManager.UserMaterial[undohist.PlaceinAM].CopyPropertiesFromMaterial(undohist.OrigMat);
				AssetManager.UserMaterial[undohist.PlaceinAM].name = undohist.OrigMat.name;
				if (DisplayMain)
				{
					ShowMain();
				}
				if (DisplayMat)
				{
					MaterialEditor.ShaderType = MaterialEditor.UseableShaders.FindIndex(item => item.name == AssetManager.UserMaterial[MaterialEditor.SelectedMaterial].shader.name);
					ShowMat();
				}
				break;
			}
		}
		else
		{
			switch (undohist.actionType)
			{
			case 0:
				MeshFilter targetGObase = (MeshFilter)undohist.targetGO.GetComponent(typeof(MeshFilter));
				Material[] newmats = new Material[targetGObase.mesh.subMeshCount];
				for(i = 0; i < targetGObase.mesh.subMeshCount; i++)
				{
					if (i == undohist.targetSM)
					{
						// An OriginalNo of -1 puts back an empty slot.
						if (undohist.OriginalNo > -1)
						{
							newmats[i] = AssetManager.UserMaterial[undohist.OriginalNo];
						}
						else
						{
							newmats[i] = null;
						}
					}
					else
					{
						newmats[i] = undohist.targetGO.renderer.sharedMaterials[i];
					}
				}
				undohist.targetGO.renderer.materials = newmats;
				if (undohist.targetGO.name.Contains(FileIO.GOPrefabName))
				{
					undohist.targetGO.SendMessage("UpdateMaterials", SendMessageOptions.DontRequireReceiver);
				}
				break;
			case 1:
				// Undoing a delete inserts a copy at the original index, then points each recorded
				// renderer slot at that copy. Objects destroyed since then are skipped by the
				// Unity null check.
				Material mat = new Material(undohist.DeleteMat.shader);
				mat.CopyPropertiesFromMaterial(undohist.DeleteMat);
				mat.name = undohist.DeleteMat.name;
				AssetManager.UserMaterial.Insert(undohist.PlaceinAM, mat);
				foreach (materialowners MOs in undohist.DelMOs)
				{
					if (MOs.go != null)
					{
						Debug.Log("putttingone");
						MeshFilter targetGObase2 = (MeshFilter)MOs.go.GetComponent(typeof(MeshFilter));
						Material[] newmats2 = new Material[targetGObase2.mesh.subMeshCount];
						for(int b = 0; b < targetGObase2.mesh.subMeshCount; b++)
						{
							if (b == MOs.submeshno)
							{
								newmats2[b] = AssetManager.UserMaterial[undohist.PlaceinAM];
							}
							else
							{
								newmats2[b] = MOs.go.renderer.sharedMaterials[b];
							}
						}
						MOs.go.transform.renderer.materials = newmats2;
						if (MOs.go.name.Contains(FileIO.GOPrefabName))
						{
							MOs.go.SendMessage("UpdateMaterials", SendMessageOptions.DontRequireReceiver);
						}
					}
				}
				// The insert shifts later materials up by one, so the selection moves with them.
				if (MaterialEditor.SelectedMaterial >= undohist.PlaceinAM)
				{
					MaterialEditor.SelectedMaterial++;
					MaterialEditor.ActiveMaterial = MaterialEditor.SelectedMaterial;
				}
				if (DisplayMain)
				{
					ShowMain();
				}
				if (DisplayMat)
				{
					MaterialEditor.ShaderType = MaterialEditor.UseableShaders.FindIndex(item => item.name == AssetManager.UserMaterial[MaterialEditor.SelectedMaterial].shader.name);
					ShowMat();
				}
				break;
			case 2:
				// Undoing a create removes the material at its recorded index and destroys it.
				Material removed = AssetManager.UserMaterial[undohist.PlaceinAM];
				AssetManager.UserMaterial.Remove(AssetManager.UserMaterial[undohist.PlaceinAM]);
				Destroy(removed);
				if (MaterialEditor.SelectedMaterial > -1 && MaterialEditor.SelectedMaterial >= undohist.PlaceinAM)
				{
					MaterialEditor.SelectedMaterial--;
					MaterialEditor.ActiveMaterial = MaterialEditor.SelectedMaterial;
				}
				if (DisplayMain)
				{
					ShowMain();
				}
				if (DisplayMat)
				{
					MaterialEditor.ShaderType = MaterialEditor.UseableShaders.FindIndex(item => item.name == AssetManager.UserMaterial[MaterialEditor.SelectedMaterial].shader.name);
					ShowMat();
				}
				break;
			case 3:
				// Saves the current after-state for redo before writing back the before-state
				// snapshot.
				undohist.OrigMat = new Material(AssetManager.UserMaterial[undohist.PlaceinAM]);
				undohist.OrigMat.CopyPropertiesFromMaterial(AssetManager.UserMaterial[undohist.PlaceinAM]);
				undohist.OrigMat.name = AssetManager.UserMaterial[undohist.PlaceinAM].name;
				AssetManager.UserMaterial[undohist.PlaceinAM].shader = undohist.DeleteMat.shader;
				AssetManager.UserMaterial[undohist.PlaceinAM].CopyPropertiesFromMaterial(undohist.DeleteMat);
				AssetManager.UserMaterial[undohist.PlaceinAM].name = undohist.DeleteMat.name;
				if (DisplayMain)
				{
					ShowMain();
				}
				if (DisplayMat)
				{
					MaterialEditor.ShaderType = MaterialEditor.UseableShaders.FindIndex(item => item.name == AssetManager.UserMaterial[MaterialEditor.SelectedMaterial].shader.name);
					ShowMat();
				}
				break;
			}
		}
		return undohist;
	}
	
	/// <summary>
	/// A new action empties the redo stack. The undo stack is trimmed, the record is appended, and
	/// this editor is registered with UndoClass.
	/// </summary>
	public void RecordUndo(int actionType)
	{
		redohistory.Clear();
		RemoveUndo();
		UndoHistory undohist = new UndoHistory();
		undohist = GetUndoValues(undohist, actionType);
		undohistory.Add(undohist);
		UndoClass.UndoRegister(this);
	}
	
	/// <summary>
	/// Drops the oldest records until Count is at most UndoLength. For example, with UndoLength 20
	/// and 21 records, one is removed before RecordUndo appends.
	/// </summary>
	public void RemoveUndo()
	{
		if (undohistory.Count >= UndoClass.UndoLength)
		{
			int	rem = undohistory.Count - UndoClass.UndoLength;
			for(int a = 0; a < rem; a++)
			{
				undohistory.RemoveAt(0);
			}
		}
	}
	
	/// <summary>
	/// Reverts the newest record and moves it to the redo stack. With no records it does nothing.
	/// </summary>
	public void Undo()
	{
		if (undohistory.Count > 0)
		{
			UndoHistory undohist = undohistory[undohistory.Count-1];
			undohist = SetUndoValues(undohist, false);
			redohistory.Add(undohistory[undohistory.Count-1]);
			undohistory.RemoveAt(undohistory.Count-1);
		}
	}
	
	/// <summary>
	/// Reapplies the newest undone record and moves it back to the undo stack. RecordUndo is not
	/// called, so the redo stack is kept.
	/// </summary>
	public void Redo()
	{
		if (redohistory.Count > 0)
		{
			UndoHistory undohist = redohistory[redohistory.Count-1];
			undohist = SetUndoValues(undohist, true);
			undohistory.Add(redohistory[redohistory.Count-1]);
			redohistory.RemoveAt(redohistory.Count-1);
		}
	}

}
