/*
 * Keeps a shared undo and redo history of scripts, calling each script's Undo or Redo method by
 * name through Invoke and moving it to the other list.
 */
using UnityEngine;
using System.Collections.Generic;

public class UndoClass : MonoBehaviour {
	public static int UndoLength = 50;
	
	public static List<MonoBehaviour> UndoList = new List<MonoBehaviour>();
	public static List<MonoBehaviour> RedoList = new List<MonoBehaviour>();
	/// <summary>
	/// A new registration discards redo history. Trimming happens before the add, so with
	/// UndoLength 50 the list can hold 51 entries.
	/// </summary>
	public static void UndoRegister(MonoBehaviour Script) {
		RedoList.Clear();
		if (UndoList.Count>=UndoLength) {
			int cycles=UndoList.Count-UndoLength;
			for (int i =0;i<cycles;i++) {
				UndoList.RemoveAt(0);
			}
		}
		UndoList.Add(Script);
	}
	public static void Undo() {
		if (UndoList.Count>0) {
			UndoList[UndoList.Count-1].Invoke("Undo",0.0F);
			RedoList.Add(UndoList[UndoList.Count-1]);
			UndoList.RemoveAt(UndoList.Count-1);
		}
	}
	public static void Redo() {
		if (RedoList.Count>0) {
			RedoList[RedoList.Count-1].Invoke("Redo",0.0F);
			UndoList.Add(RedoList[RedoList.Count-1]);
			RedoList.RemoveAt(RedoList.Count-1);
			
		}
	}
	public static bool isUndo {
		get {return UndoList.Count>0;}
	}
	public static bool isRedo {
		get {return RedoList.Count>0;}
	}
}
