using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A sprite that plays the elements prefix1, prefix2, ... one frame every _frameRate seconds while
/// it is on stage. A run that does not loop stops and hides on its last frame, and leaves its
/// container when removeOnCompletion is set.
/// </summary>
public class TDAnim : FSprite
{
	public float _frameRate;
	public bool loop = false;
	public bool removeOnCompletion = true;
	FAtlasElement[] _frames;
	int _frameIndex;
	float _timeLeft;
	bool _playing = true;

	public TDAnim(string prefix) : this(prefix, 0.1f)
	{
	}

	public TDAnim(string prefix, float frameRate) : base(prefix + "1")
	{
		_frameRate = frameRate;
		List<FAtlasElement> frames = new List<FAtlasElement>();
		try
		{
			while (true)
			{
				frames.Add(Futile.atlasManager.GetElementWithName(prefix + (frames.Count + 1)));
			}
		}
		catch (FutileException)
		{
			//no more frames
		}
		_frames = frames.ToArray();
		Reset();
	}

	public void Reset()
	{
		_frameIndex = 0;
		_timeLeft = _frameRate;
		element = _frames[0];
	}

	/// <summary>Shows the animation and plays it, from the first frame if it was stopped.</summary>
	public void Play()
	{
		if (!_playing)
		{
			Reset();
		}
		_playing = true;
		isVisible = true;
	}

	public void Stop()
	{
		_playing = false;
	}

	override public void HandleAddedToStage()
	{
		base.HandleAddedToStage();
		Futile.instance.SignalUpdate += HandleUpdate;
	}

	override public void HandleRemovedFromStage()
	{
		Futile.instance.SignalUpdate -= HandleUpdate;
		base.HandleRemovedFromStage();
	}

	void HandleUpdate()
	{
		if (!_playing) return;
		_timeLeft -= Time.deltaTime;
		while (_playing && _timeLeft <= 0)
		{
			_timeLeft += _frameRate;
			if (_frameIndex + 1 < _frames.Length)
			{
				_frameIndex++;
			}
			else if (loop)
			{
				_frameIndex = 0;
			}
			else
			{
				_playing = false;
				isVisible = false;
				if (removeOnCompletion)
				{
					RemoveFromContainer();
				}
				return;
			}
			element = _frames[_frameIndex];
		}
	}
}
