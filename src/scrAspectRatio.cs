/*
 * At startup, spreads scene objects apart sideways and moves cameras along their view direction,
 * according to the screen's aspect ratio or an override resolution. The ratio maps to a factor
 * that is 0 at 4:3 and 1 at 16:9, and that factor scales both moves.
 */
using UnityEngine;

public class scrAspectRatio : MonoBehaviour
{
	
	public GameObject[] objectsToOffset;
	public GameObject[] objectsToScale;
	public float ar169offset = 2.75f;
	
	public int widthOverride;
	public int heightOverride;
	public bool resOverride;
	
	public Vector3 scaleFactor;
	
	public Camera[] camPosOffset;
	public float ar169offsetCam = 5.2f;
	
	public Camera[] camFovOffset;
	
	void Start() 
	{
		float ar54 = 1.25f;
        float ar43 = 1.3333334f;
        float ar32 = 1.50f;
        float ar1610 = 1.6f;
		float ar169 = 1.7777778f;
		
		float aspectRatio;
		
		//use the screen or a resolution based aspect ratio
		
		aspectRatio = (float)Screen.width / (float)Screen.height;		
		
		if(resOverride){
			// When resOverride is set, the width and height override fields replace the real
			// screen ratio.
			aspectRatio = (float)widthOverride / (float)heightOverride;
		}
		
		//actual difference between common aspects is below .2f,
		//but we are pushing it to make it more visible in-game
		float offsetPercentage = (aspectRatio - ar43) 
			/ (ar169 - ar43);
			
		Debug.Log("" + aspectRatio);
		
		// Example: a 16:10 screen gives (1.6 - 1.333) / (1.778 - 1.333) ≈ 0.6, so an object left
		// of x = 0 moves about 1.65 further left with the default 2.75. Objects exactly at x = 0
		// stay put.
		foreach(GameObject obj in objectsToOffset)
		{
			
			
			if(obj.transform.position.x < 0.0f)
			{
				obj.transform.position += 
					new Vector3(
						-offsetPercentage * ar169offset, 0.0f, 0.0f
					);
			}
			else if(obj.transform.position.x > 0.0f)
			{
				obj.transform.position += 
					new Vector3(
						offsetPercentage * ar169offset, 0.0f, 0.0f
					);
			}
		}
		
		if(camPosOffset.Length > 0){
			foreach(Camera cam in camPosOffset){
				Ray ray = cam.ViewportPointToRay(new Vector3(0.5f, 0.5f, 0));
				// Each camera backs away along its centre ray by factor × ar169offsetCam. A ratio
				// narrower than 4:3 gives a negative factor and moves the camera forward instead.
				cam.transform.position = cam.transform.position + ray.direction * -offsetPercentage * ar169offsetCam;
			}
		}
	}
}
