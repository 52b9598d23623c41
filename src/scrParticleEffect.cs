/*
 * Plays a timed sequence of particle emitters, sound cues, ground splats and prop objects once
 * triggered. TriggerEffect starts a clock (ticker) at a small positive value, and each Update
 * advances it by the time keeper's real delta time, firing every entry whose delay has passed. A
 * fired entry is marked by negating its delay, and also its length for timed entries. When nothing
 * is left pending, the clock returns to 0 and every sign is flipped back, so the effect can run
 * again. Init restores the transform captured in Awake and re-arms entries, switching off
 * emitters, splats and props that had run.
 */
using UnityEngine;
using System.Collections;

public class scrParticleEffect : MonoBehaviour {
	
	protected GameObject callingObject;
	
	/// <summary>
	/// Parallel arrays: emittersOneShot[i] fires at emittersOneShotDelay[i]. Loops run over the
	/// delay array, so the emitter array must be at least as long.
	/// </summary>
	public ParticleEmitter[] emittersOneShot;
	public float[] emittersOneShotDelay;
	
	/// <summary>
	/// A timed emitter starts at its delay and stops Length seconds after that start.
	/// </summary>
	public ParticleEmitter[] emittersTimed;
	public float[] emittersTimedDelay;
	public float[] emittersTimedLength;
	
	/// <summary>
	/// Persist true spawns a copy parented to the hit object; false moves and plays the splatter
	/// held in the array.
	/// </summary>
	public scrGroundSplatter[] groundSplatters;
	public float[] groundSplattersDelay;
	public bool[] groundSplattersPersist;
	
	public GameObject[] propObjects;
	public float[] propObjectsDelay;
	public float[] propObjectsLength;
	
	/// <summary>
	/// sfx.PlaySFX(sfxIndex[i]) fires at sfxDelay[i]; these entries are skipped entirely while sfx
	/// is null.
	/// </summary>
	public scrAudioMute sfx;
	public int[] sfxIndex;
	public float[] sfxDelay;

	/// <summary>
	/// Follow mode: position and rotation are copied from this transform on every running Update;
	/// the fixed position is zeroed.
	/// </summary>
	public Transform target {
		set {
			_target = value;
			_targetPos = Vector3.zero;
		}
	}

	/// <summary>
	/// Fixed mode: clears the followed transform; the position is applied once, in TriggerEffect.
	/// </summary>
	public Vector3 targetPos {
		set {
			_targetPos = value;
			_target = null;
		}
	}

	protected bool initialised = false;
	protected Transform _target;
	protected Vector3 _targetPos;
	protected scrTimeKeeper sTK;
	/// <summary>
	/// Seconds since trigger; 0 means idle and Update returns early.
	/// </summary>
	protected float ticker = 0.0f;
	protected int progress = 0;
	
	public bool activateOnEnable = false;
	public bool cameraShake = false;
	public bool useWorldPosition = false;
	protected Vector3 offset;
	protected Vector3 startScale;
	protected Vector3 startEuler;
	
	/// <summary>
	/// WaitForSeconds counts scaled time, while the effect's own clock advances by real delta time.
	/// </summary>
	public void TriggerEffectDelayed(GameObject go, float delay){
		StartCoroutine(_TriggerEffectDelayed(go, delay));
	}
	
	private IEnumerator _TriggerEffectDelayed(GameObject go, float delay){
		yield return new WaitForSeconds(delay);
		TriggerEffect(go);
	}
	
	public void TriggerEffect(GameObject go){
		if(sTK==null)
			sTK=FindObjectOfType(typeof(scrTimeKeeper)) as scrTimeKeeper;
		// A trigger during playback does not restart the clock. Seeding it with one frame's delta
		// lets delay-0 entries pass the ticker>delay test on the first Update; 0.0001 covers a
		// zero delta, since 0 would mean idle.
		if(ticker==0.0f){
			ticker=sTK.f_realDeltaTime;
			if(ticker==0.0f)
				ticker=0.0001f;
		}
		if(!useWorldPosition && _target==null){//position effect in code
			// offset is the local position captured in Awake, here added to a world position.
			transform.position=_targetPos+offset;
		}
		callingObject=go;
		if(cameraShake){
			scrOrbitCameraController OCC = FindObjectOfType(typeof(scrOrbitCameraController)) as scrOrbitCameraController;
			OCC.Shake();
		}
	}

