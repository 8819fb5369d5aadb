// Stands in for EZ GUI's animation side: EZAnimation (easing functions, tweens), AnimatePosition, EZAnimator, EZTransition, EZTransitionList and AnimParams.
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A tween of one property of a subject over duration seconds after delay seconds, on the unscaled clock
/// (Time.realtimeSinceStartup), stepped by EZAnimator. Also holds the easing functions.
/// </summary>
public class EZAnimation
{
	public enum ANIM_MODE { To, By, FromTo }

	/// <summary>Wait only takes time; Translate/Scale/Rotate tween localPosition/localScale/localEulerAngles; the fades tween SpriteText colours.</summary>
	public enum ANIM_TYPE { Wait, Translate, Scale, Rotate, FadeText, FadeTextAlpha, FadeMaterial }

	public enum EASING_TYPE { Linear, QuadraticOut, CubicInOut, QuarticOut, QuinticIn, SinusIn, SinusOut, ExponentialIn, ExponentialOut, BackOut }

	public delegate float Interpolator(float time, float start, float delta, float duration);

	public delegate void CompletionDelegate(EZAnimation anim);

	public ANIM_TYPE type;
	public ANIM_MODE mode;
	protected internal GameObject subject;
	protected List<GameObject> subSubjects = new List<GameObject>();
	protected Vector3 vec, vec2, from, to;
	protected Color color, color2, colorFrom, colorTo;
	protected float duration, delay;
	protected Interpolator interpolator = linear;
	protected CompletionDelegate startDelegate, completedDelegate;
	internal EZTransition owner;
	internal float startTime;
	private bool _started;

	/// <summary>Advances to time now; false once finished (the end value is then applied). Nothing finishes in the frame it started.</summary>
	internal bool Step(float now)
	{
		float t = now - startTime - delay;
		if (now <= startTime || t < 0f)
			return true;
		Begin();
		if (t >= duration)
		{
			Apply(1f);
			return false;
		}
		Apply(interpolator(t, 0f, 1f, duration));
		return true;
	}

	private void Begin()
	{
		if (_started)
			return;
		_started = true;
		Vector3 current = Current();
		Color currentColor = Texts().Count > 0 ? Texts()[0].color : Color.white;
		from = mode == ANIM_MODE.FromTo ? vec : current;
		to = mode == ANIM_MODE.To ? vec : mode == ANIM_MODE.By ? current + vec : vec2;
		colorFrom = mode == ANIM_MODE.FromTo ? color : currentColor;
		colorTo = mode == ANIM_MODE.To ? color : mode == ANIM_MODE.By ? currentColor + color : color2;
		if (startDelegate != null)
			startDelegate(this);
	}

	private Vector3 Current()
	{
		if (subject == null)
			return Vector3.zero;
		Transform t = subject.transform;
		return type == ANIM_TYPE.Scale ? t.localScale : type == ANIM_TYPE.Rotate ? t.localEulerAngles : t.localPosition;
	}

	private List<SpriteText> Texts()
	{
		List<SpriteText> texts = new List<SpriteText>();
		if (subject != null && subject.GetComponent<SpriteText>() != null)
			texts.Add(subject.GetComponent<SpriteText>());
		foreach (GameObject go in subSubjects)
		{
			if (go != null && go.GetComponent<SpriteText>() != null && !texts.Contains(go.GetComponent<SpriteText>()))
				texts.Add(go.GetComponent<SpriteText>());
		}
		return texts;
	}

	/// <summary>Sets the property at eased progress f (1 = end; may overshoot).</summary>
	private void Apply(float f)
	{
		if (subject == null)
			return;
		Transform t = subject.transform;
		Vector3 v = from + (to - from) * f;
		switch (type)
		{
			case ANIM_TYPE.Translate:
				t.localPosition = v;
				break;
			case ANIM_TYPE.Scale:
				t.localScale = v;
				break;
			case ANIM_TYPE.Rotate:
				t.localEulerAngles = v;
				break;
			case ANIM_TYPE.FadeText:
			case ANIM_TYPE.FadeTextAlpha:
			case ANIM_TYPE.FadeMaterial:
				Color c = colorFrom + (colorTo - colorFrom) * f;
				foreach (SpriteText text in Texts())
					text.SetColor(type == ANIM_TYPE.FadeTextAlpha ? new Color(text.color.r, text.color.g, text.color.b, c.a) : c);
				break;
		}
	}

