/*
 * Wraps the Android Facebook plugin for sign-in, permission checks, score posting, page-like
 * checks and a friends leaderboard with avatars. Work that needs a session is stored as a score in
 * _tempScore and an Actions value in _nextAction. Login is then started, and OnNextAction replays
 * the work once LoginSuccess or ReauthSuccess finds both user_likes and publish_actions. Graph
 * requests answer through callbacks that fill the player fields and the four userList lists, then
 * notify listeners through the public System.Action fields. GetMyInfo has to finish before
 * SaveScore posts anything, because it loads the score SaveScore compares against.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class FacebookSocial : MonoBehaviour {
	private const string FB_APP_ID = "YOUR_FACEBOOK_APP_ID";
	public const string ICON_URL = "http://media.example/avatar_64.png";

	public System.Action onLeaderboardAvatarsLoaded;
	public System.Action<int> onUserAvatarLoaded;
	public System.Action<bool> onIsLikeCheckCompleted;
	public System.Action onPlayerLoaded;
	public System.Action<string> onError;

	/// <summary>
	/// Parallel lists: index i in all four is the same leaderboard row, so every add or swap must
	/// touch all four together. OnLeaderboardComplete rebuilds them on each load.
	/// </summary>
	public List<Texture2D> userListAvatars;
	public List<string> userListNames;
	public List<string> userListIds;
	public List<double> userListScores;	
	private string _playerId;
					
	/// <summary>
	/// -1 means no score has been read from Facebook yet, and SaveScore posts nothing while it
	/// holds -1.
	/// </summary>
	private int _facebookScore = -1 ;
	private string _playerName = "No Name";	
	private int _maxFriendToDownload = 10;
	private bool _isLeftApp;
	private enum Actions
	{
		none,
		postScore,
		postToWall,
		requestPermission,
		downloadLeaderBoard
	}

	private bool permissionIsValid;

	/// <summary>
	/// Cached permission names; once set, CheckPermissions reads this instead of the session.
	/// RequestPermissions and Logout clear it so the next check reads the session again.
	/// </summary>
	private List<object> currentPermissions;
	private bool _isPageLikedLocal;
	private bool _isLoggedInLocal;
	/// <summary>
	/// Total is the number of avatar downloads started, count the number finished; LoadAvatar
	/// compares them to know when the whole leaderboard is in.
	/// </summary>
	private int leaderboardTotal = 0;
	private int leaderboardCount = 0;
	private Actions _nextAction;
	private int _tempScore;

	// Accessors
	public bool IsPageLikedLocal {
		get {
			return _isPageLikedLocal;
		}
		set {
			_isPageLikedLocal = value;
		}
	}
	
	public bool IsLoggedInLocal {
		get {
			return _isLoggedInLocal;
		}
		set {
			_isLoggedInLocal = value;
		}
	}
	
	public string PlayerName {
		get {
			return _playerName;
		}
		set {
			_playerName = value;
		}
	}

	public string PlayerId {
		get {
			return _playerId;
		}
	}
	

	public int MaxFriendToDownload {
		get {
			return _maxFriendToDownload;
		}
	}
	
	public int LeaderboardCount
	{ 
		get { return leaderboardCount; }
	}

	public bool isLoggedIn
	{ 
		get { return FacebookAndroid.isSessionValid();}
	}

	void Awake () {
		FacebookAndroid.init(true);		
		FacebookManager.sessionOpenedEvent += LoginSuccess;
		FacebookManager.loginFailedEvent += LoginFailed;		
		FacebookManager.reauthorizationSucceededEvent += ReauthSuccess;
	}

	void Start () {
	 
	}
	
	void OnDisable() {
		FacebookManager.sessionOpenedEvent -= LoginSuccess;
		FacebookManager.reauthorizationSucceededEvent -= ReauthSuccess;
	}
	
	void LoginFailed(Prime31.P31Error error) {
		_isLoggedInLocal = false;
	}

	/// <summary>
	/// The local flag turns true only if a player id was already loaded. Without both permissions
	/// nothing more happens here, because CheckPermissions has already asked for them and a
	/// successful reauthorization is handled by ReauthSuccess.
	/// </summary>
	void LoginSuccess () {
		_isLoggedInLocal = !string.IsNullOrEmpty(_playerId);
		var hasPermissions = CheckPermissions();
		if(hasPermissions) // Wait permission validation
		{
			GetMyInfo(); // Get user score			

			if(_nextAction!=Actions.none)
			{
				OnNextAction();	
			}
		}
	}
	
	void ReauthSuccess() // called after re-issuing login or extending an access token 
	{
		// Checks without prompting, so this handler never starts another permission request.
		CheckPermissions(false);		
		if(permissionIsValid)
		{
			GetMyInfo(); // Get user score
			OnNextAction();
		}
	}
			
	/// <summary>
	/// Runs the stored action with _tempScore, then clears it so it runs once; requestPermission
	/// has no work here.
	/// </summary>
	void OnNextAction()
	{		
		if(_nextAction == Actions.postScore)
		{
			SaveScore(_tempScore);
		} else 
		if(_nextAction == Actions.postToWall)
		{
			PostScoreToWall(_tempScore);
			SaveScore(_tempScore);
		}else
		if(_nextAction == Actions.requestPermission)
		{			
			
		}
		_nextAction = Actions.none;
	}

	/// <summary>
	/// Only read permissions are asked for at login; publish permission comes later through
	/// RequestPermissions.
	/// </summary>
	public void Login()
	{
		if(!FacebookAndroid.isSessionValid())
		{
			string[] permissions = new string[] { "email", "user_likes"  };
			FacebookAndroid.setSessionLoginBehavior(FacebookSessionLoginBehavior.SSO_ONLY);
			FacebookAndroid.loginWithReadPermissions(permissions);
		}
	}
	
	public void Logout()
	{	
		_isLoggedInLocal = false;
		FacebookAndroid.logout();
		currentPermissions = null;
	}

	public void ExtendSession() {
		if(!string.IsNullOrEmpty(Facebook.instance.accessToken)) {
				Facebook.instance.extendAccessToken(FB_APP_ID, "YOUR_FACEBOOK_APP_SECRET", ExtendCompleted);
		} 
	}

	/// <summary>
	/// A null expiry means nothing happens. Player info is fetched only when it was never loaded
	/// and permissions already hold.
	/// </summary>
	void ExtendCompleted(System.DateTime? t)
	{
		if (t != null) {
			if(string.IsNullOrEmpty(PlayerId))
			{
				CheckPermissions(false);
				if(permissionIsValid)
				{
					GetMyInfo();
				}
			}
		} 
	}

	/// <summary>
	/// Counts session permissions equal to user_likes or publish_actions and needs at least two.
	/// Example: [email, user_likes] gives 1, so it returns false and, when requestIfNeeded is true,
	/// starts RequestPermissions. With no valid session it returns false without asking.
	/// </summary>
	public bool CheckPermissions(bool requestIfNeeded = true) {		
		if(!isLoggedIn) return false;

		bool hasPermission = false;
		int permissionsCount = 0;

		// Get Permissions
		var permissions = FacebookAndroid.getSessionPermissions();
		if(currentPermissions!=null) permissions = currentPermissions;
		if(permissions != null && permissions.Count>0)
		{
			currentPermissions = new List<object>(permissions);
			foreach(string p in permissions)
			{
				if(p == "user_likes" || p=="publish_actions")
				{
					permissionsCount++;
				}		
			}
		}

		// Permission to continue (user_likes AND publish_actions)?
		if(permissionsCount>=2)
		{
			hasPermission = true;
		}

		// Propmt for new permissions if needed.
		if(requestIfNeeded && !hasPermission)
		{			
			RequestPermissions();
		}

		permissionIsValid = hasPermission;
		return hasPermission;
	}
	
	public void RequestPermissions()
	{
		currentPermissions = null;
		string[] permission = new string[]{ "publish_actions", "user_likes" };
		
		FacebookAndroid.reauthorizeWithPublishPermissions(permission, FacebookSessionDefaultAudience.Everyone); // Request permissions
	}
	
	public void ResetAllScores()
	{		
		Debug.LogWarning("Deleting all scores");
		Facebook.instance.graphRequest("/YOUR_FACEBOOK_APP_ID/scores", Prime31.HTTPVerb.DELETE, OnPostGraphComplete);
	}
	
	
	// Scores
	public void SaveScore(int score) {		
		// Without a session, or below without both permissions, the score is stored as a postScore
		// action for OnNextAction to retry.
		if(!FacebookAndroid.isSessionValid())
		{		
			_tempScore = score;
			_nextAction = Actions.postScore;			
			Login();
			return;
		}

		if(!CheckPermissions(true))
		{
			_tempScore = score;
			_nextAction = Actions.postScore;
			return;
		}
		
		// Posts the larger of the loaded Facebook score and the new one: stored 1200 with score
		// 900 posts 1200, with score 1500 posts 1500.
		if(_facebookScore!= -1) {
			if(_facebookScore > score)
			{
				_tempScore = _facebookScore; // Use facebookScore o our score...
			} else {
				_tempScore = score;
			}
			
			string path = "me/scores";
			
			var args = new Dictionary<string,object>();
			args.Add("score", _tempScore.ToString());
			Facebook.instance.graphRequest( path, Prime31.HTTPVerb.POST, args, OnPostGraphComplete );
		}
	}
	
	void OnPostGraphComplete(string error, object result) {
		Prime31.Utils.logObject(result);
		
		if(!string.IsNullOrEmpty(error)) {
			if(onError != null)
				onError(error);
			return;
		}
	}
		

	public void OpenFacebookPage() // Open the official page
	{	
		if(GalvoTix.Social.IsAppInstalled("com.facebook.katana"))
		{
		     Application.OpenURL("fb://page/264202523752896"); 
		} else {			
		    Application.OpenURL("https://www.facebook.com/savethecometgame");
		}
		
	}
	
	public void IsPageLiked()
	{		
		string path = "me/likes/264202523752896";
		Facebook.instance.graphRequest( path, Prime31.HTTPVerb.GET, OnIsPageLikedCompleted );	
	}
	 
	/// <summary>
	/// Liked means the first data entry is a dictionary with a non-empty id; an empty list or a
	/// missing id means not liked. On error only onError is raised, not onIsLikeCheckCompleted.
	/// </summary>
	void OnIsPageLikedCompleted(string error, object result)
	{
		if(!string.IsNullOrEmpty(error)) { // Si existe error
			if(onError != null)
				onError(error);
			_isPageLikedLocal = false;
			return;
		}
		
		var dict = result as IDictionary;
		var data = dict["data"] as IList;
		if(data.Count> 0)
		{
			var item = data[0] as IDictionary;
			if(item == null || (item!=null && string.IsNullOrEmpty(item["id"] as string))) // Si data Ok
				_isPageLikedLocal = false;
			else _isPageLikedLocal = true;
		} else _isPageLikedLocal = false;
		
		if(onIsLikeCheckCompleted!=null)
		{			
			onIsLikeCheckCompleted(_isPageLikedLocal);
		}
		
	}
		
	public void GetMyInfo()
	{
		string path = "me/scores";
		Facebook.instance.graphRequest( path, Prime31.HTTPVerb.GET, OnGetScoreComplete );
	}
	
	/// <summary>
	/// Any dictionary response resets the score to 0 first, so an empty data list gives 0. A
	/// missing score, or one that fails int.TryParse, also ends as 0, since TryParse writes 0 on
	/// failure. Example: data [{score: 1500, user: {id, name}}] sets 1500 and loads id and name; an
	/// entry with no user clears both.
	/// </summary>
	void OnGetScoreComplete(string error, object result)
	{
		if(!string.IsNullOrEmpty(error)) { // Si existe error
			if(onError != null)
				onError(error);
			return;
		} else {			
			var dict = result as IDictionary;
			IList data = null;
			IDictionary item = null;
			IDictionary user = null;
					
			if(dict!=null)
			{
				data = dict["data"] as IList;
				_facebookScore = 0;
			}
			
			if(data!=null && data.Count>0) // Si data Ok
			{
				item = data[0] as IDictionary;
				_facebookScore = 0;
			}
			
			if(item!=null)
			{
				var scoreObject = item["score"];
				if(scoreObject != null)
				{
					if(!int.TryParse(scoreObject.ToString(), out _facebookScore))
						if(_facebookScore!=0)
						_facebookScore = -1;
				} else 
				if(_facebookScore!=0)
					_facebookScore = -1;
				user = item["user"] as IDictionary;
				if(user!=null) // Si data Ok
				{
					_playerId = user["id"] as string;
					_playerName = user["name"] as string;				
				} else {			
					_playerId = null;
					_playerName = null;
				}
			}
			if (onPlayerLoaded != null) {
				onPlayerLoaded();
				_isLoggedInLocal = true;	
			}
		}
	}
	
	/// <summary>
	/// Does nothing before GetMyInfo has loaded the player id; the permission check may prompt but
	/// does not stop the request.
	/// </summary>
	public void GetLeaderBoard ()
	{
		if(string.IsNullOrEmpty(_playerId)) return;
		
		CheckPermissions ();
		string path = "/YOUR_FACEBOOK_APP_ID/scores?limit=" + _maxFriendToDownload;
		Facebook.instance.graphRequest(path, OnLeaderboardComplete);
	}

	public void SetLocalUserScore(float score){
			for(int i=0; i<userListIds.Count;i++)
			{			
				if(userListIds[i].Equals(PlayerId) && score>userListScores[i])
				{
					userListScores[i] = score;				
					break;
				}			
			}
		}

	/// <summary>
	/// Compares every pair (i, j) over the full range and swaps all four lists when row i scores
	/// higher than row j, which leaves the scores in descending order.
	/// </summary>
	public void SortUserListByScore()
	{
		int intAux = -1;
		string stringAux = null;
		Texture2D textureAux = null;
		for(int i=0; i<userListScores.Count;i++)
		{
			for(int j=0; j<userListScores.Count;j++)
			{		
				if(userListScores[i]>userListScores[j])
				{
					intAux = (int)userListScores[i];
					userListScores[i] = userListScores[j];
					userListScores[j] = intAux;
					stringAux = userListNames[i];
					userListNames[i] = userListNames[j];
					userListNames[j] = stringAux;
					stringAux = userListIds[i];
					userListIds[i] = userListIds[j];
					userListIds[j] = stringAux;
					textureAux = userListAvatars[i];
					userListAvatars[i] = userListAvatars[j];
					userListAvatars[j] = textureAux;
				}			
			}
		}
		stringAux = null;
		textureAux = null;
	}


	/// <summary>
	/// Keeps at most _maxFriendToDownload rows. The old avatar textures are destroyed before the
	/// lists are replaced, and each new row gets a null avatar slot for LoadAvatar to fill.
	/// </summary>
	public void OnLeaderboardComplete(string error, object result)
	{				
		if(!string.IsNullOrEmpty(error)) { // Si existe error
			if(onError != null)
				onError(error);
			return;
		} 
		
			var dict = result as IDictionary;
			var data = dict["data"] as IList;
			int count = data.Count>_maxFriendToDownload?_maxFriendToDownload:data.Count;
			
			if(userListAvatars!=null) 
				while(userListAvatars.Count>0)
				{
					UnityEngine.Object.Destroy(userListAvatars[0]);
					userListAvatars.RemoveAt(0);				
				}
			
			userListAvatars = new List<Texture2D>(count);
			userListNames = new List<string>(count);
			userListIds = new List<string>(count);
			userListScores = new List<double>(count);
			
			
			leaderboardTotal = count;
			leaderboardCount = 0;
			
			for(int i=0; i<count; i++)
			{			
				IDictionary scoreData = data[i] as IDictionary;
				IDictionary userData = scoreData["user"] as IDictionary;
				
				
				// Save all data until we need to go back on user request and check image.
				userListIds.Add(userData["id"] as string);
				userListNames.Add(userData["name"] as string);
				userListScores.Add(double.Parse(scoreData["score"].ToString()));
				
				userListAvatars.Add(null);
			} // for

			// Insert User on Leaderboard
			if(!string.IsNullOrEmpty(PlayerId))
					if(!userListIds.Contains(PlayerId)) {
					leaderboardTotal ++;
					userListIds.Add(PlayerId);
					userListNames.Add(PlayerName);
					if(_facebookScore > GalvoTix.Score.HighScore)
						userListScores.Add(double.Parse(_facebookScore.ToString()) );
					else
						userListScores.Add(double.Parse(GalvoTix.Score.HighScore.ToString()) );

					userListAvatars.Add(null);
				}

			for(int i=0; i<userListIds.Count; i++)
			{		
				StartCoroutine(LoadAvatar(i, "http://graph.facebook.com/" + userListIds[i] + "/picture"));
			}
						

	}
	
	/// <summary>
	/// Yielding the request already waits for it, so the 4 second loop only runs if it is still not
	/// done. Each finish stores the texture at its row, and the finish that brings leaderboardCount
	/// up to leaderboardTotal raises onLeaderboardAvatarsLoaded.
	/// </summary>
	IEnumerator LoadAvatar(int userIndex, string url)
	{
		WWW www = new WWW(url);
		yield return www;
		float elapsedTime = 0f;
		while(!www.isDone) {
			elapsedTime += Time.deltaTime;
			if (elapsedTime >= 4f) // 4 sec timeout
				break;
			yield return null;
		}
		userListAvatars[userIndex] = www.texture;
		
		if(onUserAvatarLoaded!=null)
		{
			onUserAvatarLoaded(userIndex); // Send user number finish
		}	
		
		if(++leaderboardCount >= leaderboardTotal)
		{
			if(onLeaderboardAvatarsLoaded!=null)
			{			
				onLeaderboardAvatarsLoaded();
			}						
		}
	}	
				
	/// <summary>
	/// Without a session the score is kept as a postToWall action, which later shows this dialog
	/// and saves the score. The n0 format groups digits, e.g. 12345 becomes 12,345 in an English
	/// culture.
	/// </summary>
	public void PostScoreToWall(int score)
	{
		if(!isLoggedIn)
		{
			_tempScore = score;
			_nextAction = Actions.postToWall;
			Login();
			return;
		}
		
		string link = "https://www.facebook.com/savethecometgame";
		string name = "Beat my score of " + string.Format("{0:n0}", score) + " pts in Save The Comet!";
		string caption = "Not even close to the \"END\"!";
		var args = new Dictionary<string,object>();		
		args.Add("link",link);		
		args.Add("name",name);
		args.Add("picture",ICON_URL);
		args.Add("caption",caption);				 
		FacebookAndroid.showFacebookShareDialog(args);
	}
	
	/// <summary>
	/// The app_non_users filter limits the picker to friends who do not use the app yet.
	/// </summary>
	public void InvitePlayer ()
	{
		string title = "Invite a Friend to Play Save The Comet!";
		string message = "Join me in playing Save The Comet!";
		
		Dictionary<string,string> dic = new Dictionary<string, string>();
		dic["message"] = message;
		dic["title"] = title;
		dic["filters"] = "app_non_users";
		FacebookAndroid.showDialog("apprequests",dic);		
	}

	void OnApplicationPause(){
		_isLeftApp = true;
	}
}
