/*
 * Records a path drawn with the mouse or touches over the ground and shows it with a LineRenderer.
 * Update, unless paused, runs ProcessTouches, which folds each input into finger slots 0–4. A slot
 * latches when its touch begins; with onlyLatchPicks, that happens only on a hit against
 * pickerLayer. A recording finger appends ground points and stores its list in pathList on end or
 * cancel. MoveAlongPath steers the rigidbody through one finger's points, and ResetTarget clears a
 * finger's path.
 */
using UnityEngine;
using System.Collections;

public class scrPathDrawController : MonoBehaviour {
	
	private float tapTimeDelta = 0.3f;  			//time allowed between two taps (double tap = run speed & range)
	private float firstDeltaTime = 0.5f;
	private int maxTouches = 5;					//maximum simultaneous inputs
	private int lastFingerId = -1;
	private int tapCount;
	private GameObject mainCamera;
	private scrTimeKeeper sTK;
	
	private float tapTimeWindow;
	private Vector2 fingerDownPos;
	private float fingerDownTime;
	private float lastTouchTime;
	
	public bool logTouches; //output raw data to check pinpoint error?
	public GUIText debugText;
	public bool keyboardInput;
	public bool onlyLatchPicks;
	public bool keepAllPaths=false;
	
	private bool mouseWasDown=false;
	public LineRenderer pathRenderer;
	/// <summary>
	/// Last kept point per finger slot, used for the spacing test.
	/// </summary>
	private Vector3[] lastPathPoint = new Vector3[5];
	
	public int pickerLayer;
	public string delegateGameObjectFunctionName;
	
	void Start () {
	}
	
	/// <summary>
	/// Per slot: 0 free, 1 recording a path, 2 latched through a pick without keepAllPaths.
	/// </summary>
	private int[] latchedTouches = new int[5];
	/// <summary>
	/// Lists are null until the finger's first recording Began creates one.
	/// </summary>
	private ArrayList[] recordedTouches=new ArrayList[5];
	private ArrayList pathList=new ArrayList();
	void Awake(){
		mainCamera = GameObject.Find("Main Camera");
		recordedTouches = new ArrayList[5];
		sTK=FindObjectOfType(typeof(scrTimeKeeper)) as scrTimeKeeper;
	}
	
	/// <summary>
	/// Vertex 0 is this object's position, then each point, so 3 points give 4 vertices; one
	/// renderer is shared by every finger.
	/// </summary>
	private void CreateDrawPath(int fingerId){
		if(recordedTouches[fingerId].Count>0){
			pathRenderer.enabled = true;
			pathRenderer.SetVertexCount(recordedTouches[fingerId].Count + 1);
			pathRenderer.SetPosition(0,transform.position);
			for(int i=0; i<recordedTouches[fingerId].Count; i++){
				pathRenderer.SetPosition(i+1,(recordedTouches[fingerId][i] as RecordedTouch).pos);
			}
		}else{
			pathRenderer.enabled = false;
			pathRenderer.SetVertexCount(0);
		}
	}
	
	/// <summary>
	/// Ray against layer 8 up to 1000 units; the hit point is raised 1 unit, and Vector3.zero
	/// signals a miss to AddPathPoint.
	/// </summary>
	private Vector3 FindGround(Vector2 touch){
		int layerMask = 1<<8;
		Ray touchRay;
			touchRay = mainCamera.camera.ScreenPointToRay(new Vector3(touch.x, touch.y));
		RaycastHit hitInfo=new RaycastHit();
		if(Physics.Raycast(touchRay, out hitInfo, 1000, layerMask)){
			Vector3 pos = hitInfo.point;
			pos.y++;
			return pos;
		}
		return Vector3.zero;
	}
	
	private class AverageTouch {
		public float startTime;
		public int finger;
		public Vector3 pos;
		public Vector3 vel;
		public TouchPhase phase;
		public GameObject obj;
	}
	
	private class RecordedTouch {
		public float time;
		public int finger;
		public Vector3 pos;
		public TouchPhase phase;
		public int tapCount;
		public GameObject obj;
	}
	private AverageTouch[] averageTouches=new AverageTouch[5];
	
