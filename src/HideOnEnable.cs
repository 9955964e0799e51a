/*
 * Each time this object becomes active, it deactivates every object in ToHide that is still
 * active.
 */
using UnityEngine;

public class HideOnEnable : MonoBehaviour {
	
	public GameObject[] ToHide;
	
	void OnEnable()
	{
		if(ToHide.Length == 0) 
		{
			return;
		}
		
		
		for(int Count = 0; Count < ToHide.Length; Count++)
		{
			if(ToHide[Count].activeSelf == true)
			{
				ToHide[Count].SetActive(false);
			}
		}
	}
	
}
