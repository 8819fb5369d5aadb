/*
 * Polls each frame until a comet wrapper clone exists, then moves the joint hierarchy under it and
 * hides three joint spheres, once.
 */
using System;
using UnityEngine;

[Serializable]
public class makeUnParent : MonoBehaviour
{
    public bool unParent;

    public makeUnParent()
    {
        // Starting true makes Update poll; clearing it ends the one-time setup.
        this.unParent = true;
    }

    public virtual void Start()
    {
    }

    public virtual void Update()
    {
        if (this.unParent)
        {
            MonoBehaviour.print("ley");
            var cometWrapper = GameObject.Find("[]Comet Wrapper(Clone)");
            // Without the wrapper nothing changes and the search repeats next frame.
            if (cometWrapper != null)
            {
                // A missing object makes Find return null and this throws before unParent is
                // cleared, so the setup retries next frame.
                GameObject.Find("cometObject.Version1/Joints").transform.parent = null;
                MonoBehaviour.print("unparented");
                GameObject.Find("Joints").transform.parent = GameObject.Find("[]Comet Wrapper(Clone)").transform;
                GameObject.Find("Joints/joint31Sphere1").GetComponent<Renderer>().enabled = false;
                GameObject.Find("Joints/joint39Sphere1").GetComponent<Renderer>().enabled = false;
                GameObject.Find("Joints/joint46Sphere1").GetComponent<Renderer>().enabled = false;
                this.unParent = false;
            }
        }
    }
}
