/*
 * Builds and runs the screen shown between stages: the party on a scrolling strip, score, gem and
 * token counters, a road of stage dots, an optional statue for a hero this stage unlocks, buff
 * buttons, a random tip, and Add Hero and Continue buttons. Start creates every node, saves the
 * run to PlayerPrefs and then calls DoLayout. DoLayout positions everything from the current
 * screen size and runs again on orientation change, on resize and after each purchase.
 * HandleUpdate runs every frame once HandleAddedToStage hooks it up; it animates the page and
 * drives keyboard or gamepad navigation over _buttons through _btnIdx. Purchases go through
 * dialogs whose callbacks spend TDGame.crystals and persist the result, and HandleRemovedFromStage
 * undoes the hookups and stops the looping tweens.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class TDResultPage : TDPage
{

	/// <summary>
	/// Start picks one entry at random, and DoLayout word-wraps it to fit 95% of the screen width.
	/// </summary>
	public static string[] _tips = new string[] {
		"Blue Gems are worth 5 Green Gems.",
		"Red Gems are worth 10 Green Gems! Unlock from the shop.",
		"Stuck? Upgrade Powerups in the shop to kick more butt.",
		"Stuck? Try spending some Tokens on the above Buffs!",
		"Add more Heroes to your Party with the Add Hero button.",
		"Try and target Healers first since they heal other enemies.",
		"Attack enemy Archers when they turn to face away from you.",
		"Try attacking enemy Knights from the rear or sides.",
		"Careful not to step in front of quick enemies!",
		"Upgrading the Chest and Magnet Powerups help you earn more Gems.",
		"Tokens drop randomly from enemies. Purchase in the store!",
		"Progress is saved when you leave the game. Continue your game later!",
		"Unlock new Heroes by beating higher level Stages.",
		"The more Heroes you unlock, the larger your max Party size.",
		"Dying too quickly? Try choosing a different Hero!",
		"Killing the leader of an enemy Party will destroy the entire group!",
		"Collecting Gems will heal your lead Hero.",
		"Upgrade Heroes to higher levels by earning kills or spending Gems.",
		"Upgraded Heroes retain upgrades, even when not in the lead.",
		"Need more Gems or Tokens? You can buy more in the Shop!",
		"Once you beat a stage, you can skip to it using the Fast Forward Buff.",
		"Don't run into your own Party members!",
		"Buffs purchased before any stage will last the entire current game.",
		"Your Party leader Hero gains experience from defeating enemies.",
		"Attacks with splash damage are spread between everyone in the area.",
		"When the Stage progress bar flashes, just a few enemies remain!"
	};
	
	/// <summary>
	/// Returns 1 for every button, so each buff and Fast Forward costs one token; both the dialog
	/// text and BuyBoost read the price from here.
	/// </summary>
	int CostForBoost(TDButton boostBtn)
	{
		return 1;
	}
	
	/// <summary>
	/// Scrolling strip of stage art placed just above the parchment; its element name is used later
	/// to unload the atlas it came from.
	/// </summary>
	FRepeatSprite _background;
	FSprite _parchment;
	FRepeatSprite _parchmentTexture;
	
	TDButton _continueButton;

	/// <summary>
	/// Heroes in party order; DoLayout walks the list backwards, so the last hero is drawn leftmost
	/// and party slot 0 is drawn rightmost.
	/// </summary>
	List<TDCharacter> _heroes;

	TDButton _addHeroButton;

	FContainer _roomLbl;

	/// <summary>
	/// Counts HandleUpdate calls; the label refresh and hero animation run only on even values,
	/// which is every other frame.
	/// </summary>
	int _animFrame;
	
	/// <summary>
	/// Outer corners, pinned to the four corners of the screen.
	/// </summary>
	FSprite _tlCorner;
	FSprite _trCorner;
	FSprite _blCorner;
	FSprite _brCorner;
	
	/// <summary>
	/// Corners along the seam between parchment and background: the two anchored at their bottom
	/// sit above the seam, and the two anchored at their top hang below it.
	/// </summary>
	FSprite _mtlCorner;
	FSprite _mtrCorner;
	FSprite _mblCorner;
	FSprite _mbrCorner;
	
	FSprite _barStretch;
	
	/// <summary>
	/// One dot per stage and one road segment between each neighbouring pair, so _stageLines is one
	/// shorter and DoLayout indexes it by the dot on its left.
	/// </summary>
	List<FSprite> _stageDots = new List<FSprite>();
	List<FSprite> _stageLines = new List<FSprite>();
	/// <summary>
	/// Set only when this stage unlocks a hero the player does not have yet; DoLayout stands it on
	/// curDot.
	/// </summary>
	FSprite statue;
	FSprite curDot;

	/// <summary>
	/// True whenever the page args contain the "guildmode" key, whatever its value. It skips the
	/// progress save, uses the arena art and the event high score, and hides Fast Forward.
	/// </summary>
	bool guildMode;
		
	/// <summary>
	/// The order of _buttons is the navigation order: add hero, continue, share (when shown), fast
	/// forward (when shown), vitality, swiftness, shield, attack.
	/// </summary>
	List<TDButton> _buttons = new List<TDButton>();
	List<TDButton> _boostButtons = new List<TDButton>();
	
	/// <summary>
	/// Index into _buttons of the highlighted button; it starts at 0, and the arrow handlers keep
	/// it inside 0..Count-1.
	/// </summary>
	int _btnIdx;
	
	/// <summary>
	/// Buffs with uses left when Start ran, plus one for each purchase made here; it is read for
	/// log output.
	/// </summary>
	int boostsActive;

	FLabel _boostsTitle;
	string tipstring = string.Empty;
	FLabel _tipLbl;
	TDButton _boostParty;
	TDButton _boostVital;
	TDButton _boostSwift;
	TDButton _boostShield;
	TDButton _boostAttack;
	TDButton _infoButton;
	TDButton _buyStarButton;
	
	/// <summary>
	/// Each frame shows "boostfill_N", where N is the uses left for its buff; DoLayout swaps the
	/// element as the counts change.
	/// </summary>
	FSprite _boostPartyFrame;
	FSprite _boostVitalFrame;
	FSprite _boostSwiftFrame;
	FSprite _boostShieldFrame;
	FSprite _boostAttackFrame;
	
	TDScoreLabel _scoreLbl;
	TDGemLabel _gemLbl;
	TDPartyLabel _partyLbl;
	TDCrystalLabel _pearlLbl;
	TDButton _shareButton;

	FLabel _scoreBestLbl;
	FLabel _gemBestLbl;

	TweenChain chainBadge;
	TweenChain chainChar;
	
	/// <summary>
	/// While true, select always triggers Continue, whatever _btnIdx is; any arrow press clears it.
	/// </summary>
	bool _acceptKeyboardDefaults = true;
	
	public TDResultPage (Dictionary<string, object> args) : base(args)
	{
		TDGame.Log("TDResultPage()");
		// Only the key's presence is tested, so the page that opens this one forwards guild mode
		// by adding the key.
		this.guildMode = args.ContainsKey("guildmode");
	}
		
	/// <summary>
	/// Writes "room:heroIds:runGems:mobs:runRetrys" to the "progress" key. For example, roomLevel 3
	/// with party [4,0,7] gives "3:4,7:..." because slots holding 0 are left out.
	/// </summary>
	private void SaveProgress()
	{
		if(guildMode)
		{
			return;
		}
		
		string heroStr = string.Empty;
		for(int i = 0, lim = TDGame.PartySize(); i < lim; i++)
		{
			if(TDGame.party[i] > 0)
			{
				// The comma goes in only after the first id, so the list has no leading separator.
				heroStr += (heroStr.Length > 0 ? "," : string.Empty) +  TDGame.party[i] ;
			}
		}
		
		string progressStr = TDGame.roomLevel + ":" + heroStr + ":" + TDGame.runGems + ":" + TDGame.mobs  + ":" + TDGame.runRetrys;
		TDGame.Log("Saving game progress: " + progressStr);
		
		PlayerPrefs.SetString("progress", progressStr);
	}
		
	public override void Start ()
	{		
		TDGame.Log("TDResultPage.Start()");
		
		//Everyplay
		TDGame.Log("NBReplayManager.StopRecording()");
		// Recording stops on entry; the share button below is offered only for a finished
		// recording.
		NBReplayManager.StopRecording();
				
		_parchment = new FSprite("parchment_gradient");
		
		this.AddChild(_parchment);
		
		Futile.atlasManager.LoadImage("Atlases/parchment_tile");
		
		_parchmentTexture = new FRepeatSprite("Atlases/parchment_tile", 128, 128);
		// A 128-unit tiled texture drawn at 10% alpha over the parchment gradient.
		_parchmentTexture.alpha = 0.1f;
		this.AddChild(_parchmentTexture);
		
		// The art name uses the zero-based StageNumber, while the stage name label further down
		// uses StageNumber()+1.
		string atlasName = "Atlases/stagescroll_" + (guildMode ? "arena" : (TDGame.StageNumber() + 0).ToString());
		Futile.atlasManager.LoadImage(atlasName);
		
		_background = new FRepeatSprite(atlasName, 128, 128);
		// Height comes from the source image; width and position are left to DoLayout.
		_background.height = _background.element.sourceSize.y;
		this.AddChild(_background);
		
		//add the heroes
		_heroes = new List<TDCharacter>();
		for(int i = 0, lim = TDGame.PartySize(); i < lim; i++)
		{
			// Same > 0 filter as SaveProgress, so the heroes on screen match the ids that get
			// saved.
			if(TDGame.party[i] > 0)
			{
				TDCharacter newHero = new TDCharacter(TDCharacterType.Hero, TDGame.party[i]);
				_heroes.Add(newHero);
				this.AddChild(newHero);
				
				newHero.facing = TDCharacterDir.Right;
				newHero.Animate();
			}
		}
		
		TDGame.Log("TDResultPage.SaveProgress()");
		// Runs on every entry to the page, including the reload that follows Fast Forward, so the
		// saved string follows the new room.
		SaveProgress();
		
		_addHeroButton = new TDButton("button_addhero");
		this._buttons.Add(_addHeroButton);
		_addHeroButton.SignalRelease += HandleAddHeroButton;
		this.AddChild(_addHeroButton);
		
		_continueButton = new TDButton("button_play");
		this._buttons.Add(_continueButton);
		_continueButton.SignalRelease += HandleContinueButton;
		this.AddChild(_continueButton);
		
		_mtlCorner = new FSprite("corner_bottomleft");
		this.AddChild(_mtlCorner);
		_mtrCorner = new FSprite("corner_bottomright");
		this.AddChild(_mtrCorner);
		_mblCorner = new FSprite("corner_topleft");
		this.AddChild(_mblCorner);
		_mbrCorner = new FSprite("corner_topright");
		this.AddChild(_mbrCorner);
		
		_tlCorner = new FSprite("corner_topleft");
		this.AddChild(_tlCorner);
		_trCorner = new FSprite("corner_topright");
		this.AddChild(_trCorner);
		_blCorner = new FSprite("corner_bottomleft");
		this.AddChild(_blCorner);
		_brCorner = new FSprite("corner_bottomright");
		this.AddChild(_brCorner);
				
		_barStretch = new FSprite("bar_stretch");
		this.AddChild(_barStretch);
		
		_scoreLbl = new TDScoreLabel(TDGame.mobs);
		this.AddChild(_scoreLbl);
		
		// The event client is added on demand because guild mode reads its eventHighScore for the
		// "top" label.
		TDEventClient evtclient = ((TDEventClient)Futile.instance.gameObject.GetComponent(typeof(TDEventClient)));
		
		if(evtclient == null)
		{
			Futile.instance.gameObject.AddComponent("TDEventClient");
			evtclient = ((TDEventClient)Futile.instance.gameObject.GetComponent(typeof(TDEventClient)));
		}
						
		_scoreBestLbl = new FLabel("TDGameFont", "top " + (guildMode ? evtclient.eventHighScore : TDGame.BestHeroScore()));
		this.AddChild(_scoreBestLbl);
		
		_gemLbl = new TDGemLabel(TDGame.runGems);
		this.AddChild(_gemLbl);
		
		_pearlLbl = new TDCrystalLabel(TDGame.crystals);
		this.AddChild(_pearlLbl);
						
		_gemBestLbl = new FLabel("TDGameFont", "top " + TDGame.bestRunGems);
		this.AddChild(_gemBestLbl);
						
		_scoreBestLbl.alpha = _gemBestLbl.alpha = 0.5f;
		
		_partyLbl = new TDPartyLabel(_heroes.Count);
		this.AddChild(_partyLbl);
		
		int totalStages = TDGame.numStages;		
		int curStage = TDGame.StageNumber();
		
		// numStages - 1 road segments to join numStages dots.
		for(int i = 0; i < totalStages - 1; i++)
		{
			FSprite line = new FSprite("stage_road");
			_stageLines.Add(line);
			this.AddChild(line);
		}
		
		curDot = null;
		// Example with 5 stages and curStage 2: dots 0 and 1 are completed, 2 is active, 3 is open
		// and 4 is open_last.
		for(int i = 0; i < totalStages; i++)
		{
			string dotName = "stage_completed";
			if(i == curStage)
			{
				dotName = "stage_active";
			}
			
			if(i > curStage)
			{
				dotName = (i == totalStages - 1) ? "stage_open_last" : "stage_open";
			}
			
			FSprite dot = new FSprite(dotName);
			
			if(i == curStage)
			{
				curDot = dot;
				
				Tween animBadge1 = new Tween(dot, 0.5f, new TweenConfig().floatProp("scale", 1.25f) );
				Tween animBadge2 = new Tween(dot, 0.5f, new TweenConfig().floatProp("scale", 1.0f) );
				
				chainBadge = new TweenChain();
				// -1 iterations with PingPong makes the dot pulse between scale 1.25 and 1.0 until
				// HandleRemovedFromStage completes the chain.
				chainBadge.setIterations(-1, LoopType.PingPong);
				
				chainBadge.append(animBadge1)
					.append(animBadge2);

				chainBadge.play();
			}
			
			_stageDots.Add(dot);
			this.AddChild(dot);
		}
		
		// Shown only when roomLevel has an entry in the unlock table and that hero id is not yet
		// in unlockedCharList.
		if(TDGame.heroUnlockedAtStage.ContainsKey(TDGame.roomLevel) && !TDGame.unlockedCharList.Contains(TDGame.heroUnlockedAtStage[TDGame.roomLevel]))
		{
			
			int newHeroId = TDGame.heroUnlockedAtStage[TDGame.roomLevel];
			
			statue = new FSprite("hero"+newHeroId+"_d2");
			this.AddChild(statue);
			
			Tween animBadge1 = new Tween(statue, 0.5f, new TweenConfig().floatProp("scale", 1.25f) );
			Tween animBadge2 = new Tween(statue, 0.5f, new TweenConfig().floatProp("scale", 1.0f) );
			
			chainChar = new TweenChain();
			chainChar.setIterations(-1, LoopType.PingPong);
			
			chainChar.append(animBadge1)
				.append(animBadge2);

			chainChar.play();
		}
		
		_roomLbl = new FContainer();

		FSprite numlabel = new FSprite("stagename_" + (guildMode ? "arena" : (TDGame.StageNumber() + 1).ToString()));

		FSprite prestieglabel = new FSprite("stage_" + TDGame.PrestiegeNumber());

		_roomLbl.AddChild(numlabel);
		_roomLbl.AddChild(prestieglabel);
		
		// Shifts the name left by the prestige width, then puts the prestige label past the name's
		// right edge. Example: widths 100 and 20 give name.x -20 and prestige.x -20 + 50 + 20 =
		// 50.
		numlabel.x -= prestieglabel.width;
		prestieglabel.x = numlabel.x + numlabel.width / 2 + prestieglabel.width;
		
		this.AddChild(_roomLbl);
		
		_shareButton = new TDButton("button_sharevideo");
		_shareButton.anchorX = 0;
		_shareButton.anchorY = 1;
		
		// Provisional position; DoLayout sets both x and y again.
		_shareButton.y = _pearlLbl.y - _pearlLbl.height;
		
		_shareButton.SignalRelease += HandleShareButton;
		
		// The share button is always built and laid out, but it joins the display tree and the
		// navigation list only when recording is enabled and the game-over flag is set.
		if(NBReplayManager.IsRecordingEnabled() && TDGamePage._gameOver)
		{
			this._buttons.Add(_shareButton);
			this.AddChild(_shareButton);
		}
				
		// The integer Random.Range excludes its upper bound, so the index stays in 0..Length-1.
		tipstring = _tips[UnityEngine.Random.Range(0, _tips.Length)];
							
		_tipLbl = new FLabel("TDGameFont", tipstring);
		_tipLbl.alpha = 0.75f;
		this.AddChild(_tipLbl);
		
		_boostsTitle = new FLabel("TDGameFont", "Select Buffs");
		
		this.AddChild(_boostsTitle);
		
		// Each buff below follows the same steps: read its remaining uses by sprite element name,
		// count it if active, note it if empty, and build its fill frame.
		int boostsLeft = 0;
		
		_boostParty = new TDButton("boost_party");
		_boostParty.SignalRelease += HandleBoostButton;
		
		boostsLeft = TDGame.GetBoostsLeft(_boostParty.sprite.element.name);
		
		if(boostsLeft > 0)
		{
			boostsActive++;
		}
		
		_boostPartyFrame = new FSprite("boostfill_" + boostsLeft);
		
		// Fast Forward is offered only outside guild mode and only when the room is at least two
		// below the level the best score reaches. Example: if that level is 6, it shows for
		// roomLevel 4 or lower. When hidden, it still exists so that DoLayout can test its
		// container.
		if(!guildMode && TDGame.roomLevel < TDGame.instance.LevelReachedWithScore(TDGame.BestHeroScore())-1)
		{
			this.AddChild(_boostParty);
			this.AddChild(_boostPartyFrame);
			
			this._buttons.Add(_boostParty);
			
			// Only a visible Fast Forward with no uses left goes into _boostButtons.
			if(boostsLeft == 0)
			{
				this._boostButtons.Add(_boostParty);
			}
		}
		
		_boostVital = new TDButton("boost_vitality");
		this._buttons.Add(_boostVital);
		this.AddChild(_boostVital);
		_boostVital.SignalRelease += HandleBoostButton;
		
		boostsLeft = TDGame.GetBoostsLeft(_boostVital.sprite.element.name);
		
		if(boostsLeft > 0)
		{
			boostsActive++;
		}
				
		if(boostsLeft == 0)
		{
			this._boostButtons.Add(_boostVital);
		}
		
		_boostVitalFrame = new FSprite("boostfill_" + boostsLeft);
		this.AddChild(_boostVitalFrame);
		
		_boostSwift = new TDButton("boost_swiftness");
		this._buttons.Add(_boostSwift);
		this.AddChild(_boostSwift);
		_boostSwift.SignalRelease += HandleBoostButton;
		
		boostsLeft = TDGame.GetBoostsLeft(_boostSwift.sprite.element.name);
		
		if(boostsLeft > 0)
		{
			boostsActive++;
		}
		
		if(boostsLeft == 0)
		{
			this._boostButtons.Add(_boostSwift);
		}
		
		_boostSwiftFrame = new FSprite("boostfill_" + boostsLeft);
		this.AddChild(_boostSwiftFrame);
		
		_boostShield = new TDButton("boost_shield");
		this._buttons.Add(_boostShield);
		this.AddChild(_boostShield);
		_boostShield.SignalRelease += HandleBoostButton;
		
		boostsLeft = TDGame.GetBoostsLeft(_boostShield.sprite.element.name);
		
		if(boostsLeft > 0)
		{
			boostsActive++;
		}
		
		if(boostsLeft == 0)
		{
			this._boostButtons.Add(_boostShield);
		}
		
		_boostShieldFrame = new FSprite("boostfill_" + boostsLeft);
		this.AddChild(_boostShieldFrame);
		
		_boostAttack = new TDButton("boost_attack");
		this._buttons.Add(_boostAttack);
		this.AddChild(_boostAttack);
		_boostAttack.SignalRelease += HandleBoostButton;
		
		boostsLeft = TDGame.GetBoostsLeft(_boostAttack.sprite.element.name);
		
		if(boostsLeft > 0)
		{
			boostsActive++;
		}
		
		if(boostsLeft == 0)
		{
			this._boostButtons.Add(_boostAttack);
		}
		
		_boostAttackFrame = new FSprite("boostfill_" + boostsLeft);
		this.AddChild(_boostAttackFrame);

		// Must come after every node has been created, since DoLayout touches all of them.
		DoLayout();
		
		// The share button starts just off the left edge and slides in over half a second to
		// -halfWidth + 6, the same x DoLayout gives it.
		_shareButton.x = -Futile.screen.halfWidth - _shareButton.width;
		Go.to(_shareButton, 0.5f, new TweenConfig().setDelay(0).floatProp("x", -Futile.screen.halfWidth + 6f));
		
		//Everyplay
		if(NBReplayManager.IsRecordingEnabled() && Everyplay.SharedInstance.FaceCamIsVideoRecordingSupported())
		{
			NBReplayManager.CheckFaceTip();			
		}
	
		TDGame.Log("TDResultPage.Start() End");
		
	}
	
	/// <summary>
	/// Shows the finished recording through the replay manager.
	/// </summary>
	private void HandleShareButton (TDButton btn)
	{
		NBReplayManager.ShowRecording();
	}
	
	/// <summary>
	/// The orientation flag is ignored; any resize triggers a full relayout.
	/// </summary>
	private void HandleResize(bool fromOrientation)
	{
		DoLayout();
	}
	
	/// <summary>
	/// A buff that still has uses ignores taps. Otherwise the button picks its description by
	/// identity, with Fast Forward as the fall-through, and a Cancel/Buy dialog carries the button
	/// in data so BuyBoost knows which buff was chosen.
	/// </summary>
	private void HandleBoostButton(TDButton button)
	{
		TDGame.Log("Boost: " + button.sprite.element.name + " clicked");
		
		TDGame.Log("Boosts active:" + boostsActive);
		TDGame.Log("Boosts left:" + TDGame.GetBoostsLeft(button.sprite.element.name));
		
		int cost = CostForBoost(button);
		
		if(TDGame.GetBoostsLeft(button.sprite.element.name) > 0)
		{
			return;
		}
		
		string boostText = "Fast Forward:\nSkips to the next stage and adds a party member if available.";
		
		if(button == _boostAttack)
		{
			boostText = "Attack Buff:\nIncreases the attack speed of all your party members by 25%.";
		} else
		if(button == _boostShield)
		{
			boostText = "Shield Buff:\nGives your main hero a bubble shield at the start of each stage.";
		} else
		if(button == _boostSwift)
		{
			boostText = "Swiftness Buff:\nIncreases the run speed of your party by 25%.";
		} else
		if(button == _boostVital)
		{
			boostText = "Vitality Buff:\nIncreases the health of all your party members by 25%.";
		}
		
		// Fast Forward is worded as a one-off use; the other buffs are worded as lasting for this
		// game.
		TDDialog dlg = new TDDialog(boostText + ((button == _boostParty) ? "\n\nUse for " + cost + " token?" : "\n\nEnable this buff for this game for " + cost + " token?"), "Cancel,Buy", false);
		dlg.data = button;
		
		dlg.SignalSelection += BuyBoost;
		TDDialogQueue.addDialog(dlg);
	}
	
	/// <summary>
	/// Runs on any dialog choice; only index 1, "Buy", goes on.
	/// </summary>
	private void BuyBoost(TDDialog dlg)
	{
		if(dlg.buttonIdx != 1)
		{
			return;
		}

		TDButton boostBtn = (TDButton)dlg.data;

		// With too few tokens, a dialog offers the purchase flow and nothing is spent.
		if(TDGame.crystals < CostForBoost(boostBtn))
		{
			TDDialog conDlg = new TDDialog("You do not have enough tokens, sorry!", "Get Tokens,Continue");
			conDlg.SignalSelection += TDPurchasePage.HandleCancelToIAP;
		
			conDlg.data = 0;
		
			TDDialogQueue.addDialog(conDlg);
			
			return;
		}
		
		boostsActive++;

		// The cost is read again here rather than taken from the dialog, so the price comes from
		// CostForBoost at the moment of purchase.
		TDGame.crystals -= CostForBoost(boostBtn);
		
		NBSoundManager.PlaySound("crystal_pickup");

		_pearlLbl.SetScore(TDGame.crystals);
		
		// Fast Forward is not stored as a buff use; it takes effect at once below.
		if(boostBtn != _boostParty)
		{
			TDGame.SetBoostsLeft(boostBtn.sprite.element.name, 1);
		}

		// The relayout refreshes the fill frame from the new use count before the game data is
		// saved.
		DoLayout();
		
		TDGame.instance.SaveGameData();
		
		Dictionary<string, string> flurryParams = new Dictionary<string, string>();
		
		// The analytics event records which buff was bought by its sprite element name.
		flurryParams["buff"] = boostBtn.sprite.element.name;
					
		TDGame.flurryLogEventWithParameters("Buff_Purchase", flurryParams);
			
		// Fast Forward moves to the next room, sets mobs to the score for that room, may add a
		// random hero, and then reloads this page with "reload" so that Start rebuilds it and
		// saves the new room.
		if(boostBtn == _boostParty)
		{
			TDGame.roomLevel++; 
			TDGame.mobs = TDGame.instance.ScoreAtLevel(TDGame.roomLevel);
		
			if(TDGame.party.Count < TDGame.unlockedCharList.Count)
			{
				int newHeroId = TDGame.unlockedCharList[UnityEngine.Random.Range(0, TDGame.unlockedCharList.Count)];
		
				// Keeps redrawing random unlocked ids until it finds one not already in the party.
				while(TDGame.party.Contains(newHeroId))
				{
					newHeroId = TDGame.unlockedCharList[UnityEngine.Random.Range(0, TDGame.unlockedCharList.Count)];
				}
		
				TDGame.party.Add(newHeroId);
		
				TDCharacter newHero = new TDCharacter(TDCharacterType.Hero, newHeroId);
				AddChild(newHero);
		
				_heroes.Add(newHero);

				newHero.facing = TDCharacterDir.Right;
				newHero.Animate();
			}
			
			Dictionary<string, object> args = new Dictionary<string, object>();
			
			if(guildMode)
			{
				args["guildmode"] = 1;
			}
			
			args["reload"] = 1;
			
			TDGame.instance.GoToPage(TDPageType.ResultPage, args);
		}
	}
	
	/// <summary>
	/// Places every node from the screen's half sizes. The parchment fills the lower part and the
	/// stage art sits on its top edge. It also refreshes the fill frames from live counts and
	/// rewraps the tip, so it can be called again at any time.
	/// </summary>
	private void DoLayout()
	{
		TDGame.Log("TDResultPage.DoLayout()");
		
		_parchment.SetAnchor(0, 0);
		_parchment.SetPosition(-Futile.screen.halfWidth, -Futile.screen.halfHeight);
		
			if(Futile.screen.halfHeight > 210) //320 - 190 (190 is roughly coincident with the position of the info/buybuton bar )
			{
				// Example: a screen 640 units tall has halfHeight 320 and gets a 320-unit
				// parchment, while halfHeight 160 gets the 210 minimum.
				_parchment.height = Futile.screen.halfHeight;
			} else {
				_parchment.height = 210;
			}
		
		_parchment.width = Futile.screen.width;
		
		_parchmentTexture.SetAnchor(0f,0f);		
		_parchmentTexture.SetPosition(_parchment.x, _parchment.y);		
		_parchmentTexture.width = _parchment.width;		
		_parchmentTexture.height = _parchment.height;		
		
		_background.SetAnchor(0, 0);
		// The background starts exactly at the parchment's top edge, which also forms the seam for
		// the middle corners and the bar.
		_background.SetPosition(-Futile.screen.halfWidth, _parchment.y + _parchment.height);
		_background.width = _parchment.width;
		
		_mtlCorner.SetAnchor(0,0);
		_mtlCorner.SetPosition(-Futile.screen.halfWidth, _parchment.y + _parchment.height);
		_mtrCorner.SetAnchor(1,0);
		_mtrCorner.SetPosition(Futile.screen.halfWidth, _parchment.y + _parchment.height);
		_mblCorner.SetAnchor(0,1);
		_mblCorner.SetPosition(-Futile.screen.halfWidth, _parchment.y + _parchment.height);
		_mbrCorner.SetAnchor(1,1);
		_mbrCorner.SetPosition(Futile.screen.halfWidth, _parchment.y + _parchment.height);
		
		_tlCorner.anchorX = 0;
		_tlCorner.anchorY = 1;
		_tlCorner.x = -Futile.screen.halfWidth;
		_tlCorner.y = Futile.screen.halfHeight;
		
		_trCorner.anchorX = 1;
		_trCorner.anchorY = 1;
		_trCorner.x = Futile.screen.halfWidth;
		_trCorner.y = Futile.screen.halfHeight;
		
		_blCorner.anchorX = 0;
		_blCorner.anchorY = 0;
		_blCorner.x = -Futile.screen.halfWidth;
		_blCorner.y = -Futile.screen.halfHeight;
		
		_brCorner.anchorX = 1;
		_brCorner.anchorY = 0;
		_brCorner.x = Futile.screen.halfWidth;
		_brCorner.y = -Futile.screen.halfHeight;
		
		// Raising the seam corners and then the outer corners keeps them above the parchment,
		// background and heroes added earlier.
		_mtlCorner.MoveToTop();
		_mtrCorner.MoveToTop();
		_mblCorner.MoveToTop();
		_mbrCorner.MoveToTop();
		
		_tlCorner.MoveToTop();
		_trCorner.MoveToTop();
		_blCorner.MoveToTop();
		_brCorner.MoveToTop();
		
		_barStretch.SetAnchor(0, 0.5f);
		_barStretch.SetPosition(-Futile.screen.halfWidth + 35, _parchment.y + _parchment.height);
		// The bar is inset 35 units from each screen edge.
		_barStretch.width = Futile.screen.width - 70;
		
		//26 is char width, 16 is max isibility for each
		float ypos = _parchment.y + _parchment.height + 16;
		float maxWidth = 26;
		
		// Example: 3 heroes give widthTotal 78 and incX -39, so the x positions are -26, 0 and 26,
		// with _heroes[2] at -26.
		float widthTotal = _heroes.Count * maxWidth;
		float incX = - widthTotal/2;
		
		for(int i = 0; i < _heroes.Count; i++)
		{
			TDCharacter hero = _heroes[_heroes.Count - 1 - i];
			
			if(hero != null)
			{
				hero.x = incX + i*maxWidth + maxWidth/2;
				hero.y = ypos;
			}
		}
		
		// Continue sits just right of centre and Add Hero is mirrored to the left using Continue's
		// width, both 8 units above the bottom.
		_continueButton.x = 10 + (_continueButton.sprite.width / 2);
		_continueButton.y = -Futile.screen.halfHeight + 8 + _continueButton.sprite.height/2;
		
		_addHeroButton.x = -10 - (_continueButton.sprite.width / 2);
		_addHeroButton.y = _continueButton.y;
						
		// Score and gem labels are right-aligned to the same margin; the party and token labels
		// mirror that margin on the left.
		_scoreLbl.x = Futile.screen.halfWidth - _scoreLbl.width - _scoreLbl.height/8 - 16;
		
		_gemLbl.x = Futile.screen.halfWidth - _gemLbl.width - _scoreLbl.height/8 - 16;
						
		_partyLbl.x = -Futile.screen.halfWidth + _scoreLbl.height/8 + 16;
		_pearlLbl.x = _partyLbl.x;
		
		_scoreBestLbl.anchorX = 1;
		_scoreBestLbl.x = _scoreLbl.x + _scoreLbl.width;
		_gemBestLbl.anchorX = 1;
		_gemBestLbl.x = _scoreBestLbl.x;
		
		_scoreLbl.y = Futile.screen.halfHeight - _scoreLbl.height / 8 - 2;
				
		_scoreBestLbl.y = _scoreLbl.y - _scoreLbl.height - 5;
		
		_gemLbl.y = _scoreLbl.y - _scoreLbl.height - 16;
		
		_gemBestLbl.y = _gemLbl.y - _gemLbl.height - 9;
		
		_partyLbl.y = _scoreLbl.y - 4;
		_pearlLbl.y = _partyLbl.y - _partyLbl.height - 9;
		
		_shareButton.y = _pearlLbl.y - _pearlLbl.height;
		
		_shareButton.x = -Futile.screen.halfWidth + 6;
		
		int spacing = 45;
		widthTotal = spacing * _stageDots.Count;
		// spacing/2 is integer division (22). With 5 dots, widthTotal is 225 and incX is -90.5, so
		// the dots land at -90.5, -45.5, -0.5, 44.5 and 89.5.
		incX = 0 - widthTotal/2 + spacing/2;
		
		for(int i = 0; i < _stageDots.Count; i++)
		{
			FSprite dot = _stageDots[i];
			// Dots sit at 75% of the parchment height, truncated to a whole unit.
			dot.SetPosition(incX + i*spacing,  _parchment.y + (int)(_parchment.height * 0.75f));
		}
		
		if(statue != null)
		{
			statue.SetAnchor(0.5f,0);
			// The statue is anchored at its bottom centre, standing 4 units below the active dot.
			statue.SetPosition(curDot.x, curDot.y - 4);
		}
		
		for(int i = 0; i < _stageLines.Count; i++)
		{
			FSprite line = _stageLines[i];
			// Segment i is centred 22 units right of dot i, roughly halfway to dot i+1.
			line.SetPosition(_stageDots[i].x + spacing/2,  _stageDots[i].y);
		}
		
		_boostsTitle.y = _mblCorner.y - 20;
		
		TDButton activeBoost = _boostSwift;
		
		// Anchoring every buff button and frame at 1 hangs them down from the row y set below.
		_boostAttack.anchorY = _boostShield.anchorY = _boostParty.anchorY = _boostVital.anchorY = activeBoost.anchorY = _boostSwiftFrame.anchorY = _boostAttackFrame.anchorY = _boostShieldFrame.anchorY = _boostPartyFrame.anchorY = _boostVitalFrame.anchorY = _boostSwiftFrame.anchorY = 1;
		
		// Frames are rebuilt from live counts so that a buff just bought shows its new fill.
		_boostAttackFrame.element = Futile.atlasManager.GetElementWithName("boostfill_" + TDGame.GetBoostsLeft(_boostAttack.sprite.element.name));
		_boostShieldFrame.element = Futile.atlasManager.GetElementWithName("boostfill_" + TDGame.GetBoostsLeft(_boostShield.sprite.element.name));
		_boostPartyFrame.element = Futile.atlasManager.GetElementWithName("boostfill_" + TDGame.GetBoostsLeft(_boostParty.sprite.element.name));
		_boostVitalFrame.element = Futile.atlasManager.GetElementWithName("boostfill_" + TDGame.GetBoostsLeft(_boostVital.sprite.element.name));
		_boostSwiftFrame.element = Futile.atlasManager.GetElementWithName("boostfill_" + TDGame.GetBoostsLeft(_boostSwift.sprite.element.name));
				
		// Landscape puts the stage name halfway between the best-score label and the seam and
		// spaces the buffs one button width apart; portrait puts the name 32 units below the top
		// and spaces them 1.5 widths apart.
		if(Futile.screen.currentOrientation == ScreenOrientation.LandscapeLeft || Futile.screen.currentOrientation == ScreenOrientation.LandscapeRight)
		{
			_roomLbl.y = (_scoreBestLbl.y - _mtrCorner.y) / 2;
			
			float by = _boostsTitle.y - 6;
			float sep = _boostAttack.width * 1;
			// When Fast Forward is not on screen, the row shifts left by half a step so the four
			// visible buttons centre. Example with sep 40: vitality -60, swiftness -20, shield 20,
			// attack 60.
			float off = (_boostParty.container == null) ? -sep/2 : 0;
			
			_boostSwift.SetPosition(0 + off, by);
			_boostSwiftFrame.SetPosition(_boostSwift.x, _boostSwift.y);
			
			_boostVital.SetPosition(-sep + off, by);
			_boostVitalFrame.SetPosition(_boostVital.x, _boostVital.y);
			
			_boostParty.SetPosition(-sep * 2 + off, by);
			_boostPartyFrame.SetPosition(_boostParty.x, _boostParty.y);
			
			_boostShield.SetPosition(sep + off, by);
			_boostShieldFrame.SetPosition(_boostShield.x, _boostShield.y);
			
			_boostAttack.SetPosition(sep * 2 + off, by);
			_boostAttackFrame.SetPosition(_boostAttack.x, _boostAttack.y);
		
		} else {
			
			_roomLbl.y = Futile.screen.halfHeight - 32;
			
			float by = _boostsTitle.y - 6;
			float sep = _boostAttack.width * 1.5f;
			float off = (_boostParty.container == null) ? -sep/2 : 0;
			
			_boostSwift.SetPosition(0 + off, by);
			_boostSwiftFrame.SetPosition(_boostSwift.x, _boostSwift.y);
			
			_boostVital.SetPosition(-sep + off, by);
			_boostVitalFrame.SetPosition(_boostVital.x, _boostVital.y);
			
			_boostParty.SetPosition(-sep * 2 + off, by);
			_boostPartyFrame.SetPosition(_boostParty.x, _boostParty.y);
			
			_boostShield.SetPosition(sep + off, by);
			_boostShieldFrame.SetPosition(_boostShield.x, _boostShield.y);
			
			_boostAttack.SetPosition(sep * 2 + off, by);
			_boostAttackFrame.SetPosition(_boostAttack.x, _boostAttack.y);
		
		}
		
		float boosty = _boostSwift.y - _boostSwift.height / 2;
		float tipCenter = _continueButton.y + _continueButton.height / 2;
		
		// The tip is centred between the top of Continue and a point half a button below the
		// swiftness buff's anchor, then lowered 4 units and truncated.
		_tipLbl.y = (int)(tipCenter + (boosty - tipCenter) / 2 - 4);
		
		// Greedy wrap: each word is appended and measured, and when the line would pass 95% of the
		// screen width a newline goes before that word instead. The label ends up holding the last
		// trial string.
		string phrase = tipstring;
		string stringToReturn = string.Empty;
		string[] wordArray = phrase.Split(' ');
		
		_tipLbl.text = stringToReturn;
		
		float maxLabelWidth = Futile.screen.width * 0.95f;
		
		for(int i=0; i < wordArray.Length; ++i)
		{
			string currentWord = wordArray[i];
			
			_tipLbl.text = stringToReturn + " " + currentWord;
			
			TDGame.Log("new text:" + _tipLbl.text);
			TDGame.Log("new text width:" + _tipLbl.textRect);
			
			// Rebuilding the quads makes textRect reflect the trial text before its width is
			// checked.
			_tipLbl.CreateTextQuads();
			
			if(_tipLbl.textRect.width > maxLabelWidth)
			{
				_tipLbl.text = stringToReturn + "\n" + currentWord;
				stringToReturn += "\n" + currentWord;
			} else {
				stringToReturn += " " + currentWord;
			}
		}
		
		TDGame.Log("TDResultPage.DoLayout() End");
	}
	
	private void HandleContinueButton(TDButton button)
	{
		TDGame.Log("Continue Button Tapped");
		
		// Starts the next stage only when party slot 0 holds a hero id; guild mode is passed on.
		if(TDGame.party[0] > 0)
		{
			Dictionary<string, object> args = new Dictionary<string, object>();
			
			if(guildMode)
			{
				args["guildmode"] = 1;
			}
			
			TDGame.instance.GoToPage(TDPageType.Game, args);
		}
	}
	
	/// <summary>
	/// A party the same size as the unlocked list counts as full; otherwise the token check needs
	/// more than 0, matching the one-token price.
	/// </summary>
	private void HandleAddHeroButton(TDButton button)
	{
		TDGame.Log("Add hero button tapped");
		
		//add a hero
		if(TDGame.party.Count == TDGame.unlockedCharList.Count)
		{
			TDDialog dlg = new TDDialog("Your party is already at full strength!", "Continue", false);
			
			TDDialogQueue.addDialog(dlg);
			
			return;
		}
		
		if(TDGame.crystals > 0)
		{
			TDDialog dlg = new TDDialog("Add a random hero to your party for 1 token?", "Cancel,Add Hero");
			dlg.SignalSelection += HandleAddHeroDialog;
		
			TDDialogQueue.addDialog(dlg);
		} else {
			TDDialog conDlg = new TDDialog("You do not have enough tokens, sorry!", "Get Tokens,Continue");
			conDlg.SignalSelection += TDPurchasePage.HandleCancelToIAP;
		
			conDlg.data = 0;
		
			TDDialogQueue.addDialog(conDlg);
		}
	}
	
	/// <summary>
	/// Index 1 is "Add Hero". It adds a random hero not already in the party, spends one token,
	/// updates the labels, relays out, and saves both the progress string and the game data.
	/// </summary>
	private void HandleAddHeroDialog(TDDialog dlg)
	{
		if(dlg.buttonIdx == 1)
		{
			int newHeroId = TDGame.unlockedCharList[UnityEngine.Random.Range(0, TDGame.unlockedCharList.Count)];
		
			while(TDGame.party.Contains(newHeroId))
			{
				newHeroId = TDGame.unlockedCharList[UnityEngine.Random.Range(0, TDGame.unlockedCharList.Count)];
			}
		
			TDGame.party.Add(newHeroId);
		
			TDCharacter newHero = new TDCharacter(TDCharacterType.Hero, newHeroId);
			AddChild(newHero);
		
			_heroes.Add(newHero);
			
			newHero.facing = TDCharacterDir.Right;
			newHero.Animate();
			
			TDGame.crystals -= 1;
			
			_pearlLbl.SetScore(TDGame.crystals);
			_partyLbl.SetCount(TDGame.party.Count);
			
			NBSoundManager.PlaySound("crystal_pickup");
			
			DoLayout();
			
			SaveProgress();
			TDGame.instance.SaveGameData();
		}
	}
	
	/// <summary>
	/// Every frame, it scrolls the background at 30 units per second. Every other frame, it
	/// refreshes the token label, so changes from the purchase flow show up, and steps the hero
	/// animations.
	/// </summary>
	private void HandleUpdate()
	{	
		if(_animFrame%2 == 0)
		{
			_pearlLbl.SetScore(TDGame.crystals);
			
			_pearlLbl.x = _partyLbl.x;
			
			for(int i = 0; i < _heroes.Count; i++)
			{
				_heroes[i].Animate();
			}
		}
		
		_background.scrollX += 30 * Time.deltaTime;
	
		_animFrame++;
                
		// Input is ignored while any dialog is showing, but the animation above keeps running.
		if(TDDialogQueue.currentDialog() != null)
		{
			return;
		}
		
		// Select activates the highlighted button. A highlighted share button matches none of
		// these checks and falls through to Continue.
		if(NBUtils.selectSelected())
	    {
			if(_acceptKeyboardDefaults)
			{
				this.HandleContinueButton(_continueButton);
				
				return;
			}
			else if(_btnIdx == _buttons.IndexOf(_continueButton))
			{
	            HandleContinueButton(_continueButton);
	        }
			else if(_btnIdx == _buttons.IndexOf(_addHeroButton))
			{
				HandleAddHeroButton(_addHeroButton);
			}
	        else if(_btnIdx == _buttons.IndexOf(_boostParty))
	        {
	            HandleBoostButton(_boostParty);
	        }
	        else if(_btnIdx == _buttons.IndexOf(_boostVital))
	        {
	            HandleBoostButton(_boostVital);
	        }
	        else if(_btnIdx == _buttons.IndexOf(_boostSwift))
	        {
	            HandleBoostButton(_boostSwift);
	        }
	        else if(_btnIdx == _buttons.IndexOf(_boostShield))
	        {
	            HandleBoostButton(_boostShield);
	        }
	        else if(_btnIdx == _buttons.IndexOf(_boostAttack))
	        {
	            HandleBoostButton(_boostAttack);
	        } else
			{
				this.HandleContinueButton(_continueButton);
			}
	    }
	    else if(NBUtils.rightSelected())
	    {
	        _acceptKeyboardDefaults = false;
			
	        foreach(TDButton b in _buttons)
	        {
	            b.sprite.alpha = 0.5f;
	        }
	
			// Right moves forward through _buttons and wraps from the last button to 0; left wraps
			// from 0 to the last.
			if(_btnIdx + 1 >= _buttons.Count)
			{
				_btnIdx = 0;
			} else {
				_btnIdx ++;
			}
						
			_buttons[_btnIdx].sprite.alpha = 1;
	    } else if(NBUtils.leftSelected())
	    {
			_acceptKeyboardDefaults = false;
			
	        foreach(TDButton b in _buttons)
	        {
	            b.sprite.alpha = 0.5f;
	        }
	
	
	        if(_btnIdx - 1 < 0)
	        {
	            _btnIdx = _buttons.Count - 1;
	        } else {
	            _btnIdx --;
	        }
		
	        _buttons[_btnIdx].sprite.alpha = 1;
	    } else if(NBUtils.upSelected() || NBUtils.downSelected())
	    {
			_acceptKeyboardDefaults = false;

			//toggle the buff and continue buttons
			if(_btnIdx == _buttons.IndexOf(_continueButton) || _btnIdx == _buttons.IndexOf(_addHeroButton))
			{
				if(!guildMode && TDGame.roomLevel < TDGame.instance.LevelReachedWithScore(TDGame.BestHeroScore())-1)
				{
					_btnIdx = _buttons.IndexOf(_boostParty);
				} else {
					_btnIdx = _buttons.IndexOf(_boostVital);
				}
			} else {	
				this._btnIdx = _buttons.IndexOf(_continueButton);
			}
	
	        foreach(TDButton b in _buttons)
	        {
	            b.sprite.alpha = 0.5f;
	        }
	
	        _buttons[_btnIdx].sprite.alpha = 1f;
	    } else if(NBUtils.backSelected())
	    {
			// Back in room 1 ends the run: one token is refunded for each hero beyond the first
			// (one more in guild mode), the saved progress and party are cleared, and party select
			// opens. In later rooms the player is asked whether to quit instead.
			if(TDGame.roomLevel == 1)
			{
				if(TDGame.party.Count > 1)
				{
					TDGame.crystals += TDGame.party.Count - 1;
				}
					
				PlayerPrefs.DeleteKey("progress");
				TDGame.party.Clear();
				
				Dictionary<string, object> args = new Dictionary<string, object>();
			
				if(guildMode)
				{
					TDGame.crystals++;
					
					args["guildmode"] = 1;
				}
				
				//don't count that first quitter as a playa
				if(!TDGame.consoleUnlocked)
				{
					PlayerPrefs.SetInt("pcount", PlayerPrefs.GetInt("pcount")-1);
				}
				
				TDGame.instance.GoToPage(TDPageType.PartySelect, args);
				
			} else {
				TDDialog dlg = new TDDialog("Would you like to quit? (Progress will be saved)", "Cancel,Quit", false);
				dlg.SignalSelection += HandleQuitDialog;
			
				TDDialogQueue.addDialog(dlg);
			}
	    }
	}

	private void HandleQuitDialog(TDDialog dlg)
	{
		// Index 1 is "Quit"; progress was already saved when the page started.
		if(dlg.buttonIdx == 1)
		{
			TDGame.Log("QUITTING");
			
			Application.Quit();
		}
	}
	
	
	/// <summary>
	/// Each subscription here is matched by a removal in HandleRemovedFromStage, so layout and
	/// update stop once the page leaves the stage.
	/// </summary>
	public override void HandleAddedToStage()
	{
		Futile.screen.SignalOrientationChange += DoLayout;
		Futile.screen.SignalResize += HandleResize;
		
		Futile.instance.SignalUpdate += HandleUpdate;
		
		base.HandleAddedToStage();
	}
	
	public override void HandleRemovedFromStage()
	{
		Futile.screen.SignalOrientationChange -= DoLayout;
		Futile.screen.SignalResize -= HandleResize;
		
		Futile.instance.SignalUpdate -= HandleUpdate;

		// Unloads both atlases loaded in Start, the second found through the background's element
		// name.
		Futile.atlasManager.UnloadImage("Atlases/parchment_tile");
		Futile.atlasManager.UnloadImage(_background.element.name);
		
		// The looping pulse chains never end on their own, so they are completed here.
		if(chainBadge != null)
		{
			chainBadge.complete();
		}
		
		if(chainChar != null)
		{
			chainChar.complete();
		}
		
		base.HandleRemovedFromStage();
	}
}
