/*
 * Runs a planet's reward zone. While the player stays inside, it throws pooled resource pickups
 * toward the comet one at a time, and the interval shortens after each throw. It also drains a
 * score pool into floating text that follows the planet. The accumulated score is banked when the
 * player leaves, the pool empties, or play switches to Ouroburos or kill cam. Entering can queue a
 * combo, which then locks further combos for a while. With the Magneto perk, a Magneto-tagged
 * collider can pull a share of the resources through the same throw timer. OnEnable recomputes the
 * score pool and, for fields with resources, the throw counters.
 */
using UnityEngine;
using System.Collections;

public class TriggerField : ExtendedMonoBehaviour
{
    /// <summary>
    /// Number of resources the planet starts with; it also divides the score pool in AddScore.
    /// </summary>
    public int                  resourceSeed                    = 0;
    public bool                 timeTrigger                     = false;
    public bool                 comboTrigger                    = false;
    public float                resourceCooldownInitial         = 0.2f;
    public float                resourceCooldownMinimum         = 0.05f;
    internal int                initialScore                    = 0;
    internal int                bonusScorePerAchivement         = 0;
    public Resource.Resources   resourceType                    = Resource.Resources.None;

    private float               _resourceCooldownStep           = 0;
    /// <summary>
    /// A gap of more than one second since the last throw restores the starting cooldown.
    /// </summary>
    private float               _resourceCooldownResetTimer     = 1f;
    private float               _resourceLastThrown             = 0;
    private float               _resourceThrowCooldown          = 0.2f;
    
    private int                 _resourceCount                  = 0;
    private int                 _diamondCount                   = 0;
    private int                 _magnetoResources               = 0;
    
    /// <summary>
    /// Score still to hand out, score shown but not yet banked, and the starting pool; _scoreGiven
    /// reaches the player only in ReleaseScoreText.
    /// </summary>
    private float               _scoreLeft                      = 0;
    private float               _scoreGiven                     = 0;
    private float               _maxScore                       = 0;
    private int                 _previousScoreGivenWhole        = 0;
    
    private bool                _canGiveCombo                   = true;

    private Transform           _resourceTransform              = null;
    private Transform           _transform                      = null;
    private Transform           _cometTransform                 = null;

    private Text2D              _scoreText                      = null;
    private string              _resourceName                   = null;


    public int ResourceCount    
    { 
        get 
        {
            return _resourceCount;
        }

        private set
        {
            // Setting zero here marks the planet plundered when it started with more than 10
            // resources. TakeResources writes the field directly and skips this check.
            if (value == 0 && resourceSeed > 10)
            {
                OnResourcePlundered();
            }

            _resourceCount = value;
        }
    }
    
    public int DiamondCount 
    {
        get
        {
            return _diamondCount;
        }

        private set
        {
            _diamondCount = value;
        }
    }
    
    public int MagnetoResources 
    {
        get
        {
            return _magnetoResources;
        }
        
        private set
        {
            _magnetoResources = value;
            // Checked after the new value is stored. In the magneto throw this setter runs before
            // ResourceCount is lowered, so the plunder notice comes from the ResourceCount setter.
            if (_resourceCount == 0 && resourceSeed > 10)
            {
                OnResourcePlundered();
            }
        }
    }
    
    public float ScoreLeft
    {
        get
        {
            return _scoreLeft;
        }
    }

    public int ResourceLeft
    {
        get
        {
            return _resourceCount;
        }
    }

    public bool CanGiveCombo
    {
        get
        {
            return _canGiveCombo;
        }
    }

    #region MonoBehaviour functions
    private void Awake()
    {
        _transform              = transform;
        useGUILayout            = false;
    }
    
    /// <summary>
    /// Hands out up to count resources. Asking for 5 with 3 left returns 3 and leaves 0, and asking
    /// for exactly the remainder also empties it.
    /// </summary>
    public int TakeResources(int count)
    {
        if (_resourceCount > count)
        {
            _resourceCount -= count;
        }
        else
        {
            count = _resourceCount;
            _resourceCount = 0;
        }
        
        return count;
    }
    
