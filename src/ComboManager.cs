using System;
using System.Collections.Generic;
using UnityEngine;

public class ComboManager : MonoBehaviour 
{
	/// <summary>
	/// A combo level with its name and color.
	/// </summary>
	[Serializable]
	public class Combo
	{
		public Combo( string text )
		{
			this.text = text;
			color = Color.white;
		}
		
		/// <summary>
		/// Until which combo factor does this combo level apply?
		/// </summary>
		public int untilLevel;
		
		/// <summary>
		/// The text of the combo
		/// </summary>
		public string text;
		
		/// <summary>
		/// The color of this combo.
		/// </summary>
		public Color color = Color.white;
	}
	
	/// <summary>
	/// The combo levels, in order.
	/// </summary>
	public Combo[] _comboList;

	/// <summary>
	/// The current index of the combo level.
	/// </summary>
	private int _currentComboStyleIndex;
	private bool _isComboStarted;
	
	/// <summary>
	/// (_maxComboCooldown - _minComboCooldown) / (_factorToReachMinCooldown - 1)
	/// </summary>
	private float _cooldownStep;
	
	[SerializeField]
	private float _maxComboCooldown = 4f;
	private float _minComboCooldown = 1f;

	/// <summary>
	/// At which combo factor (level) do we start to have the lowest cooldown?
	/// </summary>
	private float _factorToReachMinCooldown = 20f;
	
	private bool _updateGui = true;
	
	private float _cooldown;
	
	private SequentialPitchSoundEffect _sequentialSoundEffect;
	
	private LetterByLetterSpriteText _comboText;
	private Text2D _comboFactorText;
	private Text2D _tempText;
	
	public float comboFontSize = 2f;
	
	/// <summary>
	/// If true, combo changes update the HUD.
	/// </summary>
	public bool UpdateGui
	{
		get { return _updateGui; }
		set
		{
			_updateGui = value;
            GalvoTix.GUI.InGameHud.UpdateCombo();
			// Pushes the current state to the HUD right after toggling, so the display matches
			// whether a combo is running.
			if ( _currentFactor == 0 ) 
			{
                GalvoTix.GUI.InGameHud.ComboLost();
			}
			else 
			{
                GalvoTix.GUI.InGameHud.ComboBicik();
			}
		}
	}
	
	/// <summary>
	/// Direction index of the next clockwise spawned combo text.
	/// </summary>
	private int _lastComboDirectionIndex;
	
	/// <summary>
	/// The highest combo level reached across all sections.
	/// </summary>
	private int _globalHighestComboLevel;

	/// <summary>
	/// The highest combo level reached since the last restart.
	/// </summary>
	private int _highestComboLevel;

	/// <summary>
	/// When combo is queued, the factor is spawned after some delay, so numbers appear copied/scattered.
	/// </summary>
	private float _firstComboSpawned = -1f;
	private float _scatterLimit = .1f;
	private bool _freeze;
	private int _delayedFactor;
	/// <summary>
	/// This is the combo factor you actually have
	/// </summary>
	private int _currentFactor;
	private List< Vector3 > _3dPositions = new List< Vector3 >( 10 );

	/// <summary>
	/// The highest combo level reached across all sections.
	/// </summary>
	public int GlobalHighestComboLevel
	{
		get { return _globalHighestComboLevel; }
		set { _globalHighestComboLevel = value; }
	}

	/// <summary>
	/// The highest combo level reached since the last restart.
	/// </summary>
	public int HighestComboLevel
	{
		get { return _highestComboLevel; }
		set { _highestComboLevel = value; }
	}
	
	/// <summary>
	/// This is the combo factor that shows on the screen (x2, x3 etc...)
	/// </summary>
	public int Factor { get { return _currentFactor + 1; } }
	
	
	/// <summary>
	/// The combo name and color
	/// </summary>
	public Combo CurrentCombo { get { return _comboList[ _currentComboStyleIndex ]; } }
	
