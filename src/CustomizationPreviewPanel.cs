using System;
using System.Collections;
using UnityEngine;

public class CustomizationPreviewPanel : BasePanel
{
	#region Variables
	
	public GameObject tabButton;
	public GameObject iconPreFab;
	public AudioClip tabSlideSound;
	
	private SpriteText _resourceText;
	private SpriteText _itemName;
	private SpriteText _itemPrice;
	private GalvoTix.States _returnAddressForStorePanel;
	
	private float _enabledTime = 0.0f;
	private bool _isZoomedIn = false;
	private int _currentTabIndex = -1;
	private int _previousTabIndex = -1;
	private int _tabCount = 3;
	
	private bool _isBuyingResources = false;
	
	private Vector3? _planetGridCenterPoint = null;
	private GameObject[] _planets = null;
	
	private CustomizationManager.CometStyles _initialCometStyle;
	private CustomizationManager.TailStyles _initialTailStyle;
	private CustomizationManager.ThemePack _initialThemePack;
	
	private CustomizationManager.CometStyles _selectedCometStyle;
	private CustomizationManager.TailStyles _selectedTailStyle;
	private CustomizationManager.ThemePack _selectedThemePack;
	
	private int _styleCount = 0;
	private int _currentStyleIndex = 0;
	
	private UIStateToggleBtn[] _tabButtons;

    private float ggjUnlockLastDoubleTap = 0.0f;
    private int ggjUnlockTapCount = 0;
    private float ggjUnlockDelay = 1.0f;
    private float ggjUnlockTolerance = 0.25f;

	#endregion
	
	#region MonoBehaviour overrides
	
	void Awake()
	{
		_transform = transform;
	}
	
	void OnDisable()
	{
		if (Application.isPlaying)
		{
			GalvoTix.CameraManager.SetTargetTransitionTime(-1.0f);
		}
			
		GalvoTix.Input.OnBackButtonPressed -= OnBackButtonPressed;
		GalvoTix.Input.OnSwipeRight -= OnRightSwipe;
		GalvoTix.Input.OnSwipeLeft -= OnLeftSwipe;
		GalvoTix.Input.OnSwipeDown -= OnDownSwipe;
		GalvoTix.Input.OnSwipeUp -= OnUpSwipe;
        GalvoTix.Input.OnDoubleTap -= OnDoubleTap;
	}
	
