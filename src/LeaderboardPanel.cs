/*
 * Shows a friends leaderboard from a fixed pool of row objects created once during initial
 * loading. Each time the panel is enabled, Load saves the high score and either starts a new
 * leaderboard download (at most every 300 seconds) or rebuilds rows from the data the social
 * helper already holds; without a player id it first requests the player's info and retries
 * through OnPlayerLoaded. OnLeaderboardLoaded makes each pool slot a friend row, an invite row or
 * unused, and OnDisable parks every slot again. Errors and empty results leave the panel through
 * the back handler.
 */
using System;
using System.Collections;
using Prime31;
using UnityEngine;

public class LeaderboardPanel : ObjectivesPanel
{
    // Private Vars ----------------------------------------------------------
    private Transform[] _preloadedItems;
    /// <summary>
    /// Parent for rows that are not in the list; created in Start.
    /// </summary>
    private Transform _unusedItemContainer;
    /// <summary>
    /// Invite rows keep filling slots below this index even after the friend and two invite rows.
    /// </summary>
    private int _minItemCount = 7;
    /// <summary>
    /// Seconds between downloads, compared against Time.realtimeSinceStartup.
    /// </summary>
    private float _refeshInterval = 300; // 5 Minutes
    /// <summary>
    /// Zero means no download has happened yet.
    /// </summary>
    private float _lastRefesh;
    // -----------------------------------------------------------------------

    //Public Vars ------------------------------------------------------------
    public Material profilePictureMaterial;
    // -----------------------------------------------------------------------

    // Private Functions -----------------------------------------------------
    protected override void OnEnable()
    {
        GalvoTix.Social.FacebookHelper.onLeaderboardAvatarsLoaded += OnLeaderboardLoaded;
        GalvoTix.Social.FacebookHelper.onError += onError;
        GalvoTix.Input.OnBackButtonPressed += OnBackButtonPressed;

        // Event hooks are added even while loading; everything below waits until loading has
        // ended.
        if (!GalvoTix.instance.IsLoading)
        {
            PlayTransitionSound();

            // ResetTogglesAndBack sets _isReturned when leaving. Coming from initial loading, back
            // goes to the main menu and the flag stays set; otherwise back goes to the previous
            // state and the flag is cleared.
            if (_isReturned)
            {
                if (GalvoTix.instance.PreviousState == GalvoTix.States.InitialLoading)
                {
                    _backAddress = GalvoTix.States.MainMenu;
                }
                else
                {
                    _isReturned = false;
                    _backAddress = GalvoTix.instance.PreviousState;
                }
            }

            if (_listCamera)
            {
                _listCamera.camera.enabled = true;
                _listCamera.camera.orthographicSize = 4.75f;
            }

            // GetComponentsInChildren includes the list's own transform and only active objects;
            // parked rows are not under the list and keep their layer.
            Transform[] ts = scrollList.transform.GetComponentsInChildren<Transform>();
            for (int i = 0 ; i < ts.Length ; ++i)
            {
                ts[i].gameObject.layer = 21;
            }

            ts = null;

            if (scrollList)
            {
                Load(RefreshLanguage);
            }

            // Started by name so OnDisable can stop it by the same name.
            StartCoroutine("ListAnimationUpdate");
        }
    }

    private void OnDisable()
    {
        GalvoTix.Social.FacebookHelper.onLeaderboardAvatarsLoaded -= OnLeaderboardLoaded;
        GalvoTix.Social.FacebookHelper.onError -= onError;
        GalvoTix.Input.OnBackButtonPressed -= OnBackButtonPressed;

        StopCoroutine("ListAnimationUpdate");

        // The list is emptied first, so slots are parked with removeFromList false.
        scrollList.ClearList(false);

        for (int i = 0 ; i < _preloadedItems.Length ; ++i)
        {
            AddToUnusedItems(i, false);
        }
    }
    
