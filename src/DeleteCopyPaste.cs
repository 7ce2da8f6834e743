/*
 * Implements delete, cut, copy and paste for the selected scene objects, along with a bounded
 * undo/redo history. Update polls the keyboard shortcuts and the Toolset menu flags each frame,
 * and it acts on Toolset.Selections. A delete does not destroy anything: it moves the objects
 * under a hidden holder (TheBin), so undo can put them back under their old parents. Each
 * operation that changes the scene ends in RecordUndo. That call snapshots the selection and each
 * object's original parent through GetUndoValues. Undo and Redo replay those entries through
 * SetUndoValues and move them between the two history lists.
 */
using UnityEngine;
using System.Collections.Generic;

public class DeleteCopyPaste : MonoBehaviour {
	/// <summary>
	/// Created inactive in Start, so anything reparented under it is hidden while undo entries
	/// still hold references to it.
	/// </summary>
	private GameObject TheBin;
	/// <summary>
	/// Inactive holder for the latest cut or copy; ClearClipboard replaces it wholesale, so only
	/// one set of copies is ever held.
	/// </summary>
	private GameObject Clipboard;
	/// <summary>
	/// Element 0 is instantiated once per figure on cut or copy, and it must carry a
	/// Clipboard_Figure component.
	/// </summary>
	public GameObject[] TempHolderPrefabs;
	/// <summary>
	/// Element 0 is instantiated once per clipboard figure on paste, and it must carry a Figure
	/// component.
	/// </summary>
	public GameObject[] RestoreHolderPrefabs;
	/// <summary>
	/// 0 records a removal and 1 records a creation or paste; it is assigned right before each
	/// RecordUndo, and GetUndoValues reads it.
	/// </summary>
	private int action;
	/// <summary>
	/// Newest entry is at the end; Undo pops from here and pushes onto redohistory, and Redo does
	/// the reverse.
	/// </summary>
	private List<UndoHistory> undohistory = new List<UndoHistory>();
	private List<UndoHistory> redohistory = new List<UndoHistory>();
	
	/// <summary>
	/// True only during the RecordUndo for a Toolset.Created step, which keeps that object's bundle
	/// name out of AssetManager.UsedAssetBundles.
	/// </summary>
	private bool forceselectonimport;
	
	/// <summary>
	/// Selections and OrigParents are parallel lists: OrigParents[i] is the parent that
	/// Selections[i] had when recorded, and restoring reparents to it.
	/// </summary>
	private class UndoHistory {
		public int action;
		public List<GameObject> Selections = new List<GameObject>();
		public List<Transform> OrigParents = new List<Transform>();
	}
	
	// Use this for initialization
	void Awake () {
		AssetManager.Resetter.Add(this);
	}
	
	void Start () {
		TheBin = new GameObject("DeletedObjects");
		// Deactivating the root hides every object later parented under it.
		TheBin.active = false;
		Clipboard = new GameObject("Clipboard");
		Clipboard.active = false;
	}
	
	/// <summary>
	/// The loop bound is the figure's CPPos length, so all four holder arrays must be at least that
	/// long.
	/// </summary>
	void SetClipFigure(Figure tempfigure, Clipboard_Figure tempscript) {
		tempscript.Gravity = tempfigure.Gravity;
		tempscript.CharacterName = tempfigure.CharacterName;
		tempscript.CharColor = tempfigure.CharColor;
		tempscript.CurrentTexture = tempfigure.CurrentTexture;
		
		for (int t = 0; t < tempfigure.CPPos.Length; t++) {
			tempscript.CPPos[t] = tempfigure.CPPos[t];
			tempscript.CPRot[t] = tempfigure.CPRot[t];
			tempscript.OCPPos[t] = tempfigure.OCPPos[t];
			tempscript.OCPRot[t] = tempfigure.OCPRot[t];
		}
	}
	
	/// <summary>
	/// Mirrors SetClipFigure; the bound again comes from the figure's CPPos, so the holder arrays
	/// must be no shorter.
	/// </summary>
	void GetClipFigure(Figure tempfigure, Clipboard_Figure tempscript) {
		tempfigure.Gravity = tempscript.Gravity;
		tempfigure.CharacterName = tempscript.CharacterName;
		tempfigure.CharColor = tempscript.CharColor;
		tempfigure.CurrentTexture = tempscript.CurrentTexture;
		
		for (int t = 0; t < tempfigure.CPPos.Length; t++) {
			tempfigure.CPPos[t] = tempscript.CPPos[t];
			tempfigure.CPRot[t] = tempscript.CPRot[t];
			tempfigure.OCPPos[t] = tempscript.OCPPos[t];
			tempfigure.OCPRot[t] = tempscript.OCPRot[t];
		}
	}
	
