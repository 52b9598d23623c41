/*
 * Smooths one touch's screen-space movement into a position, velocity and phase that other code
 * can read, and stores the manager that assigned its finger id so it can release that id.
 */
using UnityEngine;

public class scrPathDrawReceiver : MonoBehaviour {
	// camera //
	private GameObject mainCamera;

	// delta times //
	private float tapTimeDelta = 0.3f;

	// TimeKeeper Object //
	private scrTimeKeeper sTK;
	
	// taps //
	private int tapCount;
	
	// targeting //
	public int fingerId;
	public Vector3 avePos;
	public Vector3 aveVel;
	public TouchPhase avePhase;

	// helpers //
	protected scrPathDrawManager _pdm;	// reference to the PDM, set by the PDM
	/// <summary>
	/// Set true by InitVars and cleared only by a Began touch, so moves and ends that arrive before
	/// a Began are ignored.
	/// </summary>
	protected bool needsNewTouch;
	
	void Awake() {
		mainCamera = GameObject.Find("Main Camera");
		
		// TKM //
		sTK = FindObjectOfType(typeof(scrTimeKeeper)) as scrTimeKeeper;
		
		_pdm = null;
		
		InitVars();
		
	}
	
	public void InitVars() {
		avePos = Vector3.zero;
		aveVel = Vector3.zero;
		avePhase = TouchPhase.Stationary;
		needsNewTouch = true;
	}
	
	public void SetFingerID( scrPathDrawManager pdm, int fid ) {
		_pdm = pdm;
		fingerId = fid;
	}
	
	private void ClearFingerID() {
		_pdm.ClearFingerID( fingerId );
		fingerId = -1;
	}
	
	//-----------------------------------
	// Execution
	//-----------------------------------
	
	public void AveragePathPoint( Vector2 touch, TouchPhase phase, int finger ) {
		if( phase == TouchPhase.Began ) {
			needsNewTouch = false;
			aveVel = Vector3.zero;
			avePos = touch;
			avePhase = phase;
		} else if( !needsNewTouch ) {
			Vector3 nextVel = new Vector3( touch.x, touch.y, 0 ) - avePos;
			// The factor is frame time times ten, clamped by Lerp: at 0.05 s aveVel moves halfway
			// to nextVel; at 0.1 s or more it becomes nextVel.
			aveVel = Vector3.Lerp( aveVel, nextVel, sTK.f_deltaTime*10 );
			
			avePos = touch;
			avePhase = phase;
		}
	}	
}
