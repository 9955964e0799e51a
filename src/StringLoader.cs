/*
 * Creates a StringStorage and loads the English language file into it at start. On the initial
 * screen it also saves "English" as the "Lng" pref.
 */
using UnityEngine;

public class StringLoader : MonoBehaviour {
	
	[HideInInspector] public StringStorage Strings;
	
	public bool IsInitialScreen;
	
	// Use this for initialization
	void Start () {
		
		 if(IsInitialScreen == true)
		{
			PlayerPrefs.SetString("Lng", "English");
		}
		Strings = new StringStorage();
		Strings.LoadLanguage("Languages/English");	
		
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
