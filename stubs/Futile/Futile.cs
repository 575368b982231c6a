// Stand-in for the Futile 2D framework: a real scene graph (positions, scale, rotation, alpha,
// visibility, child order, stages, sortZ, Follow), atlas elements read from the atlas list in
// Resources (a missing name throws), labels measured with fixed glyph metrics, and touches dispatched
// to the topmost target first. Nothing is drawn.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;

public class FutileException : Exception
{
    public FutileException(string message) : base(message) { }
}

public class FutileParams
{
    public bool supportsLandscapeLeft, supportsLandscapeRight, supportsPortrait, supportsPortraitUpsideDown;

    public FutileParams(bool landscapeLeft, bool landscapeRight, bool portrait, bool portraitUpsideDown)
    {
        supportsLandscapeLeft = landscapeLeft;
        supportsLandscapeRight = landscapeRight;
        supportsPortrait = portrait;
        supportsPortraitUpsideDown = portraitUpsideDown;
    }
}

public class Futile : MonoBehaviour
{
    public static Futile instance;
    public static FAtlasManager atlasManager;
    public static FStage stage;
    public static FScreen screen;
    public static FTouchManager touchManager;
    public static List<FStage> stages = new List<FStage>();

    public event Action SignalUpdate;
    public Camera camera = new Camera();

    void Awake()
    {
        instance = this;
        atlasManager = new FAtlasManager();
        touchManager = new FTouchManager();
        stages = new List<FStage>();
    }

    public void Init(FutileParams futileParams)
    {
        screen = new FScreen(futileParams);
        stage = new FStage("Futile.stage");
        AddStage(stage);
    }

    /// <summary>Adds a stage on top; a stage already shown moves to the top.</summary>
    public static void AddStage(FStage stageToAdd)
    {
        if (stages.Remove(stageToAdd))
        {
            stages.Add(stageToAdd);
            return;
        }
        AddStageAtIndex(stageToAdd, stages.Count);
    }

    public static void AddStageAtIndex(FStage stageToAdd, int index)
    {
        stages.Insert(Math.Min(index, stages.Count), stageToAdd);
        stageToAdd.HandleAddedToStage();
    }

    public static void RemoveStage(FStage stageToRemove)
    {
        if (stages.Remove(stageToRemove)) stageToRemove.HandleRemovedFromStage();
    }

    void Update()
    {
        touchManager.Update();
        if (SignalUpdate != null) SignalUpdate();
        foreach (FStage s in stages.ToList()) s.UpdateFollow();
    }
}

public class FScreen
{
    public float width, height;
    public ScreenOrientation currentOrientation;
    /// <summary>
    /// Neither event is ever raised in this stub, unlike Futile, which signals when the screen's
    /// size or orientation changes.
    /// </summary>
    public event Action SignalOrientationChange;
    public event Action<bool> SignalResize;

    public FScreen(FutileParams futileParams)
    {
        // The size comes from TD_SCREEN or 568x320 in this stub; Futile takes it from the device
        // screen and its resolution settings.
        string[] size = (Environment.GetEnvironmentVariable("TD_SCREEN") ?? "568x320").Split('x');
        width = float.Parse(size[0], CultureInfo.InvariantCulture);
        height = float.Parse(size[1], CultureInfo.InvariantCulture);
        currentOrientation = width >= height ? ScreenOrientation.LandscapeLeft : ScreenOrientation.Portrait;
    }

    public float halfWidth { get { return width / 2; } }
    public float halfHeight { get { return height / 2; } }
    public float pixelWidth { get { return width; } }
    public float pixelHeight { get { return height; } }
}

public class FShader
{
    public string name;
    FShader(string name) { this.name = name; }
    public static readonly FShader Basic = new FShader("Basic");
    public static readonly FShader Additive = new FShader("Additive");
}

public class FAtlasElement
{
    public string name;
    public Vector2 sourceSize;
}

/// <summary>Elements come from an atlas list: one "name width height" line each, no pictures.
/// Lines naming a single image ("Atlases/...") become elements when that image is loaded.</summary>
public class FAtlasManager
{
    Dictionary<string, FAtlasElement> _elements = new Dictionary<string, FAtlasElement>();
    Dictionary<string, FAtlasElement> _images = new Dictionary<string, FAtlasElement>();
    HashSet<string> _fonts = new HashSet<string>();

