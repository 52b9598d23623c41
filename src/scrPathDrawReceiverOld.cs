using UnityEngine;
using System.Collections;

/// <summary>
/// Holds the unit's own ground path, follows it point by point, and keeps a smoothed touch average.
/// </summary>
public class scrPathDrawReceiverOld : MonoBehaviour {
	// camera //
	private GameObject mainCamera;
	
	// TimeKeeper Object //
	private scrTimeKeeper sTK;
	
	// delta times and taps //
	private float tapTimeDelta = 0.3f;
	private float tapTimeWindow;
	
	// tap tracking variables //
	private Vector2 fingerDownPos;
	private float fingerDownTime;
	private float lastTouchTime;
	private int tapCount;
	public bool logTouches;
	public GUIText debugText;
	public bool keyboardInput;
	public bool onlyLatchPicks;
	public bool keepAllPaths;
	private bool mouseWasDown;
	
	// Path Follower Variables //
	public int fingerId;
	public LineRenderer pathRenderer;
	public class RecordedTouch {
		public float time;
		public int finger;
		public Vector3 pos;
		public TouchPhase phase;
		public int tapCount;
		public GameObject obj;
	}
	public int pickerLayer;
	private Vector3 lastPathPoint;
	private int lastFingerId = -1;
	
	// Gameplay Variables //
	public float speed = 10;
	private float smooth = 5.0f;
	public string delegateGameObjectFunctionName;
	
	// helpers //
	protected scrPathDrawManager _pdm;	// reference to the PDM, set by the PDM
	
	// helpful vectors and functions //
	private float firstDeltaTime = 0.5f;
	
	// targeting variables //
	private Vector3 targetPos;
	private Vector3 targetDir;
	private bool newPath;

	// path data //
	public Vector3 avePos;
	public Vector3 aveVel;
	public TouchPhase avePhase;
	private ArrayList recordedTouches = new ArrayList();
	private float lastDist = 9999999.0f;
	
	// Use this for initialization
	void Start () {
		
	}
	
	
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
		
		// The slot is freed only once a manager has been attached through SetFingerID.
		if( _pdm != null ) {
			ClearFingerID();
		}
	}

	public void SetFingerID( scrPathDrawManager pdm, int fid ) {
		_pdm = pdm;
		fingerId = fid;
	}
	
	private void ClearFingerID() {
		_pdm.ClearFingerID( fingerId );
		fingerId = -1;
	}
	
	private void CreateDrawPath() {
		if( recordedTouches.Count > 0 ) {
			pathRenderer.enabled = true;
			pathRenderer.SetVertexCount( recordedTouches.Count + 1 );
			pathRenderer.SetPosition( 0, transform.position );
			for ( int i=0; i<recordedTouches.Count; ++i ) {
				pathRenderer.SetPosition( i+1, ((RecordedTouch)(recordedTouches[i])).pos );
			}
		} else {
			pathRenderer.enabled = false;
			pathRenderer.SetVertexCount( 0 );
		}
	}
	
	private Vector3 FindGround( Vector2 touch ) {
		// cast from the main camera through the position of the touch into the world
		int groundLayer = 1 << 8;
		Ray ray = mainCamera.camera.ScreenPointToRay( new Vector3( touch.x, touch.y ) );
		RaycastHit hit = new RaycastHit();
		
		if( Physics.Raycast( ray, out hit, 1000.0f, groundLayer ) ) {
			// raise the point slightly and return
			Vector3 finalPos = hit.point;
			finalPos.y += 1;
			return finalPos;
		}
		
		return Vector3.zero;
		
	}
	
	// a different abstraction of the path where the sender doesn't have to be the one doing the following
	public void AveragePathPoint( Vector2 touch, TouchPhase phase, int finger ) {
		// Began resets velocity so a new press does not carry speed over from the previous one.
		if( phase == TouchPhase.Began ) {
			aveVel = Vector3.zero;
		} else {
			// avePos is in screen pixels, so aveVel is in pixels per sample and not in world
			// units.
			Vector3 nextVel = new Vector3( touch.x, touch.y, 0 ) - avePos;
			aveVel = Vector3.Lerp( aveVel, nextVel, sTK.f_deltaTime*10 );
		}
		avePos = touch;
		avePhase = phase;
	}
	
	public void AddPathPoint( Vector2 touch, TouchPhase phase, int finger ) {
		// look for ground
		RecordedTouch touchEntry = new RecordedTouch();
		touchEntry.pos = FindGround( touch );
		
		// check if the ground was hit and the point is far enough from last point
		if( touchEntry.pos != Vector3.zero && ( recordedTouches.Count == 0 || ( touchEntry.pos-lastPathPoint ).sqrMagnitude > 1.5f ) ) {
			touchEntry.time = sTK.f_time;
			touchEntry.finger = finger;
			touchEntry.phase = phase;
			touchEntry.tapCount = 1;
			recordedTouches.Add( touchEntry );
			lastPathPoint = touchEntry.pos;
		}
	}
	
	public void FinishPath( int finger ) {
		avePhase = TouchPhase.Ended;
	}
	
	//-----------------------------------
	// Execution
	//-----------------------------------
	
	private void MoveAlongPath() {
		// Needs more than two points while the mouse is held, or any point once it is released;
		// mouseWasDown is only ever cleared here.
		if( ( recordedTouches.Count > 0 && !mouseWasDown ) || recordedTouches.Count > 2 ) {
			// only accept paths with more than one point;
			// set a new target
			if( newPath ) {
				newPath = false;
				targetPos = ((RecordedTouch)(recordedTouches[0])).pos;
				targetDir = (targetPos-transform.position).normalized;
			}
			
			rigidbody.MovePosition( rigidbody.position + targetDir * speed * sTK.f_deltaTime );
			if( targetDir != Vector3.zero ) {
				transform.rotation = Quaternion.Slerp( transform.rotation, Quaternion.LookRotation( targetDir ), sTK.f_deltaTime * smooth );
			}

			float fDist = (targetPos-transform.position).sqrMagnitude;
			// The target is counted as passed once the squared distance begins to grow again,
			// which avoids depending on any arrival radius.
			if( fDist > lastDist ) {
				// pass the target
				recordedTouches.RemoveAt( 0 );
				if( recordedTouches.Count > 0 ) {
					targetPos = ((RecordedTouch)recordedTouches[0]).pos;
				} else {
					// With no points left the target becomes the current spot and the direction is
					// zero, so the unit stops.
					targetPos = transform.position;
				}
				targetDir = (targetPos-transform.position).normalized;
				
				CreateDrawPath();
				// The large sentinel makes the first distance check after a target switch always
				// count as approaching.
				lastDist = 9999999.0f;
			} else {
				lastDist = fDist;
			}
		} else {

			// no recorded touches
			rigidbody.MovePosition( rigidbody.position + targetDir * speed * sTK.f_deltaTime );
			// A stopped unit (zero direction) keeps its heading.
			if( targetDir != Vector3.zero ) {
				transform.rotation = Quaternion.Slerp( transform.rotation, Quaternion.LookRotation( targetDir ), sTK.f_deltaTime * smooth );
			}
		}
	}
	
	void ResetTarget( Vector3 pos ) {
		recordedTouches = new ArrayList();
		targetPos = pos;
		targetDir = (targetPos-transform.position).normalized;
		mouseWasDown = false;
		pathRenderer.enabled = false;
	}
}
