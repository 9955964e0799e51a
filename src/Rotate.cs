/*
 * Spins the object about its local z axis at RotateSpeed degrees per second.
 */
using UnityEngine;

public class Rotate : MonoBehaviour {
	
	public float RotateSpeed;

	// Update is called once per frame
	void Update () {
		
		transform.Rotate(new Vector3(0,0,Time.deltaTime*RotateSpeed));
	}
}
