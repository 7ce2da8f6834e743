/*
 * Draws the on-screen window for one DialogueBox.Dialogue, reading its size, mode, message and
 * button text from DBClass. When a choice button is pressed it stores the result in selected,
 * which the Dialogue's Choice method polls each frame. DBClass is assigned right after
 * AddComponent, so it is already set when Start runs and copies the size.
 */
using UnityEngine;

public class DialogueGUI : MonoBehaviour
{
    public DialogueBox.Dialogue DBClass;
    /// <summary>
    /// -1 means no button has been pressed yet; Choice keeps returning -1 until this becomes 1
    /// (accept) or 0 (decline).
    /// </summary>
    public int selected = -1;
    float DialogueWidth;
    float DialogueHeight;
    Rect DialogueRect;
    GUISkin Skin;

    void Start()
    {
        selected = -1;
        Skin = Resources.Load("Dialogue_Skin") as GUISkin;
        DialogueWidth = DBClass.width;
        DialogueHeight = DBClass.height;
        // Centers the box. For example, a screen width of 800 and a box width of 200 give x = 400
        // - 100 = 300.
        DialogueRect = new Rect((FGUI.ScreenWidth / 2) - (DialogueWidth / 2), (FGUI.ScreenHeight / 2) - (DialogueHeight / 2), DialogueWidth, DialogueHeight);
    }

    void OnGUI()
    {
        GUI.skin = Skin;
        FGUI.SetUp();
        // Stores the rect returned by the window call so it carries over to the next frame.
        DialogueRect = FGUI.Window(DBClass.windowID, DialogueRect, Display, string.Empty);
        if (DBClass.forcefront)
        {
            // This runs on every OnGUI pass, so the window stays on top for as long as forcefront
            // is set.
            GUI.BringWindowToFront(DBClass.windowID);
        }
    }

    void Display(int windowID)
    {
        // 0 draws the two-button choice layout and 1 draws a plain message; any other value draws
        // an empty window.
        switch (DBClass.method)
        {
            case 0:
                GUILayout.BeginVertical();
                GUILayout.FlexibleSpace();
                GUILayout.BeginHorizontal();
                GUILayout.FlexibleSpace();
                GUILayout.Label(DBClass.message, "ChoiceMessage");
                GUILayout.FlexibleSpace();
                GUILayout.EndHorizontal();
                GUILayout.FlexibleSpace();
                GUILayout.BeginHorizontal();
                GUILayout.FlexibleSpace();
                if (GUILayout.Button(DBClass.accept))
                {
                    selected = 1;
                }
                GUILayout.Space(10);
                if (GUILayout.Button(DBClass.decline))
                {
                    selected = 0;
                }                
                GUILayout.FlexibleSpace();
                GUILayout.EndHorizontal();                
                GUILayout.EndVertical();
                break;
            case 1:
                GUILayout.BeginVertical();
                GUILayout.FlexibleSpace();
                GUILayout.BeginHorizontal();
                GUILayout.FlexibleSpace();
                GUILayout.Label(DBClass.message, "Message");
                GUILayout.FlexibleSpace();
                GUILayout.EndHorizontal();
                GUILayout.FlexibleSpace();
                GUILayout.EndVertical();
                break;
        }
    }    
}
