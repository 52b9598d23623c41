/*
 * Keeps per-button tap counters and timing arrays, allocated at start to match the buttons array;
 * Update does no work.
 */
using UnityEngine;

public class scrButtonBar : MonoBehaviour
{
	private static float tapTimeDelta = 0.3f;
	public UIButton[] buttons;
	
	public int [] tapCount;
	float [] tapTimeWindow;
	float [] fingerDownTime;
	
	public bool dirty;
	public int didTap;
	
	protected bool underRemoteControl;
	
	void Start()
	{
		ResetButtons();
	}
	
	private void ResetButtons()
	{
		tapCount = new int[buttons.Length];
		tapTimeWindow = new float[buttons.Length];
		fingerDownTime = new float[buttons.Length];
	}
	
	void Update()
	{
		
	}
}
