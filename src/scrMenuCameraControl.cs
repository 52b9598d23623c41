using UnityEngine;

public class scrMenuCameraControl : MonoBehaviour
{
	// Use this for initialization
	private void Start ()
	{
		
	}
	
	// Update is called once per frame
	private void Update ()
	{
		if (scrollTimer > 0f)
		{
			float step = Mathf.Min(Time.deltaTime, scrollTimer);
			scrollTimer -= step;
			scrollCamera.transform.position += scrollVectors[scrollIndex] * (step / scrollTimes[scrollIndex]);
		}
	}
	
	/// <summary>
	/// Moves scrollCamera by scrollVectors[0] over scrollTimes[0] (down: entry 1); both need at least two entries.
	/// </summary>
	public void ScrollCameraUp()
	{
		scrollIndex = 0;
		scrollTimer = scrollTimes[0];
	}
	
	public void ScrollCameraDown()
	{
		scrollIndex = 1;
		scrollTimer = scrollTimes[1];
	}
	
	public Vector3[] scrollVectors;
	public float[] scrollTimes;
	public Camera scrollCamera;
	
	protected float scrollOffset;
	protected float scrollTimer;
	protected int scrollIndex;
}
