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
		
	}
	
	/// <summary>
	/// Only sets the timer from scrollTimes[0]; scrollTimes needs at least two entries.
	/// </summary>
	public void ScrollCameraUp()
	{
		scrollTimer = scrollTimes[0];
	}
	
	public void ScrollCameraDown()
	{
		scrollTimer = scrollTimes[1];
	}
	
	public Vector3[] scrollVectors;
	public float[] scrollTimes;
	public Camera scrollCamera;
	
	protected float scrollOffset;
	protected float scrollTimer;
}
