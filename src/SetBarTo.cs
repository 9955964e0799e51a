using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Eases an Image's fill toward a percentage passed to SetBarTarget after a 0.7 second pause, and
/// places an optional flare object at the bar's moving edge while the fill changes.
/// </summary>
[RequireComponent (typeof(Image))] 
public class SetBarTo : MonoBehaviour {
	
	float TargetVal;
	float Delay;
	float currentVelo;
	
	Image img;
	
	public GameObject FlareObj;
	
	public Canvas mainCanvas;
	
	// Use this for initialization
	void Start () {
		
		img = GetComponent<Image>();
		
		TargetVal = img.fillAmount;
	}
	
	// Update is called once per frame
	void Update () {
		
		
		if(Delay > 0)
		{
			Delay-=Time.deltaTime;
			return;
		}
		
		float lastFill = img.fillAmount;
		img.fillAmount = Mathf.SmoothDamp(img.fillAmount, TargetVal, ref currentVelo, 0.1f);
		
		// SmoothDamp may come to rest a float step short of the target, so the flare shows only
		// while the fill still moves.
		if(FlareObj != null && TargetVal != img.fillAmount && lastFill != img.fillAmount){
			// Full fill puts the flare at 670 and empty fill at 815, before canvas scaling and the
			// 12 offset; for example, fill 0.5 gives 0.5 × 145 + 670 = 742.5.
			float FlarePos = (1-img.fillAmount);
			FlarePos*=145;
			FlarePos+=670;
			FlareObj.SetActive(true);
			FlareObj.transform.position = new Vector3(FlarePos*mainCanvas.scaleFactor - 12,FlareObj.transform.position.y,FlareObj.transform.position.z);
		} else if(FlareObj != null) {
			FlareObj.SetActive(false);
		}

		
		
	}
	
	public void SetBarTarget(int Percentage)
	{
		TargetVal = Percentage/100.0f;
		Delay = 0.7f;
	}

	
}
