/*
 * Drives one game camera through three modes. Before play it cycles intro clip cameras. During
 * play it glides to a saved pose and can follow a fired projectile. While paused or focused on a
 * temporary target it orbits and pinch-zooms. Update advances the intro clips and DoFade swaps
 * which camera object is active, while LateUpdate reads the time keeper's pause flag each frame to
 * pick a mode. Poses stored by SaveCurrentCamera or ChangeGameCamera are what ReturnToSavedCamera
 * glides back to. Awake needs gameCamera and target already assigned, and SetGameCameras replaces
 * gameCamera with a clone.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// Manages the camera which orbits the target of play
/// </summary>
public class scrOrbitCameraController : MonoBehaviour {

	/// <summary>
	/// Intro clips played in turn; each Animation's own camera is what DoFade switches to, and its
	/// clip length sets when the next one starts.
	/// </summary>
	public Animation[] camClips;
	/// <summary>
	/// While true, Update moves to the next intro clip once currFadeStart passes; PreGameStart
	/// clears it to stop the cycle.
	/// </summary>
	public bool progressNext;
	public Camera gameCamera;
	
	/// <summary>
	/// The supplied cameras, kept inactive; ChangeGameCamera only reads their poses.
	/// </summary>
	protected Camera[] gameCameras;
	/// <summary>
	/// Targets matched to gameCameras by index; ChangeGameCamera switches target only when the
	/// index is in range.
	/// </summary>
	protected Transform[] pauseTargets;
	public GameObject[] myGameObjects;
	
	protected int currClip;
	/// <summary>
	/// Time.time at which the current intro clip ends.
	/// </summary>
	protected float currFadeStart;
	
	protected UIPanelManager pnlManager;
	protected UIPanel pnlInGame;
	protected UIPanel pnlEndGame;
	protected GameObject goSingle;
	protected GameObject goVersus1;
	protected GameObject goVersus2;
	protected GameObject goAsync;
	
	public scrStreamSelector stream;
	
	protected Vector3 rotAxis = Vector3.up;
	/// <summary>
	/// Last accepted pointer position during a one-finger drag, or the first finger's position
	/// during a pinch; twoFingerSwipe holds the second finger.
	/// </summary>
	private Vector3 oneFingerSwipe = Vector3.zero;
	private Vector3 twoFingerSwipe = Vector3.zero;
	
	private bool oneFingerSwiping = false;
	private bool orbitCamBegin = false;
	private bool zoomCamBegin = false;
	private bool dragging = false;
	
	/// <summary>
	/// Per-frame orbit and zoom inputs. Each Last value outlives the gesture so the motion coasts.
	/// Y spins around the vertical and XZ tilts around the screen's horizontal axis.
	/// </summary>
	protected float YaxisAmount = 0.0f;
	protected float YaxisAmountLast = 1.0f;
	protected float XZaxisAmount = 0.0f;
	protected float XZaxisAmountLast = 0.0f;
	protected float zoomAmount = 0.0f;
	protected float zoomAmountLast = 0.0f;
	
	/// <summary>
	/// Tilting with a positive amount stops once the camera is less than this height above the
	/// target.
	/// </summary>
	protected float minGroundHeight = 5.0f;
	/// <summary>
	/// minZoom and maxZoom are compared with squared distances, and Awake recomputes maxZoom from
	/// maxCamY.
	/// </summary>
	public float minZoom = 200.0f;
	public float maxZoom = 1700.0f;
	/// <summary>
	/// maxCamY and minCamY set the distance clamp in LateUpdate; maxCamY also sets maxZoom.
	/// </summary>
	public float maxCamY = 60.0f;
	public float minCamY = 45.0f;
	
	/// <summary>
	/// Must be set before Awake. FocusOnTempTarget moves its position, and it is later restored
	/// from oldTarget.
	/// </summary>
	public Transform target;
	protected float distToTarget = 0.0f;

	private scrTimeKeeper sTK;
	private scrPathDrawManagerOld touchControl;
	
	protected Transform projectileTracker;
	/// <summary>
	/// Real time a projectile track began; zero means no track is running.
	/// </summary>
	protected float trackStart;
	/// <summary>
	/// Zero while following the projectile; a positive value times the return to currAngle.
	/// </summary>
	protected float trackTicker = 0.0f;
	protected float trackDuration = 2.0f;
	protected scrProjectile projectile;
	
	protected bool cameraTracking = false;

	protected TouchPhase iphase;
	protected Vector3 ipos;
	
	/// <summary>
	/// Saved pose that glides and projectile tracking return to.
	/// </summary>
	protected Quaternion currAngle;
	protected Vector3 currPos;
	protected Vector3 currForward;
	protected Vector3 currUp;
	/// <summary>
	/// Full culling mask. Bit 15 is cleared from it while paused, before play and during a temp
	/// focus.
	/// </summary>
	protected int currMask;
	
	/// <summary>
	/// True while LateUpdate glides the camera back to the saved pose.
	/// </summary>
	protected bool doAutoAnim = false;
	protected bool wasPaused = false;
	
	protected Vector3 camUp = Vector3.up;
	
	/// <summary>
	/// Glide speed: reset to 0.01 and ramped toward 5 by ReturnToSavedCamera.
	/// </summary>
	protected float mlerp = 0.0f;
	protected float slerp = 0.0f;
	/// <summary>
	/// Blend rate for aiming at the target; it is reset to 0.03 so re-aiming starts gently.
	/// </summary>
	protected float lerpPauseFactor = 0.0f;
	
	protected Transform oldTransform;
	
	/// <summary>
	/// Target position restored after a temp focus or a finished glide.
	/// </summary>
	protected Vector3 oldTarget;
	protected Vector3 targetGoal;
	protected bool tempTarget = false;
	
	protected bool inShake = false;

	private Camera camera1;
	private Camera camera2;
	
	private bool inProgress = false;
	private bool swap = false;
	
	private float fadeTime = 1.0f;
	
	/// <summary>
	/// Sets the projectile to be followed by the camera.
	/// </summary>
	/// <param name="proj">The projectile to follow.</param>
	public void SetProjectileToTrack(scrProjectile proj) {
		// Starts only when tracking is enabled and no track is running. Later calls are ignored
		// until trackStart returns to zero, which happens when the track ends or the game pauses.
		if (cameraTracking && trackStart == 0) {
			projectile = proj;
			projectileTracker = projectile.transform;
			trackStart = sTK.f_realTime;
			trackTicker = 0.0f;
		}
	}

	/// <summary>
	/// Sets the game cameras and the targets they look at.
	/// </summary>
	/// <param name="cams">The game cameras.</param>
	/// <param name="targets">The targets for the cameras.</param>
	public void SetGameCameras(Camera[] cams, Transform[] targets) {

		// Each supplied camera is deactivated. A clone of the first becomes the working
		// gameCamera, under the same parent and inactive until PreGameStart.
		if (cams.Length > 0) {
			foreach (Camera c in cams)
				c.gameObject.SetActiveRecursively(false);

			gameCameras = cams;
			gameCamera = ((GameObject)Instantiate(gameCameras[0].gameObject)).GetComponent<Camera>();
			gameCamera.transform.parent = gameCameras[0].gameObject.transform.parent;
			gameCamera.gameObject.SetActiveRecursively(false);
			// The path drawing manager is pointed at the clone, so FindObjectOfType must find one.
			scrPathDrawManagerOld pdm = FindObjectOfType(typeof(scrPathDrawManagerOld)) as scrPathDrawManagerOld;
			pdm.mainCamera = gameCamera.gameObject;
		
			// SaveCurrentCamera reads target.position, so target must already be set; the targets
			// block below runs after it.
			SaveCurrentCamera();
		}
		
		if (targets.Length > 0) {
			pauseTargets = targets;
			target = pauseTargets[0];
			oldTarget = target.position;
		}
	}
	
	/// <summary>
	/// Runs ChangeGameCamera after delay seconds through a coroutine.
	/// </summary>
	public void ChangeGameCameraDelayed(int index, float delay) {
		StartCoroutine(_ChangeGameCameraDelayed(index, delay));
	}
	
	IEnumerator _ChangeGameCameraDelayed(int index, float delay) {
		yield return new WaitForSeconds(delay);
		ChangeGameCamera(index);
	}

	public void ChangeGameCamera(int index) {
		
		// keep it loose
		lerpPauseFactor = 0.03f;
		
		// The chosen camera's pose becomes the saved pose. DoUnpause below sets doAutoAnim, so
		// LateUpdate glides there, starting slowly from mlerp 0.01.
		currAngle = gameCameras[index].transform.rotation;
		currPos = gameCameras[index].transform.position;
		currForward = gameCameras[index].transform.forward;
		currUp = gameCameras[index].transform.up;
		
		// With fewer targets than cameras, the current target is kept.
		if (index < pauseTargets.Length) {
			target = pauseTargets[index];
			oldTarget = target.position;
		}
	
		mlerp = 0.01f;
		
		DoUnpause();
	}

	// Use this for initialization
	void Awake () {

		sTK = FindObjectOfType(typeof(scrTimeKeeper)) as scrTimeKeeper;
		touchControl = FindObjectOfType(typeof(scrPathDrawManagerOld)) as scrPathDrawManagerOld;
		
		doAutoAnim = false;
		wasPaused = false;
		currMask = gameCamera.cullingMask;
		
		camUp = Vector3.up;
		
		// maxZoom is compared with a squared distance; with maxCamY 60 it becomes 7200, about 85
		// units.
		maxZoom = (maxCamY * maxCamY) * 2.0f;
		targetGoal = target.position;
		distToTarget = 0.0f;
	}
	
	// Use this for init
	void Start() {
		progressNext = false;
		currClip = 0;
		
		// Starts the first intro clip; progressNext lets Update chain the rest.
		if (currClip < camClips.Length) {
			progressNext = true;
			camClips[currClip].gameObject.active = true;
			camClips[currClip].Play();
		
			currFadeStart = Time.time + camClips[currClip].clip.length;
		}
	}
	
	public void MoveToStartPosition() {
		
		gameCamera.cullingMask = currMask;
		lerpPauseFactor = 0.03f;
		
		// Restores the full culling mask above; the tracking setting defaults to on.
		cameraTracking = PlayerPrefs.GetInt("toggleCameraTracking", 1) == 1;
		
	}
	
	/// <summary>
	/// Captures the camera's current pose and the target position as the state a later glide
	/// returns to.
	/// </summary>
	public void SaveCurrentCamera() {
		oldTarget = target.position;
		currAngle = gameCamera.transform.rotation;
		currPos = gameCamera.transform.position;
		currForward = gameCamera.transform.forward;
		currUp = gameCamera.transform.up;
		mlerp = 0.01f;
	}
	
	public void Shake() {
		// inShake lets a pause or FocusOnTempTarget stop the shake.
		iTween.ShakePosition(gameCamera.gameObject, new Vector3(1, 1, 1), 0.75f);
		inShake = true;
	}

	/// <summary>
	/// Returns true once the camera has reached the saved pose. It snaps only when both the angle
	/// is within 0.15 degrees and the position within 0.2 units (0.04 squared); either gap being
	/// large keeps the glide going.
	/// </summary>
	private bool ReturnToSavedCamera() {
		
		// mlerp ramps toward 5 at a rate of 3 per second, so each frame covers a growing fraction
		// of the gap. For example, at 60 fps the first frame raises mlerp from 0.01 to about 0.26
		// and moves about 0.4% of the way.
		if (Quaternion.Angle(gameCamera.transform.rotation, currAngle) > 0.15f || (gameCamera.transform.position - currPos).sqrMagnitude > 0.04f) {
			mlerp = Mathf.Lerp(mlerp, 5.0f, sTK.f_realDeltaTime * 3.0f);
			gameCamera.transform.rotation = Quaternion.Slerp(gameCamera.transform.rotation, currAngle, sTK.f_realDeltaTime * mlerp);
			gameCamera.transform.position = Vector3.Lerp(gameCamera.transform.position, currPos, sTK.f_realDeltaTime * mlerp);
			
			return false;
		}
		
		// On arrival the pose is set exactly and the mask and target position are restored.
		gameCamera.transform.rotation = currAngle;
		gameCamera.transform.position = currPos;
		gameCamera.cullingMask = currMask;
		target.position = oldTarget;
		return true;
	}
	
	public void FocusOnTempTarget(Transform tgt, float viewDist) {
		
		// Bit 15 is hidden while focused. The shared target is moved onto the temp target, and
		// oldTarget keeps the spot that RevertFocus restores.
		gameCamera.cullingMask = currMask  & ~(1 << 15);
		
		target.position = new Vector3(tgt.position.x, tgt.position.y, tgt.position.z);
		
		// tempTarget routes LateUpdate into the orbit branch, so the camera turns toward the new
		// position.
		tempTarget = true;
		
		lerpPauseFactor = 0.03f;
		
		if (inShake) {
			iTween.Stop("Shake");
			inShake = false;
		}
		
		trackTicker = 0.0f;
	}
	
	public void RevertFocus() {
		gameCamera.cullingMask = currMask;
		target.position = oldTarget;
		tempTarget = false;
	}
	
	public void PreGameStart() {
		// GameObject.Find returns null if the path is absent, and the next line would then throw.
		GameObject go = GameObject.Find("/Persistent/prefabMainMenu/Menu Panel manager");
		pnlManager = go.GetComponent<UIPanelManager>();
		
		pnlInGame = go.transform.Find("InGameMenu").gameObject.GetComponent<UIPanel>();
		pnlEndGame = go.transform.Find("VictorySplashRight").gameObject.GetComponent<UIPanel>();
		goSingle = go.transform.Find("InGameMenu/pSingle").gameObject;
		goVersus1 = go.transform.Find("InGameMenu/p1").gameObject;
		goVersus2 = go.transform.Find("InGameMenu/p2").gameObject;
		
		progressNext = false;
		// DoFade(false) below turns off the current intro clip camera and turns on gameCamera.
		gameCamera.gameObject.SetActiveRecursively(true);
		
		camera1 = camClips[currClip].camera;
		camera2 = gameCamera;
		
		currFadeStart = Time.time + camClips[currClip].clip.length;
		
		DoFade(false);

		// Each listed object flips its active state, so a second call restores them.
		foreach (GameObject g in myGameObjects) {
			g.SetActiveRecursively(!g.active);
		}
		
		pnlManager.Dismiss();
		
		currMask = gameCamera.cullingMask;
		// Bit 15 is hidden. YaxisAmountLast of 5 gives the orbit branch a starting spin that eases
		// down toward 1.
		gameCamera.cullingMask = currMask & ~(1 << 15);
		
		doAutoAnim = false;
		YaxisAmountLast = 5.0f;
	}
	
	public void GameStart(bool versus) {
		// Unlike PreGameStart, DoUnpause here starts the glide back to the saved pose.
		MoveToStartPosition();
		pnlManager.BringIn(pnlInGame);
		
		if (versus) {
			goSingle.SetActiveRecursively(false);
			goVersus1.SetActiveRecursively(true);
			goVersus2.SetActiveRecursively(true);
		} else {
			goSingle.SetActiveRecursively(true);
			goVersus1.SetActiveRecursively(false);
			goVersus2.SetActiveRecursively(false);
		}
		DoUnpause();
	}
	
	public void GameEnd() {
		pnlManager.BringIn(pnlEndGame);
	}
	
	/// <summary>
	/// Restarts the intro cycle from the first clip, switching away from gameCamera.
	/// </summary>
	public void GoToIntroCameras() {
		currClip = 0;
		if (currClip < camClips.Length) {
			progressNext = true;
			camClips[currClip].gameObject.active = true;
			camClips[currClip].Play();
		
			currFadeStart = Time.time + camClips[currClip].clip.length;
		}
		
		camera1 = gameCamera;
		camera2 = camClips[currClip].camera;

		DoFade(false);
	}

	void Update() {
		// When the current clip's time is up, its camera becomes camera1. The next clip, wrapping
		// to the first after the last, becomes camera2, and DoFade(false) swaps which one is
		// active.
		if (progressNext && Time.time > currFadeStart) {
		
			camera1 = camClips[currClip].camera;
			currClip++;
			
			if (currClip < camClips.Length) {
				camClips[currClip].gameObject.active = true;
				camClips[currClip].Play();
			
				currFadeStart = Time.time + camClips[currClip].clip.length;
				camera2 = camClips[currClip].camera;
			} else {
				currClip = 0;
				if (currClip < camClips.Length) {
					camClips[currClip].gameObject.active = true;
					camClips[currClip].Play();
				
					currFadeStart = Time.time + camClips[currClip].clip.length;
					camera2 = camClips[currClip].camera;
				}
			}
			
			DoFade(false);
		}
	}

	/// <summary>
	/// With fade false, deactivates camera1's object and activates camera2's.
	/// </summary>
	private void DoFade(bool fade) {
		if (inProgress) {
			return;
		}
		
		inProgress = true;
		
		if (fade) {
			inProgress = false;
			
		} else {
			camera1.gameObject.active = false;
			camera2.gameObject.active = true;
			inProgress = false;
		}
	}
	
	/// <summary>
	/// Clears all gesture state and coasting amounts and sets doAutoAnim, so LateUpdate glides back
	/// to the saved pose instead of orbiting.
	/// </summary>
	private void DoUnpause() {

		doAutoAnim = true;
		slerp = sTK.f_realTime;
		rotAxis = Vector3.up;
		oneFingerSwipe = Vector3.zero;
		twoFingerSwipe = Vector3.zero;
			
		oneFingerSwiping = false;
		orbitCamBegin = false;
		zoomCamBegin = false;
		dragging = false;
			
		YaxisAmount = 0.0f;
		YaxisAmountLast = 1.0f;
		XZaxisAmount = 0.0f;
		XZaxisAmountLast = 0.0f;
		
		zoomAmount = 0.0f;
		zoomAmountLast = 0.0f;
	}

	void LateUpdate () {
		
		// On the frame pausing begins: hide bit 15, restart the gentle aim and glide rates, stop a
		// shake and end any projectile track.
		if (sTK.b_paused && !wasPaused) {
			gameCamera.cullingMask = currMask & ~(1 << 15);
			lerpPauseFactor = 0.03f;
			mlerp = 0.01f;
			if (inShake) {
				iTween.Stop("shake");
				inShake = false;
			}
			
			trackStart = 0;
			trackTicker = 0;
		}
		
		// Play mode: a pending glide comes first, then following a projectile if
		// SetProjectileToTrack started one.
		if (!sTK.b_paused && !tempTarget) {
			
			if (wasPaused) {
				DoUnpause();
			}
			
			if (doAutoAnim) {
				doAutoAnim = !ReturnToSavedCamera();
			} else if (trackStart > 0) {
				// Follow phase: the camera looks at the projectile, blended from currAngle by
				// SmoothStep at 0.3 per second, so it follows fully about 3.3 s after trackStart.
				// Turning more than 25 degrees from currForward, or detonation, starts the return
				// phase at 0.01, and a touch or click sets 1.
				if (trackTicker == 0) {
					if ((Input.touchCount > 0 || Input.GetMouseButtonDown(0))) {
						trackTicker = 1.0f;
					}
					
					if (!projectile.HasDetonated()) {
						gameCamera.transform.LookAt(projectileTracker.position, gameCamera.transform.up);
					
						if (Vector3.Angle(gameCamera.transform.forward, currForward) > 25f)
							trackTicker = 0.01f;
						gameCamera.transform.rotation = Quaternion.Slerp(currAngle, gameCamera.transform.rotation, Mathf.SmoothStep(0f, 1f, (sTK.f_realTime - trackStart) * 0.3f));
					} else {
						trackTicker = 0.01f;
					}
				} else {
					// Return phase: from 0.01 to 1 the view holds, and a touch or click jumps to
					// 1. From 1 to trackDuration 2 it slerps back with smoothMod (t-1)*0.5, e.g.
					// 0.25 at 1.5. Past 2 it snaps to currAngle and the track ends.
					trackTicker += sTK.f_realDeltaTime;
					if (trackTicker > trackDuration) {
						gameCamera.transform.rotation = currAngle;
						
						trackStart = 0;
						trackTicker = 0;
					} else if (trackTicker > 1.0f) {
						float smoothMod = (trackTicker - 1f) * 0.5f;
						
						gameCamera.transform.rotation = Quaternion.Slerp(gameCamera.transform.rotation, currAngle, Mathf.SmoothStep(0f, 1f, smoothMod));
					} else if (Input.touchCount > 0 || Input.GetMouseButtonDown(0)) {
						trackTicker = 1.0f;
					}
				}
			}
		} else if (!doAutoAnim) {
			
				// Orbit mode runs while paused or focused on a temp target and not gliding. A
				// frame with no new input reuses the Last amounts, so the view coasts after a
				// drag.
				if (XZaxisAmount == 0.0f) {
					XZaxisAmount = XZaxisAmountLast;
				}
				
				// cap the amount that the camera can get close to target
				if (XZaxisAmount != 0.0f) {
					// Tilt is refused with a positive amount when the camera is under
					// minGroundHeight above the target, and with a negative amount within 3 units
					// horizontally; either case also stops the coasting tilt.
					if (!(gameCamera.transform.position.y - target.position.y < minGroundHeight && XZaxisAmount > 0.0f)) {
						Vector3 view = gameCamera.transform.position - target.position;
						view.y = 0;
						
						if (!(view.sqrMagnitude < 3.0f * 3.0f && XZaxisAmount < 0.0f)) {
							// rotAxis is the world direction of screen x at the near plane. The
							// tilt pivots around the world origin, not the target, at 1.5 degrees
							// per second per unit of amount.
							rotAxis = gameCamera.ScreenToWorldPoint(new Vector3(10,0,gameCamera.nearClipPlane)) - gameCamera.ScreenToWorldPoint(new Vector3(0,0,gameCamera.nearClipPlane));
							gameCamera.transform.RotateAround(Vector3.zero, rotAxis, -XZaxisAmount * sTK.f_realDeltaTime * 1.5f);
						} else {
							XZaxisAmountLast = 0.0f;	
						}
						
					} else {
						XZaxisAmountLast = 0.0f;
					}
				}
				
				if (YaxisAmount == 0.0f) {
					YaxisAmount = YaxisAmountLast;
				}
	
				if (YaxisAmount != 0.0f) {
					// Spins around world up through the origin at the same 1.5 degrees per second
					// per unit.
					gameCamera.transform.RotateAround(Vector3.zero, camUp, YaxisAmount * sTK.f_realDeltaTime * 1.5f);
				}
				
				// Coasting amounts above magnitude 1 ease toward ±1 rather than zero, so after a
				// drag the orbit keeps turning slowly until new input or a DoUnpause reset.
				if (XZaxisAmountLast != 0.0f && XZaxisAmountLast > 1.0f) {
					XZaxisAmountLast = Mathf.Lerp(XZaxisAmountLast, 1.0f, sTK.f_realDeltaTime * 3.0f);
				} else if (XZaxisAmountLast != 0.0f && XZaxisAmountLast < -1.0f) {
					XZaxisAmountLast = Mathf.Lerp(XZaxisAmountLast, -1.0f, sTK.f_realDeltaTime * 3.0f);
				}
				
				if (YaxisAmountLast > 1.0f) {
					YaxisAmountLast = Mathf.Lerp(YaxisAmountLast, 1.0f, sTK.f_realDeltaTime * 1.0f);
				} else if (YaxisAmountLast < -1.0f) {
					YaxisAmountLast = Mathf.Lerp(YaxisAmountLast, -1.0f, sTK.f_realDeltaTime * 1.0f);
				}
				
	
				// Below 10 the aim at the target is blended. lerpPauseFactor grows toward 10.1 at
				// 2.75 per second, so after the 0.03 reset the turn starts gently and ends as an
				// exact LookAt each frame.
				if (lerpPauseFactor < 10.0f) {
					
					Quaternion curr = gameCamera.transform.rotation;
					
					gameCamera.transform.LookAt(target.position, camUp);
					
					Quaternion goal = gameCamera.transform.rotation;
					
					gameCamera.transform.rotation = Quaternion.Slerp(curr, goal, sTK.f_realDeltaTime * lerpPauseFactor);
				} else {
					gameCamera.transform.LookAt(target.position, camUp);
				}
				
				lerpPauseFactor = Mathf.Lerp(lerpPauseFactor, 10.1f, sTK.f_realDeltaTime * 2.75f);
				
				// With maxCamY 60 and minCamY 45, minDist is 45 plus half the camera's height
				// above the target, so 30 above gives 60. If the camera is farther, it moves
				// forward by the excess; having just aimed at the target, this pulls it in to
				// about minDist.
				float minDist = ((gameCamera.transform.position.y - target.position.y) / maxCamY) * (maxCamY - minCamY) * 2 + minCamY;
				
				Vector3 view2 = target.transform.position - (gameCamera.transform.position);
				if (view2.sqrMagnitude > (minDist * minDist)) {
					float dist = view2.magnitude - minDist;
					gameCamera.transform.Translate(Vector3.forward * dist);
				}
				// end clamp
				
				//zoom
				
				if (zoomAmount == 0.0f) {
					zoomAmount = zoomAmountLast;
				}
				
				// Negative zoom moves back while the squared distance is under maxZoom, and
				// positive moves in while it is over minZoom (200, about 14 units). Speed is 0.4
				// units per second per pixel of pinch change.
				if (zoomAmount < 0.0f) {
					if ((gameCamera.transform.position - target.position).sqrMagnitude < maxZoom) {
						gameCamera.transform.Translate(Vector3.forward * sTK.f_realDeltaTime * zoomAmount * 0.4f);
					}
				} else if (zoomAmount > 0.0f) {
					if ((gameCamera.transform.position - target.position).sqrMagnitude > minZoom) {
						gameCamera.transform.Translate(Vector3.forward * sTK.f_realDeltaTime * zoomAmount * 0.4f);
					}
				}
				
				// Coasting zoom eases toward ±1.5, so a pinch keeps drifting until a limit stops
				// it or a new pinch resets zoomAmountLast.
				if (zoomAmountLast != 0.0f && zoomAmountLast > 1.5f) {
					zoomAmountLast = Mathf.Lerp(zoomAmountLast, 1.5f, sTK.f_realDeltaTime * 3.0f);
				} else if (zoomAmountLast != 0.0f && zoomAmountLast < -1.5f) {
					zoomAmountLast = Mathf.Lerp(zoomAmountLast, -1.5f, sTK.f_realDeltaTime * 3.0f);
				}
				//end zoom
				
				YaxisAmount = 0.0f;
				// Per-frame inputs are cleared; only the Last values carry into the next frame.
				XZaxisAmount = 0.0f;
				zoomAmount = 0.0f;
			
			bool onePointer;
			// Off iPhone, a held or just-released left mouse button counts as one pointer and its
			// phase is synthesized below; on iPhone exactly one touch is required.
			if (Application.platform != RuntimePlatform.IPhonePlayer) {
				onePointer = Input.GetMouseButton(0) || Input.GetMouseButtonUp(0);
			} else {
				onePointer = Input.touchCount == 1;
			}
			// A pinch in progress blocks one-finger orbit.
			if (zoomCamBegin == false && onePointer) {
				if (Input.touchCount == 1){
					Touch t = Input.GetTouch(0);
					ipos = t.position;
					iphase = t.phase;
				}else {
					ipos.x = Input.mousePosition.x;
					ipos.y = Input.mousePosition.y;
					if (Input.GetMouseButtonDown(0)) {
						iphase = TouchPhase.Began;
					}else if (Input.GetMouseButtonUp(0)){
						iphase = TouchPhase.Ended;
					}else{
						iphase = TouchPhase.Moved;
					}
				}
			
				if (iphase == TouchPhase.Began) {
					oneFingerSwipe = ipos;
					oneFingerSwiping = true;
					orbitCamBegin = true;
					zoomCamBegin = false;
					dragging = false;
	          	}
	          	else if (orbitCamBegin && iphase == TouchPhase.Ended) {
					oneFingerSwiping = false;
					orbitCamBegin = false;
					zoomCamBegin = false;
					if (!dragging) {
						
					}
					else {			
						oneFingerSwipe = ipos - oneFingerSwipe;
					}	
				}
				else if (orbitCamBegin && iphase == TouchPhase.Canceled) {
					oneFingerSwiping = false;
					orbitCamBegin = false;
					zoomCamBegin = false;
				}
				else if (oneFingerSwiping && orbitCamBegin && iphase == TouchPhase.Moved) {
					// Moves of 2 pixels or less (squared 4) are ignored. Horizontal drag drives
					// the spin and vertical drag the tilt, measured from the last accepted
					// position, and both are kept as coasting values.
					Vector3 drag = ipos - oneFingerSwipe; 
					if (drag.sqrMagnitude > 4.0f) {
						YaxisAmount = drag.x;
						XZaxisAmount = drag.y;
						
						oneFingerSwipe = ipos;
						dragging = true;
						
						// keep previous amt for easier control
						YaxisAmountLast = YaxisAmount;
						XZaxisAmountLast = XZaxisAmount;
					}
				}
			}
			
			if (Input.touchCount == 2){
				Touch t1 = Input.GetTouch(0);
				Touch t2 = Input.GetTouch(1);
				// A new finger starts a pinch, ending one-finger orbit and any zoom coast.
				if (t1.phase == TouchPhase.Began || t2.phase == TouchPhase.Began){
					oneFingerSwiping = false;
					oneFingerSwipe = t1.position;
					twoFingerSwipe = t2.position;
					zoomCamBegin = true;
					orbitCamBegin = false;
								
					zoomAmountLast = 0.0f;
				}else {
					if (zoomCamBegin && (t1.phase == TouchPhase.Ended || t2.phase == TouchPhase.Ended)){
						zoomCamBegin = false;
						orbitCamBegin = false;
					}else if (zoomCamBegin && (t1.phase == TouchPhase.Canceled || t2.phase == TouchPhase.Canceled)){
						zoomCamBegin = false;
						orbitCamBegin = false;
					}else if (zoomCamBegin && (t1.phase == TouchPhase.Moved || t2.phase == TouchPhase.Moved)){
						// zoomAmount is the change in finger separation since the last move, in
						// pixels; spreading from 100 to 120 gives +20, which moves the camera in.
						Vector3 d1 = twoFingerSwipe - oneFingerSwipe;
						Vector3 d2 = t2.position - t1.position;
							
						zoomAmount = d2.magnitude - d1.magnitude;
						zoomAmountLast = zoomAmount;
						
						oneFingerSwipe = t1.position;
						twoFingerSwipe = t2.position;
						
					}
				}
			}
		}
		
		// Stored last so the next frame can detect the pause and unpause edges.
		wasPaused = sTK.b_paused;
	
	}
}
