/*
 * Tracks the player's chosen comet body and tail and swaps them on the live comet by recycling the
 * old pooled object and taking a new one parented under OuterComet. The selection properties
 * record the choice and load prefabs into the pool. The style properties do the swap on the live
 * object. The ActiveTail setter then wires the tail's particles to the comet. The load methods
 * build PoolManager.Buffer lists from Resources paths made of enum names and hand them to the
 * pool, with reload flags deciding when a non-instant load may run. A temporary tail replaces the
 * active tail, and setting it back to None restores the selected tail.
 */
using System.Collections.Generic;
using UnityEngine;

#region CustomizationManager
/// <summary>
/// Customization Manager is to conrol all  changes of theme and tails 
/// </summary>
public class CustomizationManager : MonoBehaviour
{
    #region Delegates
    /// <summary>
    /// Comet has been changed.
    /// </summary>
    public System.Action OnCometStyleChanged;
    /// <summary>
    /// Comet will change.
    /// </summary>
    public System.Action OnCometStyleChanging;
    /// <summary>
    /// Tail has been changed.
    /// </summary>
    public System.Action OnTailStyleChanged;
    /// <summary>
    /// Tail will change.
    /// </summary>
    public System.Action OnTailStyleChanging;
    #endregion
    #region Enums
    /// <summary>
    /// current Comet types
    /// </summary>
    public enum CometStyles
    {
        /// <summary>
        /// None type
        /// </summary>
        None,
        /// <summary>
        /// Comet Classic
        /// </summary>
        cometClassic,
        /// <summary>
        /// Comet Panstarrs
        /// </summary>
        cometPanStarrs,
        /// <summary>
        /// Comet Steam Punk
        /// </summary>
        cometSteamPunk,
        /// <summary>
        /// Comet Alien
        /// </summary>
        cometAlien,
        /// <summary>
        /// Comet GGJ
        /// </summary>
        cometGGJ
    }
    /// <summary>
    /// current Tail types
    /// </summary>
    public enum TailStyles
    {
        /// <summary>
        /// None type
        /// </summary>
        None,
        /// <summary>
        /// Tail Classic
        /// </summary>
        tailClassic,
        /// <summary>
        /// Tail Panstarrs
        /// </summary>
        tailPanStarrs,
        /// <summary>
        /// Tail Alien
        /// </summary>
        tailAlien,
        /// <summary>
        /// Tail Steam Punk
        /// </summary>
        tailSteamPunk,
        /// <summary>
        /// Tail GGJ
        /// </summary>
        tailGGJ
    }
    /// <summary>
    /// Temporary Tail styles chosen for special level (sections)
    /// </summary>
    public enum TemporaryTailStyle
    {
        /// <summary>
        /// None type
        /// </summary>
        None,
        /// <summary>
        /// Tail No Hurry
        /// </summary>
        tailNoHurry,
        /// <summary>
        /// Tail Glacier
        /// </summary>
        tailThickGlacier,
        /// <summary>
        /// Tail Rage
        /// </summary>
        tailRage,
        /// <summary>
        /// Tail Magneto
        /// </summary>
        tailMagneto,
        /// <summary>
        /// Tail Head Start
        /// </summary>
        tailHeadStart
    }
    /// <summary>
    /// current Theme types
    /// </summary>
    public enum ThemePack
    {
        /// <summary>
        /// None type
        /// </summary>
        None,
        /// <summary>
        /// Theme Classic
        /// </summary>
        themeClassic,
        /// <summary>
        /// Theme Steam Punk
        /// </summary>
        themeSteamPunk,
        /// <summary>
        /// Theme Alien
        /// </summary>
        themeAlien
    }
    #endregion
    #region Public Variables
    /// <summary>
    /// Current tail
    /// </summary>
    public CometTail ActiveTail
    {
        get
        {
            return _activeTail;
        }
        internal set
        {
            // The particle wiring below depends on the selected comet and tail, and on the tail
            // having a first child. Assigning null stores null and skips the wiring.
            _activeTail = value;

            if (_activeTail)
            {
                // With the steam punk comet, the comet's ParticleSystemController gets the tail's
                // first child particle system only when the tail is also steam punk and has a
                // child. Any other tail clears that list.
                if (SelectionComet == CometStyles.cometSteamPunk)
                {
                    if (SelectionTail == TailStyles.tailSteamPunk)
                    {
                        if (_activeTail.transform.childCount > 0)
                            _activeComet.GetComponent<ParticleSystemController>().particleSystems = new[] { _activeTail.transform.GetChild(0).particleSystem };
                    }
                    else
                        _activeComet.GetComponent<ParticleSystemController>().particleSystems = null;
                }
                else
                {
                    // With any other comet, the first child's emission is switched off for the
                    // steam punk tail and on for every other tail.
                    if (_activeTail.transform.childCount > 0)
                    {
                        if (SelectionTail == TailStyles.tailSteamPunk)
                            _activeTail.transform.GetChild(0).particleSystem.enableEmission = false;
                        else
                            _activeTail.transform.GetChild(0).particleSystem.enableEmission = true;
                    }
                }
            }
        }
    }
    /// <summary>
    /// Current comet
    /// </summary>
    public GameObject ActiveComet
    {
        get
        {
            return _activeComet;
        }
        internal set
        {
            _activeComet = value;
            // Reassigning the stored tail to itself reruns the ActiveTail wiring against the new
            // comet object.
            ActiveTail = _activeTail;
        }
    }
    /// <summary>
    /// Name of comet object
    /// </summary>
    public string cometObject;
    /// <summary>
    /// Name of shatter object
    /// </summary>
    public string shatterObject;
    #endregion
    #region Private Variables
    //
    // Current Comet and Current Tail
    // 
    private CometTail _activeTail;
    private GameObject _activeComet;
    //
    // reload
    // 
    private bool _isThemeReloadRequired = false;
    /// <summary>
    /// The tail flag is set just before each LoadTail call in the selection setters and
    /// CreateCometAndTail. LoadTheme and LoadTail clear their flag whenever they get past their
    /// early return.
    /// </summary>
    private bool _isTailReloadRequired = false;
    //
    // theme
    // 
    private ThemePack _latestPlanetPackLoaded;
    /// <summary>
    /// Because this starts as themeClassic, assigning themeClassic first only clears the latest
    /// loaded pack and loads nothing.
    /// </summary>
    private ThemePack _currentThemePack = ThemePack.themeClassic;

