using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows Tries followed by the translated "TriesRemain" text, rebuilt every frame, using the
/// StringLoader on the object tagged "Strings".
/// </summary>
public class TriesRemaining : MonoBehaviour {
	
	Text aText;
	
	public int Tries;
	string TriesRemain;
	
	StringLoader mScripter;
	
	// Use this for initialization
	void Start () {
	
		GameObject gScripter = GameObject.FindGameObjectWithTag("Strings");	
		mScripter = gScripter.GetComponent<StringLoader>();
		
		aText = GetComponent<Text>();
		TriesRemain = " ";
	}
	
	// Update is called once per frame
	void Update () {
	
	// The lookup repeats while the text is at most one character long, until a longer string comes
	// back.
	if(TriesRemain.Length <= 1){
		TriesRemain = mScripter.Strings.GetString("TriesRemain");
	}
		
		
		aText.text = ""+Tries + " " + TriesRemain;
		
	}
	
	
}
