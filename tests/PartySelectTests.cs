/*
 * Covers the hero picker reached from the main menu: browsing heroes, reading their info, drawing
 * large currency counts, buying a star with gems, locked heroes and the daily play limit.
 * AtPartySelect marks the tutorial done and seeds gems in PlayerPrefs before Restart, taps play
 * and waits two frames. Other tests start from it and read results from dialog text, the screen
 * dump and TDGame statics.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

public class PartySelectTests
{
    /// <summary>
    /// gems defaults to 0, so a test that buys must pass a balance.
    /// </summary>
    public static GameRun AtPartySelect(int gems = 0)
    {
        GameRun g = new GameRun();
        PlayerPrefs.SetInt("tutcomplete", 1);
        PlayerPrefs.SetInt("gems", gems);
        g.Restart().Tap("button_play").Frames(2);
        g.Page<TDPartySelectPage>();
        return g;
    }

    [Fact]
    public void BrowseHeroesAndReadTheirInfo()
    {
        GameRun g = AtPartySelect();
        // The quotes are part of the searched text, so only a label reading exactly this name
        // matches.
        Assert.True(g.Shows("\"Ulrich\""));
        g.Tap("button_right");
        Assert.True(g.Shows("\"Merida\""));
        // Arrow keys browse just like the arrow buttons; two frames let the change show.
        g.Key("LeftArrow").Frames(2);
        Assert.True(g.Shows("\"Ulrich\""));
        g.Tap("button_help");
        Assert.StartsWith("Ulrich is an outcast knight", TDDialogQueue.currentDialog()._msgLbl.text);
        g.Tap("OK").Tap("button_back").Frames(2).Page<TDMainMenuPage>();
    }

    [Fact]
    public void GemAndTokenCountsOfOverABillionShowEveryDigit()
    {
        GameRun g = new GameRun();
        PlayerPrefs.SetInt("tutcomplete", 1);
        PlayerPrefs.SetInt("gems", 1000000000);
        PlayerPrefs.SetInt("crystals", 1234567890);
        string screen = g.Restart().Tap("button_play").Frames(2).Screen();
        // Each digit is its own sprite named gems_ plus the digit, in screen order, so joining the
        // captures rebuilds the count; all ten digits must be present.
        Assert.Equal("1000000000", string.Concat(Regex.Matches(screen, @"gems_(\d) ").Select(m => m.Groups[1].Value)));
        Assert.Equal("1234567890", string.Concat(Regex.Matches(screen, @"crystalnum_(\d) ").Select(m => m.Groups[1].Value)));
    }

    [Fact]
    public void BuyAStarWithGemsOrGoToTheStoreWithTooFew()
    {
        GameRun g = AtPartySelect(600);
        g.Tap("button_buystar");
        // Dialog text may wrap, so line breaks become spaces before comparing.
        Assert.Equal("Upgrade Ulrich to 1 stars for 500 gems?", TDDialogQueue.currentDialog()._msgLbl.text.Replace("\n", " "));
        g.Tap("Upgrade").Tap("OK");
        Assert.Equal(1, TDGame.LevelForHero(1));
        // 600 minus the 500 gem price leaves 100, too few for another star, so the next buystar
        // offers Get Gems, which opens the store's gems tab.
        Assert.Equal(100, TDGame.gems);
        g.Tap("button_buystar").Tap("Get Gems");
        Assert.True(g.Shows("IAP2_header"));
    }

    [Fact]
    public void ALockedHeroOffersItsPurchase()
    {
        GameRun g = AtPartySelect();
        g.Tap("button_right").Tap("button_right").Tap("button_right");
        // Three taps right from Ulrich reach the fourth hero, which starts locked, so play shows
        // disabled.
        Assert.True(g.Shows("\"Arcane\"") && g.Shows("button_play_disabled"));
        g.Tap("Unlock Now!");
        Assert.Contains("can be unlocked by beating Forest 1", TDDialogQueue.currentDialog()._msgLbl.text.Replace("\n", " "));
        g.Tap("Purchase!");
        Assert.Equal("Not available on this platform, sorry!", TDDialogQueue.currentDialog()._msgLbl.text.Replace("\n", " "));
    }

    [Fact]
    public void PlayOpensTheResultPageUntilTheDailyLimit()
    {
        GameRun g = AtPartySelect();
        g.Tap("button_play").Frames(2).Page<TDResultPage>();
        // A new run's party holds only the hero on show, id 1.
        Assert.Equal(new List<int> { 1 }, TDGame.party);
        // pcount past consoleFreePlayFirst stands for free plays already used; back on hero
        // select, a buy button replaces play.
        PlayerPrefs.SetInt("pcount", TDGame.consoleFreePlayFirst + 1);
        g.Key("Escape").Frames(2).Page<TDPartySelectPage>();
        Assert.True(g.Shows("button_buygame"));
        g.Tap("button_buygame");
        Assert.Contains("daily play limit", TDDialogQueue.currentDialog()._msgLbl.text.Replace("\n", " "));
    }
}
