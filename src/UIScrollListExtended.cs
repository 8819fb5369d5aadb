/*
 * Extends the scroll list with eased scrolling to a normalized position and a callback that fires
 * when auto scrolling is switched off. It also adds lighter repositioning that refreshes one given
 * item's edges and collider before laying out every item, and clipping that starts its search near
 * the current scroll position. ScrollListTo fills the base class's auto-scroll fields; the
 * AutoScrolling setter then notifies the end-of-scroll subscribers. The Position methods write
 * each item's Index, which ClipItems relies on when it walks forward from the first visible item.
 * ClipItems swaps two shared item lists on every call, and when deactivateOnScroll is set it
 * deactivates items that scroll out of view.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class UIScrollListExtended : UIScrollList
{
	/// <summary>
	/// Multicast delegate built up by AddScrollToItemEnd and RemoveScrollToItemEnd and invoked from
	/// the AutoScrolling setter.
	/// </summary>
	protected Action scrollToItemEnd;

	public Action OnDragStarted;

	/// <summary>
	/// When true, ClipItems deactivates every item it hides that is not Managed, through
	/// DisableAndStopAnim; ClipItems turns such items back on when they scroll into view.
	/// </summary>
	public bool deactivateOnScroll = false;

	/// <summary>
	/// Only the setter differs from the base: it forwards the value and then reacts to false.
	/// </summary>
	protected override bool AutoScrolling
	{
		get 
		{ 
			return base.AutoScrolling;
		}
		set 
		{
			base.AutoScrolling = value;

			// This runs whenever anything assigns false, even if auto scrolling was already off,
			// so subscribers can be notified more than once.
			if(!value && scrollToItemEnd != null)
				scrollToItemEnd();
		}
	}

	public void AddScrollToItemEnd(Action del)
	{
		scrollToItemEnd += del;
	}

	public void RemoveScrollToItemEnd(Action del)
	{
		scrollToItemEnd -= del;
	}

	/// <summary>
	/// pos is a normalized scroll position, the same range that ClipItems clamps with Clamp01;
	/// scrollTime is the duration the interpolator runs over.
	/// </summary>
	public void ScrollListTo(float pos, float scrollTime, EZAnimation.EASING_TYPE easing)
	{
		autoScrollPos = pos;
		autoScrollInterpolator = EZAnimation.GetInterpolator(easing);
		autoScrollStart = scrollPos;
		// The interpolation runs from the current position over this signed distance; for example,
		// scrolling from 0.2 to 0.8 stores a start of 0.2 and a delta of 0.6, and scrolling back
		// the other way gives a negative delta.
		autoScrollDelta = autoScrollPos - scrollPos;
		autoScrollDuration = scrollTime;
		autoScrollTime = 0.0F;
		AutoScrolling = true;
		// Any pending drag delta and the manual scrolling flag are cleared before the auto scroll
		// takes over.
		scrollDelta = 0.0F;
		isScrolling = false;
	}

	/// <summary>
	/// Lays out every item, but refreshes only the edges and collider of the given item, and only
	/// in the branches that honour that single item.
	/// </summary>
	public void RepositionItemsLight(IUIListObject item, bool updateExtends = false, bool clipItems = true)
	{
		if(orientation == ORIENTATION.HORIZONTAL)
			PositionHorizontally(true, item);
		else
			PositionVertically(true, item);

		// Content extents and clipping are optional so callers batching several changes can run
		// them once at the end.
		if(updateExtends)
			UpdateContentExtents(0.0F);
		if(clipItems)
			ClipItems();
	}

	public void RepositionItemsLight(bool updateExtends = false, bool clipItems = true)
	{
		// Passes the inverse of updateExtends to the one-argument overload, so that call receives
		// false whenever the extents are about to be recalculated below.
		if(orientation == ORIENTATION.HORIZONTAL)
			PositionHorizontally(!updateExtends);
		else
			PositionVertically(!updateExtends);

		if(updateExtends)
			UpdateContentExtents(0.0F);
		if(clipItems)
			ClipItems();
	}

	/// <summary>
	/// Packs items end to end along x, starting from the left or right edge of the viewable area,
	/// and sums their widths plus spacing into contentExtents.
	/// </summary>
	protected void PositionHorizontally(bool updateExtents, IUIListObject item)
	{
		contentExtents = 0.0F;
		float xAt, diff;
		Vector3 itemPos;

		ItemAlignmentDel alignmentDel = null;
		// In a horizontal list items are aligned on the y axis; an unknown alignment falls back to
		// centered.
		switch(alignment)
		{
		case ALIGNMENT.CENTER:
			alignmentDel = GetYCentered;
			break;
		case ALIGNMENT.LEFT_TOP:
			alignmentDel = GetYAlignTop;
			break;
		case ALIGNMENT.RIGHT_BOTTOM:
			alignmentDel = GetYAlignBottom;
			break;
		default:
			alignmentDel = GetYCentered;
			break;
		}

		if(direction == DIRECTION.LEFT_TO_RIGHT)
		{
			// Starts at the left edge of the view, pushed inward by one spacing when spacingAtEnds
			// is set, plus the extra end spacing.
			xAt = viewableAreaActual.x * -0.5F + (spacingAtEnds ? itemSpacingActual : 0.0F) + extraEndSpacingActual;

			// Only the passed item has its edges and collider refreshed; the other items use the
			// edges they already have.
			if(updateExtents)
			{
				item.FindOuterEdges();
				item.UpdateCollider();
			}

			for(int i = 0; i < items.Count; ++i)
			{
				// Subtracting the item's left edge puts that edge exactly on xAt.
				itemPos = new Vector3(xAt - items[i].TopLeftEdge.x, alignmentDel(items[i]), 0.0F);
				if(doItemEasing)
				{
					// Items in newItems jump straight to their slot, while existing items are
					// eased there and tracked in itemEasers with OnPosEasingDone as the callback.
					if(newItems.Contains(items[i]))
						items[i].transform.localPosition = itemPos;
					else
						itemEasers.Add(AnimatePosition.Do(items[i].gameObject, EZAnimation.ANIM_MODE.To, itemPos, 
							EZAnimation.GetInterpolator(positionEasing), positionEaseDuration, positionEaseDelay, null, OnPosEasingDone));
				}
				else
					items[i].transform.localPosition = itemPos;

				// Example: three items 2 wide with spacing 0.5 add 2.5 each, giving 7.5, and
				// without spacingAtEnds the trailing spacing is removed below, leaving 7.
				diff = items[i].BottomRightEdge.x - items[i].TopLeftEdge.x + itemSpacingActual;
				contentExtents += diff;
				xAt += diff;
				// Index must match the list position because ClipItems continues from
				// firstVisItem.Index + 1.
				items[i].Index = i;
			}
			if(!spacingAtEnds)
				contentExtents -= itemSpacingActual;
		}
		else
		{
			// Mirror of the left-to-right case: starts at the right edge of the view, aligns each
			// item's right edge on xAt and moves left.
			xAt = viewableAreaActual.x * 0.5F - (spacingAtEnds ? itemSpacingActual : 0.0F) - extraEndSpacingActual;

			if(updateExtents)
			{
				item.FindOuterEdges();
				item.UpdateCollider();
			}

			for(int i = 0; i < items.Count; ++i)
			{
				itemPos = new Vector3(xAt - items[i].BottomRightEdge.x, alignmentDel(items[i]), 0.0F);
				if(doItemEasing)
				{
					if(newItems.Contains(items[i]))
						items[i].transform.localPosition = itemPos;
					else
						itemEasers.Add(AnimatePosition.Do(items[i].gameObject, EZAnimation.ANIM_MODE.To, itemPos, 
							EZAnimation.GetInterpolator(positionEasing), positionEaseDuration, positionEaseDelay, null, OnPosEasingDone));
				}
				else
					items[i].transform.localPosition = itemPos;

				diff = items[i].BottomRightEdge.x - items[i].TopLeftEdge.x + itemSpacingActual;
				contentExtents += diff;
				xAt -= diff;
				items[i].Index = i;
			}
			if(!spacingAtEnds)
				contentExtents -= itemSpacingActual;
		}
	}

	/// <summary>
	/// Vertical counterpart of PositionHorizontally, stacking items along y and aligning them on x;
	/// items are always placed directly, without easing.
	/// </summary>
	protected void PositionVertically(bool updateExtents, IUIListObject item)
	{
		contentExtents = 0.0F;
		float yAt, diff;
		Vector3 itemPos;

		ItemAlignmentDel alignmentDel = null;
		switch(alignment)
		{
		case ALIGNMENT.CENTER:
			alignmentDel = GetXCentered;
			break;
		case ALIGNMENT.LEFT_TOP:
			alignmentDel = GetXAlignLeft;
			break;
		case ALIGNMENT.RIGHT_BOTTOM:
			alignmentDel = GetXAlignRight;
			break;
		default:
			alignmentDel = GetXCentered;
			break;
		}

		if(direction == DIRECTION.LEFT_TO_RIGHT)
		{
			// Starts at the top of the view and moves downward, so the first item sits at the top.
			yAt = viewableAreaActual.y * 0.5F - (spacingAtEnds ? itemSpacingActual : 0.0F) - extraEndSpacingActual;

			for(int i = 0; i < items.Count; ++i)
			{
				// In this branch every item's edges and collider are refreshed, not only the
				// passed item's.
				if(updateExtents)
				{
					items[i].FindOuterEdges();
					items[i].UpdateCollider();
				}

				// Subtracting the item's top edge puts that edge on yAt.
				itemPos = new Vector3(alignmentDel(items[i]), yAt - items[i].TopLeftEdge.y, 0.0F);
				items[i].transform.localPosition = itemPos;

				diff = items[i].TopLeftEdge.y - items[i].BottomRightEdge.y + itemSpacingActual;
				contentExtents += diff;
				yAt -= diff;
				items[i].Index = i;
			}
			if(!spacingAtEnds)
				contentExtents -= itemSpacingActual;
		}
		else
		{
			// Starts at the bottom of the view, aligns each item's bottom edge on yAt and stacks
			// upward, refreshing only the passed item.
			yAt = viewableAreaActual.y * -0.5F + (spacingAtEnds ? itemSpacingActual : 0.0F) + extraEndSpacingActual;

			if(updateExtents)
			{
				item.FindOuterEdges();
				item.UpdateCollider();
			}

			for(int i = 0; i < items.Count; ++i)
			{
				itemPos = new Vector3(alignmentDel(items[i]), yAt - items[i].BottomRightEdge.y, 0.0F);
				items[i].transform.localPosition = itemPos;

				diff = items[i].TopLeftEdge.y - items[i].BottomRightEdge.y + itemSpacingActual;
				contentExtents += diff;
				yAt += diff;
				items[i].Index = i;
			}
			if(!spacingAtEnds)
				contentExtents -= itemSpacingActual;
		}
	}

	/// <summary>
	/// Finds the run of items that overlaps the viewable area, shows it, hides previously visible
	/// items that fell outside the run, then swaps the visible and temporary lists.
	/// </summary>
	public override void ClipItems()
	{
		// Nothing happens without a mover, with an empty list, with clipping off, or while the
		// object is inactive, so visibleItems stays as it was.
		if(mover == null || items.Count < 1 || !clipContents || !gameObject.activeInHierarchy)
			return;

		IUIListObject firstVisItem = null, lastVisItem = null;

		if(orientation == ORIENTATION.HORIZONTAL)
		{
			float moverPos = mover.transform.localPosition.x, itemPos;
			// The view edges are expressed in content space by removing the mover's offset.
			float minEdgeX = viewableAreaActual.x * -0.5F - moverPos;
			float maxEdgeX = viewableAreaActual.x * 0.5F - moverPos;
			// The scroll position gives a starting guess; for example, 11 items at scrollPos 0.5
			// give (int)(10 * 0.5) = 5, and the search walks from there.
			int index = (int)((items.Count - 1) * Mathf.Clamp01(scrollPos));

			if(direction == DIRECTION.LEFT_TO_RIGHT)
			{
				itemPos = items[index].transform.localPosition.x;

				// If the guessed item reaches into or past the left edge, the search walks back to
				// the last item that ends before that edge; the item after it is the first visible
				// one, or item 0 if the walk reaches -1.
				if(items[index].BottomRightEdge.x + itemPos >= minEdgeX)
				{
					--index;
					for(; index > -1; --index)
					{
						itemPos = items[index].transform.localPosition.x;

						if(items[index].BottomRightEdge.x + itemPos < minEdgeX)
							break;
					}
					firstVisItem = items[index + 1];
				}
				else
				{
					// Otherwise the search walks forward; if no item reaches the left edge,
					// firstVisItem stays null and the method returns below.
					for(; index < items.Count; ++index)
					{
						itemPos = items[index].transform.localPosition.x;

						if(items[index].BottomRightEdge.x + itemPos >= minEdgeX)
						{
							firstVisItem = items[index];
							break;
						}
					}
				}

				if(firstVisItem != null)
				{
					// The first visible item may straddle the edge, so it gets the clipping
					// rectangle rather than being marked unclipped.
					tempVisItems.Add(firstVisItem);
					if(!firstVisItem.gameObject.activeInHierarchy)
						firstVisItem.gameObject.SetActive(true);
					firstVisItem.Hide(false);
					firstVisItem.ClippingRect = clientClippingRect;
					itemPos = firstVisItem.transform.localPosition.x;

					// If the first item already reaches the far edge it is the only visible one.
					if(firstVisItem.BottomRightEdge.x + itemPos < maxEdgeX)
					{
						index = firstVisItem.Index + 1;
						for(; index < items.Count; ++index)
						{
							itemPos = items[index].transform.localPosition.x;

							// The first item that reaches the far edge is partly outside, so it is
							// clipped and ends the run; items before it lie fully inside and are
							// marked unclipped.
							if(items[index].BottomRightEdge.x + itemPos >= maxEdgeX)
							{
								if(!items[index].gameObject.activeInHierarchy)
									items[index].gameObject.SetActive(true);
								items[index].Hide(false);
								items[index].ClippingRect = clientClippingRect;
								tempVisItems.Add(items[index]);
								break;
							}

							if(!items[index].gameObject.activeInHierarchy)
								items[index].gameObject.SetActive(true);
							items[index].Hide(false);
							items[index].Clipped = false;
							tempVisItems.Add(items[index]);
						}
					}
				}
			}
			else
			{
				// Right-to-left uses left edges and searches from the right side of the view
				// toward the left.
				itemPos = items[index].transform.localPosition.x;

				if(items[index].TopLeftEdge.x + itemPos <= maxEdgeX)
				{
					--index;
					for(; index > -1; --index)
					{
						itemPos = items[index].transform.localPosition.x;

						if(items[index].TopLeftEdge.x + itemPos > maxEdgeX)
							break;
					}
					firstVisItem = items[index + 1];
				}
				else
				{
					for(; index < items.Count; ++index)
					{
						itemPos = items[index].transform.localPosition.x;

						if(items[index].TopLeftEdge.x + itemPos <= maxEdgeX)
						{
							firstVisItem = items[index];
							break;
						}
					}
				}

				if(firstVisItem != null)
				{
					tempVisItems.Add(firstVisItem);
					if(!firstVisItem.gameObject.activeInHierarchy)
						firstVisItem.gameObject.SetActive(true);
					firstVisItem.Hide(false);
					firstVisItem.ClippingRect = clientClippingRect;
					itemPos = firstVisItem.transform.localPosition.x;

					if(firstVisItem.TopLeftEdge.x + itemPos > minEdgeX)
					{
						index = firstVisItem.Index + 1;
						for(; index < items.Count; ++index)
						{
							itemPos = items[index].transform.localPosition.x;

							if(items[index].TopLeftEdge.x + itemPos <= minEdgeX)
							{
								if(!items[index].gameObject.activeInHierarchy)
									items[index].gameObject.SetActive(true);
								items[index].Hide(false);
								items[index].ClippingRect = clientClippingRect;
								tempVisItems.Add(items[index]);
								break;
							}

							if(!items[index].gameObject.activeInHierarchy)
								items[index].gameObject.SetActive(true);
							items[index].Hide(false);
							items[index].Clipped = false;
							tempVisItems.Add(items[index]);
						}
					}
				}
			}
		}
		else
		{
			// Vertical lists apply the same search on y, where the top edge of the view is the
			// larger value.
			float moverPos = mover.transform.localPosition.y, itemPos;
			float maxEdgeY = viewableAreaActual.y * 0.5F - moverPos;
			float minEdgeY = viewableAreaActual.y * -0.5F - moverPos;
			int index = (int)((items.Count - 1) * Mathf.Clamp01(scrollPos));

			if(direction == DIRECTION.LEFT_TO_RIGHT)
			{
				itemPos = items[index].transform.localPosition.y;

				// Top-to-bottom order: an item whose bottom edge is at or below the top of the
				// view is visible or lies further down.
				if(items[index].BottomRightEdge.y + itemPos <= maxEdgeY)
				{
					--index;
					for(; index > -1; --index)
					{
						itemPos = items[index].transform.localPosition.y;

						if(items[index].BottomRightEdge.y + itemPos > maxEdgeY)
							break;
					}
					firstVisItem = items[index + 1];
				}
				else
				{
					for(; index < items.Count; ++index)
					{
						itemPos = items[index].transform.localPosition.y;

						if(items[index].BottomRightEdge.y + itemPos <= maxEdgeY)
						{
							firstVisItem = items[index];
							break;
						}
					}
				}

				if(firstVisItem != null)
				{
					tempVisItems.Add(firstVisItem);
					if(!firstVisItem.gameObject.activeInHierarchy)
						firstVisItem.gameObject.SetActive(true);
					firstVisItem.Hide(false);
					firstVisItem.ClippingRect = clientClippingRect;
					itemPos = firstVisItem.transform.localPosition.y;

					if(firstVisItem.BottomRightEdge.y + itemPos > minEdgeY)
					{
						index = firstVisItem.Index + 1;
						for(; index < items.Count; ++index)
						{
							itemPos = items[index].transform.localPosition.y;

							if(items[index].BottomRightEdge.y + itemPos <= minEdgeY)
							{
								if(!items[index].gameObject.activeInHierarchy)
									items[index].gameObject.SetActive(true);
								items[index].Hide(false);
								items[index].ClippingRect = clientClippingRect;
								tempVisItems.Add(items[index]);
								break;
							}

							if(!items[index].gameObject.activeInHierarchy)
								items[index].gameObject.SetActive(true);
							items[index].Hide(false);
							items[index].Clipped = false;
							tempVisItems.Add(items[index]);
						}
					}
				}
			}
			else
			{
				// Bottom-to-top order compares top edges against the bottom of the view.
				itemPos = items[index].transform.localPosition.y;

				if(items[index].TopLeftEdge.y + itemPos >= minEdgeY)
				{
					--index;
					for(; index > -1; --index)
					{
						itemPos = items[index].transform.localPosition.y;

						if(items[index].TopLeftEdge.y + itemPos < minEdgeY)
							break;
					}
					firstVisItem = items[index + 1];
				}
				else
				{
					for(; index < items.Count; ++index)
					{
						itemPos = items[index].transform.localPosition.y;

						if(items[index].TopLeftEdge.y + itemPos >= minEdgeY)
						{
							firstVisItem = items[index];
							break;
						}
					}
				}

				if(firstVisItem != null)
				{
					tempVisItems.Add(firstVisItem);
					if(!firstVisItem.gameObject.activeInHierarchy)
						firstVisItem.gameObject.SetActive(true);
					firstVisItem.Hide(false);
					firstVisItem.ClippingRect = clientClippingRect;
					itemPos = firstVisItem.transform.localPosition.y;

					if(firstVisItem.TopLeftEdge.y + itemPos < maxEdgeY)
					{
						index = firstVisItem.Index + 1;
						for(; index < items.Count; ++index)
						{
							itemPos = items[index].transform.localPosition.y;

							if(items[index].TopLeftEdge.y + itemPos >= maxEdgeY)
							{
								if(!items[index].gameObject.activeInHierarchy)
									items[index].gameObject.SetActive(true);
								items[index].Hide(false);
								items[index].ClippingRect = clientClippingRect;
								tempVisItems.Add(items[index]);
								break;
							}

							if(!items[index].gameObject.activeInHierarchy)
								items[index].gameObject.SetActive(true);
							items[index].Hide(false);
							items[index].Clipped = false;
							tempVisItems.Add(items[index]);
						}
					}
				}
			}
		}

		// With no visible item the previous visibleItems list is left untouched.
		if(firstVisItem == null)
			return;

		// Items were added in ascending index order, so the last entry is the last visible item.
		lastVisItem = tempVisItems[tempVisItems.Count - 1];

		if(visibleItems.Count > 0)
		{
			// When the old and new runs do not overlap, every previously visible item is hidden.
			if(visibleItems[0].Index > lastVisItem.Index || visibleItems[visibleItems.Count - 1].Index < firstVisItem.Index)
			{
				for(int i = 0; i < visibleItems.Count; ++i)
				{
					visibleItems[i].Hide(true);
					if(!visibleItems[i].Managed && deactivateOnScroll)
						DisableAndStopAnim(visibleItems[i]);
				}
			}
			else
			{
				// Otherwise only the items outside the new run are hidden, trimming from each end;
				// both loops stop at the first item still in range, which relies on visibleItems
				// being in index order.
				for(int i = 0; i < visibleItems.Count; ++i)
				{
					if(visibleItems[i].Index < firstVisItem.Index)
					{
						visibleItems[i].Hide(true);
						if(!visibleItems[i].Managed && deactivateOnScroll)
							DisableAndStopAnim(visibleItems[i]);
					}
					else
						break;
				}
				for(int i = visibleItems.Count - 1; i > -1; --i)
				{
					if(visibleItems[i].Index > lastVisItem.Index)
					{
						visibleItems[i].Hide(true);
						if(!visibleItems[i].Managed && deactivateOnScroll)
							DisableAndStopAnim(visibleItems[i]);
					}
					else
						break;
				}
			}
		}

		// Swapping the two lists reuses their storage; after the swap tempVisItems holds the old
		// visible list and is cleared for the next call.
		List<IUIListObject> tempList = visibleItems;
		visibleItems = tempVisItems;
		tempVisItems = tempList;
		tempVisItems.Clear();
	}

	/// <summary>
	/// Stops animations on the item and on each UIStateToggleBtn beneath it before deactivating the
	/// item's game object.
	/// </summary>
	private void DisableAndStopAnim(IUIListObject item)
	{
		// The animations are stopped only when an animator instance exists; the item is
		// deactivated in either case.
		if(EZAnimator.Exists())
		{
			EZAnimator.instance.Stop(item.gameObject, true);
			UIStateToggleBtn[] btns = item.gameObject.GetComponentsInChildren<UIStateToggleBtn>();
			foreach(UIStateToggleBtn btn in btns)
				EZAnimator.instance.Stop(btn.gameObject, true);
		}
		item.gameObject.SetActive(false);
	}
}
