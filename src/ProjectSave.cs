using System.IO;
using System.Xml;
using System.Xml.Serialization;
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;
using System.Text;

public class ProjectSave : MonoBehaviour
{
	
	public string PrjPath;
	public string wwwPath;
	public float runtime;
	public float tfdtime;
	
	private XmlDocument xdoc;
	private XmlElement xdocElement;
	
	private GameObject projectgo;
	
	private StringBuilder ProjectHeader;
	private StringBuilder SceneHeirarchy;
	private StringBuilder ProjectEnd;
	
	private List<GoList> _goList;
	
	private DialogueBox.Dialogue dialogue = new DialogueBox.Dialogue();
	
	private void Start()
	{
		dialogue.Message("Saving Project...",200,40,true);
		// An empty path reports a failed save, closes the dialogue and destroys this object
		// without starting the coroutine.
		if (PrjPath != string.Empty)
		{
			if (!PrjPath.Contains("http://"))
				wwwPath = "file://" + PrjPath;
			else
			{
				//don't think we actually want to support http
			}
				
			StartCoroutine(SaveProject(wwwPath));
		}
		else
		{
			FileIO.Saved(false);
			
			dialogue.Disappear();
			
			Destroy(this);
			Destroy(this.gameObject);
		}
	}
	
	public  IEnumerator SaveProject(string path)
	{
		WWW loader = new WWW(path);
		
	  	// Waits until WWW has finished reading the existing project file; its text is the base
	  	// that the save updates.
	  	yield return loader;
	
		runtime = Time.timeScale;
		tfdtime = Time.fixedDeltaTime;
		// Time is frozen while the save runs so physics and scripts don't move the scene mid-save;
		// the old values are kept in runtime and tfdtime and put back at the end.
		Time.timeScale = 0.0f;
		Time.fixedDeltaTime = 0f;
		
		if(loader.error != null)
		{
		   Debug.Log("File Not Found");
		   FileIO.Saved(false);
		    Time.timeScale = runtime;
			Time.fixedDeltaTime = tfdtime;
	   } 
		else 
		{
			projectgo = FileIO.ProjectGO;
			
			// initialise xml doc
			xdoc = new XmlDocument();
			xdoc.LoadXml(loader.text);
			
			// Takes the first element with the main body tag; every section below is read from and
			// added under it.
			xdocElement = xdoc.GetElementsByTagName(FileIO.projectXMLmainbodytag)[0]as XmlElement;
			
			AlterProjectHeader();
			
			// Must run before GetObjectData, which walks the _goList this step fills.
			GetSceneGraph();
			
			//does scene graph, scene materials... etc
			GetObjectData();

			RemoveUnusedMeshMat();
			// Must run after RemoveUnusedMeshMat so that materials dropped from
			// AssetManager.UserMaterial are not written back.
			GetMaterialData();

			// Runs after GetMaterialData so texture references inside the freshly written
			// materials count as used.
			RemoveUnusedTextures();
			GetLibAssetData();
			
			// Runs only when the project file could be read; the error branch reports false
			// instead. A file that could not be written reports false too.
			FileIO.Saved(WriteXml());
		}
		
		Time.timeScale = runtime;
		Time.fixedDeltaTime = tfdtime;
		
		dialogue.Disappear();
		
		Destroy(this);
		Destroy(this.gameObject);
		
	}
	
	// STEP 1 - ALTER PROJECT HEADER - SAVE DATE ETC
	