	/// <summary>
	/// False when the current combo level has no name.
	/// </summary>
	public bool IsComboTextSpriteSheet { get { return !string.IsNullOrEmpty( _comboList[ _currentComboStyleIndex ].text ); } }
	
	/// <summary>
	/// The name of the current combo level, or the factor when it has no name.
	/// </summary>
	public string CurrentComboText
	{
		get
		{ 
			if( string.IsNullOrEmpty( _comboList[ _currentComboStyleIndex ].text ) ) 
			{
				// The displayed factor is one above the internal one, so internal 0 shows as "1x".
				return Factor + "x";
			}
			return _comboList[ _currentComboStyleIndex ].text; 
		}
	}

    public float CurrentComboCooldown
    {
        get
        {
            // The initial tutorial uses a fixed, long window regardless of factor.
            if ( GalvoTix.Tutorial.IsInitialTutorialActive )
            {
                return 8f;
            }

            // Past the ramp the cooldown is flat at the minimum, and from factor 75 on it drops to
            // 0.75 of it.
            if ( _currentFactor >= _factorToReachMinCooldown )
            {
                if( _currentFactor >= 75 )
                {
                    return _minComboCooldown * .75f;
                }
                return _minComboCooldown;
            }
            // Linear ramp from the maximum cooldown at factor 0 down to the minimum near factor
            // 19. With 4 and 1 over 20 levels the step is 3/19, so factor 10 gives 4 - 30/19 ≈
            // 2.42 seconds.
            return _maxComboCooldown - ( _currentFactor * _cooldownStep );
        }
    }

	/// <summary>
	/// Combo text color
	/// </summary>
	public Color CurrentComboColor { get { return _comboList[ _currentComboStyleIndex ].color; } }
	
	/// <summary>
	/// This is the number that defines determines if the combo should survive until next item pickups
	/// </summary>
	public float Cooldown { get { return _cooldown; } }


	private void Awake()
	{
		// Must run before any CurrentComboCooldown read, which divides the 3-second span across
		// factor 1 up to 20 (3/19 ≈ 0.158 per factor).
		_cooldownStep = ( _maxComboCooldown - _minComboCooldown ) / ( _factorToReachMinCooldown - 1f );
		useGUILayout = false;
		_sequentialSoundEffect = GetComponent< SequentialPitchSoundEffect >();
	}
	
	private void Start()
	{
		_comboText = transform.FindChild( "Combo Text Container" ).GetComponent<LetterByLetterSpriteText>();
        _comboText.GetComponent<DynamicFontSizeSpriteText>().MaxWidthSingleLine = Screen.width * 0.8f;
        _comboText.PositionFromGui = new Vector2( Screen.width / 2, Screen.height * 0.75f );
		// Also deactivates the object
		_comboText.gameObject.SetActive( false );

		_comboFactorText = transform.FindChild( "Combo Factor Container" ).GetComponent<Text2D>();
		_comboFactorText.SetFontSize( comboFontSize );
		// Also deactivates the object
		_comboFactorText.gameObject.SetActive( false );
	}
	
	public void AddCooldown( float value )
	{
		if ( _isComboStarted )
		{
            // Extra time is clamped so the cooldown never exceeds the bar's maximum. The bar and
            // _cooldown advance by the same clamped amount and stay in step.
            if ( _cooldown + value > GalvoTix.GUI.InGameHud.ComboCooldownBar.Max )
            {
                value = GalvoTix.GUI.InGameHud.ComboCooldownBar.Max - _cooldown;
            }

			_cooldown += value;
            GalvoTix.GUI.InGameHud.ComboCooldownBar.AddProgress( value );
		}
	}

	private void OnEnable()
	{
		GalvoTix.Perk.NoHurry.OnActivated += noHurry_OnActivated;
		GalvoTix.Perk.NoHurry.OnDeactivated += noHurry_OnDeactivated;
        GalvoTix.instance.OnStateChanged += instance_OnStateChanged;
	}

