/*
 * Checks game rules directly against TDGame and the dialog and input helpers: XP to hero level,
 * room scores and their inverse, what a save keeps, dialog queuing and blocked input. State is set
 * through PlayerPrefs or TDGame statics, then g.Restart reloads it, so each assertion sees values
 * as the game reads them at start.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class GameStateRuleTests
{
    [Fact]
    public void HeroLevelIsHowManyXPLevelsTheHeroReached()
    {
        GameRun g = new GameRun();
        // Pairs XP with the expected level: levels begin at 500, 5500 and 25500 XP, so 499 is
        // still 0, 5499 is still 1 and 99999 is 3.
        int[] expected = { 0, 0, 1, 1, 2, 3, 3 };
        int[] xps = { 0, 499, 500, 5499, 5500, 25500, 99999 };
        for (int i = 0; i < xps.Length; i++)
        {
            PlayerPrefs.SetString("heroxp", xps[i].ToString());
            g.Restart();
            Assert.Equal(expected[i], TDGame.LevelForHero(1));
        }
        PlayerPrefs.SetString("heroxp", "3000");
        g.Restart();
        // 3000 XP is halfway from 500 to 5500, so progress is 0.5; the 2500 gem price matches the
        // 2500 XP still missing.
        Assert.Equal(0.5f, TDGame.PercentToNextLevel(1));
        Assert.Equal(2500, TDGame.GemsToBuyNextLevel(1));
    }

    [Fact]
    public void RoomScoresAndTheirInverse()
    {
        new GameRun();
        // ScoreAtLevel gives the score at which a room starts and LevelReachedWithScore inverts
        // it, so 89 is still room 3 and 90 is room 4; the loop checks the inverse for rooms 1 to
        // 29.
        Assert.Equal(0, TDGame.instance.ScoreAtLevel(1));
        Assert.Equal(25, TDGame.instance.ScoreAtLevel(2));
        Assert.Equal(90, TDGame.instance.ScoreAtLevel(4));
        Assert.Equal(3, TDGame.instance.LevelReachedWithScore(89));
        Assert.Equal(4, TDGame.instance.LevelReachedWithScore(90));
        for (int level = 1; level < 30; level++)
        {
            Assert.Equal(level, TDGame.instance.LevelReachedWithScore(TDGame.instance.ScoreAtLevel(level)));
        }
        TDGame.roomLevel = 8;
        Assert.Equal(0, TDGame.StageNumber());
        Assert.Equal(2, TDGame.PrestiegeNumber());
    }

    [Fact]
    public void ASaveRestoresAllThePlayerOwns()
    {
        GameRun g = new GameRun();
        TDGame.gems = 1234;
        TDGame.crystals = 7;
        TDGame.bestRunGems = 55;
        TDGame.unlockedCharList.Add(9);
        TDGame.AddXPForHero(2, 600);
        TDGame.heroScores[4] = 77;
        TDGame.SetUpgradeLevel("powerup_bomb", 2);
        TDGame.SetBoostsLeft("boost_shield", 1);
        TDGame.instance.SaveGameData();
        // Gems and crystals are zeroed after the save, so the assertions prove Restart reloaded
        // them.
        TDGame.gems = TDGame.crystals = 0;
        g.Restart();
        Assert.Equal(1234, TDGame.gems);
        Assert.Equal(7, TDGame.crystals);
        Assert.Equal(55, TDGame.bestRunGems);
        // Heroes 1 to 3 start unlocked; hero 9 must come back in both the list and the
        // unlockedChars lookup.
        Assert.Equal(new List<int> { 1, 2, 3, 9 }, TDGame.unlockedCharList);
        Assert.True(TDGame.unlockedChars[9]);
        // 600 XP for hero 2 passes 500, so its level is 1.
        Assert.Equal(1, TDGame.LevelForHero(2));
        Assert.Equal(77, TDGame.BestHeroScore());
        Assert.Equal(2, TDGame.GetUpgradeLevel("powerup_bomb"));
        Assert.Equal(1, TDGame.GetBoostsLeft("boost_shield"));
    }
}

public class DialogAndInputRuleTests
{
    [Fact]
    public void ADialogQueuedBehindAnotherShowsOnceTheFirstIsDismissed()
    {
        GameRun g = new GameRun();
        TDDialog first = new TDDialog("first", "OK");
        TDDialog second = new TDDialog("second", "Yes");
        // Both dialogs are queued at once; only the first shows until it is dismissed.
        TDDialogQueue.addDialog(first);
        TDDialogQueue.addDialog(second);
        g.Frames(30);
        Assert.True(g.Shows("\"first\"") && !g.Shows("\"second\""));
        g.Tap("OK");
        Assert.Same(second, TDDialogQueue.currentDialog());
        Assert.True(g.Shows("\"second\"") && !g.Shows("\"first\""));
        // Return confirms the second dialog like a tap, and an empty queue lifts the input block.
        g.Key("Return");
        Assert.Null(TDDialogQueue.currentDialog());
        Assert.False(NBUtils.inputBlocked);
    }

    [Fact]
    public void InputIsNotReadWhileBlockedUnlessAsked()
    {
        GameRun g = new GameRun();
        List<bool> read = new List<bool>();
        // On each update with a key down, selectSelected is read without and then with true; the
        // expected list is false then true while blocked, then true and true once unblocked.
        Futile.instance.SignalUpdate += () => { if (Input.anyKey) { read.Add(NBUtils.selectSelected()); read.Add(NBUtils.selectSelected(true)); } };
        NBUtils.inputBlocked = true;
        g.Do("key Return");
        NBUtils.inputBlocked = false;
        g.Do("key Return");
        Assert.Equal(new List<bool> { false, true, true, true }, read);
    }
}