	private void AlterProjectHeader()
	{
		if(((XmlNode)xdocElement["Project_Info"])["Project_LastEdit"] != null)
		{
			((XmlNode)xdocElement["Project_Info"])["Project_LastEdit"].InnerText = DateTime.Now.ToString();
		}
		else
		{
			XmlElement newxmlheader  = xdoc.CreateElement("Project_LastEdit");
			// DateTime.Now.ToString() uses the current culture, so the date format depends on the
			// machine.
			newxmlheader.InnerText = DateTime.Now.ToString();
			((XmlNode)xdocElement["Project_Info"]).AppendChild(newxmlheader);
		}
		
		if(FileIO.Versioning)
		{
			//will save file version, this will be used in the future to upgrade project files if the app's internal structure changes
			if(((XmlNode)xdocElement["Project_Info"])["AppVersion"] != null)
			{
				((XmlNode)xdocElement["Project_Info"])["AppVersion"].InnerText = FileIO.AppVersion.ToString();
			}
			else
			{
				XmlElement newxmlheader  = xdoc.CreateElement("AppVersion");
				newxmlheader.InnerText = FileIO.AppVersion.ToString();
				((XmlNode)xdocElement["Project_Info"]).AppendChild(newxmlheader);
			}
		}
		
		//only if we are using it
		if (FileIO.useLibAssetBundles && FileIO.currentlibraryversion != 0f)
		{
			if(((XmlNode)xdocElement["Project_Info"])["AssetLibVersion"] != null)
			{
				((XmlNode)xdocElement["Project_Info"])["AssetLibVersion"].InnerText = FileIO.currentlibraryversion.ToString();
			}
			else
			{
				XmlElement newxmlheader  = xdoc.CreateElement("AssetLibVersion");
				newxmlheader.InnerText = FileIO.currentlibraryversion.ToString();
				((XmlNode)xdocElement["Project_Info"]).AppendChild(newxmlheader);
			}
		}

		if(((XmlNode)xdocElement["Project_Info"])["BGColor"] != null)
		{
			((XmlNode)xdocElement["Project_Info"])["BGColor"].InnerText = Toolset.BGColor.r
				+ ":" + Toolset.BGColor.g +  ":"
				+ Toolset.BGColor.b + ":" + Toolset.BGColor.a;
		}
		else
		{
			XmlElement newxmlheader  = xdoc.CreateElement("BGColor");
			newxmlheader.InnerText = Toolset.BGColor.r
				+ ":" + Toolset.BGColor.g +  ":"
				+ Toolset.BGColor.b + ":" + Toolset.BGColor.a;
			((XmlNode)xdocElement["Project_Info"]).AppendChild(newxmlheader);
		}
		
		if(((XmlNode)xdocElement["Project_Info"])["ACColor"] != null)
		{
			((XmlNode)xdocElement["Project_Info"])["ACColor"].InnerText = Toolset.AmbientColor.r
				+ ":" + Toolset.AmbientColor.g +  ":"
				+ Toolset.AmbientColor.b + ":" + Toolset.AmbientColor.a;
		}
		else
		{
			XmlElement newxmlheader  = xdoc.CreateElement("ACColor");
			newxmlheader.InnerText = Toolset.AmbientColor.r
				+ ":" + Toolset.AmbientColor.g +  ":"
				+ Toolset.AmbientColor.b + ":" + Toolset.AmbientColor.a;
			((XmlNode)xdocElement["Project_Info"]).AppendChild(newxmlheader);
		}
	}
	
	

	// STEP 2 - GET A LIST OF ALL GAMEOBJECTS AND CREATE AN XML REPRESENTATION OF IT, USING IDS AND NAMES
	
	private void GetSceneGraph()
	{
		_goList = new List<GoList>();
		SceneHeirarchy = new StringBuilder();
		
		foreach(Transform child in projectgo.transform)
		{
			TraverseScene(child.gameObject);
		}
		
		System.Xml.XmlDocumentFragment objectfragment = xdoc.CreateDocumentFragment();
		// The built string is parsed as XML here, so every start tag appended in TraverseScene
		// needs its end tag, and the names and tags in it are escaped.
		objectfragment.InnerXml = SceneHeirarchy.ToString();
		
		// replace old scene heirarchy or create new
		if (((XmlNode)xdocElement["Scene_Heirarchy"])!=null)
		{
			// RemoveAll clears child nodes and attributes before the new fragment is added.
			xdocElement["Scene_Heirarchy"].RemoveAll();
			((XmlNode)xdocElement["Scene_Heirarchy"]).AppendChild(objectfragment);
		}
		else
		{
			XmlElement section = xdoc.CreateElement("Scene_Heirarchy");
			section.AppendChild(objectfragment);
			xdocElement.AppendChild(section);
		}
	}
	
	// fills scenemhrg <GameObject> ToString with links to later on fill
	// blank go with property values, stores a string("<GameObject>" + gameobejctname + "</GameObject> )
	// in a stringbuilder, as well as storing the gameobject and its unique ID in a gotlist<>
	// the ID is used instead of the name to stop objects links getting mixed up due to duplicate names in the scene
	
