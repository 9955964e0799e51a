/*
 * Sways the object about local z, up to 6.5 degrees either side of its starting angle. The base
 * speed of 1.5 can be randomized to between 1.1 and 1.5, and is divided by four when Slow is set.
 */
using UnityEngine;
using System;

public class WindFX : MonoBehaviour {

	public bool Slow;
	float Initial = 0;
	
	float amplitude = 6.5f;
	float speed = 1.5f;
	public bool RandomizeSpeed = true;
	
	// Use this for initialization
	void Start () {
		
		Initial = transform.localEulerAngles.z;
		
		if(RandomizeSpeed ){
			speed-=(0.4f);
			speed+= UnityEngine.Random.Range(0.0f,0.4f);
		}
		
		if(Slow){
			speed/=4;
		}
	}
	
	// Update is called once per frame
	void Update () {
		
		Vector3 v =transform.localEulerAngles;
		
		v.z = Initial + amplitude*Mathf.Sin (speed*Time.time);
		transform.localEulerAngles = v;
		
	}
}
