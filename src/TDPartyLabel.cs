/*
 * A party icon followed by up to three digit sprites, all anchored top-left; SetCount rebuilds the
 * digits only when the count changes.
 */
using UnityEngine;

/// <summary>
/// A readout of the party size: a party icon followed by digits.
/// </summary>
public class TDPartyLabel : FContainer
{
	private const int _maxDigits = 3;
	/// <summary>
	/// Starts at -1 so the constructor's first SetCount always draws.
	/// </summary>
	private int _count = -1;
	private FSprite _icon;
	private FSprite[] _digits;

	public TDPartyLabel(int count)
	{
		_icon = new FSprite("party_icon");
		AddChild(_icon);
		_icon.anchorX = 0.0f;
		_icon.anchorY = 1.0f;

		_digits = new FSprite[_maxDigits];
		for (int i = 0; i < _digits.Length; ++i)
		{
			_digits[i] = new FSprite("score_0");
			AddChild(_digits[i]);
			_digits[i].anchorX = 0.0f;
			_digits[i].anchorY = 1.0f;
			_digits[i].y = -_icon.height / 8;
		}
		SetCount(count);
	}

	public int GetCount()
	{
		return _count;
	}

	public void SetCount(int newCount)
	{
		if (newCount == _count) return;
		_count = newCount;
		string digits = newCount.ToString();
		// Digits start an eighth of the icon width past the icon, and each is placed after the
		// last by its own width; only the first three characters show.
		float width = _icon.width + _icon.width / 8;
		for (int i = 0; i < _digits.Length; ++i)
		{
			FSprite digit = _digits[i];
			digit.isVisible = i < digits.Length;
			if (digit.isVisible)
			{
				digit.element = Futile.atlasManager.GetElementWithName("score_" + digits[i]);
				digit.x = width;
				width += digit.element.sourceSize.x;
			}
		}
	}

	public float height
	{
		get { return _icon.height; }
	}
}
