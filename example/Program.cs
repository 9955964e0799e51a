/*
 * The program's start: builds the battle scene and plays the moves typed on standard input, one a
 * line as "x1 y1 x2 y2"; "q" or the end of input quits. Saved progress is read from PlayerPrefs.txt
 * in the working folder.
 */
using System;

public static class Program {
	
	public static void Main() {
		Battle battle = Battle.Build();
		battle.Settle();
		Console.WriteLine(battle.Title.text + " (" + battle.Tries.text + ")");
		Console.WriteLine(battle.Show());
		Console.WriteLine("Move: x1 y1 x2 y2, q quits");
		string line;
		while((line = Console.ReadLine()) != null && line.Trim() != "q") {
			Console.WriteLine(battle.Move(line));
			if(battle.Won || battle.Lost) {
				break;
			}
		}
	}
}
