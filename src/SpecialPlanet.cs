/*
 * Extends the planet with a destruction reward and an in-game tutorial. While the tutorial is on
 * and has retries left, a polling coroutine waits until this planet is on screen just ahead of the
 * comet and other conditions hold. It then claims the tutorial slot, shows a destroy indicator and
 * slows time. Holding the planet, leaving the screen or being disabled ends the slow motion.
 * Destruct pays combo, resources and score only when the planet was held recently during play and
 * its killer is not the player. It always spawns the explosion and recycles the object.
 */
using UnityEngine;
using System.Collections;

public class SpecialPlanet : Planet
{
    private bool                _isThisTutorialObject   = false;
    private float               _seenTime               = 0.0f;
    private Collider            _collider               = null;
    
    protected override void OnAwake()
    {
        base.OnAwake();
        _collider               = collider;
    }

    public override bool IsHeldRecently
    {
        get
        {
            return base.IsHeldRecently;
        }
        set
        {
            // Holding the tutorial planet ends slow motion at once.
            if (value && _isThisTutorialObject)
            {
                GalvoTix.Game.ForceExitSlowMotion();
            }

            base.IsHeldRecently = value;
        }
    }

    public override void Destruct()
    {
        if (IsHeldRecently && GalvoTix.instance.CurrentState == GalvoTix.States.Playing)
        {
            if (_isThisTutorialObject)
            {
                GalvoTix.Tutorial.isSpecialPlanetCompleted = true;
                GalvoTix.Game.ForceExitSlowMotion();
            }

            GalvoTix.Objectives.PlanetsDestroyed++;
            
            if (_killer.Equals("Asteroid"))
            {
                GalvoTix.Objectives.TryCompleteObjective("psychoKiller", 1f, 0, ObjectivesManager.ObjectiveType.Achievement);
            }
            if (!_killer.Equals("Player"))
            {
                // With the rage perk and a positive factor, the combo text shows that factor;
                // otherwise it shows 1.
                if (GalvoTix.Perk.Rage.IsActive && _rageComboFactor > 0)
                {
                    GalvoTix.Combo.QueueComboText(_transform.position, _rageComboFactor);
                }
                else
                {
                    GalvoTix.Combo.QueueComboText(_transform.position, 1);
                }

                ScatterResourcesByLeft();

                // Score grows with completed achievements: an initial 100 plus 3 achievements at
                // 20 each gives 160.
                int addedScore = GalvoTix.Game.specialInitialScore + GalvoTix.Objectives.completedAchievements * GalvoTix.Game.specialBonusPerAchievement;

                GalvoTix.Score.AddScore(addedScore);

                GalvoTix.GUI.InGameHud.SpawnInGameText(_transform.position, addedScore.ToString(), "FadeOut");
            }
        }
        // The effect and recycling run on every call, whether or not a reward was paid.
        GalvoTix.Effect.SpawnEffect(_transform.position, explosionPrefab, false, explosionIsTag, true);
        GalvoTix.Pool.Recycle(gameObject);
    }

    public void ScatterResourcesBySeed(float resourcePercentage)
    {
        // The count is truncated: 10 at 0.55 gives 5 resources.
        GalvoTix.Pool.GetObjectForName("ResourceBomb", false, _transform.position, Quaternion.identity, null).GetComponent<ScatterResources>().Scatter((int)(GalvoTix.Game.specialResourceCount * resourcePercentage), Resource.Resources.Low);
    }

    public void ScatterResourcesByLeft()
    {
        GalvoTix.Pool.GetObjectForName("ResourceBomb", false, _transform.position, Quaternion.identity, null).GetComponent<ScatterResources>().Scatter(GalvoTix.Game.specialResourceCount, Resource.Resources.Low);
    }

    protected override void OnDisable()
    {
        if (_isThisTutorialObject)
        {
            GalvoTix.Tutorial.CurrentInGameTutorial      = TutorialManager.InGameTutorialType.None;
            _isThisTutorialObject                       = false;
            GalvoTix.Tutorial.PoolIndicator(_transform);
            GalvoTix.Game.ForceExitSlowMotion();
            // Losing the planet within 0.35 s of it being picked clears the completion flag, so
            // another planet can take the tutorial.
            if (Time.realtimeSinceStartup - _seenTime < 0.35f)
            {
                GalvoTix.Tutorial.isSpecialPlanetCompleted   = false;
            }
        }
        
        base.OnDisable();
    }

    #region CHECK IF VISIBLE
    private IEnumerator CheckIfVisible()
    {
        // Polls every 0.25 s. The loop ends when the tutorial is turned off, when this planet
        // becomes the tutorial object or when the retry limit is reached.
        while (GalvoTix.Tutorial.IsEnabled && !_isThisTutorialObject && GalvoTix.Tutorial.SpecialPlanetRetryCount < GalvoTix.Tutorial.MaxRetryForInGameTutorials)
        {
            if (!GalvoTix.Tutorial.isSpecialPlanetCompleted && !GalvoTix.Game.IsSlowMotionActive && GalvoTix.instance.CurrentState == GalvoTix.States.Playing && !GalvoTix.Perk.HeadStart.IsActive && _collider.IsVisibleFrom(Camera.main, 1.25f) && !GalvoTix.Game.IsSlowMotionActive && GalvoTix.Tutorial.CurrentInGameTutorial == TutorialManager.InGameTutorialType.None)
            {
                // Requires a distance under 5 units (squared distance below 25) from a point 4
                // units ahead of the comet along its direction.
                if ((_transform.position - (OuterComet.transformInstance.position + OuterComet.instance.CurrentDirection * 4.0f)).sqrMagnitude < 25f)
                {
                    GalvoTix.Tutorial.CurrentInGameTutorial      = TutorialManager.InGameTutorialType.SpecialPlanet;
                    _isThisTutorialObject                       = true;
                    _seenTime                                   = Time.realtimeSinceStartup;
                    GalvoTix.Tutorial.SpawnIndicator(TutorialCircle.States.Destroy, _transform);
                    GalvoTix.Game.SlowMotionMode(4.0f, 0.1f);
                    GalvoTix.Tutorial.SpecialPlanetRetryCount++;
                    // Reaching the retry limit marks the tutorial completed, so no further planets
                    // start it.
                    if (GalvoTix.Tutorial.SpecialPlanetRetryCount >= GalvoTix.Tutorial.MaxRetryForInGameTutorials)
                    {
                        GalvoTix.Tutorial.isSpecialPlanetCompleted   = true;
                    }
                }
            }
            yield return new WaitForSeconds(0.25f);
        }
        
        // Keeps slow motion only while the tutorial planet stays visible, checking every 0.15 s.
        while (_isThisTutorialObject)
        {
            if (!collider.IsVisibleFrom(Camera.main, 1.25f))
            {
                GalvoTix.Game.ForceExitSlowMotion();
                break;
            }
            yield return new WaitForSeconds(0.15f);
        }
    }
    #endregion

    protected override void OnEnable()
    {
        if (GalvoTix.Tutorial.IsEnabled && GalvoTix.Tutorial.SpecialPlanetRetryCount < GalvoTix.Tutorial.MaxRetryForInGameTutorials && !GalvoTix.Tutorial.isSpecialPlanetCompleted)
        {
            StartCoroutine("CheckIfVisible");
        }
        // Cleared before base setup so that Destruct's killer checks don't see a value left from
        // an earlier use.
        _killer             = string.Empty;
        
        base.OnEnable();
    }
}