	// Update is called once per frame
	void Update () {
		//create experiment for undo purposes
		if (Toolset.Created == true) {
			// The flag is consumed here so the creation is recorded once, and forceselectonimport
			// is reset straight after the call that reads it.
			Toolset.Created = false;
			action = 1;
			forceselectonimport = true;
			Toolset.DrawingRelease = true;
			RecordUndo();
			forceselectonimport = false;
		}
		//Delete objects
		if ((Input.GetKey(KeyCode.Delete) && GUIUtility.keyboardControl == 0) || Toolset.MenuDelete == true) {
			// Delete counts only when no GUI control has keyboard focus (keyboardControl 0);
			// GetKey repeats while the key is held, but the selection is empty after the first
			// frame.
			if (Toolset.Selections.Count > 0) {
				SanitiseFigures();
				action = 0;
				Toolset.DrawingRelease = true;
				// With action 0 this call performs the deletion itself by moving the objects into
				// TheBin, so the selection must be cleared only afterwards.
				RecordUndo();
				Toolset.Selections.Clear();
				Toolset.SelectionRefresh = true;
			}
			// The menu flag is reset even when nothing is selected, so a menu click never carries
			// into later frames.
			Toolset.MenuDelete = false;
		}
		
		//Cut objects
		if ((Input.GetKey(KeyCode.LeftControl) && Input.GetKeyDown(KeyCode.X)) || (Input.GetKey(KeyCode.LeftApple) && Input.GetKeyDown(KeyCode.X)) || (Application.isEditor && Input.GetKeyDown(KeyCode.F10)) || (Toolset.MenuCut == true)) {
			// Cut is copy followed by a recorded delete, so undoing a cut restores the originals
			// but leaves the clipboard filled.
			if (Toolset.Selections.Count > 0) {
				SanitiseFigures();
				action = 0;
				Toolset.DrawingRelease = true;
				ClearClipboard();
				foreach (GameObject tempObject in Toolset.Selections) {
					GameObject copy;
					// Figures are recognised by name and stored as a holder with copied pose data,
					// not as a full clone.
					if (tempObject.name.Contains("Figure_Prefab")) {
						copy = Instantiate(TempHolderPrefabs[0]) as GameObject;
						copy.name = "Clipboard_Figure_Prefab";
						
						Clipboard_Figure tempscript = copy.GetComponent<Clipboard_Figure>();
						Figure tempfigure = tempObject.GetComponent<Figure>();
						SetClipFigure(tempfigure, tempscript);
					} else {
						copy = Instantiate(tempObject) as GameObject;
					}
					copy.transform.parent = Clipboard.transform;
					copy.transform.position = tempObject.transform.position;
					copy.transform.rotation = tempObject.transform.rotation;
					// A new Clipboard object sits at the origin with unit scale, so writing
					// lossyScale into localScale keeps the copy's world size.
					copy.transform.localScale = tempObject.transform.lossyScale;
					copy.SetActiveRecursively(false);
				}
				RecordUndo();
				
				Toolset.Selections.Clear();
				Toolset.SelectionRefresh = true;
			}
			Toolset.MenuCut = false;
		}
		
		//Copy objects
		if ((Input.GetKey(KeyCode.LeftControl) && Input.GetKeyDown(KeyCode.C)) || (Input.GetKey(KeyCode.LeftApple) && Input.GetKeyDown(KeyCode.C)) || (Application.isEditor && Input.GetKeyDown(KeyCode.F11)) || (Toolset.MenuCopy == true)) {
			if (Toolset.Selections.Count > 0) {
				// Snapshot taken before SanitiseFigures rewrites the selection, so the user's own
				// selection (for example controller handles) is restored afterwards.
				List<GameObject> tempSelections = new List<GameObject>();
				tempSelections.AddRange(Toolset.Selections.ToArray());
				
				SanitiseFigures();
				// Copy records no undo step; action is reassigned before each RecordUndo, so this
				// value is not read.
				action = 0;
				Toolset.DrawingRelease = true;
				ClearClipboard();
				foreach (GameObject tempObject in Toolset.Selections) {
					GameObject copy;
					if (tempObject.name.Contains("Figure_Prefab")) {
						copy = Instantiate(TempHolderPrefabs[0]) as GameObject;
						copy.name = "Clipboard_Figure_Prefab";
						
						Clipboard_Figure tempscript = copy.GetComponent<Clipboard_Figure>();
						Figure tempfigure = tempObject.GetComponent<Figure>();
						SetClipFigure(tempfigure, tempscript);
					} else {
						copy = Instantiate(tempObject) as GameObject;
					}
					copy.transform.parent = Clipboard.transform;
					copy.transform.position = tempObject.transform.position;
					copy.transform.rotation = tempObject.transform.rotation;
					copy.transform.localScale = tempObject.transform.lossyScale;
					copy.SetActiveRecursively(false);
				}
				Toolset.Selections.Clear();
				Toolset.Selections.AddRange(tempSelections.ToArray());
			}
			Toolset.MenuCopy = false;
		}
		
		//Paste objects
		if ((Input.GetKey(KeyCode.LeftControl) && Input.GetKeyDown(KeyCode.V)) || (Input.GetKey(KeyCode.LeftApple) && Input.GetKeyDown(KeyCode.V)) || (Application.isEditor && Input.GetKeyDown(KeyCode.F12)) || (Toolset.MenuPaste == true)) {
			// An empty clipboard still clears the selection and records an empty creation step.
			action = 1;
			Toolset.DrawingRelease = true;
			
			List<GameObject> tempSelections = new List<GameObject>();
			// Every paste instantiates fresh copies, so the same clipboard can be pasted
			// repeatedly.
			foreach (Transform Child in Clipboard.transform) {
				if (Child.gameObject.name.Contains("Clipboard_Figure_Prefab")) {
					// The figure is rebuilt under FileIO.ProjectGO at the holder's world pose,
					// then its Figure fields are loaded from the holder.
					GameObject copy = Instantiate(RestoreHolderPrefabs[0]) as GameObject;
					copy.name = "Figure_Prefab";
					copy.transform.parent = FileIO.ProjectGO.transform;
					copy.transform.position = Child.position;
					copy.transform.rotation = Child.rotation;
					copy.transform.localScale = Child.lossyScale;
					Clipboard_Figure tempscript = Child.gameObject.GetComponent<Clipboard_Figure>();
					Figure tempfigure = copy.GetComponent<Figure>();
					GetClipFigure(tempfigure, tempscript);
					
					// The figure's FController children are selected rather than its root;
					// GetUndoValues maps them back to the figure.
					foreach (Transform FChild in copy.transform) {
						if (FChild.gameObject.tag == "FController") {
							tempSelections.Add(FChild.gameObject);
						}
					}
				} else {
					GameObject copy = Instantiate(Child.gameObject) as GameObject;
					copy.transform.parent = FileIO.ProjectGO.transform;
					copy.SetActiveRecursively(true);
					tempSelections.Add(copy);
				}
			}
			Toolset.Selections.Clear();
			Toolset.Selections.AddRange(tempSelections);
			Toolset.SelectionRefresh = true;
			// Must follow filling Toolset.Selections, because GetUndoValues builds the action 1
			// entry from the current selection.
			RecordUndo();
			Toolset.MenuPaste = false;
		}
	}
	
