/*
 * Scrolls the distortion on the renderer's first shared material. OffsetAt grows by atSpeed per
 * second and is written each frame to four Y scroll properties, or to the four X ones when Axis_X
 * is set. Other renderers that share the material show the same scroll.
 */
using UnityEngine;

public class OffsetAnimator : MonoBehaviour {
	
	Material Mat;
	float OffsetAt;
	public float atSpeed;
	
	public bool Axis_X;
	
	// Use this for initialization
	void Start () {
		
		Mat =  this.GetComponent<MeshRenderer>().sharedMaterials[0];
	}
	
	// Update is called once per frame
	void Update () {
		
		OffsetAt+= Time.deltaTime*atSpeed;
		
		if(Axis_X == false){
			Mat.SetFloat("_DistortionScrollY",OffsetAt);
			Mat.SetFloat("_DistortionScrollY2",OffsetAt);
			Mat.SetFloat("_DistortionScrollY3",OffsetAt);
			Mat.SetFloat("_DistortionScrollY4",OffsetAt);
		}
		
		if(Axis_X == true){
			Mat.SetFloat("_DistortionScrollX",OffsetAt);
			Mat.SetFloat("_DistortionScrollX2",OffsetAt);
			Mat.SetFloat("_DistortionScrollX3",OffsetAt);
			Mat.SetFloat("_DistortionScrollX4",OffsetAt);
		}
	}
}
