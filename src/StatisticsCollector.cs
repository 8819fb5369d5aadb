/*
 * Collects gameplay statistics in static stores and uploads them when the session ends;
 * separately, it gates play on a daily server check. Numeric values accumulate in UnSavedData.
 * Running timers live in three timer maps. Committed values are kept as string lists in
 * StatsListByType. UploadFileStats stops the timers and moves unsaved values into that last store,
 * then Upload posts a session record and sends the reply as the session id with every later form.
 * SendData and CheckDate both retry requests through CheckForConnectionError, which leaves its
 * outcome in ReturnCode for the caller to read.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using System.Linq;
using SimpleJSON;
using System.Text;


public class StatisticsCollector : MonoBehaviour
{
	/// <summary>
	/// Captured once in Awake and sent as the session start with the first upload form.
	/// </summary>
	private static string _sessionStartTime;
	/// <summary>
	/// Set in Awake, so it points at the last instance to wake; the stores below are static and
	/// shared by all instances.
	/// </summary>
	public static StatisticsCollector instance;

	/// <summary>
	/// Keys both stores, so the same data key can exist separately under different types.
	/// </summary>
	public enum StatType
	{
		SysInfo,
		Dead,
		AchievementCompleted,
		UserStat,
		Transaction,
		PerkActivation,
		ScreenTime
	}

	/// <summary>
	/// Written only by CheckForConnectionError, so after each request these hold the outcome of the
	/// latest attempt: the response text on success, or the error or "404" on failure.
	/// </summary>
	static class ReturnCode
	{
		internal static string _lastReturnCode;
		internal static bool _isReturnCodeError;
	}

	void Awake()
	{
		instance = this;

		_sessionStartTime = DateTime.Now.ToString ("yyyyMMddHmmss");
	}

	#region List Getter
	/// <summary>
	/// Numeric values not yet committed; UpdateData adds to them and SaveData turns them into
	/// strings in StatsListByType.
	/// </summary>
	static Dictionary<StatType,Dictionary<string, float>> _unsavedData;
	public static Dictionary<StatType,Dictionary<string, float>> UnSavedData
	{
		get
		{
			if ( _unsavedData == null )
			{
				_unsavedData = new Dictionary<StatType,Dictionary<string, float>>();
			}

			return _unsavedData;
		}
		set
		{
			_unsavedData = value;
		}
	}

	/// <summary>
	/// Timer key to the realtimeSinceStartup value at which the current pause began; present only
	/// while paused.
	/// </summary>
	static Dictionary<string, float> _timerPauseList;
	public static Dictionary<string, float> TimerPauseList
	{
		get
		{
			if ( _timerPauseList == null )
			{
				_timerPauseList = new Dictionary<string, float>();
			}
			
			return _timerPauseList;
		}
	}

	/// <summary>
	/// Timer key to the total seconds spent paused so far; StopTimer and ResetTimer read it and
	/// then remove it.
	/// </summary>
	static Dictionary<string, float> _timerDelayList;
	public static Dictionary<string, float> TimerDelayList
	{
		get
		{
			if ( _timerDelayList == null )
			{
				_timerDelayList = new Dictionary<string, float>();
			}
			
			return _timerDelayList;
		}
	}

	/// <summary>
	/// Timer key to its start time in realtimeSinceStartup seconds.
	/// </summary>
	static Dictionary<string, float> _timerList;
	public static Dictionary<string, float> TimerList
	{
		get
		{
			if ( _timerList == null )
			{
				_timerList = new Dictionary<string, float>();
			}
			
			return _timerList;
		}
	}

	/// <summary>
	/// Committed values: for each type, a key maps to a list of strings, so repeated AddData calls
	/// on one key keep every entry.
	/// </summary>
	static Dictionary<StatType,Dictionary<string,List<string>>> _statsListByType;
	static Dictionary<StatType,Dictionary<string,List<string>>> StatsListByType
	{
		get
		{
			if ( _statsListByType == null )
			{
				_statsListByType = new Dictionary<StatType,Dictionary<string,List<string>>>();
			}
			
			return _statsListByType;
		}
	}
	#endregion

	/// <summary>
	/// True only when the key is absent under this type in both UnSavedData and StatsListByType, so
	/// one key cannot be in both stores at once.
	/// </summary>
	static bool IsKeyFree( string key, StatType statType )
	{
		return
			(
				(!UnSavedData.ContainsKey( statType ) ||
				( UnSavedData.ContainsKey( statType ) && !UnSavedData[statType].ContainsKey( key ) ) )
				
				&&
				
				( !StatsListByType.ContainsKey( statType ) ||
				( StatsListByType.ContainsKey( statType ) && !StatsListByType[statType].ContainsKey( key ) ) ) );
	}
	
	/// <summary>
	/// Raw time since the start, without subtracting pauses; returns -1 when no timer has that key.
	/// </summary>
	public static float GetTimerValue( string key )
	{
		if ( TimerList.ContainsKey( key ) )
		{
			return Time.realtimeSinceStartup - TimerList[key];
		}
		
		return -1;
	}

	
	/// <summary>
	/// Returns a copy of the list as an array, or null when the key or type has never been stored.
	/// </summary>
	public static string[] GetDataValue ( string key, StatType statType )
	{
		if ( StatsListByType.ContainsKey( statType ) && StatsListByType[statType].ContainsKey( key ) )
		{
			return StatsListByType[statType][key].ToArray();
		}
		
		return null;
	}

	/// <summary>
	/// Returns only the first stored entry. Upload uses this for SysInfo with a null default and
	/// for UserStat with "0".
	/// </summary>
	public static string GetDataSingleValue ( string key, StatType statType, string defaultValue = null )
	{
		if ( StatsListByType.ContainsKey( statType ) && StatsListByType[statType].ContainsKey( key ) )
		{
			return StatsListByType[statType][key][0].ToString();
		}
		
		return defaultValue;
	}
	
	/// <summary>
	/// When the timer already exists, it restarts from now if throwErrorIfAlreadyActive is false,
	/// and otherwise only logs an error.
	/// </summary>
	public static void StartTimer( string key, bool throwErrorIfAlreadyActive = true )
	{
		if ( !TimerList.ContainsKey( key ) )
		{
			TimerList.Add( key, Time.realtimeSinceStartup );
		}
		else if ( !throwErrorIfAlreadyActive )
		{
			TimerList[key] = Time.realtimeSinceStartup;
		}
		else
		{
			Debug.LogError(key + " Timer already active.");
		}
	}

	/// <summary>
	/// With remove false, the start time stays in TimerList; UploadFileStats relies on this so it
	/// can clear the map after looping over it.
	/// </summary>
	public static void StopTimer( string key, bool remove = true )
	{
		if ( TimerList.ContainsKey( key ) )
		{
			// The timer is unpaused before the delay is read, so a pause still open at this point
			// is counted in delayAmount.
			float delayAmount = 0;

			//Unpause timer before eval.
			PauseTimer( key, false );

			if ( TimerDelayList.ContainsKey( key ) )
			{
				delayAmount = TimerDelayList[key];
				TimerDelayList.Remove( key );
			}

			// Stored as "start,length,delay" in ScreenTime; Upload splits on commas and reads
			// exactly these three fields. Example: start 10, now 25, delay 4 gives "10,11,4".
			AddData( key,
			        string.Format( "{0},{1},{2}", TimerList[key], (Time.realtimeSinceStartup - TimerList[key] - delayAmount) , delayAmount),
			        StatType.ScreenTime );

			if ( remove )
			{
				TimerList.Remove( key );
			}
		}
		else
		{
			Debug.LogError(key + " Timer is not active.");
		}
	}

	/// <summary>
	/// Pausing only marks timers that exist and are not already paused. Unpausing adds the paused
	/// span to the delay: a pause from 20 to 23, then another of 2 seconds, gives a delay of 5.
	/// Unpausing a timer that is not paused does nothing.
	/// </summary>
	public static void PauseTimer( string key, bool pause )
	{
		if ( pause )
		{
			if ( !TimerPauseList.ContainsKey( key ) )
			{
				if ( TimerList.ContainsKey( key ) )
				{
					// The pause mark records the current time, so the delay added on unpause is the
					// time spent paused.
					TimerPauseList.Add( key, Time.realtimeSinceStartup );
				}
			}
			else
			{
				Debug.LogError( "Timer already paused." );
			}
		}
		else
		{
			if ( TimerPauseList.ContainsKey( key ) )
			{
				if ( TimerDelayList.ContainsKey( key ) )
				{
					TimerDelayList[key] += (Time.realtimeSinceStartup - TimerPauseList[key]);
				}
				else
				{
					TimerDelayList.Add( key, Time.realtimeSinceStartup - TimerPauseList[key] );
				}

				TimerPauseList.Remove( key );
			}
		}
	}

	/// <summary>
	/// Records the same "start,length,delay" entry as StopTimer, then restarts the timer from now
	/// with no delay. This suits consecutive stays that share one key.
	/// </summary>
	public static void ResetTimer( string key, bool createIfNotExist = false )
	{
		if ( TimerList.ContainsKey( key ) )
		{
			float delayAmount = 0;
			
			//Unpause timer before eval.
			PauseTimer( key, false );
			
			if ( TimerDelayList.ContainsKey( key ) )
			{
				delayAmount = TimerDelayList[key];
				TimerDelayList.Remove( key );
			}
			
			AddData( key,
			        string.Format( "{0},{1},{2}", TimerList[key], (Time.realtimeSinceStartup - TimerList[key] - delayAmount) , delayAmount),
			        StatType.ScreenTime );
			
			TimerList[key] = Time.realtimeSinceStartup;
		}
		else if ( createIfNotExist )
		{
			// Only reached when the key is absent, so StartTimer adds it without logging an error.
			StartTimer( key );
		}
	}
	
	/// <summary>
	/// Ignored without notice when the key already exists under this type in either store.
	/// </summary>
	public static void CreateData( string dataKey, float value, StatType statType )
	{
		if ( IsKeyFree( dataKey, statType ) )
		{
			if ( !UnSavedData.ContainsKey( statType ) )
			{
				UnSavedData.Add(statType, new Dictionary<string, float>() );
			}
			
			UnSavedData[statType].Add( dataKey, value );
		}
	}
	
	/// <summary>
	/// Adds to a pending value or creates it: a value created as 2 and then updated by 3 holds 5.
	/// If the key was already saved, the CreateData call stores nothing.
	/// </summary>
	public static void UpdateData( string dataKey, float valueToBeAdded, StatType statType )
	{
		if ( UnSavedData.ContainsKey( statType ) && UnSavedData[statType].ContainsKey( dataKey ) )
		{
			UnSavedData[statType][dataKey] += valueToBeAdded;
		}
		else
		{
			CreateData( dataKey, valueToBeAdded, statType );
		}
	}
	
	/// <summary>
	/// Moves one pending number into a new single-entry string list. With removekey false, the
	/// caller must clear UnSavedData itself, as UploadFileStats does after its loop.
	/// </summary>
	public static void SaveData( string dataKey, StatType statType, bool removekey = true )
	{
		if ( UnSavedData.ContainsKey( statType ) && UnSavedData[statType].ContainsKey( dataKey ) )
		{
			if ( !StatsListByType.ContainsKey( statType ) )
			{
				StatsListByType.Add(statType,new Dictionary<string, List<string>>());
			}
			
			StatsListByType[statType].Add( dataKey, new List<string>() );
			StatsListByType[statType][dataKey].Add( UnSavedData[statType][dataKey].ToString() );

			if ( removekey )
			{
				UnSavedData[statType].Remove( dataKey );
			}
		}
	}
	
	/// <summary>
	/// Converts the number with float.ToString and appends it like any other string entry.
	/// </summary>
	public static void AddData( string key, float value, StatType statType )
	{
		AddData(key, value.ToString(), statType);
	}

	/// <summary>
	/// Creates the list the first time a free key is seen, then always appends, so each call adds
	/// one entry.
	/// </summary>
	public static void AddData( string key, string value, StatType statType )
	{
		if ( IsKeyFree( key, statType ) )
		{
			if ( !StatsListByType.ContainsKey( statType ) )
			{
				StatsListByType.Add(statType,new Dictionary<string, List<string>>());
			}

			StatsListByType[statType].Add( key, new List<string>() );
		}
		
		StatsListByType[statType][key].Add( value );
	}
	
	/// <summary>
	/// Empties the list but keeps the key, so IsKeyFree still reports it as taken.
	/// </summary>
	public static void ClearData( string key, StatType statType )
	{
		if ( StatsListByType.ContainsKey( statType ) && StatsListByType[statType].ContainsKey( key ) )
		{
			StatsListByType[statType][key].Clear();
		}
	}
	
	/// <summary>
	/// Does nothing when the key is absent; otherwise leaves exactly one entry.
	/// </summary>
	public static void ReplaceData( string key, float value, StatType statType )
	{
		if ( StatsListByType.ContainsKey( statType ) && StatsListByType[statType].ContainsKey( key ) )
		{
			StatsListByType[statType][key].Clear();
			StatsListByType[statType][key].Add( value.ToString() );
		}
	}
	
	/// <summary>
	/// Posts the form and repeats it while CheckForConnectionError reports failure, for up to four
	/// requests. The caller reads the result from ReturnCode after the coroutine finishes.
	/// </summary>
	IEnumerator SendData(WWWForm form )
	{
			int retryCount = 0;
			int maxRetryCount = 3;

			WWW w;

			do
			{
				w = new WWW( "http://www.game-server.example/betaDbInsert.php", form );
				yield return w;
				retryCount++;
			}
			while ( !CheckForConnectionError( w ) && retryCount <= maxRetryCount );
	}

	/// <summary>
	/// Skips the server when the stored activation is less than 24 hours old. Otherwise it polls
	/// the server and treats a response text of exactly "true" as permission to play.
	/// </summary>
	IEnumerator CheckDate()
	{
		bool isActivated = false;
		bool isConnected = false;

		DateTime lastActivation;
		if ( DateTime.TryParse( SecurePlayerPrefs.GetString("activatedOn", null), out lastActivation ))
		{
			isActivated = DateTime.Now.Subtract( lastActivation ).TotalHours < 24;
		}

		if ( !isActivated )
		{

			GalvoTix.GUI.PopUp.Close();

			if ( GalvoTix.Language.CurrentLanguage == LanguageManager.Languages.TR )
			{
				GalvoTix.GUI.PopUp.Show(	"Lütfen Bekleyin...",
				           "Beta'yı aktive etmek için sunucuya bağlanıyor.");
			}
			else
			{
				GalvoTix.GUI.PopUp.Show(	"Please Wait...",
	           "Connecting to server to activate Beta.");
			}
				
			
			int retryCount = 0;
			int maxRetryCount = 3;
			
			WWW w;
			do
			{
				w = new WWW( "http://www.game-server.example/expireDate.php" );
				yield return w;
				retryCount++;
			}
			while ( !CheckForConnectionError( w ) && retryCount <= maxRetryCount );

			// Stays false when the activation was still valid, because the server was not
			// contacted.
			isConnected = retryCount <= maxRetryCount;

		} 

		// Not activated and no successful reply leads to a popup whose buttons quit the game. A
		// reply other than "true" leads to an end-of-test popup with an extra button.
		if ( !isActivated )
		{
			if ( !isConnected )
			{
				GalvoTix.GUI.PopUp.Close();

				if ( GalvoTix.Language.CurrentLanguage == LanguageManager.Languages.TR )
				{
					GalvoTix.GUI.PopUp.Show( 
					           "Üzgünüz ",
					           "Beta'yı oynayabilmek için günde bir kere ative etmen gerekiyor !",
					           "Peki :(", 
					           BetaExpired
					           );
				}
				else
				{
					GalvoTix.GUI.PopUp.Show( 
				           "We are Sorry :(",
				          "You need to [#e5e500]activate[#FFFFFF] the game by [#e5e500]connecting[#FFFFFF] to internet [#e5e500]once in a day[#FFFFFF] to able to test Beta !",
				"Ok :(", 
				BetaExpired
				);

				}
			

			}
			else if ( StatisticsCollector.ReturnCode._lastReturnCode != "true" )
			{

				GalvoTix.GUI.PopUp.Close();

				if ( GalvoTix.Language.CurrentLanguage == LanguageManager.Languages.TR )
				{
					GalvoTix.GUI.PopUp.Show( 
					           "Üzgünüz :(",
					           "Bir Beta testi daha burada bitiyor. Daha fazlası için[#e5e500]Twitter[#FFFFFF] dan bizi takip edin!",
					           "Twitter",
					           "Kapat :(",
					           BetaExpired
					           );
				}
				else
				{
				GalvoTix.GUI.PopUp.Show( 
					           "We are Sorry :(",
					           "Our beta test session has been ended.Check back on our [#e5e500]Twitter[#FFFFFF] to find out more!",
					           "Twitter",
					           "Close :(",
					           BetaExpired
					           );
				}
			}
		}

		// Covers a server reply of "true" as well as a still-valid activation. Both renew the
		// stored activation time and show the information popup.
		if ( ( StatisticsCollector.ReturnCode._lastReturnCode == "true" && isConnected )
		    || ( !isConnected && isActivated ) )
		{
			// Saved in the long date format "D", which DateTime.TryParse reads back on the next
			// check.
			SecurePlayerPrefs.SetString<string>("activatedOn", DateTime.Now.ToString("D") );

			GalvoTix.GUI.PopUp.Close();

			if ( GalvoTix.Language.CurrentLanguage == LanguageManager.Languages.TR )
			{
				GalvoTix.GUI.PopUp.Show( 
				"Bilgi",
				"Bu oyun hala [#e5e500]yapım aşamasında! [#FFFFFF]Son ürün çok daha [#e5e500]kaliteli olacak!\n[#FFFFFF]" ,
				"Tamam",
				BetaNotification
				);
			}
			else
			{
				GalvoTix.GUI.PopUp.Show( 
                  "Information",
                  "This is a work in [#e5e500]Progress[#FFFFFF] and [#e5e500]does not reflect[#FFFFFF] the final quality.\n" ,
					"Got It !",
					BetaNotification
					);
			}
		}
	}
	
	/// <summary>
	/// Closes the information popup when its OK button is tapped; other taps are ignored.
	/// </summary>
	void BetaNotification(ref POINTER_INFO ptr)
	{
		if (ptr.evt == POINTER_INFO.INPUT_EVENT.TAP)
		{
			switch (ptr.hitInfo.transform.name)
			{
			case "Button OK":

				GalvoTix.GUI.PopUp.Close();
				break;
			}
		}
	}


	/// <summary>
	/// OK and No both close the popup and quit. Yes opens a page chosen by the current language and
	/// leaves the popup open.
	/// </summary>
	void BetaExpired(ref POINTER_INFO ptr)
	{
		if (ptr.evt == POINTER_INFO.INPUT_EVENT.TAP)
		{
			switch (ptr.hitInfo.transform.name)
			{
			case "Button OK":

				GalvoTix.GUI.PopUp.Close();
				Application.Quit();

				break;

				case "Button No":
				
				GalvoTix.GUI.PopUp.Close();
				Application.Quit();
				
				break;

				case "Button Yes":
				
				if ( GalvoTix.Language.CurrentLanguage == LanguageManager.Languages.TR )
				{
					Application.OpenURL( "https://twitter.com/GameAccount_tr" );
				}
				else
				{
					Application.OpenURL( "https://twitter.com/GameAccount" );	
				}
				
				break;
			}
		}
	}


	/// <summary>
	/// Input stays locked for the whole upload and is unlocked only after the final save is
	/// requested. Later sends are made whether or not they succeed.
	/// </summary>
	IEnumerator Upload()
	{
		GalvoTix.Input.LockInput();

		string Id = SystemInfo.deviceUniqueIdentifier;

		//Save session start.
		WWWForm form = new WWWForm();
		form.AddField( "oper", "session_start" );
		form.AddField( "deviceId", Id );
		form.AddField( "sessionStartTime", _sessionStartTime );
		form.AddField( "sessionEndTime", DateTime.Now.ToString ("yyyyMMddHmmss") );
		
		yield return StartCoroutine( SendData( form ) );

		//Get session id.
		if ( !ReturnCode._isReturnCodeError )
		{
			string sessionId = ReturnCode._lastReturnCode;

			//Save screen time.
			if ( StatsListByType.ContainsKey(StatType.ScreenTime) )
			{
				foreach ( KeyValuePair<string, List<string>> item in StatsListByType[StatType.ScreenTime] )
				{
					foreach ( string subItem in item.Value )
					{
						string[] tempArray = subItem.Split(',');
						form = new WWWForm();
						form.AddField( "oper", "screen_time" );
						form.AddField( "sessionId", sessionId );
						// ScreenTime keys are split on commas and must contain at least two parts,
						// the screens moved from and to.
						form.AddField( "transitionFrom", item.Key.Split(',')[0] );
						form.AddField( "transitionTo", item.Key.Split(',')[1] );
						form.AddField( "startTime", tempArray[0] );
						form.AddField( "stayLenght", tempArray[1] );
						form.AddField( "delayLenght", tempArray[2] );
						yield return StartCoroutine( SendData( form ) );
					}
				}
			}

			//Save system info.
			form = new WWWForm();
			form.AddField( "oper", "sys_info" );
			form.AddField( "sessionId", sessionId );
			form.AddField( "deviceModel", GetDataSingleValue( "deviceModel",StatType.SysInfo ) );
			form.AddField( "operatingSystem", GetDataSingleValue( "operatingSystem",StatType.SysInfo ) );
			form.AddField( "graphicsDeviceName", GetDataSingleValue( "graphicsDeviceName",StatType.SysInfo ) );
			form.AddField( "graphicsMemorySize", GetDataSingleValue( "graphicsMemorySize",StatType.SysInfo ) );
			form.AddField( "graphicsPixelFillrate", GetDataSingleValue( "graphicsPixelFillrate",StatType.SysInfo ) );
			form.AddField( "graphicsShaderLevel", GetDataSingleValue( "graphicsShaderLevel",StatType.SysInfo ) );
			form.AddField( "processorCount", GetDataSingleValue( "processorCount",StatType.SysInfo ) );
			form.AddField( "processorType", GetDataSingleValue( "processorType",StatType.SysInfo ) );
			form.AddField( "graphicsDeviceVersion", GetDataSingleValue( "graphicsDeviceVersion",StatType.SysInfo ) );

			yield return StartCoroutine( SendData( form ) );

			//Save user stats.
			form = new WWWForm();
			form.AddField( "oper", "user_stat" );
			form.AddField( "sessionId", sessionId );
			form.AddField( "dragRetry", GetDataSingleValue("dragRetry",StatType.UserStat,"0") );
			form.AddField( "richPlanetRetryCount", GetDataSingleValue("richPlanetRetryCount",StatType.UserStat,"0") );
			form.AddField( "comboMoveRetry", GetDataSingleValue("comboMoveRetry",StatType.UserStat,"0") );
			form.AddField( "meteorRetryCount", GetDataSingleValue("meteorRetryCount",StatType.UserStat,"0") );
			form.AddField( "comboChainRetry", GetDataSingleValue("comboChainRetry",StatType.UserStat,"0") );
			form.AddField( "highestLevel", GetDataSingleValue("highestLevel",StatType.UserStat,"0") );
			form.AddField( "averageFps", GetDataSingleValue("averageFps",StatType.UserStat,"0") );
			form.AddField( "specialPlanetRetryCount", GetDataSingleValue("specialPlanetRetryCount",StatType.UserStat,"0") );
			form.AddField( "highScore", GetDataSingleValue("highScore",StatType.UserStat,"0") );
			form.AddField( "minFps", GetDataSingleValue("minFps",StatType.UserStat,"0") );
			form.AddField( "highestComboLevel", GetDataSingleValue("highestComboLevel",StatType.UserStat,"0") );
			form.AddField( "throwRetry", GetDataSingleValue("throwRetry",StatType.UserStat,"0") );
			form.AddField( "asteroidRetryCount", GetDataSingleValue("asteroidRetryCount",StatType.UserStat,"0") );
			form.AddField( "averageCombo", GetDataSingleValue("averageCombo",StatType.UserStat,"0") );
			form.AddField( "averageScore", GetDataSingleValue("averageScore",StatType.UserStat,"0") );
			form.AddField( "averageResource", GetDataSingleValue("averageResource",StatType.UserStat,"0") );
			form.AddField( "averageDistance", GetDataSingleValue("averageDistance",StatType.UserStat,"0") );
			form.AddField( "averageLevel", GetDataSingleValue("averageLevel",StatType.UserStat,"0") );
			form.AddField( "highestResource", GetDataSingleValue("highestResource",StatType.UserStat,"0") );
			
			yield return StartCoroutine( SendData( form ) );

			//Save perk usage.
			if ( StatsListByType.ContainsKey(StatType.PerkActivation) )
			{
				foreach ( KeyValuePair<string, List<string>> item in StatsListByType[StatType.PerkActivation] )
				{
					foreach ( string subItem in item.Value )
					{
						// Perk entries are read as time, perk level, theme, section and level, so
						// each needs at least five comma-separated fields.
						string[] tempArray = subItem.Split(',');
						form = new WWWForm();
						form.AddField( "oper", "perk_usage" );
						form.AddField( "sessionId", sessionId );
						form.AddField( "perkLevel", tempArray[1] );
						form.AddField( "eventTime", tempArray[0] );
						form.AddField( "eventLevel", tempArray[4] );
						form.AddField( "themeId", tempArray[2] );
						form.AddField( "eventSection", tempArray[3] );
						form.AddField( "objectName", item.Key );
						yield return StartCoroutine( SendData( form ) );
					}
				}
			}

			//Save transaction info.
			if ( StatsListByType.ContainsKey(StatType.Transaction) )
			{
				foreach ( KeyValuePair<string, List<string>> item in StatsListByType[StatType.Transaction] )
				{
					foreach ( string subItem in item.Value )
					{
						form = new WWWForm();
						form.AddField( "oper", "transaction" );
						form.AddField( "sessionId", sessionId );
						form.AddField( "objectName", item.Key );
						// Each transaction entry is sent unchanged as its id.
						form.AddField( "transId", subItem );
						yield return StartCoroutine( SendData( form ) );
					}
				}
			}
			else
			{
				Debug.Log("No trans.");
			}
			
			//Save dead info.
			if ( StatsListByType.ContainsKey(StatType.Dead) )
			{
				foreach ( KeyValuePair<string, List<string>> item in StatsListByType[StatType.Dead] )
				{
					foreach ( string subItem in item.Value )
					{
						// Dead entries need at least four fields: time, level, theme, section.
						string[] tempArray = subItem.Split(',');
						form = new WWWForm();
						form.AddField( "oper", "player_dead" );
						form.AddField( "sessionId", sessionId );
						form.AddField( "objectName", item.Key );
						form.AddField( "eventTime", tempArray[0] );
						form.AddField( "eventLevel", tempArray[1] );
						form.AddField( "eventSection", tempArray[3] );
						form.AddField( "themeId", tempArray[2] );
						yield return StartCoroutine( SendData( form ) );
					}
				}
			}
			else
			{
				Debug.Log("No dead.");
			}
			
			//Save achievement info.
			if ( StatsListByType.ContainsKey(StatType.AchievementCompleted) )
			{
				foreach ( KeyValuePair<string, List<string>> item in StatsListByType[StatType.AchievementCompleted] )
				{
					foreach ( string subItem in item.Value )
					{
						// Achievement entries use the same first four fields as dead entries plus
						// a fifth for the secret flag.
						string[] tempArray = subItem.Split(',');
						form = new WWWForm();
						form.AddField( "oper", "achievements" );
						form.AddField( "sessionId", sessionId );
						form.AddField( "objectName", item.Key );
						form.AddField( "eventTime", tempArray[0] );
						form.AddField( "eventLevel", tempArray[1] );
						form.AddField( "eventSection", tempArray[3] );
						form.AddField( "themeId", tempArray[2] );
						form.AddField( "isSecret", tempArray[4] );
						yield return StartCoroutine( SendData( form ) );
					}
				}
			}
			else
			{
				Debug.Log("No new achievements.");
			}

		}

		// Saves everything with the quit callback, so finishing the upload leads to quitting.
		GalvoTix.SaveLoad.Save(SaveLoadManager.Scope.All, GalvoTix.instance.QuitGame);
		GalvoTix.Input.UnlockInput(false);

	}
	
	/// <summary>
	/// Returns true on success, not on error. A response containing "404" anywhere in its text
	/// counts as a failure. The request is disposed only on success.
	/// </summary>
	static bool CheckForConnectionError ( WWW w )
	{
		if ( w.error != null )
		{
			ReturnCode._lastReturnCode = w.error;
			ReturnCode._isReturnCodeError = true;
			return false;
		}
		else if ( w.text.Contains("404") )
		{
			ReturnCode._lastReturnCode = "404";
			ReturnCode._isReturnCodeError = true;
			return false;
		}
		else
		{
			ReturnCode._lastReturnCode = w.text;
			ReturnCode._isReturnCodeError = false;
			w.Dispose();
			return true;
		}
	}

	public void CheckForExpireDate()
	{
		// Started by method name, so CheckDate runs as a coroutine on this instance.
		StartCoroutine( "CheckDate" );
	}
	
	/// <summary>
	/// Timers must be stopped and pending values saved before Upload starts, because Upload reads
	/// only StatsListByType.
	/// </summary>
	public void UploadFileStats()
	{

		foreach ( KeyValuePair<string, float> item in TimerList )
		{
			StopTimer( item.Key, false );
		}

		// Clearing after the loop is needed because StopTimer was told not to remove keys while
		// the map was being enumerated.
		TimerList.Clear();


		foreach ( KeyValuePair<StatType,Dictionary<string, float>> item in UnSavedData )
		{
			foreach ( KeyValuePair<string, float> subItem in item.Value )
			{
				SaveData( subItem.Key, item.Key, false );
			}
		}

		UnSavedData.Clear();

		StartCoroutine( Upload() );
	}

}
