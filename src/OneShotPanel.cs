/*
 * Builds a pre-run boost list with one row per entry of the shop's oneShotItems, and lets the
 * player buy or give back each boost before starting. Start spawns the rows and wires every button
 * to OnPressDelegate, which routes taps by the tapped object's name. Item rows are found through
 * their row name, which is the item key. Buying switches the matching perk on, selling switches it
 * off, and leaving through back sells everything. A failed purchase leads either to an ad offer or
 * to a "you are poor" popup, and while either is pending the back and swipe handlers are swapped;
 * the dialog and ad callbacks put them back.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Pre-run boost shop. Each entry of GalvoTix.Shop.oneShotItems gets one row, and the row's
/// GameObject name is the item key, which the handlers read back to find the item.
/// </summary>
public class OneShotPanel : BasePanel
{
	/// <summary>
	/// Resource counter label, found in Start and rewritten by Update only when the value changes.
	/// </summary>
	private SpriteText _resourceText;

	/// <summary>
	/// Starts at -1 so the first Update always writes the label, as long as the resource count
	/// itself is not -1.
	/// </summary>
	private int _oldResource = -1;

	/// <summary>
	/// Row prefab, cloned once per shop item; Load and the handlers expect it to have "Icon Part"
	/// and "Desc Part" children, found by path.
	/// </summary>
	public GameObject _oneShotItem;

	/// <summary>
	/// Icon prefab placed under each row's Icon Part, with its toggle state set to the item key.
	/// </summary>
	public GameObject iconPreFab;

	private void Start()
	{
		Transform group = _transform.FindChild("Group");
		// First row's local position; each later row sits 2.5 units lower, so the third row lands
		// at y = 3.962989 - 5.0 = -1.037011.
		Vector3 localPosition = new Vector3(0f, 3.962989f, -1f);
		foreach (KeyValuePair<string, ShopManager.SellableShopItem> oneShotItem in GalvoTix.Shop.oneShotItems)
		{
			GameObject row = UnityEngine.Object.Instantiate(_oneShotItem) as GameObject;
			// The tap handler goes on the first UIStateToggleBtn under the row; OnPressDelegate
			// reads the tapped object's parent name as the key.
			row.GetComponentInChildren<UIStateToggleBtn>().AddInputDelegate(OnPressDelegate);
			row.transform.parent = group;
			row.transform.localPosition = localPosition;
			// Load, OnEnable, OnVideoFinished and OnPressDelegate all rebuild "Group/<key>/..."
			// paths from this name, so a key must work as a path segment.
			row.name = oneShotItem.Key;
			GameObject icon = UnityEngine.Object.Instantiate(iconPreFab) as GameObject;
			// The icon's look is chosen by a toggle state named after the item key.
			icon.GetComponent<UIStateToggleBtn>().SetToggleState(oneShotItem.Key);
			icon.transform.parent = row.transform.FindChild("Icon Part");
			icon.transform.localPosition = new Vector3(0f, 0.07f, -0.2f);
			icon.transform.localScale = new Vector3(0.5f, 0.5f, 0.5f);
			localPosition = new Vector3(0f, localPosition.y - 2.5f, -1f);
		}
		// Play and Back icons switch to their looping state only after the slide-in transition
		// ends.
		GetComponent<UIPanel>().GetTransition(UIPanelManager.SHOW_MODE.BringInForward).AddTransitionEndDelegate(OnBringInForwardEnd);
		_resourceText = _transform.FindChild("TopCenter/Resource/control_text").GetComponent<SpriteText>();
		_transform.FindChild("TopCenter/Resource/+ Button").GetComponent<UIButton>().AddInputDelegate(OnPressDelegate);
		_transform.FindChild("Play Icon").GetComponent<UIStateToggleBtn>().AddInputDelegate(OnPressDelegate);
		_transform.FindChild("Back Icon").GetComponent<UIStateToggleBtn>().AddInputDelegate(OnPressDelegate);
		// Start always fills in titles and descriptions; OnEnable passes the inherited
		// RefreshLanguage flag instead.
		Load(refreshLanguage: true);
	}

	private void OnBringInForwardEnd(EZTransition transition)
	{
		_transform.FindChild("Play Icon").GetComponent<UIStateToggleBtn>().SetToggleState("Loop");
		_transform.FindChild("Back Icon").GetComponent<UIStateToggleBtn>().SetToggleState("Loop");
	}

	private void Update()
	{
		// The string is formatted only when the value changes, with six-digit padding, so 42 shows
		// as ×000042.
		if (_oldResource != GalvoTix.Score.AvaibleTotalResourcesForShow)
		{
			_resourceText.Text = string.Format("×{0:000000}", GalvoTix.Score.AvaibleTotalResourcesForShow);
			_oldResource = GalvoTix.Score.AvaibleTotalResourcesForShow;
		}
	}

	private void OnEnable()
	{
		// Skipped while loading, unless the previous state was Restarting; the back-button
		// subscription at the end runs in both cases.
		if (!GalvoTix.instance.IsLoading || GalvoTix.instance.PreviousState == GalvoTix.States.Restarting)
		{
			if (!GalvoTix.Game.isVirgin)
			{
				GalvoTix.Social.ShowRateUsDialog(onRateUsDialogClosed);
			}
			// With a popup already open, the swipes are added later by onRateUsDialogClosed
			// instead.
			if (!GalvoTix.GUI.PopUp.IsShown)
			{
				GalvoTix.Input.OnSwipeLeft += OnSwipeLeft;
				GalvoTix.Input.OnSwipeRight += OnSwipeRight;
			}
			GalvoTix.Perk.NoHurry.Reset();
			GalvoTix.Perk.MosesOfTheUniverse.Reset();
			// Load resets every row to Normal and clears every isBought flag, so choices from an
			// earlier visit do not carry over.
			Load(RefreshLanguage);
			PlayTransitionSound();
			// If ads are enabled, a 5% roll grants one boost for free.
			if (GalvoTix.AdManager.isAdsEnabled && UnityEngine.Random.Range(0f, 1f) < 0.05f)
			{
				// Index 0 to 3 in the dictionary's enumeration order; the loop stops at that
				// entry.
				int giftIndex = UnityEngine.Random.Range(0, 4);
				int index = 0;
				foreach (KeyValuePair<string, ShopManager.SellableShopItem> oneShotItem in GalvoTix.Shop.oneShotItems)
				{
					if (index == giftIndex)
					{
						// The balance is read, raised by the price and set back after Buy, so it
						// ends where it started whatever Buy deducts: with 200 held and a price of
						// 500, it is 700 before Buy and 200 after SetResources.
						int avaibleTotalResourcesActual = GalvoTix.Score.AvaibleTotalResourcesActual;
						GalvoTix.Score.AddResource(oneShotItem.Value.Price);
						oneShotItem.Value.Buy();
						GalvoTix.Score.SetResources(avaibleTotalResourcesActual);
						string key = oneShotItem.Key;
						// This is the same key-to-perk mapping as the switches below, and "pinch"
						// enables MosesOfTheUniverse. An unlisted key enables no perk, but its row
						// is still selected.
						if (key != null)
						{
							if (key != "ouroburos")
							{
								if (key != "pinch")
								{
									if (key != "fertility")
									{
										if (key == "noHurry")
										{
											GalvoTix.Perk.NoHurry.IsEnabled = true;
										}
									}
									else
									{
										GalvoTix.Perk.Fertility.IsEnabled = true;
									}
								}
								else
								{
									GalvoTix.Perk.MosesOfTheUniverse.IsEnabled = true;
								}
							}
							else
							{
								GalvoTix.Perk.Ouroburos.IsEnabled = true;
							}
						}
						UIStateToggleBtn iconPart = _transform.FindChild("Group/" + key + "/Icon Part").GetComponent<UIStateToggleBtn>();
						iconPart.SetToggleState("Selected");
						// Both the toggle state and the display state are set, so the row shows
						// Selected at once.
						iconPart.SetState(iconPart.GetStateIndex("Selected"));
						break;
					}
					index++;
				}
				// Swipes are off while the gift popup is open; GiftDialog adds them back on tap.
				GalvoTix.Input.OnSwipeLeft -= OnSwipeLeft;
				GalvoTix.Input.OnSwipeRight -= OnSwipeRight;
				GalvoTix.GUI.PopUp.Show(GalvoTix.Language.GetTranslation("adsGiftTitle"), GalvoTix.Language.GetTranslation("adsGiftDesc"), "ok", GiftDialog);
			}
		}
		// Added on every enable and removed in OnDisable, which keeps the pair balanced.
		GalvoTix.Input.OnBackButtonPressed += OnBackButtonPressed;
	}

	private void OnDisable()
	{
		GalvoTix.Input.OnSwipeLeft -= OnSwipeLeft;
		GalvoTix.Input.OnSwipeRight -= OnSwipeRight;
		GalvoTix.Input.OnBackButtonPressed -= OnBackButtonPressed;
	}

	/// <summary>
	/// Adds the swipes held back in OnEnable, whatever isRated is.
	/// </summary>
	private void onRateUsDialogClosed(bool isRated)
	{
		GalvoTix.Input.OnSwipeLeft += OnSwipeLeft;
		GalvoTix.Input.OnSwipeRight += OnSwipeRight;
	}

	private void OnSwipeLeft(bool isDragging)
	{
		// Swipe left starts the run and swipe right acts as back, but only while the game state is
		// OneShot.
		if (GalvoTix.instance.CurrentState == GalvoTix.States.OneShot)
		{
			OnPressPlay();
		}
	}

	private void OnSwipeRight(bool isDragging)
	{
		if (GalvoTix.instance.CurrentState == GalvoTix.States.OneShot)
		{
			OnBackButtonPressed();
		}
	}

	/// <summary>
	/// Goes over every shop entry. Title and description are rewritten only when refreshLanguage is
	/// set, while the price is always rewritten (N0, so 1500 shows as 1,500 with the culture's
	/// separator), the row reset to Normal and isBought cleared.
	/// </summary>
	protected override void Load(bool refreshLanguage)
	{
		foreach (KeyValuePair<string, ShopManager.SellableShopItem> oneShotItem in GalvoTix.Shop.oneShotItems)
		{
			UIStateToggleBtn iconPart = GameObject.Find(string.Format("Group/{0}/Icon Part", oneShotItem.Key)).GetComponent<UIStateToggleBtn>();
			if (refreshLanguage)
			{
				_transform.FindChild(string.Format("Group/{0}/Desc Part/Title", oneShotItem.Key)).GetComponent<SpriteText>().Text = GalvoTix.Language.GetTranslation(oneShotItem.Key);
				_transform.FindChild(string.Format("Group/{0}/Desc Part/Desc", oneShotItem.Key)).GetComponent<SpriteText>().Text = GalvoTix.Language.GetTranslation(oneShotItem.Key + "Desc");
			}
			_transform.FindChild(string.Format("Group/{0}/Icon Part/Price/Price Value", oneShotItem.Key)).GetComponent<SpriteText>().Text = oneShotItem.Value.Price.ToString("N0");
			iconPart.SetToggleState("Normal");
			oneShotItem.Value.isBought = false;
		}
	}

	private void OnNoButtonPressed()
	{
		// Closes the popup and gives the back button back to the panel, undoing the swap made
		// after a failed Buy.
		GalvoTix.GUI.PopUp.Close();
		GalvoTix.Input.OnBackButtonPressed += OnBackButtonPressed;
		GalvoTix.Input.OnBackButtonPressed -= OnNoButtonPressed;
	}

	private void GiftDialog(ref POINTER_INFO ptr)
	{
		// A tap closes the gift popup and restores the swipes removed in OnEnable.
		if (ptr.evt == POINTER_INFO.INPUT_EVENT.TAP)
		{
			GalvoTix.GUI.PopUp.Close();
			GalvoTix.Input.OnSwipeLeft += OnSwipeLeft;
			GalvoTix.Input.OnSwipeRight += OnSwipeRight;
		}
	}

	private void YouArePoorDialog(ref POINTER_INFO ptr)
	{
		if (ptr.evt != POINTER_INFO.INPUT_EVENT.TAP)
		{
			return;
		}
		// Both popup buttons share this delegate, so the tapped name tells them apart; other names
		// do nothing.
		string name = ptr.hitInfo.transform.name;
		if (name != "Button No")
		{
			if (name == "Button Yes")
			{
				// Yes restores swipes and back, resets the button look, closes the popup and opens
				// the resource market.
				GalvoTix.Input.OnSwipeLeft += OnSwipeLeft;
				GalvoTix.Input.OnSwipeRight += OnSwipeRight;
				GalvoTix.Input.OnBackButtonPressed += OnBackButtonPressed;
				GalvoTix.Input.OnBackButtonPressed -= OnNoButtonPressed;
				ptr.hitInfo.transform.GetComponent<UIButton>().SetControlState(UIButton.CONTROL_STATE.NORMAL);
				GalvoTix.GUI.PopUp.Close();
				GalvoTix.instance.CurrentState = GalvoTix.States.ResourceMarket;
			}
		}
		else
		{
			// No restores the swipes here; OnNoButtonPressed closes the popup and restores back.
			GalvoTix.Input.OnSwipeLeft += OnSwipeLeft;
			GalvoTix.Input.OnSwipeRight += OnSwipeRight;
			OnNoButtonPressed();
		}
	}

	private void OnVideoFinished(bool isVideoWatched)
	{
		// Unhooks both ad callbacks and restores back. Then every entry whose isBought flag is set
		// gets its row selected and its perk enabled, whatever isVideoWatched is.
		GalvoTix.AdManager.DeregisterOnDeclineEvent(OnVideoDecline);
		GalvoTix.AdManager.DeregisterAdColonyOnVideoFinishedEvent(OnVideoFinished);
		GalvoTix.Input.OnBackButtonPressed += OnBackButtonPressed;
		GalvoTix.Input.OnBackButtonPressed -= OnNoButtonPressed;
		foreach (KeyValuePair<string, ShopManager.SellableShopItem> oneShotItem in GalvoTix.Shop.oneShotItems)
		{
			if (!oneShotItem.Value.isBought)
			{
				continue;
			}
			UIStateToggleBtn iconPart = _transform.FindChild("Group/" + oneShotItem.Key + "/Icon Part").GetComponent<UIStateToggleBtn>();
			iconPart.SetToggleState("Selected");
			iconPart.SetState(iconPart.GetStateIndex("Selected"));
			switch (oneShotItem.Key)
			{
			case "ouroburos":
				GalvoTix.Perk.Ouroburos.IsEnabled = true;
				break;
			case "pinch":
				GalvoTix.Perk.MosesOfTheUniverse.IsEnabled = true;
				break;
			case "fertility":
				GalvoTix.Perk.Fertility.IsEnabled = true;
				break;
			case "noHurry":
				GalvoTix.Perk.NoHurry.IsEnabled = true;
				break;
			}
		}
	}

	/// <summary>
	/// After a decline, back is handed back to the panel, undoing the swap made before the offer.
	/// </summary>
	private void OnVideoDecline()
	{
		GalvoTix.Input.OnBackButtonPressed += OnBackButtonPressed;
		GalvoTix.Input.OnBackButtonPressed -= OnNoButtonPressed;
		GalvoTix.AdManager.DeregisterOnDeclineEvent(OnVideoDecline);
		GalvoTix.AdManager.DeregisterAdColonyOnVideoFinishedEvent(OnVideoFinished);
	}

	private void OnPressDelegate(ref POINTER_INFO ptr)
	{
		if (ptr.evt != POINTER_INFO.INPUT_EVENT.TAP)
		{
			return;
		}
		string name = ptr.hitInfo.transform.name;
		if (name == null)
		{
			return;
		}
		// "Play Icon" starts the run, "Back Icon" acts as back, "+ Button" opens the market, and
		// any other name is treated as an item icon inside a row named by its key.
		if (name != "Play Icon")
		{
			if (name != "Back Icon")
			{
				if (name != "+ Button")
				{
					UIStateToggleBtn iconPart = ptr.hitInfo.transform.GetComponent<UIStateToggleBtn>();
					string itemKey = ptr.hitInfo.transform.parent.name;
					// A non-zero state is handled as a buy attempt and state 0 as a sale.
					if (iconPart.StateNum != 0)
					{
						if (!GalvoTix.Shop.oneShotItems[itemKey].Buy())
						{
							// When Buy fails, back is swapped to OnNoButtonPressed before the ad
							// offer, which gets the shortfall: with a price of 500 and 200 held,
							// it is offered 300.
							GalvoTix.Input.OnBackButtonPressed -= OnBackButtonPressed;
							GalvoTix.Input.OnBackButtonPressed += OnNoButtonPressed;
							if (!GalvoTix.AdManager.OfferStartDust(GalvoTix.Shop.oneShotItems[itemKey].Price - GalvoTix.Score.AvaibleTotalResourcesActual, GalvoTix.Shop.oneShotItems[itemKey], AdManager.AdPlatform.EveryPlay))
							{
								// If no offer is made, the poor popup opens with swipes removed.
								// Its text carries the same shortfall, and the row returns to
								// Normal.
								GalvoTix.Input.OnSwipeLeft -= OnSwipeLeft;
								GalvoTix.Input.OnSwipeRight -= OnSwipeRight;
								GalvoTix.GUI.PopUp.Show(GalvoTix.Language.GetTranslation("youArePoor"), string.Format(GalvoTix.Language.GetTranslation("youArePoorDesc"), GalvoTix.Shop.oneShotItems[itemKey].Price - GalvoTix.Score.AvaibleTotalResourcesActual), GalvoTix.Language.GetTranslation("yes"), GalvoTix.Language.GetTranslation("no"), YouArePoorDialog);
								iconPart.SetToggleState("Normal");
								iconPart.SetState(iconPart.GetStateIndex("Normal"));
							}
							else
							{
								// An offer was made. The row stays Normal until OnVideoFinished
								// selects it, and either ad callback unregisters both.
								iconPart.SetToggleState("Normal");
								iconPart.SetState(iconPart.GetStateIndex("Normal"));
								GalvoTix.AdManager.RegisterOnDeclineEvent(OnVideoDecline);
								GalvoTix.AdManager.RegisterAdColonyOnVideoFinishedEvent(OnVideoFinished);
							}
						}
						else
						{
							switch (itemKey)
							{
							case "ouroburos":
								GalvoTix.Perk.Ouroburos.IsEnabled = true;
								break;
							case "pinch":
								GalvoTix.Perk.MosesOfTheUniverse.IsEnabled = true;
								break;
							case "fertility":
								GalvoTix.Perk.Fertility.IsEnabled = true;
								break;
							case "noHurry":
								GalvoTix.Perk.NoHurry.IsEnabled = true;
								break;
							}
							iconPart.SetToggleState("Selected");
							iconPart.SetState(iconPart.GetStateIndex("Selected"));
						}
					}
					else
					{
						// Selling switches the item's perk back off.
						GalvoTix.Shop.oneShotItems[itemKey].Sell();
						switch (itemKey)
						{
						case "ouroburos":
							GalvoTix.Perk.Ouroburos.IsEnabled = false;
							break;
						case "pinch":
							GalvoTix.Perk.MosesOfTheUniverse.IsEnabled = false;
							break;
						case "fertility":
							GalvoTix.Perk.Fertility.IsEnabled = false;
							break;
						case "noHurry":
							GalvoTix.Perk.NoHurry.IsEnabled = false;
							break;
						}
					}
				}
				else
				{
					// The market button resets Indecisive like Play does, and resets its own look
					// before the state change.
					GalvoTix.Objectives.Indecisive = 0;
					ptr.hitInfo.transform.GetComponent<UIButton>().SetControlState(UIButton.CONTROL_STATE.NORMAL);
					GalvoTix.instance.CurrentState = GalvoTix.States.ResourceMarket;
				}
			}
			else
			{
				OnBackButtonPressed();
			}
		}
		else
		{
			OnPressPlay();
		}
	}

	private void OnPressPlay()
	{
		// Ignored while UI input is blocked or input is locked; OnBackButtonPressed uses the same
		// guard.
		if (!GalvoTix.GUI.UiManager.blockInput && !GalvoTix.Input.IsLocked)
		{
			GalvoTix.Objectives.Indecisive = 0;
			GalvoTix.instance.CurrentState = GalvoTix.States.Playing;
		}
	}

	protected override void OnBackButtonPressed()
	{
		if (!GalvoTix.GUI.UiManager.blockInput && !GalvoTix.Input.IsLocked)
		{
			// Back raises Indecisive, which Play and the market button reset to 0. Every boost is
			// sold and all four perks are switched off before the main menu loads.
			GalvoTix.Objectives.Indecisive++;
			foreach (KeyValuePair<string, ShopManager.SellableShopItem> oneShotItem in GalvoTix.Shop.oneShotItems)
			{
				oneShotItem.Value.Sell();
			}
			GalvoTix.Perk.Ouroburos.IsEnabled = false;
			GalvoTix.Perk.MosesOfTheUniverse.IsEnabled = false;
			GalvoTix.Perk.Fertility.IsEnabled = false;
			GalvoTix.Perk.NoHurry.IsEnabled = false;
			GalvoTix.instance.CurrentState = GalvoTix.States.MainMenu;
		}
	}
}
