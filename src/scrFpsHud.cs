using UnityEngine;

public class scrFpsHud : MonoBehaviour
{
	public float updateInterval = 0.5F;
    private float accum=0; // FPS accumulated over the interval 
    private int frames=0; // Frames drawn over the interval 
    private float timeleft; // Left time for current interval 
	public SpriteText label;
	
	protected int tester;

    void Start()
    {
        timeleft = updateInterval;  
    }

    void Update()
    {
        // Dividing by timeScale counts real time, so the reading ignores slow motion or speed-up.
        timeleft -= Time.deltaTime / Time.timeScale;
        accum += Time.deltaTime / Time.timeScale;
        ++frames;

        // Interval ended - update GUI text and start new interval 
        if (timeleft <= 0.0)
        {
            // display two fractional digits (f2 format)
            float fps = frames/accum;
            string format = System.String.Format("{0:F2} FPS",fps);
            label.Text = format;
			// Below 10 FPS the label is magenta, below 30 grey, otherwise white.
			if(fps < 10){
				label.renderer.material.color = Color.magenta;
			}else if(fps < 30){
				label.renderer.material.color = Color.grey;
			}else{
				label.renderer.material.color = Color.white;
			}
            timeleft = updateInterval;
            accum = 0.0F;
            frames = 0;
        }
    }
}
