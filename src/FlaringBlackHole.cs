/*
 * Runs a timed flare. For 3.1 s of unpaused real time it only animates, then it deals 999 damage
 * to every listed kind of destructible the capsule cast along its length reports. For the next
 * 2.15 s it enables its trigger so anything of those kinds staying inside is destroyed, and
 * finally it disables the collider. Pauses stretch both timers and pause the atlas animation.
 */
using UnityEngine;
using System.Collections;


public class FlaringBlackHole : MonoBehaviour {

    float _targetTime;
    float _timeLeft;
    Transform _transform;
    TextureAtlasReader _atlasReader;

    /// <summary>
    /// Half the object's z scale along its forward axis; the capsule runs from position plus this
    /// to position minus this.
    /// </summary>
    Vector3 _lenght;

    void Awake ()
    {
        _transform = transform;
        _lenght = _transform.forward * (_transform.localScale.z / 2);
        _atlasReader = _transform.GetComponent<TextureAtlasReader>();
    }

    void OnEnable()
    {
        // A pooled flare comes back at a new rotation, so its axis is taken again.
        _lenght = _transform.forward * (_transform.localScale.z / 2);
        // The collider stays off until the first phase ends, so OnTriggerStay cannot destroy
        // anything early.
        collider.enabled = false;
        StartCoroutine(UpdateCollider());
    }

    IEnumerator UpdateCollider()
    {
        // On each unpaused frame the remaining time is stored; while paused, the deadline is
        // pushed to now plus that remainder, so paused time is not counted: 1 s left when pausing
        // still leaves 1 s after resuming.
        _targetTime = Time.realtimeSinceStartup + 3.1f;
        while (Time.realtimeSinceStartup < _targetTime)
        {
            if (GalvoTix.Game.IsPaused)
            {
                _atlasReader.Pause();
                _targetTime = Time.realtimeSinceStartup + _timeLeft;
            }
            else
            {
                _timeLeft = _targetTime - Time.realtimeSinceStartup;
                _atlasReader.Play();
            }
            yield return null;
        }

        RaycastHit[] hit = Physics.CapsuleCastAll(_transform.position + _lenght, _transform.position - _lenght, 0.55f, _transform.forward, 0f);
        for (int h = 0; h < hit.Length; h++)
        {
            // Only the listed tags lose 999 HP; any other hit is skipped.
            switch (hit[h].transform.tag)
            {
                case "SpecialPlanet":
                case "GenericPlanet":
                case "LowValuePlanet":
                case "MidValuePlanet":
                case "HiValuePlanet":
                case "Moon":
                case "Meteor":
                case "Asteroid":
                    hit[h].transform.gameObject.GetComponent<Destructable>().CurrentHp -= 999;
                    break;
                default:
                    continue;
            }
        }
        collider.enabled = true;

        // The second phase reuses _timeLeft from the first and handles pauses the same way.
        _targetTime = Time.realtimeSinceStartup + 2.15f;
        while (Time.realtimeSinceStartup < _targetTime)
        {
            if (GalvoTix.Game.IsPaused)
            {
                _atlasReader.Pause();
                _targetTime = Time.realtimeSinceStartup + _timeLeft;
            }
            else
            {
                _timeLeft = _targetTime - Time.realtimeSinceStartup;
                _atlasReader.Play();
            }
            yield return null;
        }
        collider.enabled = false;
    }




    /// <summary>
    /// Fires only while the trigger is enabled in the second phase; outside loading and paused
    /// states, each listed kind is destroyed outright rather than damaged.
    /// </summary>
    void OnTriggerStay(Collider c)
    {
        if (GalvoTix.instance.CurrentState != GalvoTix.States.InitialLoading && GalvoTix.instance.CurrentState != GalvoTix.States.Paused)
        {
            switch (c.tag)
            {
                
                case "SpecialPlanet":
                case "GenericPlanet":
                case "LowValuePlanet":
                case "MidValuePlanet":
                case "HiValuePlanet":
                case "Moon":
                case "Meteor":
                case "Asteroid":
                    c.GetComponent<Destructable>().Destruct();
                    break;
            }
        }
    }


}
