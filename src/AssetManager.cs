using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// The assets of the open project held in memory, the library bundles it uses, and the scripts
/// that register in Awake to be reset with it.
/// </summary>
public static class AssetManager {
	public static List<Material> UserMaterial = new List<Material>();
	public static List<Mesh> UserMesh = new List<Mesh>();
	public static List<Texture2D> UserTexture = new List<Texture2D>();
	public static List<Texture2D> Gobos = new List<Texture2D>();
	public static List<GameObject> ProjectPrefabs = new List<GameObject>();
	public static List<string> UsedAssetBundles = new List<string>();
	public static List<MonoBehaviour> Resetter = new List<MonoBehaviour>();
	public static Texture2D CurrentImageToSave;
	
	/// <summary>
	/// Empties the lists, frees the pending snapshot image (the only asset made for this class) and
	/// calls Reset() on every registered script still alive. The listed assets are not destroyed:
	/// the prefabs' own materials are among them (DrawObject.Reset registers them again).
	/// </summary>
	public static void CleanUp() {
		UserMaterial.Clear();
		UserMesh.Clear();
		UserTexture.Clear();
		Gobos.Clear();
		ProjectPrefabs.Clear();
		UsedAssetBundles.Clear();
		if (CurrentImageToSave != null) {
			Object.Destroy(CurrentImageToSave);
		}
		CurrentImageToSave = null;
		foreach (MonoBehaviour script in Resetter.ToArray()) {
			if (script != null && script.GetType().GetMethod("Reset", System.Type.EmptyTypes) != null) {
				script.GetType().GetMethod("Reset", System.Type.EmptyTypes).Invoke(script, null);
			}
		}
	}
}
