using UnityEngine;
using System.Collections.Generic;

public class FlurryHelper : MonoBehaviour
{
    #region Private
    private FlurryAgent _flurryInstance;
    /// <summary>
    /// One dictionary is shared by every event and must be cleared after each log. Add throws if a
    /// key is left over, or if two events overlap.
    /// </summary>
    private Dictionary<string, string> parameters = new Dictionary<string, string>();
    #endregion
    public void Init()
    {
        // Init must run before any event method, or _flurryInstance is null.
        _flurryInstance = new FlurryAgent();
        _flurryInstance.Init();
    }

    #region analytics events
    /// <summary>
    /// if analytics is enabled, will call transaction events
    /// </summary>
    /// <param name="name">name of the item</param>
    /// <param name="isSuccess">is transaction successfull?</param>
    /// <param name="fullPrice">full price</param>
    /// <param name="discountFactor">item discount factor</param>
    /// <param name="actualPrice">actual paid price</param>
    /// <param name="isRealMoney">if paid with real money. </param>
    public void TransactionEvent(string name, bool isSuccess, int fullPrice = 0, float discountFactor = 0, int actualPrice = 0, bool isRealMoney = false)
    {
        if (isSuccess)
        {
            parameters.Add("name", name);
            parameters.Add("fullPrice", fullPrice.ToString());
            parameters.Add("discountFactor", discountFactor.ToString());
            parameters.Add("price", actualPrice.ToString());
            parameters.Add("currency", isRealMoney ? "realMoney" : "Stardusts");
            _flurryInstance.logEvent("Transaction_Successful", parameters);
            DebugLog("Transaction_Successful");
        }
        else
        {
            parameters.Add("name", name);
            parameters.Add("fullPrice", fullPrice.ToString());
            parameters.Add("discountFactor", discountFactor.ToString());
            parameters.Add("price", actualPrice.ToString());
            parameters.Add("currency", isRealMoney ? "realMoney" : "Stardusts");
            _flurryInstance.logEvent("Transaction_Failed", parameters);
            DebugLog("Transaction_Failed");
        }
        parameters.Clear();
    }
    /// <summary>
    /// if analytics is enabled, will call when player taps on an already selected (customization) item . 
    /// </summary>
    /// <param name="name">item name</param>
    public void CustomizationSeleccted(string name)
    {
        parameters.Add("name", name);
        _flurryInstance.logEvent("Customization_Selected", parameters);
        // This logs the "You_Are_Poor" label, not the event name that was sent.
        DebugLog("You_Are_Poor");
        parameters.Clear();

    }
    /// <summary>
    /// if analytics is enabled, will call if discounted buy button is pressed, also if player has no money;s
    /// </summary>
    /// <param name="name">item name</param>
    /// <param name="fullPrice">full price</param>
    /// <param name="userMoney"></param>
    public void YouArePoorEvent(string name, int fullPrice, int userMoney)
    {
        parameters.Add("name", name);
        parameters.Add("fullPrice", fullPrice.ToString());
        parameters.Add("userMoney", userMoney.ToString());
        // The difference is fullPrice minus userMoney. For example, 500 - 320 gives 180.
        parameters.Add("diff", (fullPrice - userMoney).ToString());
        _flurryInstance.logEvent("You_Are_Poor", parameters);
        DebugLog("You_Are_Poor");
        parameters.Clear();

    }

    /// <summary>
    /// if analytics is enabled, will call if player dies on level.
    /// </summary>
    /// <param name="killer">who killed you ?</param>
    public void DeadEvent(string killer)
    {
        parameters.Add("killer", killer);
        // The level is reported one-based: 0 levels passed gives level 1.
        parameters.Add("level", (GalvoTix.Level.TotalLevelsPassed+1).ToString());
        parameters.Add("section", GalvoTix.Level.SectionOfLevel.ToString());
        _flurryInstance.logEvent("Dead", parameters);
        DebugLog("Dead");
        parameters.Clear();

    }

