/*
 * Shows the saved integer named ValueName once at start, with the fixed prefix "AtID: ".
 */
using UnityEngine;
using UnityEngine.UI;

public class SetTextToPlayerPrefsValue : MonoBehaviour {
	
	public string ValueName;
	Text aText;
	
	void Start () {
		aText = GetComponent<Text>();
	
		aText.text = "AtID: " + PlayerPrefs.GetInt(ValueName).ToString();
	}
}
