/*
 * Loads an asset bundle from a local path or URL at start, optionally instantiates its main asset
 * beside this object, and reports the outcome to FileIO before destroying its own GameObject.
 * Mesh-bearing objects found there become FileIO's last loaded models.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class AssetBundleLoad : MonoBehaviour
{
	public string BundlePath;
	public bool InstantiateGO = true;
	
	void Start()
	{
		
		// With an empty path nothing loads and this object is never destroyed.
		if(BundlePath!=string.Empty)
		{
			
			if(!BundlePath.Contains("http://") && !BundlePath.Contains("https://"))
			{
				BundlePath = "file://" + BundlePath;
			}
			
			StartCoroutine(LoadBundle());
		}
	}
	
	public IEnumerator LoadBundle()
	{
		WWW loader = new WWW(BundlePath);
		yield return loader;
		
		if(loader.error!=null)
		{
			Debug.Log("Issue Loading Model From Library");
			FileIO.Loaded(false);
		}
		else
		{
			loader.assetBundle.LoadAll();

			List<GameObject> SceneModels = new List<GameObject>();

			if(InstantiateGO)
			{
				GameObject PrefabGO = Instantiate(loader.assetBundle.mainAsset) as GameObject;
				PrefabGO.transform.parent = transform.parent;
				PrefabGO.name = PrefabGO.name.Replace("(Clone)", string.Empty);
				PrefabGO.name = PrefabGO.name + FileIO.ABPrefabName;
				
				if(PrefabGO.GetComponent<MeshFilter>()!=null)
				{
					SceneModels.Add(PrefabGO);
				}
				
				// Only direct children are checked, not deeper descendants.
				foreach(Transform child in PrefabGO.transform)
				{
					if(child.GetComponent<MeshFilter>()!=null)
					{
						SceneModels.Add(child.gameObject);
					}
				}

				if(SceneModels.Count>0)
				{
					FileIO.LastLoaded = SceneModels.ToArray();
				}
			}

			// Passing false keeps the instantiated objects alive while freeing the bundle.
			loader.assetBundle.Unload(false);
			FileIO.Loaded(true);
			FileIO.RegisterLoadedAsset(System.IO.Path.GetFileNameWithoutExtension(BundlePath));
			
			if(InstantiateGO && SceneModels.Count>0)
			{
				FileIO.AllUniqueAssetsToManager(SceneModels.ToArray(),true);
			}

			Resources.UnloadUnusedAssets();
		}
		
		
		// Runs after both success and failure, so each loader is used once.
		Destroy(gameObject);
	}
}
