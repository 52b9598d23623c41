using UnityEngine;

public class scrWaypointFollower : MonoBehaviour {

    public bool faceMovementDir;

	protected scrTimeKeeper sTK;
	private Vector3 lastPathPoint;
	public GameObject target;						// The object to move

	public Transform[] waypoints;					// Set of waypoints to follow



	private Vector3 targetPos;
	private Vector3 targetDir;

	private int currWaypoint = 0;

	private float smooth = 10.0f;					// How quickly to face movement direction

    public float speed = 10.0f;						// Movement speed


    public bool loop = true;						// if we are playing in a loop
    public bool pingPong = true;						// reverse direction at the ends instead of restarting
    protected int waypointDir = 1;

	public bool idle;

	private bool newPath = true;


	// Use this for initialization
	void Start () 
	{
		sTK = (scrTimeKeeper) FindObjectOfType( typeof(scrTimeKeeper) );

	
	}
	
	void Update () 
	{
		// Movement stops while the time keeper reports pause or game over. A scrTimeKeeper must
		// exist when Start runs.
		if ( sTK.b_gameOver == false && sTK.b_paused == false )
		{
			MoveAlongPath();
		}
	}
	
	private float lastDist = 9999999.0f;
	
	private void MoveAlongPath()
	{
	
		if ( !idle && waypoints.Length > 0 )
		{
            if (waypoints.Length == 1)   // allow for the path to have only 1 spot in it, don't try to 'next' and go out of range, trigger idle
            {  
                loop = false;
                pingPong = false;
                idle = true;
            }
            
			// only get the next point once otherwise bad things happen
			if ( newPath )
			{
				newPath = false;
				
				targetPos = 	waypoints[ 0 ].position;
				targetDir = ( targetPos - target.gameObject.transform.position ).normalized;

			}

            if (faceMovementDir)
            {
			    // The object moves along its own forward and turns gradually, so it travels a
			    // curve. Arrival still depends on the overshoot check below.
			    target.gameObject.transform.position = target.gameObject.transform.position + target.gameObject.transform.forward  * speed * Time.deltaTime;
  
                if (targetDir != Vector3.zero)
				  target.gameObject.transform.rotation = Quaternion.Slerp(target.gameObject.transform.rotation, Quaternion.LookRotation(targetDir), Time.deltaTime * smooth);
            }
            else
            {
                target.gameObject.transform.position = target.gameObject.transform.position + targetDir * speed * Time.deltaTime;
            }
		
			// see are we there or very close?
			float d = ( targetPos - target.gameObject.transform.position).sqrMagnitude;

			// Arrival is detected when the squared distance stops shrinking (standing on the point
			// counts too), so no arrival radius is needed at any speed; an object that turns along
			// its facing must also no longer have the point ahead along its heading to it.
			if ( d >= lastDist && ( !faceMovementDir || Vector3.Dot( targetPos - target.gameObject.transform.position, targetDir ) <= 0 ) )
			{
				

				// if not fast enough to stay inside radius, next point, use last distance
				currWaypoint += waypointDir;

				// if we are out of range move back towards zero
				if ( currWaypoint >= waypoints.Length )
				{
					if ( loop )
					{
						if ( pingPong )
						{
							waypointDir = -1;
							currWaypoint = waypoints.Length-1;
						}
						else
						{
							currWaypoint = 0;
							// Without ping-pong the object jumps straight back to the first
							// waypoint instead of travelling the return leg.
							target.gameObject.transform.position = waypoints[ currWaypoint ].position;
						}
					}
					else
					{
						idle = true;
					}
						
				}
				
				// else go back in the list at the front
				if ( currWaypoint < 0 )
				{
					if ( loop )
					{
						if ( pingPong )
						{
							waypointDir = 1;
							currWaypoint = 0;
						}
						else
						{
							currWaypoint = waypoints.Length-1;
							target.gameObject.transform.position = waypoints[ currWaypoint ].position;
						}
					}
					else
					{
						idle = true;
					}
				}

        if ( currWaypoint < waypoints.Length )
        {
				  targetPos = 	waypoints[ currWaypoint ].position;
        }
        else
        {
          // After idling past the end the index stays out of range. Aiming at the current position
          // gives a zero direction, so the object stops.
          targetPos = target.gameObject.transform.position;
        }
				targetDir = ( targetPos - target.gameObject.transform.position ).normalized;

				
				
				if (faceMovementDir)
                {
				  targetDir = ( targetPos - target.gameObject.transform.position ).normalized;
                }
				
				// Reset so the first frame toward the new point cannot count as overshooting.
				lastDist = 9999999.0f;
				
			}
			else
			{
				lastDist = d;
				
			}
			
			
		}
	}
	
}
