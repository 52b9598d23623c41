using UnityEngine;
using UnityEngine.Simulation;
using Xunit;

public class CoreTests : Sim
{
	[Fact]
	public void GameClockRunsOnlyFromStartGameToEndGameAndStopsWhilePaused()
	{
		scrTimeKeeper tk = Make<scrTimeKeeper>("Persistent");
		tk.Restart();
		tk.PreStartGame();
		// Before StartGame the game clock stays at zero, yet the frame delta already runs.
		Engine.Step(10);
		Assert.Equal(0f, tk.GetGameTimeF());
		Assert.True(tk.f_deltaTime > 0f);
		tk.StartGame();
		Engine.Step(30);
		float played = tk.GetGameTimeF();
		// Thirty frames of Engine.frameStep each, compared to three decimals.
		Assert.Equal(30 * Engine.frameStep, played, 3);
		// GetGameTime gives whole hundredths, floored: 1.234 s would read 123.
		Assert.Equal(Mathf.FloorToInt(played * 100f), tk.GetGameTime());
		tk.gameObject.SendMessage("Pause");   // the back key's message
		Engine.Step(30);
		Assert.True(tk.b_paused);
		Assert.Equal(played, tk.GetGameTimeF());
		Assert.Equal(0f, tk.f_deltaTime);
		tk.Pause(true);                       // the same call resumes
		Engine.Step(30);
		// Only the two unpaused runs of 30 frames count toward game time.
		Assert.Equal(2 * played, tk.GetGameTimeF(), 3);
		tk.EndGame();
		Engine.Step(30);
		// EndGame freezes the clock as pausing does.
		Assert.Equal(2 * played, tk.GetGameTimeF(), 3);
		// Sixty counted frames format as two seconds; the 0.001 lifts a float sum that lands a
		// hair under 2 s over the boundary.
		Assert.Equal("0:02.00", tk.FormatTime(tk.GetGameTimeF() + 0.001f));
	}

	[Fact]
	public void WhilePausedTheTurntableKeepsTurningOnRealTimeAndTheWaypointFollowerStands()
	{
		scrTimeKeeper tk = Make<scrTimeKeeper>("Persistent");
		scrTurntable table = Make<scrTurntable>("table");
		Transform goal = new GameObject("goal").transform;
		goal.position = new Vector3(100f, 0f, 0f);
		scrWaypointFollower walker = Make<scrWaypointFollower>("walker", w => { w.waypoints = new Transform[] { goal, goal }; });
		walker.target = walker.gameObject;
		// The keeper starts running, so this first call pauses and the second one further down
		// resumes.
		tk.Pause(true);
		Engine.Step(30);
		// While paused, the follower has not left the origin toward the goal at x = 100.
		Assert.Equal(Vector3.zero, walker.transform.position);
		// The turntable's angle is spinFactor times 30 real frames, so pausing does not stop it.
		Assert.Equal(table.spinFactor * 30 * Engine.frameStep, table.transform.eulerAngles.y, 2);
		tk.Pause(true);
		Engine.Step(5);
		Assert.True(walker.transform.position.x > 0f);
	}

	/// <summary>
	/// Builds a follower that moves its own object from at, with one new GameObject for each point.
	/// </summary>
	static scrWaypointFollower Walker(string name, Vector3 at, params Vector3[] points)
	{
		return Make<scrWaypointFollower>(name, w =>
		{
			w.target = w.gameObject;
			w.transform.position = at;
			w.waypoints = System.Array.ConvertAll(points, p => { Transform t = new GameObject("point").transform; t.position = p; return t; });
		});
	}

	[Fact]
	public void AWaypointFollowerLeavesThePointItStandsOnLoopsBackToTheStartAndATurningOneReachesEachPoint()
	{
		Make<scrTimeKeeper>("Persistent");
		// set on its first point, looping without ping-pong: out to the second point, back to the first, and out again
		scrWaypointFollower looper = Walker("looper", Vector3.zero, Vector3.zero, new Vector3(10f, 0f, 0f));
		looper.pingPong = false;
		Engine.Step(15);
		// After 15 frames it has moved more than 3 m off the point it started on.
		Assert.True(looper.transform.position.x > 3f);
		// Looping brings it back exactly onto x = 0 within 60 frames.
		Assert.True(Engine.StepUntil(() => looper.transform.position.x == 0f, 2 * 30));
		Engine.Step(15);
		Assert.True(looper.transform.position.x > 3f);

		// facing away from its first point, which lies behind it; the second lies off to the side of the first
		scrWaypointFollower turner = Walker("turner", new Vector3(0f, 0f, 100f), new Vector3(0f, 0f, 80f), new Vector3(20f, 0f, 80f));
		turner.faceMovementDir = true;
		turner.loop = false;
		// Closest approach to the first point, since a turning follower may pass near that point
		// rather than through it.
		float nearest = float.MaxValue;
		Assert.True(Engine.StepUntil(() =>
		{
			nearest = Mathf.Min(nearest, (turner.transform.position - new Vector3(0f, 0f, 80f)).magnitude);
			return turner.idle;
		}, 10 * 30));
		// Within 3 m of each point counts as reached.
		Assert.InRange(nearest, 0f, 3f);
		Assert.InRange((turner.transform.position - new Vector3(20f, 0f, 80f)).magnitude, 0f, 3f);
	}

