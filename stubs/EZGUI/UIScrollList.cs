// Stands in for EZ GUI's UIScrollList, IUIListObject and UIListItemContainer: items laid out in a row or column under a "Mover" child that scrolls, with clipping and auto-scroll.
using System.Collections.Generic;
using UnityEngine;

/// <summary>An item of a scroll list. Edges are offsets from the item's pivot in the list's "Mover" space.</summary>
public interface IUIListObject
{
	GameObject gameObject { get; }
	Transform transform { get; }
	/// <summary>Position in the list, assigned by the layout.</summary>
	int Index { get; set; }
	Vector2 TopLeftEdge { get; }
	Vector2 BottomRightEdge { get; }
	bool Managed { get; }
	/// <summary>Setting it clips the item against this world-space rect.</summary>
	Rect ClippingRect { get; set; }
	/// <summary>Setting false removes the clipping.</summary>
	bool Clipped { get; set; }
	void FindOuterEdges();
	void UpdateCollider();
	void Hide(bool tf);
}

/// <summary>
/// A list item made of the controls and texts under it. Its edges bound their sprites and texts (nested scroll lists
/// count with their viewable area); hiding or clipping it hides what is under it.
/// </summary>
public class UIListItemContainer : MonoBehaviour, IUIListObject
{
	private Vector2 _topLeft, _bottomRight;
	private bool _hidden, _clipped;
	private Rect _clippingRect;

	public int Index { get; set; }

	public Vector2 TopLeftEdge
	{
		get { return _topLeft; }
	}

	public Vector2 BottomRightEdge
	{
		get { return _bottomRight; }
	}

	public bool Managed
	{
		get { return false; }
	}

	public bool IsHidden
	{
		get { return _hidden; }
	}

	public Rect ClippingRect
	{
		get { return _clippingRect; }
		set
		{
			_clippingRect = value;
			_clipped = true;
		}
	}

	public bool Clipped
	{
		get { return _clipped; }
		set { _clipped = value; }
	}

	public void Hide(bool tf)
	{
		_hidden = tf;
	}

	/// <summary>Measures the item, also while it is inactive; children switched off (activeSelf false) do not count.</summary>
	public void FindOuterEdges()
	{
		float minX = float.MaxValue, minY = float.MaxValue, maxX = float.MinValue, maxY = float.MinValue;
		Stack<Transform> open = new Stack<Transform>();
		open.Push(transform);
		while (open.Count > 0)
		{
			Transform t = open.Pop();
			List<Rect> rects = new List<Rect>();
			foreach (SpriteText text in t.GetComponents<SpriteText>())
				rects.Add(text.LocalRect);
			foreach (AutoSpriteControlBase control in t.GetComponents<AutoSpriteControlBase>())
				rects.Add(new Rect(-control.width / 2f, -control.height / 2f, control.width, control.height));
			UIScrollList list = t != transform ? t.GetComponent<UIScrollList>() : null;
			if (list != null)
				rects.Add(new Rect(-list.viewableArea.x / 2f, -list.viewableArea.y / 2f, list.viewableArea.x, list.viewableArea.y));
			foreach (Rect r in rects)
			{
				Vector3 a = transform.InverseTransformPoint(t.TransformPoint(new Vector3(r.xMin, r.yMin, 0f)));
				Vector3 b = transform.InverseTransformPoint(t.TransformPoint(new Vector3(r.xMax, r.yMax, 0f)));
				minX = Mathf.Min(minX, Mathf.Min(a.x, b.x));
				maxX = Mathf.Max(maxX, Mathf.Max(a.x, b.x));
				minY = Mathf.Min(minY, Mathf.Min(a.y, b.y));
				maxY = Mathf.Max(maxY, Mathf.Max(a.y, b.y));
			}
			if (list != null)
				continue;
			for (int i = 0; i < t.childCount; i++)
			{
				if (t.GetChild(i).gameObject.activeSelf)
					open.Push(t.GetChild(i));
			}
		}
		if (minX > maxX)
			minX = maxX = minY = maxY = 0f;
		_topLeft = new Vector2(minX, maxY);
		_bottomRight = new Vector2(maxX, minY);
	}

