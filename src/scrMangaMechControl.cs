/*
 * Controls a player mech with two on-screen joysticks. Update moves the CharacterController
 * relative to the camera from the move stick, handles double-tap jumps and gravity, and turns the
 * turret from the rotate stick. LateUpdate draws a laser sight along the barrel and spawns
 * bullets. SetRocketTaps fires a rocket volley homing on the nearest other "Player"-tagged object,
 * from the list gathered once in Start.
 */
using UnityEngine;

public class scrMangaMechControl : MonoBehaviour {
	
	private float speed = 5.0f;
	private float jumpSpeed = 8.0f;
	private float inAirMultiplier = 0.25f;
	private Vector2 rotationSpeed = new Vector2(50,25);
	public scrJoystick moveJoystick;
	public scrJoystick rotateJoystick;
	public Transform cameraPivot;
	public Transform cameraTransform;

	private Transform thisTransform;
	private CharacterController character;	
	private Vector3 velocity;
	/// <summary>
	/// Re-armed only while no finger is on the rotate stick, so a held double-tap yields one jump.
	/// </summary>
	private bool  canJump = true;
	
	/// <summary>
	/// Last rotate-stick direction; the turret keeps easing toward its opposite after the stick is
	/// released.
	/// </summary>
	private Vector3 staticFacing;
	
	protected GameObject[] mechs;
	
	public Transform turretBodyPivot;
	public Transform turretBarrelPivot;
	public GameObject bullet;
	public Transform barrelPoint;
	public Transform barrelOrigin;
	public float power;
	

	public GameObject rocket;
	public Transform[] rocketOrigins;
	public int rocketTap;
	
	public int rocketsLeft = 10;
	
	float shootDebounce;
	int debounce;
	
	public LineRenderer laserSight;
	public Color lsColour1 = Color.yellow;
	public Color lsColour2 = Color.red;
	public float laserSightDistance = 20f;

	float facingMagnitude;
	
	void Start()
	{
		thisTransform = transform;
		staticFacing = thisTransform.forward;
		character = GetComponent(typeof(CharacterController)) as CharacterController;
		
		GameObject go = GameObject.Find("PlayerSpawn");
		
		if (go)
			thisTransform.position = go.transform.position;
		
		// Laser Sight
		lsColour1.a = 0.5f;
		// The sight fades from half-transparent yellow at the barrel to fully transparent red at
		// its far end.
		lsColour2.a = 0.0f;
		laserSight.SetColors(lsColour1, lsColour2);
		laserSight.SetWidth(0.4f, 0.1f);
		laserSight.SetVertexCount(2);
		
		mechs = GameObject.FindGameObjectsWithTag("Player");
	}
	
	void FaceMovementDirection()
	{
	    Vector3 flatVelo= character.velocity;
	    flatVelo.y= 0f;
	    // The threshold of 0.01 on squared length means turning happens only above 0.1 units per
	    // second.
	    if (flatVelo.sqrMagnitude> 0.01f)
	        thisTransform.forward= Vector3.Slerp(thisTransform.forward, flatVelo.normalized, Time.deltaTime * 7f);
	}
	
	void FaceShootingDirection()
	{
	    Vector3 flatVelo= character.velocity;
	    flatVelo.y= 0f;
	    if (flatVelo.magnitude> 0.1f)
		{
	        thisTransform.forward= flatVelo.normalized;
		}
	}
	
	void OnEndGame() 
	{
		// Disable movement on end of game
		enabled = false;
	}
	
	GameObject FindNearestEnemyMech()
	{
		GameObject target = null;
		// Squared distances are compared, so this start value admits any mech closer than about
		// 31623 units.
		float distance = 1000000000;
		float dist;
		
		foreach(GameObject go in mechs)
		{
			if (go != gameObject)
			{
				if ((dist = (go.transform.position-thisTransform.position).sqrMagnitude) < distance)
				{
					distance = dist;
					target = go;
				}
			}
		}
		
		return target;
	}
	
	public void SetRocketTaps(int taps)
	{
		if (taps > 0)
		{
			ShootRocket();
		}
	}

