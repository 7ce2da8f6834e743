using UnityEngine;

/// <summary>
/// Holds a figure's settings and pose while it sits on the clipboard (see Figure). The arrays
/// have room for the control points of any figure.
/// </summary>
public class Clipboard_Figure : MonoBehaviour {
	public bool Gravity;
	public string CharacterName;
	public Color CharColor;
	public int CurrentTexture;
	public Vector3[] CPPos = new Vector3[32];
	public Quaternion[] CPRot = new Quaternion[32];
	public Vector3[] OCPPos = new Vector3[32];
	public Quaternion[] OCPRot = new Quaternion[32];
}
