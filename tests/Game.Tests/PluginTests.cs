/*
 * Tests for game components run inside a simulated engine. Each test builds objects with Make,
 * setting their fields in a callback, and advances frames with Engine.Step. It then fires plugin
 * events (store purchases, Android alert answers, Game Center turn-based calls) or presses
 * buttons, and checks PlayerPrefs, the current panel, labels, camera position and the shared log
 * lines. scrShopFramework.m_IAPType is static, so its value outlives the test that sets it.
 */
using System;
using System.Text;
using UnityEngine;
using UnityEngine.Simulation;
using Xunit;

public class PluginTests : Sim
{
	[Fact]
	public void CoinPackIsCreditedOnceAndOnlyWhenTheStoreReportsThePurchase()
	{
		// The Android market setting is what makes the purchase request show up as a "Google Play"
		// line in the log below.
		scrShopFramework.m_IAPType = scrShopFramework.IAPType.AndroidMarketIAP;
		SpriteText label = Make<SpriteText>("coinLabel");
		Make<scrShopFramework>("shop", s => s.coinLabel = label);
		Make<UIButton>("btnPack1", b => { b.scriptWithMethodToInvoke = b.gameObject.AddComponent<scrShopBuyCoins>(); b.methodToInvoke = "BuyCoinPack"; });
		// One frame runs before the press so the newly made components have been stepped once.
		Engine.Step();
		Assert.True(GameObject.Find("btnPack1").GetComponent<UIButton>().Press());
		Engine.Step(30);
		string request = Assert.Single(log, l => l.StartsWith("Google Play: purchase of ") && l.EndsWith(".coinpack.01 requested"));
		// The pack identifier is the fifth space-separated word: "Google Play: purchase of X
		// requested" splits into Google, Play:, purchase, of, X, requested, so index 4 gives X.
		string sku = request.Split(' ')[4];
		// A request alone credits nothing; coins arrive only when the store reports success.
		Assert.Equal(0, PlayerPrefs.GetInt(scrShopFramework.coinsAvailable));
		Assert.True(IABAndroidManager.RaisePurchaseSucceeded(sku));
		// A second report for the same sku is refused, and the balance below stays at 100000,
		// which proves the pack is credited only once.
		Assert.False(IABAndroidManager.RaisePurchaseSucceeded(sku));
		Assert.Equal(100000, PlayerPrefs.GetInt(scrShopFramework.coinsAvailable));
		// The label shows the balance with thousands separators, so 100000 becomes "100,000".
		Assert.Equal("100,000", label.Text);
	}

	[Fact]
	public void ShortOfCoinsTheAlertsYesBringsInTheCoinPanel()
	{
		UIPanelManager front = Make<UIPanelManager>("shopFront");
		UIPanel coins = Make<UIPanel>("coinPanel", p => p.transform.parent = front.transform);
		scrShopFramework shop = Make<scrShopFramework>("shop", s => { s.shopFront = front; s.coinPanel = coins; });
		Engine.Step();
		// No coins have been saved, so spending 500 fails and raises the alert answered below.
		Assert.False(shop.UseCoins(500));
		// Any answer other than "Yes" is rejected and leaves the panel unchanged.
		Assert.False(EtceteraAndroidManager.Answer("Maybe"));
		Assert.True(EtceteraAndroidManager.Answer("Yes"));
		// Three frames let the panel transition finish before the current panel is checked.
		Engine.Step(3);
		Assert.Same(coins, front.CurrentPanel);
		Assert.Contains("Panel: coinPanel", log);
	}

	[Fact]
	public void MenuButtonRunsThePanelControlItNamesUnlessDisabled()
	{
		UIPanelManager menu = Make<UIPanelManager>("menu");
		UIPanel main = Make<UIPanel>("main"), options = Make<UIPanel>("options");
		// Bringing in main first gives the control a panel to dismiss, which the log check at the
		// end relies on.
		menu.BringIn(main);
		// Empty arrays rather than null are given for dismiss and children.
		scrPanelControl control = Make<scrPanelControl>("toOptions", c => { c.dismiss = new UIPanelManager[0]; c.bringin = new[] { menu }; c.panels = new[] { options }; c.children = new scrPanelControl[0]; });
		UIButton button = Make<UIButton>("btnOptions", b => { b.scriptWithMethodToInvoke = control; b.methodToInvoke = "DoPanelControl"; b.controlIsEnabled = false; });
		// A disabled button reports false from Press and does not run its method, so main stays
		// current.
		Assert.False(button.Press());
		Engine.Step();
		Assert.Same(main, menu.CurrentPanel);
		button.controlIsEnabled = true;
		Assert.True(button.Press());
		Engine.Step();
		Assert.Same(options, menu.CurrentPanel);
		Assert.Contains("Panel dismissed: main", log);
	}

