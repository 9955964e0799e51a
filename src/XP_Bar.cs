/*
 * Runs the experience bar and what hangs on it, all through PlayerPrefs. Start reads the saved XP,
 * adds any pending XPAdd, applies at most one level-up, and shows pet, skill and secret slots from
 * saved flags. At run time, AddXP raises XP and AddSkillLevel raises the ice, fire or attack
 * bonus. Update eases the fill toward Target/NxtLvlXP, prints the XP text and grants pets once
 * progress allows.
 */
using UnityEngine;
using UnityEngine.UI;

public class XP_Bar : MonoBehaviour {
	
	/// <summary>
	/// XP earned within the current level, kept in step with the "TotalXP" pref.
	/// </summary>
	float Target;
	Image Bar;
	
	/// <summary>
	/// XP needed for the next level is Lvl × 165 + 85, e.g. 250 at level 1 and 415 at level 2.
	/// </summary>
	public float NxtLvlXP;
	
	public Text XPTxt;
	public GameObject LevelupWnd;
	public Text LvlTxt;
	
	public Image[] LevelChoices;
	public Image[] LvlObjs;
	
	/// <summary>
	/// Update reads index 4 every frame, and other code uses indices 0 to 5.
	/// </summary>
	public GameObject[] PetRelated;
	public GameObject[] SecretSlots;
	
	/// <summary>
	/// Upgrade sprites per skill: indices 0, 1 and 6 for ice, 2, 3 and 7 for fire, 4, 5 and 8 for
	/// attack.
	/// </summary>
	public Sprite[] NxtLvls;
	
	public Image EggImg;
	
	int AtID;
	
	float InitialDelay;
	
	int PetCount = 0;
	
	/// <summary>
	/// Set in Start when "Water_Challenge" is 3; it lets Update grant the second pet.
	/// </summary>
	bool CanUnlockPet_2 = false;
	
	void Start () {
	
		InitialDelay = 0.5f;
		
		PetCount = 0;
		// A missing key reads as 0.
		AtID = PlayerPrefs.GetInt("AtID");
		
		if(PlayerPrefs.HasKey("PetCount")){
			
			PetCount = PlayerPrefs.GetInt("PetCount");
		
			// With a pet and progress below 11, the egg setup is replaced: PetRelated[1] and the
			// egg image are destroyed, [0] and [2] are shown, and [3] is hidden.
			if(PetCount >= 1 && AtID < 11)
			{
				
				PetRelated[0].SetActive(true);
				
				if(PetRelated[1] != null){
					Destroy (PetRelated[1]);	
				}
				
				if(PetRelated[2] != null){
					PetRelated[2].SetActive(true);
				}
				
				if(PetRelated[3] != null){
					PetRelated[3].SetActive(false);
				}
				
				if(EggImg != null){
					Destroy(EggImg.gameObject);	
				}
			}
			
			if(PetCount >= 1 && AtID >= 11)
			{
				PetRelated[0].SetActive(true);
			}
			
			if(PetCount >= 2 && AtID >= 11)
			{
				PetRelated[5].SetActive(true);
				
				if(PetRelated[1] != null){
					Destroy (PetRelated[1]);	
				}
				
				PetRelated[3].SetActive(false);
				
			}
		}
		
		if(PlayerPrefs.HasKey("Water_Challenge") && PlayerPrefs.GetInt("Water_Challenge") == 3){
			CanUnlockPet_2 = true;
		}
		
		
		// A fresh save starts at 0 XP on level 1.
		if(!PlayerPrefs.HasKey("TotalXP"))
		{
			PlayerPrefs.SetInt("TotalXP",0);
		}
		if(!PlayerPrefs.HasKey("CurrentLvl"))
		{
			PlayerPrefs.SetInt("CurrentLvl",1);
		}
		
		
		
		// Only BonusFire is tested, but all three bonuses are created together.
		if(!PlayerPrefs.HasKey("BonusFire"))
		{
			PlayerPrefs.SetInt("BonusFire",0);
			PlayerPrefs.SetInt("BonusIce",0);
			PlayerPrefs.SetInt("BonusAttack",0);
		}
		
		
		Bar = GetComponent<Image>();
		
		// Pending XPAdd is added into TotalXP and reset to 0, so it is counted only once.
		if(PlayerPrefs.HasKey("XPAdd")){
			Target= PlayerPrefs.GetInt("TotalXP") +PlayerPrefs.GetInt("XPAdd");
		}
		
		if(!PlayerPrefs.HasKey("XPAdd")){
			Target= PlayerPrefs.GetInt("TotalXP");
		}
		PlayerPrefs.SetInt("TotalXP",(int)Target);
		PlayerPrefs.SetInt("XPAdd",0);
		
		int Lvl = PlayerPrefs.GetInt("CurrentLvl");		
		NxtLvlXP = Lvl*165 + 85;
		
		
		// Only one level-up happens here. For example, 700 XP at level 1 becomes level 2 with 450,
		// which is still above the new 415 threshold.
		if(Target >= NxtLvlXP){
			
			// The level-up window opens only while at least one skill is below 4.
			if(PlayerPrefs.GetInt("BonusIce") < 4 ||
				PlayerPrefs.GetInt("BonusFire") < 4 ||
				PlayerPrefs.GetInt("BonusAttack") < 4){
					LevelupWnd.SetActive(true);
			}
			
			Lvl++;
			PlayerPrefs.SetInt("CurrentLvl",Lvl);	
			Target -=NxtLvlXP;
			PlayerPrefs.SetInt("TotalXP",(int)Target);
			
			NxtLvlXP = Lvl*165 + 85;
		}
		

		
		LvlTxt.text = Lvl.ToString();
		
		
		if(PlayerPrefs.GetInt("BonusIce") > 0)
		{
			LvlObjs[0].gameObject.SetActive(true);
		}
		if(PlayerPrefs.GetInt("BonusFire") > 0)
		{
			LvlObjs[1].gameObject.SetActive(true);
		}
		if(PlayerPrefs.GetInt("BonusAttack") > 0)
		{
			LvlObjs[2].gameObject.SetActive(true);
		}
		
		UpdateLvlTextures();
		
		AtID = PlayerPrefs.GetInt("AtID");

	}
	
