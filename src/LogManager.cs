/*
 * Draws an on-screen debug overlay and samples frame rate and managed-heap size for reporting.
 * Start turns the screen height into a scale factor, and OnGUI uses that factor to draw a
 * timestamp, heap usage, game and comet speed, and the coloured Logs list. Each frame, Update
 * feeds Fps, which averages frame rates over a one-second window. At the end of each window it
 * also refreshes the heap figures and the running total, lowest and highest rates.
 * CollectAverageFps and CollectPerformanceInfo hand those totals to the statistics and analytics
 * calls.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Runtime.InteropServices;

public class LogManager : MonoBehaviour
{
    public enum LogItemLevel
    {
        Error,
        Warning,
        Normal,
        ExtraDetail,
        Reminder
    }

    /// <summary>
    /// LogText returns the timestamped text once ConstructMessage has run, and the raw text before
    /// that; setting LogText afterwards changes nothing shown until ConstructMessage is called
    /// again.
    /// </summary>
    public class logItem
    {
        public LogItemLevel level = LogItemLevel.Normal;
        
        private string _constructedMessage;
        public string LogText { get { return !string.IsNullOrEmpty(_constructedMessage) ? _constructedMessage : logText; } set { logText = value; } }
        private string logText;

        public string logTime;
        public void ConstructMessage()
        {
            _constructedMessage = string.Format("{0} : {1}", logTime, logText);
        }
    }
    
    /// <summary>
    /// OnGUI compares these numeric values: None hides the whole overlay, and only levels above
    /// Basic draw the log lines.
    /// </summary>
    public enum LogLevel
    {
        None = 0,
        Basic = 1,
        Warning = 3,
        Error = 4,
        All = 5,
        Extreme = 6
    }

    /// <summary>
    /// Kilobyte figures refreshed once per frame-rate window; the previous used size is kept so the
    /// overlay can show the change.
    /// </summary>
    private float previousHeapUsed = 0f, heapUsed = 0f, heapTotal = 0f;
    
    public string timeStamp;
    
    public bool suspendLog;
    public bool suspendUnityLog;
    /// <summary>
    /// Read only in Start, so changing it later does not rescale the overlay.
    /// </summary>
    public int lineCount = 5;
    
    public LogLevel logLevel = LogLevel.Error;
    
    public List<logItem> Logs = new List<logItem>();
    
    public GUIStyle logFont;
    private float maxHeight,maxLineHeight;
    private Vector3 scale;
    private float factor;

    private float _fpsAccum = 0f;
    private int _fpsFrames = 0;
    private float _fixedFpsAccum = 0f;
    private float _updateTimeLeft = 0f;
    private float fpsUpdateInterval = 1f;
    public float _fps = 0f;
    private float _totalFps = 0f;
    /// <summary>
    /// Start values chosen so real samples replace them: any rate above -1 becomes the highest, and
    /// any rate below 99 becomes the lowest.
    /// </summary>
    private float _lowestFps = 99f;
    private float _highestFps = -1f;
    private int _totalUpdates = 0;

    void Start()
    {
        scale = new Vector3(1.0f, 1.0f, 1.0f);
        
        // Screen.height/2 is integer division. For 1080 it gives 540, then 540/5 = 108 per line,
        // clamped to 540/35 ≈ 15.43, then /15 gives a factor of about 1.03.
        maxHeight = Screen.height/2;
        maxLineHeight = maxHeight/lineCount;
        
        factor = Mathf.Clamp(maxLineHeight, 0.0f, (maxHeight/35f))/15;
        
        scale = new Vector3 (factor, factor, 1.0f);
    }
    
    void OnGUI()
    {
        if (logLevel == LogLevel.None) return;
        
        Matrix4x4 oldMatrix = GUI.matrix;

        // Everything drawn below is scaled by factor, so label widths of Screen.width/factor still
        // span the screen.
        GUI.matrix = Matrix4x4.TRS( Vector3.zero, Quaternion.identity, scale);
        logFont.normal.textColor = Color.yellow;

        float currentGUIOffset = Screen.height*.25f;
        
        GUI.Label(new Rect(5f, currentGUIOffset, Screen.width/factor, 0f), new GUIContent("TIMESTAMP : " + timeStamp), logFont);
        currentGUIOffset+=logFont.lineHeight;
        // The sign shows "-" when the heap shrank and also when it did not change.
        GUI.Label(new Rect(5f, currentGUIOffset, Screen.width/factor, 0f), new GUIContent(string.Format ("Heap : {0:n0}kb / {1:n0}kb - {2:N2}% {3}{4:n0}kb", heapTotal, heapUsed, heapUsed / heapTotal * 100.0f, heapUsed - previousHeapUsed > 0 ? "+" : "-", Mathf.Abs(heapUsed - previousHeapUsed))), logFont);
        currentGUIOffset+=logFont.lineHeight;

        if(GalvoTix.Level)
        {
            GUI.Label(new Rect(5f, currentGUIOffset, Screen.width/factor, 0f), new GUIContent("Game Speed : " + GalvoTix.Level.SpeedMultiplier), logFont);
        }
        
        // The offset moves on even without a level, so the rows below stay in place.
        currentGUIOffset+=logFont.lineHeight;

        GUI.Label(new Rect(5f, currentGUIOffset, Screen.width/factor, 0f), new GUIContent("Comet Speed : " + (OuterComet.transformInstance ? OuterComet.rigidBodyInstance.velocity.magnitude : 0)), logFont);
        currentGUIOffset+=logFont.lineHeight;

        if(Logs != null && logLevel > LogLevel.Basic)
        {
            for(int i=0;i<Logs.Count;++i)
            {
                // logFont is shared, so each case overwrites the colour left by the row before.
                switch(Logs[i].level)
                {
                    case LogItemLevel.Normal:
                        logFont.normal.textColor = Color.white;
                        break;
                    case LogItemLevel.Warning:
                        logFont.normal.textColor = Color.yellow;
                        break;
                    case LogItemLevel.Error:
                        logFont.normal.textColor = Color.red;
                        break;
                    case LogItemLevel.ExtraDetail:
                        logFont.normal.textColor = Color.gray;
                        break;
                    case LogItemLevel.Reminder:
                        logFont.normal.textColor = Color.cyan;
                        break;
                }
                GUI.Label(new Rect(5f, currentGUIOffset, Screen.width/factor, 0f), new GUIContent(Logs[i].LogText), logFont);
                // Moves down one line height per wrapped line: text 2500 pixels wide on a
                // 1920-pixel screen gives ceil(1.30) = 2 lines.
                currentGUIOffset += Mathf.CeilToInt(logFont.CalcSize(new GUIContent(Logs[i].LogText)).x / Screen.width)*logFont.lineHeight;
            }
        }
        
        // Restores the matrix so later GUI drawing is not scaled.
        GUI.matrix = oldMatrix;
    }

    /// <summary>
    /// These calls read the Mono runtime's heap figures in bytes; Fps divides them by 1024.
    /// </summary>
    [DllImport( "mono", EntryPoint = "mono_gc_get_used_size" )]
    private static extern long mono_gc_get_used_size();

    [DllImport( "mono", EntryPoint = "mono_gc_get_heap_size" )]
    private static extern long mono_gc_get_heap_size();

    public void CollectAverageFps()
    {
        // The average is taken over the per-window samples, not over single frames.
        StatisticsCollector.UpdateData("averageFps", _totalFps / _totalUpdates, StatisticsCollector.StatType.UserStat);
    }

    void Update()
    {
        Fps( );
    }

    void Fps()
    {
        // A frame with time scale zero has no delta time and gives no frame rate.
        if (Time.deltaTime == 0f) return;

        _updateTimeLeft -= Time.deltaTime;
        
        // Time.deltaTime is scaled by timeScale, so this gives the real frame rate: at time scale
        // 0.5 and 0.02 s real frames, 0.5/0.01 = 50.
        _fpsAccum += Time.timeScale / Time.deltaTime;
        ++_fpsFrames;

        // _updateTimeLeft starts at 0, so the first frame closes a window at once from a one-frame
        // sample. After that, windows last fpsUpdateInterval of scaled time.
        if ( _updateTimeLeft <= 0.0 )
        {
            previousHeapUsed = heapUsed;
            heapUsed = mono_gc_get_used_size() / 1024;
            heapTotal = mono_gc_get_heap_size() / 1024;

            _fps = _fpsAccum/_fpsFrames;

            // Samples from the first ten seconds of Time.time do not count towards the lowest and
            // highest rates.
            if (Time.time > 10.0f)
            {
                if (_fps < _lowestFps)
                {
                    _lowestFps = _fps;
                }
                if (_fps > _highestFps)
                {
                    _highestFps = _fps;
                }
            }

            _totalUpdates++;
            _totalFps += _fps;


            _updateTimeLeft = fpsUpdateInterval;
            _fpsAccum = 0.0f;
            _fpsFrames = 0;
        }
    }

    public void CollectPerformanceInfo()
    {
        // Sends the lowest, highest and average window rates to the session-end event.
        GalvoTix.Flurry.SessionEndEvent(_lowestFps, _highestFps, _totalFps / _totalUpdates);
    }
}