	private void TraverseScene(GameObject Cgo)
	{
		//using this is a bit slower then +=, however it is not that slow, its very important on this string we dont mix up the start/end tags
		
		SceneHeirarchy.Append("<GameObject>");
		
		GoList go = new GoList();
		go.Go = Cgo;
		go.Name = Cgo.name;
		// The instance ID, not the name, links a GameObject entry to its Object_Data, because
		// names can repeat in the scene. Instance IDs only hold for the current session.
		go.Id = Cgo.GetInstanceID();
		
		SceneHeirarchy.Append("<GOName>" + ComponentXml.EscapeXML(go.Name) + "</GOName>");
		SceneHeirarchy.Append("<GOID>" + go.Id + "</GOID>");	
		SceneHeirarchy.Append("<Active>" + Cgo.active + "</Active>");
		SceneHeirarchy.Append("<Layer>" + Cgo.layer + "</Layer>");
		SceneHeirarchy.Append("<GOTag>" + ComponentXml.EscapeXML(Cgo.tag) + "</GOTag>");
		
		_goList.Add(go);
		
		// An object whose name contains the prefab name is recorded itself, but its children are
		// not visited, so they get no entries of their own.
		if(! Cgo.name.Contains(FileIO.GOPrefabName))
		foreach(Transform child in Cgo.transform)
		{
			TraverseScene(child.gameObject);
		}
		
		SceneHeirarchy.Append("</GameObject>");
		
	}
	
	
	// STEP 3- LOOP THROUGH THE GOLIST... GET THE GAMEOBJECT FROM THE SCENE, AND SERIALIZE ALL THE COMPONENTS!
	// USING REFLECTION - SEE COMPONENT XML CLASS
	
	private void GetObjectData()
	{
		StringBuilder sb = new StringBuilder();
		
		// Object_Data entries follow the same depth-first order as the hierarchy.
		foreach(GoList golist in _goList)
		{
			GameObject go = golist.Go;
			
			sb.Append("<Object_Data>");
			
			sb.Append("<GOID>" + go.GetInstanceID() + "</GOID>");
			
			//this function call will serialize all the components attached to a gameobject - or get serialized using reflection
			sb.Append(ComponentXml.ComponentsToXML(go));
			
			sb.Append("</Object_Data>");
		}
		
		System.Xml.XmlDocumentFragment objectfragment = xdoc.CreateDocumentFragment();
		objectfragment.InnerXml = sb.ToString();
		
		if (((XmlNode)xdocElement["GameObject_Data"])!=null)
		{
			xdocElement["GameObject_Data"].RemoveAll();
			((XmlNode)xdocElement["GameObject_Data"]).AppendChild(objectfragment);
		}
		else
		{
			XmlElement section = xdoc.CreateElement("GameObject_Data");
			section.AppendChild(objectfragment);
			xdocElement.AppendChild(section);
		}
		
	}
	
	
	
	// STEP 5  CHECK XML TO SEE WHICH MESHES WE NEED TO UPDATE SAVE OUT PROJECT MESH FILES
	//
	
	//loop through the projects (not all project meshes in database, but all meshes in the xml doc currently)and add instance of the
	//mesh to dictionary, on the second pass it will be added to the Found(Dictionary<>) if there is a match with the mesh file0s name
	//what this means is that those already on the dictionary which were loaded in, but then not used in the project will not pass, and be deleted
	
	//this method will only delete the meshes that were loaded into memory, leaving any meshes that were in the project files, but not present on the load
	//unafected, as they should not pass the criteria in this if statment, thus not being deleted
	
	
	
	private void RemoveUnusedMeshMat()
	{
		// Meshes are pruned when the delete option is on or when the project is closing; materials
		// and textures below need the option itself.
		if (FileIO.DeleteUnusedResourcesOnSave || FileIO.ClosingProject)
		{
			Dictionary<string,int> Found = new Dictionary<string, int>(); 
			
			// A mesh counts as used if any UnityEngine.Mesh node's inner XML equals its name; the
			// counts are kept but only presence is checked.
			foreach (XmlNode node in xdoc.GetElementsByTagName("UnityEngine.Mesh"))
			{
				if(! Found.ContainsKey(node.InnerXml))
				{
					Found.Add(node.InnerXml,1);
				}
				else
					Found[node.InnerXml]++;	
			}
			
			foreach (Mesh mesh in AssetManager.UserMesh)
			{
				if (!Found.ContainsKey(mesh.name))
				{
					Debug.Log("Deleting Mesh - " + mesh.name + " , as not referenced");
					FileIO.DeleteMeshFromProject(mesh.name);
				}
			}
		}
		
		
		//remove materials if DeleteUnusedResourcesOnSave is true
		
		if(FileIO.DeleteUnusedResourcesOnSave)
		{
			Dictionary<string,int> Found = new Dictionary<string, int>(); 
			
			foreach (XmlNode node in xdoc.GetElementsByTagName("UnityEngine.Material"))
			{
				if(! Found.ContainsKey(node.InnerXml))
				{
					Found.Add(node.InnerXml,1);
				}
				else
					Found[node.InnerXml]++;	
			}
			
			// Unused materials are collected first and removed afterwards, since removing from the
			// collection while iterating it would throw.
			List<Material>remove = new List<Material>();
			
			foreach (Material mat in AssetManager.UserMaterial)
			{
				if (!Found.ContainsKey(mat.name))
				{
					remove.Add(mat);
				}
			}
			
			foreach(Material mat in remove)
			{
				Debug.Log("Deleting Material - " + mat.name + " , as not referenced");
				AssetManager.UserMaterial.Remove(mat);
			}
		}
	}
	
	
	
	
	
