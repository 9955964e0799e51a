/*
 * Loads a scene on left click. With several names, it picks one by saved AtID progress: below 11
 * the first, 11 to 15 the second, 16 to 23 the third, and 24 or more the fourth. With one name, it
 * also switches by itself two seconds after start if DoSwitchOnDelay is set.
 */
using UnityEngine;

public class SwitchSceneOnClick : MonoBehaviour {
	
	public string[] SceneName;
	
	float aDelay;
	public bool DoSwitchOnDelay;
	
	// Use this for initialization
	void Start() {
		aDelay = 2;
	}
	
	// Update is called once per frame
	void Update () {
	
		if(aDelay > 0)
		{
			aDelay-=Time.deltaTime;
		}
		

		
		int AtID = 0;
		
		if(PlayerPrefs.HasKey("AtID"))
		{
			AtID = PlayerPrefs.GetInt("AtID");
		}
		
		
		if(SceneName.Length > 1){
			if(Input.GetMouseButtonDown(0) && AtID < 11)
			{
				Application.LoadLevel(SceneName[0]);
			}
			if(Input.GetMouseButtonDown(0) && AtID >= 11 && AtID < 16)
			{
				Application.LoadLevel(SceneName[1]);
			}
			if(Input.GetMouseButtonDown(0) && AtID >= 16 && AtID < 24)
			{
				Application.LoadLevel(SceneName[2]);
			}
			if(Input.GetMouseButtonDown(0) && AtID >= 24)
			{
				Application.LoadLevel(SceneName[3]);
			}
		}
		
		if(SceneName.Length == 1)
		{
			if(Input.GetMouseButtonDown(0) ||(aDelay <= 0 && DoSwitchOnDelay ==true)  )
			{
				Application.LoadLevel(SceneName[0]);
			}
		}
	}
}
