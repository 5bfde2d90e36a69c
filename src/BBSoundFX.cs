using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Scene-wide sound manager. Music plays through one fader per mood plus overplay and ambience
/// faders, and effects share the effectPlayers pool.
/// </summary>
public class BBSoundFX : MercuryMouseActions 
{
	static BBSoundFX sharedInstance = null;

	public static BBSoundFX instance
	{    
		get    
		{
			// The instance is looked up in the scene once and cached. The getter returns null
			// while no BBSoundFX exists.
			if(sharedInstance == null)
			{
				sharedInstance = FindObjectOfType(typeof(BBSoundFX)) as BBSoundFX;
				
				if (sharedInstance == null)
				{     
					Debug.Log ("Could not locate a BBSoundFX object. You have to have exactly one BBSoundFX in the scene.");
					return null;
				}
			}
			
			return sharedInstance;
		}
	}

	//Controls the players
	public BBSoundFader musicSourceBackground;
	public BBSoundFader musicSourceCombat;
	public BBSoundFader musicSourceIntro;
	public BBSoundFader musicSourceResults;
	public BBSoundFader musicSourceOverplay;
	public BBSoundFader musicSourceAmbience;
	System.Action lastCrossfade;


	//Folder the asset are in.
	public bool resetMusicAtConfigChange = true;
	public string musicPrefix="GAML/Music/";
	public string ambiencePrefix="GAML/Ambience/";
	public string sfxPrefix="GAML/Audio/";

	//An array of all the audio clips that can be played
	public AudioClip[] musicClips;

	//An array of audio sources which we can iterate over
	public List<AudioSource> effectPlayers=new List<AudioSource>();

	//A list of all the audio clips with names
	public List<AudioClip> namedClips = new List<AudioClip>();

	//Make quick refernces to the players
	public AudioSource musicPlayer;
	public AudioSource ambiencePlayer;
	public AudioSource clickPlayer;
	public AudioSource swooshOutPlayer;
	public AudioSource swooshInPlayer;

	//Store the name of the last overplay.
	public string lastOverplay;

	//Bools saying if method has been bootstrapped.
	private bool _hasBootstrapped=false;


	void Awake ()
	{
		// Handles the "soundEffect" command. A "delay" key schedules the sound instead of playing
		// it at once.
		extraCommands["soundEffect"]=(Dictionary<string,object> chunk)=>{
			if(chunk.ContainsKey ("delay"))
				playSound(chunk["value"] as string,BBSystemHelper.floatFromHashObject(chunk["delay"]));
			else
				playSound(chunk["value"] as string);
		};

		// Observes the notification named after the VolumeChange method below.
		BBNotificationServer.instance.addObserver (this.gameObject,"VolumeChange");

	}

	/// <summary>
	/// A stored "music volume" above 0 is applied to overplay and ambience, and any clip that is
	/// loaded but stopped is restarted. A value of 0 or a missing key stops both.
	/// </summary>
	public void VolumeChange ()
	{
		if(PlayerPrefs.GetFloat ("music volume")>0)
		{
			musicSourceOverplay.source.volume = PlayerPrefs.GetFloat ("music volume");
			musicSourceAmbience.source.volume = PlayerPrefs.GetFloat ("music volume");
			
			if(!musicSourceOverplay.source.isPlaying && musicSourceOverplay.source.clip)
				musicSourceOverplay.source.Play ();
			
			if(!musicSourceAmbience.source.isPlaying && musicSourceAmbience.source.clip)
				musicSourceAmbience.source.Play ();
		}
		else 
		{
			musicSourceOverplay.source.Stop ();
			musicSourceAmbience.source.Stop ();
		}
	}

	public void OnSliderChangeSound ( float value ) 
	{
		// Slider changes are ignored until bootstrap has finished.
		if(!_hasBootstrapped) return;

		for(int i=0;i<effectPlayers.Count;i++)
		{
			effectPlayers[i].volume = value;
		}
		clickPlayer.volume=value;
		swooshInPlayer.volume=value;
		swooshOutPlayer.volume=value;
		PlayerPrefs.SetFloat("BBSoundLevel", value);
		
		// Any level above 0 counts as effects on.
		if(value>0f) PlayerPrefs.SetInt("BBSoundEffectsOn",1);
		else PlayerPrefs.SetInt("BBSoundEffectsOn",0);
	}
	
