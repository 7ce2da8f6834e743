/*
 * Shows one of the Move, Rotate and Scale child gizmos to match Toolset.TransformMethod: 0 hides
 * all three, and 1 to 3 show only the matching one. Any other value leaves them as they are.
 * Update reapplies the choice only when the method differs from the last value seen, and OnDisable
 * reapplies the current choice rather than hiding them.
 */
using UnityEngine;

public class GizmoHideSelect : MonoBehaviour {
	
	int TransformMethod;
	GameObject[] Gizmo;
	
	void OnEnable () {
		TransformMethod = Toolset.TransformMethod;
		
		Gizmo = new GameObject[3];
		
		// Each child must exist under exactly this name, or Find returns null and reading
		// gameObject throws.
		Gizmo[0] = transform.Find("Move").gameObject;
		Gizmo[1] = transform.Find("Rotate").gameObject;
		Gizmo[2] = transform.Find("Scale").gameObject;
		
		switchgizmo();

	}
	
	void Update () {
		if(TransformMethod != Toolset.TransformMethod){
			
			switchgizmo();
		
			TransformMethod = Toolset.TransformMethod;
		}
	}
	
	void switchgizmo () {
		if(Gizmo[0] != null && Gizmo[1] != null && Gizmo[2] != null){
			switch(Toolset.TransformMethod){
				case 0:
					Gizmo[0].SetActiveRecursively(false);
					Gizmo[1].SetActiveRecursively(false);
					Gizmo[2].SetActiveRecursively(false);
					break;
	
				case 1:
					Gizmo[0].SetActiveRecursively(true);
					Gizmo[1].SetActiveRecursively(false);
					Gizmo[2].SetActiveRecursively(false);
					break;
	
				case 2:
					Gizmo[0].SetActiveRecursively(false);
					Gizmo[1].SetActiveRecursively(true);
					Gizmo[2].SetActiveRecursively(false);
					break;
	
				case 3:
					Gizmo[0].SetActiveRecursively(false);
					Gizmo[1].SetActiveRecursively(false);
					Gizmo[2].SetActiveRecursively(true);
					break;
	
			}
		}
	}
	
	void OnDisable () {
		switchgizmo();
	}
}
