// Stands in for Unity 4's Camera (orthographic/perspective projection for the screen/viewport/world conversions) and GeometryUtility.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum CameraClearFlags { Skybox = 1, Color = 2, SolidColor = 2, Depth = 3, Nothing = 4 }

    public class Camera : Behaviour
    {
        public bool orthographic;
        public float orthographicSize = 5f, fieldOfView = 60f, nearClipPlane = 0.3f, farClipPlane = 1000f, depth;
        public int cullingMask = -1, eventMask = -1;
        public Rect rect = new Rect(0f, 0f, 1f, 1f);
        public CameraClearFlags clearFlags = CameraClearFlags.Skybox;
        private float _aspect = -1f;

        public float pixelWidth { get { return rect.width * Screen.width; } }
        public float pixelHeight { get { return rect.height * Screen.height; } }
        public Rect pixelRect { get { return new Rect(rect.x * Screen.width, rect.y * Screen.height, pixelWidth, pixelHeight); } }
        /// <summary>Width over height of the camera's screen rect, unless set.</summary>
        public float aspect { get { return _aspect > 0f ? _aspect : pixelHeight > 0f ? pixelWidth / pixelHeight : 1f; } set { _aspect = value; } }

        private static IEnumerable<Camera> Live()
        {
            foreach (var go in EngineLoop.AllGameObjects)
                if (go.activeInHierarchy)
                    foreach (var c in go.GetComponents<Camera>())
                        if (c.enabled) yield return c;
        }
        /// <summary>The first enabled camera tagged "MainCamera".</summary>
        public static Camera main { get { foreach (var c in Live()) if (c.CompareTag("MainCamera")) return c; return null; } }
        public static Camera[] allCameras { get { return new List<Camera>(Live()).ToArray(); } }

        // half extents of the view at camera-space depth z
        private void Half(float z, out float hx, out float hy)
        {
            hy = orthographic ? orthographicSize : z * Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            hx = hy * aspect;
        }

        public Vector3 ViewportToWorldPoint(Vector3 v)
        {
            float hx, hy; Half(v.z, out hx, out hy);
            return transform.position + transform.rotation * new Vector3((2f * v.x - 1f) * hx, (2f * v.y - 1f) * hy, v.z);
        }
        public Vector3 WorldToViewportPoint(Vector3 p)
        {
            Vector3 l = Quaternion.Inverse(transform.rotation) * (p - transform.position);
            float hx, hy; Half(l.z, out hx, out hy);
            if (hy == 0f) return new Vector3(0.5f, 0.5f, l.z);
            return new Vector3(l.x / hx * 0.5f + 0.5f, l.y / hy * 0.5f + 0.5f, l.z);
        }
        public Vector3 ScreenToViewportPoint(Vector3 s)
        {
            Rect r = pixelRect;
            return new Vector3((s.x - r.x) / r.width, (s.y - r.y) / r.height, s.z);
        }
        public Vector3 ViewportToScreenPoint(Vector3 v)
        {
            Rect r = pixelRect;
            return new Vector3(r.x + v.x * r.width, r.y + v.y * r.height, v.z);
        }
        /// <summary>z of the point is the distance in front of the camera.</summary>
        public Vector3 ScreenToWorldPoint(Vector3 s) { return ViewportToWorldPoint(ScreenToViewportPoint(s)); }
        public Vector3 WorldToScreenPoint(Vector3 p) { return ViewportToScreenPoint(WorldToViewportPoint(p)); }

        public Ray ViewportPointToRay(Vector3 v)
        {
            Vector3 o = ViewportToWorldPoint(new Vector3(v.x, v.y, nearClipPlane));
            return new Ray(o, orthographic ? transform.forward : o - transform.position);
        }
        public Ray ScreenPointToRay(Vector3 s) { return ViewportPointToRay(ScreenToViewportPoint(s)); }
    }

    public static class GeometryUtility
    {
        /// <summary>The six frustum planes (left, right, bottom, top, near, far), normals pointing inside.</summary>
        public static Plane[] CalculateFrustumPlanes(Camera camera)
        {
            Vector3 f = camera.transform.forward;
            Vector3 nearC = camera.ViewportToWorldPoint(new Vector3(0.5f, 0.5f, camera.nearClipPlane));
            Vector3 farC = camera.ViewportToWorldPoint(new Vector3(0.5f, 0.5f, camera.farClipPlane));
            Vector3 bl = camera.ViewportToWorldPoint(new Vector3(0f, 0f, camera.farClipPlane)), tr = camera.ViewportToWorldPoint(new Vector3(1f, 1f, camera.farClipPlane));
            Vector3 bln = camera.ViewportToWorldPoint(new Vector3(0f, 0f, camera.nearClipPlane)), trn = camera.ViewportToWorldPoint(new Vector3(1f, 1f, camera.nearClipPlane));
            Vector3 right = camera.transform.right, up = camera.transform.up, mid = (nearC + farC) * 0.5f;
            // each side plane holds the near and far edge on that side; its normal points toward the centre line
            return new[]
            {
                SidePlane(bln, bl, up, mid),
                SidePlane(trn, tr, up, mid),
                SidePlane(bln, bl, right, mid),
                SidePlane(trn, tr, right, mid),
                new Plane(f, nearC),
                new Plane(-f, farC),
            };
        }

        private static Plane SidePlane(Vector3 nearCorner, Vector3 farCorner, Vector3 edgeDir, Vector3 inside)
        {
            Vector3 n = Vector3.Cross(farCorner - nearCorner, edgeDir);
            if (Vector3.Dot(n, inside - nearCorner) < 0f) n = -n;
            return new Plane(n, nearCorner);
        }

        /// <summary>False when the box is wholly behind any plane.</summary>
        public static bool TestPlanesAABB(Plane[] planes, Bounds bounds)
        {
            Vector3 c = bounds.center, e = bounds.extents;
            foreach (var pl in planes)
            {
                Vector3 n = pl.normal;
                float r = e.x * Mathf.Abs(n.x) + e.y * Mathf.Abs(n.y) + e.z * Mathf.Abs(n.z);
                if (pl.GetDistanceToPoint(c) + r < 0f) return false;
            }
            return true;
        }
    }
}
