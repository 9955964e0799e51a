/*
 * After a half-second grace period, the first left click hides this object, activates
 * OptionalActivate if it is set, and disables the script so this happens only once.
 */
using UnityEngine;

public class HideOnClick : MonoBehaviour {
	
	public GameObject OptionalActivate;
	
	float InitialDelay = 0.5f;
	
	// Update is called once per frame
	void Update () {
		
		if(InitialDelay > 0)
		{
			InitialDelay-= Time.deltaTime;
			return;
		}
		
		if(Input.GetMouseButtonDown(0))
		{
			gameObject.SetActive(false);
			
			if(OptionalActivate != null)
			{
				OptionalActivate.SetActive(true);
			}
			
			this.enabled = false;
		}
	
	}
}
