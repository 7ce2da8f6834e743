/*
 * Keeps the shared selection list in Toolset in step with double clicks, scripted select requests
 * and refresh flags. It draws corner brackets around each selected object and the whole group, and
 * keeps its own selection undo history. Update changes Toolset.Selections, then calls
 * CalculateBBoxGizmos to rebuild the bracket points and the summary transform, RecordUndo to push
 * a snapshot, and ShowHideInfo to notify project objects. OnPostRender draws whatever the last
 * CalculateBBoxGizmos call built. Undo and Redo move snapshots between two stacks and restore them
 * through SetUndoValues.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class ObjectSelector : MonoBehaviour {
	
	// Private
	class Hitsort { public GameObject GO; public float Dist; };
	
	/// <summary>
	/// Line endpoints for the per-object brackets: 48 per selected object, from 8 corners with 3
	/// segments of 2 ends each.
	/// </summary>
	private List<Vector3> Points = new List<Vector3>();
	/// <summary>
	/// World bounds of each selected renderer in selection order, merged to build the group box.
	/// </summary>
	private List<Bounds> GBounds = new List<Bounds>();
	
	/// <summary>
	/// Endpoints of the group bracket; empty unless more than one object is selected.
	/// </summary>
	private List<Vector3> GroupPoints = new List<Vector3>();
	
	// Public
	public Material HighlightMaterial;
	public Material SelectedMaterial;
	public Material GroupMaterial;
	
	/// <summary>
	/// Snapshot of the selection and its summary transform; Selections holds references to the same
	/// scene objects.
	/// </summary>
	class UndoHistory { 
		public bool SelectionExists;
		public Vector3 SelectionPosition;
		public Quaternion SelectionRotation;
		public Vector3 SelectionScale;
		public List<GameObject> Selections = new List<GameObject>();
	};
	
	/// <summary>
	/// The last undo entry is the current state; Undo restores the one before it and moves the last
	/// onto redohistory.
	/// </summary>
	List<UndoHistory> undohistory = new List<UndoHistory>();
	List<UndoHistory> redohistory = new List<UndoHistory>();
	
	/// <summary>
	/// Time of the last mouse release that could start a double click, shared by the left and right
	/// buttons; set to -1 after a double click so the next click starts a new pair.
	/// </summary>
	private float doubleClickStart = 0.0f;
	
	private bool AddSelection = false;
	private bool SubtractSelection = false;
	
	private void Awake () {
		AssetManager.Resetter.Add(this);
	}
	
	/// <summary>
	/// Empties the shared undo lists and this component's own stacks; the selection itself is
	/// cleared on a later Update through the SelectionRefreshClear flag.
	/// </summary>
	public void Reset () {
		UndoClass.UndoList.Clear();
		UndoClass.RedoList.Clear();
		Toolset.SelectionRefreshClear = true;
		undohistory.Clear();
		redohistory.Clear();
	}
	
	private void Start () {
		Toolset.SelectionExists = false;
	}
	
	private void Update () {
		
		// Nothing runs while walking, so flags raised meanwhile wait until walking ends.
		if(!Toolset.walking){  // State of Controller
			
			// While the mouse is locked only the two refresh flags are handled; clicks, silent
			// selects and forced selects wait.
			if(!(FGUI.LOCKMOUSE)){
				
				// The first qualifying release only stamps the time; a second one within
				// DoubleClickSpd performs the selection.
				if(Input.GetMouseButtonUp(0) && !Toolset.TransformDragging && !Toolset.Drawing && !Toolset.ControlCube && !Toolset.OverPanel){
					
					if(Time.time - doubleClickStart < Toolset.DoubleClickSpd){
						
						// Alt means subtract and Ctrl means add; with both held the add branch
						// wins because it is tested first.
						if(Input.GetKey(KeyCode.LeftAlt) || Input.GetKey(KeyCode.RightAlt)){
							SubtractSelection = true;
						}else{
							SubtractSelection = false;
						}
						if(Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl)){
							AddSelection = true;
						}else{
							AddSelection = false;
						}
						
						// RaycastAll returns hits in no set order, which is why they are sorted by
						// distance below.
						RaycastHit[] hits = Physics.RaycastAll(camera.ScreenPointToRay(Input.mousePosition), Mathf.Infinity); // Get all
						
						List<Hitsort> SortedHits = new List<Hitsort>();
						
						if(hits.Length > 0){
							foreach(RaycastHit hit in hits){
								if(hit.transform.IsChildOf(FileIO.ProjectGO.transform)){ // Limit so it doesn't select project folder objects
									if(!hit.transform.gameObject.tag.Contains("Figure")){  // limit on figures
										
										Hitsort temp = new Hitsort();
										
										temp.GO = hit.collider.gameObject;
										temp.Dist = hit.distance;
										
										SortedHits.Add(temp);
									}
								}
							}
							
							if(SortedHits.Count > 0){
								
								// sort by closest
								SortedHits.Sort(delegate(Hitsort item1, Hitsort item2){ return item1.Dist.CompareTo(item2.Dist); });
								
								// Mode
								if(!AddSelection && !SubtractSelection){  // one select
									// A plain double click keeps only the nearest hit, and a main
									// figure controller is replaced by its OtherControls rather
									// than added itself.
									Toolset.Selections.Clear();
									if(SortedHits[0].GO.tag == "FControllerMain"){
										GameObject[] tmpGO = SortedHits[0].GO.GetComponent<FigureControllerPoints>().OtherControls;
										Toolset.Selections.AddRange(tmpGO);										
									}else{
										Toolset.Selections.Add(SortedHits[0].GO);
									}
									
									CalculateBBoxGizmos();
									RecordUndo();
									
									ShowHideInfo();
									
									Toolset.SelectionChanged = true;
								}else if(AddSelection){ // add
									
									// With Ctrl, a main controller adds those OtherControls not
									// yet selected and records undo even if all were already in; a
									// plain object that is already selected changes nothing and
									// records nothing.
									if(SortedHits[0].GO.tag == "FControllerMain"){
										GameObject[] tmpGO = SortedHits[0].GO.GetComponent<FigureControllerPoints>().OtherControls;
										foreach(GameObject myObj in tmpGO){
											if(!Toolset.Selections.Contains(myObj)){
												Toolset.Selections.Add(myObj);
											}
										}
										
										CalculateBBoxGizmos();
										RecordUndo();
										
										ShowHideInfo();
										
										Toolset.SelectionChanged = true;
									}else if(!Toolset.Selections.Contains(SortedHits[0].GO)){
										Toolset.Selections.Add(SortedHits[0].GO);
										
										CalculateBBoxGizmos();
										RecordUndo();
										
										ShowHideInfo();
										
										Toolset.SelectionChanged = true;
									}
									
								}else{ // subtract
									
									// Alt mirrors the add branch: controls are removed where
									// present, and a plain object not in the selection leaves
									// everything untouched.
									if(SortedHits[0].GO.tag == "FControllerMain"){
										GameObject[] tmpGO = SortedHits[0].GO.GetComponent<FigureControllerPoints>().OtherControls;
										foreach(GameObject myObj in tmpGO){
											if(Toolset.Selections.Contains(myObj)){
												Toolset.Selections.Remove(myObj);
											}
										}
							
										CalculateBBoxGizmos();
										RecordUndo();
										
										ShowHideInfo();
										
										Toolset.SelectionChanged = true;
									}else if(Toolset.Selections.Contains(SortedHits[0].GO)){
										Toolset.Selections.Remove(SortedHits[0].GO);
										
										CalculateBBoxGizmos();
										RecordUndo();
										
										ShowHideInfo();
										
										Toolset.SelectionChanged = true;
									}
									
								}
								
							}else{
								
								// When every hit was filtered out it counts as empty space:
								// without modifiers the selection is cleared, with Ctrl or Alt
								// nothing happens.
								if(!AddSelection && !SubtractSelection){  // empty space select
									Toolset.Selections.Clear();
									CalculateBBoxGizmos();
									RecordUndo();
									
									ShowHideInfo();
									
									Toolset.SelectionChanged = true;
								}
								
							}
							
						}else{
							
							if(!AddSelection && !SubtractSelection){  // empty space select
								Toolset.Selections.Clear();
								CalculateBBoxGizmos();
								RecordUndo();
								
								ShowHideInfo();
								
								Toolset.SelectionChanged = true;
							}
							
						}
						
						// Moves the stamp far into the past so a third quick click is treated as a
						// first click instead of firing again.
						doubleClickStart = -1.0f;
					}else{
						doubleClickStart = Time.time;
					}
					
				}
				
				if(Toolset.SilentSelect && !Toolset.TransformDragging && !Toolset.Drawing){
					
					// Main controllers are swapped for their OtherControls; the index steps back
					// after a removal, so the item moved into the removed slot is checked too.
					for(int i = 0; i < Toolset.SilentSelectObjects.Count; i++){
						if(Toolset.SilentSelectObjects[i].tag == "FControllerMain"){
							GameObject[] tmpGO = Toolset.SilentSelectObjects[i].GetComponent<FigureControllerPoints>().OtherControls;
							Toolset.SilentSelectObjects.Remove(Toolset.SilentSelectObjects[i]);
							i--;
							
							foreach(GameObject myObj in tmpGO){
								if(!Toolset.SilentSelectObjects.Contains(myObj)){
									Toolset.SilentSelectObjects.Add(myObj);
								}
							}
						}
					}
					
					// Type 0 replaces the selection, 1 adds to it and 2 removes from it; any other
					// value leaves the selection as it is but still clears the request and records
					// undo.
					switch(Toolset.SilentSelectType){
						case 0:
							Toolset.Selections.Clear();
							Toolset.Selections.AddRange(Toolset.SilentSelectObjects);
							break;
						case 1:
							foreach(GameObject tmpGO in Toolset.SilentSelectObjects){
								if(!Toolset.Selections.Contains(tmpGO)){
									Toolset.Selections.Add(tmpGO);
								}
							}
							break;
						case 2:
							foreach(GameObject tmpGO in Toolset.SilentSelectObjects){
								if(Toolset.Selections.Contains(tmpGO)){
									Toolset.Selections.Remove(tmpGO);
								}
							}
							break;
					}
					
					// The request is consumed here, so each raising of SilentSelect acts once.
					Toolset.SilentSelectObjects.Clear();
					Toolset.SilentSelectType = 0;
					Toolset.SilentSelect = false;
					
					CalculateBBoxGizmos();
					RecordUndo();
					
					ShowHideInfo();
					
					Toolset.SelectionChanged = true;
				}
				
				// During a drag the brackets are rebuilt every frame to follow the moving objects,
				// with no undo recorded.
				if(Toolset.TransformDragging){
					CalculateBBoxGizmos();
				}
				
				// SelectionRefresh redraws without recording undo; SelectionRefreshClear empties
				// the selection, also without undo.
				if(Toolset.SelectionRefresh){
					CalculateBBoxGizmos();
					Toolset.SelectionRefresh = false;
					ShowHideInfo();
				}
				
				if(Toolset.SelectionRefreshClear){
					Toolset.Selections.Clear();
					CalculateBBoxGizmos();
					Toolset.SelectionRefreshClear = false;
					ShowHideInfo();
					Toolset.SelectionChanged = true;
				}
				
				// Replaces the selection with ForceSelectObjects, sets ForceFocus and records
				// undo.
				if(Toolset.ForceSelect){
					Toolset.Selections.Clear();
					Toolset.Selections.AddRange(Toolset.ForceSelectObjects);
					CalculateBBoxGizmos();
					RecordUndo();
					
					Toolset.ForceFocus = true;
	
					Toolset.ForceSelect = false;
					
					ShowHideInfo();
					
					Toolset.SelectionChanged = true;
					
					// Created is true when there is no DrawEditReturn or its object is not among
					// the forced objects; forcing the DrawEditReturn object itself gives false.
					Toolset.Created = Toolset.DrawEditReturn == null || !Toolset.ForceSelectObjects.Contains(Toolset.DrawEditReturn.gameObject);
				}
				
				if(Toolset.DrawingRelease){
					Toolset.DrawingRelease = false;
					ShowHideInfo();
				}
				
				// A right double click only raises SelectionRefreshClear, which was already
				// checked above, so the clear happens on the next Update.
				if(Input.GetMouseButtonUp(1) && !Toolset.TransformDragging && !Toolset.Drawing && !Toolset.OverPanel){  // right click
					if(Time.time - doubleClickStart < Toolset.DoubleClickSpd)
					{
						doubleClickStart = -1.0f;
						
						Toolset.SelectionRefreshClear = true;
					}else{
						doubleClickStart  = Time.time;
					}
				}
				
			}else{
				
				// Scripted refreshes still apply while the mouse is locked.
				if(Toolset.SelectionRefresh){
					CalculateBBoxGizmos();
					Toolset.SelectionRefresh = false;
					ShowHideInfo();
				}
				
				if(Toolset.SelectionRefreshClear){
					Toolset.Selections.Clear();
					CalculateBBoxGizmos();
					Toolset.SelectionRefreshClear = false;
					ShowHideInfo();
					Toolset.SelectionChanged = true;
				}
				
			}
			
		}
		
	}
	
	private void ShowHideInfo () {
		// Every object under ProjectGO with a ShowEdit method gets the call; objects without one
		// are skipped without an error.
		FileIO.ProjectGO.BroadcastMessage("ShowEdit", SendMessageOptions.DontRequireReceiver);
	}
	
	/// <summary>
	/// Boxes are the axis-aligned world renderer bounds, grown by 1% of size on each side (0.51 of
	/// each size from the centre). At each corner three segments run inward along x, y and z,
	/// ending where that coordinate is divided by partrat; for a box 3 wide the x segment runs from
	/// 1.53 to 0.51 from the centre. Every selected object needs a renderer.
	/// </summary>
	public void CalculateBBoxGizmos () {
		Points = new List<Vector3>();
		GBounds.Clear();
		
		int i;
		
		Vector3 tmpPos = new Vector3();
		List<Quaternion> TheRotations = new List<Quaternion>();
		Quaternion tmpRot = Quaternion.identity;
		Vector3 Sizes = new Vector3();
		
		foreach(GameObject myObj in Toolset.Selections){
			GBounds.Add(myObj.renderer.bounds);
			
			float outthickness = 0.01f;
			Vector3 outbound = myObj.renderer.bounds.size;
			
			float[] ver_x = new float[]{(0f - outthickness) - 0.5f, (0f - outthickness) - 0.5f, 0.5f + outthickness, 0.5f + outthickness, (0f - outthickness) - 0.5f, (0f - outthickness) - 0.5f, 0.5f + outthickness, 0.5f + outthickness};
			float[] ver_y = new float[]{(0f - outthickness) - 0.5f, 0.5f + outthickness, (0f - outthickness) - 0.5f, 0.5f + outthickness, (0f - outthickness) - 0.5f, 0.5f + outthickness, (0f - outthickness) - 0.5f, 0.5f + outthickness};
			float[] ver_z = new float[]{(0f - outthickness) - 0.5f, (0f - outthickness) - 0.5f, (0f - outthickness) - 0.5f, (0f - outthickness) - 0.5f, 0.5f + outthickness, 0.5f + outthickness, 0.5f + outthickness, 0.5f + outthickness};
			
			float partrat = 3f;
			
			for(i = 0; i < 8; i++){
				// A TRS with identity rotation and unit scale is only a move to the bounds centre.
				Matrix4x4 centermatrix = Matrix4x4.TRS(myObj.renderer.bounds.center, Quaternion.identity, Vector3.one);
				
				Vector3 topoint = 
					centermatrix.MultiplyPoint3x4(new Vector3(
											ver_x[i] * outbound.x,
											ver_y[i] * outbound.y,
											ver_z[i] * outbound.z
											)); 
				
				Points.Add(topoint);
				Points.Add(centermatrix.MultiplyPoint3x4(new Vector3(
										ver_x[i] * (outbound.x/partrat),
										ver_y[i] * outbound.y,
										ver_z[i] * outbound.z
										)));
				
				Points.Add(topoint);
				Points.Add(centermatrix.MultiplyPoint3x4(new Vector3(
										ver_x[i] * outbound.x,
										ver_y[i] * (outbound.y/partrat),
										ver_z[i] * outbound.z
										)));
				
				Points.Add(topoint);
				Points.Add(centermatrix.MultiplyPoint3x4(new Vector3(
										ver_x[i] * outbound.x,
										ver_y[i] * outbound.y,
										ver_z[i] * (outbound.z/partrat)
										)));
			}
			
			
			// Positions are summed for the average; the last object's rotation is kept for the
			// single-selection case.
			tmpPos += myObj.transform.position;
			TheRotations.Add(myObj.transform.rotation); 
			tmpRot = myObj.transform.rotation;
			Sizes += myObj.renderer.bounds.size;
		}
		
		// The group box is the union of all renderer bounds, bracketed the same way, and its size
		// replaces the summed sizes as the selection scale.
		GroupPoints = new List<Vector3>();
		if(Toolset.Selections.Count > 1){
			
			Bounds GroupBounds = GBounds[0];
			
			for(i = 1; i < GBounds.Count; i++){
				GroupBounds.Encapsulate(GBounds[i]);
			}
			
			Matrix4x4 centermatrix = Matrix4x4.TRS(GroupBounds.center, Quaternion.identity, Vector3.one);
			
			float outthickness = 0.01f;
			Vector3 outbound = GroupBounds.size;
			
			Sizes = GroupBounds.size;
			
			float[] ver_x = new float[]{(0f - outthickness) - 0.5f, (0f - outthickness) - 0.5f, 0.5f + outthickness, 0.5f + outthickness, (0f - outthickness) - 0.5f, (0f - outthickness) - 0.5f, 0.5f + outthickness, 0.5f + outthickness};
			float[] ver_y = new float[]{(0f - outthickness) - 0.5f, 0.5f + outthickness, (0f - outthickness) - 0.5f, 0.5f + outthickness, (0f - outthickness) - 0.5f, 0.5f + outthickness, (0f - outthickness) - 0.5f, 0.5f + outthickness};
			float[] ver_z = new float[]{(0f - outthickness) - 0.5f, (0f - outthickness) - 0.5f, (0f - outthickness) - 0.5f, (0f - outthickness) - 0.5f, 0.5f + outthickness, 0.5f + outthickness, 0.5f + outthickness, 0.5f + outthickness};
			
			float partrat = 3f;
			
			for(i = 0; i < 8; i++){
				Vector3 topoint = 
					centermatrix.MultiplyPoint3x4(new Vector3(
											ver_x[i] * outbound.x,
											ver_y[i] * outbound.y,
											ver_z[i] * outbound.z
											)); 
				
				GroupPoints.Add(topoint);
				GroupPoints.Add(centermatrix.MultiplyPoint3x4(new Vector3(
										ver_x[i] * (outbound.x/partrat),
										ver_y[i] * outbound.y,
										ver_z[i] * outbound.z
										)));
				
				GroupPoints.Add(topoint);
				GroupPoints.Add(centermatrix.MultiplyPoint3x4(new Vector3(
										ver_x[i] * outbound.x,
										ver_y[i] * (outbound.y/partrat),
										ver_z[i] * outbound.z
										)));
				
				GroupPoints.Add(topoint);
				GroupPoints.Add(centermatrix.MultiplyPoint3x4(new Vector3(
										ver_x[i] * outbound.x,
										ver_y[i] * outbound.y,
										ver_z[i] * (outbound.z/partrat)
										)));
			}
			
		}
		
		// Position is the mean of transform positions, not the bounds centre; e.g. objects at x 0
		// and x 4 give x 2. An empty selection only clears SelectionExists and leaves the last
		// position, rotation and scale in Toolset.
		if(Toolset.Selections.Count > 0){
			Toolset.SelectionExists = true;
			Toolset.SelectionPosition =  tmpPos / (float)Toolset.Selections.Count;
			
			if(Toolset.Selections.Count > 1){
				Toolset.SelectionRotation = MeshOp.QuaternionCommonEuler(TheRotations);
			}else{
				Toolset.SelectionRotation = tmpRot;
			}
			
			// For one object this is its renderer bounds size, for several the group bounds size.
			Toolset.SelectionScale = Sizes;
		}else{
			Toolset.SelectionExists = false;
		}
	}
	
	/// <summary>
	/// Runs after the camera renders, drawing the stored world-space points with the material pass
	/// set before each batch.
	/// </summary>
	private void OnPostRender(){
		
		if(Points.Count > 0){
			
			// With more than one object selected the per-object lines use SelectedMaterial,
			// otherwise GroupMaterial; the group lines always use GroupMaterial.
			if(Toolset.Selections.Count > 1){
				SelectedMaterial.SetPass(0);
			}else{
				GroupMaterial.SetPass(0);
			}
			
			// GL.LINES pairs consecutive vertices, which the two-ends-per-segment filling of
			// Points keeps even.
			GL.Begin(GL.LINES);
			GL.Color(new Color(1f,1f,1f, 0.5f));
			int i;
			int numPoints = Points.Count;
			for(i = 0; i < numPoints; i++){
				GL.Vertex3(Points[i].x,Points[i].y,Points[i].z);
			}
			GL.End();
			
			if(GroupPoints.Count > 0){
				GroupMaterial.SetPass(0);
				GL.Begin(GL.LINES);
				GL.Color(new Color(1f,1f,1f, 0.5f));
				numPoints = GroupPoints.Count;
				for(i = 0; i < numPoints; i++){
					GL.Vertex3(GroupPoints[i].x,GroupPoints[i].y,GroupPoints[i].z);
				}
				GL.End();
			}
		}
		
	}
	
	// Undo
	
	private UndoHistory GetUndoValues (UndoHistory newundo) {
		
		// Fills the given snapshot with the summary values and the current members; its list is
		// separate from Toolset.Selections, so later selection changes do not alter it.
		newundo.SelectionExists = Toolset.SelectionExists;
		newundo.SelectionPosition = Toolset.SelectionPosition;
		newundo.SelectionRotation = Toolset.SelectionRotation;
		newundo.SelectionScale = Toolset.SelectionScale;
		
		foreach(GameObject selected in Toolset.Selections){
			newundo.Selections.Add(selected);
		}
		
		return newundo;
	}
	
	/// <summary>
	/// Objects no longer active are dropped from the restored selection. CalculateBBoxGizmos then
	/// recomputes position, rotation and scale from the objects, so the stored values last only
	/// when nothing remains selected.
	/// </summary>
	private UndoHistory SetUndoValues (UndoHistory restoreundo) {
		
		Toolset.SelectionExists = restoreundo.SelectionExists;
		Toolset.SelectionPosition = restoreundo.SelectionPosition;
		Toolset.SelectionRotation = restoreundo.SelectionRotation;
		Toolset.SelectionScale = restoreundo.SelectionScale;

		Toolset.Selections.Clear();
		foreach(GameObject selected in restoreundo.Selections){
			if(selected.active){
				Toolset.Selections.Add(selected);
			}
		}
		
		CalculateBBoxGizmos();
		Toolset.SelectionChanged = true;
		
		return restoreundo;
	}
	
	/// <summary>
	/// Callers change the selection and call CalculateBBoxGizmos first so the snapshot holds fresh
	/// values; any new record discards the redo stack.
	/// </summary>
	public void RecordUndo () {
		redohistory.Clear();
		
		RemoveUndo();
		
		UndoHistory newundo = new UndoHistory();
		newundo = GetUndoValues(newundo);
		undohistory.Add(newundo);
		
		// The shared undo list is told this component has a step, so global undo can call back
		// into it. The first entry is only the state to go back to, and no step of its own.
		if(undohistory.Count > 1) UndoClass.UndoRegister(this);
	}
	
	/// <summary>
	/// Drops the oldest entries; e.g. with UndoLength 10 and 12 entries the first 2 go, and at
	/// exactly UndoLength nothing is removed.
	/// </summary>
	public void RemoveUndo () {
		if(undohistory.Count >= UndoClass.UndoLength){
			int excess = undohistory.Count - UndoClass.UndoLength;
			for(int i = 0; i < excess; i++){
				undohistory.RemoveAt(0);
			}
		}
	}
	
	/// <summary>
	/// Needs two entries because the last is the current state; e.g. with states A, B, C it
	/// restores B and moves C to redo.
	/// </summary>
	public void Undo () {
		if(undohistory.Count > 1){
			UndoHistory restoreundo = undohistory[undohistory.Count - 2];
			restoreundo = SetUndoValues(restoreundo);
			redohistory.Add(undohistory[undohistory.Count - 1]);
			undohistory.RemoveAt(undohistory.Count - 1);
		}
	}
	
	/// <summary>
	/// Reapplies the most recently undone state and puts it back at the end of undohistory, where
	/// it is again the current state.
	/// </summary>
	public void Redo () {
		if(redohistory.Count > 0){
			UndoHistory restoreundo = redohistory[redohistory.Count - 1];
			restoreundo = SetUndoValues(restoreundo);
			undohistory.Add(redohistory[redohistory.Count - 1]);
			redohistory.RemoveAt(redohistory.Count - 1);
		}
	}
	
}
