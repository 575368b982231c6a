/*
 * Checks rules of play inside a room by calling map and character methods directly instead of
 * steering with input. Each test enters a room through RoomTests.InRoom, then works on
 * TDGamePage.instance._mainChar and its map. Enemy places a new enemy at a position and facing and
 * adds it to that map, so movement, collision and bullet updates include it. Heroes follow the
 * leader as a chain linked through prev.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class RoomRuleTests
{
    static TDCharacter Enemy(TDMap map, int typeId, float x, float y, TDCharacterDir facing)
    {
        TDCharacter c = new TDCharacter(TDCharacterType.Enemy, typeId);
        c.SetPosition(x, y);
        c.facing = facing;
        map.AddCharacter(c);
        return c;
    }

    [Fact]
    public void AHeroLeaderDiesAtAWallAndAnEnemyLeaderTurns()
    {
        RoomTests.InRoom();
        TDCharacter hero = TDGamePage.instance._mainChar;
        TDMap map = hero.map;
        // Enemy type 1 starts near the right wall facing right; within ten moves it must turn up
        // or down instead of dying, and end clear of any collision.
        TDCharacter rat = Enemy(map, 1, 970, -300, TDCharacterDir.Right);
        for (int i = 0; i < 10; i++) map.MoveCharacter(rat);
        Assert.True(rat.facing == TDCharacterDir.Up || rat.facing == TDCharacterDir.Down);
        Assert.Null(map.TestCollisions(rat.collisionRect));
        Assert.True(rat.isAlive());

        // The hero is put against the wall, so one move kills it and the death message names what
        // it hit.
        hero.SetPosition(984, -500);
        map.MoveCharacter(hero);
        Assert.False(hero.isAlive());
        Assert.Equal("tried to knock down a tree.", TDGamePage.deathMessage);
    }

    [Fact]
    public void ALeaderThatRunsIntoItsOwnPartyDies()
    {
        RoomTests.InRoom();
        TDCharacter leader = TDGamePage.instance._mainChar;
        // Two ghost pickups add heroes 2 and 3 behind the leader, so leader.prev.prev is the last
        // in the chain.
        new TDLoot(TDLootType.PupGhost, 2).CollectedBy(leader);
        new TDLoot(TDLootType.PupGhost, 3).CollectedBy(leader);
        TDCharacter last = leader.prev.prev;
        // With the last hero on the leader's spot and no enemies passed, the only collision left
        // is with its own party.
        last.SetPosition(leader.x, leader.y);
        leader.TestCharacterCollision(new List<TDCharacter>(), TDGamePage.instance._heroes);
        Assert.False(leader.isAlive());
    }

    [Fact]
    public void ABulletIsTakenOffOnAHitOrAWall()
    {
        RoomTests.InRoom();
        TDMap map = TDGamePage.instance._mainChar.map;
        TDCharacter archer = new TDCharacter(TDCharacterType.Hero, 2);
        archer.SetPosition(200, -200);
        archer.facing = TDCharacterDir.Right;
        map.AddCharacter(archer);
        TDCharacter target = Enemy(map, 0, 300, -200, TDCharacterDir.Down);
        List<TDCharacter> heroes = new List<TDCharacter> { archer };
        List<TDCharacter> enemies = new List<TDCharacter> { target };

        // Hero type 2 attacks with a bullet aimed at the enemy list.
        TDBullet bullet = archer.Attack(enemies);
        map.AddBullet(bullet);
        // The loop stops once the bullet has left its container, and the cap bounds the test; a
        // target 100 units away must be hit.
        for (int i = 0; i < 30 && bullet.container != null; i++) map.UpdateBullets(heroes, enemies);
        Assert.Null(bullet.container);
        Assert.True(target.health < target.maxHealth);

        // At 1200 the target is beyond the wall, so the bullet must be removed between x 900 and
        // 1000 and leave the target's health unchanged.
        target.SetPosition(1200, -200);
        float health = target.health;
        bullet = archer.Attack(enemies);
        map.AddBullet(bullet);
        for (int i = 0; i < 200 && bullet.container != null; i++) map.UpdateBullets(heroes, enemies);
        Assert.Null(bullet.container);
        Assert.InRange(bullet.x, 900, 1000);
        Assert.Equal(health, target.health);
    }

    [Fact]
    public void EachKindOfLootHasItsEffect()
    {
        RoomTests.InRoom();
        TDCharacter leader = TDGamePage.instance._mainChar;
        // Damage comes first so the gem pickups have health to restore.
        leader.ApplyDamage(30);
        float health = leader.health;
        int gems = TDGame.gems;
        foreach (TDLootType gem in new[] { TDLootType.Gem1, TDLootType.Gem5, TDLootType.Gem10 })
            new TDLoot(gem, 0).CollectedBy(leader);
        // Gem1, Gem5 and Gem10 give 1 + 5 + 10 = 16, counted in both the run total and the overall
        // total.
        Assert.Equal(16, TDGame.runGems);
        Assert.Equal(gems + 16, TDGame.gems);
        Assert.True(leader.health > health);

        int crystals = TDGame.crystals;
        new TDLoot(TDLootType.Crystal, 0).CollectedBy(leader);
        Assert.Equal(crystals + 1, TDGame.crystals);

        // A ghost of hero 3 joins the party, the chain right behind the leader and the list of
        // active heroes.
        new TDLoot(TDLootType.PupGhost, 3).CollectedBy(leader);
        Assert.Equal(new List<int> { 1, 3 }, TDGame.party);
        Assert.Equal(3, leader.prev.typeId);
        Assert.Contains(leader.prev, TDGamePage.instance._heroes);

        // A magnet acts at once as a timer instead of being held as the leader's power-up.
        TDLoot magnet = new TDLoot(TDLootType.PupMagnet, 0);
        magnet.CollectedBy(leader);
        Assert.True(magnet.collected);
        Assert.True(TDGamePage.coinMagnetTime > 0);
        Assert.Equal(TDLootType.None, leader.powerup);
    }
}
