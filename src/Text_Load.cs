using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Finds the StringLoader on the object tagged "Strings". On the first frame it sets this Text to
/// the translation of TextID, then disables itself so the lookup runs only once.
/// </summary>
public class Text_Load : MonoBehaviour {
	
	public string TextID;
	public string TextID_Mobile;
	
	GameObject gScripter;
	[HideInInspector] public StringLoader mScripter;
	
	// Use this for initialization
	void Start () {
		gScripter = GameObject.FindGameObjectWithTag("Strings");
		mScripter = gScripter.GetComponent<StringLoader>();
		
		
	}
	
	// Update is called once per frame
	void Update () {
		
		if(enabled == true)
		{
			GetComponent<Text>().text = mScripter.Strings.GetString(TextID);
			
			
			enabled = false; 
			
		}
	}
}