	/// <summary>Fits the item's BoxCollider, if any, to its edges.</summary>
	public void UpdateCollider()
	{
		BoxCollider box = GetComponent<BoxCollider>();
		if (box == null)
			return;
		box.center = new Vector3((_topLeft.x + _bottomRight.x) / 2f, (_topLeft.y + _bottomRight.y) / 2f, box.center.z);
		box.size = new Vector3(_bottomRight.x - _topLeft.x, _topLeft.y - _bottomRight.y, box.size.z);
	}
}

/// <summary>
/// Lays its items out in a row (HORIZONTAL) or column (VERTICAL) under its "Mover" child, viewableArea centred on the
/// list. scrollPos 0..1 moves the mover over amtOfPlay (how much the content overhangs the view). Items outside the
/// view are hidden.
/// </summary>
public class UIScrollList : MonoBehaviour
{
	public enum ORIENTATION { HORIZONTAL, VERTICAL }

	/// <summary>LEFT_TO_RIGHT: left to right, or top to bottom for vertical lists; RIGHT_TO_LEFT mirrors it.</summary>
	public enum DIRECTION { LEFT_TO_RIGHT, RIGHT_TO_LEFT }

	/// <summary>Where items sit across the list: left/top edge, centre, right/bottom edge.</summary>
	public enum ALIGNMENT { LEFT_TOP, CENTER, RIGHT_BOTTOM }

	protected delegate float ItemAlignmentDel(IUIListObject item);

	public ORIENTATION orientation = ORIENTATION.VERTICAL;
	public DIRECTION direction = DIRECTION.LEFT_TO_RIGHT;
	public ALIGNMENT alignment = ALIGNMENT.CENTER;
	public Vector2 viewableArea;
	public float itemSpacing;
	public bool spacingAtEnds = true;
	public float extraEndSpacing;
	public bool clipContents = true;
	public EZAnimation.EASING_TYPE positionEasing = EZAnimation.EASING_TYPE.ExponentialOut;
	public float positionEaseDuration = 0.5f;
	public float positionEaseDelay;
	/// <summary>Easing of ScrollToItem(int, float).</summary>
	public EZAnimation.EASING_TYPE snapEasing = EZAnimation.EASING_TYPE.ExponentialOut;

	protected GameObject mover;
	protected List<IUIListObject> items = new List<IUIListObject>();
	/// <summary>Items added since the last layout.</summary>
	protected List<IUIListObject> newItems = new List<IUIListObject>();
	/// <summary>The shown items, in ascending Index.</summary>
	protected List<IUIListObject> visibleItems = new List<IUIListObject>();
	protected List<IUIListObject> tempVisItems = new List<IUIListObject>();
	protected List<EZAnimation> itemEasers = new List<EZAnimation>();
	/// <summary>When set, the next layout eases existing items to their places.</summary>
	protected bool doItemEasing;
	protected Vector2 viewableAreaActual;
	protected float itemSpacingActual, extraEndSpacingActual;
	protected float contentExtents, amtOfPlay, scrollPos, scrollDelta;
	protected bool isScrolling;
	protected float autoScrollPos, autoScrollStart, autoScrollDelta, autoScrollDuration, autoScrollTime;
	protected EZAnimation.Interpolator autoScrollInterpolator;
	/// <summary>The view in world space (x/y).</summary>
	protected Rect clientClippingRect;
	private bool _autoScrolling, _clipDirty = true;
	private float _lastAutoScrollTime;
	private Vector3 _lastPosition, _lastScale;

	protected virtual bool AutoScrolling
	{
		get { return _autoScrolling; }
		set
		{
			_autoScrolling = value;
			if (value)
				_lastAutoScrollTime = Time.realtimeSinceStartup;
		}
	}

	/// <summary>0 = start, 1 = end; outside 0..1 while overscrolled.</summary>
	public float ScrollPosition
	{
		get { return scrollPos; }
	}

	protected virtual void Awake()
	{
		SetupActuals();
		EnsureMover();
	}

	protected virtual void Start()
	{
		SetupActuals();
		ClipItems();
	}

	protected virtual void OnEnable()
	{
		_clipDirty = true;
	}

	private void SetupActuals()
	{
		viewableAreaActual = viewableArea;
		itemSpacingActual = itemSpacing;
		extraEndSpacingActual = extraEndSpacing;
		UpdateClippingRect();
	}

