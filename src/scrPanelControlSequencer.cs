/*
 * Runs panel control steps in order, each after its delay in real time. A positive ticker means
 * the sequence is running and counts from 0.001 after each step. With delays {0, 1.5}, the first
 * step fires on the next Update and the second about 1.5 s later.
 */
using UnityEngine;

public class scrPanelControlSequencer : MonoBehaviour {

	public scrPanelControl[] panelControls;
	public float[] delays;
	
	public bool autoStart;
	
	protected scrTimeKeeper sTK;
	
	protected float ticker = 0;
	protected int progress;
	
	// Use this for initialization
	void Start () {
		sTK = FindObjectOfType(typeof(scrTimeKeeper)) as scrTimeKeeper;
		
		if (autoStart) {
			ticker = 0.001f;
		}
	}
	
	public void TriggerSequence() {
		if (ticker == 0) {
			if (sTK == null)
				Debug.Log ("ERROR STK IS NULL!", gameObject);
			ticker = sTK.f_realDeltaTime;
			if (ticker == 0)
				ticker = 0.001f;
		}
	}
	
	// Update is called once per frame
	void Update () {
		if (ticker > 0) {
			// After the last step it stops and resets, so TriggerSequence can start it again.
			if (progress >= delays.Length) {
				ticker = 0;
				progress = 0;
			} else {
				if (ticker > delays[progress]) {
					panelControls[progress].DoPanelControl();
					progress++;
					ticker = 0.001f;
				} else {
					ticker += sTK.f_realDeltaTime;
				}
			}
		}
	}
}
