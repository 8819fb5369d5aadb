/*
 * Base for a frame animation component: subclasses supply SetFrame and the Animate coroutine, and
 * this class starts and stops that coroutine by name and resets the frame index and loop counter.
 * Enabling or disabling the component always stops playback first.
 */
using UnityEngine;
using System.Collections;

public abstract class AtlasReaderBase : MonoBehaviour {
	public bool destroyInTheEnd = true;
	public float framePerSecond = 10f;
	public bool affectedByDeltaTime = true;
	public int loopCount;
	public bool autoPlay = true;
	public int animationLenght;
	public bool tileTexture;
	public Vector2 padding;
	public bool autoUpdate;
	public bool keepAfterInitialization;
	protected Mesh _mesh;
	protected int _index;
	protected bool _isPlaying;
	protected float _waitLenght;
	protected float _targetTime;
	protected int _loopCompleted;
	protected Transform _transform;
	private bool _isInitialized;
	
	public bool IsPlaying {
		get {
			return _isPlaying;
		}
	}
	
	void OnEnable()
	{
		Stop();
		// The first enable only sets the flag, so autoplay starts from the second enable on, and
		// only when animationLenght is positive.
		if(_isInitialized){
			if(autoPlay && animationLenght > 0) Play();
		}else{
			_isInitialized = true;
		}
	}
	
	public abstract void SetFrame(int frame);
	
	public virtual void Pause()
	{
		if(_isPlaying){
			_isPlaying = false;
			// Stopping by string stops only coroutines started with the same string, which Play
			// does.
			StopCoroutine("Animate");
		}
	}
	
	public virtual void Stop()
	{
		Pause();
		_index = 0;
		_loopCompleted = 0;
	}

	public virtual void Restart()
	{
		Stop ();
		Play ();
	}
	
	public virtual void Play()
	{
		if(!_isPlaying){
			_isPlaying = true;
			StartCoroutine("Animate");
		}
	}
	
	protected abstract IEnumerator Animate();
	
	void OnDisable()
	{
		Stop();
	}
}
