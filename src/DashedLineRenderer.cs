/*
 * Builds a dashed strip mesh between two world points, one quad per dash, with each edge offset
 * sideways along a horizontal perpendicular. Callers set dash and gap lengths with SetLineSize,
 * half widths with SetWidth and end colours with SetColors, then call SetPosition. SetPosition
 * rewrites vertex positions on every call but rebuilds buffers, triangles, UVs and colours only
 * when the dash count changes or colours were set. Disabling the component clears the mesh.
 */
using UnityEngine;

[RequireComponent(typeof(MeshFilter), typeof(MeshRenderer))]
public class DashedLineRenderer : MonoBehaviour
{
	private Color32[] _newColors;

	private Vector3[] _newVertices;
	private int[] _tris;
	private Vector2[] _uv;

	private Mesh _mesh;
	private Transform _transform;

	private float _currentWidth;
	private Color32 _currentColor;

	/// <summary>
	/// PerStroke fades each dash from color1 to color2. General fades across the whole line.
	/// Alternating gives each dash a single colour in turn, and the first dash gets color2 whenever
	/// the two differ.
	/// </summary>
	public enum ColorStyle
	{
		PerStroke,
		General,
		Alternating
	}

	/// <summary>
	/// PerStroke tapers every dash from width1 to width2. General tapers across the whole line.
	/// PingPong flips direction each dash: width1 to width2, then width2 to width1.
	/// </summary>
	public enum WidthStyle
	{
		PerStroke,
		General,
		PingPong
	}

	private ColorStyle _colorStyle = ColorStyle.General;

	public ColorStyle SetColorStyle
	{
		get { return _colorStyle; }
		set { _colorStyle = value; }
	}

	private WidthStyle _widthStyle = WidthStyle.General;

	public WidthStyle SetWidthStyle
	{
		get { return _widthStyle; }
		set { _widthStyle = value; }
	}

	// Desired width of the line
	private float _width1 = 1f;
	private float _width2 = 1f;

	/// <summary>
	/// _size1 is the dash length and _size2 the gap length, in world units.
	/// </summary>
	private float _size1 = 1f;
	private float _size2 = 1f;

	private Color32 _color1 = Color.white;
	private Color32 _color2 = Color.white;

	/// <summary>
	/// With smoothLine the final dash or gap is cut at the end point and the dash count rounds up.
	/// Without it, partial pieces keep full length and the count rounds to nearest.
	/// </summary>
	public bool smoothLine = true;

	private float CurrentWidth
	{
		get { return _currentWidth; }
		set { _currentWidth = value; }
	}

	/// <summary>
	/// Set when buffers are new or colours changed; colours, triangles and UVs are written only
	/// while it is set, and SetPosition clears it at the end.
	/// </summary>
	private bool fullUpdateRequired;
	private bool isInitialized;

	private void Initialize()
	{
		if (!_transform)
		{
			_transform = transform;
		}

		if (!_mesh)
		{
			_mesh = GetComponent<MeshFilter>().mesh;
			_mesh.MarkDynamic();
		}
	}

