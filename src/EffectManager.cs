using UnityEngine;

/// <summary>
/// This spawns pooled effects and skips a spawn when a matching effect already sits within 0.2
/// units.
/// </summary>
public class EffectManager : MonoBehaviour
{
	#region Private Variables
	// this variables used for physics call checking result
	private Collider[] checkResult;
	#endregion
	
	#region Private Methods
	private void Awake()
	{
		// must define or god knows why monobehavior makes gui layout calls.
		useGUILayout = false;
	}
    /// <summary>
    /// This returns false when any collider on the given layer within radius 0.2 matches the
    /// name, or the tag if tag is set.
    /// </summary>
    private bool CanSpawnEffect(Vector3 point, int layerNo, string explosionName, bool tag)
	{
		// send sphere check intersecting objects
        checkResult = Physics.OverlapSphere(point, 0.2f, 1 << layerNo);
		
		// check all results
        for (int i = 0; i < checkResult.Length; i++)
		{
            if (tag)
            {
                if (checkResult[i].tag.Equals(explosionName))
                {
                    return false;
                }
            }
            else
            {
                if (checkResult[i].name.Equals(explosionName))
                {
                    return false;
                }
            }
		}
		// none match!
		return true;
	}
	#endregion
	
	#region Public Methods
    /// <summary>
	/// Spawns effect from pool which follows given object.
    /// </summary>
    /// <param name="snapTarget">Object for particle to follow</param>
    /// <param name="snapOffset"> </param>
    /// <param name="effectName">object name in buffer / pool</param>
    /// <param name="ignoreOtherEffects"></param>
    /// <param name="tag"></param>
	public void SpawnEffect(Transform snapTarget, Vector3 snapOffset, string effectName, bool ignoreOtherEffects = false, bool tag = false, bool onlyPool = true)
	{
		// The overlap check uses the target's position, not position plus offset.
		if (ignoreOtherEffects || CanSpawnEffect(snapTarget.position, 10, effectName, tag))
		{
            GameObject explosionEffectInstance;

            // Effects spawn at the origin with a random yaw. SnapToGameObject, if the prefab has
            // it, moves the effect onto the target.
            if (tag)
            {
                explosionEffectInstance = GalvoTix.Pool.GetObjectForTag(effectName, onlyPool, Vector3.zero, 
                    Quaternion.Euler(0f, Random.Range(-180, 180), 0f), null);
            }
            else
            {
                explosionEffectInstance = GalvoTix.Pool.GetObjectForName(effectName, onlyPool, Vector3.zero,
                    Quaternion.Euler(0f, Random.Range(-180, 180), 0f), null);
            }
			if (explosionEffectInstance)
			{
				SnapToGameObject snapToScript = explosionEffectInstance.GetComponent<SnapToGameObject>();
				if (snapToScript)
				{
					snapToScript.SnapTarget = snapTarget;
					snapToScript.Offset = snapOffset;
				}
                snapToScript = null;
                explosionEffectInstance = null;
			}
		}
	}
    /// <summary>
    /// Call SpawnEffect with snapOffset Vector3.zero
    /// </summary>
    /// <param name="snapTarget">Object for particle to follow</param>
    /// <param name="effectName">object name in buffer / pool</param>
    /// <param name="ignoreOtherEffects"></param>
    /// <param name="tag"></param>
	public void SpawnEffect(Transform snapTarget, string effectName, bool ignoreOtherEffects = false, bool tag = false, bool onlyPool = true)
	{
		SpawnEffect(snapTarget, Vector3.zero, effectName, ignoreOtherEffects, tag, onlyPool);
	}
    /// <summary>
    /// Spawns effect from pool at given position.
    /// </summary>
    /// <param name="position">position of particle</param>
    /// <param name="effectName">object name in buffer / pool</param>
    /// <param name="ignoreOtherEffects"></param>
    /// <param name="tag"></param>
	public void SpawnEffect(Vector3 position, string effectName, bool ignoreOtherEffects = false, bool tag = false, bool onlyPool = true)
	{
        // sets particle height, which is stuck in ground for some planets
        position = new Vector3(position.x, 7f, position.z);

		if (ignoreOtherEffects || CanSpawnEffect(position, 10, effectName, tag))
		{
            if (tag)
            {
                GalvoTix.Pool.GetObjectForTag(effectName, onlyPool, position, Quaternion.Euler(0f, Random.Range(-180, 180), 0f), null);
            }
            else
            {
                GalvoTix.Pool.GetObjectForName(effectName, onlyPool, position, Quaternion.Euler(0f, Random.Range(-180, 180), 0f), null);
            }
		}
	}
	#endregion
}