	public void AddXP(int Amount){
		Target+=Amount;
		
		PlayerPrefs.SetInt("TotalXP",(int)Target);		
		
		// This test uses >, while Start uses >=, so exactly NxtLvlXP levels up here only on a
		// later call or in the next Start. This path always opens the window.
		if(Target > NxtLvlXP){
			
			int Lvl = PlayerPrefs.GetInt("CurrentLvl");
			LevelupWnd.SetActive(true);
			Lvl++;
			PlayerPrefs.SetInt("CurrentLvl",Lvl);
			
			Target -=NxtLvlXP;
			PlayerPrefs.SetInt("TotalXP",(int)Target);
			
			NxtLvlXP = Lvl*165 + 85;
			
			LvlTxt.text = Lvl.ToString();
		}
	}
	
	/// <summary>
	/// ID 0 is ice, 1 is fire and 2 is attack. The chosen bonus goes up by one and its icon is
	/// shown, then the sprites are refreshed and the level-up window closes.
	/// </summary>
	public void AddSkillLevel(int ID){
		
		if(ID == 0)
		{
			int LvlIce = PlayerPrefs.GetInt("BonusIce");
			LvlIce++;
			PlayerPrefs.SetInt("BonusIce",LvlIce);
			
			if(LvlIce > 0)
			{
				LvlObjs[0].gameObject.SetActive(true);	
			}
		}
		
		if(ID == 1)
		{
			int LvlFire = PlayerPrefs.GetInt("BonusFire");
			LvlFire++;
			PlayerPrefs.SetInt("BonusFire",LvlFire);
			
			if(LvlFire > 0)
			{
				LvlObjs[1].gameObject.SetActive(true);	
			}
		}
		
		if(ID == 2)
		{
			int LvlAttack = PlayerPrefs.GetInt("BonusAttack");
			LvlAttack++;
			PlayerPrefs.SetInt("BonusAttack",LvlAttack);
			
			if(LvlAttack > 0)
			{
				LvlObjs[2].gameObject.SetActive(true);	
			}
		}
		
		UpdateLvlTextures();
		LevelupWnd.SetActive(false);
	}
	
