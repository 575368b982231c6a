/*
 * Implements a sprite button that takes single touches. When pressed it shows a down image, or a
 * grey tint if there is none, plays a sound, and raises press, release or release-outside events.
 * It registers for touches only while it is on stage. A touch must begin inside the sprite, but
 * moves and releases are judged against the sprite rectangle grown by expansionAmount.
 */
using System;
using UnityEngine;


public class TDButton : FContainer, FSingleTouchableInterface {
	public event System.Action<TDButton> SignalPress;
	public event System.Action<TDButton> SignalRelease;
	public event System.Action<TDButton> SignalReleaseOutside;
	

	
	protected FAtlasElement _upElement;
	protected FAtlasElement _downElement;
	
	protected FSprite _bg;
	
	
	protected string _soundName;
	
	protected FLabel _label;
	protected FSprite _badge;
	
	/// <summary>
	/// This tint is used only when no down element was given.
	/// </summary>
	protected Color _downColor = new Color(0.5f, 0.5f, 0.5f);
	protected Color _upColor = new Color(1f, 1f, 1f);
	
	private float _anchorX = 0.5f;
	private float _anchorY = 0.5f;
	
	/// <summary>
	/// Extra margin added around the sprite when tracking a touch after it has begun.
	/// </summary>
	public float expansionAmount = 10f;
	
	
	public TDButton(string upElementName, string downElementName, string soundName) { 
		_upElement = Futile.atlasManager.GetElementWithName(upElementName);
		
		_downElement = null;
		if (downElementName != null)
		{
			_downElement = Futile.atlasManager.GetElementWithName(downElementName);
		}
		
		_bg = new FSprite(_upElement.name);
		_bg.anchorX = _anchorX;
		_bg.anchorY = _anchorY;
		
		_bg.color = _upColor;
		AddChild(_bg);
		_soundName = soundName;
	}
	
	public TDButton(string upImage, string downImage) : this(upImage, downImage,"ClickSound") { }
	
	public TDButton(string upImage) : this(upImage, null, "ClickSound") { }
	
	public FSprite sprite {
		get {
			return _bg;
		}
	}
	
	public float anchorX {
		get {
			return _anchorX;
		}
		set {
			_anchorX = value;
			_bg.anchorX = _anchorX;
			if(_label != null)
			{
				// Keeps the label centred on the sprite whatever the anchor; for anchorX 0 and
				// width 100, the label x is 50.
				_label.x = (-_anchorX * _bg.width ) +  _bg.width/2f;
			}
		}
	}
	
	public float anchorY {
		get {
			return _anchorY;
		}
		set {
			_anchorY = value;
			_bg.anchorY = _anchorY;
			if(_label != null)
			{
				_label.y = (-_anchorY * _bg.height ) +  _bg.height/2f;
			}
		}
	}
	
	public float width {
		get {
			return _bg.width;
		}
	}
	
	public float height {
		get {
			return _bg.height;
		}
	}
	
	public void AddLabel(string fontName, string text, Color color)
	{
		if(_label != null)
		{
			RemoveChild(_label);
		}
		
		_label = new FLabel(fontName, text);
		AddChild(_label);
		
		_label.color = color;
		
		_label.anchorX = _label.anchorY = 0.5f;
		
		_label.x = (-_anchorX * _bg.width ) +  _bg.width/2f;
		_label.y = (-_anchorY * _bg.height ) +  _bg.height/2f;
	}
	
		/// <summary>
		/// Replaces any existing badge and places it at the sprite's half width and half height
		/// plus the offsets; note that the y offset comes first.
		/// </summary>
		public void AddBadge(string imgName, float _y = 0, float _x = 0)
		{
				if(_badge != null)
				{
					RemoveChild(_badge);
				}
				_badge = new FSprite(imgName);
				AddChild(_badge);
				
				_badge.x = sprite.width/2f + _x;
				_badge.y = sprite.height/2f + _y;
		}
	
	public FLabel label {
		get {
			return _label;
		}
	}
	
	public FSprite badge {
		get {
			return _badge;
		}
	}
	
	//needed because a container can't receive touches
	override public void HandleAddedToStage() {
		base.HandleAddedToStage();
		Futile.touchManager.AddSingleTouchTarget(this);
	}
	
	/// <summary>
	/// Unregistering here stops a removed button from still receiving touches.
	/// </summary>
	override public void HandleRemovedFromStage() {
		base.HandleRemovedFromStage();
		Futile.touchManager.RemoveSingleTouchTarget(this);
	}
	
	/// <summary>
	/// Returning true claims the touch, so the moved, ended and canceled calls follow only for
	/// touches that began inside the unexpanded sprite.
	/// </summary>
	public bool HandleSingleTouchBegan(FTouch touch) {
		if(!isVisible)
			return false;
		
		Vector2 localPosition = _bg.GlobalToLocal(touch.position);
		
		if (_bg.textureRect.Contains(localPosition))
		{
			if(_downElement != null)
			{
				_bg.element = _downElement;
			}
			else
			{
				_bg.color = _downColor;
			}
			
			if(_soundName != null)
			{
				NBSoundManager.PlaySound(_soundName);
			}
			
			if (SignalPress != null) {
				SignalPress(this);
			}
			
			return true;
		}
		
		return false;

	}
	
	public void HandleSingleTouchMoved(FTouch touch) {
		if(!isVisible)
			return;
		Vector2 localPosition = _bg.GlobalToLocal(touch.position);
		
		if (_bg.textureRect.CloneWithExpansion(expansionAmount).Contains(localPosition))
		{
			if(_downElement != null)
			{
				_bg.element = _downElement;
			}
			else
			{
				_bg.color = _downColor;
			}
		}
		else
		{
			if(_downElement != null)
			{
				_bg.element = _upElement;
			}
			else
			{
				_bg.color = _upColor;
			}
		}
		
	}
	
	
	
	
	
	/// <summary>
	/// Restores the up look before deciding which release event to raise.
	/// </summary>
	public void HandleSingleTouchEnded(FTouch touch) {
		if(!isVisible)
			return;
		
		if(_downElement != null)
		{
			_bg.element = _upElement;
		}
		else
		{
			_bg.color = _upColor;
		}
		
		Vector2 localPosition = _bg.GlobalToLocal(touch.position);
		
		if (_bg.textureRect.CloneWithExpansion(expansionAmount).Contains(localPosition))
		{
			if (SignalRelease != null) {
				SignalRelease(this);
			}
		}
		else
		{
			if (SignalReleaseOutside != null) {
				SignalReleaseOutside(this);
			}
		}
		
	}
	
	/// <summary>
	/// A canceled touch always counts as released outside.
	/// </summary>
	public void HandleSingleTouchCanceled(FTouch touch) {
		if(!isVisible)
			return;
		
		if(_downElement != null)
		{
			_bg.element = _upElement;
		}
		else
		{
			_bg.color = _upColor;
		}
		
		if (SignalReleaseOutside != null) {
			SignalReleaseOutside(this);
		}
	}

}
