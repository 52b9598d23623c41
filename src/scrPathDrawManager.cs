/*
 * Routes mouse or touch input to scrPathDrawReceiver objects. A touch beginning over a receiver on
 * pickerLayer latches its finger slot (0–14) to that receiver. Later Stationary, Moved, Ended and
 * Canceled phases of that finger are forwarded until the touch ends. Receivers learn their finger
 * through SetFingerID and can release it with ClearFingerID. With keyboardInput off iOS and
 * Android, the mouse is finger 0. The scrMonsterBehaviour under the pointer is then highlighted
 * and can be flicked to a corner with Q, E, D, A or keypad 7, 9, 6, 4.
 */
using UnityEngine;

public class scrPathDrawManager : MonoBehaviour {
	
	private float tapTimeDelta = 0.3f;  			//time allowed between two taps (double tap = run speed & range)
	private int maxTouches = 15;					//maximum simultaneous inputs
	private int tapCount;
	private GameObject mainCamera;
	private scrTimeKeeper sTK;
	private float tapTimeWindow;
	
	public bool logTouches; //output raw data to check pinpoint error?
	public GUIText debugText;
	public bool keyboardInput;
	
	private bool mouseWasDown=false;
	private Vector3 lastPathPoint;
	
	public int pickerLayer;
	
	void Start () {
	}
	
	/// <summary>
	/// Per slot: 0 free, 4 latched to the receiver in latchedRecv.
	/// </summary>
	private int[] latchedTouches = new int[15];
	private scrPathDrawReceiver[] latchedRecv = new scrPathDrawReceiver[15];
	void Awake(){
		mainCamera = GameObject.Find("Main Camera");
		sTK=FindObjectOfType(typeof(scrTimeKeeper)) as scrTimeKeeper;
		smbHover=null;
		debounce=0;
	}
	
	/// <summary>
	/// Lets a receiver release its finger early; that finger's later phases then see a null
	/// receiver.
	/// </summary>
	public void ClearFingerID(int fid){
		latchedRecv[fid]=null;
		latchedTouches[fid]=0;
	}
	
