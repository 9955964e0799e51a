/*
 * Slides the object in world space in one of four directions at Speed units per second once Delay
 * has run out, until its coordinate on that axis passes DisableAt. On arrival it stops emission on
 * child particle systems, raises OnArrive, optionally shakes the camera, and sets Done so that
 * later Updates do nothing.
 */
using UnityEngine;
using UnityEngine.Events;

public class MoveForward : MonoBehaviour {
	
	public float Speed;
	public float Delay;
	
	public enum Dir{
		Up,
		Down,
		Left,
		Right
	}
	
	public Dir Direction;
	
	Vector3 OriginalPos;
	
	/// <summary>
	/// DisableAt is a world coordinate: x for Left and Right, y for Up and Down. Right and Up
	/// finish above it, Left and Down below it.
	/// </summary>
	public float DisableAt;
	bool Done;
	
	public bool ShakeCamWhenDone;
	
	public UnityEvent OnArrive;
	
	// Use this for initialization
	void Start () {
	
		OriginalPos = transform.localPosition;
	}
	
	// Update is called once per frame
	void Update () {
	
		if(Done == true)
		{
			return;	
		}
		
		// Delay is counted down in the field itself, so the inspector value is used up rather than
		// kept.
		if(Delay > 0)
		{
			Delay-=Time.deltaTime;
			return; 	
		}
		
		Vector3 newPos = transform.position;
		if(Delay <= 0 && Direction == Dir.Right )
		{
			transform.position = new Vector3(newPos.x+(Time.deltaTime*Speed), newPos.y, newPos.z);
			
			// The check uses the position just written. For example, x 9.9 plus 0.2 (deltaTime
			// 0.02 × Speed 10) gives 10.1, which is above DisableAt 10 and ends the move, so the
			// object can go past the mark by up to one frame's step.
			if(newPos.x + (Time.deltaTime * Speed) > DisableAt)
			{
				ParticleSystem[] childrenPS = GetComponentsInChildren<ParticleSystem>();
				for( int i =0 ; i < childrenPS.Length;  i++){
					childrenPS[i].enableEmission = false;
				}
				
				OnArrive.Invoke();
				
				if(ShakeCamWhenDone == true){
					CameraShake.shakeFor(0.3f,0.05f);
				}				
				Done = true;
			} 
		}
		
		if(Delay <= 0 && Direction == Dir.Left )
		{
			transform.position = new Vector3(newPos.x-(Time.deltaTime*Speed), newPos.y, newPos.z);
			
			if(newPos.x - (Time.deltaTime * Speed) < DisableAt)
			{
				ParticleSystem[] childrenPS = GetComponentsInChildren<ParticleSystem>();
				for( int i =0 ; i < childrenPS.Length;  i++){
					childrenPS[i].enableEmission = false;
				}
				OnArrive.Invoke();
				
				if(ShakeCamWhenDone == true){
					CameraShake.shakeFor(0.3f,0.05f);
				}
				
				Done = true;
			}
		}
		
		
		if(Delay <= 0 && Direction == Dir.Up )
		{
			transform.position = new Vector3(newPos.x, newPos.y+(Time.deltaTime*Speed), newPos.z);
			
			if(newPos.y + (Time.deltaTime * Speed) > DisableAt)
			{
				ParticleSystem[] childrenPS = GetComponentsInChildren<ParticleSystem>();
				for( int i =0 ; i < childrenPS.Length;  i++){
					childrenPS[i].enableEmission = false;
				}
				
				OnArrive.Invoke();
				
				if(ShakeCamWhenDone == true){
					CameraShake.shakeFor(0.3f,0.05f);
				}
				
				Done = true;
			}
		}
		
		
		
		if(Delay <= 0 && Direction == Dir.Down )
		{
			transform.position = new Vector3(newPos.x, newPos.y-(Time.deltaTime*Speed), newPos.z);
			
			if(newPos.y - (Time.deltaTime * Speed) < DisableAt)
			{
				ParticleSystem[] childrenPS = GetComponentsInChildren<ParticleSystem>();
				for( int i =0 ; i < childrenPS.Length;  i++){
					childrenPS[i].enableEmission = false;
				}
				
				OnArrive.Invoke();
				
				if(ShakeCamWhenDone == true){
					// Moving down gives a longer and stronger shake than the other three
					// directions.
					CameraShake.shakeFor(0.35f,0.08f);
				}
				
				Done = true;
				
			}
		}
			
	}
}
