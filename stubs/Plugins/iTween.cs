// Stand-in for iTween: the tweens the game starts (a punch of scale, a shake of position) animated each frame
// over their time by a small component on the target, and Stop by tween type.
using System;
using UnityEngine;

public class iTween : MonoBehaviour
{
	string type, method;
	Vector3 amount, origin;
	float time, elapsed;

	public static void PunchScale(GameObject target, Vector3 amount, float time) { Launch(target, "punch", "scale", amount, time); }
	public static void ShakePosition(GameObject target, Vector3 amount, float time) { Launch(target, "shake", "position", amount, time); }

	/// <summary>Stops every running tween whose type (then method) starts with the given name, any case.</summary>
	public static void Stop(string type)
	{
		foreach (iTween t in FindObjectsOfType(typeof(iTween)))
			if ((t.type + t.method).StartsWith(type, StringComparison.OrdinalIgnoreCase)) t.Kill();
	}

	static void Launch(GameObject target, string type, string method, Vector3 amount, float time)
	{
		iTween t = target.AddComponent<iTween>();
		t.type = type; t.method = method; t.amount = amount; t.time = Mathf.Max(time, 0.0001f);
		t.origin = method == "scale" ? target.transform.localScale : target.transform.position;
		// A newer tween of the same kind replaces a running one and keeps its resting value.
		foreach (iTween old in target.GetComponents<iTween>())
			if (old != t && old.type == type && old.method == method) { t.origin = old.origin; old.Kill(); }
	}

	void Update()
	{
		elapsed += Time.deltaTime;
		float p = Mathf.Clamp01(elapsed / time), fade = 1f - p;
		if (method == "scale") transform.localScale = origin + amount * (Mathf.Sin(p * Mathf.PI * 4f) * fade);
		else transform.position = origin + Vector3.Scale(amount, UnityEngine.Random.insideUnitSphere) * fade;
		if (p < 1f) return;
		if (method == "scale") transform.localScale = origin; else transform.position = origin;
		Kill();
	}

	void Kill() { enabled = false; Destroy(this); }
}
