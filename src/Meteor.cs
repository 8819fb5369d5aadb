/*
 * Drives a homing meteor. Each physics step it turns toward its target, normally the comet, pushes
 * forward with a constant force and caps its horizontal speed, while a dashed line is drawn to the
 * target. Game state changes freeze it by storing velocities and making the body kinematic, and
 * restore them when play resumes from Countdown or Ouroburos. OnEnable rolls its speed and score
 * for each pooled use and subscribes to the state and near miss events that OnDisable removes.
 * Hitting things damages them and pushes the player or planets, and a collision with a recently
 * held planet scores as a shielded hit.
 */
using UnityEngine;
using System.Collections;
using JetBrains.Annotations;


[UsedImplicitly]
public class Meteor : Destructable
{
    /// <summary>
    /// Base speed cap and forward force; OnEnable scales both by the level speed multiplier, with
    /// rare and tutorial variants.
    /// </summary>
    float _initialMaxSpeed = 4.85f;
    float _initialAcceleration = 15f;
    float _currentMaxSpeed;
    float _currentAcceleration;
    /// <summary>
    /// Squared cap, so FixedUpdate can compare squared magnitudes without a square root.
    /// </summary>
    float _sqrMaxSpeed;
    Rigidbody _rigidBody;
    Transform _target;
    Collider _collider;
    DashedLineRenderer _line;
    NearMiss _nearMiss;
    Vector3 _currentSpeed;
    /// <summary>
    /// Index 0 holds linear and index 1 angular velocity, saved when the body is frozen.
    /// </summary>
    Vector3[] _pauseVelocity = new Vector3[2];
    ConstantForce _constantForce;
    int _score;
    /// <summary>
    /// Set while this meteor is the tutorial target; it makes DestructByUser and OnDisable end slow
    /// motion.
    /// </summary>
    bool _isThisTutorialObject;

    protected override void OnAwake()
    {
		useGUILayout = false;
		_rigidBody = rigidbody;
		_collider = collider;
		_line = GetComponent<DashedLineRenderer>();
		_line.SetColors(GalvoTix.Game.meteorColor1, GalvoTix.Game.meteorColor2);
        _line.SetColorStyle = DashedLineRenderer.ColorStyle.General;
        _line.SetWidthStyle = DashedLineRenderer.WidthStyle.General;
        _line.SetWidth(0.2f, 0);
        _line.SetLineSize(0.35f, 0.5f);
		// A child named Meteor must carry the NearMiss component whose event OnEnable subscribes
		// to.
		_nearMiss = _transform.FindChild("Meteor").GetComponent<NearMiss>();
		_constantForce = constantForce;
    }

    /// <summary>
    /// Paused and Ouroburos both save velocities and freeze the body; only a return to Playing from
    /// Countdown or Ouroburos restores them, so entering Playing from any other state leaves the
    /// body as it is. Ouroburos and KillCam also drop the target, which stops steering in
    /// FixedUpdate and the line in LateUpdate until the next OnEnable assigns the comet again.
    /// </summary>
    void GalvoTix_OnStateChanged()
    {
        switch (GalvoTix.instance.CurrentState)
        {
            case GalvoTix.States.Playing:
                if(GalvoTix.instance.PreviousState == GalvoTix.States.Countdown || GalvoTix.instance.PreviousState == GalvoTix.States.Ouroburos)
                {
                    _rigidBody.isKinematic = false;
                    _rigidBody.velocity = _pauseVelocity[0];
                    _rigidBody.angularVelocity = _pauseVelocity[1];
                }
                break;
            case GalvoTix.States.Ouroburos:
                _pauseVelocity[0] = _rigidBody.velocity;
                _pauseVelocity[1] = _rigidBody.angularVelocity;

                _rigidBody.isKinematic = true;
                _target = null;

                break;
            case GalvoTix.States.Paused:
                _pauseVelocity[0] = _rigidBody.velocity;
                _pauseVelocity[1] = _rigidBody.angularVelocity;
                _rigidBody.isKinematic = true;
                break;
            case GalvoTix.States.KillCam:
                _target = null;
                _line.enabled = false;
                break;
            default:
                break;
        }
    }

