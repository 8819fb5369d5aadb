/*
 * Sizes and centres this camera's viewport from the on-screen size of the sibling
 * "Group/Background" renderer, then shifts it by the padding values.
 */
using UnityEngine;

public class CameraClipSizer : MonoBehaviour
{
    public float widthRate = .9f;
    public float heightRate = .7f;
    public bool calculateHeight;

    public float topPadding;
    public float leftPaddind;

    public Rect BoundsToScreenRect(Bounds bounds)
    {
        Vector3 a = camera.WorldToScreenPoint(new Vector3(bounds.min.x, bounds.max.y, 0));
        Vector3 b = camera.WorldToScreenPoint(new Vector3(bounds.max.x, bounds.min.y, 0));

        // Flips y to a top-left origin; a is the top-left corner and b the bottom-right.
        return new Rect(a.x, Screen.height - a.y, b.x - a.x, a.y - b.y);
    }

    private void Start()
    {

        Bounds backgroundBounds = transform.parent.FindChild("Group/Background").renderer.bounds;
        float x = BoundsToScreenRect(backgroundBounds).width*widthRate/Screen.width;

        float y;

        if (calculateHeight)
        {
            y = BoundsToScreenRect(backgroundBounds).height*heightRate/Screen.height;
        }
        else
        {
            y = 1f;
        }

        // For example, a background 800 px wide on a 1000 px screen with widthRate .9 gives x =
        // .72 and a left edge at .14 plus leftPaddind.
        camera.rect = new Rect((1f - x) / 2 + leftPaddind, (1f - y) / 2 - topPadding, x, y);
    }

}
