/*
 * On Awake, sets the target level data's nextLevel to the candidate for the first true build flag,
 * tested THD full, THD lite, standard full, standard lite. With no target nothing happens; with no
 * flag only an error is logged.
 */
using UnityEngine;

public class GameLevelDataSwapper : MonoBehaviour
{
	public scrGameLevelData m_TargetGLD;
	public scrGameLevelData m_THDFullNextLevel;
	public scrGameLevelData m_THDLiteNextLevel;
	public scrGameLevelData m_StandardFullNextLevel;
	public scrGameLevelData m_StandardLiteNextLevel;
	
	void Awake()
	{
		if (m_TargetGLD != null)
		{
			if (Util.IsTHDFull)
			{
				m_TargetGLD.nextLevel = m_THDFullNextLevel;
			}
			else if (Util.IsTHDLite)
			{
				m_TargetGLD.nextLevel = m_THDLiteNextLevel;
			}
			else if (Util.IsStandardFull)
			{
				m_TargetGLD.nextLevel = m_StandardFullNextLevel;
			}
			else if (Util.IsStandardLite)
			{
				m_TargetGLD.nextLevel = m_StandardLiteNextLevel;
			}
			else
			{
				Debug.LogError("Error gld - build is just wrong - Not THD or non-THD, not lite or full!");
			}
		}
	}
}
