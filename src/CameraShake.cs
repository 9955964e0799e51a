/*
 * Sits on the main camera. shakeFor sets a shake going for the given seconds and strength; while
 * time is left, Update moves the camera up to that amount away from where it rests, then puts it
 * back and clears startShake.
 */
using UnityEngine;

public class CameraShake : MonoBehaviour {
	
	public static bool startShake;
	static float ShakeTime;
	static float ShakeAmount;
	
	Vector3 OriginalPos;
	
	// Use this for initialization
	void Start () {
		
		OriginalPos = transform.localPosition;
	}
	
	public static void shakeFor(float duration, float amount) {
		startShake = true;
		ShakeTime = duration;
		ShakeAmount = amount;
	}
	
	// Update is called once per frame
	void Update () {
		
		if(startShake == false) {
			return;
		}
		
		if(ShakeTime > 0) {
			ShakeTime -= Time.deltaTime;
			transform.localPosition = OriginalPos + new Vector3(Random.Range(-ShakeAmount, ShakeAmount), Random.Range(-ShakeAmount, ShakeAmount), 0);
			return;
		}
		
		transform.localPosition = OriginalPos;
		startShake = false;
	}
}