	private void EnsureMover()
	{
		if (mover != null)
			return;
		Transform t = transform.FindChild("Mover");
		if (t == null)
		{
			t = new GameObject("Mover").transform;
			t.gameObject.layer = gameObject.layer;
			t.parent = transform;
			t.localPosition = Vector3.zero;
			t.localRotation = Quaternion.identity;
			t.localScale = Vector3.one;
		}
		mover = t.gameObject;
	}

	private void UpdateClippingRect()
	{
		_lastPosition = transform.position;
		_lastScale = transform.lossyScale;
		Vector2 size = new Vector2(viewableAreaActual.x * Mathf.Abs(_lastScale.x), viewableAreaActual.y * Mathf.Abs(_lastScale.y));
		clientClippingRect = new Rect(_lastPosition.x - size.x / 2f, _lastPosition.y - size.y / 2f, size.x, size.y);
	}

	/// <summary>Adds the item of go (a UIListItemContainer is added to go when it has no list item) at the end.</summary>
	public void AddItem(GameObject go)
	{
		IUIListObject item = null;
		foreach (MonoBehaviour behaviour in go.GetComponents<MonoBehaviour>())
		{
			if (behaviour is IUIListObject)
			{
				item = (IUIListObject)behaviour;
				break;
			}
		}
		AddItem(item ?? go.AddComponent<UIListItemContainer>());
	}

	public void AddItem(IUIListObject item)
	{
		InsertItem(item, items.Count);
	}

	/// <summary>Inserts the item at position and lays the list out again.</summary>
	public virtual void InsertItem(IUIListObject item, int position)
	{
		AttachItem(item, position);
		foreach (IUIListObject added in newItems)
		{
			added.FindOuterEdges();
			added.UpdateCollider();
		}
		PositionItems(false);
	}

	/// <summary>Parents the item under "Mover" at the list origin and inserts it in items and newItems; a clipping list hides it until ClipItems shows it.</summary>
	protected void AttachItem(IUIListObject item, int position)
	{
		SetupActuals();
		EnsureMover();
		item.transform.parent = mover.transform;
		item.transform.localPosition = Vector3.zero;
		item.transform.localRotation = Quaternion.identity;
		item.transform.localScale = Vector3.one;
		items.Insert(position, item);
		newItems.Add(item);
		if (clipContents)
			item.Hide(true);
	}

	public IUIListObject GetItem(int index)
	{
		return index >= 0 && index < items.Count ? items[index] : null;
	}

	/// <summary>Takes the item out of the list; it is destroyed, or detached and shown again.</summary>
	public void RemoveItem(IUIListObject item, bool destroy)
	{
		if (!items.Remove(item))
			return;
		newItems.Remove(item);
		visibleItems.Remove(item);
		Release(item, destroy);
		PositionItems(false);
	}

	public void ClearList(bool destroy)
	{
		foreach (IUIListObject item in items)
			Release(item, destroy);
		items.Clear();
		newItems.Clear();
		visibleItems.Clear();
		scrollPos = 0f;
		PositionItems(false);
	}

	private void Release(IUIListObject item, bool destroy)
	{
		if (destroy)
		{
			Destroy(item.gameObject);
			return;
		}
		item.transform.parent = null;
		item.Clipped = false;
		item.Hide(false);
	}

	/// <summary>Measures every item, lays them out, updates the extents and clips.</summary>
	public void RepositionItems()
	{
		SetupActuals();
		PositionItems(true);
	}

	private void PositionItems(bool measure)
	{
		if (orientation == ORIENTATION.HORIZONTAL)
			PositionHorizontally(measure);
		else
			PositionVertically(measure);
		newItems.Clear();
		doItemEasing = false;
		UpdateContentExtents(0f);
	}

	protected void PositionHorizontally(bool updateExtents)
	{
		PositionAlong(true, updateExtents);
	}

	protected void PositionVertically(bool updateExtents)
	{
		PositionAlong(false, updateExtents);
	}

