using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// A placed figure. Its direct children tagged FController/FControllerMain are the control points
/// the user moves: CPPos/CPRot hold their local poses, OCPPos/OCPRot the poses it was made with.
/// DeleteCopyPaste copies these through a Clipboard_Figure; a pasted figure takes its pose from
/// them at Start. Pose and settings are its undo steps.
/// </summary>
public class Figure : MonoBehaviour {
	public bool Gravity = true;
	public string CharacterName = "Figure";
	public Color CharColor = Color.white;
	public int CurrentTexture;
	public GameObject nameholder;
	public Vector3[] CPPos = new Vector3[0];
	public Quaternion[] CPRot = new Quaternion[0];
	public Vector3[] OCPPos = new Vector3[0];
	public Quaternion[] OCPRot = new Quaternion[0];
	
	private List<Transform> controls = new List<Transform>();
	private List<UndoHistory> undohistory = new List<UndoHistory>();
	private List<UndoHistory> redohistory = new List<UndoHistory>();
	
	class UndoHistory {
		public bool Gravity;
		public string CharacterName;
		public Color CharColor;
		public int CurrentTexture;
		public Vector3[] CPPos;
		public Quaternion[] CPRot;
	}
	
	void Awake() {
		controls = new List<Transform>();
		foreach (Transform child in transform) {
			if (child.gameObject.tag.Contains("FController")) {
				controls.Add(child);
			}
		}
		if (CPPos.Length != controls.Count) {
			CPPos = new Vector3[controls.Count];
			CPRot = new Quaternion[controls.Count];
			OCPPos = new Vector3[controls.Count];
			OCPRot = new Quaternion[controls.Count];
			for (int i = 0; i < controls.Count; i++) {
				CPPos[i] = OCPPos[i] = controls[i].localPosition;
				CPRot[i] = OCPRot[i] = controls[i].localRotation;
			}
		}
	}
	
	void Start() {
		ApplyPose();
	}
	
	// The pose follows the controls, so a copy taken at any time holds the current one.
	void Update() {
		for (int i = 0; i < controls.Count && i < CPPos.Length; i++) {
			CPPos[i] = controls[i].localPosition;
			CPRot[i] = controls[i].localRotation;
		}
	}
	
	void ApplyPose() {
		for (int i = 0; i < controls.Count && i < CPPos.Length; i++) {
			controls[i].localPosition = CPPos[i];
			controls[i].localRotation = CPRot[i];
		}
	}
	
	/// <summary>
	/// Sent when the figure is placed: it becomes the drawn object, its controls are selected (as
	/// a pick in the scene does) and its first undo step is recorded.
	/// </summary>
	void InitData() {
		Toolset.DrawObjectCurrent = gameObject;
		Toolset.ForceSelectObjects.Clear();
		foreach (Transform c in controls) {
			if (c.gameObject.tag == "FController") {
				Toolset.ForceSelectObjects.Add(c.gameObject);
			}
		}
		if (Toolset.ForceSelectObjects.Count == 0) {
			Toolset.ForceSelectObjects.Add(gameObject);
		}
		Toolset.ForceSelect = true;
		RecordUndo();
	}
	
	/// <summary>
	/// Sent to the copy that follows the cursor before placing: it neither collides nor shows its
	/// name.
	/// </summary>
	void Previs() {
		if (nameholder != null) {
			nameholder.SetActiveRecursively(false);
		}
		foreach (Transform child in transform) {
			if (child.rigidbody) {
				child.rigidbody.isKinematic = true;
				child.rigidbody.detectCollisions = false;
			}
		}
	}
	
	public void RecordUndo() {
		redohistory.Clear();
		if (undohistory.Count >= UndoClass.UndoLength) {
			undohistory.RemoveRange(0, undohistory.Count - UndoClass.UndoLength);
		}
		UndoHistory u = new UndoHistory();
		u.Gravity = Gravity;
		u.CharacterName = CharacterName;
		u.CharColor = CharColor;
		u.CurrentTexture = CurrentTexture;
		u.CPPos = (Vector3[])CPPos.Clone();
		u.CPRot = (Quaternion[])CPRot.Clone();
		undohistory.Add(u);
		UndoClass.UndoRegister(this);
	}
	
	void SetUndoValues(UndoHistory u) {
		Gravity = u.Gravity;
		CharacterName = u.CharacterName;
		CharColor = u.CharColor;
		CurrentTexture = u.CurrentTexture;
		CPPos = (Vector3[])u.CPPos.Clone();
		CPRot = (Quaternion[])u.CPRot.Clone();
		ApplyPose();
	}
	
	public void Undo() {
		// The last entry is the current state, so undo restores the one before it.
		if (undohistory.Count > 1) {
			SetUndoValues(undohistory[undohistory.Count - 2]);
			redohistory.Add(undohistory[undohistory.Count - 1]);
			undohistory.RemoveAt(undohistory.Count - 1);
		}
	}
	
	public void Redo() {
		if (redohistory.Count > 0) {
			SetUndoValues(redohistory[redohistory.Count - 1]);
			undohistory.Add(redohistory[redohistory.Count - 1]);
			redohistory.RemoveAt(redohistory.Count - 1);
		}
	}
}