	public void OnSliderChangeMusic ( float value )
	{
		if(!_hasBootstrapped) return;
		Debug.Log ("CHANGE MUSIC: "+value);
		
		musicSourceBackground.fadeToValue(value,true,1f,0f);
		musicSourceCombat.fadeToValue(value,false,1f,0f);
		musicSourceIntro.fadeToValue(value,false,1f,0f);
		musicSourceResults.fadeToValue(value,false,1f,0f);
		
		PlayerPrefs.SetFloat("BBMusicLevel",value);
		Debug.Log ("CHANGE MUSIC: "+PlayerPrefs.GetFloat("BBMusicLevel"));
		
		if(value>0f)PlayerPrefs.SetInt("BBMusicOn",1);
		else PlayerPrefs.SetInt("BBMusicOn",0);
	}

	public static void changeSound(string soundKey)
	{
		// Any key other than "on", in any case, turns effects off. "on" always restores the fixed
		// level 0.65.
		if(soundKey.ToLower () == "on")
		{
			PlayerPrefs.SetInt("BBSoundEffectsOn",1);
			PlayerPrefs.SetFloat("BBSoundLevel",0.65f);
		}
		else 
		{
			PlayerPrefs.SetInt("BBSoundEffectsOn",0);
			PlayerPrefs.SetFloat("BBSoundLevel",0);
		}
		
		BBSoundFX.instance.OnSliderChangeSound(PlayerPrefs.GetFloat("BBSoundLevel"));
		
		BBNotificationServer.instance.postNotification("BBSoundLevelInit");
		
		instance.soundPrefsDidUpdate ();
	}
	
	public static void changeMusic(string soundKey)
	{
		Debug.Log ("change music: "+soundKey);
		// BBMusicOn modes: 1 is full (0.65), 2 is low (0.2) and 0 is off. An unrecognised key
		// means off. Every fade below branches on this value.
		if(soundKey.ToLower () == "full")
		{
			Debug.Log("change full");
			PlayerPrefs.SetInt("BBMusicOn",1);
			PlayerPrefs.SetFloat("BBMusicLevel",0.65f);
		}
		else if(soundKey.ToLower () == "low")
		{
			Debug.Log("change low");
			PlayerPrefs.SetFloat("BBMusicLevel",0.2f);
			PlayerPrefs.SetInt("BBMusicOn",2);
		}
		else 
		{
			Debug.Log ("change off");
			PlayerPrefs.SetFloat("BBMusicLevel",0);
			PlayerPrefs.SetInt("BBMusicOn",0);
		}
		
		Debug.Log("Music Level: "+PlayerPrefs.GetFloat("BBMusicLevel"));
		BBSoundFX.instance.OnSliderChangeMusic(PlayerPrefs.GetFloat("BBMusicLevel"));
		
		BBNotificationServer.instance.postNotification("BBMusicLevelInit");
		
		instance.soundPrefsDidUpdate ();
	}

	/// <summary>
	/// Returns the first idle source. When all are busy, the first one is reused and playSound
	/// stops it. effectPlayers must hold at least one source.
	/// </summary>
	public AudioSource nextSource()
	{
		for(int i=0;i<effectPlayers.Count;i++)
		{
			if(!effectPlayers[i].isPlaying)
				return effectPlayers[i];
		}

		return effectPlayers[0];
	}

	void bootstrap ()
	{
		//Setup the lastCrossfade to act as a generic fadeout function
		lastCrossfade=crossfadeToBackground;

		soundPrefsDidUpdate();

		//Register for configs
		BBNotificationServer.instance.addObserver(this.gameObject,"BBConfigDidUpdate");

		Debug.Log("Sound Level: "+PlayerPrefs.GetFloat("BBSoundLevel"));
		Debug.Log("Music Level: "+PlayerPrefs.GetFloat("BBMusicLevel"));

		OnSliderChangeSound(PlayerPrefs.GetFloat("BBSoundLevel"));
		OnSliderChangeMusic(PlayerPrefs.GetFloat("BBMusicLevel"));

		BBNotificationServer.instance.postNotification("BBSoundLevelInit");
		BBNotificationServer.instance.postNotification("BBMusicLevelInit");


		_hasBootstrapped=true;

	}