    void instance_OnStateChanged()
    {
        switch ( GalvoTix.instance.CurrentState )
        {
            case GalvoTix.States.Restarting:
                Reset();
                // A restart also clears the per-run highest level. The global highest is kept.
                _highestComboLevel = 0;
            break;            
        }   
    }

	private void OnDisable()
	{
		GalvoTix.Perk.NoHurry.OnActivated -= noHurry_OnActivated;
		GalvoTix.Perk.NoHurry.OnDeactivated -= noHurry_OnDeactivated;
        // At teardown GalvoTix.instance may already be gone, so unsubscribing from its event is
        // guarded.
        if ( GalvoTix.instance != null )
        {
            GalvoTix.instance.OnStateChanged -= instance_OnStateChanged;
        }
	}

	private void noHurry_OnActivated( PerkBase perk )
	{
		_freeze = true;
    }
	private void noHurry_OnDeactivated( PerkBase perk )
	{
		_freeze = false;
	}

	public void Reset()
	{
		// The HUD and factor are only touched when a combo existed. Scores, cooldown, style and
		// sound are reset every time.
		if ( _currentFactor != 0 )
		{
			_currentFactor = 0;
			
			if ( _updateGui ) 
			{
                GalvoTix.GUI.InGameHud.UpdateCombo();
                GalvoTix.GUI.InGameHud.ComboLost();
			}
		}
        GalvoTix.Score.ComboScoreActual = 0;
        GalvoTix.Score.CumulativeComboScore = 0;
		_lastComboDirectionIndex = 0;
		_currentComboStyleIndex = 0;
		_cooldown = 0f;
		_isComboStarted = false;
		_sequentialSoundEffect.Reset();
		
        GalvoTix.GUI.InGameHud.ComboCooldownBar.ResetProgress();
	}

    /// <summary>
    /// Moves the spawnpoint in 2D by offset, increases combo factor.
    /// </summary>
    public void SpawnComboText( Vector3 _3dPosition, Color color, Vector3 offset2D, InGameHud.TextEffect textEffectType, Vector3 scale, int comboFactor = 1 )
    {
        IncreaseCombo( comboFactor );

        if ( GalvoTix.Tutorial.IsInitialTutorialActive )
        {
            return;
        }

        _tempText = GalvoTix.GUI.InGameHud.SpawnInGameText(
            _3dPosition,
            GalvoTix.Combo.Factor.ToString( "#x" ),
            color,
            textEffectType,
            null );

        _tempText.transform.position += offset2D;

        _tempText.SetScale( scale );

        // This chooses between the two scale-down variants with roughly equal odds.
        if( UnityEngine.Random.value*100f > 50f )
        {
            _tempText.PlayAnimation( "PunchScale", "ScaleDownX" );
        }
        else
        {
            _tempText.PlayAnimation( "PunchScale", "ScaleDownY" );
        }
    }

    public void SpawnComboText( Vector3 _3dPosition, Color color, Vector3 offset2D, int comboFactor = 1 )
    {
        IncreaseCombo( comboFactor );

        if ( GalvoTix.Tutorial.IsInitialTutorialActive )
        {
            return;
        }

        _tempText = GalvoTix.GUI.InGameHud.SpawnInGameText(
            _3dPosition,
            GalvoTix.Combo.Factor.ToString( "#x" ),
            color,
            InGameHud.TextEffect.NeonText,
            null );

        _tempText.transform.position += offset2D;

        if( UnityEngine.Random.value*100f > 50f )
        {
            _tempText.PlayAnimation( "PunchScale", "ScaleDownX" );
        }
        else
        {
            _tempText.PlayAnimation( "PunchScale", "ScaleDownY" );
        }
    }

