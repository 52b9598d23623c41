using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Pyramid of the pyramid level; once its crumble is down, the runners that came out of it stop spawning.
/// </summary>
public class Pyramid : MonoBehaviour
{
	public List<GameObject> m_RunnerSpawnPoints = new List<GameObject>();

	public bool Destroyed;

	protected scrCrumble3 crumble;

	void Start()
	{
		crumble = GetComponentInChildren<scrCrumble3>();
	}

	void Update()
	{
		if (!Destroyed && crumble.lives <= 0)
		{
			Destroyed = true;
			scrLevelControl_Egyptian_Pyramids control = FindObjectOfType(typeof(scrLevelControl_Egyptian_Pyramids)) as scrLevelControl_Egyptian_Pyramids;
			if (control != null)
			{
				control.RemoveRunnerSpawnPoints(m_RunnerSpawnPoints);
			}
		}
	}
}