	// Use this for initialization
	void Start ()
	{
		if (_tabCount > 0)
		{
			_tabButtons = new UIStateToggleBtn[_tabCount];
			
			Transform tabButtonsPosition = transform.FindChild("Group/TabButtons");
	    	
			float yOffset = 1.8f;
			float start = -yOffset * Mathf.FloorToInt(_tabCount / 2.0f) + 1.2f;
			
		    for (int i = 0; i < _tabCount; i++)
		    {
				Transform auxTransform = ((GameObject)Instantiate(tabButton)).transform;
				auxTransform.localScale = new Vector3(1.7f, 1.7f, 1.7f);
				auxTransform.name = "Tab " + i;
				
				EZScreenPlacement placer = auxTransform.gameObject.AddComponent<EZScreenPlacement>();
				
				placer.ignoreZ = true;
				placer.screenPos = new Vector3(0.0f, 0.0f, 0.0f);
				placer.relativeTo.horizontal = EZScreenPlacement.HORIZONTAL_ALIGN.LEFT;
				placer.relativeTo.vertical = EZScreenPlacement.VERTICAL_ALIGN.BOTTOM;
				placer.SetCamera(GalvoTix.CameraManager.UiCamera);
				
				auxTransform.parent = tabButtonsPosition;
			    auxTransform.localPosition = new Vector3(auxTransform.localPosition.x + 1.25f, start + auxTransform.localPosition.y + i * yOffset, 0.0f);
				_tabButtons[i] = auxTransform.GetComponent<UIStateToggleBtn>();
#if UNITY_EDITOR
                ((AutoSpriteControlBase)_tabButtons[i]).AddInputDelegate(OnPressDelegate);
#else
                _tabButtons[i].AddInputDelegate(OnPressDelegate);
#endif
			}
		}
		
        GameObject colorThemeIcon = (GameObject)Instantiate(iconPreFab);
        colorThemeIcon.GetComponent<UIStateToggleBtn>().SetToggleState("comet");
        colorThemeIcon.transform.parent = _tabButtons[2].transform;
        colorThemeIcon.transform.localPosition = new Vector3(0.0f, 0.0f, -0.2f);
        colorThemeIcon.transform.localScale = new Vector3(0.5f, 0.5f, 0.5f);
		
        colorThemeIcon = (GameObject)Instantiate(iconPreFab);
        colorThemeIcon.GetComponent<UIStateToggleBtn>().SetToggleState("tail");
        colorThemeIcon.transform.parent = _tabButtons[1].transform;
        colorThemeIcon.transform.localPosition = new Vector3(0.0f, 0.0f, -0.2f);
        colorThemeIcon.transform.localScale = new Vector3(0.5f, 0.5f, 0.5f);
		
        colorThemeIcon = (GameObject)Instantiate(iconPreFab);
        colorThemeIcon.GetComponent<UIStateToggleBtn>().SetToggleState("theme");
        colorThemeIcon.transform.parent = _tabButtons[0].transform;
        colorThemeIcon.transform.localPosition = new Vector3(0.0f, 0.0f, -0.2f);
        colorThemeIcon.transform.localScale = new Vector3(0.5f, 0.5f, 0.5f);

#if UNITY_EDITOR
        ((AutoSpriteControlBase)_transform.FindChild("Group/Button Back").GetComponent<UIButton>()).AddInputDelegate(OnPressDelegate);
        ((AutoSpriteControlBase)_transform.FindChild("Group/Button Buy").GetComponent<UIStateToggleBtn>()).AddInputDelegate(OnPressDelegate);
#else
        _transform.FindChild("Group/Button Back").GetComponent<UIButton>().AddInputDelegate(OnPressDelegate);
        _transform.FindChild("Group/Button Buy").GetComponent<UIStateToggleBtn>().AddInputDelegate(OnPressDelegate);
#endif
		
		_resourceText = _transform.FindChild("TopCenter/Resource/control_text").GetComponent<SpriteText>();
		_itemName = _transform.FindChild("Group/Item Info/Name").GetComponent<SpriteText>();
		_itemPrice = _transform.FindChild("Group/Item Info/Price").GetComponent<SpriteText>();
		
#if UNITY_EDITOR
        ((AutoSpriteControlBase)_transform.FindChild("TopCenter/Resource/+ Button").GetComponent<UIButton>()).AddInputDelegate(OnPressDelegate);
		((AutoSpriteControlBase)_transform.FindChild("Group/TabButtons/Left Arrow").GetComponent<UIButton>()).AddInputDelegate(OnPressDelegate);
		((AutoSpriteControlBase)_transform.FindChild("Group/TabButtons/Right Arrow").GetComponent<UIButton>()).AddInputDelegate(OnPressDelegate);
#else
        _transform.FindChild("TopCenter/Resource/+ Button").GetComponent<UIButton>().AddInputDelegate(OnPressDelegate);
		_transform.FindChild("Group/TabButtons/Left Arrow").GetComponent<UIButton>().AddInputDelegate(OnPressDelegate);
		_transform.FindChild("Group/TabButtons/Right Arrow").GetComponent<UIButton>().AddInputDelegate(OnPressDelegate);
#endif
		
		Load(true);
	}
	
	void Update()
	{
		_resourceText.Text = string.Format("×{0:000000}", GalvoTix.Score.AvaibleTotalResourcesForShow);
	}
	
