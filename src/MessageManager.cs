using UnityEngine;
using System.Collections.Generic;

// the objective banner: a message shows for a few seconds; posting it again while it shows keeps it up without repeating it
public class MessageManager
{
	private const float showTime = 3f;
	private static MessageManager instance;
	private Dictionary<string, float> showing = new Dictionary<string, float>();
	
	public static MessageManager Instance()
	{
		if(instance == null)
		{
			instance = new MessageManager();
		}
		return instance;
	}
	
	public void Message(string header, string text)
	{
		float now = Time.realtimeSinceStartup;
		float postedAt;
		bool stillShowing = showing.TryGetValue(text, out postedAt) && now >= postedAt && now - postedAt <= showTime;
		showing[text] = now;
		if(!stillShowing)
		{
			Debug.Log(text);
		}
	}
}