	/// <summary>
	/// Replaces each FController-tagged selection with its parent, adding each parent once. For
	/// example, two controllers of one figure become a single figure entry.
	/// </summary>
	void SanitiseFigures() {
		int index = 0;
		List<GameObject> tempRemove = new List<GameObject>();
		for (index = 0; index < Toolset.Selections.Count; index++) {
			if (Toolset.Selections[index].tag.Contains("FController")) {
				if (Toolset.Selections.Contains(Toolset.Selections[index].transform.parent.gameObject) == false) {
					Toolset.Selections.Add(Toolset.Selections[index].transform.parent.gameObject);
				}
				tempRemove.Add(Toolset.Selections[index]);
			}
		}
		foreach (GameObject tempO in tempRemove) {
			Toolset.Selections.Remove(tempO);
		}
	}
	
	/// <summary>
	/// Clears both histories and destroys the holders, which takes the parked deleted objects and
	/// the clipboard copies with them; then Start rebuilds empty holders.
	/// </summary>
	public void Reset() {
		undohistory.Clear();
		redohistory.Clear();
		Destroy(TheBin);
		Destroy(Clipboard);
		Start();
	}
	
	/// <summary>
	/// Destroys the previous clipboard together with its copies, and creates a new inactive holder.
	/// </summary>
	public void ClearClipboard() {
		Destroy(Clipboard);
		Clipboard = new GameObject("Clipboard");
		Clipboard.active = false;
	}
	
