/*
 * Tracks a group of child asteroids as one field. Each child's cleaned event reports a score, and
 * the field turns it into a penalty or a reward; once every child is cleaned, it pays a 500 point
 * field bonus and returns itself to the pool. Positive rewards are gathered into one floating
 * score text that later cleans update, and the SlowUpdate coroutine fades that text once cleans
 * stop coming. While the tutorial runs, CheckIfVisible can pick this field as the in-game tutorial
 * target, slowing time until the player acts or the field leaves view. OnEnable resets the
 * counters for each reuse, and OnDisable releases any tutorial state and stops both coroutines.
 */
using UnityEngine;
using System.Collections;
using JetBrains.Annotations;


[UsedImplicitly]
public class AsteroidField : ExtendedMonoBehaviour
{
    /// <summary>
    /// True only while this field is the active in-game tutorial target; OnDisable and the clean
    /// handler use it to end slow motion.
    /// </summary>
    private bool _isThisTutorialObject;
    private Transform _transform;
    /// <summary>
    /// Filled once in Awake from the direct children; nothing unsubscribes these handlers, and
    /// Awake runs once per instance, so pool reuse does not add them twice.
    /// </summary>
    private Asteroid[] _childs;
    private Collider _collider;
    /// <summary>
    /// Counts down once per cleaned child and is reset to the child count in OnEnable; reaching
    /// zero triggers the field bonus and pooling.
    /// </summary>
    private int _asteroidsLeft;
    private int _initialAsteroidCount;
    /// <summary>
    /// Floating text created by the first positive clean of a run and updated by later cleans; it
    /// is kept after fading, which is why the code checks activeSelf before animating it.
    /// </summary>
    private Text2D _activeScoreText;
    /// <summary>
    /// Where the current run's score text was spawned; the under-10 branch hands this position to
    /// the text again.
    /// </summary>
    private Vector3 _position;
    /// <summary>
    /// Sum of positive scores in the current run of cleans; it is reset to zero when the text is
    /// flushed at 10 or more, and in OnEnable.
    /// </summary>
    private int _positiveScoreCumulated;
    /// <summary>
    /// Real time of the last positive clean, or -1 when no fade is pending.
    /// </summary>
    private float _lastCleanTime = -1;

    void Awake()
    {
        _transform = transform;
        // The child count is fixed here, so children added later are not tracked.
        _initialAsteroidCount = _transform.childCount;
        _childs = new Asteroid[_initialAsteroidCount];
        _collider = collider;

        for (int i = 0; i < _initialAsteroidCount; i++)
        {
            _childs[i] = _transform.GetChild(i).GetComponent<Asteroid>();
            _childs[i].OnAsteroidCleaned += Asteroid_OnAsteroidCleaned;
        }
    }

    void OnDisable()
    {
        // If the field leaves while it is the tutorial target, the tutorial slot is freed, its
        // indicator pooled and slow motion ended so the game does not stay slowed.
        if(_isThisTutorialObject)
        {
            _isThisTutorialObject = false;
            GalvoTix.Tutorial.CurrentInGameTutorial = TutorialManager.InGameTutorialType.None;
            GalvoTix.Tutorial.PoolIndicator(_transform);
            GalvoTix.Game.ForceExitSlowMotion();
        }
        

        // The string overload of StopCoroutine only stops coroutines started by name, which is why
        // OnEnable starts both with strings.
        StopCoroutine("CheckIfVisible");
        StopCoroutine("SlowUpdate");

        // A score text still showing is faded so it does not linger after the field is gone.
        if (_activeScoreText && _activeScoreText.gameObject.activeSelf)
            _activeScoreText.PlayAnimation("FadeOut");
    }

    /// <summary>
    /// Runs on every activation, including reuse from the pool; the per-asteroid bonus it writes is
    /// shared game state, floored from bonus per achievement times completed achievements, so 0.5
    /// with 3 achievements gives 1.
    /// </summary>
    void OnEnable()
    {
        //resetting global bonus score per achievement
        GalvoTix.Game.asteroidBonusPerAsteroid = Mathf.FloorToInt(GalvoTix.Game.asteroidBonusPerAchievement * GalvoTix.Objectives.completedAchievements);

        _lastCleanTime = -1;
        _positiveScoreCumulated = 0;
        _asteroidsLeft = _initialAsteroidCount;

        // Tutorial watching starts only outside loading and while the asteroid tutorial is still
        // incomplete.
        if (!GalvoTix.instance.IsLoading && GalvoTix.Tutorial.IsEnabled && !GalvoTix.Tutorial.IsAsteroidFieldCompleted)
            StartCoroutine("CheckIfVisible");

        StartCoroutine("SlowUpdate");

        // The first child's flag is taken for the whole set; on reuse, children whose renderers
        // are off are switched back on through EnableObject.
        if (_childs[0].isInitialized)
        {
            for (int i = 0; i < _childs.Length; i++)
            {
                if (!_childs[i].isRendererEnabled)
                    _childs[i].EnableObject();
            }
        }
    }

