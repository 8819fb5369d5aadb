/*
 * Drives the comet: it keeps its horizontal speed near a level-scaled target with physics forces,
 * tracks its heading, and decides what happens when it touches planets, meteors, asteroids and
 * black holes. OnEnable publishes the comet through the static fields, subscribes to game state
 * changes and starts two coroutines, one sampling direction every 0.25 seconds and one refreshing
 * speed limits every 2 seconds; OnDisable undoes each of these. FixedUpdate reads the cached speed
 * limits and the TargetDirection written by the direction coroutine, so steering depends on both
 * coroutines running. Pause stores velocities in _pauseVelocity and freezes the body as kinematic,
 * and FixedUpdate reuses the stored velocity to move tail particles while paused. Death runs
 * through Destroy, which perks can cancel or replace.
 */
using System.Collections;
using UnityEngine;

public class OuterComet : MonoBehaviour
{
    // Static Referances
    public static Transform transformInstance;
    public static GameObject gameObjectInstance;
    public static Collider colliderInstance;
    public static Rigidbody rigidBodyInstance;
    public static OuterComet instance;
    
    // Movement
    private float _currentNormalSpeed;
    private float _currentMaxSpeed;
    private float _currentAcceleration;

    /// <summary>
    /// _currentDirection is the normalized horizontal velocity, _previousDirection its value one
    /// sample earlier, and _targetDirection the steering vector that FixedUpdate pushes along.
    /// </summary>
    private Vector3 _targetDirection;
    private Vector3 _currentDirection;
    private Vector3 _previousDirection;

    // Optimization
    private float _sqrNormalSpeed;
    private float _sqrMaxSpeed;
    private float _sqrCurSpeed;
    private Vector3 _currentVelocity;
    /// <summary>
    /// Set by OnTriggerStay and consumed by Update each frame to drive camera slow motion.
    /// </summary>
    private bool _containsPlanet = false;
    private Renderer[] _renderers;

    // Public Properties
    public Vector3 TargetDirection
    {
        get { return _targetDirection; }
    }
    public Vector3 CurrentDirection
    {
        get { return _currentDirection; }
    }
    /// <summary>
    /// Signed turn angle in degrees, as last computed by CalculateDirection.
    /// </summary>
    public float CurrentAngle
    {
        get { return _currentAngle; }
    }
    /// <summary>
    /// Unlike CurrentAngle this is computed on demand. Reading it also overwrites _currentDirection
    /// and _targetDirection, and it measures the heading against the main camera's up vector rather
    /// than the previous heading. It returns 0 outside the Playing state.
    /// </summary>
    public float CurrentAngleForced
    {
        get
        {
            float angle = 0;
            
            _currentDirection = _currentVelocity.normalized;
            _targetDirection = _currentDirection * 0.75f + transform.forward * 0.25f;
            
            if(GalvoTix.instance.CurrentState == GalvoTix.States.Playing)
            {
                Vector3 referenceForward = GalvoTix.CameraManager.MainCamera.transform.up * 5;
                angle = Vector3.Angle(_currentDirection, referenceForward);

                // Cross(up, reference) points to the reference's right, so a heading leaning left
                // gets a negative angle.
                if(Vector3.Dot(_currentDirection, Vector3.Cross(Vector3.up, referenceForward)) < 0)
                {
                    angle = -angle;
                }
            }    

            return angle;
        }
    }

    // Private Variables
    private float _initialNormalSpeed = 4.9f;
    private float _initialMaxSpeed = 8f;
    private float _initialAcceleration = 5f;
    public float _currentAngle;
    private Vector3 _referenceRight;

    // Component Referances
    private Transform _transform;
    private Rigidbody _rigidbody;

    public string explosionPrefab = "Effect.Small Ice Explosion";

    public bool undead = false;

    private void Awake()
    {
        // Turns off the OnGUI layout pass for this behaviour.
        useGUILayout = false;

        _transform = transform;
        _rigidbody = rigidbody;
        // Evaluates to world right (1, 0, 0); it is used to tell whether a heading points to the
        // +x or -x side.
        _referenceRight = Vector3.Cross(Vector3.up, Vector3.forward);
    }