	private void AveragePathPoint(Vector2 touch, TouchPhase phase, int finger, Transform t){
	}
	
	private void AddPathPoint(Vector2 touch, TouchPhase phase, int finger, Transform t){
		RecordedTouch rt = new RecordedTouch();
		rt.pos = FindGround(touch);
		// A point is kept only when it hit the ground and lies more than about 1.22 units from the
		// finger's last one, since 1.5 is compared against squared distance.
		if(rt.pos != Vector3.zero && (recordedTouches[finger].Count==0 || (rt.pos - lastPathPoint[finger]).sqrMagnitude>1.5f)){
			rt.time = sTK.f_time;
			rt.finger = finger;
			rt.phase = phase;
			rt.tapCount = 1;
			recordedTouches[finger].Add(rt);
			CreateDrawPath(finger);
			lastPathPoint[finger] = rt.pos;
		}
	}
	
	/// <summary>
	/// Stores the list itself; a later Began on this finger creates a fresh list, so the stored
	/// path is not overwritten.
	/// </summary>
	private void FinishPath(int finger){
		pathList.Add(recordedTouches[finger]);
	}
	
	private void ProcessTouches(){
		int count=1;
		Touch touch;
		int fingerID=0;
		TouchPhase touchPhase=TouchPhase.Stationary;
		int thisTapCount=1;
		
		// The mouse acts as finger 0: Began on the first held frame, Moved while held, Ended on
		// release. count stays 1 with no button down, so the loop runs once with Stationary.
		if(keyboardInput){
			if(Input.GetMouseButton(0)){
				count=1;
				fingerID=0;
				if(!mouseWasDown){
					//down
					touchPhase=TouchPhase.Began;
				}else{
					//hold
					touchPhase=TouchPhase.Moved;
				}
			}
			if(Input.GetMouseButtonUp(0)){
				count=1;
				fingerID=0;
				//up
				touchPhase=TouchPhase.Ended;
			}
		}else{
			count = Input.touchCount;
		}
		for(int i=0; i<count; i++){
			Vector2 pos;
			if(keyboardInput){
				pos = Input.mousePosition;
			}else{
				touch = Input.GetTouch(i);
				pos = touch.position;
				fingerID = touch.fingerId;
				touchPhase = touch.phase;
				thisTapCount = touch.tapCount;
			}
			// Finger IDs wrap into 5 slots: ID 7 shares slot 2 with finger 2.
			if(fingerID>=maxTouches)
				fingerID %= maxTouches;
			bool hitPath=false;
			RaycastHit hitInfo=new RaycastHit();
			if(touchPhase == TouchPhase.Began)//new touch
			{
				if(onlyLatchPicks){
					int layerMask = 1 << pickerLayer;
					Ray touchRay;
					touchRay = mainCamera.camera.ScreenPointToRay(new Vector3(pos.x, pos.y));
					if(Physics.Raycast(touchRay, out hitInfo, 1000, layerMask)){
						hitPath=true;
						if(keepAllPaths){
							latchedTouches[fingerID] = 1;
						}else{
							latchedTouches[fingerID] = 2;
						}
					}
				}else{
					hitPath=true;
					latchedTouches[fingerID] = 1;
				}
			}
			if(hitPath){
				newPath = true;
				fingerDownPos = pos;
				fingerDownTime = sTK.f_time;
				// A Began inside an open tap window counts as another tap; otherwise counting
				// restarts at 1 and a window of tapTimeDelta opens.
				if(tapTimeWindow > 0.0f)
				{
					tapCount++;
				}
				else
				{
					tapCount = 1;
					tapTimeWindow = tapTimeDelta;
				}
				if(latchedTouches[fingerID]==1){
				// A fresh list per recording keeps earlier paths already stored in pathList.
				recordedTouches[fingerID] = new ArrayList();
				AddPathPoint(pos, touchPhase, fingerID, hitInfo.transform);
				}else{
				averageTouches[fingerID] = new AverageTouch();
				AveragePathPoint(pos, touchPhase, fingerID, hitInfo.transform);
				}
				
			}
			if(latchedTouches[fingerID]==1){
			if(thisTapCount>tapCount){
				tapCount = thisTapCount;
			}
			if( touchPhase == TouchPhase.Moved )
			{
				if(latchedTouches[fingerID]==1){
					AddPathPoint(pos, touchPhase, fingerID, hitInfo.transform);
				}else{
					AveragePathPoint(pos, touchPhase, fingerID, hitInfo.transform);
				}
			}
			if(touchPhase == TouchPhase.Ended){
				if(latchedTouches[fingerID]==1){
					AddPathPoint(pos, touchPhase, fingerID, hitInfo.transform);
					FinishPath(fingerID);
				}else{
					AveragePathPoint(pos, touchPhase, fingerID, hitInfo.transform);
				}
				// Ending or cancelling frees the slot for the next Began.
				latchedTouches[fingerID] = 0;
			}
			if(touchPhase == TouchPhase.Canceled){
				if(latchedTouches[fingerID]==1){
					FinishPath(fingerID);
				}
				latchedTouches[fingerID] = 0;
			}
			}
			
			lastTouchTime = sTK.f_time;
			
			if(logTouches){
				Debug.Log ( string.Format ("Touch: {0}   ID: {1}   Phase:{2}   Position:{3}   Delta:{4}   @  {5}", i, fingerID, touchPhase, pos, Input.mousePosition, sTK.f_time));
			}
		}
		// Taken from the last phase processed; for the mouse, it turns the next held frame into
		// Moved.
		mouseWasDown = touchPhase == TouchPhase.Began || touchPhase == TouchPhase.Moved;
	}
	