	void ShootRocket()
	{
		
		// target is null when no other mech exists; the rockets then fly on unguided.
		GameObject target = FindNearestEnemyMech();
		
		// Each origin fires in turn, at 0.01, 0.11, 0.21 seconds and so on, and the volley stops
		// early once rocketsLeft reaches zero.
		float delay = 0.01f;
		foreach(Transform tx in rocketOrigins)
		{
			if (rocketsLeft == 0)
				break;
			
			rocketsLeft--;
			
			if (rocket != null)
			{
				GameObject go;
				scrRocket sr;
				go = Instantiate(rocket) as GameObject;
				sr = go.GetComponent(typeof(scrRocket)) as scrRocket;
				sr.targetLock = target != null ? target.transform : null;
				go.SetActiveRecursively(true);
				go.transform.position = tx.position;
				sr.thrustDir = tx.forward;
				sr.fireDelay = delay;
				sr.goalSlerpDelay = 0.4f + Random.value*0.3f;
			}
			delay += 0.1f;
		}
	}
	
	void LateUpdate()
	{
		RaycastHit hit;
		// Aim follows the barrel's own axis from origin to point.
		Vector3 aimDir = (barrelPoint.position-barrelOrigin.position).normalized;
		
		laserSight.SetPosition(0, barrelPoint.position);
		// Layer mask 1 hits only the Default layer; with no hit the sight runs the full
		// laserSightDistance.
		if (Physics.Raycast(barrelPoint.position, aimDir, out hit, laserSightDistance, 1))
		{
			laserSight.SetPosition(1, barrelPoint.position+aimDir*hit.distance);
		}
		else
		{
			laserSight.SetPosition(1, barrelPoint.position+aimDir*laserSightDistance);
		}
		
		// Fires when facingMagnitude is above 0.5, at most once a second, or while A is held once
		// debounce is below zero. Debounce is reset to 30 and drops by one each LateUpdate, so
		// holding A fires every 31 frames.
		if (((facingMagnitude > 0.5f && (Time.time-shootDebounce) > 1) ||
			(Input.GetKey(KeyCode.A) && debounce < 0)))
		{
			GameObject go;
			
			go = (GameObject)Instantiate(bullet);
			go.active = true;
			go.transform.position = barrelPoint.transform.position;
			go.rigidbody.AddExplosionForce(power, barrelOrigin.position, 0.0f, 0.0f);
			shootDebounce = Time.time;
		
			debounce = 30;
		}
		
		debounce--;
	}
	
	void Update()
	{
		
	    // We are facing the joystick's direction; in the air the mech keeps falling with the stick let go
	    if (moveJoystick.position != Vector2.zero || !character.isGrounded) 
		{
			// Input is turned into camera space and flattened, so pushing up moves away from the
			// camera. It is then normalised and scaled by speed times stick magnitude; a
			// half-pushed stick gives 2.5 units per second.
			Vector3 moveInput = cameraTransform.TransformDirection(new Vector3(moveJoystick.position.x, 0.0f, moveJoystick.position.y));
			moveInput.y = 0.0f;
			moveInput.Normalize();
			
			moveInput *= speed*moveJoystick.position.magnitude;
			
			if(character.isGrounded) 
			{
				
				if(!rotateJoystick.IsFingerDown()) 
				{
					canJump = true;
				}
				if(canJump && rotateJoystick.tapCount == 2) 
				{
					// Jump
					velocity = character.velocity;
					velocity.y = jumpSpeed;
					canJump = false;
				}
			} 
			else 
			{
				// In the air, vertical velocity gathers gravity and steering falls to a quarter.
				velocity.y += Physics.gravity.y*Time.deltaTime;
				moveInput.x *= inAirMultiplier;
				moveInput.z *= inAirMultiplier;
			}
			
			moveInput += velocity;
			// Gravity is added every frame on top of velocity, so each move also pushes the
			// controller downward even on the ground.
			moveInput += Physics.gravity;
			moveInput *= Time.deltaTime;
			
			// Move the character
			character.Move(moveInput);
			
			// Landing clears the stored jump and fall velocity.
			if(character.isGrounded) 
				velocity = Vector3.zero;
			
			
			FaceMovementDirection();
	    }
		
	    if (rotateJoystick.position != Vector2.zero) 
		{
			Vector3 rotateInput = cameraTransform.TransformDirection(new Vector3(rotateJoystick.position.x, 0.0f, rotateJoystick.position.y));
			
			rotateInput.y = 0;
			rotateInput.Normalize();

			// The turret pivot points opposite the stick direction and eases toward it at a rate
			// of 7 per second.
			turretBodyPivot.forward = Vector3.Slerp(turretBodyPivot.forward, -rotateInput, Time.deltaTime * 7.0f);

			staticFacing = rotateInput;
	    }
		else
		{
			turretBodyPivot.forward = Vector3.Slerp(turretBodyPivot.forward, -staticFacing, Time.deltaTime * 7.0f);
			
		}
		
		
	}
}
