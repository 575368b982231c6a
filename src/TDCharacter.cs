/*
 * Models one party member, hero or enemy, on the tile map as a Futile container holding body,
 * attack, health bar, shield and status-effect sprites. The constructor reads per-type stats from
 * a JSON meta file and then keeps the parsed result in a static cache. It also collects the four
 * directional walk cycles from the atlas. Characters are chained through next (toward the leader)
 * and prev (behind), and followers replay the turn points recorded by the one ahead. Move,
 * Animate, the collision tests and TestAttack read Time values, and Animate counts its timers down
 * by Time.deltaTime, so they need to run once per frame. ApplyDamage is the single path for
 * damage, healing, death, killing the chain behind and dropping loot.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class TDCharacter : FContainer
{
    /// <summary>
    /// Set through the map property; ApplyDamage needs its floorLayer and AddLoot on death, and
    /// Move calls TestMoveCharacter and reads playerChar, so it must be assigned before either
    /// runs.
    /// </summary>
    private TDMap _map;
    
    /// <summary>
    /// Number of Animate calls the hit flash stays visible after a non-lethal hit.
    /// </summary>
    private int _maxHitFrames = 1;
    /// <summary>
    /// Seconds per walk frame; the constructor derives it from the JSON speed, and Animate
    /// recomputes it on every call from the leader's speed.
    /// </summary>
    private float _bodyFrameRate = 1.0f / 3.0f;
    /// <summary>
    /// Either "hero" or "enemy"; joined with the type id it names meta files and atlas elements,
    /// e.g. "enemy3_u1" for frame 1 of the up walk.
    /// </summary>
    private string _prefix = "";
    /// <summary>
    /// Range read from JSON in tiles and stored in pixels, laid out as if the character faced Up;
    /// attackRect rotates it to the current facing.
    /// </summary>
    private Rect _attackRange = new Rect(0,0,0,0);
    /// <summary>
    /// Reused by attackRect; Rect is a struct, so callers receive a copy.
    /// </summary>
    private Rect _attackRect = new Rect(0,0,0,0);
    private float _attackCooldown = 1.0f; //attack frequency
    /// <summary>
    /// Stays -1 when the meta file has no bulletspeed entry.
    /// </summary>
    private float _bulletSpeed = -1;
    public TDBulletType bulletType = TDBulletType.Normal;
    /// <summary>
    /// Filled with _bulletCacheSize bullets only for Projectile attackers; Attack hands them out
    /// round robin, so each bullet is reused after ten more shots.
    /// </summary>
    private List<TDBullet> _bulletCache = new List<TDBullet>();
    private int _bulletCacheSize = 10;
    private string attackSound;
    private string hitSound;
    private int _typeId = 1;
    /// <summary>
    /// Static and shared by every character; each hero constructor overwrites it from the attack
    /// boost count, and attackCooldown reads it for heroes.
    /// </summary>
    public static bool attackBoost;

    //Character collision rect
    private Rect _collisionRect = new Rect(0,0,16,16);
    /// <summary>
    /// Debug overlay showing the collision rect; added hidden.
    /// </summary>
    private FSprite _collSprite;

    //Body things
    private FSprite _body;
    private FSprite _hitEffect;
    private FSprite _affectSprite;
    private int _hitFramesLeft = 0;
    
    public float maxHealth = 100;
    /// <summary>
    /// Each armor point cancels a tenth of incoming positive damage in ApplyDamage.
    /// </summary>
    private float _armor = 1;
    
    /// <summary>
    /// Count of consecutive up frames found in the atlas; it sizes all four direction arrays.
    /// </summary>
    private int _numBodyFrames = 0;
    private int _bodyFrameIndex = 0;
    private int _bodyFrameCount = 0;
    private float _timeTillNextBodyFrame = 0;

    /// <summary>
    /// Frame arrays per direction; _activeBodyFrames points at one of them, chosen by the facing
    /// setter.
    /// </summary>
    private FAtlasElement[] _runUpFrames;
    private FAtlasElement[] _runDownFrames;
    private FAtlasElement[] _runLeftFrames;
    private FAtlasElement[] _runRightFrames;
    private FAtlasElement[] _activeBodyFrames;

    /// <summary>
    /// Created once and replayed on the effects layer when this character dies.
    /// </summary>
    private TDAnim poofAnim;
    
    /// <summary>
    /// Preloaded status-effect overlays; SetAffectSprite picks one by element name and attaches it.
    /// </summary>
    private FSprite _webAffect;
    private FSprite _iceAffect;
    private FSprite _rootAffect;
    
    /// <summary>
    /// Exists only when bulletType is LifeSteal; AttackedBy plays it when this character drains
    /// health.
    /// </summary>
    public TDAnim lifeStealAnim;
    
    public static float minSpeed = 1;
    public static float maxSpeed = 2.5f;
    
    public static float minArmor = 0;
    public static float maxArmor = 6;
    
    public static float minDPS = 0f;
    public static float maxDPS = 40f;
    
    public static int[] xpLevels = new int[]{500,5500,25500}; //xp for level 2, 3, then 4, linear for all levels after
    /// <summary>
    /// Parsed meta dictionaries keyed by meta path, shared by all characters; a null parse result
    /// is cached too, so later constructions with the same path skip reloading.
    /// </summary>
    public static Dictionary<string, Dictionary<string, object>> jsonCache = new Dictionary<string, Dictionary<string, object>>();

    /// <summary>
    /// Static scratch list reused by TestAttack for every character; the list passed on to Attack
    /// is cleared by the next TestAttack call from any character.
    /// </summary>
    private static List<TDCharacter> _testAttackList = new List<TDCharacter>();
    /// <summary>
    /// Collision damage to the other character; the colliding one takes half of it.
    /// </summary>
    public static float collisionDamage = 999f;
    public static int charSpacing = 32;

    private float _attackDamage = 0;
    private float _bulletRotation = 0;
    public float bulletRadius = 0;
    public TDAttackType attackType = TDAttackType.None;
    public TDAffectType attackAffect = TDAffectType.None;
    /// <summary>
    /// Time.time of the last Attack call; CanAttack compares it with attackCooldown.
    /// </summary>
    private double _lastAttackTime = 0;
    
    private TDAnim _attack;
    /// <summary>
    /// Set when the meta file merely contains an "animateon" key, whatever its value; Attack then
    /// spawns attack animations on each target.
    /// </summary>
    private bool _animateAttackOnTarget = false;
    /// <summary>
    /// Set by the presence of "animatecopies"; healers then treat every target in range instead of
    /// the first.
    /// </summary>
    private bool _animateCopies = false;
    
    private float _attackAnchorY;
    private string _attackPrefix;
    
    private int _bulletCacheIndex = 0;
    
    private TDCharacterType _type = TDCharacterType.Hero;
    /// <summary>
    /// None until the first assignment; that first facing skips the same-axis check and records no
    /// turn.
    /// </summary>
    private TDCharacterDir _facing = TDCharacterDir.None;
    private float _health;
    
    private FWipeSprite _healthBar;
    private FSprite _healthBarBg;
    /// <summary>
    /// Seconds the health bar stays visible; it is written straight into the bar's alpha, so values
    /// above 1 show it fully and it fades over the last second.
    /// </summary>
    private float _healthBarTimer = 0;
    
    private TDMovementType _moveType = TDMovementType.None;
    /// <summary>
    /// Time of the last facing change; random and homing movers wait a second after it, and
    /// rotating movers wait one attack cooldown.
    /// </summary>
    private float _lastTurnTime = 0;
    /// <summary>
    /// Remembers the last character collided with, so an overlap that persists over several frames
    /// deals damage once; cleared when no overlap is found.
    /// </summary>
    private TDCharacter _lastCharacterCollision;
    
    public string name;
    public string description;

    //Status effects
    public TDAffectType curAffect = TDAffectType.None;
    /// <summary>
    /// Seconds left on curAffect; Animate counts it down and clears the effect at zero.
    /// </summary>
    public float affectTimeLeft = 0;
    public float lastWallCollision = 0;
    
    public TDLootType powerup = TDLootType.None;
    public FSprite shield; //shield sprite
    /// <summary>
    /// Grows a new shield bubble to full scale.
    /// </summary>
    private static TweenConfig shieldTween = new TweenConfig().floatProp("scale",1);
    /// <summary>
    /// Upgrade level read once at construction; ApplyDamage divides shield wear by 50 times this
    /// level.
    /// </summary>
    private int shieldLvl = TDGame.GetUpgradeLevel("powerup_shield");
    /// <summary>
    /// Entries are appended by the facing setter only when someone is behind; that follower pops
    /// them in order in Move.
    /// </summary>
    public List<posDir> turns = new List<posDir>(); //the directions this character should turn to, as it moves forward
    
    /// <summary>
    /// AOE pulse: fades to alpha 0 while growing to 1.25 scale.
    /// </summary>
    private static TweenConfig attackFade = new TweenConfig().setDelay(0).floatProp("alpha",0).floatProp("scale", 1.25f);
    
    //Movement
    private float _runSpeed = 1;
    /// <summary>
    /// Heroes move at this speed; the JSON speed only sets their initial frame rate.
    /// </summary>
    public float _heroSpeed = 2;
    /// <summary>
    /// Toward the leader; null marks the leader.
    /// </summary>
    private TDCharacter _next;
    /// <summary>
    /// The character behind in the chain; death, affect sprites and speed averaging walk along
    /// prev.
    /// </summary>
    private TDCharacter _prev;
    /// <summary>
    /// Set by a "healonhit" key; AttackedBy heals the attacker by 5 divided by the number of
    /// targets.
    /// </summary>
    public bool healOnHit = false;
    
    //level descriptions
    public string lvl1Info = "";
    public string lvl2Info = "";
    public string lvl3Info = "";
    
    /// <summary>
    /// Builds the character from its meta file and atlas. Keys speed, armor and attacktype are read
    /// without checks, so a meta file without one of them throws KeyNotFoundException; every other
    /// key is optional and leaves a field default when absent.
    /// </summary>
    public TDCharacter(TDCharacterType type, int typeId)
    {
        _type = type;
        _typeId = typeId;
        
        switch(_type)
        {
            case TDCharacterType.Hero:
                _prefix = "hero";
                maxHealth = 100;
                _health = maxHealth;
                break;
            case TDCharacterType.Enemy:
                _prefix = "enemy";
                // Enemy health grows with the room, e.g. room level 4 gives 20 + 20 = 40.
                maxHealth = 20 + 5 * TDGame.roomLevel;
                _health = maxHealth;
                break;
        }
        
        string pathSuffix = string.Empty;
        // Heroes above level 0 use levelled files, e.g. hero 3 at level 2 reads "hero3-2".
        if (type == TDCharacterType.Hero && TDGame.LevelForHero(typeId) > 0)
        {
            pathSuffix = "-" + TDGame.LevelForHero(typeId);
        }
        string metaPath = string.Empty + _prefix + _typeId + pathSuffix;
        TDGame.Log("metaPath = " + metaPath);
        
        string json = null;
        Dictionary<string, object> dict = null;
        
        // Parse each meta file once; later characters of the same type and level reuse the
        // dictionary.
        if (jsonCache.ContainsKey(metaPath))
        {
            dict = jsonCache[metaPath];
        }
        else
        {
            json = TDCharacterData.GetFile(metaPath);
            dict = json.dictionaryFromJson();
            jsonCache[metaPath] = dict;
        }
        
        // A null dictionary leaves all stat fields at their defaults.
        if (dict == null)
        {
            TDGame.Log ("TDCharacter: Couldn't load the meta file: "+metaPath);
        }
        else
        {
            _runSpeed = float.Parse(dict["speed"].ToString());
            // Walk speed 2 gives 1/12 s per frame here; Animate later recomputes the rate from the
            // leader's speed with a factor of 5.
            _bodyFrameRate = 1.0f / (_runSpeed * 6);
            _armor = float.Parse(dict["armor"].ToString());
            attackType = StringToAttackType(dict["attacktype"].ToString());
            
            //Optional configs
            if (dict.ContainsKey("name"))
            {
                name = dict["name"].ToString();
            }
            if (dict.ContainsKey("description"))
            {
                description = dict["description"].ToString();
            }
            if (dict.ContainsKey("cooldown"))
            {
                _attackCooldown = float.Parse(dict["cooldown"].ToString());
            }
            if (dict.ContainsKey("bulletspeed"))
            {
                _bulletSpeed = float.Parse(dict["bulletspeed"].ToString());
            }
            if (dict.ContainsKey("bulletradius"))
            {
                bulletRadius = float.Parse(dict["bulletradius"].ToString());
            }
            if (dict.ContainsKey("bulletrotation"))
            {
                _bulletRotation = float.Parse(dict["bulletrotation"].ToString());
            }
            //bullettype
            if (dict.ContainsKey("bullettype"))
            {
                bulletType = StringToBulletType(dict["bullettype"].ToString());
            }
            if (dict.ContainsKey("damage"))
            {
                _attackDamage = float.Parse(dict["damage"].ToString());
            }
            if (dict.ContainsKey("attackanchory"))
            {
                _attackAnchorY = float.Parse(dict["attackanchory"].ToString());
            }
            if (dict.ContainsKey("movetype"))
            {
                _moveType = StringToMoveType(dict["movetype"].ToString());
            }
            if (dict.ContainsKey("attackaffect"))
            {
                attackAffect = StringToAffectType(dict["attackaffect"].ToString());
            }
            if (dict.ContainsKey("animateon"))
            {
                _animateAttackOnTarget = true;
            }
            if (dict.ContainsKey("animatecopies"))
            {
                _animateCopies = true;
            }
            //healonhit
            if (dict.ContainsKey("healonhit"))
            {
                healOnHit = true;
            }
            if (dict.ContainsKey("lvl1"))
            {
                lvl1Info = dict["lvl1"].ToString();
            }
            if (dict.ContainsKey("lvl2"))
            {
                lvl2Info = dict["lvl2"].ToString();
            }
            if (dict.ContainsKey("lvl3"))
            {
                lvl3Info = dict["lvl3"].ToString();
            }
            
            // Range is given in tiles and scaled to pixels, so a width of 1 becomes kTileSize
            // pixels.
            if (dict.ContainsKey("range"))
            {
                //attack range
                Dictionary<string, object> range = (Dictionary<string,object>)dict["range"];
                _attackRange = new Rect(TDMap.kTileSize * float.Parse(range["x"].ToString()), 
                                        TDMap.kTileSize * float.Parse(range["y"].ToString()), 
                                        TDMap.kTileSize * float.Parse(range["width"].ToString()), 
                                        TDMap.kTileSize * float.Parse(range["height"].ToString()));
            }
        }
        
        FAtlasManager am = Futile.atlasManager;
        
        //walking animations
        try
        {
            // Counts up-walk frames "_u1", "_u2", … by probing the base name without the level
            // suffix; the catch stops counting if a lookup throws.
            while (am.GetElementWithName(_prefix + _typeId + "_u" + (_numBodyFrames + 1)) != null)
            {
                _numBodyFrames++;
            }
        }
        catch
        {
            //too far
        }
        
        _runUpFrames = new FAtlasElement[_numBodyFrames];
        _runDownFrames = new FAtlasElement[_numBodyFrames];
        _runLeftFrames = new FAtlasElement[_numBodyFrames];
        _runRightFrames = new FAtlasElement[_numBodyFrames];
        
        try
        {
            // Probes for levelled art; if the lookup throws, pathSuffix is cleared so the frame
            // loop falls back to the base art.
            am.GetElementWithName(_prefix + _typeId + pathSuffix + "_u" + (1));
            TDGame.Log ("FOUND ANIMATION:" + _prefix + _typeId + pathSuffix + "_u" + (1));
        }
        catch
        {
            TDGame.Log ("MISSING ANIMATION:" + _prefix + _typeId + pathSuffix + "_u" + (1));
            pathSuffix = string.Empty;
        }     
        
        // Every direction is assumed to have as many frames as the up walk counted above.
        for (int i = 0; i < _numBodyFrames; ++i)
        {
            _runUpFrames[i] = am.GetElementWithName(_prefix + _typeId + pathSuffix + "_u" + (i + 1));
            _runDownFrames[i] = am.GetElementWithName(_prefix + _typeId + pathSuffix + "_d" + (i + 1));
            _runLeftFrames[i] = am.GetElementWithName(_prefix + _typeId + pathSuffix + "_l" + (i + 1));
            _runRightFrames[i] = am.GetElementWithName(_prefix + _typeId + pathSuffix + "_r" + (i + 1));
        }
        
        // Attack art always uses the base name, whatever the hero level.
        _attackPrefix = _prefix + _typeId + "_a";
        
        // Kept hidden and stopped, with removeOnCompletion off, so Attack can show and replay the
        // same animation.
        _attack = new TDAnim(_attackPrefix);
        _attack.removeOnCompletion = false;
        _attack.isVisible = false;
        _attack.Stop();
        _attack.anchorX = 0.5f;
        _attack.anchorY = _attackAnchorY;
        _attack.y = TDMap.kTileSize/2;
        this.AddChild(_attack);

        // Starts on the down walk while the sprite shows up frame 1; Animate swaps in the active
        // frames on its first tick.
        _activeBodyFrames = _runDownFrames;
        _body = new FSprite(_prefix + _typeId + "_u1");
        _body.anchorX = 0.5f;
        _body.anchorY = 0;
        _body.x = 0;
        // Lowers the body a few pixels relative to the container origin.
        _body.y = -7;
        
        //the foot position and bounding box
        _collSprite = new FSprite("white_pixel");
        _collSprite.alpha = 0.1f;
        Rect coll = this.collisionRect;
        _collSprite.anchorY = _collSprite.anchorX = 0;
        _collSprite.x = coll.x;
        _collSprite.y = coll.y;
        _collSprite.scaleX = coll.width;
        _collSprite.scaleY = coll.height;
        this.AddChild(_collSprite);
        _collSprite.isVisible = false;
        
        // Added after the attack animation and the overlay, so the body draws above them.
        this.AddChild(_body);
        
        _hitEffect = new FSprite("hit");
        
        _hitEffect.y = 12;
        _hitEffect.isVisible = false;
        this.AddChild(_hitEffect);
        
        //affect sprites
        _iceAffect = new FSprite("hero14_h1");
        _webAffect = new FSprite("enemy5_h1");
        _rootAffect = new FSprite("hero8_h1");
        
        // Heroes and enemies use separate bar art; both bars are centred horizontally one tile
        // above the feet.
        _healthBarBg = new FSprite(type == TDCharacterType.Hero ? "herohealth_bg" : "mobhealth_bg");
        _healthBarBg.anchorX = _healthBarBg.anchorY = 0;
        _healthBarBg.x = -_healthBarBg.width/2;
        _healthBarBg.y = TDMap.kTileSize*1;
        this.AddChild(_healthBarBg);
        
        _healthBar = new FWipeSprite(type == TDCharacterType.Hero ? "herohealth_fill" : "mobhealth_fill");
        _healthBar.anchorX = _healthBar.anchorY = 0;
        _healthBar.x = -_healthBar.width/2;
        _healthBar.y = _healthBarBg.y;
        this.AddChild(_healthBar);
        
        // Bars stay invisible until ApplyDamage sets the timer that Animate writes into alpha.
        _healthBarBg.alpha = _healthBar.alpha = 0;
        
        poofAnim = new TDAnim("poof");
        poofAnim.Stop();
        
        // Only projectile attackers get bullets, which matches Attack reading the cache only on
        // the Projectile path.
        if (attackType == TDAttackType.Projectile)
        {
            //cache bullets
            for (int i = 0; i < _bulletCacheSize; ++i)
            {
                _bulletCache.Add(new TDBullet(_prefix + _typeId + "_p", this, null));
            }
        }
        
        // Life stealers get a second copy of their attack animation that AttackedBy plays on each
        // drain.
        if (bulletType == TDBulletType.LifeSteal)
        {
            string lifeStealPrefix = type == TDCharacterType.Hero ? "hero" : "enemy";
            lifeStealPrefix += typeId + "_a";
            lifeStealAnim = new TDAnim(lifeStealPrefix);
            lifeStealAnim.Stop();
            lifeStealAnim.removeOnCompletion = false;
            lifeStealAnim.y = TDMap.kTileSize/2;
            this.AddChild(lifeStealAnim);
        }
        
        if (type == TDCharacterType.Hero)
        {
            //apply boosts
            attackBoost = TDGame.GetBoostsLeft("boost_attack") > 0 ? true : false;
            // A vitality boost raises hero health from 100 to 125.
            if (TDGame.GetBoostsLeft("boost_vitality") > 0)
            {
                maxHealth = 125;
                _health = maxHealth;
            }
        }
        
        // Sound names follow the sprite naming, e.g. "hero3_a" for the attack and "hero_hit" for
        // all heroes.
        attackSound = _prefix + _typeId + "_a";
        hitSound = _prefix + "_hit";
    }
    
    /// <summary>
    /// Creates the bubble once and tweens it from 0.1 to full scale; the health bars are moved
    /// above it so they stay readable. Alpha serves as the shield's strength, so a repeated pickup
    /// resets it to 1.
    /// </summary>
    public void SetShield()
    {
        if (shield == null)
        {
            shield = new FSprite("bubble");
            AddChild(shield);
            shield.y = TDMap.kTileSize/2;
            shield.scale = 0.1f;
            Go.to(shield, 0.1f, shieldTween);
            _healthBarBg.MoveToTop();
            _healthBar.MoveToTop();
        }
        shield.alpha = 1;
    }
    
    /// <summary>
    /// Dereferences shield directly; the callers shown here check for null first.
    /// </summary>
    public void RemoveShield()
    {
        shield.RemoveFromContainer();
        shield = null;
    }
    
    /// <summary>
    /// Restores health without touching the health bar's fill.
    /// </summary>
    public void ResetHealth()
    {
        _health = maxHealth;
    }
    
    //Reference to the map the character belongs to
    public TDMap map
    {
        get { return _map; }
        set { _map = value; }
    }
    
    //The leader of this character's party
    public TDCharacter leader
    {
        get 
        {
            if (_next == null)
            {
                return this;
            }
            return _next.leader;
        }
    }
    
    //Reference to next character in party
    public TDCharacter next
    {
        get { return _next; }
        set { _next = value; }
    }
    
    //Reference to character behind in party
    public TDCharacter prev
    {
        get { return _prev; }
        set { _prev = value; }
    }

    //The speed this character moves
    public float rawSpeed
    {
        get 
        { 
            if (type == TDCharacterType.Hero)
            {
                return _heroSpeed;
            }
            return _runSpeed; 
        }
    }
    
    /// <summary>
    /// Heroes move at their own speed. Enemies average the raw speed of every alive member from
    /// this one backwards and round the result, e.g. speeds 1, 2 and 2 give 5/3, which rounds to 2.
    /// A zero average becomes 1 unless the enemy rotates in place, and a global slow divides it by
    /// 4, e.g. 2 becomes 0.5.
    /// </summary>
    public float speed
    {
        get 
        { 
            if (type == TDCharacterType.Hero)
            {
                return rawSpeed;
            }
            
            int count = 0;
            float total = 0;
            for (TDCharacter c = this; c != null; c = c.prev)
            {
                if (c.isAlive())
                {
                    count++;
                    total += c.rawSpeed;
                }
            }
            
            float speedAvg = (float)Math.Round(total/count);
            if (speedAvg == 0  && moveType != TDMovementType.Rotate)
            {
                speedAvg = 1;
            }
            
            //Slowing status
            if (TDGamePage.enemySlowTime > 0)
            {
                speedAvg /= 4;
            }
            
            return speedAvg;
        }
    }
    
    /// <summary>
    /// Uses the base cooldown, so boosts and pickups are not reflected; e.g. damage 10 and cooldown
    /// 0.5 give 20.
    /// </summary>
    public float dps
    {
        get { return _attackDamage / _attackCooldown; }
    }
    
    public float armor { get { return _armor; } }
    public float health { get { return _health; } }
    
    public float bulletSpeed
    {
        get { return _bulletSpeed; }
    }
    
    public float bulletRotation
    {
        get { return _bulletRotation; }
    }

    public float bodyFrameRate
    {
        get { return _bodyFrameRate; }
    }
    
    //Character type
    public TDCharacterType type
    {
        get { return _type; }
    }
    
    //Character type id
    public int typeId
    {
        get { return _typeId; }
    }
    
    public TDMovementType moveType
    {
        get { return _moveType; }
    }

    //Attack range rect based on character facing
    public Rect attackRect
    {
        get
        {
            float x = 0;
            float y = 0;
            float width = 0;
            float height = 0;
            if (_facing == TDCharacterDir.Up)
            {
                x = this.x + _attackRange.x;
                y = this.y + _attackRange.y;
                width = _attackRange.width;
                height = _attackRange.height;
            }
            else if (_facing == TDCharacterDir.Down)
            {
                x = this.x + _attackRange.x;
                y = this.y - _attackRange.y - _attackRange.height;
                width = _attackRange.width;
                height = _attackRange.height;
            }
            else if (_facing == TDCharacterDir.Right)
            {
                x = this.x + _attackRange.y;
                y = this.y - _attackRange.x - _attackRange.width;
                width = _attackRange.height;
                height = _attackRange.width;
            }
            else //left
            {
                x = this.x - _attackRange.y - _attackRange.height;
                y = this.y - _attackRange.x - _attackRange.width;
                width = _attackRange.height;
                height = _attackRange.width;
            }
            _attackRect.x = x;
            _attackRect.y = y;
            _attackRect.width = width;
            _attackRect.height = height;
            return _attackRect;
        }
    }
    
    /// <summary>
    /// Only a living leader picks up loot. The first uncollected item overlapping the collision
    /// rect is collected and returned, so at most one per call. While the coin magnet runs or all
    /// mobs are dead, gems not touched are pulled toward the leader by 250 over the squared
    /// distance, e.g. a gem 50 px away moves 5 px.
    /// </summary>
    public TDLoot TestLootCollision(FContainer lootCont)
    {
        if (!this.isAlive() || this != this.leader)
        {
            return null;
        }
        
        int count = lootCont.GetChildCount();
        for (int i = 0; i < count; ++i)
        {
            TDLoot loot = (TDLoot)lootCont.GetChildAt(i);
            if (loot != null && !loot.collected)
            {
                if (this.collisionRect.CheckIntersect(loot.collRect))
                {
                    loot.CollectedBy(this);
                    return loot;
                }
                else if (TDGamePage.coinMagnetTime > 0 || TDGamePage.instance.AllMobsDead())
                {
                    //check if a loot should be "moving" towards the player
                    if (loot.type == TDLootType.Gem1 || loot.type == TDLootType.Gem10 || loot.type == TDLootType.Gem5)
                    {
                        float dx = this.x - loot.x;
                        float dy = this.y - loot.y;
                        float div = (dx*dx + dy*dy)/250;
                        loot.x += dx/div;
                        loot.y += dy/div;
                    }
                }
            }
        }
        
        return null;
    }
    
    /// <summary>
    /// Only fully faded-in living enemies collide. On overlap, a shield absorbs the hit and is
    /// removed; otherwise this character takes half of collisionDamage. The enemy always takes the
    /// full amount. Only the first overlap is handled, and a repeat with the same enemy in
    /// consecutive calls does nothing.
    /// </summary>
    public void TestCharacterCollision(List<TDCharacter> baddies, List<TDCharacter> goodies) 
    {
        if (!this.isAlive())
        {
            return;
        }
        
        Rect cRect = this.collisionRect;
        
        for (int i = 0; i < baddies.Count; ++i)
        {
            TDCharacter c = baddies[i];
            if (c.isAlive() && c.alpha == 1)
            {
                Rect charRect = c.collisionRect;
                if (cRect.CheckIntersect(charRect))
                {
                    if (_lastCharacterCollision == c)
                    {
                        return;
                    }
                    if (this.shield != null)
                    {
                        RemoveShield();
                    }
                    else
                    {
                        this.ApplyDamage(collisionDamage / 2);
                        if (this == this.leader)
                        {
                            //set death message
                            TDGamePage.deathMessage = TDGamePage.deathByEnemyCollisionMsgs[c.typeId - 1];
                        }
                    }
                    c.ApplyDamage(collisionDamage);
                        
                    _lastCharacterCollision = c;
                    return;
                }
            }
        }
        //collide with party members
        //this is gross, but it's an extra safety, in case bubble gets double kill
        if (this == this.leader) {
	        TDCharacter second = this.prev;
	        while (second != null && !second.isAlive()) {
	        	second = second.prev;
	        }
	        for (int i = 0; i < goodies.Count; ++i)
	        {
	            TDCharacter c = goodies[i];
	            if (c == this || c == second || !c.isAlive()) continue;
	            
	            Rect charRect = c.collisionRect;
	            if (cRect.CheckIntersect(charRect))
	            {
	                if (_lastCharacterCollision == c)
	                {
	                    return;
	                }
	                if (this.shield != null)
	                {
	                    RemoveShield();
	                }
	                else
	                {
	                    this.ApplyDamage(collisionDamage / 2);
	                    //set death message
	                    TDGamePage.deathMessage = TDGamePage.deathByHeroCollisionMsgs[UnityEngine.Random.Range(0, TDGamePage.deathByHeroCollisionMsgs.Length)];
	                }
	                    
	                _lastCharacterCollision = c;
	                return;
	            }
	        }
        }
        // Reached only when nothing overlapped, which lets the same character hurt again on a
        // later contact.
        _lastCharacterCollision = null;
    }
    
    //Test if this character intersects with targets in an AOE
    public TDBullet TestAttack(List<TDCharacter> baddies, List<TDCharacter> goodies)
    {
        List<TDCharacter> enemies = baddies;
        List<TDCharacter> targets = null;
        //if hero is healer, then attack friendlies
        if (attackType == TDAttackType.Healing)
        {
            enemies = goodies;
        }
        
        for (int i = 0; i < enemies.Count; ++i)
        {
            TDCharacter c = enemies[i];
            if (c.isAlive())
            {
                Rect charRect = c.collisionRect;
                if (attackRect.CheckIntersect(charRect))
                {
                    if (attackType != TDAttackType.Healing || 
                        (attackType == TDAttackType.Healing && c.health < maxHealth))
                    {
                        if (targets == null)
                        {
                            _testAttackList.Clear();
                            targets = _testAttackList;
                        }
                        targets.Add(c);
                        
                        //for projectiles, attack one at a time for now
                        if (attackType == TDAttackType.Projectile || (attackType == TDAttackType.Healing && !_animateCopies))
                        {
                            return Attack(targets);
                        }
                    }
                }
            }
        }
        
        //attack all the targets in the range
        return Attack(targets); //do nothing if none in range
    }
    
    /// <summary>
    /// Requires full alpha, so characters still fading in cannot attack; an enemy carrying an
    /// attached effect overlay cannot attack either. With cooldown 1 and a last attack at 10.0,
    /// attacking is allowed again from 11.0.
    /// </summary>
    public bool CanAttack()
    {
        return (isAlive() && alpha == 1 && 
            !(type == TDCharacterType.Enemy && _affectSprite != null && _affectSprite.container != null) && 
            Time.time >= _lastAttackTime + attackCooldown);
    }
    
    //Attack the given targets
    public TDBullet Attack(List<TDCharacter> enemies)
    {
        if (enemies == null)
        {
            return null;
        }

        TDBullet bullet = null;

        if (attackType != TDAttackType.Projectile && _attack != null)
        {
            if (attackType == TDAttackType.AOE)
            {
                // AOE pulses centred on the character: shown at quarter scale and tweened to 1.25
                // while fading out.
                _attack.anchorX = _attack.anchorY = 0.5f;
                _attack.x = _attack.y = 0;
                _attack.scale = 0.25f;
                _attack.alpha = 1;
                Go.to(_attack, 0.25f, attackFade);
                _attack.isVisible = true;
                _attack.Play();
            }
            else if (_animateAttackOnTarget)
            {
                int count = enemies.Count;
                //check if the last enemy already has full hp
                if (attackType == TDAttackType.Healing && count == 1 && enemies[0].health == enemies[0].maxHealth)
                {
                    return null;
                }
                for (int i = 0; i < count; ++i)
                {
                    TDCharacter c = enemies[i];
                    // Each target gets its own animation copying the shared attack's transform, so
                    // several targets animate at once.
                    TDAnim anim = new TDAnim(_attackPrefix);
                    c.AddChild(anim);
                    anim.rotation = _attack.rotation;
                    anim.x = _attack.x;
                    anim.y = _attack.y;
                    anim.anchorX = _attack.anchorX;
                    anim.anchorY = _attack.anchorY;
                }
            }
            else if (_attack != null)
            {
                // The attack art is drawn facing up; each facing adds a quarter turn clockwise.
                if (_facing == TDCharacterDir.Up)
                {
                    _attack.rotation = 0;
                }
                else if (_facing == TDCharacterDir.Right)
                {
                    _attack.rotation = 90;
                }
                else if (_facing == TDCharacterDir.Down)
                {
                    _attack.rotation = 180;
                }
                else
                {
                    _attack.rotation = 270;
                }
                
                _attack.isVisible = true;
                _attack.Play();
            }
        }
        
        // Only the party leader plays attack sounds at full volume; everyone else plays at half.
        NBSoundManager.PlaySound(attackSound, type == TDCharacterType.Hero && this.leader == this ? 1 : 0.5f);
        
        int totalEnemies = enemies.Count;
        // The loop ends once a bullet is taken, so a projectile attack fires only one bullet per
        // call.
        for (int i = 0; i < totalEnemies && bullet == null; ++i)
        {
            TDCharacter c = enemies[i];
            if (attackType == TDAttackType.Melee || attackType == TDAttackType.AOE)
            {
                c.AttackedBy(this, totalEnemies);
            }
            else if (attackType == TDAttackType.Projectile)
            {
                //Get one off the cached bullets
                bullet = _bulletCache[_bulletCacheIndex];
                _bulletCacheIndex = (_bulletCacheIndex + 1) % _bulletCacheSize;
                bullet.setTarget(c);
            }
            else if (attackType == TDAttackType.Healing)
            {
                // Healers without copies treat only the first target, at full strength.
                if (i == 0 || _animateCopies)
                {
                    c.AttackedBy(this, _animateCopies ? totalEnemies : 1);
                }
            }
        }
        
        _lastAttackTime = Time.time;
        
        return bullet;
    }
    
    //Is the character alive
    public bool isAlive()
    {
        return _health > 0;
    }
    
    //Character damage. Use negative damage to heal
    public void ApplyDamage(float damage)
    {
        if (!isAlive()) 
        {
            return;
        }
        if (alpha < 1 && type == TDCharacterType.Hero && leader.isAlive())
        {
            return;
        }
        if (type == TDCharacterType.Hero && this == this.leader && TDGamePage.instance.AllMobsDead())
        {
            return;
        }
        if (type == TDCharacterType.Hero && this == this.leader && TDGame.godMode)
        {
            return;
        }
        if (damage < 0 && _health == maxHealth)
        {
            return;
        }
        if (shield != null && damage > 0)
        {
            // Shield wear scales with upgrade level, e.g. level 2 and 25 damage remove 0.25 alpha;
            // the shield is removed at 0.
            shield.alpha -= damage / (50 * shieldLvl);
            if (shield.alpha <= 0)
            {
                RemoveShield();
            }
        }
        else
        {
            //The armor will add a little bit to the leader, in addition to his base damage
            if (damage > 0)
            {
                // E.g. 20 damage against armor 2 gives a credit of 4, so health drops by 16.
                float armorCredit = (damage / 10) * _armor;
                _health -= damage - armorCredit;
            }
            else
            {
                _health -= damage;
            }
            
            if (_health > maxHealth)
            {
                _health = maxHealth;
            }
            
            // The fill has a floor of 15% so a nearly dead character still shows a sliver; the bar
            // then stays visible for 4 seconds.
            _healthBar.wipeLeftAmount = _health / maxHealth;
            
            if (_healthBar.wipeLeftAmount < 0.15f)
            {
                _healthBar.wipeLeftAmount = 0.15f;
            }
            
            _healthBarTimer = 4;
            
            // Death runs in order: leave the display tree, clamp health to 0, count enemy kills,
            // kill the chain behind, show the poof, play a sound, clear effect overlays, leave the
            // party, drop loot.
            if (_health <= 0)
            {
                //dead!
                this.RemoveFromContainer();
                _health = 0;
                _collSprite.isVisible = false;
                if (this.type == TDCharacterType.Hero && this.typeId == 10 && TDGame.LevelForHero(10) == 3)
                {
                    TDGamePage.instance.SpawnExplosion(this);
                }
                if (type == TDCharacterType.Enemy)
                {
                    TDGame.mobs++;
                }
                if (type == TDCharacterType.Enemy) {
                    this.RemoveFromContainer();
	                //Kill those behind him
	                for (TDCharacter c = this; c.prev != null; c = c.prev)
	                {
	                    c.prev.ApplyDamage(9999999);
	                }
                }
                
                poofAnim.x = this.x;
                poofAnim.y = this.y;
                _map.floorLayer.fxTopCont.AddChild(poofAnim);
                poofAnim.removeOnCompletion = true;
                poofAnim.Play();
                
                _bodyFrameIndex = 0;
                _timeTillNextBodyFrame = 0;
                
                // Followers killed after their leader died see a dead leader, so only the first
                // death of a chain plays a sound.
                if (this == this.leader || leader.isAlive())
                {
                    if (type == TDCharacterType.Hero)
                    {
                        NBSoundManager.PlaySound("hero_kill");
                    }
                    if (type == TDCharacterType.Enemy)
                    {
                        NBSoundManager.PlaySound(_affectSprite == _iceAffect ? "enemy_kill_ice" : "enemy_kill");
                    }
                }
                
                // Clears the overlay here and on everyone behind.
                SetAffectSprite(null);
                
                if (_type == TDCharacterType.Hero)
                {
                    TDGame.removeFromParty(_typeId);
                }
                if (this.leader == this)
                {
                    //Kill those behind him
                    for (TDCharacter c = this; c.prev != null; c = c.prev)
                    {
                        c.prev.ApplyDamage(9999999);
                    }
                }
                
                if (_type == TDCharacterType.Enemy)
                {
                    //drop loot on the ground
                    TDLootType pup = TDLootType.None;
                    bool gem = false;
                    int pupData = 1;
                    
                    // Each pickup check succeeds with chance 1 in half the room's mob total, but
                    // never rarer than 1 in 25, e.g. 80 mobs give 1 in 40.
                    int floor = TDGamePage.instance._totalMobs / 2;
                    if (floor < 25)
                    {
                        floor = 25;
                    }
                    int charId = TDGame.unlockedCharList[UnityEngine.Random.Range(0, TDGame.unlockedCharList.Count)];
                    // Ghost chance is 1 in 2×(party size − 1), e.g. 1 in 4 with three members. It
                    // also needs 8 seconds since the last ghost and a random unlocked character
                    // not already in the party. Each else-if draws fresh, the first success wins,
                    // and the fallback is a gem.
                    if (UnityEngine.Random.Range(0, 2 * (TDGame.party.Count - 1)) == 0 && 
                        Time.time - TDLoot.lastGhostDrop > 8 && !TDGame.party.Contains(charId) && TDGame.unlockedChars.ContainsKey(charId))
                    {
                        pup = TDLootType.PupGhost;
                        pupData = charId;
                        TDLoot.lastGhostDrop = Time.time;
                    }
                    else if (UnityEngine.Random.Range(0, floor) == 0 && TDGame.GetUpgradeLevel("powerup_bomb") > 0)
                    {
                        //Should they get a pup?
                        pup = TDLootType.PupBomb;
                    }
                    else if (UnityEngine.Random.Range(0, floor) == 0 && TDGame.GetUpgradeLevel("powerup_shield") > 0)
                    {
                        //Should they get a pup?
                        pup = TDLootType.PupShield;
                    }
                    else if (UnityEngine.Random.Range(0, floor) == 0 && TDGame.GetUpgradeLevel("powerup_attack") > 0)
                    {
                        //Should they get a pup?
                        pup = TDLootType.PupAttack;
                    }
                    else if (UnityEngine.Random.Range(0, floor) == 0 && TDGame.GetUpgradeLevel("powerup_magnet") > 0)
                    {
                        //Should they get a pup?
                        pup = TDLootType.PupMagnet;
                    }
                    else if (UnityEngine.Random.Range(0, floor) == 0 && TDGame.GetUpgradeLevel("powerup_loot") > 0)
                    {
                        //Should they get a pup?
                        pup = TDLootType.PupChest;
                    }
                    else if (UnityEngine.Random.Range(0, floor) == 0 && TDGame.GetUpgradeLevel("powerup_blizzard") > 0)
                    {
                        //Should they get a pup?
                        pup = TDLootType.PupFreeze;
                    }
                    else if (UnityEngine.Random.Range(0, floor) == 0 && TDGame.GetUpgradeLevel("powerup_health") > 0)
                    {
                        //Should they get a pup?
                        pup = TDLootType.PupHealth;
                    }
                    else if (UnityEngine.Random.Range(0, 100) == 0) //1 in a hundred chance
                    {
                        //crystal!
                        pup = TDLootType.Crystal;
                    }
                    else
                    {
                        gem = true;
                    }
                    
                    // Tutorial kills drop nothing.
                    if (TDGame.tutorial)
                    {
                        gem = false;
                        pup = TDLootType.None;
                    }
                    
                    if (gem || pup != TDLootType.None)
                    {
                        TDLoot cachedLoot = null;
                        if (gem)
                        {
                            cachedLoot = TDGamePage.GetCachedGem();
                        }
                        else
                        {
                            cachedLoot = TDGamePage.GetCachedLoot(pup, pupData);
                        }
                        
                        // Outside guild mode, a pickup already on the map, or one whose effect is
                        // still running, is swapped for a gem.
                        if (!TDGamePage.guildMode) //no duplicates in guild mode
                        {
                            if (cachedLoot.container != null || 
                                ((cachedLoot.type == TDLootType.PupAttack && TDGamePage.attackSpeedTime > 0) ||
                                (cachedLoot.type == TDLootType.PupMagnet && TDGamePage.coinMagnetTime > 0)))
                            {
                                cachedLoot = TDGamePage.GetCachedGem();
                            }
                        }
                        // Loot already placed is not re-added, so a cached item is never shown
                        // twice.
                        if (cachedLoot.container == null)
                        {
                            cachedLoot.x = this.x;
                            cachedLoot.y = this.y;
                            _map.AddLoot(cachedLoot);
                        }
                    }
                }
            }
            else if (damage > 0)
            {
                //everything ok keep attacking
                _body.color = new Color(1, 0, 0);
                _hitEffect.isVisible = true;
                _hitFramesLeft = _maxHitFrames;
                NBSoundManager.PlaySound(hitSound, 0.5f);
            }
        }
    }
    
    /// <summary>
    /// Damage is split by divisor, the number of targets sharing the attack. Life steal heals the
    /// attacker by its full, undivided damage. Status effects land on this character's leader for
    /// 1.5 seconds, and a repeat of the leader's current effect neither refreshes the timer nor
    /// changes the overlay.
    /// </summary>
    public void AttackedBy(TDCharacter enemy, int divisor) {
        ApplyDamage(enemy.attackDamage / divisor);
        if (this.type == TDCharacterType.Hero && this == this.leader && !this.isAlive())
        {
            //set death message
            TDGamePage.deathMessage = TDGamePage.deathByEnemyAttackMsgs[enemy.typeId - 1];
        }
        if (enemy.bulletType == TDBulletType.LifeSteal) {
            enemy.ApplyDamage(-enemy.attackDamage);
            enemy.lifeStealAnim.Play();
        }
        if (enemy.healOnHit) {
            enemy.ApplyDamage(-5f/divisor);
        }
        if (enemy.attackAffect != TDAffectType.None && enemy.attackAffect != this.leader.curAffect)
        {
            this.leader.curAffect = enemy.attackAffect;
            this.leader.affectTimeLeft = 1.5f;
            this.leader.SetAffectSprite((enemy.type == TDCharacterType.Hero ? "hero" : "enemy")+enemy.typeId+"_h1");
        }
    }
    
    /// <summary>
    /// Effects live on the leader; SetAffectSprite then spreads the overlay to everyone behind it.
    /// </summary>
    public void SetAffect(TDAffectType aType, string spriteElement, float duration) {
        leader.curAffect = aType;
        leader.affectTimeLeft = duration;
        leader.SetAffectSprite(spriteElement);
    }
    
    /// <summary>
    /// Detaches the current overlay, then attaches the one chosen by element name; any name other
    /// than the two listed gets the ice overlay. Dead characters get none. Passing null only
    /// clears. The call recurses down prev, so calling it on the leader updates the whole party.
    /// </summary>
    public void SetAffectSprite(string element)
    {
        if (_affectSprite != null)
        {
            _affectSprite.RemoveFromContainer();
        }
        if (element != null && this.isAlive())
        {
            if (element.Equals("enemy5_h1"))
            {
                _affectSprite = _webAffect;
            }
            else if (element.Equals("hero8_h1"))
            {
                _affectSprite = _rootAffect;
            }
            else
            {
                _affectSprite = _iceAffect;
            }
            
            _affectSprite.anchorY = 0;
            _affectSprite.x = _body.x;
            _affectSprite.y = _body.y;
            this.AddChild(_affectSprite);
        }
        
        //Add leader effect to party
        if (this.prev != null)
        {
            this.prev.SetAffectSprite(element);
        }
    }
    
    /// <summary>
    /// Sets facing directly, skipping turn recording, frame changes and the stun check.
    /// </summary>
    public TDCharacterDir testFacing
    {
        set { _facing = value; }
    }
    
    public TDCharacterDir facing
    {
        get 
        { 
            return _facing; 
        }
        // Once facing is set, repeats and reversals on the same axis are ignored, and stunned
        // characters cannot turn. A character with someone behind records where it turned. E.g.
        // moving Up and set Left at (64, 128), the follower turns Left when it reaches x 64 at y
        // 128 or beyond.
        set
        {
            if (_facing != TDCharacterDir.None)
            {
                if (_facing == value)
                {
                    return;
                }
                else if ((_facing == TDCharacterDir.Up || _facing == TDCharacterDir.Down) &&
                        (value == TDCharacterDir.Up || value == TDCharacterDir.Down) ||
                        (_facing == TDCharacterDir.Left || _facing == TDCharacterDir.Right) &&
                        (value == TDCharacterDir.Left || value == TDCharacterDir.Right))
                {
                    return; // no changing facing on the same path
                }
            }
            
            if (curAffect == TDAffectType.Stun)
            {
                return; //cant change dir if stunned
            }
            
            TDCharacterDir oldFacing = _facing;
            _facing = value;
            
            posDir turnRecord = new posDir();
            turnRecord.x = this.x;
            turnRecord.y = this.y;
            turnRecord.dir = _facing;
            
            if (oldFacing != TDCharacterDir.None && prev != null) //Not the first direction
            {
                turns.Add(turnRecord);
            }
            
            _lastTurnTime = Time.time;
            
            if (this.isAlive()) //only update facing anim if alive
            {
                //change frame set to represent facing
                if (_facing == TDCharacterDir.Up)
                {
                    _activeBodyFrames = _runUpFrames;
                }
                else if (_facing == TDCharacterDir.Down)
                {
                    _activeBodyFrames = _runDownFrames;
                }
                else if (_facing == TDCharacterDir.Right)
                {
                    _activeBodyFrames = _runRightFrames;
                }
                else //left
                {
                    _activeBodyFrames = _runLeftFrames;
                }
                
                //signal body to do something immediately
                if (_timeTillNextBodyFrame > 0)
                {
                    _timeTillNextBodyFrame = 0;
                    Animate();
                }
            }
        }
    }
    
    public override void HandleAddedToStage()
    {
        base.HandleAddedToStage();
    }
    
    public override void HandleRemovedFromStage()
    {
        base.HandleRemovedFromStage();
    }
    
    private static TweenConfig charFadeInTween = new TweenConfig().setDelay(0).floatProp("alpha", 1);
    /// <summary>
    /// Restores full health and tweens alpha from 0 to 1 over 3 seconds. The static tween config is
    /// shared, so its delay is set right before each use. Until alpha reaches 1 the character
    /// neither attacks nor collides with enemies.
    /// </summary>
    public void FadeIn(float delay = 0)
    {
        _health = maxHealth;
        alpha = 0;
        charFadeInTween.delay = delay;
        Go.to(this, 3.0f, charFadeInTween);
    }
    
    /// <summary>
    /// Only heroes are affected: the attack pickup divides the cooldown by 3 and the boost by 1.25,
    /// e.g. 1.5 becomes 0.5 or 1.2. The pickup wins when both apply.
    /// </summary>
    public float attackCooldown
    {
        get
        {
            if (type == TDCharacterType.Hero && TDGamePage.attackSpeedTime > 0)
            {
                return _attackCooldown/3;
            }
            else if (type == TDCharacterType.Hero && attackBoost)
            {
                return _attackCooldown/1.25f;
            }
            return _attackCooldown;
        }
    }
    
    //Move the character by amount and direction
    public void Move(float amt)
    {
        if (_type == TDCharacterType.Enemy && _moveType == TDMovementType.None)
        {
            return; //dont move stationary enemies
        }
        //if the main hero is stunned, dont move
        if (leader.curAffect == TDAffectType.Stun)
        {
            return;
        }
        
        // Doubles the step on sub-60 fps devices to keep ground speed per second similar.
        if (TDGame.sub60device) {
        	amt *= 2;
        }
        
        //Handle rotational movement
        if (_moveType == TDMovementType.Rotate)
        {
            // Rotating movers stay in place and turn once per attack cooldown; the call that turns
            // does not move.
            if (Time.time > _lastTurnTime + attackCooldown)
            {
                CollisionTurn();
                _lastTurnTime = Time.time;
                return;
            }
        }
        
        //Handle slowing affect
        if (amt > 0 && leader.curAffect == TDAffectType.Slow)
        {
            // Under slow, enemies stop and heroes crawl at 1 pixel per call.
            amt = type == TDCharacterType.Enemy ? 0 : 1; //enemies drop to 0 speed
        }
        
        if (amt > 0)
        {
            //Handle non-grid based movement
            if (_moveType == TDMovementType.Random || _moveType == TDMovementType.Homing)
            {
                // Only a wandering leader picks turns: at least one second after its last turn,
                // with a 1 in 60 chance per call. Random movers pick a perpendicular side at
                // random; homing movers pick the side the player is on. If the map refuses that
                // way, the opposite perpendicular is taken.
                if (Time.time > _lastTurnTime + 1.0d && this == leader)
                {
                    if (UnityEngine.Random.Range(0, 60) == 0)
                    {
                        TDCharacterDir pdir = TDCharacterDir.None;
                        //distribute turn directions to random left and right
                        if (_facing == TDCharacterDir.Down || _facing == TDCharacterDir.Up)
                        {
                            if(_moveType == TDMovementType.Random) {
                                pdir = UnityEngine.Random.Range(0, 2) == 0 ? TDCharacterDir.Left : TDCharacterDir.Right;
                            } else {
                                pdir = _map.playerChar.x < this.x ? TDCharacterDir.Left : TDCharacterDir.Right;
                                }                            
                        }
                        else if (_facing == TDCharacterDir.Right || _facing == TDCharacterDir.Left)
                        {
                        	if(_moveType == TDMovementType.Random) {
                            pdir = UnityEngine.Random.Range(0, 2) == 0 ? TDCharacterDir.Up : TDCharacterDir.Down;
                        	} else {
                        		pdir = _map.playerChar.y > this.y ? TDCharacterDir.Up : TDCharacterDir.Down;
                        	}
                        }
                        
                        bool retval = map.TestMoveCharacter(this, pdir);
                        if (retval)
                        {
                            this.facing = pdir;
                        }
                        else
                        {
                            //move away from facing
                            if (pdir == TDCharacterDir.Up)
                            {
                                this.facing = TDCharacterDir.Down;
                            }
                            else if (pdir == TDCharacterDir.Left)
                            {
                                this.facing = TDCharacterDir.Right;
                            }
                            else if (pdir == TDCharacterDir.Right)
                            {
                                this.facing = TDCharacterDir.Left;
                            }
                            else
                            {
                                this.facing = TDCharacterDir.Up;
                            }  
                        }
                        _lastTurnTime = Time.time;
                    }
                }
            }
        }
        
        float charSpacing = TDMap.kTileSize;
        float xDiff = 0;
        float yDiff = 0;
        
        TDCharacter next = this.next;
        
        //If there is a representative next party member
        if (next != null)
        {
            //Move so that there stays an equal spacing
            xDiff = _facing == TDCharacterDir.Right ? (next.x - this.x) : (this.x - next.x);
            yDiff = _facing == TDCharacterDir.Up ? (next.y - this.y) : (this.y - next.y);
        }
        
        //If dead, move so that there is no spacing
        if (!isAlive())
        {
            // Dead followers close the gap completely so the chain does not leave holes.
            charSpacing = 0;
        }
        
        if (leader.curAffect != TDAffectType.Slow)
        {
            // Avoid collisions,,
            if (next != null && ((next.x == this.x && yDiff > charSpacing + 1)
                                      || (next.y == this.y && xDiff > charSpacing + 1)))
            {
                if (!isAlive())
                {
                    amt = (_facing == TDCharacterDir.Right || _facing == TDCharacterDir.Left) ? xDiff : yDiff;
                }
                //If he is moving at a different speed, balance it out
                else
                {
                    amt += 2;
                }
            }
            else if (next != null && ((next.x == this.x && yDiff < charSpacing - 1)
                                      || (next.y == this.y && xDiff < charSpacing - 1)))
            {
                if (!isAlive())
                {
                    amt = 0;
                }
                else
                {
                    amt = 0;
                }
            }
        }

        //Move the character
        float step = 1f;
        switch (_facing)
        {
            case TDCharacterDir.Down:
                this.y -= amt * step;
                break;
            case TDCharacterDir.Up:
                this.y += amt * step;
                break;
            case TDCharacterDir.Right:
                this.x += amt * step;
                break;
            case TDCharacterDir.Left:
                this.x -= amt * step;
                break;
        }
        
        //Turning
        float movedOver = 0;
        // The follower turns on the first recorded point once it reaches or passes it. E.g. facing
        // Down at y 130 and moving 4 reaches 126; with a Left turn at y 128, it snaps to 128 and
        // faces Left, then Move(2) continues left. The facing setter records the same point for
        // whoever is behind.
        if (next != null && next.turns.Count > 0) {
            posDir turn = next.turns[0];
            
            if (_facing == TDCharacterDir.Down && this.x == turn.x && this.y <= turn.y) {
                movedOver = turn.y - this.y;
                this.y = turn.y;
                facing = turn.dir;
                next.turns.RemoveAt(0);
            } else if (_facing == TDCharacterDir.Up && this.x == turn.x && this.y >= turn.y) {
                movedOver = this.y - turn.y;
                this.y = turn.y;
                facing = turn.dir;
                next.turns.RemoveAt(0);
            } else if (_facing == TDCharacterDir.Right && this.y == turn.y && this.x >= turn.x) {
                movedOver = this.x - turn.x;
                this.x = turn.x;
                facing = turn.dir;
                next.turns.RemoveAt(0);
            } else if (_facing == TDCharacterDir.Left && this.y == turn.y && this.x <= turn.x) {
                movedOver = turn.x - this.x;
                this.x = turn.x;
                facing = turn.dir;
                next.turns.RemoveAt(0);
            }
        }
        // Lower characters draw in front of higher ones.
        this.sortZ = -this.y;
        
        //if we turned, drive forward the remaining distance, with our new direction
        if (movedOver > 0) {
            Move(movedOver);
        }
    }
    
    //Collision rect, the region used to collect loot, receive attacks, etc
    public Rect collisionRect
    {
        // Centres the 16x16 rect on the character's position.
        get
        {
            _collisionRect.x = this.x - 8;
            _collisionRect.y = this.y - 8;
            return _collisionRect;
        }
    }
    
    public float attackDamage
    {
        get
        {
            return _attackDamage;
        }
    }
    
    /// <summary>
    /// Advances the walk cycle at a rate set by the leader's speed, e.g. speed 2 gives 0.1 s per
    /// frame. The remainder is carried over so frame timing does not drift. It also fades the hit
    /// tint and flash, runs the health bar timer and expires status effects.
    /// </summary>
    public void Animate()
    {
        _bodyFrameRate = 1.0f / (leader.speed * 5);
            
        _timeTillNextBodyFrame -= Time.deltaTime;
        if (this.isAlive() && _timeTillNextBodyFrame <= 0)
        {
            //hero's should only animate when they are moving
            if (_type == TDCharacterType.Hero || _moveType != TDMovementType.None)
            {
                _bodyFrameIndex = (_bodyFrameIndex + 1) % _numBodyFrames;
            }
            // Slowed enemies freeze on their current image.
            if (leader.curAffect != TDAffectType.Slow || type != TDCharacterType.Enemy)
            {
                _body.element = _activeBodyFrames[_bodyFrameIndex];
            }
            _timeTillNextBodyFrame = leader.bodyFrameRate + _timeTillNextBodyFrame;
            
            _bodyFrameCount++;
        }
        
        if (_body.color.g < 1)
        {
            _body.color = new Color(1, _body.color.g + 0.075f, _body.color.g + 0.075f);
        }
        
        if (_hitEffect.isVisible)
        {
            if (_hitFramesLeft <= 0)
            {
                _hitEffect.isVisible = false;
            }
            --_hitFramesLeft;
        }
        
        if (isAlive() && _healthBarTimer > 0)
        {
            _healthBarTimer -= Time.deltaTime;
        }
        
        // Heroes under half health keep the bar fully visible.
        if (type == TDCharacterType.Hero && isAlive() && _health < maxHealth/2)
        {
            _healthBarTimer = 1;
        }
        
        _healthBar.alpha = _healthBarTimer;
        _healthBarBg.alpha = _healthBar.alpha;
        
        if (curAffect != TDAffectType.None)
        {
            affectTimeLeft -= Time.deltaTime;
            if (affectTimeLeft <= 0)
            {
                affectTimeLeft = 0;
                curAffect = TDAffectType.None;
                SetAffectSprite(null);
            }
        }
    }
    
    /// <summary>
    /// Turns a quarter: an even x + y picks clockwise, anything else counter-clockwise. E.g. facing
    /// Up at (3, 5) gives 8 and turns Right; a fractional sum such as 8.5 turns Left.
    /// </summary>
    public void CollisionTurn()
    {
        if (facing == TDCharacterDir.Up)
        {
            facing = ((x + y) % 2) == 0 ? TDCharacterDir.Right : TDCharacterDir.Left;
        }
        else if (facing == TDCharacterDir.Right)
        {
            facing = ((x + y) % 2) == 0 ? TDCharacterDir.Down : TDCharacterDir.Up;
        }
        else if (facing == TDCharacterDir.Down)
        {
            facing = ((x + y) % 2) == 0 ? TDCharacterDir.Left : TDCharacterDir.Right;
        }
        else
        {
            facing = ((x + y) % 2) == 0 ? TDCharacterDir.Up : TDCharacterDir.Down;
        }
    }
    
    //Convenience static method for converting string dirs to enum
    public static TDCharacterDir StringToDir(string dir)
    {
        if (dir.ToLower().Equals("up"))
        {
            return TDCharacterDir.Up;
        }
        if (dir.ToLower().Equals("right"))
        {
            return TDCharacterDir.Right;
        }
        if (dir.ToLower().Equals("left"))
        {
            return TDCharacterDir.Left;
        }
        if (dir.ToLower().Equals("down"))
        {
            return TDCharacterDir.Down;
        }
        return TDCharacterDir.None;
    }
    
    /// <summary>
    /// Case-insensitive; unknown movement strings give None, which leaves enemies stationary in
    /// Move.
    /// </summary>
    public static TDMovementType StringToMoveType(string type)
    {
        if (type.ToLower().Equals("random"))
        {
            return TDMovementType.Random;
        }
        if (type.ToLower().Equals("rotate"))
        {
            return TDMovementType.Rotate;
        }
        if (type.ToLower().Equals("homing"))
        {
            return TDMovementType.Homing;
        }
        return TDMovementType.None;
    }
    
    /// <summary>
    /// Case-insensitive; unknown attack strings give None.
    /// </summary>
    public static TDAttackType StringToAttackType(string type)
    {
        if (type.ToLower().Equals("melee"))
        {
            return TDAttackType.Melee;
        }
        if (type.ToLower().Equals("projectile"))
        {
            return TDAttackType.Projectile;
        }
        if (type.ToLower().Equals("healing"))
        {
            return TDAttackType.Healing;
        }
        if (type.ToLower().Equals("aoe"))
        {
            return TDAttackType.AOE;
        }
        return TDAttackType.None;
    }
    
    /// <summary>
    /// Only stun and slow are recognised; anything else gives None.
    /// </summary>
    public static TDAffectType StringToAffectType(string type)
    {
        if (type.ToLower().Equals("stun"))
        {
            return TDAffectType.Stun;
        }
        if (type.ToLower().Equals("slow"))
        {
            return TDAffectType.Slow;
        }
        return TDAffectType.None;
    }
    
    /// <summary>
    /// Case-insensitive; unknown bullet strings give None rather than Normal.
    /// </summary>
    public static TDBulletType StringToBulletType(string type)
    {
        if (type.ToLower().Equals("normal"))
        {
            return TDBulletType.Normal;
        }
        if (type.ToLower().Equals("explosive"))
        {
            return TDBulletType.Explosive;
        }
        if (type.ToLower().Equals("aoe"))
        {
            return TDBulletType.Aoe;
        }
        if (type.ToLower().Equals("lifesteal"))
        {
            return TDBulletType.LifeSteal;
        }
        if (type.ToLower().Equals("slowing"))
        {
            return TDBulletType.Slowing;
        }
        return TDBulletType.None;
    }
}