	/// <summary>
	/// Places the items edge to edge with itemSpacing, from the start of the view (plus the spacing when spacingAtEnds,
	/// plus extraEndSpacing), assigns Index and sums contentExtents; with updateExtents every item is measured first.
	/// </summary>
	private void PositionAlong(bool horizontal, bool updateExtents)
	{
		contentExtents = 0f;
		float sign = (direction == DIRECTION.LEFT_TO_RIGHT) == horizontal ? 1f : -1f;
		float view = horizontal ? viewableAreaActual.x : viewableAreaActual.y;
		float at = sign * (-view / 2f + (spacingAtEnds ? itemSpacingActual : 0f) + extraEndSpacingActual);
		for (int i = 0; i < items.Count; i++)
		{
			IUIListObject item = items[i];
			if (updateExtents)
			{
				item.FindOuterEdges();
				item.UpdateCollider();
			}
			float low = horizontal ? item.TopLeftEdge.x : item.BottomRightEdge.y;
			float high = horizontal ? item.BottomRightEdge.x : item.TopLeftEdge.y;
			float along = at - (sign > 0f ? low : high);
			Vector3 pos = horizontal ? new Vector3(along, AlignmentDel(true)(item), 0f) : new Vector3(AlignmentDel(false)(item), along, 0f);
			if (doItemEasing && !newItems.Contains(item))
				itemEasers.Add(AnimatePosition.Do(item.gameObject, EZAnimation.ANIM_MODE.To, pos, EZAnimation.GetInterpolator(positionEasing), positionEaseDuration, positionEaseDelay, null, OnPosEasingDone));
			else
				item.transform.localPosition = pos;
			float diff = high - low + itemSpacingActual;
			contentExtents += diff;
			at += sign * diff;
			item.Index = i;
		}
		if (!spacingAtEnds && items.Count > 0)
			contentExtents -= itemSpacingActual;
	}

	private ItemAlignmentDel AlignmentDel(bool horizontal)
	{
		switch (alignment)
		{
			case ALIGNMENT.LEFT_TOP:
				return horizontal ? (ItemAlignmentDel)GetYAlignTop : GetXAlignLeft;
			case ALIGNMENT.RIGHT_BOTTOM:
				return horizontal ? (ItemAlignmentDel)GetYAlignBottom : GetXAlignRight;
			default:
				return horizontal ? (ItemAlignmentDel)GetYCentered : GetXCentered;
		}
	}

	protected float GetYCentered(IUIListObject item)
	{
		return -(item.TopLeftEdge.y + item.BottomRightEdge.y) / 2f;
	}

	protected float GetYAlignTop(IUIListObject item)
	{
		return viewableAreaActual.y / 2f - item.TopLeftEdge.y;
	}

	protected float GetYAlignBottom(IUIListObject item)
	{
		return -viewableAreaActual.y / 2f - item.BottomRightEdge.y;
	}

	protected float GetXCentered(IUIListObject item)
	{
		return -(item.TopLeftEdge.x + item.BottomRightEdge.x) / 2f;
	}

	protected float GetXAlignLeft(IUIListObject item)
	{
		return -viewableAreaActual.x / 2f - item.TopLeftEdge.x;
	}

	protected float GetXAlignRight(IUIListObject item)
	{
		return viewableAreaActual.x / 2f - item.BottomRightEdge.x;
	}

	protected void OnPosEasingDone(EZAnimation anim)
	{
		itemEasers.Remove(anim);
	}

	/// <summary>
	/// Adds change to contentExtents, recomputes amtOfPlay (0 when the content fits) keeping the absolute scroll
	/// offset, and moves the mover to the clamped position (which clips).
	/// </summary>
	protected void UpdateContentExtents(float change)
	{
		contentExtents += change;
		float view = orientation == ORIENTATION.HORIZONTAL ? viewableAreaActual.x : viewableAreaActual.y;
		float oldAmount = amtOfPlay;
		amtOfPlay = contentExtents + (spacingAtEnds ? itemSpacingActual : 0f) + 2f * extraEndSpacingActual - view;
		if (!(amtOfPlay > 0f) || float.IsInfinity(amtOfPlay))
			amtOfPlay = 0f;
		if (oldAmount > 0f && amtOfPlay > 0f)
			scrollPos = oldAmount * scrollPos / amtOfPlay;
		ScrollListTo_Internal(Mathf.Clamp01(scrollPos));
	}

