/// <summary>
/// Loot kinds: three gem sizes, a crystal and eight Pup entries.
/// </summary>
public enum TDLootType {
	None,
	Gem1,
	Gem5,
	Gem10,
	Crystal,
	PupGhost,
	PupChest,
	PupFreeze,
	PupMagnet,
	PupAttack,
	PupShield,
	PupHealth,
	PupBomb
}