    protected override void Load(bool refreshLanguage)
    {
        // During initial loading only the texts below are set.
        if (GalvoTix.instance.CurrentState != GalvoTix.States.InitialLoading)
        {
            if (!string.IsNullOrEmpty(GalvoTix.Social.FacebookHelper.PlayerId))
            {
                GalvoTix.Social.FacebookHelper.SaveScore((int)GalvoTix.Score.HighScore);

                // Example: last download at 100 s. At 350 s the gap is 250 s, not above 300, so
                // rows are rebuilt from held data; at 401 s a new download starts and the wait
                // popup stays until OnLeaderboardLoaded or onError closes it.
                if (_lastRefesh == 0 || Time.realtimeSinceStartup - _lastRefesh > _refeshInterval)
                {
                    _lastRefesh = Time.realtimeSinceStartup;

                    GalvoTix.Social.FacebookHelper.GetLeaderBoard();
                    GalvoTix.GUI.PopUp.Show(GalvoTix.Language.GetTranslation("connecting"), GalvoTix.Language.GetTranslation("pleaseWait"), null);
                }
                else
                {
                    OnLeaderboardLoaded();
                }
            }
            else
            {
                // One-shot subscription: OnPlayerLoaded removes itself, then closes the popup or
                // reruns Load, which now takes the branch above.
                GalvoTix.Social.FacebookHelper.onPlayerLoaded += OnPlayerLoaded;
                GalvoTix.GUI.PopUp.Show(GalvoTix.Language.GetTranslation("connecting"), GalvoTix.Language.GetTranslation("pleaseWait"), null);
                GalvoTix.Social.FacebookHelper.GetMyInfo();
            }
        }

        if (refreshLanguage)
        {
            transform.FindChild("Group/Button Back").GetComponent<UIButton>().Text = GalvoTix.Language.GetTranslation("back");
            transform.FindChild("Group/Title").GetComponent<DynamicFontSizeSpriteText>().Text = GalvoTix.Language.GetTranslation("social");
        }
    }

    private void OnPlayerLoaded()
    {
        GalvoTix.Social.FacebookHelper.onPlayerLoaded -= OnPlayerLoaded;

        if (string.IsNullOrEmpty(GalvoTix.Social.FacebookHelper.PlayerId))
        {
            GalvoTix.GUI.PopUp.Close();
        }
        else
        {
            Load(false);
        }
    }

    /// <summary>
    /// Any social error closes the popup and leaves the panel through the back handler.
    /// </summary>
    private void onError(string error)
    {
        Utils.logObject(error);
        GalvoTix.GUI.PopUp.Close();
        OnBackButtonPressed();
    }

    private void OnLeaderboardLoaded()
    {
        // The rows read the helper's parallel user lists, so the local score is set and the lists
        // sorted first.
        GalvoTix.Social.FacebookHelper.SetLocalUserScore(GalvoTix.Score.HighScore);
        GalvoTix.Social.FacebookHelper.SortUserListByScore();

        scrollList.BeginBatch();
        for (int i = 0; i < _preloadedItems.Length; ++i)
        {
            // With LeaderboardCount = 3, slots 0-2 are friends, 3 and 4 pass the count + 1 test, 5
            // and 6 pass the minimum of 7, and later slots are parked. With a count of 8, slots
            // 0-7 are friends, 8 and 9 invites.
            if (i < GalvoTix.Social.FacebookHelper.LeaderboardCount)
            {
                AddItemToList(i);
            }
            else if (i <= GalvoTix.Social.FacebookHelper.LeaderboardCount + 1 || i < _minItemCount)
            {
                AddInviteButton(i);
            }
            else
            {
                AddToUnusedItems(i, true);
            }
        }
        scrollList.EndBatch();

        // An empty list swaps the wait popup for a connection-failed message whose OK closes it
        // and leaves the panel.
        if (scrollList.transform.childCount == 0)
        {
            GalvoTix.GUI.PopUp.Close();
            GalvoTix.GUI.PopUp.Show(GalvoTix.Language.GetTranslation("connectionFailed"), GalvoTix.Language.GetTranslation("connectionFailedDesc"), "OK", (ref POINTER_INFO a) =>
            {
                GalvoTix.GUI.PopUp.Close();
                OnBackButtonPressed();
            }, null);
        }
        else
        {
            GalvoTix.GUI.PopUp.Close();
        }
    }

