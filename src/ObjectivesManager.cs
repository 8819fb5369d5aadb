/*
 * Keeps a registry of tiered objectives, each tier holding a threshold and a prize, in two
 * dictionaries keyed by a string: one for achievements and one for secrets. Awake fills both, and
 * must run before any counter property or TryCompleteObjective is used, since the dictionaries are
 * null until then. Counter properties store a new value and pass it to TryCompleteObjective. That
 * method compares the value with each tier's Condition and sends every tier that meets it to
 * CompleteObjective. CompleteObjective marks the tier done once, then pays the prize, saves a
 * flag, reports the unlock and queues a popup. Shopper works out shop-based tiers itself and uses
 * the overload that checks a single level.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

/// <summary>
/// Expected to sit on a Unity GameObject so that Awake builds the registry. It relies on the static
/// GalvoTix services for game state, score, social, analytics, popups and translation.
/// </summary>
public class ObjectivesManager : MonoBehaviour
{
    /// <summary>
    /// Receives only tiers completed while the game state is Playing; other states complete tiers
    /// without adding them here. Nothing here removes entries.
    /// </summary>
    public List<Objective> achievements = new List<Objective>();
    /// <summary>
    /// Not changed by the code here; CompleteObjective only reads it and passes it to the analytics
    /// event.
    /// </summary>
    public int completedAchievements;

    /// <summary>
    /// Maps a key such as "meteor" to its tiers in the order Awake added them. A tier's position in
    /// the list is the index that the level-based overload and IsObjectiveCompleted look up.
    /// </summary>
    private Dictionary<string, List<Objective>> _objectives;
    /// <summary>
    /// Same layout as _objectives, but for tiers registered as ObjectiveType.Secret. A key can
    /// exist here and in _objectives independently.
    /// </summary>
    private Dictionary<string, List<Objective>> _secrets;
    
    /// <summary>
    /// Returns the live dictionary rather than a copy, so callers that change it change the
    /// registry itself.
    /// </summary>
    public Dictionary<string, List<Objective>> Objectives
    { 
        get { return _objectives; }
    }

    public Dictionary<string, List<Objective>> Secrets
    { 
        get { return _secrets; }
    }


    #region Achievements Values
    /// <summary>
    /// Backing stores for the counter properties below. Writing a field directly skips the
    /// completion check that its property setter runs.
    /// </summary>
    private int _indecisive;
    private int _planetsPlundered;
    private int _asteroidFieldsCleaned;
    private int _moonsCollected;
    private int _perksCollected;
    private int _planetsDestroyed;
    private int _meteorsDestroyed;
    private int _planetsShielded;
    private float _sessionTime;
    private int _sequentDays;

    /// <summary>
    /// Unlike the guarded counters further down, these four values, and the three properties above
    /// them, have no InitialLoading check, so a set during loading can already complete tiers.
    /// </summary>
    private int _closeCallMeteor;
    private int _nearMissPlanet;
    private int _nearMissMeteor;
    private int _deathCount;

    #endregion

    #region Public Getters and Setters

    /// <summary>
    /// Reads every leveled shop item and counts two things: items above level 0, and items at
    /// exactly level 5. It passes a fixed value of 1 with an explicit tier index, and all shopper
    /// tiers have Condition 1. The level-based overload it calls skips the tutorial check.
    /// </summary>
    public void Shopper()
    {
        int fullLevel = 0;
        int gotAnyLevel = 0;
        foreach (KeyValuePair<string, ShopManager.LeveledItem> leveledItem in GalvoTix.Shop.leveledItems)
        {
            if (leveledItem.Value.Level > 0)
            {
                gotAnyLevel += 1;
                if (leveledItem.Value.Level == 5)
                {
                    fullLevel += 1;
                }
            }
        }

        // Returns with no completion when no item has been bought at all.
        if(gotAnyLevel>0){
            // Tier 0 requires exactly one item at level 5, and tier 2 requires every item at level
            // 5. Because of the else, a shop with a single item that reaches level 5 gets tier 0
            // and not tier 2. Example: with four items at levels 5, 5, 0 and 3, fullLevel is 2, so
            // neither branch fires.
            if(fullLevel == 1)
                TryCompleteObjective("shopper", 1, 0);
            else if (fullLevel == GalvoTix.Shop.leveledItems.Count)
                TryCompleteObjective("shopper", 1, 2);

            // Tier 1 requires every item to be above level 0. Example: four items at levels 1, 2,
            // 5 and 3 give gotAnyLevel 4, which equals Count, so tier 1 completes.
            if(gotAnyLevel == GalvoTix.Shop.leveledItems.Count)
                TryCompleteObjective("shopper", 1, 1);
        }
            
       

    }


    /// <summary>
    /// Evaluates all dieMyDarling tiers on every set. Setting it to 30 completes the 10 and 25
    /// tiers, and leaves the 50 tier open.
    /// </summary>
    public int DeathCount
    {
        get { return _deathCount; }
        set
        {
            _deathCount = value;
            TryCompleteObjective("dieMyDarling", _deathCount);
        }
    }

    /// <summary>
    /// Checked as a secret, so nothing completes until youFoundIt tier 0 is completed. The only
    /// tier needs a value of at least 5.
    /// </summary>
    public int Indecisive
    {
        get { return _indecisive; }
        set
        {
            _indecisive = value;
            TryCompleteObjective("indecisive", _indecisive, ObjectiveType.Secret);
        }
    }

    /// <summary>
    /// Tiers need 2, 3, 4 and 5. Setting 3 completes repeat0 and repeat1 in one call.
    /// </summary>
    public int SequentDays
    {
        get { return _sequentDays; }
        set
        {
            _sequentDays = value;
            TryCompleteObjective("repeat", value);
        }
    }

    /// <summary>
    /// Setting 25 completes nearMissPlanet tiers 0 and 1; tier 2 needs 50.
    /// </summary>
    public int NearMissPlanet
    {
        get { return _nearMissPlanet; }
        set
        {
            _nearMissPlanet = value;
            TryCompleteObjective("nearMissPlanet", value);
        }
    }

    /// <summary>
    /// Thresholds are 5, 25 and 50, and every tier at or below the new value completes on the same
    /// set.
    /// </summary>
    public int NearMissMeteor
    {
        get { return _nearMissMeteor; }
        set
        {
            _nearMissMeteor = value;
            TryCompleteObjective("nearMissMeteor", value);
        }
    }

    /// <summary>
    /// Feeds the key "meteorCloseCall", which differs from the property name. Thresholds are 5, 25
    /// and 50.
    /// </summary>
    public int CloseCallMeteor
    {
        get { return _closeCallMeteor; }
        set
        {
            _closeCallMeteor = value;
            TryCompleteObjective("meteorCloseCall", value);
        }
    }

    /// <summary>
    /// Reads GalvoTix.instance on every set, so that singleton must exist before this property is
    /// written.
    /// </summary>
    public int PlanetsShielded
    {
        get { return _planetsShielded; }
        set
        {
            _planetsShielded = value;

            // During InitialLoading the value is stored but no tier is evaluated, so no prize,
            // popup or unlock is produced. A later set outside that state re-checks against the
            // full stored value.
            if (GalvoTix.instance.CurrentState == GalvoTix.States.InitialLoading)
                return;

            TryCompleteObjective("shield", value);
        }
    }

    /// <summary>
    /// Same InitialLoading guard as PlanetsShielded. A value of 400 completes meteor0 (100) and
    /// meteor1 (300).
    /// </summary>
    public int MeteorsDestroyed
    {
        get { return _meteorsDestroyed; }
        set
        {
            _meteorsDestroyed = value;

            if (GalvoTix.instance.CurrentState == GalvoTix.States.InitialLoading)
                return;

            TryCompleteObjective("meteor", value);
        }
    }

    /// <summary>
    /// Same InitialLoading guard; feeds the "collector" key, with thresholds 50, 100 and 350.
    /// </summary>
    public int MoonsCollected
    {
        get { return _moonsCollected; }
        set
        {
            _moonsCollected = value;

            if (GalvoTix.instance.CurrentState == GalvoTix.States.InitialLoading)
                return;

            TryCompleteObjective("collector", value);
        }
    }

    /// <summary>
    /// Same InitialLoading guard; feeds "collectPerk", with thresholds 75, 150 and 350.
    /// </summary>
    public int PerksCollected
    {
        get { return _perksCollected; }
        set
        {
            _perksCollected = value;

            if (GalvoTix.instance.CurrentState == GalvoTix.States.InitialLoading)
                return;

            TryCompleteObjective("collectPerk", value);
        }
    }

    /// <summary>
    /// Same InitialLoading guard; feeds "smasher", with thresholds 100, 250 and 750.
    /// </summary>
    public int PlanetsDestroyed
    {
        get { return _planetsDestroyed; }
        set
        {
            _planetsDestroyed = value;

            if (GalvoTix.instance.CurrentState == GalvoTix.States.InitialLoading)
                return;

            TryCompleteObjective("smasher", value);
        }
    }

    /// <summary>
    /// Same InitialLoading guard; feeds "cleaner", with thresholds 25, 100 and 250.
    /// </summary>
    public int AsteroidFieldsCleaned
    {
        get { return _asteroidFieldsCleaned; }
        set
        {
            _asteroidFieldsCleaned = value;

            if (GalvoTix.instance.CurrentState == GalvoTix.States.InitialLoading)
                return;

            TryCompleteObjective("cleaner", value);
        }
    }

    /// <summary>
    /// Same InitialLoading guard; feeds "plunder", with thresholds 100, 300 and 500.
    /// </summary>
    public int PlanetsPlundered
    {
        get { return _planetsPlundered; }
        set
        {
            _planetsPlundered = value;

            if (GalvoTix.instance.CurrentState == GalvoTix.States.InitialLoading)
                return;

            TryCompleteObjective("plunder", value);
        }
    }


    #endregion


    #region Objective Class

    /// <summary>
    /// One tier of an objective. Condition is the minimum value that completes it, compared with
    /// &lt;=. Prize is deposited once on completion. Name doubles as the saved-flag key and the
    /// base for the description key.
    /// </summary>
    public class Objective
    {
        private int _level;
        private string _name;
        private string _googleId;
        private string _translationKey;
        /// <summary>
        /// Stored as a float, so the counters' int values and the large score thresholds such as
        /// 1000000000 are compared as floats.
        /// </summary>
        private float _condition;
        private int _prize;
        private bool _containsFormattedText;
        /// <summary>
        /// Starts false for every tier built in Awake. Only CompleteObjective sets it, and it stays
        /// true after that.
        /// </summary>
        public bool isCompleted = false;

        /// <summary>
        /// Leaves _translationKey unset; DescriptionKey builds it on first read.
        /// </summary>
        public Objective(int prize, float condition, string name, string googleId, int level,
            bool containsFormattedText = false)
        {
            _prize = prize;
            _condition = condition;
            _name = name;
            _level = level;
            _containsFormattedText = containsFormattedText;
            _googleId = googleId;
        }

        public int Level { get { return _level; } }
        public string Name { get { return _name; } }

        public string GoogleID { get { return _googleId; } }

        /// <summary>
        /// Computes the key once and caches it. With formatted text, the last character of the name
        /// is dropped, so "spinner0" becomes "spinnerDesc" and all tiers of a key share one
        /// description. Without it, "time0" becomes "time0Desc". A formatted tier with an empty
        /// name would make Substring throw.
        /// </summary>
        public string DescriptionKey
        {
            get
            {
                if (string.IsNullOrEmpty(_translationKey))
                {
                    if (_containsFormattedText)
                    {
                        _translationKey = string.Format("{0}{1}", _name.Substring(0, _name.Length - 1), "Desc");
                    }
                    else
                    {
                        _translationKey = string.Format("{0}{1}", _name, "Desc");
                    }
                }

                return _translationKey;
            }
        }

        /// <summary>
        /// True for tiers whose description key drops the tier digit, as set by the constructor's
        /// last argument.
        /// </summary>
        public bool HasFormattedDescription
        {
            get { return _containsFormattedText; }
        }
        public float Condition { get { return _condition; } }
        public int Prize { get { return _prize; } }
    }

    #endregion

    /// <summary>
    /// Selects which dictionary an add, check or lookup uses. Secret also brings the youFoundIt
    /// gate in the general TryCompleteObjective overload.
    /// </summary>
    public enum ObjectiveType { Achievement = 0, Secret = 1 }

    #region Default Awake methods

    /// <summary>
    /// Rebuilds both dictionaries from scratch. Within each key, the order of AddObjective calls
    /// sets the list index, so tiers must be added in ascending level order for the level argument
    /// to match its index.
    /// </summary>
    void Awake()
    {
        // Replacing the dictionaries discards any tier state from an earlier Awake, including
        // isCompleted flags.
        _objectives = new Dictionary<string, List<Objective>>();
        _secrets = new Dictionary<string, List<Objective>>();

        #region Loading Achievements

        #region Score
        /// <summary>
        /// Spinner
        /// </summary>
        AddObjective("spinner", new Objective(50, 180f, "spinner0", "ACHIEVEMENT_ID_spinner0", 0, true), ObjectiveType.Achievement);
        // The spinner tiers are all formatted, so all three share the description key
        // "spinnerDesc".
        AddObjective("spinner", new Objective(100, 360f, "spinner1", "ACHIEVEMENT_ID_spinner1", 1, true), ObjectiveType.Achievement);
        AddObjective("spinner", new Objective(250, 720f, "spinner2", "ACHIEVEMENT_ID_spinner2", 2, true), ObjectiveType.Achievement);

        /// <summary>
        /// Explorer
        /// </summary>
        AddObjective("explorer", new Objective(100, 10000f, "explorer0", "ACHIEVEMENT_ID_explorer0", 0, true), ObjectiveType.Achievement);
        AddObjective("explorer", new Objective(250, 50000f, "explorer1", "ACHIEVEMENT_ID_explorer1", 1, true), ObjectiveType.Achievement);
        AddObjective("explorer", new Objective(1000, 100000f, "explorer2", "ACHIEVEMENT_ID_explorer2", 2, true), ObjectiveType.Achievement);

        /// <summary>
        /// Plunder
        /// </summary>
        AddObjective("plunder", new Objective(100, 100f, "plunder0", "ACHIEVEMENT_ID_plunder0", 0, true), ObjectiveType.Achievement);
        AddObjective("plunder", new Objective(500, 300f, "plunder1", "ACHIEVEMENT_ID_plunder1", 1, true), ObjectiveType.Achievement);
        AddObjective("plunder", new Objective(1000, 500f, "plunder2", "ACHIEVEMENT_ID_plunder2", 2, true), ObjectiveType.Achievement);

        /// <summary>
        /// Score
        /// </summary>
        AddObjective("score", new Objective(100, 500000f, "score0", "ACHIEVEMENT_ID_score0", 0, true), ObjectiveType.Achievement);
        AddObjective("score", new Objective(250, 2500000f, "score1", "ACHIEVEMENT_ID_score1", 1, true), ObjectiveType.Achievement);
        AddObjective("score", new Objective(500, 5000000f, "score2", "ACHIEVEMENT_ID_score2", 2, true), ObjectiveType.Achievement);
        AddObjective("score", new Objective(1000, 10000000f, "score3", "ACHIEVEMENT_ID_score3", 3, true), ObjectiveType.Achievement);

        /// <summary>
        /// Shopper
        /// </summary>
        AddObjective("shopper", new Objective(100, 1f, "shopper0", "ACHIEVEMENT_ID_shopper0", 0), ObjectiveType.Achievement);
        // All shopper tiers share Condition 1, because Shopper always passes 1 and chooses the
        // tier by index instead.
        AddObjective("shopper", new Objective(250, 1f, "shopper1", "ACHIEVEMENT_ID_shopper1", 1), ObjectiveType.Achievement);
        AddObjective("shopper", new Objective(500, 1f, "shopper2", "ACHIEVEMENT_ID_shopper2", 2), ObjectiveType.Achievement);

        /// <summary>
        /// Smasher
        /// </summary>
        AddObjective("smasher", new Objective(100, 100f, "smasher0", "ACHIEVEMENT_ID_smasher0", 0, true), ObjectiveType.Achievement);
        AddObjective("smasher", new Objective(250, 250f, "smasher1", "ACHIEVEMENT_ID_smasher1", 1, true), ObjectiveType.Achievement);
        AddObjective("smasher", new Objective(500, 750f, "smasher2", "ACHIEVEMENT_ID_smasher2", 2, true), ObjectiveType.Achievement);

        /// <summary>
        /// All in the Family
        /// </summary>
        AddObjective("collector", new Objective(100, 50f, "collector0", "ACHIEVEMENT_ID_collector0", 0, true), ObjectiveType.Achievement);
        AddObjective("collector", new Objective(250, 100f, "collector1", "ACHIEVEMENT_ID_collector1", 1, true), ObjectiveType.Achievement);
        AddObjective("collector", new Objective(500, 350f, "collector2", "ACHIEVEMENT_ID_collector2", 2, true), ObjectiveType.Achievement);

        /// <summary>
        /// Meow Meow
        /// </summary>
        AddObjective("meteor", new Objective(250, 100f, "meteor0", "ACHIEVEMENT_ID_meteor0", 0, true), ObjectiveType.Achievement);
        AddObjective("meteor", new Objective(500, 300f, "meteor1", "ACHIEVEMENT_ID_meteor1", 1, true), ObjectiveType.Achievement);
        AddObjective("meteor", new Objective(1000, 850f, "meteor2", "ACHIEVEMENT_ID_meteor2", 2, true), ObjectiveType.Achievement);

        /// <summary>
        /// Shield
        /// </summary>
        AddObjective("shield", new Objective(50, 5f, "shield0", "ACHIEVEMENT_ID_shield0", 0, true), ObjectiveType.Achievement);
        AddObjective("shield", new Objective(500, 30f, "shield1", "ACHIEVEMENT_ID_shield1", 1, true), ObjectiveType.Achievement);

        /// <summary>
        /// Repeat
        /// </summary>
        AddObjective("repeat", new Objective(250, 2f, "repeat0", "ACHIEVEMENT_ID_repeat0", 0, true), ObjectiveType.Achievement);
        AddObjective("repeat", new Objective(500, 3f, "repeat1", "ACHIEVEMENT_ID_repeat1", 1, true), ObjectiveType.Achievement);
        AddObjective("repeat", new Objective(1000, 4f, "repeat2", "ACHIEVEMENT_ID_repeat2", 2, true), ObjectiveType.Achievement);
        AddObjective("repeat", new Objective(1500, 5f, "repeat3", "ACHIEVEMENT_ID_repeat3", 3, true), ObjectiveType.Achievement);

        /// <summary>
        /// Time
        /// </summary>
        AddObjective("time", new Objective(1000, 1800f, "time0", "ACHIEVEMENT_ID_time0", 0, false), ObjectiveType.Achievement);
        // Time tiers pass false for formatted text, so each tier keeps its own description key,
        // such as "time1Desc".
        AddObjective("time", new Objective(2000, 3600f, "time1", "ACHIEVEMENT_ID_time1", 1, false), ObjectiveType.Achievement);

        /// <summary>
        /// Cleaner
        /// </summary>
        AddObjective("cleaner", new Objective(250, 25f, "cleaner0", "ACHIEVEMENT_ID_cleaner0", 0, true), ObjectiveType.Achievement);
        AddObjective("cleaner", new Objective(500, 100f, "cleaner1", "ACHIEVEMENT_ID_cleaner1", 1, true), ObjectiveType.Achievement);
        AddObjective("cleaner", new Objective(1000, 250f, "cleaner2", "ACHIEVEMENT_ID_cleaner2", 2, true), ObjectiveType.Achievement);

        /// <summary>
        /// PartyBoy
        /// </summary>
        AddObjective("partyBoy", new Objective(200, 1f, "partyBoy0", "ACHIEVEMENT_ID_partyBoy0", 0), ObjectiveType.Achievement);

        /// <summary>
        /// Fusionider
        /// </summary>
        AddObjective("fusionider", new Objective(1000, 1f, "fusionider0", "ACHIEVEMENT_ID_fusionider0", 0), ObjectiveType.Achievement);

        /// <summary>
        /// Apogee
        /// </summary>
        AddObjective("apogee", new Objective(50, 1f, "apogee0", "ACHIEVEMENT_ID_apogee0", 0), ObjectiveType.Achievement);

        /// <summary>
        /// Perigree
        /// </summary>
        AddObjective("perigree", new Objective(100, 1f, "perigree0", "ACHIEVEMENT_ID_perigree0", 0), ObjectiveType.Achievement);

        /// <summary>
        /// BigBangTheory
        /// </summary>
        AddObjective("bigBangTheory", new Objective(500, 1f, "bigBangTheory0", "ACHIEVEMENT_ID_bigBangTheory0", 0), ObjectiveType.Achievement);

        /// <summary>
        /// ComboLevel
        /// </summary>
        AddObjective("comboLevel", new Objective(250, 50f, "comboLevel0", "ACHIEVEMENT_ID_comboLevel0", 0), ObjectiveType.Achievement);
        // Tiers are listed in ascending threshold order, 50 to 200, like every multi-tier key
        // here. A single value therefore completes a prefix of the list.
        AddObjective("comboLevel", new Objective(500, 75f, "comboLevel1", "ACHIEVEMENT_ID_comboLevel1", 1), ObjectiveType.Achievement);
        AddObjective("comboLevel", new Objective(1000, 150f, "comboLevel2", "ACHIEVEMENT_ID_comboLevel2", 2), ObjectiveType.Achievement);
        AddObjective("comboLevel", new Objective(2000, 200f, "comboLevel3", "ACHIEVEMENT_ID_comboLevel3", 3), ObjectiveType.Achievement);

        /// <summary>
        /// MeteorCloseCall
        /// </summary>
        AddObjective("meteorCloseCall", new Objective(500, 5f, "meteorCloseCall0", "ACHIEVEMENT_ID_meteorCloseCall0", 0, true), ObjectiveType.Achievement);
        AddObjective("meteorCloseCall", new Objective(1500, 25f, "meteorCloseCall1", "ACHIEVEMENT_ID_meteorCloseCall1", 1, true), ObjectiveType.Achievement);
        AddObjective("meteorCloseCall", new Objective(2500, 50f, "meteorCloseCall2", "ACHIEVEMENT_ID_meteorCloseCall2", 2, true), ObjectiveType.Achievement);

        /// <summary>
        /// PsychoKiller
        /// </summary>
        AddObjective("psychoKiller", new Objective(250, 5f, "psychoKiller0", "ACHIEVEMENT_ID_psychoKiller0", 0), ObjectiveType.Achievement);
        AddObjective("psychoKiller", new Objective(500, 15f, "psychoKiller1", "ACHIEVEMENT_ID_psychoKiller1", 1), ObjectiveType.Achievement);

        /// <summary>
        /// ScoreRounder
        /// </summary>
        AddObjective("scoreRounder", new Objective(1000, 1f, "scoreRounder0", "ACHIEVEMENT_ID_scoreRounder0", 0), ObjectiveType.Achievement);

        /// <summary>
        /// NearMissPlanet
        /// </summary>
        AddObjective("nearMissPlanet", new Objective(250, 5f, "nearMissPlanet0", "ACHIEVEMENT_ID_nearMissPlanet0", 0, true), ObjectiveType.Achievement);
        AddObjective("nearMissPlanet", new Objective(500, 25f, "nearMissPlanet1", "ACHIEVEMENT_ID_nearMissPlanet1", 1, true), ObjectiveType.Achievement);
        AddObjective("nearMissPlanet", new Objective(1500, 50f, "nearMissPlanet2", "ACHIEVEMENT_ID_nearMissPlanet2", 2, true), ObjectiveType.Achievement);
        
        /// <summary>
        /// NearMissMeteor
        /// </summary>
        AddObjective("nearMissMeteor", new Objective(500, 5f, "nearMissMeteor0", "ACHIEVEMENT_ID_nearMissMeteor0", 0, true), ObjectiveType.Achievement);
        AddObjective("nearMissMeteor", new Objective(1000, 25f, "nearMissMeteor1", "ACHIEVEMENT_ID_nearMissMeteor1", 1, true), ObjectiveType.Achievement);
        AddObjective("nearMissMeteor", new Objective(2000, 50f, "nearMissMeteor2", "ACHIEVEMENT_ID_nearMissMeteor2", 2, true), ObjectiveType.Achievement);

        /// <summary>
        /// ExplorerLifeTime
        /// </summary>
        AddObjective("explorerLifeTime", new Objective(500, 500000f, "explorerLifeTime0", "ACHIEVEMENT_ID_explorerLifeTime0", 0, true), ObjectiveType.Achievement);
        AddObjective("explorerLifeTime", new Objective(1000, 5000000f, "explorerLifeTime1", "ACHIEVEMENT_ID_explorerLifeTime1", 1, true), ObjectiveType.Achievement);
        AddObjective("explorerLifeTime", new Objective(5000, 50000000f, "explorerLifeTime2", "ACHIEVEMENT_ID_explorerLifeTime2", 2, true), ObjectiveType.Achievement);

        /// <summary>
        /// ScoreLifeTime
        /// </summary>
        AddObjective("scoreLifeTime", new Objective(1000, 25000000f, "scoreLifeTime0", "ACHIEVEMENT_ID_scoreLifeTime0", 0, true), ObjectiveType.Achievement);
        AddObjective("scoreLifeTime", new Objective(2500, 250000000f, "scoreLifeTime1", "ACHIEVEMENT_ID_scoreLifeTime1", 1, true), ObjectiveType.Achievement);
        AddObjective("scoreLifeTime", new Objective(5000, 1000000000f, "scoreLifeTime2", "ACHIEVEMENT_ID_scoreLifeTime2", 2, true), ObjectiveType.Achievement);

        #endregion

        #region Secrets

        // Registered as a secret, so the Indecisive property can complete it only after youFoundIt
        // tier 0 is done.
        AddObjective("indecisive", new Objective(150, 5f, "indecisive0", "ACHIEVEMENT_ID_indecisive0", 0, false),
            ObjectiveType.Secret);

        AddObjective("stayWithUs", new Objective(150, 1f, "stayWithUs0", "ACHIEVEMENT_ID_stayWithUs0", 0, false),
            ObjectiveType.Secret);

        AddObjective("visitAbout", new Objective(150, 1f, "visitAbout0", "ACHIEVEMENT_ID_visitAbout0", 0, false),
            ObjectiveType.Secret);

        AddObjective("visitSettings", new Objective(150, 1f, "visitSettings0", "ACHIEVEMENT_ID_visitSettings0", 0, false),
            ObjectiveType.Secret);

        AddObjective("visitMarket", new Objective(150, 1f, "visitMarket0", "ACHIEVEMENT_ID_visitMarket0", 0, false),
            ObjectiveType.Secret);

        // The gate for the other secrets: the general TryCompleteObjective overload ignores them
        // until this tier is completed. It must stay registered, or checking any secret will
        // throw.
        AddObjective("youFoundIt", new Objective(150, 1f, "youFoundIt0", "ACHIEVEMENT_ID_youFoundIt0", 0, false),
            ObjectiveType.Secret);

        #endregion

        #region Social

        /// <summary>
        /// Connect Twitter
        /// </summary>
        AddObjective("connectTwitter", new Objective(500, 1f, "connectTwitter0", "ACHIEVEMENT_ID_connectTwitter0", 0), ObjectiveType.Achievement);

        /// <summary>
        /// Connect Facebook
        /// </summary>
        AddObjective("connectFacebook", new Objective(500, 1f, "connectFacebook0", "ACHIEVEMENT_ID_connectFacebook0", 0), ObjectiveType.Achievement);

        /// <summary>
        /// Connect Google
        /// </summary>
        AddObjective("connectGoogle", new Objective(500, 1f, "connectGoogle0", "ACHIEVEMENT_ID_connectGoogle0", 0), ObjectiveType.Achievement);

        /// <summary>
        /// Collect Perk Power
        /// </summary>
        AddObjective("collectPerk", new Objective(150, 75f, "collectPerk0", "ACHIEVEMENT_ID_collectPerk0", 0, true), ObjectiveType.Achievement);
        AddObjective("collectPerk", new Objective(350, 150f, "collectPerk1", "ACHIEVEMENT_ID_collectPerk1", 1, true), ObjectiveType.Achievement);
        AddObjective("collectPerk", new Objective(500, 350f, "collectPerk2", "ACHIEVEMENT_ID_collectPerk2", 2, true), ObjectiveType.Achievement);
        
        #endregion

        #region FluffyAssFlags

        /// <summary>
        /// CrackTheCode
        /// </summary>
        AddObjective("crackTheCode", new Objective(0, 1f, "crackTheCode0", "ACHIEVEMENT_ID_crackTheCode0", 0), ObjectiveType.Secret);

        /// <summary>
        /// The End
        /// </summary>
        AddObjective("theEnd", new Objective(2500, 1f, "theEnd0", "ACHIEVEMENT_ID_theEnd0", 0), ObjectiveType.Achievement);

        /// <summary>
        /// Die My Darling
        /// </summary>
        AddObjective("dieMyDarling", new Objective(100, 10f, "dieMyDarling0", "ACHIEVEMENT_ID_dieMyDarling0", 0, true), ObjectiveType.Achievement);
        AddObjective("dieMyDarling", new Objective(200, 25f, "dieMyDarling1", "ACHIEVEMENT_ID_dieMyDarling1", 1, true), ObjectiveType.Achievement);
        // The last tier; DeathCount must reach 50 to complete it.
        AddObjective("dieMyDarling", new Objective(300, 50f, "dieMyDarling2", "ACHIEVEMENT_ID_dieMyDarling2", 2, true), ObjectiveType.Achievement);

        #endregion

        #endregion
    }

    #endregion

    /// <summary>
    /// Add a Objective to the Dictionary of Objectives or Secrets.
    /// </summary>
    /// <param name="key"> Key of Objective / Secret </param>
    /// <param name="newObj"> Instance of the Objective / Secret </param>
    /// <param name="type"> Type of Objective </param>
    private void AddObjective(string key, Objective newObj, ObjectiveType type)
    {
        // Creates the list the first time a key appears and appends afterwards. Adding the same
        // key again appends a further tier and does not replace the existing ones.
        switch (type)
        {
            case ObjectiveType.Achievement:
                if (!_objectives.ContainsKey(key))
                {
                    _objectives.Add(key, new List<Objective>());
                }

                _objectives[key].Add(newObj);
                break;
            case ObjectiveType.Secret:
                if (!_secrets.ContainsKey(key))
                {
                    _secrets.Add(key, new List<Objective>());
                }

                _secrets[key].Add(newObj);

                break;
        }
    }

    /// <summary>
    /// Checks exactly one tier by list index and runs neither the tutorial check nor the youFoundIt
    /// gate. An unknown key throws KeyNotFoundException, and an index past the list throws
    /// ArgumentOutOfRangeException. Example: ("shopper", 1, 2) compares Condition 1 with 1 and
    /// completes shopper2.
    /// </summary>
    public void TryCompleteObjective(string objectiveKey, float currentValue, int level,
        ObjectiveType type = ObjectiveType.Achievement)
    {
        switch (type)
        {
            case ObjectiveType.Achievement:
                if (_objectives[objectiveKey][level].Condition <= currentValue)
                {
                    CompleteObjective(_objectives[objectiveKey][level], type);
                }

                break;

            case ObjectiveType.Secret:
                if (_secrets[objectiveKey][level].Condition <= currentValue)
                {
                    CompleteObjective(_secrets[objectiveKey][level], type);
                }

                break;
        }
    }

    /// <summary>
    /// Walks every tier of the key and does not stop at the first unmet one. Each tier whose
    /// Condition is at or below the value is completed, in list order, and tiers already done
    /// return early inside CompleteObjective. An unknown key throws KeyNotFoundException.
    /// </summary>
    public void TryCompleteObjective(string objectiveKey, float currentValue,
        ObjectiveType type = ObjectiveType.Achievement)
    {
        // While the initial tutorial is active, calls made in Playing, Ouroburos or Paused are
        // dropped, while other states still evaluate. Nothing re-runs a dropped check; only a
        // later call with a qualifying value completes the tier.
        if (GalvoTix.Tutorial.IsInitialTutorialActive)
        {
            if (GalvoTix.instance.CurrentState == GalvoTix.States.Playing ||
                GalvoTix.instance.CurrentState == GalvoTix.States.Ouroburos ||
                GalvoTix.instance.CurrentState == GalvoTix.States.Paused)
            {
                return;
            }
        }
        switch (type)
        {
            case ObjectiveType.Achievement:
                for (int i = 0; i < _objectives[objectiveKey].Count; i++)
                {
                    if (_objectives[objectiveKey][i].Condition <= currentValue)
                    {
                        CompleteObjective(_objectives[objectiveKey][i], type);
                    }
                }

                break;

            case ObjectiveType.Secret:
                // Skips any secret other than youFoundIt until youFoundIt tier 0 is completed.
                // youFoundIt itself is always evaluated, which is the only way to open the gate
                // through this overload.
                if (!objectiveKey.Equals("youFoundIt") && !_secrets["youFoundIt"][0].isCompleted)
                {
                    return;
                }

                for (int i = 0; i < _secrets[objectiveKey].Count; i++)
                {
                    if (_secrets[objectiveKey][i].Condition <= currentValue)
                    {
                        CompleteObjective(_secrets[objectiveKey][i], type);
                    }
                }

                break;
        }
    }


    /// <summary>
    /// Callback of when an achievement unlock request completes.
    /// </summary>
    /// <param name="rt"></param>
    private void OnAchievementUnlockCompleted(bool rt)
    {
    }


    /// <summary>
    /// Looks a tier up by list index in the dictionary chosen by type. An unknown key or index
    /// throws, as in the level-based TryCompleteObjective.
    /// </summary>
    public bool IsObjectiveCompleted(string objectiveKey, int level, ObjectiveType type = ObjectiveType.Achievement)
    {
        if (type == ObjectiveType.Secret)
        {
            return _secrets[objectiveKey][level].isCompleted;
        }

        return _objectives[objectiveKey][level].isCompleted;
    }

    /// <summary>
    /// Accepts any Objective instance, including one not in the registry. The type argument only
    /// labels the analytics event. Side effects run in a fixed order: prize, session list, saved
    /// flag, Google unlock, analytics, popup.
    /// </summary>
    public void CompleteObjective(Objective objective, ObjectiveType type)
    {
        // Makes repeat calls harmless: a tier already done yields no second prize, popup or
        // unlock.
        if (objective.isCompleted)
        {
            return;
        }

        // Set before the side effects, so a call that re-enters for the same tier during them
        // returns at the check above.
        objective.isCompleted = true;

        // Deposits the prize even when it is 0, as for crackTheCode.
        GalvoTix.Score.DepositResources(objective.Prize);

        if (GalvoTix.instance.CurrentState == GalvoTix.States.Playing)
        {
            achievements.Add(objective);
        }

        // Saved under the tier name, such as "meteor1". Reading it back into isCompleted is not
        // done in the code here.
        SecurePlayerPrefs.SetBool(objective.Name, true);

        // The unlock is sent only when the player is signed in at the moment of completion, and
        // nothing here re-sends it later.
        if (GalvoTix.Social.GoogleHelper.isAuthenticated)
        {
            GalvoTix.Social.GoogleHelper.UnlockAchievement(objective.GoogleID, OnAchievementUnlockCompleted);
        }

        GalvoTix.Flurry.ObjectiveCompletedEvent(objective.Name, type, objective.Prize, completedAchievements);

        // Queues the translated text for the tier. It runs in every game state, whether or not the
        // tier was added to achievements.
        GalvoTix.Popup.AddAchievementToQueue(GalvoTix.Language.GetTranslation(objective, false));
    }
}
