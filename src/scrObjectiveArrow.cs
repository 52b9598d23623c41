/*
 * Shows a spinning, bobbing arrow while a level is loaded but not yet started or is paused, and
 * hides it otherwise or once the objective has no lives left. Activate and Deactivate only swap
 * the arrow's scale between its saved value and zero, separately from the active flag set each
 * frame.
 */
using UnityEngine;

public class scrObjectiveArrow : MonoBehaviour {
	public GameObject								arrow;
	
	private Vector3		offset;
	private Vector3		savedScale;

	protected scrTimeKeeper							sTK;
	
	public scrCrumble3								objective;
	
	private float									spinFactor			=  100;
	private float									bounceFactor		=  2;
	private float									bounceSpeed			=  1;
	
	// Use this for initialization
	private void Start () {
		offset 									= transform.position;
		savedScale 								= arrow.transform.localScale;
		sTK 									= FindObjectOfType(typeof(scrTimeKeeper)) as scrTimeKeeper;
		arrow.active 							= false;
	}
	
	// Update is called once per frame
	void Update () {
		// An unassigned objective counts as still standing.
		if((objective && objective.lives > 0) || objective == null) {
			if(sTK.b_inGame && !sTK.b_gameOver) {
				if(!sTK.b_gameStarted || sTK.b_paused) {
					arrow.active 				= true;
					arrow.transform.Rotate(0, spinFactor * sTK.f_realDeltaTime, 0);
					// Uses real time so the arrow still moves while paused; the height swings by
					// plus or minus bounceFactor, one full cycle every 2 / bounceSpeed seconds.
					arrow.transform.localPosition = new Vector3(0, bounceFactor * Mathf.Sin(sTK.f_realTime * Mathf.PI * bounceSpeed), 0);
				} else {
					arrow.active 				= false;						
				}	
			} else {
				arrow.active 					= false;
			}
		} else {
			arrow.active 						= false;
		}
	}
	
	public void Activate() {
		arrow.transform.localScale 				= savedScale;
	}
	
	public void Deactivate() {
		arrow.transform.localScale 				= Vector3.zero;
	}
}
