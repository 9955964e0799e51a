/*
 * One piece on the board. GameController moves it by whole cells in local position (Down is +y,
 * Up is -y, Right is +x, Left is -x), sends it to a target with MoveOut, and kills it with Die.
 * While it moves it counts in GameController.CurrentlyMovingJewels, so the board waits until every
 * jewel has arrived. SndName is its match sound and tells its kind: "Fire_Match", "Ice_Match" or
 * "Pet_Match".
 */
using UnityEngine;

public class Jewel : MonoBehaviour {
	
	public enum Movement {
		Up,
		Down,
		Left,
		Right
	}
	
	public string SndName = "";
	
	/// <summary>
	/// How much one matched jewel of this kind adds to its bar on the player's turn.
	/// </summary>
	public float BarAdd;
	
	/// <summary>
	/// Cells per second.
	/// </summary>
	public float Speed = 8f;
	public float DeathTime = 0.2f;
	
	/// <summary>
	/// The idle hint: while true the jewel's sprite blinks.
	/// </summary>
	[HideInInspector] public bool alpha;
	[HideInInspector] public bool Dead;
	
	bool Moving;
	Vector3 Target;
	
	public void Move(int direction) {
		Move((Movement)direction, 1);
	}
	
	public void Move(Movement direction, int cells) {
		Vector3 step = new Vector3(0, 1, 0);
		if(direction == Movement.Up) {
			step = new Vector3(0, -1, 0);
		}
		if(direction == Movement.Left) {
			step = new Vector3(-1, 0, 0);
		}
		if(direction == Movement.Right) {
			step = new Vector3(1, 0, 0);
		}
		MoveOut((Moving ? Target : transform.localPosition) + step * cells);
	}
	
	public void MoveOut(Vector3 target) {
		if(!Moving) {
			Moving = true;
			GameController.CurrentlyMovingJewels++;
		}
		Target = target;
	}
	
	/// <summary>
	/// The jewel stays DeathTime seconds for its death, then reports Dead and is destroyed.
	/// </summary>
	public void Die() {
		Invoke("Remove", DeathTime);
	}
	
	void Remove() {
		Dead = true;
		Destroy(gameObject);
	}
	
	// Update is called once per frame
	void Update () {
		
		if(Moving) {
			transform.localPosition = Vector3.MoveTowards(transform.localPosition, Target, Speed * Time.deltaTime);
			if(transform.localPosition == Target) {
				transform.localPosition = Target;
				Moving = false;
				GameController.CurrentlyMovingJewels--;
			}
		}
		
		SpriteRenderer sr = GetComponent<SpriteRenderer>();
		if(sr != null) {
			sr.color = new Color(sr.color.r, sr.color.g, sr.color.b, alpha ? Mathf.Abs(Mathf.Sin(Time.time * 4f)) : 1f);
		}
	}
}
