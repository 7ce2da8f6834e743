using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// A static registry hands out IMGUI window IDs so that open dialogues never share one.
/// </summary>
public class DialogueBox : MonoBehaviour
{
    //DialogueWindow Globals
    public static int windowIDStart = 121;
    public static int maxwindows = 20;
    public static List<int> WindowIDS = new List<int>();

    public static GUISkin Skin;

    /// <summary>
    /// Reserves the lowest free ID from windowIDStart to windowIDStart + maxwindows - 1, which is
    /// 121..140 by default. When all are taken it returns -1 and only logs.
    /// </summary>
    static int AssignWindow()
    {
        int assign = -1;
        for (int i = windowIDStart; i < windowIDStart + maxwindows; i++)
        {
            if (!WindowIDS.Contains(i))
            {
                assign = i;
                break;
            }
        }
        if (assign != -1)
        {
            WindowIDS.Add(assign);
        }
        else
        {
            Debug.Log("You are calling to many DialogueBox Windows, increase maxwindows variable");
        }
        return assign;
    }

    /// <summary>
    /// Removing an ID that is not held does nothing, so repeated release is harmless.
    /// </summary>
    static void RemoveWindow(int id)
    {
        WindowIDS.Remove(id);
    }
  	
	//*********************************************************
    //   Dialogue Class														**
    //*********************************************************	
    public class Dialogue{
        
        /// <summary>
        /// One instance per dialogue. It is built lazily on the first Choice or Message call, and
        /// once Finished it never reopens.
        /// </summary>
        public int windowID = 0; //windowID of instnace
        public int method = 0; //Dialogue or Choice //0 for choice 1 for message
        public GameObject dialogueGO; //Dialogue Object
        public DialogueGUI script; //Dialogue GUI Renderer w/ input
        public string message; //The text of the dialoue box
        public bool isActive; //Creation Status
        public bool Finished; //Has DB already been destroyed
        public float width; //Height and Width of Dialogue Box
        public float height; 
        public bool forcefront; //Put in front of other windows in terms of depth
        public int selected; //Selection binding for choice
        public string accept; //The Yes button text
        public string decline; //The Decline button text
           
	//Public Function Disappear: In charge of destruction
	public void Disappear(){
        // The Finished guard makes repeat calls no-ops. It frees the window ID and destroys the
        // GUI object.
        if (!Finished)
		{
        	isActive = false;
       	 	DialogueBox.RemoveWindow(windowID);
        	UnityEngine.Object.Destroy(dialogueGO);
	        Finished = true;
	        Resources.UnloadUnusedAssets();
		}
    }

	//Public Function Choice: Allows for a yes/no selection type of event
    //////////////////USAGE EXAMPLE//////////////////////////////
    //-----------Create A New Instance To Call: Dialogue A = new Dialogue();
    //-----------Call From Main Update Loop: if (A.Choice("your text", "yes text", "no text", widthofbox, heightbox, foreground Y/n) == 1){}//Game logic here
    //////////////////USAGE EXAMPLE//////////////////////////////

    public int Choice(string _message, string _accept, string _decline, float _width, float _height, bool _forcefront)
    {
        // Call every frame. Returns -1 until a button is pressed, then 1 for accept or 0 for
        // decline; the window then removes itself and later calls keep returning that value.
        if (!isActive && !Finished)
        {//Construct
            width = _width;
            height = _height;
            forcefront = _forcefront;
            method = 0; 
            message = _message;
            accept = _accept;
            decline = _decline;
            windowID = AssignWindow();
            dialogueGO = new GameObject("DialogueBox");
            script = dialogueGO.AddComponent("DialogueGUI") as DialogueGUI;
            // This back reference is how the GUI component reads size, text, mode and window ID.
            script.DBClass = this;
            this.isActive = true;
        }
        if (script.selected == -1)
        {
            return -1;
        }
        if (!Finished)
        {//Automatically destroy if selection is made;
            // The selection is copied before the GUI object is destroyed.
            selected = script.selected;
            this.isActive = false;
            DialogueBox.RemoveWindow(windowID);
            UnityEngine.Object.Destroy(dialogueGO);
            Finished = true;
            Resources.UnloadUnusedAssets();
        }

        return selected;
    }
	//Function Message: Display a message box eg: DialogueText = "Welcome to the game"
    //////////////////USAGE EXAMPLE//////////////////////////////
    //-----------Create A New Instance To Call: Dialogue B = new Dialogue();
    //-----------Constantly Call In Main Update Loop: B.Message("Welcome to the game.", 200f, 200f, true);
    //-----------When Needing To Destroy Call: B.Disappear();
    //////////////////USAGE EXAMPLE//////////////////////////////

    public void Message(string _message, float _width, float _height, bool _forcefront)
    {

        // Builds the window only once. It never closes on its own, so Disappear must be called.
        if (isActive == false && Finished == false)
        {//construct
            width = _width;
            height = _height;
            forcefront = _forcefront;
            method = 1;
            message = _message;
            windowID = AssignWindow();
            dialogueGO = new GameObject("DialogueBox");
            script = dialogueGO.AddComponent("DialogueGUI") as DialogueGUI;
            script.DBClass = this;
            isActive = true;
        }
        // Set on every call so the shown text follows the latest argument.
        message = _message;
    }
        
    }
}
