// Stands in for EZ GUI's SpriteText: a text label that keeps its string (colour tags included), colour and size, and lays it out with a fixed per-character metric instead of a font.
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(MeshRenderer))]
public class SpriteText : MonoBehaviour
{
	public enum Anchor_Pos { Upper_Left, Upper_Center, Upper_Right, MiddleLeft, Middle_Center, Middle_Right, Lower_Left, Lower_Center, Lower_Right }

	public enum Alignment_Type { Left, Center, Right }

	/// <summary>Advance of every glyph as a fraction of the character size (the stand-in's only font metric).</summary>
	public const float GlyphWidth = 0.5f;

	[SerializeField]
	protected string text = "";
	/// <summary>Height of one line in local units.</summary>
	public float characterSize = 1f;
	/// <summary>Extra advance after each glyph, as a fraction of the glyph width.</summary>
	public float characterSpacing;
	/// <summary>Distance between line centres, in line heights.</summary>
	public float lineSpacing = 1.1f;
	public Anchor_Pos anchor = Anchor_Pos.Middle_Center;
	public Alignment_Type alignment = Alignment_Type.Left;
	/// <summary>Lines wrap at spaces past this width (local units, or pixels with maxWidthInPixels); 0 = no limit.</summary>
	public float maxWidth;
	public bool maxWidthInPixels;
	/// <summary>When set, "[#RRGGBB]" / "[#RRGGBBAA]" and "RGBA(r, g, b, a)" tags colour what follows and take no room.</summary>
	public bool parseColorTags = true;
	public bool removeUnsupportedCharacters = true;
	public Color color = Color.white;
	public Object font;
	[SerializeField]
	protected bool hidden;
	protected Camera renderCamera;

	public virtual string Text
	{
		get { return text; }
		set { text = value ?? string.Empty; }
	}

	public Color Color
	{
		get { return color; }
	}

	public float CharacterSpacing
	{
		get { return characterSpacing; }
		set { characterSpacing = value; }
	}

	/// <summary>The camera that renders the text: the one given to SetCamera, else the first UI camera, else the main camera.</summary>
	public Camera RenderCamera
	{
		get
		{
			if (renderCamera != null)
				return renderCamera;
			UIManager ui = UIManager.instance;
			if (ui != null && ui.uiCameras.Length > 0 && ui.uiCameras[0].camera != null)
				return ui.uiCameras[0].camera;
			return Camera.main;
		}
	}

	/// <summary>Hidden by Hide(true), by a hidden control or list item above it, or clipped away by its list.</summary>
	public bool IsHidden
	{
		get { return hidden || EZHide.ByParents(transform, EZHide.ToWorld(transform, LocalRect)); }
	}

	public void Hide(bool tf)
	{
		hidden = tf;
	}

	public void SetColor(Color c)
	{
		color = c;
	}

	public virtual void SetCharacterSize(float size)
	{
		characterSize = size;
	}

	public void SetAnchor(Anchor_Pos a)
	{
		anchor = a;
	}

	public void SetAlignment(Alignment_Type a)
	{
		alignment = a;
	}

	public void SetMaxWidth(float width)
	{
		maxWidth = width;
	}

	public void SetFont(Object newFont, Material material)
	{
		font = newFont;
		if (material != null && GetComponent<Renderer>() != null)
			GetComponent<Renderer>().sharedMaterial = material;
	}

	public void SetCamera(Camera cam)
	{
		renderCamera = cam;
	}

	/// <summary>Height of one line.</summary>
	public float BaseHeight
	{
		get { return characterSize; }
	}

	/// <summary>Width of the widest line, in local units.</summary>
	public float TotalWidth
	{
		get
		{
			float width = 0f;
			foreach (float w in Layout(null))
				width = Mathf.Max(width, w);
			return width;
		}
	}

	public float TotalHeight
	{
		get { return LinesHeight(Layout(null).Count); }
	}