	private scrMonsterBehaviour smbHover;
	private int debounce;
	private void ProcessTouches(){
		int count=1;
		Touch touch;
		int fingerID=0;
		TouchPhase touchPhase=TouchPhase.Stationary;
		int thisTapCount=1;
		// On iOS and Android, touches are used even with keyboardInput set.
		if(keyboardInput && Application.platform!=RuntimePlatform.IPhonePlayer && Application.platform!=RuntimePlatform.Android){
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
			RaycastHit hitInfo=new RaycastHit();
			int layerMask = 1 << pickerLayer;
			Ray touchRay;
				touchRay = mainCamera.camera.ScreenPointToRay(new Vector3(Input.mousePosition.x, Input.mousePosition.y));
			// The hovered monster's sprites are tinted 0.65 grey and the previous one's reset to
			// 0.5.
			if(Physics.Raycast(touchRay, out hitInfo, 1000, layerMask) && hitInfo.transform.gameObject.GetComponent("scrMonsterBehaviour")!=null){
					if(smbHover!=hitInfo.transform.gameObject.GetComponent("scrMonsterBehaviour") as scrMonsterBehaviour){
						if(smbHover!=null){
							PackedSprite[] ps=smbHover.gameObject.GetComponentsInChildren<PackedSprite>(true);
							foreach(PackedSprite p in ps){
								p.renderer.material.color=new Color(0.5f, 0.5f, 0.5f);
							}
						}
						smbHover  = hitInfo.transform.gameObject.GetComponent("scrMonsterBehaviour") as scrMonsterBehaviour;
						PackedSprite[] packedSprites=hitInfo.transform.gameObject.GetComponentsInChildren<PackedSprite>(true);
						foreach(PackedSprite p in packedSprites){
							p.renderer.material.color=new Color(0.65f, 0.65f, 0.65f);
						}
					}
			}else if(smbHover!=null){
					PackedSprite[] ps=smbHover.gameObject.GetComponentsInChildren<PackedSprite>(true);
					foreach(PackedSprite p in ps){
						p.renderer.material.color=new Color(0.5f, 0.5f, 0.5f);
					}
					smbHover=null;
			}
			// Counts Update calls: after a flick, 60 unpaused frames pass before another. Keys are
			// checked in order, so holding Q and E flicks only to corner 0.
			if(debounce>0)
				debounce--;
			if(Input.GetKey(KeyCode.Keypad7) || Input.GetKey(KeyCode.Q)){
				if(debounce==0 && smbHover!=null){
					smbHover.FlickToCorner(0);
					debounce=60;
				}
			}
			if(Input.GetKey(KeyCode.Keypad9) || Input.GetKey(KeyCode.E)){
				if(debounce==0 && smbHover!=null){
					smbHover.FlickToCorner(1);
					debounce=60;
				}
			}
			if(Input.GetKey(KeyCode.Keypad6) || Input.GetKey(KeyCode.D)){
				if(debounce==0 && smbHover!=null){
					smbHover.FlickToCorner(2);
					debounce=60;
				}
			}
			if(Input.GetKey(KeyCode.Keypad4) || Input.GetKey(KeyCode.A)){
				if(debounce==0 && smbHover!=null){
					smbHover.FlickToCorner(3);
					debounce=60;
				}
			}
		}else{
			count = Input.touchCount;
		}
		for(int i=0; i<count; i++){
			Vector2 pos;
			if(keyboardInput && Application.platform!=RuntimePlatform.IPhonePlayer && Application.platform!=RuntimePlatform.Android){
				pos = Input.mousePosition;
			}else{
				touch = Input.GetTouch(i);
				pos = touch.position;
				fingerID = touch.fingerId;
				touchPhase = touch.phase;
				thisTapCount = touch.tapCount;
			}
			if(fingerID>=maxTouches)
				fingerID %= maxTouches;
			bool hitPath=false;
			RaycastHit hitInfo=new RaycastHit();
			if(touchPhase == TouchPhase.Began)//new touch
			{
				// A Began on a slot that is still latched prints and pauses the editor with
				// Debug.Break.
				if(latchedTouches[fingerID] != 0){
					print("oops");
					Debug.Break();
				}
						int layerMask = 1 << pickerLayer;
						Ray touchRay;
							touchRay = mainCamera.camera.ScreenPointToRay(new Vector3(pos.x, pos.y));
						// The receiver component must sit on the hit transform itself.
						if(Physics.Raycast(touchRay, out hitInfo, 1000, layerMask) && hitInfo.transform.GetComponent("scrPathDrawReceiver")!=null){
							hitPath=true;
								latchedTouches[fingerID] = 4;
						}
			}
			if(hitPath){
				if(tapTimeWindow > 0.0f)
				{
					tapCount++;
				}
				else
				{
					tapCount = 1;
					tapTimeWindow = tapTimeDelta;
				}
				// The receiver gets the first point, then its finger ID.
				latchedRecv[fingerID] = hitInfo.transform.gameObject.GetComponent("scrPathDrawReceiver") as scrPathDrawReceiver;
				latchedRecv[fingerID].AveragePathPoint(pos, touchPhase, fingerID);
				
				latchedRecv[fingerID].SetFingerID(this, fingerID);
			}
			else if(latchedTouches[fingerID]>0){
				if(thisTapCount>tapCount){
					tapCount = thisTapCount;
				}
				if( touchPhase == TouchPhase.Stationary )
				{
					if(latchedRecv[fingerID]!=null){//because we may be responding to a receiver being cleared
						latchedRecv[fingerID].avePhase=touchPhase;
					}
				}else if( touchPhase == TouchPhase.Moved ){
					if(latchedRecv[fingerID]!=null){//because we may be responding to a receiver being cleared
						latchedRecv[fingerID].AveragePathPoint(pos, touchPhase, fingerID);
					}
				}else if(touchPhase == TouchPhase.Ended){
					if(latchedRecv[fingerID]!=null){//because we may be responding to a receiver being cleared
						latchedRecv[fingerID].AveragePathPoint(pos, touchPhase, fingerID);
						latchedTouches[fingerID] = 0;
						latchedRecv[fingerID] = null;
					}
				}else if(touchPhase == TouchPhase.Canceled){
					// A cancel is reported to the receiver as Ended, without a final point.
					latchedRecv[fingerID].avePhase=TouchPhase.Ended;
					latchedTouches[fingerID] = 0;
					latchedRecv[fingerID] = null;
				}
			}
		}
		// For the mouse, this turns the next held frame into Moved.
		mouseWasDown = touchPhase == TouchPhase.Began || touchPhase == TouchPhase.Moved;
	}
	
	void Update(){
		if(!sTK.b_paused){
		ProcessTouches();
		}
	}
}
