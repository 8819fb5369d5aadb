/*
 * Breaks a planet apart in two bursts when this object is enabled. After one second of real time,
 * every child under "First Burst" is pushed outward from this object's center. Then every child
 * under "Second Burst" is switched on and pushed: the child named shard34 is launched straight up
 * and spun, and the rest are blasted from a point ten units below the center.
 */
using UnityEngine;
using System.Collections;

public class CometPlanetShatter : MonoBehaviour {
    public float force1;
    public float force2;
    public float foreceSingle = 50f;
    public float radius1 = 25f;
    public float radius2 = 25f;

    private void OnEnable() {
        StartCoroutine("Explode");
        
        
    }
    
    IEnumerator Explode()
    {
        // Real time is used, so the delay runs the same when the time scale is slowed or paused.
        float targetTime = Time.realtimeSinceStartup + 1f;
        while (targetTime - Time.realtimeSinceStartup > 0)
        {
            yield return null;
        }
        for (int i = 0; i < transform.FindChild("First Burst").childCount; i++)
        {
            transform.FindChild("First Burst").GetChild(i).rigidbody.AddExplosionForce(force1, transform.position, radius1);
        }
        while (targetTime - Time.realtimeSinceStartup > 0)
        {
            yield return null;
        }
        for (int i = 0; i < transform.FindChild("Second Burst").childCount; i++)
        {
            transform.FindChild("Second Burst").GetChild(i).gameObject.SetActive(true);
            if(transform.FindChild("Second Burst").GetChild(i).name.Equals("shard34"))
            {
                transform.FindChild("Second Burst").GetChild(i).rigidbody.AddForce(new Vector3(0, foreceSingle, 0), ForceMode.Impulse);
                transform.FindChild("Second Burst").GetChild(i).rigidbody.AddTorque(new Vector3(0, foreceSingle, 0));
            }
            else
            {
                transform.FindChild("Second Burst").GetChild(i).rigidbody.AddExplosionForce(force2, transform.position - new Vector3(0,10,0), radius2);
            }
        }
    }
}
