/*
 * Holds one level's settings and drives one level entry in a selection menu. GameLevelData turns a
 * subset of its fields into a comma-separated string and back for PlayerPrefs. Serialize writes
 * the fields in a fixed order, and Deserialize reads them back in that same order with a token
 * cursor, so the two methods must always change together. scrGameLevelData shows the entry as
 * locked or unlocked and reads its saved highscore and star count. On StartThisGame it hands its
 * GameLevelData to scrGameManager to load.
 */
using UnityEngine;

[System.Serializable]
public class GameLevelData
{
    public string sceneToLoad;
    public string levelToEnable;
    public string levelNameTag;
    public string objectiveString;
    public int startAmmo;
    public bool destroyTower;
    public bool destroyFlags;
    public bool destroyUnits;
    public int scorePoints;
    public float timeLimit;
    public string destroyPrefixTag;
    public string destroyMiscNameTag;
    public string destroyMiscName;
    public int destroyMiscCount;
    public string[] raceSelections;
    public int[] chosenRandomLayouts;
    public bool locked;
    public bool versus;
    public string[] descriptionTags;
    public float timeGoal;
    public float accuracyGoal;
    public int scoreGoal;
    public bool timeGoalLessThan = true;
    public string levelGcId;
    
    /// <summary>
    /// Both arrays start null. Serialize reads their Length, so both must be assigned before
    /// Serialize is called; an empty array is fine.
    /// </summary>
    public GameLevelData()
    {
        raceSelections = null;
        chosenRandomLayouts = null;
    }

    // serialize helpers
    string b2s(bool v) { return v ? "1" : "0"; }
    /// <summary>
    /// Any token other than exactly "1" reads as false.
    /// </summary>
    bool s2b(string v) { return (v == "1"); }
    /// <summary>
    /// Floats are stored as whole thousandths. A timeLimit of 90.5 becomes "90500", and s2f turns
    /// it back into 90.5; any precision beyond three decimals is lost.
    /// </summary>
    string f2s(float v) { return "" + Mathf.RoundToInt(v * 1000); }
    float s2f(string v) { return float.Parse(v) * 0.001f; }
    string i2s(int v) { return "" + v; }
    /// <summary>
    /// int.Parse throws a FormatException on a non-numeric token. A malformed saved string then
    /// stops Deserialize part-way, and the fields before that token are already overwritten.
    /// </summary>
    int s2i(string v) { return int.Parse(v); }

    /// <summary>
    /// Only the fields written below are saved. Others, such as the goals, locked, versus,
    /// destroyPrefixTag, descriptionTags and levelGcId, are not, and Deserialize leaves them as
    /// they were. No string field may contain a comma: Deserialize splits on every comma, so the
    /// token positions would shift.
    /// </summary>
    public string Serialize()
    {
        string ret = "";
        string separator = ",";

        ret = ret + sceneToLoad + separator + levelToEnable + separator + levelNameTag + separator + objectiveString + separator;

        ret = ret + i2s(startAmmo) + separator + b2s(destroyTower) + separator + b2s(destroyFlags) + separator + b2s(destroyUnits) + separator;

        ret = ret + i2s(scorePoints) + separator + f2s(timeLimit) + separator + destroyMiscName + separator + i2s(destroyMiscCount);

        // Each array is written as its length followed by its elements, so an empty array gives a
        // single "0" token. For example, two race selections a and b give ",2,a,b".
        ret = ret + separator + raceSelections.Length;
        foreach (string rs in raceSelections)
        {
            ret = ret + separator + rs;
        }

        ret = ret + separator + chosenRandomLayouts.Length;
        foreach (int crl in chosenRandomLayouts)
        {
            ret = ret + separator + crl;
        }

        return ret;
    }

