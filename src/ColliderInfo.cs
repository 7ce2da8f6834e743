/*
 * Records, on colliding with anything under the project object, the first contact point and a
 * rotation that turns up onto the contact normal; Hit clears on any exit.
 */
using UnityEngine;

public class ColliderInfo : MonoBehaviour {
	
	public bool Hit = false;
	public Vector3 local = Vector3.zero;
	public Quaternion localR = Quaternion.identity;
	
	private void OnCollisionEnter(Collision collision) {
		if(collision.transform.IsChildOf(FileIO.ProjectGO.transform)){
			Hit = true;
			
			ContactPoint contact = collision.contacts[0];
			local = contact.point;
			
			localR = Quaternion.FromToRotation(Vector3.up, contact.normal);
		}
	}
	
	private void OnCollisionExit (){
		Hit = false;
	}
}
