/*
 * Drives level progression from a fixed table of levels, each pairing a Theme with an ordered list
 * of Section spawn settings. While the game state is Playing, SlowUpdate runs every 0.25 seconds.
 * It compares GalvoTix.Score.TotalDistance against a running checkpoint target, steps to the next
 * section, level or theme, and hands the new section's numbers to GalvoTix.Spawn.ChangeParameters.
 * The same loop eases planet gravity and the speed multiplier as distance grows. GalvoTix.instance
 * must exist before Awake subscribes to its state changes, and Start calls Reset so the first
 * section's settings and checkpoint are in place before any SlowUpdate runs.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class LevelManager : MonoBehaviour
{
    /// <summary>
    /// None is only the starting value of _currentTheme; it lets the first real assignment in Awake
    /// count as a change and raise OnThemeChanged.
    /// </summary>
    public enum Theme
    {
        None = -1,
        Classic,
        Lava,
        Toxic,
        Electric
    }

    /// <summary>
    /// Immutable description of one level: a theme, how many times its sections repeat, the
    /// per-theme name strings and the sections played in order.
    /// </summary>
    public class Level
    {
        /// <summary>
        /// Number of passes through the sections before SlowUpdate moves to another level; never
        /// below 1 after construction.
        /// </summary>
        private int _loop;
        private Theme _theme;
        /// <summary>
        /// These four name strings are filled in only by the theme switch in the constructor and
        /// have no setters.
        /// </summary>
        private string _specialPlanet;
        private string _genericPlanet;
        private string _meteor;
        private string _asteroidField;
        /// <summary>
        /// The array from the params argument, kept as passed. Its order is the play order, and
        /// index 0 is what Reset starts from.
        /// </summary>
        private Section[] _subLevels;

        /// <summary>
        /// Sections can be passed inline as a params list, which is how every entry of the levels
        /// table is written.
        /// </summary>
        public Level(Theme theme, int loop, params Section[] subLevels)
        {
            // Clamps the loop count up to 1, so Level(theme, 0, …) or Level(theme, -3, …) still
            // plays its sections once. The countdown in SlowUpdate then reaches 0 after one pass.
            if (loop < 1)
                _loop = 1;
            else
                _loop = loop;

            // Picks the four name strings by theme. Theme.None matches no case, so for it all four
            // stay null.
            switch (theme)
            {
                case Theme.Classic:
                    _genericPlanet = "Classic.Generic";
                    _meteor = "Classic.Meteor";
                    _asteroidField = "Classic.Asteroid";
                    _specialPlanet = "Classic.Special";
                    break;
                case Theme.Lava:
                    _genericPlanet = "Lava.Generic";
                    _meteor = "Lava.Meteor";
                    _asteroidField = "Lava.Asteroid";
                    _specialPlanet = "Lava.Special"; 
                    break;
                case Theme.Toxic:
                    _genericPlanet = "Toxic.Generic";
                    _meteor = "Toxic.Meteor";
                    _asteroidField = "Toxic.Asteroid";
                    _specialPlanet = "Toxic.Special";
                    break;
                case Theme.Electric:
                    _genericPlanet = "Electric.Generic";
                    _meteor = "Electric.Meteor";
                    _asteroidField = "Electric.Asteroid";
                    _specialPlanet = "Electric.Special";
                    break;
            }

            _theme = theme;
            // Each Level keeps a reference to the array it was given rather than a copy;
            // LevelCount is its length.
            _subLevels = subLevels;
        }

        /// <summary>
        /// Read by Reset and by SlowUpdate when a level starts, to reload the remaining-pass
        /// counter _loop.
        /// </summary>
        public int LoopCount
        {
            get { return _loop; }
        }

        public string SpecialPlanet
        {
            get { return _specialPlanet; }
        }

        public string GenericPlanet
        {
            get { return _genericPlanet; }
        }

        public string Meteor
        {
            get { return _meteor; }
        }

        public string AsteroidField
        {
            get { return _asteroidField; }
        }

        public Section[] SubLevels
        {
            get { return _subLevels; }
        }

        /// <summary>
        /// No range check of its own; an index outside 0..LevelCount-1 makes the array access throw
        /// IndexOutOfRangeException.
        /// </summary>
        public Section GetSection(int index)
        {
            return _subLevels[index];
        }

        /// <summary>
        /// Number of sections, not levels. SlowUpdate compares _sectionOfLevel against it to detect
        /// the end of a pass and to set IsLastSection.
        /// </summary>
        public int LevelCount
        {
            get { return _subLevels.Length; }
        }

        public Theme Theme
        {
            get { return _theme; }
        }
    }

    /// <summary>
    /// One stretch of play. It holds the integer values for each kind of spawn, the spawn interval
    /// and cap, the random-direction flag, and the distance range until the next checkpoint. All
    /// values are fixed at construction.
    /// </summary>
    public class Section
    {
        private bool _randomDirections;
        private int _flaringBlackHole;
        private int _specialPlanet;
        private int _valuablePlanet;
        private int _genericPlanet;
        private int _lowValuePlanet;
        private int _midValuePlanet;
        private int _hiValuePlanet;
        private int _meteor;
        private int _asteroidField;
        private float _spawnInterval;
        private int _maximumSpawn;
        private int _checkPointMin;
        private int _checkPointMax;

        /// <summary>
        /// Parameter order differs from the order used by GalvoTix.Spawn.ChangeParameters: here
        /// asteroidField comes before meteor, while the calls in Reset and SlowUpdate pass Meteor
        /// before AsteroidField. The table rows follow this constructor's order, as their column
        /// comments show.
        /// </summary>
        public Section(int genericPlanet, int specialPlanet, int valuablePlanet,
                       int lowValuePlanet, int midValuePlanet, int highValuePlanet,
                       int asteroidField, int meteor, int flaringBlackHole,
                       int maximumSpawn, int checkPointMin, int checkPointMax,
                       bool randomDirections, float spawnInterval)
        {
            _genericPlanet = genericPlanet;
            _meteor = meteor;
            _asteroidField = asteroidField;
            _maximumSpawn = maximumSpawn;
            _checkPointMin = checkPointMin;
            _checkPointMax = checkPointMax;
            _randomDirections = randomDirections;
            _spawnInterval = spawnInterval;
            _hiValuePlanet = highValuePlanet;
            _midValuePlanet = midValuePlanet;
            _lowValuePlanet = lowValuePlanet;
            _valuablePlanet = valuablePlanet;
            _specialPlanet = specialPlanet;
            _flaringBlackHole = flaringBlackHole;
        }

        /// <summary>
        /// Returns the distance to add to the checkpoint target for this section. A new value is
        /// drawn on each call, so a section can yield a different length every time it is entered.
        /// </summary>
        public int CheckPoint()
        {
            // With min equal to max, that value is returned directly. Otherwise the int overload
            // of UnityEngine.Random.Range returns min up to max-1; for example 250 and 500 give
            // 250..499, never 500.
            return _checkPointMin == _checkPointMax ? _checkPointMin : UnityEngine.Random.Range(_checkPointMin, _checkPointMax);
        }

        public bool RandomDirections
        {
            get { return _randomDirections; }
        }

        public int FlaringBlackHole
        {
            get { return _flaringBlackHole; }
        }

        public int SpecialPlanet
        {
            get { return _specialPlanet; }
        }

        public int ValuablePlanet
        {
            get { return _valuablePlanet; }
        }

        public int GenericPlanet
        {
            get { return _genericPlanet; }
        }

        public int LowValuePlanet
        {
            get { return _lowValuePlanet; }
        }

        public int MidValuePlanet
        {
            get { return _midValuePlanet; }
        }

        public int HiValuePlanet
        {
            get { return _hiValuePlanet; }
        }

        public int Meteor
        {
            get { return _meteor; }
        }

        public int AsteroidField
        {
            get { return _asteroidField; }
        }

        /// <summary>
        /// Passed to GalvoTix.Spawn.ChangeParameters as-is; the table uses values from 0.1 up to
        /// about 1.03.
        /// </summary>
        public float SpawnInterval
        {
            get { return _spawnInterval; }
        }

        /// <summary>
        /// Passed on as the spawn cap for the section; the table uses 5, 8, 9 or 15.
        /// </summary>
        public int MaximumSpawn
        {
            get { return _maximumSpawn; }
        }

        /// <summary>
        /// Lower and upper bounds read by CheckPoint; the table rows keep min at or below max.
        /// </summary>
        public int CheckPointMin
        {
            get { return _checkPointMin; }
        }

        public int CheckPointMax
        {
            get { return _checkPointMax; }
        }
    }

    #region Events
    /// <summary>
    /// Raised by the CurrentTheme setter only when the theme value actually changes.
    /// </summary>
    public Action OnThemeChanged;
    /// <summary>
    /// Raised with the new total every time TotalLevelsPassed is assigned, including the reset to
    /// 0.
    /// </summary>
    public Action<int> OnLevelChanged;
    /// <summary>
    /// Raised with (level index, section index) only through the SectionOfLevel setter. Reset and
    /// SlowUpdate assign _sectionOfLevel directly, so those steps do not raise it.
    /// </summary>
    public Action<int, int> OnSectionChanged;
    #endregion

    #region Private Fields
    private int _totalLevelsPassed;
    /// <summary>
    /// True while SetCometSpeedOverTimeRoutine is ramping the multiplier; SlowUpdate then leaves
    /// _speedMultiplier alone so the two do not overwrite each other.
    /// </summary>
    private bool _manualSpeedUpdate;
    /// <summary>
    /// Becomes true after the levels have been played once in order; from then on SlowUpdate picks
    /// the next level at random.
    /// </summary>
    private bool _randomizeLevels = false;
    /// <summary>
    /// Recomputed each time SlowUpdate advances a section; Reset does not touch it.
    /// </summary>
    private bool _isLastSection;
    private float _speedMultiplier = 1f;
    /// <summary>
    /// Running, cumulative distance mark. Each checkpoint adds the next section's CheckPoint() on
    /// top of the previous target rather than starting again from the current distance.
    /// </summary>
    private float _currentCheckPointTarget;
    private int _indexOfLevel;
    private int _sectionOfLevel;
    /// <summary>
    /// Passes of the current level still to play, counted down in SlowUpdate and reloaded from
    /// LoopCount when a level starts.
    /// </summary>
    private int _loop = 1;
    private Theme _currentTheme = Theme.None;
    #endregion

    /// <summary>
    /// Eight levels, with themes Classic, Lava, Toxic and Electric in that order, twice over. They
    /// have 6, 8, 7, 10, 12, 12, 12 and 12 sections. Only the last entry repeats, with a loop count
    /// of 10. SlowUpdate walks the entries by index, so the order here is the first-run play order.
    /// </summary>
    public readonly Level[] levels = new Level[]
    {
        new Level(Theme.Classic, 1,
            //           genericPlanet, specialPlanet, valuablePlanet, lowValuePlanet, midValuePlanet, highValuePlanet, asteroidField, meteor, flaringBlackHole, maximumSpawn, checkPointMin, checkPointMax, randomDirections, spawnInterval
            new Section(35630,          0,             24375,           60000,          0,              0,               0,              0,     0,                5,            250,        250,             false,            1.03125f),
            new Section(33461,          0,             17471,           60000,          0,              0,               0,              9073,  0,                8,            250,        500,             false,            1.03125f),
            new Section(30708,          0,             21330,           60000,          0,              0,               0,              7977,  0,                9,            750,        750,             false,            0.8760417f),
            new Section(26539,          0,             24225,           60000,          0,              0,               0,              9251,  0,                15,           300,        500,             false,            0.6432292f),
            new Section(35460,          0,             14525,           60000,          0,              0,               0,              10020, 0,                15,           550,        750,             false,            0.6432292f),
            new Section(5,              6,             0,               60000,          0,              0,               2,              60000, 2,                15,           200,        400,             false,            0.3328125f)
        ),
        new Level(Theme.Lava, 1,
            //           genericPlanet, specialPlanet, valuablePlanet, lowValuePlanet, midValuePlanet, highValuePlanet, asteroidField, meteor, flaringBlackHole, maximumSpawn, checkPointMin, checkPointMax, randomDirections, spawnInterval
            new Section(21722,          9894,          22012,           44688,          15312,          0,               0,              6386,  1,                15,           500,        1000,            false,            0.565625f),
            new Section(23831,          12008,         24122,           44688,          15312,          0,               35,             19,    0,                15,           750,        1250,            false,            0.3328125f),
            new Section(18084,          6242,          18375,           44221,          15779,          0,               0,              17314, 0,                15,           1000,       1250,            false,            0.3328125f),
            new Section(15083,          15377,         15404,           44688,          15312,          0,               7013,           7128,  0,                15,           500,        750,             false,            0.3328125f),
            new Section(17730,          5899,          18016,           45000,          15000,          0,               1,              18369, 0,                15,           750,        1000,            false,            0.534375f),
            new Section(15,             0,             60000,           45000,          15000,          0,               0,              0,     0,                15,           100,        250,             false,            0.3328125f),
            new Section(14619,          9634,          12245,           20000,          20000,          20000,           22300,          3202,  0,                15,           500,        750,             false,            0.3328125f),
            new Section(4,              4,             4,               60000,          0,              0,               3,              60000, 0,                15,           400,        600,             false,            0.2239584f)

        ),
        new Level(Theme.Toxic, 1,
            //           genericPlanet, specialPlanet, valuablePlanet, lowValuePlanet, midValuePlanet, highValuePlanet, asteroidField, meteor, flaringBlackHole, maximumSpawn, checkPointMin, checkPointMax, randomDirections, spawnInterval
            new Section(20490,          8662,          20782,           29671,          15480,          14849,           4928,           5153,  0,                15,           1000,       1250,            false,            0.534375f),
            new Section(23717,          11893,         24008,           29055,          15320,          15625,           394,            3,     0,                15,           1500,       1750,            false,            0.2552083f),
            new Section(0,              54372,         0,               33744,          12812,          13444,           0,              0,     5643,             15,           100,        100,             false,            0.2552083f),
            new Section(15422,          3587,          15709,           27171,          16267,          16562,           21548,          3749,  0,                15,           1500,       2000,            false,            0.2552083f),
            new Section(50624,          0,             0,               60000,          0,              0,               0,              0,     9381,             15,           100,        100,             false,            0.2552084f),
            new Section(10683,          0,             10970,           27171,          16267,          16562,           16801,          21561, 0,                15,           1500,       2000,            false,            0.2552083f),
            new Section(0,              0,             1889,            60000,          0,              0,               0,              58126, 0,                15,           400,        600,             false,            0.1f)
        ),
        new Level(Theme.Electric, 1,
            //           genericPlanet, specialPlanet, valuablePlanet, lowValuePlanet, midValuePlanet, highValuePlanet, asteroidField, meteor, flaringBlackHole, maximumSpawn, checkPointMin, checkPointMax, randomDirections, spawnInterval
            new Section(20490,          8662,          20782,           20149,          22039,          17812,           4928,           5153,  0,                15,           1500,       1800,            false,            0.3015625f),
            new Section(23717,          11893,         24008,           17648,          23290,          19062,           394,            3,     0,                15,           1000,       1250,            false,            0.1f),
            new Section(0,              48934,         0,               12025,          24538,          23437,           0,              0,     11081,            15,           100,        100,             false,            0.1f),
            new Section(11656,          4504,          11944,           16088,          16100,          27812,           21285,          10626, 0,                15,           1500,       1750,            false,            0.1f),
            new Section(52187,          0,             0,               8276,           13912,          37812,           0,              0,     7818,             15,           100,        100,             false,            0.1f),
            new Section(13547,          1707,          13840,           3274,           21414,          35312,           9120,           21801, 0,                15,           1750,       2250,            false,            0.1f),
            new Section(50937,          0,             0,               8276,           13912,          37812,           0,              0,     9068,             15,           100,        100,             false,            0.1f),
            new Section(0,              4580,          14227,           0,              13125,          46875,           21164,          20044, 0,                15,           1000,       1100,            false,            0.1f),
            new Section(10000,          10000,         10000,           0,              26872,          33128,           10000,          10000, 12000,            5,            250,        500,             false,            1f),
            new Section(0,              3125,          0,               4995,           20630,          34375,           0,              56890, 0,                15,           600,        800,             false,            0.1f)
        ),


        new Level(Theme.Classic, 1,
            //           genericPlanet, specialPlanet, valuablePlanet, lowValuePlanet, midValuePlanet, highValuePlanet, asteroidField, meteor, flaringBlackHole, maximumSpawn, checkPointMin, checkPointMax, randomDirections, spawnInterval
            new Section(20490,          8662,          20782,           20149,          22039,          17812,           4928,           5153,  0,                15,           1500,       1800,            false,            0.3015625f),
            new Section(23717,          11893,         24008,           17648,          23290,          19062,           394,            3,     0,                15,           1000,       1250,            false,            0.1f),
            new Section(0,              48934,         0,               12025,          24538,          23437,           0,              0,     11081,            15,           100,        100,             false,            0.1f),
            new Section(0,              4580,          14227,           0,              13125,          46875,           21164,          20044, 0,                15,           1000,       1100,            false,            0.1f),
            new Section(52187,          0,             0,               8276,           13912,          37812,           0,              0,     7818,             15,           100,        100,             false,            0.1f),
            new Section(11656,          4504,          11944,           16088,          16100,          27812,           21285,          10626, 0,                15,           1500,       1750,            false,            0.1f),
            new Section(0,              4580,          14227,           0,              13125,          46875,           21164,          20044, 0,                15,           1000,       1100,            false,            0.1f),
            new Section(13547,          1707,          13840,           3274,           21414,          35312,           9120,           21801, 0,                15,           1750,       2250,            false,            0.1f),
            new Section(50937,          0,             0,               8276,           13912,          37812,           0,              0,     9068,             15,           100,        100,             false,            0.1f),
            new Section(0,              4580,          14227,           0,              13125,          46875,           21164,          20044, 0,                15,           1000,       1100,            false,            0.1f),
            new Section(10000,          10000,         10000,           0,              26872,          33128,           10000,          10000, 12000,            5,            250,        500,             false,            1f),
            new Section(0,              3125,          0,               4995,           20630,          34375,           0,              56890, 0,                15,           600,        800,             false,            0.1f)
        ),
        new Level(Theme.Lava, 1,
            //           genericPlanet, specialPlanet, valuablePlanet, lowValuePlanet, midValuePlanet, highValuePlanet, asteroidField, meteor, flaringBlackHole, maximumSpawn, checkPointMin, checkPointMax, randomDirections, spawnInterval
            new Section(20490,          8662,          20782,           20149,          22039,          17812,           4928,           5153,  0,                15,           1500,       1800,            false,            0.3015625f),
            new Section(23717,          11893,         24008,           17648,          23290,          19062,           394,            3,     0,                15,           1000,       1250,            false,            0.1f),
            new Section(0,              48934,         0,               12025,          24538,          23437,           0,              0,     11081,            15,           100,        100,             false,            0.1f),
            new Section(0,              4580,          14227,           0,              13125,          46875,           21164,          20044, 0,                15,           1000,       1100,            false,            0.1f),
            new Section(52187,          0,             0,               8276,           13912,          37812,           0,              0,     7818,             15,           100,        100,             false,            0.1f),
            new Section(11656,          4504,          11944,           16088,          16100,          27812,           21285,          10626, 0,                15,           1500,       1750,            false,            0.1f),
            new Section(0,              4580,          14227,           0,              13125,          46875,           21164,          20044, 0,                15,           1000,       1100,            false,            0.1f),
            new Section(13547,          1707,          13840,           3274,           21414,          35312,           9120,           21801, 0,                15,           1750,       2250,            false,            0.1f),
            new Section(50937,          0,             0,               8276,           13912,          37812,           0,              0,     9068,             15,           100,        100,             false,            0.1f),
            new Section(0,              4580,          14227,           0,              13125,          46875,           21164,          20044, 0,                15,           1000,       1100,            false,            0.1f),
            new Section(10000,          10000,         10000,           0,              26872,          33128,           10000,          10000, 12000,            5,            250,        500,             false,            1f),
            new Section(0,              3125,          0,               4995,           20630,          34375,           0,              56890, 0,                15,           600,        800,             false,            0.1f)
        ),
        new Level(Theme.Toxic, 1,
            //           genericPlanet, specialPlanet, valuablePlanet, lowValuePlanet, midValuePlanet, highValuePlanet, asteroidField, meteor, flaringBlackHole, maximumSpawn, checkPointMin, checkPointMax, randomDirections, spawnInterval
            new Section(20490,          8662,          20782,           20149,          22039,          17812,           4928,           5153,  0,                15,           1500,       1800,            false,            0.3015625f),
            new Section(23717,          11893,         24008,           17648,          23290,          19062,           394,            3,     0,                15,           1000,       1250,            false,            0.1f),
            new Section(0,              48934,         0,               12025,          24538,          23437,           0,              0,     11081,            15,           100,        100,             false,            0.1f),
            new Section(0,              4580,          14227,           0,              13125,          46875,           21164,          20044, 0,                15,           1000,       1100,            false,            0.1f),
            new Section(52187,          0,             0,               8276,           13912,          37812,           0,              0,     7818,             15,           100,        100,             false,            0.1f),
            new Section(11656,          4504,          11944,           16088,          16100,          27812,           21285,          10626, 0,                15,           1500,       1750,            false,            0.1f),
            new Section(0,              4580,          14227,           0,              13125,          46875,           21164,          20044, 0,                15,           1000,       1100,            false,            0.1f),
            new Section(13547,          1707,          13840,           3274,           21414,          35312,           9120,           21801, 0,                15,           1750,       2250,            false,            0.1f),
            new Section(50937,          0,             0,               8276,           13912,          37812,           0,              0,     9068,             15,           100,        100,             false,            0.1f),
            new Section(0,              4580,          14227,           0,              13125,          46875,           21164,          20044, 0,                15,           1000,       1100,            false,            0.1f),
            new Section(10000,          10000,         10000,           0,              26872,          33128,           10000,          10000, 12000,            5,            250,        500,             false,            1f),
            new Section(0,              3125,          0,               4995,           20630,          34375,           0,              56890, 0,                15,           600,        800,             false,            0.1f)
        ),
        new Level(Theme.Electric, 10,
            //           genericPlanet, specialPlanet, valuablePlanet, lowValuePlanet, midValuePlanet, highValuePlanet, asteroidField, meteor, flaringBlackHole, maximumSpawn, checkPointMin, checkPointMax, randomDirections, spawnInterval
            new Section(20490,          8662,          20782,           20149,          22039,          17812,           4928,           5153,  0,                15,           1500,       1800,            false,            0.3015625f),
            new Section(23717,          11893,         24008,           17648,          23290,          19062,           394,            3,     0,                15,           1000,       1250,            false,            0.1f),
            new Section(0,              48934,         0,               12025,          24538,          23437,           0,              0,     11081,            15,           100,        100,             false,            0.1f),
            new Section(0,              4580,          14227,           0,              13125,          46875,           21164,          20044, 0,                15,           1000,       1100,            false,            0.1f),
            new Section(52187,          0,             0,               8276,           13912,          37812,           0,              0,     7818,             15,           100,        100,             false,            0.1f),
            new Section(11656,          4504,          11944,           16088,          16100,          27812,           21285,          10626, 0,                15,           1500,       1750,            false,            0.1f),
            new Section(0,              4580,          14227,           0,              13125,          46875,           21164,          20044, 0,                15,           1000,       1100,            false,            0.1f),
            new Section(13547,          1707,          13840,           3274,           21414,          35312,           9120,           21801, 0,                15,           1750,       2250,            false,            0.1f),
            new Section(50937,          0,             0,               8276,           13912,          37812,           0,              0,     9068,             15,           100,        100,             false,            0.1f),
            new Section(0,              4580,          14227,           0,              13125,          46875,           21164,          20044, 0,                15,           1000,       1100,            false,            0.1f),
            new Section(10000,          10000,         10000,           0,              26872,          33128,           10000,          10000, 12000,            5,            250,        500,             false,            1f),
            new Section(0,              3125,          0,               4995,           20630,          34375,           0,              56890, 0,                15,           600,        800,             false,            0.1f)
        )
    };

    /// <summary>
    /// Count of level passes completed since the last Reset. Each finished loop of a level adds
    /// one, so the last level's 10 loops add ten.
    /// </summary>
    public int TotalLevelsPassed
    {
        get { return _totalLevelsPassed; }
        // All writes go through this setter so the end-of-game check and OnLevelChanged fire;
        // SlowUpdate uses the property with ++ for that reason.
        protected set
        {
            _totalLevelsPassed = value;
            // Fires only when the count becomes exactly 4 and the "theEnd" achievement is not yet
            // completed. Later counts such as 5 never trigger it, and a completed achievement
            // suppresses it.
            if(_totalLevelsPassed == 4 && !GalvoTix.Objectives.IsObjectiveCompleted("theEnd", 0, ObjectivesManager.ObjectiveType.Achievement))
            {
                // Loads the prefab from a Resources path, spawns a copy at the origin and enables
                // its TheEnd component. The local variable only holds the loaded asset and then
                // the spawned copy.
                GameObject theEnd = Resources.Load("Prefabs/The End/[]TheEnd", typeof(GameObject)) as GameObject;
                theEnd = Instantiate(theEnd, Vector3.zero, Quaternion.identity) as GameObject;
                theEnd.GetComponent<TheEnd>().enabled = true;
                theEnd = null;
            }
            // Raised after the end check, so listeners see the new total whether or not the prefab
            // was spawned.
            if (OnLevelChanged != null)
                OnLevelChanged(_totalLevelsPassed);
        }
    }

    public float SpeedMultiplier
    {
        get { return _speedMultiplier; }
    }

    /// <summary>
    /// Looks up by _indexOfLevel with no range check, so an out-of-range index set through
    /// IndexOfLevel throws here.
    /// </summary>
    public Level CurrentLevel
    {
        get { return levels[_indexOfLevel]; }
    }

    /// <summary>
    /// Same lookup as CurrentLevel, then GetSection with _sectionOfLevel; both indexes must be
    /// valid.
    /// </summary>
    public Section CurrentSection
    {
        get { return levels[_indexOfLevel].GetSection(_sectionOfLevel); }
    }

    public Theme CurrentTheme
    {
        get { return _currentTheme; }
        // Setting the same theme again stores it but raises nothing, so OnThemeChanged listeners
        // run only on a real change.
        set
        {
            if (value != _currentTheme)
            {
                _currentTheme = value;
                
                if (OnThemeChanged != null)
                    OnThemeChanged();
            }
            else
                _currentTheme = value;
        }
    }

    /// <summary>
    /// True while the section just entered is the final one of the current level's pass. It turns
    /// false again when the pass wraps to section 0.
    /// </summary>
    public bool IsLastSection
    {
        get { return _isLastSection; }
    }

    /// <summary>
    /// Unchecked public setter that raises no event; SlowUpdate and Reset also write _indexOfLevel
    /// directly.
    /// </summary>
    public int IndexOfLevel
    {
        get { return _indexOfLevel; }
        set { _indexOfLevel = value; }
    }

    public int SectionOfLevel
    {
        get { return _sectionOfLevel; }
        // Only this setter raises OnSectionChanged; direct writes to _sectionOfLevel elsewhere
        // bypass it.
        protected set
        {
            _sectionOfLevel = value;
            if (OnSectionChanged != null)
                OnSectionChanged(_indexOfLevel, _sectionOfLevel);
        }
    }

    /// <summary>
    /// Starts SlowUpdate on entering Playing and cancels it on every other state, so checkpoint and
    /// speed logic runs only during play.
    /// </summary>
    private void GalvoTix_OnStateChanged()
    {
        switch (GalvoTix.instance.CurrentState)
        {
            // Restarting only stops the loop; the level state is kept until something calls Reset.
            case GalvoTix.States.Restarting:
                    CancelInvoke("SlowUpdate");
                break;
            case GalvoTix.States.Playing:
                // Gravity goes back to its 0.8 starting value on entering Playing, except when
                // coming from Countdown, in which case the current value is kept.
                if (GalvoTix.instance.PreviousState != GalvoTix.States.Countdown)
                    GalvoTix.Game.planetMaximumGravity = 0.8f;
                // First call right away, then every 0.25 seconds, until one of the CancelInvoke
                // calls here or in OnDisable stops it.
                InvokeRepeating("SlowUpdate", 0, 0.25f);
                break;
            // OneShot resets all level progress and then stops the loop.
            case GalvoTix.States.OneShot:
                    Reset();
                    CancelInvoke("SlowUpdate");
                break;
            default:
                CancelInvoke("SlowUpdate");
                break;
        }
    }

    private void Awake()
    {
        // Needs GalvoTix.instance to exist before this Awake; otherwise this throws
        // NullReferenceException. No matching unsubscribe appears here.
        GalvoTix.instance.OnStateChanged += GalvoTix_OnStateChanged;
        // Moves the theme from None to Classic, which raises OnThemeChanged once for any listener
        // already attached.
        this.CurrentTheme = Theme.Classic;
    }

    private void Start()
    {
        // Runs after every Awake, so level 0 section 0 settings and the first checkpoint are set
        // before play begins.
        this.Reset();
    }

    private void OnDisable()
    {
        // Stops the repeating call so SlowUpdate does not run while this component is disabled.
        CancelInvoke("SlowUpdate");
    }

    /// <summary>
    /// Puts progress back to level 0, section 0 and the first loop. It then pushes that section's
    /// spawn settings. Speed goes back to 1, and random level order is switched off again.
    /// </summary>
    public void Reset()
    {
        _manualSpeedUpdate = false;
        _randomizeLevels = false;
        _speedMultiplier = 1f;
        // Uses the property, so OnLevelChanged(0) is raised; the end check cannot fire for 0.
        TotalLevelsPassed = 0;
        _indexOfLevel = 0;
        _sectionOfLevel = 0;

        Section section = this.levels[_indexOfLevel].GetSection(_sectionOfLevel);
        // Starts the cumulative target fresh from the first section's CheckPoint; for level 0
        // section 0 both bounds are 250, so the first target is exactly 250.
        _currentCheckPointTarget = section.CheckPoint();
        _loop = levels[_indexOfLevel].LoopCount;
        // Raises OnThemeChanged only if the theme was not already Classic, the theme of level 0.
        CurrentTheme = this.levels[_indexOfLevel].Theme;
        // Same argument order as in SlowUpdate, with Meteor before AsteroidField.
        GalvoTix.Spawn.ChangeParameters(section.GenericPlanet, section.SpecialPlanet, section.ValuablePlanet,
                                    section.LowValuePlanet, section.MidValuePlanet, section.HiValuePlanet,
                                    section.Meteor, section.AsteroidField, section.FlaringBlackHole, 
                                    section.SpawnInterval, section.MaximumSpawn, section.RandomDirections);
    }

    /// <summary>
    /// Sets the multiplier at once. Zero is accepted, and only negative values throw. With
    /// boostComet the OuterComet instance recalculates its speed straight away.
    /// </summary>
    public void SetGameSpeed(float speed, bool boostComet = false)
    {
        if (speed < 0)
            throw new ArgumentOutOfRangeException("Time.timescale", speed, "What the fuck are you doing! Timescale is out of this world!");
        else
            _speedMultiplier = speed;

        // OuterComet.instance is used without a null check, so boostComet requires that instance
        // to exist.
        if(boostComet)
            OuterComet.instance.CalculateSpeed();
    }

    /// <summary>
    /// Moves the multiplier to the target speed over 20 frames instead of at once; negative targets
    /// throw before anything changes.
    /// </summary>
    public void SetGameSpeedOverTime(float speed)
    {
        if (speed < 0)
            throw new ArgumentOutOfRangeException("Time.timescale", speed, "What the fuck are you doing! Timescale is out of this world!");
        else
            StartCoroutine(SetCometSpeedOverTimeRoutine(speed - _speedMultiplier));
    }

    /// <summary>
    /// The argument is the change still needed, not the target. For example, from 1.0 to 2.0 the
    /// routine receives 1.0 and adds 0.05 on each of 20 frames. Float rounding can leave the end
    /// value slightly off the target.
    /// </summary>
    IEnumerator SetCometSpeedOverTimeRoutine(float speed)
    {
        // Blocks the distance-based speed curve in SlowUpdate for the length of the ramp.
        _manualSpeedUpdate = true;
        int targetLoop = 20, currentLoop = 0;
        float pointsPerUpdate = speed / targetLoop;
        // One step per frame via yield return null, so the ramp lasts 20 frames regardless of
        // frame time.
        while (targetLoop != currentLoop)
        {
            _speedMultiplier += pointsPerUpdate;
            currentLoop++;
            yield return null;
        }
        // Hands control of the multiplier back to SlowUpdate, which may overwrite it on its next
        // call if its distance conditions hold.
        _manualSpeedUpdate = false;
        
    }

    /// <summary>
    /// Called every 0.25 seconds while Playing. It ramps gravity, sets speed from distance and
    /// advances at most one section per call. If distance jumps past several targets, the later
    /// ones are reached on the following calls.
    /// </summary>
    private void SlowUpdate()
    {
        // Nothing changes while the first tutorial is active: no gravity ramp, no speed change and
        // no checkpoints.
        if (GalvoTix.Tutorial.IsInitialTutorialActive)
            return;

        // Once gravity reaches 1 this block stops running, so the ramp happens once per run, until
        // Playing without a prior Countdown resets it to 0.8.
        if (GalvoTix.Game.planetMaximumGravity < 1)
        {
            // Computed from total distance with EZAnimation.linear using 0.8, 0.2 and 8000.
            GalvoTix.Game.planetMaximumGravity = EZAnimation.linear(GalvoTix.Score.TotalDistance, 0.8f, 0.2f, 8000);

            // Caps the ramp at 1, which also ends it through the check above.
            if (GalvoTix.Game.planetMaximumGravity > 1)
                GalvoTix.Game.planetMaximumGravity = 1;
        }

        if (GalvoTix.instance.CurrentState == GalvoTix.States.Playing)
        {
            // A manual ramp or an active HeadStart perk keeps the multiplier as it is.
            if (!_manualSpeedUpdate && !GalvoTix.Perk.HeadStart.IsActive)
            {
                // The distance curve applies from level 0 section 3 onward, or on any later level.
                // Before that, the multiplier stays at whatever Reset or SetGameSpeed left.
                if (this._indexOfLevel > 0 || (_indexOfLevel == 0 && _sectionOfLevel >= 3))
                {
                    // Past a distance of 100000 the multiplier is no longer recomputed and keeps
                    // its last value.
                    if (GalvoTix.Score.TotalDistance < 100000)
                        _speedMultiplier = EZAnimation.sinusIn(GalvoTix.Score.TotalDistance, 1, 1, 50000);
                }
            }

            // Strictly greater, so reaching the target exactly does not yet advance.
            if (GalvoTix.Score.TotalDistance > _currentCheckPointTarget)
            {
                _sectionOfLevel++;
                // Example: level 0 has 6 sections, so moving into index 5 sets it true. Moving to
                // index 6 sets it false, and the pass then wraps to 0 below.
                _isLastSection = _sectionOfLevel == this.levels[_indexOfLevel].LevelCount - 1;
                // End of a pass through the current level: go back to section 0, then decide
                // whether to repeat this level or move on.
                if (_sectionOfLevel >= levels[_indexOfLevel].LevelCount)
                {
                    _sectionOfLevel = 0;
                    // For a level with LoopCount 1 this drops to 0 and moves on. The last level,
                    // with 10, replays its sections nine more times first.
                    _loop--;
                    // A single-level table always repeats that level, since there is no other
                    // index to move to.
                    if (_loop > 0 || levels.Length == 1)
                        TotalLevelsPassed++;
                    else
                    {
                        // In random mode the next level is any index except the current one, so
                        // the same level never plays twice in a row by this path.
                        if (_randomizeLevels)
                        {
                            // Example: with 8 levels and current index 3, the list is
                            // 0,1,2,4,5,6,7.
                            List<int> availableLevels = new List<int>(levels.Length - 1);
                            for (int i = 0; i < levels.Length; i++)
                                if (_indexOfLevel != i)
                                    availableLevels.Add(i);

                            // The int overload of Random.Range excludes its upper bound, so every
                            // entry of the list can be picked and none past its end.
                            _indexOfLevel = availableLevels[UnityEngine.Random.Range(0, availableLevels.Count)];
                        }
                        else
                        {
                            // First run goes through the table in order. Moving past the last
                            // index switches to random mode and restarts from level 0.
                            this._indexOfLevel++;
                            if (_indexOfLevel == this.levels.Length)
                            {
                                _randomizeLevels = true;
                                _indexOfLevel = 0;
                            }
                        }
                        // Reloads the pass counter for the level just chosen.
                        _loop = levels[_indexOfLevel].LoopCount;
                        // Counts the move to a new level, just as the branch above counts a repeat
                        // of the same level.
                        TotalLevelsPassed++;
                    }

                    // On the pass that brings the total to exactly 4, the theme is left unchanged
                    // unless the "theEnd" achievement is already completed. This matches the
                    // condition under which the TotalLevelsPassed setter spawns the end prefab.
                    if(_totalLevelsPassed != 4 || GalvoTix.Objectives.IsObjectiveCompleted("theEnd", 0, ObjectivesManager.ObjectiveType.Achievement))
                        CurrentTheme = this.levels[_indexOfLevel].Theme;
                }
                // Reached for every checkpoint, whether or not the level changed, so the spawner
                // always gets the settings of the section just entered.
                Section section = this.levels[_indexOfLevel].GetSection(_sectionOfLevel);
                GalvoTix.Spawn.ChangeParameters(section.GenericPlanet, section.SpecialPlanet, section.ValuablePlanet,
                                                                section.LowValuePlanet, section.MidValuePlanet, section.HiValuePlanet,
                                                                section.Meteor, section.AsteroidField, section.FlaringBlackHole,
                                                                section.SpawnInterval, section.MaximumSpawn, section.RandomDirections);
                // Adds on top of the old target. Example: level 0 starts at 250, section 1 draws
                // from 250..499, say 300, so the next target is 550.
                _currentCheckPointTarget += section.CheckPoint();
            }
        }
    }
}