	// STEP 6  GET A LIST OF MATERIALS USED IN THE SCENE, AND SERIALIZE THEM TO XML
	
	private void GetMaterialData()
	{
		StringBuilder sb = new StringBuilder();
		
		foreach(Material mat in AssetManager.UserMaterial)
		{
			sb.Append("<Material>");
			
			//this function call will serialize the material
			sb.Append(ComponentXml.MaterialToXml(mat));
	
			sb.Append("</Material>");
		 
		}
		
		System.Xml.XmlDocumentFragment objectfragment = xdoc.CreateDocumentFragment();
		objectfragment.InnerXml = sb.ToString();
		
		if (((XmlNode)xdocElement["Material_Data"])!=null)
		{
			xdocElement["Material_Data"].RemoveAll();
			((XmlNode)xdocElement["Material_Data"]).AppendChild(objectfragment);
		}
		else
		{
			XmlElement section = xdoc.CreateElement("Material_Data");
			section.AppendChild(objectfragment);
			xdocElement.AppendChild(section);
		}
	}
	
	
	
	// STEP 7  CHECK XML TO SEE WHICH TEXTURES WE NEED TO UPDATE SAVE OUT PROJECT TEXTURE FILES
	//
	
	private void RemoveUnusedTextures()
	{
		if (FileIO.DeleteUnusedResourcesOnSave)
		{
			Dictionary<string,int> Found = new Dictionary<string, int>(); 
			
			foreach (XmlNode node in xdoc.GetElementsByTagName("UnityEngine.Texture2D"))
			{
				if(! Found.ContainsKey(node.InnerXml))
				{
					Found.Add(node.InnerXml,1);
				}
				else
					Found[node.InnerXml]++;	
			}
			
			foreach (Texture2D texture in AssetManager.UserTexture)
			{
				if (!Found.ContainsKey(texture.name))
				{
					Debug.Log("Deleting Texture - " + texture.name + " , as not referenced");
					FileIO.DeleteTextureFromProject(texture.name);
				}
			}
		}
	}
	
	//STEP 8 - GET THE LIST OF LIB MODELS USED
	private void GetLibAssetData()
	{
		StringBuilder sb = new StringBuilder();
		
		// Each library asset name used by the scene becomes one AssetName entry, replacing the old
		// list.
		foreach(string str in AssetManager.UsedAssetBundles)
		{
			sb.Append("<AssetName>");
			sb.Append(ComponentXml.EscapeXML(str));
			sb.Append("</AssetName>");
		}
		
		System.Xml.XmlDocumentFragment objectfragment = xdoc.CreateDocumentFragment();
		objectfragment.InnerXml = sb.ToString();
		
		if (((XmlNode)xdocElement["LibAsset_Data"])!=null)
		{
			((XmlNode)xdocElement["LibAsset_Data"]).RemoveAll();
			((XmlNode)xdocElement["LibAsset_Data"]).AppendChild(objectfragment);
		}
		else
		{
			XmlElement section = xdoc.CreateElement("LibAsset_Data");
			section.AppendChild(objectfragment);
			xdocElement.AppendChild(section);
		}
		
	}
	
	
	// WRITE OUT THE XML TO A FILE!
	
	private bool WriteXml()
	{
		try
		{
			using(StreamWriter sw = new StreamWriter(PrjPath)) 
			{
			 	xdoc.Save(sw);
				sw.Close();
				
			}
			
		}
		catch
		{
			Debug.Log("error writing project");
			return false;
		}
		return true;
	}
	
	/// <summary>
	/// One visited scene object with the name and instance ID recorded for it.
	/// </summary>
	private class GoList
	{
		public GameObject Go;
		public string Name;
		public int Id;
	}
	
	
}
