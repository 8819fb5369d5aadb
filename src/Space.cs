/*
 * Registers this object's position with the map while enabled and removes it on disable, using the
 * position at that moment.
 */
using UnityEngine;

public class Space : MonoBehaviour
{
    private Transform _transform         = null;
    
    private void Awake()
    {
        useGUILayout        = false;
        _transform          = transform;
    }
    
    private void OnEnable()
    {
        GalvoTix.Map.Register(_transform.position);
    }
    
    private void OnDisable()
    {
        GalvoTix.Map.UnRegister(_transform.position);
    }
}
