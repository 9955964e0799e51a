/*
 * The English strings: StringLoader in the example's scene, and StringStorage with TextLoader.
 */
using System;
using System.IO;
using UnityEngine;
using Xunit;

public class StringTests : EngineTest {

	[Fact]
	public void TheSceneShowsItsTranslatedTexts() {
		Battle battle = Started();
		// The texts are checked after a second frame.
		Host.Tick();

		Assert.Equal("Battle", battle.Title.text);
		Assert.Equal("3 tries remaining", battle.Tries.text);
	}

	[Fact]
	public void StringsAreLookedUpSetAddedAndSavedForReloading() {
		StringStorage strings = new StringStorage();
		strings.LoadLanguage("Languages/English");
		// A missing key gives "Error.".
		Assert.Equal("Error.", strings.GetString("Unknown"));

		strings.SetString("BattleTitle", "Fight");
		strings.SetString("Unknown", "Lost");
		strings.AddString("Sum", "1+1=2");
		strings.AddString("Lines", "one\\ntwo");
		Assert.Equal("Fight", strings.GetString("BattleTitle"));
		// SetString changes only existing keys, so "Unknown" still gives "Error.", while AddString
		// adds new ones.
		Assert.Equal("Error.", strings.GetString("Unknown"));

		string saved = Path.Combine(AppContext.BaseDirectory, "Resources", "Saved.txt");
		strings.SaveFile(saved);
		try {
			StringStorage reloaded = new StringStorage();
			// The saved file is loaded by its Resources name without extension. Untouched keys
			// survive, and the written \n becomes a newline.
			reloaded.LoadLanguage("Saved");
			Assert.Equal("Fight", reloaded.GetString("BattleTitle"));
			Assert.Equal("tries remaining", reloaded.GetString("TriesRemain"));
			Assert.Equal("1+1=2", reloaded.GetString("Sum"));
			Assert.Equal("one" + Environment.NewLine + "two", reloaded.GetString("Lines"));
		} finally {
			File.Delete(saved);
		}
	}
}