	void Start ()
	{
		// musicOverplay and musicAmbience use these sources, so both methods depend on Start
		// having run.
		musicPlayer=musicSourceOverplay.GetComponent<AudioSource>();
		ambiencePlayer=musicSourceAmbience.GetComponent<AudioSource>();
	}

	public void BBConfigDidUpdate ()
	{
		if(resetMusicAtConfigChange)
		{
			// When the configured music is already playing, this only re-applies its volume and
			// does not restart it.
			musicOverplayLoop(BBConfigManager.instance.stringForKey("music"));
		}
	}

	public void playSound(string soundName,float delay)
	{
		// The effects flag is checked when the sound is scheduled and checked again when it plays.
		if (PlayerPrefs.GetInt ("BBSoundEffectsOn", 1) == 0)
					return;
				
		BBAnimationHelper.playAfterDelay (this, delay, () => {
						playSound (soundName);
				});


	}

	public void playSound(string soundName)
	{
		playSound(soundName,false);
	}

	public void playSoundWithPitch(string soundName,float pitch)
	{
		playSound(soundName,false,pitch);
	}

	public void playSound(string soundName,bool loop)
	{
		playSound(soundName,loop,1f);	
	}

	public void playSound(string soundName,bool loop,float pitch)
	{
			// A missing BBSoundEffectsOn key counts as on, and a missing "sfx volume" counts as
			// 0.5.
			if (PlayerPrefs.GetInt ("BBSoundEffectsOn", 1) == 0 || PlayerPrefs.GetFloat("sfx volume",0.5f)==0) 
				return;
			
			// Effects are silent in history mode and while the layout is rolling through.
			if ((BBGameController.instance.character != null && BBGameController.instance.character.historyMode) || BBMasterLayout.instance.isRollingThrough)
				return;

			//Correct the name, strip off and folders or directories
			string cleanName = soundName.Substring (soundName.IndexOf ('/') + 1).ToLower ();
			AudioSource player = nextSource ();
			AudioClip playable = null;

			//First, look through the AudioClips that Unity provides in the named array
			for (int i=0; i<namedClips.Count; i++) 
			{
				if (namedClips [i].name.ToLower () == cleanName) 
				{
						playable = namedClips [i];
						break;
				}
			}

			// The fallback uses the unstripped name, for example "GAML/Audio/ui/Click".
			if(playable==null)
				playable=Resources.Load<AudioClip> (sfxPrefix + soundName);


			if (playable != null) 
			{
				player.pitch = pitch;
				// The source may be a busy one that is being reused, so it is stopped before the
				// clip is swapped.
				player.Stop ();
				player.clip = playable;
				player.loop = loop;

				// The volume is overridden only when the key exists. Otherwise the source keeps
				// its slider volume.
				if (PlayerPrefs.HasKey ("sfx volume")) {
						player.volume = PlayerPrefs.GetFloat ("sfx volume");
				}

				player.Play ();
			}
					
	}

	public void PlaySwooshIn()
	{
		if(PlayerPrefs.GetInt("BBSoundEffectsOn",1)==0 ) return;

		// The random pitch lies between 0.95 and 1.45.
		swooshInPlayer.pitch = 1+UnityEngine.Random.Range(-0.05f,0.45f);

		swooshInPlayer.Play();
	}

	public void PlaySwooshOut()
	{
		if(PlayerPrefs.GetInt("BBSoundEffectsOn",1)==0 ) return;
		
		swooshOutPlayer.pitch = 1+UnityEngine.Random.Range(-0.05f,0.45f);
		swooshOutPlayer.Play();
	}
	
	public void PlayClickSound()
	{
		if(PlayerPrefs.GetInt("BBSoundEffectsOn",1)==0 ) return;

		clickPlayer.pitch = 1+UnityEngine.Random.Range(-0.05f,0.45f);

		clickPlayer.Play();
	}

