/*
 * Holds the colour lookup textures of the environments. ChangeLUTexture puts the chosen one on the
 * main camera's AmplifyColorEffect.
 */
using UnityEngine;

public class ChangeLUT : MonoBehaviour {
	
	public Texture[] LUTextures;
	
	public void ChangeLUTexture(int ID) {
		
		Camera.main.GetComponent<AmplifyColorEffect>().LutTexture = LUTextures[ID];
	}
}
