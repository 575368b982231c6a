/*
 * A pick-up sprite whose type sets its image and what collecting it does; _data matters only for
 * ghosts, where it is the hero number. CollectedBy marks it collected and applies the effect, and
 * Reset undoes collected, alpha and scale.
 */
using UnityEngine;

/// <summary>
/// What an enemy drops: gems, a token, a ghost hero or a power-up. The leader collects it on
/// contact; the map takes collected loot off.
/// </summary>
public class TDLoot : FSprite
{
	public static float lastGhostDrop = 0;
	public TDLootType type;
	public bool collected;
	private int _data;
	private Rect _collRect = new Rect(0, 0, 16, 16);

	public TDLoot(TDLootType type, int data) : base(ElementFor(type, data))
	{
		this.type = type;
		_data = data;
	}

	static string ElementFor(TDLootType type, int data)
	{
		switch (type)
		{
			case TDLootType.Gem1: return "gem_green";
			case TDLootType.Gem5: return "gem_blue";
			case TDLootType.Gem10: return "gem_red";
			case TDLootType.Crystal: return "crystal";
			// data 3 gives hero3_bw.
			case TDLootType.PupGhost: return "hero" + data + "_bw";
			case TDLootType.PupChest: return "powerup_loot";
			case TDLootType.PupFreeze: return "powerup_blizzard";
			case TDLootType.PupMagnet: return "powerup_magnet";
			case TDLootType.PupAttack: return "powerup_attack";
			case TDLootType.PupShield: return "powerup_shield";
			case TDLootType.PupHealth: return "powerup_health";
			default: return "powerup_bomb";
		}
	}

	public Rect collRect
	{
		get
		{
			// This is a 16-square centred on the sprite's position; Rect is a struct, so each call
			// returns a copy.
			_collRect.x = x - 8;
			_collRect.y = y - 8;
			return _collRect;
		}
	}

	public void Reset()
	{
		collected = false;
		alpha = 1;
		scale = 1;
	}

	public void CollectedBy(TDCharacter leader)
	{
		collected = true;
		switch (type)
		{
			case TDLootType.Gem1:
			case TDLootType.Gem5:
			case TDLootType.Gem10:
				// Gem1, Gem5 and Gem10 are worth 1, 5 and 10, and the value, negated, also goes to
				// the leader's ApplyDamage.
				int value = type == TDLootType.Gem1 ? 1 : (type == TDLootType.Gem5 ? 5 : 10);
				TDGame.runGems += value;
				TDGame.gems += value;
				leader.ApplyDamage(-value);
				NBSoundManager.PlaySound("gem_pickup");
				break;
			case TDLootType.Crystal:
				TDGame.crystals++;
				NBSoundManager.PlaySound("crystal_pickup");
				break;
			case TDLootType.PupGhost:
				AddGhostHero(leader);
				break;
			default:
				leader.powerup = type;
				NBSoundManager.PlaySound("powerup_pickup");
				// The power-up button takes this loot's own image.
				TDGamePage.instance.SetPowerupButtonIcon(element.name);
				break;
		}
	}

	/// <summary>The ghost's hero joins the party behind its last member.</summary>
	void AddGhostHero(TDCharacter leader)
	{
		TDCharacter last = leader;
		// Walks prev links from the leader to the party's tail.
		while (last.prev != null)
		{
			last = last.prev;
		}
		TDCharacter hero = new TDCharacter(TDCharacterType.Hero, _data);
		hero.facing = last.facing;
		hero.next = last;
		last.prev = hero;
		float spacing = TDCharacter.charSpacing;
		// The hero is placed one charSpacing s behind the tail, opposite its facing: facing Right
		// at x 100 gives x 100 - s, facing Up takes s off y, and facing Left adds s to x.
		hero.x = last.x - (last.facing == TDCharacterDir.Right ? spacing : (last.facing == TDCharacterDir.Left ? -spacing : 0));
		hero.y = last.y - (last.facing == TDCharacterDir.Up ? spacing : (last.facing == TDCharacterDir.Down ? -spacing : 0));
		TDGame.party.Add(_data);
		TDGamePage.instance._heroes.Add(hero);
		leader.map.AddCharacter(hero);
		NBSoundManager.PlaySound("hero_unlock");
	}
}
