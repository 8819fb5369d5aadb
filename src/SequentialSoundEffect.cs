/*
 * Plays the clips in soundEffect in order, one per call, with the step methods moving a wrapping
 * index forward or back. The index is kept across enables, unlike the pitch variant, which resets.
 */
using UnityEngine;

public class SequentialSoundEffect : MonoBehaviour
{
    public bool autoPlay = true;
    public bool onlyIfPlaying = true;
    public AudioClip[] soundEffect;
    public float volume = 0.5f;
    public int priority = 128;
    private int _currentIndex;
    public bool forcePlay;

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
        GalvoTix.Audio.Play(soundEffect[_currentIndex], Vector3.zero, volume, 1, false, priority, forcePlay);
    }

    /// <summary>
    /// Plays the current clip and then advances; with three clips the index runs 0, 1, 2 and wraps
    /// to 0.
    /// </summary>
    public void PlayAndStepNext()
    {
        Play();

        _currentIndex++;
        if(_currentIndex == soundEffect.Length)
        {
            _currentIndex = 0;
        }
    }

    /// <summary>
    /// Going back from 0 wraps to the last clip, so with three clips the order is 0, 2, 1, 0.
    /// </summary>
    public void PlayAndStepBack()
    {
        Play();

        _currentIndex--;
        if(_currentIndex == -1)
        {
            _currentIndex = soundEffect.Length-1;
        }
    }
}
