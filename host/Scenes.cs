// The scenes the game loads, as the project's scene files would give them: only the objects and field values
// that the code looks up or reads (blank placeholders, no art). Build index = order of registration.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Simulation;

/// <summary>
/// Builds each scene in code: Launch registers a builder per scene name, and each builder creates
/// the objects and wires the fields the game scripts read, using the small helpers at the end of
/// the class.
/// </summary>
public static class Scenes
{
	/// <summary>
	/// Valley is the sceneToLoad of both levels; Root is the path of the panel manager BuildMenu
	/// makes, so Root + "Main Menu/Play" names the main menu's Play button.
	/// </summary>
	public const string Menu = "scMainMenu", Blank = "blankScene", Valley = "scValley";
	public const string Root = "/Persistent/prefabMainMenu/Menu Panel manager/";
	/// <summary>
	/// One constant serves both the catapult's layer and the touch controller's pickerLayer, so the
	/// two stay equal.
	/// </summary>
	const int PickerLayer = 9;
	/// <summary>
	/// Six star sprite names, built under "player/" on the score panel and under "description/" on
	/// each level button, exactly as spelled, case included.
	/// </summary>
	static readonly string[] Stars = { "starSprite1", "starSprite2", "starSprite3", "starSprite1Empty", "starSprite2Empty", "starSprite3empty" };

	/// <summary>Registers the scenes and the projectile prefab, then loads the first scene.</summary>
	public static void Launch()
	{
		Engine.RegisterScene(Menu, BuildMenu);
		Engine.RegisterScene(Blank, () => { });
		Engine.RegisterScene(Valley, BuildValley);
		// The stone prefab goes in before the first scene loads because BuildMenu's inventory
		// slots load it from Resources by the same "Projectiles/Stone" name.
		Engine.Build(() => Engine.AddResource("Projectiles/Stone", StonePrefab()));
		// All three builders are registered before the first load request, so Menu already has its
		// builder.
		Application.LoadLevel(Menu);
		Engine.LoadNow();
	}

	// ---- the levels: one campaign of two, both in scValley ----
	static GameLevelData Practice()
	{
		return Level("Layout Practice", "Practice Range", "Knock down the target across the valley.",
			"Touch the catapult, drag back to aim and let go to fire.");
	}
	static GameLevelData Keep()
	{
		return Level("Layout Keep", "The Far Keep", "The keep's target stands further off: pull harder.");
	}
	/// <summary>
	/// The params pages become descriptionTags; everything else is the same for both levels: 3
	/// starting shots, one "target" to destroy, and goals of 20 time, 100 accuracy and 200 score.
	/// Each call makes a new GameLevelData, so the game manager's default level and the Practice
	/// button hold two separate objects with equal values.
	/// </summary>
	static GameLevelData Level(string layout, string name, params string[] pages)
	{
		// tags with no text in the string table show as themselves
		return Engine.Serialized(new GameLevelData {
			sceneToLoad = Valley, levelToEnable = layout, levelNameTag = name, startAmmo = 3, destroyPrefixTag = "Destroyed",
			destroyMiscNameTag = "targets", destroyMiscName = "target", destroyMiscCount = 1, descriptionTags = pages,
			timeGoal = 20f, accuracyGoal = 100f, scoreGoal = 200 });
	}