    private void OnEnable()
    {
        // The first two children are switched on with the comet and switched off again in
        // OnDisable.
        _transform.GetChild(0).gameObject.SetActive(true);
        _transform.GetChild(1).gameObject.SetActive(true);

        transformInstance = _transform;
        rigidBodyInstance = _rigidbody;
        colliderInstance = collider;
        gameObjectInstance = gameObject;
        instance = this;

        // Paired with the unsubscribes in OnDisable and Destroy, so a disabled comet stops
        // reacting to state changes.
        GalvoTix.instance.OnStateChanged += GalvoTix_OnStateChanged;
        
        // Started by name so OnDisable can stop them with StopCoroutine(string).
        StartCoroutine("CalculateDirection");
        StartCoroutine("CalculateSpeedRoutine");
    }

    private void OnDisable()
    {
        _transform.GetChild(0).gameObject.SetActive(false);
        _transform.GetChild(1).gameObject.SetActive(false);

        GalvoTix.instance.OnStateChanged -= GalvoTix_OnStateChanged;

        StopCoroutine("CalculateDirection");
        StopCoroutine("CalculateSpeedRoutine");
    }

    private IEnumerator CalculateDirection()
    {
        // Skips one frame before the first sample.
        yield return null;
        
        Vector3 _referanceForward = Vector3.zero;

        while(true)
        {
            if(!GalvoTix.Game.IsPaused)
            {
                _previousDirection = _currentDirection;
                _currentDirection = _currentVelocity.normalized;
                // The steering vector is three parts velocity direction to one part facing, so
                // thrust follows the motion while the body's forward bends it slightly.
                _targetDirection = _currentDirection * 0.75f + _transform.forward * 0.25f;

                if(GalvoTix.instance.CurrentState == GalvoTix.States.Playing)
                {
                    // Heading of the previous direction around the vertical axis, signed by which
                    // side of world right it lies on; a previous direction of (-1, 0, 0) gives
                    // -90.
                    float currentRotationAngle = (Vector3.Dot(_previousDirection, _referenceRight) > 0 ? 1: -1) * Vector3.Angle(_previousDirection, Vector3.forward); 

                    Quaternion currentRotation = Quaternion.Euler(90, currentRotationAngle, 0);
                    // Euler(90, a, 0) tilts up onto forward and then turns it by a, so the
                    // reference is the previous heading laid flat and scaled by 5; the scale does
                    // not affect Angle.
                    _referanceForward = currentRotation * Vector3.up * 5;

                    // The result is the signed turn over one 0.25 second sample. A previous
                    // heading of (0, 0, 1) and a current one of (0.6, 0, 0.8) give 36.87 degrees,
                    // positive because the current direction lies to the right.
                    _currentAngle = Vector3.Angle(_currentDirection, _referanceForward);

                    if(Vector3.Dot(_currentDirection, Vector3.Cross(Vector3.up, _referanceForward)) < 0)
                        _currentAngle = -_currentAngle;
                }
            }
            yield return new WaitForSeconds(0.25f);
        }
    }

    /// <summary>
    /// Runs CalculateSpeed at once and then every 2 seconds, so a change in the level speed
    /// multiplier takes effect within 2 seconds; it is skipped while paused.
    /// </summary>
    private IEnumerator CalculateSpeedRoutine()
    {
        while(true)
        {
            if(!GalvoTix.Game.IsPaused)
            {
                CalculateSpeed();
            }
            yield return new WaitForSeconds(2f);
        }
    }

    /// <summary>
    /// Scales the base values by the level multiplier. With a multiplier of 1 the normal speed is
    /// 4.9 (squared 24.01) and the maximum is 8 (squared 64). It is public, so callers can apply a
    /// new multiplier without waiting for the routine.
    /// </summary>
    public void CalculateSpeed()
    {
        _currentNormalSpeed = _initialNormalSpeed * GalvoTix.Level.SpeedMultiplier;
        _currentMaxSpeed = _initialMaxSpeed * GalvoTix.Level.SpeedMultiplier;
        _currentAcceleration = _initialAcceleration * GalvoTix.Level.SpeedMultiplier;

        _sqrNormalSpeed = _currentNormalSpeed * _currentNormalSpeed;
        _sqrMaxSpeed = _currentMaxSpeed * _currentMaxSpeed;
    }

    // EVENT HANDLERS

