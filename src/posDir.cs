/// <summary>
/// A position with a facing direction taken from TDCharacterDir.
/// </summary>
public struct posDir {
	public float x, y;
	public TDCharacterDir dir;
}
