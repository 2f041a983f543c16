/*
 * Plays one music track on its own source and sound effects through six pooled sources, falling
 * back to a shared one-shot source when all six are busy. Volumes are saved in PlayerPrefs and
 * pushed to every source when set. clipNameList matches sourceList index for index, naming the
 * clip each pooled source last held. Awake creates all sources, so it must run before any play or
 * volume call.
 */
using UnityEngine;
using System.Collections.Generic;

//Plays background music, and manages sound effects
public class AudioManager : MonoBehaviour {

	private const string kDirectoryPath = "Audio/";
	private const int sourceCount = 8;
	public const string kMusicVolumeKey = "MusicVolume";
	public const string kSoundVolumeKey = "SoundVolume";

	public const string kMusicGeneralKey	=	"General";

	public const string kSoundSelectKey		=	"select";

	[SerializeField] private string initialMusic;

	private string musicClipName = string.Empty;
	private List<AudioSource> sourceList = new List<AudioSource>(6);
	private List<string> clipNameList = new List<string>(6);
	private AudioSource musicSource;
	private AudioSource oneShotSource; 

	private static AudioManager _instance = null;
	public static AudioManager instance {
		get { return _instance; }
		private set {
			// Only the first assignment sticks; a second AudioManager's Awake throws here.
			if(_instance == null) {
				_instance = value;
			}
			else {
				throw new UnityException("Cannot have multiple instances of singleton class AudioManager"); 
			}
		}
	}

	public float musicVolume {
		// Falls back to full volume (1) when nothing has been saved yet.
		get { return PlayerPrefs.GetFloat(kMusicVolumeKey, 1f); }
		set {
			musicSource.volume = value;
			PlayerPrefs.SetFloat(kMusicVolumeKey, value);
			PlayerPrefs.Save();
		}
	}

	public float soundVolume {
		get { return PlayerPrefs.GetFloat(kSoundVolumeKey, 1f); }
		set {
			oneShotSource.volume = value;
			foreach(AudioSource source in sourceList) {
				source.volume = value; 
			}
			
			PlayerPrefs.SetFloat(kSoundVolumeKey, value);
			PlayerPrefs.Save(); 
		}
	}
	
	//initialize the Audio Sources
	private void Awake() {
		instance = this; 
		oneShotSource = gameObject.AddComponent<AudioSource>();
		oneShotSource.volume = soundVolume;
		
		musicSource = gameObject.AddComponent<AudioSource>();
		musicSource.volume = musicVolume;
		
		// Six pooled sources, each paired with an empty name so both lists stay the same length.
		for(int i = 0; i < 6; i++) {
			sourceList.Add(gameObject.AddComponent<AudioSource>());
			sourceList[i].volume = soundVolume;
			clipNameList.Add(string.Empty);
		}
		
		if(!string.IsNullOrEmpty(initialMusic)) {
			PlayMusic(initialMusic, true);
		}
	}
	
	void OnEnable() {
	}
	
	void OnDisable() {
	}
	
	void HandleRewardedVideoAdWillShow ()
	{
		// Only the sources are muted and the saved prefs are left alone, so the close handler can
		// restore volumes from PlayerPrefs.
		musicSource.volume = 0f;
		oneShotSource.volume = 0f;
		foreach(AudioSource source in sourceList) {
			source.volume = 0f; 
		}
	}
	
	void HandleRewardedVideoAdDidClose (bool rewarded)
	{
		musicSource.volume = musicVolume;
		oneShotSource.volume = soundVolume;
		foreach(AudioSource source in sourceList) {
			source.volume = soundVolume; 
		}
	}

	//load the audio clip
	private AudioClip LoadClip(string clipName) {

		// Path is relative to a Resources folder, e.g. "select" loads "Audio/select";
		// Resources.Load yields null when no clip exists there.
		string path = kDirectoryPath + clipName;

		return Resources.Load<AudioClip>(path);
	}

	//prioritizes sources by putting them at the end of the source and clipName List
	//used to make sure that a sound with the same clipName plays
	private void Prioritize(string clipName, AudioSource source) {
		// Removing and re-adding at the same index in both lists keeps name and source aligned;
		// moving them to the end makes recently used sources the last picked by the idle search in
		// GetSourceForClip.
		int index = sourceList.IndexOf(source);
		sourceList.RemoveAt(index);
		clipNameList.RemoveAt(index);

		sourceList.Add(source);
		clipNameList.Add(clipName);
	}

	private AudioSource GetSourceForClip(string clipName){

		//if we already have this clip, return its source
		if(clipNameList.Contains(clipName)) {
			return sourceList[clipNameList.IndexOf(clipName)];
		}

		//otherwise find the first open source
		foreach(AudioSource source in sourceList) {
			if(!source.isPlaying) {
				return source;
			}
		}

		//if we don't have one, use oneShotSource
		return oneShotSource;  
	}
	
	//play background music
	public AudioSource PlayMusic(string clipName, bool shouldLoop = true) {
		// Asking for the current track returns without restarting it, and shouldLoop is then
		// ignored.
		if(musicClipName != clipName) {
			musicClipName = clipName;

			musicSource.Stop();
			musicSource.clip = LoadClip(musicClipName);
			musicSource.loop = shouldLoop;
			musicSource.Play();
		}
		return musicSource;
	}
	
	//play a sound effect
	public AudioSource PlaySound(string clipName) {	
		AudioSource source = GetSourceForClip(clipName);
		AudioClip clip = null;

		// Example: the first "select" takes the first idle source, say sourceList[0], which moves
		// to index 5 named "select"; a second call finds it there, moves it to the end again and
		// restarts it.
		if(clipNameList.Contains(clipName)) {
			Prioritize(clipName, source);
			clip = source.clip;
			source.Play();
		}
		else {
			clip = LoadClip(clipName);

			if(clip != null) {
				//if we only have oneShot source available, play the clip as a one-shot
				if(source == oneShotSource) {
					source.PlayOneShot(clip);
				}
				else {
					Prioritize(clipName, source);
					source.clip = clip;
					source.Play(); 
				}
			}
		}	

		return clip == null ? null : source;
	}
}
