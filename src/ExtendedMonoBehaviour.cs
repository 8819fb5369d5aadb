using UnityEngine;
using System.Collections;

public class ExtendedMonoBehaviour : MonoBehaviour
{
	/// <summary>
	/// Waits in real time, unaffected by Time.timeScale. With pauseWithGame it pushes the end time
	/// back by the time spent paused. The first paused frame only sets the baseline, and each
	/// paused frame after it adds that frame's gap. Callers must run it as a coroutine.
	/// </summary>
	protected IEnumerator WaitForSecondsRealTime (float time, bool pauseWithGame = false)
	{
		float _previousTime = 0f;

		float _targetTime = Time.realtimeSinceStartup + time;

		while (Time.realtimeSinceStartup < _targetTime) 
		{
			if (pauseWithGame && GalvoTix.Game.IsPaused)
			{
				if (_previousTime != 0f)
				{
					_targetTime += Time.realtimeSinceStartup - _previousTime;
				}
				
				_previousTime = Time.realtimeSinceStartup;
			}
			else
				_previousTime = 0f;
			
			yield return null;
		}
	}
}
