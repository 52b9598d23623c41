using UnityEngine;

[System.Serializable]
public class VoiceOverData
{
	public scrAudioMute voice;
	public int[] counts;  // one entry corresponds to one VoiceOverType enum, which describes how many voice files of each type are contained
}

public class scrVoiceOverManager : MonoBehaviour
{

public VoiceOverData[] voices;

    protected float lastPlayTime;

void Start()
{
	lastPlayTime = -5f;
}

	// Update is called once per frame
	void Update () 
    {
	
	}
	
	public void PlayVoiceOver( VoiceOverRace race, VoiceOverType type, float delay, bool always )
	{	
		VoiceOverData d = voices[ (int) race ];

        // don't play back voice files of types where there are 0
		if ( d.counts[ (int)type ] == 0 )
		{
			return;	
		}
		
        // Unless always is set, a line within 5 seconds of the last accepted one is dropped. Each
        // accepted call restarts that window.
        if (!always && (Time.time - lastPlayTime) < 5f)
        {
            return;
        }
        lastPlayTime = Time.time;

        // calculate to determine file index
        int offset = 0;
        // for each valid voice over type
        // count up to but not including the current type
		for ( int i=0; i<((int) type); i++ )
		{
			offset += d.counts[i];
		}
		// generate a random index which is less than the number of voice files of the given type
        int index = Mathf.FloorToInt((Random.value * (d.counts[(int)type] - .001f)));


        if (delay == 0f)
        {
	      	d.voice.PlaySFX( offset + index );
        }
        else
        {
        	d.voice.PlaySFXDelayed( offset + index, delay );
        }

	}
	
	public void PlayVoiceOverIndexed( VoiceOverRace race, int index, float delay, bool always )
	{
		// race = enum within voices giving us which race to play back which voice for
		// then index means within the range of that voice's possible indexes
		
		VoiceOverData d = voices[ (int) race ];

        if (!always && (Time.time - lastPlayTime) < 5f)
        {
            return;
        }
        lastPlayTime = Time.time;


        if (delay == 0f)
        {
            d.voice.PlaySFX(index);
        }
        else
        {
             d.voice.PlaySFXDelayed(index, delay);
        }
	}

}
