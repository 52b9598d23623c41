using UnityEngine;
using UnityEngine.Simulation;
using Xunit;

/// <summary>The engine stand-in's physics, camera and layout, through the game's own components.</summary>
public class EngineTests : Sim
{
	readonly scrTowerBehaviour tower;
	readonly scrAudioMute sfx;

	public EngineTests()
	{
		Make<scrTimeKeeper>("TimeKeeper", k => k.b_paused = true);
		tower = Make<scrTowerBehaviour>("Tower", t => t.inGamePanelName = "");
		sfx = Make<scrAudioMute>("Sfx", a =>
		{
			a.sources = new[] { a.gameObject.AddComponent<AudioSource>() };
			a.clips = new[] { new AudioClip(), new AudioClip(), new AudioClip(), new AudioClip() };
			a.volumes = new float[4];
		});
	}

	// a piece of the tower: a 2 m block with lives
	scrCrumble3 Piece(float x, float z, int lives)
	{
		return Make<scrCrumble3>("Piece", c =>
		{
			c.transform.parent = tower.transform;
			c.transform.position = new Vector3(x, 0f, z);
			c.gameObject.AddComponent<BoxCollider>().size = new Vector3(2f, 2f, 2f);
			c.lodCrumble = c.lodCrumbleDebris = c.lodThis = new GameObject[0];
			c.lives = lives;
		});
	}

	// launched along z from the origin once the pieces are past their first second
	T Launch<T>(bool trigger) where T : scrProjectile
	{
		Engine.Step(40);
		T p = Make<T>("Projectile", b =>
		{
			b.tower = tower;
			b.soundFx = sfx;
			b.explosionRadius = 3f;
			b.gameObject.AddComponent<SphereCollider>().isTrigger = trigger;
			b.gameObject.AddComponent<Rigidbody>().velocity = new Vector3(0f, 0f, 20f);
		});
		Engine.Step(20);
		return p;
	}

	[Fact]
	public void ABulletThatHitsAPieceTakesOneLife()
	{
		scrCrumble3 piece = Piece(0f, 10f, 2);
		Launch<scrBullet>(false);
		Assert.Equal(1, piece.lives);
		Assert.Empty(Engine.errors);
	}

	[Fact]
	public void TheBulletsBlastReachesPiecesInsideItsRadiusOnly()
	{
		Piece(0f, 10f, 2);
		scrCrumble3 near = Piece(3f, 10f, 2), far = Piece(8f, 10f, 2);
		Launch<scrBullet>(false);
		Assert.Equal(1, near.lives);
		Assert.Equal(2, far.lives);
		Assert.Empty(Engine.errors);
	}

	[Fact]
	public void ABoltPassingThroughAPieceHitsItOnce()
	{
		scrCrumble3 piece = Piece(0f, 10f, 3);
		scrBolt bolt = Launch<scrBolt>(true);
		Assert.Equal(2, piece.lives);
		Assert.True(bolt.transform.position.z > 12f);
		Assert.Empty(Engine.errors);
	}

	[Fact]
	public void TheCatapultsAimGuideStopsAtTheFirstSolidColliderOutsideTheIgnoredLayer()
	{
		foreach (float z in new[] { 3f, 10f })
		{
			GameObject wall = new GameObject("Wall");
			wall.transform.position = new Vector3(0f, 5f, z);
			wall.AddComponent<BoxCollider>().size = new Vector3(20f, 30f, 1f);
			wall.layer = z < 5f ? 20 : 0;
		}
		Camera cam = Make<Camera>("Camera");
		Make<scrOrbitCameraController>("Orbit", o => { o.gameCamera = cam; o.target = cam.transform; o.enabled = false; });
		LineRenderer guide = new GameObject("Guide").AddComponent<LineRenderer>();
		scrCatapultBehaviour catapult = Make<scrCatapultBehaviour>("Catapult", c =>
		{
			c.transform.parent = tower.transform;
			c.weaponType = WeaponType.wpn_Catapult;
			c.aimGuide = guide;
			c.arrowMat = new GameObject("Arrow", typeof(MeshRenderer));
			c.readyMat = new GameObject("Ready", typeof(MeshRenderer));
			c.godRays = new GameObject[0];
			GameObject model = new GameObject("Model");
			model.AddComponent<Animation>().AddClip(new AnimationClip("load", 2f), "load");
			c.upgradeWeaponObjects = new[] { model };
		});
		catapult.SendMessage("UpdateTrajectoryGuide", 0f);
		// the arc goes 0.75 m forward a step from z = -2; step 16's ray (from z = 9.25) meets the face at z = 9.5, the line's last point
		Assert.Equal(17, guide.positionCount);
		Assert.Equal(9.5f, GameObject.Find("Sphere").transform.position.z, 3);
		Assert.Empty(Engine.errors);
	}

	[Fact]
	public void AScreenMarkerFollowsItsTargetThroughTheCameraProjection()
	{
		Camera cam = Make<Camera>("Camera");
		// at the right edge of a 60 degree (vertical) view on a 3:2 screen, level with the camera
		Transform target = new GameObject("Target").transform;
		target.position = new Vector3(10f * Mathf.Tan(30f * Mathf.Deg2Rad) * Screen.width / Screen.height, 0f, 10f);
		scrFollower_WorldToScreen marker = Make<scrFollower_WorldToScreen>("Marker", m => { m.cam = cam; m.target = target; });
		Engine.Step(1);
		Assert.Equal(Screen.width, marker.transform.position.x, 2);
		Assert.Equal(Screen.height / 2f, marker.transform.position.y, 2);
	}

	[Fact]
	public void TheAutoGridSharesItsRectBetweenItsChildren()
	{
		AutoGridLayout grid = Make<AutoGridLayout>("Grid", g =>
		{
			g.gameObject.AddComponent<RectTransform>().sizeDelta = new Vector2(300f, 300f);
			for (int i = 0; i < 4; i++) new GameObject("Cell").transform.parent = g.transform;
			g.padding = new RectOffset(5, 5, 5, 5);
			g.spacing = new Vector2(10f, 10f);
		});
		Engine.Step();
		// one row by default: four columns share 300 - 3 gaps - padding, and the cells are placed side by side
		Assert.Equal(new Vector2(65f, 290f), grid.cellSize);
		Assert.Equal(new Vector3(-150f + 5f + 3 * 75f + 32.5f, 0f, 0f), grid.transform.GetChild(3).localPosition);
	}
}