    public void Deserialize(string s)
    {
        int ctr = 0;

        // Tokens are read strictly by position, with ctr as the cursor. A string with fewer tokens
        // than expected throws an IndexOutOfRangeException.
        string[] toks = s.Split(new char[1]{','});

        sceneToLoad = toks[ctr];
        ctr++;
        levelToEnable = toks[ctr];
        ctr++;
        levelNameTag = toks[ctr];
        ctr++;
        objectiveString = toks[ctr];
        ctr++;

        startAmmo = s2i(toks[ctr]);
        ctr++;
        destroyTower = s2b((toks[ctr]));
        ctr++;
        destroyFlags = s2b(toks[ctr]);
        ctr++;
        destroyUnits = s2b(toks[ctr]);
        ctr++;
        scorePoints = s2i(toks[ctr]);
        ctr++;
        timeLimit = s2f(toks[ctr]);
        ctr++;
        destroyMiscName = toks[ctr];
        ctr++;
        destroyMiscCount = s2i(toks[ctr]);
        ctr++;

        // The count token sizes the array, and the loop reads that many following tokens. Tracing
        // the tail ",2,a,b,1,-1": raceSelections gets length 2, takes "a" and "b", and ctr skips
        // past them; then chosenRandomLayouts gets length 1 and the value -1.
        raceSelections = new string[s2i(toks[ctr])];
        ctr++;
        for (int arsl=0; arsl<raceSelections.Length;arsl++)
        {
            raceSelections[arsl] = toks[ctr+arsl];
        }
        ctr += raceSelections.Length;

        // A count of zero yields an empty array, not null. Activate in scrGameLevelLayout treats
        // an empty array the same as null.
        chosenRandomLayouts = new int[s2i(toks[ctr])];
        ctr++;
        for (int crsl=0; crsl<chosenRandomLayouts.Length; crsl++)
        {
            chosenRandomLayouts[crsl] = s2i(toks[ctr+crsl]);
        }
    }
}


/// <summary>
/// Menu entry that ties a GameLevelData to its button, lock icon and score display. OnEnable
/// refreshes the scores, and it can run before Start, so the score widgets are also looked up
/// lazily.
/// </summary>
public class scrGameLevelData : MonoBehaviour {

	public GameLevelData gameData;

	public SpriteText sptLevelName;

	public PackedSprite lockSprite;
	public UIButton imageSprite;

    /// <summary>
    /// scrGameManager.UpdateLevelsPlayerPrefs reads this to save which level follows this one.
    /// </summary>
    public scrGameLevelData nextLevel;
	
	protected scrGameManager gameManager;
	
	private SpriteText lblHighscore;
	private int hscore;
	private int stars;
	private PackedSprite[] sptStars = new PackedSprite[3];
	private PackedSprite[] sptStarsEmpty = new PackedSprite[3];

	// Use this for initialization
	void Start () {
		// Versus entries never look up highscore or star widgets, and OnEnable skips UpdateScores
		// for them too.
		if (gameData.versus)
		{
			return;
		}

		lblHighscore = transform.Find("description/highscore").gameObject.GetComponent<SpriteText>();
		sptStars[0] = transform.Find("description/starSprite1").gameObject.GetComponent<PackedSprite>();
		sptStars[1] = transform.Find("description/starSprite2").gameObject.GetComponent<PackedSprite>();
		sptStars[2] = transform.Find("description/starSprite3").gameObject.GetComponent<PackedSprite>();
		sptStarsEmpty[0] = transform.Find("description/starSprite1Empty").gameObject.GetComponent<PackedSprite>();
		sptStarsEmpty[1] = transform.Find("description/starSprite2Empty").gameObject.GetComponent<PackedSprite>();
		sptStarsEmpty[2] = transform.Find("description/starSprite3empty").gameObject.GetComponent<PackedSprite>();
	}
	
	// Update is called once per frame
	void Update () {
	}

	public int GetHighscore()
	{
		return hscore;
	}

	public int GetStarCount()
	{
		return stars;
	}

