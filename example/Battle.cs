/*
 * The engine's part of one battle scene. Build makes the scene in code from the real classes, as
 * the Unity scene holds them; Drag plays a move as the mouse drag that GameController reads; Move
 * plays one typed move "x1 y1 x2 y2" that way; Settle ticks frames until the board rests on the
 * player's turn; Show prints the board, the bars, whose turn it is and, once the battle is over,
 * its outcome.
 */
using System;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One instance wraps one built scene, and Build must run before Settle, Drag, Move or Show,
/// because they all read Game; the objects it makes join the single scene list kept by Host.
/// </summary>
public class Battle {
	
	public GameController Game;
	public GameObject Cam;
	public Text Title, Tries;
	
	static readonly string[] BarNames = { "fire", "ice", "pet", "enemy fire", "enemy ice", "enemy HP", "player HP" };
	
	/// <summary>
	/// Won and Lost depend only on whether effect objects 4 and 9 are active, so they stay false
	/// until GameController switches those effects on.
	/// </summary>
	public bool Won { get { return Game.AttackFX[4].activeSelf; } }
	public bool Lost { get { return Game.AttackFX[9].activeSelf; } }
	
	/// <summary>
	/// The parent is set before SetActive, so a child of an inactive object such as Prefabs stays
	/// out of activeInHierarchy whatever its own flag says.
	/// </summary>
	static GameObject Make(string name, Transform parent, bool active = true) {
		GameObject go = new GameObject(name);
		go.transform.parent = parent;
		go.SetActive(active);
		return go;
	}
	
	/// <summary>
	/// The BoardItem tag and BoxCollider let the clones be found by tag and hit by Physics.Raycast;
	/// the prefab itself sits under the inactive Prefabs object, so it runs no Update and is never
	/// hit.
	/// </summary>
	static GameObject JewelPrefab(string name, string snd, float barAdd, Transform prefabs) {
		GameObject go = Make(name, prefabs);
		go.tag = "BoardItem";
		go.AddComponent<BoxCollider>();
		Jewel jewel = go.AddComponent<Jewel>();
		jewel.SndName = snd;
		jewel.BarAdd = barAdd;
		return go;
	}
	
	/// <summary>
	/// Each call makes fresh objects, so no two enemies share an Animator or attack object.
	/// </summary>
	static GameController.EnemySettings Enemy(Transform prefabs, GameController.EnemyAI ai) {
		GameController.EnemySettings enemy = new GameController.EnemySettings();
		enemy.EnemyObj = Make("Enemy", null);
		enemy.EnemyObj.AddComponent<Animator>();
		enemy.EnemyFaceObj = Make("EnemyFace", null);
		enemy.AttackObj = Make("EnemyAttack", prefabs);
		enemy.HitCount = 5;
		enemy.FireAdd = 0.15f;
		enemy.IceAdd = 0.15f;
		enemy.AttackDelay = 1.5f;
		enemy.EnemyAIType = ai;
		enemy.XPWorth = 100;
		return enemy;
	}
	
