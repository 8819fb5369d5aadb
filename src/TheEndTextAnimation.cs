/*
 * Moves this object in two timed phases and plays a sound at the start and the end. After Play,
 * once the game has left initial loading, it eases forward along its facing direction by Distance
 * over 0.25 s. It then turns toward the second target and moves there at constant speed over 0.45
 * s. The State setter records the start position, duration and end time when each phase begins.
 * LateUpdate advances the phases on real time only while _isPlaying is set.
 */
using UnityEngine;

public class TheEndTextAnimation : MonoBehaviour
{
    private enum States
    {
        None,
        Throw,
        MoveToSentence
    }

    private States _state = States.None;

    private float _targetTime, _distance, _t;

    public AudioClip spawnSound, vanishSound;
    private Transform _transform;
    private Vector3 _startPosition, _targetPosition, _secondTargetPosition;
    private float _duration;
    private bool _isPlaying;

    public float pointValue = 1;
    private int resourceValue = -1;

    void Awake()
    {
        useGUILayout = false;
        _transform = transform;
    }

    /// <summary>
    /// Play the animation.
    /// </summary>
    /// <param name="secondTarget">Second target.</param>
    public void Play(Vector3 secondTarget)
    {
        // Play resets the distance, so Distance must be set after Play and before the next
        // LateUpdate, or the throw covers no ground.
        _distance = 0;
        State = States.None;
        _secondTargetPosition = secondTarget;
        _isPlaying = true;
    }

    void LateUpdate()
    {
        if (!_isPlaying)
        {
            return;
        }
        switch (State)
        {
            case States.None:
                // Stays in None while the game is still in initial loading.
                if (GalvoTix.instance.CurrentState != GalvoTix.States.InitialLoading)
                {
                    if (spawnSound)
                    {
                        GalvoTix.Audio.Play(spawnSound, Vector3.zero, false, 256, true);
                    }
                    State = States.Throw;
                }
                break;
            case States.Throw:
                if (Time.realtimeSinceStartup < _targetTime)
                {
                    // _t is the time elapsed in the phase; with 0.25 s duration and 0.1 s left it
                    // is 0.15, and quarticOut turns it into an eased 0-to-1 factor.
                    _t = _duration - (_targetTime - Time.realtimeSinceStartup);
                    _transform.position = MathS.Vector3Lerp(_startPosition, _targetPosition, EZAnimation.quarticOut(_t, 0, 1, _duration));
                }
                else
                {
                    State = States.MoveToSentence;
                }
                break;
            case States.MoveToSentence:
                if (Time.realtimeSinceStartup < _targetTime)
                {
                    // Linear progress; with 0.45 s duration and 0.15 s left the factor is 0.30 /
                    // 0.45, about 0.67.
                    _transform.position = MathS.Vector3Lerp(_startPosition, _secondTargetPosition, (_duration - (_targetTime - Time.realtimeSinceStartup)) / _duration);
                }
                else
                {
                    if (vanishSound)
                    {
                        GalvoTix.Audio.Play(vanishSound, Vector3.zero, false, 256, true);
                    }
                    _isPlaying = false;
                }
                break;
        }
    }

    /// <summary>
    /// Setting the state fixes that phase's timing and start point; setting None records nothing.
    /// </summary>
    private States State
    {
        get { return _state; }
        set
        {
            _state = value;
            switch (value)
            {
                case States.Throw:
                    _duration = 0.25F;
                    _targetTime = Time.realtimeSinceStartup + _duration;
                    _startPosition = _transform.position;
                    _targetPosition = _startPosition + (_transform.forward * _distance);
                    break;
                case States.MoveToSentence:
                    _duration = 0.45F;
                    // The object is turned toward the second target before the phase's start
                    // position is taken.
                    _transform.LookAt(_secondTargetPosition);
                    _startPosition = _transform.position;
                    _targetTime = Time.realtimeSinceStartup + _duration;
                    break;
            }
        }
    }

    /// <summary>
    /// The target distance for iniyial throw.
    /// </summary>
    public float Distance
    {
        get
        {
            return _distance;
        }
        set
        {
            _distance = value;
        }
    }
}
