/*
 * What every test starts from: an empty scene on the engine stand-in, saved progress in a fresh
 * file, and the static state of the scripts cleared. Battles are built as the example builds them;
 * Fill and Put lay out a board by hand from the battle's own jewel prefabs.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public abstract class EngineTest {

	protected EngineTest() {
		Host.Clear();
		PlayerPrefs.FilePath = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".txt");
		GameController.CurrentlyMovingJewels = 0;
		GameController.flashIt = false;
		CameraShake.startShake = false;
		DarkTonic.MasterAudio.MasterAudio.PlayedSounds.Clear();
	}

	protected static void Ticks(int frames) {
		for(int i = 0; i < frames; i++) {
			Host.Tick();
		}
	}

	protected static GameObject Make(string name, bool active = true) {
		GameObject go = new GameObject(name);
		go.SetActive(active);
		return go;
	}

	/// <summary>
	/// Builds the example's battle and runs its first frame, so Start has read the saved progress.
	/// </summary>
	protected static Battle Started() {
		Battle battle = Battle.Build();
		Host.Tick();
		return battle;
	}

	/// <summary>
	/// Lays Leaf, Sword, Ice and Fire out so that no line is ready and no swap makes one.
	/// </summary>
	protected static void Fill(Battle battle) {
		string[] kinds = { "Leaf", "Sword", "Ice", "Fire" };
		for(int y = 0; y < battle.Game.boardSize; y++) {
			for(int x = 0; x < battle.Game.boardSize; x++) {
				Put(battle, x, y, kinds[(x + 2 * y) % 4]);
			}
		}
	}

	protected static GameObject Put(Battle battle, int x, int y, string kind) {
		GameObject prefab = battle.Game.jewels.Concat(battle.Game.ReplacementJewels).First(j => j.name == kind);
		UnityEngine.Object.Destroy(GameController.jewelMapPosition[x, y]);
		GameObject jewel = (GameObject)UnityEngine.Object.Instantiate(prefab);
		jewel.name = kind;
		jewel.transform.parent = battle.Game.TheBoard;
		jewel.transform.localPosition = new Vector3(x, y, 0);
		GameController.jewelMapPosition[x, y] = jewel;
		return jewel;
	}

	protected static string At(int x, int y) {
		GameObject jewel = GameController.jewelMapPosition[x, y];
		return jewel == null ? null : jewel.name;
	}
}
