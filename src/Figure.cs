using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// A placed figure. Its direct children tagged FController/FControllerMain are the control points
/// the user moves: CPPos/CPRot hold their local poses, OCPPos/OCPRot the poses it was made with.
/// DeleteCopyPaste copies these through a Clipboard_Figure; a pasted figure takes its pose from
/// them at Start.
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
		for (int i = 0; i < controls.Count && i < CPPos.Length; i++) {
			controls[i].localPosition = CPPos[i];
			controls[i].localRotation = CPRot[i];
		}
	}
	
	// The pose follows the controls, so a copy taken at any time holds the current one.
	void Update() {
		for (int i = 0; i < controls.Count && i < CPPos.Length; i++) {
			CPPos[i] = controls[i].localPosition;
			CPRot[i] = controls[i].localRotation;
		}
	}
	
	/// <summary>
	/// Sent when the figure is placed: it becomes the drawn object and its controls are selected,
	/// as a pick in the scene does.
	/// </summary>
	void InitData() {
		gameObject.name = "Figure" + FileIO.GOPrefabName;
		Toolset.DrawObjectCurrent = gameObject;
		Toolset.ForceSelectObjects.Clear();
		foreach (Transform c in controls) {
			if (c.gameObject.tag == "FController") {
				Toolset.ForceSelectObjects.Add(c.gameObject);
			}
		}
		Toolset.ForceSelect = true;
	}
	
	/// <summary>
	/// Sent to the copy that follows the cursor before placing: it does not show its name.
	/// </summary>
	void Previs() {
		nameholder.SetActiveRecursively(false);
	}
}