	void OnEnable()
	{
		if (!GalvoTix.instance.IsLoading)
		{
			GalvoTix.CameraManager.SetTargetTransitionTime(3.0f);
			_planetGridCenterPoint = null;
			
			if (!_isBuyingResources)
			{
				_initialCometStyle = GalvoTix.Customize.SelectionComet;
				_initialTailStyle = GalvoTix.Customize.SelectionTail;
				_initialThemePack = GalvoTix.Customize.CurrentThemePack;
				
				_selectedCometStyle = _initialCometStyle;
				_selectedTailStyle = _initialTailStyle;
				_selectedThemePack = _initialThemePack;
			}
			else
			{
				_isBuyingResources = false;
			}
			
	        GalvoTix.Input.OnBackButtonPressed += OnBackButtonPressed;
	        GalvoTix.Input.OnSwipeRight += OnRightSwipe;
	        GalvoTix.Input.OnSwipeLeft += OnLeftSwipe;
	        GalvoTix.Input.OnSwipeDown += OnDownSwipe;
	        GalvoTix.Input.OnSwipeUp += OnUpSwipe;
            GalvoTix.Input.OnDoubleTap += OnDoubleTap;
			
			PlayTransitionSound();
			
			Load(RefreshLanguage);
			_enabledTime = Time.realtimeSinceStartup;
			_isZoomedIn = false;
			
			if (!OuterComet.gameObjectInstance.activeSelf)
			{
				GalvoTix.Customize.CreateCometAndTail();
				
				_returnAddressForStorePanel = GalvoTix.States.GameOver;
				
				switch (_currentTabIndex)
				{
				case 2: GalvoTix.CameraManager.SetLockZoom(5.0f); GalvoTix.CameraManager.SetLockFollowDistance(0.1f); break;
                case 1: GalvoTix.CameraManager.SetLockZoom(8.0f); GalvoTix.CameraManager.SetLockFollowDistance(0.1f); break;
				case 0: GalvoTix.CameraManager.SetLockZoom(10.0f); GalvoTix.CameraManager.SetLockFollowDistance(0.0f); break;
				}
			}
			else
			{
				_returnAddressForStorePanel = GalvoTix.States.MainMenu;
			}
		}
	}
	
	#endregion
	
	#region General Panel Methods
	
	public void GoToTab(int index)
	{
		if (_currentTabIndex != index)
		{
			_previousTabIndex = _currentTabIndex;
			_currentTabIndex = index;
			
			ChangeTab();
		}
	}
	
	private void Zoom(bool zoom)
	{
		if (!zoom)
		{
            if (Time.realtimeSinceStartup - _enabledTime > 0.5f)
            {
                Ray ray = GalvoTix.CameraManager.UiCamera.ScreenPointToRay(UnityEngine.Input.mousePosition);
                RaycastHit hit;

                if (Physics.Raycast(ray, out hit))
                {
                    // skip touches over UI
                    if (hit.transform.gameObject.layer != 14 || (hit.transform.gameObject.layer == 14 && hit.transform.tag.Equals("Untagged") && hit.transform.name.Equals("Group")))
                    {
                        ray = GalvoTix.CameraManager.MainCamera.ScreenPointToRay(UnityEngine.Input.mousePosition);

                        if (Physics.Raycast(ray, out hit) && hit.transform.tag.Equals("SpecialPlanet"))
                        {
                            _isZoomedIn = true;

                            GalvoTix.CameraManager.SetTarget(new Vector3(hit.transform.position.x + 0.6f, 5.0f, hit.transform.position.z - 0.5f));
                            GalvoTix.CameraManager.SetLockZoom(4.0f);
                            GalvoTix.CameraManager.SetLockFollowDistance(0.0f);
                        }
                    }
                }
            }
		}
		else
		{
		    GalvoTix.CameraManager.SetTarget(GameObject.Find("PlanetGridContainer"));
			GalvoTix.CameraManager.SetLockZoom(10.0f);
			GalvoTix.CameraManager.SetLockFollowDistance(0.0f);
			
			_isZoomedIn = false;
		}
	}

    private void OnDoubleTap()
    {
        if (Time.realtimeSinceStartup - ggjUnlockLastDoubleTap < (ggjUnlockDelay + ggjUnlockTolerance) && Time.realtimeSinceStartup - ggjUnlockLastDoubleTap > (ggjUnlockDelay - ggjUnlockTolerance))
        {
            ggjUnlockTapCount++;
        }
        else
        {
            ggjUnlockTapCount = 1;
        }

        if (ggjUnlockTapCount == 3)
        {
            ggjUnlockTapCount = 0;
            GalvoTix.Objectives.TryCompleteObjective("crackTheCode", 1.0f, ObjectivesManager.ObjectiveType.Secret);
        }

        ggjUnlockLastDoubleTap = Time.realtimeSinceStartup;

		if (_currentTabIndex == 0)
		{
        	Zoom(_isZoomedIn);
		}
    }
	
	#endregion
	
	#region Input delegates
	
	void OnUpSwipe(bool isDragging)
    {
        if (!GalvoTix.GUI.UiManager.blockInput && !GalvoTix.Input.IsLocked)
        {
			PreviousTab();
        }
    }

    void OnDownSwipe(bool isDragging)
    {
        if (!GalvoTix.GUI.UiManager.blockInput && !GalvoTix.Input.IsLocked)
        {
			NextTab();
        }
    }

