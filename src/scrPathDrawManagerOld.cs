using UnityEngine;
using System.Collections;

/// <summary>
/// Turns touches or left mouse presses into drawn ground paths or into input for a picked receiver,
/// keeping one state slot per finger id.
/// </summary>
public class scrPathDrawManagerOld : MonoBehaviour {
	
	// camera //
	public GameObject mainCamera;
	
	// TimeKeeper Object //
	private scrTimeKeeper sTK;

	// taps
	private int tapCount;
	private float tapTimeDelta = 0.3f;
	private float tapTimeWindow;

	// touches
	private int maxTouches = 15;
	public bool logTouches;

	// Stylised Entity Definitions //
	private class PdmRecordedTouch {
		public float time;
		public int finger;
		public Vector3 pos;
		public TouchPhase phase;
		public int tapCount;
		public GameObject obj;
		public scrPathDrawReceiverOld recv;
	}
	
	private class PdmAverageTouch {
		public float startTime;
		public int finger;
		public Vector3 pos;
		public Vector3 vel;
		public TouchPhase phase;
		public GameObject obj;
		public scrPathDrawReceiverOld recv;
	}

	// Tracking for touches
	private int[] latchedTouches = new int[15];	// 0 = available, 1 = path, 2 = average, 3 = path_picked, 4 = average_picked
	public GUIText debugText;
	public bool keyboardInput;
	public bool onlyLatchPicks;
	public bool keepAllPaths;
	private bool mouseWasDown;

	// Multiple touch tracking //
	private ArrayList[] recordedTouches = new ArrayList[15];	// score of recorded touches for each finger
	private ArrayList pathList = new ArrayList();	// completed paths
	private PdmAverageTouch[] averageTouches = new PdmAverageTouch[15];
	
	// Picking new entity to follow paths //
	public bool latchPicks = true;
	public LineRenderer pathRenderer;
	private Vector3[] lastPathPoint = new Vector3[15];
	
	public int pickerLayer;
	private scrPathDrawReceiverOld[] latchedRecv = new scrPathDrawReceiverOld[15];
	
	// messenger
	public string delegateGameObjectFunctionName;
	
	//-----------------------------------
	// Methods
	//-----------------------------------
	
	public int latchedFingerCount = 0;
	
	// Use this for initialization
	void Awake () {
		
		// TKM //
		sTK = FindObjectOfType(typeof(scrTimeKeeper)) as scrTimeKeeper;
		
		latchedFingerCount = 0;
		
	}
	
	/// <summary>
	/// Frees a finger slot; the count only drops when the slot was latched, so calling this twice
	/// on one finger does not push it below the real number.
	/// </summary>
	public void ClearFingerID( int fid ) {
		latchedRecv[fid] = null;
		
		if( latchedTouches[fid] != 0 ) {
			latchedFingerCount--;
		}
		
		latchedTouches[fid] = 0;
	}
	
	/// <summary>
	/// Vertex 0 is this object's own position and the recorded points follow, so N points give N+1
	/// vertices.
	/// </summary>
	private void CreateDrawPath( int fingerId ) {
		if( recordedTouches[fingerId].Count > 0 ) {
			pathRenderer.enabled = true;
			pathRenderer.SetVertexCount( recordedTouches[fingerId].Count + 1 );
			pathRenderer.SetPosition( 0, transform.position );
			for ( int i=0; i<recordedTouches[fingerId].Count; ++i ) {
				pathRenderer.SetPosition( i+1, ((PdmRecordedTouch)(recordedTouches[fingerId][i])).pos );
			}
		} else {
			pathRenderer.enabled = false;
			pathRenderer.SetVertexCount( 0 );
		}
	}

	/// <summary>
	/// Only layer 8 is hit; a miss returns Vector3.zero, which AddPathPoint does not keep.
	/// </summary>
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
	
	private void AveragePathPoint( Vector2 touch, TouchPhase phase, int finger ) {
	}
	
	private void AddPathPoint( Vector2 touch, TouchPhase phase, int finger ) {
		// look for ground
		PdmRecordedTouch touchEntry = new PdmRecordedTouch();
		touchEntry.pos = FindGround( touch );
		
		// check if the ground was hit and the point is far enough from the finger's last point
		if( touchEntry.pos != Vector3.zero && ( recordedTouches[finger].Count == 0 || ( touchEntry.pos-lastPathPoint[finger] ).sqrMagnitude > 1.5f ) ) {
			touchEntry.time = sTK.f_time;
			touchEntry.finger = finger;
			touchEntry.phase = phase;
			touchEntry.tapCount = 1;
			recordedTouches[finger].Add( touchEntry );
			lastPathPoint[finger] = touchEntry.pos;
		}
	}
	
