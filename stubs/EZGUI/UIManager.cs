// Stands in for EZ GUI's input side: IUIObject, POINTER_INFO, the input/value delegates and UIManager, which delivers taps.
using UnityEngine;

/// <summary>Anything that takes pointer input (controls, slider knobs).</summary>
public interface IUIObject
{
}

/// <summary>What an input delegate is told about one pointer event.</summary>
public struct POINTER_INFO
{
	public enum INPUT_EVENT { NO_CHANGE, PRESS, RELEASE, TAP, MOVE, MOVE_OFF, RELEASE_OFF, DRAG }

	public INPUT_EVENT evt;
	/// <summary>hitInfo.transform is the object that was hit (a control, or a slider's knob).</summary>
	public RaycastHit hitInfo;
}

public delegate void EZInputDelegate(ref POINTER_INFO ptr);

public delegate void EZValueChangedDelegate(IUIObject obj);

/// <summary>One camera that UI input is cast from; only objects on layers in mask can be hit.</summary>
[System.Serializable]
public class EZCameraSettings
{
	public Camera camera;
	public int mask = -1;
}

/// <summary>
/// The UI input hub. There is no pointer raycasting: Tap(target) delivers a TAP to the control on target, as a
/// touch released on it would.
/// </summary>
public class UIManager : MonoBehaviour
{
	private static UIManager s_instance;

	private bool _blockInput;

	/// <summary>
	/// While set, or while a panel that blocks input is being brought in or dismissed, no control receives input.
	/// Setting it false does not lift a running transition's block, and a transition's end does not lift a block set here.
	/// </summary>
	public bool blockInput
	{
		get
		{
			if (_blockInput)
				return true;
			foreach (UIPanel panel in FindObjectsOfType(typeof(UIPanel)))
			{
				if (panel.blockInput && panel.IsTransitioning)
					return true;
			}
			return false;
		}
		set { _blockInput = value; }
	}

	public EZCameraSettings[] uiCameras = { new EZCameraSettings() };

	public static UIManager instance
	{
		get
		{
			if (s_instance == null)
				s_instance = (UIManager)FindObjectOfType(typeof(UIManager));
			return s_instance;
		}
	}

	protected virtual void Awake()
	{
		s_instance = this;
		SetupPointers();
	}

	/// <summary>Binds each camera setting without a camera to this object's camera or the main camera.</summary>
	public void SetupPointers()
	{
		for (int i = 0; i < uiCameras.Length; i++)
		{
			if (uiCameras[i].camera == null)
				uiCameras[i].camera = GetComponent<Camera>() != null ? GetComponent<Camera>() : Camera.main;
		}
	}

	/// <summary>
	/// Taps the control on target (a knob's tap goes to its slider): toggles advance first, then the control's input
	/// delegates get a TAP whose hitInfo.transform is target. False when input is blocked, target is inactive, on a
	/// layer no UI camera sees, covered at its screen point by another enabled collider a UI camera sees, or carries
	/// no enabled, shown control.
	/// </summary>
	public bool Tap(GameObject target)
	{
		if (blockInput || target == null || !target.activeInHierarchy || Covered(target))
			return false;
		AutoSpriteControlBase control = target.GetComponent<AutoSpriteControlBase>();
		UIScrollKnob knob = target.GetComponent<UIScrollKnob>();
		if (control == null && knob != null)
			control = knob.Slider;
		if (control == null || !control.enabled || control.IsHidden || !Sees(control.gameObject.layer))
			return false;
		POINTER_INFO ptr = new POINTER_INFO();
		ptr.evt = POINTER_INFO.INPUT_EVENT.TAP;
		RaycastHit hit = new RaycastHit();
		hit.transform = target.transform;
		hit.point = target.transform.position;
		ptr.hitInfo = hit;
		control.OnInput(ref ptr);
		return true;
	}

	/// <summary>True when an enabled collider on a layer a UI camera sees lies between that camera and target, on the ray through target's screen point.</summary>
	private bool Covered(GameObject target)
	{
		for (int i = 0; i < uiCameras.Length; i++)
		{
			Camera camera = uiCameras[i].camera;
			if (camera == null)
				continue;
			Ray ray = camera.ScreenPointToRay(camera.WorldToScreenPoint(target.transform.position));
			RaycastHit hit;
			if (Physics.Raycast(ray, out hit, Vector3.Dot(target.transform.position - ray.origin, ray.direction), uiCameras[i].mask) && hit.collider.gameObject != target)
				return true;
		}
		return false;
	}

	private UISlider _dragged;
	private UIScrollList _scrolled;
	private Vector2 _scrolledFrom;