	public void soundPrefsDidUpdate ()
	{
		if (PlayerPrefs.GetInt ("BBMusicOn", 1) > 0) {
			// Replays the last mood crossfade and re-loops the last overplay. Before any overplay
			// has played, lastOverplay is null and the overplay fades out.
			lastCrossfade ();
			musicOverplay (lastOverplay,true, 1f, 0f,-1);
		} else {
			crossfadeToNothing();
		}
	}

	public void musicOverplay(string soundName, float delay)
	{
		if (PlayerPrefs.GetInt ("BBMusicOn", 1) == 0 )
			return;

		BBAnimationHelper.playAfterDelay (this, delay, () => {
			musicOverplay (soundName);
		});
		
	}
	
	public void musicOverplay(string soundName)
	{
		musicOverplay(soundName,false, 1f, 0f,-1);
	}
	
	public void musicOverplayLoop(string soundName, float delay)
	{
		if (PlayerPrefs.GetInt ("BBMusicOn", 1) == 0 )
			return;

		BBAnimationHelper.playAfterDelay (this, delay, () => {
			musicOverplay (soundName,true, 1f, 0f,-1);
		});
		
	}
	
	public void musicOverplayLoop(string soundName)
	{
		musicOverplay (soundName, true, 1f, 0f, -1f);
	}
	
