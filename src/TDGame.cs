using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Advertisements;

/// <summary>
/// The game: it sets Futile up, keeps the player's state and saves it in PlayerPrefs, and shows one
/// page at a time. Room L is stage (L-1)%numStages at age (L-1)/numStages+1 and holds 20+5L enemies.
/// </summary>
public class TDGame : MonoBehaviour
{
	public static TDGame instance;
	public TDPage _currentPage;
	public TDPageType _currentPageType;
	private TDPageType _nextPageType;
	private Dictionary<string, object> _nextPageArgs;
	private TDPurchasePage _purchasePage;
	private FStage _purchaseStage;

	public static string version = "1.0";
	public static bool tutorial;
	public static bool rightHanded;
	public static bool godMode = false;
	public static bool sub60device = false;

	public static int gems;
	public static int crystals;
	public static int runGems;
	public static int bestRunGems;
	public static int mobs;
	public static int roomLevel = 1;
	public static int runRetrys;
	public static int lastCharIndex;
	public static List<int> party = new List<int>();
	public static Dictionary<int, bool> unlockedChars = new Dictionary<int, bool>();
	public static List<int> unlockedCharList = new List<int>();

	public const int numHeroes = 16;
	public const int numStages = 7;
	public static int[] heroScores = new int[numHeroes];
	private static int[] _heroXP = new int[numHeroes];
	private static Dictionary<string, int> _upgrades = new Dictionary<string, int>();
	private static Dictionary<string, int> _boosts = new Dictionary<string, int>();

	/// <summary>Clearing room k unlocks hero k+3; keys -2 to 0 hold the heroes owned from the start.</summary>
	public static Dictionary<int, int> heroUnlockedAtStage = Enumerable.Range(-2, numHeroes).ToDictionary(k => k, k => k + 3);
	public static string[] stageNames = { "Forest", "Graveyard", "Sewers", "Courtyard", "Castle", "Dungeon", "Lava" };

	/// <summary>No purchase unlocks the full game here, so the daily play limit applies.</summary>
	public static bool consoleUnlocked = false;
	public static int consoleFreePlay = 5;
	public static int consoleFreePlayFirst = 10;

	public static void Log(object message)
	{
		Debug.Log(message);
	}

	void Start()
	{
		instance = this;
		Futile.instance.Init(new FutileParams(true, true, true, true));
		Futile.atlasManager.LoadAtlas("Atlases/Game");
		Futile.atlasManager.LoadFont("TDGameFont", "TDGameFont", "Atlases/TDGameFont", 0, 0);
		NBSoundManager.Init();
		TDDialogQueue.Init();
		LoadGameData();

		// A saved run is resumed on its result page.
		string progress = PlayerPrefs.GetString("progress");
		if (progress != string.Empty)
		{
			string[] parts = progress.Split(':');
			roomLevel = int.Parse(parts[0]);
			party = parts[1].Split(',').Where(s => s != string.Empty).Select(int.Parse).ToList();
			runGems = int.Parse(parts[2]);
			mobs = int.Parse(parts[3]);
			runRetrys = int.Parse(parts[4]);
			GoToPage(TDPageType.ResultPage, null);
		}
		else
		{
			GoToPage(TDPageType.MainMenu, null);
		}
	}

	void Update()
	{
		// A page switch asked for during the frame is made once the frame's handlers have run, so
		// the old page never runs on after it was taken off.
		if (_nextPageType != TDPageType.None)
		{
			TDPageType type = _nextPageType;
			_nextPageType = TDPageType.None;
			ShowPage(type, _nextPageArgs);
		}
		if (_currentPage != null)
		{
			_currentPage.Update();
		}
	}

	// Gems, tokens and XP that a page changes without saving are kept when the app is left or closed.
	void OnApplicationPause(bool paused)
	{
		if (paused) SaveGameData();
	}

	void OnApplicationQuit()
	{
		SaveGameData();
	}

	public void GoToPage(TDPageType type, Dictionary<string, object> args)
	{
		_nextPageType = type;
		_nextPageArgs = args ?? new Dictionary<string, object>();
	}

	void ShowPage(TDPageType type, Dictionary<string, object> args)
	{
		if (_currentPage != null)
		{
			_currentPage.RemoveFromContainer();
		}
		TDPage page;
		switch (type)
		{
			case TDPageType.PartySelect: page = new TDPartySelectPage(args); break;
			case TDPageType.ResultPage: page = new TDResultPage(args); break;
			case TDPageType.ShopPage: page = new TDShopPage(args); break;
			case TDPageType.Options: page = new TDOptionsPage(args); break;
			case TDPageType.ArenaPage: page = new TDArenaPage(args); break;
			case TDPageType.Game: page = new TDGamePage(GameArgs(args)); break;
			default: page = new TDMainMenuPage(args); break;
		}
		_currentPage = page;
		_currentPageType = type;
		page.Start();
		Futile.stage.AddChild(page);
	}

