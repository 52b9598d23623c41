// The start: Unity's part for the game in src/. Launches the first scene, then takes the player's input from
// standard input, one line each, and runs frames. Output is what the game logs and what the GUI stand-in shows.
using System;
using System.Globalization;
using UnityEngine;
using UnityEngine.Simulation;

public static class Program
{
	const string Usage = "input: touch X1 Y1 X2 Y2 | mouse X1 Y1 X2 Y2 | key NAME | press PATH | answer BUTTON | run N | quit";

	public static void Main()
	{
		Scenes.Launch();
		Engine.Step(30);
		for (string line; !Engine.quitRequested && (line = Console.ReadLine()) != null;)
		{
			if (Console.IsInputRedirected) Console.WriteLine("> " + line);
			try { if (!Do(line)) break; }
			catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException) { Console.WriteLine(Usage); }
		}
		PlayerPrefs.Save();
	}

	/// <summary>Gives the game one line of the player's input and runs the frames it takes; false on quit.</summary>
	public static bool Do(string line)
	{
		string[] w = line.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
		string arg = w.Length > 1 ? w[1].Trim() : "";
		switch (w.Length == 0 ? "#" : w[0])
		{
			case "#": break;
			case "quit": return false;
			case "run": Engine.Step(int.Parse(arg)); break;
			case "touch": case "mouse": Drag(w[0] == "touch", Array.ConvertAll(arg.Split(' ', StringSplitOptions.RemoveEmptyEntries), s => float.Parse(s, CultureInfo.InvariantCulture))); break;
			case "key":
				Engine.Key(arg, true); Engine.Step();
				Engine.Key(arg, false); Engine.Step();
				break;
			case "press":
				GameObject go = GameObject.Find(arg);
				AutoSpriteControlBase control = go == null ? null : go.GetComponent<AutoSpriteControlBase>();
				if (control == null || !control.Press()) Console.WriteLine("No button to press at " + arg);
				Engine.Step();
				break;
			case "answer":
				if (!EtceteraAndroidManager.Answer(arg) && !EtceteraManager.Answer(arg)) Console.WriteLine("No alert button " + arg);
				Engine.Step();
				break;
			default: Console.WriteLine(Usage); break;
		}
		return true;
	}

	// one finger (or the left mouse button) down at the first point, moved to the second over 10 frames, let go there
	static void Drag(bool touch, float[] p)
	{
		for (int i = 0; i <= 11; i++)
		{
			float f = Mathf.Clamp01(i / 10f);
			Vector2 at = new Vector2(Mathf.Lerp(p[0], p[2], f), Mathf.Lerp(p[1], p[3], f));
			TouchPhase phase = i == 0 ? TouchPhase.Began : i == 11 ? TouchPhase.Ended : TouchPhase.Moved;
			if (touch) Engine.Touch(0, phase, at);
			else Engine.Mouse(phase, at);
			Engine.Step();
		}
	}
}
