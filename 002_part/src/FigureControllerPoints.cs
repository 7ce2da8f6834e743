using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// On a figure's main control (tag FControllerMain): picking it stands for picking all of
/// OtherControls. Left empty, they are the controls beside it under the figure.
/// </summary>
public class FigureControllerPoints : MonoBehaviour {
	public GameObject[] OtherControls;
	
	void Awake() {
		if ((OtherControls == null || OtherControls.Length == 0) && transform.parent != null) {
			List<GameObject> found = new List<GameObject>();
			foreach (Transform child in transform.parent) {
				if (child.gameObject.tag == "FController") {
					found.Add(child.gameObject);
				}
			}
			OtherControls = found.ToArray();
		}
	}
}
