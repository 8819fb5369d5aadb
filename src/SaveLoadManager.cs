/*
 * Writes game state from the GalvoTix managers into SecurePlayerPrefs and reads it back, grouped
 * by Scope. Save runs as a coroutine: it waits until ThreadManager reports no running thread,
 * writes the chosen scope, waits again and then calls the stored callback. Load runs at once for
 * each scope passed. Composite scopes call the smaller writers and readers, so All covers InGame,
 * which covers Objectives and Score. Loading Objectives also runs LoadTime, which updates the day
 * streak and writes the time and objectives straight back.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SaveLoadManager : MonoBehaviour
{
    /// <summary>
    /// Callback for the most recent Save, held in one field, so a later Save replaces it and any
    /// routine still waiting invokes the replacement.
    /// </summary>
    private Action _onSaveFinished;

    public enum Scope
    {
        All,
        InGame,
        Settings,
        Objectives,
        Score,
        Shop,
        Time,
        Social,
    }

    /// <summary>
    /// Clears every PlayerPrefs key, not only the ones written here.
    /// </summary>
    public void DebugReset()
    {
        PlayerPrefs.DeleteAll();
    }

    public void Save(Scope scope, Action onSaveFinished = null)
    {
        _onSaveFinished = onSaveFinished;
        StartCoroutine(SaveRoutine(scope));
    }

    private IEnumerator SaveRoutine(Scope scope)
    {
        // Waits frame by frame, so values are read only once ThreadManager reports no thread
        // running.
        while (GalvoTix.ThreadManager.IsAnyThreadRunning())
        {
            yield return null;
        }

        switch (scope)
        {
            case Scope.All:
                SaveAll();
                break;
            case Scope.InGame:
                SaveInGameVariables();
                break;
            case Scope.Settings:
                SaveSettings();
                break;
            case Scope.Objectives:
                SaveObjectives();
                break;
            case Scope.Score:
                SaveScore();
                break;
            case Scope.Time:
                SaveTime();
                break;
            case Scope.Shop:
                SaveShop();
                break;
            case Scope.Social:
                SaveSocial();
                break;
        }

        // Waits again under the same rule before the callback runs.
        while (GalvoTix.ThreadManager.IsAnyThreadRunning())
        {
            yield return null;
        }

        if (_onSaveFinished != null)
        {
            _onSaveFinished.Invoke();
        }
    }

    /// <summary>
    /// Objectives and Score come in through SaveInGameVariables and have no separate call here.
    /// </summary>
    private void SaveAll()
    {
        SaveSettings();
        SaveInGameVariables();
        SaveTime();
        SaveShop();
        SaveSocial();
    }

    private void SaveInGameVariables()
    {
        SaveObjectives();
        SaveScore();
    }

    private void SaveSocial()
    {
        // False values are written too, unlike the counters in SaveObjectives, so a stored true
        // can be replaced by false.
        SecurePlayerPrefs.SetBool("isFacebookLiked", GalvoTix.Social.FacebookHelper.IsPageLikedLocal);
        SecurePlayerPrefs.SetBool("googlePlus", GalvoTix.Social.GoogleHelper.IsLoggedInLocal);
        SecurePlayerPrefs.SetBool("facebook", GalvoTix.Social.FacebookHelper.IsLoggedInLocal);
        SecurePlayerPrefs.SetBool("twitter", GalvoTix.Social.TwitterHelper.IsLoggedInLocal);
        SecurePlayerPrefs.SetBool("isAppRated", GalvoTix.Social.isAppRated);
    }
    private void SaveSettings()
    {
        SecurePlayerPrefs.SetFloat("musicVolume", GalvoTix.Audio.MusicVolume);
        SecurePlayerPrefs.SetFloat("sfxVolume", GalvoTix.Audio.SFXVolume);
        SecurePlayerPrefs.SetFloat("sensivity", GalvoTix.Input.Sensivity);
        // Stored as the enum name, and LoadSettings turns it back with Enum.Parse.
        SecurePlayerPrefs.SetString("language", GalvoTix.Language.CurrentLanguage.ToString());
        SecurePlayerPrefs.SetBool("tutorial", GalvoTix.Tutorial.IsEnabled);
        SecurePlayerPrefs.SetBool("isTutorialCompleted", GalvoTix.Tutorial.isTutorialCompleted);
        SecurePlayerPrefs.SetBool("isAdsEnabled", GalvoTix.AdManager.isAdsEnabled);
        SecurePlayerPrefs.SetBool("isSpecialPlanetSeen", GalvoTix.Tutorial.isSpecialPlanetCompleted);
        SecurePlayerPrefs.SetBool("isAsteroidFieldSeen", GalvoTix.Tutorial.IsAsteroidFieldCompleted);
        SecurePlayerPrefs.SetBool("isInvunurabilityCompleted", GalvoTix.Tutorial.isInvunurabilityCompleted);
        SecurePlayerPrefs.SetBool("isShockWaveCompleted", GalvoTix.Tutorial.isShockWaveCompleted);
        SecurePlayerPrefs.SetBool("isNoHurryCompleted", GalvoTix.Tutorial.isNoHurryCompleted);
        SecurePlayerPrefs.SetBool("isMeteorSeen", GalvoTix.Tutorial.isMeteorCompleted);
        SecurePlayerPrefs.SetBool("isPerkCollectCompleted", GalvoTix.Tutorial.isPerkCollectCompleted);
        // Read back by LoadSettings with Enum.Parse, which defaults to "Normal" when the key is
        // absent.
        SecurePlayerPrefs.SetString("camera", GalvoTix.CameraManager.CameraMode);
        SecurePlayerPrefs.SetString("isVirgin", false);
    }

    private void SaveShop()
    {

        // A level of 0 writes nothing, so a key already stored keeps its earlier value, while
        // LoadShop reads every key back.
        foreach (KeyValuePair<string, ShopManager.LeveledItem> pair in GalvoTix.Shop.leveledItems)
        {
            if (pair.Value.Level != 0)
            {
                SecurePlayerPrefs.SetInt(pair.Key, pair.Value.Level);
            }
        }

        // Only bought items are written, and always as true.
        foreach (KeyValuePair<string, ShopManager.PermamentItem> pair in GalvoTix.Shop.customizationItems)
        {
            if (pair.Value.isBought)
            {
                SecurePlayerPrefs.SetBool(pair.Key, true);
            }
        }

        SecurePlayerPrefs.SetEnum("cometStyle", GalvoTix.Customize.SelectionComet);
        SecurePlayerPrefs.SetEnum("tailStyle", GalvoTix.Customize.SelectionTail);
        SecurePlayerPrefs.SetEnum("themePack", GalvoTix.Customize.CurrentThemePack);

        // Saving also pushes the shop levels into the perk objects, and these four keys must be
        // present in leveledItems because the indexer is used without a check.
        GalvoTix.Perk.Magneto.Level = GalvoTix.Shop.leveledItems["magnet"].Level;
        GalvoTix.Perk.Rage.Level = GalvoTix.Shop.leveledItems["rage"].Level;
        GalvoTix.Perk.ThickGlacier.Level = GalvoTix.Shop.leveledItems["thickGlacier"].Level;
        GalvoTix.Perk.ResourceSatelite.Level = GalvoTix.Shop.leveledItems["resourceSatelite"].Level;
    }

    private void SaveObjectives()
    {
        // Each completed secret is stored under its group key followed by its index, for example
        // group "A" with index 2 gives "A2", and unfinished ones write nothing.
        foreach (KeyValuePair<string, List<ObjectivesManager.Objective>> pair in GalvoTix.Objectives.Secrets)
        {
            for (var i = 0; i < pair.Value.Count; i++)
            {
                if (pair.Value[i].isCompleted)
                {
                    SecurePlayerPrefs.SetBool(pair.Key + i, true);
                }
            }
        }

        // Each counter below, except the day streak, is written only when non-zero. The same rule
        // applies to the score values in SaveScore.
        if (GalvoTix.Objectives.PlanetsDestroyed != 0)
        {
            SecurePlayerPrefs.SetInt("planetsDestroyed", GalvoTix.Objectives.PlanetsDestroyed);
        }

        if (GalvoTix.Objectives.PlanetsPlundered != 0)
        {
            SecurePlayerPrefs.SetInt("planetsPlundered", GalvoTix.Objectives.PlanetsPlundered);
        }

        if (GalvoTix.Objectives.PlanetsShielded != 0)
        {
            SecurePlayerPrefs.SetInt("planetsShielded", GalvoTix.Objectives.PlanetsShielded);
        }

        if (GalvoTix.Objectives.MeteorsDestroyed != 0)
        {
            SecurePlayerPrefs.SetInt("meteorsDestroyed", GalvoTix.Objectives.MeteorsDestroyed);
        }

        if (GalvoTix.Objectives.MoonsCollected != 0)
        {
            SecurePlayerPrefs.SetInt("moonsCollected", GalvoTix.Objectives.MoonsCollected);
        }

        if (GalvoTix.Objectives.AsteroidFieldsCleaned != 0)
        {
            SecurePlayerPrefs.SetInt("asteroidFieldsCleaned", GalvoTix.Objectives.AsteroidFieldsCleaned);
        }

        // Written even when zero, so a reset streak replaces the stored one.
        SecurePlayerPrefs.SetInt("sequentDays", GalvoTix.Objectives.SequentDays);

        if (GalvoTix.Objectives.DeathCount != 0)
        {
            SecurePlayerPrefs.SetInt("dieMyDarling", GalvoTix.Objectives.DeathCount);
        }

    }

    private void SaveScore()
    {
        if (GalvoTix.Score.HighDistance != 0)
        {
            // The (int) casts drop any fraction, so for example 123.9 is stored as 123.
            SecurePlayerPrefs.SetInt("highDistance", (int)GalvoTix.Score.HighDistance);
        }
        if (GalvoTix.Score.HighScore != 0)
        {
            SecurePlayerPrefs.SetInt("highScore", (int)GalvoTix.Score.HighScore);
        }
        if (GalvoTix.Score.GlobalResources != 0)
        {
            SecurePlayerPrefs.SetInt("resources", GalvoTix.Score.GlobalResources);
        }
        if (GalvoTix.Score.globalScore != 0)
        {
            SecurePlayerPrefs.SetInt("score", (int)GalvoTix.Score.globalScore);
        }
        if (GalvoTix.Combo.GlobalHighestComboLevel != 0)
        {
            SecurePlayerPrefs.SetInt("highestCombo", GalvoTix.Combo.GlobalHighestComboLevel);
        }
        if (GalvoTix.Score.GlobalDistance != 0)
        {
            // Kept as a float, unlike the other score values.
            SecurePlayerPrefs.SetFloat("distance", GalvoTix.Score.GlobalDistance);
        }
        if (GalvoTix.Score.AvaibleTotalResourcesActual != 0)
        {
            SecurePlayerPrefs.SetInt("availableResources", GalvoTix.Score.AvaibleTotalResourcesActual);
        }
    }

    private void SaveTime()
    {
        // Uses the long date pattern "D" of the current culture, which has no time of day, and
        // LoadTime parses it back with the same culture.
        SecurePlayerPrefs.SetString("lastRun", DateTime.Now.ToString("D"));
    }

    public void Load(params Scope[] scope)
    {
        // Scopes run in the order given, an empty call loads nothing, and a repeated scope loads
        // again.
        for (var i = 0; i < scope.Length; i++)
        {
            switch (scope[i])
            {
                case Scope.All:
                    LoadAll();
                    break;
                case Scope.InGame:
                    LoadInGameVariables();
                    break;
                case Scope.Settings:
                    LoadSettings();
                    break;
                case Scope.Objectives:
                    LoadObjectives();
                    break;
                case Scope.Score:
                    LoadScore();
                    break;
                case Scope.Time:
                    LoadTime();
                    break;
                case Scope.Shop:
                    LoadShop();
                    break;
                case Scope.Social:
                    LoadSocial();
                    break;
            }
        }
    }

    private void LoadSocial()
    {
        GalvoTix.Social.GoogleHelper.IsLoggedInLocal = SecurePlayerPrefs.GetBool("googlePlus");
        GalvoTix.Social.FacebookHelper.IsLoggedInLocal = SecurePlayerPrefs.GetBool("facebook");
        GalvoTix.Social.TwitterHelper.IsLoggedInLocal = SecurePlayerPrefs.GetBool("twitter");
        GalvoTix.Social.FacebookHelper.IsPageLikedLocal = SecurePlayerPrefs.GetBool("isFacebookLiked");
        GalvoTix.Social.isAppRated = SecurePlayerPrefs.GetBool("isAppRated");
    }

    private void LoadShop()
    {
        foreach (KeyValuePair<string, ShopManager.LeveledItem> pair in GalvoTix.Shop.leveledItems)
        {
            // Every leveled item and customization item is read, whether or not a value was ever
            // written for its key.
            pair.Value.Level = SecurePlayerPrefs.GetInt(pair.Key);
        }

        foreach (KeyValuePair<string, ShopManager.PermamentItem> pair in GalvoTix.Shop.customizationItems)
        {
            pair.Value.isBought = SecurePlayerPrefs.GetBool(pair.Key);
        }

        // Each style falls back to its classic variant when no value is stored.
        GalvoTix.Customize.SelectionComet = SecurePlayerPrefs.GetEnum<CustomizationManager.CometStyles>("cometStyle", CustomizationManager.CometStyles.cometClassic);
        GalvoTix.Customize.SelectionTail = SecurePlayerPrefs.GetEnum<CustomizationManager.TailStyles>("tailStyle", CustomizationManager.TailStyles.tailClassic);
        GalvoTix.Customize.CurrentThemePack = SecurePlayerPrefs.GetEnum<CustomizationManager.ThemePack>("themePack", CustomizationManager.ThemePack.themeClassic);
    }

    private void LoadAll()
    {
        // Time is not listed here because it is loaded through LoadObjectives inside
        // LoadInGameVariables.
        LoadSettings();
        LoadInGameVariables();
        LoadShop();
        LoadSocial();
    }

    private void LoadInGameVariables()
    {
        LoadObjectives();
        LoadScore();
    }

    private void LoadSettings()
    {
        // Enum.Parse throws on a stored name that is not a GameCameraMode member.
        GalvoTix.CameraManager.CameraMode = (CameraManager.GameCameraMode)Enum.Parse(typeof(CameraManager.GameCameraMode), SecurePlayerPrefs.GetString("camera", "Normal"));
        // A null result marks a language never chosen, and one is then picked from the device
        // setting. For example, a German system gives "DE", and any language not listed gives
        // "EN".
        var lang = SecurePlayerPrefs.GetString("language", null);
        if (lang == null)
        {
            switch (Application.systemLanguage.ToString())
            {
                case "Turkish":
                    lang = "TR";
                    break;
                case "Spanish":
                    lang = "ES";
                    break;
                case "Italian":
                    lang = "IT";
                    break;
                case "German":
                    lang = "DE";
                    break;
                default:
                    lang = "EN";
                    break;
            }
        }
        // The code, whether stored or derived, must match a LanguageManager.Languages member name
        // or Enum.Parse throws.
        GalvoTix.Language.CurrentLanguage = (LanguageManager.Languages)Enum.Parse(typeof(LanguageManager.Languages), lang);

        GalvoTix.Tutorial.IsEnabled = SecurePlayerPrefs.GetBool("tutorial", true);
        GalvoTix.Tutorial.isTutorialCompleted = SecurePlayerPrefs.GetBool("isTutorialCompleted");
        // The tutorial and ads default to on when nothing is stored, and the tutorial steps
        // default to not completed.
        GalvoTix.AdManager.isAdsEnabled = SecurePlayerPrefs.GetBool("isAdsEnabled", true);
        GalvoTix.Tutorial.isSpecialPlanetCompleted = SecurePlayerPrefs.GetBool("isSpecialPlanetSeen");
        GalvoTix.Tutorial.IsAsteroidFieldCompleted = SecurePlayerPrefs.GetBool("isAsteroidFieldSeen");
        GalvoTix.Tutorial.isInvunurabilityCompleted = SecurePlayerPrefs.GetBool("isInvunurabilityCompleted");
        GalvoTix.Tutorial.isShockWaveCompleted = SecurePlayerPrefs.GetBool("isShockWaveCompleted");
        GalvoTix.Tutorial.isNoHurryCompleted = SecurePlayerPrefs.GetBool("isNoHurryCompleted");
        GalvoTix.Tutorial.isMeteorCompleted = SecurePlayerPrefs.GetBool("isMeteorSeen", false);
        GalvoTix.Tutorial.isPerkCollectCompleted = SecurePlayerPrefs.GetBool("isPerkCollectCompleted");

        // On a first start the volumes default to 1 and the sensitivity to 0.075.
        GalvoTix.Audio.SFXVolume = SecurePlayerPrefs.GetFloat("sfxVolume", 1);
        GalvoTix.Audio.MusicVolume = SecurePlayerPrefs.GetFloat("musicVolume", 1);
        GalvoTix.Input.Sensivity = SecurePlayerPrefs.GetFloat("sensivity", 0.075f);
        GalvoTix.Game.isVirgin = SecurePlayerPrefs.GetBool("isVirgin", true);
    }

    private void LoadObjectives()
    {
        foreach (KeyValuePair<string, List<ObjectivesManager.Objective>> pair in GalvoTix.Objectives.Secrets)
        {
            for (var i = 0; i < pair.Value.Count; i++)
            {
                // Completion is looked up by each objective's Name, in both Secrets and
                // Objectives.
                pair.Value[i].isCompleted = SecurePlayerPrefs.GetBool(pair.Value[i].Name);
                if (pair.Value[i].isCompleted)
                {
                    // completedAchievements is only added to here and never reset, so each load
                    // adds the completed count again.
                    GalvoTix.Objectives.completedAchievements++;
                }
            }
        }

        foreach (KeyValuePair<string, List<ObjectivesManager.Objective>> pair in GalvoTix.Objectives.Objectives)
        {
            for (var i = 0; i < pair.Value.Count; i++)
            {
                pair.Value[i].isCompleted = SecurePlayerPrefs.GetBool(pair.Value[i].Name);
                if (pair.Value[i].isCompleted)
                {
                    GalvoTix.Objectives.completedAchievements++;
                }
            }
        }

        GalvoTix.Objectives.PlanetsDestroyed = SecurePlayerPrefs.GetInt("planetsDestroyed");
        GalvoTix.Objectives.PlanetsPlundered = SecurePlayerPrefs.GetInt("planetsPlundered");
        GalvoTix.Objectives.PlanetsShielded = SecurePlayerPrefs.GetInt("planetsShielded");
        GalvoTix.Objectives.MeteorsDestroyed = SecurePlayerPrefs.GetInt("meteorsDestroyed");
        GalvoTix.Objectives.MoonsCollected = SecurePlayerPrefs.GetInt("moonsCollected");
        GalvoTix.Objectives.AsteroidFieldsCleaned = SecurePlayerPrefs.GetInt("asteroidFieldsCleaned");

        // Runs after the counters are read, so the SaveObjectives call inside LoadTime writes back
        // the values just loaded.
        LoadTime();
    }

    private void LoadScore()
    {
        GalvoTix.Score.HighScore = SecurePlayerPrefs.GetFloat("highScore");
        GalvoTix.Score.HighDistance = SecurePlayerPrefs.GetFloat("highDistance");
        GalvoTix.Score.GlobalResources = SecurePlayerPrefs.GetInt("resources");
        // Goes through DepositResources rather than setting the value directly.
        GalvoTix.Score.DepositResources(SecurePlayerPrefs.GetInt("availableResources"));
        GalvoTix.Score.globalScore = SecurePlayerPrefs.GetFloat("score");
        GalvoTix.Score.GlobalDistance = SecurePlayerPrefs.GetFloat("distance");
        GalvoTix.Combo.GlobalHighestComboLevel = SecurePlayerPrefs.GetInt("highestCombo");
    }

    private void LoadTime()
    {
        // Read first so that the streak update below starts from the stored count.
        GalvoTix.Objectives.SequentDays = SecurePlayerPrefs.GetInt("sequentDays", 0);
        DateTime lastRun;
        // "lastRun" is stored with the long date format "D", which has no time of day, so it
        // parses back as midnight of that day. When the key is absent, the default is today's
        // date, giving a delta under one day and the stored streak, 0 on a first start.
        if (!DateTime.TryParse(SecurePlayerPrefs.GetString("lastRun", DateTime.Now.ToString("D")), out lastRun))
        {
            // A date that cannot be parsed resets the streak and stores today as the last run.
            GalvoTix.Objectives.SequentDays = 0;
            lastRun = DateTime.Now;
            SaveTime();
        }

        // Measured from midnight of the last run's day. Example: last run yesterday at 23:00, now
        // 10:00 today, gives 1.42 days and the streak goes up. Two calendar days later gives 2.0
        // or more and the streak resets. A second run on the same day keeps it, because the delta
        // is under 1.
        var deltaDays = (float)DateTime.Now.Subtract(lastRun).TotalDays;

        if (deltaDays >= 1 && deltaDays < 2)
        {
            GalvoTix.Objectives.SequentDays++;
        }
        else if (deltaDays >= 2)
        {
            GalvoTix.Objectives.SequentDays = 0;
        }

        lastRun = DateTime.Now;

        // Stores today so the next start measures from it, then writes the updated streak at once.
        SaveTime();
        SaveObjectives();
    }
}
