/*
 * GameController battles, built and run as the example runs them: setup from saved progress, the
 * player's and the enemy's moves, attacks, the end of a battle, hints, effects and the menu.
 */
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// Each test starts from the fresh scene, save file and cleared statics set up by the EngineTest
/// constructor. Started runs one frame so Start has read saved progress. Battle.Build plus an
/// explicit Host.Tick is used instead where fields must be changed before that first frame.
/// </summary>
public class BattleTests : EngineTest {

	/// <summary>
	/// Fill plus three Fire cells, so that swapping (2, 4) with (2, 3) lines up Fire on row 3, and
	/// three Bombs, so that swapping (7, 6) with (7, 7) lines up Bomb on row 7.
	/// </summary>
	static void FireAndBombMoves(Battle battle) {
		// On the Fill layout, row 3 runs Ice, Fire, Leaf, Sword from x 0. The three Fire cells and
		// three Bomb cells therefore make exactly the two lines the summary names once their swaps
		// are played.
		Fill(battle);
		Put(battle, 0, 3, "Fire");
		Put(battle, 1, 3, "Fire");
		Put(battle, 2, 4, "Fire");
		Put(battle, 5, 7, "Bomb");
		Put(battle, 6, 7, "Bomb");
		Put(battle, 7, 6, "Bomb");
		Host.Tick();
	}

	/// <summary>
	/// The snapshot is indexed [x, y] like jewelMapPosition, with null for an empty cell. Tests
	/// compare two snapshots to see whether anything on the board changed.
	/// </summary>
	static string[,] Names(Battle battle) {
		string[,] names = new string[battle.Game.boardSize, battle.Game.boardSize];
		for(int y = 0; y < battle.Game.boardSize; y++) {
			for(int x = 0; x < battle.Game.boardSize; x++) {
				names[x, y] = At(x, y);
			}
		}
		return names;
	}

	/// <summary>
	/// Checks done before every frame and asserts it at the end, so a condition that never holds
	/// fails the test after the frame limit instead of hanging.
	/// </summary>
	static void TickUntil(System.Func<bool> done, int frames = 1000) {
		for(int i = 0; i < frames && !done(); i++) {
			Host.Tick();
		}
		Assert.True(done());
	}

	[Fact]
	public void SavedProgressSetsUpTheBattle() {
		// These values are saved before Started, so the first frame's setup reads them.
		PlayerPrefs.SetInt("EnemyID", 1);
		PlayerPrefs.SetInt("BonusFire", 3);
		PlayerPrefs.SetInt("EnvID", 3);
		PlayerPrefs.SetInt("PetCount", 1);
		PlayerPrefs.SetFloat("PlayerHP", 5f);
		Battle battle = Started();
		GameController game = battle.Game;

		Assert.True(game.Enemies[1].EnemyObj.activeSelf);
		Assert.False(game.Enemies[0].EnemyObj.activeSelf);
		Assert.True(game.AttackFX[48].activeSelf);
		// BonusFire 3 puts Fire3 in jewel slot 1, and PetCount 1 puts Pet in slot 4.
		Assert.Equal("Fire3", game.jewels[1].name);
		Assert.Equal("Pet", game.jewels[4].name);
		Assert.True(game.Bars[2].transform.parent.gameObject.activeSelf);
		Assert.True(game.AttackFX[14].activeSelf);
		Assert.False(game.AttackFX[6].activeSelf);
		// EnvID 3 turns colour grading on with LUT texture 2.
		AmplifyColorEffect grading = battle.Cam.GetComponent<AmplifyColorEffect>();
		Assert.True(grading.enabled);
		Assert.Same(game.ChangeLUTTex.LUTextures[2], grading.LutTexture);
		Assert.Equal(5f, game.PlayerHitCount);
		// The dealt board must have every cell filled, no ready line and at least one scoring
		// swap.
		Assert.DoesNotContain(Names(battle).Cast<string>(), name => name == null);
		Assert.Equal(0, game.CountMatch3());
		Assert.True(game.HowManyMovesLeft() > 0);

		Host.Clear();
		PlayerPrefs.SetInt("BonusAttack", 4);
		battle = Battle.Build();
		// ReplacementJewels is cut to its first eight before the first frame runs. Even so,
		// BonusAttack 4 must put Sword in slot 3 and the board must still fill.
		battle.Game.ReplacementJewels = battle.Game.ReplacementJewels.Take(8).ToArray();
		Host.Tick();
		Assert.Equal("Sword", battle.Game.jewels[3].name);
		Assert.DoesNotContain(Names(battle).Cast<string>(), name => name == null);
	}

