/*
 * Holds a rectangle plus lists of directions and enemy ids.
 */
using System.Collections.Generic;
using UnityEngine;

public struct spawnBox {
	public Rect box;
	public List<TDCharacterDir> directions;
	public List<int> enemyIds;
}
