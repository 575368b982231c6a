/*
 * Plays a fresh run from the play button through the tutorial, checking that a tip pauses play
 * until its prompted swipe and that finishing ends the tutorial at party select.
 */
using UnityEngine;
using Xunit;

public class TutorialTests
{
    [Fact]
    public void TipsPauseTheRoomAndClearingItEndsTheTutorialAtPartySelect()
    {
        GameRun g = new GameRun();
        g.Tap("button_play").Frames(300);
        g.Page<TDGamePage>();
        Assert.True(TDGamePage.paused);
        Assert.Equal(TDCharacterDir.Down, TDGamePage.tipSwipe);
        float x = TDGamePage.instance._mainChar.x;
        // LeftArrow is not the prompted direction, so the paused character's x must stay
        // unchanged.
        g.Frames(60).Key("LeftArrow").Frames(10);
        Assert.Equal(x, TDGamePage.instance._mainChar.x);
        g.Key("DownArrow").Frames(10);
        Assert.False(TDGamePage.paused);
        g.PlayTutorial();
        g.Page<TDPartySelectPage>();
        Assert.False(TDGame.tutorial);
        // Completion must also be saved in PlayerPrefs, not just in the static flag.
        Assert.True(PlayerPrefs.HasKey("tutcomplete"));
    }
}