    void OnRightSwipe(bool isDragging)
    {
		if (!GalvoTix.GUI.UiManager.blockInput && !GalvoTix.Input.IsLocked)
        {
			PreviousStyle();
        }
    }

    void OnLeftSwipe(bool isDragging)
    {
		if (!GalvoTix.GUI.UiManager.blockInput && !GalvoTix.Input.IsLocked)
        {
			NextStyle();
        }
    }
	
	#endregion

	#region Tab navigation

	private void NextTab()
	{
		if (_currentTabIndex < _tabCount - 1)
		{
			_previousTabIndex = _currentTabIndex;

			_currentTabIndex++;
			ChangeTab();
		}
	}	
	
	private void PreviousTab()
	{
		if (_currentTabIndex > 0)
		{
			_previousTabIndex = _currentTabIndex;

			_currentTabIndex--;
			ChangeTab();
		}
	}
	
	private void ChangeTab()
	{
		if (_previousTabIndex > -1)
		{
			_tabButtons[_previousTabIndex].SetToggleState("Normal");
		}
	    
		_tabButtons[_currentTabIndex].SetToggleState("Selected");
		
		switch (_currentTabIndex)
		{
		case 2:
			_isZoomedIn = false;
	
			ResumeCometMovement();
			
			_styleCount = System.Enum.GetNames(typeof(CustomizationManager.CometStyles)).Length - 1;
			_currentStyleIndex = (int)GalvoTix.Customize.SelectionComet;
			
			GalvoTix.CameraManager.SetLockZoom(5.0f);
			GalvoTix.CameraManager.SetLockFollowDistance(0.1f);

            _transform.FindChild("Group/Title").GetComponent<UIButton>().Text = GalvoTix.Language.GetTranslation("comet");
			
			break;
        case 1:
            _isZoomedIn = false;

            ResumeCometMovement();

            _styleCount = System.Enum.GetNames(typeof(CustomizationManager.TailStyles)).Length - 1;
            _currentStyleIndex = (int)GalvoTix.Customize.SelectionTail;

            GalvoTix.CameraManager.SetLockZoom(8.0f);
            GalvoTix.CameraManager.SetLockFollowDistance(0.1f);

            _transform.FindChild("Group/Title").GetComponent<UIButton>().Text = GalvoTix.Language.GetTranslation("tail");
				
			break;
		case 0:
			StopCometMovement();
			
			_styleCount = System.Enum.GetNames(typeof(CustomizationManager.ThemePack)).Length - 1;

			if (GalvoTix.Customize.LatestPlanetPackLoaded == CustomizationManager.ThemePack.None)
			{
			    _currentStyleIndex = (int)GalvoTix.Customize.CurrentThemePack;
			}
			else
			{
			    _currentStyleIndex = (int)GalvoTix.Customize.LatestPlanetPackLoaded;
			}
			
			if (!_isZoomedIn)
			{
				GalvoTix.CameraManager.SetLockZoom(10.0f);
				GalvoTix.CameraManager.SetLockFollowDistance(0.0f);
			}
			
			_transform.FindChild("Group/Title").GetComponent<UIButton>().Text = GalvoTix.Language.GetTranslation("theme");
			
			break;
		}
		
		ChangeStyle();
		
		UpdateText();
		
		GalvoTix.Audio.Play(tabSlideSound, Vector3.zero, false, 128, true);
	}

	#endregion
	
	#region Style navigation
	
	private void NextStyle()
	{
		if (_currentStyleIndex < _styleCount)
		{
			_currentStyleIndex++;
		}
		else
		{
			_currentStyleIndex = 1;
		}

        if (!GalvoTix.Objectives.IsObjectiveCompleted("crackTheCode", 0, ObjectivesManager.ObjectiveType.Secret))
        {
            if (_currentStyleIndex == 5 && _currentTabIndex == 1)
            {
                _currentStyleIndex = 1;
            }
			else if (_currentStyleIndex == 5 && _currentTabIndex == 2)
            {
                _currentStyleIndex = 1;
            }
        }
		
		ChangeStyle();
		
		UpdateText();
	}
	
	private void PreviousStyle()
	{
		if (_currentStyleIndex > 1)
		{
			_currentStyleIndex--;
		}
		else
		{
			_currentStyleIndex = _styleCount;
		}

        if (!GalvoTix.Objectives.IsObjectiveCompleted("crackTheCode", 0, ObjectivesManager.ObjectiveType.Secret))
        {
            if (_currentStyleIndex == 5 && _currentTabIndex == 1)
            {
                _currentStyleIndex = _styleCount - 1;
            }
			else if (_currentStyleIndex == 5 && _currentTabIndex == 2)
            {
                _currentStyleIndex = _styleCount - 1;
            }
        }
		
		ChangeStyle();
		
		UpdateText();
	}
	
