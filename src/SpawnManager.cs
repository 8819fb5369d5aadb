/*
 * Spawns planets, asteroid areas, meteors, hypernovas and pickups near a moving target by a
 * two-stage weighted random draw, then takes each one from an object pool and parents it under one
 * shared container. Initialize builds the weighted table and subscribes to state and theme events,
 * and ChangeParameters must then set the weights, because its RecalculateSpawnChances call fills
 * the totals that bound every roll. On entering Playing, the state handler starts the Spawn
 * coroutine and a SlowUpdate repeat every 0.1 s that moves this spawner's transform ahead of the
 * target; Spawn reads that transform's position and size for each placement. After each spawn the
 * pickup weight is adjusted: it rises with other spawns and is rerolled low after a pickup.
 */
using System.Collections;
using UnityEngine;

public class SpawnManager : MonoBehaviour
{
	/// <summary>
	/// One weighted entry: chance is its weight inside its container, tag picks the acceptance and
	/// placement rules in Spawn, and name is the key passed to GalvoTix.Pool.
	/// </summary>
	private class Spawnable
	{
		public float chance;

		public string tag;

		public string name;
	}

	/// <summary>
	/// A weighted group: chance is its weight in the top-level draw, and maxChance is the sum of
	/// its subSet weights as computed by RecalculateSpawnChances.
	/// </summary>
	private class SpawnableContainer
	{
		public float chance;

		public float maxChance;

		public Spawnable[] subSet;
	}

	/// <summary>
	/// Chooses how SlowUpdate positions the spawner; Manual leaves the position alone.
	/// </summary>
	public enum FollowMode
	{
		Adaptive = 0,
		Random = 1,
		Manual = 2,
		Direct = 3
	}

	/// <summary>
	/// Spawn waits while the container holds this many children or more.
	/// </summary>
	private int _maximumSpawnCount = 10;

	private float _spawnInterval = 1f;

	/// <summary>
	/// Multiplier on _initialPickupSpawnChance that gives the pickup group's weight; it starts at
	/// 0.01, grows by pickupSpawnChanceIncrease per non-pickup spawn up to 1, and is rerolled to
	/// 0.05–0.15 after a pickup.
	/// </summary>
	private float _pickupSpawnChanceFactor = 0.01f;

	/// <summary>
	/// Fraction of the summed non-pickup weights used as the pickup base weight; weights summing to
	/// 10 with 0.1 give a base of 1.
	/// </summary>
	public float pickupSpawnChance = 0.1f;

	public float pickupSpawnChanceIncrease = 0.01f;

	private float _delayBeforeFirstSpawn = 2f;

	private float _spawnDistance = 20f;

	/// <summary>
	/// Groups are addressed by index elsewhere (pickups at 6), so the order built in Initialize
	/// must not change.
	/// </summary>
	private SpawnableContainer[] _spawnables;

	/// <summary>
	/// Sum of all group weights, used as the upper bound of the top-level roll.
	/// </summary>
	private float _maximumChance;

	/// <summary>
	/// Attempts allowed before Spawn yields a frame, so a long run of rejected draws is spread over
	/// frames.
	/// </summary>
	private int _maximumRetryBeforeYield = 5;

	private bool _canSpawn = true;

	private FollowMode _spawnMode;

	private float _initialPickupSpawnChance;

	public OuterComet target;

	private SpawnableContainer _tempSpawnableContainer;

	private Transform _transform;

	private int _currentRetryCount;

	/// <summary>
	/// Half-extents of the spawn box, taken from this transform's scale; placements are offset by
	/// up to these amounts around the spawner.
	/// </summary>
	private float _xLenght;

	private float _zLenght;

	private int _selectedObjectIndex;

	private Transform _containerObject;

	private Collider[] _checkResult;

	/// <summary>
	/// Radius for IsAreaFree's overlap check; 0 skips the check.
	/// </summary>
	private float _castArea;

	private Quaternion _angle = default(Quaternion);

	private Vector3 _intendedPosition = default(Vector3);

	private Spawnable _selectedSpawn;

	/// <summary>
	/// Seconds before a forced tutorial pickup: 10 on entering play, 5 after each forced one, plus
	/// 0.1 per SlowUpdate tick while not Playing.
	/// </summary>
	private float _tutorialPerkSpawnDelay;