	[Fact]
	public void ChallengesAndEnemyTraitsChangeTheSetup() {
		PlayerPrefs.SetInt("FireMage_Challenge", 3);
		Battle battle = Battle.Build();
		// The enemy's fields are changed between Build and the first frame, so setup sees them
		// together with the challenge level.
		battle.Game.Enemies[0].PlayerHitCountModifier = 2;
		battle.Game.Enemies[0].Mechanical = true;
		Host.Tick();

		// The test pins the results: 6 saved as PlayerHP and a hit count of 5.
		Assert.Equal(6f, PlayerPrefs.GetFloat("PlayerHP"));
		Assert.Equal(5f, battle.Game.PlayerHitCount);
		Assert.True(battle.Game.AttackFX[15].activeSelf);
		// A Mechanical enemy puts Gear in jewel slot 2.
		Assert.Equal("Gear", battle.Game.jewels[2].name);
		Assert.True(battle.Game.AttackFX[39].activeSelf);
		Assert.True(battle.Game.AttackFX[6].activeSelf);
	}

	[Fact]
	public void PlayerMatchIsRemovedColumnsFallAndTheBarFills() {
		Battle battle = Started();
		FireAndBombMoves(battle);
		// After row 3 is cleared, column 0 shifts one cell toward higher y. The jewel at (0, 2)
		// should end at (0, 3), and the emptied cell (0, 0) should be refilled.
		GameObject above = GameController.jewelMapPosition[0, 2];

		battle.Drag(2, 4, 2, 3);
		// Waits for both the grid entry and for CurrentlyMovingJewels to reach zero, so the
		// position checks below see the resting board.
		TickUntil(() => GameController.jewelMapPosition[0, 3] == above && GameController.CurrentlyMovingJewels == 0);

		Assert.Same(above, GameController.jewelMapPosition[0, 3]);
		Assert.Equal(new Vector3(0, 3, 0), above.transform.localPosition);
		Assert.NotNull(At(0, 0));
		// A player's three-Fire line raises the Fire bar, BarTargets[0], to 0.45 and leaves bar 3
		// empty.
		Assert.Equal(0.45f, battle.Game.BarTargets[0], 4);
		Assert.Equal(0f, battle.Game.BarTargets[3]);
		Assert.Contains("Fire_Match", DarkTonic.MasterAudio.MasterAudio.PlayedSounds);
	}

	[Fact]
	public void IllegalOrMatchlessSwapsLeaveTheBoard() {
		Battle battle = Started();
		FireAndBombMoves(battle);
		battle.Settle();
		string[,] before = Names(battle);

		// All three drags must be undone. (1, 1) is diagonal, (2, 0) is two cells away, and (1, 0)
		// is a neighbour whose swap makes no line.
		battle.Drag(0, 0, 1, 1);
		battle.Drag(0, 0, 2, 0);
		battle.Drag(0, 0, 1, 0);
		battle.Settle();

		Assert.Equal(before, Names(battle));
		Assert.True(battle.Game.PlayerTurn);
		// The neighbour of the matchless swap must be back at its own grid position, not left
		// halfway.
		Assert.Equal(new Vector3(1, 0, 0), GameController.jewelMapPosition[1, 0].transform.localPosition);
	}

	[Fact]
	public void MatchesCountCellsPastTwoAndMovesCountScoringSwaps() {
		Battle battle = Started();
		Fill(battle);
		Assert.Equal(0, battle.Game.CountMatch3());
		Assert.Equal(0, battle.Game.HowManyMovesLeft());

		for(int x = 0; x < 4; x++) {
			Put(battle, x, 0, "Bomb");
		}
		for(int y = 4; y < 7; y++) {
			Put(battle, 7, y, "Rock");
		}
		// A run of four Bombs on row 0 and a run of three Rocks in column 7 together count 2.
		Assert.Equal(2, battle.Game.CountMatch3());

		Fill(battle);
		Put(battle, 5, 7, "Bomb");
		Put(battle, 6, 7, "Bomb");
		Put(battle, 7, 6, "Bomb");
		// With only the three Bombs on a fresh Fill, the test expects exactly one scoring swap:
		// (7, 6) with (7, 7).
		Assert.Equal(1, battle.Game.HowManyMovesLeft());
	}

