/*
 * On start, optionally deletes all saved prefs, clears CameraShake.startShake, then loads the
 * named scene, or quits when the name is "Quit".
 */
using UnityEngine;

public class LoadMap : MonoBehaviour {
	
	public string MapToLoad;
	public bool ClearPrefs;
	
	// Use this for initialization
	void Start () {
		
		if(ClearPrefs == true)
		{
			PlayerPrefs.DeleteAll();
		}
		CameraShake.startShake = false;
		
			if(MapToLoad != "Quit")
			{
				Application.LoadLevel(MapToLoad);
			}
			if(MapToLoad == "Quit")
			{
				Application.Quit ();	
			}
	}
}
