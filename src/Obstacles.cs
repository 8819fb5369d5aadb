/*
 * Acts as a destructible obstacle that damages whatever hits it outside loading and paused states:
 * moons only take damage, while meteors, planets and asteroids are also pushed away when the
 * obstacle's renderer is visible.
 */
using UnityEngine;
using JetBrains.Annotations;


[UsedImplicitly]
public class Obstacles : Destructable
{
    void OnCollisionEnter(Collision c)
    {
        if (GalvoTix.instance.CurrentState != GalvoTix.States.InitialLoading && GalvoTix.instance.CurrentState != GalvoTix.States.Paused)
        {
            switch (c.gameObject.tag)
            {
                case "Moon":
                    c.gameObject.GetComponent<Destructable>().CurrentHp -= damage;
                    break;
                case "Meteor":
                case "GenericPlanet":
                case "LowValuePlanet":
                case "MidValuePlanet":
                case "HiValuePlanet":
                case "SpecialPlanet":
                case "Asteroid":
                    c.gameObject.GetComponent<Destructable>().CurrentHp -= damage;
                    // The push runs from the obstacle's centre toward the other body, scaled by
                    // explosionForce and applied at the first contact point.
                    if (renderer.IsVisibleFrom(Camera.main))
                        c.transform.rigidbody.AddForceAtPosition((c.transform.position - _transform.position) * explosionForce, c.contacts[0].point);
                    break;
            }
        }
    }
}