    /// <summary>
    /// if analytics is enabled, will call if a player completes an objective.
    /// </summary>
    /// <param name="name">objective name</param>
    /// <param name="type">objective type</param>
    /// <param name="prize">how much did player got ?</param>
    /// <param name="achievementCount">how many objective player completed in his entire life time?</param>
    public void ObjectiveCompletedEvent(string name, ObjectivesManager.ObjectiveType type, int prize, int achievementCount)
    {
        parameters.Add("name", name);
        parameters.Add("type", type.ToString());
        parameters.Add("prize", prize.ToString());
        parameters.Add("achievementCount", achievementCount.ToString());
        _flurryInstance.logEvent("Objective_Completed", parameters);
        DebugLog("Objective_Completed");
        parameters.Clear();
    }
    /// <summary>
    /// if analytics is enabled, will call when player dead
    /// </summary>
    /// <param name="score">player's final score</param>
    /// <param name="combo">player's best combo count</param>
    /// <param name="resources">how mmany resources did player collected on that run?</param>

    public void GameOverEvent(int score, int combo, int resources)
    {
        parameters.Add("score", score.ToString());
        parameters.Add("combo", combo.ToString());
        parameters.Add("resources", resources.ToString());

        _flurryInstance.logEvent("Game_Over", parameters);
        DebugLog("Game_Over");
        parameters.Clear();
    }

    /// <summary>
    /// if analytics is enabled, will call when player complete tutorial step.
    /// </summary>
    /// <param name="previousStep">target</param>
    /// <param name="currentStep">desc</param>
    public void TutorialStepEvent(string previousStep, string currentStep)
    {
        string name = "Tutorial_Step_" + currentStep;
        // Any timed event still open under this step name is closed before it is logged again as a
        // new timed event.
        GalvoTix.Flurry.EndTimedEvent(name);
        parameters.Add("previousStep", previousStep);
        _flurryInstance.logEvent(name, parameters, true);
        DebugLog(name);
        parameters.Clear();
    }

    /// <summary>
    /// if analytics is enabled, will call when use perk.
    /// </summary>
    /// <param name="name">perk name</param>
    /// <param name="level">player perk level</param>
    /// <param name="isTimed">if it is timed</param>
    public void PerkActivatedEvent(string name, int level,bool isTimed)
    {

        string e = "Perk_" + name + "_Activated";
        parameters.Add("level", (GalvoTix.Level.TotalLevelsPassed + 1).ToString());
        parameters.Add("section", GalvoTix.Level.SectionOfLevel.ToString());
        parameters.Add("perkLevel",level.ToString());

        if (isTimed)
        {
            // A timed perk ends any earlier run with the same name before the new timed run
            // starts.
            _flurryInstance.endTimedEvent(e);
            _flurryInstance.logEvent(e, parameters, true);
        }
        else
        {
            _flurryInstance.logEvent(e, parameters);
        }
        DebugLog(e);

        parameters.Clear();
    }

    /// <summary>
    /// if analytics is enabled, will call when timed perk goes boom.
    /// </summary>
    /// <param name="name">pepk name</param>
    public void PerkDeactivatedEvent(string name)
    {
        EndTimedEvent("Perk_" + name + "_Activated");
        DebugLog("Perk_" + name + "_Deactivated");
    }

    /// <summary>
    /// if analytics is enabled, will call when session start.
    /// </summary>
    public void SessionStartedEvent()
    {
        parameters.Add("deviceUniqueIdentifier", SystemInfo.deviceUniqueIdentifier.ToString());
        parameters.Add("deviceModel", SystemInfo.deviceModel.ToString());
        parameters.Add("operatingSystem", SystemInfo.operatingSystem.ToString());
        parameters.Add("graphicsDeviceName", SystemInfo.graphicsDeviceName.ToString());
        parameters.Add("graphicsMemorySize", SystemInfo.graphicsMemorySize.ToString());
        parameters.Add("graphicsPixelFillrate", SystemInfo.graphicsPixelFillrate.ToString());
        parameters.Add("graphicsShaderLevel", SystemInfo.graphicsShaderLevel.ToString());
        parameters.Add("systemMemorySize", SystemInfo.systemMemorySize.ToString());
        parameters.Add("processorCount", SystemInfo.processorCount.ToString());
        parameters.Add("processorType", SystemInfo.processorType.ToString());
        parameters.Add("graphicsDeviceVersion", SystemInfo.graphicsDeviceVersion.ToString());
        _flurryInstance.logEvent("Session_Started", parameters);
        DebugLog("Session_Started");
        parameters.Clear();
    }

