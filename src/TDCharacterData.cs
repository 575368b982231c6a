/*
 * Holds built-in character definitions as JSON text keyed by short ids and hands each one out by
 * key. GetFile calls CreateFiles first. CreateFiles fills the shared static dictionary _files on
 * the first call and returns at once on later calls, so callers need no setup step. Enemy keys run
 * enemy0 to enemy14, base hero keys hero1 to hero16, and upgrade keys heroN-1 to heroN-3. Each
 * level entry is a complete record with all earlier upgrades already applied, not a list of
 * changes.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// All members and the field are static, so nothing is ever read from an instance of this class.
/// </summary>
public class TDCharacterData
{
    /// <summary>
    /// Lazily built table from id to JSON text. A null value means it is not built yet, and
    /// CreateFiles uses that null as its only guard. Nothing shown resets or clears it, so once
    /// filled the table lasts for the rest of the process.
    /// </summary>
    private static Dictionary<string,string> _files = null;

    /// <summary>
    /// Returns the JSON text for an id such as "enemy3", "hero7" or "hero7-2", exactly as stored
    /// and unparsed. Callers must parse it and handle the optional fields that only some entries
    /// carry, such as bulletspeed, bullettype, attackaffect or healonhit.
    /// </summary>
    public static string GetFile(string fname)
    {
        // Must run before the lookup. On the first call _files is still null, and indexing it
        // would throw a NullReferenceException.
        CreateFiles();
        // Dictionary indexing throws KeyNotFoundException for an id not in the table, such as
        // "hero0", "hero17" or "hero1-4", and ArgumentNullException for a null id. The default
        // comparer is ordinal and case-sensitive, so "Hero1" also misses.
        return _files[fname];
    }

    /// <summary>
    /// Fills _files with every built-in entry. GetFile calls it on each lookup, so it must stay
    /// cheap after the first run; the null check at its top makes every later call return
    /// immediately.
    /// </summary>
    private static void CreateFiles()
    {
        // Already built. Returning here keeps repeated GetFile calls from rebuilding all 79
        // strings each time.
        if (_files != null)
            return;

        // Created with the default string comparer, so keys are matched ordinally and
        // case-sensitively.
        _files = new Dictionary<string, string>();

        // Entries are set with the indexer rather than Add, so a repeated key would quietly
        // overwrite the earlier value instead of throwing. Each enemy record has name, range,
        // damage, cooldown, attacktype, movetype, speed and armor. Range is a box given as x, y,
        // width and height. In this record every range field, damage and speed is zero, and
        // movetype is none.
        _files["enemy0"] = "{\"name\":\"Dummy\",\"range\":{\"x\":0,\"y\":0,\"width\":0,\"height\":0},\"damage\":0,\"cooldown\":1,\"attacktype\":\"melee\",\"movetype\":\"none\",\"speed\":0,\"armor\":1}";
        // In most entries range x is minus half the width, which centers the box horizontally on
        // the origin. Here x -0.5 with width 1 spans -0.5 to 0.5. The movetype values used in
        // these records are none, homing, random and rotate.
        _files["enemy1"] = "{\"name\":\"Dungeon Rat\",\"range\":{\"x\":-0.5,\"y\":0,\"width\":1,\"height\":1},\"damage\":25,\"cooldown\":1,\"attacktype\":\"melee\",\"movetype\":\"homing\",\"speed\":2,\"armor\":1}";
        // A y of 0.5 shifts the 3 by 2 box off the origin vertically, unlike enemy1's y of 0. It
        // pairs a two-second cooldown with armor 4 and a slow speed of 0.5.
        _files["enemy2"] = "{\"name\":\"Bad Arthur\",\"range\":{\"x\":-1.5,\"y\":0.5,\"width\":3,\"height\":2},\"damage\":50,\"cooldown\":2,\"attacktype\":\"melee\",\"movetype\":\"random\",\"speed\":0.5,\"armor\":4}";
        // First projectile enemy. Projectile records add bulletspeed, here 7, which melee records
        // leave out. Movetype is rotate with speed 0, and the range is 3 wide by 7 tall.
        _files["enemy3"] = "{\"name\":\"Bad Robinhood\",\"range\":{\"x\":-1.5,\"y\":0.5,\"width\":3,\"height\":7},\"damage\":30,\"cooldown\":1,\"attacktype\":\"projectile\",\"bulletspeed\":7,\"movetype\":\"rotate\",\"speed\":0,\"armor\":1}";
        // Adds bulletrotation 10 beside bulletspeed. Only some projectile entries carry this key;
        // the others have no such field at all. The 6 by 6 box with x and y both at -3 is centered
        // on the origin in both axes.
        _files["enemy4"] = "{\"name\":\"Skeleton\",\"range\":{\"x\":-3,\"y\":-3,\"width\":6,\"height\":6},\"damage\":40,\"cooldown\":3,\"attacktype\":\"projectile\",\"bulletspeed\":5,\"bulletrotation\":10,\"movetype\":\"random\",\"speed\":0.5,\"armor\":2}";
        // Damage 0 is paired with attackaffect slow, the only enemy entry with an attackaffect
        // field. Its cooldown of 4 is the longest of the enemy records.
        _files["enemy5"] = "{\"name\":\"Webspider\",\"range\":{\"x\":-2,\"y\":0,\"width\":4,\"height\":6},\"damage\":0,\"cooldown\":4,\"attacktype\":\"projectile\",\"attackaffect\":\"slow\",\"bulletspeed\":7,\"bulletrotation\":10,\"movetype\":\"random\",\"speed\":0.5,\"armor\":2}";
        // Same 4 by 6 range as the entry above, but with homing movement, 30 damage and no
        // attackaffect. enemy13 below carries identical numbers under a different name.
        _files["enemy6"] = "{\"name\":\"Poison Spider\",\"range\":{\"x\":-2,\"y\":0,\"width\":4,\"height\":6},\"damage\":30,\"cooldown\":3,\"attacktype\":\"projectile\",\"bulletspeed\":5,\"movetype\":\"homing\",\"speed\":1,\"armor\":2}";
        // Speed 1.75 is the highest among the randomly moving enemies, shared with enemy14. Its
        // range is 2 wide by only 1 tall.
        _files["enemy7"] = "{\"name\":\"Bat\",\"range\":{\"x\":-1,\"y\":0,\"width\":2,\"height\":1},\"damage\":30,\"cooldown\":1,\"attacktype\":\"melee\",\"movetype\":\"random\",\"speed\":1.75,\"armor\":1}";
        // Negative damage, -35, goes with attacktype healing, so the healed amount is stored with
        // the opposite sign from attack damage. Its 10 by 10 box is the largest enemy range, and
        // animateon target appears in no other entry.
        _files["enemy8"] = "{\"name\":\"Bad Healer\",\"range\":{\"x\":-5,\"y\":-5,\"width\":10,\"height\":10},\"damage\":-35,\"cooldown\":2,\"attacktype\":\"healing\",\"movetype\":\"random\",\"speed\":1,\"armor\":1,\"animateon\":\"target\"}";
        // Armor 6 is the highest among the enemy entries. Otherwise it follows the homing melee
        // pattern of enemy1, with a 2 by 2 range and speed 1.
        _files["enemy9"] = "{\"name\":\"Zombie\",\"range\":{\"x\":-1,\"y\":0,\"width\":2,\"height\":2},\"damage\":25,\"cooldown\":1,\"attacktype\":\"melee\",\"movetype\":\"homing\",\"speed\":1,\"armor\":6}";
        // Area bullets are described by bullettype aoe plus bulletradius 64. Its key order
        // differs, with movetype last, but JSON object members are unordered, so fields are still
        // found by name. hero3 uses the same attack numbers with speed 1.5.
        _files["enemy10"] = "{\"name\":\"Mage\",\"range\":{\"x\":-3,\"y\":-3,\"width\":6,\"height\":6},\"damage\":25,\"cooldown\":1.5,\"attacktype\":\"projectile\",\"bulletspeed\":\"6\",\"speed\":1,\"armor\":2,\"bullettype\":\"aoe\",\"bulletradius\":64,\"movetype\":\"random\"}";
        // A narrow box 1 wide and 3 tall, offset by y 0.5, combined with a slow three-second
        // cooldown, damage 30 and armor 5.
        _files["enemy11"] = "{\"name\":\"Lance Knight\",\"range\":{\"x\":-0.5,\"y\":0.5,\"width\":1,\"height\":3},\"damage\":30,\"cooldown\":3,\"attacktype\":\"melee\",\"speed\":1,\"armor\":5,\"movetype\":\"random\"}";
        // Here aoe is the attacktype itself rather than a bullettype, so there is no bulletspeed
        // or bulletradius. The hero5 record uses the same range, damage and cooldown.
        _files["enemy12"] = "{\"name\":\"Demon\",\"range\":{\"x\":-2.5,\"y\":-2.5,\"width\":5,\"height\":5},\"damage\":50,\"cooldown\":3,\"attacktype\":\"aoe\",\"speed\":1,\"armor\":3,\"movetype\":\"random\"}";
        // Numbers identical to enemy6. Only the name differs, and the two strings are independent,
        // so editing one leaves the other unchanged.
        _files["enemy13"] = "{\"name\":\"Fire Spider\",\"range\":{\"x\":-2,\"y\":0,\"width\":4,\"height\":6},\"damage\":30,\"cooldown\":3,\"attacktype\":\"projectile\",\"bulletspeed\":5,\"movetype\":\"homing\",\"speed\":1,\"armor\":2}";
        // Combines enemy12's aoe attack and 5 by 5 box with the bat's random movement at speed
        // 1.75, with damage 30 and armor 1.
        _files["enemy14"] = "{\"name\":\"Fire Bat\",\"range\":{\"x\":-2.5,\"y\":-2.5,\"width\":5,\"height\":5},\"damage\":30,\"cooldown\":3,\"attacktype\":\"aoe\",\"movetype\":\"random\",\"speed\":1.75,\"armor\":1}";

        // level 0
        _files["hero1"] = "{\"name\":\"Ulrich\",\"description\":\"Ulrich is an outcast knight who fights for justice. He is heavily armored and attacks with slow, broad sweeps of his sword.\",\"range\":{\"x\":-1.5,\"y\":0.5,\"width\":3,\"height\":2},\"damage\":19,\"cooldown\":1,\"attacktype\":\"melee\",\"speed\":1,\"armor\":5,\"lvl1\":\"+25% Attack Rate\",\"lvl2\":\"+25% Armor\",\"lvl3\":\"+50% Armor\"}";
        // Hero records add a description and three upgrade labels, lvl1 to lvl3, and carry no
        // movetype. Each label's stat change appears as already-applied numbers in the hero2-1 to
        // hero2-3 records. For example, bulletspeed 9 here becomes 11.25 in hero2-1, which is 9
        // times 1.25 for "+25% Arrow Speed".
        _files["hero2"] = "{\"name\":\"Merida\",\"description\":\"Merida is a forest hunter. She is lightly armored but can rapidly fire deadly arrows with her yew bow.\",\"range\":{\"x\":-0.5,\"y\":0.5,\"width\":1,\"height\":7},\"damage\":20,\"cooldown\":0.75,\"attacktype\":\"projectile\",\"bulletspeed\":9,\"speed\":2,\"armor\":2,\"lvl1\":\"+25% Arrow Speed\",\"lvl2\":\"+50% Armor\",\"lvl3\":\"+100% Attack Range\"}";
        // Its attack numbers match enemy10, with speed 1.5 instead of 1. "+25% Attack Rate" shows
        // up in hero3-1 as cooldown 1.5 becoming 1.125, which is 1.5 times 0.75.
        _files["hero3"] = "{\"name\":\"Blaze\",\"description\":\"Blaze is a defector from the college of mages. He is lightly armored, but can hurl exploding fireballs.\",\"range\":{\"x\":-3,\"y\":-3,\"width\":6,\"height\":6},\"damage\":25,\"cooldown\":1.5,\"attacktype\":\"projectile\",\"bulletspeed\":\"6\",\"speed\":1.5,\"armor\":2,\"bullettype\":\"aoe\",\"bulletradius\":64,\"lvl1\":\"+25% Attack Rate\",\"lvl2\":\"+50% Armor\",\"lvl3\":\"+50% Attack Range\"}";
        // Armor 1 is the lowest base hero armor, shared with hero9. Its upgrades build on each
        // other: armor rises to 1.5 from level 1, and the range box grows from 6 to 9 from level
        // 2, with x and y moving from -3 to -4.5 to stay centered. At level 3 the cooldown halves
        // from 1.5 to 0.75.
        _files["hero4"] = "{\"name\":\"Arcane\",\"description\":\"Arcane hails from the mountains where he builds up his magic. He is very fragile, but fires powerful balls of lightning.\",\"range\":{\"x\":-3,\"y\":-3,\"width\":6,\"height\":6},\"damage\":50,\"cooldown\":1.5,\"attacktype\":\"projectile\",\"bulletspeed\":5,\"speed\":1.5,\"armor\":1,\"lvl1\":\"+50% Armor\",\"lvl2\":\"+50% Attack Range\",\"lvl3\":\"+100% Attack Rate\"}";
        // Level 1 raises armor from 3 to 3.75. Level 2 cuts cooldown from 3 to 2.25, and level 3
        // raises damage from 50 to 62.5. Each is a 25 percent step applied on top of the previous
        // record.
        _files["hero5"] = "{\"name\":\"Ember\",\"description\":\"Ember is a rogue demon from the depths. He has medium armor and sends out a shockwave of flames when enemies are near.\",\"range\":{\"x\":-2.5,\"y\":-2.5,\"width\":5,\"height\":5},\"damage\":50,\"cooldown\":3,\"attacktype\":\"aoe\",\"speed\":1.25,\"armor\":3,\"lvl1\":\"+25% Armor\",\"lvl2\":\"+25% Attack Rate\",\"lvl3\":\"+25% Attack Damage\"}";
        // Range x -1, y 1, width 2, height 5. The level records widen it to 3 by 7.5 while x stays
        // at -1. Damage rises from 30 to 45 at level 2 and bulletspeed from 8 to 12 at level 3,
        // each times 1.5.
        _files["hero6"] = "{\"name\":\"Boomey\",\"description\":\"Boomey is a pirate and sharpshooter. He has medium armor and a long range musket that is slow to reload.\",\"range\":{\"x\":-1,\"y\":1,\"width\":2,\"height\":5},\"damage\":30,\"cooldown\":1.5,\"attacktype\":\"projectile\",\"bulletspeed\":8,\"speed\":1,\"armor\":3,\"lvl1\":\"+50% Attack Range\",\"lvl2\":\"+50% Attack Damage\",\"lvl3\":\"+50% Bullet Speed\"}";
        // attackanchory 0.5 appears only on this hero and hero15, both melee, and is repeated
        // unchanged in every level record. Cooldown 0.75 becomes 0.5625 at level 1 (0.75 times
        // 0.75), damage 10 becomes 15 at level 2, and armor 4 becomes 6 at level 3.
        _files["hero7"] = "{\"name\":\"Gurzog\",\"description\":\"Gurzog is an Orc warlord. He is heavily armored and swings an axe in each hand.\",\"range\":{\"x\":-2.5,\"y\":-1.5,\"width\":5,\"height\":3},\"damage\":10,\"cooldown\":0.75,\"attacktype\":\"melee\",\"speed\":1,\"armor\":4,\"attackanchory\":0.5,\"lvl1\":\"+25% Attack Rate\",\"lvl2\":\"+50% Attack Damage\",\"lvl3\":\"+50% Armor\"}";
        // "+50% Missile Speed" appears as bulletspeed 6 becoming 9 in hero8-2. The level 3 record
        // adds attackaffect slow, the same field and value the enemy5 record uses.
        _files["hero8"] = "{\"name\":\"Faenel\",\"description\":\"Faenel is a warden spirit of the forest. She has medium armor, and conjures floating balls of energy to direct against foes.\",\"range\":{\"x\":-3,\"y\":-3,\"width\":6,\"height\":6},\"damage\":25,\"cooldown\":1.75,\"attacktype\":\"projectile\",\"speed\":1.5,\"armor\":3,\"bulletspeed\":6,\"lvl1\":\"+50% Armor\",\"lvl2\":\"+50% Missile Speed\",\"lvl3\":\"Root on Hit\"}";
        // Across the level records armor steps from 1 to 2 to 3. Level 3 keeps armor 3 and grows
        // the range from 3 by 4 to 6 by 8, keeping x at -1.5.
        _files["hero9"] = "{\"name\":\"Kishi\",\"description\":\"Kishi is a ronin assassin from the far east. He is only lightly armored but hurls rapid fire shuriken at his targets.\",\"range\":{\"x\":-1.5,\"y\":1,\"width\":3,\"height\":4},\"damage\":19,\"cooldown\":0.7,\"attacktype\":\"projectile\",\"bulletspeed\":10,\"bulletrotation\":10,\"speed\":2.5,\"armor\":1,\"lvl1\":\"+100% Armor\",\"lvl2\":\"+200% Armor\",\"lvl3\":\"+100% Attack Range\"}";
        // Uses bullettype explosive, unlike the aoe value on hero3, hero16 and enemy10.
        // bulletradius 64 becomes 80 at level 1 (64 times 1.25), and the 6 by 6 range becomes 9 by
        // 9 at level 2.
        _files["hero10"] = "{\"name\":\"Gizmo\",\"description\":\"Gizmo is an inventive gnome and amateur explosives manufacturer. He is lightly armored, and hurls bombs that make quite a bang.\",\"range\":{\"x\":-3,\"y\":-3,\"width\":6,\"height\":6},\"damage\":45,\"cooldown\":2,\"attacktype\":\"projectile\",\"bullettype\":\"explosive\",\"bulletradius\":64,\"bulletspeed\":5,\"speed\":1.5,\"armor\":2,\"lvl1\":\"+25% Blast Radius\",\"lvl2\":\"+50% Attack Range\",\"lvl3\":\"Explosion on Death\"}";
        // Level 1 raises armor from 3 to 4.5, and level 2 halves cooldown from 3 to 1.5. Level 3
        // adds healonhit 1, a field present only in hero11-3 and hero12-3.
        _files["hero11"] = "{\"name\":\"Ezora\",\"description\":\"Ezora is a practitioner of dark arts. She wears a medium bone armor, and conjures bones to hurl against her enemies.\",\"range\":{\"x\":-3,\"y\":-3,\"width\":6,\"height\":6},\"damage\":40,\"cooldown\":3,\"attacktype\":\"projectile\",\"bulletspeed\":5,\"bulletrotation\":10,\"speed\":1.5,\"armor\":3,\"lvl1\":\"+50% Armor\",\"lvl2\":\"+100% Attack Rate\",\"lvl3\":\"Heal on Hit\"}";
        // The range is a narrow box 1 wide by 4 tall. Cooldown 1.5 becomes 1.125 at level 1 and
        // armor 5 becomes 6.25 at level 2; level 3 then adds healonhit 1.
        _files["hero12"] = "{\"name\":\"Uther\",\"description\":\"Uther is a champion of the people. He is heavily armored and strikes at his enemies with his long lance.\",\"range\":{\"x\":-0.5,\"y\":0.5,\"width\":1,\"height\":4},\"damage\":30,\"cooldown\":1.5,\"attacktype\":\"melee\",\"speed\":1.25,\"armor\":5,\"lvl1\":\"+25% Attack Rate\",\"lvl2\":\"+25% Armor\",\"lvl3\":\"Heal on Hit\"}";
        // Armor goes from 2 to 3 at level 1. Damage 35 becomes 44 at level 2, stored as a whole
        // number although 35 times 1.25 gives 43.75. Cooldown 1.5 becomes 0.75 at level 3.
        _files["hero13"] = "{\"name\":\"Bones\",\"description\":\"Bones is a skeletal warrior, no one knows why he fights. He is lightly armored but is quick to slash with his large sword.\",\"range\":{\"x\":-1.5,\"y\":0.5,\"width\":3,\"height\":2},\"damage\":35,\"cooldown\":1.5,\"attacktype\":\"melee\",\"speed\":1,\"armor\":2,\"lvl1\":\"+50% Armor\",\"lvl2\":\"+25% Attack Damage\",\"lvl3\":\"+50% Attack Rate\"}";
        // Armor 3 becomes 5.25 at level 1 (3 times 1.75). The 6 by 4 range doubles to 12 by 8 at
        // level 2, with x moving from -3 to -6 to stay centered. Level 3 adds attackaffect slow.
        _files["hero14"] = "{\"name\":\"Hydra\",\"description\":\"Hydra is a princess from the south and has the power to manipulate water. She has medium armor, and fires bolts of ice.\",\"range\":{\"x\":-3,\"y\":0,\"width\":6,\"height\":4},\"damage\":50,\"cooldown\":2.5,\"attacktype\":\"projectile\",\"bulletspeed\":6,\"speed\":1.5,\"armor\":3,\"lvl1\":\"+75% Armor\",\"lvl2\":\"+100% Attack Range\",\"lvl3\":\"Freeze on Hit\"}";
        // Armor goes from 2 to 3 at level 1 and to 4 at level 2, and damage 10 becomes 15 at level
        // 3. Range and cooldown stay the same in every level record.
        _files["hero15"] = "{\"name\":\"Slash\",\"description\":\"Slash was born blind. He is lightly armored but uses his heightened senses to strike with his fast daggers.\",\"range\":{\"x\":-2,\"y\":0,\"width\":4,\"height\":3},\"damage\":10,\"cooldown\":0.40000000000000002,\"attacktype\":\"melee\",\"speed\":1,\"armor\":2,\"attackanchory\":0.5,\"lvl1\":\"+50% Armor\",\"lvl2\":\"+100% Armor\",\"lvl3\":\"+50% Attack Damage\"}";
        // Armor 2 becomes 4 at level 1 and damage 35 becomes 44 at level 2. At level 3,
        // bulletspeed, stored as a quoted string, goes from "6" to "9".
        _files["hero16"] = "{\"name\":\"Bolas\",\"description\":\"Bolas is an elemental monk from the eastern planes. He is lightly armored & shoots a spinning blast of energy that explodes on impact.\",\"range\":{\"x\":-0.5,\"y\":0.5,\"width\":1,\"height\":7},\"damage\":35,\"cooldown\":1.5,\"attacktype\":\"projectile\",\"bulletspeed\":\"6\",\"speed\":1.5,\"armor\":2,\"bullettype\":\"aoe\",\"bulletradius\":64,\"lvl1\":\"+100% Armor\",\"lvl2\":\"+25% Attack Damage\",\"lvl3\":\"+50% Bullet Speed\"}";

        // level 1
        _files["hero1-1"] = "{\"name\":\"Ulrich\",\"description\":\"Ulrich is an outcast knight who fights for justice. He is heavily armored and attacks with slow, broad sweeps of his sword.\",\"range\":{\"x\":-1.5,\"y\":0.5,\"width\":3,\"height\":2},\"damage\":19,\"cooldown\":0.75,\"attacktype\":\"melee\",\"speed\":1,\"armor\":5,\"lvl1\":\"+25% Attack Rate\",\"lvl2\":\"+25% Armor\",\"lvl3\":\"+50% Armor\"}";
        // Level records reuse the base key with a suffix. GetFile has no fallback from "hero2-1"
        // to "hero2", so every level a caller may request needs its own entry. This record differs
        // from hero2 only in bulletspeed.
        _files["hero2-1"] = "{\"name\":\"Merida\",\"description\":\"Merida is a forest hunter. She is lightly armored but can rapidly fire deadly arrows with her yew bow.\",\"range\":{\"x\":-0.5,\"y\":0.5,\"width\":1,\"height\":7},\"damage\":20,\"cooldown\":0.75,\"attacktype\":\"projectile\",\"bulletspeed\":11.25,\"speed\":2,\"armor\":2,\"lvl1\":\"+25% Arrow Speed\",\"lvl2\":\"+50% Armor\",\"lvl3\":\"+100% Attack Range\"}";
        // Only the cooldown changes from hero3, from 1.5 to 1.125; every other field is copied
        // unchanged.
        _files["hero3-1"] = "{\"name\":\"Blaze\",\"description\":\"Blaze is a defector from the college of mages. He is lightly armored, but can hurl exploding fireballs.\",\"range\":{\"x\":-3,\"y\":-3,\"width\":6,\"height\":6},\"damage\":25,\"cooldown\":1.125,\"attacktype\":\"projectile\",\"bulletspeed\":\"6\",\"speed\":1.5,\"armor\":2,\"bullettype\":\"aoe\",\"bulletradius\":64,\"lvl1\":\"+25% Attack Rate\",\"lvl2\":\"+50% Armor\",\"lvl3\":\"+50% Attack Range\"}";
        _files["hero4-1"] = "{\"name\":\"Arcane\",\"description\":\"Arcane hails from the mountains where he builds up his magic. He is very fragile, but fires powerful balls of lightning.\",\"range\":{\"x\":-3,\"y\":-3,\"width\":6,\"height\":6},\"damage\":50,\"cooldown\":1.5,\"attacktype\":\"projectile\",\"bulletspeed\":5,\"speed\":1.5,\"armor\":1.5,\"lvl1\":\"+50% Armor\",\"lvl2\":\"+50% Attack Range\",\"lvl3\":\"+100% Attack Rate\"}";
        // Armor 3.75 is 3 plus 25 percent. The level 2 and 3 records carry this value forward,
        // because each level record repeats all earlier upgrades.
        _files["hero5-1"] = "{\"name\":\"Ember\",\"description\":\"Ember is a rogue demon from the depths. He has medium armor and sends out a shockwave of flames when enemies are near.\",\"range\":{\"x\":-2.5,\"y\":-2.5,\"width\":5,\"height\":5},\"damage\":50,\"cooldown\":3,\"attacktype\":\"aoe\",\"speed\":1.25,\"armor\":3.75,\"lvl1\":\"+25% Armor\",\"lvl2\":\"+25% Attack Rate\",\"lvl3\":\"+25% Attack Damage\"}";
        _files["hero6-1"] = "{\"name\":\"Boomey\",\"description\":\"Boomey is a pirate and sharpshooter. He has medium armor and a long range musket that is slow to reload.\",\"range\":{\"x\":-1,\"y\":1,\"width\":3,\"height\":7.5},\"damage\":30,\"cooldown\":1.5,\"attacktype\":\"projectile\",\"bulletspeed\":8,\"speed\":1,\"armor\":3,\"lvl1\":\"+50% Attack Range\",\"lvl2\":\"+50% Attack Damage\",\"lvl3\":\"+50% Bullet Speed\"}";
        _files["hero7-1"] = "{\"name\":\"Gurzog\",\"description\":\"Gurzog is an Orc warlord. He is heavily armored and swings an axe in each hand.\",\"range\":{\"x\":-2.5,\"y\":-1.5,\"width\":5,\"height\":3},\"damage\":10,\"cooldown\":0.5625,\"attacktype\":\"melee\",\"speed\":1,\"armor\":4,\"attackanchory\":0.5,\"lvl1\":\"+25% Attack Rate\",\"lvl2\":\"+50% Attack Damage\",\"lvl3\":\"+50% Armor\"}";
        _files["hero8-1"] = "{\"name\":\"Faenel\",\"description\":\"Faenel is a warden spirit of the forest. She has medium armor, and conjures floating balls of energy to direct against foes.\",\"range\":{\"x\":-3,\"y\":-3,\"width\":6,\"height\":6},\"damage\":25,\"cooldown\":1.75,\"attacktype\":\"projectile\",\"speed\":1.5,\"armor\":4.5,\"bulletspeed\":6,\"lvl1\":\"+50% Armor\",\"lvl2\":\"+50% Missile Speed\",\"lvl3\":\"Root on Hit\"}";
        // "+100% Armor" doubles the base armor from 1 to 2; all other fields match hero9.
        _files["hero9-1"] = "{\"name\":\"Kishi\",\"description\":\"Kishi is a ronin assassin from the far east. He is only lightly armored but hurls rapid fire shuriken at his targets.\",\"range\":{\"x\":-1.5,\"y\":1,\"width\":3,\"height\":4},\"damage\":19,\"cooldown\":0.7,\"attacktype\":\"projectile\",\"bulletspeed\":10,\"bulletrotation\":10,\"speed\":2.5,\"armor\":2,\"lvl1\":\"+100% Armor\",\"lvl2\":\"+200% Armor\",\"lvl3\":\"+100% Attack Range\"}";
        _files["hero10-1"] = "{\"name\":\"Gizmo\",\"description\":\"Gizmo is an inventive gnome and amateur explosives manufacturer. He is lightly armored, and hurls bombs that make quite a bang.\",\"range\":{\"x\":-3,\"y\":-3,\"width\":6,\"height\":6},\"damage\":45,\"cooldown\":2,\"attacktype\":\"projectile\",\"bullettype\":\"explosive\",\"bulletradius\":80,\"bulletspeed\":5,\"speed\":1.5,\"armor\":2,\"lvl1\":\"+25% Blast Radius\",\"lvl2\":\"+50% Attack Range\",\"lvl3\":\"Explosion on Death\"}";
        _files["hero11-1"] = "{\"name\":\"Ezora\",\"description\":\"Ezora is a practitioner of dark arts. She wears a medium bone armor, and conjures bones to hurl against her enemies.\",\"range\":{\"x\":-3,\"y\":-3,\"width\":6,\"height\":6},\"damage\":40,\"cooldown\":3,\"attacktype\":\"projectile\",\"bulletspeed\":5,\"bulletrotation\":10,\"speed\":1.5,\"armor\":4.5,\"lvl1\":\"+50% Armor\",\"lvl2\":\"+100% Attack Rate\",\"lvl3\":\"Heal on Hit\"}";
        _files["hero12-1"] = "{\"name\":\"Uther\",\"description\":\"Uther is a champion of the people. He is heavily armored and strikes at his enemies with his long lance.\",\"range\":{\"x\":-0.5,\"y\":0.5,\"width\":1,\"height\":4},\"damage\":30,\"cooldown\":1.125,\"attacktype\":\"melee\",\"speed\":1.25,\"armor\":5,\"lvl1\":\"+25% Attack Rate\",\"lvl2\":\"+25% Armor\",\"lvl3\":\"Heal on Hit\"}";
        // "+50% Armor" takes the base armor of 2 to 3; all other fields match hero13.
        _files["hero13-1"] = "{\"name\":\"Bones\",\"description\":\"Bones is a skeletal warrior, no one knows why he fights. He is lightly armored but is quick to slash with his large sword.\",\"range\":{\"x\":-1.5,\"y\":0.5,\"width\":3,\"height\":2},\"damage\":35,\"cooldown\":1.5,\"attacktype\":\"melee\",\"speed\":1,\"armor\":3,\"lvl1\":\"+50% Armor\",\"lvl2\":\"+25% Attack Damage\",\"lvl3\":\"+50% Attack Rate\"}";
        _files["hero14-1"] = "{\"name\":\"Hydra\",\"description\":\"Hydra is a princess from the south and has the power to manipulate water. She has medium armor, and fires bolts of ice.\",\"range\":{\"x\":-3,\"y\":0,\"width\":6,\"height\":4},\"damage\":50,\"cooldown\":2.5,\"attacktype\":\"projectile\",\"bulletspeed\":6,\"speed\":1.5,\"armor\":5.25,\"lvl1\":\"+75% Armor\",\"lvl2\":\"+100% Attack Range\",\"lvl3\":\"Freeze on Hit\"}";
        _files["hero15-1"] = "{\"name\":\"Slash\",\"description\":\"Slash was born blind. He is lightly armored but uses his heightened senses to strike with his fast daggers.\",\"range\":{\"x\":-2,\"y\":0,\"width\":4,\"height\":3},\"damage\":10,\"cooldown\":0.40000000000000002,\"attacktype\":\"melee\",\"speed\":1,\"armor\":3,\"attackanchory\":0.5,\"lvl1\":\"+50% Armor\",\"lvl2\":\"+100% Armor\",\"lvl3\":\"+50% Attack Damage\"}";
        _files["hero16-1"] = "{\"name\":\"Bolas\",\"description\":\"Bolas is an elemental monk from the eastern planes. He is lightly armored & shoots a spinning blast of energy that explodes on impact.\",\"range\":{\"x\":-0.5,\"y\":0.5,\"width\":1,\"height\":7},\"damage\":35,\"cooldown\":1.5,\"attacktype\":\"projectile\",\"bulletspeed\":\"6\",\"speed\":1.5,\"armor\":4,\"bullettype\":\"aoe\",\"bulletradius\":64,\"lvl1\":\"+100% Armor\",\"lvl2\":\"+25% Attack Damage\",\"lvl3\":\"+50% Bullet Speed\"}";

        // level 2
        _files["hero1-2"] = "{\"name\":\"Ulrich\",\"description\":\"Ulrich is an outcast knight who fights for justice. He is heavily armored and attacks with slow, broad sweeps of his sword.\",\"range\":{\"x\":-1.5,\"y\":0.5,\"width\":3,\"height\":2},\"damage\":19,\"cooldown\":0.75,\"attacktype\":\"melee\",\"speed\":1,\"armor\":6.25,\"lvl1\":\"+25% Attack Rate\",\"lvl2\":\"+25% Armor\",\"lvl3\":\"+50% Armor\"}";
        // Armor 2 becomes 3 here, while bulletspeed keeps the level 1 value of 11.25. Each level
        // record is the running total of every upgrade so far.
        _files["hero2-2"] = "{\"name\":\"Merida\",\"description\":\"Merida is a forest hunter. She is lightly armored but can rapidly fire deadly arrows with her yew bow.\",\"range\":{\"x\":-0.5,\"y\":0.5,\"width\":1,\"height\":7},\"damage\":20,\"cooldown\":0.75,\"attacktype\":\"projectile\",\"bulletspeed\":11.25,\"speed\":2,\"armor\":3,\"lvl1\":\"+25% Arrow Speed\",\"lvl2\":\"+50% Armor\",\"lvl3\":\"+100% Attack Range\"}";
        _files["hero3-2"] = "{\"name\":\"Blaze\",\"description\":\"Blaze is a defector from the college of mages. He is lightly armored, but can hurl exploding fireballs.\",\"range\":{\"x\":-3,\"y\":-3,\"width\":6,\"height\":6},\"damage\":25,\"cooldown\":1.125,\"attacktype\":\"projectile\",\"bulletspeed\":\"6\",\"speed\":1.5,\"armor\":3,\"bullettype\":\"aoe\",\"bulletradius\":64,\"lvl1\":\"+25% Attack Rate\",\"lvl2\":\"+50% Armor\",\"lvl3\":\"+50% Attack Range\"}";
        // The range grows from 6 by 6 to 9 by 9, with x and y at -4.5, while armor keeps the level
        // 1 value of 1.5.
        _files["hero4-2"] = "{\"name\":\"Arcane\",\"description\":\"Arcane hails from the mountains where he builds up his magic. He is very fragile, but fires powerful balls of lightning.\",\"range\":{\"x\":-4.5,\"y\":-4.5,\"width\":9,\"height\":9},\"damage\":50,\"cooldown\":1.5,\"attacktype\":\"projectile\",\"bulletspeed\":5,\"speed\":1.5,\"armor\":1.5,\"lvl1\":\"+50% Armor\",\"lvl2\":\"+50% Attack Range\",\"lvl3\":\"+100% Attack Rate\"}";
        _files["hero5-2"] = "{\"name\":\"Ember\",\"description\":\"Ember is a rogue demon from the depths. He has medium armor and sends out a shockwave of flames when enemies are near.\",\"range\":{\"x\":-2.5,\"y\":-2.5,\"width\":5,\"height\":5},\"damage\":50,\"cooldown\":2.25,\"attacktype\":\"aoe\",\"speed\":1.25,\"armor\":3.75,\"lvl1\":\"+25% Armor\",\"lvl2\":\"+25% Attack Rate\",\"lvl3\":\"+25% Attack Damage\"}";
        _files["hero6-2"] = "{\"name\":\"Boomey\",\"description\":\"Boomey is a pirate and sharpshooter. He has medium armor and a long range musket that is slow to reload.\",\"range\":{\"x\":-1,\"y\":1,\"width\":3,\"height\":7.5},\"damage\":45,\"cooldown\":1.5,\"attacktype\":\"projectile\",\"bulletspeed\":8,\"speed\":1,\"armor\":3,\"lvl1\":\"+50% Attack Range\",\"lvl2\":\"+50% Attack Damage\",\"lvl3\":\"+50% Bullet Speed\"}";
        // Damage 10 becomes 15, which is 10 times 1.5. The level 1 cooldown of 0.5625 is carried
        // over.
        _files["hero7-2"] = "{\"name\":\"Gurzog\",\"description\":\"Gurzog is an Orc warlord. He is heavily armored and swings an axe in each hand.\",\"range\":{\"x\":-2.5,\"y\":-1.5,\"width\":5,\"height\":3},\"damage\":15,\"cooldown\":0.5625,\"attacktype\":\"melee\",\"speed\":1,\"armor\":4,\"attackanchory\":0.5,\"lvl1\":\"+25% Attack Rate\",\"lvl2\":\"+50% Attack Damage\",\"lvl3\":\"+50% Armor\"}";
        _files["hero8-2"] = "{\"name\":\"Faenel\",\"description\":\"Faenel is a warden spirit of the forest. She has medium armor, and conjures floating balls of energy to direct against foes.\",\"range\":{\"x\":-3,\"y\":-3,\"width\":6,\"height\":6},\"damage\":25,\"cooldown\":1.75,\"attacktype\":\"projectile\",\"speed\":1.5,\"armor\":4.5,\"bulletspeed\":9,\"lvl1\":\"+50% Armor\",\"lvl2\":\"+50% Missile Speed\",\"lvl3\":\"Root on Hit\"}";
        _files["hero9-2"] = "{\"name\":\"Kishi\",\"description\":\"Kishi is a ronin assassin from the far east. He is only lightly armored but hurls rapid fire shuriken at his targets.\",\"range\":{\"x\":-1.5,\"y\":1,\"width\":3,\"height\":4},\"damage\":19,\"cooldown\":0.7,\"attacktype\":\"projectile\",\"bulletspeed\":10,\"bulletrotation\":10,\"speed\":2.5,\"armor\":3,\"lvl1\":\"+100% Armor\",\"lvl2\":\"+200% Armor\",\"lvl3\":\"+100% Attack Range\"}";
        _files["hero10-2"] = "{\"name\":\"Gizmo\",\"description\":\"Gizmo is an inventive gnome and amateur explosives manufacturer. He is lightly armored, and hurls bombs that make quite a bang.\",\"range\":{\"x\":-4.5,\"y\":-4.5,\"width\":9,\"height\":9},\"damage\":45,\"cooldown\":2,\"attacktype\":\"projectile\",\"bullettype\":\"explosive\",\"bulletradius\":80,\"bulletspeed\":5,\"speed\":1.5,\"armor\":2,\"lvl1\":\"+25% Blast Radius\",\"lvl2\":\"+50% Attack Range\",\"lvl3\":\"Explosion on Death\"}";
        // Cooldown 3 halves to 1.5 for "+100% Attack Rate", since doubling the rate halves the
        // time between attacks.
        _files["hero11-2"] = "{\"name\":\"Ezora\",\"description\":\"Ezora is a practitioner of dark arts. She wears a medium bone armor, and conjures bones to hurl against her enemies.\",\"range\":{\"x\":-3,\"y\":-3,\"width\":6,\"height\":6},\"damage\":40,\"cooldown\":1.5,\"attacktype\":\"projectile\",\"bulletspeed\":5,\"bulletrotation\":10,\"speed\":1.5,\"armor\":4.5,\"lvl1\":\"+50% Armor\",\"lvl2\":\"+100% Attack Rate\",\"lvl3\":\"Heal on Hit\"}";
        _files["hero12-2"] = "{\"name\":\"Uther\",\"description\":\"Uther is a champion of the people. He is heavily armored and strikes at his enemies with his long lance.\",\"range\":{\"x\":-0.5,\"y\":0.5,\"width\":1,\"height\":4},\"damage\":30,\"cooldown\":1.125,\"attacktype\":\"melee\",\"speed\":1.25,\"armor\":6.25,\"lvl1\":\"+25% Attack Rate\",\"lvl2\":\"+25% Armor\",\"lvl3\":\"Heal on Hit\"}";
        _files["hero13-2"] = "{\"name\":\"Bones\",\"description\":\"Bones is a skeletal warrior, no one knows why he fights. He is lightly armored but is quick to slash with his large sword.\",\"range\":{\"x\":-1.5,\"y\":0.5,\"width\":3,\"height\":2},\"damage\":44,\"cooldown\":1.5,\"attacktype\":\"melee\",\"speed\":1,\"armor\":3,\"lvl1\":\"+50% Armor\",\"lvl2\":\"+25% Attack Damage\",\"lvl3\":\"+50% Attack Rate\"}";
        // Width and height double to 12 by 8, and x moves from -3 to -6, so the box stays centered
        // horizontally while y stays 0.
        _files["hero14-2"] = "{\"name\":\"Hydra\",\"description\":\"Hydra is a princess from the south and has the power to manipulate water. She has medium armor, and fires bolts of ice.\",\"range\":{\"x\":-6,\"y\":0,\"width\":12,\"height\":8},\"damage\":50,\"cooldown\":2.5,\"attacktype\":\"projectile\",\"bulletspeed\":6,\"speed\":1.5,\"armor\":5.25,\"lvl1\":\"+75% Armor\",\"lvl2\":\"+100% Attack Range\",\"lvl3\":\"Freeze on Hit\"}";
        _files["hero15-2"] = "{\"name\":\"Slash\",\"description\":\"Slash was born blind. He is lightly armored but uses his heightened senses to strike with his fast daggers.\",\"range\":{\"x\":-2,\"y\":0,\"width\":4,\"height\":3},\"damage\":10,\"cooldown\":0.40000000000000002,\"attacktype\":\"melee\",\"speed\":1,\"armor\":4,\"attackanchory\":0.5,\"lvl1\":\"+50% Armor\",\"lvl2\":\"+100% Armor\",\"lvl3\":\"+50% Attack Damage\"}";
        _files["hero16-2"] = "{\"name\":\"Bolas\",\"description\":\"Bolas is an elemental monk from the eastern planes. He is lightly armored & shoots a spinning blast of energy that explodes on impact.\",\"range\":{\"x\":-0.5,\"y\":0.5,\"width\":1,\"height\":7},\"damage\":44,\"cooldown\":1.5,\"attacktype\":\"projectile\",\"bulletspeed\":\"6\",\"speed\":1.5,\"armor\":4,\"bullettype\":\"aoe\",\"bulletradius\":64,\"lvl1\":\"+100% Armor\",\"lvl2\":\"+25% Attack Damage\",\"lvl3\":\"+50% Bullet Speed\"}";

        // level 3
        _files["hero1-3"] = "{\"name\":\"Ulrich\",\"description\":\"Ulrich is an outcast knight who fights for justice. He is heavily armored and attacks with slow, broad sweeps of his sword.\",\"range\":{\"x\":-1.5,\"y\":0.5,\"width\":3,\"height\":2},\"damage\":19,\"cooldown\":0.75,\"attacktype\":\"melee\",\"speed\":1,\"armor\":7.25,\"lvl1\":\"+25% Attack Rate\",\"lvl2\":\"+25% Armor\",\"lvl3\":\"+50% Armor\"}";
        // The range grows from 1 by 7 to 2 by 14 for "+100% Attack Range", with x left at -0.5.
        _files["hero2-3"] = "{\"name\":\"Merida\",\"description\":\"Merida is a forest hunter. She is lightly armored but can rapidly fire deadly arrows with her yew bow.\",\"range\":{\"x\":-0.5,\"y\":0.5,\"width\":2,\"height\":14},\"damage\":20,\"cooldown\":0.75,\"attacktype\":\"projectile\",\"bulletspeed\":11.25,\"speed\":2,\"armor\":3,\"lvl1\":\"+25% Arrow Speed\",\"lvl2\":\"+50% Armor\",\"lvl3\":\"+100% Attack Range\"}";
        _files["hero3-3"] = "{\"name\":\"Blaze\",\"description\":\"Blaze is a defector from the college of mages. He is lightly armored, but can hurl exploding fireballs.\",\"range\":{\"x\":-4.5,\"y\":-4.5,\"width\":9,\"height\":9},\"damage\":25,\"cooldown\":1.125,\"attacktype\":\"projectile\",\"bulletspeed\":\"6\",\"speed\":1.5,\"armor\":3,\"bullettype\":\"aoe\",\"bulletradius\":64,\"lvl1\":\"+25% Attack Rate\",\"lvl2\":\"+50% Armor\",\"lvl3\":\"+50% Attack Range\"}";
        // Cooldown 0.75 is half of 1.5, on top of the level 1 armor and level 2 range already in
        // this record.
        _files["hero4-3"] = "{\"name\":\"Arcane\",\"description\":\"Arcane hails from the mountains where he builds up his magic. He is very fragile, but fires powerful balls of lightning.\",\"range\":{\"x\":-4.5,\"y\":-4.5,\"width\":9,\"height\":9},\"damage\":50,\"cooldown\":0.75,\"attacktype\":\"projectile\",\"bulletspeed\":5,\"speed\":1.5,\"armor\":1.5,\"lvl1\":\"+50% Armor\",\"lvl2\":\"+50% Attack Range\",\"lvl3\":\"+100% Attack Rate\"}";
        // Damage 62.5 is 50 times 1.25 and is stored as a fractional value. Cooldown keeps the
        // level 2 value of 2.25.
        _files["hero5-3"] = "{\"name\":\"Ember\",\"description\":\"Ember is a rogue demon from the depths. He has medium armor and sends out a shockwave of flames when enemies are near.\",\"range\":{\"x\":-2.5,\"y\":-2.5,\"width\":5,\"height\":5},\"damage\":62.5,\"cooldown\":2.25,\"attacktype\":\"aoe\",\"speed\":1.25,\"armor\":3.75,\"lvl1\":\"+25% Armor\",\"lvl2\":\"+25% Attack Rate\",\"lvl3\":\"+25% Attack Damage\"}";
        _files["hero6-3"] = "{\"name\":\"Boomey\",\"description\":\"Boomey is a pirate and sharpshooter. He has medium armor and a long range musket that is slow to reload.\",\"range\":{\"x\":-1,\"y\":1,\"width\":3,\"height\":7.5},\"damage\":45,\"cooldown\":1.5,\"attacktype\":\"projectile\",\"bulletspeed\":12,\"speed\":1,\"armor\":3,\"lvl1\":\"+50% Attack Range\",\"lvl2\":\"+50% Attack Damage\",\"lvl3\":\"+50% Bullet Speed\"}";
        _files["hero7-3"] = "{\"name\":\"Gurzog\",\"description\":\"Gurzog is an Orc warlord. He is heavily armored and swings an axe in each hand.\",\"range\":{\"x\":-2.5,\"y\":-1.5,\"width\":5,\"height\":3},\"damage\":15,\"cooldown\":0.5625,\"attacktype\":\"melee\",\"speed\":1,\"armor\":6,\"attackanchory\":0.5,\"lvl1\":\"+25% Attack Rate\",\"lvl2\":\"+50% Attack Damage\",\"lvl3\":\"+50% Armor\"}";
        // Adds attackaffect slow to the level 2 record; all other fields are unchanged.
        _files["hero8-3"] = "{\"name\":\"Faenel\",\"description\":\"Faenel is a warden spirit of the forest. She has medium armor, and conjures floating balls of energy to direct against foes.\",\"range\":{\"x\":-3,\"y\":-3,\"width\":6,\"height\":6},\"damage\":25,\"cooldown\":1.75,\"attacktype\":\"projectile\",\"attackaffect\":\"slow\",\"speed\":1.5,\"armor\":4.5,\"bulletspeed\":9,\"lvl1\":\"+50% Armor\",\"lvl2\":\"+50% Missile Speed\",\"lvl3\":\"Root on Hit\"}";
        _files["hero9-3"] = "{\"name\":\"Kishi\",\"description\":\"Kishi is a ronin assassin from the far east. He is only lightly armored but hurls rapid fire shuriken at his targets.\",\"range\":{\"x\":-1.5,\"y\":1,\"width\":6,\"height\":8},\"damage\":19,\"cooldown\":0.7,\"attacktype\":\"projectile\",\"bulletspeed\":10,\"bulletrotation\":10,\"speed\":2.5,\"armor\":3,\"lvl1\":\"+100% Armor\",\"lvl2\":\"+200% Armor\",\"lvl3\":\"+100% Attack Range\"}";
        _files["hero10-3"] = "{\"name\":\"Gizmo\",\"description\":\"Gizmo is an inventive gnome and amateur explosives manufacturer. He is lightly armored, and hurls bombs that make quite a bang.\",\"range\":{\"x\":-4.5,\"y\":-4.5,\"width\":9,\"height\":9},\"damage\":45,\"cooldown\":2,\"attacktype\":\"projectile\",\"bullettype\":\"explosive\",\"bulletradius\":80,\"bulletspeed\":5,\"speed\":1.5,\"armor\":2,\"lvl1\":\"+25% Blast Radius\",\"lvl2\":\"+50% Attack Range\",\"lvl3\":\"Explosion on Death\"}";
        // Adds healonhit 1 to the level 2 record; cooldown stays at 1.5.
        _files["hero11-3"] = "{\"name\":\"Ezora\",\"description\":\"Ezora is a practitioner of dark arts. She wears a medium bone armor, and conjures bones to hurl against her enemies.\",\"range\":{\"x\":-3,\"y\":-3,\"width\":6,\"height\":6},\"damage\":40,\"cooldown\":1.5,\"attacktype\":\"projectile\",\"bulletspeed\":5,\"bulletrotation\":10,\"speed\":1.5,\"armor\":4.5,\"healonhit\":1,\"lvl1\":\"+50% Armor\",\"lvl2\":\"+100% Attack Rate\",\"lvl3\":\"Heal on Hit\"}";
        _files["hero12-3"] = "{\"name\":\"Uther\",\"description\":\"Uther is a champion of the people. He is heavily armored and strikes at his enemies with his long lance.\",\"range\":{\"x\":-0.5,\"y\":0.5,\"width\":1,\"height\":4},\"damage\":30,\"cooldown\":1.125,\"attacktype\":\"melee\",\"healonhit\":1,\"speed\":1.25,\"armor\":6.25,\"lvl1\":\"+25% Attack Rate\",\"lvl2\":\"+25% Armor\",\"lvl3\":\"Heal on Hit\"}";
        _files["hero13-3"] = "{\"name\":\"Bones\",\"description\":\"Bones is a skeletal warrior, no one knows why he fights. He is lightly armored but is quick to slash with his large sword.\",\"range\":{\"x\":-1.5,\"y\":0.5,\"width\":3,\"height\":2},\"damage\":44,\"cooldown\":0.75,\"attacktype\":\"melee\",\"speed\":1,\"armor\":3,\"lvl1\":\"+50% Armor\",\"lvl2\":\"+25% Attack Damage\",\"lvl3\":\"+50% Attack Rate\"}";
        _files["hero14-3"] = "{\"name\":\"Hydra\",\"description\":\"Hydra is a princess from the south and has the power to manipulate water. She has medium armor, and fires bolts of ice.\",\"range\":{\"x\":-6,\"y\":0,\"width\":12,\"height\":8},\"damage\":50,\"cooldown\":2.5,\"attacktype\":\"projectile\",\"attackaffect\":\"slow\",\"bulletspeed\":6,\"speed\":1.5,\"armor\":5.25,\"lvl1\":\"+75% Armor\",\"lvl2\":\"+100% Attack Range\",\"lvl3\":\"Freeze on Hit\"}";
        // Damage 10 becomes 15, while armor keeps the level 2 value of 4.
        _files["hero15-3"] = "{\"name\":\"Slash\",\"description\":\"Slash was born blind. He is lightly armored but uses his heightened senses to strike with his fast daggers.\",\"range\":{\"x\":-2,\"y\":0,\"width\":4,\"height\":3},\"damage\":15,\"cooldown\":0.40000000000000002,\"attacktype\":\"melee\",\"speed\":1,\"armor\":4,\"attackanchory\":0.5,\"lvl1\":\"+50% Armor\",\"lvl2\":\"+100% Armor\",\"lvl3\":\"+50% Attack Damage\"}";
        // Last entry. When the method returns, _files holds 79 strings: 15 enemies and 16 heroes
        // at four levels each.
        _files["hero16-3"] = "{\"name\":\"Bolas\",\"description\":\"Bolas is an elemental monk from the eastern planes. He is lightly armored & shoots a spinning blast of energy that explodes on impact.\",\"range\":{\"x\":-0.5,\"y\":0.5,\"width\":1,\"height\":7},\"damage\":44,\"cooldown\":1.5,\"attacktype\":\"projectile\",\"bulletspeed\":\"9\",\"speed\":1.5,\"armor\":4,\"bullettype\":\"aoe\",\"bulletradius\":64,\"lvl1\":\"+100% Armor\",\"lvl2\":\"+25% Attack Damage\",\"lvl3\":\"+50% Bullet Speed\"}";
    }
}
