/*
 * Tests whether a renderer's world bounding box intersects a camera's view frustum. The second
 * overload first scales the box size by safeZone; for example, 1.5 counts a renderer as visible
 * slightly before it enters the view.
 */
using UnityEngine;

public static class RendererExtensions {
    public static bool IsVisibleFrom(this Renderer renderer, Camera camera) {
		Plane[] planes = GeometryUtility.CalculateFrustumPlanes(camera);
		
        return GeometryUtility.TestPlanesAABB(planes, renderer.bounds);
    }
	
	public static bool IsVisibleFrom(this Renderer renderer, Camera camera, float safeZone){
		Bounds myBounds = new Bounds(renderer.bounds.center, renderer.bounds.size * safeZone);
		Plane[] planes = GeometryUtility.CalculateFrustumPlanes(camera);
		
        return GeometryUtility.TestPlanesAABB(planes, myBounds);
	}
}
