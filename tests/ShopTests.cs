/*
 * Covers the upgrade shop. WithGems marks the tutorial done and seeds gems before Restart, so the
 * main menu badge counts the upgrades the player can afford. Tests buy upgrades by tapping their
 * labels, matched as the screen dump writes them, then play into a room to see the upgrade at
 * work.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class ShopTests
{
    static GameRun WithGems(int gems)
    {
        GameRun g = new GameRun();
        PlayerPrefs.SetInt("tutcomplete", 1);
        PlayerPrefs.SetInt("gems", gems);
        return g.Restart();
    }

    [Fact]
    public void BuyingAnUpgradeTakesGemsRaisesItsLevelAndMovesTheBadge()
    {
        GameRun g = WithGems(600);
        // 600 gems afford 7 upgrades; after the 250 gem bomb, 350 afford 6.
        Assert.True(g.Shows("shopbadge") && g.Shows("\"7\""));
        g.Tap("button_shop").Frames(2).Page<TDShopPage>();
        Assert.True(g.Shows("\"Bomb 0/5\\n250 gems\""));
        g.Tap("Bomb 0/5\\n250 gems").Tap("Upgrade");
        Assert.Equal(1, TDGame.GetUpgradeLevel("powerup_bomb"));
        Assert.Equal(350, TDGame.gems);
        // The bomb's price rises from 250 to 500 at level 1.
        Assert.True(g.Shows("\"Bomb 1/5\\n500 gems\""));
        g.Tap("button_back").Frames(2);
        Assert.True(g.Shows("\"6\""));
        // Restart proves both the upgrade level and the remaining gems were saved.
        g.Restart();
        Assert.Equal(1, TDGame.GetUpgradeLevel("powerup_bomb"));
        Assert.Equal(350, TDGame.gems);
    }

    [Fact]
    public void TooFewGemsOffersTheStoresGemsTab()
    {
        GameRun g = WithGems(100);
        // With 100 gems nothing is affordable, so no badge; a 5000 gem item offers Get Gems
        // instead and its level stays 0.
        Assert.False(g.Shows("shopbadge"));
        g.Tap("button_shop").Frames(2).Tap("Red Gems 0/1\\n5000 gems").Tap("Get Gems");
        Assert.True(g.Shows("IAP2_header"));
        Assert.Equal(0, TDGame.GetUpgradeLevel("3gem_1"));
    }

    [Fact]
    public void ABoughtGemUpgradeTakesEffectInTheNextRun()
    {
        GameRun g = WithGems(2600);
        g.Tap("button_shop").Frames(2).Tap("Blue Gems 0/1\\n2500 gems").Tap("Upgrade");
        // The three plays pass the main menu, hero select and result page to enter a room.
        g.Tap("button_back").Frames(2).Tap("button_play").Frames(2).Tap("button_play").Frames(2).Tap("button_play").Frames(2);
        g.Page<TDGamePage>();
        // Draws _gemCacheSize gems from the cache; with the blue gem upgrade at least one must be
        // a Gem5.
        Assert.Contains(Enumerable.Range(0, TDGamePage._gemCacheSize).Select(i => TDGamePage.GetCachedGem().type), t => t == TDLootType.Gem5);
    }

    [Fact]
    public void ABoughtPowerUpCanDropInTheNextRun()
    {
        GameRun g = WithGems(300);
        g.Tap("button_shop").Frames(2).Tap("Bomb 0/5\\n250 gems").Tap("Upgrade");
        g.Tap("button_back").Frames(2).Tap("button_play").Frames(2).Tap("button_play").Frames(2).Tap("button_play").Frames(2);
        TDMap map = TDGamePage.instance._mainChar.map;
        // Three hundred rats are spawned and killed so that a bomb gets many chances to appear
        // among the drops.
        for (int i = 0; i < 300; i++)
        {
            TDCharacter rat = new TDCharacter(TDCharacterType.Enemy, 1);
            rat.SetPosition(100 + i, -100);
            map.AddCharacter(rat);
            rat.ApplyDamage(9999);
        }
        Assert.Contains(Enumerable.Range(0, map.lootContainer.GetChildCount()).Select(i => ((TDLoot)map.lootContainer.GetChildAt(i)).type), t => t == TDLootType.PupBomb);
    }

    [Fact]
    public void TheGameOverShopButtonShowsTheAffordableCount()
    {
        GameRun g = WithGems(300);
        g.Tap("button_play").Frames(2).Tap("button_play").Frames(2).Tap("button_play").Frames(600);
        // After 600 frames the run has ended; with 300 gems the end screen's shop button pulses
        // and shows 7.
        Assert.True(g.Shows("button_endgame_shop_pulse") && g.Shows("\"7\""));
        g.Tap("button_endgame_shop_pulse").Frames(2).Page<TDShopPage>();
    }
}
