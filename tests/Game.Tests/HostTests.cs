/*
 * Launches the game's scenes and drives them with the host's input lines, checking the first
 * launch, the continue prompt after a restart and the back and menu keys. Restart saves the
 * preferences and resets the engine, then relaunches on the same preferences file, so a test sees
 * what a later run of the game would see.
 */
using UnityEngine;
using UnityEngine.Simulation;
using Xunit;

// The game as the host joins it: its scenes, its input lines, and a restart that keeps the preferences file.
public class HostTests : Sim
{
	const string Menu = "press " + Scenes.Root;

	static void Launch() { Scenes.Launch(); Engine.Step(30); }

	void Restart()
	{
		// Saves before Reset so the relaunch can read the level just started.
		PlayerPrefs.Save();
		Engine.Reset();
		// The preferences path is set again after the reset, pointing at the test's file.
		PlayerPrefs.path = prefsFile;
		Launch();
	}

	static void OpenSinglePlayer()
	{
		Program.Do(Menu + "Main Menu/Play");
		Program.Do(Menu + "Player Menu/Single Player");
	}

	static void StartPractice()
	{
		OpenSinglePlayer();
		Program.Do(Menu + "CampaignSelectMenu/Choose");
		Program.Do(Menu + "Valley Levels/Play");
		// The level gets 30 frames to load.
		Engine.Step(30);
	}

	[Fact]
	public void FirstLaunchShowsTheDefaultLevelInReplayBehindTheMenu()
	{
		Launch();
		scrGameManager gm = Object.FindObjectOfType<scrGameManager>();
		Assert.Equal(Scenes.Valley, Application.loadedLevelName);
		Assert.True(gm.IsInReplay());
		Assert.Equal("Layout Practice", gm.GetCurrentLevelRoot().name);
		Assert.True(GameObject.Find(Scenes.Root + "Main Menu"));
	}

	[Fact]
	public void NextLaunchOffersToContinueTheLevelLastPlayed()
	{
		Launch();
		StartPractice();
		Assert.False(Object.FindObjectOfType<scrGameManager>().IsInReplay());
		Restart();
		OpenSinglePlayer();
		Assert.Equal("Do you want to continue to Practice Range?", GameObject.Find("/Persistent/prefabMainMenu/Popup/dialog/body").GetComponent<SpriteText>().Text);
	}

	[Fact]
	public void TheBackKeyPausesThenAsksBeforeItQuits()
	{
		Launch();
		scrTimeKeeper tk = Object.FindObjectOfType<scrTimeKeeper>();
		Program.Do("key escape");
		Assert.True(tk.b_paused);
		Program.Do("key menu");
		// The confirmation text is searched for in the joined log.
		Assert.Contains(I18n.GetI18nStringFromTag("CONFIRM_QUIT_GAME"), string.Join("\n", log));
		Program.Do("answer No");
		Assert.False(Engine.quitRequested);
		Program.Do("key escape");
		Program.Do("answer Yes");
		Assert.True(Engine.quitRequested);
	}

	[Fact]
	public void HoldingTheMenuKeyPausesOnceAndDoesNotAskToQuit()
	{
		Launch();
		scrTimeKeeper tk = Object.FindObjectOfType<scrTimeKeeper>();
		// The key is held for five frames, then released.
		Engine.Key("menu", true);
		Engine.Step(5);
		Engine.Key("menu", false);
		Engine.Step();
		Assert.True(tk.b_paused);
		Assert.DoesNotContain(I18n.GetI18nStringFromTag("CONFIRM_QUIT_GAME"), string.Join("\n", log));
	}
}
