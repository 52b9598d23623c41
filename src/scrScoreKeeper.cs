/*
 * Formats scores with invariant-culture commas, so the separator never follows the device locale.
 */
using UnityEngine;

public class scrScoreKeeper : MonoBehaviour
{
	// thousands grouped: 1234567 -> "1,234,567"
	public static string FormatScore(int score)
	{
		return score.ToString("#,0", System.Globalization.CultureInfo.InvariantCulture);
	}
}