	[Fact]
	public void TogglePressAdvancesItsStateAndTheToggleSavesIt()
	{
		UIStateToggleBtn btn = null;
		Make<scrGenericToggle>("gore", t => { t.prefString = "gore"; btn = t.gameObject.AddComponent<UIStateToggleBtn>(); btn.scriptWithMethodToInvoke = t; btn.methodToInvoke = "DoToggle"; });
		Engine.Step();
		// The toggle starts at state 1; the press wraps it to state 0, which is saved and named
		// "On".
		btn.SetToggleState(1);
		btn.Press();
		Engine.Step();
		// The default of -1 tells a missing key apart from a saved 0.
		Assert.Equal(0, PlayerPrefs.GetInt("gore", -1));
		Assert.Equal("On", btn.StateName);
	}

	[Fact]
	public void NewMatchShowsTheAsyncLevelSelectAndCorruptMatchDataDeletesTheMatchButAFailedSetupDoesNot()
	{
		UIPanelManager menu = Make<UIPanelManager>("menu");
		UIPanel asyncSelect = Make<UIPanel>("Async_Standard", p => p.transform.parent = menu.transform);
		scrGameSetup setup = Make<scrGameSetup>("setup", s => s.panelManager = menu);
		Make<scrGameLevelAsyncData>("Async Valley", l => l.transform.parent = setup.transform);
		scrPopupDialog dialog = Make<scrPopupDialog>("dialog", d =>
		{
			d.dialog = new GameObject("dialogBox");
			d.sptTitle = d.gameObject.AddComponent<SpriteText>();
			d.sptBody = new GameObject("body").AddComponent<SpriteText>();
			d.btnYes = d.btnNo = d.btnOkay = new GameObject("btn").AddComponent<UIButton>();
		});
		// The dialog's body label is where the corrupt-data message is written, which surfaces as
		// the "Label body:" log line.
		Make<scrGameLevelAsyncManager>("keeper", a => { a.gameObject.AddComponent<scrTimeKeeper>(); a.dialog = dialog; });
		Engine.Step();
		GameCenterTurnBasedBinding.findMatch(2, 2, true);
		Assert.Same(asyncSelect, menu.CurrentPanel);
		// sound data whose level setup fails (this menu has no loading screen): the error is passed on, the match kept
		string data = new GameLevelAsyncData { matchId = "m", levelToLoadObjectPath = "Async Valley", targets = new AsyncDestructibleObject[0] }.Serialize();
		GameCenterTurnBasedBinding.endTurnWithNextParticipant(GameCenterBinding.playerIdentifier(), Encoding.UTF8.GetBytes(data));
		Assert.Throws<NullReferenceException>(() => GameCenterTurnBasedBinding.loadMatchData());
		Assert.DoesNotContain("Label body: Match data is corrupted, deleting match.", log);
		// Bytes that cannot be read as match data make the manager delete the match.
		GameCenterTurnBasedBinding.endTurnWithNextParticipant(GameCenterBinding.playerIdentifier(), Encoding.UTF8.GetBytes("corrupt"));
		GameCenterTurnBasedBinding.loadMatchData();
		Assert.Contains("Label body: Match data is corrupted, deleting match.", log);
		// After the deletion, nothing is left to load, which is logged as an error.
		GameCenterTurnBasedBinding.loadMatchData();
		Assert.Contains("Error: GameCenterTurnBased: no current match to load", log);
	}

	[Fact]
	public void CameraShakeSettlesBackAfterItsTimeUnlessAFocusStopsIt()
	{
		Vector3 start = new Vector3(0, 10, -20);
		Camera cam = Make<Camera>("Main Camera", c => c.transform.position = start);
		scrOrbitCameraController orbit = Make<scrOrbitCameraController>("orbit", o => { o.enabled = false; o.gameCamera = cam; o.target = new GameObject("target").transform; });
		// Disabling the blast component starts a shake of the main camera.
		Make<scrCameraShakeOnDisable>("blast").enabled = false;
		Engine.Step(3);
		Assert.NotEqual(start, cam.transform.position);
		Engine.Step(30);
		// Thirty frames are enough for the shake to end and the camera to return exactly to its
		// start.
		Assert.Equal(start, cam.transform.position);
		orbit.Shake();
		Engine.Step(3);
		orbit.FocusOnTempTarget(cam.transform, 5f);
		Vector3 stopped = cam.transform.position;
		Engine.Step(30);
		// Focusing on a temporary target mid-shake stops the shake, so the camera stays where the
		// focus left it.
		Assert.Equal(stopped, cam.transform.position);
	}
}
