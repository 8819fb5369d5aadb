// Stands in for EZ GUI's controls: AutoSpriteControlBase, UIButton, UIStateToggleBtn, UISlider and the slider's knob (UIScrollKnob).
using System;
using UnityEngine;

/// <summary>A control: a sprite of width x height centred on its object, a label, input delegates and a hidden flag.</summary>
[RequireComponent(typeof(MeshRenderer))]
public abstract class AutoSpriteControlBase : MonoBehaviour, IUIObject
{
	public float width = 1f;
	public float height = 1f;
	public Color color = Color.white;
	[SerializeField]
	internal bool hidden;
	protected EZInputDelegate inputDelegate;

	public void AddInputDelegate(EZInputDelegate del)
	{
		inputDelegate += del;
	}

	public void SetInputDelegate(EZInputDelegate del)
	{
		inputDelegate = del;
	}

	/// <summary>Sets the label: the SpriteText on the child "control_text" or on this object ("control_text" is created if neither exists).</summary>
	public string Text
	{
		set { Label().Text = value; }
	}

	private SpriteText Label()
	{
		Transform child = transform.FindChild("control_text");
		SpriteText label = child != null ? child.GetComponent<SpriteText>() : null;
		if (label == null)
			label = GetComponent<SpriteText>();
		if (label == null)
		{
			GameObject go = new GameObject("control_text");
			go.layer = gameObject.layer;
			go.transform.parent = transform;
			go.transform.localPosition = Vector3.zero;
			go.transform.localRotation = Quaternion.identity;
			go.transform.localScale = Vector3.one;
			label = go.AddComponent<SpriteText>();
		}
		return label;
	}

	public Color Color
	{
		get { return color; }
		set { SetColor(value); }
	}

	public void SetColor(Color c)
	{
		color = c;
	}

	public void Hide(bool tf)
	{
		hidden = tf;
	}

	/// <summary>Hidden by Hide(true), by a hidden control or list item above it, or clipped away by its list.</summary>
	public bool IsHidden
	{
		get { return EZHide.ByParents(transform, EZHide.ToWorld(transform, new Rect(-width / 2f, -height / 2f, width, height))); }
	}

	/// <summary>Delivers a pointer event to the input delegates.</summary>
	internal virtual void OnInput(ref POINTER_INFO ptr)
	{
		if (inputDelegate != null)
			inputDelegate(ref ptr);
	}
}

public class UIButton : AutoSpriteControlBase
{
	public enum CONTROL_STATE { NORMAL, OVER, ACTIVE, DISABLED }

	public void SetControlState(CONTROL_STATE state)
	{
	}

	public void SetState(int state)
	{
	}
}

/// <summary>One state of a toggle button; label, when set, becomes the button's text on entering the state.</summary>
[Serializable]
public class ToggleStateInfo
{
	public string name;
	public string label;

	public ToggleStateInfo(string name)
	{
		this.name = name;
	}

	private ToggleStateInfo()
	{
	}
}

/// <summary>
/// A button that steps through named states; a tap advances it before the input delegates run (unless advanceOnTap is
/// off). transitions[i].list[0] plays when state i is entered (not when suppressed).
/// </summary>
public class UIStateToggleBtn : AutoSpriteControlBase
{
	/// <summary>Off for a toggle whose state only code sets: a tap then goes to the input delegates alone.</summary>
	public bool advanceOnTap = true;
	[SerializeField]
	private ToggleStateInfo[] _states = new ToggleStateInfo[0];
	public EZTransitionList[] transitions = new EZTransitionList[0];
	public int defaultState;
	private int _state;

	/// <summary>The states; setting them gives every state without one a transition list.</summary>
	public ToggleStateInfo[] states
	{
		get { return _states; }
		set
		{
			_states = value ?? new ToggleStateInfo[0];
			EnsureTransitions();
		}
	}

	public EZTransitionList[] Transitions
	{
		get { return transitions; }
	}

	public int StateNum
	{
		get { return _state; }
	}

	public string StateName
	{
		get { return _state < _states.Length ? _states[_state].name : null; }
	}

	protected virtual void Awake()
	{
		EnsureTransitions();
		if (defaultState < _states.Length)
			SetToggleState(defaultState, true);
	}

