/*
 * Records which grid positions are occupied so callers can test a spot's x and z before using it.
 * Removals happen at once in Random camera mode; otherwise they are queued and released one per
 * second, or all together by ClearQueue and Reset. The class also drives a two-slot blend material
 * for the level background: Start loads four textures, and each theme change starts the Blend
 * coroutine. That coroutine fades toward the current theme's texture in whichever direction the
 * present blend value allows. The remaining public methods stop the blend, snap it to a value or
 * change its speed.
 */
using System;
using System.Collections;
using UnityEngine;
using System.Collections.Generic;
using Random = UnityEngine.Random;

public class MapManager : MonoBehaviour
{
	/// <summary>
	/// Duplicates are allowed, and Remove drops only the first equal entry, so a position
	/// registered twice needs two removals.
	/// </summary>
	private List<Vector3> _occupiedPositions = new List<Vector3>(9);
	private Queue<Vector3> _deRegisterQueue = new Queue<Vector3>(8);

	private Transform _targetObject;

	public Material blendMaterial;
	public Texture[] _textures;

	private float _blend;
	private float _initialBlendSpeed = 0.005f;
	private float _currentBlendSpeed = 0.005f;


	private int _lastTexture;
	private bool _isBlending = false;
	private bool _autoBlending = true;

	/// <summary>
	/// Passes the target only to TileSpawners present when it is set; spawners created later do not
	/// receive it.
	/// </summary>
	public Transform TargetObject
	{
		get
		{
			return _targetObject;
		}
		set
		{
			TileSpawner[] spawner = FindObjectsOfType(typeof(TileSpawner)) as TileSpawner[];
			for (int i = 0; i < spawner.Length; i++)
			{
				spawner[i].targetObject = value;	
			}
			_targetObject = value;
		}
	}

	public bool AutoBlending
	{
		get
		{
			return _autoBlending;
		}
	}

	public void Register(Vector3 position)
	{
		_occupiedPositions.Add(position);
	}

	public void UnRegister(Vector3 position)
	{
		if(GalvoTix.CameraManager.RandomCameraMode == CameraManager.CameraLockMode.Random)
			_occupiedPositions.Remove(position);
		else
			_deRegisterQueue.Enqueue(position);
	}

	public void ClearQueue()
	{
		while(_deRegisterQueue.Count > 0)
		{
			_occupiedPositions.Remove(_deRegisterQueue.Dequeue());
		}
	}

	private void Dequeue()
	{
		if(_deRegisterQueue.Count > 0)
		{
			_occupiedPositions.Remove(_deRegisterQueue.Dequeue());
		}
	}

	/// <summary>
	/// Ignores y and uses exact float equality, so (2,5,3) blocks (2,0,3) but not (2.001,0,3).
	/// </summary>
	public bool IsPositionAvailable(Vector3 position)
	{
		for (int i = 0; i < _occupiedPositions.Count; ++i)
		{
			if(_occupiedPositions[i].x == position.x)
			{
				if(_occupiedPositions[i].z == position.z)
				{
					return false;
				}
			}
		}
		return true;
	}

	void Awake()
	{
		_targetObject = OuterComet.transformInstance;
	}

	void Start()
	{
		//Load all textures
		_textures = new Texture[4];
		// Loads backgroundLevel1 to backgroundLevel4; Blend indexes this array with the current
		// theme cast to int.
		for (int i = 0; i < _textures.Length; ++i)
		{
			_textures[i] = Resources.Load("Textures/Level Background/backgroundLevel" + (i+1)) as Texture;
		}

		//Set Initial Textures
		blendMaterial.SetTexture("_MainTex", _textures[0]);
		blendMaterial.SetTexture("_Texture2", _textures[1]);
		blendMaterial.SetFloat("_Blend", 0.0f);

		//Register with LevelManager Event
		GalvoTix.Level.OnThemeChanged += Level_OnThemeChanged;
		// After a two-second delay, frees one queued position each second.
		InvokeRepeating("Dequeue", 2, 1);
	}

