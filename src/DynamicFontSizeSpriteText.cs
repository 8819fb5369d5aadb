using UnityEngine;

/// <summary>
/// When MaxWidthSingleLine (pixels) is set, each new Text starts from the character size last set with
/// SetCharacterSize and is made smaller until its widest line fits within that many pixels.
/// </summary>
public class DynamicFontSizeSpriteText : SpriteText
{
	private float _maxWidthSingleLine;
	private float _baseSize = -1f;

	public float MaxWidthSingleLine
	{
		set
		{
			_maxWidthSingleLine = value;
			Fit();
		}
	}

	public override string Text
	{
		get { return base.Text; }
		set
		{
			base.Text = value;
			Fit();
		}
	}

	public override void SetCharacterSize(float size)
	{
		_baseSize = size;
		base.SetCharacterSize(size);
		Fit();
	}

	private void Fit()
	{
		if (_maxWidthSingleLine <= 0f)
			return;
		if (_baseSize < 0f)
			_baseSize = characterSize;
		characterSize = _baseSize;
		// TotalWidth grows in proportion to the character size, so one rescale fits it.
		float pixels = TotalWidth / LocalUnitsPerPixel();
		if (pixels > _maxWidthSingleLine)
			characterSize = _baseSize * _maxWidthSingleLine / pixels;
	}
}