	private void ChangeStyle()
	{
		switch (_currentTabIndex)
		{
		case 2:
            StartCoroutine("CleanPlanetsWithDelay");
			
			GalvoTix.CameraManager.SetTarget(OuterComet.gameObjectInstance);
			
			GalvoTix.Customize.SelectionComet = (CustomizationManager.CometStyles)_currentStyleIndex;
			
			break;
        case 1:
			StartCoroutine("CleanPlanetsWithDelay");
			
			GalvoTix.CameraManager.SetTarget(OuterComet.gameObjectInstance);
			
			GalvoTix.Customize.SelectionTail = (CustomizationManager.TailStyles)_currentStyleIndex;
				
			break;
		case 0:
			if (_planets != null)
			{
				for (int i = 0; i < _planets.Length; i++)
				{
					if (_planets[i] && _planets[i].activeSelf)
					{
						_planets[i].GetComponentInChildren<PlanetGravity>().collider.enabled = true;
						_planets[i].GetComponentInChildren<AutoPoolBase>().Suspend(false);
						GalvoTix.Pool.Recycle(_planets[i]);
					}
				}
			}
			
			GalvoTix.Customize.LoadPlanetsOnly((CustomizationManager.ThemePack)_currentStyleIndex, false, 1);
	    	GameObject container = (_planetGridCenterPoint == null) ? new GameObject("PlanetGridContainer") : GameObject.Find("PlanetGridContainer");
			
	        // warp the planet grid to the front of the new direction of the comet
			
			if (OuterComet.rigidBodyInstance.velocity.normalized == Vector3.zero)
			{
	        	_planetGridCenterPoint = OuterComet.transformInstance.position + OuterComet.transformInstance.forward * 20.0f;
			}
			else
			{
	        	_planetGridCenterPoint = OuterComet.transformInstance.position + OuterComet.rigidBodyInstance.velocity.normalized * 20.0f;
			}
			
			// end
			
			// force laner to show in laning planets
			
			
			_planetGridCenterPoint = new Vector3(_planetGridCenterPoint.Value.x + 1.6f, 0.0f, _planetGridCenterPoint.Value.z);
			
			// end
			Vector3 centerPoint = _planetGridCenterPoint.Value;
			
			_planets = new GameObject[4];

			float delta = 2.0f;

			_planets[0] = GalvoTix.Pool.GetObjectForName("Classic.Special", true, new Vector3(centerPoint.x + delta, 5.0f, centerPoint.z + delta), Quaternion.Euler(UnityEngine.Random.Range(-180, 180), UnityEngine.Random.Range(-180, 180), UnityEngine.Random.Range(-180, 180)));
			_planets[1] = GalvoTix.Pool.GetObjectForName("Lava.Special", true, new Vector3(centerPoint.x - delta, 5.0f, centerPoint.z + delta), Quaternion.Euler(UnityEngine.Random.Range(-180, 180), UnityEngine.Random.Range(-180, 180), UnityEngine.Random.Range(-180, 180)));
			_planets[2] = GalvoTix.Pool.GetObjectForName("Toxic.Special", true, new Vector3(centerPoint.x + delta, 5.0f, centerPoint.z - delta), Quaternion.Euler(UnityEngine.Random.Range(-180, 180), UnityEngine.Random.Range(-180, 180), UnityEngine.Random.Range(-180, 180)));
			_planets[3] = GalvoTix.Pool.GetObjectForName("Electric.Special", true, new Vector3(centerPoint.x - delta, 5.0f, centerPoint.z - delta), Quaternion.Euler(UnityEngine.Random.Range(-180, 180), UnityEngine.Random.Range(-180, 180), UnityEngine.Random.Range(-180, 180)));
	
	        // move laning planets
			
			container.transform.position = new Vector3(centerPoint.x + 1.0f, centerPoint.y, centerPoint.z - 1.3f);
			//end
			
			if (!_isZoomedIn)
			{
				GalvoTix.CameraManager.SetTarget(container);
			}
			
			for (int i = 0; i < _planets.Length; i++)
			{
				_planets[i].GetComponentInChildren<PlanetGravity>().collider.enabled = false;
				_planets[i].GetComponentInChildren<AutoPoolBase>().Suspend(true);
			}
			
			break;
		}
	}

