using System;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>The game as the player runs it: a fresh scene, its own PlayerPrefs file, and the log.</summary>
public class GameRun
{
    public static readonly string Root = FindRoot();
    public readonly string prefs;
    public Player player;
    public StringWriter log = new StringWriter();

    static string FindRoot()
    {
        string dir = AppContext.BaseDirectory;
        while (!Directory.Exists(Path.Combine(dir, "Resources", "Maps"))) dir = Path.GetDirectoryName(dir);
        return dir;
    }

    public GameRun(string prefsFile = null)
    {
        prefs = prefsFile ?? Path.Combine(Path.GetTempPath(), "td-test-" + Guid.NewGuid().ToString("N") + ".json");
        Environment.SetEnvironmentVariable("TD_PREFS", prefs);
        Environment.SetEnvironmentVariable("TD_RESOURCES", Path.Combine(Root, "Resources"));
        Application.platform = RuntimePlatform.LinuxPlayer;
        AppStore.SetPaidForTests(false);
        Console.SetOut(log);
        Restart();
    }

    /// <summary>Starts the player again on the same PlayerPrefs, as a new launch of the game.</summary>
    public GameRun Restart()
    {
        // A new launch starts with the statics a process starts with.
        NBUtils.inputBlocked = false;
        TDGame.lastCharIndex = 0;
        foreach (string f in new[] { "_sfxMuted", "_musicMuted" })
            typeof(NBSoundManager).GetField(f, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
        player = new Player("Futile", "TDGame");
        return Frames(30);
    }

    public GameRun Do(string command)
    {
        player.Execute(command);
        return this;
    }

    public GameRun Frames(int n) { return Do("frames " + n); }
    public GameRun Key(string key) { return Do("key " + key).Frames(1); }

    public string Screen() { return Player.Screen(); }

    /// <summary>Taps the topmost visible node whose line on the screen shows this text.</summary>
    public GameRun Tap(string what)
    {
        string line = Screen().Split('\n').LastOrDefault(l => l.Contains(" " + what + " @") || l.Contains("\"" + what + "\""));
        Assert.True(line != null, "nothing on screen shows " + what + "\n" + Screen());
        string[] p = line.Substring(line.LastIndexOf('@') + 2).Split(',');
        return Do("tap " + p[0] + " " + p[1]).Frames(2);
    }

    public bool Shows(string what) { return Screen().Contains(what); }

    public T Page<T>() where T : TDPage { return Assert.IsType<T>(TDGame.instance._currentPage); }

    /// <summary>Plays the tutorial room: at each tip the shown direction is pressed.</summary>
    public GameRun PlayTutorial()
    {
        for (int i = 0; i < 200 && TDGame.instance._currentPage is TDGamePage; i++)
        {
            Frames(30);
            if (TDGamePage.paused && TDGamePage.tipSwipe != TDCharacterDir.None)
            {
                Frames(60).Key(TDGamePage.tipSwipe + "Arrow");
            }
        }
        return this;
    }

}
