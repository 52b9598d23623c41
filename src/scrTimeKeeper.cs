using UnityEngine;

public class scrTimeKeeper : MonoBehaviour
{
	public float f_time;
	public float f_deltaTime;
	public float f_realTime;
	public float f_realDeltaTime;
	public bool b_paused;
	public bool b_gameOver;
	public bool b_gameStarted;
	public bool b_inGame;
	
	private float gameTime;
	private float lastRealtime;
	
	void Awake()
	{
		lastRealtime = Time.realtimeSinceStartup;
	}
	
	void Update()
	{
		f_realDeltaTime = Time.realtimeSinceStartup - lastRealtime;
		lastRealtime = Time.realtimeSinceStartup;
		f_realTime += f_realDeltaTime;
		
		// the game clock stops while paused and once the game is over
		f_deltaTime = (b_paused || b_gameOver) ? 0f : Time.deltaTime;
		f_time += f_deltaTime;
		if(b_gameStarted)
		{
			gameTime += f_deltaTime;
		}
	}
	
	// seconds of play since StartGame
	public float GetGameTimeF()
	{
		return gameTime;
	}
	
	// hundredths of a second of play
	public int GetGameTime()
	{
		return Mathf.FloorToInt(gameTime * 100f);
	}
	
	public string FormatTime(float secs)
	{
		int hundredths = Mathf.FloorToInt(secs * 100f);
		return FormatTimeShort(secs) + "." + (hundredths % 100).ToString("00");
	}
	
	public string FormatTimeShort(float secs)
	{
		int whole = Mathf.FloorToInt(secs);
		return (whole / 60) + ":" + (whole % 60).ToString("00");
	}
	
	public void Restart()
	{
		gameTime = 0f;
		b_paused = false;
		b_gameOver = false;
		b_gameStarted = false;
	}
	
	public void PreStartGame()
	{
		Restart();
		b_inGame = true;
	}
	
	public void StartGame()
	{
		b_gameStarted = true;
	}
	
	public void EndGame()
	{
		b_gameOver = true;
	}
	
	public void PreSetMenus()
	{
		b_inGame = false;
	}
	
	// every caller passes true, to pause and to resume: each call toggles
	public void Pause(bool toggle)
	{
		b_paused = !b_paused;
	}
	
	public void Pause()
	{
		Pause(true);
	}
}
