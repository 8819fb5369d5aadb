// Stands in for EZ GUI's EZScreenPlacement: puts its object at a pixel offset from a screen edge or centre, seen through a camera.
using UnityEngine;

public class EZScreenPlacement : MonoBehaviour
{
	public enum HORIZONTAL_ALIGN { LEFT, CENTER, RIGHT }

	public enum VERTICAL_ALIGN { TOP, CENTER, BOTTOM }

	/// <summary>Which screen edges screenPos counts from.</summary>
	[System.Serializable]
	public class RelativeTo
	{
		public HORIZONTAL_ALIGN horizontal = HORIZONTAL_ALIGN.LEFT;
		public VERTICAL_ALIGN vertical = VERTICAL_ALIGN.TOP;
	}

	/// <summary>Pixels from the edges in relativeTo (y up); z is the distance in front of the camera.</summary>
	public Vector3 screenPos;
	/// <summary>Keeps the object's distance from the camera instead of screenPos.z.</summary>
	public bool ignoreZ;
	public RelativeTo relativeTo = new RelativeTo();
	public Camera renderCamera;

	private void Start()
	{
		PositionOnScreen();
	}

	public void SetCamera(Camera cam)
	{
		renderCamera = cam;
		PositionOnScreen();
	}

	public void PositionOnScreen(Vector3 pos)
	{
		screenPos = pos;
		PositionOnScreen();
	}

	/// <summary>Moves the object to screenPos (nothing happens without a camera).</summary>
	private void PositionOnScreen()
	{
		Camera cam = renderCamera;
		if (cam == null && UIManager.instance != null && UIManager.instance.uiCameras.Length > 0)
			cam = UIManager.instance.uiCameras[0].camera;
		if (cam == null)
			cam = Camera.main;
		if (cam == null)
			return;
		float x = screenPos.x + (relativeTo.horizontal == HORIZONTAL_ALIGN.LEFT ? 0f : relativeTo.horizontal == HORIZONTAL_ALIGN.CENTER ? Screen.width / 2f : Screen.width);
		float y = screenPos.y + (relativeTo.vertical == VERTICAL_ALIGN.BOTTOM ? 0f : relativeTo.vertical == VERTICAL_ALIGN.CENTER ? Screen.height / 2f : Screen.height);
		float z = ignoreZ ? cam.WorldToScreenPoint(transform.position).z : screenPos.z;
		transform.position = cam.ScreenToWorldPoint(new Vector3(x, y, z));
	}
}
