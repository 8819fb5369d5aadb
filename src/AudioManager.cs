using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Keeps effect and music sources in separate lists so each group gets its own volume and mute
/// state, and picks a random title track on Awake.
/// </summary>
public class AudioManager : MonoBehaviour {
	
	public AudioClip[] titleMusics;
	
	public enum audioType { SFX, Music }
	
	[HideInInspector]
	public audioType sourceType;
	
	/// <summary>
	/// Internal volumes are absolute (0..max); the public SFXVolume and MusicVolume properties
	/// expose them normalised to 0..1 by dividing by the max.
	/// </summary>
	private float _SFXVolume = .7f;
	public float SFXVolumeMax = .7f;
	
	private float _musicVolume = 1f;
	public float MusicVolumeMax = 1f;
	
	private float _SFXPreviousVolume;
	private float _musicPreviousVolume;
	
	private bool _musicMuted;
	
	private bool _sfxMuted;
	
	
	private AudioClip _lastSoundPlayed;
	private float _lastTimePlayed;
	private List<AudioSource> _SFXSources;
	private List<AudioSource> _MusicSources;

    private GameObject _tempGameObject;
    private AudioSource _audioSource;
    private AudioSourceObject _audioSourceObject;

    /// <summary>
    /// Registration overwrites the source's volume with the current group volume, so a source added
    /// while muted starts silent.
    /// </summary>
    public void Register(AudioSource source, audioType sourceType)
    {
        switch(sourceType)
        {
        	case audioType.SFX:
        		source.volume = _SFXVolume;
        		_SFXSources.Add(source);
        		break;
        	case audioType.Music:
        		source.volume = _musicVolume;
        		_MusicSources.Add(source);
        		break;
        }
    }
    
    /// <summary>
    /// Removing a source that was never registered leaves the list unchanged.
    /// </summary>
    public void Deregister(AudioSource source, audioType sourceType)
    {
    	switch(sourceType)
        {
        	case audioType.SFX:
        		_SFXSources.Remove(source);
        		break;
        	case audioType.Music:
        		_MusicSources.Remove(source);
        		break;
        }
    }

	[HideInInspector]
	public float pitchMultiplier=1.0f;
	
	public bool MusicMuted {
		get {
			return _musicMuted;
		}
		set {
			if (_musicMuted!=value) {
				if (value) {
					// Stores the normalised volume so unmuting through the MusicVolume setter
					// restores the same level, scaled by MusicVolumeMax again.
					_musicPreviousVolume= MusicVolume;
					_musicVolume = 0;
					UpdateVolume(audioType.Music);
				} else {
					// The setter recomputes _musicMuted from the restored level; the line after
					// this then forces it to false, even when the saved level was 0.05 or below.
					MusicVolume=_musicPreviousVolume;
				}
				_musicMuted=value;
			}
		}
	}
	
	
	public bool SFXMuted {
		get {
			return _sfxMuted;
		}
		set {
			if (_sfxMuted!=value) {
				if (value) {
					// Same save-and-restore scheme as MusicMuted, applied to effects.
					_SFXPreviousVolume= SFXVolume;
					_SFXVolume = 0;
					UpdateVolume(audioType.SFX);
				} else {
					SFXVolume=_SFXPreviousVolume;
				}
				_sfxMuted=value;
			}
		}
	}
	
	public float SFXVolume
	{
		get{
			return _SFXVolume/SFXVolumeMax;
		}
		set{
			_SFXVolume=(value)*SFXVolumeMax;
			// Any level at or below 0.05 counts as muted, so UpdateVolume stops every effect
			// source instead of playing it quietly.
			_sfxMuted=value<=0.05f;
			UpdateVolume(audioType.SFX);
		}
	}

	public float MusicVolume
	{
		get{
			return _musicVolume/MusicVolumeMax;
		}
		set{
			_musicVolume=(value)*MusicVolumeMax;
			_musicMuted=value <= 0.05f;
			UpdateVolume(audioType.Music);
		}
	}
	
	public void StartPlaying() {
		for (int n = 0; n < _SFXSources.Count; n++) {
			if (_SFXSources[n]!=null && _SFXSources[n].gameObject.activeSelf && _SFXSources[n].enabled) _SFXSources[n].Play();
		}
		for (int n = 0; n < _MusicSources.Count; n++) {
			if (_MusicSources[n]!=null && _MusicSources[n].gameObject.activeSelf && _MusicSources[n].enabled) _MusicSources[n].Play();
		}
	}
    
    /// <summary>
    /// The lists must exist before any Register call, which is why they are built here rather than
    /// lazily.
    /// </summary>
    void Awake () {
    	useGUILayout=false;
		_SFXSources = new List<AudioSource>();
		_MusicSources = new List<AudioSource>();
		
		// Music
		if (titleMusics!=null) {
			// Pick a random title track
			GalvoTix.CameraManager.transform.audio.clip = titleMusics[Random.Range(0, titleMusics.Length)];
		}
    }
    