	/// <summary>
	/// Touch 0 beginning on a shown slider (bar or knob) that a UI camera sees drags its knob: PRESS when it begins,
	/// then, after setting the value from the touch's x along the bar, DRAG while it moves and RELEASE when it ends.
	/// hitInfo.transform is the knob. Touch 0 beginning elsewhere in a shown scroll list's viewable area drags that
	/// list (the innermost one) by the distance moved along it. Other controls take input through Tap.
	/// </summary>
	protected virtual void Update()
	{
		if (Input.touchCount == 0)
			return;
		Touch touch = Input.GetTouch(0);
		if (touch.phase == TouchPhase.Began)
		{
			_dragged = blockInput ? null : SliderAt(touch.position);
			_scrolled = blockInput || _dragged != null ? null : ListAt(touch.position);
			_scrolledFrom = touch.position;
			if (_dragged != null)
				SendToSlider(POINTER_INFO.INPUT_EVENT.PRESS);
		}
		else if (_scrolled != null && (touch.phase == TouchPhase.Moved || touch.phase == TouchPhase.Ended))
		{
			Camera camera = CameraFor(_scrolled.gameObject.layer);
			_scrolled.Drag(camera.ScreenToWorldPoint(_scrolledFrom), camera.ScreenToWorldPoint(touch.position));
			_scrolledFrom = touch.position;
			if (touch.phase == TouchPhase.Ended)
				_scrolled = null;
		}
		else if (_dragged != null && (touch.phase == TouchPhase.Moved || touch.phase == TouchPhase.Ended))
		{
			Vector3 local = _dragged.transform.InverseTransformPoint(CameraFor(_dragged.gameObject.layer).ScreenToWorldPoint(touch.position));
			_dragged.Value = local.x / _dragged.width + 0.5f;
			SendToSlider(touch.phase == TouchPhase.Moved ? POINTER_INFO.INPUT_EVENT.DRAG : POINTER_INFO.INPUT_EVENT.RELEASE);
			if (touch.phase == TouchPhase.Ended)
				_dragged = null;
		}
	}

	private UISlider SliderAt(Vector2 screenPoint)
	{
		foreach (UISlider slider in FindObjectsOfType(typeof(UISlider)))
		{
			if (!slider.enabled || !slider.gameObject.activeInHierarchy || slider.IsHidden || CameraFor(slider.gameObject.layer) == null)
				continue;
			Vector3 world = CameraFor(slider.gameObject.layer).ScreenToWorldPoint(screenPoint);
			if (EZHide.ToWorld(slider.transform, new Rect(-slider.width / 2f, -slider.height / 2f, slider.width, slider.height)).Contains(new Vector2(world.x, world.y)))
				return slider;
		}
		return null;
	}

	/// <summary>The innermost shown, enabled scroll list that a UI camera sees whose viewable area holds the screen point, or null.</summary>
	private UIScrollList ListAt(Vector2 screenPoint)
	{
		UIScrollList found = null;
		foreach (UIScrollList list in FindObjectsOfType(typeof(UIScrollList)))
		{
			if (!list.enabled || CameraFor(list.gameObject.layer) == null || found != null && !list.transform.IsChildOf(found.transform))
				continue;
			Vector3 world = CameraFor(list.gameObject.layer).ScreenToWorldPoint(screenPoint);
			Rect view = EZHide.ToWorld(list.transform, new Rect(-list.viewableArea.x / 2f, -list.viewableArea.y / 2f, list.viewableArea.x, list.viewableArea.y));
			if (view.Contains(new Vector2(world.x, world.y)) && !EZHide.ByParents(list.transform, view))
				found = list;
		}
		return found;
	}

	private void SendToSlider(POINTER_INFO.INPUT_EVENT evt)
	{
		UIScrollKnob knob = _dragged.GetComponentInChildren<UIScrollKnob>();
		POINTER_INFO ptr = new POINTER_INFO();
		ptr.evt = evt;
		RaycastHit hit = new RaycastHit();
		hit.transform = knob != null ? knob.transform : _dragged.transform;
		hit.point = hit.transform.position;
		ptr.hitInfo = hit;
		_dragged.OnInput(ref ptr);
	}

	/// <summary>The first UI camera whose mask holds layer, or null.</summary>
	private Camera CameraFor(int layer)
	{
		for (int i = 0; i < uiCameras.Length; i++)
		{
			if ((uiCameras[i].mask & (1 << layer)) != 0)
				return uiCameras[i].camera;
		}
		return null;
	}

	private bool Sees(int layer)
	{
		if (uiCameras == null || uiCameras.Length == 0)
			return true;
		for (int i = 0; i < uiCameras.Length; i++)
		{
			if ((uiCameras[i].mask & (1 << layer)) != 0)
				return true;
		}
		return false;
	}
}

/// <summary>Hidden and clipped state that UI elements inherit from the controls and list items above them.</summary>
internal static class EZHide
{
	/// <summary>True when t or an object above it carries a hidden control or list item, or a clipped list item whose rect misses worldRect.</summary>
	internal static bool ByParents(Transform t, Rect worldRect)
	{
		for (Transform p = t; p != null; p = p.parent)
		{
			AutoSpriteControlBase control = p.GetComponent<AutoSpriteControlBase>();
			if (control != null && control.hidden)
				return true;
			UIListItemContainer item = p.GetComponent<UIListItemContainer>();
			if (item != null && (item.IsHidden || item.Clipped && !Overlaps(item.ClippingRect, worldRect)))
				return true;
		}
		return false;
	}

	internal static bool Overlaps(Rect a, Rect b)
	{
		return a.xMin <= b.xMax && b.xMin <= a.xMax && a.yMin <= b.yMax && b.yMin <= a.yMax;
	}

	/// <summary>The world-space bounds (x/y) of a rect given in t's local space.</summary>
	internal static Rect ToWorld(Transform t, Rect local)
	{
		Vector3 a = t.TransformPoint(new Vector3(local.xMin, local.yMin, 0f));
		Vector3 b = t.TransformPoint(new Vector3(local.xMax, local.yMax, 0f));
		return new Rect(Mathf.Min(a.x, b.x), Mathf.Min(a.y, b.y), Mathf.Abs(a.x - b.x), Mathf.Abs(a.y - b.y));
	}
}
