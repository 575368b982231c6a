/// <summary>
/// Six bullet kinds plus None, which is zero and the default.
/// </summary>
public enum TDBulletType {
	None,
	Normal,
	Stun,
	Explosive,
	Aoe,
	LifeSteal,
	Slowing
}