    /// <summary>
    /// Polls twice a second: once more than 1.5 s of real time has passed since the last positive
    /// clean, the score text fades and the timer is cleared, so the text disappears between 1.5 and
    /// 2 s after the last clean.
    /// </summary>
    IEnumerator SlowUpdate()
    {
        while (true)
        {
            yield return new WaitForSeconds(0.5f);
            
            if (_lastCleanTime != -1)
            {
                if(Time.realtimeSinceStartup - _lastCleanTime > 1.5f && _activeScoreText && _activeScoreText.gameObject.activeSelf)
                {
                    _lastCleanTime = -1;
                    _activeScoreText.PlayAnimation("FadeOut");
                }
            }
        }
    }

    /// <summary>
    /// The first loop checks every 0.25 s for this field to be visible and within about 12.2 units
    /// of the comet (squared distance under 150) during play, with no slow motion, head start or
    /// other tutorial active; it then claims the tutorial, shows the indicator and starts slow
    /// motion. Each claim counts as a retry, and reaching the maximum marks the asteroid tutorial
    /// done so no later field triggers it.
    /// </summary>
    IEnumerator CheckIfVisible()
    {
        while (GalvoTix.Tutorial.IsEnabled && GalvoTix.Tutorial.AsteroidRetryCount < GalvoTix.Tutorial.MaxRetryForInGameTutorials && !_isThisTutorialObject)
        {
            if (!GalvoTix.Tutorial.IsAsteroidFieldCompleted && !GalvoTix.Game.IsSlowMotionActive && GalvoTix.instance.CurrentState == GalvoTix.States.Playing && !GalvoTix.Perk.HeadStart.IsActive)
            {
                if (_collider.IsVisibleFrom(Camera.main))
                {
                    if (!GalvoTix.Game.IsSlowMotionActive && GalvoTix.Tutorial.CurrentInGameTutorial == TutorialManager.InGameTutorialType.None && (_transform.position - OuterComet.transformInstance.position).sqrMagnitude < 150f)
                    {
                        GalvoTix.Tutorial.CurrentInGameTutorial = TutorialManager.InGameTutorialType.AsteroidField;
                        _isThisTutorialObject = true;
                        GalvoTix.Tutorial.SpawnIndicator(TutorialCircle.States.Asteroid, _transform);
                        GalvoTix.Game.SlowMotionMode(4f, 0.1f);


                        GalvoTix.Tutorial.AsteroidRetryCount += 1;
                        if (GalvoTix.Tutorial.AsteroidRetryCount >= GalvoTix.Tutorial.MaxRetryForInGameTutorials)
                        {
                            GalvoTix.Tutorial.IsAsteroidFieldCompleted = true;
                        }
                    }
                }
            }
            yield return new WaitForSeconds(0.25f);
        }

        // Entered only once this field holds the tutorial; it ends slow motion as soon as the
        // field is no longer visible with the 1.25 argument.
        while(_isThisTutorialObject)
        {
            if(!_collider.IsVisibleFrom(Camera.main, 1.25f))
            {
                GalvoTix.Game.ForceExitSlowMotion();
                break;
            }
            yield return new WaitForSeconds(0.15f);
        }
    }

    /// <summary>
    /// Negative scores become penalties, multiplied by five after subtracting the shared bonus, so
    /// a score of -2 with a bonus of 3 shows -25. Positive scores gain the bonus, except on the
    /// tutorial field, which only ends slow motion and marks the tutorial done without scoring.
    /// </summary>
    void Asteroid_OnAsteroidCleaned(int score)
    {
        _asteroidsLeft--;

        if (score < 0)
        {
            if (_isThisTutorialObject)
                GalvoTix.Game.ForceExitSlowMotion();

            ShowScore((score - GalvoTix.Game.asteroidBonusPerAsteroid) * 5);
        }
        else
        {
            if (_isThisTutorialObject)
            {
                GalvoTix.Game.ForceExitSlowMotion();
                GalvoTix.Tutorial.IsAsteroidFieldCompleted = true;
            }
            else
            {
                ShowScore(score + GalvoTix.Game.asteroidBonusPerAsteroid);
            }
        }

        // Once every child has reported, the field waits and then returns to the pool.
        if (_asteroidsLeft <= 0)
            StartCoroutine("WaitAndPool");
    }