	private IEnumerator CleanPlanetsWithDelay()
	{
		yield return new WaitForSeconds(0.1f);

		if (_currentTabIndex != 0 && _planets != null)
		{
			for (int i = 0; i < _planets.Length; i++)
			{
				if (_planets[i] && _planets[i].activeSelf)
	            {
	                _planets[i].GetComponentInChildren<PlanetGravity>().collider.enabled = true;
	                GalvoTix.Pool.Recycle(_planets[i]);
	            }
			}
		}
	}
	
	#endregion

	#region Helpers
	
	private void ResumeCometMovement()
	{
		if (OuterComet.instance)
		{
			OuterComet.instance.Pause(false);
		}
	}

	private static void StopCometMovement()
	{
		if (OuterComet.instance)
		{
			OuterComet.instance.GetComponent<OuterComet>().Pause(true);
		}
	}
	
	#endregion
	
	#region IPanel implementation

	protected override void Load(bool refreshLanguage)
    {
		_transform.FindChild("Group/Button Back").GetComponent<UIButton>().Text = GalvoTix.Language.GetTranslation("back");
	}

	private void UpdateText()
    {
		string itemKey = null;
		
		bool isBought = false;
		bool isSelected = false;
		
		switch (_currentTabIndex)
		{
		case 2:
            itemKey = GalvoTix.Customize.SelectionComet.ToString();
			
			isBought = GalvoTix.Shop.customizationItems[itemKey].isBought || GalvoTix.Shop.customizationItems[itemKey].Price == 0;
			isSelected = _currentStyleIndex == (int)_selectedCometStyle;
			
			break;
        case 1:
			itemKey = GalvoTix.Customize.SelectionTail.ToString();
			
			isBought = GalvoTix.Shop.customizationItems[itemKey].isBought || GalvoTix.Shop.customizationItems[itemKey].Price == 0;
			isSelected = _currentStyleIndex == (int)_selectedTailStyle;
				
			break;
		case 0:
			itemKey = ((CustomizationManager.ThemePack)_currentStyleIndex).ToString();
		    
			isBought = GalvoTix.Shop.customizationItems[itemKey].isBought || GalvoTix.Shop.customizationItems[itemKey].Price == 0;
			isSelected = _currentStyleIndex == (int)_selectedThemePack;
			
			break;
		}
		
		_itemName.Text = GalvoTix.Language.GetTranslation(itemKey);
		
		if (isBought)
		{
			if (isSelected)
			{
				_transform.FindChild("Group/Button Buy").GetComponent<UIStateToggleBtn>().Text = GalvoTix.Language.GetTranslation("selected");
                _transform.FindChild("Group/Button Buy").GetComponent<UIStateToggleBtn>().SetToggleState("Selected");
			}
			else
			{
				_transform.FindChild("Group/Button Buy").GetComponent<UIStateToggleBtn>().Text = GalvoTix.Language.GetTranslation("select");
				_transform.FindChild("Group/Button Buy").GetComponent<UIStateToggleBtn>().SetToggleState("Idle");
			}
			
			_itemPrice.Text = string.Empty;
		}
		else
		{
			_transform.FindChild("Group/Button Buy").GetComponent<UIStateToggleBtn>().Text = GalvoTix.Language.GetTranslation("buy");
			_transform.FindChild("Group/Button Buy").GetComponent<UIStateToggleBtn>().SetToggleState("Idle");

            _itemPrice.Text = string.Format("×{0:N0}", GalvoTix.Shop.customizationItems[itemKey].Price);
		}
	}
	
