/*
 * Drives the level select zone. Start reads each level's saved gold progress and played flag from
 * PlayerPrefs into levelData, decides which levels get an exclamation mark, and starts the theme
 * music. ShowLevelZoneDetail copies the chosen level's minimap, materials, names, medals and best
 * scores into the shared detail window. LaunchEndless or LaunchFrenzy mark the level as played and
 * set start, after which Update waits mdelay seconds and loads the scene.
 */
using UnityEngine;

public class scrLevelSelectZone : MonoBehaviour {
	
	public int iGoldMonsterBits 
	{
		get
		{
			return i_goldMonsterBits;
		}			
		set
		{
			i_goldMonsterBits = value;
			// Bits 1, 2, 4 and 8 each show one medal rainbow, and the gold monster needs all four.
			// Example: 5 shows rainbows 0 and 2 and hides the monster.
			goldMonster.Hide(i_goldMonsterBits != 15);
			medalRainbows[0].Hide((i_goldMonsterBits & 1) == 0);
			medalRainbows[1].Hide((i_goldMonsterBits & 2) == 0);
			medalRainbows[2].Hide((i_goldMonsterBits & 4) == 0);
			medalRainbows[3].Hide((i_goldMonsterBits & 8) == 0);
		}
	}
	
	public int iGoldIcecreams 
	{
		get
		{
			return i_goldIcecreams;
		}
		set
		{
			i_goldIcecreams = value;
			goldIcecreams[0].Hide(i_goldIcecreams < 1);
			goldIcecreams[1].Hide(i_goldIcecreams < 2);
			goldIcecreams[2].Hide(i_goldIcecreams < 3);
		}
	}
	
	public scrLevelInfo[] levelData;
	public int chosenLevelIndex;
	public float mdelay;
	public scrPanelControl[] showZoneDetails;
	public scrPanelControl[] launchZoneLevel;
	public bool showSpinner;
	public bool hideSpinner;
	
	public PackedSprite[] medalRainbows;
	public PackedSprite[] goldIcecreams;
	public PackedSprite goldMonster;
	
	public SpriteText labelLevelName;
	public SpriteText labelDifficulty;
	
	public SpriteText labelEndlessScore;
	public SpriteText labelFrenzyScore;
	public SpriteText labelEndlessTitle;
	public SpriteText labelFrenzyTitle;
	public GameObject[] windowBackgrounds;
	public GameObject[] windowBackgroundsOutline;
	
	/// <summary>
	/// Zero until a launch; once non-zero it both arms the delayed load in Update and blocks
	/// further launches.
	/// </summary>
	protected float start;
	
	protected int levelType;
	protected int levelOffset;
	
	protected scrAudioSequencer sMusic;
	
	private int i_goldMonsterBits;
	private int i_goldIcecreams;
	private void Start ()
	{
		bool exMarkOne = false;
		bool exMarkTwo = false;
		
		int levelNum = 1;
		foreach (scrLevelInfo inf in levelData)
		{
			// Keys are one-based and zero-padded below ten: the first entry reads
			// "gold.01.icecream" and the tenth reads "gold.10.icecream".
			string prestring = "gold.";
			if (levelNum < 10)
				prestring += "0";
			string idextra = prestring + ""+ levelNum;
			inf.iGoldIcecreams = PlayerPrefs.GetInt(idextra+".icecream",0);
			inf.iGoldMonsterBits = PlayerPrefs.GetInt(idextra+".monster",0);
			
			bool exMarkTemp = (PlayerPrefs.GetInt(idextra+".hasplayed", 0) == 0);
			// An unplayed level is marked only if level 1 has not taken the mark; levels 2 and 3
			// get extra checks below, later levels none. Example: level 1 played and level 2
			// unplayed gives a mark on 2, none on 3, and a mark on every unplayed level from 4 on.
			inf.bExclamationMark = !exMarkOne && exMarkTemp;
			
			if (levelNum == 1 && inf.bExclamationMark)
			{
				exMarkOne = true;
			}
			if (levelNum == 2)
			{
				if (!exMarkOne && inf.bExclamationMark) 
				{
					exMarkTwo = true;
				} else 
				{
					inf.bExclamationMark = false;
				}
			}
			if (levelNum == 3)
			{
				if (exMarkOne || exMarkTwo) 
				{
					inf.bExclamationMark = false;
				}
			}
			
			levelNum++;
		}
		
		sMusic = FindObjectOfType(typeof(scrAudioSequencer)) as scrAudioSequencer;
		if (sMusic != null) sMusic.PlayThemeMusic();
	}
	