    //
    //Special Tail
    //
    private TemporaryTailStyle _currentTemporaryTailStyle = TemporaryTailStyle.None;

    //
    // comet changing
    // 
    private CometStyles _currentCometStyle = CometStyles.None;
    /// <summary>
    /// The selection is what the player chose, and the current style is what is live. Setting
    /// CometStyle copies into the selection only while the selection is None.
    /// </summary>
    private CometStyles _selectionComet = CometStyles.cometClassic;

    //
    // tail changing
    // 
    private TailStyles _currentTailStyle = TailStyles.None;
    /// <summary>
    /// This mirrors the comet pair: TailStyle fills the selection only when it is None.
    /// </summary>
    private TailStyles _selectionTail = TailStyles.tailClassic;
    #endregion
    #region Getter setter of themes and tails
    /// <summary>
    /// Latest theme type loaded in level
    /// </summary>
    public ThemePack LatestPlanetPackLoaded { get { return _latestPlanetPackLoaded; } }

    /// <summary>
    /// Gets or sets current theme, reloads planets if required or force if needed
    /// </summary>
    public ThemePack CurrentThemePack
    {
        get
        {
            return _currentThemePack;
        }
        set
        {
            // This is cleared on every assignment, even an unchanged one. As a result, the next
            // LoadPlanetsOnly skips its remove-and-add step unless forced, and only fills.
            _latestPlanetPackLoaded = ThemePack.None;
            if (value == _currentThemePack) return;


            _currentThemePack = value;

            // A None theme is stored, but nothing is loaded. LoadTheme with instantLoad true
            // ignores the reload flag and fills the pool at once.
            if (value != CustomizationManager.ThemePack.None)
            {
                LoadTheme(_currentThemePack, true);
                System.GC.Collect();
            }
        }
    }
    public TemporaryTailStyle CurrentTemporaryTailStyle
    {
        get
        {
            return _currentTemporaryTailStyle;
        }
        set
        {
            if (value == _currentTemporaryTailStyle) return;

            // A non-None temporary style throws away the current tail and puts a pooled tail named
            // after the enum value in its place. ActiveTail is used without a null check, so a
            // tail must already be active.
            if (value != CustomizationManager.TemporaryTailStyle.None)
            {
                _currentTemporaryTailStyle = value;

                ActiveTail.Destroy();
                
                // The lookup uses the enum name, so tailRage asks the pool for "tailRage". When
                // the pool returns nothing, an existing child of that name under the comet
                // transform is used.
                GameObject _newTail = GalvoTix.Pool.GetObjectForName(_currentTemporaryTailStyle.ToString(), true,
                        OuterComet.transformInstance.position, Quaternion.identity, OuterComet.transformInstance);
                if (!_newTail)
                {
                    _newTail = OuterComet.transformInstance.FindChild(_currentTemporaryTailStyle.ToString()).gameObject;
                }
                // The tail is assigned first so the ActiveTail wiring runs, then it is started
                // explicitly.
                ActiveTail = _newTail.GetComponent<CometTail>();
                ActiveTail.Start();
            }
            else
            {
                _currentTemporaryTailStyle = value;
                // Returning to None reapplies the selected tail, not the last current one, through
                // TailStyle.
                TailStyle = _selectionTail;
            }
        }
    }
    /// <summary>
    /// planned comet style on level start
    /// </summary>
    public CometStyles SelectionComet
    {
        get
        {
            return _selectionComet;
        }
        set
        {
            if (_selectionComet == value) return;

            _selectionComet = value;

            // load it
            GalvoTix.Customize.LoadComet(value);
            System.GC.Collect();

            // The live comet is swapped only when OuterComet exists. Otherwise the choice waits
            // for CreateCometAndTail, which applies SelectionComet.
            if (OuterComet.transformInstance)
            {
                CometStyle = value;
            }
        }

    }