	/// <summary>
	/// For action 0 this both records and performs the deletion; for action 1 it only records,
	/// because the objects are already in the scene.
	/// </summary>
	UndoHistory GetUndoValues(UndoHistory newundo) {
		newundo.action = action;
		
		//undo for deletion action recording
		if (action == 0) {
			Toolset.ForceSelectObjects.Clear();
			foreach (GameObject tempselection in Toolset.Selections) {
				newundo.Selections.Add(tempselection);
				newundo.OrigParents.Add(tempselection.transform.parent);
				tempselection.transform.parent = TheBin.transform;
				// Stripping "(Clone)" leaves the name as FileIO.ABPrefabName plus a bundle name,
				// so removing the prefix gives the key used in UsedAssetBundles.
				tempselection.name = tempselection.name.Replace("(Clone)",string.Empty).Trim();
				if (tempselection.name.Contains(FileIO.ABPrefabName)) {
					AssetManager.UsedAssetBundles.Remove(tempselection.name.Replace(FileIO.ABPrefabName,string.Empty));
				}
				if (tempselection.name.Contains("Figure_Prefab")) {
					// Figure roots are hidden piecewise: the nameholder is hidden, child renderers
					// are disabled and non-controller rigidbodies are frozen. SetUndoValues
					// restores these same steps in reverse.
					tempselection.GetComponent<Figure>().nameholder.SetActiveRecursively(false);
					foreach (Transform Child in tempselection.transform) {
						if (Child.renderer) {
							Child.renderer.enabled = false;
						}
						if (Child.rigidbody && Child.gameObject.tag != "FController") {
							Child.rigidbody.isKinematic = true;
							Child.rigidbody.detectCollisions = false;
						}
					}
					tempselection.active = false;
				} else {
					tempselection.SetActiveRecursively(false);
				}
			}
			newundo = CheckParentEmpty(newundo);
		} else if (action == 1) { //undo for create or paste object/s action
			foreach (GameObject tempselection in Toolset.Selections) {
				// A controller stands for its figure, which is recorded once with the figure's own
				// parent as its OrigParent.
				if (tempselection.tag.Contains("FController")) {
					if (newundo.Selections.Contains(tempselection.transform.parent.gameObject) == false) {
						newundo.Selections.Add(tempselection.transform.parent.gameObject);
						newundo.OrigParents.Add(tempselection.transform.parent.gameObject.transform.parent);
					}
				} else {
					newundo.Selections.Add(tempselection);
					newundo.OrigParents.Add(tempselection.transform.parent);
				}
				tempselection.name = tempselection.name.Replace("(Clone)",string.Empty).Trim();
				if (tempselection.name.Contains(FileIO.ABPrefabName) && forceselectonimport == false) {
					AssetManager.UsedAssetBundles.Add(tempselection.name.Replace(FileIO.ABPrefabName,string.Empty));
				}
				
			}
			Toolset.SelectionRefresh = true;
		}
		return newundo;
	}
	
	/// <summary>
	/// Also parks any recorded parent left childless, other than the project root, when it has only
	/// a Transform. The loop re-reads Count, so appended parents are checked too: deleting G's only
	/// child, where G is H's only child, parks G and then H.
	/// </summary>
	UndoHistory CheckParentEmpty(UndoHistory currenthist) {
		//Deletion action recording - when deleting just objects from figures
		for (int t=0;t<currenthist.OrigParents.Count;t++) {
			if (currenthist.OrigParents[t].childCount == 0 && currenthist.OrigParents[t].gameObject != FileIO.ProjectGO) { //if not project, has no child objects, check number of compoments
					Component[] components = currenthist.OrigParents[t].gameObject.GetComponents<Component>();
					if (components.Length < 2) { //has only Transform component so delete anyway and add to undo list
						Debug.Log(currenthist.OrigParents[t].gameObject.name + " : has " + components.Length + " components so deleting also");
						currenthist.Selections.Add(currenthist.OrigParents[t].gameObject);
						currenthist.OrigParents.Add(currenthist.OrigParents[t].parent);
						currenthist.OrigParents[t].parent = TheBin.transform;
						currenthist.OrigParents[t].gameObject.SetActiveRecursively(false);
					}
			}
		}
		return currenthist;
	}
	