	/// <summary>What TDGamePage reads: the map, the mobs at the start, the mobs spawned later and
	/// the seconds between spawns, from the tutorial, the arena event or the room level.</summary>
	Dictionary<string, object> GameArgs(Dictionary<string, object> args)
	{
		if (tutorial)
		{
			args["map"] = "tutorial";
			args["startmobs"] = 4;
			args["mobstospawn"] = 0;
			args["mobspawnrate"] = 1f;
		}
		else if (args.ContainsKey("guildmode"))
		{
			TDEventClient client = (TDEventClient)Futile.instance.gameObject.GetComponent(typeof(TDEventClient));
			args["map"] = "stage" + client.currentEvent.stage;
			args["startmobs"] = 5;
			args["mobstospawn"] = 0;
			args["mobspawnrate"] = 5f;
		}
		else
		{
			args["map"] = "stage" + StageNumber();
			args["startmobs"] = 5;
			args["mobstospawn"] = 15 + 5 * roomLevel;
			args["mobspawnrate"] = 2.5f;
		}
		return args;
	}

	public void ShowPurchasePage(int tab)
	{
		ClosePurchasePage();
		_purchasePage = new TDPurchasePage(tab);
		_purchasePage.Start();
		_purchaseStage = new FStage("PURCHASE");
		Futile.AddStage(_purchaseStage);
		_purchaseStage.AddChild(new TouchBlock());
		_purchaseStage.AddChild(_purchasePage);
	}

	public void ClosePurchasePage()
	{
		if (_purchaseStage != null)
		{
			Futile.RemoveStage(_purchaseStage);
			_purchaseStage = null;
			_purchasePage = null;
		}
	}

	/// <summary>Lies under the store and takes every touch that the store leaves, so the page below
	/// gets none while the store shows.</summary>
	class TouchBlock : FNode, FSingleTouchableInterface
	{
		public override void HandleAddedToStage()
		{
			Futile.touchManager.AddSingleTouchTarget(this);
			base.HandleAddedToStage();
		}

		public override void HandleRemovedFromStage()
		{
			Futile.touchManager.RemoveSingleTouchTarget(this);
			base.HandleRemovedFromStage();
		}

		public bool HandleSingleTouchBegan(FTouch touch) { return true; }
		public void HandleSingleTouchMoved(FTouch touch) { }
		public void HandleSingleTouchEnded(FTouch touch) { }
		public void HandleSingleTouchCanceled(FTouch touch) { }
	}

	static string Join(IEnumerable<int> values)
	{
		return string.Join(",", values);
	}

	static int[] Split(string text, int length)
	{
		int[] values = new int[length];
		string[] parts = text.Split(',');
		for (int i = 0; i < length && i < parts.Length; i++)
		{
			int.TryParse(parts[i], out values[i]);
		}
		return values;
	}

	static string JoinMap(Dictionary<string, int> map)
	{
		return string.Join(",", map.Select(p => p.Key + "=" + p.Value));
	}

	static Dictionary<string, int> SplitMap(string text)
	{
		return text.Split(',').Where(s => s.Contains("=")).ToDictionary(s => s.Split('=')[0], s => int.Parse(s.Split('=')[1]));
	}

	/// <summary>Keeps all that the player owns or has reached.</summary>
	public void SaveGameData()
	{
		PlayerPrefs.SetInt("gems", gems);
		PlayerPrefs.SetInt("crystals", crystals);
		PlayerPrefs.SetInt("bestrungems", bestRunGems);
		PlayerPrefs.SetString("unlocked", Join(unlockedCharList));
		PlayerPrefs.SetString("heroxp", Join(_heroXP));
		PlayerPrefs.SetString("heroscores", Join(heroScores));
		PlayerPrefs.SetString("upgrades", JoinMap(_upgrades));
		PlayerPrefs.SetString("boosts", JoinMap(_boosts));
		PlayerPrefs.Save();
	}

