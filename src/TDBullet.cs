/*
 * Moves a projectile each frame from its owner toward a target character and decides what it hits.
 * Normal bullets fly in a straight line and damage any opposing character they overlap. Explosive
 * and Aoe bullets head for the target's position as it was when aimed, explode on arrival, and
 * then damage every opposing character inside the owner's bulletRadius. A caller creates the
 * bullet or re-aims it with setTarget, calls Update each frame, and then asks TestEnemyHit or
 * TestWallHit for collisions. All bullets share one static list of hit characters.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class TDBullet : TDAnim
{	
	public TDCharacter _owner;
	public TDCharacter _target;
	float _vx;
	float _vy;
	
	float _targetX;
	float _targetY;
	float _travelledX;
	
	public TDBulletType type = TDBulletType.Normal;
	
	float _speed;
	public bool removeFlag;
	bool exploded;
	TDAnim explosion;
	/// <summary>
	/// Created only for Explosive and Aoe bullets; it is kept after it finishes so a re-aimed
	/// bullet can play it again.
	/// </summary>
	TweenConfig explosionTween;
	
	public TDBullet(string elementPrefix, TDCharacter owner, TDCharacter target) : base(elementPrefix)
	{
		_owner = owner;
		type = _owner.bulletType;
		_target = target;
		_speed = owner.bulletSpeed;
		if (TDGame.sub60device)
		{
			_speed *= 2;
		}
		x = _owner.x;
		y = _owner.y;
		
		if(type == TDBulletType.Explosive || type == TDBulletType.Explosive ||  type == TDBulletType.Aoe) {
			string bulletFx = _owner.type == TDCharacterType.Hero? "hero":"enemy";
			bulletFx += _owner.typeId + "_e";
			explosion = new TDAnim(bulletFx);
			explosion.removeOnCompletion = false;
			
			explosionTween = new TweenConfig().setDelay(0).floatProp("alpha", 0 ).floatProp("scale", 1.25f);
		}
		
		if(_target != null) {
			if (type == TDBulletType.Explosive || type == TDBulletType.Aoe)
			{
				_targetX = _target.x;
				_targetY = _target.y;
			}
		}
		
		loop = true;
		// Direction is scaled by dx+dy rather than the true distance, so |_vx|+|_vy| is 1; for
		// dx=30 and dy=10 this gives 0.75 and 0.25, each with a sign pointing toward the target.
		if(_target != null && type != 0) {
			
			float dx = Mathf.Abs(target.x - x);
			float dy = Mathf.Abs(target.y - y);
			_vx = (dx / (dx + dy)) * ((owner.x < target.x) ? 1 : -1);
			_vy = (dy / (dx + dy)) * ((owner.y < target.y) ? 1 : -1);
			
			// Bullets that do not spin are turned once to face the target; spinning bullets
			// instead gain bulletRotation every Update.
			if(_owner.bulletRotation == 0 && type != TDBulletType.Explosive)
			{
				rotation = 180 + Mathf.Atan2(y - target.y, target.x - x) * 180 / (float)(Math.PI);
			}
		}
		
	}
	
	/// <summary>
	/// Shared by every bullet and cleared only when a call finds its first hit, so its contents are
	/// valid only until the next TestEnemyHit call.
	/// </summary>
	static List<TDCharacter> _hitList = new List<TDCharacter>();
	
	/// <summary>
	/// Reuses this bullet from the owner's current position; target must not be null, and the
	/// exploded and remove flags are cleared.
	/// </summary>
	public void setTarget(TDCharacter target) {
		x = _owner.x;
		y = _owner.y;
		_target = target;
		if (type == TDBulletType.Explosive || type == TDBulletType.Aoe)
		{
			_targetX = _target.x;
			_targetY = _target.y;
		}
		exploded = false;
		
		removeFlag = false;
		if(type != 0) {
			
			float dx = Mathf.Abs(target.x - x);
			float dy = Mathf.Abs(target.y - y);
			_vx = (dx / (dx + dy)) * ((_owner.x < target.x) ? 1 : -1);
			_vy = (dy / (dx + dy)) * ((_owner.y < target.y) ? 1 : -1);
			
			if(_owner.bulletRotation == 0  && type != TDBulletType.Explosive) {
				rotation = 180 + Mathf.Atan2(y - target.y, target.x - x) * 180 / (float)(Math.PI);
			}
		}
	}
	
	/// <summary>
	/// Uses a 1x1 square centred on the bullet, and only boxes named "Wall" count.
	/// </summary>
	public bool TestWallHit(List<collisionBox> collisionList)
	{
		Rect myRect = new Rect(x -0.5f, y-0.5f, 1, 1);
		for(int i=0; i<collisionList.Count; i++)
		{
			collisionBox box = collisionList[i];
			if(box.box.CheckIntersect(myRect) && box.name.Equals("Wall"))
			{
				return true;
			}
		}		
		return false;
	}
	
	/// <summary>
	/// Normal bullets test a 16x16 square, Explosive and Aoe bullets hit nothing until they have
	/// exploded. Every overlapping live opponent gets AttackedBy with the total number hit, and the
	/// last one is returned.
	/// </summary>
	public TDCharacter TestEnemyHit(List<TDCharacter> heroes, List<TDCharacter> baddies) {
		Rect myRect = new Rect(x - 8, y - 8,  16, 16);
		TDCharacter onHit = null;
		
		if (type == TDBulletType.Explosive || type == TDBulletType.Aoe)
		{
			if (!exploded)
				return onHit;
		}
		
		if (type == TDBulletType.Explosive || type == TDBulletType.Aoe)
		{
			if (exploded)
			{
				myRect.xMin = x - _owner.bulletRadius;
				myRect.yMin = y - _owner.bulletRadius;
				float radius = 2*_owner.bulletRadius;
				myRect.height = radius;
				myRect.width = radius;
				// An exploded bullet that overlaps no one still returns its owner instead of null.
				onHit = _owner;
			}
		}
		
		List<TDCharacter> list = _owner.type == TDCharacterType.Hero? baddies: heroes;
		List<TDCharacter> colChars = null;
		for (int j=0; j<list.Count; j++)
		{
			TDCharacter bb = list[j];
			if (!bb.isAlive())
				continue;
			Rect bRect = bb.collisionRect;

			if (myRect.CheckIntersect(bRect))
			{
				if(colChars == null)
				{
					_hitList.Clear();
					colChars = _hitList;
				}
				colChars.Add(bb);
			}
		}
		if(colChars != null)
		{
			int len = colChars.Count;
			for(int k=0; k<len; k++)
			{
				TDCharacter target = colChars[k];
				target.AttackedBy(_owner, len);
				onHit = target;
			}
		}
		return onHit;
	}
	
	/// <summary>
	/// While enemySlowTime is positive, enemy bullets move at a quarter speed, for example 8
	/// becomes 2.
	/// </summary>
	public float speed {
		get{
			
			if (_owner.type == TDCharacterType.Enemy && TDGamePage.enemySlowTime>0)
				return _speed / 4f;
			else
				return _speed;
		}
		
	}
	
	public void Update()
	{
		if(type == TDBulletType.Explosive || type == TDBulletType.Aoe) {
			if(!exploded) {
				float dsx = System.Math.Abs(_targetX - x);
				float dsy = System.Math.Abs(_targetY - y);
					
				// Arrival is checked against the unslowed _speed on each axis, so the bullet
				// explodes once it is within one full step of the aimed point.
				if(dsx <= _speed && dsy <= _speed) {
					exploded = true;
					string bulletFx = _owner.type == TDCharacterType.Hero? "hero":"enemy";
					bulletFx += _owner.typeId +"_e";
					
					// Aoe blasts restart from a quarter scale at full alpha and tween to alpha 0
					// and scale 1.25 over 0.25 seconds.
					if(type == TDBulletType.Aoe) {
						explosion.Stop();
						explosion.Reset();
						explosion._frameRate = 0.25f;
						explosion.anchorX = 0.5f;
						explosion.anchorY = 0.5f;
						explosion.x = x;
						explosion.y = y;
						explosion.scale = 0.25f;
						explosion.alpha = 1;
						
						Go.to(this.explosion, 0.25f, explosionTween);
						explosion.isVisible = true;
						_owner.map.floorLayer.fxTopCont.AddChild(this.explosion);
						
						explosion.Play();
						explosion.removeOnCompletion = true;
					} else {
						explosion.Stop();
						explosion.x = x;
						explosion.y = y;
						_owner.map.floorLayer.fxTopCont.AddChild(this.explosion);
						explosion.Play();
						explosion.removeOnCompletion = true;
					}
					
					// The same name is used for the explosion animation and its sound.
					NBSoundManager.PlaySound(bulletFx);
					
				}
			
				// The bullet still moves on the frame it explodes, then stops for good.
				float xMovement = _vx * speed;
				_travelledX += System.Math.Abs(xMovement);
				
				x += xMovement;
				y += _vy * speed;
				
				_rotation +=  _owner.bulletRotation;
			}
		} else {
			x += _vx * speed;
			y += _vy * speed;
			 _rotation += _owner.bulletRotation;
		}
		
	}
}
