/// <summary>
/// Attack kinds; None is value zero, the default for unset fields.
/// </summary>
public enum TDAttackType {
	None,
	Melee,
	Projectile,
	Healing,
	AOE
}