    private void PreloadListWithItems()
    {
        // Two slots beyond the friend maximum leave room for invite rows after a full friend list.
        _preloadedItems = new Transform[GalvoTix.Social.FacebookHelper.MaxFriendToDownload + 2];
        for (int i = 0; i < _preloadedItems.Length; ++i)
        {
            _preloadedItems[i] = ((GameObject)Instantiate(itemPrefab)).transform;
            // A material copy per row means later writes to sharedMaterial change only that row's
            // picture.
            _preloadedItems[i].FindChild("Picture Box/Picture").renderer.material = (Material)Instantiate(profilePictureMaterial);
            _preloadedItems[i].parent = _unusedItemContainer;
        }
    }

    private void AddToUnusedItems(int currentItem, bool removeFromList)
    {
        // Only slots below LeaderboardCount are removed from the list; every slot is then parked,
        // its avatar cleared and its object deactivated.
        if (removeFromList && currentItem < GalvoTix.Social.FacebookHelper.LeaderboardCount)
        {
            scrollList.RemoveItem(_preloadedItems[currentItem].GetComponent<UIListItemContainer>(), false);
        }

        _preloadedItems[currentItem].parent = _unusedItemContainer;
        _preloadedItems[currentItem].FindChild("Picture Box/Picture").renderer.sharedMaterial.SetTexture("_MainTex", null);
        _preloadedItems[currentItem].gameObject.SetActive(false);
    }

    private void AddInviteButton(int currentItem)
    {
        // Pooled rows may have been friend rows before, so every visual property is reset; the
        // picture's input delegate routes taps to OnPressDelegate, which sends an invite.
        _preloadedItems[currentItem].name = "Invite " + currentItem;
        _preloadedItems[currentItem].FindChild("Name").GetComponent<SpriteText>().Text = GalvoTix.Language.GetTranslation("socialInvite");
        _preloadedItems[currentItem].FindChild("Score").GetComponent<SpriteText>().Text = GalvoTix.Language.GetTranslation("socialInviteText");
        _preloadedItems[currentItem].FindChild("Picture Box/Picture").renderer.sharedMaterial.SetTexture("_MainTex", null);
        _preloadedItems[currentItem].FindChild("Picture Box/Rank").GetComponent<SpriteText>().Text = (currentItem + 1).ToString();
        _preloadedItems[currentItem].FindChild("Line Above").GetComponent<UIButton>().Hide(true);
        _preloadedItems[currentItem].FindChild("Picture Box/Picture").renderer.sharedMaterial.SetColor("_Color", new Color(1, 1, 1, 1));
        _preloadedItems[currentItem].FindChild("Picture Box").GetComponent<UIStateToggleBtn>().SetToggleState(2);
        _preloadedItems[currentItem].FindChild("Picture Box").GetComponent<UIStateToggleBtn>().SetInputDelegate(OnPressDelegate);

        scrollList.AddItem(_preloadedItems[currentItem].gameObject);
    }