	void Awake(){
		sTK=FindObjectOfType(typeof(scrTimeKeeper)) as scrTimeKeeper;
		// Baseline transform captured once so Init can restore it before each reuse.
		offset=transform.localPosition;
		startEuler=transform.localEulerAngles;
		startScale=transform.localScale;
		initialised=true;
	}
	
	
	
	void OnEnable () {
		if(activateOnEnable){
			TriggerEffect(gameObject);
		}
	}
	
	
	void Update () {
		if(Application.isEditor && Input.GetKeyUp(KeyCode.Space)){
			TriggerEffect(gameObject);
		}
		if(ticker<=0.0f){return;}
		if(_target!=null){//position effect on target
			if(!useWorldPosition){
				// A target with a collider is followed by its bounds centre, otherwise by its
				// pivot.
				if(_target.collider!=null){
					transform.position=_target.collider.bounds.center+offset;
				}else{
					transform.position=_target.position+offset;
				}
				transform.eulerAngles=_target.eulerAngles;
			}
		}
		// Stays true only if no entry is still waiting to start or stop.
		bool done=true;
		// A non-negative delay means the entry has not fired yet. Firing negates it, so 0.5
		// becomes -0.5 and keeps its magnitude for the later flip back; a 0 becomes -0.00001,
		// as -0 would still read as not fired.
		for(int i=0; i<emittersOneShotDelay.Length; i++){
			if(emittersOneShotDelay[i]>=0){
				if(ticker>emittersOneShotDelay[i]){
					emittersOneShotDelay[i]=-Mathf.Max(emittersOneShotDelay[i],0.00001f);
					emittersOneShot[i].gameObject.SetActiveRecursively(true);
					emittersOneShot[i].Emit();
				}
				done=false;
			}
		}
		if(sfx!=null){
			for(int i=0; i<sfxDelay.Length; i++){
				if(sfxDelay[i]>=0){
					if(ticker>sfxDelay[i]){
						sfxDelay[i]=-Mathf.Max(sfxDelay[i],0.00001f);
						sfx.PlaySFX(sfxIndex[i]);
					}
					done=false;
				}
			}
		}
		for(int i=0; i<emittersTimedDelay.Length; i++){
			if(emittersTimedDelay[i]>=0){
				if(ticker>emittersTimedDelay[i]){
					emittersTimedDelay[i]=-Mathf.Max(emittersTimedDelay[i],0.00001f);
					emittersTimed[i].gameObject.SetActiveRecursively(true);
					emittersTimed[i].emit=true;
				}
				done=false;
			}else if(emittersTimedLength[i]>=0){
				if(ticker>-emittersTimedDelay[i]+emittersTimedLength[i]){
					emittersTimedLength[i]=-Mathf.Max(emittersTimedLength[i],0.00001f);
					emittersTimed[i].emit=false;
				}
				done=false;
			}
		}
		for(int i=0; i<groundSplattersDelay.Length; i++){
			if(groundSplattersDelay[i]>=0){
				if(ticker>groundSplattersDelay[i]){
					RaycastHit hitInfo=new RaycastHit();
					// Casts down from 2 units above the effect for 5 units, so ground up to 3
					// units below is found, on layers 11 and 17 only.
					if(Physics.Raycast(new Ray(transform.position+new Vector3(0,2,0), -Vector3.up), out hitInfo, 5, 1<<11 | 1<<17)){
						groundSplattersDelay[i]=-Mathf.Max(groundSplattersDelay[i],0.00001f);
						if(groundSplattersPersist[i]){
							// The clone stays parented to the hit object after this effect resets;
							// the template is re-initialised.
							scrGroundSplatter splat = Instantiate(groundSplatters[i]) as scrGroundSplatter;
							splat.transform.parent=hitInfo.transform;
							splat.transform.position = hitInfo.point;
							splat.DoSplatter();
							groundSplatters[i].Init();//reset this
						}else{
							groundSplatters[i].gameObject.active = true;
							groundSplatters[i].transform.position = hitInfo.point;
							groundSplatters[i].DoSplatter();
						}
					}else{
						// A miss still marks the entry fired, so no splat appears this run.
						groundSplattersDelay[i]=-Mathf.Max(groundSplattersDelay[i],0.00001f);
						groundSplatters[i].Init();
					}
				}
				done=false;
			}
		}
		for(int i=0; i<propObjectsDelay.Length; i++){
			if(propObjectsDelay[i]>=0){
				if(ticker>propObjectsDelay[i]){
					propObjectsDelay[i]=-Mathf.Max(propObjectsDelay[i],0.00001f);
					propObjects[i].gameObject.SetActiveRecursively(true);
				}
				done=false;
			}else if(propObjectsLength[i]>=0){
				if(ticker>-propObjectsDelay[i]+propObjectsLength[i]){
					propObjectsLength[i]=-Mathf.Max(propObjectsLength[i],0.00001f);
					propObjects[i].gameObject.SetActiveRecursively(false);
				}
				done=false;
			}
		}
		// Advanced after the checks, so an entry fires on the first frame the clock exceeds its
		// delay.
		ticker+=sTK.f_realDeltaTime;
		if(done){
			// Back to idle; Update skips everything until the next trigger.
			ticker=0;
			for(int i=0; i<emittersOneShotDelay.Length; i++){
				emittersOneShotDelay[i]*=-1;
			}
			for(int i=0; i<emittersTimedDelay.Length; i++){
				emittersTimedDelay[i]*=-1;
			}
			for(int i=0; i<emittersTimedLength.Length; i++){
				emittersTimedLength[i]*=-1;
			}
			for(int i=0; i<groundSplattersDelay.Length; i++){
				groundSplattersDelay[i]*=-1;
			}
			for(int i=0; i<propObjectsDelay.Length; i++){
				propObjectsDelay[i]*=-1;
			}
			for(int i=0; i<propObjectsLength.Length; i++){
				propObjectsLength[i]*=-1;
			}
			for(int i=0; i<sfxDelay.Length; i++){
				sfxDelay[i]*=-1;
			}
		}
	}
	
