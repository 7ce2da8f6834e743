using UnityEngine;

public partial class Fresnel : MonoBehaviour {

	//Sets the settings of the Fresnel light
	private void SetLightSettings() {
		//Get Light Symbol in Gizmos
		foreach (Transform child in transform) {
			if (child.gameObject.name == "LightSymbol") {
				lxsymbol = child.gameObject;
			}
		}

		//Turn on and off light depending if user has turned on or off light
		if (!light.enabled && LightEnabled) {
			light.enabled = true;
		}
		
		//Set Shadow
		if (shadowson) {
			light.shadows = LightShadows.Soft;
		} else {
			light.shadows = LightShadows.None;
		}

		//Set color of lamp to apparent color
		ColorEdit.SetPixel(1, 1, lightcolor);
		ColorEdit.Apply();
		// The lamp face material shows the gel colour dimmed by the intensity percentage.
		renderer.materials[2].color = lightcolor*(Intensity*0.01F);

		//Set light color
		light.color = lightcolor;

		//Set range
		light.range = Toolset.fresnellightspec[0].Range[beamtype];

		light.spotAngle = beamangle;

		//Set intensity based on beam angle
		float percangle = 1 - ((beamangle - currentminang)/(currentmaxang - currentminang));
		// Intensity at the minimum angle is the maximum, so narrowing the beam brightens it.
		float maxintensity = Toolset.fresnellightspec[0].MinAngIntensity[beamtype];
		float minintensity = Toolset.fresnellightspec[0].MaxAngIntensity[beamtype];

		//Linear
		topintensity = ((maxintensity - minintensity)*percangle) + minintensity;

		// Intensity slider is 0-100, so it scales topintensity as a percentage.
		light.intensity = topintensity*(Intensity*0.01F);

		//Set lantern
		gameObject.GetComponent<MeshFilter>().mesh = lanterns[beamtype];

		//Set collider for Pencil Grid selection
		if (gameObject.GetComponent<BoxCollider>() != null) {
			// Collider follows the lantern mesh swapped in above, so it must come after the mesh
			// change.
			GetComponent<BoxCollider>().center = gameObject.GetComponent<MeshFilter>().mesh.bounds.center;
			GetComponent<BoxCollider>().size = gameObject.GetComponent<MeshFilter>().mesh.bounds.size;
			Toolset.SelectionRefresh = true;
		}

	}

	//Show Edit Settings
	private void ShowEdit() {
		// Settings show only when exactly this one object is selected.
		if (Toolset.Selections.Count > 0 &&
			Toolset.Selections.Count < 2) {
			if (Toolset.Selections[0] == gameObject) {
				ShowSettings = true;
			} else {
				ShowSettings = false;
			}
		} else {
			ShowSettings = false;
		}
	}
}