    private void GalvoTix_OnStateChanged()
    {
        // Only transitions into Playing and into Paused are handled; every other state change is
        // ignored.
        switch(GalvoTix.instance.CurrentState)
        { 
            case GalvoTix.States.Playing:
                switch(GalvoTix.instance.PreviousState)
                {
                    // Coming back from OneShot, this drops spin around the vertical axis, makes
                    // the collider solid again and reloads the renderers for the current comet
                    // model.
                    case GalvoTix.States.OneShot:
                        if(!_rigidbody.isKinematic)
                            _rigidbody.angularVelocity = new Vector3(_rigidbody.angularVelocity.x, 0, _rigidbody.angularVelocity.z);
                            
                        collider.isTrigger = false;
                        LoadRenderers();
                        break;
                    case GalvoTix.States.Countdown:
                        // Pause(false) resumes the velocities that were saved when the game
                        // paused.
                        Pause(false);
                        break;
                }
                break;
            case GalvoTix.States.Paused:
                if(GalvoTix.instance.PreviousState == GalvoTix.States.Playing)
                {
                    Pause(true);
                }
                break;
        }
    }

    /// <summary>
    /// Looks up the child named by the customization settings and caches every renderer under it
    /// for SetVisibility.
    /// </summary>
    public void LoadRenderers()
    {
        if(_transform)
        {
            _renderers = _transform.FindChild(GalvoTix.Customize.cometObject).GetComponentsInChildren<Renderer>();
        }
    }
    /// <summary>
    /// Does nothing until LoadRenderers has filled the cache.
    /// </summary>
    public void SetVisibility(bool isVisible)
    {
        if(_renderers != null)
        {
            for(int i = 0; i < _renderers.Length; i++)
            {
                _renderers[i].enabled = isVisible;
            }
        }
    }

    /// <summary>
    /// Index 0 holds the linear velocity and index 1 the angular velocity saved when pausing.
    /// </summary>
    private Vector3[] _pauseVelocity = new Vector3[2];

    /// <summary>
    /// Pausing a moving body saves its velocities and makes it kinematic. Whenever the body is
    /// kinematic and the first branch does not run, it is made dynamic again, the saved velocities
    /// are restored and the trigger state is recomputed.
    /// </summary>
    public void Pause(bool pause)
    {
        if(!_rigidbody.isKinematic && pause)
        {
            _pauseVelocity[0] = _rigidbody.velocity;
            _pauseVelocity[1] = _rigidbody.angularVelocity;
            _rigidbody.isKinematic = true;
        }

        else if(_rigidbody.isKinematic)
        {
            _rigidbody.isKinematic = false;
            _rigidbody.velocity = _pauseVelocity[0];
            _rigidbody.angularVelocity = _pauseVelocity[1];
            ToggleIsTrigger(false);
        }
    }

    /// <summary>
    /// True forces the collider into a trigger. False leaves it a trigger only while
    /// invulnerability, head start or autopilot is active, so the comet passes through objects
    /// under those effects and collides solidly otherwise.
    /// </summary>
    public void ToggleIsTrigger(bool state)
    {
        if(state)
        {
            colliderInstance.isTrigger = state;
        }
        else
        {
            colliderInstance.isTrigger = 
                GalvoTix.Perk.Invulnurability.IsActive
             || GalvoTix.Perk.HeadStart.IsActive
             || GalvoTix.Input.AutoPilot.IsAutoPilotActive;
        }
    }

    /// <summary>
    /// Only the Smart camera mode uses this; the flag stays set until Update reads it.
    /// </summary>
    private void OnTriggerStay(Collider c)
    {
        if(GalvoTix.CameraManager.CameraMode == CameraManager.GameCameraMode.Smart && !_containsPlanet)
        {        
            switch(c.transform.name)
            {
                case "Planet Gravity":
                    _containsPlanet = true;
                    break;
            }
        }    
    }

