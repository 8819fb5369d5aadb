/*
 * Every three seconds, starting at once, swaps this renderer's shared material between mats[1] and
 * mats[0]; mats needs at least two entries.
 */
using UnityEngine;

public class TestScript : MonoBehaviour
{

    public Material[] mats;
    void Start()
    {
        InvokeRepeating("Repeat", 0, 3);
    }
    bool first = true;
    void Repeat()
    {
        if (first)
        {
            renderer.sharedMaterial = mats[1];
        }
        else
        {
            renderer.sharedMaterial = mats[0];
        }
        first = !first;
    }
}
