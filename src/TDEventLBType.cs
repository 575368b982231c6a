/// <summary>
/// Leaderboard kinds for crew, global and all-time, plus None default.
/// </summary>
public enum TDEventLBType {
	None,
	CrewEvent,
	GlobalEvent,
	Crew10Event,
	Global10Event,
	AllTime,
	AllTime10
}