    public void LoadAtlas(string atlasPath)
    {
        TextAsset list = Resources.Load(atlasPath) as TextAsset;
        if (list == null) throw new FutileException("Couldn't find atlas " + atlasPath);
        foreach (string line in list.text.Split('\n'))
        {
            string[] f = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (f.Length < 3 || f[0].StartsWith("#")) continue;
            FAtlasElement e = new FAtlasElement { name = f[0], sourceSize = new Vector2(float.Parse(f[1]), float.Parse(f[2])) };
            (f[0].StartsWith("Atlases/") ? _images : _elements)[f[0]] = e;
        }
    }

    public void LoadImage(string imagePath)
    {
        if (!_images.TryGetValue(imagePath, out FAtlasElement e)) throw new FutileException("Couldn't find image " + imagePath);
        _elements[imagePath] = e;
    }

    public void UnloadImage(string imagePath)
    {
        _elements.Remove(imagePath);
    }

    public void LoadFont(string name, string elementName, string configPath, float offsetX, float offsetY)
    {
        // Only the font name is recorded in this stub; Futile also reads the font's config and
        // builds its glyphs.
        _fonts.Add(name);
    }

    public FAtlasElement GetElementWithName(string elementName)
    {
        if (_elements.TryGetValue(elementName, out FAtlasElement e)) return e;
        throw new FutileException("Couldn't find element named '" + elementName + "'");
    }
}

public class FNode
{
    protected float _x, _y, _scaleX = 1, _scaleY = 1, _rotation, _alpha = 1;
    protected bool _isVisible = true;
    protected bool _isOnStage;
    protected FContainer _container;
    protected FStage _stage;
    public float sortZ;
    public object data;

    public float x { get { return _x; } set { _x = value; } }
    public float y { get { return _y; } set { _y = value; } }
    public float scaleX { get { return _scaleX; } set { _scaleX = value; } }
    public float scaleY { get { return _scaleY; } set { _scaleY = value; } }
    public float scale { get { return _scaleX; } set { _scaleX = _scaleY = value; } }
    public float rotation { get { return _rotation; } set { _rotation = value; } }
    public float alpha { get { return _alpha; } set { _alpha = Math.Max(0, Math.Min(1, value)); } }
    public bool isVisible { get { return _isVisible; } set { _isVisible = value; } }
    public FContainer container { get { return _container; } }
    public FStage stage { get { return _stage; } set { _stage = value; } }

    public void SetPosition(float newX, float newY) { _x = newX; _y = newY; }
    public void SetPosition(Vector2 p) { _x = p.x; _y = p.y; }

    public virtual void HandleAddedToStage() { _isOnStage = true; }
    public virtual void HandleRemovedFromStage() { _isOnStage = false; }

    internal void HandleAddedToContainer(FContainer c)
    {
        if (_container != null && _container != c) _container.RemoveChild(this);
        _container = c;
    }

    internal void HandleRemovedFromContainer() { _container = null; }

    public void RemoveFromContainer()
    {
        if (_container != null) _container.RemoveChild(this);
    }

    public void MoveToTop()
    {
        if (_container != null) _container.AddChild(this);
    }

    /// <summary>From this node's space to its parent's (Futile rotates clockwise, in degrees).</summary>
    Vector2 ToParent(Vector2 p)
    {
        double r = -_rotation * Math.PI / 180;
        float sx = p.x * _scaleX, sy = p.y * _scaleY;
        return new Vector2((float)(sx * Math.Cos(r) - sy * Math.Sin(r)) + _x, (float)(sx * Math.Sin(r) + sy * Math.Cos(r)) + _y);
    }

    Vector2 FromParent(Vector2 p)
    {
        double r = _rotation * Math.PI / 180;
        float dx = p.x - _x, dy = p.y - _y;
        return new Vector2((float)(dx * Math.Cos(r) - dy * Math.Sin(r)) / _scaleX, (float)(dx * Math.Sin(r) + dy * Math.Cos(r)) / _scaleY);
    }

    public Vector2 LocalToGlobal(Vector2 p)
    {
        for (FNode n = this; n != null; n = n._container) p = n.ToParent(p);
        return p;
    }

