/*
 * Builds a scrollable menu with one instantiated row per objective, and keeps each row's colors,
 * toggle states and texts in step with completion and the current language. Start fills the list
 * in one batch and then runs Load. SmoothBringIn swaps panels, shows the list, reloads it and
 * starts a per-frame coroutine that repositions rows while one expands or collapses. Tapping a
 * row's icon flips its toggles between Opened and Closed, and records the row in _animatingObject
 * and _scrollTo. Transition-end and scroll-end callbacks then reposition or scroll the list and
 * clear those fields, and Back resets every opened row before switching to the stored back state.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Menu panel listing every objective from GalvoTix.Objectives as an expandable row; rows are keyed
/// by objective name, so names must be unique or FindChild lookups hit the first match.
/// </summary>
public class ObjectivesPanel : BasePanel
{
	/// <summary>
	/// Set by a row tap. ListAnimationUpdate clears it once _animatingObject is null, and until
	/// then further row taps are ignored.
	/// </summary>
	protected bool _animating;
	protected BatchInsertUIScrollList scrollList;
	public GameObject itemPrefab;
	/// <summary>
	/// State that ResetTogglesAndBack assigns to CurrentState; captured in SmoothBringInRoutine.
	/// </summary>
	protected GalvoTix.States _backAddress;
	/// <summary>
	/// Row just opened. UpdateScrollistExtents scrolls to it once and nulls it, and while it is
	/// set, row taps are ignored.
	/// </summary>
	protected UIListItemContainer _scrollTo;
	protected Transform _scrollTransform;
	/// <summary>
	/// Row currently expanding or collapsing. ScrollToItemEnd or DelayedStopAnim null it after a
	/// final reposition.
	/// </summary>
	protected IUIListObject _animatingObject;
	protected Transform _listCamera;
	
	/// <summary>
	/// True means the next bring-in captures a fresh back address. A capture from a
	/// non-InitialLoading state sets it false, so re-entries keep the first address until Back sets
	/// it true again; coming from InitialLoading leaves it true and targets MainMenu.
	/// </summary>
	protected bool _isReturned = true;
	/// <summary>
	/// Rows currently opened, so Back can close them all; OnPressDelegate adds a row on open and
	/// removes it on close.
	/// </summary>
	protected List<GameObject> _toToggle = new List<GameObject>();
	
	protected override void OnAwake()
	{
		// The back button shares OnPressDelegate with the row icons, which dispatches on the hit
		// transform's name.
		_transform.FindChild("Group/Button Back").GetComponent<UIButton>().AddInputDelegate(OnPressDelegate);
		_listCamera = _transform.FindChild("List Camera");
		scrollList = _transform.FindChild("Group/UIList").GetComponent<BatchInsertUIScrollList>();
		scrollList.AddScrollToItemEnd(ScrollToItemEnd);
		_scrollTransform = scrollList.transform;
	}
	
	protected virtual void Start()
	{
		PopulateList();
		Load(true);
	}
	
	protected virtual void PopulateList()
	{
		// Rows come from every list in the objectives dictionary in enumeration order, and each is
		// named after its objective, which Load relies on for lookups.
		scrollList.BeginBatch();
		
		var objectives = GalvoTix.Objectives.Objectives;
		
		foreach (var kvp in objectives)
		{
			for (int i = 0; i < kvp.Value.Count; i++)
				AddItemToList(kvp.Value[i]);
		}
		
		scrollList.EndBatch();
	}
	
	protected virtual void OnEnable()
	{
		// Subscribed here and removed in OnDisable, so only an enabled panel reacts to the back
		// input.
		GalvoTix.Input.OnBackButtonPressed += OnBackButtonPressed;
		
		if (!GalvoTix.instance.IsLoading)
		{
		}
	}
	
	void OnDisable()
	{
		GalvoTix.Input.OnBackButtonPressed -= OnBackButtonPressed;
		// Stops the endless ListAnimationUpdate loop; this works by name because it is started
		// with its string name.
		StopCoroutine("ListAnimationUpdate");
	}
	
	public void SmoothDismiss(int panelKey)
	{
		StartCoroutine(SmoothDismissRoutine(panelKey));
	}
	
	IEnumerator SmoothDismissRoutine(int panelKey)
	{
		// Input stays locked from hiding the list until the target panel has been brought in.
		GalvoTix.Input.LockInput();
		scrollList.gameObject.SetActive(false);
		
		System.GC.Collect();
		yield return new WaitForEndOfFrame();
		GetComponent<UIPanel>().Dismiss();
		GalvoTix.GUI.PanelManager.BringIn(panelKey, UIPanelManager.MENU_DIRECTION.Forwards);
		GalvoTix.Input.UnlockInput(false);
	}
	
	public void SmoothBringIn()
	{
		StartCoroutine(SmoothBringInRoutine());
	}
	
	IEnumerator SmoothBringInRoutine()
	{
		GalvoTix.Input.LockInput();
		
		yield return new WaitForEndOfFrame();
		
		// The list camera is enabled for the single frame between these two end-of-frame waits.
		_listCamera.camera.enabled = true;
		
		yield return new WaitForEndOfFrame();
		
		_listCamera.camera.enabled = false;
		
		PlayTransitionSound();
		
		if (_isReturned)
		{
			if (GalvoTix.instance.PreviousState == GalvoTix.States.InitialLoading)
				_backAddress = GalvoTix.States.MainMenu;
			else
			{
				_isReturned = false;
				_backAddress = GalvoTix.instance.PreviousState;
			}
		}
		
		if(scrollList.gameObject.activeSelf) {	
			scrollList.gameObject.SetActive( false );
		}
		
		System.GC.Collect();
		yield return new WaitForEndOfFrame();
		// The current panel is dismissed before this panel is brought in.
		GalvoTix.GUI.PanelManager.Dismiss(UIPanelManager.MENU_DIRECTION.Forwards);
		
		UIPanel panel = GetComponent<UIPanel>();
		panel.BringIn();
		
		// The list is shown only after this panel's transition finishes.
		while (panel.IsTransitioning) 
		{
			yield return null;
		}
		
		scrollList.gameObject.SetActive( true );
		
		if (_listCamera)
		{
			_listCamera.camera.enabled = true;
			_listCamera.camera.orthographicSize = 4.75f;
		}
		
		Transform[] listTransforms = scrollList.transform.GetComponentsInChildren<Transform>();

		for (int i = 0; i < listTransforms.Length; i++)		
		{
			// Every transform under the list, including its root, is put on layer 21.
			listTransforms[i].gameObject.layer = 21;
		}
		
		if (scrollList)
		{
			if (!scrollList.gameObject.activeSelf)
				scrollList.gameObject.SetActive(true);
			
			Load( RefreshLanguage );
		}
		
		// Started by name so OnDisable can stop it.
		StartCoroutine("ListAnimationUpdate");
		
		GalvoTix.Input.UnlockInput(false);
	}
	
	/// <summary>
	/// Finds each row by objective name. A completed objective gets alpha 1 and ClosedEnabled;
	/// otherwise alpha 0.5 and Closed, which also collapses the icon toggle.
	/// </summary>
	protected override void Load(bool refreshLanguage)
	{
		Color color;
		string name;
		var objectives = GalvoTix.Objectives.Objectives;
		
		foreach (var kvp in objectives)
		{
			for (int i = 0; i < kvp.Value.Count; i++)
			{
				var objective = kvp.Value[i];
				name = objective.Name;
				
				if (objective.isCompleted)
				{
					color = new Color(1f, 1f, 1f, 1f);
					_scrollTransform.FindChild(string.Format("Mover/{0}/Container/Icon Background", name)).GetComponent<UIStateToggleBtn>().SetToggleState("ClosedEnabled");
				}
				else
				{
					color = new Color(1f, 1f, 1f, .5f);
					_scrollTransform.FindChild(string.Format("Mover/{0}/Container/Icon Background", name)).GetComponent<UIStateToggleBtn>().SetToggleState("Closed");
				}
				
				_scrollTransform.FindChild(string.Format("Mover/{0}/Container/Title/control_text", name)).GetComponent<SpriteText>().SetColor(color);
				_scrollTransform.FindChild(string.Format("Mover/{0}/Container/Icon Background/Icon", name)).GetComponent<UIButton>().SetColor(color);
				
				if (refreshLanguage)
				{
					_scrollTransform.FindChild (string.Format ("Mover/{0}/Container/Title", name)).GetComponent<UIStateToggleBtn> ().Text = GalvoTix.Language.GetTranslation (objective, false);
					_scrollTransform.FindChild (string.Format ("Mover/{0}/Container/Description", name)).GetComponent<UIStateToggleBtn> ().Text = GalvoTix.Language.GetTranslation (objective, true);
					// Prize text is prefixed with a color tag and grouped with N0, so a prize of
					// 2500 shows as 2,500 under an en-US culture.
					_scrollTransform.FindChild (string.Format ("Mover/{0}/Container/Prize", name)).GetComponent<UIStateToggleBtn> ().Text = string.Format ("[#ffd800]{0:N0}", objective.Prize);
				}
			}
		}
			
		if (refreshLanguage)
		{
			// Records which language the texts now match.
			_lastLoadedLanguage = GalvoTix.Language.CurrentLanguage;
			_transform.FindChild("Group/Button Back").GetComponent<UIButton>().Text = GalvoTix.Language.GetTranslation("back");
			_transform.FindChild("Group/Title").GetComponent<DynamicFontSizeSpriteText>().Text = GalvoTix.Language.GetTranslation("objectives");
		}
	}
	
	protected virtual void AddItemToList(ObjectivesManager.Objective objective)
	{
		Transform trans = ((GameObject)Instantiate(itemPrefab)).transform;
		trans.name = objective.Name;

		// Only the first transition in each listed index gets a callback. Icon transitions 2 and 3
		// drive the scroll to an opened row, while Prize transition 1 and Title transition 0
		// schedule DelayedStopAnim.
		UIStateToggleBtn b = trans.FindChild("Container/Icon Background").GetComponent<UIStateToggleBtn>();
		b.SetInputDelegate(OnPressDelegate);
		b.GetTransitions(2).list[0].AddTransitionEndDelegate(UpdateScrollistExtents);
		b.GetTransitions(3).list[0].AddTransitionEndDelegate(UpdateScrollistExtents);
		
		UIStateToggleBtn btn;
		
		btn = trans.FindChild("Container/Description").GetComponent<UIStateToggleBtn>();
		btn.GetTransitions(0).list[0].AddTransitionEndDelegate(DescriptionTransitionEnd);
		
		btn = trans.FindChild("Container/Prize").GetComponent<UIStateToggleBtn>();
		btn.GetTransitions(0).list[0].AddTransitionEndDelegate(PrizeTransitionEnd);
		btn.GetTransitions(1).list[0].AddTransitionEndDelegate(RepositionItemsOnTransitionEnd);
		
		btn = trans.FindChild("Container/Title").GetComponent<UIStateToggleBtn>();
		btn.GetTransitions(0).list[0].AddTransitionEndDelegate(RepositionItemsOnTransitionEnd);
		
		// Added while scrollList is batching when called from PopulateList.
		scrollList.AddItem(trans.gameObject);
	}
	
	protected void UpdateScrollistExtents(EZTransition transition)
	{
		// Acts only after an open, since only opening sets _scrollTo. The list is repositioned
		// first so the scroll targets the row's new extents, and clearing _scrollTo keeps later
		// transition ends from scrolling again.
		if (_scrollTo)
		{
			scrollList.RepositionItemsLight(true, false);
			
			if (_scrollTo)
			{
				scrollList.ScrollToItem(_scrollTo, 1f, EZAnimation.EASING_TYPE.ExponentialOut);
				_scrollTo = null;
			}
		}
	}
	
	private void ScrollToItemEnd()
	{	
		// When a scroll completes, a final reposition around the animating row is done and the row
		// is released. ListAnimationUpdate then sees null and finishes the animation.
		if (_animatingObject != null)
		{
			scrollList.RepositionItemsLight(_animatingObject, true, false);
			_animatingObject = null;
		}
	}
	
	protected void DescriptionTransitionEnd(EZTransition transition)
	{
		// Collapses the description to zero scale at its parent's origin.
		transition.MainSubject.transform.localScale = Vector3.zero;
		transition.MainSubject.transform.localPosition = Vector3.zero;
		
		// Pulls an overshot list back into range over one second; for example, a position of 1.3
		// scrolls to 1.
		if (scrollList.ScrollPosition < 0f)
		{
			scrollList.ScrollListTo(0f, 1f, EZAnimation.EASING_TYPE.ExponentialOut);
		}
		else if (scrollList.ScrollPosition > 1f)
		{
			scrollList.ScrollListTo(1f, 1f, EZAnimation.EASING_TYPE.ExponentialOut);
		}
	}
	
	protected void RepositionItemsOnTransitionEnd(EZTransition transition)
	{
		StartCoroutine("DelayedStopAnim");
	}
	
	protected void PrizeTransitionEnd(EZTransition transition)
	{
		transition.MainSubject.transform.localPosition = new Vector3(2.51f, -.1225297f, .001f);
	}
	
	IEnumerator DelayedStopAnim()
	{
		// Waits 0.1 s after a Prize or Title transition ends before the final reposition, unless
		// ScrollToItemEnd already released the row.
		yield return new WaitForSeconds(.1f);
		
		if (_animatingObject != null)
		{
			scrollList.RepositionItemsLight(_animatingObject, false, false);
			_animatingObject = null;
		}
	}
	
	IEnumerator ListAnimationUpdate()
	{		
		// Runs every frame while enabled. While a row animates, the list is repositioned around
		// it; once the row is released, one full reposition is done and _animating drops, which
		// re-allows taps.
		while (true)
		{		
			if (_animating)
			{				
				if (_animatingObject == null)
				{
					_animating = false;
					scrollList.RepositionItemsLight(false, false);
				}
				else
				{
					scrollList.RepositionItemsLight(_animatingObject, false, false);
				}
			}
			
			yield return null;
		}
	}
	
	protected virtual IEnumerator ResetTogglesAndBack()
	{
		for (int i = 0; i < _toToggle.Count; i++)
		{
			// Each opened row is reactivated, every toggle is set to state 0 and every transition
			// is stopped, so rows snap closed instead of animating.
			_toToggle[i].SetActive(true);
			UIStateToggleBtn[] buttons = _toToggle[i].GetComponentsInChildren<UIStateToggleBtn>();
			
			for (int g = 0; g < buttons.Length; g++)
			{
				buttons[g].SetToggleState(0);
				EZTransitionList[] transitionListCache = buttons[g].transitions;
				EZTransition[] transitionCache;
				
				for (int j = 0; j < transitionListCache.Length; j++)
				{
					transitionCache = transitionListCache[j].list;
				
					for (int k = 0; k < transitionCache.Length; k++)
					{
						transitionCache[k].StopSafe(true);
					}
				}
			}
		}
		
		scrollList.RepositionItems();
		
		yield return new WaitForEndOfFrame();
		// After a full reposition and a frame end, the list returns to the top before the state
		// change.
		scrollList.ScrollListTo(0f);
		_toToggle.Clear();
		_isReturned = true;
		GalvoTix.instance.CurrentState = _backAddress;
	}
	
	protected override void OnBackButtonPressed()
	{
		if (_listCamera)
		{
			_listCamera.camera.enabled = false;
		}
		
		// Restores the pause button only when the panel was reached from the paused state.
		if (GalvoTix.instance.PreviousState == GalvoTix.States.Paused)
		{
			GalvoTix.GUI.InGameHud.ChangePauseButtonState(InGameHud.PauseButtonState.Show);
		}
		
		_transform.FindChild("Group/Button Back").GetComponent<UIButton>().SetControlState(UIButton.CONTROL_STATE.NORMAL);
		StartCoroutine(ResetTogglesAndBack());
	}
	
	protected virtual void OnPressDelegate(ref POINTER_INFO ptr)
	{
		if (ptr.evt == POINTER_INFO.INPUT_EVENT.TAP)
		{
			switch (ptr.hitInfo.transform.name)
			{
				case "Button Back":
					OnBackButtonPressed();
					break;
				case "Icon Background":	
					// Ignores taps while a row animates or an open is waiting to scroll.
					if (_animatingObject != null || _scrollTo |_animating) return;
					
					UIStateToggleBtn toggle = ptr.hitInfo.transform.GetComponent<UIStateToggleBtn>();
					// The icon sits at Container/Icon Background, so two parents up is the row
					// root holding the UIListItemContainer.
					Transform objectContainer = toggle.transform.parent.parent;
					_animatingObject = objectContainer.GetComponent<UIListItemContainer>();
					_animating = true;
					
					// The Enabled suffix set by Load for completed objectives is carried over, so
					// OpenedEnabled becomes ClosedEnabled and Opened becomes Closed.
					if (toggle.StateName.Contains("Opened"))
					{
						if (toggle.StateName.Contains("Enabled"))
						{
							toggle.SetToggleState("ClosedEnabled");
						}
						else
						{
							toggle.SetToggleState("Closed");
						}
						
						objectContainer.FindChild("Container/Description").GetComponent<UIStateToggleBtn>().SetToggleState("Closed");
						objectContainer.FindChild("Container/Prize").GetComponent<UIStateToggleBtn>().SetToggleState("Closed");
						objectContainer.FindChild("Container/Title").GetComponent<UIStateToggleBtn>().SetToggleState("Closed");
						toggle.transform.FindChild("Padding").GetComponent<UIStateToggleBtn>().SetToggleState("Closed");
						_toToggle.Remove(objectContainer.gameObject);
					}
					else
					{
						if (toggle.StateName.Contains("Enabled"))
						{
							toggle.SetToggleState("OpenedEnabled");
						}
						else
						{
							toggle.SetToggleState("Opened");
						}
						
						objectContainer.FindChild("Container/Description").GetComponent<UIStateToggleBtn>().SetToggleState("Opened");
						objectContainer.FindChild("Container/Prize").GetComponent<UIStateToggleBtn>().SetToggleState("Opened");
						objectContainer.FindChild("Container/Title").GetComponent<UIStateToggleBtn>().SetToggleState("Opened");
						toggle.transform.FindChild("Padding").GetComponent<UIStateToggleBtn>().SetToggleState("Opened");
						// Only opening sets _scrollTo, so only an opened row is scrolled into
						// view.
						_scrollTo = objectContainer.GetComponent<UIListItemContainer>();
						
						if (!_toToggle.Contains(objectContainer.gameObject))
							_toToggle.Add(objectContainer.gameObject);
					}
					break;
			}
		}
	}
}
