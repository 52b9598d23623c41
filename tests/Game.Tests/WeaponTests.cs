/*
 * Exercises siege weapons, projectiles and pieces with lives on a scene that has only a time
 * keeper, so Second counts the frames of one game second. Static helpers make the ground, inactive
 * templates, pieces, walking units and a shared sound, and Drop fills a projectile's fields and
 * drops it onto the origin. Each test steps frames and asserts on lives, scores, positions, counts
 * of active objects and Engine.errors. The mech tests feed input through Engine.Touch and
 * Engine.Key, and the blast tests pass hits from piece to piece and read the hitting tower's
 * score.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.Simulation;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>Siege weapons, projectiles and crumbling pieces: the mech, the special shots, crystals, blasts and debris.</summary>
public class WeaponTests : Sim
{
	const int Second = 30;   // frames (Engine.frameStep = 1/30 s) at normal game speed: no game setup here
	readonly scrTimeKeeper tk;

	/// <summary>
	/// The time keeper is the only object made before each test body, and Drop hands it to every
	/// shot.
	/// </summary>
	public WeaponTests() { tk = Make<scrTimeKeeper>("Persistent"); }

	/// <summary>
	/// FindObjectsOfType returns only active objects, so inactive templates are never counted.
	/// </summary>
	static int Count(Type t) { return Object.FindObjectsOfType(t).Length; }

	/// <summary>A ground slab on layer 11 (what thorns lie on), top at y = 0.</summary>
	static GameObject Ground(string tag = "Untagged")
	{
		GameObject g = new GameObject("Ground");
		g.transform.position = new Vector3(0f, -0.5f, 0f);
		g.AddComponent<BoxCollider>().size = new Vector3(60f, 1f, 60f);
		g.layer = 11;
		// The tag lets the photon test turn the ground into a bouncy surface.
		g.tag = tag;
		return g;
	}

	/// <summary>An inactive template as a prefab is, holding a T.</summary>
	static T Template<T>(string name) where T : Component
	{
		GameObject go = new GameObject(name);
		// The object is deactivated before the component is added, so the component's Awake does
		// not run on the template.
		go.active = false;
		return go.AddComponent<T>();
	}

	static ParticleEmitter Emitter()
	{
		ParticleEmitter e = Template<ParticleEmitter>("Explosion");
		// Emission is off, so the template itself puts out no particles.
		e.emit = false;
		return e;
	}

	static scrAudioMute Sfx()
	{
		return Make<scrAudioMute>("Sfx", a =>
		{
			a.sources = new[] { a.gameObject.AddComponent<AudioSource>() };
			// There are five clips with zero volume. The crystal test expects clip 3 as the one
			// its power-up type plays.
			a.clips = new[] { new AudioClip(), new AudioClip(), new AudioClip(), new AudioClip(), new AudioClip() };
			a.volumes = new float[5];
		});
	}

	/// <summary>A 1 m piece with lives on a kinematic body (so blasts and triggers find it), 1 m above the ground.</summary>
	static scrCrumble3 Piece(string name, float x, int lives, Transform parent = null)
	{
		GameObject go = new GameObject(name);
		go.transform.parent = parent;
		// Centred 0.5 m up, the 1 m box rests on the ground's top.
		go.transform.position = new Vector3(x, 0.5f, 0f);
		go.AddComponent<BoxCollider>();
		go.AddComponent<Rigidbody>().isKinematic = true;
		scrCrumble3 c = go.AddComponent<scrCrumble3>();
		c.lodThis = c.lodCrumble = c.lodCrumbleDebris = new GameObject[0];
		c.lives = lives;
		return c;
	}

	/// <summary>An enemy unit (layer 18) at x walking along z at speed.</summary>
	static Interaction_Patrol Unit(float x, int lives, float speed)
	{
		scrCrumble3 c = Piece("Unit", x, lives);
		c.gameObject.tag = "enemyUnit";
		// Layer 18 is the layer the splash test uses to tell units from other pieces.
		c.gameObject.layer = 18;
		c.gameObject.AddComponent<SteeringAgentComponent>().m_maxSpeed = speed;
		Interaction_Patrol p = c.gameObject.AddComponent<Interaction_Patrol>();
		p.m_patrolPoints = new[] { new GameObject("goal").transform };
		// The goal lies 100 m along z at the unit's own x, so units walk straight along +z and the
		// tests compare z only.
		p.m_patrolPoints[0].position = new Vector3(x, 0.5f, 100f);
		return p;
	}

	/// <summary>A shot of type T falling onto the ground at the origin, as the weapon's LaunchProjectile fills it in.</summary>
	T Drop<T>(scrTowerBehaviour tower, Action<T> setup) where T : scrProjectile
	{
		scrAudioMute sfx = Sfx();
		return Make<T>("Shot", b =>
		{
			// The shot starts 2 m up, falling at 5 m/s.
			b.transform.position = new Vector3(0f, 2f, 0f);
			b.gameObject.AddComponent<SphereCollider>();
			b.gameObject.AddComponent<Rigidbody>().velocity = new Vector3(0f, -5f, 0f);
			b.tower = tower;
			b.sTK = tk;
			b.soundFx = sfx;
			b.explosionEmitter = Emitter();
			// A 0.5 m blast reaches only what is close to the origin; the iceball test checks that
			// a unit at x 3 keeps its lives.
			b.explosionRadius = 0.5f;
			// setup runs last, so a test can override any of the values above.
			setup(b);
		});
	}

	// ---- the mech ----

	scrMangaMechControl Mech(Action<scrMangaMechControl> setup)
	{
		return Make<scrMangaMechControl>("Mech", m =>
		{
			// The Player tag is how the rocket test's other mechs are found, so the mech itself
			// carries it.
			m.tag = "Player";
			m.transform.position = new Vector3(0f, 1f, 0f);
			m.gameObject.AddComponent<CharacterController>();
			m.moveJoystick = Make<scrJoystick>("Move stick", j => j.center = new Vector2(100f, 100f));
			// Touches are read against these stick centres. A touch at (164, 100) is 64 px to the
			// right of the move stick.
			m.rotateJoystick = Make<scrJoystick>("Aim stick", j => j.center = new Vector2(700f, 100f));
			m.cameraTransform = new GameObject("Camera").transform;
			m.turretBodyPivot = new GameObject("Turret").transform;
			m.barrelOrigin = m.barrelPoint = m.transform;
			m.laserSight = m.gameObject.AddComponent<LineRenderer>();
			setup(m);
		});
	}

	[Fact]
	public void TheMechWalksAtTheLeftSticksPushJumpsOnADoubleTapAndTheAKeyFiresAShellEvery31Frames()
	{
		Physics.gravity = new Vector3(0f, -5f, 0f);   // at 9.81 the gravity the mech adds every frame outweighs its 8 m/s jump
		Ground();
		Rigidbody shell = Template<Rigidbody>("Shell");
		scrMangaMechControl mech = Mech(m => m.bullet = shell.gameObject);
		Engine.Touch(0, TouchPhase.Began, new Vector2(164f, 100f));   // the left stick pushed fully right
		Engine.Step(Second);
		// One second at full push moves the mech between 4.5 and 5 m, so full speed is about 5
		// m/s.
		Assert.InRange(mech.transform.position.x, 4.5f, 5.01f);
		Assert.True(mech.transform.forward.x > 0.9f);
		Engine.Touch(0, TouchPhase.Moved, new Vector2(132f, 100f));   // half way: half speed
		float x = mech.transform.position.x;
		Engine.Step(Second);
		Assert.InRange(mech.transform.position.x - x, 2.4f, 2.6f);   // the mech reads the stick before it updates: one frame late

		// one tap of the right stick stays on the ground; the second tap, within half a second, jumps
		Engine.Touch(1, TouchPhase.Began, new Vector2(700f, 100f));
		Engine.Step(3);
		Engine.Touch(1, TouchPhase.Ended, new Vector2(700f, 100f));
		Engine.Step(3);
		// After one tap of the aim stick, the mech is still at its resting height of 1 m.
		Assert.InRange(mech.transform.position.y, 0.99f, 1.01f);
		Engine.Touch(1, TouchPhase.Began, new Vector2(700f, 100f));
		// The second tap, within half a second, lifts it above 1.5 m within a second.
		Assert.True(Engine.StepUntil(() => mech.transform.position.y > 1.5f, Second));
		Engine.Touch(1, TouchPhase.Ended, new Vector2(700f, 100f));
		// It lands back at resting height within 2 s.
		Assert.True(Engine.StepUntil(() => mech.transform.position.y < 1.01f, 2 * Second));

		Engine.Key("a", true);
		Engine.Step(2 * Second);
		// Holding A for 60 frames fires two shells, 31 frames apart. The inactive shell template
		// is not counted, and nothing else here has a Rigidbody.
		Assert.Equal(2, Count(typeof(Rigidbody)));
		Assert.Empty(Engine.errors);
	}

	[Fact]
	public void ARocketVolleyHomesOnTheNearestOtherMechAndStopsWhenTheStockRunsOut()
	{
		GameObject near = new GameObject("Near mech"), far = new GameObject("Far mech");
		near.tag = far.tag = "Player";
		near.transform.position = new Vector3(10f, 1f, 0f);
		far.transform.position = new Vector3(-30f, 1f, 0f);
		scrMangaMechControl mech = Mech(m =>
		{
			scrRocket rocket = Template<scrRocket>("Rocket");
			m.rocket = rocket.gameObject;
			// There are three launch origins, but only two rockets in stock, so one tap launches
			// two.
			m.rocketOrigins = new[] { -1f, 0f, 1f }.Select(x => { Transform t = new GameObject("Origin").transform; t.position = new Vector3(x, 2f, 0f); return t; }).ToArray();
			m.rocketsLeft = 2;
		});
		Engine.Step();
		mech.SetRocketTaps(1);
		// The stock runs out and the third origin stays unused.
		Assert.Equal(0, mech.rocketsLeft);
		scrRocket[] rockets = Object.FindObjectsOfType(typeof(scrRocket)).Cast<scrRocket>().ToArray();
		Assert.Equal(2, rockets.Length);
		Vector3[] last = new Vector3[2];
		// gone within 3 s (the rockets' lifetime is 5 s), each last seen by the near mech
		Assert.True(Engine.StepUntil(() =>
		{
			for (int i = 0; i < 2; i++) if (rockets[i] != null) last[i] = rockets[i].transform.position;
			return rockets.All(r => r == null);
		}, 3 * Second));
		// Each rocket's last position must be within 1 m of the near mech, plus one frame's travel
		// at 20 m/s (20/30 ≈ 0.67 m).
		foreach (Vector3 p in last) Assert.InRange((p - near.transform.position).magnitude, 0f, 1f + 20f / Second);
		Assert.Empty(Engine.errors);
	}

	[Fact]
	public void WithNoOtherMechTheRocketsFlyOnUnguidedAndAMechInTheAirFallsWithTheSticksLetGo()
	{
		Ground();
		Transform origin = new GameObject("Origin").transform;
		origin.position = new Vector3(0f, 4f, 0f);
		scrMangaMechControl mech = Mech(m =>
		{
			m.transform.position = new Vector3(0f, 3f, 0f);
			m.rocket = Template<scrRocket>("Rocket").gameObject;
			m.rocketOrigins = new[] { origin, origin };
		});
		Engine.Step();
		mech.SetRocketTaps(1);
		// One tap from the two origins leaves 8 rockets in stock.
		Assert.Equal(8, mech.rocketsLeft);
		Engine.Step(Second);
		scrRocket[] rockets = Object.FindObjectsOfType(typeof(scrRocket)).Cast<scrRocket>().ToArray();
		Assert.Equal(2, rockets.Length);
		foreach (scrRocket r in rockets) Assert.InRange(r.transform.position.z, 15f, 20f);   // straight along the origin's forward at 20 m/s
		// Started at y 3 with no stick held, the mech falls to its 1 m resting height within a
		// second.
		Assert.True(Engine.StepUntil(() => mech.transform.position.y < 1.01f, Second));
		Assert.InRange(mech.transform.position.y, 0.99f, 1.01f);
	}

	// ---- special shots ----

	/// <summary>The shot lands between a near and a far unit: the near one stands still for secs, the far one walks on.</summary>
	void AssertHolds(scrProjectile shot, Interaction_Patrol nearUnit, Interaction_Patrol farUnit, float secs)
	{
		Assert.True(Engine.StepUntil(() => !shot.gameObject.active, Second));
		float nearZ = nearUnit.transform.position.z, farZ = farUnit.transform.position.z;
		// Two frames short of the hold time, the near unit has not moved along z while the far one
		// has walked over 0.5 m. Half a second later the near unit is walking again.
		Engine.Step(Mathf.FloorToInt(secs * Second) - 2);
		Assert.Equal(nearZ, nearUnit.transform.position.z);
		Assert.True(farUnit.transform.position.z > farZ + 0.5f);
		Engine.Step(Second / 2);
		Assert.True(nearUnit.transform.position.z > nearZ + 0.3f);
	}

	[Fact]
	public void IceAndStunBallsHoldTheUnitsInTheirRadiusForTheirTimeAndIceEncasesEachOne()
	{
		Ground();
		Interaction_Patrol a = null, b = null;
		Engine.Build(() => { a = Unit(3f, 5, 1f); b = Unit(12f, 5, 1f); });
		// The units get a second and ten frames to start walking before the ball falls.
		Engine.Step(Second + 10);
		GameObject ice = Template<MeshRenderer>("Ice").gameObject;
		// The freeze radius is 5 m: a at x 3 is inside, b at x 12 is outside.
		scrBulletIceball ball = Drop<scrBulletIceball>(null, i => { i.freezeMesh = ice; i.freezeRadius = 5f; i.freezeDuration = 1f; });
		AssertHolds(ball, a, b, 1f);
		MeshRenderer encased = (MeshRenderer)Object.FindObjectOfType(typeof(MeshRenderer));
		// The ice is scaled to the unit's collider extents. For a 1 m box that is the length of
		// (0.5, 0.5, 0.5), about 0.866.
		Assert.Equal(a.collider.bounds.extents.magnitude, encased.transform.localScale.x, 4);
		Assert.Equal(a.transform.position.x, encased.transform.position.x, 4);
		Assert.Equal(5, a.GetComponent<scrCrumble3>().lives);   // outside the blast itself

		// the stun ball, dropped by the far unit, holds it and not the near one
		b.transform.position = new Vector3(1f, 0.5f, b.transform.position.z);
		// The units swap roles: b at x 1 is within the stun ball's 4 m, and a at x -8 is outside.
		a.transform.position = new Vector3(-8f, 0.5f, a.transform.position.z);
		AssertHolds(Drop<scrBulletStunBall>(null, s => { s.freezeRadius = 4f; s.freezeDuration = 2f; }), b, a, 2f);
		// The stun ball adds no mesh, so the one ice mesh is the only renderer.
		Assert.Equal(1, Count(typeof(MeshRenderer)));
		Assert.Empty(Engine.errors);
	}

	[Fact]
	public void AThornyBushLaysThornsAndHurtsTheUnitsAroundItOnceATickForItsTicks()
	{
		Ground();
		scrTowerBehaviour tower = Make<scrTowerBehaviour>("Tower", t => t.inGamePanelName = "");
		Interaction_Patrol a = null, b = null;
		// Speed 0 keeps both units in place, so only the thorns change their lives.
		Engine.Build(() => { a = Unit(3f, 5, 0f); b = Unit(9f, 5, 0f); });
		Engine.Step(Second + 10);
		GameObject thorn = Template<MeshRenderer>("Thorn").gameObject;
		scrBulletGreenDotWithMesh bush = Drop<scrBulletGreenDotWithMesh>(tower, g =>
		{
			g.effectMesh = thorn;
			g.numMeshes = 4;
			g.damageRadius = 5f;
			g.damageChance = 1f;
			// There are four thorn meshes. Every unit within 5 m is hurt on every 1.5 s tick,
			// since the chance is 1.
			g.tickLength = 1.5f;
		});
		scrCrumble3 near = a.GetComponent<scrCrumble3>();
		Assert.True(Engine.StepUntil(bush.HasDetonated, Second));
		Assert.Equal(4, Count(typeof(MeshRenderer)));   // every spot within reach is on the ground
		Engine.Step();
		Assert.Equal(4, near.lives);   // the first tick is at once
		Engine.Step(Second);
		// There is no second hit after 1 s. The second comes before 2 s, once the 1.5 s tick is
		// up.
		Assert.Equal(4, near.lives);
		Assert.True(Engine.StepUntil(() => near.lives == 3, Second));
		Assert.True(bush.gameObject.active);
		Assert.True(Engine.StepUntil(() => !bush.gameObject.active, 2 * Second));
		// A third tick lands before the bush goes inactive: 5 − 3 = 2. b, at x 9, is 9 m from the
		// origin, beyond the 5 m radius, and keeps all 5 lives.
		Assert.Equal(2, near.lives);
		Assert.Equal(5, b.GetComponent<scrCrumble3>().lives);
		Assert.Empty(Engine.errors);
	}

	[Fact]
	public void APhotonIgnoresBouncySurfacesAndBurstsOnceOnAnythingElse()
	{
		Ground("BouncySurface");
		GameObject wall = new GameObject("Wall");
		// The wall is a 1 m box whose near face is at x 2.5.
		wall.transform.position = new Vector3(3f, 0.5f, 0f);
		wall.AddComponent<BoxCollider>();
		scrPhoton photon = Make<scrPhoton>("Photon", p =>
		{
			p.transform.position = new Vector3(0f, 1.5f, 0f);
			p.gameObject.AddComponent<SphereCollider>();
			p.gameObject.AddComponent<Rigidbody>();
			p.explosionEmitter = Emitter();
		});
		Engine.Step(Second);
		Assert.True(photon != null);
		// A second resting on the bouncy ground makes no burst.
		Assert.Equal(0, Count(typeof(ParticleEmitter)));
		photon.rigidbody.velocity = new Vector3(6f, 0f, 0f);
		Engine.Step(Second);
		Assert.True(photon == null);
		ParticleEmitter burst = (ParticleEmitter)Object.FindObjectOfType(typeof(ParticleEmitter));
		Assert.Equal(1, Count(typeof(ParticleEmitter)));
		Assert.Equal(50, burst.particleCount);
		// The photon's 0.5 m sphere touches the wall with its centre near x 2, so the burst of 50
		// particles is placed between x 2 and 2.6.
		Assert.InRange(burst.transform.position.x, 2f, 2.6f);
	}

	// ---- crystals and bonuses ----

	[Fact]
	public void ACrystalHitByATowersShotSoundsItsColourVanishesAndRegrowsAfterItsDelay()
	{
		scrTowerBehaviour tower = Make<scrTowerBehaviour>("Tower", t => t.inGamePanelName = "");
		scrAudioMute sfx = Sfx();
		Material[] crystals = new int[4].Select(i => new Material((Shader)null)).ToArray();
		scrPowerUp crystal = Make<scrPowerUp>("Crystal", p =>
		{
			p.gameObject.AddComponent<MeshRenderer>();
			p.gameObject.AddComponent<SphereCollider>().isTrigger = true;
			p.crystals = crystals;
			p.randomType = false;
			// With type 3 the crystal shows the third material and plays clip 3.
			p.puType = (PowerUpType)3;
			p.startSpawned = true;
			p.soundFx = sfx;
			// The regrowth waits at least spawnMin, may take up to spawnRange longer, and grows
			// over spawnLength, each 1 s here.
			p.spawnMin = p.spawnRange = p.spawnLength = 1f;
		});
		Func<scrTowerBehaviour, scrBullet> shoot = owner => Make<scrBullet>("Shot", b =>
		{
			// The shot starts 3 m in front of the crystal and passes through it at 10 m/s.
			b.transform.position = new Vector3(0f, 0f, -3f);
			b.tower = owner;
			b.environmental = true;
			b.gameObject.AddComponent<SphereCollider>();
			Rigidbody r = b.gameObject.AddComponent<Rigidbody>();
			r.useGravity = false;
			r.velocity = new Vector3(0f, 0f, 10f);
		});
		Engine.Step();
		Assert.Same(crystals[2], crystal.renderer.material);
		shoot(null);   // a shot that belongs to no tower passes through
		Engine.Step(Second);
		Assert.Equal(Vector3.one, crystal.transform.localScale);
		shoot(tower);
		Assert.True(Engine.StepUntil(() => crystal.transform.localScale == Vector3.zero, Second));
		// The only sound played is the crystal's own colour clip.
		Assert.Equal(new[] { sfx.clips[3] }, sfx.sources[0].oneShots);
		Engine.Step(Second - 2);
		Assert.Equal(Vector3.zero, crystal.transform.localScale);   // the regrowth waits at least spawnMin
		Assert.True(Engine.StepUntil(() => crystal.transform.localScale.x > 0f, Second + 2));
		// Partly regrown, the crystal is not yet at full scale.
		Assert.True(crystal.transform.localScale.x < 1f);
		Assert.True(Engine.StepUntil(() => crystal.transform.localScale == Vector3.one, Second + 2));
		Assert.Same(crystals[2], crystal.renderer.material);
		Assert.Empty(Engine.errors);
	}

	[Fact]
	public void ASpawnedBonusFliesToItsSpawnerAndIsGoneAfterFiveSecondsOfGameTime()
	{
		Make<Camera>("Main Camera");
		scrBonusSpawn spawner = Make<scrBonusSpawn>("Bonus spawn");
		GameObject bonus = new GameObject("Bonus");
		bonus.transform.position = new Vector3(-10f, 0f, 3f);
		Engine.Step(10);
		spawner.SpawnBonus(bonus);
		// The spawner is at the origin, and the bonus must come within 1.5 m of it in under 2 s.
		Assert.True(Engine.StepUntil(() => bonus.transform.position.magnitude < 1.5f, 2 * Second));
		tk.b_paused = true;   // the game clock stops, and so does the bonus's time
		Engine.Step(5 * Second);
		Assert.True(bonus != null);
		tk.b_paused = false;
		Assert.True(Engine.StepUntil(() => bonus == null, 5 * Second));
		Assert.Empty(Engine.errors);
	}

	// ---- blasts ----

	[Fact]
	public void APiecesExplosionBreaksItsNeighboursAfterItsDelayAndTheChainPaysTheHitter()
	{
		scrTowerBehaviour owner = Make<scrTowerBehaviour>("Enemy tower", t => t.inGamePanelName = "");
		scrTowerBehaviour hitter = Make<scrTowerBehaviour>("Player tower", t => t.inGamePanelName = "");
		scrCrumble3 a = null, b = null, c = null;
		Engine.Build(() =>
		{
			// b is within reach of a (3 m), c only of b
			a = Piece("Barrel", 0f, 1, owner.transform);
			b = Piece("Barrel", 2f, 1, owner.transform);
			// c has two lives, so one blast leaves it standing.
			c = Piece("Wall", 5f, 2, owner.transform);
			foreach (scrCrumble3 p in new[] { a, b })
			{
				scrCrumbleEffectExplosion e = p.gameObject.AddComponent<scrCrumbleEffectExplosion>();
				e.explosionRadius = 3f;
				e.explosionDelay = 0.5f;
			}
		});
		Engine.Step(Second + 10);
		a.doCollision(10f, hitter, null, PowerUpType.pu_None);
		Engine.Step(Second / 2 - 2);
		Assert.Equal(1, b.lives);
		Engine.Step(3);
		// The delay is 15 frames. b is still whole 2 frames short of it and broken 1 frame after.
		Assert.Equal(0, b.lives);
		Assert.Equal(2, c.lives);
		// c is 3 m from b, so b's own blast, after its delay, takes one of c's lives.
		Assert.True(Engine.StepUntil(() => c.lives == 1, Second / 2 + 1));
		Assert.Equal(2 * b.points, hitter.GetScore());   // b's fall pays double; c's hit costs a life but no kill
		// The kill is recorded on the tower that owns b.
		Assert.Same(b, owner.lastKilledObjective);
		Assert.Empty(Engine.errors);
	}

	[Fact]
	public void ASplashKillsTheUnitsInItsRadiusOnTheUnitLayerWhenItIsSwitchedOn()
	{
		scrTowerBehaviour tower = Make<scrTowerBehaviour>("Tower", t => t.inGamePanelName = "");
		Interaction_Patrol inside = null, outside = null;
		scrCrumble3 wall = null;
		// The wall at x -2 is within the 4 m radius but not on the unit layer. The unit at x 7 is
		// outside the radius.
		Engine.Build(() => { inside = Unit(2f, 1, 0f); outside = Unit(7f, 1, 0f); wall = Piece("Wall", -2f, 1); });
		scrSplashDamage splash = Make<scrSplashDamage>("Splash", s =>
		{
			s.tower = tower;
			s.gameObject.AddComponent<SphereCollider>().radius = 4f;
			// The splash starts inactive, so nothing is hit until it is switched on.
			s.gameObject.active = false;
		});
		Engine.Step(Second + 10);
		splash.gameObject.active = true;
		// The damage is applied by the switch itself, with no frame stepped.
		Assert.Equal(0, inside.GetComponent<scrCrumble3>().lives);
		Assert.Equal(1, outside.GetComponent<scrCrumble3>().lives);
		Assert.Equal(1, wall.lives);
		Assert.Same(inside.GetComponent<scrCrumble3>(), tower.lastKilledObjective);
		Assert.Empty(Engine.errors);
	}

	[Fact]
	public void ATowerAttackHitsAFriendlyUnitInRangeOnlyOnceTheGameRunsAndThenWaitsItsCooldown()
	{
		scrCrumble3 knight = null, enemy = null;
		GameObject rotator = new GameObject("Rotator");
		Engine.Build(() => { knight = Piece("Knight", 2f, 2); knight.tag = "friendlyUnit"; enemy = Piece("Enemy", -2f, 2); enemy.tag = "enemyUnit"; });
		Make<scrTowerAttackController>("Tower attack", t =>
		{
			SphereCollider range = t.gameObject.AddComponent<SphereCollider>();
			range.isTrigger = true;
			// The 5 m range covers both pieces, but only the friendly-tagged one is attacked.
			range.radius = 5f;
			t.rotator = rotator;
		});
		Engine.Step(2 * Second);
		Assert.Equal(2, knight.lives);   // not before the game starts
		tk.StartGame();
		Engine.Step(3);
		Assert.Equal(1, knight.lives);
		Engine.Step(5 * Second / 2);
		Assert.Equal(1, knight.lives);   // the piece could take a hit again after 1 s; the 3 s cooldown holds
		// The second hit lands about 3 s after the first.
		Assert.True(Engine.StepUntil(() => knight.lives == 0, Second));
		Assert.Equal(2, enemy.lives);
		Assert.Empty(Engine.errors);
	}

	// ---- pieces and debris ----

	[Fact]
	public void EarlierPiecesBreakOnlyOnAFastEnoughHitAndTheLivesPieceScoresItsHitsAndItsFall()
	{
		GameObject rubble = Template<MeshRenderer>("Rubble").gameObject;
		GameObject solid = new GameObject("Solid");
		// A hit must be faster than 2 to break the piece.
		scrCrumble first = Make<scrCrumble>("Piece 1", c => { c.lodSolid = solid; c.lodCrumble = rubble; c.threshCrumble = 2f; });
		// At 1.5 the hit returns false and the solid part stays shown.
		Assert.False(first.doCollision(1.5f));
		Assert.True(solid.active);
		Assert.True(first.doCollision(3f));
		Assert.False(solid.active);
		Assert.True(rubble.active);

		GameObject[] crumbled = { Template<MeshRenderer>("Half").gameObject, Template<MeshRenderer>("Half").gameObject };
		// Two lives at 10 points a hit, scored on every hit.
		scrCrumble2 second = Make<scrCrumble2>("Piece 2", c => { c.lodCrumble = crumbled; c.lives = 2; c.scorePerHit = true; c.pointsPerHit = 10; });
		Engine.Step(Second + 10);
		Assert.Equal(10, second.doCollision(5f));
		Assert.Equal(0, second.doCollision(5f));   // the same shot's next facet, within a second
		Engine.Step(Second + 1);
		// After more than a second, the hit takes the last life and returns the piece's points.
		// The piece hides and both halves show.
		Assert.Equal(second.points, second.doCollision(5f));
		Assert.False(second.gameObject.active);
		Assert.True(crumbled.All(h => h.active));
	}

	[Fact]
	public void PushedDebrisFadesOrShrinksAwayAfterItsDelayAndUntouchedDebrisStays()
	{
		scrCrumbleDebris fading = Make<scrCrumbleDebris>("Debris", d => d.gameObject.AddComponent<MeshRenderer>());
		scrCrumbleDebris2 shrinking = Make<scrCrumbleDebris2>("Debris 2"), still = Make<scrCrumbleDebris2>("Debris 2");
		Engine.Step();
		fading.transform.position = shrinking.transform.position = new Vector3(0f, 0f, 1f);   // pushed by a blast
		Color start = fading.renderer.material.color;
		Engine.Step(3 * Second - 2);
		// Just short of 3 s the colour is unchanged; half a second later it has changed.
		Assert.Equal(start, fading.renderer.material.color);
		Engine.Step(Second / 2);
		Assert.NotEqual(start, fading.renderer.material.color);
		Assert.True(Engine.StepUntil(() => fading == null, Second / 2 + 4));
		Engine.Step(Second + Second / 2);
		Assert.InRange(shrinking.transform.localScale.x, 0.3f, 0.7f);
		Assert.True(Engine.StepUntil(() => shrinking == null, Second / 2 + 2));
		Engine.Step(10 * Second);
		// Debris that was never moved keeps its full scale after more than 10 s.
		Assert.Equal(Vector3.one, still.transform.localScale);
	}

	// ---- fades, chains, crystals and towers without a layout ----

	[Fact]
	public void ACrumbledPieceAndPushedDebrisFadeFromOpaqueAfterTheirDelayAndAreThenDestroyed()
	{
		Material mat = new Material((Shader)null);
		GameObject rubble = Template<MeshRenderer>("Rubble").gameObject;
		scrCrumble piece = Make<scrCrumble>("Piece", c => { c.lodSolid = new GameObject("Solid"); c.lodCrumble = rubble; c.matCrumble = mat; });
		scrCrumbleDebris debris = Make<scrCrumbleDebris>("Debris", d => d.gameObject.AddComponent<MeshRenderer>());
		Engine.Step();
		Assert.True(piece.doCollision(5f));
		debris.transform.position = new Vector3(0f, 0f, 1f);
		Engine.Step(3 * Second + 3);
		// Just past 3 s the alpha is still between 0.8 and 1. Half a second later it is between
		// 0.2 and 0.6, and both objects are gone within another half second.
		Assert.InRange(mat.color.a, 0.8f, 1f);
		Assert.InRange(debris.renderer.material.color.a, 0.8f, 1f);
		Engine.Step(Second / 2);
		Assert.InRange(mat.color.a, 0.2f, 0.6f);
		Assert.True(Engine.StepUntil(() => rubble == null && debris == null, Second / 2 + 2));
		Assert.Empty(Engine.errors);
	}

	[Fact]
	public void AChainHitOnAPiecePayingPerHitPaysDoubleItsHitPointsNotItsKill()
	{
		scrTowerBehaviour owner = Make<scrTowerBehaviour>("Enemy tower", t => t.inGamePanelName = "");
		scrTowerBehaviour hitter = Make<scrTowerBehaviour>("Player tower", t => t.inGamePanelName = "");
		scrCrumble3 wall = null;
		Engine.Build(() => { wall = Piece("Wall", 0f, 3, owner.transform); wall.scorePerHit = true; wall.pointsPerHit = 10; });
		Engine.Step(Second + 10);
		// A 0.5 s delayed hit of force 100 from the player tower.
		wall.doDelayedCollision(100f, hitter, null, 0.5f);
		Assert.True(Engine.StepUntil(() => wall.lives == 2, Second));
		// pointsPerHit 10, doubled for a chain hit, gives 20. No kill points are added, as the
		// wall keeps 2 of its 3 lives.
		Assert.Equal(20, hitter.GetScore());
		Assert.Empty(Engine.errors);
	}

	[Fact]
	public void ACrystalTakesItsFirstColourWhenTheRandomDrawIsZero()
	{
		Material[] crystals = new int[4].Select(i => new Material((Shader)null)).ToArray();
		scrPowerUp crystal = Make<scrPowerUp>("Crystal", p =>
		{
			p.gameObject.AddComponent<MeshRenderer>();
			p.crystals = crystals;
			p.startSpawned = true;
		});
		int seed = 0;
		do UnityEngine.Random.seed = ++seed; while (UnityEngine.Random.value >= 0.001f);   // a draw of (almost) zero
		// Reseeding with the seed found makes the next draw that same near-zero value again.
		UnityEngine.Random.seed = seed;
		Engine.Step();
		Assert.Same(crystals[0], crystal.renderer.material);
		Assert.Empty(Engine.errors);
	}

	[Fact]
	public void ATowerWithoutLayoutsStillSetsUpItsModules()
	{
		Make<scrGameSetup>("Menu", s => { s.loadingScreen = new GameObject("loading"); s.powerUpDisplaysSingle = new GameObject("PowerUps"); });
		GameObject module = Template<MeshRenderer>("Module").gameObject;
		scrTowerBehaviour tower = Make<scrTowerBehaviour>("Tower", t =>
		{
			t.inGamePanelName = "";
			t.common = new GameObject("Common");
			// An empty layouts array; only the common part and the module are given.
			t.layouts = new GameObject[0];
			t.modules = new[] { module };
		});
		Engine.Step();
		// The tower is set up from serialized empty level data at index 0.
		tower.Init(Engine.Serialized(new GameLevelData()), 0);
		// The module template was inactive, and after setup an active copy of it stands under the
		// tower.
		Assert.True(tower.GetComponentInChildren<MeshRenderer>().gameObject.active);
		Assert.Empty(Engine.errors);
	}
}