	/// <summary>
	/// Set by ResumeSpawn so the next Spawn run skips its start delay once.
	/// </summary>
	private bool _isResumed;

	/// <summary>
	/// Set when Spawn begins its loop; SlowUpdate measures the first tutorial pickup delay from it.
	/// </summary>
	private float _spawnStartTime;

	private Vector3 _newPos = default(Vector3);

	private Vector3 _direction = default(Vector3);

	public void Initialize()
	{
		target = OuterComet.instance;
		base.useGUILayout = false;
		_transform = base.transform;
		// The top-right viewport corner at the near plane sets the spawn box width (its world x)
		// and the spawn distance (twice its world z).
		Vector3 worldPoint = GalvoTix.CameraManager.MainCamera.ViewportToWorldPoint(new Vector3(1f, 1f, GalvoTix.CameraManager.MainCamera.nearClipPlane));
		_transform.localScale = new Vector3(worldPoint.x, _transform.localScale.y, 1f);
		_xLenght = _transform.localScale.x;
		_zLenght = _transform.localScale.z;
		_spawnDistance = worldPoint.z * 2f;
		// Every spawned object is parented here, and its child count is what Spawn compares
		// against _maximumSpawnCount.
		_containerObject = new GameObject("[]SpawnedObjects").transform;
		// Group weights start at 0 and pool names for groups 0, 1, 2 and 4 start empty;
		// ChangeParameters and Level_OnThemeChanged fill them in.
		_spawnables = new SpawnableContainer[7]
		{
			new SpawnableContainer
			{
				subSet = new Spawnable[3]
				{
					new Spawnable
					{
						tag = "GenericPlanet",
						chance = 1f
					},
					new Spawnable
					{
						tag = "GenericPlanet",
						chance = 1f
					},
					new Spawnable
					{
						tag = "GenericPlanet",
						chance = 1f
					}
				}
			},
			new SpawnableContainer
			{
				subSet = new Spawnable[1]
				{
					new Spawnable
					{
						tag = "AsteroidArea"
					}
				}
			},
			new SpawnableContainer
			{
				subSet = new Spawnable[1]
				{
					new Spawnable
					{
						tag = "Meteor"
					}
				}
			},
			new SpawnableContainer
			{
				subSet = new Spawnable[3]
				{
					new Spawnable
					{
						tag = "LowValuePlanet",
						name = "Planet.Rich.Low"
					},
					new Spawnable
					{
						tag = "MidValuePlanet",
						name = "Planet.Rich.Medium"
					},
					new Spawnable
					{
						tag = "HiValuePlanet",
						name = "Planet.Rich.High"
					}
				}
			},
			new SpawnableContainer
			{
				subSet = new Spawnable[1]
				{
					new Spawnable
					{
						tag = "SpecialPlanet"
					}
				}
			},
			new SpawnableContainer
			{
				subSet = new Spawnable[1]
				{
					new Spawnable
					{
						tag = "HyperNova",
						name = "HyperNova"
					}
				}
			},
			new SpawnableContainer
			{
				subSet = new Spawnable[4]
				{
					new Spawnable
					{
						tag = "Pickup",
						name = "Rage"
					},
					new Spawnable
					{
						tag = "Pickup",
						name = "Magneto"
					},
					new Spawnable
					{
						tag = "Pickup",
						name = "ThickGlacier"
					},
					new Spawnable
					{
						tag = "Pickup",
						name = "Rare"
					}
				}
			}
		};
		GalvoTix.instance.OnStateChanged += GalvoTix_OnStateChanged;
		GalvoTix.Level.OnThemeChanged += Level_OnThemeChanged;
		// Applies the current theme right away so the themed pool names are set before the first
		// spawn.
		Level_OnThemeChanged();
	}