    private void OnEnable()
    {
        _scoreGiven                         = 0.0f;
        _previousScoreGivenWhole            = 0;
        // The score pool grows with achievements: an initial 200 plus 4 achievements at 25 each
        // gives 300.
        _scoreLeft                          = initialScore + GalvoTix.Objectives.completedAchievements * bonusScorePerAchivement;
        _maxScore                           = _scoreLeft;

        // Subscribed before the early return below, so the unsubscribe in OnDisable stays
        // balanced.
        GalvoTix.instance.OnStateChanged     += GalvoTix_OnStateChanged;

        if (resourceSeed > 0)
        {
            switch (resourceType)
            {
                case Resource.Resources.Low:
                    _resourceName           = "Resource.Low";
                    break;
                    
                case Resource.Resources.Medium:
                    _resourceName           = "Resource.Medium";
                    break;
                    
                case Resource.Resources.High:
                    _resourceName           = "Resource.High";
                    break;
                
                case Resource.Resources.Ultra:
                    _resourceName           = "Resource.Ultra";
                    break;
                
                case Resource.Resources.None:
                    // None stops setup here, before the diamond roll and the counters are set.
                    return;
            }
            // Shop coin multiplier levels 3, 4 and 5 give a 10, 15 or 20 percent chance of one
            // bonus diamond.
            switch (GalvoTix.Shop.leveledItems["coinMulti"].Level)
            {
                case 3:
                    if ((Random.value * 100) <= 10)
                    {
                        _diamondCount   = 1;
                    }
                    break;
                case 4:
                    if ((Random.value * 100) <= 15)
                    {
                        _diamondCount   = 1;
                    }
                    break;
                case 5:
                    if ((Random.value * 100) <= 20)
                    {
                        _diamondCount   = 1;
                    }
                    break;
                default:
                    _diamondCount       = 0;
                    break;
            }
            _resourceCount                  = resourceSeed;
            _resourceLastThrown             = 0;
            // The step spreads the cooldown from initial toward minimum. With 0.2, 0.05 and 14
            // resources it is 0.15/15 = 0.01, so after 14 throws the cooldown is 0.06, and one
            // diamond throw brings it to exactly 0.05.
            _resourceCooldownStep           = (resourceCooldownInitial - resourceCooldownMinimum) / (_resourceCount + 1);
            _resourceThrowCooldown          = resourceCooldownInitial;
        }
        else
        {
            _resourceCount                  = 0;
            _resourceLastThrown             = 0;
            _resourceCooldownStep           = 0;
            _resourceThrowCooldown          = 0;
        }
    }
    #endregion
    
    #region Helper Functions

    /// <summary>
    /// Shows the translated plundered message at the planet and counts the planet in the
    /// objectives.
    /// </summary>
    protected void OnResourcePlundered()
    {
        GalvoTix.GUI.InGameHud.SpawnInGameText(_transform.position, GalvoTix.Language.GetTranslation("achPlundered"), new Color(.909f, .047f, 478f), InGameHud.TextEffect.GradientText, "Achievement");
        GalvoTix.Objectives.PlanetsPlundered++;
    }

    private void GalvoTix_OnStateChanged()
    {
        switch (GalvoTix.instance.CurrentState)
        {
            case GalvoTix.States.Ouroburos:
            case GalvoTix.States.KillCam:
                ReleaseScoreText();
                break;
        }
    }

    private void ReleaseScoreText()
    {
        // Only a live, active text banks its score. It fades out, the shown score is added to the
        // total, and the fields clear so that a new text can be created.
        if (_scoreText && _scoreText.gameObject.activeSelf)
        {
            _scoreText.PlayAnimation("FadeOut");
            GalvoTix.Score.AddScore(_scoreGiven);
            _scoreGiven                             = 0.0f;
            _scoreText                              = null;
        }
    }

