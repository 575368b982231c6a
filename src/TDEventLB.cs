using System;
using System.Collections.Generic;

/// <summary>
/// One player's row in an event leaderboard.
/// </summary>
public class TDEventLBScore
{
    public int rank;
    public string groupName;
    public string playerID;
    public int score;
    public bool groupWhitelisted;

}

/// <summary>
/// Data representation of the Event Leaderboard and HighScores
/// </summary>
public class TDEventLB
{
    public TDEventLBType type;
    /// <summary>
    /// When this leaderboard was obtained, for judging how old it is.
    /// </summary>
    public DateTime LBAge;
    public List <TDEventLBScore> scores = new List <TDEventLBScore>();
}