	public void ChangeParameters(float genericPlanet, float specialPlanet, float valuablePlanet, float lowValuePlanet, float midValuePlanet, float hiValuePlanet, float meteor, float asteroid, float hyperNova, float spawnInterval, int maximumSpawnCount, bool randomizeDirections)
	{
		_spawnables[0].chance = genericPlanet;
		_spawnables[1].chance = asteroid;
		_spawnables[2].chance = meteor;
		_spawnables[3].chance = valuablePlanet;
		// Medium and high rich planets can be drawn only at coinMulti level 1 and at level 2 or
		// higher.
		_spawnables[3].subSet[1].chance = ((GalvoTix.Shop.leveledItems["coinMulti"].Level >= 1) ? midValuePlanet : 0f);
		_spawnables[3].subSet[2].chance = ((GalvoTix.Shop.leveledItems["coinMulti"].Level >= 2) ? hiValuePlanet : 0f);
		// When all three rich weights come out zero, low gets 1 so the group still has a positive
		// total for its inner draw.
		if (lowValuePlanet == 0f && _spawnables[3].subSet[1].chance == 0f && _spawnables[3].subSet[2].chance == 0f)
		{
			_spawnables[3].subSet[0].chance = 1f;
		}
		else
		{
			_spawnables[3].subSet[0].chance = lowValuePlanet;
		}
		_spawnables[4].chance = specialPlanet;
		_spawnables[5].chance = hyperNova;
		// Pickups are switched off entirely during the initial tutorial.
		if (!GalvoTix.Tutorial.IsInitialTutorialActive)
		{
			// Until the perk-collect tutorial is done, only the last pickup entry can be drawn.
			if (GalvoTix.Tutorial.isPerkCollectCompleted)
			{
				_spawnables[6].subSet[0].chance = 0.25f;
				_spawnables[6].subSet[1].chance = 0.25f;
				_spawnables[6].subSet[2].chance = 0.25f;
				_spawnables[6].subSet[3].chance = 0.25f;
			}
			else
			{
				_spawnables[6].subSet[0].chance = 0f;
				_spawnables[6].subSet[1].chance = 0f;
				_spawnables[6].subSet[2].chance = 0f;
				_spawnables[6].subSet[3].chance = 1f;
			}
			// With weights 5, 1, 2, 1, 1, 0 and pickupSpawnChance 0.1 the base is 10 × 0.1 = 1, so
			// the pickup weight is 1 × the current factor.
			_initialPickupSpawnChance = (genericPlanet + specialPlanet + valuablePlanet + meteor + asteroid + hyperNova) * pickupSpawnChance;
			_spawnables[6].chance = _initialPickupSpawnChance * _pickupSpawnChanceFactor;
		}
		else
		{
			_spawnables[6].chance = 0f;
		}
		// A requested interval of 2 s becomes 2.9 s between spawns.
		_spawnInterval = spawnInterval * 1.45f;
		// Passing false leaves the mode set earlier unchanged.
		if (randomizeDirections)
		{
			_spawnMode = FollowMode.Random;
		}
		_maximumSpawnCount = maximumSpawnCount;
		RecalculateSpawnChances();
	}

	/// <summary>
	/// Sums group weights into _maximumChance and each group's entry weights into its maxChance;
	/// run it after any weight change or the select methods roll against stale totals.
	/// </summary>
	private void RecalculateSpawnChances()
	{
		_maximumChance = 0f;
		for (int i = 0; i < _spawnables.Length; i++)
		{
			_maximumChance += _spawnables[i].chance;
			if (_spawnables[i].subSet.Length > 0)
			{
				_spawnables[i].maxChance = 0f;
				for (int j = 0; j < _spawnables[i].subSet.Length; j++)
				{
					_spawnables[i].maxChance += _spawnables[i].subSet[j].chance;
				}
			}
		}
	}

	private void Level_OnThemeChanged()
	{
		for (int i = 0; i < 3; i++)
		{
			// Generic planet pool names are the level's base name suffixed with 0, 1 and 2.
			_spawnables[0].subSet[i].name = GalvoTix.Level.CurrentLevel.GenericPlanet + i;
		}
		_spawnables[1].subSet[0].name = GalvoTix.Level.CurrentLevel.AsteroidField;
		_spawnables[2].subSet[0].name = GalvoTix.Level.CurrentLevel.Meteor;
		_spawnables[4].subSet[0].name = GalvoTix.Level.CurrentLevel.SpecialPlanet;
	}

