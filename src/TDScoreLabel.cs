/*
 * Shows a kill icon followed by up to seven digit sprites, pointing each at a score_N atlas
 * element and placing them left to right.
 */
using UnityEngine;

public class TDScoreLabel : FContainer {
	private const int _maxDigits = 7;

	/// <summary>
	/// Minus one lets a first non-negative SetScore go ahead.
	/// </summary>
	private int _score = -1;
	private string _check = string.Empty;
	private FSprite _skull;
	private FSprite[] _digits;
	private float _width;

	public TDScoreLabel(int score) {
		_skull = new FSprite("kills_icon");
		AddChild(_skull);
		_skull.anchorX = 0.0f;
		_skull.anchorY = 1.0f;

		_digits = new FSprite[_maxDigits];
		for (int i = 0; i < _digits.Length; ++i) {
			_digits[i] = new FSprite("score_0");
			AddChild(_digits[i]);
			_digits[i].anchorX = 0.0f;
			_digits[i].anchorY = 1.0f;
			_digits[i].y = -_skull.height / 8;
		}
		SetScore(score);
	}

	public int GetScore() {
		return _score;
	}

	public void SetScore(int newScore) {
		if (newScore == _score) {
			return;
		}
		_score = newScore;

		// Finds the highest power of ten not above the score: for 305 the loop ends at 1000, so
		// unit becomes 100; for 0 it becomes 1.
		int unit = 10;
		for (; unit <= newScore && unit <= Mathf.Pow(10, _maxDigits); unit *= 10) {
		}
		unit /= 10;
		_width = _skull.width + _skull.width / 8;

		for (int i = 0; i < _digits.Length; ++i) {
			FSprite digit = _digits[i];
			if (unit > 0) {
				digit.isVisible = true;
				// Takes the leading digit: 305 gives 3, leaving 5 with unit 10.
				int newDigit = (newScore - newScore % unit) / unit;
				digit.element = Futile.atlasManager.GetElementWithName("score_" + newDigit);
				newScore %= unit;
				unit /= 10;
				digit.x = _width;
				_width += digit.element.sourceSize.x;
			}
			else {
				digit.isVisible = false;
			}
		}
	}

	public float width {
		get { return _width; }
	}

	public float height {
		get { return _skull.height; }
	}
}