	public void SetPosition(Vector3 start, Vector3 end)
	{
		if (!isInitialized)
		{
			Initialize();
		}

		// A horizontal vector at right angles to the line; each edge of a dash is offset along it.
		var perpendicular = Vector3.Cross(-Vector3.up, end - start);
		perpendicular.Normalize();

		var line = end - start;
		var distance = line.magnitude;
		var remainingDistance = distance;

		float segmentSize = 0;

		line.Normalize();

		var currentPos = start;
		var nextPos = start + (line * _size1);

		var dashActive = true;

		var triCount = 0;

		int verticesCount;
		if(smoothLine)
		{
			// There are four vertices per dash-and-gap period: distance 10 with sizes 2 and 1
			// gives Ceil(3.33) = 4 dashes and 16 vertices, or Round to 3 dashes and 12 vertices
			// without smoothing.
			verticesCount = Mathf.CeilToInt (distance / (_size1 + _size2)) * 4;
		}
		else
		{
			verticesCount = Mathf.RoundToInt (distance / (_size1 + _size2)) * 4;
		}

		// Buffers are reallocated only when the dash count changes; otherwise only vertex
		// positions are updated, unless SetColors asked for a full update.
		if (_newVertices == null || _newVertices.Length != verticesCount)
		{
			fullUpdateRequired = true;
			_newVertices = new Vector3[verticesCount];
			_newColors = new Color32[verticesCount];
			_uv = new Vector2[verticesCount];
			// Six triangle indices per four vertices makes 1.5 times the vertex count.
			_tris = new int[verticesCount/2 + verticesCount];
		}

		_currentColor = _color1;
		_currentWidth = _width1;

		// triCount counts dashes written. The loop ends when the distance is used up or every
		// allocated quad is filled.
		while (remainingDistance > 0 && triCount < _newVertices.Length / 4)
		{
			if (dashActive)
			{
				if (remainingDistance < _size1)
				{
					if(smoothLine)
					{
						// This equals remainingDistance, so the last dash ends exactly at the end
						// point.
						segmentSize = _size1 - ( _size1 - remainingDistance );
					}
					else
					{
						segmentSize = _size1;
					}
					remainingDistance = 0;
				}
				else
				{
					remainingDistance -= _size1;
					segmentSize = _size1;
				}
			}
			else
			{
				if (remainingDistance < _size2)
				{
					if(smoothLine)
					{
						segmentSize = _size2 - ( _size2 - remainingDistance );
					}
					else
					{
						segmentSize = _size2;
					}
					remainingDistance = 0;
				}
				else
				{
					remainingDistance -= _size2;
					segmentSize = _size2;
				}
			}

			nextPos = currentPos + (line * segmentSize);

			if (fullUpdateRequired)
			{
				switch (_colorStyle)
				{
					case ColorStyle.PerStroke:
						if (dashActive)
						{
							_newColors[0 + (triCount * 4)] = _color1;
							_newColors[1 + (triCount * 4)] = _color1;
							_newColors[2 + (triCount * 4)] = _color2;
							_newColors[3 + (triCount * 4)] = _color2;
						}
						break;

					case ColorStyle.General:
						if (dashActive)
						{
							_newColors[0 + (triCount * 4)] = _currentColor;
							_newColors[1 + (triCount * 4)] = _currentColor;
							// The far-end colour is blended with remainingDistance / distance as
							// the factor, for example 0.4 when 4 of 10 units remain.
							_currentColor = MathS.ColorLerp(_color2, _color1, remainingDistance / distance);
							_newColors[2 + (triCount * 4)] = _currentColor;
							_newColors[3 + (triCount * 4)] = _currentColor;
						}
						break;

					case ColorStyle.Alternating:
						if (dashActive)
						{
							if (_currentColor.Equals(_color2))
							{
								_newColors[0 + (triCount * 4)] = _color1;
								_newColors[1 + (triCount * 4)] = _color1;
								_newColors[2 + (triCount * 4)] = _color1;
								_newColors[3 + (triCount * 4)] = _color1;
								_currentColor = _color1;
							}
							else
							{
								_newColors[0 + (triCount * 4)] = _color2;
								_newColors[1 + (triCount * 4)] = _color2;
								_newColors[2 + (triCount * 4)] = _color2;
								_newColors[3 + (triCount * 4)] = _color2;
								_currentColor = _color2;
							}
						}
						break;
				}
			}

			if (dashActive)
			{
				switch (_widthStyle)
				{
					case WidthStyle.PerStroke:
						// Points are built in world space and converted to local space, so the
						// mesh lines up under this object's transform.
						_newVertices[0 + (triCount * 4)] = _transform.InverseTransformPoint(currentPos + perpendicular * _width1);
						_newVertices[1 + (triCount * 4)] = _transform.InverseTransformPoint(currentPos + perpendicular * -_width1);
						_newVertices[2 + (triCount * 4)] = _transform.InverseTransformPoint(nextPos + perpendicular * _width2);
						_newVertices[3 + (triCount * 4)] = _transform.InverseTransformPoint(nextPos + perpendicular * -_width2);
						break;

					case WidthStyle.General:
						_newVertices[0 + (triCount * 4)] = _transform.InverseTransformPoint(currentPos + perpendicular * _currentWidth);
						_newVertices[1 + (triCount * 4)] = _transform.InverseTransformPoint(currentPos + perpendicular * -_currentWidth);
						// Same factor as the General colour: the far edge's half width follows the
						// share of distance still remaining.
						_currentWidth = MathS.Lerp(_width2, _width1, remainingDistance / distance);
						_newVertices[2 + (triCount * 4)] = _transform.InverseTransformPoint(nextPos + perpendicular * _currentWidth);
						_newVertices[3 + (triCount * 4)] = _transform.InverseTransformPoint(nextPos + perpendicular * -_currentWidth);
						break;

					case WidthStyle.PingPong:
						// Comparing with _width1 decides which way this dash tapers; the
						// assignment below flips it for the next dash.
						if (_currentWidth == _width1)
						{
							_newVertices[0 + (triCount * 4)] = _transform.InverseTransformPoint(currentPos + perpendicular * _width1);
							_newVertices[1 + (triCount * 4)] = _transform.InverseTransformPoint(currentPos + perpendicular * -_width1);
							_newVertices[2 + (triCount * 4)] = _transform.InverseTransformPoint(nextPos + perpendicular * _width2);
							_newVertices[3 + (triCount * 4)] = _transform.InverseTransformPoint(nextPos + perpendicular * -_width2);
							_currentWidth = _width2;
						}
						else
						{
							_newVertices[0 + (triCount * 4)] = _transform.InverseTransformPoint(currentPos + perpendicular * _width2);
							_newVertices[1 + (triCount * 4)] = _transform.InverseTransformPoint(currentPos + perpendicular * -_width2);
							_newVertices[2 + (triCount * 4)] = _transform.InverseTransformPoint(nextPos + perpendicular * _width1);
							_newVertices[3 + (triCount * 4)] = _transform.InverseTransformPoint(nextPos + perpendicular * -_width1);
							_currentWidth = _width1;
						}
						break;
				}

				if(fullUpdateRequired)
				{
					// Two triangles per quad, (2,0,1) and (1,3,2), with vertex indices offset by
					// four and triangle slots by six for each dash.
					_tris[0 + (triCount * 6)] = 2 + triCount * 4;
					_tris[1 + (triCount * 6)] = 0 + triCount * 4;
					_tris[2 + (triCount * 6)] = 1 + triCount * 4;
					_tris[3 + (triCount * 6)] = 1 + triCount * 4;
					_tris[4 + (triCount * 6)] = 3 + triCount * 4;
					_tris[5 + (triCount * 6)] = 2 + triCount * 4;

					// U comes from each vertex's local x and V from the first vertex's local y, so
					// the texture follows local position.
					_uv[0 + (triCount * 4)] = new Vector2(_newVertices[0 + (triCount * 4)].x, _newVertices[0 + (triCount * 4)].y);
					_uv[1 + (triCount * 4)] = new Vector2(_newVertices[1 + (triCount * 4)].x, _newVertices[0 + (triCount * 4)].y);
					_uv[2 + (triCount * 4)] = new Vector2(_newVertices[2 + (triCount * 4)].x, _newVertices[0 + (triCount * 4)].y);
					_uv[3 + (triCount * 4)] = new Vector2(_newVertices[3 + (triCount * 4)].x, _newVertices[0 + (triCount * 4)].y);
				}

				triCount++;
				if (triCount == _newVertices.Length / 4 )
				{
					break;
				}
			}

			// A gap only advances currentPos and writes no quad.
			dashActive = !dashActive;
			currentPos = nextPos;
		}

		if (fullUpdateRequired)
		{
			// Clearing first matters when the vertex count changed, because Unity rejects
			// triangles that index past the current vertex array.
			_mesh.Clear();
		}
		_mesh.vertices = _newVertices;
		_mesh.triangles = _tris;
		_mesh.colors32 = _newColors;
		_mesh.uv = _uv;
		_mesh.RecalculateNormals();
		fullUpdateRequired = false;
	}

	public void SetWidth(float width1, float width2)
	{
		// Widths are stored halved because each edge is offset this far on either side:
		// SetWidth(2, 4) under PerStroke makes each dash 2 wide at its start and 4 wide at its
		// end.
		_width1 = width1 * 0.5f;
		_width2 = width2 * 0.5f;
	}

	public void SetColors(Color32 color1, Color32 color2)
	{
		_color1 = color1;
		_color2 = color2;

		// Forces colors to be rebuilt on the next SetPosition.
		fullUpdateRequired = true;
	}

	/// <summary>
	/// New sizes take effect on the next SetPosition; they reallocate buffers only if the dash
	/// count changes.
	/// </summary>
	public void SetLineSize(float size1, float size2)
	{
		_size1 = size1;
		_size2 = size2;
	}

	public void Clear()
	{
		if (!isInitialized)
		{
			Initialize();
		}
		_mesh.Clear();
	}

	private void OnDisable()
	{
		Clear();
	}
}