	// ---- scMainMenu: the persistent root ----
	static void BuildMenu()
	{
		// With no parent and no position, Persistent sits at the origin, and everything the menu
		// builds hangs under it.
		Transform root = Obj("Persistent").transform;
		// The time keeper, async level manager and key handler share one object, and the key
		// handler's back target is this time keeper.
		scrTimeKeeper sTK = Add<scrTimeKeeper>(Obj("TimeKeeper", root));
		Add<scrGameLevelAsyncManager>(sTK.gameObject);
		// the Android back and menu keys pause the game; pressed again while paused, they ask to quit
		Add<scrAndroidKeyHandler>(sTK.gameObject, k => { k.backScript = sTK; k.backFunctionName = "Pause"; k.backSound = Add<AudioSource>(sTK.gameObject); });

		GameObject audio = Obj("Audio", root);
		scrAudioMute sfx = Sfx(audio);
		Add<scrAudioSequencer>(audio, a => a.mm = Add<LevelMusicManager>(audio));
		// Three voices, one per VoiceOverRace member in order, all playing through the menu's own
		// sfx.
		Add<scrVoiceOverManager>(audio, v => v.voices = new[] { Voice(sfx), Voice(sfx), Voice(sfx) });

		// the menu's camera plays its intro flight until a level's game camera takes over
		GameObject cam = Obj("Main Camera", root, 0f, 30f, -60f);
		cam.transform.LookAt(Vector3.zero);
		Animation intro = Add<Animation>(cam, a => a.clip = new AnimationClip("intro", 10f));
		Add<Camera>(cam);
		Transform look = Obj("Camera Target", root).transform;
		Add<scrOrbitCameraController>(Obj("Orbit Camera", root), o => { o.gameCamera = cam.camera; o.target = look; o.camClips = new[] { intro }; });
		// The touch controller works through the same main camera, on PickerLayer.
		Add<scrPathDrawManagerOld>(Obj("Touch Control", root), p => { p.mainCamera = cam; p.pickerLayer = PickerLayer; });
		Add<scrParticleEffectManager>(Obj("Effects", root), p => p.buildPool = false);
		GameObject shop = Obj("Shop", root);
		Add<scrShopFramework>(shop, s => s.coinLabel = Label(shop.transform, "coins"));
		GameObject blocking = Obj("Blocking Screen", root);
		// Switched off here, then handed to the game manager as its blocking screen.
		blocking.active = false;

		// The game manager sits directly under Persistent, while the menu panels go under
		// prefabMainMenu, matching the Root path.
		GameObject menu = Obj("prefabMainMenu", root);
		scrGameSetup sGS = Add<scrGameSetup>(menu);
		scrGameManager gm = Add<scrGameManager>(Obj("GameManager", root), g => { g.defaultGameLevelToLoad = Practice(); g.blockingScreen = blocking; });
		Transform m = menu.transform;
		UIPanelManager panels = Add<UIPanelManager>(Obj("Menu Panel manager", m));
		Transform pm = panels.transform;
		// One UIPanelManager serves both the game manager and the game setup.
		gm.m_SinglePlayerPanelManager = sGS.panelManager = panels;
		gm.dialog = Popup(m);

		// main menu, player menu, campaign choice and the campaign's level list
		sGS.mainMenu = Panel(pm, "Main Menu");
		Button(sGS.mainMenu.transform, "Play", sGS, "PressPlay");
		sGS.playerMenuIpad = Panel(pm, "Player Menu");
		Button(sGS.playerMenuIpad.transform, "Single Player", gm, "PlaySinglePlayer");
		UIPanel campaigns = Panel(pm, "CampaignSelectMenu");
		Button(campaigns.transform, "Choose", sGS, "ChooseCampaign");
		UIPanel levelSelect = Panel(pm, "Valley Levels");
		Button(levelSelect.transform, "Play", sGS, "DoGameSetupSingle");
		UIScrollList levels = Add<UIScrollList>(Obj("Levels", levelSelect.transform));
		// Keep is built before Practice because Practice's nextLevel must point at it; Keep's
		// nextLevel is null, so it ends the chain.
		scrGameLevelData keep = LevelButton(levels.transform, "Keep", Keep(), null);
		scrGameLevelData practice = LevelButton(levels.transform, "Practice", Practice(), keep);
		// Listed in play order, Practice then Keep, although built the other way round.
		levels.sceneItems = new[] { practice.gameObject, keep.gameObject };
		sGS.campaignList = Add<UIScrollList>(Obj("Campaigns", campaigns.transform));
		GameObject valley = Obj("Valley Campaign", sGS.campaignList.transform);
		// The set action runs right after the component is added, so the button, labels and
		// sprites made inside it land on the campaign object or its children.
		Add<scrCampaignData>(valley, c => {
			c.button = Add<UIButton>(valley);
			c.lockSprite = Sprite(valley.transform, "lock");
			c.buyText = Label(valley.transform, "price");
			c.pnlLevelSelect = levelSelect;
			c.levels = new[] { practice, keep };
			Label(valley.transform, "description/highscore");
			Label(valley.transform, "description/starCount");
		});
		sGS.campaignList.sceneItems = new[] { valley };

		// in-game HUD and the score screen, found by path
		UIPanel inGame = Panel(pm, "InGameMenu");
		// Same name as the player tower's inGamePanelName in Layout.
		Transform hud = Obj("pSingle", inGame.transform).transform;
		Label(hud, "p1-chain multi");
		Label(hud, "p1-shots");
		// The score label's object also carries the score scroller.
		Add<scrScoreScroller>(Label(hud, "p1-score").gameObject);
		Obj("p1", inGame.transform);
		Obj("p2", inGame.transform);
		Button(inGame.transform, "Quit", sGS, "QuitLevel");
		Panel(pm, "VictorySplashRight");
		sGS.scoreSingle = ScorePanel(pm, sGS);
		GameObject victory = Obj("Victory", m);
		scrPanelControl showScore = Add<scrPanelControl>(victory, p => { p.bringin = new[] { panels }; p.panels = new[] { sGS.scoreSingle }; });
		// The victory sequence holds one panel control, whose panel is the single-player score
		// panel, with one delay of 2.
		sGS.victorySequences = new[] { Add<scrPanelControlSequencer>(victory, s => { s.panelControls = new[] { showScore }; s.delays = new[] { 2f }; }) };

		// level description pages, loading screen, race choice, inventories and ammo displays
		sGS.levelDescripManager = Add<UIPanelManager>(Obj("Description Panel manager", m));
		sGS.levelDescripPanel = Panel(sGS.levelDescripManager.transform, "Level Description");
		Transform d = sGS.levelDescripPanel.transform;
		sGS.levelTitleLabel = Label(d, "title");
		sGS.levelDescripLabel = Label(d, "text");
		// levelButton is the "label" text under the Next button, not the button itself.
		sGS.levelButton = Label(Button(d, "Next", sGS, "NextLevelDescription").transform, "label");
		sGS.loadingScreen = Obj("Loading", m);
		sGS.loadingScreen.active = false;
		// Three race states, in the same order as the VoiceOverRace members.
		sGS.raceToggles = new[] { Add<UIStateToggleBtn>(Obj("Race", m), t => t.states = new[] { "Knight", "Samurai", "Viking" }) };
		sGS.inventorySingle = Inventory(m, "Inventory Single");
		sGS.inventoryDoubleLeft = Inventory(m, "Inventory Left");
		sGS.inventoryDoubleRight = Inventory(m, "Inventory Right");
		sGS.powerUpDisplaysSingle = Obj("PowerUps Single", m);
		GameObject standard = Obj("Standard", sGS.powerUpDisplaysSingle.transform);
		Add<PackedSprite>(standard);
		Add<scrPowerUpDisplay>(standard, p => p.lblAmmo = Label(standard.transform, "ammo"));
		sGS.powerUpDisplaysDoubleRight = Obj("PowerUps Right", m);
		// panels wait switched off (with everything on them) until brought in
		foreach (UIPanel p in menu.GetComponentsInChildren<UIPanel>(true)) p.gameObject.SetActiveRecursively(false);
		// Brought in after the switch-off pass; the other order would leave the main menu switched
		// off as well.
		panels.BringIn(sGS.mainMenu);
	}