	void Level_OnThemeChanged()
	{
		// Theme changes during initial loading switch no texture.
		if(GalvoTix.instance.CurrentState != GalvoTix.States.InitialLoading)
			StartCoroutine("Blend");
	}

	public void Reset()
	{
		ClearQueue();

		// Passing the name stops the coroutine started by name in Level_OnThemeChanged.
		StopCoroutine("Blend");
		_isBlending = false;
		blendMaterial.SetTexture("_MainTex", _textures[0]);
		blendMaterial.SetTexture("_Texture2", _textures[1]);
		blendMaterial.SetFloat("_Blend", 0.0f);
		_blend = 0.0f;
	}

	public void SetBlendSpeed(float newSpeed)
	{
		_currentBlendSpeed = newSpeed;
	}

	public void ResetBlendSpeed()
	{
		_currentBlendSpeed = _initialBlendSpeed;
	}

	/// <summary>
	/// StopAutoBlend and ResumeAutoBlend both halt any running fade; they differ only in the flag
	/// that lets Blend start.
	/// </summary>
	public void StopAutoBlend()
	{
		_autoBlending = false;
		StopCoroutine("Blend");
		_isBlending = false;
	}

	public void ResumeAutoBlend()
	{
		_autoBlending = true;
		StopCoroutine("Blend");
		_isBlending = false;
	}

	public void SetTextureTo(int index)
	{
		StopCoroutine("Blend");
		blendMaterial.SetTexture ("_MainTex", _textures[index]);
		SetBlendTo(0.0f);
	}

	public void SetBlendTo(float blend)
	{
		StopCoroutine("Blend");
		_isBlending = false;
		_blend = blend;
		blendMaterial.SetFloat("_Blend", Mathf.Clamp01(_blend));
	}

	/// <summary>
	/// After a fade up, _Texture2 holds the visible image and _MainTex is empty; copying it across
	/// and setting the blend to 0 keeps the same picture on the main slot.
	/// </summary>
	public void MakeVisibleTexturePrimary()
	{
		if(_blend > 0.0f)
		{
			blendMaterial.SetTexture("_MainTex", blendMaterial.GetTexture("_Texture2"));
			SetBlendTo(0.0f);
		}
	}

	/// <summary>
	/// _lastTexture starts at 0, so the first call never returns index 0.
	/// </summary>
	private int GetRandomTextureIndex()
	{
		int index = Random.Range(0, _textures.Length);
		while(index == _lastTexture)
		{
			index = Random.Range(0, _textures.Length);
		}

		_lastTexture = index;
		return index;
	}

	/// <summary>
	/// Does nothing while disabled or while a fade runs. If the blend is above 0 it puts the theme
	/// texture in _MainTex and fades down; otherwise it puts it in _Texture2 and fades up. At 0.005
	/// per frame a full fade takes about 200 frames.
	/// </summary>
	IEnumerator Blend()
	{
		if(_autoBlending && !_isBlending)
		{
			_isBlending = true;
			if(_blend > 0.0f)
			{
				blendMaterial.SetTexture ("_MainTex", _textures[(int)GalvoTix.Level.CurrentTheme]);
				while(_blend >= 0.0f)
				{
					_blend-=_currentBlendSpeed;
					if(_blend < 0.0f) 
					{
						_blend = 0.0f;
						break;
					}
					blendMaterial.SetFloat("_Blend", _blend);
					yield return null;
				}
				// At blend 0 this slot is hidden, so clearing it does not change the picture.
				blendMaterial.SetTexture("_Texture2", null);
			}
			else
			{
				blendMaterial.SetTexture ("_Texture2", _textures[(int)GalvoTix.Level.CurrentTheme]);
				while(_blend <= 1.0f)
				{
					_blend+=_currentBlendSpeed;
					if(_blend > 1.0f) 
					{
						_blend = 1.0f;
						break;
					}
					blendMaterial.SetFloat("_Blend", _blend);
					yield return null;
				}
				// At blend 1 only _Texture2 is visible, so _MainTex can be cleared.
				blendMaterial.SetTexture("_MainTex", null);
			}
			_isBlending = false;
		}
	}
}
