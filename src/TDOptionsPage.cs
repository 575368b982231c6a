/*
 * Builds and runs the options menu: a stretched gradient background, a row of animated flames
 * along the bottom, four corner sprites, and labelled sliders for music, sound effects, tutorial,
 * handedness, replay recording and face cam. Start creates the sprites and wires release handlers,
 * then DoLayout positions them for the current orientation. DoLayout runs again on resize and
 * orientation change through signals that HandleAddedToStage subscribes and HandleRemovedFromStage
 * drops. Toggle handlers flip the stored setting (sound manager flags, game statics or PlayerPrefs
 * keys) and swap the slider sprite to match, while HandleUpdate lets left, right and select input
 * move a highlight over _buttons and call the matching handler.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class TDOptionsPage : TDPage
{
    FSprite _bg;

    FContainer _flameContain;
    /// <summary>
    /// Width of one flame frame, measured from the firewall_1 sprite in DoFlames and used as the
    /// horizontal spacing between flames.
    /// </summary>
    int flameWidth;
    /// <summary>
    /// Flame animations currently inside _flameContain; DoFlames empties and refills this list on
    /// every layout.
    /// </summary>
    List<TDAnim> _flames = new List<TDAnim>();

    FSprite _tlCorner;
    FSprite _trCorner;
    FSprite _blCorner;
    FSprite _brCorner;

    FLabel _musicLbl;
    FLabel _sfxLbl;
    FLabel _tutLbl;
    FLabel _rightHLbl;
    FLabel _playerLbl;
    FLabel _replayLbl;
    FLabel _faceLbl;
    FLabel _fsLbl;

    TDButton _musicBtn;
    TDButton _sfxBtn;
    TDButton _tutBtn;
    TDButton _rightHBtn;
    TDButton _infoBtn;
    TDButton _replayBtn;
    TDButton _restoreBtn;
    TDButton _faceBtn;
    TDButton _fsBtn;

    FLabel _verLbl;

    TDButton _backButton;

    /// <summary>
    /// Navigation order for left/right input, in the order Start adds buttons: back, music, sounds,
    /// tutorial, right-handed, then replay and face cam only when recording is supported, then
    /// info. Restore is not in this list.
    /// </summary>
    List<TDButton> _buttons = new List<TDButton>();
    /// <summary>
    /// Index into _buttons of the highlighted button; it starts on the back button and wraps at
    /// both ends.
    /// </summary>
    int _btnIdx = 0;

    public TDOptionsPage(Dictionary<string, object> args) : base(args)
    {
        TDGame.Log("TDOptionsPage()");
    }

    public override void Start()
    {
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

        _backButton = new TDButton("button_back");
        _buttons.Add(_backButton);
        AddChild(_backButton);
        _backButton.SignalRelease += HandleBackButton;

        _musicLbl = new FLabel("TDGameFont", "Music");
        AddChild(_musicLbl);
        // Each slider's first sprite reflects the current setting, here slider_on while music is
        // not muted.
        _musicBtn = new TDButton(NBSoundManager.isMusicMuted ? "slider_off" : "slider_on");
        _buttons.Add(_musicBtn);
        AddChild(_musicBtn);
        _musicBtn.SignalRelease += HandleMusicButton;

        _sfxLbl = new FLabel("TDGameFont", "Sounds");
        _sfxBtn = new TDButton(NBSoundManager.isSFXMuted ? "slider_off" : "slider_on");
        AddChild(_sfxLbl);
        _buttons.Add(_sfxBtn);
        AddChild(_sfxBtn);
        _sfxBtn.SignalRelease += HandleSfxButton;

        _tutLbl = new FLabel("TDGameFont", "Tutorial");
        AddChild(_tutLbl);
        // The tutorial counts as on whenever the tutcomplete key is absent; only the key's
        // presence is checked, not its value.
        _tutBtn = new TDButton(PlayerPrefs.HasKey("tutcomplete") ? "slider_off" : "slider_on");
        _buttons.Add(_tutBtn);
        AddChild(_tutBtn);
        _tutBtn.SignalRelease += HandleTutButton;

        _rightHLbl = new FLabel("TDGameFont", "Right-handed");
        _rightHBtn = new TDButton(!TDGame.rightHanded ? "slider_off" : "slider_on");
        AddChild(_rightHLbl);
        _buttons.Add(_rightHBtn);
        AddChild(_rightHBtn);
        _rightHBtn.SignalRelease += HandleRightHButton;

        _fsLbl = new FLabel("TDGameFont", "Fullscreen");
        // DoLayout positions this label and slider even though Start does not add them as
        // children.
        _fsBtn = new TDButton(Screen.fullScreen ? "slider_on" : "slider_off");

        _replayLbl = new FLabel("TDGameFont", "Record Replays");
        _replayBtn = new TDButton(PlayerPrefs.HasKey("replaydisabled") ? "slider_off" : "slider_on");
        _faceLbl = new FLabel("TDGameFont", "Face Cam");
        _faceBtn = new TDButton(PlayerPrefs.HasKey("frontenabled") ? "slider_on" : "slider_off");

        // Replay and face-cam controls appear only where recording is supported, and face cam is
        // shown only while replay recording is enabled, matching the add/remove in
        // HandleReplayButton.
        if(NBReplayManager.IsRecordingDeviceSupported())
        {
            AddChild(_replayBtn);
            AddChild(_replayLbl);
            _buttons.Add(_replayBtn);
            _replayBtn.SignalRelease += HandleReplayButton;

            if(!PlayerPrefs.HasKey("replaydisabled"))
            {
                AddChild(_faceBtn);
                AddChild(_faceLbl);
            }
            _buttons.Add(_faceBtn);
        }
        _faceBtn.SignalRelease += HandleFaceButton;

        _restoreBtn = new TDButton("button_restore");
        AddChild(_restoreBtn);
        _restoreBtn.SignalRelease += HandleRestoreButton;

        _verLbl = new FLabel("TDGameFont", TDGame.version);
        AddChild(_verLbl);

        _infoBtn = new TDButton("button_help");
        _infoBtn.SignalRelease += HandleInfoButton;
        AddChild(_infoBtn);
        _buttons.Add(_infoBtn);

        // Layout runs last so every sprite it positions already exists.
        DoLayout();
    }

    /// <summary>
    /// The orientation flag is ignored because DoLayout reads the current orientation itself.
    /// </summary>
    void HandleResize(bool fromOrientation)
    {
        DoLayout();
    }

    void DoFlames()
    {
        // Clears the previous flames so repeated layouts do not stack extra rows.
        while (_flames.Count > 0)
        {
            TDAnim anim = _flames[0];
            _flameContain.RemoveChild(anim);
            _flames.Remove(anim);
        }

        _flameContain.SetPosition(0,0);

        // Uses the longer screen side so the row still spans the width after rotation; a 1024x768
        // screen gives size 1024.
        int size = (int)(Futile.screen.width > Futile.screen.height ? Futile.screen.width : Futile.screen.height);

        // Only measures a frame's width; this sprite is never added to the stage.
        FSprite spr = new FSprite("firewall_1");
        flameWidth = (int)spr.width;

        // Rounded up so the last flame covers the remainder: size 1024 and flame width 300 give
        // 1024/300 = 3.41, so 4 flames.
        int numFlames = (int)Math.Ceiling((float)size / (float)flameWidth);

        for (int i = 0; i < numFlames; i++)
        {
            TDAnim anim = new TDAnim("firewall_", 0.1f);
            anim.loop = true;
            // Bottom-left anchor makes the x and y set below each flame's lower-left corner.
            anim.SetAnchor(0, 0);
            anim.shader = FShader.Additive;
            _flameContain.AddChild(anim);
            _flames.Add(anim);
        }

        for (int i = 0; i < _flames.Count; i++)
        {
            TDAnim flame = _flames[i];
            // Flames sit edge to edge from the left screen edge along the bottom; with halfWidth
            // 512 and width 300 they start at -512, -212, 88 and 388.
            flame.x = -Futile.screen.halfWidth + flameWidth * i;
            flame.y = -Futile.screen.halfHeight;
        }

    }

    void DoLayout()
    {
        // Flames are rebuilt first because their count depends on the current screen size.
        DoFlames();

        // Left-anchored at the left screen edge, then scaled so the texture fills the screen
        // exactly; a 768-high screen with a 256-high texture gives scaleY 3.
        _bg.anchorX = 0;
        _bg.x = -Futile.screen.halfWidth;

        _bg.scaleY = Futile.screen.height / _bg.textureRect.height;
        _bg.scaleX = Futile.screen.width / _bg.textureRect.width;

        for (int i = 0; i < _flames.Count; i++)
        {
            TDAnim flame = _flames[i];
            flame.x = -Futile.screen.halfWidth + flameWidth * i;
            flame.y = -Futile.screen.halfHeight;
        }

        // Each corner is anchored at its matching corner so it sits flush with that screen corner.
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

        // The button's centre is offset by half its size so its edges land 16 points from the left
        // and 8 from the bottom.
        _backButton.x = -Futile.screen.halfWidth + 16 + _backButton.sprite.width/2;
        _backButton.y = -Futile.screen.halfHeight + 8 + _backButton.sprite.height/2;

        // Landscape uses two columns at -halfWidth/2 and +halfWidth/2, with the first row 50 below
        // the top, each slider 26 below its label and each new row 50 below the previous slider.
        if (Futile.screen.currentOrientation == ScreenOrientation.LandscapeLeft || Futile.screen.currentOrientation == ScreenOrientation.LandscapeRight)
        {
            _musicLbl.SetPosition(-Futile.screen.halfWidth / 2, Futile.screen.halfHeight - 50);
            _musicBtn.SetPosition(_musicLbl.x, _musicLbl.y - 26);

            _sfxLbl.SetPosition(Futile.screen.halfWidth / 2, _musicLbl.y);
            _sfxBtn.SetPosition(_sfxLbl.x, _sfxLbl.y - 26);

            _tutLbl.SetPosition(-Futile.screen.halfWidth/2, _sfxBtn.y - 50);
            _tutBtn.SetPosition(_tutLbl.x, _tutLbl.y - 26);

            _rightHLbl.SetPosition(Futile.screen.halfWidth / 2, _tutLbl.y);
            _rightHBtn.SetPosition(_rightHLbl.x, _rightHLbl.y - 26);

            _fsLbl.SetPosition(Futile.screen.halfWidth / 2, _tutLbl.y);
            _faceBtn.SetPosition(_fsLbl.x, _fsLbl.y - 26);

            _replayLbl.SetPosition(-Futile.screen.halfWidth / 2, _tutBtn.y - 50);
            _replayBtn.SetPosition(_replayLbl.x, _replayLbl.y - 26);

            _faceLbl.SetPosition(Futile.screen.halfWidth / 2, _replayLbl.y);
            _faceBtn.SetPosition(_faceLbl.x, _faceLbl.y - 26);

            _verLbl.anchorX = 0.5f;
            _verLbl.SetPosition(_rightHLbl.x, -Futile.screen.halfHeight + 12);

            // Restore is centred horizontally, 60 below the replay slider.
            _restoreBtn.SetPosition(0, _replayBtn.y - 60);
        }
        else
        {
            // Other orientations use three columns at -2/3, 0 and +2/3 of halfWidth, with the
            // first row fixed at y = 100; halfWidth 384 puts the columns at -256, 0 and 256.
            _musicLbl.SetPosition(-Futile.screen.halfWidth/3 * 2, 100);
            _musicBtn.SetPosition(_musicLbl.x, _musicLbl.y - 26);

            _sfxLbl.SetPosition(0, _musicLbl.y);
            _sfxBtn.SetPosition(_sfxLbl.x, _sfxLbl.y - 26);

            _tutLbl.SetPosition(-Futile.screen.halfWidth/3 * 2, _sfxBtn.y - 50);
            _tutBtn.SetPosition(_tutLbl.x, _tutLbl.y - 26);

            _rightHLbl.SetPosition(0, _tutLbl.y);
            _rightHBtn.SetPosition(_rightHLbl.x, _rightHLbl.y - 26);

            _fsLbl.SetPosition(0, _tutLbl.y);
            _fsBtn.SetPosition(_fsLbl.x, _fsLbl.y - 26);

            _replayLbl.SetPosition(0, _tutBtn.y - 50);
            _replayBtn.SetPosition(_replayLbl.x, _replayLbl.y - 26);

            _faceLbl.SetPosition(Futile.screen.halfWidth/3 * 2, _tutBtn.y - 50);
            _faceBtn.SetPosition(_faceLbl.x, _faceLbl.y - 26);

            _verLbl.anchorX = 0.5f;
            _verLbl.SetPosition(_rightHLbl.x, -Futile.screen.halfHeight + 12);

            // Restore sits in the right column, level with the music slider.
            _restoreBtn.SetPosition(Futile.screen.halfWidth / 3 * 2, _musicBtn.y);
        }

        // A player label, when present, sits one text height above the version label; otherwise
        // the info button takes that spot, one sprite height above and sharing its anchor.
        if (_playerLbl != null)
        {
            _playerLbl.anchorX = _verLbl.anchorX;
            _playerLbl.SetPosition(_verLbl.x, _verLbl.y + _playerLbl.textRect.height);
        }
        else if (_infoBtn != null)
        {
            _infoBtn.anchorX = _verLbl.anchorX;
            _infoBtn.SetPosition(_verLbl.x, _verLbl.y + _infoBtn.sprite.height);
        }
    }

    private void HandleRestoreButton(TDButton button)
    {
        NBPurchaseManager.RestorePurchases();
    }

    private void HandleFullscreenButton(TDButton button)
    {
        // Reads the flag back after setting it to choose the slider sprite.
        Screen.fullScreen = !Screen.fullScreen;
        _fsBtn.sprite.element = Futile.atlasManager.GetElementWithName(Screen.fullScreen ? "slider_on" : "slider_off");
    }

    private void HandleInfoButton(TDButton button)
    {
        // The comma-separated "OK,Email" string gives the dialog its two buttons;
        // HandleEmailSupport runs when one is chosen.
        TDDialog dlg = new TDDialog("Support Code: \n" + NBUtils.playerID(), "OK,Email", false);
        dlg.SignalSelection += HandleEmailSupport;
        TDDialogQueue.addDialog(dlg);
    }

    void HandleEmailSupport(TDDialog dlg)
    {
        // Index 1 is Email, the second entry; choosing OK does nothing further.
        if (dlg.buttonIdx == 1)
        {
            // Subject and body are percent-escaped so spaces and newlines survive in the mailto
            // URL; the body carries the support code and device model.
            Application.OpenURL("mailto:support@gamestudio.example?subject=" + Uri.EscapeDataString("Support Code") + "&body=" + Uri.EscapeDataString("Support Code:\n" + NBUtils.playerID() + "\nDevice:\n" + SystemInfo.deviceModel));
        }
    }

    private void HandleBackButton(TDButton button)
    {
        Dictionary<string, object> args = new Dictionary<string, object>();
        TDGame.instance.GoToPage(TDPageType.MainMenu, args);
    }

    private void HandleMusicButton(TDButton button)
    {
        NBSoundManager.isMusicMuted = !NBSoundManager.isMusicMuted;
        _musicBtn.sprite.element = Futile.atlasManager.GetElementWithName(NBSoundManager.isMusicMuted ? "slider_off" : "slider_on");

        // Unmuting restarts the title track.
        if (!NBSoundManager.isMusicMuted)
        {
            NBSoundManager.PlayMusic("title");
        }
    }

    private void HandleSfxButton(TDButton button)
    {
        NBSoundManager.isSFXMuted = !NBSoundManager.isSFXMuted;
        _sfxBtn.sprite.element = Futile.atlasManager.GetElementWithName(NBSoundManager.isSFXMuted ? "slider_off" : "slider_on");
    }

    private void HandleRightHButton(TDButton button)
    {
        TDGame.rightHanded = !TDGame.rightHanded;
        // Persisted as 1 or 0 under righthanded; this page reads TDGame.rightHanded, not the key.
        PlayerPrefs.SetInt("righthanded", TDGame.rightHanded ? 1 : 0);

        _rightHBtn.sprite.element = Futile.atlasManager.GetElementWithName(!TDGame.rightHanded ? "slider_off" : "slider_on");
    }

    private void HandleTutButton(TDButton button)
    {
        // The current state is on when tutcomplete is absent, and it is inverted to get the new
        // state.
        bool tutorial = PlayerPrefs.HasKey("tutcomplete") ? false : true;
        tutorial = !tutorial;

        if (tutorial)
        {
            TDGame.tutorial = true;
            PlayerPrefs.DeleteKey("tutcomplete");
            _tutBtn.sprite.element = Futile.atlasManager.GetElementWithName("slider_on");
        }
        else
        {
            TDGame.tutorial = false;
            PlayerPrefs.SetInt("tutcomplete", 1);
            _tutBtn.sprite.element = Futile.atlasManager.GetElementWithName("slider_off");
        }
    }

    private void HandleReplayButton(TDButton button)
    {
        // Re-enabling recording shows the face-cam pair again and disabling hides it, keeping the
        // screen consistent with Start.
        if(PlayerPrefs.HasKey("replaydisabled"))
        {
            PlayerPrefs.DeleteKey("replaydisabled");
            AddChild(_faceBtn);
            AddChild(_faceLbl);
        }
        else
        {
            PlayerPrefs.SetInt("replaydisabled", 1);
            RemoveChild(_faceBtn);
            RemoveChild(_faceLbl);
        }

        _replayBtn.sprite.element = Futile.atlasManager.GetElementWithName(PlayerPrefs.HasKey("replaydisabled") ? "slider_off" : "slider_on");
    }

    private void HandleFaceButton(TDButton button)
    {
        if(PlayerPrefs.HasKey("frontenabled"))
        {
            PlayerPrefs.DeleteKey("frontenabled");
        }
        else
        {
            PlayerPrefs.SetInt("frontenabled", 1);
        }

        _faceBtn.sprite.element = Futile.atlasManager.GetElementWithName(PlayerPrefs.HasKey("frontenabled") ? "slider_on" : "slider_off");
    }

    public override void HandleAddedToStage()
    {
        // These subscriptions pair with the removals in HandleRemovedFromStage so the page stops
        // reacting to resize, orientation and input once it leaves the stage.
        Futile.screen.SignalOrientationChange += DoLayout;
        Futile.screen.SignalResize += HandleResize;
        Futile.instance.SignalUpdate += HandleUpdate;
        base.HandleAddedToStage();
    }

    protected void HandleUpdate()
    {
        // Input is ignored while a dialog is open so navigation does not act behind it.
        if (TDDialogQueue.currentDialog() != null)
        {
            return;
        }

        // Select works out which button is highlighted by comparing _btnIdx with each button's
        // index in _buttons.
        if (NBUtils.selectSelected(false))
        {
            if (_btnIdx == _buttons.IndexOf(_backButton))
            {
                HandleBackButton(_backButton);
            }
            else if (_btnIdx == _buttons.IndexOf(_musicBtn))
            {
                HandleMusicButton(_musicBtn);
            }
            else if (_btnIdx == _buttons.IndexOf(_sfxBtn))
            {
                HandleSfxButton(_sfxBtn);
            }
            else if (_btnIdx == _buttons.IndexOf(_tutBtn))
            {
                HandleTutButton(_tutBtn);
            }
            else if(_btnIdx == _buttons.IndexOf(_rightHBtn))
            {
                HandleRightHButton(_rightHBtn);
            }
            else if(_btnIdx == _buttons.IndexOf(_replayBtn))
            {
                HandleReplayButton(_replayBtn);
            }
            else if (_btnIdx == _buttons.IndexOf(_infoBtn))
            {
                HandleInfoButton(_infoBtn);
            }
        }
        else if (NBUtils.backSelected(false))
        {
            HandleBackButton(_backButton);
        }
        else if (NBUtils.rightSelected(false))
        {
            // Dims every button to half alpha, then fully shows only the newly highlighted one.
            foreach (TDButton button in _buttons)
            {
                button.sprite.alpha = 0.5f;
            }

            // Wraps forward, so with 8 buttons index 7 goes to 0.
            if (_btnIdx + 1 >= _buttons.Count)
            {
                _btnIdx = 0;
            }
            else
            {
                ++_btnIdx;
            }

            _buttons[_btnIdx].sprite.alpha = 1f;
        }
        else if (NBUtils.leftSelected(false))
        {
            foreach (TDButton button in _buttons)
            {
                button.sprite.alpha = 0.5f;
            }

            // Wraps backward, so index 0 goes to the last button.
            if (_btnIdx - 1 < 0)
            {
                _btnIdx = _buttons.Count - 1;
            }
            else
            {
                --_btnIdx;
            }

            _buttons[_btnIdx].sprite.alpha = 1f;
        }
    }

    public override void HandleRemovedFromStage()
    {
        Futile.screen.SignalOrientationChange -= DoLayout;
        Futile.screen.SignalResize -= HandleResize;
        Futile.instance.SignalUpdate -= HandleUpdate;
        base.HandleRemovedFromStage();
    }
}