	[Fact]
	public void ShopAmmoLabelsShowTheStringsFileTextAndThousandsGroupedCost()
	{
		SpriteText addCount = Make<SpriteText>("add"), cost = Make<SpriteText>("cost"), stock = Make<SpriteText>("stock");
		// The stockpile count is stored in PlayerPrefs under the projectile type's name.
		PlayerPrefs.SetInt(ProjectileType.pjt_Fireball.ToString(), 7);
		Make<scrShopAmmo>("ammo", a => { a.type = ProjectileType.pjt_Fireball; a.addCount = 5; a.coinCost = 1234567; a.labelAddCount = addCount; a.labelCoinCost = cost; a.labelStockpile = stock; });
		Engine.Step();
		Assert.Equal("5 for", addCount.Text);
		// The cost is grouped in thousands with commas.
		Assert.Equal("1,234,567", cost.Text);
		Assert.Equal("7", stock.Text);
	}

	[Fact]
	public void InformationRotatorShowsTheTextOfEachTagAndAnUnknownTagAsItself()
	{
		SpriteText label = Make<SpriteText>("label");
		scrInformationRotator rotator = Make<scrInformationRotator>("hints", r => { r.label = label; r.infoStringTags = new string[] { "HIGHSCORE", "NOT_A_TAG" }; });
		rotator.SendMessage("OnBecameVisible");
		rotator.SendMessage("OnBecameVisible");
		Assert.Equal("Highscore", label.Text);
		rotator.SendMessage("OnBecameVisible");
		rotator.SendMessage("OnBecameInvisible");
		rotator.SendMessage("OnBecameVisible");
		rotator.SendMessage("OnBecameVisible");
		// An unknown tag is shown as the tag string itself.
		Assert.Equal("NOT_A_TAG", label.Text);
	}

	[Fact]
	public void LevelMusicStartsOnlyOnceTheMenuMusicHasFadedOutAndResumingPlaysTheTrackThatWasPlaying()
	{
		LevelMusicManager mm = Make<LevelMusicManager>("music", m => m.clips = new ManagedAudioClip[] { new ManagedAudioClip(null, LevelMusicManager.TAG_MENU, 1), new ManagedAudioClip(null, "ambient", 1), new ManagedAudioClip(null, "level A", 1), new ManagedAudioClip(null, "level B", 1) });
		scrAudioSequencer seq = Make<scrAudioSequencer>("sequencer", s => s.mm = mm);
		Engine.Step(2);
		Assert.Equal(LevelMusicManager.TAG_MENU, mm.audioTag);
		seq.PlayLevelMusic();
		// One frame before the fade time ends, the menu music is still fading and still tagged as
		// menu.
		Engine.Step(Mathf.FloorToInt(mm.fadeTime / Engine.frameStep) - 1);
		Assert.True(mm.fadingOut);
		Assert.Equal(LevelMusicManager.TAG_MENU, mm.audioTag);
		Engine.Step(3);
		Assert.Equal("level A", mm.audioTag);
		// Fade time in frames, rounded up, plus two frames of margin.
		int fade = Mathf.CeilToInt(mm.fadeTime / Engine.frameStep) + 2;
		seq.ResumeLevelMusic();
		Engine.Step(fade);
		// Resuming while a level track plays keeps that track.
		Assert.Equal("level A", mm.audioTag);
		seq.PlayLevelMusic();
		Engine.Step(fade);
		seq.ResumeLevelMusic();
		Engine.Step(fade);
		// A second PlayLevelMusic moves on to the next level track, and resuming keeps that one.
		Assert.Equal("level B", mm.audioTag);
	}

	[Fact]
	public void TheFpsHudShowsFramesPerRealSecondWhileTheLevelRunsFast()
	{
		SpriteText label = new GameObject("fps", typeof(MeshRenderer)).AddComponent<SpriteText>();   // the HUD tints its renderer
		Make<scrFpsHud>("hud", h => h.label = label);
		Time.timeScale = 1.25f;
		Engine.Step(20);
		// With time scaled by 1.25 the label still reads 30, so it counts frames per real second,
		// not per game second.
		Assert.Equal("30.00 FPS", label.Text);
	}

	[Fact]
	public void ObjectiveBannerShowsBackToBackMessagesOnceEachAndAgainAfterItClears()
	{
		// The same two messages, sent every frame for 60 frames, are each logged only once and in
		// order.
		for(int frame = 0; frame < 60; frame++)
		{
			MessageManager.Instance().Message("objectiveHeader", I18n.StringFromTag("SAVE_THE_CROWN_PART1"));
			MessageManager.Instance().Message("objectiveHeader", I18n.StringFromTag("SAVE_THE_CROWN_PART2"));
			Engine.Step();
		}
		Assert.Equal(new[] { "The gate has fallen!", "Save the crown!" }, log);
		// After four seconds the banner has cleared, and the same message is logged again at once.
		Engine.Step(Mathf.CeilToInt(4f / Engine.frameStep));
		MessageManager.Instance().Message("objectiveHeader", I18n.StringFromTag("SAVE_THE_CROWN_PART2"));
		Assert.Equal(3, log.Count);
	}
}