    void OnEnable()
	{
		_line.enabled = true;
        // Score grows with completed achievements: initial score plus achievements times bonus, so
        // 100 plus 3 times 20 gives 160.
        _score = GalvoTix.Game.meteorInitialScore + (GalvoTix.Objectives.completedAchievements * GalvoTix.Game.meteorBonusPerAchievement);
        _rigidBody.isKinematic = false;
        _rigidBody.velocity = Vector3.zero;
        _rigidBody.angularVelocity = Vector3.zero;
        
        // Tutorial meteors get half the base cap, 2.425, and base force without the level
        // multiplier; otherwise 15 rolls in 1000 (1.5%) give a meteor 1.4 times the scaled speed
        // and force.
        if (!GalvoTix.instance.IsLoading && GalvoTix.Tutorial.IsEnabled && !GalvoTix.Tutorial.isMeteorCompleted)
        {
            _currentMaxSpeed = 0.5f * _initialMaxSpeed;
            _currentAcceleration = _initialAcceleration;
        }
        else if(Random.Range(0, 1000) < 15)
        {
            _currentMaxSpeed = _initialMaxSpeed * GalvoTix.Level.SpeedMultiplier * 1.4f;
            _currentAcceleration = _initialAcceleration * GalvoTix.Level.SpeedMultiplier * 1.4f;
        }
        else
        {
            _currentMaxSpeed = _initialMaxSpeed * GalvoTix.Level.SpeedMultiplier;
            _currentAcceleration = _initialAcceleration * GalvoTix.Level.SpeedMultiplier;
        }

        if (GalvoTix.Tutorial.IsEnabled && GalvoTix.Tutorial.MeteorRetryCount < GalvoTix.Tutorial.MaxRetryForInGameTutorials && !_isThisTutorialObject)
            StartCoroutine("CheckIfVisible");


        _sqrMaxSpeed = _currentMaxSpeed * _currentMaxSpeed;
        ResetHP();
		
        // A meteor without a target homes on the comet; if no comet exists, it is returned to the
        // pool at once.
        if (_target == null)
        {
            _target = OuterComet.transformInstance;
            if (_target == null)
                GalvoTix.Pool.Recycle(gameObject);
        }


        // OnDisable removes both subscriptions, so reuse from the pool does not stack handlers.
        GalvoTix.instance.OnStateChanged += GalvoTix_OnStateChanged;
		_nearMiss.OnNearMiss += OnNearMiss;
	}

    /// <summary>
    /// Triggers the meteor tutorial when this meteor is visible and within about 5.5 units (squared
    /// distance under 30) of a point 4 units ahead of the comet along its direction, during play
    /// with no slow motion, head start or other tutorial active. It counts a retry, marks the
    /// tutorial done at the maximum, and breaks to the second loop, which ends slow motion once the
    /// meteor is out of view.
    /// </summary>
    IEnumerator CheckIfVisible()
    {
        while (GalvoTix.Tutorial.IsEnabled && !_isThisTutorialObject && GalvoTix.Tutorial.MeteorRetryCount < GalvoTix.Tutorial.MaxRetryForInGameTutorials)
        {
            if (!GalvoTix.Tutorial.isMeteorCompleted && !GalvoTix.Game.IsSlowMotionActive && GalvoTix.instance.CurrentState == GalvoTix.States.Playing && !GalvoTix.Perk.HeadStart.IsActive)
            {
                if (_collider.IsVisibleFrom(Camera.main, 1.25f))
                {
                    if (!GalvoTix.Game.IsSlowMotionActive && GalvoTix.Tutorial.CurrentInGameTutorial == TutorialManager.InGameTutorialType.None && (_transform.position - (OuterComet.transformInstance.position + OuterComet.instance.CurrentDirection * 4f)).sqrMagnitude < 30f)
                    {
                        GalvoTix.Tutorial.CurrentInGameTutorial = TutorialManager.InGameTutorialType.Meteor;
                        _isThisTutorialObject = true;
                        GalvoTix.Tutorial.SpawnIndicator(TutorialCircle.States.Tap, _transform);
                        GalvoTix.Game.SlowMotionMode(4f, 0.1f);

                        GalvoTix.Tutorial.MeteorRetryCount += 1;
                        if (GalvoTix.Tutorial.MeteorRetryCount >= GalvoTix.Tutorial.MaxRetryForInGameTutorials)
                        {
                            GalvoTix.Tutorial.isMeteorCompleted = true;
                        }
                        break;
                    }
                }
            }
            yield return new WaitForSeconds(0.15f);
        }

        while (_isThisTutorialObject)
        {
            if (!_collider.IsVisibleFrom(Camera.main, 1.25f))
            {
                GalvoTix.Game.ForceExitSlowMotion();
                break;
                
            }
            yield return new WaitForSeconds(0.15f);
        }
    }

