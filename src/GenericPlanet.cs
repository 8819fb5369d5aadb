/*
 * Adds resource scattering and extra scoring to the base planet. When it is destroyed while
 * recently held during play, an active Rage perk scatters part of the trigger field's remaining
 * resources, unless the player caused the hit, and at higher levels banks the field's leftover
 * score. Both scatter methods draw a ResourceBomb from the pool.
 */
using UnityEngine;

public class GenericPlanet : Planet {

  /////////////////////////////////
  // Required variables
  /////////////////////////////////

  // Private trigger field
  protected TriggerField _scoreField;
  
  /////////////////////////////////
  // Unity Internal
  /////////////////////////////////
  
  // Reset all child components
  protected override void OnAwake() {
    _scoreField = _transform.FindChild("Trigger Field").GetComponent<TriggerField>();
    // Base.OnAwake, always call this
    base.OnAwake();
    
    // Runs after base.OnAwake has filled the TriggerField property, copying the game's
    // generic-planet tuning onto it.
    TriggerField.bonusScorePerAchivement = GalvoTix.Game.genericBonusPerAchievement;
    TriggerField.initialScore = GalvoTix.Game.genericInitialScore;
    TriggerField.resourceSeed = GalvoTix.Game.genericResourceCount;
  }

  public void ScatterResourcesByLeft(float resourcePercentage) {
    ScatterResources resources = GalvoTix.Pool.GetObjectForName("ResourceBomb", false, _transform.position, Quaternion.identity,
      null).GetComponent<ScatterResources>();
    // Removes ceil(ResourceLeft × percentage) from the field and scatters what TakeResources
    // returns; with 7 left at 0.5, 4 are taken.
    resources.Scatter(_scoreField.TakeResources(Mathf.CeilToInt(_scoreField.ResourceLeft * resourcePercentage)), _scoreField.resourceType);
  }
  
  public void ScatterResourcesBySeed(float resourcePercentage) {
    _scoreField.TakeResources(Mathf.CeilToInt(_scoreField.ResourceLeft * resourcePercentage));
    ScatterResources resources = GalvoTix.Pool.GetObjectForName("ResourceBomb", false, _transform.position, Quaternion.identity,
      null).GetComponent<ScatterResources>();
    // The scattered count comes from resourceSeed, truncated, not from what was taken; a seed of
    // 10 at 0.25 scatters 2.
    resources.Scatter((int)(_scoreField.resourceSeed*resourcePercentage), _scoreField.resourceType);
  }

  public override void Destruct() {
    if (IsHeldRecently && GalvoTix.instance.CurrentState == GalvoTix.States.Playing) {
      GalvoTix.Objectives.PlanetsDestroyed++;
      if (_killer.Equals("Asteroid")) {
        GalvoTix.Objectives.TryCompleteObjective("psychoKiller", 1f, 0, ObjectivesManager.ObjectiveType.Achievement);
      }
      if (GalvoTix.Perk.Rage.IsActive && !_killer.Equals("Player")) {
        ScatterResourcesByLeft(GalvoTix.Perk.Rage.Effect);
        // Lvl 4+ convert left score into real score
        if (GalvoTix.Perk.Rage.Level > 3 && TriggerField.ScoreLeft > 0f) {
          GalvoTix.Score.AddScore(TriggerField.ScoreLeft);
          GalvoTix.GUI.InGameHud.SpawnInGameText(_transform.position, TriggerField.ScoreLeft.ToString("#"), 
            new string[] { "FadeOut" });
        }
      }
      if (_rageComboFactor > 0) {
        GalvoTix.Combo.IncreaseCombo(_rageComboFactor);
      }
    }
    // The effect and the recycling happen for every destruction, held or not.
    GalvoTix.Effect.SpawnEffect(_transform.position, explosionPrefab, false, explosionIsTag, true);
    GalvoTix.Pool.Recycle(gameObject);
  }

  protected override void OnEnable() {
    // Cleared before base setup so Destruct's _killer.Equals sees an empty string when no
    // collision has happened since the planet was re-enabled.
    _killer = string.Empty;
    base.OnEnable();
  }
}
