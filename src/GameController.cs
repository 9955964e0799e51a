/*
 * Runs one battle on a grid of jewel objects. The player and then the enemy take turns swapping
 * adjacent jewels, lines of three or more are removed, and columns fall and refill. Start reads
 * saved progress from PlayerPrefs to pick the enemy, the jewel prefabs, the effect objects, the
 * environment and the player's health, then calls Reset to build a board with no ready match and
 * at least one possible move. Each frame, Update first fires any attack whose bar target in
 * BarTargets is full, then holds everything while AttackDelay runs, then checks for a win or a
 * loss. Only after that does the board logic run: validate the swap, remove triplets, wait out
 * delayDrop, drop columns and check cascades, followed by the turn hand-over and mouse input.
 * Matching and moves all read the static jewelMapPosition grid and compare jewels by GameObject
 * name.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;

using DarkTonic.MasterAudio;

public class GameController : MonoBehaviour {
    
    /// <summary>
    /// Update returns before any board work while the state is RESETING, which Reset sets while it
    /// rebuilds the grid. Hints and mouse input are reached only in PLAYING or SWAPPING.
    /// </summary>
    public enum BState {
		PLAYING,
		DROP_JEWELS,
		SWAPPING,
		GAMEOVER,
		RESETING
	}

	/// <summary>
	/// Start casts the saved EnemyID to this enum and uses the same number to index Enemies, so a
	/// value's position here and its slot in the Enemies array stand for the same saved enemy.
	/// </summary>
	public enum Enemy {
		DarkDragon,
		AncientDemon,
		Shadowhound,
		WhiteWyrm,
		Hellhound,
		SlitheringMenace,
		Centaur,
		TwinDrake,
		IceDragon,
		Minotaur,
		PhoenixWarrior,
		FireMage,
		DarkSentinel,
		EntGuardian,
		BirdOfPrey,
		WaterGuardian,
		Scorpicore,
		CultistOfWater,
		Vanguard,
		WhiteDrake,
		DragonWhisperer,
		FireGuardian,
		DesertGuardian,
		WildDrake,
		ZealotOfWater,
		Lionheart,
		GriffinSpawn,
		VenomousShade,
		WarriorOfLight,
		MechanicalKnight,
		MechanicalArcher,
		MechanicalWarrior,
		MechanicalChampion,
		IceGuardian,
		DeadSteed,
		DemonEnforcer,
		VampireLord,
		BoneDragon,
		Death,
		DemonSpawn,
		ShadowDragon,
		InfestedDemon,
		IronGuardian
	}

	/// <summary>
	/// ProcessAI reads this value. PreferFire and PreferIce take the first listed move in which
	/// either jewel's SndName is "Fire_Match" or "Ice_Match". DefaultRandom, or a preference with
	/// no such move, picks a random listed move.
	/// </summary>
	public enum EnemyAI {
		DefaultRandom,
		PreferFire,
		PreferIce
	}

	public bool IsTut;
	public Enemy CurrentEnemy;
	[HideInInspector]
	public int CurrentEnemyID;
    public Canvas mainCanvas;
    public ChangeLUT ChangeLUTTex;

    /// <summary>
    /// Per-enemy tuning, selected by CurrentEnemyID. Each player fire or ice attack removes
    /// 1/HitCount of the enemy bar minus the matching resistance. A FireResistance of 990 or more
    /// stops both fire and ice damage. Exactly 999 lets the pet attack take 0.5 off the enemy bar
    /// instead.
    /// </summary>
    [System.Serializable]
	public class EnemySettings {
		public GameObject EnemyObj;
		public GameObject EnemyFaceObj;
		public float FireResistance;
		public float IceResistance;
		public bool Vampirism;
		public bool Poison;
		public bool Mechanical;
		public bool Undead;
		public bool Demon;
		/// <summary>
		/// Worked example: HitCount 5 with FireResistance 0.05 gives 1/5 - 0.05 = 0.15 of the enemy
		/// bar per fire attack.
		/// </summary>
		public float HitCount;
		/// <summary>
		/// Subtracted from PlayerHitCount at the end of Start, so a positive value makes each enemy
		/// hit remove a larger share of the player bar.
		/// </summary>
		public int PlayerHitCountModifier;
		public float FireAdd;
		public float IceAdd;
		public GameObject AttackObj;
		public float AttackDelay;
		public EnemyAI EnemyAIType;
		public int XPWorth;
	}
	/// <summary>
	/// Shared static counter. Update waits while it is above zero, and Reset and
	/// PopulateWithNewJewels zero it before rebuilding.
	/// </summary>
	public static int CurrentlyMovingJewels;
	protected BState theBoardState;
	protected bool isActive;
	protected bool canSwap;
	/// <summary>
	/// Jewels already taken out of the grid but still dying. UpdateJewelRemains drops each entry
	/// once its Jewel reports Dead.
	/// </summary>
	List<GameObject> jewelRemains;
	bool needToDropJewels;
	int totalRemovedJewels;
	public GameObject SelectedJewel;

	/// <summary>
	/// The jewel currently showing a hint. It is cleared with alpha set to false as soon as the
	/// mouse is pressed.
	/// </summary>
	Jewel tip;
	bool needToCheckCascades;

	bool mouseLeftDown;
	int totalTriplets;

	public GameObject[] jewels;
	public GameObject FadeIn;
	[HideInInspector]
	public float XPCollected;

	/// <summary>
	/// Indexed [x, y], with null meaning an empty cell. Increasing y is the Jewel.Movement.Down
	/// direction, and refills enter above row 0.
	/// </summary>
	public static GameObject[,] jewelMapPosition;
	public GameObject DummyJewel;
	public GameObject MechanicalJewel;
	public GameObject[] ReplacementJewels;
    
    /// <summary>
    /// A is the cell pressed first and B the target cell. Init sets all four coordinates to -1, so
    /// IsLegalSwap rejects the swap until both cells are filled in.
    /// </summary>
    struct theSwap {
		public bool twiceClick;
		public int jewelAx, jewelAy;
		public int jewelBx, jewelBy;
		public bool isActive;
		
		public void Init() {
			jewelAx = jewelAy = -1;
			jewelBx = jewelBy = -1;
			isActive = false;
			twiceClick = false;
		}
	}
	theSwap swapping;
	/// <summary>
	/// Set right after a swap starts. Once movement ends, Update counts matches and either swaps
	/// back when there are none or removes the triplets.
	/// </summary>
	bool validateSwap;
	
	public int boardSize;
	/// <summary>
	/// Seconds Update waits before any further board work. RemoveTriplets and DestroyJewelType set
	/// 0.3 so the removals can play before columns fall, and the turn hand-over sets 0.5 before the
	/// enemy moves.
	/// </summary>
	float delayDrop;

	[HideInInspector]
	public float AttackDelay;

	List<GameObject> hintJewels;
	/// <summary>
	/// HowManyMovesLeft fills these together. Each EnemyMoves entry is a swap that creates a match,
	/// and hintJewels holds both jewels of each such pair.
	/// </summary>
	List<EnemyMoves> eMoves;
	float hintTimer, hintDelay;

	int baseScore;
	int longestChain;

	protected int mouseClickX, mouseClickY;

	public Texture2D flash;
	public static bool flashIt;
	float aFlash = 1f;

    private float ScoreBoostTimer;
    private int ScoreBoostValue;
    public Transform TheBoard;

    public int TotalScore;

	int skullInitial = 100;

	/// <summary>
	/// Index roles as used by Update: 0 triggers the fire attack, 1 the ice attack, 2 the pet
	/// attack, 3 and 4 the enemy attack, 5 is enemy health and 6 is player health.
	/// </summary>
	public Image[] Bars;

	/// <summary>
	/// Turn handshake. PlayerTurn becomes true when the board settles with PlayerMoved false. A
	/// removal during the player's turn, which clears canSwap, sets PlayerMoved, and the next
	/// settled board hands the turn to ProcessAI.
	/// </summary>
	public bool PlayerTurn;
	bool PlayerMoved;

	public Animator Girl_Anim;

	/// <summary>
	/// One candidate swap from (atX, atY) to its right neighbour (x + 1) or its neighbour at y + 1,
	/// as recorded by HowManyMovesLeft.
	/// </summary>
	public class EnemyMoves {
		public int atX, atY;
		public int toX, toY;
	}

	public GameObject[] AttackFX;

	public EnemySettings[] Enemies;

	/// <summary>
	/// Target fill for each bar. Game logic reads and writes these values, and the Bars images are
	/// only eased toward them in Update.
	/// </summary>
	[HideInInspector]
	public float[] BarTargets;
	/// <summary>
	/// Number of enemy hits that empty bar 6: each hit removes 1/PlayerHitCount of it.
	/// </summary>
	[HideInInspector]
	public float PlayerHitCount;

	[HideInInspector]
	public int PetCnt;

	[HideInInspector]
	public bool TutIsDone;

	bool ActivatedPoisonFX;
	/// <summary>
	/// Seconds of poison left after a poisonous enemy's hit.
	/// </summary>
	float WasHitCounter;

	[HideInInspector]
	public int BonusAttack;
	[HideInInspector]
	public int BonusFire;
	[HideInInspector]
	public int BonusIce;
	/// <summary>
	/// Magical adds half of the base 1/HitCount damage to fire and ice attacks. DemonDeflect queues
	/// the deflect effect after a fire attack on a Demon. SecretPet adds 0.1 extra healing per pet
	/// attack.
	/// </summary>
	bool Magical;
	bool DemonDeflect;
	bool SecretPet;


	/// <summary>
	/// The jewel prefab swaps must all happen before Reset, because ResetJewels instantiates from
	/// the jewels array.
	/// </summary>
	void Start () {
		// Without a saved PetCount, slot 4 spawns DummyJewel. With one, the pet bar's parent is
		// shown and PetCnt is loaded, and Update needs PetCnt of at least 1 to fire the pet
		// attack.
		if(!PlayerPrefs.HasKey("PetCount")) {
			jewels[4] = DummyJewel;
		}
		if(PlayerPrefs.HasKey("PetCount"))
		{
			if(Bars.Length > 2 && Bars[2] != null) {
				Bars[2].gameObject.transform.parent.gameObject.SetActive(true);
			}
			PetCnt = PlayerPrefs.GetInt("PetCount");
		}
		BonusFire = PlayerPrefs.GetInt("BonusFire");
		BonusIce = PlayerPrefs.GetInt("BonusIce");
		BonusAttack = PlayerPrefs.GetInt("BonusAttack");
		// The AtID checks are cumulative: each higher threshold hides the objects the lower ones
		// showed and rebinds AttackFX[19], the object Escape shows. For example, AtID 16 runs the
		// first two blocks, ending with AttackFX[33] active and AttackFX[19] pointing at
		// AttackFX[35].
		if(PlayerPrefs.HasKey("AtID") && AttackFX.Length > 24 && AttackFX[24] != null) {
			if(PlayerPrefs.GetInt("AtID") >= 11) {
				AttackFX[24].SetActive(false);
				AttackFX[25].SetActive(true);
				AttackFX[19] = AttackFX[34];
			}
			if(PlayerPrefs.GetInt("AtID") >= 15) {
				AttackFX[24].SetActive(false);
				AttackFX[25].SetActive(false);
				AttackFX[33].SetActive(true);
				AttackFX[19] = AttackFX[35];
			}
			if(PlayerPrefs.GetInt("AtID") >= 23) {
				AttackFX[24].SetActive(false);
				AttackFX[25].SetActive(false);
				AttackFX[33].SetActive(false);
				AttackFX[44].SetActive(true);
				AttackFX[19] = AttackFX[45];
			}
		}
		// Bonus levels 2, 3 and 4 or more choose ReplacementJewels 0–2, 3–5 or 6–8 for the ice
		// (slot 0), fire (slot 1) and attack (slot 3) jewels. The levels exclude one another, so
		// at most one replacement per slot applies.
		if(ReplacementJewels.Length >= 9) {
			if(BonusIce == 2) {
				jewels[0] = ReplacementJewels[0];
			}
			if(BonusFire == 2) {
				jewels[1] = ReplacementJewels[1];
			}
			if(BonusAttack == 2) {
				jewels[3] = ReplacementJewels[2];
			}
			if(BonusIce == 3) {
				jewels[0] = ReplacementJewels[3];
			}
			if(BonusFire == 3) {
				jewels[1] = ReplacementJewels[4];
			}
			if(BonusAttack == 3) {
				jewels[3] = ReplacementJewels[5];
			}
			if(BonusIce >= 4) {
				jewels[0] = ReplacementJewels[6];
			}
			if(BonusFire >= 4) {
				jewels[1] = ReplacementJewels[7];
			}
			if(BonusAttack >= 4) {
				jewels[3] = ReplacementJewels[8];
			}
		}
		// A missing EnemyID key reads as 0, so the first enemy is used.
		CurrentEnemyID = PlayerPrefs.GetInt("EnemyID");
		CurrentEnemy = (Enemy)CurrentEnemyID;
		// Mechanical enemies replace jewel slot 2 before the board is built.
		if(Enemies[CurrentEnemyID].Mechanical) {
			jewels[2] = MechanicalJewel;
		}
		Reset();
		FadeIn.SetActive(true);
		// Every enemy and face object is hidden first, so only the current one stays visible.
		for(int i = 0; i < Enemies.Length; i++) {
			if(Enemies[i].EnemyObj != null)
			{
				Enemies[i].EnemyObj.SetActive(false);
				Enemies[i].EnemyFaceObj.SetActive(false);
			}
		}
		if(Enemies.Length > CurrentEnemyID) {

			Enemies[CurrentEnemyID].EnemyObj.SetActive(true);
			Enemies[CurrentEnemyID].EnemyFaceObj.SetActive(true);

			if(Enemies[CurrentEnemyID].Vampirism) {
				AttackFX[28].SetActive(true);
			}
			if(Enemies[CurrentEnemyID].Poison) {
				AttackFX[29].SetActive(true);
			}
			if(Enemies[CurrentEnemyID].Mechanical) {
				AttackFX[39].SetActive(true);
			}
			if(Enemies[CurrentEnemyID].Undead) {
				AttackFX[41].SetActive(true);
				AttackFX[46].SetActive(true);
				AttackFX[47].SetActive(false);
			}
			if(Enemies[CurrentEnemyID].Demon) {
				AttackFX[48].SetActive(true);
			}
			// Resistance indicators: a value strictly between 0.01 and 0.15 shows one marker, and
			// 0.15 or more shows a stronger one. A FireResistance of 990 or more swaps both
			// stronger markers for AttackFX[51].
			if(Enemies[CurrentEnemyID].FireResistance > 0.01f && Enemies[CurrentEnemyID].FireResistance < 0.15f) {
				AttackFX[12].SetActive(true);
			}
			if(Enemies[CurrentEnemyID].IceResistance > 0.01f && Enemies[CurrentEnemyID].IceResistance < 0.15f) {
				AttackFX[13].SetActive(true);
			}
			if(Enemies[CurrentEnemyID].IceResistance >= 0.15f) {
				AttackFX[27].SetActive(true);
			}
			if(Enemies[CurrentEnemyID].FireResistance >= 0.15f) {
				AttackFX[32].SetActive(true);
			}
			if(Enemies[CurrentEnemyID].FireResistance >= 990.0f) {
				AttackFX[27].SetActive(false);
				AttackFX[32].SetActive(false);
				AttackFX[51].SetActive(true);
			}

			// Targets start at each bar's scene fill, so nothing jumps when easing begins.
			BarTargets = new float[Bars.Length];

			for(int i = 0; i < BarTargets.Length; i++) {
				BarTargets[i] = Bars[i].fillAmount;
			}

			// A first run stores 6 hits as the saved player health.
			if(PlayerPrefs.HasKey("PlayerHP")) {
				PlayerHitCount = PlayerPrefs.GetFloat("PlayerHP");
			}
			if(!PlayerPrefs.HasKey("PlayerHP")) {
				PlayerHitCount = 6.0f;
				PlayerPrefs.SetFloat("PlayerHP", 6.0f);
			}

			// Each EnvID from 1 to 8 hides AttackFX[6], shows its own backdrop, enables the
			// AmplifyColorEffect on the main camera and picks a lookup texture index. Any other
			// value keeps the default scene look.
			if(PlayerPrefs.GetInt("EnvID") == 1) {
				AttackFX[6].SetActive(false);
				AttackFX[7].SetActive(true);
				Camera.main.GetComponent<AmplifyColorEffect>().enabled = true;
				ChangeLUTTex.ChangeLUTexture(0);
			}
			if(PlayerPrefs.GetInt("EnvID") == 2) {
				AttackFX[6].SetActive(false);
				AttackFX[8].SetActive(true);
				Camera.main.GetComponent<AmplifyColorEffect>().enabled = true;
				ChangeLUTTex.ChangeLUTexture(1);
			}
			if(PlayerPrefs.GetInt("EnvID") == 3) {
				AttackFX[6].SetActive(false);
				AttackFX[14].SetActive(true);
				Camera.main.GetComponent<AmplifyColorEffect>().enabled = true;
				ChangeLUTTex.ChangeLUTexture(2);
			}
			if(PlayerPrefs.GetInt("EnvID") == 4) {
				AttackFX[6].SetActive(false);
				AttackFX[26].SetActive(true);
				Camera.main.GetComponent<AmplifyColorEffect>().enabled = true;
				ChangeLUTTex.ChangeLUTexture(3);
			}
			if(PlayerPrefs.GetInt("EnvID") == 5) {
				AttackFX[6].SetActive(false);
				AttackFX[31].SetActive(true);
				Camera.main.GetComponent<AmplifyColorEffect>().enabled = true;
				ChangeLUTTex.ChangeLUTexture(3);
			}
			if(PlayerPrefs.GetInt("EnvID") == 6) {
				AttackFX[6].SetActive(false);
				AttackFX[38].SetActive(true);
				Camera.main.GetComponent<AmplifyColorEffect>().enabled = true;
				ChangeLUTTex.ChangeLUTexture(3);
			}
			if(PlayerPrefs.GetInt("EnvID") == 7) {
				AttackFX[6].SetActive(false);
				AttackFX[42].SetActive(true);
				Camera.main.GetComponent<AmplifyColorEffect>().enabled = true;
				ChangeLUTTex.ChangeLUTexture(4);
			}
			if(PlayerPrefs.GetInt("EnvID") == 8) {
				AttackFX[6].SetActive(false);
				AttackFX[53].SetActive(true);
				Camera.main.GetComponent<AmplifyColorEffect>().enabled = true;
				ChangeLUTTex.ChangeLUTexture(4);
			}

			// Saved challenge values unlock extras: FireMage_Challenge 3 sets 7 hits, overriding
			// the saved value, Mechanical 5 turns on Magical, and Death 2 turns on SecretPet.
			Magical = false;
			if(PlayerPrefs.HasKey("FireMage_Challenge")) {
				if(PlayerPrefs.GetInt("FireMage_Challenge") == 3) {
					AttackFX[15].SetActive(true);
					PlayerHitCount = 7.0f;
				}
			}
			if(PlayerPrefs.HasKey("Mechanical")) {
				if(PlayerPrefs.GetInt("Mechanical") == 5) {
					AttackFX[40].SetActive(true);
					Magical = true;
				}
			}

			if(PlayerPrefs.HasKey("Death")) {
				if(PlayerPrefs.GetInt("Death") == 2) {
					AttackFX[52].SetActive(true);
					SecretPet = true;
				}
			}

			// Example: 6 hits with a modifier of 2 leaves 4, so each enemy attack removes 0.25 of
			// bar 6.
			if(Enemies[CurrentEnemyID].PlayerHitCountModifier != 0) {
				PlayerHitCount -= Enemies[CurrentEnemyID].PlayerHitCountModifier;
			}
		}
	}

	/// <summary>
	/// Schedules the same fall that RemoveTriplets uses: Update calls CheckForFallingJewels once
	/// the 0.3 s delay runs out.
	/// </summary>
	public void DropJewels() {
		needToDropJewels = true;
		delayDrop = 0.3f;
	}
	
	/// <summary>
	/// Destroys every cell, then fills row by row from (0, 0). Cells not yet filled are null and
	/// count as empty, so any match CountMatch3 finds must involve the jewel just placed; that
	/// jewel is re-rolled until no match remains.
	/// </summary>
	void ResetJewels() {
		for(int y=0; y<boardSize; y++) {
			for(int x=0; x<boardSize; x++) {
				Destroy(jewelMapPosition[x, y]);
				jewelMapPosition[x, y] = null;
			}
		}
		for(int y=0; y<boardSize; y++) {
			for(int x=0; x<boardSize; x++) {				
				GameObject jwl = jewels[UnityEngine.Random.Range(0, jewels.Length)];
				GameObject jewelObj = (GameObject)Instantiate(jwl, new Vector3(x, y, 0), jewels[0].transform.localRotation);
				// Stripping "(Clone)" makes every copy of a prefab share the prefab's name.
				// Matching, "Rock" checks and DestroyJewelType all compare names.
				jewelObj.name = jewelObj.name.Replace("(Clone)", string.Empty);
				jewelMapPosition[x, y] = jewelObj;
				jewelObj.transform.parent = TheBoard;
				jewelObj.transform.localPosition = new Vector3(x, y, 0.0f);
				while(true) {
					if(CountMatch3() > 0) {
						Destroy(jewelMapPosition[x, y]);
						GameObject jwl2 = jewels[UnityEngine.Random.Range(0, jewels.Length)];
						GameObject jewelObj2 = (GameObject)Instantiate(jwl2, new Vector3(x, y, 0), jewels[0].transform.localRotation);
						jewelObj2.name = jewelObj2.name.Replace("(Clone)", string.Empty);
						jewelMapPosition[x, y] = jewelObj2;
						jewelObj2.transform.parent = TheBoard;
						jewelObj2.transform.localPosition = new Vector3(x, y, 0.0f);
					} else {
						break;
					}
				}

			}
		} 
	}

	public void AddFireTutorial() {
		BarTargets[0] += 0.5f;
	}

	/// <summary>
	/// Rebuilds the grid and every per-board list, then repeats ResetJewels until HowManyMovesLeft
	/// finds at least one scoring swap. That guarantees eMoves is not empty for ProcessAI.
	/// </summary>
	public void Reset() {
		// Sizes below 3 could never hold a line of three, so they fall back to 8.
		if(boardSize < 3) {
			boardSize = 8;
		}
		theBoardState = BState.RESETING;
		jewelMapPosition = new GameObject[boardSize, boardSize];
		mouseClickY = -1;
		mouseClickX = -1;
		CurrentlyMovingJewels = 0;
		needToDropJewels = false;
		totalRemovedJewels = 0;
		validateSwap = false;

		hintTimer = 0.0f;
		hintDelay = 5.0f;

		baseScore = 100;
		longestChain = 0;

		isActive = true;
		canSwap = true;

		hintJewels = new List<GameObject>(16);
		eMoves = new List<EnemyMoves>(16);
		jewelRemains = new List<GameObject>(16);

        do {
			ResetJewels();
			movesLeft = HowManyMovesLeft();
		} while(movesLeft == 0);

		theBoardState = BState.PLAYING;
	}

	/// <summary>
	/// A howMuch of 0 removes every jewel with that name. Otherwise it removes at most howMuch of
	/// them, scanning rows from (0, 0). The fall, shake, sound and screen flash are set up only if
	/// something was removed.
	/// </summary>
	public void DestroyJewelType(string tagType, int howMuch) {
		int removed = 0;
		if(howMuch == 0) {
			for(int y=0; y<boardSize; y++) {
				for(int x=0; x<boardSize; x++) {
					if(IsJewelAt(x, y) && jewelMapPosition[x, y].name == tagType) {
						RemoveJewelAt(x, y);
						removed++;
					}
				}
			}
		
		} else {
			
			for(int y=0; y<boardSize; y++) {
				for(int x=0; x<boardSize; x++) {
					if(IsJewelAt(x, y) && jewelMapPosition[x, y].name == tagType) {
						if(removed < howMuch) {
							RemoveJewelAt(x, y);
						removed++;
						}
					}
				}
			}
	
		}
		
		if(removed > 0) {
			needToDropJewels = true;
			delayDrop = 0.3f;
			canSwap = false;
			CameraShake.shakeFor(0.5f, 0.1f);
			MasterAudio.PlaySoundAndForget("Impact_Flash");
			flashIt = true;
		}
	}
	
	/// <summary>
	/// Applies the enemy's move through the same SwapJewels and validateSwap path the player uses.
	/// Setting PlayerMoved to false means the turn passes back once the board settles.
	/// </summary>
	public void ProcessAI() {
		if(Enemies[CurrentEnemyID].EnemyAIType == EnemyAI.PreferFire || Enemies[CurrentEnemyID].EnemyAIType == EnemyAI.PreferIce) {
			for(int i = 0; i < eMoves.Count; i++) {
				if(IsJewelAt(eMoves[i].atX, eMoves[i].atY) && IsJewelAt(eMoves[i].toX, eMoves[i].toY)) {
					var j1 = jewelMapPosition[eMoves[i].atX, eMoves[i].atY].GetComponent<Jewel>();
					var j2 = jewelMapPosition[eMoves[i].toX, eMoves[i].toY].GetComponent<Jewel>();
					if((Enemies[CurrentEnemyID].EnemyAIType == EnemyAI.PreferFire && (j1.SndName == "Fire_Match" || j2.SndName == "Fire_Match")) ||
						(Enemies[CurrentEnemyID].EnemyAIType == EnemyAI.PreferIce && (j1.SndName == "Ice_Match" || j2.SndName == "Ice_Match"))) {
						PlayerMoved = false;

						swapping.Init();
						swapping.jewelAx = eMoves[i].atX;
						swapping.jewelAy = eMoves[i].atY;
						swapping.jewelBx = eMoves[i].toX;
						swapping.jewelBy = eMoves[i].toY;
						SwapJewels(swapping);
						
						validateSwap = true;
						return;
					}
				}
			}
		}
		// Relies on eMoves being non-empty. HowManyMovesLeft fills it whenever its count is above
		// zero, and Reset and CheckForCascades rebuild the board when that count is zero.
		var m = eMoves[UnityEngine.Random.Range(0, eMoves.Count)];
		
		PlayerMoved = false;
		swapping.Init();
		swapping.jewelAx = m.atX;
		swapping.jewelAy = m.atY;
		swapping.jewelBx = m.toX;
		swapping.jewelBy = m.toY;
		SwapJewels(swapping);
		
		validateSwap = true;
	}

	/// <summary>
	/// Records the fight as reached and stores XP as XPWorth, or 50 when no enemy entry exists for
	/// CurrentEnemyID.
	/// </summary>
	public void WinTut()
	{
		PlayerPrefs.SetInt("AtID", PlayerPrefs.GetInt("FightID"));
		if(Enemies != null && Enemies.Length > CurrentEnemyID && Enemies[CurrentEnemyID] != null) {
			XPCollected += Enemies[CurrentEnemyID].XPWorth;
		}
		if(Enemies == null || Enemies.Length <= CurrentEnemyID || Enemies[CurrentEnemyID] == null) {
			XPCollected += 50f;
		}
		PlayerPrefs.SetInt("XPAdd", (int)XPCollected);
	}

	int movesLeft;

	/// <summary>
	/// Used when no scoring swap is left. Every jewel is sent to die, a fresh board with at least
	/// one move is generated, and each new jewel starts boardSize cells toward negative y and moves
	/// Down boardSize cells into place, so the whole board drops in.
	/// </summary>
	void PopulateWithNewJewels() {
		CurrentlyMovingJewels = 0;
		theBoardState = BState.PLAYING;
		needToDropJewels = false;
		canSwap = true;

		for(int y = 0; y < boardSize; y++) {
			for(int x=0; x < boardSize; x++) {
				if(IsJewelAt(x, y)) {
					GameObject currentJewel = jewelMapPosition[x, y];
					Jewel jwl = currentJewel.GetComponent<Jewel>();

					jewelMapPosition[x, y] = null;
					jwl.Die();
					jewelRemains.Add(currentJewel);
				}
			}
		}

		do {
			ResetJewels();
			movesLeft = HowManyMovesLeft();
		} while(movesLeft == 0);

		for(int y = 0; y < boardSize; y++) {
			for(int x = 0; x < boardSize; x++) {
				GameObject currentJewel = jewelMapPosition[x, y];
				Jewel jwl = currentJewel.GetComponent<Jewel>();

				currentJewel.transform.localPosition = new Vector3(currentJewel.transform.localPosition.x, currentJewel.transform.localPosition.y - boardSize, currentJewel.transform.localPosition.z);
				jwl.Move(Jewel.Movement.Down, boardSize);
			}
		}
	}
    
	/// <summary>
	/// Order per frame: Escape, the tutorial exit, the pet attack, then one of fire, ice or enemy
	/// attack, or else bar easing, the AttackDelay hold, win or loss, and the board. The board is
	/// never processed in a frame where an attack fired.
	/// </summary>
	void Update () {
		// Shows whatever AttackFX[19] points to, which Start may have rebound from AtID.
		if(Input.GetKeyDown(KeyCode.Escape)) {
			AttackFX[19].SetActive(true);
		}
		// Tutorial scenes skip all combat and board logic here. AddFireTutorial adds 0.5 straight
		// to the fire target.
		if(IsTut) {
			return;
		}

		// The pet attack heals the player bar by 0.3, or 0.4 with SecretPet, capped at 1. It only
		// damages the enemy when FireResistance is exactly 999.
		if(BarTargets[2] >= 0.99f && AttackDelay <= 0.0f && PetCnt >= 1) {
			BarTargets[2] = 0f;

			BarTargets[6] += 0.3f;
			if(SecretPet) {
				BarTargets[6] += 0.1f;
			}
			if(BarTargets[6] > 1f) {
				BarTargets[6] = 1f;
			}
			if(Enemies[CurrentEnemyID].FireResistance == 999.0f) {
				BarTargets[5] -= 0.5f;
			}
			Instantiate(AttackFX[11]);
		}

		// Fire takes priority over ice and the enemy. Example: HitCount 5 and resistance 0.05
		// gives 0.15. BonusFire of 4 or more adds 0.2/1.5 ≈ 0.133, and Magical adds 0.1, for about
		// 0.383.
		if(BarTargets[0] >= 0.99f && AttackDelay <= 0.0f) {
			BarTargets[0] = 0f;
			float resAdd = 1.0f / Enemies[CurrentEnemyID].HitCount;
			resAdd -= Enemies[CurrentEnemyID].FireResistance;
			if(Enemies[CurrentEnemyID].FireResistance <= 0.05f && BonusFire >= 4) {
				resAdd += 1.0f / Enemies[CurrentEnemyID].HitCount / 1.5f;
			}
			if(Magical) {
				resAdd += 1.0f / Enemies[CurrentEnemyID].HitCount / 2.0f;
			}
			// Undead, Demon and 990+ enemies take no fire damage, though the animation and 3 s
			// delay still run.
			if(!Enemies[CurrentEnemyID].Undead && !Enemies[CurrentEnemyID].Demon && Enemies[CurrentEnemyID].FireResistance < 990.0f) {
				BarTargets[5] -= resAdd;
			}
			if(BarTargets[5] > 1f) {
				BarTargets[5] = 1f;
			}
			Girl_Anim.SetTrigger("Attack");
			Instantiate(AttackFX[0]);
			AttackDelay = 3f;
			// Against a Demon, the fire attack costs the player 1/PlayerHitCount plus the same
			// bonuses. DemonDeflect then pauses bar easing until the delay ends and the deflect
			// effect plays.
			if(Enemies[CurrentEnemyID].Demon) {
				resAdd = 1.0f / PlayerHitCount;
				if(BonusFire >= 4) {
					resAdd += 1.0f / Enemies[CurrentEnemyID].HitCount / 1.5f;
				}
				if(Magical) {
					resAdd += 1.0f / Enemies[CurrentEnemyID].HitCount / 2.0f;
				}
				BarTargets[6] -= resAdd;
				if(BarTargets[6] > 1f) {
					BarTargets[6] = 1f;
				}
				DemonDeflect = true;
			}
		} else if(BarTargets[1] >= 0.99f && AttackDelay <= 0.0f) {
			// Ice uses the same formula with IceResistance. Demons are not excluded here, but
			// Undead and 990+ enemies are.
			BarTargets[1] = 0f;
			float resAdd = 1.0f / Enemies[CurrentEnemyID].HitCount;
			resAdd -= Enemies[CurrentEnemyID].IceResistance;
			if(Enemies[CurrentEnemyID].IceResistance <= 0.05f && BonusIce >= 4) {
				resAdd += 1.0f / Enemies[CurrentEnemyID].HitCount / 1.5f;
			}
			if(Magical) {
				resAdd += 1.0f / Enemies[CurrentEnemyID].HitCount / 2.0f;
			}
			if(!Enemies[CurrentEnemyID].Undead && Enemies[CurrentEnemyID].FireResistance < 990.0f) {
				BarTargets[5] -= resAdd;
			}
			if(BarTargets[5] > 1f) {
				BarTargets[5] = 1f;
			}
			Girl_Anim.SetTrigger("Attack_Ice");
			Instantiate(AttackFX[1]);
			AttackDelay = 3.2f;
		} else if(BarTargets[3] >= 0.99f || BarTargets[4] >= 0.99f) {
			
			// Either enemy bar at full triggers one enemy attack and clears whichever bars were
			// full. This branch does not wait for AttackDelay.
			if(BarTargets[3] >= 0.99f) {
				//Fire
				BarTargets[3] = 0f;
			}
			if(BarTargets[4] >= 0.99f) {
				//Ice
				BarTargets[4] = 0f;
			}
			// Example: with 6 hits, each enemy attack removes 1/6 ≈ 0.167 of the player bar.
			// Vampirism heals the enemy by 0.167/1.5 ≈ 0.111.
			float dmgAdd = 1.0f / PlayerHitCount;
			BarTargets[6] -= dmgAdd;
			// Poison restarts a 10 s drain, which runs later in Update once AttackDelay is over.
			if(Enemies[CurrentEnemyID].Poison) {
				WasHitCounter = 10.0f;
			}
			if(Enemies[CurrentEnemyID].Vampirism) {
				BarTargets[5] += dmgAdd / 1.5f;
			}
			if(BarTargets[5] > 1f) {
				BarTargets[5] = 1f;
			}
			var Ans = Enemies[CurrentEnemyID].EnemyObj.GetComponentsInChildren<Animator>(true);
			for(int b = 0; b < Ans.Length; b++) {
				Ans[b].SetTrigger("Attack");
			}
			Instantiate(Enemies[CurrentEnemyID].AttackObj);
			AttackDelay = Enemies[CurrentEnemyID].AttackDelay;
		} else {
			
			// Easing is skipped entirely while a deflect is queued. The health bars 5 and 6 only
			// move once AttackDelay drops to 0.5 or less, so their change shows near the end of
			// the attack.
			if(!DemonDeflect) {
				for(int i = 0; i < BarTargets.Length; i++) {
					if(i != 5 && i != 6 || AttackDelay <= 0.5f)
					{
						// Velocity starts at zero every frame, so each frame covers only part of
						// the remaining gap with a 0.1 s smoothing time.
						float currentVelocity = 0f;
						Bars[i].fillAmount = Mathf.SmoothDamp(Bars[i].fillAmount, BarTargets[i], ref currentVelocity, 0.1f);

						if(i == 6 && Bars[i].fillAmount >= 0.99f && AttackFX[2].activeSelf) {
							AttackFX[2].SetActive(false);
						}
						if(i == 6 && Bars[i].fillAmount < 0.99f) {
							if(!AttackFX[2].activeSelf) {
								AttackFX[2].SetActive(true);
							}
							// The player marker follows the bar's filled end. Fill 0.5 gives 0.5 ×
							// 145 - 15 = 57.5, multiplied by the canvas scale factor, plus 5. At
							// 0.99 or more the marker is hidden.
							float newXPos = Bars[i].fillAmount * 145.0f;
							newXPos -= 15.0f;
							AttackFX[2].transform.position = new Vector3((newXPos * mainCanvas.scaleFactor) + 5f, AttackFX[2].transform.position.y, AttackFX[2].transform.position.z);
						}
						if(i == 5 && Bars[i].fillAmount >= 0.99f && AttackFX[3].activeSelf) {
							AttackFX[3].SetActive(false);
						}
						if(i == 5 && Bars[i].fillAmount < 0.99f) {
							if(!AttackFX[3].activeSelf) {
								AttackFX[3].SetActive(true);
							}
							// The enemy marker moves from the other side. Fill 0.5 gives (1 - 0.5)
							// × 145 + 670 = 742.5, multiplied by the scale factor, minus 12.
							float newXPos = 1.0f - Bars[i].fillAmount;
							newXPos *= 145.0f;
							newXPos += 670.0f;
							AttackFX[3].transform.position = new Vector3((newXPos * mainCanvas.scaleFactor) - 12f, AttackFX[3].transform.position.y, AttackFX[3].transform.position.z);
						}
					}
				}
			}

			// Nothing below runs while the attack delay counts down, so win or loss checks, poison
			// and the board all wait for the attack to finish.
			if(AttackDelay > 0.0f) {
				AttackDelay -= Time.deltaTime;

			
				return;
			}
			// Plays the deflect effects and adds another 1.7 s hold before the board continues.
			if(DemonDeflect) {
				DemonDeflect = false;
				Instantiate(AttackFX[49]);
				Instantiate(AttackFX[50]);
				AttackDelay = 1.7f;
				return;
			}
			// The drain is per frame, not per second: at 60 fps, 10 s × 60 × 0.0003 ≈ 0.18 of the
			// player bar. The particle emission of AttackFX[30] is on while the drain lasts.
			if(Enemies[CurrentEnemyID].Poison && WasHitCounter > 0.0f) {
				WasHitCounter -= Time.deltaTime;
				BarTargets[6] -= 0.0003f;
				if(!ActivatedPoisonFX) {
					ActivatedPoisonFX = true;
					var pstm = AttackFX[30].GetComponentsInChildren<ParticleSystem>();
					if(pstm.Length > 0) {
						for(int a = 0; a < pstm.Length; a++) {
							pstm[a].enableEmission = true;
						}
					}
				}
				if(WasHitCounter <= 0.0f) {
					ActivatedPoisonFX = false;
					var pstm = AttackFX[30].GetComponentsInChildren<ParticleSystem>();
					if(pstm.Length > 0) {
						for(int a = 0; a < pstm.Length; a++) {
							pstm[a].enableEmission = false;
						}
					}
				}
			}
			// The win bookkeeping runs once, guarded by AttackFX[4] being inactive. The fade and
			// shutdown below repeat every frame after that, and the board is never updated again.
			if(BarTargets[5] <= 0.01f) {
				if(!AttackFX[4].activeSelf) {
					AttackFX[4].SetActive(true);
					AttackFX[20].SetActive(false);
                    AttackFX[25].SetActive(false);

					// Challenges increment the counter stored under the key named by ChN. Normal
					// fights record FightID as the reached AtID instead.
					if(PlayerPrefs.HasKey("IsChallenge")) {
						string baseS = PlayerPrefs.GetString("ChN");
						int tmpCh = PlayerPrefs.GetInt(baseS);
						PlayerPrefs.SetInt(baseS, tmpCh + 1);
					}
					if(!PlayerPrefs.HasKey("IsChallenge")) {
						PlayerPrefs.SetInt("AtID", PlayerPrefs.GetInt("FightID"));
					}
					// The AtID ranges below 11, 11–15, 16–23 and 24 or more each show a different
					// victory object.
					int aid = PlayerPrefs.GetInt("AtID");
					if(aid < 11) {
						AttackFX[5].SetActive(true);
					}
					if(aid >= 11 && aid < 16) {
						AttackFX[22].SetActive(true);
					}
					if(aid >= 16 && aid < 24) {
						AttackFX[37].SetActive(true);
					}
					if(aid >= 24) {
						AttackFX[43].SetActive(true);
					}
					XPCollected += Enemies[CurrentEnemyID].XPWorth;
					PlayerPrefs.SetInt("XPAdd", (int)XPCollected);
				}
				if(CurrentEnemyID == 0) {
					Enemies[CurrentEnemyID].EnemyObj.GetComponent<Animator>().SetTrigger("Death");
					var Ans = Enemies[CurrentEnemyID].EnemyObj.GetComponentsInChildren<Animator>();
					for(int i = 0; i < Ans.Length; i++)
					{
						Ans[i].SetTrigger("Death");
					}
				}
				// Sprite alpha drops by deltaTime each frame but is only lowered when the result
				// stays at 0 or above.
				var srs = Enemies[CurrentEnemyID].EnemyObj.GetComponentsInChildren<SpriteRenderer>();
				if(srs.Length > 0) {
					for(int i = 0; i < srs.Length; i++) {
						if(srs[i].color.a > 0.0f) {
							if(srs[i].color.a - Time.deltaTime >= 0.0f) {
								srs[i].color = new Color(srs[i].color.r, srs[i].color.g, srs[i].color.b, srs[i].color.a - Time.deltaTime);
							}
						}
					}
				}
				var mrs = Enemies[CurrentEnemyID].EnemyObj.GetComponentsInChildren<MeshRenderer>();
				if(mrs.Length > 0) {
					for(int i = 0; i < mrs.Length; i++) {
						mrs[i].enabled = false;
					}
				}
				var pstm = Enemies[CurrentEnemyID].EnemyObj.GetComponentsInChildren<ParticleSystem>();
				if(pstm.Length > 0) {
					for(int i = 0; i < pstm.Length; i++) {
						pstm[i].enableEmission = false;
					}
				}
			} else if(BarTargets[6] <= 0.01f) {
				// The loss bookkeeping runs once, guarded by AttackFX[9]. The win check comes
				// first, so if both bars are empty the enemy's defeat wins.
				if(!AttackFX[9].activeSelf) {
                    AttackFX[9].SetActive(true);

					// AtID below 10 shows AttackFX[10], 10–14 and 23 or more show AttackFX[23],
					// and 15–22 shows AttackFX[36].
					int aid = PlayerPrefs.GetInt("AtID");
					if(aid < 10) {
						AttackFX[10].SetActive(true);
					}
					if(aid >= 10 && aid < 15) {
						AttackFX[23].SetActive(true);
					}
					if(aid >= 15 && aid < 23) {
						AttackFX[36].SetActive(true);
					}
					if(aid >= 23) {
						AttackFX[23].SetActive(true);
					}
					AttackFX[20].SetActive(false);
					AttackFX[25].SetActive(false);
					AttackFX[33].SetActive(false);
				}
				Girl_Anim.SetTrigger("Death");

				var mrs = Girl_Anim.gameObject.GetComponentsInChildren<MeshRenderer>();
				if(mrs.Length > 0) {
					for(int i = 0; i < mrs.Length; i++) {
						mrs[i].enabled = false;
					}
				}
				var pstm = Girl_Anim.gameObject.GetComponentsInChildren<ParticleSystem>();
				if(pstm.Length > 0) {
					for(int i = 0; i < pstm.Length; i++) {
						pstm[i].enableEmission = false;
					}
				}
			} else {
			
				// Board pipeline. Finished death animations are pruned first, then everything
				// waits for moving jewels and for delayDrop before acting.
				if(theBoardState == BState.RESETING) {
					return;
				}

				UpdateJewelRemains();
				if(!isActive) {
					return;
				}

				if(CurrentlyMovingJewels > 0) {
					return;
				}

				if(delayDrop > 0.0f) {
					delayDrop -= Time.deltaTime;
					return;
				}

				if(CurrentlyMovingJewels > 0) {
					theBoardState = BState.DROP_JEWELS;
				} else {
					// Set when jewels fall. This triggers a new removal pass, or ends the chain
					// once no matches remain.
					if(needToCheckCascades) {
						CheckForCascades();
						needToCheckCascades = false;
					}

					// A swap with no match is undone by calling SwapJewels again with the same
					// cells, because the grid already holds the swapped jewels.
					if(validateSwap) {
						var jewelsTotal = CountMatch3();

						if(jewelsTotal == 0) {
							SwapJewels(swapping);
						}else   {
							RemoveTriplets();
						}

						validateSwap = false;
					}

					if(swapping.isActive) {
						theBoardState = BState.SWAPPING;
					}   else {
						theBoardState = BState.PLAYING;
					}
				}

				// The fall happens only after delayDrop has run out, which gives removed jewels
				// their 0.3 s before the columns collapse.
				if(needToDropJewels && delayDrop <= 0.0f) {
					needToDropJewels = false;

					CheckForFallingJewels();
				}

				// The enemy's move waits until the next frame after the hand-over, and then for
				// the 0.5 s delayDrop it sets, because ProcessAI is checked above the hand-over.
				if(!PlayerTurn && !PlayerMoved && canSwap) {
					PlayerTurn = true;

					Instantiate(AttackFX[16]);
					AttackFX[17].SetActive(true);
					AttackFX[18].SetActive(false);
				}
				if(!PlayerTurn && PlayerMoved) {
					ProcessAI();


				}
				if(PlayerTurn && !canSwap) {
					PlayerMoved = true;
				}
				if(PlayerTurn && PlayerMoved && canSwap) {
					delayDrop = 0.5f;
					PlayerTurn = false;
					AttackFX[17].SetActive(false);
					AttackFX[18].SetActive(true);

				
				}
				// Hints and mouse input are skipped while the board is settling or during the
				// enemy's turn.
				if(theBoardState != BState.PLAYING && theBoardState != BState.SWAPPING) {
					return;
				}
				if(!PlayerTurn) {
					return;
				}
			
			
				// After 5 s without a hint, one is shown. HowManyMovesLeft and ShowRandomHint
				// reset the timer.
				if(theBoardState == BState.PLAYING) {
					hintTimer += Time.deltaTime;
					if(hintTimer >= hintDelay) {
						ShowRandomHint();
					}
				}

				// The raycast reaches 30 units. A hit tagged BoardItem gives grid coordinates by
				// truncating the jewel's local position, and any other hit clears the selection
				// and parks the selector.
				if(Input.GetMouseButton(0) && canSwap) {
					Ray r = Camera.main.ScreenPointToRay(Input.mousePosition);
					RaycastHit hit;
					if(Physics.Raycast(r, out hit, 30)) {
						if(hit.transform.tag == "BoardItem") {
							mouseClickX = (int)hit.transform.localPosition.x;
							mouseClickY = (int)hit.transform.localPosition.y;
							SelectedJewel.transform.position = new Vector3(hit.transform.position.x, hit.transform.position.y, 0);
						} else {
							mouseClickY = -1;
							mouseClickX = -1;
							SelectedJewel.transform.position = new Vector3(-6f, -6f, -1.02f);
						}
					}
				}

				if(swapping.twiceClick && swapping.isActive) {
					swapping.jewelBx = mouseClickX;
					swapping.jewelBy = mouseClickY;
				}

				// The first held frame records cell A and enters SWAPPING. Later frames record the
				// hovered cell as B and cancel if it is more than one cell away.
				if(canSwap && mouseClickX > -1 && Input.GetMouseButton(0)) {
					if(theBoardState != BState.SWAPPING && !mouseLeftDown) {
						swapping.Init();
						swapping.isActive = true;
						swapping.jewelAx = mouseClickX;
						swapping.jewelAy = mouseClickY;
						theBoardState = BState.SWAPPING;
						mouseLeftDown = true;
					}else   {
						//twice click
						swapping.jewelBx = mouseClickX;
						swapping.jewelBy = mouseClickY;

						int cxs = swapping.jewelAx - swapping.jewelBx;
						int cys = swapping.jewelAy - swapping.jewelBy;
						if(Mathf.Abs(cxs) > 1 || Mathf.Abs(cys) > 1) {
							swapping.isActive = false;
							theBoardState = BState.PLAYING;
						}
					}
				}
			   
				// While the button is held in SWAPPING, reaching a different cell ends the
				// attempt. A cell that is not orthogonally adjacent cancels, and an adjacent one
				// swaps and queues validation. The click coordinates are cleared so the next frame
				// needs a fresh hit.
				if(canSwap && Input.GetMouseButton(0) == true) {
					mouseLeftDown = false;
					if(tip) {
						tip.alpha = false;
						tip = null;
					}
					if(theBoardState == BState.SWAPPING) {
						if(mouseClickX != swapping.jewelAx || mouseClickY != swapping.jewelAy) {
							if(IsLegalSwap() == false) {
								swapping.isActive = false;
								theBoardState = BState.PLAYING;
								SelectedJewel.transform.localPosition = new Vector3(-6f, -6f, -1.02f);
							} else if(swapping.twiceClick == false) {
								PlayerMoved = false;

								swapping.isActive = false;
								SwapJewels(swapping);

								validateSwap = true;
								SelectedJewel.transform.localPosition = new Vector3(-6f, -6f, -1.02f);
							}
						}
						mouseClickY = -1;
						mouseClickX = -1;
						if(canSwap == false) {
							SelectedJewel.transform.localPosition = new Vector3(-6f, -6f, -1.02f);
						}
					
					}
				}  
			}
		}
	}

	/// <summary>
	/// Picks a random jewel from a scoring pair, skipping jewels named Rock, though no listed swap
	/// holds one. The choice stays until the mouse clears it, and while it is shown the timer just
	/// restarts.
	/// </summary>
	private void ShowRandomHint() {
		if(hintJewels.Count == 0) {
			return;
		}
		if(tip) {
			hintTimer = 0.0f;
			return;
		}
		if(!tip) {
			var hint = hintJewels[UnityEngine.Random.Range(0, hintJewels.Count)];
			do {
				hint = hintJewels[UnityEngine.Random.Range(0, hintJewels.Count)];
			} while(hint.name == "Rock");
		
			tip = hint.GetComponent<Jewel>();

			if ( tip != null )
				tip.alpha = true;
		}

		hintTimer = 0f;
	}

	/// <summary>
	/// Direction is relative to the two cells. A to the right of B moves Left while B moves Right,
	/// and A with the greater y moves Up. Any other case, including equal cells, is treated as A
	/// above B.
	/// </summary>
	private void SwapJewels(theSwap swap) {
		int jA = 0;
		int jB = 0;
		bool isRock = false;
		if(swap.jewelAx > swap.jewelBx) {
			jA = (int)Jewel.Movement.Left;
			jB = (int)Jewel.Movement.Right;
		} else if(swap.jewelBx > swap.jewelAx) {
			jA = (int)Jewel.Movement.Right;
			jB = (int)Jewel.Movement.Left;
		} else if(swap.jewelAy > swap.jewelBy) {
			jA = (int)Jewel.Movement.Up;
			jB = (int)Jewel.Movement.Down;
		} else {
			jA = (int)Jewel.Movement.Down;
			jB = (int)Jewel.Movement.Up;
		}

		// A swap involving a Rock moves nothing and leaves the grid unchanged, so the validation
		// finds no new match and the undo is also a no-op.
		if(jewelMapPosition[swap.jewelAx, swap.jewelAy].name == "Rock" || jewelMapPosition[swap.jewelBx, swap.jewelBy].name == "Rock") {
			isRock = true;
		} else {
			isRock = false;
		}

		if(!isRock) {
			Jewel move = jewelMapPosition[swap.jewelAx, swap.jewelAy].GetComponent<Jewel>();
			move.Move(jA);

			move = jewelMapPosition[swap.jewelBx, swap.jewelBy].GetComponent<Jewel>();
			move.Move(jB);

			var tmp = jewelMapPosition[swap.jewelAx, swap.jewelAy];
			jewelMapPosition[swap.jewelAx, swap.jewelAy] = jewelMapPosition[swap.jewelBx, swap.jewelBy];
			jewelMapPosition[swap.jewelBx, swap.jewelBy] = tmp;
		}
	}

	
	
	/// <summary>
	/// Both cells must be set and occupied and exactly one step apart along one axis. Example: (3,
	/// 4) to (4, 5) gives cx = -1 and cy = -1, a diagonal, so the swap is rejected.
	/// </summary>
	public bool IsLegalSwap() {
		if(swapping.jewelAx < 0 || swapping.jewelBx < 0) {
			return false;
		}
		if(jewelMapPosition[swapping.jewelAx, swapping.jewelAy] == null || jewelMapPosition[swapping.jewelBx, swapping.jewelBy] == null) {
			return false;
		}

		int cx = swapping.jewelAx - swapping.jewelBx;
		int cy = swapping.jewelAy - swapping.jewelBy;
		if(Mathf.Abs(cx) > 1 || Mathf.Abs(cy) > 1) {
			return false;
		}

		if((Mathf.Abs(cx) == 1 && cy == 0) || (Mathf.Abs(cy) == 1 && cx == 0)) {
			return true;
		}
		return false;
	}

	/// <summary>
	/// Counts consecutive empty cells from (x, y), moving toward row 0 when checkUp is true and
	/// toward the last row otherwise. It stops at the first jewel or the board edge.
	/// </summary>
	int HowBigHoleAt(int x, int y, bool checkUp) {
		int numSlots = 0;
		if(checkUp) {
			for(int yindex = y; yindex >= 0; yindex--) {
				if(!IsJewelAt(x, yindex)) {
					numSlots++;
				} else {
					break;
				}
			}
		} else {
			for(int yindex = y; yindex < boardSize; yindex++) {
				if(!IsJewelAt(x, yindex)) {
					numSlots++;
				} else {
					break;
				}
			}
		}
		return numSlots;
	}

	/// <summary>
	/// Moves every cell from y up to row 0 down by slots, starting from the lowest cell so nothing
	/// is overwritten, and leaves those source cells empty.
	/// </summary>
	void ShiftJewelsDown(int x, int y, int slots) {
		for(int yindex = y; yindex >= 0; yindex--) {
			jewelMapPosition[x, yindex + slots] = jewelMapPosition[x, yindex];

			if(jewelMapPosition[x, yindex + slots] != null) {
				Jewel jwl = jewelMapPosition[x, yindex + slots].GetComponent<Jewel>();
				jwl.Move(Jewel.Movement.Down, slots);
			}

			jewelMapPosition[x, yindex] = null;
		}
	}

	/// <summary>
	/// Scans each column from the bottom. Example: rows 5 and 6 empty and row 4 filled gives a hole
	/// of 2; rows 4 to 0 shift to rows 6 to 2, and scanning resumes at row 5, which is now filled.
	/// Row 0 is not checked here because the refill below handles it.
	/// </summary>
	public void CheckForFallingJewels() {
		for(int xindex = 0; xindex < boardSize; xindex++) {
			int fallCount = 0;
			for(int yindex = boardSize - 1; yindex > 0; yindex--) {
				if(!IsJewelAt(xindex, yindex)) {
					int slots = HowBigHoleAt(xindex, yindex, true);
					fallCount += slots;
					yindex -= slots;
					ShiftJewelsDown(xindex, yindex, slots);
					yindex += slots;
					needToCheckCascades = true;
				}
			}
		}

		// After the shifts, all empty cells sit from row 0 downward. Example: 2 empty cells spawn
		// jewels at y = -2 and y = -1, each told to move Down 2 into rows 0 and 1, and the grid is
		// updated at once.
		for(int xindex = 0; xindex < boardSize; xindex++) {
			if(!IsJewelAt(xindex, 0)) {
				int scl = HowBigHoleAt(xindex, 0, false);
				for(int i = 0; i < scl; i++) {
					GameObject jwl = jewels[UnityEngine.Random.Range(0, jewels.Length)];
					GameObject jewelObj = (GameObject)Instantiate(jwl, new Vector3(xindex, i - scl, -1), jewels[0].transform.rotation);
					jewelObj.name = jewelObj.name.Replace("(Clone)", string.Empty);
					jewelObj.transform.parent = TheBoard;
					jewelObj.transform.localPosition = new Vector3(xindex, i - scl, 0.0f);
					Jewel jewel = jewelObj.GetComponent<Jewel>();
					jewel.Move(Jewel.Movement.Down, scl);
					jewelMapPosition[xindex, i] = jewelObj;
					needToCheckCascades = true;
				}
			}
		}
	}

	/// <summary>
	/// A pass that removes nothing ends the chain: the chain count resets, input is allowed again,
	/// and a board with no scoring swap left is replaced.
	/// </summary>
	public void CheckForCascades() {
        int removed = RemoveTriplets();
		if(removed == 0) {
			totalTriplets = 0;
			canSwap = true;
			movesLeft = HowManyMovesLeft();
			if(movesLeft == 0) {
				PopulateWithNewJewels();
			}
		}
	}


	/// <summary>
	/// Out-of-range coordinates return false, so neighbour checks at the edges need no separate
	/// bounds test.
	/// </summary>
	public bool IsJewelAt(int x, int y) {
		if(x < 0 || y < 0 || x > boardSize - 1 || y > boardSize - 1) {
			return false;
		}
		return jewelMapPosition[x, y] != null;
	}

	/// <summary>
	/// The cell is emptied at once while the jewel plays its death, and it is kept in jewelRemains
	/// until Dead.
	/// </summary>
	public void RemoveJewelAt(int x, int y)
	{
		if(!IsJewelAt(x, y))
		{
			return;
		}
		if(x >= 0 && x < boardSize && y >= 0 && y < boardSize) {
			GameObject obj = jewelMapPosition[x, y];
			jewelMapPosition[x, y] = null;
			Jewel jwl = obj.GetComponent<Jewel>();
			jwl.Die();
			jewelRemains.Add(obj);
			totalRemovedJewels++;
			// Fire, ice and pet jewels feed bars 0, 1 and 2 on the player's turn, and fire and ice
			// feed the enemy bars 3 and 4 on its turn.
			int bar = Array.IndexOf(new string[] { "Fire_Match", "Ice_Match", "Pet_Match" }, jwl.SndName);
			if(PlayerTurn && bar >= 0) {
				BarTargets[bar] += jwl.BarAdd;
			}
			if(!PlayerTurn && bar == 0) {
				BarTargets[3] += Enemies[CurrentEnemyID].FireAdd;
			}
			if(!PlayerTurn && bar == 1) {
				BarTargets[4] += Enemies[CurrentEnemyID].IceAdd;
			}
		}
	}

	/// <summary>
	/// Dead entries are collected first and removed afterwards, because removing from a List during
	/// foreach throws.
	/// </summary>
	public void UpdateJewelRemains() {
		List<GameObject> removeList = new List<GameObject>();
		foreach(GameObject obj in jewelRemains) {
			if(obj != null) {
				Jewel jwl = obj.GetComponent<Jewel>();
				if(jwl != null) {
					if(jwl.Dead) {
						removeList.Add(obj);
					}
				}
			}
		}
		foreach(GameObject obj in removeList) {
			jewelRemains.Remove(obj);
		}
		removeList.Clear();
	}

	/// <summary>
	/// Counts per run, not per jewel: each cell that extends a same-name run to 3 or more adds 1,
	/// so a run of 4 adds 2. Runs of Rock add nothing.
	/// </summary>
	public int CountMatch3() {
        int ret = 0;
		for(int yindex = 0; yindex < boardSize; yindex++) {
			int count = 1;
			for(int xindex = 1; xindex < boardSize; xindex++) {
				if(IsJewelAt(xindex, yindex) && IsJewelAt(xindex - 1, yindex) && jewelMapPosition[xindex, yindex].name == jewelMapPosition[xindex - 1, yindex].name) {
					count++;
					if(count >= 3 && jewelMapPosition[xindex, yindex].name != "Rock") {
						ret++;
					}
				} else {
					count = 1;
				}
			}
		}

		for(int xindex = 0; xindex < boardSize; xindex++) {
			int count = 1;
			for(int yindex = 1; yindex < boardSize; yindex++) {
				if(IsJewelAt(xindex, yindex) && IsJewelAt(xindex, yindex - 1) && jewelMapPosition[xindex, yindex].name == jewelMapPosition[xindex, yindex - 1].name) {
					count++;
					if(count >= 3 && jewelMapPosition[xindex, yindex].name != "Rock") {
						ret++;
					}
				} else {
					count = 1;
				}
			}
		}
        return ret;
	}

	/// <summary>
	/// totalTriplets counts runs across the whole cascade chain and is reset only when a pass
	/// removes nothing. Exactly the fourth run removes every Bomb jewel; for example, two runs from
	/// a swap plus two from the following cascade trigger it.
	/// </summary>
	private void ScoreMatch3(int jewels, int start, int end, int lineRow, bool horizontal) {
		int gain = (jewels - 2) * baseScore;
		totalTriplets++;
		if(totalTriplets > 1) {
			gain += 30 * (totalTriplets - 1);
		}
		if(totalTriplets > longestChain) {
			longestChain = totalTriplets;
		}
		
		if(totalTriplets == 4) {
			DestroyJewelType("Bomb", 0);
			CameraShake.shakeFor(1f, 0.1f);
			flashIt = true;
			MasterAudio.PlaySoundAndForget("Impact_Flash");
		}
	}

	void refreshAll() {
		for(int y = 0; y < boardSize; y++) {
			for(int x = 0; x < boardSize; x++) {
				if(IsJewelAt(x, y)) {
					if(jewelMapPosition[x, y].transform.localPosition != new Vector3(x, y, -1.0f)) {
						Jewel move = jewelMapPosition[x, y].GetComponent<Jewel>();
						move.MoveOut(new Vector3(x, y, -1.0f));
					}
				}
			}
		}
	}

	/// <summary>
	/// Marks every run in a boolean grid before removing anything, so crossing horizontal and
	/// vertical runs are each scored and their shared cell is removed once. Returns the CountMatch3
	/// value, not the number of jewels removed.
	/// </summary>
	int RemoveTriplets() 
	{
		int count = CountMatch3();
		if(count == 0) {
			return 0;
		}

		bool[,] remove = new bool[boardSize, boardSize];
		for(int yindex = 0; yindex < boardSize; yindex++) {
			// A run is closed when the name changes. Its start and end are then known, and the
			// sound of the run's first jewel plays when SndName is longer than one character.
			int num = 1; int start = 0; int end = -1;
			for(int xindex = 1; xindex < boardSize; xindex++) {
				if(IsJewelAt(xindex, yindex) && IsJewelAt(xindex - 1, yindex) && jewelMapPosition[xindex, yindex].name == jewelMapPosition[xindex - 1, yindex].name && jewelMapPosition[xindex, yindex].name != "Rock") {
					num++;
					end = xindex;
				} else {
					if(num >= 3) {
						Jewel jwl = jewelMapPosition[start, yindex].GetComponent<Jewel>();
						ScoreMatch3(num, start, end, yindex, true);
						if(jwl.SndName.Length > 1) MasterAudio.PlaySoundAndForget(jwl.SndName);
						for(int i = start; i <= end; i++) {
							remove[i, yindex] = true;
						}
					}
					num = 1;
					start = xindex;
					end = 0;
				}
			}
			// A row run that reaches the last column never hits the else branch, so it is closed
			// here.
			if(num >= 3 && end == boardSize-1) {
				Jewel jwl = jewelMapPosition[start, yindex].GetComponent<Jewel>();
				ScoreMatch3(num, start, end, yindex, true);
				if(jwl.SndName.Length > 1) MasterAudio.PlaySoundAndForget(jwl.SndName);
				for(int i = start; i <= end; i++) {
					remove[i, yindex] = true;
				}
			}
		}
		for(int xindex = 0; xindex < boardSize; xindex++) {
			int num = 1; int start = 0; int end = -1;
			for(int yindex = 1; yindex < boardSize; yindex++) {
				if(IsJewelAt(xindex, yindex) && IsJewelAt(xindex, yindex - 1) && jewelMapPosition[xindex, yindex].name == jewelMapPosition[xindex, yindex - 1].name && jewelMapPosition[xindex, yindex].name != "Rock") {
					num++;
					end = yindex;
				} else {
					if(num >= 3) {
						Jewel jwl = jewelMapPosition[xindex, start].GetComponent<Jewel>();
						ScoreMatch3(num, start, end, xindex, false);
						if(jwl.SndName.Length > 1) MasterAudio.PlaySoundAndForget(jwl.SndName);
						for(int i = start; i <= end; i++) {
							remove[xindex, i] = true;
						}
					}
					num = 1;
					start = yindex;
					end = 0;
				}
				// The vertical edge run is checked inside the loop, on the step where end reaches
				// the last row.
				if(num >= 3 && end == boardSize-1) {
					Jewel jwl = jewelMapPosition[xindex, start].GetComponent<Jewel>();
					ScoreMatch3(num, start, end, xindex, false);
					if(jwl.SndName.Length > 1) MasterAudio.PlaySoundAndForget(jwl.SndName);
					for(int i = start; i <= end; i++) {
						remove[xindex, i] = true;
					}
				}
			}
		}
		for(int yindex = 0; yindex < boardSize; yindex++) {
			for(int xindex = 0; xindex < boardSize; xindex++) {
				if(remove[xindex, yindex]) {
					RemoveJewelAt(xindex, yindex);
				}
			}
		}
		needToDropJewels = true;
		delayDrop = 0.3f;
		canSwap = false;
		return count;
	}

	/// <summary>
	/// Tries every swap with the right neighbour and the neighbour at y + 1 on the grid only, with
	/// no animation, then swaps back; a swap with a Rock moves nothing and is left out. Returns the
	/// summed CountMatch3 values, so one swap that makes a run of 4 adds 2.
	/// </summary>
	public int HowManyMovesLeft() {
		int count = 0;
		hintJewels.Clear();
		eMoves.Clear();
		hintTimer = 0.0f;
		for(int y = 0; y < boardSize; y++) {
			for(int x = 0; x < boardSize; x++) {
				if(!IsJewelAt(x, y) || jewelMapPosition[x, y].name == "Rock") {
					continue;
				}

				if(IsJewelAt(x + 1, y) && jewelMapPosition[x + 1, y].name != "Rock") {
					GameObject tmp = jewelMapPosition[x, y];

					jewelMapPosition[x, y] = jewelMapPosition[x + 1, y];
					jewelMapPosition[x + 1, y] = tmp;

					int c = CountMatch3();

					if(c > 0) {
						hintJewels.Add(jewelMapPosition[x, y]);
						hintJewels.Add(jewelMapPosition[x + 1, y]);

						EnemyMoves em = new EnemyMoves();
						em.atX = x; em.atY = y;
						em.toX = x + 1; em.toY = y;
						eMoves.Add(em);
					}
					count += c;

					jewelMapPosition[x + 1, y] = jewelMapPosition[x, y];
					jewelMapPosition[x, y] = tmp;
				}

				if(IsJewelAt(x, y + 1) && jewelMapPosition[x, y + 1].name != "Rock") {
					GameObject tmp = jewelMapPosition[x, y];
					jewelMapPosition[x, y] = jewelMapPosition[x, y + 1];
					jewelMapPosition[x, y + 1] = tmp;

					int c = CountMatch3();

					if(c > 0) {
						hintJewels.Add(jewelMapPosition[x, y]);
						hintJewels.Add(jewelMapPosition[x, y + 1]);

						EnemyMoves em = new EnemyMoves();
						em.atX = x; em.atY = y;
						em.toX = x; em.toY = y + 1;
						eMoves.Add(em);
					}

					count += c;

					jewelMapPosition[x, y + 1] = jewelMapPosition[x, y];
					jewelMapPosition[x, y] = tmp;
				}
			}
		}
		return count;
	}

	/// <summary>
	/// Alpha falls by 0.01 per OnGUI call, not per second, so the flash fades over about 100 calls
	/// and then resets to 1.
	/// </summary>
	void OnGUI() {
		if(flashIt) {
			aFlash -= 0.01f;
			GUI.color = new Color(1f, 1f, 1f, aFlash);
			GUI.DrawTexture(new Rect(0f, 0f, Screen.width, Screen.height), flash);
			if(aFlash < 0.01f) {
				flashIt = false;
				aFlash = 1f;
			}
		}
	}

	/// <summary>
	/// Stores an absolute end time of the seconds since level load plus howLong.
	/// </summary>
	private void ScoreBoost(int howMuch, int howLong) {
		ScoreBoostTimer = Time.timeSinceLevelLoad + howLong;
		ScoreBoostValue = howMuch;
	}
}
