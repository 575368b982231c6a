/*
 * Stretches a faint one-pixel sprite over its owner's attack rectangle, green for heroes and red
 * otherwise; Update re-centres and rescales it, hiding it once the owner dies.
 */
using UnityEngine;

public class TDRangeBox : FSprite {
	public TDCharacter _owner;

	public TDRangeBox(TDCharacter owner) : base("white_pixel") {
		_owner = owner;
		_anchorX = 0.5f;
		_anchorY = 0.5f;
		_alpha = 0.1f;
		_color = _owner.type == TDCharacterType.Hero ? new Color(0, 1, 0) : new Color(1, 0, 0);
		Update();
		if (_owner.type == TDCharacterType.Hero) {
			// Hero boxes fade to zero alpha over three seconds, after two.
			Go.to(this, 3, fadeIn);	
		}
	}
	private static TweenConfig fadeIn = new TweenConfig().setDelay(2).floatProp("alpha", 0, false);

	public void Update() {
		if (isVisible && !_owner.isAlive()) {
			isVisible = false;
		}

		if (isVisible) {
			Rect rect = _owner.attackRect;
			x = rect.x + rect.width / 2;
			y = rect.y + rect.height / 2;
			_scaleX = rect.width;
			_scaleY = rect.height;
		}
	}
}
