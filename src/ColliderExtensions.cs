/*
 * Tests whether a collider's axis-aligned bounds intersect a camera's view frustum, optionally
 * after scaling the box size by safeZone.
 */
using UnityEngine;

public static class ColliderExtensions
{

    public static bool IsVisibleFrom(this Collider collider, Camera camera)
    {
        Plane[] planes = GeometryUtility.CalculateFrustumPlanes(camera);
        return GeometryUtility.TestPlanesAABB(planes, collider.bounds);
    }

    public static bool IsVisibleFrom(this Collider collider, Camera camera, float safeZone)
    {
        // The centre stays put: .25 shrinks the box to a quarter, so only its core has to be in
        // view.
        Bounds _newBounds = new Bounds(collider.bounds.center, collider.bounds.size*safeZone);

        Plane[] planes = GeometryUtility.CalculateFrustumPlanes(camera);
        return GeometryUtility.TestPlanesAABB(planes, _newBounds);
    }

}
