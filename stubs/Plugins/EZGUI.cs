// Stand-in for the EZ GUI / SpriteManager 2 kit: sprites, labels, controls, panels and panel managers as
// MonoBehaviours. A press sends the control's message to its script as the kit does; what a player would see
// (a panel brought in or dismissed, a label's text) prints as one line, only when it changes.
using UnityEngine;

public interface IUIObject
{
	GameObject gameObject { get; }
}

public delegate void EZValueChangedDelegate(IUIObject obj);

public class SpriteRoot : MonoBehaviour
{
	public Color color = Color.white;
	protected bool m_hidden;

	public virtual void Hide(bool tf) { m_hidden = tf; }
	public virtual void SetColor(Color c) { color = c; }
}

public class PackedSprite : SpriteRoot { }

public class SpriteText : SpriteRoot
{
	public string text = "";
	public float characterSize = 1f, characterSpacing = 1f, lineSpacing = 1.1f;

	public string Text
	{
		get { return text; }
		set
		{
			value = value ?? "";
			if (value == text) return;
			text = value;
			Debug.Log("Label " + name + ": " + text);
		}
	}
	public float CharacterSpacing { get { return characterSpacing; } set { characterSpacing = value; } }
	public void SetCharacterSize(float size) { characterSize = size; }
	public void SetLineSpacing(float spacing) { lineSpacing = spacing; }
}

/// <summary>A control: a press (the host's or a test's tap) tells its change delegate and invokes its script's method.</summary>
public class AutoSpriteControlBase : SpriteRoot, IUIObject
{
	public MonoBehaviour scriptWithMethodToInvoke;
	public string methodToInvoke = "";
	public float delay;
	public bool controlIsEnabled = true;
	protected EZValueChangedDelegate changeDelegate;

	public Color Color { get { return color; } set { SetColor(value); } }
	public void SetValueChangedDelegate(EZValueChangedDelegate del) { changeDelegate = del; }

	/// <summary>A tap on the control; hidden, disabled or inactive controls take no input. Returns whether it acted.</summary>
	public bool Press()
	{
		if (!controlIsEnabled || m_hidden || !gameObject.activeInHierarchy) return false;
		Pressed();
		if (changeDelegate != null) changeDelegate(this);
		if (scriptWithMethodToInvoke != null && methodToInvoke != "") scriptWithMethodToInvoke.Invoke(methodToInvoke, delay);
		return true;
	}
	protected virtual void Pressed() { }
}

public class UIButton : AutoSpriteControlBase { }

public class UIStateToggleBtn : AutoSpriteControlBase
{
	public string[] states = { "On", "Off" };
	int curState;

	public int StateNum { get { return curState; } }
	public string StateName { get { return states[curState]; } }
	public void SetToggleState(int s) { curState = Mathf.Clamp(s, 0, states.Length - 1); }
	protected override void Pressed() { curState = (curState + 1) % states.Length; }
}

public class UIPanelTab : AutoSpriteControlBase
{
	public UIPanelManager panelManager;
	public UIPanel panel;
	bool on;

	public bool Value
	{
		get { return on; }
		set { on = value; if (on && panelManager != null && panel != null) panelManager.BringIn(panel); }
	}
	protected override void Pressed() { Value = true; }
}

public class UIProgressBar : AutoSpriteControlBase
{
	float val;
	public float Value { get { return val; } set { val = Mathf.Clamp01(value); } }
}

public class UISlider : AutoSpriteControlBase
{
	float val;
	public float Value { get { return val; } set { val = Mathf.Clamp01(value); } }
}

public class UIScrollList : MonoBehaviour
{
	public GameObject[] sceneItems = new GameObject[0];
	float scrollPos;
	public float ScrollPosition { get { return scrollPos; } set { scrollPos = Mathf.Clamp01(value); } }
}

public class UIPanel : MonoBehaviour
{
	public bool deactivateAllOnDismiss;
	bool shown;

	public void BringIn()
	{
		if (!gameObject.active) gameObject.SetActiveRecursively(true);
		if (shown) return;
		shown = true;
		Debug.Log("Panel: " + name);
	}
	public void Dismiss()
	{
		if (deactivateAllOnDismiss) gameObject.SetActiveRecursively(false);
		if (!shown) return;
		shown = false;
		Debug.Log("Panel dismissed: " + name);
	}
}

public class UIPanelManager : MonoBehaviour
{
	UIPanel current;

	public UIPanel CurrentPanel { get { return current; } }
	public void BringIn(UIPanel panel)
	{
		if (current != null && current != panel) current.Dismiss();
		current = panel;
		if (panel != null) panel.BringIn();
	}
	public void BringIn(string panelName)
	{
		foreach (UIPanel p in GetComponentsInChildren<UIPanel>(true))
			if (p.name == panelName) { BringIn(p); return; }
		Debug.LogWarning("UIPanelManager " + name + ": no panel named " + panelName);
	}
	public void Dismiss()
	{
		if (current != null) current.Dismiss();
		current = null;
	}
}
