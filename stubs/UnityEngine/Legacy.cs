// Stand-in for the Unity engine: legacy and platform parts. Resources.Load finds only what
// the host registered; there is no network, so WWW ends at once with an error; the iPhone settings answer for a
// device that is not an iPhone and a movie plays nothing.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class GUIText : Behaviour { }

	public static class Resources
	{
		internal static readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();
		/// <summary>The asset registered under path when it is of type; otherwise null.</summary>
		public static Object Load(string path, Type type)
		{
			Object o;
			if (assets.TryGetValue(path, out o) && type.IsInstanceOfType(o)) return o;
			Debug.LogWarning("Resources.Load: nothing at " + path);
			return null;
		}
	}

	public class AssetBundle : Object { }

	/// <summary>A download: with no network it is done at once, with an error and no asset bundle.</summary>
	public class WWW : AsyncOperation
	{
		public string url { get; private set; }
		public string error { get; private set; }
		public AssetBundle assetBundle { get { return null; } }
		public WWW(string url)
		{
			this.url = url;
			error = "Couldn't resolve host (no network): " + url;
			isDone = true;
		}
		public static WWW LoadFromCacheOrDownload(string url, int version) { return new WWW(url); }
	}

	public enum iPhoneGeneration
	{
		Unknown, iPhone3G, iPhone3GS, iPodTouch2Gen, iPodTouch3Gen, iPad1Gen, iPhone4, iPodTouch4Gen, iPad2Gen,
		iPhone4S, iPad3Gen
	}

	public static class iPhoneSettings
	{
		/// <summary>Unknown: the device is not an iPhone.</summary>
		public static iPhoneGeneration generation { get { return iPhoneGeneration.Unknown; } }
		public static bool screenCanDarken = true;
	}

	public enum iPhoneMovieControlMode { CancelOnTouch }

	public static class iPhoneUtils
	{
		public static void PlayMovie(string path, Color bgColor, iPhoneMovieControlMode controlMode) { }
	}
}

namespace UnityEngine.Simulation
{
	public static partial class Engine
	{
		/// <summary>Makes asset found by Resources.Load(path, type).</summary>
		public static void AddResource(string path, Object asset) { Resources.assets[path] = asset; }
	}
}
