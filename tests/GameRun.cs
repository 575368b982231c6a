using System;
using System.Collections.Generic;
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
        // The event hosts point at this machine, where nothing answers unless a test starts the server.
        Environment.SetEnvironmentVariable("TD_WWW_BASE", "http://127.0.0.1:1");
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


    /// <summary>Steers the party as a player would: away from the walls, else towards the nearest
    /// enemy or, once the room is empty, what is left on the floor; until the condition holds.</summary>
    public GameRun SteerUntil(Func<bool> done, int maxFrames = 20000)
    {
        FieldInfo enemiesField = typeof(TDGamePage).GetField("_enemies", BindingFlags.NonPublic | BindingFlags.Instance);
        for (int f = 0; f < maxFrames && !done(); f++)
        {
            TDGamePage page = TDGamePage.instance;
            TDCharacter c = page == null || TDGamePage.paused || TDGamePage._gameOver ? null : page._mainChar;
            string key = null;
            if (c != null)
            {
                bool vertical = c.facing == TDCharacterDir.Up || c.facing == TDCharacterDir.Down;
                if ((c.facing == TDCharacterDir.Right && c.x > 900) || (c.facing == TDCharacterDir.Left && c.x < 124)) key = c.y < -384 ? "UpArrow" : "DownArrow";
                else if ((c.facing == TDCharacterDir.Up && c.y > -124) || (c.facing == TDCharacterDir.Down && c.y < -644)) key = c.x < 512 ? "RightArrow" : "LeftArrow";
                else
                {
                    List<FNode> targets = ((List<TDCharacter>)enemiesField.GetValue(page)).Where(e => e.isAlive()).Cast<FNode>().ToList();
                    FContainer loot = c.map.lootContainer;
                    for (int i = 0; i < loot.GetChildCount(); i++) targets.Add(loot.GetChildAt(i));
                    FNode t = targets.OrderBy(n => Math.Abs(n.x - c.x) + Math.Abs(n.y - c.y)).FirstOrDefault();
                    if (t != null && vertical && Math.Abs(t.x - c.x) > 8) key = t.x > c.x ? "RightArrow" : "LeftArrow";
                    else if (t != null && !vertical && Math.Abs(t.y - c.y) > 8) key = t.y > c.y ? "UpArrow" : "DownArrow";
                }
            }
            if (key != null) Do("key " + key); else Frames(1);
        }
        return this;
    }
}
