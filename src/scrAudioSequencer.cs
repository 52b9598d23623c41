/*
 * Survives scene loads and drives a LevelMusicManager through a request flag. The play and resume
 * methods stop the current track and set gotoMusic, and Update starts the requested track once the
 * manager is no longer fading out. Each request first checks the bgmMute preference, and the music
 * volume is masterVolume times mVol.
 */
using UnityEngine;

public class scrAudioSequencer : MonoBehaviour
{
	public LevelMusicManager mm;
	
	protected bool playing;
	
	public float masterVolume;
	private int levelMusicIndex;
	
	private int gotoMusic = -1;
	private int currMusicIndex;
	
	private float currPitchLevel = 1.0f;
	private bool levelMusicPlaying;
	
	private bool PlayApplause;
	
	public float mVol;
	
	protected bool mirroring;
	
	public float pitch {
		get { return mm.pitch; }
		set { mm.pitch = value; }
	}
	
	public void SetMasterVolume(float vol)
	{
		masterVolume = vol;
		mm.volume = masterVolume * mVol;
	}
	
	// Use this for initialization
	void Awake ()
	{
		DontDestroyOnLoad(this);
		playing = false;
		masterVolume = PlayerPrefs.GetFloat("volumeMusic", 0.5f);
		mVol = 1.0f;
	}

	// Use this for initialization
	void Start ()
	{
		mm.volume = masterVolume * mVol;
		
		if(PlayerPrefs.GetInt("bgmMute", 0) == 0) PlayThemeMusic();
	}
	// Update is called once per frame
	void Update () 
	{
		// Keeps retrying PlayMenuMusic each frame until it returns a track, or stops at once if
		// music is muted.
		if(!playing){
			if(PlayerPrefs.GetInt("bgmMute", 0) == 0){
				if(mm.PlayMenuMusic() != null)playing = true;
			}else{
				playing = true;
			}
		}

		if(gotoMusic == 0 && !mm.fadingOut) {
			levelMusicPlaying = false;
			mm.volume = masterVolume * mVol;
			mm.PlayMenuMusic();
			mm.volume = masterVolume * mVol;
			gotoMusic = -1;
		} else if (gotoMusic == 1 && !mm.fadingOut) {
			levelMusicPlaying = true;
			mm.PlayAmbientSound(1 + levelMusicIndex);
			currMusicIndex = levelMusicIndex;
			levelMusicIndex = (levelMusicIndex + 1) % 2;
			gotoMusic = -1;
		} else if (gotoMusic == 2 && !mm.fadingOut){ 
			levelMusicPlaying = true;
			mm.PlayAmbientSound(1 + currMusicIndex);
			gotoMusic = -1;
		}

	}
	
	public void PlayLevelMusic()
	{
		if(PlayerPrefs.GetInt("bgmMute", 0) == 0) { 
			gotoMusic = 1;
			mm.Stop();
		}
	}
	
	public void PlayThemeMusic()
	{
		// Skips the restart when the manager already carries the menu tag.
		if(PlayerPrefs.GetInt("bgmMute", 0) == 0 && mm.audioTag != LevelMusicManager.TAG_MENU) {
			gotoMusic = 0;
			mm.Stop();
		}
	}
	
	public void PlayRainbowMusic()
	{
		levelMusicPlaying = false;
		if(PlayerPrefs.GetInt("bgmMute", 0) == 0) { 
			mm.PlayAmbientSound(2);
		}
	}
	
	public void PlayGameOverMusic()
	{
		if(PlayerPrefs.GetInt("bgmMute", 0) == 0) mm.PlayAmbientSound(5);
	}
	
	public void ResumeLevelMusic()
	{
		if(PlayerPrefs.GetInt("bgmMute", 0) == 0){
			mm.Stop();
			gotoMusic = 2;
		}
	}
	
	private void screenMirroringDidStartEvent()
	{
		mirroring = true;
	}
	
	private void screenMirroringDidStopEvent()
	{
		mirroring = false;
	}

	private void LateUpdate()
	{
		if(mirroring) return;
	}
}
