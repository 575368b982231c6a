/*
 * Runs one room of play, from its setup to its end. The constructor reads the spawn settings from
 * the page arguments. Start builds the map, the linked chain of heroes, a pre-built queue of
 * enemies, the GUI stage and the hidden game-over and hero-unlock panels. HandleUpdate is
 * subscribed in HandleAddedToStage and relies on the fields Start creates; each frame it handles
 * tutorial tips, pausing, powerup timers, moving, attacking and timed spawning, and it ends the
 * room through GameOver or a room clear. Static fields such as paused, _gameOver, instance and the
 * powerup timers are shared with other classes, and the touch handlers turn swipes into facing
 * changes for the lead hero.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;


public class TDGamePage : TDPage, FSingleTouchableInterface
{
	/// <summary>
	/// Head of the hero chain: the first hero created in Start. Keyboard and swipe input steer it,
	/// and its death triggers GameOver.
	/// </summary>
	public TDCharacter _mainChar;
	/// <summary>
	/// Every enemy placed on the map. Outside guild mode dead enemies stay in the list, so counting
	/// the dead ones each frame gives the running kill total.
	/// </summary>
	private List<TDCharacter> _enemies;
	/// <summary>
	/// Heroes in creation order, so index 0 is _mainChar.
	/// </summary>
	public List<TDCharacter> _heroes ;
	/// <summary>
	/// Enemies built ahead of time in Start. A pack is stored as consecutive entries, leader first,
	/// and each follower is linked to the member before it through next/prev.
	/// </summary>
	private List<TDCharacter> _mobCache;
	private TDMap _map;
	private string _mapName;
	private int _startMobs;
	/// <summary>
	/// Decremented by the pack size on each cached spawn; RoomCleared will not report a clear while
	/// it is above zero.
	/// </summary>
	private int _mobsToSpawn;
	/// <summary>
	/// Seconds between spawns. In guild mode SpawnQuestMob shortens it by 0.1 per spawn, down to a
	/// floor of 1.
	/// </summary>
	private float _mobSpawnRate;
	/// <summary>
	/// Countdown in seconds, reduced by Time.deltaTime in HandleUpdate and reset to _mobSpawnRate
	/// after each successful spawn.
	/// </summary>
	private float _timeTillNextSpawn = 999999;
	/// <summary>
	/// Start mobs plus later spawns; this is the denominator of the progress bar and the kill
	/// target for a room clear.
	/// </summary>
	public int _totalMobs;
	/// <summary>
	/// Recomputed every frame as the number of dead entries in _enemies, not accumulated.
	/// </summary>
	private int _mobsKilled;
	/// <summary>
	/// Makes the first-clear step in RoomCleared (chest gems, drain of the progress bar) run once
	/// per room.
	/// </summary>
	private bool endChestSpawned = false;
	/// <summary>
	/// Compared in LeaveGamePage with the level after XP is added, to decide whether to show the
	/// level-up dialog.
	/// </summary>
	private int heroLvlOnStart;
	
	/// <summary>
	/// One icon per element name, so using the same timed powerup again reuses its sprite instead
	/// of making a new one.
	/// </summary>
	private Dictionary<string,FSprite> _activePupIcons = new Dictionary<string, FSprite>();
	/// <summary>
	/// Icons for the boosts active at room start. HandleRetryButton reads their element names to
	/// give those boosts back on a retry.
	/// </summary>
	private List<FSprite> _activeBoosts = new List<FSprite>();
	private float _lastScreenCapTime = 0;
	
	/// <summary>
	/// Static so that other classes can see the run has ended. It blocks pausing, steering and hero
	/// movement.
	/// </summary>
	public static bool _gameOver = false;
	/// <summary>
	/// Swipe steering is ignored until Time.time passes this value.
	/// </summary>
	public static double holdInputUntil = 0;
	/// <summary>
	/// Also set by SetTip while a tutorial tip is on screen, not only by the pause button.
	/// </summary>
	public static bool paused = false;
	public static float enemySlowTime = 0;
	public static float coinMagnetTime = 0, attackSpeedTime = 0;
	/// <summary>
	/// Written after the hero's name on the game-over panel; GameOver overwrites it in guild mode.
	/// </summary>
	public static string deathMessage = string.Empty;
	private float timeSinceUpdate = 0;
	/// <summary>
	/// Depends only on whether the "guildmode" key is present in the page arguments, not on its
	/// value.
	/// </summary>
	public static bool guildMode = false;
	/// <summary>
	/// Lets the static SetTip reach the GUI stage; cleared in HandleRemovedFromStage.
	/// </summary>
	public static TDGamePage instance;
	
	public static collisionBox tip;
	/// <summary>
	/// The direction the current tip waits for; None means any key or swipe dismisses it.
	/// </summary>
	public static TDCharacterDir tipSwipe = TDCharacterDir.None;
	public static TDAnim tipAnim = null;
	public static TDAnim swipeAnim = null;
	/// <summary>
	/// Tip input is ignored for one second after this time, so a swipe already in progress does not
	/// dismiss a new tip at once.
	/// </summary>
	public static float lastTipStartTime = 0;
	
	/// <summary>
	/// Captured at construction because ClearTip sets TDGame.tutorial to false mid-room; this keeps
	/// a tutorial room from being counted as a normal clear.
	/// </summary>
	private bool startedInTutorialMode = false;
	
	/// <summary>
	/// Phrases that finish a sentence beginning with the hero's name, grouped by cause of death.
	/// </summary>
	public static string[] deathByEnemyAttackMsgs = {
		"got gnawed on by a squeaky rat.",
		"was sliced and diced by the sharp blade of a knight.",
		"felt the sharp sting of an archer's arrow.",
		"was struck by a spinning skeleton bone.",
		"got into a sticky situation.",
		"got splattered by spider poison.",
		"got a love bite from a bat.",
		"was loved to death.",
		"made an excellent zombie meal.",
		"was charred to a crisp by a mage's fireball.",
		"got poked by a pointy lance.",
		"felt the warm embrace of a demon.",
		"was sizzled by a lava spider.",
		"got fried by a fire bat."};
	public static string[] deathByEnemyCollisionMsgs = {
		"made fuzzy friends with a rat.",
		"got close and personal with a knight.",
		"came nose to nose with an archer.",
		"got rattled by some bones.",
		"got spooked by a huge spider.",
		"got stomped on by a spider.",
		"got a bat tangled in their hair.",
		"tried to knock over a healer and lost.",
		"tried to walk through a zombie.",
		"came face to face with a fire mage.",
		"bumped into a nice armored man.",
		"was body checked by a demon.",
		"went toe to toe with a lava spider.",
		"got burned by the touch of a fire bat."};
	public static string[] deathByWallCollisionMsgs = {
		"tried to knock down a tree.",
		"rattled the graveyard gates.",
		"slammed into a slimy sewer wall.",
		"tried to jump the courtyard walls.",
		"decorated the castle walls.",
		"tried to escape through the dungeon walls.",
		"tried to walk on hot coals."};
	public static string[] deathByHeroCollisionMsgs = {
		"bumped into an old friend.",
		"tried to tango with another party member.",
		"joined the dogpile.",
		"ran smack-dab into thier own party member.",
		"stepped in it.",
		"collided with destiny.",
		"tried to cut in line."};

	/// <summary>
	/// Missing argument keys leave their fields at zero. The casts unbox, so each value must be
	/// boxed as exactly int or float, or an InvalidCastException is thrown.
	/// </summary>
	public TDGamePage(Dictionary<string,object> args) : base(args) 
	{
		TDGame.Log("TDGamePage()");
		// Keeps the device awake during play; pausing and leaving the page restore the system
		// setting.
		Screen.sleepTimeout = SleepTimeout.NeverSleep;
		
		// These statics survive from the previous page, so they are reset before this page is
		// used.
		_gameOver = false;
		paused = false;
		instance = this;
		startedInTutorialMode = TDGame.tutorial;
		
		if (args.ContainsKey("map"))
			_mapName = (string)args["map"];
			
		if (args.ContainsKey("startmobs"))
			_startMobs = (int)args["startmobs"];
			
		if (args.ContainsKey("mobstospawn"))
			_mobsToSpawn = (int)args["mobstospawn"];
			
		if (args.ContainsKey("mobspawnrate"))
			_mobSpawnRate = (float)args["mobspawnrate"];
		
		// For example, startmobs 5 and mobstospawn 20 give a room target of 25 kills.
		_totalMobs = _mobsToSpawn + _startMobs;
		// for spawning the initial mobs
		_timeTillNextSpawn = _mobSpawnRate;
		
		guildMode = args.ContainsKey("guildmode");
		// Guild mode needs a TDEventClient on the Futile game object for its enemy pool, high
		// score and score submission, so one is added if none exists.
		if (guildMode)
		{
			_eventClient = (TDEventClient) Futile.instance.gameObject.GetComponent(typeof(TDEventClient));
			if (_eventClient == null)
			{
				Futile.instance.gameObject.AddComponent("TDEventClient");
				_eventClient = (TDEventClient) Futile.instance.gameObject.GetComponent(typeof(TDEventClient));
			}
		}
	}

	
	/// <summary>
	/// Pauses play and shows a looping tip animation; tutorial input in HandleUpdate or
	/// HandleSingleTouchMoved later calls ClearTip to dismiss it.
	/// </summary>
	public static void SetTip(collisionBox tipBox)
	{
		paused = true;
		tip = tipBox;
		tipSwipe = tip.swipe;
		if (tipAnim != null) 
			tipAnim.RemoveFromContainer();
		
		// Platforms other than Android and iPhone use the keyboard version of the animation, so a
		// tip named X loads X_keyboard there.
		string tipAnimPath = tip.tip + (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer ? string.Empty : "_keyboard");
		TDGame.Log ("tipAnimPath:" + tipAnimPath);
		
		tipAnim =  new TDAnim(tipAnimPath, 150/1000f);
		tipAnim.loop = true;
		instance._guiStage.AddChild(tipAnim);
		
		if (swipeAnim != null) 
			swipeAnim.RemoveFromContainer();
		
		// The swipe hint appears only on touch platforms and only when the tip waits for a
		// direction. It is anchored to the bottom-right corner, and DoLayout keeps it there.
		if (tipSwipe != TDCharacterDir.None && (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer))
		{	
			string animName = "tip_";
			// Down, Left and Right map to their names and any other value falls through to "up";
			// for example, Down gives "tip_downswipe".
			if (tipSwipe == TDCharacterDir.Down) 
				animName += "down";
			else if (tipSwipe == TDCharacterDir.Left) 
				animName += "left";
			else if (tipSwipe == TDCharacterDir.Right) 
				animName += "right";
			else
				animName += "up";
			animName += "swipe";
			
			swipeAnim = new TDAnim(animName, 150/1000f);
			swipeAnim.loop = true;
			swipeAnim.anchorX = 1.0f;
			swipeAnim.anchorY = 0.0f;
			swipeAnim.x = Futile.screen.halfWidth;
			swipeAnim.y = -Futile.screen.halfHeight;
			instance._guiStage.AddChild(swipeAnim);
		}
		
		lastTipStartTime = Time.time;
	}
	
	/// <summary>
	/// RoomCleared has side effects: when the kill target is first reached it spawns chest gems and
	/// returns false, so the tutorial completes only on a later dismissal once that loot is gone.
	/// </summary>
	private void ClearTip()
	{
		if (RoomCleared ())
		{	
			// Finishing the tutorial resets the room level and stores the completion flag, so
			// later runs start in normal mode.
			TDGame.roomLevel = 1;
			PlayerPrefs.SetInt("tutcomplete", 1);
			TDGame.tutorial = false;
			
			TDGame.instance.GoToPage(TDPageType.PartySelect, new Dictionary<string, object>());
			TDGame.instance.ResetGameVars();
			NBSoundManager.PlayMusic("title");
			paused = false;
			return;
		}
		
		paused = false;
		tipAnim.RemoveFromContainer();
		if (swipeAnim != null) 
			swipeAnim.RemoveFromContainer();
	}
	
	/// <summary>
	/// Size of the ring of reusable gems: 64 * 8 = 512.
	/// </summary>
	public static int _gemCacheSize = 64 * 8;
	private static int _gemCacheIndex = 0;
	private static List<TDLoot> _gemCache = new List<TDLoot>();
	/// <summary>
	/// Emptying the cache makes the next CreateGemCache rebuild it, which re-reads the gem upgrade
	/// levels.
	/// </summary>
	public static void ClearGemCache()
	{
		_gemCache.Clear();
	}
	
	public static void CreateGemCache()
	{
		// Returns early while the cache is filled, so calls after the first keep the existing gems
		// and their types.
		if (_gemCache.Count > 0) return;
		
		_gemCache.Clear();
		_gemCache = new List<TDLoot>();
		_gemCacheIndex = 0;
		
		bool valid2 = TDGame.GetUpgradeLevel("2gem_1") > 0;
		bool valid3 = TDGame.GetUpgradeLevel("3gem_1") > 0;
		
		for (int i = 0; i < _gemCacheSize; i++)
		{
			TDLootType type = TDLootType.Gem1;
			// Random.Range(0,5) gives 0 to 4. The 10-gem roll comes second and overrides the 5-gem
			// roll, so with both upgrades the odds are 1/5 for Gem10, 4/25 for Gem5 and 16/25 for
			// Gem1.
			if (valid2 && UnityEngine.Random.Range(0,5) == 0)
				type = TDLootType.Gem5;
			if (valid3 && UnityEngine.Random.Range(0,5) == 0)
				type = TDLootType.Gem10;
			
			_gemCache.Add(new TDLoot(type, 0));
		}
	}
	
	/// <summary>
	/// Hands out gems round-robin. After 512 calls the index wraps, and the oldest gem is reset and
	/// reused even if it is still on the map. CreateGemCache must have run first, or the indexing
	/// fails.
	/// </summary>
	public static TDLoot GetCachedGem()
	{
		TDLoot loot = _gemCache[_gemCacheIndex];
		loot.isVisible = true;
		loot.Reset ();
		
		_gemCacheIndex = (_gemCacheIndex + 1) % _gemCacheSize;
		
		return loot;
	}
	
	private static Dictionary<string, TDLoot> _lootCache = new Dictionary<string, TDLoot>();
	/// <summary>
	/// One TDLoot object per key. GetCachedLoot therefore returns the same object each time for a
	/// given key, and two drops of the same type are one object.
	/// </summary>
	public static void CreateLootCache()
	{
		_lootCache.Clear();
		foreach(TDLootType type in System.Enum.GetValues(typeof(TDLootType)))
		{
			//skip gems, we have a different cache for those
			if (type == TDLootType.PupGhost)
			{
				// Ghost powerups get one entry per hero id; concatenating the enum with a number
				// uses its name, for example PupGhost plus 2 gives "PupGhost2".
				for (int i = 0; i < TDGame.numHeroes; i++)
					_lootCache[type+(i+1).ToString()] = new TDLoot(type, i+1);
			}
			else if (type != TDLootType.None && type != TDLootType.Gem1 && type != TDLootType.Gem10 && type != TDLootType.Gem5)
				_lootCache[type.ToString()] = new TDLoot(type, 0);
		}
	}
	
	/// <summary>
	/// The amt argument matters only for PupGhost. The None and gem types have no entry, so asking
	/// for them throws KeyNotFoundException.
	/// </summary>
	public static TDLoot GetCachedLoot(TDLootType type, int amt)
	{
		TDLoot loot = _lootCache[type == TDLootType.PupGhost ? type.ToString()+amt.ToString() : type.ToString() ];
		loot.isVisible = true;
		loot.Reset ();
		
		return loot;
	}
	
	public override void Start()
	{
		TDGame.Log("TDGamePage.Start()");
		
		// The map file name comes from the "map" argument, under the Maps folder.
		_map = new TDMap("Maps/" + _mapName);
		AddChild(_map);
		
		// Shifts the map by half the margin: 16 to the right, and 16 down from the top of the
		// screen.
		int margin = 32;
		_map.x = margin / 2;
		_map.y = Futile.screen.height/2 - margin/2;
		
		attackSpeedTime = coinMagnetTime = 0;
		
		//determine party have their locations
		_heroes = new List<TDCharacter>();
		int fadeInIdx = -1;
		// In the tutorial three heroes with ids 1 to 3 are used. Otherwise each positive entry of
		// TDGame.party becomes a hero, and zero entries are skipped.
		for (int i = 0; i < (TDGame.tutorial ? 3 : TDGame.party.Count); i++)
		{
			if (TDGame.tutorial || TDGame.party[i] > 0)
			{
				TDCharacter hero = new TDCharacter(TDCharacterType.Hero, TDGame.tutorial ? i+1 : TDGame.party[i]);
				hero.facing = _map.playerStartDirection;
				
				if (i > 0)
				{
					// next points toward the head of the chain and prev toward the tail, so
					// walking prev from _mainChar reaches every follower.
					TDCharacter previous = _heroes.GetLastObject();
					hero.next = previous;
					previous.prev = hero;
					
					// Each follower is placed one spacing minus one behind the previous hero,
					// against its facing; for example, if the previous hero faces Right at x, the
					// new one is placed at x - (charSpacing - 1).
					float offset = TDCharacter.charSpacing-1;
					switch (previous.facing)
					{
						case TDCharacterDir.Down:
							hero.x = previous.x;
							hero.y = previous.y + offset;
							break;
						case TDCharacterDir.Up:
							hero.x = previous.x;
							hero.y = previous.y - offset;
							break;
						case TDCharacterDir.Right:
							hero.x = previous.x - offset;
							hero.y = previous.y;
							break;
						case TDCharacterDir.Left:
							hero.x = previous.x + offset;
							hero.y = previous.y;
							break;
					}
					
					// Followers that would start inside a wall fade in one after another: the
					// first such hero after 0 s, the next after 0.15 s, and so on.
					if (!TDGame.tutorial && _map.TestCollisions(hero.collisionRect) != null)
					{
						if (fadeInIdx < 0)
							fadeInIdx = i;
						hero.FadeIn((i - fadeInIdx) * 0.15f);
					}
				}
				else
				{
					hero.x = _map.playerStartX;
					hero.y = _map.playerStartY;
					
					_mainChar = hero;
					heroLvlOnStart = TDGame.LevelForHero(_mainChar.typeId);

					// Boosts bought before the run apply to the lead hero only.
					if (TDGame.GetBoostsLeft("boost_shield") > 0)
						_mainChar.SetShield();
					
					if (TDGame.GetBoostsLeft("boost_swiftness") > 0)
						_mainChar._heroSpeed = 3f;
				}
				
				_heroes.Add(hero);
				_map.AddCharacter(hero);
				
				
				// The camera node starts on the lead hero, and the stage follows that node.
				if (hero == _mainChar && _map.cameraNode != null)
				{
					_map.cameraNode.SetPosition(_mainChar.x,_mainChar.y);
					Futile.stage.Follow(_map.cameraNode, false, false);
				}
				
				TDGame.Log ("heroPos:" + hero.x + "," + hero.y);
			}
		}

		//build my mob cache
		_mobCache = new List<TDCharacter>();
		// Outside guild mode every enemy type is drawn from the first spawn box's id list, so the
		// map needs at least one spawn box.
		spawnBox box0 = _map.spawnList[0];
		for (int i = 0; i < _totalMobs; i++)
		{
			//fill spawnpoints first
			if (i < _startMobs)
			{
				int enemyId = guildMode ? _eventClient.currentEvent.enemyIds[UnityEngine.Random.Range(0,_eventClient.currentEvent.enemyIds.Count)] : box0.enemyIds[UnityEngine.Random.Range(0,box0.enemyIds.Count)];
				TDCharacter mob = new TDCharacter(TDCharacterType.Enemy, enemyId);
				_mobCache.Add(mob);
			}
			//create 'packs'
			else
			{
				int partySize = 1;
				int diff = _totalMobs - i;
				// The pack chance grows with room level. With 10 kills left and roomLevel 2,
				// Range(0,5) gives 0 to 4, and values up to 2 mean a pack: 3 in 5. With 3 left,
				// Range(0,1) always returns 0, so any non-negative level makes a pack.
				if (diff >= 3 && UnityEngine.Random.Range(0,diff/2) <= TDGame.roomLevel)
					partySize = 3;
				
				TDCharacter last = null;
				int shamanCt = 0;
				for (int j = 0; j < partySize; j++)
				{
					int enemyId = guildMode ? _eventClient.currentEvent.enemyIds[UnityEngine.Random.Range(0,_eventClient.currentEvent.enemyIds.Count)] : box0.enemyIds[UnityEngine.Random.Range(0,box0.enemyIds.Count)];
					TDCharacter mob = new TDCharacter(TDCharacterType.Enemy, enemyId);
					
					//handle leader, this will make followers stay config'd distance from leader
					if (partySize > 1)
					{
						// Pack members are re-rolled until they can move (not None or Rotate), and
						// at most one type-8 enemy is allowed per pack.
						while(mob.moveType == TDMovementType.None || mob.moveType == TDMovementType.Rotate || (mob.typeId == 8 && shamanCt > 0))
						{
							enemyId = guildMode ? _eventClient.currentEvent.enemyIds[UnityEngine.Random.Range(0,_eventClient.currentEvent.enemyIds.Count)] : box0.enemyIds[UnityEngine.Random.Range(0,box0.enemyIds.Count)];
							mob = new TDCharacter(TDCharacterType.Enemy, enemyId);
						}
					}
						
					_mobCache.Add(mob);
					
					if (mob.typeId == 8)
						shamanCt++;		
					
					//handle followers
					if (j > 0 && last != null)
					{
						TDCharacter cheif = last;
						//set leader
						mob.next = cheif;
						cheif.prev = mob;
					}
					
					last = mob;
				}
				
				// Moves i past the pack's extra members, so the outer loop counts each enemy once
				// toward _totalMobs.
				i = i + partySize - 1;
			}
		}
		
		//spawn initial wave
		_enemies = new List<TDCharacter>();
		List<spawnBox> spawns = _map.spawnList;
		for (int i = 0; i < _startMobs; i++)
		{
			// Start mobs go to the spawn boxes in turn, wrapping with the modulo when there are
			// more mobs than boxes.
			spawnBox box = spawns[i % spawns.Count];
			
			TDCharacter mob = _mobCache[0];
			_mobCache.RemoveAt(0);
			
			// Positions are inset by 16 from the box edges. y is negated because map rectangles
			// measure y downward while stage y grows upward.
			mob.x = UnityEngine.Random.Range(box.box.xMin+16, box.box.xMax-16);
			mob.y = -UnityEngine.Random.Range(box.box.yMin+16, box.box.yMax-16);
			Rect safeZone = _map.playerSpawn;
			// Re-rolls until the mob is outside the player's start area and clear of walls.
			while (safeZone.Contains(new Vector2(mob.x, mob.y)) || _map.TestCollisions(mob.collisionRect) != null)
			{
				mob.x = UnityEngine.Random.Range(box.box.xMin+16, box.box.xMax-16);
				mob.y = -UnityEngine.Random.Range(box.box.yMin+16, box.box.yMax-16);
			}

			int idx = UnityEngine.Random.Range(0, box.directions.Count);
			mob.facing =  box.directions[idx];
			
			_enemies.Add(mob);
			_map.AddCharacter(mob);
		}
		
		CreateGemCache();
		CreateLootCache();
		
		// GUI nodes live on their own stage at index 1, drawn over the map stage and unaffected by
		// the camera follow.
		_guiStage = new FStage("GAMEGUI");
		Futile.AddStageAtIndex(_guiStage, 1);

		_powerupBtn = new TDButton("pause");
		
		_pauseBtn = new TDButton("pause");
		// The tutorial has no pause button, because there the select and back keys dismiss tips
		// instead of pausing.
		if (!TDGame.tutorial)
		{
			_guiStage.AddChild(_pauseBtn);
			_pauseBtn.SignalPress += this.HandlePauseButton;
		}
		
		_pausedText = new FContainer();
		FSprite bg = new FSprite("white_pixel");
		bg.color = new Color(0, 0, 0, 0.4f);
		// The dimmer is a square on the larger screen side plus 2, so it still covers the screen
		// after a rotation.
		bg.width = (Futile.screen.width > Futile.screen.height ? Futile.screen.width : Futile.screen.height) + 2;
		bg.height = (Futile.screen.width > Futile.screen.height ? Futile.screen.width : Futile.screen.height) + 2;
		_pausedText.AddChild(bg);
		
		FSprite sprite = new FSprite ("paused");
		_pausedText.AddChild (sprite);
		
		_scoreLbl = new TDScoreLabel(TDGame.mobs);
		_guiStage.AddChild(_scoreLbl);
		
		// A one-shot pulse to 1.15 scale and back; HandleUpdate restarts it whenever the score
		// changes. The gem and party labels below follow the same pattern.
		scaleScoreUp = new Tween(_scoreLbl, 0.05f, new TweenConfig()
		                              .floatProp("scale", 1.15f));
		scaleScoreDown = new Tween(_scoreLbl, 0.05f, new TweenConfig()
		                              .floatProp("scale", 1.00f));
		scoreChain = new TweenChain();
		scoreChain.setIterations(1, LoopType.RestartFromBeginning);
		scoreChain.append(scaleScoreUp)
					.append(scaleScoreDown);

		_gemLbl = new TDGemLabel(TDGame.runGems);
		_guiStage.AddChild(_gemLbl);

		scaleGemsUp = new Tween(_gemLbl, 0.05f, new TweenConfig()
		                              .floatProp("scale", 1.15f));
		scaleGemsDown = new Tween(_gemLbl, 0.05f, new TweenConfig()
		                              .floatProp("scale", 1.00f));
		gemsChain = new TweenChain();
		gemsChain.setIterations(1, LoopType.RestartFromBeginning);
		gemsChain.append(scaleGemsUp)
					.append(scaleGemsDown);

		
		_partyLbl = new TDPartyLabel(_heroes.Count);
		
		// The party counter is not shown while front-camera recording is on.
		if (!NBReplayManager.IsFrontRecordingEnabled())
			_guiStage.AddChild(_partyLbl);
		
		scalePartyUp = new Tween(_partyLbl, 0.05f, new TweenConfig()
		                              .floatProp("scale", 1.15f));
		scalePartyDown = new Tween(_partyLbl, 0.05f, new TweenConfig()
		                              .floatProp("scale", 1.00f));
		partyChain = new TweenChain();
		partyChain.setIterations(1, LoopType.RestartFromBeginning);
		partyChain.append(scalePartyUp)
					.append(scalePartyDown);
		
		_activePups = new FContainer();
		_guiStage.AddChild (_activePups);
		
		_overCont = new FContainer();
		
		_overBg = new FSprite("death_bg");
		_overCont.AddChild(_overBg);
		
		
		//progress bar stuff
		_roomProgBg = new FSprite("progress_bg");
		_roomProgBg.SetAnchor(0,1);
		if (!guildMode)
			_guiStage.AddChild(_roomProgBg);
		_scoreMarker = new FSprite("progress_marker");
		if (TDGame.BestHeroScore() > 0)
			_guiStage.AddChild(_scoreMarker);
		_roomProgBar = new FWipeSprite("progress_fill");
		// A wipe amount of 0 shows the full fill; HandleUpdate raises it as kills rise.
		_roomProgBar.wipeLeftAmount = 0;
		_roomProgBar.SetAnchor(0,1);
		if (!guildMode)
			_guiStage.AddChild(_roomProgBar);
		Tween fade = new Tween(_roomProgBar, 0.25f, new TweenConfig().floatProp("alpha", 0.25f));
		Tween unfade = new Tween(_roomProgBar, 0.25f, new TweenConfig().floatProp("alpha", 1f));
		// Endless blink of the fill, played by HandleUpdate only when 3 or fewer kills remain.
		chainProg = new TweenChain();
		chainProg.setIterations(-1);
		chainProg.append(fade).append(unfade);
		
		// _buttons is filled in the order shop, continue, retry, tokens. Keyboard navigation on
		// the game-over panel steps through this order, so changing it changes which button arrows
		// select.
		_shopBtn = new TDButton("dialog_button");
		_buttons.Add (_shopBtn);
		_overCont.AddChild (_shopBtn);
		_shopBtn.x = -_overBg.width/2 + _shopBtn.width/2 + 10;
		_shopBtn.y = -_overBg.height/2 + 8;
		_shopBtn.SignalRelease += this.HandleShopButton;
		
		_continueBtn = new TDButton("dialog_button");
		_buttons.Add (_continueBtn);
		_continueBtn.SignalRelease += this.HandleContinueButton;
		_continueBtn.AddLabel("TDGameFont", "Back", new Color(1,1,1));
		_overCont.AddChild (_continueBtn);
		_continueBtn.x = _overBg.width/2 - _continueBtn.width/2 - 10;
		_continueBtn.y = -_overBg.height/2;
		
		_overChar = new FSprite("hero"+_mainChar.typeId+"_bw");
		_overChar.anchorY = 1;
		_overChar.y = _overBg.height/2 - 32;
		
		_saveButton = new TDButton("button_retry");
		_buttons.Add (_saveButton);
		_saveButton.SignalRelease += this.HandleRetryButton;
		_saveButton.y = -54;
		// The retry price doubles with each retry in the run: 2^0 = 1, then 2, then 4, and
		// HandleRetryButton charges the same formula.
		_saveButton.AddLabel("TDGameFont", "(" + ((int)Math.Pow(2,TDGame.runRetrys)).ToString() + ")", new Color(1,242/255.0f,181/255.0f,1));
		_saveButton.label.x = 55;
		_saveButton.label.y = -5;
		
		_getTokensButton = new TDButton ("button_moretokens");
		_buttons.Add(_getTokensButton);
		_getTokensButton.SignalRelease += HandleGetTokensButton;
		_getTokensButton.anchorX = 0;
		// The retry button moves left by half the tokens button's width so the pair sits centred,
		// with the tokens button 2 pixels to its right.
		_saveButton.x -= _getTokensButton.width/2;
		_getTokensButton.SetPosition(_saveButton.x + _saveButton.width/2 + 2, _saveButton.y - 4);
		
		if (!guildMode)
			_overCont.AddChild (_getTokensButton);
		if (!guildMode)
			_overCont.AddChild(_saveButton);
		
		_overText = new FLabel("TDGameFont", "This is one line of text.\nThis is another!");
		_overCont.AddChild(_overText);
		_overText.y = 50;
		
		_overScoreLbl = new TDScoreLabel(0);
		_overScoreLbl.x = -_overBg.width/2 + 28;
		_overScoreLbl.y = 32;
		_overCont.AddChild(_overScoreLbl);
		
		_overScoreText = new FLabel("TDGameFont", "NEW HIGHSCORE!");
		_overCont.AddChild (_overScoreText);
		_overScoreText.anchorX = 0;
		_overScoreText.y = _overScoreLbl.y - 18;
		
		_overGemLbl = new TDGemLabel(0);
		_overGemLbl.x = _overScoreLbl.x;
		_overGemLbl.y = _overScoreLbl.y - _overScoreLbl.height - 2;
		_overCont.AddChild(_overGemLbl);
		
		_overGemText = new FLabel("TDGameFont", "NEW RECORD!");
		_overCont.AddChild (_overGemText);
		_overGemText.anchorX = 0;
		_overGemText.y = _overGemLbl.y - 14;


		// The unlock popup is built now but shown only by UnlockHero on a room clear, and only
		// when this room level awards a hero the player does not have yet.
		if (!startedInTutorialMode && !guildMode &&
		    TDGame.heroUnlockedAtStage.ContainsKey(TDGame.roomLevel) &&
		    !TDGame.unlockedCharList.Contains(TDGame.heroUnlockedAtStage[TDGame.roomLevel]))
		{
			TDGame.Log ("CREATING UNLOCK POPUP!");
			_unlockCont = new FContainer();
			
			_unlockBg = new FSprite("dialog_herounlock");
			_unlockCont.AddChild(_unlockBg);
			
			_unlockButton = new TDButton("dialog_button");
			_unlockButton.anchorY = 0;
			_unlockButton.y = -_unlockBg.height/2 - 20;
			_unlockButton.AddLabel("TDGameFont", "Continue", Color.white);
			_unlockCont.AddChild(_unlockButton);
			_unlockButton.SignalRelease += HandleUnlockContinueButton;

			FSprite unlockDetail = new FSprite("char_selected");
			unlockDetail.anchorY = 1;
			unlockDetail.y = 40;
			
			_unlockCont.AddChild(unlockDetail);
			
			_unlockChar = new TDCharacter(TDCharacterType.Hero, TDGame.heroUnlockedAtStage[TDGame.roomLevel]);
			_unlockChar.scale = 2;
			_unlockChar.facing = TDCharacterDir.Down;
			_unlockChar.Animate();
			_unlockChar.y = unlockDetail.y - 6;
			_unlockCont.AddChild(_unlockChar);

			FLabel l = new FLabel("TDGameFont", _unlockChar.name);
			l.y = unlockDetail.y - 40;
			_unlockCont.AddChild(l);

			string detailMessage = "You've unlocked the last hero!";

			int heroId = 0; 
			int level = 0; 
			// Finds the next locked hero awarded at a stage after the current one, to tease it in
			// the popup.
			for (int i = TDGame.roomLevel; i < TDGame.numHeroes; i++)
			{
				if (TDGame.heroUnlockedAtStage.ContainsKey(i))
				{
					int id = TDGame.heroUnlockedAtStage[i];
					if (!TDGame.unlockedCharList.Contains(id) &&
					    (i > TDGame.roomLevel))
					{
						heroId = id;
						level = i;
						break;
					}
				}
			}

			if (heroId > 0)
			{
				TDCharacter ch = new TDCharacter(TDCharacterType.Hero, heroId);
				ch.facing = TDCharacterDir.Down;
				ch.Animate();
				ch.y = -100;
				_unlockCont.AddChild(ch);
					
				// Stage names repeat in cycles. If stageNames had 5 entries, level 7 would give
				// index 6 % 5 = 1 and age 6 / 5 + 1 = 2.
				string stageName = TDGame.stageNames[(level-1)%TDGame.stageNames.Length];

				int age = Math.Abs(level-1)/TDGame.stageNames.Length + 1;
				if (age < 1)
					age = 1;

				detailMessage = "Next hero: " + ch.name +
					"\nBeat " + stageName +
						" " + age.ToString();
			}

			FLabel l2 = new FLabel("TDGameFont", detailMessage);
			l2.y = -50;
			_unlockCont.AddChild(l2);
		}
		
		// Boost icons are shown only when front recording is off; the list is filled either way
		// only inside this branch, so retries then restore no boosts.
		if (!NBReplayManager.IsFrontRecordingEnabled())
		{
			if (TDGame.GetBoostsLeft("boost_vitality") > 0)
				_activeBoosts.Add (new FSprite ("boost_vitality_icon"));
			if (TDGame.GetBoostsLeft ("boost_swiftness") > 0)
				_activeBoosts.Add (new FSprite ("boost_swiftness_icon"));
			if (TDGame.GetBoostsLeft ("boost_shield") > 0)
				_activeBoosts.Add (new FSprite ("boost_shield_icon"));
			if (TDGame.GetBoostsLeft ("boost_attack") > 0)
				_activeBoosts.Add (new FSprite ("boost_attack_icon"));
			
			foreach(FSprite s in _activeBoosts)
				_guiStage.AddChild(s);
		}
		
		DoLayout ();
		
		// Saves a snapshot for a paid retry: the mob count and the party as a comma list, for
		// example party 3, 0, 7 becomes "3,0,7". HandleRetryButton reads both back.
		PlayerPrefs.SetInt("retrymobs", TDGame.mobs);
		string party = string.Empty;
		TDGame.Log ("TDGame.Party.Count:" + TDGame.party.Count);
		for(int i = 0; i < TDGame.party.Count; i++)
		{
			TDGame.Log ("TDGame.Party[i]:" + TDGame.party[i]);
			party += TDGame.party[i].ToString() + (i < TDGame.party.Count-1 ? "," : string.Empty);
		}

		TDGame.Log ("saving retryparty:" + party);
		
		PlayerPrefs.SetString("retryparty", party);
				
		PlayerPrefs.Save();

		GC.Collect();
		
		NBReplayManager.StartRecording();
	}

	/// <summary>
	/// Opens the purchase page from the game-over panel or by keyboard selection.
	/// </summary>
	void HandleGetTokensButton (TDButton btn)
	{
		TDGame.instance.ShowPurchasePage(0);
	}
	
	/// <summary>
	/// Removes any icon child beyond the button sprite. With a null name it stops there; with a
	/// non-null name it also calls HandlePowerupButton at once.
	/// </summary>
	public void SetPowerupButtonIcon(string elementName)
	{
		if (_powerupBtn.GetChildCount() > 1)
			_powerupBtn.GetChildAt(1).RemoveFromContainer();
		
		if (elementName == null) return;
		
		HandlePowerupButton(_powerupBtn);
	}
	
	private void HandleResize(bool fromOrientation)
	{
		DoLayout();
	}
	
	/// <summary>
	/// Positions are relative to the screen centre, the Futile stage origin. Resize and orientation
	/// signals call this, and so do the powerup icon changes.
	/// </summary>
	private void DoLayout()
	{
		if (_roomLbl != null)
			_roomLbl.y = Futile.screen.halfHeight/2;
		if (swipeAnim != null)
		{
			swipeAnim.x = Futile.screen.halfWidth;
			swipeAnim.y = -Futile.screen.halfHeight;
		}
		_powerupBtn.x = -Futile.screen.halfWidth + _powerupBtn.sprite.width/2 + _powerupBtn.sprite.width/4;
		
		_scoreLbl.x = Futile.screen.halfWidth - _scoreLbl.width - _scoreLbl.height/8;
		_gemLbl.x = Futile.screen.halfWidth - _gemLbl.width - _scoreLbl.height/8;
		
		_partyLbl.x = -Futile.screen.halfWidth + _scoreLbl.height/8;

		// Boost icons are laid left to right from the screen's left edge, each 1.1 first-icon
		// widths apart.
		for (int i = 0; i < _activeBoosts.Count; i++)
			_activeBoosts[i].x = -Futile.screen.halfWidth + 0.5f*_activeBoosts[0].width + 4 + (i*1.1f*_activeBoosts[0].width);
		
		// Right-handed players get the pause button on the left side.
		if (TDGame.rightHanded)
			_pauseBtn.x = -Futile.screen.halfWidth + _pauseBtn.sprite.width/2 + _pauseBtn.sprite.width/4;
		else
			_pauseBtn.x = Futile.screen.halfWidth - _pauseBtn.sprite.width/2 - _pauseBtn.sprite.width/4;
		
		_powerupBtn.y = -Futile.screen.halfHeight + _powerupBtn.sprite.height/2 + _powerupBtn.sprite.height/4;
		_pauseBtn.y = _powerupBtn.y;
		
		
		_activePups.x = 0;
		_activePups.y = _roomProgBg.y - _roomProgBg.height - 15;
		
		_roomProgBg.SetPosition(-_roomProgBg.width/2, Futile.screen.halfHeight);
		_roomProgBar.SetPosition(-_roomProgBar.width/2, Futile.screen.halfHeight);
		_scoreMarker.SetAnchor(0.5f,1);
		// The marker shows where the best score falls in this room. With best 30, TDGame.mobs 12
		// and 5 kills here, 7 kills are still to come; with a total of 25, pct = (30 - 7) / 25 =
		// 0.92. Values outside 0..1 hide the marker.
		int heroMobsLeft = TDGame.mobs - _mobsKilled;
		float pct = ((float)(TDGame.BestHeroScore() - heroMobsLeft) / (float)_totalMobs);
		_scoreMarker.SetPosition(_roomProgBg.x + pct*_roomProgBg.width, _roomProgBg.y);
		if (pct < 0 || pct > 1)
			_scoreMarker.isVisible = false;
		

		for(int i = 0; i < _activeBoosts.Count; i++)
			_activeBoosts[i].y = Futile.screen.halfHeight - _activeBoosts[0].height/2 - 26;

		for (int i = 0; i < _activePups.GetChildCount(); i++)
		{
			FSprite child = (FSprite)_activePups.GetChildAt(i);
			// Centres the row of active powerup icons. With 3 icons of width w, x becomes -w, 0
			// and w.
			child.x = (-(_activePups.GetChildCount()/2f) * child.width) + (i * child.width) + (child.width/2);
			child.y = 0;
		}
		
		_scoreLbl.y = Futile.screen.halfHeight - _scoreLbl.height/8;
		_gemLbl.y = _scoreLbl.y - _scoreLbl.height;
		
		_partyLbl.y = Futile.screen.halfHeight - _scoreLbl.height/8;
		
		if (pLbl != null)
			pLbl.y = Futile.screen.halfHeight - 4;
		
		if (_shareButton != null)
		{
			_shareButton.y = Futile.screen.halfHeight - _shareButton.sprite.height/2;
			_shareButton.x = Futile.screen.halfWidth - _shareButton.sprite.width/2;
		}
		if (_shareReplayButton != null)
		{
			_shareReplayButton.y = Futile.screen.halfHeight - _shareReplayButton.sprite.height/2;
			_shareReplayButton.x = -Futile.screen.halfWidth + _shareReplayButton.sprite.width/2;
		}
	}
	
	/// <summary>
	/// Scatters gems on a grid across every spawn box, one cell per character spacing. The odds per
	/// cell are 1 in (8 - loot upgrade level): 1 in 8 at level 0, 1 in 3 at level 5.
	/// </summary>
	private void SpawnChestGems()
	{
		int numLoot = TDGame.GetUpgradeLevel("powerup_loot");
		int chance = 3 + (5-numLoot);
		
		for(int j = 0; j < _map.spawnList.Count; j++)
		{
			spawnBox box = _map.spawnList[j];
			for(int i = 0; i < box.box.width; i+=TDCharacter.charSpacing)
			{
				for(int k = 0; k < box.box.height; k+=TDCharacter.charSpacing)
				{
					if (UnityEngine.Random.Range(0, chance) == 0)
					{
						TDLoot loot = GetCachedGem();
						loot.x = box.box.xMin + i;
						loot.y = -box.box.yMin - k;
						
						// A gem that lands in a wall is not added, but it has still advanced the
						// gem ring.
						if (_map.TestCollisions(loot.collRect) == null)
							_map.AddLoot(loot);
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Kills every living enemy whose collision rectangle touches a square centred on target; 99999
	/// damage is used as a certain kill.
	/// </summary>
	public void SpawnExplosion(FNode target)
	{			
		List<TDCharacter> chars = _enemies;
		int bombLvl = TDGame.GetUpgradeLevel ("powerup_bomb");
		// Side length is 128 + 64 * (level + 1): 192 at level 0, 320 at level 3.
		int bombRange = 64*2 + 64*(bombLvl+1);
		Rect bombRect = new Rect(target.x - bombRange/2, target.y - bombRange/2, bombRange, bombRange);
		
		for(int i = 0; i < chars.Count; i++)
		{
			TDCharacter target2 = chars[i];
			if (target2.isAlive())
			{
				Rect targetRect = target2.collisionRect;
				
				if (bombRect.CheckIntersect(targetRect))
				{
					target2.ApplyDamage(99999);
				}
			}
		}
		
		string bombAnim = "hero10_e";
		// Four blasts at the quarter points of the square, indexed 0 top-left-ish to 3. Scale is 1
		// + (level - 1) / 4, so level 1 gives 1 and level 3 gives 1.5.
		for (int i = 0; i < 4; i++)
		{
			TDAnim anim = new TDAnim(bombAnim);
			anim.scale = 1+ (bombLvl-1)/4.0f;
			anim.x = i%2 == 0 ? bombRect.xMin + bombRect.width/4 : bombRect.xMax - bombRect.width/4;
			anim.y = i/2 == 1 ? bombRect.yMax - bombRect.width/4 : bombRect.yMin + bombRect.width/4;
			_mainChar.map.floorLayer.fxTopCont.AddChild(anim);
		}
		
		NBSoundManager.PlaySound("powerup_bomb");
	}
	
	/// <summary>
	/// Takes the pack at the front of the cache. The front entry is always a leader, because Start
	/// queues leaders before their followers.
	/// </summary>
	private void SpawnCachedMob()
	{
		if (_mobCache.Count == 0) return;
		
		spawnBox spawn = _map.spawnList[UnityEngine.Random.Range(0, _map.spawnList.Count)];
		
		TDCharacter current = _mobCache[0];
		int partySize = 1;
		// Counts the pack by walking prev from the leader, so a lone mob gives 1 and a pack gives
		// 3.
		for (TDCharacter temp = current; temp.prev != null; temp = temp.prev)
			partySize++;
		
		TDGame.Log("SpawnMob partySize:" + partySize);
		
		while (current != null)
		{
			//position followers
			if (current.next != null)
			{
				TDCharacter cheif = current.next;
				current.facing = cheif.facing;
				
				switch (cheif.facing)
				{
					case TDCharacterDir.Down:
						current.x = cheif.x;
						current.y = cheif.y + TDCharacter.charSpacing;
						break;
					case TDCharacterDir.Up:
						current.x = cheif.x;
						current.y = cheif.y - TDCharacter.charSpacing;
						break;
					case TDCharacterDir.Right:
						current.x = cheif.x - TDCharacter.charSpacing;
						current.y = cheif.y;
						break;
					case TDCharacterDir.Left:
						current.x = cheif.x + TDCharacter.charSpacing;
						current.y = cheif.y;
						break;
				}
			}
			//position lead/idle/etc chars OR just one char if no packs
			else
			{
				int idx = UnityEngine.Random.Range(0, spawn.directions.Count);
				TDCharacterDir dir = spawn.directions[idx];
				
				current.facing =  dir;
				// The leader's range is inset by partySize spacings on each side so the followers
				// behind it stay inside the box.
				current.x = UnityEngine.Random.Range(spawn.box.xMin+partySize*TDCharacter.charSpacing, spawn.box.xMax-partySize*TDCharacter.charSpacing);
				current.y = -UnityEngine.Random.Range(spawn.box.yMin+partySize*TDCharacter.charSpacing, spawn.box.yMax-partySize*TDCharacter.charSpacing);
				
				Rect safeZone = _mainChar.collisionRect;
				// Re-rolls until the leader is clear of walls and at least 128 pixels outside the
				// lead hero's collision rectangle.
				Rect bigSafeZone = new Rect(safeZone.xMin - 128, safeZone.yMin - 128, safeZone.width + 256, safeZone.height + 256);
                while (_map.TestCollisions(current.collisionRect) != null || bigSafeZone.Contains(new Vector2(current.x, current.y)))
                {
					current.x = UnityEngine.Random.Range(spawn.box.xMin+partySize*TDCharacter.charSpacing, spawn.box.xMax-partySize*TDCharacter.charSpacing);
					current.y = -UnityEngine.Random.Range(spawn.box.yMin+partySize*TDCharacter.charSpacing, spawn.box.yMax-partySize*TDCharacter.charSpacing);
				}
			}
			
			_enemies.Add(current);
			_map.AddCharacter(current);
			
			current.FadeIn(0);

			// Removal is by reference, and the walk goes via prev, so the whole pack leaves the
			// cache together.
			_mobCache.Remove(current);
			
			current = current.prev;
		}
		
		NBSoundManager.PlaySound("enemy_spawn");
		
		// Counts down the remaining cached spawns by the pack size; the timer resets only when a
		// spawn happens.
		_mobsToSpawn -= partySize;
		_timeTillNextSpawn = _mobSpawnRate;
	}
	
	/// <summary>
	/// Number of guild-mode enemies spawned so far; it drives their health ramp.
	/// </summary>
	int guildMobsSpawned = 0;
	/// <summary>
	/// Guild-mode spawning never runs out. Each call makes a single enemy or, 1 time in 6, a pack
	/// of 3 drawn from the event's enemy pool.
	/// </summary>
	private void SpawnQuestMob()
	{
		if (! _mainChar.isAlive())
			return;
		
		spawnBox spawn = _map.spawnList[UnityEngine.Random.Range(0, _map.spawnList.Count)];
		
		int partySize = 1;
		int pct = UnityEngine.Random.Range(0,6);
		if (pct == 0) partySize = 3;
		
		TDCharacter last = null;
		for (int i = 0; i < partySize; i++)
		{
			int enemyId = _eventClient.currentEvent.enemyIds[UnityEngine.Random.Range(0,_eventClient.currentEvent.enemyIds.Count)];
			TDCharacter current = new TDCharacter(TDCharacterType.Enemy, enemyId);
					
			//handle leader, this will make followers stay config'd distance from leader
			if (partySize > 1)
			{
				while(current.moveType == TDMovementType.None || current.moveType == TDMovementType.Rotate)
				{
					enemyId = _eventClient.currentEvent.enemyIds[UnityEngine.Random.Range(0,_eventClient.currentEvent.enemyIds.Count)];
					current = new TDCharacter(TDCharacterType.Enemy, enemyId);
				}
			}
			// Health grows with the spawn count: the tenth enemy (count 9) gets +4, using
			// truncation of 9 * 0.5.
			current.maxHealth += (int)(guildMobsSpawned * 0.5f);
			current.ResetHealth();
			guildMobsSpawned += 1;

			//handle followers
			if (i > 0 && last != null)
			{
				TDCharacter cheif = last;
				//set leader
				current.next = cheif;
				cheif.prev = current;
				
				current.facing = cheif.facing;
				
				switch (cheif.facing)
				{
					case TDCharacterDir.Down:
						current.x = cheif.x;
						current.y = cheif.y + TDCharacter.charSpacing;
						break;
					case TDCharacterDir.Up:
						current.x = cheif.x;
						current.y = cheif.y - TDCharacter.charSpacing;
						break;
					case TDCharacterDir.Right:
						current.x = cheif.x - TDCharacter.charSpacing;
						current.y = cheif.y;
						break;
					case TDCharacterDir.Left:
						current.x = cheif.x + TDCharacter.charSpacing;
						current.y = cheif.y;
						break;
				}
			}
			else
			{
				int idx = UnityEngine.Random.Range(0, spawn.directions.Count);
				TDCharacterDir dir = spawn.directions[idx];
					
				current.facing =  dir;
				current.x = UnityEngine.Random.Range(spawn.box.xMin+partySize*TDCharacter.charSpacing, spawn.box.xMax-partySize*TDCharacter.charSpacing);
				current.y = -UnityEngine.Random.Range(spawn.box.yMin+partySize*TDCharacter.charSpacing, spawn.box.yMax-partySize*TDCharacter.charSpacing);
					
				Rect safeZone = _mainChar.collisionRect;
				Rect bigSafeZone = new Rect(safeZone.xMin - 128, safeZone.yMin - 128, safeZone.width + 256, safeZone.height + 256);
	            while (_map.TestCollisions(current.collisionRect) != null || bigSafeZone.Contains(new Vector2(current.x, current.y)))
	            {
					current.x = UnityEngine.Random.Range(spawn.box.xMin+partySize*TDCharacter.charSpacing, spawn.box.xMax-partySize*TDCharacter.charSpacing);
					current.y = -UnityEngine.Random.Range(spawn.box.yMin+partySize*TDCharacter.charSpacing, spawn.box.yMax-partySize*TDCharacter.charSpacing);
				}
			}				
			
			_enemies.Add(current);
			_map.AddCharacter(current);

			current.FadeIn(0);
			
			last = current;
		}
		
		NBSoundManager.PlaySound("enemy_spawn");
		
		// Spawns speed up by 0.1 s each time down to 1 s; from 3 s that floor is reached after 20
		// spawns.
		_mobSpawnRate -= 0.1f;
		if (_mobSpawnRate < 1)
			_mobSpawnRate = 1;
		
		_timeTillNextSpawn = _mobSpawnRate;
	}
	
	public bool AllMobsDead() {
		// In a guild event there are an infinite number of mobs so this will
		// never returnt true.
		if (guildMode)
			return false;
		
		return _mobsKilled == _totalMobs;
	}

	
	/// <summary>
	/// Works in three steps: false until the kill target is met; on the first call after that it
	/// runs the one-time clear effects and still returns false; afterwards true once no loot
	/// remains and no cached spawns are pending. Both HandleUpdate and ClearTip call it.
	/// </summary>
	private bool RoomCleared()
	{
		//in a guild event the room is never cleared.
		if (guildMode)
			return false;
		
		if (_mobsKilled < _totalMobs) return false;
		
		if (!endChestSpawned)
		{
			NBSoundManager.StopMusic();
			NBSoundManager.PlaySound("room_complete");
			endChestSpawned = true;
			SpawnChestGems();
			_roomProgBar.wipeLeftAmount = 1;
			// The fill is reset to empty and drained back to full over 7 s while the chest loot is
			// collected.
			Go.to(_roomProgBar, 7f, new TweenConfig().floatProp("wipeLeftAmount", 0f));
			return false;
		}
		
		if (_map.lootContainer.GetChildCount() > 0 || _mobsToSpawn > 0) return false;
		
		return true;
	}
	
	/// <summary>
	/// Toggles pause. Time.timeScale 0 stops every Time.deltaTime-based timer, and HandleUpdate
	/// still runs but returns early while paused.
	/// </summary>
	public void HandlePauseButton(TDButton button)
	{	
		if(_gameOver) 
			return;
		
		if (!paused)
		{
			_guiStage.AddChild(_pausedText);
			_pauseBtn.MoveToTop();
			if (!NBSoundManager.isMusicMuted)
				NBSoundManager.PauseMusic();
		}
		else
		{
			_guiStage.RemoveChild(_pausedText);
			if (!NBSoundManager.isMusicMuted)
				NBSoundManager.PlayMusic();
		}
		
		paused = !paused;
		
		_pauseBtn.sprite.element = Futile.atlasManager.GetElementWithName(paused ? "pause2" : "pause");
		
		if (paused)
		{
			NBReplayManager.PauseRecording();
			UnityEngine.Time.timeScale = 0;
			Screen.sleepTimeout = SleepTimeout.SystemSetting;
		}
		else
		{
			UnityEngine.Time.timeScale = 1;
			NBReplayManager.ResumeRecording();
			Screen.sleepTimeout = SleepTimeout.NeverSleep;
		}
	}
		
	/// <summary>
	/// Shares the text stored in the button's data when the button was made.
	/// </summary>
	private void HandleShareButton(TDButton button)
	{		
		NBShareManager.Share((string)button.data, true);
	}
	
	private void HandleShareReplayButton(TDButton button)
	{
		NBReplayManager.StopRecording();

		NBReplayManager.ShowRecording();
		
	}
	
	
	/// <summary>
	/// Moves to the result page; reached from the unlock popup's button or by keyboard once its
	/// slide-in ends.
	/// </summary>
	private void HandleUnlockContinueButton(TDButton button)
	{
		Dictionary<string, object> dict = new Dictionary<string, object>();
		TDGame.instance.GoToPage(TDPageType.ResultPage, dict);
	}
	
	private void HandleRetryButton(TDButton button)
	{
		// Same doubling price as the label built in Start.
		int cost = (int)Math.Pow(2, TDGame.runRetrys);
		if (TDGame.crystals >= cost)
		{
			Dictionary<string, string> dict = new Dictionary<string, string>();
			dict["cost"] = cost.ToString();
			
			TDGame.flurryLogEventWithParameters("Retry_Used", dict, false);
			
			TDGame.crystals -= cost;
			TDGame.runRetrys++;
			
			NBSoundManager.PlaySound("crystal_pickup");
			
			// Restores the mob count and party saved at room start, so the retry replays this room
			// from the same state.
			TDGame.mobs = PlayerPrefs.GetInt("retrymobs");
			
			String partyString = PlayerPrefs.GetString("retryparty");
			
			TDGame.Log("retryParty:" + partyString);
			
			string[] parties = partyString.Split(',');
			
			// Gives back one use of each boost whose icon was shown, since GameOver set all boost
			// counts to zero.
			for (int i = 0; i < _activeBoosts.Count; i++)
			{
				string name = _activeBoosts[i].element.name;
				if (name.Equals("boost_vitality_icon"))
					TDGame.SetBoostsLeft("boost_vitality", 1);
				else if (name.Equals("boost_swiftness_icon"))
					TDGame.SetBoostsLeft("boost_swiftness", 1);
				else if (name.Equals("boost_shield_icon"))
					TDGame.SetBoostsLeft("boost_shield", 1);
				else if (name.Equals("boost_attack_icon"))
					TDGame.SetBoostsLeft("boost_attack", 1);
			}
			
			if (parties.Length > 0)
			{
				TDGame.party.Clear();
				for (int i = 0; i < parties.Length; i++)
					TDGame.party.Add(Int32.Parse(parties[i]));
				
				TDGame.instance.GoToPage(TDPageType.ResultPage, new Dictionary<string, object>());
			}
		}
		else
		{
			// The button labels are given as one comma-separated string.
			TDDialog newDialog = new TDDialog("You do not have enough tokens, sorry!", "Get Tokens,Continue", false);
			newDialog.SignalSelection += TDPurchasePage.HandleCancelToIAP;
			newDialog.data = 0;
			TDDialogQueue.addDialog(newDialog);
		}
	}
	
	/// <summary>
	/// Clears unused boosts, grants XP equal to the run's mob count, resets the game vars and stops
	/// recording. It returns true only when the hero levelled up and the dialog was queued, and
	/// callers then play the unlock sound.
	/// </summary>
	private bool LeaveGamePage()
	{
		//cleanup boosts
		if (TDGame.GetBoostsLeft("boost_swiftness") > 0) TDGame.SetBoostsLeft("boost_swiftness", 0);
		if (TDGame.GetBoostsLeft("boost_vitality") > 0) TDGame.SetBoostsLeft("boost_vitality", 0);
		if (TDGame.GetBoostsLeft("boost_attack") > 0) TDGame.SetBoostsLeft("boost_attack", 0);
		if (TDGame.GetBoostsLeft("boost_shield") > 0) TDGame.SetBoostsLeft("boost_shield", 0);
		
		TDGame.AddXPForHero(_mainChar.typeId, TDGame.mobs);
		
		TDGame.instance.ResetGameVars();
		NBReplayManager.StopRecording();

		//Check for a leveled up character
		if (TDGame.LevelForHero(_mainChar.typeId) > heroLvlOnStart)
		{
			//show the lvl up image
			TDCharacter ch = _mainChar;

			TDDialog newDialog = new TDDialog("Congratulations!\n" + ch.name + " has reached level " + TDGame.LevelForHero (ch.typeId) + "!", "OK", false);
			newDialog.ButtonWithIndex(0).y = -88;
			
			TDCharacter ch2 = new TDCharacter(TDCharacterType.Hero, ch.typeId);
			ch2.facing = TDCharacterDir.Down;
			ch2.Animate();
			ch2.SetPosition(0,75);
			newDialog.AddChild(ch2);
			
			// Shows the three level perks as rows 28 pixels apart (y 10, -18, -46), using the
			// "_off" art for levels not yet reached.
			int lvl = TDGame.LevelForHero(ch.typeId);
			FSprite lvl1 = new FSprite("lvlinfo_1" + (lvl >= 1 ? string.Empty : "_off"));
			lvl1.SetPosition(0,10);
			newDialog.AddChild(lvl1);
			
			FLabel lblLvl1 = new FLabel ("TDGameFont", ch.lvl1Info);
			lblLvl1.anchorX = 0;
			lblLvl1.SetPosition(-48,lvl1.y-4);
			newDialog.AddChild(lblLvl1);
			
			FSprite lvl2 = new FSprite("lvlinfo_2" + (lvl >= 2 ? string.Empty : "_off"));
			lvl2.SetPosition(0,lvl1.y-28);
			newDialog.AddChild(lvl2);
			
			FLabel lblLvl2 = new FLabel ("TDGameFont", ch.lvl2Info);
			lblLvl2.anchorX = 0;
			lblLvl2.SetPosition(-48,lvl2.y-4);
			newDialog.AddChild(lblLvl2);
			
			FSprite lvl3 = new FSprite("lvlinfo_3" + (lvl >= 3 ? string.Empty : "_off"));
			lvl3.SetPosition(0,lvl2.y-28);
			newDialog.AddChild(lvl3);
			
			FLabel lblLvl3 = new FLabel ("TDGameFont", ch.lvl3Info);
			lblLvl3.anchorX = 0;
			lblLvl3.SetPosition(-48,lvl3.y-4);
			newDialog.AddChild(lblLvl3);
			
			TDDialogQueue.addDialog(newDialog);
			return true;
		}
		
		return false;
	}

	private void HandleContinueButton(TDButton button)
	{
		bool unlocked = LeaveGamePage();
		
		Dictionary<string, object> dict = new Dictionary<string, object>();
		// Guild runs return to the arena page, others to party selection.
		TDGame.instance.GoToPage(guildMode ? TDPageType.ArenaPage : TDPageType.PartySelect, dict);
		
		if (unlocked) NBSoundManager.PlaySound("hero_unlock", 2);
		NBSoundManager.PlayMusic("title");
		
		TDGame.showAd(null);
	}
	
	private void HandleShopButton(TDButton button)
	{
		bool unlocked = LeaveGamePage();
		TDGame.instance.GoToPage(TDPageType.ShopPage, null);
		if (unlocked) NBSoundManager.PlaySound("hero_unlock", 2);
		NBSoundManager.PlayMusic("title");
		
		TDGame.showAd(null);
	}
	
	/// <summary>
	/// Reuses the cached icon and resets its alpha, because HandleUpdate fades it during a timer's
	/// last 3 seconds. DoLayout then recentres the icon row.
	/// </summary>
	private void AddActivePowerupIcon(string element)
	{	
		FSprite icon = null;
		if (_activePupIcons.ContainsKey(element))
			icon = _activePupIcons[element];
		
		if (icon == null)
		{
			icon = new FSprite (element);
			_activePupIcons[element] = icon;
		}
		
		icon.alpha = 1;
		
		_activePups.AddChild(icon);
		
		DoLayout();
	}

	/// <summary>
	/// Uses the lead hero's held powerup, then clears it. The button argument is not read, so the
	/// Space key path passes null.
	/// </summary>
	private void HandlePowerupButton(TDButton button)
	{		
		if (_mainChar.powerup == TDLootType.None)
			return;
		
		if (_mainChar.powerup == TDLootType.PupChest)
			SpawnChestGems();
		else if (_mainChar.powerup == TDLootType.PupFreeze)
		{
			for(int i = 0; i < _enemies.Count; i++)
			{
				TDCharacter mob = _enemies[i];
				if (mob.isAlive())
				{
					// Only pack leaders and single mobs are slowed, for 4 + blizzard level
					// seconds.
					if (mob.leader == mob)
						mob.SetAffect(TDAffectType.Slow, "hero14_h1", 4 + TDGame.GetUpgradeLevel("powerup_blizzard"));
				}
			}
		}
		else if (_mainChar.powerup == TDLootType.PupMagnet)
		{			
			// Lasts 5 + 3 * level seconds, so 11 s at level 2; HandleUpdate counts it down.
			coinMagnetTime = 5 + 3 * TDGame.GetUpgradeLevel("powerup_magnet");
			AddActivePowerupIcon ("powerup_magnet");
		}
		else if (_mainChar.powerup == TDLootType.PupAttack)
		{
			attackSpeedTime = 5 + 3 * TDGame.GetUpgradeLevel("powerup_attack");
			AddActivePowerupIcon("powerup_attack");
		}
		else if (_mainChar.powerup == TDLootType.PupShield)
			_mainChar.SetShield();
		else if (_mainChar.powerup == TDLootType.PupBomb)
			SpawnExplosion(_mainChar);
		else if (_mainChar.powerup == TDLootType.PupHealth)
		{
			// Heals 20 per upgrade level, applied as negative damage to the lead hero and every
			// follower down the prev chain; at level 0 it heals nothing.
			float amt = 20 * TDGame.GetUpgradeLevel("powerup_health");
			for (TDCharacter hero = _mainChar; hero != null; hero = hero.prev)
               hero.ApplyDamage(-amt );
		}
		
		_mainChar.powerup = TDLootType.None;
		SetPowerupButtonIcon(null);
	}
	
	/// <summary>
	/// Registers the per-frame update, the touch target and the layout callbacks;
	/// HandleRemovedFromStage removes each one.
	/// </summary>
	public override void HandleAddedToStage()
	{		
		Futile.touchManager.AddSingleTouchTarget(this);
		Futile.instance.SignalUpdate += HandleUpdate;
		Futile.screen.SignalOrientationChange += DoLayout;
		Futile.screen.SignalResize += HandleResize;
		
		base.HandleAddedToStage();
	}
	
	/// <summary>
	/// Undoes everything that play set globally (pause flag, sleep timeout, time scale, camera
	/// follow, GUI stage) and completes any tween chains so none keeps animating removed nodes.
	/// </summary>
	public override void HandleRemovedFromStage()
	{
		paused = false;
		Screen.sleepTimeout = SleepTimeout.SystemSetting;
		
		Futile.touchManager.RemoveSingleTouchTarget(this);
		Futile.instance.SignalUpdate -= HandleUpdate;
		Futile.screen.SignalOrientationChange -= DoLayout;
		Futile.screen.SignalResize -= HandleResize;

		Futile.RemoveStage(_guiStage);
		
		Futile.stage.Unfollow(_map.cameraNode, true);
		
		instance = null;
		
		UnityEngine.Time.timeScale = 1;
		
		if (scoreChain != null)
			scoreChain.complete();
		if (gemsChain != null)
			gemsChain.complete();
		if (partyChain != null)
			partyChain.complete();
		if (chainProg != null)
			chainProg.complete();
		if (chainBadge != null)
			chainBadge.complete();
		if (chainLbl != null)
			chainLbl.complete();
		if (chainOver != null)
			chainOver.complete();
		if (chain != null)
			chain.complete();
		
		base.HandleRemovedFromStage();
	}
	
	private void ScoreSubmitResult(bool result)
	{
		TDGame.Log("Submitted score:" + result);
	}
	
	/// <summary>
	/// Slides the unlock popup up from below the screen to y 10 over 0.5 s and fades out the
	/// in-game HUD.
	/// </summary>
	private void UnlockHero()
	{
		NBSoundManager.PlaySound("hero_unlock");
		
		float delay = 0f;
		_guiStage.AddChild(_unlockCont);
		_unlockCont.y = -Futile.screen.halfHeight - _unlockBg.height/2;
		Go.to(_unlockCont, 0.5f, new TweenConfig().floatProp("y", 10f).setEaseType(EaseType.BackOut));
		FadeOutUI(delay);
	}
	
	/// <summary>
	/// Ends the run. It clears boosts, records the hero's best score, fills and animates the
	/// game-over panel, adds share buttons where available, sends analytics and saves.
	/// </summary>
	private void GameOver()
	{	
		_gameOver = true;
		NBSoundManager.StopMusic();
		NBSoundManager.PlaySound("game_over");
		
		PlayerPrefs.DeleteKey("progress");
		
		//cleanup boosts
		if (TDGame.GetBoostsLeft("boost_swiftness") > 0) TDGame.SetBoostsLeft("boost_swiftness", 0);
		if (TDGame.GetBoostsLeft("boost_vitality") > 0) TDGame.SetBoostsLeft("boost_vitality", 0);
		if (TDGame.GetBoostsLeft("boost_attack") > 0) TDGame.SetBoostsLeft("boost_attack", 0);
		if (TDGame.GetBoostsLeft("boost_shield") > 0) TDGame.SetBoostsLeft("boost_shield", 0);
		
		// The old best is read before heroScores is updated, so the NEW RECORD check below
		// compares against the previous best.
		int oldScore = guildMode ? _eventClient.eventHighScore : TDGame.BestHeroScore();
		if (!guildMode && TDGame.mobs > TDGame.heroScores[_mainChar.typeId-1])
			TDGame.heroScores[_mainChar.typeId-1] = TDGame.mobs;
		
		if (NBShareManager.shareAvailable())
		{
			_shareButton = new TDButton ("button_sharescore");
			// Share buttons start just above the top edge and slide down into view after 1 s.
			_shareButton.y = Futile.screen.halfHeight + _shareButton.height/2;
			_shareButton.x = Futile.screen.halfWidth - _shareButton.width/2;
			_shareButton.data = "I just scored " + _scoreLbl.GetScore().ToString() + " in" + 
								(guildMode ? " the" : string.Empty) +
								" Nimble Quest" + (guildMode ? " arena" : string.Empty) + "!!!"; 
			_shareButton.SignalRelease += this.HandleShareButton;
			_guiStage.AddChild(_shareButton);
			
			Go.to(_shareButton, 0.5f, new TweenConfig().setDelay(1).floatProp("y", Futile.screen.halfHeight - _shareButton.height/2));
		}
		
		if (NBReplayManager.IsRecordingEnabled())
		{
			_shareReplayButton = new TDButton ("button_sharevideo");
			_shareReplayButton.y = Futile.screen.halfHeight + _shareReplayButton.height/2;
			_shareReplayButton.x = -Futile.screen.halfWidth + _shareReplayButton.width/2;
			_shareReplayButton.SignalRelease += this.HandleShareReplayButton;
			_guiStage.AddChild(_shareReplayButton);
			
			Go.to(_shareReplayButton, 0.5f, new TweenConfig().setDelay(1).floatProp("y", Futile.screen.halfHeight - _shareReplayButton.height/2));
			
			NBReplayManager.HidePreview();
		}
		
		_overScoreLbl.SetScore(_scoreLbl.GetScore());
		if (guildMode)
			_overGemText.RemoveFromContainer();
		_overGemLbl.SetScore(_gemLbl.GetScore());
		if (!guildMode && _gemLbl.GetScore() > TDGame.bestRunGems)
		{
			_overGemText.text = "NEW RECORD!";
			_overGemText.color = new Color(0, 1, 0, 1);
			Tween c1_ = new Tween(_overGemText, 0.5f, new TweenConfig().floatProp("alpha", 0.25f));
			Tween c1_1 = new Tween(_overGemText, 0.5f, new TweenConfig().floatProp("alpha", 1));
			chainOver = new TweenChain();
			chainOver.setIterations(-1);
			chainOver.append(c1_).append(c1_1);
			chainOver.play();
			TDGame.bestRunGems = _gemLbl.GetScore();
		}
		else
		{
			_overGemText.text = "Best: " + TDGame.bestRunGems;
			_overGemText.color = new Color(237/255.0f, 1, 158/255.0f, 1);
		}
		
		if (_scoreLbl.GetScore() > oldScore)
		{
			_overScoreText.text = "NEW RECORD!";
			_overScoreText.color = new Color(0, 1, 0, 1);
			Tween c1 = new Tween(_overScoreText, 0.5f, new TweenConfig().floatProp("alpha", 0.25f));
			Tween c11 = new Tween(_overScoreText, 0.5f, new TweenConfig().floatProp("alpha", 1));
			chain = new TweenChain();
			chain.setIterations(-1);
			chain.append(c1).append(c11);
			chain.play();
		}
		else
		{
			_overScoreText.text = "Best: " + oldScore;
			_overScoreText.color = new Color(251/255.0f, 162/255.0f, 128/255.0f, 1);// red
		}
		
		if (guildMode)
		{	
			if (TDGame.AreMobsValid())
				_eventClient.submitScore(TDGame.mobs);
			else
				TDDialogQueue.addDialog(new TDDialog("There was a problem submitting your Arena score :(", "Continue", false));
			
			deathMessage = "fought valiantly for your guild!";
		}
		
		string msg = _mainChar.name + " " + deathMessage;
		string finalOverText = string.Empty;
		_overText.text = finalOverText;
		// Wraps the message word by word: each word is appended, the label's text is measured, and
		// if it exceeds 90% of the panel width the word moves to a new line. For example, with a
		// panel 200 wide the limit is 180.
		string[] words = msg.Split(' ');
		float width = _overBg.width * 0.9f;
		for (int i = 0; i < words.Length; i++)
		{
			string word = words[i];
			_overText.text = finalOverText + " " + word;
			TDGame.Log ("new text:" + _overText.text);
			TDGame.Log ("new text width:" + _overText.textRect);
			_overText.CreateTextQuads();
			if (_overText.textRect.width > width)
			{
				_overText.text = finalOverText + "\n" + word;
				finalOverText = finalOverText + "\n" + word;
			}
			else
			{
				finalOverText = finalOverText + " " + word;
			}
		}
		
		// When the player can afford shop unlocks, the shop button pulses and gets a badge with
		// the count.
		int numUnlocks = TDShopPage.AffordableUnlockableItems();
		if (numUnlocks > 0)
		{
			_shopBtn.sprite.element = Futile.atlasManager.GetElementWithName ("button_endgame_shop_pulse");
			
			if (numUnlocks > 0)
			{
				FSprite badge = new FSprite("shopbadge");
				FLabel lbl = new FLabel("TDGameFont", numUnlocks.ToString());
				_shopBtn.AddChild(badge);
				_shopBtn.AddChild(lbl);

				badge.SetPosition (10, 25);
				lbl.SetPosition (badge.x-1, badge.y-1);
				
				Tween c1_ = new Tween(badge, 0.5f, new TweenConfig().floatProp("scale", 1.25f));
				Tween c1_1 = new Tween(badge, 0.5f, new TweenConfig().floatProp("scale", 1f));
				chainBadge = new TweenChain();
				chainBadge.setIterations(-1);
				chainBadge.append(c1_).append(c1_1);
				chainBadge.play();

				Tween c2_ = new Tween(lbl, 0.5f, new TweenConfig().floatProp("scale", 1.25f));
				Tween c2_1 = new Tween(lbl, 0.5f, new TweenConfig().floatProp("scale", 1f));
				chainLbl = new TweenChain();
				chainLbl.setIterations(-1);
				chainLbl.append(c2_).append(c2_1);
				chainLbl.play();
			}
		}
		else
		{
			_shopBtn.sprite.element = Futile.atlasManager.GetElementWithName ("button_endgame_shop");
		}
		
		// The panel waits 0.8 s, then springs up from below the screen to y 12; the HUD fades out
		// on the same delay.
		float delay2 = 0.8f;
		_guiStage.AddChild(_overCont);
		_overCont.y = -Futile.screen.halfHeight - _overBg.height/2;
		Go.to(_overCont, 0.5f, new TweenConfig().setDelay(delay2).floatProp("y", 12f).setEaseType(EaseType.BackOut));
		
		FadeOutUI(delay2);

		// Crystal total shown on the game-over screen; HandleUpdate keeps it current and centred.
		pLbl = new TDCrystalLabel(TDGame.crystals);
		pLbl.alpha = 0;
		pLbl.y = Futile.screen.halfHeight - 4;
		pLbl.x = -pLbl.width/2;
		_guiStage.AddChild(pLbl);
		Go.to(pLbl, 0.5f, new TweenConfig().setDelay(delay2).floatProp("alpha", 1f));

		
		//send flurry info
		Dictionary<string, string> dict = new Dictionary<string, string>();
		dict["score"] = _scoreLbl.GetScore().ToString();
		dict["gems"] = _gemLbl.GetScore().ToString();
		TDGame.flurryLogEventWithParameters("Game_Played", dict, false);
		//end flurry info
		
		TDGame.instance.SaveGameData();
	}
	
	/// <summary>
	/// Fades out the HUD over 0.5 s after the given delay. The progress fill is hidden at once
	/// because its blink chain would otherwise keep changing its alpha.
	/// </summary>
	protected void FadeOutUI(float delay)
	{
		Go.to(_scoreLbl, 0.5f, new TweenConfig().setDelay(delay).floatProp("alpha", 0f));
		Go.to(_gemLbl, 0.5f, new TweenConfig().setDelay(delay).floatProp("alpha", 0f));
		Go.to(_partyLbl, 0.5f, new TweenConfig().setDelay(delay).floatProp("alpha", 0f));
		Go.to(_pauseBtn, 0.5f, new TweenConfig().setDelay(delay).floatProp("alpha", 0f));
		Go.to(_roomProgBg, 0.5f, new TweenConfig().setDelay(delay).floatProp("alpha", 0f));
		_roomProgBar.isVisible = false;
		Go.to(_scoreMarker, 0.5f, new TweenConfig().setDelay(delay).floatProp("alpha", 0f));
		foreach (FSprite s in _activeBoosts)
		{
			Go.to(s, 0.5f, new TweenConfig().setDelay(delay).floatProp("alpha", 0f));
		}
		for (int i = 0; i < _activePups.GetChildCount(); i++)
		{
			Go.to(_activePups.GetChildAt(i), 0.5f, new TweenConfig().setDelay(delay).floatProp("alpha", 0f));
		}
	}

	/// <summary>
	/// Per-frame driver. The order matters: tutorial tips and game-over menu input come first, then
	/// pause toggling, and everything after that returns early while paused.
	/// </summary>
	protected void HandleUpdate()
	{
		if (pLbl != null)
		{
			pLbl.SetScore(TDGame.crystals);
			pLbl.x = -pLbl.width/2;
		}
		
		timeSinceUpdate += Time.deltaTime;
		timeSinceUpdate = 0;
		
		// After the one-second grace period, the matching direction key dismisses a tip and turns
		// the lead hero that way; a tip with no direction accepts any key.
		if (TDGame.tutorial && paused && Time.time - lastTipStartTime >= 1) 
		{
			if (NBUtils.upSelected() && tipSwipe == TDCharacterDir.Up)
			{
				ClearTip();
				_mainChar.facing = TDCharacterDir.Up;
				return;
			}
			if (NBUtils.rightSelected() && tipSwipe == TDCharacterDir.Right)
			{
				ClearTip();
				_mainChar.facing = TDCharacterDir.Right;
				return;
			}
			if (NBUtils.downSelected() && tipSwipe == TDCharacterDir.Down)
			{
				ClearTip();
				_mainChar.facing = TDCharacterDir.Down;
				return;
			}
			if (NBUtils.leftSelected() && tipSwipe == TDCharacterDir.Left)
			{
				ClearTip();
				_mainChar.facing = TDCharacterDir.Left;
				return;
			}
			
			if(Input.anyKey && tipSwipe == TDCharacterDir.None)
			{
				ClearTip();
				return;
			}
		}
		
		//game over buttons
		if (_gameOver && _overCont.container != null && Go.tweensWithTarget(_overCont).Count == 0)
		{
			if(NBUtils.selectSelected())
			{
				// Before any arrow key is pressed, select means Continue.
				if (_acceptKeyboardDefaults)
					HandleContinueButton(_continueBtn);
				else if (_btnIdx == _buttons.IndexOf(_continueBtn))
					HandleContinueButton(_continueBtn);
				else if (_btnIdx == _buttons.IndexOf(_shopBtn))
					HandleShopButton(_shopBtn);
				else if (_btnIdx == _buttons.IndexOf(_saveButton))
					HandleRetryButton(_saveButton);
				else if (_btnIdx == _buttons.IndexOf(_getTokensButton))
					HandleGetTokensButton(_getTokensButton);
				else
					HandleContinueButton(_continueBtn);
				return;
			}
			else if (NBUtils.rightSelected())
			{
				_acceptKeyboardDefaults = false;
				foreach(TDButton btn in _buttons)
					btn.sprite.alpha = 0.5f;
				// Arrows wrap around the button list: right from index 3 goes to 0, left from 0
				// goes to 3, and only the selected button is fully opaque.
				if (_btnIdx + 1 >= _buttons.Count)
					_btnIdx = 0;
				else
					_btnIdx += 1;
				_buttons[_btnIdx].sprite.alpha = 1;
			}
			else if (NBUtils.leftSelected())
			{
				_acceptKeyboardDefaults = false;
				foreach(TDButton btn in _buttons)
					btn.sprite.alpha = 0.5f;
				if (_btnIdx - 1 < 0)
					_btnIdx = _buttons.Count - 1;
				else
					_btnIdx -= 1;
				_buttons[_btnIdx].sprite.alpha = 1;
			}
			else if (NBUtils.upSelected() || NBUtils.downSelected())
			{
				_acceptKeyboardDefaults = false;
				// Up and down jump between the top row (continue or shop) and the retry button.
				if (_btnIdx == _buttons.IndexOf(_continueBtn) || _btnIdx == _buttons.IndexOf(_shopBtn))
					_btnIdx = _buttons.IndexOf(_saveButton);
				else
					_btnIdx = _buttons.IndexOf(_continueBtn);
				foreach(TDButton btn in _buttons)
					btn.sprite.alpha = 0.5f;
				_buttons[_btnIdx].sprite.alpha = 1;		
			}
		}
		
		if (!TDGame.tutorial)
			if (NBUtils.selectSelected() || NBUtils.backSelected())
			{
				// After a game over with an unlock popup, select or back confirms the popup once
				// it has stopped moving; otherwise it toggles pause, which does nothing after a
				// game over.
				if (_gameOver && _unlockCont != null)
				{
					if (Go.tweensWithTarget(_unlockCont).Count == 0)
						HandleUnlockContinueButton(_unlockButton);
				}
				else
				{
					HandlePauseButton(_pauseBtn);
				}
				return;
			}
			
		if (paused)
			return;
		
		if (_roomLbl != null) { _roomLbl.RemoveFromContainer(); _roomLbl = null; }
		
		if (enemySlowTime > 0)
		{
			enemySlowTime -= Time.deltaTime;
			if (enemySlowTime < 0)
				enemySlowTime = 0f;
		}

		if (coinMagnetTime > 0 && !_gameOver)
		{
			coinMagnetTime -= Time.deltaTime;
			// The icon fades over the last 3 seconds: at 1.5 s left its alpha is 0.5.
			if (coinMagnetTime < 3 && _activePupIcons.ContainsKey("powerup_magnet"))
				_activePupIcons["powerup_magnet"].alpha = coinMagnetTime/3f;
			if (coinMagnetTime < 0)
			{
				coinMagnetTime = 0;// in theory, the collection functionality will look at the time and do the right thing
				if (_activePupIcons.ContainsKey("powerup_magnet"))
					_activePupIcons["powerup_magnet"].RemoveFromContainer();
				DoLayout();
			}
		}
		
		if (attackSpeedTime > 0 && !_gameOver)
		{
			attackSpeedTime -= Time.deltaTime;
			if (attackSpeedTime < 3 && _activePupIcons.ContainsKey("powerup_attack"))
				_activePupIcons["powerup_attack"].alpha = attackSpeedTime/3f;
			if (attackSpeedTime < 0)
			{
				attackSpeedTime = 0;
				if (_activePupIcons.ContainsKey("powerup_attack"))
					_activePupIcons["powerup_attack"].RemoveFromContainer();
				DoLayout();
			}
		}
		
		if (! _mainChar.isAlive() && !_gameOver) {
			GameOver();
		}
		else if (RoomCleared() && !guildMode) {			
			// Tutorial rooms are finished through ClearTip instead. A normal clear bumps the room
			// level, then either shows the hero unlock or goes to the result page.
			if (!TDGame.tutorial && !paused && !startedInTutorialMode && !_gameOver)
			{
				_gameOver = true;
				TDGame.roomLevel++;
				
				if (_unlockCont != null)
				{
					// The room level before the increment, used as the unlock's stage number.
					int curRoomLevel = TDGame.roomLevel - 1;
					
					TDGame.unlockedChars[_unlockChar.typeId] = true;
					TDGame.unlockedCharList.Add (_unlockChar.typeId);
					TDGame.party.Add(_unlockChar.typeId);
					TDGame.instance.SaveGameData();
					TDGame.lastCharIndex = (curRoomLevel + 2) % TDGame.numHeroes;
					
					Dictionary<string, string> dict = new Dictionary<string, string>();
					dict["lvl"] = curRoomLevel.ToString();
					TDGame.flurryLogEventWithParameters("Hero_Unlocked", dict, false);
					
					if (NBShareManager.shareAvailable())
					{
						_shareButton = new TDButton ("button_share");
						_shareButton.y = Futile.screen.halfHeight + _shareButton.height/2;
						_shareButton.x = Futile.screen.halfWidth - _shareButton.width/2;
						_shareButton.data = "I just unlocked " + _unlockChar.name + " in Nimble Quest!!!"; 
						_shareButton.SignalRelease += this.HandleShareButton;
						_guiStage.AddChild(_shareButton);
						
						Go.to(_shareButton, 0.5f, new TweenConfig().setDelay(1).floatProp("y", Futile.screen.halfHeight - _shareButton.height/2));
					}
					
					UnlockHero();
				}
				else
				{
					TDGame.instance.GoToPage(TDPageType.ResultPage, new Dictionary<string, object>());

				}
			}
		}

		//NOTE: TDCharacter for hero handles input and is affected by input in a way other mobs/heroes aren't
		if (!TDGame.tutorial && !paused && !_gameOver && _mainChar != null && _mainChar.facing != TDCharacterDir.None && _map.TestCollisions (_mainChar.collisionRect) == null)
		{
			if (NBUtils.upSelected() || NBUtils.mfiUp())
			{
				_mainChar.facing = TDCharacterDir.Up;
			}
			else if (NBUtils.rightSelected() || NBUtils.mfiRight())
			{
				_mainChar.facing = TDCharacterDir.Right;
			}
			else if (NBUtils.downSelected() || NBUtils.mfiDown())
			{
				_mainChar.facing = TDCharacterDir.Down;
			}
			else if (NBUtils.leftSelected() || NBUtils.mfiLeft())
			{
				_mainChar.facing = TDCharacterDir.Left;
			}
			
			if (Input.GetKeyDown(KeyCode.Space))
				HandlePowerupButton(null);
		}
			
		//update the mobs
		int mobCnt = 0;
		// Dead mobs are counted. In guild mode they are also removed (with i stepped back so the
		// next one is not skipped), so there the count covers only this frame's deaths.
		for (int i = 0; i < _enemies.Count; i++)
		{
			TDCharacter mob = _enemies[i];
			if (!mob.isAlive())
			{
				mobCnt++;
				if (guildMode)
				{
					_enemies.RemoveAt(i);
					--i;
				}
				continue;
			}
			
			_map.MoveCharacter(mob);
			mob.Animate();
			
			if (mob.CanAttack())
			{
				TDBullet bullet = mob.TestAttack(_heroes, _enemies);
				if (bullet != null) 
				{
					_map.AddBullet(bullet);
				}
			}
		}
		
		_mobsKilled = mobCnt;
		int heroCnt = 0;
		for (int i = 0; i < _heroes.Count; i++)
		{
			TDCharacter hero = _heroes[i];
			if (hero.isAlive())
				heroCnt++;
			
			if (!_gameOver)
			{
				_map.MoveCharacter(hero);
				hero.Animate();
			}
			
			// Character collisions stop once every mob is dead, so heroes cannot die to enemy or
			// hero contact after a clear.
			if (_mobsKilled != _totalMobs)
				hero.TestCharacterCollision(_enemies, _heroes);
			
			// Only the chain's leader picks up loot.
			if (hero.leader == hero)
				hero.TestLootCollision(_map.lootContainer);
			
			if (hero.CanAttack())
			{
				TDBullet bullet = hero.TestAttack(_enemies, _heroes);
				if (bullet != null) 
				{
					_map.AddBullet(bullet);
				}
			}
		}

		_map.UpdateLoot ();
		_map.UpdateBullets(_heroes,_enemies);
		_map.UpdateBoxes();
		
		//update labels
		int oldVal = _scoreLbl.GetScore();
		_scoreLbl.SetScore(TDGame.mobs);
		if (TDGame.mobs != oldVal)
			scoreChain.restart();
		_scoreLbl.x = Futile.screen.halfWidth - _scoreLbl.width - _scoreLbl.height/8;
		
		//NOTE: this is reverse b/c Wipe is by pct remaining vs gone
		if (_mobsKilled < _totalMobs)
			_roomProgBar.wipeLeftAmount = (float)_mobsKilled / (float)_totalMobs;
		
		if (_totalMobs == _mobsKilled && !_gameOver)
		{
			chainProg.pause();
			_roomProgBar.alpha = 1;
		}
		else if (_totalMobs - _mobsKilled <= 3)
		{
			chainProg.play();
		}
		
		int oldVal2 = _gemLbl.GetScore();
		_gemLbl.SetScore(TDGame.runGems);
		if (TDGame.runGems != oldVal2)
			gemsChain.restart();
		_gemLbl.x = Futile.screen.halfWidth - _gemLbl.width - _scoreLbl.height/8;
		
		int oldVal3 = _partyLbl.GetCount();
		_partyLbl.SetCount(heroCnt);
		// The party counter pulses on a change only while the lead hero lives, so the final death
		// does not pulse it.
		if ( heroCnt != oldVal3 && _mainChar.isAlive())
			partyChain.restart();
		_partyLbl.x = -Futile.screen.halfWidth + _scoreLbl.height/8;
				
		//spawn more mobs, if applicable
		_timeTillNextSpawn -= Time.deltaTime;
		if (_timeTillNextSpawn <= 0) {
			if (guildMode)
				SpawnQuestMob();
			else
				SpawnCachedMob();
		}
	}

	#region FTouchableInterface Members
	
	private Vector2 _dragStart;
	private int _movesInDrag;
	/// <summary>
	/// Minimum finger travel, in screen units, for a move to count as a swipe.
	/// </summary>
	private float _dragThreshold = TDCharacter.charSpacing/2;
	
	/// <summary>
	/// Returns true to claim the touch and records where the swipe starts.
	/// </summary>
	public bool HandleSingleTouchBegan (FTouch touch)
	{

		TDGame.Log("SingleTouchBegan");
		
		_dragStart = touch.position;
		_movesInDrag = 0;
		return true;
	}
	
	/// <summary>
	/// Delta is start minus current, so a negative deltaX means the finger moved right, and a
	/// negative deltaY means it moved up, because stage y grows upward.
	/// </summary>
	public void HandleSingleTouchMoved (FTouch touch)
	{
		float deltaX = _dragStart.x - touch.position.x;
		float deltaY = _dragStart.y - touch.position.y;
		
		TDGame.Log("SingleTouchMoved: " + deltaX + ", " + deltaY);
		
		if (TDGame.tutorial && paused && Time.time - lastTipStartTime >= 1) 
		{
			TDCharacterDir swipe = TDCharacterDir.None;
			// Tip swipes test horizontal travel first, so a diagonal past the threshold counts as
			// left or right.
			if (Math.Abs(deltaX) > _dragThreshold)
				swipe = deltaX < 0 ? TDCharacterDir.Right : TDCharacterDir.Left;
			else if (Math.Abs(deltaY) > _dragThreshold)
				swipe = deltaY < 0 ? TDCharacterDir.Up : TDCharacterDir.Down;
			
			if (swipe == tipSwipe)
			{
				ClearTip();
				_mainChar.facing = swipe;
			}
			else if (tipSwipe == TDCharacterDir.None)
			{
				ClearTip();
			}
		}
		else if (_movesInDrag == 0 && !TDGame.tutorial && !paused &&
			_map.TestCollisions(_mainChar.collisionRect) == null &&
			Time.time > holdInputUntil &&
			_mainChar.curAffect != TDAffectType.Stun)
		{
			if (Math.Abs(deltaX) > _dragThreshold && 
				(_mainChar.facing == TDCharacterDir.Up || _mainChar.facing == TDCharacterDir.Down))
			{
				_mainChar.facing = deltaX < 0 ? TDCharacterDir.Right : TDCharacterDir.Left;
				// Resetting the start point measures any further travel from the turn.
				_dragStart = touch.position;
				_movesInDrag++;
			}
			else if (Math.Abs(deltaY) > _dragThreshold &&
				(_mainChar.facing == TDCharacterDir.Left || _mainChar.facing == TDCharacterDir.Right))
			{
				_mainChar.facing = deltaY < 0 ? TDCharacterDir.Up : TDCharacterDir.Down;
				_dragStart = touch.position;
				_movesInDrag++;
			}
		}
	}
	
	public void HandleSingleTouchEnded (FTouch touch)
	{
		return;
	}
	
	public void HandleSingleTouchCanceled (FTouch touch)
	{
		return;
	}
	
	#endregion
	
	#region Boilerplate vars
	
	private FContainer _overCont;
	private FSprite _overBg, _overCharFrame, _overChar;
	private TDScoreLabel _overScoreLbl;
	private TDGemLabel _overGemLbl;
	private FLabel _overText, _overGemText, _overScoreText;
	private TDButton _continueBtn;
	private TDButton _shopBtn;
	private TDButton _saveButton;
	private TDButton _shareButton, _shareReplayButton, _getTokensButton;
	
	private FContainer _unlockCont;
	private FSprite _unlockBg;
	private TDCharacter _unlockChar;
	private TDButton _unlockButton;
	
	private TweenChain chain, chainOver, chainProg, chainBadge, chainLbl;
	/// <summary>
	/// Keyboard navigation order of the game-over buttons, filled in Start.
	/// </summary>
	private List<TDButton> _buttons = new List<TDButton>();
	/// <summary>
	/// True until an arrow key is used on the game-over panel; while true, select picks Continue.
	/// </summary>
	private bool _acceptKeyboardDefaults = true;
	/// <summary>
	/// Index into _buttons of the button selected by keyboard.
	/// </summary>
	private int _btnIdx;
	
	private FStage _guiStage;
	private FContainer _roomLbl;
	public TDButton _powerupBtn;
	private TDButton _pauseBtn;
	private FSprite _roomProgBg, _scoreMarker;
	private FWipeSprite _roomProgBar;
	
	private FContainer _activePups, _pausedText;
	private TDScoreLabel _scoreLbl;
	private TDGemLabel _gemLbl;
	private TDPartyLabel _partyLbl;
	private TDCrystalLabel pLbl;
	
	private TDEventClient _eventClient;
	
	private Tween scaleScoreUp,scaleScoreDown, scaleGemsUp, scaleGemsDown, scalePartyUp, scalePartyDown;
	private TweenChain scoreChain, gemsChain, partyChain;
	#endregion
}