    private void OnDisable()
    {
        GalvoTix.instance.OnStateChanged     -= GalvoTix_OnStateChanged;
        // Stopped by name, which matches how GiveCombo starts it.
        StopCoroutine("WaitTillNextCombo");
        ReleaseScoreText();
        // Combo availability resets to comboTrigger, so a field without it starts its next use
        // unable to give a combo.
        _canGiveCombo                        = comboTrigger;
    }
    
    private IEnumerator WaitTillNextCombo()
    {
        // The lock takes effect two physics steps after the combo. Outside the initial tutorial it
        // lifts after five real-time seconds; during the tutorial it stays locked until OnDisable
        // resets it.
        yield return new WaitForFixedUpdate();
        yield return new WaitForFixedUpdate();
        _canGiveCombo                           = false;
        if (!GalvoTix.Tutorial.IsInitialTutorialActive)
        {
            yield return StartCoroutine(WaitForSecondsRealTime(5.0f, true));
            _canGiveCombo                           = true;
        }
    }
    
    public void GiveCombo()
    {
        if (_canGiveCombo)
        {
            GalvoTix.Combo.QueueComboText(_transform.position, 1);
            StartCoroutine("WaitTillNextCombo");
        }
    }

    private void OnTriggerExit(Collider c)
    {
        switch (c.transform.tag)
        {
            case "Player":
                ReleaseScoreText();
                break;
        }
    }
    #endregion
    
    private void OnTriggerEnter(Collider c)
    {
        if(GalvoTix.instance.CurrentState == GalvoTix.States.Playing)
        {
            switch (c.transform.tag)
            {
                case "Player":
                    if (comboTrigger)
                    {
                        GiveCombo();
                    }
                    if (_scoreLeft > 0.0f)
                    {
                        ReleaseScoreText();
                        CreateScore();
                    }
                    if (GalvoTix.Perk.HeadStart.IsActive)
                    {
                        // Head start throws 30 percent of the remaining resources at once, rounded
                        // up: with 7 left it throws 3 and keeps 4. The whole remaining score is
                        // then moved into _scoreGiven and released.
                        GalvoTix.Pool.GetObjectForName("ResourceBomb", false, _transform.position, Quaternion.identity, null).GetComponent<ScatterResources>().Scatter(TakeResources(Mathf.CeilToInt(ResourceLeft * 0.3f)), resourceType);
                        _scoreGiven                             = _scoreLeft;
                        _scoreLeft                              = 0.0f;
                        AddScore();
                        ReleaseScoreText();
                    }
                    break;
                
                case "Magneto":
                    if (GalvoTix.Perk.Magneto.IsActive)
                    {
                        // The Magneto quota is the rounded-up share of what is left: 10 resources
                        // at 0.25 gives 3. Random.Range on ints yields 0 to 99, so ComboChance
                        // reads as a percentage.
                        _magnetoResources       = Mathf.CeilToInt(_resourceCount * GalvoTix.Perk.Magneto.Effect);
                        if (comboTrigger && Random.Range(0, 100) < GalvoTix.Perk.Magneto.ComboChance)
                        {
                            GiveCombo();
                        }
                    }
                    break;
            }
        }
    }

    private void CreateScore()
    {
        // Only one text is shown at a time. AddScore runs first so that the text starts with the
        // first step's share.
        if (_scoreLeft > 0 && !_scoreText)
        {
            AddScore();
            _scoreText                                  = GalvoTix.GUI.InGameHud.SpawnInGameText(_transform.position, _scoreGiven.ToString("#"));
            _scoreText.ResetScale();
        }
    }

