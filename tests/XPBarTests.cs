/*
 * XP_Bar on its own scene: XP and levels, skills, secret slots and pets kept in PlayerPrefs.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Tests XP_Bar by seeding PlayerPrefs keys, building the bar on a fresh scene, and checking both
/// the saved values and the UI state that result. Bar assigns every serialized field before
/// activating the object and ticking once, so keys seeded before the call are in place when the bar
/// starts. Tests that build a second bar call Host.Clear first and then seed new keys.
/// </summary>
public class XPBarTests : EngineTest {

	static Image[] Images(int count) {
		return Enumerable.Range(0, count).Select(i => Make("Image" + i, false).AddComponent<Image>()).ToArray();
	}

	static XP_Bar Bar() {
		GameObject go = Make("XP", false);
		go.AddComponent<Image>();
		XP_Bar bar = go.AddComponent<XP_Bar>();
		bar.XPTxt = Make("XPTxt").AddComponent<Text>();
		bar.LevelupWnd = Make("Levelup", false);
		bar.LvlTxt = Make("Level").AddComponent<Text>();
		bar.LevelChoices = Images(3);
		bar.LvlObjs = Images(3);
		bar.PetRelated = Enumerable.Range(0, 6).Select(i => Make("Pet" + i, false)).ToArray();
		bar.SecretSlots = Enumerable.Range(0, 5).Select(i => Make("Slot" + i, false)).ToArray();
		bar.NxtLvls = Enumerable.Range(0, 9).Select(i => new Sprite { name = "Level" + i }).ToArray();
		bar.EggImg = Make("Egg").AddComponent<Image>();
		// Activation comes only after every field is assigned, so the component never starts with
		// empty references.
		go.SetActive(true);
		Host.Tick();
		return bar;
	}

	[Fact]
	public void PendingXPLevelsUpOnceAndTheBarShowsTheRest() {
		// Starting at level 1, 300 pending XP gives level 2 with 50 left over, which puts the
		// first threshold at 250 and the next one at 415.
		PlayerPrefs.SetInt("XPAdd", 300);
		XP_Bar bar = Bar();

		Assert.Equal(2, PlayerPrefs.GetInt("CurrentLvl"));
		Assert.Equal(50, PlayerPrefs.GetInt("TotalXP"));
		Assert.Equal(0, PlayerPrefs.GetInt("XPAdd"));
		Assert.True(bar.LevelupWnd.activeSelf);
		Assert.Equal("2", bar.LvlTxt.text);
		// The fill is checked only after 100 frames.
		Ticks(100);
		Assert.Equal(50f / 415f, bar.GetComponent<Image>().fillAmount, 2);
		Assert.EndsWith("/415", bar.XPTxt.text);
	}

	[Fact]
	public void AddXPLevelsUpOnlyPastTheThreshold() {
		XP_Bar bar = Bar();
		// Exactly 250 XP stays at level 1; one more point crosses the threshold and carries 1 XP
		// into level 2.
		bar.AddXP(250);
		Assert.Equal(1, PlayerPrefs.GetInt("CurrentLvl"));
		Assert.False(bar.LevelupWnd.activeSelf);

		bar.AddXP(1);
		Assert.Equal(2, PlayerPrefs.GetInt("CurrentLvl"));
		Assert.Equal(1, PlayerPrefs.GetInt("TotalXP"));
		Assert.Equal(415f, bar.NxtLvlXP);
		Assert.True(bar.LevelupWnd.activeSelf);
	}

	[Fact]
	public void ASkillGoesUpOneLevelAndItsChoiceRetiresAtFour() {
		// Only Fire, at 3, can rise: choice 1 reaches 4, takes sprite NxtLvls[7] and hides, while
		// Ice and Attack, already at 4, stay unchanged.
		PlayerPrefs.SetInt("BonusFire", 3);
		PlayerPrefs.SetInt("BonusIce", 4);
		PlayerPrefs.SetInt("BonusAttack", 4);
		XP_Bar bar = Bar();
		bar.LevelupWnd.SetActive(true);

		bar.AddSkillLevel(1);
		Assert.Equal(4, PlayerPrefs.GetInt("BonusFire"));
		Assert.Equal(4, PlayerPrefs.GetInt("BonusIce"));
		Assert.Same(bar.NxtLvls[7], bar.LvlObjs[1].sprite);
		Assert.Same(bar.NxtLvls[7], bar.LevelChoices[1].sprite);
		Assert.False(bar.LevelChoices[1].gameObject.activeSelf);
		Assert.False(bar.LevelupWnd.activeSelf);

		// With Fire, Ice and Attack all at 4, a later level-up leaves the window closed.
		Host.Clear();
		PlayerPrefs.SetInt("XPAdd", 300);
		bar = Bar();
		Assert.Equal(2, PlayerPrefs.GetInt("CurrentLvl"));
		Assert.False(bar.LevelupWnd.activeSelf);
	}

	[Fact]
	public void ChallengeFlagsOpenTheSecretSlots() {
		// Values 2 and 4 are each raised by one at startup; the first four slots open and the
		// fifth stays closed.
		PlayerPrefs.SetInt("FireMage_Challenge", 2);
		PlayerPrefs.SetInt("Mechanical", 4);
		XP_Bar bar = Bar();

		Assert.Equal(3, PlayerPrefs.GetInt("FireMage_Challenge"));
		Assert.Equal(5, PlayerPrefs.GetInt("Mechanical"));
		Assert.All(bar.SecretSlots.Take(4), slot => Assert.True(slot.activeSelf));
		Assert.False(bar.SecretSlots[4].activeSelf);
	}

	[Fact]
	public void PetsComeWithProgressOnceTheEggIsOpened() {
		PlayerPrefs.SetInt("AtID", 4);
		XP_Bar bar = Bar();
		// PetCount stays unset while EggImg is enabled, and disabling it lets the next tick grant
		// the first pet.
		Ticks(30);
		Assert.False(PlayerPrefs.HasKey("PetCount"));
		bar.EggImg.enabled = false;
		Host.Tick();
		Assert.Equal(1, PlayerPrefs.GetInt("PetCount"));
		Assert.True(bar.PetRelated[0].activeSelf);

		Host.Clear();
		// Here AtID 11 with Water_Challenge 3 brings the count to 2 and shows the sixth pet
		// object, and the egg is never disabled in this part.
		PlayerPrefs.SetInt("AtID", 11);
		PlayerPrefs.SetInt("Water_Challenge", 3);
		bar = Bar();
		Ticks(30);
		Assert.Equal(2, PlayerPrefs.GetInt("PetCount"));
		Assert.True(bar.PetRelated[5].activeSelf);
	}
}
