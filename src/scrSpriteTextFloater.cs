using UnityEngine;
using System.Collections;

// the "+N" that rises over a hit and fades away
public class scrSpriteTextFloater : MonoBehaviour
{
	public SpriteText textTemplate;
	public float riseSpeed = 2.0f;
	public float lifeTime = 1.0f;
	
	public void NewScoreFloater(Vector3 worldPos, int points, Camera cam)
	{
		// faces the camera and rises along its up
		SpriteText text = (SpriteText)Instantiate(textTemplate, worldPos, cam.transform.rotation);
		text.Text = "+" + points;
		StartCoroutine(Float(text, cam.transform.up));
	}
	
	IEnumerator Float(SpriteText text, Vector3 up)
	{
		Color c = text.color;
		for(float age = 0f; age < lifeTime; age += Time.deltaTime)
		{
			text.transform.position += up * (riseSpeed * Time.deltaTime);
			text.SetColor(new Color(c.r, c.g, c.b, c.a * (1f - age / lifeTime)));
			yield return null;
		}
		Destroy(text.gameObject);
	}
}
