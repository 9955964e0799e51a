/*
 * Decides once at start whether to deactivate the object by comparing the saved "AtID" progress
 * with AtID. In exact mode the object stays only on an equal value. Otherwise it hides once
 * progress reaches AtID, or, in BeforeThis mode, stays hidden until progress is past AtID.
 */
using UnityEngine;

public class HideAtID : MonoBehaviour {
	
	
	public int AtID;
	public bool BeforeThis;
	public bool PreciselyAt;
	
	// Use this for initialization
	void Start () {
		if(PreciselyAt == true)
		{
			if(PlayerPrefs.HasKey("AtID"))
			{
				int Temp = PlayerPrefs.GetInt("AtID");
				if(Temp != AtID)
				{
					gameObject.SetActive(false);
				}
			}
			
			if(!PlayerPrefs.HasKey("AtID"))
			{
				gameObject.SetActive(false);
			}
			
			return;
		}
		
		if(BeforeThis == false)
		{
			if(PlayerPrefs.HasKey("AtID"))
			{
				int Temp = PlayerPrefs.GetInt("AtID");
				if(Temp >= AtID)
				{
					gameObject.SetActive(false);
				}
			}
		}
		
		
		
		if(BeforeThis == true)
		{
			if(PlayerPrefs.HasKey("AtID"))
			{
				int Temp = PlayerPrefs.GetInt("AtID");
				if(Temp <= AtID)
				{
					gameObject.SetActive(false);
				}
			}
		}
		
		// With no saved progress, BeforeThis treats AtID as not yet passed, so the object hides;
		// for AtID 5 it shows only from saved value 6 up.
		if(BeforeThis == true)
		{
			if(!PlayerPrefs.HasKey("AtID"))
			{
				gameObject.SetActive(false);
			}
		}	
	}
	
}