    void OnDisable()
    {
        // A tutorial meteor leaving play frees the tutorial slot, pools its indicator and ends
        // slow motion.
        if (_isThisTutorialObject)
        {
            _isThisTutorialObject = false;
            GalvoTix.Tutorial.CurrentInGameTutorial = TutorialManager.InGameTutorialType.None;
            GalvoTix.Tutorial.PoolIndicator(_transform);
            GalvoTix.Game.ForceExitSlowMotion();
        }


		_line.enabled = false;
		GalvoTix.instance.OnStateChanged -= GalvoTix_OnStateChanged;
		_nearMiss.OnNearMiss -= OnNearMiss;
	}

    /// <summary>
    /// Pays no score; it shows combo and near miss texts at the comet and counts the objective.
    /// </summary>
    void OnNearMiss()
    {
        {
            Vector3 comboTextPos = OuterComet.transformInstance.position;
            Vector3 velocity = new Vector3(0, 0.6f);
            GalvoTix.Combo.SpawnComboText(comboTextPos, new Color(1f, 0.894f, 0f), velocity, InGameHud.TextEffect.GradientText, Vector3.one, 1);
        }



        GalvoTix.GUI.InGameHud.SpawnInGameText(OuterComet.transformInstance.position, GalvoTix.Language.GetTranslation("achNearMiss"), new Color(1f, 0.894f, 0f), InGameHud.TextEffect.GradientText, "Achievement", "ScaleDown");
        GalvoTix.Objectives.NearMissMeteor += 1;

    }




    /// <summary>
    /// Rewards a kill by the player. It ends tutorial slow motion and counts a close call when the
    /// comet is within about 1.12 units (squared 1.25) with no invulnerability or head start. At
    /// rage level 5 it scatters two low resources. It then adds the score, plus the shield bonus
    /// when isPlanet is true, and destroys the meteor.
    /// </summary>
    public void DestructByUser(bool isPlanet = false)
    {
        if (_isThisTutorialObject)
        {
            GalvoTix.Tutorial.isMeteorCompleted = true;
            GalvoTix.Game.ForceExitSlowMotion();
        }

        if (!GalvoTix.Perk.Invulnurability.IsActive && !GalvoTix.Perk.HeadStart.IsActive && OuterComet.gameObjectInstance.activeSelf)
        {
            if ((OuterComet.transformInstance.position - transform.position).sqrMagnitude < 1.25f)
            {
                GalvoTix.GUI.InGameHud.SpawnInGameText(_transform.position, GalvoTix.Language.GetTranslation("achCloseCall"), new Color(1f, 0.894f, 0f), InGameHud.TextEffect.GradientText, "Achievement");
                GalvoTix.Objectives.CloseCallMeteor += 1;
                GalvoTix.Combo.QueueComboText(_transform.position, 1);
            }
        }

        if (GalvoTix.Perk.Rage.IsActive && GalvoTix.Perk.Rage.Level == 5)
        {
            GalvoTix.Pool.GetObjectForName("ResourceBomb", false, _transform.position,
                                          Quaternion.identity, null).GetComponent<ScatterResources>().Scatter(2, Resource.Resources.Low);
        }
        GalvoTix.Objectives.MeteorsDestroyed += 1;
        GalvoTix.Combo.QueueComboText(_transform.position, 1);
        if (isPlanet)
        {
            GalvoTix.Score.AddScore(_score + GalvoTix.Game.meteorShieldScoreBonus);
            GalvoTix.GUI.InGameHud.SpawnInGameText(_transform.position, (_score + GalvoTix.Game.meteorShieldScoreBonus).ToString(), "FadeOut");
        }
        else
        {
            GalvoTix.Score.AddScore(_score);
            GalvoTix.GUI.InGameHud.SpawnInGameText(_transform.position, _score.ToString(), "FadeOut");
        }
        Destruct();
    }

