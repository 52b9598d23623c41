/*
 * Defence trigger. A collider carrying tagString that enters or stays in the trigger gets
 * doCollision with power 10000. This happens at most once per cooldownTime, which counts down on
 * the time keeper's frame time.
 */
using UnityEngine;

public class scrTowerAttackController : MonoBehaviour {
    public float cooldownTime = 3.0f;
    public string tagString = "friendlyUnit";
    public GameObject rotator;
    public float rotationOffset;
    protected float ticker;

    private scrTimeKeeper sTK;

	// Use this for initialization
	void Start () {
        sTK = FindObjectOfType(typeof(scrTimeKeeper)) as scrTimeKeeper;
	}
	
	// Update is called once per frame
	void Update () {
        if(ticker > 0f)
        {
            ticker -= sTK.f_deltaTime;
        }
	}

    void OnTriggerEnter(Collider c)
    {
        if (c.tag == tagString)
        {
            ProcessUnit(c.gameObject);
        }
    }

    void OnTriggerStay(Collider c)
    {
        if (c.tag == tagString)
        {
            ProcessUnit(c.gameObject);
        }
    }

    void ProcessUnit(GameObject unit)
    {
        // Nothing fires while game time is zero or below, or during cooldown.
        if (sTK.GetGameTimeF() <= 0f || ticker > 0f)
        {
            return;
        }
        scrCrumble3 cc = unit.GetComponent<scrCrumble3>();
        if(cc != null)
        {
            ticker = cooldownTime;
            // Deactivating and then reactivating rotator restarts it, so its enable handlers run
            // on each shot.
            rotator.SetActiveRecursively(false);
            rotator.SetActiveRecursively(true);
            cc.doCollision(10000, null, null, PowerUpType.pu_Red);
        }
    }
}