	// Update is called once per frame
	private void Update ()
	{
		if (start != 0 && (Time.time > start + mdelay))
		{
			if (Application.platform == RuntimePlatform.IPhonePlayer) 
			{
				if (showSpinner) 
				{
					EtceteraBinding.showActivityView();
				}
				
				if (hideSpinner) 
				{
					EtceteraBinding.hideActivityView();
				}
			}
			// The scene index adds levelType (0 endless, 1 frenzy), so frenzy loads the scene
			// right after the endless one.
			Application.LoadLevel(levelOffset + levelData[chosenLevelIndex].levelIndex + levelType);
		}
	}
	
	public void ShowLevelZoneDetail(int levelIndex)
	{
		chosenLevelIndex = levelIndex;
		
		scrLevelInfo info = levelData[levelIndex];
		
		foreach (scrLevelInfo inf in levelData)
		{
			inf.miniMap.Hide(true);
		}
		
		info.miniMap.Hide(false);
		
		foreach (scrLevelInfo inf in levelData)
		{
			inf.windowGoldMonster.Hide(true);
		}
		
		// This assignment must come before iGoldMonsterBits is set below, since that setter shows
		// or hides goldMonster.
		goldMonster = info.windowGoldMonster;
		
		foreach (GameObject go in windowBackgrounds)
		{
			go.renderer.material = info.windowMaterial;
		}
		
		foreach (GameObject go in windowBackgroundsOutline)
		{
			go.renderer.material = info.windowOutlineMaterial;
		}
		
		labelLevelName.Text = info.levelName;
		labelDifficulty.Text = info.difficulty;
		iGoldMonsterBits = info.iGoldMonsterBits;
		iGoldIcecreams = info.iGoldIcecreams;
		
		string prestring = "score.";
		if ((levelIndex+1) < 10)
			prestring += "0";
		
		// Score keys are one-based like the gold keys: levelIndex = 0 reads "score.01.0.1.score".
		string idextra = prestring + ""+ (levelIndex+1);
		// Slot ".0.1" holds the endless top entry and ".1.1" the frenzy one; missing entries read
		// "aaa - 0".
		labelEndlessScore.Text = PlayerPrefs.GetString(idextra+".0.1.name","aaa");
		labelEndlessScore.Text += " - " + FormatScore(PlayerPrefs.GetInt(idextra+".0.1.score",0));
		labelFrenzyScore.Text = PlayerPrefs.GetString(idextra+".1.1.name","aaa");
		labelFrenzyScore.Text += " - " +FormatScore(PlayerPrefs.GetInt(idextra+".1.1.score",0));
		
		foreach (scrPanelControl spc in showZoneDetails)
			spc.DoPanelControl();
	}
	
	public void LaunchFrenzy()
	{
		levelType = 1;
		DoLaunchLevel();
	}
	
	public void LaunchEndless()
	{
		levelType = 0;
		DoLaunchLevel();
	}
	
	private void DoLaunchLevel()
	{
		if (start == 0)
		{
			string prestring = "gold.";
		
			if ((chosenLevelIndex+1) < 10)
				prestring += "0";
		
			string idextra = prestring + "" + (chosenLevelIndex+1);
			idextra += ".hasplayed";
			// This is the flag Start reads, so the level loses its exclamation mark on the next
			// visit.
			PlayerPrefs.SetInt(idextra, 1);
			
			start = Time.time;
			foreach (scrPanelControl spc in launchZoneLevel)
				spc.DoPanelControl();
		}
	}
	
	private string FormatScore(int score)
	{
		// Splits the score into groups of three from the right and zero-pads every group except
		// the leftmost. Example: 1005 gives ",005" and then "1", so the result is "1,005". A
		// negative score skips the loop and returns an empty string.
		if (score == 0)
			return "0";
		
		string retVal = string.Empty;
		while (score > 0)
		{
			int subscore = score % 1000;
			if (score < 1000) 
			{
				retVal = "" + subscore + retVal;
			} else
			{
				if (subscore < 10) 
				{
					retVal = ",00" + subscore + retVal;
				} else if (subscore < 100)
				{
					retVal = ",0" + subscore + retVal;
				} else 
				{
					retVal = "," + subscore + retVal;
				}
			}
			score = score / 1000;
		}
		
		return retVal;
	}
}
