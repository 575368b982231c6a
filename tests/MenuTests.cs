using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class MenuTests
{
    [Fact]
    public void FirstStartOpensTheMainMenuWithTitleMusicAndTheTutorialOn()
    {
        GameRun g = new GameRun();
        g.Page<TDMainMenuPage>();
        Assert.True(g.Shows("button_play") && g.Shows("button_shop") && g.Shows("button_quests"));
        Assert.Contains("Playing music: title", g.log.ToString());
        Assert.True(TDGame.tutorial);
    }
}