    /// <summary>
    /// These contacts arrive only while the collider is a trigger. ThickGlacier above level 2
    /// destroys what it touches by zeroing its HP, and at level 5 each such hit also adds cooldown.
    /// </summary>
    private void OnTriggerEnter(Collider c)
    {
        if(GalvoTix.instance.CurrentState == GalvoTix.States.Playing)
        {
            switch(c.transform.tag)
            {
                case "Meteor":
                    // Head start destroys meteors through DestructByUser and takes precedence over
                    // ThickGlacier here.
                    if(GalvoTix.Perk.HeadStart.IsActive)
                    {
                        c.gameObject.GetComponent<Meteor>().DestructByUser(false);
                    }
                    else if(GalvoTix.Perk.ThickGlacier.IsActive && GalvoTix.Perk.ThickGlacier.Level > 2)
                    {
                        if(GalvoTix.Perk.ThickGlacier.Level == 5)
                            GalvoTix.Perk.ThickGlacier.AddCooldown();

                        c.gameObject.GetComponent<Destructable>().CurrentHp = 0;
                    }
                    break;
                case "SpecialPlanet":
                case "Asteroid":
                    if(GalvoTix.Perk.ThickGlacier.IsActive && GalvoTix.Perk.ThickGlacier.Level > 2)
                    {
                        if(GalvoTix.Perk.ThickGlacier.Level == 5)
                            GalvoTix.Perk.ThickGlacier.AddCooldown();
                        
                        c.gameObject.GetComponent<Destructable>().CurrentHp = 0;
                    }
                break;
                case "GenericPlanet":
                case "LowValuePlanet":
                case "MidValuePlanet":
                case "HiValuePlanet":
                    if(GalvoTix.Perk.ThickGlacier.IsActive && GalvoTix.Perk.ThickGlacier.Level > 2)
                    {
                        if(GalvoTix.Perk.ThickGlacier.Level == 5)
                            GalvoTix.Perk.ThickGlacier.AddCooldown();

                        c.gameObject.GetComponent<Destructable>().CurrentHp = 0;
                    }
                    else if(GalvoTix.Perk.HeadStart.IsActive)
                    {
                        c.gameObject.GetComponent<GenericPlanet>().ScatterResourcesByLeft(GalvoTix.Perk.HeadStart.Effect);
                        c.gameObject.GetComponent<Destructable>().CurrentHp = 0;
                    }
                    break;
                case "FlaringBlackHole":
                    // A black hole kills the comet unless ThickGlacier at level 3 or more,
                    // invulnerability or head start is active.
                    if(!GalvoTix.Perk.ThickGlacier.IsActive || GalvoTix.Perk.ThickGlacier.Level < 3)
                    {
                        if(!GalvoTix.Perk.Invulnurability.IsActive && !GalvoTix.Perk.HeadStart.IsActive)
                        {
                            GalvoTix.Flurry.DeadEvent(c.transform.tag);
                            Destroy();
                        }
                    }
                    break;
            }
        }
    }

    /// <summary>
    /// Handles solid contacts. While Playing, any listed object is destroyed along with the comet,
    /// except a black hole, which survives; the death is reported with the object's tag first. In
    /// other states the listed objects are destroyed and the comet survives.
    /// </summary>
    private void OnCollisionEnter(Collision c)
    {
        if(GalvoTix.instance.CurrentState == GalvoTix.States.Playing)
        {
            switch(c.transform.tag)
            {
                case "GenericPlanet":
                case "LowValuePlanet":
                case "MidValuePlanet":
                case "HiValuePlanet":
                case "SpecialPlanet":
                case "Meteor":
                    GalvoTix.Flurry.DeadEvent(c.transform.tag);
                    c.gameObject.GetComponent<Destructable>().CurrentHp = 0;
                    Destroy();
                    break;
                case "FlaringBlackHole":
                    GalvoTix.Flurry.DeadEvent(c.transform.tag);
                    Destroy();
                    break;
            }
        }
        else
        {
            switch(c.transform.tag)
            {
                case "GenericPlanet":
                case "LowValuePlanet":
                case "MidValuePlanet":
                case "HiValuePlanet":
                case "SpecialPlanet":
                case "Meteor":
                    c.gameObject.GetComponent<Destructable>().CurrentHp = 0;
                    break;
                case "FlaringBlackHole":
                    break;
            }
        }
    }

    /// <summary>
    /// An active ThickGlacier cancels death entirely, and an enabled Ouroburos perk is activated in
    /// its place. Otherwise the death sequence counts the death, halves game speed, switches to the
    /// kill camera, spawns effects, detaches the visuals and disables the comet.
    /// </summary>
    private void Destroy()
    {
        if(!GalvoTix.Perk.ThickGlacier.IsActive)
        {
            if(GalvoTix.Perk.Ouroburos.IsEnabled)
            {
                GalvoTix.Perk.Ouroburos.ActivatePerk();
            }
            else
            {
                GalvoTix.Objectives.DeathCount++;
                GalvoTix.Game.SetGameSpeed(0.5f);
                
                GalvoTix.instance.CurrentState = GalvoTix.States.KillCam;
                // Unsubscribes before disabling, so no later state change reaches this comet.
                GalvoTix.instance.OnStateChanged -= GalvoTix_OnStateChanged;

                GalvoTix.Effect.SpawnEffect(transform.position, "Explosion.Comet", true, false, false);

                //Spawn shatter object
                GalvoTix.Pool.GetObjectForName(GalvoTix.Customize.shatterObject, true, _transform.position, _transform.rotation, null);

                //Unparent Particle systems from the comet, so they will play out and destroy themselves
                GalvoTix.Customize.ActiveTail.transform.parent = null;
                GalvoTix.Customize.ActiveComet.transform.parent = null;

                //Reset active comet style so it will be removed from the pool on next scene
                GalvoTix.Customize.CurrentTemporaryTailStyle = CustomizationManager.TemporaryTailStyle.None;
                GalvoTix.Customize.ActiveTail.transform.parent = null;
                GalvoTix.Customize.ActiveComet.transform.parent = null;
                GalvoTix.Customize.CometStyle = CustomizationManager.CometStyles.None;
                GalvoTix.Customize.TailStyle = CustomizationManager.TailStyles.None;

                //Unregister from the audio manager
                GalvoTix.Audio.Deregister(audio, AudioManager.audioType.SFX);

                //Disable comet
                gameObject.SetActive(false);
            }
        }
    }