	/// <summary>
	/// Called before reuse; the entries' stored values are kept, only negated ones are turned
	/// positive again.
	/// </summary>
	public void Init(){
		_target=null;
		_targetPos=Vector3.zero;
		// If Awake has not run yet, the current transform becomes the baseline instead of being
		// overwritten.
		if(initialised){
		transform.localScale=startScale;
		transform.localPosition=offset;
		transform.localEulerAngles=startEuler;
		}else{
		startScale=transform.localScale;
		offset=transform.localPosition;
		startEuler=transform.localEulerAngles;
		}
		initialised=true;
		ticker=0;
		for(int i=0; i<emittersOneShotDelay.Length; i++){
			if(emittersOneShotDelay[i]<0){
				emittersOneShotDelay[i]*=-1;
			}
		}
		for(int i=0; i<emittersTimedDelay.Length; i++){
			if(emittersTimedDelay[i]<0){
				emittersTimedDelay[i]*=-1;
				emittersTimed[i].emit=false;
			}
		}
		for(int i=0; i<emittersTimedLength.Length; i++){
			if(emittersTimedLength[i]<0){
				emittersTimedLength[i]*=-1;
			}
		}
		for(int i=0; i<groundSplattersDelay.Length; i++){
			if(groundSplattersDelay[i]<0){
				groundSplattersDelay[i]*=-1;
				groundSplatters[i].Init();
			}
		}
		for(int i=0; i<propObjectsDelay.Length; i++){
			if(propObjectsDelay[i]<0){
				propObjectsDelay[i]*=-1;
				propObjects[i].gameObject.SetActiveRecursively(false);
			}
		}
		for(int i=0; i<propObjectsLength.Length; i++){
			if(propObjectsLength[i]<0){
				propObjectsLength[i]*=-1;
			}
		}
		for(int i=0; i<sfxDelay.Length; i++){
			if(sfxDelay[i]<0){
				sfxDelay[i]*=-1;
			}
		}
	}
}
