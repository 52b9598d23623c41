/*
 * Builds menu and shop objects from scratch on the Sim engine and checks their visible effect:
 * which sprites are hidden, what text a label holds, which scene loads and when, and which objects
 * survive a build, store or device switch. Saved progress and settings go in through PlayerPrefs
 * before the objects are made. Static settings such as scrShopFramework.m_IAPType and
 * QualitySettings.currentLevel are put back afterwards. Timings are measured with SecondsUntil,
 * which counts engine frames, so expected delays are checked to within about a frame either side.
 */
using System;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.Simulation;
using Xunit;

/// <summary>Menus outside the campaign: level select zones, scene loaders, edition and device switches, shop widgets, effects.</summary>
public class MenuTests : Sim
{
	/// <summary>
	/// Reads SpriteRoot's non-public m_hidden instance field by reflection; PackedSprite, UIButton
	/// and UIProgressBar are all passed here, so they share that field.
	/// </summary>
	static bool Hidden(SpriteRoot s) { return (bool)typeof(SpriteRoot).GetField("m_hidden", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(s); }
	static T New<T>(string name) where T : Component { return new GameObject(name).AddComponent<T>(); }
	static T[] News<T>(string name, int n) where T : Component { return Enumerable.Range(0, n).Select(i => New<T>(name + i)).ToArray(); }
	static bool[] Active(GameObject[] gos) { return Array.ConvertAll(gos, g => g.active); }

	/// <summary>Scenes in build order, each holding one object named after it.</summary>
	static void Scenes(params string[] names)
	{
		// Registration order is build order, so in Scenes("menu", "level") the scene "level" has
		// build index 1.
		foreach (string n in names) Engine.RegisterScene(n, () => new GameObject(n));
	}

	/// <summary>Runs frames until cond holds and returns the seconds that took; fails past max seconds.</summary>
	static float SecondsUntil(Func<bool> cond, float max)
	{
		// Each pass first checks that fewer than max / frameStep frames have gone, then steps
		// once. A condition already true returns 0, and any result is a whole number of frames
		// times Engine.frameStep.
		int frames = 0;
		for (; !cond(); frames++)
		{
			Assert.True(frames < max / Engine.frameStep, "not within " + max + " s");
			Engine.Step();
		}
		return frames * Engine.frameStep;
	}

	/// <summary>A panel control that brings in a panel called name.</summary>
	static scrPanelControl Shows(string name)
	{
		scrPanelControl c = New<scrPanelControl>("show " + name);
		// Only the panel's name matters here, because the tests look for "Panel: " followed by
		// that name in the log.
		c.bringin = new[] { New<UIPanelManager>("panels") };
		c.panels = new[] { New<UIPanel>(name) };
		return c;
	}

	// ---- level select zone ----
	static scrLevelSelectZone Zone(params int[] scenes)
	{
		// Each number becomes a card with that levelIndex and the name "Level n", in the order
		// given. The saved-progress keys follow the card's position, not its levelIndex, as the
		// first test shows.
		return Make<scrLevelSelectZone>("zone", z =>
		{
			z.levelData = Array.ConvertAll(scenes, i =>
			{
				scrLevelInfo c = New<scrLevelInfo>("card " + i);
				c.levelName = "Level " + i;
				c.levelIndex = i;
				c.goldIcecreams = News<PackedSprite>("icecream", 3);
				c.goldMonster = New<PackedSprite>("monster");
				c.miniMap = New<PackedSprite>("map");
				c.windowGoldMonster = New<PackedSprite>("window monster");
				c.exclamationMark = new GameObject("new");
				c.windowMaterial = new Material((Shader)null);
				return c;
			});
			z.medalRainbows = News<PackedSprite>("rainbow", 4);
			z.goldIcecreams = News<PackedSprite>("icecream", 3);
			z.labelLevelName = New<SpriteText>("name");
			z.labelDifficulty = New<SpriteText>("difficulty");
			z.labelEndlessScore = New<SpriteText>("endless");
			z.labelFrenzyScore = New<SpriteText>("frenzy");
			z.windowBackgrounds = new[] { new GameObject("window", typeof(MeshRenderer)) };
			// mdelay 1 is the one-second wait the launch test measures from the first press.
			z.mdelay = 1f;
		});
	}

	/// <summary>
	/// Prefs keys count cards from 1 with two digits, so gold.01 is the first card (level 1) and
	/// gold.02 the second (level 3). Only the second card, the first unplayed one, shows the new
	/// mark, and only the third has its gold monster shown. Picking card 1 shows level 3's mini
	/// map, window material, name and medals, with two of three ice creams for a saved count of 2.
	/// </summary>
	[Fact]
	public void TheZoneMarksOnlyTheFirstUnplayedLevelAndItsDetailShowsThatLevelsMedalsAndBestScores()
	{
		PlayerPrefs.SetInt("gold.01.hasplayed", 1);
		PlayerPrefs.SetInt("gold.02.icecream", 2);
		PlayerPrefs.SetInt("gold.02.monster", 5);
		PlayerPrefs.SetInt("gold.03.monster", 15);
		PlayerPrefs.SetString("score.02.1.1.name", "bob");
		PlayerPrefs.SetInt("score.02.1.1.score", 1002003);
		scrLevelSelectZone zone = Zone(1, 3, 5);
		scrLevelInfo[] cards = zone.levelData;
		Engine.Step();
		Assert.Equal(new[] { false, true, false }, Array.ConvertAll(cards, c => c.exclamationMark.active));
		Assert.Equal(new[] { true, true, false }, Array.ConvertAll(cards, c => Hidden(c.goldMonster)));   // all four medals
		Make<scrLevelSelectPopup>("pick", p => { p.lsz = zone; p.levelToLoad = 1; }).SendMessage("DoBtnPress");
		Assert.Equal(new[] { true, false, true }, Array.ConvertAll(cards, c => Hidden(c.miniMap)));
		Assert.Same(cards[1].windowMaterial, zone.windowBackgrounds[0].renderer.sharedMaterial);
		Assert.Equal("Level 3", zone.labelLevelName.Text);
		Assert.Equal(new[] { false, true, false, true }, Array.ConvertAll(zone.medalRainbows, s => Hidden(s)));
		Assert.True(Hidden(zone.goldMonster));
		Assert.Equal(new[] { false, false, true }, Array.ConvertAll(zone.goldIcecreams, s => Hidden(s)));
		// With no endless score saved for card 2, the label shows a default name and 0. The frenzy
		// score saved under mode slot 1 is written with thousands separators.
		Assert.Equal("aaa - 0", zone.labelEndlessScore.Text);
		Assert.Equal("bob - 1,002,003", zone.labelFrenzyScore.Text);
	}

	/// <summary>
	/// The detail for position 9 reads keys numbered 10, so the number is position + 1 padded to at
	/// least two digits.
	/// </summary>
	[Fact]
	public void TheTenthLevelsDetailShowsTheBestScoresSavedForLevelTen()
	{
		PlayerPrefs.SetString("score.10.0.1.name", "ann");
		PlayerPrefs.SetInt("score.10.0.1.score", 777);
		scrLevelSelectZone zone = Zone(1, 2, 3, 4, 5, 6, 7, 8, 9, 10);
		Engine.Step();
		zone.ShowLevelZoneDetail(9);
		Assert.Equal("ann - 777", zone.labelEndlessScore.Text);
	}

	[Fact]
	public void ALaunchMarksTheLevelPlayedAndLoadsItsFrenzySceneOneDelayAfterTheFirstPress()
	{
		// Five scenes are registered in build order, and the launch from card 1, level 3, must end
		// in "two frenzy".
		Scenes("menu", "one endless", "one frenzy", "two endless", "two frenzy");
		scrLevelSelectZone zone = Zone(1, 3);
		zone.launchZoneLevel = new[] { Shows("Loading") };
		Engine.Step();
		zone.ShowLevelZoneDetail(1);
		// The first LaunchFrenzy shows the loading panel and marks card 2 played at once. The
		// second press, 15 steps later, must not restart the wait, so the scene loads about half a
		// second after it, which is mdelay after the first press.
		zone.LaunchFrenzy();
		Assert.Contains("Panel: Loading", log);
		Assert.Equal(1, PlayerPrefs.GetInt("gold.02.hasplayed"));
		Engine.Step(15);
		zone.LaunchFrenzy();
		Assert.InRange(SecondsUntil(() => Application.loadedLevelName != "", 1f), 0.45f, 0.55f);
		Assert.Equal("two frenzy", Application.loadedLevelName);
	}

	// ---- scene loaders ----
	[Fact]
	public void AGeneralActionRunsItsPanelsAtOnceAndLoadsItsSceneOneDelayAfterTheFirstPress()
	{
		// Same timing rule for scrGeneralAction: its children run on the first press, and a second
		// press 15 steps later must not push the load back.
		Scenes("menu", "level");
		scrGeneralAction go = Make<scrGeneralAction>("play", a => { a.levelStringToLoad = "level"; a.mdelay = 1f; a.children = new[] { Shows("Loading") }; });
		Engine.Step();
		go.SendMessage("DoBtnPress");
		Assert.Contains("Panel: Loading", log);
		Engine.Step(15);
		go.SendMessage("DoBtnPress");
		Assert.InRange(SecondsUntil(() => Application.loadedLevelName == "level", 1f), 0.45f, 0.55f);
	}

	/// <summary>Starts a panel sequence from its Start, before the time keeper has counted a frame.</summary>
	class SequenceOnStart : MonoBehaviour
	{
		public scrPanelControlSequencer sequence;
		void Start() { sequence.TriggerSequence(); }
	}

	[Fact]
	public void APanelSequenceStartedOnTheFirstFrameShowsItsPanelAfterItsDelay()
	{
		// The sequence is triggered in Start, before the time keeper has counted a frame, and the
		// panel must still arrive after its 0.5 s delay rather than at once.
		Make<scrTimeKeeper>("keeper");
		scrPanelControlSequencer seq = Make<scrPanelControlSequencer>("sequence", s => { s.panelControls = new[] { Shows("Gold") }; s.delays = new[] { 0.5f }; });
		Make<SequenceOnStart>("starter", s => s.sequence = seq);
		Assert.InRange(SecondsUntil(() => log.Contains("Panel: Gold"), 1f), 0.45f, 0.55f);
	}

	[Fact]
	public void AButtonLoadsItsSceneByBuildIndexAndReloadBuildsTheCurrentSceneAfresh()
	{
		Scenes("menu", "level");
		// scrLoadLevel loads build index 1, which is "level". ReloadLevel then destroys that
		// scene's objects, so the earlier object converts to false, and a fresh one is built while
		// loadedLevel stays 1.
		Make<scrLoadLevel>("play", l => l.levelToLoad = 1).SendMessage("DoBtnPress");
		Engine.Step();
		GameObject first = GameObject.Find("level");
		Assert.Equal("level", Application.loadedLevelName);
		first.AddComponent<scrReloadLevel>().SendMessage("ReloadLevel");
		Engine.Step();
		Assert.False(first);
		Assert.NotNull(GameObject.Find("level"));
		Assert.Equal(1, Application.loadedLevel);
	}

	[Fact]
	public void TheVideoSplashMovesOnToItsSceneOnItsSixthFrame()
	{
		Scenes("splash", "menu");
		// Nothing loads during the first five steps, and the menu scene's object exists after the
		// sixth.
		Make<scrVideoSplash>("splash", v => { v.movieFile = "intro.mp4"; v.levelName = "menu"; });
		Engine.Step(5);
		Assert.Equal("", Application.loadedLevelName);
		Engine.Step();
		Assert.NotNull(GameObject.Find("menu"));
	}

	[Fact]
	public void WithNoNetworkTheLevelDownloadShowsItsErrorAndItsOkButtonQuitsButASkippedDownloadJustLiftsTheScreen()
	{
		// areAssetsCached is static, so it is reset here before either bundle object is made.
		scrCacheStreamingSceneAssetBundle.areAssetsCached = false;
		SpriteText title = New<SpriteText>("title"), detail = New<SpriteText>("detail");
		UIButton ok = New<UIButton>("ok");
		ok.gameObject.active = false;
		GameObject blocking = new GameObject("blocking");
		scrCacheStreamingSceneAssetBundle cache = Make<scrCacheStreamingSceneAssetBundle>("cache", c =>
		{
			c.blockingScreen = blocking;
			c.slider = New<UISlider>("progress");
			c.text = title;
			c.text2 = detail;
			c.desc = New<SpriteText>("description");
			c.okButton = ok;
		});
		ok.scriptWithMethodToInvoke = cache;
		ok.methodToInvoke = "QuitApplication";
		// Eleven steps give the download time to fail. The title and detail then carry the
		// localised error texts, and the cache flag stays false. The OK button, pointed at
		// QuitApplication on the cache, makes the engine record a quit request.
		Engine.Step(11);
		Assert.Equal(I18n.StringFromTag("NETWORK_ERROR"), title.Text);
		Assert.StartsWith(I18n.StringFromTag("DOWNLOAD_INTERNAL_ERROR") + "Couldn't resolve host", detail.Text);
		Assert.False(scrCacheStreamingSceneAssetBundle.areAssetsCached);
		Assert.True(ok.Press());
		Engine.Step();
		Assert.True(Engine.quitRequested);

		// An object with skipCacheing needs no download: after the same 11 steps it has hidden the
		// blocking screen and set the static flag true.
		Make<scrCacheStreamingSceneAssetBundle>("cached", c => { c.skipCacheing = true; c.blockingScreen = blocking; });
		Engine.Step(11);
		Assert.False(blocking.active);
		Assert.True(scrCacheStreamingSceneAssetBundle.areAssetsCached);
	}

	// ---- edition and store switches ----
	static T Off<T>(string name) where T : Component
	{
		// The object is inactive before the component is added, so the component's Awake is not
		// called on creation.
		GameObject go = new GameObject(name);
		go.active = false;
		return go.AddComponent<T>();
	}

	static GameObject Switched(Action<GameObjectDisabler> set) { return Make<GameObjectDisabler>("switched", set).gameObject; }

	[Fact]
	public void TheStandardFullEditionTakesItsOwnLevelListAndNextLevelAndDropsWhatItsEditionOrStoreSwitchesOff()
	{
		UIScrollList list = New<UIScrollList>("levels");
		GameObject[] full = { new GameObject("full level") }, other = { new GameObject("lite level") };
		scrGameLevelData level = Off<scrGameLevelData>("level"), fullNext = Off<scrGameLevelData>("full next"), otherNext = Off<scrGameLevelData>("lite next");
		// The store is a static field, saved here and restored in the finally block so the tests
		// that follow see their usual value.
		scrShopFramework.IAPType store = scrShopFramework.m_IAPType;
		scrShopFramework.m_IAPType = scrShopFramework.IAPType.AmazonIAP;
		try
		{
			Make<UIListSwapper>("list swapper", s => { s.m_TargetScrollList = list; s.m_StandardFullSceneItems = full; s.m_StandardLiteSceneItems = s.m_THDFullSceneItems = s.m_THDLiteSceneItems = other; });
			Make<GameLevelDataSwapper>("next swapper", s => { s.m_TargetGLD = level; s.m_StandardFullNextLevel = fullNext; s.m_StandardLiteNextLevel = s.m_THDFullNextLevel = s.m_THDLiteNextLevel = otherNext; });
			// Going by the assertions, a GameObjectDisabler flag names the builds or market on
			// which its object is removed. The object flagged only for other editions stays, and
			// the one flagged for the standard full build is destroyed. The one flagged for the
			// market matching the store set above is only deactivated, since m_DestroyObject is
			// false, and the one flagged for the other market stays.
			GameObject fullOnly = Switched(d => d.m_ActivateOnStandardLiteBuild = d.m_ActivateOnTHDFullBuild = d.m_ActivateOnTHDLiteBuild = true);
			GameObject notStandardFull = Switched(d => d.m_ActivateOnStandardFullBuild = true);
			GameObject notOnAmazon = Switched(d => { d.m_ActivateOnAmazonMarket = true; d.m_DestroyObject = false; });
			GameObject notOnGoogle = Switched(d => d.m_ActivateOnGoogleMarket = true);
			Engine.Step();
			// The list swapper hands over the very array given for the standard full build, and
			// the next-level swapper the matching scrGameLevelData.
			Assert.Same(full, list.sceneItems);
			Assert.Same(fullNext, level.nextLevel);
			Assert.True(fullOnly.active && notOnGoogle.active);
			Assert.False(notStandardFull);
			Assert.True(notOnAmazon && !notOnAmazon.active);
			// In this edition, the free-coins shop opens nothing, so its log line is absent.
			Make<OpenPocketChangeShop>("free coins").SendMessage("OnClick");   // a lite-only shop
			Assert.DoesNotContain("PocketChange shop opened", log);
		}
		finally { scrShopFramework.m_IAPType = store; }
	}

	// ---- settings by device ----
	static Renderer Painted(GameObject parent, string shader)
	{
		MeshRenderer r = New<MeshRenderer>(shader);
		r.transform.parent = parent.transform;
		// Shader.Find returns one shader per name, so shaders can be compared by reference with
		// Assert.Same.
		r.sharedMaterial = new Material(Shader.Find(shader));
		return r;
	}

	[Fact]
	public void ThisNonTegraAndroidDeviceGetsTheBudgetQualityAndItsTerrainDropsToOneDecal()
	{
		GameObject world = new GameObject("World");
		Renderer terrain = Painted(world, "Mobile/Terrain Lightmapped 2 Decals"), rock = Painted(world, "Diffuse");
		// Quality levels are cast from plain numbers; this device must take the first field's
		// value, 1, not the 5 given to the other two fields.
		Make<scrQualitySelector>("quality", q => { q.iPhone3GS = (QualityLevel)1; q.iPad2 = q.Desktop = (QualityLevel)5; q.removeTerrainMask = true; });
		Engine.Step();
		Assert.Equal((QualityLevel)1, QualitySettings.currentLevel);
		Assert.Same(Shader.Find("Mobile/Terrain Lightmapped 1 Decal"), terrain.sharedMaterial.shader);
		Assert.Same(Shader.Find("Diffuse"), rock.sharedMaterial.shader);
		// QualitySettings.currentLevel is global, so it is set back to Good for the tests that
		// follow.
		QualitySettings.currentLevel = QualityLevel.Good;
	}

	static scrStreamSelector Stream(string name, bool full, out Water water, out ParticleEmitter spray)
	{
		// Out parameters cannot be captured by the lambda below, so the water and the spray are
		// copied into locals w and p, which can be.
		Water w = water = New<Water>(name);
		ParticleEmitter p = spray = New<ParticleEmitter>(name + " spray");
		// Layers 4 and 9 form the starting reflection mask that NormalReflections must bring back.
		w.m_ReflectLayers = 1 << 4 | 1 << 9;
		return Make<scrStreamSelector>(name + " stream", s => { s.ogl2stream = new[] { w.gameObject }; s.waters = new[] { w }; s.particles = new[] { p }; s.overrideHW = full; });
	}

	[Fact]
	public void LowEndDevicesGetPlainWaterWithNoSprayAndOnlyFullWaterCutsItsReflectionsWhenAskedAndRestoresThem()
	{
		Water river, lake;
		ParticleEmitter riverSpray, lakeSpray;
		scrStreamSelector auto = Stream("river", false, out river, out riverSpray);
		scrStreamSelector full = Stream("lake", true, out lake, out lakeSpray);
		// The checks run straight after Stream. Without overrideHW, the river gets Reflective
		// water and no spray; with it, the lake keeps Refractive water and its spray.
		Assert.False(riverSpray.emit);
		Assert.Equal(Water.WaterMode.Reflective, river.m_WaterMode);
		Assert.True(lakeSpray.emit);
		Assert.Equal(Water.WaterMode.Refractive, lake.m_WaterMode);
		// ReduceReflections changes only the full-water selector's mask; the river keeps layers 4
		// and 9.
		auto.ReduceReflections();
		full.ReduceReflections();
		Assert.Equal(1 << 4 | 1 << 9, river.m_ReflectLayers.value);
		Assert.Equal(1 << 14, lake.m_ReflectLayers.value);
		full.NormalReflections();
		Assert.Equal(1 << 4 | 1 << 9, lake.m_ReflectLayers.value);
	}

	[Fact]
	public void OnThisNonTegraAndroidDeviceTegraAndIPhoneOnlyObjectsGoAndPostEffectsAreOffUnlessAnOverrideNamesTheChip()
	{
		GameObject tegraOnly = Make<scrNonTegraRemover>("tegra only").gameObject;
		GameObject iPhoneOnly = Make<scrAndroidRemover>("iPhone only").gameObject;
		PostEffectsBase bloom = null;
		Make<scrPostEffectsRemover>("camera", c => bloom = c.gameObject.AddComponent<PostEffectsBase>());
		Engine.Step();
		// Assert.False on two objects relies on Unity's bool conversion, which is false for
		// destroyed objects, so both removers must have destroyed their objects; the post effect
		// is only disabled.
		Assert.False(tegraOnly || iPhoneOnly);
		Assert.False(bloom.enabled);
		// a saved override that names a Tegra 2 keeps what any Tegra shows, not what needs a Tegra 3
		PlayerPrefs.SetInt("overrideTegra2", 1);
		GameObject anyTegra = Make<scrNonTegraRemover>("any tegra").gameObject;
		GameObject tegra3 = Make<scrNonTegraRemover>("tegra 3", r => r.removeForTegra2 = true).gameObject;
		Engine.Step();
		// With overrideTegra2 saved, a remover without removeForTegra2 keeps its object active,
		// while one with it still destroys its object. After overrideTegra3 is added as well, that
		// one stays too.
		Assert.True(anyTegra && anyTegra.active);
		Assert.False(tegra3);
		PlayerPrefs.SetInt("overrideTegra3", 1);
		tegra3 = Make<scrNonTegraRemover>("tegra 3", r => r.removeForTegra2 = true).gameObject;
		Engine.Step();
		Assert.True(tegra3);
	}

	static scrParticleEffect Effect(string name)
	{
		scrParticleEffect e = New<scrParticleEffect>(name);
		e.gameObject.SetActiveRecursively(false);
		return e;
	}

	[Fact]
	public void GoreIsOnByDefaultOffWhenItsToggleIsOffAndOffByDefaultOnTheIncrossStore()
	{
		Make<scrTimeKeeper>("keeper");
		scrParticleEffectManager hits = Make<scrParticleEffectManager>("hits", m => { m.particle = Effect("blood"); m.poolSize = 2; });
		scrGoreSwapper gore = Make<scrGoreSwapper>("gore", g => { g.pem = hits; g.replacement = Effect("dust"); });
		Engine.Step();
		scrShopFramework.IAPType store = scrShopFramework.m_IAPType;
		// pooled reads the name of the second pooled particle, which starts with the name of
		// whichever template the pool holds after TestGore.
		Func<string> pooled = () => hits.particlePool[1].name;
		try
		{
			// The four calls trace the rule. With no saved toggle on the usual store the pool
			// holds blood, and toggleGore 0 gives dust. With no toggle on the store set just below
			// it gives dust, and toggleGore 1 there gives blood again.
			gore.TestGore();
			Assert.StartsWith("blood", pooled());
			PlayerPrefs.SetInt("toggleGore", 0);
			gore.TestGore();
			Assert.StartsWith("dust", pooled());
			PlayerPrefs.DeleteKey("toggleGore");
			scrShopFramework.m_IAPType = scrShopFramework.IAPType.IncrossIAP;
			gore.TestGore();
			Assert.StartsWith("dust", pooled());
			PlayerPrefs.SetInt("toggleGore", 1);
			gore.TestGore();
			Assert.StartsWith("blood", pooled());
		}
		finally { scrShopFramework.m_IAPType = store; }
	}

	[Fact]
	public void OnceGoldWeaponsAreBoughtALayoutGildsTheChosenMaterialsOfItsWeaponsSwitchedOffOnesToo()
	{
		Make<scrTimeKeeper>("keeper");
		Make<scrGameSetup>("Menu", s => s.loadingScreen = new GameObject("loading"));
		Make<scrOrbitCameraController>("Orbit Camera", o => { o.enabled = false; o.gameCamera = o.gameObject.AddComponent<Camera>(); o.target = o.transform; });
		Material wood = new Material((Shader)null), gold = new Material((Shader)null);
		scrGameLevelLayout layout = Make<scrGameLevelLayout>("Layout", l => l.teams = new scrTowerBehaviour[0]);
		MeshRenderer[] weapons = News<MeshRenderer>("weapon", 2);
		foreach (MeshRenderer w in weapons)
		{
			w.transform.parent = layout.transform;
			w.sharedMaterials = new[] { wood, wood, wood };
			scrGoldWeaponMaterialSwapper swap = w.gameObject.AddComponent<scrGoldWeaponMaterialSwapper>();
			swap.swapThisMaterialIndex = new[] { 0, 2 };
			swap.toThisMaterial = gold;
		}
		// The second weapon is switched off before the layout activates, and it must be gilded all
		// the same.
		weapons[1].gameObject.active = false;
		Engine.Step();
		GameLevelData level = Engine.Serialized(new GameLevelData());
		layout.Activate(level);
		// Before the purchase flag is saved, every material stays wood. After it, indices 0 and 2
		// of each weapon's three slots are gold and index 1 stays wood.
		Assert.All(weapons, w => Assert.Equal(new[] { wood, wood, wood }, w.sharedMaterials));
		PlayerPrefs.SetInt(".goldweapons", 1);   // no campaign chosen: its id is empty
		layout.Activate(level);
		Assert.All(weapons, w => Assert.Equal(new[] { true, false, true }, Array.ConvertAll(w.sharedMaterials, m => m == gold)));
		Assert.Empty(Engine.errors);
	}

	[Fact]
	public void OnAWideScreenTheMenuSidePiecesMoveOutwardsAndTheCameraBacksOff()
	{
		GameObject[] pieces = { new GameObject("left"), new GameObject("right"), new GameObject("middle") };
		pieces[0].transform.position = new Vector3(-5f, 0f, 0f);
		pieces[1].transform.position = new Vector3(5f, 1f, 0f);
		Camera cam = New<Camera>("camera");
		cam.transform.position = new Vector3(0f, 0f, -10f);
		// resOverride with 1920 by 1080 sets the wide-screen case. The left piece moves by
		// -ar169offset and the right by +ar169offset, the middle one at the origin is untouched,
		// and the camera moves back along z by ar169offsetCam.
		scrAspectRatio wide = Make<scrAspectRatio>("aspect", a =>
			{ a.objectsToOffset = pieces; a.camPosOffset = new[] { cam }; a.resOverride = true; a.widthOverride = 1920; a.heightOverride = 1080; });
		Engine.Step();
		Assert.Equal(-5f - wide.ar169offset, pieces[0].transform.position.x, 3);
		Assert.Equal(5f + wide.ar169offset, pieces[1].transform.position.x, 3);
		Assert.Equal(Vector3.zero, pieces[2].transform.position);
		Assert.Equal(-10f - wide.ar169offsetCam, cam.transform.position.z, 3);
	}

	// ---- shop and menu widgets ----
	[Fact]
	public void TheMenuCameraScrollsUpAndDownByItsVectorsOverTheirTimes()
	{
		Camera cam = Make<Camera>("Menu Camera");
		scrMenuCameraControl scroller = Make<scrMenuCameraControl>("scroller", c =>
		{
			c.scrollCamera = cam;
			c.scrollVectors = new[] { new Vector3(0f, 10f, 0f), new Vector3(0f, -4f, 2f) };
			c.scrollTimes = new[] { 1f, 0.5f };
		});
		Engine.Step();
		// Up applies the first vector over 1 s: y is 5 halfway after 15 steps and 10 by 45 steps.
		// Down then applies the second vector over 0.5 s, ending at y 10 - 4 = 6 and z 0 + 2 = 2.
		scroller.SendMessage("ScrollCameraUp");
		Engine.Step(15);
		Assert.Equal(5f, cam.transform.position.y, 3);
		Engine.Step(30);
		Assert.Equal(10f, cam.transform.position.y, 3);
		scroller.SendMessage("ScrollCameraDown");
		Engine.Step(30);
		Assert.Equal(6f, cam.transform.position.y, 3);
		Assert.Equal(2f, cam.transform.position.z, 3);
	}

	[Fact]
	public void TheShopScrollerShowsOnePageOfItemsAtATimeAndOnlyTheArrowsThatLeadSomewhere()
	{
		// Saves a stock of 7 for the fireball type, which the last item must show.
		PlayerPrefs.SetInt(ProjectileType.pjt_Fireball.ToString(), 7);
		Transform[] spots = { New<Transform>("spot 1"), New<Transform>("spot 2") };
		spots[0].localPosition = Vector3.right;
		spots[1].localPosition = new Vector3(2f, 0f, 0f);
		SpriteText shared = New<SpriteText>("label"), stock = New<SpriteText>("stock");
		// Five items on two spots give pages {0, 1}, {2, 3} and {4}; an item off the page sits at
		// (0, -20, 0), which shown filters out.
		GameObject[] items = Enumerable.Range(0, 5).Select(i => Make<scrShopAmmo>("ammo " + i, a =>
		{
			a.type = i == 4 ? ProjectileType.pjt_Fireball : ProjectileType.pjt_Standard;
			a.labelAddCount = a.labelCoinCost = shared;
			a.labelStockpile = i == 4 ? stock : shared;
		}).gameObject).ToArray();
		UIButton forward = New<UIButton>("forward"), back = New<UIButton>("back");
		scrShopScroller scroller = Make<scrShopScroller>("scroller", s => { s.items = items; s.locations = spots; s.buttonForward = forward; s.buttonBackward = back; });
		Func<int[]> shown = () => Enumerable.Range(0, 5).Where(i => items[i].transform.localPosition != new Vector3(0f, -20f, 0f)).ToArray();
		Engine.Step();
		Assert.Equal(new[] { 0, 1 }, shown());
		Assert.True(Hidden(back) && !Hidden(forward));
		// The stock label is cleared, so reading "7" afterwards shows the scroll refreshed it from
		// the saved count.
		stock.Text = "";
		// Two forward scrolls reach the last page, where item 4 takes the first spot and the
		// forward arrow hides; one scroll back shows the middle page with both arrows.
		scroller.ScrollForward();
		scroller.ScrollForward();
		Assert.Equal(new[] { 4 }, shown());
		Assert.Equal(Vector3.right, items[4].transform.localPosition);
		Assert.Equal("7", stock.Text);
		Assert.True(Hidden(forward) && !Hidden(back));
		scroller.ScrollBackward();
		Assert.Equal(new[] { 2, 3 }, shown());
		Assert.False(Hidden(forward) || Hidden(back));
	}

	static UIPanel Page(UIPanelManager pages, string name)
	{
		UIPanel p = New<UIPanel>(name);
		p.transform.parent = pages.transform;
		return p;
	}

	[Fact]
	public void OpeningTheShopShowsOnlyItsFirstPageWithItsTabOnAndHideShopClosesEveryPage()
	{
		UIPanelManager pages = New<UIPanelManager>("shop pages");
		UIPanel ammo = Page(pages, "Ammo"), coins = Page(pages, "Coins");
		// Coins is brought in first, so the shop has to move the manager to the ammo page and
		// switch coins off.
		pages.BringIn(coins);
		UIPanelTab ammoTab = New<UIPanelTab>("ammo tab"), coinsTab = New<UIPanelTab>("coins tab");
		scrInitShopfront shop = Make<scrInitShopfront>("shop", s => { s.panelManager = pages; s.bringin = ammo; s.tabButton = ammoTab; });
		// These checks run straight after Make, with no step: the ammo page is current and active
		// and its tab's Value is true.
		Assert.Same(ammo, pages.CurrentPanel);
		Assert.True(ammo.gameObject.active && ammoTab.Value);
		Assert.False(coins.gameObject.active);
		shop.HideShop();
		Assert.False(ammo.gameObject.active);
		// a page that turns its own tab on when it opens brings itself in through that tab
		coinsTab.panelManager = pages;
		coinsTab.panel = coins;
		coins.gameObject.AddComponent<scrActivateTab>().tabButton = coinsTab;
		// Activating the coins page turns its own tab on and makes it the manager's current panel.
		coins.gameObject.SetActiveRecursively(true);
		Assert.True(coinsTab.Value);
		Assert.Same(coins, pages.CurrentPanel);
	}

	[Fact]
	public void AModelUpgradeShowsTheNextModelAndItsCostUntilTheLastWhichHasNoCostAndNoFurtherUpgrade()
	{
		Make<scrShopFramework>("shop");
		// 400 coins pay for the first two models: 400 - 100 - 250 = 50 left, and the model level
		// saved for the crossbow is 2.
		PlayerPrefs.SetInt(scrShopFramework.coinsAvailable, 400);
		PackedSprite[] models = News<PackedSprite>("model", 3);
		SpriteText cost = New<SpriteText>("cost"), name = New<SpriteText>("name");
		PackedSprite coin = New<PackedSprite>("coin");
		scrShopWeaponModelUpgrade upgrade = Make<scrShopWeaponModelUpgrade>("crossbow", u =>
		{
			u.weaponType = WeaponType.wpn_Crossbow;
			u.coinCost = new[] { 100, 250, 0 };
			u.upgradeNameTags = u.upgradeDescriptionTags = new[] { "MODEL_1", "MODEL_2", "MODEL_3" };
			u.modelImages = models;
			u.lblDescription = New<SpriteText>("description");
			u.labelCoinCost = cost;
			u.labelName = name;
			u.coinImage = coin;
		});
		Engine.Step();
		Assert.Equal("100", cost.Text);
		Assert.Equal(Vector3.one, models[0].transform.localScale);
		for (int press = 0; press < 3; press++) upgrade.SendMessage("UpgradeWeapon");   // the third finds no model left
		Assert.Equal(50, PlayerPrefs.GetInt(scrShopFramework.coinsAvailable));
		Assert.Equal(2, PlayerPrefs.GetInt("weapons." + WeaponType.wpn_Crossbow + "." + WeaponUpgradeType.wut_Model));
		// Only the last model image is scaled to one. With no further upgrade, the cost label is
		// empty and the coin icon is scaled to zero, while the name shows the last tag.
		Assert.Equal(new[] { Vector3.zero, Vector3.zero, Vector3.one }, Array.ConvertAll(models, m => m.transform.localScale));
		Assert.Equal("MODEL_3", name.Text);
		Assert.Equal("", cost.Text);
		Assert.Equal(Vector3.zero, coin.transform.localScale);
		Assert.Empty(Engine.errors);
	}

	[Fact]
	public void EachTimeTheLoadingScreenOpensItShowsTheNextHintAlone()
	{
		scrHintRotator loading = Make<scrHintRotator>("loading", h =>
		{
			h.englishHints = News<SpriteText>("hint", 3);
			foreach (SpriteText hint in h.englishHints) hint.transform.parent = h.transform;
		});
		GameObject[] hints = Array.ConvertAll(loading.englishHints, h => h.gameObject);
		// Each time the loading object becomes active, it shows the next hint alone, wrapping from
		// 2 back to 0; the first showing is already index 1.
		foreach (int next in new[] { 1, 2, 0 })
		{
			Engine.Step();
			Assert.Equal(Enumerable.Range(0, 3).Select(i => i == next).ToArray(), Active(hints));
			loading.gameObject.SetActiveRecursively(false);
			loading.gameObject.SetActiveRecursively(true);
		}
	}

	[Fact]
	public void APiecesHealthBarStaysAsItIsWhileFullAndShowsTheLivesLeftOnceHit()
	{
		Make<scrTimeKeeper>("keeper");
		UIProgressBar bar = New<UIProgressBar>("bar");
		bar.Hide(true);
		SpriteText value = New<SpriteText>("value");
		// With rangeMax and initValue at 4, a full bar stays hidden at 1. One hit takes lives from
		// 4 to 3, shown as 0.75 and "3/4".
		scrGui_BarGraph health = Make<scrGui_BarGraph>("health", g => { g.guiBar = bar; g.valueLabel = value; g.rangeMax = g.initValue = 4f; });
		health.Detailed = true;
		scrCrumble3 piece = Make<scrCrumble3>("piece", c => { c.lives = 4; c.healthBar = health; c.lodThis = c.lodCrumble = c.lodCrumbleDebris = new GameObject[0]; });
		Engine.Step(40);
		Assert.True(Hidden(bar));
		Assert.Equal(1f, bar.Value);
		piece.doCollision(10f, null, null, PowerUpType.pu_None);
		Assert.False(Hidden(bar));
		Assert.Equal(0.75f, bar.Value);
		Assert.Equal("3/4", value.Text);
	}

	[Fact]
	public void ALinkOpensInTheGamesWebViewOnAndroidUnlessItIsMarkedNative()
	{
		Make<scrGoUrl>("site", u => u.wwwUrl = "http://example.com/").SendMessage("DoButtonPress");
		Make<scrGoUrl>("store", u => { u.wwwUrl = "market://details?id=x"; u.native = true; }).SendMessage("DoButtonPress");
		// Both presses log at once: the plain link goes to the game's web view with a title, and
		// the native one goes through OpenURL.
		Assert.Equal(new[] { "Web view: Example Games http://example.com/", "OpenURL: market://details?id=x" }, log);
	}

	// ---- effects ----
	[Fact]
	public void OnATegraOneLightningStrikeShowsAtATimeForFiveSecondsWhileOtherChipsLeaveTheSkyAlone()
	{
		Make<scrTimeKeeper>("keeper");
		GameObject[] plain = { new GameObject("bolt"), new GameObject("bolt") };
		// Made before any override is saved, this controller leaves its bolts untouched, as the
		// last check confirms.
		Make<scrLightningController>("plain sky", l => l.lightning = plain);
		Engine.Step();
		// Saving tegraOverride before the second controller is made switches every bolt off at
		// first. One bolt appears within baseSpawnTime, 2 s, exactly one shows at a time, and that
		// bolt is gone 5 s later.
		PlayerPrefs.SetInt("tegraOverride", 1);
		GameObject[] bolts = { new GameObject("bolt"), new GameObject("bolt"), new GameObject("bolt") };
		Make<scrLightningController>("stormy sky", l => { l.lightning = bolts; l.baseSpawnTime = 2f; });
		Engine.Step();
		Assert.DoesNotContain(true, Active(bolts));
		SecondsUntil(() => Active(bolts).Contains(true), 2f);
		Assert.Single(Active(bolts), true);
		Assert.InRange(SecondsUntil(() => !Active(bolts).Contains(true), 6f), 4.95f, 5.05f);
		Assert.Equal(new[] { true, true }, Active(plain));
	}

	[Fact]
	public void ATorchTurnsToDragonFireAfterAPauseAndBackAgain()
	{
		ParticleEmitter normal = New<ParticleEmitter>("fire"), dragon = New<ParticleEmitter>("dragon fire");
		dragon.emit = false;
		Make<scrDragonFireController>("torch", t => { t.normalFire = normal; t.dragonFire = dragon; t.normalLength = 2f; t.changeOverDelay = 0.5f; t.dragonLength = 3f; });
		Assert.InRange(SecondsUntil(() => !normal.emit, 13f), 1.95f, 12.05f);   // its length and a random 0 to 10 s
		// After normal fire stops, dragon fire starts once changeOverDelay of 0.5 s has passed and
		// runs for dragonLength, 3 s. Normal fire returns after another 0.5 s, with dragon fire
		// off again.
		Assert.InRange(SecondsUntil(() => dragon.emit, 1f), 0.45f, 0.55f);
		Assert.InRange(SecondsUntil(() => !dragon.emit, 4f), 2.95f, 3.05f);
		Assert.InRange(SecondsUntil(() => normal.emit, 1f), 0.45f, 0.55f);
		Assert.False(dragon.emit);
	}

	[Fact]
	public void EmittedDebrisIsReplayedAsPooledMeshesThatVanishWhenItsLifeRunsOutOnTheGameClock()
	{
		scrTimeKeeper tk = Make<scrTimeKeeper>("keeper");
		GameObject rock = new GameObject("rock", typeof(MeshRenderer), typeof(Rigidbody));
		rock.rigidbody.useGravity = false;
		ParticleEmitter emitter = null;
		scrMeshParticleRenderer debris = Make<scrMeshParticleRenderer>("debris", m =>
		{
			emitter = m.gameObject.AddComponent<ParticleEmitter>();
			emitter.emit = false;
			m.mesh = rock;
			m.poolCount = 2;
			m.transform.position = new Vector3(1f, 2f, 3f);
		});
		Engine.Step();
		emitter.Emit(3);   // one more than the pool: the oldest mesh is taken again
		Engine.Step();
		// The renderer takes the emitted particles over, leaving the emitter with none, and keeps
		// exactly poolCount meshes, all at the renderer's position, since gravity is off on the
		// template.
		Assert.Equal(0, emitter.particleCount);
		GameObject[] meshes = Array.ConvertAll(debris.GetComponentsInChildren<Rigidbody>(true), r => r.gameObject);
		Assert.Equal(2, meshes.Length);
		Assert.All(meshes, m => Assert.Equal(debris.transform.position, m.transform.position));
		// While the game clock is paused, four seconds' worth of frames must leave both meshes up.
		tk.Pause(true);
		Engine.Step(Mathf.CeilToInt(4f / Engine.frameStep));
		Assert.Equal(new[] { true, true }, Active(meshes));
		tk.Pause(true);
		// Once the clock runs again, the meshes vanish about minEnergy seconds later, within the
		// tolerance given.
		Assert.InRange(SecondsUntil(() => !Active(meshes).Contains(true), 4f), emitter.minEnergy - 0.05f, emitter.minEnergy + 0.01f);
	}
}
