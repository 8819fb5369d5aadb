/*
 * Keeps the run's score, distance, combo score and resource balance, plus high scores and lifetime
 * totals. Many values come in pairs: an actual value changed at once and a shown value that the
 * HUD reads, moved toward it over frames by LateUpdate or the coroutines. Adders ignore input
 * unless the game state is Playing, and they cap the totals while the first tutorial runs.
 * UpdateHiScore raises the highs and sends the high score to Facebook when a session exists.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ScoreManager : MonoBehaviour {
	[HideInInspector]
	public float globalScore;

	private float _globalDistance;
	private float _comboScoreActual;
	private float _cumulativeComboScore;

	private int _tutorialScoreLimit = 20000;
	private int _tutorialResourceLimit = 50;
	private Vector3 _screePos;
	private Text2D _scoreText;

	private int _globalResources;
	private float _highScore;
	private float _highDistance;

	private int _inGameResourcesActual;
	private int _inGameResourcesForShow;

	private float _lastScoreUpdateTime;

	private int _avaibleTotalResourcesForShow;
	private int _avaibleTotalResourcesActual;

	private float _actualScore; // actual score floaty
	private float _previousScore; // score of a frame before
	private float _scoreForShow; // score for score text

	private float _totalDistance;

	private float _sessionTime;

	/// <summary>
	/// A nonzero value also replaces CumulativeComboScore with itself; setting zero leaves the
	/// cumulative score as it is.
	/// </summary>
	public float ComboScoreActual
	{
		get { return _comboScoreActual; }
		set {
			_comboScoreActual = value;
			if(value == 0f) return;
			CumulativeComboScore = value;
		}
	}
	
	/// <summary>
	/// Clamps at 0 and refreshes the HUD only when the integer part changes: 10.2 to 10.9 is
	/// silent, 10.9 to 11.1 updates.
	/// </summary>
	public float CumulativeComboScore
	{
		get{ return _cumulativeComboScore;  }
		set{
			if(value<0) value = 0;
			if((int)_cumulativeComboScore != (int)value)
			{
				_cumulativeComboScore = value;
				GalvoTix.GUI.InGameHud.UpdateCumulativeScore();
			} else
				_cumulativeComboScore = value;
		}
	}

	public float GlobalDistance {
		get { return _globalDistance; }
		set { _globalDistance = value; }
	}

	public int GlobalResources {
		get { return _globalResources; }
		set { _globalResources = value; }
	}

	public float HighScore {
		get { return _highScore; }
		set { _highScore = value; }
	}

	public float HighDistance {
		get { return _highDistance; }
		set { _highDistance = value; }
	}

	public int AvaibleTotalResourcesForShow {
		get { return _avaibleTotalResourcesForShow; }
		set { _avaibleTotalResourcesForShow = value; }
	}
	
	public int AvaibleTotalResourcesActual {
		get { return _avaibleTotalResourcesActual; }
		set { _avaibleTotalResourcesActual = value; }
	}

	public int InGameResourcesActual {
		get { return _inGameResourcesActual; }
	}

	public int InGameResourcesForShow {
		get { return _inGameResourcesForShow; }
		set {
			if(_inGameResourcesForShow!=value)
			{
				_inGameResourcesForShow = value;
				GalvoTix.GUI.InGameHud.UpdateResource();
			} else
				_inGameResourcesForShow = value;
		}
	}

	public float ActualScore { 
		get { return _actualScore; }
		set { _actualScore = value; }
	}

	public int ActualScoreRounded { 
		get { 
			return Mathf.FloorToInt(_actualScore); 
			
		}
	}

	public float ScoreForShow {
		get { return _scoreForShow; }
	}

	public float TotalDistance {
		get { return _totalDistance; }
		set { _totalDistance = value; }
	}

	public float SessionTime {
		get { return _sessionTime; }
	}

	void Awake () {
		useGUILayout = false;
	}

	public bool IsNewHighScore() {
		return _actualScore > _highScore;
	}

	/// <summary>
	/// Sends the high score, truncated to int, rather than this run's score.
	/// </summary>
	public void UpdateHiScore() {
		if(_highScore<_actualScore) _highScore = _actualScore;
		if(_highDistance<_totalDistance) _highDistance = _totalDistance;
	
		if(GalvoTix.Social.FacebookHelper.isLoggedIn) {						
			GalvoTix.Social.FacebookHelper.SaveScore((int)HighScore);
		}
	}

	public void ResetAllStats() {
		_inGameResourcesActual = 0;
		_inGameResourcesForShow = 0;
		_actualScore = _scoreForShow = 0f;
		_totalDistance = 0f;
		_cumulativeComboScore = 0f;
		_sessionTime = 0f;
		GalvoTix.GUI.InGameHud.UpdateResource (); // We need update twice since there 
		GalvoTix.GUI.InGameHud.UpdateScore ();  // are c lerps that doesnt update every frame
		GalvoTix.Combo.Reset ();
	}
	/// <summary>
	/// Also zeroes the lifetime values and writes those zeroes to PlayerPrefs, so the reset
	/// persists.
	/// </summary>
	public void ResetAllStatsIncludingGlobals() {
		ResetAllStats ();
		_globalResources = 0;
		_globalDistance = 0f;
		globalScore = 0f;
		_highDistance = 0f;
		_highScore = 0f;


		PlayerPrefs.SetFloat("highScore", _highScore);
		PlayerPrefs.SetFloat("highDistance", _highDistance);
		PlayerPrefs.SetInt("resources", _globalResources);
		PlayerPrefs.SetFloat("score", globalScore);
		PlayerPrefs.SetFloat("distance", _globalDistance);			
	}


	/// <summary>
	/// Drains the combo score in about 20 frames, using the integer part over 20 as the step, at
	/// least 1. Example: 95 gives 4 per frame for 24 frames; the setter clamps at 0, so the loop
	/// ends.
	/// </summary>
	IEnumerator ResetComboScoreForShowOverTime()
	{
		int targetLoop = 20;
		int pointsPerUpdate = (int)_cumulativeComboScore/targetLoop;		
		if(pointsPerUpdate<1) pointsPerUpdate = 1;

		while(_cumulativeComboScore>0)
		{
			CumulativeComboScore-=pointsPerUpdate;
			yield return new WaitForEndOfFrame();
		}

		CumulativeComboScore=0;
	}
	
	/// <summary>
	/// Spreads a change over 25 frames of points/25, then adds the remainder. Example: 1010 adds 40
	/// per frame, then 10; -1010 subtracts 40 per frame, then 10, since the C# remainder keeps the
	/// dividend's sign.
	/// </summary>
	IEnumerator ChangeAvaibleResourcesOverTime(int points)
	{
		int targetLoop = 25;
		int currentLoop = 0;
		int pointsPerUpdate = points/targetLoop;	

		while(targetLoop!=currentLoop)
		{
			AvaibleTotalResourcesForShow+=pointsPerUpdate;
			currentLoop++;
			yield return new WaitForEndOfFrame();
		}
		AvaibleTotalResourcesForShow+=points%targetLoop;
	}

	public void SetResources(int value)
	{
		AvaibleTotalResourcesForShow=value;
		_avaibleTotalResourcesActual = value;
	}

	/// <summary>
	/// The actual balance changes at once; only the shown balance animates.
	/// </summary>
	public void DepositResources(int value)
	{
		StartCoroutine(ChangeAvaibleResourcesOverTime(value));
		_avaibleTotalResourcesActual+=value;
	}

	/// <summary>
	/// Refuses without any change when the balance is short.
	/// </summary>
	public bool WithdrawResources(int value)
	{
		if(value>_avaibleTotalResourcesActual)
			return false;
		StartCoroutine(ChangeAvaibleResourcesOverTime(-value));
		_avaibleTotalResourcesActual-=value;
		return true;
	}

	public void AddScoreNoCumulative(float points)
	{
		if(GalvoTix.instance.CurrentState != GalvoTix.States.Playing) return;
		
		// While the first tutorial runs the score stops at 20000: at 19900, adding 500 gives
		// 20000.
		if(GalvoTix.Tutorial.IsInitialTutorialActive && _tutorialScoreLimit - _actualScore < points)
			_actualScore = _tutorialScoreLimit;
		else
			_actualScore += points;
	}

	public void AddScore(float points) {
		if(GalvoTix.instance.CurrentState != GalvoTix.States.Playing) return;
		ComboScoreActual += points;		
		AddScoreNoCumulative(points);
	}

	public void AddScore(int points) {
		AddScore((float)points);
	}

	public void AddDistance(float points) {
		if(GalvoTix.instance.CurrentState != GalvoTix.States.Playing) return;		
		_totalDistance += points;
	
		GlobalDistance += points;
	}

	public void AddResource(int points) {
		if(GalvoTix.instance.CurrentState != GalvoTix.States.Playing) return;
		// Tutorial cap of 50 resources: with 45 collected, 10 points becomes 5. The shown balance
		// then jumps straight to the actual one.
		if(GalvoTix.Tutorial.IsInitialTutorialActive && _tutorialResourceLimit - _inGameResourcesActual < points) // Tutorial limit
				points = _tutorialResourceLimit - _inGameResourcesActual;
		_inGameResourcesActual += points;
		_avaibleTotalResourcesActual += points;
		_globalResources += points;

		AvaibleTotalResourcesForShow = _avaibleTotalResourcesActual;
	}

	/// <summary>
	/// Moves the shown score toward the actual one by a deltaTime-scaled step each frame, and
	/// refreshes the HUD score at most once per 0.065 s of real time.
	/// </summary>
	void LateUpdate () {
		if(GalvoTix.instance.CurrentState == GalvoTix.States.Playing)
		{						
			_scoreForShow = MathS.Lerp(_scoreForShow, _actualScore, Time.deltaTime*2);
			_sessionTime += Time.deltaTime;

			if(Time.realtimeSinceStartup - _lastScoreUpdateTime > 0.065f)
			{
				GalvoTix.GUI.InGameHud.UpdateScore ();
				_lastScoreUpdateTime = Time.realtimeSinceStartup;
			}
		}
	}
}
