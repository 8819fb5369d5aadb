/*
 * Wraps a pooled AudioSource. Play starts the clip and, unless GalvoTix is loading or autoDestroy
 * is off, returns the object to GalvoTix.Pool once the clip length has passed. Disabling cancels
 * that return, stops playback and deregisters the source from GalvoTix.Audio as SFX.
 */
using UnityEngine;

public class AudioSourceObject : MonoBehaviour
{
    public bool autoDestroy = true;

    private bool _autoPitch;

    private AudioSource _source;
    private AudioPitchUpdater _pitchUpdater;

    public bool AutoPitch
    {
        // The AudioPitchUpdater is added on the first true; later calls only enable or disable
        // that same component.
        set
        {
            if (value)
            {
                if(_pitchUpdater == null)
                {
                    _pitchUpdater = gameObject.AddComponent<AudioPitchUpdater>();
                }

                _pitchUpdater.enabled = true;

            }
            else if (_pitchUpdater)
            {
                _pitchUpdater.enabled = false;

            }
            _autoPitch = value;
        }

        get { return _autoPitch; }
    }


    private void Awake()
    {
        _source = audio;

        useGUILayout = false;
    }

    public void Play()
    {
        _source.Play();

        if (!GalvoTix.instance.IsLoading && autoDestroy)
        {
            Invoke("Destroy", _source.clip.length);
        }

    }

    private void Destroy()
    {
        GalvoTix.Pool.Recycle(gameObject);
    }

    private void OnDisable()
    {
        CancelInvoke("Destroy");

        if (_pitchUpdater)
        {
            _pitchUpdater.enabled = false;
        }

        _source.Stop();
        GalvoTix.Audio.Deregister(_source, AudioManager.audioType.SFX);
    }
}