    private void Update()
    {
        // An undead comet is put back into trigger mode every frame, overriding any change made by
        // ToggleIsTrigger or the state handler.
        if(undead)
            collider.isTrigger = true;

        if(GalvoTix.CameraManager.CameraMode == CameraManager.GameCameraMode.Smart)
        {
            // A planet gravity contact turns slow motion on and clears the flag, so slow motion
            // stays on only while OnTriggerStay sets the flag again before each Update.
            if(_containsPlanet)
            {
                GalvoTix.CameraManager.SlowMo = true;
                _containsPlanet = false;
            }
            else
            {
                GalvoTix.CameraManager.SlowMo = false;
            }
        }
    }

    private void FixedUpdate()
    {
        if(_rigidbody != null)
        {
            // While paused the body is kinematic, so the tail particles are given the negated
            // saved velocity instead of being left still.
            if(GalvoTix.Game.IsPaused)
            {
                ParticleSystem ps = _transform.GetComponentInChildren<ParticleSystem>();
                
                if(ps != null)
                {
                    // The array has one spare slot above the current count. GetParticles returns
                    // how many slots were actually filled, and only those are written back.
                    ParticleSystem.Particle[] particles = new ParticleSystem.Particle[ps.particleCount + 1];
                    
                    int particleCount = ps.GetParticles(particles);
                       
                    for (int i = 0; i < particleCount; ++i) 
                    {
                        particles[i].velocity = -_pauseVelocity[0];
                    }
                    
                    ps.SetParticles(particles, particleCount);
                }
            }
            else if(!_rigidbody.isKinematic)
            {
                _currentVelocity  = _rigidbody.velocity;
                // Vertical velocity is dropped, so speed control works in the horizontal plane
                // only.
                _currentVelocity.y = 0;
                _sqrCurSpeed = _currentVelocity.sqrMagnitude;
                
                // Below normal speed, thrust along TargetDirection fades as speed nears normal. At
                // speed 3.43 the squared ratio is 11.76 / 24.01 = 0.49, so with multiplier 1 the
                // force is 5 * 0.51 = 2.55.
                if(_sqrCurSpeed < _sqrNormalSpeed)
                {
                    _rigidbody.AddForce(TargetDirection * (_currentAcceleration * (1 - _sqrCurSpeed / _sqrNormalSpeed)));
                }
                else if(_sqrCurSpeed > _sqrNormalSpeed)
                {
                    // Above max speed the velocity is set directly to 90 percent of the max, for
                    // example 7.2 when the max is 8; this also zeroes the vertical part.
                    if(_sqrCurSpeed > _sqrMaxSpeed)
                    {
                        _rigidbody.velocity  = Vector3.ClampMagnitude(_currentVelocity, _currentMaxSpeed) * 0.9f;
                    }
                    else
                    {
                        // Between normal and max speed, a braking force grows with speed. At speed
                        // 6 the ratio is 36 / 24.01 = 1.5, giving 5 * 0.75 = 3.75 against
                        // TargetDirection.
                        _rigidbody.AddForce(-TargetDirection * (_currentAcceleration * ((_sqrCurSpeed / _sqrNormalSpeed) * 0.5f)));
                    }
                }

                // Distance is credited as squared horizontal speed times the fixed step, and it is
                // not credited during the initial tutorial.
                if(!GalvoTix.Tutorial.IsInitialTutorialActive)
                    GalvoTix.Score.AddDistance(_sqrCurSpeed * Time.fixedDeltaTime);        
            }
        }
    }
}
