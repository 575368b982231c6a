/*
 * Arena event tests drive a headless GameRun against a local EventServer. WithServer starts the
 * server on a free loopback port and points TD_WWW_BASE at it, so the WWW stub sends the game's
 * requests there. It also seeds PlayerPrefs to skip the tutorial and set a best score, then
 * restarts the game. Each test taps through pages, steps frames and checks screen text, crystals,
 * PlayerPrefs and dialogs, stopping the server at the end, inside a finally block where a check
 * could fail midway.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using UnityEngine;
using Xunit;

public class ArenaTests
{
    static int FreePort()
    {
        // Port 0 lets the system pick a free port, and the listener is stopped at once so the
        // EventServer can bind that number.
        TcpListener l = new TcpListener(IPAddress.Loopback, 0);
        l.Start();
        int port = ((IPEndPoint)l.LocalEndpoint).Port;
        l.Stop();
        return port;
    }

    static GameRun WithServer(EventServer server, int bestScore = 90)
    {
        int port = FreePort();
        server.Start(port);
        GameRun g = new GameRun();
        // The variable and the prefs are set before Restart, so the new run starts with them and
        // reaches this server from its first request.
        Environment.SetEnvironmentVariable("TD_WWW_BASE", "http://127.0.0.1:" + port);
        PlayerPrefs.SetInt("tutcomplete", 1);
        PlayerPrefs.SetString("heroscores", bestScore.ToString());
        return g.Restart();
    }

    static EventServer Server(int seconds = 3600)
    {
        return new EventServer("EVENT_SALT_PLACEHOLDER", 2, 2, new[] { 1, 3 }, seconds);
    }

    [Fact]
    public void AGuildRegistersPlaysAnArenaRunAndItsScoreReachesTheBoards()
    {
        EventServer server = Server();
        try
        {
            GameRun g = WithServer(server);
            g.Tap("button_quests").Frames(5).Page<TDArenaPage>();
            Assert.NotNull(TouchScreenKeyboard.current);
            g.Do("type Knights").Frames(5);
            Assert.True(g.Shows("\"KNIGHTS\"") && g.Shows("\"Guild rank #0   Your rank #0\""));
            Assert.Contains("Arena high score: 0   Ends in 0h 59m", g.Screen());
            g.Tap("button_playarena").Frames(2).Page<TDPartySelectPage>();
            Assert.True(g.Shows("\"Merida\""));
            g.Tap("button_playarena").Tap("Yes").Frames(2).Page<TDResultPage>();
            Assert.Equal(2, TDGame.crystals);
            Assert.True(g.Shows("stagename_arena"));
            g.Tap("button_play").Frames(2).Page<TDGamePage>();
            Assert.True(TDGamePage.guildMode);
            // Each guild mob has half a health point more than the one before, also when a pack
            // rerolls the standing archer (type 3).
            var enemies = (System.Collections.Generic.List<TDCharacter>)typeof(TDGamePage).GetField("_enemies", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(TDGamePage.instance);
            // first marks where the hand-spawned mobs begin, and spawned is the guild counter at
            // that point. So the mob at index i expects (spawned + i - first) * 0.5 extra health,
            // cut to a whole number: with spawned 5, the third new mob gets (5 + 2) * 0.5 = 3.5,
            // so 3.
            int first = enemies.Count, spawned = (int)typeof(TDGamePage).GetField("guildMobsSpawned", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(TDGamePage.instance);
            for (int i = 0; i < 100; i++) typeof(TDGamePage).GetMethod("SpawnQuestMob", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(TDGamePage.instance, null);
            for (int i = first; i < enemies.Count; i++)
                Assert.Equal(new TDCharacter(TDCharacterType.Enemy, enemies[i].typeId).maxHealth + (int)((spawned + i - first) * 0.5f), enemies[i].maxHealth);
            // godMode is static, so the finally turns it off even if steering fails, and other
            // tests start without it.
            TDGame.godMode = true;
            try { g.SteerUntil(() => TDGame.mobs >= 6); } finally { TDGame.godMode = false; }
            // More kills than the five mobs a guild room starts with: the event's enemies keep coming.
            Assert.All(enemies, e => Assert.Contains(e.typeId, new[] { 1, 3 }));
            int score = TDGame.mobs;
            g.Frames(900);
            Assert.True(TDGamePage._gameOver);
            g.Tap("Back").Frames(5).Page<TDArenaPage>();
            // The space after the number keeps a shorter score from matching as a prefix of a
            // longer one.
            Assert.Contains("Arena high score: " + PlayerPrefs.GetInt("TDEventHighScore") + " ", g.Screen());
            Assert.True(g.Shows("\"Guild rank #1   Your rank #1\""));
            Assert.Contains("#1 KNIGHTS " + PlayerPrefs.GetInt("TDEventHighScore"), g.Screen());
            Assert.True(PlayerPrefs.GetInt("TDEventHighScore") >= score);

            // A score the server never gets is not kept as the high score.
            int high = PlayerPrefs.GetInt("TDEventHighScore");
            server.Stop();
            TDEventClient client = (TDEventClient)Futile.instance.gameObject.GetComponent(typeof(TDEventClient));
            client.submitScore(high + 1);
            // The wait lets the refused request finish before the frames pass its result on to the
            // game.
            Thread.Sleep(500);
            g.Frames(2);
            Assert.Equal(high, PlayerPrefs.GetInt("TDEventHighScore"));
        }
        finally
        {
            server.Stop();
        }
    }

    [Fact]
    public void ARewardFromAnEndedEventIsGrantedOnce()
    {
        EventServer server = Server(2);
        try
        {
            GameRun g = WithServer(server);
            g.Tap("button_quests").Frames(5).Do("type Knights").Frames(5);
            TDEventClient client = (TDEventClient)Futile.instance.gameObject.GetComponent(typeof(TDEventClient));
            // A null string throws here, since only JsonException is caught, while MiniJSON itself
            // returns null for null input.
            client.submitScore(5);
            g.Frames(2);
            // Server(2) makes the event last two seconds, so after this wait it has ended.
            Thread.Sleep(2500);
            int crystals = TDGame.crystals;
            // Removing this key makes the next arena visit check for a reward again; the second
            // removal below shows that a repeated check grants nothing more.
            PlayerPrefs.DeleteKey("TDLastEventRewardCheck");
            g.Tap("button_back").Frames(2).Tap("button_quests").Frames(5);
            Assert.Equal(crystals + 5, TDGame.crystals);
            Assert.StartsWith("In the last arena event your Guild finished  #1 in the world and you finished #1 in the guild. You have received 5 tokens.", TDDialogQueue.currentDialog()._msgLbl.text.Replace("\n", " "));
            PlayerPrefs.DeleteKey("TDLastEventRewardCheck");
            g.Tap("OK").Tap("button_back").Frames(2).Tap("button_quests").Frames(5);
            Assert.Equal(crystals + 5, TDGame.crystals);
            Assert.Null(TDDialogQueue.currentDialog());
        }
        finally
        {
            server.Stop();
        }
    }

    [Fact]
    public void WithTheServerDownTheArenaShowsAnError()
    {
        EventServer server = Server();
        GameRun g = WithServer(server);
        server.Stop();
        g.Tap("button_quests").Frames(5);
        Assert.Equal("The arena can't be reached right now, please try again later.", TDDialogQueue.currentDialog()._msgLbl.text.Replace("\n", " "));
        g.Tap("Continue").Frames(2).Page<TDMainMenuPage>();
        Assert.Null(TDDialogQueue.currentDialog());
    }
}
