using UnityEngine;

/// <summary>
/// A readout of a score with a crystal icon
/// </summary>
public class TDCrystalLabel : FContainer
{
    /// <summary>
    /// Caps how many digit sprites exist, so at most this many digits are ever drawn; leftover low
    /// digits of a longer number are dropped.
    /// </summary>
    private const int _maxDigits = 14; //remember, must increase to handle numbers >10^14
    private FSprite _crystal;
    private FSprite[] _digits;
    private float _width;

    /// <summary>
    /// Starts at -1 so the first SetScore never matches and always lays out the digits.
    /// </summary>
    private int _score = -1;

    public TDCrystalLabel(int score) : base()
    {
        //set up crystal icon
        _crystal = new FSprite("crystal_icon");
        AddChild(_crystal);
        _crystal.anchorX = 0.0f;
        _crystal.anchorY = 0.85f;
        //set up digit array, 1 sprite per digit
        _digits = new FSprite[_maxDigits];
        for (int i = 0; i < _digits.Length; ++i)
        {
            _digits[i] = new FSprite("crystalnum_0");
            AddChild(_digits[i]);
            _digits[i].anchorX = 0.0f;
            _digits[i].anchorY = 1.0f;
            // Drops each digit slightly below the icon top, scaled to the icon height.
            _digits[i].y = -_crystal.height / 8.0f;
        }
        SetScore(score);
    }
    public int GetScore()
    {
        return _score;
    }
    public void SetScore(int newScore)
    {
        // Equal scores return early, so the sprites keep their current layout.
        if (newScore == _score) return; //don't recalcualte width/pos unnecessarily
        _score = newScore;
        long divisor = 10;
        // Finds the first power of ten above the score, e.g. 4071 stops at 10000, which becomes
        // 1000 below.
        while ((newScore >= divisor) && (divisor <= Mathf.Pow(10.0f, _maxDigits)))
        {
            divisor = divisor * 10;
        }
        // For a score of 0 through 9 the divisor becomes 1, so a single digit is still shown.
        divisor = divisor / 10; // Start at the highest multiple of base in the power range
        _width = _crystal.width + _crystal.width / 8.0f; // Reset width
        for (int i = 0; i < _digits.Length; ++i)
        {
            FSprite digit = _digits[i];
            // Once the divisor reaches 0, every later sprite is hidden, so a shorter score leaves
            // no stale digits.
            if (divisor > 0)
            {
                digit.isVisible = true; // Show digit sprite
                // Whole division by the divisor, e.g. 4071 with 1000 gives 4, then 71 remains for
                // the next divisor of 100.
                int digitValue = (int)((newScore - newScore % divisor) / divisor); // Get the current digit for the divisor
                if (digitValue >= 0 && digitValue < 10)
                    digit.element = Futile.atlasManager.GetElementWithName("crystalnum_" + digitValue);
                newScore = (int)(newScore % divisor); // Move to the next divisor
                divisor /= 10;
                digit.x = _width;
                // Each digit advances the running width by its own sprite size, so narrow digits
                // pack tightly.
                _width += digit.element.sourceSize.x;
            }
            else
            {
                digit.isVisible = false; // Hide any remaining sprites so we don't have leftover characters
            }
        }

    }
    public float width
    {
        get
        {
            return _width;
        }
    }
    public float height
    {
        get
        {
            return _crystal.height;
        }
    }
}
