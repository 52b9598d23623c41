using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.Simulation;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>A fresh engine for each test: no objects, no scenes, empty preferences in a temporary file, log kept.</summary>
public abstract class Sim : IDisposable
{
	protected readonly List<string> log = new List<string>();
	protected readonly string prefsFile = Path.Combine(Path.GetTempPath(), "prefs-" + Guid.NewGuid().ToString("N") + ".json");

	protected Sim()
	{
		Engine.Reset();
		// as in a new process, no script stays subscribed to a plug-in's static events
		foreach (Type t in typeof(UIButton).Assembly.GetTypes())
			foreach (FieldInfo f in t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
				if (typeof(Delegate).IsAssignableFrom(f.FieldType) && !f.IsLiteral && !f.IsInitOnly) f.SetValue(null, null);
		PlayerPrefs.path = prefsFile;
		Debug.output = line => log.Add(line);
	}

	public void Dispose()
	{
		Debug.output = Console.WriteLine;
		if (File.Exists(prefsFile)) File.Delete(prefsFile);
	}

	/// <summary>A new object holding a T, made as part of a scene (Awake after its fields are set).</summary>
	protected static T Make<T>(string name, Action<T> setup = null) where T : Component
	{
		T c = null;
		Engine.Build(() => { c = new GameObject(name).AddComponent<T>(); if (setup != null) setup(c); });
		return c;
	}
}

/// <summary>What a level's scene holds beside its controller: the time keeper, the game setup and the voice-overs.</summary>
public abstract class LevelSim : Sim
{
	protected readonly scrTimeKeeper tk;

	protected LevelSim()
	{
		tk = Make<scrTimeKeeper>("Persistent");
		Make<scrGameSetup>("Menu", s => s.loadingScreen = new GameObject("loading"));
		Make<scrVoiceOverManager>("VoiceOvers", v => v.voices = new[] { Voice(), Voice(), Voice() });
	}

	static VoiceOverData Voice() { return new VoiceOverData { counts = new int[8] }; }

	/// <summary>A piece with lives and no level-of-detail parts.</summary>
	protected static scrCrumble3 Crumble(GameObject go)
	{
		scrCrumble3 c = go.AddComponent<scrCrumble3>();
		c.lodThis = c.lodCrumble = c.lodCrumbleDebris = new GameObject[0];
		return c;
	}

	/// <summary>An enemy unit standing at x,z under parent that walks to the given points, as a level's scene holds it.</summary>
	protected static Interaction_Patrol Unit(string name, Transform parent, float x, float z, params Vector3[] patrol)
	{
		GameObject go = new GameObject(name);
		go.tag = "enemyUnit";
		go.transform.parent = parent;
		go.transform.position = new Vector3(x, 0f, z);
		Crumble(go);
		go.AddComponent<SteeringAgentComponent>();
		Interaction_Patrol p = go.AddComponent<Interaction_Patrol>();
		p.m_patrolPoints = patrol.Select(v => { Transform t = new GameObject("point").transform; t.position = v; return t; }).ToArray();
		return p;
	}

	/// <summary>A level's sound effects: one source, three silent clips.</summary>
	protected static scrAudioMute Sfx()
	{
		scrAudioMute s = new GameObject("sfx").AddComponent<scrAudioMute>();
		s.sources = new[] { s.gameObject.AddComponent<AudioSource>() };
		s.clips = new AudioClip[3];
		s.volumes = new float[3];
		return s;
	}

	protected static GameObject Root(string name, Transform parent)
	{
		GameObject go = new GameObject(name);
		go.transform.parent = parent;
		return go;
	}

	/// <summary>The units standing under parent (spawned copies; templates are kept inactive).</summary>
	protected static Interaction_Patrol[] Active(GameObject parent)
	{
		return parent.GetComponentsInChildren<Interaction_Patrol>().Where(p => p != null && p.gameObject.active).ToArray();
	}

	/// <summary>What the hit that takes a unit's last life does.</summary>
	protected static void Kill(Component unit) { unit.GetComponent<scrCrumble3>().lives = 0; }

	/// <summary>The level takes control, then (after beforeStart) the game starts.</summary>
	protected void Begin(scrLevelControlBase level, System.Action beforeStart = null)
	{
		Engine.Step();
		level.StartControl();
		Engine.Step(2);
		if (beforeStart != null) beforeStart();
		Engine.Step();
		tk.StartGame();
		Engine.Step();
	}
}
