// Stands in for Unity 4's legacy Animation: named clips with a length that "play" on the game clock (nothing moves).
using System.Collections.Generic;

namespace UnityEngine
{
    public enum WrapMode { Default = 0, Once = 1, Clamp = 1, Loop = 2, PingPong = 4, ClampForever = 8 }

    public class AnimationClip : Object
    {
        public float length { get; set; } = 1f;
        public WrapMode wrapMode = WrapMode.Default;
    }

    public class AnimationState
    {
        public AnimationClip clip;
        public float speed = 1f, time;
        public WrapMode wrapMode;
        public bool enabled;
        public float length { get { return clip.length; } }
        internal bool Ends { get { return wrapMode == WrapMode.Default || wrapMode == WrapMode.Once; } }
    }

    public class Animation : Behaviour
    {
        private List<string> _names = new List<string>();
        private List<AnimationClip> _clips = new List<AnimationClip>();
        private Dictionary<string, AnimationState> _states;
        private int _statesOwner; // instance id the states belong to, so a clone makes its own
        private Queue<string> _queue = new Queue<string>();
        private float _last;

        /// <summary>The start registers each clip under its name.</summary>
        public void AddClip(AnimationClip clip, string newName)
        {
            int i = _names.IndexOf(newName);
            if (i >= 0) _clips[i] = clip; else { _names.Add(newName); _clips.Add(clip); }
            _states = null;
        }

        private Dictionary<string, AnimationState> States
        {
            get
            {
                if (_states == null || _statesOwner != GetInstanceID())
                {
                    _states = new Dictionary<string, AnimationState>();
                    _queue = new Queue<string>();
                    _statesOwner = GetInstanceID();
                    _last = Time.time;
                    for (int i = 0; i < _names.Count; i++) _states[_names[i]] = new AnimationState { clip = _clips[i], wrapMode = _clips[i].wrapMode };
                }
                return _states;
            }
        }

        /// <summary>Advances the playing states to the game clock; a finished one hands over to the queue.</summary>
        private void Advance()
        {
            var states = States;
            float dt = Time.time - _last;
            _last = Time.time;
            foreach (var s in states.Values)
            {
                if (!s.enabled) continue;
                s.time += dt * s.speed;
                if (s.Ends && (s.speed >= 0f ? s.time >= s.length : s.time <= 0f))
                {
                    float over = s.speed >= 0f ? s.time - s.length : -s.time;
                    s.enabled = false; s.time = 0f;
                    if (_queue.Count > 0)
                    {
                        AnimationState next;
                        if (states.TryGetValue(_queue.Dequeue(), out next)) { next.enabled = true; next.time = over * next.speed; }
                        Advance(); // the next may end within the overflow too
                        return;
                    }
                }
            }
        }

        public AnimationState this[string name] { get { Advance(); AnimationState s; return States.TryGetValue(name, out s) ? s : null; } }

        public bool isPlaying { get { Advance(); foreach (var s in States.Values) if (s.enabled) return true; return false; } }
        public bool IsPlaying(string name) { var s = this[name]; return s != null && s.enabled; }

        public bool Play(string animation)
        {
            Advance();
            AnimationState s;
            if (!States.TryGetValue(animation, out s)) return false;
            foreach (var o in States.Values) if (o != s) { o.enabled = false; o.time = 0f; }
            _queue.Clear();
            if (!s.enabled) s.time = s.speed >= 0f ? 0f : s.length;
            s.enabled = true;
            return true;
        }
        /// <summary>
        /// Both overloads switch at once and ignore any fade length, whereas Unity blends the named
        /// clip in and the others out over the fade length, which is 0.3 seconds when none is
        /// given.
        /// </summary>
        public void CrossFade(string animation) { Play(animation); }
        public void CrossFade(string animation, float fadeLength) { Play(animation); }
        /// <summary>Starts when what plays now has ended, or at once if nothing plays.</summary>
        public void PlayQueued(string animation)
        {
            if (!isPlaying) { Play(animation); return; }
            // Unity's PlayQueued returns the AnimationState of a queued copy of the clip; this
            // stub returns nothing and queues the named state itself, so an unknown name is simply
            // dropped.
            if (States.ContainsKey(animation)) _queue.Enqueue(animation);
        }
        public void Stop()
        {
            Advance();
            foreach (var s in States.Values) { s.enabled = false; s.time = 0f; }
            _queue.Clear();
        }
    }
}