    private bool CanPlay(AudioClip clip, bool forcePlay)
    {
    	if (GalvoTix.Audio.SFXMuted) return false;
    	
    	// If forced to play, no checks are performed
    	if (!forcePlay) {
			// The clip did not exceed the minimum play interval
			if(Time.time - _lastTimePlayed < minInterval && _lastSoundPlayed.Equals(clip)) return false;
    	}
		
		// The clip passed all the checks
		_lastSoundPlayed = clip;
		_lastTimePlayed = Time.time;
		
		return true;
    }
    
    public float minInterval;
    
    /// <summary>
    /// Unmuting restarts every enabled, idle source in the group, including pooled one-shot sources
    /// whose clips had already finished.
    /// </summary>
    public void UpdateVolume(audioType sourceType)
    {
    	switch(sourceType)
        {
        	case audioType.SFX:
        		for (int n=0; n < _SFXSources.Count; n++) {
        			if (_SFXSources[n]!=null) {
        				_SFXSources[n].volume=_SFXVolume;
        				if (_sfxMuted) _SFXSources[n].Stop();
	        			else if (!_SFXSources[n].isPlaying && _SFXSources[n].enabled) _SFXSources[n].Play();
        			} else {
        				// Destroyed sources compare equal to null in Unity; they are pruned here
        				// and n is stepped back so the next entry is not skipped.
        				_SFXSources.Remove(_SFXSources[n]);
        				n--;
        			}
        		}
        		break;
        	case audioType.Music:
        		for (int n=0; n < _MusicSources.Count; n++) {
        			if (_MusicSources[n]!=null) {
	        			_MusicSources[n].volume=_musicVolume;
	        			if (_musicMuted) _MusicSources[n].Stop();
	        			else if (!_MusicSources[n].isPlaying && _MusicSources[n].enabled) _MusicSources[n].Play();
        			} else {
        				_MusicSources.Remove(_MusicSources[n]);
        				n--;
        			}
        		}
        		break;
        }
    }
    
    public void Play(AudioClip clip, Transform emitter, bool pitchByTimeScale, int priority, bool forcePlay=false) 
    {
    	Play(clip, emitter, 1, 1, pitchByTimeScale, priority, forcePlay);
    }
    
	public void Play(AudioClip clip, Transform emitter, float volume, bool pitchByTimeScale, int priority, bool forcePlay=false) 
	{
		Play(clip, emitter, volume, 1, pitchByTimeScale, priority, forcePlay);
	}
	
	public void Play(AudioClip clip, Vector3 point, bool pitchByTimeScale, int priority, bool forcePlay=false) 
	{
		// A volume of 1 is passed, so the group volume is applied only once.
		Play(clip, point, 1, 1, pitchByTimeScale, priority, forcePlay);
	}
	
	public void Play(AudioClip clip, Transform emitter, float volume, float pitch, bool pitchByTimeScale, int priority, bool forcePlay=false) 
	{
		if (CanPlay(clip, forcePlay)) {
			// Create a temporary game object to hold the audio source
			// This however, is handled by an object pool, so less expensive (in theory)
			_tempGameObject = GalvoTix.Pool.GetObjectForTag("Audio", true, Vector3.zero, Quaternion.identity, emitter);
			
			// If we couldn't find an available object, don't play the sound
			if (!_tempGameObject) return;
			
			// Get the audio source
			_audioSource = _tempGameObject.audio;
			
			// Set the relevant properties
			_audioSource.clip = _lastSoundPlayed;
			_audioSource.priority = priority;
			_audioSource.volume = volume * _SFXVolume;
			_audioSource.pitch = pitch;
			
			// Each pooled playback is added to the effect list, so later volume and mute changes
			// reach it; entries are pruned only once they become null.
			_SFXSources.Add(_audioSource);
			
			// Set the relevant properties of the script component
			_audioSourceObject = _tempGameObject.GetComponent<AudioSourceObject>();
			_audioSourceObject.AutoPitch = pitchByTimeScale;
			
			// Play the sound
			_audioSourceObject.Play();
		}
	}
	
	public void Play(AudioClip clip, Vector3 point, float volume, float pitch, bool pitchByTimeScale, int priority, bool forcePlay=false) 
	{
		if (CanPlay(clip, forcePlay)) {
			// Create a temporary game object to hold the audio source
			// This however, is handled by an object pool, so less expensive (in theory)
			_tempGameObject = GalvoTix.Pool.GetObjectForTag("Audio", true, point, Quaternion.identity, null);
			
			// If we couldn't find an available object, don't play the sound
			if (!_tempGameObject) return;
			
			// Get the audio source
			_audioSource = _tempGameObject.audio;
			
			// Set the relevant properties
			_audioSource.clip = _lastSoundPlayed;
			_audioSource.priority = priority;
			_audioSource.volume = volume * _SFXVolume;
			_audioSource.pitch = pitch;
			
			_SFXSources.Add(_audioSource);
			
			// Set the relevant properties of the script component
			_audioSourceObject = _tempGameObject.GetComponent<AudioSourceObject>();
			_audioSourceObject.AutoPitch = pitchByTimeScale;
			
			// Play the sound
			_audioSourceObject.Play();
		}
	}
}
