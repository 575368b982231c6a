/*
 * Covers the store with its three tabs, and what purchases credit. AtGameOver enters a room, sets
 * Application.platform, and runs 600 frames until the run ends so the more-tokens button is on
 * screen. On the default platform buying is not offered; on Android a buy stays unpaid unless a
 * test turns on paid mode with AppStore.SetPaidForTests.
 */
using UnityEngine;
using Xunit;

public class StoreTests
{
    static GameRun AtGameOver(RuntimePlatform platform = RuntimePlatform.LinuxPlayer)
    {
        GameRun g = RoomTests.InRoom();
        Application.platform = platform;
        g.Frames(600);
        Assert.True(TDGamePage._gameOver);
        return g;
    }

    [Fact]
    public void TheStoreSwitchesTabsAndSaysItIsNotAvailableOnThisPlatform()
    {
        GameRun g = AtGameOver();
        g.Tap("button_moretokens");
        // The more-tokens button opens the first tab, and on this platform its fourth slot is
        // hidden.
        Assert.True(g.Shows("IAP1_header") && !g.Shows("IAP1_button4"));
        g.Tap("button_right");
        Assert.True(g.Shows("IAP2_header"));
        g.Key("RightArrow");
        Assert.True(g.Shows("IAP3_header"));
        // A tap at this screen point must bring back the first tab.
        g.Do("tap -150 106").Frames(1);
        Assert.True(g.Shows("IAP1_header"));
        g.Tap("IAP1_button2");
        Assert.Equal("Not available on this platform, sorry!", TDDialogQueue.currentDialog()._msgLbl.text.Replace("\n", " "));
        // Back closes the store and leaves the game over screen under it.
        g.Tap("Continue").Tap("button_back");
        Assert.False(g.Shows("IAP1_header"));
        g.Page<TDGamePage>();
        Assert.True(g.Shows("death_bg"));
    }

    [Fact]
    public void ThePageBelowTheStoreTakesNoTaps()
    {
        GameRun g = new GameRun();
        PlayerPrefs.SetInt("tutcomplete", 1);
        g.Restart().Tap("button_play").Frames(2).Tap("button_buystar").Tap("Get Gems");
        Assert.True(g.Shows("IAP2_header"));
        // This point lies over the page below the store; it must not act, so hero select stays,
        // and after back, play works again.
        g.Do("tap 218 -128").Frames(2).Page<TDPartySelectPage>();
        g.Tap("button_back").Tap("button_play").Frames(2).Page<TDResultPage>();
    }

    [Fact]
    public void TooFewTokensLeadToTheStore()
    {
        GameRun g = ResultPageTests.AtResultPage();
        TDGame.crystals = 0;
        // With no tokens, adding a hero offers Get Tokens, which opens the first tab.
        g.Tap("button_addhero").Tap("Get Tokens");
        Assert.True(g.Shows("IAP1_header"));
    }

    [Fact]
    public void OnAndroidABuyIsUnpaidAndAVideoGivesAToken()
    {
        GameRun g = AtGameOver(RuntimePlatform.Android);
        int crystals = TDGame.crystals;
        g.Tap("button_moretokens").Tap("IAP1_button1");
        // Without paid mode, the buy is logged as unpaid and no token is added.
        Assert.Contains("tokens1 unpaid", g.log.ToString());
        Assert.Equal(crystals, TDGame.crystals);
        // On Android the fourth slot offers a video, which gives one token.
        g.Tap("IAP1_button4").Tap("Free Token").Frames(2);
        Assert.Equal(crystals + 1, TDGame.crystals);
        Assert.Equal("Thanks for watching, you've been given 1 free token!", TDDialogQueue.currentDialog()._msgLbl.text.Replace("\n", " "));
    }

    [Fact]
    public void KeyFocusLeavesTheHiddenFourthSlotAfterATabChange()
    {
        GameRun g = AtGameOver(RuntimePlatform.Android);
        // After the tab change, Down and Return must act on a shown control instead of the hidden
        // fourth slot, which takes the store off the gems tab.
        g.Tap("button_moretokens").Key("DownArrow").Key("UpArrow").Tap("button_right").Key("DownArrow").Key("Return");
        Assert.False(g.Shows("IAP2_header"));
    }

    [Fact]
    public void APaidStoreCreditsHeroesAndCurrency()
    {
        GameRun g = new GameRun();
        // Paid mode is static, so it is turned off again at the end.
        AppStore.SetPaidForTests(true);
        int gems = TDGame.gems, crystals = TDGame.crystals;
        NBPurchaseManager.MakePurchase("iap.hero7");
        NBPurchaseManager.MakePurchase("iapc.gems5");
        NBPurchaseManager.MakePurchase("iapc.tokens20");
        NBPurchaseManager.MakePurchase("iapc.combo1");
        Assert.Contains(7, TDGame.unlockedCharList);
        // From the asserted totals, the gem and combo items add 6000 gems together, and the token
        // and combo items add 21 tokens.
        Assert.Equal(gems + 6000, TDGame.gems);
        Assert.Equal(crystals + 21, TDGame.crystals);
        g.Restart();
        Assert.Equal(gems + 6000, TDGame.gems);
        // Hero 7 is removed, and restoring purchases must give it back.
        TDGame.unlockedCharList.Remove(7);
        NBPurchaseManager.RestorePurchases();
        Assert.Contains(7, TDGame.unlockedCharList);
        AppStore.SetPaidForTests(false);
    }
}