    public void SpawnComboText( Vector3 _3dPosition, Color color, int comboFactor = 1 )
    {
        IncreaseCombo( comboFactor );

        if ( GalvoTix.Tutorial.IsInitialTutorialActive )
        {
            return;
        }
		
        GalvoTix.GUI.InGameHud.SpawnInGameText(
            _3dPosition,
            GalvoTix.Combo.Factor.ToString( "#x" ),
            color,
            InGameHud.TextEffect.NeonText,
            "PunchScale",
            UnityEngine.Random.value*100f > 50f ? "ScaleDownX" : "ScaleDownY"  );
    }

	/// <summary>
	/// Just spawns combo text at the position defined by the parameter;
	/// Default level is 1
	/// </summary>
	/// <param name='_3dPosition'></param>
	public void SpawnComboText( Vector3 _3dPosition, int comboFactor = 1 )
	{
		IncreaseCombo( comboFactor );

        if ( GalvoTix.Tutorial.IsInitialTutorialActive )
        {
            return;
        }
		
		// Every fifth displayed factor gets a flip animation instead of the punch.
		if ( GalvoTix.Combo.Factor % 5 == 0 )
		{
			GalvoTix.GUI.InGameHud.SpawnInGameText(
			    _3dPosition,
			    GalvoTix.Combo.Factor.ToString( "#x" ),
			    GalvoTix.Combo.CurrentComboColor,
			    InGameHud.TextEffect.NeonText,
                "Flip",
                UnityEngine.Random.value*100f > 50f ? "ScaleDownX" : "ScaleDownY"  );
		}
		else
		{
            GalvoTix.GUI.InGameHud.SpawnInGameText(
			    _3dPosition,
			    GalvoTix.Combo.Factor.ToString( "#x" ),
			    GalvoTix.Combo.CurrentComboColor,
			    InGameHud.TextEffect.NeonText,
                "PunchScale",
                UnityEngine.Random.value*100f > 50f ? "ScaleDownX" : "ScaleDownY"  );
		}
	}

	public void QueueComboText( Vector3 _3dPosition, int comboFactor = 1 )
	{
		IncreaseCombo( comboFactor );
		
        if ( GalvoTix.Tutorial.IsInitialTutorialActive )
        {
            return;
        }

		// The first queued hit opens a scatter window. Hits arriving within _scatterLimit add
		// their position, and later ones only update the delayed factor.
		if ( _firstComboSpawned == -1f )
		{
			_firstComboSpawned = Time.realtimeSinceStartup;
		}
		
		_delayedFactor = Factor;
		
		if ( Time.realtimeSinceStartup - _firstComboSpawned < _scatterLimit )
		{
			_3dPositions.Add( _3dPosition );
		}
	}
	
