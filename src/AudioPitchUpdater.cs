/*
 * Scales the object's AudioSource pitch by Time.timeScale every frame, relative to the pitch it
 * had when enabled.
 */
using UnityEngine;

public class AudioPitchUpdater : MonoBehaviour
{
    private AudioSource _audioSource;
    private float _pitchTemp;

    private void Awake()
    {
        useGUILayout = false;

        _audioSource = audio;
    }


    private void OnEnable()
    {
        _pitchTemp = _audioSource.pitch;
    }

    void Update ()
    {
        _audioSource.pitch = _pitchTemp*Time.timeScale;
    }
}