    public void CreateCometAndTail()
    {
        // This runs only when no load is in progress and the comet object is inactive. In every
        // other case the call does nothing.
        if (!GalvoTix.instance.IsLoading && !OuterComet.gameObjectInstance.activeSelf)
        {
            GalvoTix.instance.InstantiateComet();

            // Places the comet 10 units past the camera on x and z, at a height of 5.
            OuterComet.transformInstance.position = new Vector3(GalvoTix.CameraManager.MainCamera.transform.position.x + 10f, 5f, GalvoTix.CameraManager.MainCamera.transform.position.z + 10f);
            CometStyle = SelectionComet;
            // With loadInstantly true, LoadTail would run even without this flag. Setting it keeps
            // the flag state the same as in the selection setters.
            _isTailReloadRequired = true;

            // Loads only the selected style's tailNormal prefab and fills it at once. Perk tails
            // are not loaded here.
            LoadTail(SelectionTail, false, true, true);
            System.GC.Collect();
            GalvoTix.instance.rebufferNeeded = true; //clear buffers ASAP.
            // Clearing the tail first means TailStyle's setter finds no old tail to destroy or
            // recycle before it takes a new one.
            ActiveTail = null;
            TailStyle = SelectionTail;
        }
    }

    /// <summary>
    /// Current comet style
    /// </summary>
    /// <remarks>Comet switched with GameObject.Recycle and GameObject.GetObjectForName</remarks>
    public CometStyles CometStyle
    {
        get
        {
            return _currentCometStyle;
        }
        set
        {
            // The first style applied becomes the selection only when nothing was selected.
            if (_selectionComet == CometStyles.None) _selectionComet = value;

            _currentCometStyle = value;

            if (value != CustomizationManager.CometStyles.None)
            {
                // The old comet's rotation carries over to the new one. A fresh comet with no
                // predecessor uses the identity rotation.
                var activeCometRotation = Quaternion.identity;
                
                if (_activeComet)
                {
                    activeCometRotation = _activeComet.transform.rotation;
                    GalvoTix.Pool.Recycle(_activeComet);
                }
                // Without an OuterComet object, the reference is dropped after any recycle, and no
                // new comet is taken.
                if (OuterComet.gameObjectInstance)
                {
                    // The pool name comes from cometObject, which LoadComet sets. The new comet
                    // sits at a small offset of +0.01, −0.02, +0.01 from OuterComet and is
                    // parented to it. Going through ActiveComet reruns the tail wiring.
                    ActiveComet = GalvoTix.Pool.GetObjectForName(cometObject, true, 
                                new Vector3(OuterComet.transformInstance.position.x + 0.01f, OuterComet.transformInstance.position.y - 0.02f, OuterComet.transformInstance.position.z + 0.01f),
                                activeCometRotation, OuterComet.transformInstance);
                    OuterComet.instance.LoadRenderers();
                    OuterComet.instance.SetVisibility(true);
                }
                else
                    _activeComet = null;
            }
            else if (_activeComet)
            {
                // Setting None recycles the live comet without taking another one.
                GalvoTix.Pool.Recycle(_activeComet);
            }
        }
    }
    /// <summary>
    /// planned tail style on level start
    /// </summary>
    public TailStyles SelectionTail
    {
        get
        {
            return _selectionTail;
        }
        set
        {
            if (_selectionTail == value) return;

            // The first selection after None loads tailNormal and all five perk tails without
            // filling them. The flag set just before lets LoadTail get past its early return.
            if (_selectionTail == TailStyles.None)
            {
                _selectionTail = value;
                _isTailReloadRequired = true;
                LoadTail(_selectionTail, true, true,false);
                System.GC.Collect();
            }
            else
            {
                _selectionTail = value;

                // A later selection reloads only tailNormal, and only if it differs from the live
                // style, filling at once. The tail is cleared so TailStyle does not destroy or
                // recycle the old object.
                if (_currentTailStyle != value)
                {
                    _isTailReloadRequired = true;
                    LoadTail(_selectionTail, false, true, true);
                    GalvoTix.instance.rebufferNeeded = true; //clear buffers ASAP.
                    ActiveTail = null;
                }
            }

            // The live tail is swapped only when an OuterComet instance exists.
            if (OuterComet.instance) TailStyle = value;
        }
    }
    /// <summary>
    /// Current tail style
    /// </summary>
    /// <remarks>Tail switched with GameObject.Recycle and GameObject.GetObjectForName</remarks>
    public TailStyles TailStyle
    {
        get
        {
            return _currentTailStyle;
        }
        set
        {
            // A visible tail is destroyed while no load is running. A hidden tail, or any tail
            // during a load, goes straight back to the pool.
            if (_activeTail)
            {
                if (_activeTail.gameObject.activeSelf && !GalvoTix.instance.IsLoading)
                {
                    _activeTail.Destroy();
                }
                else
                {
                    GalvoTix.Pool.Recycle(_activeTail.gameObject);
                }
            }
            if (_selectionTail == TailStyles.None) _selectionTail = value;

            _currentTailStyle = value;

            // Every style is taken from the pool by the same name, tailNormal. LoadTail loads that
            // prefab from the chosen style's folder, which is why the selection setters reload
            // before swapping. A None style ends with no active tail.
            if (_currentTailStyle != CustomizationManager.TailStyles.None)
            {
                if (OuterComet.gameObjectInstance)
                {
                    GameObject _newTail = GalvoTix.Pool.GetObjectForName("tailNormal", true, 
                        OuterComet.transformInstance.position, Quaternion.identity, OuterComet.transformInstance);
                    if (_newTail == null)
                    {
                        _newTail = OuterComet.transformInstance.FindChild("tailNormal").gameObject;
                    }
                    ActiveTail = _newTail.GetComponent<CometTail>();
                    ActiveTail.Start();
                }
                else
                    _activeTail = null;
            }
            else
                ActiveTail = null;
        }
    }
    #endregion
    #region Methodes
    /// <summary>
    /// loads planet prefab of given theme in to object pool
    /// </summary>
    /// <param name="value">Theme to load</param>
    /// <param name="forceRebuffer">should prefabs won't be overriden in buffer</param>
    public void LoadPlanetsOnly(ThemePack value, bool forceRebuffer, int bufferCount = 3)
    {
        // None returns without touching the pool or the latest loaded pack.
        if(value == ThemePack.None)
        {
            return;
        }
        
        // Builds one Special prefab buffer for each LevelManager.Theme except None, hence a
        // capacity of Length − 1. For pack themeAlien and theme X, the path is
        // "Prefabs/Theme/themeAlien Pack/X Theme/X.Special".
        System.Array _themes = System.Enum.GetValues(typeof(LevelManager.Theme));
        //					special
        List<PoolManager.Buffer> _bufferListSafe = new List<PoolManager.Buffer>(_themes.Length - 1);
        string _tempTheme;


        foreach (LevelManager.Theme _themeType in _themes)
        {
            _tempTheme = _themeType.ToString();

            if (_themeType != LevelManager.Theme.None)
            {
                _bufferListSafe.Add(new PoolManager.Buffer()
                {
                    prefab = Resources.Load("Prefabs/Theme/" + value + " Pack/" + _tempTheme + " Theme/" + _tempTheme + ".Special", typeof(GameObject)) as GameObject,
                    bufferAmount = bufferCount
                });
            }
        }

        // Rebuffers only when a different pack was loaded before, or when forced. With latest
        // themeClassic and value themeAlien, it removes and re-adds, then fills. With latest None
        // or themeAlien and value themeAlien, it only fills.
        if ((_latestPlanetPackLoaded != ThemePack.None && _latestPlanetPackLoaded != value) || forceRebuffer)
        {
            GalvoTix.Pool.RemoveFromBuffer(false, _bufferListSafe.ToArray());
            GalvoTix.Pool.AddToBuffer(_bufferListSafe.ToArray());
        }

        // The fill happens whatever the rebuffer branch did, and the pack is then recorded for the
        // next comparison.
        GalvoTix.Pool.FillBufferBlocking(_bufferListSafe.ToArray());

        _latestPlanetPackLoaded = value;
        _bufferListSafe.Clear();
    }
    /// <summary>
    /// loads all planets prefabs of given theme in to object pool
    /// </summary>
    /// <param name="value">Theme to load</param>
    /// <param name="instantLoad">load the level</param>
    /// <remarks>useful for loading from editor</remarks>
    public bool LoadTheme(ThemePack value, bool instantLoad)
    {
        // Returns false without loading unless a reload is flagged or instantLoad is set.
        if (_isThemeReloadRequired == false && instantLoad == false) return false;
        _isThemeReloadRequired = false;

        // Each non-None theme gets six buffers: Asteroid ×1, Generic0 ×1, Generic1 ×1, Generic2
        // ×2, Special ×3 and Meteor ×10. That gives the capacity (Length − 1) × 6.
        System.Array _themes = System.Enum.GetValues(typeof(LevelManager.Theme));
        //					asteroid, g 1-2-3,  special,  meteor             
        List<PoolManager.Buffer> _bufferListSafe = new List<PoolManager.Buffer>((_themes.Length-1) * 6);
        string _tempTheme;


        foreach (LevelManager.Theme _themeType in _themes)
        {
            _tempTheme = _themeType.ToString();;

            if (_themeType != LevelManager.Theme.None)
            {
                _bufferListSafe.Add(new PoolManager.Buffer()
                {
                    prefab = Resources.Load("Prefabs/Theme/" + value + " Pack/" + _tempTheme + " Theme/" + _tempTheme + ".Asteroid", typeof(GameObject)) as GameObject,
                    bufferAmount = 1
                });

                _bufferListSafe.Add(new PoolManager.Buffer()
                {
                    prefab = Resources.Load("Prefabs/Theme/" + value + " Pack/" + _tempTheme + " Theme/" + _tempTheme + ".Generic0", typeof(GameObject)) as GameObject,
                    bufferAmount = 1
                });
                _bufferListSafe.Add(new PoolManager.Buffer()
                {
                    prefab = Resources.Load("Prefabs/Theme/" + value + " Pack/" + _tempTheme + " Theme/" + _tempTheme + ".Generic1", typeof(GameObject)) as GameObject,
                    bufferAmount = 1
                });
                _bufferListSafe.Add(new PoolManager.Buffer()
                {
                    prefab = Resources.Load("Prefabs/Theme/" + value + " Pack/" + _tempTheme + " Theme/" + _tempTheme + ".Generic2", typeof(GameObject)) as GameObject,
                    bufferAmount = 2
                });

                _bufferListSafe.Add(new PoolManager.Buffer()
                {
                    prefab = Resources.Load("Prefabs/Theme/" + value + " Pack/" + _tempTheme + " Theme/" + _tempTheme + ".Special", typeof(GameObject)) as GameObject,
                    bufferAmount = 3
                });

                _bufferListSafe.Add(new PoolManager.Buffer()
                {
                    prefab = Resources.Load("Prefabs/Theme/" + value + " Pack/" + _tempTheme + " Theme/" + _tempTheme + ".Meteor", typeof(GameObject)) as GameObject,
                    bufferAmount = 10
                });
            }

        }

        // Unlike LoadPlanetsOnly, this always removes and re-adds the buffers.
        GalvoTix.Pool.RemoveFromBuffer(false, _bufferListSafe.ToArray());
        GalvoTix.Pool.AddToBuffer(_bufferListSafe.ToArray());

        // Returns false when the buffers were filled now and true when they were only registered.
        // The CurrentThemePack setter passes true, so it fills and gets false.
        if (instantLoad)
        {
            GalvoTix.Pool.FillBufferBlocking(_bufferListSafe.ToArray());
            _bufferListSafe.Clear();
            return false;
        }
        else
        {
            _bufferListSafe.Clear();
            return true;
        }
    }

