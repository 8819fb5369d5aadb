/*
 * Plays one clip through the shared audio manager at a random pitch between minPitch and maxPitch
 * each time Play is called. On enable it plays automatically if autoPlay is set, limited to the
 * Playing state when onlyIfPlaying is set.
 */
using UnityEngine;

public class RandomPitchSoundEffect : MonoBehaviour
{
    public bool autoPlay = true;
    public bool onlyIfPlaying = true;
    public AudioClip soundEffect;
    public float volume = 0.5f;
    public int priority = 128;
    public float minPitch = 1;
    public float maxPitch = 3;
    public bool forcePlay;
    private float _currentPitch;
    
    private void Awake()
    {
        useGUILayout = false;
    }

    private void OnEnable()
    {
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

    /// <summary>
    /// Each call draws a fresh pitch; the float Random.Range includes both ends.
    /// </summary>
    public void Play()
    {
        GalvoTix.Audio.Play(soundEffect, Vector3.zero, volume, Random.Range(minPitch, maxPitch), false, priority, forcePlay);
    }
}
