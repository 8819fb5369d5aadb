using UnityEngine;

public class Test : MonoBehaviour
{

    // Use this for initialization
    void Awake()
    {
        // Zero is passed straight to Unity here, so the frame rate is left to the platform default
        // rather than capped by this script.
        Application.targetFrameRate = 0;
    }

    // Update is called once per frame
    void Update()
    {

    }
}
