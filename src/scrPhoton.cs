using UnityEngine;

public class scrPhoton : MonoBehaviour {
	
	// explosion //
	public float explosionRadius = 5F;
	public float power = 10.0F;
	public ParticleEmitter explosionEmitter;
	protected bool detonated = false;
	
	// original scale
	protected Vector3 originScale;
	
	// Use this for initialization
	void Start () {
		// save off the original scale of the torch
		originScale = transform.localScale;
	}
	
	// Update is called once per frame
	void Update () {

	}
	
	/// <summary>
	/// BouncySurface contacts are ignored; any other contact destroys the object, and the flag
	/// keeps the explosion to a single one.
	/// </summary>
	void OnCollisionEnter( Collision other ) {
		
		if( other.gameObject.tag != "BouncySurface" ) {
			// detonate once
			if (!detonated) {
				// detonate
				detonated = true;
				GameObject explosionEffect = (GameObject)GameObject.Instantiate(explosionEmitter.gameObject);
				explosionEffect.transform.position = this.transform.position;
				explosionEffect.active = true;
				// The emitter is spawned as a copy and fires a burst of 50 particles at the
				// contact point.
				explosionEffect.particleEmitter.Emit( 50 );
			}
			
			// remove the torch
			DestroyObject( this.gameObject );
		}
	}
}
