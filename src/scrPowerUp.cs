using UnityEngine;

public class scrPowerUp : MonoBehaviour {
	
	// TKMMini
	protected scrTimeKeeper sTK;
	
	// tower reference
	protected scrTowerBehaviour tower;
	
	// message floating
	public scrSpriteTextFloater floater;

	// detonated state
	protected bool detonated = false;
	
	// power up controls
	protected int sink = 0;
	protected bool dead = false;
	protected bool dying = false;
	protected float dieTimer = 0;
	protected float dieDelay = 10;
	public bool randomType = true;
	public float spawnMin = 3;
	public float spawnRange = 5;
	protected bool spawning = false;
	protected float spawnDelay = 0;
	protected float spawnTimer = 0;
	public float spawnLength;
	
	// type of the power up
	public PowerUpType puType;
	public int puShots;
	
	// particle effects
	public scrParticleEffect particleEffectHit;
	public scrParticleEffect particleEffectLife;

	// sound
	public scrAudioMute soundFx;
	
	// explosion //
	public float explosionRadius = 5F;
	public float power = 10.0F;
	public ParticleEmitter explosionEmitter;
	
	// materials //
	public Material[] crystals;
	
	// game controls //
	public bool startSpawned = false;
	
	// helpful overriding functions

	private void ChooseRandomType() {
				
		// prepare for respawn
		detonated = false;
		spawning = true;
		spawnTimer = 0;
		// The wait before growing is drawn from [spawnMin, spawnMin+spawnRange), 3 to 8 seconds
		// with the defaults.
		spawnDelay = spawnMin + Random.value*spawnRange;
		
		// reset the size
		transform.localScale = Vector3.zero;
		
		// choose a random type
		int newPu;
		if( randomType ) {
			// Scaling by just under 4 keeps Random.value=1 from giving index 4, so the index is
			// always 0 to 3 and crystals needs four materials.
			newPu = Mathf.FloorToInt( Random.value*( 4-0.001f ) );
		} else {
			// PowerUpType is numbered from 1, so the material index is the type minus one.
			newPu = ((int)puType)-1;
		}
		puType = (PowerUpType)( 1 + newPu );
		renderer.material = crystals[newPu];
	}
	
	void OnTriggerEnter( Collider other ) {
		
		// have the object hit, notify the tower
		tower = null;
		scrBolt bolt = other.gameObject.GetComponent("scrBolt") as scrBolt;
		scrBullet bullet = other.gameObject.GetComponent("scrBullet") as scrBullet;
		if( bolt != null ) {
			tower = bolt.tower;
		}
		if( bullet != null ) {
			tower = bullet.tower;
		}
		
		if( tower != null ) {
			// tell the tower it has a new type and number of attacks left
			tower.SetPowerUp( puType, puShots );
			
			// detonate once
			if (!detonated) {
				// detonate
				detonated = true;
				
				// fx
				if( particleEffectHit != null ) {
					particleEffectHit.TriggerEffect( gameObject );
				}
				transform.localScale = Vector3.zero;
				
				//sound
				if ( soundFx != null ) {
					soundFx.PlaySFX( (int)puType );
				}
			}
			
			// Any hit with a tower resets and respawns the crystal, even one that had already
			// detonated.
			ChooseRandomType();
		}
	}
	
	// Use this for initialization
	void Start () {

		sTK = FindObjectOfType( typeof( scrTimeKeeper ) ) as scrTimeKeeper;

		// start spawn time of -1 implies the object should be spawned in already
		if( startSpawned ) {
			// A spawnTimer of -1 stops Update from growing the crystal again.
			spawnTimer = -1;
			transform.localScale = Vector3.one;
			
			// choose a random type
			int newPu;
			if( randomType ) {
				newPu = Mathf.FloorToInt( Random.value*( 4-0.001f ) );
			} else {
				newPu = ((int)puType)-1;
			}
			puType = (PowerUpType)( 1 + newPu );
			renderer.material = crystals[newPu];
		} else {
			ChooseRandomType();
		}
	}
	
	// Update is called once per frame
	void Update () {
		if( spawning ) {
			if( spawnDelay > 0 ) {
				spawnDelay -= sTK.f_deltaTime;
			} else {
				if( spawnTimer >= 0 ) {
					spawnTimer += sTK.f_deltaTime;
					// Scale rises linearly from 0 to 1 over spawnLength; a spawnLength of zero
					// divides by zero here.
					transform.localScale = Vector3.one*( spawnTimer/spawnLength );
					if( spawnTimer > spawnLength ) {
						// finish spawning
						transform.localScale = Vector3.one;
						spawning = false;
						spawnTimer = -1;
					}
				}
			}
		}
	}
}