	static scrPopupDialog Popup(Transform parent)
	{
		GameObject popup = Obj("Popup", parent);
		GameObject dialog = Obj("dialog", popup.transform);
		// The Okay button calls PressYes, the same method as Yes.
		return Add<scrPopupDialog>(popup, p => {
			p.dialog = dialog;
			p.sptTitle = Label(dialog.transform, "title");
			p.sptBody = Label(dialog.transform, "body");
			p.btnYes = Button(dialog.transform, "Yes", p, "PressYes");
			p.btnNo = Button(dialog.transform, "No", p, "PressNo");
			p.btnOkay = Button(dialog.transform, "Okay", p, "PressYes");
			p.fullBlocker = Obj("fullBlocker", dialog.transform);
			p.halfBlocker = Obj("halfBlocker", dialog.transform);
		});
	}

	static UIPanel ScorePanel(Transform parent, scrGameSetup sGS)
	{
		UIPanel score = Panel(parent, "Score Single");
		Transform s = score.transform;
		Button(s, "btnNext", sGS, "DoNextGame");
		Button(s, "btnMenu", sGS, "LevelDone");
		Label(s, "Headings/aimassist");
		// At splits each path on '/', so "player/player 1 time bonus" gives a child "player"
		// holding a child named "player 1 time bonus"; twelve labels in all.
		foreach (string l in new[] { "score", "accuracy", "accuracy bonus", "time", "time bonus", "total", "highscore", "aim multiplier",
			"coin amount", "score target", "accuracy target", "time target" })
			Label(s, "player/player 1 " + l);
		// The stars go under the same "player" child, which At finds by name instead of making a
		// second one.
		foreach (string star in Stars) Sprite(s, "player/" + star);
		return score;
	}

	static scrGameLevelData LevelButton(Transform parent, string name, GameLevelData data, scrGameLevelData next)
	{
		GameObject go = Obj(name, parent);
		Label(go.transform, "description/highscore");
		foreach (string star in Stars) Sprite(go.transform, "description/" + star);
		// The level button's own object carries the UIButton handed over as imageSprite, beside
		// its lock sprite child.
		return Add<scrGameLevelData>(go, l => {
			l.gameData = data;
			l.nextLevel = next;
			l.lockSprite = Sprite(go.transform, "lock");
			l.imageSprite = Add<UIButton>(go);
		});
	}

