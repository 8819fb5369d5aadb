// Stands in for Unity 4's audio: clips with a length, sources that "play" on the game clock (no sound).
namespace UnityEngine
{
    public class AudioClip : Object
    {
        /// <summary>Seconds; placeholder clips last one second unless the start sets another length.</summary>
        public float length { get; set; } = 1f;
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f;
        public bool loop, playOnAwake = true;
        public int priority = 128;
        private bool _playing, _paused;
        private float _pos, _last, _pitch = 1f; // clip position (s) as of game time _last
        private int _woken; // instance id once play-on-awake was looked at (clones look again)

        public float pitch { get { return _pitch; } set { Advance(); _pitch = value; } }

        private void Advance()
        {
            float now = Time.time;
            if (_woken != GetInstanceID() && !gameObject.IsAsset)
            {   // play on awake, counted from the first look at this source
                _woken = GetInstanceID();
                if (playOnAwake && clip != null && gameObject.activeInHierarchy) { _playing = true; _paused = false; _pos = 0f; _last = now; }
            }
            if (_playing && !_paused)
            {
                _pos += (now - _last) * Mathf.Abs(_pitch);
                float len = clip != null ? clip.length : 0f;
                if (_pos >= len) { if (loop && len > 0f) _pos %= len; else { _playing = false; _pos = 0f; } }
            }
            _last = now;
        }

        public void Play() { Advance(); _woken = GetInstanceID(); _playing = clip != null; _paused = false; _pos = 0f; }
        public void Stop() { Advance(); _playing = _paused = false; _pos = 0f; }
        /// <summary>True until the clip's length has passed on the game clock, at the pitch.</summary>
        public bool isPlaying { get { Advance(); return _playing && !_paused; } }
    }
}