	/// <summary>Sets scrollPos (unclamped) and the mover offset for it, then clips.</summary>
	protected void ScrollListTo_Internal(float pos)
	{
		scrollPos = float.IsNaN(pos) ? 0f : pos;
		if (mover == null)
			return;
		UpdateClippingRect();
		float offset = scrollPos * amtOfPlay;
		Vector3 p = mover.transform.localPosition;
		if (orientation == ORIENTATION.HORIZONTAL)
			p.x = direction == DIRECTION.LEFT_TO_RIGHT ? -offset : offset;
		else
			p.y = direction == DIRECTION.LEFT_TO_RIGHT ? offset : -offset;
		mover.transform.localPosition = p;
		ClipItems();
	}

	/// <summary>Jumps to pos (clamped to 0..1); ends any auto-scroll.</summary>
	public void ScrollListTo(float pos)
	{
		scrollDelta = 0f;
		isScrolling = false;
		ScrollListTo_Internal(Mathf.Clamp01(pos));
		AutoScrolling = false;
	}

	/// <summary>Scrolls as a finger moving from one world point to another drags the content along the list; clamped to the ends, ends any auto-scroll.</summary>
	internal void Drag(Vector3 from, Vector3 to)
	{
		Vector3 d = transform.InverseTransformPoint(to) - transform.InverseTransformPoint(from);
		float along = orientation == ORIENTATION.HORIZONTAL ? -d.x : d.y;
		if (amtOfPlay > 0f)
			ScrollListTo(scrollPos + (direction == DIRECTION.LEFT_TO_RIGHT ? along : -along) / amtOfPlay);
	}

	public void ScrollToItem(int index, float scrollTime)
	{
		ScrollToItem(items[index], scrollTime, snapEasing);
	}

	/// <summary>Auto-scrolls over scrollTime so that the item's pivot comes to the centre of the view (as far as the list can go).</summary>
	public void ScrollToItem(IUIListObject item, float scrollTime, EZAnimation.EASING_TYPE easing)
	{
		if (newItems.Count > 0)
			RepositionItems();
		Vector3 p = item.transform.localPosition;
		float along = orientation == ORIENTATION.HORIZONTAL ? p.x : -p.y;
		if (direction != DIRECTION.LEFT_TO_RIGHT)
			along = -along;
		autoScrollPos = amtOfPlay > 0f ? Mathf.Clamp01(along / amtOfPlay) : 0f;
		autoScrollInterpolator = EZAnimation.GetInterpolator(easing);
		autoScrollStart = scrollPos;
		autoScrollDelta = autoScrollPos - scrollPos;
		autoScrollDuration = scrollTime;
		autoScrollTime = 0f;
		scrollDelta = 0f;
		isScrolling = false;
		AutoScrolling = true;
	}

	/// <summary>Shows the items that overlap the view and hides the rest.</summary>
	public virtual void ClipItems()
	{
		if (mover == null || !clipContents || !gameObject.activeInHierarchy)
			return;
		bool horizontal = orientation == ORIENTATION.HORIZONTAL;
		float moverPos = horizontal ? mover.transform.localPosition.x : mover.transform.localPosition.y;
		float half = (horizontal ? viewableAreaActual.x : viewableAreaActual.y) / 2f;
		visibleItems.Clear();
		foreach (IUIListObject item in items)
		{
			float p = horizontal ? item.transform.localPosition.x : item.transform.localPosition.y;
			float low = p + (horizontal ? item.TopLeftEdge.x : item.BottomRightEdge.y);
			float high = p + (horizontal ? item.BottomRightEdge.x : item.TopLeftEdge.y);
			bool visible = high >= -half - moverPos && low <= half - moverPos;
			item.Hide(!visible);
			if (visible)
			{
				item.ClippingRect = clientClippingRect;
				visibleItems.Add(item);
			}
		}
	}

	protected virtual void LateUpdate()
	{
		if (_clipDirty || transform.position != _lastPosition || transform.lossyScale != _lastScale)
		{
			_clipDirty = false;
			SetupActuals();
			ClipItems();
		}
		if (AutoScrolling)
		{
			float now = Time.realtimeSinceStartup;
			autoScrollTime += now - _lastAutoScrollTime;
			_lastAutoScrollTime = now;
			if (autoScrollTime >= autoScrollDuration)
			{
				ScrollListTo_Internal(autoScrollPos);
				AutoScrolling = false;
			}
			else
				ScrollListTo_Internal(autoScrollInterpolator(autoScrollTime, autoScrollStart, autoScrollDelta, autoScrollDuration));
		}
		else if (itemEasers.Count > 0)
			ClipItems();
	}
}
