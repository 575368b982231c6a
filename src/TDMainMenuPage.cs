/*
 * Builds and runs a title menu screen: a stretched background, a row of additive fire animations
 * along the bottom, four corner pieces, a logo and a set of buttons, all placed by DoLayout for
 * portrait or landscape. Start creates the sprites, fills the _buttons list used for keyboard and
 * gamepad navigation, then calls DoLayout, which rebuilds the flames through DoFlames before
 * placing everything else. While the page is on stage, HandleUpdate reads directional, select and
 * back input each frame to move the highlight, activate the chosen button or offer a quit dialog.
 * The orientation and resize signals rerun DoLayout, and removal from stage unsubscribes and
 * completes any running tween chains.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

public class TDMainMenuPage : TDPage {

    private FSprite _bg;
    
    private FContainer _flameContain;
    /// <summary>
    /// Width of one fire frame in pixels, read from a throwaway sprite in DoFlames and used as the
    /// horizontal step between flame animations.
    /// </summary>
    int flameWidth;
    private FSprite _tlCorner, _trCorner, _blCorner, _brCorner;

    private FSprite _logo;

    private TDButton _playButton;

    private TDButton _questButton;

    private TDButton _shopButton;
    
    private TDButton _optionsButton;
    
    private TDButton _awardsButton;
    
    private TDButton _gamesButton;

    private TDButton _videoButton;

    private FSprite _copyright;

    /// <summary>
    /// Looping pulse tweens; each stays null unless its condition in Start or HoverButton creates
    /// it, and HandleRemovedFromStage completes only the non-null ones.
    /// </summary>
    TweenChain chainBtn;
    TweenChain chainBadge;
    TweenChain chainLbl;
    TweenChain chainBtnLbl;

    List<TDAnim> _flames = new List<TDAnim>();

    /// <summary>
    /// Navigation order for keyboard and gamepad input: quest, options, shop, then games, then play
    /// last; awards is added only when hasStats is true.
    /// </summary>
    List<TDButton> _buttons = new List<TDButton>();
    /// <summary>
    /// Index into _buttons of the highlighted button, kept between 0 and Count - 1 by the left and
    /// right wraparound in HandleUpdate.
    /// </summary>
    int _btnIdx;

    /// <summary>
    /// Cleared after each directional step and set again only when NBUtils.axisCenter() returns
    /// true, so a held direction moves the highlight one step instead of one step per frame.
    /// </summary>
    private bool _acceptKeyMovement = true;

    public TDMainMenuPage(Dictionary<string, object> args) : base(args) {
        TDGame.Log("TDMainMenuPage()");
    }
    
    public override void Start () {
        
        _bg = new FSprite("bg_gradient");
        AddChild(_bg);

        _flameContain = new FContainer();
        AddChild(_flameContain);

        _tlCorner = new FSprite("corner_topleft");
        AddChild(_tlCorner);
        _trCorner = new FSprite("corner_topright");
        AddChild(_trCorner);
        _blCorner = new FSprite("corner_bottomleft");
        AddChild(_blCorner);
        _brCorner = new FSprite("corner_bottomright");
        AddChild(_brCorner);
        
        _logo = new FSprite("logo");
        AddChild(_logo);
        
        // The play button is built here but added to the page last in Start, after DoLayout, so it
        // is drawn above the other children.
        _playButton = new TDButton("button_play", null, "clickSound");
        _playButton.SignalRelease += HandlePlayButton;
        if (TDGame.tutorial) {
            Tween t = new Tween(_playButton, 0.5f, new TweenConfig().floatProp("scale", 1.1f));
            Tween t2 = new Tween(_playButton, 0.5f, new TweenConfig().floatProp("scale", 1f));
            
            // Iterations of -1 with PingPong make the pulse run without end until
            // HandleRemovedFromStage completes it; only the tutorial gets this pulse.
            chainBtn = new TweenChain().setIterations(-1, LoopType.PingPong);
            chainBtn.append(t).append(t2);
            chainBtn.play();
        }
        
        _questButton = new TDButton("button_quests");
        AddChild(_questButton);
        _questButton.SignalRelease += HandleQuestButton;

        _shopButton = new TDButton("button_shop");
        AddChild(_shopButton);
        _shopButton.SignalRelease += HandleShopButton;

        // Badge count comes from the shop; it is shown only when positive and the tutorial is not
        // active, and then pulses like the play button.
        int noneUnlocked = TDShopPage.AffordableUnlockableItems();
        if (noneUnlocked > 0 && !TDGame.tutorial) {
            FSprite badgeBG = new FSprite("shopbadge");
            FLabel badgeLabel = new FLabel("TDGameFont", noneUnlocked.ToString());
            _shopButton.AddChild(badgeBG);
            _shopButton.AddChild(badgeLabel);

            // position. (12, 44)
            badgeBG.SetPosition(12, 44);
            // The label sits one pixel left of and below the badge centre.
            badgeLabel.SetPosition(badgeBG.x - 1, badgeBG.y - 1);

            Tween t3 = new Tween(badgeBG, 0.5f, new TweenConfig().floatProp("scale", 1.25f));
            Tween t4 = new Tween(badgeBG, 0.5f, new TweenConfig().floatProp("scale", 1f));
            
            chainBadge = new TweenChain().setIterations(-1, LoopType.PingPong);
            chainBadge.append(t3).append(t4);
            chainBadge.play();

            Tween t5 = new Tween(badgeLabel, 0.5f, new TweenConfig().floatProp("scale", 1.25f));
            Tween t6 = new Tween(badgeLabel, 0.5f, new TweenConfig().floatProp("scale", 1f));
            
            chainLbl = new TweenChain().setIterations(-1, LoopType.PingPong);
            chainLbl.append(t5).append(t6);
            chainLbl.play();
        }
        
        _optionsButton = new TDButton("button_options");
        AddChild(_optionsButton);
        _optionsButton.SignalRelease += HandleOptionsButton;
        
        bool hasStats = false;
        // Awards and video buttons are created but never added as children here, so their
        // container stays null and DoLayout treats them as absent.
        _awardsButton = new TDButton("button_stats");

        bool hasMoreGames = false;
        _gamesButton = new TDButton("button_games");
        hasMoreGames = true;
        AddChild(_gamesButton);
        _gamesButton.SignalRelease += HandleGamesButton;
        
        _videoButton = new TDButton("button_videos");
        
        _buttons.Add(_questButton);
        _buttons.Add(_optionsButton);
        _buttons.Add(_shopButton);
        Debug.Log(_buttons.Count);
        if (hasStats) {
            _buttons.Add(_awardsButton);
        }
        if (hasMoreGames) {
            _buttons.Add(_gamesButton);
        }
        Debug.Log(_buttons.Count);
        _buttons.Add(_playButton);
        // Highlight starts on play, the last entry, which is index 4 with the default list of
        // quest, options, shop, games and play.
        _btnIdx = _buttons.IndexOf(_playButton);
        
        DoLayout();
        
        if (!NBSoundManager.IsPlayingMusic()) {
            NBSoundManager.PlayMusic("title");
        }
        AddChild(_playButton);
    }

    /// <summary>
    /// Pulses the highlighted button between 1.05 and 0.95 scale. The chain goes in chainBtnLbl so
    /// removal from stage can complete it.
    /// </summary>
    void HoverButton() {
        TDButton b = _buttons[_btnIdx];
        
        Tween t5 = new Tween(b, 0.3f, new TweenConfig().floatProp("scale", 1.05f));
        Tween t6 = new Tween(b, 0.3f, new TweenConfig().floatProp("scale", 0.95f));
            
        chainBtnLbl = new TweenChain().setIterations(-1, LoopType.PingPong);
        chainBtnLbl.append(t5).append(t6);
        chainBtnLbl.play();
    }

    void HandleResize(bool fromOrientation) {
        DoLayout();
    }
    
    void DoFlames() {
        // The increment and decrement cancel, so i stays 0 and each pass removes the first flame
        // until the list is empty; this clears flames from an earlier layout before new ones are
        // built.
        for (int i = 0; i < _flames.Count; i++, i--) {
            TDAnim a = _flames[i];
            _flameContain.RemoveChild(a);
            _flames.Remove(a);
        }

        _flameContain.SetPosition(0, 0);
                
        // Using the larger screen side gives enough flames to span the bottom edge in either
        // orientation without rebuilding for width alone.
        int maxScreenWidth = (int)((Futile.screen.width > Futile.screen.height) ? Futile.screen.width : Futile.screen.height);
        // This sprite is only measured for its width and is never added to the page.
        FSprite flame = new FSprite("firewall_1");
        flameWidth = (int)flame.width;

        // Example: on a 1024x768 screen with 200-pixel frames, ceil(1024/200) = 6 flames are made.
        for (int i = 0; i < Math.Ceiling((float)maxScreenWidth / (float)flameWidth); i++) {
            TDAnim flame2 = new TDAnim("firewall_");
            flame2.loop = true;
            flame2.SetAnchor(0, 0);
            flame2.shader = FShader.Additive;
            _flameContain.AddChild(flame2);
            _flames.Add(flame2);
        }

        for (int i = 0; i < _flames.Count; i++) {
            TDAnim fl = _flames[i];
            // Flames are anchored at their bottom-left and laid edge to edge from the left screen
            // edge; in the example above the x values run -512, -312 up to 488.
            fl.x = -Futile.screen.halfWidth + (flameWidth * i);
            fl.y = -Futile.screen.halfHeight;
        }
    }
    
    void DoLayout() {
        DoFlames();

        _bg.anchorX = 0f;
        _bg.x = -Futile.screen.halfWidth;
        // Scaling by screen size over texture size stretches the background to fill the screen; a
        // 32-pixel-high texture on a 768-pixel-high screen gets scaleY 24.
        _bg.scaleY = Futile.screen.height / _bg.textureRect.height;
        _bg.scaleX = Futile.screen.width / _bg.textureRect.width;
        
        _tlCorner.anchorX = 0f;
        _tlCorner.anchorY = 1f;
        _tlCorner.x = -Futile.screen.halfWidth;
        _tlCorner.y = Futile.screen.halfHeight;
        _trCorner.anchorX = 1f;
        _trCorner.anchorY = 1f;
        _trCorner.x = Futile.screen.halfWidth;
        _trCorner.y = Futile.screen.halfHeight;
        _blCorner.anchorX = 0f;
        _blCorner.anchorY = 0f;
        _blCorner.x = -Futile.screen.halfWidth;
        _blCorner.y = -Futile.screen.halfHeight;
        _brCorner.anchorX = 1f;
        _brCorner.anchorY = 0f;
        _brCorner.x = Futile.screen.halfWidth;
        _brCorner.y = -Futile.screen.halfHeight;
        
        _logo.anchorY = 1f;
        // With anchorY 1, the logo's top edge sits 16 pixels below the top of the screen, so
        // titleBottom below is logo.y minus its height.
        _logo.y = Futile.screen.halfHeight - 16f;
        
        if (Futile.screen.currentOrientation == ScreenOrientation.Portrait || Futile.screen.currentOrientation == ScreenOrientation.PortraitUpsideDown) {
            _playButton.anchorY = 1f;
            // In portrait the play button's top edge sits halfway between the centre and the
            // bottom, and the space from the logo down to it is split into thirds for two rows.
            _playButton.y = -Futile.screen.halfHeight / 2f;

            float titleBottom = _logo.y - _logo.height;
            float topBottomDistance = Math.Abs(_playButton.y - titleBottom);
            
            // upper row
            _shopButton.x = 0;
            // Example: screen height 1024 and logo height 200 give logo.y 496, titleBottom 296,
            // play.y -256 and a distance of 552, so the shop row lands at 112 and the second row
            // at -80.
            _shopButton.y = titleBottom - topBottomDistance / 3;

            _questButton.y = _optionsButton.y = _shopButton.y;
            _questButton.x = _shopButton.x - _shopButton.width - 8f;

            _optionsButton.x = _shopButton.x + _shopButton.width + 8f;

            // media/ad row
            _awardsButton.x = -_shopButton.width / 2f - 4;
            _awardsButton.y = titleBottom - ((topBottomDistance / 3) * 2) - 8f;

            _gamesButton.x = _shopButton.width / 2f + 4;
            _gamesButton.y = _awardsButton.y;

            // Awards is not added in Start, so games is centred alone on the second row.
            if (_awardsButton.container == null)
                _gamesButton.x = 0;
            
            _videoButton.anchorX = 0.5f;
            _videoButton.anchorY = 0.0f;
            _videoButton.x = 0;
            _videoButton.y = -Futile.screen.halfHeight;
        }
        else {
            _shopButton.x = 0;
            // Landscape puts all the buttons on one row below the logo, one step of button width
            // plus 8 apart: quest, options, shop, awards, games from left to right, with shop at
            // the centre.
            _shopButton.y = _logo.y - _logo.height - _shopButton.height / 2 - 16f;
            _gamesButton.y = _awardsButton.y = _optionsButton.y = _questButton.y = _shopButton.y;
            _optionsButton.x = _shopButton.x - _shopButton.width - 8;
            _questButton.x = _optionsButton.x - _shopButton.width - 8;
            _awardsButton.x = _shopButton.x + _shopButton.width + 8;
            _gamesButton.x = _awardsButton.x + _shopButton.width + 8;

            float shopBottom = _shopButton.y - _shopButton.height / 2;
            float screenBottomDistance = Math.Abs(-Futile.screen.halfHeight - shopBottom);

            // These shifts re-centre the row when slots are empty. Example with width 100, step
            // 108: with games present and awards absent, games moves from 216 to 108, then all
            // shift 54, giving quest -162, options -54, shop 54, games 162.
            if (_gamesButton.container == null) {
                if (_awardsButton.container != null) {
                    // ** adjust from 3-set
                    _shopButton.x += 0.5f * (_shopButton.width + 8f);
                    _questButton.x += 0.5f * (_shopButton.width + 8f);
                    _optionsButton.x += 0.5f * (_shopButton.width + 8f);
                    _awardsButton.x += 0.5f * (_shopButton.width + 8f);
                }
                else {
                    // ** adjust from 2-set
                    _shopButton.x += 1f * (_shopButton.width + 8f);
                    _questButton.x += 1f * (_shopButton.width + 8f);
                    _optionsButton.x += 1f * (_shopButton.width + 8f);
                }
            }
            else if (_awardsButton.container == null) {
                // ** adjust from 3-set
                _gamesButton.x -= _shopButton.width + 8;
                _shopButton.x += 0.5f * (_shopButton.width + 8f);
                _questButton.x += 0.5f * (_shopButton.width + 8f);
                _optionsButton.x += 0.5f * (_shopButton.width + 8f);
                _gamesButton.x += 0.5f * (_shopButton.width + 8f);
            }
            _playButton.anchorY = 0.5f;
            // Play sits midway between the bottom edge of the row and the bottom of the screen;
            // shopBottom assumes the shop button is centre-anchored.
            _playButton.y = shopBottom - screenBottomDistance / 2f;

            _videoButton.anchorY = _videoButton.anchorX = 0.0f;
            _videoButton.x = -Futile.screen.halfWidth + 16f;
            _videoButton.y = -Futile.screen.halfHeight + 12f;
        }
    }

    private void HandlePlayButton(TDButton button) {
        TDGame.Log("Play Button Tapped");
        Dictionary<string, object> args = new Dictionary<string, object>();

        // The tutorial skips party selection and goes straight into a game.
        if (TDGame.tutorial) {
            TDGame.instance.GoToPage(TDPageType.Game, args);
        }
        else {
            TDGame.instance.GoToPage(TDPageType.PartySelect, args);
        }
    }

    private void HandleShopButton(TDButton button) {
        TDGame.Log ("Shop Button Tapped");

        // Shop access is blocked during the tutorial with a dialog, and the page stays put.
        if (TDGame.tutorial) {
            TDDialogQueue.addDialog(new TDDialog("You must complete the tutorial first, sorry!\n\nPress the Play button.", "Continue", false));
            return;
        }
        
        Dictionary<string, object> args = new Dictionary<string, object>();

        TDGame.instance.GoToPage(TDPageType.ShopPage, args);
    }

    private void HandleOptionsButton(TDButton button) {
        TDGame.Log("Options Button Tapped");
        Dictionary<string, object> args = new Dictionary<string, object>();
        TDGame.instance.GoToPage(TDPageType.Options, args);
    }
    
    private void HandleGamesButton(TDButton button) {
        TDGame.Log("http://www.studio.example/moregames.php?platform=" + Application.platform.ToString());
        // Opens a web page with the current platform name appended as a query value.
        Application.OpenURL("http://www.studio.example/moregames.php?platform="+Application.platform.ToString());
    }

    private void HandleQuestButton(TDButton button) {
        // Best hero score below 90 keeps the player out of the arena and shows a dialog.
        if (TDGame.BestHeroScore () < 90) {
            TDDialogQueue.addDialog(new TDDialog("You must reach Courtyard 1 before entering the arena.", "Continue", false));
            return;
        }
        
        TDGame.Log("Quest Button Tapped");
        Dictionary<string, object> args = new Dictionary<string, object>();
        
        TDGame.instance.GoToPage(TDPageType.ArenaPage, args);
    }
    
    private void HandleAwardsButton(TDButton button) {
    }
    
    private void HandleVideosButton(TDButton button) {
        NBReplayManager.ShowVideos();
    }

    private void HandleQuitDialog(TDDialog dlg) {
        // Index 1 is the second label of the "Cancel,Quit" dialog built in HandleUpdate; any other
        // choice just closes the dialog.
        if (dlg.buttonIdx == 1) {
            TDGame.Log("QUITTING");
            Application.Quit();
        }
    }
    
    public override void HandleAddedToStage()
    {        
        // When user rotates, GO!
        Futile.screen.SignalOrientationChange += DoLayout;
        Futile.screen.SignalResize += HandleResize;
        
        Futile.instance.SignalUpdate += HandleUpdate;
    
        base.HandleAddedToStage();
    }

    protected void HandleUpdate() {
        // An open dialog takes all input, so menu navigation pauses until it closes.
        if (TDDialogQueue.currentDialog() != null) {
            return;
        }
        
        if (NBUtils.selectSelected(false)) {
                   
            // IndexOf returns -1 for a button not in _buttons, such as awards by default, and
            // _btnIdx is never -1, so such a button's branch cannot match.
            if (_btnIdx == _buttons.IndexOf(_playButton)) {
                HandlePlayButton(_playButton);
            } else if (_btnIdx == _buttons.IndexOf(_questButton)) {
                HandleQuestButton(_questButton);
            } else if (_btnIdx == _buttons.IndexOf(_optionsButton)) {
                HandleOptionsButton(_optionsButton);
            }
            else if (_btnIdx == _buttons.IndexOf(_shopButton)) {
                HandleShopButton(_shopButton);
            }
            else if (_btnIdx == _buttons.IndexOf(_awardsButton)) {
                HandleAwardsButton(_awardsButton);
            }
            else if (_btnIdx == _buttons.IndexOf(_gamesButton)) {
                HandleGamesButton(_gamesButton);
            }

        } else if (NBUtils.backSelected(false)) {
            
            // Back input queues a quit confirmation whose choice is handled by HandleQuitDialog.
            TDDialog dlg = new TDDialog("Would you like to quit?", "Cancel,Quit", false);
            dlg.SignalSelection += HandleQuitDialog;
            TDDialogQueue.addDialog(dlg);
        } else if (_acceptKeyMovement && NBUtils.rightSelected(false)) {
            _acceptKeyMovement = false;
            foreach (var item in _buttons) {
                // Every button is dimmed to half alpha and only the newly selected one is
                // restored, which is how the highlight is shown.
                item.sprite.alpha = 0.5f;   
            }
            // Moving right past the last entry wraps to index 0; with the default list, play at 4
            // goes to quest at 0.
            if (_btnIdx + 1 >= _buttons.Count) {
                _btnIdx = 0;
            } else {
                _btnIdx++;
            }
            _buttons[_btnIdx].sprite.alpha = 1f;
        } else if (_acceptKeyMovement && NBUtils.leftSelected(false)) {
            _acceptKeyMovement = false;
            foreach (var item in _buttons) {
                item.sprite.alpha = 0.5f;   
            }
            // Moving left from index 0 wraps to the last entry, which is play.
            if (_btnIdx - 1 < 0) {
                _btnIdx = _buttons.Count - 1;
            } else {
                _btnIdx--;
            }
            _buttons[_btnIdx].sprite.alpha = 1f;
        } else if (_acceptKeyMovement && (NBUtils.upSelected(false) || NBUtils.downSelected(false))) {
            _acceptKeyMovement = false;
            // Up or down jumps between play and the first entry of the list, since play sits on
            // its own apart from the row.
            if (_btnIdx == _buttons.IndexOf(_playButton)) {
                _btnIdx = 0;
            } else {
                _btnIdx = _buttons.IndexOf(_playButton);
            }
            foreach (var item in _buttons) {
                item.sprite.alpha = 0.5f;   
            }
            _buttons[_btnIdx].sprite.alpha = 1f;
        }
        
        // Checked every frame, even when no direction was read, so centring the stick re-enables
        // movement.
        if (NBUtils.axisCenter()) {
            _acceptKeyMovement = true;
        }
    }

    public override void HandleRemovedFromStage() {
        Futile.screen.SignalOrientationChange -= DoLayout;
        Futile.screen.SignalResize -= HandleResize;

        Futile.instance.SignalUpdate -= HandleUpdate;

        // Only chains that were created are completed, stopping their looping scale tweens once
        // the page leaves the stage.
        if (chainBtn != null) {
            chainBtn.complete();
        }

        if (chainBadge != null) {
            chainBadge.complete();
        }

        if (chainLbl != null) {
            chainLbl.complete();
        }

        if (chainBtnLbl != null) {
            chainBtnLbl.complete();
        }
          
        base.HandleRemovedFromStage();
    }
}
