/*
 * Makes the object bob along one local axis. Start records the starting coordinate on the chosen
 * axis, and Update sets that coordinate each frame to the start plus a sine wave of game time,
 * leaving the other two axes alone.
 */
using UnityEngine;

public class Float : MonoBehaviour {
	
	float Initial;
	public float amplitude;
	public float speed;
	
	public bool Randomize;
	
	// 0 = x, 1 = y, 2 = z;
	public int Axis;
	
	// Use this for initialization
	void Start () {
		
		if(Axis == 0)
		{
			Initial = transform.localPosition.x;
		}
		
		if(Axis == 1)
		{
			Initial = transform.localPosition.y;
		}
		
		if(Axis == 2)
		{
			Initial = transform.localPosition.z;
		}
		
		// The net change is between -0.2 and 0, so copies run at slightly different speeds and
		// drift out of step.
		if(Randomize == true){
			speed-=(0.2f);
			speed+= Random.Range(0.0f,0.2f);
		}
	}
	
	// Update is called once per frame
	void Update () {
		
		Vector3 v = transform.localPosition;
		
		if(Axis == 0)
		{
			v.x = Initial + amplitude*Mathf.Sin (speed*Time.time);
		}
		
		if(Axis == 1)
		{
			v.y = Initial + amplitude*Mathf.Sin (speed*Time.time);
		}
		
		if(Axis == 2)
		{
			v.z = Initial + amplitude*Mathf.Sin (speed*Time.time);
		}
		
		
		transform.localPosition = v;
		
	}
}