	protected override void OnBackButtonPressed()
    {
		ResumeCometMovement();

		GalvoTix.Customize.SelectionComet = _selectedCometStyle;
		GalvoTix.Customize.SelectionTail = _selectedTailStyle;
		
		if (_selectedThemePack == GalvoTix.Customize.CurrentThemePack)
		{
			GalvoTix.Customize.LoadPlanetsOnly(_selectedThemePack, true, 3);
		}
		else
		{
			GalvoTix.Customize.CurrentThemePack = _selectedThemePack;
		}
		
		_transform.FindChild("Group/Button Back").GetComponent<UIButton>().SetControlState(UIButton.CONTROL_STATE.NORMAL);

		if (_planets != null)
		{
			for (int i = 0; i < _planets.Length; i++)
			{
				if (_planets[i] && _planets[i].activeSelf)
				{
					_planets[i].GetComponentInChildren<PlanetGravity>().collider.enabled = true;
					GalvoTix.Pool.Recycle(_planets[i]);
				}
			}
		}
		
		GalvoTix.CameraManager.SetTarget(OuterComet.gameObjectInstance);

		_tabButtons[_currentTabIndex].SetToggleState("Normal");
		_currentTabIndex = -1;
		_previousTabIndex = -1;
		_currentStyleIndex = -1;

		StartCoroutine(SaveAndClose()); 
	}
	
	private void OnNoButtonPressed()
    {
		GalvoTix.GUI.PopUp.Close();
		
	    GalvoTix.Input.OnBackButtonPressed += OnBackButtonPressed;
	    GalvoTix.Input.OnBackButtonPressed -= OnNoButtonPressed;
    }
	
	void OnPressDelegate(ref POINTER_INFO ptr)
    {
        if (ptr.evt == POINTER_INFO.INPUT_EVENT.TAP)
        {
            switch (ptr.hitInfo.transform.name)
            {
			case "Tab 2":
				GoToTab(2);
			    break;
			case "Tab 1":
				GoToTab(1);
			    break;
			case "Tab 0":
				GoToTab(0);
			    break;
			case "+ Button":
				ptr.hitInfo.transform.GetComponent<UIButton>().SetControlState(UIButton.CONTROL_STATE.NORMAL);
		
				GalvoTix.instance.CurrentState = GalvoTix.States.ResourceMarket;
				GalvoTix.GUI.PanelManager.CurrentPanel.GetComponent<StoreNewPanel>().SetReturnAddres(GalvoTix.States.CustomizationPreview);
				
				break;
			case "Right Arrow":
				NextStyle();
			    break;
			case "Left Arrow":
				PreviousStyle();
			    break;
			case "Button Back":
				OnBackButtonPressed();
			    break;
			case "Button Buy":
				string itemKey = null;				
				bool bought = false;

				switch (_currentTabIndex)
				{
				case 2:
					itemKey = GalvoTix.Customize.SelectionComet.ToString();
					
					if (GalvoTix.Shop.customizationItems[itemKey].isBought)
					{
				        GalvoTix.Flurry.CustomizationSeleccted(itemKey);
						itemKey = null;
					
						_selectedCometStyle = GalvoTix.Customize.SelectionComet;
					}
					else
					{
						bought = GalvoTix.Shop.customizationItems[itemKey].Buy();
				
						if (bought)
						{
							_selectedCometStyle = GalvoTix.Customize.SelectionComet;
						}
					}
					break;
                case 1:
					itemKey = GalvoTix.Customize.SelectionTail.ToString();
					
					if (GalvoTix.Shop.customizationItems[itemKey].isBought)
					{
				        GalvoTix.Flurry.CustomizationSeleccted(itemKey);
						itemKey = null;
					
						_selectedTailStyle = GalvoTix.Customize.SelectionTail;
					}
					else
					{
						bought = GalvoTix.Shop.customizationItems[itemKey].Buy();
				
						if (bought)
						{
							_selectedTailStyle = GalvoTix.Customize.SelectionTail;
						}
					}
				    break;
				case 0:
					itemKey = GalvoTix.Customize.LatestPlanetPackLoaded.ToString();
					
					if (GalvoTix.Shop.customizationItems[itemKey].isBought)
					{
						GalvoTix.Flurry.CustomizationSeleccted(itemKey);
				        itemKey = null;
						
						_selectedThemePack = (CustomizationManager.ThemePack)_currentStyleIndex;
					}
					else
					{
						bought = GalvoTix.Shop.customizationItems[itemKey].Buy();
				
						if (bought)
						{
			        		_selectedThemePack = (CustomizationManager.ThemePack)_currentStyleIndex;
						}
					}
			 
    				break;
				}

				if (itemKey != null)
			    {
				    GalvoTix.Flurry.TransactionEvent(itemKey, bought, GalvoTix.Shop.customizationItems[itemKey].OriginalPrice, GalvoTix.Shop.customizationItems[itemKey].Factor, GalvoTix.Shop.customizationItems[itemKey].Price, false);

                    if (!bought)
                    {
						GalvoTix.Flurry.YouArePoorEvent(itemKey, GalvoTix.Shop.customizationItems[itemKey].Price, GalvoTix.Score.AvaibleTotalResourcesActual);

						if (!GalvoTix.AdManager.OfferStartDust(GalvoTix.Shop.customizationItems[itemKey].Price - GalvoTix.Score.AvaibleTotalResourcesActual, GalvoTix.Shop.customizationItems[itemKey], AdManager.AdPlatform.EveryPlay))
						{
							YouArePoor(GalvoTix.Shop.customizationItems[itemKey].Price);
							UpdateText();
						}
						else
						{	
							GalvoTix.AdManager.RegisterAdColonyOnVideoFinishedEvent(OnVideoFinished);
						}
                    }
					else
					{
						UpdateText();
					}
			    }
				else
				{
					UpdateText();
				}
				
				break;
            }
        }
	}