    /// <summary>
    /// WaitForSeconds runs on scaled time, so scaling the wait by timeScale keeps it near 1.3 real
    /// seconds: at timeScale 0.1 it waits 0.13 game seconds.
    /// </summary>
    IEnumerator WaitAndPool()
    {
        yield return new WaitForSeconds(1.3f * Time.timeScale);
        GalvoTix.Pool.Recycle(gameObject);
    }


    /// <summary>
    /// Penalties are added at once and shown in red. Positive scores are added to the total as they
    /// come and gathered into one text: a run of 3, then 4, then 5 spawns a text reading 3, updates
    /// it to 7, then shows 12, fades it and resets the sum, so the next clean starts a new text.
    /// </summary>
    void ShowScore(int score)
    {
        if(score < 0)
        {
            GalvoTix.Score.AddScore(score);
            GalvoTix.GUI.InGameHud.SpawnInGameText(_transform.position, score.ToString(), Color.red, "FadeOut");
        }
        else
        {
            _lastCleanTime = Time.realtimeSinceStartup;
            _positiveScoreCumulated += score;

            // On the last asteroid the run's text is either spawned fresh or finished off, then
            // 500 more points, a combo text, the field cleaned message and the objective counter
            // follow.
            if(_asteroidsLeft == 0)
            {
                // Cumulated equals score only when nothing was pending; otherwise the earlier
                // cleans were already paid, so only the final asteroid is added to the shown sum.
                if (_positiveScoreCumulated == score)
                {
                    _position = RandomPositionInDiameter();
                    GalvoTix.Score.AddScore(_positiveScoreCumulated);
                    GalvoTix.GUI.InGameHud.SpawnInGameText(_position, _positiveScoreCumulated.ToString(), "ZibankSmall");
                }
                else
                {
                    _activeScoreText.SetText(_positiveScoreCumulated.ToString());
                    _activeScoreText.PlayAnimation("FadeOut");
                    GalvoTix.Score.AddScore(score);
                }

                _position = RandomPositionInDiameter();
                GalvoTix.Score.AddScore(500);
                GalvoTix.Combo.SpawnComboText(OuterComet.transformInstance.position, new Color(1f, 0.894f, 0f), new Vector3(0, 0.6f), 1);

                GalvoTix.GUI.InGameHud.SpawnInGameText(OuterComet.transformInstance.position, GalvoTix.Language.GetTranslation("achAsteroidCleaned"), new Color(1f, 0.894f, 0f), InGameHud.TextEffect.GradientText, "Achievement", "ScaleDown");
                GalvoTix.Objectives.AsteroidFieldsCleaned += 1;
            }
            else
            {
                // First positive clean of a run: adds the score and creates the text that later
                // cleans update; each later clean adds its own score as it comes.
                if (_positiveScoreCumulated == score)
                {
                    _position = RandomPositionInDiameter();
                    GalvoTix.Score.AddScore(_positiveScoreCumulated);
                    _activeScoreText = GalvoTix.GUI.InGameHud.SpawnInGameText(_position, _positiveScoreCumulated.ToString());
                }
                else if (_positiveScoreCumulated < 10 && _asteroidsLeft > 0)
                {  
                    _activeScoreText.SetText(_positiveScoreCumulated.ToString());
                    _activeScoreText.PositionFromMainToGui = _position;
                    GalvoTix.Score.AddScore(score);
                }
                else
                {
                    _activeScoreText.SetText(_positiveScoreCumulated.ToString());
                    _activeScoreText.PlayAnimation("FadeOut");
                    GalvoTix.Score.AddScore(score);
                    _positiveScoreCumulated = 0;
                }
            }
        }
    }

    /// <summary>
    /// Picks a point up to 2 units off the field's centre on each of x and z, a 4 by 4 square,
    /// keeping the field's height.
    /// </summary>
    Vector3 RandomPositionInDiameter()
    {
        return new Vector3(
                                                    			_transform.position.x + Random.Range(-2f, 2f), 
                                                    			_transform.position.y, 
                                                    			_transform.position.z + Random.Range(-2f, 2f)
                                                    		);
    }
}