	/// <summary>
	/// Increases the combo text by the specified level.
	/// </summary>
	/// <param name='level'>
	/// Defines how much the Combo.Factor variable will be increased.
	/// </param>
	public void IncreaseCombo( int level )
	{
		if ( level < 1 ) 
		{
			return;
		}

		// Increases outside the Playing state are ignored entirely, so no factor, sound or HUD
		// change happens then.
		if ( GalvoTix.instance.CurrentState != GalvoTix.States.Playing ) // Fixes // Cannot destroy object while it's being destroyed
		{
			return;
		}
		
		if ( _isComboStarted )
		{	
			// Steps one factor at a time so every untilLevel boundary crossed inside a multi-level
			// increase advances the style index. Each untilLevel must be reachable and increasing,
			// or the index stops or runs past _comboList.
			for ( int i = 0; i < level; i++ ) 
			{
				_currentFactor++;
				
				if ( _currentFactor == _comboList[ _currentComboStyleIndex ].untilLevel )
				{
					_currentComboStyleIndex++;
				}	
			}

			// _highestComboLevel is stored as a displayed factor (current + 1), so this compares
			// against it minus one.
			if ( _currentFactor > _highestComboLevel - 1 )
			{
				_highestComboLevel = _currentFactor + 1;
				
				if ( _highestComboLevel > _globalHighestComboLevel )
				{
					_globalHighestComboLevel = _highestComboLevel;
				}
			}
			
			
			_sequentialSoundEffect.PlayAndStepNext();
			
			if ( _updateGui )
			{
                GalvoTix.GUI.InGameHud.UpdateCombo();
                GalvoTix.GUI.InGameHud.ComboBicik();
			}
			
			// Combo names are only spawned, and achievements only checked, for levels that have a
			// name. Unnamed levels show their factor through the floating texts instead.
			if ( IsComboTextSpriteSheet && !GalvoTix.Tutorial.IsInitialTutorialActive )
			{
                // Check to complete achievements (alwasy check for 1 since you can already be this level, but achievement progress isn't 100%
                switch ( CurrentComboText )
                {
                    case "star party":
                        GalvoTix.Objectives.TryCompleteObjective( "partyBoy", 1f, ObjectivesManager.ObjectiveType.Achievement );
                        break;
                    case "apogee":
                    GalvoTix.Objectives.TryCompleteObjective( "apogee", 1f, ObjectivesManager.ObjectiveType.Achievement );
                    break;
                    case "perigree":
                    GalvoTix.Objectives.TryCompleteObjective( "perigree", 1f, ObjectivesManager.ObjectiveType.Achievement );
                    break;
                    case "fusionider":
                    GalvoTix.Objectives.TryCompleteObjective( "fusionider", 1f, ObjectivesManager.ObjectiveType.Achievement );
                    break;
                    case "big bang":
                    GalvoTix.Objectives.TryCompleteObjective( "bigBangTheory", 1f, ObjectivesManager.ObjectiveType.Achievement );
                    break;
                    
                    default:
                        break;
                }

				SpawnTheComboText();
			}
			
			// The cooldown is only topped up, never cut, so a long remaining window survives even
			// when the cooldown for the new factor is shorter.
			if ( _cooldown < CurrentComboCooldown )
			{
				_cooldown = CurrentComboCooldown;
			}
		}
		else
		{
			// The first increase only opens the combo: the factor stays 0, and the achievement,
			// sound and text steps are skipped for this hit.
			_cooldown = CurrentComboCooldown;
			_isComboStarted = true;
		}

        // The bar's maximum is rebased to the current cooldown on every increase, including the
        // first, so the bar refills to full.
        GalvoTix.GUI.InGameHud.ComboCooldownBar.Max = _cooldown;
        GalvoTix.GUI.InGameHud.ComboCooldownBar.Value = _cooldown;
        GalvoTix.GUI.InGameHud.ComboCooldownBar.AddProgress( 0 );
    }
	
	private void SpawnTheComboText()
	{
		_comboText.SetText( CurrentComboText );
		_comboText.gameObject.SetActive( true );
		_comboText.SetColor( CurrentComboColor );
		_comboText.PlayAnimation( CurrentComboText );
	}
	
	/// <summary>
	/// Increases the combo by 1 level. Same as IncreaseCombo( 1 );
	/// </summary>
	public void IncreaseCombo()
	{
		IncreaseCombo( 1 );
	}

