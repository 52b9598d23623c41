/*
 * Counts a piece's lives down on hits faster than threshCrumble, at most one hit per second, and
 * mirrors lives plus livesOffset on an optional health bar. On the hit that leaves no lives it
 * deactivates its own object, activates each lodCrumble object and returns points. Other counted
 * hits return pointsPerHit when scorePerHit is set, and 0 otherwise. Start and doCollision both
 * find the owning tower by walking up the parent chain.
 */
using UnityEngine;

public class scrCrumble2 : MonoBehaviour
{
	public GameObject lodSolid;
	public GameObject[] lodCrumble;
	public Material matCrumble;
	
	public scrTowerBehaviour tower;
	public scrGui_BarGraph healthBar;
	
	public int livesOffset = 0;
	public float threshCrumble = 1.0f;
	
	public int lives = 1;
	public int points = 100;
	public int pointsPerHit = 0;
	public bool scorePerHit = false;	
	public string message = string.Empty;
	
	protected bool dying = false;
	protected float dieTimer = 0.0f;
	protected float dieDelay = 3.0f;
	protected float startTimer;
	protected int startLives;
	
	void Start()
	{
		this.startTimer = Time.time;
		this.startLives = lives;
		
		if (healthBar != null)
		{
			// The bar shows lives shifted by livesOffset; for example, an offset of 2 with 3 lives
			// reads 5.
			healthBar.CurrValue = livesOffset + lives;
		}
		
		// Checks this object, then each transform parent in turn, for a scrTowerBehaviour; if the
		// root is reached without one, tower stays null.
		GameObject parent = gameObject;
		while (parent != null)
		{
			tower = parent.GetComponent("scrTowerBehaviour") as scrTowerBehaviour;
			if (tower != null)
			{
				break;
			}
			else
			{
				if (parent.transform.parent != null)
				{
					parent = parent.transform.parent.gameObject;	
				}
				else
				{
					break;	
				}
			}
		}
	}
	
	void Update()
	{
		
	}
	
	//returns points scored if destroyed
	public int doCollision(float relVelocity)
	{		
		// Repeats the upward search from Start whenever no tower was found, so a tower that
		// appears later in the hierarchy is still picked up.
		if (tower == null)
		{
			GameObject parent = gameObject;
			while (parent != null)
			{
				tower = parent.GetComponent("scrTowerBehaviour") as scrTowerBehaviour;
				if (tower != null)
				{
					break;
				}
				else
				{
					if (parent.transform.parent != null)
					{
						parent = parent.transform.parent.gameObject;	
					}
					else
					{
						break;	
					}
				}
			}
		}
		
		//only let this get hit by projectiles once every 1s interval, otherwise it can get hit
		//multiple times by the same projectile because of the faceted walls.
		if (Time.time > this.startTimer + 1.0f && relVelocity > threshCrumble)
		{
			this.startTimer = Time.time;
			lives--;
			if (healthBar != null)
			{
				healthBar.CurrValue = livesOffset + lives;
			}
			if (lives <= 0)
			{
				gameObject.active = false;
				
				foreach (GameObject lod in lodCrumble)
				{
					if (lod != null)
					{
						lod.gameObject.active = true;
					}
				}

				dying = true;
				return points;
			}
			else if (scorePerHit)
			{
				return pointsPerHit;
			}
		}
			
		return 0;
	}
}