	/// <summary>
	/// Sets each skill's icon by its level: level 2 takes the first sprite, 3 the second, and 4 or
	/// more the third, while level 1 keeps the current sprite. The matching chooser image copies
	/// the icon and is hidden at exactly 4.
	/// </summary>
	public void UpdateLvlTextures(){
		int LevelIce= PlayerPrefs.GetInt("BonusIce");
			if(LevelIce > 1)
			{
				LvlObjs[0].sprite = NxtLvls[0];
			}
			if(LevelIce > 2)
			{
				LvlObjs[0].sprite = NxtLvls[1];
			}
			if(LevelIce > 3)
			{
				LvlObjs[0].sprite = NxtLvls[6];
			}
			LevelChoices[0].sprite = LvlObjs[0].sprite;
			if(LevelIce == 4){
				LevelChoices[0].gameObject.SetActive(false);
			}
			
			
			
		int LvlFire = PlayerPrefs.GetInt("BonusFire");
			if(LvlFire > 1)
			{
				LvlObjs[1].sprite = NxtLvls[2];
			}
			if(LvlFire > 2)
			{
				LvlObjs[1].sprite = NxtLvls[3];
			}
			if(LvlFire > 3)
			{
				LvlObjs[1].sprite = NxtLvls[7];
			}
			LevelChoices[1].sprite = LvlObjs[1].sprite;
			if(LvlFire == 4){
				LevelChoices[1].gameObject.SetActive(false);
			}
			
		int LvlAttack = PlayerPrefs.GetInt("BonusAttack");
			if(LvlAttack > 1)
			{
				LvlObjs[2].sprite = NxtLvls[4];
			}
			if(LvlAttack > 2)
			{
				LvlObjs[2].sprite = NxtLvls[5];
			}
			if(LvlAttack > 3)
			{
				LvlObjs[2].sprite = NxtLvls[8];
			}
			LevelChoices[2].sprite = LvlObjs[2].sprite;
			if(LvlAttack == 4){
				LevelChoices[2].gameObject.SetActive(false);
			}
		
			// A flag at 2 moves to 3 and shows slot 1; from 3 on, slot 0 is shown, so both appear
			// on the call that makes the change.
			if(PlayerPrefs.HasKey("FireMage_Challenge") && PlayerPrefs.GetInt("FireMage_Challenge") == 2){
				
				PlayerPrefs.SetInt("FireMage_Challenge",3);
				
				SecretSlots[1].SetActive(true);
			}
			
			if(PlayerPrefs.HasKey("FireMage_Challenge") && PlayerPrefs.GetInt("FireMage_Challenge") == 3){
			
				SecretSlots[0].SetActive(true);				
			}
			
			
			// Same pattern as above: "Mechanical" 4 becomes 5 and shows slot 3, and at 5 slot 2 is
			// shown.
			if(PlayerPrefs.HasKey("Mechanical") && PlayerPrefs.GetInt("Mechanical") == 4){
				PlayerPrefs.SetInt("Mechanical",5);
				SecretSlots[3].SetActive(true);
			}
			if(PlayerPrefs.HasKey("Mechanical") && PlayerPrefs.GetInt("Mechanical") == 5){
			
				SecretSlots[2].SetActive(true);
				
			}
			
			
			// "Death" 1 becomes 2 and shows slot 3, and at 2 slot 4 is shown.
			if(PlayerPrefs.HasKey("Death") && PlayerPrefs.GetInt("Death") == 1){
				PlayerPrefs.SetInt("Death",2);
				SecretSlots[3].SetActive(true);
			}
			if(PlayerPrefs.HasKey("Death") && PlayerPrefs.GetInt("Death") == 2){
			
				SecretSlots[4].SetActive(true);
				
			}
	}

	
	// Update is called once per frame
	void Update () {
		
		
		float currentVelo = 0;
		// The fill target is the share of the level earned, e.g. 125 of 250 gives 0.5.
		float newTarget = Target/NxtLvlXP;
		Bar.fillAmount = Mathf.SmoothDamp(Bar.fillAmount, newTarget, ref currentVelo, 0.1f);
		
		float nXp = Bar.fillAmount * NxtLvlXP;
		// The shown XP is the eased value rounded down plus one, with 1 shown as 0 and capped at
		// the threshold; fill 0.5 of 250 shows "XP: 126/250".
		int sXp = (int)nXp + 1;
		
		if(sXp == 1)
		{
			sXp = 0;
		}
		
		if(sXp > (int)NxtLvlXP)
		{
			sXp = (int)NxtLvlXP;
		}
		
		XPTxt.text = "XP: " + sXp.ToString() + "/" + ((int)NxtLvlXP).ToString(); 
		
		// A click while PetRelated[4] is active hides [1] and the egg image, shows [2] and hides
		// [3].
		if(PetRelated[4] != null && PetRelated[4].activeSelf == true 
		   && Input.GetMouseButtonDown(0)){
			
			if(PetRelated[1] != null){
				PetRelated[1].SetActive(false);
			}
			if(EggImg != null){
				EggImg.gameObject.SetActive(false);
			}
			
			if(PetRelated[2] != null){
				PetRelated[2].SetActive(true);
			}
			if(PetRelated[3] != null){
				PetRelated[3].SetActive(false);
			}
			
		}
		
		// Pet unlocks wait half a second after start, while the bar and text above update from the
		// first frame.
		if(InitialDelay > 0)
		{
			InitialDelay -= Time.deltaTime;
			return;
		}
		
		// The first pet is granted once progress is at least 4 and the egg image is hidden or
		// disabled, and it is saved as PetCount 1. AtID here is the value read in Start.
		if(PetCount == 0 && AtID >= 4)
		{
			
			
			
		    if(!EggImg.gameObject.activeSelf || !EggImg.enabled){
		
				PetCount = 1;
				
				
				if(PetRelated[0] != null){
					PetRelated[0].SetActive(true);
				}
				
				PlayerPrefs.SetInt("PetCount",1);
				
				
			}
			
		}
		
		
		// The second pet needs PetCount 1, progress 11 or more and the water challenge flag from
		// Start.
		if(PetCount == 1 && AtID >= 11 && CanUnlockPet_2){
			
			PetCount = 2;
			
			
			if(PetRelated[5] != null){
				PetRelated[5].SetActive(true);
			}
			
			PlayerPrefs.SetInt("PetCount",2);
			
			
		}
		
		
	}
}
