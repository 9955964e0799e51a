/*
 * Copies Source's text into the Text on this object every frame, so it mirrors Source.
 */
using UnityEngine;
using UnityEngine.UI;

public class MakeEqual : MonoBehaviour {
	
	public Text Source;
	Text ThisText;
	
	// Use this for initialization
	void Start () {
	
		ThisText = GetComponent<Text>();
	}
	
	// Update is called once per frame
	void Update () {
	
		
		ThisText.text = Source.text;
	}
}
