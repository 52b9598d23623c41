/*
 * Exercises the game's menus, level play, shop, voice lines, effects and online matches through
 * xUnit tests built on the Sim base. Most tests either feed text input lines to Program.Do or call
 * components directly, then step the engine until a condition holds. PlayPractice launches the
 * scenes and replays the menu path into the practice level, and several tests start from it.
 * RunHost instead runs the built host as a separate dotnet process, with a preferences file shared
 * between runs. The online tests build a scene with OnlineLevel and play one turn with
 * FirstTurnPlayed, then act on the returned match; each calls SetAsyncExited in a finally block,
 * so a failed assertion still clears that static state before the next test.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.Simulation;
using Xunit;

/// <summary>The game's jobs outside the level controllers, mostly through the host's scenes and input lines.</summary>
public class FlowTests : Sim
{
	/// <summary>
	/// Prefix for input lines that press a button by its path under the scene root.
	/// </summary>
	const string Menu = "press " + Scenes.Root;
	// the README's session: from the menu into the practice level, past its two description pages
	static readonly string[] ToPractice = {
		Menu + "Main Menu/Play", Menu + "Player Menu/Single Player", Menu + "CampaignSelectMenu/Choose", Menu + "Valley Levels/Play", "run 30",
		"press /Persistent/prefabMainMenu/Description Panel manager/Level Description/Next",
		"press /Persistent/prefabMainMenu/Description Panel manager/Level Description/Next" };
	/// <summary>
	/// A drag from (480, 241) up to (480, 120), longer than the 200-pixel end of the short pull
	/// below; the tests rely on it scoring a hit, since the score screen and a +200 floater are
	/// expected to follow it.
	/// </summary>
	const string HitShot = "touch 480 241 480 120";

	/// <summary>
	/// Starts from a fresh launch and gives the scenes 30 frames before the first press. It returns
	/// the time keeper found once the practice level is running.
	/// </summary>
	static scrTimeKeeper PlayPractice()
	{
		Scenes.Launch();
		Engine.Step(30);
		foreach (string line in ToPractice) Program.Do(line);
		return UnityEngine.Object.FindObjectOfType<scrTimeKeeper>();
	}

	/// <summary>
	/// GameObject.Find returns null for a missing path, so a wrong path fails here with a null
	/// reference rather than with an assertion.
	/// </summary>
	static string Label(string path) { return GameObject.Find(Scenes.Root + path).GetComponent<SpriteText>().Text; }

	[Fact]
	public void TheCatapultsReloadStandsStillWhileTheGameIsPaused()
	{
		scrTimeKeeper tk = PlayPractice();
		scrCatapultBehaviour catapult = UnityEngine.Object.FindObjectOfType<scrCatapultBehaviour>();
		Material ready = catapult.readyMat.renderer.material;
		Program.Do("touch 480 241 480 200");   // a short pull: the stone falls short of the keep
		Engine.Step();                         // the release fires on the next frame
		float reloading = ready.mainTextureOffset.x;   // the ready bar slides from -0.9 to 0.1 over the reload
		// The bar has started moving but has not reached its end, so the reload is in progress.
		Assert.InRange(reloading, -0.9f, 0f);
		tk.gameObject.SendMessage("Pause");
		Engine.Step(Mathf.CeilToInt(3f / Engine.frameStep));   // longer than the slowest reload (2.6 s)
		// Pause(true) is what ends the pause here, because the bar is expected to move again
		// afterwards.
		tk.Pause(true);
		Engine.Step();
		// After more than 3 s paused and one resumed frame, the bar may have moved at most 0.1
		// past where it stood.
		Assert.InRange(ready.mainTextureOffset.x, reloading, reloading + 0.1f);
		// Once resumed, the reload must finish (offset exactly 0.1) within the slowest reload
		// time.
		Assert.True(Engine.StepUntil(() => ready.mainTextureOffset.x == 0.1f, Mathf.CeilToInt(2.6f / Engine.frameStep)));
		Assert.False(tk.b_gameOver);
	}

	[Fact]
	public void TheScoreScreenShowsThePlayedTimeAsTheTimeKeeperFormatsIt()
	{
		scrTimeKeeper tk = PlayPractice();
		Program.Do(HitShot);
		// The single-player score panel is expected within 600 frames of the hit.
		Assert.True(Engine.StepUntil(() => GameObject.Find(Scenes.Root + "Score Single"), 600));
		Assert.True(tk.GetGameTimeF() > 0f);
		// Compared with the keeper's own formatting, so this test holds whatever the time format
		// is.
		Assert.Equal(tk.FormatTime(tk.GetGameTimeF()), Label("Score Single/player/player 1 time"));
		// The target time of 20 s appears in the short format, after a "< " prefix.
		Assert.Equal("< " + tk.FormatTimeShort(20f), Label("Score Single/player/player 1 time target"));
	}

	[Fact]
	public void AHitsScoreFloatsUpFadesAndIsGone()
	{
		PlayPractice();
		Program.Do(HitShot);
		SpriteText floater = null;
		// Every frame, all SpriteTexts are scanned for one reading +200, for up to 300 frames; the
		// assignment inside the lambda keeps the one found.
		Assert.True(Engine.StepUntil(() => (floater = ((SpriteText[])UnityEngine.Object.FindObjectsOfType(typeof(SpriteText))).FirstOrDefault(t => t.Text == "+200")) != null, 300));
		Vector3 shown = floater.transform.position;
		Engine.Step(3);
		// Three frames later the score has risen and started to fade.
		Assert.True(floater.transform.position.y > shown.y);
		Assert.True(floater.color.a < 1f);
		// !floater uses Unity's overloaded bool, which is true once the object is destroyed and
		// not only when the reference is null.
		Assert.True(Engine.StepUntil(() => !floater, 600));
	}

	// the built host, run as a player would run it, with a preferences file that outlives the process
	static string RunHost(string prefs, params string[] input)
	{
		// Host.dll is taken from the test output folder. Redirecting the standard streams in .NET
		// needs UseShellExecute set to false.
		ProcessStartInfo start = new ProcessStartInfo("dotnet", "\"" + Path.Combine(AppContext.BaseDirectory, "Host.dll") + "\"")
			{ RedirectStandardInput = true, RedirectStandardOutput = true, UseShellExecute = false };
		// Points the host at the given preferences file, so a second run can read what the first
		// one saved.
		start.Environment["PLAYERPREFS_FILE"] = prefs;
		using (Process p = Process.Start(start))
		{
			// The output is read asynchronously before any input is written, so a full output pipe
			// cannot stall the host while the test is still writing.
			System.Threading.Tasks.Task<string> output = p.StandardOutput.ReadToEndAsync();
			foreach (string line in input) p.StandardInput.WriteLine(line);
			// Closing standard input tells the host there are no more lines.
			p.StandardInput.Close();
			// Kill(true) also ends any child processes; a hung host turns into a timeout instead
			// of blocking the test run.
			if (!p.WaitForExit(60000)) { p.Kill(true); throw new TimeoutException("the host did not quit within 60 s"); }
			return output.Result;
		}
	}

	[Fact]
	public void AFinishedLevelsHighScoreIsShownAgainByTheNextProcess()
	{
		// The first process plays the practice level, makes the hit, runs 300 frames and quits.
		string[] first = RunHost(prefsFile, ToPractice.Concat(new[] { HitShot, "run 300", "quit" }).ToArray()).Split('\n');
		// If no line starts with that label, Array.Find returns null and this line throws.
		string total = Array.Find(first, l => l.StartsWith("Label player 1 total: ")).Substring("Label player 1 total: ".Length).Trim();
		// The second process opens single player and answers No to the continue prompt that a
		// saved level brings up.
		string second = RunHost(prefsFile, Menu + "Main Menu/Play", Menu + "Player Menu/Single Player", "press /Persistent/prefabMainMenu/Popup/dialog/No", "quit");
		// Carriage returns are removed, so the match holds with either line ending.
		Assert.Contains("Label highscore: Highscore " + total + "\n", second.Replace("\r", ""));
	}

	[Fact]
	public void ALevelWhoseNextLevelHasNoDataIsSavedAsTheLastLevel()
	{
		scrGameLevelData level = new GameObject("level").AddComponent<scrGameLevelData>();
		level.gameData.sceneToLoad = "scValley";
		level.nextLevel = new GameObject("next").AddComponent<scrGameLevelData>();
		// The next level exists but has no data, which is the case under test.
		level.nextLevel.gameData = null;
		// The next-level key is set beforehand, so the test can show that the update deletes it.
		PlayerPrefs.SetString(scrGameManager.PLAYER_PREFS_NEXT_LEVEL_DATA, "scValley");
		new GameObject("game").AddComponent<scrGameManager>().UpdateLevelsPlayerPrefs(level);
		// The played level's serialized data becomes the current level.
		Assert.Equal(level.gameData.Serialize(), PlayerPrefs.GetString(scrGameManager.PLAYER_PREFS_CURRENT_LEVEL_DATA));
		Assert.False(PlayerPrefs.HasKey(scrGameManager.PLAYER_PREFS_NEXT_LEVEL_DATA));
	}

	[Fact]
	public void AFiredPowerUpUsesItsSavedStockAndAnEmptySlotFallsBackToTheStandardShot()
	{
		// One fireball in stock, saved under the enum's name as its key.
		PlayerPrefs.SetInt(ProjectileType.pjt_Fireball.ToString(), 1);
		PlayPractice();
		scrTowerBehaviour tower = GameObject.Find("Player Tower").GetComponent<scrTowerBehaviour>();
		// The inventory is shown before the press, so the fireball button can be reached.
		tower.projInventory.ShowInventory();
		Program.Do("press /Persistent/prefabMainMenu/Inventory Single/pjt_Fireball");
		Assert.Equal(ProjectileType.pjt_Fireball, tower.activeProjectile);
		Program.Do(HitShot);
		Engine.Step();
		// The shot used the single fireball, leaving a stock of 0.
		Assert.Equal(0, PlayerPrefs.GetInt(ProjectileType.pjt_Fireball.ToString()));
		Assert.Equal(ProjectileType.pjt_Standard, tower.activeProjectile);
		Assert.Equal(3, tower.GetAmmo(WeaponType.wpn_Catapult));   // the level's start ammo, untouched
		// The inventory button at index 1 is expected to end up disabled.
		Assert.False(tower.projInventory.projectiles[1].button.controlIsEnabled);
	}

	[Fact]
	public void WhilePausedADragOrbitsTheCameraAndResumingGlidesItBackToTheGameView()
	{
		scrTimeKeeper tk = PlayPractice();
		// 60 frames let the view settle before the game-view position is recorded.
		Engine.Step(60);
		Transform cam = UnityEngine.Object.FindObjectOfType<scrOrbitCameraController>().gameCamera.transform;
		Vector3 gameView = cam.position;
		tk.gameObject.SendMessage("Pause");
		// a finger drives the mouse as on a touch device
		foreach (string drag in new[] { "touch 300 300 600 300", "mouse 600 300 300 300" })
		{
			Vector3 before = cam.position;
			Program.Do(drag);
			// Each drag, touch first and then mouse, must move the camera by more than one unit;
			// the drag line is the failure message.
			Assert.True((cam.position - before).magnitude > 1f, drag);
		}
		tk.Pause(true);
		// Exact equality: the glide has to end on the recorded position within 90 frames.
		Assert.True(Engine.StepUntil(() => cam.position == gameView, 90));
	}

	[Fact]
	public void AWeaponUpgradeSpendsItsCostAndIsRefusedWhenShortOfCoins()
	{
		Make<scrShopFramework>("shop");
		SpriteText cost = null;
		PackedSprite[] lit = { new GameObject("on1").AddComponent<PackedSprite>(), new GameObject("on2").AddComponent<PackedSprite>() };
		scrShopWeaponUpgrade refire = Make<scrShopWeaponUpgrade>("refire", u =>
		{
			u.weaponType = WeaponType.wpn_Catapult;
			u.upgradeType = WeaponUpgradeType.wut_Refire;
			// The cost of each of the three upgrade levels, in order.
			u.coinCost = new[] { 100, 250, 400 };
			u.upgradeDescriptionTags = new[] { "RELOAD_1", "RELOAD_2", "RELOAD_3" };
			u.sptOn = lit;
			u.sptOff = new[] { new GameObject("off1").AddComponent<PackedSprite>(), new GameObject("off2").AddComponent<PackedSprite>() };
			u.lblDescription = new GameObject("description").AddComponent<SpriteText>();
			u.labelCoinCost = cost = new GameObject("cost").AddComponent<SpriteText>();
		});
		// The button invokes UpgradeWeapon on the upgrade component by name.
		UIButton buy = Make<UIButton>("buy", b => { b.scriptWithMethodToInvoke = refire; b.methodToInvoke = "UpgradeWeapon"; });
		scrShopFramework.AddCoins(300);
		Engine.Step();
		// At level 0 the next cost shown is the first entry, 100.
		Assert.Equal("100", cost.Text);
		// The preferences key holding this weapon's refire level.
		string level = "weapons." + WeaponType.wpn_Catapult + "." + WeaponUpgradeType.wut_Refire;
		foreach (int press in new[] { 1, 2 })   // the second costs 250 of the 200 left
		{
			// Both presses must leave the same state. The first takes 300 to 200 and raises the
			// level to 1. The second would cost 250 with only 200 left, so it is refused and
			// nothing changes.
			buy.Press();
			Engine.Step();
			Assert.Equal(200, PlayerPrefs.GetInt(scrShopFramework.coinsAvailable));
			Assert.Equal(1, PlayerPrefs.GetInt(level));
			Assert.Equal("250", cost.Text);
			// Only the first level's light is shown at full scale; the second stays at zero.
			Assert.Equal(new[] { Vector3.one, Vector3.zero }, Array.ConvertAll(lit, l => l.transform.localScale));
		}
	}

	[Fact]
	public void AVoiceLineIsPickedPastTheEarlierTypesLinesOfItsRaceAndNotRepeatedWithinFiveSeconds()
	{
		Make<scrTimeKeeper>("keeper");
		scrAudioMute knight = Voice("knight"), samurai = Voice("samurai");
		scrVoiceOverManager vo = Make<scrVoiceOverManager>("voices", v => v.voices = new[] {
			new VoiceOverData { voice = knight, counts = new[] { 1, 1, 1, 1, 1, 1, 1, 1 } },
			new VoiceOverData { voice = samurai, counts = new[] { 2, 3, 1, 0, 0, 0, 0, 0 } } });
		Engine.Step();
		vo.PlayVoiceOver(VoiceOverRace.vor_Samurai, VoiceOverType.vot_ShotHit, 0f, true);
		// With samurai counts {2, 3, 1, ...}, victory lines take clips 0–1 and taunts 2–4, so the
		// shot-hit line starts at index 5. Its count of 1 leaves only that clip.
		Assert.Same(samurai.clips[5], Assert.Single(samurai.sources[0].oneShots));   // after 2 victory and 3 taunt lines
		vo.PlayVoiceOver(VoiceOverRace.vor_Samurai, VoiceOverType.vot_ShotMissed, 0f, true);   // the race has none
		vo.PlayVoiceOver(VoiceOverRace.vor_Knight, VoiceOverType.vot_Taunt, 1f, false);        // too soon after the last
		Engine.Step(Mathf.CeilToInt(5f / Engine.frameStep) + 1);
		vo.PlayVoiceOver(VoiceOverRace.vor_Knight, VoiceOverType.vot_Taunt, 1f, false);
		// A second later, nothing has played yet for the knight; its third argument, 1f, is
		// expected to hold the line back.
		Assert.Empty(knight.sources[0].oneShots);
		Engine.Step(Mathf.CeilToInt(1f / Engine.frameStep) + 1);
		// The knight's counts are all 1, so victory takes clip 0 and the taunt is clip 1.
		Assert.Same(knight.clips[1], Assert.Single(knight.sources[0].oneShots));
		// The samurai still has only its first line; the shot-missed call added nothing.
		Assert.Single(samurai.sources[0].oneShots);
	}

	/// <summary>
	/// Eight clips and eight volumes on one source, matching the eight entries of each counts
	/// array.
	/// </summary>
	static scrAudioMute Voice(string name)
	{
		return Make<scrAudioMute>(name, a =>
		{
			a.sources = new[] { a.gameObject.AddComponent<AudioSource>() };
			a.clips = new AudioClip[8];
			for (int i = 0; i < 8; i++) a.clips[i] = new AudioClip();
			a.volumes = new float[8];
		});
	}

	[Fact]
	public void HitsTakeThePooledEffectsInTurnAndEachLaysASplatterOnTheGroundBelowThatFades()
	{
		Make<scrTimeKeeper>("keeper");
		GameObject ground = new GameObject("ground");
		// The ground sits on layer 11, which the splat placement is expected to hit.
		ground.layer = 11;
		ground.transform.position = new Vector3(0f, -1f, 0f);
		// Centred at y = -1 with height 2, the box's top face is at y = 0.
		ground.AddComponent<BoxCollider>().size = new Vector3(100f, 2f, 100f);
		scrParticleEffect template = Make<scrParticleEffect>("dust", e =>
		{
			scrGroundSplatter splat = new GameObject("splat").AddComponent<scrGroundSplatter>();
			splat.transform.parent = e.transform;
			splat.splat1 = new GameObject("splat1", typeof(MeshRenderer));
			splat.splat2 = new GameObject("splat2", typeof(MeshRenderer));
			splat.splat1.transform.parent = splat.splat2.transform.parent = splat.transform;
			splat.tex1 = new[] { new Texture2D() };
			splat.fadeDelay = 2f;
			e.groundSplatters = new[] { splat };
			e.groundSplattersDelay = new[] { 0.1f };
			e.groundSplattersPersist = new[] { false };
		});
		// The template is deactivated, so only the pooled effects act on hits.
		template.gameObject.SetActiveRecursively(false);
		// A pool of two effects, so a third hit has to reuse one.
		scrParticleEffectManager effects = Make<scrParticleEffectManager>("effects", m => { m.particle = template; m.poolSize = 2; });
		scrCrumble3 piece = Make<scrCrumble3>("piece", c =>
		{
			c.transform.position = new Vector3(5f, 1f, 3f);
			c.lives = 3;
			c.particleEffectHit = effects;
			c.lodThis = c.lodCrumble = c.lodCrumbleDebris = new GameObject[0];
		});
		Engine.Step(40);
		// The slots each hit should take: 0, then 1, then 0 again once the pool wraps.
		foreach (int slot in new[] { 0, 1, 0 })
		{
			piece.doCollision(10f, null, null, PowerUpType.pu_None);
			scrGroundSplatter splat = effects.particlePool[slot].groundSplatters[0];
			Engine.Step(5);
			Assert.True(splat.splat1.active);
			Assert.Equal(1f, splat.splat1.renderer.material.color.a);   // a splat laid again shows unfaded
			// The splat lies on the ground's top face, directly below the piece at (5, 1, 3).
			Assert.Equal(new Vector3(5f, 0f, 3f), splat.transform.position);
			// Just past the splat's 2 s fade delay, it is expected to be hidden.
			Engine.Step(Mathf.CeilToInt(2f / Engine.frameStep) + 1);
			Assert.False(splat.splat1.active);
		}
		// Three hits take all three lives.
		Assert.Equal(0, piece.lives);
	}

	[Fact]
	public void AnEffectFiresItsUndelayedEmitterOnceAndEndsSoItCanRunAgainButTheSpaceKeyLeavesItAlone()
	{
		Make<scrTimeKeeper>("keeper");
		ParticleEmitter sparks = null;
		scrParticleEffect fx = Make<scrParticleEffect>("sparks", e =>
		{
			sparks = new GameObject("emitter").AddComponent<ParticleEmitter>();
			// Emission is off, so every particle counted comes from a trigger; equal minimum and
			// maximum emission make each burst a single particle.
			sparks.emit = false;
			sparks.minEmission = sparks.maxEmission = 1f;
			e.emittersOneShot = new[] { sparks };
			e.emittersOneShotDelay = new[] { 0f };
		});
		Engine.Step();
		for (int run = 1; run <= 2; run++)
		{
			fx.TriggerEffect(null);
			Engine.Step(5);
			// The count reaches 1 and then 2, showing the effect ended after its first run and
			// could fire again.
			Assert.Equal(run, sparks.particleCount);
		}
		Engine.Key("space", true);
		Engine.Step();
		Engine.Key("space", false);
		Engine.Step(5);
		// Pressing space adds no third particle.
		Assert.Equal(2, sparks.particleCount);
	}

	static T Ui<T>(string name) where T : Component { return new GameObject(name).AddComponent<T>(); }

	// ---- online play: the match keeper, its dialog, the menu holding the level's data and a layout with one target ----
	scrGameLevelAsyncManager glam;
	scrGameLevelLayout layout;
	scrCrumble3 target;
	SpriteText score;
	scrPopupDialog dialog;

	/// <summary>
	/// The level data is placed under the "menu" object and named "Async Valley", which the restart
	/// test looks for in the log. The keeper is created after the dialog and labels it is given.
	/// One frame runs at the end.
	/// </summary>
	void OnlineLevel()
	{
		Make<scrGameSetup>("menu", s =>
		{
			s.panelManager = Make<UIPanelManager>("panels");
			Make<UIPanel>("Async_Standard").transform.parent = s.panelManager.transform;
			s.powerUpDisplaysAsync = s.loadingScreen = new GameObject("displays");
		});
		Make<scrGameLevelAsyncData>("Async Valley", l => { l.transform.parent = GameObject.Find("menu").transform; l.maxTurns = 10; });
		score = Ui<SpriteText>("score 1");
		dialog = Make<scrPopupDialog>("dialog", d =>
		{
			d.dialog = new GameObject("dialogBox");
			d.sptTitle = Ui<SpriteText>("title");
			d.sptBody = Ui<SpriteText>("body");
			// One button serves as yes, no and okay.
			d.btnYes = d.btnNo = d.btnOkay = Ui<UIButton>("button");
		});
		glam = Make<scrGameLevelAsyncManager>("keeper", a =>
		{
			a.gameObject.AddComponent<scrTimeKeeper>();
			a.dialog = dialog;
			a.replayToggle = Ui<UIButton>("replay toggle");
			a.replayButton = a.replayAllButton = new GameObject("replay");
			// Several labels share one SpriteText; only player 1's score has its own, and that is
			// the one the tests read.
			a.replayState = a.lblPlayerName_1 = a.lblPlayerName_2 = a.lblPlayerScore_2 = a.lblWinText = Ui<SpriteText>("labels");
			a.lblPlayerScore_1 = score;
			a.sptPlayerWinner_1 = a.sptPlayerWinner_2 = a.sptPlayerDraw = a.sptPlayerBackground_1 = a.sptPlayerBackground_2 = Ui<PackedSprite>("sprites");
		});
		// Two teams; team 0 is the tower that plays the first turn.
		layout = Make<scrGameLevelLayout>("Layout Async", l => l.teams = new[] { Tower("Left"), Tower("Right") });
		// The target carries the asyncTarget tag and starts with 3 lives.
		target = Make<scrCrumble3>("keep target", c => { c.tag = "asyncTarget"; c.lives = 3; c.lodThis = c.lodCrumble = c.lodCrumbleDebris = new GameObject[0]; });
		Engine.Step();
	}

	/// <summary>A new match whose first turn takes a life of the target; the turn goes to the open seat. Returns the match.</summary>
	GKTurnBasedMatch FirstTurnPlayed()
	{
		GKTurnBasedMatch match = null;
		// Captures the match that findMatch creates.
		GameCenterTurnBasedManager.newMatchCreated += m => match = m;
		// a new match, then the first turn as the level select and the level load start it
		GameCenterTurnBasedBinding.findMatch(2, 2, true);
		Assert.True(glam.StartAsyncGame(UnityEngine.Object.FindObjectOfType<scrGameLevelAsyncData>()));
		glam.SetupAsyncGameLayout(layout);
		// Input is active before the shot and becomes inactive once the shot is launched.
		Assert.False(scrGameLevelAsyncManager.IsAsyncInputInactive());
		// the player's shot, as the catapult and the scoring tower report it; it takes a life and ends
		GameObject stone = new GameObject("stone");
		stone.active = false;
		glam.PlayerLaunchedShot(stone.AddComponent<scrBullet>(), 12.3f, layout.teams[0].transform, "Catapult");
		Assert.True(scrGameLevelAsyncManager.IsAsyncInputInactive());
		glam.PointsReceived(layout.teams[0], 200);
		// The hit is applied by hand, taking the target from 3 lives to 2, alongside the 200
		// points.
		target.lives--;
		Engine.Step();
		// the turn goes to the open seat with the data the manager sends (that call is on its iPhone path only)
		GameCenterTurnBasedBinding.endTurnWithNextParticipant("", (byte[])Engine.Call(glam, "matchDataStringAsBytes", null, false));
		return match;
	}

	[Fact]
	public void AnOnlineTurnIsRecordedWhenItsShotEndsAndItsDataRebuildsTheLevelWhenTheMatchIsOpenedAfterARestart()
	{
		OnlineLevel();
		try
		{
			GKTurnBasedMatch match = FirstTurnPlayed();
			// a new process: the scene built afresh, and the match picked again in the match maker
			Engine.Reset();
			// The static async state is cleared, as a new process would start without it.
			scrGameLevelAsyncManager.SetAsyncExited();
			OnlineLevel();
			// The saved match is handed to the manager's private handler, as if picked again in
			// the match maker.
			Engine.Call(glam, "newMatchCreated", match, true);
			Assert.Contains("found object: Async Valley", log);
			Assert.True(scrGameLevelAsyncManager.IsAsyncActive());
			Assert.DoesNotContain("Label body: Match data is corrupted, deleting match.", log);
			// the level is rebuilt from the data, the opponent to play
			glam.SetupAsyncGameLayout(layout);
			// The rebuilt level shows the first turn's result: 2 lives left and a score of 200.
			Assert.Equal(2, target.lives);
			Assert.Equal("200", score.Text);
			Assert.True(scrGameLevelAsyncManager.IsAsyncInputInactive());
			Assert.Empty(Engine.errors);
		}
		finally { scrGameLevelAsyncManager.SetAsyncExited(); }
	}

	[Fact]
	public void AnOpponentWhoQuitLosesTheMatchOnceUnderTheirNameAndDismissingThePopupChangesNothing()
	{
		OnlineLevel();
		try
		{
			GKTurnBasedMatch match = FirstTurnPlayed();
			// The opponent is marked as done, which is how the quit shows up in the match.
			match.participants[1].status = GKTurnBasedParticipantStatus.Done;
			GameCenterTurnBasedBinding.loadMatchData();
			glam.SetupAsyncGameLayout(layout);
			// The resulting popup is dismissed once; the outcomes below must match a single quit.
			dialog.PressYes();
			Assert.Equal(GKTurnBasedMatchOutcome.Won, match.participants[0].matchOutcome);
			Assert.Equal(GKTurnBasedMatchOutcome.Quit, match.participants[1].matchOutcome);
			Assert.Equal("player 2 resigned from the match.", match.message);
			Assert.Equal(GKTurnBasedMatchStatus.Ended, match.status);
		}
		finally { scrGameLevelAsyncManager.SetAsyncExited(); }
	}

	[Fact]
	public void MatchDataKeepsTextWithCommasAndQuotesInItsFieldsAndReadsDataWrittenUnquoted()
	{
		GameLevelAsyncData data = new GameLevelAsyncData { matchId = "m,1", levelToLoadObjectPath = "Async Valley", playerScores = new[] { 200, 0 } };
		data.playerNames = new[] { "Ann, the \"Bold\"", "\"Bo" };
		data.targets = new[] { new AsyncDestructibleObject { name = "keep, east", lives = 3 } };
		data.gameTurns.Add(new AsyncTurnState { turn = 1, weaponNameUsed = "Catapult, left", lives = new[] { 2 } });
		GameLevelAsyncData read = new GameLevelAsyncData();
		read.Deserialize(data.Serialize());
		Assert.Equal(new[] { "m,1", "Ann, the \"Bold\"", "\"Bo", "keep, east", "Catapult, left" },
			new[] { read.matchId, read.playerNames[0], read.playerNames[1], read.targets[0].name, read.gameTurns[0].weaponNameUsed });
		Assert.Equal(new[] { 200, 0 }, read.playerScores);
		// The turn's life count of 2 survives the round trip.
		Assert.Equal(2, read.gameTurns[0].lives[0]);
		// data as a match wrote it before text was quoted, a name opening with a quote included
		read.Deserialize("m1,Async Valley,1,2,\"Bo,Player 2,G:1,,0,0,-99,-99,200,0,1,keep,0,0,0,0,0,100,3,1,0,1,200,Catapult,0,0,100,1230,1,2,0");
		Assert.Equal(new[] { "\"Bo", "Player 2", "keep", "Catapult" }, new[] { read.playerNames[0], read.playerNames[1], read.targets[0].name, read.gameTurns[0].weaponNameUsed });
		Assert.Equal(2, read.gameTurns[0].lives[0]);
	}

	[Fact]
	public void ReplayingTheLastShotOfAMatchTheOpponentQuitGivesNoTurn()
	{
		OnlineLevel();
		try
		{
			GKTurnBasedMatch match = FirstTurnPlayed();
			// the opponent quits with the turn back at this player; the match ends as the level opens
			match.currentParticipant = match.participants[0];
			match.participants[1].status = GKTurnBasedParticipantStatus.Done;
			GameCenterTurnBasedBinding.loadMatchData();
			glam.SetupAsyncGameLayout(layout);
			dialog.PressYes();
			// The replay first restores the target to the 3 lives it had before the shot.
			glam.ReplayLastShot();
			Assert.Equal(3, target.lives);
			glam.ProgressReplay();   // the replayed shot has landed
			dialog.PressYes();
			// No new turn is offered, because the match has ended.
			Assert.DoesNotContain("Label title: Your turn", log);
			Assert.True(scrGameLevelAsyncManager.IsAsyncInputInactive());
		}
		finally { scrGameLevelAsyncManager.SetAsyncExited(); }
	}

	[Fact]
	public void ResigningBeforeAnOpponentJoinsQuitsOutOfTurnAndTheMatchListLoadedUnpromptedPicksNoMatch()
	{
		// what quitting the level back to the menu uses: the game manager and the menu's intro camera
		Make<scrGameManager>("game manager", g => g.defaultGameLevelToLoad = new GameLevelData());
		// The menu camera carries a 10 s intro clip, which the orbit controller gets as its only
		// clip.
		Camera cam = Make<Camera>("camera", c => c.gameObject.AddComponent<Animation>().clip = new AnimationClip("intro", 10f));
		Make<scrOrbitCameraController>("orbit", o => { o.enabled = false; o.gameCamera = cam; o.camClips = new[] { cam.animation }; });
		OnlineLevel();
		try
		{
			GKTurnBasedMatch match = FirstTurnPlayed();
			match.currentParticipant = null;   // no opponent has joined yet
			glam.ResignAsyncGame();
			// Confirms the resignation in the popup.
			dialog.PressYes();
			Assert.Equal(GKTurnBasedMatchOutcome.Quit, match.participants[0].matchOutcome);
			Assert.Equal(GKTurnBasedParticipantStatus.Done, match.participants[0].status);
			Assert.False(scrGameLevelAsyncManager.IsAsyncActive());
			// back in the menu, the player's matches are listed with no match picked in a prompt
			glam.GetAllAsyncGames();
			// No line of the log may report a match being loaded.
			Assert.DoesNotContain(log, l => l.StartsWith("loaded match: "));
		}
		finally { scrGameLevelAsyncManager.SetAsyncExited(); }
	}

	static scrTowerBehaviour Tower(string name)
	{
		scrTowerBehaviour tower = Ui<scrTowerBehaviour>(name);
		// An empty panel name, as in the tower used by the engine tests.
		tower.inGamePanelName = "";
		tower.projInventory = tower.gameObject.AddComponent<scrProjectileInventory>();
		// One panel control serves both to show and to hide the inventory.
		tower.projInventory.inventoryShow = tower.projInventory.inventoryHide = tower.gameObject.AddComponent<scrPanelControl>();
		return tower;
	}
}
