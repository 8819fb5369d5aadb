/*
 * Creates one child GameObject per perk under this object's first child, caches each perk
 * component and keeps a pool of perks that can be handed out at random. Perks enter the pool
 * through Perk_Deactivated, either from a perk's OnDeactivated event or from MarkPerkSpawnable,
 * and leave it when activated, picked or removed. State changes raised by GalvoTix drive the
 * cycle: OneShot refills the pool, Ouroburos, KillCam and Restarting deactivate perks, and Playing
 * after OneShot decides whether HeadStart is enabled. Start reads shop levels after Awake has
 * created the components.
 */
using UnityEngine;
using System.Collections.Generic;

public class PerkManager : MonoBehaviour 
{
	/// <summary>
	/// Pool of perks that can currently be spawned; Perk_Deactivated checks Contains before adding,
	/// so a perk appears in it at most once.
	/// </summary>
	private List<PerkBase> _spawnablePerks = new List<PerkBase>(4);
	
	private Transform _perkContainer;
	
	private Invulnurability _invulnurability;
	private ResourceSatelite _resourceSatelite;
	private HeadStart _headStart;
	private Rage _rage;
	private Magneto _magneto;
	private Ouroburos _ouroburos;
	private ThickGlacier _thickGlacier;
	private Fertility _fertility;
	private ScorePickup _scorePickup;
	private NoHurry _noHurry;
	private MosesOfTheUniverse _mosesOfTheUniverse;
	
	public Invulnurability Invulnurability { get { return _invulnurability; } }
	public ResourceSatelite ResourceSatelite { get { return _resourceSatelite; } }
	public HeadStart HeadStart { get { return _headStart; } }
	public Rage Rage { get { return _rage; } }
	public Magneto Magneto { get { return _magneto; } }
	public Ouroburos Ouroburos { get { return _ouroburos; } }
	public ThickGlacier ThickGlacier { get { return _thickGlacier; } }
	public Fertility Fertility { get { return _fertility; } }
	public ScorePickup ScorePickup { get { return _scorePickup; } }
	public NoHurry NoHurry { get { return _noHurry; } }
	public MosesOfTheUniverse MosesOfTheUniverse { get { return _mosesOfTheUniverse; } }
	