	public void musicOverplay (string soundName, bool loop, float fadeTime = 1f, float startTime = 0f, float overrideFadeInTime=-1f)
	{
		//If it's already playing, just make sure it's on.
		musicSourceOverplay.StopAllCoroutines();
		//Use overplay as 'default' music.
		if(musicPlayer.isPlaying && musicPlayer.clip.name==soundName)
		{

			// A stored "music volume" takes priority over the BBMusicOn mode. A value of 0 leaves
			// the volume untouched.
			if(PlayerPrefs.HasKey ("music volume"))
			{
				
				float volume=PlayerPrefs.GetFloat("music volume");
				
				if (volume > 0f) {
					musicSourceOverplay.fadeInToVolume (fadeTime, startTime,  volume);
				} 
			}
			else
			{
				

				if (PlayerPrefs.GetInt ("BBMusicOn", 1) == 1) {
						musicSourceOverplay.fadeInToVolume (fadeTime, startTime, 0.65f);
				}
				
				if (PlayerPrefs.GetInt ("BBMusicOn", 1) == 2) {
						musicSourceOverplay.fadeToLow (fadeTime, startTime);
				}
			}
			return;
		}

		//check and see if its currently playing a song for fade time
		bool alreadyPlaying=musicPlayer.isPlaying;

		//Each time we play an overplay variation, store the name in case
		//we want to recall it when sound toggle is turned on again.
		lastOverplay = soundName;

		//Either fade out, fade in, and stop
		if (soundName == null || soundName == string.Empty) {
			//Perform fade out on our own
			musicSourceOverplay.fadeOut (fadeTime);
			
			// The clip is cleared 0.1 s after the fade has finished.
			BBAnimationHelper.playAfterDelay (musicSourceOverplay, fadeTime+0.1f, () => {
				musicSourceOverplay.source.clip = null;
			});

			return;
		}

		//Else fade the rest of currently playing out
		musicSourceBackground.fadeOut (fadeTime);
		musicSourceCombat.fadeOut (fadeTime);
		musicSourceIntro.fadeOut (fadeTime);
		musicSourceResults.fadeOut (fadeTime);

		// Lookup order is musicClips, then namedClips, then Resources under musicPrefix with the
		// original-case name.
		string cleanName = soundName.ToLower ();
		AudioClip audioClip = null;
	
		//First, check to see if there is a clip with that a name in the music list
		for (int i=0; i<musicClips.Length; i++) 
		{
			if (musicClips[i].name.ToLower () == cleanName) 
			{
				audioClip=musicClips[i];
				break;
			}
		}

		//Also check to see if there is one in the array of PrefabAssets
		if(audioClip==null)
		{
			for (int i=0; i<namedClips.Count; i++) 
			{
				if (namedClips [i].name.ToLower () == cleanName) 
				{
					audioClip=namedClips[i];
					break;
				}
			}
		}
		
		//music us as default, so we load from a specific folder
		if(audioClip==null)
		{
			audioClip=Resources.Load<AudioClip>(musicPrefix+soundName);
		}

		//Default to overiding fadeInTimeMessage,
		//but not important enough for a call that 
		//overrides the play function. Just set to 0.
		float fadeInTime = 0.0f;
		// Only the immediate path uses fadeInTime. A negative override means the clip starts at
		// full level with no fade.
		if (overrideFadeInTime >= 0.0f) {
			fadeInTime = overrideFadeInTime;
		}

		if (audioClip != null) 
		{
			//if previous clip is different then curent
			//but two clips are playing, fade out then wait to fade in
			if(alreadyPlaying && fadeTime>0)
			{
					musicSourceOverplay.fadeOut(fadeTime);
					//Wait to fade clip in after fadeout is done.
					BBAnimationHelper.playAfterDelay (musicSourceOverplay, fadeTime, () => {
							musicPlayer.pitch = 1;
							musicPlayer.Stop();
							musicPlayer.clip = audioClip;
							musicPlayer.loop = loop;
						
							if (PlayerPrefs.HasKey ("music volume")) 
							{
									float volume = PlayerPrefs.GetFloat ("music volume");
									if (volume == 0) 
										return;
									musicSourceOverplay.fadeInToVolume (fadeTime, startTime, volume);
							}
							else
							{
							
									if(PlayerPrefs.GetInt("BBMusicOn",1)==0) return;
									if (PlayerPrefs.GetInt ("BBMusicOn", 1) == 1) {
											musicSourceOverplay.fadeInToVolume (fadeTime, startTime, 0.65f);
									}
							
									if (PlayerPrefs.GetInt ("BBMusicOn", 1) == 2) {
											musicSourceOverplay.fadeToLow (fadeTime, startTime);
									}
							}
						
						// When its length has elapsed, a non-looping clip hands back to the
						// background music.
						if(!loop)
						{
							BBAnimationHelper.playAfterDelay(musicSourceOverplay,audioClip.length,()=>{
								stopMusicOverplay(audioClip.name);
							});
						}
					});
			}
			//if both happen to be the same or no previous clips were playing, fade the new one in immediately
			else 
			{
					musicPlayer.pitch = 1;
					musicPlayer.Stop();
					musicPlayer.clip = audioClip;
					musicPlayer.loop = loop;
				
					// In mode 0 the new clip stays loaded but is not faded in.
					if(PlayerPrefs.GetInt("BBMusicOn",1)==0) return;

					if (PlayerPrefs.GetInt ("BBMusicOn", 1) == 1) {
								musicSourceOverplay.fadeIn(fadeInTime,startTime);
					}
				
					if (PlayerPrefs.GetInt ("BBMusicOn", 1) == 2) {
							musicSourceOverplay.fadeToLow (fadeInTime, startTime);
					}
				
					if(!loop)
					{
						BBAnimationHelper.playAfterDelay(musicSourceOverplay,audioClip.length,()=>{
							stopMusicOverplay(audioClip.name);
						});
					}
			}
		}
	}

	public void stopMusicOverplay(string clipName)
	{
		Debug.Log ("STOPPING: " + musicPlayer.clip.name + " while " + clipName + " is playing");
		// Ignores a timer from a clip that has since been replaced, so the newer clip is not cut
		// off.
		if(clipName!=musicPlayer.clip.name)
			return;

		stopMusicOverplay ();
	}

	public void stopMusicOverplay()
	{
		Debug.Log ("STOPPING: " + musicPlayer.clip.name);

		crossfadeToBackground ();

	}

