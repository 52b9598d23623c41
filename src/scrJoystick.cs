/*
 * Each frame, the stick claims the first finger that begins inside the circle and, while that
 * finger stays down, reports its offset in radius units, capped at length 1. When no claimed
 * finger is held, all readings reset.
 */
using UnityEngine;

// an on-screen stick: a touch that begins within radius of center drives it until it lifts
public class scrJoystick : MonoBehaviour
{
	public Vector2 center;
	public float radius = 64.0f;
	public Vector2 position;
	public int tapCount;
	
	private int fingerId = -1;
	
	public bool IsFingerDown()
	{
		return fingerId != -1;
	}
	
	void Update()
	{
		bool held = false;
		for(int i = 0; i < Input.touchCount; i++)
		{
			Touch touch = Input.GetTouch(i);
			if(fingerId == -1 && touch.phase == TouchPhase.Began && (touch.position - center).magnitude <= radius)
			{
				fingerId = touch.fingerId;
			}
			if(touch.fingerId == fingerId && touch.phase != TouchPhase.Ended && touch.phase != TouchPhase.Canceled)
			{
				held = true;
				tapCount = touch.tapCount;
				// With radius 64, a touch 96 pixels right of center gives (1.5, 0), which is then
				// clamped to (1, 0).
				position = (touch.position - center) / radius;
				if(position.magnitude > 1f)
				{
					position = position.normalized;
				}
			}
		}
		if(!held)
		{
			fingerId = -1;
			position = Vector2.zero;
			tapCount = 0;
		}
	}
}