	/// <summary>Ends the animation without its completion delegate, at its end value when jumpToEnd.</summary>
	public void Stop(bool jumpToEnd)
	{
		if (jumpToEnd)
		{
			Begin();
			Apply(1f);
		}
		if (EZAnimator.Exists())
			EZAnimator.instance.Remove(this);
		if (owner != null)
			owner.AnimationDone(this, false);
	}

	internal void Completed()
	{
		if (completedDelegate != null)
			completedDelegate(this);
		if (owner != null)
			owner.AnimationDone(this, true);
	}

	/// <summary>An animation of type for one AnimParams of a transition.</summary>
	internal static EZAnimation FromParams(ANIM_TYPE type, AnimParams p, GameObject subject, List<GameObject> subSubjects, EZTransition owner)
	{
		EZAnimation anim = new EZAnimation();
		anim.type = type;
		anim.subject = subject;
		anim.subSubjects = subSubjects;
		anim.owner = owner;
		if (p != null)
		{
			anim.mode = p.mode;
			anim.vec = p.vec;
			anim.vec2 = p.vec2;
			anim.color = p.color;
			anim.color2 = p.color2;
			anim.duration = p.duration;
			anim.delay = p.delay;
			anim.interpolator = GetInterpolator(p.easing);
		}
		return anim;
	}

	public static Interpolator GetInterpolator(EASING_TYPE easing)
	{
		switch (easing)
		{
			case EASING_TYPE.QuadraticOut: return quadraticOut;
			case EASING_TYPE.CubicInOut: return cubicInOut;
			case EASING_TYPE.QuarticOut: return quarticOut;
			case EASING_TYPE.QuinticIn: return quinticIn;
			case EASING_TYPE.SinusIn: return sinusIn;
			case EASING_TYPE.SinusOut: return sinusOut;
			case EASING_TYPE.ExponentialIn: return expIn;
			case EASING_TYPE.ExponentialOut: return expOut;
			case EASING_TYPE.BackOut: return backOut;
			default: return linear;
		}
	}

	// Easing curves: value at time t of a change from start by delta over duration. None clamps t, so the curves
	// continue past duration.
	public static float linear(float t, float start, float delta, float duration) => delta * t / duration + start;

	public static float quadraticOut(float t, float start, float delta, float duration) => -delta * (t /= duration) * (t - 2f) + start;

	public static float cubicInOut(float t, float start, float delta, float duration)
	{
		t /= duration / 2f;
		return t < 1f ? delta / 2f * t * t * t + start : delta / 2f * ((t -= 2f) * t * t + 2f) + start;
	}

	public static float quarticOut(float t, float start, float delta, float duration) => -delta * (Mathf.Pow(t / duration - 1f, 4f) - 1f) + start;

	public static float quinticIn(float t, float start, float delta, float duration) => delta * Mathf.Pow(t / duration, 5f) + start;

	public static float sinusIn(float t, float start, float delta, float duration) => -delta * Mathf.Cos(t / duration * (Mathf.PI / 2f)) + delta + start;

	public static float sinusOut(float t, float start, float delta, float duration) => delta * Mathf.Sin(t / duration * (Mathf.PI / 2f)) + start;

	public static float expIn(float t, float start, float delta, float duration) => t == 0f ? start : delta * Mathf.Pow(2f, 10f * (t / duration - 1f)) + start;

	public static float expOut(float t, float start, float delta, float duration) => t == duration ? start + delta : delta * (1f - Mathf.Pow(2f, -10f * t / duration)) + start;

