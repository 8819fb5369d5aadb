/*
 * Base behaviour for planets. Outside initial loading, enabling zeroes and sleeps the rigidbody,
 * subscribes to game-state, Rage and near-miss events, and may spawn up to two moons; disabling
 * undoes this. A held flag with a 1.5-second grace period suspends the auto-pool, and collisions
 * record the killer's tag, spread that flag and deal damage. Rage sets a combo factor that is
 * added on destruction, and pausing stores the velocities and freezes the body.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Planet : Destructable {

  /////////////////////////////////
  // Required variables
  /////////////////////////////////

  protected Text2D _rageComboText;
  /// <summary>
  /// Combo added by Destruct while recently held: 0, 1 or 3 depending on Rage level, or 5, 2, 1
  /// during the countdown.
  /// </summary>
  protected int _rageComboFactor;
  protected Moon[] _moons = new Moon[2];
  /// <summary>
  /// Index 0 holds the linear velocity and index 1 the angular velocity saved on pause.
  /// </summary>
  protected Vector3[] _pauseVelocity = new Vector3[2];

  // Optional variables
  // Cache components
  protected Rigidbody _rigidBody;
  private GameObject _moonObject;

  // Serialized
  // Chance to spawn more than one moon
  public float moonSpawnChance, secondMoonSpawnChance;
  protected NearMiss _nearMiss;
  // Pool mechanism
  private AutoPoolBase _autoPool;
  // Describes (via tag) what killed you
  protected string _killer;
  // Is the planet held by the strike aura
  protected bool _isHeldRecently, _isHeld;
  private TriggerField _triggerField;
  private PlanetGravity _gravityField;
  
  /////////////////////////////////
  // Required getter/setters
  /////////////////////////////////
  
  public TriggerField TriggerField {
    get {
      return _triggerField;
    }
  }

  public PlanetGravity GravityField {
    get {
      return _gravityField;
    }
  }
  
  public virtual bool IsHeldRecently {
    get {
      return _isHeldRecently;
    } set {
      // Always invoke this, it is used to set forced values
      CancelInvoke("CancelHeld");
  	  // Check for recent release case
  	  if (!value) {
  	    // Releasing starts the 1.5-second timer only if recently held; _isHeldRecently stays true
  	    // until CancelHeld runs.
  	    if (_isHeldRecently) {
          Invoke("CancelHeld", 1.5f);
        }
  	  } else {
  	    _isHeldRecently = true;
        // Holding suspends the auto-pool until CancelHeld or CancelHeldForced lifts the
        // suspension.
        _autoPool.Suspend(true);
  	  }
      _isHeld = value;
  	}
  }
  
  public virtual bool IsHeld {
    get {
      return _isHeld;
    }
  }
  
  /////////////////////////////////
  // Optional Getter/Setters
  /////////////////////////////////

  void CancelHeld() {
    // Runs when the release timer ends, and is also called directly when the player collides.
    _isHeldRecently = false;
    _autoPool.Suspend(false);
  }

  /// <summary>
  /// true clears the recent flag and its pending timer but leaves _isHeld; false clears only
  /// _isHeld and keeps any running timer. Both lift the pool suspension.
  /// </summary>
  public void CancelHeldForced(bool affectIsHeldRecently) {
    if (affectIsHeldRecently) {
      CancelInvoke("CancelHeld");
      _isHeldRecently = false;
    } else {
      _isHeld = false;
    }
    _autoPool.Suspend(false);
  }

  /////////////////////////////////
  // Unity Events
  /////////////////////////////////
  
  protected virtual void OnDisable() {
    // Events unsubscription
    GalvoTix.Perk.Rage.OnActivated -= OnRageActivated;
    // Removing a handler that was never added does nothing for C# events, which covers disables
    // after an enable during initial loading that skipped subscribing.
    GalvoTix.Perk.Rage.OnDeactivated -= OnRageDeactivated;
    _nearMiss.OnNearMiss -= OnNearMiss;
    GalvoTix.instance.OnStateChanged -= GalvoTix_OnStateChanged;
    // Release combo text
    ReleaseRageComboText();
    // Release moons
    ReleaseMoons();
    // Force immediate release
    CancelHeldForced(true);
  }

  protected virtual void OnEnable() {
    // Zero velocities
    if (GalvoTix.instance.CurrentState != GalvoTix.States.InitialLoading) {
      // Zero velocity
      _rigidBody.isKinematic = false;
      _rigidBody.velocity = Vector3.zero;
      _rigidBody.angularVelocity = Vector3.zero;
      _rigidBody.Sleep();
      
      // Subscribe to global events
      GalvoTix.instance.OnStateChanged += GalvoTix_OnStateChanged;
      GalvoTix.Perk.Rage.OnActivated += OnRageActivated;
      GalvoTix.Perk.Rage.OnDeactivated += OnRageDeactivated;
      _nearMiss.OnNearMiss += OnNearMiss;
      // Force check for Rage here
      OnRageActivated(null);
      // Affect by collisions once after looped
      ResetHP();
      // Chance to spawn moon
      SpawnMoon();
    }
  }

  /////////////////////////////////
  // Rage Perk implementation
  /////////////////////////////////
  
  protected void OnRageDeactivated(PerkBase perk) {
    ReleaseRageComboText();
  }

  protected void OnRageActivated(PerkBase perk) {
    // Also called from OnEnable with null, so a planet enabled while Rage is active picks up the
    // current level; the argument is unused.
    if (GalvoTix.Perk.Rage.IsActive) {
      if (GalvoTix.Perk.Rage.Level == 5) {
        _rageComboFactor = 3;
        // Init combo text
        if (!_rageComboText) {
          _rageComboText = GalvoTix.Pool.GetObjectForName("StrokeText", false, Vector3.zero, Quaternion.identity, 
            null).GetComponent<Text2D>();
          _rageComboText.SetColor(Color.white);
          _rageComboText.ResetScale();
          StartCoroutine("ComboTextCountDown");
        }
      } else if (GalvoTix.Perk.Rage.Level >= 3) {
        _rageComboFactor = 1;
      } else {
        _rageComboFactor = 0;
      }
    } else {
      _rageComboFactor = 0;
    }
  }
  
  private IEnumerator ComboTextCountDown() {
    _rageComboFactor = 5;
    float maxDelay = 3f;
    float minDelay = 1.35f;
    // steps is (3 − 1.35) / 3 = 0.55, and each wait is 3 − 0.55 × factor: 1.35 s at 5, 1.9 s at 2
    // and 2.45 s at 1, about 5.7 s in all.
    float steps = (maxDelay - minDelay) / 3f;
    float targetTime = Time.realtimeSinceStartup + maxDelay - steps * 3f;
    while (_rageComboFactor > 0) {
      if (_rageComboText) {
        _rageComboText.SetText(_rageComboFactor + "x");
        if (_rageComboFactor == 5) {
          _rageComboText.SetColor(Color.red);
        } else if (_rageComboFactor == 2) {
          _rageComboText.SetColor(Color.yellow);
        } else if (_rageComboFactor == 1) {
          _rageComboText.SetColor(Color.white);
        }
      }
      // Timed in real seconds since startup, so time scale does not stretch the waits; each frame
      // re-anchors the text over the planet and shifts it 0.8 left and 0.6 up.
      while ((targetTime - Time.realtimeSinceStartup) > 0f) {
        yield return null;
        if (_rageComboText) {
          _rageComboText.PositionFromMainToGui = _transform.position;
          _rageComboText.transform.position = new Vector3(_rageComboText.transform.position.x - .8f, _rageComboText.transform.position.y + .6f,
            _rageComboText.transform.position.z);
        }
      }
      // 5 drops straight to 2, so 4 and 3 never appear; reaching 0 ends the loop and the combo
      // bonus.
      if (_rageComboFactor == 5) {
        _rageComboFactor = 2;
      } else {
        _rageComboFactor--;
      }
      targetTime = Time.realtimeSinceStartup + maxDelay - steps * _rageComboFactor; 
    }
    // Wait for the text to fade out
    while (_rageComboText) {
      yield return null;
      _rageComboText.PositionFromMainToGui = _transform.position;
    }
  }
  
  protected void ReleaseRageComboText() {
    if (_rageComboText) {
      // Stopping by name works because the coroutine was started by name; nulling the field lets
      // OnRageActivated create a new text later.
      StopCoroutine("ComboTextCountDown");
      GalvoTix.Pool.Recycle(_rageComboText.gameObject);
      _rageComboText = null;
    }
  }

  /////////////////////////////////
  // PlanetKiller Implementations
  /////////////////////////////////
  
  public override void Destruct() {
    // Update scripts
    if (IsHeldRecently && GalvoTix.instance.CurrentState == GalvoTix.States.Playing) {
      // Combo and objectives count only for planets held recently during play; the effect and
      // recycle below happen for every destruction.
      if (_rageComboFactor > 0) {
        GalvoTix.Combo.IncreaseCombo(_rageComboFactor);
      }
      GalvoTix.Objectives.PlanetsDestroyed++;
      if (_killer.Equals("Asteroid")) {
        GalvoTix.Objectives.TryCompleteObjective("psychoKiller", 1f, ObjectivesManager.ObjectiveType.Achievement);
      }
    }
    // Spawn effect straight away
    GalvoTix.Effect.SpawnEffect(_transform.position, explosionPrefab, false, explosionIsTag, true);
    // Start recycle sequence
    GalvoTix.Pool.Recycle(gameObject);
  }

  protected void ReleaseMoons() {
    // This is extensively used by many destroying related activities, must be called here
    for (int i = 0; i < _moons.Length; i++) {
      // Recycle moon if it is active and its target is this
      if (_moons[i] && _moons[i].gameObject.activeSelf && _moons[i].Target == _transform) {
        // A moon whose Target now points elsewhere is left alone; only this planet's reference to
        // it is dropped.
        GalvoTix.Pool.Recycle(_moons[i].gameObject);
      }
      // Release reference
      _moons[i] = null;
    }
  }

  protected override void OnAwake() {
    _rigidBody = rigidbody;
    _nearMiss = _transform.FindChild("Planet Model").GetComponent<NearMiss>();
    _triggerField = GetComponentInChildren<TriggerField>();
    _gravityField = GetComponentInChildren<PlanetGravity>();
    // Pool mechanism
    _autoPool = GetComponent<AutoPoolBase>();
  }

  protected void OnNearMiss() {
    // Both texts appear at the comet's position in the same colour, followed by an increment of
    // the near-miss objective count.
    GalvoTix.Combo.SpawnComboText(OuterComet.transformInstance.position, new Color(1f, 0.894f, 0f), new Vector3(0f, 0.6f), 
      InGameHud.TextEffect.GradientText, Vector3.one, 1);
    GalvoTix.GUI.InGameHud.SpawnInGameText(OuterComet.transformInstance.position, GalvoTix.Language.GetTranslation("achNearMiss"), new Color(1f, 0.894f, 0f), 
      InGameHud.TextEffect.GradientText, new string[] { "Achievement", "ScaleDown" });
    GalvoTix.Objectives.NearMissPlanet++;
  }

  protected virtual void GalvoTix_OnStateChanged() {
    switch (GalvoTix.instance.CurrentState) {
      case GalvoTix.States.Playing:
        // Velocities come back only when Playing follows Countdown directly; other entries into
        // Playing leave the body as it is.
        if (GalvoTix.instance.PreviousState == GalvoTix.States.Countdown && gameObject) {
          _rigidBody.isKinematic = false;
          _rigidBody.velocity = _pauseVelocity[0];
          _rigidBody.angularVelocity = _pauseVelocity[1];
        }
        break;
      case GalvoTix.States.Paused:
        _pauseVelocity[0] = rigidbody.velocity;
        _pauseVelocity[1] = rigidbody.angularVelocity;
        _rigidBody.isKinematic = true;
        break;
    }
  }

  // Spawn mechanics
  internal virtual void SpawnMoon() {
    // Needs play, no initial tutorial, a positive chance that passes its roll, a free moon slot,
    // and HeadStart off.
    if (GalvoTix.instance.CurrentState == GalvoTix.States.Playing && !GalvoTix.Tutorial.IsInitialTutorialActive &&
      moonSpawnChance > 0f && Random.Range(0, 100) <= moonSpawnChance && CanSpawnMoon())
    {
      _moonObject = GalvoTix.Pool.GetObjectForTag("Moon", true, Vector3.zero, Quaternion.identity, null);
      if (_moonObject) {
        _moons[0] = _moonObject.GetComponent<Moon>();
        // With a second moon, the pair sit 1.25 ahead and 1.75 behind along world forward; a lone
        // moon sits 1.5 ahead.
        if (secondMoonSpawnChance > 0f && Random.Range(0, 100) <= secondMoonSpawnChance && CanSpawnMoon()) {
          _moons[0].transform.position = _transform.position + Vector3.forward * 1.25f;
          _moons[0].Target = _transform;
          _moonObject = GalvoTix.Pool.GetObjectForTag("Moon", true, _transform.position - Vector3.forward * 1.75f, 
            Quaternion.identity, null);
          if (_moonObject) {
            _moons[1] = _moonObject.GetComponent<Moon>();
            _moons[1].Target = _transform;
          }
        } else {
          _moons[0].transform.position = _transform.position + Vector3.forward * 1.5f;
          _moons[0].Target = _transform;
        }
      }
    }
  }

  private bool CanSpawnMoon() {
    // By this grouping, the result is true when either slot is empty or holds an inactive moon,
    // and HeadStart is off. So after the first moon fills slot 0, the check still passes while
    // slot 1 is empty.
    return (!_moons[0] || (_moons[0] && !_moons[0].gameObject.activeSelf || (!_moons[1] || (_moons[1] && 
      !_moons[1].gameObject.activeSelf)))) && !GalvoTix.Perk.HeadStart.IsActive;
  }

  protected virtual void OnCollisionEnter(Collision c) {
    if (GalvoTix.instance.CurrentState != GalvoTix.States.InitialLoading && GalvoTix.instance.CurrentState != GalvoTix.States.Paused) {
      // Every counted collision records the other object's tag, which Destruct reads as the
      // killer.
      _killer = c.gameObject.tag;
      switch (_killer) {
        case "Player":
          // Ends held-recently at once and lifts the pool suspension, leaving _isHeld as it is.
          CancelHeld();
          // Prevent push force when heavily upgraded
          if(!GalvoTix.Perk.ThickGlacier.IsActive || GalvoTix.Perk.ThickGlacier.Level < 3) {
            // Boom+Dash mines optimization
            if(collider.IsVisibleFrom(Camera.main)) {
              // The push runs along the unnormalised vector from this planet to the player, so it
              // grows with their distance, and it applies only when this collider is visible to
              // the main camera.
              c.transform.rigidbody.AddForceAtPosition((c.transform.position - _transform.position) * 
                ExplosionForce(_transform.localScale.x, c.transform.localScale.x, 1f), c.contacts[0].point);
            }
          }
          break;
        case "SpecialPlanet":
        case "GenericPlanet":
        case "LowValuePlanet":
        case "MidValuePlanet":
        case "HiValuePlanet":
          // A recently held planet marks the other, which also sets the other's _isHeld and
          // suspends its pool. Otherwise this planet copies the other's flag, and copying false
          // also clears this planet's _isHeld.
          if (IsHeldRecently) {
            // Spread affect.
            c.gameObject.GetComponent<Planet>().IsHeldRecently = true;
          } else {
            IsHeldRecently = c.gameObject.GetComponent<Planet>().IsHeldRecently;
          }
          c.gameObject.GetComponent<Planet>().CurrentHp -= damage;
          break;
        case "Moon":
          c.gameObject.GetComponent<Destructable>().CurrentHp -= damage;
          break;
        case "Meteor":
          c.gameObject.GetComponent<Destructable>().CurrentHp -= damage;
          break;
        case "Asteroid":
          c.gameObject.GetComponent<Destructable>().CurrentHp -= damage;
          break;
      }
    }
  }
  
}
