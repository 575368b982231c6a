/// <summary>
/// Movement kinds Random, Rotate and Homing, with None as zero default.
/// </summary>
public enum TDMovementType {
	None,
	Random,
	Rotate,
	Homing
}
