/*
 * An empty component: its Start method does nothing.
 */
using UnityEngine;

public class LowerRes : MonoBehaviour {
	
	// Use this for initialization
	void Start () {
	
	}
}
