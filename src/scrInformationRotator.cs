/*
 * Cycles a label through localized strings as the object becomes visible again, and tightens label
 * spacing for Korean and Japanese.
 */
using UnityEngine;

public class scrInformationRotator : MonoBehaviour 
{
	public SpriteText label;
	
	public string[] infoStringTags;	
	
	int index = 0;
	int changeText = 3;
	
	void OnBecameInvisible()
	{
		if(changeText == 0)
			changeText = 3;
	}
	
	void OnBecameVisible()
	{
		// changeText counts 3, 2, 1, 0 over visible events, and the text changes only on the step
		// to 1; becoming invisible at 0 resets the count to 3.
		if(changeText>0)
		{
			--changeText;
			if(changeText == 1 && index < infoStringTags.Length)
			{
				label.Text = I18n.StringFromTag(infoStringTags[index]);
				++index;
				if(index>=infoStringTags.Length)
					index = 0;
			}
		}
		string locale = I18n.GetSelectedLanguage.m_Locale;
		if(locale == "ko" || locale == "ja")
		{
			label.CharacterSpacing = 1f;
			label.SetLineSpacing(1.1f);
		}
	}
}
