/// <summary>
/// Character sides; TDRangeBox picks colour and fade by checking for Hero.
/// </summary>
public enum TDCharacterType {
	None,
	Hero,
	Enemy
}
