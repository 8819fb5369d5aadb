using UnityEngine;

/// <summary>
/// Drives the menu panels, the HUD, the centre honeycomb and the quit dialog from GalvoTix state
/// changes. It reacts only to the state just entered, and it often branches on PreviousState to
/// choose how the old panel leaves.
/// </summary>
public class GUIManager : StateMachineBase
{
    #region Variables
    private UIManager uiManager;
    public UIManager UiManager
    {
        get { return uiManager; }
    }
	
	private UIPanelManager panelManager;
    public UIPanelManager PanelManager
    {
        get { return panelManager; }
    }

    private PopUpPanel popUp;
    public PopUpPanel PopUp
    {
        get { return popUp; }
    }

    private InGameHud inGameHud;
    public InGameHud InGameHud
    {
        get { return inGameHud; }
    }

    private UIPanel honeyComb;
    public UIPanel HoneyComb
    {
        get { return honeyComb; }
    }

    private LoadingPanel loadingPanel;
    public LoadingPanel LoadingPanel
    {
        get { return loadingPanel; }
    }
    #endregion

    #region Unity_Methods
    private void Awake()
    {
        // The paths are fixed scene paths under the UI camera. If a GameObject is renamed or
        // moved, Find returns null and the GetComponent call throws in Awake.
        panelManager = GameObject.Find("[]UI Camera/Panel Manager").GetComponent<UIPanelManager>();
        inGameHud = GameObject.Find("[]UI Camera/Game HUD").GetComponent<InGameHud>();
        honeyComb = GameObject.Find("[]UI Camera/Honeycomb").GetComponent<UIPanel>();
        popUp = GameObject.Find("[]UI Camera/Popup").GetComponent<PopUpPanel>();
        loadingPanel = GameObject.Find("[]UI Camera/Loading Panel").GetComponent<LoadingPanel>();
        uiManager = GameObject.Find("[]UIManager").GetComponent<UIManager>();

        // Di default la honeycomb al centro è invisibile fino alla prima volta che ci sarà bisogno di farla 
        // comparire
        honeyComb.gameObject.SetActive(false);
    }

    private void Start()
    {
        // Subscribed in Start, so GalvoTix.instance must already exist by then. No matching
        // unsubscribe is shown, so the handler keeps running for as long as GalvoTix holds it.
        GalvoTix.instance.OnStateChanged += GalvoTix_OnStateChanged;

        // At first, the HUD is not visible.
        inGameHud.gameObject.SetActive(false);
        // The popup stays hidden until the Closing state calls Show on it.
        popUp.gameObject.SetActive(false);
    }
    #endregion

