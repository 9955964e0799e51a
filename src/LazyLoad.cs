/*
 * Keeps GO inactive and turns it on TimeDelay seconds after this object is enabled; disabling
 * cancels the pending call and hides GO again.
 */
using UnityEngine;

public class LazyLoad : MonoBehaviour {
	
	public GameObject GO;
	public float TimeDelay = 0.3f;
	
	void Awake()
	{
		if(GO != null){
			GO.SetActive(false);
		}
	}
	
	void LazyEnable()
	{
		if(GO != null)
		{
			GO.SetActive(true);
		}
	}
		
	void OnEnable()
	{
		Invoke("LazyEnable", TimeDelay);
	}
	
	void OnDisable()
	{
		CancelInvoke("LazyEnable");	
		if(GO != null)
		{
			GO.SetActive(false);
		}
	}
	

}
