/*
 * Drives the game through GameRun, which taps controls, presses keys, runs frames and records a
 * log, to check the first start and every main menu control. Each test builds its own GameRun, so
 * prefs set before Restart are what the game reads when it starts again. Dialog text comes from
 * TDDialogQueue.currentDialog(), and side effects come from g.log or static flags.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class MenuTests
{
    [Fact]
    public void FirstStartOpensTheMainMenuWithTitleMusicAndTheTutorialOn()
    {
        // A new GameRun with no prefs stands for the very first launch, so the tutorial flag must
        // be on.
        GameRun g = new GameRun();
        g.Page<TDMainMenuPage>();
        Assert.True(g.Shows("button_play") && g.Shows("button_shop") && g.Shows("button_quests"));
        // Music start is checked through the harness log rather than through audio state.
        Assert.Contains("Playing music: title", g.log.ToString());
        Assert.True(TDGame.tutorial);
    }
}

public class MainMenuTests
{
    [Fact]
    public void EveryMainMenuButtonDoesItsJob()
    {
        GameRun g = new GameRun();
        // While the tutorial is on, quests and shop each answer with a dialog instead of a page;
        // Continue dismisses it so the next tap reaches the menu.
        g.Tap("button_quests");
        Assert.Contains("reach Courtyard 1", TDDialogQueue.currentDialog()._msgLbl.text);
        g.Tap("Continue").Tap("button_shop");
        Assert.Contains("complete the tutorial", TDDialogQueue.currentDialog()._msgLbl.text);
        g.Tap("Continue").Tap("button_games");
        Assert.Contains("OpenURL: http://www.studio.example/moregames.php?platform=LinuxPlayer", g.log.ToString());
        // Page changes take frames to settle, so Frames(2) runs before Page asserts which page is
        // current.
        g.Tap("button_options").Frames(2).Page<TDOptionsPage>();
        g.Tap("button_back").Frames(2).Page<TDMainMenuPage>();
        // Escape on the main menu only asks to quit; Host.hasQuit is set once Quit is tapped.
        g.Key("Escape");
        Assert.Equal("Would you like to quit?", TDDialogQueue.currentDialog()._msgLbl.text);
        g.Tap("Quit");
        Assert.True(Host.hasQuit);
    }

    [Fact]
    public void TheArenaOpensFromABestScoreOf90AndTheShopAfterTheTutorial()
    {
        GameRun g = new GameRun();
        // Both prefs must be set before Restart because the game reads them at start; 90 equals
        // ScoreAtLevel(4) in the rule tests.
        PlayerPrefs.SetInt("tutcomplete", 1);
        PlayerPrefs.SetString("heroscores", "90");
        g.Restart().Tap("button_shop").Frames(2).Page<TDShopPage>();
        g.Tap("button_back").Frames(2).Tap("button_quests").Frames(2).Page<TDArenaPage>();
    }
}

public class OptionsTests
{
    [Fact]
    public void TogglesLastAcrossARestart()
    {
        GameRun g = new GameRun();
        g.Tap("button_options").Frames(2);
        Assert.False(g.Shows("Record Replays"));
        // Focus order: back, music, sounds, tutorial, right-handed, help.
        g.Key("RightArrow").Key("Return").Key("RightArrow").Key("Return").Key("RightArrow").Key("Return").Key("RightArrow").Key("Return");
        // Focus starts on back, so each RightArrow then Return flips the next toggle: music,
        // sounds, tutorial, right-handed; the restart proves all four were saved.
        g.Restart();
        Assert.True(NBSoundManager.isMusicMuted);
        Assert.True(NBSoundManager.isSFXMuted);
        Assert.False(TDGame.tutorial);
        Assert.True(TDGame.rightHanded);
        // Only the log after the last main menu construction is searched, so music from the first
        // start doesn't count.
        Assert.DoesNotContain("Playing music", g.log.ToString().Substring(g.log.ToString().LastIndexOf("TDMainMenuPage()")));
    }

    [Fact]
    public void SupportCodeDialogLeadsToAnEmail()
    {
        GameRun g = new GameRun();
        g.Tap("button_options").Frames(2).Tap("button_help");
        // The help dialog shows the player's support code, which the email link must carry
        // URL-encoded in its body.
        Assert.Contains(NBUtils.playerID(), TDDialogQueue.currentDialog()._msgLbl.text);
        g.Tap("Email");
        Assert.Contains("OpenURL: mailto:support@gamestudio.example?subject=Support%20Code&body=Support%20Code%3A%0A" + NBUtils.playerID() + "%0ADevice%3A%0A", g.log.ToString());
        g.Tap("button_restore");
        // Only the log prefix is checked, not which purchases came back.
        Assert.Contains("Restored purchases: ", g.log.ToString());
    }
}