	/// <summary>
	/// The GameController object is made inactive and only activated once every field is set, so
	/// its Awake and OnEnable already see the whole setup; the camera's MainCamera tag is what lets
	/// Camera.main find it.
	/// </summary>
	public static Battle Build() {
		Battle battle = new Battle();
		Transform prefabs = Make("Prefabs", null, false).transform;
		
		battle.Cam = Make("Main Camera", null);
		battle.Cam.tag = "MainCamera";
		battle.Cam.transform.position = new Vector3(3.5f, 3.5f, -10f);
		battle.Cam.AddComponent<Camera>();
		battle.Cam.AddComponent<CameraShake>();
		battle.Cam.AddComponent<AmplifyColorEffect>().enabled = false;
		ChangeLUT lut = battle.Cam.AddComponent<ChangeLUT>();
		// Five textures, LUT0 to LUT4, so ChangeLUTexture takes IDs 0 to 4 only.
		lut.LUTextures = Enumerable.Range(0, 5).Select(i => (Texture)new Texture2D(16, 256) { name = "LUT" + i }).ToArray();
		
		Make("Strings", null).AddComponent<StringLoader>().tag = "Strings";
		GameObject canvas = Make("Canvas", null);
		canvas.AddComponent<Canvas>();
		GameObject title = Make("Title", canvas.transform);
		battle.Title = title.AddComponent<Text>();
		title.AddComponent<Text_Load>().TextID = "BattleTitle";
		GameObject tries = Make("Tries", canvas.transform);
		battle.Tries = tries.AddComponent<Text>();
		tries.AddComponent<TriesRemaining>().Tries = 3;
		
		GameObject petBar = Make("PetBar", canvas.transform, false);
		Image[] bars = new Image[7];
		for(int i = 0; i < bars.Length; i++) {
			// Bar 2 goes under the inactive PetBar, so it stays hidden until PetBar is shown; bars
			// 5 and 6 start full and the rest start empty.
			bars[i] = Make(BarNames[i], i == 2 ? petBar.transform : canvas.transform).AddComponent<Image>();
			bars[i].fillAmount = i >= 5 ? 1f : 0f;
		}
		
		// Effects stand inactive, but for the default backdrop and the poison particles, which are
		// off until poison drains; the battle's end screens load the map.
		GameObject[] fx = new GameObject[54];
		for(int i = 0; i < fx.Length; i++) {
			fx[i] = Make("FX" + i, null, i == 6 || i == 30);
		}
		Make("Poison", fx[30].transform).AddComponent<ParticleSystem>().enableEmission = false;
		foreach(int i in new int[] { 5, 22, 37, 43, 10, 23, 36 }) {
			fx[i].AddComponent<LoadMap>().MapToLoad = "Map";
		}
		
		GameObject control = Make("GameController", null, false);
		GameController game = control.AddComponent<GameController>();
		game.jewels = new GameObject[] {
			JewelPrefab("Ice", "Ice_Match", 0.15f, prefabs),
			JewelPrefab("Fire", "Fire_Match", 0.15f, prefabs),
			JewelPrefab("Leaf", "Leaf_Match", 0f, prefabs),
			JewelPrefab("Sword", "Sword_Match", 0f, prefabs),
			JewelPrefab("Pet", "Pet_Match", 0.2f, prefabs),
			JewelPrefab("Rock", "", 0f, prefabs),
			JewelPrefab("Bomb", "Bomb_Match", 0f, prefabs)
		};
		game.DummyJewel = JewelPrefab("Dummy", "Dummy_Match", 0f, prefabs);
		game.MechanicalJewel = JewelPrefab("Gear", "Gear_Match", 0f, prefabs);
		game.ReplacementJewels = new GameObject[9];
		// Slot level * 3 + kind: for level 1, slots 3, 4 and 5 hold Ice3, Fire3 and Sword3, and
		// ice and fire add 0.2 + 0.05 = 0.25.
		for(int level = 0; level < 3; level++) {
			game.ReplacementJewels[level * 3] = JewelPrefab("Ice" + (level + 2), "Ice_Match", 0.2f + level * 0.05f, prefabs);
			game.ReplacementJewels[level * 3 + 1] = JewelPrefab("Fire" + (level + 2), "Fire_Match", 0.2f + level * 0.05f, prefabs);
			game.ReplacementJewels[level * 3 + 2] = JewelPrefab("Sword" + (level + 2), "Sword_Match", 0f, prefabs);
		}
		// This size also bounds Move's range check (0 to 7) and Show's grid.
		game.boardSize = 8;
		game.TheBoard = Make("Board", null).transform;
		game.SelectedJewel = Make("SelectedJewel", null);
		game.FadeIn = Make("FadeIn", null, false);
		game.Girl_Anim = Make("Girl", null).AddComponent<Animator>();
		game.mainCanvas = canvas.GetComponent<Canvas>();
		game.ChangeLUTTex = lut;
		game.flash = new Texture2D(1, 1);
		game.Bars = bars;
		game.AttackFX = fx;
		game.Enemies = new GameController.EnemySettings[] {
			Enemy(prefabs, GameController.EnemyAI.PreferFire),
			Enemy(prefabs, GameController.EnemyAI.PreferIce),
			Enemy(prefabs, GameController.EnemyAI.DefaultRandom)
		};
		game.Enemies[1].Demon = true;
		game.Enemies[2].Poison = true;
		game.Enemies[2].Vampirism = true;
		// Activating the object here runs GameController's Awake and OnEnable at once, before the
		// first Tick.
		control.SetActive(true);
		battle.Game = game;
		return battle;
	}
	
