/*
 * Keeps the material editor's shared state in static fields and builds, once, a hidden preview rig
 * that MaterialEditGUI is attached to. Init creates a disabled camera and two point lights far
 * from the scene, all limited to RenderLayer, and loads the shader list. ShowME and ShowMat then
 * hand control to the attached MaterialEditGUI only when user materials exist and the rig has been
 * built.
 */
using UnityEngine;
using System.Collections.Generic;

public class MaterialEditor : MonoBehaviour {
	public static string SelectedName;
	private static GameObject EditorPrefab;
	public static MaterialEditGUI EditorScript;
	
	public static bool Showing = false;
	public static bool ShowingMat = false;
	public static List<Shader> UseableShaders = new List<Shader>();
	public static List<GUIContent> ShaderNames = new List<GUIContent>();
	public static List<Texture2D> MaterialTextures = new List<Texture2D>();
	public static int ShaderType = 0;
	public static int MaterialSelectHeight = 430;
	public static int MaterialInspectorHeight = 430;
	public static int MaterialInspectorWidth = 335;
	public static int ImageSize = 128;
	public static int SelectDisplaySize = 64;
	public static int InspectDisplaySize = 128;
	public static int ImagesAcross = 4;
	public static int ImagesDown = 4;
	public static int Border = 20;
	public static bool Orthographic = false;
	public static float FOVorSize = 45F;
	public static int GeometryType = 0;
	public static float GeometryDistance = 1.43F;
	public static int outofscene = -8000;
	public static int ActiveMaterial = -1;
	public static string ActiveName = string.Empty;
	public static int SelectedMaterial = -1;
	public static Color light1color = new Color(1.0F,1.0F,1.0F,1.0F);
	public static Color light2color = new Color(0.6F,0.7F,1.0F);
	public static bool GettingMaterial = false;
	public static bool SettingMaterial = false;
	private static Light[] MaterialLights = new Light[2];
	public static int RenderLayer = 11;
	/// <summary>
	/// Each name must resolve through Shader.Find, because Init reads the returned shader's name
	/// straight away; UseableShaders and ShaderNames end up in this order.
	/// </summary>
	private static string[] ShaderList = new string[] {"Diffuse","Specular","Bumped Diffuse","Bumped Specular","Transparent/Diffuse","Transparent/Specular","Transparent/Bumped Diffuse","Transparent/Bumped Specular","Transparent Specular DoubleSided","Self-Illumin/Diffuse","Self-Illumin/Specular","Self-Illumin/Bumped Diffuse","Self-Illumin/Bumped Specular"};
	
	/// <summary>
	/// Needs Init to have run, since EditorScript is only set there.
	/// </summary>
	public static void SyncImages() {
		EditorScript.GetAllMaterials = true;
		EditorScript.SyncDisplay = true;
	}
	
	/// <summary>
	/// The rig is built only while EditorPrefab is null, but the shader loop runs on every call, so
	/// a second call appends the whole shader list again.
	/// </summary>
	public static void Init() {
		if (EditorPrefab == null) {
			EditorPrefab = new GameObject("MaterialEditor");
			// y = -8000 puts the rig far from the scene, and the masks below limit this camera and
			// both lights to layer 11 (1 << 11 = 2048).
			EditorPrefab.transform.position = new Vector3(0.0F,(float)outofscene,0.0F);
			Camera cam = EditorPrefab.AddComponent<Camera>();
			cam.clearFlags = CameraClearFlags.SolidColor;
			// Needs a main camera; its background colour is copied with alpha set to 0, giving a
			// transparent clear.
			Color bg = Camera.main.backgroundColor;
			bg.a = 0.0F;
			cam.backgroundColor = bg;
			cam.cullingMask = 1 << RenderLayer;
			// FOVorSize is read as orthographic size or as field of view in degrees, and only when
			// the rig is first built.
			if (Orthographic) {
				cam.orthographic = true;
				cam.orthographicSize = FOVorSize;
			} else {
				cam.orthographic = false;
				cam.fieldOfView = FOVorSize;
			}
			cam.nearClipPlane = 0.1F;
			cam.farClipPlane = 50.0F;
			cam.depth = -1.0F;
			// A disabled camera does not render on its own each frame.
			cam.enabled = false;
			EditorScript = EditorPrefab.AddComponent<MaterialEditGUI>();
			
			GameObject light1 = new GameObject("MaterialLight1");
			light1.transform.parent = EditorPrefab.transform;
			// With GeometryDistance 1.43 the lights sit at (1.43, 1.43, 0.715) and (-1.43, -1.43,
			// 0.715) relative to the rig, and their range equals that distance.
			light1.transform.localPosition = new Vector3(GeometryDistance,GeometryDistance,GeometryDistance*0.5F);
			MaterialLights[0] = light1.AddComponent<Light>();
			MaterialLights[0].type = LightType.Point;
			MaterialLights[0].color = light1color;
			MaterialLights[0].intensity = 1.0F;
			MaterialLights[0].shadows = LightShadows.Soft;
			MaterialLights[0].range = GeometryDistance;
			MaterialLights[0].cullingMask = 1 << RenderLayer;
			
			GameObject light2 = new GameObject("MaterialLight2");
			light2.transform.parent = EditorPrefab.transform;
			light2.transform.localPosition = new Vector3(-GeometryDistance,-GeometryDistance,GeometryDistance*0.5F);
			MaterialLights[1] = light2.AddComponent<Light>();
			MaterialLights[1].type = LightType.Point;
			MaterialLights[1].color = light2color;
			MaterialLights[1].intensity = 1.0F;
			MaterialLights[1].shadows = LightShadows.Soft;
			MaterialLights[1].range = GeometryDistance;
			MaterialLights[1].cullingMask = 1 << RenderLayer;
		}
		foreach (string shadername in ShaderList) {
			Shader shader = Shader.Find(shadername);
			UseableShaders.Add(shader);
			ShaderNames.Add(new GUIContent(shader.name));
		}
	}
	
	public static void ShowME() {
		if (AssetManager.UserMaterial != null && AssetManager.UserMaterial.Count > 0 && EditorPrefab != null && !Showing) {
			Showing = true;
			EditorScript.ShowMain();
		}
	}
	
	public static void ShowMat() {
		// Beyond ShowME's checks, a material must be selected; GetInitUndo is called before
		// ShowMat opens.
		if (AssetManager.UserMaterial != null && AssetManager.UserMaterial.Count > 0 && EditorPrefab != null && !ShowingMat && SelectedMaterial != -1) {
			ShowingMat = true;
			EditorScript.GetInitUndo();
			EditorScript.ShowMat();
		}
	}
}