	public void RetrieveScores()
	{
		// The PlayerPrefs key is built from the scene and layout names (the same key scrGameSetup
		// writes), so renaming either loses the saved scores.
		string p_name = gameData.sceneToLoad + "." + gameData.levelToEnable;
		// Missing keys read as 0, so a level that was never played shows a highscore of 0 and no
		// stars.
		hscore = PlayerPrefs.GetInt(p_name + ".highscore0", 0);
		stars = PlayerPrefs.GetInt(p_name + ".stars0", 0);
	}

	private void UpdateScores()
	{
		RetrieveScores();

		// OnEnable may call this before Start has run, so Start's widget lookup is repeated here
		// when it has not happened yet.
		if (lblHighscore == null)
		{
			lblHighscore = transform.Find("description/highscore").gameObject.GetComponent<SpriteText>();
			sptStars[0] = transform.Find("description/starSprite1").gameObject.GetComponent<PackedSprite>();
			sptStars[1] = transform.Find("description/starSprite2").gameObject.GetComponent<PackedSprite>();
			sptStars[2] = transform.Find("description/starSprite3").gameObject.GetComponent<PackedSprite>();
			sptStarsEmpty[0] = transform.Find("description/starSprite1Empty").gameObject.GetComponent<PackedSprite>();
			sptStarsEmpty[1] = transform.Find("description/starSprite2Empty").gameObject.GetComponent<PackedSprite>();
			sptStarsEmpty[2] = transform.Find("description/starSprite3empty").gameObject.GetComponent<PackedSprite>();
		}

		lblHighscore.Text = I18n.StringFromTag("HIGHSCORE") + " " + FormatScore(hscore);

		// Filled and empty star sprites are toggled in pairs by scale. Star n shows filled when
		// stars >= n and empty otherwise. With stars = 2, the first two filled stars and the third
		// empty star are visible.
		sptStars[0].transform.localScale = (stars >= 1 ? Vector3.one : Vector3.zero);
		sptStars[1].transform.localScale = (stars >= 2 ? Vector3.one : Vector3.zero);
		sptStars[2].transform.localScale = (stars >= 3 ? Vector3.one : Vector3.zero);

		sptStarsEmpty[0].transform.localScale = (stars >= 1 ? Vector3.zero : Vector3.one);
		sptStarsEmpty[1].transform.localScale = (stars >= 2 ? Vector3.zero : Vector3.one);
		sptStarsEmpty[2].transform.localScale = (stars >= 3 ? Vector3.zero : Vector3.one);
	}

	void OnEnable () {

		// Unlocked entries hide the lock icon by scaling it to zero and show the image at full
		// brightness. Locked entries are tinted half grey.
		if(gameData != null && gameData.locked == false)
		{
			lockSprite.transform.localScale = Vector3.zero;
			
			imageSprite.Color = new Color(1f, 1f, 1f);
		}
		else
		{
			imageSprite.Color = new Color(0.5f, 0.5f, 0.5f);
		}

		if (!gameData.versus) { UpdateScores(); }
	}
		
	public void StartThisGame()
	{
		// The manager is looked up on each call. gameLevelToLoad receives this entry's
		// GameLevelData object itself, so later changes the layout makes to it, such as filling
		// chosenRandomLayouts, also land on this entry's data.
		gameManager = (scrGameManager)FindObjectOfType(typeof(scrGameManager));
		gameManager.gameLevelToLoad = gameData;
		gameManager.PlayAndLoadLevel();
	}

	private string FormatScore(int score)
	{
		// Builds the text in groups of three digits from the right, zero-padding every group
		// except the leftmost. For 1005, group 5 with score >= 1000 gives ",005", then score 1
		// gives "1,005"; 1234567 gives "1,234,567". A negative score skips the loop and returns an
		// empty string.
		if (score == 0) { return "0"; }

		string s = string.Empty;

		while (score > 0)
		{
			int group = score % 1000;

			if (score < 1000)
			{
				s = group + s;
			}
			else if (group < 10)
			{
				s = ",00" + group + s;
			}
			else if (group < 100)
			{
				s = ",0" + group + s;
			}
			else
			{
				s = "," + group + s;
			}

			score /= 1000;
		}

		return s;
	}
}