	/// <summary>
	/// Ticks until the board has rested on the player's turn for a second, or the battle is over.
	/// </summary>
	public void Settle() {
		// still counts consecutive resting frames and drops to 0 on any frame that isn't resting,
		// so 50 frames of 0.02 s make one second; the 20000-frame cap stops the loop after 400 s
		// of game time even if the board never rests.
		for(int frame = 0, still = 0; frame < 20000 && still < 50 && !Won && !Lost; frame++) {
			Host.Tick();
			still = Game.PlayerTurn && GameController.CurrentlyMovingJewels == 0 && Game.AttackDelay <= 0f ? still + 1 : 0;
		}
		// The end screens start on the next frame.
		Host.Tick();
	}
	
	public void Drag(int x1, int y1, int x2, int y2) {
		// The point is the board's position shifted by the cell coordinates, at one screen unit
		// per cell; the first Tick is the only frame on which GetMouseButtonDown is true, the
		// second moves the mouse while the button is held, and the third releases it.
		Input.mousePosition = Game.TheBoard.position + new Vector3(x1, y1, 0);
		Input.SetMouseButton(true);
		Host.Tick();
		Input.mousePosition = Game.TheBoard.position + new Vector3(x2, y2, 0);
		Host.Tick();
		Input.SetMouseButton(false);
		Host.Tick();
	}
	
	public string Move(string line) {
		string[] parts = line.Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
		// A negative entry such as "-1" passes this check and is caught by the range check below.
		if(parts.Length != 4 || !parts.All(p => int.TryParse(p, out _))) {
			return "A move is four numbers: x1 y1 x2 y2";
		}
		int[] cells = parts.Select(int.Parse).ToArray();
		// For example, "0 0 8 0" is refused with "Cells run from 0 to 7".
		if(cells.Any(c => c < 0 || c >= Game.boardSize)) {
			return "Cells run from 0 to " + (Game.boardSize - 1);
		}
		Drag(cells[0], cells[1], cells[2], cells[3]);
		Settle();
		return Show();
	}
	
	public string Show() {
		StringBuilder text = new StringBuilder();
		for(int y = 0; y < Game.boardSize; y++) {
			text.Append(y);
			for(int x = 0; x < Game.boardSize; x++) {
				// The map is indexed [x, y], so each printed row holds one y and its x values run
				// across; an empty cell prints as a dot.
				GameObject cell = GameController.jewelMapPosition[x, y];
				text.Append((cell != null ? cell.name : ".").PadLeft(7));
			}
			text.AppendLine();
		}
		text.Append(" ");
		for(int x = 0; x < Game.boardSize; x++) {
			text.Append(x.ToString().PadLeft(7));
		}
		text.AppendLine();
		for(int i = 0; i < BarNames.Length; i++) {
			// BarTargets is read with the same index as BarNames; the last entry ends the line
			// instead of adding a comma.
			text.Append(BarNames[i] + " " + Game.BarTargets[i].ToString("F2") + (i < BarNames.Length - 1 ? ", " : "\n"));
		}
		if(Won || Lost) {
			// A PlayerPrefs key that was never saved reads as 0.
			text.AppendLine((Won ? "Won" : "Lost") + ": AtID " + PlayerPrefs.GetInt("AtID") + ", XPAdd " + PlayerPrefs.GetInt("XPAdd") + ", level asked for " + Application.loadedLevelName);
		} else {
			text.AppendLine(Game.PlayerTurn ? "Your turn" : "Enemy's turn");
		}
		return text.ToString();
	}
}