	private void FinishPath( int finger ) {
		pathList.Add( recordedTouches[finger] );
	}

	
	//-----------------------------------
	// Execution
	//-----------------------------------
	
	private void ProcessTouches() {
		
		// Process touches
		int numTouches = 1;
		Touch t = new Touch();

		int fingerId = 0;
		TouchPhase phase = TouchPhase.Stationary;

		int touchTapCount = 1;
		
		// An inactive or missing camera skips the whole frame, including Ended phases, so fingers
		// that lift in that frame stay latched.
		if( mainCamera == null || !mainCamera.active ) {
			return;
		}
		
		// The mouse stands in for finger 0 only off device; with no button held, phase stays
		// Stationary and nothing is sent.
		if( keyboardInput && Application.platform != RuntimePlatform.IPhonePlayer && Application.platform != RuntimePlatform.Android ) {
			// Allow mouse clicks to be processed as touches
			if( Input.GetMouseButton(0) ) {
				numTouches = 1;
				fingerId = 0;
				if( !mouseWasDown ) {
					phase = TouchPhase.Began;
				} else {
					phase = TouchPhase.Moved;
				}
				
			}	
			
			if( Input.GetMouseButtonUp(0) ) {
				numTouches = 1;
				fingerId = 0;
				phase = TouchPhase.Ended;
			}
		} else {
			// handle multiple simultaneous touches and fingers
			numTouches = Input.touchCount;
		}

		for( int n=0; n<numTouches; ++n ) {

			// iPhone touches
			Vector2 position;
		
			if( keyboardInput && Application.platform != RuntimePlatform.IPhonePlayer && Application.platform != RuntimePlatform.Android ) {
				// Get position from mouse location
				position = (Vector2)Input.mousePosition;
			} else {
				// Get position from touches.
				t = Input.GetTouch( n );
				position = t.position;
				fingerId = t.fingerId;
				phase = t.phase;
				touchTapCount = t.tapCount;
			}
			
			// Finger ids at or above 15 wrap, for example id 17 maps to slot 2 and may share it
			// with finger 2.
			if( fingerId >= maxTouches ) {
				fingerId %= maxTouches;
			}
			
			// pick object under the touch

			// enable if the object is the ground and we're creating a path
			bool createPath = false;
			RaycastHit hit = new RaycastHit();
			
			// Only Began can start a latch; touches that begin while a slot is still latched
			// overwrite it and add to the count again.
			if( phase == TouchPhase.Began ) {
				if( latchPicks ) {
					// latch to the picker layer ---------------
					// 1 << pickerLayer is the int equivalent of this bitmask
					int layerMask = 1 << pickerLayer;
					Ray ray = mainCamera.camera.ScreenPointToRay( new Vector3( position.x, position.y ) );
					if( Physics.Raycast( ray, out hit, 1000.0f, layerMask ) && hit.transform.gameObject.GetComponent("scrPathDrawReceiverOld") != null ) {
						// latch to an entity object that controls paths
						createPath = true;
						if( keepAllPaths ) {
							latchedTouches[fingerId] = 3;
							latchedFingerCount++;
						} else {
							latchedTouches[fingerId] = 4;
							latchedFingerCount++;
						}
					} else {
						// latch to background
						if( !onlyLatchPicks ) {
							createPath = true;
							latchedTouches[fingerId] = 1;
							latchedFingerCount++;
						}
					}
				} else {
					// no latching, any touch works as a new path
					createPath = true;
					latchedTouches[fingerId] = 1;
					latchedFingerCount++;
				}
			}
			
			// count taps
			if( createPath ) {
				// A new path inside 0.3 s of the last one adds a tap, otherwise the window
				// restarts. Nothing in this file counts tapTimeWindow down.
				if( tapTimeWindow > 0 ) {
					// time window for the tap is active; increment the tap count since the whole window is filled
					tapCount++;
				} else {
					// start the timing window
					tapCount = 1;
					tapTimeWindow = tapTimeDelta;
				}
	
				if( latchedTouches[fingerId] == 1 ) {
					recordedTouches[fingerId] = new ArrayList();
					AddPathPoint( position, phase, fingerId );
				} else if( latchedTouches[fingerId] == 2 ) {
					averageTouches[fingerId] = new PdmAverageTouch();
					AveragePathPoint( position, phase, fingerId );
				} else if( latchedTouches[fingerId] == 3 ) {
					// hit is only filled by the picker raycast on Began; states 3 and 4 are set
					// only when that raycast found a receiver.
					latchedRecv[fingerId] = hit.transform.gameObject.GetComponent("scrPathDrawReceiverOld") as scrPathDrawReceiverOld;
					latchedRecv[fingerId].AddPathPoint( position, phase, fingerId );
				} else {
					latchedRecv[fingerId] = hit.transform.gameObject.GetComponent("scrPathDrawReceiverOld") as scrPathDrawReceiverOld;
					latchedRecv[fingerId].AveragePathPoint( position, phase, fingerId );
				}
			} else if( latchedTouches[fingerId] > 0 ) {
				// we're not creating a path
				if( touchTapCount > tapCount ) {
					tapCount = touchTapCount;
				}
				
				if( phase == TouchPhase.Stationary ) {
					// if the object is stationary, and we want taps to keep pace with the object, send tap info
					if( latchedTouches[fingerId] == 1 ) {
						
					} else if( latchedTouches[fingerId] == 2 ) {
						
					} else {
						// A held finger on a picked receiver only refreshes its phase; the path
						// and average states ignore Stationary.
						latchedRecv[fingerId].avePhase = phase;

					}
				} else if( phase == TouchPhase.Moved ) {
					if( latchedTouches[fingerId] == 1 ) {
						AddPathPoint( position, phase, fingerId );
					} else if( latchedTouches[fingerId] == 2 ) {
						AveragePathPoint( position, phase, fingerId );
					} else if( latchedTouches[fingerId] == 3 ) {
						latchedRecv[fingerId].AddPathPoint( position, phase, fingerId );
					} else {
						latchedRecv[fingerId].AveragePathPoint( position, phase, fingerId );
					}
				} else if( phase == TouchPhase.Ended ) {
					if( latchedTouches[fingerId] == 1 ) {
						AddPathPoint( position, phase, fingerId );
						FinishPath( fingerId );
					} else if( latchedTouches[fingerId] == 2 ) {
						AveragePathPoint( position, phase, fingerId );
						FinishPath( fingerId );
					} else if( latchedTouches[fingerId] == 3 ) {
						latchedRecv[fingerId].AddPathPoint( position, phase, fingerId );
						latchedRecv[fingerId].FinishPath( fingerId );
					} else {
						latchedRecv[fingerId].AveragePathPoint( position, phase, fingerId );
						latchedRecv[fingerId].FinishPath( fingerId );
					}
					
					// The slot is released after the receiver is told, so the receiver still sees
					// its last point before the slot is reset.
					if( latchedTouches[fingerId] != 0 ) {
						latchedFingerCount--;
					}
					
					latchedTouches[fingerId] = 0;
					latchedRecv[fingerId] = null;
				} else if( phase == TouchPhase.Canceled ) {
					// Canceled ends the path with no final point, and state 4 passes the phase on
					// to its receiver; the slot is still freed.
					if( latchedTouches[fingerId] == 1 ) {
						FinishPath( fingerId );
					} else if( latchedTouches[fingerId] == 3 ){
						latchedRecv[fingerId].FinishPath( fingerId );
					} else if( latchedTouches[fingerId] == 4 ){
						latchedRecv[fingerId].avePhase = phase;
					}
					
					if( latchedTouches[fingerId] != 0 ) {
						latchedFingerCount--;
					}
					latchedTouches[fingerId] = 0;
					latchedRecv[fingerId] = null;
				}
			}
			
			
			if( logTouches ) {
				Debug.Log ( string.Format( "Touch: {0}   ID: {1}   Phase:{2}   Position:{3}   Delta:{4}   @  {5}", n, fingerId, phase, position, Input.mousePosition, sTK.f_time ) );
			}
		}
		
		// Uses the phase of the last touch handled this frame, which is what the mouse branch
		// reads as "held" on the next frame.
		mouseWasDown = phase == TouchPhase.Began || phase == TouchPhase.Moved;
	}
	
	// Update is called once per frame
	void Update () {
		if( !sTK.b_paused ) {
			ProcessTouches();
		}
	}
}
