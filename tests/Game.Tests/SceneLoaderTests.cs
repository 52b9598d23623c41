/*
 * Tests for scene loading and a few scene helpers. Scenes registers three factory-built scenes,
 * and the registration order gives splash index 0, menu 1 and level 2, which the index-based
 * asserts depend on. Each test makes its components, steps frames, and checks the loaded scene
 * name or index and which objects exist.
 */
using UnityEngine;
using UnityEngine.Simulation;
using Xunit;

public class SceneLoaderTests : Sim
{
	void Scenes()
	{
		Engine.RegisterScene("splash", () => new GameObject("splashThing"));
		Engine.RegisterScene("menu", () => new GameObject("menuThing"));
		Engine.RegisterScene("level", () => new GameObject("levelThing"));
	}

	[Fact]
	public void AutoLoaderLoadsItsSceneOnItsFirstFrameAndOnlyPersistentObjectsSurvive()
	{
		Scenes();
		GameObject keep = new GameObject("Persistent");
		// Only objects marked this way survive a load; the loader object itself is removed.
		Object.DontDestroyOnLoad(keep);
		Make<scrLoadLevelAuto>("loader", l => l.levelToLoad = "menu");
		Engine.Step();
		Assert.Equal("menu", Application.loadedLevelName);
		Assert.NotNull(GameObject.Find("menuThing"));
		Assert.Null(GameObject.Find("loader"));
		// Unity's bool conversion is false for a destroyed object, so this proves keep survived.
		Assert.True(keep);
		Engine.Step(3);
		// More frames do not reload, so the scene index stays 1 for menu.
		Assert.Equal(1, Application.loadedLevel);
	}

	[Fact]
	public void PlayerPrefsLoaderFallsBackToSceneTwoUntilALevelIsSaved()
	{
		Scenes();
		var loader = Make<scrLoadLevelPlayerPrefs>("loader");
		// With no LevelToLoad saved, the loader falls back to index 2, the level scene.
		loader.SendMessage("DoBtnPress");
		Engine.Step();
		Assert.Equal("level", Application.loadedLevelName);
		PlayerPrefs.SetInt("LevelToLoad", 0);
		// A new loader is made because loading a scene removed the first one.
		Make<scrLoadLevelPlayerPrefs>("loader").SendMessage("DoBtnPress");
		Engine.Step();
		Assert.Equal("splash", Application.loadedLevelName);
	}

	[Fact]
	public void AdditiveAsyncLoadKeepsTheSceneAndResumesWhenDone()
	{
		Scenes();
		Make<scrAsyncLoadLevel>("loader", l => { l.additive = true; l.levelName = "level"; });
		// An additive load leaves the loader in place next to the new scene's objects.
		Engine.Step(3);
		Assert.NotNull(GameObject.Find("loader"));
		Assert.NotNull(GameObject.Find("levelThing"));
		Assert.Contains("Loading complete", log);
	}

	[Fact]
	public void WallControllerShowsItsWallWhenEnabledAndHidesItWhenDisabled()
	{
		GameObject on = new GameObject("on"), off = new GameObject("off"), child = new GameObject("child");
		child.transform.parent = on.transform;
		// The wall starts inactive, so the asserts prove the controller turns it and its child on.
		on.SetActiveRecursively(false);
		var wall = Make<scrGuiWallController>("wall", w => { w.wallOn = on; w.wallsOff = new[] { off }; w.titlesOff = new GameObject[0]; w.offset = 2; });
		Assert.True(on.active && child.active);
		Assert.False(off.active);
		// The offset of 2 becomes the wall's local y, compared to 3 decimal places.
		Assert.Equal(2f, on.transform.localPosition.y, 3);
		wall.gameObject.active = false;
		Assert.False(on.active || child.active);
	}

	[Fact]
	public void FollowerKeepsItsStartingOffsetFromAMovingTarget()
	{
		GameObject target = new GameObject("target");
		var f = Make<scrFollower_TransformOffset>("follower", c => { c.target = target.transform; c.transform.position = new Vector3(0, 5, 0); });
		// The first frame records the starting offset (0,5,0) from the target at the origin. After
		// the target moves to (10,0,0), the follower ends up at (10,5,0).
		Engine.Step();
		target.transform.position = new Vector3(10, 0, 0);
		Engine.Step();
		Assert.Equal(new Vector3(10, 5, 0), f.transform.position);
	}
}
