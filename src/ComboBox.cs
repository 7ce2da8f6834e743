using UnityEngine;

/// <summary>
/// A drop-down list: the button shows the current entry and opens or closes the list below it;
/// picking an entry sets listEntry and closes the list. Each call returns the entry index.
/// </summary>
public class ComboBox {
	private Vector2 scrollPos = Vector2.zero;
	
	public int List(Rect rect, ref bool showList, ref int listEntry, string buttonText, GUIContent[] listContent, GUIStyle buttonStyle, GUIStyle boxStyle, GUIStyle listStyle) {
		return List(rect, ref showList, ref listEntry, new GUIContent(buttonText), listContent, buttonStyle, boxStyle, listStyle);
	}
	
	public int List(Rect rect, ref bool showList, ref int listEntry, GUIContent buttonContent, GUIContent[] listContent, GUIStyle buttonStyle, GUIStyle boxStyle, GUIStyle listStyle) {
		if (GUI.Button(rect, buttonContent, buttonStyle)) {
			showList = !showList;
		}
		if (showList) {
			// One row of the button's height per entry, straight below the button.
			Rect listRect = new Rect(rect.x, rect.y + rect.height, rect.width, rect.height * listContent.Length);
			GUI.Box(listRect, "", boxStyle);
			int picked = GUI.SelectionGrid(listRect, listEntry, listContent, 1, listStyle);
			if (picked != listEntry) {
				listEntry = picked;
				showList = false;
			}
		}
		return listEntry;
	}
	
	/// <summary>
	/// The same with the list in a scrolling box of the given height.
	/// </summary>
	public int ScrollList(Rect rect, ref bool showList, float height, ref int listEntry, string buttonText, GUIContent[] listContent, GUIStyle buttonStyle, GUIStyle boxStyle, GUIStyle listStyle) {
		if (GUI.Button(rect, buttonText, buttonStyle)) {
			showList = !showList;
		}
		if (showList) {
			Rect listRect = new Rect(rect.x, rect.y + rect.height, rect.width, height);
			GUI.Box(listRect, "", boxStyle);
			GUILayout.BeginArea(listRect);
			scrollPos = GUILayout.BeginScrollView(scrollPos);
			for (int i = 0; i < listContent.Length; i++) {
				if (GUILayout.Button(listContent[i], listStyle)) {
					listEntry = i;
					showList = false;
				}
			}
			GUILayout.EndScrollView();
			GUILayout.EndArea();
		}
		return listEntry;
	}
}
