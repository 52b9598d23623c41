// Stand-in for the Prime31 Etcetera plug-ins (iOS EtceteraBinding, Android EtceteraAndroid): OS alerts, web
// views, movies and spinners print what the player would see; an open alert waits until the host or a test
// answers it with one of its buttons, which raises the manager's button event.
using System;
using UnityEngine;

static class OsAlert
{
	static string[] open;

	internal static void Show(string title, string message, params string[] buttons)
	{
		open = buttons;
		Debug.Log("Alert: " + title + (string.IsNullOrEmpty(message) ? "" : " - " + message) + " [" + string.Join(" | ", buttons) + "]");
	}

	/// <summary>Closes the open alert with a press of label; false when no alert shows that button.</summary>
	internal static bool Answer(string label, Action<string> clicked)
	{
		if (open == null || Array.IndexOf(open, label) < 0) return false;
		open = null;
		if (clicked != null) clicked(label);
		return true;
	}
}

public static class EtceteraBinding
{
	static int reviewAsks;
	static bool spinning;

	public static void showActivityView() { Spin(true); }
	public static void hideActivityView() { Spin(false); }
	static void Spin(bool on)
	{
		if (spinning != on) Debug.Log(on ? "Activity indicator shown" : "Activity indicator hidden");
		spinning = on;
	}
	public static void showAlertWithTitleMessageAndButtons(string title, string message, string cancelButton, string otherButton)
	{
		OsAlert.Show(title, message, cancelButton, otherButton);
	}
	public static void showWebPage(string url) { Debug.Log("Web page: " + url); }

	/// <summary>Asks for a rating once the app has asked this often and run this many hours.</summary>
	public static void askForReview(int launchesUntilPrompt, int hoursUntilPrompt, string title, string message, string iTunesUrl)
	{
		if (++reviewAsks >= launchesUntilPrompt && Time.realtimeSinceStartup >= hoursUntilPrompt * 3600f)
			OsAlert.Show(title, message, "No thanks", "Rate");
	}
}

public static class EtceteraManager
{
	public static event Action<string> alertButtonClicked;

	/// <summary>The player presses a button of the open alert.</summary>
	public static bool Answer(string label) { return OsAlert.Answer(label, alertButtonClicked); }
}

public static class EtceteraAndroid
{
	public enum ScalingMode { Fill }

	public static void showAlert(string title, string message, string positiveButton) { OsAlert.Show(title, message, positiveButton); }
	public static void showAlert(string title, string message, string positiveButton, string negativeButton)
	{
		OsAlert.Show(title, message, positiveButton, negativeButton);
	}
	public static void hideProgressDialog() { }
	public static void showWebView(string title, string url) { Debug.Log("Web view: " + title + " " + url); }
	public static void playMovie(string pathOrUrl, uint bgColor, bool showControls, ScalingMode scalingMode, bool closeOnTouch)
	{
		Debug.Log("Movie: " + pathOrUrl);
	}
}

public static class EtceteraAndroidManager
{
	public static event Action<string> alertButtonClickedEvent;

	/// <summary>The player presses a button of the open alert.</summary>
	public static bool Answer(string label) { return OsAlert.Answer(label, alertButtonClickedEvent); }
}
