using UnityEngine;

public class scrReloadLevel : MonoBehaviour {

	// reload the current level
	private void ReloadLevel () {
		if( Application.platform == RuntimePlatform.IPhonePlayer ) {
			// Shows the native busy indicator on iOS, since the level reload blocks for a while.
			EtceteraBinding.showActivityView();
		}
		
		// find the audio sequencer, then reload the level
		scrAudioSequencer audioSeq = FindObjectOfType( typeof( scrAudioSequencer ) ) as scrAudioSequencer;

		Application.LoadLevel( Application.loadedLevel );
	}
}