	[Fact]
	public void TheFourthRunInAChainBlowsUpTheBombs() {
		Battle battle = Started();
		Fill(battle);
		foreach(int y in new int[] { 0, 2, 4 }) {
			for(int x = 0; x < 3; x++) {
				Put(battle, x, y, "Dummy");
			}
		}
		Put(battle, 5, 1, "Bomb");
		Put(battle, 5, 5, "Bomb");

		// Three Dummy runs clear their cells, which stay empty here, but leave the Bombs and start
		// no flash.
		battle.Game.CheckForCascades();
		Assert.Null(At(0, 0));
		Assert.Equal("Bomb", At(5, 1));
		Assert.False(GameController.flashIt);

		for(int x = 0; x < 3; x++) {
			Put(battle, x, 6, "Bomb");
		}
		// The run count carries over between the two CheckForCascades calls. The Bomb run on row 6
		// is the fourth, and it clears (5, 1) and (5, 5) too, with the flash and both sounds.
		battle.Game.CheckForCascades();
		Assert.Null(At(0, 6));
		Assert.Null(At(5, 1));
		Assert.Null(At(5, 5));
		Assert.True(GameController.flashIt);
		Assert.Contains("Impact_Flash", DarkTonic.MasterAudio.MasterAudio.PlayedSounds);
		Assert.Contains("Bomb_Match", DarkTonic.MasterAudio.MasterAudio.PlayedSounds);
	}

	[Fact]
	public void ABoardWhoseOnlyScoringSwapHasARockIsDealtAgain() {
		Battle battle = Started();
		Fill(battle);
		Put(battle, 0, 3, "Bomb");
		Put(battle, 1, 3, "Bomb");
		Put(battle, 2, 3, "Rock");
		Put(battle, 2, 4, "Bomb");
		// The swap that would finish row 3 moves the Rock at (2, 3), so it does not count as a
		// move.
		Assert.Equal(0, battle.Game.HowManyMovesLeft());
		GameObject old = GameController.jewelMapPosition[0, 0];

		// With no move left, a new board is dealt. Every cell gets a new object, and all 64 are
		// counted as moving.
		battle.Game.CheckForCascades();

		Assert.NotSame(old, GameController.jewelMapPosition[0, 0]);
		Assert.True(battle.Game.HowManyMovesLeft() > 0);
		Assert.Equal(64, GameController.CurrentlyMovingJewels);
		battle.Settle();
		// A destroyed Unity object converts to false, so this checks that the replaced jewel is
		// gone.
		Assert.False(old);
		Assert.Equal(new Vector3(3, 3, 0), GameController.jewelMapPosition[3, 3].transform.localPosition);
	}

	[Fact]
	public void TheEnemyPlaysItsPreferredJewelAndHandsTheTurnBack() {
		Battle battle = Started();
		FireAndBombMoves(battle);

		// The player takes the Bomb line, which leaves the Fire line in columns 0 to 2 for the
		// enemy.
		battle.Drag(7, 6, 7, 7);
		TickUntil(() => !battle.Game.PlayerTurn);
		string[,] before = Names(battle);
		TickUntil(() => !Names(battle).Cast<string>().SequenceEqual(before.Cast<string>()));

		string[,] after = Names(battle);
		// Flat index i maps to x = i % 8, y = i / 8. The cells whose names changed are the enemy's
		// two swapped jewels, and one of them must have been Fire.
		var swapped = Enumerable.Range(0, 64).Where(i => before[i % 8, i / 8] != after[i % 8, i / 8]).Select(i => before[i % 8, i / 8]).ToList();
		Assert.Equal(2, swapped.Count);
		Assert.Contains(swapped, name => name.StartsWith("Fire"));
		TickUntil(() => battle.Game.PlayerTurn);
	}

	[Fact]
	public void AFullFireBarHitsTheEnemyByItsHitCountLessResistance() {
		Battle battle = Started();
		// A plain hit takes 0.2 off the enemy bar, as the Ice hit below shows. Less the 0.05
		// resistance, the hit is 0.15, leaving 1 - 0.15 = 0.85.
		battle.Game.Enemies[0].FireResistance = 0.05f;
		battle.Game.BarTargets[0] = 1f;
		Host.Tick();

		Assert.Equal(0f, battle.Game.BarTargets[0]);
		Assert.Equal(0.85f, battle.Game.BarTargets[5], 4);
		// The Image lags its target: after 100 frames it still shows 1, and by 200 it has eased to
		// 0.85.
		Ticks(100);
		Assert.Equal(1f, battle.Game.Bars[5].fillAmount);
		Ticks(100);
		Assert.Equal(0.85f, battle.Game.Bars[5].fillAmount, 2);
	}