    private void OnTriggerStay(Collider c)
    {
        if (resourceType != Resource.Resources.None && GalvoTix.instance.CurrentState == GalvoTix.States.Playing)
        {
            if (ResourceCount > 0 || DiamondCount > 0)
            {
                switch(c.transform.tag)
                {
                    case "Player":
                        if (ResourceCount > 0 || DiamondCount > 0)
                        {
                            // Throw timing: a gap longer than the reset timer restores the initial
                            // cooldown, and each throw after a gap longer than the current
                            // cooldown shortens it by one step.
                            float _diff                     = Time.realtimeSinceStartup - _resourceLastThrown;
                            if (_diff > _resourceCooldownResetTimer)
                            {
                                _resourceThrowCooldown      = resourceCooldownInitial;
                            }
                            
                            if (_diff > _resourceThrowCooldown)
                            {
                                _resourceLastThrown         = Time.realtimeSinceStartup;
                                _resourceThrowCooldown      -= _resourceCooldownStep;
                                
                                // Regular resources go first; diamonds are thrown as Ultra pickups
                                // only after the regular ones run out.
                                if (ResourceCount > 0)
                                {
                                    ResourceCount--;
                                    _resourceTransform      = GalvoTix.Pool.GetObjectForName(_resourceName, false, _transform.position, Quaternion.identity, null).transform;
                                }
                                else
                                {
                                    DiamondCount--;
                                    _resourceTransform      = GalvoTix.Pool.GetObjectForName("Resource.Ultra", false, _transform.position, Quaternion.identity, null).transform;
                                }
                                _resourceTransform.LookAt(OuterComet.transformInstance);
                                _resourceTransform          = null;
                            }
                            // Each physics step with something left extends the combo cooldown by
                            // 0.025.
                            GalvoTix.Combo.AddCooldown(0.025f);
                        }
                        
                        AddScore();
                        break;
                    
                    case "Magneto":
                        // Magneto throws share the player's timer and stop when either the quota
                        // or the resources run out.
                        if (MagnetoResources > 0 && ResourceCount > 0)
                        {
                            float _diff                     = Time.realtimeSinceStartup - _resourceLastThrown;
                            if (_diff > _resourceCooldownResetTimer)
                            {
                                _resourceThrowCooldown      = resourceCooldownInitial;
                            }
                            
                            if (_diff > _resourceThrowCooldown)
                            {
                                _resourceLastThrown         = Time.realtimeSinceStartup;
                                _resourceThrowCooldown      -= _resourceCooldownStep;
                                
                                if (MagnetoResources > 0)
                                {
                                    MagnetoResources--;
                                    ResourceCount--;
                                    _resourceTransform      = GalvoTix.Pool.GetObjectForName(_resourceName, false, _transform.position, Quaternion.identity, null).transform;
                                    _resourceTransform.LookAt(OuterComet.transformInstance.position);
                                    _resourceTransform      = null;
                                }
                            }
                        }
                        break;
                }
            }
            else if (_scoreLeft > 0.0f)
            {
                // Once nothing is left to throw, the score keeps draining while any collider stays
                // inside.
                AddScore();
            }
        }
    }
    
    private void Update()
    {
        if (_scoreText)
        {
            // Keeps the floating score text over the planet every frame.
            _scoreText.PositionFromMainToGui = _transform.position;
        }
    }
    
    private void AddScore()
    {
        // The per-step share is pool / seed, scaled by step time over cooldown. With a pool of
        // 300, seed 15, 0.02 s steps and a 0.2 s cooldown it is 20 x 0.1 = 2, so one cooldown of
        // ten steps pays 20, one resource's share. Shorter cooldowns drain the pool faster.
        _scoreLeft                                  -= (_maxScore / resourceSeed) * (Time.fixedDeltaTime / _resourceThrowCooldown);
        _scoreGiven                                 += (_maxScore / resourceSeed) * (Time.fixedDeltaTime / _resourceThrowCooldown);

        // The shown score is capped at the pool, even though _scoreLeft can go below zero.
        if (_scoreGiven > _maxScore)
        {
            _scoreGiven                             = _maxScore;
        }

        if (_scoreText)
        {
            // The text is rewritten only when the whole number changes.
            if (_previousScoreGivenWhole != (int)_scoreGiven)
            {
                _previousScoreGivenWhole            = (int)_scoreGiven;
                _scoreText.SetText(_previousScoreGivenWhole.ToString());
            }

            // An emptied pool banks the shown score and releases the text.
            if (_scoreLeft <= 0.0f)
            {
                ReleaseScoreText();
            }
        }
    }
}
