using UnityEngine;

public class scrGroundSplatter : MonoBehaviour
{
	public GameObject splat1;
	public GameObject splat2;
	
	public float fadeDelay = -1.0f;
		
	public Texture2D[] tex1;
	public Texture2D[] tex2;
	
	protected Color color1;
	protected Color color2;
	protected Material mat1; 
	protected Material mat2;
	
	protected float fadeTicker;
	
	protected scrTimeKeeper sTK;

	protected bool ready;

	// Use this for initialization
	void Start ()
	{
		// Guards against a second setup, since DoSplatter may call Start before Unity does.
		if(!ready){
			sTK = FindObjectOfType(typeof(scrTimeKeeper)) as scrTimeKeeper;

			// Original colours keep the full alpha that the fade scales down.
			color1 = splat1.renderer.material.color;			//store alpha
			color2 = splat2.renderer.material.color;			//store alpha
			
			mat1 = splat1.renderer.material;					//fo'easier access
			mat2 = splat2.renderer.material;					//fo'easier access
			
			splat1.active = false;								//setup
			splat2.active = false;
			
			fadeTicker = 0.0f;
			
			ready = true;
		}
	}
	
	// Update is called once per frame
	void Update () 
	{
		if(fadeTicker != 0.0f){
			
			fadeTicker -= sTK.f_deltaTime;
			
			// The fade spans the last second of fadeDelay. With fadeDelay 3 the splats stay solid
			// for 2 s, then alpha falls from full to zero.
			if(fadeTicker < 0.0f){
				fadeTicker = 0.0f;				//fade done...
				Init();
			}else if(fadeTicker < 1.0f){		//fade in progress...
				Color c;
				c = color1;
				c.a *= fadeTicker;
				mat1.color = c;
				c = color2;
				c.a *= fadeTicker;
				mat2.color = c;
			}
		}
	}
	
	/// <summary>
	/// Set the components back to an inactive state and stop the fader.
	/// </summary>
	public void Init()
	{
		splat1.active = false;
		splat2.active = false;
		
		fadeTicker = 0.0f;
	}
	
	public void DoSplatter()
	{
		if(!ready) Start();
		
		mat1.color = color1;									//undo an earlier fade
		mat2.color = color2;
		
		if(tex1.Length > 0){
			splat1.active = true;
			// Subtracting 0.0001 keeps the index below Length when Random.value returns 1.
			mat1.mainTexture = tex1[Mathf.FloorToInt(Random.value * (tex1.Length - 0.0001f))];
			splat1.transform.Rotate(0.0f, Random.value * 360.0f, 0.0f);
		}
		
		if(tex2.Length > 0){
			splat2.active = true;
			mat2.mainTexture = tex2[Mathf.FloorToInt(Random.value * (tex2.Length - 0.0001f))];
			splat2.transform.Rotate(0.0f, Random.value * 360.0f, 0.0f);
		}
		
		// A fadeDelay of zero or less leaves the splats visible until Init is called.
		if(fadeDelay > 0) fadeTicker = fadeDelay;
	}
}
