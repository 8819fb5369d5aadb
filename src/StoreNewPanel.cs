/*
 * Builds and runs a store screen with three tabs: perks with upgrade levels, customization entries
 * that open the preview screen, and resource packs bought through in-app billing plus a social
 * reward. Start fills the horizontal tab list in a fixed order, so indices 0, 1 and 2 mean perks,
 * customization and resources everywhere else. Rows are named after their shop keys so that Load,
 * the Update*Item methods and OnPressDelegate can find them by path or by name. Every tap goes
 * through OnPressDelegate, which either moves between tabs or starts a purchase, login or ad flow
 * whose callbacks subscribe on entry and unsubscribe themselves when done. Leaving runs
 * SaveAndClose, which saves and picks the next game state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class StoreNewPanel : BasePanel
{
	#region Fields
		
	/// <summary>
	/// Start overwrites this with the component found at "Group/Tab List" before any tab is built.
	/// </summary>
	[SerializeField] private BatchInsertUIScrollList tabList;
	/// <summary>
	/// Inner list of the tab being built right now. Each Add*Tab method points it at its new tab,
	/// and the AddSubtitleToList, AddShopItemToList and AddLeveledShopItemToList helpers append to
	/// whatever it holds at the time of the call.
	/// </summary>
	[SerializeField] private BatchInsertUIScrollList tempList;

	[SerializeField] public AudioClip tabSlideSound;
	
	[SerializeField] public GameObject leveledItemPrefab;
	[SerializeField] public GameObject ItemPrefab;
	[SerializeField] public GameObject subtitlePrefab;
	[SerializeField] public GameObject tabPrefab;
	[SerializeField] public GameObject tabDot;
	[SerializeField] public GameObject resourceTab;
	[SerializeField] public GameObject iconPreFab;

	/// <summary>
	/// One dot per tab, created in Start with the same indices as the tab list. ChangeTab opens the
	/// dot at _currentIndex and closes the one at _previousIndex.
	/// </summary>
	private UIStateToggleBtn[] _tabDots;
	private SpriteText _resourceText;
	
	/// <summary>
	/// Written only through BackAddress; SaveAndClose reads it as the state to return to.
	/// </summary>
	private GalvoTix.States _backAddress;

	/// <summary>
	/// Incremented once by each Add*Tab method, so after Start it equals the number of tabs in
	/// tabList.
	/// </summary>
	private int _tabCount;
	private int _currentIndex;
	/// <summary>
	/// -1 means no tab has been left yet, so ChangeTab has no dot to close.
	/// </summary>
	private int _previousIndex = -1;

	/// <summary>
	/// Together with _snapping this gates ShakeList: no shake starts while one is running or within
	/// a second of a tab change.
	/// </summary>
	private bool _shaking;
	private bool _snapping;
	/// <summary>
	/// Starts true and is set again by OnBackButtonPressed. OnEnable takes the previous state as
	/// BackAddress only while this is true, so re-enabling the panel without a back press in
	/// between keeps the earlier address.
	/// </summary>
	private bool _isReturned = true;
	/// <summary>
	/// -1 means unlocked. Any other value is the tab set by LockToTab, which hides the dots and
	/// arrows and makes swipes ignored.
	/// </summary>
	private int _lockedTab = -1;
	/// <summary>
	/// Starts at -1 so the first Update always writes the resource text.
	/// </summary>
	private int _oldResource = -1;

	/// <summary>
	/// Theme pack and tail style as they were on entering the store. SaveAndClose compares the
	/// current values against these to decide what to reload.
	/// </summary>
	private int _initialThemePack;
	private int _initialTailStyle;
	
	#endregion

	#region Properties

	public GalvoTix.States BackAddress
	{
		get
		{
			return _backAddress;
		}
		set
		{
			// InitialLoading is never kept as a return target; it is mapped to MainMenu, so a
			// store opened straight after loading returns to the main menu.
			_backAddress = (value == GalvoTix.States.InitialLoading) ? GalvoTix.States.MainMenu : value;
		}
	}
	
	#endregion

	#region Methods
	
	#region Unity Messages
	
	// Use this for initialization
	void Awake()
	{
		// Start does its child lookups through this cached transform, so it must be set here,
		// before Start runs.
		_transform = transform;
	}

	void OnDisable()
	{
		// Undoes the three subscriptions made in OnEnable, so a disabled panel reacts neither to
		// the back button nor to swipes.
		GalvoTix.Input.OnBackButtonPressed -= OnBackButtonPressed;
		GalvoTix.Input.OnSwipeRight -= OnRightSwipe;
		GalvoTix.Input.OnSwipeLeft -= OnLeftSwipe;
	}
	
	// Use this for initialization
	void Start()
	{
        /*GO BACK*/
		_transform.FindChild("Group/Button Back").GetComponent<UIButton>().AddInputDelegate(OnPressDelegate);

		tabList = _transform.FindChild("Group/Tab List").GetComponent<BatchInsertUIScrollList>();
		
		// The three tabs are added inside one batch. Their order fixes the indices 0, 1 and 2 that
		// Load, GoToTab(2, ...) and the rest of the panel rely on.
		tabList.BeginBatch();

		AddPerkTab();
		AddCustomizationTab();
		AddResourceTab();
		
		tabList.EndBatch();

		// Lays the dots out in a row 0.5 apart. With three tabs the count is odd, so offsetX =
		// -0.5 * floor(1.5) = -0.5 and the dots land at -0.5, 0 and 0.5.
		if (_tabCount > 0)
		{
			_tabDots = new UIStateToggleBtn[_tabCount];

			var tabButtons = transform.FindChild("Group/TabButtons");
			var disstance = 0.5f;
			var offsetX = 0f;
			
			// The even branch is never reached here, because Start always adds exactly three tabs.
			if(_tabCount % 2 == 0)
			{
				offsetX = (-disstance/2f)*Mathf.FloorToInt(_tabCount/2f);
			}
			else
			{
				offsetX = (-disstance)*Mathf.FloorToInt(_tabCount/2f);
			}
			
			for (int i = 0; i < _tabCount; i++)
			{
				var newSelectedDot = ((GameObject)Instantiate(tabDot)).transform;
				// Dots are parented under Group/TabButtons, so localPosition is relative to that
				// container.
				newSelectedDot.parent = tabButtons;
				newSelectedDot.localPosition = new Vector3(offsetX + (i) * disstance, 0f, 0f);

				_tabDots[i] = newSelectedDot.GetComponent<UIStateToggleBtn>();
			}
		}

		// Update writes the resource count into this text.
		_resourceText = transform.FindChild("TopCenter/Resource/control_text").GetComponent<SpriteText>();

		// The plus button, both arrows and the back button share OnPressDelegate, which tells them
		// apart by object name.
		_transform.FindChild("TopCenter/Resource/+ Button").GetComponent<UIButton>().AddInputDelegate(OnPressDelegate);

		_transform.FindChild("Group/TabButtons/Left Arrow").GetComponent<UIButton>().AddInputDelegate(OnPressDelegate);
		_transform.FindChild("Group/TabButtons/Right Arrow").GetComponent<UIButton>().AddInputDelegate(OnPressDelegate);

		// Full load with translated texts, now that all three tabs exist.
		Load(true);
	}

	void Update()
	{
		// Compares against the last written value so the string is rebuilt only when the amount
		// changes. The format pads to six digits, so 2500 shows as ×002500.
		if (_oldResource != GalvoTix.Score.AvaibleTotalResourcesForShow)
		{
			_resourceText.Text = string.Format("×{0:000000}", GalvoTix.Score.AvaibleTotalResourcesForShow);
			_oldResource = GalvoTix.Score.AvaibleTotalResourcesForShow;
		}
	}

	public void LockToTab(int index)
	{
		// Hides every dot and jumps to the tab with zero scroll time. ChangeTab then also hides
		// both arrows, because _lockedTab is no longer -1.
		_lockedTab = index;
		for(int i = 0; i<_tabCount; i++)
		{
			_tabDots[i].gameObject.SetActive(false);
		}
		GoToTab(index, 0);	
	}

	public void Unlock()
	{
		// Only the dots come back here; the arrows reappear at the next ChangeTab.
		_lockedTab = -1;
		for(int i = 0; i<_tabCount; i++)
		{
			_tabDots[i].gameObject.SetActive(true);
		}
	}

	public void GoToTab(int index, float time = 1, bool shakeIfSame = false)
	{
		// With shakeIfSame, a request for the tab already shown only shakes the list; without it
		// the tab is changed even when the index is the same. Example: the plus button calls
		// GoToTab(2, 1f, true), which shakes while already on tab 2 and scrolls there from any
		// other tab.
		if (_currentIndex == index && shakeIfSame)
		{
			StartCoroutine(ShakeList(tabList, 0.01f));
		}
		else
		{
			// All dots are closed here because this method does not update _previousIndex, so
			// ChangeTab alone would not close the old dot.
			for (int i = 0; i < _tabCount; i++)
			{
				_tabDots[i].SetToggleState("Closed");
			}

			_currentIndex = index;
			ChangeTab(time);
		}
	}

	/// <summary>
	/// Started by name in ChangeTab so that StopCoroutine("WaitForSnap") can cancel a running
	/// instance. Each tab change therefore restarts the one-second window in which ShakeList does
	/// nothing.
	/// </summary>
	IEnumerator WaitForSnap()
	{
		_snapping = true;
		yield return new WaitForSeconds(1f);
		_snapping = false;
	}
	
	/// <summary>
	/// Nudges the list past its position by shake, back, the same amount the other way, and back
	/// again, 0.1 s for each step and 0.4 s in all, ending where it began. A call that arrives
	/// while shaking or snapping ends at once without moving anything.
	/// </summary>
	IEnumerator ShakeList(UIScrollListExtended list, float shake)
	{
		if (!_shaking && !_snapping)
		{
			_shaking = true;

			var currentPos = list.ScrollPosition;
			list.ScrollListTo(currentPos + shake, 0.1f, EZAnimation.EASING_TYPE.Linear);
			yield return new WaitForSeconds(0.1f);
			list.ScrollListTo(currentPos, 0.1f, EZAnimation.EASING_TYPE.Linear);
			yield return new WaitForSeconds(0.1f);
			list.ScrollListTo(currentPos - shake, 0.1f, EZAnimation.EASING_TYPE.Linear);
			yield return new WaitForSeconds(0.1f);
			list.ScrollListTo(currentPos, 0.1f, EZAnimation.EASING_TYPE.Linear);
			yield return new WaitForSeconds(0.1f);
			
			_shaking = false;
		}	
	}
	
	void OnEnable()
	{
		// Nothing is subscribed or loaded while the game is still loading.
		if (!GalvoTix.instance.IsLoading)
		{
			GalvoTix.Input.OnBackButtonPressed += OnBackButtonPressed;
			GalvoTix.Input.OnSwipeRight += OnRightSwipe;
			GalvoTix.Input.OnSwipeLeft += OnLeftSwipe;

			PlayTransitionSound();
            
			// Clears a lock left over from an earlier visit, since every entry starts unlocked on
			// tab 0.
			if (_lockedTab > -1)
			{
				Unlock();
			}

			// The capture is skipped when coming back from the preview. That keeps the values from
			// the first entry, so SaveAndClose still sees a theme or tail picked in the preview as
			// a change.
			if (GalvoTix.instance.PreviousState != GalvoTix.States.CustomizationPreview)
			{
				_initialThemePack = (int)GalvoTix.Customize.CurrentThemePack;
				_initialTailStyle = (int)GalvoTix.Customize.TailStyle;
			}

			// Reset so a shake or snap left unfinished by an earlier visit cannot keep ShakeList
			// blocked.
			_snapping = false;
			_shaking = false;

			// RefreshLanguage comes from the base panel; texts are rewritten only when it is true.
			Load(RefreshLanguage);
            // 4 is the depth that every popup path restores; setting it here starts each visit
            // with the list at that depth.
            transform.FindChild("List Camera").camera.depth = 4;

			if (tabList)
			{
				// Jumps to the first tab with no scroll animation on every entry.
				GoToTab(0, 0);
			}

			if (_isReturned)
			{
				_isReturned = false;
				BackAddress = GalvoTix.instance.PreviousState;
			}

			// SaveAndClose hides the tab list on the way out, so it is shown again here.
			if (!tabList.gameObject.activeSelf)
			{
				tabList.gameObject.SetActive(true);
			}
		}
	}

	/// <summary>
	/// A right swipe goes back one tab and a left swipe goes forward one. Both are ignored while a
	/// tab is locked or input is blocked or locked.
	/// </summary>
	void OnRightSwipe(bool isDragging)
	{
		if (_lockedTab == -1 && !GalvoTix.GUI.UiManager.blockInput && !GalvoTix.Input.IsLocked)
		{
			PreviousTab();
		}
	}
	
	void OnLeftSwipe(bool isDragging)
	{
		if (_lockedTab == -1 && !GalvoTix.GUI.UiManager.blockInput && !GalvoTix.Input.IsLocked)
		{
			NextTab();
		}
	}

	void NextTab()
	{		
		// At the last tab the index stays the same and the list shakes instead.
		if (_currentIndex < _tabCount - 1)
		{
			_previousIndex = _currentIndex;
			_currentIndex++;
			ChangeTab(1);
		}
		else
		{
			StartCoroutine(ShakeList(tabList, 0.01f));
		}
	}

	void PreviousTab()
	{
		// At the first tab the index stays at 0 and the list shakes instead.
		if (_currentIndex > 0)
		{
			_previousIndex = _currentIndex;
			_currentIndex--;
			ChangeTab(1);
		}
		else
		{
			StartCoroutine(ShakeList(tabList, 0.01f));
		}
	}
	
	void ChangeTab(float time = 1.0f)
	{
        // Each arrow is shown only when there is a tab in its direction and no tab is locked. With
        // three tabs, the left arrow hides on tab 0 and the right arrow on tab 2.
        transform.FindChild("Group/TabButtons/Left Arrow").gameObject.SetActive((_currentIndex != 0) && (_lockedTab == -1));
		transform.FindChild("Group/TabButtons/Right Arrow").gameObject.SetActive((_currentIndex != _tabCount - 1) && (_lockedTab == -1));

		if (_previousIndex > -1)
		{
			_tabDots[_previousIndex].SetToggleState("Closed");
		}

		// Opens a dot only if the index lies within the dots created in Start.
		if (_tabDots.Length -1 >= _currentIndex)
			_tabDots[_currentIndex].SetToggleState("Opened");

		// time is the scroll duration; the calls from LockToTab and OnEnable pass 0 and jump at
		// once.
		tabList.ScrollToItem(_currentIndex, time);

		StopCoroutine("WaitForSnap");
		StartCoroutine("WaitForSnap");

		GalvoTix.Audio.Play(tabSlideSound, Vector3.zero, false, 128, true);
	}

	/// <summary>
	/// Goes through BackAddress, so InitialLoading is mapped to MainMenu here too.
	/// </summary>
	public void SetReturnAddres(GalvoTix.States returnAddres)
	{
		BackAddress = returnAddres;
	}

	/// <summary>
	/// go is used only for the null check. When that passes, the panel object and every transform
	/// under tabList, including tabs added earlier, are moved to layer 21.
	/// </summary>
	void ChangeLayers(GameObject go)
	{
		if (go)
		{
			gameObject.layer = 21;

			var items = tabList.transform.GetComponentsInChildren<Transform>();
			for (var i = 0; i < items.Length; i++)
			{
				items[i].gameObject.layer = 21;
			}
		}
	}
	#endregion
	
	/// <summary>
	/// Refreshes the three tabs by fixed index. Levels and prices of the perk rows are always
	/// updated, titles and descriptions only when refreshLanguage is true, and the Facebook toggle
	/// always. Row paths use each shop key as the row name, as set when the rows were created.
	/// </summary>
	protected override void Load (bool refreshLanguage)
	{
        transform.FindChild("Group/Title").GetComponent<DynamicFontSizeSpriteText>().Text = GalvoTix.Language.GetTranslation("store");
		
		var item1 = tabList.GetItem(0).transform;
		foreach (var levItem in GalvoTix.Shop.leveledItems)
		{
			item1.transform.FindChild(string.Format("UIList/Mover/{0}/Level Bar", levItem.Key)).GetComponent<StoreItemLevelBar>().Level(levItem.Value.Level);
			
			var price = GalvoTix.Shop.leveledItems[levItem.Key].Price;
			// A price of -1 hides the price label.
			if (price == -1)
			{
				item1.transform.FindChild(string.Format("UIList/Mover/{0}/Icon Part/Price", levItem.Key)).gameObject.SetActive(false);
			}
			else
			{

                // "N0" formats with group separators and no decimals, for example 12500 as 12,500
                // in an English culture.
                item1.transform.FindChild(string.Format("UIList/Mover/{0}/Icon Part/Price", levItem.Key)).GetComponent<UIButton>().Text = price.ToString("N0");
			}

			if (refreshLanguage)
			{
				item1.transform.FindChild(string.Format("UIList/Mover/{0}/Desc Part/Title", levItem.Key)).GetComponent<SpriteText>().Text = GalvoTix.Language.GetTranslation(levItem.Key);

				// Descriptions are keyed by level, and at the maximum the text for MaxLevel-1 is
				// reused. With MaxLevel 5, level 2 reads key+"Desc2" and level 5 reads
				// key+"Desc4".
				if(levItem.Value.Level == levItem.Value.MaxLevel)
                    item1.transform.FindChild(string.Format("UIList/Mover/{0}/Desc Part/Desc", levItem.Key)).GetComponent<SpriteText>().Text = GalvoTix.Language.GetTranslation(levItem.Key + "Desc" + (levItem.Value.MaxLevel-1));
				else
					item1.transform.FindChild(string.Format("UIList/Mover/{0}/Desc Part/Desc", levItem.Key)).GetComponent<SpriteText>().Text = GalvoTix.Language.GetTranslation(levItem.Key + "Desc" + levItem.Value.Level);
			}
		}

		if (refreshLanguage)
		{
            // Recorded only on loads that actually rewrote the texts.
            _lastLoadedLanguage = GalvoTix.Language.CurrentLanguage;
            
            item1.FindChild("Title").GetComponent<UIButton>().Text = GalvoTix.Language.GetTranslation("inGame");

            item1.FindChild("UIList/Mover/perks/Subtitle").GetComponent<UIButton>().Text = GalvoTix.Language.GetTranslation("perks");
		}

		var item2 = tabList.GetItem(1).transform;
		if (refreshLanguage)
		{
			item2.FindChild("UIList/Mover/comet/Desc Part/Title").GetComponent<DynamicFontSizeSpriteText>().Text = GalvoTix.Language.GetTranslation("comet");
			item2.FindChild("UIList/Mover/tail/Desc Part/Title").GetComponent<DynamicFontSizeSpriteText>().Text = GalvoTix.Language.GetTranslation("tail");
			item2.FindChild("UIList/Mover/theme/Desc Part/Title").GetComponent<DynamicFontSizeSpriteText>().Text = GalvoTix.Language.GetTranslation("theme");

			item2.FindChild("UIList/Mover/comet/Desc Part/Desc").GetComponent<SpriteText>().Text = GalvoTix.Language.GetTranslation("customizeCometDesc");
			item2.FindChild("UIList/Mover/tail/Desc Part/Desc").GetComponent<SpriteText>().Text = GalvoTix.Language.GetTranslation("customizeTailDesc");
			item2.FindChild("UIList/Mover/theme/Desc Part/Desc").GetComponent<SpriteText>().Text = GalvoTix.Language.GetTranslation("customizePlanetDesc");
		}

		if (refreshLanguage)
		{
            item2.transform.FindChild("Title").GetComponent<UIButton>().Text = GalvoTix.Language.GetTranslation("customize");
		}

		var item3 = tabList.GetItem(2).transform;
		if (refreshLanguage)
		{
            item3.transform.FindChild("Title").GetComponent<UIButton>().Text = GalvoTix.Language.GetTranslation("resourceMarket");
            item3.transform.FindChild("UIList/Mover/Container/Subtitle").GetComponent<UIButton>().Text = GalvoTix.Language.GetTranslation("freeStuff");
		}
		
        // The reward button shows Active once the page is known locally to be liked, whether or
        // not texts were refreshed.
        item3.transform.FindChild("UIList/Mover/Container/Items/Facebook").GetComponent<UIStateToggleBtn>().SetToggleState(GalvoTix.Social.FacebookHelper.IsPageLikedLocal? "Active" : "Inactive");
	}
	
	/// <summary>
	/// Refreshes every perk row through UpdateLevelableItem, after an ad may have changed levels.
	/// </summary>
	void UpdateAllLevelableItem()
	{
        foreach (var levItem in GalvoTix.Shop.leveledItems)
        {
            UpdateLevelableItem(levItem.Key);
        }
	}
	
	void UpdateLevelableItem(string key)
	{
		// Rows are looked up under the tab at _currentIndex, so this finds the perk rows only
		// while tab 0 is current, as it is when a perk icon is tapped.
		var UIList = tabList.GetItem(_currentIndex).transform.FindChild("UIList").GetComponent<UIScrollListExtended>();
		var levItem = GalvoTix.Shop.leveledItems[key];

		UIList.transform.FindChild(string.Format("Mover/{0}/Level Bar", key)).GetComponent<StoreItemLevelBar>().Level(levItem.Level);
		
		UIList.transform.FindChild(string.Format("Mover/{0}/Desc Part/Title", key)).GetComponent<SpriteText>().Text = GalvoTix.Language.GetTranslation(key);
		
		if (levItem.Level == levItem.MaxLevel)
            UIList.transform.FindChild(string.Format("Mover/{0}/Desc Part/Desc", key)).GetComponent<SpriteText>().Text = GalvoTix.Language.GetTranslation(key + "Desc" + (levItem.MaxLevel-1));
		else
			UIList.transform.FindChild(string.Format("Mover/{0}/Desc Part/Desc", key)).GetComponent<SpriteText>().Text = GalvoTix.Language.GetTranslation(key + "Desc" + levItem.Level);
		
		// Unlike Load, this method always rewrites the title and description as well.
		var price = GalvoTix.Shop.leveledItems[key].Price;
		if (price == -1)
		{
			UIList.transform.FindChild(string.Format("Mover/{0}/Icon Part/Price", key)).gameObject.SetActive(false);
		}
		else
		{
            UIList.transform.FindChild(string.Format("Mover/{0}/Icon Part/Price", key)).GetComponent<UIButton>().Text = price.ToString("N0");
		}
	}

	/// <summary>
	/// A bought customization item has its price hidden. Otherwise its price is shown as plain
	/// digits, without the "N0" grouping used for perks.
	/// </summary>
	void UpdatePermamentItem(string key)
	{
		var UIList = tabList.GetItem(_currentIndex).transform.FindChild("UIList").GetComponent<UIScrollListExtended>();
		var permItem = GalvoTix.Shop.customizationItems[key];

        if (!permItem.isBought)
        {
			UIList.transform.FindChild(string.Format("Mover/{0}/Icon Part/Price", key)).GetComponent<UIButton>().Text = GalvoTix.Shop.customizationItems[key].Price.ToString();
        }
        else
        {
			UIList.transform.FindChild(string.Format("Mover/{0}/Icon Part/Price", key)).gameObject.SetActive(false);
        }
    }

	/// <summary>
	/// Each Add*Tab method counts itself in _tabCount and builds a tab from tabPrefab. It fills the
	/// tab's inner list through tempList between BeginBatch and EndBatch, and only then adds the
	/// whole tab to tabList.
	/// </summary>
	void AddPerkTab()
    {
        _tabCount++;
        GameObject perkTab = Instantiate(tabPrefab) as GameObject;
        tempList = perkTab.transform.FindChild("UIList").GetComponent<BatchInsertUIScrollList>();

        tempList.BeginBatch();

        // A subtitle row named "perks" comes first; Load finds it at
        // "UIList/Mover/perks/Subtitle".
        AddSubtitleToList("perks");

        // One row per leveled item, in the shop dictionary's enumeration order.
        foreach (var item in GalvoTix.Shop.leveledItems)
        {
            AddLeveledShopItemToList(item.Key);
        }
        
        tempList.EndBatch();

        tabList.AddItem(perkTab);
        ChangeLayers(perkTab.gameObject);
    }

	void AddCustomizationTab()
    {
        _tabCount++;
        GameObject customizeTab = Instantiate(tabPrefab) as GameObject;
        tempList = customizeTab.transform.FindChild("UIList").GetComponent<BatchInsertUIScrollList>();
		tempList.deactivateOnScroll = false;
        
        tempList.BeginBatch();

        AddShopItemToList("comet");
        AddShopItemToList("tail");
        AddShopItemToList("theme");

		// Indices 0 to 2 are the comet, tail and theme rows just added, in that order; all three
		// have their price hidden.
		tempList.GetItem(0).transform.FindChild("Icon Part/Price").gameObject.SetActive(false);
		tempList.GetItem(1).transform.FindChild("Icon Part/Price").gameObject.SetActive(false);
		tempList.GetItem(2).transform.FindChild("Icon Part/Price").gameObject.SetActive(false);

		tempList.EndBatch();

        tabList.AddItem(customizeTab);
        ChangeLayers(customizeTab.gameObject);
	}
    
    void AddResourceTab()
    {
        _tabCount++;
        GameObject resourceTab = Instantiate(tabPrefab) as GameObject;
        tempList = resourceTab.transform.FindChild("UIList").GetComponent<BatchInsertUIScrollList>();

        tempList.BeginBatch();

		// Naming this "Container" matches the paths Load uses on tab 2.
		GameObject tab3 = (GameObject)Instantiate(this.resourceTab);
        tempList.AddItem(tab3);
        tab3.transform.name = "Container";

		// The four packs and the two social buttons send taps to OnPressDelegate, which matches
		// them by these object names.
		tab3.transform.FindChild("Items/Item 1").GetComponent<UIStateToggleBtn>().AddInputDelegate(OnPressDelegate);
		tab3.transform.FindChild("Items/Item 2").GetComponent<UIStateToggleBtn>().AddInputDelegate(OnPressDelegate);
		tab3.transform.FindChild("Items/Item 3").GetComponent<UIStateToggleBtn>().AddInputDelegate(OnPressDelegate);
		tab3.transform.FindChild("Items/Item 4").GetComponent<UIStateToggleBtn>().AddInputDelegate(OnPressDelegate);
        
		tab3.transform.FindChild("Items/Facebook").GetComponent<UIStateToggleBtn>().AddInputDelegate(OnPressDelegate);
		tab3.transform.FindChild("Items/Twitter").GetComponent<UIStateToggleBtn>().AddInputDelegate(OnPressDelegate);
		
        tempList.EndBatch();

        tabList.AddItem(resourceTab);
        ChangeLayers(resourceTab.gameObject);
    }
    
    /// <summary>
    /// The row is named after the key and its label is translated once here. Later, Load rewrites
    /// only the perks subtitle.
    /// </summary>
    void AddSubtitleToList(string key)
    {
        GameObject subTitle = (GameObject)Instantiate(subtitlePrefab);
        subTitle.transform.name = key;
        subTitle.transform.FindChild("Subtitle").GetComponent<UIButton>().Text = GalvoTix.Language.GetTranslation(key);
        tempList.AddItem(subTitle);
    }

    void AddShopItemToList(string key)
    {
        GameObject item = (GameObject)Instantiate(ItemPrefab);
        // The row name is the shop key. OnPressDelegate reads it as the parent name of a tapped
        // "Icon Part", and Load and the Update*Item methods use it in their paths.
        item.transform.name = key;
		item.transform.FindChild("Icon Part").GetComponent<UIStateToggleBtn>().AddInputDelegate(OnPressDelegate);

		GameObject icon = (GameObject)Instantiate(iconPreFab);
        // The icon picks its picture through a toggle state named after the key, then sits under
        // "Icon Part" at half scale.
        icon.GetComponent<UIStateToggleBtn>().SetToggleState(key);
        icon.transform.parent = item.transform.FindChild("Icon Part");
        icon.transform.localPosition = new Vector3(0,0,-0.2f);
        icon.transform.localScale = new Vector3(0.5f,0.5f,0.5f);

        tempList.AddItem(item);
    }
    
    void AddLeveledShopItemToList(string key)
    {
        GameObject levelItem = (GameObject)Instantiate(leveledItemPrefab);
        levelItem.transform.name = key;
		levelItem.transform.FindChild("Icon Part").GetComponent<UIStateToggleBtn>().AddInputDelegate(OnPressDelegate);

		GameObject icon = (GameObject)Instantiate(iconPreFab);
        icon.GetComponent<UIStateToggleBtn>().SetToggleState(key);
        icon.transform.parent = levelItem.transform.FindChild("Icon Part");
        // Same as AddShopItemToList except for the leveled prefab and the 0.07 vertical offset.
        icon.transform.localPosition = new Vector3(0,0.07f,-0.2f);
        icon.transform.localScale = new Vector3(0.5f,0.5f,0.5f);

        tempList.AddItem(levelItem);
    }

	/// <summary>
	/// Handles the dialog shown when resources are short. Yes sends the player to the resource tab,
	/// shaking it if already there. Both answers close the popup, restore depth 4 and give the back
	/// button back to OnBackButtonPressed.
	/// </summary>
	private void YouArePoorDialog(ref POINTER_INFO ptr)
	{
		if (ptr.evt == POINTER_INFO.INPUT_EVENT.TAP)
		{
			switch (ptr.hitInfo.transform.name)
			{
				case "Button No":
					GalvoTix.Flurry.LogEvent("You_Are_Poor_NO");
					OnNoButtonPressed();
					break;

				case "Button Yes":
					GalvoTix.Flurry.LogEvent("You_Are_Poor_YES");
					GalvoTix.GUI.PopUp.Close();	
					transform.FindChild("List Camera").camera.depth = 4;
					GalvoTix.Input.OnBackButtonPressed += OnBackButtonPressed;
					GalvoTix.Input.OnBackButtonPressed -= OnNoButtonPressed;
					GoToTab(2, 1f, true);
					break;
			}

		}
		
	}

	/// <summary>
	/// Serves as the No answer and, while the dialog is open, as the back-button handler, so it
	/// also swaps the back button back.
	/// </summary>
	private void OnNoButtonPressed()
	{
		GalvoTix.GUI.PopUp.Close();	
		transform.FindChild("List Camera").camera.depth = 4;

		GalvoTix.Input.OnBackButtonPressed += OnBackButtonPressed;
		GalvoTix.Input.OnBackButtonPressed -= OnNoButtonPressed;
	}

	/// <summary>
	/// Ignored while input is blocked or locked.
	/// </summary>
	protected override void OnBackButtonPressed()
    {
		if (GalvoTix.GUI.UiManager.blockInput || GalvoTix.Input.IsLocked)
		{
			return;
		}
        
		/*GO BACK*/
		StartCoroutine(SaveAndClose());
        // Resets the back button's look right away, while saving waits inside the coroutine.
        transform.FindChild("Group/Button Back").GetComponent<UIButton>().SetControlState(UIButton.CONTROL_STATE.NORMAL);
        // Lets the next OnEnable capture a fresh BackAddress.
        _isReturned = true;
    }

	/// <summary>
	/// Taps are dispatched by the name of the object hit, so renaming any of these objects in the
	/// prefabs stops its case from matching.
	/// </summary>
	void OnPressDelegate(ref POINTER_INFO ptr)
    {
        if (ptr.evt == POINTER_INFO.INPUT_EVENT.TAP)
        {
            switch (ptr.hitInfo.transform.name) 
			{
				#region Resource Tab

				case "Item 1":
					// Each pack button follows the same steps with its own SKU. Without billing
					// support it shows a plain notice. Otherwise it shows a waiting popup and
					// subscribes both purchase events before the request, since
					// PurchaseSucceededEvent and PurchaseFailedEvent each remove both.
					if (!GalvoTix.InAppBillingManager.IsBillingSupported)
					{
						transform.FindChild("List Camera").camera.depth = 2;
						GalvoTix.GUI.PopUp.Show("Device Not Supported", "Your device does not support in app purchase", ":(", (ref POINTER_INFO _ptr) => {
							transform.FindChild("List Camera").camera.depth = 4;
							GalvoTix.GUI.PopUp.Close();
						}, null);
					}
					else
					{
						transform.FindChild("List Camera").camera.depth = 2;
						GalvoTix.GUI.PopUp.Show(GalvoTix.Language.GetTranslation("connecting"), GalvoTix.Language.GetTranslation("pleaseWait"));
						OpenIABEventManager.purchaseSucceededEvent += PurchaseSucceededEvent;
						OpenIABEventManager.purchaseFailedEvent += PurchaseFailedEvent;
						
						// The SKU must match a case in PurchaseSucceededEvent; this one deposits
						// 2000.
						GalvoTix.InAppBillingManager.PurchaseProduct("2k.stardust", string.Empty);
					}
					break;
                
				case "Item 2":
					if (!GalvoTix.InAppBillingManager.IsBillingSupported)
					{
						transform.FindChild("List Camera").camera.depth = 2;
						GalvoTix.GUI.PopUp.Show("Device Not Supported", "Your device does not support in app purchase", ":(", (ref POINTER_INFO _ptr) => {
							transform.FindChild("List Camera").camera.depth = 4;
							GalvoTix.GUI.PopUp.Close();
						}, null);
					}
					else
					{
						transform.FindChild("List Camera").camera.depth = 2;
						GalvoTix.GUI.PopUp.Show(GalvoTix.Language.GetTranslation("connecting"), GalvoTix.Language.GetTranslation("pleaseWait"));
						OpenIABEventManager.purchaseSucceededEvent += PurchaseSucceededEvent;
						OpenIABEventManager.purchaseFailedEvent += PurchaseFailedEvent;
						
						GalvoTix.InAppBillingManager.PurchaseProduct("10k.stardust", string.Empty);
					}
					break;
                
				case "Item 3":
					if (!GalvoTix.InAppBillingManager.IsBillingSupported)
					{
						transform.FindChild("List Camera").camera.depth = 2;
						GalvoTix.GUI.PopUp.Show("Device Not Supported", "Your device does not support in app purchase", ":(", (ref POINTER_INFO _ptr) => {
							transform.FindChild("List Camera").camera.depth = 4;
							GalvoTix.GUI.PopUp.Close();
						}, null);
					}
					else
					{
						transform.FindChild("List Camera").camera.depth = 2;
						GalvoTix.GUI.PopUp.Show(GalvoTix.Language.GetTranslation("connecting"), GalvoTix.Language.GetTranslation("pleaseWait"));
						OpenIABEventManager.purchaseSucceededEvent += PurchaseSucceededEvent;
						OpenIABEventManager.purchaseFailedEvent += PurchaseFailedEvent;

						GalvoTix.InAppBillingManager.PurchaseProduct("50k.stardust", string.Empty);
                    }
					break;
                
				case "Item 4":
					if (!GalvoTix.InAppBillingManager.IsBillingSupported)
					{
						transform.FindChild("List Camera").camera.depth = 2;
						GalvoTix.GUI.PopUp.Show("Device Not Supported", "Your device does not support in app purchase", ":(", (ref POINTER_INFO _ptr) => {
							transform.FindChild("List Camera").camera.depth = 4;
							GalvoTix.GUI.PopUp.Close();
						}, null);
					}
					else
					{
						transform.FindChild("List Camera").camera.depth = 2;
						GalvoTix.GUI.PopUp.Show(GalvoTix.Language.GetTranslation("connecting"), GalvoTix.Language.GetTranslation("pleaseWait"));
						OpenIABEventManager.purchaseSucceededEvent += PurchaseSucceededEvent;
						OpenIABEventManager.purchaseFailedEvent += PurchaseFailedEvent;

						GalvoTix.InAppBillingManager.PurchaseProduct("100k.stardust", string.Empty);
					}
					break;
                
				case "Facebook":
					// Three states. If not logged in, a login starts and reports through
					// OnFacebookLoginSuccess or OnFacebookLoginFailed. If logged in with no known
					// like, a like check starts under a popup tagged "facebookLike". If already
					// liked, nothing happens.
					if (!GalvoTix.Social.FacebookHelper.isLoggedIn)
                    {
						transform.FindChild("List Camera").camera.depth = 2;
						GalvoTix.Social.ShowConnectingDialog();
						FacebookManager.sessionOpenedEvent += OnFacebookLoginSuccess;
						FacebookManager.loginFailedEvent += OnFacebookLoginFailed;

						GalvoTix.Social.FacebookHelper.onPlayerLoaded += OnFacebookLoginSuccess;
						GalvoTix.Social.FacebookHelper.Login();
					}
                    else if (!GalvoTix.Social.FacebookHelper.IsPageLikedLocal)
                    {
						transform.FindChild("List Camera").camera.depth = 2;
						// The "facebookLike" tag lets OnIsFacebookPageLikedFinished and
						// OnApplicationPause tell whether this popup is still the one shown.
						GalvoTix.GUI.PopUp.Show(GalvoTix.Language.GetTranslation("connecting"), string.Empty, "facebookLike");
						GalvoTix.Social.FacebookHelper.onIsLikeCheckCompleted += OnIsFacebookPageLikedFinished;
						GalvoTix.Social.FacebookHelper.onError += OnIsFacebookPageLikedError;
						GalvoTix.Social.FacebookHelper.IsPageLiked();
					}
					break;
                
				case "Twitter":
					break;

				#endregion

				case "+ Button":
					GoToTab(2, 1f, true);
					break;

				case "Right Arrow":
					NextTab();
					break;

				case "Left Arrow":
					PreviousTab();
					break;

				case "Button Back":
					OnBackButtonPressed();
					break;

				case "Icon Part":
					// The tapped icon's parent row is named by its shop key.
					var tab = ptr.hitInfo.transform.parent.name;
					switch (tab)
					{
						case "comet":
							// The three customization rows switch to the preview state and open
							// its tab: theme 0, tail 1, comet 2.
							GalvoTix.instance.CurrentState = GalvoTix.States.CustomizationPreview;
							GalvoTix.GUI.PanelManager.CurrentPanel.GetComponent<CustomizationPreviewPanel>().GoToTab(2);
							break;
						case "tail":
							GalvoTix.instance.CurrentState = GalvoTix.States.CustomizationPreview;
							GalvoTix.GUI.PanelManager.CurrentPanel.GetComponent<CustomizationPreviewPanel>().GoToTab(1);
							break;
						case "theme":
							GalvoTix.instance.CurrentState = GalvoTix.States.CustomizationPreview;
							GalvoTix.GUI.PanelManager.CurrentPanel.GetComponent<CustomizationPreviewPanel>().GoToTab(0);
							break;

						case "magnet":
						case "coinMulti":
						case "thickGlacier":
						case "rage":
						case "resourceSatelite":
							// A tap on a maxed item is ignored.
							if (GalvoTix.Shop.leveledItems[tab].Level == GalvoTix.Shop.leveledItems[tab].MaxLevel)
							{
								return;
							}

							// Buy raises the level, so the prices paid are read before it.
							int fullPrice = GalvoTix.Shop.leveledItems[tab].OriginalPrice, price = GalvoTix.Shop.leveledItems[tab].Price;
							float factor = GalvoTix.Shop.leveledItems[tab].Factor;
							// On failure the back button is handed to OnNoButtonPressed until the
							// dialog or ad offer ends. The shortfall is Price minus actual
							// resources, for example 3000 - 1200 = 1800.
							if (!GalvoTix.Shop.leveledItems[tab].Buy())
							{
								GalvoTix.Flurry.TransactionEvent(tab, false, GalvoTix.Shop.leveledItems[tab].OriginalPrice, GalvoTix.Shop.leveledItems[tab].Factor, GalvoTix.Shop.leveledItems[tab].Price, false);
								GalvoTix.Flurry.YouArePoorEvent(tab, GalvoTix.Shop.leveledItems[tab].Price, GalvoTix.Score.AvaibleTotalResourcesActual);
								
								GalvoTix.Input.OnBackButtonPressed -= OnBackButtonPressed;
								GalvoTix.Input.OnBackButtonPressed += OnNoButtonPressed;

								transform.FindChild("List Camera").camera.depth = 2;
								// An ad offer for the shortfall is tried first. The dialog appears
								// only if no offer is made; if one is made, the decline and finish
								// callbacks restore the back button and depth.
								if (!GalvoTix.AdManager.OfferStartDust(GalvoTix.Shop.leveledItems[tab].Price - GalvoTix.Score.AvaibleTotalResourcesActual, GalvoTix.Shop.leveledItems[tab], AdManager.AdPlatform.EveryPlay))
								{
									GalvoTix.GUI.PopUp.Show(GalvoTix.Language.GetTranslation("youArePoor"), string.Format(GalvoTix.Language.GetTranslation("youArePoorDesc"), GalvoTix.Shop.leveledItems[tab].Price - GalvoTix.Score.AvaibleTotalResourcesActual), GalvoTix.Language.GetTranslation("yes"), GalvoTix.Language.GetTranslation("no"), YouArePoorDialog);
								}
								else
								{	
									GalvoTix.AdManager.RegisterOnDeclineEvent (OnVideoDecline);
									GalvoTix.AdManager.RegisterAdColonyOnVideoFinishedEvent (OnVideoFinished);
								}
							}
							else
							{
								// Refreshes only the tapped row, then calls Objectives.Shopper.
								GalvoTix.Flurry.TransactionEvent(tab, true, fullPrice, factor, price, false);
								UpdateLevelableItem(tab);
								GalvoTix.Objectives.Shopper();
							}
                            break;
					}
					break;
            }
        }
    }

	/// <summary>
	/// Both purchase events are removed first, so the next purchase starts with a fresh pair. The
	/// waiting popup is then replaced by a failure notice whose OK restores depth 4.
	/// </summary>
	private void PurchaseFailedEvent(string obj)
	{
		OpenIABEventManager.purchaseSucceededEvent -= PurchaseSucceededEvent;
		OpenIABEventManager.purchaseFailedEvent -= PurchaseFailedEvent;

		GalvoTix.GUI.PopUp.Close();
		GalvoTix.GUI.PopUp.Show("Purchase Failed", string.Empty, "OK", (ref POINTER_INFO _ptr) => {
			transform.FindChild("List Camera").camera.depth = 4;
			GalvoTix.GUI.PopUp.Close();
		});
	}

	private void PurchaseSucceededEvent(OnePF.Purchase obj)
	{
		transform.FindChild("List Camera").camera.depth = 4;
		GalvoTix.GUI.PopUp.Close();
		OpenIABEventManager.purchaseSucceededEvent -= PurchaseSucceededEvent;
		OpenIABEventManager.purchaseFailedEvent -= PurchaseFailedEvent;

		// Amounts per SKU are 2000, 10000, 50000 and 100000. An unknown SKU only logs a warning,
		// and the score is saved in every case.
		switch (obj.Sku)
		{
			case "100k.stardust":
				GalvoTix.Score.DepositResources(100000);
				break;
	            
			case "10k.stardust":
				GalvoTix.Score.DepositResources(10000);
				break;
	            
			case "2k.stardust":
				GalvoTix.Score.DepositResources(2000);
				break;
	            
			case "50k.stardust":
				GalvoTix.Score.DepositResources(50000);
				break;

			default:
				Debug.LogWarning("Unknown SKU: " + obj.Sku);
				break;
		}

		GalvoTix.SaveLoad.Save(SaveLoadManager.Scope.Score);
	}

	/// <summary>
	/// Removes the handlers this flow may have added, closes the connecting dialog and shows a
	/// failure notice whose OK restores depth 4.
	/// </summary>
	private void OnFacebookLoginFailed(Prime31.P31Error error)
	{
		GalvoTix.Social.FacebookHelper.onPlayerLoaded -= OnFacebookLoginSuccess;
		GalvoTix.Social.FacebookHelper.onError -= OnIsFacebookPageLikedError;
		GalvoTix.Social.FacebookHelper.onIsLikeCheckCompleted -= OnIsFacebookPageLikedFinished;
		FacebookManager.loginFailedEvent -= OnFacebookLoginFailed;

		GalvoTix.GUI.PopUp.Close();
		GalvoTix.GUI.PopUp.Show(GalvoTix.Language.GetTranslation("connectionFailed"), GalvoTix.Language.GetTranslation("connectionFailedDesc"), "OK", (ref POINTER_INFO _ptr) => {
			GalvoTix.GUI.PopUp.Close();
			transform.FindChild("List Camera").camera.depth = 4;
		});
	}

	private void OnFacebookLoginSuccess()
	{
		// Calls made without a player id are ignored and leave the handlers subscribed, so a later
		// call, for example from onPlayerLoaded, can finish the login.
		if (!string.IsNullOrEmpty(GalvoTix.Social.FacebookHelper.PlayerId))
		{
			GalvoTix.Social.FacebookHelper.IsLoggedInLocal = true;

			GalvoTix.Social.FacebookHelper.onPlayerLoaded -= OnFacebookLoginSuccess;
			GalvoTix.Social.FacebookHelper.onError -= OnIsFacebookPageLikedError;
			GalvoTix.Social.FacebookHelper.onIsLikeCheckCompleted -= OnIsFacebookPageLikedFinished;
			FacebookManager.loginFailedEvent -= OnFacebookLoginFailed;

			// After a login the achievement is tried and social data is saved. Then either a like
			// check starts on the open popup, or, if the page is already liked, the popup closes.
			GalvoTix.Objectives.Indecisive = 0;
			GalvoTix.Objectives.TryCompleteObjective("connectFacebook", 1, ObjectivesManager.ObjectiveType.Achievement);
			GalvoTix.SaveLoad.Save(SaveLoadManager.Scope.Social);

            if (!GalvoTix.Social.FacebookHelper.IsPageLikedLocal)
            {
				GalvoTix.Social.FacebookHelper.onIsLikeCheckCompleted += OnIsFacebookPageLikedFinished;
				GalvoTix.Social.FacebookHelper.onError += OnIsFacebookPageLikedError;
				GalvoTix.Social.FacebookHelper.IsPageLiked();
			}
			else
			{
				GalvoTix.GUI.PopUp.Close();
			}
		}
	}

	/// <summary>
	/// Clears the like-check handlers and shows a connection failure notice whose OK restores depth
	/// 4.
	/// </summary>
	private void OnIsFacebookPageLikedError(string error)
	{
		GalvoTix.Social.FacebookHelper.onError -= OnIsFacebookPageLikedError;
		GalvoTix.Social.FacebookHelper.onIsLikeCheckCompleted -= OnIsFacebookPageLikedFinished;
		FacebookManager.loginFailedEvent -= OnFacebookLoginFailed;

		GalvoTix.GUI.PopUp.Close();
		GalvoTix.GUI.PopUp.Show(GalvoTix.Language.GetTranslation("connectionFailed"), GalvoTix.Language.GetTranslation("connectionFailedDesc"), "OK", (ref POINTER_INFO _ptr) => {
			GalvoTix.GUI.PopUp.Close();
			transform.FindChild("List Camera").camera.depth = 4;
		});
	}

	private void OnIsFacebookPageLikedFinished(bool result)
	{
		Debug.LogWarning("OnIsFacebookPageLikedFinished : " + result);
		// A positive result pays 500 resources once, since both handlers are removed right away. A
		// negative result keeps them subscribed. If the "facebookLike" popup is no longer the one
		// shown, the page is opened; if it still is, the popup closes and the depth is restored.
		if (result)
		{
			Debug.LogWarning("Liked");
			GalvoTix.Social.FacebookHelper.onError -= OnIsFacebookPageLikedError;
			GalvoTix.Social.FacebookHelper.onIsLikeCheckCompleted -= OnIsFacebookPageLikedFinished;
			GalvoTix.Score.DepositResources(500);
			GalvoTix.GUI.PopUp.Close();
			transform.FindChild("List Camera").camera.depth = 4;
		}
		else if (!GalvoTix.GUI.PopUp.IsDialogMine("facebookLike"))
		{
			Debug.LogWarning("Open App/Page");
			GalvoTix.Social.FacebookHelper.OpenFacebookPage();
		}
		else
		{
			Debug.LogWarning("Close Dialog");
			GalvoTix.GUI.PopUp.Close();
			transform.FindChild("List Camera").camera.depth = 4;
		}
	}
	
	/// <summary>
	/// On resume with the "facebookLike" popup still up, the like check runs again and reports to
	/// OnIsFacebookPageLikedFinished.
	/// </summary>
	private void OnApplicationPause(bool pauseStatus)
	{
		if (!pauseStatus && GalvoTix.GUI.PopUp.IsDialogMine("facebookLike"))
		{
			GalvoTix.Social.FacebookHelper.IsPageLiked();
		}
	}
	
	/// <summary>
	/// The ad offer was declined: the back button and list depth are restored and the decline
	/// handler is removed.
	/// </summary>
	private void OnVideoDecline ()
	{
		GalvoTix.AdManager.DeregisterOnDeclineEvent (OnVideoDecline);
		GalvoTix.Input.OnBackButtonPressed += OnBackButtonPressed;
		GalvoTix.Input.OnBackButtonPressed -= OnNoButtonPressed;
		transform.FindChild("List Camera").camera.depth = 4;
	}

	/// <summary>
	/// Restores the back button and depth and removes both ad handlers. If the video was watched,
	/// it refreshes all perk rows through UpdateAllLevelableItem, which reads the tab at
	/// _currentIndex.
	/// </summary>
	private void OnVideoFinished (bool isVideoWatched)
	{
		GalvoTix.Input.OnBackButtonPressed += OnBackButtonPressed;
		GalvoTix.Input.OnBackButtonPressed -= OnNoButtonPressed;
		transform.FindChild("List Camera").camera.depth = 4;
		GalvoTix.AdManager.DeregisterAdColonyOnVideoFinishedEvent (OnVideoFinished);
		GalvoTix.AdManager.DeregisterOnDeclineEvent (OnVideoDecline);

		if (isVideoWatched)
		{
			UpdateAllLevelableItem();
			GalvoTix.Objectives.Shopper();
		}
	}
	
	/// <summary>
	/// Waits one frame at a time until no worker thread runs, then hides the list and saves shop
	/// and objectives before changing state.
	/// </summary>
	private IEnumerator SaveAndClose()
	{
		while (GalvoTix.ThreadManager.IsAnyThreadRunning())
		{
			yield return null;
		}

		tabList.gameObject.SetActive(false);

		GalvoTix.SaveLoad.Save(SaveLoadManager.Scope.Shop);
		GalvoTix.SaveLoad.Save(SaveLoadManager.Scope.Objectives);
        
		// Reload work happens only when a rebuffer is pending and the return is not to GameOver. A
		// changed theme reloads the main menu without setting CurrentState here. A changed tail
		// reloads the tail, collects garbage and returns. If neither changed, the flag is cleared
		// and the panel returns.
		if (BackAddress != GalvoTix.States.GameOver && GalvoTix.instance.rebufferNeeded)
		{
			if (_initialThemePack != (int)GalvoTix.Customize.CurrentThemePack)
			{
				GalvoTix.instance.LoadMainMenu();
			}
			else if (_initialTailStyle != (int)GalvoTix.Customize.TailStyle)
			{
				GalvoTix.Customize.LoadTail(GalvoTix.Customize.SelectionTail, true, false, true);			
				System.GC.Collect();	
				GalvoTix.instance.CurrentState = BackAddress;
			}
			else
			{
				GalvoTix.instance.rebufferNeeded = false;
				GalvoTix.instance.CurrentState = BackAddress;
			}
		}
		else
		{
			GalvoTix.instance.CurrentState = BackAddress;
		}
	}
		#endregion
}
