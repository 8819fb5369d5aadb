/*
 * Plays one clip at a pitch that walks in fixed steps between minPitch and maxPitch, wrapping at
 * either end. Enabling resets the pitch to minPitch before any automatic play, so each activation
 * starts from the bottom.
 */
using UnityEngine;

public class SequentialPitchSoundEffect : MonoBehaviour
{
    public bool autoPlay = true;
    public bool onlyIfPlaying = true;
    public AudioClip soundEffect;
    public float volume = 0.5f;
    public int priority = 128;
    public float minPitch = 1;
    public float maxPitch = 3;
    public float step = 0.1f;
    public bool forcePlay;
    private float _currentPitch;
    
    private void Awake()
    {
        useGUILayout = false;
    }

    private void OnEnable()
    {
        Reset();
        
        if(autoPlay)
        {
            if(onlyIfPlaying)
            {
                if(GalvoTix.instance.CurrentState == GalvoTix.States.Playing)
                {
                    Play();
                }
            }
            else
            {
                Play();
            }
        }
    }

    public void Reset()
    {
        _currentPitch = minPitch;
    }

    public void Play()
    {
        GalvoTix.Audio.Play(soundEffect, Vector3.zero, volume, _currentPitch, false, priority, forcePlay);
    }

    /// <summary>
    /// With minPitch 1, maxPitch 3 and step 0.1, the pitch rises 1, 1.1, 1.2 and so on, and returns
    /// to 1 once it reaches 3, so maxPitch itself is not played when stepping forward.
    /// </summary>
    public void PlayAndStepNext()
    {
        Play();

        _currentPitch += step;
        if(_currentPitch >= maxPitch)
        {
            _currentPitch = minPitch;
        }
    }

    /// <summary>
    /// Wraps to maxPitch as soon as the pitch falls to minPitch or below, so on the way down
    /// minPitch is played only as a starting value.
    /// </summary>
    public void PlayAndStepBack()
    {
        Play();

        _currentPitch -= step;
        if(_currentPitch <= minPitch)
        {
            _currentPitch = maxPitch;
        }
    }
}