	public float speed = 10f;						// forward speed
	private float smooth = 5f;
	private Vector3 targetPos;
	private Vector3 targetDir;
	private bool newPath;
	/// <summary>
	/// A large starting value, so the first measured distance always counts as closer.
	/// </summary>
	private float lastDist=9999999;
	
	private void MoveAlongPath(int pathId){
		// Follows once a finished path has a point, or while drawing once it has more than 2;
		// newPath picks up the first point after a latch.
		if((recordedTouches[pathId].Count>0 && !mouseWasDown)  || recordedTouches[pathId].Count>2){//tap down detected
				if(newPath){
					newPath=false;
					targetPos=(recordedTouches[pathId][0] as RecordedTouch).pos;
					targetDir=(targetPos - transform.position).normalized;
				}
				rigidbody.MovePosition(rigidbody.position + targetDir * speed * Time.deltaTime);
				if(targetDir != Vector3.zero ) {
					transform.rotation = Quaternion.Slerp (transform.rotation, Quaternion.LookRotation (targetDir), Time.deltaTime * smooth);
				}
			float dist=(targetPos - transform.position).sqrMagnitude;
			// Distance growing since last frame means the point was passed. The next point is then
			// targeted, or this object's own position, whose zero direction stops movement.
			if(dist>lastDist){
				recordedTouches[pathId].RemoveAt(0);
				if(recordedTouches[pathId].Count>0){
					targetPos=(recordedTouches[pathId][0] as RecordedTouch).pos;
				}else{
					targetPos=transform.position;//nowhere to go;
				}
				targetDir=(targetPos - transform.position).normalized;
				CreateDrawPath(pathId);
				lastDist=9999999;
			}else{
				lastDist=dist;
			}
		}else{
			// With no usable path, keeps moving along the last direction.
			rigidbody.MovePosition( rigidbody.position + targetDir * speed * Time.deltaTime);
			if(targetDir != Vector3.zero ) {
				transform.rotation = Quaternion.Slerp (transform.rotation, Quaternion.LookRotation (targetDir), Time.deltaTime * smooth);
			}
		}
	}
	
	/// <summary>
	/// Clears this finger's points and hides the drawn path.
	/// </summary>
	private void ResetTarget(int id, Vector3 pos){
		recordedTouches[id] = new ArrayList();
		targetPos = pos;
		targetDir = (targetPos - transform.position).normalized;
		mouseWasDown=false;
		pathRenderer.enabled=false;
	}
	
	/// <summary>
	/// Input is handled once a frame, so no touch phase is missed between physics steps.
	/// </summary>
	void Update(){
		if(!sTK.b_paused){
		ProcessTouches();
		}
	}
	
	void FixedUpdate () {
	}
	
}
