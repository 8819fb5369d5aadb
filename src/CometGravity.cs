/*
 * Calls Grab on Moon or Pickup objects that enter the field's trigger. Any other tag is ignored.
 */
using UnityEngine;

public class CometGravity : GravityField
{
	void OnTriggerEnter (Collider c)
	{
		switch (c.tag)
		{
			case "Moon":
				c.gameObject.GetComponent<Moon>().Grab();
				break;
			case "Pickup":
				c.gameObject.GetComponent<Pickup>().Grab();
				break;
		}
	}
}