	public static float backOut(float t, float start, float delta, float duration)
	{
		const float overshoot = 1.70158f;
		t = t / duration - 1f;
		return delta * (t * t * ((overshoot + 1f) * t + overshoot) + 1f) + start;
	}
}

/// <summary>A tween of a subject's localPosition.</summary>
public class AnimatePosition : EZAnimation
{
	/// <summary>Starts moving sub's localPosition (To pos, By pos, or FromTo the current position to pos) after delay over duration.</summary>
	public static AnimatePosition Do(GameObject sub, ANIM_MODE mode, Vector3 pos, Interpolator interp, float duration, float delay, CompletionDelegate startDel, CompletionDelegate del)
	{
		AnimatePosition anim = new AnimatePosition();
		anim.type = ANIM_TYPE.Translate;
		anim.subject = sub;
		anim.mode = mode;
		anim.vec = mode == ANIM_MODE.FromTo ? sub.transform.localPosition : pos;
		anim.vec2 = pos;
		anim.interpolator = interp;
		anim.duration = duration;
		anim.delay = delay;
		anim.startDelegate = startDel;
		anim.completedDelegate = del;
		EZAnimator.instance.Run(anim);
		return anim;
	}
}

/// <summary>Steps every running EZAnimation each frame (one shared object, made on first use).</summary>
public class EZAnimator : MonoBehaviour
{
	private static EZAnimator s_instance;
	private readonly List<EZAnimation> _animations = new List<EZAnimation>();

	public static bool Exists()
	{
		return s_instance != null;
	}

	public static EZAnimator instance
	{
		get
		{
			if (s_instance == null)
			{
				GameObject go = new GameObject("EZAnimator");
				DontDestroyOnLoad(go);
				s_instance = go.AddComponent<EZAnimator>();
			}
			return s_instance;
		}
	}

	internal void Run(EZAnimation anim)
	{
		anim.startTime = Time.realtimeSinceStartup;
		_animations.Add(anim);
	}

	internal void Remove(EZAnimation anim)
	{
		_animations.Remove(anim);
	}

	/// <summary>Stops the animations of subject (see EZAnimation.Stop).</summary>
	public void Stop(GameObject subject, bool jumpToEnd)
	{
		foreach (EZAnimation anim in _animations.ToArray())
		{
			if (anim.subject == subject)
				anim.Stop(jumpToEnd);
		}
	}

	private void Update()
	{
		float now = Time.realtimeSinceStartup;
		foreach (EZAnimation anim in _animations.ToArray())
		{
			if (_animations.Contains(anim) && !anim.Step(now))
			{
				_animations.Remove(anim);
				anim.Completed();
			}
		}
	}
}

/// <summary>How one animation of a transition runs: the mode, its values and timing.</summary>
[Serializable]
public class AnimParams
{
	public EZAnimation.ANIM_MODE mode = EZAnimation.ANIM_MODE.FromTo;
	/// <summary>FromTo: from vec to vec2 (colours: color to color2); To: to vec / color; By: by vec / color.</summary>
	public Vector3 vec, vec2;
	public Color color = Color.white, color2 = Color.white;
	public float duration, delay;
	public EZAnimation.EASING_TYPE easing = EZAnimation.EASING_TYPE.Linear;
	[NonSerialized]
	public EZTransition transition;

	public AnimParams(EZTransition owner)
	{
		transition = owner;
	}

	private AnimParams()
	{
	}

	public void Copy(AnimParams src)
	{
		mode = src.mode;
		vec = src.vec;
		vec2 = src.vec2;
		color = src.color;
		color2 = src.color2;
		duration = src.duration;
		delay = src.delay;
		easing = src.easing;
	}
}

/// <summary>
/// A named set of animations (animationTypes[i] with animParams[i]) played together on MainSubject (fades also on
/// the sub-subjects). Running until the last one ends; an empty transition ends on the next frame.
/// </summary>
[Serializable]
public class EZTransition
{
	public delegate void OnTransitionEndDelegate(EZTransition transition);

