/// <summary>
/// Replay service choices; None is zero, so it is the default.
/// </summary>
public enum NBReplayService {
	None,
	Kamcord,
	Everyplay
}
