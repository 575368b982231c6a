using UnityEngine;

public class TDGemLabel : FContainer
{
	const int _maxDigits = 14;//Maximum number of digits used on the label
	FSprite _gem;
	FSprite[] _digits;
	float _width;
	/// <summary>
	/// Starting at -1 makes the constructor's SetScore always build the digits for a non-negative
	/// score.
	/// </summary>
	int _score = -1;

	public TDGemLabel(int score)
	{
		_gem = new FSprite("gem_icon");
		this.AddChild(_gem);
		_gem.anchorX = 0;
		_gem.anchorY = 1;
		
		_digits = new FSprite[_maxDigits];
		for(int i = 0; i < _digits.Length; i++)
		{
			_digits[i] = new FSprite("gems_0");
			this.AddChild(_digits[i]);
			_digits[i].anchorX = 0;
			_digits[i].anchorY = 1;
			_digits[i].y = -_gem.height/8;
		}
		SetScore(score);
	}

	public int GetScore()
	{
		return _score;
	}

	public void SetScore(int newScore)
	{
		if(newScore == _score) return;
		_score = newScore;
		long factor = 10;
		
		// Grows factor to the first power of ten above the score, e.g. 4072 gives 10000, so after
		// the division below it is 1000, the place of the leading digit.
		while(factor <= newScore && factor <= Mathf.Pow(10, _maxDigits))
		{
			factor = factor*10;
		}
		
		// A score of 0 leaves factor at 1, so a single "0" is still shown.
		factor /= 10;
		
		//set each digit that contains a value
		//this must be done in ordered by decreasing 'cost', starting from the fist most valueable digit on the left
		//this is because digits have different sizes.

		_width = _gem.width + _gem.width/8;
		
		for(int i = 0; i < _digits.Length; i++)
		{
			FSprite digit = _digits[i];
			if (factor > 0)
			{
				digit.isVisible = true;
				int value = (int)((newScore-newScore%factor)/factor);
			
				if(value >= 0 && value < 10)
				{
					digit.element = Futile.atlasManager.GetElementWithName("gems_" + value);
				}
				
				newScore = (int)(newScore % factor);
				factor /= 10;
				// Each digit starts where the previous one ended, because digit images differ in
				// width.
				digit.x = _width;
				_width += digit.element.sourceSize.x;
			}
			else
			{
				digit.isVisible = false;
			}
		}
	}

	public float width
	{
		get { return _width; }
	}

	public float height
	{
		get { return _gem.height; }
	}
}