    public bool LoadTail(TailStyles value, bool perkTail, bool normalTail, bool loadInstantly)
    {
        // Returns false when neither the flag nor loadInstantly allows a load, or when neither
        // tail kind is asked for.
        if ((_isTailReloadRequired == false && loadInstantly == false) || (!perkTail && !normalTail)) return false;
        _isTailReloadRequired = false;
        
        // Includes None, so six values: None plus the five temporary tails.
        System.Array _temporaryTailEnums = System.Enum.GetValues(typeof(TemporaryTailStyle));
        PoolManager.Buffer[] _bufferListSafe = null;
        
        // With both kinds, slot 0 holds tailNormal and slots 1 to 5 the temporary tails, so the
        // array length equals the enum count of 6. For tailAlien, paths look like
        // "Prefabs/Customization/Tails/tailAlien/tailNormal" and ".../tailAlien/tailRage".
        if (perkTail && normalTail)
        {
            _bufferListSafe = new PoolManager.Buffer[_temporaryTailEnums.Length];
            int _index = 1;
            _bufferListSafe[0] = new PoolManager.Buffer()
            {
                prefab = Resources.Load("Prefabs/Customization/Tails/" + value + "/tailNormal", typeof(GameObject)) as GameObject,
                bufferAmount = 1
            };
            foreach (var _specialTail in _temporaryTailEnums)
            {
                if ((TemporaryTailStyle)_specialTail == TemporaryTailStyle.None) continue; //skip none case.

                _bufferListSafe[_index++] = new PoolManager.Buffer()
                {
                    prefab = Resources.Load("Prefabs/Customization/Tails/" + value + "/" + _specialTail, typeof(GameObject)) as GameObject,
                    bufferAmount = 1
                };
            }
        }
        else if (perkTail)
        {
            // With perk tails alone, None is skipped, so five slots are filled from index 0.
            _bufferListSafe = new PoolManager.Buffer[_temporaryTailEnums.Length - 1];
            int _index = 0;

            foreach (var _specialTail in _temporaryTailEnums)
            {
                if ((TemporaryTailStyle)_specialTail == TemporaryTailStyle.None) continue; //skip none case.

                _bufferListSafe[_index++] = new PoolManager.Buffer()
                {
                    prefab = Resources.Load("Prefabs/Customization/Tails/" + value + "/" + _specialTail, typeof(GameObject)) as GameObject,
                    bufferAmount = 1
                };
            }
        }
        else if (normalTail)
        {
            print("Load : " + value);
            _bufferListSafe = new PoolManager.Buffer[1];
            _bufferListSafe[0] = new PoolManager.Buffer()
            {
                prefab = Resources.Load("Prefabs/Customization/Tails/" + value + "/tailNormal", typeof(GameObject)) as GameObject,
                bufferAmount = 1
            };
        }
        // Uses the same remove, add and fill pattern and return convention as LoadTheme: false
        // when filled now, true when only registered.
        GalvoTix.Pool.RemoveFromBuffer(false, _bufferListSafe);
        GalvoTix.Pool.AddToBuffer(_bufferListSafe);
        if (loadInstantly)
        {
            GalvoTix.Pool.FillBufferBlocking(_bufferListSafe);
            _bufferListSafe = null;
            return false;
        }
        else
        {
            _bufferListSafe = null;
            return true;
        }
    }