	[Fact]
	public void FireBonusesAddAndADemonDeflectsFireButNotIce() {
		PlayerPrefs.SetInt("BonusFire", 4);
		PlayerPrefs.SetInt("Mechanical", 5);
		Battle battle = Started();
		battle.Game.BarTargets[0] = 1f;
		Host.Tick();
		// The enemy bar loses three amounts, 0.2, 0.2 / 1.5 and 0.1, leaving about 0.5667.
		Assert.Equal(1f - 0.2f - 0.2f / 1.5f - 0.1f, battle.Game.BarTargets[5], 4);

		Host.Clear();
		// DeleteAll drops the bonuses, so the battle against enemy 1 starts from plain values.
		PlayerPrefs.DeleteAll();
		PlayerPrefs.SetInt("EnemyID", 1);
		battle = Started();
		battle.Game.BarTargets[1] = 1f;
		Host.Tick();
		Assert.Equal(0.8f, battle.Game.BarTargets[5], 4);
		Ticks(200);
		battle.Game.BarTargets[0] = 1f;
		Host.Tick();
		// Against enemy 1, a full Fire bar leaves the enemy bar at 0.8 and takes 1/6 off the
		// player bar, BarTargets[6], instead.
		Assert.Equal(0.8f, battle.Game.BarTargets[5], 4);
		Assert.Equal(1f - 1f / 6f, battle.Game.BarTargets[6], 4);
	}

	[Fact]
	public void AnEnemyAttackHurtsDrinksAndPoisons() {
		PlayerPrefs.SetInt("EnemyID", 2);
		Battle battle = Started();
		ParticleSystem poison = battle.Game.AttackFX[30].GetComponentsInChildren<ParticleSystem>()[0];
		battle.Game.BarTargets[5] = 0.5f;
		// A full bar 3 is the enemy's attack. The player bar drops by 1/6, and the enemy bar gains
		// 1/6 / 1.5, about 0.111, going from 0.5 to about 0.611.
		battle.Game.BarTargets[3] = 1f;
		Host.Tick();

		Assert.Equal(0f, battle.Game.BarTargets[3]);
		Assert.Equal(1f - 1f / 6f, battle.Game.BarTargets[6], 4);
		Assert.Equal(0.5f + 1f / 6f / 1.5f, battle.Game.BarTargets[5], 4);
		// Poison is emitting 80 frames in and has lowered the player bar further. By 600 frames it
		// has stopped.
		Ticks(80);
		Assert.True(poison.enableEmission);
		Assert.True(battle.Game.BarTargets[6] < 1f - 1f / 6f);
		Ticks(520);
		Assert.False(poison.enableEmission);
	}

	[Fact]
	public void AFullPetBarHealsThePlayer() {
		PlayerPrefs.SetInt("PetCount", 1);
		PlayerPrefs.SetInt("Death", 2);
		Battle battle = Started();
		battle.Game.BarTargets[6] = 0.5f;
		// A full pet bar empties and raises the player bar from 0.5 to 0.9.
		battle.Game.BarTargets[2] = 1f;
		Host.Tick();

		Assert.Equal(0f, battle.Game.BarTargets[2]);
		Assert.Equal(0.9f, battle.Game.BarTargets[6], 4);
	}

	[Fact]
	public void AnEmptyEnemyBarWinsAndRecordsTheFight() {
		PlayerPrefs.SetInt("AtID", 3);
		PlayerPrefs.SetInt("FightID", 7);
		Battle battle = Started();
		battle.Game.BarTargets[5] = 0f;
		// Both bars reach zero in the same frame, and the test expects a win, not a loss.
		battle.Game.BarTargets[6] = 0f;
		battle.Settle();

		Assert.True(battle.Won);
		Assert.False(battle.Lost);
		Assert.True(battle.Game.AttackFX[5].activeSelf);
		// AtID 7 comes from FightID 7.
		Assert.Contains("Won: AtID 7, XPAdd 100, level asked for Map", battle.Show());
	}