	private void EnsureTransitions()
	{
		if (transitions == null)
			transitions = new EZTransitionList[0];
		if (transitions.Length < _states.Length)
		{
			int old = transitions.Length;
			Array.Resize(ref transitions, _states.Length);
			for (int i = old; i < transitions.Length; i++)
				transitions[i] = new EZTransitionList();
		}
		for (int i = 0; i < transitions.Length; i++)
			transitions[i].Ensure(i < _states.Length ? _states[i].name : "Transition " + i, gameObject);
	}

	public EZTransitionList GetTransitions(int state)
	{
		EnsureTransitions();
		return transitions[state];
	}

	/// <summary>Index of the state with that (current) name, or -1.</summary>
	public int GetStateIndex(string stateName)
	{
		for (int i = 0; i < _states.Length; i++)
		{
			if (_states[i].name == stateName)
				return i;
		}
		return -1;
	}

	public void SetToggleState(string stateName)
	{
		SetToggleState(stateName, false);
	}

	/// <summary>Enters the named state; an unknown name changes nothing.</summary>
	public void SetToggleState(string stateName, bool suppressTransition)
	{
		int index = GetStateIndex(stateName);
		if (index >= 0)
			SetToggleState(index, suppressTransition);
	}

	public void SetToggleState(int state)
	{
		SetToggleState(state, false);
	}

	/// <summary>Enters state (an index past the last state changes nothing): stops the previous state's transition, shows the state's label and plays its transition.</summary>
	public void SetToggleState(int state, bool suppressTransition)
	{
		if (state < 0 || state >= _states.Length)
			return;
		EnsureTransitions();
		if (state != _state && transitions[_state].list.Length > 0)
			transitions[_state].list[0].StopSafe(false);
		_state = state;
		if (_states[state].label != null)
			Text = _states[state].label;
		if (!suppressTransition && transitions[state].list.Length > 0)
			transitions[state].list[0].Start();
	}

	public void SetState(int state)
	{
		SetToggleState(state);
	}

	/// <summary>Advances to the next state, wrapping to the first.</summary>
	public void ToggleState()
	{
		if (_states.Length > 0)
			SetToggleState((_state + 1) % _states.Length);
	}

	public void SetStateLabel(int state, string label)
	{
		_states[state].label = label;
		if (state == _state)
			Text = label;
	}

	public bool IsAnimating()
	{
		for (int i = 0; i < transitions.Length; i++)
		{
			for (int j = 0; j < transitions[i].list.Length; j++)
			{
				if (transitions[i].list[j].IsRunning())
					return true;
			}
		}
		return false;
	}

	internal override void OnInput(ref POINTER_INFO ptr)
	{
		if (ptr.evt == POINTER_INFO.INPUT_EVENT.TAP && advanceOnTap)
			ToggleState();
		base.OnInput(ref ptr);
	}
}

/// <summary>A horizontal slider with a value in 0..1 and a knob child named "&lt;slider&gt; - Knob" that is moved to the value.</summary>
public class UISlider : AutoSpriteControlBase
{
	[SerializeField]
	private float _value;
	private EZValueChangedDelegate _changeDelegate;

	/// <summary>Setting it (also from code) clamps it to 0..1, moves the knob and calls the value-changed delegates.</summary>
	public float Value
	{
		get { return _value; }
		set
		{
			_value = Mathf.Clamp01(value);
			UIScrollKnob knob = GetComponentInChildren<UIScrollKnob>();
			if (knob != null)
				knob.transform.localPosition = new Vector3((_value - 0.5f) * width, 0f, knob.transform.localPosition.z);
			if (_changeDelegate != null)
				_changeDelegate(this);
		}
	}

	public void AddValueChangedDelegate(EZValueChangedDelegate del)
	{
		_changeDelegate += del;
	}

	protected virtual void Awake()
	{
		for (int i = 0; i < transform.childCount; i++)
		{
			if (transform.GetChild(i).GetComponent<UIScrollKnob>() != null)
				return;
		}
		GameObject knob = new GameObject(name + " - Knob");
		knob.layer = gameObject.layer;
		knob.transform.parent = transform;
		knob.transform.localPosition = new Vector3((_value - 0.5f) * width, 0f, 0f);
		knob.transform.localRotation = Quaternion.identity;
		knob.transform.localScale = Vector3.one;
		knob.AddComponent<UIScrollKnob>();
	}
}

/// <summary>A slider's knob: input on it goes to the slider it belongs to (its parent).</summary>
public class UIScrollKnob : MonoBehaviour, IUIObject
{
	public UISlider Slider
	{
		get { return transform.parent != null ? transform.parent.GetComponent<UISlider>() : null; }
	}
}
