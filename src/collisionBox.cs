using UnityEngine;

/// <summary>
/// Pairs a rectangle with two strings and a swipe direction.
/// </summary>
public struct collisionBox {
	public Rect box;
	public string name;
	public string tip;
	public TDCharacterDir swipe;
}
