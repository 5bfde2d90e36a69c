/*
 * Mutes this object's AudioSource when the sound-effects preference is off and restores its
 * starting volume otherwise, rechecking on each settings-change notification.
 */
using UnityEngine;

public class BBSoundEffect : MonoBehaviour 
{
	private float startVolume;

	void Start ()
	{
		startVolume = GetComponent<AudioSource>().volume;

		BBNotificationServer.instance.addObserver(this.gameObject,"BBSoundSettingsChanged");
		
		BBSoundSettingsChanged ();
	}

	void BBSoundSettingsChanged ()
	{
		if ( PlayerPrefs.GetInt("BBSoundEffectsOn", 0 ) == 0 )
		{
			GetComponent<AudioSource>().volume = 0f;
		} else
		{
			GetComponent<AudioSource>().volume = startVolume;
		}
	}


}