	// the standard shot and the fireball slot (its count comes from the saved ammo)
	static scrProjectileInventory Inventory(Transform parent, string name)
	{
		GameObject go = Obj(name, parent);
		return Add<scrProjectileInventory>(go, inv => {
			// Two slots, standard and fireball, each a child named by its enum value, e.g.
			// "pjt_Fireball".
			inv.projectiles = new[] { Slot(go.transform, ProjectileType.pjt_Standard), Slot(go.transform, ProjectileType.pjt_Fireball) };
			inv.inventoryShow = Add<scrPanelControl>(Obj("show", go.transform));
			inv.inventoryHide = Add<scrPanelControl>(Obj("hide", go.transform));
		});
	}
	static InventorySlot Slot(Transform parent, ProjectileType type)
	{
		Transform t = Obj(type.ToString(), parent).transform;
		// Both slot types load the same stone prefab; saveable is false only for the standard
		// shot.
		return Engine.Serialized(new InventorySlot {
			type = type, button = Add<UIButton>(t.gameObject), icon = Sprite(t, "icon"), countText = Label(t, "count"),
			resourcesProjectilePrefab = (GameObject)Resources.Load("Projectiles/Stone", typeof(GameObject)), saveable = type != ProjectileType.pjt_Standard });
	}

	static scrAudioMute Sfx(GameObject go)
	{
		return Add<scrAudioMute>(go, a => {
			// Two sources, and four clips with four matching volumes of 1.
			a.sources = new[] { Add<AudioSource>(go), Add<AudioSource>(go) };
			a.clips = new[] { new AudioClip(), new AudioClip(), new AudioClip(), new AudioClip() };
			a.volumes = new[] { 1f, 1f, 1f, 1f };
		});
	}
	// no voice lines: every type counts 0 clips
	static VoiceOverData Voice(scrAudioMute sfx)
	{
		// One count per VoiceOverType member, eight zeros, so the length follows the enum.
		return new VoiceOverData { voice = sfx, counts = new int[Enum.GetValues(typeof(VoiceOverType)).Length] };
	}

	// ---- the projectile, loaded from Resources by name ----
	static GameObject StonePrefab()
	{
		// Made at the origin and switched off; DontDestroyOnLoad keeps it through scene loads, so
		// the object registered as a resource outlives the menu scene.
		GameObject go = Obj("Stone");
		Add<Rigidbody>(go);
		Add<SphereCollider>(go);
		Add<scrBullet>(go);
		go.active = false;
		UnityEngine.Object.DontDestroyOnLoad(go);
		return go;
	}

	// ---- scValley: two layouts, each a player's catapult tower facing an enemy keep with one target ----
	static void BuildValley()
	{
		// Centred at y -1 with a box 2 high, so its top face lies at y 0, where towers and targets
		// stand.
		GameObject ground = Obj("Ground", null, 0f, -1f, 0f);
		ground.layer = LayerMask.NameToLayer("ground");
		Add<BoxCollider>(ground, b => b.size = new Vector3(1000f, 2f, 1000f));
		GameObject effects = Obj("Level Sounds");
		scrAudioMute sfx = Sfx(effects);
		Add<ProjectileLoadHelper>(effects, p => p.m_ProjectileAudioMute = sfx);
		// Each layout name matches a level's levelToEnable; the second layout sits 200 along x,
		// far from the first, and its keep stands 52 instead of 44 away along z.
		Layout("Layout Practice", 0f, 44f, sfx);
		Layout("Layout Keep", 200f, 52f, sfx);
	}

	static void Layout(string name, float x, float range, scrAudioMute sfx)
	{
		// The layout root sits at the origin and its children take explicit positions, so x shifts
		// the whole layout.
		Transform layout = Obj(name).transform;
		// Camera at (x, 15, -30) facing (x, 0, 15), the same point as the Look object used as
		// pause target.
		GameObject cam = Obj("Camera", layout, x, 15f, -30f);
		cam.transform.LookAt(new Vector3(x, 0f, 15f));
		Add<Camera>(cam);
		Transform look = Obj("Look", layout, x, 0f, 15f).transform;

		scrTowerBehaviour player = Tower(layout, "Player Tower", x, 0f);
		player.inGamePanelName = "pSingle";
		player.endAmmoOut = true;
		// floater gets no position, so it takes common's position, which is the tower's.
		GameObject floater = Obj("floater", player.common.transform);
		GameObject text = Obj("score floater", floater.transform);
		text.active = false;
		player.floater = Add<scrSpriteTextFloater>(floater, f => f.textTemplate = Add<SpriteText>(text));
		Catapult(player.common.transform, sfx);

		// The keep stands range along z from the player tower, e.g. (0, 0, 44) in the practice
		// layout.
		scrTowerBehaviour keep = Tower(layout, "Enemy Keep", x, range);
		keep.cannotWin = true;
		// Centred 2 up, so the 4-unit box rests on the ground's top at y 0; its tag equals the
		// levels' destroyMiscName.
		GameObject target = Obj("target", keep.layouts[0].transform, x, 2f, range);
		target.tag = "target";
		Add<BoxCollider>(target, b => b.size = new Vector3(4f, 4f, 4f));
		Add<scrCrumble3>(target);

		Add<scrGameLevelLayout>(layout.gameObject, l => { l.teams = new[] { player, keep }; l.cameras = new[] { cam.camera }; l.pauseTargets = new[] { look }; });
		// towers wait switched off until the layout is activated
		player.gameObject.SetActiveRecursively(false);
		keep.gameObject.SetActiveRecursively(false);
	}

