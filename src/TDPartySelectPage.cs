/*
 * Builds and runs the hero-selection screen: one hero at a time is shown in a frame with its
 * stars, XP bar, score, unlock cost and boost icons, and the player can page through heroes,
 * upgrade, unlock, read hero info or start a run. Start creates every sprite and button once, and
 * DoLayout is the one place that positions them and refreshes their contents from TDGame state; it
 * runs after Start, after every hero change or purchase, and on orientation or resize signals.
 * HandleUpdate runs each frame while the page is on stage and turns directional and select input
 * into a highlighted button, which it then fires through the same handlers that touch input uses.
 * Purchases and confirmations go through TDDialog objects whose SignalSelection callbacks carry on
 * the flow. In guild mode the hero is fixed to the current event's hero, prev/next are hidden, and
 * Play leads to a paid arena confirmation instead of a normal run.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Party select 
/// </summary>
public class TDPartySelectPage : TDPage
{
	public static float curAnalogDT = 0.5f;
	public static float nextAnalogTime = 0.0f;
	
	// hero list
	List<TDCharacter> _heroes;
	/// <summary>
	/// _heroes, _statues and _tinyheroes are parallel lists with one entry per hero, so the same
	/// index picks the animated character, its greyscale statue and its small strip icon.
	/// </summary>
	List<FSprite> _statues;
	/// <summary>
	/// Tiny icons are added to the page once in Start and only repositioned, rescaled or hidden
	/// afterwards.
	/// </summary>
	List<FSprite> _tinyheroes = new List<FSprite>();
	
	/// <summary>
	/// Index into the three hero lists of the hero currently in the frame; prev/next wrap it so it
	/// stays between 0 and Count-1.
	/// </summary>
	int _selectIndex;
	/// <summary>
	/// Counts HandleUpdate calls so the hero animation and currency labels refresh only on even
	/// frames.
	/// </summary>
	int _animateFrame;	
	
	FSprite _bg;
	/// <summary>
	/// Flame animations laid side by side along the bottom edge; DoFlames clears and rebuilds them
	/// for the current screen size.
	/// </summary>
	List<TDAnim> _flames = new List<TDAnim>();
	FContainer _flameContain;
	int flameWidth;
	
	FSprite _tlCorner;
	FSprite _trCorner;
	FSprite _blCorner;
	FSprite _brCorner;
 
	TDButton _backButton;
	TDButton _playButton;
	TDButton _prevButton;
	TDButton _nextButton;
	TDButton _unlockButton;
	FSprite _selectFrame;
	
	FLabel _heroName;
	TDScoreLabel _heroScore;
	FSprite _heroProgBg;	
	FWipeSprite _heroProgFill;
	FSprite _heroStars;
	TDGemLabel _gemLabel;
	TDGemLabel _unlockCost;
	TDCrystalLabel _crystalLabel;
	FLabel _boostsTitle;
	FLabel _unlockLbl;
	
	TDButton _boostParty;
	TDButton _boostVital;
	TDButton _boostSwift;
	TDButton _boostShield;
	TDButton _boostAttack;
	TDButton _infoButton;
	TDButton _buyStarButton;
	
	FSprite _boostPartyFrame;
	FSprite _boostVitalFrame;
	FSprite _boostSwiftFrame;
	FSprite _boostShieldFrame;
	FSprite _boostAttackFrame;
	
	// if first time, this
	// so user knows what to do
	TDButton _heroTip;
	
	FLabel _pageNum;
	FLabel _unlockLvlLbl;
	
	/// <summary>
	/// Counted once in Start from the boosts that still have uses left; HandleBoostButton reads it
	/// to enforce the limit of three.
	/// </summary>
	int boostsActive = 0;
	TweenChain _chainNext;
	TweenChain _chainPrev;
	TweenChain chainBtn;
	
	/// <summary>
	/// Set once in the constructor; it decides hero choice, whether prev/next are shown, play
	/// button art and how Play behaves.
	/// </summary>
	bool guildMode;
	
	/// <summary>
	/// Index into _buttons of the button that the select input fires; it moves with the controller
	/// highlight.
	/// </summary>
	int _btnSelIdx;
	/// <summary>
	/// Lets each stick or key push move the highlight only once; it is cleared on a move and set
	/// again when NBUtils.axisCenter reports the axis is back at rest.
	/// </summary>
	bool _acceptKeyMovement = true;
	/// <summary>
	/// Controller row of the highlight: 0 is back/play, 1 is prev/next, 2 is unlock or buy-star, 3
	/// is the info button.
	/// </summary>
	int _btnLvlIdx = 1;
	/// <summary>
	/// Within row 0, 1 means the play button and 0 means the back button; rows 1 and 2 reset it to
	/// 1.
	/// </summary>
	int _btnIdx = 1;
	/// <summary>
	/// Every button that controller navigation can reach, in creation order; _btnSelIdx values are
	/// positions in this list, looked up with IndexOf.
	/// </summary>
	List<TDButton> _buttons = new List<TDButton>();
	
	/// <summary>
	/// Price of one arena run in crystals, shown to the player as tokens in playButtonConfirm.
	/// </summary>
	public static int CostForArena()
	{
		return 1;
	}
	
	public TDPartySelectPage(Dictionary<string,object> args) : base(args)
	{
		TDGame.Log("TDPartySelectPage()");
		// Only the presence of the key matters, so any value under "guildmode" turns on guild
		// mode.
		guildMode = args.ContainsKey("guildmode");
	}

	
	/// <summary>
	/// Builds the page once; the order of AddChild calls sets draw order, so background and flames
	/// sit behind the corners, frame, icons and buttons. Heroes and statues are not added here,
	/// because DoLayout adds only the current one.
	/// </summary>
	public override void Start()
	{
		
		// Restores the last hero picked; DoLayout writes the index back to TDGame.lastCharIndex
		// outside guild mode.
		_selectIndex = TDGame.lastCharIndex;
		TDGamePage._gameOver = false;
		TDGame.tutorial = false;
		// Resets speed in case a paused or slowed game scene left the time scale changed.
		Time.timeScale = 1.0f;
		
		// backgroundr
		_bg = new FSprite("bg_gradient");
		
		AddChild(_bg);
		
		_flameContain = new FContainer();			
		AddChild(_flameContain);
		
		// attach corners
		_tlCorner = new FSprite("corner_topleft");
		AddChild(_tlCorner);
		_trCorner = new FSprite("corner_topright");
		AddChild(_trCorner);
		_blCorner = new FSprite("corner_bottomleft");
		AddChild(_blCorner);
		_brCorner = new FSprite("corner_bottomright");
		AddChild(_brCorner);
		
		// hero select
		_selectFrame = new FSprite("char_selected");
		AddChild(_selectFrame);
		
		_heroes = new List<TDCharacter>();
		_statues = new List<FSprite>();
		// One character, statue and tiny icon are made for each entry in
		// TDGame.heroUnlockedAtStage.
		for (int i = 0; i < TDGame.heroUnlockedAtStage.Count; i++)
		{
			TDCharacter c = new TDCharacter(TDCharacterType.Hero, TDGame.heroUnlockedAtStage[i - 2]);
			c.scale = 2.0f;
			c.facing = TDCharacterDir.Down;
			c.Animate();
			_heroes.Add(c);
			
			FSprite bw = new FSprite("hero"+c.typeId+"_bw");
			bw.scale = 2.0f;
			_statues.Add(bw);
			
			FSprite st = null;
			// Unlocked heroes get a tiny icon named after type id plus a "-level" suffix when the
			// level is above 0; locked heroes reuse the greyscale art at 30 percent alpha.
			if (TDGame.unlockedCharList.Contains(c.typeId))
			{
				string level = string.Empty;
				if (TDGame.LevelForHero(c.typeId) > 0)
				{
					level = "-" + TDGame.LevelForHero(c.typeId);
				}
				st = new FSprite("hero"+c.typeId+level+"_d2");
			}
			else
			{
				st = new FSprite("hero"+c.typeId+"_bw");
				st.alpha = 0.3f;
			}
			_tinyheroes.Add(st);
			this.AddChild(st);
		}
		
		_buyStarButton = new TDButton("button_buystar");
		_buttons.Add(_buyStarButton);
		_buyStarButton.SignalRelease += HandleBuyStarButton;
		AddChild(_buyStarButton);
		
		
		
		{	
			// Pulses the buy-star button: scale up to 1.1 over 0.5 s, back to 1.0 over 0.5 s,
			// repeated forever in ping-pong; HandleRemovedFromStage completes the chain.
			Tween tw = new Tween(_buyStarButton, 0.5f, new TweenConfig()
					.floatProp("scale",1.1f));
			Tween tw2 = new Tween(_buyStarButton, 0.5f, new TweenConfig()
					.floatProp("scale",1.0f));
					
			chainBtn =  new TweenChain();
			chainBtn.setIterations (-1, LoopType.PingPong);
			chainBtn.append(tw).append(tw2);
			chainBtn.play();	
		}	
		
		_heroStars = new FSprite("hero_stars0");
		AddChild(_heroStars);
		
		_heroProgBg = new FSprite("heroxp_bg");
		AddChild(_heroProgBg);
		
		_heroProgFill = new FWipeSprite("heroxp_fill");
		// The XP fill starts fully shown; DoLayout sets its wipe from the hero's progress.
		_heroProgFill.wipeLeftAmount = 0.0f;
		AddChild(_heroProgFill);

		_heroName = new FLabel("TDGameFont", "Hero");		
		AddChild(_heroName);
		_heroScore = new TDScoreLabel(9999);
		AddChild(_heroScore);
		
		_backButton = new TDButton("button_back");
		_buttons.Add(_backButton);
		AddChild(_backButton);
		_playButton = new TDButton("button_play");		
		_buttons.Add(_playButton);
		// The play button is the starting target of the select input.
		_btnSelIdx = _buttons.IndexOf(_playButton);
		_backButton.SignalRelease += HandlBackButton;
		AddChild(_playButton);
		
		_playButton.SignalRelease += HandlePlayButton;
		
		
		_unlockButton = new TDButton("dialog_button");
		_buttons.Add(_unlockButton);
		AddChild(_unlockButton);
		_unlockButton.SignalRelease += HandleUnlockButton;
		
		_prevButton = new TDButton("button_left");
		_buttons.Add(_prevButton);
		// Prev and next are still listed in _buttons and wired in guild mode, but are never added
		// to the page, so the player cannot switch heroes.
		if(!guildMode)
			AddChild(_prevButton);
		_prevButton.SignalRelease += HandlePrevButton;
		_nextButton = new TDButton("button_right");
		_buttons.Add(_nextButton);
		if(!guildMode)
			AddChild(_nextButton);
		_nextButton.SignalRelease += HandleNextButton;
		
		_infoButton = new TDButton("button_help");
		_buttons.Add(_infoButton);
		_infoButton.SignalRelease += HandleInfoButton;
		AddChild(_infoButton);
		
		_gemLabel = new TDGemLabel( TDGame.gems );
		AddChild(_gemLabel);
		
		_crystalLabel = new TDCrystalLabel( TDGame.crystals );
		AddChild(_crystalLabel);
		
		_unlockCost = new TDGemLabel( 5000 );
		
		_unlockButton.AddLabel("TDGameFont", "Unlock Now!", Color.white);
		
		_boostsTitle = new FLabel("TDGameFont", "Select Your Leader!");
		AddChild(_boostsTitle);
		
		// For each boost, its fill frame sprite is named after the uses left, e.g. 2 uses left
		// gives "boostfill_2_", and each boost with uses left adds one to boostsActive.
		int boostsLeft = 0;
		_boostParty = new TDButton("boost_party");
		_boostParty.SignalRelease += HandleBoostButton;
		boostsLeft = TDGame.GetBoostsLeft(_boostParty.sprite.element.name);
		if (boostsLeft > 0) boostsActive++;
		_boostPartyFrame = new FSprite("boostfill_"+boostsLeft+"_");
  	    
		if (TDGame.BestHeroScore() >= 150)
		{
		}
		
		_boostVital = new TDButton("boost_vitality");
		_boostVital.SignalRelease += HandleBoostButton;
		boostsLeft = TDGame.GetBoostsLeft(_boostVital.sprite.element.name);
		if (boostsLeft > 0) boostsActive++;
		_boostVitalFrame = new FSprite("boostfill_"+boostsLeft+"_");
		
		_boostSwift = new TDButton("boost_swiftness");
		_boostSwift.SignalRelease += HandleBoostButton;
		boostsLeft = TDGame.GetBoostsLeft(_boostSwift.sprite.element.name);
		if (boostsLeft > 0) boostsActive++;
		_boostSwiftFrame = new FSprite("boostfill_"+boostsLeft+"_");
		
		_boostShield = new TDButton("boost_shield");
		_boostShield.SignalRelease += HandleBoostButton;
		boostsLeft = TDGame.GetBoostsLeft(_boostShield.sprite.element.name);
		if (boostsLeft > 0) boostsActive++;
		_boostShieldFrame = new FSprite("boostfill_"+boostsLeft+"_");
		
		_boostAttack = new TDButton("boost_attack");
		_boostAttack.SignalRelease += HandleBoostButton;
		boostsLeft = TDGame.GetBoostsLeft(_boostAttack.sprite.element.name);
		if (boostsLeft > 0) boostsActive++;
		_boostAttackFrame = new FSprite("boostfill_"+boostsLeft+"_");
		
		_pageNum = new FLabel("TDGameFont", string.Empty);
		AddChild(_pageNum);
		
		// This first text is replaced in DoLayout, which recomputes the stage label with its own
		// formula for the selected hero.
		string unlockLevelName = TDGame.stageNames[ (_selectIndex+2) % TDGame.stageNames.Length];
		int unlockLevelNum = (_selectIndex+2) / TDGame.stageNames.Length + 1;
		string unlockLevelStr = unlockLevelName + " " + unlockLevelNum;

		_unlockLvlLbl = new FLabel("TDGameFont", unlockLevelStr);
		AddChild(_unlockLvlLbl);
		
		// In guild mode the hero is taken from the current event, adding the TDEventClient
		// component to the Futile object first if it is missing.
		if (guildMode) {
            TDEventClient eventClient = Futile.instance.gameObject.GetComponent(typeof(TDEventClient)) as TDEventClient;
            if (eventClient == null) {
                Futile.instance.gameObject.AddComponent("TDEventClient");
                eventClient = Futile.instance.gameObject.GetComponent(typeof(TDEventClient)) as TDEventClient;
            }
            int eventHeroID = eventClient.currentEvent.heroID;
			_selectIndex = 0;
		    // Linear search for the hero whose typeId matches the event's heroID.
		    while (_selectIndex < _heroes.Count && _heroes[_selectIndex].typeId != eventHeroID) {
		        _selectIndex++;
		    }

		    // Controller focus starts on the bottom row, where Play is.
		    _btnLvlIdx = 0;
		    _boostsTitle.text = "Prepare to Fight!";
        }
		
		DoLayout();
		
		// show the hero tip once, after more than three heroes are unlocked
		if (TDGame.unlockedCharList.Count > 3 &&
			!PlayerPrefs.HasKey("unlocktipshown"))
		{
			string tipImage = 
			((Application.platform == RuntimePlatform.Android || 
				 Application.platform == RuntimePlatform.IPhonePlayer))
				 ? "tip_heroes1" 
				 : "tip_heroes_keyboard1";
			
			_heroTip = new TDButton(tipImage);
			AddChild(_heroTip);
			_heroTip.SignalRelease += HandleTipButton;
		}
	}
	
	/// <summary>
	/// Marks the tip as seen so it never shows again, then shrinks it to nothing over 0.2 s;
	/// _heroTip is cleared only when the tween ends.
	/// </summary>
	void HandleTipButton (TDButton button)
	{
		PlayerPrefs.SetInt("unlocktipshown", 1);
		Go.to(button, 0.2f, new TweenConfig()
					      .floatProp("scale", 0.0f)
						  .onComplete((c)=>{ _heroTip = null; }));
	}
	
	/// <summary>
	/// Price grows with the number of unlocked heroes: 4 unlocked heroes gives 50 * 4 = 200 gems.
	/// </summary>
	int CostForBoost(TDButton boostBtn)
	{
		return 50 * TDGame.unlockedCharList.Count;
	}
	
	/// <summary>
	/// Opens a dialog for the selected hero with its description, a live preview and three level
	/// rows. Each row image gets an "_off" suffix when the hero's level is below that row, so a
	/// level 2 hero shows rows 1 and 2 lit and row 3 off.
	/// </summary>
	void HandleInfoButton (TDButton button)
	{		
		TDCharacter c = _heroes[_selectIndex];
        
        TDDialog dlg = new TDDialog(
			c.description,
			"OK", false);
		
		// Moves the OK button down to leave room for the preview and level rows.
		dlg.ButtonWithIndex(0).y = -110.0f;
        
        TDCharacter heroInfo = new TDCharacter(TDCharacterType.Hero, c.typeId);
		heroInfo.facing = TDCharacterDir.Down;
		heroInfo.Animate();
        // Preview above the level rows, which step down 28 units each from y -10.
        heroInfo.SetPosition(0.0f, 94.0f);
		
		dlg.AddChild(heroInfo);
        
        int heroLevel = TDGame.LevelForHero(c.typeId);
		
		FSprite lvlImage1 = new FSprite("lvlinfo_" + (1) + ((heroLevel >= 1) ? string.Empty : "_off"));
		lvlImage1.SetPosition(0.0f, -10.0f);
		dlg.AddChild(lvlImage1);
		
		FLabel lvl1 = new FLabel("TDGameFont", c.lvl1Info);
		// Labels are left-anchored at x -48 and sit 4 units below their row image so the text
		// lines up beside the icon.
		lvl1.anchorX = 0.0f;
		lvl1.SetPosition(-48.0f, lvlImage1.y-4.0f);
		dlg.AddChild(lvl1);
		
		FSprite lvlImage2 = new FSprite("lvlinfo_" + (2) + ((heroLevel >= 2) ? string.Empty : "_off"));
		lvlImage2.SetPosition(0.0f, -38.0f);
		dlg.AddChild(lvlImage2);
		
		FLabel lvl2 = new FLabel("TDGameFont", c.lvl2Info);
		lvl2.anchorX = 0.0f;
		lvl2.SetPosition(-48.0f, lvlImage2.y-4.0f);
		dlg.AddChild(lvl2);
		
		FSprite lvlImage3 = new FSprite("lvlinfo_" + (3) + ((heroLevel >= 3) ? string.Empty : "_off"));
		lvlImage3.SetPosition(0.0f, -66.0f);
		dlg.AddChild(lvlImage3);
		
		FLabel lvl3 = new FLabel("TDGameFont", c.lvl3Info);
		lvl3.anchorX = 0.0f;
		lvl3.SetPosition(-48.0f, lvlImage3.y-4.0f);
		dlg.AddChild(lvl3);
		
		// Queued rather than shown directly; HandleUpdate ignores input while any dialog is
		// current.
		TDDialogQueue.addDialog(dlg);
	}
	
	/// <summary>
	/// Boosts that still have uses left ignore the tap; otherwise the player is blocked at three
	/// active boosts or offered the boost for CostForBoost gems.
	/// </summary>
	void HandleBoostButton (TDButton button) {
		
		TDGame.Log("Boost: "+button.sprite.element.name+" clicked");
		TDGame.Log("Boosts active:"+boostsActive);
		TDGame.Log("Boosts left:"+TDGame.GetBoostsLeft(button.sprite.element.name));
		
		int cost = CostForBoost(button);
		
		if (TDGame.GetBoostsLeft(button.sprite.element.name) > 0) return;
		if (boostsActive >= 3) {
			TDDialogQueue.addDialog(new TDDialog("You can only have 3 active boosts.", "Continue", false));
			return;
		}
		
		
		// The party text is the default; the other four buttons replace it by identity comparison.
		string boostText = "Fast Forward Buff: Begins your quest in the Courtyard with 5 heroes.";
		if (button == _boostAttack)
		{
			boostText="Attack Buff: Increases the attack speed of all your party members by 25%.";
		}
		else if (button == _boostShield)
		{
			boostText="Shield Buff: Gives your main hero a bubble shield at the start of each stage.";
		}
		else if (button == _boostSwift)
		{
			boostText="Swiftness Buff: Increases the run speed of your party by 25%.";
		}
		else if (button == _boostVital)
		{
			boostText="Vitality Buff: Increases the health of all your party members by 25%.";
		} 
		
		TDDialog dlg = new TDDialog(boostText + "\n\nEnable this buff for 1 game for "+cost+" gems?", "Cancel,Buy", false);
		// The pressed button travels with the dialog so the selection handler knows which boost
		// was chosen.
		dlg.data = button;
		dlg.SignalSelection += BuyBoost;
		TDDialogQueue.addDialog(dlg);
	}
	
	void BuyBoost (TDDialog dlg) {	
	}
	
	void HandleResize (bool fromOrientation)
	{
		DoLayout();
	}
	
	
	
	
	/// <summary>
	/// Rebuilds enough flame animations to span the longer screen side, so one set covers both
	/// orientations. For a 1136 by 640 screen and a 256-wide flame image, ceil(1136 / 256) = 5
	/// flames.
	/// </summary>
	void DoFlames ()
	{
		// The decrement and increment cancel, so i stays 0 and each pass removes the first flame
		// until the list is empty.
		for (int i = 0; i < this._flames.Count; i--,i++)
		{
			TDAnim flame = _flames[i];
			_flameContain.RemoveChild(flame);
			_flames.Remove(flame);
		}
		
		_flameContain.SetPosition(0.0f, 0.0f);
		int maxWidth = (int)(Futile.screen.width > Futile.screen.height ? Futile.screen.width : Futile.screen.height);
		// This sprite is only used to read the flame frame width.
		FSprite flameImage = new FSprite("firewall_1");
		flameWidth = (int)flameImage.width;
		int flameCount = (int)System.Math.Ceiling((float)maxWidth / (float)flameWidth);
		for (int i = 0; i < flameCount; i++)
		{
			TDAnim a = new TDAnim("firewall_", 0.1f);
			a.loop = true;
			// Bottom-left anchor lets each flame sit on the bottom screen edge with no half-size
			// offsets.
			a.SetAnchor(0.0f, 0.0f);
			a.shader = FShader.Additive;
			_flameContain.AddChild(a);
			_flames.Add(a);
		}
		
		for (int i = 0; i < this._flames.Count; i++)
		{
			TDAnim flame = _flames[i];
			// Flames are placed edge to edge from the left screen edge, each one flameWidth
			// further right.
			flame.x = -Futile.screen.halfWidth + flameWidth * i;
			flame.y = -Futile.screen.halfHeight;
		}
	}
	
	/// <summary>
	/// Lays out the whole page for the current screen and selected hero and refreshes every label,
	/// visibility and sprite element from TDGame state. It is safe to call repeatedly: heroes and
	/// statues are detached first and only the current one is added back.
	/// </summary>
	public void DoLayout ()
	{
		// Flames are rebuilt first because the screen size may have changed.
		DoFlames();
		if(!guildMode)
			TDGame.lastCharIndex = _selectIndex;
		// bg
		_bg.anchorX = 0.0f;
		// With anchorX 0 the background starts at the left edge, and both scales stretch it to
		// fill the screen.
		_bg.x = -Futile.screen.halfWidth;
		_bg.scaleY = Futile.screen.height / _bg.textureRect.height;
		_bg.scaleX = Futile.screen.width / _bg.textureRect.width;		
		
		for (int i = 0; i < _flames.Count; i++)
		{
			TDAnim flame = _flames[i];
			flame.x = -Futile.screen.halfWidth + flameWidth * i;
			flame.y = -Futile.screen.halfHeight;
		}
		
		_tlCorner.anchorX = 0.0f;
		_tlCorner.anchorY = 1.0f;
		_tlCorner.x = -Futile.screen.halfWidth;
		_tlCorner.y = Futile.screen.halfHeight;
		
		_trCorner.anchorX = 1.0f;
		_trCorner.anchorY = 1.0f;
		_trCorner.x = Futile.screen.halfWidth;
		_trCorner.y = Futile.screen.halfHeight;
		
		_blCorner.anchorX = 0.0f;
		_blCorner.anchorY = 0.0f;
		_blCorner.x = -Futile.screen.halfWidth;
		_blCorner.y = -Futile.screen.halfHeight;
		
		_brCorner.anchorX = 1.0f;
		_brCorner.anchorY = 0.0f;
		_brCorner.x = Futile.screen.halfWidth;
		_brCorner.y = -Futile.screen.halfHeight;
		
		// Back and play sit 16 units in from the bottom corners and 8 units up; the half-size
		// terms are needed because buttons are centre-anchored.
		_backButton.x = -Futile.screen.halfWidth + 16.0f + _backButton.sprite.width/2f;
		_backButton.y = -Futile.screen.halfHeight + 8.0f + _backButton.sprite.height/2f;
		
		_playButton.x = Futile.screen.halfWidth - 16.0f - _playButton.sprite.width/2f;
		_playButton.y = -Futile.screen.halfHeight + 8.0f + _playButton.sprite.height/2.0f;
		
		_prevButton.x = -Futile.screen.halfWidth + _prevButton.width;
		// Prev and next sit one button height above the top of the back button.
		_prevButton.y = _backButton.y + _backButton.height + _prevButton.height;

		_nextButton.x = Futile.screen.halfWidth - _nextButton.width;
		_nextButton.y = _prevButton.y;
		
		// The frame hangs from its top edge at y 50, or y 80 in portrait, and most hero elements
		// are placed relative to it.
		_selectFrame.anchorX = 0.5f;
		_selectFrame.anchorY = 1.0f;
		_selectFrame.x = 0.0f;
		_selectFrame.y = 50.0f;
		
		if (Futile.screen.currentOrientation == ScreenOrientation.Portrait || 
		Futile.screen.currentOrientation == ScreenOrientation.PortraitUpsideDown)
		{
			_selectFrame.y = 80.0f;
		}
		
		// Everything below depends on whether the selected hero is unlocked: locked shows the
		// unlock button, cost and stage label, unlocked shows score, stars, XP bar and buy-star.
		bool unlocked = TDGame.unlockedCharList.Contains(_heroes[_selectIndex].typeId);
		
		_unlockButton.isVisible = !unlocked;
		_heroScore.isVisible =  unlocked;
		_unlockCost.isVisible = !unlocked;
		
		
		_buyStarButton.isVisible = unlocked;
		_heroStars.isVisible = unlocked;
		_heroProgFill.isVisible = unlocked;
		_heroProgBg.isVisible = unlocked;
		
		// change up the select frame based on lock
		_selectFrame.element = Futile.atlasManager.GetElementWithName(unlocked ? "char_selected" : "char_selected_locked");
		_playButton.sprite.element = Futile.atlasManager.GetElementWithName(unlocked ? (guildMode ? "button_playarena" : "button_play") : (guildMode ? "button_playarena_off" : "button_play_disabled"));
		// Daily play limit when TDGame.consoleUnlocked is false. "pfday" keeps the day of year of
		// the first visit, "pday" the day of month last seen, and "pcount" the runs played today,
		// reset to 0 when the day of month changes. The limit is consoleFreePlayFirst on the first
		// day and consoleFreePlay afterwards, and once reached the play button shows
		// "button_buygame".
		if(!TDGame.consoleUnlocked){
			if(!PlayerPrefs.HasKey("pfday"))
				PlayerPrefs.SetInt("pfday", (System.DateTime.Now.DayOfYear));
			if(!PlayerPrefs.HasKey("pday"))
				PlayerPrefs.SetInt("pday", (System.DateTime.Now.Day));
			if(!PlayerPrefs.HasKey("pcount"))
				PlayerPrefs.SetInt("pcount", 0);
			if(PlayerPrefs.GetInt("pday")!=System.DateTime.Now.Day){
				PlayerPrefs.SetInt("pday", (System.DateTime.Now.Day));
				PlayerPrefs.SetInt("pcount", 0);
			}
			bool dayOne = false;
			if(PlayerPrefs.GetInt("pfday")==System.DateTime.Now.DayOfYear)
				dayOne = true;
			if(PlayerPrefs.GetInt("pcount")>=(dayOne?TDGame.consoleFreePlayFirst:TDGame.consoleFreePlay)){
				_playButton.sprite.element = Futile.atlasManager.GetElementWithName("button_buygame");
				_playButton.AddBadge("gpad_ouya1");
				
			}
		}
		
		_heroStars.anchorY = 1.0f;
		// Stars hang 58 units below the frame top, and buy-star sits just right of the stars at
		// the same height.
		_heroStars.y = _selectFrame.y - 58;
		_buyStarButton.SetPosition(_heroStars.width/2f + _buyStarButton.sprite.width/2f, _heroStars.y - _buyStarButton.sprite.height/2f);
		
		// Both XP bar sprites are bottom-anchored 4 units below the star row's top, so the bar
		// shares a baseline with the stars.
		_heroProgFill.anchorY =_heroProgBg.anchorY = 0.0f;
		_heroProgBg.y = _heroStars.y - 4.0f;
		_heroProgFill.y = _heroProgBg.y;
		
		_heroName.x = _selectFrame.x;
		_heroName.y = _selectFrame.y - 41;
		
		// remove from stage
		for (int i = 0; i < this._heroes.Count; i++)
		{
			TDCharacter unusedHero = _heroes[i];
			if (unusedHero.container != null)
			{
				unusedHero.RemoveFromContainer();
			}
			FSprite unusedStatue = _statues[i];
			if ( unusedStatue.container != null)
				unusedStatue.RemoveFromContainer();
		}
		
		// get prev / cur / newx
		int prevIndex = _selectIndex - 1;
		// Wraps backwards: with 6 heroes, index 0 has prev 5, and next from 5 is (5 + 1) % 6 = 0.
		if (prevIndex < 0) prevIndex = _heroes.Count - 1;
		
		int nextIndex = (_selectIndex + 1) % _heroes.Count;
		
		TDGame.Log("prev:" + prevIndex + " cur:" + _selectIndex + " next:" + nextIndex);
		
		TDCharacter prevHero = _heroes[prevIndex];
		TDCharacter curHero = _heroes[_selectIndex];
		FSprite statue = _statues[_selectIndex];
		TDCharacter nextHero = _heroes[nextIndex];
		
		// prev/cur/next
		curHero.x = _selectFrame.x;
		curHero.y = _selectFrame.y - 6.0f;
		
		statue.SetAnchor(0.5f, 0.0f);
		statue.SetPosition( curHero.x, curHero.y - 8 );
		
		// Locked heroes show their greyscale statue in place of the animated character.
		if (!unlocked)
		{
			// hide the guy
			AddChild(statue);
		}
		else
		{
			AddChild(curHero);
		}
		curHero.alpha = 1.0f;
		
		// offset to left
		prevHero.x = -Futile.screen.halfWidth - (-Futile.screen.halfWidth  - (_selectFrame.x - (_selectFrame.width/2.0f))) / 2.0f;
		prevHero.y = curHero.y;
		prevHero.alpha = 0.5f;
		
		// offset to right
		nextHero.x = Futile.screen.halfWidth + (-Futile.screen.halfWidth - (_selectFrame.x - (_selectFrame.width/2.0f))) / 2.0f;
		nextHero.y = curHero.y;
		nextHero.alpha = 0.5f;
		
		// If the neighbours would overlap the prev/next buttons, both are lifted to 32 units above
		// the button tops.
		if (prevHero.y < _prevButton.y + _prevButton.height/2.0f + 2)
		{
			prevHero.y = _prevButton.y + _prevButton.height / 2.0f + 32;
			nextHero.y = _prevButton.y + _prevButton.height / 2.0f + 32;
		}
		
		int heroLevel = TDGame.LevelForHero(curHero.typeId);
		
		_heroStars.element = Futile.atlasManager.GetElementWithName("hero_stars" + heroLevel);
		
		// Level 3 is the maximum here, so the XP bar and buy-star button are hidden; otherwise,
		// for unlocked heroes, the fill wipe shows the progress to the next level.
		if (heroLevel == 3) {
			_heroProgBg.isVisible = _heroProgFill.isVisible = false;
			_buyStarButton.isVisible = false;
		}
		else if(unlocked){
			_buyStarButton.isVisible = true;
			_heroProgBg.isVisible = _heroProgFill.isVisible = true;
			_heroProgFill.wipeLeftAmount = TDGame.PercentToNextLevel(curHero.typeId);
		}
		
		_heroName.text = curHero.name;
		
		_infoButton.y = _selectFrame.y - _infoButton.sprite.width/2.0f;
		_infoButton.x = _selectFrame.x + 44.0f + _infoButton.width/2.0f;
		
		// heroScores is indexed by typeId - 1, so type ids start at 1.
		int scoreToShow = TDGame.heroScores[curHero.typeId - 1];
		this._heroScore.SetScore(scoreToShow);
		// Centres the score label horizontally by shifting it left half its width.
		this._heroScore.x = 0.0f - this._heroScore.width / 2.0f;
		this._heroScore.y = _selectFrame.y - 80;
		
		_unlockCost.y = _heroName.y - 14;
		_unlockCost.x = -_unlockCost.width / 2.0f;
		
		int unlockCount = TDGame.unlockedCharList.Count;
		// Unlock price is count squared * 125 - 1500: with 4 unlocked heroes 16 * 125 - 1500 = 500
		// gems, with 6 it is 4500 - 1500 = 3000.
		_unlockCost.SetScore((int)(unlockCount * unlockCount * 0.25f * 500) - 1500);
		
		// Centres the gem and crystal labels as one group 8 units from the top, with a 10-unit
		// gap; HandleUpdate repeats this because the counts and widths change.
		float gemsPad = 10.0f;
		float gemsWid = this._gemLabel.width + this._crystalLabel.width + gemsPad;
		
		this._gemLabel.SetScore( TDGame.gems );
		
		this._gemLabel.x = 0.0f - gemsWid/2.0f - gemsPad/2.0f;
		this._gemLabel.y = Futile.screen.halfHeight - 8;
		
		this._crystalLabel.x = this._gemLabel.x + this._gemLabel.width + gemsPad/2.0f;
		this._crystalLabel.y = this._gemLabel.y;
		
		_boostsTitle.y = this._gemLabel.y - 30;
		
		
		_boostAttack.anchorY = _boostShield.anchorY =  _boostParty.anchorY = _boostVital.anchorY = _boostSwift.anchorY = 1.0f;
		_boostAttackFrame.anchorY = _boostShieldFrame.anchorY = _boostPartyFrame.anchorY = _boostVitalFrame.anchorY = _boostSwiftFrame.anchorY = 1.0f;
		
		// Fill frames are refreshed each layout because boost uses can change between visits.
		_boostAttackFrame.element = Futile.atlasManager.GetElementWithName("boostfill_"+TDGame.GetBoostsLeft(_boostAttack.sprite.element.name)+"_");
		_boostShieldFrame.element = Futile.atlasManager.GetElementWithName("boostfill_"+TDGame.GetBoostsLeft(_boostShield.sprite.element.name)+"_");
		_boostPartyFrame.element = Futile.atlasManager.GetElementWithName("boostfill_"+TDGame.GetBoostsLeft(_boostParty.sprite.element.name)+"_");
		_boostVitalFrame.element = Futile.atlasManager.GetElementWithName("boostfill_"+TDGame.GetBoostsLeft(_boostVital.sprite.element.name)+"_");
		_boostSwiftFrame.element = Futile.atlasManager.GetElementWithName("boostfill_"+TDGame.GetBoostsLeft(_boostSwift.sprite.element.name)+"_");
		
		
		_unlockButton.anchorY = 1.0f;
		_unlockButton.y = _selectFrame.y - _selectFrame.height - 0.5f;
		// MoveToTop keeps the unlock button and its cost drawn above the hero, statue and frame.
		_unlockButton.MoveToTop();
		
		_unlockCost.y = _unlockButton.y - 8;
		_unlockCost.MoveToTop();
		
		_pageNum.SetPosition(0.0f, -Futile.screen.halfHeight + 8.0f);
		// Shown 1-based, e.g. index 0 of 8 heroes reads "1 of 8".
		_pageNum.text = (_selectIndex+1) + " of " + _heroes.Count;
		
		// The stage name cycles through TDGame.stageNames and the number counts full passes: with
		// 5 names, index 9 gives |9 - 3| = 6, so name 1 and number 6 / 5 + 1 = 2.
		string unlockLevelName = TDGame.stageNames[ (System.Math.Abs(_selectIndex - 3)) % TDGame.stageNames.Length];
		int unlockLevelNum = (System.Math.Abs(_selectIndex - 3)) / TDGame.stageNames.Length + 1;
		string unlockLevelStr = unlockLevelName + " " + unlockLevelNum;
		
		_unlockLvlLbl.text = unlockLevelStr;
		_unlockLvlLbl.y = _unlockButton.y + 6;
		_unlockLvlLbl.isVisible = !unlocked;
		
		// Five boost slots sit one slot width apart centred on swiftness, in the order party,
		// vitality, swiftness, shield, attack; portrait uses one button width per slot, landscape
		// one and a half. When the party button has no container the row shifts left by half a
		// slot. Each fill frame sits on its button.
		if (Futile.screen.currentOrientation == ScreenOrientation.Portrait || 
		Futile.screen.currentOrientation == ScreenOrientation.PortraitUpsideDown)
		{
	        float boostsY = _boostsTitle.y-10.0f;
	        
	        float boostsW = _boostAttack.width * 1.0f;
	        float boostsOff = _boostParty.container == null ? -boostsW/2.0f : 0.0f;
	        
	        _boostSwift.SetPosition(0.0f+boostsOff, boostsY);
	        _boostSwiftFrame.SetPosition(_boostSwift.x, _boostSwift.y);
	        
	        _boostVital.SetPosition(-boostsW+boostsOff, boostsY);
	        _boostVitalFrame.SetPosition(_boostVital.x, _boostVital.y);
	        
	        _boostParty.SetPosition(-boostsW*2+boostsOff, boostsY);
	        _boostPartyFrame.SetPosition(_boostParty.x, _boostParty.y);
	        
	        _boostShield.SetPosition(boostsW+boostsOff, boostsY);
	        _boostShieldFrame.SetPosition(_boostShield.x, _boostShield.y);
	        
	        _boostAttack.SetPosition(boostsW*2+boostsOff, boostsY);
	        _boostAttackFrame.SetPosition(_boostAttack.x, _boostAttack.y);

			// In portrait the page number moves up to sit 70 units below the unlock button.
			_pageNum.y = _unlockButton.y - (70);
		}
		else
		{
	        float boostsY = _boostsTitle.y-10.0f;
	        
	        float boostsW = _boostAttack.width * 1.5f;
	        
	        float boostsOff = _boostParty.container == null ? -boostsW/2.0f : 0.0f;
	        
	        _boostSwift.SetPosition(0.0f+boostsOff, boostsY);
	        _boostSwiftFrame.SetPosition(_boostSwift.x, _boostSwift.y);
	        
	        _boostVital.SetPosition(-boostsW+boostsOff, boostsY);
	        _boostVitalFrame.SetPosition(_boostVital.x, _boostVital.y);
	        
	        _boostParty.SetPosition(-boostsW*2+boostsOff, boostsY);
	        _boostPartyFrame.SetPosition(_boostParty.x, _boostParty.y);
	        
	        _boostShield.SetPosition(boostsW+boostsOff, boostsY);
	        _boostShieldFrame.SetPosition(_boostShield.x, _boostShield.y);
	        
	        _boostAttack.SetPosition(boostsW*2+boostsOff, boostsY);
	        _boostAttackFrame.SetPosition(_boostAttack.x, _boostAttack.y);
		}
		
		// Icons are 38 units apart with a one-slot gap where the selected hero would be. With
		// index 2 the offset is -95, so icons 0, 1, 3, 4 land at -95, -57, 57, 95, and each
		// shrinks by 0.1 per step away from the selection.
		float heroTinyScale = 38.0f;
        float heroTinyOffByHalf = _selectIndex*-heroTinyScale - heroTinyScale/2.0f;
        
        for (int i = 0; i < _tinyheroes.Count; i++) {
		    int index = System.Math.Abs(i-_selectIndex);
		    FSprite tinyHere = _tinyheroes[i];
		    tinyHere.y = curHero.y + 40;
		    tinyHere.x = heroTinyOffByHalf + i*heroTinyScale + (i>_selectIndex?heroTinyScale:0.0f);
		    tinyHere.scale = 1.5f - (index * 0.1f);
		    // The selected hero's icon and all icons in guild mode are hidden.
		    tinyHere.isVisible = (guildMode || i == _selectIndex) ? false : true;
		}
		
		Time.timeScale = 1.0f;
		
		// When the highlight was on the unlock/buy-star row it is moved off, since the new hero
		// may show the other button or neither: to Play in guild mode, otherwise to the prev/next
		// row.
		if (_btnLvlIdx == 2) {
		    if (guildMode) {
		        foreach (TDButton temp in _buttons) {
		            temp.sprite.alpha = 0.5f;
		        }
		        _playButton.sprite.alpha = 1.0f;
		        _btnIdx = 1;
		        _btnLvlIdx = 0;
		        _btnSelIdx = _buttons.IndexOf(_playButton);
		        return;
		    }
		    foreach (TDButton temp in _buttons) {
		        temp.sprite.alpha = 0.5f;
		    }
		    _prevButton.sprite.alpha = 1.0f;
		    _nextButton.sprite.alpha = 1.0f;
		    _btnIdx = 1;
		    _btnLvlIdx = 1;
		    _btnSelIdx =  _buttons.IndexOf(_playButton);
        }
	}
	
	/// <summary>
	/// Per-frame handler registered in HandleAddedToStage. It refreshes animation and currency
	/// every other frame, then, unless a dialog or the tip is up, reads one directional or select
	/// input and updates the highlighted row and button.
	/// </summary>
	void HandleUpdate ()
	{
		// Halves the animation and label refresh rate by running only on even frame counts.
		if (_animateFrame % 2 == 0)
		{
			_heroes[_selectIndex].Animate();
			
			
			float gemsPad = 10.0f;
			
			this._gemLabel.SetScore( TDGame.gems );
			this._crystalLabel.SetScore( TDGame.crystals );
			
			float gemsWid = this._gemLabel.width + this._crystalLabel.width + gemsPad;
			
			this._gemLabel.x = 0.0f - gemsWid/2.0f - gemsPad/2.0f;
			this._gemLabel.y = Futile.screen.halfHeight - 8;
			
			this._crystalLabel.x = this._gemLabel.x + this._gemLabel.width + gemsPad/2.0f;
			this._crystalLabel.y = this._gemLabel.y;
		}
		_animateFrame++;
		
		// Input goes to the open dialog, not this page.
		if (TDDialogQueue.currentDialog() != null) {
            return;
        }
		
		if (Input.anyKey && _heroTip != null)
		{
			HandleTipButton(_heroTip);
			return;
		}
		
		// Editor-only shortcuts: Shift+X gives the selected hero 1000 XP and Shift+U unlocks it,
		// each followed by a relayout.
		if(Application.platform == RuntimePlatform.OSXEditor){ // debug mods
		    if (Input.GetKey(KeyCode.LeftShift) 
		    ||  Input.GetKey(KeyCode.RightShift)
		    ){
		       if (Input.GetKeyDown(KeyCode.X)) {
		            TDGame.AddXPForHero( _heroes[_selectIndex].typeId, 1000 );
		            DoLayout();
		        } else if(Input.GetKeyDown(KeyCode.U)){
		            TDGame.unlockedChars[ _heroes[_selectIndex].typeId ] = true;
		            TDGame.unlockedCharList.Add(_heroes[_selectIndex].typeId);
		            DoLayout();
		        }
		    }
		}
		
		// Right and left change hero on any row above the bottom one (not in guild mode), then
		// re-highlight the current row; on the bottom row they switch between Play and Back. On
		// the prev/next row the highlight shows both arrows while the select target stays Play.
		if (_acceptKeyMovement && NBUtils.rightSelected(false)) {
            _acceptKeyMovement = false;
            if (_btnLvlIdx > 0) {
                if (!guildMode)
                HandleNextButton(null);
            }
            if (_btnLvlIdx == 1) {
                foreach (TDButton temp in _buttons) {
                    temp.sprite.alpha = 0.5f;
                }
                _prevButton.sprite.alpha = 1.0f;
                _nextButton.sprite.alpha = 1.0f;
                _btnIdx = 1;
                _btnSelIdx =  _buttons.IndexOf(_playButton);
            }
            else if (_btnLvlIdx == 2) {
                if (!_unlockButton.isVisible) {                    
                    _buyStarButton.sprite.alpha = 1.0f;
                    _btnSelIdx = _buttons.IndexOf(_buyStarButton);
                } else {
                    _unlockButton.sprite.alpha = 1.0f;
                    _btnSelIdx = _buttons.IndexOf(_unlockButton);
                }
            }
            else if (_btnLvlIdx == 0) {
                foreach (TDButton temp in _buttons) {
                    temp.sprite.alpha = 0.5f;
                }
                _playButton.sprite.alpha = 1.0f;
                _btnIdx = 1;
                _btnSelIdx =  _buttons.IndexOf(_playButton);
            }
        } else if (_acceptKeyMovement && NBUtils.leftSelected(false)) {
            _acceptKeyMovement = false;
            if (_btnLvlIdx > 0 ) {
                if (!guildMode)
                HandlePrevButton(null);
            }
            if (_btnLvlIdx == 1) {
                foreach (TDButton temp in _buttons) {
                    temp.sprite.alpha = 0.5f;
                }
                _prevButton.sprite.alpha = 1.0f;
                _nextButton.sprite.alpha = 1.0f;
                _btnIdx = 1;
                _btnSelIdx =  _buttons.IndexOf(_playButton);
            }
            else if (_btnLvlIdx == 2) {
                if (!_unlockButton.isVisible) {
                    _buyStarButton.sprite.alpha = 1.0f;
                    _btnSelIdx = _buttons.IndexOf(_buyStarButton);
                } else {
                    _unlockButton.sprite.alpha = 1.0f;
                    _btnSelIdx = _buttons.IndexOf(_unlockButton);
                }
                
            }
            else if (_btnLvlIdx == 0) {
                foreach (TDButton temp in _buttons) {
                    temp.sprite.alpha = 0.5f;
                }
                _backButton.sprite.alpha = 1.0f;
                _btnIdx = 0;
                _btnSelIdx =  _buttons.IndexOf(_backButton);
            }
            
        } else if (_acceptKeyMovement && NBUtils.downSelected(false)) {
            _acceptKeyMovement = false;
	        foreach (TDButton temp in _buttons) {
	            temp.sprite.alpha = 0.5f;
	        }
	        if (guildMode && _btnLvlIdx == 2) {
                _btnLvlIdx = 1;
            } else if (guildMode && _btnLvlIdx == 3 && !_unlockButton.isVisible && !_buyStarButton.isVisible) {
                _btnLvlIdx = 1;
            }
            //Middle
            if (_btnLvlIdx == 1 || _btnLvlIdx == 0) {
                if (_btnIdx == 1) {
                    _playButton.sprite.alpha = 1.0f;
                    _btnSelIdx = _buttons.IndexOf(_playButton);
                } else {
                    _backButton.sprite.alpha = 1.0f;
                    _btnSelIdx = _buttons.IndexOf(_backButton);
                }
                _btnLvlIdx = 0;
            } 
            else if (_btnLvlIdx == 2) {
                _nextButton.sprite.alpha = 1.0f;
                _prevButton.sprite.alpha = 1.0f;
                _btnSelIdx = _buttons.IndexOf(_playButton);
                _btnIdx = 1;
                _btnLvlIdx = 1;
            } 
            else if (_btnLvlIdx == 3) {
                if (!_unlockButton.isVisible && !_buyStarButton.isVisible) {
                    _nextButton.sprite.alpha = 1.0f;
                    _prevButton.sprite.alpha = 1.0f;
                    _btnSelIdx = _buttons.IndexOf(_playButton);
                    _btnIdx = 1;
                    _btnLvlIdx = 1;
                    return;
                }
                
                if (!_unlockButton.isVisible) {
                    _buyStarButton.sprite.alpha = 1.0f;
                    _btnSelIdx = _buttons.IndexOf(_buyStarButton);
                } else {
                    _unlockButton.sprite.alpha = 1.0f;
                    _btnSelIdx = _buttons.IndexOf(_unlockButton);
                }
                _btnLvlIdx = 2;
            } 
        } else if (_acceptKeyMovement && NBUtils.upSelected(false)) {
            _acceptKeyMovement = false;
	        foreach (TDButton temp in _buttons) {
	            temp.sprite.alpha = 0.5f;
	        }
	        if (guildMode && _btnLvlIdx == 0) {
                _btnLvlIdx = 1;
            }
            //Middle
            if (_btnLvlIdx == 0) {
                _nextButton.sprite.alpha = 1.0f;
                _prevButton.sprite.alpha = 1.0f;
                _btnSelIdx = _buttons.IndexOf(_playButton);
                _btnIdx = 1;
                _btnLvlIdx = 1;
            } 
            else if (_btnLvlIdx == 1 && (_unlockButton.isVisible || _buyStarButton.isVisible)) {
                 if (!_unlockButton.isVisible) {
                    _buyStarButton.sprite.alpha = 1.0f;
                    _btnSelIdx = _buttons.IndexOf(_buyStarButton);
                } else {
                    _unlockButton.sprite.alpha = 1.0f;
                    _btnSelIdx = _buttons.IndexOf(_unlockButton);
                }
                _btnLvlIdx = 2;
            }
            else if (_btnLvlIdx == 2 || _btnLvlIdx == 3 || (_btnLvlIdx == 1 && !_unlockButton.isVisible && !_buyStarButton.isVisible)) {
                 _infoButton.sprite.alpha = 1.0f;
                _btnSelIdx = _buttons.IndexOf(_infoButton);
                _btnLvlIdx = 3;
            }
        }  else if (NBUtils.selectSelected(false)) {
            if (_btnSelIdx == _buttons.IndexOf(_playButton)) {
                HandlePlayButton(_playButton);
            } else if (_btnSelIdx ==  _buttons.IndexOf(_backButton)) {
                HandlBackButton(_backButton);
            } else if (_btnSelIdx ==  _buttons.IndexOf(_prevButton)) {
                HandlePrevButton(_prevButton);
            } else if (_btnSelIdx ==  _buttons.IndexOf(_nextButton)) {
                HandleNextButton(_nextButton);
            } else if (_btnSelIdx ==  _buttons.IndexOf(_unlockButton)) {
                HandleUnlockButton(_unlockButton);
            } else if (_btnSelIdx ==  _buttons.IndexOf(_buyStarButton)) {
                HandleBuyStarButton(_buyStarButton);
            } else if (_btnSelIdx ==  _buttons.IndexOf(_infoButton)) {
                HandleInfoButton(_infoButton);
            }
        } else if(NBUtils.backSelected(false)){
		    HandlBackButton (_backButton);
		}	
		
		if (Input.anyKey && TDDialogQueue.currentDialog() != null) {
		    return;
		}
		// The next directional move is accepted only once the stick or keys return to centre.
		if (NBUtils.axisCenter()){
		    _acceptKeyMovement = true;
		}
	}
	
	/// <summary>
	/// Steps back one hero, wrapping from 0 to the last, then relays out; the button argument is
	/// unused, so HandleUpdate passes null.
	/// </summary>
	void HandlePrevButton (TDButton button)
	{
		_selectIndex -= 1;
		if (_selectIndex < 0) _selectIndex = _heroes.Count - 1;
		
		DoLayout();
	}
	
	void HandleNextButton (TDButton button)
	{
		// Steps forward one hero, wrapping from the last back to 0.
		_selectIndex = ((_selectIndex+1) % _heroes.Count);
		
		DoLayout();
	}
	
	void HandlBackButton (TDButton button)
	{
		Dictionary<string,object> args = new Dictionary<string,object>();
		TDGame.instance.GoToPage(TDPageType.MainMenu, args);
	}
	
	/// <summary>
	/// Offers the next star level for the selected hero unless it is already at level 3; with too
	/// few gems the second dialog button becomes "Get Gems" instead of "Upgrade".
	/// </summary>
	void HandleBuyStarButton (TDButton button)
	{
		TDCharacter hero = _heroes[_selectIndex];
		int level = TDGame.LevelForHero(hero.typeId);
		
		if (level >= 3) return;
		
		int gemsForNextLevel = TDGame.GemsToBuyNextLevel(hero.typeId);
		
		bool notEnoughGems = gemsForNextLevel > TDGame.gems;
		
		string bodyMessage = "Upgrade " + hero.name + " to " + (level+1) + " stars for "+gemsForNextLevel+" gems?";
		
		TDDialog dlg = new TDDialog(bodyMessage,
				notEnoughGems ? "Cancel,Get Gems" : "Cancel,Upgrade", 
				false);
		
		dlg.SignalSelection += HandleBuyStarDialog;
		TDDialogQueue.addDialog(dlg);
	}
	
	void HandleBuyStarDialog (TDDialog dlg)
	{
		// Index 1 is the second dialog button, "Upgrade" or "Get Gems"; the gem check is repeated
		// here because the balance may have changed while the dialog was open.
		if (dlg.buttonIdx == 1)
		{
			TDCharacter hero = _heroes[_selectIndex];
			int level = TDGame.LevelForHero(hero.typeId);
			
			int gemsForNextLevel = TDGame.GemsToBuyNextLevel(hero.typeId);
			
			if (gemsForNextLevel > TDGame.gems)
			{
				TDGame.instance.ShowPurchasePage(1);
			}
			else
			{
				// Gems are spent and the level raised before the character is rebuilt, so the new
				// TDCharacter is created at the new level.
				TDGame.gems -= gemsForNextLevel;	
				_gemLabel.SetScore(TDGame.gems);				
				TDGame.UpgradeHeroToLevel(hero.typeId, level+1);
				
				TDCharacter newHero = new TDCharacter(TDCharacterType.Hero, hero.typeId);
				newHero.scale = hero.scale;
				int changeIndex = _heroes.IndexOf(hero);
				// Insert then Remove keeps the replacement at the same index as the old hero, so
				// the parallel lists stay aligned.
				_heroes.Insert(changeIndex, newHero);
				_heroes.Remove(hero);
				hero.RemoveFromContainer();
				
				FSprite tinyHero = _tinyheroes[changeIndex];
				// The tiny icon switches to the art for the new level, e.g. level 1 to 2 for type
				// 4 gives "hero4-2_d2".
				string levelSuffix = "-"+(level + 1);
				string newImageName = "hero"+hero.typeId+levelSuffix+"_d2";
				tinyHero.element = Futile.atlasManager.GetElementWithName(newImageName);
				DoLayout();
				TDGame.instance.SaveGameData();
				NBSoundManager.PlaySound("hero_unlock");
				// Reopens the info dialog so the player sees the newly lit level row.
				HandleInfoButton(_infoButton);
			}
		}
	}
	
	void HandleUnlockButton (TDButton button)
	{
		
		// Asks whether to buy the locked hero now, naming the stage shown in _unlockLvlLbl; the
		// dialog text reuses the labels DoLayout already filled in.
		int index = this._selectIndex;
		
		TDGame.Log("Unlock Button Tapped: "+index);
		int typeId = _heroes[_selectIndex].typeId;
		
		// Type ids 2, 8, 11 and 14 get "her" in the dialog text, all others "him".
		string m = typeId == 2 || typeId == 8 || typeId == 11 || typeId == 14 ? "her":"him";
		
		TDDialog dlg = new TDDialog(this._heroName.text + " can be unlocked by beating " + this._unlockLvlLbl.text +
		", or you can purchase "+m+" now!", "Cancel,Purchase!", false);
		
		dlg.data = button;
		dlg.SignalSelection += HandlePurchaseDialog;
		TDDialogQueue.addDialog(dlg);
	}
	
	/// <summary>
	/// On "Purchase!" builds a per-platform product id from the hero's typeId and hands it to
	/// NBPurchaseManager; on any other platform a notice is shown instead.
	/// </summary>
	void HandlePurchaseDialog(TDDialog dlg){
		if(dlg.buttonIdx==1){
			var hero = _heroes[_selectIndex];
			
			string heroIAPstring = null;
			if( Application.platform == RuntimePlatform.IPhonePlayer )
			{
				heroIAPstring = 
					"ios.nimblequest.iap.hero" + hero.typeId;
			} else if( Application.platform == RuntimePlatform.OSXPlayer )
			{
				heroIAPstring = 
					"mac.nimblequest.iap.hero" + hero.typeId;
			} else if( Application.platform == RuntimePlatform.Android )
			{
				heroIAPstring = 
					"play.nimblequest.iap.hero" + hero.typeId;
			}
			
			if (heroIAPstring == null)
			{
				TDDialogQueue.addDialog(new TDDialog("Not available on this platform, sorry!", "Continue", false));
				return;
			}
			
			NBPurchaseManager.MakePurchase(heroIAPstring);
		}
	}
	
	/// <summary>
	/// Does nothing for locked heroes. Otherwise it applies the same daily play check as DoLayout,
	/// and when the limit is reached it shows the limit dialog instead of starting.
	/// </summary>
	void HandlePlayButton (TDButton button)
	{
		if (TDGame.unlockedCharList.Contains(_heroes[_selectIndex].typeId))
		{
			if(!TDGame.consoleUnlocked){
				if(!PlayerPrefs.HasKey("pfday"))
					PlayerPrefs.SetInt("pfday", (System.DateTime.Now.DayOfYear));
				if(!PlayerPrefs.HasKey("pday"))
					PlayerPrefs.SetInt("pday", (System.DateTime.Now.Day));
				if(!PlayerPrefs.HasKey("pcount"))
					PlayerPrefs.SetInt("pcount", 0);
				if(PlayerPrefs.GetInt("pday")!=System.DateTime.Now.Day){
					PlayerPrefs.SetInt("pday", (System.DateTime.Now.Day));
					PlayerPrefs.SetInt("pcount", 0);
				}
				bool dayOne = false;
				if(PlayerPrefs.GetInt("pfday")==System.DateTime.Now.DayOfYear)
					dayOne = true;
				if(!TDGame.consoleUnlocked){
					if(PlayerPrefs.GetInt("pcount")>=(dayOne?TDGame.consoleFreePlayFirst:TDGame.consoleFreePlay)){
						TDDialog dlg = new TDDialog("You have reached the daily play limit. Come back tomorrow or unlock the Full Game.","OK,Unlock",false);
						dlg.SignalSelection += HandleUnlockGame;
						TDDialogQueue.addDialog(dlg);
						return;
					}
				}
			}
			
			// Guild mode asks for arena confirmation; playButtonConfirm then charges and starts
			// the run.
			if (guildMode)
			{
				TDDialog dlg = new TDDialog("Fight for your Guild's honor in the arena for "+CostForArena()+" token?", "No,Yes", false);
				dlg.SignalSelection += playButtonConfirm;
				TDDialogQueue.addDialog(dlg);
				return;
			}

			TDGame.Log("Start game with hero id:" + _heroes[_selectIndex].typeId);
			// The chosen hero is added to TDGame.party before changing page.
			TDGame.party.Add ( _heroes[_selectIndex].typeId ); // overhead!	

			Dictionary<string,object> args = new Dictionary<string,object>();
			// Each started run adds one to today's play count used by the daily limit.
			PlayerPrefs.SetInt("pcount", PlayerPrefs.GetInt("pcount")+1);
			TDGame.instance.GoToPage(TDPageType.ResultPage,args);
		}
	}
	/// <summary>
	/// On "Yes" charges CostForArena crystals and starts a guild run; with too few crystals it
	/// shows a dialog routed to TDPurchasePage.HandleCancelToIAP with data 0.
	/// </summary>
	public void playButtonConfirm(TDDialog dlg)
	{
		if (dlg.buttonIdx == 1)
		{
			if (TDGame.crystals < CostForArena())
			{				
				TDDialog dlgNew = new TDDialog(
					"You do not have enough tokens, sorry!", "Get Tokens,Continue", false);
					
				dlgNew.SignalSelection += TDPurchasePage.HandleCancelToIAP;
				dlgNew.data = 0;
				TDDialogQueue.addDialog(dlgNew);
			}
			else
			{
				TDGame.crystals -= CostForArena();
				NBSoundManager.PlaySound("crystal_pickup");
				TDGame.Log("Start game with hero id:" + _heroes[_selectIndex].typeId);
				TDGame.party.Add ( _heroes[_selectIndex].typeId ); // overhead!	
				
				Dictionary<string,object> args = new Dictionary<string,object>();
				// Passes guild mode on to the next page.
				args["guildmode"] = 1;

				TDGame.flurryLogEvent("Arena_Played");

				PlayerPrefs.SetInt("pcount", PlayerPrefs.GetInt("pcount")+1);
				TDGame.instance.GoToPage(TDPageType.ResultPage,args);
			}
		}
	}
	
	/// <summary>
	/// Hooks layout to orientation and resize and input to the frame update only while the page is
	/// on stage; HandleRemovedFromStage removes the same handlers.
	/// </summary>
	public override void HandleAddedToStage ()
	{
		Futile.screen.SignalOrientationChange += DoLayout;
		Futile.screen.SignalResize += HandleResize;
		Futile.instance.SignalUpdate += HandleUpdate;
		
		base.HandleAddedToStage ();
	}
	
	/// <summary>
	/// Unhooks first so no handler runs against a page that is leaving, then completes any running
	/// tween chains, including the buy-star pulse.
	/// </summary>
	public override void HandleRemovedFromStage ()
	{	
		Futile.screen.SignalOrientationChange -= DoLayout;
		Futile.screen.SignalResize -= HandleResize;
		Futile.instance.SignalUpdate -= HandleUpdate;
		
		if (_chainNext != null) _chainNext.complete();
		if (_chainPrev != null) _chainPrev.complete();
		if (chainBtn != null) chainBtn.complete();
		base.HandleRemovedFromStage ();
	}
		
		public void HandleUnlockGame (TDDialog dlg)
		{
			if (dlg.buttonIdx == 1)
			{
			}
		}
		
		public override void Update ()
		{
			
		}
	
}
