/*
 * Sets up a rich planet by loading its trigger field with the rich score, bonus and resource
 * values from the game settings, and a throw cooldown running from 0.15 down to 0.025 seconds.
 */
using UnityEngine;

public class RichPlanet : GenericPlanet
{
    protected override void OnAwake()
    {
        base.OnAwake();
        TriggerField.bonusScorePerAchivement                = GalvoTix.Game.richBonusPerAchievement;
        TriggerField.initialScore                           = GalvoTix.Game.richInitialScore;
        TriggerField.resourceSeed                           = GalvoTix.Game.richResourceCount;
        TriggerField.resourceCooldownInitial                = 0.15f;
        TriggerField.resourceCooldownMinimum                = 0.025f;
    }

    protected override void OnDisable()
    {
        base.OnDisable();
    }
}