	private void GalvoTix_OnStateChanged()
	{
		switch (GalvoTix.instance.CurrentState)
		{
		case GalvoTix.States.Ouroburos:
		case GalvoTix.States.KillCam:
		case GalvoTix.States.GameOver:
		case GalvoTix.States.Restarting:
		case GalvoTix.States.MainMenu:
			// Disabling the component triggers OnDisable, which stops Spawn and the SlowUpdate
			// repeat.
			base.enabled = false;
			break;
		case GalvoTix.States.Playing:
			base.enabled = true;
			// Coming from Countdown skips this block; Spawn and SlowUpdate are started only on
			// other entries to Playing.
			if (GalvoTix.instance.PreviousState != GalvoTix.States.Countdown)
			{
				if (!GalvoTix.Tutorial.IsInitialTutorialActive)
				{
					_canSpawn = true;
					_isResumed = false;
					StartCoroutine("Spawn");
				}
				// Resets tutorial perk tracking so the first forced pickup comes 10 s after Spawn
				// starts its loop.
				if (!GalvoTix.Tutorial.isPerkCollectCompleted)
				{
					GalvoTix.Tutorial.isAnyPerkCollectArrowActive = false;
					GalvoTix.Tutorial.PerkCollectedCount = 0;
					GalvoTix.Tutorial.LastPerkDisabledTime = -1f;
					_tutorialPerkSpawnDelay = 10f;
				}
				InvokeRepeating("SlowUpdate", 0f, 0.1f);
			}
			break;
		}
	}

	private void OnDisable()
	{
		StopCoroutine("Spawn");
		CancelInvoke("SlowUpdate");
	}

	/// <summary>
	/// Each tick first handles tutorial pickup forcing, then moves and turns the spawner according
	/// to _spawnMode.
	/// </summary>
	private void SlowUpdate()
	{
		if (!GalvoTix.Tutorial.IsInitialTutorialActive)
		{
			if (!GalvoTix.Tutorial.isPerkCollectCompleted)
			{
				if (!GalvoTix.Tutorial.isAnyPerkCollectArrowActive)
				{
					if (GalvoTix.instance.CurrentState != GalvoTix.States.Playing)
					{
						_tutorialPerkSpawnDelay += 0.1f;
					}
					// Fires when no perk time is recorded (-1) and the delay has passed since
					// Spawn began, or when a positive time is recorded and the delay has passed
					// since it; writing 0 next blocks both branches until another time is set.
					if ((GalvoTix.Tutorial.LastPerkDisabledTime == -1f && Time.realtimeSinceStartup - _spawnStartTime > _tutorialPerkSpawnDelay) || (GalvoTix.Tutorial.LastPerkDisabledTime > 0f && Time.realtimeSinceStartup - GalvoTix.Tutorial.LastPerkDisabledTime > _tutorialPerkSpawnDelay))
					{
						GalvoTix.Tutorial.LastPerkDisabledTime = 0f;
						// Gives the pickup group a weight that dominates the total, so the next
						// top-level draw lands on group 6.
						_spawnables[6].chance = float.MaxValue - _spawnables[0].chance - _spawnables[1].chance - _spawnables[2].chance - _spawnables[3].chance - _spawnables[4].chance - _spawnables[5].chance;
						RecalculateSpawnChances();
						_tutorialPerkSpawnDelay = 5f;
					}
				}
			}
			else if (GalvoTix.Tutorial.LastPerkDisabledTime != -1f)
			{
				GalvoTix.Tutorial.LastPerkDisabledTime = -1f;
				_spawnables[6].chance = _initialPickupSpawnChance * _pickupSpawnChanceFactor;
				RecalculateSpawnChances();
			}
		}
		switch (_spawnMode)
		{
		case FollowMode.Direct:
			_direction = target.CurrentDirection * _spawnDistance;
			_newPos = OuterComet.transformInstance.position + _direction;
			break;
		case FollowMode.Adaptive:
			// For the first 3 s of a game the spawner sits straight ahead; afterwards, past ±10
			// degrees of turn it shifts sideways, e.g. distance 20 gives 12 ahead plus 9 along
			// camera right.
			if (Time.realtimeSinceStartup - GalvoTix.Game.GameStartTime > 3f)
			{
				if (OuterComet.instance.CurrentAngle > 10f)
				{
					_direction = target.CurrentDirection * (_spawnDistance * 0.6f) + GalvoTix.CameraManager.MainCamera.transform.right * (_spawnDistance * 0.45f);
				}
				else if (OuterComet.instance.CurrentAngle < -10f)
				{
					_direction = target.CurrentDirection * (_spawnDistance * 0.6f) - GalvoTix.CameraManager.MainCamera.transform.right * (_spawnDistance * 0.45f);
				}
				else
				{
					_direction = target.CurrentDirection * _spawnDistance;
				}
			}
			else
			{
				_direction = target.CurrentDirection * _spawnDistance;
			}
			_newPos = OuterComet.transformInstance.position + _direction;
			break;
		case FollowMode.Random:
		{
			// The integer overload excludes 4, so one of four directions is chosen with equal
			// odds.
			switch (UnityEngine.Random.Range(0, 4))
			{
			case 0:
				_direction = target.CurrentDirection;
				break;
			case 1:
				_direction = -target.CurrentDirection;
				break;
			case 2:
				_direction = target.transform.right;
				break;
			default:
				_direction = -target.transform.right;
				break;
			}
			_newPos = OuterComet.transformInstance.position + _direction * _spawnDistance;
			break;
		}
		case FollowMode.Manual:
			// Returns before moving, so a position set elsewhere is kept.
			return;
		}
		_transform.position = _newPos;
		// Facing the target also fixes the rotation that HyperNova spawns copy.
		_transform.LookAt(target.transform.position);
	}