    /// <summary>
    /// Replaces the base destruction: it hides the line, spawns the explosion and recycles the
    /// object directly.
    /// </summary>
    public override void Destruct()
    {
        _line.enabled = false;
		GalvoTix.Effect.SpawnEffect(_transform.position, explosionPrefab, true, explosionIsTag, true);
        GalvoTix.Pool.Recycle(gameObject);
    }

    void FixedUpdate()
    {
        // Skipped while frozen or without a target.
        if (!_target || _rigidBody.isKinematic)
            return; 

        _transform.LookAt(_target.position);
        _constantForce.force = _transform.forward * _currentAcceleration;
        _currentSpeed = _rigidBody.velocity;
        _currentSpeed.y = 0;
        // Only horizontal speed is checked, but the whole velocity is replaced by the flattened
        // one, dropping vertical motion: with a cap of 4.85, (4, 0, 4) has squared speed 32, above
        // 23.52, and becomes about (3.43, 0, 3.43).
        if (_currentSpeed.sqrMagnitude > _sqrMaxSpeed)
        {
            
			_rigidBody.velocity = _currentSpeed.normalized * _currentMaxSpeed;
        }
    }

    void LateUpdate()
    {
        // The dashed line runs from meteor to target, both lowered by one unit on y.
        if (_line.enabled)
        {
            if (_target)
            {
                //dash
                _line.SetPosition(new Vector3(_transform.position.x, _transform.position.y - 1f, _transform.position.z), new Vector3(_target.position.x, _target.position.y - 1f, _target.position.z));
            }
        }

        
    }

    /// <summary>
    /// Planets, moons, meteors and asteroids take damage. A planet held recently counts as shielded
    /// and destroys this meteor through DestructByUser(true), while other planets are pushed away
    /// only while the meteor is visible. The player is pushed the same way unless ThickGlacier is
    /// active at level 3 or above.
    /// </summary>
    void OnCollisionEnter(Collision c)
    {
        if (GalvoTix.instance.CurrentState != GalvoTix.States.InitialLoading && GalvoTix.instance.CurrentState != GalvoTix.States.Paused)
        {
            switch (c.gameObject.tag)
            {
                case "GenericPlanet":
                case "LowValuePlanet":
                case "MidValuePlanet":
                case "HiValuePlanet":
                case "SpecialPlanet":
                    c.gameObject.GetComponent<Destructable>().CurrentHp -= damage;
                    // Damage is applied before the shield check, so a shielded planet still loses
                    // HP.
                    if (c.transform.GetComponent<Planet>().IsHeldRecently)
                    {
                        GalvoTix.Objectives.PlanetsShielded += 1;
                        DestructByUser(true);
                    }
                    else
                    {
                        if (_collider.IsVisibleFrom(Camera.main))
                            c.rigidbody.AddForceAtPosition((c.transform.position - _transform.position) * ExplosionForce(_transform.localScale.x, c.transform.localScale.x, 0.75f),
                                                       c.contacts[0].point);
                    }
                    break;
                case "Moon":
                    c.gameObject.GetComponent<Destructable>().CurrentHp -= damage;
                    break;
                case "Player":
                    if (!GalvoTix.Perk.ThickGlacier.IsActive || GalvoTix.Perk.ThickGlacier.Level < 3)
                    {
                        if (_collider.IsVisibleFrom(Camera.main))
                            c.rigidbody.AddForceAtPosition((c.transform.position - _transform.position) * ExplosionForce(_transform.localScale.x, c.transform.localScale.x, 1f),
                                                       c.contacts[0].point);
                    }
                    break;
                case "Meteor":
                case "Asteroid":
                    c.gameObject.GetComponent<Destructable>().CurrentHp -= damage;
                    break;
            }
        }
    }
}
