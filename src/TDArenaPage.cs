/*
 * Shows the current arena event and its leaderboards once the shared event client answers, and
 * first has a player with no guild name one. Start builds the widgets, finds or adds the client on
 * the Futile game object, hooks its four signals and sends its requests. The handlers then react
 * to the client: a register request opens the keyboard, which HandleUpdate polls each frame; an
 * error shows one dialog that leads back to the main menu; page-ready fills the labels and adds
 * them with the play button. Leaving the stage drops every subscription.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The arena: the current event and the guild leaderboards from the event server. A player with no
/// guild names one through the on-screen keyboard first. Play opens party select in guild mode.
/// </summary>
public class TDArenaPage : TDPage
{
	TDButton _backButton;
	TDButton _playButton;
	FLabel _statusLbl;
	FLabel _guildLbl;
	FLabel _ranksLbl;
	FLabel _crewBoardLbl;
	FLabel _worldBoardLbl;
	TDEventClient _eventClient;
	/// <summary>
	/// Non-null only while the guild-name keyboard is open; HandleUpdate polls it and blocks back
	/// and select meanwhile.
	/// </summary>
	TouchScreenKeyboard _keyboard;
	bool _ready;
	bool _errorShown;

	public TDArenaPage(Dictionary<string, object> args) : base(args)
	{
		TDGame.Log("TDArenaPage()");
	}

	public override void Start()
	{
		AddFrame();

		_backButton = new TDButton("button_back");
		AddChild(_backButton);
		_backButton.SignalRelease += HandleBackButton;

		// Added to the page only in HandlePageReady, so it can't be pressed before the boards
		// load.
		_playButton = new TDButton("button_playarena");
		_playButton.SignalRelease += HandlePlayButton;

		_statusLbl = new FLabel("TDGameFont", "Loading the arena...");
		AddChild(_statusLbl);
		_guildLbl = new FLabel("TDGameFont", string.Empty);
		_ranksLbl = new FLabel("TDGameFont", string.Empty);
		_crewBoardLbl = new FLabel("TDGameFont", string.Empty);
		_worldBoardLbl = new FLabel("TDGameFont", string.Empty);

		DoLayout();

		// Reuses a client that an earlier page left on the game object, otherwise adds one, so the
		// client outlives this page.
		_eventClient = (TDEventClient)Futile.instance.gameObject.GetComponent(typeof(TDEventClient));
		if (_eventClient == null)
		{
			_eventClient = (TDEventClient)Futile.instance.gameObject.AddComponent("TDEventClient");
		}
		// The client raises these without checking for listeners, so they are set before it is asked.
		_eventClient.SignalNeedRegister += HandleNeedRegister;
		_eventClient.SignalRegister += HandleRegister;
		_eventClient.SignalError += HandleError;
		_eventClient.SignalEventPageReady += HandlePageReady;

		_eventClient.checkForEventIfNeeded();
		// Ranks and boards are asked for on every visit, so they show the latest runs.
		_eventClient.downloadDynamicLB();
		_eventClient.checkForRewardIfNeeded();
	}

	void HandleLeaderboard(TDEventLB leaderboard)
	{
	}

	void HandleNeedRegister(bool needed)
	{
		_statusLbl.text = "Name your guild";
		_keyboard = TouchScreenKeyboard.Open(string.Empty, TouchScreenKeyboardType.Default);
	}

	void HandleRegister(bool registered)
	{
		if (registered)
		{
			_statusLbl.text = "Loading the arena...";
			_eventClient.downloadDynamicLB();
		}
		else
		{
			// Continue on this dialog reopens the keyboard, so the player keeps naming until a
			// name is accepted or they leave.
			TDDialog dlg = new TDDialog("That guild name can't be used, please try another.", "Continue", false);
			dlg.SignalSelection += (d) => HandleNeedRegister(true);
			TDDialogQueue.addDialog(dlg);
		}
	}

	void HandleError(bool error)
	{
		// Each failed request signals; one dialog tells of them all.
		if (_errorShown) return;
		_errorShown = true;
		_statusLbl.text = string.Empty;
		TDDialog dlg = new TDDialog("The arena can't be reached right now, please try again later.", "Continue", false);
		dlg.SignalSelection += (d) => HandleBackButton(_backButton);
		TDDialogQueue.addDialog(dlg);
	}

	void HandlePageReady(bool ready)
	{
		_ready = true;
		_statusLbl.text = "Arena high score: " + _eventClient.eventHighScore + "   Ends in " + TimeLeft(_eventClient.currentEvent.endTime - DateTime.Now);
		_guildLbl.text = PlayerPrefs.GetString("TDEventCrew");
		_ranksLbl.text = "Guild rank #" + _eventClient.crew_rank + "   Your rank #" + _eventClient.player_rank;
		// The crew board lists players and the world board lists guilds; Board gives at most five
		// rows of each, and empty text for a null board.
		_crewBoardLbl.text = "Guild\n" + Board(_eventClient.getEventLB(TDEventLBType.CrewEvent, HandleLeaderboard), false);
		_worldBoardLbl.text = "World\n" + Board(_eventClient.getEventLB(TDEventLBType.GlobalEvent, HandleLeaderboard), true);
		AddChild(_guildLbl);
		AddChild(_ranksLbl);
		AddChild(_crewBoardLbl);
		AddChild(_worldBoardLbl);
		AddChild(_playButton);
		DoLayout();
	}

	static string TimeLeft(TimeSpan left)
	{
		// A passed end shows 0m. With a day or more left it shows days and hours, else hours and
		// minutes: 1 d 5 h 30 min gives 1d 5h, and 3 h 20 min gives 3h 20m.
		if (left.TotalSeconds <= 0) return "0m";
		return left.Days > 0 ? left.Days + "d " + left.Hours + "h" : left.Hours + "h " + left.Minutes + "m";
	}

	/// <summary>The first rows of a leaderboard, one line each.</summary>
	static string Board(TDEventLB leaderboard, bool byGuild)
	{
		if (leaderboard == null) return string.Empty;
		List<string> lines = new List<string>();
		foreach (TDEventLBScore score in leaderboard.scores)
		{
			if (lines.Count == 5) break;
			// Player rows show YOU for the local player and otherwise up to the first six
			// characters of the ID; Math.Min keeps Substring in range for shorter IDs, so abc
			// stays abc.
			string who = byGuild ? score.groupName : (score.playerID == NBUtils.playerID() ? "YOU" : score.playerID.Substring(0, Math.Min(6, score.playerID.Length)));
			lines.Add("#" + score.rank + " " + who + " " + score.score);
		}
		return string.Join("\n", lines);
	}

	void DoLayout()
	{
		LayoutFrame();

		// On a screen 320 high, the guild label sits at 140, ranks at 124 and status at 108, and
		// both boards hang from 92, since anchorY 1 puts their top edge there.
		_guildLbl.y = Futile.screen.halfHeight - 20;
		_ranksLbl.y = _guildLbl.y - 16;
		_statusLbl.y = _ranksLbl.y - 16;
		_crewBoardLbl.anchorY = _worldBoardLbl.anchorY = 1;
		_crewBoardLbl.SetPosition(-Futile.screen.halfWidth / 2, _statusLbl.y - 16);
		_worldBoardLbl.SetPosition(Futile.screen.halfWidth / 2, _crewBoardLbl.y);

		// Back keeps its edge 16 in from the left and 8 up from the bottom, not its centre; play
		// mirrors it at the bottom right.
		_backButton.x = -Futile.screen.halfWidth + 16 + _backButton.sprite.width / 2;
		_backButton.y = -Futile.screen.halfHeight + 8 + _backButton.sprite.height / 2;
		_playButton.x = Futile.screen.halfWidth - 16 - _playButton.sprite.width / 2;
		_playButton.y = _backButton.y;
	}

	void HandleBackButton(TDButton button)
	{
		TDGame.instance.GoToPage(TDPageType.MainMenu, new Dictionary<string, object>());
	}

	void HandlePlayButton(TDButton button)
	{
		Dictionary<string, object> args = new Dictionary<string, object>();
		args["guildmode"] = 1;
		TDGame.instance.GoToPage(TDPageType.PartySelect, args);
	}

	public override void HandleAddedToStage()
	{
		Futile.instance.SignalUpdate += HandleUpdate;
		base.HandleAddedToStage();
	}

	public override void HandleRemovedFromStage()
	{
		Futile.instance.SignalUpdate -= HandleUpdate;
		// The client outlives the page, so without these removals its later signals would still
		// reach this page.
		_eventClient.SignalNeedRegister -= HandleNeedRegister;
		_eventClient.SignalRegister -= HandleRegister;
		_eventClient.SignalError -= HandleError;
		_eventClient.SignalEventPageReady -= HandlePageReady;
		base.HandleRemovedFromStage();
	}

	void HandleUpdate()
	{
		if (_keyboard != null && _keyboard.done)
		{
			string name = _keyboard.text.Trim();
			// Cleared before acting so the finished text is handled only once; blank text reopens
			// the keyboard instead of being sent.
			_keyboard = null;
			if (name == string.Empty)
			{
				HandleNeedRegister(true);
			}
			else
			{
				_eventClient.registerCrew(name);
			}
		}
		if (TDDialogQueue.currentDialog() != null || _keyboard != null)
		{
			return;
		}
		if (NBUtils.backSelected())
		{
			HandleBackButton(_backButton);
		}
		else if (_ready && NBUtils.selectSelected())
		{
			HandlePlayButton(_playButton);
		}
	}
}