	private void OnVideoFinished(bool isVideoWatched)
	{
		if (isVideoWatched)
		{
			switch (_currentTabIndex)
			{
			case 2:
				_selectedCometStyle = GalvoTix.Customize.SelectionComet;
				break;
			case 1:
				_selectedTailStyle = GalvoTix.Customize.SelectionTail;
				break;
			case 0:
				_selectedThemePack = (CustomizationManager.ThemePack)_currentStyleIndex;
				break;
			}
			
			UpdateText();
		}
		
		GalvoTix.AdManager.DeregisterAdColonyOnVideoFinishedEvent(OnVideoFinished);
	}
	
	private void YouArePoorDialog(ref POINTER_INFO ptr)
    {
        if (ptr.evt == POINTER_INFO.INPUT_EVENT.TAP)
        {
            switch (ptr.hitInfo.transform.name)
            {
            case "Button No":
                OnNoButtonPressed();
                GalvoTix.Flurry.LogEvent("You_Are_Poor_NO");
                break;
            case "Button Yes":
				GalvoTix.Flurry.LogEvent("You_Are_Poor_YES");
				
			    _isBuyingResources = true;

                GalvoTix.GUI.PopUp.Close();
                GalvoTix.Input.OnBackButtonPressed += OnBackButtonPressed;
                GalvoTix.Input.OnBackButtonPressed -= OnNoButtonPressed;
				ptr.hitInfo.transform.GetComponent<UIButton>().SetControlState(UIButton.CONTROL_STATE.NORMAL);
				
				GalvoTix.instance.CurrentState = GalvoTix.States.ResourceMarket;
				GalvoTix.GUI.PanelManager.CurrentPanel.GetComponent<StoreNewPanel>().SetReturnAddres(GalvoTix.States.CustomizationPreview);

                break;
            }
        }
    }
	
	private void YouArePoor(int price)
	{
		GalvoTix.Input.OnBackButtonPressed -= OnBackButtonPressed;
		GalvoTix.Input.OnBackButtonPressed += OnNoButtonPressed;

        GalvoTix.GUI.PopUp.Show( GalvoTix.Language.GetTranslation("youArePoor"), string.Format(GalvoTix.Language.GetTranslation("youArePoorDesc"), price - GalvoTix.Score.AvaibleTotalResourcesActual), GalvoTix.Language.GetTranslation("yes"), GalvoTix.Language.GetTranslation("no"), YouArePoorDialog, null);
	}
	
	private IEnumerator SaveAndClose()
    {
        GalvoTix.Input.LockInput();
        Resources.UnloadUnusedAssets();
        GC.Collect();

		while (GalvoTix.ThreadManager.IsAnyThreadRunning())
		{
			yield return null;
		}
		
        GalvoTix.SaveLoad.Save(SaveLoadManager.Scope.Shop);

		while (GalvoTix.ThreadManager.IsAnyThreadRunning())
		{
			yield return null;
		}
		GalvoTix.instance.CurrentState = GalvoTix.States.Store;
		GalvoTix.GUI.PanelManager.CurrentPanel.GetComponent<StoreNewPanel>().GoToTab(1, 0.0f, false);
		GalvoTix.GUI.PanelManager.CurrentPanel.GetComponent<StoreNewPanel>().SetReturnAddres(_returnAddressForStorePanel);
		GalvoTix.CameraManager.SetLockZoom(7.0f);
		GalvoTix.CameraManager.SetLockFollowDistance(0.0f);

		GalvoTix.Input.UnlockInput();
	}
	
	#endregion
}
