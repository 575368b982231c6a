/*
 * Covers the page between rooms, reached by tapping play on the main menu and then on hero select.
 * AtResultPage seeds heroscores before Restart because the best score decides which boosts can be
 * bought. Tests spend tokens (TDGame.crystals) on heroes and boosts, leave with Escape, and
 * restart to see what was saved.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class ResultPageTests
{
    public static GameRun AtResultPage(string heroScores = "0")
    {
        GameRun g = new GameRun();
        PlayerPrefs.SetInt("tutcomplete", 1);
        PlayerPrefs.SetString("heroscores", heroScores);
        g.Restart().Tap("button_play").Frames(2).Tap("button_play").Frames(2);
        g.Page<TDResultPage>();
        return g;
    }

    [Fact]
    public void TokensAddAHeroAndABuff()
    {
        GameRun g = AtResultPage();
        // From the asserted counts a run starts with 3 tokens; the added hero costs one and the
        // boost another.
        g.Tap("button_addhero").Tap("Add Hero");
        Assert.Equal(2, TDGame.party.Count);
        Assert.Equal(2, TDGame.crystals);
        g.Tap("boost_vitality").Tap("Buy");
        Assert.Equal(1, TDGame.GetBoostsLeft("boost_vitality"));
        Assert.Equal(1, TDGame.crystals);
        Assert.True(g.Shows("stage_active") && g.Shows("stage_road") && g.Shows("hero4_d2"));
    }

    [Fact]
    public void FastForwardSkipsToTheNextRoom()
    {
        // A best score of 200 makes the party boost buyable; it skips room 1, so roomLevel is 2
        // and mobs is 25, the score of room 2, and it also adds a hero.
        GameRun g = AtResultPage("200");
        g.Tap("boost_party").Tap("Buy").Frames(2);
        Assert.Equal(2, TDGame.roomLevel);
        Assert.Equal(25, TDGame.mobs);
        Assert.Equal(2, TDGame.party.Count);
        g.Page<TDResultPage>();
        g.Tap("button_play").Frames(2).Page<TDGamePage>();
    }

    [Fact]
    public void BackAtRoomOneAbandonsTheRunAndLaterAsksToQuit()
    {
        GameRun g = AtResultPage();
        // At room 1, Escape abandons the run: the party is cleared and no progress key is saved.
        g.Key("Escape").Frames(2).Page<TDPartySelectPage>();
        Assert.Empty(TDGame.party);
        Assert.False(PlayerPrefs.HasKey("progress"));
        g = AtResultPage("200");
        // Past room 1 the same key asks to quit instead and says progress is kept.
        g.Tap("boost_party").Tap("Buy").Frames(2).Key("Escape");
        Assert.Equal("Would you like to quit? (Progress will be saved)", TDDialogQueue.currentDialog()._msgLbl.text.Replace("\n", " "));
    }

    [Fact]
    public void TheRefundAtRoomOneIsKeptWhenTheGameCloses()
    {
        GameRun g = AtResultPage();
        // Leaving at room 1 refunds the hero's token, 2 back to 3; Host.End stands for the game
        // closing, so the Restart proves the refund was written out.
        g.Tap("button_addhero").Tap("Add Hero").Key("Escape").Frames(2).Page<TDPartySelectPage>();
        Assert.Equal(3, TDGame.crystals);
        Host.End();
        g.Restart();
        Assert.Equal(3, TDGame.crystals);
    }

    [Fact]
    public void ASavedRunResumesOnTheResultPage()
    {
        GameRun g = AtResultPage();
        g.Tap("button_addhero").Tap("Add Hero");
        // The party is copied because Restart reloads TDGame.party; the saved run must resume at
        // room 1 on the result page.
        List<int> party = new List<int>(TDGame.party);
        g.Restart().Page<TDResultPage>();
        Assert.Equal(party, TDGame.party);
        Assert.Equal(1, TDGame.roomLevel);
    }
}
