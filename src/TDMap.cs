/*
 * Builds a room from a map asset and answers what its moving parts ask each frame. Walls read at
 * load go into one list: characters are tested against them as they move, and the rect spanning
 * them all bounds the bullets. Each kind of object gets its own container, added in an order that
 * draws floor and loot below characters and bullets above them. The first hero added becomes the
 * player, whose moves drive the camera node and, in the tutorial, the tips.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// A room, loaded from Resources/Maps: walls, tutorial tips, the player's start and spawn rect, and
/// the enemy spawn boxes. Map files are in pixels with y down; the room itself uses y up, so a
/// point (x, y) of the file is (x, -y) here. Spawn boxes keep the file's coordinates, as
/// TDGamePage expects.
/// </summary>
public class TDMap : FContainer
{
	public const int kTileSize = 32;

	public class FloorLayer : FContainer
	{
		public FContainer fxTopCont = new FContainer();

		public FloorLayer()
		{
			AddChild(fxTopCont);
		}
	}

	public FloorLayer floorLayer = new FloorLayer();
	public FContainer lootContainer = new FContainer();
	private FContainer _boxLayer = new FContainer();
	private FContainer _charLayer = new FContainer();
	private FContainer _bulletLayer = new FContainer();
	public TDCharacter playerChar;
	public FNode cameraNode = new FNode();
	public List<spawnBox> spawnList = new List<spawnBox>();
	public Rect playerSpawn;
	public float playerStartX;
	public float playerStartY;
	public TDCharacterDir playerStartDirection;

	private List<collisionBox> _walls = new List<collisionBox>();
	private List<collisionBox> _tips = new List<collisionBox>();
	private int _tipIndex = -1;
	private Rect _bounds;
	private List<TDRangeBox> _rangeBoxes = new List<TDRangeBox>();
	private List<TDBullet> _bullets = new List<TDBullet>();

	public TDMap(string path)
	{
		// The map must hold start, playerSpawn, walls and spawns; only tips may be left out.
		Dictionary<string, object> map = ((TextAsset)Resources.Load(path)).text.dictionaryFromJson();

		Dictionary<string, object> start = (Dictionary<string, object>)map["start"];
		playerStartX = Num(start["x"]);
		playerStartY = -Num(start["y"]);
		playerStartDirection = TDCharacter.StringToDir((string)start["dir"]);
		playerSpawn = RoomRect(map["playerSpawn"]);

		foreach (object wall in (List<object>)map["walls"])
		{
			collisionBox box = new collisionBox();
			box.box = RoomRect(wall);
			box.name = "Wall";
			_walls.Add(box);
		}
		if (map.ContainsKey("tips"))
		{
			foreach (Dictionary<string, object> tip in (List<object>)map["tips"])
			{
				collisionBox box = new collisionBox();
				box.box = RoomRect(tip);
				box.name = "Tip";
				box.tip = (string)tip["tip"];
				box.swipe = TDCharacter.StringToDir((string)tip["swipe"]);
				_tips.Add(box);
			}
		}
		foreach (Dictionary<string, object> spawn in (List<object>)map["spawns"])
		{
			spawnBox box = new spawnBox();
			box.box = new Rect(Num(spawn["x"]), Num(spawn["y"]), Num(spawn["width"]), Num(spawn["height"]));
			box.directions = ((List<object>)spawn["directions"]).Select(d => TDCharacter.StringToDir((string)d)).ToList();
			box.enemyIds = ((List<object>)spawn["enemies"]).Select(id => (int)(long)id).ToList();
			spawnList.Add(box);
		}
		// The bounds are the union of every wall rect; Aggregate throws on an empty list, so a map
		// needs at least one wall.
		_bounds = _walls.Select(w => w.box).Aggregate((a, b) => Rect.MinMaxRect(Math.Min(a.xMin, b.xMin), Math.Min(a.yMin, b.yMin), Math.Max(a.xMax, b.xMax), Math.Max(a.yMax, b.yMax)));

		// Characters are drawn in sortZ order rather than in the order they were added.
		_charLayer.shouldSortByZ = true;
		AddChild(floorLayer);
		AddChild(lootContainer);
		AddChild(_boxLayer);
		AddChild(_charLayer);
		AddChild(_bulletLayer);
		AddChild(cameraNode);
		floorLayer.fxTopCont.MoveToTop();
	}

	static float Num(object value)
	{
		// Takes any numeric value the parser gives, whole or not.
		return Convert.ToSingle(value);
	}

	static Rect RoomRect(object value)
	{
		Dictionary<string, object> r = (Dictionary<string, object>)value;
		// The file's y is the top edge going down, so the room rect starts at its lower edge: x 0,
		// y 64, height 32 gives a room rect with y from -96 to -64.
		return new Rect(Num(r["x"]), -Num(r["y"]) - Num(r["height"]), Num(r["width"]), Num(r["height"]));
	}

	/// <summary>The first wall the rect meets, or null.</summary>
	public collisionBox? TestCollisions(Rect rect)
	{
		foreach (collisionBox wall in _walls)
		{
			if (wall.box.CheckIntersect(rect))
			{
				return wall;
			}
		}
		return null;
	}

	/// <summary>Whether a tile's step that way is clear of walls.</summary>
	public bool TestMoveCharacter(TDCharacter character, TDCharacterDir direction)
	{
		// Rect is a struct, so shifting this copy leaves the character where it is; Up adds a tile
		// because room y grows upward.
		Rect rect = character.collisionRect;
		switch (direction)
		{
			case TDCharacterDir.Up: rect.y += kTileSize; break;
			case TDCharacterDir.Down: rect.y -= kTileSize; break;
			case TDCharacterDir.Right: rect.x += kTileSize; break;
			case TDCharacterDir.Left: rect.x -= kTileSize; break;
		}
		return TestCollisions(rect) == null;
	}

	public void AddCharacter(TDCharacter character)
	{
		character.map = this;
		// Only the first hero added becomes playerChar; later heroes and all enemies do not.
		if (playerChar == null && character.type == TDCharacterType.Hero)
		{
			playerChar = character;
		}
		_charLayer.AddChild(character);
		// Every character gets its own range box, which UpdateBoxes updates on each call.
		TDRangeBox box = new TDRangeBox(character);
		_rangeBoxes.Add(box);
		_boxLayer.AddChild(box);
	}

	public void AddLoot(TDLoot loot)
	{
		lootContainer.AddChild(loot);
	}

	public void AddBullet(TDBullet bullet)
	{
		// The list holds each bullet once, so adding it again does not make UpdateBullets move it
		// twice.
		if (!_bullets.Contains(bullet))
		{
			_bullets.Add(bullet);
		}
		_bulletLayer.AddChild(bullet);
	}

	/// <summary>Moves a character by its party's speed. A leader that meets a wall stops there: an
	/// enemy turns, a hero takes a deadly blow.</summary>
	public void MoveCharacter(TDCharacter character)
	{
		float oldX = character.x;
		float oldY = character.y;
		// Followers move at their leader's speed.
		character.Move(character.leader.speed);

		// Only a living leader is tested against walls; followers are not. A leader that meets one
		// is put back where it was before the move, so it never rests inside a wall.
		if (character == character.leader && character.isAlive() && TestCollisions(character.collisionRect) != null)
		{
			character.x = oldX;
			character.y = oldY;
			character.lastWallCollision = Time.time;
			if (character.type == TDCharacterType.Enemy)
			{
				character.CollisionTurn();
			}
			else
			{
				TDGamePage.deathMessage = TDGamePage.deathByWallCollisionMsgs[TDGame.StageNumber()];
				character.ApplyDamage(TDCharacter.collisionDamage);
			}
		}

		if (character == playerChar)
		{
			cameraNode.SetPosition(character.x, character.y);
			if (TDGame.tutorial)
			{
				TestTips(character);
			}
		}
	}

	/// <summary>Shows a tutorial tip each time the leader enters its box.</summary>
	void TestTips(TDCharacter leader)
	{
		Vector2 position = new Vector2(leader.x, leader.y);
		int index = _tips.FindIndex(t => t.box.xMin <= position.x && position.x <= t.box.xMax && t.box.yMin <= position.y && position.y <= t.box.yMax);
		// A tip shows once on entering its box; staying inside shows nothing more, and stepping
		// out sets _tipIndex to -1, so coming back shows it again. Going straight from one box
		// into another shows the new tip.
		if (index >= 0 && index != _tipIndex)
		{
			TDGamePage.SetTip(_tips[index]);
		}
		_tipIndex = index;
	}

	/// <summary>Moves the bullets; one that meets a wall, hits, or leaves the room is taken off.</summary>
	public void UpdateBullets(List<TDCharacter> heroes, List<TDCharacter> enemies)
	{
		// A copy is iterated because bullets are taken out of _bullets inside the loop.
		foreach (TDBullet bullet in _bullets.ToList())
		{
			bullet.Update();
			// The checks stop at the first that holds, so a bullet that meets a wall is not tested
			// against characters.
			if (bullet.TestWallHit(_walls) || bullet.TestEnemyHit(heroes, enemies) != null || !_bounds.Contains(new Vector2(bullet.x, bullet.y)))
			{
				bullet.removeFlag = true;
				_bullets.Remove(bullet);
				bullet.RemoveFromContainer();
			}
		}
	}

	public void UpdateLoot()
	{
		// Goes backward so removing a child does not shift the ones not yet visited.
		for (int i = lootContainer.GetChildCount() - 1; i >= 0; i--)
		{
			TDLoot loot = (TDLoot)lootContainer.GetChildAt(i);
			if (loot.collected)
			{
				loot.RemoveFromContainer();
			}
		}
	}

	public void UpdateBoxes()
	{
		foreach (TDRangeBox box in _rangeBoxes)
		{
			box.Update();
		}
	}
}