	static scrTowerBehaviour Tower(Transform parent, string name, float x, float z)
	{
		GameObject go = Obj(name, parent, x, 0f, z);
		// common and layout are children at the tower's own position.
		return Add<scrTowerBehaviour>(go, t => { t.common = Obj("common", go.transform); t.layouts = new[] { Obj("layout", go.transform) }; });
	}

	// touched on its own collider (the picker layer), aimed by dragging back from it
	static void Catapult(Transform parent, scrAudioMute sfx)
	{
		GameObject go = Obj("Catapult", parent);
		go.layer = PickerLayer;
		Add<BoxCollider>(go, b => b.size = new Vector3(3f, 2f, 3f));
		scrPathDrawReceiverOld pdr = Add<scrPathDrawReceiverOld>(go);
		GameObject model = Obj("model", go.transform);
		Add<Animation>(model, a => { a.AddClip(new AnimationClip("load", 1f), "load"); a.AddClip(new AnimationClip("fire", 0.5f), "fire"); });
		Add<scrCatapultBehaviour>(go, c => {
			c.pdr = pdr;
			c.soundFx = sfx;
			c.upgradeWeaponObjects = new[] { model };
			// arrowMat and readyMat receive the objects holding the MeshRenderers, not the
			// renderers.
			c.arrowMat = Add<MeshRenderer>(Obj("arrow", go.transform)).gameObject;
			c.readyMat = Add<MeshRenderer>(Obj("ready", go.transform)).gameObject;
			c.aimGuide = Add<LineRenderer>(Obj("aim guide", go.transform));
		});
	}

	// ---- building blocks ----
	/// <summary>A new object under parent, at its parent's position unless placed.</summary>
	static GameObject Obj(string name, Transform parent = null, float x = float.NaN, float y = 0f, float z = 0f)
	{
		GameObject go = new GameObject(name);
		go.transform.parent = parent;
		// NaN for x means no position was given, and then y and z are ignored: Obj("Look", layout,
		// x, 0f, 15f) is placed, Obj("floater", common) takes common's position, and a parentless
		// unplaced object lands at the origin.
		go.transform.position = !float.IsNaN(x) ? new Vector3(x, y, z) : parent != null ? parent.position : Vector3.zero;
		return go;
	}

	/// <summary>A child at path (made as needed) holding a T.</summary>
	static T At<T>(Transform parent, string path) where T : Component
	{
		Transform t = parent;
		// Each part is found by name under the current transform or created there, so repeated
		// paths reuse earlier children.
		foreach (string part in path.Split('/')) t = t.Find(part) ?? Obj(part, t).transform;
		// A new T is added on every call, even when the child already existed.
		return Add<T>(t.gameObject);
	}
	static SpriteText Label(Transform parent, string path) { return At<SpriteText>(parent, path); }
	static PackedSprite Sprite(Transform parent, string path) { return At<PackedSprite>(parent, path); }

	static UIPanel Panel(Transform parent, string name)
	{
		return Add<UIPanel>(Obj(name, parent), u => u.deactivateAllOnDismiss = true);
	}
	/// <summary>A button that calls method on target when pressed.</summary>
	static UIButton Button(Transform parent, string name, MonoBehaviour target, string method)
	{
		return Add<UIButton>(Obj(name, parent), b => { b.scriptWithMethodToInvoke = target; b.methodToInvoke = method; });
	}

	static T Add<T>(GameObject go, Action<T> set = null) where T : Component
	{
		T c = go.AddComponent<T>();
		// set runs before Add returns, so anything it builds is wired in before the caller sees
		// the component.
		if (set != null) set(c);
		return c;
	}
}