	public void SetFollowMode(FollowMode mode)
	{
		_spawnMode = mode;
	}

	public void StopSpawn()
	{
		_isResumed = false;
		_canSpawn = false;
		StopCoroutine("Spawn");
	}

	/// <summary>
	/// Restarts Spawn with _isResumed set so it skips the 2 s start delay.
	/// </summary>
	public void ResumeSpawn()
	{
		_isResumed = true;
		_canSpawn = true;
		StopCoroutine("Spawn");
		StartCoroutine("Spawn");
	}

	/// <summary>
	/// Draws one entry within a group by rolling up to its maxChance and walking cumulative
	/// half-open ranges; weights 0.5, 0.3, 0.2 and roll 0.6 fall in [0.5, 0.8) and pick the second
	/// entry. Zero-weight entries have empty ranges and are never chosen.
	/// </summary>
	private Spawnable SelectRandomSubset(int spawnIndex)
	{
		float roll = UnityEngine.Random.Range(0f, _maximumChance);
		float cumulativeChance = 0f;
		if (_spawnables[spawnIndex].subSet.Length > 1)
		{
			roll = UnityEngine.Random.Range(0f, _spawnables[spawnIndex].maxChance);
			cumulativeChance = 0f;
			for (int i = 0; i < _spawnables[spawnIndex].subSet.Length; i++)
			{
				float nextCumulativeChance = cumulativeChance + _spawnables[spawnIndex].subSet[i].chance;
				if (roll >= cumulativeChance && roll < nextCumulativeChance)
				{
					return _spawnables[spawnIndex].subSet[i];
				}
				cumulativeChance = nextCumulativeChance;
			}
			return null;
		}
		return _spawnables[spawnIndex].subSet[0];
	}

	/// <summary>
	/// Rolls up to _maximumChance and walks cumulative group ranges; with weights 5, 1, 2, 1, 1, 0,
	/// 0.01 a roll of 6.5 falls in [6, 8) and picks group 2, then a multi-entry group gets a second
	/// roll.
	/// </summary>
	private Spawnable SelectRandomSpawn()
	{
		float roll = UnityEngine.Random.Range(0f, _maximumChance);
		float cumulativeChance = 0f;
		for (int i = 0; i < _spawnables.Length; i++)
		{
			float nextCumulativeChance = cumulativeChance + _spawnables[i].chance;
			// The float Random.Range can return its maximum, so the last group's range is widened
			// by 1 to cover a roll equal to the total.
			if (_spawnables.Length == i + 1)
			{
				nextCumulativeChance += 1f;
			}
			if (roll >= cumulativeChance && roll < nextCumulativeChance)
			{
				_tempSpawnableContainer = _spawnables[i];
				if (_tempSpawnableContainer.subSet.Length > 1)
				{
					roll = UnityEngine.Random.Range(0f, _tempSpawnableContainer.maxChance);
					cumulativeChance = 0f;
					for (int j = 0; j < _tempSpawnableContainer.subSet.Length; j++)
					{
						nextCumulativeChance = cumulativeChance + _tempSpawnableContainer.subSet[j].chance;
						if (roll >= cumulativeChance && roll < nextCumulativeChance)
						{
							return _tempSpawnableContainer.subSet[j];
						}
						cumulativeChance = nextCumulativeChance;
					}
					return null;
				}
				return _spawnables[i].subSet[0];
			}
			cumulativeChance = nextCumulativeChance;
		}
		return null;
	}

