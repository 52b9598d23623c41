/*
 * Shows one campaign's lock state and its score totals, and reports progress to Game Center.
 * OnEnable works out whether the campaign is unlocked, styles the button and buy text to match,
 * then calls UpdateScores. UpdateScores totals every level's highscore and stars. It either
 * refreshes the labels or, when gameCenterOnly is set, reports the score and star percentage. Gold
 * weapons are awarded once when all stars are collected.
 */
using UnityEngine;

public class scrCampaignData : MonoBehaviour
{
	protected scrGameManager gameManager;
	
	public bool unlocked;
	public string iapPackName;
	public bool comingSoon;	

	public string campaignGcID;

	public PackedSprite lockSprite;
	
	public UIButton button;
	public SpriteText buyText;
	public UIPanel pnlLevelSelect;
	
	public scrGameLevelData[] levels;
	
	private int hscore;
	private int stars;
	private SpriteText lblHighscore;
	private SpriteText lblStars;
	
	void Start()
	{
	}
	
	void Update()
	{
	
	}
	
	void OnEnable()
	{
		// An empty iapPackName means the campaign is free; otherwise the PlayerPrefs value under
		// that name must be 1.
		unlocked = (iapPackName == string.Empty || PlayerPrefs.GetInt(iapPackName,0) == 1);
		
		if (unlocked)
		{
			// The lock icon is hidden by scaling it to zero rather than deactivating it.
			lockSprite.transform.localScale = Vector3.zero;
			button.SetColor(Color.white);
			
			buyText.Text = string.Empty;
		}
		else
		{
			lockSprite.transform.localScale = Vector3.one;
			
			button.SetColor(Color.gray);
			
			if (comingSoon)
				buyText.Text = string.Empty;
			else
				buyText.Text = I18n.StringFromTag("BUY") + "\n" + "$0.99";
		}
		
		UpdateScores(false);
	}
	
	public void UpdateScores(bool gameCenterOnly)
	{
		hscore = 0;
		stars = 0;
		
		foreach (scrGameLevelData level in levels)
		{
			level.RetrieveScores();
			
			hscore += level.GetHighscore();
			stars += level.GetStarCount();
		}

		if (gameCenterOnly)
		{
			if (campaignGcID != string.Empty)
			{
				UpdateCampaignScore(hscore);
				// Each level allows 3 stars. Example: 5 levels with 12 stars give 100 × 12 / 15 =
				// 80.
				UpdateStarAchievement(100f * (stars / ((float)levels.Length * 3f)));
			}
		}
		else
		{
			if (lblHighscore == null)
			{
				// The labels are looked up on the first non-Game-Center call and cached
				// afterwards.
				lblHighscore = transform.Find("description/highscore").gameObject.GetComponent<SpriteText>();
				lblStars = transform.Find("description/starCount").gameObject.GetComponent<SpriteText>();
			}
			
			lblHighscore.Text = I18n.StringFromTag("HIGHSCORE") + " " + FormatScore(hscore);
			lblStars.Text = stars + " " + I18n.StringFromTag("OF") + " " + (levels.Length * 3);
		}
	}
	
	private void UpdateStarAchievement(float starPercent)
	{
		// All stars collected and not yet recorded?
		if (starPercent >= 99f && PlayerPrefs.GetInt(campaignGcID + ".goldweapons",0) == 0)
		{
			// If so - record this and award the gold guns
			PlayerPrefs.SetInt(campaignGcID + ".goldweapons",1);
			
			// The flag is saved before the celebration, so the award happens only once per
			// campaignGcID.
			scrGameSetup gameSetup = FindObjectOfType(typeof(scrGameSetup)) as scrGameSetup;
			gameSetup.CelebrateGoldWeaponAchieved();
		}

		// report to game center regardless
		if (Application.platform == RuntimePlatform.IPhonePlayer)
			if (GameCenterBinding.isGameCenterAvailable())
				if (GameCenterBinding.isPlayerAuthenticated())
					GameCenterBinding.reportAchievement (campaignGcID + ".stars",starPercent);
	}
	
	private void UpdateCampaignScore(int score)
	{
		// Reports only on iPhone, when Game Center is available and the player is signed in.
		if (Application.platform == RuntimePlatform.IPhonePlayer)
			if (GameCenterBinding.isGameCenterAvailable())
				if (GameCenterBinding.isPlayerAuthenticated())
					GameCenterBinding.reportScore (score,campaignGcID);
	}
	
	private string FormatScore(int score)
	{
		if (score == 0) return "0";
	
		string sOutput = string.Empty;
		
		while (score > 0)
		{
			// Builds thousands groups from the right, zero-padding every group except the
			// leftmost. Example: 1234567 gives ",567", then ",234,567", then "1,234,567"; 1005
			// gives "1,005".
			int disp = score % 1000;
			
			if (score < 1000)
				sOutput = disp + sOutput;
			else
			{
				if (disp < 10)
					sOutput = ",00" + disp + sOutput;
				else if (disp < 100)
					sOutput = ",0" + disp + sOutput;
				else
					sOutput = "," + disp + sOutput;
			}
			
			score /= 1000;
		}
		
		return sOutput;
	}
}