	private void Update()
	{
		if ( !_freeze )
		{
			// The combo ends once the cooldown reaches zero during play. While frozen or outside
			// Playing, it neither counts down nor ends.
			if ( _cooldown >= 0 && _isComboStarted ) 
			{
				if ( GalvoTix.instance.CurrentState == GalvoTix.States.Playing )
				{
					_cooldown -= Time.deltaTime;
                    GalvoTix.GUI.InGameHud.ComboCooldownBar.AddProgress( -Time.deltaTime );
					
					if ( _cooldown <= 0 )
					{
                        // The cumulative HUD effect is shown before Reset zeroes the combo scores.
                        GalvoTix.GUI.InGameHud.CumulativeBicik();
					
						GalvoTix.Combo.Reset();
					}
				}
			}
		}
		
		if ( GalvoTix.Level.IsLastSection )
		{
			// Once the window has passed, every queued position is spawned, then the window is
			// cleared. -1 marks it as closed.
			if ( _firstComboSpawned > -1f && 
			    Time.realtimeSinceStartup - _firstComboSpawned > .1f )
			{
				// With fewer than three texts, each multiple of 5 gets its own flip text. Bigger
				// bursts all use the rotating move texts.
				if ( _3dPositions.Count < 3 )
				{
                    for ( int i = 0; i < _3dPositions.Count; i++ ) 
                    {
                        if ( ( GalvoTix.Combo.Factor - i ) % 5 == 0 )
                        {
                            _tempText = GalvoTix.GUI.InGameHud.SpawnInGameText(
                                _3dPositions[i],
                                ( GalvoTix.Combo.Factor - i ).ToString( "#x" ),
                                GalvoTix.Combo.CurrentComboColor,
                                InGameHud.TextEffect.NeonText,
                                null );
                            _tempText.SetFontSize( comboFontSize );
                            _tempText.PlayAnimation(
                                "Flip",
                                UnityEngine.Random.value * 100f > 50f ? "ScaleDownX" : "ScaleDownY" );
                        }
                        else
                        {
                            ClockWiseComboSpawn( i );
                        }
                    }
				}
				else
				{
					for ( int i = 0; i < _3dPositions.Count; i++ ) 
					{
					    ClockWiseComboSpawn( i );
					}
				}
				
				_3dPositions.Clear();
				_firstComboSpawned = -1;
			}
		}
		else
		{
			if ( _firstComboSpawned > -1f && 
			    Time.realtimeSinceStartup - _firstComboSpawned > .1f )
			{
				_comboFactorText.SetColor( CurrentComboColor );
				_comboFactorText.SetText( _delayedFactor + "x" );
				_comboFactorText.PositionFromMainToGui = 
                    _3dPositions[ _3dPositions.Count - 1 ];
				_comboFactorText.ResetMaximumWidth();
				_comboFactorText.gameObject.SetActive( true );
				
				if ( GalvoTix.Combo.Factor % 5 == 0 )
				{
                    _comboFactorText.PlayAnimation(
                        "Flip",
                        UnityEngine.Random.value * 100f > 50f ? "ScaleDownX" : "ScaleDownY" );
				}
				else
				{
                    _comboFactorText.PlayAnimation( 
                        "PunchScale",
                        UnityEngine.Random.value*100f > 50f ? "ScaleDownX" : "ScaleDownY"  );
				}
				
				_3dPositions.Clear();
				_firstComboSpawned = -1;
			}
		}
	}

    void ClockWiseComboSpawn( int i )
    {
        _tempText = GalvoTix.GUI.InGameHud.SpawnInGameText(
                    _3dPositions[ i ],
                    ( GalvoTix.Combo.Factor - i ).ToString( "#x" ),
                    GalvoTix.Combo.CurrentComboColor,
                    InGameHud.TextEffect.NeonText,
                    null );

        // Each spawned text moves in the next direction of up, right, down, left. The index
        // persists across bursts and is reset only by Reset.
        switch ( _lastComboDirectionIndex % 4 )
        {
            case 0:
            _tempText.GetAnimationByName( "Move" ).animParams[ 0 ].vec = Vector3.up;
            break;
            case 1:
            _tempText.GetAnimationByName( "Move" ).animParams[ 0 ].vec = Vector3.right;
            break;
            case 2:
            _tempText.GetAnimationByName( "Move" ).animParams[ 0 ].vec = Vector3.down;
            break;
            case 3:
            _tempText.GetAnimationByName( "Move" ).animParams[ 0 ].vec = Vector3.left;
            break;
            default:
            break;
        }
        _tempText.SetFontSize( comboFontSize );
        _tempText.PlayAnimation( 
            "Move",
            UnityEngine.Random.value * 100f > 50f ? "ScaleDownX" : "ScaleDownY" );
        _lastComboDirectionIndex++;
    }
}
