/*
 * Plays a flipbook by assigning each Frame's UV array to the mesh in turn. It works on a private
 * copy of a skinned mesh or on the MeshFilter's instance mesh. Animate waits 1/framePerSecond real
 * seconds per frame, divided by timeScale when affectedByDeltaTime is set, and wraps to frame 0
 * until loopCount loops are done, or forever at -1. Stop hides a multi-frame renderer, while a
 * single frame stays applied and the component may remove itself.
 */
using System.Collections;
using UnityEngine;

public class TextureAtlasReader : AtlasReaderBase
{
	[System.Serializable()]
	public class Frame
	{
		public Vector2[] uvs;
	}

	public Frame[] frames = new Frame[0];

	public int totalColumns = 3;
	public int totalRows = 3;
	
	public int firstColumn = 0;
	public int firstRow = 0;
	

	private void Awake()
	{
		_transform = transform;
		useGUILayout = false;
		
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
		
		if (frames.Length > 1) { _mesh.MarkDynamic(); }

	}

	public override void Stop()
	{
		base.Stop();
		if (frames != null)
		{
			if (frames.Length > 1)
			{
				renderer.enabled = false;
			}
			else
			{
				if (_mesh.uv == null){
					
					print("UV NULL : " + _transform.name);
				}

				// These checks only log and the UV assignment still runs. The gameObject context
				// lets the editor highlight the object when the message is selected.
				if (_mesh.uv.Length < frames[_index].uvs.Length)
				{
					Debug.Log("Out Of Bounds : " + _transform.name, gameObject);
				}

				_mesh.uv = frames[_index].uvs;
				// The component removes itself only when it is not kept and animationLenght is 0,
				// leaving the single frame's UVs on the mesh.
				if (!keepAfterInitialization && animationLenght == 0)
				{
					frames = null;
					Destroy(this);
				}
			}
		}
	}

	public override void SetFrame(int frame) {
		Pause();
		_index = frame;
		renderer.enabled = true;
		_mesh.uv = frames[_index].uvs;
	}

	protected override IEnumerator Animate()
	{
		yield return null;	// Wait for Initilize

		while (true)
		{
			renderer.enabled = true;

			_mesh.uv = frames[_index].uvs;

			if (affectedByDeltaTime)
			{
				// Real time is divided by timeScale so playback follows game speed; while timeScale
				// is 0 the frame waits for the game to resume.
				while (Time.timeScale == 0f)
				{
					yield return null;
				}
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
				// A loop restarts while the completed count does not exceed loopCount; past that,
				// the loop ends and the optional recycle runs.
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