	/// <summary>
	/// Works like musicOverplay, except that ambience always loops, leaves the mood faders alone,
	/// records no last name and skips musicClips. Its Resources path uses ambiencePrefix.
	/// </summary>
	public void musicAmbience (string soundName, float fadeTime = 1f)
	{
		//If it's already playing, just make sure it's on.
		musicSourceAmbience.StopAllCoroutines();
		if(ambiencePlayer.isPlaying && ambiencePlayer.clip.name==soundName)
		{

			if(PlayerPrefs.HasKey ("music volume"))
			{
				
				float volume=PlayerPrefs.GetFloat("music volume");
				
				if (volume > 0f) {
					musicSourceAmbience.fadeInToVolume (fadeTime, 0f,  volume);
				} 
			}
			else
			{
				
				
				if (PlayerPrefs.GetInt ("BBMusicOn", 1) == 1) {
					musicSourceAmbience.fadeIn (fadeTime, 0f);
				}
				
				if (PlayerPrefs.GetInt ("BBMusicOn", 1) == 2) {
					musicSourceAmbience.fadeToLow (fadeTime, 0f);
				}
			}
			return;
		}


		//check and see if its currently playing a song for fade time
		bool alreadyPlaying=musicSourceAmbience.alreadyPlaying();


		//Either fade out, fade in, and stop
		if (soundName == null || soundName == string.Empty) {
			//Perform fade out on our own
			musicSourceAmbience.fadeOut (fadeTime);
			
			BBAnimationHelper.playAfterDelay (musicSourceAmbience, fadeTime+0.1f, () => {
				musicSourceAmbience.source.clip = null;
			});

			return;
		}

		string cleanName = soundName.ToLower ();
		AudioClip audioClip = null;
		
		//Also check to see if there is one in the array of PrefabAssets
		if(audioClip==null)
		{
			for (int i=0; i<namedClips.Count; i++) 
			{
				if (namedClips [i].name.ToLower () == cleanName) 
				{
					audioClip=namedClips[i];
					break;
				}
			}
		}
		
		//music us as default, so we load from a specific folder
		if(audioClip==null)
		{
			audioClip=Resources.Load<AudioClip>(ambiencePrefix+soundName);
		}

		if (audioClip != null) 
		{
			//if previous clip is different then curent
			//but two clips are playing, fade out then wait to fade in
			if(alreadyPlaying)
			{
				musicSourceAmbience.fadeOut(fadeTime);
				//Wait to fade clip in after fadeout is done.
				BBAnimationHelper.playAfterDelay (musicSourceAmbience, fadeTime, () => {
					ambiencePlayer.pitch = 1;
					ambiencePlayer.Stop();
					ambiencePlayer.clip = audioClip;
					ambiencePlayer.loop = true;
					
					if (PlayerPrefs.HasKey ("music volume")) 
					{
						float volume = PlayerPrefs.GetFloat ("music volume");

						if (volume == 0) 
							return;
						musicSourceAmbience.fadeInToVolume (fadeTime, 0f, volume);
					}
					else
					{
						
						if(PlayerPrefs.GetInt("BBMusicOn",1)==0) return;
						if (PlayerPrefs.GetInt ("BBMusicOn", 1) == 1) {
							musicSourceAmbience.fadeIn (fadeTime, 0f);
						}
						
						if (PlayerPrefs.GetInt ("BBMusicOn", 1) == 2) {
							musicSourceAmbience.fadeToLow (fadeTime, 0f);
						}
					}
				});
			}
			//if both happen to be the same or no previous clips were playing, fade the new one in immediately
			else 
			{
				ambiencePlayer.pitch = 1;
				ambiencePlayer.Stop();
				ambiencePlayer.clip = audioClip;
				ambiencePlayer.loop = true;

				if (PlayerPrefs.HasKey ("music volume")) 
				{
					float volume = PlayerPrefs.GetFloat ("music volume");

					if (volume == 0) 
						return;
					musicSourceAmbience.fadeInToVolume (fadeTime, 0f,volume);
				}
				else
				{
					
					if(PlayerPrefs.GetInt("BBMusicOn",1)==0) return;
					if (PlayerPrefs.GetInt ("BBMusicOn", 1) == 1) {
						musicSourceAmbience.fadeIn(fadeTime,0f);
					}
					
					if (PlayerPrefs.GetInt ("BBMusicOn", 1) == 2) {
						musicSourceAmbience.fadeToLow (fadeTime,0f);
					}
				}
			}
		}
	}


	public void crossfadeToValue(BBSoundFader fader, float value)
	{
		fader.fadeToValue (value,false,1f,0f);
	}
	
