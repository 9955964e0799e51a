/*
 * The start: typed moves played on the example's scene.
 */
using UnityEngine;
using Xunit;

public class ExampleTests : EngineTest {

	/// <summary>Counts how often its object is shown: AttackFX[18] is shown for the enemy's turn.</summary>
	class Shown : MonoBehaviour {
		public int Count;
		void OnEnable() {
			Count++;
		}
	}

	/// <summary>A swap of neighbours, no Rock among them, that lines up three.</summary>
	static string ScoringMove(GameController game) {
		GameObject[,] grid = GameController.jewelMapPosition;
		for(int y = 0; y < game.boardSize; y++) {
			for(int x = 0; x < game.boardSize; x++) {
				foreach(int[] to in new int[][] { new int[] { x + 1, y }, new int[] { x, y + 1 } }) {
					if(!game.IsJewelAt(to[0], to[1]) || grid[x, y].name == "Rock" || grid[to[0], to[1]].name == "Rock") {
						continue;
					}
					(grid[x, y], grid[to[0], to[1]]) = (grid[to[0], to[1]], grid[x, y]);
					int matches = game.CountMatch3();
					(grid[x, y], grid[to[0], to[1]]) = (grid[to[0], to[1]], grid[x, y]);
					if(matches > 0) {
						return x + " " + y + " " + to[0] + " " + to[1];
					}
				}
			}
		}
		return null;
	}

	[Fact]
	public void TypedMovesChangeTheBoardAndPassTheTurnToTheEnemyAndBack() {
		Battle battle = Battle.Build();
		Shown enemyTurns = battle.Game.AttackFX[18].AddComponent<Shown>();
		battle.Settle();
		string board = battle.Show();

		Assert.Equal("A move is four numbers: x1 y1 x2 y2", battle.Move("1 2 3"));
		Assert.Equal("Cells run from 0 to 7", battle.Move("0 0 0 8"));
		string first = battle.Move(ScoringMove(battle.Game));
		string second = battle.Move(ScoringMove(battle.Game));

		Assert.NotEqual(board, first);
		Assert.NotEqual(first, second);
		Assert.Equal(2, enemyTurns.Count);
		Assert.EndsWith("Your turn\n", second.Replace("\r", ""));
	}
}
