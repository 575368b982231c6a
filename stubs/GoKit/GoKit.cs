// Stand-in for GoKit tweens: tweens interpolate named float properties over scaled time, chains
// loop and ping-pong, onComplete fires, and Go lists the running tweens of a target.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

public enum LoopType { RestartFromBeginning, PingPong }

public enum EaseType { Linear, BackOut }

public class TweenConfig
{
    internal List<Tuple<string, float, bool>> props = new List<Tuple<string, float, bool>>();
    public float delay;
    internal EaseType easeType = EaseType.Linear;
    internal Action<AbstractGoTween> onCompleteHandler;

    public TweenConfig floatProp(string propertyName, float endValue, bool isRelative = false)
    {
        props.Add(Tuple.Create(propertyName, endValue, isRelative));
        return this;
    }

    public TweenConfig setDelay(float seconds)
    {
        delay = seconds;
        return this;
    }

    public TweenConfig setEaseType(EaseType type)
    {
        easeType = type;
        return this;
    }

    public TweenConfig onComplete(Action<AbstractGoTween> handler)
    {
        onCompleteHandler = handler;
        return this;
    }
}

public abstract class AbstractGoTween
{
    protected float _elapsed;
    protected bool _playing;
    internal bool isComplete;
    protected Action<AbstractGoTween> _onComplete;

    public abstract float totalDuration { get; }

    /// <summary>Sets the properties for a time in [0, totalDuration].</summary>
    internal abstract void Apply(float time);

    internal virtual bool Advance(float dt)
    {
        if (!_playing) return true;
        _elapsed += dt;
        if (_elapsed >= totalDuration)
        {
            Apply(totalDuration);
            isComplete = true;
            if (_onComplete != null) _onComplete(this);
            return false;
        }
        Apply(_elapsed);
        return true;
    }

    public void play()
    {
        _playing = true;
        Go.addTween(this);
    }

    public void pause() { _playing = false; }

    public void restart()
    {
        _elapsed = 0;
        isComplete = false;
        Apply(0);
        play();
    }

    public void complete()
    {
        Go.removeTween(this);
        Apply(totalDuration);
        isComplete = true;
        _playing = false;
    }
}

public class Tween : AbstractGoTween
{
    public object target;
    float _duration, _delay;
    EaseType _ease;
    List<Tuple<PropertyInfo, float, bool>> _props = new List<Tuple<PropertyInfo, float, bool>>();
    float[] _start;

    public Tween(object target, float duration, TweenConfig config)
    {
        this.target = target;
        _duration = duration;
        _delay = config.delay;
        _ease = config.easeType;
        _onComplete = config.onCompleteHandler;
        foreach (var p in config.props)
        {
            PropertyInfo info = target.GetType().GetProperty(p.Item1, BindingFlags.Public | BindingFlags.Instance);
            FieldInfo field = info == null ? target.GetType().GetField(p.Item1) : null;
            if (info == null && field == null) throw new ArgumentException("No float property " + p.Item1 + " on " + target.GetType().Name);
            _props.Add(Tuple.Create(info, p.Item2, p.Item3));
            if (field != null) _fields[_props.Count - 1] = field;
        }
    }

    Dictionary<int, FieldInfo> _fields = new Dictionary<int, FieldInfo>();

    float Get(int i) { return _fields.ContainsKey(i) ? (float)_fields[i].GetValue(target) : (float)_props[i].Item1.GetValue(target); }

    void Set(int i, float v)
    {
        if (_fields.ContainsKey(i)) _fields[i].SetValue(target, v);
        else _props[i].Item1.SetValue(target, v);
    }

    public override float totalDuration { get { return _delay + _duration; } }

    /// <summary>
    /// Only linear and back-out easing exist in this stub, where GoKit offers many more ease types.
    /// </summary>
    static float Ease(EaseType type, float t)
    {
        if (type == EaseType.BackOut)
        {
            const float s = 1.70158f;
            t -= 1;
            return t * t * ((s + 1) * t + s) + 1;
        }
        return t;
    }

    internal override void Apply(float time)
    {
        if (time < _delay) return;
        if (_start == null) _start = _props.Select((p, i) => Get(i)).ToArray();
        float k = Ease(_ease, _duration <= 0 ? 1 : Math.Min(1, (time - _delay) / _duration));
        for (int i = 0; i < _props.Count; i++)
        {
            float end = _props[i].Item3 ? _start[i] + _props[i].Item2 : _props[i].Item2;
            Set(i, _start[i] + (end - _start[i]) * k);
        }
    }
}

public class TweenChain : AbstractGoTween
{
    List<Tween> _tweens = new List<Tween>();
    int _iterations = 1;
    LoopType _loopType;

    public TweenChain setIterations(int iterations, LoopType loopType = LoopType.RestartFromBeginning)
    {
        _iterations = iterations;
        _loopType = loopType;
        return this;
    }

    public TweenChain append(Tween tween)
    {
        _tweens.Add(tween);
        return this;
    }

    internal IEnumerable<Tween> tweens { get { return _tweens; } }

    float iterationDuration { get { return _tweens.Sum(t => t.totalDuration); } }

    public override float totalDuration { get { return _iterations < 0 ? float.MaxValue : iterationDuration * _iterations; } }

    internal override void Apply(float time)
    {
        float d = iterationDuration;
        if (d <= 0) return;
        int iteration = time >= totalDuration ? _iterations - 1 : (int)(time / d);
        float local = time >= totalDuration ? d : time - iteration * d;
        if (_loopType == LoopType.PingPong && iteration % 2 == 1) local = d - local;
        float offset = 0;
        foreach (Tween t in _tweens)
        {
            if (local < offset) break;
            t.Apply(Math.Min(local - offset, t.totalDuration));
            offset += t.totalDuration;
        }
    }
}

public static class Go
{
    static List<AbstractGoTween> _tweens = new List<AbstractGoTween>();

    public static Tween to(object target, float duration, TweenConfig config)
    {
        Tween t = new Tween(target, duration, config);
        t.play();
        return t;
    }

    public static void addTween(AbstractGoTween tween)
    {
        if (!_tweens.Contains(tween)) _tweens.Add(tween);
    }

    public static bool removeTween(AbstractGoTween tween)
    {
        return _tweens.Remove(tween);
    }

    public static List<Tween> tweensWithTarget(object target)
    {
        return _tweens.SelectMany(t => t is TweenChain c ? c.tweens : new[] { (Tween)t })
            .Where(t => t.target == target).ToList();
    }

    /// <summary>
    /// Tweens move only when this is called, each by the given dt, whereas GoKit advances its
    /// running tweens itself every frame.
    /// </summary>
    internal static void Update(float dt)
    {
        foreach (AbstractGoTween t in _tweens.ToList())
        {
            if (_tweens.Contains(t) && !t.Advance(dt)) _tweens.Remove(t);
        }
    }

    internal static void Reset()
    {
        _tweens.Clear();
    }
}