    protected void AddItemToList(int currentItem)
    {
        // The object name is the user id, compared with PlayerId below to find the local player.
        _preloadedItems[currentItem].name = GalvoTix.Social.FacebookHelper.userListIds[currentItem];
        _preloadedItems[currentItem].FindChild("Name").GetComponent<SpriteText>().Text = GalvoTix.Social.FacebookHelper.userListNames[currentItem];
        _preloadedItems[currentItem].FindChild("Score").GetComponent<DynamicFontSizeSpriteText>().Text = GalvoTix.Social.FacebookHelper.userListScores[currentItem].ToString();
        _preloadedItems[currentItem].FindChild("Picture Box/Picture").renderer.sharedMaterial.SetTexture("_MainTex", GalvoTix.Social.FacebookHelper.userListAvatars[currentItem]);

        // With MaxFriendToDownload = 10, index 9 shows 10 and index 10 or higher shows the literal
        // text 10+.
        if (currentItem >= GalvoTix.Social.FacebookHelper.MaxFriendToDownload)
        {
            _preloadedItems[currentItem].FindChild("Picture Box/Rank").GetComponent<SpriteText>().Text = "10+";
        }
        else
        {
            _preloadedItems[currentItem].FindChild("Picture Box/Rank").GetComponent<SpriteText>().Text = (currentItem + 1).ToString();
        }

        // A slot that was an invite row must no longer invite on tap.
        _preloadedItems[currentItem].FindChild("Picture Box").GetComponent<UIStateToggleBtn>().SetInputDelegate(null);

        if (!string.IsNullOrEmpty(GalvoTix.Social.FacebookHelper.PlayerId) && _preloadedItems[currentItem].name.Equals(GalvoTix.Social.FacebookHelper.PlayerId))
        {
            // Rows are filled in ascending order, so the row above is already set and its lower
            // line is hidden while this row shows its upper line.
            if (currentItem > 0)
            {
                _preloadedItems[currentItem - 1].FindChild("Line Below").GetComponent<UIStateToggleBtn>().Hide(true);
            }

            _preloadedItems[currentItem].FindChild("Picture Box/Rank").GetComponent<SpriteText>().SetColor(new Color(1, 1, 0));
            _preloadedItems[currentItem].FindChild("Line Above").GetComponent<UIButton>().Hide(false);
            _preloadedItems[currentItem].FindChild("Line Below").GetComponent<UIStateToggleBtn>().SetToggleState(1);
            _preloadedItems[currentItem].FindChild("Picture Box/Picture").renderer.sharedMaterial.SetColor("_Color", new Color(0.55f, 0.55f, 0.55f, 1));
            _preloadedItems[currentItem].FindChild("Picture Box").GetComponent<UIStateToggleBtn>().SetToggleState(1);
        }
        else
        {
            // The slot may have held the local player before, so every highlight setting is
            // undone.
            _preloadedItems[currentItem].FindChild("Picture Box/Rank").GetComponent<SpriteText>().SetColor(new Color(1, 1, 1));
            _preloadedItems[currentItem].FindChild("Line Above").GetComponent<UIButton>().Hide(true);
            _preloadedItems[currentItem].FindChild("Picture Box/Picture").renderer.sharedMaterial.SetColor("_Color", new Color(0.45f, 0.45f, 0.45f, 1));
            _preloadedItems[currentItem].FindChild("Line Below").GetComponent<UIStateToggleBtn>().Hide(false);
            _preloadedItems[currentItem].FindChild("Line Below").GetComponent<UIStateToggleBtn>().SetToggleState(0);
            _preloadedItems[currentItem].FindChild("Picture Box").GetComponent<UIStateToggleBtn>().SetToggleState(0);
        }

        scrollList.AddItem(_preloadedItems[currentItem].gameObject);
    }

    protected override void Start()
    {
        // The pool and its container are built only when Start runs during initial loading; Load
        // then sets only the texts.
        if (GalvoTix.instance.CurrentState == GalvoTix.States.InitialLoading)
        {
            _unusedItemContainer = new GameObject("Unused Items").transform;
            _unusedItemContainer.parent = _transform;
            PreloadListWithItems();
        }

        Load(true);
    }

    /// <summary>
    /// Taps only: the back button leaves and a picture tap sends an invite; friend rows clear their
    /// picture delegate.
    /// </summary>
    protected override void OnPressDelegate(ref POINTER_INFO ptr)
    {
        if (ptr.evt == POINTER_INFO.INPUT_EVENT.TAP)
        {
            switch (ptr.hitInfo.transform.name)
            {
                case "Button Back":
                    OnBackButtonPressed();
                    break;
                case "Picture Box":
                    GalvoTix.Social.FacebookHelper.InvitePlayer();
                    break;
            }
        }
    }

    /// <summary>
    /// Waits for the end of the frame, resets the scroll, marks the panel as returned for the next
    /// OnEnable, then switches to _backAddress.
    /// </summary>
    protected override IEnumerator ResetTogglesAndBack()
    {
        yield return new WaitForEndOfFrame();
        scrollList.ScrollListTo(0);
        _isReturned = true;
        GalvoTix.instance.CurrentState = _backAddress;
    }
    // -----------------------------------------------------------------------
}