	/// <summary>The text's bounds in local units, placed by the anchor.</summary>
	public Rect LocalRect
	{
		get
		{
			float width = TotalWidth, height = TotalHeight;
			int col = (int)anchor % 3, row = (int)anchor / 3;
			float left = col == 0 ? 0f : col == 1 ? -width / 2f : -width;
			float top = row == 0 ? 0f : row == 1 ? height / 2f : height;
			return new Rect(left, top - height, width, height);
		}
	}

	/// <summary>World position of the insertion point before character index of the raw Text, on the middle of its line.</summary>
	public Vector3 GetInsertionPointPos(int index)
	{
		List<int> starts = new List<int>();
		List<float> widths = Layout(starts);
		int line = 0;
		while (line + 1 < starts.Count && starts[line + 1] <= index)
			line++;
		Rect rect = LocalRect;
		float x = rect.xMin + (alignment == Alignment_Type.Left ? 0f : alignment == Alignment_Type.Center ? (rect.width - widths[line]) / 2f : rect.width - widths[line]);
		for (int i = starts[line]; i < index && i < text.Length; )
		{
			int tag = TagLength(i);
			if (tag == 0 && text[i] != '\n')
				x += Advance;
			i += tag > 0 ? tag : 1;
		}
		float y = rect.yMax - BaseHeight / 2f - line * BaseHeight * lineSpacing;
		return transform.TransformPoint(new Vector3(x, y, 0f));
	}

	protected float Advance
	{
		get { return characterSize * GlyphWidth * (1f + characterSpacing); }
	}

	protected float LinesHeight(int lines)
	{
		return BaseHeight + (lines - 1) * BaseHeight * lineSpacing;
	}

	/// <summary>Local units per screen pixel at this text, measured through RenderCamera (1 without a camera).</summary>
	protected float LocalUnitsPerPixel()
	{
		Camera cam = RenderCamera;
		if (cam == null)
			return 1f;
		float pixels = Mathf.Abs(cam.WorldToScreenPoint(transform.TransformPoint(Vector3.right)).x - cam.WorldToScreenPoint(transform.position).x);
		return pixels > 0f ? 1f / pixels : 1f;
	}

	/// <summary>Breaks the text into lines at newlines and, past maxWidth, at spaces; returns each line's width and fills starts (raw indices).</summary>
	protected List<float> Layout(List<int> starts)
	{
		List<float> widths = new List<float>();
		float limit = maxWidthInPixels && maxWidth > 0f ? maxWidth * LocalUnitsPerPixel() : maxWidth;
		float advance = Advance, width = 0f, widthAtSpace = 0f;
		int lineStart = 0, lastSpace = -1;
		for (int i = 0; i < text.Length; )
		{
			int tag = TagLength(i);
			if (tag > 0)
			{
				i += tag;
				continue;
			}
			if (text[i] == '\n')
			{
				if (starts != null)
					starts.Add(lineStart);
				widths.Add(width);
				lineStart = i + 1;
				width = 0f;
				lastSpace = -1;
			}
			else
			{
				if (text[i] == ' ')
				{
					lastSpace = i;
					widthAtSpace = width;
				}
				width += advance;
				if (limit > 0f && width > limit && lastSpace >= lineStart)
				{
					if (starts != null)
						starts.Add(lineStart);
					widths.Add(widthAtSpace);
					width -= widthAtSpace + advance;
					lineStart = lastSpace + 1;
					lastSpace = -1;
				}
			}
			i++;
		}
		if (starts != null)
			starts.Add(lineStart);
		widths.Add(width);
		return widths;
	}

	/// <summary>Length of the colour tag starting at index i, or 0.</summary>
	protected int TagLength(int i)
	{
		if (!parseColorTags)
			return 0;
		int end = -1;
		if (text[i] == '[' && i + 1 < text.Length && text[i + 1] == '#')
			end = text.IndexOf(']', i);
		else if (string.CompareOrdinal(text, i, "RGBA(", 0, 5) == 0)
			end = text.IndexOf(')', i);
		return end < 0 ? 0 : end - i + 1;
	}
}
