/*
 * Plays a flipbook by giving the mesh each Frame's UVs and scaling local x and z by that frame's
 * scale against the scale read in Awake. Awake uses a private copy of a skinned mesh, or the
 * MeshFilter's instance mesh. Animate shows a frame and waits 1/framePerSecond real seconds,
 * divided by timeScale when affectedByDeltaTime is set, before advancing. It loops per loopCount,
 * forever at -1, and may then recycle the object through GalvoTix.Pool.
 */
using System.Collections;
using UnityEngine;

public class IrregularAtlasReader : AtlasReaderBase
{

	[System.Serializable()]
	public class Frame
	{
		public Vector2[] uvs;
		public Vector3 scale;
	}

	public Frame[] frames = new Frame[0];

	private Vector3 _initialScale;

	public int startIndex = 0;

	private void Awake()
	{
		useGUILayout = false;
		_transform = transform;
		_initialScale = _transform.localScale;

		if (_transform.GetComponent<SkinnedMeshRenderer>() != null)
		{
			_mesh = (Mesh)Instantiate(_transform.GetComponent<SkinnedMeshRenderer>().sharedMesh);
			_transform.GetComponent<SkinnedMeshRenderer>().sharedMesh = _mesh;
		}
		else
		{
			_mesh = _transform.GetComponent<MeshFilter>().mesh;
		}

		_waitLenght = 1f / framePerSecond;
		// Only multi-frame atlases mark the mesh dynamic, since a single frame is written once.
		if (frames.Length > 1) { _mesh.MarkDynamic(); }
	}

	public override void Stop()
	{
		base.Stop();
		if (frames != null)
		{
			// Stopping a multi-frame animation hides the renderer. A single frame stays applied,
			// and when it is not kept and animationLenght is 0 the component removes itself.
			if (frames.Length > 1)
			{
				renderer.enabled = false;
			}
			else
			{
				_mesh.uv = frames[_index].uvs;
				_transform.localScale = new Vector3(_initialScale.x * frames[_index].scale.x, _initialScale.y, _initialScale.z * frames[_index].scale.z);
				if (!keepAfterInitialization && animationLenght == 0)
				{
					frames = null;
					Destroy(this);
				}
			}
		}
	}

	public override void SetFrame(int frame) {
		// Shows one chosen frame; frame must be a valid index into frames.
		Pause();
		_index = frame;
		renderer.enabled = true;
		_mesh.uv = frames[_index].uvs;
		_transform.localScale = new Vector3(_initialScale.x * frames[_index].scale.x, _initialScale.y, _initialScale.z * frames[_index].scale.z);
	}
	
	protected override IEnumerator Animate()
	{
		yield return null;	// Wait for Initilize
		
		while (true)
		{
			renderer.enabled = true;
			
			_mesh.uv = frames[_index].uvs;
			_transform.localScale = new Vector3(_initialScale.x * frames[_index].scale.x, _initialScale.y, _initialScale.z * frames[_index].scale.z);
			
			if (affectedByDeltaTime)
			{
				// Real time is divided by timeScale so the animation slows down and speeds up with
				// game time; while timeScale is 0 the frame waits for the game to resume.
				while (Time.timeScale == 0f)
				{
					yield return null;
				}
				// At 10 fps and timeScale 0.5, a frame lasts 0.1 / 0.5 = 0.2 s of real time.
				_targetTime = Time.realtimeSinceStartup + _waitLenght/Time.timeScale;
			}
			else
			{
				_targetTime = Time.realtimeSinceStartup + _waitLenght;
			}
			
			while (Time.realtimeSinceStartup < _targetTime)
			{
				yield return null;
			}
			
			_index++;
			if (_index == frames.Length)
			{
				_loopCompleted++;
				// A loop restarts while the completed count does not exceed loopCount, so from a
				// zero count the frames play loopCount + 1 times.
				if (loopCount == -1 || _loopCompleted <= loopCount)
				{
					_index = 0;
				}
				else
				{
					break;
				}
			}
		}
		if (destroyInTheEnd)
		{
			GalvoTix.Pool.Recycle(gameObject);
		}
	}
}
