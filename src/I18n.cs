using UnityEngine;
using System.Collections.Generic;
using System.IO;

// the game's text by tag; this build ships English only (Resources/strings_en.txt, one TAG=text a line)
public class I18n
{
	public class Language
	{
		public string m_Locale;
	}
	
	private static Language selected = new Language { m_Locale = "en" };
	private static Dictionary<string, string> strings;
	
	public static Language GetSelectedLanguage
	{
		get { return selected; }
	}
	
	public static string StringFromTag(string tag)
	{
		if(strings == null)
		{
			strings = new Dictionary<string, string>();
			foreach(string line in File.ReadAllLines(Path.Combine(System.AppContext.BaseDirectory, "Resources", "strings_" + selected.m_Locale + ".txt")))
			{
				int split = line.IndexOf('=');
				if(split > 0)
				{
					strings[line.Substring(0, split)] = line.Substring(split + 1);
				}
			}
		}
		string text;
		// a tag with no text comes back as itself
		return (tag != null && strings.TryGetValue(tag, out text)) ? text : tag;
	}
	
	public static string GetI18nStringFromTag(string tag)
	{
		return StringFromTag(tag);
	}
}