	/// <summary>
	/// lastCrossfade is left unchanged, so turning music back on restores the previous mood.
	/// </summary>
	public void crossfadeToNothing()
	{
		musicSourceOverplay.fadeOut (1);
		musicSourceBackground.fadeOut (1);
		musicSourceCombat.fadeOut (1);
		musicSourceIntro.fadeOut (1);
		musicSourceResults.fadeOut (1);
	}
	
	public void crossfadeToBackground()
	{
		
		
		//Stop anything currently playing
		musicSourceCombat.fadeOut (1);
		musicSourceIntro.fadeOut (1);
		musicSourceResults.fadeOut (1);
		musicSourceOverplay.fadeOut(1);
		musicSourceOverplay.StopAllCoroutines();

		// The clips are cleared 1.1 s later, just after the 1 s fades finish.
		BBAnimationHelper.playAfterDelay (musicSourceOverplay, 1.1f, () => {
				musicSourceOverplay.source.clip = null;
			});

		// Ambience is not faded out, only its coroutines are stopped before its clip is cleared.
		musicSourceAmbience.StopAllCoroutines();

		BBAnimationHelper.playAfterDelay (musicSourceAmbience, 1.1f, () => {
			musicSourceAmbience.source.clip = null;
		});
		//Fade back in to background
		if(PlayerPrefs.GetInt("BBMusicOn",1)==0) return;
		if (PlayerPrefs.GetInt ("BBMusicOn", 1) == 1) {
			musicSourceBackground.fadeIn(1,0);
		}
		
		if (PlayerPrefs.GetInt ("BBMusicOn", 1) == 2) {
			musicSourceBackground.fadeToLow (1,0);
		}
		
		lastCrossfade=crossfadeToBackground;
	}

	/// <summary>
	/// Each crossfadeTo method fades the other music out and fades its own fader in according to
	/// the mode. It then records itself so soundPrefsDidUpdate can restore it.
	/// </summary>
	public void crossfadeToCombat()
	{

		//Stop anything currently playing
		musicSourceBackground.fadeOut (1);
		musicSourceIntro.fadeOut (1);
		musicSourceResults.fadeOut (1);
		musicSourceOverplay.fadeOut(1);

		if(PlayerPrefs.GetInt("BBMusicOn",1)==0) return;
		if (PlayerPrefs.GetInt ("BBMusicOn", 1) == 1) {
			musicSourceCombat.fadeIn(1,0);
		}
		
		if (PlayerPrefs.GetInt ("BBMusicOn", 1) == 2) {
			musicSourceCombat.fadeToLow (1,0);
		}
		
		lastCrossfade=crossfadeToCombat;
	}
	public void crossfadeToIntro()
	{

		//Stop anything currently playing
		musicSourceBackground.fadeOut (1);
		musicSourceCombat.fadeOut (1);
		musicSourceResults.fadeOut (1);
		musicSourceOverplay.fadeOut(1);
		

		if(PlayerPrefs.GetInt("BBMusicOn",1)==0) return;
		if (PlayerPrefs.GetInt ("BBMusicOn", 1) == 1) {
			musicSourceIntro.fadeIn(1,0);
		}
		
		if (PlayerPrefs.GetInt ("BBMusicOn", 1) == 2) {
			musicSourceIntro.fadeToLow (1,0);
		}
		
		lastCrossfade=crossfadeToIntro;
	}
	public void crossfadeToResults()
	{

		//Stop anything currently playing
		musicSourceBackground.fadeOut (1);
		musicSourceCombat.fadeOut (1);
		musicSourceIntro.fadeOut (1);
		musicSourceOverplay.fadeOut(1);
		

		if(PlayerPrefs.GetInt("BBMusicOn",1)==0) return;
		if (PlayerPrefs.GetInt ("BBMusicOn", 1) == 1) {
			musicSourceResults.fadeIn(1,0);
		}
		
		if (PlayerPrefs.GetInt ("BBMusicOn", 1) == 2) {
			musicSourceResults.fadeToLow (1,0);
		}
		
		lastCrossfade=crossfadeToResults;
	}
}
