/*
 * Scales the object once at Start so its bounds, projected by the perspective camera, span
 * percentageOfScreen of the screen height or width. If that would overflow the other dimension, it
 * fits that dimension instead.
 */
using UnityEngine;

public class GuiElementSizer : MonoBehaviour
{
    public enum Alignment {
        Width,
        Height
    }
    
    public Alignment alignTo = Alignment.Height;
    
    public float percentageOfScreen = .9f;

    public bool isAxisY = true;
    
    public bool rendererBounds;
    public bool isPositionRelativeToPaddings;


    public float maximumAllowedWidthPercentage = .95f;
    public float maximumAllowedHeightPercentage = .95f;
    private Bounds bounds;
    
    public Rect BoundsToScreenRect(Bounds bounds)
    {
        // Corners are projected at z 0 whatever the bounds' depth.
        Vector3 a = GalvoTix.CameraManager.PerspectiveCamera.WorldToScreenPoint(new Vector3(bounds.min.x, bounds.max.y, 0));
        Vector3 b = GalvoTix.CameraManager.PerspectiveCamera.WorldToScreenPoint(new Vector3(bounds.max.x, bounds.min.y, 0));

        return new Rect(a.x, Screen.height - a.y, b.x - a.x, a.y - b.y);
    }

    private void Start()
    {
        Bounds _bounds;

        if (rendererBounds)
        {
            _bounds = renderer.bounds;
        }
        else
        {
            _bounds = collider.bounds;
        }



        float percentage;

        Rect rect = BoundsToScreenRect(_bounds);

        if (alignTo == Alignment.Height)
        {
            // Dividing by 95% of the size makes the factor about 5% larger than an exact fit: a
            // screen height of 1000, .9, and a rect height of 500 give 900/475 ≈ 1.89.
            percentage = (Screen.height * percentageOfScreen) / (rect.height * .95f);

            float x = Screen.width * percentageOfScreen - rect.width * percentage;

            // A negative x means the scaled width would exceed the allowed width; the width-based
            // factor is then used without a further check.
            if (x < 0)
            {
                Debug.Log("Screen height limit reached");
                percentage = (Screen.width * percentageOfScreen) / (rect.width * .95f);
            }
        }
        else
        {
            percentage = (Screen.width * percentageOfScreen) / (rect.width * .95f);

            float x = Screen.height * percentageOfScreen - rect.height * percentage;

            if (x < 0)
            {
                Debug.Log("Screen width limit reached");
                percentage = (Screen.height * percentageOfScreen) / (rect.height * .95f);
            }
        }

        if (isPositionRelativeToPaddings)
        {
            EZScreenPlacement _screenPlacement = GetComponent<EZScreenPlacement>();
            // The offset passed is -Screen.height × (1 − percentage + .01), using the scale factor
            // rather than a screen fraction.
            _screenPlacement.PositionOnScreen(new Vector3(0f, -Screen.height * (1f - percentage + .01f), 0f));
        }

        // Y mode scales x and y; otherwise x and z are scaled, for an object laid out in the XZ
        // plane.
        if (isAxisY)
        {
            transform.localScale = new Vector3(transform.localScale.x * percentage, transform.localScale.y * percentage, transform.localScale.z);
        }
        else
        {
            transform.localScale = new Vector3(transform.localScale.x * percentage, transform.localScale.y, transform.localScale.z * percentage);
        }
    }
}
