/*
 * Plays rooms through GameRun: InRoom reaches the result page and taps play once more to enter
 * TDGamePage. Tests run frames, press keys or swipe, and read the leader, the score in TDGame.mobs
 * and the game over flag. TDGame.godMode is static and shared by every test, so it is turned on
 * inside try and off in finally, even when steering fails.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class RoomTests
{
    public static GameRun InRoom(string prefs = "")
    {
        GameRun g = ResultPageTests.AtResultPage();
        g.Tap("button_play").Frames(2);
        g.Page<TDGamePage>();
        return g;
    }

    [Fact]
    public void ThePartyRunsTurnsOnKeysKillsCollectsAndPauses()
    {
        GameRun g = InRoom();
        TDCharacter leader = TDGamePage.instance._mainChar;
        // After thirty frames the leader still faces right, its starting direction.
        g.Frames(30);
        Assert.Equal(TDCharacterDir.Right, leader.facing);
        g.Key("UpArrow");
        Assert.Equal(TDCharacterDir.Up, leader.facing);
        TDGame.godMode = true;
        try
        {
            // SteerUntil keeps the party moving until it has killed 3 enemies and picked up a gem;
            // god mode keeps it alive meanwhile.
            g.SteerUntil(() => TDGame.mobs >= 3 && TDGame.runGems > 0);
        }
        finally
        {
            TDGame.godMode = false;
        }
        Assert.True(TDGame.mobs >= 3 && TDGame.runGems > 0);
        // The score's first digit is drawn as a sprite named score_ plus that digit.
        Assert.True(g.Shows("score_" + TDGame.mobs.ToString()[0]));
        g.Key("Return");
        Assert.True(TDGamePage.paused && g.Shows("paused"));
        // While paused, sixty frames must leave the leader in place; after unpausing, ten frames
        // must move it.
        float x = leader.x, y = leader.y;
        g.Frames(60);
        Assert.Equal(x, leader.x);
        Assert.Equal(y, leader.y);
        g.Key("Return");
        Assert.False(TDGamePage.paused);
        g.Frames(10);
        Assert.NotEqual(x + y, leader.x + leader.y);
    }

    [Fact]
    public void AWallEndsTheRunAndRetryRestoresTheRoomForATokenThenBackLeadsToPartySelect()
    {
        GameRun g = InRoom();
        // Six hundred frames of running straight on are enough to end the run.
        g.Frames(600);
        Assert.True(TDGamePage._gameOver);
        // Running straight on meets the wall, unless an enemy gets in the way first.
        Assert.True(g.Shows("\" Ulrich " + TDGamePage.deathMessage + "\"") && g.Shows("death_bg") && g.Shows("\"Best: 0\""));
        // Retry costs a token, 3 down to 2, and brings back the party as it was.
        g.Tap("button_retry").Frames(2).Page<TDResultPage>();
        Assert.Equal(2, TDGame.crystals);
        Assert.Equal(new List<int> { 1 }, TDGame.party);
        g.Tap("button_play").Frames(600);
        Assert.True(TDGamePage._gameOver);
        g.Tap("Back").Frames(2).Page<TDPartySelectPage>();
        Assert.Empty(TDGame.party);
    }

    [Fact]
    public void ClearingRoomOneUnlocksHeroFourAndLeadsToRoomTwo()
    {
        GameRun g = InRoom();
        TDGame.godMode = true;
        try
        {
            // The large step limit leaves time to clear the whole room in god mode; clearing it
            // sets _gameOver and shows a hero unlock dialog.
            g.SteerUntil(() => TDGamePage._gameOver, 60000);
        }
        finally
        {
            TDGame.godMode = false;
        }
        Assert.True(g.Shows("dialog_herounlock") && g.Shows("\"Arcane\""));
        Assert.Contains(4, TDGame.unlockedCharList);
        // Continue after the unlock leads to room 2, which starts at score 25.
        g.Frames(60).Tap("Continue").Frames(2).Page<TDResultPage>();
        Assert.Equal(2, TDGame.roomLevel);
        Assert.Equal(25, TDGame.mobs);
    }

    [Fact]
    public void ALevelUpDialogShowsWhenTheLeadersXPReachesALevel()
    {
        GameRun g = new GameRun();
        // 499 XP is one short of the 500 needed for level 1; with the score set to 1, the run's
        // end is expected to add enough XP to reach it.
        PlayerPrefs.SetString("heroxp", "499");
        PlayerPrefs.SetInt("tutcomplete", 1);
        // The three plays pass the main menu, hero select and result page.
        g.Restart().Tap("button_play").Frames(2).Tap("button_play").Frames(2).Tap("button_play").Frames(2);
        TDGame.mobs = 1;
        g.Frames(600).Tap("Back");
        Assert.Equal("Congratulations!\nUlrich has reached level 1!", TDDialogQueue.currentDialog()._msgLbl.text);
        Assert.Equal(1, TDGame.LevelForHero(1));
    }

    [Fact]
    public void OnATouchPlatformASwipeTurnsTheParty()
    {
        GameRun g = InRoom();
        // The platform is switched after entering the room; a swipe ending 40 above its start
        // turns the party up, and one ending 40 to the left turns it left.
        Application.platform = RuntimePlatform.Android;
        g.Frames(10).Do("swipe 0 0 0 40");
        Assert.Equal(TDCharacterDir.Up, TDGamePage.instance._mainChar.facing);
        g.Do("swipe 0 0 -40 0");
        Assert.Equal(TDCharacterDir.Left, TDGamePage.instance._mainChar.facing);
    }
}
