// Stands in for EZ GUI's UIPanel and UIPanelManager (with this game's PanelName, MENU_DIRECTION and SHOW_MODE values).
using UnityEngine;

/// <summary>
/// A panel with four transitions (indexed by SHOW_MODE: bring in forward/back, dismiss forward/back). Bringing it in
/// activates its GameObject; a dismiss deactivates it when its transition ends.
/// </summary>
public class UIPanel : MonoBehaviour
{
	public EZTransitionList transitions = new EZTransitionList();
	/// <summary>Whether UIManager blocks input while this panel is brought in or dismissed.</summary>
	public bool blockInput = true;
	private EZTransition _current;
	private bool _dismissing;

	protected virtual void Awake()
	{
		Prepare();
	}

	private void Prepare()
	{
		string[] names = { "Bring In Forward", "Bring In Back", "Dismiss Forward", "Dismiss Back" };
		transitions.Ensure(names, gameObject);
	}

	public EZTransition GetTransition(UIPanelManager.SHOW_MODE mode = UIPanelManager.SHOW_MODE.BringInForward)
	{
		return GetTransition((int)mode);
	}

	public EZTransition GetTransition(int index)
	{
		Prepare();
		return transitions.list[index];
	}

	/// <summary>True while the transition last started by this panel runs.</summary>
	public bool IsTransitioning
	{
		get { return _current != null && _current.IsRunning(); }
	}

	public void BringIn()
	{
		StartTransition(UIPanelManager.SHOW_MODE.BringInForward);
	}

	public void Dismiss()
	{
		StartTransition(UIPanelManager.SHOW_MODE.DismissForward);
	}

	/// <summary>
	/// Stops the running transition and starts the one for mode. Bring-in modes activate the panel; dismiss modes
	/// deactivate it when the transition ends. SHOW_IMMEDIATE plays no transition.
	/// </summary>
	public void StartTransition(UIPanelManager.SHOW_MODE mode)
	{
		Prepare();
		if (_current != null)
			_current.StopSafe(false);
		_current = null;
		_dismissing = mode == UIPanelManager.SHOW_MODE.DismissForward || mode == UIPanelManager.SHOW_MODE.DismissBack;
		if (!_dismissing)
			gameObject.SetActive(true);
		if (mode == UIPanelManager.SHOW_MODE.SHOW_IMMEDIATE)
			return;
		_current = transitions.list[(int)mode];
		_current.ownerEnd = OnTransitionEnd;
		_current.Start();
	}

	private void OnTransitionEnd(EZTransition transition)
	{
		if (transition != _current)
			return;
		_current = null;
		if (_dismissing && this != null)
			gameObject.SetActive(false);
	}
}

/// <summary>Switches between the panels under it: one is current; bringing in another dismisses it.</summary>
public class UIPanelManager : MonoBehaviour
{
	public enum SHOW_MODE
	{
		BringInForward,
		BringInBack,
		DismissForward,
		DismissBack,
		SHOW_IMMEDIATE,
		BRING_IN_FORWARD = BringInForward
	}

	/// <summary>The direction the menu moves; every direction plays the forward transitions.</summary>
	public enum MENU_DIRECTION { Forwards, Left }

	/// <summary>The game's panels, by their index among the manager's panels.</summary>
	public enum PanelName { Objective, Settings, Stats, Info, Leaderboard, Secrets, Store, CustomizationPreview, OneShot, MainMenu, GameOver, Pause, Achievement }

	/// <summary>The panels by index; when left empty, the UIPanels on the manager's children, in child order.</summary>
	public UIPanel[] panels = new UIPanel[0];
	private UIPanel _current;

	public UIPanel CurrentPanel
	{
		get { return _current; }
	}

	public UIPanel GetPanel(int index)
	{
		if (panels == null || panels.Length == 0)
		{
			panels = new UIPanel[transform.childCount];
			for (int i = 0; i < panels.Length; i++)
				panels[i] = transform.GetChild(i).GetComponent<UIPanel>();
		}
		return index >= 0 && index < panels.Length ? panels[index] : null;
	}

	public void BringIn(int index)
	{
		BringIn(index, MENU_DIRECTION.Forwards);
	}

	/// <summary>Dismisses the current panel (if another) and brings in panel index, which becomes current.</summary>
	public void BringIn(int index, MENU_DIRECTION direction)
	{
		UIPanel panel = GetPanel(index);
		if (panel == null)
			return;
		if (_current != null && _current != panel)
			Dismiss(direction);
		_current = panel;
		panel.StartTransition(SHOW_MODE.BringInForward);
	}

	public void Dismiss()
	{
		Dismiss(MENU_DIRECTION.Forwards);
	}

	/// <summary>Dismisses the current panel; afterwards there is none.</summary>
	public void Dismiss(MENU_DIRECTION direction)
	{
		if (_current != null)
			_current.StartTransition(SHOW_MODE.DismissForward);
		_current = null;
	}
}