	static void LoadGameData()
	{
		tutorial = !PlayerPrefs.HasKey("tutcomplete");
		rightHanded = PlayerPrefs.GetInt("righthanded") == 1;
		gems = PlayerPrefs.GetInt("gems");
		crystals = PlayerPrefs.GetInt("crystals", 3);
		bestRunGems = PlayerPrefs.GetInt("bestrungems");
		unlockedCharList = PlayerPrefs.GetString("unlocked", "1,2,3").Split(',').Select(int.Parse).ToList();
		unlockedChars = unlockedCharList.ToDictionary(id => id, id => true);
		_heroXP = Split(PlayerPrefs.GetString("heroxp"), numHeroes);
		heroScores = Split(PlayerPrefs.GetString("heroscores"), numHeroes);
		_upgrades = SplitMap(PlayerPrefs.GetString("upgrades"));
		_boosts = SplitMap(PlayerPrefs.GetString("boosts"));
		party = new List<int>();
		roomLevel = 1;
		mobs = runGems = runRetrys = 0;
	}

	/// <summary>Ends the run: the next one starts at room 1 with an empty party.</summary>
	public void ResetGameVars()
	{
		roomLevel = 1;
		mobs = 0;
		runGems = 0;
		runRetrys = 0;
		party.Clear();
	}

	/// <summary>The score at the start of a room: the enemies of every room before it.</summary>
	public int ScoreAtLevel(int level)
	{
		int score = 0;
		for (int l = 1; l < level; l++)
		{
			score += 20 + 5 * l;
		}
		return score;
	}

	/// <summary>The room that a run with this score has reached.</summary>
	public int LevelReachedWithScore(int score)
	{
		int level = 1;
		while (ScoreAtLevel(level + 1) <= score)
		{
			level++;
		}
		return level;
	}

	public static int BestHeroScore()
	{
		return heroScores.Max();
	}

	/// <summary>How many of TDCharacter.xpLevels the hero's XP has reached (0 to 3).</summary>
	public static int LevelForHero(int heroId)
	{
		return TDCharacter.xpLevels.Count(xp => _heroXP[heroId - 1] >= xp);
	}

	public static void AddXPForHero(int heroId, int xp)
	{
		_heroXP[heroId - 1] += xp;
	}

	/// <summary>The share of the way from the hero's level to the next, 0 to 1.</summary>
	public static float PercentToNextLevel(int heroId)
	{
		int level = LevelForHero(heroId);
		if (level >= TDCharacter.xpLevels.Length) return 1;
		int from = level == 0 ? 0 : TDCharacter.xpLevels[level - 1];
		return (float)(_heroXP[heroId - 1] - from) / (TDCharacter.xpLevels[level] - from);
	}

	/// <summary>A gem for each point of XP the hero still lacks for its next level.</summary>
	public static int GemsToBuyNextLevel(int heroId)
	{
		int level = LevelForHero(heroId);
		if (level >= TDCharacter.xpLevels.Length) return 0;
		return TDCharacter.xpLevels[level] - _heroXP[heroId - 1];
	}

	public static void UpgradeHeroToLevel(int heroId, int level)
	{
		_heroXP[heroId - 1] = Math.Max(_heroXP[heroId - 1], TDCharacter.xpLevels[level - 1]);
	}

	public static int GetUpgradeLevel(string upgrade)
	{
		return _upgrades.TryGetValue(upgrade, out int level) ? level : 0;
	}

	public static void SetUpgradeLevel(string upgrade, int level)
	{
		_upgrades[upgrade] = level;
	}

	public static int GetBoostsLeft(string boost)
	{
		return _boosts.TryGetValue(boost, out int left) ? left : 0;
	}

	public static void SetBoostsLeft(string boost, int left)
	{
		_boosts[boost] = left;
	}

	public static int PartySize()
	{
		return party.Count;
	}

	public static void removeFromParty(int heroId)
	{
		party.Remove(heroId);
	}

	public static int StageNumber()
	{
		return (roomLevel - 1) % numStages;
	}

	public static int PrestiegeNumber()
	{
		return (roomLevel - 1) / numStages + 1;
	}

	public static bool AreMobsValid()
	{
		return mobs >= 0;
	}

	public static void flurryLogEvent(string eventName)
	{
		Log("Event: " + eventName);
	}

	public static void flurryLogEventWithParameters(string eventName, Dictionary<string, string> parameters, bool timed = false)
	{
		Log("Event: " + eventName + " " + string.Join(",", parameters.Select(p => p.Key + "=" + p.Value)));
	}

	public static void showAd(Action<ShowResult> callback)
	{
		if (Advertisement.isReady())
		{
			ShowOptions options = new ShowOptions();
			options.resultCallback = callback;
			Advertisement.Show(null, options);
		}
	}
}