	[Fact]
	public void AChallengeWinCountsTheChallengeAndALossShowsByProgress() {
		PlayerPrefs.SetInt("AtID", 12);
		PlayerPrefs.SetInt("FightID", 20);
		PlayerPrefs.SetInt("IsChallenge", 1);
		PlayerPrefs.SetString("ChN", "Water_Challenge");
		PlayerPrefs.SetInt("Water_Challenge", 2);
		Battle battle = Started();
		battle.Game.BarTargets[5] = 0f;
		battle.Settle();
		// A challenge win raises the counter named by ChN from 2 to 3 and leaves AtID at 12
		// instead of taking FightID.
		Assert.Equal(3, PlayerPrefs.GetInt("Water_Challenge"));
		Assert.Equal(12, PlayerPrefs.GetInt("AtID"));
		Assert.True(battle.Game.AttackFX[22].activeSelf);

		Host.Clear();
		battle = Started();
		battle.Game.BarTargets[6] = 0f;
		battle.Settle();
		Assert.True(battle.Lost);
		Assert.True(battle.Game.AttackFX[23].activeSelf);
		Assert.False(battle.Game.AttackFX[10].activeSelf);

		// WinTut records the fight directly: AtID takes FightID 20 and XPAdd is 100.
		battle.Game.WinTut();
		Assert.Equal(20, PlayerPrefs.GetInt("AtID"));
		Assert.Equal(100, PlayerPrefs.GetInt("XPAdd"));
	}

	[Fact]
	public void AnIdleBoardHintsAMoveUntilTheMouseIsPressed() {
		Battle battle = Started();
		battle.Settle();
		Ticks(260);
		Jewel[] jewels = GameController.jewelMapPosition.Cast<GameObject>().Select(j => j.GetComponent<Jewel>()).ToArray();
		// After 260 idle frames exactly one jewel has alpha set. A pressed mouse clears it on the
		// next frame.
		Assert.Single(jewels, jewel => jewel.alpha);

		Input.SetMouseButton(true);
		Host.Tick();
		Assert.DoesNotContain(jewels, jewel => jewel.alpha);
	}

	[Fact]
	public void BlowingUpBombsShakesTheCameraAndFlashesTheScreen() {
		Battle battle = Started();
		Fill(battle);
		Put(battle, 1, 1, "Bomb");
		Put(battle, 4, 1, "Bomb");
		Put(battle, 2, 6, "Bomb");
		// With 2, the Bombs on row 1 go but (2, 6) stays. The call with 0 removes that last one.
		battle.Game.DestroyJewelType("Bomb", 2);
		Assert.Null(At(4, 1));
		Assert.Equal("Bomb", At(2, 6));

		battle.Game.DestroyJewelType("Bomb", 0);
		Assert.Null(At(2, 6));
		Vector3 rest = battle.Cam.transform.position;
		Host.Tick();
		// The camera is off its rest position one frame later, and the flash shows through
		// GUI.color alpha below 1. Both end within the frames ticked below.
		Assert.NotEqual(rest, battle.Cam.transform.position);
		Assert.True(GUI.color.a < 1f);
		Ticks(30);
		Assert.Equal(rest, battle.Cam.transform.position);
		Assert.False(CameraShake.startShake);
		Ticks(80);
		Assert.False(GameController.flashIt);
	}

	[Fact]
	public void EscapeShowsTheMenuOfTheProgressReachedAndTheTutorialOnlyAddsFire() {
		PlayerPrefs.SetInt("AtID", 16);
		Battle battle = Battle.Build();
		GameObject menu = battle.Game.AttackFX[35];
		// IsTut is set before the first frame, so setup runs with the tutorial on.
		battle.Game.IsTut = true;
		Host.Tick();
		Assert.True(battle.Game.AttackFX[33].activeSelf);

		Input.SetKeyDown(KeyCode.Escape);
		Host.Tick();
		Assert.True(menu.activeSelf);

		// Two calls with one frame after them leave the Fire bar full and the enemy bar still at
		// 1, so no Fire attack has fired.
		battle.Game.AddFireTutorial();
		battle.Game.AddFireTutorial();
		Host.Tick();
		Assert.Equal(1f, battle.Game.BarTargets[0]);
		Assert.Equal(1f, battle.Game.BarTargets[5]);
	}
}