    /// <summary>
    /// if analytics is enabled, will call when session end.
    /// </summary>
    /// <param name="minFps">minimum fps?</param>
    /// <param name="maxFps">max fps?</param>
    /// <param name="avgFps">average fps?</param>
    public void SessionEndEvent(float minFps, float maxFps, float avgFps)
    {
        parameters.Add("minFps", minFps.ToString());
        parameters.Add("maxFps", maxFps.ToString());
        parameters.Add("avgFps", avgFps.ToString());
        _flurryInstance.logEvent("Session_End", parameters);
        DebugLog("Session_End");
        parameters.Clear();

    }

    /// <summary>
    /// if analytics is enabled, will call when game state changes.
    /// </summary>
    /// <param name="_currentState">new state</param>
    /// <param name="_prevState">old state</param>
    public void StateChangedEvent(GalvoTix.States _currentState, GalvoTix.States _prevState)
    {
        // Each state is a timed event named after that state. The state being left is closed
        // first.
        _flurryInstance.endTimedEvent(_prevState.ToString());
        parameters.Add("previousState", _prevState.ToString());
        _flurryInstance.logEvent(_currentState.ToString(), parameters, true);
        DebugLog(_currentState.ToString());
        parameters.Clear();
    }
    /// <summary>
    /// if analytics is enabled, will call when video ad is played..
    /// </summary>
    /// <param name="offeredFor">what was the offer for</param>
    /// <param name="isAccepted">accepted?</param>
    public void VideoAdOfferedEvent(string offeredFor, bool isAccepted)
    {
        parameters.Add("offeredFor", offeredFor.ToString());
        parameters.Add("isAccepted", isAccepted.ToString());
        _flurryInstance.logEvent("Video_Offer", parameters);
        DebugLog("Video_Offer");
        parameters.Clear();
    }
    #endregion
    /// <summary>
    /// for debugging.
    /// </summary>
    /// <param name="eventName">logged event name'in</param>
    public void DebugLog(string eventName)
    {
    }

    #region Flurry Agent methods
    public void LogEvent(string eventId)
    {
        _flurryInstance.logEvent(eventId);
    }
    public void LogEvent(string eventId, bool timed)
    {
        _flurryInstance.logEvent(eventId, timed);
    }
    public void LogEvent(string eventId, Dictionary<string, string> parameters)
    {
        _flurryInstance.logEvent(eventId, parameters);
    }
    public void LogEvent(string eventId, Dictionary<string, string> parameters, bool timed)
    {
        _flurryInstance.logEvent(eventId, parameters, timed);
    }
    public void EndTimedEvent(string eventId)
    {
        _flurryInstance.endTimedEvent(eventId);
    }
    public void SetVersionName(string versionName)
    {
        _flurryInstance.setVersionName(versionName);
    }
    void OnApplicationQuit()
    {

        // collect performance info when app is closed .
        GalvoTix.Log.CollectPerformanceInfo();
        // Performance info is collected before the session is ended.
        _flurryInstance.onEndSession();
    }
    void OnApplicationPause(bool pauseStatus)
    {
        if (pauseStatus)
        {
            
        }
        else
        {
            // Resuming starts a fresh session and logs Session_Started again. Pausing does
            // nothing.
            _flurryInstance.onStartSession();
            SessionStartedEvent();
        }
    }
    #endregion
}
