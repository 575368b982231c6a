/*
 * Fills event fields from a JSON string, either passed in or read from the "TDEvent" player
 * preference. Fields stay at their defaults unless the parsed object has a non-zero, non-string
 * event_id; an event_string that is itself a string resets eventID to 0 but min_version is still
 * read.
 */
using System;
using System.Collections.Generic;
using System.Text;
using MiniJSON;
using UnityEngine;

/// <summary>
/// Data object for the current global/cross-game/planetary event
/// </summary>
public class TDEvent
{
    public int eventID;
    public DateTime startTime;
    public DateTime endTime;
    public int stage;
    public List<int> enemyIds;
    public string minVersion;
    public int heroID;


    public TDEvent()
    {
        loadFromJSON(PlayerPrefs.GetString("TDEvent"));
    }

    public TDEvent(string eventJSON)
    {
        loadFromJSON(eventJSON);
    }

    private void loadFromJSON(string eventJSON)
    {
        //parse json object and set properties
        TDGame.Log("loading... " + eventJSON);
        // MiniJSON returns whole numbers as long, hence unboxing to long before narrowing to int;
        // non-object JSON leaves dict null.
        Dictionary<string, object> dict = Json.Deserialize(eventJSON) as Dictionary<string, object>;
        if (dict != null && dict.ContainsKey("event_id") && dict["event_id"].GetType() != typeof(string) && (long)(dict["event_id"]) != 0)
        {
            eventID = (int)(long)(dict["event_id"]);
            startTime = NBUtils.ConvertFromUnixTimestamp((long)(dict["event_start"]));
            endTime = NBUtils.ConvertFromUnixTimestamp((long)(dict["event_end"]));
            // An object event_string supplies stage, the enemies list and an optional hero; heroID
            // stays 0 when hero is absent.
            if (dict["event_string"].GetType() != typeof(string))
            {
                Dictionary<string, object> eventString = dict["event_string"] as Dictionary<string, object>;
                stage = (int)(long)(eventString["stage"]);
                if (eventString.ContainsKey("hero")) heroID = (int)(long)(eventString["hero"]);
                enemyIds = new List<int>();
                foreach (long enemyId in (List<object>)(eventString["enemies"]))
                {
                    enemyIds.Add((int)enemyId);
                }
            }
            else
            {
                eventID = 0;
            }
            
            minVersion = (string)dict["min_version"];
        }
    }
}