    public Vector2 GlobalToLocal(Vector2 p)
    {
        List<FNode> chain = new List<FNode>();
        for (FNode n = this; n != null; n = n._container) chain.Insert(0, n);
        foreach (FNode n in chain) p = n.FromParent(p);
        return p;
    }
}

public class FContainer : FNode
{
    protected List<FNode> _childNodes = new List<FNode>();
    public bool shouldSortByZ;

    public void AddChild(FNode node)
    {
        int index = _childNodes.IndexOf(node);
        if (index >= 0)
        {
            _childNodes.RemoveAt(index);
            _childNodes.Add(node);
            return;
        }
        node.HandleAddedToContainer(this);
        _childNodes.Add(node);
        if (_isOnStage)
        {
            node.stage = _stage;
            node.HandleAddedToStage();
        }
    }

    public void RemoveChild(FNode node)
    {
        if (!_childNodes.Contains(node)) return;
        if (_isOnStage) node.HandleRemovedFromStage();
        _childNodes.Remove(node);
        node.HandleRemovedFromContainer();
    }

    public int GetChildCount() { return _childNodes.Count; }

    public FNode GetChildAt(int index) { return SortedChildren()[index]; }

    /// <summary>Children in draw order: by sortZ where the container sorts, else as added.</summary>
    public List<FNode> SortedChildren()
    {
        return shouldSortByZ ? _childNodes.OrderBy(n => n.sortZ).ToList() : _childNodes;
    }

    public override void HandleAddedToStage()
    {
        base.HandleAddedToStage();
        foreach (FNode n in _childNodes.ToList())
        {
            n.stage = _stage;
            n.HandleAddedToStage();
        }
    }

    public override void HandleRemovedFromStage()
    {
        base.HandleRemovedFromStage();
        foreach (FNode n in _childNodes.ToList()) n.HandleRemovedFromStage();
    }
}

public class FStage : FContainer
{
    public string name;
    FNode _follow;

    public FStage(string name)
    {
        this.name = name;
        _stage = this;
    }

    public void Follow(FNode target, bool shouldFollowScale, bool shouldFollowRotation)
    {
        // Both flags are ignored here, so only position is followed; Futile can also follow the
        // target's scale and rotation.
        _follow = target;
        UpdateFollow();
    }

    public void Unfollow(FNode target, bool shouldResetPosition)
    {
        if (_follow == target) _follow = null;
        if (shouldResetPosition) SetPosition(0, 0);
    }

    /// <summary>Keeps the followed node at the centre of the screen.</summary>
    internal void UpdateFollow()
    {
        if (_follow == null || _follow.stage != this) return;
        SetPosition(0, 0);
        Vector2 p = _follow.LocalToGlobal(new Vector2(0, 0));
        SetPosition(-p.x, -p.y);
    }
}

public class FSprite : FNode
{
    protected float _anchorX = 0.5f, _anchorY = 0.5f;
    protected Color _color = Color.white;
    protected FAtlasElement _element;
    public FShader shader = FShader.Basic;

    public FSprite(string elementName)
    {
        _element = Futile.atlasManager.GetElementWithName(elementName);
    }

    public FAtlasElement element { get { return _element; } set { _element = value; } }
    public float anchorX { get { return _anchorX; } set { _anchorX = value; } }
    public float anchorY { get { return _anchorY; } set { _anchorY = value; } }
    public Color color { get { return _color; } set { _color = value; } }

    public void SetAnchor(float x, float y) { _anchorX = x; _anchorY = y; }

    protected virtual Vector2 size { get { return _element.sourceSize; } }

    public Rect textureRect
    {
        get { return new Rect(-_anchorX * size.x, -_anchorY * size.y, size.x, size.y); }
    }

    public virtual float width
    {
        get { return Math.Abs(_scaleX) * size.x; }
        set { _scaleX = value / size.x; }
    }

    public virtual float height
    {
        get { return Math.Abs(_scaleY) * size.y; }
        set { _scaleY = value / size.y; }
    }

    /// <summary>
    /// Empty in this stub, where Futile recomputes the sprite's vertices from its element and
    /// anchors.
    /// </summary>
    public void UpdateLocalVertices() { }
}

public class FWipeSprite : FSprite
{
    public float wipeLeftAmount = 1;
    public FWipeSprite(string elementName) : base(elementName) { }
}

