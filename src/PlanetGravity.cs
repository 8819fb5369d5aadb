/*
 * Runs a planet's gravity zone during play. Objects tagged Asteroid or Meteor inside the trigger
 * are pulled with fixed strengths. The player is pulled too, unless the head start perk is active:
 * the pull starts at the configured maximum and drains toward the minimum once the player has
 * stayed past a set delay. While the player is held, a line runs from the planet to the player and
 * shifts toward the depleted color as the pull drains. The angle swept around the planet is summed
 * for the spinner objective.
 */
using UnityEngine;

public class PlanetGravity : GravityField
{
    private float _gravityEnterTime             = 0.0f;
    
    private float _currentAngle             = 0.0f;
    private float _previousAngle            = 0.0f;
    private float _totalAngle               = 0.0f;
    
    private float _currentPullStrenght      = 1.0f;

    private TargetLineRenderer _line                        = null;
    private Planet _planet                                  = null;
    private Transform _lineTargetTransform                  = null;
    private Color currentColor, currentColor2;
    
    internal override void OnAwake()
    {
        _line   = GetComponent<TargetLineRenderer>();
        _line.SetWidth(_transform.parent.localScale.x - 0.2f, 0.1f);
        _planet = _transform.parent.GetComponentInChildren<Planet>();
    }
    
    /// <summary>
    /// Hides the line when play moves to the Ouroburos, kill cam or game over state; only
    /// OnTriggerStay turns it back on.
    /// </summary>
    private void GalvoTix_OnStateChanged()
    {
        switch (GalvoTix.instance.CurrentState)
        {
            case GalvoTix.States.Ouroburos:
            case GalvoTix.States.KillCam:
            case GalvoTix.States.GameOver:
                _line.enabled = false;
                break;
        }
    }
    
    #region MonoBehaviour functions
    private void OnDisable()
    {
        _line.enabled           = false;
        // Pairs with the subscription in OnEnable, so handlers don't pile up when the object is
        // reused.
        GalvoTix.instance.OnStateChanged -= GalvoTix_OnStateChanged;
    }

    private void OnEnable()
    {
        _currentPullStrenght    = GalvoTix.Game.planetMaximumGravity;
        // A zero enter time means the player has not entered since enable, so OnTriggerStay uses
        // the jittered pull rather than the draining one.
        _gravityEnterTime       = 0.0f;

        if (_planet.TriggerField.CanGiveCombo)
        {
            _line.SetColors(GalvoTix.Game.gravityColor, Color.clear);
        }
        _line.enabled           = false;
        GalvoTix.instance.OnStateChanged += GalvoTix_OnStateChanged;
        CalculateStrenght();
    }

    private void OnTriggerEnter(Collider c)
    {
        switch (c.tag)
        {
            case "Player":
                _currentPullStrenght    = GalvoTix.Game.planetMaximumGravity;
                // Re-entry resets the pull to maximum and restarts the drain delay.
                _gravityEnterTime       = Time.realtimeSinceStartup;
                _line.SetColors(GalvoTix.Game.gravityColor, Color.clear);
                if (!GalvoTix.Objectives.Objectives["spinner"][2].isCompleted)
                    _previousAngle          = GetYRotFromVec(OuterComet.transformInstance.position);
                _totalAngle             = 0.0f;
                break;
        }
    }
    
    public float GetYRotFromVec(Vector3 targetObjectPosition)
    {
        // Atan2 returns -pi to pi, so the result lies in 0 to 360 degrees. A target straight along
        // +z from the planet gives Atan2(0, negative) = pi and an angle of 0; a target along -z
        // gives 180.
        float _fAngle = Mathf.Atan2(
            _transform.position.x - targetObjectPosition.x,
            _transform.position.z - targetObjectPosition.z) / Mathf.PI * -180 + 180;
        if (_fAngle < 0)
            _fAngle *= -1;
        return _fAngle;
    }
    
    private void OnTriggerStay(Collider c)
    {
        if (!GalvoTix.instance.IsLoading && GalvoTix.instance.CurrentState == GalvoTix.States.Playing)
        {
            switch (c.tag)
            {
                case "Asteroid":
                    Pull(c.transform, 0.025f);
                    break;
                case "Meteor":
                    Pull(c.transform, 0.8f);
                    break;
                case "Player":
                    if (!GalvoTix.Perk.HeadStart.IsActive)
                    {
                        _lineTargetTransform = c.transform;
                        
                        // Draining applies only once an enter time is set and the delay has
                        // passed. Each physics step lowers the pull by half the step time, about
                        // 0.5 per second of contact.
                        if (_gravityEnterTime > 0.0f && Time.realtimeSinceStartup - _gravityEnterTime > GalvoTix.Game.planetLooseGravityDelay)
                        {
                            if (_currentPullStrenght > GalvoTix.Game.planetMinimumGravity)
                            {
                                _currentPullStrenght    -= Time.deltaTime / 2.0f;
                                // The blend value is the drained fraction: with maximum 1, minimum
                                // 0.2 and current 0.6 it is 1 - 0.4/0.8 = 0.5.
                                _line.SetColors(MathS.ColorLerp(GalvoTix.Game.gravityColor, GalvoTix.Game.depletedColor, 1.0f - ((_currentPullStrenght - GalvoTix.Game.planetMinimumGravity) / (GalvoTix.Game.planetMaximumGravity - GalvoTix.Game.planetMinimumGravity))), Color.clear);
                            }
                            else if (_currentPullStrenght < GalvoTix.Game.planetMinimumGravity)
                            {
                                _currentPullStrenght    = GalvoTix.Game.planetMinimumGravity;
                            }
                            
                            Pull(_lineTargetTransform, _currentPullStrenght);
                        }
                        else
                        {
                            // Before draining starts, the pull jitters randomly between 0.2 below
                            // the current strength and the current strength.
                            Pull(_lineTargetTransform, Random.Range(_currentPullStrenght - 0.2f, _currentPullStrenght));
                        }
                        
                        if (!GalvoTix.Objectives.Objectives["spinner"][2].isCompleted)
                        {
                            _currentAngle = GetYRotFromVec(OuterComet.transformInstance.position);
                            // Each step adds at most 5 degrees, so a jump across the 0/360 seam,
                            // such as 359 to 1, counts as 5 instead of 358.
                            _totalAngle += Mathf.Clamp(Mathf.Abs(_previousAngle - _currentAngle), 0, 5f);
                            _previousAngle = _currentAngle;
                            GalvoTix.Objectives.TryCompleteObjective("spinner", _totalAngle, ObjectivesManager.ObjectiveType.Achievement);
                        }
                        _line.enabled = true;
                    }
                    break;
            }
        }
    }

    private void LateUpdate()
    {
        // Runs after physics so both ends use this frame's positions, each lowered by 0.1 on y.
        // The target transform is set in OnTriggerStay before the line is first enabled.
        if (_line.enabled)
            _line.SetPosition(new Vector3(_transform.position.x, _transform.position.y - 0.1f, _transform.position.z), 
                              new Vector3(_lineTargetTransform.position.x, _lineTargetTransform.position.y - 0.1f, _lineTargetTransform.position.z));
    }
    
    
    private void OnTriggerExit(Collider c)
    {
        switch (c.tag)
        {
            case "Player":
                _line.enabled           = false;
                break;
        }
    }
    #endregion
}