	void Awake () 
	{
		// Subscribed in Awake, so GalvoTix.instance must already exist when this component wakes.
		GalvoTix.instance.OnStateChanged += GalvoTix_OnStateChanged;
		
		// The perk container is the first child, so this object needs at least one child before
		// Awake runs.
		_perkContainer = transform.GetChild(0);
		
		// Passing component types to the GameObject constructor attaches those components at
		// creation.
		GameObject invulnurability = new GameObject("Invulnurability", new System.Type[] { typeof(Invulnurability) });
		GameObject headStart = new GameObject("HeadStart", new System.Type[] { typeof(HeadStart) });
		GameObject noHurry = new GameObject("NoHurry", new System.Type[] { typeof(NoHurry) });
		GameObject fertility = new GameObject("Fertility", new System.Type[] { typeof(Fertility) });
		GameObject moses = new GameObject("MosesOfTheUniverse", new System.Type[] { typeof(MosesOfTheUniverse) });
		GameObject ouroburos = new GameObject("Ouroburos", new System.Type[] { typeof(Ouroburos) });
		GameObject magneto = new GameObject("Magneto", new System.Type[] { typeof(Magneto) });
		GameObject rage = new GameObject("Rage", new System.Type[] { typeof(Rage) });
		GameObject resourceSatelite = new GameObject("ResourceSatelite", new System.Type[] { typeof(ResourceSatelite) });
		GameObject thickGlacier = new GameObject("ThickGlacier", new System.Type[] { typeof(ThickGlacier) });
		// The ScorePickup object is named "Rare", so IsPerkAvailable must be asked for "Rare" to
		// find it.
		GameObject resourcePack = new GameObject("Rare", new System.Type[] { typeof(ScorePickup) });
		
		// Parenting under this object's hierarchy is what lets the GetComponentInChildren calls
		// below find each perk.
		invulnurability.transform.parent = _perkContainer;
		headStart.transform.parent = _perkContainer;
		noHurry.transform.parent = _perkContainer;
		fertility.transform.parent = _perkContainer;
		moses.transform.parent = _perkContainer;
		ouroburos.transform.parent = _perkContainer;
		magneto.transform.parent = _perkContainer;
		rage.transform.parent = _perkContainer;
		resourceSatelite.transform.parent = _perkContainer;
		thickGlacier.transform.parent = _perkContainer;
		resourcePack.transform.parent = _perkContainer;
		
		// Magneto gets a trigger sphere of radius 8 plus a kinematic Rigidbody, since Unity raises
		// trigger events only when one of the colliding objects has a Rigidbody; setting the
		// collider's tag sets the GameObject's tag, which must be defined in the project.
		var trigger = magneto.AddComponent<SphereCollider>();
		trigger.isTrigger = true;
		trigger.radius = 8f;
		trigger.tag = "Magneto";
		var rigidBody = magneto.AddComponent<Rigidbody>();
		rigidBody.isKinematic = true;
		
		_invulnurability = GetComponentInChildren<Invulnurability>();
		_headStart = GetComponentInChildren<HeadStart>();
		// HeadStart stays disabled until the Playing state after OneShot decides otherwise;
		// ScorePickup is enabled so Perk_Deactivated will accept it into the pool.
		_headStart.IsEnabled = false;
		_ouroburos = GetComponentInChildren<Ouroburos>();
		_noHurry = GetComponentInChildren<NoHurry>();
		_fertility = GetComponentInChildren<Fertility>();
		_mosesOfTheUniverse = GetComponentInChildren<MosesOfTheUniverse>();
		_magneto = GetComponentInChildren<Magneto>();
		_rage = GetComponentInChildren<Rage>();
		_resourceSatelite = GetComponentInChildren<ResourceSatelite>();
		_thickGlacier = GetComponentInChildren<ThickGlacier>();
		_scorePickup = GetComponentInChildren<ScorePickup>();
		_scorePickup.IsEnabled = true;
		
		// GameObject.Find only returns active objects, so these HUD indicators must exist and be
		// active at Awake.
		_magneto.uiIndicator = GameObject.Find("[]UI Camera/Game HUD/Top Right Panel/Indicators/Magneto Indicator").GetComponent<UIStateToggleBtn>();
		_rage.uiIndicator = GameObject.Find("[]UI Camera/Game HUD/Top Right Panel/Indicators/Rage Indicator").GetComponent<UIStateToggleBtn>();
		_thickGlacier.uiIndicator = GameObject.Find("[]UI Camera/Game HUD/Top Right Panel/Indicators/Thick Indicator").GetComponent<UIStateToggleBtn>();
		
		_magneto.uiIndicator.SetToggleState(0);
		_rage.uiIndicator.SetToggleState(0);
		_thickGlacier.uiIndicator.SetToggleState(0);
		
		// These five perks report deactivation here; ScorePickup has no OnActivated handler, so
		// SpawnRandomPerk's own Remove takes it out of the pool.
		_magneto.OnDeactivated += Perk_Deactivated;
		_rage.OnDeactivated += Perk_Deactivated;
		_resourceSatelite.OnDeactivated += Perk_Deactivated;
		_thickGlacier.OnDeactivated += Perk_Deactivated;
		_scorePickup.OnDeactivated += Perk_Deactivated;
		
		_magneto.OnActivated += Perk_Activated;
		_rage.OnActivated += Perk_Activated;
		_resourceSatelite.OnActivated += Perk_Activated;
		_thickGlacier.OnActivated += Perk_Activated;
	}
	
	/// <summary>
	/// Removing a perk absent from the pool does nothing.
	/// </summary>
	void Perk_Activated (PerkBase perk) 
	{
		_spawnablePerks.Remove(perk);
	}
	
	/// <summary>
	/// Adds a perk only if it is enabled, not already pooled and not the resource satellite, then
	/// puts it back under the container.
	/// </summary>
	void Perk_Deactivated (PerkBase perk)
	{
		if (perk.IsEnabled && !_spawnablePerks.Contains(perk) && !perk.Equals(_resourceSatelite))
		{
			_spawnablePerks.Add(perk);
			perk.transform.parent = _perkContainer;
		}
	}
	
	void Start ()
	{
		// Runs after every Awake, so the perk components created there exist before their levels
		// are set.
		_magneto.Level = GalvoTix.Shop.leveledItems["magnet"].Level;
		_rage.Level = GalvoTix.Shop.leveledItems["rage"].Level;
		_resourceSatelite.Level = GalvoTix.Shop.leveledItems["resourceSatelite"].Level;
		_thickGlacier.Level = GalvoTix.Shop.leveledItems["thickGlacier"].Level;
	}
	