	/// <summary>
	/// Redo of a delete and undo of a create share the parking steps, while redo of a create and
	/// undo of a delete share the restoring steps. Only restored objects that have a Renderer are
	/// selected again.
	/// </summary>
	UndoHistory SetUndoValues(UndoHistory restoreundo, bool isredo) {
		
		if (isredo) {
			if (restoreundo.action == 0) { //delete objects
				foreach (GameObject tempselection in restoreundo.Selections) {
					tempselection.transform.parent = TheBin.transform;
					if (tempselection.name.Contains(FileIO.ABPrefabName)) {
						tempselection.name = tempselection.name.Replace("(Clone)",string.Empty).Trim();
						AssetManager.UsedAssetBundles.Remove(tempselection.name.Replace(FileIO.ABPrefabName,string.Empty));
					}
					if (tempselection.name.Contains("Figure_Prefab")) {
						tempselection.GetComponent<Figure>().nameholder.SetActiveRecursively(false);
						foreach (Transform Child in tempselection.transform) {
							if (Child.renderer) {
								Child.renderer.enabled = false;
							}
							if (Child.rigidbody && Child.gameObject.tag != "FController") {
								Child.rigidbody.isKinematic = true;
								Child.rigidbody.detectCollisions = false;
							}
						}
						tempselection.active = false;
					} else {
						tempselection.SetActiveRecursively(false);
					}
				}
				restoreundo = CheckParentEmpty(restoreundo);
				Toolset.Selections.Clear();
				
			} else if (restoreundo.action == 1) { //create and paste
				Toolset.Selections.Clear();
				// Runs backwards, so parents appended by CheckParentEmpty are reparented before
				// the children that were recorded earlier.
				for (int t=restoreundo.Selections.Count-1;t>-1;t--) {
					restoreundo.Selections[t].transform.parent = restoreundo.OrigParents[t];
					if (restoreundo.Selections[t].name.Contains(FileIO.ABPrefabName)) {
						restoreundo.Selections[t].name = restoreundo.Selections[t].name.Replace("(Clone)",string.Empty).Trim();
						AssetManager.UsedAssetBundles.Add(restoreundo.Selections[t].name.Replace(FileIO.ABPrefabName,string.Empty));
					}
					if (restoreundo.Selections[t].name.Contains("Figure_Prefab")) {
						restoreundo.Selections[t].GetComponent<Figure>().nameholder.SetActiveRecursively(true);
						foreach (Transform Child in restoreundo.Selections[t].transform) {
							if (Child.renderer) {
								Child.renderer.enabled = true;
							}
							if (Child.rigidbody && Child.gameObject.tag != "FController") {
								Child.rigidbody.isKinematic = false;
								Child.rigidbody.detectCollisions = true;
							}
						}
						restoreundo.Selections[t].active = true;
					} else {
						restoreundo.Selections[t].SetActiveRecursively(true);
					}
					if (restoreundo.Selections[t].GetComponent<Renderer>() != null) {
						Toolset.Selections.Add(restoreundo.Selections[t]);
					}
				}
			}
		} else {
			if (restoreundo.action == 0) { //undo delete objects
				Toolset.Selections.Clear();
				// Backwards for the same reason as in the redo branch: emptied parents come back
				// before their children are placed under them.
				for (int t=restoreundo.Selections.Count-1;t>-1;t--) {
					restoreundo.Selections[t].transform.parent = restoreundo.OrigParents[t];
					if (restoreundo.Selections[t].name.Contains(FileIO.ABPrefabName)) {
						restoreundo.Selections[t].name = restoreundo.Selections[t].name.Replace("(Clone)",string.Empty).Trim();
						AssetManager.UsedAssetBundles.Add(restoreundo.Selections[t].name.Replace(FileIO.ABPrefabName,string.Empty));
					}
					if (restoreundo.Selections[t].name.Contains("Figure_Prefab")) {
						restoreundo.Selections[t].GetComponent<Figure>().nameholder.SetActiveRecursively(true);
						foreach (Transform Child in restoreundo.Selections[t].transform) {
							if (Child.renderer) {
								Child.renderer.enabled = true;
							}
							if (Child.rigidbody && Child.gameObject.tag != "FController") {
								Child.rigidbody.isKinematic = false;
								Child.rigidbody.detectCollisions = true;
							}
						}
						restoreundo.Selections[t].active = true;
					} else {
						restoreundo.Selections[t].SetActiveRecursively(true);
					}
					if (restoreundo.Selections[t].GetComponent<Renderer>() != null) {
						Toolset.Selections.Add(restoreundo.Selections[t]);
					}
				}
			} else if (restoreundo.action == 1) { //undo create and paste
				foreach (GameObject tempselection in restoreundo.Selections) {
					tempselection.transform.parent = TheBin.transform;
					if (tempselection.name.Contains(FileIO.ABPrefabName)) {
						tempselection.name = tempselection.name.Replace("(Clone)",string.Empty).Trim();
						AssetManager.UsedAssetBundles.Remove(tempselection.name.Replace(FileIO.ABPrefabName,string.Empty));
					}
					if (tempselection.name.Contains("Figure_Prefab")) {
						tempselection.GetComponent<Figure>().nameholder.SetActiveRecursively(false);
						foreach (Transform Child in tempselection.transform) {
							if (Child.renderer) {
								Child.renderer.enabled = false;
							}
							if (Child.rigidbody && Child.gameObject.tag != "FController") {
								Child.rigidbody.isKinematic = true;
								Child.rigidbody.detectCollisions = false;
							}
						}
						tempselection.active = false;
					} else {
						tempselection.SetActiveRecursively(false);
					}
				}
				restoreundo = CheckParentEmpty(restoreundo);
				Toolset.Selections.Clear();
			}
		}
		Toolset.SelectionRefresh = true;
		return restoreundo;
	}
	
