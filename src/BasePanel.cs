/*
 * Base for the UI panels. Awake caches the transform before calling the OnAwake hook, and the
 * class offers overridable back-button and Load hooks plus a transition sound. RefreshLanguage is
 * true while the current language differs from _lastLoadedLanguage.
 */
using UnityEngine;

public class BasePanel : ExtendedMonoBehaviour 
{
	public AudioClip transitionSound;
    protected Transform _transform;
    protected LanguageManager.Languages _lastLoadedLanguage;
    protected bool RefreshLanguage { get { return _lastLoadedLanguage != GalvoTix.Language.CurrentLanguage; } }

	void Awake () 
	{
        _transform = transform;
        OnAwake();
	}
    protected virtual void OnBackButtonPressed(){}
    protected virtual void OnAwake(){}
    protected virtual void Load(bool refreshLanguage)
    {
    }
	protected void PlayTransitionSound()
	{
        GalvoTix.Audio.Play(transitionSound, Vector3.zero, false, 128, true);
	}
}
