/// <summary>
/// Four directions plus None, the zero value and therefore default.
/// </summary>
public enum TDCharacterDir {
	None,
	Up,
	Down,
	Left,
	Right
}