	public string name;
	public EZAnimation.ANIM_TYPE[] animationTypes = new EZAnimation.ANIM_TYPE[0];
	public AnimParams[] animParams = new AnimParams[0];
	public bool initialized;
	[NonSerialized]
	private GameObject _mainSubject;
	[NonSerialized]
	private List<GameObject> _subSubjects = new List<GameObject>();
	[NonSerialized]
	private readonly List<EZAnimation> _running = new List<EZAnimation>();
	[NonSerialized]
	private OnTransitionEndDelegate _startDelegates, _endDelegates;
	/// <summary>Called after the end delegates, for the panel that started the transition.</summary>
	[NonSerialized]
	internal OnTransitionEndDelegate ownerEnd;

	public EZTransition(string name)
	{
		this.name = name;
	}

	private EZTransition()
	{
	}

	public GameObject MainSubject
	{
		get { return _mainSubject; }
		set { _mainSubject = value; }
	}

	public void AddSubSubject(GameObject go)
	{
		if (!_subSubjects.Contains(go))
			_subSubjects.Add(go);
	}

	public void AddTransitionStartDelegate(OnTransitionEndDelegate del)
	{
		_startDelegates += del;
	}

	public void AddTransitionEndDelegate(OnTransitionEndDelegate del)
	{
		_endDelegates += del;
	}

	public void RemoveTransitionEndDelegate(OnTransitionEndDelegate del)
	{
		_endDelegates -= del;
	}

	/// <summary>Restarts the transition from the beginning: start delegates, then every animation.</summary>
	public void Start()
	{
		StopSafe(false);
		if (_startDelegates != null)
			_startDelegates(this);
		int count = Mathf.Max(animParams == null ? 0 : animParams.Length, 1);
		for (int i = 0; i < count; i++)
		{
			AnimParams p = animParams != null && i < animParams.Length ? animParams[i] : null;
			EZAnimation.ANIM_TYPE type = p != null && animationTypes != null && i < animationTypes.Length ? animationTypes[i] : EZAnimation.ANIM_TYPE.Wait;
			EZAnimation anim = EZAnimation.FromParams(type, p, _mainSubject, _subSubjects, this);
			_running.Add(anim);
			EZAnimator.instance.Run(anim);
		}
	}

	public bool IsRunning()
	{
		return _running.Count > 0;
	}

	public void StopSafe()
	{
		StopSafe(true);
	}

	/// <summary>Stops the running animations (at their end values when jumpToEnd); the end delegates are not called.</summary>
	public void StopSafe(bool jumpToEnd)
	{
		foreach (EZAnimation anim in _running.ToArray())
			anim.Stop(jumpToEnd);
		_running.Clear();
	}

	internal void AnimationDone(EZAnimation anim, bool completed)
	{
		if (!_running.Remove(anim) || _running.Count > 0 || !completed)
			return;
		if (_endDelegates != null)
			_endDelegates(this);
		if (ownerEnd != null)
			ownerEnd(this);
	}
}

/// <summary>The transitions of one control state or panel.</summary>
[Serializable]
public class EZTransitionList
{
	public EZTransition[] list = new EZTransition[0];

	public EZTransitionList(params EZTransition[] transitions)
	{
		list = transitions;
	}

	/// <summary>Makes sure there is a transition for each name and that each has a subject.</summary>
	internal void Ensure(string[] names, GameObject subject)
	{
		if (list == null)
			list = new EZTransition[0];
		if (list.Length < names.Length)
		{
			int old = list.Length;
			Array.Resize(ref list, names.Length);
			for (int i = old; i < list.Length; i++)
				list[i] = new EZTransition(names[i]);
		}
		foreach (EZTransition t in list)
		{
			if (t.MainSubject == null)
				t.MainSubject = subject;
		}
	}

	internal void Ensure(string name, GameObject subject)
	{
		Ensure(new[] { name }, subject);
	}
}
