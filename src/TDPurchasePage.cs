/*
 * Runs the in-app store page: three tabs of purchase buttons driven by prodIds, a back button, tab
 * arrows, and gem and crystal counters over an animated flame strip. Start builds every sprite and
 * button once, then DoLayout positions them and refreshes the price and description labels for the
 * current _selectIndex. Arrow buttons, taps on the tab header and keyboard or pad input change
 * _selectIndex and call DoLayout again. IAP buttons pass a platform-prefixed product id to
 * NBPurchaseManager, except the FREE entry, which offers a Unity Ads video whose completion adds
 * one crystal, shows a dialog and saves. HandleAddedToStage hooks resize, orientation, update and
 * touch events, and HandleRemovedFromStage unhooks the same set.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Advertisements;

public class TDPurchasePage : TDPage, FSingleTouchableInterface {
	/// <summary>
	/// Current tab, 0 to numTabs-1; it selects the row of prodIds and the IAP1 to IAP3 sprite
	/// prefix.
	/// </summary>
	private int _selectIndex;
	private FSprite _bg;
	private int flameWidth;
	private List<TDAnim> _flames = new List<TDAnim>();
	private List<FSprite> _tinyitems = new List<FSprite>();
	private FSprite _tlCorner;
	private FSprite _trCorner;
	private FSprite _blCorner;
	private FSprite _brCorner;
	private TDButton _backButton;
	private TDButton _prevButton;
	private TDButton _nextButton;
	private TDGemLabel _gemLabel;
	private TDCrystalLabel _crystalLabel;
	private FSprite _iapbg;
	private FSprite _tab;
	/// <summary>
	/// Holds only the four IAP buttons, top to bottom; HandleIAPButton maps a button to its prodIds
	/// column by its index here.
	/// </summary>
	private List<TDButton> _btns = new List<TDButton>();
	private List<FLabel> _descs = new List<FLabel>();
	private List<FLabel> _prices = new List<FLabel>();
	/// <summary>
	/// Keyboard focus level: 0 is the back button, and 2 to 5 select _btns[numBtns+1-level], so
	/// level 2 is the fourth button and level 5 is the first.
	/// </summary>
	private int _btnLvlIdx = 1;
	private int _btnIdx = 1;
	/// <summary>
	/// The same four IAP buttons followed by the back button at index 4; _btnSelIdx indexes this
	/// list.
	/// </summary>
	private List<TDButton> _buttons = new List<TDButton>();
	private bool _acceptKeyboardDefaults = true;
	/// <summary>
	/// Time.time of the last granted video reward; Time.time is fixed within a frame, so a second
	/// end callback in the same frame is ignored.
	/// </summary>
	private float vungleEarnTime;
	private int _btnSelIdx = 0;
	private int _maxDailyVideos = 9;
	private bool _hasAd = false;
	private int numTabs = 3;
	private int numBtns = 4;

	public TDPurchasePage(int index = 0) : base(null) {
		_selectIndex = index;
		TDGame.Log("TDPurchasePage()");
	}

	/// <summary>
	/// Rows are tabs and columns are buttons; "FREE" marks the rewarded-video offer, and null
	/// leaves a button with no purchase.
	/// </summary>
	public static string[,] prodIds =
	{
		{ "tokens1", "tokens5", "tokens20", "FREE" },
		{ "gems1", "gems5", "gems20", null },
		{ "combo1", "combo5", "combo20", null }
	};

	/// <summary>
	/// Button 0 reopens the store on the tab stored in the dialog's data, which must be a boxed
	/// int.
	/// </summary>
	public static void HandleCancelToIAP(TDDialog dlg) {
		if (dlg.buttonIdx == 0) {
			TDGame.instance.ShowPurchasePage((int)dlg.data);
		}
	}

	override public void Start() {
		_bg = new FSprite("bg_gradient");
		AddChild(_bg);

		// Uses the longer screen side so the strip still spans the width after rotation; for
		// example 1136 / 100-wide frames gives ceil(11.36) = 12 flames.
		int min = (int)(Futile.screen.width > Futile.screen.height ? Futile.screen.width : Futile.screen.height);
		FSprite flame = new FSprite("firewall_1");
		flameWidth = (int)flame.width;
		int num = (int)Math.Ceiling((float)min / (float)flameWidth);
		for (int i = 0; i < num; i++) {
			TDAnim a = new TDAnim("firewall_", 0.1f);
			a.loop = true;
			a.SetAnchor(0f, 0f);
			a.shader = FShader.Additive;
			AddChild(a);
			_flames.Add(a);
		}

		_tlCorner = new FSprite("corner_topleft");
		AddChild(_tlCorner);
		_trCorner = new FSprite("corner_topright");
		AddChild(_trCorner);
		_blCorner = new FSprite("corner_bottomleft");
		AddChild(_blCorner);
		_brCorner = new FSprite("corner_bottomright");
		AddChild(_brCorner);

		_iapbg = new FSprite("IAP_bg");
		AddChild(_iapbg);
		_tab = new FSprite("IAP" + (_selectIndex + 1) + "_header");
		AddChild(_tab);

		// Buttons are attached to their labels but not to the page here; DoLayout adds or removes
		// them for the current tab.
		for (int i = 0; i < numBtns; i++) {
			string ename = "IAP" + (_selectIndex + 1) + "_button" + (i + 1);
			string price = string.Empty;
			string desc = string.Empty;

			// On tabs 1 and 2 the fourth slot reuses tab 0's fourth sprite and gets empty labels,
			// because prodIds has null there.
			if (_selectIndex != 0 && i == (numBtns - 1)) {
				ename = "IAP1_button4";
			} else if (i < 3) {
				price = NBPurchaseManager.PriceStringForProduct(prodIds[_selectIndex, i]);
				desc = NBPurchaseManager.DescriptionForProduct(prodIds[_selectIndex, i]);
			}

			TDButton btn = new TDButton(ename);
			_buttons.Add(btn);

			btn.SignalRelease += HandleIAPButton;
			_btns.Add(btn);

			FLabel prLabel = new FLabel("TDGameFont", price);
			btn.AddChild(prLabel);
			_prices.Add(prLabel);

			FLabel deLabel = new FLabel("TDGameFont", desc);
			btn.AddChild(deLabel);
			_descs.Add(deLabel);
		}

		_backButton = new TDButton("button_back");
		AddChild(_backButton);
		_buttons.Add(_backButton);
		_backButton.SignalRelease += HandleBackButton;

		_prevButton = new TDButton("button_left");
		AddChild(_prevButton);
		_prevButton.SignalRelease += HandlePrevButton;
		_nextButton = new TDButton("button_right");
		AddChild(_nextButton);
		_nextButton.SignalRelease += HandleNextButton;

		_gemLabel = new TDGemLabel(TDGame.gems);
		AddChild(_gemLabel);
		_crystalLabel = new TDCrystalLabel(TDGame.crystals);
		AddChild(_crystalLabel);
		
		// Set before the first DoLayout, because DoLayout uses it to decide whether the fourth
		// button is shown.
		if(Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.Android)
        {
        	_hasAd = true;
        }

		DoLayout();
	}

	private void HandleResize(bool fromOrientation) {
		DoLayout();
	}

	public void DoLayout() {
		_bg.anchorX = 0;
		_bg.x = -Futile.screen.halfWidth;
		// Stretches the gradient to the full screen on both axes, so it distorts rather than
		// crops.
		_bg.scaleY = Futile.screen.height / _bg.textureRect.height;
		_bg.scaleX = Futile.screen.width / _bg.textureRect.width;

		for (int i = 0; i < _flames.Count; i++) {
			TDAnim s = _flames[i];
			s.x = -Futile.screen.halfWidth + flameWidth * i;
			s.y = -Futile.screen.halfHeight;
		}

		_tlCorner.anchorX = 0;
		_tlCorner.anchorY = 1f;
		_tlCorner.x = -Futile.screen.halfWidth;
		_tlCorner.y = Futile.screen.halfHeight;
		_trCorner.anchorX = 1f;
		_trCorner.anchorY = 1f;
		_trCorner.x = Futile.screen.halfWidth;
		_trCorner.y = Futile.screen.halfHeight;
		_blCorner.anchorX = 0;
		_blCorner.anchorY = 0;
		_blCorner.x = -Futile.screen.halfWidth;
		_blCorner.y = -Futile.screen.halfHeight;
		_brCorner.anchorX = 1f;
		_brCorner.anchorY = 0;
		_brCorner.x = Futile.screen.halfWidth;
		_brCorner.y = -Futile.screen.halfHeight;

		_backButton.anchorX = 0f;
		_backButton.anchorY = 0f;
		_backButton.x = -Futile.screen.halfWidth + 16;
		_backButton.y = -Futile.screen.halfHeight + 8;
    	
    	// The prev arrow sits above the back button, centred on its horizontal midpoint.
    	_prevButton.x = _backButton.x+_backButton.width/2;
    	_prevButton.y = _backButton.y+_backButton.height + 0.75f*_prevButton.height;
    	
    	// This reduces to -_prevButton.x, mirroring the prev arrow across the centre: prev at -300
    	// puts next at 300.
    	_nextButton.x = Futile.screen.halfWidth + (-Futile.screen.halfWidth - _prevButton.x);
    	_nextButton.y = _prevButton.y;
		
		// In portrait the panel is raised by half an arrow height so the arrows below it stay
		// clear.
		_iapbg.y = Futile.screen.currentOrientation == ScreenOrientation.Portrait || Futile.screen.currentOrientation == ScreenOrientation.PortraitUpsideDown ? _prevButton.height / 2f : 0;
		_tab.element = Futile.atlasManager.GetElementWithName("IAP" + (_selectIndex + 1) + "_header");
		_tab.anchorY = 0;
		
		// The header has anchorY 0, so its bottom edge rests on the panel's top edge.
		_tab.y = _iapbg.y+_iapbg.height/2f;
		
		float ypos = 0;
		// Buttons hang from the header's bottom (anchorY 1) and stack downward; ypos grows for
		// removed buttons too, so slots keep fixed positions.
		for (int i = 0; i < _btns.Count; i++) {
			TDButton button = _btns[i];
			string ename = "IAP" + (_selectIndex + 1) + "_button" + (i + 1);
			if (_selectIndex != 0 && i == (numBtns - 1)) {
				ename = "IAP1_button4";
				// The fourth button leaves the page on tabs 1 and 2; on tab 0 it is present only
				// when _hasAd is set.
				if (button.container != null) {
					button.RemoveFromContainer();
				}
			} else {
				if (i < 3 || _hasAd) {
					if (button.container == null)
						AddChild(button);
				}
			}
			button.sprite.element = Futile.atlasManager.GetElementWithName(ename);
			button.sprite.UpdateLocalVertices();
			button.anchorY = 1f;
			button.y = _tab.y - ypos;
			ypos += button.height;

			string price = string.Empty;
			string desc = string.Empty;
			if (i < 3) {
				string prodId = prodIds[_selectIndex, i];
				TDGame.Log("prodId[" + _selectIndex + "," + i + "] = " + prodId);
				price = NBPurchaseManager.PriceStringForProduct(prodId);
				desc = NBPurchaseManager.DescriptionForProduct(prodId);
			}

			FLabel d = _descs[i];
			d.text = desc;
			d.CreateTextQuads();
			// Tab 2 centres descriptions on the button, while other tabs left-align them at -30;
			// with a button height of 80, the description sits at y -25 and the price at y -50.
			d.anchorX = _selectIndex == 2 ? 0.5f : 0f;
			d.SetPosition(_selectIndex == 2 ? 0 : -30, -button.height / 3.2f);

			FLabel p = _prices[i];
			p.text = price;
			p.CreateTextQuads();
			p.anchorX = 0;
			p.SetPosition(-30f, -button.height / 4f * 2.5f);
		}

		float spacing = 10f;
		// Centres the gem and crystal pair around x 0, using the label widths from before SetScore
		// updates the text.
		float total = (_gemLabel.width) + (_crystalLabel.width) + spacing;
		_gemLabel.SetScore(TDGame.gems);
		_crystalLabel.SetScore(TDGame.crystals);
		_gemLabel.x = 0 - total / 2f - spacing / 2f;
		_gemLabel.y = Futile.screen.halfHeight - 8f;
		_crystalLabel.x = _gemLabel.x + _gemLabel.width + spacing / 2f;
		_crystalLabel.y = _gemLabel.y;
	}
	
	private void HandleVungleVideoEnd(Dictionary<string, object> dict) {
		HandleVideoEnd(dict);
	}
	
	/// <summary>
	/// Fills both keys with 1 so the viewed-versus-length test in HandleVideoEnd always grants the
	/// reward.
	/// </summary>
	private void HandleImpactVideoEnd(string reward)
	{
		Dictionary<string,object> dict = new Dictionary<string,object>();
		dict["videoViewed"] = 1;
		dict["videoLength"] = 1;
		HandleVideoEnd(dict);
	}

	private void HandleVideoEnd(Dictionary<string, object> dict) {
		Debug.Log("HandleVideoEnd: Time:"+Time.time+", vet:"+vungleEarnTime);

		if (Time.time == vungleEarnTime)
			return;
		vungleEarnTime = Time.time;

		TDGame.Log("dict: " + dict);

		// Both values go through ToString and float.Parse, so ints, doubles or numeric strings
		// work; a missing key throws.
		if (float.Parse(dict["videoViewed"].ToString()) >= float.Parse(dict["videoLength"].ToString())) {
			Debug.Log("HandleVideoEnd");
			TDGame.crystals++;
			NBSoundManager.PlaySound("crystal_pickup");
			TDDialog dlg = new TDDialog("Thanks for watching, you've been given 1 free token!", "Continue");
			TDDialogQueue.addDialog(dlg);
			PlayerPrefs.SetInt("vcount", PlayerPrefs.GetInt("vcount") + 1);
			TDGame.instance.SaveGameData();
		}
	}
	
	/// <summary>
	/// Grants the reward without checking how much was watched, using the same once-per-frame
	/// guard.
	/// </summary>
	private void HandleVungleAndroidVideoEnd(double double1, double double2){
		if (Time.time == vungleEarnTime)
			return;
		vungleEarnTime = Time.time;
		TDGame.crystals++;
		NBSoundManager.PlaySound("crystal_pickup");
		TDDialog dlg = new TDDialog("Thanks for watching, you've been given 1 free token!", "Continue");
		TDDialogQueue.addDialog(dlg);
		PlayerPrefs.SetInt("vcount", PlayerPrefs.GetInt("vcount") + 1);
		TDGame.instance.SaveGameData();
	}

	// this is the vungle ad dlg handler
	private void HandleVungleDlg(TDDialog dlg) {
		// Button 1 is the second label, "Free Token"; music stops here and HandleVideoWatched
		// restarts it.
		if (dlg.buttonIdx == 1) {
             NBSoundManager.StopMusic();
			// hookup to get callback
			ShowOptions options = new ShowOptions();
			options.resultCallback = HandleVideoWatched;
			Advertisement.Show(null, options);
		}
	}
	
	// new unity ad service
	public void HandleVideoWatched(ShowResult completed)
	{
		// Resumes the music stopped in HandleVungleDlg whatever the result, unless the player has
		// muted it.
		if ( !NBSoundManager.isMusicMuted )
		{
			NBSoundManager.PlayMusic();
		}
		// Only a finished view pays; skipped or failed results just return to the page.
		if (completed == ShowResult.Finished){
			TDGame.crystals++;
			NBSoundManager.PlaySound("crystal_pickup");

			TDDialog dlg = new TDDialog("Thanks for watching, you've been given 1 free token!", "Continue");
			TDDialogQueue.addDialog(dlg);
			PlayerPrefs.SetInt("vcount", PlayerPrefs.GetInt("vcount") + 1);
			TDGame.instance.SaveGameData();
		}
	}

	private void HandleIAPButton(TDButton btn) {
		
		// The column comes from the button's position in _btns; a button not in that list gives
		// index -1, which throws.
		string prodId = prodIds[_selectIndex, _btns.IndexOf(btn)];
		TDGame.Log("HandleIAPButton: " + prodId);
		if (prodId != null) {
			if (prodId.Equals("FREE")) {
				// vday holds the day of the month, so vcount restarts at 0 whenever that number
				// changes, even across months.
				if (!PlayerPrefs.HasKey("vday")) {
					PlayerPrefs.SetInt("vday", DateTime.Now.Day);
				}
				if (!PlayerPrefs.HasKey("vcount")) {
					PlayerPrefs.SetInt("vcount", 0);
				}
				if (PlayerPrefs.GetInt("vday") != DateTime.Now.Day) {
					PlayerPrefs.SetInt("vday", DateTime.Now.Day);
					PlayerPrefs.SetInt("vcount", 0);
				}
				// With no ad ready, the player gets a notice instead of the offer dialog.
				if(Advertisement.isReady()){
					TDDialog dlg = new TDDialog("\nWatch a short video and earn 1 free Token?", "No Thanks,Free Token");
					dlg.SignalSelection += HandleVungleDlg;
					TDDialogQueue.addDialog(dlg);
				} else {
					TDDialogQueue.addDialog(new TDDialog("Sorry no free offers at this time, check back later!", "Continue"));
				}
			} else {
         // The store id is the platform prefix, a fixed product path and the prodIds entry; for
         // example gems5 on Android starts with "play.".
         string nqpath = null;
         if (Application.platform == RuntimePlatform.IPhonePlayer) {
            nqpath = "ios.";
         } else if (Application.platform == RuntimePlatform.OSXPlayer) {
            nqpath = "mac.";
         } else if (Application.platform == RuntimePlatform.Android) {
            nqpath = "play.";
         } else {
            TDDialogQueue.addDialog(new TDDialog("Not available on this platform, sorry!", "Continue"));
            return;
         }
         NBPurchaseManager.MakePurchase(nqpath  + "nimblequest.iapc." + prodId);
      }
		}
	}

	public bool HandleSingleTouchBegan(FTouch touch) {
		// The hit box starts at the header's left edge and its bottom at _tab.y, matching the
		// header's anchorY 0.
		Rect b = _tab.textureRect;
		b.x = _tab.x - _tab.width / 2f;
		b.y = _tab.y + _tab.height;
		b.yMin -= _tab.height;
		TDGame.Log("_tab.textureRect: " + b.xMin + "," + b.yMin);
		TDGame.Log("Touch:" + touch.position.x+","+touch.position.y);
		if (b.Contains(touch.position)) {
			float tap = touch.position.x - (_tab.x - _tab.width / 2f);
			// Splits the header into three equal bands: with width 300 starting at x -150, a tap
			// at x 120 gives 270 / 100 = 2, tab 2.
			int tapTab = (int)(tap / (_tab.width / 3f));
			TDGame.Log("Touch in tab:" + tapTab);
			_selectIndex = tapTab;
			DoLayout();
		} 
		// Always returns false, so this page does not claim the touch even when it switches tabs.
		return false;
	}

	public void HandleSingleTouchMoved(FTouch touch) {
	}

	public void HandleSingleTouchEnded(FTouch touch) {
	}

	public void HandleSingleTouchCanceled(FTouch touch) {
	}

	void HandleUpdate() {
		float spacing = 10f;
		float total = (_gemLabel.width) + (_crystalLabel.width) + spacing;
		_gemLabel.SetScore(TDGame.gems);
		_crystalLabel.SetScore(TDGame.crystals);
		_gemLabel.x = 0 - total / 2f - spacing / 2f;
		_gemLabel.y = Futile.screen.halfHeight - 8f;
		_crystalLabel.x = _gemLabel.x + _gemLabel.width + spacing / 2f;
		_crystalLabel.y = _gemLabel.y;

		// Set on every frame while the page is on stage; HandleRemovedFromStage clears it.
		NBUtils.inputBlocked = true;

		// Each NBUtils direction check gets this flag, so menu input is handled only while no
		// dialog is queued.
		bool noDialogs = true;
		if (TDDialogQueue.currentDialog() != null)
			noDialogs = false;

		if (NBUtils.rightSelected(noDialogs)) {
			if (_btnLvlIdx > 0) {
				HandleNextButton(null);
				// If focus was on the fourth button and the new tab hides it, focus moves up to
				// the third button (level 3).
				if (_selectIndex > 0 && _hasAd && _btnLvlIdx == 2) {
					if (_btnLvlIdx < numBtns+1) {
						_btnLvlIdx++;
					}
					// fadeout prev button, enable this button
					_btns[numBtns+1-_btnLvlIdx].sprite.alpha = 1f;
					_btns[numBtns+1-_btnLvlIdx].sprite.color = Color.white;
					_btnSelIdx = _buttons.IndexOf(_btns[numBtns+1-_btnLvlIdx]);
				}
			}
		} else if (NBUtils.leftSelected(noDialogs)) {
			if (_btnLvlIdx > 0) {
				HandlePrevButton(null);
				if (_selectIndex > 0 && _hasAd && _btnLvlIdx == 2) {
					if (_btnLvlIdx < numBtns+1) {
						_btnLvlIdx++;
					}
					// fadeout prev button, enable this button
					_btns[numBtns+1-_btnLvlIdx].sprite.alpha = 1f;
					_btns[numBtns+1-_btnLvlIdx].sprite.color = Color.white;
					_btnSelIdx = _buttons.IndexOf(_btns[numBtns+1-_btnLvlIdx]);
				}
			}
		} else if (NBUtils.upSelected(noDialogs)) {
			// mute active alphas
			foreach (TDButton b in _buttons) {
				b.sprite.alpha = 0.5f;
			}
			foreach (TDButton b in _btns) {
				b.sprite.color = Color.grey;
			}

			// Level 2 is the fourth button, used only on tab 0 when ads exist; otherwise up from
			// the back button or level 1 jumps straight past it to the third button.
			if (_btnLvlIdx == 0) {
				_btnLvlIdx = 1;
			}
			// Level 2, the fourth button, is reachable only on tab 0 with ads, so other cases jump
			// from level 1 to 2 and the increment lands on level 3. The cap at numBtns+1 keeps
			// focus on the top button when pressing up at level 5.
			if ((_btnLvlIdx <= 1 && !_hasAd && _selectIndex == 0) || (_btnLvlIdx <= 1 && _selectIndex > 0)) {
				_btnLvlIdx = 2;
			}

			if (_btnLvlIdx < numBtns+1) {
				_btnLvlIdx++;
			}

			// activate btn
			_prevButton.sprite.alpha = 1f;
			_nextButton.sprite.alpha = 1f;

			// fadeout prev button, enable this button
			_btns[numBtns+1-_btnLvlIdx].sprite.alpha = 1f;
			_btns[numBtns+1-_btnLvlIdx].sprite.color = Color.white;
			_btnSelIdx = _buttons.IndexOf(_btns[numBtns+1-_btnLvlIdx]);
		} else if (NBUtils.downSelected(noDialogs)) {
			// mute active alphas
			foreach (TDButton b in _buttons) {
				b.sprite.alpha = 0.5f;
			}
			foreach (TDButton b in _btns) {
				b.sprite.color = Color.grey;
			}

			// From the third button with no visible fourth button, or from the fourth button, down
			// goes straight to the back button.
			if ((_btnLvlIdx == 3 && !_hasAd && _selectIndex == 0) || (_btnLvlIdx == 3 && _selectIndex > 0) || _btnLvlIdx == 2) {
				_btnLvlIdx = 1;
			}

			if (_btnLvlIdx > 0) {
				_btnLvlIdx--;
			}
			Debug.Log(_btnLvlIdx + " - " + _selectIndex);
			if (_btnLvlIdx == 0) {
				// activate back btn
				_prevButton.sprite.alpha = 0.5f;
				_nextButton.sprite.alpha = 0.5f;
				_backButton.sprite.alpha = 1f;
				_btnSelIdx = _buttons.IndexOf(_backButton);
			} else {
				// activate this new btn
				_btns[numBtns+1-_btnLvlIdx].sprite.alpha = 1f;
				_btns[numBtns+1-_btnLvlIdx].sprite.color = Color.white;
				_btnSelIdx = _buttons.IndexOf(_btns[numBtns+1-_btnLvlIdx]);
			}
		} else if (NBUtils.selectSelected(noDialogs)) {
			// The back button sits at index 4 of _buttons; any other index is an IAP button.
			if (_btnSelIdx == _buttons.IndexOf(_backButton)) {
				HandleBackButton(_backButton);
			} else {
				HandleIAPButton(_buttons[_btnSelIdx]);
			}
		} else if (NBUtils.backSelected(noDialogs)) {
			HandleBackButton(_backButton);
		}

		if (TDDialogQueue.currentDialog() != null)
			return;
	}

	private void HandlePrevButton(TDButton button) {
		// Wraps from the first tab to the last; HandleNextButton wraps the other way with modulo.
		_selectIndex = _selectIndex - 1;
		if (_selectIndex < 0)
			_selectIndex = numTabs - 1;
		
		DoLayout();
	}
	
	private void HandleNextButton(TDButton button) {
		_selectIndex = (_selectIndex + 1) % numTabs;
		DoLayout();
	}

	/// <summary>
	/// Both the on-screen back button and the back input close the page through the game instance.
	/// </summary>
	private void HandleBackButton(TDButton button) {
			TDGame.instance.ClosePurchasePage();
	}

	override public void HandleAddedToStage() {
		NBUtils.inputBlocked = true;
		// Each subscription here has a matching removal in HandleRemovedFromStage; a missing
		// removal would keep layout, update and touches running on a page no longer shown.
		Futile.screen.SignalOrientationChange += DoLayout;
		Futile.screen.SignalResize += HandleResize;
		Futile.instance.SignalUpdate += HandleUpdate;
		Futile.touchManager.AddSingleTouchTarget(this);
		base.HandleAddedToStage();
	}

	override public void HandleRemovedFromStage() {
		// Releases the input block that HandleUpdate sets every frame.
		NBUtils.inputBlocked = false;
		Futile.screen.SignalOrientationChange -= DoLayout;
		Futile.screen.SignalResize -= HandleResize;
		Futile.instance.SignalUpdate -= HandleUpdate;
		Futile.touchManager.RemoveSingleTouchTarget(this);
		base.HandleRemovedFromStage();
	}
}
