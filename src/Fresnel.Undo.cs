/*
 * Keeps per-lamp undo and redo lists of UndoHistory snapshots. RecordUndo clears redo, trims the
 * undo list, appends a snapshot of the current settings and registers the lamp with UndoClass. The
 * newest undo entry is the current state, so Undo restores the second-to-last entry and moves the
 * newest to redo, while Redo reapplies the redo top and moves it back. Both go through
 * SetUndoValues, which also resyncs the slider trackers and reapplies the light.
 */
using UnityEngine;

public partial class Fresnel : MonoBehaviour {
	//Gets Undo Values for previous ones
	UndoHistory GetUndoValues(UndoHistory newundo) {	
		newundo.Intensity = Intensity;
		newundo.beamangle = beamangle;
		newundo.beamtype = beamtype;
		newundo.currentminang = currentminang;
		newundo.currentmaxang = currentmaxang;
		newundo.topintensity = topintensity;
		newundo.lightcolor = lightcolor;
		newundo.laborig = laborig;
		newundo.FilterRef = FilterRef;
		newundo.FilterName = FilterName;
		newundo.shadowson = shadowson;
		return newundo;
	}


	UndoHistory SetUndoValues(UndoHistory restoreundo) {
		Intensity = restoreundo.Intensity;
		// Matching oldIntensity and oldbeamangle keeps Settings from treating the restore as a
		// user change and recording it.
		oldIntensity = Intensity;
		beamangle = restoreundo.beamangle;
		oldbeamangle = beamangle;
		beamtype = restoreundo.beamtype;
		// Syncing this makes new lamps start on the restored beam type.
		Toolset.LastFresnelBeamType = beamtype;
		currentminang = restoreundo.currentminang;
		currentmaxang = restoreundo.currentmaxang;
		topintensity = restoreundo.topintensity;
		lightcolor = restoreundo.lightcolor;
		laborig = restoreundo.laborig;
		FilterRef = restoreundo.FilterRef;
		FilterName = restoreundo.FilterName;
		shadowson = restoreundo.shadowson;
		SetLightSettings();
		return restoreundo;
	}

	public void RecordUndo() {
		//Clear Redo
		redohistory.Clear();
		//Remove All References to undone objects
		RemoveUndo();
		UndoHistory newundo = new UndoHistory();
		newundo = GetUndoValues(newundo);
		undohistory.Add(newundo);
		//Register undo and add to total
		UndoClass.UndoRegister(this);
	}

	public void RemoveUndo() {
		if (undohistory.Count >= UndoClass.UndoLength) {
			// With UndoLength 10 and 11 entries, one oldest entry is dropped; after RecordUndo's
			// add the list stays at UndoLength+1.
			int removelength = undohistory.Count - UndoClass.UndoLength;
			for (int i=0;i<removelength;i++) {
				undohistory.RemoveAt(0);
			}
		}
	}

	public void Undo() {
		// At least two entries are needed because the newest is the current state, so the single
		// entry from InitData cannot be undone.
		if (undohistory.Count > 1) {
			UndoHistory restoreundo = undohistory[undohistory.Count - 2];
			//Update Values
			restoreundo = SetUndoValues(restoreundo);
			//Move to Redo
			redohistory.Add(undohistory[undohistory.Count - 1]);
			undohistory.RemoveAt(undohistory.Count - 1);
		}
	}

	public void Redo() {
		if (redohistory.Count > 0) {
			UndoHistory redoundo = redohistory[redohistory.Count - 1];
			//Update Values
			redoundo = SetUndoValues(redoundo);
			//Move to Undo
			undohistory.Add(redohistory[redohistory.Count - 1]);
			redohistory.RemoveAt(redohistory.Count - 1);
		}
	}
}
