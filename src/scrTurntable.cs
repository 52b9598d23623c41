using UnityEngine;

public class scrTurntable : MonoBehaviour {
    protected scrTimeKeeper sTK;
    public float spinFactor = 30.0f;

    // Use this for initialization
    void Start ()
    {
        sTK = FindObjectOfType(typeof(scrTimeKeeper)) as scrTimeKeeper;
    }
	
	// Update is called once per frame
	void Update ()
    {
        // Spins by real time, not game time, so it keeps turning while the game is paused;
        // spinFactor is in degrees per second.
        transform.Rotate(0f, spinFactor * sTK.f_realDeltaTime, 0f);
	}
}
