/*
 * Throws a burst of pooled resource pickups in a ring around this object, then returns this object
 * to the pool. Scatter picks the pool name from the resource tier and stores the count and speed.
 * The SpawnResources coroutine, which Scatter starts only during play, reads those values.
 */
using UnityEngine;
using System.Collections;

public class ScatterResources : MonoBehaviour
{
    private string  _resourceName       = string.Empty;
    private int     _resourceCount        = 0;
    private float   _speed              = 0.5f;
    
    public void Scatter(int resourceSeed, Resource.Resources resourceType)
    {
        Scatter (resourceSeed, resourceType, 0.5f);
    }

    public void Scatter(int resourceSeed, Resource.Resources resourceType, float speed)
    {
        // None or a negative count returns before anything is stored or spawned.
        if (resourceType == Resource.Resources.None || resourceSeed < 0)
            return;
        
        switch (resourceType)
        {
            case Resource.Resources.Low:
                _resourceName    = "Resource.Low";
                break;
            
            case Resource.Resources.Medium:
                _resourceName    = "Resource.Medium";
                break;
            
            case Resource.Resources.High:
                _resourceName    = "Resource.High";
                break;

            case Resource.Resources.Ultra:
                _resourceName    = "Resource.Ultra";
                break;
        }
        
        _resourceCount = resourceSeed;
        _speed          = speed;
        
        if (GalvoTix.instance.CurrentState == GalvoTix.States.Playing)
        {
            StartCoroutine("SpawnResources");
        }
    }
    
    IEnumerator SpawnResources()
    {
        // With 8 resources at the default speed: spawns are 45 degrees apart at height 7,
        // distances run from 2.0 in steps of 0.5/8 = 0.0625 up to 2.4375, and each wait is 0.0625
        // s, so the whole ring takes about half a second.
        float _anglePerSpawn                = 360.0f / _resourceCount;
        Vector3 _spawnPos                   = new Vector3 (transform.position.x, 7f, transform.position.z);
        float _powerPerSpawn                = _speed / _resourceCount;
        float _waitPerSpawn                 = .5f / _resourceCount;
        Transform _resource                 = null;
        
        // A count of zero skips the loop, since float division by zero gives infinity rather than
        // an error, and the object is recycled at once.
        for (int i = 0; i < _resourceCount; i++)
        {
            _resource                       = GalvoTix.Pool.GetObjectForName(_resourceName, false, _spawnPos, Quaternion.identity, null).transform;
            _resource.rotation              = Quaternion.AngleAxis(_anglePerSpawn * i, Vector3.up);
            _resource.GetComponent<Resource>().Distance = 2.0f + _powerPerSpawn * i;
            yield return new WaitForSeconds(_waitPerSpawn);
        }
        GalvoTix.Pool.Recycle(gameObject);
    }
}
