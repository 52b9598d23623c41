using UnityEngine;

// the in-game score counter
public class scrScoreScroller : MonoBehaviour
{
	public void SetScore(int score)
	{
		GetComponent<SpriteText>().Text = scrScoreKeeper.FormatScore(score);
	}
}