    public void LoadComet(CometStyles value)
    {
        if (value == CometStyles.cometAlien)
        {
            string _version;
            // The alien comet variant is chosen once and stored under "alienCometVersion". Later
            // calls read the stored value back.
            if (SecurePlayerPrefs.GetString("alienCometVersion", null) == null)
            {
                // Random.Range with integers returns 0 to 99, so 2 to 99 choose Version1 and only
                // 0 or 1 choose Version2.
                if (Random.Range(0, 100) > 1)
                    _version = "Version1";
                else
                    _version = "Version2";

                SecurePlayerPrefs.SetString<string>("alienCometVersion", _version);
            }
            else
            {
                _version = SecurePlayerPrefs.GetString("alienCometVersion", null);
            }

            // These names, such as "cometObject.Version1", are what CometStyle asks the pool for.
            // They are also set when the value is None.
            cometObject = "cometObject." + _version;
            shatterObject = "shatterObject." + _version;
        }
        else
        {
            cometObject = "cometObject";
            shatterObject = "shatterObject";
        }

        if (value != CometStyles.None)
        {
            // With no live style yet, the style is recorded and its two prefabs are only added to
            // the pool, not filled.
            if (_currentCometStyle == CometStyles.None)
            {
                _currentCometStyle = value;
                PoolManager.Buffer[] _comet = new[]
                {
                    new PoolManager.Buffer()
                    { 
                        prefab = Resources.Load("Prefabs/Customization/Comets/" + value + "/" + cometObject, typeof(GameObject)) as GameObject, 
                        bufferAmount = 1 
                    },
                    new PoolManager.Buffer()
                    { 
                        prefab = Resources.Load("Prefabs/Customization/Comets/" + value + "/" + shatterObject, typeof(GameObject)) as GameObject, 
                        bufferAmount = 1 
                    }
                };
                GalvoTix.Pool.AddToBuffer(_comet);
            }
            else if (_currentCometStyle != value)
            {
                // A different style removes all six known comet and shatter names, so whichever
                // variant was buffered is dropped. The new pair is then added and filled. The same
                // style loads nothing.
                PoolManager.Buffer[] _comet = new[]
                {
                    new PoolManager.Buffer()
                    { 
                        prefab = Resources.Load("Prefabs/Customization/Comets/" + value + "/" + cometObject, typeof(GameObject)) as GameObject, 
                        bufferAmount = 1 
                    },
                    new PoolManager.Buffer()
                    { 
                        prefab = Resources.Load("Prefabs/Customization/Comets/" + value + "/" + shatterObject, typeof(GameObject)) as GameObject, 
                        bufferAmount = 1 
                    }
                };




                GalvoTix.Pool.RemoveFromBuffer(false, new[]
                { 
                    "cometObject",
                    "shatterObject",
                    "cometObject.Version1",
                    "cometObject.Version2",
                    "shatterObject.Version1",
                    "shatterObject.Version2"
                });
                GalvoTix.Pool.AddToBuffer(_comet);
                GalvoTix.Pool.FillBufferBlocking(_comet);
                // Dropping the reference means the next CometStyle assignment does not recycle the
                // old comet object.
                _activeComet = null;
            }
        }
    }
    #endregion
}
#endregion
