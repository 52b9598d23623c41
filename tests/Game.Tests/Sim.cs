using System;
using System.Collections.Generic;
using System.IO;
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