    #region Custom_Events
    private void GalvoTix_OnStateChanged()
    {
        switch (GalvoTix.instance.CurrentState)
        {
            case GalvoTix.States.Objectives:
                {
                    // The panel is activated before it is scaled to zero, so SmoothBringIn has a
                    // live object to animate. The zero scale is the starting size that the
                    // animation grows from.
                    panelManager.GetPanel((int)UIPanelManager.PanelName.Objective).gameObject.SetActive(true);
                    panelManager.GetPanel((int)UIPanelManager.PanelName.Objective).transform.localScale = new Vector3(0, 0, 0);
                    panelManager.GetPanel((int)UIPanelManager.PanelName.Objective).GetComponent<ObjectivesPanel>().SmoothBringIn();
                }
                break;
            case GalvoTix.States.Settings:
                {
					// Each menu visit may complete a secret objective. This call runs on every
					// entry into the state, not just the first.
					GalvoTix.Objectives.TryCompleteObjective("visitSettings", 1f, ObjectivesManager.ObjectiveType.Secret);
                    // When coming from Objectives, the objectives panel runs its own animated
                    // dismiss and is passed the Settings index to open next, instead of using the
                    // panel manager's slide.
                    if (GalvoTix.instance.PreviousState == GalvoTix.States.Objectives)
                    {
                        panelManager.GetPanel((int)UIPanelManager.PanelName.Objective).GetComponent<ObjectivesPanel>().SmoothDismiss((int)UIPanelManager.PanelName.Settings);
                    }
                    else if (panelManager.CurrentPanel != panelManager.GetPanel((int)UIPanelManager.PanelName.Settings))
                    {
                        panelManager.Dismiss(UIPanelManager.MENU_DIRECTION.Left);
                        panelManager.BringIn((int)UIPanelManager.PanelName.Settings);
                    }
                }
                break;
            case GalvoTix.States.Stats:
                {
                    panelManager.Dismiss(UIPanelManager.MENU_DIRECTION.Left);
                    panelManager.BringIn((int)UIPanelManager.PanelName.Stats);
                }
                break;
            case GalvoTix.States.Info:
                {
					GalvoTix.Objectives.TryCompleteObjective("visitAbout", 1f, ObjectivesManager.ObjectiveType.Secret);
                    panelManager.Dismiss(UIPanelManager.MENU_DIRECTION.Left);
                    panelManager.BringIn((int)UIPanelManager.PanelName.Info);
                }
                break;
            case GalvoTix.States.LeaderBoard:
                {
                    // mentre qui, quando sto andando in leaderboard, non devono sparire poi gli elementi dello store
                    panelManager.Dismiss(UIPanelManager.MENU_DIRECTION.Left);

                    // e loro vengono mossi al centro e facendo entrare il relativo elemento del background
                    panelManager.BringIn((int)UIPanelManager.PanelName.Leaderboard);
                }
                break;
            case GalvoTix.States.Secrets:
                {
					GalvoTix.Objectives.TryCompleteObjective("youFoundIt", 1f, ObjectivesManager.ObjectiveType.Secret);
					panelManager.GetPanel((int)UIPanelManager.PanelName.Secrets).gameObject.SetActive(true);
					panelManager.GetPanel((int)UIPanelManager.PanelName.Secrets).transform.localScale = new Vector3(0, 0, 0);
					panelManager.GetPanel((int)UIPanelManager.PanelName.Secrets).GetComponent<SecretsPanel>().SmoothBringIn();
                }
                break;
            case GalvoTix.States.Store:
                {
					GalvoTix.Objectives.TryCompleteObjective("visitMarket", 1f, ObjectivesManager.ObjectiveType.Secret);
                    panelManager.Dismiss(UIPanelManager.MENU_DIRECTION.Left);
                    panelManager.BringIn((int)UIPanelManager.PanelName.Store);
                }
                break;
            case GalvoTix.States.ResourceMarket:
                {
                    panelManager.Dismiss(UIPanelManager.MENU_DIRECTION.Left);

                    // e loro vengono mossi al centro e facendo entrare il relativo elemento del background
                    panelManager.BringIn((int)UIPanelManager.PanelName.Store);

                    // Opening Resource Tab
                    panelManager.CurrentPanel.GetComponent<StoreNewPanel>().LockToTab(2);
                }
                break;
            case GalvoTix.States.CustomizationPreview:
                {
                    panelManager.Dismiss(UIPanelManager.MENU_DIRECTION.Left);
                    panelManager.BringIn((int)UIPanelManager.PanelName.CustomizationPreview);
                }
                break;
            case GalvoTix.States.OneShot:
                {
                    // After a restart the honeycomb was dismissed, so it is brought back in here
                    // before the OneShot panel.
                    if (GalvoTix.instance.PreviousState == GalvoTix.States.Restarting)
                    {
                        honeyComb.BringIn();
                    }

                    panelManager.Dismiss(UIPanelManager.MENU_DIRECTION.Left);

                    panelManager.BringIn((int)UIPanelManager.PanelName.OneShot);
                }
                break;
            case GalvoTix.States.MainMenu:
                {
                    if (GalvoTix.instance.PreviousState == GalvoTix.States.Restarting ||
                        GalvoTix.instance.PreviousState == GalvoTix.States.InitialLoading)
                    {
                        // The activeSelf check stops a second BringIn when the honeycomb is
                        // already showing.
                        if (!honeyComb.gameObject.activeSelf)
                        {
                            honeyComb.BringIn();
                        }
                    }

                    if (GalvoTix.instance.PreviousState == GalvoTix.States.Objectives)
                    {
                        panelManager.GetPanel((int)UIPanelManager.PanelName.Objective).GetComponent<ObjectivesPanel>().SmoothDismiss((int)UIPanelManager.PanelName.MainMenu);
                    }
                    else if (GalvoTix.instance.PreviousState == GalvoTix.States.Secrets)
                    {
						// The Secrets panel is dismissed through an ObjectivesPanel component,
						// while SmoothBringIn in the Secrets case uses SecretsPanel.
						panelManager.GetPanel((int)UIPanelManager.PanelName.Secrets).GetComponent<ObjectivesPanel>().SmoothDismiss((int)UIPanelManager.PanelName.MainMenu);
                    }
                    else if (panelManager.CurrentPanel != panelManager.GetPanel((int)UIPanelManager.PanelName.MainMenu))
                    {
                        panelManager.Dismiss(UIPanelManager.MENU_DIRECTION.Left);
                        panelManager.BringIn((int)UIPanelManager.PanelName.MainMenu);
                    }
                }
                break;
            case GalvoTix.States.Countdown:
                {
                    panelManager.Dismiss(UIPanelManager.MENU_DIRECTION.Left);
                    // The HUD is turned on already at Countdown, so it is visible before play
                    // starts.
                    inGameHud.gameObject.SetActive(true);
                }
                break;
            case GalvoTix.States.Playing:
                {
                    switch (GalvoTix.instance.PreviousState)
                    {
                        // Only a run started from OneShot shows the honeycomb, so only that path
                        // dismisses it.
                        case GalvoTix.States.OneShot:
                            honeyComb.Dismiss();
                            panelManager.Dismiss(UIPanelManager.MENU_DIRECTION.Left);
                            break;

                        default:
                            panelManager.Dismiss(UIPanelManager.MENU_DIRECTION.Left);
                            break;
                    }

                    inGameHud.gameObject.SetActive(true);
                }
                break;
            case GalvoTix.States.GameOver:
                {
                    if (GalvoTix.instance.PreviousState == GalvoTix.States.Objectives)
                    {
                        panelManager.GetPanel((int)UIPanelManager.PanelName.Objective).GetComponent<ObjectivesPanel>().SmoothDismiss((int)UIPanelManager.PanelName.GameOver);
                    }
                    else if (panelManager.CurrentPanel != panelManager.GetPanel((int)UIPanelManager.PanelName.GameOver))
                    {
                        panelManager.Dismiss(UIPanelManager.MENU_DIRECTION.Left);
                        panelManager.BringIn((int)UIPanelManager.PanelName.GameOver);
                    }

                    // The HUD is hidden after the GameOver panel is chosen, whatever the previous
                    // state was.
                    inGameHud.gameObject.SetActive(false);
                }
                break;
            case GalvoTix.States.Achivements:
                {
                    panelManager.Dismiss(UIPanelManager.MENU_DIRECTION.Left);
                    panelManager.BringIn((int)UIPanelManager.PanelName.Achievement);

                    inGameHud.gameObject.SetActive(false);
                }
                break;
            case GalvoTix.States.Paused:
                {
                    if (GalvoTix.instance.PreviousState == GalvoTix.States.Objectives)
                    {
                        panelManager.GetPanel((int)UIPanelManager.PanelName.Objective).GetComponent<ObjectivesPanel>().SmoothDismiss((int)UIPanelManager.PanelName.Pause);
                    }
                    else if (panelManager.CurrentPanel != panelManager.GetPanel((int)UIPanelManager.PanelName.Pause))
                    {
                        panelManager.Dismiss(UIPanelManager.MENU_DIRECTION.Left);
                        panelManager.BringIn((int)UIPanelManager.PanelName.Pause);
                    }
                }
                break;
            case GalvoTix.States.Restarting:
                {
                    // Stats are cleared at restart, before the next run's Countdown or Playing
                    // state.
                    GalvoTix.Score.ResetAllStats();
                    
                    panelManager.Dismiss(UIPanelManager.MENU_DIRECTION.Left);
                    inGameHud.gameObject.SetActive(false);
                }
                break;
            case GalvoTix.States.Closing:
                {
                    // Both handlers are added on each entry into Closing (the debug double tap only
                    // in the editor). They are removed only by "Button No", and the back button
                    // handler also by OnBackButtonPressed itself. Entering Closing again without
                    // those paths stacks duplicate handlers.
                    GalvoTix.Input.OnBackButtonPressed += OnBackButtonPressed;
#if UNITY_EDITOR
					GalvoTix.Input.OnDoubleTap += DebugDoubleTap;
#endif

                    popUp.Show(GalvoTix.Language.GetTranslation("quitGame"),
                                      GalvoTix.Language.GetTranslation("quitGameDesc"),
                                      GalvoTix.Language.GetTranslation("yes"),
                                      GalvoTix.Language.GetTranslation("no"),
                                      QuitDialogDelegate,
                                      null);
                }
                break;
        }
    }

