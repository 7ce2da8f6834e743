using UnityEngine;

/// <summary>
/// On a figure's main control (tag FControllerMain): picking it stands for picking all of
/// OtherControls, the figure's other controls.
/// </summary>
public class FigureControllerPoints : MonoBehaviour {
	public GameObject[] OtherControls;
}
