/*
 * Plays one clip chosen at random from soundEffect each time Play is called, with the same
 * auto-play rules on enable as the other sound effect components.
 */
using UnityEngine;

public class RandomSoundEffect : MonoBehaviour
{
    public bool autoPlay = true;
    public bool onlyIfPlaying = true;
    public AudioClip[] soundEffect;
    public float volume = 0.5f;
    public int priority = 128;
    public bool forcePlay;
    public bool randomizePitch;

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

    public void Play()
    {
        // The integer Random.Range excludes its upper bound, so the index stays inside the array,
        // which must hold at least one clip; the optional pitch varies between 0.8 and 1.
        GalvoTix.Audio.Play(soundEffect[UnityEngine.Random.Range(0, soundEffect.Length)], Vector3.zero, volume, randomizePitch ? Random.Range(0.8f, 1f) : 1, false, priority, forcePlay);
    }
}