	public void RecordUndo() {
		// Recording a new step makes the redo list stale. An undone create or paste holds the
		// only reference to its objects parked in TheBin, so they are destroyed with the entry.
		foreach (UndoHistory stale in redohistory) {
			if (stale.action == 1) {
				foreach (GameObject go in stale.Selections) {
					Destroy(go);
				}
			}
		}
		redohistory.Clear();
		// Trimmed before the new entry is added, so the new step itself is never a candidate for
		// removal.
		RemoveUndo();
		UndoHistory newundo = new UndoHistory();
		newundo = GetUndoValues(newundo);
		undohistory.Add(newundo);
		UndoClass.UndoRegister(this);
	}
	
	/// <summary>
	/// Only the oldest Count - UndoLength entries are candidates, and creation entries among them
	/// are kept because their objects live in the scene. With UndoLength 3 and 4 entries, only
	/// index 0 is checked.
	/// </summary>
	public void RemoveUndo() {
		if (undohistory.Count >= UndoClass.UndoLength) {
			List<int> RemoveFrom = new List<int>();
			int removecount = undohistory.Count - UndoClass.UndoLength;
			for (int index=0;index<removecount;index++) {
				if (undohistory[index].action!=1) { 
					RemoveFrom.Add(index);
				}
			}
			// Removing from the highest index first keeps the lower stored indices valid.
			RemoveFrom.Reverse();
			
			foreach (int removeindex in RemoveFrom) {
				for (int x = 0; x < undohistory[removeindex].Selections.Count; x++) {
					// These are deletion entries whose objects are parked in TheBin, so destroying
					// them frees the objects for good.
					Destroy(undohistory[removeindex].Selections[x]);
				}
				undohistory.RemoveAt(removeindex);
			}
		}
	}
	
	/// <summary>
	/// Reverses the newest entry and moves it to the redo list; with an empty history it does
	/// nothing.
	/// </summary>
	public void Undo() {
		if (undohistory.Count > 0) {
			UndoHistory undovalues = undohistory[undohistory.Count - 1];
			undovalues = SetUndoValues(undovalues, false);
			redohistory.Add(undohistory[undohistory.Count - 1]);
			undohistory.RemoveAt(undohistory.Count - 1);
		}
	}
	
	/// <summary>
	/// Reapplies the most recently undone entry and returns it to the undo list; with nothing to
	/// redo it does nothing.
	/// </summary>
	public void Redo() {
		if (redohistory.Count > 0) {
			UndoHistory undovalues = redohistory[redohistory.Count - 1];
			undovalues = SetUndoValues(undovalues, true);
			undohistory.Add(redohistory[redohistory.Count - 1]);
			redohistory.RemoveAt(redohistory.Count - 1);
		}
	}
}