	void GalvoTix_OnStateChanged ()
	{
		switch (GalvoTix.instance.CurrentState)
		{
		case GalvoTix.States.Ouroburos:
			_noHurry.DeactivatePerk();
			_mosesOfTheUniverse.DeactivatePerk();
			_thickGlacier.DeactivatePerk();
			_magneto.DeactivatePerk();
			_thickGlacier.DeactivatePerk();
			_rage.DeactivatePerk();
			_resourceSatelite.DeactivatePerk();
			_invulnurability.DeactivatePerk();
			_scorePickup.DeactivatePerk();
			
			break;
			
		case GalvoTix.States.KillCam:
		case GalvoTix.States.Restarting:
			// Clears every one-shot purchase so the next run starts with none bought.
			foreach (var item in GalvoTix.Shop.oneShotItems)
			{
				item.Value.isBought = false;
			}
			
			_noHurry.DeactivatePerk();
			_mosesOfTheUniverse.DeactivatePerk();
			_thickGlacier.DeactivatePerk();
			_magneto.DeactivatePerk();
			_thickGlacier.DeactivatePerk();
			_rage.DeactivatePerk();
			_resourceSatelite.DeactivatePerk();
			_invulnurability.DeactivatePerk();
			_scorePickup.DeactivatePerk();
			_headStart.DeactivatePerkInstantly();
			
			// Disabled perks fail the IsEnabled check in Perk_Deactivated, so their later
			// deactivations do not return them to the pool.
			_noHurry.IsEnabled = false;
			_mosesOfTheUniverse.IsEnabled = false;
			_fertility.IsEnabled = false;
			_ouroburos.IsEnabled = false;
			_headStart.IsEnabled = false;
			_invulnurability.IsEnabled = false;
			break;
			
		case GalvoTix.States.OneShot:
			// MarkPerkSpawnable skips perks that are still active, so only idle perks rejoin the
			// pool.
			MarkPerkSpawnable(_magneto);
			MarkPerkSpawnable(_thickGlacier);
			MarkPerkSpawnable(_rage);
			MarkPerkSpawnable(_resourceSatelite);
			MarkPerkSpawnable(_scorePickup);
			break;
			
			
		case GalvoTix.States.Playing:
			
			if (GalvoTix.instance.PreviousState == GalvoTix.States.OneShot)
			{
				// Example: with the initial tutorial inactive, 500 available resources and a
				// HeadStart price of 300, HeadStart becomes enabled; at 200 resources it stays
				// disabled.
				_headStart.IsEnabled = !GalvoTix.Tutorial.IsInitialTutorialActive && GalvoTix.Score.AvaibleTotalResourcesActual >= GalvoTix.Shop.headStart.Price;
			}
			
			
			break;
			
		default:
			break;
		}		
	}
	
	public void SpawnRandomPerk ()
	{
		if (_spawnablePerks.Count > 0)
		{
			// The integer Random.Range excludes the upper bound, so a pool of 3 yields an index
			// from 0 to 2.
			int id = Random.Range(0, _spawnablePerks.Count);
			PerkBase perk = _spawnablePerks[id];
			perk.ActivatePerk();
			// Some perks already leave the pool in their OnActivated handler.
			_spawnablePerks.Remove(perk);
		}
	}
	
	public bool IsAnyPerkAvailable ()
	{
		return _spawnablePerks.Count > 0;
	}
	
	/// <summary>
	/// Compares GameObject names exactly, case included.
	/// </summary>
	public bool IsPerkAvailable (string name)
	{
		for (int i = 0; i < _spawnablePerks.Count; i++) 
		{
			if (_spawnablePerks[i].name.Equals(name))
				return true;
		}
		
		return false;
	}
	
	public void MarkPerkSpawnable (PerkBase perk)
	{
		if (!perk.IsActive)
		{
			Perk_Deactivated(perk);	
		}
	}
	
	public void RemovePerkFromSpawnables (PerkBase perk)
	{
		_spawnablePerks.Remove(perk);	
	}
	
	/// <summary>
	/// Example: with a pool of 4 and removeFromSpawnables true, one random entry is returned and
	/// the pool drops to 3; an empty pool returns null.
	/// </summary>
	public PerkBase GetRandomPerk (bool removeFromSpawnables)
	{
		if (_spawnablePerks.Count > 0)
		{
			int id = Random.Range(0, _spawnablePerks.Count);
			if (removeFromSpawnables)
			{
				PerkBase retVal = _spawnablePerks[id];
				_spawnablePerks.RemoveAt(id);
				return retVal;
			}
			
			return _spawnablePerks[id];
		}
		
		return null;
	}
}