	/// <summary>
	/// Each outer pass waits for room and play, draws until an available spawnable is accepted,
	/// finds a free spot, takes the object from the pool, updates the pickup weight and then waits
	/// the spawn interval.
	/// </summary>
	private IEnumerator Spawn()
	{
		if (!_isResumed)
		{
			yield return new WaitForSeconds(_delayBeforeFirstSpawn);
		}
		else
		{
			_isResumed = false;
		}
		_spawnStartTime = Time.realtimeSinceStartup;
		while (true)
		{
			// Polls every 10 frames until there is room, the game is Playing and spawning is
			// allowed.
			while (_containerObject.childCount >= _maximumSpawnCount || GalvoTix.instance.CurrentState != GalvoTix.States.Playing || !_canSpawn)
			{
				for (int i = 0; i < 10; i++)
				{
					yield return null;
				}
			}
			_currentRetryCount = 0;
			bool isDone = false;
			// Selection phase: each accepted case sets _castArea and _angle for the placement
			// phase, while a null draw or rejection redraws and a frame is yielded after every
			// five attempts.
			while (!isDone)
			{
				if (_currentRetryCount == _maximumRetryBeforeYield)
				{
					_currentRetryCount = 0;
					yield return null;
				}
				else
				{
					_currentRetryCount++;
				}
				_selectedSpawn = SelectRandomSpawn();
				if (_selectedSpawn == null)
				{
					isDone = false;
					continue;
				}
				switch (_selectedSpawn.tag)
				{
				case "Pickup":
					isDone = GalvoTix.Perk.IsPerkAvailable(_selectedSpawn.name);
					if (isDone)
					{
						_castArea = 3.2f;
						_angle = Quaternion.identity;
					}
					break;
				case "HyperNova":
					// HyperNova uses radius 0, so it skips the overlap check, and copies the
					// spawner's rotation.
					isDone = GalvoTix.Pool.IsAnyObjectOfTypeAvailable(_selectedSpawn.name);
					if (isDone)
					{
						_castArea = 0f;
						_angle = _transform.rotation;
					}
					break;
				case "GenericPlanet":
				case "LowValuePlanet":
				case "MidValuePlanet":
				case "HiValuePlanet":
					isDone = GalvoTix.Pool.IsAnyObjectOfTypeAvailable(_selectedSpawn.name);
					if (isDone)
					{
						_castArea = 3.2f;
						_angle = Quaternion.Euler(UnityEngine.Random.Range(-180, 180), UnityEngine.Random.Range(-180, 180), UnityEngine.Random.Range(-180, 180));
					}
					break;
				case "SpecialPlanet":
					if (GalvoTix.Pool.IsAnyObjectOfTypeAvailable(_selectedSpawn.name))
					{
						// Tutorial-gated objects are accepted once their tutorial is complete or
						// disabled, or when the tutorial allows a new object now.
						if (GalvoTix.Tutorial.isSpecialPlanetCompleted || !GalvoTix.Tutorial.IsEnabled)
						{
							isDone = true;
						}
						else if (GalvoTix.Tutorial.CanShowNewTutorialObject())
						{
							isDone = true;
						}
						if (isDone)
						{
							_castArea = 3.2f;
							_angle = Quaternion.Euler(UnityEngine.Random.Range(-180, 180), UnityEngine.Random.Range(-180, 180), UnityEngine.Random.Range(-180, 180));
						}
					}
					break;
				case "AsteroidArea":
					if (GalvoTix.Pool.IsAnyObjectOfTypeAvailable(_selectedSpawn.name))
					{
						if (GalvoTix.Tutorial.IsAsteroidFieldCompleted || !GalvoTix.Tutorial.IsEnabled)
						{
							isDone = true;
						}
						else if (GalvoTix.Tutorial.CanShowNewTutorialObject())
						{
							isDone = true;
						}
						if (isDone)
						{
							_castArea = 3.2f;
							// Asteroid areas turn only about the vertical axis.
							_angle = Quaternion.Euler(0f, UnityEngine.Random.Range(-180, 180), 0f);
						}
					}
					break;
				case "Meteor":
					if (GalvoTix.Pool.IsAnyObjectOfTypeAvailable(_selectedSpawn.name))
					{
						if (GalvoTix.Tutorial.isMeteorCompleted || !GalvoTix.Tutorial.IsEnabled)
						{
							isDone = true;
						}
						else if (GalvoTix.Tutorial.CanShowNewTutorialObject())
						{
							isDone = true;
						}
						if (isDone)
						{
							_castArea = 1f;
							_angle = Quaternion.Euler(UnityEngine.Random.Range(-180, 180), UnityEngine.Random.Range(-180, 180), UnityEngine.Random.Range(-180, 180));
						}
					}
					break;
				// Unknown tags are never accepted, so the loop draws again.
				default:
					_castArea = 0f;
					_angle = Quaternion.identity;
					isDone = false;
					break;
				}
			}
			_currentRetryCount = 0;
			isDone = false;
			// Placement phase; the wait is checked again because placement can span frames.
			while (!isDone)
			{
				while (_containerObject.childCount >= _maximumSpawnCount || GalvoTix.instance.CurrentState != GalvoTix.States.Playing || !_canSpawn)
				{
					for (int k = 0; k < 10; k++)
					{
						yield return null;
					}
				}
				if (_currentRetryCount == _maximumRetryBeforeYield)
				{
					_currentRetryCount = 0;
					yield return null;
				}
				else
				{
					_currentRetryCount++;
				}
				switch (_selectedSpawn.tag)
				{
				case "Pickup":
				{
					// Pickups are aimed 10 units ahead of the spawner along the comet's direction
					// and spread over twice the box size; every spawn height is 5.
					_intendedPosition = _transform.position + OuterComet.instance.CurrentDirection * 10f;
					_intendedPosition = new Vector3(_intendedPosition.x + UnityEngine.Random.Range(-_xLenght * 2f, _xLenght * 2f), 5f, _intendedPosition.z + UnityEngine.Random.Range(-_zLenght * 2f, _zLenght * 2f));
					break;
				}
				case "HyperNova":
					// HyperNova always appears at the view center at the near plane.
					_intendedPosition = Camera.main.ViewportToWorldPoint(new Vector3(0.5f, 0.5f, Camera.main.nearClipPlane));
					_intendedPosition.y = 5f;
					break;
				case "GenericPlanet":
				case "LowValuePlanet":
				case "MidValuePlanet":
				case "HiValuePlanet":
					_intendedPosition = new Vector3(_transform.position.x + UnityEngine.Random.Range(-_xLenght, _xLenght), 5f, _transform.position.z + UnityEngine.Random.Range(-_zLenght, _zLenght));
					break;
				case "SpecialPlanet":
					if (GalvoTix.Tutorial.isSpecialPlanetCompleted || !GalvoTix.Tutorial.IsEnabled)
					{
						_intendedPosition = new Vector3(_transform.position.x + UnityEngine.Random.Range(-_xLenght, _xLenght), 5f, _transform.position.z + UnityEngine.Random.Range(-_zLenght, _zLenght));
					}
					else if (GalvoTix.Tutorial.CanShowNewTutorialObject())
					{
						// During the object's tutorial it is kept near the spawner's center line
						// in x.
						_intendedPosition = new Vector3(_transform.position.x + UnityEngine.Random.Range(-1, 1), 5f, _transform.position.z + UnityEngine.Random.Range(-_zLenght, _zLenght));
					}
					break;
				case "AsteroidArea":
					if (GalvoTix.Tutorial.IsAsteroidFieldCompleted || !GalvoTix.Tutorial.IsEnabled)
					{
						_intendedPosition = new Vector3(_transform.position.x + UnityEngine.Random.Range(-_xLenght, _xLenght), 5f, _transform.position.z + UnityEngine.Random.Range(-_zLenght, _zLenght));
					}
					else if (GalvoTix.Tutorial.CanShowNewTutorialObject())
					{
						_intendedPosition = new Vector3(_transform.position.x + UnityEngine.Random.Range(-1, 1), 5f, _transform.position.z + UnityEngine.Random.Range(-_zLenght, _zLenght));
					}
					break;
				case "Meteor":
					if (GalvoTix.Tutorial.isMeteorCompleted || !GalvoTix.Tutorial.IsEnabled)
					{
						_intendedPosition = new Vector3(_transform.position.x + UnityEngine.Random.Range(-_xLenght, _xLenght), 5f, _transform.position.z + UnityEngine.Random.Range(-_zLenght, _zLenght));
					}
					else if (GalvoTix.Tutorial.CanShowNewTutorialObject())
					{
						_intendedPosition = new Vector3(_transform.position.x + UnityEngine.Random.Range(-1, 1), 5f, _transform.position.z + UnityEngine.Random.Range(-_zLenght, _zLenght));
					}
					break;
				}
				if (IsAreaFree() && _canSpawn)
				{
					yield return null;
					GalvoTix.Pool.GetObjectForName(_selectedSpawn.name, true, _intendedPosition, _angle, _containerObject);
					isDone = true;
					// Pickup weight changes are skipped during HeadStart; the old pickup weight is
					// removed from the total and the new one added, keeping _maximumChance equal
					// to the sum without a full recalculation.
					if (!GalvoTix.Perk.HeadStart.IsActive)
					{
						_maximumChance -= _spawnables[6].chance;
						if (_selectedSpawn.tag.Equals("Pickup"))
						{
							if ((GalvoTix.Tutorial.isPerkCollectCompleted && GalvoTix.Tutorial.isEnabled) || !GalvoTix.Tutorial.isEnabled)
							{
								if (_spawnables[6].chance > 0f)
								{
									// E.g. base 1 with factor 0.1 gives weight 0.1, and the result
									// is never below 0.01.
									_pickupSpawnChanceFactor = UnityEngine.Random.Range(0.05f, 0.15f);
									_spawnables[6].chance = _initialPickupSpawnChance * _pickupSpawnChanceFactor;
									if (_spawnables[6].chance <= 0f)
									{
										_spawnables[6].chance = 0.01f;
									}
								}
							}
							else
							{
								// A tutorial pickup raises the arrow flag and turns pickups off
								// until SlowUpdate forces the next one.
								GalvoTix.Tutorial.isAnyPerkCollectArrowActive = true;
								_spawnables[6].chance = 0f;
							}
						}
						else if ((GalvoTix.Tutorial.isPerkCollectCompleted && GalvoTix.Tutorial.isEnabled) || !GalvoTix.Tutorial.isEnabled)
						{
							// With a 0.01 step a factor of 0.05 becomes 0.06, and the cap of 1
							// keeps the weight at most the base.
							_pickupSpawnChanceFactor += pickupSpawnChanceIncrease;
							if (_pickupSpawnChanceFactor > 1f)
							{
								_pickupSpawnChanceFactor = 1f;
							}
							_spawnables[6].chance = _initialPickupSpawnChance * _pickupSpawnChanceFactor;
						}
						_maximumChance += _spawnables[6].chance;
					}
				}
			}
			// During HeadStart the next spawn starts after one fixed update with no interval.
			if (GalvoTix.Perk.HeadStart.IsActive)
			{
				yield return new WaitForFixedUpdate();
				continue;
			}
			// The interval is measured in real time and checked once per fixed update.
			float nextSpawnTime = Time.realtimeSinceStartup + _spawnInterval;
			do
			{
				yield return new WaitForFixedUpdate();
			}
			while (nextSpawnTime - Time.realtimeSinceStartup > 0f);
		}
	}

	/// <summary>
	/// Reports whether no collider tagged as a spawnable lies within _castArea of the intended
	/// position; colliders with other tags do not block.
	/// </summary>
	private bool IsAreaFree()
	{
		if (_castArea == 0f)
		{
			return true;
		}
		_checkResult = Physics.OverlapSphere(_intendedPosition, _castArea, 9);
		for (int i = 0; i < _checkResult.Length; i++)
		{
			switch (_checkResult[i].tag)
			{
			case "LowValuePlanet":
			case "MidValuePlanet":
			case "HiValuePlanet":
			case "SpecialPlanet":
			case "Meteor":
			case "GenericPlanet":
			case "HyperNova":
			case "Pickup":
			case "AsteroidArea":
			case "Asteroid":
				return false;
			}
		}
		return true;
	}

	private void OnDrawGizmos()
	{
		// Draws the last checked sphere and a line from the comet, only after Initialize has set
		// _transform.
		if (_transform)
		{
			Gizmos.DrawWireSphere(_intendedPosition, _castArea);
			Gizmos.color = Color.cyan;
			Gizmos.color = Color.yellow;
			Gizmos.color = Color.white;
			Gizmos.DrawLine(OuterComet.transformInstance.position, Vector3.up);
		}
	}
}
