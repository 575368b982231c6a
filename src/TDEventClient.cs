/*
 * Keeps the player's arena event, crew registration, leaderboards and rewards in step with two
 * HTTP hosts through Unity WWW requests, each handled in a coroutine. Public entry points
 * (getEvent, getEventLB, submitScore, registerCrew and the check methods) build a request and
 * start a coroutine. Most requests carry a random salt and a hash in the path. The coroutine
 * parses the JSON with MiniJSON and stores results in PlayerPrefs, the leaderboards cache, the
 * rank fields or currentEvent. Callers that cannot be answered at once get null and are told later
 * through the public events, which are cleared after each response. SignalEventPageReady fires
 * only once both rank_loaded and currentEvent are set, whichever arrives last.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Text;
using MiniJSON;
using System.Collections.Generic;

/// <summary>
/// Every request runs through StartCoroutine, so this component must be on an active GameObject for
/// responses to be handled.
/// </summary>
public class TDEventClient : MonoBehaviour {

	/// <summary>
	/// Handlers are added by getEventLB and all are removed after every leaderboard response. A
	/// handler is only invoked if its list's type equals LBDownloadType when the response is
	/// parsed.
	/// </summary>
	public event Action<TDEventLB> SignalLBDownload;
	public event Action<bool> SignalRegister;
	public event Action<TDEvent> SignalEventDownload;
	public event Action<bool> SignalNeedRegister;
	/// <summary>
	/// Invoked directly, with no null check, whenever a request returns an error, so a handler must
	/// be attached before any request is made.
	/// </summary>
	public event Action<bool> SignalError;
	public event Action<bool> SignalEventPageReady;
	/// <summary>
	/// Only one awaited type is tracked. getEventLB sets it and every response resets it to None,
	/// so when requests overlap, all handlers receive the list of the type set last.
	/// </summary>
	public TDEventLBType LBDownloadType;
	public TDEvent currentEvent;
	/// <summary>
	/// Set from the dynamic leaderboard response, which may send it as a string or a number.
	/// registerCrew resets it to 0.
	/// </summary>
	public int crew_rank = 0;
	public int player_rank = 0;

    /// <summary>
    /// Set true once a dynamic leaderboard response is parsed, and set false by downloadDynamicLB
    /// and registerCrew. eventPageReady needs it true.
    /// </summary>
    public bool rank_loaded = false;
	
	//salt string
	private string _ss = "EVENT_SALT_PLACEHOLDER";
	private string _eventHost = "http://tdupdate.example/";
	private string _eventStaticHost = "https://tdupdate-static.example/";
	/// <summary>
	/// Seconds between event fetches in checkForEventIfNeeded: 3600, one hour.
	/// </summary>
	private float _checkFreq = 60*60; //60 secs * 60 mins
	/// <summary>
	/// Seconds between reward fetches in checkForRewardIfNeeded: 600.
	/// </summary>
	private float _rewardCheckFreq = 60*10; //10 mins
	/// <summary>
	/// Minutes a cached leaderboard is reused, so one fetched at 12:00 is returned until 12:20.
	/// </summary>
	private double _lbLifetime = 20;
	/// <summary>
	/// Cache of parsed leaderboards. Each coroutine removes the entries of the types it delivers
	/// before adding fresh ones, and registerCrew empties it.
	/// </summary>
	List<TDEventLB> leaderboards = new List<TDEventLB>();

    /// <summary>
    /// Only stored data is removed. currentEvent in memory is left as it is.
    /// </summary>
    public void clearEvent()
    {
        PlayerPrefs.DeleteKey("TDEvent");
        PlayerPrefs.DeleteKey("TDEventHighScore");
    }
    /// <summary>
    /// Called from both the event and the dynamic-leaderboard coroutines, so the signal fires after
    /// whichever of the two finishes second.
    /// </summary>
    public void eventPageReady() {
        if (rank_loaded && this.currentEvent != null)
        {
            if (SignalEventPageReady != null)
            {
                this.SignalEventPageReady(true);
            }
        }
    }
	/// <summary>
	/// Returns the cached event while its endTime is still ahead of local time. Otherwise it starts
	/// a fetch and returns null, and the caller gets the event through signal.
	/// </summary>
	public TDEvent getEvent(Action<TDEvent> signal)
	{
		if (currentEvent != null && currentEvent.endTime.CompareTo(DateTime.Now) > 0)
		{
			return currentEvent;
		}
		// An ended event only has its stored keys cleared. currentEvent stays set until the fetch
		// replaces it.
		if (currentEvent != null && currentEvent.endTime.CompareTo(DateTime.Now) <= 0)
		{
            clearEvent();
		}
		// Added with +=, so repeated calls before a response stack handlers. Each handler runs
		// once, and then all are dropped.
		this.SignalEventDownload += signal;
		checkForEvent();
		return null;
	}
	
	public TDEventLB getEventLB(TDEventLBType leaderboard, Action<TDEventLB> signal)
	{
		//Check if leaderboard already downloaded
		//If so, is it too old?
		TDEventLB oldLB = null;
		// If several fresh entries of the same type are cached, the last one in the list is
		// returned.
		foreach(TDEventLB lb in leaderboards)
		{
			if(lb.type == leaderboard)
			{
				// Fresh means LBAge plus _lbLifetime minutes is still later than now.
				if(lb.LBAge.AddMinutes(_lbLifetime).CompareTo(DateTime.Now) > 0)
				{
					oldLB = lb;
				}
			}
		}
		
		if(oldLB != null)
		{
			return oldLB;
		}
		
		//listen for signal
		this.SignalLBDownload += signal;
		
		this.LBDownloadType = leaderboard;
		
		//download leaderboard
		if(leaderboard == TDEventLBType.AllTime10 || leaderboard == TDEventLBType.Global10Event)
		{
			downloadStaticLB();
		}
		else
		{
			downloadDynamicLB();
		}
		
		return null;
	}
	
	IEnumerator WaitForEventRequest(WWW www) {
	    yield return www;
	 
	    // check for errors
	    if (www.error == null) {
            // The raw response is saved under "TDEvent" before a TDEvent is built with no
            // arguments. checkForEventIfNeeded later tests this key to decide whether an event is
            // known.
            PlayerPrefs.SetString("TDEvent", www.text);
            TDGame.Log(www.text);
            currentEvent = new TDEvent();
            if (SignalEventDownload != null)
            {
                SignalEventDownload(currentEvent);
            }
            // Cleared after one delivery, so the handlers added by getEvent each run once.
            SignalEventDownload = null;

            if (this.rank_loaded)
            {
                eventPageReady();
            }

	    } else {
	       this.SignalError(true);
	    }
	    
	}
	
	IEnumerator WaitForEventRegister(WWW www) {
	    yield return www;
	 
	    // check for errors
	    if (www.error == null) {
            TDGame.Log(www.text);
	
            // A response of "response":"OK" reports true. Any other response body reports false,
            // while a transport error goes to SignalError instead.
            Dictionary<string, object> dict = Json.Deserialize (www.text) as Dictionary<string, object>;
			
			if(dict.ContainsKey("response") && (string) dict["response"] == "OK")
			{
				SignalRegister(true);
			}
			else
			{
				SignalRegister(false);
			}
	    } else {
	       this.SignalError(true);
	    }
	    
	}

    IEnumerator WaitForEventReward(WWW www) {
        yield return www;

        // check for errors
        if (www.error == null && www.text != string.Empty)
        {
            TDGame.Log("got reward");
            TDGame.Log(www.text);
            Dictionary<string, object> dict = Json.Deserialize(www.text) as Dictionary<string, object>;
            
            // MiniJSON yields integers as long, hence the double cast. A missing key or a
            // non-integer value throws here.
            int reward_world_rank = (int)(long)dict["world_rank"];
            int reward_crew_rank = (int)(long)dict["crew_rank"];
            string reward = (string)dict["reward"];
            string hash = (string)dict["hash"];
            // Only a reward whose hash matches is granted. For world rank 3, crew rank 12 and
            // reward "p:50", the digest is taken over "312p:50" followed by _ss, with no
            // separators.
            if (NBUtils.CalculateMD5Hash(reward_world_rank.ToString()+reward_crew_rank.ToString()+reward+_ss) == hash) {
                //valid and give reward
                string rewardMsg = "In the last arena event your Guild finished  #" + reward_world_rank.ToString() + " in the world and you finished #" + reward_crew_rank.ToString() + " in the guild. You have received ";
                // "p:50" splits into "p" and "50", which adds 50 crystals and ends the message
                // with "50 tokens."
                string[] rewardStr = reward.Split(new char[] { ':' });
                if (rewardStr[0] == "p")
                {
                    TDGame.crystals += int.Parse(rewardStr[1]);
                    rewardMsg = rewardMsg + rewardStr[1] + " tokens.";
                }
                TDDialog dlg = new TDDialog(rewardMsg, "OK", false);
                // During unpaused play, the dialog is kept from popping and the game page's pause
                // handler is invoked now. HandleRewardRecieved invokes it again on selection.
                if (TDGame.instance._currentPageType == TDPageType.Game && TDGamePage.paused == false)
                {
                    dlg.shouldPop = false;
                    dlg.SignalSelection += HandleRewardRecieved;
                    ((TDGamePage)TDGame.instance._currentPage).HandlePauseButton(dlg.ButtonWithIndex(0));
                }
                TDDialogQueue.addDialog(dlg);
            }
        }
    }

    /// <summary>
    /// Invokes the pause handler only if the game page is still current when the dialog is
    /// answered.
    /// </summary>
    public static void HandleRewardRecieved(TDDialog dlg)
    {
        TDGame.Log("close");
        if (TDGame.instance._currentPageType == TDPageType.Game)
        {
            ((TDGamePage)TDGame.instance._currentPage).HandlePauseButton(dlg.ButtonWithIndex(0));
        }
    }
	
	IEnumerator WaitForStaticLBRequest(WWW www) {
	    yield return www;
	 
	    // check for errors
	    if (www.error == null) {

            TDGame.Log(www.text);
            Dictionary<string, object> dict = Json.Deserialize (www.text) as Dictionary<string, object>;
			
			// A "BadGroup" response skips all parsing and raises SignalNeedRegister.
			if(dict.ContainsKey("response") && (string) dict["response"] == "BadGroup")
			{
				SignalNeedRegister(true);
			}
			else
			{
				
                // Removes the old static top-ten lists before new ones are added. The i-- keeps
                // the index on the element that shifted into slot i: removing index 2 of 5 moves
                // the old index 3 to 2, and it is checked next.
                for (int i = 0; i < leaderboards.Count; i++)
                {
                    TDEventLB leaderboard = leaderboards[i];
                    if (leaderboard.type == TDEventLBType.AllTime10 || leaderboard.type == TDEventLBType.Global10Event)
                    {
                        leaderboards.RemoveAt(i);
                        i--;
                    }
                }

			    if(dict.ContainsKey("crew_lb"))
				{
					
					TDEventLB worldLB = new TDEventLB();
					worldLB.type = TDEventLBType.Global10Event;
					worldLB.LBAge = DateTime.Now;
					
					// Each entry needs rank, group_name and score. group_name may be a string or a
					// number, and either way is stored upper-cased.
					foreach(Dictionary<string, object> lbDict in (List<object>) dict["crew_lb"])
					{
						
						TDEventLBScore score = new TDEventLBScore();
						score.rank = (int) (long) lbDict["rank"];
						
						
						if(lbDict["group_name"].GetType() == typeof(string))
						{
							score.groupName = ((string) lbDict["group_name"]).ToUpper();
						}
						else
						{
							score.groupName = ((long) lbDict["group_name"]).ToString().ToUpper();
						}
						
						if(lbDict.ContainsKey("whitelist"))
						{
							// Only the string "YES" marks a group as whitelisted, and any other
							// value leaves the default.
							if(lbDict["whitelist"].GetType() == typeof(string) && (string) lbDict["whitelist"] == "YES")
							{
								score.groupWhitelisted = true;
							}
						}

						score.score = (int) (long) lbDict["score"];
						
						
						worldLB.scores.Add(score);
						
					}
					
					//if already in list replace old score
					leaderboards.Add(worldLB);

                    //if requested, signal download
					if(LBDownloadType == TDEventLBType.Global10Event && SignalLBDownload != null)
					{
						SignalLBDownload(worldLB);
					}
				}
				if(dict.ContainsKey("alltime_lb"))
				{
                    TDGame.Log("ALL Time");
					
					TDEventLB allTimeLB = new TDEventLB();
					allTimeLB.type = TDEventLBType.AllTime10;
					allTimeLB.LBAge = DateTime.Now;
					
					foreach(Dictionary<string, object> lbDict in (List<object>) dict["alltime_lb"])
					{
						
						TDEventLBScore score = new TDEventLBScore();
						score.rank = (int) (long) lbDict["rank"];
						
						if(lbDict["group_name"].GetType() == typeof(string))
						{
							score.groupName = ((string) lbDict["group_name"]).ToUpper();
						}
						else
						{
							score.groupName = ((long) lbDict["group_name"]).ToString().ToUpper();
						}
						
						if(lbDict.ContainsKey("whitelist"))
						{
							if(lbDict["whitelist"].GetType() == typeof(string) && (string) lbDict["whitelist"] == "YES")
							{
								score.groupWhitelisted = true;
							}
						}

						score.score = (int) (long) lbDict["score"];
						
						
						allTimeLB.scores.Add(score);
						
					}
					
					leaderboards.Add(allTimeLB);
					
					//if requested, signal download
					if(LBDownloadType == TDEventLBType.AllTime10 && SignalLBDownload != null)
					{
						SignalLBDownload(allTimeLB);
					}
				}
			}
            
	    } else {
	       this.SignalError(true);
	    }
	    
	    // Reached after success, error or BadGroup alike, so handlers never carry over to the next
	    // download.
	    SignalLBDownload = null;
	    this.LBDownloadType = TDEventLBType.None;
	}
	
	IEnumerator WaitForDynamicLBRequest(WWW www) {
	    yield return www;
	 
	    // check for errors
	    if (www.error == null) {

            TDGame.Log(www.text);
            Dictionary<string, object> dict = Json.Deserialize (www.text) as Dictionary<string, object>;
			
			if(dict.ContainsKey("response") && (string) dict["response"] == "BadGroup")
			{
				SignalNeedRegister(true);
				// This path returns before rank_loaded is set, so SignalEventPageReady does not
				// fire.
				SignalLBDownload = null;
				this.LBDownloadType = TDEventLBType.None;
			}
			else
			{
				
				//save crew name
				if(dict.ContainsKey("group_name"))
				{
					
					if(dict["group_name"].GetType() == typeof(string))
					{
						// The crew name is stored upper-cased under "TDEventCrew", whether the
						// server sent text or a number.
						PlayerPrefs.SetString("TDEventCrew", ((string) dict["group_name"]).ToUpper());
					}
					else
					{
						PlayerPrefs.SetString("TDEventCrew", ((long) dict["group_name"]).ToString().ToUpper());
					}
				}
				
				if(dict.ContainsKey("crew_rank"))
				{
					if(dict["crew_rank"].GetType() == typeof(string))
					{
						crew_rank = int.Parse((string) dict["crew_rank"]);
					}
					else
					{
						crew_rank = (int) (long) dict["crew_rank"];
					}
				}
				
				if(dict.ContainsKey("player_rank"))
				{
					if(dict["player_rank"].GetType() == typeof(string))
					{
						player_rank = int.Parse((string) dict["player_rank"]);
					}
					else
					{
						player_rank = (int) (long) dict["player_rank"];
					}
				}
				
				if(dict.ContainsKey("top_score"))
				{
					// Only a string top_score is stored. A numeric value leaves the local high
					// score unchanged.
					if(dict["top_score"].GetType() == typeof(string))
					{
                        PlayerPrefs.SetInt("TDEventHighScore", int.Parse((string)dict["top_score"]));
					}
				}

                // An event ID of 0 means none is running. A different nonzero ID from the cached
                // event triggers a fresh event fetch.
                if (dict.ContainsKey("currentEvent") && (long)dict["currentEvent"] != 0)
                {
                    if(currentEvent == null || (long) dict["currentEvent"] != currentEvent.eventID)
                    {
                       checkForEvent();
                    }
                }

                // Removes the four dynamically served types, with the same i-- step as above. The
                // static top-ten lists are kept.
                for (int i = 0; i < leaderboards.Count; i++)
                {
                    TDEventLB leaderboard = leaderboards[i];
                    if(leaderboard.type == TDEventLBType.CrewEvent || leaderboard.type == TDEventLBType.GlobalEvent || leaderboard.type == TDEventLBType.Crew10Event || leaderboard.type == TDEventLBType.AllTime)
                    {
                        leaderboards.RemoveAt(i);
                        i--;
                    }
                }

			    if(dict.ContainsKey("world_lb"))
				{
					
					TDEventLB worldLB = new TDEventLB();
					worldLB.type = TDEventLBType.GlobalEvent;
					worldLB.LBAge = DateTime.Now;
					
					foreach(Dictionary<string, object> lbDict in (List<object>) dict["world_lb"])
					{
						
						TDEventLBScore score = new TDEventLBScore();
						score.rank = (int) (long) lbDict["rank"];
						
						
						if(lbDict["group_name"].GetType() == typeof(string))
						{
							score.groupName = ((string) lbDict["group_name"]).ToUpper();
						}
						else
						{
							score.groupName = ((long) lbDict["group_name"]).ToString().ToUpper();
						}
						
						if(lbDict.ContainsKey("whitelist"))
						{
							if(lbDict["whitelist"].GetType() == typeof(string) && (string) lbDict["whitelist"] == "YES")
							{
								score.groupWhitelisted = true;
							}
						}
						
						
						// World entries are ranked by "kills", and entries with rank 0 are left
						// out of the list.
						score.score = (int) (long) lbDict["kills"];
						if (score.rank != 0)
						{
							worldLB.scores.Add(score);
						}
					}
					
					//if already in list replace old score
					leaderboards.Add(worldLB);

                    //if requested, signal download
					if(LBDownloadType == TDEventLBType.GlobalEvent && SignalLBDownload != null)
					{
						SignalLBDownload(worldLB);
					}
				}
				
				if(dict.ContainsKey("crew_lb"))
				{
					
					TDEventLB crewLB = new TDEventLB();
					crewLB.type = TDEventLBType.CrewEvent;
					crewLB.LBAge = DateTime.Now;
					
					foreach(Dictionary<string, object> lbDict in (List<object>) dict["crew_lb"])
					{
						
						TDEventLBScore score = new TDEventLBScore();
						score.rank = (int) (long) lbDict["rank"];
						
						// Crew lists hold player IDs rather than group names, and a numeric ID is
						// converted to text.
						if(lbDict["player_id"].GetType() == typeof(string))
						{
							score.playerID = (string) lbDict["player_id"];
						}
						else
						{
							score.playerID = ((long) lbDict["player_id"]).ToString();
						}
						
						score.score = (int) (long) lbDict["kills"];
						
						crewLB.scores.Add(score);
						
					}
					
					//if already in list replace old score
					leaderboards.Add(crewLB);
					
					//if requested, signal download
					if(LBDownloadType == TDEventLBType.CrewEvent && SignalLBDownload != null)
					{
						SignalLBDownload(crewLB);
					}
				}
				
				if(dict.ContainsKey("crew_top_lb"))
				{
					
					TDEventLB crewLB = new TDEventLB();
					crewLB.type = TDEventLBType.Crew10Event;
					crewLB.LBAge = DateTime.Now;
					
					foreach(Dictionary<string, object> lbDict in (List<object>) dict["crew_top_lb"])
					{
						
						TDEventLBScore score = new TDEventLBScore();
						score.rank = (int) (long) lbDict["rank"];
						
						if(lbDict["player_id"].GetType() == typeof(string))
						{
							score.playerID = (string) lbDict["player_id"];
						}
						else
						{
							score.playerID = ((long) lbDict["player_id"]).ToString();
						}
						
						score.score = (int) (long) lbDict["kills"];
						
						crewLB.scores.Add(score);
						
					}
					
					leaderboards.Add(crewLB);
					
					//if requested, signal download
					if(LBDownloadType == TDEventLBType.Crew10Event && SignalLBDownload != null)
					{
						SignalLBDownload(crewLB);
					}
				}
				
				// The all-time list reads "score" rather than "kills".
				if(dict.ContainsKey("alltime_lb"))
				{
					
					TDEventLB worldLB = new TDEventLB();
					worldLB.type = TDEventLBType.AllTime;
					worldLB.LBAge = DateTime.Now;
					
					foreach(Dictionary<string, object> lbDict in (List<object>) dict["alltime_lb"])
					{
						
						TDEventLBScore score = new TDEventLBScore();
						score.rank = (int) (long) lbDict["rank"];
						
						if(lbDict["group_name"].GetType() == typeof(string))
						{
							score.groupName = ((string) lbDict["group_name"]).ToUpper();
						}
						else
						{
							score.groupName = ((long) lbDict["group_name"]).ToString().ToUpper();
						}
						
						if(lbDict.ContainsKey("whitelist"))
						{
							if(lbDict["whitelist"].GetType() == typeof(string) && (string) lbDict["whitelist"] == "YES")
							{
								score.groupWhitelisted = true;
							}
						}
						
						score.score = (int) (long) lbDict["score"];
						
						worldLB.scores.Add(score);
						
					}
					
					leaderboards.Add(worldLB);
					
					//if requested, signal download
					if(LBDownloadType == TDEventLBType.AllTime && SignalLBDownload != null)
					{
						SignalLBDownload(worldLB);
					}
				}
				
				SignalLBDownload = null;
				this.LBDownloadType = TDEventLBType.None;

                // Set only after all lists are parsed, so eventPageReady sees complete rank data.
                rank_loaded = true;
                eventPageReady();
			}
	    } else {
           this.SignalError(true);
           SignalLBDownload = null;
           this.LBDownloadType = TDEventLBType.None;
	    }
	    
	}
	
	/// <summary>
	/// The high score is stored only after the server accepts it, so a failed submission is retried
	/// with the next higher score.
	/// </summary>
	IEnumerator WaitForUpdateScore(WWW www, int newScore) {
	    yield return www;
	    if (www.error == null) {
	        PlayerPrefs.SetInt("TDEventHighScore", newScore);
	    }
	}
	
	public int eventHighScore
	{
		get{
            // Defaults to 0, so any positive score is submitted when nothing is stored.
            return PlayerPrefs.GetInt("TDEventHighScore", 0);
		}
	}
	
	public void submitScore(int newScore)
	{
		TDGame.Log("should send score");
		// Reads currentEvent.eventID, so an event must be loaded before calling.
		if(newScore > eventHighScore)
		{
			System.Random rng = new System.Random();
	 		int salt = rng.Next();
			TDGame.Log(NBUtils.playerID() + "/" + salt.ToString());
			// For player "abc", event 7, score 120 and salt 42, the path is "abc/7/120/42/" plus
			// the hash of "abc/7/120/42" followed by _ss.
			string hash = NBUtils.CalculateMD5Hash(NBUtils.playerID() + "/" + currentEvent.eventID + "/" + newScore + "/" + salt.ToString() + _ss);
			TDGame.Log(Uri.EscapeUriString(_eventHost + "event/addItem/"+NBUtils.playerID() + "/" + currentEvent.eventID + "/" + newScore + "/" + salt.ToString() + "/" + hash));
			WWW www = new WWW(Uri.EscapeUriString(_eventHost + "event/addItem/"+NBUtils.playerID() + "/" + currentEvent.eventID + "/" + newScore + "/" + salt.ToString() + "/" + hash)); 
			StartCoroutine(WaitForUpdateScore(www, newScore));
		}
	}
	
	public void registerCrew(string crewName)
	{

		// The local crew state is reset before the request, so old ranks and lists are not shown
		// for the new crew.
		PlayerPrefs.DeleteKey("TDEventCrew");
		PlayerPrefs.DeleteKey("TDEventHighScore");
		leaderboards.Clear();
		player_rank = 0;
		crew_rank = 0;
        rank_loaded = false;
		
		System.Random rng = new System.Random();
 		int salt = rng.Next();

		// The hash covers the raw crew name, but the path carries it through EscapeDataString, so
		// a "/" in the name cannot split the path.
		string hash = NBUtils.CalculateMD5Hash(NBUtils.playerID() + "/" + crewName + "/" + salt.ToString() + _ss);
		
		
		TDGame.Log(_eventHost + "crew/register/"+NBUtils.playerID() + "/" + Uri.EscapeDataString(crewName) + "/" + salt.ToString() + "/" + hash);
		WWW www = new WWW(_eventHost + "crew/register/"+NBUtils.playerID() + "/" + Uri.EscapeDataString(crewName) + "/" + salt.ToString() + "/" + hash); 
		StartCoroutine(WaitForEventRegister(www));
	}

    public void checkForRewardIfNeeded()
    {
        // GetFloat returns 0 when the key is absent, which is treated as never checked.
        float lastCheck = PlayerPrefs.GetFloat("TDLastEventRewardCheck");

        //Get Epoch Time
        DateTime dt1970 = new DateTime(1970, 1, 1, 0, 0, 0, 0).ToLocalTime();
        TimeSpan span = DateTime.Now - dt1970;

        float nowTime = (float)span.TotalSeconds;

        if (lastCheck == 0)
        {
            checkForReward();
        }
        else
        {
            float lapseTime = nowTime - lastCheck;
            // With a last check at 1000 s, a call at 1500 s waits and a call at 1600 s fetches.
            if (lapseTime >= _rewardCheckFreq)
            {
                checkForReward();
            }
        }
    }

    public void checkForReward()
    {
        DateTime dt1970 = new DateTime(1970, 1, 1, 0, 0, 0, 0).ToLocalTime();
        TimeSpan span = DateTime.Now - dt1970;
        // The timestamp is written before the request, so a failed fetch still waits another 600
        // seconds.
        PlayerPrefs.SetFloat("TDLastEventRewardCheck", (float)span.TotalSeconds);
        
        System.Random rng = new System.Random();
        int salt = rng.Next();
        TDGame.Log(NBUtils.playerID() + "/" + salt.ToString());
        string hash = NBUtils.CalculateMD5Hash(NBUtils.playerID() + "/" + salt.ToString() + _ss);
        TDGame.Log(Uri.EscapeUriString(_eventHost + "event/get_rewards/" + NBUtils.playerID() + "/" + salt.ToString() + "/" + hash));
        WWW www = new WWW(Uri.EscapeUriString(_eventHost + "event/get_rewards/" + NBUtils.playerID() + "/" + salt.ToString() + "/" + hash));
        StartCoroutine(WaitForEventReward(www));
    }

    public void checkForEventIfNeeded()
    {
        if (PlayerPrefs.GetString("TDEvent") != string.Empty)
        {
            // A stored event text is enough to rebuild currentEvent, with no network call.
            currentEvent = new TDEvent();
            
        }
        float lastCheck = PlayerPrefs.GetFloat("TDLastEventCheck");

        //Get Epoch Time
        DateTime dt1970 = new DateTime(1970, 1, 1, 0, 0, 0, 0).ToLocalTime();
        TimeSpan span = DateTime.Now - dt1970;

        float nowTime = (float)span.TotalSeconds;
        TDGame.Log(currentEvent);
        // An ended event is dropped both from storage and from memory, which forces the fetch
        // below.
        if (currentEvent != null && currentEvent.endTime.CompareTo(DateTime.Now) < 0)
        {
            clearEvent();
            currentEvent = null;
        }
        // A fetch happens when there has never been a check, when no event is known, or when the
        // event ID is 0. Otherwise one hour must have passed.
        if (lastCheck == 0 || this.currentEvent == null || this.currentEvent.eventID == 0)
        {
            checkForEvent();
        }
        else
        {
            float lapseTime = nowTime - lastCheck;
            if (lapseTime >= _checkFreq)
            {
                checkForEvent();
            }
        }
        
    }
	
	public void checkForEvent()
	{
        TDGame.Log("check for event");
		// The event file comes from the static host and needs no salt or hash.
		WWW www = new WWW(Uri.EscapeUriString(_eventStaticHost + "current.json"));

        DateTime dt1970 = new DateTime(1970, 1, 1, 0, 0, 0, 0).ToLocalTime();
        TimeSpan span = DateTime.Now - dt1970;
        // The timestamp marks the request time, not a success, so errors also wait the full
        // interval.
        PlayerPrefs.SetFloat("TDLastEventCheck", (float)span.TotalSeconds);

        StartCoroutine(WaitForEventRequest(www)); 
    }
	
	public void downloadStaticLB()
	{
		// One static file carries both top-ten lists.
		WWW www = new WWW(Uri.EscapeUriString(_eventStaticHost + "currentLB.json")); 
		StartCoroutine(WaitForStaticLBRequest(www));
	}
	
	public void downloadDynamicLB()
	{
		// Cleared here so SignalEventPageReady cannot fire again until the new ranks arrive.
		rank_loaded = false;
		System.Random rng = new System.Random();
 		int salt = rng.Next();
		TDGame.Log(NBUtils.playerID() + "/" + salt.ToString());
		// The hash covers the player ID and salt joined by "/" with _ss appended, in the same
		// order as the path.
		string hash = NBUtils.CalculateMD5Hash(NBUtils.playerID() + "/" + salt.ToString() + _ss);
		TDGame.Log(Uri.EscapeUriString(_eventHost + "crew/leaderBoard/"+NBUtils.playerID() + "/" + salt.ToString() + "/" + hash));
		WWW www = new WWW(Uri.EscapeUriString(_eventHost + "crew/leaderBoard/"+NBUtils.playerID() + "/" + salt.ToString() + "/" + hash)); 
		StartCoroutine(WaitForDynamicLBRequest(www));
	}
}