/// <summary>A sprite tiled over a given size; width and height change the size, not the scale.</summary>
public class FRepeatSprite : FSprite
{
    float _width, _height;
    public float scrollX, scrollY;

    public FRepeatSprite(string elementName, float width, float height) : base(elementName)
    {
        _width = width;
        _height = height;
    }

    protected override Vector2 size { get { return new Vector2(_width, _height); } }
    public override float width { get { return _width; } set { _width = value; } }
    public override float height { get { return _height; } set { _height = value; } }
}

/// <summary>Text measured with fixed glyph metrics: every character 6 wide, every line 12 high.</summary>
public class FLabel : FNode
{
    public const float GlyphWidth = 6, LineHeight = 12;
    public string fontName;
    /// <summary>
    /// A plain field here; in Futile, setting text makes the label rebuild its quads.
    /// </summary>
    public string text;
    public float anchorX = 0.5f, anchorY = 0.5f;
    public Color color = Color.white;

    public FLabel(string fontName, string text)
    {
        this.fontName = fontName;
        this.text = text;
    }

    /// <summary>
    /// Empty here; Futile builds the glyph quads from the font.
    /// </summary>
    public void CreateTextQuads() { }

    public Rect textRect
    {
        get
        {
            string[] lines = text.Split('\n');
            float w = lines.Max(l => l.Length) * GlyphWidth, h = lines.Length * LineHeight;
            return new Rect(-anchorX * w, -anchorY * h, w, h);
        }
    }
}

public class FTouch
{
    public Vector2 position;
}

public interface FSingleTouchableInterface
{
    bool HandleSingleTouchBegan(FTouch touch);
    void HandleSingleTouchMoved(FTouch touch);
    void HandleSingleTouchEnded(FTouch touch);
    void HandleSingleTouchCanceled(FTouch touch);
}

public class FTouchManager
{
    List<FSingleTouchableInterface> _targets = new List<FSingleTouchableInterface>();
    List<Vector2[]> _queued = new List<Vector2[]>();

    public void AddSingleTouchTarget(FSingleTouchableInterface target)
    {
        if (!_targets.Contains(target)) _targets.Add(target);
    }

    public void RemoveSingleTouchTarget(FSingleTouchableInterface target)
    {
        _targets.Remove(target);
    }

    /// <summary>A touch that begins at one point and ends at another (the same point for a tap).</summary>
    public void Queue(Vector2 begin, Vector2 end)
    {
        // Futile has no such method; it reads touches from Unity's input each frame.
        _queued.Add(new[] { begin, end });
    }

    internal void Update()
    {
        List<Vector2[]> touches = _queued;
        _queued = new List<Vector2[]>();
        foreach (Vector2[] t in touches)
        {
            // Topmost first: the later a target is drawn, the earlier it is asked.
            List<FNode> order = new List<FNode>();
            foreach (FStage s in Futile.stages) Collect(s, order);
            FSingleTouchableInterface owner = _targets.OfType<FNode>().Where(order.Contains)
                .OrderByDescending(order.IndexOf).Cast<FSingleTouchableInterface>().ToList()
                .FirstOrDefault(target => _targets.Contains(target) && target.HandleSingleTouchBegan(new FTouch { position = t[0] }));
            if (owner == null) continue;
            // A whole touch is dispatched in one Update, from began through ended, where Futile
            // spreads a touch over the frames it lasts.
            if (t[1].x != t[0].x || t[1].y != t[0].y) owner.HandleSingleTouchMoved(new FTouch { position = t[1] });
            owner.HandleSingleTouchEnded(new FTouch { position = t[1] });
        }
    }

    static void Collect(FNode node, List<FNode> order)
    {
        order.Add(node);
        if (node is FContainer c) foreach (FNode n in c.SortedChildren()) Collect(n, order);
    }
}

public static class FutileExtensions
{
    public static bool CheckIntersect(this Rect a, Rect b)
    {
        return a.xMin < b.xMax && a.xMax > b.xMin && a.yMin < b.yMax && a.yMax > b.yMin;
    }

    public static Rect CloneWithExpansion(this Rect r, float amount)
    {
        return new Rect(r.x - amount, r.y - amount, r.width + 2 * amount, r.height + 2 * amount);
    }

    public static T GetLastObject<T>(this List<T> list)
    {
        return list.Count > 0 ? list[list.Count - 1] : default(T);
    }
}
