/*
 * Draws one quad between two world points on the MeshFilter's instance mesh. It narrows or widens
 * from the start width to the end width and is tinted from the start colour to the end colour.
 * Initialize writes the fixed triangles, normals and UVs once. SetPosition then moves only the
 * four vertices, and Clear collapses them to the local origin when the component is disabled.
 */
using UnityEngine;

[RequireComponent(typeof(MeshFilter), typeof(MeshRenderer))]
public class TargetLineRenderer : MonoBehaviour
{
	private Mesh _mesh;
	private Transform _transform;

	private Vector3[] newVertices = new Vector3[4];
	
	private float _startWidth;
	/// <summary>
	/// Before SetWidth, the start half width is 0 and the end half width is 1, giving a wedge that
	/// is 0 wide at the start and 2 wide at the end.
	/// </summary>
	private float _endWidth = 1;

	private bool isInitialized;


	private void Initialize()
	{
		_transform = transform;
		_mesh = GetComponent<MeshFilter>().mesh;
		_mesh.MarkDynamic();

		_mesh.vertices = newVertices;
		_mesh.triangles = new[]{0,2,1,2,3,1};
		_mesh.normals = new[] { -Vector3.forward, -Vector3.forward, -Vector3.forward, -Vector3.forward };

		_mesh.uv = new[] {
			new Vector2(0, 0),
			new Vector2(1, 0),
			new Vector2(0, 1),
			new Vector2(1, 1),
		};

		isInitialized = true;
	}

	public void SetPosition(Vector3 start, Vector3 end)
	{
		if (!isInitialized)
		{
			Initialize();
		}

		var perpendicular = Vector3.Cross(-Vector3.up, end - start);
		perpendicular.Normalize();

		newVertices[0] = _transform.InverseTransformPoint(start + perpendicular * _startWidth);
		newVertices[1] = _transform.InverseTransformPoint(start + perpendicular * -_startWidth);
		newVertices[2] = _transform.InverseTransformPoint(end + perpendicular * _endWidth);
		newVertices[3] = _transform.InverseTransformPoint(end + perpendicular * -_endWidth);

		_mesh.vertices = newVertices;
	}

	public void SetWidth(float startWidth, float endWidth)
	{
		_startWidth = startWidth * .5f;
		_endWidth = endWidth * .5f;
	}

	public void SetColors(Color32 startColor, Color32 endColor)
	{
		if (!isInitialized)
		{
			Initialize();
		}
		// Colours follow vertex order: vertices 0 and 1 sit at the start and 2 and 3 at the end.
		_mesh.colors32 = new []{ startColor, startColor, endColor, endColor };
	}

	public void Clear()
	{
		if (!isInitialized)
		{
			Initialize();
		}
		newVertices[0] = Vector3.zero;
		newVertices[1] = Vector3.zero;
		newVertices[2] = Vector3.zero;
		newVertices[3] = Vector3.zero;
		_mesh.vertices = newVertices;
	}

	private void OnDisable()
	{
		Clear();
	}
}