    /// <summary>
    /// In the editor, while the quit dialog is open, a double tap resets the save data through
    /// DebugReset and quits without saving.
    /// </summary>
    private void DebugDoubleTap()
    {
		GalvoTix.SaveLoad.DebugReset();
		GalvoTix.instance.QuitGame();
    }

    // Quando confermi vuoi chiudere il gioco, si esegue questa funzione
    void QuitDialogDelegate(ref POINTER_INFO ptr)
    {
        switch (ptr.evt)
        {
            case POINTER_INFO.INPUT_EVENT.TAP:
                switch (ptr.hitInfo.transform.name)
                {
                    // Nel caso in cui tu abbia deciso di uscire con il BackButton del cellulare
                    // ma poi hai cambiato idea.
                    case "Button No":
						GalvoTix.Objectives.TryCompleteObjective("stayWithUs", 1f, ObjectivesManager.ObjectiveType.Secret);
                        popUp.Close();
                        // Returns to the state that was active before Closing. This raises
                        // OnStateChanged again for that state.
                        GalvoTix.instance.CurrentState = GalvoTix.instance.PreviousState;
                        GalvoTix.Input.OnBackButtonPressed -= OnBackButtonPressed;
						GalvoTix.Input.OnDoubleTap -= DebugDoubleTap;
                        break;
                    // Sei sicuro di voler quittare il gioco ?
                    case "Button Yes":
                        // "Yes" uses the same path as pressing the back button again, so the input
                        // locks below also apply to it.
                        OnBackButtonPressed();
                        break;
                }
                break;
        }
    }
    #endregion

    #region Public Methods
    private void OnBackButtonPressed()
    {
        // While input is blocked or locked, nothing happens and the handler stays subscribed, so a
        // later press can still quit.
        if (GalvoTix.GUI.UiManager.blockInput || GalvoTix.Input.IsLocked)
        {
            return;
        }

        // QuitGame is passed as the completion callback, so the game quits only after the save
        // finishes.
        GalvoTix.SaveLoad.Save(SaveLoadManager.Scope.All, GalvoTix.instance.QuitGame);
        // Unsubscribing to the event
        GalvoTix.Input.OnBackButtonPressed -= OnBackButtonPressed;
    }
    #endregion
}
