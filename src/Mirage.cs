using UnityEngine;

/// <summary>
/// Mirage pool of the mirage level: draws knights that come within lureRadius and swallows those that
/// reach swallowRadius, until the player brings its crumble down.
/// </summary>
public class Mirage : MonoBehaviour
{
	public float lureRadius = 15.0f;
	public float swallowRadius = 2.0f;

	protected scrCrumble3 crumble;

	public bool Destroyed
	{
		get
		{
			if (crumble == null)
			{
				crumble = GetComponentInChildren<scrCrumble3>();
			}
			return crumble == null || crumble.lives <= 0;
		}
	}
}
